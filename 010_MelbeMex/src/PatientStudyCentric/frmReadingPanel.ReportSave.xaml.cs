/*
 * Opens, saves and finalizes a study's self-typed report in the reading panel, and wires up
 * dictation for it. btnReportGenerate_Click picks the newest client report for the current study
 * from m_CurrentStudyReport. It downloads that report and loads it into two rich text boxes: a
 * header and a body. A locally autosaved header/body pair takes precedence over the downloaded
 * file. A DOC report is instead handed to Word. Saving goes SaveNewReport or SaveAddendum →
 * SaveActualReport → SaveFile, which merges body into header and writes one file, then uploads and
 * updates study status. The toolbar helpers switch button state between unsigned and signed, and
 * shared fields such as m_CurrentReportExist, m_ReportSigned, m_FileType and m_Template carry
 * state between these steps.
 */
using Microsoft.Win32;
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Settings = SyroTec.Settings.settings;
using Common = SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        /// <summary>
        /// Starts self-reporting for the current study: it checks the handle, offers to abandon an
        /// unsaved report and resets the editor. It then finds the report to open and loads it, or
        /// starts a new one, and finally sets up speech input. Any exception is only logged, so a
        /// failure can leave the editor partly reset.
        /// </summary>
        private void btnReportGenerate_Click(object sender, RoutedEventArgs e)
        {
            SyroTec.Logger Log = SyroTec.Logger.Instance;
            try
            {
                // When the handle check fails, nothing is reset and the current editor content is
                // kept.
                if (JalmetixQRC.ValidatePqrHandle(Settings.Hhandle, null) == false)
                {
                    return;
                }

                setupReportControls();
                // Autosave paths are built from owner and UID, so each study has its own header
                // (~1) and body (~2) pair under the INI folder.
                AutoSavedRpt1 = Settings.INIPath + hc.Owner + "~" + hc.UID + "~1.RTF";
                AutoSavedRpt2 = Settings.INIPath + hc.Owner + "~" + hc.UID + "~2.RTF";

                // The prompt appears only while an earlier report is unsaved; answering anything
                // but Yes keeps that report untouched.
                if (!m_CurrentReportSaved)
                {
                    SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Common.Functions.GetString(315), "", false, false, true, "Yes", "No", "");
                    dlg.ShowDialog();
                    if (!dlg.IsOK)
                    {
                        return;
                    }
                }

                // Clearing text, undo history and Modified on both boxes makes the reload below
                // start from an empty, unmodified editor.
                rptType = rptSelectType.Self;
                setEditUCVisibility(true);
                uc.RichTextHeader.Modified = false;
                uc.RichTextHeader.Clear();
                uc.RichTextHeader.ClearUndo();
                uc.RichTextControl.Modified = false;
                uc.RichTextControl.Clear();
                uc.RichTextControl.ClearUndo();
                m_CurrentReportExist = false;
                uc.RichTextHeader.Enabled = true;
                uc.RichTextControl.Enabled = true;
                m_Amend = false;
                m_docName = "";

                ReportingUCBtnBeforeSign();
                ReportForDisplay newReport = null;
                int newReportSn = -1;   //don't put 0 as the first, because some report may have a serial number as 0
                int snMax = -1;
                int preFixLen = Settings.REPORT_CLIENT_PREFIX.Length;   //"222000".Length;
                int lastDotIndex = -1;
                // Picks the report with the highest serial number. The serial is the text between
                // the client prefix and the first dot, so a prefix followed by "07.RTF" yields 7.
                // With one report or none, newReport stays null and the name test in the next loop
                // is used instead.
                if (m_CurrentStudyReport.Count > 1)
                {
                    foreach (ReportForDisplay rpt in m_CurrentStudyReport)
                    {
                        if (rpt.FileType.Equals("TXT") || rpt.FileType.Equals("RTF"))
                        {
                            if (rpt.FileNameOnServer != null && rpt.FileNameOnServer.StartsWith(Settings.REPORT_CLIENT_PREFIX))
                            {    //222000
                                lastDotIndex = rpt.FileNameOnServer.IndexOf(".");
                                // A non-numeric serial makes TryParse fail, so that report is
                                // skipped rather than throwing.
                                if (lastDotIndex >= 0 && int.TryParse(rpt.FileNameOnServer.Substring(preFixLen, lastDotIndex - preFixLen), out snMax))
                                {
                                    if (snMax > newReportSn)
                                    {
                                        newReportSn = snMax;
                                        newReport = rpt;
                                    }
                                }
                            }
                        }
                    }
                }

                // Walks every report; the first TXT/RTF match ends the loop via break, while a DOC
                // match does not end it.
                foreach (ReportForDisplay rpt in m_CurrentStudyReport)
                {
                    if (rpt.FileType.Equals("TXT") || rpt.FileType.Equals("RTF"))
                    {
                        // m_ReportSigned is overwritten for each TXT/RTF report, so after the loop
                        // it reflects the last one examined.
                        if (rpt.FileDesc.ToUpper().Contains("[SIG]") || ReadingPanelFunctions.isReportSigned(rpt.sSignedBy, rpt.sSignedAccountID, rpt.sSignedTimeStamp))
                        {
                            m_ReportSigned = true;
                        }
                        else
                        {
                            m_ReportSigned = false;
                        }
                        //if file name length shorter than 4, the Substring will take error, must change condition
                        //only work on new report file which the file name is "222000~ + .RTF"
                        if ((newReport == null && rpt.FileNameOnServer.Length > 4 && rpt.FileNameOnServer.Substring(0, rpt.FileNameOnServer.Length - 4) == Settings.REPORT_CLIENT_PREFIX + "00") || 
                            ((newReport != null && rpt == newReport)))
                        {
                            // Creation date, time and author of the chosen report are stored for
                            // later use by other methods of the panel.
                            m_FileType = rpt.FileType;
                            m_docName = rpt.FileDesc;
                            iTransCreatedDate = rpt.iCreatedDate;
                            iTransCreatedTime = rpt.iCreatedTime;
                            sTransCreatedBy = rpt.szCreatedBy;
                            EnableSignAddendum(rpt.FileDesc, rpt.sSignedAccountID, rpt.sSignedTimeStamp);
                            int errCode = 0;
                            // Outside cache mode the download target argument is left empty; in
                            // cache mode the directory part of the local file name, including its
                            // trailing backslash, is passed.
                            if (Settings.bCacheMode == false)
                            {
                                errCode = MelbeMex.AppClass.Common.DownLoadFile(rpt.FileNameOnServer,
                                    hc.Owner, hc.UID, hc.iStudyDate, "", true, 1);
                            }
                            else
                            {
                                int Pos = rpt.FileName.LastIndexOf("\\");
                                string tmpLocalPath = rpt.FileName.Substring(0, Pos + 1);
                                errCode = MelbeMex.AppClass.Common.DownLoadFile(rpt.FileNameOnServer,
                                    hc.Owner, hc.UID, hc.iStudyDate, tmpLocalPath, true, 1);
                            }

                            // A negative code is treated as a failed download: the editor is
                            // disabled and nothing else is loaded.
                            if (errCode < 0)
                            {
                                DisableReportingUCBtn();
                                return;
                            }
                            bool templateLoaded = false;
                            // The template path applies only to an unsigned report; a signed
                            // template falls through to the ordinary load below with m_Template
                            // false.
                            if (rpt.sControlFileName.Equals("ReportTemplates") || ReadingPanelFunctions.isTemplateFromFileDesc(m_docName))
                            {
                                if (m_ReportSigned == false)
                                {
                                    m_Template = true;
                                    // Both autosave files must exist; if either is missing, the
                                    // report file itself is loaded.
                                    if (File.Exists(AutoSavedRpt1) && File.Exists(AutoSavedRpt2))
                                    {
                                        uc.RichTextHeader.LoadFile(AutoSavedRpt1);
                                        uc.RichTextControl.LoadFile(AutoSavedRpt2);
                                        m_CurrentReportExist = true;
                                        ReSizeHeaderRichTextBox();
                                    }
                                    else
                                    {
                                        m_CurrentReportExist = LoadFileInRichTextBox(rpt.FileName, m_Template, rpt.FileDesc);
                                    }
                                    // A report marked TEMPLATE_NOTUPDATE cannot be signed from
                                    // this panel.
                                    m_allowSign = !(rpt.sFuture == "TEMPLATE_NOTUPDATE");
                                    SelfReportDisplay = new DisplaySelfReportingClass();
                                    SelfReportDisplay.fileFullPath = rpt.FileName;
                                    SelfReportDisplay.fileDesc = rpt.FileDesc;
                                    SelfReportDisplay.fileType = rpt.FileType;
                                    templateLoaded = true;
                                }
                            }
                            if (!templateLoaded)
                            {
                                m_Template = false;
                                if (File.Exists(AutoSavedRpt1) && File.Exists(AutoSavedRpt2))
                                {
                                    uc.RichTextHeader.LoadFile(AutoSavedRpt1);
                                    uc.RichTextControl.LoadFile(AutoSavedRpt2);
                                    m_CurrentReportExist = true;
                                    ReSizeHeaderRichTextBox();
                                }
                                else
                                {
                                    m_CurrentReportExist = LoadFileInRichTextBox(rpt.FileName, m_Template, rpt.FileDesc);
                                }// one file is used for both creating and editing a report, not two
                            }
                            // LoadFileInRichTextBox reports whether a report was loaded; only then
                            // are the path fields set.
                            if (m_CurrentReportExist)
                            {
                                m_ReportFullPath = rpt.FileName;
                                // The relative file name is what follows the study's cache path,
                                // so rpt.FileName must start with CurStudy_PCachePath or Substring
                                // throws into the outer catch.
                                m_ReportFileName = rpt.FileName.Substring(CurStudy_PCachePath.Length);
                                m_reportName = rpt.FileNameOnServer;
                            }
                            break;
                        }
                        else if (ReadingPanelFunctions.isReportSigned(rpt.sSignedBy, rpt.sSignedAccountID, rpt.sSignedTimeStamp))
                        {
                            m_CurrentReportExist = false;
                        }
                    }
                    else if (rpt.StudyKey.Equals(hc.StudyKey) && rpt.FileType.Equals("DOC") && rpt.FileNameOnServer.Length > 4 &&
                        rpt.FileNameOnServer.Substring(0, rpt.FileNameOnServer.Length - 4) == Settings.REPORT_CLIENT_PREFIX + "00") //FileNameOnServer = 222000
                    {
                        uc.Visible = false;
                        bool readOnly = false;
                        bool bSign = false;
                        m_allowSign = !(rpt.sFuture == "TEMPLATE_NOTUPDATE");
                        m_ReportSigned = ReadingPanelFunctions.isReportSigned(rpt.sSignedBy, rpt.sSignedAccountID, rpt.sSignedTimeStamp);
                        string fileDesc = rpt.FileDesc.ToUpper();
                        // bSign allows signing for an addendum or an unsigned report; readOnly
                        // limits a signed one to add/amend. Both stay false when signing is not
                        // allowed.
                        if (m_allowSign)
                        {
                            if (fileDesc.Contains("[ADDENDUM]") || fileDesc.Contains("[ADD]") || m_ReportSigned == false)
                            {
                                bSign = true;
                            }
                        }

                        if (m_allowSign)
                        {
                            if (fileDesc.Contains("[SIG]") || m_ReportSigned)
                            {
                                readOnly = true;
                            }
                        }
                        string sFileName = Settings.REPORT_CLIENT_PREFIX + "00.DOC";
                        SelfReportDisplay = new DisplaySelfReportingClass();
                        SelfReportDisplay.fileFullPath = rpt.FileName;
                        SelfReportDisplay.reportFileName = sFileName;
                        SelfReportDisplay.fileDesc = rpt.FileDesc;
                        SelfReportDisplay.fileType = rpt.FileType;
                        SelfReportDisplay.bSign = bSign;
                        SelfReportDisplay.bAddAmendOnly = readOnly;
                        if (Settings.IsSupportWord)
                        {
                            OpenMicrosoftWordByCode(rpt.FileName);
                        }
                        else
                        {
                            SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Common.Functions.GetString("resNoMSWordErr"), "", false, false, false, "OK", "", "");
                            dlg.ShowDialog();
                        }
                        // The report counts as existing even when Word is unavailable and only the
                        // error message was shown, so no blank report is started.
                        m_CurrentReportExist = true;
                    }
                    else if (ReadingPanelFunctions.isReportSigned(rpt.sSignedBy, rpt.sSignedAccountID, rpt.sSignedTimeStamp))
                    {
                        m_CurrentReportExist = false;
                    }
                }
                // With no report found, a delivered study gets no new report. Otherwise the
                // autosaved pair is restored, or a fresh header is created.
                if (!m_CurrentReportExist)
                {
                    if (hc.realstatus.Equals("Rpt Delivered"))
                    {
                        SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Common.Functions.GetString("resReadingPanelNoNewRpt"), "", false, false, false, "OK", "", "");
                        dlg.ShowDialog();
                        return;
                    }
                    if (File.Exists(AutoSavedRpt1) && File.Exists(AutoSavedRpt2))
                    {
                        uc.RichTextHeader.LoadFile(AutoSavedRpt1);
                        uc.RichTextControl.LoadFile(AutoSavedRpt2);
                        ReSizeHeaderRichTextBox();
                    }
                    else
                    {
                        CreateTextFileHeader();
                    }
                }

                using (new WaitCursor())
                {
                    // Follow-up and diagnosis controls belong to templates, so they are hidden
                    // when either was displayed.
                    if (m_FollowupDisplay || m_DiagCodeDisplay)
                    {
                        DisplayTemplateRelatedControl(false);   //all desc relate only template
                    }
                    SetupDragonForRichTextBox();
                }
                // Loading content may raise change notifications; resetting HasChanged makes only
                // later user edits count as unsaved.
                uc.HasChanged = false;
            }
            catch (Exception ex)
            {
                Log.WriteException("Error in btnReportGenerate_Click", ex);
            }
        }
        /// <summary>
        /// The recognition handler is attached before the commands are added and before the
        /// controller is opened on the body control. That way every command spoken in the body
        /// reaches vuiController_CommandRecognized.
        /// </summary>
        private void VuiControllerOpen()
        {
            Settings.sciDMO.CommandRecognized = vuiController_CommandRecognized;

            Settings.sciDMO.AddCommand("Save", "Save Report", "Save Report");
            Settings.sciDMO.AddCommand("Sign", "Sign Report", "Save & Sign Report");
            Settings.sciDMO.AddCommand("SignNext", "Sign and Go to Next", "Sign Report & Go to Next");
            Settings.sciDMO.AddCommand("SignNext2", "Sign Report and Go to Next", "Sign Report & Go to Next");
            Settings.sciDMO.VuiControllerOpen(uc.RichTextControl);
        }

        /// <summary>
        /// Acts only in self-reporting mode, and each command runs only while its toolbar button is
        /// enabled, so voice follows the same rules as the mouse. SignNext and SignNext2 behave the
        /// same. They move to the next study only when SignReport returns true and the main window
        /// is a frmStudyCentric.
        /// </summary>
        private void vuiController_CommandRecognized(string id, string spokenPhrase, string content, Dictionary<string, string> placeholderValues)
        {
            if (rptType == rptSelectType.Self)
            {
                if (id == "Save" && uc.ToolStripButtonSave.Enabled)
                {
                    SaveReport();
                }
                else if (id == "Sign" && uc.ToolStripButtonSign.Enabled)
                {
                    SignReport();
                }
                else if (id == "SignNext" || id == "SignNext2")
                {
                    if (uc.ToolStripButtonSignAndNext.Enabled && SignReport())
                    {
                        if (Application.Current.MainWindow is frmStudyCentric)
                            (Application.Current.MainWindow as frmStudyCentric).GoToNext(hc.StudyKey);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses one speech setup. The DM session path returns early. If DNS is off or Dragon is
        /// missing, Dragon controls are switched off. Otherwise it branches between
        /// SpeechMike-driven Dragon and Dragon alone. Exceptions are logged and not rethrown.
        /// </summary>
        private void SetupDragonForRichTextBox()
        {
            try
            {
                if (m_reportsettings.bDM1 && Common.SciDMO.isDMSSessionOpen)
                {
                    Logger.Instance.WriteToLogInformation("SetupDragonForRichTextBox");

                    // The controller is opened through the window's Dispatcher so the UI objects
                    // are touched on the UI thread.
                    Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        VuiControllerOpen();

                        try
                        {
                            // Places the speech bar 480 pixels left of the primary screen's
                            // working-area right edge and 30 pixels below its top. If reading the
                            // primary screen throws, the first screen in AllScreens is used.
                            var screen = System.Windows.Forms.Screen.PrimaryScreen;
                            Common.SciDMO.SpeechBarSetInitialPosition(screen.WorkingArea.Right - 480, screen.WorkingArea.Top + 30);
                        }
                        catch
                        {
                            var screen = System.Windows.Forms.Screen.AllScreens.First();
                            Common.SciDMO.SpeechBarSetInitialPosition(screen.WorkingArea.Right - 480, screen.WorkingArea.Top + 30);
                        }
                    }));
                    return;
                }

                // Clearing m_DragonInstalled here also keeps later calls on this panel on this
                // disabled path until something sets it again.
                if (!m_reportsettings.bDNS || !m_DragonInstalled)
                {
                    Logger.Instance.WriteToLogInformation("SetupDragonForRichTextBox set uc.DragonInitial=false");
                    uc.DragonInitial = false;
                    uc.btnSaveVR.Visible = false;
                    m_DragonInstalled = false;
                    return;
                }
                Logger.Instance.WriteToLogInformation("GetWMAFilesForStudy");
                // The study's WMA files are fetched before the branches; only the SpeechMike
                // branch uses them.
                WMAClass wmaClass = GetWMAFilesForStudy();

                if (m_reportsettings.bDNS)
                {
                    if (m_reportsettings.bPhilipSpeechMic)
                    {
                        if (Settings.SpeechMikeInstanceID <= 0 ||
                            (Settings.SpeechMikeInstanceID > 0 && m_utSpeechMike.bSetInitial == false))
                        {
                            m_utSpeechMike.bSetInitial = true;
                        }
                        // Dragon starts on the SpeechMike path only with a positive instance ID;
                        // otherwise the save-dictation button is hidden.
                        if (Settings.SpeechMikeInstanceID > 0)
                        {
                            m_DragonInstalled = uc.InitialDragon(true);
                            // bReLogin is cleared before ChangeDragonUser, so the user switch
                            // happens once per relogin.
                            if (Settings.bInitialDragon && Settings.bReLogin)
                            {
                                Settings.bReLogin = false;
                                uc.ChangeDragonUser();
                            }
                            // The SpeechMike is tied to this study, and its dictation stage is
                            // reset to 0. After saving a WMA it calls SetPriorsAfterUpdateReport,
                            // and its file and report names are copied for SaveActualReport's
                            // AskSaveDictFile.
                            if (Settings.bInitialDragon)
                            {
                                uc.btnSaveVR.Visible = m_DragonInstalled;
                                m_utSpeechMike.ActiveSpeechMike();
                                m_utSpeechMike.hc = hc;
                                m_utSpeechMike.DictSaved_Stage = 0;
                                m_utSpeechMike.SetOthersAfterSaveWMA = SetPriorsAfterUpdateReport;
                                m_utSpeechMike.LoadWMA(wmaClass, true);
                                m_VRFilename = m_utSpeechMike.FileName;
                                m_VRReportname = m_utSpeechMike.ReportName;
                            }
                        }
                        else
                        {
                            uc.btnSaveVR.Visible = false;
                        }
                    }
                    else   //Dragon 15.4 installed
                    {
                        uc.btnSaveVR.Visible = false;
                        // A failure in InitialDragon shows a message and marks Dragon as not
                        // installed instead of reaching the outer catch.
                        try
                        {
                            m_DragonInstalled = uc.InitialDragon(true);
                        }
                        catch
                        {
                            SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog("Failed initializing Dragon Naturally Speaking DNSTools DLLs");
                            dlg.ShowDialog();
                            m_DragonInstalled = false;
                        }
                        if (Settings.bInitialDragon && Settings.bReLogin)
                        {
                            Settings.bReLogin = false;
                            uc.ChangeDragonUser();
                        }
                    }
                }   //bDNS
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Initializing DM", ex);
            }

        }

        /// <summary>
        /// Saves a first-time report to the path from GetReportPath(false). Return values:
        /// SaveActualReport's result (1 saved, 2 blocked by the mandatory check), 2 when the user
        /// discards and 3 when the user continues editing. A mail-slot request saves without
        /// asking.
        /// </summary>
        private int SaveNewReport()
        {
            Logger.Instance.WriteToLogInformation("SaveNewReport");
            int retVal = 0;
            string sFile = GetReportPath(false);
            if (m_FromMailSlot == false)
            {
                SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Common.Functions.GetString(312), "", false, true, true, Common.Functions.GetString("resUpload"), Common.Functions.GetString("resDiscard"), Common.Functions.GetString("resContinue"));
                dlg.ShowDialog();
                if (dlg.IsOK)
                {
                    // Upload runs the full save path, including status update.
                    retVal = SaveActualReport(sFile, m_reportName, false);
                }
                else
                {
                    // Discard and Continue both turn the mic off. Only Discard clears the body and
                    // marks the report saved.
                    uc.TurnOffMic(true);
                    if (!dlg.IsCancel)
                    {
                        m_CurrentReportSaved = true;
                        uc.RichTextControl.Clear();
                        uc.HasChanged = false;
                        retVal = 2;
                    }
                    else
                    {
                        retVal = 3;
                    }
                }
            }
            else
            {
                retVal = SaveActualReport(sFile, m_reportName, false);
            }
            // The generate button is made visible again after any outcome, so a new report can be
            // started.
            if (btnReportGenerate.Visibility == Visibility.Collapsed)
            {
                btnReportGenerate.Visibility = Visibility.Visible;
            }
            return retVal;
        }

        /// <summary>
        /// Shrinks a run of blank lines just before the first occurrence of eLine down to two
        /// newlines. It tries runs of 20 newlines down to 3, and the first length whose characters
        /// are all newlines wins. Example: five newlines end at index 100. Lengths 20 to 6 include
        /// text and fail, 5 matches, and 3 characters at 97 are removed, leaving two. A run of two
        /// or fewer, or eLine at index 2 or less, leaves the text unchanged. Errors are ignored.
        /// </summary>
        private void removeMoreLinesFromRichTextBox(string eLine)
        {
            Logger.Instance.WriteToLogInformation("removeMoreLinesFromRichTextBox");
            try
            {
                int retVal = uc.RichTextControl.Text.IndexOf(eLine);
                if (retVal > 2)
                {
                    int cntMax = 20, cnt=0;
                    while (cntMax > 2)
                    {
                        uc.RichTextControl.Select(retVal - cntMax, cntMax);
                        string sLines = uc.RichTextControl.SelectedText;
                        string lines = new string('\n', cntMax);
                        if (sLines.Equals(lines))
                        {
                            cnt = lines.Count();
                            break;
                        }
                        cntMax--;
                    }
                    if (cntMax > 2)
                    {
                        uc.RichTextControl.Select(retVal - (cnt - 2), cnt - 2);
                        uc.RichTextControl.SelectedText = string.Empty;
                    }
                }
            }
            catch {    }
        }

        /// <summary>
        /// Appends the dictated-by line when configured, writes the merged file and uploads it,
        /// updates status and remarks, and reloads the saved file. It returns 2 only when the
        /// mandatory follow-up/diagnosis check fails, and 1 otherwise, even when writing or
        /// uploading failed.
        /// </summary>
        private int SaveActualReport(string sFile, string reportName, bool isAddendumn)
        {
            Logger.Instance.WriteToLogInformation("SaveActualReport");
            if (FollowupDiagcode_Mandatory(false) == false)
            {
                return 2;
            }

            // The dictated-by line is added only when the setting is on and a dictation author and
            // a positive date exist. Trimming afterwards removes blank lines left above it.
            if (m_reportsettings.bDictateName && !string.IsNullOrEmpty(sDictCreatedBy) && iDictCreatedDate > 0)
            {
                uc.RichTextControl.AppendText("\n");
                AppendActionBy(strDictatedby, sDictCreatedBy, iDictCreatedDate, iDictCreatedTime);
                removeMoreLinesFromRichTextBox(strDictatedby + sDictCreatedBy);
            }

            // SaveFile merges body into header and clears the body; a failed write skips upload
            // and reload.
            if (SaveFile(sFile))
            {
                string docName = m_docName;
                // Addendum uploads always use the description "[ADD]Report", which
                // EnableSignAddendum recognizes as a signed addendum.
                if (iReportEnum == Settings.ReportEnum.Addendum)
                {
                    docName = "[ADD]Report";
                }
                try
                {
                    using (new WaitCursor())
                    {
                        if (UploadReportToServer(sFile, docName, reportName, false, DateTime.MinValue, hc.UID + ".22200"))
                        {
                            // A suspended report keeps its status and only has remarks updated;
                            // otherwise the status depends on whether a VR dictation is being
                            // saved.
                            if (m_bSuspendReport == false)
                            {
                                string strFollowUp = string.Empty, strDiagnosis = string.Empty;
                                if (m_FollowupDisplay && Followup.SelectedIndex >= 0)
                                {
                                    strFollowUp = Followup.SelectedItem.ToString().Trim();
                                }
                                if (m_DiagCodeDisplay)
                                {
                                    hc.Diagnosis = DiagCode.Text; // without this, the "Update Record" in the above method will not work
                                    strDiagnosis = DiagCode.Text.Trim();
                                }// when a VR report is saved, the status is updated below
                                // This branch applies only while saving VR for a report not yet
                                // saved. SaveVRstatus "0" leaves the status alone, and for an
                                // addendum the status is reset to 0 first unless the setting is
                                // "0".
                                if (m_bSaveVR && m_CurrentReportSaved == false)
                                {
                                    if (isAddendumn && m_reportsettings.SaveVRstatus != "0") { //Update Study Status to other than unread after appending vr to report
                                        StudyCentricEvents.UpdateStatusBySQL(hc, 0);
                                    }
                                    if (m_reportsettings.SaveVRstatus == "1")//Rpt Created
                                    {
                                        UpdateStatus(4, new StringBuilder(getRemarks()), strFollowUp, strDiagnosis);
                                        hc.realstatus = "Rpt Created";
                                    }
                                    else if (m_reportsettings.SaveVRstatus == "2")//Read
                                    {
                                        UpdateStatus(2, new StringBuilder(getRemarks()), strFollowUp, strDiagnosis);
                                        hc.realstatus = "Read";
                                    }
                                    if (m_reportsettings.SaveVRstatus == "1" || m_reportsettings.SaveVRstatus == "2")
                                    {
                                        hc.Status = StatusDescription.Instance.allStatusText_Study[hc.realstatus];
                                        currentStatus.SelectedItem = hc.Status;
                                        GridWithConstFilterEvent?.Invoke(hc);
                                    }
                                }
                                else if (m_allowSign)
                                {
                                    if (isAddendumn)
                                    {
                                        StudyCentricEvents.UpdateStatusBySQL(hc, 0);
                                    }
                                    UpdateStatus(4, new StringBuilder(getRemarks()), strFollowUp, strDiagnosis);//4
                                    hc.StatusID = 4;
                                    hc.realstatus = "Rpt Created";
                                    hc.Status = StatusDescription.Instance.allStatusText_Study[hc.realstatus];
                                    savedActionStatus = hc.StatusID;
                                    currentStatus.SelectedItem = hc.Status;
                                    GridWithConstFilterEvent?.Invoke(hc);
                                }
                            }
                            else
                            {
                                UpdateRemarksForSuspendRpt();
                            }
                            // Prior lists are refreshed only for non-VR saves that keep the report
                            // panel open.
                            if (m_bSaveVR == false && m_reportsettings.bCloseReportPanel == false)
                            {
                                SetPriorsAfterUpdateReport(sFile, m_reportName, m_FileType, "", "", "", "");
                            }

                            // Once uploaded, dictation and template buttons are hidden and the
                            // report is marked saved.
                            btnDictation.Visibility = Visibility.Collapsed;
                            btnTemplate.Visibility = Visibility.Collapsed;

                            m_CurrentReportSaved = true;
                        }
                    }//end using WaitCursor()
                }
                catch (InvalidHandleException)
                {
                    Window msg = (Window)new SyroTec.Common.frmDialog("Please save your report", "", false, false, false, "", "", "");
                    msg.Title = "Server Connection Lost";
                    msg.ShowDialog();
                }
                // SaveFile emptied the body control, so the saved file is loaded back to show the
                // report after the save.
                LoadFileInRichTextBox(sFile, m_Template, m_docName);
            }
            // VR dictation gets its save prompt whether or not the report file was written.
            if (m_bSaveVR)
            {
                m_utSpeechMike.AskSaveDictFile(m_VRFilename, m_VRReportname);
            }
            return 1;
        }
        /// <summary>
        /// Puts the user's name, cut to 64 characters and bracketed, at the start of the study
        /// remarks unless the remarks already begin with it. It then writes the remarks and the
        /// server's modified time to the Study row. Single quotes are doubled for the SQL text. The
        /// audit event is recorded only when remarks changed, and hc.Remarks is updated only when
        /// the SQL update succeeds.
        /// </summary>
        private void UpdateRemarksForSuspendRpt()
        {
            Logger.Instance.WriteToLogInformation("UpdateRemarksForSuspendRpt");
            string remarks = hc.Remarks;
            string sUserName = "[" + (Settings.UserNameForRemarks.Length > 64 ? Settings.UserNameForRemarks.Substring(0, 64) : Settings.UserNameForRemarks) + "]";
            if (remarks.IndexOf(sUserName) != 0)
            {
                remarks = sUserName + remarks;
            }
            string strError = string.Empty;
            if (Common.SQL.Update_Stmt("Study", "prdatabase", new string[] { "Remarks", "ModifiedDate" },
                    new string[] { Common.Functions.AddQuote(Common.Functions.ConvertUnicodeToANSI(remarks.Replace("'", "''"))),
                        Common.Functions.AddQuote(Common.Functions.GetServerTime(null).ToString("yyyy-MM-dd HH:mm:ss.fff"))},
                    new string[] { "StudyKey" }, new string[] { Common.Functions.AddQuote(hc.StudyKey) }, out strError))
            {
                if (!remarks.Equals(hc.Remarks))
                {
                    MelbeMex.AppClass.Common.AuditEvent(18, hc.UID, hc.iStudyDate.ToString(), remarks, hc.Owner);
                }
                hc.Remarks = remarks;
            }
        }

        #region handle Report
        /// <summary>
        /// save report in the richtextbox into a file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>true if success, false if not</returns>
        internal bool SaveFile(string filename)
        {
            // Header and body are written as one file: the caret goes to the end of the header and
            // the body's RTF is inserted there. Afterwards the header control holds the whole
            // report.
            Logger.Instance.WriteToLogInformation("SaveFile");
            try
            {
                using (new WaitCursor())
                {
                    uc.RichTextHeader.Select(uc.RichTextHeader.TextLength, 0);

                    uc.RichTextHeader.SelectedRtf = uc.RichTextControl.Rtf;
                    // VR saves add a "Dictated:" line with the current time and user's full name
                    // to the end of the file.
                    if (m_bSaveVR)
                    {
                        uc.RichTextHeader.AppendText("Dictated: " + Common.Functions.GetTimeStampBracketFormat(DateTime.Now) + " by " + Settings.Full_Name);
                    }
                    // Only m_FileType "RTF" saves rich text; any other type saves plain text,
                    // which drops formatting.
                    System.Windows.Forms.RichTextBoxStreamType type = System.Windows.Forms.RichTextBoxStreamType.PlainText;
                    if (m_FileType.Equals("RTF"))
                    {
                        type = System.Windows.Forms.RichTextBoxStreamType.RichText;
                    }
                    uc.RichTextHeader.SaveFile(filename, type);
                }
                // The body is cleared only after a successful write; on an exception it keeps its
                // text and false is returned.
                uc.RichTextControl.Text = "";
                uc.HasChanged = false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Save Report to folder failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Saves an addendum to an existing report file. Return codes: 2 when path or name is
        /// missing, SaveActualReport's result on Save &amp; Exit or from a mail slot, 2 on Exit and
        /// 3 on Cancel. m_Amend is cleared at the start whatever the outcome.
        /// </summary>
        private int SaveAddendum(string ReportFullPath, string reportName)
        {
            Logger.Instance.WriteToLogInformation("SaveAddendum");
            m_Amend = false;
            int retVal = 0;
            if (string.IsNullOrEmpty(ReportFullPath) || string.IsNullOrEmpty(reportName))
            {
                return 2;
            }
            if (m_FromMailSlot == false)
            {
                SyroTec.Common.frmDialog dlg = new SyroTec.Common.frmDialog(Common.Functions.GetString(312), "", false, true, true, "Save & Exit", "Exit", "Cancel");
                dlg.ShowDialog();

                 if (dlg.IsOK)
                {
                    retVal = SaveActualReport(ReportFullPath, reportName, true);
                }
                else
                {
                    uc.TurnOffMic(true);
                    if (!dlg.IsCancel)
                    {
                        m_CurrentReportSaved = true;
                        uc.RichTextControl.Clear();
                        uc.HasChanged = false;
                        // Exit discards the addendum text. A non-template report gets back its
                        // text from m_RichtextControlOriText with the caret at its end. A template
                        // is reloaded from its file, as plain text only for TXT.
                        if (!m_Template)
                        {
                            uc.RichTextControl.AppendText(m_RichtextControlOriText);
                            uc.RichTextControl.Focus();
                            uc.RichTextControl.SelectionStart = uc.RichTextControl.Text.Length;
                            uc.RichTextControl.SelectionLength = 0;
                            uc.RichTextControl.ScrollToCaret();
                        }
                        else
                        {
                            System.Windows.Forms.RichTextBoxStreamType type = System.Windows.Forms.RichTextBoxStreamType.RichText;
                            if (m_FileType.Equals("TXT"))
                            {
                                type = System.Windows.Forms.RichTextBoxStreamType.PlainText;
                            }
                            uc.RichTextControl.LoadFile(SelfReportDisplay.fileFullPath, type);
                        }
                        retVal = 2;
                    }
                    else
                    {
                        retVal = 3;
                    }
                }
            }
            else
            {
                retVal = SaveActualReport(ReportFullPath, reportName, true);
            }
            return retVal;
        }

        /// <summary>
        /// Writes a "way + by" line, such as a dictated-by stamp, replacing any earlier identical
        /// line. The search starts at the last "ADDENDUM:", so lines in earlier report sections are
        /// left alone.
        /// </summary>
        private void AppendActionBy(string way, string sBy, int idate, int iTime)
        {
            Logger.Instance.WriteToLogInformation("AppendActionBy");
            int dot;
            int startsearchwithaddendum = uc.RichTextControl.Text.LastIndexOf("ADDENDUM:");
            string TXT1 = uc.RichTextControl.Text;
            if (startsearchwithaddendum > 0)
            {
                TXT1 = TXT1.Substring(startsearchwithaddendum);
            }
            else
            {
                startsearchwithaddendum = 0;
            }
            string strAct = way + sBy;
            dot = TXT1.IndexOf(strAct);
            // An existing line is removed from its start through its newline, plus one blank line
            // before it when two newlines precede it. A match at index 0 or 1 is not removed.
            if (dot > 1)
            {
                dot = dot + startsearchwithaddendum;
                int iStartPost = dot;
                uc.RichTextControl.Select(dot - 2, 2);
                if (uc.RichTextControl.SelectedText.Equals("\n\n"))
                {
                    iStartPost--;
                }
                int iEndPost = uc.RichTextControl.Text.IndexOf("\n", dot);
                if (iEndPost > iStartPost)
                {
                    uc.RichTextControl.Select(iStartPost, iEndPost - iStartPost + 1);
                    uc.RichTextControl.SelectedText = string.Empty;
                }
            }

            // idate is read as yyyyMMdd, so it must have at least 8 digits or Substring throws.
            // iTime is padded to six digits as HHmmss, so 93005 becomes "093005", which is
            // 09:30:05.
            string dt = idate.ToString();
            int year = Convert.ToInt32(dt.Substring(0, 4));
            int month = Convert.ToInt32(dt.Substring(4, 2));
            int day = Convert.ToInt32(dt.Substring(6, 2));
            DateTime Date = new DateTime(year, month, day);
            DateTime HrMin = System.DateTime.ParseExact(iTime.ToString("000000"), "HHmmss", CultureInfo.InvariantCulture);
            TimeSpan Time = HrMin - HrMin.Date;
            DateTime DateTime = Date + Time;
            // The combined value has unspecified kind, so ToLocalTime treats it as UTC and shifts
            // it to the machine's local zone.
            DateTime Local = DateTime.ToLocalTime();
            // bTimeStamp adds local time plus a zone abbreviation derived from the date,
            // bSimpleTimeStamp adds local time only, and neither adds nothing.
            if (m_reportsettings.bTimeStamp)
            {
                string timediff = (Local - DateTime).ToString().Replace(":", "").Substring(0, 5);
                strAct = strAct + "    " + Local.ToString("yyyy-MM-dd HH:mm:ss") + " " + Common.Functions.MakeTZAbbrev(Date);
            }
            else if (m_reportsettings.bSimpleTimeStamp)
            {
                strAct = strAct + "    " + Local.ToString("yyyy-MM-dd HH:mm:ss");
            }
            // The line is inserted at the current selection in Calibri at the configured report
            // font size, on a new line.
            uc.RichTextControl.SelectionFont = new Font("Calibri", PCLayoutINI.Report.Instance.fontsize);
            uc.RichTextControl.SelectedText = "\n" + strAct;
        }
        /// <summary>
        /// Treats a report as signed when its description carries "[SIG]", or when it is exactly
        /// "[ADD]Report" with both signer ID and timestamp set. Signed reports get the after-sign
        /// toolbar, others the before-sign toolbar.
        /// </summary>
        private void EnableSignAddendum(string FileDesc, string SignedAccountID, string SignedTimeStamp)
        {
            Logger.Instance.WriteToLogInformation("EnableSignAddendum");
            if (FileDesc.ToUpper().Contains("[SIG]") ||
                (!string.IsNullOrEmpty(SignedAccountID) && !string.IsNullOrEmpty(SignedTimeStamp) && FileDesc.Equals("[ADD]Report")))
            {
                ReportingUCBtnAfterSign();
            }
            else
            {
                ReportingUCBtnBeforeSign();
            }
        }
        /// <summary>
        /// Unsigned state: editing, saving, signing, batch and suspend are enabled and Add is
        /// disabled. Sign and Sign-and-Next always share the same enabled state. Analyze is hidden
        /// when the QRC DLL lacks pqr_ReportInsights.
        /// </summary>
        private void ReportingUCBtnBeforeSign()
        {
            Logger.Instance.WriteToLogInformation("ReportingUCBtnBeforeSign");
            uc.ToolStripButtonAdd.Enabled = false;
            uc.ToolStripButtonSign.Enabled = true;
            uc.ToolStripButtonSignAndNext.Enabled = uc.ToolStripButtonSign.Enabled;
            uc.ToolStripButtonBatch.Enabled = true;
            uc.ToolStripButtonSave.Enabled = true;
            uc.btnSuspendReport.Enabled = true;
            uc.RichTextControl.Visible = true;
            if (!Common.Functions.QRC_DLL_Has_Method("pqr_ReportInsights"))
                uc.ToolStripButtonAnalyze.Visible = false;
        }
        /// <summary>
        /// Signed state: only Add stays enabled, and the body is hidden so the signed text cannot
        /// be edited.
        /// </summary>
        private void ReportingUCBtnAfterSign()
        {
            Logger.Instance.WriteToLogInformation("ReportingUCBtnAfterSign");
            uc.ToolStripButtonAdd.Enabled = true;
            uc.ToolStripButtonSign.Enabled = false;
            uc.ToolStripButtonSignAndNext.Enabled = uc.ToolStripButtonSign.Enabled;
            uc.btnSuspendReport.Enabled = false;
            uc.ToolStripButtonBatch.Enabled = false;
            uc.ToolStripButtonSave.Enabled = false;
            uc.RichTextControl.Visible = false;
        }
        /// <summary>
        /// Used after a failed download: both text boxes are hidden and every report action is
        /// disabled until the report is set up again.
        /// </summary>
        private void DisableReportingUCBtn()
        {
            Logger.Instance.WriteToLogInformation("DisableReportingUCBtn");
            uc.RichTextHeader.Visible = false;
            uc.RichTextControl.Visible = false;
            uc.ToolStripButtonAdd.Enabled = false;
            uc.ToolStripButtonAnalyze.Enabled = false;
            uc.ToolStripButtonSign.Enabled = false;
            uc.ToolStripButtonSignAndNext.Enabled = false;
            uc.ToolStripButtonBatch.Enabled = false;
            uc.ToolStripButtonSave.Enabled = false;
            uc.btnSuspendReport.Enabled = false;
        }
        /// <summary>
        /// Puts the caret at the end of the header and scrolls there, so the newest header text is
        /// in view.
        /// </summary>
        private void ScrollDownRichTextHeader()
        {
            uc.RichTextHeader.Focus();
            uc.RichTextHeader.SelectionStart = uc.RichTextHeader.Text.Length;
            uc.RichTextHeader.SelectionLength = 0;
            uc.RichTextHeader.ScrollToCaret();
        }
        #endregion Handle Report
    }
}
