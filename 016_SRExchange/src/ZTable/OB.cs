/*
 * OB holds one obstetric report as public fields: study and patient data, the same biometry set
 * repeated for up to three fetuses (suffixes _A, _B, _C), dating values and findings text. Its
 * static helpers do the dating arithmetic. SubtractDay counts whole calendar days between two
 * dates. CalcLMPCD, CalcEDC, CalEDD and CalcEDDByGA convert between start dates, EDDs and GA
 * strings through GA.GetString and GA.GetDays. SetGaMethod combines these with FindEntryFromFetus
 * to choose an assigned GA, EDD and method name, and writes all three back onto an SrExchange.
 */
using System;
using System.Linq;
using System.Text;

namespace ZTable
{
    public class OB
    {

        /// <summary>
        /// Reference fields start as empty strings rather than null. Number and date fields use -1,
        /// DateTime.MinValue or null to mean the value was not recorded.
        /// </summary>
        public string Owner = string.Empty;
        public string MRN = string.Empty;
        /// <summary>
        /// -1 is the unset marker; other codes are not defined in this class.
        /// </summary>
        public int Sex = -1;
        public string AccessionNumber = string.Empty;
        /// <summary>
        /// DateTime.MinValue is the unset marker here. The static helpers take the study date as a
        /// parameter instead of reading this field.
        /// </summary>
        public DateTime StudyDate = DateTime.MinValue;
        public string StudyInstanceUID = string.Empty;
        public string StudyQuality = string.Empty;
        public DateTime? ModifiedDate = null;
        public DateTime? CreatedDate = null;
        public DateTime? BirthDate = null;
        public float? HeightCm = null;
        public float? WeightKg = null;
        public string ReferringPhys = string.Empty;
        public string OrderingPhys = string.Empty;
        public string Tech = string.Empty;
        public string ReadingPhys = string.Empty;
        public string ReadingPhys_NPI = string.Empty;
        public string ProcedureCode = string.Empty;
        public string ProcedureDesc = string.Empty;
        public string INDI_Indications = string.Empty;
        public DateTime? LMP = null;
        public DateTime? CD = null;
        /// <summary>
        /// -1 means unset. The A, B and C field groups below give room for at most three fetuses.
        /// </summary>
        public int Plurality = -1;
        /// <summary>
        /// Each float? in a fetus group is null when that measurement is absent. The _GA_ and
        /// _Percent_ fields sit beside the raw value they belong to.
        /// </summary>
        public float? HR_A = null;
        public float? CRL_A = null;
        public float? CRL_GA_A = null;
        public float? CRL_Percent_A = null;
        public float? BPD_A = null;
        public float? BPD_GA_A = null;
        public float? BPD_Percent_A = null;
        public float? HC_A = null;
        public float? HC_GA_A = null;
        public float? HC_Percent_A = null;
        public float? AC_A = null;
        public float? AC_GA_A = null;
        public float? AC_Percent_A = null;
        public float? FL_A = null;
        public float? FL_GA_A = null;
        public float? FL_Percent_A = null;
        public float? HL_A = null;
        public float? HL_GA_A = null;
        public float? HL_Percent_A = null;
        public float? TL_A = null;
        public float? TL_GA_A = null;
        public float? TL_Percent_A = null;
        public float? OFD_A = null;
        public float? FL_BPD_Ratio_A = null;
        public float? FL_AC_Ratio_A = null;
        public float? HC_AC_Ratio_A = null;
        public float? Cephalic_Index_A = null;
        public float? EFW_A = null;
        public float? EFW_Percent_A = null;
        public float? GAbyUS_A = null;
        public DateTime? EDDbyUS_A = null;
        public float? GAbyLMP = null;
        public float? GAbyCD = null;
        /// <summary>
        /// AssignedGA, AssignedMethod and AssignedEDD mirror the three values that SetGaMethod
        /// writes onto an SrExchange.
        /// </summary>
        public float? AssignedGA = null;
        public string AssignedMethod = string.Empty;
        public DateTime? AssignedEDD = null;
        public float? HR_B = null;
        public float? CRL_B = null;
        public float? CRL_GA_B = null;
        public float? CRL_Percent_B = null;
        public float? BPD_B = null;
        public float? BPD_GA_B = null;
        public float? BPD_Percent_B = null;
        public float? HC_B = null;
        public float? HC_GA_B = null;
        public float? HC_Percent_B = null;
        public float? AC_B = null;
        public float? AC_GA_B = null;
        public float? AC_Percent_B = null;
        public float? FL_B = null;
        public float? FL_GA_B = null;
        public float? FL_Percent_B = null;
        public float? HL_B = null;
        public float? HL_GA_B = null;
        public float? HL_Percent_B = null;
        public float? TL_B = null;
        public float? TL_GA_B = null;
        public float? TL_Percent_B = null;
        public float? OFD_B = null;
        public float? FL_BPD_Ratio_B = null;
        public float? FL_AC_Ratio_B = null;
        public float? HC_AC_Ratio_B = null;
        public float? Cephalic_Index_B = null;
        public float? EFW_B = null;
        public float? EFW_Percent_B = null;
        public float? GAbyUS_B = null;
        public DateTime? EDDbyUS_B = null;
        public float? HR_C = null;
        public float? CRL_C = null;
        public float? CRL_GA_C = null;
        public float? CRL_Percent_C = null;
        public float? BPD_C = null;
        public float? BPD_GA_C = null;
        public float? BPD_Percent_C = null;
        public float? HC_C = null;
        public float? HC_GA_C = null;
        public float? HC_Percent_C = null;
        public float? AC_C = null;
        public float? AC_GA_C = null;
        public float? AC_Percent_C = null;
        public float? FL_C = null;
        public float? FL_GA_C = null;
        public float? FL_Percent_C = null;
        public float? HL_C = null;
        public float? HL_GA_C = null;
        public float? HL_Percent_C = null;
        public float? TL_C = null;
        public float? TL_GA_C = null;
        public float? TL_Percent_C = null;
        public float? OFD_C = null;
        public float? FL_BPD_Ratio_C = null;
        public float? FL_AC_Ratio_C = null;
        public float? HC_AC_Ratio_C = null;
        public float? Cephalic_Index_C = null;
        public float? EFW_C = null;
        public float? EFW_Percent_C = null;
        public float? GAbyUS_C = null;
        public DateTime? EDDbyUS_C = null;
        public string ChosenFetus = string.Empty;
        public string FNDG_Dating = string.Empty;
        public string FNDG_FetusA = string.Empty;
        public string FNDG_FetusB = string.Empty;
        public string FNDG_FetusC = string.Empty;
        public string CONCL_Conclusions = string.Empty;
        public string COMM_Comments = string.Empty;
        public string eSignedBy = string.Empty;
        public string Modality = string.Empty;
        public float? GAbyModality = null;
        public DateTime? EDDbyModality = null;
        public DateTime? EDDbyLMP = null;
        public string PregnancyId = string.Empty;
        /// <summary>
        /// Both start null and are reset to null by the constructor.
        /// </summary>
        public OB2 ob2 = null;
        public OBDataDriven obd = null;

