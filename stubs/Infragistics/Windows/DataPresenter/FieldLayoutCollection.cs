// Stand-in for the control library's collection of a grid's field layouts, looked up by index or Key.
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldLayoutCollection : Collection<FieldLayout>
    {
        private readonly XamDataGrid _owner;

        internal FieldLayoutCollection(XamDataGrid owner)
        {
            _owner = owner;
        }

        public FieldLayout this[string key]
        {
            get
            {
                foreach (FieldLayout layout in this)
                {
                    if (layout.Key != null && layout.Key.ToString() == key)
                    {
                        return layout;
                    }
                }
                return null;
            }
        }

        protected override void InsertItem(int index, FieldLayout item)
        {
            item.Grid = _owner;
            base.InsertItem(index, item);
        }
    }
}
