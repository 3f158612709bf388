using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SyroTec;
using SyroTec.Common;
using MelbeMex.AppClass;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmStudyCentric : System.Windows.Window
    {
        #region Window Display

        /// <summary>
        /// Shows a dialog over the study list; inModalDialog is set while it is open, so a study
        /// sent from outside meanwhile first shows the incoming-study popup.
        /// </summary>
        public static void ShowModal(Window window)
        {
            inModalDialog = true;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                inModalDialog = false;
            }
        }

        private void ShowForm()
        {
            Logger.Instance.WriteToLogInformation("ShowForm");
            this.Show();
            EnableBGThreads();
        }

        private void frmStudyCentric_Closing(object sender, CancelEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("frmStudyCentric_Closing");
            DisableBGThreads();
            if (myIdleTimer != null)
            {
                myIdleTimer.Stop();
                myIdleTimer = null;
            }
            if (m_mailslot != null)
                m_mailslot.Close();
            if (m_mailslotECG != null)
                m_mailslotECG.Close();
        }

        /// <summary>
        /// Closing the list itself (not a log-off or a switch to the order list) ends the program.
        /// </summary>
        private void PatientCentric_Closed(object sender, EventArgs e)
        {
            if (Instance == this)
                Instance = null;
            if (!m_LogOff && !m_isSwitchOtherView)
                Application.Current.Shutdown();
        }

        #endregion //Window Display

        #region Dashboard Bar

        /// <summary>
        /// Switches to the order list (full rights only).
        /// </summary>
        private void homeBtn_Click(object sender, RoutedEventArgs e)
        {
            Logger.Instance.WriteToLogInformation("homeBtn_Click");
            if (!AppClass.Common.isFullRights())
            {
                frmDialog fd = new frmDialog(Functions.GetString("resInsufAcctRight"), "", false, false, false, "OK", "", "");
                ShowModal(fd);
                return;
            }
            SaveShortCutsInLayout();
            m_isSwitchOtherView = true;
            DisableBGThreads();
            SwitchTo(this, new OrderCentric.OrderView());
        }

        /// <summary>
        /// Puts the next window (the other list or the login window) in place of the list window.
        /// </summary>
        internal static void SwitchTo(Window window, Window next)
        {
            Application.Current.MainWindow = next;
            next.Show();
            window.Close();
        }

        /// <summary>
        /// Logs off and goes back to the login window; sender "NOSAVE" (log-off sent through the
        /// mail slot) leaves PCLayout.ini as it is.
        /// </summary>
        private void logoutBtn_Click(object sender, RoutedEventArgs e)
        {
            LogoffToLogin(sender as string == "NOSAVE", Settings.settings.JalmetixServerDesc_Bar);
        }

        private void Logoff()
        {
            logoutBtn_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Choosing another server logs off and opens the login window on that server.
        /// </summary>
        private void comboServer_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            string server = Convert.ToString(m_utDashBoardBar.ComboServer.SelectedItem);
            if (_InSwitchServer || string.IsNullOrEmpty(server) || server == Settings.settings.JalmetixServerDesc_Bar)
                return;
            _InSwitchServer = true;
            LogoffToLogin(false, server);
        }

        private void LogoffToLogin(bool noSave, string server)
        {
            Logger.Instance.WriteToLogInformation("Logoff");
            if (!noSave)
                SaveShortCutsInLayout();
            m_LogOff = true;
            LogOut(() =>
            {
                CloseOpenedReadingPanelByMailSlot("");
                DisableBGThreads();
                SaveAndUploadGridLayout();
            });
            SwitchTo(this, new MainWindow(server, false, false));
        }

        /// <summary>
        /// Hands a close request to the reading panels open now. Read back from the mail slot it
        /// would come too late: after the list closed its slot at log off, or after the panel
        /// reopened by "resume" subscribed, which it would close too.
        /// </summary>
        private void CloseReadingPanels(string request)
        {
            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                foreach (frmReadingPanel panel in Application.Current.Windows.OfType<frmReadingPanel>().ToList())
                    panel.GoBackNotShowStudyList(request);
            }));
        }

        /// <summary>
        /// Log off of the study list and the order list (and closing the order list): after the
        /// window's own work stops, removes this dashboard's sign-in record, uploads the profile
        /// first when set to, then logs both handles out.
        /// </summary>
        internal static void LogOut(Action stop)
        {
            Settings.settings.InLogout = true;
            try
            {
                stop?.Invoke();
                ServerInfoFromINI.SignOut();
                AppClass.Common.ClearLicenseHandle(AppClass.PCLayoutINI.GeneralSetting.Instance.bAutoUploadProfile, true);
            }
            finally
            {
                Settings.settings.InLogout = false;
            }
        }

        private void LaunchAlertForm()
        {
            ShowModal(new AlertList());
        }

        private void LaunchExpiredForm()
        {
            ShowModal(new ExpiredList());
        }

        #endregion //Dashboard Bar

        #region Shortcut Menu

        private ContextMenu ShortcutContextMenu(ComboBoxItem item)
        {
            ContextMenu menu = new ContextMenu();
            MenuItem rename = new MenuItem { Header = "Rename", Tag = item };
            rename.Click += mnuRename_Click;
            MenuItem delete = new MenuItem { Header = "Delete", Tag = item };
            delete.Click += mnuDelete_Click;
            menu.Items.Add(rename);
            menu.Items.Add(delete);
            // the items detach their handler when clicked, so they are attached again on opening
            menu.Opened += (s, e) =>
            {
                rename.Click -= mnuRename_Click;
                rename.Click += mnuRename_Click;
                delete.Click -= mnuDelete_Click;
                delete.Click += mnuDelete_Click;
            };
            return menu;
        }

        #endregion //Shortcut Menu

        #region Background Threads

        private void EnableBGThreads()
        {
            Logger.Instance.WriteToLogInformation("Enable BG Threads");
            if (m_LogOff || m_isSwitchOtherView)
                return;
            if (m_worker == null)
                m_worker = CreateBackgroundWorker();
            if (ShortcutButtonSqlCount && m_workerLiveTile == null)
                m_workerLiveTile = CreateLiveTileBackgroundWorker();
            timer_Start(Settings.settings.Polling_Interval);
        }

        /// <summary>
        /// Starts the next refresh unless one is running or a full query is on.
        /// </summary>
        private void CheckBGWorker()
        {
            lock (this)
            {
                if (m_worker == null || m_worker.IsBusy)
                    return;
                if (!Settings.settings.bStudyListFullQuery)
                    m_worker.RunWorkerAsync();
            }
        }

        private void InitializeAutoLogoffFeature()
        {
            Autologoff = new AutoLogOff(this, Logoff);
            InitializeIdleTimer();
        }

        /// <summary>
        /// Starts the idle count of the automatic log-off again.
        /// </summary>
        private void InitializeIdleTimer()
        {
            if (myIdleTimer != null)
            {
                myIdleTimer.Stop();
                myIdleTimer = null;
            }
            if (Autologoff != null && Autologoff.Minutes > 0)
            {
                myIdleTimer = new IdleTimer(Autologoff.Minutes, () =>
                {
                    DisableBGThreads();
                    if (Autologoff.Run())
                    {
                        EnableBGThreads();
                        InitializeIdleTimer();
                    }
                });
            }
        }

        #endregion //Background Threads

        #region Reading Panel

        private void CreateECGMailSlot(string modality)
        {
            if (m_mailslotECG != null || !(modality == "ECG" || modality == "EKG"))
                return;
            string mailslotName = @"\\.\mailslot\MelbeMexECGMailSlot";
            m_mailslotECG = new csMailSlot(mailslotName, mailslotName);
            m_mailslotECG.Connect();
        }

        /// <summary>
        /// Opens the reading panel for the study (reading panel or ECG reading panel by the general
        /// settings).
        /// </summary>
        private void LaunchPanelForStudy(string studyKey, string mode, DataRecord record)
        {
            Logger.Instance.WriteToLogInformation("LaunchPanelForStudy " + mode);
            m_sModel.StudyKeyForQuery = studyKey;
            DataRow row = m_sModel.OneStudy;
            if (row == null)
                return;

            string modality = row["Modality"].ToString();
            CreateECGMailSlot(modality);
            if ((AppClass.PCLayoutINI.GeneralSetting.Instance.bReadingPanel && !modality.Equals("ECG")) ||
                (AppClass.PCLayoutINI.GeneralSetting.Instance.bECGReadingPanel && modality.Equals("ECG")))
            {
                if (!Settings.settings.StudyKeyforReadingPanel.Contains(studyKey.ToLower()))
                    Settings.settings.StudyKeyforReadingPanel.Add(studyKey.ToLower());
                StudyClass studyClass = DataAdapter.ConvertAsStudyClass(row);
                int imgCount = 0;
                StudyCentricEvents.ShowPriors(
                    Window.GetWindow(this),
                    studyClass,
                    mode,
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
                    GetDataRowRptCreated);
            }
            if (RunMinimized)
                this.WindowState = WindowState.Minimized;
        }

        private void xamDataGrid_Study_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DataRecord record = xamDataGrid_Study.ActiveRecord as DataRecord;
            DataRowView row = record == null ? null : record.DataItem as DataRowView;
            if (row == null || !row.Row.Table.Columns.Contains("StudyKey"))
                return;
            LaunchPanelForStudy(Convert.ToString(row["StudyKey"]), "DoubleClick", record);
        }

        /// <summary>
        /// Opens the next study of the list with a report to sign, after the given study.
        /// </summary>
        public void GoToNext(string studyKey)
        {
            List<DataRow> rows = GetDataRowRptCreated(studyKey);
            if (rows.Count > 0)
                LaunchPanelForStudy(Convert.ToString(rows[0]["StudyKey"]), "Next", null);
        }

        /// <summary>
        /// The studies of the list in report-created state, in list order, starting after
        /// studyKey (all of them when it is not in the list).
        /// </summary>
        private List<DataRow> GetDataRowRptCreated(string studyKey)
        {
            List<DataRow> rows = new List<DataRow>();
            if (m_studydatasource == null)
                return rows;
            string rptCreated = ((int)JalmetixDataTrans.GetStatusIDAsInt("Rpt Created")).ToString();
            List<DataRow> all = m_studydatasource.Cast<DataRowView>().Select(v => v.Row).ToList();
            int start = all.FindIndex(r => string.Equals(Convert.ToString(r["StudyKey"]), studyKey, StringComparison.OrdinalIgnoreCase)) + 1;
            for (int i = start; i < all.Count; i++)
            {
                if (Convert.ToString(all[i]["StatusID"]) == rptCreated)
                    rows.Add(all[i]);
            }
            return rows;
        }

        /// <summary>
        /// Lists the objects of a listed study again (after the reading panel added one).
        /// </summary>
        private void AddImageDirect(string owner, string instanceUID, string studyKey)
        {
            if (m_studydatasource == null)
                return;
            DataRow row = m_studydatasource.Table.Select("StudyKey=" + SQL.SqlValue(studyKey)).FirstOrDefault();
            if (row == null)
                return;
            DateTime studyDate;
            int dateint = DateTime.TryParse(Convert.ToString(row["StudyDate"]), out studyDate) ? Convert.ToInt32(studyDate.ToString("yyyyMMdd")) : 0;
            AddImageRecordsToChildTable(dateint, instanceUID, studyKey, owner, Convert.ToString(row["StatusID"]));
        }

        /// <summary>
        /// Keeps a search just saved from the filter, so the next WritePCLayout writes it.
        /// </summary>
        internal void AddCustomSearch(CustomButtonSettings search)
        {
            if (m_CustomSettingCollection == null)
                m_CustomSettingCollection = m_sModel.CustomSettingCollection;
            m_CustomSettingCollection[search.buttonname] = search;
            if (!m_sModel.buttonoptions.Contains(search.buttonname))
                m_sModel.buttonoptions.Add(search.buttonname);
        }

        #endregion //Reading Panel

        #region Grid

        private void xamDataGrid_Study_RecordExpanding(object sender, RecordExpandingEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            DataRowView row = record == null ? null : record.DataItem as DataRowView;
            if (row == null || !row.Row.Table.Columns.Contains("StudyKey"))
                return;
            string studyKey = Convert.ToString(row["StudyKey"]);
            int dateint = 0;
            DateTime studyDate;
            if (DateTime.TryParse(Convert.ToString(row["StudyDate"]), out studyDate))
                dateint = Convert.ToInt32(studyDate.ToString("yyyyMMdd"));
            int rows = AddImageRecordsToChildTable(dateint, Convert.ToString(row["InstanceUID"]), studyKey, Convert.ToString(row["Owner"]), Convert.ToString(row["StatusID"]));
            m_RecordClass = new ChildRecordClass(studyKey, rows);
            m_bClickExpander = true;
        }

        /// <summary>
        /// Hides the key columns of the study rows.
        /// </summary>
        private void HideFields(FieldLayout layout)
        {
            foreach (string name in new string[] { "StudyKey", "PatientKey", "InstanceUID", "StatusID", "ModifiedDate" })
            {
                Field field = layout.Fields.FirstOrDefault(f => f.Name == name);
                if (field != null)
                    field.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The object rows show the descriptions only.
        /// </summary>
        private void HideChildFields(FieldLayout layout)
        {
            foreach (Field field in layout.Fields)
            {
                if (!field.Name.StartsWith("Description"))
                    field.Visibility = Visibility.Collapsed;
            }
        }

        private void DisplayRecordNumberInProgressBar(int total)
        {
            int shown = m_studydatasource == null ? 0 : m_studydatasource.Count;
            m_TotalRecordNumber = total;
            lblRecordNumber.Content = shown.ToString() + " / " + total.ToString();
        }

        #endregion //Grid
    }
}
