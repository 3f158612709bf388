// Stand-in for the control library's list of a chart's axes.
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Charts
{
    public class AxisCollection : ObservableCollection<Axis>
    {
    }
}
