// Stand-in for the control library's field layout (FieldLayout): the set of fields used for the data items of one type, with its sorting and record filters.
using System.Windows.Markup;

namespace Infragistics.Windows.DataPresenter
{
    [ContentProperty("Fields")]
    public class FieldLayout
    {
        private static int _nextId;

        private FieldLayoutSettings _settings;

        private FieldSettings _fieldSettings;

        internal readonly int Id;

        internal XamDataGrid Grid;

        /// <summary>The item type (or DataTable) this layout was matched to; null until first used.</summary>
        internal object BoundTo;

        public FieldLayout()
        {
            Id = ++_nextId;
            Fields = new FieldCollection(this);
            SortedFields = new FieldSortDescriptionCollection(this);
            RecordFilters = new RecordFilterCollection();
        }

        public object Key { get; set; }

        public FieldCollection Fields { get; }

        public FieldSortDescriptionCollection SortedFields { get; }

        public RecordFilterCollection RecordFilters { get; }

        public FieldLayoutSettings Settings
        {
            get { return _settings; }
            set
            {
                if (_settings != null)
                {
                    _settings.Changed -= OnChanged;
                }
                _settings = value;
                if (_settings != null)
                {
                    _settings.Changed += OnChanged;
                }
                OnChanged();
            }
        }

        public FieldSettings FieldSettings
        {
            get { return _fieldSettings; }
            set
            {
                if (_fieldSettings != null)
                {
                    _fieldSettings.Changed -= OnChanged;
                }
                _fieldSettings = value;
                if (_fieldSettings != null)
                {
                    _fieldSettings.Changed += OnChanged;
                }
                OnChanged();
            }
        }

        internal bool HasExpandableFields
        {
            get
            {
                foreach (Field candidate in Fields)
                {
                    if (candidate.IsExpandable && candidate.Visibility == System.Windows.Visibility.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal string GroupName(Field field)
        {
            return "L" + Id + "F" + Fields.IndexOf(field);
        }

        internal void OnChanged()
        {
            if (Grid != null)
            {
                Grid.InvalidateView();
            }
        }
    }
}
