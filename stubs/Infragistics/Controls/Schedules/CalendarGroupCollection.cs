// Stand-in for the control library's list of a schedule's calendar groups.
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Schedules
{
    public class CalendarGroupCollection : ObservableCollection<CalendarGroup>
    {
    }
}
