/*
 * Turns the contents of the program's folder into the rows the explorer shows. ReadPatientInfo and
 * ReadStudyInfo parse key=value items from named sections of the info file; the patient section
 * comes first because its study count decides how many numbered study sections ReadStudyInfo
 * visits. GetSeriesData then scans each subfolder of one study folder and builds a row per
 * recognised file, calling GetDataFromDICOM, GetDataFromJSF or GetDataFromPOB to fill descriptions
 * from file headers. These three top-level readers catch their own exceptions, show a message box
 * and return whatever they had built so far.
 */
using ZaldeVel.Utils;
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using static ZaldeVel.Utils.POBStruct;
using static ZaldeVel.Utils.JSFStruct;
using FenviBex.IO;
namespace ZaldeVel
{
    public static class GetData
    {
        /// <summary>
        /// Fills a PatientData from one section of the info file. A missing file yields an empty
        /// object with NumberOfStudies 0, which later makes ReadStudyInfo return an empty list.
        /// Unknown keys are skipped, and a repeated key keeps its last value.
        /// </summary>
        public static PatientData ReadPatientInfo(string JalmetixInfoFile, string section)
        {
            PatientData pt = new PatientData();
            try
            {
                //Get total study count and patient info from the info file
                if (File.Exists(JalmetixInfoFile))
                {
                    string entry = "", key = "", value = "";
                    // Each item returned for the section is expected as key=value; empty items are
                    // skipped below.
                    var source = ReadWriteINIfile.ReadSection(section, JalmetixInfoFile);
                    foreach (var item in source)
                    {
                        if (item != "")
                        {
                            // All NUL characters are stripped, and only the text before the first
                            // '=' is the key: 'Name=A=B' gives key 'Name' and value 'A=B'.
                            entry = item.Trim().Replace("\0", "");
                            // A non-empty item without '=' makes IndexOf return -1 and Substring
                            // throw; the catch below then reports it and returns the fields set so
                            // far.
                            key = entry.Substring(0, entry.IndexOf("="));
                            value = entry.Substring(entry.IndexOf("=") + 1);
                            // Keys are lowered but not trimmed inside, so 'Name = X' gives key
                            // 'name ' and matches nothing.
                            if (key.ToLower().Equals("id"))
                            { pt.MRN = value; }
                            else if (key.ToLower().Equals("name"))
                            { pt.Name =value; }
                            else if (key.ToLower().Equals("gender"))
                            { pt.Gender = value; }
                            else if (key.ToLower().Equals("dob"))
                            { pt.DOB = Common.ConvertIntstringToDateString(value); }
                            else if (key.ToLower().Equals("numberofstudies"))
                            {
                                int iTemp = 0;
                                // A value that is not an integer, such as '3a' or an empty string,
                                // gives 0 studies.
                                pt.NumberOfStudies = int.TryParse(value, out iTemp) ? iTemp : 0;
                            }
                        }
                    }
                    return pt;
                }
                return pt;
            }
            catch (Exception ex)
            {
                // Every path returns pt, so the caller never receives null, only a partly filled
                // object after a failure.
                System.Windows.MessageBox.Show("Error in ReadPatientInfo:" + ex.Message);
                return pt;
            }
        }

