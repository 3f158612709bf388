// Stand-in for the control library's field layout settings (FieldLayoutSettings): field generation, add/delete, record selection, row style.
using System;
using System.Windows;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldLayoutSettings
    {
        private bool? _autoGenerateFields;

        private Style _dataRecordPresenterStyle;

        private SelectionType _selectionTypeRecord;

        internal event Action Changed;

        public bool? AutoGenerateFields
        {
            get { return _autoGenerateFields; }
            set { _autoGenerateFields = value; OnChanged(); }
        }

        /// <summary>Kept as set: this stand-in offers no add-new row (the code only ever sets false).</summary>
        public bool? AllowAddNew { get; set; }

        /// <summary>Kept as set: this stand-in deletes no records (the code only ever sets false).</summary>
        public bool? AllowDelete { get; set; }

        public Style DataRecordPresenterStyle
        {
            get { return _dataRecordPresenterStyle; }
            set { _dataRecordPresenterStyle = value; OnChanged(); }
        }

        public SelectionType SelectionTypeRecord
        {
            get { return _selectionTypeRecord; }
            set { _selectionTypeRecord = value; OnChanged(); }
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
