/*
 * Runs the study worklist window. The constructor keeps the window on screen, and the Loaded
 * handler builds the rest: the dashboard bar, the query handle with optional prefetch, the grid
 * layout, the filter callbacks, the shortcut combo items, the background workers, the polling
 * timer, auto logoff and the mailslot listener. Mailslot messages from other processes are
 * marshaled onto the UI thread with Dispatcher.Invoke. There they minimize or restore the window,
 * clear the grid, search by owner and MRN, or open the reading panel for one study. A live tile
 * worker spreads the SQL counts for the shortcut buttons over several runs through the shared
 * index currButtonIdx, and it first waits for the data refresh worker m_worker to go idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Data;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;

using SyroTec.Common;
using SyroTec.Settings;

using MelbeMex.User_Control;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Timers;
using System.IO;

using MelbeMex.AppClass;

/**********************************************************
 * Major Procedure
 * 1. Get Data from PICOM Server
 *      a: To Get All the Data from the DataSet
 *      b: To Filter the Data from the Result with Some Condition.
 *      c: To DataBind the Data to Datagrid
 *      d: To Limit the Study Count per page
 * 2. To provide Searching capability which will include search and sort and filter
 *      a: Select and Search by button Option
 *      b: custom search deserializely
 * 3. Lanch another View for Study Display,based on the study Selection and study Status
 * 4. To provide the Help Capablity
 * 5. To work well with multple monitor
 *      a: doesn't make much sense in current layout
 * 6. To get Working with User SettingLayout XML
 *      a: Save the setting Layout to the Layout.xml
 *      b: if there is no Layout.xml, Load the Default Setting
 * 7. Setting, logout, and Home(Switch View)
 * 8. To store the "Reading in Progress" States

 */
namespace MelbeMex.PatientStudyCentric
{
    public partial class frmStudyCentric : Window
    {
        #region Fields
        /// <summary>
        /// Startup button name, initially empty.
        /// </summary>
        string m_buttonstartup = string.Empty;
        private bool m_IsDragging = false;
        bool m_isSwitchOtherView = false;
        /// <summary>
        /// Reset to false on each Loaded run.
        /// </summary>
        private bool m_LogOff = false;
        /// <summary>
        /// Lock object kept beside m_LockLiveTile; the shown code takes only m_LockLiveTile.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Guards the lazy creation of ShortCutSetting on the live tile thread, so two workers
        /// cannot each build their own instance.
        /// </summary>
        private readonly object m_LockLiveTile = new object();
        bool refreshSort = false;

        /// <summary>
        /// Study model created in the Loaded handler; the mailslot handlers query single studies
        /// through it, so it must exist before any mailslot message is handled.
        /// </summary>
        internal PatientStudyModel m_sModel;
        bool m_firstPrefetch = false;
        /// <summary>
        /// Size of prefetchworker_Array; with the value 1, a single prefetch worker is built when
        /// prefetching is on.
        /// </summary>
        private int prefetchworker_number = 1;
        private string m_GlobalFilter = string.Empty;
        private string m_INIpath = string.Empty;
        private string _filterDesc = string.Empty;
        private string m_selectItem = string.Empty;
        private string m_itemcontent = string.Empty;

        private string m_LastStudyDate = string.Empty;

        private System.Collections.ObjectModel.ObservableCollection<ComboBoxItem> cbItems;

        //History 
        private Dictionary<string, MelbeMex.AppClass.CustomButtonSettings> m_CustomSettingCollection = null;
        /// <summary>
        /// Last custom search object applied, kept beside m_CustomSettingCollection.
        /// </summary>
        private MelbeMex.AppClass.CustomButtonSettings m_LastsearchObject = null;

        /// <summary>
        /// Backing DataSet for the non-STAT grid; the restore and clear paths empty Tables[0] and
        /// wrap it in a fresh unfiltered DataView.
        /// </summary>
        private DataSet m_dsPowerConsole;
        private DataSet m_dsPowerConsole_STAT;
        /// <summary>
        /// View bound to the study grid; it is replaced, not cleared, whenever the list is reset.
        /// </summary>
        internal DataView m_studydatasource;
        internal DataView m_studydatasource_STAT;
        
        public string OrderString = string.Empty;
        /// <summary>
        /// Join columns paired by index with whereVals, so patient.PatientKey is matched against
        /// study.PatientKey; both arrays must keep the same length and order.
        /// </summary>
        private string[] whereCols = new string[] {"patient.PatientKey"};
        private string[] whereVals = new string[] {"study.PatientKey"};
        private DataTable rowMatchesFilterTable = new DataTable();

