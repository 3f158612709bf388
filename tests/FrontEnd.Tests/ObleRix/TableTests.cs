/*
 * Writes a minimal SR template INI with one biometry section to a temporary folder and loads it
 * into SrExchange. It then checks the default biometry table that RptTable builds from it.
 */
using System;
using System.IO;
using System.Linq;
using SRExchange;
using Xunit;

namespace FrontEnd.Tests.ObleRix
{
    public class TableTests
    {
        private const string ObTemplate = @"[General]
[REPORT]
001=SCT|O|S|MSMT_BIOMETRY_0
[MSMT_BIOMETRY_0]
001=MMR|O|T|L|BPD|4.2|3.5|5.6|1|cm|BPD
[USER_PREFERENCE]
001=BRM|O|T|L|Uncheck Normals|Uncheck Normals||
";

        [Fact]
        public void NewBiometryTableHasTheColumnGroupsItsEditorReads()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "ob.ini");
            File.WriteAllText(path, ObTemplate);
            var srx = new SrExchange(path, true);

            var table = RptTable.CreateNewDefaultTable("Biometry Table", "STYLBIO", srx);

            // The editor counts the cells of each group from these labels.
            Assert.Equal(new[] { 4, 2 }, table.groupCols.Select(g => g.LabelsForDesigner.Split('~').Length));
            // The first row holds one cell per column header, so rows and headers line up.
            Assert.Equal(table.columnHeaders.Count, table.cells[0].Count);
        }
    }
}
