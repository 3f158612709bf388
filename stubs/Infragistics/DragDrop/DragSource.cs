// Stand-in for the control library's drag source description (DragSource): set on elements through DragDropManager.DragSource; raises DragStart, DragOver and Drop as one such element is dragged over and dropped on another.
using System;

namespace Infragistics.DragDrop
{
    public class DragSource
    {
        public DragSource()
        {
            IsDraggable = true;
        }

        public bool IsDraggable { get; set; }

        public event EventHandler<DragDropStartEventArgs> DragStart;

        public event EventHandler<DragDropMoveEventArgs> DragOver;

        public event EventHandler<DropEventArgs> Drop;

        internal void OnDragStart(DragDropStartEventArgs e)
        {
            if (DragStart != null)
            {
                DragStart(this, e);
            }
        }

        internal void OnDragOver(DragDropMoveEventArgs e)
        {
            if (DragOver != null)
            {
                DragOver(this, e);
            }
        }

        internal void OnDrop(DropEventArgs e)
        {
            if (Drop != null)
            {
                Drop(this, e);
            }
        }
    }
}
