using System;
using System.Collections.Generic;
using System.Data;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Audit trail of one study (its records under that owner, or under any owner with allOwners)
    /// for the audit tab. The first five columns are the ones the CSV export writes: date time,
    /// operation, account, client IP and remarks.
    /// </summary>
    public class AuditTrailModel
    {
        private static readonly string[] cols = { "AccessDate", "Operation", "AccountID", "ClientIP", "Remarks" };
        // The audit record columns they come from (as pqr_UpdateAuditTrailEx writes them).
        private static readonly string[] dbCols = { "AccessDate", "OpCode", "Login", "ClientIP", "Remark" };
        private DataView m_dv;

        public DataView AuditTrailDV
        {
            get { return m_dv; }
        }

        public AuditTrailModel(string owner, string uid, bool allOwners)
        {
            List<string> whereCols = new List<string> { "StudyIUID" };
            List<string> whereVals = new List<string> { SQL.SqlValue(uid) };
            if (!allOwners)
            {
                whereCols.Add("Owner");
                whereVals.Add(SQL.SqlValue(owner));
            }
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "AuditTrail" }, "audit", dbCols, whereCols.ToArray(), whereVals.ToArray(), "ORDER BY AccessDate DESC", "", "");
            m_dv = new DataView(CreateTable(rows), "", "", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// One row per result row; AccessDate is a date so the grid sorts it by time (a text that
        /// is no date stays empty). A null result gives an empty table.
        /// </summary>
        public static DataTable CreateTable(List<List<string>> rows)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(cols[0], typeof(DateTime));
            for (int i = 1; i < cols.Length; i++)
                dt.Columns.Add(cols[i], typeof(string));
            if (rows == null)
                return dt;
            foreach (List<string> row in rows)
            {
                DataRow dr = dt.NewRow();
                DateTime date;
                if (DateTime.TryParse(row[0], out date))
                    dr[0] = date;
                for (int i = 1; i < cols.Length; i++)
                    dr[i] = row[i];
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
