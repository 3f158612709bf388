// Stand-in for the control library's element of a tree node (XamDataTreeNodeControl): shows the node's content and carries node drag and drop.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Controls.Menus
{
    public class XamDataTreeNodeControl : ContentControl
    {
        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xE8, 0xFF));

        private readonly XamDataTreeNode _node;

        private readonly XamDataTree _tree;

        private Point? _dragStart;

        internal XamDataTreeNodeControl(XamDataTreeNode node, XamDataTree tree)
        {
            _node = node;
            _tree = tree;
            AllowDrop = true;
            NodeLayout layout = tree.LayoutForType(node.Data);
            if (layout != null && layout.ItemTemplate != null)
            {
                ContentTemplate = layout.ItemTemplate;
                Content = node;
            }
            else
            {
                TextBlock text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, new Binding(layout != null && !string.IsNullOrEmpty(layout.DisplayMemberPath) ? layout.DisplayMemberPath : ".") { Source = node.Data });
                Content = text;
            }
        }

        public XamDataTreeNode Node
        {
            get { return _node; }
        }

        internal void UpdateState()
        {
            Background = _node.IsSelected ? SelectedBrush : Brushes.Transparent;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                _dragStart = null;
                return;
            }
            Vector moved = e.GetPosition(this) - _dragStart.Value;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _dragStart = null;
            _tree.StartNodeDrag(this);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = e.Data.GetDataPresent(typeof(XamDataTreeNodeControl)) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            XamDataTreeNodeControl source = e.Data.GetData(typeof(XamDataTreeNodeControl)) as XamDataTreeNodeControl;
            if (source != null)
            {
                e.Handled = true;
                _tree.DropNode(source, this);
            }
        }
    }
}
