// Stand-in for the control library's scatter line series (ScatterLineSeries): a series of the chart on its two axes (no data is
// handed to it in the repo, so it draws nothing).
using System.Windows;

namespace Infragistics.Controls.Charts
{
    public class ScatterLineSeries : FrameworkElement
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register("XAxis", typeof(NumericXAxis), typeof(ScatterLineSeries));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register("YAxis", typeof(NumericYAxis), typeof(ScatterLineSeries));

        public NumericXAxis XAxis
        {
            get { return (NumericXAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public NumericYAxis YAxis
        {
            get { return (NumericYAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }
    }
}
