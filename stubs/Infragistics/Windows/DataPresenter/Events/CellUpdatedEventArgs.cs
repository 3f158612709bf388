// Stand-in for the control library's grid event data CellUpdatedEventArgs: a cell whose edited value has just been written to the data item.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class CellUpdatedEventArgs : RoutedEventArgs
    {
        internal CellUpdatedEventArgs(Cell cell)
        {
            Record = cell.Record;
        }

        public DataRecord Record { get; private set; }
    }
}
