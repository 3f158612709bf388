// Stand-in for the control library's schedule resource (Resource): a person or room whose calendars hold appointments.
namespace Infragistics.Controls.Schedules
{
    public class Resource
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
