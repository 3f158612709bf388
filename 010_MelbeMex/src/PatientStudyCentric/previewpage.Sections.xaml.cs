/*
 * Builds the HTML for each report section in the embedded browser preview and pushes it into the
 * page through script calls. SetScriptForSection first clears a section, then walks its
 * sub-reports and picks a layout for each group. The layouts are headed lists, merged sentences,
 * numbered conclusions, or tables built from separator-delimited text. EntryAndChildText and
 * multiLevelPrint flatten nested reports into text, ConvertToTable splits that text into rows and
 * cells, and processText normalises every piece of text before output. The code shares page fields
 * such as srMode, lineBreak and the settings on srexchange, and SetScriptForSection refreshes
 * rptOrdersDisplaySequence on each call.
 */
using mshtml;
using MelbeMex.User_Control;
using SRExchange;
using SyroTec.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// previewpage.xaml 的互動邏輯
    /// </summary>
    public partial class previewpage : Page
    {
        /// <summary>
        /// Returns null for an empty id, and also for an optional Clinical or Technique section
        /// with no entries. Returns an empty builder for indication sections. In every other case
        /// it sends the markup to the page through updateSection and returns the same builder.
        /// </summary>
        StringBuilder SetScriptForSection(string sectionid, Report rptSec)
        {
            if (string.IsNullOrEmpty(sectionid))
            {
                // This exit comes before clearSection, so nothing in the page changes for an empty
                // id.
                return null;
            }
            // The clear runs before the indication and optional-section exits below, so those
            // sections are left blank in the page rather than showing stale content.
            webBrowserInvoke("clearSection", new object[] { sectionid });

            StringBuilder script_sec = new StringBuilder();
            if (rptSec.secType == RptSection.SectType.indication)
            { //para for now
                // updateSection is not invoked on this path, so the section stays cleared.
                return script_sec;
            }

            if (rptSec.secType == RptSection.SectType.Clinical || rptSec.secType == RptSection.SectType.Technique)
            {
                if (rptSec.subReports == null || rptSec.subReports.Count == 0)//if no entries show the todo only
                {
                    // Callers get null both here and for an empty id, so a null result does not
                    // tell which case happened.
                    if (rptSec.linkedRptBase != null && (rptSec.linkedRptBase as RptSection).optional) //New Entire section optional feature
                        return null;//optional print section group is not printed
                }
            }

            //vertical Spacing
            script_sec.Append(lineBreak);

            // With srMode above 1 the label is upper-cased, so "Findings" becomes "FINDINGS: ".
            string htmlLabel = srMode > 1 ? rptSec.text.ToUpper() : rptSec.text;
            htmlLabel += ": ";

            script_sec.Append("<p class='title' Width='680px'>" + htmlLabel + "<a id='" + rptSec.text +
                              "' href='#' onclick='todoclick(this.id); return false;' class='skipme'>");
            if (rptSec.subReports == null || rptSec.subReports.Count == 0)//if no entries show the todo only
            {
                // With entries present the anchor is still written, but it is empty.
                script_sec.Append("[To Do]");
            }
            script_sec.Append("</a>");
            //only show the reorder findings for findings and
            if (rptSec.secType == RptSection.SectType.conclusion)
            {
                // Only conclusion sections get the text-conversion and reorder links.
                script_sec.Append("&nbsp;<a id='idConlText' href='#' onclick='conclTextclick(); return false;' class='skipme' >[Conclusions to Text]</a>");
                script_sec.Append("&nbsp;<a id='idReconc' class='skipme' href='javascript:void(0)' onclick='Reorders(1); return false;'>[Reorder Conclusions]</a>");
            }
            else if (rptSec.secType == RptSection.SectType.finding && !srexchange.SPSettings.obFlatMode && !srexchange.PPSettings.flatFNDG)
            {
                // Findings get a reorder link only when neither flat-mode setting is on.
                script_sec.Append("&nbsp;<a id='idReorders' class='skipme' href='javascript:void(0)' onclick='Reorders(0); return false;'>[Reorder Findings]</a>");
            }

            script_sec.Append("&nbsp;</p>");

            if (rptSec.subReports != null && rptSec.subReports.Count > 0)
            {
                IEnumerable<Report> subRptsSorted = null;
                // Stored on the field because the generic sentence block further down reads it
                // again to decide whether group children are sorted.
                rptOrdersDisplaySequence = srexchange.GetScriptEntry("Findings_Display_Sq", "General");
                if (srexchange.SPSettings.obFlatMode || string.IsNullOrEmpty(rptOrdersDisplaySequence))
                {
                    try
                    {   //Break the order
                        // Sub-reports without a linkedRptBase are dropped by this Where, so they
                        // are not printed in flat mode or when no display sequence is set.
                        subRptsSorted = rptSec.subReports.Where(rp => rp.linkedRptBase != null).OrderBy(rp => rp.linkedRptBase.ID());
                    }
                    catch (Exception)
                    {
                        subRptsSorted = rptSec.subReports;
                    }
                }
                else
                {
                    // When a display sequence exists, sub-reports keep their stored order.
                    subRptsSorted = rptSec.subReports;
                }

                foreach (var grp in subRptsSorted)
                {
                    // Gestational-age and priors groups are rendered by their own helpers, which
                    // append directly to script_sec.
                    if (grp.secType == RptSection.SectType.ga)
                    {
                        PrintGestationAge(script_sec);
                    }
                    else if (grp.secType == RptSection.SectType.priors)
                    {
                        PrintPriors(script_sec);
                    }
                    else
                    {
                        // There is no continue after the table call, so a table group still falls
                        // through to the checks below and can produce list output as well.
                        if (grp.sentenceType == Report.SentenceType.table)
                        {
                            List<Report> SubReports = new List<Report> { grp };
                            SetScriptForRptTable(sectionid, SubReports.AsEnumerable(), "");
                        }

                        if (grp.subReports == null)
                        {
                            // A group with no children prints its own text as a single list item.
                            string rptT = Report.processTextTail(processText(grp.text), true);
                            script_sec.Append("<li class='list'>" + rptT + "</li>");
                            continue;
                        }

                        // Children with empty text do not count; if none remain, the group prints
                        // nothing.
                        var subReports = grp.GetMySubReports().Where(x => !string.IsNullOrEmpty(x.text));
                        if (subReports == null || subReports.Count() == 0)
                        {
                            continue;
                        }

                        // When the group text equals the section text and the group has children,
                        // control goes to the else-if further down, which prints the children
                        // without a group label.
                        if (!grp.text.Equals(rptSec.text)) //if it is not the heading because the heading is already in
                        {
                            // A group is printed here only when at least one child is enabled.
                            bool hasG = grp.subReports.Any(r => r.rptEnabled);

                            if (hasG)
                            {
                                if (rptSec.secType == RptSection.SectType.procedure && srexchange.PPSettings.IndentedProcedures)
                                {
                                    // Indented procedures put the bold group name in its own item,
                                    // followed by one indented item per enabled child.
                                    script_sec.Append("<ul class='ulist'><li class='list'>");
                                    script_sec.Append("<b>" + grp.text + ": </b></li>");

                                    var subRpts = grp.GetMySubReports();
                                    if (subRpts != null && subRpts.Count() > 0)
                                    {
                                        foreach (var subrp in subRpts)
                                        {
                                            if (subrp.rptEnabled)
                                            {
                                                string subRptText = string.Empty;

                                                if (!string.IsNullOrEmpty(subrp.text))
                                                {
                                                    // The group name is stripped from the child text.
                                                    // Example: group "Aorta" and child "Aorta: normal"
                                                    // gives Substring(6) = " normal", and "Aorta normal"
                                                    // gives the same result through the second branch.
                                                    if (subrp.text.StartsWith(grp.text + ":"))
                                                    {
                                                        subRptText = Report.processTextTail(processText(subrp.text.Substring(grp.text.Length + 1)), false);
                                                    }
                                                    else if (subrp.text.StartsWith(grp.text))
                                                    {
                                                        subRptText = Report.processTextTail(processText(subrp.text.Substring(grp.text.Length)), false);
                                                    }
                                                    else
                                                        subRptText = Report.processTextTail(processText(subrp.text), false);
                                                }

                                                // An enabled child with empty text still produces an
                                                // empty indented item.
                                                script_sec.Append("<li class='list'>&nbsp;&nbsp;&nbsp;");
                                                script_sec.Append(subRptText);
                                                script_sec.Append("</li>");
                                            }
                                        }
                                    }
                                    script_sec.Append("</ul>");
                                }
                                else
                                {
                                    // Special finding formats apply when the group text is listed
                                    // in findingFormats, or when the group is flagged for
                                    // tabifying and its section appears in tabifyFindings.
                                    if (rptSec.secType == RptSection.SectType.finding && 
                                        (srexchange.findingFormats.Contains(grp.text) ||
                                        (grp.tabifySection && grp.linkedGroup != null && 
                                         srexchange.tabifyFindings.Exists(t => t.findingRptSection == grp.linkedGroup.groupSection))))
                                    {
                                        script_sec.Append("<ul class='ulist'><li class='list'>");
                                        script_sec.Append("<b>" + grp.text + ": </b> ");
                                        // This test drops the tabifySection flag, so a
                                        // findingFormats group whose section is in tabifyFindings
                                        // also takes the table path.
                                        if (grp.linkedGroup != null && srexchange.tabifyFindings.Exists(t => t.findingRptSection == grp.linkedGroup.groupSection))
                                        {
                                            if (srexchange.PPSettings.fullLineBreaks)
                                                script_sec.Append(lineBreak);

                                            // EntryAndChildText yields separator-delimited text
                                            // for the table converters. The tfi lookup matches on
                                            // groupSection.section, while the test above matches
                                            // on groupSection itself. If no tfi is found, the
                                            // delimited text is appended unchanged.
                                            StringBuilder tabTextChild = EntryAndChildText(grp, 0);
                                            //UI only find the first in a section
                                            TabifyFindingsInfo tfi = srexchange.tabifyFindings.FirstOrDefault(tf => tf.findingSection == grp.linkedGroup.groupSection.section);
                                            if (tfi != null)
                                            {
                                                if (grp.secType != RptSection.SectType.Clinical && srexchange.SPSettings.obFlatMode)
                                                {
                                                    // In flat mode the tabified converter receives
                                                    // script_sec directly, and its return value is
                                                    // appended afterwards.
                                                    tabTextChild = ReportTabifiedConvertToTable(script_sec, tfi, grp);
                                                }
                                                else
                                                    tabTextChild = ConvertToTable(tabTextChild, tfi);
                                            }
                                            script_sec.Append(tabTextChild.ToString());
                                        }
                                        else if (srexchange.findingFormats.Contains(grp.text))
                                        {
                                            script_sec.Append(lineBreak);

                                            // Each enabled child is rendered through
                                            // multiLevelPrint in linked-base ID order, with a
                                            // lineBreak after every child except the last in that
                                            // order.
                                            var tabifyOnFlyUsed = grp.subReports.OrderBy(rp => rp.linkedRptBase.ID());
                                            foreach (var tabify in tabifyOnFlyUsed)
                                            {
                                                if (tabify.rptEnabled)
                                                {
                                                    StringBuilder tabTextOf = multiLevelPrint(tabify, 0);
                                                    script_sec.Append(tabTextOf.ToString());
                                                    if (tabify != tabifyOnFlyUsed.Last())
                                                        script_sec.Append(lineBreak);

                                                }
                                            }
                                        }
                                        // The continue keeps these groups out of the generic
                                        // sentence block below.
                                        script_sec.Append("</li></ul>"); continue;//do not print following for this cases
                                        
                                    }
                                    
                                    {
                                        // The generic layout concatenates all enabled children
                                        // into one running string ls, which is then printed under
                                        // the bold group name.
                                        IEnumerable<Report> subReps = null; 
                                        if (string.IsNullOrEmpty(rptOrdersDisplaySequence))
                                        {
                                            // Children are sorted by linked base ID only when no
                                            // display sequence script exists.
                                            subReps = grp.GetMySubReports().OrderBy(rp => rp.linkedRptBase.ID());
                                        }
                                        else
                                            subReps = grp.GetMySubReports();

                                        RptGroup grpLast = null;
                                        string ls = string.Empty;
                                        foreach (Report r in subReps)
                                        {
                                            if (r.rptEnabled)
                                            {
                                                bool isMultiLevelGroup = r.IsMultiLevelGroup();

                                                // A sentence is closed when a child comes from a
                                                // different entry group. Example: ls "Liver normal"
                                                // followed by a child from another group gives
                                                // "Liver normal. " first. Children with a sentence
                                                // spec or no linkedEntry leave grpLast unchanged.
                                                if (!string.IsNullOrEmpty(ls) &&
                                                    !r.hasSentenceSpec &&
                                                    r.linkedEntry != null)
                                                {
                                                    // The first qualifying child only records its group,
                                                    // so it never adds a period.
                                                    if (grpLast == null)
                                                        grpLast = r.linkedEntry.rptGroup;

                                                    if (grpLast != r.linkedEntry.rptGroup && !string.IsNullOrEmpty(ls.TrimEnd()))
                                                    {
                                                        char lastC = ls.TrimEnd().Last();
                                                        if ((lastC != '.') && (lastC != '?') && (lastC != '!'))
                                                        {
                                                            ls = ls.TrimEnd();
                                                            ls += ". ";
                                                        }
                                                    }
                                                    grpLast = r.linkedEntry.rptGroup;
                                                }

                                                // Children with their own sentence spec skip
                                                // processTextTail. Multi-level group children pass
                                                // false to it.
                                                string subRptText = processText(r.text);
                                                if (!r.hasSentenceSpec)
                                                    subRptText = Report.processTextTail(subRptText, !isMultiLevelGroup);
                                                
                                                ls += subRptText;
                                            }
                                        }
                                        script_sec.Append("<ul class='ulist'><li class='list'>");
                                        script_sec.Append("<b>" + grp.text + ": </b>");
                                        // With fullLineBreaks the text starts on a new line under
                                        // the label.
                                        if (srexchange.PPSettings.fullLineBreaks)
                                            script_sec.Append(lineBreak);

                                        script_sec.Append(ls);
                                        script_sec.Append("</li></ul>");
                                    }
                                }

                            }
                        }
                        else if (grp.subReports != null)
                        {
                            // Every branch of this condition needs at least one child. It holds
                            // for Clinical with _UnknownSentence, Technique with
                            // _2UnknownSentence, any Reason section, and conclusions when
                            // ParagraphConclusions is set.
                            if (grp.subReports.Count > 0 && ((rptSec.secType == RptSection.SectType.Clinical && _UnknownSentence) || (rptSec.secType == RptSection.SectType.Technique && _2UnknownSentence) ||
                                (rptSec.secType == RptSection.SectType.Reason || (rptSec.secType == RptSection.SectType.conclusion && srexchange.PPSettings.ParagraphConclusions))))
                            {
                                //unknown sentence space is different than other suspect so lets complete the tag
                                script_sec.Append("<ul class='nonulletlist'>");
                                script_sec.Append("<li>");
                                string gSentence = string.Empty;
                                // Reasons are merged into one sentence. Example: "A. ", "B. ", "C.
                                // " becomes "A, B, and C. ", two items become "A and B. ", and one
                                // item becomes "A. ". Items that do not end with ". " are appended
                                // unchanged.
                                if (rptSec.secType == RptSection.SectType.Reason && srexchange.PPSettings.indiSentence)
                                {
                                    string reas = string.Empty;
                                    for (int i = 0; i < grp.subReports.Count; i++)
                                    {
                                        reas = processText(grp.subReports[i].text);
                                        reas = Report.processTextTail(reas, true);
                                        if (reas.EndsWith(". "))
                                        {
                                            if ((i == 0) && (grp.subReports.Count == 2))
                                            {
                                                reas = reas.Substring(0, reas.LastIndexOf(". ")) + " and ";
                                            }
                                            else if (i == (grp.subReports.Count - 2))
                                            {
                                                reas = reas.Substring(0, reas.LastIndexOf(". ")) + ", and ";
                                            }
                                            else
                                            {
                                                reas = reas.Substring(0, reas.LastIndexOf(". ")) + ", ";
                                            }
                                        }
                                        gSentence += reas;
                                    }
                                    if (gSentence.EndsWith(", "))
                                    {
                                        // Replaces the last ", " that the loop left behind with a
                                        // closing ". ".
                                        gSentence = gSentence.Substring(0, gSentence.LastIndexOf(", ")) + ". ";
                                    }
                                }
                                else
                                {
                                    foreach (Report r in grp.subReports)
                                    {
                                        bool isMultiLevelGroup = r.IsMultiLevelGroup();
                                        gSentence += Report.processTextTail(processText(r.text), !isMultiLevelGroup);
                                    }
                                }

                                if (rptSec.secType == RptSection.SectType.conclusion)
                                {
                                    // Paragraph conclusions are printed entirely in bold.
                                    script_sec.Append("<b>" + gSentence + "</b>");
                                }
                                else
                                {
                                    script_sec.Append(gSentence);
                                }
                                script_sec.Append("</li></ul>");

                                // Paragraph conclusions get an extra break only when
                                // fullLineBreaks does not already provide spacing.
                                if (!srexchange.PPSettings.fullLineBreaks &&
                                    rptSec.secType == RptSection.SectType.conclusion &&
                                    srexchange.PPSettings.ParagraphConclusions)
                                {
                                    script_sec.Append(lineBreak);
                                }
                            }
                            else
                            {
                                script_sec.Append("<ul class='ulist'>");
                                if (rptSec.secType == RptSection.SectType.conclusion)
                                {
                                    script_sec.Append("<li>");
                                    // The count restarts for each group, so numbering starts at 1
                                    // in every group.
                                    int cnt = 0;
                                    foreach (var sen in grp.subReports)
                                    {
                                        cnt++;
                                        // firstNumber tracks whether the "<b>" opened by the
                                        // number is still open. A label closes it and clears the
                                        // flag. Without a label the conclusion text stays bold and
                                        // is closed below. Example:
                                        // "<b>1.&nbsp;Label:&nbsp;</b>text" versus
                                        // "<b>1.&nbsp;text</b>".
                                        bool firstNumber = srexchange.PPSettings.NumberedConclusions;
                                        if (srexchange.PPSettings.NumberedConclusions)
                                        {
                                            script_sec.Append("<b>" + cnt + ".&nbsp;");
                                        }

                                        string rptT = String.Empty;
                                        if (sen.linkedEntry != null)
                                        {
                                            // A label comes from the entry's menuString when
                                            // labels are on for everything, or when this entry id
                                            // is in showConclLabels. Example: "Impression" becomes
                                            // "Impression:&nbsp;", while a label already ending in
                                            // ":" gets nothing added.
                                            if (_conclusion_Label ||
                                                (showConclLabels != null && showConclLabels.Contains(sen.linkedEntry.entryID)))
                                            {
                                                rptT = processText(sen.linkedEntry.menuString);
                                                if (!rptT.EndsWith(":"))
                                                {
                                                    rptT += ":&nbsp;";
                                                }

                                                if (!firstNumber)
                                                {
                                                    rptT = "<b>" + rptT;
                                                }
                                                rptT += "</b>";

                                                script_sec.Append(rptT);
                                                firstNumber = false;
                                            }
                                        }

                                        rptT = Report.processTextTail(processText(sen.text), true);

                                        script_sec.Append(rptT);
                                        if (firstNumber)
                                        {
                                            script_sec.Append("</b>");
                                        }
                                        // The separator is skipped after the last child, found by
                                        // reference comparison. Numbered, full-break or simple
                                        // conclusions use lineBreak; all others use a space.
                                        if (sen != grp.subReports.Last())
                                        {
                                            if (srexchange.PPSettings.NumberedConclusions || srexchange.PPSettings.fullLineBreaks || srexchange.PPSettings.SimpleConclusions)
                                                script_sec.Append(lineBreak);
                                            else
                                                script_sec.Append(space);
                                        }

                                    }
                                    script_sec.Append("</li>");
                                }
                                else if (grp.reportParent.tabifySection)
                                {
                                    // The open list is closed before the table and reopened after
                                    // it, so the closing "</ul>" at the end of this branch still
                                    // balances.
                                    script_sec.Append("</ul></pre>");
                                    try
                                    {
                                        StringBuilder entryt = EntryAndChildText(grp, 0);

                                        // The group section is used when present; otherwise the
                                        // linked group's rptSection is used.
                                        RptSection rsTmp = grp.linkedGroup.rptSection;
                                        if (grp.linkedGroup.groupSection != null)
                                            rsTmp = grp.linkedGroup.groupSection;
                                        if (rsTmp != null)
                                        {
                                            // Get the first occurrence of multiple occurrences of the same finding, this is enough for the UI
                                            // The report section (not as in SR Schema) can have more than one finding section               
                                            TabifyFindingsInfo tfi = srexchange.tabifyFindings.FirstOrDefault(tf => tf.findingSection == rsTmp.section);

                                            // A null tfi makes ConvertToTable return an empty
                                            // builder, so the table text is dropped.
                                            if (rsTmp.secType != RptSection.SectType.Clinical && srexchange.SPSettings.obFlatMode)
                                            {
                                                entryt = ReportTabifiedConvertToTable(script_sec, tfi, grp);
                                            }
                                            else
                                                entryt = ConvertToTable(entryt, tfi);
                                        }

                                        // Any exception skips this append, leaving only the
                                        // closing and reopening list tags.
                                        script_sec.Append(entryt.ToString());
                                    }
                                    catch
                                    {
                                    }
                                    script_sec.Append("<ul class='ulist'>");
                                }
                                else
                                {
                                    // Without fullLineBreaks all children share one item separated
                                    // by spaces. With it, each child gets its own item.
                                    if (!srexchange.PPSettings.fullLineBreaks)
                                    {
                                        script_sec.Append("<li>");
                                    }

                                    foreach (var sen in grp.subReports)
                                    {
                                        string rptT = Report.processTextTail(processText(sen.text), true);
                                        if (srexchange.PPSettings.fullLineBreaks)
                                        {
                                            script_sec.Append("<li class='list'>");
                                            script_sec.Append(rptT);
                                            script_sec.Append("</li>");
                                        }
                                        else
                                        {
                                            script_sec.Append(rptT);
                                            script_sec.Append(space);
                                        }
                                    }

                                    if (!srexchange.PPSettings.fullLineBreaks)
                                    {
                                        script_sec.Append("</li>");
                                    }
                                }
                                script_sec.Append("</ul>");
                            }
                        }

                    }
                }
            }
            // The whole section is replaced in the page with the built markup.
            webBrowserInvoke("updateSection", new object[] { sectionid, script_sec.ToString() });
            return script_sec;
        }

        /// <summary>
        /// Renders a report and its descendants depth-first as indented inline text. Disabled
        /// reports return an empty builder, and their children are not visited.
        /// </summary>
        StringBuilder multiLevelPrint(Report topLevel, int iLevel = 0)
        {
            StringBuilder sb = new StringBuilder();
            if (!topLevel.rptEnabled)
            {
                return sb;
            }
            bool header = false;
            string what = string.Empty;
            if (srexchange.PPSettings.MultiLevelGroupPrint && topLevel.linkedGroup != null)
            {
                header = true;
                // When group printing is on, a grouped report shows its group's menu string as a
                // bold header instead of its own text.
                what = topLevel.linkedGroup.menuString;
            }
            else
            {
                what = topLevel.text;
            }

            string sentence = Report.processTextTail(processText(what), false);

            // A sentence ending in ":" is also treated as a header.
            if (sentence.TrimEnd().EndsWith(":")) //cannot do bold because rename
                header = true;

            if (header)
            {
                //to avoid duplicate rendering for MMR groups
                if (topLevel.linkedGroup != null && topLevel.sentenceType == Report.SentenceType.MMR)
                {
                    // An MMR group with no children prints nothing at all.
                    if (topLevel.subReports == null || topLevel.subReports.Count == 0)
                    {
                        return sb;
                    }
                }

                sentence = "<b>" + sentence + "</b>";// detect a title

                // Nested headers start on a new line, while the top-level header does not.
                if (iLevel > 0)
                {
                    sentence = lineBreak + sentence;
                }

                if (srexchange.PPSettings.MultiLevelGroupPrint && topLevel.linkedGroup != null)
                    sentence += lineBreak;
            }
            if (!srexchange.PPSettings.MultiLevelCompact)
            {
                // Indentation is iLevel + 1 doubleSpace units. Example: level 2 gets three.
                for (int i = 0; i <= iLevel; i++)
                {
                    sb.Append(doubleSpace);
                }
            }

            sb.Append(sentence);
            // At this point the builder holds only the indent and the sentence, so this collapses
            // doubled "<br>" pairs in this report's own text.
            sb = sb.Replace("<br><br>", lineBreak);

            if (topLevel.subReports != null && topLevel.subReports.Count > 0)
            {
                foreach (var r in topLevel.subReports.OrderBy(rp => rp.linkedRptBase.ID()))
                {
                    string subB = multiLevelPrint(r, iLevel + 1).ToString();

                    // When the parent text does not end in a line break, the child's indentation
                    // is stripped and a single space is added, so the child continues on the same
                    // line.
                    if (!sb.ToString().EndsWith(lineBreak))
                    {
                        while (subB.StartsWith(doubleSpace))
                            subB = subB.Substring(doubleSpace.Length);

                        if (!sb.ToString().EndsWith(space))
                            subB = space + subB;
                    }

                    sb.Append(subB);
                }
            }
            return sb;
        }

        StringBuilder ConvertToTable(StringBuilder multiLevel, TabifyFindingsInfo tfi)
        {
            // A null tfi yields an empty builder.
            StringBuilder sb = new StringBuilder();
            if (tfi == null)
                return sb;

            // sepStrTable splits the text into separate tables, and sepStrEntry splits each table
            // into cells. These are the separators that EntryAndChildText writes.
            string[] delimiterST = new string[] { sepStrEntry };

            string[] delimiterSTrows = new string[] { sepStrTable };

            string multiS = multiLevel.ToString();
            var arrayL = new List<string>();
            // Empty pieces are removed, so consecutive separators do not create empty tables or
            // cells.
            arrayL.AddRange(multiS.Split(delimiterSTrows, StringSplitOptions.RemoveEmptyEntries).ToArray());

            // srMode above 1 uses tfi's row and cell classes. srMode 2 then overrides the cell
            // class here and the table class below.
            string rowStart = srMode > 1 ? "<tr class='" + tfi.rowClassEven + "'>" : tableRowStart;
            string rowStartOdd = srMode > 1 ? "<tr class='" + tfi.rowClassOdd + "'>" : tableRowStart;
            string cellStart = srMode > 1 ? "<td class='tabify-td-" + tfi.columnCount.ToString() + "'>" : tableCellStart;

            if (srMode == 2)
                cellStart = "<td class='tabify-td'>";

            // The row counter is not reset per table, so the even and odd row classes alternate
            // across all tables.
            int irowcount = 0;
            foreach (var s in arrayL)
            {
                List<string> subLine = new List<string>();
                subLine.AddRange(s.Split(delimiterST, StringSplitOptions.RemoveEmptyEntries).ToArray());
                int j = 0;

                if (srMode == 2)
                {
                    sb.Append("<table class='tabify'>");
                }
                else
                    sb.Append("<table class='" + tfi.tableClass + "'>");

                foreach (var ss in subLine)
                {
                    // A row opens every columnCount cells and closes once it holds columnCount
                    // cells.
                    if (j % tfi.columnCount == 0)
                    {
                        if (irowcount % 2 == 0)
                        {
                            sb.Append(rowStart);
                        }
                        else
                        {
                            sb.Append(rowStartOdd);
                        }
                        irowcount++;
                    }
                    sb.Append(cellStart); sb.Append(ss); sb.Append(tableCellEnd);

                    j++;
                    if (j >= tfi.columnCount && j % tfi.columnCount == 0)
                    {
                        sb.Append(tableRowEnd);
                    }
                }
                // A partial last row is padded with tripleSpace cells. Example: columnCount 3 and
                // 5 cells give a full row, then 2 cells plus 3 - 5 % 3 = 1 filler.
                if (subLine.Count % tfi.columnCount > 0)
                {
                    int leftOver = tfi.columnCount - subLine.Count % tfi.columnCount;
                    for (int l = 0; l < leftOver; l++)
                    {
                        sb.Append(cellStart); sb.Append(tripleSpace); sb.Append(tableCellEnd);
                    }
                    sb.Append(tableRowEnd);

                }

                sb.Append("</table>");
            }
            return sb;
        }

        /// <summary>
        /// Flattens enabled descendants depth-first into one string for ConvertToTable. A disabled
        /// child is skipped together with all of its descendants. topLevel.subReports must be
        /// non-null, because it is enumerated without a check.
        /// </summary>
        StringBuilder EntryAndChildText(Report topLevel, int iLevel = 0)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var rp in topLevel.subReports.OrderBy(rpP => rpP.linkedRptBase.ID()))
            {
                if (rp.rptEnabled)
                {
                    string rpT = Report.processTextTail(processText(rp.text), true);
                    if (rpT.TrimEnd().EndsWith(":") || rp.linkedGroup != null)
                    {
                        // Headings ending in ":" and grouped children are shown in bold.
                        rpT = "<b>" + rpT + "</b>"; //rename is not bold now
                    }
                    sb.Append(rpT);
                    if (rp.subReports != null && rp.subReports.Count() > 0)
                    {
                        // Recursion happens only when children exist, which keeps deeper calls
                        // away from null lists.
                        var subText = EntryAndChildText(rp, iLevel + 1);
                        sb.Append(subText.ToString());
                    }

                    // Only a grouped child at the top level ends with the table separator, so each
                    // top-level group becomes its own table. Everything else ends with the cell
                    // separator.
                    if (rp.linkedGroup != null && iLevel == 0)
                        sb.Append(sepStrTable);
                    else
                        sb.Append(sepStrEntry);
                }
            }
            return sb;
        }


        public void ScrollSectionIntoView(string sectionid, RptSection sect)
        {
            // Does nothing until the preview has finished loading.
            if (!previewLoadCompleted || wbPreview == null)
            {
                return;
            }

            // Makes two attempts, because enumerating the document can throw while it is not
            // ready. A second failure is ignored.
            for (int tries = 0; tries < 2; tries++)
            {
                try
                {
                    foreach (mshtml.IHTMLElement elem in (wbPreview.Document as mshtml.IHTMLDocument2).all)
                    {
                        if (elem is mshtml.IHTMLDivElement || elem.tagName == "DIV")
                        {
                            if (elem.id != null && elem.id.Equals(sectionid))
                            {
                                // Scrolls the first DIV whose id matches, aligning it to the
                                // bottom of the view.
                                elem.scrollIntoView(false);
                                break;
                            }
                        }
                    }

                    // Returns after a full pass even when no element matched, so a missing id does
                    // not trigger the retry.
                    return;
                }
                catch (Exception)
                {
                    //perhaps the document is not ready
                }
            }
        }

        string processText(string text, bool processCRLF = true)
        {
            // Null or empty input yields an empty string before any spell-check or replacement
            // runs.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (_isSpellCheck)
            {
                // Spell-check highlighting runs before the character and token replacements.
                text = SpellCheckFunc.highlightSpellingCheck(text, igNoreList);
            }

            return processTextPub(text, processCRLF);
        }


        /// <summary>
        /// Static, so it can be used without a page instance, which means lineBreak must be a
        /// static member. It maps typographic quotes, ellipsis, dashes and similar characters to
        /// plain ASCII and expands placeholder tokens.
        /// </summary>
        public static string processTextPub(string text, bool processCRLF)
        {

            text = Regex.Replace(text, "[‘|’|‚]", "\'");
            text = Regex.Replace(text, "[“|”|„]", "\"");
            text = Regex.Replace(text, "…", "...");
            text = Regex.Replace(text, "[–|—]", "-");
            text = Regex.Replace(text, "ˆ", "^");
            // The regex form matches the actual character, while the string Replace on the next
            // line matches the literal backslash-u escape text.
            text = Regex.Replace(text, "\\u2039", "&lt;");
            text = text.Replace("\\u2039", "&lt;");
            text = Regex.Replace(text, "\\u203A", ">");
            text = text.Replace("\\u203A", "&gt;");
            text = Regex.Replace(text, "[˜|\u00A0]", " ");

            // Placeholder tokens are expanded into their characters or into lineBreak.
            text = text.Replace("$DASH$", " - ");
            text = text.Replace("{nl}", lineBreak);
            // The literal word "CRLF" is replaced even when processCRLF is false.
            text = text.Replace("CRLF", lineBreak);
            if (processCRLF)
            {
                // "\r\n" is replaced before "\n", so a Windows newline yields one break instead of
                // leaving a stray "\r".
                text = text.Replace("\r\n", lineBreak);
                text = text.Replace("\n", lineBreak);
            }
            text = text.Replace("{nl2}", lineBreak);

            text = text.Replace("$COLON$", ": ");
            text = text.Replace("$EQUAL$", "&equal;");
            text = text.Replace("$PRD$", ",");

            return text;
        }

        private void OutputSecondMMR(int entry1ID, Report entry, StringBuilder script_sec)
        {
            // The partner of a second MMR entry is the previous id padded to three digits.
            // Example: 42 gives "041".
            string firstPairEntryID = string.Format("{0:D3}", entry1ID - 1);
            var sect = srexchange.rptSections.FirstOrDefault(rptS => rptS.menuString == entry.linkedEntry.rptGroup.sectionMenuString);
            // If no section matches the group's section menu string, nothing is written.
            if (sect == null)
                return;

            var pairEntry = sect.rptGroups.SelectMany(grp => grp.GetMyRptEntries()).Where(rptE => rptE.entryID == firstPairEntryID);
            // Takes the first matching entry, which can be null when no entry has that id.
            OutputEntryAsSecondInMMRPair(script_sec, pairEntry.FirstOrDefault(), entry);
        }

        /// <summary>
        /// Writes one table row per iteration. Consecutive MMR entries with ids n and n + 1 share a
        /// row. An entry marked as second in a pair is printed against its n - 1 partner.
        /// </summary>
        private void OutputMMRStyleSingleTable(List<Report> subReps, StringBuilder script_sec)
        {
            if (subReps == null)
                return;

            Report mmr;
            Report nextMmr = null;

            for (int i = 0; i < subReps.Count; i++)
            {
                mmr = subReps[i];

                script_sec.Append(tableRowStart);

                if (mmr.linkedEntry.entryType == RptEntry.EntryType.MMR) // for entryid
                {
                    if (subReps.Count > i + 1)
                    {
                        nextMmr = subReps[i + 1];
                        if (nextMmr.linkedEntry.entryType == RptEntry.EntryType.MMR)
                        {
                            // Entry ids are parsed as integers, so non-numeric ids make
                            // Int32.Parse throw.
                            int nowInt = Int32.Parse(mmr.linkedEntry.entryID);
                            int nextInt = Int32.Parse(nextMmr.linkedEntry.entryID);

                            // The second-in-pair test runs before the consecutive-id test, so a
                            // marked entry is never paired forward.
                            if (IsSecondWithinMMRPair(mmr.rptText)) //second in MMR pair printed earlier
                            {
                                OutputSecondMMR(nowInt, mmr, script_sec);
                            }
                            else if (nextInt == nowInt + 1)
                            {
                                OutputMMREntryAsTableCells(script_sec, mmr, nextMmr);
                                // Skips the partner, because it was already written in this row.
                                // Example: ids "007" and "008" share one row, while "007" and
                                // "009" get separate rows.
                                i++;
                            }
                            else
                                OutputMMREntryAsTableCells(script_sec, mmr);
                        }
                        else if (IsSecondWithinMMRPair(mmr.rptText)) //second in MMR pair printed earlier
                        {
                            int nowInt = Int32.Parse(mmr.linkedEntry.entryID);
                            OutputSecondMMR(nowInt, mmr, script_sec);
                        }
                        else
                            OutputMMREntryAsTableCells(script_sec, mmr);
                    }
                    else if (IsSecondWithinMMRPair(mmr.rptText)) //second in MMR pair printed earlier
                    {
                        int nowInt = Int32.Parse(mmr.linkedEntry.entryID);
                        OutputSecondMMR(nowInt, mmr, script_sec);
                    }
                    else if (mmr.linkedEntry.entryType == RptEntry.EntryType.MMR) // for entryid
                        OutputMMREntryAsTableCells(script_sec, mmr);
                    else
                        OutputNonMMREntry(script_sec, mmr);
                }
                else
                {
                    // Non-MMR entries are written through the same cell writer without a partner.
                    OutputMMREntryAsTableCells(script_sec, mmr); // without second entry
                }

                script_sec.Append(tableRowEnd);
            }
        }
    }
}
