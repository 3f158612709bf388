using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using MelbeMex.DataManager;
using MelbeMex.PatientStudyCentric;
using SyroTec;
using SyroTec.Common;
using SyroTec.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MelbeMex.OrderCentric
{
    public partial class frmNewOrder : Window, IComponentConnector
    {
        #region FindReasonDiagn
        /// <summary>
        /// Each open creates a new view model, so earlier search text in the panel is dropped. The
        /// unfiltered list for the type is bound to the grid.
        /// </summary>
        private void FindReasonDiagnCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                m_noFindReasonORDiagVM = new FindReasonDiagnViewModel(stype);
                this.dropPanelFindReason.DataContext = m_noFindReasonORDiagVM;
                m_noOrderVM.LoadDropPanelList(stype, "");
                // A parameter other than REASON or DIAG leaves the grid bound to its previous
                // source.
                if (stype.Equals("REASON"))
                {
                    this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listReason;
                }
                else if (stype.Equals("DIAG"))
                {
                    this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listDiagn;
                }
                this.txtfindReasonExamReason.textArea.Focus();
            }
            catch { }
        }

        private void FindRefPhyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void FindRefPhyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                // A fresh Physician gives the add-new form blank fields on every open.
                m_noOrderVM.RefPhysician = new Physician();
                this.dropPanelFindReferring1.DataContext = m_noOrderVM.RefPhysician;
                // The search box and the list are pre-filled with the physician already on the
                // order for the chosen slot.
                if (stype.Equals("RefPhy1"))
                {
                    txtfindReferring.Text = m_noOrderVM.Order.ReferringPhysician;
                    m_noOrderVM.LoadDropPanelList(stype, m_noOrderVM.Order.ReferringPhysician);
                }
                else if (stype.Equals("RefPhy2"))
                {
                    txtfindReferring.Text = m_noOrderVM.Order.SecondPhysician;
                    m_noOrderVM.LoadDropPanelList(stype, m_noOrderVM.Order.SecondPhysician);
                }
                this.xamDataGrid_findRefphy.DataSource = this.m_noOrderVM.listRefPhy;
                this.txtfindReferring.textArea.Focus();
            }
            catch { }
        }
        #endregion FindReasonDiagn

        #region FindAlertNote
        private void FindNoteAlertCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void FindNoteAlertCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                // A new view model on each open clears earlier search text. The grid shows the
                // predefined entries, and the list box shows the patient's own entries.
                m_noFindNoteORAlertVM = new FindPatNoteAlertViewModel(stype);
                this.dropPanelFindPatientNotes.DataContext = m_noFindNoteORAlertVM;
                m_noOrderVM.LoadDropPanelList(stype, "");
                if (stype.Equals("NOTE"))
                {
                    this.xamDataGrid_findNoteAlert.DataSource = this.m_noOrderVM.listNote;
                    this.lbDropPanelPatNote.ItemsSource = this.m_noOrderVM.listPatNote;
                }
                else if (stype.Equals("ALERT"))
                {
                    this.xamDataGrid_findNoteAlert.DataSource = this.m_noOrderVM.listAlert;
                    this.lbDropPanelPatNote.ItemsSource = this.m_noOrderVM.listPatAlert;
                }
                this.txtSearchPatientNotes.textArea.Focus();
            }
            catch { }
        }
        #endregion FindAlertNote

        #region FindInsurance
        private void FindInsuranceCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void FindInsuranceCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A fresh Insurance and an empty search box start each open with a blank form.
                // Insurers already on the order are shown beside the full list.
                m_noOrderVM.Insurance = new Insurance();
                this.dropPanelFindInsurance.DataContext = m_noOrderVM.Insurance;
                this.txtSearchIns.Text = "";
                m_noOrderVM.LoadDropPanelList("Insurance", "");
                this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
                this.lbInsCurComp.ItemsSource = this.m_noOrderVM.listOrderIns;
                this.txtSearchIns.textArea.Focus();
            }
            catch { }
        }
        #endregion FindInsurance

        #region AddOrDeleteFindPatProc
        private void AddPatProcCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void AddPatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                if (stype.Equals("Patient"))
                {
                    // Without an MRN there is nothing to insert or check, so the method returns
                    // silently.
                    if (string.IsNullOrEmpty(m_noOrderVM.Order.MRN))
                    {
                        return;
                    }
                    // A birth date equal to today is taken as the untouched default. The insert
                    // continues only if the user answers Yes.
                    if (m_noOrderVM.Order.DtBirthdate == DateTime.Now.Date && Utils.ShowYesNo(Functions.GetString("resDOBUnchanged"), System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // The duplicate check runs against the database by MRN before the insert, and
                    // it stops with a message naming the MRN.
                    if (OrdersData.IsDuplicateDBRecordExist("Patient", m_noOrderVM.Order.MRN))
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrPtntErrExists"), m_noOrderVM.Order.MRN), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    // The note and alert strings are set on the order before the insert so they
                    // are stored with the new patient.
                    m_noOrderVM.SetPatNoteAlertStr();
                    if (!OrdersData.InsertNewPatient(m_noOrderVM.Order))
                    {
                        Utils.ShowMessage(Functions.GetString("resOrdrAddPtntErr"), System.Windows.MessageBoxImage.Hand);
                    }
                }
                else if (stype.Equals("Procedure"))
                {
                    // A procedure needs a scheduled procedure step ID. An empty ID returns
                    // silently.
                    if (string.IsNullOrEmpty(m_noOrderVM.Order.SchedProcStepID))
                    {
                        return;
                    }
                    if (OrdersData.IsDuplicateDBRecordExist("Procedure", m_noOrderVM.Order.SchedProcStepID))
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddProcErrExists"), m_noOrderVM.Order.SchedProcStepID), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    if (!OrdersData.InsertNewProcedure(m_noOrderVM.Order))
                    {
                        Utils.ShowMessage(Functions.GetString("resOrdrAddProcErr"), System.Windows.MessageBoxImage.Hand);
                    }
                }
            }
            catch { }
        }
        #endregion AddOrDeleteFindPatProc

        #region AddOrDeleteFindPreDef
        private void AddPreDefsCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void AddPreDefsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // m_noOrderVM.Type picks which predefined list is checked and written. Any other
                // value does nothing.
                string type = m_noOrderVM.Type;
                bool isDup = false;
                if (type.Equals("REASON") ||
                    type.Equals("DIAG"))
                {
                    if (type.Equals("REASON"))
                    {
                        // The duplicate test is an exact match against the rows now loaded in
                        // listReason, which may be narrowed by the last search.
                        if (m_noOrderVM.listReason.Any(x => x.Exam_Reason.Equals(m_noFindReasonORDiagVM.txtReason_Diagn)))
                        {
                            isDup = true;
                        }
                    }
                    else if (type.Equals("DIAG"))
                    {
                        if (m_noOrderVM.listDiagn.Any(x => x.Indicating_Diagnosis.Equals(m_noFindReasonORDiagVM.txtReason_Diagn)))
                        {
                            isDup = true;
                        }
                    }
                    if (isDup)
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddDBErrExists"), m_noFindReasonORDiagVM.txtReason_Diagn), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    else
                    {
                        // Empty text inserts nothing and shows no message. After a successful
                        // insert, the list of that type is reloaded.
                        if (m_noFindReasonORDiagVM != null && !string.IsNullOrEmpty(m_noFindReasonORDiagVM.txtReason_Diagn))
                        {
                            if (OrdersData.InsertNewPreDefs(type, m_noFindReasonORDiagVM.txtReason_Diagn))
                            {
                                m_noOrderVM.LoadPreDefList(type, "");
                            }
                        }
                    }
                }
                else if (type.Equals("NOTE") ||
                    type.Equals("ALERT"))
                {
                    if (type.Equals("NOTE"))
                    {
                        if (m_noOrderVM.listPatNote.Any(x => x.Equals(m_noFindNoteORAlertVM.txtSearchNote_Alert)))
                        {
                            isDup = true;
                        }
                    }
                    else if (type.Equals("ALERT"))
                    {
                        if (m_noOrderVM.listAlert.Any(x => x.Patient_Alert.Equals(m_noFindNoteORAlertVM.txtSearchNote_Alert)))
                        {
                            isDup = true;
                        }
                    }
                    if (isDup)
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddAlrtErrExists"), m_noFindNoteORAlertVM.txtSearchNote_Alert), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    else
                    {
                        if (m_noFindNoteORAlertVM != null && !string.IsNullOrEmpty(m_noFindNoteORAlertVM.txtSearchNote_Alert))
                        {
                            if (OrdersData.InsertNewPreDefs(type, m_noFindNoteORAlertVM.txtSearchNote_Alert))
                            {
                                m_noOrderVM.LoadPreDefList(type, "");
                            }
                        }
                    }
                }
            }
            catch { }
        }
        #endregion AddOrDeleteFindPreDef

        #region SearchControls
        private void btnAutoID_Click(object sender, RoutedEventArgs e)
        {
            // The patient document list is rebound after the automatic MRN is fetched, so it shows
            // listPatientDoc as GetAutoMRN left it.
            m_noOrderVM.GetAutoMRN();
            lbPatientDocs.ItemsSource = this.m_noOrderVM.listPatientDoc;
        }

        private void btnAddDBReferring_Click(object sender, RoutedEventArgs e)
        {
            bool isLogin = false;
            // Accounts of type 4 skip the Authenticate dialog. All others must pass it before the
            // physician is saved.
            if (Settings.settings.Account_Type == 4)
            {
                isLogin = true;
            }
            else
            {
                Authenticate pars = new Authenticate(Settings.settings.OWNER);
                pars.Owner = Window.GetWindow(this);
                pars.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                pars.ShowDialog();
                // The modal dialog leaves focus elsewhere, so this window is activated again.
                this.Activate();
                isLogin = pars.isLogin;
            }
            if (isLogin == false)
            {
                return;
            }
            try
            {
                SaveNewReferringPhysician();
            }
            catch { }
        }

        private void btnSaveUseNewRef_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isLogin = false;
                // Same login gate as btnAddDBReferring_Click.
                if (Settings.settings.Account_Type == 4)
                {
                    isLogin = true;
                }
                else
                {
                    Authenticate pars = new Authenticate(Settings.settings.OWNER);
                    pars.Owner = Window.GetWindow(this);
                    pars.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    pars.ShowDialog();
                    this.Activate();
                    isLogin = pars.isLogin;
                }
                if (isLogin)
                {
                    // Only after a successful save is the physician copied into the order and the
                    // owner combo locked.
                    if (SaveNewReferringPhysician() == true)
                    {
                        m_noOrderVM.CopyPhysicianInfo(m_noOrderVM.Type, m_noOrderVM.RefPhysician);
                        this.comboOwner.IsEnabled = false;
                        if (dropPanelFindReferring1.Visibility == System.Windows.Visibility.Visible)
                        {
                            // Raising Click on the hide button closes the panel through that
                            // button's own handler.
                            btnhideHeaderFindReferring1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        }
                    }
                }
            }
            catch { }
        }

        private bool SaveNewReferringPhysician()
        {
            string strErrMsg = "";
            string ENTER = "ftN107#!" + DateTime.Now.Millisecond.ToString();
            ReferringRecord referer1;
            string extInfor = "";
            referer1 = new ReferringRecord();
            referer1.RefName = m_noOrderVM.RefPhysician.LastName + ", " + m_noOrderVM.RefPhysician.FirstName;
            referer1.RefNPI = m_noOrderVM.RefPhysician.NPI;
            referer1.RefEmail = m_noOrderVM.RefPhysician.Email;
            referer1.RefOwner = m_noOrderVM.Order.Owner;
            DateTime mydate = DateTime.Now;
            // The account ID is the last name, then the first name, then ten digits of MMddHHmmss
            // with no separators and no year. With LastName "LAST" and FirstName "FIRST", saved on
            // month 03, day 03 at 14:05:09, the ID is "LASTFIRST0303140509". strErrMsg holds this
            // ID here, not an error message.
            string mydateStr = mydate.ToString("MMddHHmmss");
            strErrMsg = m_noOrderVM.RefPhysician.LastName + m_noOrderVM.RefPhysician.FirstName + mydateStr;
            referer1.RefAccountID = strErrMsg;
            frmViewUpdate.ReferringPhysError refStatus = frmViewUpdate.VerifyRefer(ENTER, ENTER, referer1, true, true, out extInfor);
            // A duplicate NPI returns false without any message. Success returns the insert
            // result. Every other status shows the text that VerifyRefer put in extInfor.
            switch (refStatus)
            {
                case frmViewUpdate.ReferringPhysError.dupnpi:
                    break;
                case frmViewUpdate.ReferringPhysError.success:
                    bool flag = OrdersData.InsertNewRefPhy(m_noOrderVM.RefPhysician);
                    // The grid is reloaded unfiltered only when the search box is empty, so a
                    // filtered result list is left as it is.
                    if (flag && this.txtfindReferring.Text.Length == 0)
                    {
                        m_noOrderVM.LoadDropPanelList("RefPhy1", "");
                        this.xamDataGrid_findRefphy.DataSource = this.m_noOrderVM.listRefPhy;
                    }
                    return flag;
                default:
                    Utils.ShowMessage(extInfor, System.Windows.MessageBoxImage.Hand);
                    break;
            }
            return false;

        }

        private void btnAddDBIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Whitespace-only text passes this test. The duplicate check below compares the
                // trimmed name exactly with the loaded insurers.
                if (string.IsNullOrEmpty(this.txtInsNameIns1.Text))
                {
                    return;
                }
                if (m_noOrderVM.listInsurance.Any(x => x.Insurer.Equals(this.txtInsNameIns1.Text.Trim())))
                {
                    Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddDBErrExists"), this.txtInsNameIns1.Text), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                if (OrdersData.InsertNewInsurance(m_noOrderVM.Insurance))
                {
                    m_noOrderVM.LoadDropPanelList("Insurance", "");
                    this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
                }
            }
            catch { }
        }

        private void btnUpdateDBIns_Click(object sender, RoutedEventArgs e)
        {
            // Update needs text in the search box. The match itself uses the insurer-name box, and
            // it runs only against the loaded listInsurance.
            if (this.txtSearchIns.Text.Length == 0)
            {
                return;
            }
            try
            {
                if (m_noOrderVM.listInsurance.Any(x => x.Insurer.Equals(this.txtInsNameIns1.Text.Trim())))
                {
                    if (OrdersData.UpdateInsurance(m_noOrderVM.Insurance))
                    {
                        m_noOrderVM.LoadDropPanelList("Insurance", "");
                        this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
                    }
                }
            }
            catch { }
        }

        private void btnDeleteDBIns_Click(object sender, RoutedEventArgs e)
        {
            // Delete follows the same rule as update: search text is required, and the insurer
            // name must match a loaded row.
            if (this.txtSearchIns.Text.Length == 0)
            {
                return;
            }
            try
            {
                if (m_noOrderVM.listInsurance.Any(x => x.Insurer.Equals(this.txtInsNameIns1.Text.Trim())))
                {
                    if (OrdersData.DeleteInsurance(m_noOrderVM.Insurance))
                    {
                        m_noOrderVM.LoadDropPanelList("Insurance", "");
                        this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
                    }
                }
            }
            catch { }
        }

        private void btnAddOrderIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool flag = true;
                // A non-empty key marks an existing record, which is updated. Otherwise a new
                // record is inserted.
                if (m_noOrderVM.Insurance.InsuranceKey.Length > 0)
                {
                    OrdersData.UpdateInsurance(m_noOrderVM.Insurance);
                }
                else if (!OrdersData.InsertNewInsurance(m_noOrderVM.Insurance))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrAddInsErr"), System.Windows.MessageBoxImage.Hand);
                }
                if (flag)
                {
                    // A separate Insurance object is added, so the list never holds
                    // m_noOrderVM.Insurance itself, which the panel keeps editing.
                    Insurance insu = new Insurance();
                    insu.Copy(m_noOrderVM.Insurance);
                    m_noOrderVM.listOrderIns.Add(insu);
                }
            }
            catch { }
        }

        private void btnDeleteIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = this.lbInsCurComp.SelectedIndex;
                // SelectedIndex is -1 when nothing is selected. The upper bound guards against the
                // list having changed under the selection.
                if (index < 0 || index >= m_noOrderVM.listOrderIns.Count)
                {
                    return;
                }
                m_noOrderVM.listOrderIns.RemoveAt(index);
            }
            catch { }
        }

        private void btnFindICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing both boxes makes the reload below unfiltered.
                this.txtfindICDCode.Text = "";
                this.txtfindICDDescription.Text = "";
                // The selected codes are captured before the reload so they can be checked again
                // in the fresh listICD9.
                List<Node> temp = new List<Node>();
                foreach (Node n in m_noOrderVM.ICD9NodeList)
                {
                    if (n.IsSelected)
                    {
                        temp.Add(n);
                    }
                }
                m_noOrderVM.LoadDropPanelList("ICD9", "", "");
                foreach (Node icd in temp)
                {
                    var resultSet = from ic in m_noOrderVM.listICD9
                                    where ic.Code == icd.ID
                                    select ic;
                    // With exactly one row for the code, that row is checked. With no row (for
                    // example, filtered out by the search text) or with several, a new checked
                    // ICD9 row is appended so the earlier choice stays visible.
                    if (resultSet != null && resultSet.Count() == 1)
                    {
                        resultSet.First().Checked = true;
                    }
                    else
                    {
                        ICD9 myICD = new ICD9(icd.ID, icd.Title, true);
                        myICD.Checked = true;
                        m_noOrderVM.listICD9.Add(myICD);
                    }
                }
                this.xamDataGrid_findICDCodes.DataSource = m_noOrderVM.listICD9;
            }
            catch { }
        }

        private void btnSearchICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<Node> temp = new List<Node>();
                foreach (Node n in m_noOrderVM.ICD9NodeList)
                {
                    if (n.IsSelected)
                    {
                        temp.Add(n);
                    }
                }
                m_noOrderVM.LoadDropPanelList("ICD9", this.txtfindICDCode.Text, this.txtfindICDDescription.Text);
                foreach (Node icd in temp)
                {
                    var resultSet = from ic in m_noOrderVM.listICD9
                                    where ic.Code == icd.ID
                                    select ic;
                    if (resultSet != null && resultSet.Count() == 1)
                    {
                        resultSet.First().Checked = true;
                    }
                    else
                    {
                        ICD9 myICD = new ICD9(icd.ID, icd.Title, true);
                        myICD.Checked = true;
                        m_noOrderVM.listICD9.Add(myICD);
                    }
                }
                this.xamDataGrid_findICDCodes.DataSource = m_noOrderVM.listICD9;
            }
            catch { }
        }

        private void xamDataGrid_findICDCodes_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                XamDataGrid dataGrid = (XamDataGrid)sender;
                DataRecord cr = dataGrid.ActiveRecord as DataRecord;
                // Only data rows fill the edit boxes. Group-by and other record kinds are ignored.
                if (!cr.RecordType.ToString().Equals("DataRecord"))
                {
                    return;
                }
                // The activated record is also selected, so the highlight follows keyboard
                // activation.
                e.Record.IsSelected = true;
                ICD9 dr = (ICD9)cr.DataItem;
                this.txtfindICDCode.Text = dr.Code;
                this.txtfindICDDescription.Text = dr.Desc;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_findNoteAlert_RecordActived:" + ex.Message);
            }
        }

        private void btnAddDBICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Add and update both require a code and a description.
                if (string.IsNullOrEmpty(this.txtfindICDCode.Text) || string.IsNullOrEmpty(this.txtfindICDDescription.Text))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrAddUpdICDDataErr"), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // The duplicate check for a code runs against the database, not the loaded list.
                if (OrdersData.IsDuplicateICD9CodeExist(this.txtfindICDCode.Text))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrAddICDExistsErr"), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                if (OrdersData.InsertNewICD9(this.txtfindICDCode.Text, this.txtfindICDDescription.Text))
                {
                    m_noOrderVM.LoadDropPanelList("ICD9", "", "");
                    this.xamDataGrid_findICDCodes.DataSource = this.m_noOrderVM.listICD9;
                }
            }
            catch { }
        }

        private void btnUpdateDBICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtfindICDCode.Text) || string.IsNullOrEmpty(this.txtfindICDDescription.Text))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrAddUpdICDDataErr"), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // Update runs only when the trimmed code matches a loaded row. The untrimmed text
                // is what gets sent.
                if (m_noOrderVM.listICD9.Any(x => x.Code.Equals(this.txtfindICDCode.Text.Trim())))
                {
                    if (OrdersData.UpdateICD9(this.txtfindICDCode.Text, this.txtfindICDDescription.Text))
                    {
                        m_noOrderVM.LoadDropPanelList("ICD9", "", "");
                        this.xamDataGrid_findICDCodes.DataSource = this.m_noOrderVM.listICD9;
                    }
                }
            }
            catch { }
        }

        private void btnDeleteDBICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtfindICDCode.Text))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrICDDelDataErr"), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // Delete requires both the code and the description to match one loaded row, so a
                // code typed without its description is not deleted.
                if (m_noOrderVM.listICD9.Any(x => (x.Code.Equals(this.txtfindICDCode.Text.Trim()) && x.Desc.Equals(this.txtfindICDDescription.Text.Trim()))))
                {
                    if (OrdersData.DeleteICD9(this.txtfindICDCode.Text))
                    {
                        m_noOrderVM.LoadDropPanelList("ICD9", "", "");
                        this.xamDataGrid_findICDCodes.DataSource = this.m_noOrderVM.listICD9;
                    }
                }
            }
            catch { }
        }

        private void btnSelectICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is rebuilt from the checked rows alone. Any code left unchecked in
                // the grid drops out of ICD9NodeList.
                m_noOrderVM.ICD9NodeList.Clear();
                foreach (ICD9 icd in m_noOrderVM.listICD9)
                {
                    if (icd.Checked)
                    {
                        Node myNode = new Node(icd.Code, icd.Desc);
                        myNode.IsSelected = true;
                        m_noOrderVM.ICD9NodeList.Add(myNode);
                    }
                }
                this.comboICD9Codes.ItemsSource = m_noOrderVM.ICD9NodeList;
                if (dropPanelICDCodes.Visibility == System.Windows.Visibility.Visible)
                {
                    btnhideHeaderICDCodes.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            }
            catch { }
        }
        #endregion SearchControls

        #region ChangedEvents
        private void comboModality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A modality change rebuilds the resource list.
                ResetResourceList();
            }
            catch { }
        }

        private void comboResource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
                    // The scheduler button is enabled only when a resource is selected, a station
                    // AE title is set, and an hour or a minute is set. When m_noIsFromScheduler is
                    // true, a valid state leaves the button as it is instead of enabling it.
                    if (comboResource.SelectedIndex < 0 || string.IsNullOrEmpty(m_noOrderVM.Order.SchedStationAETitle) ||
                        (string.IsNullOrEmpty(m_noOrderVM.Order.Hours) && string.IsNullOrEmpty(m_noOrderVM.Order.Minutes)))
                    {
                        this.btnFindScheduler.IsEnabled = false;
                        btnFindScheduler.Opacity = 0.5;
                    }
                    else if (!m_noIsFromScheduler)
                    {
                        this.btnFindScheduler.IsEnabled = true;
                        btnFindScheduler.Opacity = 1.0;
                    }
                }
            }
            catch { }
        }

        private void comboHours_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
                    // Same enable rule as comboResource_SelectionChanged, rechecked when the hour
                    // changes.
                    if (comboResource.SelectedIndex < 0 || string.IsNullOrEmpty(m_noOrderVM.Order.SchedStationAETitle) ||
                        (string.IsNullOrEmpty(m_noOrderVM.Order.Hours) && string.IsNullOrEmpty(m_noOrderVM.Order.Minutes)))
                    {
                        this.btnFindScheduler.IsEnabled = false;
                        btnFindScheduler.Opacity = 0.5;
                    }
                    else if (!m_noIsFromScheduler)
                    {
                        this.btnFindScheduler.IsEnabled = true;
                        btnFindScheduler.Opacity = 1.0;
                    }
                }
            }
            catch { }
        }

        private void comboMinutes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
                    // Same enable rule as comboResource_SelectionChanged, rechecked when the
                    // minute changes.
                    if (comboResource.SelectedIndex < 0 || string.IsNullOrEmpty(m_noOrderVM.Order.SchedStationAETitle) ||
                        (string.IsNullOrEmpty(m_noOrderVM.Order.Hours) && string.IsNullOrEmpty(m_noOrderVM.Order.Minutes)))
                    {
                        this.btnFindScheduler.IsEnabled = false;
                        btnFindScheduler.Opacity = 0.5;
                    }
                    else if (!m_noIsFromScheduler)
                    {
                        this.btnFindScheduler.IsEnabled = true;
                        btnFindScheduler.Opacity = 1.0;
                    }
                }
            }
            catch { }
        }
        #endregion ChangedEvents

        #region SearchButtonClicks
        private void btnSearchFindPat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_noFindPatORProcVM != null)
                {
                    string stype = m_noOrderVM.Type;
                    if (stype.Equals("Patient"))
                    {
                        // The argument order differs by type. Patients are searched by MRN, last
                        // name and first name. Procedures are searched by code, description and
                        // modality.
                        m_noOrderVM.LoadPatProcDropPanelList(stype, m_noFindPatORProcVM.txtMRN, m_noFindPatORProcVM.txtLast_Code, m_noFindPatORProcVM.txtFirst_Desc);
                        this.xamDataGrid_findPatProc.DataSource = this.m_noOrderVM.listPatient;
                    }
                    else if (stype.Equals("Procedure"))
                    {
                        m_noOrderVM.LoadPatProcDropPanelList(stype, m_noFindPatORProcVM.txtLast_Code, m_noFindPatORProcVM.txtFirst_Desc, m_noFindPatORProcVM.txtMod);
                        this.xamDataGrid_findPatProc.DataSource = this.m_noOrderVM.listProcedure;
                    }
                }
            }
            catch { }
        }

        private void btnSearchFindReason_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_noFindReasonORDiagVM != null)
                {
                    string stype = m_noOrderVM.Type;
                    // The search uses the type stored on m_noOrderVM, not a command parameter.
                    m_noOrderVM.LoadDropPanelList(m_noOrderVM.Type, m_noFindReasonORDiagVM.txtReason_Diagn);
                    if (stype.Equals("REASON"))
                    {
                        this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listReason;
                    }
                    else if (stype.Equals("DIAG"))
                    {
                        this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listDiagn;
                    }
                }
            }
            catch { }
        }

        private void btnSearchReferring_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type decides which physician slot's list is searched.
                m_noOrderVM.LoadDropPanelList(m_noOrderVM.Type, this.txtfindReferring.Text);
                this.xamDataGrid_findRefphy.DataSource = this.m_noOrderVM.listRefPhy;
            }
            catch { }
        }
        #endregion SearchButtonClicks
    }
}
