/*
 * Models one section of a structured report whose layout and labels live in the INI file reached
 * through srExchange.iniFile. A section is built either from a row in the REPORT INI section
 * (through Create or the sectionID constructor and Init) or from a given type and name. Both paths
 * normally end in Load, which reads the keys 001, 002, … of the named INI section and turns each
 * one into a group and an entry. In designer mode, changes to the rptGroups list renumber entry
 * IDs and rewrite the calculated expressions that refer to them. Save writes the REPORT row back,
 * and UpdateSectionLabel renames INI sections to match edited labels. Entries from other sections
 * can act as prerequisites: they decide Enabled and push rptEnabled notifications down to every
 * group and entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace SRExchange {
    /// <summary>
    /// Overrides secType, srExch, isHiddenByTable and rptEnabled from RptBase. Create and
    /// AddGroupSection build the subclasses RptFindingSection, RptBiometrySection and
    /// PriorImageSection.
    /// </summary>
    public class RptSection : RptBase {

        /// <summary>
        /// DOPPLER and TWODMM are full section names. Init compares them case-insensitively and
        /// UpdateSectionLabel compares them exactly. Each one is also the key under General that
        /// holds the user's label for that section.
        /// </summary>
        public const string DOPPLER = "MSMT_ECHO_DOPPLER";
        public const string TWODMM = "MSMT_ECHO_2DMM";
        public const String EndOfReport = "EndOfReport";

        /// <summary>
        /// SectionTypeParse maps the prefix before the first underscore to some of these values,
        /// e.g. PROC to procedure and VIEW to recommendation. Values with no prefix, such as ga,
        /// priors and misc2, come only from the constructor argument or, for misc2, from Init.
        /// </summary>
        public enum SectType {
            unknown = 0,
            procedure = 1,
            indication = 2,
            measurment = 3,
            finding = 4,
            conclusion = 5,
            misc = 6,
            misc2 = 7,
            recommendation = 8,
            drugtable = 9,
            squl = 10,
            addendum = 11,
            ga = 12,
            priors = 13,
            information = 14,
            formatting = 15,
            user = 16,
            priorimage = 17,
            ENDOFREPORT = 18,
            // Section kinds the reading panel's SR pane and preview (010) test for; no template
            // prefix maps to them here.
            Images, SRICount, Clinical, Technique, Reason, BP, Message, Amended, DbgnoseSection,
            OBFlatReport, OBMacrosomiaRpt, MEDREC
        }

        /// <summary>
        /// Backing field behind the secType override. It is set by the constructors and by Init,
        /// and it stays unknown when neither assigns it.
        /// </summary>
        internal SectType _secType;
        public override SectType secType { get { return _secType; } }
        public string section { get; internal set; }
        /// <summary>
        /// Three-digit key of this section's row in the REPORT INI section. It stays empty until
        /// the section is loaded by ID or Save allocates a free key.
        /// </summary>
        internal String SectionID;

        protected SrExchange srExchange;

        /// <summary>
        /// Read from the third REPORT field, where 'U' means unselected. It is changed only through
        /// SetSelected, which raises the notification.
        /// </summary>
        public bool selected { get; protected set; }

        public bool optional { get; internal set; }

        /// <summary>
        /// Removal is disabled by default. ReorderGroup and RemoveGroup turn it on only around
        /// their own Remove calls.
        /// </summary>
        public BindingList<RptGroup> rptGroups { get; internal set; }
        internal List<RptGroup> rptAllGroups { get; set; }
        internal List<RptEntry> rptAllEntries { get; set; }

        /// <summary>
        /// Looks at the flat rptAllEntries list, so it returns false when that list is empty.
        /// </summary>
        public bool hasSelectedEntry()
        {
            return rptAllEntries.Any<RptEntry>(rptE => rptE.selected);
        }

        /// <summary>
        /// The base section always reports true. The method is virtual so subclasses can answer
        /// differently.
        /// </summary>
        public virtual bool SupportsToDo()
        {
            return true;
        }

        public String GetSectionID()
        {
            return SectionID;
        }

        /// <summary>
        /// Returns null for a section built with the parameterless constructor. For that reason
        /// rptGroups_ListChanged tests it for null.
        /// </summary>
        internal override SrExchange srExch
        {
            get { return srExchange; }
        }

        public Report report { get; internal set; }

        /// <summary>
        /// Consumed by UpdateReportOrders. While it is null, that method writes nothing.
        /// </summary>
        public List<int> reportOrders { get; internal set; }
        /// <summary>
        /// Entries owned by other sections, collected by CheckForLinkedSections. The section is
        /// enabled when the list is empty or when any of these entries is selected.
        /// </summary>
        internal List<RptEntry> preReqEntries;
        /// <summary>
        /// Load resets this to zero and steps it back by one for each divider or FreeText entry it
        /// handles.
        /// </summary>
        internal int lastEntryIdx;
        /// <summary>
        /// One-based group numbers before which Load inserts a divider entry. Init fills them from
        /// MSMT1_UI_Divider or MSMT2_UI_Divider.
        /// </summary>
        internal List<int> msDividers;
        internal List<RptGroup> hiddenGroups;
        /// <summary>
        /// True only when this section's Report exists and is linked to a table.
        /// </summary>
        public override bool isHiddenByTable
        {
            get { return report != null && report.linkedTable != null; }
        }
        public override bool rptEnabled { get { return Enabled(); } }

        /// <summary>
        /// Every collection starts empty rather than null, so callers such as Enabled and Save can
        /// use Count without null checks. The ListChanged handler is attached before any group is
        /// added.
        /// </summary>
        public RptSection()
        {
            rptGroups = new BindingList<RptGroup>();
            rptGroups.ListChanged += new ListChangedEventHandler(rptGroups_ListChanged);
            rptGroups.AllowRemove = false;
            rptAllGroups = new List<RptGroup>();
            rptAllEntries = new List<RptEntry>();
            preReqEntries = new List<RptEntry>();
            msDividers = new List<int>();
            hiddenGroups = new List<RptGroup>();
            lastEntryIdx = 0;
            embeddedImagesColumns = -1;
        }

        public RptSection(SrExchange srExchange_in)
            : this()
        {
            srExchange = srExchange_in;
        }

        /// <summary>
        /// SetMenuStringSectionType must run before Load, because Load uses menuString as the title
        /// of the new Report.
        /// </summary>
        public RptSection(SrExchange srExchange_in, SectType secType_in, string section_in, bool optional_in)
            : this(srExchange_in)
        {
            _secType = secType_in;
            section = section_in;
            optional = optional_in;
            SetMenuStringSectionType();
            Load(section);
        }

        /// <summary>
        /// The base always answers false. As a result, InEmbeddedImages returns before it touches
        /// embeddedImages, which this class never assigns.
        /// </summary>
        public virtual Boolean HasImages()
        {
            Boolean bHasImages = false; // no need to calc at this point.
            return bHasImages;
        }

        public virtual List<KeyValuePair<string, string>> GetImagePaths()
        {
            return null;
        }

        /// <summary>
        /// -1 is the value set in the constructor. embeddedImages pairs use a path as the key, and
        /// InEmbeddedImages compares only the file name part of that key.
        /// </summary>
        public int embeddedImagesColumns;
        internal List<KeyValuePair<string, string>> embeddedImages;
        /// <summary>
        /// Null unless assigned elsewhere. While it is null, AddImageForUpload does nothing and
        /// InImagesForUpload returns false.
        /// </summary>
        public List<String> imagesForUpload;


        public virtual void DerivedSave() { }

        /// <summary>
        /// Adds a name only once, using an exact, case-sensitive comparison. Nothing is recorded
        /// when imagesForUpload is null.
        /// </summary>
        public void AddImageForUpload(string filename)
        {
            if (InImagesForUpload(filename))
                return;
            
            if (imagesForUpload != null)
                imagesForUpload.Add(filename);
        }

        public Boolean InImagesForUpload(string filename)
        {
            if (imagesForUpload == null)
                return false;
            
            return imagesForUpload.Contains(filename);
        }

        /// <summary>
        /// Compares only the file-name part, ignoring case. For example, a key "C:\scans\Img1.JPG"
        /// matches "img1.jpg".
        /// </summary>
        public bool InEmbeddedImages(string filename)
        {
            if (!HasImages())
                return false;
            return embeddedImages.Any(kvp => Path.GetFileName(kvp.Key).Equals(filename, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// For most names it sets menuString from the text after the first underscore and returns
        /// the prefix before it. For example, "MISC_Unknown" returns "MISC" and sets menuString to
        /// "Unknown". "MSMTBIOMETRY" returns the label "Biometry" instead of a prefix. "FNDG"
        /// returns an empty string and leaves menuString unchanged. Init feeds the return value to
        /// SectionTypeParse.
        /// </summary>
        public String SetMenuStringSectionType()
        {
            if (section == "MSMTBIOMETRY")
            {
                menuString = "Biometry";
                return menuString;
            }
            else if (section == "FNDG")
            {
                return String.Empty;
            }
            else
            {
                // The name needs an underscore after at least one character, as in
                // "PROC_Procedure"; the assert reports other shapes.
                int usDlmPosn = section.IndexOf('_');
                srExch.Assert(usDlmPosn > 0, "Bad section name format: " + section);
                string rawString3Char = section.Substring(0, usDlmPosn);
                menuString = GetRawMenuString(rawString3Char);
                return rawString3Char;
            }
        }

        /// <summary>
        /// Everything except srExchange and SectionID comes from the REPORT row read in Init.
        /// </summary>
        public RptSection(SrExchange srExchange_in, String sectionID)
            : this(srExchange_in)
        {
            SectionID = sectionID;
            Init();
        }

        /// <summary>
        /// Reads this section's REPORT row, e.g. "SCT|O|U|FNDG_Lungs|1|ref|". Field 1 'M' means
        /// mandatory, field 2 'U' means unselected, field 3 is the INI section name, and fields
        /// from 5 onward are prerequisite references. A missing row, or one with fewer than four
        /// fields, returns before Load, so no Report is built.
        /// </summary>
        private void Init()
        {
            string value = srExchange.iniFile.GetValue(SectionID, "REPORT");
            if (String.IsNullOrEmpty(value))
                return;

            string[] values = value.Split('|');
            if (values.Count() < 4)
                return;

            // Any value other than "M" counts as optional, and any value other than "U" counts as
            // selected.
            optional = (values[1] != "M");
            selected = (values[2] != "U");
            section = values[3];

            String rawSectionName = SetMenuStringSectionType();

            // For "FNDG" the empty prefix leaves _secType as it was, which is unknown for a
            // section built by this constructor.
            if (!String.IsNullOrEmpty(rawSectionName))
            {
                _secType = SectionTypeParse(rawSectionName);
            }


            // The label and type adjustments below depend on the type just parsed, so they must
            // run after SectionTypeParse.
            if (secType == SectType.procedure)
            {
                if (menuString.Equals("Procedure"))
                {
                    menuString = "Procedures";
                }
            }
            else if (secType == SectType.misc)
            {
                // "Unknown" and "2Unknown" are placeholders, replaced by the user label stored
                // under General. The second one also switches the type to misc2, so
                // UpdateSectionLabel writes back to the 2Unknown key.
                if (menuString.Equals("Unknown"))
                {
                    menuString = srExchange.iniFile.GetValue("Unknown", "General");
                }
                else if (menuString.Equals("2Unknown"))
                {
                    menuString = srExchange.iniFile.GetValue("2Unknown", "General");
                    _secType = SectType.misc2;
                }
            }
            else if (secType == SectType.measurment)
            {
                // Uses the default label unless General holds a different text. A stored value
                // equal to the section name itself means the label was left at its default, which
                // is what UpdateSectionLabel writes in that case.
                if (section.Equals(TWODMM, StringComparison.CurrentCultureIgnoreCase))
                {
                    menuString = "2D/M Mode";
                    string tempMenuString = srExchange.iniFile.GetValue(TWODMM, "General");
                    if (!String.IsNullOrEmpty(tempMenuString) && tempMenuString != section)
                    {
                        menuString = tempMenuString;
                    }

                    // Pipe-separated group numbers, with non-numeric parts skipped. For example,
                    // "3|x|7" puts dividers before groups 003 and 007.
                    string dividers = srExchange.iniFile.GetValue("MSMT1_UI_Divider", "General");
                    if (!String.IsNullOrEmpty(dividers))
                    {
                        string[] splitDividers = dividers.Split('|');
                        for (int iIdx = 0; iIdx < splitDividers.Length; iIdx++)
                        {
                            int position = 0;
                            if (Int32.TryParse(splitDividers[iIdx], out position))
                                msDividers.Add(position);
                        }
                    }
                }
                else if (section.Equals(DOPPLER, StringComparison.CurrentCultureIgnoreCase))
                {
                    menuString = "Doppler";
                    string tempMenuString = srExchange.iniFile.GetValue(DOPPLER, "General");
                    if (!String.IsNullOrEmpty(tempMenuString) && tempMenuString != section)
                        menuString = tempMenuString;

                    string dividers = srExchange.iniFile.GetValue("MSMT2_UI_Divider", "General");
                    if (!String.IsNullOrEmpty(dividers))
                    {
                        string[] splitDividers = dividers.Split('|');
                        for (int iIdx = 0; iIdx < splitDividers.Length; iIdx++)
                        {
                            int position = 0;
                            if (Int32.TryParse(splitDividers[iIdx], out position))
                                msDividers.Add(position);
                        }
                    }
                }
                else if (section.Equals("MSMT_DB_Measures", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Groups named in DisplayCategories are created here, skipping empty tokens.
                    // They come before any groups that Load adds from the INI keys.
                    menuString = "Measurements";
                    string iniValue = srExchange.iniFile.GetValue("DisplayCategories", "General");
                    if (!String.IsNullOrEmpty(iniValue))
                    {
                        foreach (var category in iniValue.Split('|'))
                        {
                            if (!String.IsNullOrEmpty(category))
                                AddGroup(category);
                        }
                    }
                } else if (section.StartsWith("MSMT_BIOMETRY_", StringComparison.CurrentCultureIgnoreCase)){
                    // The character after the prefix is read as a digit and offset from 'A'. For
                    // example, "MSMT_BIOMETRY_2" gives 2 and the label "Fetus C", and "_0" gives
                    // "Fetus A".
                    int scanByteIndex = section["MSMT_BIOMETRY_".Length] - '0';
                    menuString = "Fetus " + Convert.ToChar('A' + scanByteIndex);
                }
            }
            else if (secType == SectType.drugtable)
            {
                menuString = "Drug Administration Table";
            }
            else if (section.StartsWith("ADDENDUM_", StringComparison.CurrentCultureIgnoreCase))
            {
                if (srExch.SPSettings.signUseTimestamp)
                {
                    String id = section.Replace("ADDENDUM_", "");
                    // A 14-character id is split as year(4), month, day, hour, minute and second
                    // (2 each). ToLocalTime treats the Unspecified-kind value as UTC, which is why
                    // the fallback label says UTC.
                    if (id.Length == 14)
                    {
                        Int32 years = Convert.ToInt32(id.Substring(0, 4));
                        Int32 months = Convert.ToInt32(id.Substring(4, 2));
                        Int32 days = Convert.ToInt32(id.Substring(6, 2));
                        Int32 hours = Convert.ToInt32(id.Substring(8, 2));
                        Int32 minutes = Convert.ToInt32(id.Substring(10, 2));
                        Int32 seconds = Convert.ToInt32(id.Substring(12, 2));
                        DateTime dtTm = (new DateTime(years, months, days, hours, minutes, seconds)).ToLocalTime();
                        menuString = "Report amended on ";
                        // The en-US culture gets an ISO-style date, 24-hour time and an
                        // abbreviation from MakeTZAbbrev, whose daylight-saving test uses the
                        // current time. Other cultures use the general "G" pattern.
                        if (Thread.CurrentThread.CurrentUICulture.Name == "en-US")
                        {
                            menuString += dtTm.ToString("yyyy-MM-dd") + " at " + dtTm.ToString("HH:mm:ss") + " " + MakeTZAbbrev(DateTime.Now);
                        }
                        else
                        {
                            menuString += dtTm.ToString("G");
                        }
                    }
                    else
                    {
                        menuString = "Amend Report (UTC) "+id;
                    }
                }
                else
                {
                    menuString = "Report amended";
                }
            }
            // Registers the prerequisite references from field 5 onward before the entries are
            // loaded.
            CheckForLinkedSections(values);
            
            Load(section);
        }

        public RptSection(SrExchange srExchange_in, SectType secType_in)
            : this(srExchange_in)
        {
            _secType = secType_in;
        }

        /// <summary>
        /// Listens to prerequisite entries owned by other sections. When one changes its selection,
        /// rptEnabled is re-raised on this section, on each group and on each entry, so bindings
        /// query Enabled again. Nothing is raised while there are no prerequisites.
        /// </summary>
        private void RptEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RptEntry rptEntry = (RptEntry)sender;
            if (e.PropertyName == "selected")
            {
                if (preReqEntries != null && preReqEntries.Count() > 0)
                {
                    OnPropertyChange("rptEnabled");
                    foreach (var grp in rptGroups)
                    {
                        grp.RaiseEvent("rptEnabled");
                        foreach (var re in grp.rptEntries)
                        {
                            re.RaiseEvent("rptEnabled");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at index 5, which skips field 4 where Save writes the prerequisite count. Each
        /// reference is resolved with '^' as its separator. References that resolve to null are
        /// dropped silently, and every resolved entry gets this section's handler.
        /// </summary>
        protected void CheckForLinkedSections(string[] values)
        {
            if (values.Count() > 5)
            {
                for (int i = 5; i < values.Count(); i++)
                {
                    RptEntry rptPreReq = srExchange.GetRptEntry(values[i], '^');
                    if (rptPreReq != null)
                    {
                        rptPreReq.PropertyChanged += RptEntry_PropertyChanged;
                        preReqEntries.Add(rptPreReq);
                    }
                }
            }
        }

        /// <summary>
        /// For the main findings section the answer comes from the real sections of its groups
        /// rather than from its own list. Any group section with prerequisites makes the answer
        /// true.
        /// </summary>
        public bool HasPreReqSection()
        {
            var rptBaseFndg = (srExch.mainFNDG != null && srExch.mainFNDG == this);
            if (rptBaseFndg)
            {
                List<RptSection> grpSectionList = rptAllGroups.Select(grp => grp.realSection).ToList();
                foreach (var grpSection in grpSectionList)
                {
                    if (grpSection.preReqEntries != null && grpSection.preReqEntries.Count() > 0)
                        return true;
                }
                return false;
            }

            return preReqEntries != null && preReqEntries.Count() > 0;
        }

        public List<RptEntry> GetPreReqEntries()
        {
            return preReqEntries;
        }

        /// <summary>
        /// Marks the exchange dirty and raises "selected" only when the value actually changes.
        /// Setting the same value twice has no effect.
        /// </summary>
        public void SetSelected(Boolean selValue)
        {
            Boolean oldValue = selected;
            selected = selValue;
            if (oldValue != selected)
            {
                srExch.SetDirty();
                OnPropertyChange("selected");
            }
        }

        /// <summary>
        /// Creates a fresh Report titled with menuString and linked back to this section. It then
        /// reads the keys 001, 002, … of the INI section until the first missing or empty value. A
        /// gap in the numbering therefore ends loading at the gap.
        /// </summary>
        public void Load(string section_in)
        {
            section = section_in;
            if (String.IsNullOrEmpty(section))
                return;

            report = new Report(menuString, Report.SentenceType.section);
            report.linkedRptBase = this;

            // Information and formatting sections skip tabify linking and the check that the INI
            // section exists.
            if (secType != SectType.information
                && secType != SectType.formatting
                )
            {
                // Only the first tabify record naming this section is linked to it. The Report is
                // also flagged as a tabify section.
                if (srExch.tabifyFindings != null && srExch.tabifyFindings.Exists(tf => tf.findingSection.Equals(section_in)))
                {
                    srExch.tabifyFindings.Where<TabifyFindingsInfo>(tf => tf.findingSection.Equals(section_in)).First().findingRptSection = this;
                    report.tabifySection = true;
                }

                lastEntryIdx = 0;
                // When the INI section is missing, the method asserts unless the name is FNDG,
                // starts with MSMTBIOMETRY or starts with ADDENDUM. It then returns with a Report
                // but no groups from the INI.
                if (!srExchange.iniFile.GetSections().Contains(section, srExch.strEqualityComparer))
                {
                    srExch.Assert(section.Equals("FNDG") || section.StartsWith("MSMTBIOMETRY") || section.StartsWith("ADDENDUM"), "Section [" + section + "] is not found.");
                    return;
                }
            }

            string values = null;
            string groupKey = null;
            int minIndex = 1;
            do
            {
                // The number is padded to three digits: 1 gives "001", 12 gives "012", and 1000
                // gives "1000".
                groupKey = string.Format("{0:D3}", minIndex);
                values = srExchange.iniFile.GetValue(groupKey, section);
                if (String.IsNullOrEmpty(values))
                    break;

                // The group is created with the current number before it is incremented. For
                // example, key "004" produces group 4, and a divider check for 4 applies to it.
                RptGroup rptGroup = srExch.CreateGroup(this, minIndex);
                srExch.Assert(rptGroup != null, "Failed creating Group");
                // The divider becomes the group's first entry and has an empty ID.
                // RefreshEntryOrderIDs skips it because of its divider control type.
                if (msDividers != null && msDividers.Contains(minIndex))
                {
                    RptEntry divider = rptGroup.AddEntry(RptEntry.EntryType.DIVIDER, false);
                    divider.controlType = RptEntry.ControlType.divider;
                    divider.entryID = "";
                    lastEntryIdx--;
                }
                minIndex++;
                // Builds the entry from the same key. Entries whose type comes back UNKNOWN are
                // not added to the group.
                RptEntry rptEntry = new RptEntry(rptGroup, groupKey);
                if (rptEntry.entryType != RptEntry.EntryType.UNKNOWN)
                {
                    // A selected entry writes its text into the Report as it loads, except in
                    // information, formatting and prior-image sections.
                    if (rptEntry.selected && // when it's on and when this section is not information or formatting
                        (secType != SectType.information
                        && secType != SectType.formatting
                        && secType != SectType.priorimage)
                        )
                    {
                        rptEntry.UpdateReportCollection(false);
                    }

                    // In finding, addendum, conclusion and indication sections, a FreeText entry
                    // becomes the group's freeTextEntry instead of a list entry. In designer mode
                    // it is asserted against and dropped. In both cases continue jumps to the
                    // while test, which passes because values is non-empty, so loading goes on
                    // with the next key.
                    if (secType == SectType.finding
                        || secType == SectType.addendum
                        || secType == SectType.conclusion
                        || secType == SectType.indication)
                    {
                        if (rptEntry.menuString.Equals("FreeText", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (srExch.designerMode)
                            {
                                srExch.Assert(!srExch.designerMode, "Designer Mode: FreeText in [" + section_in + "] is not allowed");
                                continue;
                            }
                            else
                            {
                                rptGroup.freeTextEntry = rptEntry;
                                lastEntryIdx--;
                                continue;
                            }
                        }
                    }
                    rptGroup.rptEntries.Add(rptEntry);
                }
            } while (!String.IsNullOrEmpty(values));

            // Runs after the loop so that every entry a calValue might reference already exists
            // before the expressions are evaluated.
            foreach (RptGroup rptGrp in rptGroups)
            {
                foreach (RptEntry rptEntry in rptGrp.rptAllEntries().FindAll(e => !String.IsNullOrEmpty(e.calValue)))
                {
                    rptEntry.CalculateExpr();
                }
            }
        }

        /// <summary>
        /// With no prerequisites the section is always enabled. Otherwise a single selected
        /// prerequisite is enough.
        /// </summary>
        public bool Enabled()
        {
            if (preReqEntries == null || preReqEntries.Count() == 0)
                return true;
            return preReqEntries.Any(re => re.selected == true);
        }

        /// <summary>
        /// Returns the previous value, not the new one. The exchange is marked dirty and "optional"
        /// is raised only on a real change.
        /// </summary>
        internal bool SetOptional(bool optional_in)
        {
            Boolean oldValue = optional;
            optional = optional_in;
            if (oldValue != optional)
            {
                srExch.SetDirty();
                OnPropertyChange("optional");
            }
            return oldValue;
        }

        /// <summary>
        /// Sections of type ga and priors are never written. In designer mode the INI section is
        /// cleaned first, and then UpdateSectionLabel may rename it before the row is composed.
        /// </summary>
        public void Save()
        {
            if (secType == SectType.ga || secType == SectType.priors)
                return;

            // Do not create if we write a blank section. (Delete).
            if (srExchange.designerMode)
                srExchange.iniFile.CleanSection(section, true);

            UpdateSectionLabel();

            // Composes, for example, "SCT|M|U|PROC_Procedure", with the section name taken after
            // any rename done by UpdateSectionLabel.
            string value = "SCT|";

            if (optional)
                value += "O";
            else
                value += "M";

            value += "|U|";
            value += section;

            // Appends the count and then each entry string followed by '|'. For example, two
            // prerequisites give "|2|X|Y|", so on reload field 4 holds the count and fields 5
            // onward hold the references.
            if (preReqEntries.Count() > 0)
            {
                value += "|";
                value += preReqEntries.Count().ToString();

                value += "|";

                foreach (RptBase rptBase in preReqEntries)
                {
                    RptEntry rptEntryPre = (RptEntry)rptBase;
                    value += SrExchange.GetRptEntryString(rptEntryPre);
                    value += "|";
                }
            }

            // Allocates the first free key by probing 001, 002, … in REPORT. For example, with 001
            // and 002 taken the section gets 003.
            if (String.IsNullOrEmpty(SectionID))
            {
                string secID = "";
                string valueFound = "";
                int minIndex = 1;
                do
                {
                    secID = string.Format("{0:D3}", minIndex++);
                    valueFound = srExchange.iniFile.GetValue(secID, "REPORT");
                }
                while (!String.IsNullOrEmpty(valueFound));

                SectionID = secID;
            }

            if (!String.IsNullOrEmpty(SectionID))
            {
                srExchange.iniFile.WriteValue(SectionID, "REPORT", value);
            }

            // Runs after the REPORT row is written, so subclasses can add their own data
            // afterwards.
            DerivedSave();
        }

        /// <summary>
        /// Acts only in designer mode. It keeps INI section names and the General label keys in
        /// line with menuString, and may change section, which Save then writes.
        /// </summary>
        private void UpdateSectionLabel()
        {
            if (!srExch.designerMode)
                return;
            if (secType == SectType.finding)
            {
                // The label implied by the current section name. For findings, GetRawMenuString
                // keeps the original case.
                string findingSectionName = GetRawMenuString("FNDG_");

                // When the main findings section holds a group whose groupSection is this section,
                // that group's label wins.
                if (srExchange.mainFNDG != null)
                {
                    // If no main findings group points to this section, the label is left as it is.
                    RptGroup grpSection = srExchange.mainFNDG.rptGroups.FirstOrDefault(g => g.groupSection == this);
                    if (grpSection != null)
                        menuString = grpSection.menuString;
                }

                // Renames the INI section to FNDG_ plus the label, with spaces turned into
                // underscores. For example, the label "Left Kidney" gives "FNDG_Left_Kidney".
                if (menuString != findingSectionName)
                {
                    String sectionName = section;
                    section = "FNDG_" + menuString;
                    section = section.Replace(' ', '_');
                    srExchange.iniFile.RenameSection(sectionName, section);
                }
            }
            else if (secType == SectType.measurment)
            {
                // A label left at its default is stored as the section name itself, which Init
                // reads as "no override".
                if (section == TWODMM)
                {
                    if (menuString == "2D/M Mode")
                        srExchange.iniFile.WriteValue(TWODMM, "General", TWODMM);
                    else
                        srExchange.iniFile.WriteValue(TWODMM, "General", menuString);
                }
                else if (section == DOPPLER)
                {
                    if (menuString == "Doppler")
                        srExchange.iniFile.WriteValue(DOPPLER, "General", DOPPLER);
                    else
                        srExchange.iniFile.WriteValue(DOPPLER, "General", menuString);
                }
            }
            else if (secType == SectType.misc
                && (section == "MISC_Unknown"))
            {
                // Only the exact names MISC_Unknown and MISC_2Unknown store their label under
                // General. Other misc sections are renamed through WriteSectionINFOMISC.
                srExchange.iniFile.WriteValue("Unknown", "General", menuString);
            }
            else if (secType == SectType.misc2
                && (section == "MISC_2Unknown"))
            {
                srExchange.iniFile.WriteValue("2Unknown", "General", menuString);
            }
            else
            {
                if (secType == SectType.misc)
                {
                    WriteSectionINFOMISC("MISC_");
                }
                else if (secType == SectType.information)
                {
                    WriteSectionINFOMISC("INFO_");
                }
                else if (secType == SectType.formatting)
                {
                    WriteSectionINFOMISC("PREVIEW_");
                }
            }
        }

        /// <summary>
        /// Works out the old INI name (adding the prefix when it is absent) and the new name
        /// (prefix plus menuString), with spaces turned into underscores in both. For example,
        /// "INFO_History" relabelled "Clinical History" becomes "INFO_Clinical_History". The
        /// section is added when both names match and HasKey is false, and renamed otherwise.
        /// </summary>
        private void WriteSectionINFOMISC(string InfoMisc = "INFO_")
        {
            string sectionName = "";
            if (!section.StartsWith(InfoMisc))
            {
                sectionName = InfoMisc + section.Replace(" ", "_");
            }
            else
            {
                sectionName = section.Replace(" ", "_");
            }

            section = InfoMisc + menuString;
            section = section.Replace(' ', '_');
            if (!srExchange.iniFile.HasKey(section))
            {
                if (string.Equals(sectionName, section))
                {
                    // add
                    srExchange.iniFile.AddSection(section);
                }
                else
                {
                    // rename
                    srExchange.iniFile.RenameSection(sectionName, section);
                }
            }
            else
            {
                // rename            
                srExchange.iniFile.RenameSection(sectionName, section);
            }
        }

        /// <summary>
        /// The loop tests whether the orders are strictly increasing and start at 1 or more. For
        /// example, [1,2,5] passes, while [2,1] and [0,3] fail. Passing orders, or OB fetal mode,
        /// write a null string. Other orders are written zero-based and pipe-joined, so [3,1,2]
        /// becomes "2|0|1".
        /// </summary>
        public void UpdateReportOrders(string key)
        {
            if (reportOrders == null)
                return;

            bool bAscii = true;
            int lastNum = 0;
            foreach (int num in reportOrders)
            {
                lastNum++;
                if (lastNum > num)
                {
                    bAscii = false;
                    break;
                }
                lastNum = num;
            }

            List<int> newReportOrders = new List<int>(reportOrders);
            if (bAscii || srExch.IsOBFetalMode())
                newReportOrders.Clear();

            string adjustedOrderString = null;
            foreach (int i in newReportOrders)
            {
                if (String.IsNullOrEmpty(adjustedOrderString))
                    adjustedOrderString = Convert.ToString(i - 1);
                else
                    adjustedOrderString += "|" + Convert.ToString(i - 1);
            }
            srExchange.iniFile.WriteValue(key, "General", adjustedOrderString);
        }

        /// <summary>
        /// groupID is the group's one-based position after it is appended. In designer mode the
        /// group may also get its own section through AddGroupSection.
        /// </summary>
        public RptGroup AddGroup(String menuString_in)
        {
            if (rptGroups == null)
            {
                rptGroups = new BindingList<RptGroup>();
                rptGroups.ListChanged += new ListChangedEventHandler(rptGroups_ListChanged);
            }
            RptGroup rptGroup = new RptGroup(this, menuString_in);
            rptGroups.Add(rptGroup);
            rptGroup.groupID = rptGroups.Count;
            this.AddGroupSection(rptGroup);
            return rptGroup;
        }

        /// <summary>
        /// Acts only in designer mode, only once per group, and only for groups of the main
        /// findings or main OB section. It never acts for ga or priors.
        /// </summary>
        internal void AddGroupSection(RptGroup rptGroup)
        {
            if (!srExch.designerMode)
                return;

            if (rptGroup.groupSection != null)
                return;

            if (this.secType == SectType.ga
                || secType == SectType.priors
                || (rptGroup.rptSection != srExch.mainFNDG
                   && rptGroup.rptSection != srExch.mainOB))
                return;

            string sectionName = string.Empty;
            if (rptGroup.rptSection == srExch.mainFNDG)
            {
                sectionName = "FNDG_" + rptGroup.menuString;
            }
            else if (rptGroup.rptSection == srExch.mainOB)
            {
                sectionName = "MSMT_BIOMETRY_" + rptGroup.menuString;
            }

            // Spaces become underscores, so a group labelled "Left Kidney" gets
            // "FNDG_Left_Kidney".
            sectionName = sectionName.Replace(" ", "_");

            // This section's type chooses the subclass for the group's own section. A prior-image
            // type throws instead.
            if (secType == SectType.finding)
            {
                rptGroup.groupSection = new RptFindingSection(srExch, sectionName, true, false, "");
            }
            else if (secType == SectType.measurment
                && sectionName.StartsWith("MSMT_BIOMETRY_"))
            {
                rptGroup.groupSection = new RptBiometrySection(srExch, sectionName, true, false, "");
            }
            else if (secType == SectType.priorimage)
            {
                throw new Exception("invalid path");
            }
            else
            {
                rptGroup.groupSection = new RptSection(srExch, secType, sectionName, true);
            }

            // When a conclusion section with at least one group exists and the group belongs to a
            // findings section, a BRM entry naming the target section is added to the conclusion's
            // first group.
            RptSection ccs = srExchange.rptSections.FirstOrDefault(s => s.secType == SectType.conclusion);
            if (ccs != null && ccs.rptGroups.Count() > 0 && rptGroup.rptSection.secType == SectType.finding)
            {
                RptEntry rptEntry = new RptEntry(ccs.rptGroups[0], RptEntry.EntryType.BRM);

                if (rptGroup.rptSection == srExch.mainFNDG)
                {
                    rptEntry._rptText = rptGroup.groupSection.section;
                }
                else
                {
                    rptEntry._rptText = rptGroup.rptSection.section;
                }

                rptEntry.conclGroup = rptGroup;
                rptEntry.menuString = rptGroup.menuString + " Findings";

                List<RptEntry> rptEntries = ccs.rptGroups[0].GetOnlyMyRptEntries().ToList();
                // The entry goes right after the last entry already tied to a group. FindLastIndex
                // returns -1 when there is none, so the new entry then goes first.
                int newIdx = rptEntries.FindLastIndex(e => e.conclGroup != null);
                ccs.rptGroups[0].rptEntries.Insert(newIdx + 1, rptEntry); 
            }
        }

        /// <summary>
        /// Clears the sub-reports and replays every selected entry, so the Report text is rebuilt
        /// under the new orders.
        /// </summary>
        public void SetReportOrders(List<int> reportOrders_in)
        {
            reportOrders = reportOrders_in;
            if (report.subReports != null)
                report.subReports.Clear();
            foreach (RptGroup rptGroup in rptGroups)
            {
                foreach (RptEntry rptEntry in rptGroup.rptAllEntries())
                {
                    if (rptEntry.selected)
                    {
                        rptEntry.UpdateReportCollection(false);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the Windows local time-zone name into an abbreviation. Listed Australian and US
        /// names map directly. Any other name falls back to the first letter of each word, skipping
        /// "Australia" and keeping words that start with '(' whole. For example, "Pacific Standard
        /// Time" gives "PST".
        /// </summary>
        public static string MakeTZAbbrev(DateTime dtTm)
        {
            String timeZone;
            // Daylight names are tried only when daylight saving applies at dtTm. An unmatched
            // daylight name falls through to the standard-name switch.
            if (TimeZoneInfo.Local.IsDaylightSavingTime(dtTm))
            {
                timeZone = TimeZoneInfo.Local.DaylightName;
                switch (timeZone)
                {
                    case "W. Australia Daylight Time":
                        return "AWDT";
                    case "AUS Central Daylight Time":
                    case "Cen. Australia Daylight Time":
                        return "ACDT";
                    case "AUS Eastern Daylight Time":
                    case "E. Australia Daylight Time":
                        return "AEDT";
                    default:
                        break;
                }
            }

            timeZone = TimeZoneInfo.Local.StandardName;
            switch (timeZone)
            {
                case "W. Australia Standard Time":
                    return "AWST";
                case "AUS Central Standard Time":
                case "Cen. Australia Standard Time":
                    return "ACST";
                case "AUS Eastern Standard Time":
                case "E. Australia Standard Time":
                    return "AEST";
                case "US Mountain Standard Time":
                    return "MST";
                case "US Eastern Standard Time":
                    return "EST";
                default:
                    break;
            }

            // The fallback uses the daylight or standard name according to dtTm, not the switch
            // that was tried last.
            String acronym = String.Empty;
            foreach (String word in (TimeZoneInfo.Local.IsDaylightSavingTime(dtTm)
                    ? TimeZoneInfo.Local.DaylightName
                    : TimeZoneInfo.Local.StandardName).Split(' '))
            {
                if (word[0] != '(')
                {
                    if (word.Equals("Australia"))
                        continue;
                    acronym += word[0];
                }
                else
                    acronym += word;
            }
            return acronym;
        }

        /// <summary>
        /// Ignored outside designer mode. With no exchange it goes on, and every add, move or
        /// delete renumbers the entry IDs.
        /// </summary>
        private void rptGroups_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (srExch != null && !srExch.designerMode)
                return;

            if (e.ListChangedType == ListChangedType.ItemMoved
                || e.ListChangedType == ListChangedType.ItemDeleted
                || e.ListChangedType == ListChangedType.ItemAdded)
            {
                RefreshEntryOrderIDs();
            }
        }

        /// <summary>
        /// Only in designer mode, and only for a group already in the list. newPosition is a
        /// zero-based index into the list after removal. Every groupID is then reset to its
        /// one-based position, and the list flags are restored.
        /// </summary>
        internal bool ReorderGroup(RptGroup reorderGrp, int newPosition)
        {
            if (!srExch.designerMode)
                return false;

            if (!rptGroups.Contains(reorderGrp))
            {
                return false;
            }

            rptGroups.AllowEdit = true;
            rptGroups.AllowRemove = true;
            try
            {
                rptGroups.Remove(reorderGrp);
            }
            catch
            {
            }
            rptGroups.Insert(newPosition, reorderGrp);
            for (int i = 1; i <= rptGroups.Count; i++)
            {
                rptGroups[i - 1].groupID = i;
            }
            rptGroups.AllowEdit = false;
            rptGroups.AllowRemove = false;
            return true;
        }

        /// <summary>
        /// Clears the group's entries first, then removes the group. An exception whose stack trace
        /// contains the data-presenter namespace counts as a successful removal, and any other
        /// exception is rethrown.
        /// </summary>
        internal bool RemoveGroup(RptGroup removedGrp)
        {
            bool found = false;
            if (!rptGroups.Contains(removedGrp))
            {
                return found;
            }

            // Iterates over a copy, because RemoveEntryEx changes removedGrp.rptEntries during the
            // loop.
            List<RptBase> entriesRemove = new List<RptBase>(removedGrp.rptEntries);
            foreach (RptBase entryRemove in entriesRemove)
            {
                removedGrp.RemoveEntryEx(entryRemove);
            }
            entriesRemove.Clear();

            rptGroups.AllowRemove = true;
            try
            {
                found = rptGroups.Remove(removedGrp);
            }
            catch (Exception e)
            {
                if (e.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                {
                    found = true;
                }
                else
                {
                    throw;
                }
            }
            rptGroups.AllowRemove = false;
            if (!found)
            {
                return found;
            }

            // A group with its own section also loses its BRM entry in every conclusion group. An
            // empty key and value are then written to that group's INI section.
            if (removedGrp.groupSection != null)
            {
                RptSection ccs = srExchange.rptSections.FirstOrDefault(s => s.secType == SectType.conclusion);
                if (ccs != null)
                {
                    foreach (var ccsGrp in ccs.rptGroups) // use conclusion section
                    {
                        RptEntry brmForGroup = ccsGrp.rptAllEntries().FirstOrDefault(e => e.conclGroup == removedGrp);
                        if (brmForGroup != null)
                        {
                            ccsGrp.rptEntries.AllowRemove = true;
                            try
                            {
                                ccsGrp.rptEntries.Remove(brmForGroup);
                            }
                            catch (Exception e)
                            {
                                if (!e.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                                {
                                    throw;
                                }
                            }
                            ccsGrp.rptEntries.AllowRemove = false;
                            ccsGrp.RefreshEntryOrderIDs();
                        }
                    }
                }

                srExchange.iniFile.WriteValue("", removedGrp.groupSection.section, "");
            }
            RefreshEntryOrderIDs();
            return found;
        }

        /// <summary>
        /// Numbers entries 001, 002, … across the groups and skips dividers and UNKNOWN entries.
        /// The count restarts for each group that has its own section, while other groups continue
        /// the running count.
        /// </summary>
        internal void RefreshEntryOrderIDs()
        {
            int entryOrder = 0;

            foreach (RptGroup rptGroup in rptGroups)
            {
                if (rptGroup.groupSection != null)
                    entryOrder = 0;
                List<RptEntry> rptEntries = rptGroup.rptAllEntries();
                foreach (RptEntry entry in rptEntries)
                {
                    if (entry.controlType != RptEntry.ControlType.divider
                        && entry.entryType != RptEntry.EntryType.UNKNOWN)
                    {
                        entryOrder++;
                        
                        string newKey = string.Format("{0:D3}", entryOrder);
                        if (newKey != entry.entryID)
                        {
                            // CAL entries in the same group that refer to "[old]" are rewritten to
                            // "[newI]". For example, with "[001]*[002]", entry 002 becoming 001
                            // gives "[001]*[001I]", and entry 001 becoming 002 then gives
                            // "[002I]*[001I]". The marker keeps a later change in the same pass
                            // from matching an already rewritten token.
                            string curToken = "["+entry.entryID + "]";
                            entry.entryID = newKey;

                            foreach (RptEntry calEntry in rptEntries.FindAll(e => e.entryType == RptEntry.EntryType.CAL))
                            {
                                if (calEntry != entry)
                                {
                                    var calValue = calEntry.calValue;
                                    if (calValue.Contains(curToken))
                                    {
                                        string newToken = "["+newKey + "I]";
                                        calEntry.calValue = calValue.Replace(curToken, newToken);
                                    }
                                }
                            }
                        }
                    }
                }
                // Strips the "I]" markers once the group is done, which finishes the example as
                // "[002]*[001]".
                foreach (RptEntry entry in rptEntries)
                {
                    if (entry.entryType == RptEntry.EntryType.CAL
                        && !String.IsNullOrEmpty(entry.calValue))
                    {
                        var calValue = entry.calValue;
                        entry.calValue = calValue.Replace("I]", "]");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text after the prefix, with underscores turned into spaces, or an empty
        /// string when the prefix does not match. An underscore is appended to the prefix when
        /// missing. Text with no lowercase letters and longer than three characters is title-cased,
        /// except for findings. For example, "MISC_PATIENT_HISTORY" gives "Patient History",
        /// "MISC_ECG" stays "ECG" and "FNDG_LEFT_KIDNEY" stays "LEFT KIDNEY".
        /// </summary>
        internal String GetRawMenuString(string prefix_in)
        {
            string wordMenu = String.Empty;
            if (!prefix_in.EndsWith("_"))
                prefix_in += "_";

            if (!section.StartsWith(prefix_in, StringComparison.CurrentCultureIgnoreCase))
                return wordMenu;

            wordMenu = section.Substring(prefix_in.Length);
            bool nothavelowercase = true;
            foreach (char ch in wordMenu)
            {
                if (ch >= 'a' && ch <= 'z')
                {
                    nothavelowercase = false;
                    break;
                }
            }

            if (secType == SectType.finding || prefix_in.Equals("FNDG_", StringComparison.CurrentCultureIgnoreCase))
                nothavelowercase = false;

            wordMenu = wordMenu.Replace('_', ' ');

            if (nothavelowercase && wordMenu.Length > 3)
            {
                wordMenu = wordMenu.ToLower();
                bool nextPosChar = true;
                for (int i = 0, size = wordMenu.Length; i < size; i++) 
                {
                    if (nextPosChar)
                    {
                        wordMenu = wordMenu.Substring(0, i) + wordMenu[i].ToString().ToUpper().ElementAt(0) + wordMenu.Substring(i + 1);
                        nextPosChar = false;
                    }

                    if (String.IsNullOrWhiteSpace(wordMenu[i].ToString()))
                        nextPosChar = true;
                }
            }

            return wordMenu;
        }

        // e.g. entryValue=SCT|O|U|FNDG_Lungs
        public static RptSection Create(SrExchange srExchange_in, String sectionID, String entryValue)
        {
            // get SCT section
            if (String.IsNullOrEmpty(srExchange_in.iniFile.GetValue(sectionID, "REPORT")))
                return new RptSection(srExchange_in);

            // entryValue is parsed here only to choose the class. A plain section re-reads its own
            // row by sectionID in Init.
            string[] values = entryValue.Split('|');
            if (values.Count() < 4)
                return new RptSection(srExchange_in);

            var optional = (values[1] != "M");
            var selected = (values[2] != "U");
            var section = values[3];

            switch (RptSection.SectionTypeParse(section))
            {
                case SectType.finding:
                    // Finding and prior-image sections get subclasses. Their SectionID is assigned
                    // after construction, before ParseFindingsImages runs.
                    var rptSectionParsed = new RptFindingSection(srExchange_in, section, optional, selected, entryValue);
                    rptSectionParsed.SectionID = sectionID;
                    rptSectionParsed.ParseFindingsImages();
                    return rptSectionParsed;
                case SectType.priorimage:
                    var priorImageSection = new PriorImageSection(srExchange_in, section, optional, selected, entryValue);
                    priorImageSection.SectionID = sectionID;
                    return priorImageSection;
            }

            // Every other type, unknown included, goes through the sectionID constructor.
            return new RptSection(srExchange_in, sectionID);
        }

        /// <summary>
        /// Takes the text before the first underscore, or the whole name when there is none, and
        /// compares it case-insensitively with the known prefixes. For example, "fndg_Lungs" and
        /// "FNDG" both give finding, while "MSMTBIOMETRY" gives unknown.
        /// </summary>
        internal static SectType SectionTypeParse(string section_in)
        {
            int pos = section_in.IndexOf('_');
            if (pos == -1)
                pos = section_in.Length;

            string sectionType = section_in.Substring(0, pos);
            SectType secType = SectType.unknown;
            if (sectionType.Equals("PROC", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.procedure;
            }
            else if (sectionType.Equals("MISC", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.misc;
            }
            else if (sectionType.Equals("CONCL", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.conclusion;
            }
            else if (sectionType.Equals("VIEW", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.recommendation;
            }
            else if (sectionType.Equals("FNDG", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.finding;
            }
            else if (sectionType.Equals("MSMT", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.measurment;
            }
            else if (sectionType.Equals("INDI", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.indication;
            }
            else if (sectionType.Equals("DRUG", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.drugtable;
            }
            else if (sectionType.Equals("ADDENDUM", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.addendum;
            }
            else if (sectionType.Equals("INFO", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.information;
            }
            else if (sectionType.Equals("PREVIEW", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.formatting;
            } else if (sectionType.Equals("PIMG", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.priorimage;
            } else if (sectionType.Equals("USER", StringComparison.CurrentCultureIgnoreCase))
            {
                secType = SectType.user;
            }
            return secType;
        }
    }
}
