/*
 * Yes/No/Cancel dialog that shows a message and two password boxes; the caller reads IsOK,
 * IsCancel and the passwords after it closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmConfirmLogin.xaml
    /// </summary>
    public partial class frmConfirmLogin : Window
    {
        public bool IsNotShow;
        public bool IsOK;
        public bool IsCancel;
        public bool IsExtra;
        public bool IsExtra2;
        public bool bRequestAsYes;

        public frmConfirmLogin()
        {
            InitializeComponent();
        }

        public frmConfirmLogin(string info)
            : this()
        {
            lblText.Content = info;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.IsOK = false;
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            this.IsOK = true;
            this.Close();
        }

        /// <summary>
        /// Cancel also sets IsCancel, which No leaves unset, so a caller can tell the two apart;
        /// both leave IsOK false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsCancel = true;
            this.IsOK = false;
            this.Close();
        }

        /// <summary>
        /// Returns the box contents as typed; it can be read after the dialog has closed.
        /// </summary>
        public string passW ()
        {
            return pwPass.Password;
        }

        public string passO ()
        {
            return pwOwner.Password;
        }
    }
}
