/*
 * A window that lists prior reports and works in one of two modes, chosen from
 * curSrExch.requestedCopyPrior. In copy mode it builds a checklist of section types, loads and
 * previews a prior's report when its row becomes active, and on Copy merges that prior's
 * selections into the current SrExchange before calling ApplyCopy. In selection mode the checklist
 * and preview are hidden, and Copy only records the clicked row in selectedPrior and closes.
 * srExchPrior carries state between the handlers: the activation handler sets it, and
 * btnCopy_Click reads it and then disposes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using MelbeMex.AppClass;
using MelbeMex.PatientStudyCentric.ReadingPanelView.SRI;
using SyroTec.Common;
using SyroTec.ReportViewer;
using SRExchange;
using SyroTec;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for SRIpriors.xaml
    /// </summary>

    public partial class SRIpriors : Window
    {
        /// <summary>
        /// The study whose priors are listed; it is handed to PriorsUtilities and supplies the
        /// owner and UID for the RTF viewer.
        /// </summary>
        StudyClass hc;
        /// <summary>
        /// Checklist of section types to copy, bound to xamDataGrid_select; it stays null in
        /// selection mode.
        /// </summary>
        ObservableCollection<SRIpriorSection> SRIslist;
        /// <summary>
        /// srExchPrior holds the report of the last activated prior, or null if none loaded or the
        /// last load failed. curSrExch is the report being edited, which receives the copied
        /// content.
        /// </summary>
        SrExchange srExchPrior, curSrExch;

        /// <summary>
        /// Called after a successful merge with the section checklist, so the caller can see which
        /// section types were chosen.
        /// </summary>
        public Action<ObservableCollection<SRIpriorSection>> ApplyCopy;

        private string _CurrentStudy_CachePath = "";

        previewpage preview = null;
        private bool SelectionOnlyMode;
        /// <summary>
        /// Result of selection mode, read by the caller after the window closes; copy mode also
        /// sets it when the prior has a mark image.
        /// </summary>
        public SRIprior selectedPrior;

        public SRIpriors()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();

        }


        public SRIpriors(StudyClass _hc, ObservableCollection<SRIprior> SRIplists, SrExchange _curSrExch, string _CachePath)
            : this()
        {
            hc = _hc;
            curSrExch = _curSrExch;
            // A null or empty requestedCopyPrior means copy mode; any requested entry switches the
            // window to selection-only mode.
            if (curSrExch.requestedCopyPrior == null || curSrExch.requestedCopyPrior.Count == 0)
            {
                SelectionOnlyMode = false;

                SRIslist = new ObservableCollection<SRIpriorSection>();
                // Only sections that support to-do and have one of these six types are offered,
                // and each starts checked, so by default everything offered is copied.
                foreach (var item in curSrExch.rptSections.Where(s => s.SupportsToDo()))
                {
                    if (item.secType == RptSection.SectType.finding || item.secType == RptSection.SectType.conclusion || item.secType == RptSection.SectType.recommendation || item.secType == RptSection.SectType.Reason
                        || item.secType == RptSection.SectType.indication || item.secType == RptSection.SectType.MEDREC)
                    {
                        SRIpriorSection priorSection = new SRIpriorSection();
                        priorSection.secType = item.secType;
                        priorSection.section = item.menuString;
                        priorSection.selected = true;
                        SRIslist.Add(priorSection);
                    }
                }
            }
            else
            {
                SelectionOnlyMode = true;
                SRIslist = null;
                // Selection mode hides the section checklist and the preview frame, collapses the
                // prior column, and shrinks the window to 600x400.
                xamDataGrid_select.Visibility = System.Windows.Visibility.Collapsed;
                Frame1.Visibility = System.Windows.Visibility.Collapsed;

                priorColumn.Width = new GridLength (0);

                SelectionOnlyMode = true;
                this.Height = 400;
                this.Width = 600;
            }


            _CurrentStudy_CachePath = _CachePath;
            xamDataGrid_priors.DataSource = SRIplists;
            xamDataGrid_select.DataSource = SRIslist;


        }


        private void xamDataGrid_priors_Loaded(object sender, RoutedEventArgs e)
        {
            // Making the first row active takes the same path as a user activating it, so in copy
            // mode a prior is loaded and shown without a click.
            xamDataGrid_priors.Records[0].IsActive = true;
            xamDataGrid_priors.Focus();
            return;

        }

        private void xamDataGrid_priors_RecordActived(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // In selection mode no report is loaded or previewed; a row's Copy button alone picks
            // the prior.
            if (SelectionOnlyMode) //means not copy only mode but select one of prior
            {
                return;
            }

            using (new WaitCursor())
            {
                try
                {
                    Infragistics.Windows.DataPresenter.DataRecord rec = ((Infragistics.Windows.DataPresenter.XamDataGrid)sender).ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (rec != null)
                    {
                        // Only plain data records carry an SRIprior, so other record kinds, such
                        // as group-by rows, are ignored.
                        if (rec.RecordType.ToString().Equals("DataRecord") == true)
                        {
                            SRIprior SP = (SRIprior)rec.DataItem;
                            PriorsUtilities x = new PriorsUtilities(hc, SP);
                            // The result replaces srExchPrior. If the load fails it becomes null,
                            // and btnCopy_Click then returns without copying.
                            srExchPrior = x.LoadPriorReport();
                            if (srExchPrior != null)
                            {
                                ShowReport(SP);
                            }
                            else
                            {
                                MessageBox.Show("Error in load prior");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in selecting xamDataGrid_priors :" + ex.Message);
                }

                return;
            }

        }

        private void ShowReport(SRIprior sp)
        {
            if (Frame1 != null)
            {
                // Clearing the frame first drops the previous prior's page before the new viewer
                // is shown.
                Frame1.Navigate(null);
                var op = new Action<string, string, string, string, int>(Common.ConvertAsPDF);
                // The RTF path is the prior's inipath joined with its rtfname; Common.ConvertAsPDF
                // is passed in for the viewer to use.
                var r = new ViewRTF(sp.inipath + "\\" + sp.rtfname, "RTF",
                    hc.Owner,
                    hc.UID, sp.iStudyDate, op);
                Frame1.Navigate(r);
            }
        }

        /// <summary>
        /// Always copies the highlighted and optional flags and the text. The selected flag is
        /// copied only when copySelected is true, so a false argument keeps the destination's own
        /// selection.
        /// </summary>
        public static void CopyRPTEntryRPTText(RptEntry rptSource, RptEntry rptDest, bool copySelected = true)
        {
            if (copySelected)
            {
                rptDest.selected = rptSource.selected;
            }

            rptDest.highlighted = rptSource.highlighted;
            rptDest.optional = rptSource.optional;
            rptDest.rptText = rptSource.rptText;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {

            if (SelectionOnlyMode)
            {
                // The clicked button's DataContext is its grid row, whose DataItem is the chosen
                // prior.
                selectedPrior = ((sender as Button).DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem as SRIprior;
                Close();
                if (srExchPrior != null)
                    srExchPrior.Dispose();
                srExchPrior = null;
                return;
            }

            if (srExchPrior == null)
                return;

            // Coronary tree pre and post sections are copied only when both reports have a core
            // tree image, and the tree is then rebuilt.
            if (curSrExch.CopyPriors.HasCoreTreeImage() && srExchPrior.CopyPriors.HasCoreTreeImage())
            {
                curSrExch.CopyPriors.AddSection("Coronary_Tree_Pre", srExchPrior);
                curSrExch.CopyPriors.AddSection("Coronary_Tree_Post", srExchPrior);
                curSrExch.CopyPriors.InitCorTree(null);
            }

            // When the prior has a mark image, its description is copied and the setting is
            // pointed at the image under the clicked prior's inipath; the image is then
            // downloaded.
            if (string.IsNullOrEmpty(srExchPrior.MarkImage) == false)
            {
                curSrExch.CopyPriors.WriteSetting("MarkDescription", srExchPrior);
                selectedPrior = ((sender as Button).DataContext as Infragistics.Windows.DataPresenter.DataRecord).DataItem as SRIprior;
                curSrExch.CopyPriors.WriteSettingDirect("MarkImage", selectedPrior.inipath + @"\" + selectedPrior.MarkImage) ;
                PriorsUtilities x = new PriorsUtilities(hc, selectedPrior);
                x.DownloadMarkImage();
            }

            // Cross join of report sections with the checklist: it yields each section whose type
            // is checked. Both queries are deferred and are re-evaluated on each enumeration.
            var prioritems =
                from item in srExchPrior.rptSections
                from c in SRIslist
                where item.secType == c.secType && c.selected == true
                select item;

            var currentitems =
                from item in curSrExch.rptSections
                from c in SRIslist
                where item.secType == c.secType && c.selected == true
                select item;

            foreach (var sxn_prior in prioritems)
            {
                // Pairs each prior section with the first current section of the same type.
                var sxn_current = currentitems.Where(x => x.secType == sxn_prior.secType).FirstOrDefault();
                // Groups are paired by index, and current groups beyond the prior's count are
                // skipped. With 3 current groups and 2 prior groups, groups 0 and 1 are merged and
                // group 2 is left as it is.
                for (int groupcount = 0; groupcount < sxn_current.rptGroups.Count; groupcount++)
                {
                    if (groupcount <= sxn_prior.rptGroups.Count - 1)
                    {
                        IEnumerable<RptEntry> rptGroupPriorDocList = null;
                        if (sxn_prior.rptGroups[groupcount] != null && sxn_prior.rptGroups[groupcount].rptEntries != null)
                        {
                            rptGroupPriorDocList = sxn_prior.rptGroups[groupcount].GetMyRptEntries();
                        }
                        IEnumerable<RptEntry> rptGroupDocList = null;
                        if (sxn_current.rptGroups[groupcount] != null && sxn_current.rptGroups[groupcount].rptEntries != null)
                        {
                            rptGroupDocList = sxn_current.rptGroups[groupcount].GetMyRptEntries();
                        }
                        if (rptGroupDocList != null)
                        {
                            foreach (RptEntry e_d in rptGroupDocList)
                            {
                                if (e_d != null)
                                {
                                    if (rptGroupPriorDocList != null)
                                    {
                                        // Entries are matched by menuString, and the first match
                                        // in the prior group wins.
                                        RptEntry e_s = rptGroupPriorDocList.Where(x => x.menuString == e_d.menuString).FirstOrDefault();

                                        if (e_s != null)
                                        {
                                            switch (e_s.entryType)
                                            {
                                                // These entry types are never copied from a prior.
                                                case RptEntry.EntryType.RiskScore:
                                                case RptEntry.EntryType.MultiSelect:
                                                case RptEntry.EntryType.Progression:
                                                case RptEntry.EntryType.MorphomometricProfiling:
                                                    break;
                                                default:
                                                    // A plain entry is copied only when it is unselected
                                                    // in the current report and selected in the prior.
                                                    // For example, prior selected and current unselected
                                                    // is copied, while current already selected is kept.
                                                    if (e_s.rptSubEntries == null || e_s.rptSubEntries.Count == 0)
                                                    {
                                                        if (e_d.selected == false && e_s.selected == true)
                                                        {
                                                            CopyRPTEntryRPTText(e_s, e_d);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An entry with sub-entries takes the prior's text
                                                        // and flags unless it is a selected input box, but
                                                        // it keeps its own selected state.
                                                        if (e_d.controlType != RptEntry.ControlType.inputbox || e_d.selected == false)
                                                        {
                                                            // get selection from copy

                                                            CopyRPTEntryRPTText(e_s, e_d, false);

                                                            //get sub selection from prior

                                                            if (e_d.rptSubEntries != null)
                                                            {
                                                                foreach (RptSubEntry se_d in e_d.rptSubEntries)
                                                                {
                                                                    RptSubEntry se_s = e_s.rptSubEntries.Where(x => x.menuString == se_d.menuString).FirstOrDefault();
                                                                    if (se_s != null)
                                                                    {
                                                                        // Same rule as plain entries: only a prior-selected
                                                                        // sub-entry fills an unselected current one, which
                                                                        // then becomes selected.
                                                                        if (se_d.selected == false && se_s.selected == true)
                                                                        {
                                                                            se_d.rptText = se_s.rptText;
                                                                            se_d.selected = se_s.selected;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (sxn_prior.secType == RptSection.SectType.indication)
                {
                    // For indication, the first group's free text is copied when the prior has a
                    // free-text entry; otherwise its report orders are copied instead.
                    if (sxn_prior.rptGroups[0].freeTextEntry != null && sxn_current.rptGroups[0] != null) //this is freetext owner 
                    {
                        sxn_current.rptGroups[0].freeText = sxn_prior.rptGroups[0].freeText;
                    }
                    else if (sxn_prior.rptGroups[0] != null && sxn_current.rptGroups[0] != null)
                    {
                        sxn_current.rptGroups[0].SetReportOrders(sxn_prior.rptGroups[0].GetReportOrders());
                    }
                }


                
            }

            if (ApplyCopy != null)
            {
                // Callers learn the outcome only through this callback; the window closes whether
                // or not one is set.
                ApplyCopy(SRIslist);
            }
            this.Close();

            // The prior report is released only after the window closes, and the field is cleared.
            if (srExchPrior != null)
                srExchPrior.Dispose();
            srExchPrior = null;
            if (preview != null)
                preview.Dispose();
        }

    }

}
