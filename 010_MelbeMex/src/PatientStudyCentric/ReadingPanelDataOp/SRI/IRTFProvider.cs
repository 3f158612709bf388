using System.Collections.Generic;

namespace MelbeMex.PatientStudyCentric.ReadingPanelDataOp.SRI
{
    /// <summary>
    /// Every member works on file paths rather than streams, so callers manage both the HTML input
    /// and RTF output locations.
    /// </summary>
    public interface IRTFProvider
    {
        /// <summary>
        /// Converts an HTML file to RTF.
        /// </summary>
        /// <param name="htmlfile">HTML file path.</param>
        /// <param name="rtffile">RTF file path.</param>
        /// <param name="footer">Custom footer text string.</param>
        /// <param name="imagesFiles">The list of image files.</param>
        /// <param name="logopath">Logo path.</param>
        /// <param name="V1Legacy">Whether V1 legacy mode is used.</param>
        void ConvertHTMtoRTF(string htmlfile, string rtffile, string footer, List<SRIimage> imagesFiles, string logopath, bool V1Legacy);

        /// <summary>
        /// Performs a normalization/simplification post-process on the RTF.
        /// </summary>
        /// <param name="rtffile">RTF file path.</param>
        /// <param name="footer">Custom footer text string.</param>
        void SimplifyRTF(string rtffile, string footer);

        bool VerifyServerSupport(string htmlfile, string rtffile, int srMode);

        void InstantiateOBHelper(bool isMixed);

        /// <summary>
        /// The count is given with an RTF path, so it applies to that one output file.
        /// </summary>
        void SetActualPageCount(string rtffile, int actualPageCount);

        bool RequiresActualPageCount();
    }
}
