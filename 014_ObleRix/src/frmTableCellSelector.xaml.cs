/*
 * Holds a window built for one RptTable and its SrExchange. The constructor keeps both, caches the
 * table's source sections and then calls InitGrid, which creates a GridDataSource list and steps
 * through the table's column header indices. The OK and Cancel buttons both just close the window.
 * GridDataSource is a plain row type of four string properties.
 */
using SRExchange;
using System.Collections.Generic;
using System.Windows;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmTableCellSelector.xaml
    /// </summary>
    public partial class frmTableCellSelector : Window
    {
        #region Fields

        private RptTable currentTable;
        private SrExchange srx;
        private List<RptSection> sections;

        #endregion Fields

        #region Constructors

        public frmTableCellSelector()
        {
            InitializeComponent();
        }

        public frmTableCellSelector(SrExchange _srx, RptTable curTable) : this()
        {
            this.srx = _srx;
            this.currentTable = curTable;
            // SourceSections is read once here, before InitGrid, so later members see this cached
            // list rather than a fresh call.
            this.sections = curTable.SourceSections();
            this.InitGrid();
        }

        #endregion Constructors

        #region Methods

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void InitGrid()
        {
            List<GridDataSource> ds = new List<GridDataSource>();

            for (int c = 0; c < this.currentTable.columnHeaders.Count; c++)
            {
            }
        }

        #endregion Methods
    }

    public class GridDataSource
    {
        #region Constructors

        public GridDataSource()
        {
        }

        #endregion Constructors

        #region Properties

        public string rowName { get; set; }
        public string section { get; set; }
        public string entryName { get; set; }
        public string format { get; set; }

        #endregion Properties
    }
}
