// Stand-in for the control library's TreeSelectionType enum: how many tree nodes may be selected at once.
namespace Infragistics.Controls.Menus
{
    public enum TreeSelectionType
    {
        Single
    }
}
