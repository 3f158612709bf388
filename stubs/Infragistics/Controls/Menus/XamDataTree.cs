// Stand-in for the control library's data tree (XamDataTree), built on WPF's TreeView: a node per item of ItemsSource, child nodes from the
// list property a NodeLayout's Key names, the active and selected nodes, and node drag and drop with its events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.DragDrop;

namespace Infragistics.Controls.Menus
{
    public class XamDataTree : SingleChildControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(XamDataTree),
            new PropertyMetadata(null, (d, e) => ((XamDataTree)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        private readonly TreeView _treeView;

        private XamDataTreeNodesCollection _nodes;

        private XamDataTreeNode _activeNode;

        private bool _settingActive;

        public event EventHandler<ActiveNodeChangedEventArgs> ActiveNodeChanged;

        public event EventHandler<TreeDropEventArgs> NodeDragDrop;

        public event EventHandler<DragDropStartEventArgs> NodeDraggingStart;

        public XamDataTree()
        {
            GlobalNodeLayouts = new NodeLayoutCollection();
            SelectionSettings = new TreeSelectionSettings();
            DragDropSettings = new TreeDragDropSettings();
            _nodes = new XamDataTreeNodesCollection(new List<XamDataTreeNode>());
            _treeView = new TreeView();
            _treeView.SelectedItemChanged += TreeView_SelectedItemChanged;
            SetChild(_treeView);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public NodeLayoutCollection GlobalNodeLayouts { get; }

        /// <summary>
        /// The stub never reads SelectionSettings, so the selection type set there has no effect;
        /// the library tree honours it.
        /// </summary>
        public TreeSelectionSettings SelectionSettings { get; set; }

        public TreeDragDropSettings DragDropSettings { get; set; }

        public XamDataTreeNodesCollection Nodes
        {
            get { return _nodes; }
        }

        public XamDataTreeNode ActiveNode
        {
            get { return _activeNode; }
        }

        public object ActiveDataItem
        {
            get { return _activeNode != null ? _activeNode.Data : null; }
        }

        /// <summary>The data items of the selected nodes; setting it selects the nodes of the given items (null: none).</summary>
        public object SelectedDataItems
        {
            get { return AllNodes(_nodes).Where(n => n.IsSelected).Select(n => n.Data).ToArray(); }
            set
            {
                ClearSelection();
                IEnumerable items = value as IEnumerable;
                if (items == null)
                {
                    return;
                }
                List<object> wanted = items.Cast<object>().ToList();
                foreach (XamDataTreeNode node in AllNodes(_nodes))
                {
                    if (wanted.Contains(node.Data))
                    {
                        node.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>Makes the node active (and selected), raising ActiveNodeChanged.</summary>
        internal void SetActiveNode(XamDataTreeNode node)
        {
            if (node == _activeNode)
            {
                return;
            }
            XamDataTreeNode original = _activeNode;
            _activeNode = node;
            _settingActive = true;
            try
            {
                if (node != null)
                {
                    node.Item.IsSelected = true;
                    node.Item.BringIntoView();
                }
                else if (original != null)
                {
                    original.Item.IsSelected = false;
                }
            }
            finally
            {
                _settingActive = false;
            }
            if (node != null)
            {
                node.IsSelected = true;
            }
            if (ActiveNodeChanged != null)
            {
                ActiveNodeChanged(this, new ActiveNodeChangedEventArgs(original, node));
            }
        }

        internal void ClearSelection()
        {
            foreach (XamDataTreeNode node in AllNodes(_nodes))
            {
                if (node.IsSelected)
                {
                    node.IsSelected = false;
                }
            }
        }

        internal NodeLayout LayoutForType(object data)
        {
            return data == null ? null : GlobalNodeLayouts.FirstOrDefault(l => l.TargetTypeName == data.GetType().Name);
        }

        /// <summary>Raises NodeDraggingStart for the dragged node and, unless cancelled, drags it.</summary>
        internal void StartNodeDrag(XamDataTreeNodeControl source)
        {
            if (DragDropSettings == null || !DragDropSettings.AllowDragDrop)
            {
                return;
            }
            DragDropStartEventArgs args = new DragDropStartEventArgs(source);
            if (NodeDraggingStart != null)
            {
                NodeDraggingStart(this, args);
            }
            if (!args.Cancel)
            {
                System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(XamDataTreeNodeControl), source), DragDropEffects.Move);
            }
        }

        /// <summary>Raises NodeDragDrop; unless handled, moves the dragged item to the target's place in the target's list.</summary>
        internal void DropNode(XamDataTreeNodeControl source, XamDataTreeNodeControl target)
        {
            TreeDropEventArgs args = new TreeDropEventArgs(new DropEventArgs(source, target));
            if (NodeDragDrop != null)
            {
                NodeDragDrop(this, args);
            }
            IList from = source.Node.OwnerList as IList;
            IList to = target.Node.OwnerList as IList;
            if (args.Handled || source == target || from == null || to == null || from.IsReadOnly || to.IsReadOnly)
            {
                return;
            }
            object item = source.Node.Data;
            from.Remove(item);
            int index = to.IndexOf(target.Node.Data);
            to.Insert(index < 0 ? to.Count : index, item);
            Rebuild();
            XamDataTreeNode moved = AllNodes(_nodes).FirstOrDefault(n => n.Data == item);
            if (moved != null)
            {
                moved.IsActive = true;
            }
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            System.Collections.Specialized.INotifyCollectionChanged observable = oldValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged -= Source_CollectionChanged;
            }
            observable = newValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += Source_CollectionChanged;
            }
            Rebuild();
        }

        private void Source_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>Makes the nodes again, keeping the active node's item and the expanded items.</summary>
        private void Rebuild()
        {
            object activeData = ActiveDataItem;
            HashSet<object> expanded = new HashSet<object>(AllNodes(_nodes).Where(n => n.IsExpanded).Select(n => n.Data));
            _activeNode = null;
            _treeView.Items.Clear();
            _nodes = CreateNodes(ItemsSource);
            foreach (XamDataTreeNode node in _nodes)
            {
                _treeView.Items.Add(node.Item);
            }
            foreach (XamDataTreeNode node in AllNodes(_nodes))
            {
                node.IsExpanded = expanded.Contains(node.Data);
                if (activeData != null && node.Data == activeData && _activeNode == null)
                {
                    _activeNode = node;
                    _settingActive = true;
                    node.Item.IsSelected = true;
                    _settingActive = false;
                }
            }
        }

        private XamDataTreeNodesCollection CreateNodes(IEnumerable items)
        {
            List<XamDataTreeNode> nodes = new List<XamDataTreeNode>();
            if (items != null)
            {
                foreach (object item in items)
                {
                    if (item != null)
                    {
                        nodes.Add(new XamDataTreeNode(this, item, items, CreateNodes(ChildItems(item))));
                    }
                }
            }
            return new XamDataTreeNodesCollection(nodes);
        }

        /// <summary>The item's list property named by a node layout's Key, if it has one.</summary>
        private IEnumerable ChildItems(object item)
        {
            if (item is string)
            {
                return null;
            }
            // Every layout's Key is tried on every item, whatever its TargetTypeName. The library
            // tree applies a layout only to items of its target type.
            foreach (NodeLayout layout in GlobalNodeLayouts)
            {
                if (string.IsNullOrEmpty(layout.Key))
                {
                    continue;
                }
                System.ComponentModel.PropertyDescriptor property = System.ComponentModel.TypeDescriptor.GetProperties(item).Find(layout.Key, false);
                IEnumerable children = property != null ? property.GetValue(item) as IEnumerable : null;
                if (children != null && !(children is string))
                {
                    return children;
                }
            }
            return null;
        }

        private static IEnumerable<XamDataTreeNode> AllNodes(IEnumerable<XamDataTreeNode> nodes)
        {
            foreach (XamDataTreeNode node in nodes)
            {
                yield return node;
                foreach (XamDataTreeNode child in AllNodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_settingActive)
            {
                return;
            }
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item != null)
            {
                SetActiveNode((XamDataTreeNode)item.Tag);
            }
        }
    }
}
