// Stand-in for the control library's data row (DataRecord): one data item of the grid's source, its cells and its child lists.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Infragistics.Windows.DataPresenter
{
    public class DataRecord : Record
    {
        private readonly object _dataItem;

        private CellCollection _cells;

        internal readonly FieldLayout FieldLayout;

        /// <summary>Position in the source list, the order kept when no sort applies.</summary>
        internal readonly int SourceIndex;

        internal bool Deleted;

        internal DataRecord(XamDataGrid grid, FieldLayout fieldLayout, object dataItem, int sourceIndex, Record parent)
            : base(grid, RecordType.DataRecord, parent as DataRecord ?? (parent != null ? parent.Parent : null))
        {
            FieldLayout = fieldLayout;
            _dataItem = dataItem;
            SourceIndex = sourceIndex;
            ParentGroup = parent;
            INotifyPropertyChanged notify = dataItem as INotifyPropertyChanged;
            if (notify != null)
            {
                notify.PropertyChanged += DataItem_PropertyChanged;
            }
        }

        /// <summary>The group row of the child list this record belongs to, if any.</summary>
        internal readonly Record ParentGroup;

        public object DataItem
        {
            get { return _dataItem; }
        }

        public CellCollection Cells
        {
            get
            {
                if (_cells == null)
                {
                    _cells = new CellCollection(this);
                }
                return _cells;
            }
        }

        /// <summary>Position among the records shown beside it, after sorting.</summary>
        public int Index
        {
            get { return ParentCollection != null ? ParentCollection.IndexOf(this) : -1; }
        }

        /// <summary>This stand-in shows no add-new row, so no record is one.</summary>
        public bool IsAddRecord
        {
            get { return false; }
        }

        /// <summary>True once the data item has left the source list.</summary>
        public bool IsDeleted
        {
            get { return Deleted; }
        }

        public override bool HasChildren
        {
            get
            {
                foreach (Record child in ChildRecords)
                {
                    if (child.HasChildren)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void RefreshCellValue(Field field)
        {
            DataRecordPresenter presenter = Presenter as DataRecordPresenter;
            if (presenter != null)
            {
                presenter.RefreshCell(field);
            }
        }

        public void SetCellValue(Field field, object value)
        {
            Cells[field].Value = value;
        }

        internal void Detach()
        {
            INotifyPropertyChanged notify = _dataItem as INotifyPropertyChanged;
            if (notify != null)
            {
                notify.PropertyChanged -= DataItem_PropertyChanged;
            }
        }

        /// <summary>One group row per child-list field of the layout.</summary>
        internal override RecordCollection CreateChildRecords()
        {
            List<Record> groups = new List<Record>();
            foreach (Field field in FieldLayout.Fields)
            {
                if (!field.IsExpandable)
                {
                    continue;
                }
                PropertyDescriptor descriptor = field.GetDescriptor(_dataItem);
                Record group = new Record(Grid, RecordType.ExpandableFieldRecord, this);
                group.ExpandableField = field;
                group.ChildItems = descriptor != null ? descriptor.GetValue(_dataItem) as IEnumerable : null;
                groups.Add(group);
            }
            return new RecordCollection(Grid, groups, null);
        }

        private void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (Field field in FieldLayout.Fields)
                {
                    RefreshCellValue(field);
                }
                return;
            }
            Field changed = FieldLayout.Fields[e.PropertyName];
            if (changed != null)
            {
                RefreshCellValue(changed);
            }
        }
    }
}
