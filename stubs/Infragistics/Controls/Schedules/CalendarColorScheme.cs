// Stand-in for the control library's calendar colour scheme (CalendarColorScheme): the brush per calendar, kept until the cache is invalidated.
using System.Collections.Generic;
using System.Windows.Media;

namespace Infragistics.Controls.Schedules
{
    public class CalendarColorScheme
    {
        private static readonly Color[] Colors = { Color.FromRgb(0xBD, 0xD7, 0xEE), Color.FromRgb(0xC6, 0xEF, 0xCE), Color.FromRgb(0xFF, 0xEB, 0x9C), Color.FromRgb(0xF8, 0xCB, 0xAD), Color.FromRgb(0xD9, 0xD2, 0xE9) };

        private readonly Dictionary<string, Brush> _brushes = new Dictionary<string, Brush>();

        public void InvalidateBrushCache()
        {
            _brushes.Clear();
        }

        internal Brush BrushFor(string calendarId)
        {
            string key = calendarId ?? string.Empty;
            Brush brush;
            if (!_brushes.TryGetValue(key, out brush))
            {
                brush = new SolidColorBrush(Colors[_brushes.Count % Colors.Length]);
                _brushes.Add(key, brush);
            }
            return brush;
        }
    }
}
