/*
 * Lists the entries of every measurement section as checkable rows and, on Save, turns the check
 * marks into copy rules for a chosen group. The constructor builds one RptEntryProcWrapper per
 * non-blank entry, carrying the entry's rule when it has an enabled COPY rule applied; those rows
 * start checked. Save reads the wrappers, adds copied entries and rules to the shared SrExchange,
 * removes rules of unchecked rows, and saves the section view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SRExchange;

namespace ObleRix
{
    /// <summary>
    /// Interaction logic for frmSelectMeasurements.xaml
    /// </summary>
    public partial class frmSelectMeasurements : Window
    {
        private SrExchange srxIn;
        public bool isChanged = false;
        private List<RptEntryProcWrapper> rptEWrapper;
        private RptGroup currentGroup;

        
        public frmSelectMeasurements()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Entries are gathered across all groups of all measurement sections, in section order and
        /// then group order. currentGroup is remembered as the target for copies made on Save.
        /// </summary>
        public frmSelectMeasurements(SrExchange srx, RptGroup curGroup) : this()
        {
            srxIn = srx;
            IEnumerable<RptSection> currentSxn = srx.rptSections.Where(x => x.secType == RptSection.SectType.measurment);
            if (currentSxn == null)
                return;
            
            List< RptEntry> lstOfAllEntries = currentSxn.SelectMany(rptS => rptS.rptGroups).SelectMany(rptG => rptG.GetMyRptEntries()).ToList();

            currentGroup = curGroup;

            rptEWrapper = new List<RptEntryProcWrapper>();
            foreach (RptEntry rptE in lstOfAllEntries)
            {
                if (rptE.controlType == RptEntry.ControlType.blank)
                    continue;

                // An entry with an applied rule is listed only when its rule is enabled and its
                // operand is COPY; other applied rules drop the entry from the list. Both branches
                // below produce a checked row. The two-argument constructor is picked over the one
                // with the optional flag and sets selected to true, and the other call passes true
                // directly.
                if (rptE.hasRule && rptE.isRuleApplied)
                {
                    Rule rule = rptE.GetRule(default(Rule.OperandType));
                    if (rule.enabled)
                    {
                        if (rule.operand == Rule.OperandType.COPY)
                        {
                            if (rule.MALE_RuleEvidences.Count() > 0)
                            {
                                RptEntry targetE = rule.targetEntry;
                                RptEntry sourceE = rule.MALE_RuleEvidences[0].sourceEntry;
                                if (sourceE.rptGroup.groupSection.secType == RptSection.SectType.measurment &&
                                    sourceE.rptGroup == curGroup)
                                    rptEWrapper.Add(new RptEntryProcWrapper(rptE, rule, true));
                                else
                                    rptEWrapper.Add(new RptEntryProcWrapper(rptE, rule)); 
                            }
                            else
                                rptEWrapper.Add(new RptEntryProcWrapper(rptE, rule));
                        }
                    }  
                }
                else
                {
                    BindingList<Rule> lstRules = rptE.GetTriggeredRules();
                    if (lstRules != null && lstRules.Count > 0)
                    {
                        foreach(Rule rule in lstRules)
                        {
                            if (rule != null)
                            {
                                Rule.OperandType opType = rule.operand;
                            }
                        }
                        // Entries without an applied rule always become unchecked rows with no
                        // rule, whether or not they trigger rules.
                        rptEWrapper.Add(new RptEntryProcWrapper(rptE)); 
                    }
                    else
                        rptEWrapper.Add(new RptEntryProcWrapper(rptE));
                }
            }
            lbMeasurement.ItemsSource = rptEWrapper;
            lbMeasurement.DataContext = rptEWrapper;
        }

        /// <summary>
        /// Every checked row without a rule adds a copy to currentGroup and a rule linking the source
        /// entry to the copy. Rows checked on load keep their existing rule. Unchecked rows drop their rule when it is
        /// present. Rows with a null rule are left alone.
        /// </summary>
        private void btnsave_Click(object sender, RoutedEventArgs e)
        {
            if (rptEWrapper != null)
            {
                // isChanged is set whenever the list exists, whether or not any row changed.
                isChanged = true;
                foreach (RptEntryProcWrapper wrapper in rptEWrapper)
                {
                    if (wrapper.selected && wrapper.rule == null)
                    {
                        // The new entry is created in currentGroup with the source's entry type
                        // and then filled from the source by CopyEntry and the menuString copy.
                        RptEntry newE = currentGroup.AddEntry(wrapper.rptE.entryType, false);
                        newE.CopyEntry(wrapper.rptE);
                        newE.menuString = wrapper.rptE.menuString;
                        Rule newRule = new Rule(wrapper.rptE, newE, srxIn);
                        srxIn.rules.Add(newRule);
                    }
                    else if (!wrapper.selected)
                    {
                        // Rows built without a rule carry a null rule, so only rows listed with a
                        // COPY rule have a rule to remove here.
                        if (srxIn.rules.Contains(wrapper.rule))
                        {
                            srxIn.rules.Remove(wrapper.rule);
                        }
                    }
                }
                srxIn.saveSectionView();
            }
            Close();
        }

        private void btnclose_Click(object sender, RoutedEventArgs e)
        {
            isChanged = false;
            Close();
        }
    }
}
