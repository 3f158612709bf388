/*
 * Modal login window that checks whether the entered username and password form an admin account
 * for the given owner. It closes only when the check succeeds, and the caller reads isLogin
 * afterwards.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeMex.PatientStudyCentric
{
    public partial class Authenticate : Window
    {
        private string _owner = "";

        /// <summary>
        /// False until AcctMgrView.isAdminAcct accepts the credentials, so closing the window any
        /// other way leaves it false.
        /// </summary>
        public bool isLogin { get; private set; }
        
        public Authenticate()
        {
            isLogin = false;
            InitializeComponent();
            Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so isLogin and the window owner are set before
        /// the owner id is stored.
        /// </summary>
        public Authenticate(string owner_in):this()
        {
            _owner = owner_in;
        }

        private void txtpassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Enter submits the form with null arguments, which btnlogin_Click does not read.
                btnlogin_Click(null, null);
            }
        }

        private void btnlogin_Click(object sender, RoutedEventArgs e)
        {
            string strUsername = txtusername.Text;
            string strPassword = txtpassword.passwordArea.Password;

            if (String.IsNullOrEmpty(strUsername) || String.IsNullOrEmpty(strPassword))
            {
                setErrorLabel(Visibility.Visible, "Username or Password cannot be blank.");
                return;
            }

            isLogin = AcctMgrView.isAdminAcct(strUsername, strPassword, _owner);

            // On a failed check the window stays open and shows the error text, so the user can
            // try again.
            if (!isLogin)
            {
                setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString(18));
                return;
            }

            this.Close();
        }

        private void setErrorLabel(Visibility v, string content)
        {
            lblerror.Visibility = v;
            lblerror.Content = content;
        }
    }
}
