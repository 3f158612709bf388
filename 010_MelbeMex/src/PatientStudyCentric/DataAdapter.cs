/*
 * Reads a study-list DataRow column by column into a StudyClass, and packs a StudyClass into the
 * fixed StudyStruct used for server updates. Every column read goes through GetString, so a row
 * from a query that lacks some columns still converts, with those fields left empty. Free-text
 * fields (names, description, remarks, notes) pass through Functions.ConvertToUnicode after
 * reading. The class holds no state, so the two conversions can be called in any order.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

using SyroTec.Common;
using SyroTec.Utils;

using static SyroTec.Utils.JalmetixQRC.Structs;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Converts between a study row of the study list (columns as PatientStudyModel.StudyColumns
    /// names them) and the study objects the windows and the server take.
    /// </summary>
    public static class DataAdapter
    {
        /// <summary>
        /// The text of a column, empty when the row has no such column or the value is null.
        /// </summary>
        internal static string GetString(DataRow row, string column)
        {
            // Checking Contains first keeps a missing column from throwing; a present but DBNull
            // value also yields empty, and any other value is converted to text and trimmed.
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return string.Empty;
            return Convert.ToString(row[column]).Trim();
        }

        public static StudyClass ConvertAsStudyClass(DataRow row)
        {
            StudyClass study = new StudyClass();
            study.StudyKey = GetString(row, "StudyKey");
            study.studyID = GetString(row, "StudyID");
            study.UID = GetString(row, "InstanceUID");
            study.Owner = GetString(row, "Owner");
            study.accountID = GetString(row, "AccountID");
            study.MRN = GetString(row, "MRN");
            study.Accession = GetString(row, "AccessionNumber");
            study.Lastname = Functions.ConvertToUnicode(GetString(row, "LastName"));
            study.Firstname = Functions.ConvertToUnicode(GetString(row, "FirstName"));
            study.MI = GetString(row, "MiddleInitial");
            study.Fullname = Functions.ConvertToUnicode(GetString(row, "FullName"));
            study.Sex = GetString(row, "Sex");
            // Birthdate and study date are set only when the text parses; otherwise those fields
            // keep whatever a new StudyClass starts with.
            DateTime date;
            if (DateTime.TryParse(GetString(row, "Birthdate"), out date))
                study.BirthDate = date;
            if (DateTime.TryParse(GetString(row, "StudyDate"), out date))
                study.SetStudyDateTime(date);
            study.Modality = GetString(row, "Modality");
            study.DESC = Functions.ConvertToUnicode(GetString(row, "Description"));
            study.Bodypart = GetString(row, "BodyPart");
            study.Examcode = GetString(row, "ExamCode");
            study.ReadingMD = GetString(row, "ReadingPhysician");
            study.ReferMD = GetString(row, "ReferringPhysician");
            uint status;
            // The numeric StatusID column wins; only when it is missing or not a number is the
            // actionstatus text mapped to an id. If neither yields an id, StatusID is left as
            // constructed, and Status below is still derived from it.
            if (uint.TryParse(GetString(row, "StatusID"), out status) || JalmetixDataTrans.GetStatusIdFromString(GetString(row, "actionstatus"), out status))
                study.StatusID = status;
            study.Status = JalmetixDataTrans.GetStatusFromID(study.StatusID);
            study.realstatus = study.Status;
            study.Remarks = Functions.ConvertToUnicode(GetString(row, "Remarks"));
            study.Note1 = Functions.ConvertToUnicode(GetString(row, "Notes1"));
            study.Note2 = Functions.ConvertToUnicode(GetString(row, "Notes2"));
            study.Reason = GetString(row, "ReasonForExam");
            study.Diagnosis = GetString(row, "Diagnosis");
            study.Location = GetString(row, "Location");
            study.Priority = GetString(row, "Priority");
            study.Images = GetString(row, "Images");
            study.order = GetString(row, "LinkedOrders");
            study.Review = GetString(row, "Review");
            return study;
        }

        /// <summary>
        /// The study keys the server needs to update a study (owner, UID, patient, date, time,
        /// accession, status), with the modified time set to now.
        /// </summary>
        public static StudyStruct ConvertAsPatientStudyStruct(StudyClass study)
        {
            StudyStruct st = new StudyStruct();
            // dwSize carries the marshalled byte size of StudyStruct, computed from the type
            // rather than written as a number.
            st.dwSize = Convert.ToUInt32(Marshal.SizeOf(typeof(StudyStruct)));
            st.szOwner = study.Owner;
            st.szInstanceUID = study.UID;
            st.szPatientID = study.MRN;
            st.szAccountID = study.accountID;
            st.szStudyID = study.studyID;
            st.szAccessionNumber = study.Accession;
            st.iStudyDate = study.iStudyDate;
            // The study time becomes a number from its HHmmss text, so leading zeros vanish:
            // 14:05:09 gives 140509 and 00:00:07 gives 7.
            st.iStudyTime = Convert.ToInt32(study.StudyDateTime.ToString("HHmmss"));
            st.dwActionStatus = study.StatusID;
            // Now is read once so the modified date and time come from the same instant; yyyyMMdd
            // yields an eight-digit number.
            DateTime now = DateTime.Now;
            st.iModifiedDate = Convert.ToInt32(now.ToString("yyyyMMdd"));
            st.iModifiedTime = Convert.ToInt32(now.ToString("HHmmss"));
            return st;
        }
    }
}
