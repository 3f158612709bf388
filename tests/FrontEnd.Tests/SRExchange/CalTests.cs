/*
 * Checks SrExchange's CAL (calculated) report entries and its static expression evaluator: z-score
 * formulas, formula values in report sentences, operators, formulas using the patient weight,
 * missing references and save round trips. Each template is loaded from INI text through TestIni,
 * most often TemplateTests.Echo with one line replaced.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using SrX = global::SRExchange.SrExchange;

namespace FrontEnd.Tests.SRExchange
{
    public class CalTests
    {
        public CalTests()
        {
            // xUnit runs the constructor before each test; the invariant culture makes values
            // format with '.', as the expected "140.00" and "4.20" need.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void CalFormulaWithZScoreIsEvaluated()
        {
            var srx = TestIni.Load(TemplateTests.Echo);
            // Echo's third MSMT_2D entry is ZSCORE([001]) over LVIDd 4.2; its value is that
            // z-score with two decimals.
            double z = new ZTable.ZScoreTable(srx).ZScore("LVIDd", 4.2);
            Assert.NotEqual(0, z);
            Assert.Equal(z.ToString("F2"), srx.GetRptEntry(1, 3).inputValue);
        }

        [Fact]
        public void CalSentenceReadsItsReportText()
        {
            // RWT = 2*IVSd/LVIDd = 2*0.9/4.2 = 0.4286, shown with two decimals as 0.43 in the
            // sentence.
            var srx = TestIni.Load(TemplateTests.Echo.Replace("003=CAL|O|T|L|LVIDd Z|ZSCORE([001])|||2||LVIDd Z", "003=CAL|M|T|L|RWT|2*[002]/[001]|||2||Relative wall thickness"));
            var msmt = srx.rptSections[0].report.subReports.Single();
            Assert.Contains(msmt.subReports, r => r.text == "Relative wall thickness 0.43");
        }

        /// <summary>
        /// "10%4%3" runs left to right: 10%4 = 2, then 2%3 = 2; true comparisons give 1; an unknown
        /// name like x yields 0.
        /// </summary>
        [Theory]
        [InlineData("10%4%3", 2)]
        [InlineData("7%7", 0)]
        [InlineData("DATE(2020-01-02) > DATE(2019-12-31)", 1)]
        [InlineData("0 AND 1 OR 1", 1)]
        [InlineData("x+1", 0)]
        public void ExpressionsEvaluate(string expr, double expected)
        {
            new SrX(false);
            Assert.Equal(expected, SrX.EvalExpression(expr), 6);
        }

        [Fact]
        public void CalUsingTheWeightFollowsAWeightChange()
        {
            // The file says weight 50 but patientWeight is then set to 70; the formula uses the
            // current weight, 70*2 = 140.00, not 100.
            var srx = TestIni.Load("[General]\nWeight=50\n[REPORT]\n001=SCT|O|S|MSMT_2D\n[MSMT_2D]\n001=CAL|M|T|L|Dose|$PATIENTWEIGHT$*2|||2||Dose\n");
            srx.patientWeight = 70;
            Assert.Equal("140.00", srx.GetRptEntry(1, 1).inputValue);
        }

        [Theory]
        [InlineData("[001]+[009]")]
        [InlineData("BOSTONZ([009], 2005)")]
        public void CalWithMissingReferenceHasNoValue(string formula)
        {
            // MSMT_2D has no entry 009, so any formula reading [009] leaves the value empty.
            var srx = TestIni.Load(TemplateTests.Echo.Replace("ZSCORE([001])", formula));
            Assert.True(string.IsNullOrEmpty(srx.GetRptEntry(1, 3).inputValue));
        }

        [Fact]
        public void CalModeOneSurvivesSave()
        {
            // Mode 1 (field 11) counts the missing [009] as 0.
            var srx = TestIni.Load(TemplateTests.Echo.Replace("ZSCORE([001])|||2||LVIDd Z", "[001]+[009]|||2||LVIDd Z|1"));
            string saved = Path.Combine(Path.GetDirectoryName(srx.iniFilePath), "saved.ini");
            srx.Save(true, saved);
            var back = new SrX(saved, false);
            // 4.2 + 0 = 4.20 after saving and reloading shows the mode field is written back.
            Assert.Equal("4.20", back.GetRptEntry(1, 3).inputValue);
        }
    }
}
