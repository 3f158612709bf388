/*
 * Lets the user group a report group's entries into sentence specs, each a run of consecutive
 * entries joined with or without commas, and writes the result back into the group's exchange. The
 * constructor pairs each incoming spec with a working copy in mLssp, and lbSpec shows one numbered
 * row per pair. A row index is mapped to its pair by enumeration position, so the dictionary's
 * order must match the rows. Selecting a row ticks that copy's entries, and Save, Add, Clear and
 * Delete change only the copies, mLssp and mDeleted, besides marking the exchange dirty. OK then
 * updates, removes or adds specs in the exchange and sets isOK for the caller, while Cancel leaves
 * the exchange's list as it was.
 */
using SyroTec.Common;
using SRExchange;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmSentenceSpec.xaml
    /// </summary>
    public partial class frmSentenceSpec : Window
    {
        /// <summary>
        /// Group whose entries are offered and whose exchange (srExch) receives the specs on OK;
        /// only the two-argument constructor sets it.
        /// </summary>
        RptGroup mGrp;
        
        /// <summary>
        /// One wrapper per entry of the group, in GetMyRptEntries order; their selected flags are
        /// the ticks the user edits and the input to Save and Add.
        /// </summary>
        BindingList<RptEntryWrapper> blRE;
        public string selectedList = "";
        /// <summary>
        /// Maps each original spec to the copy being edited; specs created by Add map to
        /// themselves, which is how OK tells them apart from existing ones.
        /// </summary>
        public Dictionary<SentenceSpec, SentenceSpec> mLssp;

        // Specs deleted from the list; OK removes them from the exchange.
        private List<SentenceSpec> mDeleted = new List<SentenceSpec>();
        /// <summary>
        /// Read by the caller after Close; only btnOK_Click sets it to true.
        /// </summary>
        public bool isOK = false;

        public frmSentenceSpec()
        {
            InitializeComponent();
        }

        public frmSentenceSpec(RptGroup grp, List<SentenceSpec> lssp) : this()
        {
            mGrp = grp;

            // Each original becomes the key to a fresh copy with the same operand and entries, and
            // edits go to the copies until OK. A spec listed twice in lssp makes Dictionary.Add
            // throw.
            mLssp = new Dictionary<SentenceSpec, SentenceSpec>();
            if (lssp != null)
            {
                foreach (SentenceSpec ss in lssp)
                {
                    SentenceSpec ss2 = new SentenceSpec(ss.operand);
                    mLssp.Add(ss, ss2);
                    ss2.rptEntries.AddRange(ss.rptEntries);
                }
            }

            blRE = new BindingList<RptEntryWrapper>();
            foreach (RptEntry re in grp.GetMyRptEntries())
            {
                blRE.Add(new RptEntryWrapper(re));
            }

            if (lssp != null)
            {
                // Rows read " # 1", " # 2" and so on in lssp order, which is also the insertion
                // order of mLssp.
                BindingList<string> bsl = new BindingList<string>();
                for (int i = 0; i < lssp.Count; i++)
                {
                    bsl.Add(" # " + (i + 1).ToString());
                }
                lbSpec.ItemsSource = bsl;
                lbSpec.SelectedIndex = 0;
            }

            lbEntries.DataContext = blRE;
            lbEntries.ItemsSource = blRE;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.isOK = false;  // tell Designer NOT to save these ranges
            this.Close();
        }

        // OK writes the edited specs back into the exchange's sentence spec list
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SrExchange sre = this.mGrp.srExch;
            if ( sre != null && mLssp != null )
            {
                foreach( KeyValuePair<SentenceSpec, SentenceSpec> kv in mLssp)
                {
                    SentenceSpec ss = kv.Value;
                    // Originals are matched to the key by reference, so a spec created by Add,
                    // whose key is itself, is not found here and falls to the else branch.
                    SentenceSpec ssb4 = sre.sentenceSpecs?.FirstOrDefault(s => (object)s == (object)kv.Key);
                    if (ssb4 != null)
                    {
                        // Clearing first makes the update a replacement of the original's entries
                        // rather than a merge.
                        ssb4.rptEntries.Clear();
                        // A copy emptied by Clear removes its original spec from the exchange.
                        if( ss.rptEntries == null || ss.rptEntries.Count == 0)
                        {
                            sre.sentenceSpecs.Remove(ssb4);
                        }
                        else
                        {
                            ssb4.rptEntries.AddRange(ss.rptEntries);
                        }
                    }
                    else if( ss.rptEntries != null && ss.rptEntries.Count > 1)
                    {
                        // Only a new spec with two or more entries is added, the same minimum
                        // validSelections enforces; the exchange's list is created if it has none.
                        if (sre.sentenceSpecs == null)
                        {
                            sre.sentenceSpecs = new List<SentenceSpec>();
                        }
                        sre.sentenceSpecs.Add(ss);
                    }
                }
                // Deleted originals are removed after the loop; for a deleted spec that Add
                // created, which never reached the exchange, Remove finds nothing.
                foreach (SentenceSpec deleted in mDeleted)
                {
                    sre.sentenceSpecs?.Remove(deleted);
                }
                sre.SetDirty();
            }

            this.isOK = true;  // tell caller (Designer) the specs were accepted
            this.Close();
        }


        /// <summary>
        /// Mirrors the chosen row's copy into the ticks: all ticks are cleared, then each wrapper
        /// whose entry is in the copy (matched by reference) is ticked, and the radio buttons take
        /// the copy's operand.
        /// </summary>
        private void lbSpec_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (RptEntryWrapper rew in blRE)
            {
                rew.selected = false;
            }

            int x = lbSpec.SelectedIndex;
            
            // ElementAt ties the row index to the dictionary's enumeration order; an index of -1
            // would throw, which is why Delete detaches this handler while it changes the
            // selection.
            SentenceSpec ss = mLssp.ElementAt(x).Value;

            foreach (RptEntry re in ss.rptEntries)
            {
                RptEntryWrapper rew = blRE.FirstOrDefault(rp => rp.re == re);
                if (rew != null)
                {
                    rew.selected = true;
                }
            }

            rbComma.IsChecked = (ss.operand == SentenceSpec.OpType.COMMA_DELIMITED);
            rbNone.IsChecked = (ss.operand == SentenceSpec.OpType.NO_DELIMITED);
        }

        /// <summary>
        /// Shows a dialog and returns false unless one delimiter button is checked; the casts treat
        /// IsChecked as never null.
        /// </summary>
        bool validSpecType()
        {
            if (!((bool) rbComma.IsChecked || (bool) rbNone.IsChecked))
            { // NOT comma or none
                frmDialog frm = new frmDialog("Must Selected Spec Type");
                frm.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows one dialog and returns false at the first broken rule: fewer than two entries, a
        /// gap in entry IDs, or an entry already held by another spec.
        /// </summary>
        bool validSelections(IEnumerable<RptEntryWrapper> selREW, bool skipSelectedSpec = true)
        {
            if (selREW == null || selREW.Count() == 0)
            {
                frmDialog frm = new frmDialog("No Entries selected");
                frm.ShowDialog();
                return false;
            }
            else if (selREW.Count() == 1)
            {
                frmDialog frm = new frmDialog("At least 2 Entries must be selected");
                frm.ShowDialog();
                return false;
            }

            selREW = selREW.OrderBy(rew => rew.re.entryID);
            // make sure selections are consecutive

            int pid = 0;
            int cid = 0;
            foreach (RptEntryWrapper rew in selREW)
            {
                Int32.TryParse(rew.re.entryID, out cid);
                // pid is 0 before the first entry, so the first ID is never compared. Sorted IDs
                // 4, 5, 6 pass, since 4+1 is 5 and 5+1 is 6, while IDs 4 and 6 fail at 4+1 against
                // 6.
                if (pid != 0)
                {
                    if (pid + 1 != cid)
                    {
                        frmDialog frm = new frmDialog("Entries selected Must be consecutive");
                        frm.ShowDialog();
                        return false;
                    }
                }
                pid = cid;
            }


			int x = lbSpec.SelectedIndex;

            // An entry may belong to only one spec. On Save the spec being edited is skipped, so it
            // can be saved again with its own entries; Add skips none.
            if( mLssp != null )
            {
                // With no row selected, or with skipSelectedSpec false, no spec is skipped and
                // every copy is checked.
                SentenceSpec ssCurrSpec = skipSelectedSpec && x >= 0 ? mLssp.ElementAt(x).Value : null;

                foreach( KeyValuePair<SentenceSpec,SentenceSpec> kvs in mLssp )
                {
                    SentenceSpec ss = kvs.Value;

                    if( ss != ssCurrSpec )
                    {
						foreach (RptEntryWrapper rew in selREW)
						{
							// The offending entry's menu text becomes the dialog's title.
							if (ss.rptEntries.Contains(rew.re))
							{
								Window d = new frmDialog("Error: Selected Entry is already in a spec list");
								d.Title = rew.re.menuString;
								d.ShowDialog();
								return false;
							}
						}
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the ticked entries and the chosen delimiter into the selected row's copy; with no
        /// row selected it acts as Add.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!validSpecType()) {
                return;
            }


            IEnumerable<RptEntryWrapper> selREW = from re in blRE
                                                 where re.selected
                                                 select re;

            if (!validSelections(selREW))
            {
                return;
            }

            // Entries are stored in entryID order, the same order the consecutive check used.
            selREW = selREW.OrderBy(rew => rew.re.entryID);

            int x = lbSpec.SelectedIndex;

            if( mLssp != null && x >= 0 )
            {
                KeyValuePair<SentenceSpec, SentenceSpec> kv = mLssp.ElementAt(x);
                SentenceSpec ss = kv.Value;
                // Clearing and refilling replaces the copy's entries; the original in the exchange
                // stays as it was until OK.
                ss.rptEntries.Clear();
                ss.operand = (bool)rbComma.IsChecked ? SentenceSpec.OpType.COMMA_DELIMITED : SentenceSpec.OpType.NO_DELIMITED;
                foreach (RptEntryWrapper rew in selREW)
                {
                    ss.rptEntries.Add(rew.re);
                }

                mGrp?.srExch?.SetDirty();
            }
            else
            {
                // Add validates again without skipping any spec, which matches the check just
                // passed, since none was skipped with no row selected.
                btnAdd_Click(null, null);
            }
        }

        /// <summary>
        /// Empties the selected row's copy and unticks every entry; on OK an emptied copy removes
        /// its original from the exchange.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            int x = lbSpec.SelectedIndex;
            if (x >= 0 && mLssp.Count > 0)
            {
                mLssp.ElementAt(x).Value.rptEntries.Clear();
            }
            foreach (RptEntryWrapper rew in blRE)
            {
                rew.selected = false;
            }
        }
        /// <summary>
        /// Builds a new spec from the ticks and appends a row for it; validation checks every
        /// existing spec, since none is being replaced.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if( !validSpecType())
            {
                return;
            }

            IEnumerable<RptEntryWrapper> selREW = from re in blRE
                                                 where re.selected
                                                 select re;

            if( !validSelections( selREW, false ))
            {
                return;
            }

            SentenceSpec ssNew = new SentenceSpec(SentenceSpec.OpType.NO_DELIMITED);
            ssNew.operand = (bool)rbComma.IsChecked ? SentenceSpec.OpType.COMMA_DELIMITED : SentenceSpec.OpType.NO_DELIMITED;
            // The new spec is both key and value, so OK finds no original for it and adds it to
            // the exchange.
            mLssp.Add(ssNew, ssNew);
            selREW = selREW.OrderBy(rew => rew.re.entryID);
            foreach (RptEntryWrapper rew in selREW)
            {
                ssNew.rptEntries.Add(rew.re);
            }

            // When no rows exist yet, the list is created here.
            BindingList<string> bsl = lbSpec.ItemsSource as BindingList<string>;
            if( bsl == null)
            {
                bsl = new BindingList<string>();
            }
            // The number is the row count plus one, so with two rows the new one reads " # 3".
            bsl.Add(" # " + (bsl.Count() + 1).ToString());
            lbSpec.ItemsSource = bsl;

            this.mGrp?.srExch?.SetDirty();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            int x = lbSpec.SelectedIndex;
            if (x < 0)
            {
                return;
            }
            if (mLssp == null)
            {
                return;
            }

            // The row is resolved to its pair by position, as in the other handlers.
            KeyValuePair<SentenceSpec, SentenceSpec> kv = mLssp.ElementAt(x);

            // The spec leaves mLssp, rebuilt so that its order still follows the rows, and OK
            // removes the original from the exchange.
            if ( kv.Key != null )
            {
                kv.Value.rptEntries.Clear();
            }
            // The original is recorded for OK; for a spec made by Add the recorded key is the new
            // spec itself.
            mDeleted.Add(kv.Key);
            mLssp = mLssp.Where(p => p.Key != kv.Key).ToDictionary(p => p.Key, p => p.Value);

            BindingList<string> bsl = lbSpec.ItemsSource as BindingList<string>;
            // The handler is detached while the row is removed and the selection reset, because it
            // would index mLssp with the changed selection, and -1 makes ElementAt throw.
            lbSpec.SelectionChanged -= lbSpec_SelectionChanged;
            bsl.RemoveAt(x);
            // The rows are numbered again, so a row added later gets a number of its own.
            for (int i = 0; i < bsl.Count; i++)
            {
                bsl[i] = " # " + (i + 1).ToString();
            }

            btnClear_Click(sender, e);
            lbSpec.SelectedIndex = -1;

            lbSpec.SelectionChanged += lbSpec_SelectionChanged;
            this.mGrp?.srExch?.SetDirty();
        }
    }

    /// <summary>
    /// List row for lbEntries pairing an entry with its tick flag.
    /// </summary>
    class RptEntryWrapper : BaseViewModel
    {
        internal RptEntry re;
        public string menuString
        {
            get {
                // Texts longer than 55 characters show their first 55 followed by "...", so a
                // 60-character text is shown as 58 characters.
                return (re.menuString.Length > 55) ? re.menuString.Substring(0, 55) + "..." : re.menuString;
            }
        }

        bool _selected = false;
        public bool selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Notifies under the name "selected", so bindings to the tick can refresh when
                // code sets it, as the row change and Clear do.
                this.OnPropertyChanged("selected");
            }
        }

        public RptEntryWrapper(RptEntry rep)
        {
            this.re = rep;
        }
    }
}
