using System.Collections.Generic;
using System.Linq;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The points of one OBX chart: the reference band week by week, plus the current reading and
    /// the prior readings placed at their weeks.
    /// </summary>
    public class OBXDataCollection
    {
        public List<MyDataPoint> Current { get; private set; }

        public OBXDataCollection()
        {
            Current = new List<MyDataPoint>();
        }

        public OBXDataCollection(int capacity)
        {
            Current = new List<MyDataPoint>(capacity);
        }

        /// <summary>
        /// Puts the reading on the point of that week, or adds a point of its own (with no band)
        /// when the chart has no point at that week. Each chart holds one series (the callers pass 1).
        /// </summary>
        public void AddCurrentDataPointByWeek(double value, double week, int series)
        {
            MyDataPoint dp = Current.FirstOrDefault(p => p.Week == week);
            if (dp != null)
                dp.Current = value;
            else
                Current.Add(new MyDataPoint(value, double.NaN, double.NaN, double.NaN, double.NaN, week));
        }

        /// <summary>
        /// As AddCurrentDataPointByWeek, for a reading of an earlier study.
        /// </summary>
        public void AddPriorDataPointByWeek(double value, double week, int series)
        {
            MyDataPoint dp = Current.FirstOrDefault(p => p.Week == week);
            if (dp != null)
                dp.Prior = value;
            else
                Current.Add(new MyDataPoint(double.NaN, double.NaN, double.NaN, double.NaN, value, week));
        }
    }
}
