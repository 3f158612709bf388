using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SyroTec.Utils
{
    /// <summary>
    /// Tidies the report tables of an RTF made by the server's HTML converter: a last column that
    /// is empty in every row of a table (the spacer column of the HTML tables) is removed, and the
    /// tables get the report's border and font size. A table is a run of rows with the same number
    /// of cells and nothing but white space between them.
    /// </summary>
    public class SRI_TableColumnRemover
    {
        private static readonly Regex rowRegex = new Regex(@"\\trowd.*?\\row(?![a-z])", RegexOptions.Singleline);

        private static readonly Regex cellxRegex = new Regex(@"\\cellx-?\d+");

        private static readonly Regex cellRegex = new Regex(@"\\cell(?![a-z])");

        private static readonly Regex controlRegex = new Regex(@"\\[a-z]+-?\d* ?|\\~|[{}\s]");

        private static readonly Regex borderRegex = new Regex(@"\\clbrdr[tlbr](\\brdr[a-z]+|\\brdrw\d+|\\brdrcf\d+)*");

        private static readonly Regex fontSizeRegex = new Regex(@"\\fs\d+");

        protected bool borderlessTable;

        protected int fontsize;

        protected string htmlFileContents;

        public SRI_TableColumnRemover(bool borderless, int fontsize)
        {
            this.borderlessTable = borderless;
            this.fontsize = fontsize;
        }

        /// <summary>
        /// The HTML the RTF was made from; without a table in it the RTF is left as it is.
        /// </summary>
        public void SetHTMLFileContents(string contents)
        {
            htmlFileContents = contents;
        }

        /// <summary>
        /// Returns the tidied RTF. removedColumn tells whether a column was removed; prevRtfText and
        /// prevRtfTextToAppend then hold the last such table before and after. Tables of tabified
        /// findings keep their columns.
        /// </summary>
        public virtual string StripTableOfExtraColumn(string rtf, ref string prevRtfText, ref string prevRtfTextToAppend, out bool removedColumn, bool tabifyMode)
        {
            removedColumn = false;
            if (string.IsNullOrEmpty(rtf) || (htmlFileContents != null && !htmlFileContents.Contains("<table")))
                return rtf;

            MatchCollection rows = rowRegex.Matches(rtf);
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int i = 0;
            while (i < rows.Count)
            {
                // The rows of one table.
                List<Match> table = new List<Match> { rows[i] };
                int cells = cellRegex.Matches(rows[i].Value).Count;
                while (i + table.Count < rows.Count)
                {
                    Match next = rows[i + table.Count];
                    Match last = table[table.Count - 1];
                    if (rtf.Substring(last.Index + last.Length, next.Index - last.Index - last.Length).Trim().Length > 0 || cellRegex.Matches(next.Value).Count != cells)
                        break;
                    table.Add(next);
                }

                int start = table[0].Index;
                int end = table[table.Count - 1].Index + table[table.Count - 1].Length;
                string tableText = rtf.Substring(start, end - start);
                string newText = tableText;
                if (!tabifyMode && cells > 1 && table.TrueForAll(r => IsLastCellEmpty(r.Value)))
                {
                    newText = StripLastColumn(table, rtf, start);
                    removedColumn = true;
                    prevRtfText = tableText;
                    prevRtfTextToAppend = newText;
                }
                if (borderlessTable)
                    newText = borderRegex.Replace(newText, string.Empty);
                if (fontsize > 0)
                    newText = fontSizeRegex.Replace(newText, "\\fs" + (fontsize * 2).ToString());

                sb.Append(rtf.Substring(pos, start - pos));
                sb.Append(newText);
                pos = end;
                i += table.Count;
            }
            sb.Append(rtf.Substring(pos));
            return sb.ToString();
        }

        private static bool IsLastCellEmpty(string row)
        {
            MatchCollection cellEnds = cellRegex.Matches(row);
            MatchCollection cellDefs = cellxRegex.Matches(row);
            if (cellEnds.Count < 2 || cellDefs.Count == 0)
                return false;
            Match prev = cellEnds[cellEnds.Count - 2];
            Match last = cellEnds[cellEnds.Count - 1];
            string content = row.Substring(prev.Index + prev.Length, last.Index - prev.Index - prev.Length);
            return controlRegex.Replace(content, string.Empty).Length == 0;
        }

        /// <summary>
        /// Each row loses its last cell: the definition (from the previous \cellx on) and the
        /// content with its \cell.
        /// </summary>
        private static string StripLastColumn(List<Match> table, string rtf, int start)
        {
            StringBuilder sb = new StringBuilder();
            int pos = start;
            foreach (Match row in table)
            {
                string text = row.Value;
                MatchCollection cellEnds = cellRegex.Matches(text);
                MatchCollection cellDefs = cellxRegex.Matches(text);
                Match lastDef = cellDefs[cellDefs.Count - 1];
                int defStart = cellDefs.Count > 1 ? cellDefs[cellDefs.Count - 2].Index + cellDefs[cellDefs.Count - 2].Length : lastDef.Index;
                Match prevEnd = cellEnds[cellEnds.Count - 2];
                Match lastEnd = cellEnds[cellEnds.Count - 1];
                string stripped = text.Substring(0, defStart) + text.Substring(lastDef.Index + lastDef.Length, prevEnd.Index + prevEnd.Length - lastDef.Index - lastDef.Length) + text.Substring(lastEnd.Index + lastEnd.Length);

                sb.Append(rtf.Substring(pos, row.Index - pos));
                sb.Append(stripped);
                pos = row.Index + row.Length;
            }
            return sb.ToString();
        }
    }
}
