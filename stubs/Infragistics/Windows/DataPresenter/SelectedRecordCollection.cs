// Stand-in for the control library's list of a grid's selected rows; adding or removing a record selects or unselects it.
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class SelectedRecordCollection : Collection<Record>
    {
        private readonly XamDataGrid _grid;

        internal SelectedRecordCollection(XamDataGrid grid)
        {
            _grid = grid;
        }

        protected override void InsertItem(int index, Record item)
        {
            if (Contains(item))
            {
                return;
            }
            base.InsertItem(index, item);
            _grid.OnSelectionChanged(item);
        }

        protected override void RemoveItem(int index)
        {
            Record item = this[index];
            base.RemoveItem(index);
            _grid.OnSelectionChanged(item);
        }

        protected override void ClearItems()
        {
            Record[] items = new Record[Count];
            CopyTo(items, 0);
            base.ClearItems();
            foreach (Record item in items)
            {
                _grid.OnSelectionChanged(item);
            }
        }
    }
}
