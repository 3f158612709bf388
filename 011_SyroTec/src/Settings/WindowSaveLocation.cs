using System;
using System.Globalization;
using System.Windows;
using SyroTec.Utils;

namespace SyroTec.Settings
{
    /// <summary>
    /// Keeps each window's size, place and state in WindowLocation.ini of the settings folder,
    /// one section per window key, so the window opens where it was closed.
    /// </summary>
    public class WindowSaveLocation
    {
        public class WindowInstanceLocation
        {
            public string Key;

            public double Height;

            public double Width;

            public double Left;

            public double Top;

            public WindowState State = WindowState.Normal;
        }

        private static readonly Lazy<WindowSaveLocation> instance = new Lazy<WindowSaveLocation>(() => new WindowSaveLocation());

        public static WindowSaveLocation Instance
        {
            get { return instance.Value; }
        }

        private string INIFile
        {
            get { return settings.FilePath + "WindowLocation.ini"; }
        }

        /// <summary>
        /// Places the window as saved under key, else with the given size and place, and returns
        /// the location to save back at closing.
        /// </summary>
        public WindowInstanceLocation LocationHelper(string key, Window window, double height, double width, double left, double top)
        {
            WindowInstanceLocation wil = new WindowInstanceLocation();
            wil.Key = key;
            wil.Height = ReadDouble(key, "Height", height);
            wil.Width = ReadDouble(key, "Width", width);
            wil.Left = ReadDouble(key, "Left", left);
            wil.Top = ReadDouble(key, "Top", top);
            WindowState state;
            if (Enum.TryParse(ReadWriteINIfile.ReadString(key, "State", INIFile), out state) && state != WindowState.Minimized)
                wil.State = state;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Height = wil.Height;
            window.Width = wil.Width;
            window.Left = wil.Left;
            window.Top = wil.Top;
            window.WindowState = wil.State;
            return wil;
        }

        /// <summary>
        /// Saves the window's normal size and place and its state under the location's key.
        /// </summary>
        public void SaveHelper(WindowInstanceLocation wil, Window window)
        {
            if (wil == null)
                return;
            Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            wil.Height = bounds.Height;
            wil.Width = bounds.Width;
            wil.Left = bounds.Left;
            wil.Top = bounds.Top;
            wil.State = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
            ReadWriteINIfile.SaveSectionValue(wil.Key, "Height", wil.Height.ToString(CultureInfo.InvariantCulture), INIFile, false);
            ReadWriteINIfile.SaveSectionValue(wil.Key, "Width", wil.Width.ToString(CultureInfo.InvariantCulture), INIFile, false);
            ReadWriteINIfile.SaveSectionValue(wil.Key, "Left", wil.Left.ToString(CultureInfo.InvariantCulture), INIFile, false);
            ReadWriteINIfile.SaveSectionValue(wil.Key, "Top", wil.Top.ToString(CultureInfo.InvariantCulture), INIFile, false);
            ReadWriteINIfile.SaveSectionValue(wil.Key, "State", wil.State.ToString(), INIFile, true);
        }

        private double ReadDouble(string key, string name, double defaultValue)
        {
            double value;
            return double.TryParse(ReadWriteINIfile.ReadString(key, name, INIFile), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
