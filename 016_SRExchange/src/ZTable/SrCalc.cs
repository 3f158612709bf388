using System;
using System.Globalization;
using SRExchange;

namespace ZTable
{
    /// <summary>
    /// Patient biometrics: BSA (m2) and BMI from height and weight, in metric (cm, kg) or
    /// imperial (inch, lb) units.
    /// </summary>
    public static class SrCalc
    {
        public const double KG_TO_LB_FACTOR = 2.20462262;
        public const double INCH_TO_CM_FACTOR = 2.54;

        public static double CalcBSA(SrExchange srExch)
        {
            return CalcBSAWithUnits(srExch.patientHeight, srExch.patientWeight, srExch.isUnitInImperial, srExch.GetBSAType());
        }

        /// <summary>
        /// BSA in m2 rounded to two places; 0 when height or weight is not positive.
        /// </summary>
        public static double CalcBSAWithUnits(double height, double weight, bool isImperial, BSAType bsaType)
        {
            if (height <= 0 || weight <= 0)
                return 0;
            if (isImperial)
            {
                height *= INCH_TO_CM_FACTOR;
                weight /= KG_TO_LB_FACTOR;
            }
            double bsa;
            switch (bsaType)
            {
                case BSAType.Haycock:
                    bsa = 0.024265 * Math.Pow(weight, 0.5378) * Math.Pow(height, 0.3964);
                    break;
                case BSAType.DuBois:
                    bsa = 0.007184 * Math.Pow(weight, 0.425) * Math.Pow(height, 0.725);
                    break;
                default:
                    bsa = Math.Sqrt(height * weight / 3600.0);
                    break;
            }
            return Math.Round(bsa, 2);
        }

        /// <summary>
        /// BMI in kg/m2 rounded to one place; 0 when height or weight is not positive.
        /// </summary>
        public static double GetBMI(double height, double weight, bool isImperial)
        {
            if (height <= 0 || weight <= 0)
                return 0;
            if (isImperial)
            {
                height *= INCH_TO_CM_FACTOR;
                weight /= KG_TO_LB_FACTOR;
            }
            double m = height / 100.0;
            return Math.Round(weight / (m * m), 1);
        }

        /// <summary>
        /// Typed numbers may use either '.' or ',' as decimal mark: a single one is turned into the
        /// current culture's separator, so "3,5" and "3.5" parse alike.
        /// </summary>
        public static string AdjustDecimalSeparator(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string other = sep == "." ? "," : ".";
            if (value.IndexOf(other, StringComparison.Ordinal) >= 0 && value.IndexOf(sep, StringComparison.Ordinal) < 0
                && value.IndexOf(other, StringComparison.Ordinal) == value.LastIndexOf(other, StringComparison.Ordinal))
                return value.Replace(other, sep);
            return value;
        }
    }
}