        /// <summary>
        /// SetGaMethod writes these same texts into GAMethod as literals. GA_BY_US and EDD_BY_US
        /// are the rptText labels that FindEntryFromFetus matches case-insensitively.
        /// </summary>
        public class GAMethodStrings
        {

            public const string LMP = "LMP";
            public const string CD = "CD";
            public const string ETD = "ETD";
            public const string byModality = "Modality";
            public const string byUS = "US";
            public const string byUS_A_Bracketed = "US [A]";
            public const string byUS_B_Bracketed = "US [B]";
            public const string byUS_C_Bracketed = "US [C]";
            public const string GA_BY_US = "GA BY US";
            public const string EDD_BY_US = "EDD BY US";

            /// <summary>
            /// The numeric values are used as day counts: CalcETD subtracts 3 or 5 from its 266-day
            /// base.
            /// </summary>
            public enum ETDType
            {
                unknown = 0,
                Day3 = 3,
                Day5 = 5
            }
        }

        public OB()
        {
            ob2 = null;
            obd = null;
        }

        /// <summary>
        /// Returns null for a null date. Otherwise it adds 266 days minus the ETDType offset. Day3
        /// gives 263 days. Day5, and also unknown, give 261 days, because the else branch subtracts
        /// 5 for every type that is not Day3.
        /// </summary>
        public static DateTime? CalcETD(DateTime? dt, GAMethodStrings.ETDType ETDType = GAMethodStrings.ETDType.unknown)
        {
            if (!dt.HasValue)
                return null;
            else
            {
                int i = 266;
                if (ETDType == GAMethodStrings.ETDType.Day3)
                    i = i - (int)GAMethodStrings.ETDType.Day3;
                else
                    i = i - (int)GAMethodStrings.ETDType.Day5;
                    return dt.Value.AddDays(i);
            }
        }

