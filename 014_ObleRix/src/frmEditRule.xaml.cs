/*
 * Lets the user view and edit the rules attached to one report entry. Source and target rules are
 * listed, and picking one shows its operand and its linked section and entry, plus its male/female
 * evidence pairs unless it is a COPY rule. Selection flows from the rule list to the section list
 * to the entry list, with each change handler refilling the next box. Every edit (evidence ranges,
 * source or target entry, remarks, deletions) is written straight into the shared Rule objects and
 * the exchange's rule list as it happens, and OK and Cancel only set isOK. Wrapper view models
 * give the list boxes their display strings and a selected flag, and RuleEvidenceWrapper also
 * parses range text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SyroTec.Common;
using SRExchange;


namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmEditRule.xaml
    /// </summary>

    public partial class frmEditRule : Window
    {

        #region private fields

        /// <summary>
        /// The report entry whose rules are edited; its srExch supplies the sections and the shared
        /// rule list that deletions change.
        /// </summary>
        RptEntry mRptE;

        #endregion

        #region public fields

        public string selectedList;
        public string[] rptValues;
        /// <summary>
        /// Set true by OK and false by Cancel. Closing the window any other way leaves the initial
        /// false, so callers can read it after ShowDialog.
        /// </summary>
        public bool isOK = false;

        #endregion

        #region constructors

        public frmEditRule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: both list boxes must be filled before SetInitialSelection. Selecting
        /// a rule runs SetSelectedSection, which searches lbCopySections for a matching section.
        /// The delete button starts disabled and is enabled by the rule selection handler, which
        /// may already fire inside SetInitialSelection.
        /// </summary>
        public frmEditRule(RptEntry re) : this()
        {

            mRptE = re;
            InitRulesBox();
            btnDeleteRule.IsEnabled = false;
            InitListBoxSection();
            SetInitialSelection();
            Title = "Edit Rule(s): " + mRptE.realSection.menuString + "." + mRptE.menuString;
            btnChangeTargetOrSource.IsEnabled = false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Fills lbRules with the entry's source rules, then with its rules of any operand. Each
        /// rule is tagged Source or Target so the label and button texts can be worded for that
        /// side.
        /// </summary>
        private void InitRulesBox()
        {

            List<Rule> myRules = mRptE.GetMySourceRules();

            if (myRules != null)
            {
                foreach (Rule r in myRules)
                {
                    lbRules.Items.Add(new RuleWrapper(r, RuleType.Source));
                }
            }

            var myTargetRules = mRptE.GetRules(Rule.OperandType.ANY);

            if (myTargetRules != null)
            {
                foreach (Rule r in myTargetRules)
                {
                    // A COPY rule counts as Target unless it has a two-way duplicate, in which
                    // case it is shown as Source.
                    if (r.operand == Rule.OperandType.COPY)
                    {
                        lbRules.Items.Add(new RuleWrapper(r, r.isDuplicatedTwoWayCopy == null ? RuleType.Target : RuleType.Source));
                    }
                    else if (r.operand != Rule.OperandType.EXCLUSIVE)
                    {
                        lbRules.Items.Add(new RuleWrapper(r, RuleType.Target));
                    }
                }
            }
        }

        /// <summary>
        /// A single rule is selected automatically so its details show at once; with zero or
        /// several rules nothing is selected.
        /// </summary>
        private void SetInitialSelection()
        {
            if ((lbRules.Items != null) && (lbRules.Items.Count == 1))
            {
                lbRules.SelectedItem = lbRules.Items[0];
            }
        }

        private void InitSections()
        {


        }

        /// <summary>
        /// Builds the section list used to pick a copy source or target. Conclusion and
        /// recommendation sections are left out. The finding section is not listed itself; instead,
        /// the real section of each report group of the main finding is added, and only when
        /// mainFNDG exists.
        /// </summary>
        private void InitListBoxSection()
        {

            foreach (var sxn in mRptE.srExch.rptSections)
            {
                if (sxn.secType == RptSection.SectType.finding)
                {

                    if (mRptE.srExch.mainFNDG != null)
                    {
                        foreach (var rptg in mRptE.srExch.mainFNDG.rptGroups)
                        {
                            lbCopySections.Items.Add(new SectionWrapper(rptg.realSection));
                        }
                    }

                }
                else if ((sxn.secType != RptSection.SectType.conclusion) && (sxn.secType != RptSection.SectType.recommendation))
                {
                    lbCopySections.Items.Add(new SectionWrapper(sxn));
                }
            }
        }

        #endregion



        #region gui events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;

            Close();

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            isOK = true;
            Close();

        }

        /// <summary>
        /// Only the first newly added item is used, and a pure deselection (no added items) is
        /// ignored. Selecting the section first rebuilds the entry list for this rule. COPY rules
        /// have no evidence pairs, so their evidence list is just cleared, while the other operands
        /// show the rows SetNonCopySection builds.
        /// </summary>
        private void lbRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems == null) || (e.AddedItems.Count == 0))
            {
                return;
            }

            btnDeleteRule.IsEnabled = true;

            RuleWrapper rw = e.AddedItems[0] as RuleWrapper;

            SetSelectedSection(rw);
            ChangeCopyTextByType(rw);

            switch (rw.rule.operand)
            {

                case Rule.OperandType.AND:
                    rbAND.IsChecked = true;
                    SetNonCopySection(rw);
                    break;

                case Rule.OperandType.COPY:

                    rbCOPY.IsChecked = true;
                    lbNonCopyRules.Items.Clear();
                    break;

                case Rule.OperandType.EXCLUSIVE:
                    SetNonCopySection(rw);
                    rbEX.IsChecked = true;
                    break;

                case Rule.OperandType.NXAND:
                    SetNonCopySection(rw);
                    rbNXAND.IsChecked = true;
                    break;

                case Rule.OperandType.OR:
                    SetNonCopySection(rw);
                    rbOR.IsChecked = true;
                    break;

            }

        }

        /// <summary>
        /// Rebuilds lbNonCopyRules from the rule's paired evidence lists, where index i of MALE and
        /// FEMALE belongs together. Each row keeps only the side(s) whose source entry is this
        /// window's entry, or, when neither is, keeps both and names the male side's entry as the
        /// other entry. If FEMALE is shorter than MALE, indexing throws and the catch shows a
        /// message instead of the remaining rows.
        /// </summary>
        private void SetNonCopySection(RuleWrapper rw)
        {

            Rule r = rw.rule;
            RuleEvidence matchedMaleEv = null;
            RuleEvidence matchedFemaleEv = null;
            RuleEvidenceWrapper rew = null;

            lbNonCopyRules.Items.Clear();

            try
            {

                for (int i = 0; i < r.MALE_RuleEvidences.Count; ++i)
                {
                    if ((r.MALE_RuleEvidences[i].sourceEntry == mRptE) && (r.FEMALE_RuleEvidences[i].sourceEntry == mRptE))
                    {
                        matchedMaleEv = r.MALE_RuleEvidences[i];
                        matchedFemaleEv = r.FEMALE_RuleEvidences[i];
                        rew = new RuleEvidenceWrapper(r, matchedMaleEv, matchedFemaleEv);
                    }
                    else if (r.MALE_RuleEvidences[i].sourceEntry == mRptE)
                    {
                        matchedMaleEv = r.MALE_RuleEvidences[i];
                        rew = new RuleEvidenceWrapper(r, null, matchedMaleEv, null);
                    }
                    else if (r.FEMALE_RuleEvidences[i].sourceEntry == mRptE)
                    {
                        matchedFemaleEv = r.FEMALE_RuleEvidences[i];
                        rew = new RuleEvidenceWrapper(r, null, null, matchedFemaleEv);
                    }
                    else // otherwise the other rules would not be shown
                    {
                        rew = new RuleEvidenceWrapper(r, r.MALE_RuleEvidences[i].sourceEntry, r.MALE_RuleEvidences[i], r.FEMALE_RuleEvidences[i]);
                    }
                    lbNonCopyRules.Items.Add(rew);
                }

            }
            catch
            {
                frmDialog dd = new frmDialog("Problem with rule evidence, rule cannot be saved");
                dd.ShowDialog();
            }
        }

        /// <summary>
        /// Clearing the selection first makes the later assignment raise a change even when the new
        /// rule uses the same section, so the entry list is always rebuilt. A COPY rule locates its
        /// section through the first male evidence's source entry; other rules use their target
        /// entry.
        /// </summary>
        private void SetSelectedSection(RuleWrapper rw)
        {
            List<SectionWrapper> osw = (from SectionWrapper o in lbCopySections.Items select o).ToList();

            SectionWrapper sw = null;

            lbCopySections.SelectedItem = null;

            if (rw.rule.operand == Rule.OperandType.COPY)
            {
                sw = osw.Where(swo => swo.sxn == rw.rule.MALE_RuleEvidences[0].sourceEntry.realSection).First();
            }
            else
            {
                sw = osw.Where(swo => swo.sxn == rw.rule.targetEntry.realSection).First();
            }

            lbCopySections.SelectedItem = sw;

        }

        /// <summary>
        /// A Target-tagged rule gets the "source" wording and a Source-tagged rule the "target"
        /// wording, because the linked entry shown is the other end of the rule.
        /// </summary>
        private void ChangeCopyTextByType(RuleWrapper rw)
        {
            if (rw.ruleType == RuleType.Target)
            {
                lblTarget.Content = rw.rule.operand.ToString() + " " + Functions.GetString("resCopySourceLBL");
                btnChangeTargetOrSource.Content = Functions.GetString("resChangeSourceBtn");
            }
            else
            {
                lblTarget.Content = rw.rule.operand.ToString() + " " + Functions.GetString("resCopyTargetLBL");
                btnChangeTargetOrSource.Content = Functions.GetString("resChangeTargetBtn");
            }
        }


        private void lbCopySections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbCopySections.SelectedItem == null)
            {
                return;
            }

            btnChangeTargetOrSource.IsEnabled = false;

            lbCopySections.ScrollIntoView(lbCopySections.SelectedItem);

            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;

            SectionWrapper sw = e.AddedItems[0] as SectionWrapper;
            RptEntryWrapper rewWrap = null;

            lbCopyEntries.SelectedItem = null;
            lbCopyEntries.Items.Clear();

            this.lbCopyEntries.SelectionChanged -= new SelectionChangedEventHandler(this.lbCopyEntries_SelectionChanged);

            foreach (var re in sw.sxn.rptAllEntries)
            {

                rewWrap = new RptEntryWrapper(re);
                lbCopyEntries.Items.Add(rewWrap);

                if (rw == null)
                {
                    continue;
                }

                if (rw.rule.operand == Rule.OperandType.COPY)
                {
                    if (re.ID() == rw.rule.MALE_RuleEvidences[0].sourceEntry.ID())
                    {
                        lbCopyEntries.SelectedItem = rewWrap;
                        lbCopyEntries.ScrollIntoView(rewWrap);
                    }
                }
                else if (re.ID() == rw.rule.targetEntry.ID())
                {
                    lbCopyEntries.SelectedItem = rewWrap;
                    lbCopyEntries.ScrollIntoView(rewWrap);
                }
            }

            this.lbCopyEntries.SelectionChanged += this.lbCopyEntries_SelectionChanged;
        }

        /// <summary>
        /// Fires only for selections made while the handler is attached, which are user picks; it
        /// enables the button that relinks the rule to the picked entry.
        /// </summary>
        private void lbCopyEntries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbCopyEntries.SelectedItem != null)
            {
                lbCopyEntries.ScrollIntoView(lbCopyEntries.SelectedItem);
            }

            btnChangeTargetOrSource.IsEnabled = true;

        }

        private void lbNonCopyRules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems == null) || (e.AddedItems.Count == 0))
            {
                return;
            }

            RuleEvidenceWrapper rw = e.AddedItems[0] as RuleEvidenceWrapper;

        }

        /// <summary>
        /// Needs a selected rule; the evidence list is rebuilt only when the add dialog reports OK.
        /// </summary>
        private void btnAddEv_Click(object sender, RoutedEventArgs e)
        {

            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;

            if (rw == null)
            {
                return;
            }

            frmAddEvidence fae = new frmAddEvidence(mRptE, rw.rule);
            fae.ShowDialog();

            if (fae.isOK)
            {
                lbNonCopyRules.Items.Clear();
                SetNonCopySection(rw);
            }

        }

        /// <summary>
        /// Evidence is deleted by index so both paired lists stay aligned. The index is looked up
        /// in the male list when the row has a male side, otherwise in the female list, and the
        /// same index is then removed from both.
        /// </summary>
        private void btnDeleteEv_Click(object sender, RoutedEventArgs e)
        {

            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;

            if (rw == null)
            {
                frmDialog f = new frmDialog("No Rule is Selected");
                f.ShowDialog();
                return;
            }

            RuleEvidenceWrapper rew = lbNonCopyRules.SelectedItem as RuleEvidenceWrapper;

            if (rew == null)
            {
                frmDialog f = new frmDialog("No Evidence is Selected");
                f.ShowDialog();
                return;
            }

            frmDialog dlg = new frmDialog("Are you Sure? No Undo is provided", "", false, true, false, "OK", "OK", "Cancel");
            dlg.ShowDialog();

            if (dlg.IsOK)
            {
                int evIdx = rew.maleEv != null ? rw.rule.MALE_RuleEvidences.IndexOf(rew.maleEv) : rw.rule.FEMALE_RuleEvidences.IndexOf(rew.femaleEv);
                if (evIdx >= 0)
                {
                    rw.rule.MALE_RuleEvidences.RemoveAt(evIdx);
                    rw.rule.FEMALE_RuleEvidences.RemoveAt(evIdx);
                }

                lbNonCopyRules.Items.Clear();
                SetNonCopySection(rw);
            }
        }

        /// <summary>
        /// The dialog offers the male and female range texts, and its checkbox reuses the first
        /// text for the female side. Each side that exists is parsed by validRanges and replaces
        /// that evidence's ranges. A parse failure returns at once; if the female text fails, the
        /// male ranges have already been replaced.
        /// </summary>
        private void btnEditEv_Click(object sender, RoutedEventArgs e)
        {

            RuleEvidenceWrapper rew = lbNonCopyRules.SelectedItem as RuleEvidenceWrapper;
            if (rew == null)
            {
                return;
            }

            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;
            if (rw == null)
            {
                return;
            }


            if (rw.rule.operand == Rule.OperandType.EXCLUSIVE)
            {
                frmDialog dd = new frmDialog("Edit Evidence not supported for EXCLUSIVE rules");
                dd.ShowDialog();
                return;
            }

            frmEditString fes = new frmEditString(Functions.GetString("resRuleEvMale"), rew.MaleEvString(), Functions.GetString("resRuleEvFemale"),
                                                    rew.FemaleEvString(), Functions.GetString("resCBSameEvidence"));
            fes.ShowDialog();

            if (fes.isSaved)
            {

                string newSource = fes.newText1();

                List<Tuple<double, double>> validRange = null;
                if (rew.maleEv != null)
                {
                    validRange = RuleEvidenceWrapper.validRanges(newSource);
                    if (validRange == null)
                    {
                        return;
                    }

                    RuleEvidenceWrapper.ParseRanges(rew.maleEv.ruleRanges, validRange);
                }

                if (fes.cb1.IsChecked == false)
                {
                    newSource = fes.newText2();
                }

                if (rew.femaleEv != null)
                {
                    validRange = RuleEvidenceWrapper.validRanges(newSource);
                    if (validRange == null)
                    {
                        return;
                    }

                    RuleEvidenceWrapper.ParseRanges(rew.femaleEv.ruleRanges, validRange);
                }
                SetNonCopySection(rw);
            }

        }

        /// <summary>
        /// Relinks the selected rule to the picked entry. For COPY, both first evidences take the
        /// entry as their source, and a two-way duplicate takes it as its target so the pair stays
        /// matched. Other operands change their target entry. The message names the side opposite
        /// the rule's tag, matching the button wording from ChangeCopyTextByType.
        /// </summary>
        private void btnChangeTargetOrSource_Click(object sender, RoutedEventArgs e)
        {
            if (!(lbCopySections.SelectedItem is SectionWrapper sw))
            {
                return;
            }

            RptEntryWrapper rew = lbCopyEntries.SelectedItem as RptEntryWrapper;
            if (rew == null)
            {
                return;
            }

            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;
            if (rw == null)
            {
                return;
            }


            if (rw.rule.operand == Rule.OperandType.COPY)
            {
                if (rw.rule.isDuplicatedTwoWayCopy != null)
                {
                    rw.rule.isDuplicatedTwoWayCopy.targetEntry = rew.re;
                }

                rw.rule.MALE_RuleEvidences[0].sourceEntry = rew.re;
                rw.rule.FEMALE_RuleEvidences[0].sourceEntry = rew.re;
            }
            else
            {
                rw.rule.targetEntry = rew.re;
            }

            string someText = rw.ruleType == RuleType.Target ? "Source" : "Target";

            frmDialog dd = new frmDialog(rw.rule.operand.ToString() + " " + someText + " changed");
            dd.ShowDialog();
        }

        /// <summary>
        /// Removes the rule from the exchange's shared list and from lbRules, and deletes its
        /// remarks. Clearing the selection first raises a change with no added items, which the
        /// rule handler ignores.
        /// </summary>
        private void btnDeleteRule_Click(object sender, RoutedEventArgs e)
        {
            if (lbRules.SelectedItem == null)
            {
                return;
            }

            frmDialog dlg = new frmDialog("Are you Sure?  No Undo is provided", "", false, true, false, "OK", "OK", "Cancel");

            dlg.ShowDialog();

            if (dlg.IsOK)
            {
                RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;

                mRptE.srExch.rules.Remove(rw.rule);

                lbRules.SelectedItem = null;

                lbRules.Items.Remove(rw);

                rw.rule.DeleteRemarks();

                // A COPY rule may have a reverse COPY rule whose first evidences both use this
                // rule's target entry as their source. That rule is removed too. When no such rule
                // exists, First() throws and the empty catch ends the search.
                if (rw.rule.operand == Rule.OperandType.COPY)
                {

                    try
                    {

                        Rule r = mRptE.srExch.rules.Where(rul => (rul.operand == Rule.OperandType.COPY) && (rul.MALE_RuleEvidences[0].sourceEntry == rw.rule.targetEntry) && (rul.FEMALE_RuleEvidences[0].sourceEntry == rw.rule.targetEntry)).First();

                        if (r != null)
                        {
                            mRptE.srExch.rules.Remove(r);
                        }


                    }
                    catch { }

                }


            }

        }

        /// <summary>
        /// The edited text replaces the remarks through the Description setter, which also updates
        /// the duplicate of a two-way copy.
        /// </summary>
        private void btnEditRemarks_Click(object sender, RoutedEventArgs e)
        {
            RuleWrapper rw = lbRules.SelectedItem as RuleWrapper;
            if (rw == null)
            {
                return;
            }


            frmEditString fes = new frmEditString(Functions.GetString("resRuleDescription"), rw.Description);
            fes.ShowDialog();

            if (fes.isSaved)
            {
                rw.Description = fes.newText1();
            }


        }

        #endregion

    }



    #region interal class used only in this file

    /// <summary>
    /// List-box view model for a Rule, carrying the Source or Target tag chosen in InitRulesBox.
    /// </summary>
    class RuleWrapper : BaseViewModel
    {
        #region fields

        internal Rule rule;
        internal RuleType ruleType;

        #endregion

        #region binding Properties

        /// <summary>
        /// Example: a Target rule with operand COPY, section "S1" and remarks "\t\t# note" gives
        /// "Target : COPY : S1 : # note". Both real tab characters and literal backslash-t text are
        /// removed, and results longer than 155 characters are cut to 155 with "..." appended.
        /// </summary>
        public string menuString
        {
            get
            {
                string strRet = ruleType.ToString() + " : " + rule.operand.ToString() + " : " + rule.ruleSection + " : " + rule.GetRemarks().Replace("\\t", "");
                strRet = strRet.Replace("\t", "");
                if (strRet.Length > 155)
                {
                    return (strRet.Substring(0, 155) + "...");
                }
                else
                {
                    return (strRet);
                }
            }
        }

        /// <summary>
        /// The getter strips the tab and "# " markers that the setter adds, so a saved "note" reads
        /// back as "note". The setter raises a change for menuString because that text includes the
        /// remarks.
        /// </summary>
        public string Description
        {
            get
            {
                string strRet = rule.GetRemarks();
                if (strRet != string.Empty)
                {
                    return strRet.Replace("\t", "").Replace("# ", "").Replace("\\t", "");
                }
                else
                {
                    return ("");
                }
            }

            set
            {
                rule.AddRemarks("\t\t# " + value);

                OnPropertyChanged("menuString");

                if (rule.isDuplicatedTwoWayCopy != null)
                {
                    rule.isDuplicatedTwoWayCopy.AddRemarks("\t\t# " + value);
                }

            }
        }

        bool _selected = false;
        public bool selected { get { return (_selected); } set { _selected = value; OnPropertyChanged("selected"); } }


        #endregion

        #region constructors

        public RuleWrapper(Rule rul, RuleType typ)
        {
            rule = rul;
            ruleType = typ;

        }

        #endregion
    }

    /// <summary>
    /// One row of the evidence list: a male/female evidence pair, where either side may be null,
    /// plus the other entry when neither side belongs to the edited entry.
    /// </summary>
    class RuleEvidenceWrapper : BaseViewModel
    {

        #region fields

        internal Rule rule;
        internal RptEntry otherEntry;
        internal RuleEvidence maleEv;
        internal RuleEvidence femaleEv;

        #endregion

        #region methods

        /// <summary>
        /// Lists the ranges in rangeIdx order as "start - end" joined by ", ", then drops the final
        /// ", ". Example: ranges (1,3) and (5,7) give "1 - 3, 5 - 7", which validRanges can parse
        /// back. EXCLUSIVE rules always show "exclusive", and a missing side shows "none".
        /// </summary>
        public string MaleEvString()
        {

            StringBuilder sb = new StringBuilder();
            string sRet = "none";

            if (rule.operand == Rule.OperandType.EXCLUSIVE)
            {
                return ("exclusive");
            }

            if (this.maleEv != null)
            {
                foreach (RuleRange rr in this.maleEv.ruleRanges.OrderBy(rr => rr.rangeIdx))
                {
                    sb.Append(rr.start.ToString() + " - " + rr.end.ToString() + ", ");
                }

                sRet = sb.ToString();
                sRet = sRet.Substring(0, sRet.Length - 2);

            }

            return (sRet);

        }

        /// <summary>
        /// Same format and cases as MaleEvString, built from the female evidence.
        /// </summary>
        public string FemaleEvString()
        {
            StringBuilder sb = new StringBuilder();

            string sRet = "none";

            if (rule.operand == Rule.OperandType.EXCLUSIVE)
            {
                return ("exclusive");
            }

            if (this.femaleEv != null)
            {
                foreach (RuleRange rr in this.femaleEv.ruleRanges.OrderBy(rr => rr.rangeIdx))
                {
                    sb.Append(rr.start.ToString() + " - " + rr.end.ToString() + ", ");
                }

                sRet = sb.ToString();

                sRet = sRet.Substring(0, sRet.Length - 2);
            }

            return (sRet);

        }
        #endregion

        #region binding Properties
        /// <summary>
        /// Example: "MEv: 1 - 3 FEv: none", prefixed with "Other: section.entry " when otherEntry
        /// is set. Like menuString, it is cut at 155 characters.
        /// </summary>
        public string evidenceString
        {
            get
            {
                string male = MaleEvString();
                string female = FemaleEvString();

                string sRet = "MEv: " + male + " FEv: " + female;

                if (otherEntry != null)
                {
                    sRet = "Other: " + otherEntry.realSection.menuString + "." + otherEntry.menuString + " " + sRet;
                }

                if (sRet.Length > 155)
                {
                    return (sRet.Substring(0, 155) + "...");
                }
                else
                {
                    return (sRet);
                }
            }
        }

        bool _selected = false;
        public bool selected { get { return (_selected); } set { _selected = value; OnPropertyChanged("selected"); } }

        #endregion

        #region constructors

        public RuleEvidenceWrapper(Rule rul, RuleEvidence mEv, RuleEvidence fEv)
        {

            rule = rul;
            maleEv = mEv;
            femaleEv = fEv;

        }

        /// <summary>
        /// Used by SetNonCopySection for one-sided rows, with a null entry, and for rows belonging
        /// to another entry.
        /// </summary>
        public RuleEvidenceWrapper(Rule rul, RptEntry otEntry, RuleEvidence otherMEv, RuleEvidence otherFEv) : this(rul, otherMEv, otherFEv)

        {
            otherEntry = otEntry;
        }

        #endregion

        #region static methods

        /// <summary>
        /// Replaces the whole range list, numbering rangeIdx from 0 in input order so MaleEvString
        /// and FemaleEvString keep that order.
        /// </summary>
        public static void ParseRanges(BindingList<RuleRange> copyIntoRange, List<Tuple<double, double>> validRanges)
        {
            copyIntoRange.Clear();
            int i = 0;
            foreach (Tuple<double, double> tup in validRanges)
            {
                copyIntoRange.Add(new RuleRange(tup.Item1, tup.Item2, i++));
            }
        }

        /// <summary>
        /// Parses comma-separated "start-end" pairs, showing a message box and returning null on
        /// the first bad part. Example: "1-3, 5-7" gives [(1,3),(5,7)]. A negative number such as
        /// "-1-3" splits into three parts and is rejected. Spaces around numbers are accepted,
        /// because each part is trimmed and double.TryParse allows surrounding white space.
        /// </summary>
        public static List<Tuple<double, double>> validRanges(string rawRangeText)
        {
            if (string.IsNullOrEmpty(rawRangeText))
            {
                MessageBox.Show("Invalid Range: " + rawRangeText);
                return null;
            }

            string[] commaSplit = rawRangeText.Trim().Split(',');

            if (commaSplit.Count() <= 0)
            {
                MessageBox.Show("Invalid Range: " + rawRangeText);
                return null;
            }

            string strRange = "";
            List<Tuple<double, double>> ret = new List<Tuple<double, double>>();
            string[] dashSplt = null;

            Tuple<double, double> tupDbl = null;

            double s = 0, e = 0;

            foreach (string cSplit in commaSplit)
            {
                strRange = cSplit.Trim();
                dashSplt = strRange.Split('-');
                if (dashSplt.Count() != 2)
                {
                    MessageBox.Show("Invalid Range: " + strRange);
                    return (null);
                }

                if (double.TryParse(dashSplt[0], out s) && double.TryParse(dashSplt[1], out e))
                {
                    tupDbl = new Tuple<double, double>(s, e);
                    ret.Add(tupDbl);
                }
                else
                {
                    MessageBox.Show("Invalid Range, not a number: " + dashSplt[0] + " : " + dashSplt[1]);
                    return (null);
                }
            }

            return (ret);
        }

        #endregion


    }

    /// <summary>
    /// List-box view model for a report section. InitListBoxSection creates one per listed section,
    /// and SetSelectedSection matches by reference on sxn.
    /// </summary>
    class SectionWrapper : BaseViewModel
    {

        #region fields

        internal RptSection sxn;

        #endregion

        #region binding Properties

        public string menuString
        {
            get
            {
                return (sxn.menuString);
            }

        }

        bool _selected = false;
        public bool selected { get { return (_selected); } set { _selected = value; OnPropertyChanged("selected"); } }

        #endregion

        #region constructors

        public SectionWrapper(RptSection sx)
        {
            sxn = sx;
        }

        #endregion

    }

    #endregion


}
