/*
 * Shows the current owner's alerts in a grid, filtered by a date range and the Open radio button,
 * and lets the user clear a single alert. On load it presets the date pickers, binds the Search
 * routed command to this window, and takes the owner from the OWNER setting. It then binds a first
 * AlertListModel covering the last seven days. Searching rebuilds the model from the pickers'
 * local dates converted to UTC strings. Clearing an alert calls the native workflow trigger, shows
 * the result in a dialog and then searches again with the current filters.
 */
using System;
using System.Text;
using System.Windows;
using MelbeMex;
using System.Data;
using SyroTec.Settings;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Windows.Controls;
using SyroTec.Common;
using MelbeMex.User_Control;
using System.Data.SqlClient;
using SyroTec.Utils;


namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for AlertList.xaml
    /// </summary>
    public partial class AlertList : Window
    {
        /// <summary>
        /// Routed command bound in AlertList_Loaded, so it only reaches OnExecutedCommands once the
        /// window has loaded.
        /// </summary>
        public static readonly RoutedCommand SearchCommand = new RoutedCommand("Search", typeof(AlertList));

        /// <summary>
        /// Owner id sent with every model query and workflow call; it stays empty until
        /// AlertList_Loaded fills it.
        /// </summary>
        private string m_owner = "";

        public AlertList()
        {
            InitializeComponent();
            Owner = SyroTec.Common.Functions.GetOwnerWindow();
        }

        private void AlertList_Loaded(object sender, RoutedEventArgs e)
        {

            xamdtFrom.SelectedDate = DateTime.Now.AddDays(-7);
            xamdtTo.Text = "";
            rbOpen.IsChecked = true;

            this.CommandBindings.Add(new CommandBinding(SearchCommand, OnExecutedCommands));
            // Keeps the text before the first '|', so "A|B" gives "A"; a value with no '|' is used
            // whole.
            m_owner = settings.OWNER.Split('|')[0];

            // The first query starts at midnight of the UTC day seven days back, rather than at
            // the local-midnight-to-UTC value that Search computes.
            DateTime fromdate =  DateTime.UtcNow.AddDays(-7);
            fromdate = new DateTime(fromdate.Year, fromdate.Month, fromdate.Day, 0, 0, 0);

            // Uses the RAS handle when it is set and falls back to the general handle otherwise,
            // the same choice made in Search and btnCloseAlert_Click.
            xamDataGrid_Alerts.DataSource = new AlertListModel(m_owner, fromdate.ToString("yyyy-MM-dd HH:mm:ss"), "", true, settings.Hhandle_RAS == null ? settings.Hhandle : settings.Hhandle_RAS);

        }

        private static void OnExecutedCommands(Object sender, ExecutedRoutedEventArgs e)
        {
            // The cast assumes the binding's sender is the AlertList window, since the binding is
            // added to this window's own CommandBindings.
            var obj = (AlertList)sender;
            if (e.Command == AlertList.SearchCommand)
            {
                obj.Search(sender, e);
            }
        }

        private void Search(object sender, ExecutedRoutedEventArgs e)
        {
            using (SyroTec.WaitCursor cursor = new SyroTec.WaitCursor())
            {

                string vFrom = "";
                string vTo = "";

                if (xamdtFrom.SelectedDate.HasValue)
                {
                    DateTime tmpDate = Convert.ToDateTime(xamdtFrom.SelectedDate);
                    // Local midnight converted to UTC, so in UTC+2 the chosen day starts at
                    // 22:00:00 of the previous UTC day.
                    DateTime tmpdt = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 0,0,0, DateTimeKind.Local).ToUniversalTime();
                    vFrom = tmpdt.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (xamdtTo.SelectedDate.HasValue)
                {
                    DateTime tmpDate = Convert.ToDateTime(xamdtTo.SelectedDate);
                    // The end of the local day, 23:59:59; in UTC+2 that becomes 21:59:59 UTC on
                    // the same day.
                    DateTime tmpdt = new DateTime(tmpDate.Year, tmpDate.Month, tmpDate.Day, 23, 59, 59, DateTimeKind.Local).ToUniversalTime();
                    vTo = tmpdt.ToString("yyyy-MM-dd HH:mm:ss");
                }
                
                xamDataGrid_Alerts.DataSource = new AlertListModel(m_owner, vFrom, vTo, rbOpen.IsChecked.Value, settings.Hhandle_RAS == null ? settings.Hhandle : settings.Hhandle_RAS);
            }
        }

        private void btnCloseAlert_Click(object sender, RoutedEventArgs e)
        {
            // Each grid row's button has the row's DataRecord as its DataContext, and that
            // record's DataItem is the Alert behind the row.
            Alert alert = (Alert)(((Button)sender).DataContext as DataRecord).DataItem;

            JalmetixQRC.Handle h_ras = settings.Hhandle_RAS == null ? settings.Hhandle : settings.Hhandle_RAS;
            // If the handle fails validation, the method returns with no dialog and no refresh.
            if (!JalmetixQRC.ValidatePqrHandle(h_ras, null))
                return;

            int ret = JalmetixQRC.ExternFunctions.pqr_TriggerResultWorkflow(h_ras.GetHandle, m_owner, alert.UID, "NA", 5888, 10, "", "", "");
            
            string msg = string.Empty;
            // The code treats a return value of exactly 1 as success; any other value shows the
            // failure text.
            if (ret != 1)
                msg = "Clear alert failed.";
            else
                msg = SyroTec.Common.Functions.GetString("resClearAlert");

            var dlg = new SyroTec.Common.frmDialog(msg, "", false, false, false, "OK", "", "");
            dlg.ShowDialog();

            // Reloads the grid so it reflects the alert's new state under the filters currently on
            // screen.
            Search(null, null);

        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove is only valid while the left button is down, so the call is guarded by that
            // check.
            if (e.LeftButton == MouseButtonState.Pressed) this.DragMove();
        }

        private void btnexit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
