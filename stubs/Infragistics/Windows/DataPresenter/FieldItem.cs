// Stand-in for the control library's common base of grid fields (FieldItem): the field's name.
namespace Infragistics.Windows.DataPresenter
{
    public abstract class FieldItem
    {
        public abstract string Name { get; set; }
    }
}
