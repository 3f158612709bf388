/*
 * Tests the import code against files written by DcmWriter. Each test runs in its own temporary
 * folder, which the constructor creates and Dispose deletes. The tests call the import library
 * directly (DcmHdr.GetDcmHdrs, DcmItem.UpdateDcmItem, DicomImage.Dicom.isDicom,
 * ProcessData.ProcessDicomDir). They then assert on the tree, the header lines, the saved files
 * read back and the dictionaries filled from a DICOMDIR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalsaTro.AppClass;
using Dicom;
using DicomImport;
using SharedLibraries;
using Xunit;
using E = FrontEnd.Tests.DicomImport.DcmWriter.E;

namespace FrontEnd.Tests.DicomImport
{
    /// <summary>
    /// 001's jobs without its window: files read into the Patient/Study/Series/Image tree, a header
    /// edit applied to a group of files, saved and read back; the header lines 009 and 012 parse;
    /// a DICOMDIR walked for 012's upload.
    /// </summary>
    public class DicomImportTests : IDisposable
    {
        private static readonly DicomTag ReferencedImageSequence = new DicomTag(0x0008, 0x1140);

        private static readonly DicomTag ReferencedSOPInstanceUID = new DicomTag(0x0008, 0x1155);

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "DicomImport" + Guid.NewGuid().ToString("N"));

        public DicomImportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string WriteFile(string name, bool explicitVR, List<E> ds)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, new DcmWriter().Write(explicitVR, ds));
            return path;
        }

        [Fact]
        public void GroupEditIsSavedToEveryFileOfThePatient()
        {
            // Both P1 images share study and series and use explicit VR. b has the same name but
            // another PatientID, uses implicit VR and has no instance number, so it shows that the
            // group edit filters by PatientID and not by name.
            string[] paths =
            {
                WriteFile("a1.dcm", true, DcmWriter.Image("P1", "DOE^JOHN", "1.2.3", "1.2.3.4", "1")),
                WriteFile("a2.dcm", true, DcmWriter.Image("P1", "DOE^JOHN", "1.2.3", "1.2.3.4", "2")),
                WriteFile("b.dcm", false, DcmWriter.Image("P2", "DOE^JOHN", "1.2.5", "1.2.5.6", null)),
            };
            List<DicomFile> files = paths.Select(p => DicomFile.Open(p)).ToList();

            List<DcmHdr> hdrs = DcmHdr.GetDcmHdrs(files);

            Assert.Equal(new[] { "Patient: P1", "Patient: P2" }, hdrs.Select(h => h.nodeText));
            Assert.Equal("Study: 1.2.3 (US)", hdrs[0].nodes.Single().nodeText);
            DcmHdr series = hdrs[0].nodes[0].nodes.Single();
            Assert.Equal(new[] { "Image:    1", "Image:    2" }, series.nodes.Select(n => n.nodeText));
            // An image without an instance number is listed as 0.
            Assert.Equal("Image:    0", hdrs[1].nodes[0].nodes[0].nodes.Single().nodeText);
            // The study UID appears at study level, not among the patient node's rows.
            Assert.DoesNotContain(hdrs[0].dcmItems, di => DicomTag.Parse(di.tag) == DicomTag.StudyInstanceUID);

            // A Patient-level edit as MainWindow.UpdateGroup makes it: every file with this PatientID.
            DcmItem nameRow = hdrs[0].dcmItems.Single(di => DicomTag.Parse(di.tag) == DicomTag.PatientName);
            Assert.Equal("Patient's Name|PN|DOE^JOHN", string.Join("|", nameRow.desc, nameRow.vr, nameRow.val));
            DcmItem path = new DcmItem { tag = nameRow.tag, vr = nameRow.vr, val = nameRow.val, desc = nameRow.desc };
            string filterValue = files[0].Dataset.Get<string>(DicomTag.PatientID, 0);
            // Only a1 and a2 match P1, so b keeps DOE^JOHN although its name was the same.
            foreach (DicomFile f in files.Where(f => f.Dataset.Get<string>(DicomTag.PatientID, 0) == filterValue))
                DcmItem.UpdateDcmItem<string>(f.Dataset, DicomTag.Parse(nameRow.tag), "ROE^JANE", DicomVR.Parse(nameRow.vr), path);
            // An edit inside the first image's sequence, with the chain MainWindow.FindObject builds.
            DcmItem sqRow = series.nodes[0].dcmItems.Single(di => di.vr == "SQ");
            DcmItem inner = sqRow.seq.Single();
            // The chain names the sequence row and, inside it, only the inner tag; UpdateDcmItem
            // follows it into the sequence's items of files[0] alone.
            DcmItem chain = new DcmItem { tag = sqRow.tag, vr = "SQ", seq = new List<DcmItem> { new DcmItem { tag = inner.tag, vr = inner.vr } } };
            DcmItem.UpdateDcmItem<string>(files[0].Dataset, DicomTag.Parse(inner.tag), "1.2.3.10", DicomVR.Parse(inner.vr), chain);
            foreach (DicomFile f in files)
                f.Save(f.File.Name);

            List<DicomFile> back = paths.Select(p => DicomFile.Open(p)).ToList();
            Assert.Equal(new[] { "ROE^JANE", "ROE^JANE", "DOE^JOHN" }, back.Select(f => f.Dataset.Get<string>(DicomTag.PatientName, 0)));
            // Only the first file's sequence item changed; the other two keep the value written by
            // DcmWriter.Image.
            Assert.Equal(new[] { "1.2.3.10", "1.2.3.9", "1.2.3.9" }, back.Select(f => f.Dataset.Get<DicomSequence>(ReferencedImageSequence, 0).Items[0].Get<string>(ReferencedSOPInstanceUID, 0)));
            // The US element written as raw bytes in the implicit-VR file survives the round trip
            // and reads back as the string "64".
            Assert.Equal("64", back[2].Dataset.Get<string>(new DicomTag(0x0028, 0x0010), 0));
            // Saving keeps b in implicit VR little endian.
            Assert.EndsWith("[1.2.840.10008.1.2]", back[2].FileMetaInfo.TransferSyntax.UID.ToString());
        }

        [Fact]
        public void IsDicomListsHeaderLinesAndRejectsOtherFiles()
        {
            string path = WriteFile("a.dcm", true, DcmWriter.Image("P1", "DOE^JOHN", "1.2.3", "1.2.3.4", "7"));
            List<string> lines = new List<string>();

            Assert.True(DicomImage.Dicom.isDicom(path, ref lines));
            // Header lines have the form "tag VR//Description: value", with the tag as eight hex
            // digits.
            Assert.Contains("00100020 LO//Patient ID: P1", lines);
            Assert.Contains("0008103E LO//Series Description: CARDIAC", lines);

            string text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "not an image");
            List<string> none = new List<string>();
            // A non-DICOM file is rejected by both overloads, and the list passed in stays empty.
            Assert.False(DicomImage.Dicom.isDicom(text));
            Assert.False(DicomImage.Dicom.isDicom(text, ref none));
            Assert.Empty(none);
        }

        [Fact]
        public void DicomDirGivesTheStudyAndSeriesToUpload()
        {
            const string us = "1.2.840.10008.5.1.4.1.1.6.1";
            // Two passes: the record offsets depend on where the items fall, but the UL fields
            // always take 4 bytes, so writing real offsets does not move any item. The first write
            // only measures ItemPositions; the second writes the file with the offsets filled in.
            uint[] offsets = new uint[5];
            // offsets[i] is the start of item i: offsets[0] points at the patient record, the
            // patient's lower offset at the study (1), the study's at the series (2), the series'
            // at the first image (3), and that image's next offset at the second image (4).
            Func<List<E>> build = () => new List<E>
            {
                DcmWriter.UL(0x0004, 0x1200, offsets[0]),
                DcmWriter.Seq(0x0004, 0x1220,
                    Record(0, offsets[1], "PATIENT", DcmWriter.Str(0x0010, 0x0010, "PN", "DOE^JOHN"), DcmWriter.Str(0x0010, 0x0020, "LO", "P1")),
                    Record(0, offsets[2], "STUDY", DcmWriter.Str(0x0020, 0x000D, "UI", "1.2.3")),
                    Record(0, offsets[3], "SERIES", DcmWriter.Str(0x0008, 0x103E, "LO", "CHEST"), DcmWriter.Str(0x0020, 0x000E, "UI", "1.2.3.4")),
                    Record(offsets[4], 0, "IMAGE", DcmWriter.Str(0x0004, 0x1510, "UI", us)),
                    Record(0, 0, "IMAGE", DcmWriter.Str(0x0004, 0x1510, "UI", us))),
            };
            DcmWriter writer = new DcmWriter();
            writer.Write(true, build());
            for (int i = 0; i < offsets.Length; i++)
                offsets[i] = (uint)writer.ItemPositions[i];
            WriteFile("DICOMDIR", true, build());
            // ProcessDicomDir reads these shared settings; as the keys asserted below show, the
            // part of OWNER before '|' starts each study key.
            ShareTypes.settings.OWNER = "ADMIN|7";
            ShareTypes.settings.ProcessTempFolder = dir;
            Dictionary<string, string> study = new Dictionary<string, string>(), series = new Dictionary<string, string>(), seriesMap = new Dictionary<string, string>();

            // As 012's upload panel does for a source folder that holds a DICOMDIR.
            ProcessData.ProcessDicomDir(dir + Path.DirectorySeparatorChar, ref study, ref series, ref seriesMap);

            // Study key: owner, '~' and study UID; the value starts with PatientID and PatientName
            // and leaves the remaining fields empty.
            Assert.Equal("P1|DOE^JOHN||||||", study.Single(kv => kv.Key == "ADMIN~1.2.3").Value);
            Assert.Equal("CHEST|2|" + us, series.Single(kv => kv.Key == "ADMIN~1.2.3|1.2.3.4\\00").Value);
            // A folder named by the study key is created under ProcessTempFolder.
            Assert.True(Directory.Exists(Path.Combine(dir, "ADMIN~1.2.3")));
        }

        private static List<E> Record(uint next, uint lower, string type, params E[] more)
        {
            // The directory record's next-record offset (0004,1400), lower-level offset
            // (0004,1420) and record type (0004,1430); 0 stands for no link.
            List<E> record = new List<E> { DcmWriter.UL(0x0004, 0x1400, next), DcmWriter.UL(0x0004, 0x1420, lower), DcmWriter.Str(0x0004, 0x1430, "CS", type) };
            record.AddRange(more);
            return record;
        }
    }
}
