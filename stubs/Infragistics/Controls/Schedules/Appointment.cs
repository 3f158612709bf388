// Stand-in for the control library's appointment (Appointment): an item of a schedule's appointment list.
namespace Infragistics.Controls.Schedules
{
    public class Appointment
    {
    }
}
