/*
 * Lets the user list, create, edit and delete report tables held by an SrExchange. frmTableBuilder
 * fills a list box with RptTableLBItem wrappers, whose menuString gives the row text. It opens
 * frmTableEditor or frmTableEditorStyleBIO as modal dialogs owned by this window's owner. Deleting
 * a table removes it from the exchange's ini file, from srx.rptTables and from the bound list. A
 * newly created table is added to srx.rptTables only. DataEntryUtilities.NothingSelected shows the
 * message used when no list item is selected.
 */
using SyroTec.Common;
using SRExchange;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmTableBuilder.xaml
    /// </summary>
    public partial class frmTableBuilder : Window
    {
        #region Fields

        /// <summary>
        /// Wraps the tables passed to the constructor. It is a separate list from srx.rptTables, so
        /// a removal must be applied to both to keep the list box and the exchange in step.
        /// </summary>
        private BindingList<RptTableLBItem> dataBinding;
        private SrExchange srx;

        #endregion Fields

        #region Constructors

        public frmTableBuilder()
        {
            InitializeComponent();

            
        }

        /// <summary>
        /// Counts source sections over the tables to decide whether to preselect the first item and
        /// lock the New button. For example, tables with 0 and 2 sections give srcCount 2, while
        /// tables with no sections at all leave nothing selected and New enabled.
        /// </summary>
        public frmTableBuilder(SrExchange _srx, BindingList<RptTable> tableList) : this()
        {
            this.srx = _srx;
            dataBinding = new BindingList<RptTableLBItem>();
            int srcCount = 0;

            foreach (RptTable tbl in tableList)
            {
                dataBinding.Add(new RptTableLBItem(tbl));
                srcCount += tbl.SourceSections().Count;
                // A STYLBIO table forces the count to 1 and ends the loop, so it is the last table
                // added to the list and any tables after it in tableList are not shown.
                if (tbl.style == "STYLBIO")
                {
                    srcCount = 1;
                    break;
                }
            }
            lbRptTables.ItemsSource = dataBinding;

            // select first available filled-in table

            if (srcCount >= 1)
            {
                lbRptTables.SelectedIndex = 0;
                btnNewTable.IsEnabled = false;
            }
        }

        #endregion Constructors

        #region Methods

        private void btnNewTable_Click(object sender, RoutedEventArgs e)
        {
            frmTableEditor frm = new frmTableEditor(this.srx);

            frm.Owner = Window.GetWindow(this.Owner);
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.ShowDialog();
            // Only srx.rptTables receives the new table. dataBinding is not changed here, so the
            // list box does not gain an item while this window stays open.
            if (frm.isOK)
            {
                this.srx.rptTables.Add(frm.currentTable);
            }
        }

        private void btnDeleteTable_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbRptTables.SelectedItem == null)
            {
                DataEntryUtilities.NothingSelected();
            }
            else
            {
                RptTableLBItem listBoxItem = (RptTableLBItem)this.lbRptTables.SelectedItem;

                RptTable delTable = listBoxItem.rpT;
                // The ini section name is derived from the table name, e.g. "Aortic Root" becomes
                // "TBL_Aortic_Root".
                String sectionName = "TBL_" + delTable.tableName.Replace(" ", "_");

                this.srx.iniFile.RemoveSection(sectionName);
                this.srx.rptTables.Remove(delTable);
                this.dataBinding.Remove(listBoxItem);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnEditTable_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbRptTables.SelectedItem == null)
            {
                DataEntryUtilities.NothingSelected();
            }
            else
            {
                RptTableLBItem listBoxItem = (RptTableLBItem)this.lbRptTables.SelectedItem;
                RptTable rptTable = listBoxItem.rpT;
                if (rptTable.style == "STYLBIO")
                {
                    frmTableEditorStyleBIO frm = new frmTableEditorStyleBIO(this.srx, rptTable);
                    frm.Owner = Window.GetWindow(this.Owner);
                    frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    frm.ShowDialog();
                    // Cancelling the BIO editor closes this builder window as well, and the
                    // non-BIO branch below does the same.
                    if (!frm.isOK)
                    {
                        Close();
                    }
                }
                else
                {
                    frmTableEditor frm = new frmTableEditor(this.srx, rptTable);

                    frm.Owner = Window.GetWindow(this.Owner);
                    frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    frm.ShowDialog();
                    if (!frm.isOK)
                    {
                        Close();
                    }
                }
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// List box item for one RptTable; menuString supplies the row text.
    /// </summary>
    public class RptTableLBItem
    {

        public RptTable rpT;

        public RptTableLBItem(RptTable rptT)
        {
            this.rpT = rptT;
        }
        public RptTableLBItem() { }

        public string menuString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (this.rpT.style == "STYLBIO")
                {
                    return this.rpT.tableName + " : Style : BIOMETRY A B C";
                }
                else
                {
                    foreach (RptSection section in rpT.SourceSections())
                    {
                        sb.Append(((RptBase)section).menuString);
                        sb.Append(" ; ");
                    }
                    // E.g. name T1, style S and sections whose menuStrings are A and B give "T1 :
                    // Style : S : Sections: A ; B ; ", with a separator after each section
                    // including the last.
                    return this.rpT.tableName + " : Style : " + this.rpT.style + " : Sections: " + sb.ToString();
                }
            }
        }
        public bool IsSelected { get; set;}
    }
    public class DataEntryUtilities
    {
        /// <summary>
        /// Shows a modal dialog reading "Nothing selected " plus extraMsg and returns false in
        /// every case; the callers here ignore the return value.
        /// </summary>
        public static Boolean NothingSelected(String extraMsg = "")
        {
            string msg = "Nothing selected " + extraMsg;
            frmDialog frmModal = new frmDialog(msg);
            frmModal.ShowDialog();
            return false;
        }
    }
}
