/*
 * Holds one referring account's fields so the referring panel can edit them. The parameterless
 * constructor sets every string property to empty, leaving RefDistribution at 0. The grid-row
 * constructor starts from that blank state, records the owner it was given, and then copies each
 * cell through CellText. CellText turns null or DBNull cells into empty strings.
 */
using System;
using Infragistics.Windows.DataPresenter;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One referring physician account (Acct_Mgr row of AccountType 3) as the referring panel edits it.
    /// </summary>
    [Serializable]
    public class ReferringRecord
    {
        public string RefAccountID { get; set; }
        public string RefName { get; set; }
        public string RefEmail { get; set; }
        public string RefPhone { get; set; }
        public string RefFax { get; set; }
        public string RefCell { get; set; }
        public string RefPassword { get; set; }
        public string RefOwner { get; set; }
        public string RefAddress1 { get; set; }
        public string RefAddress2 { get; set; }
        public string RefCity { get; set; }
        public string RefState { get; set; }
        public string RefZip { get; set; }
        public string RefLang { get; set; }
        public int RefDistribution { get; set; }
        public string RefSpecialty { get; set; }
        public string RefNPI { get; set; }

        public ReferringRecord()
        {
            RefAccountID = "";
            RefName = "";
            RefEmail = "";
            RefPhone = "";
            RefFax = "";
            RefCell = "";
            RefPassword = "";
            RefOwner = "";
            RefAddress1 = "";
            RefAddress2 = "";
            RefCity = "";
            RefState = "";
            RefZip = "";
            RefLang = "";
            RefSpecialty = "";
            RefNPI = "";
        }

        /// <summary>
        /// Reads a row of the referring grid (AcctMgrView columns); a null record gives a blank account of that owner.
        /// </summary>
        public ReferringRecord(DataRecord record, string owner)
            : this()
        {
            // The owner is set before the null check so that a blank account still belongs to the
            // given owner.
            RefOwner = owner;
            if (record == null)
                return;

            RefAccountID = CellText(record, "AccountID");
            RefName = CellText(record, "Name");
            RefEmail = CellText(record, "Email");
            RefPhone = CellText(record, "Telephone");
            RefFax = CellText(record, "Fax");
            // RefCell is taken from the Pager column.
            RefCell = CellText(record, "Pager");
            RefPassword = CellText(record, "[Password]");
            // For a real row, the row's own [Owner] cell replaces the owner passed in, and an
            // empty cell leaves it empty.
            RefOwner = CellText(record, "[Owner]");
            RefAddress1 = CellText(record, "Address1");
            RefAddress2 = CellText(record, "Address2");
            RefCity = CellText(record, "City");
            RefState = CellText(record, "[State]");
            RefZip = CellText(record, "PostalCode");
            RefLang = CellText(record, "[Language]");
            // A blank or non-numeric Distribution cell gives 0, because TryParse sets its output
            // to 0 when it fails. For example, "" gives 0 and "2" gives 2.
            int distribution = 0;
            int.TryParse(CellText(record, "Distribution"), out distribution);
            RefDistribution = distribution;
            RefSpecialty = CellText(record, "Specialty");
            RefNPI = CellText(record, "NPI");
        }

        private static string CellText(DataRecord record, string name)
        {
            // Null and DBNull both become "", so no property holds null after this constructor.
            // Any other value uses its ToString, so the number 5 becomes "5".
            object value = record.Cells[name].Value;
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }
    }
}
