// Stand-in for the control library's tree node layout (NodeLayout): how nodes of one data type look (TargetTypeName, DisplayMemberPath, ItemTemplate) and, by Key, which list property gives a node's children.
using System.Windows;

namespace Infragistics.Controls.Menus
{
    public class NodeLayout
    {
        /// <summary>Name of the list property whose items become child nodes.</summary>
        public string Key { get; set; }

        /// <summary>Name of the data type whose nodes this layout shows.</summary>
        public string TargetTypeName { get; set; }

        public string DisplayMemberPath { get; set; }

        /// <summary>Template for a node's content; its data context is the XamDataTreeNode (bind to Data).</summary>
        public DataTemplate ItemTemplate { get; set; }
    }
}
