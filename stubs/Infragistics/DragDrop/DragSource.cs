// Stand-in for the control library's drag source description (DragSource): set on elements through DragDropManager.DragSource; raises DragStart, DragOver and Drop as one such element is dragged over and dropped on another.
using System;
using System.Windows;

namespace Infragistics.DragDrop
{
    public class DragSource : FrameworkContentElement
    {
        public static readonly RoutedEvent DragStartEvent = EventManager.RegisterRoutedEvent("DragStart", RoutingStrategy.Direct, typeof(EventHandler<DragDropStartEventArgs>), typeof(DragSource));

        public static readonly RoutedEvent DragOverEvent = EventManager.RegisterRoutedEvent("DragOver", RoutingStrategy.Direct, typeof(EventHandler<DragDropMoveEventArgs>), typeof(DragSource));

        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent("Drop", RoutingStrategy.Direct, typeof(EventHandler<DropEventArgs>), typeof(DragSource));

        public DragSource()
        {
            IsDraggable = true;
        }

        public bool IsDraggable { get; set; }

        public event EventHandler<DragDropStartEventArgs> DragStart
        {
            add { AddHandler(DragStartEvent, value); }
            remove { RemoveHandler(DragStartEvent, value); }
        }

        public event EventHandler<DragDropMoveEventArgs> DragOver
        {
            add { AddHandler(DragOverEvent, value); }
            remove { RemoveHandler(DragOverEvent, value); }
        }

        public event EventHandler<DropEventArgs> Drop
        {
            add { AddHandler(DropEvent, value); }
            remove { RemoveHandler(DropEvent, value); }
        }

        internal void OnDragStart(DragDropStartEventArgs e)
        {
            e.RoutedEvent = DragStartEvent;
            RaiseEvent(e);
        }

        internal void OnDragOver(DragDropMoveEventArgs e)
        {
            e.RoutedEvent = DragOverEvent;
            RaiseEvent(e);
        }

        internal void OnDrop(DropEventArgs e)
        {
            e.RoutedEvent = DropEvent;
            RaiseEvent(e);
        }
    }
}
