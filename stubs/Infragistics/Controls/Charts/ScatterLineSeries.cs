// Stand-in for the control library's scatter line series (ScatterLineSeries): the points of ItemsSource (X and Y read by XMemberPath and YMemberPath), joined by a line, on its two axes.
using System.Collections;
using System.Windows;

namespace Infragistics.Controls.Charts
{
    public class ScatterLineSeries : FrameworkElement
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register("XAxis", typeof(NumericXAxis), typeof(ScatterLineSeries), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register("YAxis", typeof(NumericYAxis), typeof(ScatterLineSeries), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ScatterLineSeries), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty XMemberPathProperty = DependencyProperty.Register("XMemberPath", typeof(string), typeof(ScatterLineSeries), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty YMemberPathProperty = DependencyProperty.Register("YMemberPath", typeof(string), typeof(ScatterLineSeries), new PropertyMetadata(null, OnChanged));

        internal XamDataChart Chart;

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

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string XMemberPath
        {
            get { return (string)GetValue(XMemberPathProperty); }
            set { SetValue(XMemberPathProperty, value); }
        }

        public string YMemberPath
        {
            get { return (string)GetValue(YMemberPathProperty); }
            set { SetValue(YMemberPathProperty, value); }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScatterLineSeries series = (ScatterLineSeries)d;
            if (series.Chart != null)
            {
                series.Chart.Redraw();
            }
        }
    }
}
