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
            if (ms_frmSplash != null) return;
            bShow = true;
            ms_oThread = new Thread(new ThreadStart(ShowForm));
            ms_oThread.Name = "SS";
            ms_oThread.IsBackground = true;
            ms_oThread.SetApartmentState(ApartmentState.STA);
            ms_oThread.Start();
        }

        public static Waiting SplashForm
        {
            get { return ms_frmSplash; }
        }

        private static void ShowForm()
        {
            ms_frmSplash = new Waiting();
            ms_frmSplash.Show();
            System.Windows.Threading.Dispatcher.Run();
        }

        public static void CloseForm()
        {
            try
            {
                if (ms_frmSplash != null && ms_frmSplash.m_delegateClose != null)
                {
                    ms_frmSplash.Dispatcher.Invoke(ms_frmSplash.m_delegateClose);
                }                
            }
            catch 
            {
            }
        }

        private void CloseSplash()
        {
            ms_oThread = null;
            ms_frmSplash = null;
            bShow = false;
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
