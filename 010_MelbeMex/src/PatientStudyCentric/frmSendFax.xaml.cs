/*
 * Sends a report file by fax to up to three recipients entered in the window. The detailed
 * constructor records the referring physician and study details. On load, that physician fills the
 * first row, with a fax number looked up in the AcctMgr table by name prefix. Sending requires a
 * report filename and a valid handle. Each checked row that has both a name and a fax number is
 * then passed to pqr_SendEmailOrFax, and each failure is logged and reported on its own.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

#region JalmetixImports
using SyroTec.Common;
using SyroTec.Utils; 
#endregion

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmSendFax.xaml
    /// </summary>
    public partial class frmSendFax : Window
    {
        /// <summary>
        /// These fields stay empty or zero when the parameterless constructor is used alone, and
        /// then the send is refused because there is no report filename.
        /// </summary>
        private string m_ReferringMD = "";
        private int m_iStudyDate = 0;
        private string m_owner = "";
        private string m_UID = "";
        private string m_rptFilename = "";

        public frmSendFax()
        {
            InitializeComponent();
            this.Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

        public frmSendFax(string referMD, string Owner, string UID, int studydate, string rptFileName)
            : this()
        {
            m_ReferringMD = referMD;
            m_owner = Owner;
            m_UID = UID;
            m_iStudyDate = studydate;
            m_rptFilename = rptFileName;
        }

        private void frmSendFax_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(m_ReferringMD))
            {
                this.textsend1.Text = m_ReferringMD;
                this.textfax1.Text = GetPhysicianFaxNumber(m_ReferringMD);
            }
        }

        private string GetPhysicianFaxNumber(string name)
        {
            string strFaxNumber = "";
            string[] sSelect = { "Acct_Mgr" };
            string sTable = "AcctMgr";
            string[] sSelCol = { "Fax" };
            string[] sOrdeCol = new string[] { };
            string[] iLimit = new string[] { };

            // The name is converted to ANSI before querying, and a null result becomes an empty
            // string so the Replace call below cannot fail.
            string ansiName = Functions.ConvertUnicodeToANSI(name) ?? "";
            // Single quotes are doubled to keep the SQL literal intact, and the trailing % matches
            // by prefix: "O'Neil" becomes " Name Like 'O''Neil%'".
            string sWhere = " Name Like '" + ansiName.Replace("'", "''") + "%'";

            List<List<string>> sValues = SQL.Select_Stmt_Ext(sSelect, sTable, sSelCol, sOrdeCol, iLimit, "", "", sWhere);

            if (sValues != null && sValues.Count > 0)
            {
                // When several names share the prefix, the first row returned is used, and no
                // order columns are given. No match returns an empty string, which leaves the
                // first fax box blank.
                strFaxNumber = sValues[0][0];
            }
            return strFaxNumber;
        }

        private void btnSendFax_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_rptFilename))
            {
                frmDialog msg = new SyroTec.Common.frmDialog(Functions.GetString("resSendFaxFailed"),
                    "", false, false, false, "OK", "", "");
                msg.ShowDialog();
                return;
            }
            int bySendType = 1;// 1:Fax, 0:Email
            string recipient = "";
            string fax = "";
            // Every recipient gets the same subject: "[SERVER]" followed by owner, UID, study date
            // and report filename, joined by "~".
            string subject = "[SERVER]" + m_owner + "~" + m_UID + "~" + m_iStudyDate + "~" + m_rptFilename;
            string Sender = SyroTec.Settings.settings.Full_Name;
            // When validation fails, the method returns silently with no dialog and nothing is
            // sent.
            if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10))
                return;
            bool isSuccess = true;

            recipient = this.textsend1.Text;
            fax = this.textfax1.Text;
            // Unchecked rows, and rows missing either the name or the fax number, are skipped
            // without any message.
            if (chksend1.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(recipient) && !string.IsNullOrEmpty(fax))
            {
                int iResult = JalmetixQRC.ExternFunctions.pqr_SendEmailOrFax(SyroTec.Settings.settings.Hhandle.GetHandle, bySendType,
                    fax, Sender, recipient, subject, m_rptFilename, null, m_owner, m_UID, m_iStudyDate);
                // A negative result marks failure. The remaining rows are still attempted, so one
                // failing row does not block the others.
                if (iResult < 0)
                {
                    isSuccess = false;
                    SyroTec.Logger.Instance.WriteToLogInformation("sender1 pqr_SendEmailOrFax error code:" + iResult.ToString());
                    frmDialog msg = new frmDialog(string.Format(Functions.GetString("resSendFaxRecipientFailed"), recipient),
                        "", false, false, false, "OK", "", "");
                    msg.ShowDialog();
                }
            }
            recipient = this.textsend2.Text;
            fax = this.textfax2.Text;
            if (chksend2.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(recipient) && !string.IsNullOrEmpty(fax))
            {
                int iResult = JalmetixQRC.ExternFunctions.pqr_SendEmailOrFax(SyroTec.Settings.settings.Hhandle.GetHandle, bySendType,
                    fax, Sender, recipient, subject, m_rptFilename, null, m_owner, m_UID, m_iStudyDate);
                if (iResult < 0)
                {
                    isSuccess = false;
                    SyroTec.Logger.Instance.WriteToLogInformation("sender2 pqr_SendEmailOrFax error code:" + iResult.ToString());
                    frmDialog msg = new frmDialog(string.Format(Functions.GetString("resSendFaxRecipientFailed"), recipient),
                        "", false, false, false, "OK", "", "");
                    msg.ShowDialog();
                }
            }
            recipient = this.textsend3.Text;
            fax = this.textfax3.Text;
            if (chksend3.IsChecked.GetValueOrDefault() && !string.IsNullOrEmpty(recipient) && !string.IsNullOrEmpty(fax))
            {
                int iResult = JalmetixQRC.ExternFunctions.pqr_SendEmailOrFax(SyroTec.Settings.settings.Hhandle.GetHandle, bySendType,
                    fax, Sender, recipient, subject, m_rptFilename, null, m_owner, m_UID, m_iStudyDate);
                if (iResult < 0)
                {
                    isSuccess = false;
                    SyroTec.Logger.Instance.WriteToLogInformation("sender3 pqr_SendEmailOrFax error code:" + iResult.ToString());
                    frmDialog msg = new frmDialog(string.Format(Functions.GetString("resSendFaxRecipientFailed"), recipient),
                        "", false, false, false, "OK", "", "");
                    msg.ShowDialog();
                }
            }

            // The success dialog depends only on no attempted row failing, so it also appears when
            // no row was checked and nothing was sent.
            if (isSuccess)
            {
                frmDialog msg = new SyroTec.Common.frmDialog(Functions.GetString("resSendFaxSuccess"),
                    "", false, false, false, "OK", "", "");
                msg.ShowDialog();
            }
        }

        private void btnexit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
