/*
 * Shows the obstetric measurement grid, lets the user pick which GA source sets the assigned EDD,
 * and keeps the GA plots and the report preview in step with edits. A cell edit in
 * xamDataGrid_MS_OB reaches xamDataGrid_MS_OB_CellUpdated, which rebuilds the comboAssignGA items,
 * refreshes the assigned-EDD text and asks the preview to redraw a section. An inputValue change
 * on a graphable entry reaches UpdateGAPlots. UpdateGAPlots drops the stale image from
 * imagesFiles, copies the grid rows into an OB object, draws the charts to jpg files under INIPath
 * and passes the whole image list to the preview. The skipGASelectionChanges flag keeps the
 * combo's selection handler from writing the GA method back while the item list is being rebuilt.
 */
using Infragistics.Controls.Menus;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using SyroTec;
using SyroTec.Common;
using SRExchange;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using ZTable;
using Common = SyroTec.Common;
using Settings = SyroTec.Settings;

namespace MelbeMex.PatientStudyCentric
{
	public partial class SRIMeasurementOB : UserControl
	{
        /// <summary>
        /// Set to false by the SRImain constructor and to true by every cell update; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool hasChanged { get; set; }

        /// <summary>
        /// Supplied by the one-argument constructor. _srExch, preview and _hc all read through it,
        /// so any member that uses them needs it set first.
        /// </summary>
        SRImain srimain;
        private SrExchange _srExch { get { return srimain.srExch; } }//plurality = #fetus
        private previewpage preview { get { return srimain.preview; } }
        private StudyClass _hc { get { return srimain.hc; } }

        /// <summary>
        /// Holds the presenter of the last clicked entry row; it is assigned in
        /// DRP_MouseLeftButtonDown.
        /// </summary>
        private DataRecordPresenter m_drp;
        /// <summary>
        /// The last combo index the user chose in comboAssignGA_SelectionChanged. It is put back
        /// whenever a rebuilt combo has no selection. It starts at 0, which is the empty first
        /// item.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Makes OnLoadMeasurementOB call AddGAHandler on the first Loaded event only, so later
        /// Loaded events do not stack more lambdas on the entries.
        /// </summary>
        private bool isLoadedSemaphore = false;

        /// <summary>
        /// Loaded lazily from getGraphableRptEntryForOB and kept once it is non-null. Only entries
        /// in this list trigger plot redraws or the full GA update path.
        /// </summary>
        private List<RptEntry> OBGraphEntries;

        /// <summary>
        /// True for the syngo report type. In that case the inputValue column is read-only and grid
        /// clicks are ignored.
        /// </summary>
        private bool _bDisabled = false;
        /// <summary>
        /// The items bound to comboAssignGA. setupComboAssignGA replaces the list on every call,
        /// and index 0 is always an empty string.
        /// </summary>
        List<string> assignGACollection = new List<String>();
        /// <summary>
        /// Collects the chart images handed to the preview. InitialPlots removes the old entry for
        /// a plot before UpdateGAPlots adds the redrawn one, so each plot keeps one entry.
        /// </summary>
        List<SRIimage> imagesFiles = new List<SRIimage>();
        public SRIMeasurementOB()
        {
            skipGASelectionChanges = false;
            InitializeComponent();
        }
        public SRIMeasurementOB(SRImain srimain_in)
            : this()
        {
            srimain = srimain_in;
            // Editing is switched off only when the report type is syngo; every other type leaves
            // the grid editable.
            _bDisabled = (srimain._iReportEnum == Settings.settings.ReportEnum.syngo);
            hasChanged = false;
        }

        private void SRIMeasurementOB_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoadMeasurementOB();
        }
        /// <summary>
        /// Builds the combo with the handler suppressed, so listing the stored method does not call
        /// OB.SetGaMethod again. It then selects the stored method with the handler active, and
        /// that selection runs the handler only if it differs from the item chosen during setup.
        /// </summary>
        public void OnLoadMeasurementOB()
        {
            skipGASelectionChanges = true;
            setupComboAssignGA(_srExch.plurality, _srExch.GAMethod);
            skipGASelectionChanges = false;
            SelectComboAssignGA(_srExch.GAMethod);

            // The GAdays warning lambdas are anonymous and are never removed, so they must be
            // attached only once for the life of the control.
            if (!isLoadedSemaphore)
            {
                AddGAHandler(); //done once
                isLoadedSemaphore = true;
            }
        }

        /// <summary>
        /// Subscribes to PropertyChanged on each graphable entry. Removing the handler before
        /// adding it leaves one subscription per entry, however many times the grid becomes visible
        /// again.
        /// </summary>
        public void AddGraphUpdateListeners()
        {
            if (OBGraphEntries == null) { OBGraphEntries = _srExch.getGraphableRptEntryForOB(); }
            if (OBGraphEntries == null || OBGraphEntries.Count == 0) { return; }

            foreach (RptEntry rpr in OBGraphEntries)
            {
                rpr.PropertyChanged -= GraphingRptE_PropertyChanged;
                rpr.PropertyChanged -= GraphingRptE_PropertyChanged;
                rpr.PropertyChanged += GraphingRptE_PropertyChanged;
            }
        }
        public void RemoveGraphUpdateListeners()
        {
            // If the entry list was never loaded there is nothing to unsubscribe, so it stays null
            // and the method returns.
            if (OBGraphEntries == null || OBGraphEntries.Count == 0) { return; }

            foreach (RptEntry rpr in OBGraphEntries)
            {
                rpr.PropertyChanged -= GraphingRptE_PropertyChanged;
            }
        }
        
        /// <summary>
        /// Redraws GA plots only while the preview is on, and only for inputValue changes on cached
        /// graphable entries. Each menuString maps to a plot key. For example, an AC edit redraws
        /// the AC chart and then the HC/AC chart, and a menuString with no case draws nothing.
        /// </summary>
        private void GraphingRptE_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (srimain != null && !srimain.isPreviewOn) { return; }

