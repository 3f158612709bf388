using System.Windows;

namespace MelbeMex
{
    /// <summary>
    /// The image stream host of a server entry, kept as "host" or "host;port" (the last fields of
    /// the entry in DashboardServers.ini). An empty host clears it.
    /// </summary>
    public partial class frmImageStreamSetup : Window
    {
        public bool isOK = false;

        public string imageStreamHostPort = string.Empty;

        public frmImageStreamSetup(string imageStreamHost)
        {
            InitializeComponent();
            string[] parts = (imageStreamHost ?? string.Empty).Split(';');
            txtHost.Text = parts[0];
            txtPort.Text = parts.Length > 1 ? parts[1] : string.Empty;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            imageStreamHostPort = txtHost.Text.Trim();
            if (imageStreamHostPort.Length > 0 && txtPort.Text.Trim().Length > 0)
            {
                imageStreamHostPort += ";" + txtPort.Text.Trim();
            }
            isOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
