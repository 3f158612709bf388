using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Controls;
using System.Windows.Navigation;
using SRExchange;
using SyroTec.Common;
using ZTable;

namespace ObleRix
{
    /// <summary>
    /// The designer's preview of a template: the filled copy's report as one HTML page in a
    /// browser, one div per section label of rptsecLookup. The page's script functions
    /// clearSection and updateSection let a section be drawn again (spell check, word
    /// replacement); the page calls back through ObjectForScriptingHelper. The page is also kept
    /// beside the template as "&lt;template&gt;_SRD.html", the file "Save as RTF" converts.
    /// </summary>
    public partial class previewpage : Page, IPreviewPage
    {
        enum TableDirection
        {
            None,
            Left,
            Right
        }

        private const string tableCellStart = "<td>";
        private const string tableCellEnd = "</td>";
        private const string tableRowStart = "<tr>";
        private const string tableRowEnd = "</tr>";
        private const string lineBreak = "<br>";
        private const string space = "&nbsp;";

        public SrExchange srexchange { get; private set; }

        public Dictionary<Report, string> rptsecLookup { get; private set; }

        public int _selectedLogo { get; set; }

        public List<string> igNoreList { get; } = new List<string>();

        public bool _isSpellCheck { get; set; }

        /// <summary>
        /// 1 for the original style sheet, 2 for "osis" (or none), 3 for "v3"; the tables drop
        /// cell padding from 2 on and borders at 3.
        /// </summary>
        private int srMode = 1;

        private string dateFormat = string.Empty;

        private StudyClass hc;

        private List<string> logos;

        private PreviewOptions previewOpt;

        private bool pageLoadCompleted = false;

        public previewpage()
        {
            InitializeComponent();
        }

        public previewpage(StudyClass hc_in, SrExchange srexchange_in, Dictionary<Report, string> rptsecLookup_in, List<string> logos_in, PreviewOptions previewOpt_in) : this()
        {
            hc = hc_in;
            srexchange = srexchange_in;
            rptsecLookup = rptsecLookup_in;
            logos = logos_in ?? new List<string>();
            previewOpt = previewOpt_in;
            _isSpellCheck = srexchange.designerSpellCheckMode;
            _selectedLogo = srexchange.selectedLogo ?? 0;
            dateFormat = Functions.GetDateFormatMask(SyroTec.Settings.settings.DateFormatIndex);

            if (string.IsNullOrEmpty(srexchange.styleSheet) || srexchange.styleSheet.Equals("osis", StringComparison.CurrentCultureIgnoreCase))
                srMode = 2;
            else if (srexchange.styleSheet.Equals("v3", StringComparison.CurrentCultureIgnoreCase))
                srMode = 3;

            string html = BuildPage();
            // The preview works on "<template>_SRDtmp.ini"; the page goes beside the template.
            string htmlFile = Path.Combine(Path.GetDirectoryName(srexchange.iniFilePath), Path.GetFileNameWithoutExtension(srexchange.iniFilePath).Replace("_SRDtmp", string.Empty) + "_SRD.html");
            File.WriteAllText(htmlFile, html);
            wbPreview.ObjectForScripting = new ObjectForScriptingHelper(this);
            wbPreview.NavigateToString(html);
        }

        private void wbPreview_LoadCompleted(object sender, NavigationEventArgs e)
        {
            pageLoadCompleted = true;
        }

        public void Close()
        {
            pageLoadCompleted = false;
            wbPreview.Dispose();
        }