            if (sender is RptEntry)
            {
                RptEntry resender = sender as RptEntry;
                if (OBGraphEntries.Contains(resender) && e.PropertyName == "inputValue")
                {
                    String sPlotToUpdate = "";
                    switch (resender.menuString)
                    {
                        case "FL":
                            sPlotToUpdate = SRIOBDraw.FL;
                            break;

                        case "HC":
                            // HC/AC depends on both HC and AC, so the ratio chart is redrawn
                            // after the measurement's own chart.
                            UpdateGAPlots(SRIOBDraw.HC);
                            UpdateGAPlots(SRIOBDraw.HCAC);
                            break;

                        case "AC":
                            UpdateGAPlots(SRIOBDraw.AC);
                            UpdateGAPlots(SRIOBDraw.HCAC); //also has to be updated
                            break;

                        case "HC/AC":
                            sPlotToUpdate = SRIOBDraw.HCAC;
                            break;

                        case "EFW":
                            sPlotToUpdate = SRIOBDraw.EFW;
                            break;
                        case "BPD":
                            sPlotToUpdate = SRIOBDraw.BPD;
                            break;
                        default:
                            break;
                    }

                    // HC and AC leave sPlotToUpdate empty because they already drew their charts
                    // inside the switch, so this skips a second redraw for them.
                    if (!String.IsNullOrEmpty(sPlotToUpdate)) { UpdateGAPlots(sPlotToUpdate); }
                }
            }
        }

        /// <summary>
        /// Rebuilds the GA choices for a new fetus count. The empty initialGA means no stored
        /// method is searched for; if nothing ends up selected, the last user-chosen index is put
        /// back.
        /// </summary>
        public void PluralityChange(int plurality)
        {
            this.setupComboAssignGA(plurality, string.Empty);
        }

        bool GAdone = false;//Done only once
        /// <summary>
        /// Hooks every RptEntry of every group now in the grid's data source. Any entry whose
        /// GAdays goes past 308 shows the GAWarning dialog; a value of 309 shows it and 308 does
        /// not. If the data source is not a BindingList&lt;RptGroup&gt;, the method returns before
        /// GAdone is set. Entries added to the grid later are not hooked.
        /// </summary>
        private void AddGAHandler()
        {
            if (!GAdone)
            {
                BindingList<RptGroup> observations = xamDataGrid_MS_OB.DataSource as BindingList<RptGroup>;
                if (observations == null) { return; }

                foreach (RptGroup rptG in observations)
                {
                    List<RptEntry> entries = rptG.GetMyRptEntries().ToList();
                    foreach (RptEntry re in entries)
                    {
                        re.PropertyChanged += (resender, ree) =>
                        {
                            if (ree.PropertyName == "GAdays")
                            {
                                if (((RptEntry)resender).GAdays != null)
                                {
                                    if (((RptEntry)resender).GAdays > 308)
                                    {
                                        // Invoke at Send priority runs the dialog on this
                                        // control's dispatcher and blocks whoever raised the
                                        // property change until the dialog closes.
                                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                                        {
                                            frmDialog d = new frmDialog(SyroTec.Common.Functions.GetString("GAWarning"));
                                            d.ShowDialog();

                                        }), System.Windows.Threading.DispatcherPriority.Send, null);
                                    }
                                }
                            }
                        };
                    }
                }
            }
            GAdone = true;
        }

        /// <summary>
        /// Turns a stored GA method into a substring and selects the first combo item that contains
        /// it. "US" becomes "US)", which matches "... (By US)" but not "... (By US [A])"; "US [B]"
        /// becomes "US [B])". A method containing "Modality" searches for the localized resEDD
        /// label. Anything else, such as "LMP", is searched as it stands. If nothing matches, the
        /// selection is left unchanged.
        /// </summary>
        private void SelectComboAssignGA(string GAMethod)
        {
            if (String.IsNullOrEmpty(GAMethod)) { return; }

            string findstr = GAMethod;
            if (GAMethod.Contains("US"))
            {
                findstr = GAMethod + ")";
            }
            else if (GAMethod.Contains("Modality"))
            {
                findstr = Common.Functions.GetString("resEDD");
            }

            string foundGA =  assignGACollection.Find(delegate(string x)  { return x.Contains(findstr); });
            if (!String.IsNullOrEmpty(foundGA)) { comboAssignGA.SelectedItem = foundGA; }
        }

        /// <summary>
        /// While true, comboAssignGA_SelectionChanged returns at once. It is raised around
        /// rebinding so that rebuilding the list is not taken as a user choice.
        /// </summary>
        bool skipGASelectionChanges = false;
        /// <summary>
        /// Rebuilds the combo items in a fixed order: empty, then modality EDD, then US GA for each
        /// fetus, then LMP, then ETD. An item is added only when its value text is non-empty. It
        /// then rebinds the combo and restores a selection, and it always refreshes or resets the
        /// assigned-EDD text or index.
        /// </summary>
        private void setupComboAssignGA(int plurality, string initialGA = "")
        {
            assignGACollection = new List<string>();
            assignGACollection.Add(string.Empty);
            string GAStr = string.Empty;

            // Modality and US items use the " (By {0})" suffix and the LMP and ETD items use "
            // ({0})". SelectComboAssignGA and setuptxtAssignedEDD find items by these suffix
            // texts.
            string formatStr = " (By {0})";

            if (_srExch.EDDbyModality != null)
            {
                // The item text is the result of OB.CalcEDC for the study date, followed by the
                // localized resEDD label that the lookups later search for.
                GAStr = OB.CalcEDC(_hc.StudyDateTime, _srExch.EDDbyModality);
                assignGACollection.Add(GAStr + String.Format(formatStr, Common.Functions.GetString("resEDD"))); //EDD byEDD
            }

            // Plurality 1 reads the "fetus" group. Plurality 2 reads "fetus a" and "fetus b", and
            // plurality 3 also reads "fetus c". Zero or any larger count adds no US items.
            switch (plurality)
            {
                case 1:
                    GAStr = OB.FindValFromFetus("fetus", "GA BY US", _srExch);
                    if (!String.IsNullOrEmpty(GAStr))
                    {
                        assignGACollection.Add(GAStr + String.Format(formatStr, "US")); // GA by US
                    }
                    break;

                case 2:
                case 3:
                    GAStr = OB.FindValFromFetus("fetus a", "GA BY US", _srExch);
                    if (!String.IsNullOrEmpty(GAStr))
                    {
                        assignGACollection.Add(GAStr + String.Format(formatStr, "US [A]")); // GA by US (Fetus A)
                    }
                    GAStr = OB.FindValFromFetus("fetus b", "GA BY US", _srExch);
                    if (!String.IsNullOrEmpty(GAStr))
                    {
                        assignGACollection.Add(GAStr + String.Format(formatStr, "US [B]")); //GA by US (Fetus B)
                    }
                    if (plurality != 2)
                    {
                        GAStr = OB.FindValFromFetus("fetus c", "GA BY US", _srExch);
                        if (!String.IsNullOrEmpty(GAStr))
                        {
                            assignGACollection.Add(GAStr + String.Format(formatStr, "US [C]")); //GA by US (Fetus C)
                        }
                    }
                    break;
                default:
                    break;
            }

            formatStr = " ({0})";

            string EDDaLMP = "";
            // Starts from OB.CalcLMPCD. When GAbyLMP is set, the ZTable.GA.GetString text of that
            // value takes its place, so GAbyLMP wins over the LMP date.
            EDDaLMP = OB.CalcLMPCD(_hc.StudyDateTime, _srExch.LMP); //EDD by LMP
            if (_srExch.GAbyLMP != null)
            { 
                EDDaLMP = ZTable.GA.GetString(_srExch.GAbyLMP.Value, null); //GA by LMP
            }
            if (!String.IsNullOrEmpty(EDDaLMP))
            {
                assignGACollection.Add(EDDaLMP + String.Format(formatStr, "LMP")); //GA by LMP
            }

            GAStr = OB.CalcLMPCD(_hc.StudyDateTime, _srExch.ETD); //EDD by ETD
            if (!String.IsNullOrEmpty(GAStr))
            {
                String sETD = Common.Functions.GetString("resETD");
                // Unless the ETD type is unknown, the enum's integer value is appended as "
                // Day-N"; for example, a type valued 3 gives a label ending "Day-3".
                if (_srExch.ETDtype != OB.GAMethodStrings.ETDType.unknown)
                {
                    sETD += " Day-" + (int)_srExch.ETDtype;
                }
                assignGACollection.Add(GAStr + String.Format(formatStr, sETD)); //ETD byEDD
            }

            bool InitialGAIsPresent = false;
            // With no stored method the flag is left as the caller set it. OnLoadMeasurementOB has
            // already raised it, and other callers leave it false, so restoring the index below
            // can run the handler.
            if (String.IsNullOrEmpty(_srExch.GAMethod))
            {
                comboAssignGA.ItemsSource = assignGACollection;
            }
            else
            {
                // Suppresses the handler during rebinding. With an initialGA it stays on through
                // the selection below and is cleared at the end; without one it is cleared at
                // once, so the index restore below goes through the handler.
                skipGASelectionChanges = true;
                comboAssignGA.ItemsSource = assignGACollection;
                if (!String.IsNullOrEmpty(initialGA))
                {
                    InitialGAIsPresent = true;
                }
                else
                {
                    skipGASelectionChanges = false;
                }
            }
            SelectComboAssignGA(initialGA);

            // If the rebuilt list kept or found a selection, only the label is refreshed.
            // Otherwise the remembered index is put back, which records the method again when the
            // handler is not suppressed.
            if (comboAssignGA.SelectedItem != null)
            {
                setuptxtAssignedEDD(comboAssignGA.SelectedItem.ToString());
            }
            else
            {
                comboAssignGA.SelectedIndex = selectedIndex;
            }

            if (InitialGAIsPresent) { skipGASelectionChanges = false; }
        }

        /// <summary>
        /// Picks an EDD by keywords in the item text. LMP uses the stored EDDbyLMP, or one computed
        /// from LMP. The resEDD label or "Modality" uses EDDbyModality, and ETD goes through
        /// OB.CalcETD. US items and the empty item match no branch and fall back to AssignedEDD. If
        /// every source is null, the label ends with ": " and nothing after it.
        /// </summary>
        private void setuptxtAssignedEDD(string selectedString)
        {
            string assignedEDDStr = String.Empty;
            string everEDDFormat = Functions.GetDateFormatMask(Settings.settings.DateFormatIndex);
            // LMP is tested first, so an item whose text contains both LMP and another keyword
            // resolves to the LMP date.
            if (selectedString.Contains("LMP"))
            {
                if (_srExch.EDDbyLMP != null)
                {
                    assignedEDDStr = _srExch.EDDbyLMP?.ToString(everEDDFormat);
                }
                else if (_srExch.LMP != null)
                {
                    assignedEDDStr= ZTable.OB.CalEDD(_srExch.LMP)?.ToString(everEDDFormat);
                }
            }
            else if (selectedString.Contains(Common.Functions.GetString("resEDD")) || selectedString.Contains("Modality"))
            {
                assignedEDDStr = _srExch.EDDbyModality?.ToString(everEDDFormat);
            }
            else if (selectedString.Contains("ETD"))
            {
                assignedEDDStr = OB.CalcETD(_srExch.ETD, _srExch.ETDtype)?.ToString(everEDDFormat);
            }

            if (String.IsNullOrEmpty(assignedEDDStr))
            {
                if(_srExch.AssignedEDD!=null)
                    assignedEDDStr = ((DateTime)_srExch.AssignedEDD).ToString(everEDDFormat);
            }

            txtAssignedEDD.Text = Common.Functions.GetString("resAssignEDD") + ": " + assignedEDDStr;
        }

        /// <summary>
        /// ChildLayout1 is the layout that carries the entry fields inputValue and includeToEFW.
        /// inputValue is locked only when editing is off. includeToEFW is hidden only when
        /// enableOBCalculation is explicitly false, and null leaves it visible.
        /// </summary>
        private void xamDataGrid_MS_OB_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            if (_bDisabled && object.Equals(e.FieldLayout.Key, "ChildLayout1"))
            {
                e.FieldLayout.Fields["inputValue"].Settings.AllowEdit = false;
            }

            if (object.Equals(e.FieldLayout.Key, "ChildLayout1"))
            {
                if (_srExch.enableOBCalculation != null)
                {
                    if (_srExch.enableOBCalculation == false)
                    {
                        e.FieldLayout.Fields["includeToEFW"].Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the clicked cell by walking up from the original event source. A click outside any
        /// cell does nothing. Group rows toggle their expansion. On entry rows the value, GA and
        /// percentile cells enter edit mode, and the includeToEFW cell flips its flag and runs the
        /// full GA update.
        /// </summary>
        private void DRP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_bDisabled) { return; }

            DataRecordPresenter drp = sender as DataRecordPresenter;
            DataRecord rec = drp.DataRecord;
            CellValuePresenter cvp = Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(CellValuePresenter), false) as CellValuePresenter;

            if (rec != null && cvp != null)
            {
                // Compares the RecordType enum by its name, so only records of type DataRecord are
                // handled here.
                if(rec.RecordType.ToString() == "DataRecord")
                {
                    if (rec.DataItem is RptGroup)
                    {
                        if (rec.HasChildren)
                        {
                            if (rec.IsExpanded) { rec.IsExpanded = false; }
                            else { rec.IsExpanded = true; }
                        }
                    }
                    else if (rec.DataItem is RptEntry)
                    {
                        m_drp = drp;
                        RptEntry re = (RptEntry)rec.DataItem;
                        if (cvp.Field.Name == "inputValue" || cvp.Field.Name == "GA" || cvp.Field.Name == "percentile")
                        {
                            cvp.StartEditMode();
                        }
                        if (cvp.Field.Name == "includeToEFW")
                        {
                            if (re.includeToEFW)
                            {
                                re.includeToEFW = false;
                            }
                            else
                            {
                                re.includeToEFW = true;
                            }
                            // Toggling the EFW flag does not go through CellUpdated, so the
                            // unsaved flag is cleared here by hand.
                            Settings.settings.bSavedSRI = false;
                            UpdateGANotifyReport(re);                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Commits the edit as soon as a cell value changes, so CellUpdated and the plot listeners
        /// run on each change rather than when the cell loses focus. Any exception from the commit
        /// is discarded.
        /// </summary>
        private void xamDataGrid_MS_OB_CellChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellChangedEventArgs e)
        {
            try
            {
                DataRecord rec = e.Cell.Record;
                if (rec == null || rec.Cells == null) { return; }
                if (rec.RecordType.ToString() == "DataRecord")
                {
                    this.xamDataGrid_MS_OB.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges, rec);
                }
            }
            catch (Exception ) {};
        }
        /// <summary>
        /// Marks the data as changed and then branches on the entry's rptText, ignoring case. An
        /// "EDD BY US" entry refreshes the label, but only if it has a value. A "GA BY US" entry
        /// with GAdays rebuilds the combo so the new US GA shows. Any other entry takes the full GA
        /// path if it is graphable, and otherwise only redraws its own report section.
        /// </summary>
        private void xamDataGrid_MS_OB_CellUpdated(object sender, Infragistics.Windows.DataPresenter.Events.CellUpdatedEventArgs e)
        {
            hasChanged = true;
            Settings.settings.bSavedSRI = false;

            RptEntry re = (RptEntry)(sender as XamDataGrid).ActiveDataItem;
            if (re == null) { return; }
            if (re.rptText.Equals("EDD BY US", StringComparison.CurrentCultureIgnoreCase))
            {
                if (comboAssignGA.SelectedItem != null && !String.IsNullOrEmpty(re.inputValue))
                {
                    setuptxtAssignedEDD(comboAssignGA.SelectedItem.ToString());
                }
                UpdateGANotifyReport(re);
            }
            else if (re.rptText.Equals("GA BY US", StringComparison.CurrentCultureIgnoreCase))
            {
                if (comboAssignGA.SelectedItem != null)
                {
                    if (re.GAdays != null)
                    {
                        setupComboAssignGA(_srExch.plurality, string.Empty);
                    }
                }
                UpdateGANotifyReport(re);
            }
            else
            {
                // Loads the graphable list here as well, because a cell can be edited before the
                // grid has become visible and filled it.
                if (OBGraphEntries == null) { OBGraphEntries = _srExch.getGraphableRptEntryForOB(); }
                if (OBGraphEntries != null && OBGraphEntries.Contains(re))
                {
                    UpdateGANotifyReport(re);
                }
                else
                {
                    NotifyReportChanged(re);
                }
            }
        }

        /// <summary>
        /// Keeps the label or the index current first, then rebuilds the combo items from the
        /// latest values, and finally redraws the report section for the entry. The rebuild comes
        /// after the label refresh, so a changed value appears in the item list even when the label
        /// used the previous selection.
        /// </summary>
        private void UpdateGANotifyReport(RptEntry re)
        {
            if (comboAssignGA.SelectedItem == null)
            {
                comboAssignGA.SelectedIndex = selectedIndex;
            }
            else
            {
                setuptxtAssignedEDD(comboAssignGA.SelectedItem.ToString());
            }

            setupComboAssignGA(_srExch.plurality);
            NotifyReportChanged(re);
        }

        /// <summary>
        /// Runs only for real user choices, because both a null selection and the suppression flag
        /// return early. It saves the index, records the method through OB.SetGaMethod, redraws the
        /// charts if graphing applies and the preview is on, recalculates BSA and refreshes the
        /// label. In flat mode it also redraws the flat report section.
        /// </summary>
        private void comboAssignGA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboAssignGA.SelectedItem == null || this.skipGASelectionChanges) { return; }

            selectedIndex = comboAssignGA.SelectedIndex;
            string selectedText = comboAssignGA.SelectedItem.ToString();
            OB.SetGaMethod(selectedText, _srExch);

            // Charts apply when enableOBGraph is true, or when cached chart images exist and IsOBX
            // is true.
            if ( (_srExch.enableOBGraph != null && (_srExch.enableOBGraph.HasValue && _srExch.enableOBGraph.Value)) || (_srExch.chartImgTags != null && _srExch.chartImgTags.Count > 0 && _srExch.IsOBX()))
            {
                if(srimain != null && srimain.isPreviewOn)
                {
                    using (new SyroTec.WaitCursor())
                    {
                        srimain.BuildOBImages();
                        this.UpdateAllGAPlots();
                    }
                }                         
                
            }
            

            _srExch.BSA = _srExch.BSA;    //Recalculate BSA since we have new Method of GA calculation - e.g. LMP, ETD, EDD, etc
            setuptxtAssignedEDD(selectedText);

            if (_srExch.SPSettings.obFlatMode)
            {
                // If no flat-report section exists, FirstOrDefault yields null, and
                // NotifyReportChanged then redraws the macrosomia section.
                Report rptOBFlatReport = preview.rptsecLookup.Keys.FirstOrDefault(k => k.secType == RptSection.SectType.OBFlatReport);
                NotifyReportChanged(rptOBFlatReport);
            }
        }

        /// <summary>
        /// Redraws each chart in the order BPD, AC, FL, HC, HC/AC, EFW. Every call sends the whole
        /// image list to the preview again, so this makes six preview updates.
        /// </summary>
        public void UpdateAllGAPlots()
        {
            UpdateGAPlots(SRIOBDraw.BPD);
            UpdateGAPlots(SRIOBDraw.AC);
            UpdateGAPlots(SRIOBDraw.FL);
            UpdateGAPlots(SRIOBDraw.HC);
            UpdateGAPlots(SRIOBDraw.HCAC);
            UpdateGAPlots(SRIOBDraw.EFW);
        }

        /// <summary>
        /// Does nothing without a preview or outside fetal mode. A null argument redraws the
        /// OBMacrosomiaRpt section if one exists; any other argument redraws that item's own
        /// section.
        /// </summary>
        private void NotifyReportChanged(RptBase re)
        {
            if (preview == null || !_srExch.IsOBFetalMode()) { return; }

            if (re != null)
            {
                preview.updateSection(re);
            }
            else
            {
                RptSection rpts = _srExch.rptSections.FirstOrDefault(s => s.secType == RptSection.SectType.OBMacrosomiaRpt);
                if (rpts != null)
                {
                    preview.updateSection(rpts.report);
                }
            }
        }

        /// <summary>
        /// Returns early when there is no preview or when graphing is explicitly false; a null
        /// setting counts as enabled. It removes the old image for the plot, copies the grid values
        /// into an OB object and draws the chart. It then adds the resulting files to imagesFiles
        /// and pushes the full list to the preview.
        /// </summary>
        private void UpdateGAPlots(String sPlotToUpdate)
        {
            if (preview == null ||
                (_srExch.enableOBGraph != null && _srExch.enableOBGraph.HasValue && _srExch.enableOBGraph.Value == false))
            {
                return;
            }

            InitialPlots(sPlotToUpdate);

            BindingList<RptGroup> collections = xamDataGrid_MS_OB.DataSource as BindingList<RptGroup>;
            ZTable.OB ob = getOBfromSrExchangeGroup(collections);

            // The base file name joins INIPath, "GA_1_", the study UID and ".jpg"; a UID of 1.2.3
            // gives GA_1_1.2.3.jpg. DeleteGAPlots finds these files by the same prefix.
            String sMyFile = SyroTec.Settings.settings.INIPath + "GA_1_" + _hc.UID + ".jpg";
            // The returned files may extend the base name. Only files that exist on disk are added
            // to the list.
            List<string> modFiles = SRIOBDraw.PlotValueVsGA(_srExch.plurality, ob, SRIOB.priorOBExam, sMyFile, sPlotToUpdate);
            if (modFiles != null && modFiles.Count() > 0)
            {
                foreach (string modFile in modFiles)
                {
                    if (File.Exists(modFile))
                    {
                        SRIimage ii = new SRIimage();
                        ii.path = modFile;
                        ii.label = "";
                        ii.type = "OB";
                        // The label and type come from the file's ending. A file with any other
                        // ending keeps an empty label and its default OBtype.
                        if (modFile.EndsWith("BPD.jpg")) { ii.label = "BPD vs GA"; ii.OBtype = SRIOBDraw.BPD; }
                        else if (modFile.EndsWith("FL.jpg")) { ii.label = "FL vs GA"; ii.OBtype = SRIOBDraw.FL; }
                        else if (modFile.EndsWith("HC.jpg")) { ii.label = "HC vs GA"; ii.OBtype = SRIOBDraw.HC; }
                        else if (modFile.EndsWith("AC.jpg")) { ii.label = "AC vs GA"; ii.OBtype = SRIOBDraw.AC; }
                        imagesFiles.Add(ii);
                        // An empty OBImageInclude selects every image; otherwise an image is
                        // selected when the include string contains its type key.
                        ii.selected = String.IsNullOrEmpty(_srExch.OBImageInclude) || _srExch.OBImageInclude.Contains(ii.OBtype);
                    }
                }
            }

            if (sPlotToUpdate.Equals(SRIOBDraw.HCAC))
            {
                sMyFile = SyroTec.Settings.settings.INIPath + "GA_3_" + _hc.UID + ".jpg";
                SRIOBDraw.PlotHCACRatio(_srExch.plurality, ob, SRIOB.priorOBExam, sMyFile);
                if (File.Exists(sMyFile))
                {
                    SRIimage ii = new SRIimage();
                    ii.path = sMyFile;
                    ii.label = "";
                    ii.type = "OB";
                    ii.OBtype = SRIOBDraw.HCAC;
                    // sortIndex records the list size before the insert. The ratio image is then
                    // placed first in the list given to the preview.
                    ii.sortIndex = imagesFiles.Count();
                    imagesFiles.Insert(0, ii);
                    ii.selected = String.IsNullOrEmpty(_srExch.OBImageInclude) || _srExch.OBImageInclude.Contains(ii.OBtype);
                }
            }

            if (sPlotToUpdate.Equals(SRIOBDraw.EFW))
            {
                sMyFile = SyroTec.Settings.settings.INIPath + "GA_2_" + _hc.UID + ".jpg";
                SRIOBDraw.PlotEFW(_srExch, ob, SRIOB.priorOBExam, sMyFile);
                if (File.Exists(sMyFile))
                {
                    SRIimage ii = new SRIimage();
                    ii.path = sMyFile;
                    ii.label = "";
                    ii.type = "OB";
                    ii.OBtype = SRIOBDraw.EFW;
                    ii.sortIndex = imagesFiles.Count();
                    // Like the ratio chart, the EFW chart goes to the front. If both are drawn,
                    // the one drawn last ends up first.
                    imagesFiles.Insert(0, ii);
                    ii.selected = String.IsNullOrEmpty(_srExch.OBImageInclude) || _srExch.OBImageInclude.Contains(ii.OBtype);
                }
            }


            preview.AddStudyDiagnosticJPG(imagesFiles, "OB", true, false);            
        }

        /// <summary>
        /// Removes the first imagesFiles entry whose upper-cased path contains the plot's marker
        /// before a redraw, so UpdateGAPlots leaves no duplicate behind. FL, BPD and EFW (GA_2)
        /// also delete the file. HC and AC also drop the GA_3 ratio image and delete its file,
        /// because that chart uses both values.
        /// </summary>
        private void InitialPlots(String sPlotToUpdate)
        {
            if (sPlotToUpdate.Equals(SRIOBDraw.FL))
            {
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("_FL")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("_FL")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                    frmReadingPanel.SafeFileDelete(imgToDelete.path);
                }
            }
            else if (sPlotToUpdate.Equals(SRIOBDraw.HC))
            {
                // The dot limits the match to a name ending in _HC right before the extension, so,
                // for example, a path containing "_HCAC" does not match.
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("_HC.")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("_HC.")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                }
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("GA_3")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("GA_3")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                    frmReadingPanel.SafeFileDelete(imgToDelete.path);
                }
            }
            else if (sPlotToUpdate.Equals(SRIOBDraw.AC))
            {
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("_AC.")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("_AC.")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                }
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("GA_3")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("GA_3")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                    frmReadingPanel.SafeFileDelete(imgToDelete.path);
                }
            }
            else if (sPlotToUpdate.Equals(SRIOBDraw.EFW))
            {
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("GA_2")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("GA_2")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                    frmReadingPanel.SafeFileDelete(imgToDelete.path);
                }
            }
            else if (sPlotToUpdate.Equals(SRIOBDraw.BPD))
            {
                if (imagesFiles.Any(imk => imk.path.ToUpper().Contains("_BPD")))
                {
                    SRIimage imgToDelete = imagesFiles.Where(imk => imk.path.ToUpper().Contains("_BPD")).First<SRIimage>();
                    imagesFiles.Remove(imgToDelete);
                    frmReadingPanel.SafeFileDelete(imgToDelete.path);
                }
            }
        }

        /// <summary>
        /// Deletes every jpg under INIPath that matches "GA_?_" + UID. The single ? covers GA_1_,
        /// GA_2_ and GA_3_, and the trailing * covers names that extend the base before .jpg. After
        /// a failed delete it forces a garbage collection and tries once more; a second failure is
        /// ignored. The dialog appears only when ignoreErrors is false and the exception text
        /// mentions another process.
        /// </summary>
        public static void DeleteGAPlots(string UID, bool ignoreErrors = true)
        {
            var remoteFiles = Directory.EnumerateFiles(SyroTec.Settings.settings.INIPath, "GA_?_" + UID + "*.jpg");
            foreach (var file in remoteFiles)
            {
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        GC.Collect();
                        if (!ignoreErrors && ex.Message.ToLower().Contains("used by another process"))
                        {
                            frmDialog diag = new frmDialog("Unable to Refresh GA Plots while plots are being displayed");
                            diag.ShowDialog();
                        }

                        try { File.Delete(file); }          /* Try to delete again */
                        catch (Exception ) {}
                    }
                }
            }
        }

        /// <summary>
        /// Builds the object the plots use from exchange and study values. CD comes from ETD when
        /// ETD is set, and from CD otherwise. Sex is 1 for "F" and 0 for anything else. With
        /// plurality 0 the object's plurality is raised to 1, but the checks below still read
        /// _srExch.plurality, so no fetus values are copied.
        /// </summary>
        private OB getOBfromSrExchangeGroup(BindingList<RptGroup> collections)
        {
            OB ob = new OB();

            ob.LMP = _srExch.LMP;
            if (_srExch.ETD != null)
            {
                ob.CD = _srExch.ETD;
            }
            else
            {
                ob.CD = _srExch.CD;
            }
            ob.AssignedEDD = _srExch.AssignedEDD;
            ob.AssignedMethod = _srExch.GAMethod;
            ob.AssignedGA = _srExch.assignedGA;
            ob.Plurality = _srExch.plurality;
            if (ob.Plurality == 0) { ob.Plurality = 1; }
            ob.StudyInstanceUID = _hc.UID;
            ob.Owner = _hc.Owner;
            ob.ProcedureDesc = _hc.DESC;
            ob.ReadingPhys = _hc.ReadingMD;
            ob.Sex = (_hc.Sex.Equals("F") == true) ? 1 : 0;

            if (collections != null)
            {
                if (_srExch.plurality >= 1)
                {
                    setGroupFieldValue(collections, ob, "A");
                }
                if (_srExch.plurality >= 2)
                {
                    setGroupFieldValue(collections, ob, "B");
                }
                if (_srExch.plurality >= 3)
                {
                    setGroupFieldValue(collections, ob, "C");
                }
            }
            return ob;
        }
        /// <summary>
        /// A single pregnancy looks for a group named "Fetus", and multiples look for "Fetus A",
        /// "Fetus B" or "Fetus C", ignoring case. SingleOrDefault throws if two groups share the
        /// name and gives null if none matches. A missing group or a group with null entries copies
        /// nothing.
        /// </summary>
        private void setGroupFieldValue(BindingList<RptGroup> collections, OB ob, String fetus)
        {
            RptGroup rGroup = null;
            string fetusSrch = "Fetus";

            if (_srExch.plurality > 1)
            {
                fetusSrch += " " + fetus;
            }

            rGroup = collections.SingleOrDefault(x => x.menuString.Equals(fetusSrch, StringComparison.CurrentCultureIgnoreCase));

            if (rGroup != null)
            {                
                if (rGroup.rptEntries != null)
                {
                    setFieldValue(rGroup.GetMyRptEntries(), ob, fetus);
                }
            }
        }

        /// <summary>
        /// Copies each entry into the OB fields for the given fetus, keyed by menuString. Value, GA
        /// and percentile are handled in turn. A continue in the value stage also skips that
        /// entry's GA and percentile. So do an empty inputValue and any ratio, HR, EDD or EFW
        /// entry.
        /// </summary>
        private void setFieldValue(IEnumerable<RptEntry> entries, OB ob, String fetus)
        {                        
            foreach (RptEntry e in entries)
            {
                String sriFieldName = e.menuString;
                ZTable.OBColumnValue ts = null;

                // For fetus A, an entry that the obd table recognizes has its parsed value written
                // there, and all other handling is skipped. An unparsable value skips the entry
                // completely.
                if ((ob.obd != null) && (fetus == "A"))
                {
                    ts = ob.obd.FetchByDescription(sriFieldName);            //This only does Fetus[0]
                    if (ts != null)
                    {
                        double dval = 0; if (!Double.TryParse(e.inputValue, out dval)) { continue; }
                        ts.SetValue((float)dval);
                        continue;
                    }
                }

                // "GA by US" copies GAdays only, even when it is null. Its name matches no case in
                // the GA and percentile switches below, so nothing more happens to it.
                if (sriFieldName.Equals("GA by US"))
                {
                    switch (fetus)
                    {
                        case "A": ob.GAbyUS_A = e.GAdays; break;
                        case "B": ob.GAbyUS_B = e.GAdays; break;
                        case "C": ob.GAbyUS_C = e.GAdays; break;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(e.inputValue)) { continue; }

                    double dvalue = 0d;

                    //Add FetalHR
                    if (sriFieldName.Equals( "Fetal HR"))
                    {
                        if (!Double.TryParse(e.inputValue, out dvalue)) { continue; }
                        switch (fetus)
                        {
                            case "A": ob.HR_A = (float)dvalue; break;
                            case "B": ob.HR_B = (float)dvalue; break;
                            case "C": ob.HR_C = (float)dvalue; break;
                        }
                        continue;
                    }

                    if (sriFieldName.Equals("FL/BPD"))
                    {
                        if (!Double.TryParse(e.inputValue, out dvalue)) { continue; }
                        switch (fetus)
                        {
                            case "A": ob.FL_BPD_Ratio_A = (float)dvalue; break;
                            case "B": ob.FL_BPD_Ratio_B = (float)dvalue; break;
                            case "C": ob.FL_BPD_Ratio_C = (float)dvalue; break;
                        }
                        continue;
                    }
                    if (sriFieldName.Equals("FL/AC"))
                    {
                        if (!Double.TryParse(e.inputValue, out dvalue)) { continue; }

                        switch (fetus)
                        {
                            case "A": ob.FL_AC_Ratio_A = (float)dvalue; break;
                            case "B": ob.FL_AC_Ratio_B = (float)dvalue; break;
                            case "C": ob.FL_AC_Ratio_C = (float)dvalue; break;
                        }
                        continue;
                    }
                    if (sriFieldName.Equals("HC/AC"))
                    {
                        if (!Double.TryParse(e.inputValue, out dvalue)) { continue; }
                        switch (fetus)
                        {
                            case "A": ob.HC_AC_Ratio_A = (float)dvalue; break;
                            case "B": ob.HC_AC_Ratio_B = (float)dvalue; break;
                            case "C": ob.HC_AC_Ratio_C = (float)dvalue; break;
                        }
                        continue;
                    }

                    if (sriFieldName.Equals("Ceph Index"))
                    {
                        if (!Double.TryParse(e.inputValue, out dvalue)) { continue; }
                        switch (fetus)
                        {
                            case "A": ob.Cephalic_Index_A = (float)dvalue; break;
                            case "B": ob.Cephalic_Index_B = (float)dvalue; break;
                            case "C": ob.Cephalic_Index_C = (float)dvalue; break;
                        }
                        continue;
                    }

                    if (sriFieldName.Equals("EDD by US"))
                    {
                        DateTime ddVal = DateTime.MinValue;
                        // The date is parsed with the current culture, and text that does not
                        // parse skips the entry.
                        if (!DateTime.TryParse(e.inputValue, out ddVal)) { continue; }
                        switch (fetus)
                        {
                            case "A": ob.EDDbyUS_A = ddVal; break;
                            case "B": ob.EDDbyUS_B = ddVal; break;
                            case "C": ob.EDDbyUS_C = ddVal; break;
                        }
                        continue;
                    }
                    // EFW takes its percentile here because the continue below skips the shared
                    // percentile stage, which has no EFW case anyway.
                    if (sriFieldName.Equals("EFW"))
                    {
                        if (Double.TryParse(e.inputValue, out dvalue))
                        {
                            switch (fetus)
                            {
                                case "A": ob.EFW_A = (float)dvalue; break;
                                case "B": ob.EFW_B = (float)dvalue; break;
                                case "C": ob.EFW_C = (float)dvalue; break;
                            }
                        }
                        if (e.percentile != null)
                        {
                            float val = (float)e.percentile;
                            switch (fetus)
                            {
                                case "A": ob.EFW_Percent_A = val; break;
                                case "B": ob.EFW_Percent_B = val; break;
                                case "C": ob.EFW_Percent_C = val; break;
                            }
                        }
                        continue;
                    }
                    // If the value fails to parse, these biometry fields still fall through to the
                    // GA and percentile stages, so a GA can be set without a value.
                    if (sriFieldName.Equals("CRL") || sriFieldName.Equals("BPD") || sriFieldName.Equals("HC") || sriFieldName.Equals("AC") || sriFieldName.Equals("FL") || sriFieldName.Equals("HL") || sriFieldName.Equals("TL") || sriFieldName.Equals("OFD"))
                    {
                        if (Double.TryParse(e.inputValue, out dvalue))
                        {
                            switch (sriFieldName)
                            {
                                case "CRL":
                                    switch (fetus)
                                    {
                                        case "A": ob.CRL_A = (float)dvalue; break;
                                        case "B": ob.CRL_B = (float)dvalue; break;
                                        case "C": ob.CRL_C = (float)dvalue; break;
                                    }
                                    break;
                                case "BPD":
                                    switch (fetus)
                                    {
                                        case "A": ob.BPD_A = (float)dvalue; break;
                                        case "B": ob.BPD_B = (float)dvalue; break;
                                        case "C": ob.BPD_C = (float)dvalue; break;
                                    }
                                    break;
                                case "HC":
                                    switch (fetus)
                                    {
                                        case "A": ob.HC_A = (float)dvalue; break;
                                        case "B": ob.HC_B = (float)dvalue; break;
                                        case "C": ob.HC_C = (float)dvalue; break;
                                    }
                                    break;
                                case "AC":
                                    switch (fetus)
                                    {
                                        case "A": ob.AC_A = (float)dvalue; break;
                                        case "B": ob.AC_B = (float)dvalue; break;
                                        case "C": ob.AC_C = (float)dvalue; break;
                                    }
                                    break;
                                case "FL":
                                    switch (fetus)
                                    {
                                        case "A": ob.FL_A = (float)dvalue; break;
                                        case "B": ob.FL_B = (float)dvalue; break;
                                        case "C": ob.FL_C = (float)dvalue; break;
                                    }
                                    break;
                                case "HL":
                                    switch (fetus)
                                    {
                                        case "A": ob.HL_A = (float)dvalue; break;
                                        case "B": ob.HL_B = (float)dvalue; break;
                                        case "C": ob.HL_C = (float)dvalue; break;
                                    }
                                    break;
                                case "TL":
                                    switch (fetus)
                                    {
                                        case "A": ob.TL_A = (float)dvalue; break;
                                        case "B": ob.TL_B = (float)dvalue; break;
                                        case "C": ob.TL_C = (float)dvalue; break;
                                    }
                                    break;
                                case "OFD":
                                    switch (fetus)
                                    {
                                        case "A": ob.OFD_A = (float)dvalue; break;
                                        case "B": ob.OFD_B = (float)dvalue; break;
                                        case "C": ob.OFD_C = (float)dvalue; break;
                                    }
                                    break;
                            }
                        }
                    }
                    // These names go through AssignOB2 in upper case, for example "Cere" to "CERE"
                    // and "Ul" to "UL". Flags false and false mark a plain value.
                    if (sriFieldName.Equals("GS") || sriFieldName.Equals("NT") || sriFieldName.Equals("LV") || sriFieldName.Equals("CM") || sriFieldName.Equals("NF") || sriFieldName.Equals("Ul") || sriFieldName.Equals("NB")
                        || sriFieldName.Equals("APD") || sriFieldName.Equals("TAD") || sriFieldName.Equals("Tib") || sriFieldName.Equals("Rad") || sriFieldName.Equals("Fib") || sriFieldName.Equals("Cere"))
                    {
                        if (Double.TryParse(e.inputValue, out dvalue))
                        {
                            this.AssignOB2(ob, sriFieldName.ToUpper(), fetus, (float)dvalue, false, false);
                        }
                    }
                }

                // Only the seven biometry names are matched here; CRL takes its GA, but EFW and
                // the ratio entries do not reach this point.
                if (e.GAdays != null)
                {
                    float val = (float)e.GAdays;
                    switch (sriFieldName)
                    {
                        case "CRL":
                            switch (fetus)
                            {
                                case "A": ob.CRL_GA_A = val; break;
                                case "B": ob.CRL_GA_B = val; break;
                                case "C": ob.CRL_GA_C = val; break;
                            }
                            break;
                        case "BPD":
                            switch (fetus)
                            {
                                case "A": ob.BPD_GA_A = val; break;
                                case "B": ob.BPD_GA_B = val; break;
                                case "C": ob.BPD_GA_C = val; break;
                            }
                            break;
                        case "HC":
                            switch (fetus)
                            {
                                case "A": ob.HC_GA_A = val; break;
                                case "B": ob.HC_GA_B = val; break;
                                case "C": ob.HC_GA_C = val; break;
                            }
                            break;
                        case "AC":
                            switch (fetus)
                            {
                                case "A": ob.AC_GA_A = val; break;
                                case "B": ob.AC_GA_B = val; break;
                                case "C": ob.AC_GA_C = val; break;
                            }
                            break;
                        case "FL":
                            switch (fetus)
                            {
                                case "A": ob.FL_GA_A = val; break;
                                case "B": ob.FL_GA_B = val; break;
                                case "C": ob.FL_GA_C = val; break;
                            }
                            break;
                        case "HL":
                            switch (fetus)
                            {
                                case "A": ob.HL_GA_A = val; break;
                                case "B": ob.HL_GA_B = val; break;
                                case "C": ob.HL_GA_C = val; break;
                            }
                            break;
                        case "TL":
                            switch (fetus)
                            {
                                case "A": ob.TL_GA_A = val; break;
                                case "B": ob.TL_GA_B = val; break;
                                case "C": ob.TL_GA_C = val; break;
                            }
                            break;
                    }

                    //Apply new GA and Percentile
                    if (sriFieldName.Equals("GS") || sriFieldName.Equals("NT") || sriFieldName.Equals("LV") || sriFieldName.Equals("CM") || sriFieldName.Equals("NF") || sriFieldName.Equals("Ul") || sriFieldName.Equals("NB")
                        || sriFieldName.Equals("APD") || sriFieldName.Equals("TAD") || sriFieldName.Equals("Tib") || sriFieldName.Equals("Rad") || sriFieldName.Equals("Fib") || sriFieldName.Equals("Cere"))
                    {
                        // Flags false and true mark a GA value for AssignOB2.
                        this.AssignOB2(ob, sriFieldName.ToUpper(), fetus, val, false, true);
                    }
                }

                if (e.percentile != null)
                {
                    float val = (float)e.percentile;
                    switch (sriFieldName)
                    {
                        case "CRL":
                            switch (fetus)
                            {
                                case "A": ob.CRL_Percent_A = val; break;
                                case "B": ob.CRL_Percent_B = val; break;
                                case "C": ob.CRL_Percent_C = val; break;
                            }
                            break;
                        case "BPD":
                            switch (fetus)
                            {
                                case "A": ob.BPD_Percent_A = val; break;
                                case "B": ob.BPD_Percent_B = val; break;
                                case "C": ob.BPD_Percent_C = val; break;
                            }
                            break;
                        case "HC":
                            switch (fetus)
                            {
                                case "A": ob.HC_Percent_A = val; break;
                                case "B": ob.HC_Percent_B = val; break;
                                case "C": ob.HC_Percent_C = val; break;
                            }
                            break;
                        case "AC":
                            switch (fetus)
                            {
                                case "A": ob.AC_Percent_A = val; break;
                                case "B": ob.AC_Percent_B = val; break;
                                case "C": ob.AC_Percent_C = val; break;
                            }
                            break;
                        case "FL":
                            switch (fetus)
                            {
                                case "A": ob.FL_Percent_A = val; break;
                                case "B": ob.FL_Percent_B = val; break;
                                case "C": ob.FL_Percent_C = val; break;
                            }
                            break;
                        case "HL":
                            switch (fetus)
                            {
                                case "A": ob.HL_Percent_A = val; break;
                                case "B": ob.HL_Percent_B = val; break;
                                case "C": ob.HL_Percent_C = val; break;
                            }
                            break;
                        case "TL":
                            switch (fetus)
                            {
                                case "A": ob.TL_Percent_A = val; break;
                                case "B": ob.TL_Percent_B = val; break;
                                case "C": ob.TL_Percent_C = val; break;
                            }
                            break;
                    }

                    //Apply new GA and Percentile
                    if (sriFieldName.Equals("GS") || sriFieldName.Equals("NT") || sriFieldName.Equals("LV") || sriFieldName.Equals("CM") || sriFieldName.Equals("NF") || sriFieldName.Equals("Ul") || sriFieldName.Equals("NB")
                        || sriFieldName.Equals("APD") || sriFieldName.Equals("TAD") || sriFieldName.Equals("Tib") || sriFieldName.Equals("Rad") || sriFieldName.Equals("Fib") || sriFieldName.Equals("Cere"))
                    {
                        // Flags true and false mark a percentile for AssignOB2.
                        this.AssignOB2(ob, sriFieldName.ToUpper(), fetus, val, true, false);
                    }
                }
            }
        }        
        /// <summary>
        /// Creates ob2 the first time it is needed, then writes the float through the FieldInfo
        /// that GetOB2Field returns for the name, fetus and kind. Finding no field throws for every
        /// name except "NB", which is then silently skipped.
        /// </summary>
        private void AssignOB2(OB ob, string sriFieldName, string fetus, float dval, bool isPercent, bool isGA)
        {
            if (ob.ob2 == null) { ob.ob2 = new OB2(); }

            System.Reflection.FieldInfo fi = _srExch.GetOB2Field(sriFieldName, isGA, fetus, isPercent);
            if (fi != null) { fi.SetValue(ob.ob2, dval); }
            else if (sriFieldName != "NB") { throw new Exception("field AssignOB2 coding error"); }
        }
        /// <summary>
        /// Does a linear, case-sensitive search for an exact key match on menuString in
        /// chartImgTags.
        /// </summary>
        private bool isImageInCache(string menuString)
        {
            foreach (KeyValuePair<string, string> k in _srExch.chartImgTags)
            {
                if (k.Key.Equals(menuString))
                {
                    return true; //bFound=true
                }
            }

            return false; //No Image in Cache
        }
        /// <summary>
        /// Counts whole weeks from LMP to the study date and adds one. A study 15 days after LMP
        /// gives 15/7 = 2.14, which truncates to 2, so the result is 3. A study date on or before
        /// LMP gives 0. The cast of LMP sits outside the try, so a null LMP throws;
        /// GraphCommand_CanExecute refuses the command in that case.
        /// </summary>
        public int GetStudyFetalWeeks()
        {
            DateTime dt1 = (DateTime)_srExch.LMP;
            DateTime dt2 = _srExch.studyDate;
            int ret = 0;

            try
            {
                if (dt2 > dt1) { ret = (int)((dt2 - dt1).TotalDays / 7) + 1; }
            }
            catch (Exception) { ret = 1; }

            return ret;
        }
        private void GraphCommand_Update(RptEntry re, bool inBackground)
        {
	        DateTime myStudyDate = _srExch.studyDate;
	        int StudyFetalWeeks = this.GetStudyFetalWeeks();
	        char lastFetus = re.groupName.Last();
            // The chart window is created through the factory for every call, before RegressionID
            // is checked.
            SRIOBXChart f = ReadingPanelView.SRI.OBXChartFactory._Instance.Create(re.RegressionID, re, StudyFetalWeeks, false);
            bool bInCache = false;

	        if (re.RegressionID > 0) {

                // A background update applies only to charts that already have a cached image;
                // others return without showing a window.
                bInCache = isImageInCache(re.menuString);
                if (inBackground && !bInCache) { return; }

                if (re != null)
                {
                    if (inBackground) { f.Show(); }
                    else { f.ShowDialog(); }

                    // When a chart is saved and meant for the report, or when running in the
                    // background, any pair already stored under this menuString is replaced, which
                    // keeps one pair per key. The preview is then refreshed with the saved name
                    // plus ".jpg".
                    if ((f.bSaved && f.bShowInReport) || inBackground)
                    {
                        string myStr = f.savedFileName + ".jpg";
                        bool bFound = false;
                        KeyValuePair<string, string> k = new KeyValuePair<string, string>(re.menuString, f.savedFileName);

                        foreach (var item in _srExch.chartImgTags) {
                            if (item.Key.Equals(re.menuString)) {
                                bFound = true;
                                k = item;
                                break; //Exit the loop
                            }
                        }

                        if (bFound) {
                            _srExch.chartImgTags.Remove(k);
                            k = new KeyValuePair<string, string>(re.menuString, f.savedFileName);
                        }
                        _srExch.chartImgTags.Add(k);

                        if (srimain != null) { srimain.MediatePreviewRefresh(re.menuString, myStr); }
                    }
                    else if (f.bSaved && !f.bShowInReport && bInCache)
                    {
                        bool blFound = false;
                        string myStr = re.menuString.Replace(" ", "_") + ".jpg";
                        KeyValuePair<string, string> kk = new KeyValuePair<string, string>(myStr, "foobar");

                        foreach (var item in _srExch.chartImgTags) {
                            if (item.Key.Equals(re.menuString)) {
                                blFound = true;
                                kk = item;
                                break; //Exit the loop
                            }
                        }

                        if (blFound) { _srExch.chartImgTags.Remove(kk); }
                        if (srimain != null) { srimain.RemoveImagePreview(myStr); }
                    }
                }
	        }
	        else {
                frmDialog d = new frmDialog("Rpt Entry Not Found");
		        d.ShowDialog();
	        }

        }
        /// <summary>
        /// Allows the chart command only when LMP exists, because GetStudyFetalWeeks needs it, and
        /// the active row is a selected, enabled entry with a value. Handled stops the query from
        /// going on to parent elements.
        /// </summary>
        private void GraphCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_srExch == null || _srExch.LMP == null) { e.CanExecute = false; }
            else
            {
                RptEntry re = (sender as XamDataGrid).ActiveDataItem as RptEntry;
                if (re != null)
                {
                    e.CanExecute = re.selected && re.rptEnabled && !string.IsNullOrEmpty(re.inputValue);
                }
                else {  e.CanExecute = false; }
            }
            e.Handled = true;
        }
        private void SRIMeasurementOB_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveGraphUpdateListeners();
        }

        /// <summary>
        /// Listeners follow the grid's visibility. Hiding it detaches them, and showing it again
        /// reloads the list if needed and reattaches them.
        /// </summary>
        private void xamDataGrid_MS_OB_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                RemoveGraphUpdateListeners();
            }
            else if ((bool)e.NewValue == true)
            {
                AddGraphUpdateListeners();
            }
        }

        /// <summary>
        /// Runs the chart for the active entry as a modal dialog rather than a background update.
        /// </summary>
        private void GraphCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
	        RptEntry re=(sender as XamDataGrid).ActiveDataItem as RptEntry;
            GraphCommand_Update(re,false);
        }
    }
}
