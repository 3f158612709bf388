// Stand-in for the control library's grid event data CellActivatedEventArgs: the cell the user has just entered.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class CellActivatedEventArgs : RoutedEventArgs
    {
        internal CellActivatedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; private set; }
    }
}