        private DispatcherTimer m_Timer;

        private BackgroundWorker m_worker;
        private BackgroundWorker m_workerLiveTile;
        BackgroundWorker[] prefetchworker_Array = null;

        //for Drag, Drop
        Point m_startPoint;

        //For Display Cursor
        Cursor m_allOpsCursor;

        //For Record Selection/Indication
        private SelectedRecordCollection m_RecordCollection_NonSTAT;

        //Save relative info for expanded record
        ChildRecordClass m_RecordClass;

        bool m_TriggerShortcutCombo;


        //To save the expand status for identifying whether we need to expand records for newly added rows
        bool m_bExpand = false;
        //To save the expand status for identifying whether records has expanded or collaped
        bool m_bClickExpander = false;

        //DataRecordPresenter object for identify expanded record. NULL if collabsed
        DataRecordPresenter m_drp;

        private MelbeMex.AppClass.ProfileINI m_Profile;
        private MelbeMex.AppClass.PCLayoutINI.ShortCut ShortCutSetting;
        private double m_gridmaxheight;
        private Dictionary<string, MelbeMex.AppClass.PCLayoutINI.StudyExport> m_StudyExport;
        private Dictionary<string, MelbeMex.AppClass.PCLayoutINI.DicomRetrieve> m_DicomRetrieve;
        private MelbeMex.AppClass.AutoLogOff Autologoff;
        private MelbeMex.AppClass.IdleTimer myIdleTimer;
        private int m_NumberofPolling;
        private csMailSlot m_mailslot;
        private csMailSlot m_mailslotECG;
        private FieldSortDescription fsd;

        /// <summary>
        /// STAT and non-STAT rows are split by the same StatusID value, once with = and once with
        /// &lt;&gt;, so together the two filters cover every row with a StatusID that is not null.
        /// </summary>
        private const string DT_STAT_QUERYSTRING = "StatusID = 536870912";
        private const string DT_NONSTAT_QUERYSTRING = "StatusID <> 536870912";
        /// <summary>
        /// Lists of StatusID values used as DataView row filters in the DataTable.Select IN syntax;
        /// the to-be-signed list extends the unread list with two more values.
        /// </summary>
        private const string DT_UNREAD_NOSTAT_QUERYSTRING = "StatusID in (0, 1, 32, -2147483648)";
        private const string DT_TOBESIGNED_NOSTAT_QUERYSTRING = "StatusID in (0, 1, 2, 4, 32, -2147483648)";

        private int m_TotalRecordNumber;
        private bool showedInvalidPatternError;
        private bool ignoreInThisSession;
        private frmViewUpdate formViewUpdate;
        /// <summary>
        /// Static, so every window instance sees the same flag; when it is true, the incoming study
        /// popup stays open instead of closing the reading panels.
        /// </summary>
        private static bool inModalDialog;

        /// <summary>
        /// Set by each constructor call, so it points at the most recently constructed window.
        /// </summary>
        public static frmStudyCentric Instance;
        private bool ShortcutButtonSqlCount;
        private Dictionary<string, shortcutBtnControl> shortCutButtons;
        private SyroTec.Settings.WindowSaveLocation.WindowInstanceLocation wil;
        private int currButtonIdx;
        /// <summary>
        /// Divisor that spreads the shortcut button counts over several live tile runs; see
        /// liveTile_DoWork for the traced batch sizes.
        /// </summary>
        private const int factorButtonExecDist = 4;

        private string m_lastSearch;
        private string m_lastSort;
        private string m_lastDirection;
        private bool bInPriorsECGMode;
        private List<string> filesToDelete;
        private bool _InSwitchServer;
        #endregion

        #region Run Mode

        /// <summary>
        /// Wires the window events before any layout work. It reads the server setting
        /// ShortcutButtonSqlCount only when the main handle validates, so the flag stays false
        /// otherwise. It then fits the saved window position to the screen it mostly lies on.
        /// </summary>
        public  frmStudyCentric() {
            InitializeComponent();
            // Animation is switched off here and switched back on only in the finally block of the
            // Loaded handler.
            Common.DisableWindowAnimation(this, true);

            Loaded += PatientCentric_Loaded;

            Closing += new System.ComponentModel.CancelEventHandler(frmStudyCentric_Closing);

            Closed += PatientCentric_Closed;
            this.Title = SyroTec.Common.Functions.GetString("resPicomStudyTitle");
            // Delegate that shows dialogs modally through ShowModal, stored for the rest of the
            // class.
            wdm = new StudyCentricEvents.WindowDisplayMethod(ShowModal);
            Instance = this;
            if (SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle,
                                                                    null, 10))
            {
                // The flag is true only when the server returns exactly 1; any other value leaves
                // the live tile counts off.
                ShortcutButtonSqlCount = (SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_GetServerSetting(SyroTec.Settings.settings.Hhandle.GetHandle,
                                                                 "ShortcutButtonSqlCount") == 1);
            }

