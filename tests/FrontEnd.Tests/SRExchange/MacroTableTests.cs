/*
 * Tests of macro expansion and report table parsing on templates loaded through TestIni.Load, with
 * no server involved.
 */
using System.Linq;
using SRExchange;
using Xunit;

namespace FrontEnd.Tests.SRExchange
{
    public class MacroTableTests
    {
        [Fact]
        public void MacrosExpandWithoutServer()
        {
            var srx = TestIni.Load(@"[General]
BSA=1.8
[Macro000]
LIMIT=2+3
[Macro_TRANSLATION]
LIMIT=$LIMIT$>4|$LIMIT$<=4~high|low
");
            // LIMIT evaluates to 2 + 3 = 5. The translation lists conditions before '~' and
            // results after it, so 5 > 4 picks "high".
            Assert.Equal("limit high", srx.dbMacro.ExpandMacros("limit $LIMIT$"));
            // $BSA$ takes the value from the General section.
            Assert.Equal("BSA 1.8 m2", srx.dbMacro.ExpandMacros("BSA $BSA$ m2"));
        }

        [Fact]
        public void ReportTableIsParsed()
        {
            var srx = TestIni.Load(TemplateTests.Echo + @"[TBL_Left_Ventricle]
001=COL|||STYL001|Measurement~Value
002=TRW||||001^001~001^002|$L$~$V$ $U$
Location=001
");
            RptTable table = srx.rptTables.Single();
            // The TBL_ prefix is dropped and underscores become spaces.
            Assert.Equal("Left Ventricle", table.tableName);
            Assert.Equal(new[] { "Measurement", "Value" }, table.columnHeaders);
            var row = table.cells.Values.Single();
            // Cell reference "001^001" resolves to the entry returned by GetRptEntry(1, 1). The
            // row's last field is split on '~' into per-cell formats.
            Assert.Same(srx.GetRptEntry(1, 1), row[0].obj);
            Assert.Equal("$V$ $U$", row[1].format);
            Assert.Equal(1, RptTable.CreateTableV1(table).Rows.Count);
        }
    }
}
