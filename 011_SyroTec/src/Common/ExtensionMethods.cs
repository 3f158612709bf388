using System;
using System.Windows;
using System.Windows.Controls;


// for the dispatcher extension method
using System.Windows.Threading;

namespace SyroTec.Common
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate() { };

        /// <summary>
        /// A synchronous invoke at Render priority blocks until the dispatcher has processed work
        /// queued at higher priorities, including pending layout and rendering.
        /// </summary>
        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        /// <summary>
        /// A one-pixel width change, or a brief switch from maximized to normal, forces a full
        /// relayout and redraw. Minimized windows are left untouched.
        /// </summary>
        public static void ForceUpdate(this Window win)
        {
            switch (win.WindowState)
            {
                case WindowState.Normal:
                    {
                        win.Width--;
                        win.InvalidateVisual();
                        win.Refresh();
                        win.Width++;
                        break;
                    }
                case WindowState.Maximized:
                    {
                        win.WindowState = WindowState.Normal;
                        win.InvalidateVisual();
                        win.Refresh();
                        win.WindowState = WindowState.Maximized;
                        break;
                    }
            }
        }

    }

}
