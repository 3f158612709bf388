// Stand-in for the control library's list of a tree's node layouts.
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Menus
{
    public class NodeLayoutCollection : Collection<NodeLayout>
    {
    }
}
