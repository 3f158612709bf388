using MelbeMex.AppClass;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The service provider (source) of an order's study.
    /// </summary>
    public class ServiceProviderOrders
    {
        private Order m_order;

        public ServiceProviderOrders(Order order)
        {
            m_order = order;
        }

        /// <summary>
        /// The order's source; when it has none, the default source of new orders.
        /// </summary>
        public string GetSourceForStudy()
        {
            if (!string.IsNullOrEmpty(m_order.Source))
                return m_order.Source.Trim();
            return PCLayoutINI.GeneralSetting.Instance.DefaultSource_Order ?? string.Empty;
        }
    }
}
