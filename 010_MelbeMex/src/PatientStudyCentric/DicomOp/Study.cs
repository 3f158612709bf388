using System;

namespace MelbeMex.PatientStudyCentric.DicomOp
{
    /// <summary>
    /// One study a DICOM peer answered to a find request, as the retrieve window lists it.
    /// </summary>
    public class Study
    {
        /// <summary>
        /// Checked for retrieve.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// May be checked: in import mode only studies not yet in the archive.
        /// </summary>
        public bool Enabled { get; set; }

        public string PatientID { get; set; } = string.Empty;
        public string PatientName { get; set; } = string.Empty;
        public string PatientSex { get; set; } = string.Empty;
        public string PatientBirthDate { get; set; } = string.Empty;
        public string PatientAge { get; set; } = string.Empty;
        public DateTime StudyDateTime { get; set; } = DateTime.MinValue;
        public string SStudyDateTime { get; set; } = string.Empty;
        public string Modality { get; set; } = string.Empty;
        public string Accession { get; set; } = string.Empty;
        public string BodyPart { get; set; } = string.Empty;
        public string StudyInstanceUID { get; set; } = string.Empty;
        public string StudyDescription { get; set; } = string.Empty;
    }
}
