using CryptStd;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric;
using MelbeMex.RestDAL;
using MelbeMex.AppClass.PCLayoutINI;
using static MelbeMex.AppClass.Bean.PCLayoutBean;
using SyroTec;
using System.Data.SqlClient;
using System.Windows.Forms;
using SyroTec.Common;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>


    public partial class frmSettings : System.Windows.Window
    {

        public enum pressTab { Default, Report, CheckList, Account };

        /// <summary>
        /// Copies the report-tab controls into the shared Report instance and settings object;
        /// nothing is written to disk here.
        /// </summary>
        private void SaveReport()
        {

            // Each IsChecked.Value in this method throws if a box is indeterminate, so these
            // controls must stay two-state.
            PCLayoutINI.Report.Instance.bPhilipSpeechMic = rbPhilips.IsChecked.Value;
            PCLayoutINI.Report.Instance.bPhyName = chkPhyName.IsChecked.Value;
            PCLayoutINI.Report.Instance.bPrefix = chkPrefix.IsChecked.Value;
            PCLayoutINI.Report.Instance.Prefix = textPrefix.Text;

            PCLayoutINI.Report.Instance.bDictateName = chkDictateName.IsChecked.Value;
            PCLayoutINI.Report.Instance.bTranscribName = chkTranscribeName.IsChecked.Value;

            PCLayoutINI.Report.Instance.PhysicianName = textPhyName.Text;
            PCLayoutINI.Report.Instance.bTimeStamp = chkTimeStamp.IsChecked.Value;
            PCLayoutINI.Report.Instance.bSimpleTimeStamp = chkSimpleTimeStamp.IsChecked.Value;
            PCLayoutINI.Report.Instance.NPI = chkNPI.IsChecked.Value;

            PCLayoutINI.Report.Instance.bCopyDx = chkCopyDx.IsChecked.Value;

            // Always set to true, whatever the form shows.
            PCLayoutINI.Report.Instance.bAddAddendumn = true;

            PCLayoutINI.Report.Instance.bRefPhy = chkRefer.IsChecked.Value;
            PCLayoutINI.Report.Instance.bNotes = chkNotes.IsChecked.Value;
            PCLayoutINI.Report.Instance.sNotes = textNotes.Text;
            PCLayoutINI.Report.Instance.bStudyDesc = chkStdDesc.IsChecked.Value;
            PCLayoutINI.Report.Instance.sStudyDesc = textStudyDesc.Text;
            //Diagnosis Code
            PCLayoutINI.Report.Instance.bDiagCode = chkReportDiagCode.IsChecked.Value;
            // When diagnosis codes are off, the order and user-profile choices keep their earlier
            // values rather than being cleared.
            if (PCLayoutINI.Report.Instance.bDiagCode)
            {
                PCLayoutINI.Report.Instance.bDiagCodeOrder = rbOrderDiagCode.IsChecked.Value;
                PCLayoutINI.Report.Instance.bDiagCodeUserProfile = rbUsrProfileDiagCode.IsChecked.Value;
            }


            PCLayoutINI.Report.Instance.bInstitute = chkInstName.IsChecked.Value;
            PCLayoutINI.Report.Instance.sInstitute = textInstitution.Text;
            PCLayoutINI.Report.Instance.bTXT = rdTXT.IsChecked.Value;
            PCLayoutINI.Report.Instance.btemplate = chkTemplate.IsChecked.Value;
            PCLayoutINI.Report.Instance.bStudyListOpen = chkworklist.IsChecked.Value;
            PCLayoutINI.Report.Instance.bSplitScreen = chkSplitScreen.IsChecked.Value;
            PCLayoutINI.Report.Instance.bSelfreport = chkSELF.IsChecked.Value;
            PCLayoutINI.Report.Instance.bDictation = chkDIC.IsChecked.Value;
            PCLayoutINI.Report.Instance.bSRI = chkSRI.IsChecked.Value;
            PCLayoutINI.Report.Instance.bExplicitSRIAddendumn = chkaddendumn.IsChecked.Value;
            PCLayoutINI.Report.Instance.bFollowup = chkReportFollowup.IsChecked.Value;
            PCLayoutINI.Report.Instance.bReason = chkReportReason.IsChecked.Value;
            PCLayoutINI.Report.Instance.bReportBank = chkReportBank.IsChecked.Value;
            PCLayoutINI.Report.Instance.bCloseReportPanel = chkReportPanelClose.IsChecked.Value;

            // Stored as "0" for none and "1" for report create; any other state, including no
            // radio checked, becomes "2".
            if (rbVRNone.IsChecked.GetValueOrDefault())
            {
                PCLayoutINI.Report.Instance.SaveVRstatus = "0";
            }
            else if (rbVRreportCreate.IsChecked.GetValueOrDefault())
            {
                PCLayoutINI.Report.Instance.SaveVRstatus = "1";
            }
            else
            {
                PCLayoutINI.Report.Instance.SaveVRstatus = "2";
            }

            PCLayoutINI.Report.Instance.bDeleteVR = chkDeleteVR.IsChecked.Value;

            // Throws if the picker has no colour selected.
            PCLayoutINI.Report.Instance.rptBKColor = xamColorReport.SelectedColor.Value;

            //Reading panel option diff between DNS & DM1
            PCLayoutINI.Report.Instance.bDNS = chkDNS.IsChecked.Value;
            // A checked but disabled DNS box gives false here, while bDNS above still stores the
            // raw check state.
            SyroTec.Settings.settings.bOneReadingPanel = chkDNS.IsChecked.Value && chkDNS.IsEnabled;
            PCLayoutINI.Report.Instance.bDM1 = chkDM1.IsChecked.Value;
            PCLayoutINI.Report.Instance.bCloseViewer = chkCloseViewer.IsChecked.Value;

            // Push-to-record is kept only when the Philips mic is chosen; any other mic stores
            // false. This relies on bPhilipSpeechMic being assigned above first.
            PCLayoutINI.Report.Instance.bPushRecord = PCLayoutINI.Report.Instance.bPhilipSpeechMic ? rbToggleTalk.IsChecked.Value : false;

            //PACS settings
            PCLayoutINI.Report.Instance.bShowImageViewer = chkShowImageViewer.IsChecked.Value;
            PCLayoutINI.Report.Instance.bMostRecentPrior = chkMostRecentPrior.IsChecked.Value;
            PCLayoutINI.Report.Instance.bWarnXYZUnread = chkWarnXYZUnread.IsChecked.Value;

            // Report Insights
            PCLayoutINI.Report.Instance.bReportInsightsReview = chkReportInsights.IsChecked.Value;
            PCLayoutINI.Report.Instance.reportInsighstKeyword = txtReportInsightsKeyword.Text;

            // Embedded Previuos Report Images Layout Option.
            if (rbICol1.IsChecked.HasValue && rbICol1.IsChecked.Value)
            {
                // Falls back to 3 columns when neither the 1- nor the 2-column option is checked.
                SyroTec.Settings.settings.EmbeddedImagesColumns = 1;
            }
            else if (rbICol2.IsChecked.HasValue && rbICol2.IsChecked.Value)
            {
                SyroTec.Settings.settings.EmbeddedImagesColumns = 2;
            }
            else
                SyroTec.Settings.settings.EmbeddedImagesColumns = 3;


        }

        private void btnDragonProfile_Click(object sender, RoutedEventArgs e)
        {
            // Opened modeless, so the settings window stays usable while the profile editor is
            // open.
            frmDragonProfile objdragon = new frmDragonProfile(ucDragonForReport);
            objdragon.Show();
        }

        private void btnJalmetixDocTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TemplateEditor frmtemplateEdt = new TemplateEditor();
                frmtemplateEdt.ShowDialog();
            }
            catch (Exception ex)
            {
                // Shows the localized prefix followed by the exception message, then logs the
                // failure.
                System.Windows.MessageBox.Show(Common.Functions.GetString("resSettingsTemplateError") + ex.Message);
                Logger.Instance.WriteException("Settings TEMPLATE EDITOR", ex);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // When verification fails, nothing is saved and the window stays open.
            if (VerifyStatusText())
            {
                using (new WaitCursor())
                {
                    curPressTab = pressTab.Default;
                    SaveTag();
                    SaveSettingsInINIFile();
                    // Save Third party related setings like PACS Connection & pacs Api Settings.
                    if(Settings.settings.Account_Type != 3)
                        SaveThirdParty();
                    // Listeners are notified only after the settings file has been written.
                    if (SettingsChange != null) SettingsChange();
                }
                // The layout file is uploaded only when the profile update toggle changed, after
                // the wait cursor is released.
                if (bProfileUpdateToggleChanged)
                    AppClass.GetSetSettingfile.UploadLayoutFile("PCLayout.ini", "");
                Close();
            }
        }
    }
}
