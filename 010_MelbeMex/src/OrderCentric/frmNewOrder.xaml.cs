/*
 * Drives a window for creating a new order or updating an existing one, chosen by the flags the
 * constructor stores. NewOrder_Loaded builds a ReschdNewOrderViewModel from the incoming order and
 * those flags, then binds it to the controls. It switches labels and visibility between the two
 * modes, converts weight and height to the configured units, and reads saved grid sort settings
 * from PCLayout.ini. The find command fills one shared drop panel with either patients or
 * procedures. On close, the caller's callbacks run according to the mode, the sort settings are
 * written back, and a full garbage collection is forced.
 */
using Infragistics.Controls.Menus;
using Infragistics.Controls.Schedules;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// Interaction logic for frmNewOrder.xaml
    /// </summary>
    public partial class frmNewOrder : Window
    {
        #region Public Variables
        /// <summary>
        /// Invoked on close with m_noOrder, only when editing an existing order that did not come
        /// from the scheduler and m_noOrder is non-null.
        /// </summary>
        public Action<Order> RefreshOrderList;
        /// <summary>
        /// Invoked on close when the order is new or came from the scheduler, regardless of whether
        /// anything was saved.
        /// </summary>
        public Action OnSearch;
        /// <summary>
        /// Passed to RefreshOrderList on close, and used by RefreshFields as the data context of
        /// the demographics dock.
        /// </summary>
        public Order m_noOrder { get; private set; }
        /// <summary>
        /// Together with m_noIsFromScheduler, selects the layout applied in NewOrder_Loaded and
        /// which callbacks fire in NewOrder_Closed.
        /// </summary>
        public bool m_noIsNewOrder = false;
        public bool m_noIsFromScheduler = false;
        /// <summary>
        /// The order handed to the constructor; for existing orders not from the scheduler, the
        /// demographics dock binds to this object instead of m_noOrderVM.Order.
        /// </summary>
        private Order m_noOriginalOrder = new Order();
        #endregion
        #region Private Variables
        /// <summary>
        /// Only forwarded to the view model's constructor; nothing else in this window reads it.
        /// </summary>
        private bool m_isFromSchedulerReschedule = false;

        /// <summary>
        /// Created in NewOrder_Loaded, not in the constructor, so it stays null until the window
        /// has loaded.
        /// </summary>
        private ReschdNewOrderViewModel m_noOrderVM;
        private FindPatProcViewModel m_noFindPatORProcVM;
        private FindReasonDiagnViewModel m_noFindReasonORDiagVM;
        private FindPatNoteAlertViewModel m_noFindNoteORAlertVM;
        private ScheduleOrderViewModel m_noScheduleOrderVM;
        private ListScheduleDataConnector m_noDataConnector;
        private XamScheduleDataManager m_noDataManager;
        private CalendarGroupCollection m_noCalGroups;
        private ResourceEditorViewModel m_noResEditorVM;
        public WorkingHoursCollection m_noWorkingHours = new WorkingHoursCollection();
        public ObservableCollection<Appointment> m_noAppointments = new ObservableCollection<Appointment>();
        private bool m_noFirstTime = true;
        private bool m_noIsDoubleClick = false;
        private string old_Note_Alert = "";
        private string old_reason_Diagn = "";
        /// <summary>
        /// Sort settings for the patient and procedure grids in the find panel. They are loaded
        /// from the INI file only when both field name and direction are stored, re-added each time
        /// the panel opens, and written back on close when non-null.
        /// </summary>
        private FieldSortDescription fsd_pat;
        private FieldSortDescription fsd_proc;

        /// <summary>
        /// Filled only by the parameterized constructor; the parameterless one leaves it empty.
        /// </summary>
        private string m_INIpath = "";
        private ObservableNodeList m_multiSelectMod = new ObservableNodeList();
        /// <summary>
        /// INI section and key names shared by the load in NewOrder_Loaded and the save in
        /// NewOrder_Closed, so both must use the same strings.
        /// </summary>
        private string ordergrid = "Order Grid";
        private string patsorting = "Find Patient Sorting";
        private string patsortDirc = "Find Patient Sorting Direction";
        private string procsorting = "Find Procedure Sorting";
        private string procsortDirc = "Find Procedure Sorting Direction";
        #endregion
        #region Constructor
        public frmNewOrder()
        {
            InitializeComponent();
            Owner = Functions.GetOwnerWindow();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so controls and Owner exist before the
        /// fields are set. The path is plain concatenation, so settings.INIPath must already end
        /// with a separator: "C:\cfg\" gives "C:\cfg\PCLayout.ini".
        /// </summary>
        public frmNewOrder(Order order, bool isNewOrder, bool isFromScheduler, bool isFromSchedulerReschedule)
            : this()
        {
            m_noIsNewOrder = isNewOrder;
            m_noIsFromScheduler = isFromScheduler;
            m_isFromSchedulerReschedule = isFromSchedulerReschedule;
            m_noOriginalOrder = order;
            m_INIpath = settings.INIPath + @"PCLayout.ini";
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Performs all view setup; any exception is shown in a message box and the remaining setup
        /// steps are skipped.
        /// </summary>
        private void NewOrder_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                comboModality.ItemsSource = settings.ORDERMODALITY;
                comboSex.ItemsSource = settings.SEXLIST_ALLU;
                comboHours.ItemsSource = settings.ORDERDURATION_HOURS;
                comboMinutes.ItemsSource = settings.ORDERDURATION_MINS;
                comboPriority.ItemsSource = settings.ORDERPRIORITY_NOBLANK;
                comboPregStatus.ItemsSource = settings.ORDERPREGSTATUS;

                m_noOrderVM = new ReschdNewOrderViewModel(m_noOriginalOrder, m_noIsNewOrder, m_noIsFromScheduler, m_isFromSchedulerReschedule);
                /// Only set binding on dock which has the main fields
                
                dockOrderFields.DataContext  = m_noOrderVM.Order;

                comboResource.ItemsSource = m_noOrderVM.listResourceName;
                lbPatNotes.ItemsSource = m_noOrderVM.listPatNote;
                lbPatAlerts.ItemsSource = m_noOrderVM.listPatAlert;
                lbStudyDocs.ItemsSource = m_noOrderVM.listStudyDoc;
                lbStudyDocs.DisplayMemberPath = "Description";
                lbPatientDocs.ItemsSource = m_noOrderVM.listPatientDoc;
                lbPatientDocs.DisplayMemberPath = "Description";
                lbIns.ItemsSource = m_noOrderVM.listOrderIns;
                lbIns.DisplayMemberPath = "Insurer";
                comboICD9Codes.ItemsSource = m_noOrderVM.ICD9NodeList;

                // With no resources to pick from, the scheduler button is disabled and dimmed.
                if (m_noOrderVM.listResourceName.Count == 0)
                {
                    btnFindScheduler.IsEnabled = false;
                    btnFindScheduler.Opacity = 0.5;
                }

                // New order: demographics bind to the view model's order, and the owner defaults
                // to the first entry of OwnerList. Coming from the scheduler, modality, resource
                // and owner are locked through AllowSelectResource(false).
                if (m_noIsNewOrder)
                {
                    dockNewOrderDemo.DataContext = m_noOrderVM.Order;

                    if (m_noIsFromScheduler)
                    {
                        AllowSelectResource(false);
                    }

                    comboOwner.ItemsSource = OrderView.m_odConfig.OwnerList;
                    this.comboOwner.SelectedItem = OrderView.m_odConfig.OwnerList[0];
                    
                    // Adding study documents is hidden for new orders, and searching for them is
                    // disabled.
                    btnAddStudyDocs.Visibility = Visibility.Collapsed;
                    btnFindStudyDocs.IsEnabled = false;
                }
                else
                {
                    // Existing order: the title and the create button switch to the update
                    // resource strings and the owner selector is hidden. The exam-code flag is
                    // reset on both order objects, because either one may be the bound one.
                    dockNewOrderDemo.DataContext = m_noIsFromScheduler ? m_noOrderVM.Order : m_noOriginalOrder;
                    pageTitle.Content = Functions.GetString("resReschedule");
                    btnCreate.Content = Functions.GetString("resUpdate");
                    comboOwner.Visibility = Visibility.Collapsed;
                    lblOwner.Visibility = Visibility.Collapsed;
                    m_noOriginalOrder.IsExamCodeChanged = false;
                    m_noOrderVM.Order.IsExamCodeChanged = false;
                }

                // The order number, accession number and study UID boxes are always read-only here
                // and dimmed to 0.5 opacity.
                mainWindowError.Content = "";
                mainWindowError.Visibility = Visibility.Hidden;
                txtOrderNumb.IsEnabled = false;
                txtOrderNumb.Opacity = 0.5;
                txtACC.IsEnabled = false;
                txtACC.Opacity = 0.5;
                txtSUID.IsEnabled = false;
                txtSUID.Opacity = 0.5;

                txtVisitID.textArea.MaxLength = 16;
                // The change flags are cleared after the data contexts are set, so the order
                // starts out marked as unchanged.
                m_noOrderVM.Order.IsProcedureChanged = false;
                m_noOrderVM.Order.IsOrderChanged = false;

                // Index 0 keeps kilograms and centimetres as stored; any other index fills the
                // display strings with values converted to pounds and inches, with matching
                // labels.
                if (settings.UnitFormatIndex == 0)
                {
                    lblWeight.Content = SyroTec.Common.Functions.GetString(326); //Weight(Kg)
                    lblHeight.Content = SyroTec.Common.Functions.GetString(330); //Height(Cm)
                    m_noOrderVM.Order.WeightStr = m_noOrderVM.Order.WeightKg;
                    m_noOrderVM.Order.HeightStr = m_noOrderVM.Order.HeightCm;
                }
                else
                {
                    lblWeight.Content = SyroTec.Common.Functions.GetString(327); //Weight(Lb)
                    lblHeight.Content = SyroTec.Common.Functions.GetString(331); //Height(Inch)
                    m_noOrderVM.Order.WeightStr = Functions.ConvertToLbFromKg(m_noOrderVM.Order.WeightKg);
                    m_noOrderVM.Order.HeightStr = Functions.ConvertFromCMtoInch(m_noOrderVM.Order.HeightCm);
                }

                // Both the field name and the direction must be non-empty to build a sort. The
                // direction compare is exact, so "Descending" gives Descending, while "descending"
                // or any other text gives Ascending.
                string index = ReadWriteINIfile.ReadString(ordergrid, patsorting, m_INIpath);
                string orderDirection = ReadWriteINIfile.ReadString(ordergrid, patsortDirc, m_INIpath);

                if (!string.IsNullOrEmpty(index) && !string.IsNullOrEmpty(orderDirection))
                {
                    fsd_pat = new FieldSortDescription();
                    fsd_pat.FieldName = index;
                    fsd_pat.Direction = (orderDirection == "Descending" ? System.ComponentModel.ListSortDirection.Descending :
                        System.ComponentModel.ListSortDirection.Ascending);
                }

                // Same rule for the procedure grid, reusing the two locals.
                index = ReadWriteINIfile.ReadString(ordergrid, procsorting, m_INIpath);
                orderDirection = ReadWriteINIfile.ReadString(ordergrid, procsortDirc, m_INIpath);
                if (!string.IsNullOrEmpty(index) && !string.IsNullOrEmpty(orderDirection))
                {
                    fsd_proc = new FieldSortDescription();
                    fsd_proc.FieldName = index;
                    fsd_proc.Direction = (orderDirection == "Descending" ? System.ComponentModel.ListSortDirection.Descending :
                        System.ComponentModel.ListSortDirection.Ascending);
                }

                // From the scheduler, the order's own Source is used; otherwise the default source
                // from the layout settings is used. Either value is handed to SetSourceLock for
                // comboSource.
                var defaultSource = m_noIsFromScheduler ? m_noOrderVM.Order.Source : PCLayoutINI.GeneralSetting.Instance.DefaultSource_Order;
                OrderHelper.SetSourceLock(comboSource, defaultSource);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches fresh auto numbers from the view model and copies the order and accession
        /// numbers into m_noOrder. It blanks the study UID and scheduled step fields, clears the
        /// modality, duration and resource selections, and rebinds the demographics dock to
        /// m_noOrder. It needs both m_noOrder and m_noOrderVM to be set.
        /// </summary>
        private void RefreshFields()
        {
            m_noOrderVM.GetAutoNumbers();
            m_noOrder.OrderNumber = m_noOrderVM.Order.OrderNumber;
            m_noOrder.AccessionNumber = m_noOrderVM.Order.AccessionNumber;
            m_noOrder.StudyInstanceUID = "";
            m_noOrder.SchedProcStepID = "";
            m_noOrder.SchedProcStepDescription = "";
            comboModality.SelectedIndex = -1;
            comboHours.SelectedIndex = -1;
            comboMinutes.SelectedIndex = -1;
            comboResource.SelectedIndex = -1;
            btnFindScheduler.Content = Functions.GetString("resScheduleOrder");
            dockNewOrderDemo.DataContext = m_noOrder;
        }

        /// <summary>
        /// Enables or disables resource selection as a group. Passing true re-enables the scheduler
        /// button even when NewOrder_Loaded disabled it for having no resources.
        /// </summary>
        private void AllowSelectResource(bool allow)
        {
            comboModality.IsEnabled = allow;
            comboResource.IsEnabled = allow;
            comboOwner.IsEnabled= allow;
            btnFindScheduler.IsEnabled = allow;

            if (!allow)
            {
                btnFindScheduler.Opacity = 0.5;
            }
            else
            {
                btnFindScheduler.Opacity = 1;
            }
        }

        /// <summary>
        /// Lets the user drag the window by pressing anywhere on it. The button-state check matters
        /// because DragMove throws when the left button is not down.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Runs the caller callbacks first, then persists the grid sorting, then detaches from the
        /// data manager.
        /// </summary>
        private void NewOrder_Closed(object sender, EventArgs e)
        {
            if (RefreshOrderList != null && !m_noIsNewOrder && !m_noIsFromScheduler && m_noOrder != null)
            {
                RefreshOrderList(m_noOrder);
            }

            if (OnSearch!=null)
            {
                // Reduces to: a new order, or any order opened from the scheduler.
                if (m_noIsNewOrder || (!m_noIsNewOrder && m_noIsFromScheduler))
                {
                    OnSearch();
                }
            }

            //Save the PatProc sorting 
            if (fsd_pat != null)
            {
                // Each pair of values is staged separately, and a single Save call afterwards
                // writes the file if either sort exists.
                ReadWriteINIfile.SaveSectionValue(ordergrid, patsorting, fsd_pat.FieldName, m_INIpath, false);
                ReadWriteINIfile.SaveSectionValue(ordergrid, patsortDirc, fsd_pat.Direction.ToString(), m_INIpath, false);
            }
            if (fsd_proc != null)
            {
                ReadWriteINIfile.SaveSectionValue(ordergrid, procsorting, fsd_proc.FieldName, m_INIpath, false);
                ReadWriteINIfile.SaveSectionValue(ordergrid, procsortDirc, fsd_proc.Direction.ToString(), m_INIpath, false);
            }
            if (fsd_pat != null || fsd_proc != null)
            {
                ReadWriteINIfile.Save(m_INIpath);
            }

            if (m_noDataManager !=null)
            {
                // Detaching the handler stops the data manager from referencing this window
                // through it.
                m_noDataManager.ActivityDialogDisplaying -= m_noDataManager_ActivityDialogDisplaying;
            }
            // Collects, waits for finalizers, then collects again so objects released by those
            // finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        
        /// <summary>
        /// The command is always available; Handled stops the query from routing further up the
        /// tree.
        /// </summary>
        private void FindPatProcCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// The Parameter string picks the mode, either "Patient" or "Procedure". Any exception is
        /// silently discarded, so a failed load simply leaves the panel as it was.
        /// </summary>
        private void FindPatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                /// Open drop panel "FindPatProc" to search Patient or Procedure
                /// This dropdown panel is General, meaning that users use this to search Patient or Procedure because 2 searches
                /// are so identical. When they are opening this drowpdown panel, it needs to wether where the user comes from
                /// and set the texboxes and grids accordinglly.
                string frmType = e.Parameter.ToString(); // Patient or procedure

                // ******Retrieve the current MRN, procedure code and modality for loading to textboxes 
                string patId = string.Empty;
                string procCode = string.Empty;
                string procMod = string.Empty;
                // Prefill values come from the current order when the view model exists; otherwise
                // the searches start empty.
                if (this.m_noOrderVM != null)
                {
                    patId = this.m_noOrderVM.Order.MRN;
                    procCode = this.m_noOrderVM.Order.SchedProcStepID;
                    procMod = this.m_noOrderVM.Order.Modality;
                }

                // A new panel view model is created on every open, so search text from a previous
                // open is not kept.
                m_noFindPatORProcVM = new FindPatProcViewModel(frmType);
                this.dropPanelFindPat.DataContext = m_noFindPatORProcVM;

                // Patient mode searches by MRN, last name and first name, shows the MRN box, and
                // hides the modality filter.
                if (frmType.Equals("Patient"))
                {
                    m_noOrderVM.LoadPatProcDropPanelList(frmType, patId, m_noOrderVM.Order.LastName, m_noOrderVM.Order.FirstName);
                    m_noFindPatORProcVM.txtMRN = patId;
                    m_noFindPatORProcVM.txtLast_Code = m_noOrderVM.Order.LastName;
                    m_noFindPatORProcVM.txtFirst_Desc = m_noOrderVM.Order.FirstName;

                    xamDataGrid_findPatProc.DataSource = m_noOrderVM.listPatient;
                    txtfindPatMRN.Visibility = Visibility.Visible;
                    comboProcedureMOD.Visibility = Visibility.Collapsed;

                    // The saved patient sort is added to the grid's first field layout each time
                    // the panel opens.
                    if (fsd_pat != null)
                    {
                        xamDataGrid_findPatProc.FieldLayouts[0].SortedFields.Add(fsd_pat);
                    }
                }
                else if (frmType.Equals("Procedure"))
                {
                    // Procedure mode hides the MRN box and shows the modality filter, filled from
                    // the configured modalities.
                    comboProcedureMOD.ItemsSource = settings.ORDERMODALITY;

                    // For a new order from the scheduler, the search is restricted to the order's
                    // modality and that filter is locked. Otherwise only the procedure code is
                    // prefilled and the modality stays selectable.
                    if (m_noIsNewOrder && m_noIsFromScheduler)
                    {
                        m_noOrderVM.LoadPatProcDropPanelList(frmType, procCode, "", procMod);
                        m_noFindPatORProcVM.txtLast_Code = procCode;
                        m_noFindPatORProcVM.txtMod = procMod;
                        comboProcedureMOD.IsEnabled = false;
                    }
                    else
                    {
                        m_noOrderVM.LoadPatProcDropPanelList(frmType, procCode, "", "");
                        m_noFindPatORProcVM.txtLast_Code = procCode;
                        comboProcedureMOD.IsEnabled = true;
                    }

                    xamDataGrid_findPatProc.DataSource = m_noOrderVM.listProcedure;
                    txtfindPatMRN.Visibility = Visibility.Collapsed;
                    comboProcedureMOD.Visibility = Visibility.Visible;

                    if (fsd_proc != null)
                    {
                        xamDataGrid_findPatProc.FieldLayouts[0].SortedFields.Add(fsd_proc);
                    }
                }
            }
            catch
            { }
        }
        
        /// <summary>
        /// Like the find command, the reason or diagnosis command is always available and the query
        /// is marked handled.
        /// </summary>
        private void FindReasonDiagnCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion
    }
}
