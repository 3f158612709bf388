// Stand-in for the control library's per-field settings (FieldSettings): editing, width, hiding, cell style; a field's own win over its layout's, then the grid's.
using System;
using System.Windows;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldSettings
    {
        private bool? _allowEdit;

        private FieldLength? _width;

        private Style _cellValuePresenterStyle;

        private AllowFieldHiding _allowHiding;

        internal event Action Changed;

        public bool? AllowEdit
        {
            get { return _allowEdit; }
            set { _allowEdit = value; OnChanged(); }
        }

        public FieldLength? Width
        {
            get { return _width; }
            set { _width = value; OnChanged(); }
        }

        public Style CellValuePresenterStyle
        {
            get { return _cellValuePresenterStyle; }
            set { _cellValuePresenterStyle = value; OnChanged(); }
        }

        /// <summary>Whether the user may hide the field; Always adds a hide item to the header's menu.</summary>
        public AllowFieldHiding AllowHiding
        {
            get { return _allowHiding; }
            set { _allowHiding = value; OnChanged(); }
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }
    }
}
