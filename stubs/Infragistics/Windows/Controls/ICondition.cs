// Stand-in for the control library's record filter condition (ICondition): the element type of a record filter's conditions.
namespace Infragistics.Windows.Controls
{
    public interface ICondition
    {
    }
}
