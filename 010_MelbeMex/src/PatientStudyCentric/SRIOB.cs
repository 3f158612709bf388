/*
 * Reads and writes obstetric exam rows in the OB or OBX table through the SyroTec SQL helpers.
 * Column lists for the OB and OB2 models come from reflection and are cached in static fields,
 * along with whether a PregnancyId column exists; ResetData clears these caches and the loaded
 * prior exams. getCurrentOB loads the current study into an OB with its OB2 part and a data-driven
 * measure set, and getPriorExamsOB loads earlier exams of the same patient once per reset. SaveOB
 * turns the exchange data and each fetus's report entries into parallel lists of column names and
 * SQL literal text, then inserts or updates one row. Each entry point overwrites the shared
 * tableName, and HasPregnancyId checks whichever table is current on its first call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SyroTec;
using SyroTec.Common;
using SRExchange;
using ZTable;
using OB = ZTable.OB;
using OB2 = ZTable.OB2;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    public class SRIOB
    {
        /// <summary>
        /// Cached OB column names; null means not yet built. GetOBColumns fills it and ResetData
        /// clears it.
        /// </summary>
        private static string[] Def_cols = null;
        private static string[] Def_cols2 = null;
        const string PREGNANCYID = "PregnancyId";
        /// <summary>
        /// Three-state cache: null means the column has not been checked yet.
        /// </summary>
        private static bool? hasPregnancyId = null;
        /// <summary>
        /// Written to the PregnancyId column by SaveOB when that column exists; null or empty is
        /// saved as SQL null.
        /// </summary>
        public static string pregnancyId = null;
        /// <summary>
        /// Null means not yet loaded. getPriorExamsOB returns at once when this is set, so
        /// ResetData must run before loading another study's history.
        /// </summary>
        public static List<OB> priorOBExam = null;
        /// <summary>
        /// Set by getCurrentOB, getPriorExamsOB and SaveOB to OB or OBX, and read by
        /// HasPregnancyId.
        /// </summary>
        private static string tableName = "OB";
        /// <summary>
        /// Upper-case column names that, for MOB entries with a data-driven definition, also get
        /// _GA_ and _Percent_ columns in setFieldValue.
        /// </summary>
        private static List<string> mobFlds = new List<string>() { "CRL", "BPD", "HC", "AC", "FL", "HL", "TL", "RAD", "ULN", "TIB", "FIB", "NB" };
        /// <summary>
        /// Upper-case column names that, in the same case, get only a _GA_ column.
        /// </summary>
        private static List<string> gaOnlyFlds = new List<string>() { "GS", "NT", "CERE" };

        /// <summary>
        /// ColumnExist returning more than zero counts as present. The answer is cached for the
        /// table current at the first call and is not rechecked when tableName later changes, until
        /// ResetData.
        /// </summary>
        public static bool HasPregnancyId()
        {
            if (!hasPregnancyId.HasValue)
            {
                hasPregnancyId = (SyroTec.Common.SQL.ColumnExist("Outcomes", tableName, PREGNANCYID) > 0);
            }

            return hasPregnancyId.Value;
        }

        public static void ResetData()
        {
            hasPregnancyId = null;
            pregnancyId = null;
            priorOBExam = null;
            Def_cols = null;
            Def_cols2 = null;
        }

        /// <summary>
        /// Type.GetFields returns public fields, and the filter keeps only those whose type lives
        /// in System, such as string, int, DateTime and their nullable forms. Fields of model types
        /// such as ob2 or obd are left out. Column lists and PopulateOB/PopulateOB2 both walk this
        /// sequence and match values by position, so they depend on it coming back in the same
        /// order each time.
        /// </summary>
        public static IEnumerable<FieldInfo> GetFields<T>()
        {
            return typeof(T).GetFields().Where(f => f.MemberType == MemberTypes.Field && f.FieldType.Namespace == "System");
        }

        /// <summary>
        /// Same filter as the generic overload, for a type known only at run time.
        /// </summary>
        public static IEnumerable<FieldInfo> GetFields(Type type)
        {
            return type.GetFields().Where(f => f.MemberType == MemberTypes.Field && f.FieldType.Namespace == "System");
        }

        /// <summary>
        /// PregnancyId is dropped when the table lacks it; PopulateOB applies the same test so row
        /// indexes stay aligned with this list.
        /// </summary>
        public static string[] GetOBColumns()
        {
            if (Def_cols != null)
                return Def_cols;

            List<string> cols = new List<string>();
            foreach (var f in GetFields<OB>())
            {
                if (HasPregnancyId() || f.Name != PREGNANCYID)
                    cols.Add(f.Name);
            }

            Def_cols = cols.ToArray();
            return Def_cols;
        }

        /// <summary>
        /// Unlike the OB list, there is no PregnancyId filter here.
        /// </summary>
        public static string[] GetOB2Columns()
        {
            if (Def_cols2 != null)
                return Def_cols2;

            List<string> cols = new List<string>();
            foreach (var f in GetFields<OB2>())
            {
                cols.Add(f.Name);
            }

            Def_cols2 = cols.ToArray();
            return Def_cols2;
        }

        /// <summary>
        /// Returns null when the study has no row, but obdd is still built and returned. Plurality
        /// becomes the larger of the OB value and the count implied by OB2's suffixed fields. For
        /// example, if OB holds 1 and OB2 has a non-empty _B field, the result is 2.
        /// </summary>
        public static OB getCurrentOB(StudyClass hc, out int plurality, out OBDataDriven obdd, bool OBX)
        {
            plurality = 1;
            obdd = null;
            tableName = OBX ? "OBX" : "OB";
            string whereClause = "StudyInstanceUID=" + Functions.AddQuote(hc.UID) + " AND OWNER=" + Functions.AddQuote(hc.Owner);
            var cols = GetOBColumns();
            // Only the first returned row is used; a row's values are read in the same order as
            // cols.
            var results = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { tableName }, "Outcomes", cols, new string[] { }, new string[] { }, string.Empty, string.Empty, whereClause);
            OB ob = null;
            if (results != null && results.Count > 0)
            {
                ob = PopulateOB(null, results[0]);
                plurality = ob.Plurality;

                // The OB2 columns come from the same row, read with a second query that uses the
                // same where clause; this only happens when the OB query found a row.
                cols = GetOB2Columns();
                results = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { tableName }, "Outcomes", cols, new string[] { }, new string[] { }, string.Empty, string.Empty, whereClause);
                if (results != null && results.Count > 0)
                {
                    ob.ob2 = new OB2();
                    int plr = PopulateOB2(ob.ob2, results[0]);
                    if (plr > plurality)
                        plurality = plr;
                }
            }

            obdd = CreateOBDataDriven(whereClause, OBX);
            if (ob != null)
            {
                ob.Plurality = plurality;
                ob.obd = obdd;
            }

            return ob;
        }

        /// <summary>
        /// Reads measure definitions (DbName, Description) from the OBX or OB definition table,
        /// with a different filter for each. Returns null when there are none and throws "OBDD
        /// Error" when PopulateOBDD finds a repeated description.
        /// </summary>
        public static OBDataDriven CreateOBDataDriven(string WhereClause, bool isOBX)
        {
            string tbl = isOBX ? "OBXMeasureDefs" : "OBMeasureDefs";
            var results = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { tbl }, "Outcomes",
                new string[] { "DbName", "Description" }, new string[] { }, new string[] { }, "", "", isOBX ? " fetaltype = 'F' " : " ExamSite='MultiFetus' ");

            OBDataDriven obd = null;
            if (results != null && results.Count > 0)
            {
                obd = new OBDataDriven();
                if (!PopulateOBDD(obd, results, WhereClause, isOBX))
                {
                    throw new Exception("OBDD Error");
                }
            }

            return obd;
        }

        /// <summary>
        /// First registers every definition in obd, then, if a where clause is given, loads each
        /// definition's stored value for suffixes _A, _B and _C. Returns false only for a duplicate
        /// description.
        /// </summary>
        private static bool PopulateOBDD(OBDataDriven obd, List<List<string>> results, string WhereClause, bool isOBX)
        {
            List<Tuple<string, string>> cols = new List<Tuple<string, string>>();

            foreach (List<string> record in results)
            {
                // each record has DBName, Description
                if (obd.ContainsDescription(record[1]))
                {
                    // Columns added before the duplicate stay in obd; the caller throws instead of
                    // using it.
                    return false;
                }
                obd.AddFetusAColumn(record[0], record[1]);
                cols.Add(new Tuple<string, string>(record[0], record[1]));
            }

            // query data
            var measreDefTbl = isOBX ? "OBX" : "OB";

            // With no where clause, only the definitions are loaded and no values are set.
            if (string.IsNullOrEmpty(WhereClause))
                return true;

            // For a definition with DbName X, the three queries request X_A, X_B and X_C. SetValue
            // is called on the same column object for each suffix, in A, B, C order.
            foreach (var fetus in new string[] { "_A", "_B", "_C" })
            {
                results = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { measreDefTbl }, "Outcomes",
                cols.Select(i => i.Item1 + fetus).ToArray(), new string[] { }, new string[] { }, "", "", WhereClause);

                if (results != null && results.Count > 0)
                {
                    // will return only 1 row
                    // set value if not ""
                    for (int i = 0; i < results[0].Count; i++)
                    {
                        string val = results[0][i];
                        // An empty database value leaves the current value as it is. A non-empty
                        // value is parsed with the current culture.
                        float v = 0;
                        if (!string.IsNullOrEmpty(val))
                            v = (float)Convert.ToDouble(val);

                        // Result index i matches cols[i] because the requested column array was
                        // built from cols in order. The name check throws "coding error" if the
                        // description lookup returns a column with a different DbName.
                        var t = cols[i];
                        var obcol = obd.FetchByDescription(t.Item2);
                        if (!string.Equals(obcol.Column, t.Item1))
                        {
                            throw new Exception("coding error");
                        }
                        if (!string.IsNullOrEmpty(val))
                            obcol.SetValue(v);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles string, int, DateTime, float and double, plus their nullable forms, using
        /// Convert with the current culture. Unparseable text throws. Any other field type leaves
        /// the field unchanged and returns false.
        /// </summary>
        private static bool SetObjectValue(object obj, FieldInfo field, string val)
        {
            if (field.FieldType == typeof(string))
                field.SetValue(obj, val);
            else if (field.FieldType == typeof(int) || field.FieldType == typeof(int?))
                field.SetValue(obj, Convert.ToInt32(val));
            else if (field.FieldType == typeof(DateTime) || field.FieldType == typeof(DateTime?))
                field.SetValue(obj, Convert.ToDateTime(val));
            else if (field.FieldType == typeof(float) || field.FieldType == typeof(float?))
                field.SetValue(obj, (float)Convert.ToDouble(val));
            else if (field.FieldType == typeof(double) || field.FieldType == typeof(double?))
                field.SetValue(obj, Convert.ToDouble(val));
            else
                return false;

            return true;
        }

        /// <summary>
        /// The row index advances only for fields that GetOBColumns also included, so PregnancyId
        /// is skipped in both places or in neither. Plurality is derived from the highest fetus
        /// suffix with a non-empty value. For example, values only in _A and _C fields give 3, and
        /// a later _B value does not lower it.
        /// </summary>
        private static OB PopulateOB(OB ob, List<string> results)
        {
            if (ob == null)
                ob = new OB();

            int plurality = 1;
            int i = 0;
            foreach (var f in GetFields<OB>())
            {
                if (HasPregnancyId() || f.Name != PREGNANCYID)
                {
                    string val = results[i];
                    ++i;
                    if (string.IsNullOrEmpty(val))
                        continue;

                    if (plurality < 2 && f.Name.EndsWith("_B"))
                        plurality = 2;
                    else if (plurality < 3 && f.Name.EndsWith("_C"))
                        plurality = 3;
                    SetObjectValue(ob, f, val);
                }
            }

            // A stored Plurality of 0 is replaced by the derived count; any other stored value is
            // kept as loaded.
            if (ob.Plurality > plurality)
                plurality = ob.Plurality;
            else if (ob.Plurality == 0)
                ob.Plurality = plurality;

            return ob;
        }

        /// <summary>
        /// Same positional scan as PopulateOB, but the derived plurality is returned rather than
        /// stored, and no PregnancyId skip is needed.
        /// </summary>
        private static int PopulateOB2(OB2 ob2, List<string> results)
        {
            int plurality = 1;
            int i = 0;
            foreach (var f in GetFields<OB2>())
            {
                string val = results[i];
                ++i;
                if (string.IsNullOrEmpty(val))
                    continue;

                if (plurality < 2 && f.Name.EndsWith("_B"))
                    plurality = 2;
                else if (plurality < 3 && f.Name.EndsWith("_C"))
                    plurality = 3;
                SetObjectValue(ob2, f, val);
            }

            return plurality;
        }

        /// <summary>
        /// Loads exams with the same owner and MRN but a different study UID, dated from 280 days
        /// before this study up to, but not including, its date, newest first.
        /// </summary>
        public static void getPriorExamsOB(StudyClass hc, bool isOBX, DateTime? assignedEDD)
        {
            if (priorOBExam != null)
                return;

            tableName = isOBX ? "OBX" : "OB";
            // The list is created before querying, so an empty or failed query still leaves a
            // non-null list and later calls return early.
            priorOBExam = new List<OB>();
            string whereClause = "StudyInstanceUID <>" + Functions.AddQuote(hc.UID) + " AND OWNER=" + Functions.AddQuote(hc.Owner) + " AND MRN=" + Functions.AddQuote(hc.MRN) +
                            " AND StudyDate >= " + Functions.AddQuote(hc.StudyDateTime.AddDays(-280).ToString("yyyy-MM-dd HH:mm:ss")) +
                            " AND StudyDate < " + Functions.AddQuote(hc.StudyDateTime.ToString("yyyy-MM-dd HH:mm:ss"));

            // DateDIFF(day, stored, given) is the given EDD minus the stored AssignedEDD, in days,
            // so rows are kept unless the stored EDD is 56 or more days earlier. For example, a
            // stored EDD 60 days earlier is dropped and one 10 days later (-10) is kept. Rows with
            // a null AssignedEDD give a null difference and are dropped.
            if (assignedEDD != null && assignedEDD.HasValue)
            {
                whereClause = whereClause + " AND DateDIFF(day, AssignedEDD, " + Functions.AddQuote(assignedEDD.Value.ToString("yyyy-MM-dd HH:mm:ss")) + ") < 56 ";
            }

            string orderBy = "Order By StudyDate DESC";
            var cols = GetOBColumns();
            var results = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { tableName }, "Outcomes", cols, new string[] { }, new string[] { }, orderBy, string.Empty, whereClause);

            var cols2 = GetOB2Columns();
            var results2 = SyroTec.Common.SQL.Select_Stmt_Ext(new string[] { tableName }, "Outcomes", cols2, new string[] { }, new string[] { }, orderBy, string.Empty, whereClause);

            if (results != null && results.Count > 0)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var ob = PopulateOB(null, results[i]);
                    // OB2 rows are paired with OB rows by position only when both queries return
                    // the same count; both use the same where clause and order.
                    if (results2 != null && results2.Count == results.Count)
                    {
                        ob.ob2 = new OB2();
                        PopulateOB2(ob.ob2, results2[i]);
                    }
                    priorOBExam.Add(ob);
                }
            }
        }

        /// <summary>
        /// Returns false at once when collections is null, and otherwise returns the result of the
        /// insert or update. Every value is SQL literal text: a quoted string, bare numeric text or
        /// null. Insert when _isNew; otherwise the row keyed by Owner and StudyInstanceUID is
        /// updated. Errors reported by the SQL call are logged.
        /// </summary>
        public static bool SaveOB(bool _isNew, SrExchange srExch, StudyClass hc, BindingList<RptGroup> collections)
        {
            if (collections == null)
                return false;

            bool ret = false;
            tableName = srExch.IsOBX() ? "OBX" : "OB";

            List<string> fields = new List<string>();
            List<string> values = new List<string>();
            DateTime dt = Functions.GetServerTime(null);

            // Identity and demographic columns are only written on insert; an update leaves them
            // as stored.
            if (_isNew)
            {
                fields.Add("Owner");
                values.Add(Functions.AddQuote(hc.Owner));
                fields.Add("studyinstanceUID");
                values.Add(Functions.AddQuote(hc.UID));
                fields.Add("MRN");
                values.Add(Functions.AddQuote(hc.MRN));
                fields.Add("StudyDate");
                values.Add(Functions.AddQuote(hc.StudyDateTime.ToString("yyyy-MM-dd HH:mm:ss")));
                fields.Add("SEX");
                values.Add("1");

                if (hc.Accession != "")
                {
                    fields.Add("AccessionNumber");
                    values.Add(Functions.AddQuote(hc.Accession));
                }

                if (hc.ReferMD != "")
                {
                    fields.Add("ReferringPhys");
                    values.Add(Functions.AddQuote(hc.ReferMD));
                }

                if (hc.ReadingMD != "")
                {
                    fields.Add("ReadingPhys");
                    values.Add(Functions.AddQuote(hc.ReadingMD));
                }

                if (hc.DESC != "")
                {
                    fields.Add("ProcedureDesc");
                    values.Add(Functions.AddQuote(hc.DESC));
                }

                if (hc.studyID != "")
                {
                    fields.Add("ProcedureCode");
                    // ProcedureCode is capped at 16 characters, so a 20-character study ID saves
                    // only its first 16.
                    if (hc.studyID.Length > 16)
                        values.Add(Functions.AddQuote(hc.studyID.Substring(0, 16)));
                    else
                        values.Add(Functions.AddQuote(hc.studyID));
                }

                // The DOB text decides whether the column is written, but the value saved is
                // BirthDate formatted as a date.
                if (hc.DOB != "")
                {
                    fields.Add("Birthdate");
                    values.Add(Functions.AddQuote(hc.BirthDate.ToString("yyyy-MM-dd")));
                }

                fields.Add("CreatedDate");
                values.Add(Functions.AddQuote(Convert.ToDateTime(dt).ToString("yyyy-MM-dd HH:mm:ss")));
            }

            string val = "";
            fields.Add("StudyQuality");
            if (srExch.SQUL != null)
            {
                SRIquality sq = new SRIquality(srExch.SQUL);
                values.Add(string.IsNullOrEmpty(sq.selectedQual) ? "null" : Functions.AddQuote(sq.selectedQual));
            }
            else
                values.Add("null");


            fields.Add("Tech");
            values.Add(!string.IsNullOrEmpty(srExch.technician) ? Functions.AddQuote(srExch.technician) : "null");

            fields.Add("OrderingPhys");
            values.Add(!string.IsNullOrEmpty(srExch.orderPhys) ? Functions.AddQuote(srExch.orderPhys) : "null");

            fields.Add("HeightCm");
            // Zero height or weight is saved as null. Numbers are formatted with the current
            // culture's ToString.
            values.Add(srExch.patientHeight != 0 ? srExch.patientHeight.ToString() : "null");

            fields.Add("WeightKg");
            values.Add(srExch.patientWeight != 0 ? srExch.patientWeight.ToString() : "null");

            fields.Add("ModifiedDate");
            values.Add(Functions.AddQuote(Convert.ToDateTime(dt).ToString("yyyy-MM-dd HH:mm:ss")));

            fields.Add("Plurality");
            values.Add(srExch.plurality.ToString());

            // LMP
            fields.Add("LMP");
            if (srExch.LMP.HasValue)
                values.Add(Functions.AddQuote(srExch.LMP.Value.ToString("yyyy-MM-dd")));
            else
                values.Add("null");

            // With an LMP and calculation enabled or unset, GAbyLMP is recomputed as fractional
            // days from LMP to study time; 14 days and 12 hours gives 14.5. Otherwise the supplied
            // GAbyLMP is saved as is.
            if (srExch.GAbyLMP.HasValue)
            {
                fields.Add("GAbyLMP");

                if (srExch.LMP.HasValue)
                {
                    TimeSpan gaByLMP = hc.StudyDateTime.Subtract(srExch.LMP.Value);
                    if (!srExch.enableOBCalculation.HasValue || srExch.enableOBCalculation.Value)
                        values.Add(gaByLMP.TotalDays.ToString());
                    else
                        values.Add(srExch.GAbyLMP.ToString());
                }
                else
                    values.Add(srExch.GAbyLMP.ToString());
            }
            else
            {
                fields.Add("GAbyLMP");
                values.Add("null");
            }

            // CD
            if (srExch.CD.HasValue)
            {
                fields.Add("CD");
                values.Add(Functions.AddQuote(srExch.CD.Value.ToString("yyyy-MM-dd")));

                TimeSpan gaByCD = hc.StudyDateTime.Subtract(srExch.CD.Value);
                fields.Add("GAbyCD");
                values.Add(gaByCD.TotalDays.ToString());
            }
            else if (srExch.ETD.HasValue)
            {
                fields.Add("CD");
                values.Add(Functions.AddQuote(srExch.ETD.Value.ToString("yyyy-MM-dd")));

                fields.Add("GAbyCD");
                values.Add("null");
            }
            else
            {
                fields.Add("CD");
                values.Add("null");
                fields.Add("GAbyCD");
                values.Add("null");
            }

            fields.Add("EDDbyLMP");
            if (srExch.EDDbyLMP.HasValue)
                values.Add(Functions.AddQuote(srExch.EDDbyLMP.Value.ToString("yyyy-MM-dd HH:mm:ss")));
            else
                values.Add("null");

            fields.Add("EDDbyModality");
            if (srExch.EDDbyModality.HasValue)
                values.Add(Functions.AddQuote(srExch.EDDbyModality.Value.ToString("yyyy-MM-dd HH:mm:ss")));
            else
                values.Add("null");

            fields.Add("GAbyModality");
            if (srExch.GAbyModality.HasValue)
                values.Add(srExch.GAbyModality.ToString());
            else
                values.Add("null");

            // When a value is present but the type test fails, AssignedGA is left out, so an
            // update keeps the stored value.
            if (srExch.assignedGA.HasValue)
            {

                if (srExch.assignedGA is float?)
                {
                    fields.Add("AssignedGA");
                    values.Add(srExch.assignedGA.Value.ToString());
                }

            }
            else
            {
                fields.Add("AssignedGA");
                values.Add("null");
            }

            fields.Add("AssignedMethod");
            val = !string.IsNullOrEmpty(srExch.GAMethod) ? Functions.AddQuote(srExch.GAMethod) : "null";
            values.Add(val);

            fields.Add("AssignedEDD");
            val = srExch.AssignedEDD.HasValue ? Functions.AddQuote(srExch.AssignedEDD.Value.ToString("yyyy-MM-dd")) : "null";
            values.Add(val);

            // PregnancyId is only written when the column exists, matching the read side.
            if (HasPregnancyId())
            {
                fields.Add(PREGNANCYID);
                val = !string.IsNullOrEmpty(pregnancyId) ? Functions.AddQuote(pregnancyId) : "null";
                values.Add(val);
            }

            // One group of fetus columns per fetus up to three; a plurality of 0 adds none and
            // values above 3 stop at C.
            if (srExch.plurality >= 1)
                setGroupFieldValue(collections, fields, values, "A", srExch.currentOBDD);

            if (srExch.plurality >= 2)
                setGroupFieldValue(collections, fields, values, "B", srExch.currentOBDD);

            if (srExch.plurality >= 3)
                setGroupFieldValue(collections, fields, values, "C", srExch.currentOBDD);

            string[] flds = fields.ToArray();
            string[] vals = values.ToArray();

            string err = string.Empty;
            if (_isNew)
            {
                ret = SyroTec.Common.SQL.Insert_Stmt(tableName, "Outcomes", flds, vals, out err);
            }
            else
            {
                ret = SyroTec.Common.SQL.Update_Stmt(tableName, "Outcomes", flds, vals,
                    new string[] { "Owner", "StudyInstanceUID" }, new string[] { Functions.AddQuote(hc.Owner), Functions.AddQuote(hc.UID) }, out err);
            }

            if (!string.IsNullOrEmpty(err))
            {
                Logger.Instance.WriteToLogInformation("error saving OB : " + err);
            }

            return ret;
        }

        /// <summary>
        /// Finds the report group whose menu text is "FETUS A", "FETUS B" or "FETUS C", ignoring
        /// case. Fetus A falls back to a plain "FETUS" group, as used for a single fetus.
        /// SingleOrDefault throws if more than one group matches.
        /// </summary>
        private static void setGroupFieldValue(BindingList<RptGroup> collections, List<string> fields, List<string> values, string fetus, OBDataDriven obdd)
        {
            var group = collections.SingleOrDefault(x => x.menuString.ToUpper().Equals("FETUS " + fetus));
            if (group == null && fetus == "A")
                group = collections.SingleOrDefault(x => x.menuString.ToUpper().Equals("FETUS"));

            if (group != null && group.rptEntries != null)
            {
                setFieldValue(group.GetMyRptEntries(), fields, values, fetus, obdd);
            }
        }

        /// <summary>
        /// Returns the original text unchanged when it parses with the invariant culture, and
        /// "null" otherwise. For example, "12.5" stays "12.5", while "12,5" and "abc" become null,
        /// since NumberStyles.Float does not allow thousands separators.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            double number;
            if (string.IsNullOrEmpty(value) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return "null";
            return value;
        }

        /// <summary>
        /// For each entry, a data-driven definition matching its menu text takes precedence over
        /// the fixed names below. Entries that match nothing add no columns.
        /// </summary>
        private static void setFieldValue(IEnumerable<RptEntry> entries, List<string> fields, List<string> values, string fetus, OBDataDriven obdd)
        {
            foreach (var e in entries)
            {
                string dbField = e.menuString;
                OBColumnValue obv = null;

                if (obdd != null && obdd.ContainsDescription(dbField))
                {
                    obv = obdd.FetchByDescription(dbField);
                    double val = 0;
                    string sVal = e.inputValue;
                    // The in-memory column value is parsed with the current culture; the text
                    // saved below goes separately through ToSqlNumber.
                    if (!string.IsNullOrEmpty(sVal))
                    {
                        if (double.TryParse(sVal, out val))
                        {
                            obv.SetValue((float)val);
                        }
                    }
                    else
                        sVal = "null";

                    // if it's applicable, also save GA
                    fields.Add(obv.Column + "_" + fetus);
                    values.Add(ToSqlNumber(sVal));

                    // MOB entries add GA and percentile columns by column family, writing null
                    // when the value is missing.
                    if (e.entryType == RptEntry.EntryType.MOB)
                    {
                        string upper = obv.Column.ToUpper();
                        if (mobFlds.Contains(upper))
                        {
                            fields.Add(obv.Column + "_GA_" + fetus);
                            values.Add(!e.GAdays.HasValue ? "null" : e.GAdays.ToString());

                            fields.Add(obv.Column + "_Percent_" + fetus);
                            values.Add(!e.percentile.HasValue ? "null" : e.percentile.Value.ToString());
                        }
                        else if (gaOnlyFlds.Contains(upper))
                        {
                            fields.Add(obv.Column + "_GA_" + fetus);
                            values.Add(!e.GAdays.HasValue ? "null" : e.GAdays.ToString());
                        }
                        else if (dbField.Equals("EFW"))
                        {
                            fields.Add(dbField + "_Percent_" + fetus);
                            values.Add(!e.percentile.HasValue ? "null" : e.percentile.Value.ToString());
                        }

                    }

                }
                else if (dbField.Equals("Fetal HR"))
                {
                    fields.Add("HR_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("FL/BPD"))
                {
                    fields.Add("FL_BPD_Ratio_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("FL/AC"))
                {
                    fields.Add("FL_AC_Ratio_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("HC/AC"))
                {
                    fields.Add("HC_AC_Ratio_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("FL/HC"))
                {
                    fields.Add("FL_HC_Ratio_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("Ceph Index"))
                {
                    fields.Add("Cephalic_Index_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else if (dbField.Equals("GA by US"))
                {
                    fields.Add("GAbyUS_" + fetus);
                    values.Add(!e.GAdays.HasValue ? "null" : e.GAdays.ToString());
                }
                else if (dbField.Equals("EDD by US"))
                {
                    fields.Add("EDDbyUS_" + fetus);
                    try
                    {
                        // Unparseable EDD text throws inside Convert.ToDateTime, and the catch
                        // then writes today's local date instead.
                        string date = string.IsNullOrEmpty(e.inputValue) ? "null" : Functions.AddQuote(Convert.ToDateTime(e.inputValue).ToString("yyyy-MM-dd"));
                        values.Add(date);
                    }
                    catch (Exception)
                    {
                        values.Add(Functions.AddQuote(DateTime.Now.ToString("yyyy-MM-dd")));
                    }
                }
                else if (dbField.Equals("EFW"))
                {
                    fields.Add(dbField + "_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));

                    fields.Add(dbField + "_Percent_" + fetus);
                    values.Add(!e.percentile.HasValue ? "null" : e.percentile.Value.ToString());
                }
                else if (dbField.Equals("OFD"))
                {
                    fields.Add("OFD_" + fetus);
                    values.Add(ToSqlNumber(e.inputValue));
                }
                else
                {
                    // The menu text "Ul" is stored in the ULN column. NF, LV, CM, APD and TAD save
                    // only the measurement. The others also add GA and percentile columns, but
                    // only when those values are present, so missing ones are left out rather than
                    // written as null.
                    switch (dbField)
                    {
                        case "GS":
                        case "NT":
                        case "NF":
                        case "NB":
                        case "LV":
                        case "CM":
                        case "Ul":
                        case "HC":
                        case "HL":
                        case "AC":
                        case "FL":
                        case "TL":
                        case "APD":
                        case "TAD":
                        case "Tib":
                        case "Rad":
                        case "Fib":
                        case "CRL":
                        case "BPD":
                        case "Cere":
                            string column = dbField == "Ul" ? "ULN" : dbField;
                            fields.Add(column + "_" + fetus);
                            values.Add(ToSqlNumber(e.inputValue));

                            if (dbField != "NF" && dbField != "LV" && dbField != "CM" && dbField != "APD" && dbField != "TAD")
                            {
                                if (e.GAdays.HasValue)
                                {
                                    fields.Add(column + "_GA_" + fetus);
                                    values.Add(e.GAdays.Value.ToString());
                                }

                                if (e.percentile.HasValue)
                                {
                                    fields.Add(column + "_Percent_" + fetus);
                                    values.Add(e.percentile.Value.ToString());
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
