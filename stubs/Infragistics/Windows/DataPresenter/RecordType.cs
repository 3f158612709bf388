// Stand-in for the control library's RecordType enum: a row holding a data item, or the group row of a child list.
namespace Infragistics.Windows.DataPresenter
{
    public enum RecordType
    {
        DataRecord,
        ExpandableFieldRecord
    }
}
