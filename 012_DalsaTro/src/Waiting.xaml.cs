/*
 * Shows a waiting window on its own background STA thread with its own dispatcher loop, so it
 * keeps drawing while the caller is busy. ShowWaiting starts that thread, ShowForm creates and
 * registers the window on it, and CloseForm or a mouse press runs CloseSplash, which clears the
 * shared static state and closes. Every write to the thread, window and bShow fields happens under
 * ms_lock.
 */
using System;
using System.Threading;
using System.Windows;


namespace DalsaTro
{
    public partial class Waiting : Window
    {
        public static bool bShow = false;
        private static Waiting ms_frmSplash;
        private static Thread ms_oThread;
        private static readonly object ms_lock = new object();
        private DelegateCloseScreen m_delegateClose;
        public Waiting()
        {
            try
            {
                InitializeComponent();
                m_delegateClose = new DelegateCloseScreen(CloseSplash);
            }
            catch
            {
            }
        }

        public static void ShowWaiting()
        {
            lock (ms_lock)
            {
                // A recorded thread means a window is showing or starting, so repeat calls do
                // nothing until a close clears it.
                if (ms_oThread != null) return;
                bShow = true;
                ms_oThread = new Thread(new ThreadStart(ShowForm));
                ms_oThread.Name = "SS";
                ms_oThread.IsBackground = true;
                // WPF windows need an STA thread; IsBackground keeps this thread from holding the
                // process open.
                ms_oThread.SetApartmentState(ApartmentState.STA);
                ms_oThread.Start();
            }
        }

        public static Waiting SplashForm
        {
            get { return ms_frmSplash; }
        }

        private static void ShowForm()
        {
            Waiting frm = new Waiting();
            lock (ms_lock)
            {
                // If CloseForm cleared ms_oThread before this window registered, this thread
                // returns without ever showing it.
                if (ms_oThread != Thread.CurrentThread) return;
                ms_frmSplash = frm;
            }
            frm.Show();
            System.Windows.Threading.Dispatcher.Run();
        }

        public static void CloseForm()
        {
            try
            {
                Waiting frm;
                lock (ms_lock)
                {
                    frm = ms_frmSplash;
                    // No window registered yet: clearing ms_oThread cancels a start still in
                    // progress, because ShowForm then finds it is no longer the current thread.
                    if (frm == null)
                    {
                        ms_oThread = null;
                        bShow = false;
                        return;
                    }
                }
                if (frm.m_delegateClose != null)
                {
                    // Invoke runs CloseSplash synchronously on the window's own thread, where the
                    // window must be closed.
                    frm.Dispatcher.Invoke(frm.m_delegateClose);
                }                
            }
            catch 
            {
            }
        }

        private void CloseSplash()
        {
            lock (ms_lock)
            {
                ms_oThread = null;
                ms_frmSplash = null;
                bShow = false;
            }
            Close();
        }

        private void frmWaiting_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CloseSplash();
        }

        private void waiting_Unloaded(object sender, RoutedEventArgs e)
        {
            System.GC.Collect();
        }

        private void frmWaiting_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CloseSplash();
        }        
    }
}
