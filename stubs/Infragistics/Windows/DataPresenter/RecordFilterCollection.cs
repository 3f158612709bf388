// Stand-in for the control library's record filters of a field layout.
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class RecordFilterCollection : Collection<RecordFilter>
    {
    }
}
