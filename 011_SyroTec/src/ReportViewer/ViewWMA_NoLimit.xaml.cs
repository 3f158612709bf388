/*
 * Plays one file through the Windows MCI command-string interface under the alias MediaFile, with
 * play, pause, stop and skip buttons, a seek slider in milliseconds and an optional foot pedal.
 * The file constructor stores the path and, only when the file exists, hooks a 100 ms timer and
 * the pedal; nothing is opened until Play, which opens the file, starts it, reads its length into
 * maxLength and sizes the slider. Every MCI call shares the Pcommand and error fields, and status
 * replies are read into a 260-byte buffer cut at the first null. Paused, HasOpened and lastPressed
 * together decide whether Play reopens the file or resumes, and whether skips run. On unload the
 * alias is closed, the timer detached and the pedal interface released.
 */
using System;
using System.Linq;
using System.Text;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using SyroTec.Utils;
using SyroTec.Common;
using SyroTec.Settings;
using PIEHidDotNet;
using ExternFunctions = SyroTec.Utils.JalmetixQRC.ExternFunctions;

namespace SyroTec.ReportViewer
{
    /// <summary>
    /// ViewWMA_NoLimit.xaml 的交互逻辑
    /// </summary>
    public partial class ViewWMA_NoLimit : Page, PIEDataHandler, PIEErrorHandler
    {
        #region Variables
        private System.Windows.Threading.DispatcherTimer m_Timer;
        /// <summary>
        /// Result of the last mciSendString call; zero means success, and only Open and Play branch
        /// on it.
        /// </summary>
        private int error; //MCI error code
        /// <summary>
        /// Each method overwrites this before sending, so it always holds the most recent command.
        /// </summary>
        private string Pcommand; //MCI command
        private string m_file;
        /// <summary>
        /// Paused is raised and cleared only by Pause; HasOpened gates both skips and the pedal's
        /// choice between Play and Resume.
        /// </summary>
        private bool Paused = false, isDragging = false, HasOpened = false;
        private StringBuilder msg = new StringBuilder(); //MCI return value buffer
        private StringBuilder returnData = new StringBuilder(); //MCI buffer return value

        /// <summary>
        /// Positions are handled as millisecond integers throughout; timer_Tick divides by 1000 for
        /// the labels.
        /// </summary>
        private int speedMilliSec = 2000; // miliseconds to forward/rewind
        #endregion

        #region FootPad Variables
        private PIEDevice device = null;
        const string middleCode = "020";
        const string leftCode = "010";
        const string rightCode = "040";
        const string releaseCode = "000";
        const string leftConCode = "030";
        const string rightConCode = "060";
        #endregion

        /// <summary>
        /// Stays Uninitialized until a transport action runs, and ViewWMA_UnLoaded closes the alias
        /// only after one has.
        /// </summary>
        private settings.SndStatus lastPressed = settings.SndStatus.Uninitialized;
        /// <summary>
        /// Set from GetAudioLength when Play succeeds; it is also the slider maximum, and Resume
        /// restarts from 0 when the position equals it.
        /// </summary>
        private int maxLength = 0;

        /// <summary>
        /// Called with the file path by Play(string) after the file opens and before the play
        /// command is sent.
        /// </summary>
        public Action<string> PlayWMA;
        #region Constructor
        /// <summary>
        /// Builds the UI only; m_Timer stays null.
        /// </summary>
        public ViewWMA_NoLimit()
        {
            InitializeComponent();
        }

        public ViewWMA_NoLimit(string sFile)
        {
            InitializeComponent();
            lastPressed = settings.SndStatus.Uninitialized;
            // The timer exists even for a missing file, but the tick handler and pedal are
            // attached only when the file exists.
            m_Timer = new DispatcherTimer();
            if (File.Exists(sFile))
            {
                m_file = sFile;
                seekBar.Value = 0;
                isDragging = false;
                IsPlaying(false);
                // The timer is not started here; Play starts it.
                m_Timer.Interval = TimeSpan.FromMilliseconds(100);
                m_Timer.Tick += new EventHandler(timer_Tick);
                setupFootPedal();
            }

        }
        #endregion

