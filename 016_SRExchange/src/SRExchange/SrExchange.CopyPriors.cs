using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ComponentModel;
using System.Security;

namespace SRExchange
{
    // Class for SR - QuanoDorSR communication
    public partial class SrExchange:IDisposable
    {
        public enum GenderType
        {
            unknown = -1,
            female = 0,
            male = 1
        }

        /// <summary>
        /// Runs only in flat mode and adds at most one ga and one priors report for the whole
        /// exchange, driven by OBReportOrders. That is a '|'-separated list of "source^destination"
        /// items such as "ga^X|priors^Y". The new report either joins an existing parent section as
        /// a hidden group or is spliced into the report list right after rpt.
        /// </summary>
        private void SetGAPriorRpt(Report rpt)
        {
            if (!SPSettings.obFlatMode || rpt == null)
                return;

            // rpt's section comes from its directly linked section, or failing that from its
            // linked group's real section. Without one there is nothing to compare with the
            // destinations.
            RptSection currSec = null;
            if (rpt.linkedRptBase is RptSection)
                currSec = rpt.linkedRptBase as RptSection;
            else if (rpt.linkedGroup != null)
                currSec = rpt.linkedGroup.realSection;

            if (currSec == null)
                return;

            // Counts the reports already spliced in by this call, so that a second one lands after
            // the first instead of before it.
            int offset = 0;
            var reportOrderList = OBReportOrders.Split('|');
            foreach (string reportOrder in reportOrderList)
            {
                if (string.IsNullOrEmpty(reportOrder))
                    continue;

                var reportOrderItem = reportOrder.Split('^');
                // Items without exactly one '^' are ignored.
                if (reportOrderItem.Count() != 2)
                    continue;

                var SectSource = reportOrderItem[0];
                var SectDestination = reportOrderItem[1];

                // The comparison uses sort order. An item whose destination sorts after the
                // current section's ID is skipped for this rpt.
                if (currSec.SectionID.CompareTo(SectDestination) < 0)
                    continue;

                RptSection.SectType sectType = RptSection.SectType.ga;
                // The source token is parsed case-insensitively into a section type.
                Enum.TryParse(SectSource, true, out sectType);

                // rptGA and rptPriors hold the report created earlier, so each type is created at
                // most once per exchange.
                if (sectType == RptSection.SectType.ga && rptGA != null)
                    continue;
                if (sectType == RptSection.SectType.priors && rptPriors != null)
                    continue;

                // The target is rpt's parent section and its sub-reports when rpt has a parent.
                // Otherwise it is the main finding or measurement section matching rpt's type, or
                // the top-level reports when neither applies.
                RptSection rptSec = rpt.reportParent?.linkedRptBase as RptSection;

                BindingList<Report> reports = rpt.reportParent?.subReports;
                if (reports == null)
                {
                    if (rpt.secType == RptSection.SectType.finding && mainFNDG != null)
                        rptSec = mainFNDG;
                    else if (rpt.secType == RptSection.SectType.measurment && mainOB != null)
                        rptSec = mainOB;

                    if (rptSec != null)
                        reports = rptSec.report.subReports;
                    else
                        reports = this.reports;
                }

                // is this PriorGAReportSec exist?
                if (reports != null && reports.Any(r => r.secType == sectType))
                    continue;

                //create GA report
                RptSection sec = null;
                // Only ga and priors create a section. Any other parsed type leaves sec null, and
                // the item is skipped below.
                if (sectType == RptSection.SectType.ga && rptGA == null || sectType == RptSection.SectType.priors && rptPriors == null)
                {
                    sec = new RptSection(this, sectType);
                }

                if (sec == null)
                    continue;

                // create hidden group linked to existing OB section
                RptGroup group = sec.AddGroup(sectType.ToString());

                Report rptSnt = new Report(sec, null);

                if (rptSec != null) // linka to existing section, as visible section
                {
                    // The group shows inside rptSec, while groupSection keeps the newly built
                    // section reachable. A group parented to the new section is re-parented so
                    // that it sits in rptSec's tree.
                    group.rptSection = rptSec;
                    group.groupSection = sec; // keep a link;
                    if (group.parent == sec)
                        group.parent = rptSec;

                    // add entires/groups to existing section
                    if (sec.rptAllGroups != null)
                        rptSec.rptAllGroups.AddRange(sec.rptAllGroups);

                    // Hidden groups are numbered after all visible and hidden groups. For example,
                    // 4 visible groups plus this one as the 2nd hidden group give groupID 6.
                    rptSec.hiddenGroups.Add(group);
                    group.groupID = rptSec.rptGroups.Count + rptSec.hiddenGroups.Count;
                    if (rptSec.reportOrders != null)
                    {
                        // The order changes only when rpt's section is exactly the destination,
                        // and only relative to the group in rptSec that stands for that section.
                        if (currSec.SectionID == SectDestination)
                        {
                            var referenceGroup = rptSec.rptAllGroups.FirstOrDefault(g => g.realSection == currSec);
                            if (referenceGroup != null)
                            {
                                if (!rptSec.reportOrders.Contains(group.groupID)) // a group already in the order keeps its place
                                {
                                    // The new group goes straight after the reference group: with
                                    // reportOrders [1, 2, 5], reference ID 2 and groupID 6, the
                                    // list becomes [1, 2, 6, 5]. If the reference ID is not
                                    // listed, the new ID is appended.
                                    var pos = rptSec.reportOrders.IndexOf(referenceGroup.groupID);
                                    if (pos > -1)   // Add at end if not flipsheet (webmode friendly)
                                    {
                                        pos++;
                                        rptSec.reportOrders.Insert(pos, group.groupID);
                                    }
                                    else
                                        rptSec.reportOrders.Add(group.groupID);
                                }
                            }
                        }
                    }
                    // sentence of OB GA
                    rptSnt = new Report(group, null);

                    // add to report
                    rptSnt.AddToParent();
                }
                else    // insert to report tree
                {
                    // check the source section sentence to get the index
                    int idxReport = reports.IndexOf(rpt);
                    // The new report goes one past rpt's position plus offset, so with rpt at
                    // index 3 the first insert lands at 4 and the second at 5. When rpt is not in
                    // the list, the report is appended.
                    if (idxReport > -1)
                    {
                        idxReport++;
                        idxReport += offset;
                    }

                    if (idxReport == -1)
                        reports.Add(rptSnt);
                    else
                        reports.Insert(idxReport, rptSnt);
                }

                // Recording the report blocks another creation of this type in later items and
                // later calls.
                if (sectType == RptSection.SectType.ga)
                    rptGA = rptSnt;
                else
                    rptPriors = rptSnt;

                offset++;
            }
        }

