/*
 * Loads the Echo template and smaller INI texts into SrExchange and checks loading, saving back,
 * report sentences, hide specs, rules and addenda. Entry lines are split on '|' and sub-fields on
 * '^'. REPORT lists the sections in order, and GetRptEntry(section, entry) counts both from 1.
 * Many tests save to saved.ini beside the loaded file and reload it with a new SrExchange or a
 * bare Ini, so a field passes only if it survives the round trip.
 */
using System.IO;
using System.Linq;
using SRExchange;
using Xunit;

namespace FrontEnd.Tests.SRExchange
{
    public class TemplateTests
    {
        /// <summary>
        /// Section 1 is measurements (two measured values and a CAL); section 2 is a finding with
        /// one two-choice entry.
        /// </summary>
        internal const string Echo = @"[General]
BSA=1.8
Misc1=Rhythm
MiscVal1=sinus
MiscValList1=sinus||paced
[REPORT]
001=SCT|O|S|MSMT_2D
002=SCT|O|S|FNDG_Left_Ventricle
[MSMT_2D]
001=MMR|O|T|L|LVIDd|4.2|3.5|5.6|1|cm|LV diastolic diameter
002=MMR|O|T|L|IVSd|0.9|0.6|1.1|1|cm|Septum
003=CAL|O|T|L|LVIDd Z|ZSCORE([001])|||2||LVIDd Z
[FNDG_Left_Ventricle]
001=BRM|O|T|L|Size|size is^Cavity|1|2|normal|dilated
";

        [Fact]
        public void TemplateLoadsAndSavesBack()
        {
            var srx = TestIni.Load(Echo);
            string saved = Path.Combine(Path.GetDirectoryName(srx.iniFilePath), "saved.ini");
            srx.Save(true, saved);

            var back = new global::SRExchange.SrExchange(saved, false);
            Assert.Equal(srx.rptSections.Select(s => s.section), back.rptSections.Select(s => s.section));
            // A section loaded with "S" in its third field is written back with "U".
            Assert.Equal("SCT|O|U|FNDG_Left_Ventricle", back.iniFile.GetValue("002", "REPORT"));
            var lvid = back.GetRptEntry(1, 1);
            Assert.Equal("4.2", lvid.inputValue);
            Assert.Equal("cm", lvid.unitRange);
            // Range text is built from the low and high fields plus the unit.
            Assert.Equal("[ 3.5 - 5.6 ] cm", lvid.GetRangeText());
            // MiscValList1 split on '|' keeps the empty middle item.
            Assert.Equal(new[] { "sinus", "", "paced" }, back.customHdrValList.Single());
            var size = back.GetRptEntry(2, 1);
            // In "size is^Cavity" the part after '^' is the group name.
            Assert.Equal("Cavity", size.groupName);
            // The selection field "1" picks the first choice, "normal".
            Assert.Equal("normal", size.rptSubEntries.Single(s => s.selected).menuString);
            // AddSubEntry splits "menu^report text" at '^'.
            var added = size.AddSubEntry("enlarged^is enlarged");
            Assert.Equal("enlarged", added.menuString);
            Assert.Equal("is enlarged", added.rptText);
        }

        [Fact]
        public void SelectedEntriesBecomeReportSentences()
        {
            var srx = TestIni.Load(Echo);
            var finding = srx.rptSections.Single(s => s.section.StartsWith("FNDG")).report;
            var section = finding.subReports.Single();
            // The FNDG_ prefix and underscores give way to the display name "Left Ventricle".
            Assert.Equal("Left Ventricle", section.rptText);
            var group = section.subReports.Single();
            Assert.Equal("Cavity", group.rptText);
            // The sentence is the entry's text followed by the selected choice.
            Assert.Equal("size is normal", group.subReports.Single().text);

            // Deselecting Septum drops its sentence; LVIDd's stays as description, value and unit.
            srx.GetRptEntry(1, 2).selected = false;
            var msmt = srx.rptSections[0].report.subReports.Single();
            Assert.DoesNotContain(msmt.subReports, r => r.text.StartsWith("Septum"));
            Assert.Contains(msmt.subReports, r => r.text == "LV diastolic diameter 4.2 cm");
        }

        [Fact]
        public void FindingImagesSurviveSave()
        {
            var srx = TestIni.Load(Echo + "[SNIPPETS_Left_Ventricle]\nImage00=lv.jpg\nImagesPerRow=2\n");
            string saved = Path.Combine(Path.GetDirectoryName(srx.iniFilePath), "saved.ini");
            srx.Save(true, saved);

            var back = new Ini(saved);
            Assert.Equal("lv.jpg", back.GetValue("Image00", "SNIPPETS_Left_Ventricle"));
            Assert.Equal("2", back.GetValue("ImagesPerRow", "SNIPPETS_Left_Ventricle"));
            // The SNIPPETS section keeps its underscore name rather than the spaced display name.
            Assert.DoesNotContain("SNIPPETS_Left Ventricle", back.GetSections());
        }

