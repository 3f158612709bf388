using System;
using System.Windows;
using System.Windows.Threading;

namespace DalsaTro
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate() { };

        // Lets the dispatcher render pending changes before a long step on the UI thread.
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