            shortCutButtons = new Dictionary<string, shortcutBtnControl>();

            //Central Location handling for window order, size and location.
            wil = SyroTec.Settings.WindowSaveLocation.Instance.LocationHelper("STUDYWORKLIST", this, this.Height, this.Width, this.Left, this.Top);
            // make sure the window is located within the current screen.
            System.Windows.Forms.Screen myScreen = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)this.Left,(int) this.Top, (int)this.Width, (int) this.Height));
            // Nudges a window that starts near the right edge. With a working area from 0 to 1920
            // and Left 1800, only 120 pixels remain, which is under 200, so Left becomes 1600.
            if (myScreen.WorkingArea.Left + myScreen.WorkingArea.Width - this.Left < 200) {
                this.Left = this.Left - 200;
            }
            else if (this.Left + this.Width - myScreen.WorkingArea.Left < 100) {
                // A window hanging off the left edge is widened instead of moved. With Left -500
                // and Width 550, only 50 pixels show, which is under 100, so Width becomes 650.
                this.Width = this.Width + 100;
            }
            // need to apply this.MaxHeight so that when the user maximizes the frmStudyList, the size of controls can be computed correctly.
            // don't know why here there is one pixel difference between the vertical parts of the frmStudyList and the frmReading
            // so added 8 so that maximizing and then restoring does not change the gap of the frmStudyList and frmReading
            this.MaxHeight = myScreen.WorkingArea.Height + 8;
            SyroTec.Logger.Instance.WriteToLogInformation("current folder: "+System.IO.Directory.GetCurrentDirectory());
        }
        
        /// <summary>
        /// Chains to the parameterless constructor, then forces the window minimized. RunMinimized
        /// also shortens the mailslot timeout and keeps the Loaded handler from restoring
        /// initWindowState.
        /// </summary>
        public  frmStudyCentric(bool runMinimized)
            : this()
        {
            this.WindowState = WindowState.Minimized;
            RunMinimized = true;
        }

        private bool RunMinimized = false;
        internal System.Windows.WindowState initWindowState;

        private StudyCentricEvents.WindowDisplayMethod wdm;
        #endregion //Run Mode

        #region Setup DashboardBar

        // sets up the dashboardbar that is in frmStudyList (PatientCentric) and frmReading (ReportingMain) if it's visible
        private void setupDashboardBar()
        {
            // used as a flag only
            m_utDashBoardBar.btnStudyView.IsEnabled = false;

            // The server list comes from global settings, and the tooltip shows server URL, port
            // and user name on three lines.
            m_utDashBoardBar.ComboServer.ItemsSource = SyroTec.Settings.settings.ServerItems;
            m_utDashBoardBar.ComboServer.SelectedItem = SyroTec.Settings.settings.JalmetixServerDesc_Bar;
            m_utDashBoardBar.ComboServer.ToolTip = "Server: " + SyroTec.Settings.settings.PicomServerURL
                                                             + "\r\n" + "Port: " + SyroTec.Settings.settings.PicomServerPort.ToString()
                                                             + "\r\n" + "User Name: " + SyroTec.Settings.settings.UserName;

            // The bar raises the window's own home, settings and logout handlers through these
            // delegate fields.
            m_utDashBoardBar.homeBtnClickEvent = homeBtn_Click;
            m_utDashBoardBar.btnsetttingsClickEvent = btnSetting_Click;
            m_utDashBoardBar.logoutBtnClickEvent = logoutBtn_Click;
            // In command line mode the server combo gets no change handler and is disabled, so the
            // server path cannot change while queued commands run.
            if (!((App)Application.Current).commandLineMode) {
                m_utDashBoardBar.ComboServerSelectionChangedEvent = comboServer_SelectedItemChanged;
            } else {   // the command queue mode does not expect path change, so server combo box should be disabled in this case
                m_utDashBoardBar.ComboServer.IsEnabled = false;
            }

            m_utDashBoardBar.LaunchAlert = LaunchAlertForm;
            m_utDashBoardBar.LaunchExpired = LaunchExpiredForm;

        }

        #endregion //Setup DashboardBar

        #region Startup Events
        /* 1. Loading Study Data (in Thread)
         * 2. Create Instances
         * 3. Create Button
         *      a: Default Button
         * 4. Create Instance of ComboBox
         * 5. DataBind
         * */
      
        private void PatientCentric_Loaded(object sender, RoutedEventArgs e)
        {


            // Show splash screen
            JalmetixSplashScreen splashScreen = new JalmetixSplashScreen(null);
            // Every step shares one try block: the first exception skips the remaining setup,
            // shows a message box, and still runs the finally block that sets the window state and
            // closes the splash screen.
            try
            {
                SyroTec.Logger.Instance.WriteToLogInformation("PatientCentric_Loaded");
                m_isSwitchOtherView = false;
                m_LogOff = false;

                //Set the default Camera View Mode
                SyroTec.Settings.settings.SelectedViewIndex = (int)SyroTec.Settings.SelectedCameraViewIndex.StudyListing;

                //setup the top control bar
                setupDashboardBar();

                // The query handle is rebuilt only when it fails validation. The old handle is
                // logged out first, then a fresh one is fetched, and prefetch is initialised on
                // the new handle when enabled.
                if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle_Query, null, 0))
                {

                    //Download the layout.xml from picom server
                    MelbeMex.AppClass.GetSetSettingfile.DownloadFile("StudyCentric.DataGrid.xml", SyroTec.Settings.settings.INIPath, "");

                    if (SyroTec.Settings.settings.Hhandle_Query != null)
                    {
                        SyroTec.Settings.settings.Hhandle_Query.Logout(true);
                    }
                    string sError = string.Empty;
                    SyroTec.Settings.settings.Hhandle_Query = SyroTec.Utils.JalmetixQRC.GetQRCHandle( ref sError, 2, null);
                    if (MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.isPrefetch)
                    {
                        // An empty thread or unpack count in the priors setting becomes 1; any
                        // other text goes through Convert.ToInt32, and text that is not a number
                        // throws into the outer catch.
                        int retVal=SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_PrefetchInitEx(SyroTec.Settings.settings.Hhandle_Query.GetHandle,
                                                                             SyroTec.Settings.settings.PREFETCH_NUMBER,
                                                                             MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.PrefetchThreadNum == "" ? 1 : Convert.ToInt32(MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.PrefetchThreadNum),
                                                                             MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.PrefetchUnpackNum == "" ? 1 : Convert.ToInt32(MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.PrefetchUnpackNum),
                                                                             MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.unpackCTMR == true ? 1 : 0,
                                                                             MelbeMex.AppClass.PCLayoutINI.PriorsSetting.Instance.unpackUS == true ? 1 : 0);
                        // A return of -1 is only logged; startup goes on without prefetch.
                        if (retVal == -1)
                        {
                            SyroTec.Logger.Instance.WriteToLogInformation("pqr_PrefetchInitEx handle is invalid.");
                        }
                    }
                    
                    
                    
                }

                // The layout file name matches the one downloaded above, so a fresh handle also
                // means a freshly downloaded layout.
                LoadGridLayout(SyroTec.Settings.settings.INIPath + "StudyCentric.DataGrid.xml");
                GetGeneralSettings();


                m_utDashBoardBar.lblLogInfo.Content = SyroTec.Settings.settings.Full_Name + " ( ";


                m_sModel = new PatientStudyModel();
                this.cbItems = new System.Collections.ObjectModel.ObservableCollection<ComboBoxItem>();

                // One combo item per model button option; date filter buttons get no context menu,
                // and all others get the shortcut menu built for that item.
                foreach (string btnoption in m_sModel.buttonoptions)
                {
                    ComboBoxItem newoption = new ComboBoxItem();
                    newoption.Content = btnoption;

                    if (!SyroTec.Settings.settings.FilterDateButton.Contains(btnoption))
                    {
                        newoption.ContextMenu = ShortcutContextMenu(newoption);
                    }
                    this.cbItems.Add(newoption);
                }


                // The filter control calls back into the window through these delegates, so
                // searching, sorting and clearing all run in this class.
                m_utFilter.ButtonChange = SelectButtonIndex;
                m_utFilter.Search = refreshGrid;
                m_utFilter.PriorityList = PatientStudyModel.GetPriorityList();
                m_utFilter.GetSorting = GetSorting;
                m_utFilter.ClearAction = ClearSorting;

                // The array is always allocated, but its workers are created and wired only when
                // study prefetch is on; this method does not start them.
                prefetchworker_Array = new BackgroundWorker[prefetchworker_number];
                if (SyroTec.Settings.settings.bPrefetchStudy)
                {
                    SyroTec.Logger.Instance.WriteToLogInformation("PatientCentric PREFETCH ON");
                    m_firstPrefetch = true;
                    if (prefetchworker_Array[0] == null)
                    {
                        for (int i = 0; i < prefetchworker_number; i++)
                        {
                            prefetchworker_Array[i] = new BackgroundWorker();
                            prefetchworker_Array[i].WorkerSupportsCancellation = true;
                            prefetchworker_Array[i].DoWork += new DoWorkEventHandler(PrefetchWorker_DoWork);
                            prefetchworker_Array[i].RunWorkerCompleted += new RunWorkerCompletedEventHandler(PrefetchWorker_RunWorkerCompleted);
                        }
                    }
                }

                this.comboShortcut.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(comboShortcut_PreviewMouseLeftButtonDown);
                this.comboShortcut.PreviewMouseMove += new MouseEventHandler(comboShortcut_PreviewMouseMove);
                this.comboShortcut.SelectionChanged += new SelectionChangedEventHandler(comboShortcut_SelectionChanged);

                GetSettingsFromINI();

                // Grid height cap is four fifths of the space left by the bars. With ActualHeight
                // 1000 and bars of 100, 80, 40 and 60, 720 remain, giving 576.
                m_gridmaxheight = ((this.ActualHeight - this.m_utDashBoardBar.ActualHeight - this.m_utFilter.ActualHeight - this.ButtomBarBorder.ActualHeight - this.shortcutBorder.ActualHeight) * 4) / 5;
                xamDataGrid_Study.RecordExpanding += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordExpandingEventArgs>(xamDataGrid_Study_RecordExpanding);

                // CreateBackgroundWorker starts the refresh worker at once, before the timer below
                // is running.
                m_worker = CreateBackgroundWorker();

                // The live tile worker exists only when the server turned on
                // ShortcutButtonSqlCount; otherwise m_workerLiveTile stays null.
                if (this.ShortcutButtonSqlCount)
                {
                    SyroTec.Logger.Instance.WriteToLogInformation("SHORTCUT SQL Count ON");
                    m_workerLiveTile = CreateLiveTileBackgroundWorker();
                }
                timer_Start(SyroTec.Settings.settings.Polling_Interval);

                InitializeAutoLogoffFeature();

                setupPrefetchColumn();

                // The shared reporting editor is created once, only in single reading panel mode,
                // and only if no earlier window created it.
                if (SyroTec.Settings.settings.bOneReadingPanel && MelbeMex.AppClass.Common.ucDragonForReport == null)
                    MelbeMex.AppClass.Common.ucDragonForReport = new ReportingEdit(null);

                CreateMailSlot();

                //now to check help status
                if (DiscoverServerSupportedFeatures.EnableGlobalHelpCheckServer())
                {
                    SyroTec.Logger.Instance.WriteToLogInformation("HELP Is ON");
                    m_utDashBoardBar.btnHelp.Visibility = Visibility.Visible;

                }
                else
                {
                    SyroTec.Logger.Instance.WriteToLogInformation("NO HELP , Is OFF");
                    m_utDashBoardBar.btnHelp.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show("Error in opening Study List:" + err.Message);
            }
            finally
            {
                // should be in the end
                if (RunMinimized)
                {
                    this.WindowState = WindowState.Minimized;
                }
                else {
                    // The maximum size is set before initWindowState is applied, so a maximized
                    // start is sized against the working area.
                    MelbeMex.User_Control.dashBoardBarControl.SetMaxEx(this);
                    this.WindowState = initWindowState;
                }
                Common.DisableWindowAnimation(this, false);
                // close splash screen
                splashScreen.Close();
            }
        }

        /// <summary>
        /// Opens the local mailslot and subscribes every message handler before Connect, so no
        /// message type arrives without a handler. The last constructor argument is 500 when the
        /// window runs minimized and 2000 otherwise.
        /// </summary>
        private void CreateMailSlot()
        {
            //CreateMailSlot
            string mailslotName = @"\\.\mailslot\MelbeMexMailSlot";
            m_mailslot = new csMailSlot(mailslotName, mailslotName,
                RunMinimized ? 500 : 2000
                );
            m_mailslot.ResumeMsg += RestoreReadingPanel;
            m_mailslot.GoToReportingMsg += mailslot_GoToReportingMsg;
            m_mailslot.GoToReportingMsgSK += mailslot_GoToReportingMsgSK;
            m_mailslot.ListStudiesByMRN_OWNER += mailslot_ListStudiesByMRNOwner;
            m_mailslot.ReturnToStudyListMsg += M_mailslot_GoBackStudyListMsg;
            m_mailslot.SetMinimizedStudyListMsg += mailslot_MinimizeMsg;
            m_mailslot.SetRestoreStudyListMsg += mailslot_RestoreMsg;
            m_mailslot.LogoffMsg += mailslot_Logoff;
            m_mailslot.ListStudiesByMRN += mailslot_ListStudiesByMRN;

            m_mailslot.Connect();
        }

        private void M_mailslot_GoBackStudyListMsg(string obj)
        {
            MelbeMex.AppClass.Common.Close_XYZ_XYT_ECG_Viewers();
        }

        /// <summary>
        /// Finds the study either by owner and accession, or by using the first argument as a study
        /// key when the accession is empty. It may ask before replacing open reading panels, then
        /// opens the panel for the study. The return value is always false.
        /// </summary>
        private bool OnLaunchViewersAndReporting(string ownerOrStudyKey, string acc)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("OnLaunchViewersAndReporting");
            if (!string.IsNullOrEmpty(acc))
                m_sModel.QueryOneStudyByOwnerAcc(ownerOrStudyKey, acc);
            else
                m_sModel.StudyKeyForQuery = ownerOrStudyKey;

            // External launches show a confirmation popup except in command line mode and except
            // for ECG or EKG studies.
            bool isPopUPForOutsideLaunch = !((App)Application.Current).commandLineMode;

            if (m_sModel.OneStudy != null)
            {
                string studyMod = m_sModel.OneStudy["Modality"].ToString();
                if (studyMod == "ECG" || studyMod == "EKG")
                {
                    isPopUPForOutsideLaunch = false;
                }

                if (isPopUPForOutsideLaunch) // OnLaunchViewersAndReporting
                {
                    // The popup appears only if a reading panel is already open or a modal dialog
                    // is showing.
                    if (SyroTec.Settings.settings.StudyKeyforReadingPanel.Count() > 0 || inModalDialog)
                    {
                        IncomingStudyPopup popUp = null;
                        // A null accession selects the one-argument popup; an empty, non-null
                        // accession still goes to the two-argument overload.
                        if (acc != null)
                            popUp = new IncomingStudyPopup(ownerOrStudyKey, acc);
                        else
                            popUp = new IncomingStudyPopup(ownerOrStudyKey);
                        // OK closes the open reading panels for the incoming study; while a dialog
                        // is still open the popup stays.
                        popUp.onClick = (keyOrOwner, accession) =>
                        {
                            // While a modal dialog is open, the handler returns true and leaves
                            // the reading panels alone; otherwise it closes them and returns
                            // false.
                            if (inModalDialog)
                                return true;
                            CloseOpenedReadingPanelByMailSlot("");
                            return false;
                        };

                        // Setting Topmost on and then off brings the popup in front once without
                        // keeping it pinned above other windows.
                        popUp.Topmost = true;
                        popUp.Topmost = false;

                        popUp.ShowDialog();
                    }
                }

                // The panel opens only when the model resolved a study key; a failed lookup leaves
                // the window as it is.
                if (!string.IsNullOrEmpty(m_sModel.StudyKey()))
                    this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        LaunchPanelForStudy(m_sModel.StudyKey(), "DoubleClick", null);
                    }));
            }
            
            // A minimized instance is minimized again after launching.
            if (RunMinimized)
            {
                this.WindowState = WindowState.Minimized;
            }
            return false;
        }

        private void mailslot_MinimizeMsg(string msg)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_MinimizeMsg");
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (this.WindowState != WindowState.Minimized)
                {
                    this.WindowState = WindowState.Minimized;
                }                
            }));
        }

        private void mailslot_RestoreMsg(string msg)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_RestoreMsg");
            // Clears the filter and empties the grid before restoring, so a restored window shows
            // no study list until a new search runs.
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                m_utFilter.btnClearAllFields();

                m_dsPowerConsole.Tables[0].Rows.Clear();
                m_studydatasource = new DataView(m_dsPowerConsole.Tables[0], "", "", DataViewRowState.CurrentRows);
                this.xamDataGrid_Study.DataSource = null;


                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                

            }));
        }

        /// <summary>
        /// The string "NOSAVE" is passed as the sender of the logout handler.
        /// </summary>
        private void mailslot_Logoff(string msg)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_Logoff");
            
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                logoutBtn_Click("NOSAVE", new System.Windows.RoutedEventArgs());             
            }));
        }

        /// <summary>
        /// Maximizes first if minimized, then runs the owner and accession launch on the UI thread.
        /// </summary>
        private void mailslot_GoToReportingMsg(string owner, string acc)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_GoToReportingMsg");
            
            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Maximized;
                }      
                OnLaunchViewersAndReporting(owner, acc);      
            }));
        }
        /// <summary>
        /// Same as the owner path, but the empty accession makes OnLaunchViewersAndReporting treat
        /// the argument as a study key.
        /// </summary>
        private void mailslot_GoToReportingMsgSK(string studyKey)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_GoToReportingMsgSK");

            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                OnLaunchViewersAndReporting(studyKey, "");
            }));
        }

        /// <summary>
        /// Runs on the UI thread. The magic MRN "SCIBLANK" (any case) stops background threads,
        /// empties the grid and locks the filter. Any other MRN fills owner and MRN, searches, and
        /// turns background threads back on. Both branches restart the idle timer.
        /// </summary>
        private void mailslot_ListStudiesByMRNOwner(string owner, string MRN)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_ListStudiesByMRN");

            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (this.WindowState == WindowState.Minimized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                m_utFilter.btnClearAllFields();
                // The inner Invoke runs on the dispatcher thread already, so its body runs at Send
                // priority before the outer delegate returns.
                if (string.Equals(MRN, "SCIBLANK", StringComparison.OrdinalIgnoreCase))
                {
                    this.Dispatcher.Invoke(
                        new System.Windows.Forms.MethodInvoker(() =>
                        {
                            this.DisableBGThreads();
                            InitializeIdleTimer();

                            m_utFilter.btnClearAllFields();
                            m_utFilter.IsEnabled = false;

                            m_dsPowerConsole.Tables[0].Rows.Clear();
                            m_studydatasource = new DataView(m_dsPowerConsole.Tables[0], "", "", DataViewRowState.CurrentRows);
                            this.xamDataGrid_Study.DataSource = null;

                        }),
                        DispatcherPriority.Send);
                }
                else
                {
                    m_utFilter.IsEnabled = true;
                    m_utFilter.owner.TextValue = owner;
                    m_utFilter.mrn.TextValue = MRN;
                    m_utFilter.btnsearch_Click(this, new RoutedEventArgs());
                    this.Dispatcher.Invoke(
                        new System.Windows.Forms.MethodInvoker(() =>
                        {
                            EnableBGThreads();
                            InitializeIdleTimer();
                        }),
                        DispatcherPriority.Send);
                }
            }));
        }

        /// <summary>
        /// Unlike the owner variant, this first minimizes the window and re-maximizes it only for a
        /// real MRN, so a "SCIBLANK" message leaves it minimized with an empty, disabled list.
        /// </summary>
        private void mailslot_ListStudiesByMRN(string MRN)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("mailslot_ListStudiesByMRN");

            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (this.WindowState != WindowState.Minimized)
                {
                    this.WindowState = WindowState.Minimized;
                }
                m_utFilter.btnClearAllFields();
                if (string.Equals(MRN, "SCIBLANK", StringComparison.OrdinalIgnoreCase))
                {
                    this.Dispatcher.Invoke(
                        new System.Windows.Forms.MethodInvoker(() =>
                        {
                            this.DisableBGThreads();
                            InitializeIdleTimer();

                            m_utFilter.btnClearAllFields();
                            m_utFilter.IsEnabled = false;

                            m_dsPowerConsole.Tables[0].Rows.Clear();
                            m_studydatasource = new DataView(m_dsPowerConsole.Tables[0], "", "", DataViewRowState.CurrentRows);
                            this.xamDataGrid_Study.DataSource = null;

                        }),
                        DispatcherPriority.Send);
                }
                else
                {
                    // This window state check follows the minimize step above and so always
                    // maximizes here.
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    m_utFilter.IsEnabled = true;
                    m_utFilter.mrn.TextValue = MRN;
                    m_utFilter.btnsearch_Click(this, new RoutedEventArgs());
                    this.Dispatcher.Invoke(
                        new System.Windows.Forms.MethodInvoker(() =>
                        {
                            EnableBGThreads();
                            InitializeIdleTimer();
                        }),
                        DispatcherPriority.Send); ;
                }
            }));
        }

        #endregion //Startup Events

        #region Help Support Protocol
        private System.Action<string> onHelpSuccess;
        /// <summary>
        /// This Function sets the settings.IsHelpSupported and settings.HelpURL
        /// </summary>
        private void OnHelpSuccess(string helpURL)
        {
            SyroTec.Settings.settings.IsHelpSupported = true;
            SyroTec.Settings.settings.HelpURL = helpURL;        
        }
        #endregion //Help Support Protocol

        #region Background worker for Data Refresh
        
        
        /// <summary>
        /// Builds the data refresh worker with cancellation enabled and starts it at once; callers
        /// get a worker that is already running.
        /// </summary>
        private BackgroundWorker CreateBackgroundWorker()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("CreateBackgroundWorker");
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            backgroundWorker.RunWorkerAsync();
            return backgroundWorker;
        }

        /// <summary>
        /// Like CreateBackgroundWorker, but with no completion handler, so each run just ends after
        /// counting its batch of shortcut buttons.
        /// </summary>
        private BackgroundWorker CreateLiveTileBackgroundWorker()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("CreateLiveTileBackgroundWorker");
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(liveTile_DoWork);
            backgroundWorker.RunWorkerAsync();
            return backgroundWorker;
        }

        /// <summary>
        /// Static counter for thread names, shared by all instances and never reset.
        /// </summary>
        private static int liveTileCount = 0;
        private const string liveTileStr = " (";
        /// <summary>
        /// Refreshes the SQL counts for a slice of shortcut buttons per run and keeps the position
        /// in currButtonIdx, so repeated runs cycle through the whole list.
        /// </summary>
        private void liveTile_DoWork(object sender, DoWorkEventArgs e)
        {
            // Pool threads are reused, and the null check names each thread only once, because a
            // thread name can be set only once.
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "Live Tile_" + liveTileCount++;

            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Without custom button settings there is nothing to count, so the run ends at once.
            if (m_CustomSettingCollection == null || m_CustomSettingCollection.Count == 0)
                return;

            // wait up to 5s to let the other thread to complete if it is still going
            int retries = 0;
            // Polls the refresh worker every 500 ms for up to 10 tries, about 5 seconds. A
            // handle-out state jumps the counter to 10, and any run whose counter reaches 10
            // returns without counting.
            while (retries < 10)
            {
                retries++;
                if (m_worker == null || !m_worker.IsBusy)
                    break;
                Thread.Sleep(500);
                if (SyroTec.Settings.settings.IsHandleOut)
                    retries = 10;
            }

            // if after waiting for 5s, background thread is still running, the better exit so it may not corrupt the background data
            if (retries >= 10)
                return;

            // The original culture is saved so the finally block can restore it on the pooled
            // thread.
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // set the current thread culture to global dashboard setting
                if (Thread.CurrentThread.CurrentCulture.Name != SyroTec.Settings.settings.CurrentLang)
                {
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(SyroTec.Settings.settings.CurrentLang);
                }

                lock (m_LockLiveTile)
                {
                    if (ShortCutSetting == null)
                        ShortCutSetting = new MelbeMex.AppClass.PCLayoutINI.ShortCut();
                }

                if (ShortCutSetting.ShortCutList.Count > 0)
                {
                    // always at least one button
                    int numButtonsToDo = ShortCutSetting.ShortCutList.Count / factorButtonExecDist;
                    if (numButtonsToDo < 1)
                        numButtonsToDo = 1;
                    // The index wraps here because the shortcut list may have shrunk since the
                    // last run.
                    if (currButtonIdx >= ShortCutSetting.ShortCutList.Count)
                        currButtonIdx = 0;

                    // take care of unevenly divisable Button
                    int numEvenDist = ShortCutSetting.ShortCutList.Count - (numButtonsToDo * factorButtonExecDist);
                    if (currButtonIdx < numEvenDist* (numButtonsToDo+1))
                        numButtonsToDo++;
                    for (int i = 0; i < numButtonsToDo; i++)
                    {
                        // it allows to cancel every time when going to the next button
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        string btnName = ShortCutSetting.ShortCutList[currButtonIdx];
                        // Empty entries are skipped but still use one slot of the batch, because
                        // the for loop counts them.
                        if (string.IsNullOrEmpty(btnName))
                        {
                            currButtonIdx = (currButtonIdx + 1) % ShortCutSetting.ShortCutList.Count;
                            continue;
                        }
                        // look up the custom button settings
                        try
                        {
                            // Errors from a single button count are swallowed, so one failing
                            // query does not stop the rest of the batch.
                            GetSetSQLCountForButton(worker,btnName, false);
                        }
                        catch { };
                        currButtonIdx++;
                        if (currButtonIdx >= ShortCutSetting.ShortCutList.Count)
                            currButtonIdx = 0;

                    }
                }

                return;
            }
            catch (ThreadAbortException)
            {
                // can only catch a thread abort exception in non service thread!
                Thread.ResetAbort();
                return;
            }
            finally
            {
                // return to original culture              
                Thread.CurrentThread.CurrentCulture = ci;
            }
        }
        #endregion //Background worker for Data Refresh
    }
}
