using System;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The cine (XYT) image player of the reading panel.
    /// </summary>
    public class XYTPlayer
    {
        /// <summary>
        /// Cine loops come from ultrasound studies, so only modality "US" is played.
        /// </summary>
        public static bool IsSupportedModality(string modality)
        {
            return string.Equals(modality, "US", StringComparison.OrdinalIgnoreCase);
        }
    }
}
