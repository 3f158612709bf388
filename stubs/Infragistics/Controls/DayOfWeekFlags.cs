// Stand-in for the control library's DayOfWeekFlags: a set of week days (a schedule's work days).
using System;

namespace Infragistics.Controls
{
    [Flags]
    public enum DayOfWeekFlags
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
