// Stand-in for the control library's grid event data InitializeRecordEventArgs: a record that has just been created for a data item.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class InitializeRecordEventArgs : RoutedEventArgs
    {
        internal InitializeRecordEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; private set; }
    }
}
