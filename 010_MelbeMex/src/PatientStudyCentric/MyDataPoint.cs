namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One week of an OBX chart: the reference band (lower, upper, average) and the current or
    /// prior reading at that week; a value that is not plotted is NaN.
    /// </summary>
    public class MyDataPoint
    {
        public double Current { get; set; }
        public double Lower { get; set; }
        public double Upper { get; set; }
        public double Average { get; set; }
        public double Prior { get; set; }
        public double Week { get; set; }

        public MyDataPoint(double current, double lower, double upper, double average, double prior, double week)
        {
            Current = current;
            Lower = lower;
            Upper = upper;
            Average = average;
            Prior = prior;
            Week = week;
        }
    }
}
