// Stand-in for the TwainDotNet resolution settings (see Twain): the dots per inch the page is scanned at.
namespace TwainDotNet
{
    public class ResolutionSettings
    {
        public static readonly ResolutionSettings ColourPhotocopier = new ResolutionSettings { Dpi = 300 };

        public int Dpi { get; set; }
    }
}
