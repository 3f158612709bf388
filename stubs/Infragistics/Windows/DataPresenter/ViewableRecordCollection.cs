// Stand-in for the control library's list of the rows actually shown (ViewableRecordCollection).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class ViewableRecordCollection : ReadOnlyCollection<Record>
    {
        internal ViewableRecordCollection(RecordCollection records)
            : base(new List<Record>(records))
        {
        }
    }
}
