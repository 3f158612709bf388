/*
 * Static helpers: one reformats a yyyyMMdd string with a fixed fallback, and two report the .NET
 * Framework version.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZaldeVel.Utils
{
    public static class Common
    {
        public static string ConvertIntstringToDateString(string sDate)
        {
            try
            {
                // Characters 0-3 are the year, 4-5 the month and 6-7 the day; anything after them
                // is ignored. Null, short or non-digit input, or an impossible day, throws and is
                // caught below.
                int year = Convert.ToInt32(sDate.Substring(0, 4));
                int month = Convert.ToInt32(sDate.Substring(4, 2));
                int day = Convert.ToInt32(sDate.Substring(6, 2));
                DateTime convertedDate = new DateTime(year, month, day);
                return convertedDate.ToString("yyyy-MM-dd");
            }
            catch
            {
                return "1900-01-01";
            }
        }

        public static bool IsDotNet45()
        {
            return Environment.Version.Major == 4 && Environment.Version.Revision > 17000;
        }
        public static double CurrentDOTNETVersion()
        {
            if (IsDotNet45())
            {
                return 4.5;
            }
            else
            {
                // Reads the last subkey name under NDP and drops its first character, so a name
                // "v3.5" parses to 3.5. Exceptions propagate to the caller.
                string[] versions = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP").GetSubKeyNames();
                return Convert.ToDouble(versions[versions.Length - 1].Remove(0, 1), CultureInfo.InvariantCulture);
            }
        }
    }
}
