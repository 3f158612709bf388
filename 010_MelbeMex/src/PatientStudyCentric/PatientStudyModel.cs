using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;

using MelbeMex.AppClass;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The study list's data: the studies of the server's patient and study tables (prdatabase)
    /// that match the list's where clauses, split into STAT and other studies, one study looked
    /// up by key or accession, the prefetch lists and the saved searches.
    /// </summary>
    public class PatientStudyModel
    {
        /// <summary>
        /// The selected columns (table.column); each becomes a data table column of the part
        /// after the dot.
        /// </summary>
        public static readonly string[] StudyColumns = new string[]
        {
            "study.StudyKey", "study.Owner", "study.MRN", "study.AccessionNumber", "patient.LastName", "patient.FirstName",
            "patient.MiddleInitial", "patient.FullName", "patient.Sex", "patient.Birthdate", "study.StudyDate", "study.Modality",
            "study.Description", "study.BodyPart", "study.ExamCode", "study.ReadingPhysician", "study.ReferringPhysician",
            "study.StatusID", "study.actionstatus", "study.Remarks", "study.Notes1", "study.Notes2", "study.ReasonForExam",
            "study.Diagnosis", "study.Location", "study.Priority", "study.InstanceUID", "study.LinkedOrders", "study.Source",
            "study.ModifiedDate"
        };

        private static readonly string[] DateColumns = new string[] { "Birthdate", "StudyDate", "ModifiedDate" };
        private static readonly string[] NumberColumns = new string[] { "StatusID", "actionstatus" };

        /// <summary>
        /// The STAT status (StatusID 0x20000000).
        /// </summary>
        public const long STATStatus = 536870912;

        public ObservableCollection<string> buttonoptions;

        public int RecordNumber;
        public string WhereClause = string.Empty;
        public string WhereClauseNoFieldFilter = string.Empty;
        public string WhereClausePrefetch = string.Empty;
        public string WhereClausePrefetch_STAT = string.Empty;
        public string DescFromFilter = string.Empty;
        public string OrderString = string.Empty;

        public DataTable dt_NONESTAT;
        public DataTable dt_STAT;
        public DataTable dtPrefetchList;
        public DataTable dtPrefetchList_STAT;
        public DataTable dtCacheList;

        public bool IsPrefetchChanged;
        public bool hasVnaObjects;

        /// <summary>
        /// Studies listed after the last RetrieveSource.
        /// </summary>
        public int RetrieveRecordNumber { get; private set; }

        private DataRow m_oneStudy;

        public PatientStudyModel()
        {
            buttonoptions = PCLayoutINI.SettingButtonOptions.Instance.ButtonOptions;
        }

        /// <summary>
        /// The saved searches of PCLayout.ini by name: each name of "CustomSearchOptions" plus
        /// the manual search.
        /// </summary>
        public Dictionary<string, CustomButtonSettings> CustomSettingCollection
        {
            get
            {
                string ini = SyroTec.Settings.settings.INIPath + "PCLayout.ini";
                Dictionary<string, CustomButtonSettings> collection = new Dictionary<string, CustomButtonSettings>();
                foreach (string name in ReadWriteINIfile.ReadString("Dashboard_Custom Search Settings", "CustomSearchOptions", ini).Split('|'))
                {
                    if (name != "" && !collection.ContainsKey(name))
                        collection.Add(name, new CustomButtonSettings(name, ini));
                }
                collection[CustomButtonSettings.ManualSearch] = new CustomButtonSettings(CustomButtonSettings.ManualSearch, ini);
                return collection;
            }
        }

        /// <summary>
        /// The priorities offered in the filters and the study editor, blank first.
        /// </summary>
        public static List<string> GetPriorityList()
        {
            List<string> list = new List<string> { string.Empty };
            list.AddRange(SyroTec.Settings.settings.ORDERPRIORITY_NOBLANK);
            return list;
        }

        /// <summary>
        /// Queries patient joined with study through the study-list session. Null when the
        /// session is not valid or the query fails; an empty table when nothing matches.
        /// </summary>
        public static DataTable QueryStudies(string[] whereCols, string[] whereVals, string whereClause, string orderBy, string top)
        {
            JalmetixQRC.Handle handle = SyroTec.Settings.settings.Hhandle_Query ?? SyroTec.Settings.settings.Hhandle;
            if (handle == null || !handle.ValidatePqrHandle(null))
                return null;
            List<string> cols = new List<string> { "patient.PatientKey" };
            List<string> vals = new List<string> { "study.PatientKey" };
            cols.AddRange(whereCols);
            vals.AddRange(whereVals);
            string errMsg = string.Empty;
            List<List<string>> rows = SQL.Select_Stmt_Ext_Handle(handle, new string[] { "patient", "study" }, "prdatabase", StudyColumns,
                cols.ToArray(), vals.ToArray(), orderBy, top, whereClause, ref errMsg);
            if (rows == null && !string.IsNullOrEmpty(errMsg))
            {
                // The helper gives null both for a failed query (with a message) and for no rows.
                Logger.Instance.WriteToLogInformation("QueryStudies: " + errMsg);
                return null;
            }
            return ToDataTable(rows ?? new List<List<string>>());
        }

        /// <summary>
        /// Rows of StudyColumns values as a table: dates typed DateTime, status numbers long,
        /// plus "Status" (its label) and "ImageReady" (false until the prefetch says otherwise).
        /// </summary>
        public static DataTable ToDataTable(List<List<string>> rows)
        {
            DataTable dt = new DataTable("Study");
            foreach (string col in StudyColumns)
            {
                string name = col.Substring(col.IndexOf('.') + 1);
                Type type = DateColumns.Contains(name) ? typeof(DateTime) : NumberColumns.Contains(name) ? typeof(long) : typeof(string);
                dt.Columns.Add(name, type);
            }
            dt.Columns.Add("Status", typeof(string));
            dt.Columns.Add("ImageReady", typeof(bool));
            dt.PrimaryKey = new DataColumn[] { dt.Columns["StudyKey"] };
            foreach (List<string> values in rows)
            {
                DataRow row = dt.NewRow();
                for (int i = 0; i < StudyColumns.Length && i < values.Count; i++)
                {
                    DataColumn col = dt.Columns[i];
                    if (col.DataType == typeof(DateTime))
                    {
                        DateTime date;
                        if (DateTime.TryParse(values[i], CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            row[i] = date;
                    }
                    else if (col.DataType == typeof(long))
                    {
                        long number;
                        if (long.TryParse(values[i], out number))
                            row[i] = number;
                    }
                    else
                    {
                        row[i] = values[i];
                    }
                }
                row["Status"] = row.IsNull("StatusID") ? string.Empty : JalmetixDataTrans.GetStatusFromID(unchecked((uint)(long)row["StatusID"]));
                row["ImageReady"] = false;
                if (dt.Rows.Find(row["StudyKey"]) == null)
                    dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Looks the study up by owner and accession number; OneStudy is null when none matches.
        /// </summary>
        public void QueryOneStudyByOwnerAcc(string owner, string accession)
        {
            DataTable dt = QueryStudies(new string[] { "study.Owner", "study.AccessionNumber" }, new string[] { SQL.SqlValue(owner), SQL.SqlValue(accession) },
                AppClass.Common.AccountWhere(null), "ORDER BY study.StudyDate DESC", "");
            m_oneStudy = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;
        }

        /// <summary>
        /// Setting a study key looks that study up; OneStudy is null when none matches.
        /// </summary>
        public string StudyKeyForQuery
        {
            set
            {
                DataTable dt = string.IsNullOrEmpty(value) ? null : QueryStudies(new string[] { "study.StudyKey" }, new string[] { SQL.SqlValue(value) }, "", "", "");
                m_oneStudy = (dt != null && dt.Rows.Count > 0) ? dt.Rows[0] : null;
            }
        }

        public DataRow OneStudy
        {
            get { return m_oneStudy; }
        }

        /// <summary>
        /// The key of the study last looked up, empty when there is none.
        /// </summary>
        public string StudyKey()
        {
            return m_oneStudy == null ? string.Empty : Convert.ToString(m_oneStudy["StudyKey"]);
        }

        /// <summary>
        /// The current status label of a study on the server, empty when it cannot be read.
        /// </summary>
        public string QueryForStatusChange(string studyKey)
        {
            DataTable dt = QueryStudies(new string[] { "study.StudyKey" }, new string[] { SQL.SqlValue(studyKey) }, "", "", "");
            if (dt == null || dt.Rows.Count == 0)
                return string.Empty;
            return Convert.ToString(dt.Rows[0]["Status"]);
        }

        /// <summary>
        /// Fetches the studies matching WhereClause (at most RecordNumber, in OrderString order)
        /// into dt_STAT (STAT status) and dt_NONESTAT (all others). A full query
        /// (settings.bStudyListFullQuery) replaces both tables. A refresh merges by StudyKey: a
        /// fetched study replaces its old row, and a study that WhereClauseNoFieldFilter brings
        /// back but WhereClause does not (changed so that it no longer matches) is removed.
        /// RetrieveRecordNumber is then the number of listed studies. Stops when the worker is
        /// cancelled.
        /// </summary>
        public void RetrieveSource(BackgroundWorker worker)
        {
            string top = RecordNumber > 0 ? "TOP " + RecordNumber.ToString() : "";
            string orderBy = SqlOrderBy(OrderString);
            DataTable fetched = QueryStudies(new string[0], new string[0], WhereClause, orderBy, top);
            if (fetched == null || (worker != null && worker.CancellationPending))
                return;

            bool fullQuery = SyroTec.Settings.settings.bStudyListFullQuery;
            if (fullQuery || dt_NONESTAT == null)
                dt_NONESTAT = fetched.Clone();
            if (fullQuery || dt_STAT == null)
                dt_STAT = fetched.Clone();

            if (!fullQuery && !string.IsNullOrEmpty(WhereClauseNoFieldFilter))
            {
                DataTable changed = QueryStudies(new string[0], new string[0], WhereClauseNoFieldFilter, "", "");
                if (worker != null && worker.CancellationPending)
                    return;
                if (changed != null)
                {
                    foreach (DataRow row in changed.Rows)
                    {
                        string key = Convert.ToString(row["StudyKey"]);
                        if (fetched.Rows.Find(key) == null)
                        {
                            RemoveStudy(dt_NONESTAT, key);
                            RemoveStudy(dt_STAT, key);
                        }
                    }
                }
            }

            foreach (DataRow row in fetched.Rows)
            {
                string key = Convert.ToString(row["StudyKey"]);
                RemoveStudy(dt_NONESTAT, key);
                RemoveStudy(dt_STAT, key);
                bool isSTAT = !row.IsNull("StatusID") && (long)row["StatusID"] == STATStatus;
                DataTable target = isSTAT ? dt_STAT : dt_NONESTAT;
                target.ImportRow(row);
            }
            RetrieveRecordNumber = dt_NONESTAT.Rows.Count + dt_STAT.Rows.Count;
        }

        /// <summary>
        /// The grid's order string ("StudyDate Desc") as the query's ORDER BY on the selected
        /// column; "Status" sorts by StatusID, and a field that is no selected column (or none)
        /// sorts newest first.
        /// </summary>
        public static string SqlOrderBy(string orderString)
        {
            string[] parts = (orderString ?? string.Empty).Trim().Split(' ');
            string field = parts[0] == "Status" ? "StatusID" : parts[0];
            string column = StudyColumns.FirstOrDefault(c => c.Substring(c.IndexOf('.') + 1).Equals(field, StringComparison.OrdinalIgnoreCase));
            if (column == null)
                return "ORDER BY study.StudyDate DESC";
            string direction = (parts.Length > 1 && parts[parts.Length - 1].Equals("Desc", StringComparison.OrdinalIgnoreCase)) ? "DESC" : "ASC";
            return "ORDER BY " + column + " " + direction;
        }

        private static void RemoveStudy(DataTable dt, string key)
        {
            foreach (DataRow old in dt.Select("StudyKey=" + SQL.SqlValue(key)))
                dt.Rows.Remove(old);
        }

        /// <summary>
        /// Builds the prefetch lists from the listed studies: those matching WhereClausePrefetch
        /// (dtPrefetchList) and WhereClausePrefetch_STAT (dtPrefetchList_STAT) are queued on the
        /// server and get ImageReady from the prefetch status; dtCacheList holds every listed
        /// study whose images are already in the local cache. Unchanged lists are only refreshed.
        /// </summary>
        public void SetPrefetchDataSource(DataTable source)
        {
            if (source == null || SyroTec.Settings.settings.Hhandle_Query == null)
                return;
            DataTable all = source.Copy();
            if (dt_STAT != null)
                all.Merge(dt_STAT.Copy());

            DataTable prefetch = SelectInto(all, WhereClausePrefetch);
            DataTable prefetchSTAT = SelectInto(all, WhereClausePrefetch_STAT);
            if (IsPrefetchChanged || dtPrefetchList == null)
            {
                foreach (DataRow row in prefetch.Rows.Cast<DataRow>().Concat(prefetchSTAT.Rows.Cast<DataRow>()))
                    PrefetchStudy(row);
            }
            DataTable cache = all.Clone();
            foreach (DataRow row in prefetch.Rows.Cast<DataRow>().Concat(prefetchSTAT.Rows.Cast<DataRow>()))
            {
                row["ImageReady"] = IsInCache(row);
                if ((bool)row["ImageReady"] && cache.Rows.Find(row["StudyKey"]) == null)
                    cache.ImportRow(row);
            }
            dtPrefetchList = prefetch;
            dtPrefetchList_STAT = prefetchSTAT;
            dtCacheList = cache;
        }

        private static DataTable SelectInto(DataTable source, string filter)
        {
            DataTable dt = source.Clone();
            foreach (DataRow row in source.Select(filter ?? string.Empty))
                dt.ImportRow(row);
            return dt;
        }

        private static int DateKey(DataRow row, string column)
        {
            return row.IsNull(column) ? 0 : Convert.ToInt32(((DateTime)row[column]).ToString("yyyyMMdd"));
        }

        private static int TimeKey(DataRow row, string column)
        {
            return row.IsNull(column) ? 0 : Convert.ToInt32(((DateTime)row[column]).ToString("HHmmss"));
        }

        private static void PrefetchStudy(DataRow row)
        {
            JalmetixQRC.ExternFunctions.pqr_PrefetchStudy(SyroTec.Settings.settings.Hhandle_Query.GetHandle, Convert.ToString(row["Owner"]),
                Convert.ToString(row["MRN"]), DateKey(row, "StudyDate"), TimeKey(row, "StudyDate"), Convert.ToString(row["InstanceUID"]),
                Convert.ToString(row["Modality"]), Convert.ToString(row["Description"]), Convert.ToString(row["BodyPart"]),
                PCLayoutINI.PriorsSetting.Instance.isPropel ? 1 : 0, SyroTec.Settings.settings.Priors, string.Join(",", PriorsData.RelevantModalities(Convert.ToString(row["Modality"]))),
                Convert.ToString(row["ExamCode"]), 0, DateKey(row, "ModifiedDate"), TimeKey(row, "ModifiedDate"));
        }

        private static bool IsInCache(DataRow row)
        {
            byte[] cachePath = new byte[1024];
            int ret = JalmetixQRC.ExternFunctions.pqr_PrefetchGetStatus(SyroTec.Settings.settings.Hhandle_Query.GetHandle, Convert.ToString(row["Owner"]),
                DateKey(row, "StudyDate"), Convert.ToString(row["InstanceUID"]), cachePath, DateKey(row, "ModifiedDate"), TimeKey(row, "ModifiedDate"));
            // A positive status means the prefetch has put the study in the local cache.
            return ret > 0;
        }
    }
}
