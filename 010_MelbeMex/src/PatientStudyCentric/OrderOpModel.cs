/*
 * Loads one owner's orders from the Orders table of prdatabase into a DataView for the
 * reconciliation dialog. The constructor builds the equality filters: owner is always included,
 * plus at most one of MRN, accession or last name. It also builds an extra clause for the start
 * date and open status, then runs one query ordered newest first. CreateTable then copies each
 * returned row by position into a table whose columns use the grid's names. The view is built only
 * once, so changed filters need a new instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Orders of one owner scheduled from a date on, found by the reconciliation filter: index 0 by
    /// patient ID, 1 by accession, 2 by last name (start of the name); with openOnly, orders not
    /// yet linked to a study (status other than 4).
    /// </summary>
    public class OrderOpModel
    {
        /// <summary>
        /// Columns of the grid (the names the dialog reads) and the order table columns they come from.
        /// </summary>
        private static readonly string[] cols = { "OrderNumber", "Modality", "MRN", "LastName", "FirstName", "MiddleInitial", "OtherName", "Sex",
                                                    "AccessionNumber", "BirthDate", "SchedProcStepDescription", "SchedProcStepStartDate", "AltPatientID",
                                                    "WeightKg", "HeightCm", "ReasonForExam", "[Priority]", "admittingDiagnosis", "SchedProcStepLocation",
                                                    "PatientComments", "CommentsOnSchedProcStep", "SchedProcStepID", "SchedPerformPhysicianName",
                                                    "ReferringPhysician", "ReferringNPI", "RequestingPhysician", "StudyInstanceUID", "Owner", "StatusID" };
        /// <summary>
        /// Holds the same column order as cols: values come back in this order, and CreateTable
        /// reads value i into grid column i, so an entry added or moved in only one array shifts
        /// every later column.
        /// </summary>
        private static readonly string[] dbCols = { "OrderNumber", "Modality", "MRN", "LastName", "FirstName", "MI", "OtherLastName", "Sex",
                                                    "AccessionNumber", "Birthdate", "SchedProcStepDescription", "SchedProcStepStartDate", "AltID",
                                                    "WeightKg", "HeightCm", "ReasonForExam", "Priority", "AdmitDiagnosis", "Location",
                                                    "PatientComments", "CommentsOnSchedProcStep", "SchedProcStepID", "SchedPerformPhysicianName",
                                                    "ReferringPhysician", "ReferringNPI", "RequestingPhysician", "StudyInstanceUID", "Owner", "StatusID" };
        /// <summary>
        /// Set only by the constructor; it has no row filter or sort, so rows keep the query's
        /// newest-first order.
        /// </summary>
        private DataView m_dv;

        public DataView OrderDV
        {
            get { return m_dv; }
        }

        public OrderOpModel(string owner, int filterIndex, string mrn, string accession, string lastName, bool openOnly, string fromDate)
        {
            List<string> whereCols = new List<string> { "Owner" };
            List<string> whereVals = new List<string> { SQL.SqlValue(owner) };
            // Only the filter matching filterIndex is used, and only when its text is non-empty;
            // for example index 0 with an empty MRN leaves just the owner filter.
            if (filterIndex == 0 && !string.IsNullOrEmpty(mrn))
            {
                whereCols.Add("MRN");
                whereVals.Add(SQL.SqlValue(mrn));
            }
            else if (filterIndex == 1 && !string.IsNullOrEmpty(accession))
            {
                whereCols.Add("AccessionNumber");
                whereVals.Add(SQL.SqlValue(accession));
            }
            else if (filterIndex == 2 && !string.IsNullOrEmpty(lastName))
            {
                whereCols.Add("LastName");
                // Any % typed by the user is removed and a single trailing % is added, so "Sm%ith"
                // is sent as "Smith%".
                whereVals.Add(SQL.SqlValue(lastName.Replace("%", "") + "%"));
            }
            DateTime from;
            string whereClause = "";
            // A fromDate that does not parse adds no date limit at all.
            if (DateTime.TryParse(fromDate, out from))
                whereClause = SQL.Clause("SchedProcStepStartDate >= {0}", from.ToString("yyyy-MM-dd HH:mm:ss"));
            if (openOnly)
                whereClause += (whereClause == "" ? "" : " AND ") + "StatusID <> 4";

            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Orders" }, "prdatabase", dbCols, whereCols.ToArray(), whereVals.ToArray(),
                "ORDER BY SchedProcStepStartDate DESC", "", whereClause);
            m_dv = new DataView(CreateTable(rows), "", "", DataViewRowState.CurrentRows);
        }

        private static DataTable CreateTable(List<List<string>> rows)
        {
            DataTable dt = new DataTable();
            foreach (string col in cols)
            {
                // BirthDate and SchedProcStepStartDate are typed DateTime so the view sorts and
                // compares them as dates; every other column is kept as a string.
                dt.Columns.Add(col, col == "BirthDate" || col == "SchedProcStepStartDate" ? typeof(DateTime) : typeof(string));
            }
            // With no rows, an empty table that still has every grid column is returned.
            if (rows == null)
                return dt;
            foreach (List<string> row in rows)
            {
                DataRow dr = dt.NewRow();
                for (int i = 0; i < cols.Length; i++)
                {
                    if (dt.Columns[i].DataType == typeof(DateTime))
                    {
                        // A missing date is DateTime.MinValue, which the dialog treats as no date.
                        DateTime date;
                        dr[i] = DateTime.TryParse(row[i], out date) ? date : DateTime.MinValue;
                    }
                    else
                        dr[i] = cols[i] == "LastName" || cols[i] == "FirstName" || cols[i] == "ReferringPhysician" ? Functions.ConvertToUnicode(row[i]) : row[i];
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
    }
}
