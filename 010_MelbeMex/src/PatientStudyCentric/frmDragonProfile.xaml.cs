/*
 * Uploads or downloads the current user's Dragon voice profile, syncing the folder made of the
 * speaker directory plus the user name against the remote VoiceProfiles virtual folder through
 * JalmetixQRC. When the directory setting is empty, each button first calls InitialDragon in
 * speaker-only mode if Dragon is installed and a license is checked out, and then reads the
 * settings again. A roaming speaker profile blocks both transfers. The handle is validated before
 * each sync, and the returned count decides which message is shown before the window closes.
 */
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmDragonProfile.xaml
    /// </summary>
    public partial class frmDragonProfile : Window
    {
        #region Constructor
        public frmDragonProfile()
        {
            InitializeComponent();                       

        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }
            catch { }
        }

        /// <summary>
        /// A null control is replaced by a new ReportingEdit, which is also stored in the shared
        /// Common.ucDragonForReport.
        /// </summary>
        public frmDragonProfile(ReportingEdit ucDragonForReport)
        {
            InitializeComponent();
            this.m_ucDragonForReport = ucDragonForReport;

            if (this.m_ucDragonForReport == null)
            {
                this.m_ucDragonForReport = new ReportingEdit(null);
                MelbeMex.AppClass.Common.ucDragonForReport = this.m_ucDragonForReport;
            }
        }
        #endregion

        #region Private Members
        private ReportingEdit m_ucDragonForReport = null;
        /// <summary>
        /// The remote folder name. Upload passes it as the third sync argument; download passes it
        /// fourth, after an empty string.
        /// </summary>
        private readonly string ROAMING_VOICEPROFILES_VIRTUALFOLDER = @"VoiceProfiles";
        #endregion

        #region Event Handlers
        private void btnUpload_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                // The wait cursor covers only the Dragon initialization. The roaming and directory
                // checks come afterwards, so they see any settings InitialDragon changed.
                using (var wc = new WaitCursor())
                {
                    if (String.IsNullOrEmpty(SyroTec.Settings.settings.DNSSpeakerDirectory))
                    {
                        if (SyroTec.Common.Functions.CheckInstalledApp("Dragon") && MelbeMex.AppClass.Common.CheckOutDNSLicense())
                        {
                            this.m_ucDragonForReport.InitialDragon(bSpeakerOnly: true);
                        }
                    }
                }

                // Returns without closing, so the user stays on this window after the message.
                if (SyroTec.Settings.settings.bDNSSpeakerisRoaming)
                {
                    SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resRoamingInUseUp"), "", false, false, false, "OK", "", "");
                    msgbx.ShowDialog();
                    return;
                }

                if (!String.IsNullOrEmpty(SyroTec.Settings.settings.DNSSpeakerDirectory))
                {
                    int ret= 0;
                    string dnsSpeakerDirectoryPath = SyroTec.Settings.settings.DNSSpeakerDirectory + SyroTec.Settings.settings.UserName;
                    using (var wc = new WaitCursor())
                    {
                        // An invalid handle returns silently, with no message and the window left
                        // open.
                        if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10u))
                            return;
                        ret = JalmetixQRC.ExternFunctions.pqr_SyncupFolder(
                                                SyroTec.Settings.settings.Hhandle.GetHandle
                                                , dnsSpeakerDirectoryPath
                                                , ROAMING_VOICEPROFILES_VIRTUALFOLDER
                             , SyroTec.Settings.settings.UserName);
                    }
                    string msg = SyroTec.Common.Functions.GetString("resLoadDragonProfileErr");
                    // Only a positive result counts as success; zero or a negative value keeps the
                    // error text.
                    if (ret > 0)
                    {
                        msg = SyroTec.Common.Functions.GetString("resLoadDragonProfile"); 
                    }
                    SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(msg, "", false, false, false, "OK", "", "");
                    msgbx.ShowDialog();
                }
                else
                {
                    SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resDragonProfileNotExist"), "", false, false, false, "OK", "", "");
                    msgbx.ShowDialog();
                }
                // Reached after either message, so the window closes after a failed sync too; only
                // the early returns and exceptions skip it.
                this.Close();
            }
            catch (Exception ex)
            {
                // Exceptions from the license check, InitialDragon or the sync all end here and
                // leave the window open.
                MessageBox.Show("Error in uploading dragon profile:" + ex.Message, "Dragon Profile 115", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnDownload_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                using (var wc = new WaitCursor())
                {
                    if (String.IsNullOrEmpty(SyroTec.Settings.settings.DNSSpeakerDirectory))
                    {
                        if (SyroTec.Common.Functions.CheckInstalledApp("Dragon") && MelbeMex.AppClass.Common.CheckOutDNSLicense())
                        {
                            this.m_ucDragonForReport.InitialDragon(true);
                        }
                    }
                }

                // Same roaming guard as upload; the message is shown and the window stays open.
                if (SyroTec.Settings.settings.bDNSSpeakerisRoaming)
                {
                    SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resRoamingInUseDown"), "", false, false, false, "OK", "", "");
                    msgbx.ShowDialog();
                    return;
                }

                // Unlike upload there is no empty-directory branch here. With an empty setting the
                // local path is just the user name, and the sync still runs.
                string dnsSpeakerDirectoryPathD = SyroTec.Settings.settings.DNSSpeakerDirectory + SyroTec.Settings.settings.UserName;
                int retd = 0;

                    using (var wc = new WaitCursor())
                    {
                        // Same handle validation as upload; failure returns with no message shown.
                        if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10u))
                            return;
                        retd = JalmetixQRC.ExternFunctions.pqr_SyncDownFolder(
                            SyroTec.Settings.settings.Hhandle.GetHandle
                            , dnsSpeakerDirectoryPathD
                            , ""
                             , ROAMING_VOICEPROFILES_VIRTUALFOLDER
                             , SyroTec.Settings.settings.UserName);
                    }
                    // A non-positive result appends the raw code to the error text; for example -3
                    // shows the message followed by -3.
                    if (retd > 0)
                    {
                        SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resDragonProfileDownloaded"), "", false, false, false, "OK", "", "");
                        msgbx.ShowDialog();
                    }
                    else
                    {
                        SyroTec.Common.frmDialog msgbx = new SyroTec.Common.frmDialog(SyroTec.Common.Functions.GetString("resUploadDragonProfileErr") + retd.ToString(), "", false, false, false, "OK", "", "");
                    msgbx.ShowDialog();
                    }

                
                // Closes after either outcome message; only the roaming return, a failed handle
                // check or an exception keeps the window open.
                this.Close();    
            }

            catch (Exception ex)
            {
                // Reports the exception text in a standard message box and leaves the window open
                // for another try.
                MessageBox.Show("Error in downloading dragon profile:" + ex.Message, "Dragon Profile 169", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void btnexit_Click(object sender , RoutedEventArgs e) => this.Close();
        #endregion


    }
}
