using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;


namespace SRExchange {
    /// <summary>
    /// The parent is normally an RptGroup. The designer copy constructor makes it another entry,
    /// and the parameterless constructor leaves it null; in both cases rptGroup and realSection are
    /// null, secType is unknown and srExch falls back to SrExchange.current.
    /// </summary>
    public class RptEntry : RptBase
    {
        /// <summary>
        /// Static, so a single formatter instance is shared by every entry in the process.
        /// </summary>
        public static OutputValueFormatter outputValueFormatter = new OutputValueFormatter();

        /// <summary>
        /// Members start at 1, so default(ControlType) is 0 and matches no member. The first
        /// constructor starts from that value and replaces it only for the selection, input and CAL
        /// entry kinds.
        /// </summary>
        public enum ControlType {
            checkbox = 1,
            radiobutton,
            multiselection,
            inputbox,
            calculated,
            divider,
            blank,
            image
        }
        /// <summary>
        /// DIVIDER is 0, so an entry whose stored line is missing, short or has an unknown code
        /// stays a DIVIDER, and Save never writes such an entry.
        /// </summary>
        public enum EntryType {
            DIVIDER = 0,
            BRM,        //bitmap radio menu < == RADIO BITMAP MENU
            BRO,        //bitmap multi-selection menu < == MULTI-SELECTION BITMAP MENU
            BDR,        //bitmap input box (MM:SS value input) < == INPUT BIT-MAP VARIABLE
            BMS,        //bitmap select range < == SELECTION OFF SECTION BIT-MAP MENU
            MMR,        //manual input box (1.2mm input) < either part of BMS function (minRange, maxRange are NOT null) OR stand alone (minRange and maxRange are null)
            MOB,        //manual input box by Observation (GA) required for calculation < == BOTH OBSERVED AND EXPECTED MEASUREMENT
            CAL,        //calculation box //calculated manual entry
            IGN,        //entries that take no ID
            UNKNOWN,    //line that could not be parsed
            // Entry kinds the reading panel's SR pane and preview (010) test for; no template line
            // is parsed as one of them here.
            FreeText, Label, MMR_ks, RiskScore, MultiSelect, Progression, MorphomometricProfiling
        }

        /// <summary>
        /// SetPriorEntryValue sets linked when a prior value is attached, and SetHistoricStatus
        /// chooses accepted or rejected. SetSelected and SetValue turn accepted into rejected once
        /// the current selection or value moves away from the prior one.
        /// </summary>
        public enum HistoricStatus
        {
            noPrior = 0,
            linked = 1,
            accepted = 2,
            rejected = 3
        }

        private ControlType _controlType;
        public ControlType controlType
        {
            get { return _controlType; }
            // Acts only on a real change: it raises controlType and marks the exchange dirty, so
            // reassigning the same kind, as the load path often does, does nothing.
            internal set
            {
                if (_controlType != value)
                {
                    _controlType = value;
                    OnPropertyChange("controlType");
                    srExch.SetDirty();
                }
            }
        }
        //-----------------------------------------------------------------------------------
        //"hasRule" is not mechanically maintained, since BaseControl v1.0.0.57.
        //This flag only works as cache (possibly "false" when rule exists in SR)
        public bool hasRule {get; internal set;}
        /// <summary>
        /// True whenever outputFormat holds text. outputFormat is a plain public field, so no
        /// change notification goes with it.
        /// </summary>
        public bool hasOutputFormat
        {
            get
            {
                return !string.IsNullOrEmpty(outputFormat);
            }
        }

        /// <summary>
        /// Detached copy of the prior study's entry. SetPriorEntryValue builds it,
        /// SetHistoricStatus copies it into this entry on accepted, and drops it on rejected.
        /// </summary>
        internal RptEntry priorEntry { get; set; }

        internal RptEntry()
        {
        }

        /// <summary>
        /// Builds the detached copy with the parameterless constructor, so the copy belongs to no
        /// group and its setters use SrExchange.current; an existing copy is reused and
        /// overwritten.
        /// </summary>
        public void SetPriorEntryValue(RptEntry priorEntry_in)
        {
            if (priorEntry == null)
            {
                priorEntry = new RptEntry();
            }
            // The type goes across first because CopyEntry begins by asserting that source and
            // target types match.
            priorEntry.entryType = priorEntry_in.entryType;
            priorEntry.CopyEntry(priorEntry_in);
            historicStatus = HistoricStatus.linked;
        }

        /// <summary>
        /// Raw list text from field 11 of an input entry's stored line; _listItemsCache holds its
        /// split form once GetListItems has built it.
        /// </summary>
        internal string _listItems;
        internal string[] _listItemsCache;
        public string[] listItems
        {
            get
            {
                return GetListItems();
            }
        }

        /// <summary>
        /// Returns the cached array once it is built, so later edits to _listItems are not seen
        /// until _listItemsCache is set back to null. Text containing '$' first goes through
        /// dbMacro.ExpandMacros with this entry as context, and the result is split on both '~' and
        /// '|': "Yes~No|Maybe" gives three items. Empty or null text leaves the cache null, so each
        /// call retries and returns null.
        /// </summary>
        private string[] GetListItems()
        {
            if (_listItemsCache != null)
                return _listItemsCache;

            // validate variables
            string listEntries = _listItems;
            if (!string.IsNullOrEmpty(listEntries) && listEntries.Contains('$'))
            {
                listEntries = srExch.dbMacro.ExpandMacros(listEntries, true, this);
            }
            if (!string.IsNullOrEmpty(listEntries))
            {
                _listItemsCache = listEntries.Split(new char[] { '~', '|' });
            }
            return _listItemsCache;
        }

        /// <summary>
        /// Returns the linked table's name only when the real section is hidden by a table.
        /// Otherwise, including when the entry has no real section, it returns an empty string.
        /// </summary>
        public string getRptSectionTable()
        {
            if (realSection != null && realSection.isHiddenByTable)
            {
                return this.realSection.report.linkedTable.tableName;
            }
            else
            {
                return string.Empty;
            }
        }

        public string outputFormat;

        public bool hasSentenceSpec { get; internal set; }
        /// <summary>
        /// Reached through the parent group; null for entries whose parent is not an RptGroup.
        /// </summary>
        internal RptSection realSection
        {
            get
            {
                return rptGroup?.realSection;
            }
        }

        /// <summary>
        /// Latches: it becomes true the first time inXYTMode is set true, and nothing in this class
        /// sets it back.
        /// </summary>
        public bool wasInXYTMode { get; private set; }
        private bool _inXYTMode;
        public bool inXYTMode
        {
            get
            {
                return _inXYTMode;
            }
            set
            {
                bool changed = (_inXYTMode == value) ? false : true;
                _inXYTMode = value;
                if (value) wasInXYTMode = true;
                // Both notifications fire only on a change; highlighted is raised too because its
                // displayed color depends on this mode.
                if (changed)
                {
                    OnPropertyChange("inXYTMode");
                    OnPropertyChange("highlighted"); //color changes
                }
            }
        }

        /// <summary>
        /// Takes the first sentence spec whose entry list contains this instance and refreshes the
        /// hasSentenceSpec cache as a side effect. When the exchange has no specs, it returns null
        /// without touching the cache.
        /// </summary>
        public SentenceSpec GetSentenceSpecs()
        {
            if (srExch?.sentenceSpecs == null) return null;
            SentenceSpec sentenceSpec = srExch.sentenceSpecs.FirstOrDefault(ss => ss.rptEntries.Contains(this));
            hasSentenceSpec = sentenceSpec != null;
            return sentenceSpec;
        }

        /// <summary>
        /// Setting true runs the rule at once through SetRuleEnabled. Both directions do nothing
        /// while the hasRule cache is false.
        /// </summary>
        public bool enableRule
        {
            get { return GetRuleEnabled(); }
            set { SetRuleEnabled(value); }
        }

        public bool isRuleApplied
        {
            get { return GetIsRuleApplied(); }
        }

        public string rangeText
        {
            get { return GetRangeText(true); }
        }

        /// <summary>
        /// Taken from the group, with unknown for an entry outside a group.
        /// </summary>
        public override RptSection.SectType secType
        {
            get
            {
                if (rptGroup == null) return RptSection.SectType.unknown;
                return rptGroup.secType;
            }
        }

        /// <summary>
        /// A null setting on the exchange counts as off.
        /// </summary>
        public bool enableOBCalculation
        {
            get
            {
                if (srExch.enableOBCalculation.HasValue)
                    return srExch.enableOBCalculation.Value;
                return false;
            }
        }

        private EntryType _entryType;
        public EntryType entryType
        {
            get { return _entryType; }
            // Like controlType, this raises and marks dirty only on a real change. Assigning
            // DIVIDER to a fresh entry, whose field already holds 0, is therefore silent.
            internal set
            {
                if (_entryType != value)
                {
                    _entryType = value;
                    OnPropertyChange("entryType");
                    srExch.SetDirty();
                }
            }
        }

        /// <summary>
        /// Raw report text. Reads go through GetRptText, which substitutes calRptTxt for CAL
        /// entries, and writes go through SetRptText, which may refuse them.
        /// </summary>
        internal string _rptText;
        public string rptText
        {
            get { return GetRptText(); }
            set { SetRptText(value); }
        }

        /// <summary>
        /// Backing flag that GetSelected may mask for measurement BMS and CAL entries; the public
        /// setter always goes through SetSelected with option 0.
        /// </summary>
        internal bool _selected;
        public bool selected
        {
            get { return GetSelected(); }
            set { SetSelected(value); }
        }

        /// <summary>
        /// Designer-mode copies of raw fields 5, 6 and 7 that begin with "$MXML".
        /// FillMenuInputValueType keeps them verbatim, and SaveMenuInputValueType writes them back
        /// in place of the parsed value and range.
        /// </summary>
        internal struct MXMLValues
        {
            internal string fifthPosition;
            internal string sixthPosition;
            internal string seventhPosition;
        }
        internal MXMLValues mXMLValues;

        /// <summary>
        /// Numeric form of the value, null when the text does not parse. For CAL entries it holds
        /// the computed result, and for MOB entries the manual measurement.
        /// </summary>
        internal double? _inputValue; // double inputValue or Manual MOB input
        /// <summary>
        /// Text form of the value; the alphanumeric kinds named in AllowAlphaNum may hold text here
        /// while _inputValue is null.
        /// </summary>
        internal string _stringValue; // string inputValue
        /// <summary>
        /// GetValue formats reads; writes go through SetValue, which parses, reselects, saves, runs
        /// rules and rebuilds the report.
        /// </summary>
        public string inputValue
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The group's menu text, or empty outside a group. It is also the last part of the path
        /// built by GetTemplateGroupStrings, and its last letter gives the fetus index used in EFW
        /// keys.
        /// </summary>
        public string groupName
        {
            get
            {
                if (rptGroup == null) return string.Empty;
                return rptGroup.menuString;
            }
        }

        /// <summary>
        /// false means mandatory, "M" in field 1. The setter may refresh conclusion text and copy
        /// findings.
        /// </summary>
        internal bool _optional;
        public bool optional
        {
            get { return _optional; }
            set { SetOptional(value); }
        }

        /// <summary>
        /// Drives conclusion inclusion for findings. For measurement BMS and CAL entries it also
        /// decides whether a stored selection reads as selected.
        /// </summary>
        internal bool _highlighted;
        public bool highlighted
        {
            get { return _highlighted; }
            set { SetHighlighted(value); }
        }

        private string _minRange;
        /// <summary>
        /// The raw text may be a number or an "@" expression; outside designer mode the getter
        /// evaluates the expression each time it is read.
        /// </summary>
        public string minRange
        {
            get
            {
                return GetMinRange();
            }
            internal set 
            { 
                SetMinRange(value); 
            }
        }

        private string _maxRange;
        public string maxRange
        {
            get
            {
                return GetMaxRange();
            }
            internal set
            {
                SetMaxRange(value);
            }
        }

        /// <summary>
        /// The backing field is a plain int, so the getter never yields null. SetPrecision stores 0
        /// when given null, and -1 selects unformatted output in GetValue and GetRangeText.
        /// </summary>
        private int _precision = 0;
        public int? precision
        {
            get { return _precision; }
            internal set { SetPrecision(value); }
        }

        /// <summary>
        /// Unit text from field 9, appended by GetRangeText; a change marks the exchange dirty and
        /// refreshes rangeText.
        /// </summary>
        private string _unitRange;
        public string unitRange
        {
            get { return _unitRange; }
            internal set { SetUnitRange(value); }
        }

        private string _GA;
        /// <summary>
        /// Gestational age text for MOB entries; SetGA also derives GAdays and can select or
        /// deselect the entry.
        /// </summary>
        public string GA
        {
            get { return _GA; }
            set { SetGA(value); }
        }

        private float? _GAdays;
        /// <summary>
        /// Gestational age in days; SetGAdays keeps GA in step and selects the entry when a value
        /// is set.
        /// </summary>
        public float? GAdays
        {
            get { return _GAdays; }
            set { SetGAdays(value); }
        }

        private float? _percentile;
        public float? percentile
        {
            get { return _percentile; }
            // Only a change marks the exchange dirty and raises percentile; UpdateOB_Percentiles
            // assigns through here.
            set
            {
                if (_percentile != value)
                {
                    _percentile = value;
                    srExch.SetDirty();
                    OnPropertyChange("percentile");
                }
            }
        }

        private bool _includeToEFW=   false;
        /// <summary>
        /// Only measurement MOB entries named after a ZTable.Percentile.PercType member can change
        /// it; SetIncludeToEFW ignores the value for every other entry.
        /// </summary>
        public bool includeToEFW
        {
            get { return _includeToEFW; }
            set { SetIncludeToEFW(value); }//adjust GAbyUS & EFW
        }

        /// <summary>
        /// Exists only for BRM and BRO entries and is created with the first sub entry. Its
        /// ListChanged handler renumbers menu orders 1..n after every add, move or delete.
        /// </summary>
        public BindingList<RptSubEntry> rptSubEntries { get; internal set; }
        internal RptBase parent { get; set; }
        /// <summary>
        /// null unless the parent is an RptGroup; report building and CAL evaluation below read
        /// through it directly.
        /// </summary>
        public RptGroup rptGroup
        {
            get
            {
                if (parent == null || !(parent is RptGroup)) return null;
                return parent as RptGroup;
            }
        }

        /// <summary>
        /// Normally a three-digit, zero-padded string. It is the key of the stored line and the
        /// number kept in reportOrders, and, compared as a string, the sort key for the entry's
        /// sentence.
        /// </summary>
        public string entryID { get; set; }
        /// <summary>
        /// Expression of a CAL entry, stored with a leading "@" by SetCalValue.
        /// </summary>
        private string _calValue;
        public string calValue
        {
            get { return _calValue; }
            internal set { SetCalValue(value); }
        }

        /// <summary>
        /// Readable copy of the CAL expression with entry IDs replaced by menu text; GetRptText
        /// shows this for CAL entries.
        /// </summary>
        private string calRptTxt;
        /// <summary>
        /// Mode read from field 11 of a CAL line. In mode 1, CalculateExpr treats a missing
        /// referenced value as 0 instead of leaving the result empty.
        /// </summary>
        internal int calMode;
        /// <summary>
        /// For a conclusion entry whose text names a finding section such as "FNDG_...", this holds
        /// that section's group. GetConclusionLinkedEntry and FindingSectionCopy use it to tie
        /// findings to conclusions.
        /// </summary>
        public RptGroup conclGroup { get; internal set; }
        /// <summary>
        /// Resolved through the group, so an entry outside any group uses the process-wide
        /// SrExchange.current.
        /// </summary>
        internal override SrExchange srExch
        {
            get
            {
                if (rptGroup == null) return SrExchange.current;
                return rptGroup.srExch;
            }
        }

        public bool isMandatoryNotInConclusion
        {
            get
            {
                return IsMandatoryNotInConclusion();
            }
        }
        /// <summary>
        /// Ignores whether the entry itself is selected; IsIncludedInConclusion adds that check. A
        /// finding qualifies when it is highlighted and, unless the reqFNDG setting is on, also
        /// mandatory, and only if a conclusion entry is linked to its finding group.
        /// </summary>
        public bool IsChosenForConclusion()
        {
            if (secType != RptSection.SectType.finding)
                return false;
            if (highlighted == true)
            {
                if (srExch.SSettings.reqFNDG == true || optional != true)
                {
                    return (GetConclusionLinkedEntry() != null);
                }
            }
            return false;
        }

        /// <summary>
        /// Read from the group, so the entry must belong to a group whenever this is read.
        /// </summary>
        public override bool rptEnabled
        {
            get
            {
                return rptGroup.rptEnabled;
            }
        }

        /// <summary>
        /// Set to -1 by the first constructor; the designer copy constructor carries the source's
        /// value across.
        /// </summary>
        public int RegressionID { get; set; }

        #region Basic

