using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace SyroTec.Common
{
    /// <summary>
    /// Helpers shared by the windows: localized strings, owner window, controls, text conversion.
    /// </summary>
    public static class Functions
    {
        public enum USERTYPE
        {
            USERTYPE_ONLINETYBIST = 4
        }

        /// <summary>
        /// The string resource of that key from the resources the program has loaded (its
        /// localization dictionary); empty when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            Application app = Application.Current;
            if (app == null || string.IsNullOrEmpty(key))
                return string.Empty;
            object value = app.Dispatcher.CheckAccess() ? app.TryFindResource(key) : app.Dispatcher.Invoke(() => app.TryFindResource(key));
            return value as string ?? string.Empty;
        }

        /// <summary>
        /// Numbered strings are stored under their number as the key.
        /// </summary>
        public static string GetString(int id)
        {
            return GetString(id.ToString());
        }

        /// <summary>
        /// The active window of the program, else its shown main window; null off the UI thread.
        /// </summary>
        public static Window GetOwnerWindow()
        {
            Application app = Application.Current;
            if (app == null || !app.Dispatcher.CheckAccess())
                return null;
            foreach (Window window in app.Windows)
            {
                if (window.IsActive)
                    return window;
            }
            Window main = app.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }

        /// <summary>
        /// First element below parent whose type is named typeName and, when name is given, whose
        /// Name is name.
        /// </summary>
        public static DependencyObject GetControl(DependencyObject parent, string name, string typeName)
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement element = child as FrameworkElement;
                if (child.GetType().Name == typeName && (name == null || (element != null && element.Name == name)))
                    return child;
                DependencyObject found = GetControl(child, name, typeName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Text the server sends as UTF-8 arrives read as ANSI; this gives it back as Unicode.
        /// Text that is not UTF-8 is returned as it is.
        /// </summary>
        public static string ConvertToUnicode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            try
            {
                return new UTF8Encoding(false, true).GetString(Encoding.Default.GetBytes(value));
            }
            catch (DecoderFallbackException)
            {
                return value;
            }
        }

        /// <summary>
        /// A value as an SQL string literal.
        /// </summary>
        public static string AddQuote(string value)
        {
            return "'" + value + "'";
        }
    }
}
