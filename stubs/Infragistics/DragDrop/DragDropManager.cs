// Stand-in for the control library's DragDropManager: the attached DragSource property; an element carrying one can be dragged (WPF drag and drop) onto another such element.
using System;
using System.Windows;
using System.Windows.Input;

namespace Infragistics.DragDrop
{
    public static class DragDropManager
    {
        public static readonly DependencyProperty DragSourceProperty = DependencyProperty.RegisterAttached("DragSource", typeof(DragSource), typeof(DragDropManager),
            new PropertyMetadata(null, OnDragSourceChanged));

        private static readonly DependencyProperty DragStartPointProperty = DependencyProperty.RegisterAttached("DragStartPoint", typeof(Point?), typeof(DragDropManager));

        private const string DataFormat = "Infragistics.DragDrop.DragSource";

        public static DragSource GetDragSource(DependencyObject element)
        {
            return (DragSource)element.GetValue(DragSourceProperty);
        }

        public static void SetDragSource(DependencyObject element, DragSource value)
        {
            element.SetValue(DragSourceProperty, value);
        }

        private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }
            element.PreviewMouseLeftButtonDown -= Element_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= Element_PreviewMouseMove;
            element.DragOver -= Element_DragOver;
            element.Drop -= Element_Drop;
            if (e.NewValue != null)
            {
                element.AllowDrop = true;
                element.PreviewMouseLeftButtonDown += Element_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += Element_PreviewMouseMove;
                element.DragOver += Element_DragOver;
                element.Drop += Element_Drop;
            }
        }

        private static void Element_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = (UIElement)sender;
            element.SetValue(DragStartPointProperty, e.GetPosition(element));
        }

        private static void Element_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            UIElement element = (UIElement)sender;
            Point? start = (Point?)element.GetValue(DragStartPointProperty);
            if (start == null || e.LeftButton != MouseButtonState.Pressed)
            {
                element.ClearValue(DragStartPointProperty);
                return;
            }
            Vector moved = e.GetPosition(element) - start.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            element.ClearValue(DragStartPointProperty);
            DragSource source = GetDragSource(element);
            if (source == null || !source.IsDraggable)
            {
                return;
            }
            DragDropStartEventArgs args = new DragDropStartEventArgs(element);
            source.OnDragStart(args);
            if (!args.Cancel)
            {
                System.Windows.DragDrop.DoDragDrop(element, new DataObject(DataFormat, element), DragDropEffects.Move);
            }
        }

        private static void Element_DragOver(object sender, DragEventArgs e)
        {
            UIElement dragged = e.Data.GetData(DataFormat) as UIElement;
            DragSource source = dragged != null ? GetDragSource(dragged) : null;
            e.Effects = source != null ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
            if (source != null)
            {
                source.OnDragOver(new DragDropMoveEventArgs(dragged, sender));
            }
        }

        private static void Element_Drop(object sender, DragEventArgs e)
        {
            UIElement dragged = e.Data.GetData(DataFormat) as UIElement;
            DragSource source = dragged != null ? GetDragSource(dragged) : null;
            if (source != null)
            {
                e.Handled = true;
                source.OnDrop(new DropEventArgs(dragged, sender));
            }
        }
    }
}