        /// <summary>
        /// Maps the entry kind to its first control. BRM starts as a checkbox and only becomes a
        /// radiobutton once the load path adds sub entries; BRO becomes multiselection, the input
        /// kinds an inputbox and CAL calculated.
        /// </summary>
        public RptEntry(RptGroup rptGroup_in, EntryType entryType_in)
        {
            // The parent must be set first because the entryType and controlType setters call
            // srExch.SetDirty, and srExch is found through the parent group.
            parent = rptGroup_in;
            entryType = entryType_in;
            controlType = default(ControlType);

            if (entryType == EntryType.BRM)
            {
                controlType = ControlType.checkbox;
            }
            else if (entryType == EntryType.BRO)
            {
                controlType = ControlType.multiselection;
            }
            else if (entryType == EntryType.BDR || entryType == EntryType.BMS || entryType == EntryType.MOB || entryType == EntryType.MMR)
            {
                controlType = ControlType.inputbox;
            }
            else if (entryType == EntryType.CAL)
            {
                controlType = ControlType.calculated;
            }

            // Stays "000" when the entry has no real section. Otherwise the section counter is
            // incremented before use, so a counter at 7 gives "008"; D3 pads to three digits but
            // does not cut longer numbers.
            entryID = "000";
            if (rptGroup != null && realSection != null)
            {
                realSection.lastEntryIdx++;
                entryID = string.Format("{0:D3}", realSection.lastEntryIdx);
                if (realSection.rptAllEntries == null)
                {
                    realSection.rptAllEntries = new List<RptEntry>();
                }
                // Registers the entry in the real section's list of all entries, which is created
                // on first use.
                realSection.rptAllEntries.Add(this);
            }

            hasRule = false;
            _inputValue = null;
            _stringValue = null;

            // SetPrecision maps null to 0. The field already holds 0, so no dirty mark or
            // rangeText event results.
            precision = null;  /* Setting to 0 will force to display integers only */
            _optional = true;
            _highlighted = false;
            RegressionID = -1;
            isHistoric = false;
        }

        /// <summary>
        /// The chained constructor runs first, so this entry is already registered and has used a
        /// number from the section counter before entryID is replaced by the stored key. The line
        /// is looked up by that key in the section named by rptGroup.rptSection, so a group is
        /// required. A missing line, fewer than five '|' fields or an unknown type code leaves a
        /// DIVIDER with only its ID.
        /// </summary>
        public RptEntry(RptGroup rptGroup_in, string entryID_in)
            : this(rptGroup_in, EntryType.DIVIDER)
        {
            entryID = entryID_in;
            string entryRawLine = srExch.iniFile.GetValue(entryID, rptGroup.rptSection.section);
            if (string.IsNullOrEmpty(entryRawLine)) return;

            // Common fields are 0 type code, 1 "M" for mandatory, 2 "T" for selected, 3 "H" for
            // highlighted and 4 menu text; later fields depend on the type. For example,
            // "BRM|O|T|L|Size|normal size^Heart|1|2|Small|Large" gives an optional, selected radio
            // entry with two sub entries, the first one chosen.
            string[] entries = entryRawLine.Split(new char[] { '|' });
            if (entries.Count() < 5) return;

            string commonDataType = entries[0];
            if (commonDataType == "BRM")
            {
                entryType = EntryType.BRM;
            }
            else if (commonDataType == "BRO")
            {
                entryType = EntryType.BRO;
            }
            else if (commonDataType == "BDR")
            {
                entryType = EntryType.BDR;
            }
            else if (commonDataType == "BMS")
            {
                entryType = EntryType.BMS;
            }
            else if (commonDataType == "MOB")
            {
                entryType = EntryType.MOB;
            }
            else if (commonDataType == "CAL")
            {
                entryType = EntryType.CAL;
            }
            else if (commonDataType == "MMR")
            {
                entryType = EntryType.MMR;
            }
            else
            {
                Assert(false, string.Format("Unrecognized Entry Type [{0}]->[{1}] {2}", realSection?.section, entryID, commonDataType));
                return;
            }

            // Any text other than "M", "T" or "H" reads as optional, unselected and not
            // highlighted, which matches the "O", "U" and "L" codes Save writes.
            _optional = (entries[1] == "M" ? false : true);
            _selected = (entries[2] == "T" ? true : false);
            _highlighted = (entries[3] == "H" ? true : false);
            _menuString = entries[4];

            // Fields from 5 on are parsed by type; a DIVIDER cannot reach this point because
            // unknown codes return above.
            switch (entryType)
            {
                case EntryType.BRM:
                case EntryType.BRO:
                    {
                        FillMenuSelectionType(entries);
                    }
                    break;
                case EntryType.BDR:
                case EntryType.BMS:
                case EntryType.MOB:
                case EntryType.MMR:
                case EntryType.CAL:
                    {
                        FillMenuInputValueType(entries);
                    }
                    break;
            }
            // Links a conclusion entry whose text starts with "FNDG_" to the finding group with
            // the same section name, ignoring case. The search tries mainFNDG's visible groups,
            // then its hidden groups, or, when there is no mainFNDG, the first group of the report
            // section with that name.
            if (realSection?.secType == RptSection.SectType.conclusion
                && _rptText.StartsWith("FNDG_", StringComparison.CurrentCultureIgnoreCase))
            {
                if (srExch.mainFNDG != null)
                {
                    conclGroup = srExch.mainFNDG.rptGroups.FirstOrDefault(g => g.groupSection.section.Equals(_rptText, StringComparison.CurrentCultureIgnoreCase) == true);

                    if (conclGroup == null)
                    {
                        conclGroup = srExch.mainFNDG.hiddenGroups.FirstOrDefault(g => g.groupSection.section.Equals(_rptText, StringComparison.CurrentCultureIgnoreCase) == true);
                    }
                }
                else
                {
                    RptSection realPrimarySection = srExch.rptSections.FirstOrDefault(s => s.section.Equals(_rptText, StringComparison.CurrentCultureIgnoreCase) == true);
                    if (realPrimarySection != null)
                    {
                        conclGroup = realPrimarySection.rptGroups.FirstOrDefault();
                    }
                }

            }
        }

        /// <summary>
        /// Designer-only copy that throws outside designer mode. The parent is the source entry,
        /// not a group, so the copy has no realSection, no entryID and no registration, and it uses
        /// SrExchange.current until it is placed in a group.
        /// </summary>
        public RptEntry(RptGroup rptGroup_in, RptEntry rptEntryIn)
        {
            if (!rptGroup_in.srExch.designerMode) throw new Exception("bad usage");
            parent = rptEntryIn; //not add to rptGroup yet
            entryType = rptEntryIn.entryType;
            controlType = rptEntryIn.controlType;
            RegressionID = rptEntryIn.RegressionID;
            baseCopy(rptEntryIn);
        }
        #endregion Constructors

        #region Designer
        /// <summary>
        /// Designer-only refresh of a MOB entry's range, flags, text and percentile from another
        /// entry; other modes and kinds are ignored.
        /// </summary>
        public void UpdateMOB(RptEntry rptEntryIn)
        {
            if (!srExch.designerMode) return;
            if (entryType != EntryType.MOB) return;
            baseCopy(rptEntryIn);
        }

        /// <summary>
        /// Writes backing fields directly, so no change events or dirty marks are raised.
        /// Percentile is copied only when the source has one, so an existing value is kept
        /// otherwise, and calValue only from a CAL source. Value, selection, units and sub entries
        /// are not copied.
        /// </summary>
        private void baseCopy(RptEntry rptEntryIn)
        {
            if (rptEntryIn.precision!=null)
               this._precision = rptEntryIn.precision.Value;

            if (rptEntryIn.percentile.HasValue) this._percentile = rptEntryIn._percentile;
            this._optional = rptEntryIn._optional;
            this._minRange = rptEntryIn._minRange;
            this._maxRange = rptEntryIn._maxRange;
            this._highlighted = rptEntryIn._highlighted;
            this._menuString = rptEntryIn._menuString;
            if (rptEntryIn.entryType == EntryType.CAL)
            {
                this._calValue = rptEntryIn._calValue;
            }
            this._rptText = rptEntryIn._rptText;
        }

        #endregion

        #region Menu Selection EntryType (BRM, BRO)

        /// <summary>
        /// Reads fields 5 onward of a BRM or BRO line. Field 5 holds the report text, with the
        /// group path after '^' that ParseGroupName reads. Field 6 lists the chosen menu orders
        /// joined by '^', field 7 the sub entry count, which is not read, and fields from 8 on the
        /// sub entry texts.
        /// </summary>
        private void FillMenuSelectionType(string[] values)
        {
            try
            {
                int caretPos = values[5].IndexOf('^');
                if (caretPos >= 0)
                {
                    // Only the part before '^' is report text; Save rebuilds the group path after
                    // it.
                    SetRptTextInternal(values[5].Substring(0, caretPos).Trim());

                }
                else
                {
                    SetRptTextInternal(values[5]);
                }

                // Stays a checkbox unless at least one non-empty sub entry field follows.
                controlType = ControlType.checkbox;
                // A line that ends after field 5 keeps just its text and its checkbox control.
                if (values.Count() <= 6) return; //stale entry


                string[] splitValues6 = values[6].Split(new char[] { '^' });
                List<int> dataList = new List<int>();
                foreach (string splitVal in splitValues6)
                {
                    // Blank and "0" parts are skipped, so "0" can stand for no choice.
                    if (string.IsNullOrEmpty(splitVal)) continue;
                    if (splitVal == "0") continue;
                    dataList.Add(Convert.ToInt32(splitVal));
                }

                // Sub entry i gets menu order i - 7, so field 8 is order 1. A blank field is
                // skipped but still uses up its number: for "A||C", C is matched against order 3
                // in field 6 and then renumbered to 2 by the ListChanged handler.
                for (int i = 8; i < values.Count(); ++i)//index 7 is sub entry size
                {
                    if (string.IsNullOrEmpty(values[i]))
                        continue;
                    if (rptSubEntries == null)
                    {
                        rptSubEntries = new BindingList<RptSubEntry>();
                        // The handler is attached before any Add, so each added sub entry is
                        // renumbered by its list position.
                        rptSubEntries.ListChanged += new ListChangedEventHandler(rptSubEntries_ListChanged);
                    }

                    if (entryType == EntryType.BRM)
                    {
                        controlType = ControlType.radiobutton;
                    }
                    else
                    {
                        controlType = ControlType.multiselection;
                    }

                    // The last argument tells the sub entry whether its order was listed in field
                    // 6.
                    RptSubEntry rptSubEntry = new RptSubEntry(this, values[i], i - 7, (dataList.IndexOf(i - 7) > -1));
                    rptSubEntries.Add(rptSubEntry);
                    rptSubEntry.PropertyChanged += new PropertyChangedEventHandler(rptSubEntry_PropertyChanged);
                    OnPropertyChange("rptSubEntries");
                }

                // Only the first listed order goes through SetSelected. For BRM that clears every
                // other sub entry, so a radio keeps one choice; for BRO the other listed choices
                // stay as constructed. SetSelected also saves the line and rebuilds the report
                // during the load.
                if (dataList.Count() > 0)
                    SetSelected(dataList.First(), true);
            }
            catch (SystemException)
            {
                // Index or conversion failures, such as a non-numeric order in field 6, are
                // reported through Assert and leave the remaining fields unread.
                Assert(false, string.Format("Failed initializing entry [{0}]->[{1}] {2}", realSection?.section, entryID, entryType));
            }

        }
        #endregion

        #region Input Value EntryType (BDR, BMS, MOB, MMR, CAL)

        /// <summary>
        /// Fills Input Entry Data
        /// </summary>
        /// <param name="values"></param>
        private void FillMenuInputValueType(string[] values)
        {
            // Reads fields 5 onward of an input line; the menu text taken from field 4 first loses
            // any group path after '^'.
            int indexOfCaret = _menuString.IndexOf('^');
            if (indexOfCaret >= 0) _menuString = _menuString.Substring(0, indexOfCaret).Trim();

            if (entryType == EntryType.CAL)
            {
                controlType = ControlType.calculated;
            }
            else if (entryType == EntryType.MMR && menuString.Equals("Place Holder", StringComparison.CurrentCultureIgnoreCase))
            {
                // An MMR entry titled "Place Holder" becomes a blank control, which SetSelected
                // always keeps unselected.
                controlType = ControlType.blank;
            }
            else
            {
                controlType = ControlType.inputbox;
            }

            try
            {
                if (entryType == EntryType.CAL)
                {
                    // For CAL, field 5 is the expression; the calValue setter adds the "@" prefix
                    // and builds the readable calRptTxt.
                    calValue = values[5];
                }
                else if (!string.IsNullOrEmpty(values[5]))
                {
                    //instead, could use 5 (string), 6 (double) and 7 (double range available for BDR, BMS, MMR only)
                    //BDR: value, min, max
                    //BMS: value, min, max
                    //MMR: value, min, max
                    //MOB: value (GA), percentile, NONE
                    //CAL: value, min, max
                    //LIST ITEMS

                    _stringValue = values[5];
                    //Special Handling for Designer mode
                    if (srExch.designerMode && _stringValue.StartsWith("$MXML", StringComparison.CurrentCulture))
                    {
                        mXMLValues.fifthPosition = _stringValue;
                    }
                    else
                    {
                        // Strict numeric kinds pass the text through AdjustDecimalSeparator before
                        // parsing; alphanumeric kinds keep it as typed.
                        if (!AllowAlphaNum())
                        {
                            if (!String.IsNullOrEmpty(_stringValue))
                                _stringValue = ZTable.SrCalc.AdjustDecimalSeparator(_stringValue);
                        }

                        _inputValue = null;
                        double tempValue = 0;
                        if (double.TryParse(_stringValue, out tempValue))
                        {
                            _inputValue = tempValue;
                        }
                        else if (AllowAlphaNum())
                        {
                            // Alphanumeric kinds take the first piece that parses after splitting
                            // on '/', '\\' and '-', so "12/05" yields the number 12 while its text
                            // stays "12/05".
                            string[] altValues = values[5].Split(new char[] { '/', '\\', '-' });
                            foreach (string alt in altValues)
                            {
                                if (alt.Length > 0 && double.TryParse(alt, out tempValue))
                                {
                                    _inputValue = tempValue;
                                    break;
                                }
                            }
                        }
                        // With no number, strict kinds drop the text entirely while alphanumeric
                        // kinds keep the raw field.
                        if (_inputValue == null)
                        {
                            if (!AllowAlphaNum())
                            {
                                _stringValue = null;
                            }
                            else
                            {
                                _stringValue = values[5];
                            }
                        }
                    }

                }

                // Fields 6 and 7 are required. A line with fewer than eight fields throws here,
                // and the empty catch below leaves precision, unit, text and list items unread.
                var sixthPositionString = values[6];
                var seventhPositionString = values[7];


                // Raw "$MXML" range fields are kept so Save can write them back unchanged in
                // designer mode.
                if (srExch.designerMode)
                {
                    if (sixthPositionString.StartsWith("$MXML",StringComparison.CurrentCulture))
                    {
                        mXMLValues.sixthPosition = sixthPositionString;
                    }
                    if (seventhPositionString.StartsWith("$MXML", StringComparison.CurrentCulture))
                    {
                        mXMLValues.seventhPosition = seventhPositionString;
                    }
                }

                // For MOB, field 6 is the gestational age text and field 7 an optional percentile;
                // the GA setter derives GAdays and can select the entry.
                if (entryType == EntryType.MOB)
                {
                    GA = sixthPositionString;
                    percentile = null;
                    float tempPercentile = 0;
                    if (!String.IsNullOrEmpty(seventhPositionString)
                        && float.TryParse(seventhPositionString, out tempPercentile))
                    {
                        percentile = tempPercentile;
                    }

                    if (realSection?.secType == RptSection.SectType.measurment
                        && srExch.enableOBCalculation != null
                        && (bool)srExch.enableOBCalculation == true)
                    {
                        // Restores the EFW flag from srExch.includeToEFWs, keyed by menu text plus
                        // a fetus index taken from the last letter of the group name. Group "Fetus
                        // B" with "AC" gives "AC1", and with plurality 1 the key is always "AC0".
                        // The backing field is set directly so SetIncludeToEFW's recalculation
                        // does not run.
                        _includeToEFW= false  ;
                        // 'A' to '0' , 'B' to '1'
                        int plurality_index = groupName.Last() - 65;
                        if (srExch.plurality == 1) plurality_index = 0;
                        string finalStr = menuString + plurality_index.ToString();
                        if ((srExch.includeToEFWs).Contains(finalStr, srExch.strEqualityComparer))
                            _includeToEFW = true;
                    }
                }
                else
                {
                    // Other input kinds read fields 6 and 7 as minimum and maximum, which may be
                    // numbers or "@" expressions.
                    minRange = sixthPositionString;
                    maxRange = seventhPositionString;
                }

                //if the value is 0 then convert it as an empty string
                if (minRange == "0" && maxRange == "0")
                {
                    minRange = string.Empty;
                    maxRange = string.Empty;
                }

                // Field 8 is the precision, capped at 10. A non-integer value is reported and the
                // precision stays as it was.
                if (values.Length > 8 && !string.IsNullOrEmpty(values[8]))
                {
                    int tempIntValue = 0;
                    if (Int32.TryParse(values[8], out tempIntValue))
                    {
                        precision = tempIntValue;
                        if (precision > 10) precision = 10;
                    }
                    else
                    {
                        Assert(false, string.Format("Invalid precision value for entry [{0}]->[{1}] : {2}", realSection?.section, entryID, values[8]));
                    }
                }
                // This assertion reports any line without field 8, whether or not a value above
                // parsed.
                Assert((values.Length > 8), string.Format("Missing Precision value for entry [{0}]->[{1}]", realSection?.section, entryID));

                // Field 9 is the unit; a line without it gets null and an assertion.
                if (values.Length > 9)
                {
                    unitRange = values[9];
                }
                else
                {
                    unitRange = null;
                }
                Assert((values.Length > 9), string.Format("Missing Unit value for entry [{0}]->[{1}]", realSection?.section, entryID));

                // Field 10 overrides the report text; Save writes it only when it differs from the
                // menu text.
                if (values.Length > 10)
                {
                    SetRptTextInternal(values[10]);
                }
                if (string.IsNullOrEmpty(_rptText))//may be null if none (has to be assigned, otherwise will return nothing in document)
                {
                    SetRptTextInternal(menuString);
                }
                // Field 11 is a numeric mode for CAL entries, where non-numbers are ignored, and
                // list text for the others. GetListItems is called at once, so macros are expanded
                // and the cache is filled during the load.
                if (values.Length > 11)
                {
                    if (entryType == EntryType.CAL)
                    {
                        int calMode_tmp = 0;
                        if (Int32.TryParse(values[11], out calMode_tmp))
                        {
                            calMode = calMode_tmp;
                        }
                    }
                    else
                    {
                        _listItems = values[11];
                        GetListItems();
                    }
                }

                // The expression is evaluated once while loading, which also sets selection from
                // the result and places the sentence in the report.
                if (entryType == EntryType.CAL) //Dates
                {
                    CalculateExpr();
                }
            }
            catch (SystemException)
            {
            }
        }
        #endregion

