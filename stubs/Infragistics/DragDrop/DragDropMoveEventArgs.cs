// Stand-in for the control library's drag-over event data (DragDropMoveEventArgs).
namespace Infragistics.DragDrop
{
    public class DragDropMoveEventArgs : DragDropEventArgs
    {
        internal DragDropMoveEventArgs(object dragSource, object dropTarget)
            : base(dragSource, dropTarget)
        {
        }
    }
}
