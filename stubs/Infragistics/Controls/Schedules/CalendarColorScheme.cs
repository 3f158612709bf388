// Stand-in for the control library's calendar colour scheme (CalendarColorScheme); the stand-in's day view draws no calendar colours.
namespace Infragistics.Controls.Schedules
{
    public class CalendarColorScheme
    {
        /// <summary>Nothing to drop: the stand-in keeps no brushes.</summary>
        public void InvalidateBrushCache()
        {
        }
    }
}
