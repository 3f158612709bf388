// Stand-in for the TwainDotNet scanner library's Twain class (TWAIN data source manager access), which can't be
// had here, nor a scanner. It has one source, a scanner with a single blank sheet on its glass (or in its feeder):
// StartScanning hands that page to TransferImage as a white bitmap of the page size at the chosen resolution,
// then raises ScanningComplete. Like TWAIN's, the transfers come back through the window's message queue after
// StartScanning returns; after Close nothing more comes.
using System;
using System.Drawing;
using TwainDotNet.Wpf;

namespace TwainDotNet
{
    public class Twain
    {
        // The sheet on the scanner: US Letter, in inches.
        private const float PageWidth = 8.5f;

        private const float PageHeight = 11f;

        private WpfWindowMessageHook messageHook;

        private bool closed;

        public Twain(WpfWindowMessageHook messageHook)
        {
            this.messageHook = messageHook;
        }

        public event EventHandler<TransferImageEventArgs> TransferImage;

        public event EventHandler ScanningComplete;

        // The one source there is, the stand-in scanner, is always the selected one.
        public void SelectSource()
        {
            if (closed)
            {
                throw new TwainException("The data source manager is closed.");
            }
        }

        public void StartScanning(ScanSettings settings)
        {
            if (closed)
            {
                throw new TwainException("The data source manager is closed.");
            }
            int dpi = settings.Resolution != null ? settings.Resolution.Dpi : 100;
            SizeF inches = settings.Area.HasValue ? settings.Area.Value.Size : new SizeF(PageWidth, PageHeight);
            messageHook.Post(delegate
            {
                if (closed) return;
                // The page belongs to the receiver, as a transferred image does.
                Bitmap page = new Bitmap((int)(inches.Width * dpi), (int)(inches.Height * dpi));
                page.SetResolution(dpi, dpi);
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                }
                if (TransferImage != null) TransferImage(this, new TransferImageEventArgs(page));
            });
            messageHook.Post(delegate
            {
                if (closed) return;
                if (ScanningComplete != null) ScanningComplete(this, EventArgs.Empty);
            });
        }

        public void Close()
        {
            closed = true;
        }
    }
}
