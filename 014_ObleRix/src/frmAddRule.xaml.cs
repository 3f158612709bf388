/*
 * Dialog that builds a new rule for one report entry and appends it to the exchange's rule list.
 * The constructor seeds a Rule from the entry and fills the section list, and picking a section
 * fills the entry list. The radio buttons choose between an exclusive rule, a two-way copy, and an
 * AND/NXAND/OR rule with male and female range evidence. On OK the chosen path sets the operand,
 * target and evidences, adds any description as a remark, enables the rule and adds it before
 * closing; copy mode also adds a mirrored rule. isOK tells the caller whether a rule was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using SRExchange;


namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmAddRule.xaml
    /// </summary>
    public partial class frmAddRule : Window
    {
        /// <summary>
        /// Entry the rule is being added for. Every evidence created on OK references it, and its
        /// exchange supplies the sections and the rule list.
        /// </summary>
        RptEntry mRptE;
        /// <summary>
        /// Left false by Cancel and by any failed check on OK; set true only on the paths that go
        /// on to add a rule.
        /// </summary>
        public bool isOK;
        public Rule newRule;
        /// <summary>
        /// Mirror rule, created only in copy mode; it targets the entry this dialog was opened for.
        /// </summary>
        Rule newRuleCopy;
        RuleWrapper newRW;
        RuleEvidenceWrapper newREW;

        public frmAddRule()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The parameterless constructor runs first, so the XAML controls exist before
        /// InitListBoxSection fills lbCopySections.
        /// </summary>
        public frmAddRule(RptEntry re)
            : this()
        {
            mRptE = re;

            InitListBoxSection();
            // For example, section menu text "Findings" and entry menu text "Size" give the title
            // "Add Rule: Findings.Size".
            Title = "Add Rule: " + re.realSection.menuString + "." + re.menuString;
            newRule = new Rule(re, re.srExch);
            newRW = new RuleWrapper(newRule, RuleType.Source);
            newREW = new RuleEvidenceWrapper(newRule, null, null, null);
        }

        /// <summary>
        /// Lists every section that can be picked. A finding section is replaced by the sections of
        /// the main finding's groups, one per group, and adds nothing when mainFNDG is null.
        /// Sections of type unknown are left out, and all others are added as they are.
        /// </summary>
        private void InitListBoxSection()
        {
            foreach (RptSection rs in mRptE.srExch.rptSections)
            {
                if (rs.secType == RptSection.SectType.finding)
                {
                    if (mRptE.srExch.mainFNDG != null)
                    {
                        foreach (RptGroup rg in mRptE.srExch.mainFNDG.rptGroups)
                        {
                            this.lbCopySections.Items.Add((new SectionWrapper(rg.realSection)));
                        }
                    }
                }
                else if (rs.secType != RptSection.SectType.unknown &&
                   rs.secType != RptSection.SectType.unknown
                  )
                {
                    this.lbCopySections.Items.Add((new SectionWrapper(rs)));
                }
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;
            this.Close();
        }

        /// <summary>
        /// The exclusive path runs first because it needs no target entry. Every other path
        /// requires an entry selected in lbCopyEntries. The range path also requires male ranges in
        /// txtEdit1, and either female ranges in txtEdit2 or cb1 checked. A failed check shows a
        /// message and returns with the dialog still open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (rbEX.IsChecked == true)
            {
                newRule.operand = Rule.OperandType.EXCLUSIVE;
                // Both gender evidences get the value 1 and the source entry itself, with no
                // ranges parsed.
                RuleEvidence male = new RuleEvidence(SRExchange.SrExchange.GenderType.male, 1, mRptE);
                newRule.MALE_RuleEvidences.Add(male);
                RuleEvidence female = new RuleEvidence(SRExchange.SrExchange.GenderType.female, 1, mRptE);
                newRule.FEMALE_RuleEvidences.Add(female);
                isOK = true;
                if (string.IsNullOrEmpty(txtDesc.Text) == false)
                {
                    // The description is stored as a remark prefixed with two tabs and "# ", so
                    // "Check" becomes "\t\t# Check".
                    newRule.AddRemarks("\t\t# " + txtDesc.Text);
                }
                newRule.enabled = true;
                mRptE.srExch.rules.Add(newRule);
                this.Close();
                return;
            }
            if (lbCopyEntries.SelectedItem == null)
            {
                SyroTec.Common.frmDialog dia = new SyroTec.Common.frmDialog("Must Select an Target Entry");
                dia.ShowDialog();
                return;
            }
            if (rbCOPY.IsChecked == true)
            {
                isOK = true;
                CreateCopyRule();
            }
            else
            {
                if (string.IsNullOrEmpty(txtEdit1.Text))
                {
                    SyroTec.Common.frmDialog dia = new SyroTec.Common.frmDialog("Must Create at least 1 evidence");
                    dia.ShowDialog();
                    return;
                }
                if (string.IsNullOrEmpty(txtEdit2.Text))
                {
                    // Empty female ranges are accepted only when cb1 is checked, which makes
                    // CreateNonCopyRule reuse the male evidence for females.
                    if (cb1.IsChecked.Value != true)
                    {
                        SyroTec.Common.frmDialog dia = new SyroTec.Common.frmDialog("Must Create Female evidence");
                        dia.ShowDialog();
                        return;
                    }
                }
                isOK = true;
                CreateNonCopyRule();
            }
            if (string.IsNullOrEmpty(txtDesc.Text) == false)
            {
                newRule.AddRemarks("\t\t# " + txtDesc.Text);
            }
            newRule.enabled = true;
            mRptE.srExch.rules.Add(newRule);
            // myRemarks is assigned only after AddRemarks has run, so the mirror carries the
            // description; the original is added to the list before the mirror.
            if (rbCOPY.IsChecked == true)
            {
                newRuleCopy.myRemarks = newRule.myRemarks;
                newRuleCopy.enabled = true;
                mRptE.srExch.rules.Add(newRuleCopy);
            }
            this.Close();
        }

        /// <summary>
        /// Builds a two-way copy. newRule targets the selected entry, with evidences of value 1
        /// from the source entry. newRuleCopy targets the source entry, with evidences of value 0
        /// from the selected entry, links back to newRule through isDuplicatedTwoWayCopy and marks
        /// the source entry hasRule. The mirror receives the current rule count as a constructor
        /// argument, read before btnOK adds either rule.
        /// </summary>
        private void CreateCopyRule()
        {
            newRule.operand = Rule.OperandType.COPY;
            RptEntryWrapper rew = lbCopyEntries.SelectedItem as RptEntryWrapper;
            newRule.targetEntry = rew.re;
            newRule.MALE_RuleEvidences.Add(new RuleEvidence(SRExchange.SrExchange.GenderType.male, 1, mRptE));
            newRule.FEMALE_RuleEvidences.Add(new RuleEvidence(SRExchange.SrExchange.GenderType.female, 1, mRptE));

            newRuleCopy =new Rule(mRptE.srExch.iniFile, mRptE.srExch.rules.Count, mRptE.srExch);
            // The mirror takes the same ruleSection as the original.
            newRuleCopy.ruleSection = newRule.ruleSection;
            newRuleCopy.operand = Rule.OperandType.COPY;
            newRuleCopy.targetEntry = mRptE;
            newRuleCopy.targetEntry.hasRule = true;
            newRuleCopy.MALE_RuleEvidences.Add(new RuleEvidence(SRExchange.SrExchange.GenderType.male, 0, rew.re));
            newRuleCopy.FEMALE_RuleEvidences.Add(new RuleEvidence(SRExchange.SrExchange.GenderType.female, 0, rew.re));
            newRuleCopy.isDuplicatedTwoWayCopy = this.newRule;
        }

        /// <summary>
        /// Sets the operand from the radio buttons, targets the selected entry and attaches
        /// evidences whose ranges are parsed from the text boxes. validRanges returns null for text
        /// it rejects, and that ends the method at that point.
        /// </summary>
        private void CreateNonCopyRule()
        {
            RptEntryWrapper rew;
            RuleEvidence re;
            List<Tuple<double, double>> rst;

            if (rbAND.IsChecked == true)
            {
                newRule.operand = Rule.OperandType.AND;
            }
            else if (rbEX.IsChecked == true)
            {
                newRule.operand = Rule.OperandType.EXCLUSIVE;
            }
            else if (rbNXAND.IsChecked == true)
            {
                newRule.operand = Rule.OperandType.NXAND;
            }
            else if (rbOR.IsChecked == true)
            {
                newRule.operand = Rule.OperandType.OR;
            }
            else
            {
                throw new Exception("unsupported rule operand");
            }

            rew = lbCopyEntries.SelectedItem as RptEntryWrapper;
            newRule.targetEntry = rew.re;

            re = new RuleEvidence(SRExchange.SrExchange.GenderType.male, 1, mRptE);
            newRule.MALE_RuleEvidences.Add(re);

            rst = RuleEvidenceWrapper.validRanges(txtEdit1.Text);
            if (rst == null) return;
            RuleEvidenceWrapper.ParseRanges(re.ruleRanges, rst);

            // With cb1 checked, the same RuleEvidence instance goes into both lists, so the female
            // side uses the male ranges.
            if (cb1.IsChecked.HasValue == true && cb1.IsChecked == true)
            {
                newRule.FEMALE_RuleEvidences.Add(re);
            }
            else
            {
                RuleEvidence femaleEvidence = new RuleEvidence(SRExchange.SrExchange.GenderType.female, 1, mRptE);
                newRule.FEMALE_RuleEvidences.Add(femaleEvidence);

                rst = RuleEvidenceWrapper.validRanges(txtEdit2.Text);
                if (rst == null) return;
                RuleEvidenceWrapper.ParseRanges(femaleEvidence.ruleRanges, rst);
            }
        }

        /// <summary>
        /// Selects the section a rule belongs to: for a COPY rule, the section of its first male
        /// evidence's source entry; otherwise, the section of its target entry. First throws
        /// InvalidOperationException when no listed section matches.
        /// </summary>
        private void SetSelectedSection(RuleWrapper rw)
        {
            List<SectionWrapper> sws = (from o in lbCopySections.Items.Cast<SectionWrapper>() select o).ToList();
            SectionWrapper sw = null;
            lbCopySections.SelectedItem = null;

            if (rw.rule.operand == Rule.OperandType.COPY)
            {
                sw = sws.Where(swo => swo.sxn == rw.rule.MALE_RuleEvidences[0].sourceEntry.realSection).First();
            }
            else
            {
                sw = sws.Where(swo => swo.sxn == rw.rule.targetEntry.realSection).First();
            }

            lbCopySections.SelectedItem = sw;
        }

        /// <summary>
        /// Nothing happens when the selection was cleared; otherwise the entry list is rebuilt for
        /// the newly added section.
        /// </summary>
        private void lbCopySections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbCopySections.SelectedItem == null) return;
            lbCopySections.ScrollIntoView(lbCopySections.SelectedItem);
            SectionWrapper sw = e.AddedItems[0] as SectionWrapper;
            InsertCopyEntries(sw);
        }

        /// <summary>
        /// Rebuilds lbCopyEntries for a section: copy mode offers only inputbox entries, and the
        /// other modes offer every entry in rptAllEntries. The SelectionChanged handler is detached
        /// while the list is cleared and refilled, then attached again, so the rebuild does not
        /// call it.
        /// </summary>
        private void InsertCopyEntries(SectionWrapper sw)
        {
            RptEntryWrapper rew = null;
            lbCopyEntries.SelectedItem = null;

            lbCopyEntries.Items.Clear();
            lbCopyEntries.SelectionChanged -= lbCopyEntries_SelectionChanged;
            {
                if (rbCOPY.IsChecked == true)
                {
                    foreach (RptEntry re in sw.sxn.rptAllEntries.Where(rret => rret.controlType == RptEntry.ControlType.inputbox))
                    {
                        rew = new RptEntryWrapper(re);
                        lbCopyEntries.Items.Add(rew);
                    }
                }
                else
                {
                    foreach (RptEntry re in sw.sxn.rptAllEntries)
                    {
                        rew = new RptEntryWrapper(re);
                        lbCopyEntries.Items.Add(rew);
                    }
                }
            }
            lbCopyEntries.SelectionChanged += lbCopyEntries_SelectionChanged;
        }

        private void lbCopyEntries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbCopyEntries.SelectedItem != null)
                lbCopyEntries.ScrollIntoView(lbCopyEntries.SelectedItem);
        }

        /// <summary>
        /// Handles both states of rbCOPY: copy mode disables the evidence controls and leaving it
        /// enables them. The entry list is then rebuilt so its filter matches the mode.
        /// </summary>
        private void rbCOPY_Checked(object sender, RoutedEventArgs e)
        {
            if (rbCOPY.IsChecked == true)
            {
                lblMev.IsEnabled = false;
                cb1.IsEnabled = false;
                dock1.IsEnabled = false;
                dock2.IsEnabled = false;
            }
            else if (rbCOPY.IsChecked == false)
            {
                lblMev.IsEnabled = true;
                cb1.IsEnabled = true;
                dock1.IsEnabled = true;
                dock2.IsEnabled = true;
            }
            if (lbCopySections.SelectedItem == null) return;
            SectionWrapper sw = lbCopySections.SelectedItem as SectionWrapper;
            InsertCopyEntries(sw);

        }

        /// <summary>
        /// Typing a female range unchecks cb1, so the female evidence is parsed from txtEdit2
        /// instead of being shared with the male one.
        /// </summary>
        private void txtEdit2_KeyDown(object sender, KeyEventArgs e)
        {
            cb1.IsChecked = false;
        }

        /// <summary>
        /// Exclusive mode needs no section, entry or ranges, so those controls are disabled and
        /// both lists are dimmed to half opacity; unchecking restores them.
        /// </summary>
        private void rbEX_Checked(object sender, RoutedEventArgs e)
        {
            if (rbEX.IsChecked == true)
            {
                lbCopySections.IsEnabled = false;
                lbCopySections.Opacity = .5;
                lbCopyEntries.IsEnabled = false;
                lbCopyEntries.Opacity = .5;
                lblMev.IsEnabled = false;
                cb1.IsEnabled = false;
                dock1.IsEnabled = false;
                dock2.IsEnabled = false;
            }
            else if (rbEX.IsChecked == false)
            {
                lbCopySections.IsEnabled = true;
                lbCopyEntries.IsEnabled = true;
                lbCopySections.Opacity = 1;
                lbCopyEntries.Opacity = 1;
                lblMev.IsEnabled = true;
                cb1.IsEnabled = true;
                dock1.IsEnabled = true;
                dock2.IsEnabled = true;
            }

        }

    }

}