        [Fact]
        public void HideSpecEntryRemovesOnlyThatNumber()
        {
            var srx = TestIni.Load(Echo);
            // Removing "1" takes out only the whole item 1; the "1" inside 12 stays.
            srx.iniFile.WriteValue("001", "HIDE_001", "1^12^3|");
            srx.RemoveHideSpecEntry("001", "1");
            Assert.Equal("12^3|", srx.iniFile.GetValue("001", "HIDE_001"));
        }

        [Fact]
        public void MissingTemplateLoadsNothing()
        {
            var srx = new global::SRExchange.SrExchange(false);
            // Init returns false for a missing file and loads no sections.
            Assert.False(srx.Init(Path.Combine(Path.GetTempPath(), "no_such_template.ini")));
            Assert.Empty(srx.rptSections);
        }

        [Fact]
        public void DisableOBCalculationsIsRead()
        {
            // OB calculation stays on unless Disable_OB_Calculations=1.
            Assert.True(TestIni.Load("[General]\nBSA=1\n").enableOBCalculation);
            Assert.False(TestIni.Load("[General]\nDisable_OB_Calculations=1\n").enableOBCalculation);
        }

        [Fact]
        public void SingletonMeasurementIncludedInEfwStaysIncluded()
        {
            var srx = TestIni.Load("[General]\nPlurality=1\n[REPORT]\n001=SCT|O|S|MSMT_OB\n[MSMT_OB]\n001=MOB|O|T|L|BPD|5.0|20w1d|50\n");
            // A single-fetus (Plurality=1) OB measurement marked for EFW must keep that flag after
            // save and reload.
            srx.GetRptEntry(1, 1).includeToEFW = true;
            string saved = Path.Combine(Path.GetDirectoryName(srx.iniFilePath), "saved.ini");
            srx.Save(true, saved);
            Assert.True(new global::SRExchange.SrExchange(saved, false).GetRptEntry(1, 1).includeToEFW);
        }

        [Theory]
        [InlineData("OR", "FEVIDENCE01|001^009")]
        [InlineData("COPY", "MEVIDENCE01|001^009\n003=||||FEVIDENCE01|001^009")]
        public void RuleWithAnUnknownEvidenceEntryLoads(string operand, string evidence)
        {
            // The evidence names entry 009, which INDI_Reason lacks, yet exactly one rule still
            // loads.
            var srx = TestIni.Load("[REPORT]\n001=SCT|O|S|INDI_Reason\n[INDI_Reason]\n001=BRM|O|T|L|Chest pain|chest pain\n"
                + "[RULE01]\n001=||||OPERAND|" + operand + "\n002=||||" + evidence + "\n009=||||ACTION|001^001\n");
            Assert.Single(srx.rules);
        }

        [Fact]
        public void AddendumAgainstAReportWithoutANewChoiceIsBuilt()
        {
            string other = TestIni.Write("[REPORT]\n001=SCT|O|S|FNDG_LV\n[FNDG_LV]\n001=BRO|O|T|L|Walls|walls are|1|2|thin|thick\n", "other.ini");
            // The other report lacks the third choice "normal" that this one selects; an addendum
            // is still built.
            var srx = TestIni.Load("[REPORT]\n001=SCT|O|S|FNDG_LV\n[FNDG_LV]\n001=BRO|O|T|L|Walls|walls are|1^3|3|thin|thick|normal\n");
            Assert.NotNull(srx.CreateAddendum(other, System.DateTime.UtcNow));
        }

        [Fact]
        public void TimestampSigningOffSurvivesTwoSaves()
        {
            var srx = TestIni.Load(Echo.Replace("[General]", "[General]\nSignedUseTimestamp=0"));
            string saved = Path.Combine(Path.GetDirectoryName(srx.iniFilePath), "saved.ini");
            srx.Save(true, saved);
            // A second save must not reset SignedUseTimestamp from 0.
            srx.Save(true, saved);
            Assert.Equal("0", new Ini(saved).GetValue("SignedUseTimestamp", "General"));
        }

        [Fact]
        public void ExclusiveRuleClearsOnlyItsOwnMembers()
        {
            var srx = TestIni.Load(@"[REPORT]
001=SCT|O|S|INDI_Reason
[INDI_Reason]
001=BRM|O|T|L|Chest pain|chest pain
002=BRM|O|U|L|Syncope|syncope
003=BRM|O|T|L|Murmur|murmur
004=BRM|O|U|L|Fever|fever
[RULE01]
001=||||OPERAND|EXCLUSIVE
002=||||ACTION|001^001
003=||||FEVIDENCE01|001^002
[RULE02]
001=||||OPERAND|EXCLUSIVE
002=||||ACTION|001^003
003=||||FEVIDENCE01|001^004
");
            // Selecting Syncope, RULE01's evidence, clears its action entry Chest pain but not
            // Murmur, which belongs to RULE02.
            srx.GetRptEntry(1, 2).selected = true;
            Assert.False(srx.GetRptEntry(1, 1).selected);
            Assert.True(srx.GetRptEntry(1, 3).selected);
        }
    }
}
