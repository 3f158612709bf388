using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using MelbeMex.AppClass;
using SyroTec.Common;
using SyroTec.Utils;
using Settings = SyroTec.Settings;
using Structs = SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The make media window's data: the opened study and up to settings.MakeMedia_Priors other
    /// studies of the patient (same MRN and owner, newest first; not newer than the opened study
    /// when the prior settings exclude newer studies) in Tables[0], and the files of their stored
    /// objects in Tables[1], linked by "id" through the relation "header_child_FK". Every listed
    /// study starts ticked; its files start ticked in PICOM mode, and only the DCM files in the
    /// DICOM modes. POB_Dictionary keeps each object's header and entries for its POB file.
    /// </summary>
    public class MakeMediaModel : IDisposable
    {
        private string m_MRN = "";
        private string m_UID = "";
        private string m_Owner = "";
        private DateTime m_Date;
        private DataSet m_DataSet = null;

        /// <summary>
        /// Study id (Tables[0] "id") to object number (Tables[1] "seriesid") to the object's header
        /// and entries as the server lists them.
        /// </summary>
        public Dictionary<int, Dictionary<int, Structs.PIF_OBJECT>> POB_Dictionary = new Dictionary<int, Dictionary<int, Structs.PIF_OBJECT>>();

        public MakeMediaModel(string mrn, string uid, string owner, DateTime date)
        {
            m_MRN = mrn;
            m_UID = uid;
            m_Owner = owner;
            m_Date = date;
        }

        /// <summary>
        /// DICOM files are those named "*.DCM" (any case).
        /// </summary>
        public static bool bIsDCMFile(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && fileName.EndsWith(".DCM", StringComparison.OrdinalIgnoreCase);
        }

        public DataSet GetStudySeriesDataSet(bool isPicom)
        {
            POB_Dictionary.Clear();
            m_DataSet = new DataSet();

            DataTable header = m_DataSet.Tables.Add("header");
            header.Columns.Add("Selected", typeof(bool));
            header.Columns.Add("id", typeof(int));
            header.Columns.Add("SUID", typeof(string));
            header.Columns.Add("owner", typeof(string));
            // "date" is the study date as yyyyMMdd (empty without one), "datetime" the study's date
            // and time.
            header.Columns.Add("date", typeof(string));
            header.Columns.Add("datetime", typeof(DateTime));
            header.Columns.Add("Accession", typeof(string));
            header.Columns.Add("Modality", typeof(string));
            header.Columns.Add("desc", typeof(string));
            header.Columns.Add("ReferMD", typeof(string));

            // One row per file. "seriesid" numbers the study's objects from 1, "totalSeries" is the
            // number of files of the object, and its rows follow each other.
            DataTable child = m_DataSet.Tables.Add("child");
            child.Columns.Add("Selected", typeof(bool));
            child.Columns.Add("id", typeof(int));
            child.Columns.Add("seriesid", typeof(int));
            child.Columns.Add("totalSeries", typeof(int));
            child.Columns.Add("desc", typeof(string));
            child.Columns.Add("ObjectType", typeof(int));
            child.Columns.Add("ObjectId", typeof(string));
            child.Columns.Add("FileName", typeof(string));
            child.Columns.Add("fileExtension", typeof(string));
            child.Columns.Add("SeriesUID", typeof(string));
            child.Columns.Add("FileSize", typeof(int));

            m_DataSet.Relations.Add("header_child_FK", header.Columns["id"], child.Columns["id"]);

            // The patient's studies of this owner, newest first.
            string[] cols = new string[] { "InstanceUID", "Owner", "StudyDate", "AccessionNumber", "Modality", "Description", "ReferringPhysician" };
            List<List<string>> studies = SQL.Select_Stmt_Ext(new string[] { "study" }, "prdatabase", cols, new string[] { "MRN", "Owner" },
                new string[] { SQL.SqlValue(m_MRN), SQL.SqlValue(m_Owner) }, "ORDER BY StudyDate DESC", "", "");
            if (studies == null)
                return m_DataSet;

            List<List<string>> rows = studies.Where(r => r[0] == m_UID).Take(1).ToList();
            rows.AddRange(studies
                .Where(r => r[0] != m_UID)
                .Where(r => !PCLayoutINI.PriorsSetting.Instance.NotNewerStudy || StudyDate(r) <= m_Date)
                .Take(Math.Max(Settings.settings.MakeMedia_Priors, 0)));

            int id = 0;
            foreach (List<string> study in rows)
            {
                DateTime studyDate = StudyDate(study);
                DataRow hr = header.NewRow();
                hr["Selected"] = true;
                hr["id"] = id;
                hr["SUID"] = study[0];
                hr["owner"] = study[1];
                hr["date"] = studyDate == DateTime.MinValue ? "" : studyDate.ToString("yyyyMMdd");
                if (studyDate != DateTime.MinValue)
                    hr["datetime"] = studyDate;
                hr["Accession"] = study[3];
                hr["Modality"] = study[4];
                hr["desc"] = study[5];
                hr["ReferMD"] = study[6];
                header.Rows.Add(hr);

                Dictionary<int, Structs.PIF_OBJECT> objects = new Dictionary<int, Structs.PIF_OBJECT>();
                POB_Dictionary[id] = objects;

                StudyFiles files = JalmetixQRC.GetStudyFiles(Settings.settings.Hhandle, study[1], study[0], studyDate);
                if (files != null)
                {
                    int seriesid = 0;
                    foreach (PifObject pif in files.pifObj)
                    {
                        seriesid++;
                        objects[seriesid] = new Structs.PIF_OBJECT { Header = pif.Header, Object = pif.Entries.ToArray() };

                        // Entries without a file name have nothing to download.
                        List<Structs.calvavexPIF_OBJECTENTRY> entries = pif.Entries.Where(e => !string.IsNullOrEmpty(e.szFileName)).ToList();
                        foreach (Structs.calvavexPIF_OBJECTENTRY entry in entries)
                        {
                            int dot = entry.szFileName.LastIndexOf('.');
                            DataRow cr = child.NewRow();
                            cr["Selected"] = isPicom || bIsDCMFile(entry.szFileName);
                            cr["id"] = id;
                            cr["seriesid"] = seriesid;
                            cr["totalSeries"] = entries.Count;
                            cr["desc"] = Functions.ConvertToUnicode(pif.Header.szDescription);
                            cr["ObjectType"] = (int)pif.Header.dwObjectType;
                            cr["ObjectId"] = pif.Header.szObjectID;
                            cr["FileName"] = entry.szFileName;
                            cr["fileExtension"] = dot >= 0 ? entry.szFileName.Substring(dot + 1).ToUpper() : string.Empty;
                            cr["SeriesUID"] = pif.Header.szSeriesInstanceUID;
                            cr["FileSize"] = (int)entry.dwObjectSize;
                            child.Rows.Add(cr);
                        }
                    }
                }
                id++;
            }
            m_DataSet.AcceptChanges();
            return m_DataSet;
        }

        /// <summary>
        /// The study date of a queried row; DateTime.MinValue when it has none.
        /// </summary>
        private static DateTime StudyDate(List<string> study)
        {
            DateTime date;
            return DateTime.TryParse(study[2], CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        public void Dispose()
        {
            POB_Dictionary.Clear();
            if (m_DataSet != null)
            {
                m_DataSet.Dispose();
                m_DataSet = null;
            }
        }
    }
}
