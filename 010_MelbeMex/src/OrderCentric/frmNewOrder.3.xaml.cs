using Infragistics.Collections;
using System.IO.Packaging;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Infragistics;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Reporting;
using Microsoft.Win32;
using MelbeMex.DataSet;
using MelbeMex.DocumentCentric;
using MelbeMex.PatientCentric;
using MelbeMex.Personnel;
using MelbeMex.SchedulingWindow;
using MelbeMex.Scheduling.SchedulingWindow;
using MelbeMex.SecurityCentric;
using MelbeMex.SystemCentric;
using MelbeMex.User_Control;
using SrExch;

namespace MelbeMex.OrderCentric
{
    public partial class frmNewOrder : Window
    {
        /// <summary>
        /// Points at the window itself and is assigned first in InitializeComponent. Loaded and
        /// Closed are subscribed through it.
        /// </summary>
        internal frmNewOrder NewOrder;

        /// <summary>
        /// All twenty are created as new BeginStoryboard instances in InitializeComponent, so none
        /// is null once the constructor returns.
        /// </summary>
        internal BeginStoryboard SB1;
        internal BeginStoryboard SB2;
        internal BeginStoryboard SB3;
        internal BeginStoryboard SB4;
        internal BeginStoryboard SB5;
        internal BeginStoryboard SB6;
        internal BeginStoryboard SB7;
        internal BeginStoryboard SB8;
        internal BeginStoryboard SB9;
        internal BeginStoryboard SB10;
        internal BeginStoryboard SB11;
        internal BeginStoryboard SB12;
        internal BeginStoryboard SB13;
        internal BeginStoryboard SB14;
        internal BeginStoryboard SB15;
        internal BeginStoryboard SB16;
        internal BeginStoryboard SB17;
        internal BeginStoryboard SB18;
        internal BeginStoryboard SB19;
        internal BeginStoryboard SB20;

