// Stand-in for the control library's calendar group (CalendarGroup): the resources (comma-separated ids) whose appointments a view shows together.
using System;
using System.Linq;

namespace Infragistics.Controls.Schedules
{
    public class CalendarGroup
    {
        public string InitialCalendarIds { get; set; }

        public string InitialSelectedCalendarId { get; set; }

        internal bool Contains(string resourceId)
        {
            return InitialCalendarIds != null && InitialCalendarIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Contains(resourceId);
        }
    }
}
