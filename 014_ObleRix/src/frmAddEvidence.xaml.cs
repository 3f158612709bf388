/*
 * Dialog that adds one male and one female RuleEvidence to the given Rule, both pointing at an
 * entry the user picks by choosing a section and then one of its entries. Male ranges come from
 * txtEdit1. Female ranges come from txtEdit2, or from txtEdit1 while cb1 is checked, and typing in
 * txtEdit2 unchecks cb1. Rules whose operand is EXCLUSIVE get evidences with no ranges. The caller
 * reads isOK and the changed newRule after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SRExchange;
using SyroTec.Common;
using SyroTec.User_Control;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmAddEvidence.xaml
    /// </summary>
    public partial class frmAddEvidence : Window
    {

        RptEntry mRptE;
        /// <summary>
        /// True only after OK has added the evidences. Cancel, or closing the window, leaves it
        /// false.
        /// </summary>
        public bool isOK;
        public Rule newRule;
        RuleWrapper newRW;
        RuleEvidenceWrapper newREW;

        public frmAddEvidence()
        {
            InitializeComponent();

        }
        /// <summary>
        /// The rule is changed in place, so evidences added here end up in the caller's Rule
        /// object.
        /// </summary>
        public frmAddEvidence(RptEntry re, Rule nwRule):this()
        {
            mRptE = re;
            newRule = nwRule;
            InitListBoxSection();
            this.Title = "Add Evidence to Rule : " + mRptE.realSection.menuString + "." + mRptE.menuString;
            newRW = new RuleWrapper(newRule, RuleType.Source);
            newREW = new RuleEvidenceWrapper(newRule, null, null, null);

        }
        /// <summary>
        /// A finding section is replaced by the real section of each group under mainFNDG.
        /// Conclusion and recommendation sections are left out, and every other section is listed
        /// as it is.
        /// </summary>
        private void InitListBoxSection()
        {
            foreach (RptSection rs in mRptE.srExch.rptSections)
            {
                if (rs.secType == RptSection.SectType.finding)
                {
                    if (mRptE.srExch.mainFNDG != null)
                    {
                        foreach (RptGroup rpg in mRptE.srExch.mainFNDG.rptGroups)
                        {
                            this.lbCopySections.Items.Add(new SectionWrapper(rpg.realSection));
                        }
                    }
                }
                else if (rs.secType != RptSection.SectType.conclusion && rs.secType !=  RptSection.SectType.recommendation)
                {
                    this.lbCopySections.Items.Add(new SectionWrapper(rs));
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.isOK = false;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // An entry must be chosen in every mode, since both evidences point at it.
            if (this.lbCopyEntries.SelectedItem == null)
            {
                frmDialog dlg = new frmDialog("Must Select an Target Entry");
                dlg.ShowDialog();
                return;
            }
            // EXCLUSIVE rules skip the text checks. CreateEvidences then adds the two evidences
            // without ranges and returns true.
            if (this.newRule.operand == Rule.OperandType.EXCLUSIVE)
            {
                CreateEvidences();
                this.isOK = true;
                this.Close();
                return;
            }
            if (String.IsNullOrEmpty(txtEdit1.Text))
            {
                frmDialog dlg = new frmDialog("Must Create at least 1 evidence");
                dlg.ShowDialog();
                return;
            }
            // An empty right-hand box passes only when cb1 is checked, meaning the female evidence
            // reuses txtEdit1's ranges.
            if (String.IsNullOrEmpty(txtEdit2.Text)) //rhs may be empty
            {
                if (!this.cb1.IsChecked.Value)
                {
                    frmDialog dlg = new frmDialog("Must Create Female evidence");
                    dlg.ShowDialog();
                    return;

                }
            }
            if (!CreateEvidences())
                return;
            isOK = true;
            this.Close();
        }

        /// <summary>
        /// Male evidence is numbered after the existing male list, e.g. with 2 entries it gets 3.
        /// Female evidence is numbered against the female list separately.
        /// Ranges that fail validation leave both lists as they were and return false.
        /// </summary>
        private bool CreateEvidences()
        {
            RptEntryWrapper rew = (this.lbCopyEntries.SelectedItem as RptEntryWrapper);
            RuleEvidence maleEvidence = new RuleEvidence(SrExchange.GenderType.male, this.newRule.MALE_RuleEvidences.Count() + 1, rew.re);
            this.newRule.MALE_RuleEvidences.Add(maleEvidence);
            string strRanges = "";
            System.Collections.Generic.List<System.Tuple<double, double>> myTuple = null;
            if (this.newRule.operand != Rule.OperandType.EXCLUSIVE)
            {
                strRanges = this.txtEdit1.Text;
               
                myTuple=RuleEvidenceWrapper.validRanges(strRanges);
                // validRanges returns null for text it rejects, and the male evidence just added
                // is taken back out.
                if (myTuple == null)
                {
                    this.newRule.MALE_RuleEvidences.Remove(maleEvidence);
                    return false;
                }
                RuleEvidenceWrapper.ParseRanges(maleEvidence.ruleRanges, myTuple);
                // With cb1 unchecked the female ranges come from txtEdit2; with cb1 checked or
                // unset, txtEdit1's text carries over.
                if (this.cb1.IsChecked.HasValue)
                {
                    if (!this.cb1.IsChecked.Value)
                    {
                        strRanges = this.txtEdit2.Text;
                       
                     
                    }

                }
            }
            RuleEvidence femaleEvidence = new RuleEvidence(SrExchange.GenderType.female, this.newRule.FEMALE_RuleEvidences.Count() + 1, rew.re);
            this.newRule.FEMALE_RuleEvidences.Add(femaleEvidence);
            if (this.newRule.operand != Rule.OperandType.EXCLUSIVE)
            {
                if (this.cb1.IsChecked.HasValue)
                {
                    if (this.cb1.IsChecked.Value)
                    {
                        strRanges = this.txtEdit1.Text;
                        
                    }
                }
                
                myTuple=RuleEvidenceWrapper.validRanges(strRanges);
                if (myTuple == null)
                {
                    // Both evidences are removed, so a failed female range leaves the rule as it
                    // was.
                    this.newRule.MALE_RuleEvidences.Remove(maleEvidence);
                    this.newRule.FEMALE_RuleEvidences.Remove(femaleEvidence);
                    return false;
                }
                RuleEvidenceWrapper.ParseRanges(femaleEvidence.ruleRanges, myTuple);
          
            }
            return true;
        }



        /// <summary>
        /// Refills the entry list with every entry of the newly chosen section. The entry handler
        /// is detached meanwhile, so clearing and adding items do not run it.
        /// </summary>
        private void lbCopySections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbCopySections.SelectedItem == null)
                return;
            this.lbCopySections.ScrollIntoView(this.lbCopySections.SelectedItem);


            SectionWrapper sw = e.AddedItems[0] as SectionWrapper;
            RptEntryWrapper rew = null;
            // The old entry selection is cleared first, so OK stays blocked until an entry of the
            // new section is picked.
            this.lbCopyEntries.SelectedItem = null;
            this.lbCopyEntries.Items.Clear();

            this.lbCopyEntries.SelectionChanged -= lbCopyEntries_SelectionChanged;
            foreach (RptEntry re in sw.sxn.rptAllEntries)
            {
                rew = new RptEntryWrapper(re);
                this.lbCopyEntries.Items.Add(rew);
            }
            this.lbCopyEntries.SelectionChanged += lbCopyEntries_SelectionChanged;

        }

        private void lbCopyEntries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbCopyEntries.SelectedItem != null)
            {
                this.lbCopyEntries.ScrollIntoView(this.lbCopyEntries.SelectedItem);
            }
        }

        /// <summary>
        /// Any key in the female box means separate female ranges, so the same-as-male checkbox is
        /// cleared.
        /// </summary>
        private void txtEdit2_KeyDown(object sender, KeyEventArgs e)
        {
            this.cb1.IsChecked=false;
        }
    }
}
