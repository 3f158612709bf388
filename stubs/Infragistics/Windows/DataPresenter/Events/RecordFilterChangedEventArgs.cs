// Stand-in for the control library's grid event data RecordFilterChangedEventArgs: a record filter that has just changed.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordFilterChangedEventArgs : RoutedEventArgs
    {
        internal RecordFilterChangedEventArgs(RecordFilter recordFilter)
        {
            RecordFilter = recordFilter;
        }

        public RecordFilter RecordFilter { get; private set; }
    }
}
