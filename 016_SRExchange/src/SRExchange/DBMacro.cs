/*
 * Builds a case-insensitive table of text macros and serves it for substitution into $NAME$
 * placeholders; each macro holds a raw value and a translated value. The constructor seeds study
 * and patient values, then reads numbered data-source queries from the ini file and opens each
 * data source once. It runs every query to fill the macros named in the matching MacroNNN section,
 * then adds script macros (Macro000) and string macros (Macro_STRING) on top. ExpandMacros
 * substitutes the values into text, with optional translation, SQL quote doubling, ordinal
 * suffixes and TOKEN extraction, and it records the report entries it was called for.
 * ReadMacroRules must run before ApplyRules or ApplyRule, which use Macro_RULE expressions to set
 * entries' selections and input values, while changes to entries that scripts refer to are relayed
 * to the recorded entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SRExchange
{
    public class DBMacro
    {
        private SrExchange srExch;
        /// <summary>
        /// Open data-source handles keyed by DSN name, so that queries sharing a DSN reuse one
        /// connection; the finalizer closes them.
        /// </summary>
        private Dictionary<string, IntPtr> DSNs;
        /// <summary>
        /// Maps each query's statement text to its data-source handle; FillMacros relies on Keys
        /// and Values enumerating in the same order.
        /// </summary>
        public Dictionary<string, IntPtr> queries;
        /// <summary>
        /// Each value is a two-element array: [0] is the raw (database) value and [1] is the
        /// translated value that ExpandMacros uses when asked to translate.
        /// </summary>
        public Dictionary<string, string[]> macros;
        /// <summary>
        /// Report entry to its Macro_RULE expression, filled by ReadMacroRules.
        /// </summary>
        private Dictionary<RptEntry, string> macroRules;
        /// <summary>
        /// Report entries that ExpandMacros was called for; they receive property-change events
        /// when an entry that a script refers to changes.
        /// </summary>
        private List<RptEntry> entries;
        /// <summary>
        /// Statement text to the numeric tag it was read under, so FillMacros picks the MacroNNN
        /// section with the same number even when an earlier tag was skipped.
        /// </summary>
        private Dictionary<string, int> queryIndices = new Dictionary<string, int>();

        public DBMacro(SrExchange srExch_in)
        {
            srExch = srExch_in;

            DSNs = new Dictionary<string, IntPtr>(StringComparer.CurrentCultureIgnoreCase);
            queries = new Dictionary<string, IntPtr>(StringComparer.CurrentCultureIgnoreCase);
            macros = new Dictionary<string, string[]>(StringComparer.CurrentCultureIgnoreCase);
            macroRules = new Dictionary<RptEntry, string>();
            entries = new List<RptEntry>();

            // Built-in macros are added before the queries run, so a query field with the same
            // name (compared case-insensitively) overwrites them in place.
            AddMacros("STUDYUID", srExch.studyUID);
            AddMacros("STUDYID", srExch.studyData.szStudyID);
            AddMacros("STUDYDATE", srExch.studyDate.ToShortDateString());

            AddMacros("PATIENTID", srExch.MRN);
            AddMacros("PATIENTNAME", srExch.patientName);
            AddMacros("GENDER", srExch.gender.GetHashCode().ToString());
            // Dates in year 1800 or earlier are taken as unset and give an empty macro.
            string dob_str = string.Empty;
            if (srExch.dob.Year > 1800) dob_str = srExch.dob.ToShortDateString();
            AddMacros("DOB", dob_str);
            dob_str = string.Empty;
            // Age in whole years, truncated: 18262 days between the dates divided by 365.25 gives
            // 50.0, so 50; the macro is empty unless both dates are set.
            if (srExch.studyDate.Year > 1800 && srExch.dob.Year > 1800) dob_str = ((int)(srExch.studyDate.Subtract(srExch.dob).TotalDays / 365.25)).ToString();
            AddMacros("PATIENTAGE", dob_str);

            // All four values start from the stored measurements; the branch below derives only
            // the pair that is not in the stored unit system, so stored metric leaves height_cm as
            // entered and computes height_inch.
            double height_inch = srExch._patientHeight;
            double weight_lb = srExch._patientWeight;
            double height_cm = srExch._patientHeight;
            double weight_kg = srExch._patientWeight;
            
            if (!srExch.isUnitInImperial)
            {
                // convert from cm to inch and kg to lb
                height_inch = Math.Round(height_inch / ZTable.SrCalc.INCH_TO_CM_FACTOR, 2);
                weight_lb = Math.Round(weight_lb * ZTable.SrCalc.KG_TO_LB_FACTOR, 2);
            }
            else
            {
                // convert from inch to cm and lb to kg
                height_cm = Math.Round(height_cm * ZTable.SrCalc.INCH_TO_CM_FACTOR, 2);
                weight_kg = Math.Round(weight_kg / ZTable.SrCalc.KG_TO_LB_FACTOR, 2);
            }
            // Rounds the unconverted pair too, so all four macros carry at most two decimals.
            height_inch = Math.Round(height_inch, 2);
            weight_lb = Math.Round(weight_lb, 2);
            height_cm = Math.Round(height_cm, 2);
            weight_kg = Math.Round(weight_kg, 2);

            AddMacros("PATIENTHEIGHT_INCH", height_inch.ToString());
            AddMacros("PATIENTWEIGHT_LB", weight_lb.ToString());
            AddMacros("PATIENTHEIGHT_CM", height_cm.ToString());
            AddMacros("PATIENTWEIGHT_KG", weight_kg.ToString());

            // The unit-neutral macros follow the stored unit system.
            AddMacros("PATIENTHEIGHT", srExch.isUnitInImperial ? height_inch.ToString() : height_cm.ToString());
            AddMacros("PATIENTWEIGHT", srExch.isUnitInImperial ? weight_lb.ToString() : weight_kg.ToString());

            // Boolean.GetHashCode gives 1 for true and 0 for false, so this macro is a numeric
            // flag usable in expressions.
            AddMacros("ISUNITIMPERIAL", srExch.isUnitInImperial.GetHashCode().ToString());
            AddMacros("BMI", srExch.BMI.ToString());
            AddMacros("BSA", srExch.BSA.ToString());
            AddMacros("TODAY", DateTime.Now.ToShortDateString());

            // Order matters: FillMacros needs the query list, and its statements, scripts and
            // string macros can refer to the values set above.
            ReadQueries();
            FillMacros();
        }

        /// <summary>
        /// Closes every data source that ReadQueries opened, skipping zero handles.
        /// </summary>
        ~DBMacro()
        {
            for (int i = 0; i < DSNs.Count(); i++)
            {
                IntPtr dsnHandle = DSNs.ElementAt(i).Value;
                if (dsnHandle != IntPtr.Zero)
                {
                    srPicomQRC.pqr_smgdb_CloseDataSource(srExch.handlerQRC, dsnHandle);
                }
            }
        }

        /// <summary>
        /// Reads Queries entries tagged 001, 002 and so on, each in the form DSN~statement, and
        /// stops at the first tag that is missing or empty, so tags must be consecutive.
        /// </summary>
        private void ReadQueries()
        {
            int i = 1;

            while (true)
            {
                // i is incremented here, so i - 1 below is this entry's tag number; D3 formats 7
                // as 007.
                string queryTag = string.Format("{0:D3}", i++);
                string query = srExch.iniFile.GetValue(queryTag, "Queries");

                if (string.IsNullOrEmpty(query))
                {
                    break;
                }
                else
                {
                    IntPtr dsnHandle = IntPtr.Zero;
                    string[] queryPair = query.Split('~');
                    if (DSNs.ContainsKey(queryPair[0]))
                    {
                        dsnHandle = DSNs[queryPair[0]];
                    }
                    else
                    {
                        // A DSN is opened only the first time it appears. On failure the entry is
                        // reported and skipped, and reading continues with the next tag.
                        dsnHandle = srPicomQRC.pqr_smgdb_OpenDataSource(srExch.handlerQRC, queryPair[0]);
                        if (dsnHandle == IntPtr.Zero || dsnHandle.ToInt32() == -1)
                        {
                            srExch.Assert(false, "Failed to connect to DSN " + queryPair[0]);
                            continue;
                        }
                        DSNs.Add(queryPair[0], dsnHandle);
                    }
                    // The statement text is the key, so two identical statements make Add throw.
                    queries.Add(queryPair[1], dsnHandle);
                    queryIndices[queryPair[1]] = i - 1;
                }
            }
        }

        /// <summary>
        /// Stores or updates a macro's raw and translated values; returns false only when an
        /// existing macro is given neither value, which leaves it unchanged.
        /// </summary>
        internal bool AddMacros(string key_in, string dbValue_in, string txValue_in = null)
        {
            bool result = true;

            if (macros.ContainsKey(key_in))
            {
                // Updating writes into the existing array, so each half persists unless replaced;
                // when no translated value is given, the translation follows the new raw value.
                var dicValue = macros[key_in];
                if (dbValue_in != null) dicValue[0] = dbValue_in;
                if (txValue_in != null)
                {
                    dicValue[1] = txValue_in;
                }
                else
                {
                    if (dbValue_in != null)
                        dicValue[1] = dbValue_in;
                    else
                        result = false;
                }
            }
            else
            {
                if (txValue_in != null)
                {
                    macros.Add(key_in, new[] { dbValue_in, txValue_in });
                }
                else
                {
                    // A new macro without an explicit translation gets its raw value as
                    // translation, except that text of eight or more characters that
                    // DateTime.TryParse accepts is translated to the current culture's short date
                    // form.
                    string tx_str = dbValue_in;

                    if (dbValue_in != null && dbValue_in.Length >= 8)
                    {
                        DateTime datetime;
                        if (DateTime.TryParse(dbValue_in, out datetime))
                        {
                            tx_str = datetime.ToShortDateString();
                        }
                    }

                    macros.Add(key_in, new[] { dbValue_in, tx_str });
                }
            }
            return result;
        }

        /// <summary>
        /// For each query, builds the field list from its MacroNNN section, expands macros in the
        /// statement, runs it, and assigns the returned values to that section's keys in order.
        /// </summary>
        public void FillMacros()
        {
            List<string> queries_db_readout_list = queries.Keys.ToList();
            int q_i = 0;
            foreach (string query_in in queries_db_readout_list)
            {
                q_i++;
                int macroIndex;
                // Falls back to the position in the list when the statement has no recorded tag.
                if (!queryIndices.TryGetValue(query_in, out macroIndex)) macroIndex = q_i;
                string dbString = string.Format("Macro{0:D3}", macroIndex);

                // The section's keys are macro names and its values are field names; with values
                // colA and colB, SELECT * FROM t becomes SELECT colA,colB FROM t.
                string[] keys = srExch.iniFile.GetKeys(dbString);
                string fieldNames = "";
                foreach (string key in keys)
                {
                    if (!string.IsNullOrEmpty(fieldNames))
                    {
                        fieldNames += ",";
                    }
                    fieldNames += srExch.iniFile.GetValue(key, dbString);
                }
                
                string query = query_in.Replace("*", fieldNames);

                // Values go into the statement text, as the data source takes no parameters, so
                // their quotes are doubled.
                query = ExpandMacros(query, false, null, true);

                int flag = 0;
                int returnedRow = 0;
                int returnedColumn = 0;
                // q_i - 1 indexes Values in the same order as the key list, giving the handle
                // opened for this statement.
                IntPtr macrosIntPtr = srPicomQRC.pqr_smgdb_ExecuteStatement(srExch.handlerQRC, queries.Values.ElementAt(q_i - 1), query, ref flag, ref returnedRow, ref returnedColumn);

                if (macrosIntPtr == IntPtr.Zero)
                {
                    srExch.Assert(macrosIntPtr != IntPtr.Zero, "Failed executing " + queries.Keys.ElementAt(q_i-1) + " query:\n" + query);
                    continue;
                }

                // returnedColumn is used as the character count of the returned buffer, which is
                // copied here before the native buffer is freed.
                string macros_readout = Marshal.PtrToStringAnsi(macrosIntPtr, returnedColumn);

                if (macrosIntPtr != IntPtr.Zero) { srPicomQRC.pqr_smgdb_FreeExecuteStatement(macrosIntPtr); }

                // Fields come back separated by NUL characters and are matched by position to the
                // section's keys; the text <null> becomes a null value, which leaves an existing
                // macro unchanged.
                string[] macro_values = macros_readout.Split('\0');

                for (int i = 0; i < keys.Count(); i++)
                {
                    if (macro_values[i] == "<null>") macro_values[i] = null;
                    AddMacros(keys[i], macro_values[i]);
                }
            }

            // Macro000 holds script macros: empty values and <Prepopulated> are skipped, and the
            // rest are stored as macros.
            string preFilledList = "Macro000";
            string[] preFilled_keys = srExch.iniFile.GetKeys(preFilledList);
            if (preFilled_keys != null)
            {
                foreach (string key in preFilled_keys)
                {
                    string scriptValue = srExch.iniFile.GetValue(key, preFilledList);

                    if (string.IsNullOrEmpty(scriptValue)) continue;

                    if (scriptValue.Equals("<Prepopulated>", StringComparison.CurrentCultureIgnoreCase)) continue;

                    AddMacros(key, scriptValue);

                    // if this script contains reference to a report entry, track it for changes
                    List<RptEntry> entries = srExch.ExpandEntryNotation(scriptValue, null);
                    foreach (RptEntry kv in entries)
                    {
                        kv.PropertyChanged += TriggEnt_PropertyChanged;
                    }
                }
            }

            // String macros come last so that their $ references can use the query and script
            // values.
            AddStringMarcros();
        }

        /// <summary>
        /// Relays selection or input changes of an entry that a script refers to, passing them to
        /// every entry recorded by ExpandMacros so those entries can recompute; other property
        /// names are ignored.
        /// </summary>
        private void TriggEnt_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "selected" || e.PropertyName == "inputValue")
            {
                foreach (var rptEntry in entries)
                {
                    rptEntry.RaiseEvent(e.PropertyName);
                }
            }
        }

        /// <summary>
        /// Macro_STRING values containing $ are expanded with translated values and stored as the
        /// translated half only; the raw half of a new macro stays null.
        /// </summary>
        private void AddStringMarcros()
        {
            string preFilledList = "Macro_STRING";
            string[] preFilled_keys = srExch.iniFile.GetKeys(preFilledList);

            foreach (string key in preFilled_keys)
            {
                string value = srExch.iniFile.GetValue(key, preFilledList);

                if (!string.IsNullOrEmpty(value) && value.Contains('$'))
                {
                    value = ExpandMacros(value, true);
                }

                AddMacros(key, null, value);
            }
        }

        /// <summary>
        /// Loads Macro_RULE, whose keys are report entry references resolved with ^ as the
        /// separator. Keys that match no entry are ignored, and a second rule for the same entry
        /// makes Add throw.
        /// </summary>
        internal void ReadMacroRules()
        {
            string ruleSection = "Macro_RULE";
            string[] keys = srExch.iniFile.GetKeys(ruleSection);
            foreach (string key in keys)
            {
                RptEntry rptEntry = srExch.GetRptEntry(key, '^');
                if (rptEntry != null)
                {
                    string rule = srExch.iniFile.GetValue(key, ruleSection);
                    macroRules.Add(rptEntry, rule);
                }
            }
        }

        internal void ApplyRules()
        {
            foreach (var keyValue in macroRules)
            {
                RptEntry rptEntry = keyValue.Key;
                ApplyRule(rptEntry);
            }
        }

        /// <summary>
        /// Evaluates the stored rule for the entry and applies it by control type; in designer
        /// mode, or when the entry has no rule, it does nothing.
        /// </summary>
        internal void ApplyRule(RptEntry targetEntry)
        {
            if (srExch.designerMode) return;

            if (!macroRules.ContainsKey(targetEntry)) return;

            string rule_str = macroRules[targetEntry];

            if (targetEntry.controlType == RptEntry.ControlType.multiselection)
            {
                // Multiselection rule in the form cond1|cond2~index1|index2: each condition is
                // evaluated, and the option at the paired index is selected when the result equals
                // 1 and deselected otherwise, so both lists must have the same length.
                string[] conditions_action = rule_str.Split('~');
                string[] target_conditions = conditions_action[0].Split('|');
                string[] target_selects = conditions_action[1].Split('|');

                for (int i = 0; i < target_conditions.Length; i++)
                {
                    bool status = SrExchange.EvalExpression(ExpandMacros(target_conditions[i], false, targetEntry)) == 1;

                    int intValue = Convert.ToInt32(target_selects[i]);

                    targetEntry.SetSelected(intValue, status, false);
                }
            }
            else if (targetEntry.controlType == RptEntry.ControlType.checkbox)
            {
                // A checkbox rule is a single expression; the box is checked when it evaluates to
                // 1.
                bool status = SrExchange.EvalExpression(ExpandMacros(rule_str, false, targetEntry)) == 1;

                targetEntry.SetSelected(status, false);
            }
            
            else if (targetEntry.controlType == RptEntry.ControlType.inputbox)
            {
                string[] conditions_action = rule_str.Split('~');
                if (conditions_action.Count() == 1)     // no conditions, entrust macro directly to inputValue
                {
                    // The expanded text must convert to a number. A result of 0, including an
                    // empty macro, which expands to 0 here, leaves inputValue unchanged.
                    string measurement = ExpandMacros(conditions_action[0], false, targetEntry);
                    double measuredValue = Convert.ToDouble(measurement);
                    if (measuredValue != 0)
                    {
                        targetEntry.inputValue = measurement;
                    }        
                }
                else if (conditions_action.Count() == 2) // conditonal action
                {
                    // Form condition~value: the value is written only when the condition evaluates
                    // to 1, and it is written even if it expands to 0.
                    if (SrExchange.EvalExpression(ExpandMacros(conditions_action[0], false, targetEntry)) == 1)
                    {
                        string measurement = ExpandMacros(conditions_action[1], false, targetEntry);
                        targetEntry.inputValue = measurement;
                    }
                }
            }

        }

        /// <summary>
        /// Replaces each $KEY$ with the macro's raw or translated value, then handles $RANK$ and
        /// TOKEN(...). rptEntry is recorded for change relays and its group is passed to expression
        /// evaluation; sqlQuote doubles single quotes in substituted values.
        /// </summary>
        public string ExpandMacros(string string_in, bool translate = false, RptEntry rptEntry = null, bool sqlQuote = false)
        {
            string result = string_in;
            if (string.IsNullOrEmpty(result)) return result;

            string match;
            int matchIndex = 0;

            foreach (var keyValue in macros)
            {
                match = "$" + keyValue.Key + "$";

                // Only the first occurrence's position is kept, for the space removal below, but
                // Replace substitutes every occurrence of the key as spelled in the dictionary.
                matchIndex = result.IndexOf(match);

                if (matchIndex != -1)
                {
                    string[] valuesRawTx = keyValue.Value;
                    string value = valuesRawTx [0];
                    // assign translated value
                    if (translate) value = valuesRawTx[1];

                    RptGroup rptGroup = null;

                    if (rptEntry != null)
                    {
                        if (!entries.Contains(rptEntry)) entries.Add(rptEntry);
                        rptGroup = rptEntry.rptGroup;
                    }


                    // Values without ~ are evaluated with CalculateExpr, so the substituted text
                    // is the string of its numeric result; when it yields no number, the macro
                    // counts as empty.
                    if (value == null || !value.Contains("~"))
                    {
                        double? evaluate = srExch.CalculateExpr(value, rptGroup, true);
                        if (evaluate.HasValue)
                            value = evaluate.Value.ToString();
                        else
                            value = null;
                    }

                    if (value == null)
                    {
                        value = string.Empty;
                        if (!translate) value = "0";  // back translation requires indicator to skip the dest_field
                    }

                    // A Macro_TRANSLATION entry for the key, in the form
                    // cond1|cond2~action1|action2, swaps the value for an action text. Each
                    // condition gets the value substituted and other macros expanded before
                    // evaluation; a condition equal to 1 selects the action at the same position,
                    // with $KEY$ inside it replaced by the value.
                    string filterString = srExch.iniFile.GetValue(keyValue.Key, "Macro_TRANSLATION");

                    if (!string.IsNullOrEmpty(filterString))
                    {
                        string[] conditionsActions = filterString.Split('~');
                        string[] conditions = conditionsActions[0].Split('|');
                        string[] actions = null;
                        if (conditionsActions.Count() > 1)
                        {
                            actions = conditionsActions[1].Split('|');
                        }
                        string tx_value = "";
                        for (int c_i = 0; c_i < conditions.Count(); c_i++)
                        {
                            string cond = conditions[c_i];
                            if (cond.Contains(match))
                            {
                                cond = cond.Replace(match, value);
                            }
                            if (cond.Contains(('$')))
                            {
                                cond = ExpandMacros(cond);
                            }
                            if (SrExchange.EvalExpression(cond) == 1)
                            {
                                tx_value = actions[c_i];
                            }

                            if (tx_value.Contains(match))
                            {
                                tx_value = tx_value.Replace(match, sqlQuote ? value.Replace("'", "''") : value);
                            }

                            // Runs on every condition pass; tx_value stays empty until a condition
                            // selects an action.
                            result = result.Replace(match, tx_value);
                        }
                    }

                    else
                    {
                        // Doubling quotes keeps a value such as it's, written as it''s, from
                        // ending an SQL string literal.
                        result = result.Replace(match, sqlQuote ? value.Replace("'", "''") : value);
                    }

                    // When the value is empty, one neighbouring space is removed so no double
                    // space remains: Left $SIDE$ view with an empty SIDE becomes Left view. At the
                    // start of the text, the space after the macro is dropped instead.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (matchIndex > 0)
                        {
                            if (result[matchIndex - 1] == ' ') // remove single space preceeding the macro
                            {
                                result = result.Substring(0, matchIndex - 1) + result.Substring(matchIndex);
                            }
                        }
                        else
                        {
                            if (result.Length > matchIndex && result[matchIndex] == ' ') // remove single space after the end of macro
                            {
                                result = result.Substring(matchIndex + 1);
                            }
                        }
                    }

                }
            }

            // $RANK$ after a digit becomes an ordinal suffix only when translating: 2$RANK$ gives
            // 2nd and 5$RANK$ gives 5th, and otherwise the token is removed. Only the single
            // character before it is examined, and a $RANK$ at the very start is left in place.
            match = "$RANK$";
            matchIndex = result.IndexOf(match);
            if (matchIndex > 0)
            {
                string tx_rank = "";
                {
                    short cardinalNum = 0;

                    if (Int16.TryParse(result[matchIndex - 1].ToString(), out cardinalNum)
                        && translate
                        )  // only translate-back requires cardinal changes
                    {
                        if (cardinalNum == 1)
                            tx_rank = "st";
                        else if (cardinalNum == 2)
                            tx_rank = "nd";
                        else if (cardinalNum == 3)
                            tx_rank = "rd";
                        else if (cardinalNum == 0 || (cardinalNum >= 4 && cardinalNum <= 9))
                            tx_rank = "th";
                    }

                    result = result.Replace(match, tx_rank);
                }
            }

            // Two or more $ signs left mean a placeholder matched no macro, which is reported
            // through Assert.
            srExch.Assert(result.Count(c => c == '$') < 2, "[" + result + "] contains unrecognized MACRO.");


            // parse TOKEN(index, delimiter, content)
            match = "TOKEN(";
            matchIndex = result.IndexOf(match);
            // TOKEN(1, /, 120/80) splits on commas into index 1, delimiter / and content 120/80,
            // then splits the content on each delimiter character and replaces the whole result
            // with element 1 as a number, 80. An index past the end leaves the text unchanged, and
            // neither the delimiter nor the content can contain a comma.
            if (matchIndex >= 0)
            {
                matchIndex += match.Length;
                string middle = result.Substring(matchIndex);
                int rightParen = middle.IndexOf(')');
                string[] splitString = result.Substring(matchIndex, rightParen).Split(',');
                string indexString = splitString[0].Trim();
                string delimiter = splitString[1].Trim();
                string content = splitString[2].Trim();

                int index = Convert.ToInt32(indexString);
                splitString = content.Split(delimiter.ToArray());
                if (index < splitString.Length)
                {
                    result = Convert.ToDouble(splitString[index]).ToString();
                }
            }

            return result;
        }
    }
}
