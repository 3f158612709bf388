using System;
using System.Collections.Generic;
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
        /// The parts of a list kept as one string split at the separator, trimmed, empty parts left out.
        /// </summary>
        public static List<string> ConvertStringWithPipeToList(this string value, char separator)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(value))
                return list;
            foreach (string part in value.Split(separator))
            {
                if (part.Trim() != string.Empty)
                    list.Add(part.Trim());
            }
            return list;
        }

        /// <summary>
        /// The first key whose value equals the given one; the key type's default when none does.
        /// </summary>
        public static TKey FindKeyByValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value)
        {
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                if (EqualityComparer<TValue>.Default.Equals(pair.Value, value))
                    return pair.Key;
            }
            return default(TKey);
        }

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
