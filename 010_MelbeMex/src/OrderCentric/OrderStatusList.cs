using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The order statuses (rows of ID and text, as read from the OrderStatus table): StatusData
    /// pairs them, StatusDesc lists the texts in the same order for the status combos.
    /// </summary>
    public class OrderStatusList
    {
        public ObservableCollection<Status> StatusData = new ObservableCollection<Status>();
        public ObservableCollection<string> StatusDesc = new ObservableCollection<string>();

        public OrderStatusList(List<List<string>> rows)
        {
            foreach (List<string> row in rows)
            {
                StatusData.Add(new Status(row[0].Trim(), row[1].Trim()));
                StatusDesc.Add(row[1].Trim());
            }
        }

        /// <summary>
        /// The text of a status ID; "" for an unknown ID.
        /// </summary>
        public string GetDesc(string id)
        {
            Status status = StatusData.FirstOrDefault(s => s.ID == (id ?? "").Trim());
            return status != null ? status.Desc : string.Empty;
        }
    }
}
