/*
 * Holds one study's patient, study and source fields as plain settable properties with no logic of
 * their own. Every string starts as null and every flag starts as false until the code that builds
 * the row sets it.
 */
namespace DalsaTro
{
    /// <summary>
    /// One study found in the source: a row of the upload panel's study grid.
    /// </summary>
    public class PatientInfoClass
    {
        public bool Selected { get; set; }

        public string StudyUID { get; set; }

        public string MRN { get; set; }

        public string Name { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MI { get; set; }

        public string DOB { get; set; }

        public string Sex { get; set; }

        public string Accession { get; set; }

        public string Modality { get; set; }

        public string DESC { get; set; }

        public string StudyDate { get; set; }

        public string Temfolder { get; set; }

        public string Subfolder { get; set; }

        public string Source { get; set; }

        public string MRNprefix { get; set; }

        public string ACCprefix { get; set; }

        public bool GenerateNewPatientID { get; set; }

        /// <summary>
        /// Unlike SeriesClass.IsStatic this flag is nullable, so a study can also leave it unset
        /// (null).
        /// </summary>
        public bool? IsStatic { get; set; }
    }
}
