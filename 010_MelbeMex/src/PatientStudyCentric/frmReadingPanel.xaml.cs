/*
 * Part of the reading-panel window that shows a study's report area together with a dashboard bar
 * and a preview page. The parameterless constructor builds the shared result collections, loads
 * the XAML, caps the window height to the screen and wires the dashboard bar. The data constructor
 * chains to it, then attaches the study, its files and the read-only peer-review flag, and binds
 * Ctrl+Shift+S to signing only when editing is allowed. Display and SingleMonitorChecks size the
 * window against the main window or half the screen before showing it. The home button reverses
 * this: it hands its bounds back to the main window, then closes itself on the dispatcher.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Size = System.Drawing.Size;
using Path = System.IO.Path;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Windows.Input;
using Application = System.Windows.Application;
using Label = System.Windows.Controls.Label;
using Clipboard = System.Windows.Forms.Clipboard;
using MenuItem = System.Windows.Controls.MenuItem;
using SRExchange;
using Image = System.Windows.Controls.Image;
using Orientation = System.Windows.Controls.Orientation;
using System.Drawing;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Runtime.Remoting.Lifetime;
using System.Threading.Tasks;
using System.Windows.Shapes;
using System.Windows.Markup;
using DataRow = System.Data.DataRow;
using SyroTec.Settings;
using SyroTec.Common;
using MelbeMex.AppClass;
using MelbeMex.User_Control;

namespace MelbeMex.PatientStudyCentric {
    /// <summary>
    /// Interaction logic for ReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : System.Windows.Window, ILockableInterface {
        ////////////////////////////////////////////////////////////////////////////////////////////
        #region members, events, properties and constructor
        ////////////////////////////////////////////////////////////////////////////////////////////

        private string m_DiagCodeOld = string.Empty;

        /// <summary>
        /// Report lists kept for display; m_CurrentStudyReport is held apart from the full m_Report
        /// list.
        /// </summary>
        private List<ReportForDisplay> m_Report;
        private List<ReportForDisplay> m_CurrentStudyReport;

        private DataView m_dv;
        private DataRow[] m_drs;
        private ReadingPanelPriors ReadingPanelData, ReadingPanelData2;


        private string m_ReportFileName = string.Empty;
        private string m_reportName = string.Empty;
        private string m_FileType = string.Empty;
        private string m_ReportFullPath = string.Empty;

        private string m_sTimeStamp = string.Empty;

        private string m_docName = string.Empty;

       private string m_selectedReportStdKey = string.Empty;

        private string AutoSavedRpt1 = string.Empty;
        private string AutoSavedRpt2 = string.Empty;
        private string Auto_sri = string.Empty;

        private PCLayoutINI.Report m_reportsettings = PCLayoutINI.Report.Instance;
        private ProfileINI m_profile = ProfileINI.Instance;

        private int m_AutoSaveTime = 20;
        private int m_ImageRetrieveTimeMin = 1;

        private Dictionary<string, string> m_selectedStudy;
        private Dictionary<string, string> m_allstudy;
        /// <summary>
        /// These four result dictionaries are static, so all reading-panel instances share them;
        /// the constructor reassigns two of them, which replaces what any other open instance was
        /// using.
        /// </summary>
        private static Dictionary<string, ReportClass[]> m_ReportResults;
        private static Dictionary<string, ReportClass[]> m_allReportResults;
        private static Dictionary<string, ReportStudyClass> m_ReportStudyResults;
        private static Dictionary<string, ReportStudyClass> m_allReportStudyResults;

        private Dictionary<string, ReportStudyClass> m_TimelineStudy;
        private Dictionary<string, ReportStudyClass> m_AllTimelineStudy;

        private Dictionary<string, ReportTemplateClass> m_ReportTemplate;

        /// <summary>
        /// Starts true, so a panel where nothing has been written yet counts as saved.
        /// </summary>
        private bool m_CurrentReportSaved = true;
        private bool m_OpenDictation;
        private bool m_BatchSign;
        private int saveReportDigRet;
        private bool m_allowSign = true;
        private bool m_reportTypeFirst = true;

        internal SyroTec.Settings.settings.ReportEnum iReportEnum;

        private bool Template_VirtualFolder;

        private bool m_SupportPrivateNotes;
        private bool m_FollowupDisplay;
        private bool m_DiagCodeDisplay;
        private ObservableNodeList DiagCodeSource;
        private bool m_ReportSigned;
        private bool m_Amend;
        private bool m_Template;
        private bool m_selectReportTemplate;
        private bool m_selectReportType;
        /// <summary>
        /// Fixed filler strings: 90 and 75 asterisks, and three spaces.
        /// </summary>
        private readonly string star = new string('*', 90);
        private readonly string star2 = new string('*', 75);
        private readonly string space = new string(' ', 3);
        private readonly string sDiagCode = "CODE:";
        private readonly string strDictatedby =  "Dictated by: ";
        private string m_gPublic = string.Empty;
        private string m_gPrivate = string.Empty;

        private DispatcherTimer m_Stat_ASAP_Timer;
        private DispatcherTimer m_CheckWordCloseTimer;

        private DispatcherTimer m_StatusChangeNotifyTimer;

        private ReportingEdit _uc;

        private System.Threading.Timer m_ReportBankTimer;

        private string m_DefaultTemplateType = string.Empty;

        private string m_RichtextControlOriText = string.Empty;

        private string m_priorStudykey = string.Empty;

        private DataTable m_dtReportBank = new DataTable();

        /// <summary>
        /// Lock object for the shared state that decides whether an SRI report exists.
        /// </summary>
        private object _sriExistsLock = new object();

        private List<ReportNamePath> m_reportNamePath;

        private TaskScheduler uiScheduler;

        private ObservableCollection<CarouselData> m_CarouselData = new ObservableCollection<CarouselData>();
        private ObservableCollection<CarouselData> m_timelineData = new ObservableCollection<CarouselData>();

        /// <summary>
        /// Setting the editor also gives it a back-reference to this panel; assigning null only
        /// clears the field and leaves the old editor's ownerReadingPanel untouched.
        /// </summary>
        public ReportingEdit uc {
            get {
                return _uc;
            }
            set {
                _uc = value;
                if (_uc != null) {
                    _uc.ownerReadingPanel = this;
                }
            }
        }

        /// <summary>
        /// Subscriptions are passed straight to the preview page's ILockableInterface events. If
        /// preview is null when a handler is added, the handler is not stored anywhere and never
        /// fires. Handlers stay on whichever preview object existed at subscribe time.
        /// </summary>
        public event EventHandler SetReadOnly {
            add {
                if( preview != null) {
                    ((ILockableInterface)preview).SetReadOnly += value;
                }
            }
            remove {
                if( preview != null) {
                    ((ILockableInterface)preview).SetReadOnly -= value;
                }
            }
        }
        public event EventHandler UnsetReadOnly {
            add {
                if( preview != null) {
                    ((ILockableInterface)preview).UnsetReadOnly += value;
                }
            }
            remove {
                if( preview != null) {
                    ((ILockableInterface)preview).UnsetReadOnly -= value;
                }
            }
        }

        private bool m_DragonInstalled;


        private bool m_CallShowForm;

        /// <summary>
        /// Only this class can set it, but other code can read whether the current report exists.
        /// </summary>
        public bool m_CurrentReportExist { get; private set; } = false;
        private List<string> Modlist;
        private DateTime m_dt1,m_dt2;
        private int m_ItemsPerPage;
        private int m_ActualItems;
        private int m_ReportHeight;
        private int m_totalReportHeight;
        private int m_nonEditRichTextLength;
        private double m_InitialPadding;
        private bool m_ImageRetrieved;
        private bool m_AllReportRetrieved;
        private bool m_AllBtnPressed;
        private bool m_ReportExist = false;
        private bool m_SelfReportExist = false;
        private bool m_SRIReportExist = false;

        private bool m_WordDocQuite;


        private string m_VRFilename = string.Empty;
        private string m_VRReportname = string.Empty;

        public previewpage preview { get; private set; }

        public string CurStudy_PCachePath { get; internal set; }

        private DisplaySelfReportingClass SelfReportDisplay;

        private Microsoft.Office.Interop.Word.Application word;

        private string sDictCreatedBy = "";
        private string sTransCreatedBy = "";

        private bool m_bSaveVR;

        private bool m_bSuspendReport;

        private bool m_bPrivateNotesChanged;

        private bool m_bPublicNotesChanged;

        public string FilterDesc = string.Empty;
        /// <summary>
        /// The file names are appended straight to settings.INIPath with no separator, so that path
        /// must already end with a directory separator.
        /// </summary>
        private string SRIiniPath = settings.INIPath + "33300000.ini";
        private string SRIRTFPath = settings.INIPath + "33300000.RTF";
        private ObservableCollection<string> _RemarksCollection = new ObservableCollection<string>();

        private PCLayoutINI.ReadingPanelToggleButton toggleButtonPosition;

        public settings.DashboardBarStatus DashboardBarStatus = settings.DashboardBarStatus.All;

        internal string _inifile = "";

        internal string _lastSignedIni = "";

        private List<SRIimage> imagesFiles = new List<SRIimage>();
        private bool _isNewRpt = true;
        private string _templateType = string.Empty;

        private int iDictCreatedDate;
        private int iDictCreatedTime;
        private int iTransCreatedDate;
        private int iTransCreatedTime;

        internal bool m_FromMailSlot;
        private bool m_bReceiveRestore;


        ////////////////////////////////////////////////////////////////////////////////////////////
        #region action events
        ////////////////////////////////////////////////////////////////////////////////////////////
        public bool dontCloseViewer = false;

        public Action<object, RoutedEventArgs> logoutBtnClickEvent;
        public Action<object, SelectionChangedEventArgs> ServerSelectedItemChangedEvent;

        public Action<object, RoutedEventArgs> settingsBtnClickEvent;
        public Action<String, String, String> UploadStudyImageEvent;
        public Action<StudyClass> GridWithConstFilterEvent;
        public Action HideFormEvent;
        public Action ShowFormEvent;
        public Action CloseShowPriors;

        #endregion

        internal StudyClass hc;
        internal SyroTec.Utils.StudyFiles studyFiles;
        public ulong iModality = 0;
        public csMailSlot MailSlot;
        public csMailSlot MailSlot_SRI;
        public csMailSlot MailSlot_ECG;
        public Func<string, List<DataRow>> GetRecordRptCreated;

        private SyroTec.ReportViewer.ViewWMA_NoLimit m_WMA;

        private Dictionary<string, string> diagCodeKV;

        private bool inReadOnlyPeerReviewMode;
        private bool allowImageViewer;
        private XYTPlayer xytPlayer;
        private string antFileName;

        private object lastFrameNavigate;
        private object firstFrameNavigate;
        private bool skipPriorsDropDownSelectionChanges;

        private Dictionary<string, AppClass.PCLayoutINI.DicomRetrieve> m_DicomRetrieve;

        private Label noPriorRpt;
        public bool called_pqr_GetJsfThumbnailsAsJpegFiles = false;

        private System.Threading.Tasks.Task _TF;

        private SRImain m_utSRI;
        private bool m_bLoadSRI;
        private rptSelectType rptType;
        private int LastReportBtn_Index;
        private bool initializingPriors;

        private bool bNoAddendumDoNotSave = false;

        public bool inAutoLogoff = false;

        internal SrExchange srExch;
        internal Dictionary<Report, string> rptsecLookup;

        internal ReportForDisplay curSRI;
        private List<string> logos;
        private IEnumerable<SRIpobObj> _signedSRIs;
        ZTable.OB currentOB;
        ZTable.OBDataDriven currentOBDD;
        public const string defReportInsightsKeyword = "review";
        private bool dontSaveSplitter;

        private frmShowPriors formShowPriors;
        private uint savedActionStatus = 0;
        private CarouselData menuItemCarouselData;
        private RptEntry m_ActiveMeasurementEntry;
        private List<RptEntry> graphableRPT;
        private List<RptEntry> graphableOBX;

        private List<ZScoreCache> zscoreCache;
        private bool embeddedImageDownloadError = false;

        private Infragistics.Windows.Controls.CarouselListBoxItem _current;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public frmReadingPanel() {
            // Captured before anything else, so tasks can later be scheduled back onto the thread
            // that built the window; the constructor therefore has to run on a thread with a
            // synchronization context.
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            m_OpenDictation = false;
            skipPriorsDropDownSelectionChanges = false;
            initializingPriors = false;
            this.m_selectedStudy = new Dictionary<string, string>();
            this.m_ReportTemplate = new Dictionary<string, ReportTemplateClass>();
            // m_ReportResults and m_ReportStudyResults are static, so this empties them for every
            // instance, not just this one.
            m_ReportResults = new Dictionary<string, ReportClass[]>();
            m_Report = new List<ReportForDisplay>();
            m_reportNamePath = new List<ReportNamePath>();
            m_ReportStudyResults = new Dictionary<string, ReportStudyClass>();

            // Read before InitializeComponent, so the flag is already set when the XAML loads.
            m_SupportPrivateNotes = SyroTec.Common.Functions.IsSupportPrivateNotes();

            InitializeComponent();

            AppClass.Common.DisableWindowAnimation(this, true);

            // The screen is found from the window's current bounds after InitializeComponent.
            // MaxHeight is that screen's working-area height plus 8; for example, a 1040-pixel
            // working area gives 1048.
            Screen currentScreen = Screen.FromRectangle(new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height));
            MaxHeight = currentScreen.WorkingArea.Height + 8;

            // The report-type area stays disabled until other code turns it on.
            reportTypeDock.IsEnabled = false;

            //for dashboard bar setup
            setDashboardbar();

            // The mask allows two digits and the constraint keeps the value in the 0–20 Int16
            // range, so an entry of 25 fits the mask but fails validation.
            yearBack.Mask = "99";
            ValueConstraint diagCode = new ValueConstraint();
            diagCode.MinInclusive = 0;
            diagCode.MaxInclusive = 20;
            diagCode.ValidateAsType = ValidateAsType.Integer16;
            yearBack.maskedText.ValueConstraint = diagCode;

            // The title prefix depends on the OEM flag; the reading-title suffix is the same in
            // both cases.
            if (SyroTec.Settings.settings.IsOEMExisted) {
                Title = SyroTec.Common.Functions.GetString("resLanviRioTitle") + ": " + SyroTec.Common.Functions.GetString("resJalmetixReadingTitle");
            } else {
                Title = SyroTec.Common.Functions.GetString("resMelbeMex") + ": " + SyroTec.Common.Functions.GetString("resJalmetixReadingTitle");
            }

            // The "no prior report" label is built once here so it can be reused and is not
            // rebuilt each time.
            noPriorRpt = new Label();
            noPriorRpt.Content = SyroTec.Common.Functions.GetString("resNoPriorReport");
            noPriorRpt.Style = (System.Windows.Style)FindResource("defaultLabel");
            // 16 points times 4/3 gives about 21.33 device-independent units, because WPF units
            // are 1/96 inch and points are 1/72 inch.
            noPriorRpt.FontSize = 16 * (4.0 / 3.0);
            noPriorRpt.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            noPriorRpt.Refresh();

        }

        /// <summary>
        /// Chains to the parameterless constructor, so collections, XAML and the dashboard bar
        /// exist first. Any exception is logged and swallowed, so the window may come back only
        /// partly set up.
        /// </summary>
        public frmReadingPanel(DataView dv, DataRow[] drs, StudyClass studyClass, bool readonlyReporting=false) : this() {
            try {
                SyroTec.Logger.Instance.WriteToLogInformation("fmReadingPanel constructor");
                m_dv = dv;
                m_drs = drs;
                hc = studyClass;
                // Study files are looked up with the global handle and the study's owner, UID and
                // date/time, and the result feeds the next two checks.
                studyFiles = SyroTec.Utils.JalmetixQRC.GetStudyFiles(settings.Hhandle, hc.Owner, hc.UID, hc.StudyDateTime);
                inReadOnlyPeerReviewMode = readonlyReporting;
                // The image viewer is allowed when the modality is supported or the study files
                // contain a JSF.
                allowImageViewer = XYTPlayer.IsSupportedModality(hc.Modality) || SyroTec.Utils.JalmetixQRC.HasJSF(studyFiles);
                antFileName = SyroTec.Utils.JalmetixQRC.GetAnnotationFile(studyFiles);

                // Signing shortcuts are registered only outside read-only peer review, so
                // Ctrl+Shift+S does nothing in that mode. Both bindings send SignCommand to
                // OnSignCommand.
                if (!inReadOnlyPeerReviewMode) {
                    CommandBindings.Add(new CommandBinding(SignCommand, OnSignCommand));
                    InputBinding sgn = new InputBinding(SignCommand, new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
                    InputBindings.Add(sgn);
                    CommandBinding cb = new CommandBinding(SignCommand);
                    cb.Executed += new ExecutedRoutedEventHandler(OnSignCommand);
                    CommandBindings.Add(cb);
                }

            } catch (Exception ex) {
                SyroTec.Logger.Instance.WriteException("fmReadingPanel constructor", ex);
            }
        }

        /// <summary>
        /// Runs synchronously on the window's dispatcher, so it can be called from any thread. The
        /// list form is hidden first unless the study list is flagged as open, and the window is
        /// sized before it is shown and activated.
        /// </summary>
        public void Display() {
            SyroTec.Logger.Instance.WriteToLogInformation("Display");
            Dispatcher?.Invoke(() => {
                if (this.HideFormEvent != null && !PCLayoutINI.Report.Instance.bStudyListOpen) {
                    this.HideFormEvent();
                }
                SingleMonitorChecks();
                Show();
                this.BringIntoView();
                Activate();
            });

        }

        /// <summary>
        /// Despite the name, the window is hidden, not minimized; this is queued at Render priority
        /// and waited for.
        /// </summary>
        private void Minimize() {
            SyroTec.Logger.Instance.WriteToLogInformation("Minimize");
            this.Dispatcher?.Invoke(() => {
                this.Hide();
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// The report-section lookup is rebuilt first, then the SRI preview is reloaded with the
        /// current report type.
        /// </summary>
        internal void pluralityChanged() {
            SyroTec.Logger.Instance.WriteToLogInformation("pluralityChanged");
            AssembleRptSecLookup();
            ReloadSRIpreview(true, null, iReportEnum, false);
        }

        /// <summary>
        /// In split-screen mode the window takes the left half of the work area at full height, for
        /// example 960 of 1920 pixels, and its minimum width is fixed at that value. Otherwise it
        /// copies the main window's bounds and state. With no main window and no split screen,
        /// nothing changes.
        /// </summary>
        private void SingleMonitorChecks() {
            SyroTec.Logger.Instance.WriteToLogInformation("SingleMonitorChecks");
            if (SyroTec.Settings.settings.bSplitScreen) {
                Width = 0.5 * SystemParameters.WorkArea.Width;
                MinWidth = this.Width;
                Height = SystemParameters.WorkArea.Height;
                Left = 0;
                Top = 0;
                WindowState = WindowState.Normal;
            } else if (Application.Current.MainWindow != null) {
                Height = Application.Current.MainWindow.Height;
                Width = Application.Current.MainWindow.Width;
                Left = Application.Current.MainWindow.Left;
                Top = Application.Current.MainWindow.Top;
                // When the main window is maximized, SetMaxEx is applied to this window before it
                // is itself maximized.
                if (Application.Current.MainWindow.WindowState == WindowState.Maximized) {
                    User_Control.dashBoardBarControl.SetMaxEx(this);
                    WindowState = WindowState.Maximized;
                } else {
                    WindowState = WindowState.Normal;
                }
            }
        }


        /// <summary>
        /// Static command handler. The sender is the window the binding was added to and is cast to
        /// frmReadingPanel, so the binding must stay on this window type.
        /// </summary>
        private static void OnSignCommand(object sender, ExecutedRoutedEventArgs e) {
            SyroTec.Logger.Instance.WriteToLogInformation("OnSignCommand");
            frmReadingPanel readingPanel = (frmReadingPanel)sender;

            if (e.Command == SignCommand) {
                readingPanel.btnSign_Click(sender, e);
            }
        }

        /// <summary>
        /// Signing needs all three: editing allowed, the selected report type is Self, and the
        /// editor's sign button enabled. Otherwise the click is ignored.
        /// </summary>
        private void btnSign_Click(object sender, RoutedEventArgs e) {
            SyroTec.Logger.Instance.WriteToLogInformation("btnSign_Click");
            if (inReadOnlyPeerReviewMode)
                return;
            if (rptType == rptSelectType.Self && uc.ToolStripButtonSign.Enabled) {
                SyroTec.Logger.Instance.WriteToLogInformation("Signing Report");
                SignReport();
            }
        }
        #region dashboard bar related
        /// <summary>
        /// Runs from the constructor after InitializeComponent and points the bar's home, settings,
        /// logout and server-change delegates at this window's handlers. Logout is hidden when only
        /// one reading panel is allowed, and each STAT/ASAP/close-to-deadline counter is filled
        /// only if its general setting is on.
        /// </summary>
        private void setDashboardbar() {
            SyroTec.Logger.Instance.WriteToLogInformation("setDashboardbar");
            m_utDashBoardBar.ComboServer.ItemsSource = settings.ServerItems;
            m_utDashBoardBar.ComboServer.SelectedItem = settings.JalmetixServerDesc_Bar;
            m_utDashBoardBar.homeBtnClickEvent = this.homeBtn_Click;
            m_utDashBoardBar.btnsetttingsClickEvent = this.btnSetting_Click;
            m_utDashBoardBar.logoutBtnClickEvent = logoutBtn_Click;
            m_utDashBoardBar.btnLogout.Visibility = settings.bOneReadingPanel ? Visibility.Collapsed: Visibility.Visible;
            m_utDashBoardBar.ComboServerSelectionChangedEvent = this.comboServer_SelectedItemChanged;
            m_utDashBoardBar.lblLogInfo.Content = settings.Full_Name + " ( ";
            if (AppClass.PCLayoutINI.GeneralSetting.Instance.bShowSTAT) {
                m_utDashBoardBar.lblSTAT.Content = settings.STAT_Number.ToString();
            }
            if (AppClass.PCLayoutINI.GeneralSetting.Instance.bShowASAP) {
                m_utDashBoardBar.lblASAP.Content = settings.ASAP_Number.ToString();
            }
            if (AppClass.PCLayoutINI.GeneralSetting.Instance.bShowExpire) {
                m_utDashBoardBar.lblExpire.Content = settings.CloseToDeadline_Number.ToString();
            }

            // The view is set last, after the counters are filled, from DashboardBarStatus, which
            // defaults to All.
            this.m_utDashBoardBar.SelectView = this.DashboardBarStatus;
        }

        /// <summary>
        /// If the handle check fails, the method returns at once and the panel stays open.
        /// </summary>
        private void homeBtn_Click(object sender, RoutedEventArgs e) {
            if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10u)) {
                return;
            }
            SyroTec.Logger.Instance.WriteToLogInformation("homeBtn_Click");
            bool isClosable = false;
            //To determine the sessions were forced to logoff by pqr connection errors or time based autoalog off. If so, it should close without save.
            if (sender?.ToString() == "NOSAVE") {
                isClosable = true;
            } else {
                isClosable = CanClose();
            }

            if (isClosable) {
                // Set before closing so close handling can tell that the list form is meant to
                // come back.
                this.m_CallShowForm = true;
                // Outside split screen, the main window takes this panel's bounds and limits and
                // is minimized, so it reappears in the same place after ShowFormEvent.
                if (!settings.bSplitScreen && Application.Current.MainWindow != null) {
                    Application.Current.MainWindow.Left = Left;
                    Application.Current.MainWindow.Top = Top;
                    Application.Current.MainWindow.Width = Width;
                    Application.Current.MainWindow.Height = Height;
                    Application.Current.MainWindow.MaxWidth = MaxWidth;
                    Application.Current.MainWindow.MaxHeight = MaxHeight;
                    Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
                }

                if (this.ShowFormEvent != null && !PCLayoutINI.Report.Instance.bStudyListOpen) {
                    this.ShowFormEvent();
                }
                // The main window's state is then set to match this panel: maximized if the panel
                // is maximized, otherwise normal.
                if (!settings.bSplitScreen && Application.Current.MainWindow != null) {
                    if (this.WindowState == WindowState.Maximized) {
                        Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    } else {
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        if (Application.Current.MainWindow.WindowState != WindowState.Normal) {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }
                    }
                }

                // Closing is queued at ContextIdle so the main-window changes above are handled
                // first. SRI read-only handlers and notifications are removed before Close so the
                // SRI control no longer calls back into this window.
                this.Dispatcher?.Invoke(() => {
                    if (m_utSRI != null) {
                        m_utSRI.SetReadOnly -= FrmReadingPanel_SetReadOnly;
                        m_utSRI.UnsetReadOnly -= FrmReadingPanel_UnsetReadOnly;
                        if (m_utSRI.srExch != null) m_utSRI.RemoveNotification(m_utSRI.srExch.reports);
                    }
                    Close();
                }, DispatcherPriority.ContextIdle);
            } else {
                // When closing is refused, the priors window is told to close and the flag is
                // cleared so no list-form restore is pending.
                if (this.CloseShowPriors != null) {
                    this.CloseShowPriors();
                }
				m_CallShowForm = false;
			}
        }

        #endregion

    }
}
