// Stand-in for the control library's grid event data SelectedItemsChangedEventArgs: the grid's record selection has just changed.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
        internal SelectedItemsChangedEventArgs()
        {
        }
    }
}
