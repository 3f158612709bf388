using System;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.AppClass;
using SyroTec.HelpViewer;
using SyroTec.Settings;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The bar on top of the study list and the reading panel: home, server switch, who is signed
    /// in, study counts, settings, help and log out. The window hands in what each button does.
    /// </summary>
    public partial class dashBoardBarControl : UserControl
    {
        public Action<object, RoutedEventArgs> homeBtnClickEvent;

        public Action<object, RoutedEventArgs> btnsetttingsClickEvent;

        public Action<object, RoutedEventArgs> logoutBtnClickEvent;

        public Action<object, SelectionChangedEventArgs> ComboServerSelectionChangedEvent;

        public Action LaunchAlert;

        public Action LaunchExpired;

        public settings.DashboardBarStatus SelectView = settings.DashboardBarStatus.All;

        public dashBoardBarControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A window without a frame, maximized, would cover the task bar: this keeps it to the
        /// work area.
        /// </summary>
        public static void SetMaxEx(Window window)
        {
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// Shows the counts and the alert button the user's general settings ask for.
        /// </summary>
        public void SetStaticsVisible()
        {
            PCLayoutINI.GeneralSetting general = PCLayoutINI.GeneralSetting.Instance;
            lblSTAT.Visibility = general.bShowSTAT ? Visibility.Visible : Visibility.Collapsed;
            lblASAP.Visibility = general.bShowASAP ? Visibility.Visible : Visibility.Collapsed;
            lblExpire.Visibility = general.bShowExpire ? Visibility.Visible : Visibility.Collapsed;
            btnAlert.Visibility = general.bShowAlert ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (homeBtnClickEvent != null)
                homeBtnClickEvent(sender, e);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (btnsetttingsClickEvent != null)
                btnsetttingsClickEvent(sender, e);
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            if (logoutBtnClickEvent != null)
                logoutBtnClickEvent(sender, e);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpMediator.ShowHelp("Dashboard", settings.HelpURL);
        }

        private void ComboServer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboServerSelectionChangedEvent != null)
                ComboServerSelectionChangedEvent(sender, e);
        }

        private void btnAlert_Click(object sender, RoutedEventArgs e)
        {
            if (LaunchAlert != null)
                LaunchAlert();
        }

        private void btnExpire_Click(object sender, RoutedEventArgs e)
        {
            if (LaunchExpired != null)
                LaunchExpired();
        }
    }
}
