/*
 * Uploads files picked from disk into the order's stored study, one new object per file, and then
 * writes one audit event. The constructor fills the patient label and enables Post only when the
 * target is a stored study with a UID. Browse fills m_Files, and Post needs it to be non-empty.
 * Post sends the files in order and stops at the first failure; files already sent stay uploaded.
 */
using System;
using System.IO;
using System.Windows;
using MelbeMex.OrderCentric;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using calvavexPIF_OBJECTHEADER = SyroTec.Utils.JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for AddFile.xaml: uploads files from disk into the study of the order
    /// (owner, study UID and date) as addition objects. m_afIsPosted tells the caller that at least
    /// one file went up.
    /// </summary>
    public partial class AddFile : Window
    {
        /// <summary>
        /// Set after each successful upload and never reset, so it stays true even when a later
        /// file fails.
        /// </summary>
        public bool m_afIsPosted = false;

        private Order m_Order;
        private bool m_bMultiple;
        private string m_Source;
        private string[] m_Files = new string[0];

        /// <param name="order">the study to add to, as an order record</param>
        /// <param name="bStudy">the target is a stored study (its UID and date are known)</param>
        /// <param name="bMultiple">several files may be picked at once</param>
        /// <param name="source">source ID the study is filed under (shown only)</param>
        public AddFile(Order order, bool bStudy, bool bMultiple, string source)
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            m_Order = order;
            m_bMultiple = bMultiple;
            m_Source = source;
            lblPatient.Content = order.LastName + ", " + order.FirstName + "  " + order.MRN + "  " + order.AccessionNumber + (string.IsNullOrEmpty(source) ? "" : "  (" + source + ")");
            // Every upload is filed under the study UID, so Post stays disabled without one.
            btnPost.IsEnabled = bStudy && !string.IsNullOrEmpty(order.StudyInstanceUID);
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = m_bMultiple;
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // A new pick replaces the earlier list; a cancelled dialog keeps the previous one.
            m_Files = dlg.FileNames;
            txtFile.Text = string.Join("; ", m_Files);
            // Fills in a description only when the box is empty, so a typed description is kept.
            if (string.IsNullOrEmpty(txtDesc.Text) && m_Files.Length > 0)
                txtDesc.Text = Path.GetFileNameWithoutExtension(m_Files[0]);
        }

        private void btnPost_Click(object sender, RoutedEventArgs e)
        {
            if (m_Files.Length == 0)
            {
                lblStatus.Content = string.Format(Functions.GetString(EnumMessages.REQUIRED), "File");
                return;
            }
            // The scheduled date as the integer yyyyMMdd, the form that both the header and the
            // upload call take.
            int studyDate = Convert.ToInt32(m_Order.DtSchedProcStepStartDate.ToString("yyyyMMdd"));
            foreach (string file in m_Files)
            {
                calvavexPIF_OBJECTHEADER header = new calvavexPIF_OBJECTHEADER();
                // A typed description applies to every file; with none, each file is described by
                // its own name without the extension.
                header.szDescription = string.IsNullOrEmpty(txtDesc.Text) ? Path.GetFileNameWithoutExtension(file) : txtDesc.Text;
                header.iStudyDate = studyDate;
                header.szInstanceUID = m_Order.StudyInstanceUID;
                header.szOwner = m_Order.Owner;
                header.szPatientID = m_Order.MRN;
                header.szPatientName = m_Order.LastName + "^" + m_Order.FirstName;
                header.szGender = m_Order.Sex;
                header.bOverwrite = false;
                header.dwNumEntries = 1;
                header.dwObjectType = 2;
                header.dwVersion = 8;
                header.iSuggestedNameBase = 2;
                string newName = Path.GetFileName(file);
                string result = JalmetixQRCMsg.UploadStudyFileWithNewName(file, newName, false, m_Order.Owner, m_Order.StudyInstanceUID, studyDate, newName, ref header, IntPtr.Zero, IntPtr.Zero);
                Logger.Instance.WriteToLogInformation("AddFile " + file + " : " + result);
                // Any result other than "Success" ends the loop and skips the audit and the close,
                // so the window stays open showing the failed file.
                if (result != "Success")
                {
                    lblStatus.Content = newName + ": " + result;
                    return;
                }
                m_afIsPosted = true;
            }
            // One audit event covers the whole batch and is written only after every file
            // succeeded.
            AppClass.Common.AuditEvent(7, m_Order.StudyInstanceUID, studyDate.ToString(), "File Added", m_Order.Owner);
            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
