using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        // Methods
        internal void AdjustFetalPlurality()
        {
            string specialSection = string.Empty;
            int idx = 0;
            // In designer mode nothing is shown, hidden or relabelled.
            if (this.designerMode)
                return;
            if (this.mainOB != null)
            {
                // Every visible OB group is moved to the front of the hidden list and the visible
                // list is then emptied, so the loop below decides afresh for each group, visible
                // or hidden, whether it belongs on screen.
                this.mainOB.hiddenGroups.InsertRange(0, this.mainOB.rptGroups);
                // Removal is allowed only for this clear; it is switched off again after the try,
                // so it is reset even when the exception is swallowed.
                this.mainOB.rptGroups.AllowRemove = true;
                try
                {
                    this.mainOB.rptGroups.Clear();
                }
                catch (Exception e)
                {
                    // Exceptions whose stack trace passes through the Infragistics DataPresenter
                    // grid are ignored, and the clear is treated as done; any other exception is
                    // rethrown.
                    if (!e.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                        throw;
                }
                this.mainOB.rptGroups.AllowRemove = false;
                specialSection = "MSMT_BIOMETRY_";
                foreach (RptGroup group2 in this.mainOB.hiddenGroups)
                {
                    if (group2.realSection.secType == RptSection.SectType.measurment)
                    {
                        // The character just after the "MSMT_BIOMETRY_" prefix length is read as a
                        // zero-based fetus digit. For example, with section "MSMT_BIOMETRY_1…",
                        // '1' - '0' = 1, so the group is shown only when plurality is 2 or more.
                        if ((group2.groupSection.section[specialSection.Length] - '0') < this.plurality)
                        {
                            this.mainOB.rptGroups.Add(group2);
                            // The group's first sub-report is added to the OB report only when no
                            // existing sub-report has the same linkedRptBase, which keeps repeated
                            // calls from adding duplicates.
                            if ((group2.groupSection.report.subReports != null) && (group2.groupSection.report.subReports.Count() > 0) && !this.mainOB.report.subReports.Any(r => r.linkedRptBase == group2.groupSection.report.subReports.First().linkedRptBase))
                            {
                                // The default position is the end. If some existing sub-report has
                                // a smaller ID, the new one goes right after the last such
                                // sub-report. For example, with IDs 3, 5, 9 and a new ID 6, it
                                // lands between 5 and 9.
                                idx = this.mainOB.report.subReports.Count;
                                Report refReport = this.mainOB.report.subReports.LastOrDefault(r => r.ID() < group2.groupSection.report.subReports[0].ID());
                                if (refReport != null)
                                    idx = this.mainOB.report.subReports.IndexOf(refReport) + 1;
                                this.mainOB.report.subReports.Insert(idx, group2.groupSection.report.subReports.First());
                            }
                            if (!this.toDos.Any(t => t.rptSection == group2.groupSection))
                            {
                                idx = 0;
                                // To-dos are kept ordered by SectionID, compared as strings. The
                                // new to-do goes after the last one that sorts before it, or at
                                // the front when none does.
                                ToDo refTodo = this.toDos.LastOrDefault(t => t.rptSection.SectionID.CompareTo(group2.groupSection.SectionID) < 0);
                                if (refTodo != null)
                                    idx = this.toDos.IndexOf(refTodo) + 1;
                                this.toDos.Insert(idx, new ToDo(group2.groupSection));
                            }
                        }
                        else
                        {
                            // A fetus beyond the current plurality loses its to-do. Its group was
                            // already left off the visible list by the clear above.
                            ToDo t = this.toDos.FirstOrDefault(td => td.rptSection == group2.groupSection);
                            if (t != null)
                            {
                                try
                                {
                                    this.toDos.AllowRemove = true;
                                    this.toDos.Remove(t);
                                    this.toDos.AllowRemove = false;
                                }
                                catch (Exception e)
                                {
                                    // A failed removal is ignored only when plurality is 0;
                                    // otherwise it is rethrown.
                                    if (this.plurality != 0)
                                        throw;
                                }
                            }
                        }
                    }
                }
                // The hidden list ends up holding only the groups that did not make it back onto
                // the visible list.
                this.mainOB.hiddenGroups.RemoveAll((Predicate<RptGroup>)(g => this.mainOB.rptGroups.Contains(g)));
                // Both lists raise "rptEnabled" so every group, shown or hidden, announces its new
                // state.
                foreach (RptGroup group in this.mainOB.hiddenGroups)
                    group.RaiseEvent("rptEnabled");
                foreach (RptGroup group in this.mainOB.rptGroups)
                    group.RaiseEvent("rptEnabled");
                this.TrimBiometryFetusAMenuString();
            }
            if (this.mainFNDG != null)
            {
                specialSection = "FNDG_Fetus_";
                // Unlike OB, only the visible groups whose section starts with "FNDG_Fetus_"
                // (case-insensitive) are copied into the hidden list, and the visible list is not
                // cleared. Non-fetus findings stay untouched, and a fetus group may sit in both
                // lists until the RemoveAll below.
                this.mainFNDG.hiddenGroups.InsertRange(0, this.mainFNDG.rptGroups.Where(g => g.groupSection.section.StartsWith(specialSection, StringComparison.CurrentCultureIgnoreCase)));
                foreach (RptGroup group2 in this.mainFNDG.hiddenGroups)
                {
                    if (group2.realSection.secType == RptSection.SectType.finding)
                    {
                        // Here the fetus is encoded as a letter after the prefix, with 'A' as 0.
                        // For example, "FNDG_Fetus_B…" gives 1 and is shown only when plurality is
                        // 2 or more.
                        if ((group2.groupSection.section[specialSection.Length] - 'A') < this.plurality)
                        {
                            // A group that is still visible is skipped, so it is not inserted
                            // twice.
                            if (!this.mainFNDG.rptGroups.Contains(group2))
                            {
                                idx = this.mainFNDG.rptGroups.Count;
                                // The group is inserted after the last visible group whose
                                // SectionID sorts before its own, or at the end when none does.
                                // The null-conditional checks skip groups without a SectionID.
                                RptGroup refGrp = this.mainFNDG.rptGroups.LastOrDefault(g => g?.groupSection?.SectionID != null 
                                                                                && g.groupSection.SectionID.CompareTo(group2?.groupSection?.SectionID) < 0);
                                if (refGrp != null)
                                    idx = this.mainFNDG.rptGroups.IndexOf(refGrp) + 1;
                                this.mainFNDG.rptGroups.Insert(idx, group2);
                                // Finding sub-reports are matched on linkedGroup, whereas OB
                                // sub-reports are matched on linkedRptBase.
                                if ((group2.groupSection.report.subReports != null) && (group2.groupSection.report.subReports.Count > 0) &&
                                    !this.mainFNDG.report.subReports.Any(r => r.linkedGroup == group2.groupSection.report.subReports.First().linkedGroup))
                                {
                                    idx = this.mainFNDG.report.subReports.Count;
                                    Report refReport = this.mainFNDG.report.subReports.LastOrDefault(r => r.ID() < group2.groupSection.report.subReports[0].ID());
                                    if (refReport != null)
                                        idx = this.mainFNDG.report.subReports.IndexOf(refReport) + 1;
                                    this.mainFNDG.report.subReports.Insert(idx, group2.groupSection.report.subReports.First());
                                }
                            }
                            if (!this.toDos.Any(t => t.rptSection == group2.groupSection))
                            {
                                idx = 0;
                                ToDo refTodo = this.toDos.LastOrDefault(t => t.rptSection.SectionID.CompareTo(group2.groupSection.SectionID) < 0);
                                if (refTodo != null)
                                    idx = this.toDos.IndexOf(refTodo) + 1;
                                this.toDos.Insert(idx, new ToDo(group2.groupSection));
                            }
                        }
                        else
                        {
                            // A fetus beyond the plurality is taken off the visible list. The same
                            // Infragistics grid exceptions are ignored as in the OB branch.
                            try
                            {
                                this.mainFNDG.rptGroups.AllowRemove = true;
                                this.mainFNDG.rptGroups.Remove(group2);
                                this.mainFNDG.rptGroups.AllowRemove = false;
                            }
                            catch (Exception e)
                            {
                                if (!e.StackTrace.Contains("Infragistics.Windows.DataPresenter"))
                                    throw;
                            }
                            ToDo t = this.toDos.FirstOrDefault(td => td.rptSection == group2.groupSection);
                            if (t != null)
                            {
                                try
                                {
                                    this.toDos.AllowRemove = true;
                                    this.toDos.Remove(t);
                                    this.toDos.AllowRemove = false;
                                }
                                catch (Exception e)
                                {
                                    if (this.plurality != 0)
                                        throw;
                                }
                            }
                        }
                    }
                }
                this.mainFNDG.hiddenGroups.RemoveAll((Predicate<RptGroup>)(g => this.mainFNDG.rptGroups.Contains(g)));
                foreach (RptGroup group in this.mainFNDG.hiddenGroups)
                    group.RaiseEvent("rptEnabled");
                foreach (RptGroup group in this.mainFNDG.rptGroups)
                    group.RaiseEvent("rptEnabled");
                this.TrimFindingFetusAMenuString();
                // The conclusion text is refilled only on this path, that is, only when a findings
                // section exists.
                this.FillConclusionRptText();
            }
        }

        /// <summary>
        /// Expects mainFNDG to be set. Only groups whose realSection is present and whose section
        /// starts with "FNDG_Fetus_A" are relabelled, and the label is copied back to realSection.
        /// </summary>
        public void TrimFindingFetusAMenuString()
        {
            IEnumerable<RptGroup> specialGroups = this.mainFNDG.rptGroups.Where(g => (g.realSection != null) && g.realSection.section.StartsWith("FNDG_Fetus_A", StringComparison.CurrentCultureIgnoreCase));
            if (specialGroups == null)
                return;
            foreach (RptGroup group in specialGroups)
            {
                // A label counts as already carrying "A" only if "Fetus A" is followed by a space
                // or the label is at most 8 characters long. For example, "Fetus Anatomy" has 'n'
                // at index 7, so it is treated as lacking the letter.
                bool current = group.menuString.StartsWith("Fetus A");
                if (current && (group.menuString.Length > 8) && (group.menuString[7] != ' '))
                    current = false;
                // With plurality below 2 (0 or 1), "Fetus A" becomes "Fetus". Replace changes
                // every occurrence in the label, not only the first.
                if (this.plurality < 2)
                {
                    if (current)
                        group.menuString = group.menuString.Replace("Fetus A", "Fetus");
                }
                else
                {
                    // With two or more fetuses, every "Fetus" gains the letter. For example,
                    // "Fetus Anatomy" becomes "Fetus A Anatomy".
                    if (!current)
                        group.menuString = group.menuString.Replace("Fetus", "Fetus A");
                }

                if (group.realSection != null)
                    group.realSection.menuString = group.menuString;
            }
        }

        /// <summary>
        /// Relabels only the first measurement group in mainOB. Unlike the findings version, it
        /// does not check the character after "Fetus A". It toggles "Fetus A" on the group and
        /// "Biometry A" on its realSection by the same plurality rule.
        /// </summary>
        private void TrimBiometryFetusAMenuString()
        {
            RptGroup group = this.mainOB.rptGroups.FirstOrDefault(g => g.secType == RptSection.SectType.measurment);
            if (group == null)
                return;

            bool current = group.menuString.StartsWith("Fetus A");
            if (this.plurality < 2)
            {
                if (current)
                    group.menuString = group.menuString.Replace("Fetus A", "Fetus");
            }
            else
            {
                if (!current)
                    group.menuString = group.menuString.Replace("Fetus", "Fetus A");
            }

            if (group.realSection != null)
            {
                current = group.realSection.menuString.StartsWith("Biometry A");
                if (this.plurality < 2)
                {
                    if (current)
                        group.realSection.menuString = group.realSection.menuString.Replace("Biometry A", "Biometry");
                }
                else
                {
                    if (!current)
                        group.realSection.menuString = group.realSection.menuString.Replace("Biometry", "Biometry A");
                }

            }
        }

        /// <summary>
        /// Computed lazily and cached in _workFolder. It is the system temp path when no ini file
        /// path is set; otherwise it is the ini file's directory with a trailing backslash added
        /// when missing.
        /// </summary>
        internal string workFolder
        {
            get
            {
                if (String.IsNullOrEmpty(this._workFolder))
                {
                    this._workFolder = string.Empty;
                    if (string.IsNullOrEmpty(this.iniFilePath))
                    {
                        this._workFolder = Path.GetTempPath();
                    }
                    else
                    {
                        this._workFolder = Path.GetDirectoryName(this.iniFilePath);
                        if (!this._workFolder.EndsWith(@"\"))
                            this._workFolder = this._workFolder + @"\";
                    }
                }
                return this._workFolder;
            }
        }

        /// <summary>
        /// Returns the previous BSA. The macro is published, and the matching entries are
        /// recalculated, even when the value did not change; only the dirty flag depends on a
        /// change.
        /// </summary>
        internal double SetBSA(double BSA_in)
        {
            double BSA_old = this._BSA;
            this._BSA = BSA_in;
            if (this.dbMacro != null)
                this.dbMacro.AddMacros("BSA", this._BSA.ToString());
            foreach (RptSection section in rptSections)
            {
                foreach (RptEntry entry in section.rptAllEntries)
                {
                    string bsaExpr;
                    if (entry.controlType == RptEntry.ControlType.calculated)
                    {
                        // Expressions are upper-cased before the case-sensitive Contains checks,
                        // so only upper-case strings in zComputes can match. Unlike ReCalcMacros,
                        // this loop also recalculates unselected entries.
                        bsaExpr = entry.calValue.ToUpper();
                        if (this.zComputes.Any(z => bsaExpr.Contains(z)) || bsaExpr.Contains("$BSA$"))
                        {
                            entry.CalculateExpr();
                            entry.ExecuteRules();
                        }
                    }
                }
            }
            if (BSA_old != this._BSA)
                this.SetDirty();
            return BSA_old;
        }

        /// <summary>
        /// Returns the previous setting. When the unit changes, the stored height and weight are
        /// converted in place so that they stay in the active unit.
        /// </summary>
        internal bool SetIsUnitImperial(bool isUnitImperial_in)
        {
            bool isUnit_old = this._isUnitInImperial;
            this._isUnitInImperial = isUnitImperial_in;
            // bool.GetHashCode yields 1 for true and 0 for false, so the macro holds "1" or "0".
            if (this.dbMacro != null)
                this.dbMacro.AddMacros("ISUNITIMPERIAL", this._isUnitInImperial.GetHashCode().ToString());
            if (isUnit_old != isUnitImperial_in)
            {
                this.SetDirty();
                if (isUnitImperial_in)
                {
                    // Height is converted on the field directly, so no height macro is republished
                    // here. Weight goes through the patientWeight property instead. If the factor
                    // is 2.54, a height of 170 cm becomes about 66.93 inches.
                    this._patientHeight /= ZTable.SrCalc.INCH_TO_CM_FACTOR;
                    this.patientWeight = (this._patientWeight * ZTable.SrCalc.KG_TO_LB_FACTOR);
                }
                else
                {
                    this._patientHeight *= ZTable.SrCalc.INCH_TO_CM_FACTOR;
                    this.patientWeight = (this._patientWeight / ZTable.SrCalc.KG_TO_LB_FACTOR);
                }
            }
            return isUnit_old;
        }

        /// <summary>
        /// When BSA is calculated automatically it is recomputed first, so the entries recalculated
        /// after it see the new value. Only selected calculated entries that use height, weight or
        /// BMI are recalculated here.
        /// </summary>
        internal void ReCalcMacros()
        {
            // BSA is refreshed first so that the entries recalculated below read the new BSA.
            if (this.prefCalculateBSA)
                this.BSA = ZTable.SrCalc.CalcBSA(this);
            foreach (RptSection section in rptSections)
            {
                foreach (RptEntry entry in section.rptAllEntries)
                {
                    // Only selected calculated entries are considered. Matching is done on the
                    // upper-cased expression, so macro names written in any case are found.
                    if (entry.selected && (entry.controlType == RptEntry.ControlType.calculated))
                    {
                        string elemExpr = entry.calValue.ToUpper();
                        if (elemExpr.Contains("$PATIENTHEIGHT$") ||
                            elemExpr.Contains("$PATIENTHEIGHT_INCH$") ||
                            elemExpr.Contains("$PATIENTHEIGHT_CM$") ||
                            elemExpr.Contains("$PATIENTWEIGHT$") ||
                            elemExpr.Contains("$PATIENTWEIGHT_LB$") ||
                            elemExpr.Contains("$PATIENTWEIGHT_KG$") ||
                            elemExpr.Contains("$BMI$"))
                        {
                            entry.CalculateExpr();
                            entry.ExecuteRules();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the previous preference. Whenever the preference ends up on, BSA is
        /// recalculated, even if it was already on.
        /// </summary>
        internal bool SetPrefCalculateBSA(bool preCalculateBSA_in)
        {
            bool prefCalc_old = this._prefCalculateBSA;
            this._prefCalculateBSA = preCalculateBSA_in;
            if (prefCalc_old != this._prefCalculateBSA)
                this.SetDirty();
            if (this._prefCalculateBSA)
                this.BSA = ZTable.SrCalc.CalcBSA(this);
            return prefCalc_old;
        }

        /// <summary>
        /// The stored height is in the active unit (cm when metric, inches when imperial). Three
        /// macros are published: an inch value, a cm value, and PATIENTHEIGHT in the active unit.
        /// Calculated entries are then refreshed through ReCalcMacros.
        /// </summary>
        internal double SetPatientHeight(double patientHeight_in)
        {
            double patientHeight_old = this._patientHeight;
            this._patientHeight = patientHeight_in;
            if (patientHeight_old != this._patientHeight)
                this.SetDirty();

            double patientHeightInch_in = this._patientHeight;   // inch or cm
            double patientHeightCmHeight_in = this._patientHeight; // cm
            if (!isUnitInImperial)
            {   // unit of measure is metric - entered values are cm
                // If the factor is 2.54, a metric 170 gives 170 / 2.54 = 66.93 for the inch macro,
                // while the cm macro stays 170.
                patientHeightInch_in = Math.Round(patientHeightInch_in / ZTable.SrCalc.INCH_TO_CM_FACTOR, 2);
            }
            else
            {   // unit of measure is imperial - entered values are inch
                patientHeightCmHeight_in = Math.Round(patientHeightCmHeight_in * ZTable.SrCalc.INCH_TO_CM_FACTOR, 2);
            }
            // The value that was not converted is rounded here too, so both macros carry at most
            // two decimals. ToString uses the current culture's decimal separator.
            patientHeightInch_in = Math.Round(patientHeightInch_in, 2);
            patientHeightCmHeight_in = Math.Round(patientHeightCmHeight_in,2);

            if (this.dbMacro != null)
            {
                this.dbMacro.AddMacros("PATIENTHEIGHT_INCH", patientHeightInch_in.ToString());
                this.dbMacro.AddMacros("PATIENTHEIGHT_CM", patientHeightCmHeight_in.ToString());
                this.dbMacro.AddMacros("PATIENTHEIGHT", isUnitInImperial?patientHeightInch_in.ToString():patientHeightCmHeight_in.ToString());
            }

            this.ReCalcMacros();

            return patientHeight_old;
        }

        /// <summary>
        /// Works the same way as SetPatientHeight: the stored weight is in the active unit (kg or
        /// pounds), the pound and kg macros and PATIENTWEIGHT in the active unit are published, and
        /// dependent entries are recalculated.
        /// </summary>
        internal double SetPatientWeight(double patientWeight_in)
        {
            double patientWeight_old = this._patientWeight;
            this._patientWeight = patientWeight_in;
            if (patientWeight_old != this._patientWeight)
                this.SetDirty();

            double patientWeightOzLb_in = this._patientWeight;    // pounds or kg
            double patientWeightKG_in = this._patientWeight;  // kg
            if (!isUnitInImperial)
            {   // metric unit of measure - entered values are kg
                patientWeightOzLb_in =
                    Math.Round(patientWeightOzLb_in * ZTable.SrCalc.KG_TO_LB_FACTOR, 2);
            }
            else
            {   // imperial unit of measure - entered valus are pound
                patientWeightKG_in =
                    Math.Round(patientWeightKG_in / ZTable.SrCalc.KG_TO_LB_FACTOR, 2);
            }
            patientWeightOzLb_in = Math.Round(patientWeightOzLb_in, 2);
            patientWeightKG_in = Math.Round(patientWeightKG_in,2);

            if (this.dbMacro != null)
            {
                this.dbMacro.AddMacros("PATIENTWEIGHT_LB", patientWeightOzLb_in.ToString());
                this.dbMacro.AddMacros("PATIENTWEIGHT_KG", patientWeightKG_in.ToString());
                this.dbMacro.AddMacros("PATIENTWEIGHT", isUnitInImperial ? patientWeightOzLb_in.ToString() : patientWeightKG_in.ToString());
            }

            this.ReCalcMacros();

            return patientWeight_old;
        }

        /// <summary>
        /// Each call also republishes the BMI macro, rounded to two decimals, as a side effect.
        /// </summary>
        internal double GetBMI()
        {
            double result = ZTable.SrCalc.GetBMI(this._patientHeight, this._patientWeight, this.isUnitInImperial);
            result = Math.Round(result, 2);
            if (this.dbMacro != null)
                this.dbMacro.AddMacros("BMI", result.ToString());
            return result;
        }

        /// <summary>
        /// Returns null when the template file does not exist. It also returns null when no
        /// differences are found, but in that case the report is still marked dirty.
        /// </summary>
        public RptSection CreateAddendum(string otherTemplatePath, DateTime signDateUTC)
        {
            Assert(File.Exists(otherTemplatePath), "Building Addendum - Could not find template file " + otherTemplatePath + " to generate Addendum ");
            if (!File.Exists(otherTemplatePath))
                return null;
            // The template is loaded as a separate SrExchange that is used only for comparison and
            // disposed at the end.
            SrExchange refSR = new SrExchange(otherTemplatePath, false);
            // Sentence and hide specs are cleared on both this report and the template before
            // comparing, so this report loses them as well.
            this.sentenceSpecs?.Clear();
            this.HideSpecs?.Clear();
            refSR.sentenceSpecs?.Clear();
            refSR.HideSpecs?.Clear();

            DateTime signTimestampUTC = signDateUTC;

            // The section name carries the sign time in UTC as 14 digits, so addenda signed in
            // different seconds get distinct names.
            string addendumName = "ADDENDUM_" + signTimestampUTC.ToString("yyyyMMddHHmmss");
            RptSection addendumSection = new RptSection(this, RptSection.SectType.addendum, addendumName, true);

            if (this.SPSettings.signUseTimestamp)
            {
                addendumSection.menuString = "Report amended on ";
                // For en-US the label shows local date and time plus a zone abbreviation. The
                // abbreviation is derived from the current time, not from the sign time. Other
                // cultures use the general "G" date-time format.
                if (Thread.CurrentThread.CurrentUICulture.Name == "en-US")
                    addendumSection.menuString += signTimestampUTC.ToLocalTime().ToString("yyyy-MM-dd") + " at " + signTimestampUTC.ToLocalTime().ToString("HH:mm:ss") + " " + RptSection.MakeTZAbbrev(DateTime.Now);
                else
                    addendumSection.menuString += signTimestampUTC.ToLocalTime().ToString("G");
            }
            else
                addendumSection.menuString = "Report amended";

            // Setting differences are collected first, so their groups come before the section
            // differences in the addendum.
            this.BuildAddendumSettingDiff(addendumSection, refSR);

            foreach (Report report in this.reports)
            {
                RptSection thisSect = report.GetSection();
                if (thisSect == null)
                    continue;
                // Addenda, information and prior-image sections are never compared.
                if (thisSect.secType == RptSection.SectType.addendum ||
                    thisSect.secType == RptSection.SectType.information ||
                    thisSect.secType == RptSection.SectType.priorimage)
                    continue;

                RptSection refSect = refSR.rptSections.FirstOrDefault(s => s.section == thisSect.section);
                Assert(refSect != null, "Building Addendum - Compared section " + thisSect.menuString + " not found");
                // A section that is missing from the template, or has no groups there, is reported
                // once as an "[ADDED]" group holding a selected BRM entry. An existing group with
                // the same label is reused.
                if ((refSect == null) || (refSect.rptGroups == null))
                {
                    RptGroup newGroup = addendumSection.rptGroups.FirstOrDefault(g => g.menuString.Equals("Section " + thisSect.menuString + " [ADDED]"));
                    if (newGroup == null)
                        newGroup = addendumSection.AddGroup("Section " + thisSect.menuString + " [ADDED]");
                    RptEntry newEntry = new RptEntry(newGroup, RptEntry.EntryType.BRM)
                    {
                        menuString = "Section " + thisSect.menuString + " [CREATED]",
                        _rptText = "[ADDED] Section " + thisSect.menuString,
                    };
                    newGroup.rptEntries.Add(newEntry);
                    // The ID is zero-padded to at least three digits; for example, 7 becomes
                    // "007".
                    newEntry.entryID = String.Format("{0:D3}", addendumSection.lastEntryIdx);
                    newEntry.selected = true;
                }
                else
                {
                    foreach (RptGroup thisGroup in thisSect.rptGroups)
                    {
                        // Groups are matched by menu string only. An unmatched group is reported
                        // as "[ADDED]" in the same way as a missing section.
                        RptGroup refGroup = refSect.rptGroups.FirstOrDefault(g => g.menuString == thisGroup.menuString);
                        Assert(refGroup != null, "Building Addendum - Compared group " + thisGroup.menuString + " not found");
                        if (refGroup == null)
                        {
                            RptGroup newGroup = addendumSection.rptGroups.FirstOrDefault(g => g.menuString.Equals("Group " + thisGroup.menuString + " [ADDED]"));
                            if (newGroup == null)
                                newGroup = addendumSection.AddGroup("Group " + thisGroup.menuString + " [ADDED]");
                            RptEntry newEntry = new RptEntry(newGroup, RptEntry.EntryType.BRM)
                            {
                                menuString = "Group " + thisGroup.menuString + " [CREATED]",
                                _rptText = "[ADDED] Group " + thisGroup.menuString,
                            };
                            newGroup.rptEntries.Add(newEntry);
                            newEntry.entryID = String.Format("{0:D3}", addendumSection.lastEntryIdx);
                            newEntry.selected = true;
                        }
                        else
                        {
                            foreach (RptEntry thisEntry in thisGroup.rptAllEntries())
                            {
                                // Entries are matched by menu string and entry type. When nothing
                                // matches, a null refEntry is passed on to BuildAddendumEntryDiff.
                                RptEntry refEntry = refGroup.rptAllEntries().FirstOrDefault(e => (e.menuString == thisEntry.menuString && e.entryType == thisEntry.entryType));
                                BuildAddendumEntryDiff(addendumSection, thisEntry, refEntry);
                            }

                            // For non-conclusion groups the free-text entries are compared
                            // directly. Conclusion text is instead rebuilt from the lines of the
                            // sub-report linked to each group.
                            if (thisGroup.rptSection.secType != RptSection.SectType.conclusion)    // conclusions are section attachement
                                BuildAddendumEntryDiff(addendumSection, thisGroup.freeTextEntry, refGroup.freeTextEntry);
                            else
                                if ((thisGroup.freeTextEntry != null) || (refGroup.freeTextEntry != null))
                                    if (thisGroup.rptSection.secType == RptSection.SectType.conclusion)
                                    {
                                        Report thisSubrptGroup = null, otherSubrptGroup = null;
                                        if (thisGroup.rptSection.report.subReports != null)
                                            thisSubrptGroup = thisGroup.rptSection.report.subReports.FirstOrDefault(r => (r.linkedRptBase == thisGroup));
                                        if (refGroup.rptSection.report.subReports != null)
                                            otherSubrptGroup = refGroup.rptSection.report.subReports.FirstOrDefault(r => (r.linkedRptBase == refGroup));
                                        string thisText = null;
                                        if (thisSubrptGroup != null)
                                            foreach (Report rptLine in thisSubrptGroup.subReports)
                                            {
                                                // Lines are joined with CRLF. For example, lines "a"
                                                // and "b" give "a\r\nb".
                                                if (!string.IsNullOrEmpty(thisText))
                                                    thisText += "\r\n";
                                                thisText += rptLine.text;
                                            }
                                        string refText = null;
                                        if (otherSubrptGroup != null)
                                            foreach (Report rptLine in otherSubrptGroup.subReports)
                                            {
                                                if (!string.IsNullOrEmpty(refText))
                                                    refText += "\r\n";
                                                refText += rptLine.text;
                                            }
                                        // A change is reported only when both texts are non-empty
                                        // and differ. A conclusion that was added or cleared
                                        // entirely produces no entry.
                                        if (!string.IsNullOrEmpty(thisText) && 
                                            (!string.IsNullOrEmpty(refText) && (!thisText.Equals(refText))))
                                        {
                                            string addendumGrpLabel = thisGroup.rptSection.menuString + "-" + thisGroup.menuString;
                                            RptGroup newGroup = addendumSection.rptGroups.FirstOrDefault(g => g.menuString.Equals(addendumGrpLabel + " [MODIFIED]"));
                                            if (newGroup == null)
                                                newGroup = addendumSection.AddGroup(addendumGrpLabel + " [MODIFIED]");
                                            RptEntry newEntry = newGroup.AddEntry(RptEntry.EntryType.BRM, false);
                                            newEntry.entryID = String.Format("{0:D3}", addendumSection.lastEntryIdx);
                                            newEntry.menuString = "Conclusions [MODIFIED TEXT]";
                                            newEntry._rptText = "[MODIFIED TEXT] Conclusions: " + thisText;
                                            newEntry.selected = true;
                                        }
                                    }
                        }
                    }
                }
            }

            RptSection createdAddendumSection = null;
            // The addendum is kept only if at least one group was produced. It is placed first in
            // reports so that it appears at the top, and its report text is set to the section
            // label.
            if (addendumSection.rptGroups.Count > 0)
            {
                this.rptAddendumSections.Add(addendumSection);
                addendumSection.report.rptText = addendumSection.menuString;
                addendumSection.report.text = addendumSection.menuString;
                this.reports.Insert(0, addendumSection.report);
                createdAddendumSection = addendumSection;
            }
            refSR.Dispose();
            this.SetDirty();
            return createdAddendumSection;
        }
    }
}
