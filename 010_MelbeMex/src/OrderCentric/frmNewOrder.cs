/*
 * Handles the new-order window's routed commands and its click, selection and grid events, which
 * drive a set of drop panels for searching, picking and editing lookup data: reasons, diagnoses,
 * notes, alerts, referring physicians, insurers, ICD9 codes, patients, procedures, resources and
 * schedule slots. Most handlers follow one path: they ask m_noOrderVM to reload a list through
 * LoadDropPanelList or LoadPreDefList, then bind a XamDataGrid's DataSource or a list's
 * ItemsSource to that list. Handlers that get no command parameter read the kind of entry from
 * m_noOrderVM.Type. Picking a grid row fills old_reason_Diagn, old_Note_Alert or the panel's bound
 * object, and the update and delete handlers later work on those values, while m_noIsDoubleClick
 * links a double-click to the mouse-up that follows it. Panels are closed by raising Click on
 * their hide-header buttons, and most handlers run inside a try with an empty catch, so a failure
 * ends the handler without a message.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Controls.Schedules;
using MelbeMex.PatientStudyCentric;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using Settings = SyroTec.Settings;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
        /// The command parameter is "REASON" or "DIAG". A new FindReasonDiagnViewModel is bound to
        /// the panel, so the search text starts empty. The list of that kind is then loaded with no
        /// filter, and the grid is bound to listReason or listDiagn. With any other parameter, the
        /// grid keeps its old source. A null parameter throws in ToString, and the empty catch ends
        /// the handler.
        /// </summary>
        private void FindReasonDiagnCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                m_noFindReasonORDiagVM = new FindReasonDiagnViewModel(stype);
                this.dropPanelFindReason.DataContext = m_noFindReasonORDiagVM;
                // The load runs before the DataSource assignments below, so they read listReason
                // or listDiagn as the load left them.
                m_noOrderVM.LoadDropPanelList(stype, "");
                if (stype.Equals("REASON"))
                {
                    this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listReason;
                }
                else if (stype.Equals("DIAG"))
                {
                    this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listDiagn;
                }
                // Focus goes to the search box's inner textArea, so the user can type a filter at
                // once.
                this.txtfindReasonExamReason.textArea.Focus();
            }
            catch { }
        }

        /// <summary>
        /// The CanExecute handlers in this file, apart from the weekday-hours pair, report the
        /// command as always available. Setting Handled stops the query from going on to other
        /// command bindings.
        /// </summary>
        private void FindRefPhyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// The parameter "RefPhy1" or "RefPhy2" chooses which physician name on the order,
        /// ReferringPhysician or SecondPhysician, goes into the search box and the list filter. A
        /// blank Physician first replaces RefPhysician and is bound to the panel, so the entry
        /// fields start empty, and a later save by SaveNewReferringPhysician works on that object.
        /// Any other parameter loads no list but still rebinds the grid to listRefPhy.
        /// </summary>
        private void FindRefPhyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                m_noOrderVM.RefPhysician = new Physician();
                this.dropPanelFindReferring1.DataContext = m_noOrderVM.RefPhysician;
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

        /// <summary>
        /// The parameter "NOTE" or "ALERT" chooses two lists. The grid shows the predefined entries
        /// (listNote or listAlert). The list box shows the entries already on the patient
        /// (listPatNote or listPatAlert), which PatNoteAlertList and the add, delete and replace
        /// buttons edit.
        /// </summary>
        private void FindNoteAlertCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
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

        /// <summary>
        /// A blank Insurance is bound as the panel's DataContext, so its fields start empty.
        /// Clearing txtSearchIns also means btnUpdateDBIns_Click and btnDeleteDBIns_Click do
        /// nothing until the user types a search. lbInsCurComp shows listOrderIns, the insurers
        /// already added to this order.
        /// </summary>
        private void FindInsuranceCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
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

        /// <summary>
        /// "Patient" inserts a patient built from the order's demographics, and "Procedure" inserts
        /// a procedure built from its exam fields. Each branch keeps the same order of steps: a
        /// non-empty key, then a database duplicate check on that key, then the insert. A message
        /// is shown when a duplicate is found or the insert fails. An empty key returns with no
        /// message.
        /// </summary>
        private void AddPatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string stype = e.Parameter.ToString();
                if (stype.Equals("Patient"))
                {
                    if (string.IsNullOrEmpty(m_noOrderVM.Order.MRN))
                    {
                        return;
                    }
                    // A birth date equal to today asks a Yes/No question from the
                    // "resDOBUnchanged" resource, and any answer but Yes stops the insert. Because
                    // of the &&, the question is only asked on that date.
                    if (m_noOrderVM.Order.DtBirthdate == DateTime.Now.Date && Utils.ShowYesNo(Functions.GetString("resDOBUnchanged"), System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                    if (OrdersData.IsDuplicateDBRecordExist("Patient", m_noOrderVM.Order.MRN))
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrPtntErrExists"), m_noOrderVM.Order.MRN), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    // This runs before InsertNewPatient, so whatever it sets on the order is part
                    // of the inserted record.
                    m_noOrderVM.SetPatNoteAlertStr();
                    if (!OrdersData.InsertNewPatient(m_noOrderVM.Order))
                    {
                        Utils.ShowMessage(Functions.GetString("resOrdrAddPtntErr"), System.Windows.MessageBoxImage.Hand);
                    }
                }
                else if (stype.Equals("Procedure"))
                {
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

        /// <summary>
        /// Adds the panel's text as a new predefined entry of the current Type, then reloads that
        /// list with no filter. The duplicate test only looks at the list now held in memory, which
        /// may be narrowed by the last search. It uses exact, case-sensitive Equals: with "Chest
        /// pain" loaded, the text "chest pain" is not a duplicate and gets inserted.
        /// </summary>
        private void AddPreDefsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string type = m_noOrderVM.Type;
                bool isDup = false;
                if (type.Equals("REASON") ||
                    type.Equals("DIAG"))
                {
                    if (type.Equals("REASON"))
                    {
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
                    // On a duplicate the text is shown in the message and nothing is inserted.
                    if (isDup)
                    {
                        Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddDBErrExists"), m_noFindReasonORDiagVM.txtReason_Diagn), System.Windows.MessageBoxImage.Hand);
                        return;
                    }
                    else
                    {
                        if (m_noFindReasonORDiagVM != null && !string.IsNullOrEmpty(m_noFindReasonORDiagVM.txtReason_Diagn))
                        {
                            if (OrdersData.InsertNewPreDefs(type, m_noFindReasonORDiagVM.txtReason_Diagn))
                            {
                                // The reload with an empty filter puts the new entry into the view
                                // model's list for that type.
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
        /// <summary>
        /// GetAutoMRN runs first, and then the list box is bound to listPatientDoc, so it shows
        /// whatever list that call leaves.
        /// </summary>
        private void btnAutoID_Click(object sender, RoutedEventArgs e)
        {
            m_noOrderVM.GetAutoMRN();
            lbPatientDocs.ItemsSource = this.m_noOrderVM.listPatientDoc;
        }

        /// <summary>
        /// Saves the physician typed into the panel to the database after the login gate, without
        /// putting it on the order. btnSaveUseNewRef_Click does both.
        /// </summary>
        private void btnAddDBReferring_Click(object sender, RoutedEventArgs e)
        {
            bool isLogin = false;
            // RESEARCH accounts skip the Authenticate dialog. All others must pass it before the
            // physician is saved.
            if (Settings.settings.Account_Type == (uint)EnumAccountTypes.RESEARCH)
            {
                isLogin = true;
            }
            else
            {
                Authenticate pars = new Authenticate(Settings.settings.OWNER);
                pars.Owner = Window.GetWindow(this);
                pars.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the Authenticate window closes. Activate brings focus
                // back to this window, and only then is isLogin read from the dialog.
                pars.ShowDialog();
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

        /// <summary>
        /// Uses the same login gate as btnAddDBReferring_Click, but runs it inside the try. Only
        /// after a save that returns true does it copy RefPhysician onto the order slot chosen by
        /// Type, lock the owner combo and close the panel.
        /// </summary>
        private void btnSaveUseNewRef_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isLogin = false;
                if (Settings.settings.Account_Type == (uint)EnumAccountTypes.RESEARCH)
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
                    if (SaveNewReferringPhysician() == true)
                    {
                        m_noOrderVM.CopyPhysicianInfo(m_noOrderVM.Type, m_noOrderVM.RefPhysician);
                        // The new physician record was saved with the order's current Owner
                        // (RefOwner below). Once that physician is used on the order, the owner
                        // combo is locked.
                        this.comboOwner.IsEnabled = false;
                        if (dropPanelFindReferring1.Visibility == System.Windows.Visibility.Visible)
                        {
                            // Raising Click on the hide-header button closes the panel through
                            // that button's own handler, just like a user click.
                            btnhideHeaderFindReferring1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a ReferringRecord from RefPhysician and the order's Owner, and checks it with
        /// frmViewUpdate.VerifyRefer. Only on success does it insert RefPhysician through
        /// OrdersData. It returns true only when the check succeeds and the insert returns true. In
        /// every other case it returns false.
        /// </summary>
        private bool SaveNewReferringPhysician()
        {
            string accountId = "";
            string ENTER = "ftN107#!" + DateTime.Now.Millisecond.ToString();
            ReferringRecord referer1;
            string errorMessage = "";
            referer1 = new ReferringRecord();
            // The name is stored as "Last, First": LastName "LAST" and FirstName "FIRST" give
            // "LAST, FIRST", and two empty names give ", ".
            referer1.RefName = m_noOrderVM.RefPhysician.LastName + ", " + m_noOrderVM.RefPhysician.FirstName;
            referer1.RefNPI = m_noOrderVM.RefPhysician.NPI;
            referer1.RefEmail = m_noOrderVM.RefPhysician.Email;
            referer1.RefOwner = m_noOrderVM.Order.Owner;
            DateTime mydate = DateTime.Now;
            // The account ID is the last name, then the first name, then ten digits of MMddHHmmss
            // with no separators and no year. With LastName "LAST" and FirstName "FIRST", saved on
            // month 03, day 03 at 14:05:09, the ID is "LASTFIRST0303140509".
            string mydateStr = mydate.ToString("MMddHHmmss");
            accountId = m_noOrderVM.RefPhysician.LastName + m_noOrderVM.RefPhysician.FirstName + mydateStr;
            referer1.RefAccountID = accountId;
            // VerifyRefer fills errorMessage through the out parameter. The default branch below
            // shows that text.
            frmViewUpdate.ReferringPhysError refStatus = frmViewUpdate.VerifyRefer(ENTER, ENTER, referer1, true, true, out errorMessage);
            // A duplicate NPI returns false without any message. Success returns the insert
            // result. Every other status shows the text that VerifyRefer put in errorMessage.
            switch (refStatus)
            {
                case frmViewUpdate.ReferringPhysError.dupnpi:
                    break;
                case frmViewUpdate.ReferringPhysError.success:
                    // The insert takes RefPhysician itself. referer1 is only used for the check
                    // above.
                    bool flag = OrdersData.InsertNewRefPhy(m_noOrderVM.RefPhysician);
                    // The list reloads only when the search box is empty, so a filtered result
                    // list the user is looking at is left alone. The reload always uses "RefPhy1"
                    // with no filter.
                    if (flag && this.txtfindReferring.Text.Length == 0)
                    {
                        m_noOrderVM.LoadDropPanelList("RefPhy1", "");
                        this.xamDataGrid_findRefphy.DataSource = this.m_noOrderVM.listRefPhy;
                    }
                    return flag;
                default:
                    Utils.ShowMessage(errorMessage, System.Windows.MessageBoxImage.Hand);
                    break;
            }
            return false;

        }

        /// <summary>
        /// An insurer name is required. The trimmed text is compared with Equals against each
        /// Insurer in the loaded listInsurance, so "ABC " matches an "ABC" row and is refused. The
        /// message shows the text as typed.
        /// </summary>
        private void btnAddDBIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtInsNameIns1.Text))
                {
                    return;
                }
                if (m_noOrderVM.listInsurance.Any(x => x.Insurer.Equals(this.txtInsNameIns1.Text.Trim())))
                {
                    Utils.ShowMessage(string.Format(Functions.GetString("resOrdrAddDBErrExists"), this.txtInsNameIns1.Text), System.Windows.MessageBoxImage.Hand);
                    return;
                }
                // The insert takes the Insurance object bound as the panel's DataContext, not the
                // text box value. On success the list is reloaded with no filter and the grid is
                // rebound.
                if (OrdersData.InsertNewInsurance(m_noOrderVM.Insurance))
                {
                    m_noOrderVM.LoadDropPanelList("Insurance", "");
                    this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing while txtSearchIns is empty. It also does nothing, with no message, when
        /// the trimmed name is not an Insurer in the loaded list. Otherwise it writes the panel's
        /// Insurance through UpdateInsurance, then reloads and rebinds.
        /// </summary>
        private void btnUpdateDBIns_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Uses the same two guards as the update button. It deletes the panel's Insurance, not a
        /// grid selection, and then reloads and rebinds.
        /// </summary>
        private void btnDeleteDBIns_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// A non-empty InsuranceKey marks an insurer already stored, which is updated. Without a
        /// key, the insurer is inserted as new. A copy is then appended to listOrderIns. Unlike the
        /// grid double-click, this path appends even when the same insurer is already in the
        /// order's list.
        /// </summary>
        private void btnAddOrderIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool flag = true;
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
                    // Copy fills a new object, so the order's entry stays separate from the
                    // Insurance the panel keeps editing.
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
                // With no selection the index is -1. The range test keeps RemoveAt from throwing
                // on -1 or on an index past the end.
                if (index < 0 || index >= m_noOrderVM.listOrderIns.Count)
                {
                    return;
                }
                m_noOrderVM.listOrderIns.RemoveAt(index);
            }
            catch { }
        }

        /// <summary>
        /// Clears both search fields, reloads the whole ICD9 list, then checks again the codes
        /// already chosen for the order. The chosen nodes (IsSelected in ICD9NodeList) are copied
        /// into temp before the load, so the marking loop works from the order's choice.
        /// </summary>
        private void btnFindICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.txtfindICDCode.Text = "";
                this.txtfindICDDescription.Text = "";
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
                    // A code found exactly once in the reloaded list is checked in place. With
                    // zero matches, or with more than one, a new checked ICD9 is built from the
                    // node and appended. A code missing from the list therefore still shows up
                    // checked.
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

        /// <summary>
        /// Works like btnFindICDCodes_Click, but the load is filtered by the code and description
        /// typed into the two fields, which are kept. Chosen codes outside the filter are appended,
        /// so they stay visible and checked.
        /// </summary>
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

        /// <summary>
        /// Copies the active row's code and description into the two text boxes, which the add,
        /// update and delete buttons read. Only rows of type DataRecord pass the check. A null
        /// ActiveRecord throws there, and the catch shows the exception text in a message box.
        /// </summary>
        private void xamDataGrid_findICDCodes_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                XamDataGrid dataGrid = (XamDataGrid)sender;
                DataRecord cr = dataGrid.ActiveRecord as DataRecord;
                if (!cr.RecordType.ToString().Equals("DataRecord"))
                {
                    return;
                }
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

        /// <summary>
        /// Both fields are required. The duplicate check asks the database by code only, and on a
        /// successful insert the unfiltered list is reloaded and rebound.
        /// </summary>
        private void btnAddDBICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(this.txtfindICDCode.Text) || string.IsNullOrEmpty(this.txtfindICDDescription.Text))
                {
                    Utils.ShowMessage(Functions.GetString("resOrdrAddUpdICDDataErr"), System.Windows.MessageBoxImage.Hand);
                    return;
                }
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
                // The code must be in the list now loaded; otherwise nothing happens and no
                // message is shown. A match writes the typed description for that code.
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
                // The code and the description, both trimmed, must together match one loaded row.
                // A code typed with a changed description deletes nothing. DeleteICD9 receives the
                // code as typed.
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

        /// <summary>
        /// Clears ICD9NodeList, then rebuilds it from every checked row of listICD9, so codes
        /// unchecked in the grid drop off the order. The order's combo is rebound, and the panel
        /// closes if it is open.
        /// </summary>
        private void btnSelectICDCodes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
                // The resource choices depend on the modality, so they are rebuilt.
                ResetResourceList();
            }
            catch { }
        }

        /// <summary>
        /// The scheduler button is disabled when no resource is picked, when SchedStationAETitle is
        /// empty, or when both Hours and Minutes are empty. Otherwise it is enabled, unless
        /// m_noIsFromScheduler is set, in which case its state is left as it was. Example: a
        /// resource picked, AE title "CT1", Hours "" and Minutes "30" enables it.
        /// </summary>
        private void comboResource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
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

        /// <summary>
        /// Applies the same rule as comboResource_SelectionChanged. It reads the order's Hours and
        /// Minutes, not the combo's own selection.
        /// </summary>
        private void comboHours_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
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

        /// <summary>
        /// Applies the same rule again for a change of minutes.
        /// </summary>
        private void comboMinutes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noOrderVM != null)
                {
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
        /// <summary>
        /// The shared text fields mean different things by Type. For "Patient" they are MRN, last
        /// name and first name, giving listPatient. For "Procedure" txtLast_Code and txtFirst_Desc
        /// hold code and description and txtMod the modality, giving listProcedure. No panel view
        /// model means no search.
        /// </summary>
        private void btnSearchFindPat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_noFindPatORProcVM != null)
                {
                    string stype = m_noOrderVM.Type;
                    if (stype.Equals("Patient"))
                    {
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
                    // The typed text filters the list of the current Type, and the grid then gets
                    // the list for REASON or DIAG.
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
                // Type is the physician slot set when the panel opened ("RefPhy1" or "RefPhy2").
                // It goes to the load along with the typed filter.
                m_noOrderVM.LoadDropPanelList(m_noOrderVM.Type, this.txtfindReferring.Text);
                this.xamDataGrid_findRefphy.DataSource = this.m_noOrderVM.listRefPhy;
            }
            catch { }
        }
        #endregion SearchButtonClicks

        #region UpdateOrDeleteFindPatProc
        private void UpdatePatProcCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Writes the order's exam code description, modality and duration to the procedure of
        /// that code, which must exist.
        /// </summary>
        private void UpdatePatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!e.Parameter.ToString().Equals("Procedure") || string.IsNullOrEmpty(m_noOrderVM.Order.SchedProcStepID))
                {
                    return;
                }
                // The duplicate check here serves as an existence test. Because || short-circuits,
                // UpdateProcedure is not called for a missing code, and both a missing code and a
                // failed update show the same message.
                if (!OrdersData.IsDuplicateDBRecordExist("Procedure", m_noOrderVM.Order.SchedProcStepID) || !OrdersData.UpdateProcedure(m_noOrderVM.Order))
                {
                    Utils.ShowMessage(string.Format(Functions.GetString("resUpdTblEr"), "Procedures"), System.Windows.MessageBoxImage.Hand);
                }
            }
            catch { }
        }

        private void DeletePatProcCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Deletes the procedure of the order's exam code after the user confirms.
        /// </summary>
        private void DeletePatProcCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!e.Parameter.ToString().Equals("Procedure") || string.IsNullOrEmpty(m_noOrderVM.Order.SchedProcStepID))
                {
                    return;
                }
                if (Utils.ShowYesNo(Functions.GetString("resDeleteQs") + " " + m_noOrderVM.Order.SchedProcStepID, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The parameter must be "Procedure" and the exam code non-empty. A confirmed
                    // delete shows no message either way.
                    OrdersData.DeleteProcedure(m_noOrderVM.Order.SchedProcStepID);
                }
            }
            catch { }
        }
        #endregion UpdateOrDeleteFindPatProc

        #region UpdateOrDeleteFindPreDef
        private void UpdatePreDefsCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Replaces the predefined entry picked in the grid (old_reason_Diagn / old_Note_Alert)
        /// with the panel's text, then reloads the list of that type.
        /// </summary>
        private void UpdatePreDefsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // oldText is the entry last picked in the grid, and newText is the panel's current
            // text. Both must be non-empty. Example: picking "Cough" sets old_reason_Diagn to
            // "Cough", and editing the text to "Cough, dry" calls UpdatePreDefs("REASON", "Cough",
            // "Cough, dry").
            try
            {
                string type = m_noOrderVM.Type;
                string oldText = "";
                string newText = "";
                if ((type.Equals("REASON") || type.Equals("DIAG")) && m_noFindReasonORDiagVM != null)
                {
                    oldText = old_reason_Diagn;
                    newText = m_noFindReasonORDiagVM.txtReason_Diagn;
                }
                else if ((type.Equals("NOTE") || type.Equals("ALERT")) && m_noFindNoteORAlertVM != null)
                {
                    oldText = old_Note_Alert;
                    newText = m_noFindNoteORAlertVM.txtSearchNote_Alert;
                }
                if (string.IsNullOrEmpty(oldText) || string.IsNullOrEmpty(newText))
                {
                    return;
                }
                if (OrdersData.UpdatePreDefs(type, oldText, newText))
                {
                    m_noOrderVM.LoadPreDefList(type, "");
                    SetPreDefGrid(type);
                }
            }
            catch { }
        }

        private void DeletePreDefsCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Deletes the predefined entry picked in the grid, then reloads the list of that type.
        /// </summary>
        private void DeletePreDefsCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string type = m_noOrderVM.Type;
                // Every Type other than REASON and DIAG takes old_Note_Alert.
                string oldText = (type.Equals("REASON") || type.Equals("DIAG")) ? old_reason_Diagn : old_Note_Alert;
                if (string.IsNullOrEmpty(oldText))
                {
                    return;
                }
                if (OrdersData.DeletePreDefs(type, oldText))
                {
                    m_noOrderVM.LoadPreDefList(type, "");
                    SetPreDefGrid(type);
                }
            }
            catch { }
        }

        /// <summary>
        /// REASON and DIAG share one grid, and NOTE and ALERT share another. Any other type leaves
        /// both grids alone. It is called after a reload, so the grid gets the list as refreshed.
        /// </summary>
        private void SetPreDefGrid(string type)
        {
            if (type.Equals("REASON"))
                this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listReason;
            else if (type.Equals("DIAG"))
                this.xamDataGrid_findReasonDiag.DataSource = this.m_noOrderVM.listDiagn;
            else if (type.Equals("NOTE"))
                this.xamDataGrid_findNoteAlert.DataSource = this.m_noOrderVM.listNote;
            else if (type.Equals("ALERT"))
                this.xamDataGrid_findNoteAlert.DataSource = this.m_noOrderVM.listAlert;
        }
        #endregion UpdateOrDeleteFindPreDef

        #region Resources
        /// <summary>
        /// Day 0 is Sunday through 6 for Saturday. Any other index throws IndexOutOfRangeException,
        /// and callers catch it.
        /// </summary>
        private DataGrid HoursGrid(int day)
        {
            return new DataGrid[] { grdHoursSun, grdHoursMon, grdHoursTue, grdHoursWed, grdHoursThu, grdHoursFri, grdHoursSat }[day];
        }

        private void ApplyForWeekdayCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A range needs the editor open and a start before its end.
            e.CanExecute = m_noResEditorVM != null && cboStart.SelectedItem != null && cboEnd.SelectedItem != null
                && string.CompareOrdinal(cboStart.SelectedItem.ToString(), cboEnd.SelectedItem.ToString()) < 0;
            e.Handled = true;
        }

        private void ApplyForWeekdayCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The parameter is the weekday index as text, "0" to "6". The editor gets the
                // start and end exactly as listed in the combos.
                m_noResEditorVM.AddHours(int.Parse(e.Parameter.ToString()), cboStart.SelectedItem.ToString(), cboEnd.SelectedItem.ToString());
            }
            catch { }
        }

        private void RemoveForWeekdayCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_noResEditorVM != null;
            e.Handled = true;
        }

        /// <summary>
        /// Removes the range selected in the weekday's list.
        /// </summary>
        private void RemoveForWeekdayCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                int day = int.Parse(e.Parameter.ToString());
                if (HoursGrid(day).SelectedItem != null)
                {
                    // The selected row's text is the key RemoveHours uses. With nothing selected,
                    // nothing is removed.
                    m_noResEditorVM.RemoveHours(day, HoursGrid(day).SelectedItem.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the resource list for the order's modality (and owner); with no resource the
        /// scheduler button is disabled.
        /// </summary>
        private void ResetResourceList()
        {
            if (m_noOrderVM == null)
            {
                return;
            }
            // Clearing and refilling keeps the same collection. The first column of each row that
            // GetResources returns is taken as the resource name.
            m_noOrderVM.listResourceName.Clear();
            foreach (List<string> row in OrdersData.GetResources(m_noOrderVM.Order.Modality))
            {
                m_noOrderVM.listResourceName.Add(row[0]);
            }
            comboResource.ItemsSource = m_noOrderVM.listResourceName;
            // An empty list disables the scheduler button. A non-empty list does not enable it
            // here; the resource, hours and minutes handlers do that.
            if (m_noOrderVM.listResourceName.Count == 0)
            {
                btnFindScheduler.IsEnabled = false;
                btnFindScheduler.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Each opening builds a new ResourceEditorViewModel, so unsaved editor state from an
        /// earlier opening is dropped. The editor is assigned before comboMod's selection is set.
        /// That setting raises comboMod_SelectionChanged, which then passes its null check and
        /// loads the resources for the order's modality.
        /// </summary>
        private void btnFindResource_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_noResEditorVM = new ResourceEditorViewModel();
                dropPanelResError.Content = "";
                comboPrecision.ItemsSource = m_noResEditorVM.Precisions;
                cboStart.ItemsSource = m_noResEditorVM.TimeList;
                cboEnd.ItemsSource = m_noResEditorVM.TimeList;
                for (int day = 0; day < 7; day++)
                {
                    HoursGrid(day).ItemsSource = m_noResEditorVM.Hours[day];
                }
                rbtnUpdate.IsChecked = true;
                // Setting IsChecked from code does not raise Click, so the update-mode handler is
                // called directly.
                rbtnUpdate_Click(rbtnUpdate, e);
                comboMod.ItemsSource = settings.ORDERMODALITY;
                comboMod.SelectedItem = m_noOrderVM.Order.Modality;
            }
            catch { }
        }

        private void rbtnNew_Click(object sender, RoutedEventArgs e)
        {
            // A new resource is typed into the resource box.
            comboRes.IsEditable = true;
            comboRes.SelectedIndex = -1;
            comboRes.Text = "";
            if (m_noResEditorVM != null)
            {
                m_noResEditorVM.LoadResource("");
            }
            txtRescourceDesc.Text = "";
            // A resource still being created has nothing to delete, so the delete button is off.
            btnDeleteRes.IsEnabled = false;
        }

        private void rbtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // An existing resource is picked from the list.
            comboRes.IsEditable = false;
            btnDeleteRes.IsEnabled = true;
            if (m_noResEditorVM != null)
            {
                comboRes.ItemsSource = m_noResEditorVM.ResourceNames;
            }
        }

        private void comboMod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noResEditorVM == null || comboMod.SelectedItem == null)
                {
                    return;
                }
                // Loads the resource names of the chosen modality and rebinds the resource combo
                // to them.
                m_noResEditorVM.LoadResources(comboMod.SelectedItem.ToString());
                comboRes.ItemsSource = m_noResEditorVM.ResourceNames;
            }
            catch { }
        }

        private void comboRes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_noResEditorVM == null || comboRes.SelectedItem == null)
                {
                    return;
                }
                // The editor loads the chosen resource, and its description and precision go into
                // the fields. Setting comboPrecision.SelectedItem raises
                // comboPrecision_SelectionChanged, which passes the same value back through
                // SetPrecision.
                m_noResEditorVM.LoadResource(comboRes.SelectedItem.ToString());
                txtRescourceDesc.Text = m_noResEditorVM.Description;
                comboPrecision.SelectedItem = m_noResEditorVM.Precision;
            }
            catch { }
        }

        private void comboPrecision_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_noResEditorVM != null && comboPrecision.SelectedItem != null)
            {
                m_noResEditorVM.SetPrecision(comboPrecision.SelectedItem.ToString());
            }
        }

        private void cboStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The end of a range can only be a later time.
            if (m_noResEditorVM != null && cboStart.SelectedItem != null)
            {
                string start = cboStart.SelectedItem.ToString();
                // The end choices are cut to times that sort after the start. The ordinal test
                // follows time order only when the entries share one width: "08:30" sorts before
                // "17:00", but "9:00" would sort after "10:00".
                cboEnd.ItemsSource = m_noResEditorVM.TimeList.Where(t => string.CompareOrdinal(t, start) > 0).ToList();
            }
        }

        private void btnChgRes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isNew = rbtnNew.IsChecked == true;
                // New mode takes the typed text. Update mode takes the selected item, or "" when
                // none is selected, and then fails the check below.
                string resource = isNew ? comboRes.Text : (comboRes.SelectedItem == null ? "" : comboRes.SelectedItem.ToString());
                if (string.IsNullOrEmpty(resource) || comboMod.SelectedItem == null)
                {
                    dropPanelResError.Content = Functions.GetString("resEdtOrdrErrResrc");
                    return;
                }
                m_noResEditorVM.Resource = resource.Trim();
                m_noResEditorVM.Modality = comboMod.SelectedItem.ToString();
                m_noResEditorVM.Description = txtRescourceDesc.Text;
                // Save(isNew) gets the resource name (trimmed), modality and description set just
                // above. On failure the error goes in the panel label and nothing is reloaded.
                if (!m_noResEditorVM.Save(isNew))
                {
                    dropPanelResError.Content = string.Format(Functions.GetString("resUpdTblEr"), "Resources");
                    return;
                }
                dropPanelResError.Content = "";
                // A successful save reloads the editor's names for that modality and also rebuilds
                // the order's own resource combo.
                m_noResEditorVM.LoadResources(m_noResEditorVM.Modality);
                ResetResourceList();
            }
            catch { }
        }

        private void btnDeleteRes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_noResEditorVM == null || comboRes.SelectedItem == null)
                {
                    return;
                }
                // The selected name is set on the editor before the question, so both the prompt
                // and Delete use it.
                m_noResEditorVM.Resource = comboRes.SelectedItem.ToString();
                if (Utils.ShowYesNo(Functions.GetString("resDeleteQs") + " " + m_noResEditorVM.Resource, System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                if (m_noResEditorVM.Delete())
                {
                    m_noResEditorVM.LoadResources(m_noResEditorVM.Modality);
                    ResetResourceList();
                }
            }
            catch { }
        }
        #endregion Resources

        #region Scheduler
        private void comboView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 0 shows the day, any other view the week.
            dayView.WeekDisplayMode = (comboView.SelectedIndex == 0) ? WeekDisplayMode.None : WeekDisplayMode.Week;
            // Without RefreshDisplay the new week mode is not redrawn.
            dayView.RefreshDisplay();
        }

        private void dateOrderDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Set by btnFindScheduler_Click before its view model exists: nothing to reload.
                if (m_noScheduleOrderVM == null || dateOrderDate.SelectedDate == null)
                {
                    return;
                }
                // SQL.Clause fills {0} and {1} with the order's number and accession number. The
                // clause leaves out rows that share either one, so the order being edited is not
                // loaded with the other appointments.
                String condition = SQL.Clause(" AND  (ORDERNUMBER <>{0} AND ACCESSIONNUMBER <>{1})", m_noOrderVM.Order.OrderNumber, m_noOrderVM.Order.AccessionNumber);
                m_noScheduleOrderVM = new ScheduleOrderViewModel(m_noOrderVM.Order.Modality, dateOrderDate.SelectedDate.Value, 1, condition);
                SetupScheduleOrderDayView(m_noScheduleOrderVM.Resources, m_noScheduleOrderVM.ResourceCalendars,
                    m_noScheduleOrderVM.Appointments, m_noScheduleOrderVM.TimeSlotInterval);
            }
            catch { }
        }

        /// <summary>
        /// A double-click on a free slot picks it as the order's scheduled start instead of
        /// opening the appointment dialog, and closes the scheduler.
        /// </summary>
        private void m_noDataManager_ActivityDialogDisplaying(object sender, ActivityDialogDisplayingEventArgs e)
        {
            // Cancel is set before the try, so the appointment dialog never opens, even when a
            // later line throws.
            e.Cancel = true;
            try
            {
                m_noOrderVM.Order.DtSchedProcStepStartDate = e.Activity.Start;
                // Format "g" is the current culture's short date followed by its short time.
                btnFindScheduler.Content = e.Activity.Start.ToString("g");
                if (dropPanelFindScheduler.Visibility == System.Windows.Visibility.Visible)
                {
                    btnhideHeaderFindScheduler.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            catch { }
        }
        #endregion Scheduler

        #region OtherControls
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void comboOwner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Numbers, patients and resources belong to the owner.
                if (m_noOrderVM == null || comboOwner.SelectedItem == null)
                {
                    return;
                }
                // The selected owner is written to the order. New orders then get fresh automatic
                // numbers for that owner, while existing orders keep theirs. The resource list is
                // rebuilt either way.
                m_noOrderVM.Order.Owner = comboOwner.SelectedItem.ToString();
                if (m_noIsNewOrder)
                {
                    m_noOrderVM.GetAutoNumbers();
                }
                ResetResourceList();
            }
            catch { }
        }

        private void comboSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_noOrderVM != null && comboSource.SelectedItem != null)
            {
                // The source is stored trimmed.
                m_noOrderVM.Order.Source = comboSource.SelectedItem.ToString().Trim();
            }
        }

        private void comboProcedureMOD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change of the procedure modality filter reruns the search by raising the search
            // button's Click.
            this.btnSearchFindPat.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// A cancelled dialog adds nothing. The entry's Description is the file name without its
        /// folder, and FilePath keeps the full path.
        /// </summary>
        private void AddDocument(ObservableCollection<Document> list)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == true)
            {
                list.Add(new Document { Description = System.IO.Path.GetFileName(dialog.FileName), FilePath = dialog.FileName });
            }
        }

        /// <summary>
        /// Nothing happens when no Document is selected or its file no longer exists. Otherwise the
        /// path is handed to Process.Start.
        /// </summary>
        private void OpenDocument(ListBox listBox)
        {
            Document document = listBox.SelectedItem as Document;
            if (document != null && System.IO.File.Exists(document.FilePath))
            {
                System.Diagnostics.Process.Start(document.FilePath);
            }
        }

        private void btnAddPatientDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddDocument(m_noOrderVM.listPatientDoc);
            }
            catch { }
        }

        private void btnFindPatientDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenDocument(lbPatientDocs);
            }
            catch { }
        }

        private void btnAddStudyDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddDocument(m_noOrderVM.listStudyDoc);
            }
            catch { }
        }

        private void btnFindStudyDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenDocument(lbStudyDocs);
            }
            catch { }
        }
        #endregion OtherControls

        #region NoteAlertInsurance
        private void btnSearchPatientNotes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_noFindNoteORAlertVM != null)
                {
                    // The typed text filters the list of the current Type, and SetPreDefGrid
                    // rebinds the matching grid.
                    m_noOrderVM.LoadDropPanelList(m_noOrderVM.Type, m_noFindNoteORAlertVM.txtSearchNote_Alert);
                    SetPreDefGrid(m_noOrderVM.Type);
                }
            }
            catch { }
        }

        /// <summary>
        /// ALERT selects the patient's alert list, and any other Type the patient's note list.
        /// These are the lists on the patient, not the predefined ones.
        /// </summary>
        private ObservableCollection<string> PatNoteAlertList()
        {
            return m_noOrderVM.Type.Equals("ALERT") ? m_noOrderVM.listPatAlert : m_noOrderVM.listPatNote;
        }

        private void btnAddPatNoteAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = txtAddPatientNotes.Text;
                // Empty text is skipped, and so is text already present as an exact,
                // case-sensitive match.
                if (!string.IsNullOrEmpty(text) && !PatNoteAlertList().Contains(text))
                {
                    PatNoteAlertList().Add(text);
                }
            }
            catch { }
        }

        private void btnDeletePatNoteAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lbDropPanelPatNote.SelectedItem != null)
                {
                    // Remove takes out the first entry equal to the selected text.
                    PatNoteAlertList().Remove(lbDropPanelPatNote.SelectedItem.ToString());
                }
            }
            catch { }
        }

        private void btnReplacePatNoteAlert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int index = lbDropPanelPatNote.SelectedIndex;
                if (index >= 0 && !string.IsNullOrEmpty(txtAddPatientNotes.Text))
                {
                    // Writing by index replaces the entry in place and keeps its position. No
                    // duplicate check is done here.
                    PatNoteAlertList()[index] = txtAddPatientNotes.Text;
                }
            }
            catch { }
        }

        private void btnSearchIns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                m_noOrderVM.LoadDropPanelList("Insurance", this.txtSearchIns.Text);
                this.xamDataGrid_findInsurance.DataSource = this.m_noOrderVM.listInsurance;
            }
            catch { }
        }
        #endregion NoteAlertInsurance

        #region GridEvents
        /// <summary>
        /// Returns null when the grid has no active record or the active record is not a
        /// DataRecord. Callers treat null as no usable row.
        /// </summary>
        private object ActiveItem(object sender)
        {
            DataRecord record = ((XamDataGrid)sender).ActiveRecord as DataRecord;
            return record == null ? null : record.DataItem;
        }

        private void xamDataGrid_findPatProc_Initialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Each listed field found in the layout gets a width of 150, and ProcedureDesc gets
            // 400. The same grid shows patients and procedures, so only some of these fields exist
            // at a time.
            foreach (string name in new string[] { "ProcedureCode", "DurationMins", "Modality", "MRN", "LastName", "FirstName" })
            {
                if (e.FieldLayout.Fields[name] != null)
                    e.FieldLayout.Fields[name].Settings.Width = new FieldLength(150.0);
            }
            if (e.FieldLayout.Fields["ProcedureDesc"] != null)
                e.FieldLayout.Fields["ProcedureDesc"].Settings.Width = new FieldLength(400.0);
        }

        /// <summary>
        /// Keeps the sort of the patient or procedure list, saved when the form closes.
        /// </summary>
        private void xamDataGrid_findPatProc_Sorted(object sender, SortedEventArgs e)
        {
            // Only the first sorted field is kept, as a fresh FieldSortDescription. The grid is
            // shared, so the patient sort and the procedure sort are stored apart in fsd_pat and
            // fsd_proc.
            XamDataGrid grid = (XamDataGrid)sender;
            if (grid.FieldLayouts.Count == 0 || grid.FieldLayouts[0].SortedFields.Count == 0)
            {
                return;
            }
            FieldSortDescription sort = grid.FieldLayouts[0].SortedFields[0];
            if (m_noOrderVM.Type.Equals("Patient"))
                fsd_pat = new FieldSortDescription { FieldName = sort.FieldName, Direction = sort.Direction };
            else if (m_noOrderVM.Type.Equals("Procedure"))
                fsd_proc = new FieldSortDescription { FieldName = sort.FieldName, Direction = sort.Direction };
        }

        /// <summary>
        /// A patient puts its demographics on the order; a procedure its exam code, description,
        /// modality and duration.
        /// </summary>
        private void xamDataGrid_findPatProc_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                object item = ActiveItem(sender);
                if (item is Order)
                {
                    Order patient = (Order)item;
                    foreach (string column in new string[] { "MRN", "LastName", "FirstName", "MiddleInitial", "Birthdate", "Sex", "WeightKg", "HeightCm", "AltPatientID" })
                    {
                        // The Order indexer copies the nine named fields by column name from the
                        // picked patient row onto the order.
                        m_noOrderVM.Order[column] = patient[column];
                    }
                    // UnitFormatIndex 0 keeps kilograms and centimetres for the shown strings. Any
                    // other value converts them to pounds and inches.
                    m_noOrderVM.Order.WeightStr = settings.UnitFormatIndex == 0 ? patient.WeightKg : Functions.ConvertToLbFromKg(patient.WeightKg);
                    m_noOrderVM.Order.HeightStr = settings.UnitFormatIndex == 0 ? patient.HeightCm : Functions.ConvertFromCMtoInch(patient.HeightCm);
                }
                else if (item is Procedure)
                {
                    Procedure procedure = (Procedure)item;
                    int mins = 0;
                    // TryParse leaves 0 when the duration is not a number. Example: "95" gives
                    // Hours "1" and Minutes "35", and a failed parse gives "0" and "0".
                    int.TryParse(procedure.DurationMins, out mins);
                    m_noOrderVM.Order.SchedProcStepID = procedure.ProcedureCode;
                    m_noOrderVM.Order.SchedProcStepDescription = procedure.ProcedureDesc;
                    m_noOrderVM.Order.Modality = procedure.Modality;
                    m_noOrderVM.Order.Hours = (mins / 60).ToString();
                    m_noOrderVM.Order.Minutes = (mins % 60).ToString();
                    // If the modality changes, setting the combo raises
                    // comboModality_SelectionChanged, which rebuilds the resource list.
                    comboModality.SelectedItem = procedure.Modality;
                }
                else
                {
                    return;
                }
                if (dropPanelFindPat.Visibility == System.Windows.Visibility.Visible)
                {
                    btnhideHeaderFindPat.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            catch { }
        }

        private void xamDataGrid_findReasonDiag_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            foreach (Field field in e.FieldLayout.Fields)
            {
                // Every field of the reason/diagnosis layout gets a width of 600.
                field.Settings.Width = new FieldLength(600.0);
            }
        }

        private string ReasonDiagText(object item)
        {
            if (item is Reason)
                return ((Reason)item).Exam_Reason;
            if (item is Diagnosis)
                return ((Diagnosis)item).Indicating_Diagnosis;
            // Any other item type gives null, which the callers take as no usable row.
            return null;
        }

        private void xamDataGrid_findReasonDiag_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                // The picked entry is the one the update and delete commands change.
                string text = ReasonDiagText(ActiveItem(sender));
                // The picked text is stored in two places: as the old value for the update and
                // delete commands, and as the panel text the user may edit.
                if (text != null && m_noFindReasonORDiagVM != null)
                {
                    old_reason_Diagn = text;
                    m_noFindReasonORDiagVM.txtReason_Diagn = text;
                }
            }
            catch { }
        }

        private void xamDataGrid_findReasonDiag_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string text = ReasonDiagText(ActiveItem(sender));
                if (text == null)
                {
                    return;
                }
                // The Type decides the target: REASON fills ReasonForExam and DIAG fills
                // AdmittingDiagnosis. The panel closes either way.
                if (m_noOrderVM.Type.Equals("REASON"))
                    m_noOrderVM.Order.ReasonForExam = text;
                else if (m_noOrderVM.Type.Equals("DIAG"))
                    m_noOrderVM.Order.AdmittingDiagnosis = text;
                if (dropPanelFindReason.Visibility == System.Windows.Visibility.Visible)
                {
                    btnhideHeaderFindReason.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            catch { }
        }

        private void xamDataGrid_findRefphy_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The button-up of a double-click's second click comes after the double-click: skip it.
            if (m_noIsDoubleClick)
            {
                m_noIsDoubleClick = false;
                return;
            }
            Physician physician = ActiveItem(sender) as Physician;
            if (physician != null)
            {
                // The grid's own Physician object is assigned here, not a copy, so edits in the
                // panel change that row's object.
                m_noOrderVM.RefPhysician = physician;
                this.dropPanelFindReferring1.DataContext = physician;
            }
        }

        private void xamDataGrid_findRefphy_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is set before any return, so the mouse-up that follows is skipped even
                // when no physician is used.
                m_noIsDoubleClick = true;
                Physician physician = ActiveItem(sender) as Physician;
                if (physician == null)
                {
                    return;
                }
                // A physician without an NPI is not put on the order. The message asks for one
                // instead.
                if (string.IsNullOrEmpty(physician.NPI))
                {
                    Utils.ShowMessage(Functions.GetString("resEdtOrdrNeedNPI"), System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                m_noOrderVM.CopyPhysicianInfo(m_noOrderVM.Type, physician);
                if (dropPanelFindReferring1.Visibility == System.Windows.Visibility.Visible)
                {
                    btnhideHeaderFindReferring1.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            catch { }
        }

        private string NoteAlertText(object item)
        {
            if (item is Note)
                return ((Note)item).Patient_Note;
            if (item is Alert)
                return ((Alert)item).Patient_Alert;
            return null;
        }

        /// <summary>
        /// This handler is also called from the mouse-up with a null e. The body never reads e.
        /// </summary>
        private void xamDataGrid_findNoteAlert_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                string text = NoteAlertText(ActiveItem(sender));
                if (text != null && m_noFindNoteORAlertVM != null)
                {
                    old_Note_Alert = text;
                    m_noFindNoteORAlertVM.txtSearchNote_Alert = text;
                }
            }
            catch { }
        }

        private void xamDataGrid_findNoteAlert_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_noIsDoubleClick)
            {
                m_noIsDoubleClick = false;
                return;
            }
            // A click on the record already active raises no RecordActivated.
            xamDataGrid_findNoteAlert_RecordActived(sender, null);
        }

        private void xamDataGrid_findNoteAlert_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_noIsDoubleClick = true;
                string text = NoteAlertText(ActiveItem(sender));
                // A double-click adds the row's text to the patient's note or alert list, unless
                // it is already there.
                if (text != null && !PatNoteAlertList().Contains(text))
                {
                    PatNoteAlertList().Add(text);
                }
            }
            catch { }
        }

        private void xamDataGrid_findInsurance_RecordActived(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                Insurance insurance = ActiveItem(sender) as Insurance;
                if (insurance != null)
                {
                    m_noOrderVM.Insurance.Copy(insurance);
                    // Copy changes the existing object, so the reference stays the same. Setting
                    // DataContext to null and back makes the panel's bindings read the copied
                    // values again.
                    this.dropPanelFindInsurance.DataContext = null;
                    this.dropPanelFindInsurance.DataContext = m_noOrderVM.Insurance;
                }
            }
            catch { }
        }

        private void xamDataGrid_findInsurance_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_noIsDoubleClick)
            {
                m_noIsDoubleClick = false;
                return;
            }
            // Reloads the active row into the panel, as record activation does.
            xamDataGrid_findInsurance_RecordActived(sender, null);
        }

        private void xamDataGrid_findInsurance_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                m_noIsDoubleClick = true;
                Insurance insurance = ActiveItem(sender) as Insurance;
                // A copy of the picked insurer is added to the order's list only when no entry
                // there has an equal Insurer name.
                if (insurance != null && !m_noOrderVM.listOrderIns.Any(x => x.Insurer.Equals(insurance.Insurer)))
                {
                    Insurance insu = new Insurance();
                    insu.Copy(insurance);
                    m_noOrderVM.listOrderIns.Add(insu);
                }
            }
            catch { }
        }
        #endregion GridEvents
    }
}
