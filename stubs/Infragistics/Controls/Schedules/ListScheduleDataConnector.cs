// Stand-in for the control library's list data connector (ListScheduleDataConnector): the lists of resources, calendars, appointments and categories handed to a schedule.
using System.Collections;

namespace Infragistics.Controls.Schedules
{
    public class ListScheduleDataConnector
    {
        public IEnumerable ResourceItemsSource { get; set; }

        public IEnumerable ResourceCalendarItemsSource { get; set; }

        public IEnumerable AppointmentItemsSource { get; set; }

        public IEnumerable ActivityCategoryItemsSource { get; set; }
    }
}
