// Stand-in for the control library's record filter condition (ICondition): tells whether a cell value passes.
namespace Infragistics.Windows.Controls
{
    public interface ICondition
    {
        bool IsMatch(object value);
    }
}
