/*
 * Static helpers for a desktop tool that collects DICOM images from folders or discs, sorts them
 * into per-study and per-series folders under the process temp folder, writes request files and
 * sends data to a server. The usual path copies a source tree with CopyDirectory or ProcessDCM.
 * ProcessFolder then runs AdvancedGroupDCM, which calls GroupDCMByStudySeriesUID for each file and
 * moves the file into its series folder. Three dictionaries passed by ref are shared along the
 * way: study key to patient fields, series key to description and count, and series UID to a short
 * folder code. LaunchUploadPanel turns those dictionaries into study and series objects. writeTXT,
 * SendFiles with MergeFiles, or SendFilesToNode hand the data on, while the remaining helpers
 * manage the encrypted INI, login, the autostart registry entry and temp folder cleanup through
 * the shared static settings object.
 */
using Dicom;
using Dicom.Media;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using FenviBex.Common;
using FenviBex.Utils;
using static FenviBex.Utils.JalmetixQRC;
using SharedLibraries;
using static SharedLibraries.ShareTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;

namespace DalsaTro.AppClass
{
    /// <summary>
    /// Holds no instance state: every member is static, and the static fields below are shared by
    /// every caller.
    /// </summary>
    class ProcessData
    {
        /// <summary>
        /// Chunk size in bytes for SendFiles. Each upload piece holds at most 65535 bytes, and a
        /// resume offset is the chunk index times this value.
        /// </summary>
        private static int sizeOfEachFile = 65535;
        /// <summary>
        /// Chunk count of the file SendFiles is sending, also used to scale its progress reports.
        /// FileNumber declares a local of the same name and does not touch this field.
        /// </summary>
        private static int filenumber = 0;

        /// <summary>
        /// Cancel flag that SendFiles reads before the send and before each chunk; once it is true,
        /// SendFiles returns false. Nothing in this class resets it, so it stays set until other
        /// code clears it.
        /// </summary>
        public static bool stopSending = false;
        /// <summary>
        /// Lock object that serializes writeTXT, so request files from concurrent callers are
        /// written one at a time.
        /// </summary>
        private static Object _lock = new Object();

