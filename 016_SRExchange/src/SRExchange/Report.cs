using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SRExchange
{
    /// <summary>
    /// One node of the report-sentence tree: section -> group -> entry sentences. Each node links
    /// the model element it was built from (linkedRptBase) and keeps the text the preview prints.
    /// </summary>
    public class Report : RptBase
    {
        public enum SentenceType
        {
            section,
            group,
            entry,
            concl,
            table,
            divider,
            MMR,
            Note
        }

        public enum AddendumOp
        {
            none,
            added,
            modified,
            deleted
        }

        private BindingList<Report> _subReports;
        public BindingList<Report> subReports
        {
            get { return _subReports; }
            set { _subReports = value; }
        }

        public Report reportParent { get; set; }

        public RptBase linkedRptBase { get; set; }

        public RptGroup linkedGroup { get { return linkedRptBase as RptGroup; } }

        public RptEntry linkedEntry { get { return linkedRptBase as RptEntry; } }

        public RptSection rptSection { get { return GetSection(); } }

        public RptTable linkedTable { get; set; }

        public string rptText { get; set; }

        private string _text;
        /// <summary>
        /// The printed sentence. A conclusion piece typed by the user replaces the built text.
        /// </summary>
        public string text
        {
            get { return string.IsNullOrEmpty(_conclText) ? _text : _conclText; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    RaiseEvent("text");
                }
            }
        }

        internal string _conclText;
        public string conclText
        {
            get { return _conclText; }
            set
            {
                _conclText = value;
                RaiseEvent("text");
            }
        }

        public string inputValue { get; set; }

        public string GA { get { return linkedEntry?.GA; } }

        public string unitText { get { return linkedEntry?.unitRange; } }

        public string minRange { get { return linkedEntry?.minRange; } }

        public string maxRange { get { return linkedEntry?.maxRange; } }

        public bool hasSentenceSpec { get { return linkedEntry != null && linkedEntry.hasSentenceSpec; } }

        public SentenceType sentenceType { get; set; }

        public AddendumOp addendumOp { get; set; }

        public bool tabifySection { get; set; }

        public override RptSection.SectType secType
        {
            get { return linkedRptBase != null ? linkedRptBase.secType : base.secType; }
        }

        public override bool rptEnabled
        {
            get { return linkedRptBase == null || linkedRptBase.rptEnabled; }
        }

        public Report(string text_in, SentenceType sentenceType_in)
        {
            rptText = text_in;
            _text = text_in;
            sentenceType = sentenceType_in;
        }

        /// <summary>
        /// Builds the sentence of an entry, group or section and, with a parent, adds it to the
        /// parent's sub reports: at index when given, else as AddToParent places it.
        /// </summary>
        public Report(RptBase linked, Report parent, int index = -1)
        {
            linkedRptBase = linked;
            reportParent = parent;
            if (linked is RptEntry)
            {
                sentenceType = SentenceType.entry;
                ProcessRptText();
            }
            else if (linked is RptGroup)
            {
                sentenceType = SentenceType.group;
                rptText = ((RptGroup)linked).rptText ?? linked.menuString;
            }
            else
            {
                sentenceType = SentenceType.section;
                rptText = linked?.menuString;
            }
            BuildText();

            if (parent != null)
            {
                if (index >= 0)
                    AddToParentSubReports(index);
                else
                    AddToParent();
            }
        }

        public BindingList<Report> GetMySubReports()
        {
            if (subReports == null)
                return new BindingList<Report>();
            return new BindingList<Report>(subReports.Where(r => r.sentenceType != SentenceType.divider).ToList());
        }

        public bool IsMultiLevelGroup()
        {
            return linkedGroup != null && linkedGroup.IsMultiLevelGroup();
        }

        /// <summary>
        /// A conclusion report that holds free-text pieces split from the group's text.
        /// </summary>
        public bool IsSpecial()
        {
            if (sentenceType == SentenceType.concl || !string.IsNullOrEmpty(_conclText))
                return true;
            return subReports != null && subReports.Any(r => r.IsSpecial());
        }

        public RptSection GetSection()
        {
            if (linkedRptBase is RptSection)
                return (RptSection)linkedRptBase;
            if (linkedRptBase is RptGroup)
                return ((RptGroup)linkedRptBase).rptSection;
            if (linkedRptBase is RptEntry)
                return ((RptEntry)linkedRptBase).rptGroup?.rptSection;
            return reportParent?.GetSection();
        }

        public void PrepareSubReports()
        {
            if (subReports == null)
            {
                subReports = new BindingList<Report>();
                RaiseEvent("subReports");
            }
        }

        /// <summary>
        /// Adds this report to its parent: an entry's sentence at the end, a group's before the
        /// first sibling built later from the model. A nested group goes under its parent group's
        /// report (made when missing), any other group without a parent under its section's report.
        /// </summary>
        public void AddToParent()
        {
            RptGroup grp = linkedRptBase as RptGroup;
            if (grp != null && sentenceType != SentenceType.divider && (reportParent == null || reportParent.linkedRptBase is RptSection))
            {
                RptGroup parentGrp = grp.parent as RptGroup;
                Report secRpt = grp.rptSection?.report;
                if (parentGrp != null && secRpt != null)
                {
                    Report pr = secRpt.FindReport(parentGrp.menuString, parentGrp);
                    if (pr == null)
                    {
                        pr = new Report(parentGrp.rptText ?? parentGrp.menuString, SentenceType.group) { linkedRptBase = parentGrp };
                        pr.AddToParent();
                    }
                    reportParent = pr;
                }
                else if (reportParent == null)
                    reportParent = secRpt;
            }
            if (reportParent == null)
                return;
            reportParent.PrepareSubReports();
            if (reportParent.subReports.Contains(this))
                return;
            int index = reportParent.subReports.Count;
            if (!(linkedRptBase is RptEntry))
            {
                int myID = linkedRptBase != null ? linkedRptBase.ID() : ID();
                index = 0;
                foreach (Report r in reportParent.subReports)
                {
                    int otherID = r.linkedRptBase != null ? r.linkedRptBase.ID() : r.ID();
                    if (otherID > myID)
                        break;
                    ++index;
                }
            }
            reportParent.subReports.Insert(index, this);
            reportParent.RaiseEvent("subReports");
        }

        public void AddToParentSubReports(int index)
        {
            if (reportParent == null)
                return;
            reportParent.PrepareSubReports();
            index = Math.Max(0, Math.Min(index, reportParent.subReports.Count));
            reportParent.subReports.Insert(index, this);
            reportParent.RaiseEvent("subReports");
        }

        /// <summary>
        /// Finds the report of a group (linked given) or of a text, searching children first and
        /// then deeper levels. Dividers are never returned.
        /// </summary>
        public Report FindReport(string text_in, RptBase linked = null)
        {
            if (subReports == null)
                return null;
            Report found = subReports.FirstOrDefault(r => r.sentenceType != SentenceType.divider &&
                (linked != null ? r.linkedRptBase == linked : r.rptText == text_in));
            if (found != null)
                return found;
            foreach (Report r in subReports)
            {
                found = r.FindReport(text_in, linked);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static Report FindReport(RptEntry entry, BindingList<Report> reports)
        {
            if (reports == null)
                return null;
            foreach (Report r in reports)
            {
                if (r.linkedRptBase == entry && r.sentenceType != SentenceType.divider)
                    return r;
                Report found = FindReport(entry, r.subReports);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Finds, under the child whose text is parent_in (any case), the report whose text is
        /// text_in; e.g. ("Fetus A", "GA BY US").
        /// </summary>
        public Report GetSubReport(string parent_in, string text_in)
        {
            Report p = subReports?.FirstOrDefault(r => string.Equals(r.rptText, parent_in, StringComparison.CurrentCultureIgnoreCase));
            if (p == null || p.subReports == null)
                return null;
            Report found = p.subReports.FirstOrDefault(r => string.Equals(r.rptText, text_in, StringComparison.CurrentCultureIgnoreCase));
            if (found != null)
                return found;
            foreach (Report r in p.subReports)
            {
                found = r.GetSubReport(r.rptText, text_in);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Reads the entry's label and value again.
        /// </summary>
        public void ProcessRptText()
        {
            RptEntry e = linkedEntry;
            if (e == null)
                return;
            rptText = e.rptText;
            inputValue = e.inputValue;
        }

        /// <summary>
        /// Builds the text and lets the entry's sentence spec join it with its siblings.
        /// </summary>
        public void BuildText()
        {
            text = BuildTextEx();
            RptEntry e = linkedEntry;
            if (e != null && e.hasSentenceSpec)
                e.GetSentenceSpecs()?.ApplyFullFormatSpec(this);
        }

        public string BuildTextEx()
        {
            if (linkedEntry != null)
                return BuildText(linkedEntry);
            return rptText;
        }

        /// <summary>
        /// The value part of an entry's sentence: the chosen options, or the value with its unit
        /// (through the output format when the entry has one), or the report text of a check box.
        /// </summary>
        public static string ProcessRptText(RptEntry e)
        {
            switch (e.controlType)
            {
                case RptEntry.ControlType.radiobutton:
                case RptEntry.ControlType.multiselection:
                    if (e.rptSubEntries == null)
                        return string.Empty;
                    return string.Join(", ", e.rptSubEntries.Where(s => s.selected)
                        .Select(s => string.IsNullOrEmpty(s.rptText) ? s.menuString : s.rptText));
                case RptEntry.ControlType.inputbox:
                case RptEntry.ControlType.calculated:
                    string value = e.hasOutputFormat ? RptEntry.outputValueFormatter.Format(e.outputFormat, e._inputValue) : e.inputValue;
                    if (string.IsNullOrEmpty(value))
                        return string.Empty;
                    if (!e.hasOutputFormat && !string.IsNullOrEmpty(e.unitRange))
                        value += " " + e.unitRange;
                    return value;
                default:
                    return e.rptText ?? string.Empty;
            }
        }

        /// <summary>
        /// The whole sentence of an entry: its report text followed by the value part.
        /// </summary>
        public static string BuildText(RptEntry e)
        {
            string value = ProcessRptText(e);
            if (e.controlType == RptEntry.ControlType.radiobutton || e.controlType == RptEntry.ControlType.multiselection
                || e.controlType == RptEntry.ControlType.inputbox || e.controlType == RptEntry.ControlType.calculated)
            {
                string label = string.IsNullOrEmpty(e._rptText) ? e.menuString : e._rptText;
                if (string.IsNullOrEmpty(value))
                    return label;
                return string.IsNullOrEmpty(label) ? value : label + " " + value;
            }
            return value;
        }

        /// <summary>
        /// Adds the group's report under its conclusion section's report, first, ready for the
        /// free-text pieces.
        /// </summary>
        public static void PrepareConclusionReport(RptGroup grp)
        {
            Report secRpt = grp.rptSection.report;
            secRpt.PrepareSubReports();
            Report r = secRpt.subReports.FirstOrDefault(x => x.linkedRptBase == grp && x.sentenceType != SentenceType.divider);
            if (r == null)
            {
                r = new Report(grp.menuString, SentenceType.concl) { linkedRptBase = grp, reportParent = secRpt };
                r.AddToParentSubReports(0);
            }
            r.PrepareSubReports();
        }

        /// <summary>
        /// Ends a sentence for printing: with endSentence it closes with ". " unless it already
        /// ends in . ? ! or :, else it only gets a trailing space.
        /// </summary>
        public static string processTextTail(string text_in, bool endSentence)
        {
            if (string.IsNullOrEmpty(text_in))
                return string.Empty;
            string t = text_in.TrimEnd();
            if (t.Length == 0)
                return string.Empty;
            if (endSentence && ".?!:".IndexOf(t[t.Length - 1]) < 0)
                t += ".";
            return t + " ";
        }
    }
}
