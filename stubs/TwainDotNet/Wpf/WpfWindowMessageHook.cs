// Stand-in for the TwainDotNet WPF window message hook (see Twain): TWAIN reports through the messages of the
// window the scan belongs to, so the stand-in scanner's transfers are queued on that window's dispatcher.
using System;
using System.Windows;

namespace TwainDotNet.Wpf
{
    public class WpfWindowMessageHook
    {
        private Window window;

        public WpfWindowMessageHook(Window window)
        {
            this.window = window;
        }

        internal void Post(Action action)
        {
            window.Dispatcher.BeginInvoke(action);
        }
    }
}
