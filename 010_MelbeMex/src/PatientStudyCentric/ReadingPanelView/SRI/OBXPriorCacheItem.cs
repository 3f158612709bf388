using System;
using System.Collections.Generic;

namespace MelbeMex.PatientStudyCentric.ReadingPanelView.SRI
{
    /// <summary>
    /// The prior (value, week) readings of one measurement column ("BPD_A") of one fetus.
    /// </summary>
    public class OBXPriorCacheItem
    {
        public List<Tuple<double, double>> priors;
        public string fetus;
        public string measurementNm;
    }
}
