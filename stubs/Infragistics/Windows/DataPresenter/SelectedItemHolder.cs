// Stand-in for the control library's holder of a grid's selection (the type of XamDataGrid.SelectedItems): the selected records.
using System.Collections;
using System.Collections.Generic;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    public class SelectedItemHolder : IEnumerable<ISelectableItem>
    {
        private readonly SelectedRecordCollection _records;

        internal SelectedItemHolder(XamDataGrid grid)
        {
            _records = new SelectedRecordCollection(grid);
        }

        public SelectedRecordCollection Records
        {
            get { return _records; }
        }

        public IEnumerator<ISelectableItem> GetEnumerator()
        {
            foreach (Record record in _records)
            {
                yield return record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
