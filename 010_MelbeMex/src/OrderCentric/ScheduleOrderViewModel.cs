using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Infragistics.Controls.Schedules;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The scheduler of a modality from a date on: its resources (scheduled station AE titles of
    /// the owner), one calendar per resource, the orders already scheduled on them as
    /// appointments, the smallest time slot of the resources and the order statuses as
    /// categories.
    /// </summary>
    public class ScheduleOrderViewModel
    {
        public ObservableCollection<Resource> Resources = new ObservableCollection<Resource>();
        public ObservableCollection<ResourceCalendar> ResourceCalendars = new ObservableCollection<ResourceCalendar>();
        public ObservableCollection<Appointment> Appointments = new ObservableCollection<Appointment>();
        public ObservableCollection<string> Categories = new ObservableCollection<string>();

        /// <summary>
        /// Minutes of the smallest time slot (precision) of the resources; 0 when none is set.
        /// </summary>
        public int TimeSlotInterval;

        public ScheduleOrderViewModel(string modality, DateTime date, int days, string condition)
        {
            foreach (List<string> row in OrdersData.GetResources(modality))
            {
                Resources.Add(new Resource { Id = row[0], Name = row[0] });
                ResourceCalendars.Add(new ResourceCalendar { Id = row[0], OwningResourceId = row[0] });
                int precision;
                if (int.TryParse(row[3], out precision) && precision > 0 && (TimeSlotInterval == 0 || precision < TimeSlotInterval))
                    TimeSlotInterval = precision;
            }
            foreach (Order order in OrdersData.GetScheduledOrders(modality, date, days, condition))
            {
                Appointments.Add(new Appointment
                {
                    Start = order.DtSchedProcStepStartDate,
                    End = order.DtSchedProcStepEndDate,
                    OwningResourceId = order.SchedStationAETitle,
                    OwningCalendarId = order.SchedStationAETitle,
                    Subject = order.LastName + ", " + order.FirstName + " " + order.SchedProcStepID
                });
            }
            if (OrderView.m_odStatus == null)
                OrderView.SetOrderStatus();
            foreach (string status in OrderView.m_odStatus.StatusDesc)
                Categories.Add(status);
        }
    }
}
