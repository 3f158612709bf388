using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using SyroTec.Common;

using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Builds the where clause of a study list search (patient and study tables) from the search
    /// fields of a custom search. Values are quoted with their quotes doubled, so a value is
    /// always taken as text.
    /// </summary>
    public class StudyPatientFilterUtils
    {
        private int m_statusCount;

        /// <summary>
        /// statusCount is the number of entries of the status list the status flags refer to.
        /// </summary>
        public StudyPatientFilterUtils(int statusCount)
        {
            m_statusCount = statusCount;
        }

        /// <summary>
        /// The status list of the study search, in the order of the status flags.
        /// </summary>
        public static List<string> StatusList
        {
            get { return StatusDescription.Instance.AllStatusList; }
        }

        /// <summary>
        /// Appends the conditions of the search to where (joined with AND). Returns 0, or -1 when
        /// a date, age or day count of the search is no number or date; where then holds nothing.
        /// </summary>
        public int GetSQL(CustomButtonSettings search, StringBuilder where)
        {
            List<string> conds = new List<string>();
            try
            {
                string[] owners = (search.owner ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (owners.Length > 0)
                    conds.Add(SQL.Clause("study.Owner in ({0})", (object)owners));
                addLike(conds, "study.MRN", search.MRN, false);
                addLike(conds, "study.AccessionNumber", search.acct, false);
                addLike(conds, "patient.LastName", search.last, false);
                addLike(conds, "patient.FirstName", search.first, false);
                addLike(conds, "patient.OtherPatientName", search.othername, true);
                addLike(conds, "patient.OtherPatientID", search.AltID, false);
                addLike(conds, "study.Description", search.description, true);
                addLike(conds, "study.Diagnosis", search.diagnosis, true);
                addLike(conds, "study.Technologist", search.tech, true);
                addLike(conds, "study.Location", search.location, true);
                addLike(conds, "study.LinkedOrders", search.order, true);
                addLike(conds, "study.ReadingPhysician", search.readingphysician, true);
                addLike(conds, "study.ReasonForExam", search.reason, true);
                addLike(conds, "study.ReferringPhysician", search.referring, true);
                addLike(conds, "study.Remarks", search.remarks, true);
                addLike(conds, "study.Source", search.source, true);
                if (!string.IsNullOrEmpty(search.notes))
                    conds.Add(SQL.Clause("(study.Notes1 LIKE {0} OR study.Notes2 LIKE {0})", "%" + search.notes + "%"));
                if (!string.IsNullOrEmpty(search.sex))
                    conds.Add(SQL.Clause("patient.Sex = {0}", search.sex));
                if (!string.IsNullOrEmpty(search.followup))
                    conds.Add(SQL.Clause("study.FollowUp = {0}", search.followup));
                if (!string.IsNullOrEmpty(search.priority))
                    conds.Add(SQL.Clause("study.Priority = {0}", search.priority));
                if (!string.IsNullOrEmpty(search.examcode))
                    conds.Add(SQL.Clause("study.ExamCode = {0}", search.examcode));

                if (!string.IsNullOrEmpty(search.DOB))
                {
                    DateTime dob = DateTime.Parse(search.DOB, CultureInfo.InvariantCulture).Date;
                    conds.Add(SQL.Clause("patient.Birthdate >= {0} AND patient.Birthdate < {1}", dbDate(dob), dbDate(dob.AddDays(1))));
                }
                // age in whole years: from N born on or before today N years ago, to M born after
                // today M + 1 years ago
                if (!string.IsNullOrEmpty(search.fromAge))
                    conds.Add(SQL.Clause("patient.Birthdate <= {0}", dbDate(DateTime.Today.AddYears(-int.Parse(search.fromAge)))));
                if (!string.IsNullOrEmpty(search.toAge))
                    conds.Add(SQL.Clause("patient.Birthdate > {0}", dbDate(DateTime.Today.AddYears(-int.Parse(search.toAge) - 1))));

                // the last days and hours, or the checked date range
                if (!string.IsNullOrEmpty(search.days) || !string.IsNullOrEmpty(search.hours))
                {
                    int days = string.IsNullOrEmpty(search.days) ? 0 : int.Parse(search.days);
                    int hours = string.IsNullOrEmpty(search.hours) ? 0 : int.Parse(search.hours);
                    if (days != 0 || hours != 0)
                        conds.Add(SQL.Clause("study.StudyDate >= {0}", DateTime.Now.AddDays(-days).AddHours(-hours).ToString("yyyy-MM-dd HH:mm:ss")));
                }
                if (search.isfromdatechecked && !string.IsNullOrEmpty(search.fromdate))
                    conds.Add(SQL.Clause("study.StudyDate >= {0}", dbDate(DateTime.Parse(search.fromdate, CultureInfo.InvariantCulture).Date)));
                if (search.istodatechecked && !string.IsNullOrEmpty(search.todate))
                    conds.Add(SQL.Clause("study.StudyDate < {0}", dbDate(DateTime.Parse(search.todate, CultureInfo.InvariantCulture).Date.AddDays(1))));
            }
            catch (FormatException)
            {
                return -1;
            }
            catch (OverflowException)
            {
                return -1;
            }

            string[] modalities = (search.modality ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (modalities.Length > 0)
                conds.Add(SQL.Clause("study.Modality in ({0})", (object)modalities));

            // a status is searched when its flag is "1"; all or none checked search every status
            string flags = search.status ?? "";
            List<int> statusIDs = new List<int>();
            for (int i = 0; i < m_statusCount && i < flags.Length; i++)
            {
                if (flags[i] == '1')
                    statusIDs.Add((int)JalmetixDataTrans.GetStatusIDAsInt(StatusList[i]));
            }
            if (statusIDs.Count > 0 && statusIDs.Count < m_statusCount)
                conds.Add(SQL.Clause("study.StatusID in ({0})", statusIDs));

            if (conds.Count > 0)
                where.Append(string.Join(" AND ", conds));
            return 0;
        }

        private static void addLike(List<string> conds, string col, string value, bool contains)
        {
            if (string.IsNullOrEmpty(value))
                return;
            conds.Add(SQL.Clause(col + " LIKE {0}", (contains ? "%" : "") + value + "%"));
        }

        private static string dbDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
