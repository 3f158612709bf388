namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One result-workflow alert of the alert list.
    /// </summary>
    public class Alert
    {
        public string UID { get; set; }

        public string MRN { get; set; }

        public string PatientName { get; set; }

        public string Description { get; set; }

        public string AlertDate { get; set; }

        public string Status { get; set; }
    }
}
