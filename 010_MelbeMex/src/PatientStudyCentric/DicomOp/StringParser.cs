using System;

namespace MelbeMex.PatientStudyCentric.DicomOp
{
    /// <summary>
    /// DICOM text values of studies and patients.
    /// </summary>
    public static class StringParser
    {
        /// <summary>
        /// The date a study record holds when the date is not known.
        /// </summary>
        public static readonly DateTime blankDateTime = DateTime.MinValue;

        /// <summary>
        /// Whole years and the months left over from dob to the study date, counted in the given
        /// calendar; a month is whole only once the day of the month is reached.
        /// </summary>
        public static void GetPatientYearMonthDay(System.Globalization.Calendar calendar, DateTime dob, DateTime studyDate, out int years, out int months)
        {
            int totalMonths = (calendar.GetYear(studyDate) - calendar.GetYear(dob)) * 12 + calendar.GetMonth(studyDate) - calendar.GetMonth(dob);
            if (calendar.GetDayOfMonth(studyDate) < calendar.GetDayOfMonth(dob))
                totalMonths--;
            years = totalMonths / 12;
            months = totalMonths % 12;
        }

        /// <summary>
        /// The patient's age at the study as a DICOM age string: years ("045Y"), or months
        /// ("005M") under one year, or days ("012D") under one month.
        /// </summary>
        public static string GetPatientAge(DateTime dob, DateTime studyDate)
        {
            int months = (studyDate.Year - dob.Year) * 12 + studyDate.Month - dob.Month;
            if (studyDate.Day < dob.Day)
                months--;
            if (months >= 12)
                return (months / 12).ToString("000") + "Y";
            if (months >= 1)
                return months.ToString("000") + "M";
            return ((int)(studyDate.Date - dob.Date).TotalDays).ToString("000") + "D";
        }
    }
}
