// Stand-in for the control library's collection of a field layout's fields, looked up by name.
using System.Collections.ObjectModel;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldCollection : Collection<Field>
    {
        private readonly FieldLayout _owner;

        internal FieldCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        public Field this[string name]
        {
            get
            {
                foreach (Field field in this)
                {
                    if (field.Name == name)
                    {
                        return field;
                    }
                }
                return null;
            }
        }

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            _owner.OnChanged();
        }
    }
}
