/*
 * Runs a login dialog. A semicolon-separated login string passed to the constructor pre-fills a
 * credential object that becomes the data context. The login button checks the username, password
 * and server fields, then calls UserServiceProxy.Login over https and retries over http. On
 * success it copies user, password, server and owner into the shared settings, saves the login
 * string encrypted to DalsaTro.ini in the Windows temp folder, reloads through ProcessData.ReadINI
 * and closes, after which callers read IsCorrectLogin and loginString. Password-box handlers
 * attached on Loaded and removed on Closing keep the error label and the Caps Lock hint in step
 * with typing.
 */
using FenviBex.Common;
using FenviBex.Utils;
using DalsaTro.AppClass;
using static SharedLibraries.ShareTypes;
using SyroTec;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalsaTro
{
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Holds user name, password and server IP for the login call and serves as DataContext;
        /// only the constructor taking a login string creates it, and btnlogin_Click relies on it
        /// being set.
        /// </summary>
        private AppUserCredential userCredential;
        private string m_INIpath = string.Empty;
        /// <summary>
        /// Semicolon-separated login string: the value given to the constructor, replaced after a
        /// successful login by the rebuilt user;password;server;1 string that loginString exposes.
        /// </summary>
        private string m_login = string.Empty;
        /// <summary>
        /// Set true only after the service reports Success; it stays false on empty fields,
        /// connection failure or a rejected login, so a caller can check it once the window has
        /// closed.
        /// </summary>
        public bool IsCorrectLogin = false;
        private string m_username = string.Empty;
        private string m_password = string.Empty;
        private string m_JalmetixServerURL = string.Empty;
        private string m_JalmetixServerPort = string.Empty;
        public string loginString { get { return m_login; } }

        public LoginWindow()
        {
            InitializeComponent();
        }

        public LoginWindow(string login)
            : this()
        {
            m_login = login;
            InitialForm();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove moves the window while the left button stays down, so pressing on any area
            // that does not handle the click itself drags the window.
            DragMove();
        }

        private void InitialForm()
        {
            settings.TEMPPATH = Functions.GetWinTempPath();
            string iniPath = "";
            GetSetSettingfile.GetPicomViewerPath(ref iniPath);
            this.m_INIpath = settings.TEMPPATH + "DalsaTro.ini";
            this.userCredential = new AppUserCredential();
            // An empty string leaves the credential blank; otherwise parts 0, 1 and 2 give user,
            // password and server, so at least three ';'-separated parts are needed and a fourth
            // is ignored. Example: "u;p;host;1" gives user u, password p, server host.
            if (!string.IsNullOrEmpty(m_login))
            {
                string[] loginarr = m_login.Split(new char[] { ';' });
                this.userCredential.UserName = loginarr[0];
                this.userCredential.Password = loginarr[1];
                this.userCredential.ServerIP = loginarr[2];
            }
            this.DataContext = this.userCredential;
        }        

        private void frmmain_closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the password-box handlers added in frmLogin_Loaded, then this window's own
            // Loaded and Closing handlers, so none of these subscriptions outlive the window.
            txtpassword.PasswordChangedEvent -= new System.Action<object, RoutedEventArgs>(txtpassword_PasswordChanged);
            txtpassword.KeyDownClickEvent -= new System.Action<object, KeyEventArgs>(txtpassword_KeyDown);
            txtpassword.pMouseMoveEvent -= txtpassword_mousemove;
            this.Loaded -= frmLogin_Loaded;
            frmmain.Closing -= new CancelEventHandler(frmmain_closing);
        }        

        private void frmLogin_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                txtpassword.PasswordChangedEvent += new System.Action<object, RoutedEventArgs>(txtpassword_PasswordChanged);
                txtpassword.KeyDownClickEvent += new System.Action<object, KeyEventArgs>(txtpassword_KeyDown);
                txtpassword.pMouseMoveEvent += new System.Action<object, System.Windows.Input.MouseEventArgs>(txtpassword_mousemove);

                // Focus goes to the first empty field in the order server, then username; when
                // both hold text the caret lands in the password area, ready for Enter.
                if (!string.IsNullOrEmpty(txtserver.Text))
                {
                    if (string.IsNullOrEmpty(txtusername.Text))
                    {
                        this.txtusername.textArea.Focus();
                    }
                    else
                    {
                        this.txtpassword.passwordArea.Focus();
                    }
                }
                else
                {
                    this.txtserver.textArea.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("error when loading mainwindow:" + ex.Message);
            }
        }

        /// <summary>
        /// 显示密码框按键提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtpassword_mousemove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string message = Functions.GetString(25);
            // The test is exact equality with Toggled, so the hint shows while Caps Lock is on but
            // not held down; with Caps Lock off the label is cleared only if it shows this same
            // hint, leaving other errors in place.
            KeyStates kstate = Keyboard.GetKeyStates(System.Windows.Input.Key.Capital);
            if (kstate == KeyStates.Toggled)
            {
                this.lblerror.Visibility = Visibility.Visible;
                this.lblerror.Content = message;
            }
            else
            {
                if (this.lblerror.Visibility == Visibility.Visible && this.lblerror.Content.ToString() == message)
                {
                    this.ResetErrorlbl();
                }
            }
        }

        /// <summary>
        /// text changed event for password textbox
        /// </summary>
        private void txtpassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            string message = Functions.GetString(25);
            // Typing hides any error except the Caps Lock hint, which only the mouse-move check
            // removes; Collapsed also drops the label's layout space, unlike the Hidden used
            // elsewhere.
            if (this.lblerror.Visibility == Visibility.Visible && this.lblerror.Content.ToString() != message)
            {
                this.lblerror.Visibility = Visibility.Collapsed;
                this.lblerror.Content = "";
            }
        }

        void txtpassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter goes through the same path as the button; passing nulls works because
                // btnlogin_Click never reads sender or e.
                this.btnlogin_Click(null, null);
            }
        }

        private void btnlogin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The using block disposes the WaitCursor on every exit, including each early return
            // below.
            using (new WaitCursor())
            {
                int connectFlag = 0;
                // Fields are checked in the order username, password, server; the first empty one
                // fills format string 17 with its label string (11, 12 or 4) and stops.
                if (string.IsNullOrEmpty(txtusername.Text))
                {
                    this.lblerror.Visibility = Visibility.Visible;
                    this.lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(11));
                    return;
                }
                if (string.IsNullOrEmpty(txtpassword.passwordArea.Password))
                {
                    this.lblerror.Visibility = Visibility.Visible;
                    this.lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(12));
                    return;
                }
                if (string.IsNullOrEmpty(txtserver.Text))
                {
                    this.lblerror.Visibility = Visibility.Visible;
                    this.lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(4));
                    return;
                }
                this.lblerror.Visibility = Visibility.Hidden;

                // The password is read from the password area itself, while the server IP comes
                // from userCredential rather than from txtserver.
                this.userCredential.Password = this.txtpassword.passwordArea.Password;
                settings.ServerIP = this.userCredential.ServerIP;
                ServiceStatus serverstatus;

                // connectFlag picks the scheme: 0 builds an https address, 1 an http one. An
                // exception from Login bumps the flag and retries, so at most two attempts run;
                // after the second failure message 18 shows and the method returns. A call that
                // returns without throwing leaves the loop even if it reports failure.
                while (true)
                {
                    if (connectFlag == 0)
                    {
                        settings.BaseAddressUrl = "https://" + settings.ServerIP + "/JalmetixDataService/dataTransfer";
                    }
                    else
                    {
                        settings.BaseAddressUrl = "http://" + settings.ServerIP + "/JalmetixDataService/dataTransfer";
                    }

                    try
                    {
                        serverstatus = UserServiceProxy.Login(userCredential);
                        break;
                    }
                    catch (Exception)
                    {
                        connectFlag++;
                        if (connectFlag < 2) continue;
                        this.IsCorrectLogin = false;
                        this.lblerror.Visibility = Visibility.Visible;
                        this.lblerror.Content = Functions.GetString(18);
                        return;
                    }

                }

                //log in service fail
                if (!serverstatus.Success)
                {
                    // Reached when the service answered but refused the credentials; the message
                    // is the same string 18 used for a connection failure.
                    this.IsCorrectLogin = false;
                    this.lblerror.Visibility = Visibility.Visible;
                    this.lblerror.Content = Functions.GetString(18);
                    return;
                }
                this.IsCorrectLogin = true;
                //login success
                settings.UserName = this.userCredential.UserName;
                settings.PassWord = this.userCredential.Password;
                settings.OWNER = serverstatus.Owner;

                //encrypt login info
                this.m_login = settings.UserName + ";" + settings.PassWord + ";" + settings.ServerIP + ";1";
                // m_login now has the layout InitialForm splits, and is encrypted before being
                // written to the Login key of the DATA_TRANSFER section.
                string login = CryptorEngine.Encrypt(this.m_login, true);
                ReadWriteINIfile.SaveSectionValue(settings.DATA_TRANSFER, "Login", login, Functions.GetWinTempPath() + "DalsaTro.ini");
                // ReadINI runs after the write so it sees the newly saved login before the window
                // closes.
                AppClass.ProcessData.ReadINI();
                this.Close();
            }
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only Normal and Minimized are swapped; a Maximized window is left as it is.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        private void ResetErrorlbl()
        {
            // Hidden keeps the label's layout space, so the form does not shift when the message
            // clears.
            this.lblerror.Visibility = Visibility.Hidden;
            this.lblerror.Content = "";
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as owner, so the login window stays blocked until it
            // closes.
            Diagram about = new Diagram();
            about.Owner = this;
            about.ShowDialog();
        }
    }
}
