/*
 * Fills report entries from OB2 measurement data and evaluates calculation expressions whose
 * operands are report entries, written as [id] within a group or [a^b] resolved through
 * GetRptEntry. ExpandEntryNotation collects the entries an expression refers to, and
 * SetLinkNotifyCAL subscribes each calculated entry to PropertyChanged on those entries so it
 * recalculates. CalculateExpr replaces the operands with input values and passes the text to
 * EvalExpr. SetBostonZEntries links the assigned GA and fetal weight entries to a handler that
 * recomputes every BOSTONZ expression. The rest finds graphable entries and reads or writes the
 * HIDE_, SNIPPETS_ and PREVIEW_ ini sections, keeping HideSpecs in step in designer mode.
 */
using System;
using System.Linq;

namespace SRExchange
{
    public partial class SrExchange : IDisposable
    {
        /// <summary>
        /// For each menu string found in the group, GAdays and percentile are cleared and then
        /// refilled from reflected OB2 fields for the given fetus. inputValue is not cleared, so it
        /// keeps its earlier value when the field is missing or does not parse.
        /// </summary>
        public void InitOB2Fields(ZTable.OB2 ob2, RptGroup rptGroup, string fetus)
        {
            string[] ob2MenuItems = new string[] { "GS", "NT", "APD", "TAD", "Cere", "LV", "CM", "NF", "Rad", "Ul", "Tib", "Fib", "NB", "FL/HC" };
            float inputValue = 0.0f;
            float percentile = 0.0f;
            float GAInDays = 0.0f;
            object rField = null;
            foreach (string sMenu in ob2MenuItems)
            {
                // Only the first entry with an exactly matching menuString is filled; a later
                // duplicate is left alone.
                RptEntry rptEntry = rptGroup.rptAllEntries().FirstOrDefault(e => e.menuString == sMenu);
                if (rptEntry != null)
                {
                    rptEntry.GAdays = null; rptEntry.percentile = null;
                    // Most field tokens are the uppercased menu string, e.g. "Tib" gives "TIB".
                    // Three items are mapped differently: "Ul" becomes "ULN", "Cere" keeps its
                    // mixed case and "FL/HC" becomes "FL_HC_Ratio".
                    string x = sMenu.ToUpper();
                    if (sMenu == "Ul") x = "ULN";
                    else if (x == "CERE") x = "Cere";
                    else if (x == "FL/HC") x = "FL_HC_Ratio";

                    // The boolean arguments choose the GA field and the percentile field for the
                    // same token; a null FieldInfo skips that value.
                    System.Reflection.FieldInfo rFieldInput = GetOB2Field(x, false, fetus);
                    System.Reflection.FieldInfo rFieldGA = GetOB2Field(x, true, fetus);
                    System.Reflection.FieldInfo rFieldPercentile = GetOB2Field(x, false, fetus, true);

                    if (rFieldInput != null)
                    {
                        rField = rFieldInput.GetValue(ob2);
                        // The field value goes through ToString and float.TryParse, so numeric and
                        // string fields are both accepted. A null or unparsable value leaves the
                        // entry unchanged.
                        if (rField != null && float.TryParse(rField.ToString(), out inputValue))
                        {
                            // The parsed float is written back as text, so a field holding "12.50"
                            // is stored as "12.5".
                            rptEntry.inputValue = inputValue.ToString();
                        }
                    }
                    if (rFieldGA != null)
                    {
                        rField = rFieldGA.GetValue(ob2);
                        if (rField != null && float.TryParse(rField.ToString(), out GAInDays))
                        {
                            rptEntry.GAdays = GAInDays;
                        }
                    }
                    if (rFieldPercentile != null)
                    {
                        rField = rFieldPercentile.GetValue(ob2);
                        if (rField != null && float.TryParse(rField.ToString(), out percentile))
                        {
                            rptEntry.percentile = percentile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the study through srPicomQRC using owner and studyUID, then fills patient info.
        /// The result is whether study data is present, meaning dwSize &gt; 0.
        /// </summary>
        internal bool SetStudyData(bool refresh = false)
        {
            // This early return ignores refresh: once the study, MRN and patient name are all
            // present, nothing is reloaded.
            if (this.studyData.dwSize > 0 && !string.IsNullOrEmpty(this.MRN) && !string.IsNullOrEmpty(this.patientName))
                return true;

            if (!string.IsNullOrEmpty(owner) && !string.IsNullOrEmpty(studyUID))
            {
                // Without refresh, an already loaded study is kept, but FillPatientInfo still
                // runs.
                if (this.studyData.dwSize == 0 || refresh)
                    this.studyData = srPicomQRC.GetStudy(this.handlerQRC, owner, studyUID);
                FillPatientInfo(refresh);
            }
            return (this.studyData.dwSize > 0);
        }

        /// <summary>
        /// Rewrites the CAL_VALUES section with the current value of every calculated entry in all
        /// sections.
        /// </summary>
        private void WriteCALValues()
        {
            int counter = 1;
            // The null-key write happens before the designerMode check, so it also runs in
            // designer mode, where nothing else is written afterwards.
            iniFile.WriteValue(null, "CAL_VALUES", null);
            if (designerMode) return;
            foreach (RptSection s in rptSections)
            {
                foreach(RptEntry re in s.rptAllEntries.FindAll(e => e.controlType == RptEntry.ControlType.calculated))
                {
                    // One counter runs across all sections, so keys are 001, 002, … in report
                    // order. Each value is "section|entryID|value".
                    string key = string.Format("{0:D3}", counter++);
                    string value = re.realSection.section + "|" + re.entryID + "|" + re.GetValue();
                    iniFile.WriteValue(key, "CAL_VALUES", value);
                }
            }
        }

        /// <returns>List of referrenced RptEntry's in Expression</returns>
        internal System.Collections.Generic.List<RptEntry> ExpandEntryNotation(string expValue_in, RptGroup currGrp = null)
        {
            // Returns the distinct entries an expression refers to. If any bracket token cannot be
            // resolved, the list gathered so far is cleared, but the zComputes scan below still
            // runs and can add entries.
            var refs = new System.Collections.Generic.List<RptEntry>();
            System.Collections.Generic.List<RptEntry> searchList = null;
            if (currGrp != null)
                searchList = currGrp.rptAllEntries();
            // Each resolved token is removed from this working copy, so the loop moves on to the
            // next bracket.
            string expValue_out = string.Copy(expValue_in);
            string temp;
            while (expValue_out.Contains("[") && expValue_out.Contains("]"))
            {
                // The token is the text between the first '[' and the next ']', e.g. "[12^3]*2"
                // gives "12^3".
                temp = expValue_out.Substring(expValue_out.IndexOf("["));
                int end = temp.IndexOf(']');
                if (end == -1) break;
                temp = temp.Substring(1, end - 1);

                RptEntry re = null;
                // Tokens containing '^' are looked up across the report. Plain ids are looked up
                // only in currGrp, so with no group they stay unresolved.
                if (temp.Contains('^'))
                {
                    re = GetRptEntry(temp, '^');
                }
                else if (searchList != null)
                {
                    re = searchList.FirstOrDefault(re_ => re_.entryID == temp);
                }
                if (re == null)
                {
                    expValue_out = null;
                    refs.Clear();
                    break;
                }
                if (re != null && !refs.Contains(re))
                    refs.Add(re);
                // Replace removes every copy of the token, so an operand used twice is added only
                // once.
                expValue_out = expValue_out.Replace(@"[" + temp + @"]", string.Empty);
            }

            // The names in zComputes are matched against the uppercased expression. Only the first
            // occurrence of each name is read, and only up to the first ')' after it.
            foreach (string item in zComputes)
            {
                string target = expValue_in.ToUpper();
                int index = target.IndexOf(item);
                // replace [_*_]
                if (index >= 0)
                {
                    temp = expValue_in.Substring(index + item.Length);
                    int e = temp.IndexOf(")");
                    temp = temp.Substring(0, e);
                    string[] _temp = temp.Split(',');
                    // The first argument, with brackets and spaces trimmed, is taken as the
                    // referenced entry.
                    temp = _temp[0].Trim(new char[] { '[', ']', ' ' });   // assume 1st item is the score
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        RptEntry re = null;
                        if (temp.Contains('^'))
                        {
                            re = GetRptEntry(temp, '^');
                        }
                        else if (searchList != null)
                        {
                            re = searchList.FirstOrDefault(re_ => re_.entryID == temp);
                        }
                        if (re != null && !refs.Contains(re))
                            refs.Add(re);

                        // For BOSTONZ with exactly two arguments whose second is an integer above
                        // 2000, the EFW entry from the first argument's section is also treated as
                        // a reference. For example, "BOSTONZ([12^3],2100)" adds entry 12^3 and its
                        // section's EFW.
                        if (item == @"BOSTONZ(" && _temp.Length == 2)
                        {
                            int _GA = 0;
                            // GA has 2nd param or it's not db-driven GA...
                            if (int.TryParse(_temp[1], out _GA) && _GA > 2000)
                            {
                                // A first argument that cannot be resolved adds no EFW entry.
                                RptEntry efw = re?.realSection.rptAllEntries.FirstOrDefault(x => x.menuString == "EFW");
                                if (efw != null && !refs.Contains(efw))
                                    refs.Add(efw);
                            }
                        }
                    }
                }
            }
            return refs;
        }
        /// <summary>
        /// Resolves max(, min( and avg( argument lists first, then replaces every other [..]
        /// operand with its input value, and evaluates the result with EvalExpr. Returns null for
        /// an empty expression. An unresolved or blank operand gives null, unless allowBlankEntries
        /// is set, in which case 0 is used.
        /// </summary>
        internal double? CalculateExpr(string expValue_in, RptGroup currGrp = null, bool allowBlankEntries = false)
        {
            string temp;
            if (string.IsNullOrEmpty(expValue_in)) return null;
            System.Collections.Generic.List<RptEntry> searchList = null;
            if (currGrp != null)
                searchList = currGrp.rptAllEntries();
            string expValue_out = string.Copy(expValue_in);
            string [] maxminavg = new string[] { @"max(", @"min(", @"avg(" };
            // Each function name is matched case-insensitively, and only its first occurrence is
            // processed.
            foreach (string item in maxminavg)
            {
                int index = expValue_out.IndexOf(item, StringComparison.CurrentCultureIgnoreCase);
                if (index >= 0)
                {
                    string tmp = expValue_out.Substring(index + item.Length);
                    // The argument list ends at the first ')', so a parenthesis inside an argument
                    // cuts the list short.
                    int closeParenthesis = tmp.IndexOf(')');
                    if (closeParenthesis != -1)
                        tmp = tmp.Substring(0, closeParenthesis);
                    string toBeReplaced = tmp;
                    // Each argument is resolved on its own. An argument with any unresolved or
                    // blank operand becomes empty and is dropped, instead of failing the whole
                    // expression. For example, "max([a],[b])" with b blank becomes "max(5)" when a
                    // is 5.
                    foreach (var tt in tmp.Split(new char[] { ',' }))
                    {
                        string t = tt;
                        while (t.Contains("[") && t.Contains("]"))
                        {
                            temp = t.Substring(t.IndexOf("["));
                            int end = temp.IndexOf(']');
                            if (end == -1) break;
                            temp = temp.Substring(1, end - 1);

                            RptEntry re = null;
                            if (temp.Contains('^'))
                            {
                                re = GetRptEntry(temp, '^');
                            }
                            else if (searchList != null)
                            {
                                re = searchList.FirstOrDefault(re_ => re_.entryID == temp);
                            }
                            if (re != null && re._inputValue.HasValue)
                            {
                                t = t.Replace(@"[" + temp + @"]", re._inputValue.ToString());
                            }
                            else
                            {
                                t = string.Empty;
                                break;
                            }
                        }
                        tmp = tmp.Replace(tt, t);
                    }
                    // Removing spaces, trimming outer commas and collapsing ",," leaves a valid
                    // list after arguments have been dropped.
                    tmp = tmp.Replace(" ", string.Empty).Trim(new char[] { ',' });
                    while (tmp.Contains(",,")) tmp = tmp.Replace(",,", ",");
                    // When every argument was dropped, the list becomes "0" with
                    // allowBlankEntries, and otherwise the whole result is null.
                    if (string.IsNullOrEmpty(tmp))
                    {
                        if (allowBlankEntries)
                            tmp = "0";
                        else
                            return null;
                    }
                    // The original argument text is replaced everywhere it appears in the
                    // expression, not only inside this function call.
                    expValue_out = expValue_out.Replace(toBeReplaced, tmp);
                }
            }
            // The remaining operands are substituted directly. Here a missing value is not
            // dropped; it makes the result null or, with allowBlankEntries, 0.
            while (expValue_out.Contains("[") && expValue_out.Contains("]"))
            {
                temp = expValue_out.Substring(expValue_out.IndexOf("["));
                int end = temp.IndexOf(']');
                if (end == -1) break;
                temp = temp.Substring(1, end - 1);

                RptEntry re = null;
                if (temp.Contains('^'))
                {
                    re = GetRptEntry(temp, '^');
                }
                else if (searchList != null)
                {
                    re = searchList.FirstOrDefault(re_ => re_.entryID == temp);
                }

                string v = string.Empty;
                if (re == null || re._inputValue == null)
                {
                    if (allowBlankEntries)
                        v = "0";
                    else
                        return null;
                }
                else
                {
                    v = re._inputValue.ToString();
                }
                expValue_out = expValue_out.Replace(@"[" + temp + @"]", v);

            }  // end of while
            return EvalExpr(expValue_out);
        }
        /// <summary>
        /// For every CAL entry in every group, subscribes its triggerCAL handler to PropertyChanged
        /// on each entry its expression refers to. When an operand changes, the calculated entry
        /// then recalculates.
        /// </summary>
        private void SetLinkNotifyCAL()
        {
            foreach (RptSection rps in rptSections.Where(rps => rps.rptGroups != null))
            {
                foreach (RptGroup rpg in rps.rptAllGroups)
                {
                    var l = rpg.rptAllEntries().FindAll(e => e.entryType == RptEntry.EntryType.CAL);
                    foreach (RptEntry rpe in l)
                    {
                        var refs = ExpandEntryNotation(rpe.calValue, rpg);
                        foreach (RptEntry re in refs)
                        {
                            // A self-reference is reported and skipped, because the handler would
                            // then trigger itself.
                            Assert(re != rpe, String.Format("Expression in [{0}] entry {1} cannot refer to itself. This creates stack overflow.", rpe.realSection.section, rpe.entryID));
                            if (re != rpe)
                            {
                                // The entry is calculated once for each reference, before that
                                // reference's handler is attached; three operands mean three
                                // calculations here.
                                rpe.CalculateExpr();
                                re.PropertyChanged += rpe.triggerCAL_PropertyChanged;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the GA entry (ManualAssignedGA, falling back to AssignedGA) and the FetalWeight
        /// entry from "a^b" tokens in the General section, and subscribes both to the BOSTONZ
        /// handler. Values starting with "999" are flagged by Assert but are still looked up.
        /// </summary>
        private void SetBostonZEntries()
        {
            {
                string v = iniFile.GetValue("ManualAssignedGA", "General");
                if (string.IsNullOrEmpty(v))
                {
                    v = iniFile.GetValue("AssignedGA", "General");
                }
                if (!string.IsNullOrEmpty(v) && v.Contains('^'))
                {
                    Assert(!v.StartsWith("999"), "DB-driven AssignedGA is not supported at this moment");
                    bostonZGAEntry = this.GetRptEntry(v, '^');
                    if (bostonZGAEntry != null)
                    {
                        bostonZGAEntry.PropertyChanged += BostonZEntry_PropertyChanged;
                    }
                }

                v = iniFile.GetValue("FetalWeight", "General");
                if (!string.IsNullOrEmpty(v) && v.Contains('^'))
                {
                    Assert(!v.StartsWith("999"), "DB-driven FetalWeight is not supported at this moment");
                    bostonZFetalWeightEntry = this.GetRptEntry(v, '^');
                    if (bostonZFetalWeightEntry != null)
                    {
                        bostonZFetalWeightEntry.PropertyChanged += BostonZEntry_PropertyChanged;
                    }
                }
                // Raising one event is enough, because the handler recalculates every BOSTONZ
                // expression whatever the sender; the GA entry is preferred because only it also
                // updates GAdays.
                if (bostonZGAEntry != null)
                    bostonZGAEntry.RaiseEvent("inputValue");
                else if (bostonZFetalWeightEntry != null)
                    bostonZFetalWeightEntry.RaiseEvent("inputValue");
            }
        }
        /// <summary>
        /// Only inputValue changes are handled. For the GA entry, GAdays is rebuilt from the input
        /// first, and then every BOSTONZ calculation in the report is recalculated and its rules
        /// are run.
        /// </summary>
        private void BostonZEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "inputValue") return;
            var r = sender as RptEntry;
            if (r == bostonZGAEntry)
            {
                // GAdays stays null when the entry is not selected or its input is blank or does
                // not parse.
                r.GAdays = null;
                if (r.selected && !string.IsNullOrEmpty(r.inputValue))
                {
                    string units = r.unitRange.ToLower();
                    float val = 0;
                    if (float.TryParse(r.inputValue, out val))
                    {
                        // Input in weeks is converted to days: "20" with units "Weeks" gives 140.
                        // Any other units are taken as days.
                        if (units.Contains(@"week") || units.Contains(@"wk"))
                            val = val * 7;
                        r.GAdays = val;
                    }
                }
            }
            // Sections come from the sender's srExch rather than from this instance.
            foreach (RptSection rs in r.srExch.rptSections)
            {
                var l = rs.rptAllEntries.FindAll(rpt => !string.IsNullOrEmpty(rpt.calValue) && rpt.calValue.ToUpper().Contains("BOSTONZ"));
                foreach (RptEntry re in l)
                {
                    re.CalculateExpr();
                    re.ExecuteRules(null);
                }
            }
        }
        /// <summary>
        /// Returns the entry for the first bracket token in the calculation only, because the loop
        /// returns on its first pass. Returns null when there are no brackets or the token does not
        /// resolve. Plain ids are looked up in calcRpt's own group.
        /// </summary>
        public RptEntry GetRptEntryForCAL(RptEntry calcRpt)
        {
            string expValue_out = string.Copy(calcRpt.calValue);
            string temp;
            while (expValue_out.Contains("[") && expValue_out.Contains("]"))
            {
                temp = expValue_out.Substring(expValue_out.IndexOf("["));
                int end = temp.IndexOf(']');
                if (end == -1) break;
                temp = temp.Substring(1, end - 1);

                RptEntry re = null;
                if (temp.Contains('^'))
                {
                    re = this.GetRptEntry(temp, '^');
                }
                else
                {
                    re = calcRpt.rptGroup.rptAllEntries().FirstOrDefault(re_ => re_.entryID == temp);
                }
                return re;
                
            }
            return null;
        }

        ///
        /// for OB graph
        /// determines which graphable rptEntry are defined in fetal age sections and return with a complete list
        public System.Collections.Generic.List<RptEntry> getGraphableRptEntryForOB()
        {
            // Returns null unless the report is in OB fetal mode and enableOBGraph is set to true.
            if (!IsOBFetalMode() || !enableOBGraph.HasValue || !enableOBGraph.Value)
            {
                return null;
            }

            System.Collections.Generic.List<RptEntry> ret = new System.Collections.Generic.List<RptEntry>();

            foreach (RptGroup rpg in mainOB.rptGroups)
            {
                if (rpg != null)
                {
                    // Only groups whose real section's menu string starts with "Biometry" are
                    // scanned. Entries are added once per such group, so groups sharing a real
                    // section add its entries again.
                    if (rpg.realSection?.menuString != null && rpg.realSection.menuString.StartsWith("Biometry"))
                    {
                        foreach (RptEntry rpe in rpg.realSection.rptAllEntries)
                        {
                            if (rpe.menuString == "FL" || rpe.menuString == "HC" || rpe.menuString == "AC" || rpe.menuString == "BPD" || rpe.menuString == "EFW")
                            {
                                ret.Add(rpe);
                            }
                        }
                    }
                }
            }
            
            return ret;
        }
        public System.Collections.Generic.List<RptEntry> HasGraphable()
        {
            // Collects CAL entries whose expression has the form BOSTONZ([id],N), where entry id
            // resolves and regression N is supported for charts, and stores N in each entry's
            // RegressionID.
            var graphableList = new System.Collections.Generic.List<RptEntry>();
            foreach (RptSection rps in rptSections.Where(rps => rps.rptGroups != null))
            {
                foreach (RptGroup rpg in rps.rptGroups)
                {
                    // Groups with no direct entries are skipped, even though rptAllEntries is used
                    // to search those that remain.
                    if (rpg.rptEntries == null || rpg.rptEntries.Count == 0) continue;
                    var l = rpg.rptAllEntries().FindAll(e => e.entryType == RptEntry.EntryType.CAL);
                    foreach (RptEntry rpe in l)
                    {
                        int start = rpe.calValue.IndexOf(@"BOSTONZ", StringComparison.CurrentCultureIgnoreCase);
                        if (start >= 0)
                        {
                            // The test string runs from BOSTONZ to the last ')' after it. For
                            // "BOSTONZ([12^3],2100)", the text after the first comma gives
                            // regression 2100 and the first bracket gives entry 12^3.
                            string test = rpe.calValue.Substring(start);
                            start = test.LastIndexOf(@")");
                            if (start > 0)
                            {
                                test = test.Substring(0, start + 1);
                                start = test.IndexOf(",");
                                if (start > 0)
                                {
                                    string regressionTemp = test.Substring(start + 1).TrimEnd(')');
                                    int id = 0;
                                    if (int.TryParse(regressionTemp, out id))
                                    {
                                        start = test.IndexOf(@"[");
                                        int end = test.IndexOf(@"]");
                                        if (start > 0 && start < end)
                                        {
                                            string _temp = test.Substring(start + 1, end - start - 1);
                                            RptEntry re = null;
                                            if (_temp.Contains('^'))
                                            {
                                                re = GetRptEntry(_temp, '^');
                                            }
                                            else
                                            {
                                                re = rpe.rptGroup.rptAllEntries().FirstOrDefault(enty => enty.entryID == _temp);
                                            }

                                            // A true result also records the measurement name in
                                            // graphableNames as a side effect.
                                            if (re != null && IsGraphableZScoreEquation(re.menuString, id))
                                            {
                                                graphableList.Add(rpe);
                                                rpe.RegressionID = id;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return graphableList;
        }

        public bool IsOBX()
        {
            // Matches the database name "obx" case-insensitively.
            return !string.IsNullOrEmpty(database) && 
                database.ToLower() == "obx";
        }

        /// <summary>
        /// Returns null for non-OBX reports. Otherwise it returns every entry in finding sections
        /// whose menuString is a key in graphableList, and sets RegressionID from that key's value.
        /// </summary>
        public System.Collections.Generic.List<RptEntry> SetOBXGraphable(System.Collections.Hashtable graphableList)
        {
            if (!IsOBX()) return null;

            System.Collections.Generic.List<RptEntry> ret = new System.Collections.Generic.List<RptEntry>();
            var rptSections = this.rptSections.Where(rptSxn => rptSxn.secType == RptSection.SectType.finding && rptSxn.rptGroups != null);
            if (rptSections != null && rptSections.Count() > 0)
            {
                var rptGroups = rptSections.SelectMany(rptSxn => rptSxn.rptGroups);
                foreach (var rptGroup in rptGroups)
                {
                    foreach (var rptEntry in rptGroup.rptAllEntries())
                    {
                        string excelName = rptEntry.menuString;
                        if (graphableList.ContainsKey(excelName))
                        {
                            // The cast requires the hashtable values to be boxed ints.
                            rptEntry.RegressionID =  (int)graphableList[excelName];
                            ret.Add(rptEntry);
                        }
                    }
                }
            }
            return ret;
        }
        bool IsGraphableZScoreEquation(string measurementName, int equationID)
        {
            // Accepting an equation adds the measurement name to graphableNames each time.
            if (supportedRegressionsForChart.Contains(equationID))
            {
                graphableNames.Add(measurementName);
                return true;
            }
            return false;
        }
        public ZTable.BSAType GetBSAType()
        {
            // Mosteller is the result when there is no ini file or BSAEq matches neither name; the
            // comparison ignores case.
            ZTable.BSAType bsaType = ZTable.BSAType.Mosteller;
            if (iniFile != null)
            {
                string bsa_eq = iniFile.GetValue("BSAEq", "General");
                if (bsa_eq.Equals("haycock", StringComparison.CurrentCultureIgnoreCase)) bsaType = ZTable.BSAType.Haycock;
                else if (bsa_eq.Equals("dubois", StringComparison.CurrentCultureIgnoreCase)) bsaType = ZTable.BSAType.DuBois;
                else bsaType = ZTable.BSAType.Mosteller;
            }
            return bsaType;
        }

        internal void SaveHideSpecs(string sectionID, string[] lssp)
        {
            // Saves the hide list for a section as key 001 in HIDE_<sectionID>, e.g. ["2","5"] is
            // stored as "2^5|".
            if (string.IsNullOrEmpty(sectionID) || lssp == null) return;

            string section = "HIDE_" + sectionID;

            // lssp is not null at this point, so only an empty array removes the section.
            if (lssp == null || lssp.Length == 0)
            {
                // if lssp is empty, remove section in a file
                iniFile.RemoveSection(section);
                return;
            }

            iniFile.CleanSection(section, false);
            string result = string.Join("^", lssp);
            result += "|";
            iniFile.WriteValue("001", section, result);

            // In designer mode the parsed list is added only for a new sectionID; an existing
            // HideSpecs entry is not updated.
            if (designerMode && !HideSpecs.ContainsKey(sectionID))
            {
                string[] val = result.Replace("|", "").Split('^');
                HideSpecs.Add(sectionID, val);
            }
        }
        internal bool InitializeHideSpecs()
        {
            // Applies every HIDE_ section by marking the listed entries of the matching group as
            // hidden. Returns true whenever any HIDE_ section exists, even if processing stops
            // early.
            if (designerMode) HideSpecs = new System.Collections.Generic.Dictionary<string, string[]>();   // clear Specs
            string[] retVal = iniFile.FetchSectionsByStartKey("HIDE_");
            if (retVal == null || retVal.Length == 0)
            {
                return false;
            }

            string sectionIdx = "";
            int ignored = 0;
            string targetSectionName = "";
            foreach (string section in retVal)
            {
                // The five characters of "HIDE_" are skipped, so the suffix must be an integer.
                sectionIdx = section.Substring(5);
                if (!int.TryParse(sectionIdx, out ignored))
                {
                    Assert(false, "Invalid Hide Spec ID");
                    continue;
                }
                // sectionIdx is a string, so the D3 format is not applied and the REPORT key is
                // the suffix as written, e.g. "007" for HIDE_007.
                string targetSection = iniFile.GetValue(string.Format("{0:D3}", sectionIdx), "REPORT");

                RptGroup rG = null;
                // The name is the text after the first '_', with '_' turned into spaces and cut at
                // '|'. For example, "FNDG_Left_Kidney|x" gives "Left Kidney".
                targetSectionName = targetSection.Substring(targetSection.IndexOf("_") + 1).Replace("_", " ");
                if (targetSectionName.Contains("|"))
                {
                    targetSectionName = targetSectionName.Substring(0, targetSectionName.IndexOf("|"));
                }

                // FNDG_ targets are looked up by menu string among the groups of the first finding
                // section. MSMT_ targets use the first group of the section with this SectionID.
                // Anything else is matched on sectionMenuString across all groups.
                if (targetSection.Contains("FNDG_"))
                {
                    var tempSection = this.rptSections.Where(rpt => rpt.secType == RptSection.SectType.finding).First();
                    var tempGroup = tempSection.rptGroups.Where(rpg => string.Equals(rpg.menuString, targetSectionName));
                    if (tempGroup == null || tempGroup.Count() == 0)
                    {
                        Assert(false, "Invalid Hide Section");
                        // break leaves the whole loop, so any later HIDE_ sections are not
                        // applied; the same happens below when a spec is empty.
                        break;
                    }

                    rG = tempGroup.First();
                }
                else if (targetSection.Contains("MSMT_"))
                {
                    rG = this.rptSections.Where(rpt => rpt.SectionID == sectionIdx).First().rptGroups.First();
                }
                else
                {
                    rG = this.rptSections.ToList().SelectMany(rpt => rpt.rptGroups).Where(rpg => string.Equals(rpg.sectionMenuString, targetSectionName)).First();
                }

                string BLOCK = "001";
                string SPECKEY = "HIDE_" + string.Format("{0:D3}", sectionIdx);
                string spec = iniFile.GetValue(BLOCK, SPECKEY);
                if (string.IsNullOrEmpty(spec)) break;
                string[] lines = spec.Replace("|", "").Split('^');
                int number = 0;
                var entries = rG.GetMyRptEntries();
                foreach (var value in lines)
                {
                    if (int.TryParse(value, out number))
                    {
                        // Spec numbers are 1-based, so "3" refers to the third entry from
                        // GetMyRptEntries.
                        number--;   // 0-base
                        RptEntry rpt = entries.ElementAt(number);
                        // Entries that are currently selected are not hidden.
                        if (!rpt.selected)
                            rpt.SetInHideSpec();
                    }
                }
                if (designerMode) HideSpecs.Add(sectionIdx, lines);
            }
            return true;

        }
        public void RemoveHideSpecEntry(string sectionID, string entryID)
        {
            // Removes one number from the stored list and rewrites it, or drops the whole section
            // when nothing remains.
            string section = "HIDE_" + sectionID;
            string specs = iniFile.GetValue("001", section);
            // Only the listed number equal to entryID is removed; a remaining length of 1 or less
            // is taken as empty.
            specs = string.Join("^", specs.Replace("|", "").Split('^').Where(s => s != entryID)) + "|";
            // For example, removing "5" from "2^5|" writes "2|", and removing "2" from "2|" leaves
            // "|", which removes the section.
            if (specs.Length > 1)
            {
                iniFile.WriteValue("001", section, specs);
            }
            else
            {
                // if _spec is empty, remove section in a file
                RemoveHideSpec(sectionID);
            }
        }
        public void RemoveHideSpec(string sectionID)
        {
            // Removes the ini section and the matching HideSpecs entry, so both stay in step.
            string section = "HIDE_" + sectionID;
            iniFile.RemoveSection(section);

            if (HideSpecs != null && HideSpecs.ContainsKey(sectionID))
                HideSpecs.Remove(sectionID);
        }
        /// <summary>
        /// Fills SnippetSections with the end of report, findings and conclusions sections that are listed in the ini file
        /// </summary>
        internal bool InitializeSnippets()
        {
            // Each SNIPPETS_ suffix must be exactly EndOfReport, Findings or Conclusions; any
            // other suffix is ignored.
            string[] sectionsSnippets = iniFile.FetchSectionsByStartKey("SNIPPETS_");
            if (sectionsSnippets == null || sectionsSnippets.Length == 0)
            {
                return false; ;
            }

            // SNIPPETS_XXX
            string snippetSection = "";
            // The list is rebuilt on each call, and the result is true only if at least one known
            // section was added.
            SnippetSections = new System.Collections.Generic.List<RptSection>();
            bool rpsAdded = false;
            foreach (string section in sectionsSnippets)
            {
                snippetSection = section.Substring(9);  // starting from XXX
                if (string.Equals(snippetSection, "EndOfReport"))
                {
                    SnippetSections.Add(rptEndOfReport);
                    // Each added section also has its findings images parsed at this point.
                    rptEndOfReport.ParseFindingsImages();
                    rpsAdded = true;
                }
                else if (string.Equals(snippetSection, "Findings"))
                {
                    SnippetSections.Add(rptFindings);
                    rptFindings.ParseFindingsImages();
                    rpsAdded = true;
                }
                else if (string.Equals(snippetSection, "Conclusions"))
                {
                    SnippetSections.Add(rptConclusions);
                    rptConclusions.ParseFindingsImages();
                    rpsAdded = true;
                }
            }
            return rpsAdded;
        }
        /// <summary>
        /// Assigns the $FMT_...$ preview formats listed in the PREVIEW_ section to their report entries
        /// </summary>
        internal bool InitializePreviewFormats()
        {
            // Preview formats are applied only when exactly one PREVIEW_ section exists; otherwise
            // the result is false.
            string[] sectionsPreviewFormats = iniFile.FetchSectionsByStartKey("PREVIEW_");
            if (sectionsPreviewFormats == null || sectionsPreviewFormats.Length != 1)
            {
                return false;
            }

            int ignored = 0;
            foreach (string key in iniFile.GetKeys(sectionsPreviewFormats[0]))
            {
                // Non-numeric keys are reported and skipped.
                if (!int.TryParse(key, out ignored))
                {
                    Assert(false, "Invalid Sequence ID in Preview Format");
                    continue;
                }

                string spec = iniFile.GetValue(key, sectionsPreviewFormats[0]);
                // An empty value stops processing of all remaining keys, not just this one.
                if (string.IsNullOrEmpty(spec)) break;
                // Values are "x|a^b|$FMT_...$". The second field names the entry and the third the
                // format; entry fields starting with '$' are skipped.
                string[] lines = spec.Split(new char[] { '|' });
                if (lines.Length < 3)
                    continue;

                if (!lines[1].StartsWith("$"))
                {
                    RptEntry rpt = GetRptEntry(lines[1], '^');
                    if (rpt != null)
                    {
                        // Only the listed formats are assigned. An entry that already has input is
                        // refreshed in the report collection so the new format shows.
                        switch (lines[2])
                        {
                            case "$FMT_GM_LBOZ$":
                            case "$FMT_KG_LBOZ$":
                            case "$FMT_FT_M_CM$":
                            case "$FMT_LB_KG_GM$":
                            case "$FMT_CM_FT_IN$":
                            case "$FMT_LB_GMS$":
                            case "$FMT_AGE_YM$":
                            case "$FMT_AGE_YR$":
                            case "$FMT_AGE_WK$":
                            case "$FMT_AGE_MW$":
                            case "$FMT_IN_CM$":
                            case "$FMT_CM_FT$":
                                rpt.outputFormat = lines[2];
                                if (!string.IsNullOrEmpty(rpt.inputValue))
                                    rpt.UpdateReportCollection(true);
                                break;
                            default:
                                // Unknown formats are reported only in designer mode and are
                                // otherwise ignored.
                                if (designerMode)
                                    Assert(false, "Inifile error: unrecognized $FMT_ value in PREVIEW_FORMAT");
                                break;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True for ob or obx databases that have a section named MSMTBIOMETRY with groups
        /// belonging to a section whose name starts with MSMTBIOMETRY.
        /// </summary>
        public bool IsOBFetalMode()
        {
            if (_obFetalMode != null && _obFetalMode.HasValue)
                return _obFetalMode.Value;
            // false is cached before the checks, so a negative result is also remembered, and
            // later changes to sections are not seen.
            _obFetalMode = false;
            if (string.IsNullOrEmpty(database) ||
                (database.ToLower() != "ob" && database.ToLower() != "obx"))
                return false;

            var rptSections = this.rptSections.Where(rptSxn => rptSxn.section.Equals("MSMTBIOMETRY") && rptSxn.rptAllGroups != null);
            if (rptSections != null && rptSections.Count() > 0)
            {
                System.Collections.Generic.IEnumerable<RptSection> fetalModes = rptSections.SelectMany(rptSxn => rptSxn.rptAllGroups).Select(rtpG => rtpG.rptSection).Where(rptSx => rptSx.section.StartsWith("MSMTBIOMETRY"));
                _obFetalMode = (fetalModes.Count() > 0 ? true : false);
            }
            return (_obFetalMode == null || !_obFetalMode.HasValue) ? false : _obFetalMode.Value;
        }
        /// <summary>
        /// A token of two digit parts, e.g. "12^3", is resolved as an entry; anything else, e.g.
        /// "MSMTBIOMETRY", is treated as a section name.
        /// </summary>
        internal RptBase GetRptBase(string iniToken)
        {
            RptBase retVal = null;

            string[] retEntry = iniToken.Split('^');
            // An empty part passes the digit test, so "12^" is also sent to GetRptEntry.
            if (retEntry.Length == 2 && retEntry[0].All(c => char.IsDigit(c)) && retEntry[1].All(c => char.IsDigit(c)))
            {
                retVal = GetRptEntry(iniToken, '^');
            }
            else
            {
                retVal = GetRptSection(iniToken);
            }
            return retVal;
        }
    }
}