        /// <summary>
        /// Rebuilds rptTables from every INI section whose name starts with "TBL_", then
        /// regenerates the table sentences through InsertTableToReports.
        /// </summary>
        internal void ReadRptTable()
        {
            rptTables.Clear();

            List<string> tableSectionNames = iniFile.GetSections().ToList().FindAll(s => s.StartsWith("TBL_"));

            if (tableSectionNames == null || tableSectionNames.Count == 0)
                return;

            RptTable rptTable = null;
            foreach (string sec in tableSectionNames)
            {
                // Key "001" of the table section holds the table source, which both
                // RptTable.Create and ParseStyle use.
                string source = iniFile.GetValue("001", sec);

                // create the table
                rptTable = RptTable.Create(source, this);

                // Get Table Name
                rptTable.tableName = sec.Remove(0, 4);
                // The name is the section name without the prefix, with underscores turned into
                // spaces: "TBL_Left_Atrium" becomes "Left Atrium".
                rptTable.tableName = rptTable.tableName.Replace('_', ' ');

                // Section Location
                string[] sectionIDs = iniFile.GetValue("Location", sec).Split('|');
                // Location is a '|'-separated list of section IDs, and the first one is where the
                // table is anchored.
                rptTable.locationRef = GetRptBase(sectionIDs[0]);

                // Add the table to the section
                foreach (string id in sectionIDs)
                {
                    // Every listed ID that resolves to an RptSection with a report gets that
                    // report linked to this table and turned into a table sentence.
                    // InsertTableToReports later finds those reports through linkedTable.
                    RptBase rptBase = GetRptBase(id);

                    if (rptBase != null && rptBase is RptSection)
                    {
                        RptSection rptSection = rptBase as RptSection;

                        if (rptSection.report != null)
                        {
                            rptSection.report.linkedTable = rptTable;
                            rptSection.report.sentenceType = Report.SentenceType.table;
                        }
                    }
                }

                // parse table style
                rptTable.ParseStyle(source, sec, iniFile);

                rptTables.Add(rptTable);
            }

            InsertTableToReports();
        }

