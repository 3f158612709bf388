using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using SyroTec.Common;
using SyroTec.Utils;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The studies the reading panel shows (the current study and its priors) and the report
    /// files of each. Report files are keyed "studykey|0"; each study starts with one empty entry
    /// (no FileName) until its files are fetched with getDataFromPQR.
    /// </summary>
    public class ReadingPanelPriors
    {
        public Dictionary<string, ReportStudyClass> ReportStudyResults = new Dictionary<string, ReportStudyClass>();

        public Dictionary<string, ReportClass[]> ReportResults = new Dictionary<string, ReportClass[]>();

        private StudyClass m_hc;

        private string m_CachePath;

        public ReadingPanelPriors(StudyClass hc, IEnumerable<DataRow> priors, string curStudyCachePath)
        {
            m_hc = hc;
            m_CachePath = curStudyCachePath;

            AddStudy(hc, true);
            if (priors != null)
            {
                foreach (DataRow row in priors)
                {
                    StudyClass prior = DataAdapter.ConvertAsStudyClass(row);
                    if (prior == null || ReportStudyResults.ContainsKey(prior.StudyKey))
                        continue;
                    AddStudy(prior, false);
                }
            }
        }

        private void AddStudy(StudyClass study, bool current)
        {
            ReportStudyClass rs = new ReportStudyClass(study);
            rs.StudyKey = study.StudyKey;
            rs.Owner = study.Owner;
            rs.UID = study.UID;
            rs.MRN = study.MRN;
            rs.StudyDateTime = study.StudyDate;
            rs.studyDate = study.iStudyDate;
            rs.sModality = study.Modality;
            rs.accession = study.Accession;
            rs.sStudyDesc = study.DESC;
            rs.StudyID = study.studyID;
            rs.sRefPhy = study.ReferMD;
            rs.sReadPhy = study.ReadingMD;
            rs.sNote1 = study.Note1;
            rs.sNote2 = study.Note2;
            rs.status = study.realstatus;
            rs.sRemarks = study.Remarks;
            rs.Fullname = study.Fullname;
            rs.Linkedorders = study.order;
            rs.Review = study.Review;
            rs.bCurrentStudy = current;
            rs.bRPTInFocus = current;
            ReportStudyResults.Add(study.StudyKey, rs);

            ReportResults[study.StudyKey + "|0"] = new ReportClass[] { new ReportClass() };
        }

        /// <summary>
        /// Lists the report, dictation, picture and web files of one study on the server into
        /// rClasses: entries already in the list are filled in place, more are added. Returns the
        /// number of files found (the study counts as having no report when none is);
        /// allReportResults, when given, gets the same entries.
        /// </summary>
        public int getDataFromPQR(string studyKey, List<ReportClass> rClasses, Dictionary<string, ReportClass[]> allReportResults)
        {
            if (!ReportStudyResults.ContainsKey(studyKey))
                return 0;
            ReportStudyClass rs = ReportStudyResults[studyKey];
            DateTime studyDate;
            if (!DateTime.TryParseExact(rs.studyDate.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out studyDate))
                return 0;
            StudyFiles studyFiles = JalmetixQRC.GetStudyFiles(Settings.settings.Hhandle, rs.Owner, rs.UID, studyDate);
            if (studyFiles == null)
                return 0;

            string localPath = GetLocalPath(rs);
            int count = 0;
            foreach (PifObject pif in studyFiles.pifObj)
            {
                foreach (JalmetixQRC.Structs.calvavexPIF_OBJECTENTRY entry in pif.Entries)
                {
                    string fileName = (entry.szFileName ?? "").Split('\0')[0];
                    string fileType = GetFileType(fileName);
                    if (fileType == "")
                        continue;

                    ReportClass rc;
                    if (count < rClasses.Count)
                    {
                        rc = rClasses[count];
                    }
                    else
                    {
                        rc = new ReportClass();
                        rClasses.Add(rc);
                    }
                    rc.FileNameOnServer = fileName;
                    rc.FileName = Settings.settings.bCacheMode ? localPath + fileName : localPath + "~" + fileName;
                    rc.FilePath = localPath;
                    rc.FileType = fileType;
                    rc.FileDesc = pif.Header.szDescription ?? "";
                    rc.sSignedAccountID = pif.Header.szSignedAccountID ?? "";
                    rc.sSignedTimeStamp = pif.Header.szSignedTimeStamp ?? "";
                    rc.sSignedBy = pif.Header.szSignedBy ?? "";
                    rc.sControlFileName = pif.Header.szControlFilename ?? "";
                    rc.sFuture = pif.Header.Future ?? "";
                    rc.StudyParameters = rs.Owner + "~" + rs.studyDate.ToString() + "~" + rs.UID;
                    rc.iCreatedDate = pif.Header.iCreatedDate;
                    rc.iCreatedTime = pif.Header.iCreatedTime;
                    rc.szCreatedBy = pif.Header.szCreatedBy ?? "";
                    rc.ftTempLastWriteTime = entry.ftLastWriteTime;
                    rc.sOwner = rs.Owner;
                    rc.instanceId = rs.UID;
                    rc.dateInt = rs.studyDate;
                    rc.status = JalmetixDataTrans.GetStatusIDAsInt(rs.status);
                    count++;
                }
            }
            rs.bNoReportStudy = count == 0;
            if (allReportResults != null && count > 0)
            {
                allReportResults[studyKey + "|0"] = rClasses.Take(count).ToArray();
            }
            return count;
        }

        /// <summary>
        /// Where a study's files are kept on this machine: the current study's cache folder, the
        /// study's own cache folder in cache mode, else the permanent path plus owner~date~UID.
        /// </summary>
        private string GetLocalPath(ReportStudyClass rs)
        {
            if (!Settings.settings.bCacheMode)
                return Settings.settings.PICOMONLINE_Permanent_Path + rs.Owner + "~" + rs.studyDate.ToString() + "~" + rs.UID;
            if (rs.StudyKey == m_hc.StudyKey && !string.IsNullOrEmpty(m_CachePath))
                return m_CachePath;
            return Functions.GetCachePath(Settings.settings.Hhandle_Query, rs.Owner, rs.UID, rs.studyDate);
        }

        /// <summary>
        /// The panel's file type of a stored file from its extension; empty for image series and
        /// other objects the panel does not list.
        /// </summary>
        public static string GetFileType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToUpper())
            {
                case ".RTF": return "RTF";
                case ".TXT": return "TXT";
                case ".PDF": return "PDF";
                case ".DOC": return "DOC";
                case ".DOCX": return "DOCX";
                case ".WMA":
                case ".WAV": return "WMA";
                case ".JPG":
                case ".JPEG":
                case ".BMP":
                case ".PNG": return "PICTURE";
                case ".HTM":
                case ".HTML": return "HTM";
                default: return "";
            }
        }
    }
}
