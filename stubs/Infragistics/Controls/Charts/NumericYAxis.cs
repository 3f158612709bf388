// Stand-in for the control library's vertical numeric chart axis (NumericYAxis).
namespace Infragistics.Controls.Charts
{
    public class NumericYAxis : Axis
    {
    }
}
