// Stand-in for the control library's list of a chart's series.
using System.Collections.ObjectModel;

namespace Infragistics.Controls.Charts
{
    public class SeriesCollection : ObservableCollection<ScatterLineSeries>
    {
    }
}
