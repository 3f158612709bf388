/*
 * Declares an interface for HTML-to-RTF file conversion and RTF simplification, plus an internal
 * Source/Target enum.
 */
namespace ObleRix
{
    public interface IRTFProvider
    {
        void ConvertHTMtoRTF(string htmlfile, string rtffile, string logopath);
        void SimplifyRTF(string rtffile);
        bool VerifyServerSupport(string htmlfile, string rtffile);

        void InstantiateOBHelper(bool isMixed);


    }

    enum RuleType { Source, Target }
}
