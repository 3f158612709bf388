/*
 * A window for sending an exam upload link by email. The user fills in an EmailUploadModel bound
 * as the DataContext. On Send the fields are validated, the record is added or updated through
 * EmailUploadViewModel, and the external pqr call sends the link. A find panel searches earlier
 * records into the grid, and double-clicking a row loads that record back into the form.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using static MelbeMex.AppClass.PCLayoutINI;
using MelbeMex.PatientStudyCentric.StudyDataOp;
using MelbeMex.User_Control;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmUploadLink.xaml
    /// </summary>
    public partial class frmUploadLink : Window
    {
        /// <summary>
        /// Holds the emailUploads collection shown in the grid; its Search methods refresh that
        /// collection.
        /// </summary>
        internal EmailUploadViewModel euvm;
        /// <summary>
        /// The record being edited, which is replaced by any row the user double-clicks.
        /// </summary>
        internal EmailUploadModel eum;

        public frmUploadLink()
        {
            this.InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            this.euvm = new EmailUploadViewModel();
            this.eum = new EmailUploadModel();
            // The owner comes from settings and is marked locked for the new record.
            this.eum.Owner = settings.OWNER;
            this.eum.OwnerLocked = true;
            this.DataContext = this.eum;
            this.gridUpload.DataSource = this.euvm.emailUploads;
            // Resizing runs after InitializeComponent because the panels' children only exist once
            // the XAML is loaded.
            WindowUtilities.SetChildFontSize((Panel) this.mainGrid);
            WindowUtilities.SetChildFontSize((Panel) this.panelFind);
            this.txtDays.Text = "10";
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // An invalid handle ends the click silently, before any validation message is shown.
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return;

            // One error-styled dialog is reused for every validation message below; each failed
            // check shows it and stops.
            frmDialog frmDialog = new frmDialog();
            frmDialog.SetErrorInfo();

            // Validate Email
            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                frmDialog.SetLabel(string.Format(Functions.GetString(17), "Email"));
                frmDialog.ShowDialog();
                return;
            }
            else
            {
                if (!Functions.ValidateEmail(this.txtEmail.Text))
                {
                    frmDialog.SetLabel(Functions.GetString("resEmailErr"));
                    frmDialog.ShowDialog();
                    return;
                }
            }

            // Validate Name
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                frmDialog.SetLabel(string.Format(Functions.GetString(17), "Name"));
                frmDialog.ShowDialog();
                return;
            }

            // Validate Days
            int days = 0;
            if (string.IsNullOrEmpty(this.txtDays.Text))
            {
                frmDialog.SetLabel(string.Format(Functions.GetString(17), "Days"));
                frmDialog.ShowDialog();
                return;
            }
            else
            {
                // Text that is not a whole number gets the same message as an empty field.
                if (!int.TryParse(this.txtDays.Text, out days))
                {
                    frmDialog.SetLabel(string.Format(Functions.GetString(17), "Days"));
                    frmDialog.ShowDialog();
                    return;
                }
                else
                {
                    // Only the upper bound is enforced: 30 becomes 15, while 0 or a negative
                    // number is passed on unchanged.
                    if (days > 15) days = 15; // maximum value allowed
                }
            }

            // Validate Source
            if (string.IsNullOrEmpty(this.txtSource.Text))
            {
                frmDialog.SetLabel(string.Format(Functions.GetString(17), "Source"));
                frmDialog.ShowDialog();
                return;
            }

            // Now either Add or Update record
            if (!this.euvm.Search(this.eum))
            {
                string errorText = "";
                if (!this.euvm.Add(this.eum, out errorText))
                {
                    frmDialog.SetLabel("Error Adding New Database Record: " + errorText);
                    frmDialog.ShowDialog();
                    return;
                }
            }
            else
            {
                this.euvm.Update(this.eum);
            }

            // Everything is created now. Let PQR do the work
            uint ctx = 0;
            // The record is saved before this call, so it remains in the database even if sending
            // fails. A result above zero closes the window; anything else shows the failure dialog
            // and keeps the form open.
            if (SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_SendExamUploadLink(settings.Hhandle.GetHandle, this.eum.Owner, txtSource.Text, txtPrefix.Text, txtEmail.Text, txtName.Text, txtPhone.Text, days, ctx) > 0)
                this.Close();
            else
            {
                frmDialog = new frmDialog(Functions.GetString("resUploadLinkFail"));
                frmDialog.ShowDialog();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // All four filters are stripped of wildcard, space and quote characters before
            // searching.
            this.euvm.Search(this.eum.Owner,
                this.StripSQLChars(this.txtfindEmail.Text),
                this.StripSQLChars(this.txtfindName.Text),
                this.StripSQLChars(this.txtfindPhone.Text),
                this.StripSQLChars(this.txtfindInstitution.Text));

            // The grid is rebound and its font reapplied after the search.
            this.gridUpload.DataSource = this.euvm.emailUploads;
            this.gridUpload.FontSize = settings.Font_Size;
        }

        private void txtfindEmail_Search(object sender, RoutedEventArgs e)
        {
            // Searches by email alone, passing name and phone as empty strings and institution as
            // null; this handler does not rebind the grid.
            this.euvm.Search(this.eum.Owner, StripSQLChars(this.txtfindEmail.Text), "", "", null);
        }

        private void txtfindName_Search(object sender, RoutedEventArgs e)
        {
            this.euvm.Search(this.eum.Owner, "", this.StripSQLChars(this.txtfindName.Text), "", null);
        }

        private void txtfindPhone_Search(object sender, RoutedEventArgs e)
        {
            this.euvm.Search(this.eum.Owner, "", "", this.StripSQLChars(this.txtfindPhone.Text), null);
        }

        /// <summary>
        /// Removes asterisks, percent signs, spaces and single quotes, so "O'Neil %" becomes
        /// "ONeil" and "John Smith" becomes "JohnSmith"; null gives an empty string.
        /// </summary>
        private string StripSQLChars(string incoming)
        {
            if (string.IsNullOrEmpty(incoming)) return string.Empty;
            return incoming.Replace("*", "").Replace("%", "").Replace(" ", "").Replace("'", "");
        }

        /// <summary>
        /// Copies the double-clicked row's model into the form and, if the find panel is open,
        /// closes it by raising a Click on its hide button. Any exception is ignored.
        /// </summary>
        private void gridUpload_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataRecord activeRecord = (((XamDataGrid)sender).ActiveRecord) as DataRecord;
                if (activeRecord == null) return;
                EmailUploadModel incoming = (EmailUploadModel)activeRecord.DataItem;
                if (incoming != null)
                {
                    this.eum = incoming;
                    this.DataContext = this.eum;
                }

                if (this.panelFind.Visibility == Visibility.Visible)
                    this.btnhideFindEmail.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            catch { }
        }

        private void txtfindInstitution_Search(object sender, RoutedEventArgs e)
        {
            this.euvm.Search(this.eum.Owner, "", "", "",
                this.StripSQLChars(this.txtfindInstitution.Text));
        }
    }
}
