/*
 * Runs the reading panel from loading to closing. Loaded fills the status, remarks, follow-up and
 * diagnosis controls, builds the DICOM menu, loads the priors, hosts the report editor and starts
 * the status timer; Closing and Closed stop the timer, drop a saved report's drafts and unhook the
 * editor. Priors flow LoadPriors → GetPriorItems → getReportForDisplay → ShowTimeline, and
 * timelineAll_DoWork fetches all priors off the UI thread for timelineAll_RunWorkerCompleted to
 * merge into the same tables. Template and dictation handlers set rptType, which
 * setEditUCVisibility and CanClose read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using Image = System.Windows.Controls.Image;
using RadioButton = System.Windows.Controls.RadioButton;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        #region load and close
        private void frmReadingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("frmReadingPanel_Loaded");
            // Every step below reads hc, so with a null hc the controls stay unfilled and the
            // status timer is never started.
            if (hc == null) return;
            try
            {
                // The wait cursor is disposed at the end of the using block, so it is restored
                // even when a step throws into the catch.
                using (new WaitCursor())
                {
                    lblRight.Content = Functions.GetString("resCurrpt");

                    // Several status IDs can share one text, so Distinct keeps each text once;
                    // hc.Status then selects the matching string.
                    currentStatus.ItemsSource = StatusDescription.Instance.allStatusText_Study.Values.Distinct().ToList();
                    currentStatus.SelectedItem = hc.Status;
                    _RemarksCollection = new RemarksClass();
                    comboRemarks.ItemsSource = _RemarksCollection;

                    m_FollowupDisplay = m_reportsettings.bFollowup;
                    Followup.Visibility = m_FollowupDisplay ? Visibility.Visible : Visibility.Collapsed;
                    if (m_FollowupDisplay)
                        Followup.ItemsSource = new FollowUp();

                    m_DiagCodeDisplay = m_reportsettings.bDiagCode;
                    DiagCode.Visibility = m_DiagCodeDisplay ? Visibility.Visible : Visibility.Collapsed;
                    // The code box holds the codes; each code maps to "code description" for the
                    // report header ("A$Anemia" gives A -> "A Anemia").
                    diagCodeKV = new Dictionary<string, string>();
                    foreach (string value in m_reportsettings.ReportDiagCode.Values.Where(v => !string.IsNullOrEmpty(v)))
                    {
                        string[] parts = value.Split('$');
                        // Only the first value for a code is kept and later duplicates are
                        // dropped; a value without '$' maps to itself ("A" gives A -> "A").
                        if (!diagCodeKV.ContainsKey(parts[0]))
                            diagCodeKV.Add(parts[0], string.Join(" ", parts));
                    }
                    DiagCode.Text = hc.Diagnosis;

                    m_DicomRetrieve = PCLayoutINI.SettingsFromPCLayOutiniFile.GetDICOMSettingCollection(settings.INIPath + "PCLayout.ini");
                    // The menu is built after m_DicomRetrieve is read, since SetDicomRetrieveMenu
                    // takes its items from that collection.
                    SetDicomRetrieveMenu();

                    SetReportButtonVisibility(hc.realstatus);
                    reportTypeDock.IsEnabled = !inReadOnlyPeerReviewMode;
                    yearBack.maskedText.Value = PCLayoutINI.GeneralSetting.Instance.reportyears;

                    // A path set before loading is kept; otherwise cache mode uses the study's own
                    // cache folder, and the other mode uses the permanent folder, where
                    // GetReportPath puts owner~date~UID in front of each name.
                    if (string.IsNullOrEmpty(CurStudy_PCachePath))
                    {
                        CurStudy_PCachePath = settings.bCacheMode ? Functions.GetCachePath(settings.Hhandle_Query, hc.Owner, hc.UID, hc.iStudyDate) : settings.PICOMONLINE_Permanent_Path;
                    }

                    // rptType is NotLoad while priors load, and initializingPriors is true only
                    // around LoadPriors; the catch clears it too, so an exception inside
                    // LoadPriors does not leave it set.
                    rptType = rptSelectType.NotLoad;
                    initializingPriors = true;
                    LoadPriors(m_drs);
                    initializingPriors = false;

                    setupReportControls();
                    // The timer starts only when every earlier step succeeded; an exception jumps
                    // to the catch and no timer runs.
                    StatusChangeNotifyTimer_Start();
                }
            }
            catch (Exception ex)
            {
                initializingPriors = false;
                Logger.Instance.WriteException("frmReadingPanel_Loaded", ex);
            }
        }

        private void frmReadingPanel_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("frmReadingPanel_Closing");
            // The timer is stopped first so no tick runs while the window is closing.
            StatusChangeNotifyTimer_Stop();
            if (uc != null)
            {
                uc.TurnOffMic(true);
            }
        }

        /// <summary>
        /// A report that was saved leaves no drafts behind, so the next opening loads the server
        /// copy; unsaved work keeps its drafts for the next opening.
        /// </summary>
        private void frmReadingPanel_Closed(object sender, EventArgs e)
        {
            Logger.Instance.WriteToLogInformation("frmReadingPanel_Closed");
            if (uc != null)
            {
                // AutoSavedRpt2 is deleted only together with AutoSavedRpt1, when the first path
                // is set.
                if (m_CurrentReportSaved && !uc.HasChanged && !string.IsNullOrEmpty(AutoSavedRpt1))
                {
                    SafeFileDelete(AutoSavedRpt1);
                    SafeFileDelete(AutoSavedRpt2);
                }
                // Handlers come off before the host lets go of uc: in one-reading-panel mode
                // setupReportControls can hand the same shared object to a later panel, whose
                // buttons would otherwise still call this closed one.
                WireReportingEdit(false);
                windowsFormsHost1.Child = null;
            }
            DeAllocCommandLineSRIHandlers(MailSlot_SRI);
            if (formShowPriors != null)
            {
                formShowPriors.Close();
            }
        }

        /// <summary>
        /// True when the panel may close: nothing unsaved, or the unsaved report was saved or
        /// discarded. Continue keeps it open.
        /// </summary>
        private bool CanClose()
        {
            Logger.Instance.WriteToLogInformation("CanClose");
            // Read-only peer review and bNoAddendumDoNotSave close without any save step.
            if (inReadOnlyPeerReviewMode || bNoAddendumDoNotSave)
                return true;
            // Only a Self report with uc present is checked; SaveReport leaves its answer in
            // saveReportDigRet, and every answer other than 3 lets the panel close.
            if (rptType == rptSelectType.Self && uc != null && (!m_CurrentReportSaved || uc.HasChanged))
            {
                SaveReport();
                return saveReportDigRet != 3;
            }
            return true;
        }

        private void logoutBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("logoutBtn_Click");
            // A sender whose text is "NOSAVE" skips CanClose; a null sender gives null from
            // sender?.ToString() and so goes through CanClose.
            if (sender?.ToString() != "NOSAVE" && !CanClose())
                return;
            // The timer stops before the log-off handlers run, so no tick fires while they work.
            StatusChangeNotifyTimer_Stop();
            logoutBtnClickEvent?.Invoke(sender, e);
            // the list's log off may have closed this panel already
            if (Application.Current.Windows.OfType<frmReadingPanel>().Contains(this))
                Close();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnSetting_Click");
            settingsBtnClickEvent?.Invoke(sender, e);
        }

        private void comboServer_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("comboServer_SelectedItemChanged");
            ServerSelectedItemChangedEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Mail slot "closereadingpanel": the panel closes (saving an open report without asking)
        /// and the study list is not brought back. A request for another study is ignored.
        /// </summary>
        internal void GoBackNotShowStudyList(string msg)
        {
            Logger.Instance.WriteToLogInformation("GoBackNotShowStudyList");
            // The second '|' field is lower-cased, trimmed and stripped of NUL characters before
            // it is compared: "closereadingpanel|ABC\0" matches study key "ABC", while a missing
            // or empty field closes whatever study is shown.
            var msgStras = msg.Split('|');
            if (msgStras.Count() > 1 && hc != null)
            {
                string msgkey = msgStras[1].ToLower().Trim().Replace("\0", "");
                if (!String.IsNullOrEmpty(msgkey) && !msgkey.Equals(hc.StudyKey.ToLower()))
                    return;
            }
            // Dispatcher.Invoke runs the close on the window's own thread, whichever thread calls
            // this, and waits until it has finished.
            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                m_FromMailSlot = true;
                if (CanClose())
                {
                    // m_CallShowForm is cleared and the read-only handlers detached only when
                    // closing is allowed; a panel kept open stays subscribed.
                    m_CallShowForm = false;
                    if (m_utSRI != null)
                    {
                        m_utSRI.SetReadOnly -= FrmReadingPanel_SetReadOnly;
                        m_utSRI.UnsetReadOnly -= FrmReadingPanel_UnsetReadOnly;
                    }
                    Close();
                }
            }));
        }

        private void FrmReadingPanel_SetReadOnly(object sender, EventArgs e)
        {
            reportTypeDock.IsEnabled = false;
            if (uc != null) uc.Enabled = false;
        }

        private void FrmReadingPanel_UnsetReadOnly(object sender, EventArgs e)
        {
            // Unsetting enables the dock again only outside read-only peer review, the same rule
            // Loaded applies.
            reportTypeDock.IsEnabled = !inReadOnlyPeerReviewMode;
            if (uc != null) uc.Enabled = true;
        }

        /// <summary>
        /// Deletes a local file; a missing file or a failure (file in use) is only logged.
        /// </summary>
        public static void SafeFileDelete(string path)
        {
            try
            {
                // The null/empty and exists checks avoid a call for nothing; any exception from
                // the delete is caught and logged, never rethrown.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("SafeFileDelete " + path, ex);
            }
        }
        #endregion

        #region status timer
        /// <summary>
        /// Every m_AutoSaveTime seconds StatusNotify_Task looks for a report signed elsewhere and
        /// saves the drafts.
        /// </summary>
        private void StatusChangeNotifyTimer_Start()
        {
            // Stopping first makes a repeated Start replace the timer rather than leave an older
            // one still ticking.
            StatusChangeNotifyTimer_Stop();
            m_StatusChangeNotifyTimer = new DispatcherTimer();
            m_StatusChangeNotifyTimer.Interval = TimeSpan.FromSeconds(m_AutoSaveTime);
            m_StatusChangeNotifyTimer.Tick += StatusNotify_Task;
            m_StatusChangeNotifyTimer.Start();
        }

        private void StatusChangeNotifyTimer_Stop()
        {
            if (m_StatusChangeNotifyTimer != null)
            {
                m_StatusChangeNotifyTimer.Stop();
                // The handler is removed and the field cleared, so a second Stop (Closing and
                // logout both call it) does nothing.
                m_StatusChangeNotifyTimer.Tick -= StatusNotify_Task;
                m_StatusChangeNotifyTimer = null;
            }
        }
        #endregion

        #region priors
        /// <summary>
        /// The studies shown: the current one and the given priors, their report buttons, the
        /// priors drop-down, the timeline and the carousel.
        /// </summary>
        private void LoadPriors(IEnumerable<DataRow> priors)
        {
            Logger.Instance.WriteToLogInformation("LoadPriors");
            // Each call builds a new ReadingPanelPriors and takes its two tables, replacing
            // anything timelineAll_RunWorkerCompleted had merged in.
            ReadingPanelData = new ReadingPanelPriors(hc, priors, CurStudy_PCachePath);
            m_ReportStudyResults = ReadingPanelData.ReportStudyResults;
            m_ReportResults = ReadingPanelData.ReportResults;
            // The current study's files are listed at once; the priors' when they are shown.
            string currentKey = hc.StudyKey + "|0";
            List<ReportClass> currentFiles = new List<ReportClass>(m_ReportResults[currentKey]);
            if (ReadingPanelData.getDataFromPQR(hc.StudyKey, currentFiles, null) > 0)
                m_ReportResults[currentKey] = currentFiles.ToArray();
            // The assignment shares the same dictionary, so later merges into m_ReportStudyResults
            // also show through m_TimelineStudy.
            m_TimelineStudy = m_ReportStudyResults;
            m_selectedStudy = GetPriorItems(m_ReportStudyResults);
            getReportForDisplay(m_selectedStudy);
            ShowTimeline(m_ReportStudyResults);

            string currentItem = m_selectedStudy.FindKeyByValue(hc.StudyKey);
            // The skip flag is set only while the source is cleared and refilled; the final
            // SelectedItem is set after it is cleared, so that one selection change is handled.
            skipPriorsDropDownSelectionChanges = true;
            PriorsDropDown.ItemsSource = null;
            PriorsDropDown.ItemsSource = m_selectedStudy.Keys;
            skipPriorsDropDownSelectionChanges = false;
            PriorsDropDown.SelectedItem = firstDisplayPriorItem(currentItem);
        }

        /// <summary>
        /// The drop-down text of each study, as SetPriorsAfterUpdateReport builds it, mapped to its
        /// key; the current study first, then the priors newest first.
        /// </summary>
        private Dictionary<string, string> GetPriorItems(Dictionary<string, ReportStudyClass> studies)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            // OrderByDescending on a bool puts true first, so the current study leads; the rest
            // follow by studyDate, newest first.
            foreach (ReportStudyClass rs in studies.Values.OrderByDescending(x => x.bCurrentStudy).ThenByDescending(x => x.studyDate))
            {
                // For modality US, accession 123, an empty description and remarks and status
                // Final, this gives "US - <date and time> [Acc:123] -Final".
                string item = rs.sModality + " - " + Functions.GetDateTimeFormat(settings.DateFormatIndex, settings.TimeFormatIndex, rs.StudyDateTime, PCLayoutINI.Appearance.Instance.m_isMilitaryTime) + " [Acc:" + rs.accession + "] " + (rs.sStudyDesc == "" ? "" : "-" + rs.sStudyDesc) + (rs.sRemarks == "" ? "" : "-" + rs.sRemarks) + "-" + rs.status;
                // When two studies produce the same text only the first, current or newer, is
                // kept, so the other cannot be chosen from the drop-down.
                if (!items.ContainsKey(item))
                    items.Add(item, rs.StudyKey);
            }
            return items;
        }

        /// <summary>
        /// m_Report gets one entry per report file of the given studies; m_CurrentStudyReport the
        /// current study's.
        /// </summary>
        private void getReportForDisplay(Dictionary<string, string> studies)
        {
            Logger.Instance.WriteToLogInformation("getReportForDisplay");
            List<ReportForDisplay> reports = new List<ReportForDisplay>();
            // Distinct skips a key listed under two texts; the study is looked up in the shown
            // table, then in the all-priors table, and a key found in neither gets status 0.
            foreach (string studyKey in studies.Values.Distinct())
            {
                ReportStudyClass rs = null;
                if (m_ReportStudyResults.ContainsKey(studyKey)) rs = m_ReportStudyResults[studyKey];
                else if (m_allReportStudyResults != null && m_allReportStudyResults.ContainsKey(studyKey)) rs = m_allReportStudyResults[studyKey];
                uint status = rs != null ? JalmetixDataTrans.GetStatusIDAsInt(rs.status) : 0;
                // All keys whose part before '|' equals the study key are taken in string order of
                // the whole key, so "K|10" comes before "K|2".
                foreach (KeyValuePair<string, ReportClass[]> kv in m_ReportResults.Where(k => k.Key.Split('|')[0].Equals(studyKey)).OrderBy(k => k.Key))
                {
                    // Null entries in a study's file array are skipped.
                    foreach (ReportClass rc in kv.Value.Where(x => x != null))
                    {
                        ReportForDisplay rfd = new ReportForDisplay();
                        rfd.uStatus = status;
                        rfd.StudyKey = studyKey;
                        rfd.FileName = rc.FileName;
                        rfd.FileNameOnServer = rc.FileNameOnServer;
                        rfd.FileType = rc.FileType;
                        rfd.FileDesc = rc.FileDesc;
                        rfd.sSignedAccountID = rc.sSignedAccountID;
                        rfd.sSignedTimeStamp = rc.sSignedTimeStamp;
                        rfd.sSignedBy = rc.sSignedBy;
                        rfd.sControlFileName = rc.sControlFileName;
                        rfd.sFuture = rc.sFuture;
                        rfd.StudyParameters = rc.StudyParameters;
                        rfd.szCreatedBy = rc.szCreatedBy;
                        rfd.iCreatedDate = rc.iCreatedDate;
                        rfd.iCreatedTime = rc.iCreatedTime;
                        reports.Add(rfd);
                    }
                }
            }
            m_Report = reports;
            // The current study's subset is taken from the list just built, so it is empty when
            // hc's key is not among the given studies.
            m_CurrentStudyReport = m_Report.Where(x => x.StudyKey.Equals(hc.StudyKey)).ToList();
        }

        private void ShowTimeline(Dictionary<string, ReportStudyClass> studies)
        {
            // The timeline and the carousel each bind to the collection of their own
            // CarouselListData object, built from the same studies.
            m_CarouselData = new CarouselListData(studies, DateTime.MinValue, DateTime.MaxValue).CarouselDataCollection;
            m_timelineData = new CarouselListData(studies, DateTime.MinValue, DateTime.MaxValue).CarouselDataCollection;
            TimeLine.DataContext = m_timelineData;
            xamCarousel_Timeline.DataContext = m_CarouselData;
        }

        /// <summary>
        /// The priors chosen in the priors window replace the shown priors.
        /// </summary>
        private void SetPriorData(DataRow[] rows)
        {
            Logger.Instance.WriteToLogInformation("SetPriorData");
            // The chosen rows are kept in m_drs, which Loaded passes to LoadPriors.
            m_drs = rows;
            initializingPriors = true;
            LoadPriors(rows);
            initializingPriors = false;
        }

        /// <summary>
        /// Fetches every prior of the patient (pool thread).
        /// </summary>
        private void timelineAll_DoWork()
        {
            Logger.Instance.WriteToLogInformation("timelineAll_DoWork");
            try
            {
                // m_dv is reused when set, otherwise the priors are queried; a null view passes
                // null rows. This runs off the UI thread, so it only fills fields, and an
                // exception is logged and leaves them unchanged.
                DataView dv = m_dv ?? PriorsData.LoadData(hc.MRN, hc.Owner, hc.StudyKey, hc.StudyDateTime);
                ReadingPanelData2 = new ReadingPanelPriors(hc, dv != null ? dv.Table.Rows.Cast<DataRow>() : null, CurStudy_PCachePath);
                m_allReportStudyResults = ReadingPanelData2.ReportStudyResults;
                m_allReportResults = ReadingPanelData2.ReportResults;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("timelineAll_DoWork", ex);
            }
        }

        /// <summary>
        /// Adds the fetched priors to the drop-down, timeline and carousel (UI thread).
        /// </summary>
        private void timelineAll_RunWorkerCompleted()
        {
            Logger.Instance.WriteToLogInformation("timelineAll_RunWorkerCompleted");
            allBtn.Content = "All";
            btnAllPriors.ToolTip = null;
            // Only this path enables the two buttons again, so after a failed fetch the user can
            // press All again.
            if (m_allReportStudyResults == null)
            {
                allBtn.IsEnabled = true;
                btnAllPriors.IsEnabled = true;
                return;
            }
            m_AllBtnPressed = true;
            foreach (KeyValuePair<string, ReportStudyClass> kv in m_allReportStudyResults)
            {
                // Keys already present keep their values, so the shown priors' entries win over
                // the fetched copies and only new keys are added.
                if (!m_ReportStudyResults.ContainsKey(kv.Key))
                    m_ReportStudyResults.Add(kv.Key, kv.Value);
            }
            foreach (KeyValuePair<string, ReportClass[]> kv in m_allReportResults)
            {
                if (!m_ReportResults.ContainsKey(kv.Key))
                    m_ReportResults.Add(kv.Key, kv.Value);
            }
            m_AllTimelineStudy = m_allReportStudyResults;
            m_allstudy = GetPriorItems(m_allReportStudyResults);
            foreach (KeyValuePair<string, string> kv in m_allstudy)
            {
                // A study is added only when neither its text nor its key is already listed.
                if (!m_selectedStudy.ContainsValue(kv.Value) && !m_selectedStudy.ContainsKey(kv.Key))
                    m_selectedStudy.Add(kv.Key, kv.Value);
            }
            getReportForDisplay(m_selectedStudy);
            ShowTimeline(m_ReportStudyResults);

            // The selection is saved and restored inside the skip window, so rebinding raises no
            // handled change and the shown study stays selected.
            object selected = PriorsDropDown.SelectedItem;
            skipPriorsDropDownSelectionChanges = true;
            PriorsDropDown.ItemsSource = null;
            PriorsDropDown.ItemsSource = m_selectedStudy.Keys;
            PriorsDropDown.SelectedItem = selected;
            skipPriorsDropDownSelectionChanges = false;
            // Focus moves to m_priorStudykey only when that study is among the listed ones.
            if (m_selectedStudy.ContainsValue(m_priorStudykey))
                setRPTFocusForCarouselAndTimeline(m_priorStudykey);
        }

        private bool HasStudyNotesPrior()
        {
            if (string.IsNullOrEmpty(m_priorStudykey) || !m_ReportStudyResults.ContainsKey(m_priorStudykey))
                return false;
            ReportStudyClass rs = m_ReportStudyResults[m_priorStudykey];
            // With private notes on only note 2 counts; otherwise either note does, matching the
            // text wetNotesBtn_Click shows.
            return !string.IsNullOrEmpty(rs.sNote2) || (!m_SupportPrivateNotes && !string.IsNullOrEmpty(rs.sNote1));
        }

        /// <summary>
        /// Shows the notes of the chosen study while the toggle is on.
        /// </summary>
        private void wetNotesBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("wetNotesBtn_Click");
            // When unchecked, or when the study is not in the table, the frame is cleared only if
            // it holds the notes box, so a report shown there stays.
            if (!wetNotesBtn.IsChecked.GetValueOrDefault() || !m_ReportStudyResults.ContainsKey(m_priorStudykey))
            {
                if (priorReportFrame.Content is TextBox)
                    priorReportFrame.Content = null;
                return;
            }
            ReportStudyClass rs = m_ReportStudyResults[m_priorStudykey];
            // With private notes off, note 1 and note 2 are shown on separate lines.
            string notes = m_SupportPrivateNotes ? rs.sNote2 : rs.sNote1 + Environment.NewLine + rs.sNote2;
            priorReportFrame.Content = new TextBox() { Text = notes, IsReadOnly = true, TextWrapping = TextWrapping.Wrap };
        }
        #endregion

        #region report buttons
        /// <summary>
        /// Shows the report, dictation, picture or web file of the clicked button, downloading it
        /// first when it is not on this machine.
        /// </summary>
        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("ReportButton_Click");
            RadioButton btn = sender as RadioButton;
            if (btn == null) return;
            // The index is stored before anything can fail; RaiseReportWrapPanelButtonClick uses
            // it to click this button again.
            LastReportBtn_Index = ReportWrapPanel.Children.IndexOf(btn);
            // The button's text is matched against reportFakeName and the first match is used.
            ReportNamePath rnp = m_reportNamePath.FirstOrDefault(x => x.reportFakeName.Equals(btn.Content.ToString()));
            if (rnp == null || string.IsNullOrEmpty(rnp.FileName)) return;
            try
            {
                if (!File.Exists(rnp.FileName))
                {
                    // StudyParameters must split on '~' into at least three parts: parts 0 and 2
                    // go to the download as they are, and part 1 must be an integer, otherwise
                    // Convert.ToInt32 throws and the catch logs it. A negative download result
                    // stops without showing anything.
                    string[] p = rnp.StudyParameters.Split('~');
                    if (p.Length < 3) return;
                    // In cache mode the file goes to its local name's folder, with a trailing
                    // backslash; otherwise an empty path is passed.
                    string localPath = settings.bCacheMode ? Path.GetDirectoryName(rnp.FileName) + "\\" : "";
                    if (MelbeMex.AppClass.Common.DownLoadFile(rnp.FileNameOnServer, p[0], p[2], Convert.ToInt32(p[1]), localPath) < 0)
                        return;
                }
                switch (ReadingPanelPriors.GetFileType(rnp.FileName))
                {
                    case "RTF":
                    case "TXT":
                        RichTextBox rtb = new RichTextBox() { IsReadOnly = true };
                        TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                        using (FileStream fs = File.OpenRead(rnp.FileName))
                        {
                            // The load format is chosen from the .RTF extension, compared
                            // case-insensitively; every other name is read as plain text.
                            range.Load(fs, rnp.FileName.ToUpper().EndsWith(".RTF") ? DataFormats.Rtf : DataFormats.Text);
                        }
                        priorReportFrame.Content = rtb;
                        break;
                    case "WMA":
                        // The viewer is kept in m_WMA as well as being shown in the frame.
                        m_WMA = new SyroTec.ReportViewer.ViewWMA_NoLimit(rnp.FileName);
                        priorReportFrame.Content = m_WMA;
                        break;
                    case "PICTURE":
                        priorReportFrame.Content = new Image() { Source = new BitmapImage(new Uri(rnp.FileName)) };
                        break;
                    case "HTM":
                        // Navigate replaces whatever the frame held with the page at the file's
                        // URI.
                        priorReportFrame.Navigate(new Uri(rnp.FileName));
                        break;
                    default:
                        // PDF and Word files open in the program Windows has for them.
                        Process.Start(rnp.FileName);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("ReportButton_Click", ex);
            }
        }

        /// <summary>
        /// Clicks the report button shown last, else the first one.
        /// </summary>
        private void RaiseReportWrapPanelButtonClick()
        {
            if (ReportWrapPanel.Children.Count == 0) return;
            // An index that is negative or out of range, for example 4 when only 3 buttons remain,
            // falls back to the first button.
            int index = LastReportBtn_Index >= 0 && LastReportBtn_Index < ReportWrapPanel.Children.Count ? LastReportBtn_Index : 0;
            RadioButton btn = ReportWrapPanel.Children[index] as RadioButton;
            if (btn == null) return;
            // Setting IsChecked alone does not raise Click, so Click is raised by hand afterwards
            // and its handlers run as they would for a mouse click.
            btn.IsChecked = true;
            btn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, btn));
        }

        /// <summary>
        /// One item per configured DICOM peer; each opens the retrieve window for this patient.
        /// </summary>
        private void SetDicomRetrieveMenu()
        {
            ContextMenu menu = ContextMenuService.GetContextMenu(DicomRetrieve);
            // The menu is cleared on each call so repeated calls do not stack items; with no peers
            // the button is collapsed.
            menu.Items.Clear();
            if (m_DicomRetrieve == null || m_DicomRetrieve.Count == 0)
            {
                DicomRetrieve.Visibility = Visibility.Collapsed;
                return;
            }
            foreach (string name in m_DicomRetrieve.Keys)
            {
                // The peer name is kept in Tag, and DicomRetrieveMenuItem_Click uses it as the key
                // back into m_DicomRetrieve.
                MenuItem item = new MenuItem() { Header = name, Tag = name };
                item.Click += DicomRetrieveMenuItem_Click;
                menu.Items.Add(item);
            }
        }

        private void DicomRetrieveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string name = (string)((MenuItem)sender).Tag;
            MelbeMex.PatientStudyCentric.DicomRetrieve dlg = new MelbeMex.PatientStudyCentric.DicomRetrieve(hc, m_DicomRetrieve[name]);
            dlg.ShowDialog();
        }
        #endregion

        #region report editor
        /// <summary>
        /// Hosts the report editor (the shared one in one-reading-panel mode) and wires its report
        /// buttons to this panel.
        /// </summary>
        private void setupReportControls()
        {
            Logger.Instance.WriteToLogInformation("setupReportControls");
            // uc is created, hosted and wired only while it is null; later calls only restyle it.
            if (uc == null)
            {
                if (settings.bOneReadingPanel && MelbeMex.AppClass.Common.ucDragonForReport != null)
                    uc = MelbeMex.AppClass.Common.ucDragonForReport;
                else
                    uc = new ReportingEdit(this);
                windowsFormsHost1.Child = uc;
                WireReportingEdit(true);
            }
            // The configured colour's alpha is copied along with R, G and B, and the font is
            // Calibri at the configured size.
            uc.RichTextControl.BackColor = System.Drawing.Color.FromArgb(m_reportsettings.rptBKColor.A, m_reportsettings.rptBKColor.R, m_reportsettings.rptBKColor.G, m_reportsettings.rptBKColor.B);
            uc.RichTextControl.Font = new System.Drawing.Font("Calibri", m_reportsettings.fontsize);
            // The analyze button is hidden when QRC_DLL_Has_Method reports no pqr_ReportInsights;
            // AnalyzeReport checks the same thing again.
            if (!Functions.QRC_DLL_Has_Method("pqr_ReportInsights"))
                uc.ToolStripButtonAnalyze.Visible = false;
        }

        /// <summary>
        /// Attach and detach must list the same handlers one for one, or a handler stays on uc
        /// after the panel closes.
        /// </summary>
        private void WireReportingEdit(bool attach)
        {
            if (attach)
            {
                uc.ToolStripButtonSave.Click += ucSave_Click;
                uc.ToolStripButtonSign.Click += ucSign_Click;
                uc.ToolStripButtonSignAndNext.Click += ucSignAndNext_Click;
                uc.ToolStripButtonAdd.Click += ucAdd_Click;
                uc.ToolStripButtonAnalyze.Click += ucAnalyze_Click;
                uc.ToolStripButtonBatch.Click += ucBatch_Click;
                uc.btnSaveVR.Click += ucSaveVR_Click;
                uc.btnSuspendReport.Click += ucSuspend_Click;
            }
            else
            {
                uc.ToolStripButtonSave.Click -= ucSave_Click;
                uc.ToolStripButtonSign.Click -= ucSign_Click;
                uc.ToolStripButtonSignAndNext.Click -= ucSignAndNext_Click;
                uc.ToolStripButtonAdd.Click -= ucAdd_Click;
                uc.ToolStripButtonAnalyze.Click -= ucAnalyze_Click;
                uc.ToolStripButtonBatch.Click -= ucBatch_Click;
                uc.btnSaveVR.Click -= ucSaveVR_Click;
                uc.btnSuspendReport.Click -= ucSuspend_Click;
            }
        }

        private void ucSave_Click(object sender, EventArgs e)
        {
            SaveReport();
        }

        private void ucSign_Click(object sender, EventArgs e)
        {
            btnSign_Click(sender, null);
        }

        private void ucSignAndNext_Click(object sender, EventArgs e)
        {
            // GoToNext runs only when SignReport returns true and the main window is a
            // frmStudyCentric.
            if (SignReport() && Application.Current.MainWindow is frmStudyCentric)
                (Application.Current.MainWindow as frmStudyCentric).GoToNext(hc.StudyKey);
        }

        private void ucAdd_Click(object sender, EventArgs e)
        {
            AddAddendumn();
        }

        private void ucAnalyze_Click(object sender, EventArgs e)
        {
            string readingPath = GetReportPath(bArchive: false);
            // Review runs only after a successful save of the working file, which is then reloaded
            // into the editor; AnalyzeReport's result is not used here.
            if (SaveFile(readingPath))
            {
                AnalyzeReport(hc, PCLayoutINI.Report.Instance.reportInsighstKeyword);
                LoadFileInRichTextBox(readingPath, m_Template, m_docName);
            }
        }

        /// <summary>
        /// Batch sign: the panel stays open and moves on to the next study of the list.
        /// </summary>
        private void ucBatch_Click(object sender, EventArgs e)
        {
            // m_BatchSign is true only during the sign and the move to the next study; the finally
            // block clears it even when they throw.
            m_BatchSign = true;
            try
            {
                if (SignReport() && Application.Current.MainWindow is frmStudyCentric)
                    (Application.Current.MainWindow as frmStudyCentric).GoToNext(hc.StudyKey);
            }
            finally
            {
                m_BatchSign = false;
            }
        }

        private void ucSaveVR_Click(object sender, EventArgs e)
        {
            // m_bSaveVR is true only for this one SaveReport call; the finally block resets it
            // even if the save throws, so a later plain save does not see it.
            m_bSaveVR = true;
            try
            {
                SaveReport();
            }
            finally
            {
                m_bSaveVR = false;
            }
        }

        private void ucSuspend_Click(object sender, EventArgs e)
        {
            // As with the VR save, m_bSuspendReport is set only for this SaveReport call and is
            // reset in the finally block.
            m_bSuspendReport = true;
            try
            {
                SaveReport();
            }
            finally
            {
                m_bSuspendReport = false;
            }
        }

        /// <summary>
        /// Shows or hides the editor; the SR pane and the dictation strip show only while their
        /// report type is the chosen one.
        /// </summary>
        private void setEditUCVisibility(bool bVisible)
        {
            // Hidden rather than Collapsed, so the host keeps its layout space while the editor is
            // not shown.
            windowsFormsHost1.Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
            if (uc != null)
                uc.Visible = bVisible;
            if (m_utSRI != null)
                m_utSRI.Visibility = rptType == rptSelectType.SRI ? Visibility.Visible : Visibility.Collapsed;
            m_utSpeechMike.Visibility = rptType == rptSelectType.Dictation ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fits the header box to its lines, at most half of the editor.
        /// </summary>
        private void ReSizeHeaderRichTextBox()
        {
            if (uc == null) return;
            m_totalReportHeight = uc.Height;
            // GetLineFromCharIndex at the end of the text gives the last line's index, hence the
            // +1. With 3 lines and font height 15: 3 × (15 + 1) + 8 = 56; if uc.Height is 100 the
            // cap is 50 and 50 is used. The cap applies only when the height is above 0.
            int lines = uc.RichTextHeader.GetLineFromCharIndex(uc.RichTextHeader.TextLength) + 1;
            int height = lines * (uc.RichTextHeader.Font.Height + 1) + 8;
            if (m_totalReportHeight > 0)
                height = Math.Min(height, m_totalReportHeight / 2);
            uc.RichTextHeader.Height = height;
        }

        /// <summary>
        /// Gives the body iBodyHeight pixels and the header what is left under the tool strip.
        /// </summary>
        private void AdjustRichTextControlPosition(int iBodyHeight)
        {
            if (uc == null) return;
            // The header never gets less than 40 pixels: with uc.Height 600, strip 25 and body 400
            // it gets 175.
            uc.RichTextHeader.Height = Math.Max(40, uc.Height - uc.toolStrip1.Height - iBodyHeight);
        }

        /// <summary>
        /// The local file of the self report: in the study's cache folder (cache mode) or beside
        /// the study's files, under its server name (prefix + "00" + type for a new report). With
        /// bArchive a copy path in the temp folder is returned.
        /// </summary>
        private string GetReportPath(bool bArchive)
        {
            // m_FileType and m_reportName are filled only while empty and are then reused by later
            // calls; with prefix "CL" and RTF the name becomes "CL00.RTF".
            if (string.IsNullOrEmpty(m_FileType))
                m_FileType = m_reportsettings.bTXT ? "TXT" : "RTF";
            if (string.IsNullOrEmpty(m_reportName))
                m_reportName = settings.REPORT_CLIENT_PREFIX + "00." + m_FileType;
            if (bArchive)
                return Path.Combine(settings.TEMPPATH, m_reportName);
            if (settings.bCacheMode)
                return CurStudy_PCachePath + m_reportName;
            // Outside cache mode the path is the permanent folder followed by owner, study date,
            // UID and report name, joined with '~'.
            return settings.PICOMONLINE_Permanent_Path + hc.Owner + "~" + hc.iStudyDate.ToString() + "~" + hc.UID + "~" + m_reportName;
        }

        /// <summary>
        /// Opens a Word report in Microsoft Word.
        /// </summary>
        private void OpenMicrosoftWordByCode(string fileName)
        {
            Logger.Instance.WriteToLogInformation("OpenMicrosoftWordByCode");
            try
            {
                // Word is started by ProgID with late binding; a missing registration throws,
                // which clears word and shows the error dialog, and m_WordDocQuite is set to false
                // only on success.
                word = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application", true));
                word.Visible = true;
                word.Documents.Open(fileName);
                m_WordDocQuite = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("OpenMicrosoftWordByCode", ex);
                word = null;
                new frmDialog(Functions.GetString("resNoMSWordErr"), "", false, false, false, "OK", "", "").ShowDialog();
            }
        }

        /// <summary>
        /// The dictation files of the current study: all of them, and the preliminary, final and
        /// addendum ones by their description.
        /// </summary>
        private WMAClass GetWMAFilesForStudy()
        {
            WMAClass wma = new WMAClass();
            // Each WMA file adds one to wmanumber but to at most one kind: PRELIM wins over FINAL,
            // which wins over ADD, so "FINAL ADDENDUM" counts as final.
            foreach (ReportForDisplay rpt in m_CurrentStudyReport.Where(x => x.FileType.Equals("WMA")))
            {
                wma.wmanumber++;
                string desc = rpt.FileDesc.ToUpper();
                if (desc.Contains("PRELIM")) wma.prelimnumber++;
                else if (desc.Contains("FINAL")) wma.finalnumber++;
                else if (desc.Contains("ADD")) wma.addumnumber++;
            }
            wma.bPreliminaryDict = wma.prelimnumber > 0;
            wma.bFinalDict = wma.finalnumber > 0;
            wma.bAddendum = wma.addumnumber > 0;
            return wma;
        }

        /// <summary>
        /// A report can be signed once its editable part holds text.
        /// </summary>
        internal bool isAllowReportToBeSignedBasedOnText()
        {
            // Text holding only whitespace does not count.
            return uc != null && uc.RichTextControl.Text.Trim().Length > 0;
        }

        /// <summary>
        /// Report review: the server's insights of the study (pqr_ReportInsights) are shown when
        /// they hold the review keyword, and the user is asked whether to go on. Returns -1 when
        /// the user stops, 1 when the keyword was found and the user goes on, 0 otherwise.
        /// </summary>
        private int AnalyzeReport(StudyClass study, string keyword)
        {
            Logger.Instance.WriteToLogInformation("AnalyzeReport");
            if (string.IsNullOrEmpty(keyword))
                keyword = defReportInsightsKeyword;
            // The result is written into a 64 KiB buffer, decoded with Encoding.Default and cut at
            // the first NUL, so the unused zero bytes are dropped; a missing method or a negative
            // return gives 0.
            byte[] results = new byte[65536];
            if (!Functions.QRC_DLL_Has_Method("pqr_ReportInsights") ||
                JalmetixQRC.ExternFunctions.pqr_ReportInsights(settings.Hhandle.GetHandle, study.Owner, study.UID, study.iStudyDate, "", results, results.Length) < 0)
                return 0;
            string text = Encoding.Default.GetString(results).Split('\0')[0];
            // The keyword is matched ignoring case, anywhere in the text.
            if (text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) < 0)
                return 0;
            frmDialog dlg = new frmDialog(text, "", false, false, true, "Yes", "No", "");
            dlg.ShowDialog();
            return dlg.IsOK ? 1 : -1;
        }
        #endregion

        #region dictation and templates
        private void resetSpeechMike()
        {
            m_utSpeechMike.bSetInitial = false;
            m_utSpeechMike.DictSaved_Stage = 0;
        }

        /// <summary>
        /// Dictation: the SpeechMike strip is started for this study with the next dictation file.
        /// </summary>
        private void btnDictation_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnDictation_Click");
            // An unsaved report asks first with resource text 315; No leaves the report type as it
            // was.
            if (!m_CurrentReportSaved)
            {
                frmDialog dlg = new frmDialog(Functions.GetString(315), "", false, false, true, "Yes", "No", "");
                dlg.ShowDialog();
                if (!dlg.IsOK) return;
            }
            // rptType is set before setEditUCVisibility, which reads it to show the dictation
            // strip and hide the SR pane.
            rptType = rptSelectType.Dictation;
            setEditUCVisibility(false);
            m_utSpeechMike.hc = hc;
            m_utSpeechMike.SetOthersAfterSaveWMA = SetPriorsAfterUpdateReport;
            m_utSpeechMike.ActiveSpeechMike();
            // The counts come from m_CurrentStudyReport, so they reflect the files known at the
            // last getReportForDisplay.
            m_utSpeechMike.LoadWMA(GetWMAFilesForStudy(), false);
        }

        private void btnTemplate_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnTemplate_Click");
            ReportTemplateType types = new ReportTemplateType();
            m_DefaultTemplateType = types.reportTypeDefault;
            comboTemplateTypeCombo.ItemsSource = types.ReportTypeTemplate;
            DisplayTemplateRelatedControl(true);
            // The default type is selected only when it is listed, and selecting it runs
            // comboTemplateTypeCombo_SelectionChanged; otherwise nothing is selected.
            if (types.ReportTypeTemplate.Contains(m_DefaultTemplateType))
                comboTemplateTypeCombo.SelectedItem = m_DefaultTemplateType;
        }

        private void comboTemplateTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboTemplateTypeCombo.SelectedItem == null) return;
            // Each selection reads the type's templates again; selecting the default, when
            // present, runs comboTemplateDescription_SelectionChanged.
            ReportTemplate templates = new ReportTemplate(comboTemplateTypeCombo.SelectedItem.ToString());
            m_ReportTemplate = templates.template;
            comboTemplateDescription.ItemsSource = m_ReportTemplate.Keys.ToList();
            if (m_ReportTemplate.ContainsKey(templates.reportTemplateDefault))
                comboTemplateDescription.SelectedItem = templates.reportTemplateDefault;
        }

        /// <summary>
        /// The chosen template becomes the new self report: its file is fetched from the server's
        /// report template folder and loaded into the editor with the study's macros filled in.
        /// </summary>
        private void comboTemplateDescription_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A description that is not in the current table, such as one left over after the type
            // changed, is ignored.
            if (comboTemplateDescription.SelectedItem == null || !m_ReportTemplate.ContainsKey(comboTemplateDescription.SelectedItem.ToString()))
                return;
            ReportTemplateClass template = m_ReportTemplate[comboTemplateDescription.SelectedItem.ToString()];
            Logger.Instance.WriteToLogInformation("comboTemplateDescription_SelectionChanged " + template.title);
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle)) return;
            string localFile = Path.Combine(settings.TEMPPATH, template.filename);
            // A copy already in the temp folder is reused without downloading; a negative download
            // result shows the error with the file name and stops before the report type changes.
            if (!File.Exists(localFile) &&
                JalmetixQRC.ExternFunctions.pqr_DownloadFileFromVirtualFolder(settings.Hhandle.GetHandle, template.filename, "", "ReportTemplates", settings.TEMPPATH) < 0)
            {
                new frmDialog(String.Format(Functions.GetString(321), template.filename)).ShowDialog();
                return;
            }
            // rptType becomes Self before setupReportControls and setEditUCVisibility, which read
            // it to show the editor.
            rptType = rptSelectType.Self;
            setupReportControls();
            setEditUCVisibility(true);
            m_Template = true;
            m_ReportSigned = false;
            m_allowSign = template.AllowStatusUpdate;
            m_docName = template.fileDesc;
            // A TXT template stays TXT; every other file type is saved as RTF.
            m_FileType = ReadingPanelPriors.GetFileType(template.filename) == "TXT" ? "TXT" : "RTF";
            ReportingUCBtnBeforeSign();
            m_CurrentReportExist = false;
            LoadFileInRichTextBox(localFile, true, template.fileDesc);
            // Set after the load, so the new template counts as unsaved whatever the load left,
            // and CanClose will offer to save it.
            m_CurrentReportSaved = false;
            DisplayTemplateRelatedControl(false);
        }
        #endregion
    }
}
