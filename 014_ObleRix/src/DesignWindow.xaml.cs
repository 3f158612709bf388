/*
 * Hosts the designer's page frame. A selection page picks a script, then an editor page built on a
 * fresh SrExchange edits it, and the reload, exit and logout buttons tear that down again. Loading
 * copies the working ini to a sibling ".autosave" file and starts a 30-second DispatcherTimer,
 * which saves the exchange there while it is dirty. Save As and backup restore rerun the same
 * Initialize sequence on a new or replaced file. InitAutoSaveTimer, called from Loaded, must run
 * before any Initialize, because Initialize starts the timer. lockobject is shared by the timer
 * tick, HandleRestore and DeleteAutoSaveFile, so none of them sees the timer or the autosave file
 * half-changed.
 */
using SyroTec.Common;
using SRExchange;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ObleRix
{
    ///  <summary>
    /// Interaction logic for DesignWindow.xaml
    /// </summary>
    public partial class DesignWindow : Window
    {
        /// <summary>
        /// Exchange for the script being edited. It is disposed and replaced on each load or
        /// restore, and disposed and nulled on exit and logout.
        /// </summary>
        private SrExchange srExch;
        private SRImain m_utSRI;
        /// <summary>
        /// Script handed over by the selection page and passed to each new SRImain.
        /// </summary>
        private ReadSRIScript _SRIscript;
        /// <summary>
        /// Guards the timer's enabled state together with saving to, or deleting, the autosave
        /// file.
        /// </summary>
        private object lockobject;

        public DesignWindow()
        {
            InitializeComponent();
            lockobject = new object();
            // On screens taller than 400 pixels, 200 are left free (a 1080 screen gives 880); at
            // 400 or less the window takes the full height.
            if (SystemParameters.PrimaryScreenHeight > 400)
            {
                Height = SystemParameters.PrimaryScreenHeight - 200;
            }
            else
            {
                Height = SystemParameters.PrimaryScreenHeight;
            }
            // Assigned through the field, so the designer label keeps its XAML text until Source
            // is set.
            source = string.Empty;
        }

        #region autosave
        private string m_AutoSaveFile;
        private string m_INIfile;
        private DispatcherTimer m_AutoSaveTimer;

        /// <summary>
        /// Only creates and wires the timer. It starts later, from Initialize, once a script file
        /// exists.
        /// </summary>
        private void InitAutoSaveTimer()
        {
            m_AutoSaveTimer = new DispatcherTimer();
            m_AutoSaveTimer.Interval = new TimeSpan(0, 0, 30); // 30 seconds
            m_AutoSaveTimer.Tick += m_AutoSaveTimer_Tick;
        }

        /// <summary>
        /// Writes only when an autosave path is known, the timer is enabled and the exchange
        /// reports unsaved changes, so idle ticks do nothing.
        /// </summary>
        void m_AutoSaveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The lock keeps a tick from saving while HandleRestore or DeleteAutoSaveFile is
                // switching the timer or removing the file.
                lock (lockobject)
                {
                    if (!string.IsNullOrEmpty(m_AutoSaveFile) && m_AutoSaveTimer.IsEnabled)
                        if ((srExch.isDirty))
                            srExch.Save(true, m_AutoSaveFile, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("autosave timer exception, autosave will be disabled: " + ex.Message);
                // Stays off until the next Initialize, whose Start turns the timer back on.
                m_AutoSaveTimer.IsEnabled = false;
            }
        }

        #endregion
        private string source;
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                // A null or empty value is stored, but the label keeps showing its previous text.
                if (!string.IsNullOrEmpty(source))
                {
                    this.lblDesignerName.Content = "SR Designer [" + source + "]";
                }
            }
        }
        /// <summary>
        /// Returns the frame to script selection. The reload button and description stay hidden
        /// until a script loads or the page reports info through UpdateDesc.
        /// </summary>
        private void SelectPage()
        {
            this.btnReload.Visibility = System.Windows.Visibility.Hidden;
            this.fileDesc.Visibility = System.Windows.Visibility.Hidden;
            this.fileDesc.Content = string.Empty;
            SRIselectionPage sip = new SRIselectionPage();
            // The page calls SRIframeLoadRpt when a script is chosen, and that call replaces this
            // page with the editor.
            sip.NotifyClose = SRIframeLoadRpt;
            sip.UpdateInfo = UpdateDesc;
            sip.Source = source;

            SRIframe.Navigate(sip);
        }
        private void UpdateDesc(string newTxt)
        {
            this.fileDesc.Visibility = Visibility.Visible;
            this.fileDesc.Content = newTxt;
        }
        private void SRIframeLoadRpt(String filepath, ReadSRIScript SRIscript, Data.scriptIni sini)
        {
            this.btnReload.Visibility = System.Windows.Visibility.Visible;
            this.fileDesc.Visibility = Visibility.Visible;
            string sDesc=string.Empty;
            // A facility other than "General" goes on its own line above the description: facility
            // "ICU" with description "Chest" shows "ICU" with "Chest" on the line below.
            if (!string.IsNullOrEmpty(sini.facility) && (sini.facility != "General"))
            {
                sDesc = sini.facility + "\n";
            }
            sDesc+=sini.description;
            this.fileDesc.Content = sDesc;
            _SRIscript = SRIscript;
            // The previous exchange is disposed before it is replaced, so only one is alive at a
            // time.
            if (this.srExch != null) srExch.Dispose();
            this.srExch = new SrExchange(null);
            srExch.designerMode = true;
            // Kept so HandleRestore and HandleSaveAs can rebuild the editor and the description
            // later.
            SRIscript_bak = SRIscript;
            sini_bak = sini;

            // If the file is missing, the new exchange is never initialized and the frame keeps
            // showing the selection page.
            if (File.Exists(filepath))
            {
               
                    srExch.handlerQRC = SyroTec.Settings.settings.Hhandle.GetHandle;
               

                try
                {

                    // Set before Initialize because both the autosave copy and the exchange's Init
                    // read it.
                    m_INIfile = filepath;
                    Initialize();//initialize utsri which in return will iniitalize autosave
                }
                catch (Exception excp)
                {

                    System.Windows.MessageBox.Show("Structured Reporting script parsing error 20. The next message box contains more detailed information about the error.");
                    System.Windows.MessageBox.Show(excp.Message);
                    // Returns before the editor is built, so the frame stays on the selection
                    // page.
                    return;
                }
                m_utSRI = new SRImain(srExch, _SRIscript, sini, this, Source);
                // Each new SRImain gets its own subscriptions, since a fresh editor is created on
                // every load.
                m_utSRI.SaveAsListener += HandleSaveAs;
                m_utSRI.RestoreBackupAction += HandleRestore;
                SRIframe.Navigate(m_utSRI);
            }

        }

        /// <summary>
        /// The order matters. The original ini is copied to the autosave file first, then validated
        /// and loaded into the exchange, and only then does the timer start, so the first tick sees
        /// an initialized exchange. The method returns true whenever it finishes, and exceptions go
        /// to the caller's catch.
        /// </summary>
        private bool Initialize()
        {
            InitializeAutoSave();
            SRImain.ValidateINIFile(m_INIfile);
            srExch.Init(m_INIfile);
            m_AutoSaveTimer.Start();
            return true;
        }

        private void InitializeAutoSave()
        {
            // The autosave sits next to the ini with a suffix, e.g. "a.ini" becomes
            // "a.ini.autosave".
            m_AutoSaveFile = m_INIfile + ".autosave";
            try
            {
                if (File.Exists(m_AutoSaveFile))
                    File.Delete(m_AutoSaveFile);
                // Copying with overwrite replaces any autosave left from an earlier session with
                // the current file.
                File.Copy(m_INIfile, m_AutoSaveFile, true);
            }
            catch (IOException)
            {
                // Only I/O errors are caught here. The path stays set, so the timer still tries to
                // save there later.
                MessageBox.Show("Unable to start auto-save", "Auto Save Disabled", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Handles the editor's Save As. A name equal to the current one (ordinal, case-sensitive)
        /// changes nothing; any other name removes the old autosave and restarts autosave for the
        /// new file.
        /// </summary>
        private void HandleSaveAs(object sender, string sNewFileName)
        {
            if (!String.Equals(m_INIfile, sNewFileName))
            {
                DeleteAutoSaveFile();
                m_INIfile = sNewFileName;
                // EndsWith is case-sensitive, so "rpt" becomes "rpt.ini" while "rpt.INI" becomes
                // "rpt.INI.ini".
                if (!m_INIfile.EndsWith(".ini"))
                    m_INIfile += ".ini";
                Initialize();
                // Reapplies the description kept from the last load, using the same facility rule
                // as SRIframeLoadRpt.
                if (sini_bak != null)
                {
                    string sDesc = string.Empty;
                    if (!string.IsNullOrEmpty(sini_bak.facility) && (sini_bak.facility != "General"))
                    {
                        sDesc = sini_bak.facility + "\n";
                    }
                    sDesc += sini_bak.description;
                    fileDesc.Content = sDesc;
                }
            } 
        }

        /// <summary>
        /// Script and settings from the last SRIframeLoadRpt, reused by restore and Save As.
        /// sini_bak stays null until a script has loaded.
        /// </summary>
        private ReadSRIScript SRIscript_bak;
        private ObleRix.Data.scriptIni sini_bak;

        /// <summary>
        /// Autosave is off for the whole restore so that no tick writes while the file is swapped.
        /// The returns on a file or parse error leave it off; every other path turns it back on at the end.
        /// </summary>
        private void HandleRestore(object sender, string fileName)
        {
            lock (lockobject)
            {
                m_AutoSaveTimer.IsEnabled = false;
            }
            SRIselectionPage sip = new SRIselectionPage();
            sip.NotifyClose = SRIframeLoadRpt;
            sip.UpdateInfo = UpdateDesc;
            sip.Source = source;
            // The reload button and description are shown at once, before the download result is
            // known.
            this.btnReload.Visibility = System.Windows.Visibility.Visible;
            this.fileDesc.Visibility = Visibility.Visible;

            if (sini_bak != null)
            {
                string sDesc = string.Empty;
                if (!string.IsNullOrEmpty(sini_bak.facility) && (sini_bak.facility != "General"))
                {
                    sDesc = sini_bak.facility + "\n";
                }
                sDesc += sini_bak.description;
                this.fileDesc.Content = sDesc;
            }

            // Where the downloaded backup is expected. It is checked below because a non-negative
            // download result alone does not rebuild the editor.
            string sBakFilename = SyroTec.Settings.settings.TEMPPATH + fileName + ".bak";
            // The backup "<name>.bak" is downloaded into TEMPPATH from the folder the save uploaded
            // it to: OWNER, or OWNER\facility for a facility other than "General". A result of
            // zero or more counts as success.
            string ownerpath = SyroTec.Settings.settings.OWNER;
            if (sini_bak != null && !string.IsNullOrEmpty(sini_bak.facility) && sini_bak.facility != "General")
                ownerpath = ownerpath + "\\" + sini_bak.facility;
            if (SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_DownloadFileFromVirtualFolderV2(SyroTec.Settings.settings.Hhandle.GetHandle, fileName+ ".bak", ownerpath, SyroTec.Utils.GetSetSettingfile.PicomSRIvirtualFolder, SyroTec.Settings.settings.TEMPPATH, "") >= 0)
            {
                // Without the file nothing is rebuilt: the current editor stays, and autosave is
                // re-enabled at the end.
                if (File.Exists(sBakFilename))
                {
                    _SRIscript = SRIscript_bak;
                    if (this.srExch != null) srExch.Dispose();
                    this.srExch = new SrExchange(null);
                    srExch.designerMode = true;
                    
                        srExch.handlerQRC = SyroTec.Settings.settings.Hhandle.GetHandle;
                   

                    try
                    {
                        // The working ini lives in TEMPPATH under sini_bak.inifile. The backup
                        // overwrites it only if it already exists, and the downloaded backup is
                        // then removed.
                        string sSiniFile = SyroTec.Settings.settings.TEMPPATH + sini_bak.inifile;
                        if (File.Exists(sSiniFile))
                        {
                            File.Delete(sSiniFile);
                            File.Copy(sBakFilename, sSiniFile);
                            File.Delete(sBakFilename);
                        }
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("Structured Reporting script file handling error 40. Please close SrDesigner and try again.");
                        return;
                    }

                    try
                    {
                        // Initialize copies the restored ini to a new autosave and restarts the
                        // timer before the editor is rebuilt on it.
                        if (!Initialize())//initialize utsri which in return will iniitalize autosave
                            return;
                    }
                    catch (Exception excp)
                    {
                        System.Windows.MessageBox.Show("Structured Reporting script parsing error 20. The next message box contains more detailed information about the error.");
                        System.Windows.MessageBox.Show(excp.Message);
                        return;
                    }
                    // The editor is rebuilt from the settings kept at load time, not from anything
                    // in the backup.
                    m_utSRI = new SRImain(srExch, _SRIscript, sini_bak, this, Source);
                    m_utSRI.SaveAsListener += HandleSaveAs;
                    m_utSRI.RestoreBackupAction += HandleRestore;
                    SRIframe.Navigate(m_utSRI);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Failed to Download backup file");
            }
            lock (lockobject)
            {
                m_AutoSaveTimer.IsEnabled = true;
            }
        }
        #region Draggable

        /// <summary>
        /// Lets the window be dragged from any spot. DragMove throws when the left button is no
        /// longer down, and that exception is ignored.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
               
                base.OnMouseLeftButtonDown(e);
                this.DragMove();
            }
            catch { }
        }
        #endregion
        #region window exit
        /// <summary>
        /// Returns early when no script has been loaded yet. Otherwise it stops the timer under the
        /// lock, so no tick can recreate the file between the stop and the delete; only Initialize
        /// starts autosave again.
        /// </summary>
        public void DeleteAutoSaveFile()
        {
            if (string.IsNullOrEmpty(m_AutoSaveFile))
                return;
            try
            {
                lock (lockobject)
                {
                    m_AutoSaveTimer.Stop();
                    m_AutoSaveTimer.IsEnabled = false;
                    if (File.Exists(m_AutoSaveFile))
                    {
                        File.Delete(m_AutoSaveFile);
                    }
                }
            }
            catch (IOException)
            {
                MessageBox.Show("Unable to Delete Autosave File, please delete manually", "Delete AutoSave", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// A working file ending in ".bak" is kept. Attributes are reset first because File.Delete
        /// refuses read-only files. The shared JalmetixSRScripts.ini in TEMPPATH is removed as
        /// well.
        /// </summary>
        private void DeleteSiniFile()
        {
            try
            {
                if (File.Exists(m_INIfile) && !m_INIfile.EndsWith(".bak"))
                {
                    File.SetAttributes(m_INIfile, FileAttributes.Normal);
                    File.Delete(m_INIfile);
                }
            }
            catch (IOException)
            {
                MessageBox.Show("Unable to Delete " + m_INIfile + " , please delete manually", "Delete Ini File", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            try
            {
                if (File.Exists(SyroTec.Settings.settings.TEMPPATH + "JalmetixSRScripts.ini"))
                {
                    File.SetAttributes(SyroTec.Settings.settings.TEMPPATH + "JalmetixSRScripts.ini", FileAttributes.Normal);
                    File.Delete(SyroTec.Settings.settings.TEMPPATH + "JalmetixSRScripts.ini");
                }
            }
            catch (IOException)
            {
                MessageBox.Show("Unable to Delete JalmetixSRScripts.ini , please delete manually", "Delete Ini File", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }
        /// <summary>
        /// If the selection page is in reorder mode (its cancel-reorder button is visible), the
        /// reorder is saved before the window closes.
        /// </summary>
        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            if (SRIframe.Content is SRIselectionPage)
            {
                var sip=SRIframe.Content as SRIselectionPage;

                if (sip.CnclReorderMode.Visibility == Visibility.Visible)
                    sip.SaveReorderMode_Click(sip, null);
            }
            // Autosave is stopped and deleted before the working ini is removed, so no tick writes
            // after cleanup.
            DeleteAutoSaveFile();
            DeleteSiniFile();
            
            this.Close();
            // The exchange is disposed after Close returns, and the field is nulled.
            if (this.srExch != null) srExch.Dispose();
            srExch = null;
        }

        public EventHandler<string> HandleRestoreHandler;

        /// <summary>
        /// Toggles between maximized and normal; a minimized window is maximized.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
                WindowState = System.Windows.WindowState.Normal;
            else
            {
                WindowState = System.Windows.WindowState.Maximized;
                Height = Height;
                Width = Width;
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
                WindowState = System.Windows.WindowState.Normal;
            else
                WindowState = System.Windows.WindowState.Minimized;
        }
        #endregion

        /// <summary>
        /// Each navigation drops the previous page from the journal, so the frame cannot go back to
        /// a page that was replaced.
        /// </summary>
        private void SRIframe_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            SRIframe.NavigationService.RemoveBackEntry();
        }

        /// <summary>
        /// The current editor's CheckDirty runs while the working ini still exists. The autosave
        /// and working files are then removed and selection is shown again.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            if (m_utSRI != null)
            {
                m_utSRI.CheckDirty();
            }
            DeleteAutoSaveFile();
            DeleteSiniFile();
            SelectPage();
        }

        /// <summary>
        /// The timer must exist before SelectPage, because loading a script runs Initialize, which
        /// starts it.
        /// </summary>
        private void DesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitAutoSaveTimer();
            SelectPage();
        }

        /// <summary>
        /// Whenever the window closes, including after exit and logout, this logs out the session
        /// handle if there is one and clears prefReport.LogoFiles.
        /// </summary>
        private void DesignWindow_Closed(object sender, EventArgs e)
        {
            if (SyroTec.Settings.settings.Hhandle != null)
                SyroTec.Settings.settings.Hhandle.Logout(true);
            prefReport.LogoFiles = string.Empty;

        }
        /// <summary>
        /// Does the same cleanup as exit, plus the editor's CheckDirty. It then logs out and opens
        /// a new LoginWindow before this window closes.
        /// </summary>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            if (SRIframe.Content is SRIselectionPage)
            {
                var sip= SRIframe.Content as SRIselectionPage;

                if (sip.CnclReorderMode.Visibility == Visibility.Visible)
                    sip.SaveReorderMode_Click(sip, null);
            }
            if (m_utSRI != null)
            {
                m_utSRI.CheckDirty();
            }
            DeleteAutoSaveFile();
            DeleteSiniFile();
            if (SyroTec.Settings.settings.Hhandle != null)
                SyroTec.Settings.settings.Hhandle.Logout(true);
            LoginWindow login = new LoginWindow();
            login.Show();
            this.Close();
            if (this.srExch != null) srExch.Dispose();
            srExch = null;
        }
    }
}
