// Part of the control library's stand-in, not a type of the library: the layout its chart, grid, day view and tree share,
// one WPF element as the control's only visual child, measured and arranged over the whole control.
// Public because public controls derive from it; its constructor is internal, so only the stand-in does.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics
{
    public abstract class SingleChildControl : Control
    {
        private UIElement _child;

        internal SingleChildControl()
        {
        }

        /// <summary>Makes element the control's one visual child (called once, from the constructor).</summary>
        internal void SetChild(UIElement element)
        {
            _child = element;
            AddVisualChild(element);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _child.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
