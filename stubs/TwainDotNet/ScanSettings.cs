// Stand-in for the TwainDotNet scan settings (see Twain). Area is the part of the page to scan, in inches
// (null: the whole page).
using System.Drawing;

namespace TwainDotNet
{
    public class ScanSettings
    {
        public bool UseDocumentFeeder { get; set; }

        public bool ShowTwainUI { get; set; }

        public bool ShowProgressIndicatorUI { get; set; }

        public bool UseDuplex { get; set; }

        public ResolutionSettings Resolution { get; set; }

        public RectangleF? Area { get; set; }

        public bool ShouldTransferAllPages { get; set; }

        public bool AbortWhenNoPaperDetectable { get; set; }

        public bool UseAutoFeeder { get; set; }
    }
}
