// Stand-in for the control library's grid event data RecordExpandingEventArgs: a record about to show its child records.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordExpandingEventArgs : RoutedEventArgs
    {
        internal RecordExpandingEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; private set; }
    }
}
