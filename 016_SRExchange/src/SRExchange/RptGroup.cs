/*
 * Models one menu group in a report section: a bindable, ordered list of entries and nested
 * groups, plus an optional free-text entry kept outside that list. realSection resolves the
 * effective section, preferring groupSection over rptSection. Every insert, removal or reorder
 * keeps that section's flat rptAllEntries list and its section-wide entry IDs in step. Removing an
 * entry also drops the rules and calculation entries that refer to it. ReOrderEntry uses
 * reOrderingInProcess to carry calculation references across its remove-then-insert. Save writes
 * entries, free text, report order and measurement dividers back to the exchange's INI file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;

namespace SRExchange
{
    public class RptGroup : RptBase
    {
        private bool _isX = false;
        /// <summary>
        /// The setter raises a change notification every time, even when the value is unchanged.
        /// </summary>
        public bool isExpanded { get { return _isX; } set { _isX = value; OnPropertyChange("isExpanded"); } }
        /// <summary>
        /// Removal is blocked except inside RemoveEntry and RemoveGroup, which lift AllowRemove for
        /// the single call.
        /// </summary>
        public BindingList<RptBase> rptEntries { get; internal set; }
        /// <summary>
        /// Rebuilt from the section's flat list on every call; see GetAllEntries.
        /// </summary>
        internal List<RptEntry> rptAllEntries() { return GetAllEntries(); }
        internal RptBase parent { get; set; }
        public RptSection rptSection { get; internal set; }
        /// <summary>
        /// When set, groupSection takes precedence over rptSection in realSection.
        /// </summary>
        public RptSection groupSection;
        public int groupID { get; internal set; }
        public RptEntry freeTextEntry;
        internal string rptText;
        /// <summary>
        /// Holds one-based positions; UpdateReportOrders writes them zero-based.
        /// </summary>
        internal List<int> reportOrders { get; set; }
        public enum findingGrpState
        {
            Unselected,
            AllNormal,
            Selected
        };

        public findingGrpState curFindingGrpState;
        internal RptSection realSection
        {
            get
            {
                if (groupSection == null) return rptSection;
                else return groupSection;
            }
        }
        /// <summary>
        /// With no section at all, for instance in the constructor before rptSection is assigned,
        /// the current exchange is used.
        /// </summary>
        internal override SrExchange srExch
        {
            get
            {
                if (realSection == null) return SrExchange.current;
                return realSection.srExch;
            }
        }
        public override bool rptEnabled { get { return Enabled(); } }

        /// <summary>
        /// Null when the group has no free-text entry. Setting goes through SetFreeText, which may
        /// remove the entry instead of storing text.
        /// </summary>
        public string freeText
        {
            get
            {
                if (freeTextEntry == null) return null;
                return freeTextEntry._rptText;
            }
            set
            {
                SetFreeText(value);
            }
        }
        public string sectionMenuString
        {
            get
            {
                // Uses rptSection, not realSection, so groupSection is ignored here.
                return rptSection.menuString;
            }
        }

        public override RptSection.SectType secType
        {
            get
            {
                return realSection.secType;
            }
        }

        public override string isInitialVisible
        {
            get
            {
                // Applies the same rule as the section classes, except the prefix must be "fetus d
                // " with a trailing space. "Fetus D2" falls through to the base value, while
                // "Fetus D 2" and "Biometry D1" return "no".
                if (srExch != null && srExch.designerMode)
                {
                    if (srExch.IsOBFetalMode())
                    {
                        if (String.IsNullOrEmpty(menuString))
                        {
                            return base.isInitialVisible;
                        }
                        var rptmenuString = menuString.ToLower();
                        if (rptmenuString.Equals("fetus d"))
                        {
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("fetus d "))
                        {
                            return "no";
                        }
                        else if (rptmenuString.StartsWith("biometry d"))
                        {
                            return "no";
                        }
                    }
                }
                return base.isInitialVisible;
            }
            internal set
            {
                base.isInitialVisible = value;
            }
        }

        public RptGroup(RptBase rptParent, string menuString_in)
        {
            // A group under a section takes that section. A nested group inherits both rptSection
            // and groupSection from its parent group, so every level of a tree resolves to the
            // same realSection.
            if (rptParent is RptSection)
            {
                rptSection = rptParent as RptSection;
            }
            else if(rptParent is RptGroup)
            {
                var pGrp = rptParent as RptGroup;
                rptSection = pGrp.rptSection;
                groupSection = pGrp.groupSection;
            }
            else
            {
                srExch.Assert(false, "RptGroup's parent can only be RptSection or RptGroup");
            }

            parent = rptParent;
            menuString = menuString_in;
            rptEntries = new BindingList<RptBase>();
            // The handler refreshes entry IDs on the changes listed in rptEntries_ListChanged.
            rptEntries.ListChanged += new ListChangedEventHandler(rptEntries_ListChanged);
            rptEntries.AllowRemove = false;
            freeTextEntry = null;
            curFindingGrpState = findingGrpState.Unselected;

            // The group registers itself in its section's rptAllGroups. A parent of any other type
            // leaves rptSection null, so this step is skipped.
            if (rptSection != null)
            {
                rptSection.rptAllGroups.Add(this);
            }

            reOrderingInProcess = 0;
        }

        public override bool isHiddenByTable
        {
            get
            {
                // Outside designer mode nothing is hidden. Otherwise realSection decides, and the
                // parent chain is consulted only when no section is known.
                if (srExch == null || !srExch.designerMode) return false;

                if(realSection != null)
                {
                    return realSection.isHiddenByTable;
                }
                else if(parent != null)
                {
                    if (parent is RptSection)
                    {
                        return (parent as RptSection).isHiddenByTable;
                    }
                    else if (parent is RptGroup)
                    {
                        return (parent as RptGroup).isHiddenByTable;
                    }
                }
                return false;
            }
        }

        private void SetFreeText(string freeText_in)
        {
            // Outside preview mode, an empty value or designer mode removes the free text instead
            // of storing it.
            if (!srExch.designerPreviewMode && (String.IsNullOrEmpty(freeText_in) || srExch.designerMode))
            {
                srExch.Assert(!(String.IsNullOrEmpty(freeText_in) || srExch.designerMode || srExch.designerPreviewMode), "Designer Mode: FreeText in [" + realSection.section + "] is not allowed");
                RemoveFreeText();
                return;
            }
            // The first call creates a BRM entry through AddEntry with isFreeTextEntry set. That
            // entry is kept in freeTextEntry and never added to rptEntries.
            if (freeTextEntry == null)
            {
                freeTextEntry = AddEntry(RptEntry.EntryType.BRM, true);
            }
            freeTextEntry._selected = true;
            freeTextEntry.RaiseEvent("selected");

            // The preview label differs from the "FreeText" name that Save writes back.
            freeTextEntry.menuString = srExch.designerPreviewMode ? "Free Text" : "FreeText";
            freeTextEntry.rptText = freeText_in;
            OnPropertyChange("selected");

            // add back to report collection
            if (rptSection.secType != RptSection.SectType.conclusion)
            {
                freeTextEntry.UpdateReportCollection(false);
            }
            else
            {
                // Conclusion sections rebuild their free text through the exchange rather than
                // through the entry's report collection.
                srExch.SetConclusionFreeText();
            }
            
            srExch.SetDirty();
            OnPropertyChange("freeText");
        }

        internal void RemoveFreeText()
        {
            if (freeTextEntry != null)
            {
                // The entry is reset and taken out of the report before its INI key is cleared,
                // and the key is written only if it already exists.
                freeTextEntry.rptText = "";
                freeTextEntry.optional = true;
                freeTextEntry.highlighted = false;
                freeTextEntry.selected = false;
                OnPropertyChange("selected");
                if (rptSection.secType != RptSection.SectType.conclusion)
                {
                    freeTextEntry.UpdateReportCollection(false);
                }
                var sect = freeTextEntry.realSection.section;
                srExch.iniFile.WriteValueIfKeyExist(freeTextEntry.entryID, sect, null);
                freeTextEntry = null;
            }

            // For conclusion sections whose report has subreports, the cached nested subreports
            // are emptied and the conclusion text is refilled. Every selected entry under this
            // group is then added back, even when no free-text entry existed.
            if (rptSection.secType == RptSection.SectType.conclusion)
            {
                // remove cached sneaky freeTexts
                if (rptSection.report.subReports != null)
                {
                    foreach (var subRpt in rptSection.report.subReports)
                    {
                        if (subRpt.subReports != null)
                        {
                            // concl free text is always going to be the only item with subReports in its subReport
                            // so just blow it away
                            subRpt.subReports.Clear();
                        }
                    }
                    srExch.FillConclusionRptText();

                    foreach (var ent in rptAllEntries())
                    {
                        if (ent.selected)
                        {
                            ent.UpdateReportCollection(false);
                        }
                    }
                }
            }
            
            srExch.SetDirty();
            OnPropertyChange("freeText");
        }

        /// <summary>
        /// Zero except during ReOrderEntry, where it holds the section-wide number the moved entry
        /// will receive. RemoveEntry and InsertEntryEx read it to rewrite calculation references.
        /// </summary>
        int reOrderingInProcess;
        /// <summary>
        /// Inserts a child at iPos, or appends it when iPos is -1 or past the end, and mirrors the
        /// insertion in the section's flat list. A free-text entry bypasses both lists and only
        /// becomes freeTextEntry.
        /// </summary>
        internal RptEntry InsertEntryEx(RptEntry rptEntry, int iPos = -1, bool isFreeTextEntry = false)
        {
            var rptGrp = rptEntry.rptGroup;
            RptSection recipSect = null;
            if(rptGrp != null)
            {
                recipSect = rptGrp.realSection;
            }

            if (!isFreeTextEntry)
            {
                if (rptEntries.Count() < iPos) iPos = -1;

                if (iPos == -1) rptEntries.Add(rptEntry);
                else rptEntries.Insert(iPos, rptEntry);

                if (rptEntry.parent != this)
                {
                    rptEntry.parent = this;
                }

                // add entry to rptSection.rptAllEntries
                if (recipSect != null && recipSect.rptAllEntries != null && !recipSect.rptAllEntries.Contains(rptEntry))
                {
                    // The flat-list position is derived from the first non-IGN entry of the same
                    // group. If its ID is "005" and iPos is 2, the entry goes to index 4 + 2 = 6;
                    // if the group has no such entry yet, it is appended. In designer mode, an
                    // index past the end appends instead of inserting.
                    var aEntry = recipSect.rptAllEntries.FirstOrDefault(e => e.rptGroup == rptGrp && e.entryType != RptEntry.EntryType.IGN);
                    if (aEntry == null)
                    {
                        recipSect.rptAllEntries.Add(rptEntry);
                    }
                    else
                    {
                        var iAllEntriesPos = Convert.ToInt32(aEntry.entryID) - 1 + iPos;
                        if (srExch.designerMode)
                        {
                            if (iAllEntriesPos < recipSect.rptAllEntries.Count()) recipSect.rptAllEntries.Insert(iAllEntriesPos, rptEntry);
                            else recipSect.rptAllEntries.Add(rptEntry);
                        }
                        else recipSect.rptAllEntries.Insert(iAllEntriesPos, rptEntry);
                    }
                }
            }
            else
            {
                string errMsg = "Designer Mode: Attempt to insert FreeText in [" + realSection.section + "]. Not allowed in Designer Mode. HALTED.";
                srExch.Assert(!srExch.designerMode, errMsg);
                freeTextEntry = rptEntry;
            }

            // Only positioned inserts get an ID here, and groups and IGN entries among the first
            // iPos children take no number. Inserting at iPos 3 after one subgroup gives 3 + 1 - 1
            // = "003". RefreshEntryOrderIDs then renumbers the whole section.
            if (iPos != -1)
            {
                int zeroCount = 0;
                int ignoreCount = 0;
                foreach (var ent in rptEntries)
                {
                    if (zeroCount == iPos) break;
                    // count groups and ignore type entries, which take no entry ID
                    if (!(ent is RptEntry) || (ent as RptEntry).entryType == RptEntry.EntryType.IGN)
                    {
                        ignoreCount++;
                    }
                    zeroCount++;
                }

                rptEntry.entryID = string.Format("{0:D3}", iPos + 1 - ignoreCount);

                RefreshEntryOrderIDs();
            }

            // Completes the rewrite begun in RemoveEntry. When the moved entry becomes number 7,
            // CAL references parked as "[007R]" are turned back into "[007]".
            if (reOrderingInProcess > 0)
            {
                var strMod = string.Format("[{0:D3}R]", reOrderingInProcess);
                var str0 = string.Format("[{0:D3}]", reOrderingInProcess);
                foreach (var ent in realSection.rptAllEntries.FindAll(e => e.entryType == RptEntry.EntryType.CAL))
                {
                    if (ent.calValue.Contains(strMod))
                    {
                        ent.calValue = ent.calValue.Replace(strMod, str0);
                    }
                }
            }

            // A to-do list for the same section, if one exists, also receives the new entry.
            var callTDs = srExch.toDos.FirstOrDefault(td => td.rptSection == realSection);
            if(callTDs != null)
            {
                callTDs.AddEntry(rptEntry, true);
            }

            srExch.SetDirty();
            return rptEntry;
        }

        internal RptEntry InsertEntryEx(RptEntry.EntryType entryType_in, int iPos = -1, bool isFreeTextEntry = false)
        {
            // The new entry is constructed with this group as its owner before it is inserted.
            var rptEntry = new RptEntry(this, entryType_in);
            return InsertEntryEx(rptEntry, iPos, isFreeTextEntry);
        }


        internal RptEntry AddEntry(RptEntry.EntryType entryType_in, bool isFreeTextEntry = false)
        {
            return InsertEntryEx(entryType_in, -1, isFreeTextEntry);
        }

        internal RptEntry AddEntry(RptEntry rptEntry, bool isFreeTextEntry = false)
        {
            return InsertEntryEx(rptEntry, -1, isFreeTextEntry);
        }

        internal RptGroup AddGroup(string menuString_in)
        {
            // groupID is the group's one-based position at the time it is added, so with three
            // children present the new group gets 4. Groups bypass InsertEntryEx and get no entry
            // ID and no flat-list slot.
            var rptGroup = new RptGroup(this, menuString_in);
            rptEntries.Add(rptGroup);
            rptGroup.groupID = rptEntries.Count;
            return rptGroup;
        }

        internal RptEntry InsertEntry(RptEntry.EntryType entryType_in, int iPos)
        {
            return InsertEntryEx(entryType_in, iPos);
        }

        internal RptEntry InsertEntry(RptEntry rptEntry, int iPos)
        {
            return InsertEntryEx(rptEntry, iPos);
        }

        internal bool RemoveEntryEx(RptBase removedEnt)
        {
            // Direct children are removed here. Otherwise each subgroup is searched depth-first
            // and the search stops at the first success; false means the item was found nowhere.
            bool removed = false;
            if (rptEntries.Contains(removedEnt))
            {
                if (removedEnt is RptEntry)
                {
                    return RemoveEntry(removedEnt as RptEntry);
                }
                else if (removedEnt is RptGroup)
                {
                    return RemoveGroup(removedEnt as RptGroup);
                }
            }
            else
            {
                foreach (var ent in rptEntries)
                {
                    if (ent is RptGroup)
                    {
                        removed = (ent as RptGroup).RemoveEntryEx(removedEnt);
                        if (removed) break; // no good in removing removal operation half way done. continue on presumption one removal partial rmeoval operations only.
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// Works on the entry's own group, which may be a nested group rather than this one.
        /// </summary>
        internal bool RemoveEntry(RptEntry removedEnt)
        {
            bool ret = false;

            var parentGrp = removedEnt.rptGroup;
            var recipSection = parentGrp.realSection;
            // remove entry from rptSection.rptAllEntries
            if (recipSection != null && recipSection.rptAllEntries != null && recipSection.rptAllEntries.Contains(removedEnt))
            {
                // The entry leaves the section's flat list before the group list is checked, so
                // this happens even when the removal below does not.
                recipSection.rptAllEntries.Remove(removedEnt);
            }

            if (parentGrp == null || parentGrp.rptEntries == null || !parentGrp.rptEntries.Contains(removedEnt))
            {
                return ret;
            }

            srExch.SetDirty();
            // Removal is allowed only for this call and blocked again right after it.
            parentGrp.rptEntries.AllowRemove = true;
            try
            {
                ret = parentGrp.rptEntries.Remove(removedEnt);
            }
            catch (System.Exception exc)
            {
                // An exception whose stack trace passes through the Infragistics DataPresenter is
                // treated as a completed removal. Any other exception is rethrown.
                if (exc.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                {
                    ret = true;
                }
                else
                {
                    throw;
                }
            }
            parentGrp.rptEntries.AllowRemove = false;
            if (!ret) return ret;
            
            // remove a rule associated with the entry as well, if exists
            var rulesToRemove = new List<Rule>();
            foreach (var ruleRM in srExch.rules)
            {
                // Rules that target or are triggered by the removed entry are collected for deletion.
                bool removeRule = false;
                if(ruleRM.targetEntry == removedEnt)
                {
                    removeRule = true;
                }else if (ruleRM.HasRuleTrigger(removedEnt, true))
                {
                    removeRule = true;
                }
                if(removeRule)
                {
                    rulesToRemove.Add(ruleRM);
                }
            }

            // now that we have rules to be removed, fix the rule sections in INI file
            // note that there can be more than one rule per entry
            if (reOrderingInProcess == 0)
            {
                // Rules are deleted only on a real removal; during a reorder the entry comes
                // straight back, so its rules stay. A rule whose isDuplicatedTwoWayCopy is null
                // owns an INI section, and that section is cleared.
                foreach (var ruleRM in rulesToRemove)
                {
                    if (ruleRM.isDuplicatedTwoWayCopy == null)
                    {
                        // remove ruleSection as well via srExch.
                        srExch.iniFile.WriteValue("", ruleRM.ruleSection, "");
                    }
                    srExch.rules.Remove(ruleRM);
                }
                if (rulesToRemove.Count() > 0)
                {
                    // During renumbering, each rule without a copy marker advances the counter,
                    // and a copy shares the number of the rule before it. For example, after
                    // RULE02 is deleted, the old RULE03 section is renamed RULE02.
                    int iSequence = 0;
                    // fix subsequent rule indecies
                    foreach (var ruleRM in srExch.rules)
                    {
                        if (ruleRM.isDuplicatedTwoWayCopy == null)
                        {
                            iSequence++;
                        }
                        var newRuleString = string.Format("RULE{0:D2}", iSequence);
                        if (newRuleString != ruleRM.ruleSection)
                        {   // fix
                            if (ruleRM.isDuplicatedTwoWayCopy == null)
                            {
                                srExch.iniFile.RenameSection(ruleRM.ruleSection, newRuleString);
                            }
                            ruleRM.ruleSection = newRuleString;
                        }
                    }
                }
            }

            // remove calculation related to entry as well.
            var removedEntrySign = "[" + removedEnt.entryID + "]";
            // el0Str is the parked form of the target number, such as "[007R]" while an entry
            // moves to 7.
            var el0Str = string.Format("[{0:D3}R]", reOrderingInProcess);
            var ents = new List<RptEntry>();
            // Only CAL entries under this group are checked. On a real removal, each one
            // referencing the removed ID is itself removed, recursively. During a reorder its
            // reference is rewritten to the parked form, so "[004]" becomes "[007R]".
            foreach (var ent in rptAllEntries().FindAll(e => e.entryType == RptEntry.EntryType.CAL))
            {
                if (ent != removedEnt && ent.calValue.Contains(removedEntrySign))
                {
                    if (reOrderingInProcess == 0)
                    {
                        // remove entries this Entry id is relevant to as well.
                        ents.Add(ent);
                    }
                    else
                    {
                        ent.calValue = ent.calValue.Replace(removedEntrySign, el0Str);
                    }
                }
            }

            foreach (var ent in ents)
            {
                RemoveEntry(ent);
            }


            // Renumbers the whole section once the removal is complete.
            RefreshEntryOrderIDs();

            return ret;
        }

        /// <summary>
        /// Only a direct child can be removed. Its contents go first, depth-first, so rules and
        /// calculations tied to nested entries are cleaned up before the group leaves the list.
        /// </summary>
        internal bool RemoveGroup(RptGroup removedEnt)
        {
            bool ret = false;
            if (!rptEntries.Contains(removedEnt)) 
            { 
                return ret; 
            }

            // clean up entries and grps in removedEnt, so that rules appropriately
            var tEnts = new List<RptBase>(removedEnt.rptEntries.ToList());
            foreach (var rptBase in tEnts)
            {
                if (rptBase is RptEntry)
                {
                    removedEnt.RemoveEntry(rptBase as RptEntry);
                }
                else if (rptBase is RptGroup)
                {
                    removedEnt.RemoveGroup(rptBase as RptGroup);
                }
            }
            tEnts.Clear();// gentle

            srExch.SetDirty();
            rptEntries.AllowRemove = true;
            try
            {
                ret = rptEntries.Remove(removedEnt);
            }
            catch (System.Exception exc)
            {
                if (exc.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                {
                    ret = true;
                }
                else
                {
                    throw;
                }
            }
            rptEntries.AllowRemove = false;

            return ret;
        }

        /// <summary>
        /// Entry IDs are section-wide, so a change in any group renumbers the whole section.
        /// </summary>
        internal void RefreshEntryOrderIDs()
        {
            realSection.RefreshEntryOrderIDs();
        }

        void rptEntries_ListChanged(object sender, ListChangedEventArgs e)
        {
            // A change to a child's isInitialVisible always triggers a refresh; additions and
            // moves do so only in designer mode.
            if(e.PropertyDescriptor != null && e.PropertyDescriptor.Name == "isInitialVisible")
            {
                RefreshEntryOrderIDs();
            }
            if(srExch.designerMode)
            {
                if (e.ListChangedType == ListChangedType.ItemMoved || e.ListChangedType == ListChangedType.ItemAdded)
                {
                    RefreshEntryOrderIDs();
                }
            }
        }

        /// <summary>
        /// Moves a direct child to newZeroBasedIdx by removing and reinserting it. Returns false
        /// when the entry is not a child, is already in place, the target lies past the last child,
        /// or the removal fails.
        /// </summary>
        public bool ReOrderEntry(RptEntry rptEntry, int newZeroBasedIdx)
        {
            bool ret = false;
            if (rptEntries == null || !rptEntries.Contains(rptEntry))
            {
                return ret;
            }

            int firstBasedIdx = 0;
            // firstBasedIdx is the zero-based section ID of the group's first numbered entry.
            // Positions inside the group become section IDs by adding it.
            var firstEnt = rptAllEntries().FirstOrDefault(e => !string.IsNullOrEmpty(e.entryID) && e.entryType != RptEntry.EntryType.IGN);
            if (firstEnt != null)
            {
                firstBasedIdx = Convert.ToInt32(firstEnt.entryID) - 1;
            }

            var oldBasedZeroIdx = Convert.ToInt32(rptEntry.entryID) - 1;
            if (oldBasedZeroIdx - firstBasedIdx == newZeroBasedIdx || rptEntries.Count() <= newZeroBasedIdx)
            {
                return ret;
            }

            // Moving downwards loses one slot, because the entry is removed before it is
            // reinserted.
            if (firstBasedIdx + newZeroBasedIdx + 1 > oldBasedZeroIdx + 1)
            {
                newZeroBasedIdx--;
            }

            int rOrder = 0;
            int ignCount = 0;
            foreach (var ent in rptAllEntries())
            {
                if (rOrder == newZeroBasedIdx) break;
                if(ent.entryType == RptEntry.EntryType.IGN)
                {
                    ignCount++;
                }
                rOrder++;
            }
            // Worked example: the group's first entry is "003" (firstBasedIdx 2) and the moved
            // entry is "004" (old index 3). Moving it to 0 with no IGN entries before it gives 2 +
            // 0 + 1 - 0 = 3. Its calculation references then go from "[004]" to "[003R]" on
            // removal and to "[003]" on insertion.
            reOrderingInProcess = (firstBasedIdx + newZeroBasedIdx + 1) - ignCount;

            ret = RemoveEntry(rptEntry);
            if (ret)
            {
                InsertEntry(rptEntry, newZeroBasedIdx);
            }

            // Cleared so that later removals delete rules and calculations normally.
            reOrderingInProcess = 0; //  Reset reordering state

            return ret;
        }

        public void Save()
        {
            // ga and priors sections are never written.
            if (secType == RptSection.SectType.ga || secType == RptSection.SectType.priors)
            {   // unsupported sections
                return;
            }

            // Saves every entry under the group, nested groups included, in section order.
            foreach (var rs in rptAllEntries())
            {
                rs.Save();
            }

            if (secType == RptSection.SectType.conclusion)
            {
                SrExchange.SaveConclFreeTextIndex(this);
            }

            // Non-empty free text is written as a selected entry named "FreeText", whatever label
            // preview mode showed.
            if (freeTextEntry != null && !string.IsNullOrEmpty(freeTextEntry._rptText))
            {
                freeTextEntry._selected = true;
                freeTextEntry.menuString = "FreeText";
                freeTextEntry.Save();
            }
            else
            {
                // Without free text, the INI slot just past the section's last entry is checked,
                // and a line with "|FreeText|" at character offset 9 is deleted. For conclusion
                // sections the FTI key is cleared too.
                var sect = realSection.section;
                var newIdx = realSection.lastEntryIdx + 1;
                var indexStr = string.Format("{0:D3}", newIdx);
                var entry = srExch.GetScriptEntry(indexStr, sect);
                if (!string.IsNullOrEmpty(entry) && entry.IndexOf("|FreeText|") == 9)
                {   // clean existing freeText entry in INI file
                    srExch.iniFile.WriteValue(indexStr, sect, (string)null);
                }
                if (secType == RptSection.SectType.conclusion)
                {   // clean concl FreeTextIndex
                    srExch.iniFile.WriteValue("FTI", rptSection.section, (string)null);
                }
            }

            // Report order is written under Concls_Display_Sq only when SetReportOrders has
            // supplied a list.
            if (reportOrders != null)
            {
                UpdateReportOrders("Concls_Display_Sq");
            }
            UpdateSectionDividers();
        }

        /// <summary>
        /// Runs only in designer mode. Each divider is stored as its one-based position counted
        /// without earlier dividers, so children [A, divider, B, divider, C] give 2 and 3.
        /// </summary>
        void UpdateSectionDividers()
        {
            if (!srExch.designerMode)
            {
                return;
            }
            var divs = rptAllEntries().Where(e => e.controlType == RptEntry.ControlType.divider).ToList();
            rptSection.msDividers.Clear();
            foreach (var ent in divs)
            {
                var iEnt = rptEntries.IndexOf(ent);
                iEnt -= rptSection.msDividers.Count();
                rptSection.msDividers.Add(iEnt + 1);
            }

            // Only the two named measurement sections persist their dividers, as a '|'-joined list
            // under General; with no dividers a null value is written.
            if (rptSection.secType == RptSection.SectType.measurment)
            {
                string secTag = null;
                foreach (var secIdx in rptSection.msDividers)
                {
                    if(string.IsNullOrEmpty(secTag))
                    {
                        secTag = secIdx.ToString();
                    }
                    else
                    {
                        secTag = secTag + '|' + secIdx.ToString();
                    }
                }
                if(rptSection.section.Equals("MSMT_ECHO_2DMM", StringComparison.CurrentCultureIgnoreCase))
                {
                    srExch.iniFile.WriteValue("MSMT1_UI_Divider", "General", secTag);
                }
                else if (rptSection.section.Equals("MSMT_ECHO_DOPPLER", StringComparison.CurrentCultureIgnoreCase))
                {
                    srExch.iniFile.WriteValue("MSMT2_UI_Divider", "General", secTag);
                }
            }

        }
        /// <summary>
        /// Writes the orders zero-based and '|'-joined under General. The scan checks how far the
        /// list matches 1, 2, 3, and so on: [1,2,3] reaches the count and writes an empty value,
        /// while [2,1,3] stops at once and is written as "1|0|2".
        /// </summary>
        public void UpdateReportOrders(string key)
        {
            // A null list writes nothing at all, whereas a natural order writes a null value.
            if (reportOrders == null) return;

            int ctr = 0;
            foreach (var rOrd in reportOrders)
            {
                ctr++;
                if (ctr != rOrd) break;
            }
            var newReportOrders = new List<int>(reportOrders);
            if (ctr == newReportOrders.Count)
            {   // clear the list as it exactly corresponds to natural indicies
                newReportOrders.Clear();
            }

            string value = null;
            foreach (var rOrd in newReportOrders)
            {
                if (string.IsNullOrEmpty(value))
                {
                    value = Convert.ToString(rOrd - 1);
                }
                else
                {
                    value = value + '|' + Convert.ToString(rOrd - 1);
                }
            }

            srExch.iniFile.WriteValue(key, "General", value);
        }

        /// <summary>
        /// Stores the new order and empties the nested subreports of the subreport whose text
        /// matches this group's menu string. Every selected entry under the group is then added
        /// back into the report collection.
        /// </summary>
        public void SetReportOrders(List<int> reportOrders_in)
        {
            reportOrders = reportOrders_in;
            Report subRpt = null;
            if (rptSection.report.subReports != null)
            {
                subRpt = rptSection.report.subReports.FirstOrDefault(sr => sr.rptText == menuString);
            }
            if (subRpt != null && subRpt.subReports != null)
            {
                subRpt.subReports.Clear();
            }

            foreach (var ent in rptAllEntries())
            {
                if (ent.selected)
                {
                    ent.UpdateReportCollection(false);
                }
            }
        }

        public List<int> GetReportOrders()
        {
            // Returns the stored list, not a copy.
            return reportOrders;
        }

        /// <summary>
        /// Hides biometry or fetus groups whose index is not below the exchange's plurality. The
        /// character after "MSMT_BIOMETRY_" is read as a digit, and the one after "FNDG_Fetus_" as
        /// a letter counted from 'A'. With plurality 2, "FNDG_Fetus_C" (index 2) is hidden while
        /// "FNDG_Fetus_B" (index 1) is not.
        /// </summary>
        internal bool IsGroupSectionHidden()
        {
            if (groupSection == null) return false;
            int plurality = srExch.plurality;

            var mSect = "MSMT_BIOMETRY_";
            if (groupSection.secType == RptSection.SectType.measurment && groupSection.section.StartsWith(mSect, StringComparison.CurrentCultureIgnoreCase) && (groupSection.section[mSect.Length] - '0') >= plurality)
            {
                return true;
            }

            var fSect = "FNDG_Fetus_";
            if (groupSection.secType == RptSection.SectType.finding && groupSection.section.StartsWith(fSect, StringComparison.CurrentCultureIgnoreCase) && (groupSection.section[fSect.Length] - 'A') >= plurality)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the section's flat list and keeps each entry whose group, or any group above it,
        /// is this one. Nested entries are therefore included, and section order is preserved.
        /// </summary>
        internal List<RptEntry> GetAllEntries()
        {
            List<RptEntry> ret = new List<RptEntry>();
            var sect = realSection;
            if (sect.rptAllEntries == null) return ret;

            foreach (var ent in sect.rptAllEntries)
            {
                var entGrp = ent.rptGroup;
                while (entGrp != null)
                {
                    if (entGrp == this)
                    {
                        ret.Add(ent);
                        break;
                    }
                    else if (entGrp.parent is RptGroup)
                    {
                        entGrp = entGrp.parent as RptGroup;
                    }
                    else
                    {
                        entGrp = null;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns direct child entries only; subgroups are skipped.
        /// </summary>
        public IEnumerable<RptEntry> GetOnlyMyRptEntries()
        {
            foreach (RptEntry ent in rptEntries.Where(rpt => rpt is RptEntry))
            {
                yield return ent;
            }
        }

        /// <summary>
        /// Yields direct entries first, then each subgroup's entries in turn, so the order follows
        /// groups rather than the visible list.
        /// </summary>
        public IEnumerable<RptEntry> GetMyRptEntries()
        {
            foreach (RptEntry ent in rptEntries.Where(rpt => rpt is RptEntry))
            {
                yield return ent;
            }

            foreach(RptGroup ent in rptEntries.Where(rpt => rpt is RptGroup))
            {
                foreach (RptEntry ent2 in ent.GetMyRptEntries())
                {
                    yield return ent2;
                }
            }
        }

        /// <summary>
        /// Walks depth-first in pre-order, yielding each subgroup before its own subgroups.
        /// </summary>
        public IEnumerable<RptGroup> GetMyRptGroups()
        {
            foreach (RptGroup ent in rptEntries.Where(rpt => rpt is RptGroup))
            {
                yield return ent;
                foreach (RptGroup ent2 in ent.GetMyRptGroups())
                {
                    yield return ent2;
                }
            }
        }

        /// <summary>
        /// A nested group takes its parent's state. A top-level group is disabled if either section
        /// lists it in hiddenGroups, and otherwise follows realSection.
        /// </summary>
        public bool Enabled()
        {
            if (parent is RptGroup)
            {
                return (parent as RptGroup).rptEnabled;
            }
            else
            {
                if(groupSection != null && groupSection.hiddenGroups != null && groupSection.hiddenGroups.Contains(this))
                {
                    return false;
                }else if(rptSection.hiddenGroups != null && rptSection.hiddenGroups.Contains(this))
                {
                    return false;
                }else
                {
                    return (realSection.rptEnabled);
                }
            }
        }

        public bool IsMultiLevelGroup()
        {
            return (parent is RptGroup);
        }
    }
}
