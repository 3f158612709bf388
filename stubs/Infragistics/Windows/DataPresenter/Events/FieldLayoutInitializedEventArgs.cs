// Stand-in for the control library's grid event data FieldLayoutInitializedEventArgs: a field layout whose fields have just been set up for the data items it shows.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : RoutedEventArgs
    {
        internal FieldLayoutInitializedEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        public FieldLayout FieldLayout { get; private set; }
    }
}
