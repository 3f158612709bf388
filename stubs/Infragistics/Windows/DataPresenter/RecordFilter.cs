// Stand-in for the control library's record filter (RecordFilter): the field a filter is for and its conditions.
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
