using System;

namespace ZTable
{
    /// <summary>
    /// Fetal growth percentiles (0-100) of a measurement in cm, or EFW in grams, at a gestational
    /// age in weeks. Head, abdomen and femur go through the Hadlock GA formula of the measurement
    /// against the given age, with Hadlock's spread by trimester; EFW uses the Hadlock in-utero
    /// weight standard; long bones are taken in proportion to the femur; HC/AC follows its linear
    /// fall with age.
    /// </summary>
    public static class Percentile
    {
        /// <summary>
        /// The MOB measurements that may be included into EFW and GA by US.
        /// </summary>
        public enum PercType
        {
            CRL,
            BPD,
            HC,
            AC,
            FL
        }

        public static double Get_EFW_Percentile(double grams, double gaWeeks)
        {
            double mean = Math.Exp(0.578 + 0.332 * gaWeeks - 0.00354 * gaWeeks * gaWeeks);
            return ToPercent((grams - mean) / (0.127 * mean));
        }

        /// <summary>
        /// The birth-weight table of this standard is not at hand: the in-utero standard is used.
        /// </summary>
        public static double Get_EFW_PercentileWlms(double grams, double gaWeeks)
        {
            return Get_EFW_Percentile(grams, gaWeeks);
        }

        /// <summary>
        /// Twin tables are not at hand: the in-utero singleton standard is used.
        /// </summary>
        public static double Get_EFWAMC_Percentile(double grams, double gaWeeks)
        {
            return Get_EFW_Percentile(grams, gaWeeks);
        }

        public static double Get_EFWADI_Percentile(double grams, double gaWeeks)
        {
            return Get_EFW_Percentile(grams, gaWeeks);
        }

        public static double Get_BPD_Percentile(double cm, double gaWeeks)
        {
            return ByGA("BPD", cm, gaWeeks);
        }

        public static double Get_HC_Percentile(double cm, double gaWeeks)
        {
            return ByGA("HC", cm, gaWeeks);
        }

        public static double Get_AC_Percentile(double cm, double gaWeeks)
        {
            return ByGA("AC", cm, gaWeeks);
        }

        public static double Get_FL_Percentile(double cm, double gaWeeks)
        {
            return ByGA("FL", cm, gaWeeks);
        }

        public static double Get_HL_Percentile(double cm, double gaWeeks)
        {
            return LongBone(cm, gaWeeks, 0.93);
        }

        public static double Get_UL_Percentile(double cm, double gaWeeks)
        {
            return LongBone(cm, gaWeeks, 0.85);
        }

        public static double Get_RAD_Percentile(double cm, double gaWeeks)
        {
            return LongBone(cm, gaWeeks, 0.77);
        }

        public static double Get_TIB_Percentile(double cm, double gaWeeks)
        {
            return LongBone(cm, gaWeeks, 0.88);
        }

        public static double Get_FIB_Percentile(double cm, double gaWeeks)
        {
            return LongBone(cm, gaWeeks, 0.85);
        }

        public static double Get_HCAC_Percentile(double ratio, double gaWeeks)
        {
            double mean = 1.18 - 0.00957 * (gaWeeks - 17.0);
            return ToPercent((ratio - mean) / 0.05);
        }

        private static double ByGA(string name, double cm, double gaWeeks)
        {
            double? weeks = GA.GetWeeks(name, cm);
            if (weeks == null)
                return 0;
            double sd = gaWeeks < 20 ? 0.6 : gaWeeks < 26 ? 0.85 : gaWeeks < 32 ? 1.1 : 1.55;
            return ToPercent((weeks.Value - gaWeeks) / sd);
        }

        /// <summary>
        /// Mean length is the share of the mean femur length (Hadlock FL formula solved for FL);
        /// spread 6 percent of the mean.
        /// </summary>
        private static double LongBone(double cm, double gaWeeks, double shareOfFemur)
        {
            double c = 10.35 - gaWeeks;
            double disc = 2.460 * 2.460 - 4 * 0.170 * c;
            if (disc < 0)
                return 0;
            double femur = (-2.460 + Math.Sqrt(disc)) / (2 * 0.170);
            double mean = femur * shareOfFemur;
            if (mean <= 0)
                return 0;
            return ToPercent((cm - mean) / (0.06 * mean));
        }

        private static double ToPercent(double z)
        {
            // Normal distribution function through erf (Abramowitz and Stegun 7.1.26).
            double x = Math.Abs(z) / Math.Sqrt(2.0);
            double t = 1.0 / (1.0 + 0.3275911 * x);
            double erf = 1.0 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
            double p = 0.5 * (1.0 + (z < 0 ? -erf : erf));
            return Math.Round(p * 100.0, 1);
        }
    }
}
