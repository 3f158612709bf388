// Stand-in for the control library's grid event data FieldPositionChangingEventArgs: a field about to be moved; setting Cancel keeps it in place.
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldPositionChangingEventArgs : RoutedEventArgs
    {
        internal FieldPositionChangingEventArgs(Field field)
        {
            Field = field;
        }

        public Field Field { get; private set; }

        public bool Cancel { get; set; }
    }
}
