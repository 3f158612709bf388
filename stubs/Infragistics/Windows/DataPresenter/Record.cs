// Stand-in for the control library's grid row (Record): activation, selection, expansion of child records.
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    public class Record : ISelectableItem
    {
        private readonly RecordType _recordType;

        private bool _isExpanded;

        internal readonly XamDataGrid Grid;

        internal readonly DataRecord Parent;

        internal RecordCollection ParentCollection;

        internal RecordPresenter Presenter;

        /// <summary>For the group row of a child list: the field and the list it shows.</summary>
        internal Field ExpandableField;

        internal System.Collections.IEnumerable ChildItems;

        private RecordCollection _childRecords;

        internal Record(XamDataGrid grid, RecordType recordType, DataRecord parent)
        {
            Grid = grid;
            _recordType = recordType;
            Parent = parent;
        }

        public RecordType RecordType
        {
            get { return _recordType; }
        }

        /// <summary>The data row that owns this record (for a child data row, the row owning its list).</summary>
        public DataRecord ParentDataRecord
        {
            get { return Parent; }
        }

        public RecordCollection ChildRecords
        {
            get
            {
                if (_childRecords == null)
                {
                    _childRecords = CreateChildRecords();
                }
                return _childRecords;
            }
        }

        /// <summary>The child records if they have been made, else null.</summary>
        internal RecordCollection LoadedChildRecords
        {
            get { return _childRecords; }
        }

        public ViewableRecordCollection ViewableChildRecords
        {
            get { return new ViewableRecordCollection(ChildRecords); }
        }

        public virtual bool HasChildren
        {
            get { return ChildRecords.Count > 0; }
        }

        public bool IsActive
        {
            get { return Grid.ActiveRecord == this; }
            set
            {
                if (value)
                {
                    Grid.ActiveRecord = this;
                }
                else if (Grid.ActiveRecord == this)
                {
                    Grid.ActiveRecord = null;
                }
            }
        }

        public bool IsSelected
        {
            get { return Grid.SelectedItems.Records.Contains(this); }
            set
            {
                if (value && !IsSelected)
                {
                    Grid.SelectedItems.Records.Add(this);
                }
                else if (!value)
                {
                    Grid.SelectedItems.Records.Remove(this);
                }
            }
        }

        /// <summary>Expanding raises the grid's RecordExpanding first, then shows the child records.</summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                if (value)
                {
                    Grid.RaiseRecordExpanding(new RecordExpandingEventArgs(this));
                    if (Grid.LoadsChildrenOnExpand)
                    {
                        // the handler may just have filled the child lists
                        _childRecords = null;
                    }
                }
                _isExpanded = value;
                if (Presenter != null)
                {
                    Presenter.RefreshChildren();
                }
            }
        }

        public object Tag { get; set; }

        /// <summary>Moves this record to where the current sort puts it.</summary>
        public void RefreshSortPosition()
        {
            if (ParentCollection != null)
            {
                ParentCollection.Sort();
                Grid.InvalidateView();
            }
        }

        internal virtual RecordCollection CreateChildRecords()
        {
            return Grid.CreateRecords(ChildItems, this);
        }
    }
}