        /// <summary>
        /// Regenerates reportsTBL with one table sentence per section-anchored table, whose
        /// sub-reports are the reports ReadRptTable linked to that table. A table anchored on
        /// anything but a section triggers the Assert and is left out.
        /// </summary>
        internal void InsertTableToReports()
        {
            if (rptTables == null || rptTables.Count() == 0)
                return;

            if (reportsTBL == null)
                reportsTBL = new BindingList<Report>();

            reportsTBL.Clear();

            foreach (var rptTable in rptTables)
            {
                Assert(rptTable.locationRef is RptSection, "Table location below Section is not supported at the moment.");

                // whether a table has a row below feature, the reports will be in the corresponding group.
                if (rptTable.locationRef is RptSection)
                {
                    RptSection rptTableSec = rptTable.locationRef as RptSection;
                    Report rpt = new Report(rptTable.tableName, Report.SentenceType.table);
                    rpt.linkedTable = rptTable;

                    BindingList<Report> reportList = null;
                    // Linked reports are looked up in the main finding or measurement section when
                    // the anchor has that type and that main section exists. Otherwise they are
                    // looked up among the top-level reports.
                    if (rptTableSec.secType == RptSection.SectType.finding && mainFNDG != null)
                        reportList = mainFNDG.report.subReports;
                    else if (rptTableSec.secType == RptSection.SectType.measurment && mainOB != null)
                        reportList = mainOB.report.subReports;
                    else
                        reportList = reports;

                    // ToList takes a snapshot, so later changes to reportList do not show in these
                    // sub-reports.
                    if (reportList != null && rptTable.locationRef is RptSection)
                        rpt.subReports = new BindingList<Report>(reportList.Where(r => r.linkedTable == rptTable).ToList());

                    this.reportsTBL.Add(rpt);
                }
            }
        }

        /// <summary>
        /// Re-reads the copy-prior settings only in designer mode; otherwise it does nothing.
        /// </summary>
        public void ReinitCopyPriors()
        {
            if (!designerMode)
                return;

            ReadRequestedCopyPrior();
        }

        /// <summary>
        /// Rebuilds requestedCopyPrior, which maps each section name to the distinct entry names
        /// whose prior values are copied. It then marks those entries through
        /// LinkCopyPriorToEntries.
        /// </summary>
        internal void ReadRequestedCopyPrior()
        {
            requestedCopyPrior.Clear();

            String[] keys = iniFile.GetKeys("CopyPrior");
            if (keys == null)
                return;

            foreach (var s in keys)
            {
                string destination = iniFile.GetValue(s, "CopyPrior");
                // The section name is the key without its last four characters, so key "Aorta_001"
                // gives "Aorta". Several keys can therefore feed one section.
                string sectionName = s.Substring(0, s.Length - 4);

                // Wall-motion and perfusion sections are left out while the matching analysis is
                // active.
                if (wallMotion && isWallMotionSection(sectionName))
                    continue;
                if (perfAnalysis && isPerfusionSection(sectionName))
                    continue;

                List<string> dest = null;
                if (requestedCopyPrior.ContainsKey(sectionName))
                {
                    dest = requestedCopyPrior[sectionName];
                }
                else   // first key
                {
                    dest = new List<string>();
                    requestedCopyPrior.Add(sectionName, dest);
                }

                // The literal value "MarkDescription" stands for the current MarkDescription text,
                // the same text LinkCopyPriorToEntries gives a mark image entry.
                if (destination == "MarkDescription")
                {
                    if (!dest.Contains(MarkDescription))    // P04_P10122215 to ignore duplicated entries
                        dest.Add(MarkDescription);
                }
                else if (!dest.Contains(destination))    // check duplicated entries
                    dest.Add(destination);
            }

            // update entries
            LinkCopyPriorToEntries();
        }

