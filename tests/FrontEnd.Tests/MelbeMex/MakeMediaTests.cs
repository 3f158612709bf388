using System;
using System.IO;
using System.Runtime.InteropServices;
using FenviBex.IO;
using MelbeMex.PatientStudyCentric;
using SyroTec.Settings;
using SyroTec.Utils;
using Xunit;
using ZaldeVel;

namespace FrontEnd.Tests.MelbeMex
{
    // The disc info file (PicomInfo.DAT) and the publish job file (.JRQ) are built in private
    // methods of frmMakeMedia, a WPF window Mono can't load; these tests go through the non-WPF
    // classes the window calls.
    [Collection("PCLayout.ini")]
    public class MakeMediaTests
    {
        [Fact]
        public void PobFileWrittenAsTheWindowDoesIsReadByTheDiscExplorer()
        {
            string pob = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".POB");
            try
            {
                // As CreatePOBFile: the header replaces the file, each ticked entry is appended.
                StructFile header = new StructFile(pob, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER));
                header.Open(FileMode.Create, FileAccess.Write, FileShare.None);
                header.WriteStructure(new JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER { szDescription = "Resting ECG", dwNumEntries = 2 });
                header.Close();
                foreach (string name in new[] { "e1.EKG", "e1.JPG" })
                {
                    StructFile entry = new StructFile(pob, typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY));
                    entry.Open(FileMode.Append, FileAccess.Write, FileShare.None);
                    entry.WriteStructure(new JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY { szFileName = name });
                    entry.Close();
                }

                Assert.Equal(Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER)) + 2 * Marshal.SizeOf(typeof(JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY)),
                    new FileInfo(pob).Length);
                SeriesData sd = new SeriesData();
                GetData.GetDataFromPOB(pob, sd);
                Assert.Equal("Resting ECG", sd.Description);
            }
            finally
            {
                File.Delete(pob);
            }
        }

        [Theory]
        [InlineData("vna.dcm", true)]
        [InlineData("c75fe33a.IMG", false)]
        [InlineData(null, false)]
        public void OnlyDcmFilesGoIntoDicomExports(string fileName, bool isDcm)
        {
            Assert.Equal(isDcm, MakeMediaModel.bIsDCMFile(fileName));
        }

        [Fact]
        public void OptionsSavedOnCloseComeBackNextTime()
        {
            string dir = Path.Combine(Path.GetTempPath(), "makemedia" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            settings.INIPath = dir;
            try
            {
                CreateCD cc = new CreateCD();
                Assert.False(cc.bDicomExport);
                cc.bDicomExport = true;
                cc.bMRLossLessDICOM = true;
                cc.mediaDicomFolder = @"E:\";
                cc.Save();
                ReadWriteINIfile.Clear();

                CreateCD next = new CreateCD();
                Assert.Equal(new object[] { true, true, false, @"E:\", "" },
                    new object[] { next.bDicomExport, next.bMRLossLessDICOM, next.bCTLossLessDICOM, next.mediaDicomFolder, next.mediaPicomFolder });
            }
            finally
            {
                ReadWriteINIfile.Clear();
                Directory.Delete(dir, true);
            }
        }
    }
}
