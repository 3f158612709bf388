/*
 * Builds the HTML pieces of the report preview page: the title banner, the patient and study
 * table, the billing ICD list, the signature block and the CC fields. Values come from the shared
 * srexchange and hc objects, and any free text is passed through WebUtility.HtmlEncode before it
 * goes into markup. getRptStudyV2 is the entry point for the study table and hands off to
 * getRptStudyV3 when the Header3 setting is on. Both collect label/value lists and then lay them
 * out two entries per table row. getSignby relies on getSignedTimeStamp to turn stored signing
 * stamps into local display text. loadSection refreshes every report section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;


using SRExchange;
using SyroTec.Common;
using MelbeMex.AppClass;
using MelbeMex.OrderCentric;

using System.Collections.ObjectModel;
using System.Windows.Interop;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for previewpage.xaml
    /// </summary>
    public partial class previewpage : Page, System.IDisposable, ILockableInterface
    {
        #region Property

        /// <summary>
        /// Emits the institution and up to three header lines as H2 and the title as H1, in that
        /// order, and skips any that are empty. A status banner follows the title, so the banner
        /// always sits below it.
        /// </summary>
        private string getRptHeader()
        {
            StringBuilder sb = new StringBuilder();

            if ((!string.IsNullOrEmpty(srexchange.institution)))
            {
                sb.Append("<H2>" + encodeText(srexchange.institution) + "</H2>");
            }

            if ((!string.IsNullOrEmpty(srexchange.headerLine1)))
            {
                sb.Append("<H2>" + encodeText(srexchange.headerLine1) + "</H2>");
            }

            if ((!string.IsNullOrEmpty(srexchange.headerLine2)))
            {
                sb.Append("<H2>" + encodeText(srexchange.headerLine2) + "</H2>");
            }

            if ((!string.IsNullOrEmpty(srexchange.headerLine3)))
            {
                sb.Append("<H2>" + encodeText(srexchange.headerLine3) + "</H2>");
            }

            if (!string.IsNullOrEmpty(srexchange.title))
            {
                sb.Append("<H1>" + encodeText(srexchange.title) + "</H1>");
            }
            
           
            // ADDENDUM is shown for second-signed and amended-table reports, and for third-signed
            // reports unless bExplicitSRIAddendumn is set. Preliminary is shown only for
            // first-signed reports with _HeaderLabelPrelim on, and only when the ADDENDUM case did
            // not match.
            if (_iReportEnum == SyroTec.Settings.settings.ReportEnum.SecondSignedRpt 
                || _iReportEnum == SyroTec.Settings.settings.ReportEnum.AmendDispTable
                || (_iReportEnum == SyroTec.Settings.settings.ReportEnum.ThirdSignedRpt 
                    && !PCLayoutINI.Report.Instance.bExplicitSRIAddendumn))
            {
                sb.Append("<H2>***ADDENDUM***</H2>");
            }
            else if(_HeaderLabelPrelim && _iReportEnum == SyroTec.Settings.settings.ReportEnum.FirstSignedRpt)
            {
                sb.Append("<H2>***Preliminary***</H2>");
            }
       
            return sb.ToString();
        }

        /// <summary>
        /// Produces a pediatric weeks/days string for studies less than a year after birth, and
        /// otherwise a "Ny Mm" string. The difference is measured from BirthDate to StudyDateTime.
        /// </summary>
        private string getAge()
        {
            try
            {
                
                int nAgeMonths = 0;
                System.Globalization.Calendar calendar = CultureInfo.CurrentCulture.Calendar;

                // Any exception in the under-one-year branch is swallowed, so control falls
                // through to the years/months calculation below rather than giving up.
                try
                {
                    // A birth date equal to the parser's blank value means the birth date is
                    // unknown, so no age is shown at all.
                    if (hc.BirthDate.Equals(DicomOp.StringParser.blankDateTime))
                    {
                        return string.Empty;
                    }
                    TimeSpan span = hc.StudyDateTime - hc.BirthDate;
                    // Anything under one whole day, including a study dated before the birth date
                    // (negative span), is shown as 0 weeks 1 day.
                    if (span.TotalDays < 1) // less than one day
                    {
                        return string.Format(Functions.GetString("resAgeStrPedD"), 0, 1); // 1 day old
                    }

                    // The length of a year is taken from the study date's year, so the weeks/days
                    // form covers up to 365 days in a leap study year and up to 364 otherwise.
                    int nDaysOneYear = (((calendar.IsLeapYear(hc.StudyDateTime.Year)) ? 366 : 365));
                    if (span.TotalDays < nDaysOneYear) // less than one year
                    {
                        // Whole weeks and the leftover both come from the unrounded days, and
                        // nAgeMonths holds that leftover in days here. For example, 45.6 days
                        // gives 45.6 / 7 = 6 weeks and 45.6 % 7 = 3
                        // days.
                        int weeks = (int)(span.TotalDays / 7);
                        nAgeMonths = (int)(span.TotalDays % 7);
                        // Exactly 52 whole weeks with no leftover days is shown as 51 weeks 6 days
                        // instead of 52 weeks.
                        if (weeks == 52 && nAgeMonths == 0)
                        {
                            return string.Format(Functions.GetString("resAgeStrPedD"), 51, 6);
                        }
                        if (nAgeMonths == 0)
                        {
                            return string.Format(Functions.GetString("resAgeStrPedW"), weeks);
                        }
                        else
                        {
                            return string.Format(Functions.GetString("resAgeStrPedD"), weeks, nAgeMonths);
                        }
                    }
                }
                catch
                {
                }
                // For a year or more, years and months come from GetPatientYearMonthDay. The
                // months part is dropped when it is zero, so 4 years 0 months gives "4y " and 4
                // years 3 months gives "4y 3m".
                int nAgeYears = 0;

                DicomOp.StringParser.GetPatientYearMonthDay(calendar, hc.BirthDate, hc.StudyDateTime, out nAgeYears, out nAgeMonths);
                return nAgeYears.ToString() + "y " + ((nAgeMonths != 0)?nAgeMonths.ToString() + "m" : "");
            }
            catch
            {
                // Any failure in the age calculation yields an empty age rather than an error in
                // the header.
                return string.Empty;
            }
        }

         /// <summary>
         /// Formats the birth date with dateFormat and, when _ShowAge is on, appends the computed
         /// age in parentheses, for example "&lt;date&gt; (4y 3m)". An empty age still produces
         /// "&lt;date&gt; ()".
         /// </summary>
         private string getShowAge()
        {
            string patientAge = hc.BirthDate.ToString(dateFormat);

            if (!string.IsNullOrEmpty(patientAge) && _ShowAge)
            {
                patientAge = patientAge + " (" + getAge() + ")";
            }
            return patientAge;
        }

        /// <summary>
        /// Zero is treated as "not entered", so unset height, weight, BSA or BMI values show as a
        /// blank cell. Any other value uses the current culture's default number formatting.
        /// </summary>
        private string getDoubleStr(double value)
        {
            if (value==0)
            {
                return string.Empty;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Every value taken from patient or study data passes through here before it is placed
        /// into the generated HTML.
        /// </summary>
        private static string encodeText(string text)
        {
            return System.Net.WebUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Appends one two-item entry per custom header whose value is non-empty, and skips headers
        /// that have no value.
        /// </summary>
        private void AddCustomHeaders(List<List<string>> patientTable)
        {
            // Custom Headers
            for (int i = 0; i < srexchange.customHdrs.Count; i++)
            {
                // customHdrVals is read at the same index as customHdrs, so it must hold at least
                // as many items as customHdrs.
                if (!string.IsNullOrEmpty(srexchange.customHdrVals[i]))
                {
                    // add a colon to the label if it doesn't have one already
                    string customHdr = srexchange.customHdrs[i].Trim();
                    if  ((customHdr.Last<char>() != ':'))
                    {
                        customHdr = customHdr + ": ";
                    }
                    patientTable.Add(new List<string> { customHdr, encodeText(srexchange.customHdrVals[i])});
                }
            }
        }

        /// <summary>
        /// Rewrite as Table for better layout.
        /// </summary>
        private string getRptStudyV3()
        {
             // Each entry is a flat list of label/value pairs (2, 4, 6 or 8 strings). Every entry
             // becomes one table cell, and cells are laid out two per row further down.
             List<List<string>> patientTable = new List<List<string>>();
             patientTable.Add(new List<string> { "Patient Name: ", encodeText(patientFullNameSpaceFormatted) });
             // Patient ID and, when enabled, the account number share one cell.
             List<string> headerPatInfo1 = new List<string> { "Patient ID: ", encodeText(hc.MRN) };
            if (srexchange.SPSettings.ShowAcctNumber)
            {
                headerPatInfo1.Add("Account #: ");
                headerPatInfo1.Add(encodeText(srexchange.AcctNumber));
            }
            patientTable.Add(headerPatInfo1);
            List<string> headerPatInfo2 = new List<string> { "DOB: ", getShowAge() };
            // studyHeaderExclude holds short codes such as GEN, TEC, QUAL, LMP, ETD and PLU. A
            // listed code suppresses that field in the header.
            if (!srexchange.studyHeaderExclude.Contains("GEN"))
            {
                headerPatInfo2.Add("Gender: ");
                headerPatInfo2.Add(encodeText(hc.Sex));
            }
            patientTable.Add(headerPatInfo2);

            List<string> headerPatInfo3 = new List<string> { "Study Date: ", hc.StudyDateTime.ToString(datetmFormat) };
            patientTable.Add(headerPatInfo3);
            // Height, weight and BSA share one six-string entry. The unit labels follow
            // isUnitInImperial, BSA is rounded to two decimals, and zero values render blank
            // through getDoubleStr.
            if (srexchange.PPSettings.headerIncludesHWBSA)
            {
                List<string> headerPatInfo4 = new List<string>();
                if (!srexchange.isUnitInImperial)
                {
                    headerPatInfo4.Add("Ht(Cm): ");
                }
                else
                {
                    headerPatInfo4.Add("Ht(Inch): ");
                }
                headerPatInfo4.Add(getDoubleStr(srexchange.patientHeight));
                if (!srexchange.isUnitInImperial)
                {
                    headerPatInfo4.Add("Wt(Kg): ");
                }
                else
                {
                    headerPatInfo4.Add("Wt(Lb): ");
                }
                headerPatInfo4.Add(getDoubleStr(srexchange.patientWeight));

                headerPatInfo4.Add("BSA: ");
                headerPatInfo4.Add(getDoubleStr(Math.Round(srexchange.BSA, 2)));
                patientTable.Add(headerPatInfo4);
            }
            if (srexchange.PPSettings.showAccesionNo)
            {
                List<string> headerAccession = new List<string> { "Accession #: ", encodeText(hc.Accession) };
                patientTable.Add(headerAccession);
            }

            // The technician/location cell is added only if at least one of its two pairs was
            // filled in. This prevents an empty entry, which would break the [0]/[1] reads in the
            // layout loop.
            List<string> headerPatInfo5 = new List<string>();
            if (!srexchange.studyHeaderExclude.Contains("TEC") )
            {
                // The technician label comes from the TechLabel key in the General section of the
                // ini file. A colon is appended when the trimmed label lacks one, and "Tech: " is
                // used when the key is empty.
                string techLabel = srexchange.iniFile.GetValue("TechLabel", "General");
                if (!string.IsNullOrEmpty(techLabel))
                {
                    if ((techLabel.Trim().Last<char>() != ':'))
                    {
                        techLabel = techLabel + ": ";
                    }
                }
                else
                {
                    techLabel = "Tech: ";
                }
                headerPatInfo5.Add(techLabel);
                headerPatInfo5.Add(encodeText(srexchange.technician));
            }
            if (!string.IsNullOrEmpty(srexchange.patientLocation))
            {
                headerPatInfo5.Add("Location: ");
                headerPatInfo5.Add(encodeText(srexchange.patientLocation));
            }

            if (headerPatInfo5.Count > 0)
                patientTable.Add(headerPatInfo5);

            if (srexchange.PPSettings.showOrderProvider && !string.IsNullOrEmpty(srexchange.orderPhys))
            {
                List<string> headerOrder = new List<string> { "Order Provider: ", encodeText(srexchange.orderPhys) };
                patientTable.Add(headerOrder);
            }

            List<string> headerPatInfo6 = new List<string>();

            if (srexchange.patientHRate > 0)
            {
                headerPatInfo6.Add("Heart Rate: ");
                headerPatInfo6.Add(srexchange.patientHRate.ToString());
            }
            if (srexchange.prefShowBMI)
            {
                headerPatInfo6.Add("BMI: ");
                headerPatInfo6.Add(getDoubleStr(srexchange.BMI));
            }
            if (!string.IsNullOrEmpty(srexchange.patientBP))
            {
                headerPatInfo6.Add("BP: ");
                headerPatInfo6.Add(encodeText(srexchange.patientBP));
            }

            // Heart rate, BMI and BP share one cell, and that cell is dropped when none of them
            // applies.
            if (headerPatInfo6.Count > 0)
                patientTable.Add(headerPatInfo6);

            // Quality is read from the first entry of the first report group. That entry must
            // exist and be a RptEntry, or the cast or the index throws. The first selected
            // sub-entry's text is shown, and nothing is added if none is selected.
            if (!srexchange.studyHeaderExclude.Contains("QUAL") && srexchange.SQUL != null && srexchange.SQUL.rptGroups != null
                && srexchange.SQUL.rptGroups.Count > 0)
            {
                RptSubEntry rpts = (srexchange.SQUL.rptGroups[0].rptEntries[0] as RptEntry).rptSubEntries.FirstOrDefault<RptSubEntry>(x => x.selected == true);
                if (rpts != null)
                {                    
                    patientTable.Add(new List<string>() { "Quality: ", encodeText(rpts.rptText) });
                }
            }

            if (srexchange.PPSettings.showRefProvider)
            {
                patientTable.Add(new List<string> { "Ref Provider: ", encodeText(hc.ReferMD) });
            }

            // Obstetric fetal mode adds an LMP/ETD cell and a plurality cell. headerPatInfo6 is
            // reassigned to a fresh list here, so the vitals cell added earlier is not affected.
            if (srexchange.IsOBFetalMode())
            {
                headerPatInfo6 = new List<string>();
                if (!srexchange.studyHeaderExclude.Contains("LMP"))
                {
                    headerPatInfo6.Add("LMP: ");
                    // When the date is null, the space placeholder is used so the cell keeps a
                    // value after the label.
                    string headerLMP = space;
                    if (srexchange.LMP != null)
                    {
                        headerLMP = Functions.GetDateUserFormatted((DateTime)srexchange.LMP);
                    }
                    headerPatInfo6.Add(headerLMP);
                }

                if (!srexchange.studyHeaderExclude.Contains("ETD"))
                {
                    headerPatInfo6.Add("ETD: ");
                    string headerETD = space;
                    if (srexchange.ETD != null)
                    {
                        headerETD = Functions.GetDateUserFormatted((DateTime)srexchange.ETD);
                    }
                    headerPatInfo6.Add(headerETD);
                }

                if (headerPatInfo6.Count > 0)
                    patientTable.Add(headerPatInfo6);

                if (!srexchange.studyHeaderExclude.Contains("PLU"))
                {
                    patientTable.Add(new List<string>() { "Plurality: ", srexchange.plurality.ToString() });
                }
            }

            // The CC values shown here are the page's CC1–CC3 properties, not the srexchange
            // fields that setCC reads.
            if (srexchange.PPSettings.headerCC)
            {
                if (!String.IsNullOrEmpty(CC1))
                {
                    patientTable.Add(new List<string> {"CC1: " , encodeText(CC1)});
                }
                if (!String.IsNullOrEmpty(CC2))
                {
                    patientTable.Add(new List<string> {"CC2: " , encodeText(CC2)});
                }
                if (!String.IsNullOrEmpty(CC3))
                {
                    patientTable.Add(new List<string> { "CC3: ", encodeText(CC3) });
                }
            }

            AddCustomHeaders(patientTable);//needs to go LAST so any old behavior remains unchanged

            StringBuilder topRptTable = new StringBuilder();

            {
                // srMode above 1 relies on a stylesheet class for the table look. Lower modes
                // inline the font, the collapsed borders and the full width.
                if (srMode > 1)
                {
                    topRptTable.Append("<table class='table-border'>");
                }
                else
                {
                    topRptTable.Append("<table cellpadding='1' style='font-size:12px; font-family: Verdana, Arial, Sans-Serif; border-collapse: collapse; border-top: 1px solid black; border-bottom: 1px solid black; width: 100% '>");
                }

                // i counts from 1, so odd entries open a row and even entries close it. For 5
                // entries the rows are (1,2), (3,4) and (5), and the last row is left open for the
                // fix-up after the loop.
                bool isChange = true;
                bool newLine = false;
                for (int i = 1; i < patientTable.Count + 1; i++)
                {
                    if (isChange == true)
                    {
                        topRptTable.Append(tableRowStart);
                        isChange = false;
                    }

                    if (i % 2 == 0)
                    {
                        newLine = true;
                    }


                    topRptTable.Append("<td align=left><b>");
                    topRptTable.Append(patientTable[i - 1][0]);
                    topRptTable.Append("</b>");
                    topRptTable.Append(patientTable[i - 1][1]);

                    // Extra pairs in the same entry are appended inside the same cell, each label
                    // bolded and preceded by two non-breaking spaces. Pairs beyond the fourth are
                    // not rendered.
                    if (patientTable[i - 1].Count > 2)
                    {
                        topRptTable.Append("<b>&nbsp;&nbsp;");
                        topRptTable.Append(patientTable[i - 1][2]);
                        topRptTable.Append("</b>");
                        topRptTable.Append(patientTable[i - 1][3]);

                        if (patientTable[i - 1].Count > 4)
                        {
                            topRptTable.Append("<b>&nbsp;&nbsp;");
                            topRptTable.Append(patientTable[i - 1][4]);
                            topRptTable.Append("</b>");
                            topRptTable.Append(patientTable[i - 1][5]);

                            if (patientTable[i - 1].Count > 6)
                            {
                                topRptTable.Append("<b>&nbsp;&nbsp;");
                                topRptTable.Append(patientTable[i - 1][6]);
                                topRptTable.Append("</b>");
                                topRptTable.Append(patientTable[i - 1][7]);
                            }
                        }
                    }



                    topRptTable.Append(tableCellEnd);

                    if (newLine == true)
                    {
                        topRptTable.Append(tableRowEnd);
                        isChange = true;
                        newLine = false;
                    }
                }
                topRptTable.Append("</table>");
            }
            //////////////已经进行完html制作///////////////
            string reply = topRptTable.ToString();
            // With an odd number of entries the last row is still open when the table closes. In
            // that case an empty cell and a row end are inserted, so the final row has two cells
            // like the others.
            if (reply.EndsWith("</td></table>"))
            {
                reply = reply.Replace("</td></table>", "</td><td></td></tr></table>");
            }
            return reply;
        }

        /// <summary>
        /// Lays out one label/value pair per cell, two cells per row, unless Header3 selects the
        /// denser getRptStudyV3 layout.
        /// </summary>
        private string getRptStudyV2()
        {
            if(srexchange.PPSettings.Header3)
            {
                return getRptStudyV3();
            }

            List<List<string>> patientTable = new List<List<string>>();
            patientTable.Add(new List<string> { "Patient Name: ", encodeText(patientFullNameSpaceFormatted) });
            patientTable.Add(new List<string> { "Patient ID: ", encodeText(hc.MRN)  });
            patientTable.Add(new List<string> { "DOB: ", getShowAge() });
            // Here the study date is formatted through the global date and time format indexes,
            // whereas V3 uses datetmFormat.
            patientTable.Add(new List<string> { "Study Date: ", Functions.GetDateTimeFormat(SyroTec.Settings.settings.DateFormatIndex, SyroTec.Settings.settings.TimeFormatIndex, hc.StudyDateTime, false) });
            patientTable.Add(new List<string> { "Gender: ", encodeText(hc.Sex) });
                      
            if (srexchange.PPSettings.showAccesionNo)
            {
                patientTable.Add(new List<string> { "Accession #: ", encodeText(hc.Accession) });
            }

            // Unlike V3, the technician row is always present here and is not subject to the TEC
            // exclusion. The label rules are the same.
            string techLabel = srexchange.iniFile.GetValue("TechLabel", "General");

            if (!String.IsNullOrEmpty(techLabel))
            {
                if ((techLabel.Trim().Last<char>() != ':'))
                {
                    techLabel = techLabel + ": ";
                }
            }
            else {
                techLabel = "Tech: ";
            }
            patientTable.Add(new List<string> { techLabel, encodeText(srexchange.technician) });

            if (!String.IsNullOrEmpty(srexchange.patientLocation))
            {
                patientTable.Add(new List<string> { "Location: ", encodeText(srexchange.patientLocation) });
            }

            if (srexchange.PPSettings.showRefProvider)
            {
                patientTable.Add(new List<string> { "Ref Provider: ", encodeText(hc.ReferMD) });
            }
            
            // Height, BSA and weight are added as three separate entries in that order, so their
            // row pairing depends on how many entries came before them.
            if (srexchange.PPSettings.headerIncludesHWBSA)
            {
                string height = "Height(Cm): ";
                string weight = "Weight(Kg): ";
                if (srexchange.isUnitInImperial)
                {
                    height = "Height(Inch): ";
                    weight = "Weight(Lb): ";
                }
                patientTable.Add(new List<string> { height, getDoubleStr(srexchange.patientHeight) });              
                patientTable.Add(new List<string> { "BSA: ", getDoubleStr(Math.Round(srexchange.BSA, 2)) });
                patientTable.Add(new List<string> { weight, getDoubleStr(srexchange.patientWeight) });
            }
           
            if (srexchange.patientHRate > 0)
            {
                patientTable.Add(new List<string> { "Heart Rate: ", srexchange.patientHRate.ToString() });
            }

            if (srexchange.prefShowBMI)
            {
                patientTable.Add(new List<string> { "BMI: ", getDoubleStr(srexchange.BMI) });
            } 

            if (!String.IsNullOrEmpty(srexchange.patientBP))
            {
                patientTable.Add(new List<string> { "BP: ", encodeText(srexchange.patientBP) });  
            }           

            if (!srexchange.studyHeaderExclude.Contains("QUAL") && srexchange.SQUL != null && srexchange.SQUL.rptGroups != null
                && srexchange.SQUL.rptGroups.Count > 0)
            {
                RptSubEntry qualityEntry = (srexchange.SQUL.rptGroups[0].rptEntries[0] as RptEntry).rptSubEntries.FirstOrDefault<RptSubEntry>(x => x.selected == true);
                if (qualityEntry != null)
                {
                    patientTable.Add(new List<string>() { "Quality: ", encodeText(qualityEntry.rptText) });
                }
            }

            if (srexchange.PPSettings.showOrderProvider && !string.IsNullOrEmpty(srexchange.orderPhys))
            {
                patientTable.Add(new List<string> { "Order Provider: ", encodeText(srexchange.orderPhys) });
            }

            // The account number is added after the other standard fields, whereas V3 places it
            // next to Patient ID.
            if (srexchange.SPSettings.ShowAcctNumber)
            {
                patientTable.Add(new List<string> { "Account #: " , encodeText(srexchange.AcctNumber)});
            }


            if (srexchange.IsOBFetalMode())
            {

                if (!srexchange.studyHeaderExclude.Contains("LMP"))
                {
                    string headerLMP = space;
                    if (srexchange.LMP != null)
                    {
                        headerLMP = Functions.GetDateUserFormatted((DateTime)srexchange.LMP);
                    }
                    patientTable.Add(new List<string> { "LMP: ", headerLMP });
                }

                if (!srexchange.studyHeaderExclude.Contains("ETD"))
                {
                    string headerETD = space;
                    if (srexchange.ETD != null)
                    {
                        headerETD = Functions.GetDateUserFormatted((DateTime)srexchange.ETD);
                    }
                    patientTable.Add(new List<string> { "ETD: ", headerETD });
                }

                if (!srexchange.studyHeaderExclude.Contains("PLU"))
                {
                    patientTable.Add(new List<string>() { "Plurality: ", srexchange.plurality.ToString() });
                }
            }

            if (srexchange.PPSettings.headerCC)
            {
                if (!String.IsNullOrEmpty(CC1))
                {
                    patientTable.Add(new List<string> { "CC1: ", encodeText(CC1) });
                }
                if (!String.IsNullOrEmpty(CC2))
                {
                    patientTable.Add(new List<string> { "CC2: ", encodeText(CC2) });
                }
                if (!String.IsNullOrEmpty(CC3))
                {
                    patientTable.Add(new List<string> { "CC3: ", encodeText(CC3) });
                }
            }

            AddCustomHeaders(patientTable);//needs to go LAST so any old behavior remains unchanged

            StringBuilder topRptTable = new StringBuilder();

            {
                if (srMode > 1)
                {
                    topRptTable.Append("<table class='table-border'>");
                }
                else
                {
                    topRptTable.Append("<table cellpadding='1' style='font-size:12px; font-family: Verdana, Arial, Sans-Serif; border-collapse: collapse; border-top: 1px solid black; border-bottom: 1px solid black; width: 100% '>");
                }

                bool isChange = true;
                bool newLine = false;
                // This is the same odd/even pairing as in V3, but each entry contributes only its
                // first label/value pair.
                for (int i = 1; i < patientTable.Count + 1; i++)
                {
                    if (isChange == true)
                    {
                        topRptTable.Append(tableRowStart);
                        isChange = false;
                    }

                    if (i % 2 == 0)
                    {
                        newLine = true;
                    }

                    topRptTable.Append("<td align=left><b>");
                    topRptTable.Append(patientTable[i - 1][0]);
                    topRptTable.Append("</b>");
                    topRptTable.Append(patientTable[i - 1][1]);
                    topRptTable.Append(tableCellEnd);

                    if (newLine == true)
                    {
                        topRptTable.Append(tableRowEnd);
                        isChange = true;
                        newLine = false;
                    }
                }

                // With an odd count the last row is still open (isChange and newLine both false),
                // so it is padded with an empty cell and closed.
                if (patientTable.Count % 2 > 0)
                {
                    if (isChange == false && newLine == false)
                    {
                        topRptTable.Append("<td></td></tr>");
                    }
                }
                // After the table closes, the returned string has every doubled "</tr></tr>"
                // replaced by a single tableRowEnd.
                topRptTable.Append("</table>");
            }
            //////////////已经进行完html制作///////////////
            return topRptTable.ToString().Replace("</tr></tr>", tableRowEnd);
        }
        #endregion

        #region NewFunc

        /// <summary>
        /// Builds a "Billing ICD:" heading followed by one HTML-encoded full description per code,
        /// each on its own line. It returns an empty string only when srexchange is null.
        /// </summary>
        private string getICDBilling(ObservableCollection<ICD9> icdList)
        {
            if (srexchange == null)
            {
                return string.Empty;
            }
            else
            {
                StringBuilder ICDBillingstring = new StringBuilder();
                ICDBillingstring.Append("<br><b>Billing ICD:</b>");
                foreach (ICD9 icd in icdList)
                {
                    // When Word support is on, each description gets a leading non-breaking space
                    // after the line break.
                    if (!SyroTec.Settings.settings.IsSupportWord)
                    {
                        ICDBillingstring.Append("<br>");
                    }
                    else
                    {
                        ICDBillingstring.Append("<br>&nbsp;");
                    }
                    ICDBillingstring.Append(encodeText(icd.FullDescription));
                }
                return ICDBillingstring.ToString();
            }
        }

        /// <summary>
        /// Builds the signature block. SplitSignby "0" lists past signers newest-first and then a
        /// blank signature line. "1" shows two fixed physician slots followed by amendments. Any
        /// other value returns only the optional sign link and line break.
        /// </summary>
        private string getSignby()
        {
            StringBuilder signby = null;
            // The Sign Study link calls the page script signReportClick(). Its skipme class marks
            // it like the other interactive links in this file.
            if(_EnableSignLink )
            {
                signby = new StringBuilder("<a href='#' id='idsignstudy' onclick='signReportClick(); return false;' class='skipme'>[Sign Study]</a>");
            }
            else
            {
                signby = new StringBuilder();
            }
            
            if (srexchange.PPSettings.fullLineBreaks) { signby.Append(lineBreak); }
            string tstyle = "<span>";
            // Only srMode 1 styles the signer name as an underlined bold serif. Other modes use a
            // plain span.
            if (srMode == 1)
            {
                tstyle = "<span style='text-decoration: underline; FONT-SIZE:16; font-family: Garamond, Century;font-weight:bold'>";
            }

            // The current report's signed stamp has any "[" removed before parsing, and it is
            // empty when there is no current report.
            string signedRptTime = _curSRI == null ? "" : _curSRI.sSignedTimeStamp.Replace("[", "");
            String strSignedTimeStamp = "";

            // The timestamp under blank signature lines is shown only when signUseTimestamp is
            // set. If the reformatted stamp does not parse as a date, the current time is used
            // instead.
            if (srexchange.SPSettings.signUseTimestamp)
            {
                string strtemp = string.IsNullOrEmpty(signedRptTime) ? "" : getSignedTimeStamp(signedRptTime); 
                DateTime signedTime = DateTime.MinValue;
                if (DateTime.TryParse(strtemp, out signedTime))
                {
                    strSignedTimeStamp = SyroTec.Common.Functions.GetTimeStampDefaultFormat(signedTime);
                }
                else
                {
                    strSignedTimeStamp = SyroTec.Common.Functions.GetTimeStampDefaultFormat(DateTime.Now);
                }
            }

            int iAmended = 0;

            // Counts the amended sections among the report sections. In split mode, addendum
            // signers are listed only when this count is above zero.
            var list = this._rpts.Where(x => x.secType == RptSection.SectType.Amended);
            if (list != null)
            {
                iAmended = list.Count();
            }
            string elecSigned = SyroTec.Common.Functions.GetString("resElecSignedBy");
            // The first signer gets the "signed by" label. After a signer is printed, signby1
            // switches to the "amended by" label for everyone after it.
            string signby1 = string.Format("<b>{0}</b><br/>{1}", elecSigned, tstyle);

            if (srexchange.SplitSignby == "0")
            {

                if (signedSRIs != null && signedSRIs.Count > 0)
                {
                    // Walks signers from the last to the first. With three signers, the one at
                    // index 2 is shown as signed by, and indexes 1 and 0 are shown as amended by,
                    // each tagged [ADDENDUM]. Entries with an empty name are skipped and do not
                    // consume the "signed by" label.
                    for (int i = signedSRIs.Count - 1; i >= 0; i--)
                    {

                        if (!string.IsNullOrEmpty(signedSRIs[i].szSignedBy))
                        {
                            signby.Append("<br/><br/>");
                            signby.Append(signby1);
                            signby.Append(encodeText(signedSRIs[i].szSignedBy));
                            signby.Append("</span><br/>");
                            string strtemp = signedSRIs[i].szSignedTimeStamp.Replace("[", "");
                            string strtemps = getSignedTimeStamp(strtemp);
                            signby.Append(strtemps);
                            if (i < signedSRIs.Count - 1) { signby.Append(" [ADDENDUM]"); }
                            string amendBy = SyroTec.Common.Functions.GetString("resElecAmendedBy");
                            signby1 = string.Format("<b>{0}</b><br/>{1}", amendBy, tstyle);
                        }

                    }
                }
                // Every report type except OBJS ends with a blank signature line. It carries
                // whichever label signby1 holds at that point, so it reads "amended by" once any
                // signer was printed.
                if (_iReportEnum != SyroTec.Settings.settings.ReportEnum.OBJSRpt)
                {
                    signby.Append("<br/><br/>");
                    signby.Append(signby1);
                    signby.Append("__________________________");
                    signby.Append("</span><br/>");
                    signby.Append(strSignedTimeStamp);
                }
                // A second-signed report tags that trailing blank line as an addendum.
                if (_iReportEnum == SyroTec.Settings.settings.ReportEnum.SecondSignedRpt)
                {
                    signby.Append(" [ADDENDUM]");
                }
            }
            else if (srexchange.SplitSignby == "1")
            {
                // Split mode shows two physician slots filled from the first and second signer
                // names and dates stored on srexchange.
                string username = srexchange.FirstSignedby; string dateuser = srexchange.firstsignedon;
                string username1 = srexchange.SecondSignedby; string dateuser1 = srexchange.secondsignedon;

                // The marker value "SignedForBoth" in the first slot is replaced by the second
                // signer's name, or by the current user's full name when there is no second
                // signer.
                if (username == "SignedForBoth")
                {
                    if (!string.IsNullOrEmpty(username1))
                    {
                        username = username1;
                    }
                    else
                    {
                        username = SyroTec.Settings.settings.Full_Name;
                    }
                }


                // A non-empty physician suffix is added in parentheses after the "signed by" label
                // for that slot.
                if (!string.IsNullOrEmpty(srexchange.PhysicianSuffix1))
                {
                    elecSigned = string.Format("{0} ({1})", SyroTec.Common.Functions.GetString("resElecSignedBy"), encodeText(srexchange.PhysicianSuffix1));
                }
                signby1 = string.Format("<b>{0}</b><br/>{1}", elecSigned, tstyle);

                signby.Append(signby1);

                // A slot shows the encoded name and date only when both are present. Otherwise it
                // shows a blank signature line with the optional timestamp.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(dateuser))
                {
                    signby.Append(encodeText(username));
                    signby.Append("</span><br/>");
                    signby.Append(encodeText(dateuser));

                }
                else
                {
                    signby.Append("__________________________");
                    signby.Append("</span><br/>");
                    signby.Append(strSignedTimeStamp);
                }


                if (!string.IsNullOrEmpty(srexchange.PhysicianSuffix2))
                {
                    elecSigned = string.Format("{0} ({1})", SyroTec.Common.Functions.GetString("resElecSignedBy"), encodeText(srexchange.PhysicianSuffix2));
                }
                signby1 = string.Format("<b>{0}</b><br/>{1}", elecSigned, tstyle);

                signby.Append("<br/><br/>");
                signby.Append(signby1);
                if (!string.IsNullOrEmpty(username1) && !string.IsNullOrEmpty(dateuser1))
                {
                    signby.Append(encodeText(username1));
                    signby.Append("</span><br/>");
                    signby.Append(encodeText(dateuser1));

                }
                else
                {

                    signby.Append("__________________________");


                    signby.Append("</span><br/>");
                    signby.Append(strSignedTimeStamp);
                }
                string amendBy = SyroTec.Common.Functions.GetString("resElecAmendedBy");
                signby1 = string.Format("<b>{0}</b><br/>{1}", amendBy, tstyle);


                // Addendum signers are listed only if the report has amended sections and more
                // than one signed entry. The walk starts at Count-2, so the newest entry, which is
                // taken as the primary signing, is not repeated.
                if (iAmended > 0)
                {
                    if (signedSRIs != null && signedSRIs.Count > 1)
                    {
                        for (int i = signedSRIs.Count - 2; i >= 0; i--)
                        {

                            if (!string.IsNullOrEmpty(signedSRIs[i].szSignedBy))
                            {
                                signby.Append("<br/><br/>");
                                signby.Append(signby1);
                                signby.Append(encodeText(signedSRIs[i].szSignedBy));
                                signby.Append("</span><br/>");
                                string strtemp = signedSRIs[i].szSignedTimeStamp.Replace("[", "");
                                string strtemps = getSignedTimeStamp(strtemp);
                                signby.Append(strtemps);
                                signby.Append(" [ADDENDUM]");
                            }

                        }
                    }
                }
                // A second-signed report also gets a blank "amended by" line marked as an
                // addendum.
                if (_iReportEnum == SyroTec.Settings.settings.ReportEnum.SecondSignedRpt)
                {
                    signby.Append("<br/><br/>");
                    signby.Append(signby1);

                    signby.Append("__________________________");


                    signby.Append("</span><br/>");
                    signby.Append(strSignedTimeStamp);


                    signby.Append(" [ADDENDUM]");
                }
            }
            return signby.ToString();
        }

        /// <summary>
        /// Returns the CC markup for slot 1, 2 or 3. The value is static text or an editable box
        /// when set, and an [Enter here...] link when empty.
        /// </summary>
        private string setCC(int index, CCmode iCCmode )
        {
            StringBuilder sbBill = new StringBuilder();

            string topStart = "<H2>";
            string topEnd = "</H2>";
            // In srMode above 1 the CC content is wrapped in an inline span instead of an H2
            // heading.
            if (srMode > 1)
            {
                topStart = "<span>";
                topEnd = "&nbsp;</span>";
            }
            string cc = null;
            string cci = string.Empty;

            // Slot 1 has no numeric suffix on its element id or change handler (ccedit,
            // OnPropChanged_CC). Slots 2 and 3 use ccedit2/OnPropChanged_CC2 and
            // ccedit3/OnPropChanged_CC3. Any other index leaves cc null and falls to the link.
            if (index == 1)
            {
                cc = srexchange.CC1;
            }
            else
            {
                cci = index.ToString();

                if (index == 2)
                {
                    cc = srexchange.CC2;
                }
                else if (index == 3)
                {
                    cc = srexchange.CC3;
                }
            }
            sbBill.Append("<b>CC:</b>&nbsp;&nbsp;");
            if (!string.IsNullOrEmpty(cc))
            {
                // OBJS and third-signed reports, and TextToLabel, show the CC as static text.
                // Any other case gets an editable text box.
                if (_iReportEnum == SyroTec.Settings.settings.ReportEnum.OBJSRpt 
                    || _iReportEnum == SyroTec.Settings.settings.ReportEnum.ThirdSignedRpt 
                    || iCCmode == CCmode.TextToLabel ) 
                {
                    sbBill.Append(topStart+encodeText(cc)+topEnd);
                }
                else
                {
                    string sbText = string.Format("<input type='text' id='ccedit{0}' size='30' class='inputedit' onchange='OnPropChanged_CC{1}(event)' value='{2}' />", cci, cci, encodeText(cc));
                    sbBill.Append(sbText);
                }

            }
            else
            {
                // The link passes the slot index to the page script CCClick. For slot 1 the
                // element id is just "ccName".
                string ccName = string.Format("<a class='skipme' id='ccName{0}' href='#' onclick='CCClick({1}); return false;'>[Enter here...]</a>", cci, index);
                sbBill.Append(topStart + ccName + topEnd);
            }
            return sbBill.ToString();
        }        

        /// <summary>
        /// Converts a stamp such as "yyyyMMddHHmmssfff-HHMM" into local display text. The part
        /// after the last dash is read as an hour/minute offset that is added to the parsed time.
        /// </summary>
        private string getSignedTimeStamp(string dateTimeWithDash)
        {
            string date = "";
            int hourOffset = 0;
            int minuteOffset = 0;

            // A dash at position 0, or no dash at all, means there is no offset, and the whole
            // string is parsed as the time.
            int offsetSepIdx = dateTimeWithDash.LastIndexOf("-");
            if (offsetSepIdx > 0)
            {
                date = dateTimeWithDash.Substring(0, offsetSepIdx);
                string offsetStr = dateTimeWithDash.Substring(offsetSepIdx+1); // skip dash
                // The offset is used only when it has exactly four characters. For example, "0530"
                // adds 5 hours and 30 minutes, and unparsable digits count as zero.
                if (offsetStr.Length == 4)
                {
                    string offsetHourStr = offsetStr.Substring(0, 2); 
                    string offsetMinuteStr = offsetStr.Substring(2);
                    Int32.TryParse(offsetHourStr, out hourOffset);
                    Int32.TryParse(offsetMinuteStr, out minuteOffset);
                }
            }
            else
            {
                date = dateTimeWithDash;
            }

            // should all be in UTC
            string format = "yyyyMMddHHmmssfff";
            try
            {
                DateTime dateTime = DateTime.MinValue;
                // The millisecond pattern is tried first and then the seconds-only one. If neither
                // matches, dateTime is left at DateTime.MinValue and that value is formatted.
                if (!DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                {  // warning: occasionally we ignore the milliseconds
                    format = "yyyyMMddHHmmss";
                    DateTime.TryParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
                }
                // Only positive offsets change the time, because the dash is treated as a
                // separator and never as a minus sign.
                if (hourOffset > 0)
                {
                    dateTime = dateTime.AddHours(hourOffset);
                }
                if (minuteOffset > 0)
                {
                    dateTime = dateTime.AddMinutes(minuteOffset);
                }
                // The parsed value has Unspecified kind, so ToLocalTime treats it as UTC. en-US
                // gets a fixed "yyyy-MM-dd HH:mm:ss" plus a zone abbreviation, and other languages
                // use that culture's general "G" pattern.
                if (SyroTec.Settings.settings.CurrentLang == "en-US")
                {
                    date = dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + " " + Functions.MakeTZAbbrev(dateTime);
                }
                else
                {
                    date = dateTime.ToLocalTime().ToString("G", CultureInfo.CreateSpecificCulture(SyroTec.Settings.settings.CurrentLang));
                }
            }
            catch
            {
                // Any exception, such as an unrecognised culture name, returns the input string
                // unchanged.
                date = dateTimeWithDash;
            }
            return date;
        }
       

        #endregion


        #region LoadHtml

        /// <summary>
        /// Re-renders every report section in _rpts in order through updateSection.
        /// </summary>
        private void loadSection(bool isSpellCheck = false)
        {
            foreach (Report rpt in _rpts)
            {
                updateSection(rpt);
                
            }
            // OBJS and third-signed reports then have their links cleared through Clearhref, which
            // fits setCC showing static CC text for these same report types.
            if (_iReportEnum == SyroTec.Settings.settings.ReportEnum.OBJSRpt 
                || _iReportEnum == SyroTec.Settings.settings.ReportEnum.ThirdSignedRpt)
            {
                Clearhref();
            }
        }
        #endregion
    }
}
