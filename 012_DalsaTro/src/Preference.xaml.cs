/*
 * Preference is a dialog that loads the shared in-memory settings into its checkboxes and folder
 * box. On Apply, it writes the control values back to ShareTypes.settings and saves each one to
 * DalsaTro.ini in the Windows temp path, under the DATA_TRANSFER section. It also registers or
 * removes auto-start to match the startup checkbox. The help link asks a service for its URL and
 * falls back to a fixed page. The nested SettingsINI classes read saved panel positions from the
 * same file and use zero when a value is missing or negative.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Navigation;
using FenviBex.Utils;
using FenviBex.Common;
using SharedLibraries;
namespace DalsaTro
{
    /// <summary>
    /// Interaction logic for Preference.xaml
    /// </summary>
    public partial class Preference : Window
    {
        /// <summary>
        /// Controls are filled from ShareTypes.settings, not reread from the ini file, so the
        /// dialog shows whatever state is currently in memory.
        /// </summary>
        public Preference()
        {
            this.InitializeComponent();
            chkstartup.IsChecked = ShareTypes.settings.bRunOnStartup;
            chklistener.IsChecked = ShareTypes.settings.bStartListener;
            txtWatchFolder.Text = ShareTypes.settings.watchFolder;
            chkWatchFolder.IsChecked = ShareTypes.settings.bChkFolder;
            chkDrive.IsChecked = ShareTypes.settings.bChkDrives;
            chkCDlistener.IsChecked = ShareTypes.settings.bChkCDDVD;
        }
        /// <summary>
        /// The steps run in order: update the settings object, write each flag, sync auto-start,
        /// then save the watch folder. If any step throws, the steps after it are skipped, and
        /// Close still runs.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                ShareTypes.settings.bRunOnStartup = chkstartup.IsChecked.Value;
                ShareTypes.settings.bStartListener = chklistener.IsChecked.Value;

                ShareTypes.settings.bChkFolder = chkWatchFolder.IsChecked.Value;

                ShareTypes.settings.bChkDrives = chkDrive.IsChecked.Value;
                ShareTypes.settings.bChkCDDVD = chkCDlistener.IsChecked.Value;

                // The temp path is joined to the file name by plain concatenation, so
                // GetWinTempPath must end with a separator.
                string settingFile = Functions.GetWinTempPath() + "DalsaTro.ini";
                // Each flag is saved as the literal text "True" or "False", passed through
                // CryptorEngine.Encrypt with true. The keys are "Start On Startup", "Folder",
                // "Drives", "CD" and "Start Listener".
                string tmpVal = CryptorEngine.Encrypt(ShareTypes.settings.bRunOnStartup ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Start On Startup", tmpVal, settingFile);

                tmpVal = CryptorEngine.Encrypt(ShareTypes.settings.bChkFolder ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Folder", tmpVal, settingFile);

                tmpVal = CryptorEngine.Encrypt(ShareTypes.settings.bChkDrives ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Drives", tmpVal, settingFile);

                tmpVal = CryptorEngine.Encrypt(ShareTypes.settings.bChkCDDVD ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "CD", tmpVal, settingFile);

                
                // The running assembly's path is both what gets registered for auto-start and what
                // IsAutoStartEnabled checks against.
                string appFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Registration changes only when it differs from the checkbox. Unchecked while
                // enabled calls UnSetAutoStart, checked while not enabled calls SetAutoStart, and
                // any other case does nothing.
                if (ShareTypes.settings.bRunOnStartup == false)
                { if (AppClass.ProcessData.IsAutoStartEnabled(ShareTypes.settings.DATA_TRANSFER, appFile))
                    { AppClass.ProcessData.UnSetAutoStart(ShareTypes.settings.DATA_TRANSFER); }
                }
                else { if (AppClass.ProcessData.IsAutoStartEnabled(ShareTypes.settings.DATA_TRANSFER, appFile) == false)
                    { AppClass.ProcessData.SetAutoStart(ShareTypes.settings.DATA_TRANSFER, appFile); } }

                tmpVal = CryptorEngine.Encrypt(ShareTypes.settings.bStartListener ? "True" : "False", true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Start Listener", tmpVal, settingFile);

                // A non-empty folder is encrypted before it is saved under WFolder. An empty box
                // writes a plain empty string and clears the in-memory folder.
                if (!String.IsNullOrEmpty(txtWatchFolder.Text))
                {
                    ShareTypes.settings.watchFolder = txtWatchFolder.Text;
                    string encode = FenviBex.Utils.CryptorEngine.Encrypt(txtWatchFolder.Text, true);
                    ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "WFolder", encode, Functions.GetWinTempPath() + "DalsaTro.ini" );
                }
                else
                {
                    ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "WFolder", "", Functions.GetWinTempPath() + "DalsaTro.ini");
                    ShareTypes.settings.watchFolder = "";
                }


            }
            catch (Exception) { }
            Close();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The Diagram dialog is owned by this window and shown modally, so it blocks the window
        /// until it is closed.
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            var myDialog = new Diagram{Owner=this};
            myDialog.ShowDialog();
        }
        /// <summary>
        /// The help URL starts from a default. If the service call succeeds, its Message replaces
        /// the default. Anything empty, non-absolute, or not http or https reverts to the default.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var url = "https://www.help-portal.example/drive.aspx";
            ShareTypes.ServiceStatus t = new ShareTypes.ServiceStatus();
            // BaseAddressUrl gets a default before GetHelpPageURL is called, so the call never
            // runs with an empty base address.
            if (String.IsNullOrEmpty(ShareTypes.settings.BaseAddressUrl))
            {
                ShareTypes.settings.BaseAddressUrl = "https://www.transfer-service.example//DataService/dataTransfer";
            }
            t = UserServiceProxy.GetHelpPageURL();
            if (t.Success)
            {
                url = t.Message;
            }
            Uri helpUri;
            if (String.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out helpUri)
                || (helpUri.Scheme != Uri.UriSchemeHttp && helpUri.Scheme != Uri.UriSchemeHttps))
            {
                url = "https://www.help-portal.example/drive.aspx";
            }
            Process.Start(new ProcessStartInfo(url));
            // Marking the event handled stops the Hyperlink's own navigation after the URL has
            // been opened through the shell.
            e.Handled = true;
        }

        /// <summary>
        /// The folder picker opens at the current text. Only OK changes the text box, and the
        /// setting itself is saved only when Apply is clicked.
        /// </summary>
        private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fDDialog = new System.Windows.Forms.FolderBrowserDialog();
            fDDialog.Description = "Select a folder to scan for autoupload";
            fDDialog.ShowNewFolderButton = false;
            if (!String.IsNullOrEmpty(txtWatchFolder.Text)) { fDDialog.SelectedPath = txtWatchFolder.Text; }
            
            System.Windows.Forms.DialogResult fResult = fDDialog.ShowDialog();
            string SelectedPath = "";
            if (fResult == System.Windows.Forms.DialogResult.OK)
            {
                SelectedPath = fDDialog.SelectedPath;
                txtWatchFolder.Text = SelectedPath;
            }
        }
    }

    class SettingsINI
    {
        public SettingsINI()
        { }
        /// <summary>
        /// The position is read once, when the object is constructed, from the "Upload Panel"
        /// section.
        /// </summary>
        public class UploadPanelSizeClass
        {
            public double top;
            public double left;
            public UploadPanelSizeClass() {
                string settingFile = Functions.GetWinTempPath() + "DalsaTro.ini";
                string tmp = ReadWriteINIfile.ReadString("Upload Panel", "Top", settingFile);
                if (String.IsNullOrEmpty(tmp) || Convert.ToDecimal(tmp) < 0)
                {
                    top = 0;
                }
                else {top = Convert.ToDouble(tmp);}
                tmp = ReadWriteINIfile.ReadString("Upload Panel", "Left", settingFile);
                if (String.IsNullOrEmpty(tmp) || Convert.ToDecimal(tmp) < 0)
                {
                    left = 0;
                }
                else {left = Convert.ToDouble(tmp); }
                }
        }
        /// <summary>
        /// This uses the same read-and-clamp logic as UploadPanelSizeClass, but with the "DICOM
        /// Listener Panel" section.
        /// </summary>
        public class DicomListenerSizeClass
        {
            public double top;
            public double left;
            public DicomListenerSizeClass()
            {
                string settingFile = Functions.GetWinTempPath() + "DalsaTro.ini";
                string tmp = ReadWriteINIfile.ReadString("DICOM Listener Panel", "Top", settingFile);
                if (String.IsNullOrEmpty(tmp) || Convert.ToDecimal(tmp) < 0)
                {
                    top = 0;
                }
                else { top = Convert.ToDouble(tmp); }
                tmp = ReadWriteINIfile.ReadString("DICOM Listener Panel", "Left", settingFile);
                if (String.IsNullOrEmpty(tmp) || Convert.ToDecimal(tmp) < 0)
                {
                    left = 0;
                }
                else { left = Convert.ToDouble(tmp); }
            }
        }
    }
}