        /// <summary>
        /// Wired to the same btnClose_Click handler as btnClose, so both buttons close the window
        /// the same way.
        /// </summary>
        internal Button btnexit;
        internal DockPanel dockNewOrderDemo;
        internal Label pageTitle;
        internal Label lblName;
        internal Label lblMRN;
        internal Label lblAge;
        internal Label lblSex;
        internal Label lblStudyDate;
        internal Label lblAcct;
        internal Label lblOrder;
        internal Label lblRefMD;
        internal Label lblDesc;
        internal Label lblMod;
        internal Label lblPriority;
        internal Label lblReason;
        internal Label mainWindowError;
        internal Button btnCreate;
        internal Button btnClose;
        internal Grid extendedBox;
        internal Button btnFindPatientNotes;
        internal ListBox lbPatNotes;
        internal Button btnFindPatientAlerts;
        internal ListBox lbPatAlerts;
        internal Button btnFindPatientDocs;
        internal Button btnAddPatientDocs;
        internal ListBox lbPatientDocs;
        internal Button btnAddStudyDocs;
        internal Button btnFindStudyDocs;
        internal ListBox lbStudyDocs;
        internal Button btnFindInsurance;
        internal ListBox lbIns;
        internal DockPanel dockOrderFields;
        internal Button btnAddPatient;
        internal Button btnAutoID;
        internal Button btnFindPatient;
        internal Label lblWeight;
        internal textboxWithClear txtMrn;
        internal textboxWithClear txtLastName;
        internal textboxWithClear txtAddress;
        internal textboxWithClear txtState;
        internal maskEditor txtWorkPhone;
        internal maskEditor txtWeight;
        internal textboxWithClear txtOtherLn;
        internal Label lblHeight;
        internal textboxWithClear txtAltID;
        internal textboxWithClear txtFirstName;
        internal maskEditor txtZip;
        internal maskEditor txtHomePhone;
        internal maskEditor txtheight;
        internal textboxWithClear txtOtherFn;
        internal ComboBox comboSex;
        internal DatePicker DOB;
        internal textboxWithClear txtMI;
        internal textboxWithClear txtTitle;
        internal textboxWithClear txtCity;
        internal textboxWithClear txtCountry;
        internal textboxWithClear txtEmail;
        internal ComboBox comboPregStatus;
        internal textboxWithClear txtOtherMi;
        /// <summary>
        /// Each lock toggle (order, SUID, accession) has its own Click handler. No handler is
        /// attached to the text box beside it.
        /// </summary>
        internal ToggleButton btnOrderLock;
        internal textboxWithClear txtOrderNumb;
        internal ToggleButton btnSUIDLock;
        internal textboxWithClear txtSUID;
        internal textboxWithClear txtStation;
        internal textboxWithClear txtInsPreCert;
        internal textboxWithClear txtInsGrpID;
        internal textboxWithClear txtInsGuarantor;
        internal ToggleButton btnAccLock;
        internal textboxWithClear txtACC;
        internal textboxWithClear txtLocation;
        internal ComboBox comboPriority;
        internal textboxWithClear txtInsPolicy;
        internal textboxWithClear txtVisitID;
        internal Label lblOwner;
        internal Button btnFindReferring1;
        internal textboxWithClear txtRef1;
        internal Button btnFindReferring2;
        internal textboxWithClear txtRef2;
        internal Button btnFindReason;
        internal textboxWithClear txtReason;
        internal Button btnFindDiagnosis;
        internal textboxWithClear txtDiagnosis;
        internal Button btnFindICDCodes;
        internal ComboWithMultiple comboICD9Codes;
        internal ComboBox comboOwner;
        internal ComboBox comboSource;
        internal Grid procedureBox;
        internal Button btnDeleteProcedure;
        internal Button btnUpdateProcedure;
        internal Button btnAddProcedure;
        internal Button btnFindProcedure;
        internal textboxWithClear txtProcedureDesc;
        internal textboxWithClear txtProcedureCode;
        internal ComboBox comboModality;
        /// <summary>
        /// Hours and minutes each have their own SelectionChanged handler, so changing either one
        /// runs its handler independently.
        /// </summary>
        internal ComboBox comboHours;
        internal ComboBox comboMinutes;
        internal Grid schedulerBox;
        internal Button btnFindResource;
        internal ComboBox comboResource;
        internal Button btnFindScheduler;
        internal Grid greyOut;
        internal Grid dropPanelICDCodes;
        internal ToggleButton btnhideHeaderICDCodes;
        internal Grid gridICDCode;
        internal textboxWithClear txtfindICDCode;
        internal textboxWithClear txtfindICDDescription;
        internal Button btnSearchICDCodes;
        internal Button btnAddDBICDCodes;
        internal Button btnUpdateDBICDCodes;
        internal Button btnDeleteDBICDCodes;
        internal Button btnSelectICDCodes;
        /// <summary>
        /// The handler names end in "RecordActived" but are attached to the RecordActivated event.
        /// The same naming appears on the reason, note/alert and insurance grids.
        /// </summary>
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findICDCodes;
        internal Grid dropPanelFindPat;
        internal ToggleButton btnhideHeaderFindPat;
        internal textboxWithClear txtfindPatLast;
        internal textboxWithClear txtfindPatFirst;
        internal textboxWithClear txtfindPatMRN;
        internal ComboBox comboProcedureMOD;
        internal Button btnSearchFindPat;
        /// <summary>
        /// FieldLayoutInitialized is wired to a handler named _Initialized. Keep it on that event
        /// when renaming, not on FrameworkElement.Initialized, which fires at a different time.
        /// </summary>
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findPatProc;
        internal Grid dropPanelFindReason;
        internal ToggleButton btnhideHeaderFindReason;
        internal textboxWithClear txtfindReasonExamReason;
        internal Button btnSearchFindReason;
        internal Button btnAddDBFindReason;
        internal Button btnUpdateDBFindReason;
        internal Button btnDeleteDBFindReason;
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findReasonDiag;
        internal Grid dropPanelFindReferring1;
        internal ToggleButton btnhideHeaderFindReferring1;
        internal Grid gridNewRefPhy;
        internal textboxWithClear txtfindReferring;
        internal Button btnSearchReferring;
        /// <summary>
        /// This grid handles both PreviewMouseLeftButtonUp and PreviewMouseDoubleClick. By the time
        /// a double-click is raised, the first click's button-up has already run, so the
        /// single-click handler always runs before the double-click handler. The same holds for the
        /// note/alert and insurance grids.
        /// </summary>
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findRefphy;
        internal Grid gridAddRefPhys;
        internal textboxWithClear txtfindReferring1Last;
        internal textboxWithClear txtfindReferring1MI;
        internal textboxWithClear txtfindReferring1First;
        internal textboxWithClear txtfindReferring1NPI;
        internal textboxWithClear txtfindReferring1Specialty;
        internal textboxWithClear txtfindReferring1Phone;
        internal textboxWithClear txtfindReferring1Fax;
        internal textboxWithClear txtfindReferring1Email;
        internal Button btnAddDBReferring;
        internal Button btnSaveUseNewRef;
        internal Grid dropPanelFindResource;
        internal ToggleButton btnhideHeaderFindResource;
        internal Label lblEditRes;
        /// <summary>
        /// These radio buttons use Click, not Checked. Setting IsChecked from code therefore does
        /// not run rbtnNew_Click or rbtnUpdate_Click.
        /// </summary>
        internal RadioButton rbtnNew;
        internal RadioButton rbtnUpdate;
        internal Label dropPanelResError;
        internal ComboBox comboMod;
        internal ComboBox comboRes;
        internal textboxWithClear txtRescourceDesc;
        internal Grid gridAvailability;
        internal Label lblPrecision;
        internal ComboBox comboPrecision;
        internal ComboBox cboStart;
        /// <summary>
        /// Only cboStart raises a handler on selection change. Changing cboEnd runs nothing here.
        /// </summary>
        internal ComboBox cboEnd;
        /// <summary>
        /// One DataGrid per weekday, Sunday through Saturday. None of the seven has an event
        /// handler attached. Weekday actions arrive through ApplyForWeekdayCmd and
        /// RemoveForWeekdayCmd.
        /// </summary>
        internal DataGrid grdHoursSun;
        internal DataGrid grdHoursMon;
        internal DataGrid grdHoursTue;
        internal DataGrid grdHoursWed;
        internal DataGrid grdHoursThu;
        internal DataGrid grdHoursFri;
        internal DataGrid grdHoursSat;
        internal Button btnChgRes;
        internal Button btnDeleteRes;
        internal Grid dropPanelFindScheduler;
        internal ToggleButton btnhideHeaderFindScheduler;
        internal DatePicker dateOrderDate;
        internal ComboWithCheckboxes SchedMod;
        internal Label lblSchedProcId;
        internal Label lblSchedDesc;
        internal ComboBox comboView;
        internal Infragistics.Controls.Schedules.XamScheduleDataManager dataMgr;
        internal Infragistics.Controls.Schedules.XamDayView dayView;
        internal Grid dropPanelFindPatientNotes;
        internal ToggleButton btnhideHeaderFindPatientNotes;
        internal Grid gridSearchNotesAltert;
        internal textboxWithClear txtSearchPatientNotes;
        internal Button btnSearchPatientNotes;
        internal Button btnAddDBPatientNotes;
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findNoteAlert;
        internal Grid gridNotesList;
        internal ListBox lbDropPanelPatNote;
        internal textboxWithClear txtAddPatientNotes;
        internal Button btnDeletePatNoteAlert;
        internal Button btnReplacePatNoteAlert;
        internal Button btnAddPatNoteAlert;
        internal Grid dropPanelFindInsurance;
        internal ToggleButton btnhideHeaderFindInsurance;
        internal textboxWithClear txtSearchIns;
        internal Button btnSearchIns;
        internal Infragistics.Windows.DataPresenter.XamDataGrid xamDataGrid_findInsurance;
        internal ListBox lbInsCurComp;
        internal Button btnDeleteIns;
        internal Grid gridNewIns;
        internal textboxWithClear txtInsNameIns1;
        internal textboxWithClear txtAddressIns1;
        internal textboxWithClear txtCityIns1;
        internal textboxWithClear txtStateIns1;
        internal textboxWithClear txtZipIns1;
        internal textboxWithClear txtPhoneIns1;
        internal textboxWithClear txtAuthIns1;
        internal Button btnDeleteDBIns;
        internal Button btnUpdateDBIns;
        internal Button btnAddDBIns;
        internal Button btnAddOrderIns;

