// Stand-in for the control library's grid cell (Cell): the value of one field of one data row, read from and written to the data item.
using System;
using System.ComponentModel;

namespace Infragistics.Windows.DataPresenter
{
    public class Cell
    {
        private readonly DataRecord _record;

        private readonly Field _field;

        private object _unboundValue;

        internal Cell(DataRecord record, Field field)
        {
            _record = record;
            _field = field;
        }

        public DataRecord Record
        {
            get { return _record; }
        }

        public Field Field
        {
            get { return _field; }
        }

        /// <summary>Reads the data item's property (an unbound field keeps its own value); writing converts to the property's type.</summary>
        public object Value
        {
            get
            {
                PropertyDescriptor descriptor = _field.GetDescriptor(_record.DataItem);
                return descriptor != null ? descriptor.GetValue(_record.DataItem) : _unboundValue;
            }
            set
            {
                PropertyDescriptor descriptor = _field.GetDescriptor(_record.DataItem);
                if (descriptor == null)
                {
                    _unboundValue = value;
                }
                else
                {
                    descriptor.SetValue(_record.DataItem, ConvertTo(value, descriptor.PropertyType));
                }
                _record.RefreshCellValue(_field);
            }
        }

        internal Type ValueType
        {
            get
            {
                PropertyDescriptor descriptor = _field.GetDescriptor(_record.DataItem);
                return descriptor != null ? descriptor.PropertyType : typeof(object);
            }
        }

        internal bool IsReadOnly
        {
            get
            {
                PropertyDescriptor descriptor = _field.GetDescriptor(_record.DataItem);
                return (descriptor != null && descriptor.IsReadOnly) || !_field.AllowEditResolved;
            }
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (value == DBNull.Value || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            string text = value as string;
            if (text != null && text.Length == 0 && target != type)
            {
                return null;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
