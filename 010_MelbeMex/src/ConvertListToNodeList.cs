using System;
using System.Collections.Generic;

namespace MelbeMex
{
    /// <summary>
    /// Builds the item list of a multi-select combo: one Node per entry of the full list, checked
    /// when the entry appears in the '|'-separated selection (e.g. "CT|MR").
    /// </summary>
    public static class ConvertListToNodeList
    {
        public static ObservableNodeList ConvertToObservableNodeList(List<string> items, string selected)
        {
            ObservableNodeList list = new ObservableNodeList();
            List<string> selectedItems = new List<string>((selected ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            for (int i = 0; i < items.Count; i++)
            {
                Node node = new Node(i.ToString(), items[i]);
                node.IsSelected = selectedItems.Contains(items[i]);
                list.Add(node);
            }
            return list;
        }
    }
}
