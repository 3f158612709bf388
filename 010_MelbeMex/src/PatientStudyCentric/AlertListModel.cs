using System.Collections.Generic;
using System.Collections.ObjectModel;

using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The result-workflow alerts of an owner (table ResultWorkflow of the server database),
    /// created between two GMT times ("yyyy-MM-dd HH:mm:ss", empty for no bound), newest first;
    /// openOnly leaves out the cleared ones.
    /// </summary>
    public class AlertListModel : ObservableCollection<Alert>
    {
        private static readonly string[] cols = new string[] { "UID", "MRN", "PatientName", "Description", "CreatedDate", "Status" };

        public AlertListModel(string owner, string from, string to, bool openOnly, JalmetixQRC.Handle handle)
        {
            List<string> where = new List<string>();
            if (!string.IsNullOrEmpty(from))
                where.Add(SQL.Clause("CreatedDate >= {0}", from));
            if (!string.IsNullOrEmpty(to))
                where.Add(SQL.Clause("CreatedDate <= {0}", to));
            if (openOnly)
                where.Add("Status <> 'Cleared'");
            string errMsg = string.Empty;
            List<List<string>> rows = SQL.Select_Stmt_Ext_Handle(handle, new string[] { "ResultWorkflow" }, "prdatabase", cols,
                new string[] { "Owner" }, new string[] { SQL.SqlValue(owner) }, "ORDER BY CreatedDate DESC", "", string.Join(" AND ", where), ref errMsg);
            if (rows == null)
                return;
            foreach (List<string> row in rows)
            {
                if (row.Count < cols.Length)
                    continue;
                Add(new Alert { UID = row[0], MRN = row[1], PatientName = row[2].Replace("^", ", "), Description = row[3], AlertDate = row[4], Status = row[5] });
            }
        }
    }
}
