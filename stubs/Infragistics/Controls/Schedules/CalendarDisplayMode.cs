// Stand-in for the control library's schedule enum CalendarDisplayMode: whether a day view shows its calendars side by side or over one another.
namespace Infragistics.Controls.Schedules
{
    public enum CalendarDisplayMode
    {
        Overlay
    }
}
