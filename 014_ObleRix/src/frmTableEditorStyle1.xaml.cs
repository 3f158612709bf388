/*
 * Provides a WPF window for editing an RptTable's header row and cells, plus a small column
 * descriptor. The cells are a dictionary of rows keyed 0, 1, 2 and so on, each holding a
 * dictionary of cells keyed by column index. The row list box is filled in that order, so a list
 * position doubles as a row key, and row deletion and column insertion or removal shift later keys
 * to keep them contiguous. Selecting a row fills the column combo box, selecting a column loads
 * its cell into the measurement or literal editors, and Apply writes those editors back to the
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SRExchange;
using SyroTec.Common;

namespace ObleRix
{
	public class LBRptColumn
	{

		public string header;
		public int width;
		public RptTableCell rtc;
		public RptTableGrpCol group;

		public LBRptColumn (string colHeader, RptTableCell _rtc, int _width, RptTableGrpCol grpCol)
		{
			this.header = colHeader;
			this.rtc = _rtc;
			this.width = _width;
			this.group = grpCol;
		}

		/// <summary>
		/// Builds pipe-separated text from the header, the cell's format (or * when there is no
		/// cell), the width if positive, then the group's section menu string and its MatchString
		/// if not empty; header Size, format $ mm, width 80 and no group give Size | $ mm | 80.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder (this.header);

			if (this.rtc != null) {
				sb.Append(" | " + this.rtc.format);
			}
			else {
				sb.Append(" | *");
			}

			if(this.width > 0) {
				sb.Append(" | " + this.width.ToString());
			}

			if (this.group != null) {
				// A group must have a sourceSect, or this line throws.
				sb.Append (" | " + group.sourceSect.menuString);
				if (!string.IsNullOrEmpty (this.group.MatchString)) {
					sb.Append(" | " + this.group.MatchString);
				}
			}

			return sb.ToString ();
		}
	}

	public partial class frmTableEditorStyle1 : System.Windows.Window
	{
		SrExchange srx;
		/// <summary>
		/// Edits change this table's cells and columnHeaders in place, so they remain even when the
		/// window is closed with Cancel.
		/// </summary>
		RptTable currentTable;
		/// <summary>
		/// Only the OK button sets isOK; isDirty is set by each handler that changes the table.
		/// </summary>
		public bool isOK;
		public bool isDirty;
		bool headerChanged;

		public frmTableEditorStyle1 ()
		{
			this.InitializeComponent();
		}
		
		public frmTableEditorStyle1 (SrExchange _srx) : this()
		{
			this.srx = _srx;
		}
		
		/// <summary>
		/// Only this constructor loads data, so the table must be non-null and have at least one
		/// source section.
		/// </summary>
		public frmTableEditorStyle1 (SrExchange _srx, RptTable rptTable) :
			this(_srx)
		{
			this.srx = _srx;
			this.currentTable = rptTable;
			LoadTableBinding ();
		}
		
		void LoadSections() 
		{
			List<RptSection> sections = null;
			if (this.currentTable != null) {
				sections = this.currentTable.SourceSections ();
			}

		}
		
		void LoadTableBinding()
		{
			this.Title = this.Title + " : " + this.currentTable.tableName;
			this.tableHeader.Text = string.Join ("~", this.currentTable.columnHeaders.ToArray ());
			this.lblColCount.Content = "Found " + this.currentTable.columnHeaders.Count.ToString () + " columns for table: " + this.currentTable.tableName;
			
			StringBuilder builder = new StringBuilder ();
			// Rows are added in dictionary enumeration order, which the other handlers assume
			// matches the row keys.
			foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> rowPair in this.currentTable.cells) {
				builder.Clear ();
				Dictionary<uint, RptTableCell> cellsInRow = rowPair.Value;
				this.lbRows.Items.Add (new ComboObjStyle1(cellsInRow));
			}
			
			// At most the first two source sections are offered, and the column handler picks
			// index 0 or 1 on that basis.
			this.comboBoxSection.Items.Add (new ComboObjStyle1 (this.currentTable.SourceSections () [0]));
			if (this.currentTable.SourceSections ().Count() > 1) {
				this.comboBoxSection.Items.Add (new ComboObjStyle1 (this.currentTable.SourceSections () [1]));				
			}

		}
		void btnOK_Click(object sender, RoutedEventArgs e)
		{
			this.isOK = true;
			Close ();
		}

		void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close ();
		}

		void parseHeader_Click(object sender, RoutedEventArgs e)
		{
			string[] newHeaderArr = this.tableHeader.Text.Split ('~');
			
			this.lblColCount.Content = "Found " + newHeaderArr.Count () + " columns for table: " + this.currentTable.tableName;
			
			// Accepts either the same count, which is a rename, or a difference of exactly one;
			// anything else restores the old header text.
			if (!(newHeaderArr.Count () == this.currentTable.columnHeaders.Count
			      || Math.Abs (newHeaderArr.Count () - this.currentTable.columnHeaders.Count) == 1)) {
				frmDialog dlg1 = new frmDialog ("Please change only 1 column at a time");
				dlg1.ShowDialog ();
				this.tableHeader.Text = string.Join ("~", this.currentTable.columnHeaders.ToArray ());
				return;
			}
			
			bool columnAdded = false, columnRemoved = false;
			int columnIndex = -1;
			// Equal counts set columnRemoved, which selects the in-place rename path below; a
			// smaller count leaves both flags false and leads to removal.
			if (newHeaderArr.Count () > this.currentTable.columnHeaders.Count) {
				columnAdded = true;
			} else if (newHeaderArr.Count () == this.currentTable.columnHeaders.Count) {
				columnRemoved = true;
			}
			
			// For a table that is not new, the loop stops at the first differing header;
			// otherwise, or with no difference, it stops at the end of the shorter list, which
			// appends or drops the last column. Changing A~B~C to A~X~B~C stops at index 1.
			for (int i = 0; i < RptTable.MAXRPTCOLUMNS; i++) {
				columnIndex = i;
				if ((columnAdded && i >= this.currentTable.columnHeaders.Count)
				    || (!columnAdded && i >= newHeaderArr.Count ())) {
					break;
				}
				
				if (!string.Equals (newHeaderArr [i], this.currentTable.columnHeaders [i])) {
					if (columnRemoved) {
						this.currentTable.columnHeaders [i] = newHeaderArr [i];
					}
					if (!this.currentTable.isNew) {
						break;
					}
				}
			}
			
			if (columnAdded) {
				foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> rowPair in this.currentTable.cells) {
					 Dictionary<uint, RptTableCell> cellsInRow = rowPair.Value;
					RptTableCell newCell = new RptTableCell ();
					newCell.format = "*NEW*";
					newCell.obj = "*NEW*";
					// With keys 0 to 2 and index 1, key 3 takes key 2 and key 2 takes key 1, and
					// then key 1 gets the new cell; each row gets its own cell object.
					for (uint k = (uint)cellsInRow.Count; k > (uint)columnIndex; k--) {
						cellsInRow [k] = cellsInRow [k - 1];
					}
					cellsInRow [(uint)columnIndex] = newCell;
				}
				
				this.currentTable.columnHeaders.Insert (columnIndex, newHeaderArr [columnIndex]);
			} else if (!columnRemoved) {
				foreach (KeyValuePair<uint, Dictionary<uint, RptTableCell>> rowPair in this.currentTable.cells) {
					Dictionary<uint, RptTableCell> cellsInRow = rowPair.Value;
					// Going from A~B~C to A~C deletes key 1 and moves key 2 down to 1; the loop
					// stops at the first missing key.
					cellsInRow.Remove ((uint)columnIndex);
					for (uint k = (uint)columnIndex + 1; cellsInRow.ContainsKey (k); k++) {
						cellsInRow [k - 1] = cellsInRow [k];
						cellsInRow.Remove (k);
					}
				}
				
				this.currentTable.columnHeaders.RemoveAt (columnIndex);
			}
			
			foreach (object item in this.lbRows.Items) {
				((ComboObjStyle1)item).RaiseChange ();
			}
			
			if (this.lbRows.SelectedItem != null) {
				ComboObjStyle1 savSelection = this.lbRows.SelectedItem as ComboObjStyle1;
				// Clearing and restoring the selection fires lbRows_SelectionChanged, which
				// rebuilds the column combo box; resetting the column index to 0 then reloads the
				// first cell.
				this.lbRows.SelectedItem = null;
				this.lbRows.SelectedItem = savSelection;
				this.comboBoxColumn.SelectedItem = null;
				this.comboBoxColumn.SelectedIndex = 0;
			}
			
			isDirty = true;
		}

		void deleterowbutton_Click(object sender, RoutedEventArgs e)
		{
			ComboObjStyle1 cbr = this.lbRows.SelectedItem as ComboObjStyle1;
			
			if (cbr != null) {
				isDirty = true;
				// The list position is used as the row key, and each later row then moves down
				// one: deleting row 1 of rows 0 to 3 moves 2 to 1 and 3 to 2.
				int rowIndexToRemove = this.lbRows.SelectedIndex;
				this.currentTable.cells.Remove ((uint)rowIndexToRemove);
				for (uint k = (uint)rowIndexToRemove + 1; this.currentTable.cells.ContainsKey (k); k++) {
					this.currentTable.cells [k - 1] = this.currentTable.cells [k];
					this.currentTable.cells.Remove (k);
				}
				// Clearing the selection first runs lbRows_SelectionChanged with index -1, which
				// empties the editors and disables Delete.
				this.lbRows.SelectedItem = null;
				this.lbRows.Items.Remove (cbr);
			}
		}

		void addrowbutton_Click(object sender, RoutedEventArgs e)
		{
			string[] headerArr = this.tableHeader.Text.Split ('~');
			
			if (headerArr == null || headerArr.Count() == 0) {
				frmDialog dlg1 = new frmDialog ("No table header, please define a table header");
				dlg1.ShowDialog ();
				return;
			}
			
			Dictionary<uint, RptTableCell> colList = new Dictionary<uint, RptTableCell> ();
			RptTableCell newRTC = null;
			for (int i = 0; i < headerArr.Count (); i++) {
				newRTC = new RptTableCell ();
				newRTC.format = "*FORMAT*";
				newRTC.obj = "*CHANGEME*";
				colList [(uint)i] = newRTC;
			}
			
			this.lbRows.Items.Add (new ComboObjStyle1 (colList));
			// Using the row count as the new key appends after the last row only while keys are
			// contiguous, which keeps it aligned with the list entry just added.
			this.currentTable.cells [(uint)this.currentTable.cells.Count] = colList;
		}

		void applyEdits_Click(object sender, RoutedEventArgs e)
		{
			RptSection section = (this.comboBoxSection.SelectedItem as ComboObjStyle1)?.section;
			ComboObjStyle1 selCol = this.comboBoxColumn.SelectedItem as ComboObjStyle1;
			// Requires a selected column here and a selected row in lbRows.
			RptTableCell rtc = selCol.rtc;
			ComboObjStyle1 coboEntry = this.comboBoxMeasurement.SelectedItem as ComboObjStyle1;

			if (this.rbLiteral.IsChecked.Value == false) {
				
				// A bad format shows a dialog, and a missing measurement returns silently; neither
				// case marks the window dirty.
				if (string.IsNullOrEmpty(this.columnFormat.Text) || 
				    !this.columnFormat.Text.Contains("$")) {
					frmDialog dlg1 = new frmDialog ("Invalid column format");
					dlg1.ShowDialog ();					
					return;
				}
				
				if (coboEntry == null) {
					return;
				}
				RptEntry entry = coboEntry.entry as RptEntry;
				rtc.obj = entry;
				rtc.format = this.columnFormat.Text;
			} else {
				// Literal mode stores the text itself and clears the format.
				rtc.obj = this.columnLiteral.Text;
				rtc.format = "";
			}
			
			selCol.RaiseChange ();
			(this.lbRows.SelectedItem as ComboObjStyle1).RaiseChange ();
			isDirty = true;
		}

		void comboBoxSection_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			comboBoxMeasurement.Items.Clear();
			if (comboBoxSection.SelectedIndex >= 0) {
				RptSection selectedSection = (comboBoxSection.SelectedItem as ComboObjStyle1).section as RptSection;
				foreach (RptEntry E in selectedSection.rptAllEntries) {
					comboBoxMeasurement.Items.Add(new ComboObjStyle1(E));
				}
			}
		}

		void comboBoxMeasurement_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		void lbRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.deleterowbutton.IsEnabled = true;
			
			int selRowIndex = this.lbRows.SelectedIndex;
			
			this.comboBoxColumn.Items.Clear ();
			if (selRowIndex >= 0) {
				// Adds one combo item per cell, in the row dictionary's enumeration order.
				foreach (RptTableCell cell in this.currentTable.cells [(uint)selRowIndex].Values) {
					ComboObjStyle1 cobo = new ComboObjStyle1 (cell);
					this.comboBoxColumn.Items.Add (cobo);
				}
			} else {
				// With no row selected, all editors are emptied, including the section list, which
				// comboBoxColumn_SelectionChanged refills later.
				this.deleterowbutton.IsEnabled = false;
				this.comboBoxMeasurement.Items.Clear ();
				this.comboBoxSection.Items.Clear ();
				this.columnFormat.Text = "";
				this.columnLiteral.Text = "";
			}
		}

		void comboBoxColumn_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.comboBoxColumn.SelectedIndex >= 0) {
				ComboObjStyle1 selCol = (ComboObjStyle1)this.comboBoxColumn.Items [this.comboBoxColumn.SelectedIndex];

				// A cell whose obj is null leaves the editors unchanged.
				if (selCol.rtc.obj != null) {
					if (selCol.rtc.obj is RptEntry) {
						this.columnLiteral.Text = "";
						RptEntry entry = selCol.rtc.obj as RptEntry;
						this.rbMeasurement.IsChecked 
							= true;
						
						// The section list can be empty here after a cleared row selection; it is
						// refilled here when empty.
						if (this.comboBoxSection.Items.Count == 0) {
							this.comboBoxSection.Items.Add (new ComboObjStyle1 (this.currentTable.SourceSections () [0]));
							
							if (this.currentTable.SourceSections ().Count > 1) {
								this.comboBoxSection.Items.Add (new ComboObjStyle1 (this.currentTable.SourceSections () [1]));
							}
						}

						// The first section is chosen when it matches the entry's section,
						// otherwise the second; when the index changes,
						// comboBoxSection_SelectionChanged fills the measurement list before the
						// search below.
						if ((this.comboBoxSection.Items [0] as ComboObjStyle1).section == entry.realSection) {
							this.comboBoxSection.SelectedIndex = 0;
						} else {
							this.comboBoxSection.SelectedIndex = 1;
						}
						
						// Matches by reference; if no entry matches, the earlier measurement
						// selection stays.
						foreach (ComboObjStyle1 item in this.comboBoxMeasurement.Items.Cast<ComboObjStyle1>()) {
							if (item.entry == entry) {
								this.comboBoxMeasurement.SelectedItem = item;
								break;
							}
						}
					} else {
						this.rbLiteral.IsChecked 
							= true;
						this.columnLiteral.Text = selCol.BindingString;
					}
					
					this.columnFormat.Text = selCol.rtc.format;
				}
			}
		}

		void tableHeader_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Marks the header as edited and enables Parse so the change can be applied.
			headerChanged = true;
			this.parseHeader.IsEnabled = true;
		}
	}
}
