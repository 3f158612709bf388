// Stand-in for the control library's grid event data RecordActivatedEventArgs: the record that has just become the active one.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordActivatedEventArgs : RoutedEventArgs
    {
        internal RecordActivatedEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; private set; }
    }
}
