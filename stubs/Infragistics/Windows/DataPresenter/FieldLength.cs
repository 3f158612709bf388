// Stand-in for the control library's column width value (FieldLength): a pixel width, "*" (share the rest) or "Auto".
using System.ComponentModel;
using System.Globalization;

namespace Infragistics.Windows.DataPresenter
{
    [TypeConverter(typeof(FieldLengthConverter))]
    public struct FieldLength
    {
        private readonly double _value;

        private readonly int _kind;

        public FieldLength(double pixels)
        {
            _value = pixels;
            _kind = 1;
        }

        private FieldLength(int kind)
        {
            _value = 1.0;
            _kind = kind;
        }

        internal static FieldLength Auto
        {
            get { return new FieldLength(0); }
        }

        internal static FieldLength Star
        {
            get { return new FieldLength(2); }
        }

        internal bool IsAuto
        {
            get { return _kind == 0; }
        }

        internal bool IsAbsolute
        {
            get { return _kind == 1; }
        }

        internal bool IsStar
        {
            get { return _kind == 2; }
        }

        internal double Value
        {
            get { return _value; }
        }

        public override string ToString()
        {
            return IsAbsolute ? _value.ToString(CultureInfo.InvariantCulture) : (IsStar ? "*" : "Auto");
        }
    }
}
