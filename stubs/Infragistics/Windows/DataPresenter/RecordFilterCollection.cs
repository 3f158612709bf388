// Stand-in for the control library's record filters of a field layout; a change re-applies them to the grid's rows.
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class RecordFilterCollection : Collection<RecordFilter>
    {
        private readonly FieldLayout _owner;

        internal RecordFilterCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        /// <summary>Whether a record passes every filter of its layout (rows other than data rows always do).</summary>
        internal static bool Passes(Record record)
        {
            DataRecord dataRecord = record as DataRecord;
            if (dataRecord == null)
            {
                return true;
            }
            foreach (RecordFilter filter in dataRecord.FieldLayout.RecordFilters)
            {
                Field field = dataRecord.FieldLayout.Fields[filter.FieldName];
                if (field != null && !filter.Conditions.IsMatch(dataRecord.Cells[field].Value))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void InsertItem(int index, RecordFilter item)
        {
            base.InsertItem(index, item);
            _owner.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _owner.OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _owner.OnChanged();
        }
    }
}