        /// <summary>
        /// Marks the entries named in requestedCopyPrior as historic and restores their saved
        /// status. Section names that do not resolve are skipped.
        /// </summary>
        internal void LinkCopyPriorToEntries()
        {
            foreach (var key in requestedCopyPrior.Keys)
            {
                RptSection rptSec = GetRptSection(key);
                if (rptSec == null)
                    continue;

                foreach (var entry in requestedCopyPrior[key])
                {
                    List<RptEntry> rptEntries = new List<RptEntry>();

                    // "*" selects every checkbox, multiselection or radio button entry of the
                    // section.
                    if (entry == "*")
                    {
                        rptEntries.AddRange(rptSec.rptAllEntries.Where(
                            e => e.controlType == RptEntry.ControlType.checkbox ||
                                 e.controlType == RptEntry.ControlType.multiselection ||
                                 e.controlType == RptEntry.ControlType.radiobutton));
                    }
                    else if (rptSec.secType == RptSection.SectType.priorimage && rptSec.menuString == "MarkImage")
                    {
                        // For a prior image section whose menuString is "MarkImage", the first
                        // entry is used whatever the requested name, and it is renamed to
                        // MarkDescription.
                        var priorImageEntry = rptSec.rptAllEntries[0];
                        priorImageEntry.menuString = MarkDescription;
                        rptEntries.Add(priorImageEntry);
                    }
                    else
                    {
                        // The entry is matched by menuString, ignoring case. A match with any
                        // other control type is not marked.
                        var temp = rptSec.rptAllEntries.Find(delegate (RptEntry e) { return e.menuString.Equals(entry, StringComparison.CurrentCultureIgnoreCase); });
                        if (temp != null && (temp.controlType == RptEntry.ControlType.checkbox || temp.controlType == RptEntry.ControlType.multiselection || temp.controlType == RptEntry.ControlType.radiobutton))
                            rptEntries.Add(temp);
                    }

                    foreach (RptEntry rptEntry in rptEntries)
                    {
                        rptEntry.isHistoric = true;
                        // The change is announced under the property name "isHistoric" before the
                        // saved status is applied.
                        rptEntry.RaiseEvent("isHistoric");

                        ReadEntryHistoricStatusFromIni(rptEntry);
                    }
                }
            }
        }

        internal void SaveEntriesHistoricStatus()
        {
            if (designerMode)
            {
                iniFile.RemoveSection("HistoricStatus");
                return;
            }

            foreach (ToDo todo in toDos)
            {
                foreach (RptEntry e in todo.rptSection.rptAllEntries.Where(e => e.isHistoric))
                {
                    string entryLoc = string.Format("{0}^{1}", e.realSection.SectionID, e.entryID);
                    string historicStatus = e.historicStatus.ToString();

                    if (e.priorEntry != null)
                    {
                        // Only linked or accepted entries with a prior entry also save the prior's
                        // flags: O/M for optional, T/U for selected, H/L for highlighted. Then
                        // comes the value: the input text, the selected radio choice, or the
                        // multiselection choices joined by '^', e.g.
                        // "accepted|M|T|L|Mild^Moderate".
                        if (e.historicStatus == RptEntry.HistoricStatus.linked || e.historicStatus == RptEntry.HistoricStatus.accepted)
                        {
                            historicStatus += "|" + (e.priorEntry._optional ? "O" : "M") +
                                              "|" + (e.priorEntry._selected ? "T" : "U") +
                                              "|" + (e.priorEntry._highlighted ? "H" : "L");


                            if (e.priorEntry.controlType == RptEntry.ControlType.inputbox)
                                historicStatus = historicStatus + "|" + e.priorEntry._stringValue;
                            else if (e.priorEntry.controlType == RptEntry.ControlType.radiobutton)
                            {
                                var selEntry = e.priorEntry.rptSubEntries.FirstOrDefault(se => se.selected);
                                // A radio button with no selected choice writes no fifth token.
                                if (selEntry != null)
                                    historicStatus = historicStatus + "|" + selEntry.menuString;
                            }
                            else if (e.priorEntry.controlType == RptEntry.ControlType.multiselection)
                            {
                                var selEntries = e.priorEntry.rptSubEntries.Where(se => se.selected);
                                string selEntr = null;
                                foreach (var se in selEntries)
                                {
                                    if (!string.IsNullOrEmpty(selEntr))
                                        selEntr += "^";
                                    selEntr += se.menuString;
                                }

                                if (!string.IsNullOrEmpty(selEntr))
                                    historicStatus = historicStatus + "|" + selEntr;
                            }
                        }
                    }

                    iniFile.WriteValue(entryLoc, "HistoricStatus", historicStatus);
                }
            }
        }

