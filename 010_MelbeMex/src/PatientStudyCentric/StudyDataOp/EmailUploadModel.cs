/*
 * Holds the editable fields of one upload contact; each property reads its backing field, and each
 * setter stores the new value and then passes that property's own name to the base class's
 * OnPropertyChanged.
 */
namespace MelbeMex.PatientStudyCentric.StudyDataOp
{
    /// <summary>
    /// One exam-upload contact (EmailUpload row) as the upload-link dialog edits it.
    /// </summary>
    public class EmailUploadModel : SyroTec.Common.BaseViewModel
    {
        /// <summary>
        /// Every text field starts as an empty string, so a new model returns "" rather than null
        /// until a value is set; OwnerLocked starts false.
        /// </summary>
        private string m_Owner = "";
        private bool m_OwnerLocked;
        private string m_Email = "";
        private string m_Name = "";
        private string m_Phone = "";
        private string m_Source = "";
        private string m_Prefix = "";
        private string m_Reason = "";
        private string m_Institution = "";

        /// <summary>
        /// The setter raises OnPropertyChanged even when the new value equals the old one; if a
        /// property is renamed, its name string here must change with it.
        /// </summary>
        public string Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; OnPropertyChanged("Owner"); }
        }

        public bool OwnerLocked
        {
            get { return m_OwnerLocked; }
            set { m_OwnerLocked = value; OnPropertyChanged("OwnerLocked"); }
        }

        /// <summary>
        /// No setter checks its value, so assigning null stores null and replaces the empty-string
        /// default.
        /// </summary>
        public string Email
        {
            get { return m_Email; }
            set { m_Email = value; OnPropertyChanged("Email"); }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; OnPropertyChanged("Name"); }
        }

        public string Phone
        {
            get { return m_Phone; }
            set { m_Phone = value; OnPropertyChanged("Phone"); }
        }

        public string Source
        {
            get { return m_Source; }
            set { m_Source = value; OnPropertyChanged("Source"); }
        }

        public string Prefix
        {
            get { return m_Prefix; }
            set { m_Prefix = value; OnPropertyChanged("Prefix"); }
        }

        public string Reason
        {
            get { return m_Reason; }
            set { m_Reason = value; OnPropertyChanged("Reason"); }
        }

        public string Institution
        {
            get { return m_Institution; }
            set { m_Institution = value; OnPropertyChanged("Institution"); }
        }
    }
}