        /// <summary>
        /// Per-user registry Run key, from which Windows starts the listed programs at logon; the
        /// three autostart helpers below use it.
        /// </summary>
        private const string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Reports whether the file can be opened for reading while other readers are allowed. Any
        /// exception, such as a missing file or a handle that denies read sharing, yields false.
        /// The using block closes the stream at once.
        /// </summary>
        public static bool IsFileUnLocked(string filename)
        {
            try
            {
                using (System.IO.FileStream stream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Spins without delay until IsFileUnLocked succeeds. It returns only once the file can be
        /// opened, and it blocks the caller for as long as the file cannot be opened, including
        /// when the path does not exist.
        /// </summary>
        public static void WaitForFileReady(string sPath)
        {
            do
            {
                // Wait 'til file is ready.
            } while(!IsFileUnLocked(sPath));
        }


        /// <summary>
        /// Recursively copies files from SourcePath to DestinationPath, skipping DICOMDIR, files
        /// the DICOM library cannot parse, and files whose Series Instance UID matches a seriesUID
        /// in exclusions. It returns true only if no exception reached any level; a missing source
        /// folder returns true with nothing copied.
        /// </summary>
        public static bool CopyDirectory(string SourcePath, string DestinationPath, bool overwriteexisting, IEnumerable<SeriesClass> exclusions = null )
        {
            bool ret = false;
            try
            {
                // A failed subfolder turns this back to false.
                ret = true;
                // Both paths get a trailing backslash, so file and folder names can be appended
                // below by plain concatenation.
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";


                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }

                    // A literal %APPDATA% token in the source path is replaced by the current
                    // user's roaming application data folder before files are listed.
                    if (SourcePath.Contains("%APPDATA%"))
                    {
                        string pRoamingFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        SourcePath = SourcePath.Replace("%APPDATA%", pRoamingFolderPath);
                    }

                    // On a CD/DVD drive the lock wait is skipped. On any other drive, each file is
                    // waited on until it can be opened for reading.
                    DriveInfo driveInfm = new DriveInfo(Path.GetPathRoot(SourcePath));
                    bool bCDDrive = driveInfm.DriveType == DriveType.CDRom ? true : false;

                    FileInfo fileInfo = null;
                    DicomFile dicomIm = null;
                    foreach (string fileName in Directory.GetFiles(SourcePath))
                    {
                        if (!bCDDrive)
                        {
                            // Wait until file is ready.
                            WaitForFileReady(fileName);
                        }
                        fileInfo = new FileInfo(fileName);
                        if (fileInfo.Name == "DICOMDIR")
                            continue;
                        // A DicomFileException skips just that file. Any other exception from Open
                        // falls to the outer catch, which stops the remaining files and folders at
                        // this level and makes the call return false.
                        try
                        {
                            dicomIm = DicomFile.Open(fileInfo.FullName);
                            if (dicomIm == null)
                                continue;
                        }
                        catch (DicomFileException)
                        {
                            continue;
                        }


                        // A file whose dataset lacks the Series Instance UID tag is always copied.
                        // A file with the tag is skipped when any exclusion has the same seriesUID
                        // under ordinal string equality. A null exclusions list skips nothing.
                        if (dicomIm.Dataset.Contains(DicomTag.SeriesInstanceUID))
                        {
                            string sInUID = dicomIm.Dataset.Get<string>(DicomTag.SeriesInstanceUID, "");
                            var filtered = exclusions == null ? null : exclusions.Where(sc => string.Equals(sc.seriesUID, sInUID));
                            if( filtered != null && 
                                filtered.Count() > 0 )
                            {
                                continue;
                            }
                        }


                        // With overwriteexisting false, an existing target makes CopyTo throw,
                        // which ends this level through the outer catch with false.
                        fileInfo.CopyTo(DestinationPath + fileInfo.Name, overwriteexisting);
                    }

                    DirectoryInfo subDirInfo = null;
                    // Each subfolder is copied recursively with the same options. A false from any
                    // of them makes this call return false, while the other subfolders still run.
                    foreach (string subdir in Directory.GetDirectories(SourcePath))
                    {
                        subDirInfo = new DirectoryInfo(subdir);
                        if (CopyDirectory(subdir, DestinationPath + subDirInfo.Name, overwriteexisting, exclusions) == false)
                            ret = false;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Recursively copies every file, DICOM or not, and gives each copy the given extension
        /// through Path.ChangeExtension. For example, scan.img becomes scan.dcm and a file with no
        /// extension gains .dcm. The result is true unless an exception occurred at some level.
        /// </summary>
        public static bool CopyDirectoryChangeExtension(string SourcePath, string DestinationPath, bool overwriteexisting, string extension = ".dcm")
        {
            bool ret = false;
            try
            {
                // A failed subfolder turns this back to false.
                ret = true;
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }

                    foreach (string fileName in Directory.GetFiles(SourcePath))
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        fileInfo.CopyTo(DestinationPath + Path.ChangeExtension(fileInfo.Name, extension), overwriteexisting);
                    }

                    foreach (string subdir in Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo subDirInfo = new DirectoryInfo(subdir);

                        if (CopyDirectoryChangeExtension(subdir, DestinationPath + Path.ChangeExtension(subDirInfo.Name,extension), overwriteexisting, extension) == false)
                            ret = false;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Recursively copies all files, skipping the subfolder whose path equals excludefolder.
        /// Errors are shown in a message box and yield false. Each level catches its own errors, so
        /// a nested failure shows one box and the parent carries on with its other folders.
        /// </summary>
        public static bool CopyDirectoryExcludeFolder(string SourcePath, string DestinationPath, bool overwriteexisting, string excludefolder)
        {
            bool ret = false;
            try
            {
                // A failed subfolder turns this back to false.
                ret = true;
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }

                    foreach (string fileName in Directory.GetFiles(SourcePath))
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        fileInfo.CopyTo(DestinationPath + fileInfo.Name, overwriteexisting);
                    }

                    foreach (string subdir in Directory.GetDirectories(SourcePath))
                    {
                        // The comparison is exact and case-sensitive against the path
                        // GetDirectories returns. That path is SourcePath, with its added trailing
                        // backslash, plus the folder name, so excludefolder must match that form.
                        if (subdir.Equals(excludefolder))
                            continue;

                        DirectoryInfo subDirInfo = new DirectoryInfo(subdir);

                        if (CopyDirectoryExcludeFolder(subdir, DestinationPath + subDirInfo.Name, overwriteexisting, excludefolder) == false)
                            ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("CopyDirectoryExcludeFolder Error:" + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Moves files instead of copying them, recreating the folder tree under DestinationPath
        /// and skipping the excludefolder subtree. A file whose name already exists at the target
        /// stays in the source. Source folders themselves are not deleted, so the emptied tree
        /// remains.
        /// </summary>
        public static bool MoveDirectoryExcludeFolder(string SourcePath, string DestinationPath, string excludefolder)
        {
            bool ret = false;
            try
            {
                // A failed subfolder turns this back to false.
                ret = true;
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";

                if (Directory.Exists(SourcePath))
                {
                    if (Directory.Exists(DestinationPath) == false)
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }

                    foreach (string fileName in Directory.GetFiles(SourcePath))
                    {
                        FileInfo fileInfo = new FileInfo(fileName);
                        if( !File.Exists(DestinationPath + fileInfo.Name))
                        {
                            fileInfo.MoveTo(DestinationPath + fileInfo.Name);
                        }

                    }

                    foreach (string subdir in Directory.GetDirectories(SourcePath))
                    {
                        if (subdir.Equals(excludefolder))
                            continue;

                        DirectoryInfo subDirInfo = new DirectoryInfo(subdir);

                        if (MoveDirectoryExcludeFolder(subdir, DestinationPath + subDirInfo.Name, excludefolder) == false)
                            ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("MoveDirectoryExcludeFolder Error:" + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reads the DICOMDIR in sourcefolder and fills the same three dictionaries as
        /// GroupDCMByStudySeriesUID without opening image files. sourcefolder must end with a path
        /// separator because the file name is appended directly. Patient fields come from the top
        /// record, study key, description and date from the next level, and modality, series UID
        /// and description from the third. Each lowest record supplies a SOP class and adds one to
        /// its series count.
        /// </summary>
        public static void ProcessDicomDir(string sourcefolder, ref Dictionary<string, string> studyDic,
                                                                ref Dictionary<string, string> seriesDic,
                                                                ref Dictionary<string, string> seriesUIDMap)
        {

            DicomDirectory dicomDir = DicomDirectory.Open(sourcefolder + "DICOMDIR");
            string sopClassUID = string.Empty;
            string mrn = string.Empty;
            string name = string.Empty;
            string dob = string.Empty;
            string sex = string.Empty;
            string acc = string.Empty;
            string modality = string.Empty;
            string studydesc = string.Empty;
            string studydate = string.Empty;
            string subfolder = string.Empty;
            string seriesUID = string.Empty;
            string seriesdesc = "SERIES";
            // The field variables live outside the loops, and each optional read sits in an empty
            // catch. A record lacking a tag therefore inherits the value read from an earlier
            // record.
            foreach (DicomDirectoryRecord record in dicomDir.RootDirectoryRecordCollection)
            {
                name = record.Get<string>(DicomTag.PatientName, 0);
                mrn = record.Get<string>(DicomTag.PatientID, 0);
                try { dob = record.Get<string>(DicomTag.PatientBirthDate, 0); }
                catch { }
                try { sex = record.Get<string>(DicomTag.PatientSex, 0); }
                catch { }
                try { acc = record.Get<string>(DicomTag.AccessionNumber, 0); }
                catch { }

                foreach (DicomDirectoryRecord studyrecord in record.LowerLevelDirectoryRecordCollection)
                {
                    // The study key is the owner's first '|' part, a tilde and the Study Instance
                    // UID. For owner abc|x and study UID 1.2.3 the key is abc~1.2.3, which is also
                    // the study's folder name under the process temp folder.
                    try { subfolder = ShareTypes.settings.OWNER.Split('|')[0] + "~" + studyrecord.Get<string>(DicomTag.StudyInstanceUID, 0); }
                    catch { }
                    try { studydesc = studyrecord.Get<string>(DicomTag.StudyDescription, 0); }
                    catch { }
                    try { studydate = studyrecord.Get<string>(DicomTag.StudyDate, 0);}
                    catch { }

                    foreach (DicomDirectoryRecord imagerecord in studyrecord.LowerLevelDirectoryRecordCollection)
                    {
                        try { modality = imagerecord.Get<string>(DicomTag.Modality, 0); }
                        catch { }

                        seriesUID = imagerecord.Get<string>(DicomTag.SeriesInstanceUID, 0);
                        try { seriesdesc = imagerecord.Get<string>(DicomTag.SeriesDescription, 0); }
                        catch { seriesdesc = "SERIES"; }

                        foreach (DicomDirectoryRecord mediarecord in imagerecord.LowerLevelDirectoryRecordCollection)
                        {
                            try { sopClassUID = mediarecord.Get<string>(DicomTag.ReferencedSOPClassUIDInFile, 0); }
                            catch { }

                            //save studydic
                            string studyFolder_key = subfolder;
                            string dirPath = "";
                            // Skips the record when the study key would resolve to a path outside
                            // the process temp folder.
                            if (!IsInsideFolder(ShareTypes.settings.ProcessTempFolder, Path.Combine(ShareTypes.settings.ProcessTempFolder, subfolder)))
                                continue;
                            // The first record of a study stores the eight patient and study
                            // fields, joined by '|' in the order LaunchUploadPanel reads them
                            // back, and creates the study folder.
                            if (!studyDic.ContainsKey(studyFolder_key))
                            {
                                string dirvalue = mrn + "|" + name + "|" + dob + "|" + sex + "|" + acc + "|" + modality + "|" + studydesc + "|" + studydate;
                                studyDic.Add(studyFolder_key, dirvalue);

                                //get study temp folder - each study has a separate temp folder
                                dirPath = Path.Combine(ShareTypes.settings.ProcessTempFolder, subfolder);
                                if (!Directory.Exists(dirPath))
                                    Directory.CreateDirectory(dirPath);

                            }
                            else
                            {
                                dirPath = Path.Combine(ShareTypes.settings.ProcessTempFolder, studyFolder_key);
                            }

                            //save seriesDic
                            if (!seriesUIDMap.ContainsKey(seriesUID))
                            {
                                // Each new series UID gets "0" plus the current map count: the
                                // first becomes 00, the tenth 09 and the eleventh 010. Entries are
                                // only ever added, so a code stays fixed for as long as the map
                                // lives.
                                seriesUIDMap.Add(seriesUID, "0" + seriesUIDMap.Count.ToString());
                            }
                            // Here the series key is study key, '|', series UID, a backslash and
                            // the short code. The value holds description, image count and SOP
                            // class, also joined by '|'.
                            var seriesFolder_key = subfolder + "|" + seriesUID + @"\" + seriesUIDMap[seriesUID];

                            // The middle field counts images. It starts at 1, and each later
                            // record parses it and adds one, so 1 becomes 2. Parsing as UInt16
                            // throws once the stored count reaches 65536.
                            if (!seriesDic.ContainsKey(seriesFolder_key))
                            {
                                string seriesValue = seriesdesc + "|1|" + sopClassUID;
                                seriesDic.Add(seriesFolder_key, seriesValue);
                            }
                            else
                            {
                                // Update DCM Number
                                int number = Convert.ToUInt16(seriesDic[seriesFolder_key].Split('|')[1]) + 1;
                                string seriesValue = seriesdesc + "|" + number.ToString() + "|" + sopClassUID;
                                seriesDic[seriesFolder_key] = seriesValue;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Groups every DICOM file below destinationfolder into study and series folders through
        /// AdvancedGroupDCM, then removes from the process temp folder anything that is not a known
        /// study. It returns 1 when grouping ran without an exception and at least one study is
        /// known, 3 when it ran but no study is known, and 0 when it failed.
        /// </summary>
        public static int ProcessFolder(string destinationfolder, ref Dictionary<string, string> study, ref Dictionary<string, string> series, ref Dictionary<string, string> seriesUIDMap)
        {
            DirectoryInfo destinationFolder = new DirectoryInfo(destinationfolder);

            Dictionary<string, string> studytemp = new Dictionary<string, string>();
            // studytemp now refers to the same dictionary as study, so AdvancedGroupDCM fills the
            // caller's dictionary directly.
            studytemp = study;
            bool ret = AdvancedGroupDCM(destinationFolder, ref studytemp, ref series, "", ref seriesUIDMap);

            
            // Empty all the left-over unprocessed files/folders (e.g. DICOMDIR)
            DirectoryInfo tempfolder = new DirectoryInfo(ShareTypes.settings.ProcessTempFolder);
            // Each subfolder of the process temp folder whose name is not a study key is deleted
            // with its contents, and so is each loose file in the folder itself. The study folders
            // and the temp folder stay.
            foreach (DirectoryInfo subdir in tempfolder.GetDirectories().Where(d => !studytemp.Keys.Any(p => p.Equals(d.Name))))
            {
                Empty(subdir.FullName);
            }
            foreach (string file in Directory.GetFiles(ShareTypes.settings.ProcessTempFolder))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            study = studytemp;
            if (ret)
            {
                if (study.Count > 0)
                    return 1;
                else
                    return 3;
            }
            return 0;
        }

        /// <summary>
        /// Turns the study and series dictionaries into PatientInfoClass and SeriesClass objects.
        /// Each study value is split into its eight '|' fields, and series are matched to a study
        /// by the part of the series key before the first '|'. It returns 1 in every case, and a
        /// study value with fewer than eight fields throws IndexOutOfRangeException.
        /// </summary>
        public static int LaunchUploadPanel(string sendToServerFoldername, string destinationfolder, ref Dictionary<string, string> study, ref Dictionary<string, string> series )
        {
            DirectoryInfo destinationFolder = new DirectoryInfo(destinationfolder);

            BindingList<PatientInfoClass> _studies = new BindingList<PatientInfoClass>();
            BindingList<SeriesClass> _series = new BindingList<SeriesClass>();

            Dictionary<string, string> sopclasstable = new Dictionary<string, string>();

            PatientInfoClass studyClass = null;
            string[] items;

            foreach( string studyUID in study.Keys )
            {
                items = study[studyUID].Split('|');

                // Fill _study items
                studyClass = new PatientInfoClass();
                studyClass.StudyUID = studyUID;
                studyClass.MRN = items[0];

                string name = items[1];
                studyClass.Name = name;
                // Name parts are split on '^': DOE^JOHN^Q gives last name DOE, first name JOHN and
                // middle initial Q, and any missing parts become empty strings.
                string[] nameparts = name.Split('^');
                studyClass.LastName = (nameparts.Length >= 1) ? nameparts[0] : "";
                studyClass.FirstName = (nameparts.Length >= 2) ? nameparts[1] : "";
                studyClass.MI = (nameparts.Length >= 3) ? nameparts[2] : "";

                string dob = items[2];
                // An eight-character date such as 19800131 becomes 1980-01-31; a date of any other
                // length is kept as it is.
                if (dob.Length == 8)
                {
                    dob = String.Format("{0}-{1}-{2}", dob.Substring(0, 4), dob.Substring(4, 2), dob.Substring(6, 2));

                }
                studyClass.DOB = dob;

                studyClass.Sex = items[3];
                // The upload temp folder is the study folder under the process temp folder plus
                // sendToServerFoldername.
                studyClass.Temfolder = Path.Combine(ShareTypes.settings.ProcessTempFolder, studyUID, sendToServerFoldername);
                studyClass.Subfolder = studyUID;
                studyClass.Selected = false;
                studyClass.GenerateNewPatientID = true;

                studyClass.Accession = items[4];
                studyClass.Modality = items[5];
                studyClass.DESC = items[6];

                string studyDate = items[7];
                if (studyDate.Length == 8)
                {
                    studyDate = String.Format("{0}-{1}-{2}", studyDate.Substring(0, 4), studyDate.Substring(4, 2), studyDate.Substring(6, 2));
                }
                studyClass.StudyDate = studyDate;
                
                // Studies with an empty MRN or key are left out of the study list, but their
                // series are still gathered below.
                if (studyClass.MRN != "" && studyClass.StudyUID != "")
                    _studies.Add(studyClass);

                // Keeps the series keys whose text before the first '|' equals this study key.
                var filtered = series.Keys.Select(item => new { item, serieskeypart = item.Split('\\')[0] })
                         .Where(d => d.serieskeypart.Split('|')[0].Equals(studyUID))
                         .Select(d => d.item);

                // Fill _series items
               foreach (string key in filtered)
               {
                   SeriesClass seriesClass = new SeriesClass();

                   // The key layout is study|X\code. SOPUID takes X, seriesUID takes the short
                   // code after the backslash, and the value's first two fields give the
                   // description and the image count.
                   items = key.Split('\\');
                   seriesClass.StudyUID = studyUID;
                   seriesClass.SOPUID = items[0].Split('|')[1];
                   seriesClass.seriesUID = items[1];
                   string[] childitems = series[key].Split('|');
                   seriesClass.seriesDesc = childitems[0];
                   seriesClass.DCMNumber = childitems[1];
                   // IsStatic is the inverse of IsDynamicImage applied to the SOPUID field.
                   seriesClass.IsStatic = !IsDynamicImage(seriesClass.SOPUID);
                   
                   if (seriesClass.StudyUID != "")
                       _series.Add(seriesClass);
               }
            }
            
            return 1;
        }

        /// <summary>
        /// Returns true only for three fixed SOP class UIDs and false for every other string; a
        /// null argument throws.
        /// </summary>
        public static bool IsDynamicImage(string sopClassUID)
        {
            if (sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.12.1") ||
                sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.3.1") ||
                sopClassUID.Equals("1.2.840.10008.5.1.4.1.1.6.1"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the source tree into destinationfolder, overwriting existing files. Unless the
        /// settings mark the source as the dashboard, it then removes every non-DICOM file from the
        /// copy.
        /// </summary>
        public static void ProcessDCM(string sourcefolder, string destinationfolder, string excludefolder)
        {
            string subfolder = destinationfolder;
            CopyDirectory(sourcefolder, subfolder, true);
            if (!ShareTypes.settings.isFromDicomDashboard)
            {
                DeleteNonDCMFile(new DirectoryInfo(subfolder));
            }
        }

        /// <summary>
        /// Removes non-DICOM files and DICOMDIR from an existing folder tree without copying
        /// anything first.
        /// </summary>
        public static void ProcessDCM(string destinationfolder)
        {
                // delete all non-dcm files and directories that in main folder
                DeleteNonDCMFile(new DirectoryInfo(destinationfolder));
        }

        /// <summary>
        /// Writes one request file in INI form, section Request, into tmpfolder while holding
        /// _lock. The name is the user name, an underscore, folder without its last three
        /// characters, the time as HHmmss, the ten-thousandths of a second, then .INBOX. Folder
        /// ABCDEF123 at 15:30:12.4567 gives user_ABCDEF.153012.4567.INBOX, and a folder shorter
        /// than three characters makes Substring throw.
        /// </summary>
        public static void writeTXT(string tmpfolder, string MRN, string Source, string MRNPrefix, string AccPrefix, bool GenerateNewPatientID, string folder, string subfolder, string name, string DOB, string sex, string accession, bool IsStatic)
        {
            lock (_lock)
            {
                string format = "ffff";
                string second = DateTime.Now.ToString("HHmmss");
                string ms = DateTime.Now.ToString(format);
                string tmp = folder.Substring(0, folder.Length - 3) + "." + second + "." + ms;
                string strtxt = tmpfolder + "\\" + ShareTypes.settings.UserName + "_" + tmp + ".INBOX";
                string dir = string.IsNullOrEmpty(subfolder) ? folder : folder + "\\" + subfolder;
                ReadWriteINIfile.SaveSectionValue("Request", "Password", ShareTypes.settings.PassWord, strtxt);
                // The Folder entry joins the upload root (a fixed default when Initial.uploadpath
                // is null), the user name and folder, plus subfolder when one is given.
                ReadWriteINIfile.SaveSectionValue("Request", "Folder", ((Initial.uploadpath == null) ? @"C:\JalmetixCloud\Dropbox\" : Initial.uploadpath) + ShareTypes.settings.UserName + @"\" + dir, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "Owner", ShareTypes.settings.OWNER.Split('|')[0], strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "AccountID", ShareTypes.settings.UserName, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "MRN", MRN, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "FullName", name, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "DOB", DOB, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "Sex", sex, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "Source", Source, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "Accession", accession, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "MRNPrefix", MRNPrefix, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "AccPrefix", AccPrefix, strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "GenerateNewPatientID", GenerateNewPatientID.ToString(), strtxt);
                // MultiFrame is 0 for static series and 1 otherwise. ImagePacking pwpk matches the
                // .pwpk names that AdvancedGroupDCM gives grouped images.
                ReadWriteINIfile.SaveSectionValue("Request", "MultiFrame", IsStatic ? "0" : "1", strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "ImagePacking", "pwpk", strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "MRNSuffix", "", strtxt);
                ReadWriteINIfile.SaveSectionValue("Request", "AccSuffix", "", strtxt);
            }
        }

        /// <summary>
        /// Recursively deletes each file the DICOM check rejects, plus any DICOMDIR, while keeping
        /// .INBOX request files. Attributes are reset to Normal first, so read-only files can be
        /// deleted. Exceptions are not caught here and reach the caller.
        /// </summary>
        public static void DeleteNonDCMFile(DirectoryInfo root)
        {
            FileInfo[] AllCurrentFiles = null;
            AllCurrentFiles = root.GetFiles("*.*");
            if (AllCurrentFiles != null)
            {
                foreach (FileInfo fi in AllCurrentFiles)
                {
                    if (fi.Name.EndsWith(".INBOX"))
                        continue;

                    if (!DicomImage.Dicom.isDicom(fi.FullName) || fi.Name=="DICOMDIR")
                    {
                        File.SetAttributes(fi.FullName, FileAttributes.Normal);
                        File.Delete(fi.FullName);
                    }
                }

                foreach (DirectoryInfo subdir in root.GetDirectories())
                {
                    DeleteNonDCMFile(subdir);
                }
            }
        }

        /// <summary>
        /// Packs every file in the tree except DICOMDIR in place, passing the same path as source
        /// and target to the native packer. A return code other than 1 shows a message box and the
        /// loop goes on. False is returned only when an exception reaches this level.
        /// </summary>
        public static bool CompressDCMFileByQRC(DirectoryInfo root)
        {
            try
            {
                FileInfo[] AllCurrentFiles = null;
                AllCurrentFiles = root.GetFiles("*.*");
                if (AllCurrentFiles != null)
                {
                    foreach (FileInfo fi in AllCurrentFiles)
                    {
                        if (fi.Name == "DICOMDIR")
                            continue;

                        File.SetAttributes(fi.FullName, FileAttributes.Normal);
                        int ret = ExternFunctions.pqr_PackDcmForCloud(fi.FullName, fi.FullName);

                        if (ret != 1)
                        {
                            MessageBox.Show("pqr_PackDcmForCloud error code:" + ret);
                        }

                    }

                    foreach (DirectoryInfo subdir in root.GetDirectories())
                    {
                        CompressDCMFileByQRC(subdir);
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the tag list of one file and returns the series folder it belongs in:
        /// ProcessTempFolder\studyKey\code\sopClassUID. On the way it creates the folders and
        /// updates the three dictionaries. It returns an empty string when the file gives no tags,
        /// when MRN, name or SOP class is missing, or when the study or series path would leave its
        /// parent folder.
        /// </summary>
        private static string GroupDCMByStudySeriesUID(FileInfo fi, ref Dictionary<string, string> studyDic, ref Dictionary<string, string> seriesDic, ref Dictionary<string, string> seriesUIDMap)
        {
            List<string> s2 = new List<string>();

            // get dicom tag list
            DicomImage.Dicom.isDicom(fi.FullName, ref s2);

            if (s2.Count == 0)
                return string.Empty;

            string s4, s5, s11;
            string mrn = string.Empty;
            string name = string.Empty;
            string dob = string.Empty;
            string sex = string.Empty;
            string acc = string.Empty;
            string modality = string.Empty;
            string studydesc = string.Empty;
            string studydate = string.Empty;
            string subfolder = string.Empty;
            string seriesUID = string.Empty;
            string seriesdesc = "SERIES";
            string sopClassUID = string.Empty;

            foreach (string s3 in s2)
            {
                // ExtractStrings splits each entry into its eight-character tag code and its
                // value. The switch stores the values its cases name and ignores every other tag.
                ExtractStrings(s3, out s4, out s5, out s11);

                switch (s11)
                {
                    case "00080016":
                        sopClassUID = s5;
                        break;
                    case "00100010":
                        name = Functions.ConvertUnicodeToANSI(s5);
                        break;
                    case "00100020":
                        mrn = s5;
                        break;
                    case "00100030":
                        dob = s5;
                        break;
                    case "00100040":
                        sex = s5;
                        break;
                    case "00080020":
                        studydate = s5;
                        break;
                    case "00080050":
                        acc = s5;
                        break;
                    case "00080060":
                        modality = s5;
                        break;
                    case "00081030":
                        studydesc = s5;
                        break;
                    case "0020000D":
                        subfolder = ShareTypes.settings.OWNER.Split('|')[0] + "~" + s5;
                        break;
                    case "0020000E":
                        seriesUID = s5;
                        // A new series UID gets the next short code, using the same 0-prefixed
                        // count as ProcessDicomDir: 00, 01 and so on.
                        if (!seriesUIDMap.ContainsKey(seriesUID))
                            seriesUIDMap.Add(seriesUID, "0" + seriesUIDMap.Count.ToString());
                        break;
                    case "0008103E":
                        // An empty series description falls back to SERIES, the same default used
                        // when the tag is absent.
                        seriesdesc = string.IsNullOrEmpty(s5) ? "SERIES" : s5;
                        break;
                }
            }

            if (string.IsNullOrEmpty(mrn) || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(sopClassUID))
                return string.Empty;

            // study and series folders must stay below the process temp folder
            string studyCheckPath = Path.Combine(ShareTypes.settings.ProcessTempFolder, subfolder);
            string seriesCheckPath = Path.Combine(Path.Combine(studyCheckPath, seriesUIDMap[seriesUID]), sopClassUID);
            // Both checks must pass: the study folder must lie strictly below the process temp
            // folder, and the series folder strictly below the study folder. A UID holding .. or a
            // rooted part fails here.
            if (!IsInsideFolder(ShareTypes.settings.ProcessTempFolder, studyCheckPath) ||
                !IsInsideFolder(studyCheckPath, seriesCheckPath))
                return string.Empty;

            //save studyDic
            string studyFolder_key = subfolder;
            string dirPath = "";
            string seriesPath = "";
            if (!studyDic.ContainsKey(studyFolder_key))
            {
                // The eight fields are stored in the order LaunchUploadPanel reads them. Later
                // files of the same study keep the first file's values.
                string dirvalue = mrn + "|" + name + "|" + dob + "|" + sex + "|" + acc + "|" + modality + "|" + studydesc + "|" + studydate;
                studyDic.Add(studyFolder_key, dirvalue);

                //get study temp folder - each study has a separate temp folder

                dirPath = Path.Combine(ShareTypes.settings.ProcessTempFolder, subfolder);
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);

            }
            else
            {
                dirPath = Path.Combine(ShareTypes.settings.ProcessTempFolder, studyFolder_key);
            }

            //save seriesDic
            var seriesFolder_key = subfolder + "|" + sopClassUID + @"\" + seriesUIDMap[seriesUID];
            if (!seriesDic.ContainsKey(seriesFolder_key))
            {
                // A new key starts with count 1 and gets its folder study\code\sopClass.
                string seriesValue = seriesdesc + "|1";
                seriesDic.Add(seriesFolder_key, seriesValue);

                //get series temp folder -  each series has a separate temp folder under study temp folder
                seriesPath = Path.Combine(dirPath, seriesUIDMap[seriesUID]);
                seriesPath = Path.Combine(seriesPath, sopClassUID);
                if (!Directory.Exists(seriesPath))
                    Directory.CreateDirectory(seriesPath);
            }
            else
            {
                // Update DCM Number
                int number = Convert.ToUInt16(seriesDic[seriesFolder_key].Split('|')[1]) + 1;
                string seriesValue = seriesdesc + "|" + number.ToString();
                seriesDic[seriesFolder_key] = seriesValue;

                // For later files the same folder path is rebuilt from the key: the part before
                // '|' is the study key, the part after it is the SOP class, and the part after the
                // backslash is the code.
                var seriesInfo = seriesFolder_key.Split('\\');
                var seriesInfo1 = seriesInfo[0];
                var seriesInfo2 = seriesInfo[1];
                string fk = seriesInfo1.Split('|')[0];
                string fs = seriesInfo1.Split('|')[1];

                seriesPath = Path.Combine(Path.Combine(ShareTypes.settings.ProcessTempFolder, fk), seriesInfo2);
                seriesPath = Path.Combine(seriesPath, fs);
            }

           

            return seriesPath;
        }

        /// <summary>
        /// Resolves both paths to full form and reports, ignoring case, whether path lies strictly
        /// below baseFolder. With base C:\Temp, the path C:\Temp\abc~1.2 is inside, but C:\Temp
        /// itself and C:\Temp\..\x are not. C:\TempX\a is not inside either, because the base gets
        /// a trailing separator before the prefix test. An empty base means the current directory,
        /// and any exception from path resolution yields false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                                  .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves each file of root that GroupDCMByStudySeriesUID accepts into its series folder,
        /// then recurses into subfolders. Rejected files stay where they are. Any exception shows a
        /// message box and returns false for this level.
        /// </summary>
        public static bool AdvancedGroupDCM(DirectoryInfo root, ref Dictionary<string, string> studyDic, ref Dictionary<string, string> seriesDic, string dirname, ref Dictionary<string, string> seriesUIDMap)
        {
            try
            {
                FileInfo[] AllCurrentFiles = null;
                AllCurrentFiles = root.GetFiles("*.*");
                if (AllCurrentFiles != null)
                {
                    foreach (FileInfo fi in AllCurrentFiles)
                    {
                        string folder_key = GroupDCMByStudySeriesUID(fi, ref studyDic, ref seriesDic, ref seriesUIDMap);
                        if (!string.IsNullOrEmpty(folder_key))
                        {
                            string imagename = "IMAGE_";
                            // The image name counts the files already in the series folder: 0
                            // files give IMAGE_00, 9 give IMAGE_09 and 12 give IMAGE_12, each with
                            // the .pwpk extension.
                            if (FileNumber(folder_key) < 10)
                                imagename = imagename + "0" + (FileNumber(folder_key)).ToString();
                            else
                                imagename = imagename + (FileNumber(folder_key)).ToString();

                            string newFileName_key = folder_key + "\\" + imagename + ".pwpk";

                            // If that name is already taken, the file is not moved and stays in
                            // its source folder.
                            if (!File.Exists(newFileName_key))
                            {
                                fi.MoveTo(newFileName_key);
                            }

                        }
                    }

                    // Subfolders whose names equal a study key are skipped, so the study folders
                    // this grouping creates are not walked again when root contains them.
                    foreach (DirectoryInfo subdir in root.GetDirectories())
                    {
                        bool bExist = false;
                        foreach (string key in studyDic.Keys)
                        {
                            if (key.Trim().Equals(subdir.Name))
                            {
                                bExist = true;
                                break;
                            }
                        }
                        if (!bExist)
                        {
                            // dirname gathers the walked folder names joined by underscores, so A
                            // then B gives A_B; it is only passed on to the next level.
                            if (!string.IsNullOrEmpty(dirname))
                              AdvancedGroupDCM(subdir, ref studyDic, ref seriesDic, dirname + "_" + subdir.Name, ref seriesUIDMap);
                            else
                              AdvancedGroupDCM(subdir, ref studyDic, ref seriesDic, subdir.Name, ref seriesUIDMap);
                        }
                    }
                }

                return true;
            }
            catch( Exception e)
            {
                MessageBox.Show("error:" + e.Message );
                return false;
            }
        }

        /// <summary>
        /// Counts the files directly in folder, not those in subfolders; a missing folder throws.
        /// </summary>
        public static int FileNumber(string folder)
        {
            int filenumber = 0;
            DirectoryInfo di2 = new DirectoryInfo(folder);
            foreach (FileInfo fi in di2.GetFiles("*.*"))
            {
                filenumber++;
            }
            return filenumber;
        }

        /// <summary>
        /// Zips the whole inputfoldername tree into outputzipname with SharpZipLib's FastZip, with
        /// recursion on and a null filter that includes every file.
        /// </summary>
        public static void DoCompress(string outputzipname, string inputfoldername)
        {
            FastZip fz = new FastZip();
            bool recurse = true;
            string filter = null;
            fz.CreateZip(outputzipname, inputfoldername, recurse, filter);
        }

        /// <summary>
        /// Ensures the folder ends with a separator, then passes it to the native upload function
        /// with the node address, port, channel, owner, source, dynamic flag and prefixes. Return
        /// code 1 means success; any other code is shown to the user and returned.
        /// </summary>
        public static int SendFilesToNode(string folder, string NodeIP, int Port, string Channel, string Owner, string Source, int Dynamic, string MRNPrefix, string AccPrefix)
        {
            string Package = folder;

            if (!Package.EndsWith(Path.DirectorySeparatorChar.ToString()))
                Package = Package + Path.DirectorySeparatorChar;

            int ret = ExternFunctions.pqr_DicomFilesUploadToJalmetixNode(Package, NodeIP, Port, Channel, Owner, Source, Dynamic, MRNPrefix, AccPrefix);
            if (ret != 1)
            {
                MessageBox.Show("pqr_DicomFilesUploadToJalmetixNode error code:" + ret);
            }

            return ret;
        }

        /// <summary>
        /// Uploads one file in chunks of sizeOfEachFile bytes, resuming after chunk currentChunk,
        /// and reports progress to a BackgroundWorker sender. A 150000-byte file gives 3 chunks:
        /// two of 65535 bytes and one of 18930. With currentChunk 2, the stream seeks to 131070 and
        /// only chunk 3 is sent. The result is false when stopSending is set or on any exception,
        /// and true otherwise.
        /// </summary>
        public static bool SendFiles(string strFile, string serverFolder, int currentChunk, ref string foldername, object sender)
        {
            FileInfo f = new FileInfo(strFile);

            double n = f.Length / (double)sizeOfEachFile;
            filenumber = (int)n;
            if ((f.Length % sizeOfEachFile) != 0)
                filenumber++;
            // The server folder is chosen once per transfer: serverFolder if given, otherwise a
            // timestamp. It is saved encrypted in the temp INI and handed back through foldername
            // for later calls, and MergeFiles removes the INI entry afterwards.
            if ( string.IsNullOrEmpty(foldername) )
            {
                if( !string.IsNullOrEmpty(serverFolder))
                {
                    foldername = serverFolder;
                }
                else
                {
                    foldername = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                }
                string foldernameEnc = CryptorEngine.Encrypt(foldername, true);
                ReadWriteINIfile.SaveSectionValue(ShareTypes.settings.DATA_TRANSFER, "folderName", foldernameEnc, Functions.GetWinTempPath() + "DalsaTro.ini");
            }

            try
            {
                if (stopSending)
                    return false;

                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read))
                {
                    if (currentChunk > 0)
                    {
                        fs.Seek( currentChunk * sizeOfEachFile, SeekOrigin.Begin);
                    }
                    for (int i = currentChunk + 1; i <= filenumber; i++)
                    {
                        if (stopSending)
                            return false;

                        string pureFileName = Path.GetFileNameWithoutExtension(strFile);
                        string ext = Path.GetExtension(strFile);
                        byte[] b = new byte[sizeOfEachFile];
                        // The last read returns fewer bytes, and the buffer is shrunk to that
                        // length so no padding is uploaded.
                        int read = fs.Read(b, 0, sizeOfEachFile);
                        if (read > 0)
                        {
                            Array.Resize(ref b, read);
                            // Chunk names pad the 1-based index to five digits and end with .tmp,
                            // so chunk 3 of scan.zip is named scan.00003.zip.tmp.
                            string fileName = pureFileName + "." + i.ToString().PadLeft(5, Convert.ToChar("0")) + ext + ".tmp";                                                        
                            UserServiceProxy.DataUpload(foldername, fileName, b);
                        }

                        // Progress is i out of filenumber as a truncated percentage: for 3 chunks
                        // the reports are 33, 66 and 100.
                        if (sender != null)
                        {
                            (sender as BackgroundWorker).ReportProgress( (int)((100.0/filenumber) * i), null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("error :" + ex.Message);
                return false;
            }

            if (stopSending)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Asks the server to merge the uploaded chunks in foldername, and only the reply OK counts
        /// as success. On success the saved folder name and chunk entries are removed from the temp
        /// INI; on failure they are kept.
        /// </summary>
        public static bool MergeFiles(string foldername)
        {
            string r = UserServiceProxy.Merge(foldername);
            if (!r.Equals("OK"))
                return false;

            ReadWriteINIfile.DeleteSectionValue(ShareTypes.settings.DATA_TRANSFER, "folderName", Functions.GetWinTempPath() + "DalsaTro.ini");
            ReadWriteINIfile.DeleteSectionValue(ShareTypes.settings.DATA_TRANSFER, "SendChunk", Functions.GetWinTempPath() + "DalsaTro.ini");
            
            return true;
        }

        /// <summary>
        /// Recursively deletes all files and subfolders of foldername, clearing read-only
        /// attributes first. The folder itself is removed too, unless its path string equals one of
        /// the three configured temp roots, which are only emptied. An exception ends that level
        /// silently.
        /// </summary>
        public static void Empty(string foldername)
        {
            if (!Directory.Exists(foldername))
                return;

            try
            {
                foreach (String directory in Directory.GetDirectories(foldername))
                {
                    Empty(directory);
                }

                foreach (String file in Directory.GetFiles(foldername))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                if (!foldername.Equals(ShareTypes.settings.DataTempFolder) &&
                    !foldername.Equals(ShareTypes.settings.ProcessTempFolder) &&
                    !foldername.Equals(ShareTypes.settings.UnProcessedFileTempFolder))
                {
                    Directory.Delete(foldername);
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Works like Empty, except that a folder whose path contains excludeFolder as a substring
        /// keeps its files and is not deleted. The parents of such a folder are not empty, so their
        /// Directory.Delete throws. The empty catch swallows that, and the chain of parents stays
        /// in place.
        /// </summary>
        public static void EmptyExclude(string foldername, string excludeFolder)
        {
            try
            {
                foreach (String directory in Directory.GetDirectories(foldername))
                {
                    EmptyExclude(directory, excludeFolder);
                }

                if (!foldername.Contains(excludeFolder))
                {
                    foreach (String file in Directory.GetFiles(foldername))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                }

                if (!foldername.Equals(ShareTypes.settings.DataTempFolder) &&
                    !foldername.Equals(ShareTypes.settings.ProcessTempFolder) &&
                    !foldername.Contains(excludeFolder))
                {
                    Directory.Delete(foldername);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the Run key if needed and stores assemblyLocation under keyName, replacing any
        /// earlier value.
        /// </summary>
        public static void SetAutoStart( string keyName, string assemblyLocation)
        {
            RegistryKey runKey = Registry.CurrentUser.CreateSubKey(RUN_LOCATION);
            runKey.SetValue(keyName, assemblyLocation);
        }


        /// <summary>
        /// True only when the Run key exists and keyName holds exactly assemblyLocation; a missing
        /// key or value gives false.
        /// </summary>
        public static bool IsAutoStartEnabled( string keyName, string assemblyLocation )
        {
            RegistryKey runKey = Registry.CurrentUser.OpenSubKey(RUN_LOCATION, false);
            if (runKey == null)
                return false;

            object obj = runKey.GetValue(keyName);

            string value = obj == null ? null : (string)obj;
            if (value == null)
            {
                return false;
            }
            return value == assemblyLocation;
        }

        /// <summary>
        /// Removes keyName from the Run key. Passing false means a missing value does not throw.
        /// </summary>
        public static void UnSetAutoStart(string keyName)
        {
            RegistryKey runKey = Registry.CurrentUser.CreateSubKey(RUN_LOCATION);
            runKey.DeleteValue(keyName, false);
        }

        /// <summary>
        /// Returns the native connectivity check result and discards the connection flags it
        /// outputs.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            int flags;
            return ExternFunctions.InternetGetConnectedState(
                                                    out flags, 0);
        }

        /// <summary>
        /// Splits one tag-list line: s11 is its first eight characters, s4 the trimmed text between
        /// // and the next colon, and s5 the trimmed rest. For "00100020 LO // ID: 12345" the
        /// results are 00100020, ID and 12345. A line without //, or without a colon after it,
        /// makes Substring throw.
        /// </summary>
        public static void ExtractStrings(string s1, out string s4, out string s5, out string s11)
        {
            int pos1 = s1.IndexOf("//");
            string s2 = s1.Substring(0, pos1);
            s11 = s1.Substring(0, 8);

            string s3 = s1.Substring(pos1 + 2);
            pos1 = s3.IndexOf(":");
            s4 = s3.Substring(0, pos1).Trim();
            s5 = s3.Substring(pos1 + 1).Trim();
        }

        /// <summary>
        /// For a non-CD source, moves everything under root except the Uploaded subfolder into
        /// Uploaded\&lt;yyyyMMddHHmmssFFF&gt;. For a CD, nothing is moved and the result is true.
        /// False comes from an exception here or from the move.
        /// </summary>
        public static bool MoveToUploadedFolder(string root, bool isCD)
        {
            try
            {
                if (!isCD)
                {
                    string parentFolder = Path.Combine(root, "Uploaded");
                    if (!Directory.Exists(parentFolder))
                    {
                        Directory.CreateDirectory(parentFolder);
                    }
                    string tm = DateTime.Now.ToString("yyyyMMddHHmmssFFF");
                    string targetFolder = Path.Combine(parentFolder, tm);
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }

                    return MoveDirectoryExcludeFolder(root, targetFolder, parentFolder );
                }

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Recursively sets LastWriteTime to dt on selected files. With exclude false, it changes
        /// files whose time equals dt_other exactly; with exclude true, files whose time differs
        /// from it. An error shows a message box and returns false at the level where it happened.
        /// </summary>
        public static bool SetTimeStampForFolderFiles(DirectoryInfo root, DateTime dt, DateTime dt_other, bool exclude = false)
        {
            try
            {
                FileInfo[] allFiles = null;
                allFiles = root.GetFiles("*.*");
                if (allFiles != null)
                {
                    foreach (FileInfo fi in allFiles)
                    {
                        if (exclude)
                        {
                            if (DateTime.Compare(fi.LastWriteTime, dt_other) != 0)
                            {
                                File.SetLastWriteTime(fi.FullName, dt);
                            }
                        }
                        else
                        {
                            if (DateTime.Compare(fi.LastWriteTime, dt_other) == 0)
                            {
                                File.SetLastWriteTime(fi.FullName, dt);
                            }
                        }
                    }

                    foreach (DirectoryInfo subdir in root.GetDirectories())
                    {
                        SetTimeStampForFolderFiles(subdir, dt, dt_other, exclude);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in SetTimeStampForFolderFiles:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when a ready drive's Name equals drivename exactly and case-sensitively, in the
        /// form DriveInfo uses, such as E:\.
        /// </summary>
        public static bool IsDriveReady(string drivename)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach(DriveInfo drive in drives)
            {
                if (drive.IsReady && drive.Name.Equals(drivename) ){
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the Login entry of the transfer section in the temp INI and decrypts it.
        /// </summary>
        public static string ReadLoginString()
        {
            string path = Functions.GetWinTempPath() + "DalsaTro.ini";
            string okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Login", path);
            string ok = CryptorEngine.Decrypt(okenc, true);
            return ok;
        }

        /// <summary>
        /// Logs in with the stored string, which must have four ';' parts: user, password, server
        /// and a flag. A flag of 0, any other part count, or an empty string skips the attempt and
        /// returns false. loginStr returns the decrypted string either way.
        /// </summary>
        public static bool Login( ref string loginStr )
        {
            bool ret = false;
            loginStr = ReadLoginString();

            if (!string.IsNullOrEmpty(loginStr))
            {
                string[] loginInfo = loginStr.Split(';');
                //first time
                if (loginInfo.Length == 4 && loginInfo[3] != "0")
                {
                    ret = Login(loginInfo[0], loginInfo[1], loginInfo[2]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Sets the server address and tries the service over HTTPS first. Only when that call
        /// throws does it retry over HTTP; a plain failure status does not retry. On success the
        /// user name, password and the owner returned by the service are stored in settings. The
        /// server address and base URL change even when login fails.
        /// </summary>
        public static bool Login(string username, string password, string URL)
        {
            bool ret = false;

            AppUserCredential appUser = new AppUserCredential();
            appUser.UserName = username;
            appUser.Password = password;
            appUser.ServerIP = URL;
            settings.ServerIP = appUser.ServerIP;

            settings.BaseAddressUrl = "https://" + settings.ServerIP + @"/JalmetixDataService/dataTransfer";

            try
            {
                ServiceStatus status = new ServiceStatus();
                status = UserServiceProxy.Login(appUser);
                if (!status.Success)
                {
                    ret = false;
                }
                else
                {
                    ret = true;
                    settings.UserName = appUser.UserName;
                    settings.PassWord = appUser.Password;
                    settings.OWNER = status.Owner;
                }

            }
            catch (Exception )
            {
                // The HTTP base URL stays in settings after this retry, whether the retry succeeds
                // or not.
                settings.BaseAddressUrl = "http://" + settings.ServerIP + @"/JalmetixDataService/dataTransfer";

                try
                {
                    ServiceStatus status = new ServiceStatus();
                    status = UserServiceProxy.Login(appUser);
                    if (!status.Success)
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = true;
                        settings.UserName = appUser.UserName;
                        settings.PassWord = appUser.Password;
                        settings.OWNER = status.Owner;
                    }
                }
                catch (Exception )
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Loads the startup options from the encrypted temp INI. Each flag is true only for the
        /// exact decrypted text True. An empty value leaves run-on-startup unchanged, turns the
        /// listener on, and turns the folder, drive and CD checks off.
        /// </summary>
        public static void ReadINI()
        {
            string filename = Functions.GetWinTempPath() + "DalsaTro.ini";

            string okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Start On Startup", filename);
            string ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.bRunOnStartup = ok.Equals("True") ? true : false;
            }

            okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Start Listener", filename);
            ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.bStartListener = ok.Equals("True") ? true : false;
            }
            else
            {
                settings.bStartListener = true;
            }

            okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Folder", filename);
            ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.bChkFolder = ok.Equals("True") ? true : false;
            }
            else
            {
                settings.bChkFolder = false;
            }

            // The watch folder is decrypted only when an entry exists, and it is stored as it is;
            // otherwise the earlier value stays.
            okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "WFolder", filename);
            if (!string.IsNullOrEmpty(okenc))
            {
                ok = CryptorEngine.Decrypt(okenc, true);
                settings.watchFolder = ok;
            }

            okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Drives", filename);
            ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.bChkDrives = ok.Equals("True") ? true : false;
            }
            else
            {
                settings.bChkDrives = false;
            }

            okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "CD", filename);
            ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.bChkCDDVD = ok.Equals("True") ? true : false;
            }
            else
            {
                settings.bChkCDDVD = false;
            }
        }

        /// <summary>
        /// Uses the saved default work folder, or else a DalsaTro folder under the user profile,
        /// which is created if absent.
        /// </summary>
        public static void getDefaultFolder()
        {
            string okenc = ReadWriteINIfile.ReadString(ShareTypes.settings.DATA_TRANSFER, "Default Work Folder", Functions.GetWinTempPath() + "DalsaTro.ini");
            string ok = CryptorEngine.Decrypt(okenc, true);
            if (!string.IsNullOrEmpty(ok))
            {
                settings.DataTempFolder = ok;
            }
            else
            {
                string mydocPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\DalsaTro";
                if (!Directory.Exists(mydocPath))
                {
                    Directory.CreateDirectory(mydocPath);
                }
                settings.DataTempFolder = mydocPath;
            }
        }

        /// <summary>
        /// Returns the last IPv4 address that the DNS lookup of this host's name lists, or ? when
        /// there is none. The InterNetwork family check skips IPv6 entries.
        /// </summary>
        public static string GetIPAddress()
        {
            string ipAddress = "";
            // Getting Ip address of local machine...
            // First get the host name of local machine.
            ipAddress = "?";
            IPAddress[] addr = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (IPAddress address in addr)
            {
                if (address.AddressFamily.ToString() == "InterNetwork")
                {
                    ipAddress = address.ToString();
                }
            }

            return ipAddress;
        }

    }
}
