// Stand-in for the control library's tree event data ActiveNodeChangedEventArgs: the node that was active and the one that is now.
using System;

namespace Infragistics.Controls.Menus
{
    public class ActiveNodeChangedEventArgs : EventArgs
    {
        internal ActiveNodeChangedEventArgs(XamDataTreeNode originalActiveTreeNode, XamDataTreeNode newActiveTreeNode)
        {
            OriginalActiveTreeNode = originalActiveTreeNode;
            NewActiveTreeNode = newActiveTreeNode;
        }

        public XamDataTreeNode OriginalActiveTreeNode { get; private set; }

        public XamDataTreeNode NewActiveTreeNode { get; private set; }
    }
}
