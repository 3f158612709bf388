// Stand-in for the control library's schedule enum WeekDisplayMode: whether a day view shows only its visible dates or their whole weeks.
namespace Infragistics.Controls.Schedules
{
    public enum WeekDisplayMode
    {
        None,
        Week
    }
}
