// Stand-in for the control library's drag start event data (DragDropStartEventArgs); setting Cancel stops the drag.
namespace Infragistics.DragDrop
{
    public class DragDropStartEventArgs : DragDropEventArgs
    {
        internal DragDropStartEventArgs(object dragSource)
            : base(dragSource, null)
        {
        }

        public bool Cancel { get; set; }
    }
}
