using System.Windows;
using MelbeMex.AppClass;
using SyroTec.Utils;
using Settings = SyroTec.Settings;

namespace MelbeMex
{
    /// <summary>
    /// First run, when DashboardServers.ini does not exist yet: asks for the first server and
    /// writes it as "Server0=desc;host;port;user;view" in [Power List]. On OK it goes on to the
    /// login window itself (the start-up code returns then); on Cancel the start-up code opens the
    /// login window with no server, which shows the server setup.
    /// </summary>
    public partial class frmGatherUserInfo : Window
    {
        public bool isOK = false;

        public frmGatherUserInfo()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Description, host and port are required, as in the server setup panel.
            if (string.IsNullOrEmpty(txtServerDesc.Text.Trim()) || string.IsNullOrEmpty(txthost.Text.Trim()) || string.IsNullOrEmpty(txtport.Text.Trim()))
            {
                lblerror.Visibility = Visibility.Visible;
                lblerror.Content = SyroTec.Common.Functions.GetString(235);
                return;
            }
            string entry = txtServerDesc.Text.Trim() + ";" + txthost.Text.Trim() + ";" + txtport.Text.Trim() + ";" + txtusername.Text.Trim() + ";" + ComboHome.SelectedIndex.ToString();
            ReadWriteINIfile.SaveSectionValue("Power List", "Server0", entry, Settings.settings.FilePath + "DashboardServers.ini", true);
            isOK = true;
            Close();

            ServerInfoFromINI.RefreshServersInfo();
            MainWindow mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
