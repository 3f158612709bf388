/*
 * Loads the two licence-pack values of one account with a single select on Acct_Mgr, filtered by
 * the SQL-quoted account ID; the properties are set only from the constructor.
 */
using System.Collections.Generic;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Licence packs of one account (Acct_Mgr LicensePack1/LicensePack2 bit masks); 0 when the
    /// account is not found.
    /// </summary>
    public class extendedAcctAccount
    {
        public int LicensePack1 { get; private set; }
        public int LicensePack2 { get; private set; }

        public extendedAcctAccount(string accountID)
        {
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Acct_Mgr" }, "AcctMgr", new string[] { "LicensePack1", "LicensePack2" },
                new string[] { "AccountID" }, new string[] { SQL.SqlValue(accountID) }, "", "", "");
            if (rows == null || rows.Count == 0)
                return;
            int value;
            // Only the first returned row counts, and its columns follow the select list; a value
            // that does not parse as an int stays 0 while the other may still be set.
            if (int.TryParse(rows[0][0], out value))
                LicensePack1 = value;
            if (int.TryParse(rows[0][1], out value))
                LicensePack2 = value;
        }
    }
}
