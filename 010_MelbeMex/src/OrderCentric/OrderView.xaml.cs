using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using SyroTec.Common;
using SyroTec.Settings;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The order list, opened after login with the order view: the orders of the user's owners,
    /// New opens frmNewOrder for a new order, Edit frmEditOrder for the selected one. Its
    /// statics hold the order statuses and order settings the order forms read. Closing it ends
    /// the program, it being the main window.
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
            SetOrderStatus();
            LoadOrders();
        }

        private void OrderView_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void LoadOrders()
        {
            int cnt = 0;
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
