/*
 * Tests of editing a report template through SrExchange and SRI. Each test writes the Echo
 * template into a fresh temp folder, opens it in designer mode, and then edits, undoes or saves
 * it. Entry reaches the same template line after every open, so a test can compare the working
 * file with a saved copy. UndoManager.Instance is shared, so the undo test clears it before
 * recording.
 */
using System;
using System.IO;
using System.Linq;
using ObleRix;
using SRExchange;
using Xunit;

namespace FrontEnd.Tests.ObleRix
{
    public class TemplateEditTests
    {
        /// <summary>
        /// Each section named under REPORT has its own block of pipe-separated lines; MISC_Notes
        /// holds the single entry that Entry returns, whose menu text reads "Note".
        /// </summary>
        private const string Echo = @"[General]
BSA=1.8
[REPORT]
001=SCT|O|S|MSMT_2D
002=SCT|O|S|MISC_Notes
[MSMT_2D]
001=MMR|O|T|L|LVIDd|4.2|3.5|5.6|1|cm|LV diastolic diameter
[MISC_Notes]
001=BRM|O|T|L|Note|note^Comment|1|2|none|see below
[USER_PREFERENCE]
001=BRM|O|T|L|Uncheck Normals|Uncheck Normals||
";

        /// <summary>
        /// Two report sections with identical lines, one of them a fetus section, to check that
        /// such a template still saves.
        /// </summary>
        private const string HiddenFetus = @"[General]
[REPORT]
001=SCT|O|S|FNDG_Left_Ventricle
002=SCT|O|S|FNDG_Fetus_A
[FNDG_Left_Ventricle]
001=BRM|O|T|L|Size|size is^Cavity|1|2|normal|dilated
[FNDG_Fetus_A]
001=BRM|O|T|L|Size|size is^Cavity|1|2|normal|dilated
";

        /// <summary>
        /// Always writes Echo; a test that needs other content overwrites the file afterwards. The
        /// GUID folder keeps tests that run in parallel apart.
        /// </summary>
        private static string Write(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "obr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, Echo);
            return path;
        }

        private static SrExchange Open(string path)
        {
            // Opened in designer mode, as the designer window does.
            return new SrExchange(path, true);
        }

        private static RptEntry Entry(SrExchange srx)
        {
            // First entry of the first group of the "Notes" section, built anew from the
            // exchange's sections on each call, so it reflects the file that srx was opened on.
            return (RptEntry)new SRI(srx.rptSections).EntryDic["Notes"].rptGroups[0].rptEntries[0];
        }

        [Fact]
        public void UndoOfASectionRenameBringsBackTheOldName()
        {
            var section = new SRI(Open(Write("report.ini")).rptSections).EntryDic["Notes"];
            // Clears the shared stack so the Peek checks below see only this test's record.
            UndoManager.Instance.Clear();

            // As Modify Section does: the record first, then the rename.
            new renameSectionMenuStringUndo(section, "Remarks");
            section.menuString = "Remarks";
            Assert.NotEqual("Nothing to Undo", UndoManager.Instance.Peek());

            // Pop(false) is expected to apply the old value and hand back the record, which keeps
            // both the new and the old name.
            var undone = UndoManager.Instance.Pop(false) as renameSectionMenuStringUndo;

            Assert.Equal("Notes", section.menuString);
            Assert.Equal("Remarks", undone.sProperty);
            Assert.Equal("Notes", undone.sOldValue);
            Assert.Equal("Nothing to Undo", UndoManager.Instance.Peek());
        }

        [Fact]
        public void AutosaveHoldsTheEditAndLeavesTheTemplate()
        {
            string path = Write("report.ini");
            var srx = Open(path);
            Entry(srx).menuString = "Remark";
            // Any edit marks the exchange dirty, which is the condition the autosave tick checks.
            Assert.True(srx.isDirty);

            // The 30 s tick saves a dirty template into "<ini>.autosave"; the working copy stays.
            srx.Save(true, path + ".autosave", false);
            // A fresh open of each file shows that the working template still reads "Note" while
            // the autosave copy has the edit.
            Assert.Equal("Note", Entry(Open(path)).menuString);
            Assert.Equal("Remark", Entry(Open(path + ".autosave")).menuString);
        }

        [Fact]
        public void TemplateWithAHiddenFetusSectionSaves()
        {
            string path = Write("report.ini");
            File.WriteAllText(path, HiddenFetus);
            var srx = Open(path);
            string saved = Path.Combine(Path.GetDirectoryName(path), "saved.ini");
            srx.Save(true, saved);
            Assert.True(File.Exists(saved));
        }
    }
}
