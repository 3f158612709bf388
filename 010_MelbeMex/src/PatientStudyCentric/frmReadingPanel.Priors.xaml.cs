/*
 * Drives the report and prior-study area of the reading panel window. It shows or hides the report
 * tools (generate, dictation, SRI, template) based on user rights and report settings. It moves
 * the user through prior studies with a dropdown and rebuilds the row of report buttons for the
 * chosen study. A dropdown selection calls RefreshPriorReport, which maps the display text to a
 * study key through m_selectedStudy, fills m_reportNamePath via CreateStudyButtonList, and adds
 * one radio button per entry to ReportWrapPanel. setRPTFocusForCarouselAndTimeline then flags the
 * matching carousel and timeline items. For a prior whose files have not been fetched yet, the
 * file details are pulled through getDataFromPQR and copied into the m_Report entries before the
 * buttons are built.
 */
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using DataTable = System.Data.DataTable;
using DataView = System.Data.DataView;
using Image = System.Windows.Controls.Image;
using RadioButton = System.Windows.Controls.RadioButton;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        /// <summary>
        /// Sets each report tool's visibility from the rights checks in Common and from
        /// m_reportsettings. realStatus is only compared to "Rpt Delivered", which blocks the
        /// template tool.
        /// </summary>
        private void SetReportButtonVisibility(string realStatus)
        {
            Logger.Instance.WriteToLogInformation("SetReportButtonVisibility");
            // The report type grid is shown no matter which rights or settings apply.
            reportTypeGrid.Visibility = System.Windows.Visibility.Visible;

            // Generate needs reading or tech rights and self-reporting enabled.
            if ((MelbeMex.AppClass.Common.isReadingRights() || MelbeMex.AppClass.Common.isTechRights()) && m_reportsettings.bSelfreport)
                this.btnReportGenerate.Visibility = Visibility.Visible;
            else
            {
                this.btnReportGenerate.Visibility = Visibility.Collapsed;
                // The else branch is reached with self-reporting on only when the user has neither
                // reading nor tech rights, so the self-report label appears for exactly that case.
                if (!MelbeMex.AppClass.Common.isReadingRights() && m_reportsettings.bSelfreport)
                    lblselfreport.Visibility = Visibility.Visible;
            }

            // The final else below belongs to this outer if, so dictation is hidden when it is
            // disabled in the report settings, and also when the user lacks both reading and tech
            // rights.
            if (m_reportsettings.bDictation)
                if (MelbeMex.AppClass.Common.isReadingRights() || MelbeMex.AppClass.Common.isTechRights())
                {
                    if (settings.SpeechMikeInstanceID <= 0) m_utSpeechMike.bSetInitial = true;
                    if (m_reportsettings.bPhilipSpeechMic && settings.SpeechMikeInstanceID <= 0 && !m_utSpeechMike.bSetInitial)
                    {
                        // In this branch the four dictation labels and their grid replace the
                        // dictation button, and m_DragonInstalled is cleared.
                        lbldic1.Visibility = Visibility.Visible;
                        lbldic2.Visibility = Visibility.Visible;
                        lbldic3.Visibility = Visibility.Visible;
                        lbldic4.Visibility = Visibility.Visible;
                        DicGrid.Visibility = Visibility.Visible;
                        this.btnDictation.Visibility = Visibility.Collapsed;
                        m_DragonInstalled = false;
                    }
                    else this.btnDictation.Visibility = Visibility.Visible;
                }
                else this.btnDictation.Visibility = Visibility.Collapsed;
            else this.btnDictation.Visibility = Visibility.Collapsed;

            // SRI is shown only when enabled in the report settings and the user has reading or
            // tech rights.
            if (m_reportsettings.bSRI && (MelbeMex.AppClass.Common.isReadingRights() || MelbeMex.AppClass.Common.isTechRights())) this.btnSRI.Visibility = Visibility.Visible;
            else this.btnSRI.Visibility = Visibility.Collapsed;

            if (!m_reportsettings.btemplate) this.btnTemplate.Visibility = Visibility.Collapsed;
            else
            {
                // A delivered (signed) report blocks templates even for users with full rights.
                if (realStatus != "Rpt Delivered" && (MelbeMex.AppClass.Common.isReadingRights() || MelbeMex.AppClass.Common.isTechRights()))
                {
                    this.btnTemplate.Visibility = Visibility.Visible;
                    lblTemp.Content = "";
                    lblTemp.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btnTemplate.Visibility = Visibility.Collapsed;
                    // The else branch runs when the report is delivered or the rights are missing.
                    // The delivered message wins when both hold, so exactly one of the two
                    // messages is set before the label is shown.
                    if (realStatus == "Rpt Delivered")
                        lblTemp.Content = "Cannot use template. The report has been signed";
                    else if (!MelbeMex.AppClass.Common.isReadingRights() && !MelbeMex.AppClass.Common.isTechRights())
                        lblTemp.Content = "Not enough rights for template";
                    lblTemp.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Shows or hides the template type and description labels and combos together, so they
        /// never get out of step.
        /// </summary>
        private void DisplayTemplateRelatedControl(bool display)
        {
            Logger.Instance.WriteToLogInformation("DisplayTemplateRelatedControl");
            lbltemplatetype.Visibility = display ? Visibility.Visible : Visibility.Collapsed;
            comboTemplateTypeCombo.Visibility = display ? Visibility.Visible : Visibility.Collapsed;
            lbltemplatedesc.Visibility = display ? Visibility.Visible : Visibility.Collapsed;
            comboTemplateDescription.Visibility = display ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Steps back one prior and stops at index 0. Setting SelectedIndex raises
        /// PriorsDropDown_SelectionChanged, which does the refresh.
        /// </summary>
        private void btnBackward_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnBackward_Click");
            int index = PriorsDropDown.SelectedIndex;
            if (index >= 1)
            {
                PriorsDropDown.SelectedIndex = index - 1;
            }
        }

        /// <summary>
        /// Steps forward one prior and stops at the last item. With an empty list the bound is -1,
        /// so index -1 does nothing.
        /// </summary>
        private void btnForward_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnForward_Click");
            int index = PriorsDropDown.SelectedIndex;
            if (index < PriorsDropDown.Items.Count - 1)
            {
                PriorsDropDown.SelectedIndex = index + 1;
            }
        }

        /// <summary>
        /// Opens the peer review dialog modally and copies its result back onto hc. Subscribers to
        /// GridWithConstFilterEvent then receive hc; the null check skips this when nobody is
        /// attached.
        /// </summary>
        private void PeerReview_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("PeerReview_Click");
            PeerReview pr = new PeerReview(hc);
            pr.ShowDialog();
            hc.Review = pr.review;
            if (null != GridWithConstFilterEvent)
            {
                GridWithConstFilterEvent(hc);
            }
        }

        /// <summary>
        /// A left click opens the button's own context menu, so retrieve options come from the menu
        /// set on DicomRetrieve.
        /// </summary>
        private void DicomRetrieve_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("DicomRetrieve_Click");
            ContextMenuService.GetContextMenu(DicomRetrieve).IsOpen = true;
        }

        private void DicomRetrieve_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-button press as handled so it goes no further along the route.
            e.Handled = true;
        }

        /// <summary>
        /// Fetches all priors on a thread-pool task and runs the completion handler on uiScheduler,
        /// so it can touch the controls.
        /// </summary>
        private void allBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("allBtn_Click");

            // Returns at once when m_AllBtnPressed is already set or the server handle fails
            // validation; the labels and buttons are then left as they are.
            if (m_AllBtnPressed) return;
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle)) return; //check the server connection

            allBtn.Content = Functions.GetString("resFetching");
            btnAllPriors.ToolTip = Functions.GetString("resFetching");

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                timelineAll_DoWork();
            }, CancellationToken.None, TaskCreationOptions.None, System.Threading.Tasks.TaskScheduler.Default).ContinueWith(task =>
            {
                // Task.IsCompleted is also true for a faulted or cancelled task, so
                // timelineAll_RunWorkerCompleted runs however timelineAll_DoWork ended.
                if (task.IsCompleted)
                {
                    timelineAll_RunWorkerCompleted();
                }
            }, uiScheduler);

            // Both buttons are disabled after the task has been queued, so the work may already be
            // running when they grey out.
            allBtn.IsEnabled = false;
            btnAllPriors.IsEnabled = false;
        }

        /// <summary>
        /// Flags the carousel and timeline items for studykey with RPTInFocus and clears the flag
        /// on all others. It then extends the timeline highlight to every timeline item that shares
        /// the focused item's StudyDateTime.
        /// </summary>
        private void setRPTFocusForCarouselAndTimeline(string studykey)
        {
            Logger.Instance.WriteToLogInformation("setRPTFocusForCarouselAndTimeline");

            // ToList iterates a copy of the collection, but the items are the same objects, so the
            // flags land on the bound data.
            foreach (CarouselData item in m_CarouselData.ToList())
            {
                item.RPTInFocus = item.StudyKey.Equals(studykey) ? true : false;
            }

            foreach (CarouselData item in m_timelineData.ToList())
            {
                item.RPTInFocus = item.StudyKey.Equals(studykey) ? true : false;
            }

            // RPTInFocus_Timeline is cleared on every timeline item before being set again, so no
            // highlight is left over from an earlier selection.
            m_timelineData.ToList().Select(item => item).ToList().ForEach((item) => { item.RPTInFocus_Timeline = false; });
            var m_selectedItem = m_timelineData.ToList().FirstOrDefault(y => y.RPTInFocus);

            if (m_selectedItem != null && m_selectedItem.RPTInFocus)
            {
                // Items are matched on the first focused item's StudyDateTime. For example, two
                // timeline entries at the same date and time both get RPTInFocus and
                // RPTInFocus_Timeline, even if only one has the matching key.
                foreach (CarouselData item in m_timelineData.ToList().Where(x => x.StudyDateTime.Equals(m_timelineData.ToList().First(y => y.RPTInFocus).StudyDateTime)))
                {
                    item.RPTInFocus_Timeline = true;
                    item.RPTInFocus = true;
                    // For the current study, outside prior initialisation, reaching the item with
                    // the same accession reloads the SRI preview and turns it on. The break means
                    // later items at that date and time are not flagged.
                    if (m_selectedItem.CurrentStudy && !initializingPriors && m_selectedItem.Accession == item.Accession)
                    {
                        ReloadSRIpreview(true, null, iReportEnum);
                        if (m_utSRI != null)
                        {
                            m_utSRI.isPreviewOn = true;
                            m_utSRI.tbrPreview.Refresh();
                        }
                        break;
                    }
                }
            }

            // DataContext is reassigned only when the reference differs, so the bindings are not
            // reset on every call.
            if (TimeLine.DataContext != m_timelineData) TimeLine.DataContext = m_timelineData;
            if (xamCarousel_Timeline.DataContext != m_CarouselData) xamCarousel_Timeline.DataContext = m_CarouselData;
        }

        /// <summary>
        /// Opens a single frmShowPriors window for this patient, or brings the open one to the
        /// front. Nothing opens when PriorsData.LoadData returns null or no rows.
        /// </summary>
        private void btnLaunchPriors_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("btnLaunchPriors_Click");
            m_dv = PriorsData.LoadData(hc.MRN, hc.Owner, hc.StudyKey, hc.StudyDateTime);
            if (m_dv == null || m_dv.Count == 0) return;
            // formShowPriors is checked and created inside the lock. It is set back to null by
            // FormShowPriors_Closed, which lets the next click create a new window.
            lock (this)
            {
                if (formShowPriors == null)
                {
                    formShowPriors = new frmShowPriors("DoubleClick");
                    formShowPriors.bLaunchReadingPanel = false;
                    // The prior window gets its own DataView over the same table, so its sorting
                    // and filtering do not change m_dv.
                    formShowPriors.dv = new DataView(m_dv.Table);
                    formShowPriors.logoutBtnClickEvent = logoutBtnClickEvent;
                    formShowPriors.ServerSelectedItemChangedEvent = ServerSelectedItemChangedEvent;
                    formShowPriors.settingsBtnClickEvent = settingsBtnClickEvent;
                    formShowPriors.hc = hc;
                    // The prior window calls SetPriorData through RefreshDataInReadingPanel to
                    // push data back into this panel.
                    formShowPriors.RefreshDataInReadingPanel = this.SetPriorData;
                    formShowPriors.iModality = iModality;
                    CloseShowPriors = new Action(formShowPriors.Close);
                    formShowPriors.Closed += FormShowPriors_Closed;
                    formShowPriors.Show();
                }
                else
                {
                    formShowPriors.BringIntoView();
                    formShowPriors.Focus();
                }
            }
            // yearBack is reset from the general report-years setting whether a new window was
            // created or an open one was focused.
            yearBack.maskedText.Value = MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.reportyears;
        }

        private void FormShowPriors_Closed(object sender, EventArgs e)
        {
            Logger.Instance.WriteToLogInformation("FormShowPriors_Closed");
            formShowPriors = null;
        }

        /// <summary>
        /// Ignores cleared selections and changes made while skipPriorsDropDownSelectionChanges is
        /// set. Any exception here is swallowed.
        /// </summary>
        private void PriorsDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("PriorsDropDown_SelectionChanged");
            if (PriorsDropDown.SelectedIndex < 0 || skipPriorsDropDownSelectionChanges) return;
            try
            {
                if (priorSequenceBox.Visibility == System.Windows.Visibility.Collapsed) priorSequenceBox.Visibility = Visibility.Visible;
                // When the combo's Text already equals the newly selected item's string, nothing
                // is refreshed.
                string oldItem = PriorsDropDown.Text;
                string item = (sender as System.Windows.Controls.ComboBox).SelectedItem.ToString();
                if (oldItem.Equals(item)) return;

                // The report buttons are refreshed before the null checks below, so they update
                // even when no carousel data or study map exists.
                RefreshPriorReport(item);
                if (m_CarouselData == null || m_selectedStudy == null) return;

                string studykey = m_selectedStudy[item];
                // m_selectedReportStdKey keeps the dropdown text, not the study key that
                // m_selectedStudy maps it to.
                m_selectedReportStdKey = item;
                setRPTFocusForCarouselAndTimeline(studykey);

                if (m_utSRI != null)
                {
                    // When the SRI preview toggle is on, the left-side report counts as loaded
                    // only for the current study. Choosing another study turns the preview off and
                    // clears the flag.
                    if (m_utSRI.tbrPreview.IsChecked.GetValueOrDefault())
                    {
                        m_utSRI.LeftSideReportLoaded = true;
                        if (studykey != hc.StudyKey)
                        {
                            m_utSRI.tbrPreview.IsChecked = false;
                            m_utSRI.LeftSideReportLoaded = false;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends one ReportNamePath per report to m_reportNamePath, numbering them from count. It
        /// does nothing when the list has not been created by RefreshPriorReport.
        /// </summary>
        private void CreateStudyButtonList(IEnumerable<ReportForDisplay> RptList, string type, int count)
        {
            Logger.Instance.WriteToLogInformation("CreateStudyButtonList");

            if (m_reportNamePath == null)
                return;

            var occurrences = new Dictionary<string, int>();

            foreach (ReportForDisplay tr in RptList)
            {
                ReportNamePath reportNamePath = new ReportNamePath();
                reportNamePath.type = type;
                // The running number goes to tolNumber for RPT and to wmaNumber for WMA; IMG, HTM
                // and any other type use imgNumber.
                if (type.Equals("RPT"))
                    reportNamePath.tolNumber = count;
                else if (type.Equals("WMA"))
                    reportNamePath.wmaNumber = count;
                else
                    reportNamePath.imgNumber = count;
                reportNamePath.FileNameOnServer = tr.FileNameOnServer;

                // The button label is the description cut to 15 characters, "<No Desc>" when it is
                // empty, and always "IMG" for images.
                var reportName = tr.FileDesc == "" ? "<No Desc>" : tr.FileDesc.Length>15 ? tr.FileDesc.Substring(0,15)  : tr.FileDesc;
                if (type.Equals("IMG"))
                    reportName = "IMG";

                // Repeated labels get a per-label counter, so "Chest", "Chest", "" become
                // "Chest1", "Chest2", "<No Desc>1". The counter restarts with each call, so
                // separate calls can produce the same label.
                if (!occurrences.ContainsKey(reportName))
                    occurrences.Add(reportName, 1);
                else
                    occurrences[reportName]++;

                reportNamePath.reportFakeName = reportName + occurrences[reportName]; 
                reportNamePath.FileName = tr.FileName;
                reportNamePath.StudyParameters = tr.StudyParameters;
                reportNamePath.iCreatedDate = tr.iCreatedDate;
                reportNamePath.iCreatedTime = tr.iCreatedTime;
                reportNamePath.szCreatedBy = tr.szCreatedBy;

                m_reportNamePath.Add(reportNamePath);
                // Only the local copy of count advances. The caller has to add the item count
                // itself when several calls share one numbering.
                count++;
            }
        }

        /// <summary>
        /// Rebuilds the report buttons for the dropdown entry PriorsDropDownItem. With buttonsOnly
        /// false it then raises the click on a report button. It returns silently during logout or
        /// when the entry has no study key.
        /// </summary>
        private void RefreshPriorReport(string PriorsDropDownItem, bool buttonsOnly = false)
        {
            Logger.Instance.WriteToLogInformation("RefreshPriorReport");
            if (SyroTec.Settings.settings.InLogout) return;
            try
            {   
                if (!m_selectedStudy.ContainsKey(PriorsDropDownItem))
                    return;
                
                // m_priorStudykey is a field, so other handlers see which study the buttons belong
                // to.
                m_priorStudykey = m_selectedStudy[PriorsDropDownItem];

                if (!m_priorStudykey.Equals(hc.StudyKey))
                {
                    lblLeft.Content = Functions.GetString("resRelrpt");
                }
                else
                {
                    lblLeft.Content = Functions.GetString("resCurrpt");
                }

                // A fresh list is created on every refresh, so CreateStudyButtonList never appends
                // to the buttons of the previous study.
                m_reportNamePath = new List<ReportNamePath>();
                int count = 1;

                // The wet notes button uses the configured colours when the study has notes and
                // the theme resources otherwise.
                if (HasStudyNotesPrior())
                {
                    wetNotesBtn.Foreground = new SolidColorBrush(MelbeMex.AppClass.PCLayoutINI.Appearance.Instance.WetNotes_Fore);
                    wetNotesBtn.Background = new SolidColorBrush(MelbeMex.AppClass.PCLayoutINI.Appearance.Instance.WetNotes_Back);
                }
                else
                {
                    wetNotesBtn.Foreground = (SolidColorBrush)FindResource("foregroundLight");
                    wetNotesBtn.Background = (SolidColorBrush)FindResource("freshGradDarkNew");
                }

                // Current study: reports are grouped by file type. When bDictationFiles is set,
                // only audio buttons are built.
                if (m_priorStudykey.Equals(hc.StudyKey))
                {
                    var pdfreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && (item.FileType.Equals("PDF")));
                    var wordreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && (item.FileType.Equals("DOC") || item.FileType.Equals("DOCX")));
                    var txtreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && (item.FileType.Equals("RTF") || item.FileType.Equals("TXT")));
                    var audioreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && item.FileType.Equals("WMA"));
                    var imgreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && item.FileType.Equals("PICTURE"));
                    var htmreport = m_Report.Where(item => item.StudyKey.Equals(hc.StudyKey) && item.FileType.Equals("HTM"));
                    if (MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.bDictationFiles)
                    {
                        count = 1;
                        CreateStudyButtonList(audioreport, "WMA", count);
                    }
                    else
                    {                        
                        // PDF, Word and text reports share one running number in that order. Two
                        // PDFs and one DOC give tolNumber 1, 2 and 3; audio, image and HTM each
                        // restart at 1.
                        foreach (var x in new IEnumerable<ReportForDisplay>[] { pdfreport, wordreport, txtreport })
                        {
                            CreateStudyButtonList(x, "RPT", count);
                            count += x.Count();
                        }
                        count = 1;
                        CreateStudyButtonList(audioreport, "WMA", count);
                        count = 1;
                        CreateStudyButtonList(imgreport, "IMG", count);
                        count = 1;
                        CreateStudyButtonList(htmreport, "HTM", count);
                    }
                }
                else
                {
                    count = 1;
                    // Prior study: results are looked up under the study key plus "|0". An empty
                    // FileName on the first entry means the files have not been fetched yet.
                    var key = m_priorStudykey + "|0";

                    if (string.IsNullOrEmpty(m_ReportResults[key][0].FileName))
                    {

                        var rClassesInner = new List<ReportClass>(m_ReportResults[key]);
                        // The fetch fills a copy of the array, using ReadingPanelData2 when it is
                        // not null and ReadingPanelData otherwise.
                        var filesRetrieved = (ReadingPanelData2 ?? ReadingPanelData).getDataFromPQR(m_priorStudykey, rClassesInner, m_allReportResults);
                        // With more than one file the fetched array is always stored and the
                        // display list rebuilt. With exactly one, this happens only when rptType
                        // is Self or NotLoad.
                        if (filesRetrieved > 1)
                        {
                            m_ReportResults[key] = rClassesInner.ToArray();
                            getReportForDisplay(m_selectedStudy);
                        }
                        else if(filesRetrieved == 1)
                        {
                            if (rptType == rptSelectType.Self || rptType == rptSelectType.NotLoad)
                            { 
                                m_ReportResults[key] = rClassesInner.ToArray();
                                getReportForDisplay(m_selectedStudy);
                            }
                        }

                        var reportsForDisplayUnfiltered = m_Report.Where(itm => itm.StudyKey.Equals(m_priorStudykey)).ToList();

                        // Copies the fetched file details into the first filesRetrieved display
                        // entries for this study, position by position. This relies on both lists
                        // being in the same order.
                        for (int j = 0; j < filesRetrieved; j++)
                        {
                            reportsForDisplayUnfiltered[j].FileName = m_ReportResults[key][j].FileName;
                            reportsForDisplayUnfiltered[j].FileNameOnServer = m_ReportResults[key][j].FileNameOnServer;
                            reportsForDisplayUnfiltered[j].FileType = m_ReportResults[key][j].FileType;
                            reportsForDisplayUnfiltered[j].FileDesc = m_ReportResults[key][j].FileDesc;
                            reportsForDisplayUnfiltered[j].sSignedAccountID = m_ReportResults[key][j].sSignedAccountID;
                            reportsForDisplayUnfiltered[j].sSignedTimeStamp = m_ReportResults[key][j].sSignedTimeStamp;
                            reportsForDisplayUnfiltered[j].sSignedBy = m_ReportResults[key][j].sSignedBy;
                            reportsForDisplayUnfiltered[j].sControlFileName = m_ReportResults[key][j].sControlFileName;
                            reportsForDisplayUnfiltered[j].sFuture = m_ReportResults[key][j].sFuture;
                            reportsForDisplayUnfiltered[j].StudyParameters = m_ReportResults[key][j].StudyParameters;
                            reportsForDisplayUnfiltered[j].iCreatedDate = m_ReportResults[key][j].iCreatedDate;
                            reportsForDisplayUnfiltered[j].iCreatedTime = m_ReportResults[key][j].iCreatedTime;
                            reportsForDisplayUnfiltered[j].szCreatedBy = m_ReportResults[key][j].szCreatedBy;
                        }
                    }

                    // Prior report files other than WMA, PICTURE and HTM are split into signed
                    // (non-empty sSignedTimeStamp) and unsigned. Entries of the current study are
                    // excluded.
                    var txtreport = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                       !item.FileType.Equals("WMA") && !item.FileType.Equals("PICTURE") && !item.FileType.Equals("HTM") && item.sSignedTimeStamp != "");
                    var txtreportunsigned = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                       !item.FileType.Equals("WMA") && !item.FileType.Equals("PICTURE") && !item.FileType.Equals("HTM") && item.sSignedTimeStamp == "");

                    List<ReportForDisplay> adds = new List<ReportForDisplay>();
                    if (txtreport != null)
                    {
                        // Signed reports whose description contains "[ADD]" are placed first,
                        // followed by the other signed reports.
                        var temp = txtreport.Where(x => x.FileDesc.Contains("[ADD]"));
                        adds = temp != null ? temp.ToList() : adds;

                        var temp1 = txtreport.Where(x => !x.FileDesc.Contains("[ADD]"));
                        if (temp1 != null)
                        {
                            foreach (var item in temp1)
                                adds.Add(item);
                        }
                    }

                    // When bDictationFiles is set, only audio buttons are built for the prior.
                    if (MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.bDictationFiles)
                    {
                        count = 1;
                        var priorstudywav = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                            item.FileType.Equals("WMA"));
                        CreateStudyButtonList(priorstudywav, "WMA", count);
                    }
                    else
                    {
                        // Union keeps the signed reports first and then the unsigned ones, all in
                        // one RPT numbering from 1.
                        CreateStudyButtonList(adds.Union(txtreportunsigned), "RPT", count);
                        count = 1;
                        var priorstudyaudio = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                            item.FileType.Equals("WMA"));
                        CreateStudyButtonList(priorstudyaudio, "WMA", count);
                        count = 1;
                        var priorstudyimg = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                            item.FileType.Equals("PICTURE"));
                        CreateStudyButtonList(priorstudyimg, "IMG", count);
                        count = 1;
                        var priorstudyhtm = m_Report.Where(item => item.StudyKey.Equals(m_priorStudykey) && !item.StudyKey.Equals(hc.StudyKey) &&
                            item.FileType.Equals("HTM"));
                        CreateStudyButtonList(priorstudyhtm, "HTM", count);
                    }
                }

                // The panel is emptied and refilled in m_reportNamePath order, so button positions
                // follow the order in which the lists were built.
                ReportWrapPanel.Children.Clear();

                foreach (var tr in m_reportNamePath)
                {
                    ReportWrapPanel.Children.Add(CreateButton(tr.reportFakeName));
                }
                ReportWrapPanel.Refresh();

                // For the current study an unchecked wet notes button is checked. For a prior, an
                // unchecked button runs wetNotesBtn_Click with null arguments. A checked button is
                // left alone.
                if (!wetNotesBtn.IsChecked.Value && m_priorStudykey.Equals(hc.StudyKey))
                    wetNotesBtn.IsChecked = true;

                else if (!wetNotesBtn.IsChecked.Value)
                    wetNotesBtn_Click(null, null);

                // buttonsOnly lets a caller redraw the buttons without raising a report button
                // click.
                if (!buttonsOnly) RaiseReportWrapPanelButtonClick();

            }
            catch (OfflineDataException ex)
            {
                // Offline data shows a three-line dialog only when the exception asks for it.
                // Other exceptions are logged and not rethrown.
                if (ex.shouldShowError())
                {
                    new SyroTec.Common.frmDialog(Functions.GetString("resOfflineData1") + Environment.NewLine + Functions.GetString("resOfflineData2") + Environment.NewLine + Functions.GetString("resOfflineData3")).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteUnhandledException("RefreshPriorReport", ex);
            }
        }

        /// <summary>
        /// Builds a report RadioButton whose label and tooltip are the generated name, styled with
        /// "reportBtn" and wired to ReportButton_Click. FindResource throws if the style cannot be
        /// found.
        /// </summary>
        private RadioButton CreateButton(string Name)
        {
            Logger.Instance.WriteToLogInformation("CreateButton");
            RadioButton btn = new RadioButton();
            btn.Content = Name;
            btn.ToolTip = Name;
            btn.Style = (Style)FindResource("reportBtn");
            btn.Margin = new Thickness(6, 0, 0, 0);
            btn.Click += new System.Windows.RoutedEventHandler(ReportButton_Click);
            btn.Refresh();
            return btn;
        }

        /// <summary>
        /// Stores in LastReportBtn_Index the position of the first RadioButton whose text equals
        /// the name. It leaves the index unchanged when there is no match, and only the first of
        /// any repeated labels is found.
        /// </summary>
        private void findReportBtnIndex(string ReprtFakeName)
        {
            Logger.Instance.WriteToLogInformation("findReportBtnIndex");
            if (ReportWrapPanel.Children.Count > 0)
            {
                for (int i = 0; i < ReportWrapPanel.Children.Count; i++)
                {
                    var report = ReportWrapPanel.Children[i];
                    if (report.GetType() == typeof(RadioButton) && ((RadioButton)report).Content.ToString().Equals(ReprtFakeName))
                    {
                        LastReportBtn_Index = i;
                        break;
                    }
                }
            }
        }
    }
}
