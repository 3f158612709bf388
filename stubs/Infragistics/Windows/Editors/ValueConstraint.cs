// Stand-in for the control library's ValueConstraint: the type, range and length an editor's text must meet to become its value.
using System;
using System.Globalization;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// This stub checks only the type, Nullable, MaxLength and the two inclusive bounds. The
    /// library's ValueConstraint also has MinLength, exclusive bounds, a RegexPattern and an
    /// Enumeration, and none of these exist or are checked here.
    /// </summary>
    public class ValueConstraint
    {
        public ValueConstraint()
        {
            Nullable = true;
        }

        public ValidateAsType ValidateAsType { get; set; }

        public bool Nullable { get; set; }

        /// <summary>Longest text allowed; 0 for no limit.</summary>
        public int MaxLength { get; set; }

        public object MinInclusive { get; set; }

        public object MaxInclusive { get; set; }

        /// <summary>Parses text as ValidateAsType and checks it against the limits; empty text is null when Nullable.</summary>
        internal bool TryParse(string text, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(text))
            {
                return Nullable;
            }
            if (MaxLength > 0 && text.Length > MaxLength)
            {
                return false;
            }
            long number;
            switch (ValidateAsType)
            {
                case ValidateAsType.Integer:
                    if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out number))
                    {
                        return false;
                    }
                    value = number;
                    break;
                case ValidateAsType.Integer16:
                    short small;
                    if (!short.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out small))
                    {
                        return false;
                    }
                    value = small;
                    break;
                case ValidateAsType.Integer32:
                case ValidateAsType.Int32:
                    int whole;
                    if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out whole))
                    {
                        return false;
                    }
                    value = whole;
                    break;
                default:
                    value = text;
                    return true;
            }
            decimal parsed = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if (MinInclusive != null && parsed < Convert.ToDecimal(MinInclusive, CultureInfo.InvariantCulture))
            {
                return false;
            }
            if (MaxInclusive != null && parsed > Convert.ToDecimal(MaxInclusive, CultureInfo.InvariantCulture))
            {
                return false;
            }
            return true;
        }
    }
}
