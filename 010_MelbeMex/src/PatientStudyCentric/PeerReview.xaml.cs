using System;
using System.Windows;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Peer review of a study: the reviewer's finding is kept in the study's Review field.
    /// </summary>
    public partial class PeerReview : Window
    {
        private StudyClass hc;

        /// <summary>
        /// The study's review after the dialog closes: the saved text, else the one it had.
        /// </summary>
        public string review;

        public PeerReview(StudyClass studyClass)
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            hc = studyClass;
            review = hc.Review;
        }

        private void PeerReview_Loaded(object sender, RoutedEventArgs e)
        {
            lblStudy.Content = hc.Fullname + "  " + hc.MRN + "  " + hc.Accession + "  " + hc.StudyDate;
            txtReview.Text = hc.Review;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strError = string.Empty;
            string text = txtReview.Text.Trim();
            if (SQL.Update_Stmt("Study", "prdatabase", new string[] { "Review", "ModifiedDate" },
                    new string[] { SQL.SqlValue(Functions.ConvertUnicodeToANSI(text)),
                        SQL.SqlValue(Functions.GetServerTime(null).ToString("yyyy-MM-dd HH:mm:ss.fff")) },
                    new string[] { "StudyKey" }, new string[] { SQL.SqlValue(hc.StudyKey) }, out strError))
            {
                review = text;
                Close();
            }
            else
            {
                new frmDialog(String.Format(Functions.GetString("resUpdTblEr"), "Study") + strError).ShowDialog();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
