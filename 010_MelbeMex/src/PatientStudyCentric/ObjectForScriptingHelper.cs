using System.Runtime.InteropServices;
using System.Security.Permissions;
using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The preview page's window.external: the template's script calls these members back (logo
    /// choice, spell check, to-do and conclusion links, CC boxes, sign link, expand/collapse of the
    /// measurement table). While inReadOnlyMode is set the editing calls do nothing.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ObjectForScriptingHelper
    {
        private previewpage mExternalWPF;

        public bool inReadOnlyMode;

        public ObjectForScriptingHelper(previewpage w)
        {
            this.mExternalWPF = w;
        }

        public void ReturnLogoIndex(int logoindex)
        {
            mExternalWPF._selectedLogo = logoindex;
            mExternalWPF.srexchange.selectedLogo = logoindex;
        }

        /// <summary>
        /// Turns the spelling highlight on or off and redraws every section that has entries.
        /// </summary>
        public void ProcessSpellCheck(bool start)
        {
            var r = mExternalWPF.srexchange.reports;
            if (r == null) return;

            mExternalWPF._isSpellCheck = start;
            foreach (Report rpt in r)
            {
                if (rpt.subReports != null && rpt.subReports.Count > 0)
                {
                    mExternalWPF.updateSection(rpt);
                }
            }
        }

        public void LaunchSection(string name)
        {
            if (inReadOnlyMode) return;
            mExternalWPF.LaunchSectionEx(name);
        }

        public void ConclusionText()
        {
            if (inReadOnlyMode) return;
            mExternalWPF.ConclusionFreeText();
        }

        /// <summary>
        /// The text typed in CC box 1, 2 or 3.
        /// </summary>
        public void SetCC(int index, string value)
        {
            if (inReadOnlyMode) return;
            switch (index)
            {
                case 1: mExternalWPF.CC1 = value; break;
                case 2: mExternalWPF.CC2 = value; break;
                case 3: mExternalWPF.CC3 = value; break;
            }
        }

        public void SignReport()
        {
            if (inReadOnlyMode) return;
            mExternalWPF.SignReport();
        }

        public void CollapseSection()
        {
            mExternalWPF.collapseSection();
        }
    }
}
