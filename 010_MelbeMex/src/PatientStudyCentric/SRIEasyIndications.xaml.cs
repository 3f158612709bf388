/*
 * Runs a dialog in which the user moves report findings between a search list of available rows
 * and a grid of chosen rows, then writes the choice back onto the report's entries. Reset walks
 * the sections passed to the constructor and wraps each non-label entry, or each option of an
 * entry with options, in an SRIselectedFnds row. Rows already selected in the report go into
 * selectedFind, which feeds the grid, and the rest go into availableFind, which feeds the search
 * list. Select and double-click move a row into the grid, deselect moves rows whose selected flag
 * was cleared back and records them in deselectList, and typing narrows the search list by text.
 * The report entries are written only in OK, which applies the grid rows first and then the
 * deselected ones; Cancel asks first when selectChanged is set.
 */
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using static MelbeMex.AppClass.PCLayoutINI;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
  public partial class SRIEasyIndications : Window, IComponentConnector
  {
    private SrExchange _srExch;
    /// <summary>
    /// Rows shown in the grid. Only the two-argument constructor creates this list, and the rest of
    /// the class depends on that.
    /// </summary>
    private BindingList<SRIselectedFnds> selectedFind;
    /// <summary>
    /// Rows the search list was last reset to. Select, deselect and filtering bind the list to new
    /// copies, so this collection changes only through Reset or the Backspace rebuild.
    /// </summary>
    private BindingList<SRIselectedFnds> availableFind;
    /// <summary>
    /// Grid rows the user removed during this session. OK reads it to clear their selection on the
    /// report entries, and select takes a row back out of it.
    /// </summary>
    private List<SRIselectedFnds> deselectList;
    /// <summary>
    /// Set by any grid edit, select or deselect. OK writes back only when it is true. Cancel asks
    /// for confirmation when it is true and sets it to false before closing, so it reads false
    /// after a Cancel.
    /// </summary>
    public bool selectChanged = false;
    /// <summary>
    /// Sections walked by Reset; when null, both lists stay empty.
    /// </summary>
    private List<SRExchange.RptSection> _sxn = null;

    /// <summary>
    /// Includes grid rows whose selected flag has been cleared but which have not yet been moved
    /// out by deselect.
    /// </summary>
    public BindingList<SRIselectedFnds> selectedFindingResults => this.selectedFind;

    public SRIEasyIndications()
    {
      this.InitializeComponent();
      this.Owner = (Window) Functions.GetOwnerWindow();
      this.SetButtonsFontSize();
      this.deselectList = new List<SRIselectedFnds>();
    }

    /// <summary>
    /// Only the "Large" and "Very Large" settings change anything, and both apply the configured
    /// font size to the search box, buttons, lists and label. Large adds 8 to heights. Very Large
    /// adds 12 to heights and 10 to the widths of Reset, OK and Cancel, so a 30-high OK button
    /// becomes 42 high. Any other setting keeps the XAML sizes.
    /// </summary>
    private void SetButtonsFontSize()
    {
      bool enlarge = false;
      int widthIncrease = 0;
      int heightIncrease = 0;
      switch (Appearance.Instance.FontSize)
      {
        case "Large":
          enlarge = true;
          heightIncrease = 8;
          break;
        case "Very Large":
          enlarge = true;
          heightIncrease = 12;
          widthIncrease = 10;
          break;
      }
      if (!enlarge)
        return;
      this.txtfindIndication.FontSize = SyroTec.Settings.settings.Font_Size;
      this.txtfindIndication.Height += (double) heightIncrease;
      this.tbrReset.FontSize = SyroTec.Settings.settings.Font_Size;
      this.tbrReset.Width += (double) widthIncrease;
      this.tbrReset.Height += (double) heightIncrease;
      this.tbrReset.VerticalContentAlignment = VerticalAlignment.Top;
      this.selectBtn.FontSize = SyroTec.Settings.settings.Font_Size;
      this.selectBtn.Height += (double) heightIncrease;
      this.deselectBtn.Height += (double) heightIncrease;
      this.deselectBtn.FontSize = SyroTec.Settings.settings.Font_Size;
      this.tbrOK.FontSize = SyroTec.Settings.settings.Font_Size;
      this.tbrOK.Height += (double) heightIncrease;
      this.tbrOK.Width += (double) widthIncrease;
      this.tbrCancel.FontSize = SyroTec.Settings.settings.Font_Size;
      this.tbrCancel.Height += (double) heightIncrease;
      this.tbrCancel.Width += (double) widthIncrease;
      this.searchresults.FontSize = SyroTec.Settings.settings.Font_Size;
      this.xamDataGrid_indications.FontSize = SyroTec.Settings.settings.Font_Size;
      this.lblSrch.FontSize = SyroTec.Settings.settings.Font_Size;
    }

    /// <summary>
    /// Passing availableOnly false makes entries already selected in the report start in the grid
    /// and leaves the search text as it is.
    /// </summary>
    public SRIEasyIndications(List<SRExchange.RptSection> sxn, SrExchange srExch)
      : this()
    {
      this._sxn = sxn;
      this._srExch = srExch;
      this.selectedFind = new BindingList<SRIselectedFnds>();
      this.availableFind = new BindingList<SRIselectedFnds>();
      this.Reset(this.availableFind, false);
    }

    /// <summary>
    /// Builds tooltip text for a report entry from the selected entries of its conclusion group.
    /// </summary>
    public static string BuildToolTipText(SRExchange.RptEntry rep)
    {
      StringBuilder otherText = new StringBuilder();
      StringBuilder conclusionText = new StringBuilder();
      string tipText;
      try
      {
        // Only the conclusion group is read; without one, the result falls back to the entry's
        // rptText.
        RptGroup conclGroup = rep.conclGroup;
        if (conclGroup != null)
        {
          foreach (SRExchange.RptEntry current in conclGroup.GetMyRptEntries())
          {
            // Entries chosen for the conclusion go to their own buffer, which takes priority in
            // the result.
            StringBuilder target = current == null || !current.IsChosenForConclusion() ? otherText : conclusionText;
            // A selected entry without options adds its text, then any input value and range text,
            // each trimmed and followed by a space. Free-text entries use menuString instead of
            // rptText.
            if (current.rptSubEntries == null && current.selected)
            {
              string str = current.entryType == SRExchange.RptEntry.EntryType.FreeText ? current.menuString : current.rptText;
              target.Append(str.Trim() + " ");
              if (current.inputValue != null)
                target.Append(current.inputValue.Trim() + " ");
              if (!string.IsNullOrEmpty(current.rangeText))
                target.Append(current.rangeText.Trim() + " ");
            }
            else if (current.rptSubEntries != null && current.rptSubEntries.Count > 0 && current.selected)
            {
              if (current.controlType == SRExchange.RptEntry.ControlType.multiselection)
              {
                target.Append(current.menuString.Trim() + " ");
              }
              else
              {
                // A selected entry with options adds nothing unless it is multiselection or radio.
                // A radio entry adds the text of its first selected option.
                if (current.controlType != SRExchange.RptEntry.ControlType.radiobutton)
                  continue;
                SRExchange.RptSubEntry rptSubEntry = current.rptSubEntries.Where<SRExchange.RptSubEntry>((Func<SRExchange.RptSubEntry, bool>) (x => x.selected)).FirstOrDefault<SRExchange.RptSubEntry>();
                target.Append(rptSubEntry.rptText.Trim() + " ");
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A failure part-way through is logged, and the text gathered up to that point is still
        // used.
        Logger.Instance.WriteException("tool tip", ex);
      }
      // Conclusion text wins, then other text, then rptText, and the result keeps a trailing
      // space. For example, a conclusion entry with rptText "Mass" and inputValue "2 cm" gives
      // "Mass 2 cm ".
      tipText = conclusionText.ToString();
      if (!string.IsNullOrEmpty(tipText))
        return tipText;
      tipText = otherText.ToString();
      return !string.IsNullOrEmpty(tipText) ? tipText : rep.rptText;
    }

    private void tbrOK_Click(object sender, RoutedEventArgs e)
    {
      // With no recorded change the window closes without touching the report entries.
      if (!this.selectChanged)
        this.Close();
      else
      {
        // Every row recomputes its entry from the current flags of all that entry's options, so
        // the entry ends up with the same value whichever of its rows is visited last.
        foreach (SRIselectedFnds srIselectedFnds in (Collection<SRIselectedFnds>) this.selectedFind)
        {
          // Each grid row writes its selected flag onto its option, if it has one, and then onto
          // the entry.
          if (srIselectedFnds.rptSubentry != null)
            srIselectedFnds.rptSubentry.selected = srIselectedFnds.selected;
          // An entry with sub-entries stays selected while any of them is.
          srIselectedFnds.rptentry.selected = srIselectedFnds.selected || srIselectedFnds.rptSubentry != null && srIselectedFnds.rptentry.rptSubEntries.Any(rseS => rseS.selected);
          if (!srIselectedFnds.selected && srIselectedFnds.rptentry.controlType == SRExchange.RptEntry.ControlType.radiobutton && srIselectedFnds.rptentry.rptSubEntries != null)
          {
            IEnumerable<SRExchange.RptSubEntry> source = ((IEnumerable<SRExchange.RptSubEntry>) srIselectedFnds.rptentry.rptSubEntries).Where<SRExchange.RptSubEntry>((Func<SRExchange.RptSubEntry, bool>) (rseS => rseS.selected));
            if (source == null || source.Count<SRExchange.RptSubEntry>() == 0)
              srIselectedFnds.rptentry.selected = false;
          }
        }
        // Entries dropped from the grid are written back after the kept ones. Select and deselect
        // keep deselectList and selectedFind disjoint, and an entry keeps its selection while a
        // kept sub-entry of it is selected, so this pass never undoes a choice applied above.
        foreach (SRIselectedFnds rsiSf in this.deselectList)
        {
          // A deselected row without an option clears its entry outright. A row with an option
          // clears only that option.
          if (rsiSf.rptSubentry != null)
            rsiSf.rptSubentry.selected = false;
          rsiSf.rptentry.selected = rsiSf.rptSubentry != null && rsiSf.rptentry.rptSubEntries.Any(rseS => rseS.selected);
          if (rsiSf.rptentry.controlType == SRExchange.RptEntry.ControlType.radiobutton && rsiSf.rptentry.rptSubEntries != null)
          {
            IEnumerable<SRExchange.RptSubEntry> source = ((IEnumerable<SRExchange.RptSubEntry>) rsiSf.rptentry.rptSubEntries).Where<SRExchange.RptSubEntry>((Func<SRExchange.RptSubEntry, bool>) (rseS => rseS.selected));
            if (source == null || source.Count<SRExchange.RptSubEntry>() == 0)
              rsiSf.rptentry.selected = false;
          }
        }
        this.Close();
      }
    }

    /// <summary>
    /// This handler writes nothing to the report entries. With pending changes the user must
    /// confirm, and answering Cancel in that dialog keeps this window open.
    /// </summary>
    private void tbrCancel_Click(object sender, RoutedEventArgs e)
    {
      if (this.selectChanged)
      {
        frmDialog frmDialog = new frmDialog(Functions.GetString("resUnsaved"), "", false, false, true, "OK", "Cancel", "");
        frmDialog.ShowDialog();
        if (!frmDialog.IsOK)
          return;
      }
      this.selectChanged = false;
      this.Close();
    }

    /// <summary>
    /// Focus starts in the search box so typing filters at once.
    /// </summary>
    private void SRIEasyIndications_Loaded(object sender, RoutedEventArgs e) => this.txtfindIndication.Focus();

    /// <summary>
    /// Any cell edit in the grid counts as a change for OK and Cancel.
    /// </summary>
    private void xamDataGrid_indications_CellChanged(
      object sender,
      CellChangedEventArgs e)
    {
      this.selectChanged = true;
    }

    /// <summary>
    /// Moves the highlighted search row into the grid and marks it selected.
    /// </summary>
    private void selectBtn_Click(object sender, RoutedEventArgs e)
    {
      // Nothing happens without a highlighted row, which also covers a double-click on empty
      // space.
      if (this.searchresults.SelectedItem == null || this.searchresults.SelectedIndex == -1)
        return;
      this.selectChanged = true;
      SRIselectedFnds srIselectedFnds = this.searchresults.SelectedItem as SRIselectedFnds;
      srIselectedFnds.selected = true;
      // A radio entry allows one option, so choosing one removes all of that entry's options from
      // the search list; any other row is removed alone. The list is rebuilt from what is
      // currently shown, so an active filter stays applied and availableFind is not modified.
      if (srIselectedFnds.rptentry.rptSubEntries != null && srIselectedFnds.rptentry.controlType == SRExchange.RptEntry.ControlType.radiobutton)
      {
        BindingList<SRIselectedFnds> bindingList = new BindingList<SRIselectedFnds>((IList<SRIselectedFnds>) (this.searchresults.ItemsSource as BindingList<SRIselectedFnds>).Where<SRIselectedFnds>((Func<SRIselectedFnds, bool>) (oef => oef.rptentry != srIselectedFnds.rptentry)).ToList<SRIselectedFnds>());
        this.searchresults.ItemsSource = (IEnumerable) bindingList;
      }
      else
      {
        BindingList<SRIselectedFnds> bindingList = new BindingList<SRIselectedFnds>((IList<SRIselectedFnds>) (this.searchresults.ItemsSource as BindingList<SRIselectedFnds>).Where<SRIselectedFnds>((Func<SRIselectedFnds, bool>) (oef => oef != srIselectedFnds)).ToList<SRIselectedFnds>());
        this.searchresults.ItemsSource = (IEnumerable) bindingList;
      }
      this.selectedFind.Add(srIselectedFnds);
      // If this row was deselected earlier, dropping it from deselectList stops OK from clearing
      // it.
      if (!this.deselectList.Contains(srIselectedFnds))
        return;
      this.deselectList.Remove(srIselectedFnds);
    }

    private void txtfindIndication_KeyUp(object sender, KeyEventArgs e)
    {
      if (!e.IsUp)
        return;
      BindingList<SRIselectedFnds> itemsSource = this.searchresults.ItemsSource as BindingList<SRIselectedFnds>;
      // Each keystroke filters the list already shown, so deleting characters cannot widen it. An
      // empty list plus Backspace empties availableFind and rebuilds it before filtering. Entries
      // already in the grid are skipped by Reset, so none is added twice.
      if (itemsSource.Count == 0 && e.Key == Key.Back)
      {
        // Rebuilding with availableOnly false keeps the typed text, so the filter below applies to
        // the fresh list.
        using (new WaitCursor())
        {
          this.availableFind.Clear();
          this.Reset(this.availableFind, false);
          itemsSource = this.availableFind;
        }
      }
      // Matching is case-insensitive and looks anywhere in rptText: typing "ren" keeps both "Renal
      // cyst" and "Adrenal mass".
      this.searchresults.ItemsSource = (IEnumerable) new BindingList<SRIselectedFnds>((IList<SRIselectedFnds>) ((IEnumerable<SRIselectedFnds>) itemsSource).Where<SRIselectedFnds>((Func<SRIselectedFnds, bool>) (sf => sf.rptText.ToLower().Contains(this.txtfindIndication.Text.ToLower()))).ToArray<SRIselectedFnds>());
    }

    /// <summary>
    /// Applies the same text filter to whatever list is shown now. Deselect calls this so that rows
    /// moved back still follow the search text.
    /// </summary>
    private void txtfindIndication_Search(object sender, RoutedEventArgs e) => this.searchresults.ItemsSource = (IEnumerable) new BindingList<SRIselectedFnds>((IList<SRIselectedFnds>) ((IEnumerable<SRIselectedFnds>) (this.searchresults.ItemsSource as BindingList<SRIselectedFnds>)).Where<SRIselectedFnds>((Func<SRIselectedFnds, bool>) (sf => sf.rptText.ToLower().Contains(this.txtfindIndication.Text.ToLower()))).ToArray<SRIselectedFnds>());

    /// <summary>
    /// Drops the current search list and filter and rebuilds the available rows from the report;
    /// rows already in the grid are left alone.
    /// </summary>
    private void tbrReset_Click(object sender, RoutedEventArgs e)
    {
      this.availableFind.Clear();
      this.Reset(this.availableFind);
    }

    /// <summary>
    /// With availableOnly true, the search text is cleared and every new row goes to availList.
    /// With false, rows already selected in the report go to the grid instead. Rows already in the
    /// grid are skipped, so repeated calls never duplicate grid rows.
    /// </summary>
    private void Reset(BindingList<SRIselectedFnds> availList, bool availableOnly = true)
    {
      if (availableOnly)
        this.txtfindIndication.Text = "";
      // Holds the grid's (entry, option) pairs as they were before the walk. It is used to skip
      // anything already chosen; rows added during this walk are not in it.
      List<Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>> rptSelected = new List<Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>>();
      foreach (SRIselectedFnds srIselectedFnds in (Collection<SRIselectedFnds>) this.selectedFind)
        rptSelected.Add(new Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>(srIselectedFnds.rptentry, srIselectedFnds.rptSubentry));
      SRIselectedFnds nItem = (SRIselectedFnds) null;
      if (this._sxn != null)
      {
        foreach (SRExchange.RptSection rptSection in this._sxn)
        {
          if (rptSection.rptGroups != null && ((IEnumerable<SRExchange.RptGroup>) rptSection.rptGroups).Count<SRExchange.RptGroup>() > 0)
          {
            foreach (SRExchange.RptGroup rptGroup in (IEnumerable<SRExchange.RptGroup>) rptSection.rptGroups)
            {
              foreach (SRExchange.RptEntry re in rptGroup.GetMyRptEntries())
              {
                // Label entries never produce a row, and neither does an entry whose option list
                // exists but is empty.
                if (re.entryType != SRExchange.RptEntry.EntryType.Label)
                {
                  if (re.rptSubEntries == null)
                  {
                    // Plain entries are matched against the grid by entry alone.
                    if (!rptSelected.Exists((Predicate<Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>>) (rpt => rpt.Item1 == re)))
                    {
                      nItem = new SRIselectedFnds();
                      nItem.selected = re.selected;
                      string str = "";
                      // The text starts from menuString, or "free text" for free-text menu items.
                      // It then adds a space and the input value and appends the range text
                      // directly, so "Size", "3" and "mm" give "Size 3mm".
                      if (re.menuString.ToLower().StartsWith("free text entry"))
                        str = "free text";
                      else
                        str = re.menuString;
                      if (re.inputValue != null)
                        str = str + " " + re.inputValue;
                      if (!string.IsNullOrEmpty(re.rangeText))
                        str += re.rangeText;
                      nItem.rptText = str;
                      nItem.rptentry = re;
                      nItem.OriSelected = nItem.selected;
                      if (re.selected && !availableOnly)
                        this.selectedFind.Add(nItem);
                      else if (!availList.Contains(nItem))
                        availList.Add(nItem);
                    }
                  }
                  else if (re.rptSubEntries != null && re.rptSubEntries.Count > 0)
                  {
                    // Multiselection entries give one row per option, matched by the (entry,
                    // option) pair, so choosing one option leaves its siblings available.
                    if (re.controlType == SRExchange.RptEntry.ControlType.multiselection)
                    {
                      foreach (SRExchange.RptSubEntry rptSubEntry in re.rptSubEntries)
                      {
                        if (!rptSelected.Exists((Predicate<Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>>) (rpt => rpt.Item1 == re && rpt.Item2 == rptSubEntry)))
                        {
                          nItem = new SRIselectedFnds();
                          nItem.rptSubentry = rptSubEntry;
                          nItem.selected = rptSubEntry.selected;
                          // In DbgnoseSection sections the group's menuString comes first, so
                          // group "Liver", entry "Lesion" and option "Cyst" give "Liver Lesion -
                          // Cyst".
                          if (rptSection.secType == SRExchange.RptSection.SectType.DbgnoseSection)
                            nItem.rptText = rptGroup.menuString + " " + re.menuString + " - " + rptSubEntry.menuString;
                          else
                            nItem.rptText = re.menuString + " - " + rptSubEntry.menuString;
                          nItem.rptentry = re;
                          nItem.OriSelected = nItem.selected;
                          if (rptSubEntry.selected && !availableOnly)
                            this.selectedFind.Add(nItem);
                          else if (!availList.Contains(nItem))
                            availList.Add(nItem);
                        }
                      }
                    }
                    else if (re.controlType == SRExchange.RptEntry.ControlType.radiobutton && !rptSelected.Exists((Predicate<Tuple<SRExchange.RptEntry, SRExchange.RptSubEntry>>) (rpt => rpt.Item1 == re)))
                    {
                      // Radio entries are matched by entry alone, so any chosen option hides all
                      // of that entry's options. With no option selected in the report, every
                      // option is offered, bracketed by the entry name. With one selected, only
                      // the first selected option becomes a selected grid row, and only when
                      // availableOnly is false.
                      IEnumerable<SRExchange.RptSubEntry> source = ((IEnumerable<SRExchange.RptSubEntry>) re.rptSubEntries).Where<SRExchange.RptSubEntry>((Func<SRExchange.RptSubEntry, bool>) (rseS => rseS.selected));
                      if (source == null || source.Count<SRExchange.RptSubEntry>() == 0)
                      {
                        foreach (SRExchange.RptSubEntry rptSubEntry in re.rptSubEntries)
                        {
                          nItem = new SRIselectedFnds();
                          if (rptSection.secType == SRExchange.RptSection.SectType.DbgnoseSection)
                            nItem.rptText = "[ " + rptGroup.menuString + " " + re.menuString + " ] " + rptSubEntry.menuString;
                          else
                            nItem.rptText = "[ " + re.menuString + " ] " + rptSubEntry.menuString;
                          nItem.rptSubentry = rptSubEntry;
                          nItem.rptentry = re;
                          nItem.OriSelected = nItem.selected;
                          if (!availList.Contains(nItem))
                            availList.Add(nItem);
                        }
                      }
                      else if (!availableOnly)
                      {
                        nItem = new SRIselectedFnds();
                        nItem.rptSubentry = source.First<SRExchange.RptSubEntry>();
                        if (rptSection.secType == SRExchange.RptSection.SectType.DbgnoseSection)
                          nItem.rptText = "[ " + rptGroup.menuString + " " + re.menuString + " ] " + nItem.rptSubentry.menuString;
                        else
                          nItem.rptText = "[ " + re.menuString + " ] " + nItem.rptSubentry.menuString;
                        nItem.rptentry = re;
                        nItem.selected = true;
                        nItem.OriSelected = nItem.selected;
                        this.selectedFind.Add(nItem);
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Both controls are rebound on every call, which replaces any filtered copy the search list
      // was showing.
      this.xamDataGrid_indications.DataSource = (IEnumerable) this.selectedFind;
      this.searchresults.ItemsSource = (IEnumerable) this.availableFind;
      this.searchresults.DisplayMemberPath = "rptText";
    }

    /// <summary>
    /// Double-click goes through the select handler, so its guard against having no highlighted row
    /// applies.
    /// </summary>
    private void searchresults_MouseDoubleClick(object sender, MouseButtonEventArgs e) => this.selectBtn_Click(sender, new RoutedEventArgs());

    /// <summary>
    /// Moves every grid row whose selected flag is cleared back to the search list and records it
    /// in deselectList; rows still selected stay in the grid. The new search list starts as a copy
    /// of what is shown, so returned rows are appended after it.
    /// </summary>
    private void deselectBtn_Click(object sender, RoutedEventArgs e)
    {
      this.selectChanged = true;
      List<SRIselectedFnds> srIselectedFndsList = new List<SRIselectedFnds>(((IEnumerable<SRIselectedFnds>) (this.searchresults.ItemsSource as BindingList<SRIselectedFnds>)).ToArray<SRIselectedFnds>());
      foreach (SRIselectedFnds srIselectedFnds in (Collection<SRIselectedFnds>) this.selectedFind)
      {
        if (!srIselectedFnds.selected)
        {
          if (!this.deselectList.Contains(srIselectedFnds))
            this.deselectList.Add(srIselectedFnds);
          // Rows sent back are new, with OriSelected false. A radio entry gets one row per option
          // back, since choosing one hid them all. A multiselection row gets its own option back,
          // another control type with options is labelled with "&&", and a plain entry is labelled
          // with its menuString alone.
          if (srIselectedFnds.rptentry.rptSubEntries != null && ((IEnumerable<SRExchange.RptSubEntry>) srIselectedFnds.rptentry.rptSubEntries).Count<SRExchange.RptSubEntry>() > 0)
          {
            if (srIselectedFnds.rptentry.controlType == SRExchange.RptEntry.ControlType.radiobutton)
            {
              SRIselectedFnds srIselectedFnds1 = (SRIselectedFnds) null;
              foreach (SRExchange.RptSubEntry rptSubEntry in srIselectedFnds.rptentry.rptSubEntries)
              {
                srIselectedFnds1 = new SRIselectedFnds();
                srIselectedFnds1.rptText = "[ " + srIselectedFnds.rptentry.menuString + " ] " + rptSubEntry.menuString;
                srIselectedFnds1.rptSubentry = rptSubEntry;
                srIselectedFnds1.rptentry = srIselectedFnds.rptentry;
                srIselectedFnds1.OriSelected = false;
                srIselectedFndsList.Add(srIselectedFnds1);
              }
            }
            else if (srIselectedFnds.rptentry.controlType == SRExchange.RptEntry.ControlType.multiselection)
            {
              SRIselectedFnds srIselectedFnds2 = new SRIselectedFnds();
              srIselectedFnds2.rptText = srIselectedFnds.rptentry.menuString + " - " + srIselectedFnds.rptSubentry.menuString;
              srIselectedFnds2.rptSubentry = srIselectedFnds.rptSubentry;
              srIselectedFnds2.rptentry = srIselectedFnds.rptentry;
              srIselectedFnds2.OriSelected = false;
              srIselectedFndsList.Add(srIselectedFnds2);
            }
            else
            {
              SRIselectedFnds srIselectedFnds3 = new SRIselectedFnds();
              srIselectedFnds3.rptText = srIselectedFnds.rptentry.menuString + " && " + srIselectedFnds.rptSubentry.menuString;
              srIselectedFnds3.rptSubentry = srIselectedFnds.rptSubentry;
              srIselectedFnds3.rptentry = srIselectedFnds.rptentry;
              srIselectedFnds3.OriSelected = false;
              srIselectedFndsList.Add(srIselectedFnds3);
            }
          }
          else
          {
            SRIselectedFnds srIselectedFnds4 = new SRIselectedFnds();
            srIselectedFnds4.rptText = srIselectedFnds.rptentry.menuString;
            srIselectedFnds4.rptentry = srIselectedFnds.rptentry;
            srIselectedFnds4.OriSelected = false;
            srIselectedFndsList.Add(srIselectedFnds4);
          }
        }
      }
      // Grid rows are removed only after the loop above, because removing them while iterating
      // selectedFind would invalidate the enumeration.
      foreach (SRIselectedFnds item in this.deselectList)
      {
        try
        {
          if (this.selectedFind.Contains(item))
            this.selectedFind.Remove(item);
        }
        catch
        {
        }
      }
      this.searchresults.ItemsSource = (IEnumerable) new BindingList<SRIselectedFnds>((IList<SRIselectedFnds>) srIselectedFndsList);
      // The rebuilt list ignores the search text, so it is filtered again when text is present.
      if (string.IsNullOrEmpty(this.txtfindIndication.Text))
        return;
      this.txtfindIndication_Search((object) this, new RoutedEventArgs());
    }

    /// <summary>
    /// Clearing the search box runs a full reset, which empties the text and restores the available
    /// rows.
    /// </summary>
    private void txtfindIndication_ClearText(object sender, RoutedEventArgs e) => this.tbrReset_Click(sender, e);
  }
}
