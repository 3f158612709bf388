using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SRExchange;

namespace ZTable
{
    /// <summary>
    /// Gestational age: text "20w3d" to and from days, and GA from a single fetal measurement
    /// (Hadlock formulas, measurements in cm).
    /// </summary>
    public static class GA
    {
        private static readonly Regex gaText = new Regex(@"^\s*(\d+)\s*w\s*(\d*)\s*d?\s*$", RegexOptions.IgnoreCase);

        public static string GetString(float days, RptEntry e = null)
        {
            int total = (int)Math.Round(days);
            if (total < 0)
                return string.Empty;
            return string.Format("{0}w{1}d", total / 7, total % 7);
        }

        /// <summary>
        /// Days of "20w3d" ("20w", "20wd" and "20w 3d" too), or a plain day count as saved for
        /// AssignedGA. Null for empty or unreadable text.
        /// </summary>
        public static float? GetDays(string ga)
        {
            if (string.IsNullOrWhiteSpace(ga))
                return null;
            Match m = gaText.Match(ga);
            if (m.Success)
            {
                int d = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
                return int.Parse(m.Groups[1].Value) * 7 + d;
            }
            float days;
            if (float.TryParse(ga.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out days)
                || float.TryParse(ga.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out days))
                return days;
            return null;
        }

        /// <summary>
        /// GA in days from one measurement (CRL, BPD, HC, AC, FL in cm). False for other names or
        /// a value outside the formula's range.
        /// </summary>
        public static bool CalcGA_days(string measurementName, double value, out uint? days)
        {
            days = null;
            double? weeks = GetWeeks(measurementName, value);
            if (weeks == null || double.IsNaN(weeks.Value) || weeks.Value <= 0 || weeks.Value > 45)
                return false;
            days = (uint)Math.Round(weeks.Value * 7);
            return true;
        }

        internal static double? GetWeeks(string measurementName, double v)
        {
            if (v <= 0)
                return null;
            switch (measurementName)
            {
                case "CRL":
                    return Math.Exp(1.684969 + 0.315646 * v - 0.049306 * v * v + 0.004057 * v * v * v - 0.000120456 * v * v * v * v);
                case "BPD":
                    return 9.54 + 1.482 * v + 0.1676 * v * v;
                case "HC":
                    return 8.96 + 0.540 * v + 0.0003 * v * v * v;
                case "AC":
                    return 8.14 + 0.753 * v + 0.0036 * v * v;
                case "FL":
                    return 10.35 + 2.460 * v + 0.170 * v * v;
            }
            return null;
        }
    }
}
