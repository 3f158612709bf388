// Stand-in for the control library's cells of a data row, one per field of its layout, by index, name or field.
using System.Collections.Generic;

namespace Infragistics.Windows.DataPresenter
{
    public class CellCollection
    {
        private readonly DataRecord _record;

        private readonly Dictionary<Field, Cell> _cells = new Dictionary<Field, Cell>();

        internal CellCollection(DataRecord record)
        {
            _record = record;
        }

        public Cell this[int index]
        {
            get { return this[_record.FieldLayout.Fields[index]]; }
        }

        public Cell this[string name]
        {
            get
            {
                Field field = _record.FieldLayout.Fields[name];
                if (field == null)
                {
                    throw new KeyNotFoundException("No field named '" + name + "' in the record's field layout.");
                }
                return this[field];
            }
        }

        internal Cell this[Field field]
        {
            get
            {
                Cell cell;
                if (!_cells.TryGetValue(field, out cell))
                {
                    cell = new Cell(_record, field);
                    _cells.Add(field, cell);
                }
                return cell;
            }
        }
    }
}
