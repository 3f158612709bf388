/*
 * Builds small RTF tables with three cells per row and runs them through SRI_TableColumnRemover
 * and SRI_OBTableColumnRemover. A last column that is empty, or holds only a non-breaking space,
 * in every row is dropped. The column is kept when any row fills it or when the table is tabified.
 * The removers can also strip cell borders and rewrite font sizes. Strip loads a fixed one-row
 * HTML table into the remover first and passes empty previous-text buffers by ref.
 */
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.ObleRix
{
    public class ColumnRemoverTests
    {
        /// <summary>
        /// Each row defines three cells with a top border and right edges at 1000, 2000 and 3000
        /// twips, then three cell bodies; {0} to {2} are the cell texts.
        /// </summary>
        private const string Row = @"\trowd\clbrdrt\brdrs\cellx1000\clbrdrt\brdrs\cellx2000\clbrdrt\brdrs\cellx3000\pard\intbl{\ltrch {0}}\cell\pard\intbl{\ltrch {1}}\cell\pard\intbl{\ltrch {2}}\cell\row";

        private static string TableRow(string a, string b, string c)
        {
            return Row.Replace("{0}", a).Replace("{1}", b).Replace("{2}", c);
        }

        private static string Strip(SRI_TableColumnRemover remover, string rtf, out bool removed, bool tabify = false)
        {
            string prev = "";
            string prevAppend = "";
            remover.SetHTMLFileContents("<html><table><tr><td>BPD</td><td>4.2 cm</td><td>&nbsp;</td></tr></table></html>");
            return remover.StripTableOfExtraColumn(rtf, ref prev, ref prevAppend, out removed, tabify);
        }

        [Fact]
        public void EmptyLastColumnIsStrippedFromEveryRow()
        {
            string rtf = @"{\rtf1 " + TableRow("BPD", "4.2 cm", @"\~") + "\n" + TableRow("HC", "17.1 cm", "") + @"\par}";

            bool removed;
            string result = Strip(new SRI_TableColumnRemover(false, -1), rtf, out removed);

            Assert.True(removed);
            Assert.DoesNotContain(@"\cellx3000", result);
            // Two rows of two cells leave four cell separators once the third cell is gone.
            Assert.Equal(4, result.Split(new[] { @"\cell\" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("4.2 cm", result);
            Assert.Contains("17.1 cm", result);
        }

        [Fact]
        public void FilledColumnAndTabifiedTablesStay()
        {
            string rtf = @"{\rtf1 " + TableRow("BPD", "4.2 cm", "20w") + "\n" + TableRow("HC", "17.1 cm", "") + @"\par}";
            bool removed;
            Assert.Equal(rtf, Strip(new SRI_OBTableColumnRemover(), rtf, out removed));
            Assert.False(removed);

            string empty = @"{\rtf1 " + TableRow("BPD", "4.2 cm", "") + @"\par}";
            // Passing true for tabify leaves even an empty last column in place.
            Assert.Equal(empty, Strip(new SRI_OBTableColumnRemover(), empty, out removed, true));
            Assert.False(removed);
        }

        [Fact]
        public void BorderlessRemoverDropsCellBordersAndSetsTheFontSize()
        {
            string rtf = @"{\rtf1 " + TableRow(@"\fs20 BPD", "4.2 cm", "20w") + @"\par}";
            bool removed;
            string result = Strip(new SRI_TableColumnRemover(true, 9), rtf, out removed);

            Assert.DoesNotContain(@"\clbrdrt", result);
            // The constructor's 9 becomes \fs18, since RTF font sizes are counted in half-points,
            // and it replaces the \fs20 in the cell.
            Assert.Contains(@"\fs18 BPD", result);
        }
    }
}
