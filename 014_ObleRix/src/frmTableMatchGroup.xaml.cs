/*
 * Shows a dialog that rebinds a grouped table column to another section and match string. OK
 * builds a new group and column into lbRptColResult and leaves the passed column unchanged.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Common;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmTableMatchGroup.xaml
    /// </summary>
    public partial class frmTableMatchGroup : System.Windows.Window
    {

        SrExchange srx;
        LBRptColumn lbRptCol;
        public LBRptColumn lbRptColResult;

        public frmTableMatchGroup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// lbItem needs a group with a sourceSect, and the section items are expected to be
        /// LBRptSection objects.
        /// </summary>
        public frmTableMatchGroup(SrExchange _srx, ItemCollection sections, LBRptColumn lbItem) : this()
        {
            this.srx = _srx;
            this.lbRptCol = lbItem;
            lblMatching.Content = lbItem.header + " on " +  lbItem.group.sourceSect.menuString;
            this.txtName.Text = lbItem.group.MatchString;
            foreach (object item in sections)
            {
                this.lbSection.Items.Add(item);
            }
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbSection.SelectedItem == null)
            {
                DataEntryUtilities.NothingSelected("");
                return;
            }

            RptTableGrpCol col = new RptTableGrpCol();
            col.MatchString = this.txtName.Text;
            col.sourceSect = (this.lbSection.SelectedItem as LBRptSection).mySection;
            col.cells.AddRange(this.lbRptCol.group.cells);

            // The header, cell and width carry over; lbRptColResult stays null if the dialog is
            // cancelled.
            this.lbRptColResult = new LBRptColumn(this.lbRptCol.header, this.lbRptCol.rtc,
                                                  this.lbRptCol.width, col);
            this.Close();
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
