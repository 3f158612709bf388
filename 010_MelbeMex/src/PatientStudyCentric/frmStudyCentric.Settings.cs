/*
 * Supports a study-list window: it counts studies for shortcut buttons, reopens reading panels
 * from mailslot messages, stops background work when the window hides, sets up grid columns and
 * sorting, and loads startup choices from the INI settings. RetrieveStudyCentricDataSource and
 * refreshGrid build SQL WHERE text and hand it to the shared model m_sModel. The model then runs
 * the query, and the grid is filtered. Prefetch background workers call prefetchDataSource to set
 * the prefetch clauses and copy the current tables into the model. On completion,
 * MergePrefetchWithDataSource copies the model's ImageReady values back into m_studydatasource and
 * m_studydatasource_STAT. The button dictionaries, the sort description fsd and these data tables
 * are shared by the UI thread and the workers, under locks in some places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Linq.Expressions;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using SyroTec;
using MelbeMex.User_Control;
using SyroTec.Common;
using MelbeMex.AppClass;
using Settings = SyroTec.Settings;
using System.Windows.Controls.Primitives;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmStudyCentric : System.Windows.Window
    {
        #region Methods

        /// <summary>
        /// Gets one shortcut button's live count and writes it into the button label on the UI
        /// thread. If GetSQL returns a nonzero value, that value is returned straight away, with no
        /// query run and the label left alone. Every other path returns 0, whether or not the label
        /// was updated. For a button with ID "CT" and a count of 12, the label becomes "CT" +
        /// liveTileStr + "12)".
        /// </summary>
        private int GetSetSQLCountForButton(BackgroundWorker worker, string btnName, bool isMainThread)
        {
            int liveTileCount = 0;
            StringBuilder btnWhere = new StringBuilder();
            string whereClause;
            // The lock covers only the lookup and the building of the WHERE text; the count query
            // and the UI update run after it is released.
            lock (m_CustomSettingCollection)
            {
                if (m_CustomSettingCollection.ContainsKey(btnName) && m_utFilter.m_StatusList != null)
                {
                    AppClass.CustomButtonSettings selectedSearchSetting = m_CustomSettingCollection[btnName];

                    // A separate StudyPatientFilterUtils, sized by the current status list, builds
                    // the clause, so the shared m_utFilter is only read here.
                    StudyPatientFilterUtils utFilter = new StudyPatientFilterUtils(m_utFilter.m_StatusList.Count);

                    int cutCount = utFilter.GetSQL(selectedSearchSetting, btnWhere);
                    if (cutCount != 0)
                    {
                        return cutCount;
                    }
                }
            }
            whereClause = btnWhere.ToString();
            // An empty clause, whether from an unknown button name or from a null status list,
            // skips the query and leaves the label unchanged.
            if (!string.IsNullOrEmpty(whereClause))
            {
                //add account site filter
                string accountWhere = AppClass.Common.AccountWhere(null);
                if (accountWhere != "")
                {
                    whereClause = string.IsNullOrEmpty(whereClause) ? accountWhere : whereClause + " AND " + accountWhere;
                }

                    liveTileCount = 0;

                    bool mediaServerDown = false;
                    //Query LiveTile counter
                    if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, worker, 0))
                        return 0;
                    // Reached only when the query handle passed validation; on a failed check the
                    // method has already returned 0 without touching the label.
                    if (!mediaServerDown)
                    {
                        // The NOLOCK table hint is added only for background callers, so their
                        // counts do not wait on row locks; a main-thread caller gets the plain
                        // table names.
                        string NOLOCK = (isMainThread) ? "" : " ( NOLOCK ) ";
                        // A clause that refers to patient columns needs both tables in the count,
                        // together with the class's whereCols and whereVals; otherwise only the
                        // study table is counted, with no column filters.
                        if (whereClause.Contains("patient."))
                        {
                            liveTileCount = SyroTec.Common.SQL.Select_Stmt_Count(new string[] { "patient " + NOLOCK, "study " + NOLOCK }, "prdatabase", whereCols, whereVals, whereClause);
                        }
                        else
                        {
                            liveTileCount = SyroTec.Common.SQL.Select_Stmt_Count(new string[] { "study " + NOLOCK }, "prdatabase", new string[0], new string[0], whereClause);
                        }
                    }

                    // A negative count leaves the label showing its previous number.
                    if (liveTileCount >= 0)
                    {
                        //update the LiveTile items,use main thread
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            // The button may have been removed after the count started, for
                            // example by GetShortcutButtonFromINI; a missing key means nothing is
                            // written.
                            lock (m_LockLiveTile)
                            {
                                if (shortCutButtons.ContainsKey(btnName))
                                {
                                    shortcutBtnControl versionControl = shortCutButtons[btnName];
                                    versionControl.labelText = versionControl.ID + liveTileStr + liveTileCount.ToString() + ")";
                                }
                            }
                        });
                    }
            }
            return 0;
        }
        /// <summary>
        /// Handles a mailslot message of the form "resume|studykey" by closing every open reading
        /// panel and reopening one for that study. Only messages with exactly two fields and a
        /// "resume" action have any effect. For example, "Resume|AB12\0" gives the action "resume"
        /// and the key "ab12".
        /// </summary>
        private void RestoreReadingPanel(string msg)
        {
            Logger.Instance.WriteToLogInformation("RestoreReadingPanel");
            string[] strVec = msg.Split('|');
            // Null characters are stripped and the text is lower-cased and trimmed, so padded or
            // mixed-case mailslot text still matches.
            string mailslotAction = strVec[0].ToLower().Trim().Replace("\0", "");
            string key = strVec.Length > 1 ? strVec[1].ToLower().Trim().Replace("\0", "") : string.Empty;

            if ((strVec.Length == 2) && mailslotAction.Equals("resume"))
            {
                // All currently open panels are closed before the new one is opened, so at most
                // one panel comes from a resume message.
                CloseOpenedReadingPanelByMailSlot("");
                // The model is given the key first and the row is read back from OneStudy; a null
                // row ends the method with the panels already closed.
                m_sModel.StudyKeyForQuery = key;

                System.Data.DataRow row = m_sModel.OneStudy;

                if (row != null)
                {
                    Func<string, List<System.Data.DataRow>> RecordRptCreated = GetDataRowRptCreated;

                    string modality = row["Modality"].ToString();
                    // The ECG mailslot is created for the study's modality even when the settings
                    // below decide not to open a panel.
                    CreateECGMailSlot(modality);

                    // Non-ECG studies need the general reading-panel option and ECG studies need
                    // the ECG one; otherwise no panel is shown.
                    if ((AppClass.PCLayoutINI.GeneralSetting.Instance.bReadingPanel && !modality.Equals("ECG")) ||
                        (AppClass.PCLayoutINI.GeneralSetting.Instance.bECGReadingPanel && modality.Equals("ECG")))
                    {
                        // The key is stored lower-cased, which matches the lower-cased removal in
                        // CloseOpenedReadingPanelByMailSlot.
                        Settings.settings.StudyKeyforReadingPanel.Add(key);
                        StudyClass StudyClass = DataAdapter.ConvertAsStudyClass(row);
                        int imgCount = 0;
                        // Invoke blocks this thread until ShowPriors returns on the UI thread; the
                        // window's own handlers are passed in so the panel can call back into this
                        // form.
                        this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            StudyCentricEvents.ShowPriors(
                                Window.GetWindow(this),
                                StudyClass,
                                "MAILSLOT_RESTORE",
                                this.homeBtn_Click,
                                this.logoutBtn_Click,
                                this.comboServer_SelectedItemChanged,
                                this.btnSetting_Click,
                                this.RefreshDataViewAfterUpdate,
                                this.HideForm,
                                this.ShowForm,
                                _filterDesc,
                                this.AddImageDirect,
                                out imgCount,
                                this.m_mailslot,
                                this.m_mailslotECG,
                                RecordRptCreated);
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Passed to ShowPriors as a callback; hiding the window also stops its timer and
        /// background workers.
        /// </summary>
        private void HideForm()
        {
            Logger.Instance.WriteToLogInformation("HideForm");
            this.Hide();

            DisableBGThreads();
        }
        /// <summary>
        /// Stops the refresh timer and tears down both background workers so they do no more work
        /// for a hidden window. Handlers are detached before CancelAsync, so a job that is still
        /// running will not raise worker_RunWorkerCompleted into this form. CancelAsync only sets
        /// CancellationPending; a DoWork that is already running stops only where it checks that
        /// flag.
        /// </summary>
        private void DisableBGThreads()
        {
            Logger.Instance.WriteToLogInformation("Disable BG Threads");
            using (new SyroTec.WaitCursor())
            {
                //stop timer
                if (m_Timer != null)
                {
                    timer_Stop();
                }
                //cancel BG thread
                if (m_worker != null)
                {
                    try
                    {
                        m_worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
                        m_worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                        m_worker.CancelAsync();
                        m_worker.Dispose();
                    }
                    finally
                    {
                        // The field is cleared in finally, so it becomes null even when Dispose
                        // throws; the exception still propagates.
                        m_worker = null;
                    }
                }

                //liveTile Thread
                if (m_workerLiveTile != null)
                {
                    try
                    {
                        m_workerLiveTile.DoWork -= new DoWorkEventHandler(liveTile_DoWork);
                        m_workerLiveTile.CancelAsync();
                        m_workerLiveTile.Dispose();
                    }
                    finally
                    {
                        m_workerLiveTile = null;
                    }

                }
            }
        }

        /// <summary>
        /// close opened reading panel
        /// </summary>
        /// <param name="studyKeyExact">if empty,close all</param>
        private void CloseOpenedReadingPanelByMailSlot(string studyKeyExact = "")
        {
            Logger.Instance.WriteToLogInformation("CloseOpenedReadingPanelByMailSlot");
            // Every tracked key gets a close message written to the mailslot and is also closed
            // locally through CloseReadingPanels; the list is then emptied.
            if (string.IsNullOrEmpty(studyKeyExact))
            {
                foreach (string one in Settings.settings.StudyKeyforReadingPanel)
                {
                    this.m_mailslot.WriteMailslot("closereadingpanel|" + one);
                    CloseReadingPanels("closereadingpanel|" + one);
                }
                Settings.settings.StudyKeyforReadingPanel.Clear();
            }
            else
            {
                this.m_mailslot.WriteMailslot("closereadingpanel|" + studyKeyExact);
                CloseReadingPanels("closereadingpanel|" + studyKeyExact);
                // The key is lower-cased before removal, because keys are stored lower-cased; the
                // messages above still carry the text as passed in.
                Settings.settings.StudyKeyforReadingPanel.Remove(studyKeyExact.ToLower());
            }
        }
        /// <summary>
        /// Sets record selection and column visibility from the current settings. Multi-record
        /// selection is allowed only when a batch option is on. ImageReady and VnaObjects are
        /// always set from their settings. Review, Modalities and Dose can only be hidden here: a
        /// column that is already collapsed stays collapsed whatever the setting says.
        /// </summary>
        private void setupPrefetchColumn()
        {
            //allow checkbox only in batch process
            if (AppClass.PCLayoutINI.GeneralSetting.Instance.bBatchProcess || AppClass.PCLayoutINI.GeneralSetting.Instance.bBatchECG)
                xamDataGrid_Study.FieldLayoutSettings.SelectionTypeRecord = SelectionType.Extended;
            else
                xamDataGrid_Study.FieldLayoutSettings.SelectionTypeRecord = SelectionType.Single;

            //show prefetchstatus column
            if (xamDataGrid_Study.Records.FieldLayout != null)
            {
                xamDataGrid_Study.Records.FieldLayout.Fields["ImageReady"].Visibility = Settings.settings.bCacheMode ? Visibility.Visible : Visibility.Collapsed;
                if (xamDataGrid_Study.Records.FieldLayout.Fields["Review"].Visibility == Visibility.Visible)
                    xamDataGrid_Study.Records.FieldLayout.Fields["Review"].Visibility = Settings.settings.IsSupportReview ? Visibility.Visible : Visibility.Collapsed;
                if (xamDataGrid_Study.Records.FieldLayout.Fields["Modalities"].Visibility == Visibility.Visible)
                    xamDataGrid_Study.Records.FieldLayout.Fields["Modalities"].Visibility = Settings.settings.IsSupportModalities ? Visibility.Visible : Visibility.Collapsed;
                //dose column support
                if (xamDataGrid_Study.Records.FieldLayout.Fields["Dose"].Visibility == Visibility.Visible)
                    xamDataGrid_Study.Records.FieldLayout.Fields["Dose"].Visibility = Settings.settings.IsSupportDose ? Visibility.Visible : Visibility.Collapsed;
                //VnaObject column
                xamDataGrid_Study.Records.FieldLayout.Fields["VnaObjects"].Visibility = m_sModel.hasVnaObjects ? Visibility.Visible : Visibility.Collapsed;

                HideFields(xamDataGrid_Study.Records.FieldLayout);
            }

            // The child layout is adjusted only when a second layout exists and its key is exactly
            // "ChildLayout".
            if (xamDataGrid_Study.FieldLayouts != null && xamDataGrid_Study.FieldLayouts.Count > 1 && xamDataGrid_Study.FieldLayouts[1].Key.Equals("ChildLayout"))
            {
                HideChildFields(xamDataGrid_Study.FieldLayouts[1]);
            }
        }

        /// <summary>
        /// Builds the shortcut buttons, then picks the startup search. The value "Last Selected"
        /// resolves to the INI's last selected search; any other value names the search itself. For
        /// example, with buttonstartup "Last Selected" and lastSelectedSearch "CT Today", the item
        /// becomes "CT Today".
        /// </summary>
        private void GetSettingsFromINI()
        {
            GetShortcutButtonFromINI();
            //get initial value of previous close from ini
            AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile INI = new AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile();
            m_buttonstartup = INI.buttonstartup;
            m_selectItem = (m_buttonstartup == "Last Selected") ? INI.lastSelectedSearch : m_buttonstartup;
            // From here on the form uses the model's collection, which GetSetSQLCountForButton
            // reads under its lock.
            m_CustomSettingCollection = m_sModel.CustomSettingCollection;
            // A known custom search, other than the manual search, is selected in the combo and
            // kept as m_LastsearchObject. Any other name leaves the combo empty and is handed to
            // the filter control instead.
            if (m_CustomSettingCollection.Keys.Contains(m_selectItem) && !m_selectItem.Equals("_Study_ManualSearch"))
            {
                if (m_selectItem.Equals(m_CustomSettingCollection.Keys.First()))
                {
                    m_TriggerShortcutCombo = true;
                }

                comboShortcut.ItemsSource = cbItems;
                m_TriggerShortcutCombo = true;
                comboShortcut.SelectedItem = cbItems.FirstOrDefault(i => i.Content.Equals(m_selectItem));

                if (m_CustomSettingCollection.Keys.Contains(m_selectItem))
                {
                    m_LastsearchObject = m_CustomSettingCollection[m_selectItem];
                }
            }
            else
            {
                comboShortcut.ItemsSource = cbItems;
                m_TriggerShortcutCombo = true;
                // The name is copied before SelectedIndex is cleared, and the copy is what the
                // filter control receives.
                string temp = m_selectItem;
                comboShortcut.SelectedIndex = -1;
                m_sModel.RecordNumber = AppClass.PCLayoutINI.GeneralSetting.Instance.StudyNumber;
                m_utFilter.buttonstartup = temp;
            }

            //restore filter status from INI
            if (m_LastsearchObject != null && m_selectItem.Equals(INI.FilterName) && INI.FilterStatus.Equals("Hide"))
            {
                // The filter panel is collapsed by raising a Click on its hide button. This
                // happens only when a saved search exists, the startup search equals the INI
                // filter name, and the stored status is "Hide".
                m_utFilter.hideFiltersBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }
        /// <summary>
        /// Rebuilds the shortcut buttons from the INI list, keyed by their text in shortCutButtons.
        /// Blank entries are skipped. A duplicate entry adds a second control to DropTarget, while
        /// the dictionary keeps only the last one. Any exception is logged and the remaining
        /// buttons are not processed.
        /// </summary>
        private void GetShortcutButtonFromINI()
        {
            ShortCutSetting = new AppClass.PCLayoutINI.ShortCut();
            try
            {
                if (ShortCutSetting.ShortCutList.Count > 0)
                {
                    foreach (string txt in ShortCutSetting.ShortCutList.Where(str => str != ""))
                    {
                        var control = CreateButton(txt);
                        DropTarget.Children.Add(control);
                        shortCutButtons[txt] = control;
                    }
                }
                else
                {
                    //clear "Custom" buttons
                    var itemsToRemove = DropTarget.Children.OfType<shortcutBtnControl>().ToList();
                    // The children are copied to a list first, because removing from
                    // DropTarget.Children while enumerating it would throw. Every shortcut button
                    // except "Manual Search" is removed from both the panel and the dictionary.
                    foreach (var item in itemsToRemove)
                    {
                        if (item.labelText != "Manual Search")//prevent getting some undealt UICustomSearch from INI file
                        {
                            DropTarget.Children.Remove(item);
                            shortCutButtons.Remove(item.labelText);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Exception in clearing shortcut buttons: " + Settings.settings.LastQueryGMTtime.ToString(), e);
            }
        }
        /// <summary>
        /// Loads the general settings once: Word support, global INI values, grid font size,
        /// profile, export and DICOM settings. It also logs in to the alert server when one is
        /// configured.
        /// </summary>
        private void GetGeneralSettings()
        {
            WordVersion.SupportWord();

            PCLayoutINI.InitialGlobalVariables();

            xamDataGrid_Study.FontSize = Settings.settings.Font_Size;

            m_Profile = ProfileINI.Instance;
            // INIPath is concatenated directly with the file name, so it must already end with a
            // path separator.
            m_INIpath = Settings.settings.INIPath + "PCLayout.ini";

            m_StudyExport = PCLayoutINI.SettingsFromPCLayOutiniFile.GetStudyExportCollection(m_INIpath);
            m_DicomRetrieve = PCLayoutINI.SettingsFromPCLayOutiniFile.GetDICOMSettingCollection(m_INIpath);

            //alert connection
            if (PCLayoutINI.GeneralSetting.Instance.alertRemotePort != "")
            {
                // The alert login happens only when both the port and the IP are non-empty.
                // Convert.ToUInt16 throws on a port that is not numeric or lies outside 0 to
                // 65535.
                if (PCLayoutINI.GeneralSetting.Instance.alertRemoteIP != "")
                {
                    Settings.settings.Hhandle_RAS = SyroTec.Utils.JalmetixQRC.LoginWithUP(Settings.settings.UserName, Settings.settings.PassWord, PCLayoutINI.GeneralSetting.Instance.alertRemoteIP, (int)Convert.ToUInt16(PCLayoutINI.GeneralSetting.Instance.alertRemotePort));
                }
            }
        }
        /// <summary>
        /// Replaces the grid sort with a single field and mirrors it into m_sModel.OrderString.
        /// With no arguments and no earlier description, it defaults to StudyDate descending. With
        /// no sort name but an earlier description, that description is reused. A named sort
        /// creates a new one. For example, ("PatientName", "") gives "PatientName Asc" and
        /// ("StudyDate", "") gives "StudyDate Desc".
        /// </summary>
        private void SetDateSorting(string sort = "", string direction = "")
        {
            xamDataGrid_Study.FieldLayouts["FieldLayout"].SortedFields.Clear();

            if (sort == string.Empty && direction == string.Empty && fsd == null)
            {
                fsd = new FieldSortDescription();
                fsd.Direction = System.ComponentModel.ListSortDirection.Descending;
                fsd.FieldName = "StudyDate";
                var field0 = xamDataGrid_Study.FieldLayouts["FieldLayout"].Fields.FirstOrDefault(f => f.Name == fsd.FieldName);
                if (field0 != null)
                    fsd.Field = field0;
            }
            else if (sort != string.Empty)
            {
                fsd = new FieldSortDescription();

                //set default direction to Descending when sorting for StudyDate
                if (sort == "StudyDate" && direction == string.Empty)
                {
                    direction = "Descending";
                }

                // Any direction text other than exactly "Descending" sorts ascending.
                fsd.Direction = (direction == "Descending") ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
                fsd.FieldName = sort;
                var field = xamDataGrid_Study.FieldLayouts["FieldLayout"].Fields.FirstOrDefault(f => f.Name == fsd.FieldName);
                // If the grid has no field with that name, only FieldName is set, and it still
                // goes into OrderString.
                if (field != null)
                    fsd.Field = field;
            }
            m_sModel.OrderString = fsd.FieldName + " " + ((fsd.Direction == System.ComponentModel.ListSortDirection.Ascending) ? "Asc" : "Desc");
            xamDataGrid_Study.FieldLayouts["FieldLayout"].SortedFields.Add(fsd);
        }
        private void ClearSorting()
        {
        }
        /// <summary>
        /// Returns null until SetDateSorting has run once.
        /// </summary>
        private FieldSortDescription GetSorting()
        {
            return fsd;
        }
        /// <summary>
        /// Prepares the model for an incremental refresh and runs its retrieval on the worker
        /// thread. It returns early, without querying, when the dashboard is blocked, the handle is
        /// out, cancellation is pending, or either query handle fails validation. Exceptions are
        /// logged and not rethrown, so the caller sees a refresh that did nothing.
        /// </summary>
        private void RetrieveStudyCentricDataSource(string filter, BackgroundWorker worker)
        {
            Logger.Instance.WriteToLogInformation("RetrieveStudyCentricDataSource");

            try
            {
                if (Settings.settings.IsBlockDashboard) return;
                if (Settings.settings.IsHandleOut) return;

                if (worker.CancellationPending)
                {
                    return;
                }

                if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, null, 10))
                    return;
                if (!SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle_Query, null, 10))
                    return;
                string whereacc = AppClass.Common.AccountWhere(null);

                // The window reaches back 180 seconds before the last query time, so changes made
                // near the previous query are fetched again. For example, a last query at 10:05:00
                // gives ModifiedDate >= '10:02:00' on the same day, formatted as yyyy-MM-dd
                // HH:mm:ss.
                DateTime lastquerytime = Settings.settings.LastQueryGMTtime.AddSeconds(-180);

                //new query studies that have been modified since the last query time
                string lastTimeWhereClause = " (ModifiedDate >=" + SyroTec.Common.Functions.AddQuote(Convert.ToDateTime(lastquerytime).ToString("yyyy-MM-dd HH:mm:ss"));
                //make sure that query will include previous query results
                if (!string.IsNullOrEmpty(m_LastStudyDate))
                {
                    //attention: cannot use order string, because result will be truncated with specified number of records
                    lastTimeWhereClause += (AppClass.PCLayoutINI.GeneralSetting.Instance.bShowExpire ? " OR (StudyDate >= " + SyroTec.Common.Functions.AddQuote(m_LastStudyDate) + " AND actionstatus in (1, 32, 536870912, -2147483648) )" : "") + ")";
                }
                else
                {
                    // Both branches close the parenthesis opened above, so the clause stays one
                    // group that can be joined with AND. With bShowExpire off, it is only the
                    // ModifiedDate test.
                    lastTimeWhereClause += (AppClass.PCLayoutINI.GeneralSetting.Instance.bShowExpire ? " OR actionstatus in (1, 32, 536870912, -2147483648) " : "") + ")";
                }
                m_sModel.RecordNumber = AppClass.PCLayoutINI.GeneralSetting.Instance.StudyNumber;
                // WhereClause combines the caller's filter with the time window.
                // WhereClauseNoFieldFilter uses only the account restriction, so the model
                // receives both forms.
                m_sModel.WhereClause = string.IsNullOrEmpty(filter) ? lastTimeWhereClause : (filter + " AND " + lastTimeWhereClause);
                m_sModel.WhereClauseNoFieldFilter = string.IsNullOrEmpty(whereacc) ? lastTimeWhereClause : (whereacc + " AND " + lastTimeWhereClause);

                // With a local cache, the prefetch clauses are rebuilt and copies of the current
                // tables are given to the model, so it does not share the bound tables.
                if (AppClass.PCLayoutINI.PriorsSetting.Instance.IsLocalCache)
                {
                    if (Settings.settings.bPrefetchStudy)
                    {
                        prefetchDataSource();
                    }
                    if (m_studydatasource != null)
                    {
                        m_sModel.dt_NONESTAT = CopyNonStatRows();
                    }
                    if (m_studydatasource_STAT != null)
                    {
                        m_sModel.dt_STAT = m_studydatasource_STAT.Table.Copy();
                    }
                }

                Settings.settings.LastQueryGMTtimeForAlert = SyroTec.Common.Functions.GetServerTime(Settings.settings.Hhandle_Query);

                // These flags are checked again because the server calls above take time; a
                // log-off or cancel in the meantime skips the retrieval.
                if (m_LogOff || Settings.settings.IsBlockDashboard || worker.CancellationPending) return;
                    m_sModel.RetrieveSource(worker);
            }
            catch (Exception e)
            {
                Logger.Instance.WriteException("Error in RetrieveStudyCentricDataSource : " + Settings.settings.LastQueryGMTtime.ToString(), e);
            }
            finally
            {
                Logger.Instance.WriteToLogInformation("OUT RetrieveStudyCentricDataSource");
            }
        }
        /// <summary>
        /// Filters the grid by a new WHERE text, then starts prefetching and records the search.
        /// bStudyListFullQuery is true only for the length of this call. A failed filter is tried a
        /// second time. If it fails again, the method returns without prefetching and the previous
        /// search, sort and direction stay recorded. An "Invalid Handle" error is rethrown after
        /// the message box; other errors are only shown.
        /// </summary>
        private void refreshGrid(string str, bool doCounts, string sort = "", string direction = "", List<string> ownersList = null)
        {
            try
            {
                if (!ignoreInThisSession)
                    showedInvalidPatternError = false;

                Settings.settings.bStudyListFullQuery = true;

                (xamDataGrid_Study.FieldLayouts["FieldLayout"].RecordFilters).Clear();

                // "None" becomes a StudyDate condition with a far-future lower bound, instead of
                // an empty string, which would apply no filter.
                if (str.Equals("None"))
                {
                    str = "StudyDate >= '9999-01-01'";
                }
                string whereAcc = AppClass.Common.AccountWhere(ownersList);
                if (!string.IsNullOrEmpty(whereAcc))
                {
                    str = string.IsNullOrEmpty(str) ? whereAcc : str + " AND " + whereAcc;
                }
                if (!FilterStudyCentricDataSource(str, doCounts, sort, direction))
                    if (!FilterStudyCentricDataSource(str, doCounts, sort, direction))
                        return;

                setupPrefetchWork();

                m_lastSearch = str;
                m_lastSort = sort;
                m_lastDirection = direction;
                //only save when configured
                if (SyroTec.Common.Functions.ServerSetting("ManualProfileUpload"))
                    WritePCLayout(true);
            }
            catch (Exception ex)
            {
                if (Settings.settings.Hhandle != null)
                {
                    MessageBox.Show("Error in refreshGrid:" + ex.Message);
                }
                if (ex.Message == "Invalid Handle")
                {
                    throw;
                }
            }
            finally
            {
                Settings.settings.bStudyListFullQuery = false;
            }
        }
        /// <summary>
        /// Starts one prefetch job unless the window has switched view or is logging off. Every
        /// worker is created and wired on the first call, detected by an empty first slot. Each
        /// call then starts only the first idle worker and does nothing when all are busy. For
        /// example, with three workers of which 0 and 1 are busy, worker 2 is started.
        /// </summary>
        private void setupPrefetchWork()
        {
            if (m_isSwitchOtherView || m_LogOff)
                return;

            if (Settings.settings.bPrefetchStudy)
            {
                if (prefetchworker_Array[0] == null)
                {
                    for (int i = 0; i < prefetchworker_number; i++)
                    {
                        prefetchworker_Array[i] = new BackgroundWorker();
                        prefetchworker_Array[i].WorkerSupportsCancellation = true;
                        prefetchworker_Array[i].DoWork += new DoWorkEventHandler(PrefetchWorker_DoWork);
                        prefetchworker_Array[i].RunWorkerCompleted += new RunWorkerCompletedEventHandler(PrefetchWorker_RunWorkerCompleted);
                    }
                }

                for (int i = 0; i < prefetchworker_number; i++)
                {
                    if (!(prefetchworker_Array[i].IsBusy))
                    {
                        prefetchworker_Array[i].RunWorkerAsync();
    
                        break;
                    }
                }

            }
        }
        /// <summary>
        /// Sets the model's prefetch WHERE clauses from the priors settings. QAHOLD sources are
        /// excluded unless they are enabled for prefetch. Setting "1" or "2" picks a fixed status
        /// list, and any other value excludes one status code. The _STAT clause selects exactly
        /// that code. For example, with QAHOLD disabled and status "1", the clause is "(Source NOT
        /// LIKE '%QAHOLD%' ) AND (StatusID in (0, 1, 32, -2147483648))".
        /// </summary>
        private void prefetchDataSource()
        {
            string whereacc = string.Empty;

            if (!AppClass.PCLayoutINI.PriorsSetting.Instance.prefetchStudyQAHOLD)
            {
                //for local fetch
                whereacc = "(Source NOT LIKE '%QAHOLD%' )";
            }

            if (AppClass.PCLayoutINI.PriorsSetting.Instance.prefetchStudyStatus == "1")
            {
                m_sModel.WhereClausePrefetch = whereacc.Equals(string.Empty) ? ("(StatusID in (0, 1, 32, -2147483648))") : (whereacc + " AND " + "(StatusID in (0, 1, 32, -2147483648))");

            }
            else if (AppClass.PCLayoutINI.PriorsSetting.Instance.prefetchStudyStatus == "2")
            {
                m_sModel.WhereClausePrefetch = whereacc.Equals(string.Empty) ? ("(StatusID in (0, 1, 2, 4, 32, -2147483648))") : (whereacc + " AND " + "(StatusID in (0, 1, 2, 4, 32, -2147483648))");
            }
            else
            {
                m_sModel.WhereClausePrefetch = whereacc.Equals(string.Empty) ? ("(StatusID <> 536870912)") : (whereacc + " AND " + "(StatusID <> 536870912)");
            }
            m_sModel.WhereClausePrefetch_STAT = whereacc.Equals(string.Empty) ? ("(StatusID = 536870912)") : (whereacc + " AND " + "(StatusID = 536870912)");
            m_sModel.DescFromFilter = _filterDesc;
        }
        /// <summary>
        /// Runs on a thread-pool thread for each prefetch job. It rebuilds the prefetch clauses and
        /// passes copies of both tables, plus the current table, to the model.
        /// </summary>
        private void PrefetchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((sender as BackgroundWorker).CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            System.Globalization.CultureInfo oldculture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Thread-pool threads are reused, so the culture is switched to CurrentLang only
                // for this job and restored in finally.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != Settings.settings.CurrentLang)
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Settings.settings.CurrentLang);

                prefetchDataSource();
                // The change flag is read and then both sources are reset, so later jobs report a
                // change only after the filter sets it again.
                m_sModel.IsPrefetchChanged = m_utFilter.isPrefetchChanged || m_firstPrefetch;
                m_utFilter.isPrefetchChanged = false;
                m_firstPrefetch = false;
                if (m_studydatasource != null)
                {
                    // The lock on the bound table is held while it is copied. A
                    // ConstraintException is ignored and leaves the model with whatever had been
                    // set before it was thrown.
                    lock (m_studydatasource)
                    {
                        DataTable dt = null;
                        try
                        {
                            dt = m_studydatasource.Table;
                            m_sModel.dt_NONESTAT = CopyNonStatRows();
                            m_sModel.dt_STAT = m_studydatasource_STAT.Table.Copy();
                            m_sModel.SetPrefetchDataSource(dt);
                        }
                        catch (ConstraintException)
                        {
                            ;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldculture;
            }
        }
        /// <summary>
        /// BackgroundWorker raises this through the synchronization context that was current when
        /// RunWorkerAsync was called.
        /// </summary>
        private void PrefetchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            MergePrefetchWithDataSource();
        }
        /// <summary>
        /// Copies ImageReady from the model's prefetch lists into the displayed STAT and non-STAT
        /// tables, matching rows by StudyKey. A row is updated only if the list has a non-ECG row
        /// with its key. The value is then taken from the first list row with that key. For
        /// example, a key that appears only on ECG rows in the list keeps its old ImageReady.
        /// </summary>
        private void MergePrefetchWithDataSource()
        {
            if (m_sModel.dtPrefetchList_STAT != null)
            {
                foreach (DataRow row in m_studydatasource_STAT.Table.Rows)
                {
                    if (m_sModel.dtPrefetchList_STAT.Select("StudyKey='" + row["StudyKey"].ToString() + "' AND Modality <> 'ECG'").Length > 0)
                    {
                        foreach (DataRow mrow in m_sModel.dtPrefetchList_STAT.Rows)
                        {
                            if (Convert.ToString(row["StudyKey"]) == Convert.ToString(mrow["StudyKey"]))
                            {
                                row["ImageReady"] = mrow["ImageReady"];
                                break;
                            }
                        }
                    }
                }
            }
            //update private data
            if (m_sModel.dtPrefetchList != null && m_studydatasource != null)
            {
                foreach (DataRow row in m_studydatasource.Table.Rows)
                {
                    if (m_sModel.dtPrefetchList.Select("StudyKey='" + row["StudyKey"].ToString() + "' AND Modality <> 'ECG'").Length > 0)
                    {
                        foreach (DataRow mrow in m_sModel.dtPrefetchList.Rows)
                        {
                            if (Convert.ToString(row["StudyKey"]) == Convert.ToString(mrow["StudyKey"]))
                            {
                                row["ImageReady"] = mrow["ImageReady"];
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies ImageReady the other way, from the model's cache list into both displayed tables.
        /// There is no modality check here. Select skips deleted rows, and the loops skip them too,
        /// because reading a deleted DataRow's fields throws.
        /// </summary>
        private void UpdateCachedWithDataSource()
        {
            if (m_sModel.dtCacheList != null)
            {
                foreach (DataRow row in m_sModel.dtCacheList.Rows)
                {
                    if (m_studydatasource_STAT.Table.Select("StudyKey='" + row["StudyKey"].ToString() + "'").Length > 0)
                    {
                        foreach (DataRow mrow in m_studydatasource_STAT.Table.Rows)
                        {
                            if (mrow.RowState != DataRowState.Deleted && Convert.ToString(mrow["StudyKey"]) == Convert.ToString(row["StudyKey"]))
                            {
                                mrow["ImageReady"] = row["ImageReady"];
                                break;
                            }
                        }
                    }
                    if (m_studydatasource.Table.Select("StudyKey='" + row["StudyKey"].ToString() + "'").Length > 0)
                    {
                        foreach (DataRow mrow in m_studydatasource.Table.Rows)
                        {
                            if (mrow.RowState != DataRowState.Deleted && Convert.ToString(mrow["StudyKey"]) == Convert.ToString(row["StudyKey"]))
                            {
                                mrow["ImageReady"] = row["ImageReady"];
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The actionstatus text is mapped by ConvertStatusToRealStatus and compared with "STAT"
        /// exactly, so case matters; any other result gives false.
        /// </summary>
        private bool IsPrioritySTAT(CellCollection cells)
        {
            //define STAT as urgentstudy
            bool result = false;
            if (AppClass.Common.ConvertStatusToRealStatus(cells["actionstatus"].Value.ToString()).Equals("STAT"))
            {
                result = true;
            }
            return result;
        }
        #endregion

    }
}
