using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SRExchange
{
    // Class storing information to compute status of Section ToDos
    public class ToDo : INotifyPropertyChanged
    {
        private bool _done;

        /// <summary>
        /// menuString, optional, secType, rptEnabled and srExch all read through to rptSection.
        /// </summary>
        public string menuString {
            get { return this.rptSection.menuString; }
        }

        public bool optional {
            get { return this.rptSection.optional; }
            set { SetOptional(value); }
        }

        public bool done {
            get { return _done; }
            set { SetDone(value); }
        }

        public RptSection.SectType secType {
            get { return this.rptSection.secType; }
        }

        public RptSection rptSection { get; protected set; }

        public bool rptEnabled {
            get { return rptSection.rptEnabled; }
        }

        internal SrExchange srExch
        {
            get { return this.rptSection.srExch; }
        }

        /// <summary>
        /// Adds every selected entry of every procedure section to this section's prerequisites,
        /// skipping duplicates, then raises rptEnabled so bound views re-read it.
        /// </summary>
        public void ToDo_RptEnableOverride()
        {
            foreach (RptSection item in srExch.rptSections.Where(rptS => rptS.secType == RptSection.SectType.procedure))
            {
                foreach (RptEntry rpt in item.rptAllEntries.Where(rp => rp.selected))
                {
                    if (!rptSection.preReqEntries.Contains(rpt))
                        rptSection.preReqEntries.Add(rpt);
                }
            }
            PropertyChanged(this, new PropertyChangedEventArgs("rptEnabled"));
        }

        /// <summary>
        /// Starts with an empty delegate, so it can be invoked without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Entries are added without notification, writing the field directly. The done value left
        /// after construction is the one computed for the last entry added.
        /// </summary>
        public ToDo(RptSection rptSection_in)
        {
            rptSection = rptSection_in;
            _done = false;
            rptSection_in.PropertyChanged += rptSection_PropertyChanged;
            foreach (var rptEntry in rptSection.rptAllEntries)
                this.AddEntry(rptEntry, false);

            foreach (var grp in rptSection.rptGroups)
            {
                if (grp.freeTextEntry != null)
                    this.AddEntry(grp.freeTextEntry, false);
            }
        }

        /// <summary>
        /// Computes the state after rptEntry_in changed. It starts from the current value and
        /// returns that unchanged for an entry that belongs neither to the section's entries nor to
        /// a group's free text.
        /// </summary>
        private bool IsDone(RptEntry rptEntry_in)
        {
            bool done = _done;

            // Check secType to see if it's ok....
            if (rptSection.rptAllEntries.Contains(rptEntry_in) || rptSection.rptGroups.Any(g => g.freeTextEntry == rptEntry_in))
            {
                // Set when the section type needs minimum entries and some group has a mandatory
                // entry; then only the per-group rule decides.
                bool notReqAllEPR = false;

                // Minimum configurable entries for:
                // Measurements, Findings, Information
                if ((rptSection.secType == RptSection.SectType.measurment && srExch.SSettings.reqMSMT) ||
                    (rptSection.secType == RptSection.SectType.finding && srExch.SSettings.reqFNDG) ||
                    (rptSection.secType == RptSection.SectType.information))
                {
                    foreach (var rptGroup_ in rptSection.rptGroups)
                    {
                        if (rptGroup_.rptAllEntries().Exists(re => re.optional == false)) // at least one mandatory entry
                            notReqAllEPR = true;
                    }

                    if (notReqAllEPR)
                    {
                        foreach (var rptGroup_ in rptSection.rptGroups)
                        {
                            // Every group must have no unselected mandatory entry and no selected
                            // entry that is only linked to its prior. The first failing group
                            // makes the result false.
                            done = !rptGroup_.rptAllEntries().Exists(delegate (RptEntry re) { return ((re.optional == false && re.selected == false) || (re.selected && re.isHistoric && re.historicStatus == RptEntry.HistoricStatus.linked)); });
                            if (!done)
                                break;
                        }
                    }
                }

                if (!notReqAllEPR)
                {
                    // The hard-stop rules apply only when cptHardStop has entries.
                    if (srExch.cptHardStop != null && srExch.cptHardStop.collection.Count > 0)
                    {
                        if (rptEntry_in.secType == RptSection.SectType.procedure)
                        {
                            if (srExch.cptHardStop.collection.ContainsKey(rptEntry_in))
                            {
                                this.done = rptEntry_in.selected;

                                List<RptBase> indications = srExch.cptHardStop.collection[rptEntry_in];

                                // Force to re-evaluate exam indication todo item
                                ToDo indicationToDo =
                                    srExch.toDos.FirstOrDefault(t => t.secType == RptSection.SectType.indication);
                                if (indicationToDo != null && indications != null && indications.Count > 0)
                                    indicationToDo.done = indicationToDo.IsDone(indicationToDo.rptSection.rptAllEntries.FirstOrDefault());
                            }
                        }
                        else if (rptEntry_in.secType == RptSection.SectType.indication)
                        {
                            // When some procedure key is selected, an indication is done only if
                            // one of those procedures lists a selected entry, or a group whose
                            // entries are all selected, among its indications. With no procedure
                            // selected, the general rule below applies.
                            done = rptEntry_in.selected;

                            // This is a soft check, to indicate some exam selections.
                            IEnumerable<RptBase> selectedProcedures = srExch.cptHardStop.collection.Keys.Where(re => re is RptEntry && ((re as RptEntry).selected));
                            if (selectedProcedures != null && selectedProcedures.Count() > 0)
                            {
                                foreach (var keyProcedure in selectedProcedures)
                                {
                                    if (srExch.cptHardStop.collection[keyProcedure].Any(re => re is RptEntry && ((re as RptEntry).selected) ||
                                                                                              (re is RptGroup && (re as RptGroup).rptEntries.All(e => e is RptEntry && (e as RptEntry).selected))
                                                                                              ))
                                    {
                                        done = true;
                                        return done;
                                    }
                                }

                                done = false;
                                return done;
                            }
                        }
                    }

                    // General rule: done when this entry is selected and not merely linked to a
                    // prior, or else when any group has such a selected entry.
                    if (rptEntry_in.selected &&
                        !(rptEntry_in.isHistoric && rptEntry_in.historicStatus == RptEntry.HistoricStatus.linked))
                    {
                        done = true;
                    }
                    else
                    {
                        done = false;
                        foreach (var rptGroup_ in rptSection.rptGroups)
                        {
                            if (rptGroup_.rptAllEntries() != null)
                            {
                                IEnumerable<RptEntry> selectedEntries = rptGroup_.rptAllEntries().Where(re => re.selected && !(re.isHistoric && re.historicStatus == RptEntry.HistoricStatus.linked));
                                if (selectedEntries != null && selectedEntries.Count() > 0)
                                {
                                    // In sectional view, finding input boxes with rules are not counted.
                                    if (srExch.SPSettings.sectionalView)
                                    {
                                        // In sectional view, a group whose only such entries are
                                        // finding input boxes with rules counts only if its
                                        // free-text entry is selected.
                                        if (selectedEntries.Any(re => !(re.secType == RptSection.SectType.finding && re.hasRule && re.controlType == RptEntry.ControlType.inputbox))
                                                               ||
                                                               (rptGroup_.freeTextEntry != null &&
                                                                rptGroup_.freeTextEntry.selected))
                                        {
                                            done = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        done = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return done;
        }

        /// <summary>
        /// Subscribes to the entry and recomputes done. With notify false the field is written
        /// directly, so no "done" event is raised.
        /// </summary>
        internal void AddEntry(RptEntry rptEntry_in, bool notify = true)
        {
            rptEntry_in.PropertyChanged += rptEntry_PropertyChanged;
            if (notify)
                done = IsDone(rptEntry_in);
            else
                _done = IsDone(rptEntry_in);
        }

        private void rptEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection and historic status affect the result; other entry properties are
            // ignored.
            if (e.PropertyName == "selected" || e.PropertyName == "historicStatus")
            {
                RptEntry rptEntry = (RptEntry)sender;
                done = IsDone(rptEntry);
            }
        }

        private void rptSection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "rptEnabled")
                PropertyChanged(this, new PropertyChangedEventArgs("rptEnabled"));
            else if (e.PropertyName == "optional")
                PropertyChanged(this, new PropertyChangedEventArgs("optional"));
            else if (e.PropertyName == "menuString")
                PropertyChanged(this, new PropertyChangedEventArgs("menuString"));
        }

        /// <summary>
        /// Returns the previous value and raises "done" only when the value changed.
        /// </summary>
        internal bool SetDone(bool done_in)
        {
            bool ret = _done;
            _done = done_in;
            if (ret != _done)
                PropertyChanged(this, new PropertyChangedEventArgs("done"));
            return ret;
        }

        /// <summary>
        /// Delegates to the section and compares against the section's value afterwards, so the
        /// event follows the section's actual change. Returns the previous value.
        /// </summary>
        internal bool SetOptional(bool optional_in)
        {
            bool ret = this.rptSection.optional;
            this.rptSection.SetOptional(optional_in);
            if (ret != this.rptSection.optional)
                PropertyChanged(this, new PropertyChangedEventArgs("optional"));
            return ret;
        }
    }

    /// <summary>
    /// Treats strings as equal when they match ignoring case, and asserts when the case differs:
    /// "Aorta" and "aorta" are equal but trigger the assertion.
    /// </summary>
    public class StringEqualityComparer : IEqualityComparer<string>
    {
        private SrExchange srExchange;
        public StringEqualityComparer(SrExchange srExchange_in)
        {
            srExchange = srExchange_in;
        }

        public bool Equals(string s1, string s2)
        {
            if (s1.Equals(s2, StringComparison.CurrentCultureIgnoreCase))
            {
                // Check useCase insensitive string match between Sr and SrExchange, shouldn't happen in general.
                srExchange.Assert(s1.Equals(s2, StringComparison.CurrentCulture),
                                  "Check case-sensitivity: [" + s2 + "] vs [" + s1 + "]");
                return true;
            }
            return false;
        }

        public int GetHashCode(string str)
        {
            // Uses the same case-insensitive rule as Equals, so strings that differ only in case
            // get equal hashes, as hashed collections require.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(str);
        }
    }
    /// <summary>
    /// Holds a finding section's table layout: column count plus the class names for the table and
    /// for even and odd rows.
    /// </summary>
    public class TabifyFindingsInfo
    {
        public RptSection findingRptSection;
        public RptGroup group;
        public string findingSection;

        public string tableClass;
        public string rowClassEven;
        public string rowClassOdd;
        public int columnCount;

        public bool defaultAll;

        public const string defaultColString = "2";
        public const int defaultColInt = 2;
        public const string defaultEven = "even-table-row";
        public const string defaultOdd = "odd-table-row";
        public const string defaultTable = "table-row-2";

        // only intialized when TableRow3 is parsed, to avoid overhead when not in use.
        public TabifyFindingsInfo(string section, int colcount, string tClass,
            string rcEven, string rcOdd)
        {
            findingSection = section;
            columnCount = colcount;
            tableClass = tClass;
            rowClassEven = rcEven;
            rowClassOdd = rcOdd;
        }

        /// <summary>
        /// Uses the default two columns and default class names, and marks defaultAll.
        /// </summary>
        public TabifyFindingsInfo(string section) : this(section, defaultColInt, defaultTable, defaultEven, defaultOdd)
        {
            this.findingSection = section;
            defaultAll = true;
        }

        public override string ToString()
        {
            // Joins the settings with '^', e.g. "S^2^table-row-2^even-table-row^odd-table-row" for
            // the one-argument constructor with section "S".
            return findingSection + "^" + columnCount.ToString() + "^" + tableClass + "^" + rowClassEven + "^" + rowClassOdd;
        }
    }
}