        /// <summary>
        /// Rebuilds both dates at midnight before subtracting, so the time of day cannot truncate
        /// the count. For example, 23:00 on one day minus 01:00 on the previous day gives 1,
        /// whereas a raw subtraction of 22 hours would cast to 0. The result is negative when
        /// fromDate is the earlier date.
        /// </summary>
        public static int SubtractDay(DateTime fromDate, DateTime toDate)
        {
            DateTime d1 = new DateTime(fromDate.Year, fromDate.Month,fromDate.Day);
            DateTime d2 = new DateTime(toDate.Year, toDate.Month, toDate.Day);
            TimeSpan ts = d1.Subtract(d2);
            return (int)ts.TotalDays;
        }
        /// <summary>
        /// Gives the GA string for the days from dt up to the study date. Returns an empty string
        /// when dt is null, which callers treat as "no GA".
        /// </summary>
        public static string CalcLMPCD(DateTime StudyDateTime, DateTime? dt)
        {
            if (!dt.HasValue)
                return string.Empty;
            return GA.GetString(SubtractDay(StudyDateTime, dt.Value));
        }

        /// <summary>
        /// Treats dt as an EDD and steps back 280 days to an equivalent start date before computing
        /// the GA. For example, an EDD 100 days after the study gives a start 180 days before it,
        /// so the result is the GA string for 180 days.
        /// </summary>
        public static string CalcEDC(DateTime StudyDateTime, DateTime? dt)
        {
            if (!dt.HasValue)
                return string.Empty;
            DateTime? dtLmp = dt.Value.AddDays(-280.0);
            return CalcLMPCD(StudyDateTime, dtLmp);
        }

        /// <summary>
        /// The inverse of the 280-day step in CalcEDC: start date plus 280 days. Null stays null.
        /// </summary>
        public static DateTime? CalEDD(DateTime? dt)
        {
            if (!dt.HasValue)
                return null;
            else
                return dt.Value.AddDays(280.0);
        }
        /// <summary>
        /// DateTime.MinValue is the failure result, for an empty GA string or one that GA.GetDays
        /// cannot read. Callers compare against it.
        /// </summary>
        public static DateTime CalcEDDByGA(DateTime StudyDateTime, string GA)
        {
            if (string.IsNullOrEmpty(GA))
                return DateTime.MinValue;
            float? days = ZTable.GA.GetDays(GA);
            if (!days.HasValue)
                return DateTime.MinValue;
            // A GA above 720 days is handled as if it were zero, giving study date + 280.
            if (days > 720f)
                return StudyDateTime.AddDays(280.0);
            // Moves back GA days to the start date, then forward 280 days. For example, a GA of
            // 140 days gives study date + 140 days.
            DateTime dt = StudyDateTime.AddDays(-days.Value);
            return dt.AddDays(280.0);
        }

        /// <summary>
        /// True when the study falls fewer than 91 (13 × 7) whole days after LMP. A null LMP
        /// returns false. An LMP later than the study date gives a negative count, which also
        /// returns true.
        /// </summary>
        public static bool IsFirstTrimester(DateTime StudyDateTime, DateTime? LMP)
        {
            if (!LMP.HasValue || LMP.Value < DateTime.MinValue)
                return false;
            return (SubtractDay(StudyDateTime, LMP.Value) < (13 * 7));
        }

