// Stand-in for the control library's SelectionType enum: single or extended (Ctrl/Shift) record selection.
namespace Infragistics.Windows.Controls
{
    public enum SelectionType
    {
        Default,
        Single,
        Extended
    }
}
