/*
 * Plays one audio file through the HostMedia element, with play, pause, stop and skip buttons, a
 * seek slider in seconds, and an optional foot pedal. The file constructor does all setup, and
 * only when the file exists: it switches the element to manual control, assigns the source,
 * creates a 200 ms timer and attaches the first matching pedal. When the media opens, the slider
 * is sized and the timer starts; each tick then copies the play position into the slider and label
 * unless the user is dragging. Pedal reports become digit strings and are marshalled onto the UI
 * thread to the same handlers the buttons use. lastPressed remembers the last action so that a
 * skip after a pause resumes playback.
 */
using System;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using PIEHidDotNet;
using SyroTec.Common;
using SyroTec.Settings;

namespace SyroTec.ReportViewer
{
    /// <summary>
    /// ViewWMA.xaml 的交互逻辑
    /// </summary>
    public partial class ViewWMA : Page, PIEDataHandler, PIEErrorHandler
    {
        /// <summary>
        /// Values stored in lastPressed; only PlayPause is ever tested, by the two skip handlers.
        /// </summary>
        private enum btnPress
        {
            Stop = 2,
            Play = 3,
            PlayPause = 4,
            Rewind = 5,
            Fastforward = 6
        }

        /// <summary>
        /// Seconds that each rewind or fast-forward moves the position.
        /// </summary>
        int speedSec = 2; //2 sec
        #region Variables
        /// <summary>
        /// Created only by the file constructor and started in MediaEL_MediaOpened.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_Timer;
        string m_filePath = "";
        /// <summary>
        /// True while the slider thumb is held, so timer_Tick does not overwrite the value being
        /// dragged.
        /// </summary>
        bool isDragging = false;
        #endregion

        #region FootPad Variables
        /// <summary>
        /// Stays null when no pedal matches, and then every report fails the sourceDevice check and
        /// is ignored.
        /// </summary>
        private PIEDevice device = null;
        /// <summary>
        /// Each code is the decimal text of the report bytes joined together, so bytes 0, 2, 0 give
        /// "020".
        /// </summary>
        const string middleCode = "020";
        const string leftCode = "010";
        const string rightCode = "040";
        const string releaseCode = "000";
        const string leftConCode = "030";
        const string rightConCode = "060";
        #endregion

        private int lastPressed = (int)btnPress.Stop;


        public Action<string> PlayWMA;
        #region Constructor
        /// <summary>
        /// Builds the UI only; no source, timer or pedal is set up.
        /// </summary>
        public ViewWMA()
        {
            InitializeComponent();
        }

        public ViewWMA(string sFile)
        {
            InitializeComponent();

            if (File.Exists(sFile))
            {
                m_filePath = sFile;

                // Manual behaviours mean the element plays, pauses and stops only through the
                // calls in this class.
                HostMedia.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                HostMedia.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
                // Stop and skip buttons stay disabled until playback first starts.
                IsPlaying(false);
                HostMedia.Source = new System.Uri((@sFile), UriKind.RelativeOrAbsolute);

                m_Timer = new System.Windows.Threading.DispatcherTimer();
                m_Timer.Interval = TimeSpan.FromMilliseconds(200);
                m_Timer.Tick += new EventHandler(timer_Tick);
                setupFootPedal();
            }

        }
        #endregion

        #region FootPad Function
        private void setupFootPedal()
        {
            // Keeps the first device on usage page 0xC with a product id in the pedal range; the
            // break ignores any later match.
            PIEDevice[] enumeratedPIEDevices = PIEDevice.EnumeratePIE();
            if (enumeratedPIEDevices != null)
            {
                for (int i = 0; i < enumeratedPIEDevices.Length; i++)
                {
                    if (enumeratedPIEDevices[i].HidUsagePage == 0xC)
                    {
                        bool isfootpedalDevice = false;
                        //Footpedal device have product ID from 251 to 255
                        if (enumeratedPIEDevices[i].Pid > 250 && enumeratedPIEDevices[i].Pid < 256)
                        {
                            isfootpedalDevice = true;
                        }

                        if (isfootpedalDevice)
                        {
                            device = enumeratedPIEDevices[i];
                            device.SetupInterface();
                            device.SetErrorCallback(this);
                            device.SetDataCallback(this);
                            break;
                        }


                    }
                }

            }
        }

