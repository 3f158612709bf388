// Stand-in for the control library's calendar group (CalendarGroup): the calendars (comma-separated ids) a view shows together.
namespace Infragistics.Controls.Schedules
{
    public class CalendarGroup
    {
        public string InitialCalendarIds { get; set; }

        public string InitialSelectedCalendarId { get; set; }
    }
}
