// Stand-in for the control library's appointment (Appointment): an item of a schedule's appointment list.
using System;

namespace Infragistics.Controls.Schedules
{
    public class Appointment
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string OwningResourceId { get; set; }

        public string OwningCalendarId { get; set; }

        public string Subject { get; set; }
    }
}
