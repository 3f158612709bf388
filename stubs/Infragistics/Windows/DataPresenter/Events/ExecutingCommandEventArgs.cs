// Stand-in for the control library's grid event data ExecutingCommandEventArgs: a grid command about to run; setting Cancel stops it.
using System.Windows;
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class ExecutingCommandEventArgs : RoutedEventArgs
    {
        internal ExecutingCommandEventArgs(RoutedCommand command)
        {
            Command = command;
        }

        public RoutedCommand Command { get; private set; }

        public bool Cancel { get; set; }
    }
}
