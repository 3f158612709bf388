/*
 * Saves preference flags as report entries and writes the exam's general settings to the "General"
 * section of an ini file. During report setup, it also folds separate finding sections and
 * MSMT_BIOMETRY_ measurement sections into one combined parent section each. SpecialSection
 * creates mainFNDG or mainOB when the first matching section arrives. For that and each later
 * section, it merges entries and groups, then calls GroupSection_Set to move the groups under the
 * parent and number them. It then hooks the section's first sub-report into the parent's report.
 * RemoveMarkImage only sets a marker value; the next SaveGeneralSettings call acts on it by
 * blanking MarkImage and MarkDescription.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;
using System.Windows.Markup;
using System.Data;
using System.Windows.Media.Animation;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {

        /// <summary>
        /// Each preference is matched by its text, ignoring case, among the entries
        /// GetOnlyMyRptEntries returns for the first group of preferences, so that group must
        /// exist. Whether a missing entry gets created depends on the flag, as noted per block. Any
        /// entry that was found or created has its selected flag set to the current value and is
        /// then saved.
        /// </summary>
        void SaveUserPreferences()
        {

            // The list is taken once, so entries added further down are not in it. Each lookup
            // uses a different text, so a later lookup never needs an entry created earlier in
            // this method.
            List<RptEntry> prefs = preferences.rptGroups[0].GetOnlyMyRptEntries().ToList();

            RptEntry entry = prefs.FirstOrDefault(e => e.rptText.Equals("Ignore ToDo List", StringComparison.CurrentCultureIgnoreCase));
            // A record is created only when the flag is true. If an entry already exists, it is
            // still updated and saved when the flag turns false.
            if (entry == null && prefIgnoreToDo)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Ignore ToDo List";
            }
            if (entry != null)
            {
                entry._selected = prefIgnoreToDo;
                entry.Save();
            }

            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Sync Preview", StringComparison.CurrentCultureIgnoreCase));
            // Unlike the neighbouring blocks, a new record is created only when prefSyncPreview is
            // false. When the flag is true and no record exists, nothing is written for this
            // preference.
            if (entry == null && !prefSyncPreview)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Sync Preview";
            }
            if (entry != null)
            {
                entry._selected = prefSyncPreview;
                entry.Save();
            }

            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Expand ToDo List", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null && prefExpandToDo)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Expand ToDo List";
            }
            if (entry != null)
            {
                entry._selected = prefExpandToDo;
                entry.Save();
            }

            // Uncheck Normals and Recurse Normals are created whatever their flag is, and their
            // menuString is their own text rather than "Preference". So after one save, both
            // records exist.
            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Uncheck Normals", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Uncheck Normals";
                entry._rptText = "Uncheck Normals";
            }
            if (entry != null)
            {
                entry._selected = prefUncheckNormals;
                entry.Save();
            }

            // Same unconditional create-then-save as Uncheck Normals, storing prefRecurseNormals.
            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Recurse Normals", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Recurse Normals";
                entry._rptText = "Recurse Normals";
            }
            if (entry != null)
            {
                entry._selected = prefRecurseNormals;
                entry.Save();
            }

            // A record is created only when prefCalculateBSA is true, and an existing one is
            // updated either way.
            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Calculate BSA", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null && prefCalculateBSA)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Calculate BSA";
            }
            if (entry != null)
            {
                entry._selected = prefCalculateBSA;
                entry.Save();
            }

            // The stored text is "Calculate HtWtPercentile" while the flag is prefCalculateHWPerc.
            // A lookup elsewhere must use this exact text, compared ignoring case.
            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Calculate HtWtPercentile", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null && prefCalculateHWPerc)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Calculate HtWtPercentile";
            }
            if (entry != null)
            {
                entry._selected = prefCalculateHWPerc;
                entry.Save();
            }

            // Same created-only-when-true pattern, for the BMI display flag.
            entry = prefs.FirstOrDefault(e => e.rptText.Equals("Show BMI", StringComparison.CurrentCultureIgnoreCase));
            if (entry == null && prefShowBMI)
            {
                entry = preferences.rptGroups[0].AddEntry(RptEntry.EntryType.BRM);
                entry.menuString = "Preference";
                entry._rptText = "Show BMI";
            }
            if (entry != null)
            {
                entry._selected = prefShowBMI;
                entry.Save();
            }
        }

        /// <summary>
        /// Writes every key into the "General" section and returns at once when no ini file is
        /// loaded. Values that are set go through WriteValue. Many blanking or "off" writes go
        /// through WriteValueIfKeyExist instead, and designerMode decides whether patient-specific
        /// data is written or blanked.
        /// </summary>
        void SaveGeneralSettings()
        {
            if (iniFile == null)
                return;
            // CoronaryTree writes "1" with WriteValue but "0" through the if-key-exists call.
            // HeightWeightInImperial below writes "1" or "0" through WriteValue in both cases.
            if (coronaryTree)
                iniFile.WriteValue("CoronaryTree", "General", "1");
            else
                iniFile.WriteValueIfKeyExist("CoronaryTree", "General", "0");
            if (isUnitInImperial)
                iniFile.WriteValue("HeightWeightInImperial", "General", "1");
            else
                iniFile.WriteValue("HeightWeightInImperial", "General", "0");
            // Plurality is turned into text with Convert.ToString, which follows the current
            // culture.
            iniFile.WriteValueIfKeyExist("Plurality", "General", Convert.ToString(plurality));

            // In designer mode, the header flag is stored and the vital-sign keys are blanked, but
            // only those GetKeys already reports, using strEqualityComparer.
            if (designerMode)
            {
                iniFile.WriteValue("HeaderHtWtBSA", "General", PPSettings.headerIncludesHWBSA ? "1" : "0");
                if (iniFile.GetKeys("General").Contains("BSA", strEqualityComparer))
                    iniFile.WriteValue("BSA", "General", "");
                if (iniFile.GetKeys("General").Contains("Height", strEqualityComparer))
                    iniFile.WriteValue("Height", "General", "");
                if (iniFile.GetKeys("General").Contains("Weight", strEqualityComparer))
                    iniFile.WriteValue("Weight", "General", "");
                if (iniFile.GetKeys("General").Contains("BMI", strEqualityComparer))
                    iniFile.WriteValue("BMI", "General", "");
                if (iniFile.GetKeys("General").Contains("BP", strEqualityComparer))
                    iniFile.WriteValue("BP", "General", "");
                if (iniFile.GetKeys("General").Contains("HeartRate", strEqualityComparer))
                    iniFile.WriteValue("HeartRate", "General", "");
            }
            else
            {
                // Outside designer mode, a vital sign is written when its key already exists or
                // the value is positive. For example, BSA 0 with no BSA key writes nothing, while
                // BSA 0 with an existing key overwrites it with "0".
                if (iniFile.GetKeys("General").Contains("BSA", strEqualityComparer) || BSA > 0)
                    iniFile.WriteValue("BSA", "General", Convert.ToString(BSA));
                if (iniFile.GetKeys("General").Contains("Height", strEqualityComparer) || patientHeight > 0)
                    iniFile.WriteValue("Height", "General", Convert.ToString(_patientHeight));
                if (iniFile.GetKeys("General").Contains("Weight", strEqualityComparer) || patientWeight > 0)
                    iniFile.WriteValue("Weight", "General", Convert.ToString(_patientWeight));
                if (iniFile.GetKeys("General").Contains("BMI", strEqualityComparer) || BMI > 0)
                    iniFile.WriteValue("BMI", "General", Convert.ToString(BMI));
                // BP is text, so "present" here means non-empty rather than positive.
                if (iniFile.GetKeys("General").Contains("BP", strEqualityComparer) || !string.IsNullOrEmpty(patientBP))
                    iniFile.WriteValue("BP", "General", patientBP);
                if (iniFile.GetKeys("General").Contains("HeartRate", strEqualityComparer) || patientHRate > 0)
                    iniFile.WriteValue("HeartRate", "General", Convert.ToString(patientHRate));
            }
            // Location and sonographer are written in both modes. The ordering physician is
            // skipped in designer mode and left as it was.
            iniFile.WriteValue("PatientLocation", "General", patientLocation);
            iniFile.WriteValue("Sonographer", "General", technician);
            if (!designerMode)
                iniFile.WriteValue("OrdrPhys", "General", orderPhys);
            iniFile.WriteValue("ShowCC", "General", PPSettings.showCC ? "1" : "0");
            iniFile.WriteValue("HeaderCC", "General", PPSettings.headerCC ? "1" : "0");
            iniFile.WriteValue("CC1", "General", CC1);
            iniFile.WriteValue("CC2", "General", CC2);
            iniFile.WriteValue("CC3", "General", CC3);
            // Signer names are written only when non-empty and are never blanked here. The
            // matching signed-on values are blanked in designer mode when the key exists.
            if (!string.IsNullOrEmpty(FirstSignedby))
                iniFile.WriteValue("FirstSignedBy", "General", FirstSignedby);
            if (designerMode)
                iniFile.WriteValueIfKeyExist("FirstSignedOn", "General", "");
            else if (!string.IsNullOrEmpty(firstsignedon))
                iniFile.WriteValue("FirstSignedOn", "General", firstsignedon);
            // Same rule as the first signer: the name is written only when present, and the date
            // is blanked in designer mode.
            if (!string.IsNullOrEmpty(SecondSignedby))
                iniFile.WriteValue("SecondSignedBy", "General", SecondSignedby);
            if (designerMode)
                iniFile.WriteValueIfKeyExist("SecondSignedOn", "General", "");
            else if (!string.IsNullOrEmpty(secondsignedon))
                iniFile.WriteValue("SecondSignedOn", "General", secondsignedon);
            // With no logo selected, the key is written as an empty string instead of being left
            // alone.
            if (selectedLogo != null) iniFile.WriteValue("SelectedLogo", "General", Convert.ToString(selectedLogo));
            else iniFile.WriteValue("SelectedLogo", "General", string.Empty);
            // The global auto-expand setting is stored as "1" or "0" under the key name exactly as
            // spelled.
            if (SSettings.AutoExpandFindingsGlobal)
                iniFile.WriteValue("Defalut_ExpAllRoots", "General", "1");
            else
                iniFile.WriteValue("Defalut_ExpAllRoots", "General", "0");
            //Pregnancy
            if (LMP == null || designerMode)
                iniFile.WriteValueIfKeyExist("LMP", "General", "");
            else
                iniFile.WriteValue("LMP", "General", ((DateTime)LMP).ToString("dd-MMM-yyyy"));
            // Like LMP, a present date is written with the "dd-MMM-yyyy" pattern, so the month
            // abbreviation comes from the current culture. A missing date, or designer mode,
            // blanks the key only if it already exists.
            if (CD == null || designerMode)
                iniFile.WriteValueIfKeyExist("CD", "General", "");
            else
                iniFile.WriteValue("CD", "General", ((DateTime)CD).ToString("dd-MMM-yyyy"));
            // ETD and its type are always written or blanked as a pair, so they cannot get out of
            // step.
            if (ETD == null || designerMode)
            {
                iniFile.WriteValueIfKeyExist("ETD", "General", "");
                iniFile.WriteValueIfKeyExist("ETDType", "General", "");
            }
            else
            {
                iniFile.WriteValue("ETD", "General", ((DateTime)ETD).ToString("dd-MMM-yyyy"));
                iniFile.WriteValue("ETDType", "General", ETDtype.ToString());
            }
            // EDC is blanked on every save whenever the key exists; nothing here ever writes a
            // value to it.
            iniFile.WriteValueIfKeyExist("EDC", "General", "");

            // These nullable flags are stored inverted as "Disable_" keys: true writes "0" and
            // false writes "1". Null leaves the key untouched.
            if (enableOBCalculation != null)
                iniFile.WriteValue("Disable_OB_Calculations", "General", (enableOBCalculation == true) ? "0" : "1");
            // The three EFW method flags are written only in designer mode, and only when the OB
            // graph setting is not null.
            if (enableOBGraph != null)
            {
                iniFile.WriteValue("Disable_OB_Graphs", "General", (enableOBGraph == true) ? "0" : "1");
                if (designerMode)
                {
                    iniFile.WriteValue("WilliamsEFW", "General", OBWilliamsEFW ? "1" : "0");
                    iniFile.WriteValue("EFW_Anath_MC", "General", OB_EFW_Anath_MC ? "1" : "0");
                    iniFile.WriteValue("EFW_Anath_DI", "General", OB_EFW_Anath_DI ? "1" : "0");
                }
            }
            iniFile.WriteValue("Required_Findings", "General", SSettings.reqFNDG ? "1" : "0");
            iniFile.WriteValue("Required_Measurements", "General", SSettings.reqMSMT ? "1" : "0");
            iniFile.WriteValue("SignedUseTimestamp", "General", SPSettings.signUseTimestamp ? "1" : "0");
            // Joins the EFW field tags with "|", so ["AC","FL"] becomes "AC|FL". An empty list
            // leaves efwTags null, and that null is what is passed to WriteValue.
            string efwTags = null;
            foreach (var efw in includeToEFWs)
            {
                if (string.IsNullOrEmpty(efwTags))
                    efwTags = efw;
                else
                    efwTags += "|" + efw;
            }
            iniFile.WriteValue("OB_Fields_EFW", "General", efwTags);
            iniFile.WriteValue("GAMethod", "General", GAMethod);
            // When GAMethod starts with "US [", index 4 is the single character right after the
            // bracket, and it is stored as ChosenFetus. Any other method blanks an existing
            // ChosenFetus key.
            if (!string.IsNullOrEmpty(GAMethod) && GAMethod.StartsWith("US ["))
                iniFile.WriteValue("ChosenFetus", "General", GAMethod[4].ToString());
            else
                iniFile.WriteValueIfKeyExist("ChosenFetus", "General", "");
            // The manually assigned GA is written only when bostonZGAEntry is set, using its text
            // from GetRptEntryString. It is never blanked here.
            if (bostonZGAEntry != null)
                iniFile.WriteValue("ManualAssignedGA", "General", GetRptEntryString(bostonZGAEntry));
            if (assignedGA != null)
                iniFile.WriteValue("AssignedGA", "General", assignedGA.ToString());
            else
                iniFile.WriteValueIfKeyExist("AssignedGA", "General", "");

            // efwTags is reused as scratch space. The ICD codes and their default choices are
            // joined with "|" and written only if those keys already exist.
            efwTags = string.Join("|", ICDs.ToArray());
            iniFile.WriteValueIfKeyExist("ICD", "General", efwTags);
            efwTags = string.Join("|", ICDDefaultValues.ToArray());
            iniFile.WriteValueIfKeyExist("ICD_Choices", "General", efwTags);
            // indicateRemoveMarkImage is the marker that RemoveMarkImage sets. When MarkImage
            // matches it, both mark keys are blanked; MarkImage itself keeps the marker
            // afterwards.
            if (!string.IsNullOrEmpty(MarkImage) && MarkImage == indicateRemoveMarkImage)
            {
                iniFile.WriteValue("MarkImage", "General", string.Empty);
                iniFile.WriteValue("MarkDescription", "General", string.Empty);
            }
            // The account number is handled only when ShowAcctNumber is on. Designer mode writes
            // an empty value so no patient account ends up in a template.
            if (SPSettings.ShowAcctNumber)
            {
                if (designerMode)
                    iniFile.WriteValue("Acct", "General", "");
                else
                    iniFile.WriteValue("Acct", "General", AcctNumber);
            }
            // Image tag lists are serialised by CreateEmbedImgTags outside designer mode. In
            // designer mode, existing keys are blanked instead.
            if (designerMode)
            {
                iniFile.WriteValueIfKeyExist("EmbedImgTags", "General", "");
                iniFile.WriteValueIfKeyExist("ChartImgTags", "General", "");
            }
            else
            {
                iniFile.WriteValue("EmbedImgTags", "General", CreateEmbedImgTags(embedImgTags));
                iniFile.WriteValue("ChartImgTags", "General", CreateEmbedImgTags(chartImgTags));
            }

            // Template layout settings are saved only in designer mode. SectionalView and the two
            // empty lists pass null rather than "0" or "".
            if (designerMode)
            {
                iniFile.WriteValue("SectionalView", "General", SPSettings.sectionalView ? "1" : null);
                if (tabifyFindings != null && tabifyFindings.Count > 0)
                    iniFile.WriteValue("TabifyFindings", "General", string.Join("|", tabifyFindings));
                else
                    iniFile.WriteValue("TabifyFindings", "General", (string)null);
                if (findingFormats != null && findingFormats.Count > 0)
                    iniFile.WriteValue("Fndg_Format", "General", string.Join("|", findingFormats));
                else
                    iniFile.WriteValue("Fndg_Format", "General", (string)null);
                iniFile.WriteValue("TableEndHeader", "General", PPSettings.showableEndHeaderRows.ToString());
                iniFile.WriteValue("Footer", "General", footer);
                iniFile.WriteValue("BorderlessTable", "General", PPSettings.borderlessTable ? "1" : "0");
                iniFile.WriteValue("HeaderlessTable", "General", PPSettings.headerlessTable ? "1" : "0");
                iniFile.WriteValue("StyleSheet", "General", styleSheet);
                iniFile.WriteValue("StudyHeaderExclude", "General", studyHeaderExclude);
                iniFile.WriteValue("Header3", "General", PPSettings.Header3 ? "1" : "0");

                // GA and priors table versions are stored only for an OB fetal template.
                if (IsOBFetalMode())
                {
                    iniFile.WriteValue("GAVersion", "General", gaVersion);
                    iniFile.WriteValue("PriorsTableVersion", "General", priorsTableVersion);
                }
            }
            iniFile.WriteValue("TemplateName", "General", TemplateName);
            iniFile.WriteValue("TemplateFacility", "General", TemplateFacility);
            iniFile.WriteValue("AutoCopyFindingsToConclusion", "General", SSettings.AutoCopyFindingsToConclusion ? "1" : "0");
            iniFile.WriteValue("HideMeasurementTable", "General", hideMeasurementTable ? "1" : "0");
            // OBImageInclude and EndoscopyImageEmbedding are written only when set. Nothing here
            // writes a value that turns them back off.
            if (!string.IsNullOrEmpty(OBImageInclude))
                iniFile.WriteValue("OBImageInclude", "General", OBImageInclude);

            if (SPSettings.EndoscopyImageEmbedding)
                iniFile.WriteValue("EndoscopyImageEmbedding", "General", "1");

            // Custom header values are numbered from 1, so index 0 goes to MiscVal1. MiscVal keys
            // beyond the current count are not touched.
            for (int i = 0; i < customHdrVals.Count; i++)
            {
                var key = string.Format("MiscVal{0}", i + 1);
                iniFile.WriteValue(key, "General", customHdrVals[i]);
            }
        }

        /// <summary>
        /// Only marks the image for removal. The keys are blanked the next time SaveGeneralSettings
        /// runs.
        /// </summary>
        public void RemoveMarkImage()
        {
            MarkImage = indicateRemoveMarkImage;
        }

        /// <summary>
        /// Moves the groups of a finding section under mainFNDG, or of an MSMT_BIOMETRY_ section
        /// under mainOB, and returns for anything else. A finding section is skipped while mainFNDG
        /// is null. The prefix test here is case-sensitive, while SpecialSection's is not. With no
        /// list passed in, the section's visible and hidden groups are used.
        /// </summary>
        void GroupSection_Set(RptSection rptSect, BindingList<RptBase> rptGrps = null)
        {
            RptSection parentSection = null;
            if (rptSect.secType == RptSection.SectType.finding && mainFNDG != null)
                parentSection = mainFNDG;
            else if (rptSect.secType == RptSection.SectType.measurment && rptSect.section.StartsWith("MSMT_BIOMETRY_"))
                parentSection = mainOB;
            else return;

            if (rptGrps == null)
            {
                rptGrps = new BindingList<RptBase>();
                foreach (var item in rptSect.rptGroups.Concat(rptSect.hiddenGroups))
                {
                    rptGrps.Add(item);
                }
            }
            // Only RptGroup items are changed. groupSection keeps the section the group came from,
            // while rptSection and, where it pointed at that section, parent are redirected to the
            // combined section.
            foreach (var group in rptGrps.Where(g => g is RptGroup))
            {
                var realGroup = group as RptGroup;
                realGroup.rptSection = parentSection;
                realGroup.groupSection = rptSect;
                if (realGroup.parent == rptSect)
                    realGroup.parent = parentSection;
                // The number is the parent's visible plus hidden group count plus one. Nothing is
                // added to the parent inside this loop, so every group handled in one call, nested
                // ones included, gets the same number. For example, 2 visible and 1 hidden gives
                // 4.
                realGroup.groupID = parentSection.rptGroups.Count + parentSection.hiddenGroups.Count + 1;
                if (realGroup.rptEntries != null)
                {
                    // Recurses into nested groups with the same section, so they are re-parented
                    // to the same combined parent.
                    if (realGroup.rptEntries.Any(e => e is RptGroup))
                        GroupSection_Set(rptSect, realGroup.rptEntries);
                }
            }
        }

        /// <summary>
        /// Returns true when a section is taken over here rather than processed as a normal
        /// section. Drug table and formatting sections return true with nothing else done. Finding
        /// and MSMT_BIOMETRY_ sections are merged into their combined parent.
        /// </summary>
        bool SpecialSection(RptSection rptSect)
        {
            if (rptSect.secType == RptSection.SectType.drugtable || rptSect.secType == RptSection.SectType.formatting)
                return true;

            // this group of sections lets addendum group at the front of the report
            if (rptSect.secType == RptSection.SectType.addendum)
            {
                // Each addendum report is inserted at index 0, so when there are several, later
                // addenda end up ahead of earlier ones.
                rptAddendumSections.Add(rptSect);
                reports.Insert(0, rptSect.report);
                return true;
            }
            else if (rptSect.secType == RptSection.SectType.finding && !PPSettings.flatFNDG)
            {
                if (mainFNDG == null)
                {
                    // The combined findings section is created once, on the first finding section,
                    // and later finding sections are merged into it.
                    mainFNDG = new RptFindingSection(this, "FNDG", rptSect.optional, true, string.Empty);
                    mainFNDG.reportOrders = new List<int>();

                    // The script can give a display order as "|"-separated zero-based tab numbers,
                    // which become one-based orders; non-numeric parts are skipped. For example,
                    // "0|2|1" gives [1,3,2]. The setting is ignored in OB fetal mode.
                    string findingsDisplay_Spcify = GetScriptEntry("Findings_Display_Sq", "General");
                    if (!string.IsNullOrEmpty(findingsDisplay_Spcify) && !IsOBFetalMode())
                    {
                        string[] parts = findingsDisplay_Spcify.Split('|');
                        for (int j = 0; j < parts.Length; j++)
                        {
                            int tabOrder = 0;
                            if (int.TryParse(parts[j], out tabOrder))
                                mainFNDG.reportOrders.Add(tabOrder + 1);
                        }

                        // The loop flags a change as soon as an order is not larger than the one
                        // before it. So any strictly increasing list, such as [1,3,5], is cleared
                        // as well as [1,2,3]. [1,3,2] stops at 2 and keeps the custom order.
                        bool orderNotChanged = true;

                        //if tab orders are 1,2,3,4....n then not changed
                        int val = 0;
                        foreach (var item in mainFNDG.reportOrders)
                        {
                            val++;
                            if (val > item)
                            {
                                orderNotChanged = false;
                                break;
                            }
                            val = item;
                        }

                        if (orderNotChanged)
                        {
                            mainFNDG.reportOrders.Clear();
                        }
                    }

                    mainFNDG.menuString = "Findings";
                    // The combined report is built and registered in rptSections and reports only
                    // here, once, when mainFNDG is created.
                    if (mainFNDG.report == null)
                        mainFNDG.report = new Report(mainFNDG.menuString, Report.SentenceType.section); // This report may be added later in the script.
                    mainFNDG.report.linkedRptBase = mainFNDG;
                    mainFNDG.report.rptText = mainFNDG.menuString;
                    mainFNDG.report.BuildText();
                    mainFNDG.report.PrepareSubReports();
                    rptSections.Add(mainFNDG);
                    reports.Add(mainFNDG.report);

                    if (mainFNDG.rptAllEntries == null) mainFNDG.rptAllEntries = new List<RptEntry>();
                    if (mainFNDG.rptAllGroups == null) mainFNDG.rptAllGroups = new List<RptGroup>();
                }
                else if (!SPSettings.obFlatMode && !PPSettings.flatFNDG)
                {
                    // Each later finding section must have the SectionID right after the section
                    // of the last merged group. Otherwise the assertion reports that FNDG entries
                    // are not consecutive.
                    Assert((Convert.ToInt32(mainFNDG.rptAllGroups.Last().realSection.SectionID) == Convert.ToInt32(rptSect.SectionID) - 1), rptSect.section + " is not next to " + mainFNDG.rptAllGroups.Last().realSection.section + " in [Reports]. FNDG entries should be defined consecutively.");
                }

                var rptForm = rptSect.report;
                rptForm.reportParent = mainFNDG.report;

                // A section with no groups gets one named after its menuString, so the First()
                // call below always has a group to take.
                if (rptSect.rptGroups.Count() == 0) rptSect.AddGroup(rptSect.menuString);
                if (rptSect.rptAllEntries != null) mainFNDG.rptAllEntries.AddRange(rptSect.rptAllEntries);
                if (rptSect.rptAllGroups != null) mainFNDG.rptAllGroups.AddRange(rptSect.rptAllGroups);
                // This runs before the group is added to mainFNDG, so its groupID counts only the
                // groups merged earlier. For example, after two visible sections it is 3.
                GroupSection_Set(rptSect);
                var rptGrp = rptSect.rptGroups.First();

                // Groups not named in the script's display order are appended to reportOrders in
                // the order they arrive.
                if (!mainFNDG.reportOrders.Exists(i => i == rptGrp.groupID))
                    mainFNDG.reportOrders.Add(rptGrp.groupID);

                if (rptGrp.IsGroupSectionHidden())
                    mainFNDG.hiddenGroups.Add(rptGrp);
                else
                {
                    mainFNDG.rptGroups.Add(rptGrp);

                    // The insert position is how many groups listed earlier in reportOrders
                    // already have a sub-report in the combined report. For example, with orders
                    // [3,1,2] and group 2 arriving when only group 1 has a sub-report, the
                    // position is 1.
                    if (rptForm.subReports != null && rptForm.subReports.Count() > 0)
                    {
                        //orderID is the section groupID
                        //find out where to insert this subReport
                        int insertOrder = 0;
                        if (mainFNDG.reportOrders != null)
                        {
                            foreach (int orderID in mainFNDG.reportOrders)
                            {
                                if (orderID == rptGrp.groupID) //don't over-traverse
                                    break;

                                var allRptGrps_NonHidden = mainFNDG.rptGroups.Concat(mainFNDG.hiddenGroups);

                                if (allRptGrps_NonHidden.Count() > insertOrder)
                                {
                                    // Order IDs larger than the number of merged groups are
                                    // skipped, since no such group can exist yet.
                                    if (allRptGrps_NonHidden.Count() >= orderID)
                                    {
                                        var traverseGrp = allRptGrps_NonHidden.FirstOrDefault(g => g.groupID == orderID);
                                        if (traverseGrp != null)
                                        {
                                            var subRpt = mainFNDG.report.subReports.FirstOrDefault(r => r.linkedGroup == traverseGrp || r.linkedRptBase == traverseGrp.groupSection);
                                            if (subRpt != null)
                                                insertOrder++;
                                        }
                                    }
                                }
                            }
                        }

                        // The sub-report is re-parented to the combined report before insertion.
                        // The position is clamped to the current count, and if Insert still
                        // throws, the sub-report is appended unless it is already there.
                        rptForm.subReports.First().reportParent = mainFNDG.report;
                        try
                        {
                            //in case the group is hidden, adjust the insert
                            while (mainFNDG.report.subReports.Count < insertOrder && insertOrder > 0)
                                insertOrder--;
                            
                            mainFNDG.report.subReports.Insert(insertOrder, rptForm.subReports.First());
                        }
                        catch
                        {
                            if (!mainFNDG.report.subReports.Contains(rptForm.subReports.First()))
                                mainFNDG.report.subReports.Add(rptForm.subReports.First());
                        }
                    }
                    toDos.Add(new ToDo(rptSect));
                }
                return true;
            }
            else if (rptSect.section.StartsWith("MSMT_BIOMETRY_", StringComparison.CurrentCultureIgnoreCase))
            {
                if (mainOB == null)
                {
                    // The biometry parent is built like the findings parent but reads no display
                    // order, so its sub-reports stay in arrival order.
                    mainOB = new RptBiometrySection(this, "MSMTBIOMETRY", rptSect.optional, true, string.Empty);
                    mainOB.reportOrders = new List<int>();

                    if (mainOB.report == null)
                        mainOB.report = new Report(mainOB.menuString, Report.SentenceType.section); // This report may be added later in the script.
                    mainOB.report.linkedRptBase = mainOB;
                    mainOB.report.rptText = mainOB.menuString;
                    mainOB.report.BuildText();
                    mainOB.report.PrepareSubReports();
                    rptSections.Add(mainOB);
                    reports.Add(mainOB.report);

                    if (mainOB.rptAllEntries == null) mainOB.rptAllEntries = new List<RptEntry>();
                    if (mainOB.rptAllGroups == null) mainOB.rptAllGroups = new List<RptGroup>();
                }
                else
                {
                    // The consecutiveness check is wrapped so that any exception is swallowed.
                    // This covers, for example, having no measurement group yet or a SectionID
                    // that is not numeric.
                    try
                    {
                        Assert((Convert.ToInt32(mainOB.rptAllGroups.Where(g => g.secType == RptSection.SectType.measurment).Last().realSection.SectionID) == Convert.ToInt32(rptSect.SectionID) - 1), rptSect.section + " is not next to " + mainOB.rptAllGroups.Last().realSection.section + " in [Reports]. MSMT_BIOMETRY entries should be defined consecutively.");
                    }
                    catch
                    { }
                }

                // The character after the prefix is read as a digit, and 65 + n gives a capital
                // letter. So MSMT_BIOMETRY_0 becomes "Biometry A" and MSMT_BIOMETRY_1 becomes
                // "Biometry B".
                int biometryChr = rptSect.section["MSMT_BIOMETRY_".Length] - '0';
                rptSect.menuString = "Biometry " + Convert.ToChar(65 + biometryChr);

                var rptForm = rptSect.report;
                rptForm.reportParent = mainOB.report;

                if (rptSect.rptGroups.Count() == 0) rptSect.AddGroup(rptSect.menuString);
                if (rptSect.rptAllEntries != null) mainOB.rptAllEntries.AddRange(rptSect.rptAllEntries);
                if (rptSect.rptAllGroups != null) mainOB.rptAllGroups.AddRange(rptSect.rptAllGroups);
                GroupSection_Set(rptSect);
                var rptGrp = rptSect.rptGroups.First();
                // The group is renamed after GroupSection_Set, so the fetus letter matches the
                // section letter.
                rptGrp.menuString = "Fetus " + Convert.ToChar(65 + biometryChr);

                if (!mainOB.reportOrders.Exists(i => i == rptGrp.groupID))
                    mainOB.reportOrders.Add(rptGrp.groupID);

                if (rptGrp.IsGroupSectionHidden())
                    mainOB.hiddenGroups.Add(rptGrp);
                else
                {
                    mainOB.rptGroups.Add(rptGrp);
                    // Biometry sub-reports are simply appended, with no ordering step like the one
                    // used for findings.
                    if (rptForm.subReports != null && rptForm.subReports.Count() > 0)
                    {
                        rptForm.subReports.First().reportParent = mainOB.report;
                        mainOB.report.subReports.Add(rptForm.subReports.First());
                    }
                    toDos.Add(new ToDo(rptSect));
                }
                return true;
            }
            return false;
        }
    }
}
