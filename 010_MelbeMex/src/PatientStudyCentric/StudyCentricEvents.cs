using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MelbeMex.AppClass;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;

using static SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Study actions shared by the study list, the reading panel and the study and order editors.
    /// </summary>
    public static class StudyCentricEvents
    {
        public delegate void WindowDisplayMethod(Window window);

        /// <summary>
        /// The row filter (over a PriorsData view) for the priors that match this study: older or
        /// same-day studies when newer ones are excluded, the same body part (its first
        /// MatchStudyChar characters), the same exam code, and the same modality when the
        /// relevant-modality map has no entry for it. additionalWhere is added as it is.
        /// </summary>
        public static string GetPriorsWhereClause(DateTime studyDate, string bodypart, string examcode, string desc, string modality,
            bool isBodyPart, bool isExamCode, bool isMatchMod, string additionalWhere)
        {
            List<string> clauses = new List<string>();
            if (PCLayoutINI.PriorsSetting.Instance.NotNewerStudy && studyDate != DateTime.MinValue)
            {
                clauses.Add(string.Format(CultureInfo.InvariantCulture, "StudyDate <= #{0:MM/dd/yyyy HH:mm:ss}#", studyDate));
            }
            if (isBodyPart && !string.IsNullOrEmpty(bodypart))
            {
                int chars;
                if (int.TryParse(PCLayoutINI.PriorsSetting.Instance.MatchBodyPartStart, out chars) && chars > 0 && chars < bodypart.Length)
                    clauses.Add("BodyPart LIKE " + SQL.SqlValue(EscapeLike(bodypart.Substring(0, chars)) + "*"));
                else
                    clauses.Add("BodyPart = " + SQL.SqlValue(bodypart));
            }
            if (isExamCode && !string.IsNullOrEmpty(examcode))
            {
                clauses.Add("ExamCode = " + SQL.SqlValue(examcode));
            }
            if (isMatchMod && !string.IsNullOrEmpty(modality) && string.IsNullOrEmpty(PriorsData.FilterDataFromReleventModList(modality)))
            {
                clauses.Add("Modality = " + SQL.SqlValue(modality));
            }
            if (!string.IsNullOrEmpty(additionalWhere))
            {
                clauses.Add(additionalWhere);
            }
            return string.Join(" AND ", clauses);
        }

        /// <summary>
        /// A LIKE pattern of a DataView filter matches text literally once '*', '%' and '[' are
        /// bracketed.
        /// </summary>
        private static string EscapeLike(string value)
        {
            return value.Replace("[", "[[]").Replace("*", "[*]").Replace("%", "[%]");
        }

        /// <summary>
        /// Opens the reading panel on a study with its priors selected as the prior settings ask,
        /// wired to the study list's buttons and refresh; imgCount is the study's image count.
        /// </summary>
        public static void ShowPriors(Window owner, StudyClass study, string mode,
            Action<object, RoutedEventArgs> homeBtnClick, Action<object, RoutedEventArgs> logoutBtnClick,
            Action<object, SelectionChangedEventArgs> serverSelectedItemChanged, Action<object, RoutedEventArgs> settingsBtnClick,
            Action<StudyClass> refreshDataView, Action hideForm, Action showForm, string filterDesc,
            Action<string, string, string> uploadStudyImage, out int imgCount,
            csMailSlot mailSlot, csMailSlot mailSlotECG, Func<string, List<DataRow>> getRecordRptCreated)
        {
            Logger.Instance.WriteToLogInformation("ShowPriors " + mode + " " + filterDesc);
            int.TryParse(study.Images, out imgCount);

            DataView dv = PriorsData.LoadData(study.MRN, study.Owner, study.StudyKey, study.StudyDateTime);
            DataRow[] drs = new DataRow[0];
            if (dv != null)
            {
                string whereClause = (SyroTec.Settings.settings.Priors > 0) ? GetPriorsWhereClause(study.StudyDateTime, study.Bodypart, study.Examcode, study.DESC, study.Modality,
                    PCLayoutINI.PriorsSetting.Instance.isBodyPart, PCLayoutINI.PriorsSetting.Instance.isExamCode, PCLayoutINI.PriorsSetting.Instance.isMatchMod, "") : "";
                string modalityFilter = PriorsData.FilterDataFromReleventModList(study.Modality);
                if (!string.IsNullOrEmpty(modalityFilter))
                {
                    whereClause += (string.IsNullOrEmpty(whereClause) ? modalityFilter : (" AND " + modalityFilter));
                }
                drs = PriorsData.SetSelectedData(dv, whereClause, study.StudyKey, study.StudyDateTime, PCLayoutINI.PriorsSetting.Instance.isMatchDesc, study.DESC).Table.Select("Selected=true", "StudyDate ASC");
            }

            frmReadingPanel panel = new frmReadingPanel(dv, drs, study);
            panel.m_FromMailSlot = mode == "MAILSLOT_RESTORE";
            panel.logoutBtnClickEvent = logoutBtnClick;
            panel.ServerSelectedItemChangedEvent = serverSelectedItemChanged;
            panel.settingsBtnClickEvent = settingsBtnClick;
            panel.UploadStudyImageEvent = uploadStudyImage;
            panel.GridWithConstFilterEvent = refreshDataView;
            panel.HideFormEvent = hideForm;
            panel.ShowFormEvent = showForm;
            panel.MailSlot = mailSlot;
            panel.MailSlot_ECG = mailSlotECG;
            panel.GetRecordRptCreated = getRecordRptCreated;
            panel.Display();
        }

        /// <summary>
        /// The studies of an order (linked by order number or by the order's study UID) of this
        /// owner: rows of InstanceUID, actionstatus and StudyKey.
        /// </summary>
        public static List<List<string>> GetStudiesForOrder(string orderNumber, string studyInstanceUID, string owner)
        {
            string where = SQL.Clause("(study.LinkedOrders LIKE {0} OR study.InstanceUID = {1})", "%" + orderNumber + "%", studyInstanceUID);
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "study" }, "prdatabase", new string[] { "InstanceUID", "actionstatus", "StudyKey" },
                new string[] { "study.Owner" }, new string[] { SQL.SqlValue(owner) }, "", "", where);
            return rows ?? new List<List<string>>();
        }

        /// <summary>
        /// Sets the exam code (given quoted) of the studies whose quoted UIDs and keys are given
        /// (the same index is one study), for this owner: one statement a study, the values in the
        /// helper's value arrays.
        /// </summary>
        public static bool UpdateExamCodes(List<string> quotedUIDs, string quotedExamCode, string owner, List<string> studyKeys, out string strErr)
        {
            strErr = string.Empty;
            for (int i = 0; quotedUIDs != null && i < quotedUIDs.Count; i++)
            {
                List<string> whereCols = new List<string> { "Owner", "InstanceUID" };
                List<string> whereVals = new List<string> { SQL.SqlValue(owner), quotedUIDs[i] };
                if (studyKeys != null && i < studyKeys.Count)
                {
                    whereCols.Add("StudyKey");
                    whereVals.Add(SQL.SqlValue(studyKeys[i]));
                }
                if (!SQL.Update_Stmt("Study", "prdatabase", new string[] { "ExamCode" }, new string[] { quotedExamCode }, whereCols.ToArray(), whereVals.ToArray(), out strErr))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the study to the server; the flags say which parts are updated. Returns the
        /// server's result, negative on failure (-1 when there is no valid session).
        /// </summary>
        public static int UpdateStudyStatus(StudyStruct study, int flags = 0)
        {
            if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle))
                return -1;
            return JalmetixQRC.ExternFunctions.pqr_UpdateStudy(SyroTec.Settings.settings.Hhandle.GetHandle, study, flags);
        }

        /// <summary>
        /// Writes the study's action status straight into the study table.
        /// </summary>
        public static bool UpdateStatusBySQL(StudyClass study, uint status)
        {
            string err;
            bool ok = SQL.Update_Stmt("Study", "prdatabase", new string[] { "actionstatus" }, new string[] { status.ToString() },
                new string[] { "Owner", "InstanceUID" }, new string[] { SQL.SqlValue(study.Owner), SQL.SqlValue(study.UID) }, out err);
            if (!ok)
                Logger.Instance.WriteToLogInformation("UpdateStatusBySQL failed: " + err);
            return ok;
        }

        /// <summary>
        /// Saves the two public notes of a study.
        /// </summary>
        public static bool UpdateNotes(StudyRecord record, string note1, string note2)
        {
            string err;
            bool ok = SQL.Update_Stmt("Study", "prdatabase", new string[] { "Notes1", "Notes2" },
                new string[] { SQL.SqlValue(Functions.ConvertUnicodeToANSI(note1)), SQL.SqlValue(Functions.ConvertUnicodeToANSI(note2)) },
                new string[] { "Owner", "InstanceUID" }, new string[] { SQL.SqlValue(record.Owner), SQL.SqlValue(record.UID) }, out err);
            if (!ok)
                Logger.Instance.WriteToLogInformation("UpdateNotes failed: " + err);
            return ok;
        }

        /// <summary>
        /// Copies an edited study back into its study list row (the columns the row has).
        /// </summary>
        public static void UpdateDataRow(DataRow row, StudyClass study)
        {
            SetColumn(row, "MRN", study.MRN);
            SetColumn(row, "AccessionNumber", study.Accession);
            SetColumn(row, "LastName", study.Lastname);
            SetColumn(row, "FirstName", study.Firstname);
            SetColumn(row, "MiddleInitial", study.MI);
            SetColumn(row, "FullName", study.Fullname);
            SetColumn(row, "Sex", study.Sex);
            if (study.BirthDate != DateTime.MinValue)
                SetColumn(row, "Birthdate", study.BirthDate);
            if (study.StudyDateTime != DateTime.MinValue)
                SetColumn(row, "StudyDate", study.StudyDateTime);
            SetColumn(row, "Modality", study.Modality);
            SetColumn(row, "Description", study.DESC);
            SetColumn(row, "ExamCode", study.Examcode);
            SetColumn(row, "ReadingPhysician", study.ReadingMD);
            SetColumn(row, "ReferringPhysician", study.ReferMD);
            SetColumn(row, "StatusID", study.StatusID);
            SetColumn(row, "actionstatus", study.StatusID);
            SetColumn(row, "Status", study.Status);
            SetColumn(row, "Remarks", study.Remarks);
            SetColumn(row, "Notes1", study.Note1);
            SetColumn(row, "Notes2", study.Note2);
            SetColumn(row, "ReasonForExam", study.Reason);
            SetColumn(row, "Diagnosis", study.Diagnosis);
            SetColumn(row, "Location", study.Location);
            SetColumn(row, "Priority", study.Priority);
        }

        private static void SetColumn(DataRow row, string column, object value)
        {
            if (!row.Table.Columns.Contains(column))
                return;
            DataColumn col = row.Table.Columns[column];
            row[column] = col.DataType == typeof(string) ? Convert.ToString(value) : Convert.ChangeType(value, col.DataType, CultureInfo.InvariantCulture);
        }
    }
}
