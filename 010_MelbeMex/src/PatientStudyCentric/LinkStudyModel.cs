/*
 * Runs two queries for the same owner and MRN, one on Study and one on Orders, each limited to the
 * inclusive date window, and loads both into tables of the same column layout so the link tab can
 * bind either. A row is marked Linked when its study UID, trimmed, equals the UID given at
 * construction. The five values are fixed at construction, and each call queries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Studies and orders of one patient (owner and MRN) dated inside the link window, for the
    /// link tab. Linked starts checked for the current study and for orders already pointing at it.
    /// </summary>
    public class LinkStudyModel
    {
        private readonly string m_MRN;
        private readonly string m_UID;
        private readonly string m_Owner;
        private readonly DateTime m_toDate;
        private readonly DateTime m_fromDate;

        /// <summary>
        /// toDate comes before fromDate in the parameter list.
        /// </summary>
        public LinkStudyModel(string mrn, string uid, string owner, DateTime toDate, DateTime fromDate)
        {
            m_MRN = mrn;
            m_UID = uid;
            m_Owner = owner;
            m_toDate = toDate;
            m_fromDate = fromDate;
        }

        public DataView LinkStudyTable()
        {
            string[] cols = { "InstanceUID", "StudyDate", "MRN", "AccessionNumber", "LinkedOrders", "Modality", "Description", "Owner" };
            // Row values come back in cols order, so row[0] is InstanceUID and row[4]
            // LinkedOrders; AddRow takes them in its own order, putting LinkedOrders into the
            // order column.
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Study" }, "prdatabase", cols, new string[] { "Owner", "MRN" },
                new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(m_MRN) }, "ORDER BY StudyDate", "", DateRange("StudyDate"));
            DataTable dt = CreateTable();
            if (rows != null)
            {
                foreach (List<string> row in rows)
                {
                    AddRow(dt, row[0].Trim().Equals(m_UID), row[4], row[0], row[1], row[2], row[3], row[5], row[6], row[7]);
                }
            }
            // An empty filter and sort give every current row in table order, which is the query's
            // date order.
            return new DataView(dt, "", "", DataViewRowState.CurrentRows);
        }

        public DataView LinkOrderTable()
        {
            string[] cols = { "OrderNumber", "StudyInstanceUID", "SchedProcStepStartDate", "MRN", "AccessionNumber", "Modality", "SchedProcStepDescription", "Owner" };
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Orders" }, "prdatabase", cols, new string[] { "Owner", "MRN" },
                new string[] { SQL.SqlValue(m_Owner), SQL.SqlValue(m_MRN) }, "ORDER BY SchedProcStepStartDate", "", DateRange("SchedProcStepStartDate"));
            DataTable dt = CreateTable();
            if (rows != null)
            {
                foreach (List<string> row in rows)
                {
                    // For orders, the comparison uses StudyInstanceUID (row[1]) and the order
                    // column gets OrderNumber (row[0]).
                    AddRow(dt, row[1].Trim().Equals(m_UID), row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7]);
                }
            }
            return new DataView(dt, "", "", DataViewRowState.CurrentRows);
        }

        private string DateRange(string col)
        {
            // Both bounds are inclusive and formatted with seconds, so a row stamped exactly at
            // fromDate or toDate is kept.
            return SQL.Clause(col + " >= {0} AND " + col + " <= {1}", m_fromDate.ToString("yyyy-MM-dd HH:mm:ss"), m_toDate.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private static DataTable CreateTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Linked", typeof(bool));
            dt.Columns.Add("order", typeof(string));
            dt.Columns.Add("UID", typeof(string));
            dt.Columns.Add("date", typeof(DateTime));
            dt.Columns.Add("MRN", typeof(string));
            dt.Columns.Add("accession", typeof(string));
            dt.Columns.Add("modality", typeof(string));
            dt.Columns.Add("desc", typeof(string));
            dt.Columns.Add("owner", typeof(string));
            return dt;
        }

        private static void AddRow(DataTable dt, bool linked, string order, string uid, string date, string mrn, string accession, string modality, string desc, string owner)
        {
            DateTime dateValue;
            // A row whose date text does not parse is dropped without notice, which keeps the
            // DateTime column typed.
            if (!DateTime.TryParse(date, out dateValue))
                return;
            dt.Rows.Add(linked, order, uid, dateValue, mrn, accession, modality, Functions.ConvertToUnicode(desc), owner);
        }
    }
}
