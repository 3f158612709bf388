// Stand-in for the control library's list of tree nodes (XamDataTreeNodesCollection).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Menus
{
    public class XamDataTreeNodesCollection : ReadOnlyCollection<XamDataTreeNode>
    {
        internal XamDataTreeNodesCollection(IList<XamDataTreeNode> nodes)
            : base(nodes)
        {
        }
    }
}