        /// <summary>
        /// False before the page has loaded or when the script call fails.
        /// </summary>
        private bool webBrowserInvoke(string scriptName, object[] objects)
        {
            if (!pageLoadCompleted)
                return false;
            try
            {
                wbPreview.InvokeScript(scriptName, objects);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Draws the section of this report again, with every report that shares its label.
        /// </summary>
        public void updateSection(RptBase rptBase)
        {
            Report rpt = rptBase as Report;
            string sectionid;
            if (rpt == null || !rptsecLookup.TryGetValue(rpt, out sectionid))
                return;
            // Gestational age and priors are drawn again by their own wrappers.
            if (rpt.secType == RptSection.SectType.ga)
            {
                PrintGestationAgeWrapper(sectionid);
                return;
            }
            if (rpt.secType == RptSection.SectType.priors)
            {
                PrintPriorsWrapper(sectionid);
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<Report, string> kv in rptsecLookup.Where(kv => kv.Value == sectionid))
            {
                PrintSection(sb, kv.Key);
            }
            webBrowserInvoke("clearSection", new object[] { sectionid });
            webBrowserInvoke("updateSection", new object[] { sectionid, sb.ToString() });
        }

        private string BuildPage()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head><meta http-equiv='X-UA-Compatible' content='IE=edge'/>");
            sb.Append("<style>.title{font-weight:bold} table{border-collapse:collapse}</style>");
            sb.Append("<script>function clearSection(id){document.getElementById(id).innerHTML='';}");
            sb.Append("function updateSection(id,html){document.getElementById(id).innerHTML+=html;}</script>");
            sb.Append("</head><body>");

            // The style of the report: the selected logo heads the page.
            if (previewOpt.rbSRIStyle.IsChecked == true && logos.Count > 0)
            {
                int logo = _selectedLogo >= 0 && _selectedLogo < logos.Count ? _selectedLogo : 0;
                sb.Append("<img src='" + new Uri(logos[logo]).AbsoluteUri + "'/>");
            }
            if (previewOpt.chkShowHeader.IsChecked == true)
            {
                PrintHeader(sb);
            }

            foreach (string sectionid in rptsecLookup.Values.Distinct())
            {
                sb.Append("<div id='" + sectionid + "'>");
                foreach (KeyValuePair<Report, string> kv in rptsecLookup.Where(kv => kv.Value == sectionid))
                {
                    PrintSection(sb, kv.Key);
                }
                sb.Append("</div>");
            }

            if (previewOpt.chkShowSignCC.IsChecked == true)
            {
                sb.Append("<p><b>Electronically signed by</b> " + encodeText(hc.ReadingMD) + " " + DateTime.Now.ToString(dateFormat) + "</p>");
                sb.Append("<p><b>CC:</b> " + encodeText(hc.ReferMD) + "</p>");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }

        private void PrintHeader(StringBuilder sb)
        {
            sb.Append("<table>");
            PrintHeaderRow(sb, "Patient", hc.Lastname + ", " + hc.Firstname + " " + hc.MI, "MRN", hc.MRN);
            PrintHeaderRow(sb, "Birth Date", hc.BirthDate.ToString(dateFormat), "Sex", hc.Sex);
            PrintHeaderRow(sb, "Study Date", srexchange.studyDate.ToString(dateFormat), "Accession", hc.Accession);
            PrintHeaderRow(sb, "Reading", hc.ReadingMD, "Referring", hc.ReferMD);
            PrintHeaderRow(sb, "Tech/Sono", srexchange.technician, "Location", srexchange.patientLocation);
            if (srexchange.PPSettings.headerIncludesHWBSA)
            {
                PrintHeaderRow(sb, "Height", srexchange.patientHeight.ToString(), "Weight", srexchange.patientWeight.ToString());
                PrintHeaderRow(sb, "BSA", srexchange.BSA.ToString(), "BP", srexchange.patientBP);
            }
            sb.Append("</table>");
        }

        private void PrintHeaderRow(StringBuilder sb, string label1, string value1, string label2, string value2)
        {
            sb.Append(tableRowStart + "<td><b>" + label1 + ":</b></td>" + tableCellStart + encodeText(value1) + tableCellEnd);
            sb.Append("<td><b>" + label2 + ":</b></td>" + tableCellStart + encodeText(value2) + tableCellEnd + tableRowEnd);
        }

        /// <summary>
        /// One report of a section: biometry, gestational age and priors get their OB tables, a
        /// report table its cells, any other section its title and sentences group by group.
        /// Measurements are left out when the options say so.
        /// </summary>
        private void PrintSection(StringBuilder sb, Report sec)
        {
            if (previewOpt.chkShowMeasurements.IsChecked != true && sec.secType == RptSection.SectType.measurment)
                return;

            if (srexchange.mainOB != null && sec.linkedRptBase == srexchange.mainOB)
            {
                PrintBiometry(sb, sec);
            }
            else if (sec.secType == RptSection.SectType.ga)
            {
                PrintGestationAge(sb);
                GetHtmlOBStmt(sb, srexchange.AssignedEDD);
            }
            else if (sec.secType == RptSection.SectType.priors)
            {
                PrintPriors(sb);
            }
            else if (sec.linkedTable != null)
            {
                GenerateHTMLTable(sb, RptTable.CreateTableV1(sec.linkedTable));
            }
            else if (sec.subReports != null && sec.subReports.Count > 0)
            {
                sb.Append("<p class='title'>" + encodeText(sec.rptText) + ": </p><p>");
                string separator = previewOpt.chkLineBreakMode.IsChecked == true ? lineBreak : " ";
                foreach (Report grp in sec.subReports)
                {
                    if (grp.subReports != null && grp.subReports.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(grp.rptText))
                            sb.Append("<b>" + processText(grp.rptText) + ": </b>");
                        sb.Append(string.Join(" ", grp.subReports.Select(r => processText(r.text))));
                    }
                    else
                    {
                        sb.Append(processText(grp.text));
                    }
                    sb.Append(separator);
                }
                sb.Append("</p>");
            }
        }

        private string encodeText(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// In spell check mode the words the speller does not know are marked (the page calls
        /// Spell_Check on them); otherwise the text is only encoded.
        /// </summary>
        private string processText(string text)
        {
            if (_isSpellCheck && !string.IsNullOrEmpty(text))
                return SpellCheckFunc.highlightSpellingCheck(text, igNoreList);
            return encodeText(text);
        }

        /// <summary>
        /// Saves the page as RTF through the server's converter, then rewrites the RTF as the
        /// report needs (tables, logo).
        /// </summary>
        public bool getHTMLConvertRtf(string htmlfile, string rtffile)
        {
            IRTFProvider provider = new JalmetixDirectRTFProvider(srexchange.IsOBFetalMode(), srexchange.PPSettings.MixedOB > 0,
                srexchange.PPSettings.borderlessTable, srexchange.measurementTableFontSize, srexchange.tabifyFindings != null);
            if (!provider.VerifyServerSupport(htmlfile, rtffile))
                return false;
            string logo = logos.Count > 0 ? logos[_selectedLogo >= 0 && _selectedLogo < logos.Count ? _selectedLogo : 0] : string.Empty;
            provider.ConvertHTMtoRTF(htmlfile, rtffile, logo);
            provider.SimplifyRTF(rtffile);
            return File.Exists(rtffile);
        }

        /// <summary>
        /// A value outside its normal range; a value or bound that is not a number does not count.
        /// </summary>
        private bool outofRange(string value, string min, string max)
        {
            double v;
            double bound;
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out v))
                return false;
            if (double.TryParse(min, NumberStyles.Float, CultureInfo.CurrentCulture, out bound) && v < bound)
                return true;
            if (double.TryParse(max, NumberStyles.Float, CultureInfo.CurrentCulture, out bound) && v > bound)
                return true;
            return false;
        }

