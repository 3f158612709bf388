/*
 * Runs the sign-in window: it applies OEM branding, lets the user pick, add, edit or delete a
 * server entry kept in an INI file, and signs in. btnlogin_Click checks the fields and the MFA
 * state. It then calls LoginwaitCallback and LoginCompleted in turn, or runs them on a
 * BackgroundWorker when the password is the "saml" marker. LoginCompleted records the server and
 * opens either frmStudyCentric or OrderView. The close reason set along the way decides whether
 * closing this window also ends the process. Shared state passes between the steps through fields
 * such as m_login, goodlogin, gblFeedback and the static bMFA.
 */
using Infragistics.Controls.Menus;
using Microsoft.Win32;
using MelbeMex.AppClass;
using MelbeMex.OrderCentric;
using MelbeMex.PatientStudyCentric;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using static SyroTec.Utils.JalmetixQRC;
using Settings = SyroTec.Settings;
using GetSetSettingfile = SyroTec.Utils.GetSetSettingfile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Why this window closes; frmmain_closed reads it to choose between handing off to another
        /// window and shutting the whole process down.
        /// </summary>
        public enum CloseReason
        {
            /// <summary>
            /// Initial value. frmMainWin_Closing turns it into System if nothing else set a reason
            /// before closing.
            /// </summary>
            Default = 0,
            /// <summary>
            /// Set by btnClose_Click; makes frmmain_closed shut down the dispatcher and application
            /// and kill the process.
            /// </summary>
            EndTask = 1,
            /// <summary>
            /// Not assigned anywhere in this window's code.
            /// </summary>
            Logoff = 2,
            /// <summary>
            /// Set just before this window closes to hand off to frmStudyCentric or OrderView, so
            /// the closed handler does not shut the application down.
            /// </summary>
            User = 3,
            /// <summary>
            /// Set when a sign-in succeeds during auto logoff; the window closes without opening a
            /// new main view.
            /// </summary>
            AutoLogoffOK = 4,
            /// <summary>
            /// Assigned on any close that had no reason yet; treated like EndTask in
            /// frmmain_closed.
            /// </summary>
            System = 5
        }

        /// <summary>
        /// Holds the server list, the selected server and the entered credentials; it is also the
        /// DataContext for the bindings. It is disposed and set to null in frmmain_closed, so
        /// handlers that run later must not use it.
        /// </summary>
        private Login m_login;
        /// <summary>
        /// Full path of DashboardServers.ini under the settings folder; the server entries are read
        /// from it and written back to its "Power List" section.
        /// </summary>
        private string m_INIpath = string.Empty;
        /// <summary>
        /// Set to true only after LoginCompleted has recorded the signed-in server; callers can
        /// read it once the window has closed.
        /// </summary>
        public bool IsCorrectLogin = false;
        /// <summary>
        /// Server to pre-select. InitialForm fills it from m_login, and the second constructor can
        /// overwrite it. frmLogin_Loaded applies it once and then clears it.
        /// </summary>
        private string m_focusedServer = string.Empty;
        /// <summary>
        /// Result of the last sign-in attempt. LoginwaitCallback writes it and LoginCompleted reads
        /// it to choose between the error path and the success path.
        /// </summary>
        private bool goodlogin = false;
        /// <summary>
        /// Button that started the current attempt; it is disabled until the next LayoutUpdated
        /// re-enables it. It stays null when the Enter key started the attempt.
        /// </summary>
        private Button loginBtn = null;
        /// <summary>
        /// Created on the first SAML sign-in and reused after that; while it is busy, more login
        /// clicks are ignored.
        /// </summary>
        private BackgroundWorker samlWorker = null;
        /// <summary>
        /// Static, so the MFA state outlives this window. When true, the password box takes an MFA
        /// code instead of the password.
        /// </summary>
        public static bool bMFA = false;

        /// <summary>
        /// Image stream setup dialog from the last btnImageStream_Click; its isOK and
        /// imageStreamHostPort are read once it closes.
        /// </summary>
        public frmImageStreamSetup iwa;
        /// <summary>
        /// True when this window was opened for an auto logoff. A successful sign-in then closes it
        /// with AutoLogoffOK instead of opening a new main view.
        /// </summary>
        private bool inAutoLogoff;
        /// <summary>
        /// Callback handed to DiscoverServerSupportedFeatures; it records the help URL when the
        /// help server check succeeds.
        /// </summary>
        private Action<string> onHelpSuccess = null; 
        CloseReason m_closeReason = CloseReason.Default;
        /// <summary>
        /// Study view opened after a sign-in with view index 0; FMain_Closed clears it.
        /// </summary>
        private PatientStudyCentric.frmStudyCentric fMain;

        /// <summary>
        /// Server feedback text from the last PowerConsoleLoginWithChangePassword call. It is
        /// written on the worker thread in the SAML case and read by LoginCompleted.
        /// </summary>
        private string gblFeedback = "";

        /// <summary>
        /// MainWindow initial
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first, since every later step touches named controls.
            InitializeComponent();
            dashboardBar.Visibility = Visibility.Collapsed;
            // m_login must exist before SetSSOPassword and InitialForm run, because both read or
            // write its server data and password.
            m_INIpath = Settings.settings.FilePath + "DashboardServers.ini";
            m_login = new Login(m_INIpath);
            // Pre-fills both password boxes with "saml", "IWA" or empty, depending on the SSO
            // registry setting.
            SetSSOPassword();
            // InitialForm sets m_focusedServer from m_login, so the constructor below that chains
            // to this one overwrites it with the caller's server.
            InitialForm();
        }

        /// <summary>
        /// Open readingPanel or autoLogoff case
        /// </summary>
        public MainWindow(string focusedServer, bool readingPanelOpen = false, bool autoLogoff = false)
            : this()
        {
            // Applied here and again in frmLogin_Loaded. m_login.selectedserver may be changed in
            // between by the tree or the combo while the window loads.
            m_focusedServer = focusedServer;
            if (!string.IsNullOrEmpty(m_focusedServer))
            {
                m_login.selectedserver = m_focusedServer;
            }

            // With a reading panel open, the window can't be closed from its own button, and the
            // reason is shown in lblerror.
            if (readingPanelOpen)
            {
                btnClose.Visibility = Visibility.Collapsed;
                lblerror.Visibility = Visibility.Visible;
                lblerror.Content = SyroTec.Common.Functions.GetString("resActiveReadingPanel");
            }
            // Read in LoginCompleted to close this window instead of opening a new main view.
            inAutoLogoff = autoLogoff;
        }

        /// <summary>
        /// Method for DragMove.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down; WPF throws
            // InvalidOperationException otherwise, hence the state check.
            base.OnMouseLeftButtonDown(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Initial the form
        /// </summary>
        private void InitialForm()
        {
            // Branding is chosen by marker files in the PicomClient folder under the roaming
            // AppData folder, not by settings.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PicomClient\\";
            if (Directory.Exists(path))
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if (di.GetFiles("OEM_LanviRio*.*").Length > 0)
                {
                    Settings.settings.IsOEMExisted = true;
                    imgOEM.Visibility = Visibility.Visible;
                    imgNorredor.Visibility = Visibility.Collapsed;
                    imgOEMTitle.Visibility = Visibility.Visible;
                    logo2.Visibility = Visibility.Collapsed;
                    copyright.Visibility = Visibility.Collapsed;
                    this.Title = SyroTec.Common.Functions.GetString("resLanviRioTitle");
                    imgGalraNo.Visibility = Visibility.Collapsed;
                    Icon = null;
                }
                else
                {
                    // Without the first marker, the second pattern decides IsGalraNo, which picks
                    // imgGalraNo over imgNorredor.
                    Settings.settings.IsGalraNo = di.GetFiles("OEM_GalraNo*.*").Length > 0;
                    Settings.settings.IsOEMExisted = false;
                    imgOEM.Visibility = System.Windows.Visibility.Collapsed;
                    copyright.Visibility = System.Windows.Visibility.Visible;
                    if (Settings.settings.IsGalraNo)
                    {
                        imgNorredor.Visibility = Visibility.Collapsed;
                        logo2.Visibility = Visibility.Collapsed;
                        imgGalraNo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        imgNorredor.Visibility = System.Windows.Visibility.Visible;
                        imgGalraNo.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                // If the folder is missing, IsGalraNo keeps whatever value it already had.
                Settings.settings.IsOEMExisted = false;
                // The same logo choice as the branch above, but driven only by the saved IsGalraNo
                // flag.
                imgOEM.Visibility = System.Windows.Visibility.Collapsed;
                copyright.Visibility = System.Windows.Visibility.Visible;
                if (Settings.settings.IsGalraNo)
                {
                    imgNorredor.Visibility = Visibility.Collapsed;
                    logo2.Visibility = Visibility.Collapsed;
                    imgGalraNo.Visibility = Visibility.Visible;
                }
                else
                {
                    imgNorredor.Visibility = System.Windows.Visibility.Visible;
                    imgGalraNo.Visibility = Visibility.Collapsed;
                }
            }

            // Both calls run for their side effects on the stored paths; their results are not
            // used here.
            GetSetSettingfile.GetPicomPermanentPath();
            GetSetSettingfile.GetLocalCachePath();

            // With no servers configured, the login box is hidden and a simulated click on
            // btnServerConfig opens the server setup straight away.
            if (m_login.serverinfo.Count == 0)
            {
                loginBox.Visibility = Visibility.Collapsed;
                btnServerConfig.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }

            // The combo shares this window's Login object, so a selection there and the fields
            // bound through DataContext see the same data.
            ComboServer.login = m_login;
            this.DataContext = m_login;
            m_focusedServer = m_login.selectedserver;
            // Any combo selection change now runs GetLoginInfoFromCombo.
            ComboServer.ComboSelectionChangedEvent = GetLoginInfoFromCombo;
        }


        /// <summary>
        ///Invoked when the frmmain is loaded 
        /// </summary>
        private void frmLogin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // m_focusedServer is used once: it is applied here and cleared, so a later Loaded
                // event doesn't reset the user's choice.
                if (!string.IsNullOrEmpty(m_focusedServer))
                {
                    m_login.selectedserver = m_focusedServer;
                }
                m_focusedServer = string.Empty;

                this.Activate();
                // In MFA mode the prompt changes to the MFA label and the saved password is
                // blanked, so the user types the code and not the password.
                if (bMFA)
                {
                    lblPassword.Content = SyroTec.Common.Functions.GetString("resMFAlabel");
                    lblPassword2.Content = SyroTec.Common.Functions.GetString("resMFAlabel");
                    m_login.password = string.Empty;
                }
                // txtpassword1 is the password box of the configuration panel and txtpassword that
                // of the login panel; both get the same handlers, which frmmain_closed detaches
                // again.
                txtpassword1.passwordArea.Password = m_login.password;
                txtpassword1.PasswordChangedEvent += this.txtpassword_PasswordChanged;
                txtpassword1.KeyDownClickEvent += this.txtpassword_KeyDown;
                txtpassword1.pMouseMoveEvent += this.txtpassword_mousemove;

                txtpassword.PasswordChangedEvent += this.txtpassword_PasswordChanged;
                txtpassword.KeyDownClickEvent += this.txtpassword_KeyDown;
                txtpassword.pMouseMoveEvent += this.txtpassword_mousemove;

            }
            catch (Exception ex)
            {
                // A failure while loading is shown and logged, and the window stays open.
                System.Windows.MessageBox.Show(SyroTec.Common.Functions.GetString("resMainWindowError") + ex.Message);
                Logger.Instance.WriteException("loading main window", ex);
            }
        }

        /// <summary>
        /// Releases the Login object and detaches the password handlers added in frmLogin_Loaded.
        /// Then it shuts down the process only for EndTask or System; handing off to another view
        /// leaves the application running.
        /// </summary>
        private void frmmain_closed(object sender, EventArgs e)
        {
            m_login.Dispose();
            m_login = null;
            ComboServer.login = null;
            txtpassword1.PasswordChangedEvent -= this.txtpassword_PasswordChanged;
            txtpassword1.KeyDownClickEvent -= this.txtpassword_KeyDown;
            txtpassword1.pMouseMoveEvent -= this.txtpassword_mousemove;

            txtpassword.PasswordChangedEvent -= this.txtpassword_PasswordChanged;
            txtpassword.KeyDownClickEvent -= this.txtpassword_KeyDown;
            txtpassword.pMouseMoveEvent -= this.txtpassword_mousemove;

            // User and AutoLogoffOK skip this, because another window may now be the application's
            // main window.
            if (m_closeReason == CloseReason.EndTask || m_closeReason == CloseReason.System)
            {
                try
                {
                    // Stops the dispatcher, shuts down the application, disposes the logger and
                    // kills the process, in that order. Failures in the last two steps are
                    // swallowed, and a TaskCanceledException from the shutdown is ignored.
                    Dispatcher.InvokeShutdown();
                    Application.Current.Shutdown();
                    try
                    {
                        Logger.Instance.Dispose();
                        Process.GetCurrentProcess().Kill();
                    }
                    catch { }
                }
                catch (System.Threading.Tasks.TaskCanceledException) { }
            }
        }

        private void txtpassword_mousemove(object sender, MouseEventArgs e)
        {
            // Resource string 25 is the text shown while Caps Lock is toggled; the password
            // handlers compare label contents against it.
            string pLockString = SyroTec.Common.Functions.GetString(25);
            // Runs while the mouse moves over either password box. Caps Lock on shows the warning
            // on both labels.
            if (Keyboard.GetKeyStates(Key.CapsLock) == KeyStates.Toggled)
            {
                setErrorLabel(Visibility.Visible, pLockString);
            }
            else if (Visibility.Visible == lblerror.Visibility)
            {
                // With Caps Lock off, both labels are cleared only if one of them is empty or
                // shows the Caps Lock text. Any other visible error stays up.
                if (lblerror.Content == null
                      || lblerror.Content.ToString() == pLockString
                      || lblerror1.Content == null
                      || lblerror1.Content.ToString() == pLockString
                      )
                {
                    setErrorLabel(Visibility.Collapsed, string.Empty);
                }
            }
        }

        private void txtpassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter passes null for the sender, so btnlogin_Click doesn't disable a button for
            // this attempt.
            if (e.Key == Key.Return)
            {
                btnlogin_Click(null, null);
            }
        }

        /// <summary>
        /// Drops Topmost so a SAML sign-in window from outside this one can appear in front, and
        /// shows the SAML waiting message.
        /// </summary>
        private void DisplaySAML()
        {
            Topmost = false;
            setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resSAML"));
            // setErrorLabel already refreshes the label; this second refresh is on lblerror only.
            lblerror.Refresh();
        }

        /// <summary>
        /// Second half of a sign-in. It runs on the UI thread after LoginwaitCallback, either
        /// called directly or as the worker's RunWorkerCompleted. It takes either the failure path,
        /// which ends with a return, or the success path that opens the next view.
        /// </summary>
        private void LoginCompleted(object sender, EventArgs e)
        {
            try
            {
                string val = gblFeedback; // must use temp value, so main thread (LoginCompleted) does not change it
                // Captured first because the success path re-keys LoginServers and ServerItems
                // under this description.
                string orgServerDesc = m_login.serverdesc;
                if (!goodlogin)
                {
                    // When a SAML attempt fails, the SAML message is shown again; the error set a
                    // few lines below replaces it.
                    if (!string.IsNullOrEmpty(m_login.password) && m_login.password.Equals("saml", StringComparison.OrdinalIgnoreCase))
                    {
                        setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resSAML"));
                    }
                    // Feedback asking for an MFA code switches to MFA mode. The real password is
                    // kept in Settings.settings.PassWord so btnlogin_Click can restore it once the
                    // code is accepted.
                    if (!string.IsNullOrEmpty(val) && val.ToLower().Contains("mfa code"))
                    {
                        MainWindow.bMFA = true;
                        lblPassword.Content = SyroTec.Common.Functions.GetString("resMFAlabel");
                        lblPassword2.Content = SyroTec.Common.Functions.GetString("resMFAlabel");
                        Settings.settings.PassWord = m_login.password;
                        m_login.password = string.Empty;
                        txtpassword.clearBtn_Click(this, new RoutedEventArgs());
                    }

                    // Known feedback texts get a friendlier message; anything else is shown as
                    // resource string 18 followed by the raw feedback.
                    string strErr = LoginFeedbackHelper.processLoginFeedback(val);
                    if (string.IsNullOrEmpty(strErr))
                    {
                        strErr = SyroTec.Common.Functions.GetString(18) + val;
                    }
                    setErrorLabel(Visibility.Visible, strErr);

                    // Ask the user to enter a valid email address so that
                    // we can update database.
                    if (!string.IsNullOrEmpty(val) && val.ToLower().Contains("invalid email"))
                    {
                        frmDialog fd = new frmDialog(SyroTec.Common.Functions.GetString("resPromptEmail"), string.Empty, false, false, false, SyroTec.Common.Functions.GetString("resSubmit"), string.Empty, SyroTec.Common.Functions.GetString("resCancel"));
                        fd.Title = SyroTec.Common.Functions.GetString("resEmailErr");
                        fd.inputBox.Visibility = Visibility.Visible;
                        fd.IconImage.Visibility = Visibility.Collapsed;
                        fd.ShowDialog();
                        setErrorLabel(Visibility.Collapsed, string.Empty);
                        if (fd.IsOK)
                        {
                            string email = fd.inputBox.Text;
                            // The update is attempted only when the native library exports
                            // pqr_UpdateEmail; otherwise the entered address is dropped.
                            if (SyroTec.Common.Functions.QRC_DLL_Has_Method("pqr_UpdateEmail"))
                            {
                                int pnPort = 0;
                                // If the port doesn't parse, pnPort stays 0.
                                int.TryParse(m_login.port, out pnPort);
                                string pUsername = string.Empty;
                                // The name to update is taken from the first apostrophe onward,
                                // with apostrophes trimmed. For example, feedback "invalid email
                                // for 'user1'" gives "'user1'", then "user1". An apostrophe at
                                // index 0 is skipped and leaves the name empty.
                                int ptoken = val.IndexOf('\'');
                                if (ptoken > 0)
                                {
                                    pUsername = val.Substring(ptoken);
                                    pUsername = pUsername.Trim('\'');
                                }
                                try
                                {
                                    ExternFunctions.pqr_UpdateEmail(m_login.host, pnPort, m_login.username, pUsername, email);
                                }
                                catch (Exception ex)
                                {
                                    // Rethrows to the outer catch of this method, which shows the
                                    // message in a box.
                                    throw ex;
                                }
                            }
                        }
                    }

                    return;
                }

                // Sets up the per-instance temp path before asking whether this user is already
                // running on the same server.
                AppClass.Common.SetMultiInstancesTempPath();
                // If the same user is already running against the same server URL, the user is
                // asked. "OK" logs it and shuts the application down; the other button ("Debug")
                // goes on with the sign-in.
                if (ServerInfoFromINI.runningInstance(Settings.settings.UserName, Settings.settings.PicomServerURL))
                {
                    bool IsSetTopmost = false;

                    frmDialog fd = new frmDialog(SyroTec.Common.Functions.GetString("resDashboardRunSameUser"), "", false, IsSetTopmost, false, "OK", "", "Debug");
                    fd.ShowDialog();
                    if (fd.IsOK)
                    {
                        Logger.Instance.WriteToLogInformation("settings.ServerInfo contains " + Settings.settings.PicomServerURL + "-" + Settings.settings.UserName);
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                }

                
                // Language and profiles load only after the duplicate-instance check has passed.
                AppClass.Common.SetLanguage();
                AppClass.Common.LoadProfiles();


                // Setting settings.HelpURL and settings.IsHelpSupported
                onHelpSuccess = OnHelpSuccess;
                // The help flag is cleared first; OnHelpSuccess sets it again, with the URL, only
                // if the help check against the signed-in host succeeds.
                Settings.settings.IsHelpSupported = false;
                DiscoverServerSupportedFeatures.Reset("", "", "", onHelpSuccess);
                DiscoverServerSupportedFeatures.EnableHelpCheckServer(m_login.host, Settings.settings.HelpURL, Settings.settings.HelpURLChecking, onHelpSuccess);

                PCLayoutINI.ResetGlobalSettings();

                // When NotifyUpdate returns true, this window closes without signing in; the close
                // reason becomes System, so the process ends.
                if (SyroTec.Common.Functions.NotifyUpdate() == true)
                {
                    this.Close(); 
                    return;
                }

                ServerInfoFromINI.SignIn();

                // Records the credentials and image stream host under the description captured at
                // entry. Removing before adding replaces any earlier entry for the same
                // description.
                LoginServer ls = new LoginServer();
                ls.username = m_login.username;
                ls.password = m_login.password;
                ls.serverURL = m_login.host;
                ls.serverPort = m_login.port;
                ls.imageStreamHost = m_login.imageStreamHost;
                Settings.settings.ImageStreamHost = m_login.imageStreamHost;
                Settings.settings.LoginServers.Remove(orgServerDesc);
                Settings.settings.LoginServers.Add(orgServerDesc, ls);
                // A new description is added to ServerItems and saved. The combo's selection
                // handler is detached around the change so adding the item doesn't trigger
                // GetLoginInfoFromCombo.
                if (!Settings.settings.ServerItems.Contains(orgServerDesc))
                {
                    ComboServer.removeComboServer_SelectionChanged();
                    Settings.settings.ServerItems.Add(orgServerDesc);
                    Save(false);
                    ComboServer.restoreComboServer_SelectionChanged();
                }
                Settings.settings.PicomServerDesc_Bar = orgServerDesc;
                ls = null;

                IsCorrectLogin = true;

                // The view choice starts from ComboHome, which btnlogin_Click set from the
                // server's default view index.
                Settings.settings.SelectedViewIndex = ComboHome.SelectedIndex;
                // The layout setting can override the choice. "1" turns view 1 into 0, and "2"
                // turns 0 into 1. For example, ComboHome at 1 with setting "1" opens the study
                // view (0); other values leave the index as is.
                if (PCLayoutINI.GeneralSetting.Instance.SelectViewIndex.Equals("1"))
                {
                    if (Settings.settings.SelectedViewIndex == 1)
                        Settings.settings.SelectedViewIndex = 0;
                }
                else if (PCLayoutINI.GeneralSetting.Instance.SelectViewIndex.Equals("2"))
                {
                    if (Settings.settings.SelectedViewIndex == 0)
                        Settings.settings.SelectedViewIndex = 1;
                }
                if (Settings.settings.SelectedViewIndex == 0)
                {
                    // The login handlers are detached so a second click can't start another
                    // sign-in while the view changes.
                    this.btnlogin.Click -= btnlogin_Click;
                    this.btnLogin1.Click -= btnlogin_Click;
                    if (!inAutoLogoff)
                    {
                        // The window is hidden, not closed, here; it closes in FMain_Loaded once
                        // the study view has loaded.
                        ShowInTaskbar = false;
                        Visibility = Visibility.Collapsed;
                        if (fMain != null)
                            fMain.Close();
                        // The same resource probe as in btnlogin_Click. If the application has no
                        // merged dictionaries, it looks up "playStyle" inside BeginInit/EndInit,
                        // ignoring a failed lookup, and blocks for 100 ms if the dictionaries are
                        // still empty.
                        if (Application.Current.Resources.MergedDictionaries.Count == 0)
                        {
                            Application.Current.Resources.BeginInit();
                            try
                            {
                                Application.Current.FindResource("playStyle");
                            }
                            catch { }
                            Application.Current.Resources.EndInit();
                            if (Application.Current.Resources.MergedDictionaries.Count == 0)
                            {
                                System.Threading.Tasks.Task.Delay(100).Wait();
                            }
                        }
                        // The new view becomes Application.MainWindow before this window closes,
                        // so closing this one is not closing the application's main window.
                        fMain = new frmStudyCentric();
                        System.Windows.Application.Current.MainWindow = fMain;
                        fMain.Closed += FMain_Closed;
                        fMain.Loaded += FMain_Loaded;

                        // The intended window state is saved before the view is minimized for its
                        // first show; frmStudyCentric reads initWindowState.
                        fMain.initWindowState = fMain.WindowState;  
                        fMain.WindowState = WindowState.Minimized;

                        fMain.Show();
                    }
                    else
                    {
                        m_closeReason = CloseReason.AutoLogoffOK;
                        Close();
                    }

                }
                else if (Settings.settings.SelectedViewIndex == 1)
                {
                    // The order view needs full rights. Without them a message is shown and the
                    // user stays on the sign-in window with the login handlers still attached.
                    if (AppClass.Common.isFullRights())
                    {
                        this.btnlogin.Click -= btnlogin_Click;
                        this.btnLogin1.Click -= btnlogin_Click;
                        if (!inAutoLogoff)
                        {
                            OrderView pOrderView = new OrderView();
                            System.Windows.Application.Current.MainWindow = pOrderView;
                            // Invoke runs synchronously on the UI thread, so this window is closed
                            // with reason User before the order view is shown.
                            this.Dispatcher.Invoke(()=> { m_closeReason = CloseReason.User; Close(); });
                            pOrderView.Show();                          
                        }
                        else
                        {
                            m_closeReason = CloseReason.AutoLogoffOK;
                            Close();
                        }
                    }
                    else
                    {
                        frmDialog fd = new frmDialog(SyroTec.Common.Functions.GetString("resInsufAcctRight"), "", false, false, false, "OK", "", "");
                        fd.ShowDialog();
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Any failure on either path is shown in a message box titled with this method's
                // name; nothing is logged here.
                System.Windows.MessageBox.Show(ex.Message, "LoginCompleted");
            }
        }

        /// <summary>
        /// Runs once the study view has loaded. It closes this hidden window with reason User, so
        /// the process stays up, and detaches itself so it runs only once.
        /// </summary>
        private void FMain_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() => { m_closeReason = CloseReason.User; Close();
                if (fMain != null)
                    fMain.Loaded -= FMain_Loaded;
            });
        }


        /// <summary>
        /// After the study view closes, the application keeps running until something calls
        /// Shutdown explicitly; the field is cleared so a later sign-in creates a new view.
        /// </summary>
        private void FMain_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            fMain = null;
        }

        /// <summary>
        /// Invoked when the login button is clicked 
        /// </summary>
        private void btnlogin_Click(object sender, RoutedEventArgs e)
        {
            // Cleared on every call, so an Enter-key attempt leaves no stale button for
            // MainWindow_LayoutUpdated to re-enable.
            loginBtn = null;
            if (sender is System.Windows.Controls.Button) // only support clicking the "Login" button
            {

                loginBtn = sender as System.Windows.Controls.Button;
                // DispatcherPriority.Send disables and repaints the button right away. The
                // LayoutUpdated handler is removed before it is added, so repeated clicks never
                // attach it twice.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (loginBtn != null)
                    {
                        loginBtn.IsEnabled = false;
                        loginBtn.Refresh();
                        this.LayoutUpdated -= MainWindow_LayoutUpdated;
                        this.LayoutUpdated += MainWindow_LayoutUpdated;
                    }
                }), DispatcherPriority.Send);
            }

            setErrorLabel(Visibility.Collapsed, string.Empty);
            try
            {
                // While a SAML attempt is running on the worker, further attempts are ignored.
                if (samlWorker != null && samlWorker.IsBusy)
                    return;

                // Before any login work, the application resources are made ready for the windows
                // opened afterward; it is the same probe as in LoginCompleted.
                if (Application.Current.Resources.MergedDictionaries.Count == 0)
                {
                    Application.Current.Resources.BeginInit();
                    try
                    {
                        Application.Current.FindResource("playStyle");
                    }
                    catch { }
                    Application.Current.Resources.EndInit();
                    if (Application.Current.Resources.MergedDictionaries.Count == 0)
                    {
                        System.Threading.Tasks.Task.Delay(100).Wait();
                    }
                }

                // After frmmain_closed the Login object is gone, so a late click does nothing.
                if (m_login == null)
                    return;

                // Unused here; LoginCompleted reads the description and feedback on its own.
                string strServerDesc = m_login.serverdesc;
                string val = gblFeedback;
                // Throws if m_login.password is null; the outer catch then ends the attempt
                // silently.
                if (m_login.password.Equals("saml", StringComparison.OrdinalIgnoreCase))
                {
                    DisplaySAML();
                }
                // Reset so a failed or aborted attempt doesn't keep the previous result.
                goodlogin = false;

                using (new WaitCursor())
                {
                    // The server's default view is put into ComboHome; LoginCompleted later reads
                    // it as the view to open.
                    ComboHome.SelectedIndex = m_login.DefaultViewIndex;
                    // Username, password and a numeric port are checked in that order. Each
                    // missing one shows resource 17 filled with that field's resource (11, 12 or
                    // 10) and stops the attempt.
                    if (string.IsNullOrEmpty(m_login.username))
                    {
                        setErrorLabel(Visibility.Visible, string.Format(SyroTec.Common.Functions.GetString(17), SyroTec.Common.Functions.GetString(11)));
                        return;
                    }
                    
                    if (string.IsNullOrEmpty(m_login.password))
                    {
                        setErrorLabel(Visibility.Visible, string.Format(SyroTec.Common.Functions.GetString(17), SyroTec.Common.Functions.GetString(12)));
                        return;
                    }

                    int nPort = 0;
                    if (string.IsNullOrEmpty(m_login.port) || !int.TryParse(m_login.port, out nPort))
                    {
                        setErrorLabel(Visibility.Visible, string.Format(SyroTec.Common.Functions.GetString(17), SyroTec.Common.Functions.GetString(10)));
                        return;
                    }

                    // SAML doesn't need a host check here; for other logins an empty host stops
                    // the attempt with resLoginErr.
                    if (m_login.password.Equals("saml", StringComparison.OrdinalIgnoreCase))
                    {
                        DisplaySAML();
                    }
                    else if (string.IsNullOrEmpty(m_login.host))
                    {
                        setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resLoginErr"));
                        return;
                    }
                    else
                    {
                        lblerror.Visibility = Visibility.Collapsed;
                        lblerror1.Visibility = Visibility.Collapsed;
                    }

                    // In MFA mode the typed value is the code and is checked first. Status 0 or
                    // below is an error and 2 means a code was resent; both stop here. Status 1
                    // leaves MFA mode and puts back the saved real password for the login call
                    // below.
                    if (MainWindow.bMFA == true)
                    {
                        // Convert.ToInt32 is safe here because the port was validated just above.
                        int MultiFactorStatus = ExternFunctions.pqr_MfaCheckRegister(m_login.host, Convert.ToInt32(m_login.port), m_login.username, m_login.password);
                        if (MultiFactorStatus <= 0)
                        {
                            setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resMFA_ERROR"));
                            return;
                        }
                        else if (MultiFactorStatus == 2)
                        {
                            setErrorLabel(Visibility.Visible, SyroTec.Common.Functions.GetString("resMFA_Resend"));
                            return;
                        }
                        else if (MultiFactorStatus == 1)
                        {
                            MainWindow.bMFA = false;
                            lblPassword.Content = SyroTec.Common.Functions.GetString(12);
                            lblPassword2.Content = SyroTec.Common.Functions.GetString(12);
                            m_login.password = Settings.settings.PassWord;
                            goodlogin = true;
                        }
                    }

                    // The attempt goes on even if the server can't be selected in the layout INI;
                    // the user is only told.
                    if (!ServerInfoFromINI.SetSelectedServer(m_login.serverdesc))
                    {
                        frmDialog fd = new frmDialog(string.Format(SyroTec.Common.Functions.GetString(88), "PCLayout.ini"), "", false, false, false, "OK", "", "");
                        fd.ShowDialog();
                    }

                    // ServerItems is filled from the Login object only when it has never been set.
                    if (Settings.settings.ServerItems == null)
                    {

                        Settings.settings.ServerItems = m_login.dataitems;
                    }
                }
                // Set before the login call, for both the SAML and the direct path.
                Settings.settings.IsBlockDashboard = false;

                // A SAML sign-in may wait on an outside login, so it runs LoginwaitCallback on the
                // worker and LoginCompleted when the worker finishes. Other sign-ins run both
                // calls in turn on the UI thread.
                if (m_login.password.Equals("saml", StringComparison.OrdinalIgnoreCase))
                {
                    if (samlWorker == null)
                    {
                        samlWorker = new System.ComponentModel.BackgroundWorker();
                        samlWorker.WorkerSupportsCancellation = true;
                        samlWorker.DoWork += LoginwaitCallback;
                        samlWorker.RunWorkerCompleted += LoginCompleted;
                    }
                    if(samlWorker!=null)
                        samlWorker.RunWorkerAsync();
                }
                else
                {
                    LoginwaitCallback("me", new EventArgs());
                    LoginCompleted("me", new EventArgs());
                }
            }
            catch (Exception)
            {
                // Any exception ends the attempt without a message; a button disabled above is
                // still re-enabled by the next layout pass.
                return;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Re-enables the button disabled by btnlogin_Click on the first layout pass after the
        /// click, then detaches itself.
        /// </summary>
        private void MainWindow_LayoutUpdated(object sender, EventArgs e)
        {
            if (loginBtn == null)
                return;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                loginBtn.IsEnabled = true;
                loginBtn.Refresh();
                this.LayoutUpdated -= MainWindow_LayoutUpdated;
            }));
        }

        /// <summary>
        /// First half of a sign-in. It may run on the worker thread, so it only stores results in
        /// goodlogin and gblFeedback for LoginCompleted to read.
        /// </summary>
        public void LoginwaitCallback(object sender, EventArgs e)
        {
            string feedback = "";

            // This window is passed as the owner for any change-password prompt. Its result
            // overwrites any goodlogin value set during the MFA check.
            goodlogin = AppClass.Common.PowerConsoleLoginWithChangePassword(this, m_login.username, m_login.password, m_login.host, Convert.ToInt32(m_login.port), m_login.serverdesc, ref feedback, AppClass.Common.LoginType.UI);

            gblFeedback = feedback;
        }

        private void OnHelpSuccess(string helpURL)
        {
            Settings.settings.IsHelpSupported = true;
            Settings.settings.HelpURL = helpURL;
        }

        /// <summary>
        /// Always updates both labels, lblerror on the login panel and lblerror1 on the
        /// configuration panel. Invoke makes it callable from the worker thread, and Render
        /// priority lets the change draw at once.
        /// </summary>
        private void setErrorLabel(Visibility v, string content)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lblerror.Visibility = v;
                lblerror.Content = content;
                lblerror.Refresh();
                lblerror1.Visibility = v;
                lblerror1.Content = content;
                lblerror1.Refresh();
            }),DispatcherPriority.Render);
        }

        /// <summary>
        /// Writes a passed-in SQL string to the verbose log; nothing in this window subscribes it.
        /// </summary>
        private void LoggerCallback(string val)
        {
            Logger.Instance.WriteToLogVerbose("SQLString: " + val);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // EndTask makes frmmain_closed end the process. A pending SAML sign-in is cancelled on
            // the server first; Int32.Parse throws if the port isn't numeric.
            m_closeReason = CloseReason.EndTask;
            if (m_login.password.Equals("saml", StringComparison.OrdinalIgnoreCase))
            {
                ExternFunctions.pqr_SamlIdpTriggerLogin(m_login.host, Int32.Parse(m_login.port), m_login.username, "cancel");
            }
            this.Close();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles only between Normal and Minimized; a maximized window is left as it is.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            else if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Collapse the error prompt when password is enter, but only when the
        /// control had no other errors (text is the Password alert)
        /// </summary>
        private void txtpassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Both box types can send this event; the text goes into m_login.password either way.
            if (sender is PasswordBox)
            {
                m_login.password = (sender as PasswordBox).Password;
            }
            else if (sender is TextBox)
            {
                m_login.password = (sender as TextBox).Text;
            }

            Label lblErrorControl = null;
            // The sender chooses which label to test: lblerror for the login box, lblerror1 for
            // the configuration box. setErrorLabel still clears both.
            if (txtpassword.IsAncestorOf(sender as Control))
                lblErrorControl = lblerror;
            else if (txtpassword1.IsAncestorOf(sender as Control))
                lblErrorControl = lblerror1;

            if (lblErrorControl != null && Visibility.Visible == lblErrorControl.Visibility)
            {
                // note - below is a hack, but we cant check for a string
                // id (since its a local text) so we must check for its
                // local text converted to string!
                string pLockString = SyroTec.Common.Functions.GetString(25);
                // Clears the labels unless they show the Caps Lock text, so that warning stays up
                // while the user types.
                if (lblErrorControl.Content == null 
                    || lblErrorControl.Content.ToString() != pLockString)
                {
                    setErrorLabel(Visibility.Collapsed, string.Empty);
                }
            }
        }

        private void ShowManPage()
        {
            // Both links are hidden first and shown again only on a positive server answer. An
            // unparsable port or hidden man pages leave them hidden.
            relNote.Visibility = Visibility.Collapsed;
            whatsNew.Visibility = Visibility.Collapsed;
            int nPort;
            if (Settings.settings.ShowManPage == System.Windows.Visibility.Visible && int.TryParse(m_login.port, out nPort))
            {
                // Each link is shown only when its status query returns 1, using the Visibility
                // value kept in settings.
                if (ExternFunctions.pqr_ShowManPage(m_login.host, nPort, m_login.username, "","Status^Release") == 1)
                {
                    relNote.Visibility = Settings.settings.ShowManPage;
                }
                if (ExternFunctions.pqr_ShowManPage(m_login.host, nPort, m_login.username, "", "Status^WhatsNew") == 1)
                {
                    whatsNew.Visibility = Settings.settings.ShowManPage;
                }
            }
        }

        /// <summary>
        /// Runs when the combo selection changes. For a known description it stores the combined
        /// "section=server info" string in settings and moves focus to password or username.
        /// </summary>
        private void GetLoginInfoFromCombo()
        {
            if (m_login.serverdescDic.ContainsKey(ComboServer.SelectedItem))
            {
                string sServerInfo = string.Empty;
                // username and password
                m_login.serverinfo.TryGetValue(ComboServer.SelectedItem, out sServerInfo);
                // one server string
                Settings.settings.m_LoginServerEtc = m_login.serverdescDic[ComboServer.SelectedItem] + "=" + sServerInfo;
                setFocus(false);
            }

            // The man page links are only checked while loginBox's left/right and top/bottom
            // margins each differ by less than 2000.
            if (Math.Abs(loginBox.Margin.Right - loginBox.Margin.Left) < 2000 
                && Math.Abs(loginBox.Margin.Bottom - loginBox.Margin.Top) < 2000)
            {
                ShowManPage();
            }
        }

        /// <summary>
        /// fromConfig picks the configuration panel's pair of boxes over the login panel's. Focus
        /// goes to the password if a username is already filled in.
        /// </summary>
        private void setFocus(bool fromConfig)
        {
            if (!fromConfig)
            {
                if (!string.IsNullOrEmpty(txtusername.textArea.Text))
                {
                    txtpassword.passwordArea.Focus();
                }
                else
                {
                    txtusername.textArea.Focus();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(txtusername1.textArea.Text))
                {
                    txtpassword1.passwordArea.Focus();
                }
                else
                {
                    txtusername1.textArea.Focus();
                }
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            relNote.Visibility = Visibility.Collapsed;
            whatsNew.Visibility = Visibility.Collapsed;
            // Opening the configuration copies the login password across and keeps the combo's
            // server as the one selected in the tree.
            txtpassword1.passwordArea.Password = txtpassword.passwordArea.Password;
            m_login.selectedserver = ComboServer.SelectedItem == null ? string.Empty : ComboServer.SelectedItem;
            this.xamDataTree_Loaded();
            setFocus(true);
        }

        /// <summary>
        /// Makes the node of the selected server active, or the first node if none matches. Turning
        /// IsActive off and on makes it active anew even if it already was. Exceptions are
        /// swallowed.
        /// </summary>
        private void xamDataTree_Loaded()
        {
            try{
            if (this.xamDataTree.Nodes.Count > 0)
            {
                XamDataTreeNode active = xamDataTree.Nodes.FirstOrDefault(xd => xd.Data.Equals(m_login.selectedserver));
                if (active == null)
                {
                   active = xamDataTree.Nodes.FirstOrDefault();
                }
                if (active != null)
                {
                    active.IsActive = false;
                    active.IsActive = true;
                    active.IsSelected = true;
                }
            }
            }
            catch { }
        }

        /// <summary>
        /// Edits the image stream host for the current server; on OK it saves the entry without
        /// asking.
        /// </summary>
        private void btnImageStream_Click(object sender, RoutedEventArgs e)
        {
            iwa = new frmImageStreamSetup(m_login.imageStreamHost);
            iwa.Owner = Window.GetWindow(this);
            iwa.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            iwa.ShowDialog();
            if (iwa.isOK)
            {
                m_login.imageStreamHost = iwa.imageStreamHostPort;
                Save(false);
            }
        }

        /// <summary>
        /// A cleared active node empties the selection and leaves the credential fields as they
        /// are.
        /// </summary>
        private void xamDataTree_ActiveNodeChanged(object sender, ActiveNodeChangedEventArgs e)
        {
            if (e == null || e.NewActiveTreeNode == null)
            {
                m_login.selectedserver = string.Empty;
                return;
            }

            string serverDesc = (string)e.NewActiveTreeNode.Data;

            string lastServerDesc = string.Empty;
            if (e.OriginalActiveTreeNode != null && e.OriginalActiveTreeNode.Data != null)
            {
                lastServerDesc = (string)e.OriginalActiveTreeNode.Data;
            }

            // for quicker switching, just use the login password
            if (!serverDesc.Equals(lastServerDesc) && (!string.IsNullOrEmpty(lastServerDesc)))
            {
                txtpassword1.passwordArea.Password = string.Empty;
            }
            txtpassword.passwordArea.Password = m_login.password;

            m_login.selectedserver = serverDesc;
            // note - this might be SAML
            string sServerInfo = string.Empty;
            // Server info is a ';'-separated record: description;host;port;username;default
            // view;image stream host, as Save writes it. For example, "Main;srv;104;user1;1;ish"
            // gives username "user1", default view 1 and image stream host "ish".
            m_login.serverinfo.TryGetValue(serverDesc, out sServerInfo);
            if (!string.IsNullOrEmpty(sServerInfo))
            {
                string[] infos = sServerInfo.Split(';');
                m_login.username = infos.Length >= 4 ? infos[3] : string.Empty;
                int defaultView = 0;
                // A missing or unparsable view field gives default view 0.
                if (infos.Length > 4 && !string.IsNullOrEmpty(infos[4]))
                {
                    int.TryParse(infos[4], out defaultView);
                } 
                m_login.DefaultViewIndex = defaultView;
                if (infos.Length > 5)
                    m_login.imageStreamHost = infos[5];
                else
                    m_login.imageStreamHost = string.Empty;
                // A seventh field is joined back to the sixth with ';', so an image stream host
                // stored with one ';' is read back whole.
                if(infos.Length > 6)
                    m_login.imageStreamHost += ";" + infos[6];
          
            }
            Settings.settings.ImageStreamHost = m_login.imageStreamHost;
        }

        /// <summary>
        /// Static, so other windows can run the same test. It shows a modal result dialog owned by
        /// parent. An empty host or a port that isn't numeric skips the test and gives the unknown
        /// host/port message.
        /// </summary>
        public static void InvokeSpeedTest(Window parent, string host, string sport)
        {
            int nport = 0;
            int nuploadSpeed = 0;
            int ndownloadSpeed = 0;

            frmDialog fd = null;
            string msg = "";
            int ret = 0;

            if (string.IsNullOrEmpty(host))
            {
                msg = SyroTec.Common.Functions.GetString("resSpeedUnkHostPort");
            }
            else if (Int32.TryParse(sport, out nport))
            {
                JalmetixSplashScreen PSS = new JalmetixSplashScreen(null);
                // The splash screen is shown only while this synchronous native call runs. The
                // call fills the upload and download speeds through ref parameters, which the
                // result text reports in Mbps.
                ret = ExternFunctions.pqr_TestJalmetixServer(host, nport, ref nuploadSpeed, ref ndownloadSpeed);
                PSS.Close();
                if (ret == 1)
                {
                    // If formatting the resource string fails, a built-in English text is used
                    // instead.
                    try
                    {
                        msg = string.Format(SyroTec.Common.Functions.GetString("resSpeedTestRes"), nuploadSpeed, ndownloadSpeed);
                    }
                    catch
                    {
                        msg = string.Format("Upload Speed is : {0} Mbps\nDownload Speed is : {1} Mbps\n", nuploadSpeed, ndownloadSpeed);
                    }
                    // Turns a literal backslash-n in the text into a carriage return for the
                    // dialog.
                    msg = msg.Replace("\\n", "\r");
                }
                else if (ret == -1)
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedTestRes_1");
                }
                else if (ret == -2)
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedLoginFail");
                }
                else if (ret == -3)
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedNotSupported");
                }
                else if (ret == -4)
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedUploadFail");
                }
                else if (ret == -5)
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedDownloadFail");
                }
                else
                {
                    msg = SyroTec.Common.Functions.GetString("resSpeedUnknownErr");
                }
            }
            else
            {
                msg = SyroTec.Common.Functions.GetString("resSpeedUnkHostPort");
            }

            fd = new SyroTec.Common.frmDialog(msg);
            fd.Title = "PICOM365: " + SyroTec.Common.Functions.GetString("resSpeedTest");
            // Success gets the tick image from the SyroTec assembly; every other result gets the
            // system warning icon.
            if (ret == 1)
            {
                string location = @"/SyroTec;component/Images/tick.png";
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(location, UriKind.Relative);
                bi.EndInit();
                fd.IconImage.Source = bi;
            }
            else
            {
                ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                                System.Drawing.SystemIcons.Warning.Handle,
                                                Int32Rect.Empty,
                                                BitmapSizeOptions.FromEmptyOptions());
                fd.IconImage.Source = icon;
            }
            fd.Owner = parent;
            fd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            fd.ShowDialog();
        }

        private void btnSpeedTest_Click(object sender, RoutedEventArgs e)
        {
            InvokeSpeedTest(this, m_login.host, m_login.port);
        }

        /// <summary>
        /// Only fills in a reason when none was set, so an explicit EndTask, User or AutoLogoffOK
        /// survives to frmmain_closed.
        /// </summary>
        private void frmMainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_closeReason == CloseReason.Default)
                m_closeReason = CloseReason.System;
        }

        /// <summary>
        /// Writes the server entry from the configuration fields to the INI file. showDialog only
        /// controls the overwrite prompt: false replaces an existing entry without asking.
        /// </summary>
        private void Save(bool showDialog = true)
        {
            // Description, host and port are required; if one is empty, resource 235 is shown and
            // nothing is saved.
            if (string.IsNullOrEmpty(m_login.serverdesc) || string.IsNullOrEmpty(m_login.host) || string.IsNullOrEmpty(m_login.port))
            {
                lblerror1.Visibility = Visibility.Visible;
                lblerror1.Content = SyroTec.Common.Functions.GetString(235);
                return;
            }

            lblerror1.Visibility = Visibility.Collapsed;
            string newSection = string.Empty;
            string newValue = string.Empty;
            string serverDesc = txtServerDesc.Text;
            // The description in the text box decides between updating an entry under its existing
            // section and creating a new section.
            if (m_login.serverinfo.ContainsKey(serverDesc))
            {
                bool okToSave = (showDialog == false);
                if (showDialog)
                {
                    frmDialog fd = new frmDialog(SyroTec.Common.Functions.GetString(19), "", false, false, true, "Yes", "No", "");

                    fd.ShowDialog();

                    okToSave = fd.IsOK;
                }

                if (okToSave)
                {
                    string servername = string.Empty;
                    m_login.serverdescDic.TryGetValue(serverDesc, out servername);
                    // The record order must match what xamDataTree_ActiveNodeChanged splits:
                    // description, host, port, username, view index, and the image stream host if
                    // set.
                    newValue = serverDesc + ";" + txthost.Text.Trim() + ";" + ttxport.Text.Trim() + ";" + txtusername1.Text.Trim() + ";" + ComboHome.SelectedIndex.ToString();
                    if (!string.IsNullOrEmpty(m_login.imageStreamHost))
                    {
                        newValue += ";" + m_login.imageStreamHost;
                    }
                    ReadWriteINIfile.SaveSectionValue("Power List", servername, newValue, m_INIpath, true);
                    Settings.settings.m_LoginServerEtc = newValue;
                    m_login.serverinfo[serverDesc] = newValue;
                }
                // Returning here skips the password copy at the end of the method.
                return;
            }
            else
            {
                // A new section name increments the number ending the highest section. For
                // example, "Server9" gives "Server10" and "Server19" gives "Server20". With no
                // sections, the name starts at "Server0".
                if (m_login.serverdescDic.Count == 0)
                {
                    newSection = "Server0";
                    newValue = serverDesc + ";" + txthost.Text.Trim() + ";" + ttxport.Text.Trim() + ";" + txtusername1.Text.Trim() + ";" + ComboHome.SelectedIndex.ToString();
                }
                else
                {
                    // Sections are sorted by length, then ordinally, so numbers compare as numbers
                    // when the prefix is the same. For example, Server2, Server9 and Server10 give
                    // Server10 as the last and Server11 as the new section.
                    string lastSection = m_login.serverdescDic.Values.Select(v => v.Trim()).OrderBy(v => v.Length).ThenBy(v => v, StringComparer.Ordinal).Last();
                    if (lastSection.Length > 0)
                    {
                        string number = new string(lastSection.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                        newSection = lastSection.Substring(0, lastSection.Length - number.Length) + (Convert.ToInt32(number) + 1);
                        newValue = serverDesc + ";" + txthost.Text.Trim() + ";" + ttxport.Text.Trim() + ";" + txtusername1.Text.Trim() + ";" + ComboHome.SelectedIndex.ToString();
                    }
                }

                // The new section is written only after ResetSelectedServer returns true; it is
                // then added to both lookups and selected in the tree.
                if (ServerInfoFromINI.ResetSelectedServer())
                {
                    ReadWriteINIfile.SaveSectionValue("Power List", newSection, newValue, m_INIpath, true);
                    m_login.serverdescDic.Add(serverDesc, newSection);
                    m_login.serverinfo.Add(serverDesc, newValue);
                    m_login.RefreshDataItems();
                    m_login.selectedserver = serverDesc;
                    xamDataTree_Loaded();
                }
            }
            txtpassword1.passwordArea.Password = m_login.password;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Clears the configuration fields and the combo selection so Save treats the next entry as
        /// new.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            txtpassword.passwordArea.Password = string.Empty;
            txtServerDesc.Text = string.Empty;
            txthost.Text = string.Empty;
            ttxport.Text = string.Empty;
            txtusername1.Text = string.Empty;
            ComboServer.comboserver.SelectedIndex = -1;
        }

        /// <summary>
        /// Deletes only a description that maps to an INI section. The INI entry and both lookups
        /// are removed, then the fields are cleared through btnNew_Click.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string sectionName = string.Empty;
            string serverDesc = txtServerDesc.Text;
            m_login.serverdescDic.TryGetValue(serverDesc, out sectionName);
            if (!string.IsNullOrEmpty(sectionName))
            {
                ServerInfoFromINI.ResetSelectedServer();
                ReadWriteINIfile.DeleteSectionValue("Power List", sectionName, m_INIpath);
                m_login.serverdescDic.Remove(serverDesc);
                m_login.serverinfo.Remove(serverDesc);
                m_login.RefreshDataItems();
                btnNew_Click(null, null);
            }
        }

        /// <summary>
        /// Returns to the login panel, restoring loginBox even when InitialForm hid it. An empty
        /// username is filled from LastUser in SignedServers.ini, and the configuration password is
        /// copied back.
        /// </summary>
        private void btnGoBackIcon_Click(object sender, RoutedEventArgs e)
        {
            if (loginBox.Visibility == Visibility.Collapsed)
                loginBox.Visibility = Visibility.Visible;

            if (string.IsNullOrEmpty(m_login.username))
            {
                string tempServerFile = Settings.settings.TEMPPATH + "SignedServers.ini";
                m_login.username = ReadWriteINIfile.ReadString(m_login.selectedserver, "LastUser", tempServerFile);
            }
            txtpassword.passwordArea.Password = txtpassword1.passwordArea.Password;

            ShowManPage();
        }

        /// <summary>
        /// After the SSO setup is saved, the password marker is recomputed from the registry.
        /// </summary>
        private void btnIWA_Click(object sender, RoutedEventArgs e)
        {
            frmSSOsetup ssoSetup = new frmSSOsetup(GetIWASetup(), GetSamlSetup());
            ssoSetup.ShowDialog();
            if (ssoSetup.isSaved == true)
            {
                SetSSOPassword();
            }
        }

        /// <summary>
        /// The password field holds a marker instead of a real password: "saml" when SAML is set
        /// up, otherwise "IWA" when an IWA domain is set, otherwise empty. SAML wins if both are
        /// set. btnlogin_Click and btnClose_Click test for "saml".
        /// </summary>
        private void SetSSOPassword()
        {
            string DomainOrSaml = string.Empty;
            if (GetSamlSetup())
            {
                DomainOrSaml = "saml";
            }
            else if (!string.IsNullOrEmpty(GetIWASetup()))
            {
                DomainOrSaml = "IWA";
            }

            m_login.password = DomainOrSaml;
            txtpassword.Password = DomainOrSaml;
            txtpassword.passwordArea.Password = DomainOrSaml;
            txtpassword1.Password = DomainOrSaml;
            txtpassword1.passwordArea.Password = DomainOrSaml; 
        }

        /// <summary>
        /// Returns the LDAP domain only when the SSO value in the machine registry is "IWA", in any
        /// case; otherwise it returns an empty string.
        /// </summary>
        public static string GetIWASetup()
        {
            string sso =
                ReadWriteRegKey.Read(@"SOFTWARE\NorreDor\TokClient", "SSO", Registry.LocalMachine,
                                     Microsoft.Win32.RegistryValueKind.String);
            if (!string.IsNullOrEmpty(sso) && sso.Equals("IWA", StringComparison.OrdinalIgnoreCase))
            {
                string domain =
                    ReadWriteRegKey.Read(@"SOFTWARE\NorreDor\TokClient", "LdapDomain", Registry.LocalMachine,
                                         Microsoft.Win32.RegistryValueKind.String);
                return domain;
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens the release notes from the server. A missing native entry point is shown in a
        /// message box; any other error, a bad port included, is ignored.
        /// </summary>
        private void relNote_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ExternFunctions.pqr_ShowManPage(m_login.host, Int32.Parse(m_login.port), m_login.username, "", "Release");
            }
            catch (Exception ex)
            {
                if (ex is System.EntryPointNotFoundException)
                    System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Like relNote_MouseDown, but opens the What's New page.
        /// </summary>
        private void whatsNew_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ExternFunctions.pqr_ShowManPage(m_login.host, Int32.Parse(m_login.port), m_login.username, "", "WhatsNew");
            }
            catch (System.Exception ex)
            {
                if (ex is System.EntryPointNotFoundException)
                    System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only when the machine-wide SSO registry value equals "saml", in any case; a missing
        /// or empty value gives false.
        /// </summary>
        public static bool GetSamlSetup()
        {
            string sso =
                ReadWriteRegKey.Read(@"SOFTWARE\NorreDor\TokClient", "SSO", Registry.LocalMachine,
                                     Microsoft.Win32.RegistryValueKind.String);
            if (string.IsNullOrEmpty(sso)) return false;
            if (sso.Equals("saml", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }     
    }




}
