/*
 * Runs the login window. On construction it finds the per-machine or per-user INI file, restores
 * the last saved login string into a bound login object and picks the branding images from marker
 * files. The login button, or Return in the password box, validates four required fields and calls
 * ServerLogin.Login. It then saves a semicolon-separated login string to the INI file, starts a
 * background help check and resolves an account source lock before opening DesignWindow and
 * closing this window. Validation messages, login failures and a caps-lock warning share one error
 * label, and the handlers avoid clearing one kind with another.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using ObleRix.Data;
using Functions = SyroTec.Common.Functions;
using Picom = SyroTec.Settings;

namespace ObleRix
{
    /// <summary>
    ///     Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow
    {
        /// <summary>
        /// This is the full INI path, built by InitialForm and used by ReadLoginString and by
        /// btnlogin_Click when saving.
        /// </summary>
        private static string m_INIpath = string.Empty;
        public static readonly string SrDesigner = "ObleRix";
        public static readonly string LOGIN = "Login";
        public static readonly string SERVERINI = "ObleRix.ini";
        private string m_username = string.Empty;
        private string m_password = string.Empty;
        private string m_PicomServerURL = string.Empty;
        private string m_PicomServerPort = string.Empty;
        /// <summary>
        /// This login object is the DataContext; its UserName, ServerIP, Port and Source are the
        /// values sent to the server.
        /// </summary>
        private login signin;

        public static bool IsOEM;
        private Action<string> onHelpSuccess;
        /// <summary>
        /// Holds the source-lock query result, which AccountSourceLockCommon reuses on later login
        /// attempts from this window.
        /// </summary>
        private string cachedSource;

        public LoginWindow()
        {
            InitializeComponent();
            InitialForm();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            DragMove();
        }

        private void InitialForm()
        {
            // Moving the working directory to the assembly's folder makes relative paths resolve
            // there rather than against wherever the process was started.
            var current = Directory.GetCurrentDirectory();
            var test = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!string.Equals(current, test))
            {
                Directory.SetCurrentDirectory(test);
            }

            // An install path containing "Program Files" keeps the INI in the machine-wide
            // application data folder; any other location uses the current user's roaming
            // application data folder.
            if (test.Contains("Program Files"))
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                m_INIpath = path + Path.DirectorySeparatorChar + "Norredor" + Path.DirectorySeparatorChar;
            }
            else
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                m_INIpath = path + Path.DirectorySeparatorChar + "PicomClient" + Path.DirectorySeparatorChar;
            }

            m_INIpath += SERVERINI;

            Picom.settings.TEMPPATH = Functions.GetWinTempPath(); // User's temp path
            var tempPath = Picom.settings.TEMPPATH + SERVERINI;
            // An INI left in the user's temp folder overwrites the stored one and is then deleted.
            // Any failure is swallowed, so the temp copy may remain and the stored file may be
            // unchanged.
            if (File.Exists(tempPath))
                try
                {
                    File.Copy(tempPath, m_INIpath, true);
                    File.Delete(tempPath);
                }
                catch
                {
                    // ignored
                }

            var loginString = ReadLoginString();
            var viewerPath = "";

            GetSetSettingfile.GetPicomViewerPath(ref viewerPath);

            signin = new login();

            if (!string.IsNullOrEmpty(loginString))
            {
                var loginFields = loginString.Split(';');

                signin.UserName = loginFields[0];
                signin.ServerIP = loginFields[2];
                signin.Port = loginFields[3];

                if (loginFields.Length > 5)
                {
                    signin.Source = loginFields[4];
                    txtSource.Text = signin.Source;
                }
            }
            else
                signin.Port = "796";

            DataContext = signin;
            CheckOEM();
        }

        /// <summary>
        ///     Check if product is OEM
        /// </summary>
        private void CheckOEM()
        {
            // Marker files are always looked up in the per-user application data folder, whatever
            // INI location InitialForm chose.
            var mdbPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PicomClient\\";

            if (Directory.Exists(mdbPath))
            {
                var folder = new DirectoryInfo(mdbPath);
                // LanviRio marker files take precedence, and GalraNo is looked for only when none
                // exist. Without the folder, both flags keep their previous values.
                IsOEM = folder.GetFiles("OEM_LanviRio*.*").Length > 0;

                if (!IsOEM) Picom.settings.IsGalraNo = folder.GetFiles("OEM_GalraNo*.*").Length > 0;
            }

            if (IsOEM)
            {
                Picom.settings.IsOEMExisted = true;
                imgOEM.Visibility = Visibility.Visible;
                imgNorredor.Visibility = Visibility.Collapsed;
                imgOEMTitle.Visibility = Visibility.Visible;
                imgGalraNo.Visibility = Visibility.Collapsed;
                imgTitle.Visibility = Visibility.Collapsed;
                copyright.Visibility = Visibility.Collapsed;

                Title = Functions.GetString("resLanviRioTitle");
                Icon = null;
            }
            else if (Picom.settings.IsGalraNo)
            {
                Picom.settings.IsOEMExisted = false;
                imgOEM.Visibility = Visibility.Collapsed;
                imgNorredor.Visibility = Visibility.Collapsed;
                imgGalraNo.Visibility = Visibility.Visible;
                copyright.Visibility = Visibility.Visible;
                logo.Margin = new Thickness(318, 0, 261, -17);
            }
            else
            {
                Picom.settings.IsOEMExisted = false;
                imgOEM.Visibility = Visibility.Collapsed;
                imgNorredor.Visibility = Visibility.Visible;
                copyright.Visibility = Visibility.Visible;
                imgGalraNo.Visibility = Visibility.Collapsed;
                logo.Margin = new Thickness(340, 0, 322, -20);
            }
        }

        #region "Form Events"

        /// <summary>
        ///     Loaded Event
        /// </summary>
        private void frmLogin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The password control's events are subscribed on load and removed again in
                // frmLogin_closing.
                txtpassword.PasswordChangedEvent += txtpassword_PasswordChanged;
                txtpassword.KeyDownClickEvent += txtpassword_KeyDown;
                txtpassword.pMouseMoveEvent += txtpassword_mousemove;

                // Focus goes to the first empty field in the order server, user name, password, so
                // a fully restored login string puts the cursor in the password box.
                if (string.IsNullOrEmpty(txtserver.Text))
                    txtserver.textArea.Focus();
                else if (string.IsNullOrEmpty(txtusername.Text))
                    txtusername.textArea.Focus();
                else
                    txtpassword.passwordArea.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show("error when loading mainwindow:" + ex.Message);
            }
        }

        /// <summary>
        ///     Form close
        /// </summary>
        private void frmLogin_closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            txtpassword.PasswordChangedEvent -= txtpassword_PasswordChanged;
            txtpassword.KeyDownClickEvent -= txtpassword_KeyDown;
            txtpassword.pMouseMoveEvent -= txtpassword_mousemove;

            Loaded -= frmLogin_Loaded;
            frmLogin.Closing -= frmLogin_closing;
        }

        /// <summary>
        ///     Read Login String from ini
        /// </summary>
        private string ReadLoginString()
        {
            // A value that ends in '=' or has other than 5 or 6 semicolon-separated fields is
            // returned as empty; for example, "a;b;c" has 3 fields and yields an empty string. A
            // null or empty read is returned unchanged.
            var result = ReadWriteINIfile.ReadString(SrDesigner, LOGIN, m_INIpath);

            if (!string.IsNullOrEmpty(result))
                if (result.EndsWith("="))
                {
                    return string.Empty;
                }
                else
                {
                    var count = result.Split(';').Length;
                    if (count != 5 && count != 6) return string.Empty;
                }

            return result;
        }

        #endregion

        /// <summary>
        ///     Error lable set to collapsed, and clean the content of the lable.
        /// </summary>
        private void ResetErrorlbl()
        {
            lblerror.Visibility = Visibility.Collapsed;
            lblerror.Content = string.Empty;
        }

        #region "login handle events"

        private void txtpassword_mousemove(object sender, MouseEventArgs e)
        {
            // The caps-lock warning is shown on mouse move. It is removed only while the label
            // shows that same text, so a validation or login error stays visible.
            var capsLock = Functions.GetString(25);
            if (Keyboard.GetKeyStates(Key.Capital) == KeyStates.Toggled)
            {
                lblerror.Visibility = Visibility.Visible;
                lblerror.Content = capsLock;
            }
            else
            {
                if (lblerror.Visibility == Visibility.Visible && lblerror.Content.ToString() == capsLock)
                    ResetErrorlbl();
            }
        }

        private void txtpassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the login button's handler with a null sender and null arguments, which
            // btnlogin_Click does not read.
            if (e.Key == Key.Return || e.Key == Key.Return) btnlogin_Click(null, null);
        }

        private void btnlogin_Click(object sender, RoutedEventArgs e)
        {
            // ResetErrorlbl sets Content to an empty string, so the ToString checks below never
            // see null, and empty Content means every check passed. Only the first missing field
            // is reported, checked in the order user, password, server, port.
            ResetErrorlbl();
            if (string.IsNullOrEmpty(txtusername.Text))
                lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(11));
            else if (string.IsNullOrEmpty(txtpassword.passwordArea.Password))
                lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(12));
            else if (string.IsNullOrEmpty(txtserver.Text))
                lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(4));
            else if (string.IsNullOrEmpty(txtport.Text))
                lblerror.Content = string.Format(Functions.GetString(17), Functions.GetString(10));

            if (!string.IsNullOrEmpty(lblerror.Content.ToString()))
            {
                lblerror.Visibility = Visibility.Visible;
                return;
            }

            signin.Password = txtpassword.passwordArea.Password;
            var picomloginstatus = ServerLogin.Login(signin.UserName, signin.Password, signin.ServerIP, signin.Port);
            // A fail result shows the generic login error, and any other non-ok result shows the
            // invalid-license message.
            if (picomloginstatus != ServerLogin.LoginError.ok)
                lblerror.Content = picomloginstatus == ServerLogin.LoginError.fail ? Functions.GetString(18) : Functions.GetString("resInvalidLicense");

            if (!string.IsNullOrEmpty(lblerror.Content.ToString()))
            {
                lblerror.Visibility = Visibility.Visible;
                return;
            }

            // User, server and port come from settings rather than signin, with "_" as the second
            // field and then either a trailing "1" or the source plus "2". This gives the 5 or 6
            // fields ReadLoginString accepts. The string is saved before the source-lock step, so
            // a source chosen there is not written by this call.
            var login = Picom.settings.UserName + ";_;" + Picom.settings.PicomServerURL + ";" +
                        Picom.settings.PicomServerPort + ";";
            if (!string.IsNullOrEmpty(signin.Source))
                login = login + signin.Source + ";2";
            else
                login += "1";
            ReadWriteINIfile.SaveSectionValue(SrDesigner, LOGIN, login, m_INIpath);

            onHelpSuccess = OnHelpSuccess;
            // Reset before each launch; only OnHelpSuccess sets it back to true, when the server's
            // help answers (checked in the background, as the main program does).
            Picom.settings.IsHelpSupported = false;
            DiscoverServerSupportedFeatures.EnableHelpCheckServer(signin.ServerIP, Picom.settings.HelpURL, Picom.settings.HelpURLChecking, onHelpSuccess);

            // Check Source lock
            string sources = string.Empty;
            AccountSourceLockCommon(ref sources);
            // A lock applies only when no source is set. The dialog previews at most 20
            // characters: "A%|B%" has length 5 and shows as "A%|B%...". Entries are split on '|'.
            // More than one opens the chooser, a single entry is used directly, and a trailing '%'
            // is trimmed, so "S1%" becomes "S1".
            if (!string.IsNullOrEmpty(sources) && string.IsNullOrEmpty(signin.Source))
            {
                int maxLen = 20;
                if (sources.Length < maxLen)
                {
                    maxLen = sources.Length;
                }
                var dialog = new frmDialog(" Source Lock Detected: " + sources.Substring(0, maxLen) + "...", null, false, false, false, "OK", "", "");
                dialog.Title = "Source Lock Found";
                dialog.ShowInTaskbar = true;
                dialog.ShowDialog();
                var sourcesAll = sources.Split('|');
                if (sourcesAll.Count() > 1)
                {
                    frmChooseSource frmChoose = new frmChooseSource(sources);
                    frmChoose.ShowDialog();
                    // An empty selection stops the login with an error and leaves this window
                    // open.
                    if (string.IsNullOrEmpty(frmChoose.selectedSource))
                    {
                        lblerror.Visibility = Visibility.Visible;
                        lblerror.Content = "No Source Selected";
                        return;
                    }
                    else
                    {
                        signin.Source = frmChoose.selectedSource.TrimEnd('%');
                    }
                }
                else
                {
                    signin.Source = sourcesAll[0].TrimEnd('%');
                }
                
            }


            DesignWindow frmDesigner = new DesignWindow();
            // The designer becomes the application's main window before this window closes.
            Application.Current.MainWindow = frmDesigner;
            frmDesigner.Source = signin.Source;
            frmDesigner.Show();
            Close();
        }
        // Use cache to reduce wait time: If already cached, return results directly without
        // Execute upon login
        private void AccountSourceLockCommon(ref string source)
        {
            // Only a non-empty cached value skips the query, so an empty result is fetched again
            // on each attempt. The query reads Source from Acct_Mgr where AccountID equals the
            // quoted settings user name and takes the first row's first column. A null result
            // leaves source as the possibly null cachedSource, which the caller tests with
            // IsNullOrEmpty.
            source = string.Empty;
            if (!string.IsNullOrEmpty(cachedSource))
            {
                source = cachedSource;
                return;
            }
            string[] fldList = new string[] { };
            string[] additionalPara = new string[] { };

            String[] Table = new String[] { "Acct_Mgr" };
            string userName = " AccountID=" + Functions.AddQuote(Picom.settings.UserName);

            var SourceLock = SQL.Select_Stmt_Ext(Table, "AcctMgr", new string[] { "Source" }, fldList, additionalPara, "", "", userName);

            if (SourceLock != null)
            {
                cachedSource = SourceLock[0][0];
            }
            source = cachedSource;
        }

        private void OnHelpSuccess(string helpURL)
        {
            // This is the help-check callback, which stores the URL the check reports.
            Picom.settings.IsHelpSupported = true;
            Picom.settings.HelpURL = helpURL;
        }

        #endregion

        #region "Title bar rqequest"

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles only between Minimized and Normal, so a maximized window is left
            // as it is.
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            else if (WindowState == WindowState.Normal) WindowState = WindowState.Minimized;
        }

        #endregion

        #region "hide/show error message"

        private void txtpassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Editing the password clears any visible error except the caps-lock warning.
            if (lblerror.Visibility == Visibility.Visible)
            {
                var capsLock = Functions.GetString(25);
                if (lblerror.Content.ToString() != capsLock)
                    ResetErrorlbl();
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // TryFindResource returns null for a missing key, and Begin would then throw;
            // btnGoBackIcon_Click starts the storyboard under this same key.
            var showloginshowserverconfig =
                TryFindResource("showloginshowserverconfig2") as Storyboard;
            showloginshowserverconfig.Begin(this);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Text made only of whitespace trims to an empty source, the same as an empty box, so
            // the source-lock step can still apply at login.
            if (!string.IsNullOrEmpty(txtSource.Text))
                signin.Source = txtSource.Text.Trim();
            else
                signin.Source = string.Empty;

            // Calls the back-button handler so that the same storyboard runs after saving.
            btnGoBackIcon_Click(this, new RoutedEventArgs());
        }

        private void btnGoBackIcon_Click(object sender, RoutedEventArgs e)
        {
            var showserverconfigshowlogin =
                TryFindResource("showloginshowserverconfig2") as Storyboard;
            showserverconfigshowlogin.Begin(this);
        }

        #endregion
    }
}