        /// <summary>
        /// The four cells of one biometry entry: name (bold out of range), value with units, GA
        /// and percentile; four empty cells without an entry.
        /// </summary>
        private void PrintBiometryCells(StringBuilder sb, Report rpt)
        {
            RptEntry re = rpt != null ? rpt.linkedEntry : null;
            if (re == null)
            {
                sb.Append("<td></td><td></td><td></td><td></td>");
                return;
            }
            string name = encodeText(rpt.rptText);
            if (outofRange(rpt.inputValue, rpt.minRange, rpt.maxRange))
                name = "<b>" + name + "</b>";
            sb.Append(tableCellStart + name + tableCellEnd);
            sb.Append(tableCellStart + encodeText(RptTable.FormatTableCell(re, "$V$ $U$")) + tableCellEnd);
            sb.Append(tableCellStart + encodeText(RptTable.FormatTableCell(re, "$G$")) + tableCellEnd);
            sb.Append(tableCellStart + encodeText(RptTable.FormatTableCell(re, "$P$")) + tableCellEnd);
        }

        /// <summary>
        /// One fetus, a row per entry; Left or Right puts it in that half of a two-fetus table.
        /// </summary>
        private void generateOBTableOdd(StringBuilder sb, BindingList<Report> subReports, TableDirection direction)
        {
            foreach (Report rpt in subReports.Where(r => r.linkedEntry != null))
            {
                sb.Append(tableRowStart);
                if (direction == TableDirection.Right)
                    PrintBiometryCells(sb, null);
                PrintBiometryCells(sb, rpt);
                if (direction == TableDirection.Left)
                    PrintBiometryCells(sb, null);
                sb.Append(tableRowEnd);
            }
        }

        /// <summary>
        /// Two fetuses side by side, row i holding entry i of each; the shorter side is padded.
        /// </summary>
        private void generateOBTableEven(StringBuilder sb, BindingList<Report> fetusA, BindingList<Report> fetusB, int countA, int countB)
        {
            for (int i = 0; i < Math.Max(countA, countB); i++)
            {
                sb.Append(tableRowStart);
                PrintBiometryCells(sb, i < countA ? fetusA[i] : null);
                PrintBiometryCells(sb, i < countB ? fetusB[i] : null);
                sb.Append(tableRowEnd);
            }
        }

