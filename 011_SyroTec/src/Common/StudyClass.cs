using System;

namespace SyroTec.Common
{
    /// <summary>
    /// One study as the windows pass it around: patient, study and report details.
    /// </summary>
    [Serializable]
    public class StudyClass
    {
        public string StudyKey { get; set; } = string.Empty;

        public string studyID { get; set; } = string.Empty;

        public string UID { get; set; } = string.Empty;

        public string Owner { get; set; } = string.Empty;

        public string accountID { get; set; } = string.Empty;

        public string MRN { get; set; } = string.Empty;

        public string Accession { get; set; } = string.Empty;

        public string Fullname { get; set; } = string.Empty;

        public string Lastname { get; set; } = string.Empty;

        public string Firstname { get; set; } = string.Empty;

        public string MI { get; set; } = string.Empty;

        public string Sex { get; set; } = string.Empty;

        public DateTime BirthDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The birth date as text, empty when it is not known.
        /// </summary>
        public string DOB
        {
            get { return BirthDate == DateTime.MinValue ? string.Empty : BirthDate.ToString("yyyy-MM-dd"); }
        }

        public DateTime StudyDateTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// The study date as the server keys it: yyyyMMdd as a number.
        /// </summary>
        public int iStudyDate { get; set; }

        /// <summary>
        /// The study date and time as text ("yyyy-MM-dd HH:mm:ss").
        /// </summary>
        public string StudyDate
        {
            get { return StudyDateTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string Modality { get; set; } = string.Empty;

        public string DESC { get; set; } = string.Empty;

        public string Bodypart { get; set; } = string.Empty;

        public string Examcode { get; set; } = string.Empty;

        public string ReadingMD { get; set; } = string.Empty;

        public string ReferMD { get; set; } = string.Empty;

        public uint StatusID { get; set; }

        public string realstatus { get; set; } = string.Empty;

        public string Status { get; set; } = string.Empty;

        public string Remarks { get; set; } = string.Empty;

        public string Note1 { get; set; } = string.Empty;

        public string Note2 { get; set; } = string.Empty;

        public string Reason { get; set; } = string.Empty;

        public string Diagnosis { get; set; } = string.Empty;

        public string Location { get; set; } = string.Empty;

        public string Priority { get; set; } = string.Empty;

        public string Images { get; set; } = string.Empty;

        public string order { get; set; } = string.Empty;

        public string Review { get; set; } = string.Empty;

        /// <summary>
        /// The study time as the server keys it: HHmmss as a number.
        /// </summary>
        public int iStudyTime { get; set; }

        /// <summary>
        /// The study's folder on the server.
        /// </summary>
        public string filepath { get; set; } = string.Empty;

        /// <summary>
        /// Sets the study date and time and the yyyyMMdd key that goes with it.
        /// </summary>
        public void SetStudyDateTime(DateTime value)
        {
            StudyDateTime = value;
            iStudyDate = Convert.ToInt32(value.ToString("yyyyMMdd"));
            iStudyTime = Convert.ToInt32(value.ToString("HHmmss"));
        }
    }
}
