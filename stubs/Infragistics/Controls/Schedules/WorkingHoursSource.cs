// Stand-in for the control library's schedule enum WorkingHoursSource: where a day view takes the working hours it shows from.
namespace Infragistics.Controls.Schedules
{
    public enum WorkingHoursSource
    {
        VisibleCalendars
    }
}
