/*
 * Code-behind handlers for the study window. They export the audit grid to CSV and open it in
 * Excel. They delete a study: its stored objects, then its database record, then its order links,
 * and optionally the patient. They link the study to orders found in a time window, open web-link
 * and upload-link dialogs, and enable or lock controls from the account's rights. m_ViewUpdate
 * holds the loaded study, and ViewUpdate is the copy bound to LayoutRoot that the user edits.
 * SetLinkedOrderData fills m_StudyLink and m_OrderLink, which btnlink_Click later reads and
 * updates. CheckRightsAndLockStudy decides the lock state through LockStudy, which also clears
 * m_IsUnlocked.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using MelbeMex.AppClass;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.HelpViewer;
using SyroTec.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static SyroTec.Utils.JalmetixQRC;
using static SyroTec.Utils.JalmetixQRC.Structs;
using Common = SyroTec.Common;
using MessageBox = System.Windows.MessageBox;
using Style = System.Windows.Style;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmViewUpdate.xaml
    /// </summary>
    public partial class frmViewUpdate : Window
    {
        #region Delete Report
        /// <summary>
        /// Writes the audit grid plus a patient and study header to a CSV file the user chooses,
        /// then tries to open that file in Excel. A failure to start Excel is caught separately, so
        /// the CSV stays saved even when Excel is missing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string savedfile = "";
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "csv files (*.csv)|*.csv";
            // Cancelling the dialog, or getting an empty file name, leaves the handler before any
            // file is written.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.FileName.Length > 0)
            {
                savedfile = dlg.FileName;
            }
            else
                return;
            BringForward();
            try
            {
                // The grid is bound to a DataView, so the rows are read from its underlying table.
                // Any sorting or filtering in the view is therefore not applied to the export.
                DataTable dt = (this.xamDataGrid_AuditList.DataSource as DataView).Table;
                StringBuilder sb = new StringBuilder();


                sb.Append("Patient Name:");
                sb.Append(",");
                // The name is joined with carets, as first^MI^last. The middle part is dropped
                // when MI is empty, so "Ann", "", "Lee" gives "Ann^Lee".
                string patientname = m_ViewUpdate.Firstname + ((string.IsNullOrEmpty(m_ViewUpdate.MI)) ? "" : "^" + m_ViewUpdate.MI) + "^" + m_ViewUpdate.Lastname;
                sb.Append(patientname);
                sb.Append(",");
                sb.Append("MRN:");
                sb.Append(",");
                // Wrapping a value as ="..." makes Excel read it as a text formula. This keeps
                // leading zeros and stops identifiers or dates from being turned into numbers.
                sb.AppendFormat("=\"{0}\"", m_ViewUpdate.MRN);
                sb.Append(",");
                sb.Append("Sex:");
                sb.Append(",");
                sb.Append(m_ViewUpdate.Sex);
                sb.Append(",");
                sb.Append("DOB:");
                sb.Append(",");
                sb.AppendFormat("=\"{0}\"", Common.Functions.GetDateUserFormatted(m_ViewUpdate.BirthDate));

                // The header takes two CSV lines, patient fields and then study fields, followed
                // by a blank line before the column headings.
                sb.Append("\r\n");
                sb.Append("Study Date:");
                sb.Append(",");

                sb.AppendFormat("=\"{0}\"", Common.Functions.GetDateTimeFormat(SyroTec.Settings.settings.DateFormatIndex, SyroTec.Settings.settings.TimeFormatIndex, m_ViewUpdate.StudyDate, MelbeMex.AppClass.PCLayoutINI.Appearance.Instance.m_isMilitaryTime));
                sb.Append(",");
                sb.Append("Owner:");
                sb.Append(",");
                sb.Append(m_ViewUpdate.Owner);
                sb.Append(",");
                sb.Append("SUID:");
                sb.Append(",");
                sb.AppendFormat("=\"{0}\"", m_ViewUpdate.UID);
                sb.Append(",");
                sb.Append("Acc:");
                sb.Append(",");
                sb.AppendFormat("=\"{0}\"", m_ViewUpdate.Accession);
                sb.Append("\r\n");
                sb.Append("\r\n");

                string[] headers = { "Date Time", "Operation", "Account ID",
                                     "Client IP", "Remarks" };
                // Only the first five table columns are exported, by position, so the table's
                // column order must match these five headings.
                int colCount = headers.Length;
                for (int i = 0; i < colCount; i++)
                {

                    sb.Append(headers[i]);
                    if (i < colCount - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("\r\n");
                // Now write all the rows.

                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < colCount; i++)
                    {
                        // A null cell leaves the field empty, but the comma is still written, so
                        // later columns stay aligned.
                        if (!Convert.IsDBNull(dr[i]))
                        {
                            sb.AppendFormat("=\"{0}\"", dr[i].ToString());
                        }
                        if (i < colCount - 1)
                        {
                            sb.Append(",");
                        }
                    }
                    sb.Append("\r\n");
                }
                // The false argument overwrites any existing file rather than appending to it.
                using (StreamWriter sw = new StreamWriter(savedfile, false))
                {
                    sw.Write(sb.ToString());
                    sw.Close();
                }

                try
                {
                    // Creates an Excel application instance through COM by its class ID and casts
                    // it to the interop Application type.
                    Microsoft.Office.Interop.Excel.Application excel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    object misValue = System.Reflection.Missing.Value;
                    // Opens the saved file as comma-delimited text with no text qualifier.
                    excel.Workbooks.OpenText(savedfile, misValue, 3, Microsoft.Office.Interop.Excel.XlTextParsingType.xlDelimited, Microsoft.Office.Interop.Excel.XlTextQualifier.xlTextQualifierNone, misValue, misValue, misValue, true);
                    excel.Visible = true;
                    // Only this process's COM reference is released; Excel stays open and visible
                    // for the user.
                    Marshal.FinalReleaseComObject(excel);
                }
                catch (Exception)
                {
                    MessageBox.Show("MS Excel not found");
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("Error in exporting audit trail to csv file:" + exp.Message);
            }
        }        

        /// <summary>
        /// Deletes the current study after the user confirms. Step one removes its stored objects,
        /// and step two removes its database record and then handles the linked orders and the
        /// patient record.
        /// </summary>
        private void navDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                currentNavLabel = activeNavigationLabel.Delete;
                ShowHideButton(false);

                // Prompt
                frmDialog fd = new frmDialog(Common.Functions.GetString("resDeleteStudyQs2") + "\r\n Patient ID: " + m_ViewUpdate.MRN + "\r\n Name: " + m_ViewUpdate.Fullname + "\r\n Sex: " + m_ViewUpdate.Sex
                        + "\r\n Description: " + m_ViewUpdate.DESC + "\r\n Accession: " + m_ViewUpdate.Accession + "\r\n ", "", false,
                        false, true, "Yes", "No");
                // Any answer other than Yes ends the handler here, and nothing is deleted.
                ShowThenBringForward(fd);
				
                if(!fd.IsOK)
                {                                        
                    return;
                }

                bool bIfSuccess = true;

                //Step 1) Delete all of the images 
                int nCount = 0;
                // If the handle check fails, the handler returns with the window still open and
                // nothing deleted.
                if(!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10))
                {
                    return;
                }

                using (new WaitCursor())
                {
                    // The file listing is used only for its count. Objects are deleted only when
                    // the study has files, and the returned list is freed in every case.
                    IntPtr objPtr = ExternFunctions.pqr_ListStudyFiles(SyroTec.Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate, ref nCount);
                    if(nCount > 0)
                    {
                        int nRet = ExternFunctions.pqr_DeleteStudyObject(SyroTec.Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate, "DeleteAllObjects");
                        if (nRet == 0)
                            Logger.Instance.WriteToLogInformation("Delete Study All OBJECTS success");
                        else
                        {
                            Logger.Instance.WriteToLogInformation("Delete Study ALL OBJECTS Failed");
                            bIfSuccess = false;
                        }
                        // A failed object delete shows an error but does not stop step two, so the
                        // database record is still removed.
                        if (!bIfSuccess)
                        {
                            fd = new frmDialog(Common.Functions.GetString("resDeleteStudyErr"), "", false, false, false, "OK", "");
                            ShowThenBringForward(fd);
                        }
                    }
                    ExternFunctions.pqr_FreeStudyList(objPtr);    
                }                                

                //Step 2) Then delete the link study info

                if(!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10))
                {
                    return;
                }
                string[] linksid = { "Study" };
                string linkentity = "prdatabase";
                // A return value of 0 means the study record was deleted. Any other value shows
                // the error dialog, and the window still closes afterwards.
                int nRes = ExternFunctions.pqr_smgdb_DeleteStudy(SyroTec.Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID);
                if (nRes == 0)
                {               
                    string[] linkwhid = { "Owner", "MRN" };
                    string[] linkwhinfo = { Common.Functions.AddQuote(m_ViewUpdate.Owner), Common.Functions.AddQuote(m_ViewUpdate.MRN) };
                    // LinkedOrders is a comma-separated list of order ids. Passing an empty UID to
                    // UpdateOrderUID detaches each of those orders from the deleted study.
                    if (!string.IsNullOrEmpty(m_ViewUpdate.LinkedOrders))
                    {
                        string[] arrOrder = m_ViewUpdate.LinkedOrders.Split(',');
                        foreach (string s in arrOrder)
                        {
                            OrderOp.UpdateOrderUID(s, m_ViewUpdate.Accession, "", m_ViewUpdate.Owner, Dispatcher);
                        }
                    }
                    // Counts the remaining Study rows in prdatabase for the same owner and quoted
                    // MRN. Only when none remain is the user offered removal of the patient
                    // record.
                    if (Common.SQL.Select_Stmt_Count(linksid, linkentity, linkwhid, linkwhinfo, "") == 0)
                    {
                        //No Studies available for the patient. so delete patient
                        fd = new frmDialog(Common.Functions.GetString("resDeleteStudyOK") + "\r\nPATIENT ID: " + m_ViewUpdate.MRN +
                                "\r\n NAME: " + m_ViewUpdate.Fullname + "\r\n GENDER: " + m_ViewUpdate.Sex + "\r\n DOB: " + m_ViewUpdate.DOB +
                                "\r\n STUDY: " + m_ViewUpdate.DESC + "\r\n ACCESSION: " + m_ViewUpdate.Accession + "\r\n " +
                                "No More Studies Available for the Patient\r\nDo You Want To Delete Patient Record?", "", false, false, true, "Yes", "No");
                        ShowThenBringForward(fd);

                        if (fd.IsOK)
                        {
                            ExternFunctions.pqr_smgdb_DeletePatient(SyroTec.Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.MRN);
                        }
                    }

                    fd = new frmDialog(Common.Functions.GetString("resDeleteStudyOK"), "", false, false, false, "OK", "");
                    ShowThenBringForward(fd);
                    // Quotes, apostrophes and semicolons become spaces, and the text is cut to 49
                    // characters. For example, "Study Delete MRN=" takes 17 characters, leaving 32
                    // for the MRN, the ACC label and the accession.
                    string eventMsg = string.Format("Study Delete MRN={0} ACC={1}", m_ViewUpdate.MRN, m_ViewUpdate.Accession).Replace("\"", " ").Replace("'", " ").Replace(";", " ");
                    if (eventMsg.Length > 49)
                        eventMsg = eventMsg.Substring(0, 49);
                    AppClass.Common.AuditEvent(10 /*Delete Study */, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate.ToString(), eventMsg, m_ViewUpdate.Owner);
                    
                    // Clearing MRN and Fullname on the bound copy comes before the refresh event,
                    // so listeners receive a record that no longer names the patient.
                    this.ViewUpdate.MRN = "";
                    this.ViewUpdate.Fullname = "";

                    //Content refresh
                    if (GridWithConstFilterEvent != null)
                        GridWithConstFilterEvent(this.ViewUpdate);

                }
                else
                {
                    fd = new frmDialog(Common.Functions.GetString("resDeleteStudyEr"), "", false, false, false, "OK", "");
                    ShowThenBringForward(fd);
                }
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate navDelete_MouseDown error:" + ex.Message);
            }
        }

        #endregion

        #region Order Records

        /// <summary>
        /// Switches the window to the link view. It clears the data sources and filter selections
        /// of the other views' grids, shows the series management grid and loads the candidate
        /// studies and orders.
        /// </summary>
        private void navLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                currentNavLabel = activeNavigationLabel.Link;
                xamDataGrid_SeriesList.DataSource = null;
                xamDataGrid_OrderList_Associate.DataSource = null;
                xamDataGrid_OrderList.DataSource = null;

                xamDataGrid_AuditList.DataSource = null;
                xamDataGrid_findRefphy.DataSource = null;
                ComboOrderFilter.SelectedIndex = -1;
                ComboOrderFilterAssociate.SelectedIndex = -1;
                gridSeriesManagement.Visibility = System.Windows.Visibility.Visible;
                ShowHideButton(false);

                xamDataGrid_LinkStudy_Orders.FontSize = SyroTec.Settings.settings.Font_Size;
                xamDataGrid_LinkStudy.FontSize = SyroTec.Settings.settings.Font_Size;
                SetLinkedOrderData();
                m_OrderRec = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Viewupdate navLink_MouseDown error", ex);
            }

        }

        /// <summary>
        /// Builds the link search window around the study time. It runs NumHoursLink hours before
        /// to 48 hours after. With NumHoursLink 24 and a study at 10:00, the window runs from 10:00
        /// the day before to 10:00 two days later. Note that the constructor takes toDate before
        /// fromDate.
        /// </summary>
        private void SetLinkedOrderData()
        {
            DateTime toDate = m_ViewUpdate.StudyDateTime.AddHours(48);
            DateTime fromDate = m_ViewUpdate.StudyDateTime.AddHours(-MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.NumHoursLink);
            LinkStudyModel linkmodel = new LinkStudyModel(m_ViewUpdate.MRN, m_ViewUpdate.UID, m_ViewUpdate.Owner, toDate, fromDate);
            // These two tables are kept in fields because btnlink_Click later reads their Linked
            // checkboxes and writes back the order column.
            m_StudyLink = linkmodel.LinkStudyTable();
            xamDataGrid_LinkStudy.DataSource = m_StudyLink;
            m_OrderLink = linkmodel.LinkOrderTable();
            xamDataGrid_LinkStudy_Orders.DataSource = m_OrderLink;

        }

        /// <summary>
        /// Keeps the current study linked. When the Linked cell of the row whose UID matches this
        /// study is edited, the editor value is forced back to true.
        /// </summary>
        void xamDataGrid_LinkStudy_CellChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellChangedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.DataRecord dr = (Infragistics.Windows.DataPresenter.DataRecord)e.Cell.Record;

            if (dr == null || dr.Cells == null)
            {
                return;
            }

            if (e.Cell.Field.Name == "Linked")
            {
                if ((dr.Cells["UID"].Value).ToString().Equals(ViewUpdate.UID))
                    e.Editor.Value = true;
            }
        }
        #endregion

        #region Event Handlers



        /// <summary>
        /// Applies the Linked checkboxes. All checked orders are joined into one list that is
        /// written to every checked study, and the first checked order becomes the order whose UID
        /// and status are updated.
        /// </summary>
        private void btnlink_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                frmDialog fd;
                using (new WaitCursor())
                {
                    string orders = "";
                    string order_uid = "";
                    string accessionNum = "";

                    string linkedorders = "";
                    string ownerAE = "";
                    // For each checked order row, the first one sets orders, order_uid and
                    // accessionNum. Every checked row adds to linkedorders, and ownerAE ends up
                    // with the owner of the last checked row. Checking orders A and B gives
                    // linkedorders "A,B" and orders "A".
                    foreach (DataRow dr in m_OrderLink.Table.Rows)
                    {
                        if (Convert.ToBoolean(dr["Linked"]))
                        {
                            if (string.IsNullOrEmpty(orders))
                            {
                                orders = dr["order"].ToString();
                                order_uid = dr["UID"].ToString();
                                accessionNum = dr["accession"].ToString();
                            }
                            if (string.IsNullOrEmpty(linkedorders))
                            {
                                linkedorders = dr["order"].ToString();
                            }
                            else
                            {
                                linkedorders = linkedorders + "," + dr["order"].ToString();
                            }
                            ownerAE = dr["owner"].ToString();
                        }
                    }
                    bool isDiffUID = false;
                    // Writes each checked study's record through UpdateStudyStatus. The study's
                    // order column is overwritten with the full linked list first, so the struct
                    // carries it.
                    foreach (DataRow dr in m_StudyLink.Table.Rows)
                    {
                        if (Convert.ToBoolean(dr["Linked"]))
                        {
                            //if the linked study's uniqueID differs from order uid,
                            //then attach the current linked study as the order's current study
                            dr["order"] = linkedorders;
                            string studyuid = dr["UID"].ToString().Trim();
                            // Date and time are packed as integers for the struct. A study at
                            // 14:05:09 gives iStudyTime 140509, and the date is packed the same
                            // way as yyyyMMdd.
                            string studydate = Convert.ToDateTime(dr["date"]).ToString("yyyyMMdd");
                            string studytime = Convert.ToDateTime(dr["date"]).ToString("HHmmss");
                            StudyStruct studyStruct = new StudyStruct();
                            studyStruct.szOwner = m_ViewUpdate.Owner;
                            studyStruct.szInstanceUID = studyuid;
                            studyStruct.iStudyDate = Convert.ToInt32(studydate);
                            studyStruct.iStudyTime = Convert.ToInt32(studytime);
                            studyStruct.szPatientID = dr["MRN"].ToString().Trim();
                            // dwSize carries the struct's marshalled size, and the linked-order
                            // list is sent pipe-separated, so "A,B" becomes "A|B".
                            studyStruct.dwSize = Convert.ToUInt32(Marshal.SizeOf(typeof(StudyStruct)));
                            studyStruct.szAccessionNumber = dr["accession"].ToString().Trim();
                            studyStruct.szLinkedOrders = dr["order"].ToString().Replace(",", "|");

                            // A nonzero result leaves the handler at once without the success
                            // dialog. Studies processed before this one keep their update.
                            if (StudyCentricEvents.UpdateStudyStatus(studyStruct) != 0)
                                return;
                            // isDiffUID marks that the first checked study has been handled. Only
                            // that study can move the order's UID, and the order status is set
                            // once.
                            if (isDiffUID)
                                continue;
                            isDiffUID = true;
                            if (!studyuid.Equals(order_uid))
                                OrderOp.UpdateOrderUID(orders, accessionNum, studyuid, ownerAE, Dispatcher);
                            OrderOp.UpdateOrderStatus(orders, accessionNum, "4", ownerAE, Dispatcher);
                        }
                    }
                }
                fd = new frmDialog(Common.Functions.GetString("resLinkStudyOK"), "", false, false, false, "OK", "");
                ShowThenBringForward(fd);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("Viewupdate btnlink_Click error", ex);
            }
        }

        /// <summary>
        /// Stores the link-hours value in the general settings, falling back to 24 when the field
        /// is empty. The grids are not reloaded here; that happens in numLinkHours_RefreshData.
        /// </summary>
        private void numLinkHours_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string value = (numLinkHours.maskedText.Value as string);
            MelbeMex.AppClass.PCLayoutINI.GeneralSetting.Instance.NumHoursLink = string.IsNullOrEmpty(value) ? 24 : Convert.ToInt32(value);
        }

        private void numLinkHours_RefreshData(object sender, RoutedEventArgs e)
        {
            SetLinkedOrderData();
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpMediator.ShowHelp("ManageStudy", SyroTec.Settings.settings.HelpURL);
        }


        /// <summary>
        /// Throws away the edits by binding a fresh deep copy of the loaded record. m_ViewUpdate
        /// itself stays unchanged, so a later reset starts from the same original.
        /// </summary>
        private void BtnResetStudy_Click(object sender, RoutedEventArgs e)
        {
            ViewUpdate = Common.Functions.DeepClone<StudyRecord>(m_ViewUpdate);
            LayoutRoot.DataContext = ViewUpdate;

        }

        private void btnUploadLink_Click(object sender, RoutedEventArgs e)
        {
            var freLink = new frmUploadLink();
            freLink.Owner = Window.GetWindow(this);
            // The child's eum.Owner is given this window's m_owner value before it is shown.
            freLink.eum.Owner = m_owner;
            ShowThenBringForward(freLink);
        }

        /// <summary>
        /// Opens the web-link dialog filled with the patient and the five referring or copied
        /// physicians' contacts. Each recipient gets the same expiry in days.
        /// </summary>
        private void BtnWebLink_Click(object sender, RoutedEventArgs e)
        {
            int nLinkExpire = 0;
            //Expire days for web link
            if (!Int32.TryParse(ReadWriteINIfile.ReadString("Power List", "WebLinkExpireDays", m_INIpath), out nLinkExpire))
                nLinkExpire = 15;

            weblinkModel linkModel = new weblinkModel()
            {
                patientName = ViewUpdate.Fullname,
                patientEmail = ViewUpdate.patientEmail,
                patientPhone = ViewUpdate.patientPhone,
                patientDays = nLinkExpire.ToString(),
                referringName = ViewUpdate.refer1AcctID,
                referringEmail = ViewUpdate.Refer1Email,
                referringPhone = ViewUpdate.Refer1Phone,
                referringDays = nLinkExpire.ToString(),
                orderingName = ViewUpdate.Refer2MD,
                orderingEmail = ViewUpdate.Refer2Email,
                orderingPhone = ViewUpdate.Refer2Phone,
                orderingDays = nLinkExpire.ToString(),
                cc1Name = ViewUpdate.refer3MD,
                cc1Email = ViewUpdate.Refer3Email,
                cc1Phone = ViewUpdate.Refer3Phone,
                cc1Days = nLinkExpire.ToString(),
                cc2Name = ViewUpdate.refer4MD,
                cc2Email = ViewUpdate.Refer4Email,
                cc2Phone = ViewUpdate.Refer4Phone,
                cc2Days = nLinkExpire.ToString(),
                cc3Name = ViewUpdate.refer5MD,
                cc3Email = ViewUpdate.Refer5Email,
                cc3Phone = ViewUpdate.Refer5Phone,
                cc3Days = nLinkExpire.ToString(),
                excludePriors = PCLayoutINI.PriorsSetting.Instance.excludeWebLinkPriors
            };

            frmWeblink frmLink = new frmWeblink(linkModel, m_INIpath, m_ViewUpdate);
            frmLink.Owner = Window.GetWindow(this);
            ShowThenBringForward(frmLink);

            // After the dialog returns, the exclude-priors choice is written to the settings and
            // the INI file only when it differs from the stored value.
            if (PCLayoutINI.PriorsSetting.Instance.excludeWebLinkPriors != frmLink.chkNoPriors.IsChecked.Value)
            {
                PCLayoutINI.PriorsSetting.Instance.excludeWebLinkPriors = frmLink.chkNoPriors.IsChecked.Value;
                ReadWriteINIfile.SaveSectionValue("Power List", "WebLink Exclude Priors", PCLayoutINI.PriorsSetting.Instance.excludeWebLinkPriors ? "1" : "0", m_INIpath, true);
            }
        }
        
        private void btnCopySeries_Click(object sender, RoutedEventArgs e)
        {
            AssociateStudy(true);
        }

        private void txtfindReferring1NPI_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marks that a key was released in the NPI box, so later code can tell whether the NPI
            // was edited.
            changeNPI = true; //make sure a change has occured before updating
        }

        private void xamDataGrid_findReadphy_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The flag is set before the HideAddReader storyboard starts, so code run by the
            // animation can see that a double-click caused it.
            isDoubleClicked = true;
            HideAddReader.Begin(this, true);
        }       

        /// <summary>
        /// Decides how much of the window the account may use, from its access bits, the
        /// Permission_Rights setting, the manage-study license, the bManageStudy setting and the
        /// study status. It then calls LockStudy, or enables the delete controls, to match.
        /// </summary>
        private void CheckRightsAndLockStudy()
        {
            bool bAccessRight = true;
            bool bDeleteStudyRights = true;
            bool bSeriesRights = false;
            uint dwAccess = SyroTec.Settings.settings.Account_Access;
            // Without the listview bit, the account has no access right and is always in lite
            // mode.
            if ((dwAccess & (uint)AllAccessRights.StudyRecordRights.listview) == 0)
                bAccessRight = false;

            if (bAccessRight)
            {
                // Full mode needs both the manage_studies and the reading_list bits; lacking
                // either one means lite mode.
                if (((dwAccess & (uint)AllAccessRights.StudyRecordRights.manage_studies) != 0) && ((dwAccess & (uint)AllAccessRights.StudyRecordRights.reading_list) != 0))
                    m_bLiteMode = false;
                else
                    m_bLiteMode = true;
            }
            else m_bLiteMode = true;

            
            if ((dwAccess & (uint)AllAccessRights.StudyRecordRights.delete_study) == 0)
                bDeleteStudyRights = false;

            // Series-only rights apply to a reading or technician account that holds none of the
            // three assign bits. Such an account later gets only the audit view.
            if (AppClass.Common.isReadingRights() || AppClass.Common.isTechRights())
            {
                if ((dwAccess & ((uint)AllAccessRights.AssignRights.assign_physicians | (uint)AllAccessRights.AssignRights.assign_primary | (uint)AllAccessRights.AssignRights.assign_secondary)) == 0)
                    bSeriesRights = true;
            }

            Logger.Instance.WriteToLogVerbose("*** bAccessRight is:" + bAccessRight.ToString() + ", m_bLiteMode is:" + m_bLiteMode.ToString() + ", bManageStudy is:" + PCLayoutINI.GeneralSetting.Instance.bManageStudy.ToString());

            // When Permission_Rights is off, the study is fully locked and shown as view-only.
            if (SyroTec.Settings.settings.Permission_Rights)
            {
                if (!AppClass.Common.CheckOutMSLicense())
                {
                    //Here no Manage study license
                    LockStudy(false, true, false);
                }
                else
                {
                    if (bAccessRight)
                    {
                        if (!PCLayoutINI.GeneralSetting.Instance.bManageStudy)
                        {
                            // With manage-study turned off in the settings, every nav view is also
                            // disabled. The early return skips the study-date handling at the end.
                            LockStudy(false, false);
                            lblMSlabel.Content = Common.Functions.GetString("resUpdateStudyInfo");
                            return;
                        }
                        else
                        {
                            if (bSeriesRights)
                            {
                                LockStudy(false, true, true);
                            }
                            else
                            {
                                // A study in Reading status is locked after a notice, and its
                                // reset button is hidden. The early return skips the study-date
                                // handling at the end.
                                if (!string.IsNullOrEmpty(ViewUpdate.Status) && (AppClass.Common.ConvertStatusToRealStatus(ViewUpdate.Status)).Equals("Reading"))
                                {
                                    frmDialog fd = new frmDialog(Common.Functions.GetString("resDisableReading"), "", false, false, false, "OK", "");
                                    ShowThenBringForward(fd);
                                    btnReset.Visibility = Visibility.Hidden;
                                    LockStudy(false, true);
                                    return;
                                }

                                m_IsUnlocked = true;

                                // Full mode with delete rights enables both series and study
                                // delete. Full mode without delete rights enables only series
                                // delete. Lite mode disables both.
                                if (!m_bLiteMode & bDeleteStudyRights)
                                {
                                    btnDeleteSeries.IsEnabled = true;
                                    navDelete.IsEnabled = true;
                                }
                                else if ((((dwAccess & (uint)AllAccessRights.StudyRecordRights.reading_list) != 0) &&
                                    ((dwAccess & (uint)AllAccessRights.StudyRecordRights.manage_studies) != 0)) &&
                                    ((dwAccess & (uint)AllAccessRights.StudyRecordRights.delete_study) == 0))
                                {
                                    btnDeleteSeries.IsEnabled = true;
                                    navDelete.IsEnabled = false;
                                }
                                else
                                {
                                    btnDeleteSeries.IsEnabled = false;
                                    navDelete.IsEnabled = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        //Here license ok, but no access right for Manage Study
                        LockStudy(false, true);
                    }
                }

                // Study-date editing stays on only if AllowChangeStudyDate permits it.
                if (StudyDate.IsEnabled)
                {
                    StudyDate.IsEnabled = AllowChangeStudyDate();
                }
            }
            else
            {
                LockStudy(true);
                lblMSlabel.Content = Common.Functions.GetString("resViewStudy");
            }

            // When study-date changes are allowed, the lock buttons are enabled and the referring
            // and ordering combos are dimmed. Otherwise only the study-date lock button is
            // disabled.
            if (AllowChangeStudyDate())
            {
                btnStudyDateLock.IsEnabled = true;
                btnReferLock.IsEnabled = true;
                comboRef1.Opacity = 0.5;
                btnOrderingLock.IsEnabled = true;
                comboRef2.Opacity = 0.5;
            }
            else
            {
                btnStudyDateLock.IsEnabled = false;
            }
            //Make it lock always
            StudyDate.IsEnabled = false;
            StudyDate.Opacity = 0.5;
        }

        /// <summary>
        /// Always disables the edit controls, delete and reset, and clears m_IsUnlocked.
        /// bManageStudy false disables all four nav views, and disableMS leaves only Audit enabled.
        /// bFullLock also disables remarks, every nav view and both save buttons. With bManageStudy
        /// true and disableMS false, the nav buttons keep their current state.
        /// </summary>
        private void LockStudy(bool bFullLock, bool bManageStudy = true, bool disableMS = false)
        {
            m_IsUnlocked = false;

            gridInfo.IsEnabled = false;
            txtOrders.IsEnabled = false;
            lblorder.IsEnabled = false;
            btnAddSeries.IsEnabled = false;
            btnSelectAllSeries.IsEnabled = false;
            btnDeleteSeries.IsEnabled = false;
            btnAssociateStudy.IsEnabled = false;
            btnLinkStudy.IsEnabled = false;
           
            navDelete.IsEnabled = false;
            btnReset.IsEnabled = false;
            if (!bManageStudy)
            {
                navAudit.IsEnabled = false;
                navLink.IsEnabled = false;
                navOrderRec.IsEnabled = false;
                navSeries.IsEnabled = false;
            }
            else if (disableMS)
            {
                navAudit.IsEnabled = true;
                navLink.IsEnabled = false;
                navOrderRec.IsEnabled = false;
                navSeries.IsEnabled = false;
            }

            if (bFullLock)
            {
                gridRemarks.IsEnabled = false;

                navAudit.IsEnabled = false;
                navLink.IsEnabled = false;
                navOrderRec.IsEnabled = false;
                navSeries.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnSaveClose.IsEnabled = false;
            }
        }

        /// <summary>
        /// Enables every control that LockStudy can disable, including btnReset. m_IsUnlocked is
        /// left unchanged.
        /// </summary>
        private void UnlockStudy()
        {            

            gridInfo.IsEnabled = true;
            txtOrders.IsEnabled = true;
            lblorder.IsEnabled = true;
            btnAddSeries.IsEnabled = true;
            btnSelectAllSeries.IsEnabled = true;
            btnDeleteSeries.IsEnabled = true;
            btnAssociateStudy.IsEnabled = true;
            btnLinkStudy.IsEnabled = true;
            
            navDelete.IsEnabled = true;
            btnReset.IsEnabled = true;

            navAudit.IsEnabled = true;
            navLink.IsEnabled = true;
            navOrderRec.IsEnabled = true;
            navSeries.IsEnabled = true;

            gridRemarks.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnSaveClose.IsEnabled = true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // IsClosed is set before save() runs; it is false here and true in btnSaveClose_Click.
            IsClosed = false;
            save();
        }

        private void btnUpdateConfNotes_Click(object sender, RoutedEventArgs e)
        {
            if (!JalmetixQRC.ValidatePqrHandle(SyroTec.Settings.settings.Hhandle, null, 10))
            {
                return;
            }
            // The confidential notes are taken from the edited copy and encoded with the system
            // default encoding. They are then sent with a PUT request, using the loaded study's
            // owner, UID and date as keys.
            byte[] szBuffer = Encoding.Default.GetBytes(this.ViewUpdate.Note3);
            ExternFunctions.pqr_PutGetConfidentialNotes(SyroTec.Settings.settings.Hhandle.GetHandle, m_ViewUpdate.Owner, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate, "PUT", szBuffer, szBuffer.Length);
        }

        private void btnSaveClose_Click(object sender, RoutedEventArgs e)
        {
            IsClosed = true;   
            save();
        }
        #endregion
                
        /// <summary>
        /// Returns true only for the UNREAD, UNASSIGNED, ASSIGNED and CALLED status codes, and
        /// false for every other status.
        /// </summary>
        private bool unreadStatus()
        {
            if (m_ViewUpdate.StatusID == (uint)AppClass.Common.StatusCode.UNREAD ||
                m_ViewUpdate.StatusID == (uint)AppClass.Common.StatusCode.UNASSIGNED ||
                m_ViewUpdate.StatusID == (uint)AppClass.Common.StatusCode.ASSIGNED ||
                m_ViewUpdate.StatusID == (uint)AppClass.Common.StatusCode.CALLED)
                return true;
            else
                return false;
        }
    }

}
