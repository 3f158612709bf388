using System;
using System.Windows;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// Automatic log-off of an idle session: the window is hidden and the login window asks for
    /// the password again; a failed or cancelled login logs off.
    /// </summary>
    public class AutoLogOff
    {
        /// <summary>
        /// Idle minutes before the log-off (PCLayout.ini [Power List] InactivityTimeLimit, set in
        /// the settings window); 0 is off.
        /// </summary>
        public int Minutes { get; private set; }

        private bool m_renewLogin;

        private Window m_window;

        private Action m_logoff;

        public AutoLogOff(Window window, Action logoff)
        {
            m_window = window;
            m_logoff = logoff;
            Minutes = Math.Max(0, PCLayoutINI.ReadInt("Power List", "InactivityTimeLimit", PCLayoutINI.INIFile, 0));
            m_renewLogin = PCLayoutINI.ReadBool("Power List", "AutoLogin", PCLayoutINI.INIFile, true);
        }

        /// <summary>
        /// Asks for the login again (AutoLogin "0": logs off at once); returns true when the user
        /// logged in.
        /// </summary>
        public bool Run()
        {
            if (!m_renewLogin)
            {
                m_logoff?.Invoke();
                return false;
            }
            m_window.Hide();
            MainWindow login = new MainWindow(SyroTec.Settings.settings.JalmetixServerDesc_Bar, false, true);
            login.ShowDialog();
            if (login.IsCorrectLogin)
            {
                m_window.Show();
                return true;
            }
            m_logoff?.Invoke();
            return false;
        }
    }
}
