/*
 * Lets the user pick prerequisite entries for a section from the entries of the first procedure
 * section. The constructor wraps each procedure entry as an unchecked row, then checks the rows
 * whose menu text matches the section's current prerequisites. Save rebuilds the section's
 * preReqEntries from the checked rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmSelectProcedures.xaml
    /// </summary>
    public partial class frmSelectProcedures : Window
    {
        public bool isChanged = false;
        private List<RptEntryProcWrapper> rptEWrapper;
        private RptSection currentSxn;

        public frmSelectProcedures()
        {
            InitializeComponent();
        }
        public frmSelectProcedures(SrExchange srx, RptSection curSxn) : this()
        {
            RptSection procSxn = srx.rptSections.Where(x => x.secType == RptSection.SectType.procedure).FirstOrDefault();
            // With no procedure section the window opens empty and rptEWrapper stays null, so Save
            // then only closes and isChanged remains false.
            if (procSxn == null)
                return;

            List<RptEntry> lstOfAllEntries =
                procSxn.rptGroups.ToList().SelectMany(rptG => rptG.GetMyRptEntries()).ToList();

            currentSxn = curSxn;
            
            rptEWrapper = new List<RptEntryProcWrapper>();
            foreach (RptEntry rptE in lstOfAllEntries)
            {
                rptEWrapper.Add(new RptEntryProcWrapper(rptE));
            }
            if (currentSxn.HasPreReqSection())
            {
                foreach (RptEntry linkedE in currentSxn.preReqEntries.ToList())
                {
                    // Only the first row with the same menuString is checked. If two procedure
                    // entries both read X, a prerequisite X checks only the first of them.
                    foreach (RptEntryProcWrapper rptEW in rptEWrapper.Where(rptEW => rptEW.menuString == linkedE.menuString).ToList())
                    {
                        rptEW.selected = true;
                        break;
                    }
                }
            }
            lbProc.ItemsSource = rptEWrapper;
            lbProc.DataContext = rptEWrapper;
        }

        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            if (rptEWrapper != null)
            {
                isChanged = true;
                // The undo object is created from currentSxn before its prerequisite list is
                // cleared below.
                prerequisiteEntriesUndo preq = new prerequisiteEntriesUndo(currentSxn);
                
                if (currentSxn.preReqEntries == null)
                    currentSxn.preReqEntries = new List<RptEntry>();
                else
                    currentSxn.preReqEntries.Clear();
                    
                // Checked rows are added in list order, so the new prerequisites follow the
                // procedure section's group and entry order.
                foreach (RptEntryProcWrapper rptEW in rptEWrapper)
                {
                    if (rptEW.selected)
                    {
                        currentSxn.preReqEntries.Add(rptEW.rptE);
                    }
                }
            }
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isChanged = false;
            Close();
        }
    }

    /// <summary>
    /// Row model shared by the measurement and procedure pickers. selected and menuString are
    /// properties, while rptE and rule are fields, so WPF data binding can reach only the first
    /// two. The two-argument constructor differs from the three-argument one by starting checked.
    /// </summary>
    class RptEntryProcWrapper
    {
        internal RptEntry rptE;
        public Rule rule;
        public bool selected { get; set; }

        internal RptEntryProcWrapper(RptEntry re, Rule rul, bool sel = false)
        {
            rptE = re;
            rule = rul;
            selected = sel;
        }
        internal RptEntryProcWrapper(RptEntry re)
        {
            rptE = re;
            rule = null;
            selected = false;
        }
        internal RptEntryProcWrapper(RptEntry re, Rule rul)
        {
            rptE = re;
            rule = rul;
            selected = true;
        }

        public string menuString
        {
            get { return rptE.menuString; }
        }
    }
}