        #region FootPad Function
        /// <summary>
        /// Keeps the first device on usage page 0xC with a product id in the pedal range, then sets
        /// up its interface before registering this page for data and error callbacks.
        /// </summary>
        private void setupFootPedal()
        {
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

        public void HandlePIEHidData(byte[] data, PIEDevice sourceDevice)
        {
            if (sourceDevice == device)
            {
                byte[] buffer = null;
                // A non-zero result from ReadLast drops the report.
                if (sourceDevice.ReadLast(ref buffer) == 0)
                {
                    string convertval = "";
                    // The report bytes are joined as decimal text, so bytes 0, 4, 0 give "040" and
                    // match rightCode.
                    for (int i = 0; i < device.ReadLength; i++)
                    {
                        convertval = convertval + buffer[i].ToString();
                    }

                    switch (convertval)
                    {
                        case middleCode:
                            // Before anything has opened, or after Stop closed the alias, the
                            // middle pedal opens and plays from the start; otherwise it resumes
                            // from the current position.
                            if (!HasOpened || (HasOpened && lastPressed == settings.SndStatus.Stop))
                            {
                                this.Dispatcher.Invoke(new Action(Play));
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(Resume));
                            }
                            // Every recognised code returns here or below, so ClearBuffer runs
                            // only for unrecognised codes.
                            return;
                        case leftConCode:
                            return;
                        case leftCode:
                            this.Dispatcher.Invoke(new Action(Rewind));
                            return;
                        case rightConCode:
                            return;
                        case rightCode:
                            this.Dispatcher.Invoke(new Action(Fastforward));
                            return;
                        case releaseCode:
                            // The release code sends a pause without touching the Paused flag.
                            this.Dispatcher.Invoke(new Action(PlayPause));
                            return;
                        default:
                            break;
                    }
                    device.ClearBuffer();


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

        #region Media player functions
        /// <summary>
        /// Its result is not checked, so it can be called whether or not the alias is open.
        /// </summary>
        private void Close()
        {
            Pcommand = "close MediaFile";
            ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Closes first so the alias can be reused, tries the mpegvideo device, then retries
        /// without a type so MCI picks a device from the file; returns false only when both
        /// attempts fail.
        /// </summary>
        private bool Open(string sFileName)
        {
            Close();
            //open file
            Pcommand = "open \"" + sFileName + "\" type mpegvideo alias MediaFile";
            error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);

            if (error != 0)
            {
                Pcommand = "open \"" + sFileName + "\" alias MediaFile";
                error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
                if (error == 0)
                {
                    HasOpened = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens, notifies PlayWMA, then plays; a failed play closes the alias again so the next
        /// attempt starts from a fresh open.
        /// </summary>
        private bool Play(string file)
        {
            //Open a file to play
            if (Open(file))
            {
                lastPressed = settings.SndStatus.Play;
                if (PlayWMA != null)
                {
                    PlayWMA(m_file);
                }
                //Play the file
                Pcommand = "play MediaFile";
                error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
                if (error == 0)
                {
                    HasOpened = true;
                    return true;
                }
                else
                {
                    Close();
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Toggles: when Paused it resumes and clears the flag, otherwise it pauses only if the
        /// status query reports playing.
        /// </summary>
        private void Pause()
        {
            if (Paused)
            {
                Resume();
                Paused = false;
            }
            else
            {
                if (IsPlaying())
                {
                    lastPressed = settings.SndStatus.PlayPause;
                    //Pasue the current file
                    Pcommand = "pause MediaFile";
                    error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
                    Paused = true;
                }
            }
        }

        /// <summary>
        /// Used by the pedal release; pauses without a status check and leaves Paused as it was.
        /// </summary>
        private void PlayPause()
        {
            lastPressed = settings.SndStatus.PlayPause;
            //Pasue the current file
            Pcommand = "pause MediaFile";
            error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Stops and closes, so the next Play reopens the file from the start.
        /// </summary>
        private void Stop()
        {
            lastPressed = settings.SndStatus.Stop;
            //Stop the current file
            Pcommand = "stop MediaFile";
            error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
            Paused = false;

            Close();
        }

        /// <summary>
        /// Restarts from the current position, e.g. paused at 12345 ms sends a play from 12345; at
        /// exactly maxLength it starts from 0 instead.
        /// </summary>
        private void Resume()
        {
            //Play the file after the current location
            int posMillisec = GetCurrentMillisecond();
            seekBar.Value = posMillisec;
            if (seekBar.Value == maxLength)
            {
                ExternFunctions.mciSendString("play MediaFile from 0", null, 0, IntPtr.Zero);
            }
            else
            {
                Pcommand = "play MediaFile from " + " ";
                ExternFunctions.mciSendString(Pcommand + (posMillisec < 0 ? "0" : posMillisec.ToString()), null, 0, IntPtr.Zero);
            }
            lastPressed = settings.SndStatus.Play;
        }

        /// <summary>
        /// Pauses, moves back speedMilliSec and plays again; at 1500 ms the target is -500, the
        /// command is sent with 0, and the slider coerces -500 to its minimum.
        /// </summary>
        private void Rewind()
        {
            if (!HasOpened) return;
            Pcommand = "pause MediaFile";
            error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
            lastPressed = settings.SndStatus.Rewind;
            int posMillisec = GetCurrentMillisecond() - speedMilliSec;
            seekBar.Value = posMillisec;
            Pcommand = "play MediaFile from " + " ";
            ExternFunctions.mciSendString(Pcommand + (posMillisec < 0 ? "0" : posMillisec.ToString()), null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Same sequence as Rewind in the other direction, so 5000 ms becomes 7000 ms.
        /// </summary>
        private void Fastforward()
        {
            if (!HasOpened) return;
            Pcommand = "pause MediaFile";
            error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
            lastPressed = settings.SndStatus.Fastforward;
            int posMillisec = GetCurrentMillisecond() + speedMilliSec;
            seekBar.Value = posMillisec;
            Pcommand = "play MediaFile from " + " ";
            ExternFunctions.mciSendString(Pcommand + (posMillisec < 0 ? "0" : posMillisec.ToString()), null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// True only when the mode reply, cut at its first null, is exactly "playing".
        /// </summary>
        private bool IsPlaying()
        {
            Pcommand = "status MediaFile mode ";
            byte[] buffer = new byte[260];
            error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
            string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
            int index = statusmsg.IndexOf('\0');
            if (index != -1)
            {
                statusmsg = statusmsg.Substring(0, index);
            }
            if (statusmsg.Length == 7)
            {
                if (statusmsg.Substring(0, 7) == "playing")
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsOpen()
        {
            Pcommand = "status MediaFile mode ";
            byte[] buffer = new byte[260];
            error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
            string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
            int index = statusmsg.IndexOf('\0');
            if (index != -1)
            {
                statusmsg = statusmsg.Substring(0, index);
            }
            if (statusmsg.Length == 4)
            {
                if (statusmsg.Substring(0, 4) == "open")
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsPaused()
        {
            Pcommand = "status MediaFile mode ";
            byte[] buffer = new byte[260];
            error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
            string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
            int index = statusmsg.IndexOf('\0');
            if (index != -1)
            {
                statusmsg = statusmsg.Substring(0, index);
            }
            if (statusmsg.Length == 6)
            {
                if (statusmsg.Substring(0, 6) == "paused")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the mode reply is exactly "stopped"; timer_Tick uses it to skip updates.
        /// </summary>
        private bool IsStopped()
        {
            Pcommand = "status MediaFile mode ";
            byte[] buffer = new byte[260];
            error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
            string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
            int index = statusmsg.IndexOf('\0');
            if (index != -1)
            {
                statusmsg = statusmsg.Substring(0, index);
            }
            if (statusmsg.Length == 7)
            {
                if (statusmsg.Substring(0, 7) == "stopped")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An empty reply gives 0; any non-numeric reply makes int.Parse throw, which timer_Tick
        /// catches by calling Stop.
        /// </summary>
        private int GetCurrentMillisecond()
        {
            Pcommand = "status MediaFile position";
            byte[] buffer = new byte[260];
            error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
            string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
            int index = statusmsg.IndexOf('\0');
            if (index != -1)
            {
                statusmsg = statusmsg.Substring(0, index);
            }
            if (string.IsNullOrEmpty(statusmsg))
            {
                return 0;
            }
            return int.Parse(statusmsg);
        }

        /// <summary>
        /// While playing, the position is set by playing from the new point; otherwise seek moves
        /// it without starting playback.
        /// </summary>
        private void SetPosition(int miliseconds)
        {
            if (IsPlaying())
            {
                Pcommand = "play MediaFile from " + miliseconds.ToString();
                error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
            }
            else
            {
                Pcommand = "seek MediaFile to " + miliseconds.ToString();
                error = ExternFunctions.mciSendString(Pcommand, null, 0, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Answers only while playing and returns 0 otherwise, so Play queries it right after a
        /// successful play command.
        /// </summary>
        private int GetAudioLength()
        {

            if (IsPlaying())
            {
                Pcommand = "status MediaFile length";
                byte[] buffer = new byte[260];
                error = ExternFunctions.mciSendString(Pcommand, buffer, 260, IntPtr.Zero);
                string statusmsg = JalmetixQRC.ConvertBytesToString(buffer);
                int index = statusmsg.IndexOf('\0');
                if (index != -1)
                {
                    statusmsg = statusmsg.Substring(0, index);
                }
                if (string.IsNullOrEmpty(statusmsg))
                {
                    return 0;
                }
                return int.Parse(statusmsg);
            }
            else
            {
                return 0;
            }
        }
        #endregion
        #region Timer & Slider
        /// <summary>
        /// Updates run only while the mode reads playing and not stopped; labels show whole
        /// seconds, so 83500 ms displays 83.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (!IsStopped() && IsPlaying())
            {
                if (IsPlaying() || Paused)
                {
                    try
                    {
                        lblTotalTime.Content = maxLength / 1000;
                        lblTime.Content = GetCurrentMillisecond() / 1000;
                        lblTime.Refresh();
                        if (!isDragging)
                        {
                            seekBar.Value = GetCurrentMillisecond();
                        }
                    }
                    catch
                    {
                        // A failed status read stops playback and closes the alias.
                        Stop();
                    }
                }
                else
                {
                    if (!Paused)
                    {
                        lblTime.Content = "0 ";
                        seekBar.Value = 0;
                    }
                }
            }
        }

        private void seekBar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isDragging = true;
        }

        private void seekBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            isDragging = false;
            // Slider values are milliseconds, so they are passed to SetPosition unchanged.
            SetPosition((int)seekBar.Value);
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
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        private void Play()
        {
            IsPlaying(true);
            // A paused file is resumed through Pause's toggle rather than reopened.
            if (Paused)
            {
                Pause();
            }
            else
            {
                m_Timer.Start();
                if (Play(m_file))
                {
                    // Read after the play command succeeds, because GetAudioLength returns 0
                    // unless the file is playing.
                    maxLength = GetAudioLength();
                    seekBar.Maximum = maxLength;
                    m_Timer.IsEnabled = true;
                }
            }

            btnPause.Visibility = Visibility.Visible;
            btnPlay.Visibility = Visibility.Hidden;
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Skip buttons stay enabled while paused.
            IsPlaying(true);
            Pause();

            btnPlay.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Hidden;
        }

        private void timer_Stop()
        {
            m_Timer.Stop();
            // Removing a new delegate for the same method and target detaches the handler added in
            // the constructor.
            m_Timer.Tick -= new EventHandler(timer_Tick);
        }
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Ticks are disabled before Stop closes the alias, then the slider and label return to
            // zero.
            m_Timer.IsEnabled = false;
            Stop();
            seekBar.Value = 0;
            lblTime.Content = "0";
            lblTime.Refresh();

            btnPlay.Visibility = Visibility.Visible;
            btnPause.Visibility = Visibility.Hidden;
            IsPlaying(false);
        }

        private void btnMoveBackward_Click(object sender, RoutedEventArgs e)
        {
            Rewind();

        }

        private void btnFastForward_Click(object sender, RoutedEventArgs e)
        {
            Fastforward();
        }

        private void ViewWMA_UnLoaded(object sender, RoutedEventArgs e)
        {
            // The alias is closed only when some transport action has run; the timer is then
            // detached and dropped, and the pedal's buffer cleared and interface closed.
            if (lastPressed != settings.SndStatus.Uninitialized)
            {
                Close();
            }
            timer_Stop();
            m_Timer = null;
            if (device != null)
            {
                device.ClearBuffer();
                device.CloseInterface();
                device = null;
            }
        }
        #endregion
    }
}
