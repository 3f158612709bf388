/*
 * A WPF value converter that formats a DateTime with the user's date and time format indexes from
 * shared settings, and a TimeSpan with the converter parameter as its format string. Anything else
 * shows a formatted fixed placeholder date. ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FenviBex.Common;
using SharedLibraries;

namespace DalsaTro.Convertor
{
    /// <summary>
    /// Used to format the date and time values in the grid cells based on the user preferences.
    /// </summary>
    public class FormatConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a ConverterParameter, the raw value is shown unformatted.
            if (value == null || parameter == null) return value;

            string s = value.ToString();
            string param = parameter.ToString();

            if (!string.IsNullOrEmpty(param) && value is DateTime && !string.IsNullOrEmpty(s))
            {
                s = Functions.GetDateTimeFormat(ShareTypes.settings.DateFormatIndex, ShareTypes.settings.TimeFormatIndex, s);
            }
            else if (!string.IsNullOrEmpty(param) && value is TimeSpan)
            {
                // The ticks become a time on 0001-01-01. For example, 90 minutes formatted with
                // "HH:mm" gives "01:30", and a span of 24 hours or more loses its days into the
                // date part.
                DateTime d = new DateTime(((TimeSpan)value).Ticks);
                s = d.ToString(param);
            }
            else
            {
                // This branch covers other types, and also a DateTime or TimeSpan with an empty
                // parameter.
                s = Functions.GetDateTimeFormat(ShareTypes.settings.DateFormatIndex, ShareTypes.settings.TimeFormatIndex, "1900-01-01");
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
