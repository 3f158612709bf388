// Stand-in for the control library's schedule enum AllowActivityDragging: whether appointments may be dragged (this stand-in never drags them).
namespace Infragistics.Controls.Schedules
{
    public enum AllowActivityDragging
    {
        No
    }
}
