// Stand-in for the control library's position of the grid's group-by area; this stand-in shows none, the code only sets None.
namespace Infragistics.Windows.DataPresenter
{
    public enum GroupByAreaLocation
    {
        None
    }
}
