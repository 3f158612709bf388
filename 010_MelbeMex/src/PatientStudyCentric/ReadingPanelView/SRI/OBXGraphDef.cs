namespace MelbeMex.PatientStudyCentric.ReadingPanelView.SRI
{
    /// <summary>
    /// One OBX chart definition (a row of OBXGraphDefs): the measurement it plots, its axes and its
    /// reference band, one min/avg/max value per chart point.
    /// </summary>
    public class OBXGraphDef
    {
        public string measurementName;
        public int measurementID;
        public bool hasPriors;
        public int startWeeks;
        public double YAxisMax;
        public double YAxisStep;
        public string units;
        public double[] min;
        public double[] avg;
        public double[] max;
        public string graphTitle;
        public int valMultiplier;
        public string XMinLegend;
        public string XMaxLegend;
        public string IsFetal;

        /// <summary>
        /// IsFetal is a flag column like HasPriors: a first character '1' marks a per-fetus chart.
        /// </summary>
        public bool IsFetalGraph
        {
            get { return !string.IsNullOrEmpty(IsFetal) && IsFetal[0] == '1'; }
        }
    }
}
