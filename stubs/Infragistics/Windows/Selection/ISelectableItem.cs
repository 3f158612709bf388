// Stand-in for the control library's ISelectableItem: what a grid's selection holds (its records).
namespace Infragistics.Windows.Selection
{
    public interface ISelectableItem
    {
        bool IsSelected { get; set; }
    }
}
