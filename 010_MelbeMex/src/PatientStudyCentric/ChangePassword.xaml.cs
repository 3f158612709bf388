/*
 * Password-change dialog that sets a user's new password on the server and then logs in again with
 * it. The user first checks the three password boxes through ValidatePasswords and a blank check.
 * ExecChangePasswordReLogin then calls the native change with a "server|port|user" string and logs
 * in with the new password. If that fails, the login feedback is turned into an error message. The
 * caller reads LoginSuccess after the window closes.
 */
using SyroTec.Utils;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeMex.PatientStudyCentric
{
    public partial class ChangePassword : Window
    {
        /// <summary>
        /// The username and the connection details below are set only by the second constructor,
        /// and ExecChangePasswordReLogin uses them.
        /// </summary>
        private string _username = "";
        private string _server = "";
        private string _port = "";
        private string _desc = "";
        /// <summary>
        /// Passed to ValidatePasswords to choose the stricter password rules.
        /// </summary>
        public bool EnforceStrong { get; set; }
        public bool LoginSuccess { get; private set; }

        public ChangePassword()
        {
            LoginSuccess = false;
            EnforceStrong = false;
            InitializeComponent();
            Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

        /// <summary>
        /// The _username parameter hides the field of the same name, hence this._username; a null
        /// owner keeps the owner window from the chained constructor.
        /// </summary>
        public ChangePassword(Window owner, string _username, bool enforceStrong, string server, string port, string desc):this()
        {
            if (owner != null) Owner = owner;
            this._username = _username;
            EnforceStrong = enforceStrong;
            _server = server;
            _port = port;
            _desc = desc;
            txtusername.Text = _username;
        }

        private void txtpassword2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnlogin_Click(null, null);
            }
        }

        private void txtpassword_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnlogin_Click(object sender, RoutedEventArgs e)
        {
            string userOldPW = this.txtoldpassword.passwordArea.Password;
            string userNewPW = this.txtpassword.passwordArea.Password;
            string userNewPWRepeated = this.txtpassword2.passwordArea.Password;

            // Common checking
            string msg = MelbeMex.AppClass.Common.ValidatePasswords(this.EnforceStrong, userOldPW, userNewPW, userNewPWRepeated);
            // ValidatePasswords returns an empty string when the three entries pass, and otherwise
            // returns the message to show.
            if (!String.IsNullOrEmpty(msg))
            {
                this.setErrorLabel(Visibility.Visible, msg);
                return;
            }

            if (SyroTec.Settings.settings.bEncryptedPasswords)
            {
                SyroTec.Common.Functions.getEncryptedpw(userNewPW);
            }
            string strUsername = txtusername.Text;
            string strNewpassword = this.txtpassword.passwordArea.Password;

            // strUsername is used only for this blank check; the server calls use the _username
            // field from the constructor.
            if (String.IsNullOrEmpty(strUsername) || String.IsNullOrEmpty(strNewpassword))
            {
                setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resPasswordBlank"));
                return;
            }

            string feedback = string.Empty;

            this.LoginSuccess = ExecChangePasswordReLogin(_username, strNewpassword, this.txtoldpassword.passwordArea.Password, _server, _port, _desc, ref feedback);
            // When the feedback maps to a message, that message is set and execution goes on to
            // Close; only the generic fallback error returns and keeps the window open.
            if (!this.LoginSuccess)
            {
                msg = LoginFeedbackHelper.processLoginFeedback(feedback);
                if (!String.IsNullOrEmpty(msg))
                {
                    this.setErrorLabel(Visibility.Visible, msg);
                }
                else
                {
                    this.setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString(18));
                    return;
                }
            }

            this.Close();
        }

        private void setErrorLabel(Visibility v, string content)
        {
            lblerror.Visibility = v;
            lblerror.Content = content;
        }

        /// <summary>
        /// Builds the target as server, port and user joined by '|', for example "srv|5000|admin".
        /// It calls the native change with a zero handle and treats a result above zero as success.
        /// Only then does it log in with the new password, so the result is true only if both steps
        /// succeed.
        /// </summary>
        public static bool ExecChangePasswordReLogin(string user, string newpw, string oldpw, string serverURL, string port, string desc, ref string feedback)
        {
            string database = serverURL + "|" + port + "|" + user; 
            // Reset first so that a failed native change returns empty feedback; only the re-login
            // step writes to it.
            feedback = "";

            bool success = Convert.ToInt32(JalmetixQRC.ExternFunctions.pqr_ChangePassword(
                    (IntPtr)0,
                    database,
                    oldpw,
                    newpw
            )) > 0; 

            // Auto login again, with new password
            if(success)
                success = MelbeMex.AppClass.Common.PowerConsoleLoginWithFeedback(user, newpw, serverURL, Convert.ToInt32(port), desc, ref feedback, AppClass.Common.LoginType.cpword);
            
            return success;
        }

    }
}
