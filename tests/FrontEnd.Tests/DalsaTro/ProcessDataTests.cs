/*
 * Exercises the tray uploader's static ProcessData helpers: sign-in from a saved login, chunked
 * zip upload, descriptor writing, grouping DICOM files into study and series folders, filtered
 * folder copy, auto-start entries and tag-line parsing. The constructor starts a loopback
 * HttpListener whose Serve callback records each request's path and body in the shared requests
 * list and answers with a JSON sign-in reply. The login and upload tests then check what went over
 * the wire. Every test works under one temp folder that the constructor wipes and recreates. Tests
 * first set the static ShareTypes.settings values they rely on, since that state is shared by all
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using DalsaTro.AppClass;
using Dicom;
using FenviBex.Common;
using FenviBex.Utils;
using ICSharpCode.SharpZipLib.Zip;
using SharedLibraries;
using Xunit;

namespace FrontEnd.Tests.DalsaTro
{
    // ProcessData jobs of the tray uploader, against a local HTTP service in place of the
    // data-transfer web service (plain http, so every sign-in also takes the https-to-http step).
    public class ProcessDataTests : IDisposable
    {
        private readonly HttpListener service = new HttpListener();
        /// <summary>
        /// Path-and-query plus body of each request, in arrival order; Serve adds to it from
        /// listener callbacks, hence the lock there.
        /// </summary>
        private readonly List<KeyValuePair<string, byte[]>> requests = new List<KeyValuePair<string, byte[]>>();
        private readonly string server;
        private readonly string work = Path.Combine(Path.GetTempPath(), "DalsaTroTests");

        public ProcessDataTests()
        {
            // Binding port 0 lets the OS pick a free loopback port; the probe is stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            server = "localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service.Prefixes.Add("http://" + server + "/");
            service.Start();
            // Starts the first asynchronous accept; Serve re-arms each following one.
            service.BeginGetContext(Serve, null);
            // Clearing leftovers from earlier runs keeps the Assert.Single and file-existence
            // checks exact.
            if (Directory.Exists(work))
                Directory.Delete(work, true);
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            // Closing the listener completes the pending accept, whose EndGetContext then throws
            // inside Serve.
            service.Close();
        }

        private void Serve(IAsyncResult ar)
        {
            HttpListenerContext context;
            // Once the listener is closed EndGetContext throws, and returning here ends the accept
            // loop.
            try { context = service.EndGetContext(ar); } catch (Exception) { return; }
            // Re-arming before the body is read lets the next request, such as the second upload
            // chunk, be accepted meanwhile.
            service.BeginGetContext(Serve, null);
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            // Serve runs on thread-pool threads, so additions to the list are serialized.
            lock (requests)
                requests.Add(new KeyValuePair<string, byte[]>(context.Request.Url.PathAndQuery, body.ToArray()));
            string text = Encoding.UTF8.GetString(body.ToArray());
            // Success with owner "ADMIN|7" only when the JSON body carries the password "pw"; any
            // other body, upload chunks included, gets Success false.
            string reply = text.Contains("\"Password\":\"pw\"") ? "{\"Success\":true,\"Owner\":\"ADMIN|7\"}" : "{\"Success\":false}";
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        [Fact]
        public void SavedLoginSignsIn()
        {
            // Login reads its saved entry from DalsaTro.ini in the Windows temp path; deleting the
            // file first leaves only the entry written here.
            string ini = Functions.GetWinTempPath() + "DalsaTro.ini";
            string loginStr = null;
            File.Delete(ini);
            // The saved login is "user;password;server;flag", encrypted; the trailing 1 marks a
            // sign-in still active at exit.
            ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Login", CryptorEngine.Encrypt("user;pw;" + server + ";1", true), ini);
            // On success Login returns the decrypted string through loginStr and fills the shared
            // settings from it and from the reply.
            Assert.True(ProcessData.Login(ref loginStr));
            Assert.Equal("user;pw;" + server + ";1", loginStr);
            // The base address gains the http scheme and the service path, though the saved server
            // had no scheme.
            Assert.Equal("http://" + server + "/JalmetixDataService/dataTransfer", ShareTypes.settings.BaseAddressUrl);
            Assert.Equal("ADMIN|7", ShareTypes.settings.OWNER);
            Assert.Equal("user", ShareTypes.settings.UserName);

            // signed out at exit ("…;0"): no sign-in; a refused password: no sign-in
            ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "Login", CryptorEngine.Encrypt("user;pw;" + server + ";0", true), ini);
            // Saving Login again replaces the entry rather than adding a section, so exactly one
            // non-empty section remains.
            Assert.Single(ReadWriteINIfile.GetSections(ini).Where(x => x.Length > 0));
            Assert.False(ProcessData.Login(ref loginStr));
            // The three-argument form signs in directly; the service refuses "wrong", so it
            // returns false.
            Assert.False(ProcessData.Login("user", "wrong", server));
            File.Delete(ini);
        }

        [Fact]
        public void UploadSendsTheZipInChunks()
        {
            string source = Path.Combine(work, "study");
            Directory.CreateDirectory(source);
            // 70000 random bytes barely compress, so the zip falls between one and two 65535-byte
            // chunks, as checked below.
            byte[] data = new byte[70000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Path.Combine(source, "IMAGE_00.pwpk"), data);
            string zip = Path.Combine(work, "up.zip");
            ProcessData.DoCompress(zip, source);
            // SendFiles posts each chunk under this base address.
            ShareTypes.settings.BaseAddressUrl = "http://" + server + "/JalmetixDataService/dataTransfer";

            string folder = "F1";
            Assert.True(ProcessData.SendFiles(zip, "", 0, ref folder, null));

            byte[] zipBytes = File.ReadAllBytes(zip);
            Assert.True(zipBytes.Length > 65535 && zipBytes.Length < 2 * 65535);
            // Each chunk name is the zip's base name, a five-digit chunk number counting from 1,
            // then ".zip.tmp": up.zip goes as up.00001.zip.tmp and up.00002.zip.tmp.
            Assert.Equal(new[] { "/JalmetixDataService/dataTransfer/DataUpload?folder=F1&fileName=up.00001.zip.tmp",
                                 "/JalmetixDataService/dataTransfer/DataUpload?folder=F1&fileName=up.00002.zip.tmp" },
                         requests.Select(r => r.Key).ToArray());
            // The first chunk is a full 65535 bytes and the second holds the rest; a 70100-byte
            // zip would send 65535 then 4565.
            Assert.Equal(zipBytes.Length - 65535, requests[1].Value.Length);
            // The bodies joined in order equal the zip file byte for byte, so no chunk is lost,
            // repeated or reordered.
            Assert.Equal(zipBytes, requests.SelectMany(r => r.Value).ToArray());
        }

        [Fact]
        public void DescriptorLandsInItsStudyFolderAndTheZip()
        {
            // writeTXT names the descriptor with '\', as on Windows.
            string process = Path.Combine(work, "upload");
            string study = Path.Combine(process, "S1");
            Directory.CreateDirectory(study);
            ShareTypes.settings.UserName = "user";
            ShareTypes.settings.OWNER = "ADMIN|7";
            // Writes a .INBOX descriptor for study S1 holding the MRN and the other fields passed;
            // UserName and OWNER are set just before because the settings are shared.
            ProcessData.writeTXT(study, "M1", "", "", "", false, "F1.zip", "S1", "DOE^JOHN", "19800215", "M", "ACC1", true);
            string descriptor = Assert.Single(Directory.GetFiles(study, "*.INBOX"));
            Assert.Contains("MRN=M1", File.ReadAllLines(descriptor));
            string zip = Path.Combine(work, "upload.zip");
            // Compressing the parent folder stores entries relative to it with '/' separators,
            // hence the "S1/" entry name looked up below.
            ProcessData.DoCompress(zip, process);
            using (ZipFile zipped = new ZipFile(zip))
                Assert.NotNull(zipped.GetEntry("S1/" + Path.GetFileName(descriptor)));
        }

        [Fact]
        public void GroupsDicomFilesIntoStudyAndSeriesFolders()
        {
            string process = Path.Combine(work, "process");
            Directory.CreateDirectory(process);
            // GroupDCMByStudySeriesUID creates its study and series folders under
            // ProcessTempFolder.
            ShareTypes.settings.ProcessTempFolder = process;
            ShareTypes.settings.OWNER = "ADMIN|7";
            // An ultrasound SOP class UID; it also becomes the series folder's name.
            const string us = "1.2.840.10008.5.1.4.1.1.6.1";
            FileInfo a1 = WriteDicom("a1.dcm", us, "1.2.3", "1.2.3.1", "CHEST");
            FileInfo a2 = WriteDicom("a2.dcm", us, "1.2.3", "1.2.3.1", "CHEST");
            FileInfo b1 = WriteDicom("b1.dcm", us, "1.2.4", "1.2.4.1", "");
            FileInfo noSop = WriteDicom("c1.dcm", null, "1.2.5", "1.2.5.1", "");
            FileInfo text = new FileInfo(Path.Combine(work, "notes.txt"));
            File.WriteAllText(text.FullName, "not DICOM");

            Dictionary<string, string> study = new Dictionary<string, string>();
            Dictionary<string, string> series = new Dictionary<string, string>();
            Dictionary<string, string> seriesMap = new Dictionary<string, string>();
            // The method is private static, so it is reached by reflection; the three dictionaries
            // are captured by folderOf and carry study numbering and image counts from call to
            // call.
            MethodInfo group = typeof(ProcessData).GetMethod("GroupDCMByStudySeriesUID", BindingFlags.NonPublic | BindingFlags.Static);
            Func<FileInfo, string> folderOf = fi => (string)group.Invoke(null, new object[] { fi, study, series, seriesMap });

            // Layout is process / owner before '|' + "~" + study UID / two-digit study index from
            // 00 / SOP class UID: "ADMIN|7" with study 1.2.3 gives ADMIN~1.2.3\00\<SOP class>.
            string seriesA = Path.Combine(process, "ADMIN~1.2.3", "00", us);
            Assert.Equal(seriesA, folderOf(a1));
            Assert.Equal(seriesA, folderOf(a2));
            // A second study takes index 01.
            Assert.Equal(Path.Combine(process, "ADMIN~1.2.4", "01", us), folderOf(b1));
            // A file without a SOP class UID, like a non-DICOM file, gets "" and no folder.
            Assert.Equal("", folderOf(noSop));
            Assert.Equal("", folderOf(text));
            Assert.True(Directory.Exists(seriesA));
            Assert.Equal(new[] { "ADMIN~1.2.3", "ADMIN~1.2.4" }, study.Keys.ToArray());
            // Study value fields: patient ID | name | birth date | sex | accession | modality |
            // study description | study date, all taken from WriteDicom's fixed tags.
            Assert.Equal("M1|DOE^JOHN|19800215|M|ACC1|US|ECHO|20200101", study["ADMIN~1.2.3"]);
            // Series key is study key | SOP class \ index; the value is description | image count,
            // so two CHEST images give "CHEST|2".
            Assert.Equal("CHEST|2", series["ADMIN~1.2.3|" + us + "\\00"]);
            // An empty series description is stored as "SERIES".
            Assert.Equal("SERIES|1", series["ADMIN~1.2.4|" + us + "\\01"]);
        }

        [Fact]
        public void CopyLeavesOutOnlyTheUnselectedSeries()
        {
            Directory.CreateDirectory(Path.Combine(work, "src", "sub"));
            WriteDicom(Path.Combine("src", "x.dcm"), "1.2", "1.2.3", "1.2.3.9", "");
            WriteDicom(Path.Combine("src", "sub", "y.dcm"), "1.2", "1.2.3", "1.2.3.1", "");
            string copy = Path.Combine(work, "copy");
            // A file that another program only reads is ready to copy.
            using (File.Open(Path.Combine(work, "src", "x.dcm"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.True(ProcessData.IsFileUnLocked(Path.Combine(work, "src", "x.dcm")));
            // Files whose series UID is listed here are left out of the copy.
            var unselected = new[] { new global::DalsaTro.SeriesClass { seriesUID = "1.2.3.9" } };
            // The copy recurses into subfolders; the third argument allows overwriting.
            Assert.True(ProcessData.CopyDirectory(Path.Combine(work, "src"), copy, true, unselected));
            Assert.False(File.Exists(Path.Combine(copy, "x.dcm")));
            Assert.True(File.Exists(Path.Combine(copy, "sub", "y.dcm")));
            // Without overwrite the subfolder's copy fails, and so does the whole copy.
            Assert.False(ProcessData.CopyDirectory(Path.Combine(work, "src"), copy, false, unselected));
        }

        /// <summary>
        /// Saves a small DICOM file under the work folder with fixed patient and study tags; a null
        /// sopClass leaves the SOP Class UID (0008,0016) tag out.
        /// </summary>
        private FileInfo WriteDicom(string name, string sopClass, string studyUid, string seriesUid, string seriesDescription)
        {
            DicomFile file = new DicomFile();
            if (sopClass != null)
                file.Dataset.AddOrUpdate(DicomVR.UI, new DicomTag(0x0008, 0x0016), sopClass);
            file.Dataset.AddOrUpdate(DicomVR.DA, DicomTag.StudyDate, "20200101");
            file.Dataset.AddOrUpdate(DicomVR.SH, DicomTag.AccessionNumber, "ACC1");
            file.Dataset.AddOrUpdate(DicomVR.CS, DicomTag.Modality, "US");
            file.Dataset.AddOrUpdate(DicomVR.LO, DicomTag.StudyDescription, "ECHO");
            file.Dataset.AddOrUpdate(DicomVR.LO, DicomTag.SeriesDescription, seriesDescription);
            file.Dataset.AddOrUpdate(DicomVR.PN, DicomTag.PatientName, "DOE^JOHN");
            file.Dataset.AddOrUpdate(DicomVR.LO, DicomTag.PatientID, "M1");
            file.Dataset.AddOrUpdate(DicomVR.DA, DicomTag.PatientBirthDate, "19800215");
            file.Dataset.AddOrUpdate(DicomVR.CS, DicomTag.PatientSex, "M");
            file.Dataset.AddOrUpdate(DicomVR.UI, DicomTag.StudyInstanceUID, studyUid);
            file.Dataset.AddOrUpdate(DicomVR.UI, DicomTag.SeriesInstanceUID, seriesUid);
            string path = Path.Combine(work, name);
            file.Save(path);
            return new FileInfo(path);
        }

        [Fact]
        public void AutoStartEntry()
        {
            // Registers the auto-start entry under this name for the given executable;
            // IsAutoStartEnabled is true only while the registered path matches the one asked
            // about.
            ProcessData.SetAutoStart("DATA_TRANSFER_TEST", @"C:\DalsaTro\DalsaTro.exe");
            Assert.True(ProcessData.IsAutoStartEnabled("DATA_TRANSFER_TEST", @"C:\DalsaTro\DalsaTro.exe"));
            Assert.False(ProcessData.IsAutoStartEnabled("DATA_TRANSFER_TEST", @"D:\Other\DalsaTro.exe"));
            ProcessData.UnSetAutoStart("DATA_TRANSFER_TEST");
            Assert.False(ProcessData.IsAutoStartEnabled("DATA_TRANSFER_TEST", @"C:\DalsaTro\DalsaTro.exe"));
        }

        [Fact]
        public void TagLineParsing()
        {
            string name, value, tag;
            // A dump line "tag VR//name: value" splits into tag, name and value; the value keeps
            // the colons after the first ": ", as the study time shows.
            ProcessData.ExtractStrings("0008103E LO//Series Description: CHEST", out name, out value, out tag);
            Assert.Equal(new[] { "0008103E", "Series Description", "CHEST" }, new[] { tag, name, value });
            ProcessData.ExtractStrings("00080030 TM//Study Time: 10:20:30", out name, out value, out tag);
            Assert.Equal(new[] { "00080030", "Study Time", "10:20:30" }, new[] { tag, name, value });
        }
    }
}
