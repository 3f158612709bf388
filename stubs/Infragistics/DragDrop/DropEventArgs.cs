// Stand-in for the control library's drop event data (DropEventArgs).
namespace Infragistics.DragDrop
{
    public class DropEventArgs : DragDropEventArgs
    {
        internal DropEventArgs(object dragSource, object dropTarget)
            : base(dragSource, dropTarget)
        {
        }
    }
}
