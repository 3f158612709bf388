// Stand-in for the control library's schedule enum AllowActivityResizing: whether appointments may be resized (this stand-in never resizes them).
namespace Infragistics.Controls.Schedules
{
    public enum AllowActivityResizing
    {
        No
    }
}
