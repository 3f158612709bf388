// Stand-in for the control library's list of the rows actually shown (ViewableRecordCollection): the records that pass their layout's record filters.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class ViewableRecordCollection : ReadOnlyCollection<Record>
    {
        internal ViewableRecordCollection(RecordCollection records)
            : base(Filter(records))
        {
        }

        private static List<Record> Filter(RecordCollection records)
        {
            List<Record> shown = new List<Record>();
            foreach (Record record in records)
            {
                if (RecordFilterCollection.Passes(record))
                {
                    shown.Add(record);
                }
            }
            return shown;
        }
    }
}
