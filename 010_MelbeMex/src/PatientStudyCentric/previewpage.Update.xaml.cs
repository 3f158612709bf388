using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    public partial class previewpage : Page
    {
        enum MeasurementTableOutputMode
        {
            normal,
            MMR,
            Zscore
        }

        enum TableDirection
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// GetDeviceCaps indexes: logical and physical screen height in pixels.
        /// </summary>
        enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117
        }

        /// <summary>
        /// Texts of MMR entries already written as the second cell of a pair row.
        /// </summary>
        private HashSet<string> mmrSecondsPrinted = new HashSet<string>();

        public void Dispose()
        {
            Close();
            if (wbPreview != null)
            {
                wbPreview.Dispose();
            }
            if (wbPreviewSave != null)
            {
                wbPreviewSave.Dispose();
            }
        }

        /// <summary>
        /// Takes the rebuilt section lookup (after an addendum was added) and redraws the sections
        /// into the loaded page, without loading the template again as ResetPage does.
        /// </summary>
        public void ResetReportBindings(Dictionary<Report, string> rptsecLookup_in)
        {
            rptsecLookup = rptsecLookup_in;
            if (_pageLoadCompleted)
            {
                loadSection(_isSpellCheck);
            }
        }

        private void updateStudyInfo()
        {
            webBrowserInvoke("updateSection", new object[] { "idstudy", getRptStudyV2() });
        }

        private void clearSection(string sectionid)
        {
            webBrowserInvoke("clearSection", new object[] { sectionid });
        }

        /// <summary>
        /// Removes the editing links (class skipme) from the page, for reports shown read-only.
        /// </summary>
        private void Clearhref()
        {
            webBrowserInvoke("Clearhref", null);
        }

        /// <summary>
        /// Writes the images into the page container divId: "sectionimage" at the end of the
        /// report, or the containers NavigateToSource put before the findings and conclusions.
        /// Images go columnCount a row (the section's own count from GetSections), each with its
        /// label. With sortByIndex the images are ordered by sortIndex, otherwise they keep the list
        /// order (OB charts are put in front on purpose).
        /// </summary>
        private void UpdateImage(List<SRIimage> images, bool sortByIndex = false, int sectionID = 0, string divId = "sectionimage")
        {
            StringBuilder sb = new StringBuilder();
            if (images != null && images.Count > 0)
            {
                int cols = GetSections(sectionID)[0].columnCount;
                if (cols <= 0)
                {
                    cols = 1;
                }
                IEnumerable<SRIimage> ordered = sortByIndex ? images.OrderBy(im => im.sortIndex) : (IEnumerable<SRIimage>)images;
                int width = 680 / cols;
                int i = 0;
                sb.Append("<table class='images'>");
                foreach (SRIimage im in ordered)
                {
                    if (i % cols == 0)
                    {
                        sb.Append(tableRowStart);
                    }
                    sb.Append(tableCellStartCenter);
                    sb.Append("<img src='" + new Uri(Path.GetFullPath(im.path)).AbsoluteUri + "' width='" + width.ToString() + "'/>");
                    if (!string.IsNullOrEmpty(im.label))
                    {
                        sb.Append(lineBreak + encodeText(im.label));
                    }
                    sb.Append(tableCellEnd);
                    i++;
                    if (i % cols == 0)
                    {
                        sb.Append(tableRowEnd);
                    }
                }
                if (i % cols != 0)
                {
                    sb.Append(tableRowEnd);
                }
                sb.Append("</table>");
            }
            webBrowserInvoke("updateSection", new object[] { divId, sb.ToString() });
        }

        /// <summary>
        /// OB flat mode: the group's entries themselves (not the text split at separators) become
        /// the cells of the tabify table, one cell per entry with text.
        /// </summary>
        private StringBuilder ReportTabifiedConvertToTable(StringBuilder script_sec, TabifyFindingsInfo tfi, Report grp)
        {
            StringBuilder cells = new StringBuilder();
            BindingList<Report> subs = grp.GetMySubReports();
            if (subs != null)
            {
                foreach (Report sub in subs.Where(s => s.rptEnabled && !string.IsNullOrEmpty(s.text)))
                {
                    cells.Append(Report.processTextTail(processText(sub.text), false));
                    cells.Append(sepStrEntry);
                }
            }
            return ConvertToTable(cells, tfi);
        }

        #region MMR table cells

        private bool IsSecondWithinMMRPair(string rptText)
        {
            return rptText != null && mmrSecondsPrinted.Contains(rptText);
        }

        /// <summary>
        /// One entry as label and value cells; with a second entry its cells follow on the same
        /// row and it is remembered as printed.
        /// </summary>
        private void OutputMMREntryAsTableCells(StringBuilder script_sec, Report mmr, Report second = null)
        {
            OutputEntryCells(script_sec, mmr.linkedEntry, mmr.text);
            if (second != null)
            {
                OutputEntryCells(script_sec, second.linkedEntry, second.text);
                if (second.rptText != null)
                {
                    mmrSecondsPrinted.Add(second.rptText);
                }
            }
        }

        private void OutputEntryAsSecondInMMRPair(StringBuilder script_sec, RptEntry first, Report entry)
        {
            if (first != null)
            {
                OutputEntryCells(script_sec, first, first.rptText);
            }
            OutputEntryCells(script_sec, entry.linkedEntry, entry.text);
        }

        private void OutputNonMMREntry(StringBuilder script_sec, Report entry)
        {
            script_sec.Append("<td colspan='2'>" + processText(entry.text) + tableCellEnd);
        }

        private void OutputEntryCells(StringBuilder script_sec, RptEntry re, string text)
        {
            if (re == null)
            {
                script_sec.Append("<td colspan='2'>" + processText(text) + tableCellEnd);
                return;
            }
            script_sec.Append(measurementTableCellColumn + encodeText(re.menuString) + tableCellEnd);
            script_sec.Append(measurementTableCellStart + encodeText((re.inputValue + " " + re.unitRange).Trim()) + tableCellEnd);
        }

        #endregion

        #region Report tables

        private StringBuilder SetScriptForRptTableColumns(IEnumerable<Report> reportTables)
        {
            return SetScriptForRptTables(reportTables, RptTable.CreateTableV3);
        }

        private StringBuilder SetScriptForRptTableRptSection(IEnumerable<Report> reportTables)
        {
            return SetScriptForRptTables(reportTables, RptTable.CreateTableV2);
        }

        /// <summary>
        /// The HTML of each table that createTable builds with rows from the reports' tables.
        /// </summary>
        private StringBuilder SetScriptForRptTables(IEnumerable<Report> reportTables, Func<RptTable, DataTable> createTable)
        {
            StringBuilder a = new StringBuilder();
            if (srexchange.PPSettings.fullLineBreaks)
            {
                a.Append(lineBreak);
            }

            foreach (var item in reportTables)
            {
                DataTable itemTable = createTable(item.linkedTable);
                if (itemTable.Rows.Count > 0)
                {
                    a = GenerateHTMLTable(a, itemTable);
                }
            }
            return a;
        }

        /// <summary>
        /// A titled HTML table of the DataTable: a header row of the column captions (unless the
        /// report has headerless tables or every caption is empty), one row per data row, cells
        /// styled from the column's width/background/color properties and bold where the table's
        /// "format" list marks the cell; then the table's HTML footer, if any.
        /// </summary>
        private StringBuilder GenerateHTMLTable(StringBuilder a, DataTable dt)
        {
            if (dt == null)
            {
                return a;
            }

            if (!string.IsNullOrEmpty(dt.TableName))
            {
                a.Append("<p class='title'>" + (srMode == 3 ? dt.TableName.ToUpper() : dt.TableName) + ":</p>");
            }

            string tableCSS = srexchange.PPSettings.borderlessTable ? "samplecoll" : "sample";
            a.Append("<table " + (srexchange.PPSettings.borderlessTable ? rptSpacingBorderless : rptSpacing) + " class='" + tableCSS + "'>");

            List<DataColumn> columns = dt.Columns.Cast<DataColumn>().ToList();
            if (!srexchange.PPSettings.headerlessTable && columns.Exists(c => !string.IsNullOrEmpty(c.Caption)))
            {
                a.Append(tableRowStart);
                foreach (DataColumn dc in columns)
                {
                    a.Append(measurementTableHeaderOpen + TableRowStyle(dc, string.Empty) + ">" + encodeText(dc.Caption) + "</th>");
                }
                a.Append(tableRowEnd);
            }

            List<TableCellFmt> cellFmts = dt.ExtendedProperties.ContainsKey("format") ? dt.ExtendedProperties["format"] as List<TableCellFmt> : null;
            foreach (DataRow row in dt.Rows)
            {
                a.Append(tableRowStart);
                foreach (DataColumn dc in columns)
                {
                    object value = row[dc];
                    string style = string.Empty;
                    if (cellFmts != null && cellFmts.Exists(f => ReferenceEquals(f.linkedObj, value) && f.fontWeight == TableCellFmt.FontWeight.bold))
                    {
                        style = "font-weight:bold";
                    }
                    a.Append(measurementTableCellColumnOpen + TableRowStyle(dc, style) + ">" + processText(value == null ? string.Empty : value.ToString()) + tableCellEnd);
                }
                a.Append(tableRowEnd);
            }
            a.Append("</table>");

            if (dt.ExtendedProperties.ContainsKey("footerHTML"))
            {
                a.Append("<p>" + dt.ExtendedProperties["footerHTML"].ToString() + "</p>");
            }
            return a;
        }

        /// <summary>
        /// Biometry rows of one fetus: row i holds left[i] and right[i] (TableDirection Left or
        /// Right keeps only that side). A name is looked up among the entries under subReports and
        /// written as label, value with units, GA and percentile cells; a name with no entry (a
        /// label cell of the table) is written as it is.
        /// </summary>
        private void generateOBFlatBiometryTable(StringBuilder a, BindingList<Report> subReports, TableDirection direction, List<string> left, List<string> right)
        {
            List<RptEntry> entries = new List<RptEntry>();
            CollectEntries(subReports, entries);

            int rows = Math.Max(direction == TableDirection.Right ? 0 : left.Count, direction == TableDirection.Left ? 0 : right.Count);
            for (int i = 0; i < rows; i++)
            {
                a.Append(tableRowStart);
                if (direction != TableDirection.Right)
                {
                    OutputBiometryCells(a, i < left.Count ? left[i] : null, entries);
                }
                if (direction != TableDirection.Left)
                {
                    OutputBiometryCells(a, i < right.Count ? right[i] : null, entries);
                }
                a.Append(tableRowEnd);
            }
        }

        private static void CollectEntries(BindingList<Report> reports, List<RptEntry> entries)
        {
            if (reports == null)
            {
                return;
            }
            foreach (Report r in reports)
            {
                if (r.linkedEntry != null)
                {
                    entries.Add(r.linkedEntry);
                }
                CollectEntries(r.subReports, entries);
            }
        }

        private void OutputBiometryCells(StringBuilder a, string name, List<RptEntry> entries)
        {
            if (string.IsNullOrEmpty(name))
            {
                a.Append("<td colspan='4'>" + tripleSpace + tableCellEnd);
                return;
            }
            RptEntry re = entries.FirstOrDefault(e => e.menuString == name);
            if (re == null)
            {
                a.Append("<td colspan='4'>" + encodeText(name) + tableCellEnd);
                return;
            }
            a.Append(measurementTableCellColumn + encodeText(re.menuString) + tableCellEnd);
            a.Append(measurementTableCellStart + encodeText(RptTable.FormatTableCell(re, "$V$ $U$")) + tableCellEnd);
            a.Append(measurementTableCellStart + encodeText(RptTable.FormatTableCell(re, "$G$")) + tableCellEnd);
            a.Append(measurementTableCellStart + encodeText(RptTable.FormatTableCell(re, "$P$")) + tableCellEnd);
        }

        #endregion

        #region Measurement sections

        /// <summary>
        /// Measurements kept in an Outcomes table (RunMeasurementsFromDB): the section shows its
        /// title and the report's measurement table as the section's entries list them.
        /// </summary>
        private void SetScriptForSection_DBdrivenMeasurement(string sectionId, string text)
        {
            Report r = rptsecLookup.FindKeyByValue(sectionId);
            if (r == null)
            {
                return;
            }
            webBrowserInvoke("clearSection", new object[] { sectionId });
            StringBuilder sb = MeasurementTitle(r, text);
            if (!hideMeasurementTable)
            {
                MeasurementTable(sb, r);
            }
            webBrowserInvoke("updateSection", new object[] { sectionId, sb.ToString() });
        }

        /// <summary>
        /// OB fetal mode "Biometry" sections: one biometry table per fetus, the measurements of
        /// the left list beside those of the right list.
        /// </summary>
        private void SetScriptForSection_MeasurementOB(string sectionId, Report r)
        {
            webBrowserInvoke("clearSection", new object[] { sectionId });
            StringBuilder sb = MeasurementTitle(r, r.text);
            if (!hideMeasurementTable)
            {
                List<Report> fetuses = r.subReports == null ? new List<Report>() :
                    r.subReports.Where(s => s.rptText != null && s.rptText.StartsWith("Fetus", StringComparison.CurrentCultureIgnoreCase)).ToList();
                if (fetuses.Count == 0)
                {
                    fetuses.Add(r);
                }
                foreach (Report fetus in fetuses)
                {
                    if (fetus != r)
                    {
                        sb.Append("<p class='title'>" + encodeText(fetus.rptText) + ":</p>");
                    }
                    sb.Append("<table " + (srexchange.PPSettings.borderlessTable ? rptSpacingBorderless : rptSpacing) + " class='" + (srexchange.PPSettings.borderlessTable ? "samplecoll" : "sample") + "'>");
                    generateOBFlatBiometryTable(sb, fetus.subReports, TableDirection.None, _LeftSideMeasurements, _RightSideMeasurements);
                    sb.Append("</table>");
                }
            }
            webBrowserInvoke("updateSection", new object[] { sectionId, sb.ToString() });
        }

        /// <summary>
        /// The generic measurement section: title with its to-do tag and the Expand/Collapse link,
        /// then (unless collapsed) the table of measurements, in MMR pairs when the report asks for
        /// MMR output.
        /// </summary>
        private void SetScriptForSection_Measurement(Report r)
        {
            if (!rptsecLookup.ContainsKey(r))
            {
                return;
            }
            string sectionId = rptsecLookup[r];
            webBrowserInvoke("clearSection", new object[] { sectionId });
            StringBuilder sb = MeasurementTitle(r, r.text);
            if (!hideMeasurementTable)
            {
                MeasurementTable(sb, r);
            }
            webBrowserInvoke("updateSection", new object[] { sectionId, sb.ToString() });
        }

        private StringBuilder MeasurementTitle(Report r, string text)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(lineBreak);
            string label = srMode > 1 ? text.ToUpper() : text;
            sb.Append("<p class='title'>" + label + ": ");
            if (measurementTag.ContainsKey(r.text))
            {
                sb.Append(measurementTag[r.text]);
            }
            sb.Append("<a id='" + r.text + "' href='#' onclick='todoclick(this.id); return false;' class='skipme'>");
            if (r.subReports == null || r.subReports.Count == 0)
            {
                sb.Append("[To Do]");
            }
            sb.Append("</a>&nbsp;" + measurementC_E + "</p>");
            return sb;
        }

        private void MeasurementTable(StringBuilder sb, Report r)
        {
            List<Report> rows = new List<Report>();
            if (r.subReports != null)
            {
                foreach (Report grp in r.subReports)
                {
                    if (grp.subReports == null)
                    {
                        if (grp.linkedEntry != null && grp.rptEnabled)
                            rows.Add(grp);
                        continue;
                    }
                    rows.AddRange(grp.GetMySubReports().Where(e => e.rptEnabled && e.linkedEntry != null && !string.IsNullOrEmpty(e.text)));
                }
            }
            if (rows.Count == 0)
            {
                return;
            }

            sb.Append("<table " + (srexchange.PPSettings.borderlessTable ? rptSpacingBorderless : rptSpacing) + " class='" + (srexchange.PPSettings.borderlessTable ? "samplecoll" : "sample") + "'>");
            if (tableOutputMode == MeasurementTableOutputMode.MMR)
            {
                mmrSecondsPrinted.Clear();
                OutputMMRStyleSingleTable(rows, sb);
            }
            else
            {
                if (!srexchange.PPSettings.headerlessTable)
                {
                    sb.Append(tableRowStart + measurementTableHeaderClosed + "Measurement</th>" + measurementTableHeaderClosed + "Value</th>" + measurementTableHeaderClosed + encodeText(_range_header) + "</th>" + tableRowEnd);
                }
                foreach (Report e in rows)
                {
                    RptEntry re = e.linkedEntry;
                    sb.Append(tableRowStart);
                    sb.Append(measurementTableCellColumn + encodeText(re.menuString) + tableCellEnd);
                    string value = encodeText((re.inputValue + " " + re.unitRange).Trim());
                    if (re.IsOutOfRange() != 0)
                    {
                        value = "<b>" + value + "</b>";
                    }
                    sb.Append(measurementTableCellStart + value + tableCellEnd);
                    sb.Append(measurementTableCellStart + encodeText(re.GetRangeText()) + tableCellEnd);
                    sb.Append(tableRowEnd);
                }
            }
            sb.Append("</table>");
        }

        #endregion

        #region Gestational age and priors

        /// <summary>
        /// With tables hidden or outside fetal mode this returns before clearing, so the section
        /// keeps its previous content.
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
            webBrowserInvoke("clearSection", new Object[] { sectionid });

            StringBuilder sb = new StringBuilder();
            PrintGestationAge(sb);
            webBrowserInvoke("updateSection", new Object[] { sectionid, sb.ToString() });
        }

        /// <summary>
        /// Returns null when the section id is empty or tables are hidden. An empty priors table
        /// goes to the page as a single line break.
        /// </summary>
        private StringBuilder PrintPriorsWrapper(string sectionid)
        {
            if (sectionid == "" || srexchange.hideMeasurementTable)
            {
                return null;
            }

            webBrowserInvoke("clearSection", new Object[] { sectionid });

            StringBuilder sb = new StringBuilder();
            PrintPriors(sb);
            string priors_1 = sb.ToString();
            if (string.IsNullOrEmpty(priors_1))
            {
                priors_1 = lineBreak;
            }

            webBrowserInvoke("updateSection", new Object[] { sectionid, priors_1 });
            return sb;
        }

        private void PrintGestationAge(StringBuilder script_sec)
        {
            GenerateHTMLTable(script_sec, RptTable.CreateTableGA(srexchange));
        }

        /// <summary>
        /// The prior OB exams of this pregnancy (loaded by SRIOB), in the layout the report's
        /// priors table version asks for; nothing when there are none.
        /// </summary>
        private void PrintPriors(StringBuilder script_sec)
        {
            List<ZTable.OB> priorOBs = SRIOB.priorOBExam;
            if (priorOBs == null || priorOBs.Count == 0)
            {
                return;
            }
            GenerateHTMLTable(script_sec, RptTable.CreateTableGAPrior(srexchange, priorOBs));
        }

        #endregion
    }
}
