using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SRExchange;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Paediatric echo measurements kept in the Outcomes database: the definitions of a category
    /// (table PedEchoMeasureDefs, like OBMeasureDefs for OB), calculated values and z-scores of a
    /// measurement row, and the patient's earlier values of a measurement (exam table PedEcho).
    /// </summary>
    public static class SRIretrieveOutComes
    {
        private const string MeasureDefsTable = "PedEchoMeasureDefs";

        /// <summary>
        /// The categories of the measurement definitions, in order: the choices of the SR pane's
        /// measurement grid.
        /// </summary>
        public static List<string> getCategories()
        {
            var results = SQL.Select_Stmt_Ext(new string[] { MeasureDefsTable }, "Outcomes",
                new string[] { "Category" }, new string[0], new string[0], " ORDER BY Category", "", "");
            return results == null ? new List<string>() : results.Select(r => r[0]).ToList();
        }

        /// <summary>
        /// One row per measurement defined for the category, with no value yet.
        /// </summary>
        public static BindingList<SRImeasuredb> getCatData(string category)
        {
            BindingList<SRImeasuredb> rows = new BindingList<SRImeasuredb>();
            var results = SQL.Select_Stmt_Ext(new string[] { MeasureDefsTable }, "Outcomes",
                new string[] { "ID", "DbName", "Description", "Units", "Equation", "ZScore_Equation" },
                new string[] { "Category" }, new string[] { SQL.SqlValue(category) }, "", "", "");
            if (results == null)
            {
                return rows;
            }
            foreach (List<string> r in results)
            {
                int id;
                int.TryParse(r[0], out id);
                rows.Add(new SRImeasuredb
                {
                    defid = id,
                    dbname = r[1],
                    measurement = r[2],
                    unit = r[3],
                    Equation = r[4],
                    ZScore_Equation = r[5],
                    category = category
                });
            }
            return rows;
        }

        /// <summary>
        /// After a value changed: every row with an Equation is recalculated from the other rows
        /// ("[dbname]" stands for that row's value) once all of them have values, and the changed
        /// row's z-score comes from its ZScore_Equation ("[value]", "[bsa]", "[age]", "[sex]").
        /// </summary>
        public static void getCalValue(SRImeasuredb changed, SrExchange srExch, BindingList<SRImeasuredb> rows)
        {
            if (rows != null)
            {
                foreach (SRImeasuredb row in rows.Where(x => !string.IsNullOrEmpty(x.Equation)))
                {
                    string expr = row.Equation;
                    bool complete = true;
                    foreach (SRImeasuredb other in rows.Where(x => !string.IsNullOrEmpty(x.dbname)))
                    {
                        string token = "[" + other.dbname + "]";
                        if (!expr.Contains(token))
                            continue;
                        if (!other.value.HasValue)
                        {
                            complete = false;
                            break;
                        }
                        expr = expr.Replace(token, other.value.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    if (complete)
                    {
                        row.value = Math.Round(SrExchange.EvalExpression(expr), row.precision ?? 2);
                    }
                }
            }

            if (changed != null && changed.value.HasValue && !string.IsNullOrEmpty(changed.ZScore_Equation))
            {
                changed.bsa = srExch.BSA;
                string expr = changed.ZScore_Equation
                    .Replace("[value]", changed.value.Value.ToString(CultureInfo.InvariantCulture))
                    .Replace("[bsa]", changed.bsa.ToString(CultureInfo.InvariantCulture))
                    .Replace("[age]", changed.age.ToString(CultureInfo.InvariantCulture))
                    .Replace("[sex]", changed.sex.ToString(CultureInfo.InvariantCulture));
                changed.zscore = Math.Round(SrExchange.EvalExpression(expr), 2);
            }
        }

        /// <summary>
        /// The patient's values of the measurement in earlier exams, newest first, as
        /// "date: value unit".
        /// </summary>
        public static List<string> getPriorData(string dbname, string unit, string examTable, StudyClass hc)
        {
            List<string> priors = new List<string>();
            var results = SQL.Select_Stmt_Ext(new string[] { examTable }, "Outcomes",
                new string[] { "StudyDate", dbname },
                new string[] { "MRN", "Owner" }, new string[] { SQL.SqlValue(hc.MRN), SQL.SqlValue(hc.Owner) }, " ORDER BY StudyDate DESC", "",
                SQL.Clause(" StudyInstanceUID != {0}", hc.UID));
            if (results == null)
            {
                return priors;
            }
            foreach (List<string> r in results)
            {
                if (string.IsNullOrEmpty(r[1]))
                    continue;
                DateTime dt;
                string date = DateTime.TryParse(r[0], out dt) ? dt.ToShortDateString() : r[0];
                priors.Add(date + ": " + r[1] + " " + unit);
            }
            return priors;
        }
    }
}
