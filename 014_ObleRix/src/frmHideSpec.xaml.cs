/*
 * Lets the user tick which entries of a report group are chosen, starting from an array of entry
 * IDs. The constructor wraps each entry of the group in an RptEntryWrapper, pre-ticks those whose
 * entryID is in the given array, and binds the list to lbEntries. OK replaces rptValues with the
 * ticked IDs and sets isOK; Cancel leaves rptValues as passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyroTec.Common;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmHideSpec.xaml
    /// </summary>
    public partial class frmHideSpec : Window
    {
        private RptGroup mGrp;
        private BindingList<RptEntryWrapper> blRE;
        public string selectedList;
        public string[] rptValues;
        public bool isOK = false;

        public frmHideSpec()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A null rpValues is accepted and leaves every entry unticked.
        /// </summary>
        public frmHideSpec(RptGroup grp, string[] rpValues) : this()
        {
            mGrp = grp;
            rptValues = rpValues;
            blRE = new BindingList<RptEntryWrapper>();
            RptEntryWrapper rew = null;
            foreach (RptEntry re in grp.GetMyRptEntries())
            {
                rew = new RptEntryWrapper(re);
                if (rpValues != null && rpValues.Contains(re.entryID))
                {
                    rew.selected = true;
                }
                blRE.Add(rew);
            }
            lbEntries.DataContext = blRE;
            lbEntries.ItemsSource = blRE;

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The IDs are sorted by entryID with the default string ordering, so ticking B2 then
            // A1 yields rptValues of A1, B2. With nothing ticked the result is an empty array and
            // isOK is still set.
            IOrderedEnumerable<RptEntryWrapper> selRE = blRE.Where(re => re.selected == true).OrderBy(rew => rew.re.entryID);
            List<string> lstRE = new List<string>();
            foreach (RptEntryWrapper rew in selRE)
            {
                lstRE.Add(rew.re.entryID);
            }
            rptValues = lstRE.ToArray();
            isOK = true;
            Close();
        }

        /// <summary>
        /// Any change of selection in the list unticks every entry, the same as the Clear button
        /// below.
        /// </summary>
        private void lbSpec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (RptEntryWrapper re in blRE)
            {
                re.selected = false;
            }
        }

        private bool validSelections(IEnumerable<RptEntryWrapper> selREW)
        {
            if (selREW == null || selREW.Count() == 0)
            {
                frmDialog dlg = new frmDialog("No Entries selected");
                dlg.ShowDialog();
                return false;
            }
            return true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (RptEntryWrapper re in blRE)
            {
                re.selected = false;
            }
        }
    }
}
