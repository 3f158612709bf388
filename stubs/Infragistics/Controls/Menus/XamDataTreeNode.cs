// Stand-in for the control library's tree node (XamDataTreeNode): one data item of the tree, shown by a WPF TreeViewItem.
using System.Collections;
using System.Windows.Controls;

namespace Infragistics.Controls.Menus
{
    public class XamDataTreeNode
    {
        private readonly XamDataTree _tree;

        private readonly object _data;

        private bool _isSelected;

        internal readonly TreeViewItem Item;

        internal readonly XamDataTreeNodeControl Control;

        /// <summary>The list the data item came from (the tree's ItemsSource or the parent's child list).</summary>
        internal readonly IEnumerable OwnerList;

        internal XamDataTreeNode(XamDataTree tree, object data, IEnumerable ownerList, XamDataTreeNodesCollection nodes)
        {
            _tree = tree;
            _data = data;
            OwnerList = ownerList;
            Nodes = nodes;
            Control = new XamDataTreeNodeControl(this, tree);
            Item = new TreeViewItem { Header = Control, Tag = this };
            foreach (XamDataTreeNode child in nodes)
            {
                Item.Items.Add(child.Item);
            }
        }

        public object Data
        {
            get { return _data; }
        }

        public XamDataTreeNodesCollection Nodes { get; }

        public bool IsExpanded
        {
            get { return Item.IsExpanded; }
            set { Item.IsExpanded = value; }
        }

        public bool IsActive
        {
            get { return _tree.ActiveNode == this; }
            set
            {
                if (value)
                {
                    _tree.SetActiveNode(this);
                }
                else if (_tree.ActiveNode == this)
                {
                    _tree.SetActiveNode(null);
                }
            }
        }

        /// <summary>With single selection, selecting a node unselects the others.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value && _tree.SelectionSettings != null && _tree.SelectionSettings.NodeSelection == TreeSelectionType.Single)
                {
                    _tree.ClearSelection();
                }
                _isSelected = value;
                Control.UpdateState();
            }
        }
    }
}
