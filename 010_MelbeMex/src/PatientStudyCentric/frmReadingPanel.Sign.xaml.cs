using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using MelbeMex.User_Control;
using MelbeMex.AppClass;
using SyroTec.Common;
using SyroTec.Utils;
using SyroTec.Settings;
using DataTable = System.Data.DataTable;
using Settings = SyroTec.Settings.settings;
using System.Windows.Threading;
using System.Diagnostics;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : System.Windows.Window, ILockableInterface
    {        
        #region "Private Methods"
       
        /// <summary>
        /// Updates the study status, remarks, follow-up and diagnosis codes.
        /// </summary>
        /// <param name="remarks"></param>
        private bool UpdateStatus(UInt32 StatusID, System.Text.StringBuilder remarks, string followup, string DigCode)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("UpdateStatus");

            int iError = 0;
            // The wait cursor covers only building the struct and the server call; it is released
            // before any error dialog below is shown.
            using (new SyroTec.WaitCursor())
            {
                JalmetixQRC.Structs.StudyStruct STDQStudyStruct = new JalmetixQRC.Structs.StudyStruct();
                // Values longer than the limit are clipped to their leading characters, e.g. a
                // 40-character owner keeps its first 16; order and accession numbers are passed
                // unclipped.
                STDQStudyStruct.szOwner = hc.Owner.Length > 16 ? hc.Owner.Substring(0, 16) : hc.Owner;
                STDQStudyStruct.szInstanceUID = hc.UID.Length > 128 ? hc.UID.Substring(0, 128) : hc.UID;
                STDQStudyStruct.iStudyDate = hc.iStudyDate;
                STDQStudyStruct.iStudyTime = hc.iStudyTime;
                // Modified date and time are UTC, packed as integers by formatting then parsing:
                // the date is an eight-digit year-month-day number and the time a six-digit
                // hour-minute-second number with leading zeros dropped (e.g. 09:05:07 becomes
                // 90507).
                STDQStudyStruct.iModifiedDate = Convert.ToInt32(DateTime.UtcNow.ToString("yyyyMMdd"));
                STDQStudyStruct.iModifiedTime = Convert.ToInt32(DateTime.UtcNow.ToString("HHmmss"));
                STDQStudyStruct.szFilesPath = hc.filepath.Length > 256 ? hc.filepath.Substring(0, 256) : hc.filepath;
                STDQStudyStruct.szPatientID = hc.MRN.Length > 32 ? hc.MRN.Substring(0, 32) : hc.MRN;
                STDQStudyStruct.szLinkedOrders = hc.order;
                STDQStudyStruct.szAccessionNumber = hc.Accession;
                STDQStudyStruct.dwActionStatus = StatusID;
                // dwSize carries the marshaled byte size of the struct, computed from its layout
                // rather than fixed.
                STDQStudyStruct.dwSize = System.Convert.ToUInt32(Marshal.SizeOf(typeof(JalmetixQRC.Structs.StudyStruct)));

                // The reader ID is stamped only for status 8, the status SignReport sets as report
                // signed, and only for users with reading rights; other updates leave the field at
                // its default.
                if (StatusID == 8 && AppClass.Common.isReadingRights())
                {
                    STDQStudyStruct.szReaderID = Settings.UserName;
                }

                string rem = remarks.ToString();
                // A user-name prefix is added only when the setting is on and the update changes
                // the study's status; otherwise remarks go as typed, with an empty value turned
                // into a single space.
                if (PCLayoutINI.GeneralSetting.Instance.PlaceUserNameRemark && hc.StatusID != StatusID)
                {
                    // The remark name is clipped to 64 characters and wrapped in brackets, e.g.
                    // user abc gives [abc].
                    string userPrefix = "[" + (Settings.UserNameForRemarks.Length > 64 ? Settings.UserNameForRemarks.Substring(0, 64) : Settings.UserNameForRemarks) + "]";

                    // IndexOf not being 0 means the remark does not already start with the prefix,
                    // so it is never added twice; e.g. "[abc]Follow up" is kept as is, while
                    // "Follow up" becomes "[abc]Follow up".
                    if (rem.IndexOf(userPrefix) != 0)
                    {
                        // For empty remarks the prefix alone is stored only when the study's
                        // current remarks are also empty; otherwise a single space is stored.
                        if (string.IsNullOrEmpty(rem))
                        {
                            if (rem.Equals(hc.Remarks))
                                STDQStudyStruct.szRemarks = userPrefix;
                            else
                                STDQStudyStruct.szRemarks = " ";
                        }
                        else
                        {
                            STDQStudyStruct.szRemarks = userPrefix + rem;
                        }
                    }
                    else
                    {
                        STDQStudyStruct.szRemarks = rem;
                    }
                }
                else
                {
                    STDQStudyStruct.szRemarks = string.IsNullOrEmpty(rem) ? " " : rem;
                }

                // The caller's StringBuilder doubles as an output: it is refilled with the remark
                // actually sent, and hc.Remarks is updated to match, so the panel shows the
                // prefixed text.
                remarks.Clear();
                remarks.Append(STDQStudyStruct.szRemarks);
                this.hc.Remarks = STDQStudyStruct.szRemarks;

                // A follow-up code is sent only when the follow-up control is displayed and the
                // value is one of the allowed entries; otherwise szArchiveInfo is left unset. A
                // single space, which SignReport passes for no selection, counts as non-empty and
                // so also depends on the list.
                ObservableCollection<string> followUpsSelection = new FollowUp();
                if (!string.IsNullOrEmpty(followup) && m_FollowupDisplay && followUpsSelection.Contains(followup))
                {
                    STDQStudyStruct.szArchiveInfo = Functions.ConvertUnicodeToANSI(followup);
                }

                ObservableCollection<string> DiagCodesSelection = new ReportDiagCode();
                // Diagnosis codes arrive joined by '|'; every part must be in the allowed list or
                // none is sent, e.g. "A|B" is dropped if only A is listed.
                if (!string.IsNullOrEmpty(DigCode) && m_DiagCodeDisplay)
                {
                    bool containsDiag = true;
                    foreach(string d in DigCode.Split(new char[] { '|' }))
                    {
                        if (!DiagCodesSelection.Contains(d))
                        {
                            containsDiag = false;
                            break;
                        }    
                    }


                    if (containsDiag)
                    {
                        // Both follow-up and diagnosis text are converted to ANSI before being
                        // placed in the struct.
                        STDQStudyStruct.Diagnosis= Functions.ConvertUnicodeToANSI(DigCode);
                    }
                }

                // A negative return is treated as failure below; the second argument is passed as
                // given.
                iError = StudyCentricEvents.UpdateStudyStatus(STDQStudyStruct, 32);
            }

            // On failure the user sees a localized error, the code is logged and false is
            // returned; hc.Remarks has already been changed at this point.
            if (iError < 0)
            {                
                frmDialog errFrm = new frmDialog(Functions.GetString("resUpdateStatusErr"), "", false, false, false, "OK", "", "");
                errFrm.ShowDialog();
                SyroTec.Logger.Instance.WriteToLogInformation("Update Study Status Failed from Reading Panel. Error Code " + iError.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves current report
        /// </summary>
        private void SaveReport()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("SaveReport");
            try
            {
                // Returns without saving when the server handle fails validation, leaving all
                // flags unchanged.
                if (!JalmetixQRC.ValidatePqrHandle(Settings.Hhandle))
                    return;

                // The saved flag is cleared first, so the following branch is entered on every
                // call regardless of uc.HasChanged.
                m_CurrentReportSaved = false;

                if (!m_CurrentReportSaved || uc.HasChanged)
                {
                    // The first save creates a new report; once m_CurrentReportExist is set at the
                    // end, later saves go through SaveAddendum on the existing path and name. The
                    // result is kept in saveReportDigRet for the close test below.
                    if (!m_CurrentReportExist)
                    {
                        saveReportDigRet = SaveNewReport();
                    }
                    else
                    {
                        saveReportDigRet = SaveAddendum(m_ReportFullPath, m_reportName);
                    }

                    // Header and editor are resized only when reporting is not suspended; the
                    // editor is given the control height left after the header, less 20.
                    if (!m_bSuspendReport)
                    {
                        ReSizeHeaderRichTextBox();
                        AdjustRichTextControlPosition(this.uc.Height - this.uc.RichTextHeader.Height - 20);
                    }

                    this.uc.HasChanged = false;

                    // The panel closes after a save only when a report already existed, the save
                    // result is not 3, the close-panel setting is on and no batch signing is
                    // running.
                    if (m_CurrentReportExist && saveReportDigRet != 3 && m_reportsettings.bCloseReportPanel)
                    {
                        if(!m_BatchSign)
                            this.Close();
                    }
                }

                // Set after a completed pass so the next call takes the addendum path; an
                // exception skips them and leaves the previous values.
                m_CurrentReportSaved = true;
                m_CurrentReportExist = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in a message box; they are not rethrown to the
                // caller.
                SyroTec.Logger.Instance.WriteException("Reading Panel Error 4880", ex);
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Reading Panel Error 4880",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Switches the panel to dictation for an amendment: hides the editor host and
        /// report-building buttons, shows the report type grid and sets up the speech device before
        /// dictation starts.
        /// </summary>
        private void DictateRptAmend()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("DictateRptAmend");

            windowsFormsHost1.Visibility = Visibility.Hidden;
            reportTypeGrid.Visibility = Visibility.Visible;
            btnReportGenerate.Visibility = Visibility.Hidden;
            btnSRI.Visibility = Visibility.Hidden;
            btnTemplate.Visibility = Visibility.Hidden;

            if (Settings.SpeechMikeInstanceID <= 0)
            {
                m_utSpeechMike.bSetInitial = true;
            }
            // Without the speech-mic setting, m_DragonInstalled is cleared before dictation
            // starts.
            if(!m_reportsettings.bPhilipSpeechMic)
            {
                m_DragonInstalled = false;
            }
            if (m_reportsettings.bPhilipSpeechMic && Settings.SpeechMikeInstanceID <= 0 && m_utSpeechMike.bSetInitial == false)
            {
                lbldic1.Visibility = Visibility.Visible;
                lbldic2.Visibility = Visibility.Visible;
                lbldic3.Visibility = Visibility.Visible;
                lbldic4.Visibility = Visibility.Visible;
                DicGrid.Visibility = Visibility.Visible;
                btnDictation.Visibility = Visibility.Hidden;
                m_DragonInstalled = false;
            }
            else
            {
                resetSpeechMike();

                // The click handler is called directly with null sender and arguments, so it must
                // not rely on them.
                btnDictation_Click(null, null);
            }
        }

        /// <summary>
        /// Called after an addendum is added; rebuilds the section lookup first so the preview
        /// rebinds to current sections, and does nothing when no preview window is open.
        /// </summary>
        internal void AddendumAdded()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("AddendumAdded");

            if (this.preview != null)
            {
                AssembleRptSecLookup();
                preview?.ResetReportBindings(rptsecLookup);
            }
        }

        /// <summary>
        /// Adds Addendum to the RichTextBox
        /// </summary>
        private void AddAddendumn()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("AddAddendumn");

            // An empty path means no saved report exists to amend, so nothing changes.
            if (m_ReportFullPath == "") return;

            // These flags put the panel into addendum mode: the report counts as unsaved, and
            // iReportEnum = Add makes SignReport sign as an addendum.
            m_Amend = true;
            m_CurrentReportSaved = false;
            iReportEnum = Settings.ReportEnum.Add;

            string addendumn = "\nADDENDUM:\n";
            // The diagnosis code line is included only when both the diagnosis code and
            // user-profile settings are on; the combined text is kept in m_DiagCodeOld.
            if (m_reportsettings.bDiagCode && (m_reportsettings.bDiagCodeUserProfile))
            {
                m_DiagCodeOld = sDiagCode + getDiagCode();
                addendumn = addendumn + m_DiagCodeOld + "\n";
            }
            this.uc.RichTextHeader.AppendText(addendumn);
            this.ScrollDownRichTextHeader();
            this.uc.RichTextControl.Visible = true;

            // With a speech session open, the voice controller is closed and reopened after the
            // header text changes.
            if (SyroTec.Common.SciDMO.isDMSSessionOpen == true)
            {
                Settings.sciDMO.VuiControllerClose();
                VuiControllerOpen();
            }

            // The header is capped at half the total report height and the editor placed at that
            // half, e.g. a total of 800 caps the header at 400 and positions the editor at 400.
            if (this.uc.RichTextHeader.Height > (this.m_totalReportHeight / 2))
            {
                this.uc.RichTextHeader.MaximumSize = new System.Drawing.Size((int)this.ActualWidth, (this.m_totalReportHeight / 2));
            }

            this.AdjustRichTextControlPosition(this.m_totalReportHeight / 2);

            ReportingUCBtnBeforeSign();
        }
        
        /// <summary>
        /// Checks if WAV file exists ( dictation file or dragon)
        /// </summary>
        private bool CheckIfWAVExists()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("CheckIfWAVExists");

            // The study date is passed as an eight-digit year-month-day integer; the result is
            // true only when the server reports an audio object for the study.
            if (StudySeriesManagementOp.HasWAVObject(hc.Owner, hc.UID, Convert.ToInt32(hc.StudyDateTime.ToString("yyyyMMdd"))) == true)
                return true;

            return false;
        }

        /// <summary>
        /// Handles logic when "Sign" button in Report Panel is clicked.
        /// </summary>
        private bool SignReport()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("SignReport");

            try
            {
                // An invalid server handle ends signing before any text or state changes.
                if (!JalmetixQRC.ValidatePqrHandle(Settings.Hhandle))
                    return false;

                // Process Report Insights is Configured For Report Review.
                if (PCLayoutINI.Report.Instance.bReportInsightsReview)
                {
                    // When insights review is on, the current text is saved to the reading path
                    // and analyzed; only a -1 result cancels signing, and a failed save skips the
                    // analysis without stopping the sign.
                    string readingPath = GetReportPath(bArchive: false);
                    if (SaveFile(readingPath))
                    {
                        int result = AnalyzeReport(hc, PCLayoutINI.Report.Instance.reportInsighstKeyword);
                        if (result == -1)
                        {
                            return false;
                        }
                    }
                }

                // Spell check is turned off before signing the report
                if(preview != null)
                    if(preview._isSpellCheck)
                    {
                        // Spell checking in the preview is turned off before the signature text is
                        // added.
                        preview.TurnOffSpellCheck();
                    }

                this.uc.RichTextControl.Focus();                
                // Mandatory follow-up and diagnosis checks run with fromSign true, so both apply;
                // choosing OK in their prompt cancels signing.
                if (!FollowupDiagcode_Mandatory(true))
                {
                    return false;
                }

                JalmetixSplashScreen splash = new JalmetixSplashScreen(null);               

                // When the warn-unread setting is on and the study has no audio object, the user
                // is prompted through ContinueWithUnread.
                if (m_reportsettings.bWarnXYZUnread && CheckIfWAVExists() == false)
                {
                    ReadingPanelFunctions.ContinueWithUnread(hc.UID, hc.MRN, hc.DESC, hc.StudyDate, hc.Accession);                    
                }

                // m_Amend is cleared here, so the dictated-by test below reduces to whether no
                // report existed before.
                m_Amend = false;
                m_CurrentReportSaved = false;

                this.uc.RichTextControl.Visible = true;
                this.ScrollDownRichTextHeader();

                // An addendum in progress or a report already signed in this panel gives SigAdd,
                // otherwise Sig; this picks the [ADD] or [SIG] description and whether status 0 is
                // sent before status 8.
                if (iReportEnum == Settings.ReportEnum.Add || m_ReportSigned)
                {
                    iReportEnum = Settings.ReportEnum.SigAdd;
                }
                else
                {
                    iReportEnum = Settings.ReportEnum.Sig;
                }

                // Only the first occurrence of the unverified status text in the header is
                // replaced, and only if selecting it returns text.
                string draftStatus = "Status: Unverified";
                int index = uc.RichTextHeader.Find(draftStatus);
                if (index != -1)
                {
                    uc.RichTextHeader.Select(index, draftStatus.Length);
                    if(!uc.RichTextHeader.SelectedText.Equals(""))
                        uc.RichTextHeader.SelectedText = "Status: Verified";
                }

                this.uc.RichTextControl.AppendText("\n");

                if (!m_CurrentReportExist || m_Amend)
                {
                    // The dictated-by line needs the setting plus a recorded dictating user and a
                    // positive creation date.
                    if (m_reportsettings.bDictateName && !string.IsNullOrEmpty(sDictCreatedBy) && iDictCreatedDate > 0)
                    {
                        AppendActionBy(strDictatedby, sDictCreatedBy, iDictCreatedDate, iDictCreatedTime);
                        this.uc.RichTextControl.AppendText("\n");
                    }
                }

                if (m_reportsettings.bTranscribName && !string.IsNullOrEmpty(sTransCreatedBy) && iTransCreatedDate > 0)
                {
                    // The transcribed-by line is left out when the transcriber is the configured
                    // physician, compared case-insensitively by current culture.
                    if (!m_reportsettings.PhysicianName.Equals(sTransCreatedBy, StringComparison.CurrentCultureIgnoreCase))
                    {
                        AppendActionBy("Transcribed by: ", sTransCreatedBy, iTransCreatedDate, iTransCreatedTime);
                        this.uc.RichTextControl.AppendText("\n");
                    }
                }

                string punctuation = "";
                string simpletimeStamp = "";
                string strprefixTS = m_reportsettings.bPrefix ? m_reportsettings.Prefix : "";
                DateTime now = DateTime.Now;

                // The bracket timestamp format takes precedence over the simple one; with neither
                // set, the stamp stays empty and the signature line ends in two spaces.
                if (m_reportsettings.bTimeStamp)
                {
                    simpletimeStamp = SyroTec.Common.Functions.GetTimeStampBracketFormat(now);
                }
                else if (m_reportsettings.bSimpleTimeStamp)
                {
                    simpletimeStamp = now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                // The NPI is appended to the stamp, e.g. stamp S and NPI N give "S - N"; with no
                // timestamp it becomes " - N".
                if (m_reportsettings.NPI && !string.IsNullOrEmpty(Settings.Private_Account_NPI))
                {
                    simpletimeStamp = simpletimeStamp + " - " + Settings.Private_Account_NPI;
                }

                string signatureLine = "";

                // The configured physician name is used when bPhyName is set, otherwise the
                // logged-in user's full name; a configured prefix goes in front with one space,
                // giving e.g. "<prefix> <name>  <stamp> - <NPI>".
                if (m_reportsettings.bPhyName)
                {
                    signatureLine = m_reportsettings.PhysicianName + "  " + simpletimeStamp;
                }
                else
                {
                    signatureLine = Settings.Full_Name + "  " + simpletimeStamp;
                }

                if (!string.IsNullOrEmpty(strprefixTS))
                {
                    signatureLine = strprefixTS + " " + signatureLine;
                }

                // The font is set on the selection before the text is inserted, so the signature
                // line is written in Calibri at the configured report font size.
                this.uc.RichTextControl.SelectionFont = new System.Drawing.Font("Calibri",
                    PCLayoutINI.Report.Instance.fontsize);
                this.uc.RichTextControl.SelectedText = "\n" + signatureLine;

                if (iReportEnum == Settings.ReportEnum.SigAdd)
                {
                    punctuation = "[ADD]Report";
                }
                else if (iReportEnum == Settings.ReportEnum.Sig)
                {
                    punctuation = "[SIG]Report";
                }

                // The path is recomputed and the handle checked again right before saving, since
                // the steps above can involve user prompts.
                m_ReportFullPath = GetReportPath(false);

                if (!JalmetixQRC.ValidatePqrHandle(Settings.Hhandle))
                {
                    splash.Close();
                    return false;
                }

                if (SaveFile(m_ReportFullPath))
                {
                    // The server object ID is the study UID plus a fixed suffix; template reports
                    // without sign permission switch to another suffix and file name below.
                    string objectID = hc.UID + ".22200";

                    // For a template the user may not sign, any existing report object is deleted
                    // first; a negative delete result shows the code and stops signing.
                    if (m_Template && !m_allowSign)
                    {
                        if (m_CurrentReportExist)
                        {
                            int dSReturn = JalmetixQRC.ExternFunctions.pqr_DeleteStudyObject(Settings.Hhandle.GetHandle, hc.Owner, hc.UID, hc.iStudyDate, objectID);
                            if (dSReturn < 0)
                            {
                                splash.Close();
                                frmDialog selfFrm = new frmDialog(Functions.GetString("resReadingPanelDelSelfFail") + dSReturn.ToString(), "", false, false, false, "OK", "", "");
                                selfFrm.ShowDialog();
                                return false;
                            }
                        }
                        objectID = hc.UID + ".66600";
                        this.m_reportName = "66600000" + ".PDF";
                        // The upload description comes from the self-report display when present,
                        // then the document name, then the [SIG]/[ADD] text.
                        punctuation = SelfReportDisplay != null ? SelfReportDisplay.fileDesc : !string.IsNullOrEmpty(m_docName) ? m_docName : punctuation;
                    }

                    if (UploadReportToServer(this.m_ReportFullPath, punctuation, this.m_reportName, true, now, objectID))
                    {
                        // Status changes only when the user may sign; otherwise the file is
                        // uploaded and the panel updated without touching the study status.
                        if (m_allowSign)
                        {
                            string remarks = getRemarks();
                            if (m_reportsettings.bDiagCode)
                            {
                                // Diagnosis codes typed with commas are appended to the remarks
                                // joined by '|', the same separator UpdateStatus splits on.
                                remarks += DiagCode.Text.Replace(",", "|");
                            }

                            // The status-change timer is stopped before the status updates are
                            // sent.
                            StatusChangeNotifyTimer_Stop();
                            string followUpCode = string.Empty;
                            string diagCode = string.Empty;
                            if (m_FollowupDisplay && Followup.SelectedIndex >= 0)
                            {
                                followUpCode = Followup.SelectedItem.ToString().Trim();
                            }
                            if (m_DiagCodeDisplay)
                            {
                                // hc.Diagnosis keeps the text as typed, while the trimmed copy
                                // goes to UpdateStatus.
                                hc.Diagnosis = DiagCode.Text;
                                diagCode = DiagCode.Text.Trim();
                            }
                            // For an addendum signature, status 0 is sent before status 8; empty
                            // follow-up and diagnosis codes are sent as a single space.
                            if (iReportEnum == Settings.ReportEnum.SigAdd)
                            {
                                UpdateStatus(
                                    0, 
                                    new System.Text.StringBuilder(remarks), 
                                    followUpCode.Equals(string.Empty) ? " " : followUpCode, 
                                    diagCode.Equals(string.Empty) ? " " : diagCode
                                    );
                                
                            }
                            UpdateStatus(8, 
                                new System.Text.StringBuilder(remarks),
                                followUpCode.Equals(string.Empty) ? " " : followUpCode,
                                diagCode.Equals(string.Empty) ? " " : diagCode
                                ); // Status: Report Signed
                            // The local study record, saved status and status combo are set to
                            // match status 8 so the panel and grid show the signed state without
                            // reloading; listeners of GridWithConstFilterEvent receive the updated
                            // record.
                            hc.StatusID = 8;
                            hc.realstatus = "Rpt Signed";
                            hc.Status = AppClass.StatusDescription.Instance.allStatusText_Study[hc.realstatus];
                            savedActionStatus = hc.StatusID;
                            currentStatus.SelectedItem = hc.Status;

                            if (GridWithConstFilterEvent != null)
                                GridWithConstFilterEvent(hc);
                        }

                        if (!m_BatchSign && !m_reportsettings.bCloseReportPanel)
                        {
                            // Prior reports are refreshed only when the panel stays open and no
                            // batch signing is running.
                            SetPriorsAfterUpdateReport(m_ReportFullPath, this.m_reportName, this.m_FileType, punctuation, Settings.UserName, m_sTimeStamp, Settings.Full_Name);
                        }

                    }
                    else
                    {
                        splash.Close();
                         // Upload and save failures share the same message and both return false
                         // after closing the splash.
                         frmDialog promptForm = new frmDialog(String.Format(Functions.GetString(321), " Report "), "", false, false, false, "OK", "", "");
                        promptForm.ShowDialog();
                        return false;
                    }

                }
                else
                {
                    splash.Close();
                    frmDialog saveFailForm = new frmDialog(String.Format(Functions.GetString(321), " Report "), "", false, false, false, "OK", "", "");
                    saveFailForm.ShowDialog();
                    return false;
                }

                // When the panel stays open, it switches to the signed view: the saved file is
                // reloaded into the header, the editor is hidden and cleared, and the header takes
                // the full report height.
                if (!m_BatchSign && !m_reportsettings.bCloseReportPanel)
                {
                    this.ReportingUCBtnAfterSign();
                    this.m_ReportSigned = true;
                    this.LoadFileInRichTextBox(m_ReportFullPath, false, punctuation);
                    this.uc.RichTextControl.Visible = false;
                    this.uc.RichTextControl.Text = "";
                    this.uc.RichTextHeader.MaximumSize = new System.Drawing.Size((int)this.ActualWidth, this.m_totalReportHeight);
                    this.uc.RichTextHeader.Height = this.m_totalReportHeight;
                    this.uc.HasChanged = false;
                    lblRight.Content = Functions.GetString("resAmendreport");
                }
                m_CurrentReportSaved = true;

                // Audio deletion runs only after the report is saved and uploaded.
                if (m_reportsettings.bDeleteVR)
                {
                    DeleteVRAudio();
                }

                // Close is called only outside batch signing when the close setting is on; the
                // splash is closed afterwards in both cases.
                if (m_reportsettings.bCloseReportPanel && !m_BatchSign)
                {
                    this.Close();  
                }
                splash.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown, and signing is reported as failed.
                SyroTec.Logger.Instance.WriteException("Reading Panel Error 5189", ex);
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Reading Panel Error 5189",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns false only when a mandatory code is missing and the user picks OK in the prompt;
        /// Ignore lets the save or sign continue.
        /// </summary>
        private bool FollowupDiagcode_Mandatory(bool fromSign)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("FollowupDiagcode_Mandatory");

            bool ApplyForFollowup = true;
            bool ApplyDiagCode = true;
            // When called for a save rather than a sign, the follow-up check applies only if it is
            // not set as mandatory on sign alone.
            if(!fromSign)
            {
                ApplyForFollowup = !StudyGridFollowUp.Instance.isSign_mandatory;
            }
            if (m_FollowupDisplay && ApplyForFollowup)
            {
                // The mandatory modalities are stored as a numeric value that
                // GetModalityListFromValue expands into a list; the check fires only when the
                // study's modality is in it and no follow-up item is selected.
                if (JalmetixQRC_Patients.GetModalityListFromValue(Convert.ToUInt64(StudyGridFollowUp.Instance.modality_mandatory)).Contains(hc.Modality) && Followup.SelectedIndex < 0)
                {
                    string followupValidationMsg = "Followup Code is required to sign this report";
                    if (!fromSign)
                    {
                        followupValidationMsg = "Followup Code is required to save this report";
                    }
                    frmDialog errFrmMandatory = new frmDialog(followupValidationMsg, "", false, false, true, "OK", "Ignore", "")
                    {
                        bRequestAsYes = true
                    };

                    // The OK and Ignore buttons are placed in grid columns 1 and 2; bRequestAsYes
                    // is set on the dialog, whose IsOK decides the result.
                    errFrmMandatory.btnYes.SetValue(Grid.ColumnProperty, 1);
                    errFrmMandatory.btnNo.SetValue(Grid.ColumnProperty, 2);
                    errFrmMandatory.ShowDialog();
                    if (errFrmMandatory.IsOK)
                        return false;
                }
            }

            ApplyDiagCode = true;
            if (!fromSign)
            {
                // Same rule as for follow-up, using the report settings' own sign-only flag.
                ApplyDiagCode = !m_reportsettings.isSign_mandatory;
            }
            if (m_DiagCodeDisplay && ApplyDiagCode)
            {
                if (JalmetixQRC_Patients.GetModalityListFromValue(Convert.ToUInt64(m_reportsettings.modality_mandatory)).Contains(hc.Modality))
                {
                    // An empty diagnosis text box counts as missing; whitespace does not.
                    if (string.IsNullOrEmpty(DiagCode.Text))
                    {
                        string diagValidationMsg = "Diagnostic Code is required to sign this report";
                        if (!fromSign)
                        {
                            diagValidationMsg = "Diagnostic Code required to save this report";
                        }
                        frmDialog errFrmMandatory = new frmDialog(diagValidationMsg, "", false, false, true, "OK", "Ignore", "")
                        {
                            bRequestAsYes = true
                        };

                        errFrmMandatory.btnYes.SetValue(Grid.ColumnProperty, 1);
                        errFrmMandatory.btnNo.SetValue(Grid.ColumnProperty, 2);
                        errFrmMandatory.ShowDialog();
                        if (errFrmMandatory.IsOK)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the voice recognition audio files of the study
        /// </summary>
        private void DeleteVRAudio()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("DeleteVRAudio");
            // An empty name plus two type strings selects the type match in
            // DeleteFileOrFileTypeFromPOB, removing every addition object whose name contains WAV
            // or WVA.
            DeleteFileOrFileTypeFromPOB("", "WAV", "WVA");
        }

        /// <summary>
        /// Deletes file(s) in POB
        /// </summary>
        /// <param name="filenameToDel"></param>
        private void DeleteFileOrFileTypeFromPOB(string filenameToDel = "", string filetypeExt1 = "", string filetypeExt2 = "")
        {
            SyroTec.Logger.Instance.WriteToLogInformation("DeleteFileOrFileTypeFromPOB");

            try
            {
                // Returns without deleting anything when the server handle is invalid.
                if (!JalmetixQRC.ValidatePqrHandle(Settings.Hhandle))
                    return;
                int filecount = 0;
                IntPtr[] IntPtrListofFiles;
                List<string> filesToDelete = new List<string>();

                // The native call returns a pointer to an array of filecount entry pointers, which
                // is copied into a managed array.
                IntPtr ptr = JalmetixQRC.ExternFunctions.pqr_ListStudyFiles(Settings.Hhandle.GetHandle, hc.Owner, hc.UID, hc.iStudyDate, ref filecount);

                if (filecount > 0)
                {
                    IntPtrListofFiles = new IntPtr[filecount];

                    Marshal.Copy(ptr, IntPtrListofFiles, 0, filecount);

                    for (int i = 0; i < filecount; i++)
                    {
                        IntPtr p = IntPtrListofFiles[i];

                        // Each entry is copied into a fresh unmanaged buffer before marshaling
                        // into the header struct, and the buffer is freed right after.
                        JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER fileObjHeader = new JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER();

                        IntPtr pHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)));
                        JalmetixQRC.ExternFunctions.CopyMemory(pHeader, p, Marshal.SizeOf(fileObjHeader));
                        fileObjHeader = (JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(pHeader, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER));
                        Marshal.FreeHGlobal(pHeader);

                        if (fileObjHeader.szDescription.Trim() != "")
                        {
                            fileObjHeader.szDescription.Trim();
                        }

                        // Only addition objects are considered; their entry struct sits directly
                        // after the header in memory, so it is read at an offset of the header's
                        // size.
                        if (fileObjHeader.dwObjectType == (uint)Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT)
                        {
                            int filedefSize = Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                            IntPtr pDef = Marshal.AllocHGlobal(filedefSize);
                            JalmetixQRC.ExternFunctions.CopyMemory(pDef, (IntPtr)(p + Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER))), filedefSize);

                            JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY fileDef = (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(pDef, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                            Marshal.FreeHGlobal(pDef);

                            // The fixed-length name is cut at the first NUL character.
                            string fileName = fileDef.szFileName.Split('\0')[0];

                            // An exact, case-insensitive name match takes precedence; the type
                            // match applies only when no name is given and both type strings are
                            // non-empty. Because only the file name is uppercased, type strings
                            // must be passed in uppercase, and they match anywhere in the name,
                            // e.g. "NOTE.WAV" and "WAVNOTE.TXT" both match WAV.
                            if (!String.IsNullOrEmpty(filenameToDel))
                            {
                                if (String.Equals(fileName, filenameToDel, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Matches are stored as object ID and file name joined by '~'
                                    // and split again below.
                                    filesToDelete.Add(fileObjHeader.szObjectID + "~" + fileName);
                                }
                            }
                            else if (filetypeExt1 != "" && filetypeExt2 != "")
                            {
                                if (fileName.ToUpper().Contains(filetypeExt1) || fileName.ToUpper().Contains(filetypeExt2))
                                {
                                    filesToDelete.Add(fileObjHeader.szObjectID + "~" + fileName);
                                }
                            }
                        }
                    }
                }

                // The native list is freed after all entries are read and before any deletion,
                // including when it was empty.
                JalmetixQRC.ExternFunctions.pqr_FreeStudyList(ptr);

                foreach (string fileList in filesToDelete)
                {
                    string[] file = fileList.Split('~');
                    int DSReturn = JalmetixQRC.ExternFunctions.pqr_DeleteStudyObject(Settings.Hhandle.GetHandle, hc.Owner, hc.UID, hc.iStudyDate, file[0]);
                    // If the server delete fails, the code is logged and the local copy is kept.
                    if (DSReturn < 0)
                    {
                        SyroTec.Logger.Instance.WriteToLogInformation("Report Delete VR WMA error code:" + DSReturn.ToString());
                        continue;
                    }

                    string p = string.Empty;
                    // The local copy lives in the permanent store as owner~date~UID~file, or in
                    // cache mode directly under the current study's cache path plus the file name.
                    if (!Settings.bCacheMode)
                    {
                        p = Settings.PICOMONLINE_Permanent_Path + hc.Owner + "~" + hc.iStudyDate.ToString() + "~" + hc.UID;
                    }
                    else
                    {
                        p = CurStudy_PCachePath;
                    }

                    if (!Settings.bCacheMode)
                    {
                        p = p + "~" + file[1];
                    }
                    else
                    {
                        p = p + file[1];
                    }

                    SafeFileDelete(p);
                }

            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("Reading Panel Error 5355", ex);
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Reading Panel Error 5355",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
