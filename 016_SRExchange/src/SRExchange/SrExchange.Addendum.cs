using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using ZTable;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        ////////////////////////////////////////////////////////////////////
        // Compare two entries and generate an 'addendum' entry
        //
        // This routine builds the addendum for the OB state using the Today text object
        // addendumSect == the addendum section to which to add BRM entries
        // rptEnt == the today entry being added to the addendum
        // otherEnt == the yesterday entry
        //
        // By the time this function is called rptEnt and otherEnt are either the same
        // or different, so only one or the other may be null. 
        // addendumGrpLabel is Section-Group
        //
        // Create 3 groups - a group for ADDED info, a group for MODIFIED info, and a group for DELETED info.
        // If rptEnt == otherEnt we check the values for differences and if MODIFIED we add the BRM
        // entry to the MODIFIED group
        //
        // If rptEnt != otherEnt we check if rptEnt.selected has changed. If it is now selected we add
        // a BRM entry for the ADDED reason, otherwise we add a BRM entry in the DELETED group
        // Note that for freetext entries we actually do need to look at the text of Today (rptEnt) because
        // while it may be different than it was yesterday (otherEnt) it will still have .selected == true
        // If it is the same and rptEnt.selected == true we need to process as though it were different
        // For BRM generation we can only use rptEnt (Today)
        //
        // Study info and ICDs are handled in BuildAddendumSettingDiff
        private void BuildAddendumEntryDiff(RptSection addendumSect, RptEntry rptEnt, RptEntry otherEnt)
        {
            // Both sides null means there is nothing to compare. A null addendumSect has nowhere
            // to put results.
            if (addendumSect == null || (rptEnt == null && otherEnt == null)) { return; }

            RptEntry srcEnt = (rptEnt == null ? otherEnt : rptEnt);
            // The label comes from whichever side is non-null. A deleted entry is therefore filed
            // under its earlier section and group names.
            string addendumGrpLabel = srcEnt.rptGroup.rptSection.menuString + "-" + srcEnt.rptGroup.menuString;

            // add group for changed value
            RptGroup addedGrp = addendumSect.rptGroups.FirstOrDefault((RptGroup g) => g.menuString.Equals(addendumGrpLabel + " [ADDED]"));
            if (addedGrp == null)
                addedGrp = addendumSect.AddGroup(addendumGrpLabel + " [ADDED]");

            RptGroup modGrp = addendumSect.rptGroups.FirstOrDefault((RptGroup g) => g.menuString.Equals(addendumGrpLabel + " [MODIFIED]"));
            if (modGrp == null)
                modGrp = addendumSect.AddGroup(addendumGrpLabel + " [MODIFIED]");

            RptGroup delGrp = addendumSect.rptGroups.FirstOrDefault((RptGroup g) => g.menuString.Equals(addendumGrpLabel + " [DELETED]"));
            if (delGrp == null)
                delGrp = addendumSect.AddGroup(addendumGrpLabel + " [DELETED]");

            RptEntry brmEnt = null;
            RptGroup targetGrp = null;
            // Exactly one of the four branches below can build brmEnt. If none applies, brmEnt
            // stays null and only the empty-group cleanup runs.
            if (rptEnt != null && otherEnt == null)
            {
                // added
                targetGrp = addedGrp;
                brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                brmEnt.menuString = rptEnt.menuString + " [CREATED]";
                brmEnt._rptText = "[ADDED] " + rptEnt.menuString + ": " + Report.ProcessRptText(rptEnt);
            }
            else if (rptEnt == null && otherEnt != null)
            {
                // removed
                targetGrp = delGrp;
                brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                brmEnt.menuString = otherEnt.menuString + " [DELETED]";
                brmEnt._rptText = "[REMOVED] " + otherEnt.menuString + ": " + Report.ProcessRptText(otherEnt);
            }
            else if (rptEnt.selected != otherEnt.selected)
            {
                // Only the selection flag changed here. Today's selection decides whether the
                // entry goes to ADDED or DELETED, and the removed text is taken from otherEnt.
                targetGrp = (rptEnt.selected ? addedGrp : delGrp);
                brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                brmEnt.menuString = rptEnt.menuString + (rptEnt.selected ? " [ADDED]" : " [REMOVED]");
                if (rptEnt.selected)
                {
                    brmEnt._rptText = "[ADDED] " + rptEnt.menuString;
                    if (!string.IsNullOrEmpty(rptEnt._rptText)) { brmEnt._rptText += ": " + rptEnt._rptText; }
                }
                else
                {
                    brmEnt._rptText = "[REMOVED] " + otherEnt.menuString;
                    if (!string.IsNullOrEmpty(otherEnt._rptText)) { brmEnt._rptText += ": " + otherEnt._rptText; }
                }

                // for numeric values, output needs to include actual measurement
                // otherwise it is redundant with the addition of the check
                if (rptEnt.controlType == RptEntry.ControlType.inputbox ||
                    rptEnt.controlType == RptEntry.ControlType.calculated)
                {
                    if (rptEnt.selected)
                    {
                        brmEnt._rptText = "[ADDED] " + Report.BuildText(rptEnt);
                    }
                    else
                    {
                        brmEnt._rptText = "[REMOVED] " + Report.BuildText(otherEnt);
                    }
                }
                else if (rptEnt.controlType == RptEntry.ControlType.radiobutton)
                {
                    if (rptEnt.selected)
                    {
                        brmEnt._rptText = "[ADDED] " + rptEnt.menuString + ": " + Report.ProcessRptText(rptEnt);
                    }
                    else
                    {
                        brmEnt._rptText = "[REMOVED] " + otherEnt.menuString + ": " + Report.ProcessRptText(otherEnt);
                    }
                }
                else if (rptEnt.controlType == RptEntry.ControlType.multiselection)
                {
                    if (rptEnt.selected)
                    {
                        brmEnt._rptText = "[ADDED] " + Report.ProcessRptText(rptEnt);
                    }
                    else
                    {
                        brmEnt._rptText = "[REMOVED] " + Report.ProcessRptText(otherEnt);
                    }
                }
            }
            else if (rptEnt.selected == true && rptEnt.selected == otherEnt.selected)
            {
                // skip freetext entries in the conclusion section, text doesn't need to be included
                // because both rptEnt and otherEnt are selected
                if (string.Equals(rptEnt.menuString.Trim(), "freetext", StringComparison.CurrentCultureIgnoreCase) &&
                    rptEnt.rptGroup.parent.secType == RptSection.SectType.conclusion)
                {
                }
                else
                {
                    // skip OB %ile values (which have changed overnight because they are live printed)
                    if (rptEnt.calValue != null && rptEnt.calValue.StartsWith("@QuasaRo"))
                    {
                    }
                    else
                    {
                        if (
                            rptEnt.controlType == RptEntry.ControlType.inputbox ||
                            rptEnt.controlType == RptEntry.ControlType.calculated)
                        {
                            // This comparison uses the operator on inputValue. Only a differing
                            // value reaches [VALUE CHANGED]; the unit is appended only when
                            // unitRange is non-empty.
                            if (rptEnt.inputValue != otherEnt.inputValue)
                            {
                                targetGrp = modGrp;
                                brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                                brmEnt.menuString = Report.BuildText(rptEnt) + " [VALUE CHANGED]";
                                brmEnt._rptText = "[MODIFIED] " + rptEnt.menuString + ": " + rptEnt.inputValue;
                                if (!string.IsNullOrEmpty(rptEnt.unitRange)) { brmEnt._rptText += " " + rptEnt.unitRange; }
                            }
                        }
                        if (rptEnt.controlType == RptEntry.ControlType.radiobutton &&
                            rptEnt.rptSubEntries != null && otherEnt.rptSubEntries != null)
                        {
                            RptSubEntry subSelected = rptEnt.rptSubEntries.FirstOrDefault((RptSubEntry se) => se.selected);
                            RptSubEntry otherSubSelected = otherEnt.rptSubEntries.FirstOrDefault((RptSubEntry se) => se.selected);
                            Assert(subSelected != null && otherSubSelected != null, "Building Addendum - No selected radio buttons in " + rptEnt.menuString);
                            if (subSelected != null && otherSubSelected != null)
                            {
                                // menuOrder identifies which radio option is chosen. A different
                                // order means a different choice, while an equal order can still
                                // carry edited text.
                                if (subSelected.menuOrder != otherSubSelected.menuOrder)
                                {
                                    targetGrp = modGrp;
                                    brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                                    brmEnt.menuString = rptEnt.menuString + " [SELECTION CHANGED]";
                                    brmEnt._rptText = "[MODIFIED] " + rptEnt.menuString + ": " + subSelected.menuString;
                                }
                                else if (!subSelected.rptText.Equals(otherSubSelected.rptText, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // not sure if this ever comes up
                                    targetGrp = modGrp;
                                    brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                                    brmEnt.menuString = rptEnt.menuString + " [MODIFIED TEXT]";
                                    brmEnt._rptText = "[MODIFIED TEXT] " + rptEnt.menuString + ": " + subSelected.rptText;
                                }
                            }
                        }
                        else if (rptEnt.controlType == RptEntry.ControlType.multiselection &&
                            rptEnt.rptSubEntries != null && otherEnt.rptSubEntries != null)
                        {
                            string otherSelections = string.Empty;
                            string rptSelections = string.Empty;
                            foreach (RptSubEntry subEnt in rptEnt.rptSubEntries)
                            {
                                // Sub-entries are paired by menuOrder, not by list position. If no
                                // partner exists, the Assert fires and that sub-entry counts as
                                // unselected on the other side.
                                RptSubEntry otherSubEnt = otherEnt.rptSubEntries.FirstOrDefault((RptSubEntry se) => se.menuOrder == subEnt.menuOrder);
                                Assert(otherSubEnt != null, "Building Addendum - Number of selection entries not matched in " + rptEnt.menuString);
                                if (subEnt.selected)
                                {
                                    if (!string.IsNullOrEmpty(rptSelections)) { rptSelections += ", "; }
                                    rptSelections += subEnt.menuString;
                                }
                                if (otherSubEnt != null && otherSubEnt.selected)
                                {
                                    if (!string.IsNullOrEmpty(otherSelections)) { otherSelections += ", "; }
                                    otherSelections += otherSubEnt.menuString;
                                }
                            }
                            // When neither side has any selection there is nothing to report, so
                            // an all-empty multiselection produces no entry.
                            if (!string.IsNullOrEmpty(rptSelections) || !string.IsNullOrEmpty(otherSelections))
                            {
                                // The selection strings are built in rptEnt.rptSubEntries order
                                // for both sides, so equal sets give equal strings. For example,
                                // "A, C" versus "A" is reported as changed with the text "A, C".
                                if (!rptSelections.Equals(otherSelections))
                                {
                                    targetGrp = modGrp;
                                    brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                                    brmEnt.menuString = rptEnt.menuString + " [SELECTIONS CHANGE]";
                                    brmEnt._rptText = "[MODIFIED] " + rptEnt.menuString + ": " + rptSelections;
                                }
                            }
                        }
                        // This text check runs after the control-specific checks and overwrites
                        // any brmEnt they built. When both the value and the text differ, only the
                        // [MODIFIED TEXT] entry is added.
                        if (!rptEnt.rptText.Equals(otherEnt.rptText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // this is reached for any type of control with modified text
                            targetGrp = modGrp;
                            brmEnt = new RptEntry(targetGrp, RptEntry.EntryType.BRM);
                            brmEnt.menuString = rptEnt.menuString + " [MODIFIED TEXT]";
                            brmEnt._rptText = "[MODIFIED TEXT] " + rptEnt.menuString + ": " + rptEnt.rptText;
                        }
                    }
                }
            }

            // if brmEnt != null then add to addendum and set selected = true
            if (brmEnt != null)
            {
                targetGrp.rptEntries.Add(brmEnt);
                // The ID is formatted from lastEntryIdx after the add, with three digits, e.g. 7
                // becomes "007".
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.selected = true;
            }

            // remove emtpy groups
            addendumSect.rptGroups.AllowRemove = true;
            try
            {
                // Removing an empty group fires collection notifications into a bound grid. Only
                // exceptions whose stack trace passes through Infragistics.Windows.DataPresenter
                // are swallowed, so XML processing can go on. Any other exception is rethrown.
                if (addedGrp.rptEntries.Count == 0) { addendumSect.rptGroups.Remove(addedGrp); }
            }
            catch (Exception err)
            {
                // totally screwy but necessary way to stop exception within Collection from being thrown back here so XMLprocessing can continue...
                // too bad c# <filter> arg doesn't work like VB.net
                if (!err.StackTrace.Contains("Infragistics.Windows.DataPresenter")) { throw; }
            }
            try
            {
                if (modGrp.rptEntries.Count == 0) { addendumSect.rptGroups.Remove(modGrp); }
            }
            catch (Exception err)
            {
                // totally screwy but necessary way to stop exception within Collection from being thrown back here so XMLprocessing can continue...
                // too bad c# <filter> arg doesn't work like VB.net
                if (!err.StackTrace.Contains("Infragistics.Windows.DataPresenter")) { throw; }
            }
            try
            {
                if (delGrp.rptEntries.Count == 0) { addendumSect.rptGroups.Remove(delGrp); }
            }
            catch (Exception err)
            {
                // totally screwy but necessary way to stop exception within Collection from being thrown back here so XMLprocessing can continue...
                // too bad c# <filter> arg doesn't work like VB.net
                if (!err.StackTrace.Contains("Infragistics.Windows.DataPresenter")) { throw; }
            }
        }

        private void BuildAddendumSettingDiff(RptSection addendumSect, SrExchange otherSrExch)
        {
            // Study/summary differences include BSA, pat. ht/wt, heart rate, BP, location, signing sonographer,
            // billing code (all the ICDs separated by {nl2} for display), physician who ordered the study
            RptGroup addendumGrp = addendumSect.AddGroup("Study Info [MODIFIED]");
            if (this.BSA != otherSrExch.BSA)
            {
                // Unlike the other study-info entries, this one gets no entryID assignment.
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.menuString = "BSA value has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] BSA: " + this.BSA.ToString();
                brmEnt.selected = true;
            }
            if (this.patientHeight != otherSrExch.patientHeight)
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Patient Height has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Patient Height: " + this.patientHeight.ToString();
                brmEnt.selected = true;
            }
            if (this.patientWeight != otherSrExch.patientWeight)
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Patient Weight has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Patient Weight: " + this.patientWeight.ToString();
                brmEnt.selected = true;
            }
            if (this.patientHRate != otherSrExch.patientHRate)
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Patient Heart Rate has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Patient Heart Rate: " + this.patientHRate.ToString();
                brmEnt.selected = true;
            }
            // These string comparisons ignore case. A change in capitalization alone, such as a
            // sonographer name, is not reported.
            if (!this.patientBP.Equals(otherSrExch.patientBP, StringComparison.CurrentCultureIgnoreCase))
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Patient BP has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Patient BP: " + this.patientBP;
                brmEnt.selected = true;
            }
            if (!this.patientLocation.Equals(otherSrExch.patientLocation, StringComparison.CurrentCultureIgnoreCase))
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Location has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Location: " + this.patientLocation;
                brmEnt.selected = true;
            }
            if (!this.technician.Equals(otherSrExch.technician, StringComparison.CurrentCultureIgnoreCase))
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Sonographer has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Sonographer: " + this.technician;
                brmEnt.selected = true;
            }
            if (!this.orderPhys.Equals(otherSrExch.orderPhys, StringComparison.CurrentCultureIgnoreCase))
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Ordering Physician has changed [VALUE CHANGED]";
                brmEnt._rptText = "[MODIFIED] Ordering Physician: " + this.orderPhys;
                brmEnt.selected = true;
            }
            // The ICD comparison is order-sensitive. The same codes in a different order still
            // count as a change.
            if (!this.ICDs.SequenceEqual(otherSrExch.ICDs))
            {
                RptEntry brmEnt = addendumGrp.AddEntry(RptEntry.EntryType.BRM, false);
                brmEnt.entryID = string.Format("{0:D3}", addendumSect.lastEntryIdx);
                brmEnt.menuString = "Billing ICD has changed [VALUE CHANGED]";
                // make string for display purposes
                string newICDs = string.Empty;
                foreach (string s in this.ICDs)
                {
                    if (!string.IsNullOrEmpty(newICDs)) { newICDs += "{nl2}"; }
                    // in report, want "smaller font" block as spacer
                    newICDs += s.Replace("~", " - ");
                }
                brmEnt._rptText = "[MODIFIED] Billing ICD: " + newICDs;
                brmEnt.selected = true;
            }

            // remove emtpy groups
            try
            {
                // The study-info group is always created first and then dropped here if no field
                // differed. Exceptions are filtered the same way as in BuildAddendumEntryDiff.
                addendumSect.rptGroups.AllowRemove = true;
                if (addendumGrp.rptEntries.Count == 0) { addendumSect.rptGroups.Remove(addendumGrp); }
            }
            catch (Exception err)
            {
                // totally screwy but necessary way to stop exception within Collection from being thrown back here so XMLprocessing can continue...
                // too bad c# <filter> arg doesn't work like VB.net
                if (!err.StackTrace.Contains("Infragistics.Windows.DataPresenter")) { throw; }
            }
        }

        ////////////////////////////////////////////////////////////////////
        // Save
        //
        // Save rules for SR Designer
        internal void SaveRules(bool extended = false)
        {
            int idx = 0;
            foreach (Rule rule in rules)
            {
                // Rules marked as two-way copies are skipped, so each pair is written once.
                if (rule.isDuplicatedTwoWayCopy == null) // ignore the dupe.
                {
                    //  for designer target must be saved (regardless of whether it is hidden (but if it's hidden shouldn't see it in designer anyway)
                    //  also makes an exception for fetus evidence corresponding to a hidden section, (e.g. -only- show Fetus-1 (hidden) rules for designer)
                    string ruleSection;
                    // In designer or extended mode, a rule is kept only if its target and each
                    // non-null evidence list reference a shown section, or a section reached
                    // through mainFNDG groups. Rules that fail are skipped without using an index.
                    if (extended || designerMode)
                    {
                        bool ruleHasShownReferences = true;
                        if (rule.targetEntry != null && !rptSections.Contains(rule.targetEntry.rptGroup.rptSection))
                        {
                            if (mainFNDG == null || !mainFNDG.rptGroups.Any((RptGroup g) => g.groupSection == rule.targetEntry.rptGroup.rptSection))
                            {
                                ruleHasShownReferences = false;
                            }
                        }
                        if (rule.FEMALE_RuleEvidences != null && !rule.FEMALE_RuleEvidences.Any((RuleEvidence re) => rptSections.Contains(re.sourceEntry.rptGroup.rptSection)))
                        {
                            if (mainFNDG == null || !rule.FEMALE_RuleEvidences.Any((RuleEvidence re) => mainFNDG.rptGroups.Any((RptGroup g) => g.groupSection == re.sourceEntry.rptGroup.rptSection)))
                            {
                                ruleHasShownReferences = false;
                            }
                        }
                        if (rule.MALE_RuleEvidences != null && !rule.MALE_RuleEvidences.Any((RuleEvidence re) => rptSections.Contains(re.sourceEntry.rptGroup.rptSection)))
                        {
                            if (mainFNDG == null || !rule.MALE_RuleEvidences.Any((RuleEvidence re) => mainFNDG.rptGroups.Any((RptGroup g) => g.groupSection == re.sourceEntry.rptGroup.rptSection)))
                            {
                                ruleHasShownReferences = false;
                            }
                        }
                        if (!ruleHasShownReferences) { continue; }
                    }

                    // Indexes are 1-based and contiguous over the saved rules, e.g. RULE01,
                    // RULE02.
                    ++idx;
                    ruleSection = string.Format("RULE{0:D2}", idx);
                    rule.ruleSection = ruleSection;
                    if (designerMode) { rule.AddRemarks(rule.GetRemarks()); }
                    rule.Save((extended || designerMode));
                }
            }
            // Sections from idx+1 onward are cleaned, so a shorter rule list leaves no stale
            // RULEnn sections from an earlier save.
            if (extended || designerMode) { iniFile.CleanIniSections("RULE", idx + 1); }
        }

        // internal use only
        private string SetGAMethod(string GAMethod_in)
        {
            string _old = _GAMethod;
            _GAMethod = GAMethod_in;
            // Percentiles depend on the GA method, so every OB entry is refreshed before
            // dirty-checking. The refresh runs even when the method is unchanged.
            if (mainOB != null) { foreach (RptEntry ent in mainOB.rptAllEntries) { ent.UpdateOB_Percentiles(); } }
            if (rptGA != null) { rptGA.RaiseEvent("rptText"); }
            if (_old != _GAMethod) { SetDirty(); }
            return _old;
        }

        // internal use only
        private string GetStrAssignedGA()
        {
            // A value containing '^' is returned verbatim and never converted from assignedGA.
            if (!string.IsNullOrEmpty(_strAssignedGA) && _strAssignedGA.Contains('^')) { return _strAssignedGA; }
            // With no stored text form and no day count, an empty string is returned.
            if (!assignedGA.HasValue) { return string.Empty; }
            return ZTable.GA.GetString(assignedGA.Value, null);
        }

        // internal use only
        // set the value of '_strAssignedGA' as well as 'assignedGA'
        private void SetAssignedGA(string strAssignedGA_in)
        {
            // The text is stored, and dirty is flagged, only when it differs. Days are recomputed
            // below on every call.
            if (_strAssignedGA != strAssignedGA_in) { SetDirty(); _strAssignedGA = strAssignedGA_in; }
            // Text containing '^', and empty text, are stored but leave assignedGA untouched.
            if (!string.IsNullOrEmpty(strAssignedGA_in) && !strAssignedGA_in.Contains('^'))
            {
                assignedGA = ZTable.GA.GetDays(strAssignedGA_in);

                // changing assigned GA does not by itself trigger a recalc of fetal measurement %iles, so update them here
                if (assignedGA.HasValue && mainOB != null)
                {
                    foreach (RptGroup grp in mainOB.rptGroups)
                    {
                        // Only measurement groups carry GA-dependent percentiles.
                        if (grp.secType == RptSection.SectType.measurment)
                        {
                            // 2020-03-11, added null check, since loading this can be unreliable,
                            // for example, when opening a report earlier than the 'report_date',
                            // uncertain why, but 'hiddenGroups' is not defined at this moment.
                            // no need to update hidden fetal groups is this means
                            if (mainOB.hiddenGroups == null || !mainOB.hiddenGroups.Contains(grp))
                            {
                                foreach (RptEntry ent in grp.GetAllEntries()) { ent.UpdateOB_Percentiles(); }
                            }
                        }
                    }
                }
            }
        }

        // internal use only
        private object SetOB(object OB_in)
        {
            object old = _ob;
            // Anything other than an exact ZTable.OB, including null or a subclass, is ignored and
            // the current object is kept.
            if (OB_in == null || OB_in.GetType() != typeof(ZTable.OB)) { return old; }
            _ob = OB_in as ZTable.OB; Assert(_ob != null, "Fail to cast OB object");
            // The previous object is returned in every case, so callers can tell what was
            // replaced.
            InitOBFields(_ob); return old;
        }
    }
}
