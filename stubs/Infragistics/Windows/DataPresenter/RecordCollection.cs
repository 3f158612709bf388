// Stand-in for the control library's list of sibling grid rows (RecordCollection), in display (sorted) order.
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class RecordCollection : ReadOnlyCollection<Record>
    {
        private readonly XamDataGrid _grid;

        private readonly FieldLayout _fieldLayout;

        internal RecordCollection(XamDataGrid grid, List<Record> records, FieldLayout fieldLayout)
            : base(records)
        {
            _grid = grid;
            _fieldLayout = fieldLayout;
            foreach (Record record in records)
            {
                record.ParentCollection = this;
            }
            Sort();
        }

        /// <summary>The layout of the first data row, or of the layout these rows were created for.</summary>
        public FieldLayout FieldLayout
        {
            get
            {
                foreach (Record record in this)
                {
                    DataRecord dataRecord = record as DataRecord;
                    if (dataRecord != null)
                    {
                        return dataRecord.FieldLayout;
                    }
                }
                return _fieldLayout;
            }
        }

        public void ExpandAll(bool recursive)
        {
            SetExpanded(true, recursive);
        }

        public void CollapseAll(bool recursive)
        {
            SetExpanded(false, recursive);
        }

        private void SetExpanded(bool expanded, bool recursive)
        {
            foreach (Record record in this)
            {
                if (expanded && !record.HasChildren)
                {
                    continue;
                }
                record.IsExpanded = expanded;
                if (recursive)
                {
                    record.ChildRecords.SetExpanded(expanded, true);
                }
            }
        }

        /// <summary>Orders the data rows by the sorted fields of their layout, else by source position (a stable sort).</summary>
        internal void Sort()
        {
            List<Record> list = (List<Record>)Items;
            Record[] ordered = list.OrderBy(r => r, Comparer<Record>.Create(_grid.CompareRecords)).ToArray();
            list.Clear();
            list.AddRange(ordered);
        }
    }
}