        #region CAL
        /// <summary>
        /// Recomputes this CAL entry when a watched entry reports a new selection or input value,
        /// then runs the rules this entry triggers; other property names are ignored.
        /// </summary>
        internal void triggerCAL_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "selected" || e.PropertyName == "inputValue")
            {
                CalculateExpr();
                ExecuteRules();
            }
        }
        #endregion

        /// <summary>
        /// validate if input value is within a range boundary
        /// </summary>
        /// <returns>0: within range, + or -: out of range</returns>
        public double IsOutOfRange()
        {
            // Returns 0 when there are no bounds, no numeric value, or the value lies within the
            // bounds; otherwise it returns the signed distance past the bound that was crossed.
            // With bounds "2" and "5", 1.5 gives -0.5, 6 gives 1 and 3 gives 0. A bound that fails
            // to parse becomes 0, because TryParse writes 0 on failure.
            double retVal = 0;

            if (string.IsNullOrEmpty(minRange) && string.IsNullOrEmpty(maxRange))
            {
                return retVal;
            }
            if (_inputValue == null)
            {
                return retVal;
            }

            double minNumber = Double.NegativeInfinity;
            double maxNumber = Double.PositiveInfinity;
            if (!string.IsNullOrEmpty(minRange))
            {
                Double.TryParse(minRange, out minNumber);
            }
            if (!string.IsNullOrEmpty(maxRange))
            {
                Double.TryParse(maxRange, out maxNumber);
            }
            if (minNumber > (double)_inputValue)
            {
                retVal = (double)_inputValue - minNumber;
            }
            else if (maxNumber < (double)_inputValue)
            {
                retVal = (double)_inputValue - maxNumber;
            }

            return retVal;
        }

        /// <summary>
        /// Get a user friendly range text
        /// </summary>
        /// <param name="includeUnits">To include units or not</param>
        /// <returns>range text</returns>
        public string GetRangeText(bool includeUnits = true)
        {
            // Builds "[ min - max ]", "[ >= min ]" or "[ <= max ]" depending on which bounds
            // exist, then appends the unit. With bounds "1.5" and "3", precision 1 and unit "cm",
            // it returns "[ 1.5 - 3.0 ] cm"; with no bounds it returns just "cm", or empty without
            // a unit. As in IsOutOfRange, an unparseable bound reads as 0.
            string retVal = string.Empty;
            double minNumber = Double.NegativeInfinity;
            double maxNumber = Double.PositiveInfinity;

            if (!string.IsNullOrEmpty(minRange))
            {
                Double.TryParse(minRange, out minNumber);
            }
            if (!string.IsNullOrEmpty(maxRange))
            {
                Double.TryParse(maxRange, out maxNumber);
            }


            // precision always has a value, so only -1 picks the unformatted patterns; Math.Max
            // turns any other negative into 0 decimals.
            int nPrecision = Math.Max(precision.Value, 0);

            if (!double.IsNegativeInfinity(minNumber) && !double.IsPositiveInfinity(maxNumber))
            {
                string precisionStr;
                if ((precision == null) || (precision.Value == -1))
                {
                    precisionStr = "[ {0} - {1} ]";
                }
                else
                {
                    // The doubled braces survive the first Format as literal braces, so precision
                    // 2 produces the pattern "[ {0:F2} - {1:F2} ]" for the second Format.
                    precisionStr = string.Format("[ {{0:F{0}}} - {{1:F{1}}} ]", nPrecision, nPrecision);
                }

                retVal = string.Format(precisionStr, minNumber, maxNumber);                
            }
            else if (!double.IsNegativeInfinity(minNumber))
            {
                string precisionStr;
                if ((precision == null) || (precision.Value == -1))
                {
                    precisionStr = "[ >= {0} ]";
                }
                else
                {
                    precisionStr = string.Format("[ >= {{0:F{0}}} ]", Math.Max(precision.Value, 0));
                }
                    retVal = string.Format(precisionStr, minNumber);
            }
            else if (!double.IsPositiveInfinity(maxNumber))
            {
                string strFormat;
                if ((precision == null) || (precision.Value == -1))
                {
                    strFormat = "[ <= {0} ]";
                }
                else
                {
                    strFormat = string.Format("[ <= {{0:F{0}}} ]", Math.Max(precision.Value, 0));
                }
                retVal = string.Format(strFormat, maxNumber);
            }

            if (includeUnits
                && !string.IsNullOrEmpty(unitRange))
            {
                if (string.IsNullOrEmpty(retVal))
                {
                    retVal = unitRange;
                }
                else
                {
                    retVal = retVal + " " + unitRange;
                }
            }
            return retVal;
        }

        private string GetMinRange()
        {
            // The designer sees and edits the raw text, including "@" expressions. At run time
            // srExch.EvalExpr evaluates an "@" expression on every read, so the bound can follow
            // other entries' values.
            if (srExch.designerMode)
            {
                return _minRange;
            }

            if (!string.IsNullOrEmpty(_minRange) && _minRange.StartsWith("@"))
            {
                return srExch.EvalExpr(_minRange).ToString();
            }
            return _minRange;
        }


        /// <summary>
        /// Same rules as GetMinRange, for the upper bound.
        /// </summary>
        private string GetMaxRange()
        {
            if (srExch.designerMode)
            {
                return _maxRange;
            }

            if (!string.IsNullOrEmpty(_maxRange) && _maxRange.StartsWith("@"))
            {
                return srExch.EvalExpr(_maxRange).ToString();
            }
            return _maxRange;
        }

        /// <summary>
        /// Returns the previous raw text. The new text passes through AdjustDecimalSeparator, and
        /// in designer mode a non-expression bound that does not parse as a number is reported.
        /// Only a real change raises rangeText.
        /// </summary>
        public string SetMinRange(string minRange_in)
        {
            string retVal = _minRange;
            _minRange = minRange_in;

            _minRange = ZTable.SrCalc.AdjustDecimalSeparator(_minRange);

            if (srExch.designerMode
                && !string.IsNullOrEmpty(_minRange)
                && !_minRange.StartsWith("@"))
            {
                double tempValue = 0;
                Assert((Double.TryParse(_minRange, out tempValue)), string.Format("Invalid min range '{0}' at [{1}]->[{2}]", _minRange, realSection?.section, entryID));
            }

            if (retVal != _minRange)
                OnPropertyChange("rangeText");
            return retVal;
        }

        /// <summary>
        /// Mirror of SetMinRange for the upper bound.
        /// </summary>
        public string SetMaxRange(string maxRange_in)
        {
            string retVal = _maxRange;
            _maxRange = maxRange_in;

            _maxRange = ZTable.SrCalc.AdjustDecimalSeparator(_maxRange);

            if (srExch.designerMode
                && !string.IsNullOrEmpty(_maxRange)
                && !_maxRange.StartsWith("@"))
            {
                double tempValue = 0;
                Assert((Double.TryParse(_maxRange, out tempValue)), string.Format("Invalid max range '{0}' at [{1}]->[{2}]", _maxRange, realSection?.section, entryID));
            }

            if (retVal != _maxRange)
                OnPropertyChange("rangeText");
            return retVal;
        }

        /// <summary>
        /// Returns the previous precision. null stores 0, and only a real change marks the exchange
        /// dirty and refreshes rangeText.
        /// </summary>
        private int SetPrecision(int? value) //set from db
        {
            int retVal = _precision;

            if (value != null)
            {
                if (value.Value != _precision)
                {
                    _precision = value.Value;
                }
            }
            else
            {
                _precision = 0;
            }
            if (retVal != _precision)
            {
                srExch.SetDirty();
                OnPropertyChange("rangeText");
            }

            return retVal;
        }

        /// <summary>
        /// Returns the previous unit; a change marks the exchange dirty and refreshes rangeText.
        /// </summary>
        private string SetUnitRange(string unitRange_in)
        {
            string retVal = _unitRange;
            _unitRange = unitRange_in;
            if (retVal != _unitRange)
            {
                srExch.SetDirty();
                OnPropertyChange("rangeText");
            }
            return retVal;
        }

        /// <summary>
        /// Stores the text after SrExchange.PrepareHTMLText. The return value and the change events
        /// depend on the prepared text, so input that prepares to the same string changes nothing.
        /// </summary>
        internal bool SetRptTextInternal(string newValue)
        {
            if (realSection?.secType == RptSection.SectType.drugtable)
            {
                return false;//can't change names for drug entries due to error potential at SetSelected->UpdateReportCollection
            }

            string retVal = _rptText;

            _rptText = SrExchange.PrepareHTMLText(newValue);
            if (retVal != _rptText)
            {
                srExch.SetDirty();
                OnPropertyChange("rptText");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Outside designer mode only a selected entry accepts new text. For CAL the text also
        /// replaces the expression through calValue, so the formula changes with it; finding
        /// entries then refresh the conclusion text.
        /// </summary>
        private bool SetRptText(string newValue)
        {
            if (!srExch.designerMode && !selected)
            {
                return false;
            }
            if (entryType == EntryType.CAL)
            {
                calValue = newValue;
            }
            bool retVal = SetRptTextInternal(newValue);

            if (realSection?.secType == RptSection.SectType.finding)
            {
                srExch.FillConclusionRptText();
            }

            return retVal;
        }

        /// <summary>
        /// CAL entries show calRptTxt, the expression written with menu names, instead of the
        /// stored text.
        /// </summary>
        public string GetRptText()
        {
            if (entryType == EntryType.CAL)
                return calRptTxt;

            return _rptText;
        }

        /// <summary>
        /// For measurement BMS and CAL entries under wackyClassicLogic, a stored selection that is
        /// not highlighted reads as unselected when reqMSMT is on or the entry is optional. For
        /// those entries, highlighted is the effective switch.
        /// </summary>
        public bool GetSelected()
        {
            if (IsWackyBMS_CAL() && highlighted == false && _selected == true)//biometry wacky logic is another mess
            {
                if (srExch.SSettings.reqMSMT == true || optional == true)
                {
                    return false;
                }
            }
            return _selected;
        }

        /// <summary>
        /// Only entries in a hide spec respond. The isInitialVisible text flips between "no" and
        /// "yes", and any value other than "no" becomes "no".
        /// </summary>
        public bool ResetInitialVisible()
        {
            if (!_isInHideSpec) return false;
            if (isInitialVisible == "no")
            {
                isInitialVisible = "yes";
            }
            else
            {
                isInitialVisible = "no";
            }
            OnPropertyChange("isInitialVisible");
            return true;
        }
        /// <summary>
        /// Option 0 matches no sub entry, since menu orders start at 1, so it acts on the entry as
        /// a whole.
        /// </summary>
        public int SetSelected(bool selected_in, bool exception = false)
        {
            return SetSelected(0, selected_in, exception);
        }

        /// <summary>
        /// Applies a selection change by entry kind and returns a sub entry's menu order. For BRM
        /// that is the last sub entry chosen before this call, for BRO the last one chosen after
        /// it, and for other kinds 0.
        /// </summary>
        public int SetSelected(int optionIndex, bool selected_in, bool exception = false)
        {
            //validate if the sub entry exist
            if (rptSubEntries != null && rptSubEntries.Count() < optionIndex) return 0;
            // Compared at the end to decide whether selected is raised and an accepted historic
            // status becomes rejected. An option number above the sub entry count has already
            // returned 0 without any change.
            bool prevSelected = _selected;
            // A blank placeholder control never stays selected; it raises selected and returns
            // before saving or touching the report.
            if (controlType == ControlType.blank) //such as place holder option as there are lists of "by US", "by HC/AC"
            {
                _selected = false;
                OnPropertyChange("selected");
                return 0;
            }

            int retVal = 0;
            bool atLeastOneSelected = false;
            // For BRM with an option above 0, that sub entry is set and all others are cleared.
            // With option 0 and selected_in true the sub entries are left alone, and with
            // selected_in false every sub entry is cleared.
            if (entryType == EntryType.BRM)
            {
                _selected = selected_in;
                if (rptSubEntries != null)
                {
                    foreach (RptSubEntry rptSubEntry in rptSubEntries)
                    {
                        if (rptSubEntry.selected)
                        {
                            retVal = rptSubEntry.menuOrder;
                        }

                        if (rptSubEntry.menuOrder == optionIndex)//The way this works is the value is always forced from false to true on SetSelected. m_selected will not sort of toggle itself back to false
                        {
                            rptSubEntry.SetSelectedInternal(selected_in);//Whatever that radiobutton is selected
                        }
                        else//menu order is not optionIndex
                        {//and they are not the same, if set selected is true and option index is greater than 0, standard functionality would have it so that the item selected would reset itself to false (radioButton only allows one and only one to be selected, so if one is selected, the other is not)
                            if (optionIndex > 0 || selected_in == false)
                            {
                                rptSubEntry.SetSelectedInternal(false);//all other rptSubEntries are false. this.selected was originally true, now is is being set to false.
                            }
                        }
                        if (rptSubEntry.selected)
                        {
                            atLeastOneSelected = true;
                        }
                    }
                    if (selected_in == true && atLeastOneSelected == false && GetIsRuleApplied() == true)//if re-selected, honor the rule. If no optionIndex is set it, SetSelectedInternal(false) from prior loop
                    {//If you set Selected to false, the set forced it back to true.
                        SetRuleEnabled(true);
                    }
                    else if (_selected == true && _selected != atLeastOneSelected)//Set selected to true, at least one rptSubEntry must be set to selected as well.
                    {//If there is no optionIndex and toggle Selected off, SetRuleEnabled(true) is triggered. _selected = atLeastOneSelected = true
                        // So SetSelected(true) with no sub entry chosen and no applied rule ends
                        // unselected. SetSelected(2, true) with order 1 chosen clears 1, selects
                        // 2, keeps the entry selected and returns 1.
                        _selected = atLeastOneSelected;
                    }
                }//end (if rptSubEntries != null)
            }
            else if (entryType == EntryType.BRO)//multiselection bitmap
            {
                // BRO only forces the entry on. Turning a choice off leaves the entry selected
                // while any other choice remains: with choices 1 and 3 on, SetSelected(3, false)
                // keeps the entry selected and returns 1.
                if (selected_in == true)
                {
                    _selected = selected_in;
                }
                atLeastOneSelected = selected_in;//at least one is selected if set selected is true

                if (rptSubEntries != null)
                {
                    foreach (RptSubEntry rptSubEntry in rptSubEntries)
                    {
                        if (rptSubEntry.menuOrder == optionIndex)
                        {
                            rptSubEntry.SetSelectedInternal(selected_in);
                            //here is the telltale difference between rptEntry.SetSelected like BRM and BRO
                            //Can't toggle off RadioButton because the logic will
                            //set selected back to true forcibly, in multiSelect, no logic is enforced forcibly.
                            //It only goes from false to true. It will go from false to true when the user selects a different one.
                            //However, like in RadioButton, If the selected_in is false and the rptEntry gets the option Index 0, (BRM)
                            //all the rptEntries will be set to false. (BRO only will have all to false if no SetSelected criteria is met).
                            //Which means, SetSelected will have to be manually set to selected if only one Index is checked. When all "selected" are false,
                            //RptEntry will be set back to selected = false.
                        }


                        if (rptSubEntry.selected)
                        {
                            atLeastOneSelected = true;
                            retVal = rptSubEntry.menuOrder;
                        }
                    }
                }
                _selected = atLeastOneSelected;
            }
            else if (entryType == EntryType.MOB)
            {
                // MOB selection follows its value. Deselecting clears the value through SetValue,
                // which also rebuilds the report, and selecting changes nothing here.
                if (!selected_in)
                {
                    SetValue(null, exception); //reset
                }
            }
            else
            {
                // Measurement BMS and CAL entries express selection through highlighted, and
                // without reqMSMT through optional as well; those setters may rebuild the report
                // themselves.
                if (IsWackyBMS_CAL())//has it's own wacky logic
                {
                    if (srExch.SSettings.reqMSMT == false)//don't want it to auto 'selected' if the SSetting is false (if false, this entry can be selected without putting the SSetting back to true)
                    {
                        if (optional == false && highlighted == true && selected_in == false)
                        {
                            optional = true;
                            highlighted = false;
                        }
                        else if (optional == true && highlighted == false && selected_in == true)
                        {
                            optional = false;
                            highlighted = true;
                        }
                    }
                    //this is wackyLogic
                    else if (highlighted == true && selected_in == false) //this is important, doing this because "selected" triggers the highlight if the mandatory is set
                    {
                        highlighted = false;
                    }
                    else if (highlighted == false && selected_in == true)
                    {
                        highlighted = true;
                    }
                }
                else if (entryType == EntryType.BDR)
                {
                    // Option n picks list item n - 1, so option 2 on "Yes~No" sets the value "No".
                    // Option 0, or one beyond the list, leaves the value alone.
                    if (optionIndex > 0 && listItems != null && listItems.Length >= optionIndex)
                    {
                        inputValue = listItems[optionIndex - 1];//if the input is a type with button actions, just forward optionIndex string Value set the input Value
                    }
                }


                // Other input kinds change selection only while a value is present, so an empty
                // input box cannot be selected this way.
                if (!String.IsNullOrEmpty(inputValue))
                {
                    _selected = selected_in;
                }
            }

            // Selecting a conclusion entry linked to a finding group first marks that group's
            // selected findings for the conclusion. An "FNDG_" entry is then turned back off
            // outside designer preview, after the copy has used its selected state.
            if (selected_in && conclGroup != null)
            {
                FindingSectionCopy();
                if (rptText.StartsWith("FNDG_",StringComparison.CurrentCultureIgnoreCase)
                    && !srExch.designerPreviewMode)
                {
                    _selected = false;//do not enable FNDG_DIALOG item. FNDG_DIALOG is an option to hack around having to create additional normal sections 
                }
            }

            // A selected non-BMS finding entry whose rule is applied marks its group as selected;
            // input boxes are excluded.
            if (entryType != EntryType.BMS && _selected && rptGroup != null)
            {
                //has rule, no-copy rule, has data or selected, is applied;  add this nasty logic in legacy
                if (realSection?.secType == RptSection.SectType.finding
                    && controlType != ControlType.inputbox
                    && hasRule == true
                    && isRuleApplied == true)
                {
                    rptGroup.curFindingGrpState = RptGroup.findingGrpState.Selected;
                }
            }
            // An accepted prior value counts as rejected once the selection moves away from it.
            if (prevSelected != _selected && isHistoric)
            {
                if (historicStatus == HistoricStatus.accepted)
                {
                    historicStatus = HistoricStatus.rejected;
                }
            }
            if (prevSelected != _selected)
            {
                srExch.SetDirty();
                OnPropertyChange("selected");
            }
            // Raised whenever reqFNDG is on, even without a change, since
            // mandatory-not-in-conclusion depends on selection.
            if (srExch.SSettings.reqFNDG)
            {
                OnPropertyChange("isMandatoryNotInConclusion");
            }
            // The line is rewritten even when nothing changed, so the stored form matches the
            // current flags and sub entry choices.
            Save();
            // Once selected, an entry that started hidden stays visible.
            if (_selected && isInitialVisible == "no")
            {
                isInitialVisible = "yes";
            }
            // A MOB deselection skips this because SetValue(null) above already rebuilt the
            // report.
            if (!(entryType == EntryType.MOB) || selected_in)
            {
                UpdateReportCollection();
            }

            AutoCopyFindingsToConclusion();

            return retVal;
        }
        /// <summary>
        /// One-way copy from a finding to its conclusion entry, active only with the
        /// AutoCopyFindingsToConclusion setting and for selected finding entries. With bInclude,
        /// highlighted follows the selection and, without reqFNDG, optional becomes its opposite. A
        /// highlighted finding that is mandatory, or under reqFNDG, then selects the linked
        /// conclusion entry; it never deselects it.
        /// </summary>
        internal void AutoCopyFindingsToConclusion(bool bInclude = false)
        {
            if (!srExch.SSettings.AutoCopyFindingsToConclusion) return;
            if (!selected) return;
            if (realSection?.secType != RptSection.SectType.finding) return;

            if (bInclude)
            {
                highlighted = selected;//include to conclusion
                if (!srExch.SSettings.reqFNDG)
                {
                    optional = !selected;
                }
            }
            if (highlighted == true)
            {
                if (srExch.SSettings.reqFNDG == true || optional != true)
                {
                    RptEntry crossEntry = GetConclusionLinkedEntry();
                    if (crossEntry != null)
                    {
                        if (!crossEntry.selected)
                            crossEntry.selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs from a selected conclusion entry when the findingSectionCopy setting is on and the
        /// linked finding group is enabled. It includes the group's selected free-text entry in the
        /// conclusion, unless wall motion handling applies to that group, along with every selected
        /// entry of the group.
        /// </summary>
        internal void FindingSectionCopy() //correlate to --> only if (this is an entry in conclusion section) 
        {
            if (!srExch.SSettings.findingSectionCopy)
            {
                return;
            }
            if (selected != true)
            {
                return;
            }

            if (realSection?.secType != RptSection.SectType.conclusion)
            {
                return;
            }

            if (conclGroup == null || !rptEnabled)
            {
                return; //conclusion free text button click will bring back this entry object
            }

            if (conclGroup.freeTextEntry != null && conclGroup.freeTextEntry.selected) //used free form one.
            {
                if (!srExch.wallMotion || !srExch.isWallMotion(conclGroup.menuString))
                {
                    conclGroup.freeTextEntry.IncludeInConclusion(true);
                }
            }

            List<RptEntry> matchingFndgEntries = conclGroup.GetMyRptEntries().ToList().FindAll(e => e.selected == true);
            foreach (RptEntry matchingFndgEntry in matchingFndgEntries)
            {
                matchingFndgEntry.IncludeInConclusion(true);
            }
        }

        /// <summary>
        /// Keeps the entry's sentence in the section's Report tree in step with its state. It
        /// strips the group's divider reports, and removes this entry's sentence when the entry is
        /// deselected or the refresh is forced, pruning parents left empty. When the entry is
        /// selected it then adds or refreshes the sentence, puts the dividers back and refreshes
        /// the conclusion text. Designer mode skips all of it.
        /// </summary>
        internal void UpdateReportCollection(bool forceRefresh = false)
        {
            if (srExch.designerMode) return;

            Report topReport = null;
            if (rptGroup.rptSection.report != null)
            {
                // The group's report is looked up under the section report by group name.
                topReport = rptGroup.rptSection.report.FindReport(groupName, rptGroup);
            }
            // msDividers holds entry numbers at which a divider starts a new block within the
            // group; the loop near the end puts those dividers back.
            List<int> msDividers = rptGroup.rptSection.msDividers;
            //now first need to remove all divider reports from all reports for this rptEntry (if msDividers is not 0)
            //need to look through list and remove any delimiter before regenerating any of it, since regeneration will add any needed delimiter back.
            if (topReport != null && msDividers != null && msDividers.Count() > 0) //remove all dividers for now, will add delimiters back as need later
            {
                int i = 0;
                List<int> toRemove = new List<int>();
                foreach (Report chReport in topReport.subReports)
                {
                    if (chReport.sentenceType == Report.SentenceType.divider)
                    {
                        toRemove.Add(i); //Handles Edge case where there where multiple delimiters in a part of the section
                        //that obstructed referencing to delimiters located after in the section.
                    }
                    ++i;
                }
                // Indexes are removed from last to first so earlier positions stay valid; dividers
                // at 1 and 4 are removed as 4, then 1.
                i = toRemove.Count();
                for (; i > 0; --i)
                {
                    topReport.subReports.RemoveAt(toRemove[i - 1]);
                }
            }
            // Radio and multiselection sentences are always rebuilt, since a different sub entry
            // choice changes the text even when the selection stays on.
            if (controlType == ControlType.radiobutton
                || controlType == ControlType.multiselection)//Handles (gotcha of default):
                //Innocuous changes would leave conclusion finding marco formulation improper  
            {
                forceRefresh = true;
            }

            if (topReport != null)
            {
                if (selected == false || forceRefresh == true)
                {
                    // The entry's own sentence is the child whose linkedRptBase is this instance.
                    Report ownReport = topReport.subReports.FirstOrDefault(rpt => rpt.linkedRptBase == this);
                    if (ownReport != null)
                    {
                        try
                        {
                            topReport.subReports.Remove(ownReport);
                        }
                        catch (Exception e)
                        {
                            // An exception whose stack trace passes through
                            // Infragistics.Windows.DataPresenter is ignored, and any other is
                            // rethrown; the same pattern guards the later removals.
                            if (e.StackTrace.Contains("Infragistics.Windows.DataPresenter")) //exception in raising property change ??????
                            {
                            }
                            else throw;
                        }
                        // When the group report loses its last sentence, it is removed from its
                        // parent. Each ancestor left empty then gets its list set to null and
                        // raises subReports, and the climb stops at the first one that still has
                        // children.
                        if (topReport.subReports.Count() == 0)  //Removing homeless Report(s)
                        {
                            Report parentReport = topReport.reportParent;
                            // When the parent is this group's section report, the group section's
                            // own report list is cleared as well.
                            if (rptGroup.rptSection == parentReport?.linkedRptBase)
                            {
                                if (rptGroup.groupSection != null && rptGroup.groupSection.report.subReports != null)
                                {
                                    rptGroup.groupSection.report.subReports.Clear();
                                    rptGroup.groupSection.report.subReports = null;
                                    rptGroup.groupSection.report.RaiseEvent("subReports");
                                }
                            }
                            try
                            {
                                while (parentReport != null)
                                {
                                    if (parentReport.subReports == null)
                                        break;
                                    parentReport.subReports.Remove(topReport);
                                    if (parentReport.subReports.Count > 0)
                                        break;
                                    parentReport.subReports.Clear();
                                    parentReport.subReports = null;
                                    parentReport.RaiseEvent("subReports"); //such as for table res
                                    topReport = parentReport;
                                    parentReport = topReport.reportParent;
                                }
                            }
                            catch (Exception e)
                            {
                                if (e.StackTrace.Contains("Infragistics.Windows.DataPresenter")) //exception in raising property change ??????
                                {
                                }
                                else throw;
                            }
                            // Clearing topReport skips the divider pass, and a forced refresh of a
                            // still-selected entry then builds a fresh group report below.
                            topReport = null;
                        }
                        // A section report with an empty list is reset to null and announced.
                        if (rptGroup.rptSection.report.subReports != null
                            && rptGroup.rptSection.report.subReports.Count() == 0)
                        {
                            rptGroup.rptSection.report.subReports.Clear();
                            rptGroup.rptSection.report.subReports = null;
                            rptGroup.rptSection.report.RaiseEvent("subReports");
                        }

                        if (rptGroup.reportOrders != null)
                        {
                            // entryID is numeric text, so "007" is removed as order 7.
                            int nOrder = Convert.ToInt32(entryID);
                            try
                            {
                                rptGroup.reportOrders.Remove(nOrder);
                            }
                            catch (Exception e)
                            {
                                if (e.StackTrace.Contains("Infragistics.Windows.DataPresenter")) //exception in raising property change ??????
                                {
                                }
                                else throw;
                            }
                        }
                    }
                }
            }
            // Adding: the section report's list is prepared, and a group report is created when
            // none exists.
            if (selected)
            {
                if (rptGroup.rptSection.report != null)
                {
                    rptGroup.rptSection.report.PrepareSubReports();
                }

                bool setReportParent = true; //this is for the par Report object not the sub one
                if (topReport == null)
                {
                    setReportParent = false; //topReport needs to add to the section
                    string dispString = groupName;
                    // The group's report text, when set, is shown in place of its menu text.
                    if (rptGroup.rptText != null)
                        dispString = rptGroup.rptText;

                    topReport = new Report(dispString, Report.SentenceType.group);
                    // The group report is tabbed when a tabifyFindings item names the group's
                    // section.
                    if (rptGroup.groupSection != null &&
                        srExch.tabifyFindings != null
                        && srExch.tabifyFindings.Exists(tf => tf.findingSection.Equals(rptGroup.groupSection.section)) == true)
                    {
                        topReport.tabifySection = true;
                    }

                    topReport.linkedRptBase = rptGroup;

                    // In addendum sections, a trailing " [ADDED]", " [MODIFIED]" or " [DELETED]"
                    // marker is moved from the text into addendumOp.
                    if (realSection?.secType == RptSection.SectType.addendum)
                    {
                        if (topReport.rptText.EndsWith(" [ADDED]"))
                        {
                            topReport.addendumOp = Report.AddendumOp.added;
                            topReport.text = topReport.rptText.Replace(" [ADDED]", "");
                        }
                        else if (topReport.rptText.EndsWith(" [MODIFIED]"))
                        {
                            topReport.addendumOp = Report.AddendumOp.modified;
                            topReport.text = topReport.rptText.Replace(" [MODIFIED]", "");
                        }
                        else if (topReport.rptText.EndsWith(" [DELETED]"))
                        {
                            topReport.addendumOp = Report.AddendumOp.deleted;
                            topReport.text = topReport.rptText.Replace(" [DELETED]", "");
                        }
                    }

                    topReport.PrepareSubReports();
                }
                Report childReport = topReport.subReports.FirstOrDefault(rpt => rpt.linkedRptBase == this);
                if (childReport == null)  //This is ADDING the SR sentence here
                {
                    // Without reportOrders, the sentence goes before the first sibling with a
                    // larger entryID compared as text; for zero-padded IDs this is numeric order,
                    // so "010" lands after "009".
                    int order = Convert.ToInt32(entryID);
                    if (topReport.subReports.Count() == 0)
                    {
                        new Report(this, topReport);
                        if (rptGroup.reportOrders != null
                            && rptGroup.reportOrders.IndexOf(order) == -1)
                        {
                            rptGroup.reportOrders.Add(order);
                        }
                    }
                    else
                    {
                        int indexForSubReport = 0;
                        if (rptGroup.reportOrders == null)  //insert accordingly to the empty list [sort]
                        {
                            foreach (Report chReport in topReport.subReports)
                            {
                                if (chReport.linkedRptBase is RptEntry && string.Compare(((RptEntry)chReport.linkedRptBase).entryID, entryID) > 0)
                                {
                                    break;
                                }
                                ++indexForSubReport;
                            }
                            new Report(this, topReport, indexForSubReport);
                        }
                        else
                        {
                            // With reportOrders, the position is this order's index in that list,
                            // so orders [2, 5, 9] place order 5 at index 1. An order missing from
                            // the list is appended both to the sentences and to the list.
                            foreach (int sortedOrder in rptGroup.reportOrders) // reportOrders sorted by numbers
                            {
                                if (order == sortedOrder)// is my number
                                {
                                    new Report(this, topReport, indexForSubReport);
                                    break;
                                }
                                ++indexForSubReport;
                            }
                            if (indexForSubReport >= rptGroup.reportOrders.Count()) //my order is not found in list
                            {
                                new Report(this, topReport);
                                rptGroup.reportOrders.Add(order);
                            }
                        }
                    }
                }
                else //existing then update existing
                {
                    // An existing sentence is rebuilt from the current text and value instead of
                    // being replaced.
                    childReport.ProcessRptText();
                    childReport.inputValue = inputValue; //assign input value (to the report) OW the nested rptEntry
                    childReport.BuildText();
                }
                // A newly created group report is attached to the section report only after its
                // first sentence is in it.
                if (setReportParent == false && rptGroup.rptSection.report != null) //topReport needs to add to the section
                {
                    if (topReport.reportParent == null)
                        topReport.reportParent = rptGroup.rptSection.report;
                    topReport.AddToParent();
                }
            }
            // Dividers go back in before the first sentence that reaches each threshold in
            // msDividers, and thresholds passed together share one divider. With thresholds [5,
            // 10] and sentences for entries 2, 6 and 12, dividers land before 6 and before 12.
            if (topReport != null && msDividers != null && msDividers.Count() > 0) //add delimiters back as needed
            {
                int nIdx = 0;
                int nDelimiter = 0;
                List<int> toAddWhere = new List<int>();
                foreach (Report chReport in topReport.subReports)
                {
                    int i = Convert.ToInt32(((RptEntry)chReport.linkedRptBase).entryID);
                    if (i >= msDividers[nDelimiter])
                    {
                        toAddWhere.Add(nIdx);
                        for (; nDelimiter < msDividers.Count() && i >= msDividers[nDelimiter]; ++nDelimiter)
                        {
                        }
                        if (nDelimiter >= msDividers.Count()) break;
                    }
                    ++nIdx;
                }
                nIdx = toAddWhere.Count();
                // Inserted from the last position back, so earlier positions still point at the
                // right sentence.
                for (; nIdx > 0; --nIdx)
                {
                    Report divdRpt = new Report("", Report.SentenceType.divider);
                    divdRpt.linkedRptBase = rptGroup;
                    divdRpt.reportParent = topReport;
                    divdRpt.AddToParentSubReports(toAddWhere[nIdx - 1]);
                }
            }
            // Findings always refresh the conclusion text; conclusion sections refresh it only
            // when a sentence of this group starts with "FNDG_".
            if (realSection?.secType == RptSection.SectType.finding)
            {
                srExch.FillConclusionRptText();
            }
            else if (realSection?.secType == RptSection.SectType.conclusion)
            {
                if (topReport != null && topReport.subReports.Any(sr => sr.rptText != null && sr.rptText.StartsWith("FNDG_")))
                {
                    srExch.FillConclusionRptText();
                }
            }
        }

        /*------------------------------RULES------------------------------*/
        public BindingList<Rule> GetTriggeredRules()
        {
            // Collects every rule of the exchange that this entry triggers, in the exchange's
            // order, into a new list that callers may change.
            BindingList<Rule> triggeredList = new BindingList<Rule>();
            foreach (Rule rule in srExch.rules)
            {
                if (rule.HasRuleTrigger(this))
                {
                    triggeredList.Add(rule);
                }
            }
            return triggeredList;
        }

        /// <summary>
        /// With no list given, runs every rule this entry triggers; SetValue passes a filtered list
        /// instead.
        /// </summary>
        public void ExecuteRules(BindingList<Rule> rules = null)
        {
            if (rules == null)
            {
                rules = GetTriggeredRules();
            }
            foreach (Rule rule in rules)
            {
                rule.Execute();
            }
        }

        internal RptEntry SetBostonZMinMax()
        {
            RptEntry rptEntryForZ = null;
            int nGA = 0;
            const string FUNC_BOSTONZ = "BOSTONZ(";
            if (controlType == ControlType.calculated && !string.IsNullOrEmpty(calValue) && calValue.ToUpper().Contains(FUNC_BOSTONZ))
            {
                int endPos;
                string calRptTxt = calValue;
                int indexOfFunc = calRptTxt.ToUpper().IndexOf(FUNC_BOSTONZ);
                if (indexOfFunc >= 0)
                {
                    string temp = calRptTxt.Substring(indexOfFunc + FUNC_BOSTONZ.Length);
                    endPos = temp.IndexOf(')');
                    temp = temp.Substring(0, endPos);

                    char[] delim = new char[1];
                    delim[0] = ',';
                    string[] param = temp.Split(delim);
                    temp = param[0].Trim(new char[] { '[', ']', ' ' });
                    if (temp.Contains('^'))
                    {
                        rptEntryForZ = srExch.GetRptEntry(temp);
                    }
                    else
                    {
                        rptEntryForZ = rptGroup.rptAllEntries().FirstOrDefault(re => re.entryID == temp);
                    }
                    Int32.TryParse(param[1], out nGA);

                    double BSA = 1;//default
                    if (rptEntryForZ != null)
                    {
                        if (rptEntryForZ._inputValue != null)
                        {
                            BSA = (double)rptEntryForZ._inputValue;
                        }
                    }

                    if (Int32.TryParse(param[1], out nGA))
                    {
                        srExch.zScoreTable.BostonZ(nGA, BSA, rptEntryForZ);
                        if (rptEntryForZ != null)
                        {
                            rptEntryForZ.UpdateReportCollection(true);
                        }
                    }

                }
            }
            return rptEntryForZ;
        }


        /// <summary>
        /// Evaluates the CAL expression and returns the previous value. Macros are expanded, the
        /// arguments of the first max(, min( and avg( are resolved, and remaining [id] references
        /// are replaced by values. Functions listed in srExch.zComputes are then replaced by their
        /// results, and srExch.EvalExpr computes the number. The result is rounded and copied to
        /// the text value, and it drives selection, the report and conclusion copying.
        /// </summary>
        internal double? CalculateExpr()
        {
            if (string.IsNullOrEmpty(calValue)) return null;

            double? prev_inputValue = _inputValue;
            bool incompleteExpr = false;

            string calRptTxt = calValue;
            calRptTxt = srExch.dbMacro.ExpandMacros(calRptTxt, false, this);
            List<RptEntry> entries = rptGroup.rptAllEntries();
            string[] categories = { "max(", "min(", "avg(" };
            foreach (string category in categories)
            {
                // Only the first occurrence of each of these functions is resolved, using the
                // arguments up to its first ')'.
                int indexOfCategory = calRptTxt.IndexOf(category, StringComparison.CurrentCultureIgnoreCase);
                if (indexOfCategory >= 0)
                {
                    char[] temp_char = new char[1];

                    string params_substr = calRptTxt.Substring(indexOfCategory + category.Length);
                    int endPos = params_substr.IndexOf(')');
                    if (endPos != -1)
                    {
                        params_substr = params_substr.Substring(0, endPos);
                    }
                    string params_substr_a = params_substr;
                    string[] param = params_substr_a.Split(new char[] { ',' });
                    foreach (string s in param)
                    {
                        string z = s;
                        // Resolves the bracketed references inside one argument; a missing value
                        // makes the whole argument "0" in mode 1 and empty otherwise.
                        while (z.Contains("[") && z.Contains("]"))
                        {
                            temp_char[0] = ']';
                            string temp = z.Substring(z.IndexOf("[") + 1);
                            endPos = temp.IndexOf(temp_char[0]);

                            if (endPos == -1) break;
                            temp = temp.Substring(0, endPos);

                            RptEntry rptEntry = null;
                            if (temp.Contains('^'))
                            {
                                rptEntry = srExch.GetRptEntry(temp);
                            }
                            else
                            {
                                rptEntry = entries.FirstOrDefault(re => re.entryID == temp);
                            }

                            if (rptEntry != null && rptEntry._inputValue != null)
                            {
                                z = z.Replace("[" + temp + "]", "" + rptEntry._inputValue);
                            }
                            else
                            {
                                if (calMode == 1) // note!! max_gest_days means calMode is 1
                                {
                                    z = "0";
                                }
                                else
                                {
                                    z = string.Empty;
                                    break;

                                }
                            }
                        }
                        // Trace: "max([003],[004])", with 003 at 2.5 and 004 empty in mode 0,
                        // becomes "2.5,", then "2.5" once spaces and edge commas are removed, so
                        // the call reads "max(2.5)".
                        params_substr = params_substr.Replace(s, z);
                    }
                    params_substr = params_substr.Replace(" ", string.Empty).Trim(new char[] { ',' });
                    while (params_substr.Contains(",,"))
                    {
                        params_substr = params_substr.Replace(",,", ",");
                    }
                    // If every argument vanished, the result is unknown: the BOSTONZ bounds are
                    // refreshed and evaluation stops with no value.
                    if (string.IsNullOrEmpty(params_substr))
                    {
                        SetBostonZMinMax(); //in case min or max need to be changed
                        _inputValue = null;
                        incompleteExpr = true;
                        break;
                    }

                    calRptTxt = calRptTxt.Replace(params_substr_a, params_substr);
                }
            }
            // Replaces the remaining references one at a time; "@[001]*2" with 001 at 3.5 becomes
            // "@3.5*2". A missing value becomes 0 in mode 1 and otherwise stops evaluation with no
            // value.
            while (!incompleteExpr && calRptTxt.Contains("[") && calRptTxt.Contains("]"))
            {
                char[] temp_char = new char[1];
                temp_char[0] = ']';

                string temp = calRptTxt.Substring(calRptTxt.IndexOf("[") + 1);
                int endPos = temp.IndexOf(temp_char[0]);

                if (endPos == -1) break;
                temp = temp.Substring(0, endPos);

                RptEntry rptEntry = null;
                if (temp.Contains('^'))
                {
                    rptEntry = srExch.GetRptEntry(temp);
                }
                else
                {
                    rptEntry = entries.FirstOrDefault(re => re.entryID == temp);
                }


                string tempStr = string.Empty;
                if (rptEntry != null && rptEntry._inputValue != null)
                {
                    tempStr = "" + rptEntry._inputValue;
                }
                else
                {
                    if (calMode == 1) // note!! max_gest_days means calMode is 1
                    {
                        tempStr = "0";
                    }
                    else
                    {
                        SetBostonZMinMax(); //in case min or max need to be changed
                        _inputValue = null;
                        incompleteExpr = true;
                        break;
                    }
                }

                calRptTxt = calRptTxt.Replace("[" + temp + "]", tempStr);

            }

            bool numberNotFound = incompleteExpr;
            if (!incompleteExpr)
            {
                // Each function in srExch.zComputes is replaced in place by its numeric result,
                // searching again after each replacement until none is left. Its first argument is
                // read from the unexpanded calValue to find the referenced entry, whose menu text
                // picks the table row; without such an entry, this entry's menu text is used.
                foreach (string zp in srExch.zComputes)
                {
                    int indexOfFunc = calRptTxt.ToUpper().IndexOf(zp);
                    while (indexOfFunc >= 0)
                    {
                        int endPos = 0;
                        string size = menuString;
                        RptEntry rptEntry = null;
                        int cpos = calValue.ToUpper().IndexOf(zp);
                        if (cpos >= 0)
                        {
                            string temp = calValue.Substring(cpos + zp.Length);
                            endPos = temp.IndexOf(')');
                            temp = temp.Substring(0, endPos);

                            char[] delim = new char[1];
                            delim[0] = ',';
                            string[] param = temp.Split(delim);
                            temp = param[0].Trim(new char[] { '[', ']', ' ' });
                            if (temp.Contains('^'))
                            {
                                rptEntry = srExch.GetRptEntry(temp);
                            }
                            else
                            {
                                rptEntry = entries.FirstOrDefault(re => re.entryID == temp);
                            }
                            if (rptEntry != null)
                            {
                                size = rptEntry.menuString;
                            }
                        }

                        string temp_whre = calRptTxt.Substring(indexOfFunc + zp.Length);
                        endPos = temp_whre.IndexOf(')');
                        temp_whre = temp_whre.Substring(0, endPos).Trim();

                        string temp_org = calValue.Substring(indexOfFunc + zp.Length);
                        double zresult = 0;
                        // BOSTONZ runs only when both arguments parse. A false table result marks
                        // the number as not found, and the referenced entry's report is rebuilt.
                        if (zp == "BOSTONZ(")  // [RES_BAG_L_COMPLIANCE]=BOSTONZ([RES_BAG_L_COMPLIANCE],39)
                        {
                            char[] delim = new char[1];
                            delim[0] = ',';
                            string[] param = temp_whre.Split(delim);

                            int nGA = 0;
                            double BSA = 0;
                            if (Int32.TryParse(param[1], out nGA) && Double.TryParse(param[0], out BSA))
                            {
                                if (!srExch.zScoreTable.BostonZ(nGA, BSA, out zresult, rptEntry))
                                {
                                    numberNotFound = true;
                                }
                                if (rptEntry != null)
                                {
                                    rptEntry.UpdateReportCollection(true);
                                }
                            }
                        }
                        else if (zp == "PHNZ(")  // PHNZ([DIST_HYPOGLY],39) PHN = BSA Z
                        {
                            // PHNZ and the other functions need a nonzero srExch.BSA, or no number
                            // is produced. An argument that fails to parse leaves 0 in the
                            // expression.
                            if (srExch.BSA == 0) //BSA needs to be greater than 0. call CalcBSA()
                                numberNotFound = true;
                            else
                            {
                                double value = 0;
                                if (Double.TryParse(temp_whre, out value) == true)
                                {
                                    zresult = srExch.zScoreTable.PhnZ(size, value);
                                }
                            }
                        }
                        else
                        {
                            if (srExch.BSA == 0)
                                numberNotFound = true;
                            else
                            {
                                double value = 0;
                                if (Double.TryParse(temp_whre, out value) == true)
                                {
                                    zresult = srExch.zScoreTable.ZScore(size, value);
                                }
                            }
                        }

                        // The call text, through its ')', is replaced by the result as text.
                        calRptTxt = calRptTxt.Substring(0, indexOfFunc) + Convert.ToString(zresult) + calRptTxt.Substring(indexOfFunc + zp.Length + endPos + 1);
                        indexOfFunc = calRptTxt.ToUpper().IndexOf(zp); // again

                    }
                }
            }

            try
            {
                // When EvalExpr throws, the assertion reports it and the previous value stays.
                if (numberNotFound == false) //incomplete or conditions not met, don't calculate
                {
                    _inputValue = srExch.EvalExpr(calRptTxt); //biometric entry series
                }
                else
                {
                    _inputValue = null;
                }

            }
            catch (Exception)
            {
                Assert(false, string.Format("Bad CAL entry [{0}]->[{1}] : {2}", realSection?.section, entryID, calValue));
            }

            // Finite results are rounded to the precision when it is above 0, otherwise to 2
            // places, so 3.14159 becomes 3.14 at precision 0 and 3.142 at precision 3;
            // Decimal.Round sends exact midpoints to the even digit. Infinity and NaN skip
            // rounding, which the decimal conversion could not take.
            if (_inputValue.HasValue && !double.IsInfinity(_inputValue.Value) && !double.IsNaN(_inputValue.Value))
            {
                int iPrecision = 2;
                if (precision != null)
                {
                    if (precision.Value > 0) //_precision can be -1
                        iPrecision = precision.Value;
                }
                decimal roundedValue = Decimal.Round(Convert.ToDecimal(_inputValue), iPrecision);

                _inputValue = decimal.ToDouble(roundedValue);
            }

            // A null result gives an empty text value.
            _stringValue = _inputValue.ToString();


            if (prev_inputValue != _inputValue)
            {
                srExch.SetDirty();
                OnPropertyChange("inputValue");
            }
            // Selection follows whether a result exists, without going through SetSelected.
            if (_selected != _inputValue.HasValue)
            {
                srExch.SetDirty();
                _selected = _inputValue.HasValue;
                OnPropertyChange("selected");
            }
            UpdateReportCollection();
            AutoCopyFindingsToConclusion();


            return prev_inputValue;

        }

        /// <summary>
        /// BDR, MMR and the MOB entry titled "EDD by US" accept free text; every other kind keeps
        /// only numbers.
        /// </summary>
        internal bool AllowAlphaNum()
        {
            if (entryType == EntryType.BDR || entryType == EntryType.MMR || (entryType == EntryType.MOB && menuString == "EDD by US"))
                return true;
            return false;
        }

        /// <summary>
        /// Sets the input value and returns the previous text. Controls other than input boxes only
        /// raise inputValue and return, except in designer preview while no value is shown. The
        /// target of an enabled COPY rule whose source is a CAL entry takes the source's value
        /// instead of the one given.
        /// </summary>
        internal string SetValue(string inputValue_in, bool exception = false)
        {
            if (controlType != ControlType.inputbox)
            {
                OnPropertyChange("inputValue");
                if (srExch.designerPreviewMode)
                {
                    if (string.IsNullOrEmpty(inputValue))
                    {
                        _inputValue = 1; //user never set the value, just navigating sections in the designer
                    }
                    else
                    {
                        return null; //user provide a real value at last
                    }
                }
                else
                {
                    return null;
                }
            }

            if (!AllowAlphaNum())
            {
                if (!String.IsNullOrEmpty(inputValue_in))
                    inputValue_in = ZTable.SrCalc.AdjustDecimalSeparator(inputValue_in);
            }
            string retVal = _stringValue;

            Rule copyRule = GetRule(Rule.OperandType.ANY);
            if (copyRule != null
                && copyRule.enabled == true
                && copyRule.operand == Rule.OperandType.COPY)
            {
                // The female evidence list is used unless the exchange's gender is male.
                BindingList<RuleEvidence> evidences = copyRule.FEMALE_RuleEvidences;
                if (srExch.gender == SrExchange.GenderType.male)
                    evidences = copyRule.MALE_RuleEvidences;

                if (evidences != null && evidences.Count() > 0)
                {
                    RptEntry source = evidences[0].sourceEntry;
                    if (source.entryType == EntryType.CAL)
                    {
                        if (!srExch.designerPreviewMode)
                        {
                            Assert(inputValue_in == source.inputValue,
                                string.Format("Disabling manual input. Target Entry is part of COPY RULE [{0}] of a source CAL entry [{1}]", copyRule.ruleSection, source.menuString));
                        }
                        inputValue_in = source.inputValue;
                    }
                }
            }

            // '|' and '^' separate fields and parts of the stored line, so they become spaces, as
            // does '#', and "//" shrinks to "/".
            if (!String.IsNullOrEmpty(inputValue_in))
            {
                _stringValue = inputValue_in.Replace("#", " ").Replace("|", " ").Replace("^", " ").Replace("//", "/");
            }
            else
            {
                _stringValue = inputValue_in;
            }
            _inputValue = null;
            double tempValue = 0;
            // Parsing follows FillMenuInputValueType: strict kinds keep only numbers, while
            // alphanumeric kinds also keep text and take the first numeric piece.
            if (double.TryParse(inputValue_in, out tempValue))
            {
                _inputValue = tempValue;
            }
            else if (AllowAlphaNum() && !String.IsNullOrEmpty(inputValue_in))
            {
                string[] altValues = inputValue_in.Split(new char[] { '/', '\\', '-' });
                foreach (string alt in altValues)
                {
                    if (alt.Length > 0 && double.TryParse(alt, out tempValue))
                    {
                        _inputValue = tempValue;
                        break;
                    }
                }
            }

            if (_inputValue == null && !AllowAlphaNum())
            {
                _stringValue = null;
            }
            bool wasSelected = _selected; //2016.07.11
            // Alphanumeric kinds are selected by any text, strict kinds only by a number.
            if (AllowAlphaNum())
            {
                _selected = (String.IsNullOrEmpty(_stringValue) == false);
            }
            else
            {
                _selected = (_inputValue != null) ? true : false;
            }

            // Runs the gestational age and EFW updates for MOB measurements, comparing against the
            // selection before this call.
            SpecialHandlingMOB(wasSelected);

            if (retVal != _stringValue)
            {
                if (isHistoric)
                {
                    if (historicStatus == HistoricStatus.accepted)
                    {
                        historicStatus = HistoricStatus.rejected; //meaning that this value has changed;
                    }
                }
                srExch.SetDirty();
                OnPropertyChange("inputValue");
            }
            if (wasSelected != _selected)
            {
                srExch.SetDirty();
                OnPropertyChange("selected");
            }
            Save();

            //2017.11
            BindingList<Rule> ruleList = GetTriggeredRules();

            // if this entry is target & rule is COPY, part of outputSpec
            if (exception)
            {
                // With exception set, COPY rules whose first male evidence source is this entry
                // are marked passed and dropped, so their own rule does not copy this value back
                // during this call.
                var delRuleList = ruleList.ToList().FindAll(r =>
                                                            (r.operand == Rule.OperandType.COPY && r.MALE_RuleEvidences[0].sourceEntry == this)
                                                           );
                foreach (Rule rHandled in delRuleList)
                {
                    rHandled.passed = true; //do not trigger rule "COPY" to self at SetValue() call      
                    ruleList.Remove(rHandled);
                }
            }

            ExecuteRules(ruleList);
            UpdateReportCollection();
            AutoCopyFindingsToConclusion();
            return retVal;
        }

        /// <summary>
        /// Alphanumeric kinds return their text when it is not a number, or when its number differs
        /// from the stored one. Otherwise the number is formatted to the precision with F, so
        /// precision 2 turns 3.5 into "3.50" and precision 0 turns 3.7 into "4". With -1 or no
        /// number the result falls back to ToString, which is empty for null.
        /// </summary>
        internal string GetValue()
        {
            if (AllowAlphaNum())
            {
                double tempValue = 0;
                if (!double.TryParse(_stringValue, out tempValue))
                {
                    return _stringValue;
                }
                else
                {
                    if (_inputValue == null || _inputValue.Value != tempValue)
                    {
                        return _stringValue;
                    }
                }
            }

            if (precision != null)
            {
                if (precision.Value != -1 && _inputValue != null)
                {
                    return string.Format("{0:F" + Math.Max(precision.Value, 0) + "}", _inputValue);
                }
            }
            return _inputValue.ToString();
        }


        /// <summary>
        /// Returns the previous flag. Without reqFNDG, a finding refreshes the conclusion text and,
        /// on a change, copies findings; a selected measurement BMS or CAL entry without reqMSMT
        /// rebuilds its report.
        /// </summary>
        private bool SetOptional(bool optional_in)
        {
            bool retVal = _optional;
            _optional = optional_in;
            if (retVal != _optional)
            {
                srExch.SetDirty();
                OnPropertyChange("optional");
            }
            if (!srExch.SSettings.reqFNDG) //SelBeforeCheck for individual items but no need to question if all Findings are optional
            {
                if (realSection?.secType == RptSection.SectType.finding)
                {
                    srExch.FillConclusionRptText();
                    if ((retVal != _optional)) AutoCopyFindingsToConclusion();
                }
            }
            if (IsWackyBMS_CAL() && srExch.SSettings.reqMSMT == false)
            {
                //only useful if "selected" is set TRUE; "Selected" had been set TRUE at SetSelected
                //change from false ==> true will automatically "selected" at this point
                if (_selected == true) //logic hack entry that only adds if selected is true
                {
                    UpdateReportCollection();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the previous flag. Findings refresh the conclusion text and copy findings on a
        /// change; selected measurement BMS and CAL entries rebuild their report, since for them
        /// highlighting decides whether they read as selected.
        /// </summary>
        private bool SetHighlighted(bool highlighted_in)
        {
            bool retVal = _highlighted;
            _highlighted = highlighted_in;

            if (retVal != _highlighted)
            {
                srExch.SetDirty();
                OnPropertyChange("highlighted");
            }
            if (realSection?.secType == RptSection.SectType.finding)
            {
                srExch.FillConclusionRptText();
                if ((retVal != _highlighted)) AutoCopyFindingsToConclusion();
            }
            if (IsWackyBMS_CAL())
            {
                //only useful if "selected" is set TRUE; "Selected" had been set TRUE at SetSelected
                //change from false ==> true will automatically "selected" at this point
                if (_selected == true) //logic hack entry that only adds if selected is true
                {
                    UpdateReportCollection();
                }
            }

            return retVal;
        }


        /// <summary>
        /// Rewrites the stored line from the current state: type code, "O" or "M", "T" or "U", "H"
        /// or "L", then the kind's own fields, joined with '|'. Dividers and other kinds write
        /// nothing. Input kinds store "U" in designer mode unless designerEnableEntryPreset is on.
        /// </summary>
        internal void Save()
        {
            List<string> values = new List<string>();
            if (entryType == EntryType.BRM)
            {
                values.Add("BRM");
            }
            else if (entryType == EntryType.BRO)
            {
                values.Add("BRO");
            }
            else if (entryType == EntryType.BDR)
            {
                values.Add("BDR");
            }
            else if (entryType == EntryType.BMS)
            {
                values.Add("BMS");
            }
            else if (entryType == EntryType.MOB)
            {
                values.Add("MOB");
            }
            else if (entryType == EntryType.CAL)
            {
                values.Add("CAL");
            }
            else if (entryType == EntryType.MMR)
            {
                values.Add("MMR");
            }
            else
            {
                if (controlType == ControlType.divider) return;
                Assert(entryType != EntryType.DIVIDER, string.Format("Invalid entry type for [{0}]->[{1}] {2} entry", realSection?.section, entryID, entryType));
                return;
            }

            if (entryType == EntryType.BRM || entryType == EntryType.BRO)
            {
                values.Add(optional ? "O" : "M");
                values.Add(selected ? "T" : "U");
                values.Add(highlighted ? "H" : "L");
                SaveMenuSelectionType(values);
            }
            else if (entryType == EntryType.BDR || entryType == EntryType.BMS
                || entryType == EntryType.MOB || entryType == EntryType.MMR || entryType == EntryType.CAL)
            {
                values.Add(optional ? "O" : "M");
                values.Add((selected == true && (srExch.designerMode == false || srExch.designerEnableEntryPreset == true)) ? "T" : "U");
                values.Add(highlighted ? "H" : "L");
                SaveMenuInputValueType(values);
            }

            string dataRepresentation = "";
            foreach (string val in values)
            {
                if (string.IsNullOrEmpty(dataRepresentation))
                {
                    dataRepresentation = val;
                }
                else
                {
                    dataRepresentation = dataRepresentation + "|" + val;
                }
            }
            if (realSection != null)
            {
                // In designer mode, information and misc sections whose names lack the prefix are
                // written under a prefixed name with spaces as underscores. "Patient Info" becomes
                // "INFO_Patient_Info", and a misc2 section "Extra Notes" becomes
                // "MISC_2Extra_Notes".
                if (srExch.designerMode) //fix this for designer dNum range error
                {
                    if (realSection.secType == RptSection.SectType.information && !realSection.section.StartsWith("INFO_"))
                    {
                        srExch.iniFile.WriteValue(entryID, "INFO_" + realSection.section.Replace(" ", "_"), dataRepresentation);
                    }
                    else if (realSection.secType == RptSection.SectType.misc && !realSection.section.StartsWith("MISC_"))
                    {
                        srExch.iniFile.WriteValue(entryID, "MISC_" + realSection.section.Replace(" ", "_"), dataRepresentation);
                    }
                    else if (realSection.secType == RptSection.SectType.misc2 && !realSection.section.StartsWith("MISC_2"))
                    {
                        srExch.iniFile.WriteValue(entryID, "MISC_2" + realSection.section.Replace(" ", "_"), dataRepresentation);
                    }
                    else
                    {
                        srExch.iniFile.WriteValue(entryID, realSection.section, dataRepresentation);
                    }
                }
                else
                {
                    srExch.iniFile.WriteValue(entryID, realSection.section, dataRepresentation);
                }
            }
        }

        /// <summary>
        /// Builds the group path written after '^' in the text field: ancestors first, joined by
        /// '^', each name followed by "~" and its report text when that is set, e.g.
        /// "Fetal^Heart~The heart". The walk stops at the first parent that is not a group, and
        /// that parent is then compared with mainOB.
        /// </summary>
        private string GetTemplateGroupStrings()
        {
            string retVal = groupName;
            if (rptGroup.rptText != null)
            {
                retVal = retVal + "~" + rptGroup.rptText; //this is printed if not empty
            }
            RptBase parent = rptGroup.parent;
            while (parent != null && parent is RptGroup)
            {
                RptGroup p = (parent as RptGroup);
                string parentName = p.menuString;
                if (p.rptText != null)
                {
                    parentName = parentName + "~" + p.rptText; //this is printed if not empty
                }
                retVal = parentName + "^" + retVal;
                parent = p.parent;
            }
            if (srExch.mainOB == parent)//parent is sr.mainOB
            {
                // In measurement sections under mainOB, the path loses its fetus prefix. The
                // character after "MSMT_BIOMETRY_" picks the letter, so section "MSMT_BIOMETRY_1"
                // strips "Fetus B"; section "MSMT_BIOMETRY_0" also strips a bare "Fetus".
                if (realSection?.secType == RptSection.SectType.measurment)
                {
                    string prefixMeasurement = "MSMT_BIOMETRY_";
                    int nBullet = realSection.section[prefixMeasurement.Length] - '0'; //selected BioMetryForm menu
                    string fetusKeyword1 = "Fetus " + Convert.ToChar('A' + nBullet);
                    if (retVal.StartsWith(fetusKeyword1))
                    {
                        retVal = retVal.Substring(fetusKeyword1.Length);
                        retVal = retVal.TrimStart(new char[] { '^' });
                    }
                    else if (nBullet < 2 && realSection.section == "MSMT_BIOMETRY_0")
                    {
                        string fetusKeyword2 = "Fetus";
                        if (retVal.StartsWith(fetusKeyword2))
                        {
                            retVal = retVal.Substring(fetusKeyword2.Length);
                            retVal = retVal.TrimStart(new char[] { '^' });
                        }
                    }
                }
            }

            // A leading section menu text is dropped too, so the path is relative to the section.
            if (realSection != null && realSection.menuString != null
                && !string.IsNullOrEmpty(retVal) //prevent skipping conclusion templating
                && retVal.StartsWith(realSection.menuString))
            {
                retVal = retVal.Substring(realSection.menuString.Length);
                retVal = retVal.TrimStart(new char[] { '^' });//by removing "^" after that "prefix"
            }
            return retVal;
        }

        /// <summary>
        /// Writes a BRM or BRO line after the common fields. Field 4 is the menu text, and field 5
        /// is either the linked finding section name or the plain report text plus "^" and the
        /// group path. Field 6 holds the chosen orders joined by '^', field 7 the count, then comes
        /// one field per sub entry; FillMenuSelectionType reads the same positions.
        /// </summary>
        private void SaveMenuSelectionType(List<string> values)
        {
            values.Add(menuString);//2

            string temp = "";
            if (conclGroup != null)
            {
                values.Add(conclGroup.groupSection.section);//3
            }
            else
            {
                temp = SrExchange.HTMLTextToPlain(rptText);//2017.9.10

                string templateStrings = GetTemplateGroupStrings();
                if (!string.IsNullOrEmpty(templateStrings))//#3
                {
                    temp = temp + "^" + templateStrings;
                }
                values.Add(temp);
            }

            temp = "";
            if (rptSubEntries != null)
            {
                foreach (RptSubEntry rptSubEntry in rptSubEntries)
                {
                    if (rptSubEntry.selected)
                    {
                        if (string.IsNullOrEmpty(temp))
                        {
                            temp = Convert.ToString(rptSubEntry.menuOrder);
                        }
                        else
                        {
                            temp = temp + "^" + Convert.ToString(rptSubEntry.menuOrder);
                        }
                    }
                }

            }
            // An empty field 6 reads back as no choice.
            values.Add(temp);//#4

            if (rptSubEntries != null && rptSubEntries.Count() > 0)
            {
                values.Add(Convert.ToString(rptSubEntries.Count()));//#5  point to the subEntryList vs direct variable
            }
            else
            {
                values.Add("");//#5  point to the subEntryList vs direct variable
            }

            if (rptSubEntries != null)
            {
                foreach (RptSubEntry rptSubEntry in rptSubEntries)
                {
                    temp = rptSubEntry.menuString;
                    if (!string.IsNullOrEmpty(rptSubEntry.rptText))
                    {
                        //2017.9.10
                        temp = temp + "^" + SrExchange.HTMLTextToPlain(rptSubEntry.rptText);
                    }
                    values.Add(temp);
                }
            }
        }

        /// <summary>
        /// Writes an input line after the common fields. Field 4 is the link section or the menu
        /// text plus group path, and 5 the value or CAL expression. Fields 6 and 7 hold GA and
        /// percentile for MOB, or the raw min and max for the rest; 8 is the precision, 9 the unit,
        /// then the optional fields 10 and 11 follow.
        /// </summary>
        private void SaveMenuInputValueType(List<string> values)
        {
            string temp = "";
            if (conclGroup != null)
            {
                values.Add(conclGroup.groupSection.section);//3
            }
            else
            {
                temp = menuString;//#3
                string templateStrings = GetTemplateGroupStrings();
                if (!string.IsNullOrEmpty(templateStrings))
                {
                    temp = temp + "^" + templateStrings;
                }
                values.Add(temp); //offset later index as it forwards by one if undefined
            }

            if (entryType == EntryType.CAL)
            {
                values.Add(calValue);
            }
            else
            {
                // In designer mode the value field is, in order of preference, a raw "$MXML"
                // field, text with more than one '$', or a BDR preset value; anything else is
                // written empty.
                if (srExch.designerMode)
                {
                    if (!String.IsNullOrEmpty(mXMLValues.fifthPosition))//#5
                    {
                        values.Add(mXMLValues.fifthPosition);
                    }
                    else if (!string.IsNullOrEmpty(_stringValue) && _stringValue.Count(c => '$' == c) > 1)
                    {
                        values.Add(_stringValue);
                    }
                    else if (entryType == EntryType.BDR && !string.IsNullOrEmpty(inputValue))
                    {
                        values.Add(inputValue);
                    }
                    else
                    {
                        values.Add("");
                    }
                }
                else
                {
                    // At run time the formatted inputValue is written, so precision applies to the
                    // stored text.
                    values.Add(inputValue);
                }
            }

            if (entryType == EntryType.MOB)
            {
                if (srExch.designerMode)
                {
                    if (!String.IsNullOrEmpty(mXMLValues.sixthPosition))//#6
                    {
                        values.Add(mXMLValues.sixthPosition);
                    }
                    else
                    {
                        values.Add("");
                    }

                    if (!String.IsNullOrEmpty(mXMLValues.seventhPosition))//#7
                    {
                        values.Add(mXMLValues.seventhPosition);
                    }
                    else
                    {
                        values.Add("");
                    }
                }
                else
                {
                    // At run time GAdays is preferred over the GA text and is written in the
                    // current culture's number format.
                    if (GAdays != null)
                    {
                        values.Add(Convert.ToString(GAdays));//#6
                    }
                    else if (!string.IsNullOrEmpty(GA))
                    {
                        values.Add(GA);
                    }
                    else
                    {
                        values.Add("");
                    }

                    if (percentile != null)
                    {
                        values.Add(Convert.ToString(percentile));//#7
                    }
                    else
                    {
                        values.Add("");
                    }
                }
            }
            else //mmr
            {
                if (srExch.designerMode)
                {
                    if (!String.IsNullOrEmpty(mXMLValues.sixthPosition))//#6
                    {
                        values.Add(mXMLValues.sixthPosition);
                    }
                    else
                    {
                        values.Add(_minRange);
                    }

                    if (!String.IsNullOrEmpty(mXMLValues.seventhPosition))//#7
                    {
                        values.Add(mXMLValues.seventhPosition);
                    }
                    else
                    {
                        values.Add(_maxRange);
                    }
                }
                else
                {
                    // The raw ranges are written, so "@" expressions are stored rather than their
                    // evaluated values.
                    values.Add(_minRange);//#6
                    values.Add(_maxRange);//#7
                }

            }

            temp = string.Empty;
            // precision always has a value, so field 8 is written as a number, "0" by default.
            if (precision != null)
                temp = Convert.ToString(precision);
            values.Add(temp);//#8

            values.Add(unitRange);//#9

            temp = string.Empty;
            // Field 10 is written only when the text differs from the menu text, ignoring case,
            // and never for CAL entries in designer mode.
            if (!srExch.designerMode || entryType != EntryType.CAL)
            {
                if (!string.IsNullOrEmpty(_rptText) && !_rptText.Equals(menuString, StringComparison.CurrentCultureIgnoreCase))
                {
                    temp = _rptText;
                }
            }
            // Field 11 holds a CAL entry's mode or an input entry's list items. Field 10 is
            // written, possibly empty, whenever field 11 follows, so it always lands at field 11.
            string field11 = (entryType == EntryType.CAL && calMode != 0) ? Convert.ToString(calMode) : _listItems;
            if (!string.IsNullOrEmpty(temp) || !string.IsNullOrEmpty(field11))
            {
                values.Add(temp);
            }

            if (!string.IsNullOrEmpty(field11))
            {
                values.Add(field11);//#11
            }
        }

        #region Sub Entries
        /// <summary>
        /// Adds a sub entry at the end of a BRM or BRO entry; for other kinds Assert reports the
        /// call, but the sub entry is still added. The ListChanged handler renumbers on Add, so the
        /// new entry receives the last menu order.
        /// </summary>
        public RptSubEntry AddSubEntry(string menuString_in)
        {
            Assert(this.entryType == EntryType.BRM || this.entryType == EntryType.BRO,
                string.Format("Sub Entries cannot be added for [{0}]->[{1}] {2} entry", realSection?.section, entryID, entryType));
            if (rptSubEntries == null)
            {
                rptSubEntries = new BindingList<RptSubEntry>();
                rptSubEntries.ListChanged += new ListChangedEventHandler(rptSubEntries_ListChanged);
            }

            // The order argument picks the constructor that splits free text after '^' into rptText.
            RptSubEntry newRptSubEntry = new RptSubEntry(this, menuString_in, 0);
            rptSubEntries.Add(newRptSubEntry);
            newRptSubEntry.PropertyChanged += new PropertyChangedEventHandler(rptSubEntry_PropertyChanged);
            srExch.SetDirty();
            OnPropertyChange("rptSubEntries");
            return newRptSubEntry;
        }
        /// <summary>
        /// Forwards only rptText changes; other sub entry properties are not repeated on the entry.
        /// </summary>
        private void rptSubEntry_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            RptSubEntry rptSubEntry = (RptSubEntry)sender;
            //don't want to call OnPropertyChange("rptSubEntries"); --> this produce multi-object modification.
            if (e.PropertyName == "rptText")
            {
                OnPropertyChange(e.PropertyName);
            }
        }
        #endregion SubEntries
        /// <summary>
        /// Returns null while the hasRule cache is false. Otherwise it returns the first rule
        /// targeting this entry, or the first with the requested operand; an exception during the
        /// search also gives null.
        /// </summary>
        public Rule GetRule(Rule.OperandType ruleOp = Rule.OperandType.ANY)
        {
            if (!hasRule) return null;
            if (ruleOp == Rule.OperandType.ANY)
            {
                return srExch.rules.FirstOrDefault(r => r.targetEntry == this);
            }
            try
            {
                return srExch.rules.FirstOrDefault(r => r.targetEntry == this && r.operand == ruleOp);
            }
            catch { return null; }
        }
        /// <summary>
        /// Returns null while the hasRule cache is false; otherwise it returns a deferred query
        /// that reads srExch.rules again each time it is enumerated.
        /// </summary>
        public IEnumerable<Rule> GetRules(Rule.OperandType opType = Rule.OperandType.ANY)
        {
            if (!hasRule) return null;
            if (opType == Rule.OperandType.ANY)
            {
                return srExch.rules.Where(r => r.targetEntry == this);
            }
            return srExch.rules.Where(r => r.targetEntry == this && r.operand == opType);
        }
        /// <summary>
        /// Lists non-COPY rules that use this entry as a male evidence source; a rule with several
        /// such evidences is listed once per evidence.
        /// </summary>
        public List<Rule> GetMySourceRules()
        {
            List<Rule> sourceRules = new List<Rule>();
            foreach (Rule rule in srExch.rules)
            {
                foreach (RuleEvidence evidence in rule.MALE_RuleEvidences)
                {
                    if (evidence.sourceEntry == this && rule.operand != Rule.OperandType.COPY)
                    {
                        sourceRules.Add(rule);
                    }
                }
            }
            return sourceRules;
        }

        /// <summary>
        /// False when the cache says there is no rule or when no COPY rule targets this entry.
        /// </summary>
        public bool GetCopyRuleEnabled()
        {
            if (!hasRule)
                return false;
            Rule rule = GetRule(Rule.OperandType.COPY);
            if (rule == null)
                return false;
            return rule.enabled;
        }

        /// <summary>
        /// Looks only at the first rule targeting this entry, whatever its operand.
        /// </summary>
        public bool GetRuleEnabled()
        {
            if (!hasRule)
                return false;
            Rule rule = GetRule();
            if (rule == null)
                return false;
            return rule.enabled;
        }

        /// <summary>
        /// Returns the rule's previous enabled flag. Enabling runs the rule at once. isRuleApplied
        /// is raised on every call that finds a rule, enableRule only on a change.
        /// </summary>
        public bool SetRuleEnabled(bool ruleEnabled_in)
        {
            if (!hasRule)
                return false;

            bool retVal = false;
            Rule rule = GetRule();
            if (rule == null)
                return retVal;

            retVal = rule.enabled;
            rule.enabled = ruleEnabled_in;
            if (ruleEnabled_in) //immediately enable the rule logic
            {
                rule.Execute();
            }

            if (retVal != rule.enabled)
            {
                srExch.SetDirty();
                OnPropertyChange("enableRule");
            }

            OnPropertyChange("isRuleApplied");//literally passed == true
            return retVal;
        }

        /// <summary>
        /// A COPY rule on an input box counts as applied as soon as it is enabled; other rules
        /// report whether they passed.
        /// </summary>
        internal bool GetIsRuleApplied()
        {
            if (!hasRule)
                return false;

            Rule rule = GetRule();
            if (rule == null)
                return false;
            if (!rule.enabled)
                return false;

            //if no-copy rule and input edit box, means already having data
            if (rule.operand == Rule.OperandType.COPY && controlType == ControlType.inputbox)
                return true;

            return rule.passed;
        }

        /// <summary>
        /// Returns the group path after the first '^' in the text field: field 5 for BRM and BRO,
        /// field 4 for BDR, BMS, MOB and CAL. Other codes, including MMR, and lines without '^'
        /// give the default. "BRM|O|U|L|Size|text^Fetal^Heart" returns "Fetal^Heart".
        /// </summary>
        internal static string ParseGroupName(string entryRawLine, string defaultString = null)
        {
            string retVal = defaultString;
            if (string.IsNullOrEmpty(entryRawLine)) return retVal;

            string[] entries = entryRawLine.Split(new char[] { '|' });
            int index = 0;
            if (entries[0] == "BRM" || entries[0] == "BRO")
            {
                index = 5;
            }
            else if (entries[0] == "BDR" || entries[0] == "BMS"
                || entries[0] == "MOB" || entries[0] == "CAL")
            {
                index = 4;
            }
            if (entries.Count() >= index + 1)
            {
                if (index > 0)
                {
                    int indexOfCaret = entries[index].IndexOf('^');
                    if (indexOfCaret >= 0)
                    {
                        retVal = entries[index].Substring(indexOfCaret + 1).Trim();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the previous text. "wd" becomes "w0d" in the stored text, and GAdays is derived
        /// through ZTable.GA.GetDays. A day count selects the entry; with none, an entry without an
        /// input value is deselected.
        /// </summary>
        private string SetGA(string GA_in)
        {
            string retVal = _GA;
            _GA = GA_in;

            //fix 33.1wd 3/27/17
            if (!string.IsNullOrEmpty(_GA))
            {
                _GA = _GA.Replace("wd", "w0d");
            }
            _GAdays = ZTable.GA.GetDays(GA_in); //GA_in could be null SetGA(null) => SetGAdays(null) 

            if (_GAdays != null && selected == false)
            {
                // The backing flag is set first so SetSelected sees no change: it still saves and
                // rebuilds the report but raises no selected event.
                _selected = true;
                selected = true;
            }
            else if (string.IsNullOrEmpty(inputValue))
            {
                selected = false;
            }

            if (retVal != _GA)
            {
                srExch.SetDirty();
                OnPropertyChange("GA");
                OnPropertyChange("GAdays");
            }
            return retVal;
        }

        /// <summary>
        /// Returns the previous days. null clears the GA text and deselects an entry without an
        /// input value. A value rebuilds the GA text with ZTable.GA.GetString and selects the
        /// entry, setting the backing flag first as SetGA does.
        /// </summary>
        private float? SetGAdays(float? GAdays_in)
        {
            float? retVal = _GAdays;
            _GAdays = GAdays_in;
            if (_GAdays == null)
            {
                _GA = null;

                if (string.IsNullOrEmpty(inputValue))
                {
                    selected = false;
                }

            }
            else
            {
                _GA = ZTable.GA.GetString((float)GAdays_in, this);
                if (selected == false)
                {
                    _selected = true;
                    selected = true;
                }
            }
            if (retVal != _GAdays)
            {
                srExch.SetDirty();
                OnPropertyChange("GA");
                OnPropertyChange("GAdays");
            }
            return retVal;
        }

        /// <summary>
        /// Only measurement MOB entries whose menu text names a ZTable.Percentile.PercType member
        /// react; for others the call returns the current flag and changes nothing. Including
        /// recomputes GA by US, EFW and percentiles. The key, e.g. "FL1" for group "Fetus B", is
        /// added to or removed from srExch.includeToEFWs.
        /// </summary>
        private bool SetIncludeToEFW(bool includeToEFW_in)
        {
            bool retVal = _includeToEFW;
            if (realSection?.secType == RptSection.SectType.measurment && entryType == EntryType.MOB
                && (Enum.GetNames(typeof(ZTable.Percentile.PercType)).Contains(menuString)))
            {
                _includeToEFW = includeToEFW_in;
                if (includeToEFW_in)
                {
                    UpdateOB_EFW_GAbyUS();
                    UpdateOB_Percentiles();
                }

                // 2017.11

                // 'A' to '0' , 'B' to '1'
                int plurality_index = groupName.Last() - 65;
                if (srExch.plurality == 1)  plurality_index = 0;
                //2017.11
                string finalStr= menuString + plurality_index.ToString();
                if (includeToEFW_in && !(srExch.includeToEFWs).Contains(finalStr, srExch.strEqualityComparer)) //exist or not
                    srExch.includeToEFWs.Add(finalStr);
                else if (!includeToEFW_in)
                    srExch.includeToEFWs.Remove(finalStr);


                if (retVal != _includeToEFW)
                {
                    srExch.SetDirty();
                    OnPropertyChange("includeToEFW");
                }
            }
            return retVal;
        }



        /// <summary>
        /// Recomputes GA by US, EFW and EDD by US for the group from sibling entries found by menu
        /// text. Only measurements with includeToEFW set contribute, and the first matching
        /// combination in the listed order wins. Nothing happens in designer mode, with OB
        /// calculation off, or when the group has neither a GA by US nor an EFW entry.
        /// </summary>
        public void UpdateOB_EFW_GAbyUS()
        {
            if (srExch.designerMode) return;
            if (enableOBCalculation == false) return;
            List<RptEntry> entries = rptGroup.rptAllEntries();
            RptEntry gaByUS = entries.FirstOrDefault(e => e.menuString == "GA by US");
            RptEntry efw = entries.FirstOrDefault(e => e.menuString == "EFW");
            if (gaByUS == null && efw == null) return;

            RptEntry crl = entries.FirstOrDefault(e => e.menuString == "CRL");
            RptEntry bpd = entries.FirstOrDefault(e => e.menuString == "BPD");
            RptEntry hc = entries.FirstOrDefault(e => e.menuString == "HC");
            RptEntry ac = entries.FirstOrDefault(e => e.menuString == "AC");
            RptEntry fl = entries.FirstOrDefault(e => e.menuString == "FL");

            double? GA_BPD = null;
            double? GA_HC = null;
            double? GA_AC = null;
            double? GA_FL = null;
            if (bpd != null && bpd.includeToEFW)
            {
                GA_BPD = bpd._inputValue;
            }
            if (hc != null && hc.includeToEFW)
            {
                GA_HC = hc._inputValue;
            }
            if (ac != null && ac.includeToEFW)
            {
                GA_AC = ac._inputValue;
            }
            if (fl != null && fl.includeToEFW)
            {
                GA_FL = fl._inputValue;

            }
            double? gaWeeks = null;   //gestational age in weeks
            double? efwGrams = null;  //estimated fetal weight in grams

            //the sequence of the measurement combinations is important
            //1)BPD, HC, AC, FL
            //2)BPD, HC, AC
            //3)HC, AC, FL
            //4)BPD, HC, FL
            //5)BPD, AC, FL
            //6)AC, FL
            //7)HC, FL
            //8)HC, AC
            //9)BPD, FL
            //10)BPD, HC
            //11)BPD, AC
            //12)FL
            //13)AC
            //14)HC
            //15)BPD
            //16)CRL

            if (GA_BPD != null && GA_HC != null && GA_AC != null && GA_FL != null) //1)
            {
                // Combinations 1, 2, 3, 5, 6, 8 and 11 give weeks and a base-10 log of the weight,
                // and 12 and 13 use a natural log. Combinations 4, 7, 9, 10, 14 and 15 give weeks
                // only, so the EFW entry is then cleared.
                gaWeeks = 10.85 + 0.06 * GA_HC * GA_FL + 0.67 * GA_BPD + 0.168 * GA_AC;
                double? logEFW = 1.3596 + 0.0064 * GA_HC + 0.0424 * GA_AC + 0.174 * GA_FL + 0.00061 * GA_BPD * GA_AC - 0.00386 * GA_AC * GA_FL;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_BPD != null && GA_HC != null && GA_AC != null) //2)
            {
                gaWeeks = 10.58 + 0.005 * (GA_HC * GA_HC) + 0.3635 * GA_AC + 0.02864 * GA_BPD * GA_AC;
                double? logEFW = 1.1134 + 0.05845 * GA_AC - 0.000604 * GA_AC * GA_AC - 0.007365 * GA_BPD * GA_BPD + 0.000595 * GA_BPD * GA_AC + 0.1694 * GA_BPD;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_HC != null && GA_AC != null && GA_FL != null) //3)
            {
                gaWeeks = 10.33 + 0.031 * (GA_HC * GA_FL) + 0.361 * GA_HC + 0.0298 * GA_AC * GA_FL;
                double? logEFW = 1.326 - 0.00326 * GA_FL * GA_AC + 0.0107 * GA_HC + 0.0438 * GA_AC + 0.158 * GA_FL;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_BPD != null && GA_HC != null && GA_FL != null) //4)
            {
                gaWeeks = 11.38 + 0.07 * (GA_HC * GA_FL) + 0.98 * GA_BPD;
            }
            else if (GA_BPD != null && GA_AC != null && GA_FL != null) //5)
            {
                gaWeeks = 10.61 + 0.175 * (GA_BPD * GA_FL) + 0.297 * GA_AC + 0.71 * GA_FL;
                double? logEFW = 1.335 - 0.0034 * GA_AC * GA_FL + 0.0316 * GA_BPD + 0.0457 * GA_AC + 0.1623 * GA_FL;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_AC != null && GA_FL != null) //6)
            {
                gaWeeks = 10.47 + 0.442 * GA_AC + 0.314 * (GA_FL * GA_FL) - 0.0121 * (GA_FL * GA_FL * GA_FL);
                double? logEFW = 1.3598 + 0.051 * GA_AC + 0.1844 * GA_FL - 0.0037 * GA_FL * GA_AC;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_HC != null && GA_FL != null) //7)
            {
                gaWeeks = 11.19 + 0.07 * (GA_HC * GA_FL) + 0.263 * GA_HC;
            }
            else if (GA_HC != null && GA_AC != null) //8)
            {
                gaWeeks = 10.31 + 0.012 * (GA_HC * GA_HC) + 0.385 * GA_AC;
                double? logEFW = 1.182 + 0.0273 * GA_HC + 0.07057 * GA_AC - 0.00063 * GA_AC * GA_AC - 0.0002184 * GA_HC * GA_AC;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_BPD != null && GA_FL != null) //9)
            {
                gaWeeks = 10.5 + 0.197 * (GA_BPD * GA_FL) + 0.95 * GA_FL + 0.73 * GA_BPD;
            }
            else if (GA_BPD != null && GA_HC != null) //10)
            {
                gaWeeks = 10.32 + 0.009 * (GA_HC * GA_HC) + 1.32 * GA_BPD + 0.00012 * (GA_HC * GA_HC * GA_HC);
            }
            else if (GA_BPD != null && GA_AC != null) //11)
            {
                gaWeeks = 9.57 + 0.524 * GA_AC + 0.122 * (GA_BPD * GA_BPD);
                double? logEFW = 1.1134 + 0.05845 * GA_AC - 0.000604 * GA_AC * GA_AC - 0.007365 * GA_BPD * GA_BPD + 0.000595 * GA_BPD * GA_AC + 0.1694 * GA_BPD;
                efwGrams = Math.Pow(10, logEFW.Value);
            }
            else if (GA_FL != null) //12)
            {
                // Trace with only FL at 3: weeks are 10.35 + 7.38 + 1.53 = 19.26, the natural log
                // of the weight is 4.6914 + 1.359 - 0.3213 = 5.7291, the weight is about 307.7
                // grams, and GA by US is 134.82 days.
                gaWeeks = 10.35 + 2.46 * GA_FL + 0.17 * (GA_FL * GA_FL);
                double? lnEFW = 4.6914 + 0.151 * GA_FL * GA_FL - 0.0119 * GA_FL * GA_FL * GA_FL;
                efwGrams = Math.Pow(2.7182818, lnEFW.Value);
            }
            else if (GA_AC != null) //13)
            {
                gaWeeks = 8.14 + 0.753 * GA_AC + 0.0036 * (GA_AC * GA_AC);
                double? lnEFW = 2.695 + 0.253 * GA_AC - 0.00275 * GA_AC * GA_AC;
                efwGrams = Math.Pow(2.7182818, lnEFW.Value);
            }
            else if (GA_HC != null) //14)
            {
                gaWeeks = 8.96 + 0.54 * GA_HC + 0.0003 * (GA_HC * GA_HC * GA_HC);
            }
            else if (GA_BPD != null) //15)
            {
                gaWeeks = 9.54 + 1.482 * GA_BPD + 0.1676 * (GA_BPD * GA_BPD);
            }
            else if (crl != null) //16)
            {
                // The CRL fallback needs no includeToEFW flag and uses its own GAdays divided by
                // 7.
                if (crl.GAdays != null)
                {
                    gaWeeks = crl.GAdays.Value / 7.0;
                }
            }

            if (gaByUS != null)
            {
                if (gaWeeks != null)
                {
                    // Each assignment goes through the target's setter, which marks the exchange
                    // dirty, selects or deselects the target and updates its report.
                    gaByUS.GAdays = (float)(gaWeeks.Value * 7);
                }
                else
                {
                    gaByUS.GAdays = null;
                }

            }
            if (efw != null)
            {
                if (efwGrams != null)
                    efw.inputValue = Math.Round(efwGrams.Value, 2).ToString();
                else
                    efw.inputValue = null;
            }

            RptEntry eddByUS = entries.FirstOrDefault(e => e.menuString == "EDD by US");
            if (eddByUS != null)
            {
                if (gaWeeks != null)
                {
                    // EDD adds 280 minus the rounded day count to the study date: 19.26 weeks is
                    // 134.82 days, rounded to 135, so 145 days are added.
                    TimeSpan span = new TimeSpan(280 - (int)Math.Round(gaWeeks.Value * 7), 0, 0, 0);//7 days in one week
                    DateTime date = srExch.studyDate + span;
                    eddByUS.inputValue = date.ToString("dd-MMM-yyyy");

                }
                else
                {
                    eddByUS.inputValue = null;//reset this
                }
            }
        }

        /// <summary>
        /// Recomputes percentiles for this entry and the group's EFW entry, plus the HC/AC ratio
        /// for HC, AC or HC/AC entries. In designer mode or with OB calculation off, it only
        /// re-raises percentile for a selected MOB entry.
        /// </summary>
        public void UpdateOB_Percentiles()
        {
            if (srExch.designerMode || enableOBCalculation == false)
            {
                if (entryType == EntryType.MOB && selected)
                {
                    OnPropertyChange("percentile");
                }
                return;
            }

            List<RptEntry> entries = rptGroup.rptAllEntries();
            double? GA_days = null;
            if (srExch.assignedGA != null)
            {
                // GA_days holds srExch.assignedGA divided by 7.
                GA_days = (double)srExch.assignedGA / 7.0;
            }

            RptEntry efw = entries.FirstOrDefault(e => e.menuString == "EFW");

            RptEntry ga = entries.FirstOrDefault(e => e.menuString == "GA by US");
            // Without an assigned GA the percentile is cleared, except for a "BOD" entry when
            // BODuserPrefOverride is set.
            if (GA_days == null && menuString != "BOD") percentile = null;
            else if (GA_days == null)
            {
                if (!srExch.BODuserPrefOverride) percentile = null;
            }
            // EFW's percentile needs an EFW value, a GA by US entry and an assigned GA; otherwise
            // it is cleared. Singletons, and multiples with both Anath flags off, use the Williams
            // or the standard table depending on OBWilliamsEFW; other multiples use the MC or DI
            // table.
            if (efw != null && efw._inputValue != null && ga != null && GA_days != null)
            {
                if (srExch.plurality == 1 || (srExch.plurality > 1 && srExch.OB_EFW_Anath_MC == false && srExch.OB_EFW_Anath_DI == false))
                {
                    if (srExch.OBWilliamsEFW)
                        efw.percentile = (float)ZTable.Percentile.Get_EFW_PercentileWlms((double)efw._inputValue, (double)GA_days);
                    else
                        efw.percentile = (float)ZTable.Percentile.Get_EFW_Percentile((double)efw._inputValue, (double)GA_days);
                }
                else if (srExch.plurality > 1)
                {
                    if (srExch.OB_EFW_Anath_MC) //monochorionic/amniotic
                    {
                        efw.percentile = (float)ZTable.Percentile.Get_EFWAMC_Percentile((double)efw._inputValue, (double)GA_days);
                    }
                    else //dichorionic/diamniotic
                    {
                        efw.percentile = (float)ZTable.Percentile.Get_EFWADI_Percentile((double)efw._inputValue, (double)GA_days);
                    }
                }
                efw.RaiseEvent("percentile");
            }
            else if (efw != null)
            {
                efw.percentile = null;
                efw.RaiseEvent("percentile");
            }


            // The entry's own percentile comes from the table matching its menu text; other names
            // keep the value they had.
            if (_inputValue != null && ga != null && GA_days != null)
            {
                if (menuString == "BPD")
                {
                    percentile = (float)ZTable.Percentile.Get_BPD_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "HC")
                {
                    percentile = (float)ZTable.Percentile.Get_HC_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "AC")
                {
                    percentile = (float)ZTable.Percentile.Get_AC_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "FL")
                {
                    percentile = (float)ZTable.Percentile.Get_FL_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "Rad")
                {
                    percentile = (float)ZTable.Percentile.Get_RAD_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "Ul")
                {
                    percentile = (float)ZTable.Percentile.Get_UL_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "Tib")
                {
                    percentile = (float)ZTable.Percentile.Get_TIB_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "Fib")
                {
                    percentile = (float)ZTable.Percentile.Get_FIB_Percentile((double)_inputValue, (double)GA_days);
                }
                else if (menuString == "HL")
                {
                    percentile = (float)ZTable.Percentile.Get_HL_Percentile((double)_inputValue, (double)GA_days);
                }
            }

            if (menuString == "HC" || menuString == "AC" || menuString == "HC/AC")
            {
                RptEntry hc = entries.FirstOrDefault(e => e.menuString == "HC");
                RptEntry ac = entries.FirstOrDefault(e => e.menuString == "AC");
                RptEntry hcac = entries.FirstOrDefault(e => e.menuString == "HC/AC");
                if (hc != null && ac != null && hcac != null)
                {
                    float? tmpHCAC_percentile = null;
                    // The ratio is HC over AC, so 18 and 16 give 1.125. Without both values or an
                    // assigned GA, the HC/AC percentile becomes null.
                    if (hc._inputValue != null && ac._inputValue != null && GA_days != null)
                    {
                        double ratioHCAC = (double)hc._inputValue / (double)ac._inputValue;
                        tmpHCAC_percentile = (float)ZTable.Percentile.Get_HCAC_Percentile(ratioHCAC, (double)GA_days);
                    }
                    hcac.percentile = tmpHCAC_percentile;
                    hcac.RaiseEvent("percentile");
                }
            }
            OnPropertyChange("percentile");
        }


        /// <summary>
        /// Runs for MOB measurements outside designer mode; only an explicit false OB calculation
        /// setting stops it, not a null one. A value that ZTable.GA.CalcGA_days converts sets
        /// GAdays and refreshes EFW and percentiles. A cleared, deselected value clears GA and
        /// percentile and, for CRL, BPD, HC, AC and FL, drops the EFW flag and recomputes.
        /// </summary>
        private void SpecialHandlingMOB(bool isPrevSelected)
        {
            if (entryType != EntryType.MOB) return;

            if (srExch.designerMode) return;
            if (srExch.enableOBCalculation == false)
            {
                return;
            }

            if (realSection?.secType != RptSection.SectType.measurment) return;

            uint? GA_in_days = 0;
            if (_inputValue != null && ZTable.GA.CalcGA_days(menuString, (double)_inputValue, out GA_in_days))
            {
                GAdays = (float?)GA_in_days;

                if (menuString == "CRL" || menuString == "BPD" || menuString == "HC" || menuString == "AC" || menuString == "FL")
                {
                    if (includeToEFW)
                    {
                        UpdateOB_EFW_GAbyUS();
                    }
                }
                UpdateOB_Percentiles();
            }
            else if (_inputValue == null && _selected == false)
            {
                _GA = null;
                _GAdays = null;
                percentile = null;

                srExch.SetDirty();
                OnPropertyChange("GA");
                OnPropertyChange("GAdays");

                if (menuString == "CRL" || menuString == "BPD" || menuString == "HC" || menuString == "AC" || menuString == "FL")
                {
                    if (includeToEFW)
                    {
                        includeToEFW = false;
                    }
                    UpdateOB_EFW_GAbyUS();
                    UpdateOB_Percentiles();
                }
            }
        }

        /// <summary>
        /// True only under wackyClassicLogic for BMS and CAL entries in measurement sections;
        /// GetSelected, SetSelected, SetOptional and SetHighlighted treat those entries
        /// differently.
        /// </summary>
        internal bool IsWackyBMS_CAL() //based on incompatible input data
        {
            if (srExch.wackyClassicLogic
                && realSection != null && realSection.secType == RptSection.SectType.measurment
                && (entryType == EntryType.BMS || entryType == EntryType.CAL))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Numbers sub entries 1..n by list position, writing only the orders that change.
        /// </summary>
        internal void RefreshSubEntryMenuOrders()
        {
            int i = 0;
            foreach (RptSubEntry rptSubEntry in rptSubEntries)
            {
                ++i;
                if (rptSubEntry.menuOrder != i)
                {
                    rptSubEntry.menuOrder = i;
                }
            }
        }
        /// <summary>
        /// Renumbering after every add, move and delete keeps menu orders equal to list positions,
        /// which SetSelected matches against option numbers and Save writes out.
        /// </summary>
        private void rptSubEntries_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemMoved
                || e.ListChangedType == ListChangedType.ItemDeleted
                || e.ListChangedType == ListChangedType.ItemAdded)
            {
                RefreshSubEntryMenuOrders();
            }
        }

        /// <summary>
        /// Moves a sub entry to a zero-based position and renumbers: order 3 moved to position 0
        /// becomes 1, and the former 1 and 2 become 2 and 3. Returns false for an unknown sub
        /// entry, the same position, or a position at or past the count.
        /// </summary>
        public bool ReOrderSubEntry(RptSubEntry rptSubEntry, int newZeroBasedMenuOrder)
        {
            if (rptSubEntries == null || !rptSubEntries.Contains(rptSubEntry)) return false;
            if (Convert.ToInt32(rptSubEntry.menuOrder) - 1 == newZeroBasedMenuOrder) return false; //same as current;
            if (rptSubEntries.Count() <= newZeroBasedMenuOrder) return false; //out of range;
            if (!rptSubEntries.Remove(rptSubEntry)) return false;
            rptSubEntries.Insert(newZeroBasedMenuOrder, rptSubEntry); //insert due to removal above;
            RefreshSubEntryMenuOrders();
            return true;
        }

        /// <summary>
        /// Returns the previous expression. The expression is normalized and stored with one
        /// leading "@", so "[003]+[004]" is kept as "@[003]+[004]". calRptTxt keeps a readable form
        /// in which each resolvable [id] becomes the entry's menu text in brackets.
        /// </summary>
        private string SetCalValue(string calValue_in)
        {
            string retVal = _calValue;
            calRptTxt = SrExchange.NormalizeExpression(calValue_in); //2017.7
            if (!string.IsNullOrEmpty(calRptTxt) && !calRptTxt.StartsWith("@"))
            {
                _calValue = "@" + calRptTxt;
            }
            else
            {
                _calValue = calRptTxt;
            }
            Assert(!string.IsNullOrEmpty(_calValue),
                string.Format("Invalid/blank CAL entry at [{0}]->[{1}]", realSection?.section, entryID));


            while (calRptTxt.Contains("[") && calRptTxt.Contains("]"))
            {
                char[] temp_char = new char[1];
                temp_char[0] = ']';
                string temp = calRptTxt.Substring(calRptTxt.IndexOf("[") + 1);
                int endPos = temp.IndexOf(temp_char[0]);
                if (endPos == -1) break;
                temp = temp.Substring(0, endPos);

                RptEntry rptEntry = null;
                if (temp.Contains('^'))
                {
                    rptEntry = srExch.GetRptEntry(temp);
                }
                else
                {
                    rptEntry = rptGroup.rptAllEntries().FirstOrDefault(re => re.entryID == temp);
                }

                if (rptEntry == null) break;
                temp = "[" + temp + "]";
                // Braces mark names already substituted, so the loop's '[' search does not find
                // them again; they turn back into brackets afterwards. With 003 titled "BPD",
                // "[003]*2" reads "[BPD]*2". The loop stops at the first reference it cannot
                // resolve, leaving later ones as IDs.
                calRptTxt = calRptTxt.Replace(temp, "{" + rptEntry.menuString + "}");
            }
            calRptTxt = calRptTxt.Replace("{", "[");
            calRptTxt = calRptTxt.Replace("}", "]");

            return retVal;
        }


        /// <summary>
        /// Uses the raw selection flag, not GetSelected, before the conclusion test.
        /// </summary>
        public bool IsIncludedInConclusion()
        {
            if (_selected != true)
                return false;

            return IsChosenForConclusion();
        }

        /// <summary>
        /// True only under reqFNDG, for a mandatory finding that is not selected.
        /// </summary>
        public bool IsMandatoryNotInConclusion()
        {
            if (srExch == null || srExch.SSettings.reqFNDG != true)
                return false;
            if (optional != false)
                return false;
            if (this.secType != RptSection.SectType.finding)
                return false;
            return selected != true;
        }

        /// <summary>
        /// Sets conclusion inclusion for a finding that has a linked conclusion entry. It returns
        /// false otherwise, and also for BMS and CAL entries when the sectional view groups
        /// measurements. highlighted takes the value and, without reqFNDG, optional takes its
        /// opposite; when including with bSet given, selection is set to bSet.
        /// </summary>
        public bool IncludeInConclusion(bool included, bool? bSet = default)
        {
            if (this.secType != RptSection.SectType.finding) return false;
            if (GetConclusionLinkedEntry() == null) return false;
            if (srExch.SPSettings.sectionalView == true && srExch.SPSettings.groupMeasurements)
            {
                if (this.entryType == EntryType.BMS || this.entryType == EntryType.CAL)
                    return false;
            }
            bool prevHighlighted = _highlighted;
            bool prevOptional = _optional;
            _highlighted = included;
            if (!srExch.SSettings.reqFNDG)
                _optional = !included;
            bool notifyIt = false;
            if (prevHighlighted != _highlighted)
            {
                srExch.SetDirty();
                OnPropertyChange("highlighted");
                notifyIt = true;
            }
            if (prevOptional != _optional)
            {
                srExch.SetDirty();
                OnPropertyChange("optional");
                notifyIt = true;
            }
            if (notifyIt)
            {
                if (realSection?.secType == RptSection.SectType.finding)
                {
                    srExch.FillConclusionRptText();
                    AutoCopyFindingsToConclusion();
                }
            }
            if (bSet != null)
            {
                if (included && selected != (bool)bSet)
                {
                    this.selected = (bool)bSet;
                }
            }

            return true;
        }

        /// <summary>
        /// The finding group is the first group of this group's groupSection. The first conclusion
        /// section is searched group by group for an entry whose conclGroup is that group.
        /// </summary>
        public RptEntry GetConclusionLinkedEntry()
        {
            if (rptGroup == null
                || rptGroup.groupSection == null
                || rptGroup.groupSection.rptGroups == null
                || rptGroup.groupSection.rptGroups.Count == 0)
            {
                return null;
            }

            RptSection conSec = srExch.rptSections.FirstOrDefault(s => s.secType == RptSection.SectType.conclusion);
            if (conSec == null) return null;

            RptGroup fndgGrp = rptGroup.groupSection.rptGroups[0];
            foreach (RptGroup ccGrp in conSec.rptGroups)
            {
                RptEntry ccEntry = ccGrp.rptAllEntries().FirstOrDefault(e => e.conclGroup == fndgGrp);
                if (ccEntry != null)
                    return ccEntry;
            }
            return null;
        }

        /// <summary>
        /// A conclusion entry linked to a finding group without free text is enabled only while
        /// that group has a selected entry.
        /// </summary>
        public bool CanEnabled() //bypass "enableEntry" if the final conclusion is empty
        {
            if (rptEnabled == false)
                return false;
            if (secType == RptSection.SectType.conclusion)
            {
                if (conclGroup != null && conclGroup.freeTextEntry == null)
                {
                    if (!conclGroup.rptAllEntries().Exists(r => r.selected == true))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal bool isHistoric {get; set;}
        public bool IsHistoric()
        {
            return isHistoric;
        }

        internal HistoricStatus historicStatus { get; set; }
        /// <summary>
        /// Accepting copies the prior entry's values into this entry when one exists, even if the
        /// status is already accepted; rejecting drops the prior copy. The status event fires only
        /// on a change.
        /// </summary>
        public void SetHistoricStatus(HistoricStatus newStatus)
        {
            Assert(isHistoric, "History Status can only be set for copy prior entry with isHistoric = true.");
            if (newStatus == HistoricStatus.accepted && priorEntry != null)
            {
                CopyEntry(priorEntry);
            }
            else if (newStatus == HistoricStatus.rejected)
            {
                priorEntry = null;
            }

            if (historicStatus != (newStatus))
            {
                srExch.SetDirty();
                historicStatus = newStatus;
                OnPropertyChange("historicStatus");
            }
        }

        public HistoricStatus GetHistoricStatus()
        {
            return historicStatus;
        }
        /// <summary>
        /// Copies values from an entry of the same kind, mostly through backing fields so no events
        /// fire; controlType goes through its setter. Sub entries are matched by menu text ignoring
        /// case, and missing ones are added. Selection comes last: an entry outside a group takes
        /// the flag directly, while one inside a group goes through SetSelected so the line is
        /// saved and the report rebuilt.
        /// </summary>
        public void CopyEntry(RptEntry rptSource)
        {
            Assert(entryType == rptSource.entryType, "Different type copy prior is not allowed [" + rptSource.menuString + "]");

            _highlighted = rptSource._highlighted;
            _optional = rptSource._optional;

            _inputValue = rptSource._inputValue;
            _stringValue = rptSource._stringValue;

            controlType = rptSource.controlType;
            _rptText = rptSource._rptText;
            _unitRange = rptSource._unitRange;
            _precision = rptSource._precision;
            _maxRange = rptSource._maxRange;
            _minRange = rptSource._minRange;
            _percentile = rptSource._percentile;


            if (controlType == ControlType.multiselection
                || controlType == ControlType.radiobutton)
            {
                if (rptSubEntries == null)
                {
                    rptSubEntries = new BindingList<RptSubEntry>();
                }
                foreach (RptSubEntry subEnt in rptSource.rptSubEntries)
                {
                    RptSubEntry sub = rptSubEntries.FirstOrDefault(se => se.menuString.Equals(subEnt.menuString, StringComparison.CurrentCultureIgnoreCase));
                    if (sub == null)
                    {
                        sub = AddSubEntry(subEnt.menuString);
                    }
                    sub._selected = subEnt._selected;
                    sub._rptText = subEnt._rptText;
                }
            }

            if (rptGroup == null)
            {
                _selected = rptSource._selected;
            }
            else
            {
                this.selected = rptSource._selected;
            }
        }
    }
}
