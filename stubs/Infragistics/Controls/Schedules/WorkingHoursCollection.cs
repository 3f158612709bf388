// Stand-in for the control library's list of working-hour ranges (WorkingHoursCollection).
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Schedules
{
    public class WorkingHoursCollection : Collection<System.Tuple<System.TimeSpan, System.TimeSpan>>
    {
    }
}
