/*
 * Runs a single TWAIN scan session. The window is centred on a chosen monitor, and on its first
 * activation it opens the source picker and starts a scan. Each transferred page is re-encoded to
 * a numbered JPEG in a folder under the user's temp directory. When the scanner reports
 * completion, the window closes and the whole application shuts down. The _twain instance is
 * shared state: InitTwain replaces it, while the completion handler and Window_Closing release it.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TwainDotNet;
using TwainDotNet.Wpf;
using System.Windows.Interop;

using System.Windows.Forms;

namespace JalvaBex
{
    /// <summary>
    /// Interaction logic for JalvaBexWindow.xaml
    /// </summary>
    public partial class JalvaBexWindow : Window
    {
        private Twain _twain;
        private ScanSettings _settings;
        private string outputFolder;
        /// <summary>
        /// Drives all three feeder-related scan settings in scanButton_Click: document feeder, auto
        /// feeder and abort when no paper is detected.
        /// </summary>
        private bool useDocFeed;
        /// <summary>
        /// Holds the most recently transferred page and is overwritten on each transfer.
        /// </summary>
        private System.Drawing.Bitmap resultImage;
        public JalvaBexWindow()
        {
            InitializeComponent();
        }
        public JalvaBexWindow(string outFolder, string screenP, bool docFeed)
            : this()
        {
            outputFolder = outFolder;
            useDocFeed = docFeed;
            // The monitor is the first whose device name ends with screenP, falling back to the
            // primary screen; the window is centred in that monitor's working-area size, offset by
            // its bounds.
            WindowStartupLocation = WindowStartupLocation.Manual;
            //get the monitor containing the application
            Screen scNow = Screen.AllScreens.Where((sc => sc.DeviceName.EndsWith(screenP))).FirstOrDefault() ?? Screen.PrimaryScreen;
            // Example: a working area 1920 wide, a window 400 wide and a monitor at X 1920 give
            // 1920 - 960 - 200 + 1920 = 2680.
            Left = (scNow.WorkingArea.Width - scNow.WorkingArea.Width / 2) - (this.Width / 2) + scNow.Bounds.X;
            Top = scNow.WorkingArea.Height - scNow.WorkingArea.Height / 2 - this.Height / 2 + scNow.Bounds.Y;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
        }
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(System.Drawing.Imaging.ImageFormat format)
        {
            return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().SingleOrDefault(c => c.FormatID == format.Guid);
        }
        /// <summary>
        /// Starts at -1 so Window_Activated runs its startup scan only once per process; it is set
        /// to 0 there and post-incremented per saved page, so the first file is ScannedJPG0.JPG.
        /// </summary>
        private static int count = -1;
        private void InitTwain()
        {
            // Each scan click calls this again, so any previous source manager is closed before a
            // new one is made.
            if (_twain != null)
            {
                _twain.Close();
                _twain = null;
                GC.Collect();
            }
            System.IO.DirectoryInfo diOutput = null;                                    
            // The output folder is created if absent; an existing one is reused as is.
            var filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), outputFolder);
            if (!System.IO.Directory.Exists(filePath))
            {
                diOutput = System.IO.Directory.CreateDirectory(filePath);
            }
            else
                diOutput = new System.IO.DirectoryInfo(filePath);
            _twain = new Twain(new WpfWindowMessageHook(this));
            _twain.TransferImage += (sender, args) =>
            {
                if (args.Image != null)
                {
                   
                    
                    resultImage = args.Image;
                    using (var ms = new System.IO.MemoryStream())
                    {
                        // The page is round-tripped through an in-memory TIFF and reloaded; the
                        // stream stays open until after the JPEG save, since an image loaded from
                        // a stream needs it.
                        resultImage.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                        var image = System.Drawing.Image.FromStream(ms);
                        
                        System.Drawing.Imaging.ImageCodecInfo jpgEncoder = GetEncoderInfo(System.Drawing.Imaging.ImageFormat.Jpeg);

                        System.Drawing.Imaging.Encoder myEncoder =
                            System.Drawing.Imaging.Encoder.Compression;
                        System.Drawing.Imaging.EncoderParameters myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(2);
                        System.Drawing.Imaging.EncoderParameter myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 4L);

                        myEncoderParameters.Param[0] = myEncoderParameter;
                        myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);

                        myEncoderParameters.Param[1] = myEncoderParameter;

                        // The file name is the folder path, a separator, ScannedJPG, the running
                        // count and .JPG.
                        image.Save(diOutput.FullName + System.IO.Path.DirectorySeparatorChar + "ScannedJPG" + (count++).ToString() + ".JPG", jpgEncoder, myEncoderParameters);
                        ms.Close();
                        ms.Dispose();
                        myEncoderParameters.Dispose();
                        myEncoderParameter.Dispose();
                        image.Dispose();
                        image = null;
                    }

                }
            };
            // Completion ends the program, not only the scan: the window closes and the
            // application shuts down, so one run yields one scan batch.
            _twain.ScanningComplete += (c, e) =>
            {
                this.IsEnabled = true;
                _twain.Close();
                _twain = null;
                this.Close();
                System.Windows.Application.Current.Shutdown();
            };
        }

        private void scanButton_Click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled while StartScanning runs and is re-enabled after it
            // returns or throws.
            this.IsEnabled = false;
            InitTwain();
            _settings = new ScanSettings
            {
                UseDocumentFeeder = useDocFeed,
                ShowTwainUI = true,
                ShowProgressIndicatorUI = false,
                UseDuplex = false,
                Resolution = ResolutionSettings.ColourPhotocopier,
                Area = null,
                ShouldTransferAllPages = true,
                AbortWhenNoPaperDetectable = useDocFeed,
                UseAutoFeeder = useDocFeed
                
            };
            try
            {
                _twain.StartScanning(_settings);
            }
            catch (TwainException)
            {
                // Only TwainException is caught here; the user is told to retry and the window is
                // re-enabled below.
                frmDialog fd = new frmDialog("Error During Scan, please retry");
                fd.ShowDialog();
            }
            this.IsEnabled = true;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The first activation flips the flag so that later activations do not restart
            // scanning.
            if (count == -1)
            {
                count = 0;
                // Goes through the dispatcher at Loaded priority: a fresh TWAIN instance, the
                // source selection dialog, then the same path as clicking the scan button.
                Dispatcher.Invoke(new MethodInvoker(() => { InitTwain(); _twain.SelectSource(); scanButton_Click(sender, new RoutedEventArgs()); }), System.Windows.Threading.DispatcherPriority.Loaded, null);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Releases the source manager if scanning never completed, for example when the window
            // is closed by its button.
            if (_twain != null)
            {
                _twain.Close();
                _twain = null;
            }
        }
    }
}
