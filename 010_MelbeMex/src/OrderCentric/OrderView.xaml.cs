using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;
using SyroTec.Settings;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The order list, opened after login with the order view: the orders of the user's owners,
    /// New opens frmNewOrder for a new order, Edit frmEditOrder for the selected one; on top the
    /// study list's dashboard bar. Its statics hold the order statuses and order settings the
    /// order forms read. Closing it logs out and ends the program, it being the main window.
    /// </summary>
    public partial class OrderView : Window
    {
        /// <summary>
        /// Result of OrdersData.IsDuplicatePatientRecordExist: no patient with the MRN, the same
        /// patient (sex and birth date match), or another patient under the MRN.
        /// </summary>
        public enum PatientExistStatus
        {
            NOT_EXIST,
            PATIENT_EXIST,
            PATIENT_DIFFERENT
        }

        public static OrderStatusList m_odStatus;

        public static OrderConfig m_odConfig = new OrderConfig();

        private BindingList<Order> m_orders = new BindingList<Order>();

        // Set when the login window or the study list takes its place: closing then goes on.
        private bool m_isSwitchOtherView;

        public OrderView()
        {
            InitializeComponent();
            m_odConfig = new OrderConfig();
        }

        /// <summary>
        /// Reads the order statuses from the order database.
        /// </summary>
        public static void SetOrderStatus()
        {
            m_odStatus = new OrderStatusList(OrdersData.GetOrderStatus());
        }

        private void OrderView_Loaded(object sender, RoutedEventArgs e)
        {
            setupDashboardBar();
            SetOrderStatus();
            LoadOrders();
        }

        private void OrderView_Closed(object sender, EventArgs e)
        {
            if (m_isSwitchOtherView)
                return;
            frmStudyCentric.LogOut(null);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Joins the dashboard bar as the study list does: home opens the study list, settings the
        /// settings window, log off and another server the login window.
        /// </summary>
        private void setupDashboardBar()
        {
            m_utDashBoardBar.ComboServer.ItemsSource = settings.ServerItems;
            m_utDashBoardBar.ComboServer.SelectedItem = settings.JalmetixServerDesc_Bar;
            m_utDashBoardBar.ComboServer.IsEnabled = !((App)Application.Current).commandLineMode;
            m_utDashBoardBar.lblLogInfo.Content = settings.Full_Name;
            m_utDashBoardBar.homeBtnClickEvent = (s, e) => SwitchTo(new frmStudyCentric());
            m_utDashBoardBar.btnsetttingsClickEvent = btnSetting_Click;
            m_utDashBoardBar.logoutBtnClickEvent = (s, e) => LogoffToLogin(settings.JalmetixServerDesc_Bar);
            m_utDashBoardBar.ComboServerSelectionChangedEvent = comboServer_SelectedItemChanged;
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            frmSettings settingsForm = new frmSettings(AppClass.Common.ucDragonForReport);
            settingsForm.SettingsChange = LoadOrders;
            settingsForm.ShowDialog();
        }

        private void comboServer_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            string server = Convert.ToString(m_utDashBoardBar.ComboServer.SelectedItem);
            if (!m_isSwitchOtherView && !string.IsNullOrEmpty(server) && server != settings.JalmetixServerDesc_Bar)
                LogoffToLogin(server);
        }

        private void LogoffToLogin(string server)
        {
            frmStudyCentric.LogOut(null);
            SwitchTo(new MainWindow(server, false, false));
        }

        private void SwitchTo(Window next)
        {
            m_isSwitchOtherView = true;
            frmStudyCentric.SwitchTo(this, next);
        }

        private void LoadOrders()
        {
            int cnt = AppClass.PCLayoutINI.GeneralSetting.Instance.OrderMaxStudyNumber;
            m_orders = OrdersData.GetOrders(SQL.OwnerString("Orders", settings.OWNER, "Owner"), null, ref cnt);
            xamDataGrid_Orders.DataSource = (IEnumerable)m_orders;
        }

        private void btnNewOrder_Click(object sender, RoutedEventArgs e)
        {
            if (m_odConfig.OwnerList.Count > 0)
                OrdersData.m_Owner = m_odConfig.OwnerList[0];
            frmNewOrder newOrder = new frmNewOrder(new Order(), true, false, false);
            newOrder.OnSearch = LoadOrders;
            newOrder.ShowDialog();
        }

        private void btnEditOrder_Click(object sender, RoutedEventArgs e)
        {
            DataRecord record = xamDataGrid_Orders.ActiveRecord as DataRecord;
            if (record == null || !(record.DataItem is Order))
                return;
            frmEditOrder editOrder = new frmEditOrder((Order)record.DataItem, false, false);
            editOrder.OnSearch = LoadOrders;
            editOrder.ShowDialog();
        }
    }
}
