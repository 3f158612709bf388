/*
 * Shows a waiting window on its own background STA thread so it can appear while the calling
 * thread is busy. The constructor finds a position centred over the owner window, picks the text
 * and starts the thread. ShowForm creates the Waiting window on that thread and refreshes it while
 * polling the shared ManualResetEvent, until Close sets the event. The window then stays up for at
 * least one second from when it was shown.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace SyroTec.Common
{
    /// <summary>
    /// Shows a splash screen on a seperate thread.
    /// </summary>
    public class JalmetixSplashScreen
    {
        // event used internally for the Splash Screen thread synchronization
        ManualResetEvent shutDownThread;
        Thread ms_oThread;
        public string customText;
        double left = 0;
        double top = 0;

        public JalmetixSplashScreen(string text = null)
        {
            Window owner = Functions.GetOwnerWindow();
            // The assumed window size, used only for centring: an owner at Left 100 with Width 800
            // gives left = 100 + 400 - 56 = 444.
            double waitWidth = 112;
            double waitHeight = 154;
            if (owner != null)
            {
                left = (owner.Left + owner.Width / 2) - (waitWidth / 2);
                top = (owner.Top + owner.Height / 2) - (waitHeight / 2);
            }
            shutDownThread = new ManualResetEvent(false);
            customText = text;
            if (string.IsNullOrEmpty(customText))
                customText = Functions.GetString("resLoading");
            // The window is built on this thread, so it gets the STA apartment that WPF windows
            // need, set before Start.
            ms_oThread = new Thread(ShowForm);
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Name = "SS";
            ms_oThread.Priority = ThreadPriority.BelowNormal;
            ms_oThread.IsBackground = true;						// don't prevent application exit while splash screen is shown
            ms_oThread.Start();
        }

        /// <summary>
        /// Shows the splash screen form and pumps the splash screen window message loop.
        /// Once the shut down event is recived the thread will automatically exit.
        /// </summary>
        public void ShowForm()
        {
            // create, init and show the form
            Waiting frmSplash = new Waiting(customText);
            // left and top stay 0 when there is no owner, so this also falls back to centring on
            // the screen.
            if (left > 0 && top > 0)
            {
                frmSplash.Left = left;
                frmSplash.Top = top;
            }
            else
            {
                frmSplash.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            frmSplash.Show();
            DateTime showTime = DateTime.Now;

            // WaitOne(100) returns true once Close sets the event; until then the window refreshes
            // about ten times a second, and any exception also ends the loop.
            while (!shutDownThread.WaitOne(100))
            {
                try
                {
                    frmSplash.UpdateLayout();
                    frmSplash.InvalidateVisual();
                    frmSplash.waitText.Text = customText;
                    frmSplash.Refresh();
                    Thread.Yield();
                }
                catch
                {
                    break;
                }
            }
            TimeSpan interval = DateTime.Now - showTime;
            // A splash closed after 300 ms sleeps another 700 ms first.
            if (interval < TimeSpan.FromMilliseconds(1000))
            {
                Thread.Sleep(1000 - interval.Milliseconds);
            }

            frmSplash.Topmost = false;
            frmSplash.Close();
        }

        /// <summary>
        /// Shuts down the splash screen and blocks until the splash screen thread finishes (form is closed).
        /// </summary>
        public void Close()
        {
            int i = 0;
            while (i < 5)
            {
                ++i;
                if (shutDownThread.Set())
                    break;
                Thread.Sleep(20);
            }
            // Invoke waits while the UI thread brings forward a window named frmReadingPanel, or
            // else MainWindow, unless it is minimized; errors are ignored.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Window mw = null;
                    try
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            foreach (Window window in Application.Current.Windows)
                            {
                                if (window.GetType().Name == "frmReadingPanel")
                                {
                                    mw = window; break;
                                }
                            }
                            if (mw == null)
                                mw = Application.Current.MainWindow;
                            if (mw != null && mw.WindowState != WindowState.Minimized)
                            {
                                mw.Activate();
                            }
                        }
                    }
                    catch
                    {
                    }
                }), DispatcherPriority.Background);
        }
    }
}
