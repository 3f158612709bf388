/*
 * Saves a report template or document to its INI file and supplies the lookups, expression helpers
 * and conclusion-text builders that saving and loading rely on. Save renumbers section IDs, saves
 * every section and group, then rules, specs, preferences, addenda and status data, and writes the
 * file only when report sections exist. Outside designer modes it also saves the wall motion,
 * perfusion and coronary tree data. Section and entry IDs are handled as zero-padded three-digit
 * strings such as "007", and entries are addressed by "section^entry" keys. Conclusion free text
 * is split into pieces whose entry links persist under the section's "FTI" key:
 * SaveConclFreeTextIndex writes them and SetConclusionFreeText reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        /// <summary>
        /// Returns false without copying when the target equals the current path
        /// (case-insensitive), when the copy throws an IOException, or when the copy does not exist
        /// afterwards. Save(true) runs first so the copy holds current content, and the local-only
        /// flag skips the coronary tree save.
        /// </summary>
        public bool SaveAsTemplate(string newfilename)
        {
            if (iniFilePath.Equals(newfilename, StringComparison.CurrentCultureIgnoreCase))
            {
                // The condition is false on this path, so Assert always receives false and reports
                // the message.
                Assert(!iniFilePath.Equals(newfilename, StringComparison.CurrentCultureIgnoreCase), "Please select different filename from current template name.");
                return false;
            }

            Save(true);
            try
            {
                // Overwrites an existing target; only IOException is caught here, and other
                // exceptions propagate to the caller.
                File.Copy(iniFilePath, newfilename, true);
            }
            catch (IOException e)
            {
                Assert(false, "Failed creating template file:" + e.Message);
                return false;
            }

            if (!File.Exists(newfilename))
            {
                Assert(File.Exists(newfilename), "Failed creating template file.");
                return false;
            }

            // Opens the copied file as its own instance and names it after the file, so
            // "Cardiac.ini" gets the template name "Cardiac".
            var srExch = new SrExchange(newfilename, true)
                {TemplateName = Path.GetFileNameWithoutExtension(newfilename)};
            // Writing the copy's new name is local-only, and Dispose releases that instance before
            // returning.
            srExch.Save(true);
            srExch.Dispose();
            // Leaves current pointing at this instance rather than the copy.
            current = this;
            return true;
        }

        /// <summary>
        /// The flag holds only for this call and is then set to false, not to its earlier value.
        /// </summary>
        public void Save(bool isLocalUpdateOnly, string newfilename="", bool isSigned=false)
        {
            localUpdateOnly = isLocalUpdateOnly;
            Save(newfilename, isSigned);
            localUpdateOnly = false;
        }

        /// <summary>
        /// The lock serializes saves on this instance. Nothing happens when no INI file is loaded,
        /// and the dirty flag is cleared before any writing starts.
        /// </summary>
        public void Save(string newfilename="", bool isSigned = false)
        {
            lock (this)
            {
                if (iniFile == null)
                    return;

                isDirty = false;
                SaveGeneralSettings();

                // Designer mode clears the REPORT section first, so the sections saved below
                // rebuild it from scratch.
                if (designerMode)
                    iniFile.CleanSection("REPORT", false);

                // A running counter numbers section IDs in save order so they stay contiguous:
                // with sections 001 and 003 (002 deleted), the second becomes "002".
                int groupSecIdx = 1;
                foreach (RptSection rptSect in rptSections)
                {
                    // ga and priors sections are neither saved nor numbered here.
                    if (rptSect.secType == RptSection.SectType.ga || rptSect.secType == RptSection.SectType.priors)
                        continue;

                    // Visible and hidden groups are saved alike, minus ga and priors groups; the
                    // query is lazy and re-runs on each enumeration below.
                    var rptGrps = rptSect.rptGroups.Concat(rptSect.hiddenGroups).Where(g => g.secType != RptSection.SectType.ga && g.secType != RptSection.SectType.priors);

                    // When groups own their own group sections, those take the counter values and
                    // the parent section is not saved through rptSect.Save in this branch.
                    if (rptGrps.Where(g => g.groupSection != null).Count() > 0)
                    {
                        foreach (RptGroup grp in rptGrps.Where(g => g.groupSection != null))
                        {
                            rptSect.AddGroupSection(grp);
                            int grpID = 0;
                            // A non-numeric ID is renumbered as well; with the counter at 4 the ID
                            // becomes "004".
                            if (int.TryParse(grp.groupSection.SectionID, out grpID))
                            {
                                if (grpID != groupSecIdx)
                                    grp.groupSection.SectionID = groupSecIdx.ToString().PadLeft(3, '0');
                            }
                            else
                                grp.groupSection.SectionID = groupSecIdx.ToString().PadLeft(3, '0');

                            grp.groupSection.Save();
                            groupSecIdx++;
                        }
                    }
                    else
                    {
                        // Section IDs are expected to be numeric here, because Convert.ToInt32
                        // throws on anything else.
                        if (Convert.ToInt32(rptSect.SectionID) != groupSecIdx)  // in case some section was deleted
                            rptSect.SectionID = groupSecIdx.ToString().PadLeft(3, '0');

                        rptSect.Save();
                        groupSecIdx++;
                    }

                    // Groups are saved in both branches, after any renumbering above.
                    foreach (RptGroup grp in rptGrps)
                        grp.Save();
                }

                //sections with derived Save method
                rptEndOfReport.DerivedSave();
                rptFindings.DerivedSave();
                rptConclusions.DerivedSave();

                // Findings report orders are refreshed under the "Findings_Display_Sq" key only
                // when the main findings object has them.
                if (mainFNDG != null && mainFNDG.reportOrders != null)
                    mainFNDG.UpdateReportOrders("Findings_Display_Sq");

                //save rules
                SaveRules(designerMode);
                SentenceSpec.SaveSentenceSpecs(this);
                SaveUserPreferences();

                // SQUL groups are saved without saving the SQUL section itself.
                if (SQUL != null)
                {
                    foreach (RptGroup grp in SQUL.rptGroups)
                        grp.Save();
                }

                //save addendum sections
                foreach (RptSection rptSect in rptAddendumSections)
                {
                    // Addendum sections are saved after the main sections and are not part of the
                    // ID renumbering.
                    rptSect.Save();
                    foreach (RptGroup grp in rptSect.rptGroups)
                        grp.Save();
                }

                WriteCALValues();
                SaveEntriesHistoricStatus();

                // With no report sections the INI file is not written and Sign is not called, so
                // the changes above stay in memory.
                if (rptSections.Count > 0)
                {
                    if (designerMode)
                    {
                        //remove stale data
                        string[] sections = iniFile.GetSections();

                        // Before writing, designer mode drops sections holding per-study data: any
                        // name starting with ADDENDUM_ or CORONARY_TREE, plus PERFUSION_ANALYSIS,
                        // CAL_VALUES and HistoricStatus.
                        foreach (string section in sections)
                        {
                            if (section.ToUpper().StartsWith("ADDENDUM_"))
                                iniFile.RemoveSection(section);
                            else if (section.ToUpper().StartsWith("CORONARY_TREE"))
                                iniFile.RemoveSection(section);
                            else if (section.Equals("PERFUSION_ANALYSIS", StringComparison.CurrentCultureIgnoreCase))
                                iniFile.RemoveSection(section);
                            else if (section.Equals("CAL_VALUES", StringComparison.CurrentCultureIgnoreCase))
                                iniFile.RemoveSection(section);
                            else if (section.Equals("HistoricStatus", StringComparison.CurrentCultureIgnoreCase))
                                iniFile.RemoveSection(section);
                        }

                        // OB report order is written to General only for OB fetal mode with flat
                        // mode on.
                        if (IsOBFetalMode() && SPSettings.obFlatMode)
                            iniFile.WriteValue("OBReportOrder", "General", OBReportOrders);
                    }

                    if (isSigned)
                    {
                        // Sign runs before the write below, so anything it sets in iniFile goes
                        // out in this same write.
                        Sign();
                    }

                    iniFile.Save(newfilename);
                    
                }

                // Runtime-only data is skipped in designer and preview modes, and each save also
                // needs its feature flag set and its object present. Coronary tree data is skipped
                // on local-only saves such as the template path.
                if (!designerMode && !designerPreviewMode)
                {
                    if (wallMotion && wallmotion != null)
                        wallmotion.Save();

                    if (perfAnalysis && perfanalysis != null)
                        perfanalysis.Save();

                    if (!localUpdateOnly)
                    {
                        if ((coronaryTree || vascular) && cortree != null)
                            cortree.Save(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the parser is missing and asserts unless in designer mode. Macros are
        /// expanded before the static evaluator runs.
        /// </summary>
        public double EvalExpr(string expression)
        {
            if (parser == null)
            {
                Assert(designerMode, "muParser is not initialized");
                return 0;
            }

            if (dbMacro != null)
                expression = dbMacro.ExpandMacros(expression);

            return EvalExpression(expression);
        }

        /// <summary>
        /// Evaluates a parser expression with extra handling for '%', AND/OR and DATE(...),
        /// returning 0 when the parser is missing or the expression fails.
        /// </summary>
        public static double EvalExpression(string expression)
        {
            // TrimStart removes every leading '@', not just the first.
            if (expression.StartsWith("@"))
                expression = expression.TrimStart(new char[] { '@' });

            double result = 0;
            double infVal = 0;
            // Text that parses as an infinite double is returned as is; finite numbers fall
            // through to the parser.
            if (double.TryParse(expression, out infVal))    // handle only "INF"
            {
                if (Double.IsInfinity(infVal))
                    return infVal;
            }

            if (parser == null)
            {
                return 0;
            }

            // Each '%'-separated part is evaluated on its own and folded left with remainder, so
            // "17 % 5 % 3" gives 17%5=2 and then 2%3=2. This branch skips the AND/OR and DATE
            // rewriting and has no catch, so parser exceptions propagate.
            if (expression.Contains('%'))
            {
                string[] parts = expression.Split(new char[] { '%' });
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i];
                    parser.SetExpr(part);
                    double tmp = parser.Eval();
                    if (i == 0)
                        result = tmp;
                    else
                        result %= tmp;
                }

                return result;
            }
            // Only upper-case AND and OR with a space on each side are rewritten.
            string exp = expression.Replace(" AND ", " && ");
            exp = exp.Replace(" OR ", " || ");
            // Each DATE(text) becomes the integer year*10000+month*100+day, so month 3 and day 5
            // end in ...0305; text that does not parse as a date becomes 0.
            string keyd = "DATE(";
            int posd = exp.IndexOf(keyd);
            while (posd >= 0)
            {
                if (posd >= 0)
                {
                    string dateStr = exp.Substring(posd + keyd.Length);
                    int end = dateStr.IndexOf(')');
                    // "DATE()" or a missing ')' stops the loop, leaving that and any later DATE(
                    // unreplaced.
                    if (end > 0)
                    {
                        dateStr = dateStr.Substring(0, end);
                        DateTime dtV;
                        int dateVal = 0;
                        if (DateTime.TryParse(dateStr, out dtV))
                            dateVal = dtV.Year * 10000 + dtV.Month * 100 + dtV.Day;
                        // The replaced span runs from "DATE(" through the closing ')', which is
                        // keyd.Length + end + 1 characters.
                        exp = exp.Substring(0, posd) + dateVal.ToString() + exp.Substring(posd + end + keyd.Length + 1);
                    }
                    else
                        break;
                }
                posd = exp.IndexOf(keyd);
            }

            // Parser errors are swallowed, so a bad expression yields 0.
            try
            {
                parser.SetExpr(exp);
                result = parser.Eval();
            }
            catch (Exception)
            {
            }
            return result;
        }

        public string NormalizeExp(string expValue)
        {
            return NormalizeExpression(expValue);
        }

        /// <summary>
        /// Splits on operators and rewrites each token in place: braces are stripped, and bare
        /// integers become bracketed three-digit IDs. For example, "{Area}*2" becomes "Area*[002]".
        /// Trimmed spaces around tokens are dropped from the result, and a leading '@' is removed
        /// and never restored.
        /// </summary>
        internal static string NormalizeExpression(string expValue)
        {
            bool retainZero = false;
            if (expValue.StartsWith("@"))
            {
                expValue = expValue.Substring(1);
                retainZero = true;
            }
            // '-' is an operator here too, so negative numbers and hyphenated text split into
            // separate tokens.
            string[] tokens = expValue.Split(new char[] { '-', '+', '/', '*', '%', '^' });
            int startIdx = 0;
            bool bracedFound = false;
            foreach (string token in tokens)
            {
                string s = token.Trim();

                int val = 0;
                // isIntVal is taken before the braces are stripped, so "{7}" becomes "7" and is
                // not bracketed.
                bool isIntVal = Int32.TryParse(s, out val);
                if (s.StartsWith("{") && s.EndsWith("}"))
                {
                    s = s.Trim(new char[] { '{', '}' });
                    bracedFound = true;
                }
                else if (s.Length == 3 && isIntVal && s.StartsWith("0"))
                {
                    s = "[" + s + "]";
                }
                else if (s.Length < 3 && isIntVal && bracedFound && !retainZero)
                {
                    s = "[" + s.PadLeft(3, '0') + "]";
                }
                else if (s.StartsWith("ZScore(", StringComparison.CurrentCultureIgnoreCase) ||
                        s.StartsWith("DetroitZ(", StringComparison.CurrentCultureIgnoreCase) ||
                        s.StartsWith("BostonZ(", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (s.IndexOf("([") < 0)
                        s = s.Replace("(", "([");

                    if (s.StartsWith("BostonZ(", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (s.IndexOf("],") < 0)
                            s = s.Replace(",", "],");
                    }
                    else if (s.IndexOf("])") < 0)
                        s = s.Replace(")", "])");
                }

                // Replaces the original untrimmed token text, then moves past the rewritten token
                // and its one-character operator.
                expValue = expValue.Substring(0, startIdx) + s + expValue.Substring(startIdx + token.Length);
                startIdx = startIdx + s.Length + 1;
            }

            return expValue;
        }

        /// <summary>
        /// Decodes INI escapes for display and returns null or empty input unchanged. It is not an
        /// exact inverse of HTMLTextToPlain: a bare "\n" saved as {nl} comes back as "\r\n".
        /// </summary>
        internal static string PrepareHTMLText(string rptText_in)
        {
            #region Escaped sequences to actual characters
            string text = rptText_in;

            if (string.IsNullOrEmpty(text))
                return text;

            text = text.Replace("$COLON$", ":");
            text = text.Replace("$DASH$", "-");
            text = text.Replace("$EQUAL$", "=");
            text = text.Replace("$TAB$", "&nbsp;&nbsp;&nbsp;&nbsp;");
            text = text.Replace("{nl}", "\r\n");
            #endregion

            return text;
        }

        /// <summary>
        /// Escapes '=' and line breaks so the text fits in one INI value; "\r\n" is replaced before
        /// "\n" so a CRLF yields one {nl}, not two.
        /// </summary>
        internal static string HTMLTextToPlain(string htmlText_in)
        {
            #region Escape some characters for ini file
            string text = htmlText_in;

            if (string.IsNullOrEmpty(text))
                return text;

            text = text.Replace("=", "$EQUAL$");
            text = text.Replace("\r\n", "{nl}");
            text = text.Replace("\n", "{nl}");
            #endregion

            return text;
        }

        /// <summary>
        /// Tries three matches in order: three-digit numeric ID, then section name, then menu
        /// string, the last two case-insensitive. "12" skips the ID check, and a three-digit string
        /// matching no ID still tries the other two.
        /// </summary>
        public RptSection GetRptSection(string section)
        {
            RptSection tmpSec = null;
            if (sectionsAsDefined == null)
                return tmpSec;

            if (section.Length == 3)
            {
                if (section.All(c=>Char.IsDigit(c)))
                    tmpSec = sectionsAsDefined.FirstOrDefault(s => s.SectionID == section);
            }
            if (tmpSec == null)
                tmpSec = sectionsAsDefined.FirstOrDefault(s => s.section.Equals(section, StringComparison.CurrentCultureIgnoreCase));

            if (tmpSec == null)
                tmpSec = sectionsAsDefined.FirstOrDefault(s => s.menuString.Equals(section, StringComparison.CurrentCultureIgnoreCase));

            return tmpSec;
        }

        /// <summary>
        /// Probes "001", "002" and so on until a lookup fails, so with IDs 001, 002 and 004 only
        /// two sections are returned. Because lookup falls back to names, a section named "003"
        /// would fill that gap.
        /// </summary>
        public List<RptSection> GetAllSections()
        {
            List<RptSection> sections = new List<RptSection>();
            int idx = 0;
            while (true)
            {
                string section = String.Format("{0:D3}", idx + 1);
                RptSection rptSec = GetRptSection(section);
                if (rptSec == null)
                    break;

                sections.Add(rptSec);
                idx++;
            }

            return sections;
        }

        #region Search Entry from 'SectionIdx^EntryIdx' key
        /// <summary>
        /// Parses keys like "5^12" into section "005" and entry "012"; anything other than exactly
        /// two integer parts returns null.
        /// </summary>
        public RptEntry GetRptEntry(string iniToken, char delimiter = '^')
        {
            if (String.IsNullOrEmpty(iniToken))
                return null;

           string[] values = iniToken.Split(new char[] {delimiter});
            if (values.Count() != 2)
                return null;

            int iSec = 0;
            int iKey = 0;
            if (Int32.TryParse(values[0], out iSec) && Int32.TryParse(values[1], out iKey))
                return GetRptEntry(iSec, iKey);

            return null;
        }

        public RptEntry GetRptEntry(int sectionIdx, int keyIdx)
        {
            string section = String.Format("{0:D3}", sectionIdx);
            string key = String.Format("{0:D3}", keyIdx);

            RptSection rptSec = GetRptSection(section);

            if (rptSec == null)
                return null;

            // Searches all entries of the section and returns the first whose entryID matches.
            return rptSec.rptAllEntries.FirstOrDefault(e => e.entryID == key);
        }
        #endregion
        /// <summary>
        /// Depth-first search: a group target is first matched against the top-level list, then
        /// each group's entries are searched recursively through the other overload. Null or empty
        /// lists return false.
        /// </summary>
        internal bool EntryExist(BindingList<RptGroup> rptGroups, RptBase rptCulprit)
        {
            bool found = false;
            if (rptGroups == null || rptGroups.Count == 0)
                return found;

            if (rptCulprit is RptGroup)
            {
                found = rptGroups.Contains(rptCulprit as RptGroup);
                if (found)
                    return found;
            }

            foreach (RptGroup grp in rptGroups)
            {
                found = EntryExist(grp.rptEntries, rptCulprit);
                if (found)
                    break;
            }
            return found;
        }

        /// <summary>
        /// Checks this level before descending into nested groups, and stops at the first hit.
        /// </summary>
        internal bool EntryExist(BindingList<RptBase> rptEntries, RptBase rptCulprit)
        {
            bool found = false;
            if (rptEntries == null || rptEntries.Count == 0)
                return found;

            found = rptEntries.Contains(rptCulprit);
            if (found)
                return found;

            foreach (RptBase item in rptEntries)
            {
                if (item is RptGroup)
                {
                    found = EntryExist(((RptGroup)item).rptEntries, rptCulprit);
                    if (found)
                        break;
                }
            }
            return found;
        }

        /// <summary>
        /// Matches menuString exactly (case-sensitive) at the current level before descending, so a
        /// shallow match wins over a deeper one in an earlier branch.
        /// </summary>
        internal RptGroup FindGroup(BindingList<RptGroup> rptGroups, string grpName)
        {
            RptGroup found = null;
            if (rptGroups == null || rptGroups.Count == 0)
                return found;

            found = rptGroups.FirstOrDefault(g => g.menuString == grpName);
            if (found != null)
                return found;

            foreach (RptGroup grp in rptGroups)
            {
                found = FindGroup(grp.rptEntries, grpName);
                if (found != null)
                    break;
            }
            return found;
        }
        /// <summary>
        /// Same search over mixed entry lists; non-group items are ignored both for matching and
        /// descent.
        /// </summary>
        internal RptGroup FindGroup(BindingList<RptBase> rptGroups, string grpName)
        {
            RptGroup found = null;
            if (rptGroups == null || rptGroups.Count == 0)
                return found;

            found = (rptGroups.FirstOrDefault(g => g is RptGroup && g.menuString == grpName)) as RptGroup;
            if (found != null)
                return found;

            foreach (RptBase item in rptGroups)
            {
                if (item is RptGroup)
                {
                    RptGroup grp = item as RptGroup;
                    found = FindGroup(grp.rptEntries, grpName);
                    if (found != null)
                        break;
                }
            }
            return found;
        }

        /// <summary>
        /// Reads the index-th key ("001", ...) of the section as a '^'-separated group path with
        /// optional "name~text" levels. It reuses existing groups and creates the missing ones,
        /// returning the last level or null when the key is empty. For example, "A^B~Some text"
        /// finds or creates A, then B under A with rptText "Some text".
        /// </summary>
        internal RptGroup CreateGroup(RptSection rptSect, int index)
        {
            string key = String.Format("{0:D3}", index);
            string grpSectID = iniFile.GetValue(key, rptSect.section);
            if (string.IsNullOrEmpty(grpSectID))
                return null;

            string grpName = RptEntry.ParseGroupName(grpSectID, rptSect.menuString);

            RptGroup grp = null;
            RptBase rptParent = rptSect;
            BindingList<RptBase> grpRptEntries = null;

            // Finding sections and MSMT_BIOMETRY_ measurement sections keep all groups under one
            // container group named after the section's menu string, created on first use.
            if (rptSect.secType == RptSection.SectType.finding || 
                (rptSect.secType == RptSection.SectType.measurment && rptSect.section.StartsWith("MSMT_BIOMETRY_")))
            {
                grp = rptSect.rptGroups.FirstOrDefault(g => g.menuString == rptSect.menuString);
                if (grp == null)
                {
                    grp = new RptGroup(rptSect, rptSect.menuString);
                    grp.groupSection = rptSect;
                    rptSect.rptGroups.Add(grp);
                    // groupID is the 1-based position after adding, so the first group gets 1.
                    grp.groupID = rptSect.rptGroups.Count;
                }

                if (string.IsNullOrEmpty(grpName))
                    return grp;

                rptParent = grp;
                grpRptEntries = grp.rptEntries;

                // A path equal to the section's own name maps to the container group itself.
                if (grpName.Equals(rptSect.menuString, StringComparison.CurrentCultureIgnoreCase))
                    return grp;
            }

            // With no path, an existing first section-level group is reused; otherwise an unnamed
            // group is created and appended.
            if (string.IsNullOrEmpty(grpName))
            {
                if (rptParent == null)
                    rptParent = rptSect;

                if (grpRptEntries == null && rptParent == rptSect && rptSect.rptGroups.Count > 0)
                    return rptSect.rptGroups[0];

                if (grpRptEntries != null && grpRptEntries.Count > 0)
                    return grpRptEntries.First(g => g is RptGroup) as RptGroup;

                Assert(rptParent != null, "uh oh");
                grp = new RptGroup(rptParent, grpName);
                if (grpRptEntries == null)
                {
                    rptSect.rptGroups.Add(grp);
                    grp.groupID = rptSect.rptGroups.Count;
                }
                else
                {
                    grpRptEntries.Add(grp);
                    grp.groupID = grpRptEntries.Count;
                }
                return grp;
            }

            string[] tokens = grpName.Split(new char[] { '^' });
            foreach (string groupToken in tokens)
            {
                string[] grpTokens = groupToken.Split(new char[] { '~'});

                // The first level searches the whole section tree recursively; later levels search
                // only inside the group found or created at the previous level.
                if (grpRptEntries == null)
                {
                    grp = FindGroup(rptSect.rptGroups, grpTokens[0]);
                }
                else
                {
                    grp = FindGroup(grpRptEntries, grpTokens[0]);
                }
                if (grp != null)
                {
                    grpRptEntries = grp.rptEntries;
                    rptParent = grp;
                }
                else
                {
                    grp = new RptGroup(rptParent, grpTokens[0]);
                    if(grpTokens.Count()> 1)
                        grp.rptText = grpTokens[1];
                    rptParent = grp;
                    // A new group whose parent is a group is appended to that parent's entries,
                    // which are created if still null.
                    if (grp.parent != null && grp.parent is RptGroup)
                    {
                        RptGroup grpPrt = grp.parent as RptGroup;
                        if (grpPrt.rptEntries == null)
                            grpPrt.rptEntries = new BindingList<RptBase>();
                        grpRptEntries = grpPrt.rptEntries;
                    }
                    // set group section
                    if (rptSect.secType == RptSection.SectType.finding)
                    {
                        grp.groupSection = rptSect;
                    }
                    else if (rptSect.secType == RptSection.SectType.conclusion)
                    {
                        // Conclusion groups take display orders from General/Concls_Display_Sq,
                        // shifted by one: "0|2|1" gives [1,3,2], and non-numeric items are
                        // skipped.
                        string gpOrder = GetScriptEntry("Concls_Display_Sq", "General");
                        if (!string.IsNullOrEmpty(gpOrder))
                        {
                            grp.reportOrders = new List<int>();
                            string[] tmps = gpOrder.Split(new char[] { '|' });
                            for (int i = 0; i < tmps.Length; i++)
                            {
                                int templateVal = 0;
                                if (Int32.TryParse(tmps[i], out templateVal))
                                    grp.reportOrders.Add(templateVal + 1);
                            }
                        }
                    }

                    if (grpRptEntries == null)
                    {
                        rptSect.rptGroups.Add(grp);
                        grp.groupID = rptSect.rptGroups.Count;
                    }
                    else
                    {
                        grpRptEntries.Add(grp);
                        grp.groupID = grpRptEntries.Count;
                    }

                    // The next path level is looked up inside the group just created.
                    grpRptEntries = grp.rptEntries;
                }
            }

            return grp;
        }

        /// <summary>
        /// Builds the "section^entry" key, such as "005^012", from the entry's real section.
        /// </summary>
        internal static string GetRptEntryString(RptEntry rptEntry)
        {
            return rptEntry.realSection.SectionID + "^" + rptEntry.entryID;
        }

        /// <summary>
        /// For each conclusion entry linked to a source group, joins the conclusion text of that
        /// group's selected entries into sentences and may prefix the group name. An empty result
        /// falls back to the group section name and deselects the entry.
        /// </summary>
        internal void FillConclusionRptText()
        {
            RptSection ourSec = rptSections.FirstOrDefault(rs => rs.secType == RptSection.SectType.conclusion);
            if (ourSec == null)
                return;

            foreach (RptGroup ourGrp in ourSec.rptGroups)
            {
                foreach (RptEntry entry in ourGrp.rptAllEntries().FindAll(re => re.conclGroup != null))
                {
                    string concl = string.Empty;
                    RptGroup srcGrp = entry.conclGroup;
                    var rptEntries = srcGrp.rptAllEntries().FindAll(re => re.selected);
                    // A selected free-text entry counts even when the group's entry list does not
                    // include it.
                    if (srcGrp.freeTextEntry != null && srcGrp.freeTextEntry.selected && !rptEntries.Contains(srcGrp.freeTextEntry))
                        rptEntries.Add(srcGrp.freeTextEntry);
                    if (rptEntries != null && rptEntries.Count > 0)
                    {
                        RptGroup pGrp = null;
                        foreach (RptEntry srcEntry in rptEntries)
                        {
                            if (srcEntry.IsIncludedInConclusion())
                            {
                                string conclText = srcEntry._rptText;
                                Report srcRpt = null;
                                // Sentence text is looked up in the main findings report when it
                                // has sub-reports, otherwise in the source section's report; a
                                // match replaces the raw entry text.
                                if (mainFNDG != null && mainFNDG.report != null && mainFNDG.report.subReports != null)
                                    srcRpt = mainFNDG.report.FindReport(srcGrp.menuString);
                                else
                                    srcRpt = srcGrp.rptSection.report.FindReport(srcGrp.menuString);

                                if (srcRpt != null && srcRpt.subReports != null)
                                {
                                    Report rpt = srcRpt.FindReport(srcEntry.menuString, srcEntry);
                                    if (rpt != null)
                                        conclText = rpt.text;
                                }
                                // Input box and calculated values get a closing period unless a
                                // sentence spec formats them. Empty text is left as it is.
                                if (srcEntry.controlType == RptEntry.ControlType.inputbox || srcEntry.controlType == RptEntry.ControlType.calculated)
                                {
                                    if (!srcEntry.hasSentenceSpec && !string.IsNullOrEmpty(conclText) && conclText.Last() != '.')
                                        conclText += ".";
                                }
                                if (!srcEntry.hasSentenceSpec && !string.IsNullOrEmpty(conclText))
                                    conclText = conclText.Trim();
                                // On a change of source group, the text so far is closed with ". "
                                // unless it already ends in '.', '!' or '?', in which case only a
                                // space is added. "Normal size" becomes "Normal size. ".
                                if (pGrp != srcEntry.rptGroup && !string.IsNullOrEmpty(concl))
                                {
                                    char ch = concl.Last();
                                    if (ch != '.' && ch != '!' && ch != '?')
                                        concl += ". ";
                                    else if (ch != ' ')
                                        concl += " ";
                                }
                                if (!srcEntry.hasSentenceSpec && !string.IsNullOrEmpty(concl) && concl.Last() != ' ')
                                        concl += " ";
                                concl += conclText;
                                pGrp = srcEntry.rptGroup;
                            }
                        }

                        // The whole conclusion ends in terminal punctuation: trailing spaces are
                        // trimmed and ". " is appended when needed.
                        if (concl.TrimEnd() != string.Empty)
                        {
                            char ch = concl.TrimEnd().Last();
                            if (ch != '.' && ch != '!' && ch != '?')
                            {
                                concl = concl.TrimEnd();
                                concl += ". ";
                            }
                        }
                        // A "Group: " label is added for wall-motion sections, and for fetus
                        // finding sections when plurality is above one.
                        bool fWmLabel = false;
                        if (wallmotion != null && wallmotion.wmSections != null &&
                            srcGrp.groupSection != null && wallmotion.wmSections.Contains(srcGrp.groupSection.section))
                            fWmLabel = true;
                        else if (plurality > 1 &&
                                 srcGrp.realSection.section.ToUpper().StartsWith("FNDG_Fetus_",
                                     StringComparison.CurrentCultureIgnoreCase))
                            fWmLabel = true;

                        if (fWmLabel)
                        {
                            if (!string.IsNullOrEmpty(concl))
                                concl = srcGrp.menuString + ": " + concl;
                            else if (designerMode) //only for design mode
                                concl = srcGrp.menuString;
                        }
                    }
                    else if (designerPreviewMode)
                    {
                        concl = srcGrp.menuString;
                    }

                    entry.SetRptTextInternal(concl);

                    // An empty conclusion shows the source group section's name, and the entry is
                    // deselected.
                    if (String.IsNullOrEmpty(concl))
                    {
                        entry.SetRptTextInternal(entry.conclGroup.groupSection.section);
                        if (entry.selected)
                            entry.selected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each conclusion group's free-text sub-reports from its text split on "CRLF".
        /// Pieces link to entries through the pipe-separated FTI key, where "N" means unlinked.
        /// When the counts differ, each piece links instead to the first selected, not-yet-linked
        /// entry whose text it contains.
        /// </summary>
        internal void SetConclusionFreeText()
        {
            RptSection ourSec = rptSections.FirstOrDefault(s => s.secType == RptSection.SectType.conclusion);
            if (ourSec == null)
                return;

            int secID = Convert.ToInt32(ourSec.SectionID);
            string[] ftKeyIndices = null;
            // The FTI list is shared by all groups of the section; once one group's count
            // mismatches, it is dropped for the remaining groups too.
            string ftKeys = iniFile.GetValue("FTI", ourSec.section);
            if (!string.IsNullOrEmpty(ftKeys))
                ftKeyIndices = ftKeys.Split(new char[] { '|' });

            foreach (RptGroup grp in ourSec.rptGroups)
            {
                if (String.IsNullOrEmpty(grp.freeText))
                    continue;

                string[] ftPieces = grp.freeText.Split(new string[] { "CRLF" }, StringSplitOptions.None);
                Report ftRpt = null;
                if (ourSec.report.subReports != null)
                {
                    ftRpt = ourSec.report.subReports.FirstOrDefault(sr => sr.rptText == grp.menuString);
                }
                // When no sub-report carries the group's name, conclusion report text is prepared
                // and the first sub-report is used.
                if (ftRpt == null)
                {
                    // missing normal text. add some
                    Report.PrepareConclusionReport(grp);
                    ftRpt = ourSec.report.subReports[0];
                }
                ftRpt.subReports.Clear();
                if (ftKeyIndices != null && ftKeyIndices.Count() != ftPieces.Count())
                    ftKeyIndices = null;
                int ftIndex = 0;
                foreach (string ftPiece in ftPieces)
                {
                    if (ftKeyIndices != null)
                    {
                        int tmp = 0;
                        // Stored IDs are parsed as integers and re-padded, so "007" finds entry
                        // "007"; "N" fails the parse and adds an unlinked piece at the same
                        // position.
                        if (Int32.TryParse(ftKeyIndices[ftIndex], out tmp))
                        {
                            var entry = GetRptEntry(secID, tmp);
                            if (entry != null)
                                new Report(entry, ftRpt, ftIndex) {_conclText = ftPiece};
                        }
                        else
                        {
                            new Report(ftPiece, Report.SentenceType.concl)
                            {
                                linkedRptBase = grp,
                                reportParent = ftRpt
                            }.AddToParentSubReports(ftIndex);
                        }
                    }
                    else
                    {
                        Report ftR = new Report(ftPiece, Report.SentenceType.concl);
                        foreach (RptEntry entry in grp.rptAllEntries())
                        {
                            if (entry.selected && !string.IsNullOrEmpty(entry.rptText) &&
                                ftPiece.IndexOf(entry.rptText, 0, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                if (ftRpt.subReports.FirstOrDefault(r => r.linkedRptBase == entry) == null)
                                {
                                    ftR.linkedRptBase = entry;
                                    ftR._conclText = ftPiece;
                                    break;
                                }
                            }
                        }
                        ftR.reportParent = ftRpt;
                        ftR.AddToParentSubReports(ftIndex);
                    }
                    ftIndex++;
                }
            }
        }

        /// <summary>
        /// Inverse of SetConclusionFreeText: joins the sub-report texts with "CRLF", escapes them
        /// for the INI file, stores them on the free-text entry or the group, and writes the links.
        /// Two pieces, the first linked to entry "004", give FTI "004|N". It applies only to
        /// conclusion sections with a special report.
        /// </summary>
        internal static void SaveConclFreeTextIndex(RptGroup rptGroup)
        {
            var ourRpt = rptGroup.rptSection.report;
            if (ourRpt.subReports == null)
                return;

            if (rptGroup.rptSection.secType != RptSection.SectType.conclusion || !ourRpt.IsSpecial())
                return;

            var ftRpt = ourRpt.subReports.FirstOrDefault(sr => sr.rptText == rptGroup.menuString);
            if (ftRpt == null)
                return;

            List<string> mapIndices = new List<string>();
            string fTxt = null;
            foreach (Report r in ftRpt.subReports)
            {
                if (fTxt != null)
                    fTxt += "CRLF";
                fTxt += r.text;
                if (r.linkedRptBase is RptEntry)
                    mapIndices.Add(((RptEntry)r.linkedRptBase).entryID);
                else
                    mapIndices.Add("N");
            }
            fTxt = HTMLTextToPlain(fTxt);
            if (rptGroup.freeTextEntry != null)
                rptGroup.freeTextEntry._rptText = fTxt;
            else
                rptGroup.freeText = fTxt;

            string sKeys = null;
            foreach (string s in mapIndices)
            {
                if (sKeys == null)
                    sKeys = s;
                else
                    sKeys += "|" + s;
            }

            // The FTI key is per section, not per group, and holds null when the group has no
            // sub-reports.
            rptGroup.srExch.iniFile.WriteValue("FTI", rptGroup.rptSection.section, sKeys);
        }

        /// <summary>
        /// Returns the previous plurality; the dirty flag and the fetal adjustment happen only when
        /// the value actually changes.
        /// </summary>
        private int SetPlurality(int plurality_in)
        {
            int oldPlur = _plurality;
            _plurality = plurality_in;
            if (oldPlur != _plurality)
            {
                SetDirty();
                AdjustFetalPlurality();
            }

            return oldPlur;
        }
    }
}
