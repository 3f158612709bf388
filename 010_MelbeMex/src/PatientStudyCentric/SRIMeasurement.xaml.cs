/*
 * A WPF control that shows the measurement rows of one category in a grid and lets the user edit
 * only their value column. Picking a category loads its rows into the grid, and each committed
 * edit recalculates values, marks the report as changed and completes the pending measurement
 * to-do. In viewing mode the value column is made read-only and edits are ignored.
 */
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using SyroTec;
using SyroTec.Settings;

using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for SRIMeasurement.xaml
    /// </summary>
    public partial class SRIMeasurement : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null when built with the parameterless constructor; RequestMeasureDefsXYT and
        /// CellUpdated return early in that case.
        /// </summary>
        private SRImain srimain;
        private DataRecordPresenter m_drp;
        private bool _bDisabled;
        public bool hasChanged { get; set; }


        public SRIMeasurement()
        {
            this.InitializeComponent();
        }

        public SRIMeasurement(SRImain srimain_in) : this()
        {
            srimain = srimain_in;
            // Viewing mode makes the control read-only: FieldLayoutInitialized locks the value
            // field and CellUpdated ignores edits.
            _bDisabled = srimain._iReportEnum == settings.ReportEnum.Viewing;
            hasChanged = false;
            comboCats.ItemsSource = SRIretrieveOutComes.getCategories();
            // Setting the index fires comboCats_SelectionChanged, so the grid is filled with the
            // first category's rows.
            comboCats.SelectedIndex = 0;
        }

        /// <summary>
        /// Gives the report the measurement definitions the XYT measuring tools offer: the names
        /// of the entries of its measurement sections.
        /// </summary>
        public void RequestMeasureDefsXYT()
        {
            if (srimain == null) return;
            srimain.srExch.measureDefs = srimain.srExch.rptSections.Where(s => s.secType == RptSection.SectType.measurment)
                .SelectMany(s => s.rptGroups).SelectMany(g => g.GetMyRptEntries()).Select(re => re.menuString).ToArray();
        }

        private void comboCats_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This replaces the grid's list; CellUpdated later reads whatever list is current back
            // from DataSource.
            xamDataGrid_MS.DataSource = SRIretrieveOutComes.getCatData(comboCats.SelectedItem.ToString());
        }

        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captured on preview mouse-down; EditModeStarted takes the record being edited
            // from its own event args.
            m_drp = sender as DataRecordPresenter;
        }

        private void xamDataGrid_MS_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Only the layout keyed "FieldLayout" is locked.
            if (_bDisabled && Equals(e.FieldLayout.Key, "FieldLayout"))
            {
                e.FieldLayout.Fields["value"].Settings.AllowEdit = false;
            }
        }

        private void xamDataGrid_MS_CellUpdated(object sender, CellUpdatedEventArgs e)
        {
            if (_bDisabled || srimain == null) return;
            hasChanged = true;
            var dr = e.Record;
            if (dr.DataItem is SRImeasuredb)
            {
                // Besides the edited row, this is also given the exchange object and every row now
                // shown in the grid.
                SRIretrieveOutComes.getCalValue((SRImeasuredb)dr.DataItem,srimain.srExch, 
                    xamDataGrid_MS.DataSource as BindingList<SRImeasuredb>);
                // Only the first measurement to-do is refreshed in the preview and marked done.
                var toDo = srimain.srExch.toDos.FirstOrDefault(x => x.secType == RptSection.SectType.measurment);
                if (toDo != null)
                {
                    srimain.preview?.updateSection(toDo.rptSection.report);
                    toDo.done = true;
                    srimain.enableSignBtn(false);
                }
            }
        }

        private void xamDataGrid_MS_EditModeStarted(object sender, EditModeStartedEventArgs e)
        {
            var dr = e.Cell.Record;
            if (dr.DataItem is SRImeasuredb)
            {
                var smdb = (SRImeasuredb)dr.DataItem;
                // Prior values are looked up by the row's database name and unit, and the first
                // one is preselected.
                comboPriors.ItemsSource = SRIretrieveOutComes.getPriorData(smdb.dbname, smdb.unit, "PedEcho", srimain.hc);
                comboPriors.SelectedIndex = 0;
            }
        }

        private void xamDataGrid_MS_CellActivated(object sender, CellActivatedEventArgs e)
        {
            // Together these tests mean focus stays only on an editable "value" cell; any other
            // cell is skipped by a simulated Tab.
            if (e.Cell.Field.Settings.AllowEdit == false
                || (e.Cell.Field.Settings.AllowEdit == true && ((FieldItem)e.Cell.Field).Name != "value"))
            {
                xamDataGrid_MS.ExecuteCommand(DataPresenterCommands.CellNextByTab);
                e.Handled = true;
            }
        }
    }
}
