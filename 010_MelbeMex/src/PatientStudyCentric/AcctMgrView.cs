/*
 * Reads and writes account rows in the Acct_Mgr table through the SQL helper, always under the
 * AcctMgr data source name. An instance loads its rows in the constructor into a string-only
 * DataTable and exposes them through a DataView. Those rows are the AccountType 3 accounts whose
 * pipe-separated Owner list holds the given owner, optionally narrowed to one Name or NPI, with
 * passwords decrypted on load when settings.bEncryptedPasswords is on. The static members need no
 * instance: they count accounts by ID, check a type 4 login against the encrypted and then the
 * plain password, list type 2 and 6 accounts for an owner, and insert or update one account row. A
 * failed load, and any insert or update whose helper call reports an error, is shown in a modal
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    public class AcctMgrView : IDisposable
    {
        /// <summary>
        /// Order matters here: this is both the select list in QueryDB and GetReadingMDTable and
        /// the column order of their DataTables, which are filled by position (rows[i][j] goes to
        /// column j). Bracketed names keep their brackets as DataTable column names, so readers
        /// must ask for "[Password]", "[Owner]" and so on.
        /// </summary>
        private static readonly string[] cols = { "AccountID", "Name", "Email", "Telephone", "Fax", "Pager", "[Password]", "[Owner]", "Address1",
		                                            "Address2", "City", "[State]", "PostalCode", "[Language]", "Distribution", "Specialty", "NPI" };

        /// <summary>
        /// Each entry pairs by index with the values array built in UpdateAcctMgr, so adding or
        /// reordering a column here needs the same change there; AccountID is absent because it is
        /// the key of the update.
        /// </summary>
        private static string[] UpdateCols = { "Name", "Email", "Telephone", "Fax", "Pager", "[Owner]", "Address1", "Address2", "City", "Password", "[State]", "PostalCode", "[Language]", "Distribution", "Specialty", "NPI" };
        /// <summary>
        /// Pairs by index with the 20 values built in InsertAcctMgr, where AccountType,
        /// LicenseExpireDays and AccountAccess are filled in by the method instead of coming from
        /// the record.
        /// </summary>
        private static string[] InsertCols = { "AccountID", "Name", "Email", "Telephone", "Fax", "Pager", "[Password]", "[Owner]", "Address1", "Address2", "City", "[State]", "PostalCode", "[Language]", "Distribution", "Specialty", "AccountType", "LicenseExpireDays", "AccountAccess", "NPI" };

        /// <summary>
        /// Single-column select list for GetReadingMD, so each returned row holds only the name, at
        /// index 0.
        /// </summary>
        private static readonly string[] readingCols = { "Name" };
        private static readonly string[] tableName = { "Acct_Mgr" };
        private static readonly string dsn = "AcctMgr";

        /// <summary>
        /// Left empty so that every SQL call in this class carries its whole filter in the raw
        /// where string.
        /// </summary>
        private static string[] whereCols = {};
        private static string[] whereVals = {};

        /// <summary>
        /// Loaded rows, the all-string template they are cloned from, and the view handed out by
        /// ReferringDV; all three are created in the constructor and released by Dispose.
        /// </summary>
        private DataTable m_dt;
        private DataTable m_schema;
        private DataView m_dv;

        /// <summary>
        /// Filters used by QueryDB: a non-empty m_Current selects by Name and wins over m_NPI,
        /// while m_Owner is stored already quote-escaped.
        /// </summary>
        string m_Current;
        string m_Owner;
        string m_NPI;

        //******************************************************************************
		public DataView ReferringDV
	    {
		    // The view is built once in the constructor over m_dt, with no row filter or sort of
		    // its own, so rows keep the Name order of the query.
		    get { return m_dv; }
	    }

        //******************************************************************************
		public AcctMgrView(string CurrentRecord, string Owner, string NPI)
	    {
            m_Current = CurrentRecord;
            // Single quotes are doubled here, once, because QueryDB pastes m_Owner straight into
            // its LIKE literals; for example ab'c becomes ab''c. A null Owner throws at this line.
            m_Owner = Owner.Replace("'", "''");
            m_NPI = NPI;
            // The schema must exist before QueryDB runs, since QueryDB clones it to shape the
            // result table.
            GetTableSchema();
			m_dt = QueryDB();
			// CurrentRows hides deleted rows, and the empty filter and sort strings leave every
			// loaded row visible in load order.
			m_dv = new DataView(m_dt, "", "", DataViewRowState.CurrentRows);
        }

        //******************************************************************************
        private void GetTableSchema()
        {
            // Every column is typed string, so numeric fields such as Distribution are carried as
            // text.
            m_schema = new DataTable();

            foreach (string col in cols)
            {
                m_schema.Columns.Add(col, typeof(string));
            }
        }

        //******************************************************************************
		private DataTable QueryDB()
		{
            // Clone copies only the columns, giving an empty table of the same shape; it is
            // returned even when the query finds nothing or fails.
            DataTable dt = m_schema.Clone();

			try
			{
                string tOwner = m_Owner;
                // The four LIKE forms match the owner as a whole item of a pipe-separated Owner
                // list: alone, last, first or in the middle. With Owner "A|B|C" and owner B only
                // '%|B|%' matches, and owner "AB" matches none of them.
                string where = "AccountType = 3  AND  (Owner LIKE '" + tOwner + "' OR Owner LIKE '%|" + tOwner + "' OR Owner LIKE '" + tOwner + "|%' OR Owner LIKE '%|" + tOwner + "|%')";
                string relCriteria = "";
                // Name takes precedence: when both are set NPI is ignored, and when neither is set
                // every type 3 account of the owner is loaded.
                if (!string.IsNullOrEmpty(m_Current))
                {
                    relCriteria = " AND Name=" + Functions.AddQuote(m_Current);
                }
                else if(!string.IsNullOrEmpty(m_NPI))
                {
                    relCriteria = " AND NPI=" + Functions.AddQuote(m_NPI);
                }

                if (!string.IsNullOrEmpty(relCriteria))
                {
                    where += relCriteria;
                }

                List<List<string>> rows = SQL.Select_Stmt_Ext(tableName, dsn, cols, whereCols, whereVals, "ORDER BY Name ASC", "", where);
                if (rows == null)
                {
                    return dt;
                }


                for (int i = 0; i < rows.Count; i++)//check out as many as we saved from last session
                {
                    DataRow dataRow = dt.NewRow();

                    for (int j = 0; j < cols.Length; j++)
                    {
                        // Only Name goes through ConvertToUnicode on the way in; InsertAcctMgr and
                        // UpdateAcctMgr apply ConvertUnicodeToANSI to RefName on the way out.
                        if (cols[j].Equals("Name"))
                        {
                            dataRow[j] = Functions.ConvertToUnicode(rows[i][j]);
                            continue;
                        }
                        
						if (cols[j].Equals("[Password]"))
						{
                            string strPW = rows[i][j].ToString();

                            // With encryption off, the stored text is put in the row unchanged.
                            if (settings.bEncryptedPasswords)
                            {
                                try
                                {
                                    //Decrypy password. password should not be empty
                                    byte[] DecrpytedPasswordBytes = new byte[260];
                                    // The result is written into a new, zero-filled 260-byte
                                    // buffer, so its unused bytes become NUL characters in the
                                    // converted string and are cut off at the first NUL below.
                                    SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_DecryptString(strPW, DecrpytedPasswordBytes);
                                    string DecrpytedPasswordStr = Functions.ConvertBytesToString(DecrpytedPasswordBytes);
                                    int indexofNull = DecrpytedPasswordStr.IndexOf('\0');
                                    if (indexofNull != -1)
                                    {
                                        DecrpytedPasswordStr = DecrpytedPasswordStr.Substring(0, indexofNull);
                                    }
                                    dataRow[j] = DecrpytedPasswordStr;
                                }
                                catch
                                {
                                    // If decryption throws, the stored value is kept so the row
                                    // still loads.
                                    dataRow[j] = strPW;
                                }
                                 
							}
							else
							{
                                dataRow[j] = strPW;
							}
							
						}
						else
						{
							dataRow[j] = rows[i][j];								
						}

					}

					dt.Rows.Add(dataRow);
				}
			}
			catch (Exception e)
			{
                // Any exception ends the loop; the message is appended to the localized resQueryEr
                // text, and the rows added before the failure are still returned.
                frmDialog dlg1 = new frmDialog(string.Format(SyroTec.Common.Functions.GetString("resQueryEr"), "Acct_Mgr") + e.Message, 
                                                "", false, false, false, "OK", "", "");
                dlg1.ShowDialog();
            }

            return dt;
		}

        //******************************************************************************
        public static int GetRefNumber(string AccountID)
        {
            // Counts rows with this trimmed AccountID across every AccountType and owner, since no
            // other condition is added; a null AccountID throws on Trim.
            string Wherestr = " AccountID=" + Functions.AddQuote(AccountID.Trim());

            return SQL.Select_Stmt_Count(tableName, dsn, whereCols, whereVals, Wherestr);

        }

        //******************************************************************************
        public static bool isAdminAcct(string username, string password, string owner)
        {
            // encrypt the password first
            string encryptedPW = password;
            // With encryption on, the login is tried first with the encrypted form and, only if
            // that finds nothing, with the password as typed; with encryption off only the typed
            // form is tried.
            if (settings.bEncryptedPasswords)
            {
                encryptedPW = Functions.getEncryptedpw(password);
            }

            //check if encrypted is there	
            bool bfound = false;
            bfound = (getRecordFromAcct(username, encryptedPW, owner) > 0);
            if (!bfound && settings.bEncryptedPasswords)        // check for legacy password in PS provider
                bfound = (getRecordFromAcct(username, password, owner) > 0);

            return bfound;
        }

        //*******************************************************************************
        public static int getRecordFromAcct(string username, string pw, string owner)
        {
            StringBuilder Wherestr = new StringBuilder();
            // Matches only AccountType 4 rows with this AccountID and Password, both trimmed,
            // whose Owner list holds the owner in one of the same four pipe positions QueryDB
            // uses.
            Wherestr.Append(" AccountType=4");
            Wherestr.Append(" AND AccountID=" + Functions.AddQuote(username.Trim()));
            Wherestr.Append(" AND Password=" + Functions.AddQuote(pw.Trim()));

            // Owner is escaped here because, unlike the other two values, it is pasted inside LIKE
            // literals.
            string tOwner = owner.Replace("'", "''");
            Wherestr.Append(" AND (Owner LIKE '" + tOwner + "' OR Owner LIKE '%|" + tOwner + "' OR Owner LIKE '" + tOwner + "|%'  OR Owner LIKE '%|" + tOwner + "|%')");


            return SQL.Select_Stmt_Count(tableName, dsn, whereCols, whereVals, Wherestr.ToString()); // need 2 timess, 1 for encrypted pw, 1 for plain text pw
        }

        private static string ReadingMDquery(string owner)
        {
            string query="";

            // A null owner is not equal to "" and then throws on Replace.
            if (owner != "")
            {
                string escapedOwner = owner.Replace("'", "''");
                query = " AccountType in (2,6) AND ";
                // Escaping happens before the split, so each item is already quote-escaped when it
                // is pasted.
                string[] users = escapedOwner.Split(new char[] { '|' });
                string tgtUsers = " ( ";
                foreach (string u in users)
                {
                    tgtUsers += " owner = '" + u + "' OR ( OWNER LIKE '%|" + u + "') or (OWNER LIKE '" + u + "|%') or (OWNER LIKE '%|" + u + "|%') OR ";
                }
                // Dropping the last three characters removes the trailing OR; for owner "A|B" the
                // result is AccountType in (2,6) AND ( the four tests for A OR the four tests for
                // B ).
                query += tgtUsers.Substring(0, tgtUsers.Length - 3) + " ) ";
            }
            else
            {//users login as readign mds
                // With no owner, only type 2 or 6 accounts whose Owner is null or empty qualify.
                query = " AccountType in (2,6) AND isnull(Owner, '')='' ";
            }

            return query;

        }

        //*******************************************************************************
        public static List<string> GetReadingMD(string owner)
        {
            List<string> rdmdlist = new List<string>();

            string where = ReadingMDquery(owner); 

            List<List<string>> rows = SQL.Select_Stmt_Ext(tableName, dsn, readingCols, whereCols, whereVals, "ORDER BY Name ASC", "", where);

            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)//check out as many as we saved from last session
                {
                    // A null result from the helper leaves the list empty, and names keep the Name
                    // order of the query.
                    rdmdlist.Add(rows[i][0]);
                }
            }

            return rdmdlist; 
           
        }
        //***********************************************************
        public static DataTable GetReadingMDTable(string owner)
        {
            DataTable dt = new DataTable();
            foreach (string col in cols)
            {
                dt.Columns.Add(col, typeof(string));
            }

            string where = ReadingMDquery(owner);
            // AccountAccess and AccountType are appended after cols, so they arrive at indexes
            // cols.Length and cols.Length + 1 and are read for the filter without being copied
            // into the table.
            List<string> selectCols = new List<string>(cols);
            selectCols.Add("AccountAccess");
            selectCols.Add("AccountType");
            List<List<string>> rows = SQL.Select_Stmt_Ext(tableName, dsn, selectCols.ToArray(), whereCols, whereVals, "ORDER BY Name ASC", "", where);
            if (rows == null)
            {
                return dt;
            }

            int access = 0;
            for (int i = 0; i < rows.Count; i++)//check out as many as we saved from last session
            {
                DataRow dataRow = dt.NewRow();

                for (int j = 0; j < cols.Length; j++)
                {
                    if (cols[j].Equals("Name"))
                    {
                        dataRow[j] = Functions.ConvertToUnicode(rows[i][j]);
                    }
                    else
                    {
                        dataRow[j] = rows[i][j];
                    }
                }

                bool bAdd = true;
                // If either value fails to convert, the empty catch leaves bAdd true and the row
                // is kept.
                try
                {
                    access = Convert.ToInt32(rows[i][cols.Length]);
                    // A type 6 row is dropped unless the 0x10000000 bit of AccountAccess is set:
                    // access 0 drops it, access 0x10000000 keeps it. Type 2 rows are kept whatever
                    // their access.
                    if (Convert.ToInt32(rows[i][cols.Length + 1]) == 6 && (access & 0x10000000L) == 0)
                    {
                        bAdd = false;
                    }
                }
                catch
                {
                }

                if (bAdd)
                {
                    dt.Rows.Add(dataRow);
                }
            }

            return dt;
        }

        //*******************************************************************************
        public static bool UpdateAcctMgr(ReferringRecord ReferRD)
        {
            string Error = "";
            // Values must line up with UpdateCols: RefCell fills Pager, and Distribution is
            // written unquoted through ToString. The row to change is chosen by the quoted
            // RefAccountID.
            string[] values = { Functions.AddQuote(Functions.ConvertUnicodeToANSI(ReferRD.RefName)), Functions.AddQuote(ReferRD.RefEmail), Functions.AddQuote(ReferRD.RefPhone), Functions.AddQuote(ReferRD.RefFax), Functions.AddQuote(ReferRD.RefCell), 
                                Functions.AddQuote(ReferRD.RefOwner), Functions.AddQuote(ReferRD.RefAddress1), Functions.AddQuote(ReferRD.RefAddress2), Functions.AddQuote(ReferRD.RefCity), Functions.AddQuote(ReferRD.RefPassword), Functions.AddQuote(ReferRD.RefState), 
                                Functions.AddQuote(ReferRD.RefZip), Functions.AddQuote(ReferRD.RefLang), ReferRD.RefDistribution.ToString(), Functions.AddQuote(ReferRD.RefSpecialty), Functions.AddQuote(ReferRD.RefNPI)};
            bool iDone = SQL.Update_Stmt(tableName[0], dsn, UpdateCols, values, new string[] { "AccountID"}, new string[] { Functions.AddQuote(ReferRD.RefAccountID) }, out Error);

            // The result of Update_Stmt is returned as is; a non-empty Error only adds the dialog.
            if (Error != "")
            {
                frmDialog dlg1 = new frmDialog(string.Format(SyroTec.Common.Functions.GetString("resUpdTblEr"), "Acct_Mgr") + Error, 
                                                "", false, false, false, "OK", "", "");
                dlg1.ShowDialog();
            }

            return iDone;
        }

        //**********************************************
        public static bool InsertAcctMgr(ReferringRecord ReferRD, int expirydate)
        {
            string Error = "";
            // Values follow InsertCols: AccountType is fixed at 3, the type QueryDB loads,
            // expirydate fills LicenseExpireDays, and AccountAccess gets the fixed 69215257.
            string[] values ={Functions.AddQuote(ReferRD.RefAccountID), Functions.AddQuote(Functions.ConvertUnicodeToANSI(ReferRD.RefName)), Functions.AddQuote(ReferRD.RefEmail), 
                               Functions.AddQuote(ReferRD.RefPhone), Functions.AddQuote(ReferRD.RefFax), Functions.AddQuote(ReferRD.RefCell), Functions.AddQuote(ReferRD.RefPassword), Functions.AddQuote(ReferRD.RefOwner), 
                               Functions.AddQuote(ReferRD.RefAddress1), Functions.AddQuote(ReferRD.RefAddress2), Functions.AddQuote(ReferRD.RefCity), Functions.AddQuote(ReferRD.RefState), Functions.AddQuote(ReferRD.RefZip), 
                               Functions.AddQuote(ReferRD.RefLang), ReferRD.RefDistribution.ToString(), Functions.AddQuote(ReferRD.RefSpecialty), "3", expirydate.ToString(), "69215257", Functions.AddQuote(ReferRD.RefNPI)};
            
            bool iDone = SQL.Insert_Stmt(tableName[0], dsn, InsertCols, values, out Error);
            if (Error != "")
            {
                frmDialog dlg1 = new frmDialog(Functions.GetString("resInsertAcctMgrFailed") + Error, "", false, false, false, "OK", "", "");
                dlg1.ShowDialog();
            }

            return iDone;
        }

        //******************************************************************
        public void Dispose()
        {
            // Each object is disposed only if it was created, and the view is released before the
            // table it reads.
            if(m_schema != null)
            {
                m_schema.Dispose();
            }

            if(m_dv != null)
            {
                m_dv.Dispose();
            }

            if(m_dt != null)
            {
                m_dt.Dispose();
            }
        }

    }
}
