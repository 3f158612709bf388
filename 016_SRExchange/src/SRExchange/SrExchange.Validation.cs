/*
 * Reads settings from the INI file and turns them into report structures and flags. ReadCPT maps
 * procedure entries to indication entries using a CPT section, and the WmSections/NmSections
 * helpers check membership in, or validate, '|'-separated lists under [General].
 * ReadUserPreferences builds the USER_PREFERENCE section and sets the pref* flags.
 * ReadUserPrefsBOD then reuses that section's first group to copy BOD values into the groups of
 * the section linked to mainOB's report, so it must run after ReadUserPreferences. ReadCPT and
 * ValidateSection read rptSections (and mainFNDG), so those must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        /// <summary>
        /// Builds a collection that pairs each procedure entry with the indication entries (or AND
        /// groups of them) listed for its CPT code. Every key in the section is a CPT code, and its
        /// value is a '|'-separated list of ICD codes. Matching is by substring on menuString or
        /// rptText.
        /// </summary>
        internal void ReadCPT(string section, ref RptBaseCollection rptCollection)
        {
            // Callers get null, not an empty collection, when the section has no keys or either
            // the procedure or indication section is missing.
            rptCollection = null;
            string[] cptCodes = iniFile.GetKeys(section);

            if (cptCodes.Count() == 0) return;

            RptSection procSection = rptSections.FirstOrDefault(s => s.secType == RptSection.SectType.procedure);
            RptSection indSection = rptSections.FirstOrDefault(s => s.secType == RptSection.SectType.indication);

            if (procSection == null || indSection == null) return;

            rptCollection = new RptBaseCollection();

            //Make sure that entries get the same set of CPTCodes in both lists
            foreach (RptEntry entry in procSection.rptAllEntries)
            {
                // For each procedure entry, the CPT codes found in its menu text and in its report
                // text are collected separately.
                List<string> rptCPTCodes = new List<string>();
                List<string> titleCPTCodes = new List<string>();

                foreach (var cpt in cptCodes)
                {
                    if (entry.menuString.Contains(cpt)) rptCPTCodes.Add(cpt);
                    if (entry.rptText.Contains(cpt)) titleCPTCodes.Add(cpt);
                }

                // The sets are compared only when both are non-empty, so an entry whose codes
                // appear in only one of the two texts passes unchecked. Order is ignored: menu "A
                // B" and report text "B A" match.
                if (rptCPTCodes.Count() != 0 && titleCPTCodes.Count() != 0)
                {
                    var msg = string.Format("CPTCode mismatch in Procedure entry {0}: " +
                                            "menu and report text containing different CPTCodes.", entry.entryID);
                    Assert(rptCPTCodes.OrderBy(c => c).SequenceEqual(titleCPTCodes.OrderBy(c => c)), msg);
                }
            }

            foreach (string cptcode in cptCodes)
            {
                // Distinct keeps an entry that matches through both menuString and rptText from
                // being paired twice for the same code.
                IEnumerable<RptEntry> entries = procSection.rptAllEntries.Where(e => e.menuString.Contains(cptcode) || e.rptText.Contains(cptcode)).Distinct();
                if (entries != null && entries.Count() != 0)
                {
                    string[] icdCodes = iniFile.GetValue(cptcode, section).Split('|');
                    if (icdCodes.Length != 0)
                    {
                        foreach (RptEntry rptEntry in entries)
                        {
                            foreach (string icdCode in icdCodes)
                            {
                                // Empty pieces from "A||B" or a trailing '|' are skipped.
                                if (!string.IsNullOrEmpty(icdCode))
                                {
                                    RptBase rpt = null;

                                    // A piece such as "X&Y" becomes one group holding the first
                                    // indication entry matching X and the first matching Y. Codes
                                    // with no match are left out, and the group is still added.
                                    if(icdCode.Contains('&'))
                                    {
                                        //We have an "AND" operation
                                        //Create a dummy group to hold individual entries
                                        RptGroup rptGroup = new RptGroup(null, "AND_Op_Dummy");

                                        //Get individual ICD codes
                                        var andCodes = icdCode.Split('&');

                                        foreach (var entry in andCodes)
                                        {
                                            RptEntry ientry = indSection.rptAllEntries
                                                .FirstOrDefault(e => e.menuString.Contains(entry)
                                                        || e.rptText.Contains(entry));
                                            if (ientry != null)
                                            {
                                                rptGroup.rptEntries.Add(ientry);
                                            }
                                        }

                                        rpt = rptGroup;
                                    }
                                    else
                                    {
                                        // The first indication entry whose text contains the code
                                        // wins, so the order of indication entries decides
                                        // ambiguous matches.
                                        rpt = indSection.rptAllEntries
                                                .FirstOrDefault(e => e.menuString.Contains(icdCode)
                                                        || e.rptText.Contains(icdCode));
                                    }

                                    if (rpt != null)
                                    {
                                        // The same procedure entry can be added many times, once
                                        // for each ICD piece that resolves.
                                        rptCollection.Add(rptEntry, rpt);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the INI file's folder as the SciWorkFolder environment variable for this
        /// process. The value always ends with a backslash, so a path such as dir\file.ini gives
        /// "dir\".
        /// </summary>
        internal void SetEnvSciWorkFolder()
        {
            string iniFileDir = Path.GetDirectoryName(iniFilePath);

            if (!iniFileDir.EndsWith(@"\"))
            {
                iniFileDir += @"\";
            }

            Environment.SetEnvironmentVariable("SciWorkFolder", iniFileDir);
        }

        /// <summary>
        /// True only when the whole WmSections value starts with "FNDG_" and, after that prefix is
        /// removed and underscores are turned into spaces, contains wmString. For example,
        /// "FNDG_LV_Wall" turns into "LV Wall", which contains "LV Wall".
        /// </summary>
        public bool isWallMotion(string wmString)
        {
            string wmSections = iniFile.GetValue("WmSections", "General");
            if (!string.IsNullOrEmpty(wmSections) && wmSections.StartsWith("FNDG_") && wmSections.Substring(5).Replace("_", " ").Contains(wmString))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A substring test on the raw WmSections list, not a split-and-compare, so a section name
        /// that is part of a longer listed name also returns true.
        /// </summary>
        public bool isWallMotionSection(string section)
        {
            string wmSections = iniFile.GetValue("WmSections", "General");
            if (!string.IsNullOrEmpty(wmSections) && wmSections.Contains(section))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each '|'-separated name must exist as a finding section, or Assert fires.
        /// </summary>
        private void ValidateWMSections()
        {
            string[] sections = iniFile.GetValue("WmSections", "General").Split('|');

            ValidateSection(sections, "Wall Motion WmSections");
        }

        private void ValidateNMSections()
        {
            string[] sections = iniFile.GetValue("NmSections", "General").Split('|');

            ValidateSection(sections, "Perf Analysis NmSections");
        }

        /// <summary>
        /// The same substring test as isWallMotionSection, applied to NmSections.
        /// </summary>
        public bool isPerfusionSection(string section)
        {
            string nmSections = iniFile.GetValue("NmSections", "General");
            if (!string.IsNullOrEmpty(nmSections) && nmSections.Contains(section))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asserts once for each listed name with no exact match in the candidate sections. When
        /// mainFNDG is set, the candidates are the real sections behind its groups; otherwise they
        /// are all finding-type sections in rptSections.
        /// </summary>
        private void ValidateSection(string[] sections, string ErrMessage)
        {
            List<RptSection> rptSecs = null;

            if (mainFNDG != null)
            {
                rptSecs = mainFNDG.rptAllGroups.ToList().Select(grp => grp.realSection).ToList();
            }
            else
            {
                rptSecs = rptSections.Where(s => s.secType == RptSection.SectType.finding).ToList();
            }

            foreach (string sxn in sections)
            {
                if (rptSecs.Where(rs => rs.section == sxn).Count() <= 0)
                {
                    Assert(false, ErrMessage + ": " + sxn + " was not found");
                }
            }
        }

        /// <summary>
        /// Returns null when no INI file is loaded; otherwise it returns whatever GetValue gives
        /// for the key in the section, which defaults to General.
        /// </summary>
        public string GetScriptEntry(string entryName_in, string sectionName = "General")
        {
            string entryStr = null;

            if (iniFile == null)
            {
                return entryStr;
            }

            entryStr = iniFile.GetValue(entryName_in, sectionName);

            return entryStr;
        }

        /// <summary>
        /// Loads the USER_PREFERENCE section and turns selected entries, found by case-insensitive
        /// report text, into the pref* flags.
        /// </summary>
        private void ReadUserPreferences()
        {
            preferences = new RptSection(this, RptSection.SectType.user, "USER_PREFERENCE", true);

            preferences.report = null;
            // Guarantees at least one group, so the rptGroups[0] lookups here and in
            // ReadUserPrefsBOD have something to index.
            if (preferences.rptGroups.Count() == 0)
                preferences.AddGroup(null);

            List<RptEntry> userEntries = preferences.rptGroups[0].GetOnlyMyRptEntries().ToList();

            RptEntry ignoreEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Ignore ToDo List",
                StringComparison.CurrentCultureIgnoreCase));

            RptEntry SyncPrev = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Sync Preview",
                StringComparison.CurrentCultureIgnoreCase));

            RptEntry bsaEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Calculate BSA",
                StringComparison.CurrentCultureIgnoreCase));

            RptEntry htWtEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Calculate HtWtPercentile",
                StringComparison.CurrentCultureIgnoreCase));

            RptEntry bmiEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Show BMI",
                StringComparison.CurrentCultureIgnoreCase));

            prefIgnoreToDo = false;
            if (ignoreEntry != null && ignoreEntry.selected) prefIgnoreToDo = true;

            // Sync Preview is false only when its entry exists and is not selected, so a missing
            // entry leaves it on.
            prefSyncPreview = true; //by default preview should be synced
            if (SyncPrev != null && !(SyncPrev.selected)) prefSyncPreview = false;

            prefCalculateBSA = false;
            if (bsaEntry != null && bsaEntry.selected) prefCalculateBSA = true;

            prefCalculateHWPerc = false;
            if (htWtEntry != null && htWtEntry.selected) prefCalculateHWPerc = true;

            prefShowBMI = false;
            if (bmiEntry != null && bmiEntry.selected) prefShowBMI = true;

            RptEntry expandToDoEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Expand ToDo List",
                StringComparison.CurrentCultureIgnoreCase));

            prefExpandToDo = false;
            if (expandToDoEntry != null && expandToDoEntry.selected) prefExpandToDo = true;


            RptEntry unCheckNormalsEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Uncheck Normals",
                StringComparison.CurrentCultureIgnoreCase));

            prefUncheckNormals = false;
                // Like Sync Preview, a missing entry turns this on; only an existing, unselected
                // entry turns it off.
                if (unCheckNormalsEntry == null || unCheckNormalsEntry.selected) prefUncheckNormals = true;


            RptEntry recurseNormalsEntry = userEntries.FirstOrDefault(
                e => e.rptText.Equals("Recurse Normals",
                StringComparison.CurrentCultureIgnoreCase));

            prefRecurseNormals = false;
            // Recurse Normals follows the same missing-means-on rule.
            if (recurseNormalsEntry == null || recurseNormalsEntry.selected) prefRecurseNormals = true;
        }

        /// <summary>
        /// Copies the saved BOD values for A, B and C from the preference entries into the "BOD"
        /// entry of the first, second and third group of the OB report's linked section. It returns
        /// false in designer mode, when BOD_A has no value, or when the linked base is not a
        /// section; otherwise it returns true.
        /// </summary>
        private bool ReadUserPrefsBOD()
        {
            if (designerMode) return false;

            try
            {
                // Each value comes from inputValue, except GA, which is read from _stringValue.
                List<RptEntry> userEntries = preferences.rptGroups[0].GetOnlyMyRptEntries().ToList();

                RptEntry bodAEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_A",
                    StringComparison.CurrentCultureIgnoreCase));

                //Check if this is valid entry
                if (bodAEntry == null || string.IsNullOrEmpty(bodAEntry.inputValue)) return false;

                RptSection sec = mainOB.report.linkedRptBase as RptSection;
                if (sec == null) return false;

                // First() throws when group 0 has no "BOD" entry, and the catch below then ends
                // the method.
                RptEntry entryA = sec.rptAllGroups[0].GetAllEntries()
                    .Where(rpt => rpt.menuString == "BOD").First();

                entryA.inputValue = bodAEntry.inputValue;

                RptEntry bodAGAEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_GA_A",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodAGAEntry != null && !string.IsNullOrEmpty(bodAGAEntry._stringValue))
                {
                    entryA.GA = bodAGAEntry._stringValue;
                }

                RptEntry bodAPEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_P_A",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodAPEntry != null && !string.IsNullOrEmpty(bodAPEntry.inputValue))
                {
                    // float.Parse uses the current culture, and a value it cannot parse throws
                    // into the catch. The values assigned before it are kept.
                    entryA.percentile = float.Parse(bodAPEntry.inputValue);
                }

                RptEntry bodBEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_B",
                    StringComparison.CurrentCultureIgnoreCase));

                // A missing or empty BOD_B ends the copy after A and still reports success.
                if (bodBEntry == null || string.IsNullOrEmpty(bodBEntry.inputValue)) return true;

                RptEntry entryAB = null;
                if (sec.rptAllGroups.Count > 1)
                {
                    entryAB = sec.rptAllGroups[1].GetAllEntries()
                                .Where(rpt => rpt.menuString == "BOD").First();
                }
                entryAB.inputValue = bodBEntry.inputValue;


                RptEntry bodBGAEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_GA_B",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodBGAEntry != null && !string.IsNullOrEmpty(bodBGAEntry._stringValue))
                {
                    entryAB.GA = bodBGAEntry._stringValue;
                }

                RptEntry bodBPEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_P_B",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodBPEntry != null && !string.IsNullOrEmpty(bodBPEntry.inputValue))
                {
                    entryAB.percentile = float.Parse(bodBPEntry.inputValue);
                }

                RptEntry bodCEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_C",
                    StringComparison.CurrentCultureIgnoreCase));

                // In the same way, a missing BOD_C stops after B.
                if (bodCEntry == null || string.IsNullOrEmpty(bodCEntry.inputValue)) return true;

                RptEntry entryC = null;
                if (sec.rptAllGroups.Count > 2)
                {
                    entryC = sec.rptAllGroups[2].GetAllEntries()
                                .Where(rpt => rpt.menuString == "BOD").First();
                }
                entryC.inputValue = bodCEntry.inputValue;

                RptEntry bodCGAEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_GA_C",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodCGAEntry != null && !string.IsNullOrEmpty(bodCGAEntry._stringValue))
                {
                    entryC.GA = bodCGAEntry._stringValue;
                }

                RptEntry bodCPEntry = userEntries.FirstOrDefault(
                    e => e.rptText.Equals("BOD_P_C",
                    StringComparison.CurrentCultureIgnoreCase));

                if (bodCPEntry != null && !string.IsNullOrEmpty(bodCPEntry.inputValue))
                {
                    entryC.percentile = float.Parse(bodCPEntry.inputValue);
                }
            }
            catch
            {

            }

            // Reached after any swallowed exception too, so true does not mean every value was
            // copied.
            return true;
        }
    }
}
