using System.Collections.ObjectModel;

namespace MelbeMex
{
    /// <summary>
    /// The items of a multi-select combo or list box.
    /// </summary>
    public class ObservableNodeList : ObservableCollection<Node>
    {
        public ObservableNodeList()
        {
        }
    }
}
