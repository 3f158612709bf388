// Stand-in for the control library's schedule settings (ScheduleSettings): work days, the logical day (offset and length) and appointment settings.
using System;

namespace Infragistics.Controls.Schedules
{
    public class ScheduleSettings
    {
        public ScheduleSettings()
        {
            WorkDays = DayOfWeekFlags.Monday | DayOfWeekFlags.Tuesday | DayOfWeekFlags.Wednesday | DayOfWeekFlags.Thursday | DayOfWeekFlags.Friday;
            LogicalDayOffset = new TimeSpan(8, 0, 0);
            LogicalDayDuration = new TimeSpan(9, 0, 0);
            AppointmentSettings = new AppointmentSettings();
        }

        public DayOfWeekFlags WorkDays { get; set; }

        /// <summary>Start of the working hours shown.</summary>
        public TimeSpan LogicalDayOffset { get; set; }

        /// <summary>Length of the working hours shown.</summary>
        public TimeSpan LogicalDayDuration { get; set; }

        public AppointmentSettings AppointmentSettings { get; set; }
    }
}