        /// <summary>
        /// All fields and event subscriptions are set inside InitializeComponent. No member may be
        /// touched before this call completes.
        /// </summary>
        public frmNewOrder()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every control is built in code here rather than loaded from markup, and each handler is
        /// attached right after its control is created. The window-level command bindings catch
        /// commands routed up from any child element, and each binding's CanExecute handler decides
        /// whether that command is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            NewOrder = this;
            NewOrder.Loaded += NewOrder_Loaded;
            NewOrder.Closed += NewOrder_Closed;

            SB1 = new BeginStoryboard();
            SB2 = new BeginStoryboard();
            SB3 = new BeginStoryboard();
            SB4 = new BeginStoryboard();
            SB5 = new BeginStoryboard();
            SB6 = new BeginStoryboard();
            SB7 = new BeginStoryboard();
            SB8 = new BeginStoryboard();
            SB9 = new BeginStoryboard();
            SB10 = new BeginStoryboard();
            SB11 = new BeginStoryboard();
            SB12 = new BeginStoryboard();
            SB13 = new BeginStoryboard();
            SB14 = new BeginStoryboard();
            SB15 = new BeginStoryboard();
            SB16 = new BeginStoryboard();
            SB17 = new BeginStoryboard();
            SB18 = new BeginStoryboard();
            SB19 = new BeginStoryboard();
            SB20 = new BeginStoryboard();