        /// <summary>
        /// Builds one StudyData per numbered section from 1 to NumberOfStudies, in order. Zero or a
        /// negative count gives an empty list, and a section whose items are all empty still
        /// produces a row with only Number set.
        /// </summary>
        public static BindingList<StudyData> ReadStudyInfo(string JalmetixInfoFile, string section, int NumberOfStudies)
        {
            BindingList<StudyData> list = new BindingList<StudyData>();
            try
            {
                if (NumberOfStudies == 0)
                { return list; }
                string entry = "", key = "", value = "";
                for (int i = 1; i <= NumberOfStudies; i++)
                {
                    StudyData studyData = new StudyData();
                    string section1="";
                    // Numbers below 10 are zero-padded to two digits: with section 'Study', i=3
                    // reads 'Study03' and i=12 reads 'Study12'.
                    if (i < 10)
                    {
                        section1 = section + "0" + i;
                    }
                    else
                    {
                        section1 = section  + i;
                    }
                    var source = ReadWriteINIfile.ReadSection(section1, JalmetixInfoFile);
                    foreach (var item in source)
                    {
                        if (item != "")
                        {
                            entry = item.Trim().Replace("\0", "");
                            // As in ReadPatientInfo, an item lacking '=' throws and ends the whole
                            // loop through the catch, keeping the studies already added.
                            key = entry.Substring(0, entry.IndexOf("="));
                            value = entry.Substring(entry.IndexOf("=") + 1);
                            if (key.ToLower().Equals("accessionnumber"))
                            { studyData.Accession = value; }
                            else if (key.ToLower().Equals("modality"))
                            { studyData.Modality =value ; }
                            else if (key.ToLower().Equals("studydate"))
                            { studyData.StudyDate = Common.ConvertIntstringToDateString(value) ; }
                            else if (key.ToLower().Equals("description"))
                            { studyData.Description = value; }
                            else if (key.ToLower().Equals("referringphysician"))
                            { studyData.ReferringPhysician = value; }
                        }
                    }
                    // Number is zero-based, so section Study01 gets 0; MainWindow uses it to find
                    // the study's folder by its numeric name.
                    studyData.Number = i - 1;
                    list.Add(studyData);
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in ReadStudyInfo:" + ex.Message);
                return list;
            }
        }

        /// <summary>
        /// Lists viewable items found in the immediate subfolders of dir; files directly in dir are
        /// not examined. For each subfolder one header-based group is chosen first, then the other
        /// recognised types are added in a fixed order: DCM, JPG/TIF, reports, WMA, movies, HTM and
        /// SNP.
        /// </summary>
        public static BindingList<SeriesData> GetSeriesData(string dir)
        {
            BindingList<SeriesData> list = new BindingList<SeriesData>();
            try
            {
                // The counters live outside the folder loop, so numbering in Description runs
                // across all subfolders: two DCM files in folder A and one in folder B become
                // 'DICOM Image #1', '#2' and '#3'.
                int dicomCounter = 1,reportCounter=1,dictationCounter=1,movieCounter=1,jpgCounter=1,htmlCounter=1,imgCounter=1  ;
                foreach (var item in Directory.GetDirectories(dir))
                {
                    string filter = "(xyz).pvs"; //c75fe33a(xyz).pvs
                    string[] xyz = Directory.GetFiles(item, "*" + filter);
                    // Priority: if any (xyz).pvs file exists, (xyt).pvs and (ekg).pvs files in
                    // that folder are ignored; likewise (xyt) hides (ekg).
                    if (xyz.Count() == 0)
                    {
                        filter = "(xyt).pvs";
                        string[] xyt = Directory.GetFiles(item, "*" + filter);
                        if (xyt.Count() == 0)
                        {
                            SeriesData sds = new SeriesData();
                            string[] ekg = Directory.GetFiles(item, "*(ekg).pvs");
                            // An ECG row is made only when exactly one (ekg).pvs file is present;
                            // with two or more the folder yields no ECG row.
                            if (ekg.Count() == 1)
                            {
                                sds.ImgType = "EKG";
                                sds.Type = "ECG";
                                sds.ImgNumber = "1";
                                // The viewer path swaps the '(ekg).pvs' suffix for '.EKG', so
                                // 'X(ekg).pvs' becomes 'X.EKG'; whether that file exists is not
                                // checked.
                                string path = ekg[0].Replace("(ekg).pvs", ".EKG");
                                sds.FilePath = path;
                                filter = "*.POB";
                                string[] pobs = Directory.GetFiles(item, filter);
                                // The description comes from a .POB header only when the folder
                                // holds exactly one; otherwise Description stays null.
                                if (pobs.Length == 1)
                                {
                                    GetDataFromPOB(pobs[0], sds);
                                }
                                list.Add(sds);
                            }
                        }
                        else
                        {
                            foreach (var xytt in xyt)
                            {
                                SeriesData sdd = new SeriesData();
                                // filter still holds '(xyt).pvs' here, so 'X(xyt).pvs' maps to
                                // 'X.JSF', the file GetDataFromJSF reads.
                                string path = xytt.Replace(filter, ".JSF");
                                sdd.FilePath = path;
                                GetDataFromJSF(path, sdd);
                                list.Add(sdd);
                            }
                        }
                    }
                    else
                    {
                        foreach (var xyzz in xyz)
                        {
                            SeriesData sdd = new SeriesData();
                            // filter holds '(xyz).pvs' here, so each 'X(xyz).pvs' is read as
                            // 'X.IMG'. The row returned replaces the one made above; when the .IMG
                            // file is missing or yields no header items it is blank, with null
                            // Type and FilePath, and is still listed.
                            sdd = GetDataFromDICOM(xyzz.Replace(filter, ".IMG"), "Image", "XYZ");
                            list.Add(sdd);
                        }
                    }
                    string[] dcmFiles = Directory.GetFiles(item, "*.DCM");
                    foreach (var dcmFile in dcmFiles)
                    {
                        SeriesData sdd = new SeriesData();
                        sdd.ImgType = "DCM";
                        sdd.Type = "DICOM Image";
                        sdd.FilePath = dcmFile;
                        int index = dcmFile.LastIndexOf('\\');
                        // The name after the last backslash is appended, so a path ending in
                        // \scan.DCM gives 'DICOM Image #1: scan.DCM' for the first DCM file.
                        sdd.Description = "DICOM Image #" + dicomCounter++ + ": " + dcmFile.Substring(index + 1);
                        list.Add(sdd);
                    }
                    // JPG and TIF files share the 'JPG' tag and one counter, so a folder with
                    // a.JPG and b.TIF lists 'Picture #1: a.JPG' then 'Picture #2: b.TIF'.
                    string[] pictureFilters = { "*.JPG", "*.TIF" };
                    foreach (string pictureFilter in pictureFilters)
                    {
                        string[] pictures = Directory.GetFiles(item, pictureFilter);
                        foreach (var picture in pictures)
                        {
                            SeriesData sds = new SeriesData();
                            sds.ImgType = "JPG";
                            sds.Type = "Picture";
                            sds.FilePath = picture;
                            int index = picture.LastIndexOf('\\');
                            sds.Description = "Picture #" + jpgCounter++ + ": " + picture.Substring(index + 1);
                            list.Add(sds);
                        }
                    }
                    // Report, picture, dictation, movie and HTML rows never carry Type ECG, Image
                    // or Sequence, so MainWindow hands these files to the shell to open.
                    string[] reportFilters = { "*.TXT", "*.DOC", "*.RTF", "*.PDF" };
                    foreach (string reportFilter in reportFilters)
                    {
                        string[] reports = Directory.GetFiles(item, reportFilter);
                        foreach (var report in reports)
                        {
                            SeriesData sde = new SeriesData();
                            sde.ImgType = "RPT";
                            sde.Type = "Report";
                            sde.FilePath = report;
                            int index = report.LastIndexOf('\\');
                            sde.Description = "Report #" + reportCounter++ + ": " + report.Substring(index + 1);
                            list.Add(sde);
                        }
                    }
                    string[] dictations = Directory.GetFiles(item, "*.WMA");
                    foreach (var dictation in dictations)
                    {
                        SeriesData sdee = new SeriesData();
                        sdee.ImgType = "WMA";
                        sdee.Type = "Dictation";
                        sdee.FilePath = dictation;
                        int index = dictation.LastIndexOf('\\');
                        sdee.Description = "Dictation #" + dictationCounter++ + ": " + dictation.Substring(index + 1);
                        list.Add(sdee);
                    }
                    string[] movieFilters = { "*.MPG", "*.AVI", "*.MOV", "*.MP4" };
                    foreach (string movieFilter in movieFilters)
                    {
                        string[] movies = Directory.GetFiles(item, movieFilter);
                        foreach (var movie in movies)
                        {
                            SeriesData sde = new SeriesData();
                            sde.ImgType = "MPG";
                            sde.Type = "Movie";
                            sde.FilePath = movie;
                            int index = movie.LastIndexOf('\\');
                            sde.Description = "Movie #" + movieCounter++ + ": " + movie.Substring(index + 1);
                            list.Add(sde);
                        }
                    }
                    string[] htmlFiles = Directory.GetFiles(item, "*.HTM");
                    foreach (var htm in htmlFiles)
                    {
                        SeriesData sdd = new SeriesData();
                        sdd.ImgType = "HTM";
                        sdd.Type = "HTML";
                        sdd.FilePath = htm;
                        int index = htm.LastIndexOf('\\');
                        sdd.Description = "HTML #" + htmlCounter++ + ": " + htm.Substring(index + 1);
                        list.Add(sdd);
                    }
                    string[] snps = { "*.SNP" };
                    foreach (string snp in snps)
                    {
                        string[] snpFiles = Directory.GetFiles(item, snp);
                        foreach (var snpFile in snpFiles)
                        {
                            SeriesData sds = new SeriesData();
                            sds.ImgType = "SNP";
                            sds.Type = "SNP";
                            sds.ImgNumber = "1";
                            sds.FilePath = snpFile;
                            int index = snpFile.LastIndexOf('\\');
                            // SNP rows take their number from imgCounter, which no other group
                            // uses.
                            sds.Description = "SNP #" + imgCounter++ + ": " + snpFile.Substring(index + 1);
                            list.Add(sds);
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in Get Series Data:" + ex.Message);
                return list;
            }
        }

        /// <summary>
        /// Builds a series row from the header items that DicomImage.Dicom.isDicom puts into
        /// infoList. type and imgtype are copied onto the row (GetSeriesData passes 'Image' and
        /// 'XYZ'), and only two keys are read: 0008103E sets Description, defaulting to 'SERIES'
        /// when empty, and 00280008 sets ImgNumber, defaulting to '1'.
        /// </summary>
        public static SeriesData GetDataFromDICOM(string filepath, string type, string imgtype)
        {
            SeriesData sd = new SeriesData();
            // A missing file or an empty item list returns a blank row whose Type and FilePath are
            // null.
            if (!File.Exists(filepath)) { return sd; }
            List<string> infoList = new List<string>();
            DicomImage.Dicom.isDicom(filepath, ref infoList);
            if (infoList.Count == 0) { return sd; }
            sd.Type = type;
            sd.ImgType = imgtype;
            sd.FilePath = filepath;
            string s11 = "", s4 = "", s5 = "";
            foreach (string s in infoList)
            {
                // Each item must hold '//' and a ':' after it; ExtractStrings throws otherwise,
                // and nothing here catches it, so the exception reaches GetSeriesData's catch.
                ExtractStrings(s, out s4, out s5, out s11);
                switch (s11)
                {
                    // If neither key appears, Description and ImgNumber stay null.
                    case "0008103E": sd.Description = string.IsNullOrEmpty(s5) ?   "SERIES" : s5; break;
                    case "00280008": sd.ImgNumber = string.IsNullOrEmpty(s5) ? "1" : s5; break;
                }
            }
            return sd;
        }

        
        /// <summary>
        /// Splits one header item into its first eight characters (s11), the text between '//' and
        /// the next ':' (s4) and the rest after that colon (s5), both trimmed. Example: 'ABCD1234 X
        /// // Size : 12' gives s11 'ABCD1234', s4 'Size' and s5 '12'. An item shorter than eight
        /// characters, without '//', or without a ':' after it makes Substring throw.
        /// </summary>
        public static void ExtractStrings(string s1, out string s4, out string s5, out string s11)
        {
            int startPos = s1.IndexOf("//");
            string s2 = s1.Substring(0, startPos);
            s11 = s1.Substring(0, 8);
            string s3 = s1.Substring(startPos + 2);
            startPos = s3.IndexOf(":");
            s4 = s3.Substring(0, startPos).Trim();
            s5 = s3.Substring(startPos + 1).Trim();
        }

        /// <summary>
        /// Reads the first object header from a .POB file and copies its szDescription onto sde.
        /// Close runs in finally so the file is released even when the read throws; if no header
        /// comes back, the description is taken from the freshly constructed header.
        /// </summary>
        public static void GetDataFromPOB(string filepath, SeriesData sde)
        {
            calvavexPIF_OBJECTHEADER calvavex = new calvavexPIF_OBJECTHEADER();
            StructFile currentSTB = new StructFile(filepath, typeof(calvavexPIF_OBJECTHEADER));

            currentSTB.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            try
            {
                object ret = currentSTB.GetNextStructureValue(typeof(calvavexPIF_OBJECTHEADER));
                if (ret != null)
                {
                    calvavex = (calvavexPIF_OBJECTHEADER)ret;
                }
            }
            finally
            {
                currentSTB.Close();
            }
            sde.Description = calvavex.szDescription;
        }

        /// <summary>
        /// Same pattern as GetDataFromPOB for a .JSF file: the first JPEG header supplies the
        /// description and, through dwNumEntries, the image count, and the row is tagged
        /// 'Sequence', the Type MainWindow sends to PViewXYT.exe.
        /// </summary>
        public static void GetDataFromJSF(string filepath, SeriesData sde)
        {
            calvavexPIF_JPEGHEADER calvavex = new calvavexPIF_JPEGHEADER();
            StructFile currentSTB = new StructFile(filepath, typeof(calvavexPIF_JPEGHEADER));

            currentSTB.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            try
            {
                object ret = currentSTB.GetNextStructureValue(typeof(calvavexPIF_JPEGHEADER));
                if (ret != null)
                {
                    calvavex = (calvavexPIF_JPEGHEADER)ret;
                }
            }
            finally
            {
                currentSTB.Close();
            }
            sde.Description = calvavex.szDisplayDesc;
            sde.ImgNumber = calvavex.dwNumEntries.ToString();
            sde.ImgType = "JSF";
            sde.Type = "Sequence";
        }        
    }
}
