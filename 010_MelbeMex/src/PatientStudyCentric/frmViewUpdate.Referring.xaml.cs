/*
 * Backs the study view/update window's closing, navigation, source-ID and status rules, and the
 * pickers for referring and reading physicians. Five referring slots share one picker. Each add
 * handler sets SelectReferring and calls setupReferMD to bind the account grid. Activating a row
 * loads a ReferringRecord plus a deep-cloned baseline (ori_referRecord), and btnReferSave_Click
 * validates it through VerifyRefer before updating or inserting the account. btnReferOK_Click then
 * checks the NPI and raises the panel toggle's click, which copies the baseline into the slot and
 * rebuilds ViewUpdate.ReferID from referDic. On close, two settings are saved, the study lock is
 * released, handlers are detached and references dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

// Infragistics Libraries
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;

using SyroTec.Common;
using SyroTec.Utils;
using SyroTec.Settings;
using System.Web;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

using Image = System.Windows.Controls.Image;
using DataRow = System.Data.DataRow;
using cControl = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Label = System.Windows.Controls.Label;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmViewUpdate.xaml
    /// </summary>
    public partial class frmViewUpdate : Window
    {

       


        #region windows_gives_focus_to_the_previous_when_the_last_is_closed
        /// <summary>
        /// Order matters: the lock key is read from m_ViewUpdate, and the settings are read from
        /// numLinkHours and chkOpenStatus, before those handlers are detached and the references
        /// are set to null further down.
        /// </summary>
        private void frmViewUpdate_Closed(object sender, EventArgs e)
        {
            settings.LockingStudy.Remove(m_ViewUpdate.StudyKey);
            // The null-conditional operator passes a null string instead of throwing when the
            // masked box holds no value.
            ReadWriteINIfile.SaveSectionValue("Power List", "NumHours4LinkStudy", numLinkHours.maskedText.Value?.ToString(), m_INIpath);
            // IsChecked is a nullable bool, so reading Value needs the box to be true or false at
            // this point; the INI stores "1" or "0".
            ReadWriteINIfile.SaveSectionValue("Power List", "Order Status Only", chkOpenStatus.IsChecked.Value ? "1" : "0", m_INIpath);

            // It will allow other to modify if this was the last one user last modify
            AppClass.Common.CheckinMSLicense();
           
            // Handlers are detached before the study objects below are nulled, so a late
            // TextChanged cannot reach setNPI or ViewUpdate after they are gone.
            comboRef1.textArea.TextChanged -= comboRef1_TextChanged;
            comboRef2.textArea.TextChanged -= comboRef2_TextChanged;
            comboRef3.textArea.TextChanged -= comboRef3_TextChanged;
            comboRef4.textArea.TextChanged -= comboRef4_TextChanged;
            comboRef5.textArea.TextChanged -= comboRef5_TextChanged;
            txtReferID.textArea.TextChanged -= txtReferID_TextChanged;
            this.Loaded -= frmViewUpdate_Loaded;
            numLinkHours.ValueChangedEvent -= numLinkHours_ValueChanged;
            numLinkHours.Search -= numLinkHours_RefreshData;

            // Study data, records and collections are only dropped; the four data views further
            // down are disposed.
            m_ViewUpdate = null;
            ViewUpdate = null;
            splitStudy = null;
            m_JPEGObj = null;
            m_RecordRow = null;
            m_ReferRecord = null;
            referRecord = null;
            ori_referRecord = null;
            m_RecordCollection = null;
            
            // Each view is created only by its own setup path (m_ReferDV only once setupReferMD
            // has run), so any of them may still be null here.
            if (m_ReferDV != null) m_ReferDV.Dispose();
            if (m_SeriesDV != null) m_SeriesDV.Dispose();
            if (m_StudyLink != null) m_StudyLink.Dispose();
            if (m_OrderLink != null)  m_OrderLink.Dispose();
               
            Delegate.RemoveAll(GridWithConstFilterEvent, GridWithConstFilterEvent);
        }
        #endregion windows_gives_focus_to_the_previous_when_the_last_is_closed

        #region navViewUpdate_MouseDown
        private void navViewUpdate_MouseDown(object sender, MouseButtonEventArgs e)
        {

            try
            {

                // currentNavLabel must be set before ShowHideButton, because that method reads it
                // to decide whether navDelete shows.
                currentNavLabel = activeNavigationLabel.View;
                ShowHideButton(true);
                // Index -1 leaves both order filters with no selection.
                ComboOrderFilter.SelectedIndex = -1;
                ComboOrderFilterAssociate.SelectedIndex = -1;
                gridSeriesManagement.Visibility = Visibility.Hidden;
                m_OrderRec = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in navViewUpdate_MouseDown:" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// bshow drives Reset, Save and Save &amp; Close directly. The web and upload links need
        /// both their enable flag and bshow, so with IsWebLinkEnabled false the web link stays
        /// hidden even when bshow is true. navDelete ignores bshow and is hidden only while the
        /// Series page is current.
        /// </summary>
        private void ShowHideButton(bool bshow)
        {
            btnReset.Visibility = bshow? Visibility.Visible:Visibility.Hidden;
            btnSave.Visibility = bshow ? Visibility.Visible : Visibility.Hidden; 
            btnSaveClose.Visibility = bshow ? Visibility.Visible : Visibility.Hidden; 
            btnWebLink.Visibility = IsWebLinkEnabled && bshow? Visibility.Visible : Visibility.Hidden; 
            btnUploadLink.Visibility = IsUploadLinkEnabled && bshow? Visibility.Visible : Visibility.Hidden; 
            navDelete.Visibility = currentNavLabel != activeNavigationLabel.Series ? Visibility.Visible : Visibility.Hidden;
            
        }



        #region SourceIDChanges
        /// <summary>
        /// The first m_SourceLockNumber characters are locked. Any key with the caret inside that
        /// prefix is swallowed. Backspace exactly at the boundary is swallowed too, because it
        /// would delete the last locked character. With a lock of 4: caret 3 blocks every key,
        /// caret 4 blocks Backspace only, and caret 5 allows Backspace, which removes the character
        /// at index 4.
        /// </summary>
        private void txtSource_PreviewKeyDown(object sender, KeyEventArgs e)  //  Readonly part of SourceID cannot be changed
        {

            if (txtSource.CaretIndex < m_SourceLockNumber)
            {  
                e.Handled = true; 
                return;
            }

            if (e.Key == Key.Back)
                if (txtSource.CaretIndex == m_SourceLockNumber)
                {
                    e.Handled = true;
                    return;
                }
        }
        #endregion

        /// <summary>
        /// Returns true only when the status is 0 or one of the six statuses listed; any other
        /// status blocks modification.
        /// </summary>
        private bool ModifyAllowedCheck()
        {
            if (ViewUpdate.StatusID == 0 || ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.EXAMSCH || ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.ORDDEL ||
                ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.CEREATED || ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.EXAMARCHIV || 
                ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.EXAMCANCEL || ViewUpdate.StatusID == (uint)settings.EnumStudyStatus.EXAMDEL)
                return true;
            return false;
        }

        /// <summary>
        /// Gives the same answer as ModifyAllowedCheck, so study dates follow the same status rule.
        /// </summary>
        private bool AllowChangeStudyDate()
        {
            if (!ModifyAllowedCheck()) return false;
            return true;
        }



        /// <summary>
        /// Called by all five add handlers after SelectReferring is set. If the handle check fails,
        /// nothing is rebound. On success a new AcctMgrView supplies the referring accounts, and
        /// the grid opens on them.
        /// </summary>
        private void setupReferMD()
        {
            SyroTec.Logger.Instance.WriteToLogInformation("setupReferMD");
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10)) return;

            xamDataGrid_findRefphy.DataSource = null;

            txtfindReferring1Distribution.ItemsSource = settings.REFERMD_DISTRIBUTION; //add Distribution
            txtfindReferring1Language.ItemsSource = settings.REFERMD_LANG;
            txtfindReferring1ID.textArea.IsReadOnly = false;
            xamDataGrid_findRefphy.FontSize = settings.Font_Size;

            m_ReferDV = new AcctMgrView("", m_ViewUpdate.Owner,"").ReferringDV;
            xamDataGrid_findRefphy.DataSource = m_ReferDV;     //must cancel out binding otherwise it will crash


            // m_ReferMDExist is false until a grid row is activated (and again after Clear). In
            // that case a blank record is bound so a new account can be typed; otherwise the last
            // loaded record stays on the form.
            if (m_ReferMDExist == false)
            {
                referRecord = new ReferringRecord(null, m_owner);
                // The deep clone is a separate baseline: Save compares RefAccountID against it,
                // and OK and the panel toggle read from it.
                ori_referRecord = Functions.DeepClone<ReferringRecord>(referRecord);
                gridAddRefPhys.DataContext = referRecord;
            }

        }

        /// <summary>
        /// The five add handlers differ only in the slot they set. SelectReferring must be assigned
        /// before setupReferMD, because InitializeRecord reads it to find that slot's current
        /// physician.
        /// </summary>
        private void addReferMD1_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another referrring
        {
            SyroTec.Logger.Instance.WriteToLogInformation("add refer MD 1");
            try
            {
                SelectReferring = ReferEnum.refer1;
                setupReferMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate addReferMD_MouseDown error:" + ex.Message);
            }
        }

        private void addReferMD2_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another referrring
        {
            try
            {
                // Slot 2 is the one tied to the ordering physician when the ordering lock is
                // checked (see comboRef2_TextChanged).
                SelectReferring = ReferEnum.refer2;
                setupReferMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate addReferMD2_MouseDown error:" + ex.Message);
            }
        }

        private void addReferMD3_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another referrring
        {

            try
            {
                SelectReferring = ReferEnum.refer3;
                setupReferMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate addReferMD3_MouseDown error:" + ex.Message);
            }
        }

        private void addReferMD4_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another referrring
        {
            try
            {
                SelectReferring = ReferEnum.refer4;
                setupReferMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate addReferMD4_MouseDown error:" + ex.Message);
            }
        }


        private void addReferMD5_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another referrring
        {
            try
            {
                SelectReferring = ReferEnum.refer5;
                setupReferMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate addReferMD5_MouseDown error:" + ex.Message);
            }
        }


        #region xamDataGrid_findRefphy_InitializeRecord
        /// <summary>
        /// As each grid row is built, the row whose Name equals the physician now in the selected
        /// slot is made active, so the picker opens on that account. Slots 1 and 2 compare against
        /// ReferMD and Refer2MD, and slots 3 to 5 against refer3MD to refer5MD. Other record kinds
        /// are skipped.
        /// </summary>
        private void xamDataGrid_findRefphy_InitializeRecord(object sender, InitializeRecordEventArgs e)
        {
            try
            {
                if (e.Record is DataRecord)
                {
                    switch (SelectReferring)
                    {
                        case ReferEnum.refer1:
                            if (((e.Record as DataRecord).Cells["Name"].Value).Equals(ViewUpdate.ReferMD)) e.Record.IsActive = true;
                            break;
                        case ReferEnum.refer2:
                            if (((e.Record as DataRecord).Cells["Name"].Value).Equals(ViewUpdate.Refer2MD)) e.Record.IsActive = true;
                            break;
                        case ReferEnum.refer3:
                            if (((e.Record as DataRecord).Cells["Name"].Value).Equals(ViewUpdate.refer3MD)) e.Record.IsActive = true;
                            break;
                        case ReferEnum.refer4:
                            if (((e.Record as DataRecord).Cells["Name"].Value).Equals(ViewUpdate.refer4MD)) e.Record.IsActive = true;
                            break;
                        case ReferEnum.refer5:
                            if (((e.Record as DataRecord).Cells["Name"].Value).Equals(ViewUpdate.refer5MD)) e.Record.IsActive = true;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_findRefphy_InitializeRecord:" + ex.Message);
            }
        }

        #endregion

        #region xamDataGrid_findRefphy_RecordActived
        private void xamDataGrid_findRefphy_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                // The active record is read from the grid itself rather than from the event
                // arguments.
                m_ReferRecord = ((XamDataGrid)sender).ActiveRecord as DataRecord;

                // Only data rows load the form.
                if (m_ReferRecord.RecordType != RecordType.DataRecord) return;

                e.Record.IsSelected = true;
                DetailReferMDInfo();

                // From here Save updates this account instead of inserting, and setupReferMD keeps
                // this record bound.
                m_ReferMDExist = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_findRefphy_RecordActived:" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the form from the activated row. A fresh record and its deep-cloned baseline
        /// replace the previous pair, and the record is bound afterwards so the form shows the new
        /// values.
        /// </summary>
        private void DetailReferMDInfo()
        {

            referRecord = new ReferringRecord(m_ReferRecord, m_owner);
            ori_referRecord = Functions.DeepClone<ReferringRecord>(referRecord);
            gridAddRefPhys.DataContext = referRecord;  //must set datacontext after initializestr or clear str

            // Both boxes get the stored password, so they match each other in VerifyRefer, and
            // Save can tell an untouched password by comparing it with
            // ori_referRecord.RefPassword.
            txtfindReferring1pw.passwordArea.Password = referRecord.RefPassword;
            txtfindReferring1pw1.passwordArea.Password = referRecord.RefPassword;

            // The account ID and licence expiry inputs are hidden for an existing account; expiry
            // is only used when inserting.
            txtfindReferring1ID.Visibility = Visibility.Hidden;  //disable changing again
            lblReferID.Visibility = Visibility.Hidden;
            txtExpirydate.Visibility = Visibility.Hidden;
            lblExpirydate.Visibility = Visibility.Hidden;


        }

        /// <summary>
        /// Switches the form to insert mode: m_ReferMDExist goes false, the ID and expiry inputs
        /// reopen, and a blank record with empty password boxes is bound. ori_referRecord is left
        /// as it was, so OK still acts on the last selected or saved account.
        /// </summary>
        private void btnReferClear_Click(object sender, RoutedEventArgs e) // add new referring
        {
            m_ReferMDExist = false;
            txtfindReferring1ID.Visibility = Visibility.Visible;  //must open for input
            lblReferID.Visibility = Visibility.Visible;
            txtExpirydate.Visibility = Visibility.Visible;  //must open for input license expiry days
            lblExpirydate.Visibility = Visibility.Visible;
            referRecord = new ReferringRecord(null, m_owner);
            gridAddRefPhys.DataContext = referRecord;
            txtfindReferring1pw.passwordArea.Password = "";
            txtfindReferring1pw1.passwordArea.Password = "";

        }

        private void btnReferSave_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = "";

            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10)) return;
            
            // With strong passwords enforced and both boxes empty, fixed values are written into
            // the boxes before validation.
            if (string.IsNullOrEmpty(txtfindReferring1pw.passwordArea.Password) && 
                string.IsNullOrEmpty(txtfindReferring1pw1.passwordArea.Password) &&
                SyroTec.Settings.settings.EnforceStrongPassword)
            {
                txtfindReferring1pw.passwordArea.Password = "ChangeMe1!";
                txtfindReferring1pw1.passwordArea.Password = "ChangeMe2!";
            }
            
            // The duplicate-ID check always runs for a new account. For an existing account it
            // runs only when the ID was edited; for example, changing "A1" to "A2" checks "A2".
            bool checkExistingAcct = !m_ReferMDExist;
            if (referRecord.RefAccountID != ori_referRecord.RefAccountID) 
                checkExistingAcct = true;

            // changeNPI decides whether VerifyRefer looks for a duplicate NPI; it is cleared after
            // a successful save.
            var ret = VerifyRefer(txtfindReferring1pw.passwordArea.Password.Trim(), txtfindReferring1pw1.passwordArea.Password.Trim(), referRecord, 
                checkExistingAcct, changeNPI, out errorMessage);

            if (ret == ReferringPhysError.success)
            {
                // The boxes keep the typed text; only the stored value holds the encrypted form.
                // A password still as loaded from the account is already the stored, encrypted form.
                string storedPw = txtfindReferring1pw.passwordArea.Password;
                if (settings.bEncryptedPasswords && !(m_ReferMDExist && storedPw == ori_referRecord.RefPassword))
                {
                    storedPw = Functions.getEncryptedpw(txtfindReferring1pw.passwordArea.Password.Trim());
                }
                             
                // Research accounts skip the login prompt. Other account types show Authenticate,
                // and isLogin is read as soon as ShowThenBringForward returns.
                bool allowed = false;
                if (SyroTec.Settings.settings.Account_Type == (uint)EnumAccountTypes.RESEARCH)
                    allowed = true;
                else
                {
                    Authenticate password = new Authenticate(m_ViewUpdate.Owner);
                    ShowThenBringForward(password);

                    allowed = password.isLogin;
                }

                if (allowed)
                {             
                    // iIndex stays 0 unless a row is matched or inserted, and that is the row
                    // activated further down.
                    int iIndex = 0;
                    // The record written to the database carries storedPw, while the password
                    // boxes still show what was typed.
                    referRecord.RefPassword = storedPw;            
                    if (m_ReferMDExist)
                    {
                        if (AcctMgrView.UpdateAcctMgr(referRecord))
                        {
                            foreach (DataRow dr in m_ReferDV.Table.Rows)
                            {
                                // The grid row is matched on the text in the ID box, not on
                                // referRecord.RefAccountID.
                                if (dr["AccountID"].ToString().Equals(txtfindReferring1ID.Text.Trim()))
                                {
                                    dr["Name"] = referRecord.RefName;
                                    dr["Email"] = referRecord.RefEmail;
                                    dr["Telephone"] = referRecord.RefPhone;
                                    dr["Fax"] = referRecord.RefFax;
                                    dr["Pager"] = referRecord.RefCell;

                                    // The bracketed column names must match the table's columns
                                    // exactly, brackets included; otherwise the DataRow indexer
                                    // throws.
                                    dr["[Password]"] = storedPw.Trim();
                                    dr["[Owner]"] = referRecord.RefOwner;

                                    dr["Address1"] = referRecord.RefAddress1;
                                    dr["Address2"] = referRecord.RefAddress2;
                                    dr["City"] = referRecord.RefCity;
                                    dr["[State]"] = referRecord.RefState;
                                    dr["PostalCode"] = referRecord.RefZip;
                                    dr["[Language]"] = referRecord.RefLang;
                                    dr["Distribution"] = referRecord.RefDistribution;
                                    dr["Specialty"] = referRecord.RefSpecialty;
                                    dr["NPI"] = referRecord.RefNPI;
                                    iIndex = m_ReferDV.Table.Rows.IndexOf(dr);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty expiry box keeps the 30-day default, "90" gives 90, and text
                        // such as "abc" shows the error and stops before anything is inserted.
                        string lStrExpiry = txtExpirydate.Text;
                        int days = 30;
                        if (!string.IsNullOrEmpty(lStrExpiry) && !int.TryParse(lStrExpiry, out days))
                        {
                            setErrorLabel(Visibility.Visible, "License expiry days must be integer.");
                            return;
                        }
                        if (AcctMgrView.InsertAcctMgr(referRecord, days))
                        {
                            // The new row uses the same fields as the update path plus AccountID,
                            // so the grid shows the account without a reload.
                            System.Data.DataRow newRow = m_ReferDV.Table.NewRow();
                            newRow["AccountID"] = referRecord.RefAccountID;
                            newRow["Name"] = referRecord.RefName;
                            newRow["Email"] = referRecord.RefEmail;
                            newRow["Telephone"] = referRecord.RefPhone;
                            newRow["Fax"] = referRecord.RefFax;
                            newRow["Pager"] = referRecord.RefCell;

                            newRow["[Password]"] = storedPw.Trim();
                            newRow["[Owner]"] = referRecord.RefOwner;

                            newRow["Address1"] = referRecord.RefAddress1;
                            newRow["Address2"] = referRecord.RefAddress2;
                            newRow["City"] = referRecord.RefCity;
                            newRow["[State]"] = referRecord.RefState;
                            newRow["PostalCode"] = referRecord.RefZip;
                            newRow["[Language]"] = referRecord.RefLang;
                            newRow["Distribution"] = referRecord.RefDistribution;
                            newRow["Specialty"] = referRecord.RefSpecialty;
                            newRow["NPI"] = referRecord.RefNPI;
                            m_ReferDV.Table.Rows.Add(newRow);
                            iIndex = m_ReferDV.Table.Rows.IndexOf(newRow);

                        }
                        else
                        {
                            // InsertAcctMgr has already shown resInsertAcctMgrFailed.
                            return;
                        }
                    }

                    // Activates the saved row and scrolls it into view.
                    xamDataGrid_findRefphy.GetRecordFromDataItem(m_ReferDV.Table.Rows[iIndex], false).IsActive = true;
                    xamDataGrid_findRefphy.BringRecordIntoView(xamDataGrid_findRefphy.GetRecordFromDataItem(m_ReferDV.Table.Rows[iIndex], false));

                    // After this, the baseline is the same object as the bound record, not a copy,
                    // so later form edits also appear in ori_referRecord until the next load.
                    ori_referRecord = referRecord;
                    setErrorLabel(Visibility.Collapsed, "");
                    changeNPI = false;

                }
            }
            else
                setErrorLabel(Visibility.Visible, errorMessage);
        }

       

        /// <summary>
        /// Collapsed with empty content hides the label; Visible shows the message.
        /// </summary>
        private void setErrorLabel(Visibility v, string content)
        {
            lblRefError.Visibility = v;
            lblRefError.Content = content;
        }

        /// <summary>
        /// Static check run in a fixed order, returning the first failure with its message. The
        /// order is: account ID, name and owner (each compared with the empty string), both
        /// passwords through ValidatePasswords, a present and valid email, a non-empty NPI, then
        /// the duplicate checks the caller asked for. If the name is empty and the email is also
        /// bad, only the name error is returned.
        /// </summary>
        public static ReferringPhysError VerifyRefer(string pw, string pw1, ReferringRecord inputRecord, bool checkExistingAcct, bool checkNPI,
            out string errorMessage)
        {
            errorMessage = "";
            if (inputRecord.RefAccountID == "")
            {
                errorMessage = String.Format(Functions.GetString(EnumMessages.REQUIRED), "Account ID");
                return ReferringPhysError.accountid;
            }
            if (inputRecord.RefName == "")
            {
                errorMessage = String.Format(Functions.GetString(EnumMessages.REQUIRED), "Name");
                return ReferringPhysError.name;
            }
            if (inputRecord.RefOwner == "")
            {
                errorMessage = String.Format(Functions.GetString(EnumMessages.REQUIRED), "Owner");
                return ReferringPhysError.owner;
            }
            string passwordError = AppClass.Common.ValidatePasswords(SyroTec.Settings.settings.EnforceStrongPassword, null, pw, pw1);
            if (!String.IsNullOrEmpty(passwordError))
            {
                errorMessage = passwordError;
                return ReferringPhysError.password;
            }

            string lStrEmail = inputRecord.RefEmail;
            if (string.IsNullOrEmpty(lStrEmail) || !Functions.ValidateEmail(lStrEmail))
            {
                errorMessage = Functions.GetString("resEmailErr");
                return ReferringPhysError.email;

            }
            if (String.IsNullOrEmpty(inputRecord.RefNPI))
            {
                errorMessage = String.Format(Functions.GetString(EnumMessages.REQUIRED), "NPI");
                return ReferringPhysError.npi;
            }

            if (checkExistingAcct)
            {
                var iRefNum = AcctMgrView.GetRefNumber(inputRecord.RefAccountID);
                // A result above 0, or exactly -1, counts as an existing account; 0 and any other
                // negative value let the check pass.
                if (iRefNum > 0 || iRefNum == -1)
                {
                    errorMessage = Functions.GetString("resAccIDExist"); ;
                    return ReferringPhysError.dupaccountid;
                }
            }
         
            string lStrReferIDexits = "";
            // When a physician with the same NPI and owner exists, the user decides: No returns
            // dupnpi with the prompt text, and Yes carries on to success.
            if (checkNPI && OrderCentric.OrdersData.IsDuplicateRefPhyExist(inputRecord.RefNPI, inputRecord.RefOwner, ref lStrReferIDexits))
            {
                string msg = Functions.GetString("resOrdrAddPhysExistsErr");
                if (OrderCentric.Utils.ShowYesNo(msg, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    errorMessage = msg;
                    return ReferringPhysError.dupnpi;
                }
            }
            return ReferringPhysError.success;
        }

        /// <summary>
        /// Checks ori_referRecord, the last selected or saved account, not the unsaved form. Its
        /// NPI must be non-empty and must not already fill another slot. For example, with slot 1
        /// "111" and slot 2 "222", picking "111" for slot 2 is refused, but picking "222" again for
        /// slot 2 is allowed. m_ReferOK is the flag that lets the toggle handler copy the
        /// selection.
        /// </summary>
        private void btnReferOK_Click(object sender, RoutedEventArgs e)
        {
            m_ReferOK = true;
            if (string.IsNullOrEmpty(ori_referRecord.RefNPI))
            {
                m_ReferOK = false;
                setErrorLabel(Visibility.Visible, "Please select another account with NPI");
                return;
            }
            if (referDic.ContainsValue(ori_referRecord.RefNPI) && !referDic[(int)SelectReferring].Equals(ori_referRecord.RefNPI))
            {
                m_ReferOK = false;
                setErrorLabel(Visibility.Visible, "Please select another account with different NPI");
                return;
            }

            // Unchecking the toggle and raising its Click runs btnhideHeaderFindReferring_Click,
            // which applies the selection.
            this.btnhideHeaderFindReferring.IsChecked = false;
            this.btnhideHeaderFindReferring.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)); //24 size font has problem
        }


  

        /// <summary>
        /// Copies the chosen account into the selected slot only when the panel is being closed and
        /// OK succeeded. Slot 1 fills its visible phone, fax and email boxes and the account ID.
        /// Slots 2 to 5 set ViewUpdate's email and phone, and slot 2 also sets m_ReferMD2Changed.
        /// Every slot records its NPI in referDic.
        /// </summary>
        private void btnhideHeaderFindReferring_Click(object sender, RoutedEventArgs e)
        {
            if (ori_referRecord == null) return;

            if (btnhideHeaderFindReferring.IsChecked == false && m_ReferOK)
            {
                switch (SelectReferring)
                {
                    case ReferEnum.refer1:
                        comboRef1.Text = ori_referRecord.RefName;
                        txtRef1Phone.Text = ori_referRecord.RefPhone;
                        txtRef1Fax.Text = ori_referRecord.RefFax;
                        txtRef1Email.Text = ori_referRecord.RefEmail;
                        ViewUpdate.refer1AcctID = ori_referRecord.RefAccountID;
                        ViewUpdate.Refer1Phone = ori_referRecord.RefPhone;
                        referDic[(int)SelectReferring] = ori_referRecord.RefNPI;
                        break;

                    case ReferEnum.refer2:
                        comboRef2.Text = ori_referRecord.RefName;
                        referDic[(int)SelectReferring] = ori_referRecord.RefNPI;
                        ViewUpdate.Refer2Email = ori_referRecord.RefEmail;
                        ViewUpdate.Refer2Phone = ori_referRecord.RefPhone;
                        m_ReferMD2Changed = true;
                        break;

                    case ReferEnum.refer3:
                        comboRef3.Text = ori_referRecord.RefName;
                        referDic[(int)SelectReferring] = ori_referRecord.RefNPI;
                        ViewUpdate.Refer3Email = ori_referRecord.RefEmail;
                        ViewUpdate.Refer3Phone = ori_referRecord.RefPhone;
                        break;

                    case ReferEnum.refer4:
                        comboRef4.Text = ori_referRecord.RefName;
                        referDic[(int)SelectReferring] = ori_referRecord.RefNPI;
                        ViewUpdate.Refer4Email = ori_referRecord.RefEmail;
                        ViewUpdate.Refer4Phone = ori_referRecord.RefPhone;
                        break;

                    case ReferEnum.refer5:
                        comboRef5.Text = ori_referRecord.RefName;
                        referDic[(int)SelectReferring] = ori_referRecord.RefNPI;
                        ViewUpdate.Refer5Email = ori_referRecord.RefEmail;
                        ViewUpdate.Refer5Phone = ori_referRecord.RefPhone;
                        break;

                    default: break;
                }
                // ReferID is rebuilt from all five slots after any change, not just the edited
                // one.
                ViewUpdate.ReferID = setNPI();
            }
        }

        /// <summary>
        /// Joins slots 1 through n with "|", where n is the highest of slots 2 to 5 that holds an
        /// NPI. Slot 1 is always included, and gaps stay as empty segments. For example, {1:"A",
        /// 3:"C"} gives "A||C", {2:"B"} alone gives "|B", and all slots empty give "".
        /// </summary>
        private string setNPI()
        {
            string newReferID = string.Empty;

            if (string.IsNullOrEmpty(referDic[2]) && string.IsNullOrEmpty(referDic[3])
                && string.IsNullOrEmpty(referDic[4]) && string.IsNullOrEmpty(referDic[5]))
            {
                newReferID = referDic[1];
            }

            else if (string.IsNullOrEmpty(referDic[3]) && string.IsNullOrEmpty(referDic[4]) && string.IsNullOrEmpty(referDic[5]))
            {
                newReferID = referDic[1] + "|" + referDic[2];
            }
            else if (string.IsNullOrEmpty(referDic[4]) && string.IsNullOrEmpty(referDic[5]))
            {
                newReferID = referDic[1] + "|" + referDic[2] + "|" + referDic[3];
            }
            else if (string.IsNullOrEmpty(referDic[5]))
            {
                newReferID = referDic[1] + "|" + referDic[2] + "|" + referDic[3] + "|" + referDic[4];
            }
            else newReferID = referDic[1] + "|" + referDic[2] + "|" + referDic[3] + "|" + referDic[4] + "|" + referDic[5];

            return newReferID;
        }

        /// <summary>
        /// Clearing slot 1's name wipes its phone, fax, email and account ID, and drops its NPI
        /// from ReferID; non-empty edits change nothing here.
        /// </summary>
        private void comboRef1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (comboRef1.textArea.Text == "")
            {
                ViewUpdate.Refer1Phone = "";
                ViewUpdate.Refer1Fax = "";
                ViewUpdate.Refer1Email = "";
                ViewUpdate.refer1AcctID = "";
                referDic[1] = "";
                ViewUpdate.ReferID = setNPI();
                return;
            }
        }

        private void comboRef2_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty name drops slot 2's NPI from ReferID.
            if (comboRef2.textArea.Text == "")
            {
                referDic[2] = "";
                ViewUpdate.ReferID = setNPI();
                return;
            }
            // With the ordering lock on, the typed name also becomes Refer2MD and the ordering
            // physician, with blanks allowed; IsChecked.Value needs the lock to be true or false.
            if (btnOrderingLock.IsChecked.Value)
            {
                ViewUpdate.allowOrderMDBlanks = true;
                ViewUpdate.Refer2MD = comboRef2.Text;
                ViewUpdate.OrderPhysician = comboRef2.Text;
            }

        }

        /// <summary>
        /// Slots 3 to 5 only drop their NPI when cleared; their stored email and phone are left in
        /// place.
        /// </summary>
        private void comboRef3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (comboRef3.textArea.Text == "")
            {
                referDic[3] = "";
                ViewUpdate.ReferID = setNPI();
            }
        }

        private void comboRef4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (comboRef4.textArea.Text == "")
            {
                referDic[4] = "";
                ViewUpdate.ReferID = setNPI();
            }
        }

        private void comboRef5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (comboRef5.textArea.Text == "")
            {
                referDic[5] = "";
                ViewUpdate.ReferID = setNPI();
            }
        }

        /// <summary>
        /// Clearing the refer ID box blanks the name of each slot that held an NPI, then empties
        /// all five NPIs. The name checks must come before the loop, because the loop empties
        /// referDic.
        /// </summary>
        private void txtReferID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtReferID.textArea.Text == "")
            {
                if (referDic[(int)ReferEnum.refer1] != "") ViewUpdate.ReferMD = "";
                if (referDic[(int)ReferEnum.refer2] != "") ViewUpdate.Refer2MD = "";
                if (referDic[(int)ReferEnum.refer3] != "") ViewUpdate.refer3MD = "";
                if (referDic[(int)ReferEnum.refer4] != "") ViewUpdate.refer4MD = "";
                if (referDic[(int)ReferEnum.refer5] != "") ViewUpdate.refer5MD = "";
                for (int i = 1; i <= 5; i++) referDic[i] = "";
            }
        }
  

        /// <summary>
        /// The clicked label decides which reading field setupReadingMD edits.
        /// </summary>
        private void ReadingMD_MouseDown(object sender, MouseButtonEventArgs e) //Choose or add another Reading
        {
            try
            {
                m_ClickedReadingLabel = sender as Label;
                setupReadingMD();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ReaderMD_MouseDown error:" + ex.Message);
            }
        }

        /// <summary>
        /// The grid is emptied before the handle check, so a failed check leaves it blank. The
        /// current value for the clicked label is split on TILDE into m_selReadings. The main
        /// reading label allows up to two accounts, and each ReaderID label allows one. Any other
        /// sender returns without loading data.
        /// </summary>
        private void setupReadingMD()
        {
            xamDataGrid_findReadphy.DataSource = null;
            xamDataGrid_findReadphy.FontSize = settings.Font_Size;

            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null, 10)) return;

            // Without the reset, a label whose value is empty would inherit the previous label's
            // selections.
            m_selReadings = null;    // clear out  this is important
            if (m_ClickedReadingLabel == ReadingMD)
            {
                if (!string.IsNullOrEmpty(ViewUpdate.ReadingMD)) 
                    m_selReadings = ViewUpdate.ReadingMD.Split(TILDE);
                 statText.Content = "Select up to 2 accounts.";
            }
            else if (m_ClickedReadingLabel == AddReadingMD)
            {
                if (!string.IsNullOrEmpty(ViewUpdate.ReaderID)) 
                    m_selReadings = ViewUpdate.ReaderID.Split(TILDE);
                statText.Content = "Select an account for ReaderID.";
            }
            else if (m_ClickedReadingLabel == AddReadingMD2)
            {
                if (!string.IsNullOrEmpty(ViewUpdate.ReaderID2)) 
                    m_selReadings = ViewUpdate.ReaderID2.Split(TILDE);
                statText.Content = "Select an account for ReaderID2.";
            }
            else return;

            System.Data.DataTable dt = AcctMgrView.GetReadingMDTable(ViewUpdate.Owner);
            // A null table shows the invalid-handle dialog and leaves the grid empty.
            if (dt == null)
            {
                frmDialog temp = new frmDialog(Functions.GetString("resInvalidHandle"), "", false, false, false, "OK");
                ShowThenBringForward(temp);
                return;
            }
            // An empty filter and sort with CurrentRows shows every current row unfiltered.
            this.xamDataGrid_findReadphy.DataSource = new DataView(dt, string.Empty, string.Empty, DataViewRowState.CurrentRows); 
        }

        

    }
}
