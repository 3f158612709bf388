// Stand-in for the control library's grid column definition (Field): name of the data item property it shows, label, width, visibility, settings.
using System.ComponentModel;
using System.Windows;

namespace Infragistics.Windows.DataPresenter
{
    public class Field : FieldItem
    {
        private string _name;

        private object _label;

        private Visibility _visibility;

        private FieldLength _width;

        private FieldSettings _settings;

        internal FieldLayout Owner;

        internal bool IsExpandable;

        public Field()
        {
            _width = FieldLength.Auto;
        }

        public override string Name
        {
            get { return _name; }
            set { _name = value; Changed(); }
        }

        public object Label
        {
            get { return _label; }
            set { _label = value; Changed(); }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    Changed();
                }
            }
        }

        public FieldLength Width
        {
            get { return _width; }
            set { _width = value; Changed(); }
        }

        /// <summary>The field's own settings, created on first use so callers can set them directly.</summary>
        public FieldSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new FieldSettings();
                    _settings.Changed += Changed;
                }
                return _settings;
            }
            set
            {
                if (_settings != null)
                {
                    _settings.Changed -= Changed;
                }
                _settings = value;
                if (_settings != null)
                {
                    _settings.Changed += Changed;
                }
                Changed();
            }
        }

        internal bool IsShown
        {
            get { return _visibility == Visibility.Visible && !IsExpandable; }
        }

        internal object HeaderText
        {
            get { return _label ?? _name; }
        }

        /// <summary>Field width, else the field's, layout's or grid's settings width.</summary>
        internal FieldLength ResolvedWidth
        {
            get
            {
                if (!_width.IsAuto)
                {
                    return _width;
                }
                FieldSettings settings = ResolveSettings(s => s.Width.HasValue);
                return settings != null ? settings.Width.Value : _width;
            }
        }

        internal bool AllowEditResolved
        {
            get
            {
                FieldSettings settings = ResolveSettings(s => s.AllowEdit.HasValue);
                return settings == null || settings.AllowEdit.Value;
            }
        }

        internal Style CellValuePresenterStyleResolved
        {
            get
            {
                FieldSettings settings = ResolveSettings(s => s.CellValuePresenterStyle != null);
                return settings != null ? settings.CellValuePresenterStyle : null;
            }
        }

        private FieldSettings ResolveSettings(System.Func<FieldSettings, bool> has)
        {
            if (_settings != null && has(_settings))
            {
                return _settings;
            }
            if (Owner != null && Owner.FieldSettings != null && has(Owner.FieldSettings))
            {
                return Owner.FieldSettings;
            }
            XamDataGrid grid = Owner != null ? Owner.Grid : null;
            if (grid != null && grid.FieldSettings != null && has(grid.FieldSettings))
            {
                return grid.FieldSettings;
            }
            return null;
        }

        internal PropertyDescriptor GetDescriptor(object dataItem)
        {
            if (dataItem == null || this is UnboundField || string.IsNullOrEmpty(_name))
            {
                return null;
            }
            return TypeDescriptor.GetProperties(dataItem).Find(_name, false);
        }

        private void Changed()
        {
            if (Owner != null)
            {
                Owner.OnChanged();
            }
        }
    }
}
