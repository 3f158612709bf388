/*
 * Bridges script running in a hosted web page and the preview page given to the constructor. Each
 * public method is meant to be called from the page and forwards to that preview page or its
 * srexchange object. Spell checking runs from the page marking a word, through a dialog, back into
 * ReplaceWord, which edits the report tree and then redraws the reports it changed. The
 * reading-panel actions first try to treat the preview page as an IReadingPreviewPage, and they do
 * nothing when it is not one or when inReadOnlyMode, which is set from outside, is true.
 */
using SyroTec.Utils;
using SRExchange;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;

namespace SyroTec.Common
{
    /// <summary>
    /// ComVisible exposes the public members to COM, which is how page script reaches them; the
    /// permission set demands full trust from callers.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ObjectForScriptingHelper
    {
        /// <summary>
        /// Set only by the constructor. Methods that dereference it directly throw if it is null,
        /// while the reading-panel methods just return, since an as-cast of null yields null.
        /// </summary>
        private IPreviewPage mExternalWPF;

        /// <summary>
        /// Set by the reading panel's preview while its report is read-only.
        /// </summary>
        public bool inReadOnlyMode;

        public ObjectForScriptingHelper(IPreviewPage w)
        {
            this.mExternalWPF = w;
        }

        /// <summary>
        /// Function that will be triggered by JavaScript Call
        /// </summary>
        public void ReturnLogoIndex(int logoindex)
        {
            // Stores the index in both the page and its exchange object so both hold the same
            // value; the index is not range-checked here.
            mExternalWPF._selectedLogo = logoindex;
            mExternalWPF.srexchange.selectedLogo = logoindex;
        }

        public bool IsReadOnlyMode()
        {
            return false;
        }

        /// <summary>
        /// Does nothing, not even setting the mode flags, when the exchange has no report list.
        /// Otherwise the flag is set on both objects before any section is redrawn, so the redraw
        /// sees the new mode.
        /// </summary>
        public void ProcessSpellCheck(bool start)
        {
            var r = mExternalWPF.srexchange.reports;
            if (r == null) return;

            mExternalWPF._isSpellCheck = start;
            mExternalWPF.srexchange.designerSpellCheckMode = start;
            foreach (Report rpt in r)
            {
                // Only reports with a known section type and at least one subreport are redrawn; a
                // null or empty subReports list or an unknown type skips the report.
                if (!(rpt.secType == RptSection.SectType.unknown || rpt.subReports == null || rpt.subReports.Count == 0))
                {
                    mExternalWPF.updateSection(rpt);
                }
            }
        }

        /// <summary>
        /// Opens the spelling dialog for the word the page marked; a word picked there is replaced
        /// throughout the report.
        /// </summary>
        public void Spell_Check(string badword)
        {
            // ReplaceWord is the callback the dialog calls with the found word and the chosen
            // word. The page is cast to DependencyObject to find its owning window, so a page that
            // is not a WPF element makes this cast throw.
            SyroTec.Common.SpellCheckFunc.SRICheckSpelling(badword, ReplaceWord, Window.GetWindow((DependencyObject)mExternalWPF));
        }

        /// <summary>
        /// Walks eligible reports, their subreports and those subreports' children, and searches
        /// linked entries, conclusion text and group free text. Matching is an ordinal,
        /// case-sensitive substring search, so replacing "teh" with "the" also turns "tehx" into
        /// "thex". Each changed top-level report is collected once and redrawn after the walk. An
        /// exception ends the walk with a message box and keeps the edits made so far.
        /// </summary>
        private void ReplaceWord(string findstring, string replacestring)
        {
            try
            {
                System.Collections.Generic.List<Report> lstobj = new System.Collections.Generic.List<Report>();
                var reportlist = mExternalWPF.srexchange.reports;
                if (reportlist == null) return;

                // Picking the word itself as the replacement marks it as ignored; the walk still
                // runs, but Replace leaves the text unchanged.
                if (findstring.Equals(replacestring))
                    mExternalWPF.igNoreList.Add(findstring);

                foreach (Report rpt in reportlist)
                {
                    if (!(rpt.secType == RptSection.SectType.unknown || rpt.subReports == null || rpt.subReports.Count == 0))
                    {
                        foreach (var subreport in rpt.subReports)
                        {
                            foreach (Report srpt in subreport.subReports)
                            {
                                if (srpt.linkedEntry != null)
                                {
                                    string rpttext = srpt.linkedEntry.rptText;
                                    // The input value of an information-section input box is
                                    // searched only when the entry's rptText lacks the word.
                                    if (rpttext.Contains(findstring))
                                    {
                                        srpt.linkedEntry.rptText = rpttext.Replace(findstring, replacestring);
                                        if (!lstobj.Contains(rpt))
                                            lstobj.Add(rpt);
                                    }
                                    else if (srpt.linkedEntry.controlType == RptEntry.ControlType.inputbox && rpt.secType == RptSection.SectType.information)
                                    {
                                        // info entry
                                        rpttext = srpt.linkedEntry.inputValue;
                                        if (rpttext.Contains(findstring))
                                        {
                                            srpt.linkedEntry.inputValue = rpttext.Replace(findstring, replacestring);
                                            if (!lstobj.Contains(rpt))
                                                lstobj.Add(rpt);
                                        }
                                    }
                                    // Sub-entries of selection-style entries are rewritten whether
                                    // or not they contain the word; the report is queued for
                                    // redraw only when it is a key in rptsecLookup.
                                    if ((srpt.linkedEntry.controlType == RptEntry.ControlType.multiselection || srpt.linkedEntry.controlType == RptEntry.ControlType.radiobutton || srpt.linkedEntry.controlType == RptEntry.ControlType.checkbox)
                                        && srpt.linkedEntry.rptSubEntries != null)
                                    {
                                        foreach (var rptSubEntry in srpt.linkedEntry.rptSubEntries)
                                        {
                                            rptSubEntry.rptText = rptSubEntry.rptText.Replace(findstring, replacestring);
                                            if (mExternalWPF.rptsecLookup.ContainsKey(rpt) && !lstobj.Contains(rpt))
                                                lstobj.Add(rpt);
                                        }
                                    }
                                }
                                else if (!string.IsNullOrEmpty(srpt.conclText))
                                {
                                    string rpttext = srpt.conclText;
                                    // Conclusion text is read only for entries without a linked
                                    // entry, and it is changed only when that child is itself a
                                    // conclusion section.
                                    if (rpttext.Contains(findstring) && srpt.secType == RptSection.SectType.conclusion)
                                    {
                                        rpttext = rpttext.Replace(findstring, replacestring);
                                        srpt.conclText = rpttext;
                                        if (!lstobj.Contains(rpt))
                                            lstobj.Add(rpt);
                                    }
                                }
                            }
                            // Group free text is checked once per subreport, after all of that
                            // subreport's children.
                            if (subreport.linkedGroup != null && !string.IsNullOrEmpty(subreport.linkedGroup.freeText))
                            {
                                string rpttext = subreport.linkedGroup.freeText;
                                if (rpttext.Contains(findstring))
                                {
                                    subreport.linkedGroup.freeText = rpttext.Replace(findstring, replacestring);
                                    if (!lstobj.Contains(rpt))
                                        lstobj.Add(rpt);
                                }
                            }
                        }
                    }
                }
                // Redrawing after the walk, not during it, refreshes each report once even when
                // several of its texts changed.
                if (lstobj.Count > 0)
                {
                    foreach (Report r in lstobj)
                    {
                        mExternalWPF.updateSection(r);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in SRI ReplaceWord:" + e.Message);
            }
        }

        /// <summary>
        /// The reading panel's preview only (the designer's page has no such links); nothing
        /// happens while its report is read-only.
        /// </summary>
        public void LaunchSection(string name)
        {
            // The as-cast yields null for a page that is not a reading preview, which turns this
            // action and the ones below into no-ops there.
            IReadingPreviewPage page = mExternalWPF as IReadingPreviewPage;
            if (page == null || inReadOnlyMode) return;
            page.LaunchSectionEx(name);
        }

        public void ConclusionText()
        {
            IReadingPreviewPage page = mExternalWPF as IReadingPreviewPage;
            if (page == null || inReadOnlyMode) return;
            page.ConclusionFreeText();
        }

        /// <summary>
        /// The text typed in CC box 1, 2 or 3.
        /// </summary>
        public void SetCC(int index, string value)
        {
            IReadingPreviewPage page = mExternalWPF as IReadingPreviewPage;
            if (page == null || inReadOnlyMode) return;
            // Indexes other than 1, 2 and 3 fall through without any change.
            switch (index)
            {
                case 1: page.CC1 = value; break;
                case 2: page.CC2 = value; break;
                case 3: page.CC3 = value; break;
            }
        }

        public void SignReport()
        {
            IReadingPreviewPage page = mExternalWPF as IReadingPreviewPage;
            if (page == null || inReadOnlyMode) return;
            page.SignReport();
        }

        public void CollapseSection()
        {
            IReadingPreviewPage page = mExternalWPF as IReadingPreviewPage;
            // Unlike the other reading-panel actions, collapsing still works while inReadOnlyMode
            // is true.
            if (page != null) page.collapseSection();
        }
    }
}
