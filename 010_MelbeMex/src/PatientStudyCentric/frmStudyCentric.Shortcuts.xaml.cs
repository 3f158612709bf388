/*
 * Saves the window's shortcut searches and layout state to PCLayout.ini and manages the shortcut
 * combo box and the toolbar of shortcut buttons dragged out of it. One saved search is held by
 * name in m_CustomSettingCollection, in cbItems as a combo item, in m_sModel.buttonoptions and, if
 * placed, in shortCutButtons and DropTarget.Children. Rename and delete change all of these
 * together and then rewrite the INI. A drag starts when the left button goes down and records the
 * item and point, begins in PreviewMouseMove once the move passes the system drag distance, and
 * ends in DropTarget_Drop. A DispatcherTimer drives periodic storage checks and the background and
 * live-tile workers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SyroTec.Common;
using AppClass = MelbeMex.AppClass;
using PCLayoutINI = MelbeMex.AppClass.PCLayoutINI;
using Functions = SyroTec.Common.Functions;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmStudyCentric : Window
    {
        /// <summary>
        /// Returns at once without Permission_Rights. Each entry in m_CustomSettingCollection
        /// becomes one INI section. When writeIncludeSearch is false the per-search keys are
        /// skipped, but the name list, last selection, toolbar buttons, dictation flag and
        /// filter-button state are still written. Any exception is logged and not rethrown.
        /// </summary>
        internal void WritePCLayout(bool writeIncludeSearch = true)
        {
            if (!Settings.settings.Permission_Rights)
                return;

            try
            {
                // Plain concatenation, so INIPath must already end with a directory separator for
                // this to name a file inside it.
                string INIpathUser = Settings.settings.INIPath + "PCLayout.ini";
                // Collects every non-manual search name followed by "|", e.g. "Today|MyCT|" for
                // two custom searches, in the order the collection enumerates its keys.
                string btnNames = "";
                foreach (var key in m_CustomSettingCollection.Keys)
                {
                    var value = m_CustomSettingCollection[key];
                    string pButtonName;
                    // The manual-search entry is refreshed from the live filter control first, so
                    // its section holds the fields currently on screen. Its buttonname already has
                    // the "_Study_" prefix, so the prefix is not added again, and it is left out
                    // of btnNames.
                    if (value.buttonname == "_Study_ManualSearch")
                    {
                        // UpdateObject takes value by ref, so the section name is read from
                        // value.buttonname only after this call.
                        m_utFilter.UpdateObject(ref value, "_Study_ManualSearch");
                        pButtonName = value.buttonname;
                    }
                    else
                    {
                        pButtonName = "_Study_" + value.buttonname;
                        btnNames += value.buttonname + "|";
                    }
                    
                    // Text fields go through filterStr. Status, Modality, DateButtonClick, sort
                    // and direction are written exactly as held.
                    if (writeIncludeSearch)
                    { 
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Acc", filterStr(value.acct), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_AltID", filterStr(value.AltID), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Desc", filterStr(value.description), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Diagnosis", filterStr(value.diagnosis), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Tech", filterStr(value.tech), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Notes", filterStr(value.notes), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "DOB", filterStr(value.DOB), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_First", filterStr(value.first), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_FollowUp", filterStr(value.followup), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Last", filterStr(value.last), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Location", filterStr(value.location), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_MRN", filterStr(value.MRN), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Order", filterStr(value.order), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Owner", filterStr(value.owner), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Priority", filterStr(value.priority), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Reading", filterStr(value.readingphysician), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Reason", filterStr(value.reason), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Refer", filterStr(value.referring), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Remarks2", filterStr(value.remarks), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "Sex", filterStr(value.sex), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_Source", filterStr(value.source), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "Status", value.status, INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_OtherName", filterStr(value.othername), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_ExamCode", filterStr(value.examcode), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_toage", filterStr(value.toAge), INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_fromage", filterStr(value.fromAge), INIpathUser, false);
                        // Stored as "1|days|hours|", with an empty hours value written as "0". For
                        // example days "3" and hours "" give "1|3|0|".
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "Days", "1|" + value.days + "|" + (value.hours == String.Empty ? "0" : value.hours) + "|", INIpathUser, false);
                        // The check-box flag comes first, so a checked from-date of "x" is stored
                        // as "1|x|". ToDate follows the same pattern.
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "FromDate", (value.isfromdatechecked ? "1" : "0") + "|" + value.fromdate + "|", INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "ToDate", (value.istodatechecked ? "1" : "0") + "|" + value.todate + "|", INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "Modality", value.modality, INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "DateButtonClick", value.DateButton, INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_sort", value.sort, INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_direction", value.direction, INIpathUser, false);
                        SyroTec.Utils.ReadWriteINIfile.SaveSectionValue(pButtonName, "n_datedex", value.dateComboIndex.ToString(), INIpathUser, false);
                    }
                }

                // An empty selection is recorded as the manual search. Otherwise the selected
                // item's content is stored, and Convert.ToString turns null content into an empty
                // string.
                if (comboShortcut.SelectedIndex == -1)
                     SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("Power List", "LastSelectedSearchOption", "_Study_ManualSearch", INIpathUser, false);
                else
                {
                    var ComboBoxItem = comboShortcut.SelectedItem as System.Windows.Controls.ComboBoxItem;
                    SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("Power List", "LastSelectedSearchOption", Convert.ToString(ComboBoxItem?.Content), INIpathUser, false);
                }

                // Only the custom names go here. The manual search is excluded in the loop above.
                SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("Dashboard_Custom Search Settings", "CustomSearchOptions", btnNames, INIpathUser, false);
                // The old toolbar list is removed and then rebuilt from the buttons actually on
                // DropTarget, so no entry remains for a button that was taken off.
                SyroTec.Utils.ReadWriteINIfile.DeleteSectionValue("ShortcutButton", "Button", INIpathUser);
                SaveOnlyCustomButtons();
                // The dictation flag is stored as "1" or "0".
                SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("Power List", "DictationFiles", PCLayoutINI.GeneralSetting.Instance.bDictationFiles ? "1" : "0", INIpathUser, false);

                // Saved as "startupName|Hide" or "startupName|Show". For example, "Today|Hide"
                // when the hide-filters button is collapsed.
                string hideShowStatus = m_utFilter.hideFiltersBtn.Visibility == Visibility.Collapsed ? "Hide" : "Show";
                SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("Power List", "FilterButtonStatus", m_utFilter.buttonstartup + '|' + hideShowStatus, INIpathUser, false);
                // Writes the accumulated section values to the file.
                SyroTec.Utils.ReadWriteINIfile.Save(INIpathUser);
            }
            catch (Exception ecc)
            {
                SyroTec.Logger.Instance.WriteException("Study Centric WritePCLayout error", ecc);
            }

        }

        /// <summary>
        /// Opens the settings dialog modally and gives it the logoff action and a SettingsChange
        /// callback. The callback reapplies changed settings when the dialog calls it. After the
        /// dialog closes, the statistics are refreshed only if a main handle exists.
        /// </summary>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("btnSetting_Click");
            var settingsForm = new MelbeMex.frmSettings(AppClass.Common.ucDragonForReport);
            settingsForm.logoffAction = Logoff;
            settingsForm.SettingsChange = () =>
            {
                try
                {
                    // The wait cursor covers the whole reapply step and is restored when the using
                    // block ends, even on an exception.
                    using (new SyroTec.WaitCursor())
                    {
                        // The shared reporting control is created lazily, only in
                        // single-reading-panel mode and only if it does not exist yet.
                        if (Settings.settings.bOneReadingPanel && AppClass.Common.ucDragonForReport == null)
                            AppClass.Common.ucDragonForReport = new MelbeMex.User_Control.ReportingEdit(null);
                        m_utFilter.EnableDisableFields();
                        // Marks the status combo as changed so the filter treats its value as new.
                        m_utFilter.StatusComboBoxChanged = true;

                        // A prefetch change first clears the shortcut selection. With
                        // m_TriggerShortcutCombo set, that also unchecks every toolbar button
                        // through comboShortcut_SelectionChanged.
                        if (settingsForm.PrefetchSettingChanged)
                        {
                            comboShortcut.SelectedIndex = -1;
                            setupPrefetchWork();
                        }
                        setupPrefetchColumn();
                        // The grid refresh and font change run under lock(this), the same lock
                        // CheckLiveTileWorker takes, so they do not overlap a live-tile worker
                        // start.
                        if (settingsForm.AppearanceChanged)
                            lock (this)
                            {
                                RefreshGridWithGlobalFilter();
                                xamDataGrid_Study.FontSize = Settings.settings.Font_Size;
                            }
                        // Export and DICOM retrieve settings are reloaded from m_INIpath, so
                        // changes saved by the dialog take effect without reopening the window.
                        m_StudyExport = MelbeMex.AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile.GetStudyExportCollection(m_INIpath); //get export pcl settings
                        m_DicomRetrieve = MelbeMex.AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile.GetDICOMSettingCollection(m_INIpath); //get Dicom Retrieve settings

                        //reconnect RAS
                        if (AppClass.PCLayoutINI.GeneralSetting.Instance.alertRemotePort != "" && AppClass.PCLayoutINI.GeneralSetting.Instance.alertRemoteIP != "")
                            Settings.settings.Hhandle_RAS = SyroTec.Utils.JalmetixQRC.LoginWithUP(Settings.settings.UserName, Settings.settings.PassWord, AppClass.PCLayoutINI.GeneralSetting.Instance.alertRemoteIP, Convert.ToUInt16(AppClass.PCLayoutINI.GeneralSetting.Instance.alertRemotePort));
                    }
                }
                catch (Exception ecc)
                {
                    // Only an "Invalid Handle" failure closes the dialog. Every other exception is
                    // dropped without a log entry.
                    if (ecc.Message == "Invalid Handle")
                        settingsForm.Close();
                }
            };
            // Blocks until the dialog closes, so the statistics update below sees the final
            // settings.
            ShowModal(settingsForm);

            //update statistic
            if (Settings.settings.Hhandle != null)
                m_utDashBoardBar.SetStaticsVisible();
        }

        private void RefreshGridWithGlobalFilter()
        {
            // Reapplies the stored global filter to the study data source, passing true as its
            // second argument.
            FilterStudyCentricDataSource(m_GlobalFilter, true);
        }

        /// <summary>
        /// Brings the grid in line with one edited study. Edit mode is ended first so the grid is
        /// not holding the row. The row with the same StudyKey is then updated, or deleted if the
        /// study lost its patient data. The changes are accepted and the active record is
        /// committed.
        /// </summary>
        private void RefreshDataViewAfterUpdate(StudyClass dr)
        {
            xamDataGrid_Study.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges, m_drp.Record);
            var studyKey = dr.StudyKey;
            // Select is used only to learn whether any row matches. The key is quoted with
            // AddQuote before it goes into the filter expression.
            var row = m_studydatasource.Table.Select("StudyKey=" + Functions.AddQuote(studyKey));
            if (row.Length > 0)
            {
                foreach (System.Data.DataRow dra in m_studydatasource.Table.Rows)
                {
                    // Deleted rows are skipped because reading a field of a deleted DataRow
                    // throws.
                    if (dra.RowState != System.Data.DataRowState.Deleted && Convert.ToString(dra["StudyKey"]) == studyKey)
                    {
                        // Both MRN and Fullname must be non-empty to keep the row. If either is
                        // missing, the row is deleted.
                        if (!string.IsNullOrEmpty(dr.MRN) && !string.IsNullOrEmpty(dr.Fullname))
                            StudyCentricEvents.UpdateDataRow(dra, dr);
                        else
                        {
                            try
                            {
                                dra.Delete(); // if study record does not have patient data, that means patient info has been removed, and we need to remove this study row too.
                            }
                            catch (Exception) { }
                        }
                        // Stops at the first match, so if keys repeat only one row is changed.
                        break;
                    }
                }
                // AcceptChanges makes a deletion final, so the row leaves the table instead of
                // staying in the Deleted state.
                m_studydatasource.Table.AcceptChanges();
            }
            xamDataGrid_Study.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.CommitChangesToActiveRecord, m_drp.Record);
        }

        #region ShortcutComboBox Section
        
        /// <summary>
        /// When m_TriggerShortcutCombo is false, selection changes leave buttonstartup and the
        /// toolbar check states untouched.
        /// </summary>
        private void comboShortcut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_TriggerShortcutCombo)
                return;

            var cbi = comboShortcut.SelectedItem as ComboBoxItem;

            // With no item or no content, the toolbar is cleared through an empty name, and
            // buttonstartup keeps its previous value.
            if (cbi == null || cbi.Content == null)
            {
                m_selectItem = string.Empty;
            }
            else
            {
                m_selectItem = cbi.Content.ToString();
                m_utFilter.buttonstartup = m_selectItem;
            }
            ShortCutButtonClick(m_selectItem);
        }

        /// <summary>
        /// Checks exactly the toolbar button whose ID equals sName and unchecks all others. An
        /// empty name unchecks every button.
        /// </summary>
        private void ShortCutButtonClick(string sName)
        {
            foreach (var s in DropTarget.Children.OfType<User_Control.shortcutBtnControl>())
            {
                s.contentBtn.IsChecked = (s.ID == sName);
            }
        }

        /// <summary>
        /// Saves the current layout before m_CustomSettingCollection is replaced by the model's
        /// collection, so edits to the old collection are written first. It then selects the combo
        /// item for item, adding one if needed.
        /// </summary>
        private void SelectButtonIndex(string item)
        {
            WritePCLayout();

            m_CustomSettingCollection = m_sModel.CustomSettingCollection;

            // Every item in cbItems must have non-null Content, because Equals is called on it.
            ComboBoxItem cbItem = cbItems.FirstOrDefault(i => i.Content.Equals(item));
            // A new name gets a combo item. Names in FilterDateButton get no context menu, so they
            // cannot be renamed or deleted from the combo. An empty item leaves cbItem null and
            // clears the selection.
            if (cbItem == null && !string.IsNullOrEmpty(item))
            {
                cbItem = new ComboBoxItem();
                cbItem.Content = item;
                if (!Settings.settings.FilterDateButton.Contains(item))
                    cbItem.ContextMenu = ShortcutContextMenu(cbItem);
                cbItems.Add(cbItem);
            }

            comboShortcut.ItemsSource = cbItems;
            comboShortcut.SelectedItem = cbItem;
            RefreshShortCutArray();
        }

        /// <summary>
        /// Removes a saved search after a Yes answer. Its INI section, model entry, settings entry,
        /// combo item, live-tile entry and toolbar button are all removed under m_LockLiveTile.
        /// Answering No changes nothing.
        /// </summary>
        private void DeleteShortcut(ComboBoxItem cbi)
        {
            if (cbi == null || string.IsNullOrEmpty(cbi.Content as string))
                return;

            string sName = cbi.Content as string;

            SyroTec.Common.frmDialog frm = new SyroTec.Common.frmDialog(Functions.GetString("resDelShortcutQs") + " " + sName, "", false, false, true, "Yes", "No");
            ShowModal(frm);
            if (!frm.IsOK)
                return;
            
            lock (m_LockLiveTile)
            {
                // The section is removed first. WritePCLayout below writes only what is left in
                // m_CustomSettingCollection, so the section is not recreated.
                SyroTec.Utils.ReadWriteINIfile.RemoveSection("_Study_" + sName, Settings.settings.INIPath + "PCLayout.ini");

                m_sModel.buttonoptions.Remove(sName);
                m_CustomSettingCollection.Remove(sName);
                
                // Clears the selection before the item is removed from cbItems.
                comboShortcut.SelectedIndex = -1;

                // Names in FilterDateButton keep their combo item. Their saved section and toolbar
                // button are still removed.
                if (!Settings.settings.FilterDateButton.Contains(sName))
                {
                    if (cbItems.Contains(cbi))
                        cbItems.Remove(cbi);
                }

                ShortCutSetting?.ShortCutList.Remove(sName);

                if (shortCutButtons.ContainsKey(sName))
                {
                    var btn = shortCutButtons[sName];
                    DropTarget.Children.Remove(btn);
                    shortCutButtons.Remove(sName);
                }

                WritePCLayout(); // it writes out m_utFilter.buttonstartup obj to the PCLayout.ini
                RefreshShortCutArray();
            }
        }
        
        /// <summary>
        /// Assumes the event source is the MenuItem and that its Tag holds the ComboBoxItem. The
        /// handler is detached first, so a repeated click on this menu item does not start a second
        /// delete.
        /// </summary>
        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {
            var menu = e.Source as MenuItem;
            menu.Click -= mnuDelete_Click;
            menu.Icon = null;
            var cbi = menu.Tag as ComboBoxItem;
            DeleteShortcut(cbi);
        }

        /// <summary>
        /// Renames a saved search everywhere it is held. The item is selected first so that
        /// buttonstartup and the criteria shown in the dialog describe it. Cancelling or entering
        /// an empty name changes nothing.
        /// </summary>
        private void RenameShortcut(ComboBoxItem cbi)
        {
            if (cbi == null || string.IsNullOrEmpty(cbi.Content as string))
                return;

            if (comboShortcut.SelectedItem != cbi)
                comboShortcut.SelectedItem = cbi;
            string sOldName = cbi.Content as string;

            frmshortcut frm = new frmshortcut(true);
            frm.ButtonNameList = m_sModel.buttonoptions;
            frm.lblCriteria.Text = m_utFilter.buttonstartup + "\r\n" + m_utFilter.GetCurrentFilterContent();
            // sOldName must have an entry in m_CustomSettingCollection. The sorting box only
            // reflects whether a sort is saved and is hidden from the user.
            frm.chkSorting.IsChecked = !string.IsNullOrEmpty(m_CustomSettingCollection[sOldName].sort);
            frm.chkSorting.Visibility = Visibility.Hidden;
            ShowModal(frm);

            if (!frm.IsOK || string.IsNullOrEmpty(frm.sName))
                return;

            lock (m_LockLiveTile)
            {
                string sNewName = frm.sName;
                // The same settings object moves to the new key, and its buttonname is updated so
                // WritePCLayout writes it under "_Study_" plus the new name.
                var cus = m_CustomSettingCollection[sOldName];
                m_CustomSettingCollection.Remove(sOldName);
                m_CustomSettingCollection.Add(sNewName, cus);
                m_CustomSettingCollection[sNewName].buttonname = sNewName;


                // The existing toolbar button is kept and re-keyed, so it keeps its position on
                // DropTarget. ID, label and tooltip are all changed because handlers match buttons
                // by ID.
                if (shortCutButtons.ContainsKey(sOldName))
                {
                    var btn = shortCutButtons[sOldName];
                    shortCutButtons.Remove(sOldName);
                    ShortCutSetting?.ShortCutList.Remove(sOldName);
                    ShortCutSetting?.ShortCutList.Add(sNewName);

                    shortCutButtons[sNewName] = btn;
                    btn.labelText = sNewName;
                    btn.ID = sNewName;
                    btn.contentBtn.ToolTip = sNewName;
                    btn.Refresh();
                }

                m_utFilter.buttonstartup = sNewName;
                // Replaces the name at its old index, so the option order is kept. The old name
                // must be present, otherwise IndexOf gives -1 and the indexer throws.
                int index = m_sModel.buttonoptions.IndexOf(sOldName);
                m_sModel.buttonoptions[index] = sNewName;

                cbi.Content = sNewName;
                comboShortcut.SelectedItem = cbi;

                comboShortcut.Refresh();
                RefreshShortCutArray();
            }
            // Runs after the lock is released and writes only when the profile allows it.
            SaveShortCutsInLayout();
        }

        private void mnuRename_Click(object sender, RoutedEventArgs e)
        {
            var menu = e.Source as MenuItem;
            menu.Click -= mnuRename_Click;
            menu.Icon = null;
            var cbi = menu.Tag as ComboBoxItem;
            RenameShortcut(cbi);
        }

        /// <summary>
        /// Copies the global button options, so the shared list is not changed, and appends "Last
        /// Selected" before publishing the result as the startup choices.
        /// </summary>
        private void RefreshShortCutArray()
        {
            var shortCutButtonOptions = new System.Collections.Generic.List<string>(PCLayoutINI.SettingButtonOptions.Instance.ButtonOptions);
            shortCutButtonOptions.Add("Last Selected");
            PCLayoutINI.GeneralSetting.Instance.ShortCutStartup = shortCutButtonOptions;
        }
        #endregion ShortcutComboBox Section

        #region ShortcutEventSection

        /// <summary>
        /// A drag starts only while the left button is held, no drag is running, and the press
        /// landed on a combo item. Presses over the drop-down's StyleScrollViewer are ignored so
        /// scrolling is not read as a drag. The move must exceed the system minimum drag distance
        /// on either axis.
        /// </summary>
        private void comboShortcut_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && !m_IsDragging && !string.IsNullOrEmpty(m_itemcontent))
            {
                var stackPanel = comboShortcut.Template.FindName("StyleScrollViewer", comboShortcut) as ScrollViewer;
                if (stackPanel != null && stackPanel.IsMouseOver)
                    return;

                System.Windows.Point mousePos = e.GetPosition(null);

                if (Math.Abs(mousePos.X - m_startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(mousePos.Y - m_startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    StartDragCustomCursor(e);
            }
        }

        /// <summary>
        /// Records which item is under the mouse at the press, and where the press happened, for
        /// the move and drop handlers. The item content is an empty string when no item is under
        /// the mouse.
        /// </summary>
        private void comboShortcut_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var cbi = comboShortcut.LivePreviewItem as ComboBoxItem; //LivePreviewItem(the tag made the logic work)
            m_itemcontent = Convert.ToString(cbi?.Content);
            m_startPoint = e.GetPosition(null);
        }

        /// <summary>
        /// DoDragDrop blocks until the drop or cancel. The feedback handler is attached only for
        /// that time, and m_IsDragging stays true so moves during the drag do not start another
        /// one. The payload is empty text; the dragged name travels in m_itemcontent.
        /// </summary>
        private void StartDragCustomCursor(System.Windows.Input.MouseEventArgs e)
        {
            GiveFeedbackEventHandler handle = comboShortcut_GiveFeedback;
            comboShortcut.GiveFeedback += handle;
            m_IsDragging = true;

            var dataObj = new DataObject(System.Windows.DataFormats.Text, string.Empty);
            DragDrop.DoDragDrop(comboShortcut, dataObj, System.Windows.DragDropEffects.Move);

            comboShortcut.GiveFeedback -= handle;
            m_IsDragging = false;
        }

        /// <summary>
        /// The cursor is read once from an embedded resource and cached in m_allOpsCursor. Turning
        /// off the default cursors keeps the system from replacing it during the drag.
        /// </summary>
        private void comboShortcut_GiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            if (m_allOpsCursor == null)
            {
                Stream stream = Assembly.GetAssembly(typeof(SyroTec.Logger)).GetManifestResourceStream("SyroTec.Images.document.cur");
                m_allOpsCursor = new System.Windows.Input.Cursor(stream);
                stream.Close();
            }
            System.Windows.Input.Mouse.SetCursor(m_allOpsCursor);
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Adds a toolbar button for the dragged name. Nothing is added without a recorded name or
        /// when a button with that name already exists. In those cases the handler returns before
        /// saving.
        /// </summary>
        void DropTarget_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (string.IsNullOrEmpty(m_itemcontent))
            {
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(typeof(string)))
            {
                try
                {
                    if (shortCutButtons.ContainsKey(m_itemcontent))
                    {
                        e.Handled = true;
                        return;
                    }

                    // With live-tile counts on, the button is added under m_LockLiveTile, the lock
                    // the other live-tile code in this class takes.
                    if (ShortcutButtonSqlCount)
                    {
                        lock (m_LockLiveTile)
                        {
                            var button = CreateButton(m_itemcontent);
                            DropTarget.Children.Add(button);
                            shortCutButtons[m_itemcontent] = button;
                        }
                    }
                    else
                    {
                        var button = CreateButton(m_itemcontent);
                        DropTarget.Children.Add(button);
                        shortCutButtons[m_itemcontent] = button;
                    }
                }
                catch { }
            }
            e.Handled = true;

            // Saves the toolbar list. With live-tile counts on, ShortCutSetting is then reset to
            // null.
            SaveOnlyCustomButtons();
            if (ShortcutButtonSqlCount)
                lock (m_LockLiveTile)
                {
                    ShortCutSetting = null;
                }
        }

        /// <summary>
        /// Writes the toolbar names in on-screen order, leaving out "Manual Search" and "Add New
        /// ...". For example, toolbar buttons Manual Search, Today and MyCT give "Today|MyCT|". The
        /// result goes to m_INIpath and is saved at once.
        /// </summary>
        private void SaveOnlyCustomButtons()
        {
            var btnArray = DropTarget.Children.OfType<User_Control.shortcutBtnControl>();
            string custBtnNames = string.Empty;
            foreach (var s in btnArray)
            {
                var v = s.ID;
                if (v == "Manual Search" || v == "Add New ...")
                    continue;
                custBtnNames += v + "|";
            }

            SyroTec.Utils.ReadWriteINIfile.SaveSectionValue("ShortcutButton", "Button", custBtnNames, m_INIpath, false);
            SyroTec.Utils.ReadWriteINIfile.Save(m_INIpath);
        }

        private void SaveShortCutsInLayout()
        {
            // Writes only with permission rights, a profile that is not read-only, and IsHandleOut
            // false.
            if (Settings.settings.Permission_Rights && !Settings.settings.Profile_Readonly_Rights && !Settings.settings.IsHandleOut)
                WritePCLayout();
        }

        // Creates a new button when dropped onto the tool panel area
        private User_Control.shortcutBtnControl CreateButton(string Name)
        {
            // init the custom button
            var button = new User_Control.shortcutBtnControl(); ;
            // The name is used as ID, label and tooltip. The ID is what the remove, rename and
            // click handlers match against.
            button.ID = Name;
            button.labelText = Name;
            button.contentBtn.ToolTip = Name;
            button.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            button.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            // Remove is always available. Rename and delete are wired only for names not in
            // FilterDateButton, so date shortcuts can only be taken off the toolbar.
            button.removeClick = RemoveSCButton_Click;
            if (!Settings.settings.FilterDateButton.Contains(Name))
            {
                button.renameClick = RenameSCButton_Click;
                button.deleteBtnClick = DeleteSCButton_Click;
            }

            // Every click on the button goes to Button_Click.
            button.ShortCutBtnClickEvent = Button_Click;
            return button;
        }
        
        private void RemoveSCButton_Click(object sender, RoutedEventArgs e, object btnC)
        {
            // Get the parent of the button ie. the shortcut
            // and remove it through the drop target
            lock (m_LockLiveTile)
            {
                // Only takes the button off the toolbar. The saved search and its combo item stay.
                // Re-entering m_LockLiveTile on the same thread below is allowed by C# locks.
                string name = btnC.ToString();
                if (shortCutButtons.ContainsKey(name))
                {
                    var btn = shortCutButtons[name];
                    DropTarget.Children.Remove(btn);
                    shortCutButtons.Remove(name);
                }
                SaveOnlyCustomButtons();
                if (ShortcutButtonSqlCount)
                    lock (m_LockLiveTile)
                    {
                        ShortCutSetting = null;
                    }
            }
        }

        /// <summary>
        /// Finds the combo item by the button's name and renames through RenameShortcut. If no item
        /// matches, RenameShortcut receives null and returns. With live-tile counts on,
        /// ShortCutSetting is reset afterward.
        /// </summary>
        private void RenameSCButton_Click(object sender, RoutedEventArgs e, object btnC)
        {
            string btnContent = btnC.ToString();
            ComboBoxItem cbi = cbItems.FirstOrDefault(i => i.Content.Equals(btnContent));
            RenameShortcut(cbi);
            if (ShortcutButtonSqlCount)
                lock (m_LockLiveTile)
                {
                    ShortCutSetting = null;
                }
        }

        private void DeleteSCButton_Click(object sender, RoutedEventArgs e, object btnC)
        {
            ComboBoxItem cbItem;
            lock (m_LockLiveTile)
            {
                // Sets m_itemcontent, the same field the drag code reads, to the button's name.
                m_itemcontent = btnC.ToString();
                cbItem = cbItems.FirstOrDefault(i => i.Content.Equals(m_itemcontent));
            }
            // DeleteShortcut asks first, outside the lock, and takes the button off the toolbar
            // only when the answer is Yes.
            DeleteShortcut(cbItem);
        }
        
        /// <summary>
        /// Only RadioButton sources are handled. All other sources are ignored.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //All radiobutton calls will toggle to this function
            if (e.Source.GetType() == typeof(RadioButton))
            {
                RadioButton rb = (RadioButton)e.Source;
                string btnName = rb.Content.ToString();
                
                // split the button name and live tile counter if there's live tile
                if (ShortcutButtonSqlCount && btnName.Contains(liveTileStr) && btnName.EndsWith(")"))
                {
                    // With live-tile counts on, the counter suffix is cut off at the last
                    // liveTileStr. For example, content "Today" + liveTileStr + "5)" becomes
                    // "Today".
                    btnName = btnName.Substring(0, btnName.LastIndexOf(liveTileStr));
                }
                
                var cbi = comboShortcut.SelectedItem as ComboBoxItem;
                // If the combo already shows this search, only buttonstartup is set. Otherwise the
                // matching item is selected, and the selection handler updates buttonstartup and
                // the check states.
                if (cbi != null && cbi.Content.Equals(btnName))
                    m_utFilter.buttonstartup = btnName;
                else
                {
                    // Looks up the raw content first, which can include the counter, and falls
                    // back to the stripped name.
                    cbi = cbItems.FirstOrDefault(i => i.Content.Equals(rb.Content));
                    if (cbi == null)  // this happens for the first item, there is no combo control
                        cbi = cbItems.FirstOrDefault(i => i.Content.Equals(btnName));
                    comboShortcut.SelectedItem = cbi;
                }

                if (ShortcutButtonSqlCount)
                    lock (m_LockLiveTile)
                    {
                        // Refreshes the live count for this button under m_LockLiveTile.
                        GetSetSQLCountForButton(null, btnName, true);
                    }
            }
        }
        #endregion ShortcutEventSection

        #region Timer Section
        /// <summary>
        /// Stops any running timer and then creates a new DispatcherTimer, so ticks run on the UI
        /// thread and only one timer raises timer_Task at a time.
        /// </summary>
        public void timer_Start(int PeriodInSeconds)
        {
            timer_Stop();

            m_Timer = new System.Windows.Threading.DispatcherTimer();
            m_Timer.Interval = TimeSpan.FromSeconds(PeriodInSeconds);
            m_Timer.Tick += timer_Task;
            m_Timer.Start();
        }

        /// <summary>
        /// Detaches and stops the timer but keeps the reference. timer_Start replaces it.
        /// </summary>
        public void timer_Stop()
        {
            if (m_Timer != null)
            {
                m_Timer.Tick -= timer_Task;
                m_Timer.Stop();
            }
        }

        /// <summary>
        /// Does nothing without a query handle. Otherwise it asks the server for three store values
        /// and shows a modal alert only when the reply code is 10. A zero value is shown blank, and
        /// any other value as "N GB".
        /// </summary>
        private void CheckServerStorage()
        {
            if (Settings.settings.Hhandle_Query == null)
                return;

            uint iVoltStore1 = 0;
            uint iVoltStore2 = 0;
            uint iVoltStore3 = 0;
            int iReply = SyroTec.Utils.JalmetixQRC.ExternFunctions.pqr_GetBrickStoreInfo(Settings.settings.Hhandle_Query.GetHandle, ref iVoltStore1, ref iVoltStore2, ref iVoltStore3);
            if (iReply == 10)
            {
                frmStorage frm = new frmStorage(Functions.GetString("reStorageAlert1") + "\r\n\n" + Functions.GetString("reStorageAlert2") + "\r\n\n" +
                    "BrickStore 1: " + (iVoltStore1 == 0 ? "" : iVoltStore1.ToString() + " GB") + "\r\n" +
                    "BrickStore 2: " + (iVoltStore2 == 0 ? "" : iVoltStore2.ToString() + " GB") + "\r\n" +
                    "BrickStore 3: " + (iVoltStore3 == 0 ? "" : iVoltStore3.ToString() + " GB"));
                ShowModal(frm);
            }
        }

        /// <summary>
        /// Counts ticks down. Storage is checked when the count reaches 0, and the count is then
        /// reset.
        /// </summary>
        private void timer_Task(object sender, EventArgs e)
        {
            if (m_NumberofPolling == 0)
            {
                // Uses integer division. For example, a Polling_Interval of 60 gives 30, so
                // storage is checked on the first tick and then on every 31st tick. A value above
                // 1800 gives 0 and a check on every tick. A value of 0 throws.
                m_NumberofPolling = 1800 / Settings.settings.Polling_Interval; //30 minutes/polling_interval = Number of pollings for a 30 mintes internval
                CheckServerStorage();
            }
            else
                m_NumberofPolling--;

            // The background worker is checked on every tick. The live-tile worker is checked only
            // when live counts are on.
            CheckBGWorker();
            if (ShortcutButtonSqlCount)
                CheckLiveTileWorker();
        }

        /// <summary>
        /// Starts the live-tile worker unless it is still busy, in which case a log line is
        /// written. The worker does not run in full-query mode. A null worker is skipped, and a
        /// failure to start is ignored.
        /// </summary>
        void CheckLiveTileWorker()
        {
            // lock(this) is the same lock the settings callback uses around its grid refresh.
            lock (this)
            {
                if (m_workerLiveTile != null && m_workerLiveTile.IsBusy)
                {
                    SyroTec.Logger.Instance.WriteToLogInformation("LiveTile worker is still BUSY.");
                    return;
                }
                if (!Settings.settings.bStudyListFullQuery)
                    try
                    {
                        m_workerLiveTile?.RunWorkerAsync();
                    }
                    catch { }
            }
        }

        #endregion Timer Section

    }

}
