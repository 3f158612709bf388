// Stand-in for the control library's chart axis base (Axis): the value range, major and minor steps, and title of one chart axis.
using System.Windows;

namespace Infragistics.Controls.Charts
{
    public abstract class Axis : FrameworkElement
    {
        private double _minimumValue = double.NaN;

        private double _maximumValue = double.NaN;

        private double _interval = double.NaN;

        private double _minorInterval;

        private double _minorStrokeThickness = 0.5;

        private object _title;

        internal XamDataChart Chart;

        /// <summary>Lowest value shown; NaN: 0.</summary>
        public double MinimumValue
        {
            get { return _minimumValue; }
            set { _minimumValue = value; Changed(); }
        }

        /// <summary>Highest value shown; NaN: 10.</summary>
        public double MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; Changed(); }
        }

        /// <summary>Step between labelled lines; NaN: about ten steps over the range.</summary>
        public double Interval
        {
            get { return _interval; }
            set { _interval = value; Changed(); }
        }

        /// <summary>Step between unlabelled lines; 0: none.</summary>
        public double MinorInterval
        {
            get { return _minorInterval; }
            set { _minorInterval = value; Changed(); }
        }

        public double MinorStrokeThickness
        {
            get { return _minorStrokeThickness; }
            set { _minorStrokeThickness = value; Changed(); }
        }

        public object Title
        {
            get { return _title; }
            set { _title = value; Changed(); }
        }

        private void Changed()
        {
            if (Chart != null)
            {
                Chart.Redraw();
            }
        }
    }
}