        /// <summary>
        /// Each action goes through Dispatcher.Invoke, which runs it on the page's UI thread and
        /// waits for it to finish, whatever thread the library calls from.
        /// </summary>
        public void HandlePIEHidData(byte[] data, PIEDevice sourceDevice)
        {
            if (sourceDevice == device)
            {
                byte[] buffer = null;
                // A non-zero result from ReadData drops the report.
                if (sourceDevice.ReadData(ref buffer) == 0)
                {
                    string convertval = "";
                    for (int i = 0; i < device.ReadLength; i++)
                    {
                        convertval = convertval + buffer[i].ToString();
                    }


                    // Middle plays, left rewinds, right fast-forwards and the release code pauses;
                    // the two combined codes and anything else do nothing.
                    switch (convertval)
                    {
                        case middleCode:
                            this.Dispatcher.Invoke(new Action(Play));
                            break;
                        case leftConCode:
                            break;
                        case leftCode:
                            this.Dispatcher.Invoke(new Action(Rewind));
                            break;
                        case rightConCode:
                            break;
                        case rightCode:
                            this.Dispatcher.Invoke(new Action(Fastforward));
                            break;
                        case releaseCode:
                            this.Dispatcher.Invoke(new Action(Pause));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Pedal errors are ignored.
        /// </summary>
        public void HandlePIEHidError(int error, PIEDevice sourceDevice)
        {

        }

        #endregion
        #region Timer & Slider
        private void MediaEL_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (HostMedia.NaturalDuration.HasTimeSpan)
            {
                TimeSpan ts = HostMedia.NaturalDuration.TimeSpan;

                // Slider range is 0 to the duration in seconds; a 45 s file gives a LargeChange of
                // 4.5, and a 300 s file is capped at 10.
                seekBar.Maximum = ts.TotalSeconds;
                seekBar.SmallChange = 1;
                // A tenth of the length, at most 10 seconds.
                seekBar.LargeChange = Math.Min(10, ts.TotalSeconds / 10);
                lblTotalTime.Content = ((int)ts.TotalSeconds).ToString();
            }

            // Starts even when no duration is known, leaving the slider at its default maximum.
            m_Timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (!isDragging)
            {
                seekBar.Value = HostMedia.Position.TotalSeconds;
            }

            // The label follows the slider, so while dragging it shows the thumb's second rather
            // than the play position.
            lblTime.Content = ((int)seekBar.Value).ToString();
            lblTime.Refresh();
        }

        private void seekBar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isDragging = true;
        }

        private void seekBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            isDragging = false;
            // The seek happens only on release, so dragging does not move the audio continuously.
            HostMedia.Position = TimeSpan.FromSeconds(seekBar.Value);
        }
        #endregion
        #region Button functions
        /// <summary>
        /// Enables the stop and skip buttons; play and pause are swapped through visibility
        /// instead.
        /// </summary>
        private void IsPlaying(bool bValue)
        {
            btnStop.IsEnabled = bValue;
            btnMoveBackward.IsEnabled = bValue;
            btnMoveForward.IsEnabled = bValue;
        }

        /// <summary>
        /// Pedal entry point; passing null arguments lets pedal and button share the same state
        /// changes.
        /// </summary>
        private void Play()
        {
            btnPlay2_Click(null, null);
        }
        private void btnPlay2_Click(object sender, RoutedEventArgs e)
        {
            lastPressed = (int)btnPress.Play;
            // At the end of the file, Stop returns the element to the start so Play begins again
            // from zero.
            if (seekBar.Value == seekBar.Maximum)
            {
                btnStop_Click(null, null);
            }
            IsPlaying(true);
            HostMedia.Play();
            btnPause.Visibility = Visibility.Visible;
            btnPlay2.Visibility = Visibility.Hidden;

            // The host's callback receives the file path after playback has started.
            if (PlayWMA != null)
            {
                PlayWMA(m_filePath);
            }
        }

        private void Pause()
        {
            btnPause_Click(null, null);
        }
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Skip buttons stay enabled while paused, and PlayPause lets a later skip resume
            // playback.
            IsPlaying(true);
            lastPressed = (int)btnPress.PlayPause;

            HostMedia.Pause();

            btnPlay2.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Lets the host halt slider updates; the tick handler stays attached.
        /// </summary>
        public void timer_Stop()
        {
            m_Timer.Stop();
        }
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            HostMedia.Stop();

            btnPlay2.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Hidden;
            IsPlaying(false);
        }

        private void Rewind()
        {
            btnMoveBackward_Click(null, null);
        }

        /// <summary>
        /// After a pause, playback resumes before the jump, so pausing at 10 s and rewinding plays
        /// from 8 s.
        /// </summary>
        private void btnMoveBackward_Click(object sender, RoutedEventArgs e)
        {
            if (lastPressed == (int)btnPress.PlayPause)
            {
                HostMedia.Play();
            }
            lastPressed = (int)btnPress.Rewind;
            HostMedia.Position = HostMedia.Position - TimeSpan.FromSeconds(speedSec);
        }

        private void Fastforward()
        {
            btnFastForward_Click(null, null);
        }

        private void btnFastForward_Click(object sender, RoutedEventArgs e)
        {
            if (lastPressed == (int)btnPress.PlayPause)
            {
                HostMedia.Play();
            }
            lastPressed = (int)btnPress.Fastforward;

            // Adds speedSec to the current position, so 10 s becomes 12 s.
            HostMedia.Position = HostMedia.Position + TimeSpan.FromSeconds(speedSec);
        }


        private void ViewWMA_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Releases the element's media when the page unloads.
            HostMedia.Close();
        }
        #endregion
    }
}
