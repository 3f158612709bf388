using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SyroTec.Common;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Report helpers of the reading panel that need no window.
    /// </summary>
    public static class ReadingPanelFunctions
    {
        /// <summary>
        /// A report counts as signed when it carries a sign time stamp and the account or the
        /// name of the one who signed it.
        /// </summary>
        public static bool isReportSigned(string sSignedBy, string sSignedAccountID, string sSignedTimeStamp)
        {
            return !string.IsNullOrEmpty(sSignedTimeStamp) && (!string.IsNullOrEmpty(sSignedAccountID) || !string.IsNullOrEmpty(sSignedBy));
        }

        /// <summary>
        /// A report was made from a template when its description is the description of one of the
        /// templates in the PDC file.
        /// </summary>
        public static bool isTemplateFromFileDesc(string fileDesc)
        {
            if (string.IsNullOrEmpty(fileDesc))
                return false;
            foreach (string type in new ReportTemplateType().ReportTypeTemplate)
            {
                if (new ReportTemplate(type).template.Values.Any(t => t.fileDesc.Equals(fileDesc)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The macros a template may hold, each replaced by the study's value.
        /// </summary>
        public static Dictionary<string, string> GetMacros(StudyClass hc)
        {
            return new Dictionary<string, string>
            {
                { "$PATIENTNAME$", hc.Fullname },
                { "$MRN$", hc.MRN },
                { "$DOB$", hc.DOB },
                { "$SEX$", hc.Sex },
                { "$ACC$", hc.Accession },
                { "$EXAMDATE$", hc.StudyDate },
                { "$REFPHY$", hc.ReferMD },
                { "$READPHY$", hc.ReadingMD },
                { "$DESC$", hc.DESC },
                { "$REASON$", hc.Reason },
                { "$LOCATION$", hc.Location },
                { "$DIAGNOSIS$", hc.Diagnosis },
                { "$PRIORITY$", hc.Priority }
            };
        }

        /// <summary>
        /// Replaces every macro of the template text (case-insensitive) by the study's value,
        /// keeping the formatting around it.
        /// </summary>
        public static void ReplaceTextRichTextBox(RichTextBox rtb, StudyClass hc)
        {
            foreach (KeyValuePair<string, string> macro in GetMacros(hc))
            {
                int index = rtb.Find(macro.Key, 0, RichTextBoxFinds.None);
                while (index >= 0)
                {
                    rtb.Select(index, macro.Key.Length);
                    rtb.SelectedText = macro.Value ?? string.Empty;
                    int next = index + (macro.Value ?? string.Empty).Length;
                    index = next < rtb.TextLength ? rtb.Find(macro.Key, next, RichTextBoxFinds.None) : -1;
                }
            }
        }

        /// <summary>
        /// Tells the user that the study is signed before its images were viewed.
        /// </summary>
        public static void ContinueWithUnread(string uid, string mrn, string desc, string studyDate, string accession)
        {
            SyroTec.Logger.Instance.WriteToLogInformation("ContinueWithUnread " + uid);
            frmDialog dlg = new frmDialog(Functions.GetString("resImagesNotViewed") + Environment.NewLine + mrn + "  " + accession + "  " + studyDate + "  " + desc,
                "", false, false, false, "OK", "", "");
            dlg.ShowDialog();
        }
    }
}
