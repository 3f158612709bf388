using System;
using System.IO;
using System.Linq;
using ObleRix;
using SRExchange;
using Xunit;

namespace FrontEnd.Tests.ObleRix
{
    public class PreferenceTests
    {
        private const string Template = @"[General]
Title=Adult Echo
Institution=North Clinic
BorderlessTable=1
StyleSheet=v3
Footer=FOOTER_002
EditOrder=1
ShowAge=1
NormalToken=WNL
[REPORT]
001=SCT|O|S|MISC_Notes
[MISC_Notes]
001=BRM|O|T|L|Note|note^Comment|1|2|none|see below
[USER_PREFERENCE]
001=BRM|O|T|L|Uncheck Normals|Uncheck Normals||
";

        private static SrExchange Open()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "report.ini");
            File.WriteAllText(path, Template);
            return new SrExchange(path, true);
        }

        [Fact]
        public void PreferencesAreReadFromTheTemplate()
        {
            var pref = new Preference(Open());

            Assert.Equal("Adult Echo", pref.ReportName);
            Assert.Equal("North Clinic", pref.Institution);
            Assert.True(pref.BorderlessTable);
            Assert.Equal("v3", pref.StyleSheet);
            Assert.Equal("FOOTER_002", pref.FooterStyle);
            Assert.True(pref.EditOrder);
            Assert.True(pref.prefShowAge);
            Assert.False(pref.MGPrint);
            Assert.Equal("WNL", pref.NormalToken);
            Assert.Equal(new[] { "Mosteller", "Haycock", "DuBois" }, pref.bsaCollection);
        }
    }
}
