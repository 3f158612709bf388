/*
 * Tests of GetData against a disc tree built in a fresh temp folder for each test. The info file
 * gives the patient and study fields, and GetSeriesData walks each numbered study sub-folder,
 * picking its items by marker file names. Helpers write raw structs and minimal DICOM Part-10
 * files, so the reader sees the binary headers it parses. MessageBoxStandIn.Shown collects the
 * messages shown during a read and is cleared before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using ZaldeVel;
using ZaldeVel.Utils;

namespace FrontEnd.Tests.ZaldeVel
{
    /// <summary>
    /// The disc explorer's reading job: the info file 010's disc export writes, the numbered study
    /// folders and the items in each study's sub-folders.
    /// </summary>
    public class GetDataTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own disc folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string disc = Path.Combine(Path.GetTempPath(), "ZaldeVel" + Guid.NewGuid().ToString("N"));

        public GetDataTests()
        {
            // Shown is static, so messages left by an earlier test are removed first.
            MessageBoxStandIn.Shown.Clear();
            Directory.CreateDirectory(disc);
        }

        public void Dispose()
        {
            Directory.Delete(disc, true);
        }

        private string Folder(params string[] parts)
        {
            // Nested parts under the disc root, created if absent.
            string dir = Path.Combine(disc, Path.Combine(parts));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void WriteStruct(string path, object header)
        {
            // Marshal.SizeOf gives the unmanaged layout size. The struct is copied into a pinned
            // array of that size, so the file holds exactly the bytes a reader maps back.
            byte[] bytes = new byte[Marshal.SizeOf(header)];
            GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(header, h.AddrOfPinnedObject(), false);
            h.Free();
            File.WriteAllBytes(path, bytes);
        }

        private static object PobHeader(string description)
        {
            // The header type is nested, hence the '+' in the reflection name.
            Type t = typeof(GetData).Assembly.GetType("ZaldeVel.Utils.POBStruct+calvavexPIF_OBJECTHEADER");
            object header = Activator.CreateInstance(t);
            t.GetField("szDescription").SetValue(header, description);
            return header;
        }

        /// <summary>A Part-10 file (explicit VR little endian) with the given short elements.</summary>
        private static void WriteDicom(string path, params (ushort group, ushort element, string vr, string value)[] elements)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // A 128-byte preamble, then the "DICM" prefix.
                w.Write(new byte[128]);
                w.Write(Encoding.ASCII.GetBytes("DICM"));
                // Element (0002,0010) comes first and names explicit VR little endian, the
                // encoding used by the elements below.
                var all = new[] { ((ushort)2, (ushort)0x10, "UI", "1.2.840.10008.1.2.1") }.Concat(elements);
                foreach (var (group, element, vr, value) in all)
                {
                    // Values are padded to an even length: UIDs with a NUL, other types with a
                    // space.
                    string v = value.Length % 2 == 0 ? value : value + (vr == "UI" ? "\0" : " ");
                    w.Write(group);
                    w.Write(element);
                    w.Write(Encoding.ASCII.GetBytes(vr));
                    // A two-byte length, the short explicit-VR form, which suits the short types
                    // used here.
                    w.Write((ushort)v.Length);
                    w.Write(Encoding.ASCII.GetBytes(v));
                }
            }
        }

        [Fact]
        public void ReadsPatientStudiesAndEachStudysItems()
        {
            string info = Path.Combine(disc, "PicomInfo.DAT");
            // The Patient section has five fields and two studies; Study02 has only an accession
            // and a modality.
            File.WriteAllText(info, "[PicomInfo]\r\nPrimaryTextLine=PICOM Enterprise\r\n\r\n[Patient]\r\nID=MRN42\r\nName=DOE^JANE\r\n" +
                "Gender=F\r\nDOB=19700102\r\nNumberOfStudies=2\r\n[Study01]\r\nAccessionNumber=ACC1\r\nModality=US\r\n" +
                "StudyDate=20200315\r\nDescription=Echo\r\nReferringPhysician=Dr Who\r\n[Study02]\r\nAccessionNumber=ACC2\r\nModality=ECG\r\n");
            string image = Folder("0", "1");
            // The "(xyz)" marker names the image c75fe33a.IMG beside it; that DICOM file carries a
            // series description and one IS value.
            File.WriteAllText(Path.Combine(image, "c75fe33a(xyz).pvs"), "");
            WriteDicom(Path.Combine(image, "c75fe33a.IMG"), (0x0008, 0x103E, "LO", "CHEST"), (0x0028, 0x0008, "IS", "12"));
            string ecg = Folder("0", "2");
            File.WriteAllText(Path.Combine(ecg, "e1(ekg).pvs"), "");
            File.WriteAllText(Path.Combine(ecg, "e1.EKG"), "");
            // The ECG item takes its description from the POB header with the same base name.
            WriteStruct(Path.Combine(ecg, "e1.POB"), PobHeader("Resting ECG"));
            string loose = Folder("0", "3");
            // Files with no marker, a DCM and a JPG, are expected as "DICOM Image" and "Picture".
            File.WriteAllText(Path.Combine(loose, "A.DCM"), "");
            File.WriteAllText(Path.Combine(loose, "P.JPG"), "");

            PatientData pt = GetData.ReadPatientInfo(info, "Patient");
            // DOB 19700102 is reformatted as 1970-01-02.
            Assert.Equal(new object[] { "MRN42", "DOE^JANE", "F", "1970-01-02", 2 }, new object[] { pt.MRN, pt.Name, pt.Gender, pt.DOB, pt.NumberOfStudies });

            var studies = GetData.ReadStudyInfo(info, "Study", pt.NumberOfStudies);
            // Missing study fields read as empty, and Number is the study's zero-based index.
            Assert.Equal(new[] { "ACC1|US|2020-03-15|Echo|Dr Who|0", "ACC2|ECG||||1" },
                studies.Select(s => string.Join("|", s.Accession, s.Modality, s.StudyDate, s.Description, s.ReferringPhysician, s.Number)));

            var items = GetData.GetSeriesData(Path.Combine(disc, "0")).ToDictionary(s => s.Type);
            Assert.Equal(new[] { "DICOM Image", "ECG", "Image", "Picture" }, items.Keys.OrderBy(k => k));
            // ImgType is the marker text in upper case, ImgNumber is the IS element, and FilePath
            // is the .IMG file beside the marker.
            Assert.Equal(new[] { "XYZ", "CHEST", "12", Path.Combine(image, "c75fe33a.IMG") },
                new[] { items["Image"].ImgType, items["Image"].Description, items["Image"].ImgNumber, items["Image"].FilePath });
            Assert.Equal(new[] { "EKG", "Resting ECG", Path.Combine(ecg, "e1.EKG") },
                new[] { items["ECG"].ImgType, items["ECG"].Description, items["ECG"].FilePath });
            Assert.Equal("DCM", items["DICOM Image"].ImgType);
            Assert.EndsWith("A.DCM", items["DICOM Image"].Description);
            Assert.Equal("JPG", items["Picture"].ImgType);
            // A good read shows no message.
            Assert.Empty(MessageBoxStandIn.Shown);
        }

        [Fact]
        public void PatientLineWithoutValueStopsTheReadWithAMessage()
        {
            string info = Path.Combine(disc, "PicomInfo.DAT");
            // "broken" has no '=', so reading stops there: ID is kept and Name is never reached.
            File.WriteAllText(info, "[Patient]\r\nID=M1\r\nbroken\r\nName=X\r\n");
            PatientData pt = GetData.ReadPatientInfo(info, "Patient");

            Assert.Equal(new[] { "M1", null }, new[] { pt.MRN, pt.Name });
            Assert.StartsWith("Error in ReadPatientInfo:", Assert.Single(MessageBoxStandIn.Shown));
            // A missing file gives a result with no studies.
            Assert.Equal(0, GetData.ReadPatientInfo(Path.Combine(disc, "none.DAT"), "Patient").NumberOfStudies);
        }

        [Fact]
        public void MarkerRulesPickEachFoldersMainItem()
        {
            // (xyt).pvs markers give a Sequence read from the JSF header; (xyz).pvs markers win over
            // an ECG marker in the same folder; two ECG markers give no ECG.
            string seq = Folder("1", "1");
            File.WriteAllText(Path.Combine(seq, "s(xyt).pvs"), "");
            // dwNumEntries 30 becomes the Sequence's ImgNumber, and szDisplayDesc becomes its
            // description.
            WriteStruct(Path.Combine(seq, "s.JSF"), new JSFStruct.calvavexPIF_JPEGHEADER { dwNumEntries = 30, szDisplayDesc = "PLAX loop" });
            string both = Folder("1", "2");
            File.WriteAllText(Path.Combine(both, "i(xyz).pvs"), "");
            // An empty series description reads as "SERIES".
            WriteDicom(Path.Combine(both, "i.IMG"), (0x0008, 0x103E, "LO", ""));
            File.WriteAllText(Path.Combine(both, "e(ekg).pvs"), "");
            string twoEcg = Folder("1", "3");
            File.WriteAllText(Path.Combine(twoEcg, "a(ekg).pvs"), "");
            File.WriteAllText(Path.Combine(twoEcg, "b(ekg).pvs"), "");

            // Two items in all: the sequence from the first folder and the image from the second;
            // the third folder adds nothing.
            var items = GetData.GetSeriesData(Path.Combine(disc, "1"));

            Assert.Equal(new[] { "Image|XYZ|SERIES", "Sequence|JSF|PLAX loop|30" },
                items.Select(s => s.Type == "Sequence" ? string.Join("|", s.Type, s.ImgType, s.Description, s.ImgNumber) : string.Join("|", s.Type, s.ImgType, s.Description)).OrderBy(s => s));
        }
    }
}
