// Stand-in for the control library's tree event data TreeDropEventArgs: a node dropped on another; unless Handled, the tree then moves the dragged item there.
using System;
using Infragistics.DragDrop;

namespace Infragistics.Controls.Menus
{
    public class TreeDropEventArgs : EventArgs
    {
        internal TreeDropEventArgs(DropEventArgs dragDropEventArgs)
        {
            DragDropEventArgs = dragDropEventArgs;
        }

        public DropEventArgs DragDropEventArgs { get; private set; }

        public bool Handled { get; set; }
    }
}
