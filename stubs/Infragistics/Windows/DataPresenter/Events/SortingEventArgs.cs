// Stand-in for the control library's grid event data SortingEventArgs: a field about to be sorted by.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class SortingEventArgs : RoutedEventArgs
    {
        internal SortingEventArgs()
        {
        }
    }
}
