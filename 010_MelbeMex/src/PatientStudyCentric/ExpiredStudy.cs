namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One unread study past its reading deadline.
    /// </summary>
    public class ExpiredStudy
    {
        public string MRN { get; set; }

        public string PatientName { get; set; }

        public string StudyDate { get; set; }

        public string Modality { get; set; }

        public string Description { get; set; }

        public string Priority { get; set; }

        /// <summary>
        /// Hours (with the "Use Hours" setting, else minutes) past the deadline.
        /// </summary>
        public int closeToDeadline { get; set; }
    }
}
