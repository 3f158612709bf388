// Stand-in for the control library's string converter of FieldLength, so XAML can write Width="*", "Auto" or a number.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            text = text.Trim();
            if (text == "*")
            {
                return FieldLength.Star;
            }
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase))
            {
                return FieldLength.Auto;
            }
            return new FieldLength(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
