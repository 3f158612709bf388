// Stand-in for the control library's date/time editor (XamDateTimeEditor): a ValueEditor whose Value is a DateTime shown in the .NET Format it is given; Mask is kept as set.
using System;
using System.Globalization;
using System.Windows;

namespace Infragistics.Windows.Editors
{
    public class XamDateTimeEditor : ValueEditor
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(XamDateTimeEditor),
            new FrameworkPropertyMetadata(null, (d, e) => ((XamDateTimeEditor)d).ShowValue()));

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string Mask { get; set; }

        protected override string FormatValue(object value)
        {
            if (value is DateTime)
            {
                return string.IsNullOrEmpty(Format) ? ((DateTime)value).ToString(CultureInfo.CurrentCulture) : ((DateTime)value).ToString(Format, CultureInfo.CurrentCulture);
            }
            return base.FormatValue(value);
        }

        /// <summary>Empty text is no date; other text must read as a date in Format or the culture's forms.</summary>
        protected override bool TryParse(string text, out object value)
        {
            value = null;
            if (text.Length == 0)
            {
                return true;
            }
            DateTime date;
            if ((!string.IsNullOrEmpty(Format) && DateTime.TryParseExact(text, Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                value = date;
                return true;
            }
            return false;
        }
    }
}
