/*
 * Defines report table, column, cell and cell-format holders, plus SentenceSpec, which joins the
 * texts of several selected report entries from one finding section into one sentence.
 * LoadSentenceSpecs reads INI sections named "SENTENCE_" plus a section ID. Each such section
 * holds keys 001, 002 and so on, and each value looks like "operand|id^id|". SaveSentenceSpecs
 * writes the same layout back, but only in designer mode. ApplyFullFormatSpec runs once the report
 * text is built and rewrites each selected entry's report text with the spaces, commas, "and" and
 * the final period.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SRExchange {
    public class RptTableExt:RptTable {
        internal List<RptSection> _sourceSections;
        /// <summary>
        /// New tables with style TOKENSTYLEBIO return designerSourceSections, and other new tables
        /// use the base result. Tables that are not new return the internal list, which the
        /// constructor starts empty.
        /// </summary>
        public override List<RptSection> SourceSections() { 
            if(this.isNew) {
                if(this.style==TOKENSTYLEBIO) {
                    return designerSourceSections;
                }
                return base.SourceSections();
            }
            return _sourceSections;
        }
        internal RptTableExt(SrExchange srx,string _style):base(srx,_style) {
            _sourceSections = new List<RptSection>();
        }
    }

    public class RptTableCell {
        public Object obj { get; internal set; }    // The biological object corresponding to this cell column
        public string format { get; internal set; } // Format of this cell
        public RptTableCell() { }
    }

    /* represents a column in a table group
     * cells in this column corresponds one-to-one to the values in the findings of the section defined in sourceSect
     */
    public class RptTableGrpCol {
        public string MatchString;
        public string CSS;
        public string LabelsForDesigner;
        public RptSection sourceSect { get; internal set; } // RptSection whose findings are mapped to cells in this col
        public List<RptTableCell> cells { get; internal set; }
        public RptTableGrpCol() { this.sourceSect = null; this.cells = new List<RptTableCell>(); this.MatchString = null;}
    }

    public class SentenceSpec {
        public System.Collections.Generic.List<RptEntry> rptEntries;  // Entries that are ANDed together to form a sentence specification
        public RptSection section { get { return this.rptEntries?.FirstOrDefault()?.realSection; } }
        public OpType operand;
        public SentenceSpec(OpType optype = OpType.NO_DELIMITED) {
            this.rptEntries = new List<RptEntry>();
            this.operand = optype;
        }
        // This is call after final build text is constructed, just before final builds
        public void ApplyFullFormatSpec(Report newRpt=null) {
            if(this.rptEntries == null) return; ;
            // Ordering by entryID makes the First and Last checks below follow ID order rather
            // than list order.
            var selectedEntries = this.rptEntries.Where(e => e.selected).OrderBy(e => e.entryID);
            if(selectedEntries == null || selectedEntries.Count() == 0) return;
            int totalEntryCount = selectedEntries.Count();
            foreach(RptEntry entry in selectedEntries) {
                bool isFirst=selectedEntries.First()==entry;
                bool isLast=selectedEntries.Last()==entry;
                // Looks for the entry's report among the sub-reports of its section's report. If
                // none is found, it falls back to newRpt, but only when newRpt is linked to this
                // same entry.
                Report rpt=Report.FindReport(entry,entry.rptGroup.rptSection.report.subReports);
                if(rpt==null) {
                    if(newRpt?.linkedEntry==entry) {
                        rpt=newRpt;
                    }
                }
                if(rpt!=null) {
                    string text = rpt.BuildTextEx().TrimEnd();
                    string newText = text.TrimEnd();
                    // Blank text is stored unchanged and gets no delimiter, yet the entry still
                    // counts toward totalEntryCount.
                    if(String.IsNullOrEmpty(newText)) {
                        rpt.text = text;
                        continue;
                    }
                    // Entries are joined by spaces and the last one ends the sentence. For
                    // example, "A," and "B." become "A, " and "B. ".
                    if(this.operand==OpType.NO_DELIMITED) {
                        if(totalEntryCount == 1 || isLast) {
                            newText=newText.TrimEnd(new char[] { '.',',' }) + ". ";
                        } else {
                            newText+=" ";
                        }
                    } else if(this.operand == OpType.COMMA_DELIMITED) {
                        // For three entries "x.", "y" and "z," the results are "x", ", y" and "
                        // and z. ". With two entries the first gets no prefix and the second gets
                        // " and ". A single entry becomes "x. ".
                        newText= newText.TrimEnd(new char[] { '.', ',' });
                        if(totalEntryCount > 2 && !isFirst && !isLast) {
                            newText=", "+ newText;
                        } else if(isLast) {
                            if(!isFirst) {
                                newText=" and "+ newText + ". ";
                            } else {
                                newText+=". ";
                            }
                        }
                    }
                    rpt.text = newText;
                }
            }
        }
        public override string ToString() {
            // For example, COMMA_DELIMITED with entry IDs 3 and 5 gives "COMMA_DELIMITED|3^5|".
            // The trailing "|" means splitting yields three parts, and the loader reads the IDs
            // from the second.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(this.operand.ToString());
            sb.Append("|");
            string entryIDs=String.Join("^",this.rptEntries.Select(e=>e.entryID));
            sb.Append(entryIDs);
            sb.Append("|");
            return sb.ToString();
        }
        internal static void SaveSentenceSpecs(SrExchange srExch) {
            // Every existing SENTENCE_ section is removed before writing, so specs that have been
            // deleted do not stay in the file even when no specs are left to save.
            if(srExch==null || !srExch.designerMode) return;
            foreach(string sect in srExch.iniFile.FetchSectionsByStartKey("SENTENCE_")) {
                srExch.iniFile.RemoveSection(sect);
            }
            if(srExch.sentenceSpecs == null || srExch.sentenceSpecs.Count == 0) return;
            // Keys restart at 001 for each section. Specs with fewer than two entries are skipped
            // without using up an index. This keeps the numbering contiguous, which the loader
            // needs because it stops at the first missing key.
            foreach(RptSection sect in srExch.sentenceSpecs.Select(ss=>ss.section).Distinct() ) {
                var entriesInSect=srExch.sentenceSpecs.Where(ss=>ss.section==sect);
                string sectName = "SENTENCE_"+sect.SectionID;
                int entryIdx=1;
                foreach(var ss in entriesInSect) {
                    if(ss.rptEntries.Count>=2) {
                        string idxStr=String.Format("{0:D3}",entryIdx++);
                        srExch.iniFile.WriteValue(idxStr,sectName,ss.ToString());
                    }
                }
            }
        }
        internal static void LoadSentenceSpecs(SrExchange srExch) {            
            string[] iniSentences=srExch.iniFile.FetchSectionsByStartKey("SENTENCE_");
            if(iniSentences==null || iniSentences.Length==0) return;
            // The existing list is replaced only when at least one SENTENCE_ section exists.
            srExch.sentenceSpecs=new List<SentenceSpec>();
            foreach(var ss in iniSentences) {
                // Removes the nine-character "SENTENCE_" prefix to leave the section ID.
                string sectionIdx=ss.Substring(9);  // SENTENCE_
                RptSection sect = srExch.sectionsAsDefined.FirstOrDefault(s=>s.SectionID==sectionIdx);
                // Sections that are unknown or are not finding sections are reported through
                // Assert and then skipped.
                if(sect==null) {
                    srExch.Assert(false,"Invalid Sentence Specification ID: "+ss);
                    continue;
                } else if(sect.secType != RptSection.SectType.finding) {
                    srExch.Assert(false,"Sentence is not linked to Findings in "+ss); ;
                    continue;
                }
                int i=0;
                // Reads keys 001, 002 and onward until a key is missing or empty.
                while(true) {
                    i++;
                    string entryIdx=String.Format("{0:D3}",i);
                    string value = srExch.iniFile.GetValue(entryIdx, ss);
                    if(string.IsNullOrEmpty(value)) break;
                    string[] vals=value.Split('|');
                    // A value with no "|" is skipped, and the loop moves on to the next index.
                    if(vals.Count() < 2) continue;
                    SentenceSpec newSpec = new SentenceSpec(); 
                    newSpec.operand=OpType.NO_DELIMITED;
                    // Any operand text other than COMMA_DELIMITED, compared ignoring case, falls
                    // back to NO_DELIMITED.
                    if(vals[0].Equals(OpType.COMMA_DELIMITED.ToString(),StringComparison.CurrentCultureIgnoreCase)) {
                        newSpec.operand=OpType.COMMA_DELIMITED;
                    }
                    foreach(var entryID in vals[1].Split('^')) {
                        // Entries are looked up as sectionID^entryID, and IDs that do not resolve
                        // are dropped. Found entries are flagged hasSentenceSpec even if the spec
                        // is rejected below.
                        RptEntry entry=srExch.GetRptEntry(sect.SectionID+"^"+entryID,'^');
                        if(entry != null) {
                            entry.hasSentenceSpec=true;
                            newSpec.rptEntries.Add(entry);
                        }
                    }
                    // A spec is kept only when at least two entries resolve. The text of each
                    // selected entry's report is then rebuilt.
                    if(newSpec.rptEntries.Count>1) {
                        srExch.sentenceSpecs.Add(newSpec);
                        foreach(var entry in newSpec.rptEntries) {
                            if(entry.selected) {
                                Report rpt = Report.FindReport(entry,srExch.reports);
                                rpt?.BuildText();
                            }
                        }
                    } else {
                        srExch.Assert(false, "Need more than one entry in " + entryIdx + " of " + ss);
                    }
                }
            }
        }
        public enum OpType { NO_DELIMITED, COMMA_DELIMITED };
    }
    public class TableCellFmt {
        public enum Alignment { left, center, right };
        public enum FontWeight { normal, bold };
        public enum FontStyle { normal, italic, underline };
        public System.Collections.Generic.List<FontStyle> fontStyles { get; internal set; }
        public FontWeight fontWeight { get; internal set; }
        public Alignment alignment { get; internal set; }
        public Object linkedObj;
        public TableCellFmt() {
            this.fontStyles = new System.Collections.Generic.List<FontStyle>();
        }
        /// <summary>
        /// Sets the linked object, weight and alignment, and adds a single font style to the list
        /// that the parameterless constructor created.
        /// </summary>
        public TableCellFmt(Object obj,FontWeight _fontWt = FontWeight.normal,Alignment _align= Alignment.left,FontStyle _fontStyle=FontStyle.normal) : this() {
            this.linkedObj = obj;
            this.fontWeight = _fontWt;
            this.alignment = _align;
            this.fontStyles.Add(_fontStyle);
        }
    }
}
