// Stand-in for the control library's calendar of a schedule resource (ResourceCalendar).
namespace Infragistics.Controls.Schedules
{
    public class ResourceCalendar
    {
        public string Id { get; set; }

        public string OwningResourceId { get; set; }
    }
}
