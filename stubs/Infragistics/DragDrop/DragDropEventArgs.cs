// Stand-in for the control library's drag-and-drop event data base (DragDropEventArgs): the element dragged and the element under it.
using System.Windows;

namespace Infragistics.DragDrop
{
    public class DragDropEventArgs : RoutedEventArgs
    {
        internal DragDropEventArgs(object dragSource, object dropTarget)
        {
            DragSource = dragSource;
            DropTarget = dropTarget;
        }

        public object DragSource { get; private set; }

        public object DropTarget { get; private set; }
    }
}
