// Stand-in for the control library's grid event data SortedEventArgs: a field layout whose records have just been re-sorted.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class SortedEventArgs : RoutedEventArgs
    {
        internal SortedEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        internal FieldLayout FieldLayout { get; private set; }
    }
}
