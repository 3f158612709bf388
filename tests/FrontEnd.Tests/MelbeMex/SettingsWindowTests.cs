using System;
using System.IO;
using MelbeMex.AppClass;
using SyroTec.Settings;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    [Collection("PCLayout.ini")]
    public class SettingsWindowTests
    {
        [Fact]
        public void StatusTextsAndPriorKeysAreReadBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pclayout" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            settings.INIPath = dir;
            string ini = dir + "PCLayout.ini";
            try
            {
                // Written the way the settings window saves its appearance, priors and DICOM tabs.
                ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Read", "Reviewed", ini, false);
                ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "In Progress", "Working", ini, false);
                ReadWriteINIfile.SaveSectionValue("Dashboard Status Desc", "Arrived", "On site", ini, false);
                ReadWriteINIfile.SaveSectionValue("Power List", "MatchMod", "1", ini, false);
                ReadWriteINIfile.SaveSectionValue("Power List", "MatchModV2", "-1", ini, false);
                ReadWriteINIfile.SaveSectionValue("Power List", "NumDicomPrior", "4", ini, false);
                ReadWriteINIfile.Save(ini);
                ReadWriteINIfile.Clear();
                StatusDescription.Instance = null;
                PCLayoutINI.PriorsSetting.Instance = null;

                Assert.Equal("Reviewed", StatusDescription.Instance.statusText_Study["Read"]);
                Assert.Equal("Pending", StatusDescription.Instance.statusText_Study["Pending"]);
                // An order status that is also a study status shares its text.
                Assert.Equal("Working", StatusDescription.Instance.statusText_Order["In Progress"]);
                Assert.Equal("On site", StatusDescription.Instance.statusText_Order["Arrived"]);
                // Matching modalities with no map saved ("-1") reads back as no pairs.
                Assert.True(PCLayoutINI.PriorsSetting.Instance.isMatchMod);
                Assert.Empty(PCLayoutINI.PriorsSetting.Instance.PrimaryAndRelevant);
                Assert.Equal("4", PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber);
            }
            finally
            {
                ReadWriteINIfile.Clear();
                StatusDescription.Instance = null;
                PCLayoutINI.PriorsSetting.Instance = null;
                Directory.Delete(dir, true);
            }
        }
    }
}
