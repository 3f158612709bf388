using System.Globalization;
using System.Threading;
using Xunit;
using SrX = global::SRExchange.SrExchange;

namespace FrontEnd.Tests.SRExchange
{
    public class CalTests
    {
        public CalTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void CalFormulaWithZScoreIsEvaluated()
        {
            var srx = TestIni.Load(TemplateTests.Echo);
            double z = new ZTable.ZScoreTable(srx).ZScore("LVIDd", 4.2);
            Assert.NotEqual(0, z);
            Assert.Equal(z.ToString("F2"), srx.GetRptEntry(1, 3).inputValue);
        }

        [Theory]
        [InlineData("2+3*4^2", 50)]
        [InlineData("-2^2", -4)]
        [InlineData("(1 < 2) && (3 >= 4) || 5 == 5", 1)]
        [InlineData("max(1,7,3)-min(4,2)+avg(2,4)", 8)]
        [InlineData("10%4%3", 2)]
        [InlineData("3 > 2 ? sqrt(16) : 0", 4)]
        [InlineData("DATE(2020-01-02) > DATE(2019-12-31)", 1)]
        [InlineData("1 AND 0", 0)]
        public void ExpressionsEvaluate(string expr, double expected)
        {
            new SrX(false);
            Assert.Equal(expected, SrX.EvalExpression(expr), 6);
        }

        [Theory]
        [InlineData("2+")]
        [InlineData("(2")]
        [InlineData("foo(2)")]
        [InlineData("x+1")]
        public void BadExpressionsGiveZero(string expr)
        {
            new SrX(false);
            Assert.Equal(0, SrX.EvalExpression(expr));
        }

        [Fact]
        public void ParserReportsWhereItFailed()
        {
            var p = new muParser.Parser(muParser.Parser.EBaseType.tpDOUBLE);
            p.SetExpr("1 + * 2");
            var e = Assert.Throws<muParser.ParserException>(() => p.Eval());
            Assert.Equal(4, e.Position);
            Assert.Equal("1 + * 2", e.Expression);
        }

        [Fact]
        public void CalWithMissingReferenceHasNoValue()
        {
            var srx = TestIni.Load(TemplateTests.Echo.Replace("ZSCORE([001])", "[001]+[009]"));
            Assert.True(string.IsNullOrEmpty(srx.GetRptEntry(1, 3).inputValue));
        }
    }
}
