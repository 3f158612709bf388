// Stand-in for the control library's grid event data CellChangedEventArgs: a cell whose editor value the user has just changed, before it is written to the data item.
using System.Windows;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class CellChangedEventArgs : RoutedEventArgs
    {
        internal CellChangedEventArgs(Cell cell, ValueEditor editor)
        {
            Cell = cell;
            Editor = editor;
        }

        public Cell Cell { get; private set; }

        public ValueEditor Editor { get; private set; }
    }
}
