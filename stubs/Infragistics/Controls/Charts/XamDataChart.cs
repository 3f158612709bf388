// Stand-in for the control library's data chart (XamDataChart): draws its numeric axes (range, labelled and minor lines, titles)
// and its title on a WPF Canvas, redrawn when the size or an axis changes.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Draws only the axes (grid lines, labels, titles), the plot border and the chart title. The
    /// Series are kept as logical children but never plotted, unlike the library's chart, which
    /// draws each series' data on its axes.
    /// </summary>
    public class XamDataChart : SingleChildControl
    {
        private const double LeftMargin = 60.0;

        private const double BottomMargin = 45.0;

        private const double Gap = 12.0;

        private readonly Grid _root;

        private readonly TextBlock _title;

        private readonly Canvas _canvas;

        private object _titleValue;

        private bool _redrawPending;

        public XamDataChart()
        {
            Axes = new AxisCollection();
            Series = new SeriesCollection();
            Axes.CollectionChanged += Parts_CollectionChanged;
            Series.CollectionChanged += Parts_CollectionChanged;
            _title = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
            _canvas = new Canvas { ClipToBounds = true };
            _canvas.SizeChanged += (s, e) => Redraw();
            _root = new Grid();
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(_canvas, 1);
            _root.Children.Add(_title);
            _root.Children.Add(_canvas);
            SetChild(_root);
        }

        public AxisCollection Axes { get; }

        public SeriesCollection Series { get; }

        public object Title
        {
            get { return _titleValue; }
            set
            {
                _titleValue = value;
                _title.Text = value != null ? value.ToString() : string.Empty;
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return Axes.Cast<object>().Concat(Series).GetEnumerator(); }
        }

        internal void Redraw()
        {
            if (_redrawPending)
            {
                return;
            }
            _redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Draw));
        }

        private void Parts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (FrameworkElement part in e.OldItems)
                {
                    RemoveLogicalChild(part);
                    SetChart(part as Axis, null);
                }
            }
            if (e.NewItems != null)
            {
                foreach (FrameworkElement part in e.NewItems)
                {
                    AddLogicalChild(part);
                    SetChart(part as Axis, this);
                }
            }
            Redraw();
        }

        private static void SetChart(Axis axis, XamDataChart chart)
        {
            if (axis != null)
            {
                axis.Chart = chart;
            }
        }

        private void Draw()
        {
            _redrawPending = false;
            _canvas.Children.Clear();
            double width = _canvas.ActualWidth;
            double height = _canvas.ActualHeight;
            Rect plot = new Rect(LeftMargin, Gap, Math.Max(0.0, width - LeftMargin - Gap), Math.Max(0.0, height - BottomMargin - Gap));
            if (plot.Width < 1.0 || plot.Height < 1.0)
            {
                return;
            }
            foreach (Axis axis in Axes)
            {
                DrawAxis(axis, Range(axis), plot);
            }
            _canvas.Children.Add(new Rectangle { Width = plot.Width, Height = plot.Height, Stroke = Brushes.Black, StrokeThickness = 1.0 });
            Canvas.SetLeft(_canvas.Children[_canvas.Children.Count - 1], plot.Left);
            Canvas.SetTop(_canvas.Children[_canvas.Children.Count - 1], plot.Top);
        }

        /// <summary>The axis' set range, else 0 to 10.</summary>
        private static Tuple<double, double> Range(Axis axis)
        {
            // An axis with no set bounds shows 0 to 10 in this stub, whereas the library fits an
            // unset numeric range to the series data. A maximum not above the minimum is widened
            // to the minimum plus 1, so bounds of 5 and 5 give 5 to 6.
            double min = !double.IsNaN(axis.MinimumValue) ? axis.MinimumValue : 0.0;
            double max = !double.IsNaN(axis.MaximumValue) ? axis.MaximumValue : 10.0;
            if (max <= min)
            {
                max = min + 1.0;
            }
            return Tuple.Create(min, max);
        }

        private void DrawAxis(Axis axis, Tuple<double, double> range, Rect plot)
        {
            bool horizontal = axis is NumericXAxis;
            double span = range.Item2 - range.Item1;
            double interval = !double.IsNaN(axis.Interval) && axis.Interval > 0.0 ? axis.Interval : NiceStep(span / 10.0);
            if (axis.MinorInterval > 0.0 && axis.MinorStrokeThickness > 0.0)
            {
                for (double v = Math.Ceiling(range.Item1 / axis.MinorInterval) * axis.MinorInterval; v <= range.Item2 && span / axis.MinorInterval < 1000.0; v += axis.MinorInterval)
                {
                    AddGridLine(horizontal, Position(horizontal, v, range, plot), plot, Brushes.Gainsboro, axis.MinorStrokeThickness);
                }
            }
            for (double v = Math.Ceiling(range.Item1 / interval) * interval; v <= range.Item2 + interval * 1e-9 && span / interval < 1000.0; v += interval)
            {
                double at = Position(horizontal, v, range, plot);
                AddGridLine(horizontal, at, plot, Brushes.LightGray, 1.0);
                TextBlock label = new TextBlock { Text = Math.Round(v, 6).ToString(CultureInfo.CurrentCulture), FontSize = 10.0 };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(label, horizontal ? at - label.DesiredSize.Width / 2.0 : plot.Left - label.DesiredSize.Width - 4.0);
                Canvas.SetTop(label, horizontal ? plot.Bottom + 4.0 : at - label.DesiredSize.Height / 2.0);
                _canvas.Children.Add(label);
            }
            if (axis.Title != null)
            {
                TextBlock title = new TextBlock { Text = axis.Title.ToString() };
                title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (horizontal)
                {
                    Canvas.SetLeft(title, plot.Left + (plot.Width - title.DesiredSize.Width) / 2.0);
                    Canvas.SetTop(title, plot.Bottom + 22.0);
                }
                else
                {
                    title.LayoutTransform = new RotateTransform(-90.0);
                    Canvas.SetLeft(title, 2.0);
                    Canvas.SetTop(title, plot.Top + (plot.Height - title.DesiredSize.Width) / 2.0);
                }
                _canvas.Children.Add(title);
            }
        }

        private void AddGridLine(bool vertical, double at, Rect plot, Brush brush, double thickness)
        {
            _canvas.Children.Add(vertical
                ? new Line { X1 = at, X2 = at, Y1 = plot.Top, Y2 = plot.Bottom, Stroke = brush, StrokeThickness = thickness }
                : new Line { X1 = plot.Left, X2 = plot.Right, Y1 = at, Y2 = at, Stroke = brush, StrokeThickness = thickness });
        }

        private static double Position(bool horizontal, double value, Tuple<double, double> range, Rect plot)
        {
            double share = (value - range.Item1) / (range.Item2 - range.Item1);
            return horizontal ? plot.Left + share * plot.Width : plot.Bottom - share * plot.Height;
        }

        /// <summary>1, 2 or 5 times a power of ten, at least step.</summary>
        private static double NiceStep(double step)
        {
            double power = Math.Pow(10.0, Math.Floor(Math.Log10(step)));
            double[] factors = { 1.0, 2.0, 5.0, 10.0 };
            return factors.Select(f => f * power).First(s => s >= step);
        }
    }
}
