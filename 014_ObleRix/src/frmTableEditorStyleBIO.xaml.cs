/*
 * Edits one two-group "StyleBIO" report table in a WPF window and writes it to the exchange's ini
 * file when OK is pressed. The three-argument constructor fills the controls from currentTable.
 * Header, row and cell edits then change that table object in place, and OK writes it under a
 * "TBL_" section with one "COL" line and one "TRW" line per row. Rows in currentTable.cells are
 * keyed 0..n-1 to match their positions in lbRows, and the delete, add and header handlers move
 * keys so that this stays true. ComboObjStyleBIO wraps a row, a cell or an entry as a list item
 * and builds the text shown for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Common;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmTableEditorStyleBIO.xaml
    /// </summary>
    public partial class frmTableEditorStyleBIO : Window
    {
        /// <summary>
        /// Supplies the ini file that btnOK_Click writes to and the first report group's entries
        /// that fill the measurement combo.
        /// </summary>
        private SrExchange srx = null;
        /// <summary>
        /// The same object as currentTable, cast to RptTableExt; its groupCols give the sizes of
        /// the two column groups through their '~'-separated designer labels.
        /// </summary>
        private RptTableExt rTBio = null;
        /// <summary>
        /// Edited in place, so header and cell changes stay in this object even if the window is
        /// closed with Cancel; Cancel only skips the ini writes.
        /// </summary>
        public RptTable currentTable = null;
        /// <summary>
        /// True for a table that already existed; Window_Loaded then disables addCell.
        /// </summary>
        private bool inEditMode = false;
        public bool isOK = false;
        public bool isDirty = false;

        // track if the table header for stylebio has changed so user can change
        // with a click of a button
        private bool headerChanged = false;

        public frmTableEditorStyleBIO()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent has created the controls
        /// before any caller fills them.
        /// </summary>
        public frmTableEditorStyleBIO(SrExchange _srx)
            : this()
        {
            srx = _srx;
        }

        public frmTableEditorStyleBIO(SrExchange _srx, RptTable rptTable)
            : this(_srx)
        {
            // A table made by CreateNewDefaultTable is new, so cells can still be added to it.
            inEditMode = !rptTable.isNew;
            currentTable = rptTable;
            rTBio = currentTable as RptTableExt;
            // Needs srx and currentTable, both set just above, because it reads the exchange's
            // entries and the table's headers and cells.
            LoadTableBinding();
        }

        private void LoadSections()
        {
            // get all source sections of this table
            List<RptSection> sections = null;
            if (currentTable != null)
            {
                sections = currentTable.SourceSections();
            }

        }

        /// <summary>
        /// Checking rbG1 runs rbG1_Checked, which shows the group 1 cell count as soon as the
        /// window opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // select the first group to count cells per group
            rbG1.IsChecked = true;

            // adding cells is not allowed while editing
            if (inEditMode)
            {
                addCell.IsEnabled = false;
            }
        }

        private void LoadTableBinding()
        {
            // The title keeps its XAML text with the table name appended after " : ".
            Title = Title + " : " + currentTable.tableName;
            txtName.Text = currentTable.tableName;

            // table header values
            tableHeader.Text = string.Join("~",currentTable.columnHeaders.ToArray());
            lblColCount.Content = "Found " + currentTable.columnHeaders.Count + " columns for table: " + currentTable.tableName;

            // The first group's size is its label count; for example "Lot~Val~Grade" gives 3.
            // Split on an empty string still yields one element, so this is at least 1.
            uint g1Count = (uint)currentTable.groupCols[0].LabelsForDesigner.Split('~').Count();
            // Every entry of the first report group's section becomes a choice for binding a cell
            // to a measurement.
            foreach (RptEntry entry in srx.mainOB.rptGroups[0].rptSection.rptAllEntries)
            {
                comboBoxMeasurement.Items.Add(new ComboObjStyleBIO(entry));
            }

            // One list item per row, in the order the dictionary enumerates them; the other
            // handlers treat a list index as the row key.
            foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> cells in currentTable.cells)
            {
                Dictionary<uint, RptTableCell> aRow = cells.Value;
                lbRows.Items.Add(new ComboObjStyleBIO(aRow, g1Count));
            }
        }

        

        /// <summary>
        /// Writes the table to the ini file and closes. Its changes to the table object were
        /// already made by the other handlers.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            isOK = true;
            
            #region save ini
            // save the table key
            string sectionKey = "TBL_" + currentTable.tableName.Replace(" ", "_");
            // If the name was edited, the ini section is renamed first so that the writes below go
            // under the new key; for example "Lot Data" becomes "TBL_Lot_Data".
            if (!string.Equals(txtName.Text, currentTable.tableName))
            {
                // maintain table name in ini
                srx.iniFile.RenameSection(sectionKey, "TBL_" + txtName.Text.Replace(" ", "_"));
                sectionKey = "TBL_" + txtName.Text.Replace(" ", "_");
                currentTable.tableName = txtName.Text;
            }

            // save lot sections
            List<RptSection> lotSections = currentTable.SourceSections();
            // With three or more source sections, the first three IDs are joined by bars, as in
            // "4|7|9"; otherwise only the first ID is written, followed by a bar, as in "4|".
            if (lotSections.Count >= 3)
            {
                srx.iniFile.WriteValue("Location", sectionKey,
                    lotSections[0].SectionID + "|" + lotSections[1].SectionID + "|" + lotSections[2].SectionID);
            }
            else
            {
                srx.iniFile.WriteValue("Location", sectionKey, lotSections[0].SectionID + "|");
            }

            // save cells
            SaveStyleBIO(sectionKey);
            


            #endregion

            // Closes with isOK set, so the caller can tell OK from Cancel.
            Close();
        }

        /// <summary>
        /// Writes the header at key "001" and then each row at keys "002" onwards, all in the given
        /// section.
        /// </summary>
        private void SaveStyleBIO(string sectionKey)
        {
            // number of cells in the first and second column groups
            int group1Count = rTBio.groupCols[0].LabelsForDesigner.Split('~').Count();
            int group2Count = rTBio.groupCols[1].LabelsForDesigner.Split('~').Count();

            // save the column header line first
            string[] headers = currentTable.columnHeaders.ToArray();
            // For headers A..E with group sizes 3 and 2, this gives
            // "COL|O|U|L|A~B~C|D~E|STYLBIO|".
            string headerLine = "COL|O|U|L|"
                + string.Join("~", headers.Take(group1Count).ToArray())
                + "|"
                + string.Join("~", headers.Skip(group1Count).Take(group2Count).ToArray())
                + "|STYLBIO|";
            srx.iniFile.WriteValue("001", sectionKey, headerLine);

            // save each row as a lot report line followed by its formats
            string rowPrefix = "TRW|O|U|L|";
            for (int rowNum = 0; rowNum < currentTable.cells.Count; rowNum++)
            {
                // The keys are offset by two because "001" holds the header; row 0 becomes "002"
                // and row 9 becomes "011".
                string rowKey = (rowNum + 2).ToString("D3");
                // Rows are read by the keys 0..Count-1, so this relies on the contiguous keys that
                // the row and column handlers keep.
                Dictionary<uint, RptTableCell> currentRow = currentTable.cells[(uint)rowNum];
                StringBuilder bindings = new StringBuilder();
                StringBuilder formats = new StringBuilder();

                // binding or literal of the first cell of each group
                uint[] firstCells = { 0, (uint)group1Count };
                for (int i = 0; i < firstCells.Length; i++)
                {
                    RptTableCell cell = currentRow[firstCells[i]];
                    // A string cell whose text equals its own format is a placeholder such as
                    // "*NEW*" or "&nbsp;", and it writes nothing between the separators. An empty
                    // literal also matches its empty format and is saved the same way.
                    if (cell.obj is RptEntry)
                    {
                        // An entry ID is written with three digits, so 7 becomes "007".
                        bindings.Append(string.Format("{0:D3}", (cell.obj as RptEntry).entryID));
                    }
                    else if (cell.obj is string && !string.Equals(cell.obj.ToString(), cell.format))
                    {
                        // a literal, because the format doesn't match
                        bindings.Append(cell.obj.ToString());
                    }
                    // A tilde follows the group 1 binding and a bar follows the group 2 binding.
                    // The last bar is cut off later, so entry 7 and literal "N/A" give
                    // "TRW|O|U|L|007~N/A".
                    bindings.Append(i == 0 ? "~" : "|");
                }

                // formats of the first group
                for (int i = 0; i < group1Count; i++)
                {
                    // Group 1 formats are joined by tildes and closed by a bar, for example
                    // "$L$~$V$ $U$~$G$|".
                    formats.Append(currentRow[(uint)i].format);
                    formats.Append(i + 1 < group1Count ? "~" : "|");
                }

                // formats of the second group
                int lastCell = group1Count + group2Count;
                // Group 2 ends early with a bar when the row has too few cells or a cell has no
                // format. "&nbsp;" placeholder cells are skipped, and the last cell of the group
                // is closed by a bar.
                for (int i = group1Count; i < lastCell; i++)
                {
                    if (currentRow.Count <= i)
                    {
                        formats.Append("|");
                        break;
                    }
                    RptTableCell cell = currentRow[(uint)i];
                    if (string.IsNullOrEmpty(cell.format))
                    {
                        formats.Append("|");
                        break;
                    }
                    // skip blank cells
                    if (cell.format == "&nbsp;" && cell.obj.ToString() == cell.format)
                    {
                        continue;
                    }
                    formats.Append(cell.format);
                    if (i + 1 < lastCell)
                    {
                        formats.Append("~");
                    }
                    else
                    {
                        formats.Append("|");
                        break;
                    }
                }

                // write the lot report line and the format line
                string rowLine = bindings.ToString();
                rowLine = rowPrefix + rowLine.Substring(0, rowLine.Length - 1);
                // The full line is the cut binding part, a bar, then both groups of formats.
                srx.iniFile.WriteValue(rowKey, sectionKey, rowLine + "|" + formats.ToString());
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Applies a single change typed into the tilde-separated header (an add, a rename or a
        /// removal) to columnHeaders and to every row's cells, then refreshes the row list and the
        /// cell editor.
        /// </summary>
        private void parseHeader_Click(object sender, RoutedEventArgs e)
        {
            // only one column may be changed at a time
            string[] theColumns = tableHeader.Text.Split('~');
            lblColCount.Content = "Found " + theColumns.Count() + " columns for table: " + currentTable.tableName;
            uint columnCount = 0;
            foreach (RptTableGrpCol col in rTBio.groupCols)
            {
                string[] grp = col.LabelsForDesigner.Split('~');
                columnCount += (uint)grp.Count();
            }
            // The edit is accepted when the new count equals the total group label count, or
            // differs from the current header count by exactly one. For example, with groups of 3
            // and 2 and five current headers, a count of 7 is rejected and the old text is
            // restored.
            if (theColumns.Count() != columnCount && Math.Abs(theColumns.Count() - currentTable.columnHeaders.Count) != 1)
            {
                frmDialog fd = new frmDialog("Please change only 1 column at a time");
                fd.ShowDialog();
                tableHeader.Text = string.Join("~", currentTable.columnHeaders.ToArray());
                return;
            }

            // find the single column change
            bool bIsAdd = false;
            bool bIsRename = false;
            // A higher count means an add and an equal count means a rename; a lower count leaves
            // both flags false and means a removal.
            int column = -1;

            //figure out if it was an add, a rename or a remove of a column
            if (theColumns.Count() > currentTable.columnHeaders.Count)
            {
                bIsAdd = true;
            }
            else if (theColumns.Count() == currentTable.columnHeaders.Count)
            {
                bIsRename = true;
            }
            // check it
            for (int i = 0; i < RptTable.MAXRPTCOLUMNS; i++)
            {
                // For a table that is not new, the loop stops at the first differing name. For a
                // new table it keeps going, so a rename changes every differing column, and an add
                // or removal lands at the end of the range compared. For example, an existing
                // table going from "A~B~C" to "A~X~B~C" stops at 1.
                column = i;
                if (bIsAdd && (i >= currentTable.columnHeaders.Count))
                {
                    break;
                }
                else if (!bIsAdd && (i >= theColumns.Count()))
                {
                    break;
                }
                // change the column name
                if (!String.Equals(theColumns[i], currentTable.columnHeaders[i]))
                {
                    if (bIsRename)
                    {
                        currentTable.columnHeaders[i] = theColumns[i];
                    }
                    if (!currentTable.isNew)
                    {
                        break;
                    }
                }
            }
            // Gives every row a "*NEW*" cell at the chosen column. Because its text equals its
            // format, SaveStyleBIO writes no binding for it.
            if (bIsAdd)
            {
                // change the cells to accomodate empty cell
                foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> cells in currentTable.cells)
                {
                    Dictionary<uint, RptTableCell> rowVals = cells.Value;
                    RptTableCell empty = new RptTableCell();
                    empty.format = "*NEW*";
                    empty.obj = "*NEW*";
                    // move the cells at and after the new column up one key
                    uint last = (uint)column;
                    // Finds the first free key at or after the column, then copies each cell up by
                    // one from the top down. With keys 0..4 and column 1, cells move 4→5, 3→4, 2→3
                    // and 1→2 before key 1 is replaced.
                    while (rowVals.ContainsKey(last))
                    {
                        last++;
                    }
                    for (uint k = last; k > (uint)column; k--)
                    {
                        rowVals[k] = rowVals[k - 1];
                    }
                    rowVals[(uint)column] = empty;
                }
                // The header is inserted at the same index as the cells, so headers and cell keys
                // stay aligned.
                currentTable.columnHeaders.Insert(column, theColumns[column]);
            }
            else if (!bIsRename)
            {
                // change the cells to accomodate removal of cells
                foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> cells in currentTable.cells)
                {
                    Dictionary<uint, RptTableCell> rowVals = cells.Value;
                    // Removes the cell at the column and slides each later key down by one until a
                    // key is missing, leaving no gap.
                    rowVals.Remove((uint)column);
                    // move the following cells down one key so no gap is left
                    for (uint k = (uint)column + 1; rowVals.ContainsKey(k); k++)
                    {
                        rowVals[k - 1] = rowVals[k];
                        rowVals.Remove(k);
                    }
                }
                currentTable.columnHeaders.RemoveAt(column);
            }

            // refresh rows using binding
            foreach (ComboObjStyleBIO item in lbRows.Items)
            {
                // Every row item is asked to raise its change, as applyEdits_Click also does after
                // a cell edit.
                item.RaiseChange();
            }

            if (lbRows.SelectedItem != null)
            {
                // do not try to make this lean because all behind bindings will not be updated properly
                ComboObjStyleBIO selectedRow = lbRows.SelectedItem as ComboObjStyleBIO;
                // Clearing and restoring the selection makes the row's selection handling run
                // again, so comboBoxColumn is rebuilt from the changed cells; index 0 then loads
                // the first cell into the editors.
                lbRows.SelectedItem = null;
                lbRows.SelectedItem = selectedRow;
                comboBoxColumn.SelectedItem = null;
                comboBoxColumn.SelectedIndex = 0;
            }

            // isDirty
            isDirty = true;
            
        }

        private void deleterowbutton_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when a row is selected; the list index is used as the row's key.
            ComboObjStyleBIO combo = lbRows.SelectedItem as ComboObjStyleBIO;
            if (combo != null)
            {
                isDirty = true;
                int selectedIndex = lbRows.SelectedIndex;
                currentTable.cells.Remove((uint)selectedIndex);
                // shift the following rows so the row keys stay in line with the list
                for (uint i = (uint)selectedIndex + 1; currentTable.cells.ContainsKey(i); i++)
                {
                    // Later rows slide down one key; with keys 0..3 and row 1 deleted, 2 moves to
                    // 1, 3 moves to 2, and key 3 is removed.
                    currentTable.cells[i - 1] = currentTable.cells[i];
                    currentTable.cells.Remove(i);
                }
                // The selection is cleared before the item is removed.
                lbRows.SelectedItem = null;
                lbRows.Items.Remove(combo);
            }
        }

        private void addrowbutton_Click(object sender, RoutedEventArgs e)
        {
            // Split always returns at least one element, so this reads the header only to guard
            // against a missing one.
            string[] theColumns = tableHeader.Text.Split('~');
            if (theColumns == null || theColumns.Count() == 0)
            {
                frmDialog fd = new frmDialog("No table header, please define a table header");
                fd.ShowDialog();
                return;
            }
            Dictionary<uint, RptTableCell> newRow = new Dictionary<uint, RptTableCell>();
            RptTableCell aCell = null;
            // The first cell keeps "$L$". A cell after index 5 matches no case and keeps the
            // previous format, so index 6 also gets "$V$ $U$".
            string theFormat = "$L$";
            // count of table header items
            uint grpItemTotal = 0;
            // The new row gets one cell per label across all groups; for example, groups of 3 and
            // 2 give cells 0..4.
            foreach (RptTableGrpCol col in rTBio.groupCols)
            {
                string[] grp = col.LabelsForDesigner.Split('~');
                grpItemTotal += (uint)grp.Count();
            }

            for (int i = 0; i < grpItemTotal; i++)
            {
                aCell = new RptTableCell();
                switch (i)
                {
                    case (1):
                    case (5): theFormat = "$V$ $U$"; break;
                    case (2): theFormat = "$G$"; break;
                    case (3): theFormat = "$P$"; break;
                    case (4): theFormat = "$L$"; break;
                }
                aCell.format = theFormat;
                // "*CHANGEME*" makes the row list show "new row Change ME" until the first cell is
                // bound.
                aCell.obj = "*CHANGEME*";
                newRow[(uint)i] = aCell;
            }
            lbRows.Items.Add(new ComboObjStyleBIO(newRow, grpItemTotal));
            // The new key is the old row count; with rows 0..2 the new row gets key 3, which
            // matches its new list index.
            currentTable.cells[(uint)currentTable.cells.Count()] = newRow;
        }

        /// <summary>
        /// Writes the literal or the measurement binding from the editors into the cell selected in
        /// comboBoxColumn.
        /// </summary>
        private void applyEdits_Click(object sender, RoutedEventArgs e)
        {
            #region main table

            if (comboBoxColumn.SelectedItem == null)
            {
                return;
            }

            ComboObjStyleBIO cb = comboBoxColumn.SelectedItem as ComboObjStyleBIO;
            // The cell object held by the selected column item, which lbRows_SelectionChanged took
            // from the selected row.
            RptTableCell rt = cb.rtc;
            
            ComboObjStyleBIO comboMeasurement = comboBoxMeasurement.SelectedItem as ComboObjStyleBIO;
            // A literal gets an empty format. An empty literal then equals its format and is saved
            // as a blank.
            if (rbLiteral.IsChecked.Value)
            {
                rt.obj = columnLiteral.Text;
                rt.format = "";
            }
            else
            {
                // make sure that the column format is valid
                if (string.IsNullOrEmpty(columnFormat.Text) || !columnFormat.Text.Contains("$"))
                {
                    frmDialog fd = new frmDialog("Invalid column format");
                    fd.ShowDialog();
                    return;
                }

                // a measurement must be selected
                if (comboMeasurement == null)
                {
                    return;
                }

                // A measurement binding needs a format that contains '$' and a chosen entry;
                // without an entry the method returns without any message.
                RptEntry entry = comboMeasurement.entry;

                rt.obj = entry;
                rt.format = columnFormat.Text;

            }

            cb.RaiseChange();
            foreach (ComboObjStyleBIO item in lbRows.Items)
            {
                item.RaiseChange();
            }
            isDirty = true;
            #endregion
        }

        private void comboBoxMeasurement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void lbRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the column combo from the selected row's cells, in the order the dictionary
            // enumerates them.
            deleterowbutton.IsEnabled = true;
            // load up the comboBoxColums with the entries for this row
            int index = lbRows.SelectedIndex;
            comboBoxColumn.Items.Clear();
            // With no selection, or no row under that key, delete is disabled and both editors are
            // cleared.
            if (index >= 0 && currentTable.cells.ContainsKey((uint)index))
            {
                foreach (RptTableCell rowEntry in currentTable.cells[(uint)index].Values)
                {
                    ComboObjStyleBIO cb = new ComboObjStyleBIO(rowEntry);
                    comboBoxColumn.Items.Add(cb);
                }
            }
            else
            {
                deleterowbutton.IsEnabled = false;
                columnFormat.Text = "";
                columnLiteral.Text = "";
            }
        }

        private void comboBoxColumn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the selected cell into the editors; a cell whose obj is null leaves them
            // unchanged.
            if (comboBoxColumn.SelectedIndex >= 0)
            {
                ComboObjStyleBIO cb = (ComboObjStyleBIO)comboBoxColumn.Items[comboBoxColumn.SelectedIndex];
                if (cb.rtc.obj != null)
                {
                    // A bound cell switches to measurement mode and selects the combo item that
                    // holds the same entry.
                    if (cb.rtc.obj is RptEntry)
                    {
                        columnLiteral.Text = ""; // clear this as other checks can happen when measurement is checked
                        RptEntry entry = cb.rtc.obj as RptEntry;
                        rbMeasurement.IsChecked = true;
                        foreach (ComboObjStyleBIO combo in comboBoxMeasurement.Items.Cast<ComboObjStyleBIO>())
                        {
                            if (combo.entry == entry)
                            {
                                comboBoxMeasurement.SelectedItem = combo;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any other cell is shown as a literal using the item's BindingString.
                        rbLiteral.IsChecked = true;
                        columnLiteral.Text = cb.BindingString;
                    }
                    columnFormat.Text = cb.rtc.format;
                }
            }
        }

        private void tableHeader_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Enables parseHeader; the typed header has no effect on the table until that button
            // is clicked.
            headerChanged = true;
            parseHeader.IsEnabled = true;
            isDirty = true;
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            isDirty = true;
        }

        private void addCell_Click(object sender, RoutedEventArgs e)
        {
            isDirty = true;
        }

        private void updateCell_Click(object sender, RoutedEventArgs e)
        {
            isDirty = true;
        }

        private void deleteCell_Click(object sender, RoutedEventArgs e)
        {
            isDirty = true;
        }

        private void cellsPerGroup_KeyUp(object sender, KeyEventArgs e)
        {
            isDirty = true;
        }

        /// <summary>
        /// Set the number of cells per group to the column count of G1 in
        /// the table
        /// </summary>
        private void rbG1_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the group 1 label count; for example, labels "A~B~C" show "3".
            txtCellsPerGroup.Mask = "";
            string[] col_labels = rTBio.groupCols[0].LabelsForDesigner.Split('~');
            txtCellsPerGroup.Text = col_labels.Count().ToString();
        }

        private void rbG2_Checked(object sender, RoutedEventArgs e)
        {
            // The same as rbG1_Checked, but for the second group.
            txtCellsPerGroup.Mask = "";
            string[] col_labels = rTBio.groupCols[1].LabelsForDesigner.Split('~');
            txtCellsPerGroup.Text = col_labels.Count().ToString();
        }
    }

    /// <summary>
    /// A list item that wraps either a whole row (the cellDict field) or a single cell, section or
    /// entry (rtc, section and entry) from ComboObjStyle1, and supplies its display text.
    /// </summary>
    public class ComboObjStyleBIO : ComboObjStyle1
    {
        string myString;
        /// <summary>
        /// The key where the second group starts in a row item; LoadTableBinding passes the group 1
        /// size.
        /// </summary>
        uint iCellCount;

        public ComboObjStyleBIO(RptTableCell _rtc) : base(_rtc)
        {}

        public ComboObjStyleBIO(Dictionary<uint, RptTableCell> dictVals, uint cellCount) : base(dictVals)
        {
            iCellCount = cellCount;
        }

        public ComboObjStyleBIO(RptSection _rpt)
            : base(_rpt)
        { }
        public ComboObjStyleBIO(RptEntry _rpt)
            : base(_rpt)
        { }

        
        /// <summary>
        /// A row shows group 1 as a padded menu string followed by its formats, then " | " and
        /// group 2 in the same form, or " nbsp; " when group 2 has no bound entry.
        /// </summary>
        public override string ToString()
        {
            if (cellDict != null)
            {
                StringBuilder sb = new StringBuilder();
                // For example, entry "TEMP" with two group 1 formats gives "TEMP   - $L$ - $V$ $U$
                // - ". A literal first cell adds nothing before the bar.
                if (cellDict[0].obj is RptEntry)
                {
                    // append only group one numbers for formatting
                    sb.Append((cellDict[0].obj as RptEntry).menuString.PadRight(6));
                    sb.Append(" - ");
                    for (int i = 0; i < iCellCount; i++)
                    {
                        sb.Append(cellDict[(uint)i].format + " - ");
                    }
                }
                else if ((string)cellDict[0].obj == "*CHANGEME*")
                {
                    // A row made by addrowbutton_Click shows this fixed text until its first cell
                    // is changed.
                    return "new row Change ME";
                }
                
                sb.Append(" | ");
                if (cellDict.ContainsKey(iCellCount) && 
                    cellDict[iCellCount].obj != null &&
                    cellDict[iCellCount].obj is RptEntry)
                {
                    sb.Append((cellDict[iCellCount].obj as RptEntry).menuString.PadRight(6));
                    sb.Append(" - ");
                    // Group 2 formats run from the start key through the last key, counted by the
                    // number of cells in the row.
                    for (uint i = iCellCount; i < cellDict.Values.Count; i++)
                    {
                        sb.Append(cellDict[i].format + " - ");
                    }
                }
                else
                {
                    sb.Append(" nbsp; ");
                }
                return (sb.ToString());
            }
            else
            {
                // An item that is not a row falls back to a section or entry menu string, or to a
                // cell as "menu : format" or as its literal text; anything else gives an empty
                // string.
                if (section != null)
                {
                    return (section.menuString);
                }
                else if (entry != null)
                {
                    return (entry.menuString);
                }
                else if (rtc != null)
                {
                    if (rtc.obj is RptEntry)
                    {
                        return ((rtc.obj as RptEntry).menuString + " : " + rtc.format);
                    }
                    else if (rtc.obj is string)
                    {
                        return (rtc.obj as string);
                    }
                }
            }
            return string.Empty;
        }
    }
}