        /// <summary>
        /// Flat mode: each fetus of the biometry section gets its own titled table.
        /// </summary>
        private void PrintBiometryOBFlat(StringBuilder sb, Report sec)
        {
            if (sec.subReports == null)
                return;
            foreach (Report fetus in sec.subReports.Where(f => f.subReports != null && f.subReports.Count > 0))
            {
                sb.Append("<p class='title'>" + encodeText(fetus.rptText) + ": </p>");
                sb.Append("<table " + (srMode == 3 ? string.Empty : "border='1'") + ">");
                sb.Append(tableRowStart + "<th>Measurement</th><th>Value</th><th>GA</th><th>%tile</th>" + tableRowEnd);
                generateOBTableOdd(sb, fetus.subReports, TableDirection.None);
                sb.Append("</table>");
            }
        }

        /// <summary>
        /// A titled table of the DataTable's columns and rows; nothing for null.
        /// </summary>
        private StringBuilder GenerateHTMLTable(StringBuilder sb, DataTable dt)
        {
            if (dt == null)
                return sb;
            if (!string.IsNullOrEmpty(dt.TableName))
                sb.Append("<p class='title'>" + encodeText(dt.TableName) + ":</p>");
            sb.Append("<table " + (srexchange.PPSettings.borderlessTable || srMode == 3 ? string.Empty : "border='1'") + ">");
            if (!srexchange.PPSettings.headerlessTable)
            {
                sb.Append(tableRowStart);
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append("<th>" + encodeText(dc.Caption) + "</th>");
                }
                sb.Append(tableRowEnd);
            }
            foreach (DataRow row in dt.Rows)
            {
                sb.Append(tableRowStart);
                foreach (DataColumn dc in dt.Columns)
                {
                    sb.Append(tableCellStart + encodeText(row[dc] == null ? string.Empty : row[dc].ToString()) + tableCellEnd);
                }
                sb.Append(tableRowEnd);
            }
            sb.Append("</table>");
            return sb;
        }

        /// <summary>
        /// Prior exams, legacy layout: exam date and GA, then EFW and percentile of each fetus.
        /// </summary>
        private void generatePriorExamTable(StringBuilder sb, int plurality, List<OB> priorOBs)
        {
            foreach (OB ob in priorOBs)
            {
                sb.Append(tableRowStart);
                sb.Append(tableCellStart + ob.StudyDate.ToString(dateFormat) + tableCellEnd);
                sb.Append(tableCellStart + FormatValue(ob.AssignedGA) + tableCellEnd);
                sb.Append(tableCellStart + FormatValue(ob.EFW_A) + tableCellEnd + tableCellStart + FormatValue(ob.EFW_Percent_A) + tableCellEnd);
                if (plurality > 1)
                    sb.Append(tableCellStart + FormatValue(ob.EFW_B) + tableCellEnd + tableCellStart + FormatValue(ob.EFW_Percent_B) + tableCellEnd);
                if (plurality > 2)
                    sb.Append(tableCellStart + FormatValue(ob.EFW_C) + tableCellEnd + tableCellStart + FormatValue(ob.EFW_Percent_C) + tableCellEnd);
                sb.Append(tableRowEnd);
            }
        }

        /// <summary>
        /// Prior exams, version 2: one row per exam and fetus with the ten columns of the header
        /// (study date, fetus, GA, FW, FW%, BPD, FL, HC, AC, HC/AC).
        /// </summary>
        private void generatePriorExamTableV2(StringBuilder sb, int plurality, List<OB> priorOBs)
        {
            foreach (OB ob in priorOBs)
            {
                for (int f = 0; f < Math.Max(1, Math.Min(plurality, 3)); f++)
                {
                    sb.Append(tableRowStart);
                    sb.Append(tableCellStart + (f == 0 ? ob.StudyDate.ToString(dateFormat) : space) + tableCellEnd);
                    sb.Append(tableCellStart + (plurality > 1 ? ((char)('A' + f)).ToString() : space) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.GAbyUS_A : f == 1 ? ob.GAbyUS_B : ob.GAbyUS_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.EFW_A : f == 1 ? ob.EFW_B : ob.EFW_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.EFW_Percent_A : f == 1 ? ob.EFW_Percent_B : ob.EFW_Percent_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.BPD_A : f == 1 ? ob.BPD_B : ob.BPD_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.FL_A : f == 1 ? ob.FL_B : ob.FL_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.HC_A : f == 1 ? ob.HC_B : ob.HC_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.AC_A : f == 1 ? ob.AC_B : ob.AC_C) + tableCellEnd);
                    sb.Append(tableCellStart + FormatValue(f == 0 ? ob.HC_AC_Ratio_A : f == 1 ? ob.HC_AC_Ratio_B : ob.HC_AC_Ratio_C) + tableCellEnd);
                    sb.Append(tableRowEnd);
                }
            }
        }

        private static string FormatValue(float? value)
        {
            return value.HasValue ? value.Value.ToString("0.##") : space;
        }
    }
}
