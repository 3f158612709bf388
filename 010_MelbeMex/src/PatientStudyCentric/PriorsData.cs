using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using MelbeMex.AppClass;
using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The other studies of a patient (the priors) and which of them the reading panel shows.
    /// </summary>
    public static class PriorsData
    {
        /// <summary>
        /// Every other study of the patient with the same owner, newest first, with a
        /// "Selected" column that starts false. Null when the server cannot be queried.
        /// </summary>
        public static DataView LoadData(string mrn, string owner, string studyKey, DateTime studyDate)
        {
            DataTable dt = PatientStudyModel.QueryStudies(
                new string[] { "study.MRN", "study.Owner" },
                new string[] { SQL.SqlValue(mrn), SQL.SqlValue(owner) },
                SQL.Clause("study.StudyKey <> {0}", studyKey), "ORDER BY study.StudyDate DESC", "");
            if (dt == null)
                return null;
            dt.Columns.Add("Selected", typeof(bool));
            foreach (DataRow row in dt.Rows)
                row["Selected"] = false;
            return new DataView(dt, "", "StudyDate DESC", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// The row filter for the modalities relevant to this study's modality, from the
        /// relevant-modality map of the prior settings, e.g. "Modality IN ('CT','MR')". Empty when
        /// modality matching is off or the modality has no entry.
        /// </summary>
        public static string FilterDataFromReleventModList(string modality)
        {
            List<string> mods = RelevantModalities(modality);
            if (mods.Count == 0)
                return string.Empty;
            return SQL.Clause("Modality IN ({0})", mods);
        }

        /// <summary>
        /// The modalities relevant to this one by the relevant-modality map; none when modality
        /// matching is off or the modality has no entry.
        /// </summary>
        public static List<string> RelevantModalities(string modality)
        {
            ulong relevant;
            ulong primary = JalmetixQRC_Patients.GetModalityValueFromString(modality);
            if (!PCLayoutINI.PriorsSetting.Instance.isMatchMod || primary == 0 || !PCLayoutINI.PriorsSetting.Instance.PrimaryAndRelevant.TryGetValue(primary, out relevant))
                return new List<string>();
            return JalmetixQRC_Patients.GetModalityListFromValue(relevant);
        }

        /// <summary>
        /// Marks as Selected the newest settings.Priors studies that pass the where clause and,
        /// with isMatchDesc, whose description starts like this study's (the first
        /// MatchDescStart characters, the whole description when that is 0). The study itself is
        /// never selected. Returns the same view.
        /// </summary>
        public static DataView SetSelectedData(DataView dv, string whereClause, string studyKey, DateTime studyDate, bool isMatchDesc, string desc)
        {
            if (dv == null)
                return null;
            DataTable dt = dv.Table;
            foreach (DataRow row in dt.Rows)
                row["Selected"] = false;

            string descStart = desc ?? string.Empty;
            int chars;
            if (int.TryParse(PCLayoutINI.PriorsSetting.Instance.MatchDescStart, out chars) && chars > 0 && chars < descStart.Length)
                descStart = descStart.Substring(0, chars);

            int count = 0;
            foreach (DataRow row in dt.Select(whereClause ?? string.Empty, "StudyDate DESC"))
            {
                if (count >= SyroTec.Settings.settings.Priors)
                    break;
                if (Convert.ToString(row["StudyKey"]) == studyKey)
                    continue;
                if (isMatchDesc && !Convert.ToString(row["Description"]).StartsWith(descStart, StringComparison.OrdinalIgnoreCase))
                    continue;
                row["Selected"] = true;
                count++;
            }
            return dv;
        }
    }
}
