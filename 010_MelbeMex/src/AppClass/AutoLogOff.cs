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
        /// Idle minutes before the log-off (server setting "AutoLogoffMinutes"); 0 is off.
        /// </summary>
        public int Minutes { get; private set; }

        private Window m_window;

        private Action m_logoff;

        public AutoLogOff(Window window, Action logoff)
        {
            m_window = window;
            m_logoff = logoff;
            if (SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10))
                Minutes = Math.Max(0, SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_GetServerSetting(SyroTec.Settings.settings.Hhandle.GetHandle, "AutoLogoffMinutes"));
        }

        /// <summary>
        /// Asks for the login again; returns true when the user logged in.
        /// </summary>
        public bool Run()
        {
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
