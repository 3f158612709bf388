/*
 * Lets the user pick reading physicians, reconcile the study against an order, unlock individual
 * fields and browse the study's series. m_ClickedReadingLabel is shared by the three reading
 * handlers. When it is ReadingMD they work with up to two physician names joined by "~"; otherwise
 * they work with a single AccountID for the reader or the alternate reader. Order lists come from
 * OrderOpModel, built from the filter combo index, MRN, accession, last name, the open-status flag
 * and a lower date bound two days before the study date. Activating an order copies its columns
 * into ViewUpdate and sets the m_OrderRec flags by comparing UID and owner with m_ViewUpdate. The
 * series view loads rows through StudySeries, and a double-click downloads and launches a file or
 * hands it to the shared image display.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Selection;
using static Infragistics.Windows.Utilities;
using Infragistics.Windows;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using MelbeMex.AppClass;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Common = SyroTec.Common;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmViewUpdate.xaml
    /// </summary>
    public partial class frmViewUpdate : Window
    {
        /// <summary>
        /// Rebuilds the target reading field from the grid selection; SelectReading_Selected calls
        /// it after every toggle. With the ReadingMD label and records "A" then "B" selected,
        /// ReadingMD becomes "A~B"; with any other label only the first record's AccountID is
        /// stored.
        /// </summary>
        private void btnhideHeaderFindReading_Click(object sender, RoutedEventArgs e)
        {
            // The field is cleared before it is refilled, so deselecting every record leaves it
            // empty instead of keeping the old choice.
            if (m_ClickedReadingLabel == ReadingMD)
            {
                ViewUpdate.ReadingMD = String.Empty;
            }
            else if (m_ClickedReadingLabel == AddReadingMD)
            {
                ViewUpdate.ReaderID = String.Empty;
            }
            else if (m_ClickedReadingLabel == AddReadingMD2)
            {
                ViewUpdate.ReaderID2 = String.Empty;
            }
            if (xamDataGrid_findReadphy.SelectedItems != null)
            {
                int count = xamDataGrid_findReadphy.SelectedItems.Count();
                if (count > 0)
                {
                    if (m_ClickedReadingLabel == ReadingMD) //Readers list
                    {
                        // The readers list stores the display name, not the account key.
                        ViewUpdate.ReadingMD = (xamDataGrid_findReadphy.SelectedItems.First() as DataRecord).Cells["Name"].Value.ToString();
                    }
                    else
                    {
                        // Both reader-ID labels store AccountID, so the same lookup serves
                        // ReaderID and ReaderID2.
                        var value = (xamDataGrid_findReadphy.SelectedItems.First() as DataRecord).Cells["AccountID"].Value.ToString();
                        if (m_ClickedReadingLabel == AddReadingMD)
                        {
                            ViewUpdate.ReaderID = value;
                        }
                        else if (m_ClickedReadingLabel == AddReadingMD2) //alternate reading
                        {
                            ViewUpdate.ReaderID2 = value;
                        }
                    }
                }
                // A second name is appended only for the readers list. The "~" separator is added
                // only when both parts are non-empty, so an empty first name and a second name "B"
                // give "B", not "~B".
                if (count == 2 && m_ClickedReadingLabel == ReadingMD) //Readers list      
                {
                    var name = (xamDataGrid_findReadphy.SelectedItems.Last() as DataRecord).Cells["Name"].Value.ToString();
                    if (!string.IsNullOrEmpty(ViewUpdate.ReadingMD) && !string.IsNullOrEmpty(name))
                    {
                        ViewUpdate.ReadingMD = ViewUpdate.ReadingMD + "~";
                    }
                    ViewUpdate.ReadingMD = ViewUpdate.ReadingMD + name;
                }
            }
        }

        /// <summary>
        /// Preselects rows when the grid loads so an earlier choice shows again. Each row's key
        /// (Name for ReadingMD, AccountID otherwise) is checked against m_selReadings, the same key
        /// rule the click handler uses.
        /// </summary>
        private void xamDataGrid_findReadphy_InitializeRecord(object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
            if (!(e.Record is DataRecord))
                return;

            string selReader = null;
            if (m_ClickedReadingLabel == ReadingMD) //Readers list
            {
                selReader = (e.Record as DataRecord).Cells["Name"].Value.ToString();
            }
            else
            {
                selReader = (e.Record as DataRecord).Cells["AccountID"].Value.ToString();
            }
            if (m_selReadings != null && m_selReadings.Contains(selReader))
            {
                e.Record.IsSelected = true;
            }
        }
        /// <summary>
        /// Toggles the clicked row's selection by hand and marks the event handled, so the grid's
        /// default selection does not also act on it.
        /// </summary>
        private void SelectReading_Selected(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // The double-click flag is read and reset at once, so it affects only this one
            // selection event.
            bool wasDoubleClicked = isDoubleClicked;
            isDoubleClicked = false;

            try
            {
                DataRecord record = (sender as DataRecordPresenter).DataRecord;
                if (record == null || record.RecordType != RecordType.DataRecord)
                    return;

                // A double-click on a row that is already selected leaves it selected instead of
                // toggling it off.
                if (wasDoubleClicked && record.IsSelected)
                    return;

                record.IsSelected = !record.IsSelected;

                int nCount = 0;
                if (xamDataGrid_findReadphy.SelectedItems != null)
                {
                    // Reader and alternate-reader modes allow a single choice, so every other
                    // selected row is deselected. ToList copies the selection first because
                    // clearing IsSelected changes SelectedItems during the loop.
                    if (m_ClickedReadingLabel != ReadingMD)
                    {
                        foreach (ISelectableItem selRecord in xamDataGrid_findReadphy.SelectedItems.Cast<ISelectableItem>().ToList())
                        {
                            DataRecord deselectRecord = (DataRecord)selRecord;
                            if (deselectRecord != record)
                            {
                                deselectRecord.IsSelected = false;
                            }
                        }
                    }
                    nCount = xamDataGrid_findReadphy.SelectedItems.Count();
                    // The bound field is rebuilt after the selection change so it matches what the
                    // grid now shows.
                    btnhideHeaderFindReading_Click(sender, e);
                }
                if (m_ClickedReadingLabel == ReadingMD) //Readers list
                {
                    // Only the readers list shows a running count out of two, e.g. "(1/2)" after
                    // the first pick.
                    statText.Content = string.Format("Select up to 2 accounts.\t({0}/2)", nCount.ToString());
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_findReadphy_RecordActived:" + ex.Message);
            }
        }

        /// <summary>
        /// Switches to the order-reconciliation view. Other grids are unbound so stale data does
        /// not show, and the filter combo is reset to -1 before being set to 0. Setting 0 then
        /// always raises SelectionChanged and loads orders, even if 0 was selected before.
        /// </summary>
        private void navOrderRec_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                currentNavLabel = activeNavigationLabel.Order;
                xamDataGrid_SeriesList.DataSource = null;
                xamDataGrid_OrderList_Associate.DataSource = null;
                xamDataGrid_AuditList.DataSource = null;
                xamDataGrid_LinkStudy.DataSource = null;
                xamDataGrid_findRefphy.DataSource = null;
                xamDataGrid_OrderList.DataSource = null;
                ComboOrderFilterAssociate.SelectedIndex = -1;
                ShowHideButton(true);
                using (new WaitCursor())
                {
                    ComboOrderFilter.SelectedIndex = -1;
                    // Restores the last open-status choice; if the value changes, WPF raises
                    // Checked or Unchecked, which also reloads the order list.
                    chkOpenStatus.IsChecked = m_isOrderStatusOnly;
                    xamDataGrid_OrderList.FontSize = Settings.settings.Font_Size;
                    xamDataGrid_Study.FontSize = Settings.settings.Font_Size;
                    ComboOrderFilter.ItemsSource = Settings.settings.ORDER_REC_FILTER;
                    ComboOrderFilter.SelectedIndex = 0;
                }
                checkUnreadStatus("Order Reconciliation");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate navOrderRec_MouseDown error:" + ex.Message);
            }
        }

        /// <summary>
        /// Stores the open-status choice and reloads orders. The date bound is the study date minus
        /// two days, formatted yyyy-MM-dd HH:mm:ss, so orders scheduled shortly before the study
        /// stay in range.
        /// </summary>
        private void ChkOpenStatus_Checked(object sender, RoutedEventArgs e)
        {
            m_isOrderStatusOnly = chkOpenStatus.IsChecked.Value;
            var model = new OrderOpModel(m_owner, ComboOrderFilter.SelectedIndex, txtMRN.Text, txtACC.Text, txtLastName.Text, chkOpenStatus.IsChecked.Value, Convert.ToDateTime(ViewUpdate.StudyDateTime).AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            xamDataGrid_OrderList.DataSource = model.OrderDV;
        }

        /// <summary>
        /// Unlike the Checked handler, this first validates the handle. If validation fails,
        /// m_isOrderStatusOnly and the grid both keep their previous state.
        /// </summary>
        private void ChkOpenStatus_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
            {
                return;
            }

            m_isOrderStatusOnly = chkOpenStatus.IsChecked.Value;
            var model = new OrderOpModel(m_owner, ComboOrderFilter.SelectedIndex, txtMRN.Text, txtACC.Text, txtLastName.Text, chkOpenStatus.IsChecked.Value, Convert.ToDateTime(ViewUpdate.StudyDateTime).AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            xamDataGrid_OrderList.DataSource = model.OrderDV;
        }

        private void ComboOrderFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A programmatic reset to -1 raises this event too; returning here skips a needless
            // reload.
            if (ComboOrderFilter.SelectedIndex < 0)
                return;

            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
            {
                return;
            }

            var model = new OrderOpModel(m_owner, ComboOrderFilter.SelectedIndex, txtMRN.Text, txtACC.Text, txtLastName.Text, chkOpenStatus.IsChecked.Value, Convert.ToDateTime(ViewUpdate.StudyDateTime).AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            xamDataGrid_OrderList.DataSource = model.OrderDV;

            // A new order list invalidates any order chosen earlier, so all three reconciliation
            // flags are cleared until a row is activated again.
            m_OrderRec = false;
            m_OrderRecUID = false;
            m_OrderRecOwner = false;
        }

        /// <summary>
        /// Copies the activated order into ViewUpdate, but only while the form is unlocked. The
        /// result feeds the reconciliation flags read elsewhere: m_OrderRec, m_OrderRecUID and
        /// m_OrderRecOwner.
        /// </summary>
        private void xamDataGrid_OrderList_RecordActived(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if (!m_IsUnlocked)
                return;
            try
            {
                var record = (sender as XamDataGrid).ActiveRecord as DataRecord;

                if (record.RecordType != RecordType.DataRecord)
                    return;

                var ACC = record.Cells["OrderNumber"].Value.ToString().Trim();
                ViewUpdate.Modality = record.Cells["Modality"].Value.ToString();
                ViewUpdate.MRN = record.Cells["MRN"].Value.ToString();
                ViewUpdate.Lastname = record.Cells["LastName"].Value.ToString();
                ViewUpdate.Firstname = record.Cells["FirstName"].Value.ToString();
                ViewUpdate.MI = record.Cells["MiddleInitial"].Value.ToString();
                ViewUpdate.OtherName = record.Cells["OtherName"].Value.ToString();
                ViewUpdate.Sex = record.Cells["Sex"].Value.ToString();
                ViewUpdate.Accession = record.Cells["AccessionNumber"].Value.ToString();
                // DateTime.MinValue marks a missing birth date, so the picker text is blanked
                // rather than showing that value.
                ViewUpdate.BirthDate = (DateTime)record.Cells["BirthDate"].Value;
                if (ViewUpdate.BirthDate != DateTime.MinValue)
                    DOB.SelectedDate = ViewUpdate.BirthDate;
                else
                    DOB.Text = string.Empty;
                ViewUpdate.DESC = record.Cells["SchedProcStepDescription"].Value.ToString();
                // The study date is taken from the order only while its lock button has enabled
                // the field.
                if (StudyDate.IsEnabled)
                {
                    ViewUpdate.SetStudyDateTime((DateTime)record.Cells["SchedProcStepStartDate"].Value);
                    StudyDate.Value = ViewUpdate.StudyDateTime;
                }

                ViewUpdate.LinkedOrders = ACC;
                ViewUpdate.order = ACC;
                ViewUpdate.SSNalt = record.Cells["AltPatientID"].Value.ToString();
                // Weight and height are copied only if at least one of their editors is enabled.
                if (numberHeight.IsEnabled || numberWeight.IsEnabled)
                {
                    PerformStudyWeightHeightCopy(record);
                }
                ViewUpdate.Reason = record.Cells["ReasonForExam"].Value.ToString();
                ViewUpdate.Priority = record.Cells["[Priority]"].Value.ToString();
                ViewUpdate.Diagnosis = record.Cells["admittingDiagnosis"].Value.ToString();
                ViewUpdate.Location = record.Cells["SchedProcStepLocation"].Value.ToString();
                ViewUpdate.Note1 = record.Cells["PatientComments"].Value.ToString().Trim() + record.Cells["CommentsOnSchedProcStep"].Value.ToString().Trim();
                ViewUpdate.Examcode = record.Cells["SchedProcStepID"].Value.ToString();
                ViewUpdate.ReadingMD = record.Cells["SchedPerformPhysicianName"].Value.ToString();

                var ReferMD = record.Cells["ReferringPhysician"].Value.ToString();
                // Referring contact fields are cleared before the lookup, so a physician with no
                // account row does not keep the previous physician's details.
                ViewUpdate.Refer1Email = "";
                ViewUpdate.Refer1Phone = "";
                ViewUpdate.Refer1Fax = "";
                ViewUpdate.ReferID = record.Cells["ReferringNPI"].Value.ToString(); 
                if (!string.IsNullOrEmpty(ReferMD))
                {
                    // A failed handle check returns here, so Refer2MD, m_OrderRec, the UID and the
                    // owner flags are not updated for this record.
                    if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
                    {
                        return;
                    }

                    ViewUpdate.ReferMD = ReferMD;
                    // Only the first row of the referring lookup supplies email, phone and fax.
                    AcctMgrView acctMgrView = new AcctMgrView(ReferMD, m_owner, "");
                    DataView dv = acctMgrView.ReferringDV;
                    // This early return also skips everything after it, including setting
                    // m_OrderRec.
                    if (dv == null || dv.Table == null)
                        return;
                    if (dv.Table.Rows.Count > 0)
                    {
                        DataRow dr = dv.Table.Rows[0];
                        ViewUpdate.Refer1Email = dr["Email"].ToString();
                        ViewUpdate.Refer1Phone = dr["Telephone"].ToString();
                        ViewUpdate.Refer1Fax = dr["Fax"].ToString();
                    }
                }
                var OrderMD = record.Cells["RequestingPhysician"].Value.ToString();
                ViewUpdate.Refer2MD = OrderMD;
                // m_OrderRec marks that an order was chosen; m_OrderNumber and m_OrderAcc keep its
                // order number and accession for later use.
                m_OrderRec = true;
                m_OrderNumber = ACC;
                m_OrderAcc = ViewUpdate.Accession;
                var UID = record.Cells["StudyInstanceUID"].Value.ToString().Trim();
                // m_ViewUpdate holds the study as it was loaded. The UID flag is set only when the
                // order points to a different study instance.
                if (!m_ViewUpdate.UID.Equals(UID))
                {
                    m_OrderRecUID = true;
                    ViewUpdate.UID = UID;
                }
                else
                {
                    ViewUpdate.UID = m_ViewUpdate.UID;
                    m_OrderRecUID = false;
                }
                m_orderOwner = record.Cells["Owner"].Value.ToString().Trim();
                // m_OrderRecOwner is true when the order's owner differs from the study's loaded
                // owner.
                m_OrderRecOwner = m_ViewUpdate.Owner.Equals(m_orderOwner) ? false : true;
            }
            catch (Exception ex)
            {
                // On failure, the UID and owner flags and the stored owner are reset; m_OrderRec
                // keeps whatever value it had reached.
                m_OrderRecUID = false;
                m_OrderRecOwner = false;
                m_orderOwner = "";
                MessageBox.Show("Viewupdate Error in xamDataGrid_OrderList_RecordActived: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills study weight and height from the order only when the order's value is positive and
        /// the study's is not. For example, order WeightKg "70" with study weight "" gives weight
        /// "70", while a study weight of "65" is kept. UnitFormatIndex 1 fills the converted
        /// display string; any other value fills the metric field.
        /// </summary>
        private void PerformStudyWeightHeightCopy(Infragistics.Windows.DataPresenter.DataRecord Order)
        {
            string wt= Order.Cells["WeightKg"].Value.ToString();
            bool isWtGrtr0 = IsFloatGreaterThanZero(wt);
            if (isWtGrtr0 && !IsFloatGreaterThanZero(ViewUpdate.weight))
            {
                ViewUpdate.weight = wt; //need to update this as it is used to update study's weight
                if (Settings.settings.UnitFormatIndex == 1)
                {
                    ViewUpdate.WeightStr = string.IsNullOrEmpty(ViewUpdate.weight) ? "" : Common.Functions.ConvertToLbFromKg(ViewUpdate.weight);
                }
                else
                {
                    ViewUpdate.WeightKg = ViewUpdate.weight;
                }
            }
            string ht = Order.Cells["HeightCm"].Value.ToString();
            bool isHtGrtr0 = IsFloatGreaterThanZero(ht);
            if (isHtGrtr0 && !IsFloatGreaterThanZero(ViewUpdate.height))
            {
                ViewUpdate.height = ht;//need to update this as it is used to update study's height
                if (Settings.settings.UnitFormatIndex == 1)
                {
                    ViewUpdate.HeightStr = string.IsNullOrEmpty(ViewUpdate.height) ? "" : Common.Functions.ConvertFromCMtoInch(ViewUpdate.height);
                }
                else
                {
                    ViewUpdate.HeightCM = ViewUpdate.height;
                }
            }
        }

        /// <summary>
        /// Returns true only for text that parses as a float above zero: "1.5" is true, while "0",
        /// "-2", "abc", "" and null are false. Parsing follows the current culture.
        /// </summary>
        private bool IsFloatGreaterThanZero(string sValue)
        {
            if (!string.IsNullOrEmpty(sValue))
            {
                float fOut = 0f;
                if (float.TryParse(sValue, out fOut))
                    return (fOut > 0f);
            }
            return false;
        }

        #region ElementLock

        /// <summary>
        /// Each lock toggle follows the same pattern: checked enables the control at full opacity,
        /// unchecked disables it and dims it to 0.5.
        /// </summary>
        private void btnStudyDateLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnStudyDateLock.IsChecked.Value)
            {
                StudyDate.IsEnabled = true;
                StudyDate.Opacity = 1;
            }
            else
            {
                StudyDate.IsEnabled = false;
                StudyDate.Opacity = 0.5;
            }
        }
        private void btnReferLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnReferLock.IsChecked.Value)
            {
                // Unlocking also allows a blank referring physician; locking again does not reset
                // this flag.
                ViewUpdate.allowReferMDBlanks = true;
                comboRef1.IsEnabled = true;
                comboRef1.Opacity = 1;
            }
            else
            {
                comboRef1.IsEnabled = false;
                comboRef1.Opacity = 0.5;
            }
        }

        private void btnOrderingLock_Click(object sender, RoutedEventArgs e)
        {
            if (btnOrderingLock.IsChecked.Value)
            {
                ViewUpdate.allowOrderMDBlanks = true;
                comboRef2.IsEnabled = true;
                comboRef2.Opacity = 1;
                // The ordering combo's text area is also made editable or read-only, alongside
                // IsEnabled.
                comboRef2.textArea.IsReadOnly = false;

            }
            else
            {
                comboRef2.IsEnabled = false;
                comboRef2.Opacity = 0.5;
                comboRef2.textArea.IsReadOnly = true;
            }
        }

        #endregion
        #region SeriesList

        /// <summary>
        /// Switches to the series view. It unbinds the other grids, loads the series list, records
        /// the series count and starts a new StudyRecord. It then sets the associate filter to 0,
        /// which raises ComboOrderFilterAssoc_SelectionChanged, and opens the orders panel by
        /// calling navOrders_MouseDown with null arguments.
        /// </summary>
        private void navSeries_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                using (new WaitCursor())
                {
                    currentNavLabel = activeNavigationLabel.Series;
                    xamDataGrid_OrderList.DataSource = null;
                    xamDataGrid_Study.DataSource = null;
                    xamDataGrid_AuditList.DataSource = null;
                    xamDataGrid_LinkStudy.DataSource = null;
                    xamDataGrid_findRefphy.DataSource = null;
                    xamDataGrid_OrderList_Associate.DataSource = null;
                    ComboOrderFilter.SelectedIndex = -1;
                    ShowHideButton(false);
                    ComboOrderFilterAssociate.SelectedIndex = -1;
                    xamDataGrid_SeriesList.FontSize = Settings.settings.Font_Size;
                    xamDataGrid_OrderList_Associate.FontSize = Settings.settings.Font_Size;
                    xamDataGrid_Study.FontSize = Settings.settings.Font_Size;
                    SetSeriesData(m_ViewUpdate.Owner, m_ViewUpdate.UID, m_ViewUpdate.iStudyDate, m_ViewUpdate.StudyKey);
                    // SetSeriesData must run first because it assigns m_SeriesDV.
                    m_totalSeriesNumber = m_SeriesDV.Table.Rows.Count;
                    splitStudy = new StudyRecord();
                    ComboOrderFilterAssociate.ItemsSource = Settings.settings.ORDER_REC_FILTER;
                    // The earlier reset to -1 makes this assignment raise SelectionChanged every
                    // time, which loads the associate order list.
                    ComboOrderFilterAssociate.SelectedIndex = 0;
                    m_OrderRec = false;
                    navOrders_MouseDown(this, null);
                    BorderOrders.BorderThickness = new Thickness(0d, 0d, 0d, 2d);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Viewupdate navSeries_MouseDown error:" + ex.Message);
            }

        }

        /// <summary>
        /// Binds the series grid to StudySeries's view and keeps the JPEG object that the same
        /// query returns.
        /// </summary>
        private void SetSeriesData(string owner, string UID, int iStudyDate, string studykey)
        {
            StudySeries series = new StudySeries(owner, UID, iStudyDate, studykey);
            m_SeriesDV = series.SeriesDV;
            xamDataGrid_SeriesList.DataSource = m_SeriesDV;
            m_JPEGObj = series.JPEGObj;
            return;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted DataView RowFilter literal,
        /// e.g. "a'b" becomes "a''b".
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a RowFilter string. Indices 0 to 3 return a filter on MRN, accession, last name,
        /// or all three, without the account prefix. Any other index returns the account clause
        /// with "study." removed and its trailing AND stripped. For example, the prefix "X AND "
        /// becomes "X".
        /// </summary>
        private string GetFilterStudyGrid(int iselectedIndex, bool addaccount = false)
        {
            string filter = string.Empty;
            if (xamDataGrid_Study.Visibility == Visibility.Visible || addaccount)
            {
                filter = AppClass.Common.AccountWhere() + " AND ";
            }
            else if (xamDataGrid_OrderList.Visibility== Visibility.Visible)
            {
                filter = AppClass.Common.AccountWhere() + " AND ";
            }
            // Table prefixes are removed because RowFilter uses plain column names.
            filter = filter.Replace("study.", "");
            if (iselectedIndex == 0)
            {
                return "MRN='" + EscapeFilterValue(m_ViewUpdate.MRN) + "'";
            }
            else if (iselectedIndex == 1)
            {
                return "AccessionNumber='" + EscapeFilterValue(m_ViewUpdate.Accession) + "'";
            }
            else if (iselectedIndex == 2)
            {
                return "LastName ='" + EscapeFilterValue(m_ViewUpdate.Lastname) + "'";
            }
            else if (iselectedIndex == 3)
            {
                return "MRN='" + EscapeFilterValue(m_ViewUpdate.MRN) + "' AND AccessionNumber='" + EscapeFilterValue(m_ViewUpdate.Accession) + "' AND LastName ='" + EscapeFilterValue(m_ViewUpdate.Lastname) + "'";
            }
            // If the account clause is empty, the prefix is just " AND", and an empty filter is
            // returned instead.
            if (filter.Trim() == "AND")
                return string.Empty;
            if (filter.Trim().EndsWith("AND"))
            {
                filter = filter.Trim();
                // Removes four characters, the space and "AND", from the trimmed text.
                filter = filter.Substring(0, filter.Length - 4);
            }
            return filter;
        }

        /// <summary>
        /// Loads associate orders without the open-status restriction and applies the same filter
        /// to both the study grid and the order grid.
        /// </summary>
        private void ComboOrderFilterAssoc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ComboOrderFilterAssociate.SelectedIndex < 0)
                    return;

                if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle))
                {
                    return;
                }

                var model = new OrderOpModel(m_owner, ComboOrderFilterAssociate.SelectedIndex, m_ViewUpdate.MRN, m_ViewUpdate.Accession, m_ViewUpdate.Lastname, false, Convert.ToDateTime(ViewUpdate.StudyDateTime).AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"));
                var filter = GetFilterStudyGrid(ComboOrderFilterAssociate.SelectedIndex);
                // If the filter includes a ReaderID condition, everything up to the first "AND "
                // is removed. For example, "ReaderID='x' AND Owner='y'" becomes "Owner='y'".
                if (filter.Contains("ReaderID"))
                {
                    int lastIndex = filter.IndexOf("AND ");
                    if (filter.Trim() != "AND")
                        filter = filter.Substring(lastIndex + 4);
                }
                try
                {
                    // The study grid is rebound and then filtered. Errors here are swallowed, so
                    // the associate order list still loads.
                    ResetStudyDataSource(-7);
                    DataView dvStudy = xamDataGrid_Study.DataSource as DataView;
                    if (dvStudy != null)
                        dvStudy.RowFilter = filter;
                }
                catch { }
                model.OrderDV.RowFilter = filter;
                xamDataGrid_OrderList_Associate.DataSource = model.OrderDV;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("ComboOrderFilterAssoc_SelectionChanged", ex);
            }
        }

        private void xamDataGrid_SeriesList_SelectedItemChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            // m_RecordCollection keeps the currently selected series records.
            m_RecordCollection = xamDataGrid_SeriesList.SelectedItems.Records;
        }
        private void xamDataGrid_SeriesList_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // m_HighlightRecord keeps the most recently activated series row.
            m_HighlightRecord = (DataRecord)xamDataGrid_SeriesList.ActiveRecord;
        }

        /// <summary>
        /// Opens the double-clicked series file. It walks up from the click target to a
        /// DataRecordPresenter, so clicks on headers or empty space are ignored.
        /// </summary>
        private void xamDataGrid_SeriesList_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dep = e.OriginalSource as DependencyObject;
                if (dep == null)
                    return;
                var cell = Utilities.GetAncestorFromType(dep,
                    typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (cell == null)
                    return;

                if ((cell as RecordPresenter).Record != null)
                {
                    string owner = m_ViewUpdate.Owner;
                    string uid = m_ViewUpdate.UID;
                    string mrn = m_ViewUpdate.MRN;
                    // The study date is passed as text to the display call and converted back to
                    // an int for the download ID and the cache path.
                    string studydate = m_ViewUpdate.iStudyDate.ToString();
                    string modality = m_ViewUpdate.Modality;
                    string acc = m_ViewUpdate.Accession;
                    string desc = m_ViewUpdate.DESC;
                    string modifieddate = m_ViewUpdate.ModifiedDate;
                    var record = (sender as XamDataGrid).ActiveRecord as DataRecord;
                    if (record != null)
                    {
                        // The filename cell is pipe-separated: part 1 is the type code, part 2 the
                        // file name and part 3 the stored name. For example, "x|6|a|b" gives type
                        // 6, file "a" and stored name "b". Rows with fewer than four parts are
                        // skipped.
                        string[] splitFileName = record.Cells["filename"].Value.ToString().Split('|');
                        if (splitFileName.Length < 4)
                            return;

                        short imageExt = Convert.ToInt16(splitFileName[1]);
                        string filename = splitFileName[2];
                        string filename_db = splitFileName[3];

                        // These three type codes are downloaded and launched as a separate
                        // process; all other codes go to the app's image display.
                        if (imageExt == 6 || imageExt == 7 || imageExt == 10)
                        {
                            string cachpath = "";
                            if (Settings.settings.bCacheMode)
                            {
                                cachpath = Common.Functions.GetCachePath(Settings.settings.Hhandle_Query, owner, uid, Convert.ToInt32(studydate));
                            }
                            int dicomid = Convert.ToInt32(studydate);
                            var iret = MelbeMex.AppClass.Common.DownLoadFile(filename, owner, uid, dicomid, Settings.settings.bCacheMode ? cachpath : "");
                            // A negative result from the download stops before any process is
                            // started.
                            if (iret < 0)
                                return;
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            // In cache mode the file is opened by name from the cache folder.
                            // Otherwise the name is owner~studydate~uid~filename under the
                            // permanent path.
                            startInfo.FileName = Settings.settings.bCacheMode ? filename : owner + "~" + studydate + "~" + uid + "~" + filename;
                            startInfo.WorkingDirectory = Settings.settings.bCacheMode ? cachpath : Settings.settings.PICOMONLINE_Permanent_Path;
                            Process testProcess = new Process();
                            testProcess.StartInfo = startInfo;
                            testProcess.Start();
                        }
                        else
                        {
                            // The in-app display receives the study's identifying fields along
                            // with both file names and the type code.
                            AppClass.Common.DisplayImageFile(owner, uid, mrn, studydate, modality, acc, imageExt, filename, filename_db, desc, modifieddate);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in xamDataGrid_SeriesList_PreviewMouseDoubleClick:" + ex.Message);
            }
        }
        #endregion


    }
}
