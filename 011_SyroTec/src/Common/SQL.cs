/*
 * Builds SQL statements as text from table names, column and value arrays and extra clause
 * strings, and runs them through a JalmetixQRC.Handle, mostly the shared
 * Settings.settings.Hhandle. Each executing method first calls ValidatePqrHandle(null) and returns
 * its failure value when that fails, then calls ExecuteStatement, which reports an error code and
 * a result length, and frees the returned buffer with FreeExecuteStatement before returning.
 * Results come back as one ANSI string of NUL-separated fields laid row after row, which the
 * select methods cut into rows of a fixed width. Values from the arrays go into the text as
 * written, so callers pass ready literals such as SqlValue, SqlNumber and Clause produce.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using SyroTec.Utils;

namespace SyroTec.Common
{
    public class SQL
    {

        /// <summary>
        /// Lower-case with a trailing space because AttemptSafeGuardSQLInjection matches them
        /// against the lowered, trimmed text.
        /// </summary>
        private static string[] susKeywords = new string[] { "drop table ", "drop view ", "select * ", "truncate ", "exec xp_", "exec sp_", "delete from " };

        /// <summary>
        /// Runs Select_Stmt_Ext_Handle on the shared handle, discarding the error message.
        /// </summary>
        public static List<List<String>> Select_Stmt_Ext(string[] tableName, string dsn, string[] cols, string[] whereCols, string[] whereVals, string OrderBy, string TopRecords, string WhereClause)
        {
            return Select_Stmt_Ext_Handle(Settings.settings.Hhandle, tableName, dsn, cols, whereCols, whereVals, OrderBy, TopRecords, WhereClause);
        }

        /// <summary>
        /// Returns the COL_LENGTH value, which is NULL for an unknown column; 0 comes back when the
        /// handle is invalid, the statement fails or returns nothing, the value is the
        /// "&lt;null&gt;" marker or no integer, or anything throws.
        /// </summary>
        public static int ColumnExist(string dsn, string tableName, string columnName)
        {
            int result = 0;
            // The names sit inside the quoted COL_LENGTH arguments, so Quote doubles their single
            // quotes: O'Hara becomes 'O''Hara'.
            string query = string.Format("select COL_LENGTH('{0}', '{1}')", Quote(tableName), Quote(columnName));
            try
            {
                int error = -1;
                int cLen = 0;
                int length = 0;
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    // connection is not existed or whether expired
                    return result;
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                if (error < 0 || length <= 0)
                {
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return result;
                }
                string sData = Marshal.PtrToStringAnsi(pData, length);
                // Only the first field is read, since the query yields one value.
                string[] strArray = sData.Split(new char[1] { (char)0 });
                if (strArray[0] != "<null>")
                {
                    int iV = 0;
                    if (int.TryParse(strArray[0], out iV))
                    {
                        result = iV;
                    }
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// val is already a literal, quotes included; a leading '% or trailing %' switches to LIKE:
        /// ("Name", "'Sm%'") gives "Name LIKE 'Sm%'", ("Id", "5") gives "Id = 5". A null val
        /// throws.
        /// </summary>
        public static string EqualLikeFormat(string col, string val)
        {
            string format = "{0} = {1}";
            if (val.StartsWith("'%") || val.EndsWith("%'"))
            {
                format = "{0} LIKE {1}";
            }
            return string.Format(format, col, val);
        }

        /// <summary>
        /// Runs Select_Stmt_Ext_Handle on the shared handle, passing errMsg through.
        /// </summary>
        public static List<List<String>> Select_Stmt_Ext(string[] tableName, string dsn, string[] cols, string[] whereCols, string[] whereVals, string OrderBy, string TopRecords, string WhereClause, ref string errMsg)
        {
            return Select_Stmt_Ext_Handle(Settings.settings.Hhandle, tableName, dsn, cols, whereCols, whereVals, OrderBy, TopRecords, WhereClause, ref errMsg);
        }

        /// <summary>
        /// Returns the values in a List<List<string>> format,  enter the "*" value for the cols when returning all the fields of the table
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="cols"></param>
        /// <param name="whereCols"></param>
        /// <param name="whereVals"></param>
        /// <returns></returns>
        public static List<List<String>> Select_Stmt_Ext_Handle(JalmetixQRC.Handle handle, string[] tableName, string dsn, string[] cols, string[] whereCols, string[] whereVals, string OrderBy, string TopRecords, string WhereClause)
        {
            string errMsg = string.Empty;
            return Select_Stmt_Ext_Handle(handle, tableName, dsn, cols, whereCols, whereVals, OrderBy, TopRecords, WhereClause, ref errMsg);
        }

        /// <summary>
        /// Columns pass through Quote, whereCols pair with whereVals by index, and TopRecords and
        /// OrderBy go in verbatim. Tables {"Study"}, cols {"Id", "Name"}, whereCols {"Status"},
        /// whereVals {"'A'"} with empty TopRecords and OrderBy give "SELECT DISTINCT  Id, Name FROM
        /// Study WHERE Status = 'A' ". Null comes back on an invalid handle, a failed or empty
        /// result, or an exception.
        /// </summary>
        public static List<List<String>> Select_Stmt_Ext_Handle(JalmetixQRC.Handle handle, string[] tableName, string dsn, string[] cols, string[] whereCols, string[] whereVals, string OrderBy, string TopRecords, string WhereClause, ref string errMsg)
        {
            try
            {
                errMsg = string.Empty;
                List<string> scols = new List<string>();

                foreach (string col in cols)
                {
                    scols.Add(Quote(col));
                }

                List<string> whereSqls = new List<string>();
                for (int i = 0; i < whereCols.Length; i++)
                {
                    whereSqls.Add(EqualLikeFormat(whereCols[i], whereVals[i]));
                }

                string tables = string.Empty;
                // for multi tables
                for (int i = 0; i < tableName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tables))
                        tables += ",";
                    tables += tableName[i];
                }

                string wheres = string.Empty;
                // Array conditions come first, joined by AND, then WhereClause is ANDed after
                // them; WHERE is added only when something is left.
                if (whereSqls.Count > 0)
                {
                    wheres = string.Join(" AND ", whereSqls.ToArray());
                }
                if (!string.IsNullOrEmpty(WhereClause))
                {
                    if (!string.IsNullOrEmpty(wheres))
                        wheres += " AND ";
                    wheres += WhereClause;
                }
                if (!string.IsNullOrEmpty(wheres))
                    wheres = " WHERE " + wheres;

                string query = string.Format("SELECT DISTINCT {0} {1} FROM {2}{3} {4}", TopRecords, string.Join(", ", scols.ToArray()), tables, wheres, OrderBy);
                if (!handle.ValidatePqrHandle(null))
                    // connection is not existed or whether expired
                    return null;


                int error = -1;
                int cLen = 0;
                int length = 0;
                IntPtr pData = handle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                // errMsg is filled only for a negative code, so with null returned an empty errMsg
                // means no rows rather than a failure; both cases log the query.
                if (error < 0 || length <= 0)
                {
                    if (error < 0)
                        errMsg = string.Format("Query database '{0}' failed. ErrorCode = {1}", tableName[0], error.ToString());
                    handle.FreeExecuteStatement(pData);
                    Logger.Instance.WriteToLogInformation(string.Format("Query error code: {0} - {1}", error, query));
                    return null;
                }
                List<List<String>> datarows = new List<List<string>>();
                string[] strArray = Marshal.PtrToStringAnsi(pData, length).Split(new char[1] { (char)0 });
                // "<null>" marks a database NULL and becomes an empty string.
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (strArray[i] == "<null>")
                        strArray[i] = string.Empty;
                }
                // Rows are cols.Length fields wide, and one is kept only while an element follows
                // it, which the empty part after the final NUL supplies: "a\0b\0c\0d\0" splits
                // into five parts and gives [a, b] and [c, d] for two columns. With cols {"*"} the
                // width is one, so every field becomes its own row.
                for (int i = 0; i < strArray.Length; i += cols.Length)
                {
                    if (i + cols.Length >= strArray.Length)
                        break;
                    List<string> row = new List<string>();
                    for (int j = 0; j < cols.Length; j++)
                    {
                        row.Add(strArray[i + j]);
                    }
                    datarows.Add(row);
                }
                handle.FreeExecuteStatement(pData);
                return datarows;
            }
            catch (Exception ex)
            {
                // The exception message reaches the caller through errMsg.
                errMsg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns the int values 
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="whereCols"></param>
        /// <param name="whereVals"></param>
        /// <returns></returns>
        public static int Select_Stmt_Count(string[] tableName, string dsn, string[] whereCols, string[] whereVals, string WhereClause)
        {
            return Select_Stmt_Count_Handle(Settings.settings.Hhandle, tableName, dsn, whereCols, whereVals, WhereClause);
        }

        /// <summary>
        /// Returns COUNT(*) under the array conditions and WhereClause, or 0 when the handle is
        /// null or invalid, the statement fails or returns nothing, or anything throws, so 0 can't
        /// tell an empty match from a failure.
        /// </summary>
        public static int Select_Stmt_Count_Handle(JalmetixQRC.Handle handle, string[] tableName, string dsn, string[] whereCols, string[] whereVals, string WhereClause)
        {
            int result = 0;
            try
            {
                List<string> whereSqls = new List<string>();
                for (int i = 0; i < whereCols.Length; i++)
                {
                    whereSqls.Add(EqualLikeFormat(whereCols[i], whereVals[i]));
                }

                //SQL string combined from the parameters
                string tables = string.Empty;
                // for multi tables
                for (int i = 0; i < tableName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tables))
                        tables += ",";
                    tables += tableName[i];
                }
                string sqlTmp = "SELECT COUNT(*) FROM {0} WHERE {1} {2}";
                //Clear off WhereClause if there is no whereCol
                WhereClause = WhereClause == "" ? "" : whereCols.Length == 0 ? WhereClause : " AND " + WhereClause;
                string query = string.Format(sqlTmp, tables, string.Join(" AND ", whereSqls.ToArray()), WhereClause);

                int error = -1;
                int cLen = 0;
                int length = 0;
                if (handle == null || !handle.ValidatePqrHandle(null))
                {
                    // connection is not existed or whether expired
                    return result;
                }
                IntPtr pData = handle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                if (error < 0 || length <= 0)
                {
                    handle.FreeExecuteStatement(pData);
                    return result;
                }
                string[] strArray = Marshal.PtrToStringAnsi(pData, length).Split(new char[1] { (char)0 });
                string input = strArray[0];
                handle.FreeExecuteStatement(pData);
                // "<null>" isn't mapped here, so a non-numeric first field makes Convert.ToInt32
                // throw and the catch returns 0.
                return Convert.ToInt32(input);

            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Runs a SELECT whose field list and WHERE text the caller writes; FieldNumber sets the
        /// row width, so it must be positive and equal the number of fields the list yields. error
        /// receives the statement's code; null comes back on an invalid handle, an error, an empty
        /// result or an exception, and rows are cut as in Select_Stmt_Ext_Handle, without DISTINCT.
        /// </summary>
        public static List<List<String>> Select_Stmt_PassSelectString(string[] tableName, string dsn, string SelectFields, string WhereClause, int FieldNumber, ref int error)
        {
            try
            {
                string tables = string.Empty;
                // for multi tables
                for (int i = 0; i < tableName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tables))
                        tables += ",";
                    tables += tableName[i];
                }

                string query = "";
                // Only an exact empty string leaves out WHERE.
                if (WhereClause == "")
                {
                    query = string.Format("SELECT {0} FROM {1} ", SelectFields, tables);
                }
                else
                {
                    query = string.Format("SELECT {0} FROM {1} WHERE {2}", SelectFields, tables, WhereClause);
                }
                error = -1;
                int cLen = 0;
                int length = 0;
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    return null;
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                if (error < 0 || length <= 0)
                {
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return null;
                }
                List<List<String>> datarows = new List<List<string>>();
                string[] strArray = Marshal.PtrToStringAnsi(pData, length).Split(new char[1] { (char)0 });
                for (int i = 0; i < strArray.Length; i++)
                {
                    if (strArray[i] == "<null>")
                        strArray[i] = "";
                }
                for (int i = 0; i < strArray.Length; i += FieldNumber)
                {
                    if (i + FieldNumber >= strArray.Length)
                        break;
                    List<string> row = new List<string>();
                    for (int j = 0; j < FieldNumber; j++)
                    {
                        row.Add(strArray[i + j]);
                    }
                    datarows.Add(row);
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return datarows;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Deletes under the array conditions only and returns true unless the handle is invalid,
        /// the code is negative or something throws; errMsg changes only on an exception.
        /// </summary>
        public static bool Delete_Stmt(string tableName, string dsn, string[] whereCols, string[] whereVals, ref string errMsg)
        {
            try
            {
                List<string> whereSqls = new List<string>();
                for (int i = 0; i < whereCols.Length; i++)
                {
                    whereSqls.Add(EqualLikeFormat(whereCols[i], whereVals[i]));
                }

                string query = string.Format("DELETE FROM {0} WHERE {1}", tableName, string.Join(" AND ", whereSqls.ToArray()));
                int error = 0;
                int cLen = 0;
                int length = 0;
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                    // connection is not existed or whether expired
                    return false;
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                if (error < 0)
                {
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return false;
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the text should be rejected. A keyword counts when its first
        /// occurrence starts the lowered, trimmed text or lies after the first semicolon; "update "
        /// and "insert " are skipped when isUpdate or isInsert is set. Text with a semicolon is
        /// also rejected when it names " study " without setting notes1 or notes2, or " orders "
        /// without setting patientcomments or containing " orders set ": "update study set notes1 =
        /// 'a;b'" passes, "update study set status = 'a;b'" is rejected.
        /// </summary>
        public static bool AttemptSafeGuardSQLInjection(string potentialSQL, bool isUpdate = false, bool isInsert = false)
        {
            if (string.IsNullOrEmpty(potentialSQL))
                return false;
            potentialSQL = potentialSQL.ToLower().Trim();
            int i;
            int semiColon = potentialSQL.IndexOf(";");
            foreach (string keyword in susKeywords)
            {
                i = potentialSQL.IndexOf(keyword);
                // Only the first occurrence is tested: "update t set a = 1; drop table t" is
                // rejected because "drop table " follows the semicolon.
                if (i == 0 || i > 0 && semiColon > -1 && i > semiColon)
                {
                    //in middle of the SQL, after ";" it's a suspected SQL injection
                    return true;
                }
            }
            i = potentialSQL.IndexOf("update ");
            if (!isUpdate)
            {

                if (i == 0 || i > 0 && semiColon > -1 && i > semiColon)
                {
                    //in middle of the SQL, after ";" it's a suspected SQL injection
                    return true;
                }
            }
            i = potentialSQL.IndexOf("insert ");
            if (!isInsert)
            {
                if (i == 0 || i > 0 && semiColon > -1 && i > semiColon)
                {
                    //in middle of the SQL, after ";" it's a suspected SQL injection
                    return true;
                }
            }
            if (semiColon > -1)
            {
                if (potentialSQL.IndexOf(" study ") > 0 && (potentialSQL.IndexOf("notes1 = '") < 0 && potentialSQL.IndexOf("notes2 = '") < 0))
                    return true;
                if (potentialSQL.IndexOf(" orders ") > 0 && (potentialSQL.IndexOf("patientcomments = '") < 0 && potentialSQL.IndexOf(" orders set ") < 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// cols and colVals pair by index and values go in as written, so each must be a ready
        /// literal; the text is screened with isUpdate set, so its leading "update " isn't flagged,
        /// and this happens before the handle is checked. errorMsg stays empty on success.
        /// </summary>
        public static bool Update_Stmt(string tableName, string dsn, string[] cols, string[] colVals, string[] whereCols, string[] whereVals, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                List<string> upds = new List<string>();
                List<string> wheres = new List<string>();
                for (int i = 0; i < cols.Length; i++)
                {
                    upds.Add(string.Format("{0} = {1}", cols[i], colVals[i]));
                }
                for (int i = 0; i < whereCols.Length; i++)
                {
                    wheres.Add(EqualLikeFormat(whereCols[i], whereVals[i]));
                }

                string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, string.Join(", ", upds.ToArray()), string.Join(" AND ", wheres.ToArray()));

                int error = -1;
                int cLen = 0;
                int length = 0;
                if (AttemptSafeGuardSQLInjection(sql, true))
                {
                    errorMsg = "Invalid SQL";
                    return false;
                }
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    errorMsg = Functions.GetString("resInvalidHandle");
                    return false;
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(sql, ref error, ref cLen, ref length, dsn);
                if (error < 0)
                {
                    errorMsg = "Update failed: " + error.ToString();
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return false;
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same as the array overload, with the SET list and WHERE text written by the caller.
        /// </summary>
        public static bool Update_Stmt(string tableName, string dsn, string sqlCols, string sqlWhere, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, sqlCols, sqlWhere);
                int error = -1;
                int cLen = 0;
                int length = 0;
                if (AttemptSafeGuardSQLInjection(sql, true))
                {
                    errorMsg = "Invalid Update SQL";
                    return false;
                }
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    errorMsg = Functions.GetString("resInvalidHandle");
                    return false;
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(sql, ref error, ref cLen, ref length, dsn);
                if (error < 0)
                {
                    errorMsg = "Update failed: " + error.ToString();
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return false;
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// cols and colVals are joined in order, so both need the same count and colVals must hold
        /// ready literals; isInsert keeps the leading "insert " from being flagged.
        /// </summary>
        public static bool Insert_Stmt(string tableName, string dsn, string[] cols, string[] colVals, out string errorMsg)
        {
            errorMsg = string.Empty;
            int error = -1;
            int cLen = 0;
            int length = 0;
            try
            {
                string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, string.Join(", ", cols), string.Join(", ", colVals));
                if (AttemptSafeGuardSQLInjection(sql, isInsert: true))
                {
                    errorMsg = "Invalid Insert SQL";
                    return false;
                }
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    errorMsg = Functions.GetString("resInvalidHandle");
                    return false;
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(sql, ref error, ref cLen, ref length, dsn);
                if (error < 0)
                {
                    errorMsg = "Insert Failed: " + error.ToString();
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return false;
                }
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }


        #region "CommonFunctions"

        /// <summary>
        /// Doubles single quotes without adding outer ones, for text placed inside a literal opened
        /// elsewhere; null becomes empty.
        /// </summary>
        private static string Quote(string value)
        {
            if (value == null)
            {
                value = String.Empty;
            }
            else
            {
                value = value.Replace("'", "''");
            }
            return value;
        }

        /// <summary>
        /// A value as an SQL string literal, quotes doubled: O'Neil goes in as 'O''Neil'.
        /// </summary>
        public static string SqlValue(string value)
        {
            // null gives the empty literal ''.
            return "'" + Quote(value) + "'";
        }

        /// <summary>
        /// A number for an unquoted column, written invariant ("72,5" typed in a German culture
        /// goes in as 72.5); NULL when the text is no number.
        /// </summary>
        public static string SqlNumber(string value)
        {
            double number;
            // Parsing allows exponents, so "1e3" becomes "1000"; null or empty text gives NULL.
            return double.TryParse(value, out number) ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";
        }

        /// <summary>
        /// A clause the value arrays can't express (ranges, IN, LIKE, OR) with its values kept
        /// apart from its text: each {0}, {1}, ... takes its value through SqlValue (text) or
        /// SqlNumber (numbers); a list of values goes in comma separated, for IN (an array that is
        /// the only value is passed as (object)array).
        /// </summary>
        public static string Clause(string clause, params object[] values)
        {
            // Each value becomes a literal first: Clause("Age BETWEEN {0} AND {1} AND Name = {2}",
            // 18, 65, "O'Neil") gives "Age BETWEEN 18 AND 65 AND Name = 'O''Neil'", and Clause("Id
            // IN ({0})", (object)new[] { 1, 2 }) gives "Id IN (1, 2)".
            return string.Format(clause, values.Select(v => (object)SqlLiteral(v)).ToArray());
        }

        private static string SqlLiteral(object value)
        {
            // Strings are tested before IEnumerable, since a string enumerates its chars and would
            // be taken apart character by character.
            if (value == null || value is string)
                return SqlValue((string)value);
            // Nested lists are flattened by recursion, each element its own literal.
            if (value is System.Collections.IEnumerable)
                return string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>().Select(SqlLiteral));
            // Other values, such as int or decimal, go through SqlNumber as text, so one that
            // doesn't parse as a number becomes NULL.
            return SqlNumber(Convert.ToString(value));
        }

        #endregion "CommonFunctions"

        /// <summary>
        /// Returns a condition such as "T.Owner in (...)" for the names in passedowner, or an empty
        /// string when it is blank; passedowner must not be null. Names split on | each pass
        /// through Functions.AddQuote and, when ownersList has entries, are kept only if it holds
        /// them ignoring case; a single name without | is used unfiltered.
        /// </summary>
        public static string OwnerString(string TableName, string passedowner, string field, List<string> ownersList = null)
        {
            StringBuilder strbWhere = new StringBuilder();
            StringBuilder strbIn = new StringBuilder();
            if (passedowner.Trim() != String.Empty)
            {
                if (!String.IsNullOrEmpty(TableName))
                {
                    strbWhere.Append(TableName + ".");
                }
                strbWhere.Append(field + " in (");
                if (passedowner.Contains("|"))
                {
                    string[] names = passedowner.Split(new char[] { '|' });
                    for (int iS = 0; iS < names.Length; iS++)
                    {
                        string sown = names[iS];
                        if (!String.IsNullOrEmpty(sown))
                        {
                            if (ownersList == null || ownersList.Count == 0 || ownersList.Any(s => s.Equals(sown, StringComparison.OrdinalIgnoreCase)))
                            {
                                strbIn.Append(Functions.AddQuote(sown) + ",");
                            }
                        }
                    }
                    // The trailing comma is cut off; when every name was empty or filtered out,
                    // the list becomes in ('').
                    strbWhere.Append((strbIn.Length > 0 ? strbIn.ToString(0, strbIn.Length - 1) : "''") + ")");
                }
                else
                {
                    strbWhere.Append(Functions.AddQuote(passedowner) + ")");
                }
            }
            return strbWhere.ToString();
        }

        /// <summary>
        /// Returns the first DbName field, or "-1" when AttemptSafeGuardSQLInjection rejects the
        /// text, the handle is invalid, the statement fails or returns nothing, or anything throws.
        /// "&lt;null&gt;" isn't mapped here and comes back unchanged.
        /// </summary>
        public static string Sel_ColumnName(string[] tableName, string dsn, string[] whereCols, string[] whereVals, string WhereClause)
        {
            try
            {
                List<string> whereSqls = new List<string>();
                for (int i = 0; i < whereCols.Length; i++)
                {
                    whereSqls.Add(EqualLikeFormat(whereCols[i], whereVals[i]));
                }
                string tables = string.Empty;
                // for multi tables
                for (int i = 0; i < tableName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(tables))
                        tables += ",";
                    tables += tableName[i];
                }
                string sqlTmp = "SELECT DbName FROM {0} WHERE {1} {2}";
                string extWhereClause = WhereClause == "" ? "" : whereCols.Count() == 0 ? WhereClause : " AND " + WhereClause;
                string query = string.Format(sqlTmp, tables, string.Join(" AND ", whereSqls.ToArray()), extWhereClause);
                if (AttemptSafeGuardSQLInjection(query))
                    return "-1";
                int error = -1;
                int cLen = 0;
                int length = 0;
                if (!Settings.settings.Hhandle.ValidatePqrHandle(null))
                {
                    return "-1";
                }
                IntPtr pData = Settings.settings.Hhandle.ExecuteStatement(query, ref error, ref cLen, ref length, dsn);
                if (error < 0 || length <= 0)
                {
                    Settings.settings.Hhandle.FreeExecuteStatement(pData);
                    return "-1";
                }
                string[] strArray = Marshal.PtrToStringAnsi(pData, length).Split(new char[1] { (char)0 });
                Settings.settings.Hhandle.FreeExecuteStatement(pData);
                return strArray[0];
            }
            catch (Exception ex)
            {
                return "-1";
            }
        }
    }
}
