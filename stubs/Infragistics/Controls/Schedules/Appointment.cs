// Stand-in for the control library's appointment (Appointment): a subject from Start to End in a resource's calendar.
using System;

namespace Infragistics.Controls.Schedules
{
    public class Appointment
    {
        public string Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public string Subject { get; set; }

        public string OwningResourceId { get; set; }

        public string OwningCalendarId { get; set; }
    }
}