        /// <summary>
        /// Falls back to SrExchange.current when no exchange is passed. Returns null when there is
        /// no exchange, no mainOB or no group list. Both lookups use SingleOrDefault, so two groups
        /// with the same menuString, or two entries with the same rptText, throw
        /// InvalidOperationException instead of returning one of them.
        /// </summary>
        public static SRExchange.RptEntry FindEntryFromFetus(string fetus, string fldname, SRExchange.SrExchange srExch = null)
        {
            SRExchange.RptEntry re = null;
            if (srExch == null)
                srExch = SRExchange.SrExchange.current;
            if (srExch?.mainOB?.rptGroups == null)
                return re;
            SRExchange.RptGroup g = srExch.mainOB.rptGroups.SingleOrDefault(grp => grp.menuString.Equals(fetus,StringComparison.CurrentCultureIgnoreCase));
            if (g != null)
            {
                var 
                items = g.GetMyRptEntries();
                if (items != null && items.Count() > 0)
                {
                    re = items.SingleOrDefault(x => x.rptText.Equals(fldname, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            return re;
        }

        /// <summary>
        /// Only two field names return a value: the entry's inputValue for "EDD BY US" and its GA
        /// for "GA BY US". Any other name returns an empty string, even when an entry is found.
        /// </summary>
        public static string FindValFromFetus(string fetus, string fldname, SRExchange.SrExchange srExch = null)
        {
            SRExchange.RptEntry re = OB.FindEntryFromFetus(fetus, fldname, srExch);
            if (re != null)
            {
                if (fldname.Equals("EDD BY US", StringComparison.CurrentCultureIgnoreCase))
                    return re.inputValue;
                if (fldname.Equals("GA BY US", StringComparison.CurrentCultureIgnoreCase))
                    return re.GA;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false only when no exchange is available or it is not in OB fetal mode.
        /// Otherwise it always overwrites AssignedEDD, assignedGA and GAMethod and returns true.
        /// With an empty gaMethod, GAMethod becomes empty and GA and EDD come only from the
        /// fallback below.
        /// </summary>
        public static bool SetGaMethod(string gaMethod, SRExchange.SrExchange srExch = null)
        {
            if (srExch == null)
                srExch = SRExchange.SrExchange.current;
            if (srExch == null || !srExch.IsOBFetalMode())
                return false;
            string method = string.Empty;
            float? ga = null;
            DateTime? edd = null;
            // The branches test substrings in order, and the order decides the outcome. "EDD BY
            // US" contains "EDD", so it selects Modality, not US. "US [A]" also contains "US", so
            // the bracketed cases must be tested before the plain US case.
            if (!string.IsNullOrEmpty(gaMethod))
            {
                // Uses the exchange's stored LMP-based EDD and GA. If no EDD is stored, it derives
                // one as LMP + 280 days.
                if (gaMethod.Contains("LMP")) //LMP
                {
                    method = "LMP";
                    edd = srExch.EDDbyLMP;
                    ga = srExch.GAbyLMP;
                    if (!edd.HasValue && srExch.LMP.HasValue)
                        edd = OB.CalEDD(srExch.LMP);
                }
                else if (gaMethod.Contains("CD")) //CD
                {
                    // CD and ETD only set the method name. Their GA and EDD are then filled by the
                    // fallback below, which works from srExch.LMP.
                    method = "CD";
                }
                else if (gaMethod.Contains("ETD"))
                {
                    method = "ETD";
                }
                else if (gaMethod.Contains("EDD") || gaMethod.Contains("Modality"))
                {
                    // When only the modality EDD is known, GA is derived from it through CalcEDC
                    // and read back as days.
                    method = "Modality";
                    edd = srExch.EDDbyModality;
                    ga = srExch.GAbyModality;
                    if (!ga.HasValue && edd.HasValue)
                    {
                        string str = OB.CalcEDC(srExch.studyDate, edd);
                        if (!string.IsNullOrEmpty(str))
                            ga = GA.GetDays(str);
                    }
                }
                else if (gaMethod.Contains("US [A]"))
                {
                    // ga and edd are still null on entry, so both lookups always run. The EDD text
                    // is parsed with DateTime.TryParse, and a failed parse leaves edd null. GA is
                    // taken from the entry's GAdays.
                    method = "US [A]";
                    if (!edd.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus a", OB.GAMethodStrings.EDD_BY_US, srExch);
                        if (re != null && !string.IsNullOrEmpty(re.inputValue))
                        {
                            DateTime dt = DateTime.MinValue;
                            if (DateTime.TryParse(re.inputValue, out dt))
                                edd = dt;
                        }
                    }
                    if (!ga.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus a", OB.GAMethodStrings.GA_BY_US, srExch);
                        if (re != null)
                        {
                            ga = re.GAdays;
                        }
                    }
                }
                else if (gaMethod.Contains("US [B]"))
                {
                    method = "US [B]";
                    if (!edd.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus b", OB.GAMethodStrings.EDD_BY_US, srExch);
                        if (re != null && !string.IsNullOrEmpty(re.inputValue))
                        {
                            DateTime dt = DateTime.MinValue;
                            if (DateTime.TryParse(re.inputValue, out dt))
                                edd = dt;
                        }
                    }
                    if (!ga.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus b", OB.GAMethodStrings.GA_BY_US, srExch);
                        if (re != null)
                        {
                            ga = re.GAdays;
                        }
                    }
                }
                else if (gaMethod.Contains("US [C]"))
                {
                    method = "US [C]";
                    if (!edd.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus c", OB.GAMethodStrings.EDD_BY_US, srExch);
                        if (re != null && !string.IsNullOrEmpty(re.inputValue))
                        {
                            DateTime dt = DateTime.MinValue;
                            if (DateTime.TryParse(re.inputValue, out dt))
                                edd = dt;
                        }
                    }
                    if (!ga.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus c", OB.GAMethodStrings.GA_BY_US, srExch);
                        if (re != null)
                        {
                            ga = re.GAdays;
                        }
                    }
                }
                else if (gaMethod.Contains("US")) // naked US
                {
                    // A plain "US" looks in the group whose menuString is "fetus", not in a
                    // lettered fetus group.
                    method = "US";
                    if (!edd.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus", OB.GAMethodStrings.EDD_BY_US, srExch);
                        if (re != null && !string.IsNullOrEmpty(re.inputValue))
                        {
                            DateTime dt = DateTime.MinValue;
                            if (DateTime.TryParse(re.inputValue, out dt))
                                edd = dt;
                        }
                    }
                    if (!ga.HasValue)
                    {
                        var re = OB.FindEntryFromFetus("fetus", OB.GAMethodStrings.GA_BY_US, srExch);
                        if (re != null)
                        {
                            ga = re.GAdays;
                        }
                    }
                }
            }
            // If no branch produced a GA, it falls back to the exchange LMP, or else to EDD − 280
            // days. If neither exists, CalcLMPCD returns an empty string and ga stays null.
            if (!ga.HasValue)
            {
                var dt = srExch.LMP;
                if (!dt.HasValue && edd.HasValue)
                    dt = edd.Value.AddDays(-280.0);
                string str = OB.CalcLMPCD(srExch.studyDate, dt);
                if (!string.IsNullOrEmpty(str))
                    ga = GA.GetDays(str);
            }
            // Derives the EDD from GA by turning the days into a GA string and back through
            // CalcEDDByGA. A DateTime.MinValue result means that step failed, so edd is left null.
            if (!edd.HasValue && ga.HasValue)
            {
                var dt = OB.CalcEDDByGA(srExch.studyDate, GA.GetString(ga.Value));
                if (dt != DateTime.MinValue)
                    edd = dt;
            }
            // All three values are written even when null, replacing any earlier assignment.
            srExch.AssignedEDD = edd;
            srExch.assignedGA = ga;
            srExch.GAMethod = method;
            return true;
        }


    }


}
