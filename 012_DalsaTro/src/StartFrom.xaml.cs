/*
 * Runs a tray-only window that signs the user in to a remote data service and then opens a DICOM
 * listener or file upload, either from the tray menu or automatically. At start-up the credentials
 * come from three command-line arguments or from an encrypted login string cached in an INI file
 * under the Windows temp path. Its fourth field is "1" after a sign-in and "0" after Exit. Other
 * processes can send credentials or a bare sign-in request through a mailslot, and the handlers
 * move that work onto the window's dispatcher. Once signed in, drive, optical-disc and folder
 * watchers report a source path into m_SourceFolder, and a background STA thread then runs
 * UploadProcess using the shared bUploadOpen and isDicomListener flags.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using SharedLibraries;
using System.Reflection;   
using System.Drawing; 
using DalsaTro.AppClass;
using System.Net.Sockets;
using DalsaTro.Auto_Listeners;
using FenviBex.Common;
using FenviBex.Utils;
using System.Web.Script.Serialization;
using csMailSlot = SyroTec.Common.csMailSlot;

namespace DalsaTro
{
    /// <summary>
    /// Interaction logic for StartFrom.xaml
    /// </summary>
    public partial class StartFrom : Window
    {
        /// <summary>
        /// Tray icon, whose context menu is rebuilt on each click. Its image shows the disabled,
        /// signed-in or animated upload state.
        /// </summary>
        System.Windows.Forms.NotifyIcon ni;//托盘显示
        /// <summary>
        /// Set by Signin, the login dialog, the cached login at start-up and LaunchListener. It
        /// decides which tray menu is built and whether closing the window logs off the service.
        /// </summary>
        bool IsCorrectLogin = false;//用户是否登录正确
        /// <summary>
        /// Animates the tray icon. It is created stopped and runs only while UploadProcess has its
        /// patient dialog up.
        /// </summary>
        System.Threading.Timer m_Animation;
        /// <summary>
        /// Cached login in the form user;password;server;flag, split on ';' into four fields. A
        /// flag of "0" is written by Exit and stops automatic sign-in at start-up.
        /// </summary>
        string loginStr;
        /// <summary>
        /// Only its length (3) is read, as the number of animation frames that processTimer cycles
        /// through.
        /// </summary>
        int[] iconArray = new int[] { 0, 1, 2 };
        int iconCounter = 0;
        Action closeDicomFrom;
        /// <summary>
        /// Set at the start of each upload, and true only for the "CDROM" source type.
        /// </summary>
        bool isCDDrive;
        string sendToServerFoldername = string.Empty;
        /// <summary>
        /// Path of the running assembly, filled only when checking whether an auto-start entry must
        /// be removed.
        /// </summary>
        string execPath = string.Empty;

        /// <summary>
        /// Open flags for the listener, preferences and login dialogs. They keep each modal dialog
        /// from opening twice, and they make Logout and Exit refuse while a panel is showing.
        /// </summary>
        bool bListenerOpen = false;
        bool bPreferenceOpen = false;
        bool isLoginPanelOpened = false;

        /// <summary>
        /// Receives requests from other processes: CloudMsg carries user, password and server,
        /// while LoginMsg carries nothing.
        /// </summary>
        csMailSlot m_mailslot;
        /// <summary>
        /// Close method of the open DICOM listener. UploadProcess calls it before showing the
        /// patient dialog.
        /// </summary>
        Action CloseListener;
        /// <summary>
        /// Source path for the next upload: an inserted drive, a disc or the watch folder. It falls
        /// back to TEMPPATH after a removal, after an upload, or when empty.
        /// </summary>
        string m_SourceFolder;
        /// <summary>
        /// One drive listener serves both USB drives and optical discs, and the two Stopped flags
        /// below record which half is running.
        /// </summary>
        private WMIDriveListener wmiDriveListener = null;
        private WMIFolderListener wmiFolderListener = null;

        /// <summary>
        /// Both start true, so the first AutoListenersFactory call creates or starts whatever the
        /// settings enable. When both are true again, the drive listener is disposed.
        /// </summary>
        private bool opticalStopped = true;
        private bool usbStopped = true;

        public StartFrom()
        {
            string slotName = @"\\.\mailslot\DalsaTroMailSlot";
            // The mailslot is connected before the UI is built, so its handlers are hooked up
            // first.
            m_mailslot = new csMailSlot(slotName, slotName);
            m_mailslot.CloudMsg += LaunchListener;
            m_mailslot.LoginMsg += M_mailslot_LoginMsg;
            m_mailslot.Connect();

            try
            {
                string curruser = "";
                string curruserpwdhash = "";
                string purl = "";
                // The arguments are used only when exactly three are given (user, password hash
                // and server). Any other count falls back to the cached login.
                if (App.Args != null && App.Args.Length == 3)
                {
                    curruser = App.Args[0];
                    curruserpwdhash = App.Args[1];
                    purl = App.Args[2];
                }
                InitializeComponent();
                // Loads the shared settings, which every step below reads.
                ProcessData.ReadINI();
                
                // When run-on-startup is off but an auto-start entry for this executable still
                // exists, that entry is removed so the system matches the setting.
                if (!SharedLibraries.ShareTypes.settings.bRunOnStartup)
                {
                    execPath = Assembly.GetExecutingAssembly().Location;
                    if(ProcessData.IsAutoStartEnabled(SharedLibraries.ShareTypes.settings.DATA_TRANSFER, execPath))
                    {
                        ProcessData.UnSetAutoStart(SharedLibraries.ShareTypes.settings.DATA_TRANSFER);
                    }
                }

                // A due time of Infinite keeps the timer from firing until UploadProcess calls
                // Change. The 200 ms period here is replaced by that call.
                m_Animation = new System.Threading.Timer(processTimer, null, Timeout.Infinite, 200);
                ni = new System.Windows.Forms.NotifyIcon();
                ni.Visible = true;

                ni.MouseClick += ni_MouseClick;
                // All three arguments must be non-empty. A partial set takes the cached-login path
                // instead.
                if (!string.IsNullOrEmpty(curruser) && !string.IsNullOrEmpty(curruserpwdhash) && !string.IsNullOrEmpty(purl))
                {
                    Signin(curruser, curruserpwdhash, purl);
                }
                else
                {
                    // Login fills loginStr with the cached string and reports whether it signed
                    // in.
                    IsCorrectLogin = ProcessData.Login(ref loginStr);
                    if(!string.IsNullOrEmpty(loginStr))
                    {
                        string[] stArr = loginStr.Split(';');
                        // Example: "user;hash;server;1" passes and, if the login succeeded, goes
                        // straight to the listener or an upload. "user;hash;server;0", as left by
                        // Exit, or a string without four fields shows the disabled icon and the
                        // login dialog.
                        if (stArr.Length == 4 && stArr[3] != "0")
                        {
                            if(IsCorrectLogin)
                            {
                                // Uploads start from the temp path until a watcher supplies
                                // another source.
                                m_SourceFolder = SharedLibraries.ShareTypes.settings.TEMPPATH;
                                LoginProcess();
                                AutoListenersFactory();
                                // bStartListener picks the first panel: the DICOM listener or an
                                // upload.
                                if (SharedLibraries.ShareTypes.settings.bStartListener)
                                {
                                    DicomListener_Click(null, null);
                                }
                                else
                                {
                                    Transfer_Click(null, null);
                                }
                            }
                            else
                            {
                                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_disable.ico"))
                                {
                                    ni.Icon = new System.Drawing.Icon(iconStream);
                                }
                                ni.BalloonTipText = "DalsaTro";
                                ni.ShowBalloonTip(80);
                                login_Click(null, null);
                            }
                        }
                        else
                        {
                            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_disable.ico"))
                            {
                                ni.Icon = new System.Drawing.Icon(iconStream);
                            }
                            ni.BalloonTipText = "DalsaTro";
                            ni.ShowBalloonTip(80);
                            login_Click(null, null);
                        }
                    }
                    else
                    { 
                        // With no cached login at all, the flag is forced false so the tray builds
                        // the sign-in menu.
                        using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_disable.ico"))
                        {
                            ni.Icon = new System.Drawing.Icon(iconStream);
                        }
                        IsCorrectLogin = false;
                        ni.BalloonTipText = "DalsaTro";
                        ni.ShowBalloonTip(80);
                        login_Click(null, null);
                    }
                }
                   
            }
            catch (Exception gex)
            {
                // Any start-up exception is shown with its stack trace and not rethrown, so
                // construction still completes.
                System.Windows.MessageBox.Show("Error in initializing dalsaTro: " + gex.Message + " : "+ gex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a bare sign-in request. When already signed in, it opens the panel chosen by
        /// bStartListener on the UI thread; otherwise LaunchListener retries with the cached login.
        /// </summary>
        private void M_mailslot_LoginMsg()
        {
            if(IsCorrectLogin)
            {
                if (SharedLibraries.ShareTypes.settings.bStartListener)
                {
                    this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                    {
                        DicomListener_Click(null, null);
                    });
                }
                else
                {
                    this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                    {
                        Transfer_Click(null, null);
                    });
                }
            }
            else
            {
                LaunchListener("","","");
            }    
        }
        /// <summary>
        /// Signs in with explicit credentials. On success it caches the login with flag "1" so a
        /// later start signs in again, reloads the settings, sets up the tray and watchers, and
        /// opens the DICOM listener whatever bStartListener says. On failure only the icon and
        /// balloon change.
        /// </summary>
        private void Signin(string username, string password, string passedURL)
        {
            if (ProcessData.Login(username, password, passedURL))
            {
                IsCorrectLogin = true;
                //更新INI文件
                loginStr = SharedLibraries.ShareTypes.settings.UserName + ";" + SharedLibraries.ShareTypes.settings.PassWord + ";" + SharedLibraries.ShareTypes.settings.ServerIP + ";1";
                // The string is encrypted before it is stored under the Login key of the
                // DATA_TRANSFER section, the same entry that Exit and LaunchListener use.
                string enTempStr = CryptorEngine.Encrypt(loginStr, true);
                ReadWriteINIfile.SaveSectionValue(SharedLibraries.ShareTypes.settings.DATA_TRANSFER, "Login", enTempStr, Functions.GetWinTempPath() + "DalsaTro.ini");
                // Reloading makes the shared settings pick up the login just saved.
                ProcessData.ReadINI();
                LoginProcess();
                AutoListenersFactory();
                DicomListener_Click(null, null);
            }
            else
            {
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_disable.ico"))
                {
                    ni.Icon = new System.Drawing.Icon(iconStream);
                }
                ni.BalloonTipText = "Login Failed!";
                ni.ShowBalloonTip(80);
            }
        }
        /// <summary>
        /// Answers a mailslot request. With all three credentials it compares them to the cached
        /// login or, if there is none, to the service's current login. With any of them empty, it
        /// queries the cached server and opens a panel if a login is active there, or the login
        /// dialog if not.
        /// </summary>
        private void LaunchListener(string username, string password, string URL)
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(URL))
            {
                //缓存中保存的信息
                string encryptedLogin = ReadWriteINIfile.ReadString(SharedLibraries.ShareTypes.settings.DATA_TRANSFER, "Login", Functions.GetWinTempPath() + "DalsaTro.ini");
                // Decrypts the same entry that Signin and Exit write.
                string decCache = CryptorEngine.Decrypt(encryptedLogin, true);
                if (!string.IsNullOrEmpty(decCache))
                {
                    string[] stArr = decCache.Split(';');
                    // A cached entry with flag "0", or without four fields, ends the request here
                    // with no action.
                    if (stArr.Length == 4 && stArr[3] != "0" && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(URL))
                    {
                        // Example: a request for another user, or for the same user on another
                        // server, differs from the cache. If a session is already open it is kept
                        // and the balloon says so; otherwise the new credentials are signed in.
                        if (!username.Equals(stArr[0]) || !password.Equals(stArr[1]) || !URL.Equals(stArr[2]))
                        {
                            if (IsCorrectLogin)
                            {
                                ni.BalloonTipText = "Another user is already signed in";
                                ni.ShowBalloonTip(80);
                                return;
                            }
                            // Signin changes the tray icon and opens modal windows, so it runs on
                            // the window's dispatcher.
                            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                Signin(username, password, URL);
                            });
                        }
                        else
                        {
                            // Same credentials as the cache: the current session is reused if
                            // signed in, otherwise the user is signed in again.
                            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                if (IsCorrectLogin)
                                {
                                    DicomListener_Click(null, null);
                                }
                                else
                                {
                                    Signin(username, password, URL);
                                }
                            });
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(URL))
                    {
                        // With no cache, the service address is built from the requested server
                        // before asking who is logged in there.
                        SharedLibraries.ShareTypes.settings.BaseAddressUrl = "https://" + URL + "/JalmetixDataService/dataTransfer";
                        ShareTypes.ServiceResult<ShareTypes.AppUserCredential> bl = UserServiceProxy.GetLoginInfo();
                        if (bl.Status.Success)
                        {
                            // The service's current login must match both the user name and the
                            // password for the session to be adopted without a new sign-in.
                            if (bl.Result.UserName.Equals(username) && bl.Result.Password.Equals(password))
                            {
                                this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                                {
                                    IsCorrectLogin = true;
                                    DicomListener_Click(null, null);
                                });
                            }
                            else
                            {
                                ni.BalloonTipText = "Another user is already signed in";
                                ni.ShowBalloonTip(80);
                            }
                        }
                        else
                        {
                            // If the service reports no active login, a full sign-in is done.
                            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                Signin(username, password, URL);
                            });
                        }
                    }
                }
            }
            else
            {
                // No credentials were given, so the cached login string is used instead.
                loginStr = ProcessData.ReadLoginString();
                if (!string.IsNullOrEmpty(loginStr))
                {
                    string[] stArr = loginStr.Split(';');
                    if (stArr.Length == 4)
                    {
                        try
                        {
                            // Points the service at the cached server (the third field) before
                            // querying it.
                            SharedLibraries.ShareTypes.settings.BaseAddressUrl = "https://" + stArr[2] + "/JalmetixDataService/dataTransfer";
                            ShareTypes.ServiceResult<ShareTypes.AppUserCredential> bl = UserServiceProxy.GetLoginInfo();
                            if (bl.Status.Success)
                            {
                                if (SharedLibraries.ShareTypes.settings.bStartListener)
                                {
                                    this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                                    {
                                        DicomListener_Click(null, null);
                                    });
                                }
                                else
                                {
                                    this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                                    {
                                        Transfer_Click(null, null);
                                    });
                                }
                            }
                            else
                            {
                                this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                                {
                                    login_Click(null, null);
                                });
                            }
                        }
                        catch
                        {
                            // An exception from the query is treated like a failed query and opens
                            // the login dialog.
                            this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate ()
                            {
                                login_Click(null, null);
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Brings the watchers in line with the current settings. It is called from several places,
        /// and the Stopped flags keep a repeated call from creating a second listener or restarting
        /// a half that is already running.
        /// </summary>
        private void AutoListenersFactory()
        {
            if (SharedLibraries.ShareTypes.settings.bChkCDDVD)
            {
                if (wmiDriveListener == null)
                {
                    // Created with only optical watching requested; the USB branch below may then
                    // start the other half on this same instance.
                    wmiDriveListener = new WMIDriveListener(false, SharedLibraries.ShareTypes.settings.bChkCDDVD);
                    wmiDriveListener.driveActivated = DriveActivated;
                    wmiDriveListener.driveDeactivated = DriveRemoved;
                    wmiDriveListener.cdInserted = CDInserted;
                    wmiDriveListener.cdRemoved = CDRemoved;
                    opticalStopped = false;
                }
                else
                {
                    if(opticalStopped)
                    {
                        wmiDriveListener.StartOptical();
                        opticalStopped = false;
                    }
                }    
            }
            else
            {
                if(wmiDriveListener != null)
                {
                    opticalStopped = true;
                    wmiDriveListener.StopOptical();
                }
            }

            if (SharedLibraries.ShareTypes.settings.bChkDrives)
            {
                // Example with both options on and no listener: the optical branch creates the
                // listener, then this branch finds it non-null with usbStopped still true and
                // calls StartUSB, so both halves run on one instance.
                if (wmiDriveListener == null)
                {
                    wmiDriveListener = new WMIDriveListener(SharedLibraries.ShareTypes.settings.bChkDrives, false);
                    wmiDriveListener.driveActivated = DriveActivated;
                    wmiDriveListener.driveDeactivated = DriveRemoved;
                    wmiDriveListener.cdInserted = CDInserted;
                    wmiDriveListener.cdRemoved = CDRemoved;
                    usbStopped = false;
                }
                else
                {
                    if(usbStopped)
                    {
                        wmiDriveListener.StartUSB();
                        usbStopped = false;
                    }    
                }
            }
            else
            {
                if(wmiDriveListener != null)
                {
                    wmiDriveListener.StopUSB();
                    usbStopped = true;
                }
            }
            // When neither half is running, the shared listener is disposed, so a later enable
            // builds a new one.
            if(usbStopped && opticalStopped)
            {
                if(wmiDriveListener != null)
                {
                    wmiDriveListener.Dispose();
                    wmiDriveListener = null;
                }
            }
            if (SharedLibraries.ShareTypes.settings.bChkFolder)
            {
                // The folder watcher is created only when a watch folder is set. An existing
                // watcher is kept as it is while the option stays on.
                if (wmiFolderListener == null && !string.IsNullOrEmpty(SharedLibraries.ShareTypes.settings.watchFolder))
                {
                    wmiFolderListener = new WMIFolderListener(SharedLibraries.ShareTypes.settings.watchFolder);
                    wmiFolderListener.folderChanged = folderChanged;
                }
            }
            else
            {
                if (wmiFolderListener != null)
                {
                    wmiFolderListener.Dispose();
                    wmiFolderListener = null;
                }
            }
        }
        
        /// <summary>
        /// Folder callback: re-arms the watcher and starts an upload tagged "Folder" from the watch
        /// folder.
        /// </summary>
        private void folderChanged()
        {
            m_SourceFolder = SharedLibraries.ShareTypes.settings.watchFolder;
            wmiFolderListener.RenableWatcher();
            Transfer_Click("Folder", new EventArgs());
        }

        /// <summary>
        /// Sets the source to the new drive and starts an upload tagged "USB". The removal
        /// callbacks only reset the source to TEMPPATH, so an upload thread that has already read
        /// the path keeps it.
        /// </summary>
        public void DriveActivated(string drive)
        {
            m_SourceFolder = drive;
            Transfer_Click("USB", new EventArgs());
        }

        public void DriveRemoved(string drive)
        {
            m_SourceFolder = SharedLibraries.ShareTypes.settings.TEMPPATH;
        }
        /// <summary>
        /// Same as for drives, with the disc's path and the "CDROM" tag, which UploadProcess turns
        /// into isCDDrive.
        /// </summary>
        public void CDInserted(string CDDrive)
        {
            m_SourceFolder = CDDrive;
            Transfer_Click("CDROM", new EventArgs());
        }
        public void CDRemoved(string CDdrive)
        {
            m_SourceFolder = SharedLibraries.ShareTypes.settings.TEMPPATH;
        }
        //使整个程序只在托盘显示
        protected override void OnStateChanged(EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.Hide();
            }
            base.OnStateChanged(e);
        }
        //隐藏任务栏图标
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = false;
        }
        /// <summary>
        /// On close, logs off the service if signed in, then detaches and disposes the tray icon
        /// and both watchers.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            if (IsCorrectLogin)
            {
                ShareTypes.ActWebResult webResult = UserServiceProxy.Logoff();
            }
            ni.MouseClick -= ni_MouseClick;
            ni.Visible = false;
            ni.ContextMenuStrip?.Items.Clear();
            ni.Dispose();
            ni = null;
            m_Animation = null;
            if(wmiDriveListener != null)
            {
                wmiDriveListener.Dispose();
                wmiDriveListener = null;
            }
            if(wmiFolderListener != null)
            {
                wmiFolderListener.Dispose();
                wmiFolderListener = null;
            }
        }
        /// <summary>
        /// The menu is rebuilt on each click so it matches the current sign-in state. For a left
        /// click, the non-public ShowContextMenu of NotifyIcon is invoked by reflection to show
        /// that menu as well.
        /// </summary>
        private void ni_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SetUpContextMenu();
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                System.Reflection.MethodInfo _method;
                _method = typeof(System.Windows.Forms.NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                _method.Invoke(ni, null);
            }
        }
        /// <summary>
        /// Builds one of two menus. Signed out, it offers Sign In, Preferences and Exit; signed in,
        /// it offers DICOM Listener, Upload Files, Preferences, Sign out and Exit. The "-" entries
        /// become separators.
        /// </summary>
        private void SetUpContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip { };
            if (!IsCorrectLogin)
            {
                System.Windows.Forms.ToolStripMenuItem login = new System.Windows.Forms.ToolStripMenuItem();
                login.Text = "Sign In";
                login.Click += new System.EventHandler(login_Click);
                menu.Items.Add(login);
                menu.Items.Add("-");
                System.Windows.Forms.ToolStripMenuItem preference = new System.Windows.Forms.ToolStripMenuItem();
                preference.Text = "Preferences...";
                preference.Click += new System.EventHandler(Perference_Click);
                menu.Items.Add(preference);
                menu.Items.Add("-");
                System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem();
                exit.Text = "Exit";
                exit.Click += new System.EventHandler(
                    (object s, EventArgs args) =>
                    {
                        Exit();
                    });
                menu.Items.Add(exit);
                
            }
            else
            {
                System.Windows.Forms.ToolStripMenuItem dicomListener = new System.Windows.Forms.ToolStripMenuItem();
                dicomListener.Text = "DICOM Listener";
                dicomListener.Click += new System.EventHandler(DicomListener_Click);
                menu.Items.Add(dicomListener);
                menu.Items.Add("-");

                System.Windows.Forms.ToolStripMenuItem transfer = new System.Windows.Forms.ToolStripMenuItem();
                transfer.Text = "Upload Files";
                transfer.Click += new System.EventHandler(Transfer_Click);
                menu.Items.Add(transfer);
                menu.Items.Add("-");

              
                System.Windows.Forms.ToolStripMenuItem preference = new System.Windows.Forms.ToolStripMenuItem();
                preference.Text = "Preferences...";
                preference.Click += new System.EventHandler(Perference_Click);
                menu.Items.Add(preference);
                menu.Items.Add("-");


                System.Windows.Forms.ToolStripMenuItem logout = new System.Windows.Forms.ToolStripMenuItem();
                logout.Text = "Sign out";
                logout.Click += new System.EventHandler(
                    (object s, EventArgs args) =>
                    {
                        Logout();
                    }); 
                menu.Items.Add(logout);

                System.Windows.Forms.ToolStripMenuItem exit = new System.Windows.Forms.ToolStripMenuItem();
                exit.Text = "Exit";
                exit.Click += new System.EventHandler(
                    (object s, EventArgs args) =>
                    {
                        Exit();
                    });
                menu.Items.Add(exit);
            }
            ni.ContextMenuStrip = menu;
        }
        /// <summary>
        /// Refused while an upload, preferences or listener panel is open. Otherwise it logs off
        /// the service and shows the disabled icon; the cached login is not rewritten, so its flag
        /// stays as Signin left it.
        /// </summary>
        private void Logout()
        {
            if(SharedLibraries.ShareTypes.settings.bUploadOpen || bPreferenceOpen || bListenerOpen)
            {
                ni.BalloonTipText = "Please close all panels before signing out";
                ni.ShowBalloonTip(100);
                return;
            }
            isLoginPanelOpened = false;
            ShareTypes.ActWebResult webResult = UserServiceProxy.Logoff();
            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_disable.ico"))
            {
                ni.Icon = new System.Drawing.Icon(iconStream);
            }
            ni.BalloonTipText = "Sign Out";
            ni.ShowBalloonTip(20);
            IsCorrectLogin = false;
        }
        /// <summary>
        /// Also waits for the login dialog to close. It then detaches the CloudMsg handler, closes
        /// the mailslot and rewrites the cached login with flag "0", so the next start shows the
        /// login dialog instead of signing in.
        /// </summary>
        private void Exit()
        {
            if (SharedLibraries.ShareTypes.settings.bUploadOpen || bPreferenceOpen || bListenerOpen || isLoginPanelOpened)
            {
                ni.BalloonTipText = "Please close all panels before exit";
                ni.ShowBalloonTip(100);
                return;
            }
            if (m_mailslot != null)
            {
                m_mailslot.CloudMsg -= LaunchListener;
                m_mailslot.Close();
            }
            // Skipped when no user name is set, which leaves any cached entry untouched.
            if (SharedLibraries.ShareTypes.settings.UserName != "")
            {
                string tempSource = SharedLibraries.ShareTypes.settings.UserName + ";" + SharedLibraries.ShareTypes.settings.PassWord + ";" + SharedLibraries.ShareTypes.settings.ServerIP + ";0";
                string encryptSource = CryptorEngine.Encrypt(tempSource, true);
                ReadWriteINIfile.SaveSectionValue(SharedLibraries.ShareTypes.settings.DATA_TRANSFER, "Login", encryptSource, Functions.GetWinTempPath() + "DalsaTro.ini");
            }
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Tooltip text follows the sign-in state.
        /// </summary>
        private void ni_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!IsCorrectLogin)
            {
                ni.Text = "Not Signed In";
                return;
            }
            ni.Text = "Signed In";
        }

        #region Top menu Event
        /// <summary>
        /// Runs the login dialog modally, and the flag keeps a second request from opening another
        /// while it is up. On success, the watchers are started and the panel chosen by
        /// bStartListener opens.
        /// </summary>
        private void login_Click(object sender, EventArgs e)
        {
            if (!isLoginPanelOpened)
            {
                isLoginPanelOpened = true;
                // 登录
                LoginWindow loginWindow = new LoginWindow(loginStr);
                loginWindow.ShowDialog();
                // Takes whatever login string and result the dialog ended with. LoginProcess does
                // nothing unless the user is signed in.
                loginStr = loginWindow.loginString;
                IsCorrectLogin = loginWindow.IsCorrectLogin;
                LoginProcess();
                isLoginPanelOpened = false;
                if (IsCorrectLogin)
                {
                    AutoListenersFactory();
                    if (SharedLibraries.ShareTypes.settings.bStartListener)
                    {
                        DicomListener_Click(null, null);
                    }
                    else
                    {
                        Transfer_Click(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// 登陆成功后，有关处理
        /// </summary>
        private void LoginProcess()
        {
            if (IsCorrectLogin)
            {
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.icon.ico"))
                {
                    ni.Icon = new System.Drawing.Icon(iconStream);
                }
                ni.Visible = true;
                // An empty TEMPPATH defaults to the Windows temp path, which is also the fallback
                // upload source.
                if (string.IsNullOrEmpty(SharedLibraries.ShareTypes.settings.TEMPPATH))
                {
                    SharedLibraries.ShareTypes.settings.TEMPPATH = Functions.GetWinTempPath();
                }
                ni.BalloonTipText = "Signed In";
                ni.ShowBalloonTip(50);
                AutoListenersFactory();
                // Example: for D:\Data\Tmp the first backslash is at index 2, so "D:\" is checked
                // for readiness before the folder is created. A path with no backslash, or one
                // starting with it, is skipped.
                int i = SharedLibraries.ShareTypes.settings.DataTempFolder.IndexOf('\\');
                if (i > 0)
                {
                    if (ProcessData.IsDriveReady(SharedLibraries.ShareTypes.settings.DataTempFolder.Substring(0, i + 1)))
                    {
                        if (!Directory.Exists(SharedLibraries.ShareTypes.settings.DataTempFolder))
                        {
                            Directory.CreateDirectory(SharedLibraries.ShareTypes.settings.DataTempFolder);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each upload runs on its own STA thread, as WPF windows require. Being a background
        /// thread, it does not keep the process alive at shutdown.
        /// </summary>
        public void NewThreadHandler(string senderType = "")
        {
            Thread thrWork = new Thread(new ParameterizedThreadStart(ThreadStartingPoint));
            thrWork.SetApartmentState(ApartmentState.STA);
            thrWork.IsBackground = true;
            thrWork.Start(senderType);
        }
        private void ThreadStartingPoint(object sourceType)
        {
            // An empty source falls back to TEMPPATH when the thread starts.
            if(string.IsNullOrEmpty(m_SourceFolder))
            {
                m_SourceFolder = SharedLibraries.ShareTypes.settings.TEMPPATH;
            }
            UploadProcess(m_SourceFolder, sourceType.ToString());
            // Pumps messages on this thread after the upload returns, keeping the thread alive
            // until the process ends.
            System.Windows.Threading.Dispatcher.Run();
        }
        /// <summary>
        /// Watcher callbacks pass a source tag as the sender; those uploads always start and set
        /// isDicomListener. Any other sender (menu, start-up or listener) starts an upload only
        /// while isDicomListener is false, and UploadProcess clears it after its dialog closes.
        /// </summary>
        private void Transfer_Click(object sender, EventArgs e)
        {
            var typeStr = sender?.ToString();
            if(typeStr == "CDROM" || typeStr == "USB" || typeStr == "Folder")
            {
                SharedLibraries.ShareTypes.settings.isDicomListener = true;
                NewThreadHandler(typeStr);
                return;
            }
            if (!SharedLibraries.ShareTypes.settings.isDicomListener)
            {
                NewThreadHandler();
            }
        }
        /// <summary>
        /// Modal preferences dialog. When it closes, AutoListenersFactory applies any changed
        /// watcher settings.
        /// </summary>
        public void Perference_Click(object sender, EventArgs e)
        {
            if (!bPreferenceOpen)
            {
                bPreferenceOpen = true;
                Preference preference = new Preference();
                preference.ShowDialog();
                bPreferenceOpen = false;
                AutoListenersFactory();
            }
        }
        /// <summary>
        /// Opens one DICOM listener at a time. Its PostEvent starts uploads through
        /// NewThreadHandler, and its CloseEvent is kept so UploadProcess can close it. If the
        /// listener sets bCancel while being built, it is never shown.
        /// </summary>
        private void DicomListener_Click(object sender, EventArgs e)
        {
            if (!bListenerOpen)
            {
                DicomListener dicomListener = new DicomListener();
                dicomListener.PostEvent = NewThreadHandler;
                CloseListener = dicomListener.CloseEvent;
                closeDicomFrom = dicomListener.CloseListenerForm;
                dicomListener.Closed += DcmListener_Closed;
                if (!dicomListener.bCancel)
                {
                    bListenerOpen = true;
                    dicomListener.ShowDialog();
                    bListenerOpen = false;
                }
            }
        }
        private void DcmListener_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Timer callback, run on a thread-pool thread. It shows the frame chosen by iconCounter
        /// and advances the counter, wrapping at 3, so frames go 0, 1, 2, 0.
        /// </summary>
        private void processTimer(object state)
        {
            if(iconCounter == 0)
            {
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_next1.ico"))
                {
                    ni.Icon = new System.Drawing.Icon(iconStream);
                }
            }
            else if(iconCounter == 1)
            {
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_next_mid.ico"))
                {
                    ni.Icon = new System.Drawing.Icon(iconStream);
                }
            }
            else
            {
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_next2.ico"))
                {
                    ni.Icon = new System.Drawing.Icon(iconStream);
                }
            }
            iconCounter++;
            if (iconCounter == iconArray.Length)
            {
                iconCounter = 0;
            }
        }
        private void UploadProcess(string sourceFolder, string sourceType)
        {
            lock (this)
            {
                // Under the lock, a bUploadOpen flag set by an earlier run makes this call return
                // at once, before any temp folder is touched.
                if (SharedLibraries.ShareTypes.settings.bUploadOpen)
                {
                    return;
                }
                if(sourceType == "CDROM")
                {
                    isCDDrive = true;
                }
                else
                {
                    isCDDrive = false;
                }
                //处理后的临时文件夹
                SharedLibraries.ShareTypes.settings.ProcessTempFolder = Functions.GetWinTempPath() + SharedLibraries.ShareTypes.settings.DATA_TRANSFER;
                if (!Directory.Exists(SharedLibraries.ShareTypes.settings.ProcessTempFolder))
                {
                    Directory.CreateDirectory(SharedLibraries.ShareTypes.settings.ProcessTempFolder);
                }
                else
                {
                    ProcessData.Empty(SharedLibraries.ShareTypes.settings.ProcessTempFolder);
                }
                //未处理文件的临时文件夹
                SharedLibraries.ShareTypes.settings.UnProcessedFileTempFolder = Functions.GetWinTempPath() + SharedLibraries.ShareTypes.settings.UNPROCESS_DATA_FOLDER;
                if (!Directory.Exists(SharedLibraries.ShareTypes.settings.UnProcessedFileTempFolder))
                {
                    Directory.CreateDirectory(SharedLibraries.ShareTypes.settings.UnProcessedFileTempFolder);
                }
                else
                {
                    ProcessData.Empty(SharedLibraries.ShareTypes.settings.UnProcessedFileTempFolder);
                }
            }
            
            if (ProcessData.IsConnectedToInternet())
            {
                lock (this)
                {
                    SharedLibraries.ShareTypes.settings.bUploadOpen = true;
                }
                // Starts the icon animation at once, with a one-second step.
                m_Animation.Change(0, 1000);//开启计时器 

                // Timestamp from year down to milliseconds, where FFF drops trailing zeros of the
                // fraction. It is passed to the patient dialog.
                string dt = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                //USB检测的病例信息处理
                try
                {
                    PatientsInfo f = new PatientsInfo(dt, sourceFolder, sourceType);
                    // The listener is closed before the patient dialog opens.
                    if (CloseListener != null)
                    {
                        CloseListener();
                    }
                    f.ShowDialog();
                    // After the dialog, the source returns to TEMPPATH and isDicomListener is
                    // cleared, so untagged upload requests work again.
                    m_SourceFolder = SharedLibraries.ShareTypes.settings.TEMPPATH;
                    SharedLibraries.ShareTypes.settings.isDicomListener = false;
                    // Outcome code: 9 when the session expired, 2 when the user cancelled, and 1
                    // otherwise.
                    int iCatchID = 0;
                    if(f.bExpired)
                    {
                        iCatchID = 9;
                    }
                    else if (f.iExit == SharedLibraries.ShareTypes.settings.sendState.Cancelled)
                    {
                        iCatchID = 2;
                    }
                    else
                    {
                        iCatchID = 1;
                    }
                    // The animation stops before the final icon is set, so no later frame
                    // overwrites it.
                    m_Animation.Change(Timeout.Infinite, Timeout.Infinite);//关闭计时器 -1
                    switch (iCatchID)
                    {
                        case 0:
                            ni.BalloonTipText = "Error";
                            ni.ShowBalloonTip(20);
                            break;
                        case 1:
                            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.jalmetix_ok.ico"))
                            {
                                ni.Icon = new System.Drawing.Icon(iconStream);
                            }
                            ni.BalloonTipText = "Finished";
                            ni.ShowBalloonTip(40);
                            // The pause keeps the result icon and balloon in view before the temp
                            // folders are emptied.
                            Thread.Sleep(2000);
                            break;
                        case 2:
                            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.icon.ico"))
                            {
                                ni.Icon = new System.Drawing.Icon(iconStream);
                            }
                            ni.BalloonTipText = "Cancel Sending";
                            ni.ShowBalloonTip(20);
                            Thread.Sleep(2000);
                            break;
                        case 3:
                            using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DalsaTro.Images.icon.ico"))
                            {
                                ni.Icon = new System.Drawing.Icon(iconStream);
                            }
                            ni.BalloonTipText = "No DCM Files";
                            ni.ShowBalloonTip(20);
                            break;              
                        case 9:
                            // An expired session signs the user out.
                            Logout();
                            break;
                    }
                    // Both temp folders are emptied whatever the outcome.
                    ProcessData.Empty(SharedLibraries.ShareTypes.settings.ProcessTempFolder);
                    ProcessData.Empty(SharedLibraries.ShareTypes.settings.UnProcessedFileTempFolder);
                    Thread.Sleep(2000);
                }
                catch (Exception ex)
                {
                    // Errors from the dialog or its result handling show a message box, and in
                    // that case the temp folders are left as they are.
                    System.Windows.MessageBox.Show("Error: " + ex.Message);
                }
            }
            else
            {
                // Without an Internet connection nothing is uploaded and bUploadOpen stays unset.
                ni.BalloonTipText = "Internet Unavailable";
                ni.ShowBalloonTip(40);
            }
        }
        #endregion
    }
}
