// Stand-in for the control library's horizontal numeric chart axis (NumericXAxis).
namespace Infragistics.Controls.Charts
{
    public class NumericXAxis : Axis
    {
    }
}