            CommandBindings.Add(new CommandBinding(FindPatProcCmd, FindPatProcCmd_Executed, FindPatProcCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(FindReasonDiagnCmd, FindReasonDiagnCmd_Executed, FindReasonDiagnCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(FindRefPhyCmd, FindRefPhyCmd_Executed, FindRefPhyCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(FindNoteAlertCmd, FindNoteAlertCmd_Executed, FindNoteAlertCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(FindInsuranceCmd, FindInsuranceCmd_Executed, FindInsuranceCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(AddPatProcCmd, AddPatProcCmd_Executed, AddPatProcCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(UpdatePatProcCmd, UpdatePatProcCmd_Executed, UpdatePatProcCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(DeletePatProcCmd, DeletePatProcCmd_Executed, DeletePatProcCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(AddPreDefsCmd, AddPreDefsCmd_Executed, AddPreDefsCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(UpdatePreDefsCmd, UpdatePreDefsCmd_Executed, UpdatePreDefsCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(DeletePreDefsCmd, DeletePreDefsCmd_Executed, DeletePreDefsCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplyForWeekdayCmd, ApplyForWeekdayCmd_Executed, ApplyForWeekdayCmd_CanExecute));
            CommandBindings.Add(new CommandBinding(RemoveForWeekdayCmd, RemoveForWeekdayCmd_Executed, RemoveForWeekdayCmd_CanExecute));

            btnexit = new Button();
            btnexit.Click += btnClose_Click;
            dockNewOrderDemo = new DockPanel();
            pageTitle = new Label();
            lblName = new Label();
            lblMRN = new Label();
            lblAge = new Label();
            lblSex = new Label();
            lblStudyDate = new Label();
            lblAcct = new Label();
            lblOrder = new Label();
            lblRefMD = new Label();
            lblDesc = new Label();
            lblMod = new Label();
            lblPriority = new Label();
            lblReason = new Label();
            mainWindowError = new Label();
            btnCreate = new Button();
            btnCreate.Click += btnCreate_Click;
            btnClose = new Button();
            btnClose.Click += btnClose_Click;
            extendedBox = new Grid();
            btnFindPatientNotes = new Button();
            lbPatNotes = new ListBox();
            btnFindPatientAlerts = new Button();
            lbPatAlerts = new ListBox();
            btnFindPatientDocs = new Button();
            btnFindPatientDocs.Click += btnFindPatientDocs_Click;
            btnAddPatientDocs = new Button();
            btnAddPatientDocs.Click += btnAddPatientDocs_Click;
            lbPatientDocs = new ListBox();
            btnAddStudyDocs = new Button();
            btnAddStudyDocs.Click += btnAddStudyDocs_Click;
            btnFindStudyDocs = new Button();
            btnFindStudyDocs.Click += btnFindStudyDocs_Click;
            lbStudyDocs = new ListBox();
            btnFindInsurance = new Button();
            lbIns = new ListBox();
            dockOrderFields = new DockPanel();
            btnAddPatient = new Button();
            btnAutoID = new Button();
            btnAutoID.Click += btnAutoID_Click;
            btnFindPatient = new Button();
            lblWeight = new Label();
            txtMrn = new textboxWithClear();
            txtLastName = new textboxWithClear();
            txtAddress = new textboxWithClear();
            txtState = new textboxWithClear();
            txtWorkPhone = new maskEditor();
            txtWeight = new maskEditor();
            txtOtherLn = new textboxWithClear();
            lblHeight = new Label();
            txtAltID = new textboxWithClear();
            txtFirstName = new textboxWithClear();
            txtZip = new maskEditor();
            txtHomePhone = new maskEditor();
            txtheight = new maskEditor();
            txtOtherFn = new textboxWithClear();
            comboSex = new ComboBox();
            DOB = new DatePicker();
            txtMI = new textboxWithClear();
            txtTitle = new textboxWithClear();
            txtCity = new textboxWithClear();
            txtCountry = new textboxWithClear();
            txtEmail = new textboxWithClear();
            comboPregStatus = new ComboBox();
            txtOtherMi = new textboxWithClear();
            btnOrderLock = new ToggleButton();
            btnOrderLock.Click += btnOrderLock_Click;
            txtOrderNumb = new textboxWithClear();
            btnSUIDLock = new ToggleButton();
            btnSUIDLock.Click += btnSUIDLock_Click;
            txtSUID = new textboxWithClear();
            txtStation = new textboxWithClear();
            txtInsPreCert = new textboxWithClear();
            txtInsGrpID = new textboxWithClear();
            txtInsGuarantor = new textboxWithClear();
            btnAccLock = new ToggleButton();
            btnAccLock.Click += btnAccLock_Click;
            txtACC = new textboxWithClear();
            txtLocation = new textboxWithClear();
            comboPriority = new ComboBox();
            txtInsPolicy = new textboxWithClear();
            txtVisitID = new textboxWithClear();
            lblOwner = new Label();
            btnFindReferring1 = new Button();
            txtRef1 = new textboxWithClear();
            btnFindReferring2 = new Button();
            txtRef2 = new textboxWithClear();
            btnFindReason = new Button();
            txtReason = new textboxWithClear();
            btnFindDiagnosis = new Button();
            txtDiagnosis = new textboxWithClear();
            btnFindICDCodes = new Button();
            btnFindICDCodes.Click += btnFindICDCodes_Click;
            comboICD9Codes = new ComboWithMultiple();
            comboOwner = new ComboBox();
            comboOwner.SelectionChanged += comboOwner_SelectionChanged;
            comboSource = new ComboBox();
            comboSource.SelectionChanged += comboSource_SelectionChanged;
            procedureBox = new Grid();
            btnDeleteProcedure = new Button();
            btnUpdateProcedure = new Button();
            btnAddProcedure = new Button();
            btnFindProcedure = new Button();
            txtProcedureDesc = new textboxWithClear();
            txtProcedureCode = new textboxWithClear();
            comboModality = new ComboBox();
            comboModality.SelectionChanged += comboModality_SelectionChanged;
            comboHours = new ComboBox();
            comboHours.SelectionChanged += comboHours_SelectionChanged;
            comboMinutes = new ComboBox();
            comboMinutes.SelectionChanged += comboMinutes_SelectionChanged;
            schedulerBox = new Grid();
            btnFindResource = new Button();
            btnFindResource.Click += btnFindResource_Click;
            comboResource = new ComboBox();
            comboResource.SelectionChanged += comboResource_SelectionChanged;
            btnFindScheduler = new Button();
            btnFindScheduler.Click += btnFindScheduler_Click;
            greyOut = new Grid();

            dropPanelICDCodes = new Grid();
            btnhideHeaderICDCodes = new ToggleButton();
            gridICDCode = new Grid();
            txtfindICDCode = new textboxWithClear();
            txtfindICDDescription = new textboxWithClear();
            btnSearchICDCodes = new Button();
            btnSearchICDCodes.Click += btnSearchICDCodes_Click;
            btnAddDBICDCodes = new Button();
            btnAddDBICDCodes.Click += btnAddDBICDCodes_Click;
            btnUpdateDBICDCodes = new Button();
            btnUpdateDBICDCodes.Click += btnUpdateDBICDCodes_Click;
            btnDeleteDBICDCodes = new Button();
            btnDeleteDBICDCodes.Click += btnDeleteDBICDCodes_Click;
            btnSelectICDCodes = new Button();
            btnSelectICDCodes.Click += btnSelectICDCodes_Click;
            xamDataGrid_findICDCodes = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findICDCodes.RecordActivated += xamDataGrid_findICDCodes_RecordActived;

            dropPanelFindPat = new Grid();
            btnhideHeaderFindPat = new ToggleButton();
            txtfindPatLast = new textboxWithClear();
            txtfindPatFirst = new textboxWithClear();
            txtfindPatMRN = new textboxWithClear();
            comboProcedureMOD = new ComboBox();
            comboProcedureMOD.SelectionChanged += comboProcedureMOD_SelectionChanged;
            btnSearchFindPat = new Button();
            btnSearchFindPat.Click += btnSearchFindPat_Click;
            xamDataGrid_findPatProc = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findPatProc.PreviewMouseDoubleClick += xamDataGrid_findPatProc_PreviewMouseDoubleClick;
            xamDataGrid_findPatProc.Sorted += xamDataGrid_findPatProc_Sorted;
            xamDataGrid_findPatProc.FieldLayoutInitialized += xamDataGrid_findPatProc_Initialized;

            dropPanelFindReason = new Grid();
            btnhideHeaderFindReason = new ToggleButton();
            txtfindReasonExamReason = new textboxWithClear();
            btnSearchFindReason = new Button();
            btnSearchFindReason.Click += btnSearchFindReason_Click;
            btnAddDBFindReason = new Button();
            btnUpdateDBFindReason = new Button();
            btnDeleteDBFindReason = new Button();
            xamDataGrid_findReasonDiag = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findReasonDiag.PreviewMouseDoubleClick += xamDataGrid_findReasonDiag_PreviewMouseDoubleClick;
            xamDataGrid_findReasonDiag.RecordActivated += xamDataGrid_findReasonDiag_RecordActived;
            xamDataGrid_findReasonDiag.FieldLayoutInitialized += xamDataGrid_findReasonDiag_FieldLayoutInitialized;

            dropPanelFindReferring1 = new Grid();
            btnhideHeaderFindReferring1 = new ToggleButton();
            gridNewRefPhy = new Grid();
            txtfindReferring = new textboxWithClear();
            btnSearchReferring = new Button();
            btnSearchReferring.Click += btnSearchReferring_Click;
            xamDataGrid_findRefphy = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findRefphy.PreviewMouseDoubleClick += xamDataGrid_findRefphy_PreviewMouseDoubleClick;
            xamDataGrid_findRefphy.PreviewMouseLeftButtonUp += xamDataGrid_findRefphy_PreviewMouseLeftButtonUp;
            gridAddRefPhys = new Grid();
            txtfindReferring1Last = new textboxWithClear();
            txtfindReferring1MI = new textboxWithClear();
            txtfindReferring1First = new textboxWithClear();
            txtfindReferring1NPI = new textboxWithClear();
            txtfindReferring1Specialty = new textboxWithClear();
            txtfindReferring1Phone = new textboxWithClear();
            txtfindReferring1Fax = new textboxWithClear();
            txtfindReferring1Email = new textboxWithClear();
            btnAddDBReferring = new Button();
            btnAddDBReferring.Click += btnAddDBReferring_Click;
            btnSaveUseNewRef = new Button();
            btnSaveUseNewRef.Click += btnSaveUseNewRef_Click;

            dropPanelFindResource = new Grid();
            btnhideHeaderFindResource = new ToggleButton();
            lblEditRes = new Label();
            rbtnNew = new RadioButton();
            rbtnNew.Click += rbtnNew_Click;
            rbtnUpdate = new RadioButton();
            rbtnUpdate.Click += rbtnUpdate_Click;
            dropPanelResError = new Label();
            comboMod = new ComboBox();
            comboMod.SelectionChanged += comboMod_SelectionChanged;
            comboRes = new ComboBox();
            comboRes.SelectionChanged += comboRes_SelectionChanged;
            txtRescourceDesc = new textboxWithClear();
            gridAvailability = new Grid();
            lblPrecision = new Label();
            comboPrecision = new ComboBox();
            comboPrecision.SelectionChanged += comboPrecision_SelectionChanged;
            cboStart = new ComboBox();
            cboStart.SelectionChanged += cboStart_SelectionChanged;
            cboEnd = new ComboBox();
            grdHoursSun = new DataGrid();
            grdHoursMon = new DataGrid();
            grdHoursTue = new DataGrid();
            grdHoursWed = new DataGrid();
            grdHoursThu = new DataGrid();
            grdHoursFri = new DataGrid();
            grdHoursSat = new DataGrid();
            btnChgRes = new Button();
            btnChgRes.Click += btnChgRes_Click;
            btnDeleteRes = new Button();
            btnDeleteRes.Click += btnDeleteRes_Click;

            dropPanelFindScheduler = new Grid();
            btnhideHeaderFindScheduler = new ToggleButton();
            dateOrderDate = new DatePicker();
            dateOrderDate.SelectedDateChanged += dateOrderDate_SelectedDateChanged;
            SchedMod = new ComboWithCheckboxes();
            lblSchedProcId = new Label();
            lblSchedDesc = new Label();
            comboView = new ComboBox();
            comboView.SelectionChanged += comboView_SelectionChanged;
            dataMgr = new Infragistics.Controls.Schedules.XamScheduleDataManager();
            dayView = new Infragistics.Controls.Schedules.XamDayView();

            dropPanelFindPatientNotes = new Grid();
            btnhideHeaderFindPatientNotes = new ToggleButton();
            gridSearchNotesAltert = new Grid();
            txtSearchPatientNotes = new textboxWithClear();
            btnSearchPatientNotes = new Button();
            btnSearchPatientNotes.Click += btnSearchPatientNotes_Click;
            btnAddDBPatientNotes = new Button();
            xamDataGrid_findNoteAlert = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findNoteAlert.PreviewMouseLeftButtonUp += xamDataGrid_findNoteAlert_PreviewMouseLeftButtonUp;
            xamDataGrid_findNoteAlert.PreviewMouseDoubleClick += xamDataGrid_findNoteAlert_PreviewMouseDoubleClick;
            xamDataGrid_findNoteAlert.RecordActivated += xamDataGrid_findNoteAlert_RecordActived;
            gridNotesList = new Grid();
            lbDropPanelPatNote = new ListBox();
            txtAddPatientNotes = new textboxWithClear();
            btnDeletePatNoteAlert = new Button();
            btnDeletePatNoteAlert.Click += btnDeletePatNoteAlert_Click;
            btnReplacePatNoteAlert = new Button();
            btnReplacePatNoteAlert.Click += btnReplacePatNoteAlert_Click;
            btnAddPatNoteAlert = new Button();
            btnAddPatNoteAlert.Click += btnAddPatNoteAlert_Click;

            dropPanelFindInsurance = new Grid();
            btnhideHeaderFindInsurance = new ToggleButton();
            txtSearchIns = new textboxWithClear();
            btnSearchIns = new Button();
            btnSearchIns.Click += btnSearchIns_Click;
            xamDataGrid_findInsurance = new Infragistics.Windows.DataPresenter.XamDataGrid();
            xamDataGrid_findInsurance.PreviewMouseLeftButtonUp += xamDataGrid_findInsurance_PreviewMouseLeftButtonUp;
            xamDataGrid_findInsurance.PreviewMouseDoubleClick += xamDataGrid_findInsurance_PreviewMouseDoubleClick;
            xamDataGrid_findInsurance.RecordActivated += xamDataGrid_findInsurance_RecordActived;
            lbInsCurComp = new ListBox();
            btnDeleteIns = new Button();
            btnDeleteIns.Click += btnDeleteIns_Click;
            gridNewIns = new Grid();
            txtInsNameIns1 = new textboxWithClear();
            txtAddressIns1 = new textboxWithClear();
            txtCityIns1 = new textboxWithClear();
            txtStateIns1 = new textboxWithClear();
            txtZipIns1 = new textboxWithClear();
            txtPhoneIns1 = new textboxWithClear();
            txtAuthIns1 = new textboxWithClear();
            btnDeleteDBIns = new Button();
            btnDeleteDBIns.Click += btnDeleteDBIns_Click;
            btnUpdateDBIns = new Button();
            btnUpdateDBIns.Click += btnUpdateDBIns_Click;
            btnAddDBIns = new Button();
            btnAddDBIns.Click += btnAddDBIns_Click;
            btnAddOrderIns = new Button();
            btnAddOrderIns.Click += btnAddOrderIns_Click;
        }
    }
}
