using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;

using SyroTec;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmStudyCentric : System.Windows.Window
    {
        #region Study Data Source

        /// <summary>
        /// Runs the search filter (the account site clause already in it) as a full query and shows
        /// the result. Returns false when the query could not run.
        /// </summary>
        private bool FilterStudyCentricDataSource(string filter, bool doCounts, string sort = "", string direction = "")
        {
            Logger.Instance.WriteToLogInformation("FilterStudyCentricDataSource");
            try
            {
                if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle_Query, null, 10))
                    return false;
                m_GlobalFilter = filter;
                SetDateSorting(sort, direction);
                string whereacc = AppClass.Common.AccountWhere(null);
                m_sModel.RecordNumber = AppClass.PCLayoutINI.GeneralSetting.Instance.StudyNumber;
                m_sModel.WhereClause = filter;
                m_sModel.WhereClauseNoFieldFilter = whereacc;
                DateTime queryTime = SyroTec.Common.Functions.GetServerTime(Settings.settings.Hhandle_Query);
                lock (m_Lock)
                {
                    // a new search: the model's tables start empty
                    m_sModel.dt_NONESTAT = null;
                    m_sModel.dt_STAT = null;
                    m_sModel.RetrieveSource(null);
                    Settings.settings.LastQueryGMTtime = queryTime;
                    BindStudyTables(m_sModel.dt_NONESTAT, m_sModel.dt_STAT, true);
                }
                setupPrefetchColumn();
                if (doCounts)
                    DisplayRecordNumberInProgressBar(m_sModel.RetrieveRecordNumber);
                return true;
            }
            catch (Exception ex)
            {
                if (ex.Message == "Invalid Handle")
                    throw;
                Logger.Instance.WriteException("FilterStudyCentricDataSource", ex);
                return false;
            }
        }

        /// <summary>
        /// Shows the studies of the model: the grid table holds the non-STAT and the STAT rows
        /// (rows of the table are updated in place, by StudyKey), the STAT view the STAT rows.
        /// </summary>
        private void BindStudyTables(DataTable dtNonStat, DataTable dtStat, bool fullQuery)
        {
            if (dtNonStat == null)
                return;
            DataTable studies = dtNonStat.Copy();
            if (dtStat != null && studies.Columns.Contains("StudyKey"))
            {
                foreach (DataRow row in dtStat.Rows)
                {
                    if (studies.Select("StudyKey=" + SyroTec.Common.SQL.SqlValue(Convert.ToString(row["StudyKey"]))).Length == 0)
                        studies.ImportRow(row);
                }
            }
            studies.TableName = "FieldLayout";

            if (m_dsPowerConsole == null || fullQuery || !studies.Columns.Contains("StudyKey"))
            {
                DataTable objects = CreateChildTable();
                if (m_dsPowerConsole != null && m_dsPowerConsole.Tables.Count > 1)
                    objects.Merge(m_dsPowerConsole.Tables[1]);
                m_dsPowerConsole = new DataSet();
                m_dsPowerConsole.Tables.Add(studies);
                m_dsPowerConsole.Tables.Add(objects);
                if (studies.Columns.Contains("StudyKey"))
                {
                    studies.PrimaryKey = new DataColumn[] { studies.Columns["StudyKey"] };
                    m_dsPowerConsole.Relations.Add("Objects", studies.Columns["StudyKey"], objects.Columns["StudyKey"], false);
                }
                m_studydatasource = new DataView(studies, "", "", DataViewRowState.CurrentRows);
                xamDataGrid_Study.DataSource = m_studydatasource;
            }
            else
            {
                // the rows no longer in the result go, the others are updated or added
                DataTable current = m_dsPowerConsole.Tables[0];
                foreach (DataRow row in current.Rows.Cast<DataRow>().ToList())
                {
                    if (row.RowState != DataRowState.Deleted && studies.Select("StudyKey=" + SyroTec.Common.SQL.SqlValue(Convert.ToString(row["StudyKey"]))).Length == 0)
                        row.Delete();
                }
                current.Merge(studies, false, MissingSchemaAction.Ignore);
                current.AcceptChanges();
            }

            DataTable stat = dtStat != null ? dtStat.Copy() : studies.Clone();
            m_dsPowerConsole_STAT = new DataSet();
            m_dsPowerConsole_STAT.Tables.Add(stat);
            m_studydatasource_STAT = new DataView(stat, "", "", DataViewRowState.CurrentRows);

            // the oldest study shown, so the next refresh still covers the rows listed now
            if (fullQuery && studies.Columns.Contains("StudyDate") && studies.Rows.Count > 0)
            {
                DateTime oldest = DateTime.MaxValue;
                foreach (DataRow row in studies.Rows)
                {
                    DateTime date;
                    if (DateTime.TryParse(Convert.ToString(row["StudyDate"]), out date) && date < oldest)
                        oldest = date;
                }
                if (oldest != DateTime.MaxValue)
                    m_LastStudyDate = oldest.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// The grid table holds the STAT rows as well: the model gets it without them, as they
        /// are in its dt_STAT, so each study is counted once.
        /// </summary>
        private DataTable CopyNonStatRows()
        {
            DataTable nonStat = m_studydatasource.Table.Copy();
            if (m_studydatasource_STAT != null && nonStat.Columns.Contains("StudyKey"))
            {
                foreach (DataRow stat in m_studydatasource_STAT.Table.Rows)
                {
                    foreach (DataRow row in nonStat.Select("StudyKey=" + SyroTec.Common.SQL.SqlValue(Convert.ToString(stat["StudyKey"]))))
                        nonStat.Rows.Remove(row);
                }
            }
            return nonStat;
        }

        /// <summary>
        /// The object rows of expanded studies: StudyKey, then type, description, file name and
        /// extension of six objects (filled by AddImageRecordsToChildTable).
        /// </summary>
        private DataTable CreateChildTable()
        {
            DataTable objects = new DataTable("ChildLayout");
            objects.Columns.Add("StudyKey", typeof(string));
            for (int j = 0; j < 6; j++)
            {
                objects.Columns.Add("ObjectType" + j, typeof(uint));
                objects.Columns.Add("Description" + j, typeof(string));
                objects.Columns.Add("FileName" + j, typeof(string));
                objects.Columns.Add("Extension" + j, typeof(string));
            }
            return objects;
        }

        #endregion //Study Data Source

        #region Background worker for Data Refresh

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            if (Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = "Study List Refresh";

            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            try
            {
                if (Thread.CurrentThread.CurrentCulture.Name != Settings.settings.CurrentLang)
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(Settings.settings.CurrentLang);
                lock (m_Lock)
                {
                    RetrieveStudyCentricDataSource(m_lastSearch, worker);
                }
                if (worker.CancellationPending)
                    e.Cancel = true;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        /// <summary>
        /// Runs on the UI thread: shows the refreshed rows; a cancelled or failed run, a log-off
        /// or a full query running meanwhile leave the list as it is.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null || m_LogOff || m_isSwitchOtherView || Settings.settings.bStudyListFullQuery)
                return;
            try
            {
                lock (m_Lock)
                {
                    BindStudyTables(m_sModel.dt_NONESTAT, m_sModel.dt_STAT, false);
                    if (Settings.settings.LastQueryGMTtimeForAlert != DateTime.MinValue)
                        Settings.settings.LastQueryGMTtime = Settings.settings.LastQueryGMTtimeForAlert;
                }
                DisplayRecordNumberInProgressBar(m_sModel.RetrieveRecordNumber);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("worker_RunWorkerCompleted", ex);
            }
        }

        #endregion //Background worker for Data Refresh
    }
}
