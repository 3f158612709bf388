/*
 * Turns numbered INI sentence rules into SentenceSpec lists, formats report entries into sentence
 * fragments and finds the spec an entry belongs to. SentenceSpecFactory.CreateInitialPass reads
 * one SENTENCE section into specs that hold integer entry IDs. SentenceSpecCollection.ContainsKey
 * later resolves those IDs against a live RptEntry and caches the match in the spec's entry list.
 * The formatters are called once per entry with its position flags, and their outputs are
 * concatenated into one sentence.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace SRExchange
{
    public class SentenceSpecFactory
    {
        /// <summary>
        /// The private constructor leaves _Instance as the only way to reach the factory.
        /// </summary>
        private SentenceSpecFactory() { }
        public List<SentenceSpec> CreateInitialPass(Ini iniFile_in, int sectionIdx, SrExchange srExchange_in)
        {
            // Section name and header key share the same three-digit index, e.g. 7 gives
            // SENTENCE_007 and key 007.
            string sectionName = String.Format("SENTENCE_{0:D3}", sectionIdx);
            string header = iniFile_in.GetValue(String.Format("{0:D3}", sectionIdx), "REPORT");
            if (String.IsNullOrEmpty(header) || header.IndexOf("FNDG_") == -1)
            {
                srExchange_in.Assert(false, String.Format("Invalid sentence link {0:D3} in {1}", sectionIdx, sectionName));
                return null;
            }
            // Keeps only the text after "FNDG_", e.g. "X_FNDG_Liver|sm" becomes "Liver|sm" here
            // and "Liver" after the next line.
            header = header.Substring(header.IndexOf("FNDG_") + 5);
            if (header.Contains("|")) header = header.Substring(0, header.IndexOf("|")); // strip off added text like "|sm".

            List<SentenceSpec> specList = new List<SentenceSpec>();
            // Rules are numbered 001 to 099 and read in order; the first missing or empty number
            // ends the section, so later rules after a gap are never read.
            for (int ruleIdx = 1; ruleIdx < 100; ruleIdx++)
            {
                string val = iniFile_in.GetValue(String.Format("{0:D3}", ruleIdx), sectionName);
                if (String.IsNullOrEmpty(val))
                {
                    break;
                }
                // This starting value is always overwritten by the out parameter.
                SentenceSpec.OpType ruleType = SentenceSpec.OpType.NO_DELIMITED;
                List<int> entryIds = ParseRuleValue(val, out ruleType);

                if (entryIds == null) continue; // fail silently and skip bad values.
                if (entryIds.Count <= 1) continue; // a sentence with only a header.

                SentenceSpec spec = new SentenceSpec(sectionIdx, header, entryIds, ruleType);
                specList.Add(spec);
            }
            return specList;
        }

        /// <summary>
        /// Same parsing as the integer overload, but each ID is a 1-based index into the group's
        /// full entry list, so ID 1 maps to element 0.
        /// </summary>
        private List<RptEntry> ParseRuleValue(string inputVal, RptGroup myGroup, out SentenceSpec.OpType operand)
        {
            // default operator is comma delimited.
            operand = SentenceSpec.OpType.COMMA_DELIMITED;
            if (inputVal.StartsWith(SentenceSpec.OpType.NO_DELIMITED.ToString())) operand = SentenceSpec.OpType.NO_DELIMITED;

            List<RptEntry> entryList = new List<RptEntry>();
            // Skips the operator name plus one separator character, whatever that character is,
            // e.g. "NO_DELIMITED:2^4|" leaves "2^4|".
            string valueString = inputVal.Substring(operand.ToString().Length + 1);
            if (valueString.EndsWith("|")) valueString = valueString.Substring(0, valueString.Length - 1);
            string[] valueSet = valueString.Split('^');
            int num = 0;
            foreach (string val in valueSet)
            {
                if (!int.TryParse(val, out num))
                {
                    return null; // invalid entryID found;
                }
                RptEntry re = myGroup.rptAllEntries()[num-1];
                if (re == null)
                {
                    return null; // invalid RptEntry found;
                }
                entryList.Add(re);
            }
            return entryList;
        }

        public static SentenceSpecFactory _Instance = new SentenceSpecFactory();
        /// <summary>
        /// Any value not starting with "NO_DELIMITED" is treated as comma delimited. One
        /// non-numeric ID rejects the whole rule with null rather than dropping just that ID.
        /// </summary>
        private List<int> ParseRuleValue(string inputVal, out SentenceSpec.OpType operand)
        {
            // default operator is comma delimited.
            operand = SentenceSpec.OpType.COMMA_DELIMITED;
            if (inputVal.StartsWith(SentenceSpec.OpType.NO_DELIMITED.ToString())) operand = SentenceSpec.OpType.NO_DELIMITED;

            List<int> entryList = new List<int>();
            string valueString = inputVal.Substring(operand.ToString().Length + 1);
            if (valueString.EndsWith("|")) valueString = valueString.Substring(0, valueString.Length - 1);
            // "2^4" splits into "2" and "4", giving [2, 4].
            string[] valueSet = valueString.Split('^');
            int num = 0;
            foreach (string val in valueSet)
            {
                if (!int.TryParse(val, out num))
                {
                    return null; // invalid entryID found;
                }
                entryList.Add(num);
            }
            return entryList;
        }

    }

    public class SentenceFormatterBase
    {
        protected SentenceFormatterBase() { }
        protected string GetRptText(RptBase rptEntry_in)
        {
            // menuString is the fallback for any RptBase that is neither an RptEntry nor an
            // RptSubEntry.
            string rptText = rptEntry_in.menuString;
            var re = rptEntry_in as RptEntry;
            if(re as RptEntry != null)
            {
                rptText = re.GetRptText();
                // Calculated and input-box entries replace the report text with the raw text plus
                // the entered value. A non-empty unit range is then appended after either form.
                if (re.controlType == RptEntry.ControlType.calculated || re.controlType == RptEntry.ControlType.inputbox) rptText = re._rptText + " " + re.GetValue();
                if(!String.IsNullOrEmpty(re.unitRange)) rptText = rptText + " " + re.unitRange;
            }
            else
            {
                var rse = rptEntry_in as RptSubEntry;
                if (rse as RptSubEntry != null) rptText = rse.rptText;
            }
            return rptText;  // if "" this can screw up the sentence authoring!!!
        }
        public virtual string Format(RptBase rptEntry_in, int totalCount, bool isFirst, bool isFinal) { return string.Empty; }
    }
    public class PlainSentenceFormatter : SentenceFormatterBase
    {
        public override string Format(RptBase rptEntry_in, int totalCount, bool isFirst, bool isFinal)
        {
            string rptText = GetRptText(rptEntry_in);
            string delim = ". ";
            // Only the final entry gets ". ", unless its text already ends with a period; every
            // other entry is followed by a single space.
            if (rptText.EndsWith(".") || !isFinal) delim = " ";   // take care to not have 2 .'s after 1st entry if the report text ends with a .
            return rptText + delim;
        }
    }
    public class CommaSentenceFormatter : SentenceFormatterBase
    {
        public override string Format(RptBase rptEntry_in, int totalCount, bool isFirst, bool isFinal)
        {
            string rptText = GetRptText(rptEntry_in); 
            // For three entries A, B, C the calls return "A", ", B " and "and C. ", which
            // concatenate to "A, B and C. ". Two entries give "A " and "and B. ", and a single
            // entry gives "A. ".
            if (isFinal && !isFirst) return "and " + rptText + ". ";
            else if (isFirst && !isFinal && totalCount > 2) return rptText; // first item special case = no comma.
            else if (!isFirst && !isFinal && totalCount > 2) return ", " + rptText + " "; // middle items are comma delimited.
            else if (isFinal) return rptText + ". "; // final line is a period.
            else return rptText + " ";  // 2 items, first and last are separated by a space.
        }
    }

    // This enforces a 1:many relationship between RptEntries and impressions.
    public class SentenceSpecCollection : Dictionary<string, List<SentenceSpec>> 
    {
        public SentenceSpecCollection() : base() { }
        /// <summary>
        /// Returns the first spec found, checking each spec by direct entry membership before its
        /// ID list. It returns null when nothing matches or the collection is empty.
        /// </summary>
        public SentenceSpec ContainsKey(RptEntry re)
        {
            if (this.Keys == null || this.Keys.Count == 0) return null;
            foreach(var specList in this.Values)
            {
                // Iterates over a copy of the list, so the loop walks a snapshot even though the
                // ID branch changes a spec's entry list.
                foreach(var spec in specList.ToArray())
                {
                    if(spec.rptEntries != null && spec.rptEntries.Count > 0)
                    {
                        if (spec.rptEntries.Contains(re))
                        {
                            return spec;
                        }
                    }
                    if(spec.rptEntryIDs != null)
                    {
                        int id = 0;
                        if (Int32.TryParse(re.entryID, out id))
                        {
                            // A matching ID alone is not enough, because IDs are only unique
                            // within a report. The entry's group menu string must also equal the
                            // spec's reportName.
                            if (spec.rptEntryIDs.Contains(id) && re.rptGroup.menuString == spec.reportName)
                            {
                                // Caches the resolved entry, so later lookups for it succeed
                                // through the direct membership check.
                                if (!spec.rptEntries.Contains(re)) spec.rptEntries.Add(re);
                                return spec;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }

}
