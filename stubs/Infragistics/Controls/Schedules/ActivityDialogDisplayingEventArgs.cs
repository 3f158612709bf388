// Stand-in for the control library's event data ActivityDialogDisplayingEventArgs: an appointment dialog is about to open.
using System;

namespace Infragistics.Controls.Schedules
{
    public class ActivityDialogDisplayingEventArgs : EventArgs
    {
        internal ActivityDialogDisplayingEventArgs(Appointment activity)
        {
            Activity = activity;
        }

        /// <summary>The appointment the dialog would open for (a new one on the slot clicked).</summary>
        public Appointment Activity { get; private set; }

        /// <summary>Set by a handler to keep the dialog from opening.</summary>
        public bool Cancel { get; set; }
    }
}
