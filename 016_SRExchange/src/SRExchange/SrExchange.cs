/*
 * Models report rules that are read from and written back to INI sections named RULEnn, where each
 * key (001, 002, …) holds one pipe-delimited record: field 2 is the enabled flag, field 4 the
 * record kind (OPERAND, ACTION, MEVIDENCEnn or FEVIDENCEnn) and field 5 its value or entry
 * reference. A Rule gathers per-gender RuleEvidence lists, each tying a source entry to numbered
 * RuleRange value windows. Execute picks the list for srExchange.gender, matches each source's
 * input value against its ranges, and then either selects outcomes on the target entry or copies
 * the value into it. EXCLUSIVE rules instead subscribe to PropertyChanged on their entries so that
 * selecting one deselects the others. The settings classes at the end are flag holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace SRExchange
{
    public class Rule
    {
        /// <summary>
        /// Backing field for enabled; SetEnabled writes a partner rule's copy of this field
        /// directly, so the partner raises no dirty flag or event and no recursion occurs.
        /// </summary>
        private bool _enabled;
        /// <summary>
        /// ANY is the default value, so it means the operand is still unset; the INI constructor
        /// asserts that an OPERAND record replaced it.
        /// </summary>
        public enum OperandType
        { ANY, OR, AND, COPY, EXCLUSIVE, NXAND };

        public OperandType operand { get; set; }
        /// <summary>
        /// One evidence list per gender; Execute and HasRuleTrigger read MALE_RuleEvidences when
        /// srExchange.gender is male and FEMALE_RuleEvidences otherwise, while Save writes both
        /// lists.
        /// </summary>
        public BindingList<RuleEvidence> MALE_RuleEvidences;
        public BindingList<RuleEvidence> FEMALE_RuleEvidences;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                SetEnabled(value);
            }
        }

        /// <summary>
        /// Keeps a two-way copy pair in step. If this rule is the duplicate, the rule it points to
        /// is updated; if this is a COPY rule, the first rule whose isDuplicatedTwoWayCopy points
        /// back here is updated. Only this rule marks srExchange dirty and raises "enableRule", and
        /// only when the value actually changes and a target exists.
        /// </summary>
        private void SetEnabled(bool value)
        {
            if (isDuplicatedTwoWayCopy != null)
            {
                isDuplicatedTwoWayCopy._enabled = value;
            }
            else if (operand == OperandType.COPY)
            {
                Rule duplicateBiCopy = srExchange.rules.ToList().Find(r => r.isDuplicatedTwoWayCopy == this);
                if (duplicateBiCopy != null)
                {
                    duplicateBiCopy._enabled = value;
                }
            }

            bool bCheckDirty = (_enabled != value);
            _enabled = value;
            if (bCheckDirty && targetEntry != null)
            {
                srExchange.SetDirty();
                targetEntry.RaiseEvent("enableRule");
            }
        }
        private Ini iniFile;
        private SrExchange srExchange;
        public RptEntry targetEntry { get; set; }
        internal string myRemarks;
        internal string ruleSection { get; set; }
        internal bool passed { get; set; }
        /// <summary>
        /// Non-null marks this rule as the inverted duplicate of the rule it references; Save
        /// writes nothing for such a rule, and SetEnabled mirrors its flag to the referenced rule.
        /// </summary>
        internal Rule isDuplicatedTwoWayCopy { get; set; }

        /// <summary>
        /// Reads keys 001, 002, … from the section in order and stops at the first missing or empty
        /// value. Every record must split into at least six fields, because fields 4 and 5 are
        /// indexed without a check. Evidence records must come before the ACTION record, because
        /// the COPY type check reads the first male evidence.
        /// </summary>
        public Rule(Ini iniFile_in, int ruleIdx , SrExchange srExchange_in)
        {
            MALE_RuleEvidences = new BindingList<RuleEvidence>();
            FEMALE_RuleEvidences = new BindingList<RuleEvidence>();

            srExchange = srExchange_in;
            iniFile = iniFile_in;

            _enabled = true;
            passed = false;
            isDuplicatedTwoWayCopy = null;

            // For example, ruleIdx 3 gives "RULE03"; D2 only pads, so 123 gives "RULE123".
            ruleSection = string.Format("RULE{0:D2}", ruleIdx);
            string ruleEntrykey = "";
            string ruleEntryValue = "";
            int myIter = 1;
            List<RptEntry> exclusives = new List<RptEntry>();
            do
            {
                ruleEntrykey = string.Format("{0:D3}", myIter++);
                ruleEntryValue = iniFile.GetValue(ruleEntrykey, ruleSection);
                if (string.IsNullOrEmpty(ruleEntryValue))
                    break;

                string[] myLayoutFields = ruleEntryValue.Split('|');

                // An unrecognized operand word leaves the operand unchanged (ANY on the first
                // OPERAND record), and the Assert reports it.
                if (myLayoutFields[4] == "OPERAND")
                {
                    if (myLayoutFields[5] == "OR") this.operand = OperandType.OR;
                    else if (myLayoutFields[5] == "AND") this.operand = OperandType.AND;
                    else if (myLayoutFields[5] == "NXAND") this.operand = OperandType.NXAND;
                    else if (myLayoutFields[5] == "COPY") this.operand = OperandType.COPY;
                    else if (myLayoutFields[5] == "EXCLUSIVE") this.operand = OperandType.EXCLUSIVE;

                    srExchange.Assert(this.operand != OperandType.ANY,
                        string.Format("[{0}] unrecognized RULE OPERAND '{1}'", ruleSection, myLayoutFields[5]));

                    // "T" in field 2 loads the rule disabled; Save writes "T" or "U" in the same
                    // position.
                    if (myLayoutFields[2] == "T") this._enabled = false;
                }
                else if (myLayoutFields[4] == "ACTION")
                {
                    // A failed lookup leaves targetEntry null, and Execute then always returns
                    // false.
                    this.targetEntry = srExchange.GetRptEntry(myLayoutFields[5]);
                    srExchange.Assert(this.targetEntry != null, 
                        string.Format("[{0}] has an invalid target entry index |{1}|", ruleSection, myLayoutFields[5]));

                    if (this.targetEntry != null)
                    {
                        this.targetEntry.hasRule = true;
                        if (this.operand == OperandType.COPY)
                        {
                            RptEntry sourceEntry = this.MALE_RuleEvidences?.FirstOrDefault()?.sourceEntry;
                            // Passes when source and target types are equal or neither is CAL.
                            // With no male evidence the source is null, so the check fails only
                            // when the target is CAL.
                            srExchange.Assert((sourceEntry?.entryType == this.targetEntry.entryType) || ((sourceEntry?.entryType != RptEntry.EntryType.CAL) && (this.targetEntry.entryType != RptEntry.EntryType.CAL)),
                                string.Format("[{0}] COPY source and target entries have different entry types.", ruleSection));
                        }
                    }

                    // The exclusives list gathers the target and every evidence source once each,
                    // so the handler is attached once per entry below.
                    if (this.operand == OperandType.EXCLUSIVE && this.targetEntry != null &&
                        !exclusives.Exists(s => s == this.targetEntry))
                    {
                        exclusives.Add(this.targetEntry);
                    }

                }
                else if (myLayoutFields[4].Contains("EVIDENCE"))
                {
                    // The first character chooses the gender and the last two characters the
                    // evidence number; "FEVIDENCE03" gives female and 3. Any other first character
                    // leaves gender unknown, so the evidence is built but added to neither list.
                    SrExchange.GenderType gender = SrExchange.GenderType.unknown;
                    if (myLayoutFields[4].First() == 'M') gender = SrExchange.GenderType.male;
                    else if (myLayoutFields[4].First() == 'F') gender = SrExchange.GenderType.female;
                    string numPos = myLayoutFields[4].Substring(myLayoutFields[4].Length - 2);
                    RptEntry sourceEntry = this.srExchange.GetRptEntry(myLayoutFields[5]);
                    srExchange.Assert(sourceEntry != null,
                        string.Format("[{0}] unrecognized entry in key '{1}'", ruleSection, ruleEntrykey));
                    // Inside a do-while, continue jumps to the loop test, and since the value is
                    // non-empty, reading goes on with the next key.
                    if (sourceEntry == null) continue;
                    if (sourceEntry.srExch.designerMode) sourceEntry.hasRule = true;
                    RuleEvidence ruleEvidence = new RuleEvidence(gender, Convert.ToInt32(numPos), sourceEntry);
                    // Range fields start at field 8 and rangeIdx is i - 7, so field 8 is range 1.
                    // Empty fields are skipped but still use up their index, so field 10 is still
                    // range 3. "2.5^4" gives [2.5, 4]. "3" keeps end as NaN, which InRange treats
                    // as an exact match. A part that fails to parse becomes 0, because TryParse
                    // sets its out value to 0 on failure.
                    for (int i = 8; i < myLayoutFields.Count(); ++i)
                    {
                        if (!string.IsNullOrEmpty(myLayoutFields[i]))
                        {
                            string[] bounds = myLayoutFields[i].Split('^');
                            double start = 0, end = Double.NaN;
                            Double.TryParse(bounds[0], out start); 
                            if (bounds.Length > 1)
                            {   Double.TryParse(bounds[1], out end);    }
                            RuleRange ruleRange = new RuleRange(start, end, i - 7);
                            ruleEvidence.ruleRanges.Add(ruleRange);
                        }
                    }
                    if (gender == SrExchange.GenderType.male) MALE_RuleEvidences.Add(ruleEvidence);
                    else if (gender == SrExchange.GenderType.female) FEMALE_RuleEvidences.Add(ruleEvidence);

                    if (this.operand == OperandType.EXCLUSIVE && ruleEvidence.sourceEntry != null &&
                        !exclusives.Exists(s => s == ruleEvidence.sourceEntry))
                    {
                        exclusives.Add(ruleEvidence.sourceEntry);
                    }
                }
                else
                {   srExchange.Assert(false, 
                        string.Format("[{0}] unrecognized RULE semantic in key '{1}'", ruleSection, ruleEntrykey));   }

            } while (!string.IsNullOrEmpty(ruleEntryValue));

            // For EXCLUSIVE rules, hasRule is cleared on every involved entry (undoing the flags
            // set above), and this rule listens for their property changes instead.
            if (operand == OperandType.EXCLUSIVE)
            {
                foreach (var rptEntry in exclusives)
                {
                    rptEntry.hasRule = false;
                    rptEntry.PropertyChanged += new PropertyChangedEventHandler(sourceEntry_PropertyChanged);
                }
            }

            myRemarks = iniFile.GetRemarks(ruleSection);
        }

        /// <summary>
        /// Builds a two-way COPY rule in designer mode: the chained constructor makes rptSource the
        /// target, and one male and one female evidence, each numbered 1, take reTarget as their
        /// source. The rule starts enabled, overriding the chained constructor's disabled default.
        /// </summary>
        public Rule(RptEntry reTarget, RptEntry rptSource, SrExchange srExchange_in)
            : this(rptSource, srExchange_in)
        {
            if (!srExchange_in.designerMode) return;

            _enabled = true;
            operand = OperandType.COPY;
            RuleEvidence maleRuleEvidence = new RuleEvidence(SrExchange.GenderType.male, 1, reTarget);
            maleRuleEvidence.sourceEntry = reTarget;
            MALE_RuleEvidences.Add(maleRuleEvidence);
            RuleEvidence femaleRuleEvidence = new RuleEvidence(SrExchange.GenderType.female, 1, reTarget);
            femaleRuleEvidence.sourceEntry = reTarget;
            FEMALE_RuleEvidences.Add(femaleRuleEvidence);
        }

       
        /// <summary>
        /// Designer-mode constructor for a new empty rule. Outside designer mode it returns before
        /// setting anything, leaving the evidence lists and srExchange null. The section number is
        /// one past the current rule count: with 4 rules it becomes "RULE05".
        /// </summary>
        public Rule(RptEntry rptSource, SrExchange srExchange_in)
        {
            if (!srExchange_in.designerMode) return;

            MALE_RuleEvidences = new BindingList<RuleEvidence>();
            FEMALE_RuleEvidences = new BindingList<RuleEvidence>();

            srExchange = srExchange_in;
            iniFile = srExchange.iniFile;

            _enabled = false;       // always create a disabled rule
            passed = false;
            isDuplicatedTwoWayCopy = null;

            int ruleCount = this.srExchange.rules.Count();
            ruleSection = string.Format("RULE{0:D2}", ruleCount + 1);
            this.targetEntry = rptSource;
            this.targetEntry.hasRule = true;
            rptSource.hasRule = true;
        }

        /// <summary>
        /// Reacts only when an entry is selected and its "selected" or "rptText" property changes.
        /// It collects this rule's target and current-gender evidence sources, then deselects each
        /// of them other than the sender. An entry of a different type is deselected outright.
        /// Between two BRO entries, only the sub-entries whose menuString matches a selected
        /// sub-entry of the sender, ignoring case, are cleared. This work is repeated once for each
        /// EXCLUSIVE rule in srExchange.rules, each time over this rule's own entries.
        /// </summary>
        private void sourceEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RptEntry currentRptEntry = (RptEntry)sender;
            if (!currentRptEntry.selected) return;

            if (e.PropertyName == "selected" || e.PropertyName == "rptText") 
            {
                List<Rule> exclusiveRules = srExchange.rules.ToList().FindAll(r => r.operand == OperandType.EXCLUSIVE);
                foreach (var rule in exclusiveRules)
                {
                    BindingList<RuleEvidence> rules = this.FEMALE_RuleEvidences;
                    if (srExchange.gender == SrExchange.GenderType.male) rules = this.MALE_RuleEvidences;
                    List<RptEntry> exclusiveEntries = new List<RptEntry>();
                    if (this.targetEntry != null && !exclusiveEntries.Exists(s => s == this.targetEntry))
                    {
                        exclusiveEntries.Add(this.targetEntry);
                    }

                    foreach (var re in rules)
                    {
                        if (re.sourceEntry != null && !exclusiveEntries.Exists(s => s == re.sourceEntry))
                        {
                            exclusiveEntries.Add(re.sourceEntry);
                        }
                    }

                    foreach (var ree in exclusiveEntries)
                    {
                        if (currentRptEntry != ree)
                        {
                            if (currentRptEntry.entryType != ree.entryType)
                            {
                                ree.SetSelected(false, true);
                            }
                            else 
                            {
                                if (currentRptEntry.entryType == RptEntry.EntryType.BRO)
                                {
                                    List<RptSubEntry> rptSubEnts = currentRptEntry.rptSubEntries.ToList().FindAll(subEnt => subEnt.selected);
                                    foreach (var rptSubEnt in rptSubEnts)
                                    {
                                        RptSubEntry rptSubExcludedEnt = ree.rptSubEntries.FirstOrDefault(subEnt => 
                                            subEnt.menuString.Equals(rptSubEnt.menuString, StringComparison.CurrentCultureIgnoreCase));
                                        if (rptSubExcludedEnt != null && rptSubExcludedEnt.selected)
                                        {
                                            rptSubExcludedEnt.selected = false;
                                        }
                                    }
                                }
                                else
                                {
                                    ree.SetSelected(false, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether rptEntry is a source of any evidence in this rule; the target entry is
        /// not checked. By default only the current gender's list is searched; with
        /// checkAllGenders, both lists are searched.
        /// </summary>
        public bool HasRuleTrigger(RptEntry rptEntry, bool checkAllGenders = false)
        {
            bool result = false;
            
            if (checkAllGenders)
            {
                if (this.FEMALE_RuleEvidences.ToList().Exists(re => re.sourceEntry == rptEntry))
                {   result = true;    }
                else if (this.MALE_RuleEvidences.ToList().Exists(re => re.sourceEntry == rptEntry))
                {   result = true;    }
            }
            else
            {
                BindingList<RuleEvidence> rules = this.FEMALE_RuleEvidences;
                if (srExchange.gender == SrExchange.GenderType.male) rules = this.MALE_RuleEvidences;
                if (rules.ToList().Exists(re => re.sourceEntry == rptEntry)) result = true;
            }

            return result;
        }

        /// <summary>
        /// Evaluates the rule for the current gender and returns whether it passed, updating passed
        /// and the target entry's selection. A disabled rule or one with no target returns false
        /// and touches nothing.
        /// </summary>
        public bool Execute()
        {
            if (targetEntry == null || !this.enabled) return false;

            BindingList<RuleEvidence> ruleEvidences = this.FEMALE_RuleEvidences;
            if (srExchange.gender == SrExchange.GenderType.male) ruleEvidences = this.MALE_RuleEvidences;

            // A BDR target with list items is the only inputbox target that may take a selection
            // outcome; other inputbox targets fail the Assert below.
            bool isMalFemInputBox = (targetEntry.entryType == RptEntry.EntryType.BDR && targetEntry.listItems != null);
            int ANDruleSelect = 0;
            List<int> NXANDruleSelect = null;
            
            foreach (var myEvidence in ruleEvidences)
            {
                // COPY uses only the first evidence and returns true in the first pass. An
                // inputbox target gets the source's value only when the two differ, and a
                // calculated target just raises "isRuleApplied". A COPY rule with no evidences
                // skips the loop and ends in the failure path below.
                if (this.operand == OperandType.COPY)
                {
                    srExchange.Assert(targetEntry.controlType == RptEntry.ControlType.inputbox || targetEntry.controlType == RptEntry.ControlType.calculated,
                        string.Format("[{0}] has an invalid COPY operand to [{1}]->[{2}] {3} entry", 
                        ruleSection, targetEntry.realSection.section, targetEntry.entryID, targetEntry.entryType));
                    if (targetEntry.controlType == RptEntry.ControlType.inputbox)
                    {
                        passed = true;
                        if (targetEntry.inputValue != myEvidence.sourceEntry.inputValue)
                        {
                            targetEntry.SetValue(myEvidence.sourceEntry.inputValue);
                            targetEntry.RaiseEvent("isRuleApplied");
                        }
                    }
                    else if (targetEntry.controlType == RptEntry.ControlType.calculated)
                    {
                        passed = true;
                        targetEntry.RaiseEvent("isRuleApplied");
                    }
                    return true;
                }
                
                srExchange.Assert(isMalFemInputBox || targetEntry.controlType != RptEntry.ControlType.inputbox,
                    string.Format("[{0}] has a target entry |{1}^{2}| with invalid type {3}", 
                    ruleSection, targetEntry.realSection.SectionID, targetEntry.entryID, targetEntry.entryType));

                int myRuleSelect = 0;
                // Null when the source has no value or no range matches; when several ranges
                // match, the first in list order decides the outcome.
                List<int> myRuleRanges = myEvidence.GetRangeIdxCollection();
                if (myRuleRanges != null)
                {
                    myRuleSelect = myRuleRanges[0]; // if there are multiple matching ruleRanges, the first collection item is the Rules-selected outcome
                }
                // A missing value or no match clears the target. AND and NXAND then fail at once.
                // OR goes on to the next evidence, so an earlier evidence may clear the target
                // before a later one selects it.
                if (myRuleSelect == 0 || myEvidence.sourceEntry._inputValue == null)
                {
                    this.passed = false;
                    targetEntry.SetSelected(false, false);
                    targetEntry.RaiseEvent("isRuleApplied");

                    if (this.operand == OperandType.AND || this.operand == OperandType.NXAND)
                    {
                        return false;
                    }
                }
                if (myRuleSelect > 0)
                {
                    // OR: the first evidence that matches wins, and its first matching range index
                    // is selected.
                    if (this.operand == OperandType.OR)
                    {
                        passed = true;
                        targetEntry.SetSelected(myRuleSelect, true, false);
                        targetEntry.RaiseEvent("isRuleApplied");
                        return true;
                    }
                    else if (this.operand == OperandType.AND)
                    {
                        // AND: every evidence must give the same first range index. For example, 2
                        // and 2 select outcome 2 after the loop, while 2 and then 3 fail here.
                        if (ANDruleSelect == 0)
                        {
                            ANDruleSelect = myRuleSelect;
                            continue;
                        }
                        if (ANDruleSelect == myRuleSelect) continue;

                        this.passed = false;
                        targetEntry.SetSelected(false, false);
                        targetEntry.RaiseEvent("isRuleApplied");
                        return false;
                    }
                    else if (this.operand == OperandType.NXAND)
                    {
                        if (myRuleRanges == null | myRuleRanges.Count() == 0)
                        {
                            this.passed = false;
                            targetEntry.SetSelected(false, false);
                            targetEntry.RaiseEvent("isRuleApplied");
                            return false;
                        }
                        // NXAND keeps only the range indexes matched by every evidence: {1,3}
                        // followed by {3,4} leaves {3}, and each remaining index is selected after
                        // the loop.
                        if (NXANDruleSelect == null)
                        {
                            NXANDruleSelect = myRuleRanges;
                        }
                        else
                        {   List<int> newNXAND = new List<int>();
                            foreach (var idx in NXANDruleSelect)
                            {   if (myRuleRanges.Contains(idx))
                                {   newNXAND.Add(idx);  }
                            }
                            NXANDruleSelect = newNXAND;
                        }
                    }
                }
            }

            if (this.operand == OperandType.AND && ANDruleSelect > 0)
            {
                passed = true;
                targetEntry.SetSelected(ANDruleSelect, true, false);
                targetEntry.RaiseEvent("isRuleApplied");
                return true;
            }
            else if (this.operand == OperandType.NXAND && NXANDruleSelect != null && NXANDruleSelect.Count() > 0)
            {
                passed = true;
                foreach (var idx in NXANDruleSelect)
                {   targetEntry.SetSelected(idx, true, false);  }
                targetEntry.RaiseEvent("isRuleApplied");
                return true;
            }

            // Fallback for every case that did not pass, including an empty NXAND intersection, an
            // AND rule with no evidences, and operands with no branch above, such as EXCLUSIVE.
            passed = false;
            targetEntry.SetSelected(false, true);
            targetEntry.RaiseEvent("isRuleApplied");
            if (srExchange.SSettings.reqFNDG)
            {
                targetEntry.RaiseEvent("isMandatoryNotInConclusion");
            }

            return false;
        }

        /// <summary>
        /// Without extended, only key 001 (operand and enabled flag) is rewritten. With extended,
        /// the section is cleared and rebuilt: 001 holds the operand, evidences follow with male
        /// and female alternating per number (002 M1, 003 F1, 004 M2, 005 F2 …), and ACTION comes
        /// last. This keeps evidence ahead of ACTION, as the constructor's COPY check needs.
        /// </summary>
        public void Save(bool extended = false)
        {
            if (isDuplicatedTwoWayCopy != null) return;         // Save single RPTCOPY from the source entry to the target only, do not save the inverted duplicate
            if (extended)
            {   iniFile.CleanSection(ruleSection);  }

            // Save the RULE OPERAND
            string ruleInitValue = "BRM|O|";
            if (this.enabled) ruleInitValue += "U";
            else ruleInitValue += "T";
            ruleInitValue += "|L|OPERAND|";
            if (operand == OperandType.OR) ruleInitValue += "OR";
            else if (operand == OperandType.AND) ruleInitValue += "AND";
            else if (operand == OperandType.NXAND) ruleInitValue += "NXAND";
            else if (operand == OperandType.COPY) ruleInitValue += "COPY";
            else if (operand == OperandType.EXCLUSIVE) ruleInitValue += "EXCLUSIVE";
            // Closing fields of the OPERAND record; the constructor reads only fields 2, 4 and 5
            // of it.
            ruleInitValue += "|0|0|";
            iniFile.WriteValue("001", ruleSection, ruleInitValue);

            if (extended)
            {
                srExchange.Assert(this.FEMALE_RuleEvidences.Count() == this.MALE_RuleEvidences.Count(), string.Format("MALE and FEMALE Rule evidence counts are not match for {0}", ruleSection));
                int iterKey = 2;
                string iterEntryKey = null;
                // Loops to the longer list, so if the counts differ after the Assert, the extra
                // evidences are still written and the key numbers are no longer paired.
                for (int idx = 1; idx <= Math.Max(this.FEMALE_RuleEvidences.Count(), this.MALE_RuleEvidences.Count()); ++idx)
                {
                    RuleEvidence ruleEvidence = null;
                    if (idx - 1 < this.MALE_RuleEvidences.Count())
                    {
                        ruleEvidence = this.MALE_RuleEvidences.ElementAt(idx - 1);

                        // Save the MALE RULE EVIDENCE
                        ruleInitValue = string.Format("BRM|O|U|L|MEVIDENCE{0:D2}|", idx);
                        ruleInitValue += SrExchange.GetRptEntryString(ruleEvidence.sourceEntry);
                        ruleInitValue += "||" + ruleEvidence.ruleRanges.Count().ToString() + "|";
                        foreach (var range in ruleEvidence.ruleRanges)
                        {
                            // "#0.0###" keeps at least one and at most four decimals: 3 gives
                            // "3.0", 2.5 gives "2.5" and 0.123456 gives "0.1235". A NaN end writes
                            // no "^" part, so on reload the range is again an exact match.
                            ruleInitValue += range.start.ToString("#0.0###");
                            if (!Double.IsNaN(range.end))   ruleInitValue += "^" + range.end.ToString("#0.0###");
                            ruleInitValue += "|";
                        }
                        iterEntryKey = string.Format("{0:D3}", iterKey++);
                        iniFile.WriteValue(iterEntryKey, ruleSection, ruleInitValue);
                    }

                    if (idx - 1 < this.FEMALE_RuleEvidences.Count())
                    {
                        ruleEvidence = this.FEMALE_RuleEvidences.ElementAt(idx - 1);

                        // Save the FEMALE RULE EVIDENCE
                        ruleInitValue = string.Format("BRM|O|U|L|FEVIDENCE{0:D2}|", idx);
                        ruleInitValue += SrExchange.GetRptEntryString(ruleEvidence.sourceEntry);
                        ruleInitValue += "||" + ruleEvidence.ruleRanges.Count().ToString() + "|";
                        foreach (var range in ruleEvidence.ruleRanges)
                        {
                            ruleInitValue += range.start.ToString("#0.0###");
                            if (!Double.IsNaN(range.end)) ruleInitValue += "^" + range.end.ToString("#0.0###");
                            ruleInitValue += "|";
                        }
                        iterEntryKey = string.Format("{0:D3}", iterKey++);
                        iniFile.WriteValue(iterEntryKey, ruleSection, ruleInitValue);
                    }
                }

                // EXCLUSIVE rules are saved without an ACTION record, so on reload only their
                // evidence sources are gathered as exclusive entries.
                if (this.targetEntry != null && this.operand != OperandType.EXCLUSIVE)
                {
                    // Save the RULE ACTION
                    ruleInitValue = "BRM|O|U|L|ACTION|";
                    ruleInitValue += SrExchange.GetRptEntryString(targetEntry);
                    ruleInitValue += "|0|0|";
                    iterEntryKey = string.Format("{0:D3}", iterKey);
                    iniFile.WriteValue(iterEntryKey, ruleSection, ruleInitValue);
                }
            }
        }

        /// <summary>
        /// Returns the remarks cached at construction or by AddRemarks; DeleteRemarks removes them
        /// from the INI file but leaves this cache unchanged.
        /// </summary>
        public string GetRemarks()
        {
            return myRemarks;
        }

        public void DeleteRemarks()
        {
            iniFile.DeleteRemarks(this.ruleSection);
        }

        public void AddRemarks(string remarks)
        {
            // Writes to the INI file first, then updates the cached copy that GetRemarks returns.
            iniFile.AddRemarks(this.ruleSection, remarks);
            if (!string.Equals(myRemarks, remarks)) myRemarks = remarks;
        }


    }

    /// <summary>
    /// Ties one source entry, for one gender, to the numbered value ranges that pick outcomes on a
    /// rule's target.
    /// </summary>
    public class RuleEvidence
    {
        public SrExchange.GenderType gender;
        private int ruleIdx;
        public RptEntry sourceEntry;
        public BindingList<RuleRange> ruleRanges;

        public RuleEvidence(SrExchange.GenderType gender_in, int index, RptEntry sourceEntry_in)
        {
            gender = gender_in;
            ruleIdx = index;
            sourceEntry = sourceEntry_in;
            ruleRanges = new BindingList<RuleRange>();
        }

        /// <summary>
        /// Returns the rangeIdx of the first range containing the source's input value, or 0 when
        /// the value is null or no range matches.
        /// </summary>
        public int GetRangeIdx()
        {
            foreach (var range in ruleRanges)
            {
                if (sourceEntry._inputValue != null && range.InRange((double)(sourceEntry._inputValue)))
                {
                    return range.rangeIdx;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the indexes of all matching ranges in list order, or null rather than an empty
        /// list when nothing matches, so callers must check for null; Execute treats null as no
        /// outcome.
        /// </summary>
        public List<int>GetRangeIdxCollection()
        {
            List<int> rangeIdxs = null;
            foreach (var range in ruleRanges)
            {
                if (sourceEntry._inputValue != null && range.InRange((double)(sourceEntry._inputValue)))
                {
                    if (rangeIdxs == null)
                    {   rangeIdxs = new List<int>();    }
                    rangeIdxs.Add(range.rangeIdx);
                }
            }
            return rangeIdxs;
        }
    }

    /// <summary>
    /// One numbered value window; rangeIdx comes from the record's field position and is the
    /// outcome passed to SetSelected.
    /// </summary>
    public class RuleRange
    {
        public double start;
        public double end;
        public int rangeIdx;

        public RuleRange(double start_in, double end_in, int index)
        {
            start = start_in;
            end = end_in;
            rangeIdx = index;
        }

        /// <summary>
        /// With a NaN end the value must equal start exactly; otherwise both ends are inclusive.
        /// For [2, 5], 2 and 5 match but 5.01 does not, and a range with start above end never
        /// matches.
        /// </summary>
        public bool InRange(double inputValue)
        {
            if (double.IsNaN(end))
            {
                return start == inputValue;
            }
            return ((start <= inputValue && end >= inputValue) ? true : false);
        }
    }

    /// <summary>
    /// Flags for preview and print layout; the constructor is internal, and several setters are
    /// internal, so code outside the assembly can only read those values.
    /// </summary>
    public class PreviewPageSettings
    {
        internal PreviewPageSettings()
        { }
        public bool MultiLevelGroupPrint { get; set; }
        public bool MultiLevelCompact { get; set; }
        public bool IndentedProcedures { get; set; }
        public bool NumberedConclusions { get; set; }
        public bool ParagraphConclusions { get; set; }
        public bool SimpleConclusions { get; set; }
        public int showableEndHeaderRows { get; internal set; }
        /// <summary>
        /// True exactly when at least one end-header row can be shown.
        /// </summary>
        public bool hasTableEndHeader { get { return showableEndHeaderRows > 0; } }
        public int MixedOB { get; internal set; }
        public bool headerIncludesHWBSA { get; set; }
        public bool headerCC { get; set; }
        public bool showRefProvider { get; set; }
        public bool showAccesionNo { get; set; }
        public bool showOrderProvider { get; set; }
        public bool showCC { get; set; }
        public bool indiSentence { get; internal set; }
        public bool fullLineBreaks { get; internal set; }
        public bool Header3 { get; internal set; }
        public bool borderlessTable { get; set; }
        public bool headerlessTable { get; set; }
        public bool embedImages { get; internal set; }
        public bool flatFNDG { get; internal set; }
    }

    /// <summary>
    /// Application-wide option flags; reqFNDG makes a failed Rule.Execute also raise
    /// "isMandatoryNotInConclusion" on the target entry.
    /// </summary>
    public class SRISettings
    {
        internal SRISettings()
        { }
        public bool hasHideSpecs { get; internal set; }
        public bool showPreferences { get; internal set; }
        public bool AutoExpandFindingsGlobal { get; set; }
        public bool AutoCopyFindingsToConclusion = false;
        public bool EZIndications { get; internal set; }
        public bool EZFindings { get; internal set; }
        public bool ExportableTemplate { get; internal set; }
        public bool EditOrder { get; internal set; }
        public bool CopyPriors { get; internal set; }
        public bool reqMSMT { get; internal set; }
        public bool reqMSMT_Legacy { get; internal set; }
        public bool reqFNDG { get; internal set; }
        public bool findingSectionCopy { get; internal set; }
    }

    /// <summary>
    /// Preview option flags with a public constructor; obFlatMode is a plain public field and
    /// starts false.
    /// </summary>
    public class SRIPreviewSettings
    {   public SRIPreviewSettings()
        { }
        public bool hasSnippets { get; internal set; }
        public bool signUseTimestamp { get; internal set; }
        public bool ShowAcctNumber { get; set; }
        public bool EndoscopyImageEmbedding { get; set; }
        public bool sectionalView { get; internal set; }
        public bool groupMeasurements { get; internal set; }
        public bool obFlatMode = false;
    }
}
