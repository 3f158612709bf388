// Stand-in for the control library's event data ActivityDialogDisplayingEventArgs: the appointment (new or double-clicked) whose dialog is about to open; Cancel keeps it closed.
using System;

namespace Infragistics.Controls.Schedules
{
    public class ActivityDialogDisplayingEventArgs : EventArgs
    {
        internal ActivityDialogDisplayingEventArgs(Appointment activity)
        {
            Activity = activity;
        }

        public Appointment Activity { get; private set; }

        public bool Cancel { get; set; }
    }
}
