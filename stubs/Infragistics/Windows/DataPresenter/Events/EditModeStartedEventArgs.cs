// Stand-in for the control library's grid event data EditModeStartedEventArgs: a cell whose editor has just taken the keyboard for editing.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class EditModeStartedEventArgs : RoutedEventArgs
    {
        internal EditModeStartedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; private set; }
    }
}
