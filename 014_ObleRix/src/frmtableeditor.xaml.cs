/*
 * Lets the user pick a layout style for a report table, edit its labels, formats, widths and
 * borders, and save the result as pipe-delimited records in srx.iniFile. The constructor taking
 * only srx starts build mode, where no table exists until a style radio button is checked. That
 * handler creates a default RptTable and calls LoadTableBinding, which in turn calls LoadSections.
 * The constructor taking an RptTable fills the form from that table straight away. btnOK_Click
 * renames the ini section if needed and writes numbered keys ("001", "002", …) whose layout
 * depends on the style, handing style 1 to SaveStyle1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SyroTec.Common;
using SRExchange;
using System.ComponentModel;

using System.Windows.Controls.Primitives;


namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmtableeditor.xaml
    /// </summary>
    public partial class frmTableEditor : Window
    {
        /// <summary>
        /// Supplies iniFile for every write and is passed on to RptTable.CreateNewDefaultTable and
        /// the style-1 cell editor; the parameterless constructor leaves it null.
        /// </summary>
        SRExchange.SrExchange srx;
        /// <summary>
        /// Null in build mode until the first style radio button is checked; every load and save
        /// method reads it.
        /// </summary>
        public RptTable currentTable = null;
        /// <summary>
        /// Outcome flag: set true in btnOK_Click and false on cancel, on the style-2/3/4 sections
        /// check, or when the style-1 editor is declined.
        /// </summary>
        public bool isOK = false;
        /// <summary>
        /// True only after the constructor that takes srx alone. It stops LoadTableBinding
        /// overwriting the typed name and lets the style handlers create the table.
        /// </summary>
        bool inBuildMode = false;
        
        public frmTableEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Every style option and header control starts disabled; txtName_TextChanged re-enables
        /// the four style buttons once the name changes.
        /// </summary>
        public frmTableEditor(SrExchange _srx)
            : this()
        {
            srx = _srx;
            inBuildMode = true;

            //no cols yet, disable
            rbStyle1.IsEnabled = false;
            rbStyle2.IsEnabled = false;
            rbStyle3.IsEnabled = false;
            rbStyle4.IsEnabled = false;
            rbStyle1.IsChecked = false;
            rbStyle2.IsChecked = false;
            rbStyle3.IsChecked = false;
            rbStyle4.IsChecked = false;
            btnChooseCells.IsEnabled = false;
            txtMatch.IsEnabled = false;
            lblHeader.IsEnabled = false;
            borderHeaders.IsEnabled = false;

            txtName.Focus();
        }

        /// <summary>
        /// inBuildMode stays false here, so LoadTableBinding copies the stored name and checks the
        /// radio button for the stored style.
        /// </summary>
        public frmTableEditor(SrExchange _srx, RptTable rptTable) : this()
        {
            srx = _srx;
            currentTable = rptTable;
            LoadTableBinding();
        }

        /// <summary>
        /// Chooses which source section fills the first and second rows, using the Doppler/2D radio
        /// buttons.
        /// </summary>
        private void LoadSections()
        {
            // The null-conditional gives null while no table exists.
            var sources = currentTable?.SourceSections();
            if (inBuildMode)
            {
                // In build mode a table with no source sections only gets a warning; OK later
                // refuses to save styles 2 to 4 for it.
                if (sources == null || sources.Count == 0)
                {
                    var x = new frmDialog("No Measurement sections, tables not supported");
                    x.ShowDialog();
                    return;
                }
            }
            // Bio tables have no row-order choice, so all four options are disabled and none is
            // checked.
            if (currentTable.style == "STYLBIO")
            {
                rbDop1.IsEnabled = false;
                rbDop2.IsEnabled = false;
                rb2D1.IsEnabled = false;
                rb2D2.IsEnabled = false;
                return;
            }
            // Only the first source section decides the order. A Doppler section puts Doppler in
            // row 1 and 2D in row 2; any other section reverses that.
            if (sources[0].section == "MSMT_ECHO_DOPPLER")
            {
                rbDop1.IsChecked = true;
                rb2D2.IsChecked = true;
            }
            else
            {
                rb2D1.IsChecked = true;
                rbDop2.IsChecked = true;
            }
            // The match-string border is usable only while style 4 is checked.
            MatchBorder.IsEnabled = rbStyle4.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Called from the edit constructor, from each style Checked handler right after it creates
        /// a table, and from rbStyle4_Unchecked.
        /// </summary>
        private void LoadTableBinding()
        {
            if (!inBuildMode)
            {
                txtName.Text = currentTable.tableName;
            }
            LoadSections();

            // A bio table hides the four standard styles and shows only the bio option.
            if (currentTable.style == "STYLBIO")
            {
                rbStyle1.Visibility = Visibility.Hidden;
                rbStyle2.Visibility = Visibility.Collapsed;
                rbStyle3.Visibility = Visibility.Collapsed;
                rbStyle4.Visibility = Visibility.Collapsed;
                rbStyleBio.Visibility = Visibility.Visible;
                rbStyleBio.IsChecked = true;
            }
            else if (!inBuildMode)
            {
                // For an existing table, the stored style code selects its radio button. Only
                // STYL001 enables Choose Cells, and an unknown code throws.
                rbStyleBio.Visibility = Visibility.Hidden;
                btnChooseCells.IsEnabled = false;
                if (currentTable.style == "STYL001")
                {
                    rbStyle1.IsChecked = true;
                    btnChooseCells.IsEnabled = true;
                }
                else if (currentTable.style == "STYL002")
                {
                    rbStyle2.IsChecked = true;
                }
                else if (currentTable.style == "STYL003")
                {
                    rbStyle3.IsChecked = true;
                }
                else if (currentTable.style == "STYL004")
                {
                    rbStyle4.IsChecked = true;
                }
                else
                {
                    throw new Exception("Coding");
                }
            }

            int width = -1;
            // Style 4 has up to three groups. Group 0 fills txtLabel/txtFormat, group 1 fills
            // txtMatch/txtLabel3/txtFormat3, and group 2 fills txtLabel2/txtFormat2. With fewer
            // than two groups the method returns here, so borders are not shown either.
            if (currentTable.style == "STYL004")
            {
                //we have an old flavour table
                MatchBorder.IsEnabled = true;
                if (currentTable.groupCols == null || currentTable.groupCols.Count < 2) return;
                var aGroup = currentTable.groupCols[0];
                txtLabel.Text = aGroup.LabelsForDesigner;
                // Cell formats are joined with "~"; formats "0.0" and "0" become "0.0~0".
                var entries = aGroup.cells.Select(cl => cl.format).ToArray();
                txtFormat.Text = string.Join("~", entries);

                aGroup = currentTable.groupCols[1];
                // Group 1 and group 2 are read only when group 1 has a non-empty match string.
                if (!string.IsNullOrEmpty(aGroup.MatchString))
                {
                    txtMatch.Text = aGroup.MatchString;
                    txtLabel3.Text = aGroup.LabelsForDesigner;
                    entries = aGroup.cells.Select(cl => cl.format).ToArray();
                    txtFormat3.Text = string.Join("~", entries);

                    if (currentTable.groupCols.Count > 2)
                    {
                        aGroup = currentTable.groupCols[2];
                        txtLabel2.Text = aGroup.LabelsForDesigner;
                        entries = aGroup.cells.Select(cl => cl.format).ToArray();
                        txtFormat2.Text = string.Join("~", entries);
                    }
                    // A new table defaults to Doppler first. The checked row-1 option then picks
                    // row 3: Doppler first puts Doppler in row 3 and 2D in row 2, otherwise 2D
                    // goes in row 3.
                    if (currentTable.isNew)
                    {
                        rbDop1.IsChecked = true;
                    }
                    if (rbDop1.IsChecked.GetValueOrDefault())
                    {
                        rbDop3.IsChecked = true;
                        rb2D2.IsChecked = true;
                    }
                    else
                    {
                        rbDop2.IsChecked = true;
                        rb2D1.IsChecked = false;
                        rb2D3.IsChecked = true;
                    }
                    var sections = currentTable.SourceSections();
                }
                BindWidths(currentTable);
            }

            if (currentTable.style == "STYL001")
            {
                // Each header gets the width at the same index, or -1 when columnWidths is
                // shorter. With headers A, B, C and widths 40, 60, C gets -1.
                for (int ii = 0; ii < currentTable.columnHeaders.Count; ii++)
                {
                    string hd = currentTable.columnHeaders[ii];
                    if (currentTable.columnWidths.Count > ii)
                    {
                        width = Convert.ToInt32(currentTable.columnWidths[ii]);
                    }
                    else
                    {
                        width = -1;
                    }
                    LBRptColumn newColumn = new LBRptColumn(hd, null, width, null);
                }
            }
            else if (currentTable.style == "STYL003" || currentTable.style == "STYL002")
            {
                // Styles 2 and 3 need exactly two groups; any other count returns early, so widths
                // and borders are skipped.
                if (currentTable.groupCols == null || currentTable.groupCols.Count !=2) return;

                var aGroup = currentTable.groupCols[0];
                txtLabel.Text = aGroup.LabelsForDesigner;
                var entries = aGroup.cells.Select(cl => cl.format).ToArray();
                txtFormat.Text = string.Join("~", entries);

                aGroup = currentTable.groupCols[1];

                    txtLabel2.Text = aGroup.LabelsForDesigner;
                    entries = aGroup.cells.Select(cl => cl.format).ToArray();
                    txtFormat2.Text = string.Join("~", entries);
                BindWidths(currentTable);
            }
            // Border offsets are shown joined with "^", the same form btnOK_Click writes back in
            // the BRD record.
            if (currentTable.borderOffsets != null && currentTable.borderOffsets.Count> 0)
            {
                txtBorders.Text = string.Join("^", currentTable.borderOffsets.ToArray());
            }
        }

        /// <summary>
        /// Joins the widths with "~" and drops the trailing separator, so 40 and 60 give "40~60";
        /// an empty list leaves txtWidth unchanged.
        /// </summary>
        private void BindWidths(RptTable currentTable)
        {
            StringBuilder sb = new StringBuilder();
            foreach(var width in currentTable.columnWidths)
            {
                sb.Append(width);
                sb.Append("~");
            }
            string widthsText = sb.ToString();
            if (!string.IsNullOrEmpty(widthsText))
            {
                txtWidth.Text = widthsText.Substring(0, widthsText.Length - 1);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // In build mode the table exists only once a style is picked.
            if (currentTable == null)
            {
                DataEntryUtilities.NothingSelected();
                return;
            }
            isOK = true;
            // The ini section name is "TBL_" plus the table name with spaces turned into
            // underscores, so "Aortic Valve" becomes "TBL_Aortic_Valve".
            var sectionKey = "TBL_" + currentTable.tableName.Replace(" ", "_");
            if (!string.Equals(txtName.Text, currentTable.tableName))
            {
                // The rename happens before any write so the records below go into the section
                // under its new name.
                srx.iniFile.RenameSection(sectionKey, "TBL_" + txtName.Text.Replace(" ", "_"));
                sectionKey = "TBL_" + txtName.Text.Replace(" ", "_");
                currentTable.tableName = txtName.Text;
            }
            //now save the new section information
            if (currentTable.isNew)
            {
                // Only a new table stores its source section IDs joined by "|"; with one section
                // the value ends in a bare "|".
                var sourceSections = currentTable.SourceSections();
                if (sourceSections.Count >= 2)
                {
                    srx.iniFile.WriteValue("Location", sectionKey, sourceSections[0].SectionID + "|" + sourceSections[1].SectionID);
                }
                else if (sourceSections.Count > 0)
                {
                    srx.iniFile.WriteValue("Location", sectionKey, sourceSections[0].SectionID + "|");
                }
            }

            // Styles 2 to 4 write a COL record under "001" and a TRW row record under "002". Width
            // and border records follow, and their keys shift down by one when no width is given.
            if (rbStyle2.IsChecked==true || rbStyle3.IsChecked == true || rbStyle4.IsChecked==true)
            {
                // These styles need a source section; LoadSections has already warned.
                if (currentTable.SourceSections().Count == 0) { isOK = false; Close(); return; }
                //we have an old flavour table
                var fmt = "STYL003";
                var delim = "^";
                if (rbStyle2.IsChecked == true) fmt = "STYL002";
                else if (rbStyle4.IsChecked == true) fmt = "STYL004";
                //column headers
                var colHeaders = "COL|O|U|L|" + txtLabel.Text + "|" + txtLabel2.Text + "|" + fmt + "|";
                // Labels "Doppler" and "2D" with style 3 give "COL|O|U|L|Doppler|2D|STYL003|".
                srx.iniFile.WriteValue("001", sectionKey, colHeaders);
                string rowHeaders = "TRW|O|U|L|";
                var sourceSections = currentTable.SourceSections();
                var srcDoppler = sourceSections[0];
                // With a single source section that section fills every row.
                RptSection srcEcho = srcDoppler;
                // A second source section, when present, becomes srcEcho.
                if (currentTable.SourceSections().Count > 1) srcEcho = currentTable.SourceSections()[1];
                // Style 4 lists three row sections. Rows 1 and 2 are ordered by rbDop1, and row 3
                // is chosen by rbDop3 or rb2D3 together with the first section's kind. The record
                // reads exactly three entries from rows.
                if (fmt == "STYL004")
                {
                    List<RptSection>rows=new List<RptSection>();
                    if (srcDoppler.section == "MSMT_ECHO_DOPPLER" && rbDop1.IsChecked==true)
                    {
                        rows.Add(srcDoppler);
                        if (srcEcho != null) rows.Add(srcEcho);
                    }
                    else
                    {
                        if (srcEcho != null) rows.Add(srcEcho);
                        rows.Add(srcDoppler);
                    }
                    if (rbDop3.IsChecked == true && srcDoppler.section == "MSMT_ECHO_DOPPLER") rows.Add(srcDoppler);
                    else if (rbDop3.IsChecked == true && srcDoppler.section == "MSMT_ECHO_2DMM")
                    {
                        if (srcEcho!=null) rows.Add(srcEcho);
                    }
                    else if (rb2D3.IsChecked == true && srcDoppler.section == "MSMT_ECHO_2DMM")
                    {
                        rows.Add(srcDoppler);
                    }
                    else if (rb2D3.IsChecked == true && srcDoppler.section == "MSMT_ECHO_DOPPLER")
                    {
                        if (srcEcho != null) rows.Add(srcEcho);
                    }
                    // With Doppler section 5, 2D section 7, rbDop1 and rbDop3 checked, rows are 5,
                    // 7, 5 and the prefix becomes "TRW|O|U|L|5^7^5^|".
                    rowHeaders = rowHeaders + rows[0].SectionID+delim+rows[1].SectionID+delim+rows[2].SectionID + delim + "|";
                    // Row formats follow in row order: txtFormat for row 1, txtFormat3 for row 2,
                    // txtFormat2 for row 3.
                    rowHeaders = rowHeaders + this.txtFormat.Text + "|" + this.txtFormat3.Text + "|" + this.txtFormat2.Text + "|";
                    srx.iniFile.WriteValue("002", sectionKey, rowHeaders);
                    // Style 4 alone adds a HEU record under "003" holding "2~" plus the trimmed
                    // match text.
                    srx.iniFile.WriteValue("003", sectionKey, "HEU|2~" + txtMatch.Text.Trim()+"|");
                    // Widths go under "004" and borders under "005" only when a width is entered;
                    // otherwise borders take "004". Border presence is tested on the untrimmed
                    // text.
                    if (!string.IsNullOrEmpty(txtWidth.Text.Trim()))
                    {
                        srx.iniFile.WriteValue("004", sectionKey, "WID|" + txtWidth.Text.Trim()+"|");
                        if (!string.IsNullOrEmpty(txtBorders.Text))
                        {
                            srx.iniFile.WriteValue("005", sectionKey, "BRD|" + txtBorders.Text.Trim() + "|");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(txtBorders.Text))
                        {
                            srx.iniFile.WriteValue("004", sectionKey, "BRD|" + txtBorders.Text.Trim() + "|");
                        }
                    }
                    Close();
                    return;
                }

                // The three branches write the same two-row record. If none matches, such as a
                // Doppler first section with rbDop2 checked, no "002" record is written.
                if (srcDoppler.section == "MSMT_ECHO_DOPPLER" && rbDop1.IsChecked == true)
                {
                    rowHeaders = rowHeaders + srcDoppler.SectionID+delim + srcEcho.SectionID + "|";
                    rowHeaders = rowHeaders + this.txtFormat.Text + "|" + this.txtFormat2.Text + "|";
                    srx.iniFile.WriteValue("002", sectionKey, rowHeaders);
                }
                else if (srcDoppler.section == "MSMT_ECHO_2DMM"  && rb2D1.IsChecked == true)
                {
                    rowHeaders = rowHeaders + srcDoppler.SectionID + delim + srcEcho.SectionID + "|";
                    rowHeaders = rowHeaders + this.txtFormat.Text + "|" + this.txtFormat2.Text + "|";
                    srx.iniFile.WriteValue("002", sectionKey, rowHeaders);
                }
                else if (srcDoppler.section == "MSMT_ECHO_2DMM" && rb2D2.IsChecked == true)
                {
                    rowHeaders = rowHeaders + srcDoppler.SectionID + delim + srcEcho.SectionID + "|";
                    rowHeaders = rowHeaders + this.txtFormat.Text + "|" + this.txtFormat2.Text + "|";
                    srx.iniFile.WriteValue("002", sectionKey, rowHeaders);
                }
                // Without the HEU record, widths take "003" and borders "004", or borders take
                // "003" when no width is entered.
                if (!string.IsNullOrEmpty(txtWidth.Text.Trim()))
                {
                    srx.iniFile.WriteValue("003", sectionKey, "WID|" + txtWidth.Text.Trim()+"|");
                    if (!string.IsNullOrEmpty(txtBorders.Text))
                    {
                        srx.iniFile.WriteValue("004", sectionKey, "BRD|" + txtBorders.Text.Trim() + "|");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(txtBorders.Text))
                    {
                        srx.iniFile.WriteValue("003", sectionKey, "BRD|" + txtBorders.Text.Trim() + "|");
                    }
                }
                Close();
                return;
            }


            // Style 1 stores per-cell contents, which SaveStyle1 writes; a bio table reaches only
            // the Close below.
            if (rbStyle1.IsChecked==true)
            {
                this.SaveStyle1(sectionKey);
            }
            Close();

        }
        /// <summary>
        /// Writes "001" as a COL record of the "~"-joined column headers plus STYL001. Each row zz
        /// of cells goes under key zz+2 padded to three digits, so row 0 is "002".
        /// </summary>
        private void SaveStyle1(string sectionKey)
        {
            string colHeaders = "COL|O|U|L|" + string.Join("~", currentTable.columnHeaders.ToArray()) + "|STYL001|";
            srx.iniFile.WriteValue("001", sectionKey, colHeaders);
            string suffix = "TRW|O|U|L|";
            string sectionID = "";
            int zz = 0;
            for (zz = 0; zz < currentTable.cells.Count; zz++)
            {
                sectionID = String.Format("{0:D3}", zz + 2);
                // Rows are looked up by (uint)zz, so row keys must run from 0 to Count-1.
                Dictionary<UInt32, RptTableCell> bits = currentTable.cells[(uint)zz];
                StringBuilder sb = new StringBuilder();
                StringBuilder sbFmt = new StringBuilder();
                foreach (var aCell in bits.Values)
                {
                    if (aCell.obj is RptEntry)
                    {
                        RptEntry rptEntry = aCell.obj as RptEntry;
                        // An entry cell is encoded as its section ID and entry ID, each padded to
                        // three digits: section 4, entry 12 gives "004^012".
                        sb.Append(String.Format("{0:D3}", rptEntry.realSection.SectionID) + "^" + String.Format("{0:D3}", rptEntry.entryID));

                    }
                    else if (aCell.obj is string)
                    {
                        sb.Append(aCell.obj.ToString());
                    }
                    // Each cell adds a "~" even if its obj is neither an entry nor a string, so
                    // content and format positions stay aligned.
                    sb.Append("~");
                    sbFmt.Append(aCell.format);
                    sbFmt.Append("~");
                }
                string toSave = sb.ToString();
                // Trims the trailing "~" and prefixes the TRW marker; the format list is trimmed
                // the same way and appended after "|".
                toSave = suffix + toSave.Substring(0, toSave.Length - 1);
                var fmtSave = sbFmt.ToString();
                fmtSave = fmtSave.Substring(0, fmtSave.Length - 1);
                srx.iniFile.WriteValue(sectionID, sectionKey, toSave + "|" + fmtSave + "|");
            }
            if (!String.IsNullOrEmpty(txtBorders.Text))
            {
                // Borders take the key after the last row; three rows put them under "005".
                sectionID = String.Format("{0:D3}", zz + 2);
                srx.iniFile.WriteValue(sectionID, sectionKey, "BRD|" + txtBorders.Text.Trim() + "|");
            }

        }
        /// <summary>
        /// Closes without writing anything further to the ini file.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;
            Close();
        }

        /// <summary>
        /// Opens the style-1 cell editor modally on top of this window. Its result then runs either
        /// Cancel or OK, so this window closes either way and saves at once on acceptance.
        /// </summary>
        private void btnChooseCells_Click(object sender, RoutedEventArgs e)
        {
            frmTableEditorStyle1 frm = new frmTableEditorStyle1(srx, currentTable);
            frm.Owner = Window.GetWindow(this);
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.ShowDialog();
            isOK = frm.isOK;
            if (!isOK)
            {
                btnCancel_Click(this, new RoutedEventArgs());
                return;
            }
            btnOK_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Also handles Unchecked, so Choose Cells is enabled only while style 1 is checked.
        /// </summary>
        private void rbStyle1_Checked(object sender, RoutedEventArgs e)
        {
            if (rbStyle1 == null || rbStyle1.IsChecked == false)
            {
                btnChooseCells.IsEnabled = false;
                return;
            }
            if (rbStyle1.IsChecked == true)
            {
                btnChooseCells.IsEnabled = true;
                // Only the first style checked in build mode creates the table; later choices
                // leave that table and its style code in place.
                if (inBuildMode && currentTable == null)
                {
                    currentTable = RptTable.CreateNewDefaultTable(txtName.Text, "STYL001", srx);
                    this.LoadTableBinding();
                }            
            }
        }

        private void rbStyle1_Unchecked(object sender, RoutedEventArgs e)
        {
            rbStyle1_Checked(sender, e);
        }

        /// <summary>
        /// Creating a style-2 table also enables the header label and header border controls.
        /// </summary>
        private void rbStyle2_Checked(object sender, RoutedEventArgs e)
        {
            if (inBuildMode && currentTable == null)
            {
                currentTable = RptTable.CreateNewDefaultTable(txtName.Text, "STYL002", srx);
                lblHeader.IsEnabled = true;
                borderHeaders.IsEnabled = true;

                this.LoadTableBinding();
            }
        }

        /// <summary>
        /// Same as style 2 but creates the table with code STYL003.
        /// </summary>
        private void rbStyle3_Checked(object sender, RoutedEventArgs e)
        {
            if (inBuildMode && currentTable == null)
            {
                currentTable = RptTable.CreateNewDefaultTable(txtName.Text, "STYL003", srx);
                lblHeader.IsEnabled = true;
                borderHeaders.IsEnabled = true;

                this.LoadTableBinding();
            }
        }

        private void rbStyle3_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void rbStyle2_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The handler detaches itself while it runs, so radio changes made by LoadTableBinding
        /// cannot raise it again, then reattaches at the end.
        /// </summary>
        private void rbStyle4_Unchecked(object sender, RoutedEventArgs e)
        {
            this.rbStyle4.Unchecked -= new RoutedEventHandler(rbStyle4_Unchecked);
            rbStyle4_Checked(sender, e);
            this.LoadTableBinding();
            this.rbStyle4.Unchecked += new RoutedEventHandler(rbStyle4_Unchecked);
        }

        /// <summary>
        /// The match text box is editable only while style 4 is checked; the first check in build
        /// mode also creates the table.
        /// </summary>
        private void rbStyle4_Checked(object sender, RoutedEventArgs e)
        {
            if (rbStyle4 == null || rbStyle4.IsChecked==false)
            {
                txtMatch.IsEnabled = false;
                return;
            }
            if (rbStyle4.IsChecked==true)
            {
                txtMatch.IsEnabled = true;
                if (inBuildMode && currentTable == null)
                {
                    currentTable = RptTable.CreateNewDefaultTable(txtName.Text, "STYL004", srx);
                    lblHeader.IsEnabled = true;
                    borderHeaders.IsEnabled = true;

                    this.LoadTableBinding();
                }
            }
        }

        /// <summary>
        /// Any name change in build mode, including clearing the name, enables all four standard
        /// styles.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (inBuildMode)
            {
                rbStyle1.IsEnabled = true;
                rbStyle2.IsEnabled = true;
                rbStyle3.IsEnabled = true;
                rbStyle4.IsEnabled = true;
            }
        }

        /// <summary>
        /// Creates the bio table only when the button is truly checked, build mode is on and no
        /// table exists yet.
        /// </summary>
        private void rbStyleBio_Checked(object sender, RoutedEventArgs e)
        {
            if (rbStyleBio.IsChecked.GetValueOrDefault() && inBuildMode && currentTable == null)
            {
                currentTable = RptTable.CreateNewDefaultTable(txtName.Text, "STYLBIO", srx);
                lblHeader.IsEnabled = true;
                borderHeaders.IsEnabled = true;

                this.LoadTableBinding();
            }
        }

        private void rbStyleBio_Unchecked(object sender, RoutedEventArgs e)
        {

        }


    }
    
    /// <summary>
    /// Wraps a section so list controls show its menuString; a null section shows null text.
    /// </summary>
    public class LBRptSection
    {

        public RptSection mySection;

        public LBRptSection(RptSection rs)
        {
            mySection = rs;
        }

        public override string ToString()
        {
            return mySection?.menuString;
        }

       

    }
    /// <summary>
    /// Wraps one of a row's cell dictionary, a single cell, a section or an entry, according to the
    /// constructor used. ToString gives the display text and BindingString exposes it to bindings.
    /// </summary>
    public class ComboObjStyle1 : INotifyPropertyChanged
    {
        public string header = null;
        public Dictionary<UInt32, RptTableCell> cellDict = null;
        public RptTableCell rtc = null;
        public RptTableGrpCol group = null;
        public RptSection section = null;
        public RptEntry entry = null;
        public bool isRow = false;

        public event PropertyChangedEventHandler PropertyChanged;
        public ComboObjStyle1(RptTableCell _rtc)
        {
            rtc = _rtc;
        }

        public ComboObjStyle1(Dictionary<UInt32, RptTableCell> dictVals)
        {
            cellDict = dictVals;
        }

        public ComboObjStyle1(RptSection _rpt)
        {
            section = _rpt;
        }
        public ComboObjStyle1(RptEntry _rpt)
        {
            entry = _rpt;
        }
        public string BindingString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Tells bindings to re-read BindingString after the wrapped data has changed.
        /// </summary>
        public void RaiseChange()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("BindingString"));
            }
        }

        /// <summary>
        /// Checks cellDict, then rtc, then section, then entry, using the first that is set. A row
        /// renders like SaveStyle1's contents without formats, such as "004^012~Label".
        /// </summary>
        public override string ToString()
        {
            if (cellDict != null)
            {
                StringBuilder sb = new StringBuilder();

                foreach (var aCell in cellDict.Values)
                {
                    if (aCell.obj is RptEntry)
                    {
                        RptEntry rptEntry = aCell.obj as RptEntry;
                        sb.Append(String.Format("{0:D3}", rptEntry.realSection.SectionID) + "^" + String.Format("{0:D3}", rptEntry.entryID));
                    }
                    else if (aCell.obj is string)
                    {
                        sb.Append(aCell.obj.ToString());
                    }
                    sb.Append("~");
                }
                string toSave = sb.ToString();
                toSave = toSave.Substring(0, toSave.Length - 1);
                return toSave;
            }
            if (rtc != null)
            {
                if (rtc.obj is RptEntry)
                {
                    RptEntry rptEntry = rtc.obj as RptEntry;
                    return String.Format("{0:D3}", rptEntry.realSection.SectionID) + "^" + String.Format("{0:D3}", rptEntry.entryID);
                    
                }
                else if (rtc.obj is string)
                {
                    return rtc.obj.ToString();
                }
                // A cell whose obj is neither an entry nor a string displays as empty.
                return string.Empty;
            }
            else
            {
                if (section!= null)
                {
                    return section.menuString;
                    
                }
                else if (entry != null)
                {
                    return entry.menuString;
                }
            }

           
            return string.Empty;
        }

    }
    
}
