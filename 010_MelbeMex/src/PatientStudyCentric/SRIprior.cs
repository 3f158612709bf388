namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// A prior study's structured report: its files (ini, rtf, mark image), the folder they are
    /// downloaded to and the study it belongs to.
    /// </summary>
    public class SRIprior
    {
        public string ininame { get; set; }
        public string inipath { get; set; }
        public string rtfname { get; set; }
        public string UID { get; set; }
        public int iStudyDate { get; set; }
        public string studydate { get; set; }
        public string MarkImage { get; set; }
    }
}
