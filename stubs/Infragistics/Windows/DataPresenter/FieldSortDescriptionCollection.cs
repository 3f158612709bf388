// Stand-in for the control library's sorted-fields list of a field layout; any change re-sorts the grid's records of that layout.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Infragistics.Windows.DataPresenter
{
    public class FieldSortDescriptionCollection : ObservableCollection<FieldSortDescription>
    {
        private readonly FieldLayout _owner;

        internal FieldSortDescriptionCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (_owner.Grid != null)
            {
                _owner.Grid.OnSortChanged(_owner);
            }
        }
    }
}
