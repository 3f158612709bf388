// Stand-in for the control library's schedule data manager (XamScheduleDataManager): joins a data connector, calendar groups, colours and settings for the schedule views.
using System;

namespace Infragistics.Controls.Schedules
{
    public class XamScheduleDataManager
    {
        private CalendarColorScheme _colorScheme;

        public XamScheduleDataManager()
        {
            CalendarGroups = new CalendarGroupCollection();
            Settings = new ScheduleSettings();
        }

        public event EventHandler<ActivityDialogDisplayingEventArgs> ActivityDialogDisplaying;

        public ListScheduleDataConnector DataConnector { get; set; }

        public CalendarGroupCollection CalendarGroups { get; }

        public ScheduleSettings Settings { get; set; }

        public CalendarColorScheme ColorScheme
        {
            get { return _colorScheme; }
            set { _colorScheme = value; }
        }

        /// <summary>The scheme set, else a default one.</summary>
        public CalendarColorScheme ColorSchemeResolved
        {
            get
            {
                if (_colorScheme == null)
                {
                    _colorScheme = new CalendarColorScheme();
                }
                return _colorScheme;
            }
        }

        internal void RaiseActivityDialogDisplaying(Appointment activity)
        {
            if (ActivityDialogDisplaying != null)
            {
                ActivityDialogDisplaying(this, new ActivityDialogDisplayingEventArgs(activity));
            }
        }
    }
}
