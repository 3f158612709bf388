/*
 * Sends an exam web link for one study to each recipient checked in the bound model, validating
 * each recipient on its own and gathering every failure into a single error label. Each send
 * combines that recipient's CD, push and zip choices with the dialog-wide no-priors checkbox into
 * one mode value. The dialog closes only when at least one link was sent and no recipient failed.
 */
using System;
using System.Windows;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmWeblink.xaml: sends the exam web link of the study to each checked
    /// recipient (patient, referring, ordering, three CCs), each with its own expiry days and
    /// CD / push / zip options.
    /// </summary>
    public partial class frmWeblink : Window
    {
        // Option bits of pqr_SendExamWebLinkEx's mode.
        private const uint MODE_CD = 0x1;
        private const uint MODE_PUSH = 0x2;
        private const uint MODE_ZIP = 0x4;
        /// <summary>
        /// This bit comes from the single chkNoPriors checkbox rather than from a recipient, so it
        /// applies to every send made by one click.
        /// </summary>
        private const uint MODE_NOPRIORS = 0x8;

        /// <summary>
        /// The model is bound as DataContext and supplies each recipient's checkbox, name, email,
        /// expiry days and options.
        /// </summary>
        private weblinkModel m_model;
        private string m_INIpath;
        /// <summary>
        /// The study's Owner, Source and Accession identify the exam passed to every send.
        /// </summary>
        private StudyRecord m_study;

        public frmWeblink(weblinkModel model, string iniPath, StudyRecord study)
        {
            InitializeComponent();
            m_model = model;
            m_INIpath = iniPath;
            m_study = study;
            this.DataContext = m_model;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // The handle is checked once before any recipient is processed; if it is invalid, the
            // method returns without sending anything.
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10))
                return;

            // errors gets one line per failed recipient, and sent counts the successful sends.
            string errors = "";
            int sent = 0;
            if (m_model.isPatient)
                Send("Patient", m_model.patientName, m_model.patientEmail, m_model.ipatientDays, m_model.patientCD, m_model.patientPush, m_model.patientZip, ref sent, ref errors);
            if (m_model.isReferring)
                Send("Referring", m_model.referringName, m_model.referringEmail, m_model.ireferringDays, m_model.ReferCD, m_model.ReferPush, m_model.ReferZip, ref sent, ref errors);
            if (m_model.isOrdering)
                Send("Ordering", m_model.orderingName, m_model.orderingEmail, m_model.iorderingDays, m_model.OrderCD, m_model.OrderPush, m_model.OrderZip, ref sent, ref errors);
            if (m_model.isCC1)
                Send("CC1", m_model.cc1Name, m_model.cc1Email, m_model.icc1Days, m_model.cc1CD, m_model.cc1Push, m_model.cc1Zip, ref sent, ref errors);
            if (m_model.isCC2)
                Send("CC2", m_model.cc2Name, m_model.cc2Email, m_model.icc2Days, m_model.cc2CD, m_model.cc2Push, m_model.cc2Zip, ref sent, ref errors);
            if (m_model.isCC3)
                Send("CC3", m_model.cc3Name, m_model.cc3Email, m_model.icc3Days, m_model.cc3CD, m_model.cc3Push, m_model.cc3Zip, ref sent, ref errors);

            // Any error keeps the dialog open, even if other recipients were sent. Sent recipients
            // are not recorded, so another click sends to every checked recipient again.
            if (!string.IsNullOrEmpty(errors))
            {
                lblError.Content = errors.Trim();
                lblError.Visibility = Visibility.Visible;
                return;
            }
            // With no recipient checked, sent stays 0 and errors stays empty, so the dialog stays
            // open without a message.
            if (sent > 0)
            {
                // The last expiry used is the default the next time the dialog opens.
                if (m_model.ipatientDays != null)
                    ReadWriteINIfile.SaveSectionValue("Power List", "WebLinkExpireDays", m_model.patientDays, m_INIpath, true);
                this.Close();
            }
        }

        private void Send(string who, string name, string email, int? days, bool cd, bool push, bool zip, ref int sent, ref string errors)
        {
            // The email is checked before the days, and either failure adds a line prefixed with
            // the recipient's role and skips the send.
            if (string.IsNullOrEmpty(email) || !Functions.ValidateEmail(email))
            {
                errors += who + ": " + Functions.GetString("resEmailErr") + "\n";
                return;
            }
            if (days == null || days <= 0)
            {
                errors += who + ": " + string.Format(Functions.GetString(EnumMessages.REQUIRED), "Days") + "\n";
                return;
            }
            // For example, CD and zip checked with no-priors unchecked gives 0x1 | 0x4 = 0x5.
            uint mode = (cd ? MODE_CD : 0) | (push ? MODE_PUSH : 0) | (zip ? MODE_ZIP : 0) | (chkNoPriors.IsChecked == true ? MODE_NOPRIORS : 0);
            int ret = JalmetixQRC.ExternFunctions.pqr_SendExamWebLinkEx(settings.Hhandle.GetHandle, m_study.Owner, m_study.Source, email, name ?? "", "", "",
                days.Value, mode, m_study.Accession);
            // Only a positive return counts as sent; zero or a negative value is reported together
            // with its code.
            if (ret > 0)
                sent++;
            else
                errors += who + ": " + Functions.GetString("resWebLinkFail") + " " + ret.ToString() + "\n";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