        /// <summary>
        /// Reads back a value written by SaveEntriesHistoricStatus. An empty or missing value
        /// changes nothing, and an unparsable first token leaves the status as it was.
        /// </summary>
        internal void ReadEntryHistoricStatusFromIni(RptEntry rptEntry)
        {
            string entryLoc = string.Format("{0}^{1}", rptEntry.realSection.SectionID, rptEntry.entryID);
            string value = iniFile.GetValue(entryLoc, "HistoricStatus");
            if (string.IsNullOrEmpty(value))
                return;

            string[] tokens = value.Split('|');

            RptEntry.HistoricStatus status = RptEntry.HistoricStatus.noPrior;
            if (Enum.TryParse(tokens[0], out status))
                rptEntry.SetHistoricStatus(status);

            // With at least four tokens the prior entry is rebuilt: it is created if missing,
            // refilled from the current entry, then given the saved flags, which overwrite what
            // CopyEntry brought over.
            if (tokens.Count() >= 4)
            {
                if (rptEntry.priorEntry == null)
                    rptEntry.priorEntry = new RptEntry();

                rptEntry.priorEntry.entryType = rptEntry.entryType;
                rptEntry.priorEntry.CopyEntry(rptEntry);

                // Any token other than "M" means optional, while selected and highlighted need
                // exactly "T" and "H".
                rptEntry.priorEntry._optional = (tokens[1] == "M") ? false : true;
                rptEntry.priorEntry._selected = (tokens[2] == "T") ? true : false;
                rptEntry.priorEntry._highlighted = (tokens[3] == "H") ? true : false;

                if (tokens.Count() > 4)
                {
                    if (rptEntry.controlType == RptEntry.ControlType.inputbox)
                    {
                        double temp = 0.0;
                        // A numeric value is stored as a number and its text is regenerated from
                        // it, so the text can differ from what was saved, e.g. trailing zeros are
                        // dropped. Non-numeric text is kept as is.
                        if (double.TryParse(tokens[4], out temp))
                        {
                            rptEntry.priorEntry._inputValue = temp;
                            rptEntry.priorEntry._stringValue = rptEntry.priorEntry._inputValue.ToString();
                        }
                        else
                            rptEntry.priorEntry._stringValue = tokens[4];
                    }
                    else if (rptEntry.controlType == RptEntry.ControlType.radiobutton)
                    {
                        // All choices are cleared first. The prior counts as selected only if the
                        // saved name matches a sub-entry, ignoring case.
                        rptEntry.priorEntry._selected = false;
                        foreach (var se in rptEntry.priorEntry.rptSubEntries)
                            se._selected = false;

                        var sEntry = rptEntry.priorEntry.rptSubEntries.FirstOrDefault(se => se.menuString.Equals(tokens[4], StringComparison.CurrentCultureIgnoreCase));
                        if (sEntry != null)
                        {
                            sEntry._selected = true;
                            rptEntry.priorEntry._selected = true;
                        }
                    }
                    else if(rptEntry.controlType == RptEntry.ControlType.multiselection)
                    {
                        rptEntry.priorEntry._selected = false;
                        foreach (var se in rptEntry.priorEntry.rptSubEntries)
                            se._selected = false;   // reset
                        // Each '^'-separated name that matches a sub-entry is selected, and
                        // unknown names are ignored.
                        string[] selEntries = tokens[4].Split('^');
                        foreach(var selEntry in selEntries)
                        {
                            var sEntry = rptEntry.priorEntry.rptSubEntries.FirstOrDefault(se => se.menuString.Equals(selEntry, StringComparison.CurrentCultureIgnoreCase));
                            if (sEntry != null)
                            {
                                sEntry._selected = true;
                                rptEntry.priorEntry._selected = true;
                            }
                        }

                    }
                }
            }
        }

        public bool Sign()
        {
            if (toDos.Any(t => t.done == false))
                return false;

            // Delete Copy Priors
            iniFile.RemoveSection("CopyPrior");

            iniFile.RemoveSection("HistoricStatus");

            return true;
        }

        /// <summary>
        /// Keys are reduced to file names before the images are added. sectionID 55 targets
        /// rptFindings, 99 targets rptConclusions, and any other value targets rptEndOfReport.
        /// </summary>
        public void AddSectionImages(int sectionID, List<KeyValuePair<string, string>> newImages)
        {
            List<KeyValuePair<string, string>> imageList = new List<KeyValuePair<string, string>>();
            foreach (var item in newImages)
                imageList.Add(new KeyValuePair<string, string>(System.IO.Path.GetFileName(item.Key), item.Value));

            RptFindingSection rptFindingSection = this.rptEndOfReport;
            if (sectionID == 55)
                rptFindingSection = this.rptFindings;
            else if (sectionID == 99)
                rptFindingSection = this.rptConclusions;

            rptFindingSection.AddEmbeddedImages(imageList);
        }
        public void RemoveSectionImages(string sectionID)
        {
            // Only a finding section is cleared and marked dirty. Any exception from the lookup or
            // the clearing is caught and discarded, so the caller never sees one.
            try
            {
                RptSection rptSection = GetRptSection(sectionID);
                if (rptSection != null && rptSection is RptFindingSection)
                {
                    RptFindingSection rptFindingSection = rptSection as RptFindingSection;
                    rptFindingSection.ClearImages();
                    SetDirty();
                }

            }
            catch { }
        }

    }
}
