/*
 * Copies the settings window's controls into shared settings holders: the PCLayoutINI.Report
 * singleton, the general, appearance and priors objects, Dictation, StatusDescription,
 * StudyGridFollowUp and the global SyroTec.Settings.settings. Each Save* helper handles one tab,
 * and the helpers that validate input show a frmDialog and return false so the caller can stop
 * before anything is written. btnSave_Click runs in a fixed order: it checks the status texts,
 * calls SaveTag, writes the INI file, saves third-party settings unless the account type is 3,
 * raises SettingsChange, uploads PCLayout.ini if the profile-upload toggle ended up changed, then
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric;
using static MelbeMex.AppClass.PCLayoutINI;
using SyroTec;
using System.Data.SqlClient;
using System.Windows.Forms;
using SyroTec.Common;
using Settings = SyroTec.Settings;

namespace MelbeMex
{
    /// <summary>
    /// Interaction logic for frmSettings.xaml
    /// </summary>


    public partial class frmSettings : System.Windows.Window
    {

        /// <summary>
        /// Copies the report tab into PCLayoutINI.Report.Instance and a few values into
        /// Settings.settings. Most reads use IsChecked.Value, which throws
        /// InvalidOperationException when a box is in the null (indeterminate) state.
        /// </summary>
        private void SaveReport()
        {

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

            // Set to true on every save; no control feeds this value.
            PCLayoutINI.Report.Instance.bAddAddendumn = true;

            PCLayoutINI.Report.Instance.bRefPhy = chkRefer.IsChecked.Value;
            PCLayoutINI.Report.Instance.bNotes = chkNotes.IsChecked.Value;
            PCLayoutINI.Report.Instance.sNotes = textNotes.Text;
            PCLayoutINI.Report.Instance.bStudyDesc = chkStdDesc.IsChecked.Value;
            PCLayoutINI.Report.Instance.sStudyDesc = textStudyDesc.Text;
            //Diagnosis Code
            PCLayoutINI.Report.Instance.bDiagCode = chkReportDiagCode.IsChecked.Value;
            // The order and user-profile sources are only read when diagnosis codes are on, so
            // turning codes off keeps the last stored source choice.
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

            // The three radio buttons map to "0", "1" and "2". Any state where neither of the
            // first two is checked, including none checked at all, stores "2".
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

            PCLayoutINI.Report.Instance.rptBKColor = xamColorReport.SelectedColor.Value;

            //Reading panel option diff between DNS & DM1
            PCLayoutINI.Report.Instance.bDNS = chkDNS.IsChecked.Value;
            // Needs the box both checked and enabled. A disabled but checked box still sets bDNS
            // on the line above, yet leaves bOneReadingPanel false.
            SyroTec.Settings.settings.bOneReadingPanel = chkDNS.IsChecked.Value && chkDNS.IsEnabled;
            PCLayoutINI.Report.Instance.bDM1 = chkDM1.IsChecked.Value;
            PCLayoutINI.Report.Instance.bCloseViewer = chkCloseViewer.IsChecked.Value;

            // Push-to-talk is only kept with the Philips microphone. Otherwise it is forced to
            // false, whatever rbToggleTalk shows.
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
                // One or two columns come from their own buttons. Every other state, including
                // none checked, falls to 3 in the else branch.
                SyroTec.Settings.settings.EmbeddedImagesColumns = 1;
            }
            else if (rbICol2.IsChecked.HasValue && rbICol2.IsChecked.Value)
            {
                SyroTec.Settings.settings.EmbeddedImagesColumns = 2;
            }
            else
                SyroTec.Settings.settings.EmbeddedImagesColumns = 3;


        }

        /// <summary>
        /// Copies the general and study worklist tabs into the GeneralSetting holder. The profile
        /// upload toggle is tracked against its value when the window opened.
        /// </summary>
        private void SaveGeneralSettings()
        {
            // Comparing to true maps an unchecked or null box to false, so these reads never
            // throw.
            general.PlaceUserNameRemark = chkuserremark.IsChecked == true;
            general.bAutoCloseViewer = chkTerminateViewers.IsChecked == true;
            general.bStudyConfidential = chkConfidential.IsChecked == true;
            general.bShareStudy = chkSharing.IsChecked == true;
            general.bPeerReview = chkPeerReview.IsChecked == true;
            general.PersonalStats = chkPersonalStats.IsChecked == true;
            // SelectedIndex is -1 when nothing is selected, and that is stored as "0". For
            // example, index 2 is stored as "2".
            general.SelectViewIndex = (comboView.SelectedIndex < 0) ? "0" : comboView.SelectedIndex.ToString();
            general.bBatchProcess = chkBatchProcess.IsChecked == true;
            general.bManageStudy = chkManageStudy.IsChecked == true;
            general.bClassicManageStudy = chlkClassicManageStudy.IsChecked == true;
            general.bAddFile_Study = chkAddFile.IsChecked == true;
            general.bClassicFiler = chkClassicFiler.IsChecked == true;
            general.bClassicApp = chkClassicApps.IsChecked == true;
            general.bClassicFiler_Order = chkOrderClassicFiler.IsChecked == true;
            general.bAddFile_Order = chkOrderAddFile.IsChecked == true;

            int number;
            // Text that does not parse leaves the previous StudyNumber untouched rather than
            // clearing it. The same holds for OrderMaxStudyNumber below.
            if (int.TryParse(textMaxStudy.maskedText.Text, out number))
                general.StudyNumber = number;
            if (int.TryParse(textOrderMaxStudy.Text, out number))
                general.OrderMaxStudyNumber = number;

            // The flag is flipped rather than set, so it records whether the stored value differs
            // from the opening one. On a first save, A to B makes it true. If SaveTag then fails
            // and the user reverts to A before saving again, the stored B differs once more, so it
            // flips back to false.
            if (chkAutoUpdProfile.IsEnabled && general.bAutoUploadProfile != (chkAutoUpdProfile.IsChecked == true))
            {
                general.bAutoUploadProfile = chkAutoUpdProfile.IsChecked == true;
                bProfileUpdateToggleChanged = !bProfileUpdateToggleChanged;
            }
        }

        /// <summary>
        /// Every study and order status needs a text, and no two statuses of a list may show the
        /// same text (the lists turn a text back into its status). Nothing loaded is nothing wrong.
        /// </summary>
        private bool VerifyStatusText()
        {
            // Both lists are checked in turn, and the first problem found stops the check.
            foreach (Dictionary<string, string> statusText in new Dictionary<string, string>[] { m_StatusText_Study, m_StatusText_Order })
            {
                // A list that was never filled is skipped, not treated as an error.
                if (statusText == null)
                    continue;
                // A fresh set for each list lets the study and order lists reuse the same text as
                // each other.
                HashSet<string> texts = new HashSet<string>();
                foreach (KeyValuePair<string, string> status in statusText)
                {
                    if (string.IsNullOrWhiteSpace(status.Value))
                    {
                        // The message names the status key whose text is blank or whitespace.
                        new frmDialog(Functions.GetString("resStatusTextEmpty") + status.Key).ShowDialog();
                        return false;
                    }
                    // HashSet.Add returns false on a repeat. The default comparer is ordinal and
                    // case-sensitive, so "Read" and "read" both pass.
                    if (!texts.Add(status.Value))
                    {
                        new frmDialog(Functions.GetString("resStatusTextUsed") + status.Value).ShowDialog();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the appearance tab into the Appearance and StatusDescription holders and the
        /// global display settings the lists read.
        /// </summary>
        private void SaveAppearance()
        {
            // With no appearance object nothing is saved here, including the status texts and the
            // global formats.
            if (appearance == null)
                return;
            // SelectedItem.ToString() throws NullReferenceException when no font size is selected.
            appearance.FontSize = ComboFontSize.SelectedItem.ToString();
            appearance.m_isMilitaryTime = chkMilitary.IsChecked == true;
            // The study texts are handed over as a whole dictionary. Order texts are written key
            // by key, so order statuses absent from m_StatusText_Order keep their old text.
            StatusDescription.Instance.SetObjects_Study = m_StatusText_Study;
            foreach (KeyValuePair<string, string> status in m_StatusText_Order)
                StatusDescription.Instance.statusText_Order[status.Key] = status.Value;

            Settings.settings.TimeFormatIndex = comboTimeFormat.SelectedIndex;
            Settings.settings.DateFormatIndex = comboDateFormat.SelectedIndex;
            Settings.settings.UnitFormatIndex = comboUnitFormat.SelectedIndex;
            Settings.settings.IsMilitary = appearance.m_isMilitaryTime;
            // The same scaling as PCLayoutINI.InitialGlobalVariables.
            switch (appearance.FontSize)
            {
                case "Small":
                    Settings.settings.Font_Size = 12 * 0.9;
                    break;
                case "Large":
                    Settings.settings.Font_Size = 12 * 1.1;
                    break;
                case "Very Large":
                    Settings.settings.Font_Size = 12 * 1.3;
                    break;
                default:
                    Settings.settings.Font_Size = 12;
                    break;
            }
            // Set on every save that reaches here, whether or not a value actually changed.
            AppearanceChanged = true;
        }

        /// <summary>
        /// False, with a message, when the number of relevant studies is not a whole number.
        /// </summary>
        private bool SavePriors()
        {
            // No priors object means there is nothing to validate or save, which counts as
            // success.
            if (priors == null)
                return true;
            int number;
            // Negative or non-numeric text is rejected. "abc" and "-1" fail, while "0" passes.
            if (!int.TryParse(textPriorNumber.Text, out number) || number < 0)
            {
                // Nothing from this tab has been stored yet, so the priors object keeps its old
                // values.
                new frmDialog(Functions.GetString("resSettingsRelevantTabError") + textPriorNumber.Text).ShowDialog();
                return false;
            }
            priors.PriorNumber = number.ToString();
            priors.isBodyPart = chkMatchBodyPart.IsChecked == true;
            priors.isMatchDesc = chkMatchDesc.IsChecked == true;
            priors.isExamCode = chkExamCode.IsChecked == true;
            priors.isDisplayPriorList = chkDisplayPriorList.IsChecked == true;
            priors.NotNewerStudy = chkNotNewer.IsChecked == true;
            priors.isMatchMod = chkMatchMod.IsChecked == true;
            // The comparison uses the old values, so it must run before they are overwritten
            // below. The flag is only ever raised here, never cleared.
            if (priors.isPrefetch != (chkprefetch.IsChecked == true) || priors.PrefetchStudyNum != textPrefetchNum.Text)
                PrefetchSettingChanged = true;
            priors.isPrefetch = chkprefetch.IsChecked == true;
            priors.PrefetchStudyNum = textPrefetchNum.Text;

            // number still holds the parsed relevant-study count; it is reused for the prefetch
            // parse after this line.
            Settings.settings.Priors = number;
            Settings.settings.bPrefetchStudy = priors.isPrefetch;
            // PrefetchStudyNum is stored as text even when it is not a number. In that case the
            // global PREFETCH_NUMBER keeps its previous value.
            if (int.TryParse(priors.PrefetchStudyNum, out number))
                Settings.settings.PREFETCH_NUMBER = number;
            return true;
        }

        /// <summary>
        /// Runs only when m_DICOMcollection has been set. The prior count is stored as typed,
        /// without parsing.
        /// </summary>
        private void SaveDicomRetrieve()
        {
            if (m_DICOMcollection == null)
                return;
            PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber = textDicomPriorNumber.Text;
        }

        private void SaveFollowup()
        {
            if (m_followup == null)
                return;
            // An empty list leaves the existing follow-up entries in place. A non-empty one
            // replaces them with a copy, so later edits to m_followup do not reach the grid.
            if (m_followup.Count > 0)
                StudyGridFollowUp.Instance.SetObjects = new Dictionary<int, string>(m_followup);
            // The highlight choice is saved even when the follow-up list is empty.
            StudyGridFollowUp.Instance.bHightlight = chkHighlightCritical.IsChecked == true;
        }

        /// <summary>
        /// False, with a message, when the port for the accession number is not a port number.
        /// </summary>
        private bool SaveDictation()
        {
            int port;
            // An empty port is allowed. Otherwise it must parse within 0 to 65535, so "8080"
            // passes while "70000" and "abc" fail.
            if (textAccessionPort.Text != "" && (!int.TryParse(textAccessionPort.Text, out port) || port < 0 || port > 65535))
            {
                new frmDialog(Functions.GetString("resSettingsReportTabError") + textAccessionPort.Text).ShowDialog();
                return false;
            }
            // These fields are written only after the port check passes, so a rejected port leaves
            // all dictation settings unchanged.
            Dictation.sDictStatus = comboDictStatus.Text;
            Dictation.sFinalDicStatus = comboFinalDictStatus.Text;
            Dictation.bForceDictationFollowUp = chkForceDictFollowUp.IsChecked == true;
            Dictation.bDisablePrelimDictOption = chkDisablePrelimDict.IsChecked == true;
            Dictation.bUpdateDictStatusInFollowUp = chkUpdateDictStatusFollowUp.IsChecked == true;
            Dictation.bDicWinApp = chkDicWinApp.IsChecked == true;
            Dictation.IPAddToSendAccessionNum = textAccessionIP.Text;
            // The port is stored as text, and the IP address above is stored unchecked.
            Dictation.PortToSendAccessionNum = textAccessionPort.Text;
            return true;
        }

        /// <summary>
        /// Opens the Dragon profile window without blocking, passing it the report's Dragon
        /// control.
        /// </summary>
        private void btnDragonProfile_Click(object sender, RoutedEventArgs e)
        {
            frmDragonProfile objdragon = new frmDragonProfile(ucDragonForReport);
            objdragon.Show();
        }

        /// <summary>
        /// The template editor runs modally. Any exception is shown and logged, and the settings
        /// window stays open.
        /// </summary>
        private void btnJalmetixDocTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TemplateEditor frmtemplateEdt = new TemplateEditor();
                frmtemplateEdt.ShowDialog();
            }
            catch (Exception ex)
            {
                // The message joins a localized prefix with the exception text.
                System.Windows.MessageBox.Show(SyroTec.Common.Functions.GetString("resSettingsTemplateError") + ex.Message);
                Logger.Instance.WriteException("Settings TEMPLATE EDITOR", ex);
            }
        }

        /// <summary>
        /// Opens the "Settings" help topic at the configured help URL.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            SyroTec.HelpViewer.HelpMediator.ShowHelp("Settings", Settings.settings.HelpURL);
        }

        /// <summary>
        /// If a status text is blank or repeated, a message is shown and nothing is saved or
        /// closed.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (VerifyStatusText())
            {
                // The wait cursor covers only the save steps. It is restored before the profile
                // upload and before the window closes.
                using (new WaitCursor())
                {
                    curPressTab = pressTab.Default;
                    // A failed check has shown its message: nothing is written and the window stays.
                    if (!SaveTag())
                        return;
                    SaveSettingsInINIFile();
                    // Save Third party related setings like PACS Connection & pacs Api Settings.
                    if(Settings.settings.Account_Type != 3)
                        SaveThirdParty();
                    // The event is raised only when it has subscribers.
                    if (SettingsChange != null) SettingsChange();
                }
                // The upload happens only after every save step has passed, and only when the
                // upload toggle ended up different from its opening value.
                if (bProfileUpdateToggleChanged)
                    AppClass.GetSetSettingfile.UploadLayoutFile("PCLayout.ini", "");
                Close();
            }
        }
    }
}
