/*
 * Builds HTML fragments for the obstetric part of a preview page: per-fetus biometry tables, a
 * gestational-age table, a priors table and a selected-EDD statement. Each builder appends markup
 * to a StringBuilder passed in by the caller. The two wrappers call webBrowserInvoke with
 * "clearSection" and then "updateSection" to replace one section of the page. Layout is driven by
 * shared state on srexchange: plurality (fetus count 1 to 3), the PPSettings flags
 * borderlessTable, MixedOB and hasTableEndHeader, hideMeasurementTable, and srMode, which picks
 * the border attributes. Several tables are opened in one method and closed in another, so the
 * order of calls decides whether the emitted tags nest correctly.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SRExchange;
using ZTable;
using Microsoft.Win32;

namespace ObleRix
{
    public partial class previewpage : Page
    {
        /// <summary>
        /// Appends the biometry section for sec, laid out by plurality. Fetus sub-reports are found
        /// by their rptText ("Fetus", or "Fetus A", "Fetus B", "Fetus C"), and their rows come from
        /// generateOBTableOdd, generateOBTableEven or the mixed-OB printers. If plurality is not 1,
        /// 2 or 3, only the leading break and the title are written.
        /// </summary>
        private void PrintBiometry(StringBuilder script_sec, Report sec)
        {
            // The leading line break is added when mixed-OB output is on or there are no tabified
            // findings, so the title does not run into whatever the builder already holds.
            if (srexchange.PPSettings.MixedOB > 0 || srexchange.tabifyFindings == null)
            {
                script_sec.Append(lineBreak);
            }

            // Flat mode hands the whole section to PrintBiometryOBFlat and skips every table
            // below, including the title.
            if (srexchange.SPSettings.obFlatMode)
            {
                PrintBiometryOBFlat(script_sec, sec);
                return;
            }

            // The title is written for every non-flat plurality, including values that produce no
            // table.
            script_sec.Append("<p class='title'>" + sec.rptText + ": </p>");

            // align stays empty in bordered mode. It is only added to header cells when the table
            // is borderless.
            String align = string.Empty;
            if (srexchange.PPSettings.borderlessTable)
            {
                align = "align=left";
            }

            // Default border attributes. srMode 3 drops them entirely and srMode 2 keeps only
            // border='1'. Any other srMode uses the full padded border.
            String border = "border='1' cellpadding='4' cellspacing='0'";
            String colspan = "colspan='4'";
            if (srMode == 3)
            {
                border = string.Empty;
            }
            else if (srMode == 2)
            {
                border = "border='1'";
            }

            // Each plurality branch below writes a complete table or set of tables and then
            // returns.
            if (srexchange.plurality > 0)
            {
                // Single fetus: one four-column table (Measurement, Value, GA, %tile) headed by
                // "Fetus".
                if (srexchange.plurality == 1) //single
                {
                    if (!srexchange.PPSettings.borderlessTable)
                    {
                        script_sec.Append("<div><table class='sample_OB_ODD' " + border + ">");
                    }
                    else
                    {
                        // In borderless mode an empty header cell spanning colspan is emitted
                        // right after the table opens, ahead of the first row.
                        script_sec.Append("<div><table class='sample_OB_ODD_PLAIN' >" + "<th " + colspan + " >&nbsp;&nbsp;&nbsp;&nbsp;</th>");
                    }

                    script_sec.Append(tableRowStart);
                    script_sec.Append("<th " + colspan + align + " >Fetus</th>");
                    script_sec.Append(tableRowEnd);

                    script_sec.Append(tableRowStart);

                    if (!srexchange.PPSettings.borderlessTable)
                    {
                        script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;</th><th>GA&nbsp;&nbsp;&nbsp;&nbsp;</th><th>%tile&nbsp;&nbsp;</th>");
                    }
                    else
                    {
                        script_sec.Append("<th " + align + ">Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">Value&nbsp;&nbsp;</th><th " + align + ">GA&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">%tile&nbsp;&nbsp;</th>");

                    }
                    script_sec.Append(tableRowEnd);

                    if (sec.subReports != null)
                    {
                        // The fetus report is matched by text, ignoring case, so "fetus" and
                        // "FETUS" both match. If there is no match, or it has no sub-reports, the
                        // table holds only its header rows.
                        SRExchange.Report fetusReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus", StringComparison.CurrentCultureIgnoreCase));
                        if (fetusReport != null && fetusReport.subReports != null)
                        {
                            // With mixed OB on and the measurement table not hidden, the mixed
                            // generator is used. It is given the letter "A", but with plurality 1
                            // its headers say only "Fetus", so the letter never appears. That
                            // generator may itself close this table and open a measurements table,
                            // which the closing tags below then end.
                            if (srexchange.PPSettings.MixedOB > 0 && !srexchange.hideMeasurementTable)
                            {
                                generateMixedOBTables(script_sec, fetusReport, "A");
                            }
                            else
                            {
                                generateOBTableOdd(script_sec, fetusReport.subReports, TableDirection.None);
                            }
                        }
                    }

                    // The optional end header repeats the fetus title and column headings at the
                    // bottom. It is left out in mixed-OB mode because the mixed generator writes
                    // its own end header.
                    if (srexchange.PPSettings.hasTableEndHeader && srexchange.PPSettings.MixedOB <= 0)
                    {
                        script_sec.Append(tableRowStart);
                        script_sec.Append("<th " + colspan + align + " >Fetus</th>");
                        script_sec.Append(tableRowEnd);
                        script_sec.Append(tableRowStart);
                        if (!srexchange.PPSettings.borderlessTable)
                        {
                            script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;</th><th>GA&nbsp;&nbsp;&nbsp;&nbsp;</th><th>%tile&nbsp;&nbsp;</th>");
                        }
                        else
                        {
                            script_sec.Append("<th " + align + ">Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">Value&nbsp;&nbsp;</th><th " + align + ">GA&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">%tile&nbsp;&nbsp;</th>");
                        }

                        script_sec.Append(tableRowEnd);
                    }

                    // Closes the table and div opened above. In mixed mode these tags may instead
                    // close the measurements table that generateMixedOBTables opened.
                    script_sec.Append("</table></div>");

                    return;
                }
                else if (srexchange.plurality == 2) //twins
                {
                    // colspan is widened to 8 only for the borderless spacer cell that spans both
                    // fetuses. It is reset to 4 before the per-fetus headers.
                    colspan = "colspan='8'";
                    if (srexchange.PPSettings.MixedOB > 0 && !srexchange.hideMeasurementTable)
                    {
                        script_sec.Append("<br><p class='title'>" + sec.rptText + " A: </p>");
                        PrintMixedOBTable("a", sec, script_sec);
                        script_sec.Append("<br><p class='title'>" + sec.rptText + " B: </p>");
                        PrintMixedOBTable("b", sec, script_sec);
                    }
                    else
                    {
                        // Without mixed OB, twins share one table with Fetus A in the left four
                        // columns and Fetus B in the right four.
                        script_sec.Append("<div id='table_container'>");
                        if (!srexchange.PPSettings.borderlessTable)
                        {
                            script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                        }
                        else
                        {
                            script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >" + "<th " + colspan + ">&nbsp;&nbsp;&nbsp;&nbsp;</th>");
                        }

                        script_sec.Append(tableRowStart);
                        // From here colspan='4' is also used by the end header further down, so
                        // each "Fetus A/B" cell covers one four-column block.
                        colspan = "colspan='4'";
                        script_sec.Append("<th " + colspan + " >Fetus&nbsp;A</th>");
                        script_sec.Append("<th " + colspan + " >Fetus&nbsp;B</th>");
                        script_sec.Append(tableRowEnd);

                        script_sec.Append(tableRowStart);
                        script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                        script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                        script_sec.Append(tableRowEnd);

                        if (sec.subReports != null)
                        {
                            // Both fetus reports are looked up by text, ignoring case. A missing
                            // report or a null sub-report list counts as zero rows.
                            SRExchange.Report fetusAReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus A", StringComparison.CurrentCultureIgnoreCase));
                            SRExchange.Report fetusBReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus B", StringComparison.CurrentCultureIgnoreCase));

                            // The counts choose the row generator. Example: A has 5 rows and B has
                            // 0, so only the left-side odd table is filled. A has 4 and B has 6,
                            // so the even generator gets both lists and both counts.
                            int fetusACount = fetusAReport == null || fetusAReport.subReports == null ? 0 : fetusAReport.subReports.Count;
                            int fetusBCount = fetusBReport == null || fetusBReport.subReports == null ? 0 : fetusBReport.subReports.Count;

                            if (fetusACount > 0 && fetusBCount == 0)
                            {
                                generateOBTableOdd(script_sec, fetusAReport.subReports, TableDirection.Left);
                            }

                            // When both counts are zero, no data rows are written and only the
                            // header rows remain.
                            if (fetusACount == 0 && fetusBCount > 0)
                            {
                                generateOBTableOdd(script_sec, fetusBReport.subReports, TableDirection.Right);
                            }
                            else if (fetusACount > 0 && fetusBCount > 0)
                            {
                                generateOBTableEven(script_sec, fetusAReport.subReports, fetusBReport.subReports, fetusACount, fetusBCount);
                            }
                        }

                        // The end header lists the column headings first and the fetus names last,
                        // mirroring the top header upside down.
                        if (srexchange.PPSettings.hasTableEndHeader && srexchange.PPSettings.MixedOB <= 0)
                        {
                            script_sec.Append(tableRowStart);
                            script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                            script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                            script_sec.Append(tableRowEnd);
                            script_sec.Append(tableRowStart);
                            script_sec.Append("<th " + colspan + " >Fetus&nbsp;A</th>");
                            script_sec.Append("<th " + colspan + " >Fetus&nbsp;B</th>");
                            script_sec.Append(tableRowEnd);
                        }

                        script_sec.Append("</table></div>");
                    }
                    return;
                }
                else if (srexchange.plurality == 3) //triplets
                {
                    // Triplets: Fetus A and B share one eight-column table as with twins, and
                    // Fetus C follows in its own four-column table.
                    colspan = "colspan='8'";
                    if (srexchange.PPSettings.MixedOB > 0 && !srexchange.hideMeasurementTable)
                    {
                        script_sec.Append("<br><p class='title'>" + sec.rptText + " A: </p>");
                        PrintMixedOBTable("a", sec, script_sec);
                        script_sec.Append("<br><p class='title'>" + sec.rptText + " B: </p>");
                        PrintMixedOBTable("b", sec, script_sec);
                        script_sec.Append("<br><p class='title'>" + sec.rptText + " C: </p>");
                        PrintMixedOBTable("c", sec, script_sec);
                    }
                    else
                    {
                        // The A/B table below repeats the twin logic: lookup by text, counts, and
                        // the choice between odd and even generators.
                        script_sec.Append("<div id='table_container'>");

                        if (!srexchange.PPSettings.borderlessTable)
                        {
                            script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                        }
                        else
                        {
                            script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >" + "<th " + colspan + ">&nbsp;&nbsp;&nbsp;&nbsp;</th>");
                        }

                        script_sec.Append(tableRowStart);
                        colspan = "colspan='4'";
                        script_sec.Append("<th " + colspan + " >Fetus&nbsp;A</th>");
                        script_sec.Append("<th " + colspan + " >Fetus&nbsp;B</th>");
                        script_sec.Append(tableRowEnd);

                        script_sec.Append(tableRowStart);
                        script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                        script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                        script_sec.Append(tableRowEnd);

                        if (sec.subReports != null)
                        {
                            SRExchange.Report fetusAReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus A", StringComparison.CurrentCultureIgnoreCase));
                            SRExchange.Report fetusBReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus B", StringComparison.CurrentCultureIgnoreCase));

                            int fetusACount = fetusAReport == null || fetusAReport.subReports == null ? 0 : fetusAReport.subReports.Count;
                            int fetusBCount = fetusBReport == null || fetusBReport.subReports == null ? 0 : fetusBReport.subReports.Count;

                            if (fetusACount > 0 && fetusBCount == 0)
                            {
                                generateOBTableOdd(script_sec, fetusAReport.subReports, TableDirection.Left);
                            }

                            if (fetusACount == 0 && fetusBCount > 0)
                            {
                                generateOBTableOdd(script_sec, fetusBReport.subReports, TableDirection.Right);
                            }
                            else if (fetusACount > 0 && fetusBCount > 0)
                            {
                                generateOBTableEven(script_sec, fetusAReport.subReports, fetusBReport.subReports, fetusACount, fetusBCount);
                            }
                        }

                        // In this branch the end header depends only on hasTableEndHeader, with no
                        // MixedOB check.
                        if (srexchange.PPSettings.hasTableEndHeader)
                        {
                            script_sec.Append(tableRowStart);
                            colspan = "colspan='4'";
                            script_sec.Append("<th " + colspan + " >Fetus&nbsp;A</th>");
                            script_sec.Append("<th " + colspan + " >Fetus&nbsp;B</th>");
                            script_sec.Append(tableRowEnd);

                            script_sec.Append(tableRowStart);
                            script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                            script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                            script_sec.Append(tableRowEnd);
                        }
                        // Closes the A/B table before the separate Fetus C table is opened.
                        script_sec.Append("</table></div>");

                        // A second container holds Fetus C. colspan is set back to 4 because this
                        // table has just four columns.
                        script_sec.Append("<div id='table_container'>");

                        colspan = "colspan='4'";

                        if (!srexchange.PPSettings.borderlessTable)
                        {
                            script_sec.Append("<table class='sample_OB_ODD' " + border + ">");
                        }
                        else
                        {
                            script_sec.Append("<table class='sample_OB_ODD_PLAIN'>" + "<th " + colspan + " >&nbsp;&nbsp;&nbsp;&nbsp;</th>");
                        }

                        script_sec.Append(tableRowStart);
                        script_sec.Append("<th " + colspan + " >Fetus&nbsp;C</th>");
                        script_sec.Append(tableRowEnd);
                        script_sec.Append(tableRowStart);
                        script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                        script_sec.Append(tableRowEnd);

                        if (sec.subReports != null)
                        {
                            // Fetus C is matched by text, ignoring case. If it is missing or has
                            // no sub-reports, only the C header rows appear.
                            SRExchange.Report fetusCReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus C", StringComparison.CurrentCultureIgnoreCase));
                            if (fetusCReport != null && fetusCReport.subReports != null)
                            {
                                generateOBTableOdd(script_sec, fetusCReport.subReports, TableDirection.None);
                            }
                        }

                        if (srexchange.PPSettings.hasTableEndHeader && srexchange.PPSettings.MixedOB <= 0)
                        {
                            script_sec.Append(tableRowStart);
                            script_sec.Append("<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>");
                            script_sec.Append(tableRowEnd);
                            script_sec.Append(tableRowStart);
                            script_sec.Append("<th " + colspan + " >Fetus&nbsp;C</th>");
                            script_sec.Append(tableRowEnd);
                        }
                        script_sec.Append("</table></div>");
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Redraws the gestational-age section with the given id. It does nothing when the
        /// measurement table is hidden, when OB fetal mode is off, or when the id is null or empty.
        /// </summary>
        private void PrintGestationAgeWrapper(string sectionid)
        {
            if (srexchange.hideMeasurementTable)
            {
                return;
            }

            if (!srexchange.IsOBFetalMode() || String.IsNullOrEmpty(sectionid))
            {
                return;
            }
            // The section is cleared first and then filled, so the page keeps no stale table even
            // if the new table is empty.
            webBrowserInvoke("clearSection", new Object[] { sectionid });

            StringBuilder StringBuilder = new StringBuilder();
            PrintGestationAge(StringBuilder);
            // The whole GA table is sent as one HTML string together with the section id.
            webBrowserInvoke("updateSection", new Object[] { sectionid, StringBuilder.ToString() });
        }

        /// <summary>
        /// Redraws the priors section and returns the builder it filled. It returns null and
        /// changes nothing on the page when the id is empty or the measurement table is hidden.
        /// </summary>
        private StringBuilder PrintPriorsWrapper(string sectionid)
        {
            if (sectionid == "")
            {
                return null;
            }

            if (srexchange.hideMeasurementTable)
            {
                return null;
            }

            webBrowserInvoke("clearSection", new Object[] { sectionid });

            StringBuilder StringBuilder = new StringBuilder();
            PrintPriors(StringBuilder);
            string priors_1 = StringBuilder.ToString();
            // If there are no priors, a line break is sent instead of an empty string. The
            // returned builder still holds the raw, possibly empty, output.
            if (string.IsNullOrEmpty(priors_1))
            {
                priors_1 = lineBreak;
            }

            webBrowserInvoke("updateSection", new Object[] { sectionid, priors_1 });
            return StringBuilder;
        }

        /// <summary>
        /// Appends one paragraph with the selected EDD and the assigned GA. Nothing is written
        /// unless both the EDD and a non-empty assigned-GA string are present.
        /// </summary>
        private void GetHtmlOBStmt(StringBuilder script_sec, DateTime? dtEDD)
        {
            if (String.IsNullOrEmpty(srexchange.strAssignedGA) || !dtEDD.HasValue)
            {
                return;
            }

            if (dtEDD.HasValue)
            {
                script_sec.Append("<p style='margin-left:0; margin-left:2em; padding:0; line-height:0'>");

                // The EDD is formatted with dateFormat. The GA string is inserted exactly as
                // stored.
                var tempDate = dtEDD.HasValue ? dtEDD.Value.ToString(dateFormat) : null;
                string text = string.Format("The patient's <b>Selected EDD</b> is <b><i><u>{0}</u></i></b> with an <b>Assigned GA</b> of <b><i><u>{1}</u></i></b>.", tempDate, srexchange.strAssignedGA);
                script_sec.Append(text);

                script_sec.Append("</p>");
            }
        }


        /// <summary>
        /// Builds the GA DataTable from srexchange through RptTable.CreateTableGA, and
        /// GenerateHTMLTable appends its HTML to script_sec.
        /// </summary>
        private void PrintGestationAge(StringBuilder script_sec)
        {
            DataTable result = null;
            result = RptTable.CreateTableGA(srexchange);
            script_sec = GenerateHTMLTable(script_sec, result);
            return;
        }

        /// <summary>
        /// Appends the priors table from SRIOB.priorOBExam. A null list shows a message box and
        /// writes nothing. An empty list writes nothing.
        /// </summary>
        private void PrintPriors(StringBuilder script_sec)
        {
            List<OB> priorOBs = SRIOB.priorOBExam;
            if (priorOBs == null)
            {
                MessageBox.Show("OB prior exams are null!");
                return;
            }

            if (priorOBs == null || priorOBs.Count == 0)
            {
                return;
            }

            // priorsTableVersion "2" selects the per-exam biometry layout. Any other value,
            // including null, selects the legacy EFW layout.
            if (srexchange.priorsTableVersion == "2")
            {
                PrintPriorsV2(script_sec, priorOBs);
            }
            else
            {
                PrintPriorsLegacy(script_sec, priorOBs);
            }

            return;
        }

        /// <summary>
        /// Writes the version-2 priors table: one header row (Study Date, an unnamed column, GA,
        /// FW, FW%, BPD, FL, HC, AC, HC/AC), then rows from generatePriorExamTableV2 for the
        /// current plurality.
        /// </summary>
        private void PrintPriorsV2(StringBuilder script_sec, List<OB> priorOBs)
        {
            string border = "border = '1' cellpadding = '4' cellspacing = '0'";
            // Any srMode above 1 reduces the border attributes to border='1'.
            if (srMode > 1)
            {
                border = "border='1'";
            }

            script_sec.Append("<br><div id='table_container'>");
            script_sec.Append("<p class='title'>Priors: </p>");

            // Header cells are centred only in borderless mode. Bordered mode clears align.
            String align = "align=center";
            if (!srexchange.PPSettings.borderlessTable)
            {
                script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                align = string.Empty;
            }
            else
            {
                script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >");
            }

            script_sec.Append("</th>");
            script_sec.Append(tableRowStart);
            script_sec.Append("<th " + align + ">Study Date</th><th>&nbsp</th><th " + align + ">GA</th><th " + align + ">FW</th><th " + align + ">FW%</th><th " + align + ">BPD</th><th " + align + ">FL</th><th " + align + ">HC</th><th " + align + ">AC</th><th " + align + ">HC/AC</th>");
            script_sec.Append(tableRowEnd);

            generatePriorExamTableV2(script_sec, srexchange.plurality, priorOBs);
            script_sec.Append("</table></div>");
        }

        /// <summary>
        /// Writes the legacy priors table of exam date, GA, and EFW with percentile per fetus. The
        /// column count grows with plurality: 4 for one fetus, 6 for twins, 8 for triplets. Rows
        /// come from generatePriorExamTable.
        /// </summary>
        private void PrintPriorsLegacy(StringBuilder script_sec, List<OB> priorOBs)
        {
            String colspan = "colspan='6'";
            String border = "border = '1' cellpadding = '4' cellspacing = '0'";
            if (srMode > 1)
            {
                border = "border='1'";
            }

            script_sec.Append("<br><div id='table_container'>");
            script_sec.Append("<p class='title'>Priors: </p>");

            String align = "align=left";

            // For plurality 1, align is cleared only in bordered mode. In the twin and triplet
            // branches it stays "align=left" in both modes.
            if (srexchange.plurality == 1)
            {
                if (!srexchange.PPSettings.borderlessTable)
                {
                    script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                    align = string.Empty;
                }
                else
                {
                    script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >");
                }

                script_sec.Append("</th>");
                script_sec.Append(tableRowStart);
                script_sec.Append("<th " + align + " > Exam Date</th><th " + align + ">GA</th><th " + align + ">Fetus EFW</th><th " + align + ">Fetus %tile</th>");
                script_sec.Append(tableRowEnd);

                generatePriorExamTable(script_sec, srexchange.plurality, priorOBs);
                script_sec.Append("</table>");
            }
            else if (srexchange.plurality == 2)
            {
                script_sec.Append("<div id='table_container'>");

                if (!srexchange.PPSettings.borderlessTable)
                {
                    script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                }
                else
                {
                    script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >");
                }

                script_sec.Append(tableRowStart);
                // Twins have 6 columns (Exam Date, GA, and EFW plus %tile for A and B), so the
                // "Prior Exams" title spans all 6.
                script_sec.Append("<th " + colspan + ">Prior Exams</th>");
                script_sec.Append(tableRowEnd);
                script_sec.Append(tableRowStart);
                script_sec.Append("<th " + align + ">Exam Date</th><th " + align + ">GA</th><th " + align + ">Fetus A EFW</th><th " + align + ">Fetus A %tile</th>");
                script_sec.Append("<th " + align + ">Fetus B EFW</th><th " + align + ">Fetus B %tile</th>");
                script_sec.Append(tableRowEnd);

                generatePriorExamTable(script_sec, srexchange.plurality, priorOBs);

                script_sec.Append("</table>");
                script_sec.Append("</div>");
            }
            else if (srexchange.plurality == 3)
            {
                script_sec.Append("<div id='table_container'>");

                if (!srexchange.PPSettings.borderlessTable)
                {
                    script_sec.Append("<table class='sample_OB_EVEN' " + border + ">");
                }
                else
                {
                    script_sec.Append("<table class='sample_OB_EVEN_PLAIN' >");
                }

                // Triplets add two more columns for Fetus C, so the title span grows to 8.
                colspan = "colspan='8'";

                script_sec.Append(tableRowStart);
                script_sec.Append("<th " + colspan + " >Prior Exams</th>");
                script_sec.Append(tableRowEnd);
                script_sec.Append(tableRowStart);
                script_sec.Append("<th " + align + ">Exam Date</th><th " + align + ">GA</th><th " + align + ">Fetus A EFW</th><th " + align + ">Fetus A %tile</th>");
                script_sec.Append("<th " + align + ">Fetus B EFW</th><th " + align + ">Fetus B %tile</th>");
                script_sec.Append("<th " + align + ">Fetus C EFW</th><th " + align + ">Fetus C %tile</th>");
                script_sec.Append(tableRowEnd);

                generatePriorExamTable(script_sec, srexchange.plurality, priorOBs);

                script_sec.Append("</table>");
                script_sec.Append("</div>");
            }

            // Closes the outer table_container div opened at the top. The twin and triplet
            // branches close their own inner container before this.
            script_sec.Append("</div>");
        }

        /// <summary>
        /// Writes one fetus's biometry table in mixed-OB mode. fetusLowerCased is a letter such as
        /// "a", which is upper-cased for display and used for the lookup. The table's closing tags
        /// are appended here after generateMixedOBTables has run.
        /// </summary>
        private void PrintMixedOBTable(string fetusLowerCased, Report sec, StringBuilder script_sec)
        {
            string align = "align=left";
            string colspan = "colspan='4'";

            string border = "border = '1' cellpadding = '4' cellspacing = '0'";
            if (srMode > 1)
            {
                border = "border = '1' ";
            }

            if (!srexchange.PPSettings.borderlessTable)
            {
                script_sec.Append("<div><table class='sample_OB_ODD' " + border + ">");
            }
            else
            {
                script_sec.Append("<div><table class='sample_OB_ODD_PLAIN' width: 100% >");
            }

            script_sec.Append(tableRowStart);
            if (srexchange.plurality <= 1)
            {
                script_sec.Append("<th " + colspan + align + ">Fetus</th>");
            }
            else
            {
                // Example: "b" gives the header "Fetus B". With plurality 1 or less, the header is
                // just "Fetus" and the letter is ignored.
                script_sec.Append("<th " + colspan + align + ">Fetus " + fetusLowerCased.ToUpper() + "</th>");
            }
            script_sec.Append(tableRowEnd);

            script_sec.Append(tableRowStart);
            script_sec.Append("<th " + align + ">Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">Value&nbsp;&nbsp;</th><th " + align + ">GA&nbsp;&nbsp;</th><th " + align + ">%tile&nbsp;&nbsp;</th>");
            script_sec.Append(tableRowEnd);

            if (sec.subReports != null)
            {
                Report fetusReport = null;
                if (srexchange.plurality <= 1)
                {
                    fetusReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus", StringComparison.CurrentCultureIgnoreCase));
                }
                else
                {
                    // The lookup text "Fetus b" is compared ignoring case, so it matches a report
                    // titled "Fetus B".
                    fetusReport = sec.subReports.FirstOrDefault(x => x.rptText.Equals("Fetus " + fetusLowerCased, StringComparison.CurrentCultureIgnoreCase));
                }

                if (fetusReport != null && fetusReport.subReports != null)
                {
                    generateMixedOBTables(script_sec, fetusReport, fetusLowerCased.ToUpper());
                }
            }
            // These closing tags end whichever table is open last. That is either this biometry
            // table or the measurements table that generateMixedOBTables opened.
            script_sec.Append("</div></table><p>");
        }

        /// <summary>
        /// Splits a fetus report's sub-reports into biometry entries (entry types BRM or BRO),
        /// written as rows of the table the caller already opened, and all other non-note entries.
        /// The other entries go into a second "Measurements" table with two measurement/value/unit
        /// triples per row. When that second table is needed, this method closes the caller's table
        /// and leaves the new one open for the caller to close.
        /// </summary>
        private void generateMixedOBTables(StringBuilder script_sec, Report rptA, string fetus)
        {
            // A BindingList is built because generateOBTableOdd takes the same list type as the
            // sub-report collections passed to it elsewhere.
            BindingList<Report> rptBiometrySection = new BindingList<Report>(rptA.subReports.Where(rpt => rpt.linkedEntry.entryType == RptEntry.EntryType.BRM || rpt.linkedEntry.entryType == RptEntry.EntryType.BRO).ToList());

            //native biometry tables
            generateOBTableOdd(script_sec, rptBiometrySection, TableDirection.None);

            //biometry sections can have notes under them but we want to skip printing them in the OB Biometry/Priors Table. This is what this filter is for
            IEnumerable<Report> fetusMenu = rptA.subReports.Where(rpt => rpt.linkedEntry.entryType != RptEntry.EntryType.BRM && rpt.linkedEntry.entryType != RptEntry.EntryType.BRO).ToList();
            // Notes are dropped after the biometry split. An entry of any other non-biometry
            // sentence type is still printed in the measurements table.
            fetusMenu = fetusMenu.Where(rp => rp.sentenceType != Report.SentenceType.Note).ToList();

            //prefill ob table
            String colspan = "colspan='6'";
            // These border and colspan values are used only if the measurements table is opened
            // further down. colspan 6 covers two triples of three columns.
            String border = "border = '1' cellpadding = '4' cellspacing = '0'";
            if (srMode > 1)
            {
                border = "border='1'";
            }

            // The end header goes at the bottom of the biometry table, before it may be closed
            // below.
            if (srexchange.PPSettings.hasTableEndHeader)
            {
                String align = "align=left";
                script_sec.Append(tableRowStart);
                if (srexchange.plurality <= 1)
                {
                    script_sec.Append("<th colspan='4' align=left>Fetus</th>");
                }
                else
                {
                    script_sec.Append("<th colspan='4'" + align + " >Fetus " + fetus + "</th>");
                }
                script_sec.Append(tableRowEnd);

                script_sec.Append(tableRowStart);
                script_sec.Append("<th " + align + ">Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">Value&nbsp;&nbsp;</th><th " + align + ">GA&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th " + align + ">%tile&nbsp;&nbsp;</th>");
                script_sec.Append(tableRowEnd);
            }

            // With no non-biometry entries, the method returns here and leaves the biometry table
            // open, so the caller's closing tags end it.
            int countExam = fetusMenu.Count();
            if (countExam <= 0)
            {
                return;
            }

            // Ends the caller's biometry table and div, then opens a new container for the
            // measurements table.
            script_sec.Append("</table></div>" + "<br>");
            script_sec.Append("<div id='mtable_container'>");
            if (srexchange.plurality <= 1)
            {
                script_sec.Append("<p class='title'>Measurements: </p>");
            }
            else
            {
                script_sec.Append("<p class='title'>Measurements " + fetus.ToUpper() + ": </p>");
            }

            if (!srexchange.PPSettings.borderlessTable)
            {
                script_sec.Append("<div><table class='sample_OB_ODD' " + border + ">");
            }
            else
            {
                script_sec.Append("<div><table class='sample_OB_ODD_PLAIN' width: 100% >");
            }

            script_sec.Append(tableRowStart);
            if (srexchange.plurality <= 1)
            {
                script_sec.Append("<th " + colspan + " >2D/Doppler Fetus Measurements</th>");
            }
            else
            {
                script_sec.Append("<th " + colspan + " >2D/Doppler Fetus " + fetus + " Measurements</th>");
            }
            script_sec.Append(tableRowEnd);

            script_sec.Append(tableRowStart);
            // Each row holds two measurement/value/unit triples, which is why the heading triple
            // appears twice.
            script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Units</th>");
            script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Units</th>");
            script_sec.Append(tableRowEnd);

            // value is reused for each cell. An empty input or unit becomes a non-breaking space
            // so the cell keeps its height.
            String value = space;
            // Each pass consumes one or two entries: the second is taken by incrementing i inside
            // the body, and the loop increments it again. Example: with 5 entries, the rows are
            // (0,1), (2,3), and (4 plus three empty cells).
            for (int i = 0; i < countExam; i++)
            {
                var rpt = fetusMenu.ElementAt(i);

                script_sec.Append(tableRowStart);

                // note - report entry is out of range
                if (outofRange(rpt.inputValue, rpt.minRange, rpt.maxRange))
                {
                    // An out-of-range entry, as judged by outofRange on its input and its min/max
                    // range, has its name in bold. The value is bold whether or not the entry is
                    // in range.
                    script_sec.Append("<td><b>" + rpt.rptText + "</b></td>");

                    value = rpt.inputValue;
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "&nbsp";
                    }
                    script_sec.Append("<td><b>" + value + "</b></td>");
                }
                else // report entry is in range
                {
                    script_sec.Append(tableCellStart + rpt.rptText + tableCellEnd);
                    value = rpt.inputValue;
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "&nbsp";
                    }
                    script_sec.Append("<td><b>" + value + "</b></td>");
                }

                // The unit cell is never bold, whatever the range check says.
                value = rpt.unitText;
                if (string.IsNullOrEmpty(value))
                {
                    value = "&nbsp";
                }

                script_sec.Append(tableCellStart + value + tableCellEnd);


                // check the next report entry
                if (i < countExam - 1)
                {
                    // Moves to the partner entry for the right-hand triple. The loop's own
                    // increment then skips past it.
                    i++;
                    rpt = fetusMenu.ElementAt(i);

                    // next report entry is out of range
                    if (outofRange(rpt.inputValue, rpt.minRange, rpt.maxRange))
                    {
                        script_sec.Append("<td><b>" + rpt.rptText + "</b></td>");

                        value = rpt.inputValue;
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "&nbsp";
                        }
                        script_sec.Append("<td><b>" + value + "</b></td>");
                    }
                    else // next report entry is in range
                    {
                        script_sec.Append(tableCellStart + rpt.rptText + tableCellEnd);

                        value = rpt.inputValue;
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "&nbsp";
                        }
                        script_sec.Append("<td><b>" + value + "</b></td>");
                    }

                    value = rpt.unitText;
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "&nbsp";
                    }

                    script_sec.Append(tableCellStart + value + tableCellEnd);
                }
                else    // no next report entry, pad the row
                {
                    // With an odd entry count, the last row is padded with three empty cells so it
                    // keeps six columns.
                    script_sec.Append("<td></td><td></td><td></td>");
                }

                script_sec.Append(tableRowEnd);

            }

            // The end header repeats the column headings and then the title cell at the bottom of
            // the measurements table. The caller's closing tags end this table.
            if (srexchange.PPSettings.hasTableEndHeader)
            {
                script_sec.Append(tableRowStart);
                script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Units</th>");
                script_sec.Append("<th>Measurement&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Value&nbsp;&nbsp;&nbsp;&nbsp;</th><th>Units</th>");
                script_sec.Append(tableRowEnd);

                if (srexchange.plurality <= 1)
                {
                    script_sec.Append("<th " + colspan + " >2D/Doppler Fetus Measurements</th>");
                    return;
                }
                else
                {
                    script_sec.Append("<th " + colspan + " >2D/Doppler Fetus " + fetus + " Measurements</th>");
                }
            }

            return;

        }
    }
}
