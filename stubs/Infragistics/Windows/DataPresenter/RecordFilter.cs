// Stand-in for the control library's record filter (RecordFilter): the conditions a field's cell value must meet for a row to be shown.
namespace Infragistics.Windows.DataPresenter
{
    public class RecordFilter
    {
        public RecordFilter()
        {
            Conditions = new ConditionGroup();
        }

        public string FieldName { get; set; }

        public ConditionGroup Conditions { get; }
    }
}
