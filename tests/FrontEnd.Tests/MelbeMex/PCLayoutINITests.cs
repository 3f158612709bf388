/*
 * Writes PCLayout.ini keys into a fresh temporary folder through ReadWriteINIfile and saves them.
 * It then checks how PCLayoutINI, StatusDescription and the settings object read each key back.
 * settings.INIPath is pointed at the folder in the constructor. The collection attribute keeps
 * classes that share this static state from running in parallel. Dispose clears the INI cache and
 * the singletons again before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelbeMex.AppClass;
using SyroTec.Settings;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    [Collection("PCLayout.ini")]
    public class PCLayoutINITests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance its own directory. The trailing
        /// separator is needed because the INI path below is built by plain concatenation.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pclayout" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        private readonly string ini;

        public PCLayoutINITests()
        {
            Directory.CreateDirectory(dir);
            settings.INIPath = dir;
            ini = dir + "PCLayout.ini";
        }

        public void Dispose()
        {
            ReadWriteINIfile.Clear();
            StatusDescription.Instance = null;
            PCLayoutINI.PriorsSetting.Instance = null;
            PCLayoutINI.Dictation.Instance = null;
            PCLayoutINI.XYTSettings.Instance = null;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SettingsWindowKeysAreReadBack()
        {
            // Written the way the settings window saves them.
            ReadWriteINIfile.SaveSectionValue("Power List", "NumPrior", "3", ini, false);
            ReadWriteINIfile.SaveSectionValue("Power List", "MatchStudy", "1", ini, false);
            ReadWriteINIfile.SaveSectionValue("Power List", "MatchMod", "1", ini, false);
            // MatchModV2 is serialized by PriorsSetting itself from a map of key 0x2 to value 0x6.
            // The PrimaryAndRelevant assertion below checks that reading it back gives the same
            // pair.
            ReadWriteINIfile.SaveSectionValue("Power List", "MatchModV2", PCLayoutINI.PriorsSetting.Instance.GetPrimaryAndRelevant(new Dictionary<ulong, ulong> { { 0x2, 0x6 } }), ini, false);
            ReadWriteINIfile.SaveSectionValue("Power List", "Play dictation in Windows default app", "1", ini, false);
            ReadWriteINIfile.SaveSectionValue("Dashboard Status Colors", "STAT", "255", ini, false);
            ReadWriteINIfile.SaveSectionValue("DICOM Retrieve Settings", "Server1", "10.0.0.5;104;PACS;ME;Main PACS;host;4000;JAE;True;False;2;RAE", ini, false);
            ReadWriteINIfile.SaveSectionValue("Destination Servers", "Server1", "1;Archive;host;104;AE;LAE;2;;;0;Grp", ini, false);
            ReadWriteINIfile.SaveSectionValue("Dashboard_FollowUpTitle", "FollowUpText 0", "Call", ini, false);
            // An empty follow-up text is still written as a key, so it comes back as an empty
            // second entry.
            ReadWriteINIfile.SaveSectionValue("Dashboard_FollowUpTitle", "FollowUpText 1", "", ini, false);
            ReadWriteINIfile.Save(ini);
            // Clearing the cached INI and nulling the singletons after Save forces every assertion
            // below to read from the file rather than from values still held in memory.
            ReadWriteINIfile.Clear();
            PCLayoutINI.PriorsSetting.Instance = null;
            PCLayoutINI.Dictation.Instance = null;

            // InitialGlobalVariables fills the settings object from the file. NumPrior becomes
            // settings.Priors, and the STAT color, stored as a decimal COLORREF, comes back as an
            // HTML hex string.
            PCLayoutINI.InitialGlobalVariables();
            Assert.Equal(3, settings.Priors);
            // COLORREF 255 is pure red.
            Assert.Equal("#FF0000", settings.Study_Status_STATColor);
            // isBodyPart reads true with MatchStudy written as 1.
            Assert.True(PCLayoutINI.PriorsSetting.Instance.isBodyPart);
            Assert.Equal((ulong)0x6, PCLayoutINI.PriorsSetting.Instance.PrimaryAndRelevant[0x2]);
            Assert.True(PCLayoutINI.Dictation.Instance.bDicWinApp);

            // Each DICOM Retrieve value is a ';'-separated record keyed by its fifth field, the
            // description. The port is the second field, PicomAE the eighth and RetrieveAE the
            // twelfth.
            PCLayoutINI.DicomRetrieve dicom = PCLayoutINI.SettingsFromPCLayOutiniFile.GetDICOMSettingCollection(ini)["Main PACS"];
            Assert.Equal("104", dicom.DicomPort);
            Assert.Equal("JAE", dicom.PicomAE);
            Assert.Equal("RAE", dicom.RetrieveAE);
            // Destination servers are keyed by their second field. Type comes from the first
            // field, TransmitMode from the seventh and MenuGroup from the eleventh; empty fields
            // in between still count as positions.
            PCLayoutINI.StudyExport export = PCLayoutINI.SettingsFromPCLayOutiniFile.GetStudyExportCollection(ini)["Archive"];
            Assert.Equal(1, export.Type);
            Assert.Equal(2, export.TransmitMode);
            Assert.Equal("Grp", export.MenuGroup);
            Assert.Equal(new[] { "Call", "" }, PCLayoutINI.SettingsFromPCLayOutiniFile.SettingsFromini_FollowupTitle(ini).Values);

            // SaveSettings writes the XYT values. After the cache and the instance are dropped, a
            // new instance must see both changed values.
            PCLayoutINI.XYTSettings.Instance.iStressSpeed = 5;
            PCLayoutINI.XYTSettings.Instance.bEnableStress = true;
            PCLayoutINI.XYTSettings.Instance.SaveSettings();
            ReadWriteINIfile.Clear();
            PCLayoutINI.XYTSettings.Instance = null;
            Assert.Equal(5, PCLayoutINI.XYTSettings.Instance.iStressSpeed);
            Assert.True(PCLayoutINI.XYTSettings.Instance.bEnableStress);
        }

        [Fact]
        public void StatusTextsAndPriorKeysAreReadBack()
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
            // StatusDescription caches its texts too, so it is reset along with PriorsSetting
            // before the assertions.
            StatusDescription.Instance = null;
            PCLayoutINI.PriorsSetting.Instance = null;

            Assert.Equal("Reviewed", StatusDescription.Instance.statusText_Study["Read"]);
            // Pending was never written, so its text falls back to the status name itself.
            Assert.Equal("Pending", StatusDescription.Instance.statusText_Study["Pending"]);
            // An order status that is also a study status shares its text.
            Assert.Equal("Working", StatusDescription.Instance.statusText_Order["In Progress"]);
            Assert.Equal("On site", StatusDescription.Instance.statusText_Order["Arrived"]);
            // Matching modalities with no map saved ("-1") reads back as no pairs.
            Assert.True(PCLayoutINI.PriorsSetting.Instance.isMatchMod);
            Assert.Empty(PCLayoutINI.PriorsSetting.Instance.PrimaryAndRelevant);
            // DicomPriorNumber stays the string written under NumDicomPrior.
            Assert.Equal("4", PCLayoutINI.PriorsSetting.Instance.DicomPriorNumber);
        }
    }
}
