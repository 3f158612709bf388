/*
 * Queries studies in a fixed set of status ids for the user's accounts, oldest first, and adds
 * each one whose age exceeds the deadline for its priority. The collection stays empty when the
 * handle fails validation or the query returns nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

using SyroTec.Utils;
using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The unread studies of the user's sites past their deadline: the STAT, ASAP or routine time
    /// of the general settings (hours with "Use Hours", else minutes) after the study date.
    /// </summary>
    public class ExpiredListModel : ObservableCollection<ExpiredStudy>
    {
        public ExpiredListModel(JalmetixQRC.Handle handle)
        {
            if (handle == null || !handle.ValidatePqrHandle(null, 0))
                return;
            string where = "study.StatusID in (0, 1, 32, 536870912, -2147483648)";
            string whereacc = AppClass.Common.AccountWhere(null);
            // The account filter is appended only when AccountWhere returns one; an empty result
            // leaves the status filter alone.
            if (!string.IsNullOrEmpty(whereacc))
                where += " AND " + whereacc;
            DataTable dt = PatientStudyModel.QueryStudies(new string[0], new string[0], where, "ORDER BY study.StudyDate ASC", "");
            if (dt == null)
                return;
            PCLayoutINI.GeneralSetting general = PCLayoutINI.GeneralSetting.Instance;
            DateTime now = DateTime.Now;
            foreach (DataRow row in dt.Rows)
            {
                if (row.IsNull("StudyDate"))
                    continue;
                // STAT comes from the StatusID column, not the Priority text; any other row uses
                // the ASAP time when Priority reads ASAP in any case, else the routine time.
                bool isSTAT = !row.IsNull("StatusID") && (long)row["StatusID"] == PatientStudyModel.STATStatus;
                string priority = Convert.ToString(row["Priority"]);
                int limit = isSTAT ? general.STATtm : priority.Equals("ASAP", StringComparison.OrdinalIgnoreCase) ? general.ASAP_Tm : general.RoutineTm;
                // A zero or negative limit turns the check off for that priority.
                if (limit <= 0)
                    continue;
                TimeSpan age = now - (DateTime)row["StudyDate"];
                // Whole units are truncated before subtracting: with hours on, a limit of 4 and a
                // study 6.5 hours old give 6 − 4 = 2, so it is listed with closeToDeadline 2; at
                // 4.9 hours the result is 0 and it is skipped.
                int over = general.useHours ? (int)age.TotalHours - limit : (int)age.TotalMinutes - limit;
                if (over <= 0)
                    continue;
                Add(new ExpiredStudy
                {
                    MRN = Convert.ToString(row["MRN"]),
                    PatientName = Convert.ToString(row["FullName"]).Replace("^", ", "),
                    StudyDate = Convert.ToString(row["StudyDate"]),
                    Modality = Convert.ToString(row["Modality"]),
                    Description = Convert.ToString(row["Description"]),
                    Priority = isSTAT ? "STAT" : priority,
                    closeToDeadline = over
                });
            }
        }
    }
}
