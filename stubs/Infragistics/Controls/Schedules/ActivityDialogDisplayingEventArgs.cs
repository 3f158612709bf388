// Stand-in for the control library's event data ActivityDialogDisplayingEventArgs: an appointment dialog is about to open.
using System;

namespace Infragistics.Controls.Schedules
{
    public class ActivityDialogDisplayingEventArgs : EventArgs
    {
        internal ActivityDialogDisplayingEventArgs()
        {
        }
    }
}
