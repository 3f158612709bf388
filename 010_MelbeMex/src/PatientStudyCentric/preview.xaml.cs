/*
 * Builds the preview HTML for single report sections and pushes it into the embedded browser.
 * updateSection takes any report node, walks it up to a section-level report and looks up that
 * report's section id in rptsecLookup. It then picks a renderer by section type: disabled sections
 * are cleared, addenda go to loadAddendumnSection, measurements go to the table, DB-driven, OB or
 * default renderers, GA and priors go to their wrappers, and everything else goes to
 * SetScriptForSection. loadAddendumnSection merges added and modified sub-reports with
 * GetAddModified, writes them with AddScripts and adds the comments and signature lines.
 * collapseSection toggles hideMeasurementTable and raises NotifyRptChanges.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using MelbeMex.PatientStudyCentric;
using SRExchange;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.AppClass;
using SyroTec;
using SyroTec.Common;


namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for preview.xaml
    /// </summary>
    public partial class previewpage : Page, IDisposable
    {
        /// <summary>
        /// If the addendumn section is not present, create one.
        /// </summary>
        /// <param name="sec"></param>
        /// <param name="sectionid"></param>
        /// <returns></returns>
        private StringBuilder loadAddendumnSection(Report sec, string sectionid)
        {
            // The builder is returned to the caller in every case, but without sub-reports it
            // holds only the title line and nothing is sent to the browser.
            StringBuilder tempString = new StringBuilder();
            
            // The section text serves as both the visible title and the anchor id.
            tempString.Append("<br><p class='title'>" + sec.text + ": <a id='" + sec.text + "' >");
                 
            tempString.Append("</a></p>");

            if (sec.subReports != null && sec.subReports.Count > 0)
            {
                tempString.Append(previewpage.lineBreak);
                // These are deferred queries, so each one is enumerated again by Count and again
                // by AddScripts.
                var added = sec.subReports.Where((x) => x.addendumOp == Report.AddendumOp.added);
                var mod = sec.subReports.Where((x) => x.addendumOp == Report.AddendumOp.modified);
                var delete = sec.subReports.Where((x) => x.addendumOp == Report.AddendumOp.deleted);
                // Added and modified reports are grouped by their owning section's text into one
                // merged header per section.
                var addModified = GetAddModified(added, mod);

                if (addModified != null && addModified.Count() > 0)
                {
                    tempString.Append("<b>Added/Modified: </b>");
                    tempString.Append(AddScripts(addModified));
                }

                if (delete != null && delete.Count() > 0)
                {
                    tempString.Append("<b>Deleted: </b>");
                    tempString.Append(AddScripts(delete));
                }
                //For Addendumn comments which stored in sub entry.
                RptSection sectobj = srexchange.rptAddendumSections.FirstOrDefault(x => x.report == sec);
                if (sectobj != null)
                {
                    RptGroup rptobj = sectobj.rptGroups.FirstOrDefault(x => x.menuString.Equals("Comments", StringComparison.CurrentCultureIgnoreCase));
                    if (rptobj != null && string.IsNullOrEmpty(rptobj.freeText) == false)
                    {
                        tempString.Append(previewpage.lineBreak);
                        tempString.Append("<b>Comments: </b>");
                        tempString.Append("<p>");
                        tempString.Append(processText(rptobj.freeText, true));
                        tempString.Append("</p>");
                    }
                }
                    // signed stays empty when there are no signed SRIs, and then no signature
                    // paragraph is written.
                    string signed = string.Empty;
                if (signedSRIs != null && signedSRIs.Count > 0)
                {
                    _isSpellCheck = false;

                    //Verify that the user did not change the addendumn on multiple save
                    //If the user is resaving a report with addendumn any number of times, ignore all other addendumn.
                    int sriAddSection = rptsecLookup.Keys.Count(k => k.secType == RptSection.SectType.addendum);

                    // sectionid must be "addendumn" followed by an integer, so "addendumn2" gives
                    // 2; any other form makes Substring or int.Parse throw.
                    var addSectionNumber = int.Parse(sectionid.Substring("addendumn".Length));

                    // Example: 5 signed SRIs and 3 addendum sections, so section 2 maps to index 1
                    // + 2 = 3 and section 1 maps to index 2. The earlier signatures belong to the
                    // main report. If there are fewer signed SRIs than addendum sections, the
                    // index can go negative and the signature is skipped.
                    var sriIndex = (addSectionNumber-1) + (signedSRIs.Count - sriAddSection);

                    // With split signing only the last addendum section shows both signers, each
                    // with its date when present, joined by " and ".
                    if (srexchange.SplitSignby == "1" && (addSectionNumber == sriAddSection))
                    {
                        if (!string.IsNullOrEmpty(srexchange.FirstSignedby))
                        {
                            signed = srexchange.FirstSignedby;
                            if (!string.IsNullOrEmpty(srexchange.firstsignedon))
                            {
                                signed = signed + " " + srexchange.firstsignedon;
                            }
                        }

                        if (!string.IsNullOrEmpty(srexchange.SecondSignedby))
                        {
                            if (!string.IsNullOrEmpty(signed))
                            {
                                signed += " and ";
                            }
                            signed += srexchange.SecondSignedby;
                            if (!string.IsNullOrEmpty(srexchange.secondsignedon))
                            {
                                signed = signed + " " + srexchange.secondsignedon;
                            }
                        }
                    }
                    else if (sriIndex >= 0)
                    {
                        string signedby = signedSRIs[sriIndex].szSignedBy;
                        // Brackets are stripped from the stored timestamp before
                        // getSignedTimeStamp formats it.
                        string SignedTimeStamp = signedSRIs[sriIndex].szSignedTimeStamp.Replace("[", "");
                        string SignedOn = getSignedTimeStamp(SignedTimeStamp);
                        if (!string.IsNullOrEmpty(signedby))
                        {
                            signed = signedby;
                        }
                        // If only the date is present, signed begins with a space.
                        if (!string.IsNullOrEmpty(SignedOn))
                        {
                            signed = signed + " " + SignedOn;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(signed))
                {
                    tempString.Append("<p>");
                    // The signature line starts with the localized prefix from the resPrevSignedBy
                    // resource.
                    tempString.Append(Functions.GetString("resPrevSignedBy"));
                    tempString.Append(signed);
                    tempString.Append("</p>");
                }
                tempString.Append("<p>*** End of Addendum ***</p>");
                // The browser-side updateSection function receives the section id and the full
                // HTML for that section.
                webBrowserInvoke("updateSection", new object[] { sectionid, tempString.ToString() });
            }
            return tempString;
        }

        /// <summary>
        /// Merge free text with added/modified reports.
        /// </summary>
        /// <param name="added"></param>
        /// <param name="modified"></param>
        /// <returns></returns>
        private List<Report> GetAddModified(IEnumerable<Report> added, IEnumerable<Report> modified)
        {
            // The result is never null; with no input it is an empty list.
            List<Report> rpts = new List<Report>();
            if (added == null && modified == null)
            {
                return rpts;
            }

            // Section names are collected from added first, then modified, so the output order
            // follows first appearance in that sequence.
            List<string> secs = new List<string>();
            if (added != null)
            {
                secs.AddRange(added.Select(x => x.rptSection.report.text).Distinct());
            }
            if (modified != null)
            {
                secs.AddRange(modified.Select(x => x.rptSection.report.text).Distinct());
            }

            secs = secs.Distinct().ToList();
            foreach (var sect in secs)
            {
                Report rptHeader = null;
                if (added != null)
                {
                    rptHeader = added.FirstOrDefault(x => x.rptSection.report.text == sect);
                }
                // Each name came from one of the two sets, so a header is found in added or,
                // failing that, in modified.
                if (rptHeader == null)
                {
                    rptHeader = modified.FirstOrDefault(x => x.rptSection.report.text == sect);
                }
                // The merged report copies the text and sentence type of the first matching
                // report. Its subReports list is filled right after PrepareSubReports, so that
                // call must leave it usable.
                Report mod = new Report(rptHeader.rptText, rptHeader.sentenceType);
                mod.PrepareSubReports();
                if (added != null)
                {
                    // Example: added A1 (Findings, 2 children) and modified M1 (Findings, 1 child)
                    // and M2 (Impression, 1 child) give Findings with 3 children, added first, and
                    // Impression with 1.
                    foreach (var addRpt in added.Where(x => x.rptSection.report.text == sect))
                    {
                        if (addRpt.subReports != null)
                        {
                            foreach (var child in addRpt.subReports)
                            {
                                mod.subReports.Add(child);
                            }
                        }
                    }
                }

                if (modified != null)
                {
                    foreach (var modRpt in modified.Where(x => x.rptSection.report.text == sect))
                    {
                        if (modRpt.subReports != null)
                        {
                            foreach (var child in modRpt.subReports)
                            {
                                mod.subReports.Add(child);
                            }
                        }
                    }
                }
                rpts.Add(mod);
            }
            return rpts;
        }
        /// <summary>
        /// Add JS to array for list
        /// </summary>
        /// <param name="grps"></param>
        /// <returns></returns>
        private string AddScripts(IEnumerable<Report> grps)
        {
            StringBuilder JS = new StringBuilder();
            if (grps == null)
            {
                return string.Empty;
            }
            foreach (var sectionheader in grps)
            {
                // Disabled headers are skipped entirely, whatever their children hold.
                if (sectionheader.subReports != null && sectionheader.rptEnabled)
                {
                    //For enabled subReports has valid text.
                    var subReports = sectionheader.subReports.Where(x => string.IsNullOrEmpty(x.text) == false);
                    if (subReports != null && subReports.Count() > 0)
                    {
                        JS.Append("<ul class='ulist'><li class='list'>");
                        // The label is the text after the first hyphen, so "Liver-Size" becomes
                        // "Size"; text without a hyphen is used whole.
                        int ind = sectionheader.text.IndexOf("-");
                        var headerText = ind >= 0 ? sectionheader.text.Substring(ind + 1) : sectionheader.text;
                        JS.Append("<b>" + headerText + ": </b><br>");
                        foreach (var sentence in sectionheader.subReports)
                        {
                            JS.Append(processText(sentence.text, true));
                            JS.Append(previewpage.lineBreak);
                        }
                        JS.Append("</li></ul>");
                    }
                }
            }
            return JS.ToString();
        }
        /// <summary>
        /// Redraws the preview section that owns rptBase. Entries and sub-entries resolve to their
        /// group, and a group resolves to its section's report, or to its groupSection's report
        /// when that report has a preview id. Nodes that resolve to nothing, or to a report without
        /// an id, are ignored.
        /// </summary>
        public void updateSection(RptBase rptBase)
        {
            Report r = null;
            if (rptBase is Report)
            {
                r = rptBase as Report;
            }
            else if (rptBase is RptSection)
            {
                r = (rptBase as RptSection).report;
            }
            else
            {
                RptGroup rptGrp = null;
                if (rptBase is RptGroup)
                {
                    rptGrp = rptBase as RptGroup;
                }
                if (rptBase is RptEntry)
                {
                    rptGrp = (rptBase as RptEntry).rptGroup;
                }
                else if (rptBase is RptSubEntry)
                {
                    rptGrp = (rptBase as RptSubEntry).rptEntry.rptGroup;
                }
                if (rptGrp == null)
                {
                    return;
                }
                r = rptGrp.rptSection.report;

                if (rptGrp.groupSection != null && rptsecLookup.ContainsKey(rptGrp.groupSection.report))
                {
                    r = rptGrp.groupSection.report;
                }
            }

            // Images and SRI count sections are never redrawn here.
            if (r == null || r.secType == RptSection.SectType.Images || r.secType == RptSection.SectType.SRICount)
            {
                return;
            }
            if (!rptsecLookup.ContainsKey(r))
            {
                return;
            }
            string sectionId = rptsecLookup[r];

            // A disabled report is cleared unless it is a measurement section or is linked to a
            // table.
            if ((!r.rptEnabled && r.secType != RptSection.SectType.measurment && r.linkedTable == null))
            {
                clearSection(sectionId);
                return;
            }

            // Addendumn
            if (r.secType == RptSection.SectType.addendum && PCLayoutINI.Report.Instance.bExplicitSRIAddendumn)
            {
                loadAddendumnSection(r, sectionId);
                return;
            }

            // Measurements
            if (r.secType == RptSection.SectType.measurment)
            {
                if (r.sentenceType == Report.SentenceType.table || r.linkedTable != null) // RPT table added by #SRExchangeTable
                {
                    // Only the first anchor tag recorded for a measurement name is kept in
                    // measurementTag.
                    string mTag = "<a id='" + r.text + "' href='#' onclick='todoclick(this.id); return false;' class='skipme'>[ " + r.text + "] </a>";

                    if (!measurementTag.ContainsKey(r.text))
                    {
                        measurementTag.Add(r.text, mTag);
                    }

                    string sect = sectionId;
                    IEnumerable<Report> reports = null;
                    if (srexchange.reportsTBL != null)
                    {
                        // The table report whose text matches the linked table name is preferred.
                        // Otherwise the first reportsTBL entry with a preview id sets the target
                        // section, and r itself is rendered there.
                        var report = srexchange.reportsTBL.FirstOrDefault(r1 => r.linkedTable != null && r1.text == r.linkedTable.tableName);
                        if(report != null)
                        {
                            reports = new List<Report> { report } ;
                        }
                        else
                        {
                            foreach (var rpt in srexchange.reportsTBL)
                            {
                                if (rptsecLookup.ContainsKey(rpt))
                                {
                                    reports = new List<Report> { r }.AsEnumerable();
                                    sect = rptsecLookup[rpt];
                                    break;
                                }
                            }
                        }
                    }

                    // If no table report is found, control falls through to the hidden-by-table
                    // check and the other measurement renderers.
                    if (!string.IsNullOrEmpty(sect) && reports != null)
                    {
                        SetScriptForRptTable(sect, reports, "");
                        return;
                    }
                }

                if (r.linkedRptBase != null && r.linkedRptBase.isHiddenByTable)
                {
                    return;
                }

                // A DB-driven measurements table takes priority over the OB biometry and default
                // renderers.
                if (!string.IsNullOrEmpty(srexchange.measurementsDBTable))
                {
                    SetScriptForSection_DBdrivenMeasurement(sectionId, r.text);
                    return;
                }
                
                // OB biometry rendering applies only in OB fetal mode to sections whose text
                // starts with "Biometry".
                if (srexchange.IsOBFetalMode() && r.text.StartsWith("Biometry", StringComparison.CurrentCultureIgnoreCase))
                {
                    SetScriptForSection_MeasurementOB(sectionId, r);
                    return;
                }

                SetScriptForSection_Measurement(r);
                return;
            }

            //Gestation age
            if (r.secType == RptSection.SectType.ga)
            {
                PrintGestationAgeWrapper(sectionId);
                return;
            }

            //Priors
            if (r.secType == RptSection.SectType.priors)
            {
                PrintPriorsWrapper(sectionId);
                return;
            }
            SetScriptForSection(sectionId, r);
        }

        /// <summary>
        /// Toggles the measurement table: showing it reloads the sections through loadSection, and
        /// hiding it removes the browser section "mtable".
        /// </summary>
        public void collapseSection()
        {
            if (hideMeasurementTable)
            {
                hideMeasurementTable = false;
                loadSection(false);
            }
            else
            {
                hideMeasurementTable = true;
                webBrowserInvoke("RemoveSection", new object[] { "mtable" });
            }

            // Listeners are notified after either branch so they see the new hideMeasurementTable
            // state.
            if (NotifyRptChanges != null)
            {
                NotifyRptChanges();
            }

        }
    }
}
