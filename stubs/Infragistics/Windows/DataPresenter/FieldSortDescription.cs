// Stand-in for the control library's sort key of a field layout (FieldSortDescription): a field (or its name) and a direction.
using System.ComponentModel;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldSortDescription
    {
        private string _fieldName;

        public Field Field { get; set; }

        public string FieldName
        {
            get { return _fieldName ?? (Field != null ? Field.Name : null); }
            set { _fieldName = value; }
        }

        public ListSortDirection Direction { get; set; }
    }
}
