/*
 * Round-trip tests of the Ini reader. Lookups ignore the case of keys and sections and drop an
 * inline "#" remark from the value, while edits, a section rename and Save keep the rest of the
 * file's text. Missing keys or sections read as empty.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace FrontEnd.Tests.SRExchange
{
    public class IniTests
    {
        [Fact]
        public void ReadsWritesRenamesAndSavesSections()
        {
            // TestIni.Write puts the text in a fresh folder with the platform's newlines.
            string path = TestIni.Write("; head\n[General]\nName=Echo # remark\n[Old]\n001=a\n");
            var ini = new Ini(path);
            Assert.Equal("Echo", ini.GetValue("name", "GENERAL"));

            ini.WriteValue("Height", "General", "180");
            ini.RenameSection("Old", "New");
            ini.Save(path);

            var again = new Ini(path);
            Assert.Equal("180", again.GetValue("Height", "General"));
            Assert.Equal("a", again.GetValue("001", "New"));
            Assert.DoesNotContain("Old", again.GetSections());
            // The remark is gone from the value but still present in the saved file.
            Assert.Contains("# remark", File.ReadAllText(path));
        }

        [Fact]
        public void MissingKeyOrSectionReadsEmpty()
        {
            var ini = new Ini(TestIni.Write("[General]\nA=1\n"));
            Assert.True(string.IsNullOrEmpty(ini.GetValue("B", "General")));
            Assert.True(string.IsNullOrEmpty(ini.GetValue("A", "Nowhere")));
            // GetKeys may return null for an absent section, hence the fallback to an empty array.
            Assert.Empty(ini.GetKeys("Nowhere") ?? new string[0]);
        }
    }
}
