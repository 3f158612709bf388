// Stand-in for the control library's grid commands (DataPresenterCommands), carried out by XamDataGrid.ExecuteCommand.
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>
    /// Only five commands here; the library's DataPresenterCommands has many more, navigation
    /// commands among them.
    /// </summary>
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand CellNextByTab = new RoutedCommand("CellNextByTab", typeof(DataPresenterCommands));

        public static readonly RoutedCommand CommitChangesToActiveRecord = new RoutedCommand("CommitChangesToActiveRecord", typeof(DataPresenterCommands));

        public static readonly RoutedCommand EndEditModeAndAcceptChanges = new RoutedCommand("EndEditModeAndAcceptChanges", typeof(DataPresenterCommands));

        public static readonly RoutedCommand RecordFirstDisplayed = new RoutedCommand("RecordFirstDisplayed", typeof(DataPresenterCommands));

        public static readonly RoutedCommand RecordLastDisplayed = new RoutedCommand("RecordLastDisplayed", typeof(DataPresenterCommands));
    }
}
