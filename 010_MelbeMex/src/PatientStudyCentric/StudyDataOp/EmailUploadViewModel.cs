/*
 * Stores and lists one owner's upload contacts in a single table through the SQL helper, passing
 * every value through SQL.SqlValue before it reaches a statement. The filtering Search refills the
 * bindable emailUploads collection, while the model-based Search only counts matches on owner and
 * e-mail. Add and Update write a model's fields from the array that Values builds, in the same
 * order as cols.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric.StudyDataOp
{
    /// <summary>
    /// Reads and writes the exam-upload contacts of an owner (EmailUpload table); a contact is
    /// known by its owner and e-mail.
    /// </summary>
    public class EmailUploadViewModel
    {
        /// <summary>
        /// Column order is relied on elsewhere: Values and the row mapping in Search index by it (0
        /// Owner through 7 Institution), so reordering it shifts every index.
        /// </summary>
        private static readonly string[] cols = { "Owner", "Email", "Name", "Phone", "Source", "Prefix", "Reason", "Institution" };
        private static readonly string[] tableName = { "EmailUpload" };
        private static readonly string dsn = "prdatabase";

        public ObservableCollection<EmailUploadModel> emailUploads { get; private set; }

        public EmailUploadViewModel()
        {
            emailUploads = new ObservableCollection<EmailUploadModel>();
        }

        /// <summary>
        /// True when a contact with the model's owner and e-mail is stored.
        /// </summary>
        public bool Search(EmailUploadModel model)
        {
            return SQL.Select_Stmt_Count(tableName, dsn, new string[] { "Owner", "Email" }, new string[] { SQL.SqlValue(model.Owner), SQL.SqlValue(model.Email) }, "") > 0;
        }

        /// <summary>
        /// Fills emailUploads with the owner's contacts whose fields start with the given texts;
        /// an empty or null text does not filter.
        /// </summary>
        public void Search(string owner, string email, string name, string phone, string institution)
        {
            List<string> whereCols = new List<string> { "Owner" };
            List<string> whereVals = new List<string> { SQL.SqlValue(owner) };
            string[] fields = { "Email", "Name", "Phone", "Institution" };
            string[] values = { email, name, phone, institution };
            for (int i = 0; i < fields.Length; i++)
            {
                if (string.IsNullOrEmpty(values[i]))
                    continue;
                whereCols.Add(fields[i]);
                // The '%' is added before SqlValue quotes the value, so it sits inside the quoted
                // text; for example, name "Sm" becomes "Sm%", which also matches "Smith". The
                // owner gets no '%'.
                whereVals.Add(SQL.SqlValue(values[i] + "%"));
            }
            // Clearing before the query means a null result leaves the list empty instead of
            // showing the previous search.
            emailUploads.Clear();
            List<List<string>> rows = SQL.Select_Stmt_Ext(tableName, dsn, cols, whereCols.ToArray(), whereVals.ToArray(), "ORDER BY Name ASC", "", "");
            if (rows == null)
                return;
            foreach (List<string> row in rows)
            {
                emailUploads.Add(new EmailUploadModel
                {
                    Owner = row[0],
                    Email = row[1],
                    Name = row[2],
                    Phone = row[3],
                    Source = row[4],
                    Prefix = row[5],
                    Reason = row[6],
                    Institution = row[7]
                });
            }
        }

        public bool Add(EmailUploadModel model, out string error)
        {
            // Inserts all eight columns, and the helper's error text is passed back to the caller.
            return SQL.Insert_Stmt(tableName[0], dsn, cols, Values(model), out error);
        }

        public bool Update(EmailUploadModel model)
        {
            string error;
            string[] updateCols = { "Name", "Phone", "Source", "Prefix", "Reason", "Institution" };
            string[] values = Values(model);
            // Indices 2 to 7 are the non-key fields, while owner and e-mail (0 and 1) serve only
            // as the where key, so Update never changes a contact's owner or e-mail.
            string[] updateVals = { values[2], values[3], values[4], values[5], values[6], values[7] };
            return SQL.Update_Stmt(tableName[0], dsn, updateCols, updateVals, new string[] { "Owner", "Email" }, new string[] { values[0], values[1] }, out error);
        }

        private static string[] Values(EmailUploadModel model)
        {
            return new string[] { SQL.SqlValue(model.Owner), SQL.SqlValue(model.Email), SQL.SqlValue(model.Name), SQL.SqlValue(model.Phone), SQL.SqlValue(model.Source),
                                  SQL.SqlValue(model.Prefix), SQL.SqlValue(model.Reason), SQL.SqlValue(model.Institution) };
        }
    }
}
