using System;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric.StudyModel.DicomOp
{
    /// <summary>
    /// Whether a study a DICOM peer holds is already in the archive.
    /// </summary>
    public static class StudyExist
    {
        /// <summary>
        /// A study may be retrieved when the archive has no study with its instance UID, nor one
        /// with its accession, patient ID and study time.
        /// </summary>
        public static bool isAllowDicomRetrieve(string studyInstanceUID, string accession, string patientID, string studyDateTime)
        {
            if (SQL.Select_Stmt_Count(new string[] { "Study" }, "prdatabase", new string[] { "InstanceUID" },
                    new string[] { SQL.SqlValue(studyInstanceUID) }, "") > 0)
                return false;
            return SQL.Select_Stmt_Count(new string[] { "Study" }, "prdatabase", new string[] { "AccessionNumber", "MRN", "StudyDate" },
                    new string[] { SQL.SqlValue(accession), SQL.SqlValue(patientID), SQL.SqlValue(studyDateTime) }, "") == 0;
        }
    }
}
