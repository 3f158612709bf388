/*
 * Loads report and template files into the reading panel's two rich text boxes, builds a new
 * report header from study data, uploads finished reports, and refreshes the cached prior-report
 * lists afterwards. Loading fills RichTextHeader and RichTextControl from one file, then
 * SeperateRichTextControlContent cuts the text at a marker so the header keeps the part up to the
 * marker and the body keeps the rest. CreateTextFileHeader writes a fresh header and starting body
 * text instead of loading a file. After UploadReportToServer succeeds, SetPriorsAfterUpdateReport
 * records the report in m_ReportStudyResults and m_ReportResults and rebinds the priors drop-down.
 * These methods share form fields such as m_FileType, m_ReportSigned, m_ReportHeight and
 * m_DiagCodeOld.
 */
using Microsoft.Win32;
using MelbeMex.AppClass;
using MelbeMex.OrderCentric;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using static SyroTec.Utils.JalmetixQRC.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Media;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using File = System.IO.File;
using DrawingColor = System.Drawing.Color;
using DrawingPoint = System.Drawing.Point;
using WFHorizontalAlignment = System.Windows.Forms.HorizontalAlignment;
using WFRichTextBoxStreamType = System.Windows.Forms.RichTextBoxStreamType;
using WindowsWFToolStripItem = System.Windows.Forms.ToolStripItem;
using WindowsWFToolStripSeparator = System.Windows.Forms.ToolStripSeparator;
using WinFormsPictureBox = System.Windows.Forms.PictureBox;
using WinFormsRichTextBox = System.Windows.Forms.RichTextBox;
using WinFormsRichTextBoxStreamType = System.Windows.Forms.RichTextBoxStreamType;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Interaction logic for frmReadingPanel.xaml
    /// </summary>
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        #region Load file
        /// <summary>
        /// Returns true only when the file exists and every step completes. A missing file returns
        /// false without showing any message. Any exception is logged and also gives false.
        /// bTemplate selects between splitting a saved report across the two boxes and loading a
        /// template into one of them. FileDesc matters only for signed reports.
        /// </summary>
        internal bool LoadFileInRichTextBox(string sFileName, bool bTemplate, string FileDesc)
        {
            Logger.Instance.WriteToLogInformation("LoadFileInRichTextBox");
            try
            {
                // Both boxes are reset and their undo history cleared first, so a failed or
                // skipped load leaves them empty rather than holding the previous study's text.
                uc.RichTextHeader.Modified = false;
                uc.RichTextHeader.Clear();
                uc.RichTextHeader.ClearUndo();

                uc.RichTextControl.Modified = false;
                uc.RichTextControl.Clear();
                uc.RichTextControl.ClearUndo();

                // Formatting buttons are hidden for "TXT" before loading, so the toolbar matches
                // the content type even if the load later fails.
                ShowHideUCFormatBtn(m_FileType);

                string path = sFileName;
                if (File.Exists(path))
                {

                    // A saved report loads the same file into both boxes; the split below then
                    // trims each box down to its own part.
                    if (!bTemplate)
                    {
                        // Dispatcher.Invoke runs synchronously, so both boxes are filled before
                        // the split below reads RichTextHeader.Text. Files of any type other than
                        // "RTF" are decoded as UTF-8 text.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (m_FileType.Equals("RTF"))
                            {
                                uc.RichTextHeader.LoadFile(path, WinFormsRichTextBoxStreamType.RichText);
                                uc.RichTextControl.LoadFile(path, WinFormsRichTextBoxStreamType.RichText);
                            }
                            else
                            {
                                byte[] data = File.ReadAllBytes(path);
                                uc.RichTextHeader.Text = System.Text.Encoding.UTF8.GetString(data);
                                uc.RichTextControl.Text = uc.RichTextHeader.Text;
                                ReSizeHeaderRichTextBox();
                            }
                        }, System.Windows.Threading.DispatcherPriority.Loaded);

                        // An unsigned report is split after its last star separator, falling back
                        // to star2 when star is absent.
                        if (!m_ReportSigned)
                        {
                            SeperateRichTextControlContent(star, star2);
                        }
                        else
                        {
                            // For a signed "Report", the split falls after the last "ADDENDUM:",
                            // so the header keeps all earlier text and only text after the label
                            // stays editable. Any other signed file leaves the body empty.
                            if (FileDesc.Equals("Report"))
                            {
                                SeperateRichTextControlContent("ADDENDUM:");
                            }
                            else
                            {
                                uc.RichTextControl.Clear();
                            }
                        }
                    }
                    else
                    {
                        // The first template load records the control height in m_ReportHeight.
                        // Later loads reuse it, and SeperateRichTextControlContent also uses it
                        // for positioning.
                        if (m_ReportHeight == 0)
                            m_ReportHeight = uc.Height;

                        uc.RichTextControl.Size = new System.Drawing.Size(uc.Width, m_ReportHeight);
                        // Templates are read as RTF unless the file type is "TXT". An unsigned
                        // template goes into the body; a signed one goes into the header.
                        WFRichTextBoxStreamType streamType = WinFormsRichTextBoxStreamType.RichText;
                        if (m_FileType.Equals("TXT"))
                            streamType = WinFormsRichTextBoxStreamType.PlainText;
                        if (!m_ReportSigned)
                        {
                            uc.RichTextControl.LoadFile(path, streamType);
                            ReadingPanelFunctions.ReplaceTextRichTextBox(uc.RichTextControl, hc);
                        }
                        else
                        {
                            uc.RichTextHeader.LoadFile(path, streamType);
                            ReadingPanelFunctions.ReplaceTextRichTextBox(uc.RichTextHeader, hc);
                            ReSizeHeaderRichTextBox();
                        }
                    }

                    uc.HasChanged = false;

                    // With diagnosis codes enabled, the existing code line is read back from the
                    // loaded body into m_DiagCodeOld.
                    if (m_reportsettings.bDiagCode)
                        FindExistingDiagCode();
                    // Equivalent to "unsigned, or FileDesc is Report". Sign, Batch and
                    // Sign-and-Next are enabled only when isAllowReportToBeSignedBasedOnText
                    // accepts the loaded text.
                    if (!m_ReportSigned || (m_ReportSigned && FileDesc.Equals("Report")))
                    {
                        if (!isAllowReportToBeSignedBasedOnText())
                        {
                            if (uc.ToolStripButtonSign.Enabled)
                                uc.ToolStripButtonSign.Enabled = false;

                            if (uc.ToolStripButtonBatch.Enabled)
                                uc.ToolStripButtonBatch.Enabled = false;

                            uc.SetKeyBoardtracking = true;
                        }
                        else
                        {
                            if (!uc.ToolStripButtonSign.Enabled)
                                uc.ToolStripButtonSign.Enabled = true;

                            if (!uc.ToolStripButtonBatch.Enabled)
                                uc.ToolStripButtonBatch.Enabled = true;
                        }

                        // Sign-and-Next always mirrors the Sign button, whichever branch ran.
                        uc.ToolStripButtonSignAndNext.Enabled = uc.ToolStripButtonSign.Enabled;
                    }
                    else
                    {
                        // For a signed non-Report file, the header length is stored in
                        // m_nonEditRichTextLength.
                        m_nonEditRichTextLength = uc.RichTextHeader.TextLength;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("LoadFileInRichTextBox failed", ex);
            }

            return false;
        }

        #endregion

        #region SeperateRichTextControlContent
        /// <summary>
        /// Example: header text "HDR\n***\nBody" with containStr "***" found at index 4 gives
        /// iHeaderContent 7. The header keeps Select(0, 8), which is "HDR\n***\n", and the body
        /// loses those same 8 characters, leaving "Body". The split therefore also takes the single
        /// character that follows the marker. With an empty header, no split is done and lblRight
        /// shows the amend-report string.
        /// </summary>
        private void SeperateRichTextControlContent(string containStr,string OtherStr="")
        {
            Logger.Instance.WriteToLogInformation("SeperateRichTextControlContent");
            string strText = uc.RichTextHeader.Text;
            if (strText != null && strText != "")
            {
                int iLength = strText.Length;

                // LastIndexOf means the split uses the final occurrence. An earlier marker inside
                // the kept header text is not split on.
                int iHeaderContent = strText.LastIndexOf(containStr);
                if(iHeaderContent==-1)
                {
                    // OtherStr is searched only when containStr is missing. Its end position is
                    // computed the same way as for containStr.
                    iHeaderContent = strText.LastIndexOf(OtherStr) + OtherStr.Length;
                }
                else
                {
                    iHeaderContent = strText.LastIndexOf(containStr) + containStr.Length;
                }
                // The kept prefix is copied out and the header is rebuilt from it alone, so
                // everything after the split point leaves the header.
                uc.RichTextHeader.Select(0, iHeaderContent + 1);
                string strTemp = uc.RichTextHeader.SelectedText;
                uc.RichTextHeader.Select(iHeaderContent + 1, strText.Length);
                uc.RichTextHeader.Clear();
                uc.RichTextHeader.AppendText(strTemp);
                uc.RichTextHeader.Select(0, 0);


                // The body holds the same full text, so deleting the same prefix length leaves
                // only the part after the split.
                uc.RichTextControl.Select(0, iHeaderContent + 1);
                uc.RichTextControl.SelectedText = string.Empty;

                // A single trailing newline at the very end of the body is removed; a newline
                // elsewhere is left alone.
                int iContentSectionPos = uc.RichTextControl.Text.LastIndexOf("\n");
                if (iContentSectionPos == uc.RichTextControl.Text.Length - 1)
                {
                    uc.RichTextControl.Select(iContentSectionPos, 1);
                    uc.RichTextControl.SelectedText = string.Empty;
                }
                // Centering selects the first sInstitute.Length characters, which covers the
                // institute name when the header starts with it.
                if (m_reportsettings.bInstitute)
                {
                    if (!string.IsNullOrEmpty(m_reportsettings.sInstitute))
                    {
                        if (strTemp.Contains(m_reportsettings.sInstitute))
                        {
                            uc.RichTextHeader.Select(0, m_reportsettings.sInstitute.Length);
                            uc.RichTextHeader.SelectionAlignment = WFHorizontalAlignment.Center;
                        }
                    }
                }

                // The body is repositioned only once a report height has been recorded by an
                // earlier template load.
                if (m_ReportHeight > 0)
                    AdjustRichTextControlPosition(m_ReportHeight);

                // m_RichtextControlOriText is appended after the split, so it follows whatever
                // body text survived.
                uc.RichTextControl.AppendText(m_RichtextControlOriText);
                
            }
            else
            {
                // An empty header means no split could be made; this label tells the user instead.
                lblRight.Content = Functions.GetString("resAmendreport");
            }
            // Focus goes to the body in both branches.
            uc.RichTextControl.Focus();
        }
        #endregion

        #region ShowHideUCFormatBtn
        /// <summary>
        /// The font button is always shown. Alignment, style, indent, bullet buttons and their
        /// separators are hidden only for exactly "TXT"; any other value, including "RTF", shows
        /// them.
        /// </summary>
        void ShowHideUCFormatBtn(string sFileType)
        {
            Logger.Instance.WriteToLogInformation("ShowHideUCFormatBtn");
            bool bShow = !sFileType.Equals("TXT");
            uc.tbrFont.Visible = true;
            uc.tbrLeft.Visible = bShow;
            uc.tbrCenter.Visible = bShow;
            uc.tbrRight.Visible = bShow;
            uc.tbrBold.Visible = bShow;
            uc.tbrItalic.Visible = bShow;
            uc.tbrUnderline.Visible = bShow;
            uc.ToolStripSeparator4.Visible = bShow;
            uc.ToolStripSeparator2.Visible = bShow;
            uc.ToolStripSeparator1.Visible = bShow;
            uc.tbrRemoveIndent.Visible = bShow;
            uc.tbrIndent.Visible = bShow;
            uc.tbrBullet.Visible = bShow;

        }
        #endregion

        #region CreateTextFileHeader
        /// <summary>
        /// Builds the header text for a new report instead of loading one, then seeds the body with
        /// optional study description, reason and notes lines. It then moves the caret to the end
        /// of the body and may move the study out of its unread status.
        /// </summary>
        private void CreateTextFileHeader()
        {
            Logger.Instance.WriteToLogInformation("CreateTextFileHeader");
            ShowHideUCFormatBtn(m_reportsettings.bTXT ? "TXT" : "RTF");
            StringBuilder sbTemp = new StringBuilder();
            StringBuilder sbDoc = new StringBuilder();

            // The institute line is followed by a blank line only when the name is non-empty.
            if (m_reportsettings.bInstitute)
            {
                sbTemp.Append(m_reportsettings.sInstitute);
                if (sbTemp.Length > 0)
                {
                    sbDoc.Append(sbTemp.ToString());
                    sbDoc.Append("\n");
                    sbDoc.Append("\n");
                }
            }

            // Patient fields and study fields each form one line, and every line is followed by a
            // star2 separator line.
            sbDoc.Append("Patient Name: ");
            sbDoc.Append(hc.Fullname);
            sbDoc.Append(space);
            sbDoc.Append("MRN: ");
            sbDoc.Append(hc.MRN);
            sbDoc.Append(space);
            sbDoc.Append("DOB: ");
            sbDoc.Append(hc.DOB);
            sbDoc.Append(space);
            sbDoc.Append("Sex: ");
            sbDoc.Append(hc.Sex);
            sbDoc.Append("\n");
            sbDoc.Append(star2);
            sbDoc.Append("\n");

            sbDoc.Append("Status: Unverified");
            sbDoc.Append(space);
            sbDoc.Append("Acc: ");
            sbDoc.Append(hc.Accession);
            sbDoc.Append(space);
            sbDoc.Append("Exam Date: ");
            sbDoc.Append(hc.StudyDate);
            sbDoc.Append(space);
            sbDoc.Append("Ref Phy: ");
            sbDoc.Append(hc.ReferMD);
            sbDoc.Append(space);
            sbDoc.Append("Images: ");
            sbDoc.Append(hc.Images);
            sbDoc.Append("\n");
            sbDoc.Append(star2);
            sbDoc.Append("\n");

            // The user-profile setting takes precedence; codes from the order are used only when
            // it is off.
            if (m_reportsettings.bDiagCode && m_reportsettings.bDiagCodeUserProfile)
            {
                string sCodeAll = getDiagCode();
                
                sbDoc.Append(sDiagCode);
                sbDoc.Append(DiagCode.Text == "" ? "" : sCodeAll);
                sbDoc.Append("\n");

                // m_DiagCodeOld is set to exactly the text written to the header here, label
                // included.
                m_DiagCodeOld = sDiagCode + (DiagCode.Text == "" ? "" : sCodeAll);
            }
            else if(m_reportsettings.bDiagCode && m_reportsettings.bDiagCodeOrder)
            {
                // The order is looked up by study UID and owner. Each '|'-separated code is
                // written on its own line as "code - description". Any failure in the lookup is
                // swallowed, and the header is built without codes.
                if(!string.IsNullOrEmpty(hc.order))
                {
                    string sWhere = "StudyInstanceUID = " + Functions.AddQuote(hc.UID) + " AND OWNER = " + Functions.AddQuote(hc.Owner);
                    try
                    {
                        MelbeMex.OrderCentric.Order oOrder = MelbeMex.OrderCentric.OrdersData.GetOrder(sWhere);
                        if (oOrder != null && !string.IsNullOrEmpty(oOrder.IcdCodes))
                        {
                            string[] ICD9s = oOrder.IcdCodes.Split('|');
                            string sDesc = "";
                            foreach (string ICD9 in ICD9s)
                            {
                                sDesc = MelbeMex.OrderCentric.OrdersData.GetICD9DescByCode(ICD9);
                                sbDoc.AppendLine(ICD9 + " - " + sDesc);
                            }
                        }
                    }
                    catch { }
                        
                }
            }

            // The built text is appended, not assigned, so anything already in the header stays in
            // front of it.
            uc.RichTextHeader.AppendText(sbDoc.ToString());

            // The first sInstitute.Length characters are centered. That is the institute line when
            // it was written first above.
            if (m_reportsettings.bInstitute)
            {
                uc.RichTextHeader.Select(0, m_reportsettings.sInstitute.Length);
                uc.RichTextHeader.SelectionAlignment = WFHorizontalAlignment.Center;
            }
            uc.RichTextControl.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;

            // Study Desc
            if (m_reportsettings.bStudyDesc && !string.IsNullOrEmpty(m_reportsettings.sStudyDesc + space + hc.DESC))
            {
                // This assignment replaces the body text, so the description starts the body; the
                // reason and notes that follow are appended.
                uc.RichTextControl.Text = m_reportsettings.sStudyDesc + space + hc.DESC;
                uc.RichTextControl.Text += "\n";
            }

            // Reason
            if (m_reportsettings.bReason && !string.IsNullOrEmpty(hc.Reason))
            {
                // The reason line is added only when the setting is on and the reason is
                // non-empty.
                uc.RichTextControl.Text += "Reason: " + hc.Reason;
                uc.RichTextControl.Text += "\n";
            }

            // Notes
            if (m_reportsettings.bNotes && !string.IsNullOrEmpty(m_reportsettings.sNotes))
            {
                // Token matching uses a lower-case copy, but text is cut from the original
                // setting. The first matching branch wins, in the order clinical history, $notes$,
                // $location$, $diagnosis$, $priority$.
                string sLowerCaseNote = m_reportsettings.sNotes.ToLower();
                if (sLowerCaseNote.Contains("clinical history"))
                {
                    uc.RichTextControl.Text += m_reportsettings.sNotes;
                    string sNote2 = hc.Note2;
                    // Without private-note support, Note1 is cut at its first "[" and put in front
                    // of Note2. With it, only Note2 is cut at its first "[". A "[" at index 0 cuts
                    // nothing, because the check is > 0. Example: Note1 "Pain [int]" becomes "Pain
                    // ".
                    if (!m_SupportPrivateNotes)
                    {
                        string sNote1 = hc.Note1;
                        int is1Nonpublic = sNote1.IndexOf("[");
                        if (is1Nonpublic > 0)
                            sNote1 = sNote1.Substring(0, is1Nonpublic);

                        sNote2 = sNote1 + sNote2;
                    }
                    else
                    {
                        int is2Nonpublic = sNote2.IndexOf("[");
                        if (is2Nonpublic > 0)
                            sNote2 = sNote2.Substring(0, is2Nonpublic);
                    }
                    uc.RichTextControl.Text += " " + sNote2;
                }
                else if (sLowerCaseNote.Contains("$notes$"))
                {
                    string sNote2 = hc.Note2;
                    if(!m_SupportPrivateNotes)
                    {
                        string sNote1 = hc.Note1;
                        int is1Nonpublic = sNote1.IndexOf("[");
                        if (is1Nonpublic > 0)
                            sNote1 = sNote1.Substring(0, is1Nonpublic);

                        sNote2 = sNote1 + sNote2;
                    }    
                    else
                    {
                        int is2Nonpublic = sNote2.IndexOf("[");
                        if (is2Nonpublic > 0)
                            sNote2 = sNote2.Substring(0, is2Nonpublic);
                    }
                    // Substring(7) drops the length of "$notes$", and the token branches below
                    // drop their own token lengths. When the setting starts with its token,
                    // "$location$Site:" gives "Site: " followed by the location.
                    uc.RichTextControl.Text += m_reportsettings.sNotes.Substring(7) + " " + sNote2;
                }
                else if (sLowerCaseNote.Contains("$location$"))
                    uc.RichTextControl.Text += m_reportsettings.sNotes.Substring("$location$".Length) + " " + hc.Location;
                else if (sLowerCaseNote.Contains("$diagnosis$"))
                    uc.RichTextControl.Text += m_reportsettings.sNotes.Substring("$diagnosis$".Length) + " " + hc.Diagnosis;
                else if (sLowerCaseNote.Contains("$priority$"))
                    uc.RichTextControl.Text += m_reportsettings.sNotes.Substring("$priority$".Length) + " " + hc.Priority;

                uc.RichTextControl.Text += "\n";
            }

            // The caret is placed at the end of the body and scrolled into view so typing
            // continues after the seeded text.
            uc.RichTextControl.Focus();
            uc.RichTextControl.SelectionStart = uc.RichTextControl.Text.Length;
            uc.RichTextControl.SelectionLength = 0;
            uc.RichTextControl.ScrollToCaret();

            // The report is marked unsaved, and the study's status before any change is kept in
            // savedActionStatus.
            m_CurrentReportSaved = false;
            savedActionStatus = hc.StatusID;
            // When UnReadStatus accepts the saved status, the study's status fields are updated,
            // UpdateStudyStatus is sent with the remarks cleared, and GridWithConstFilterEvent is
            // raised if it has subscribers.
            if (SyroTec.Common.JalmetixDataTrans.UnReadStatus(savedActionStatus,true))
            {
                hc.StatusID = 1;
                hc.realstatus = SyroTec.Common.JalmetixDataTrans.GetStatusFromID(hc.StatusID);
                hc.Status = StatusDescription.Instance.allStatusText_Study[hc.realstatus];

                StudyStruct st = DataAdapter.ConvertAsPatientStudyStruct(hc);
                st.szRemarks = String.Empty;
                StudyCentricEvents.UpdateStudyStatus(st, 32);
                if (GridWithConstFilterEvent != null)
                    GridWithConstFilterEvent(hc);
            }

        }

        /// <summary>
        /// Maps each '|'-separated key in DiagCode.Text through diagCodeKV and rejoins the results
        /// with '|'. Example: "A|B" gives diagCodeKV["A"] + "|" + diagCodeKV["B"]. Empty text gives
        /// an empty string.
        /// </summary>
        private string getDiagCode()
        {
            Logger.Instance.WriteToLogInformation("getDiagCode");
            string sCode = string.Empty;
            string sCodeAll = DiagCode.Text;
            if (!string.IsNullOrEmpty(sCodeAll))
            {
                string[] splitCode = sCodeAll.Split('|');
               
                foreach (string k1 in splitCode)
                {
                    if (!String.IsNullOrEmpty(sCode))
                        sCode += "|";
                    sCode += diagCodeKV[k1];
                }
            }
            return sCode;
        }

        /// <summary>
        /// Finds the first occurrence of the sDiagCode label in the body and stores the label plus
        /// the rest of that line in m_DiagCodeOld. If the label is absent, nothing changes.
        /// </summary>
        private void FindExistingDiagCode()
        {
            Logger.Instance.WriteToLogInformation("FindExistingDiagCode");
            int index = uc.RichTextControl.Find(sDiagCode);
            if (index == -1)
                return;

            // At most 200 characters after the label are examined, and text is kept only up to the
            // first newline. A longer code line is therefore cut to 200 characters.
            uc.RichTextControl.Select(index + sDiagCode.Length, 200);
            if(uc.RichTextControl.SelectedText!="")
            {
                string diagCodeText = uc.RichTextControl.SelectedText;
                int i = diagCodeText.IndexOf("\n");
                m_DiagCodeOld = (i >= 0) ? (diagCodeText.Substring(0, i)) : diagCodeText;
            }
           

            // The label is put back in front, so m_DiagCodeOld has the same "label + codes" form
            // that CreateTextFileHeader produces.
            m_DiagCodeOld = sDiagCode + m_DiagCodeOld;

            uc.RichTextControl.Select(uc.RichTextControl.Text.Length, uc.RichTextControl.Text.Length);
        }

        #endregion

        #region Upload report to server
        /// <summary>
        /// Returns true only when the upload call returns exactly "Success". Every failure,
        /// including missing arguments, shows a dialog and returns false.
        /// </summary>
        private bool UploadReportToServer(string sFile, string RptDesc, string sReportName, bool bSign, DateTime signDate, string sObjectID)
        {
            Logger.Instance.WriteToLogInformation("UploadReportToServer");

            // A missing file path or report name stops before any header is built.
            if (String.IsNullOrEmpty(sFile) || String.IsNullOrEmpty(sReportName))
            {
                {
                    frmDialog dlg = new frmDialog(Functions.GetString(320), "", false, false, false, "OK", "", "");
                    dlg.ShowDialog();
                }
                return false;
            }
            // New report without description, it will be a standard report 
            if (RptDesc == "")
                RptDesc = "Report";

            // The object header describes the study and patient. An empty description has already
            // been replaced by "Report" at this point.
            calvavexPIF_OBJECTHEADER calvavexObj = new calvavexPIF_OBJECTHEADER();
            calvavexObj.szDescription = RptDesc;
            calvavexObj.iStudyDate = hc.iStudyDate;
            // The birth date is packed as a yyyyMMdd integer, for example 5 March 1980 becomes
            // 19800305. It is set only when DOB is non-empty.
            if (!string.IsNullOrEmpty(hc.DOB))
                calvavexObj.iBirthDate = Convert.ToInt32(hc.BirthDate.ToString("yyyyMMdd"));
            calvavexObj.szInstanceUID = hc.UID;
            calvavexObj.szOwner = hc.Owner;
            calvavexObj.szStudyID = hc.Examcode;
            calvavexObj.szPatientID = hc.MRN;
            calvavexObj.szPatientName = hc.Fullname;
            calvavexObj.bOverwrite = true;
            calvavexObj.dwNumEntries = 1;
            calvavexObj.dwObjectType = (uint)Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT;
            calvavexObj.dwVersion = 8;
            calvavexObj.iSuggestedNameBase = 2;

            // Only template uploads whose object ID contains ".22200" get the "ReportTemplates"
            // control name and an update tag chosen by m_allowSign.
            if (m_Template && sObjectID.Contains(".22200"))
            {
                calvavexObj.szControlFilename = "ReportTemplates";
                calvavexObj.Future = m_allowSign ? "TEMPLATE_UPDATE" : "TEMPLATE_NOTUPDATE";
            }
            else
            {
                calvavexObj.szControlFilename = "";
                calvavexObj.Future = "";
            }

            // dwFlags is chosen from iReportEnum: BLOB, PDFSTD, and all other values each get a
            // different constant.
            if (iReportEnum == SyroTec.Settings.settings.ReportEnum.BLOB)
                calvavexObj.dwFlags = (int)0x10000000;
            else if (iReportEnum == SyroTec.Settings.settings.ReportEnum.PDFSTD)
                calvavexObj.dwFlags = (int)0x08;
            else
                calvavexObj.dwFlags = (int)0x04;
            if (bSign)
            {
                // m_sTimeStamp is filled only when it is empty, so later signings keep the first
                // value. The header timestamp itself always comes from signDate converted to UTC.
                if (m_sTimeStamp == "")
                    m_sTimeStamp = Functions.GetTimeStampBracketFormat(signDate);

                calvavexObj.szSignedTimeStamp = Functions.GetTimeStampForPOBheader(signDate.ToUniversalTime());
                calvavexObj.szSignedBy = settings.Full_Name;
                calvavexObj.szSignedAccountID = settings.UserName;
            }
            else
            {
                calvavexObj.szSignedTimeStamp = "";
                calvavexObj.szSignedBy = "";
                calvavexObj.szSignedAccountID = "";
            }

            // The object ID is also used as the series instance UID.
            calvavexObj.szObjectID = sObjectID;
            calvavexObj.szSeriesInstanceUID = calvavexObj.szObjectID;

            // The creation date and time are UTC integers, for example 14:05:09 becomes 140509.
            DateTime reportDate = DateTime.UtcNow;
            calvavexObj.iCreatedDate = Convert.ToInt32(reportDate.ToString("yyyyMMdd"));
            calvavexObj.iCreatedTime = Convert.ToInt32(reportDate.ToString("HHmmss"));
            calvavexObj.szCreatedBy = m_reportsettings.PhysicianName;

            // A 256-space string is passed to the upload call as its error buffer.
            string sErrorReturn = new string(' ', 256);
            string sUploadReport = "";
            // Signing a template without m_allowSign goes through CreateStudyFileAsPDF. Every
            // other case uploads the file under the new name with zero image pointers.
            if (m_Template && !m_allowSign && bSign)
            {
                sUploadReport = SyroTec.Common.JalmetixQRCMsg.CreateStudyFileAsPDF(sFile, sReportName, ref calvavexObj);
            }
            else
            {                   
                IntPtr intPtrImageBuffer = IntPtr.Zero;
                IntPtr intPtrImageSize = IntPtr.Zero;
                sUploadReport = SyroTec.Common.JalmetixQRCMsg.UploadStudyFileWithNewName(sFile, sReportName, true,
                        hc.Owner, hc.UID, hc.iStudyDate, sErrorReturn, ref calvavexObj, intPtrImageBuffer, intPtrImageSize);
            }
            // An empty result is replaced by the formatted not-uploaded message for the report
            // name; any other non-success text is shown with an "Error:" prefix.
            if (sUploadReport.Equals("Success") == false)
            {
                {
                    if (String.IsNullOrEmpty(sUploadReport))
                    {
                        sUploadReport = String.Format(Functions.GetString(321), sReportName);
                    }
                    else
                    {
                        sUploadReport = "Error:" + sUploadReport;
                    }
                    frmDialog dlg = new frmDialog(sUploadReport, "", false, false, false, "OK", "", "");
                    dlg.ShowDialog();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates the in-memory report caches after an upload and refreshes the priors drop-down
        /// and its label. The whole update runs under lock(this).
        /// </summary>
        private void SetPriorsAfterUpdateReport(string sFile, string reportName, string FileType, string fileDesc, string sSignedAccountID, string signedTimeStamp, string signBy)
        {
            Logger.Instance.WriteToLogInformation("SetPriorsAfterUpdateReport");
            
            lock (this)
            {
                try
                {
                    ReportStudyClass priorStudy = null;
                    // The ReportStudyClass entry for this study key is created if missing and then
                    // overwritten with current values. Its status comes from the currentStatus
                    // selection, or "" when none is selected.
                    if (m_ReportStudyResults.ContainsKey(hc.StudyKey))
                    {
                        priorStudy = m_ReportStudyResults[hc.StudyKey];
                    }
                    else
                    {
                        priorStudy = new ReportStudyClass();
                        m_ReportStudyResults.Add(hc.StudyKey, priorStudy);
                    }

                    priorStudy.StudyKey = hc.StudyKey;
                    priorStudy.Owner = hc.Owner;
                    priorStudy.UID = hc.UID;
                    priorStudy.MRN = hc.MRN;
                    priorStudy.sModality = hc.Modality;
                    priorStudy.studyDate = hc.iStudyDate;
                    priorStudy.sNote1 = hc.Note1;
                    priorStudy.sNote2 = hc.Note2;
                    priorStudy.status = currentStatus.SelectedItem != null && currentStatus.SelectedItem.ToString()!="" ? MelbeMex.AppClass.Common.ConvertStatusToRealStatus(currentStatus.SelectedItem.ToString()) : "";
                    priorStudy.sRemarks = hc.Remarks;
                    priorStudy.accession = hc.Accession;
                    priorStudy.sStudyDesc = hc.DESC;
                    priorStudy.StudyDateTime = hc.StudyDate;
                    priorStudy.Fullname = hc.Fullname;
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("SetPriorsAfterUpdateReport", ex);
                    MessageBox.Show("SetPriorsAfterUpdateReport 4621");
                }

                bool bExist = false;
                // An empty description is stored as "Report", matching UploadReportToServer.
                if (string.IsNullOrEmpty(fileDesc))
                    fileDesc = "Report";
                string sOrder = "";
                try
                {
                    // Keys have the form "StudyKey|n". Only keys whose first part equals the
                    // current study key are examined.
                    foreach (string k in m_ReportResults.Keys)
                    {
                        string[] sRef = k.Split('|');
                        if (sRef[0].Equals(hc.StudyKey))
                        {
                            try
                            {
                                foreach (ReportClass PRef in m_ReportResults[k])
                                {
                                    // Names are compared without their last four characters, so
                                    // "R1.rtf" matches "R1.pdf". A matching entry is updated in
                                    // place, and only the first match in each array is changed.
                                    if (PRef != null &&
                                        PRef.FileNameOnServer.Length > 4 && PRef.FileNameOnServer.Substring(0, PRef.FileNameOnServer.Length - 4).Equals(reportName.Substring(0, reportName.Length - 4)))
                                    {
                                        bExist = true;
                                        PRef.FileDesc = fileDesc;
                                        PRef.FileName = sFile;
                                        PRef.StudyParameters = hc.Owner + "~" + hc.iStudyDate.ToString() + "~" + hc.UID;
                                        PRef.FileType = FileType;
                                       
                                        PRef.FileNameOnServer = reportName;
                                        // Signature fields are overwritten only by non-empty
                                        // values, so an unsigned re-upload keeps an earlier
                                        // signature.
                                        if (!string.IsNullOrEmpty(sSignedAccountID))
                                            PRef.sSignedAccountID = sSignedAccountID;
                                        if (!string.IsNullOrEmpty(signedTimeStamp))
                                            PRef.sSignedTimeStamp = signedTimeStamp;
                                        if (!string.IsNullOrEmpty(signBy))
                                            PRef.sSignedBy = signBy;

                                        break;
                                    }
                                }
                                // sOrder tracks the highest n among this study's keys that hold at
                                // least one report with a server name. Any exception in this block
                                // resets sOrder to "", so a new entry would get suffix 0.
                                if (sRef.Length >= 2 && m_ReportResults[k].Any(r => r != null && !string.IsNullOrEmpty(r.FileNameOnServer)) && (sOrder == "" || Convert.ToInt32(sRef[1]) > Convert.ToInt32(sOrder)))
                                    sOrder = sRef[1];
                            }
                            catch
                            {
                                sOrder = "";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("SetPriorsAfterUpdateReport 4678", ex);
                    MessageBox.Show("SetPriorsAfterUpdateReport 4678");
                }

                if (!bExist)
                {
                    // When no existing entry matched, a one-element array is stored under the next
                    // index. Example: keys "K|0" and "K|2" give sOrder "2", so the new key is
                    // "K|3"; with no keys the key is "K|0". Any old value under that key is
                    // replaced.
                    string sKey = hc.StudyKey + (sOrder == "" ? "|0" : "|" + (Convert.ToInt32(sOrder) + 1).ToString());
                    ReportClass[] report = new ReportClass[1];
                    report[0] = new ReportClass();
                    report[0].FileName = sFile;
                    report[0].StudyParameters = hc.Owner + "~" + hc.iStudyDate.ToString() + "~" + hc.UID;
                    report[0].FileNameOnServer = reportName;
                    report[0].sSignedAccountID = sSignedAccountID;
                    report[0].sSignedTimeStamp = signedTimeStamp;
                    report[0].sSignedBy = signBy;
                    report[0].FileType = FileType;
                    report[0].FileDesc = fileDesc;
                    if (m_ReportResults.ContainsKey(sKey))
                        m_ReportResults.Remove(sKey);
                    m_ReportResults.Add(sKey, report);
                }
                // This display label is built from modality, formatted date, accession,
                // description, remarks and status. It is the key in both study maps, and each
                // map's value is the study key.
                string sMainItemKey = hc.Modality + " - " + Functions.GetDateTimeFormat(settings.DateFormatIndex, settings.TimeFormatIndex, hc.StudyDate, MelbeMex.AppClass.PCLayoutINI.Appearance.Instance.m_isMilitaryTime) + " [Acc:" + hc.Accession + "] " + (hc.DESC == "" ? "" : "-" + hc.DESC) + (hc.Remarks == "" ? "" : "-" + hc.Remarks) + "-" + MelbeMex.AppClass.Common.ConvertStatusToRealStatus(hc.Status);
                // A study already present under an older label is first removed by value, so each
                // study keeps one label. m_allstudy is skipped when null.
                if (m_allstudy != null)
                {
                    if (!m_allstudy.ContainsValue(hc.StudyKey))
                    {
                        if (m_allstudy.ContainsKey(sMainItemKey))
                        {
                            m_allstudy.Remove(sMainItemKey);
                        }
                        
                        m_allstudy.Add(sMainItemKey, hc.StudyKey);
                    }
                    else
                    {
                       string sContent = (string)m_allstudy.FindKeyByValue(hc.StudyKey);
                       m_allstudy.Remove(sContent);
                       if (m_allstudy.ContainsKey(sMainItemKey))
                       {
                           m_allstudy.Remove(sMainItemKey);
                       }
                       m_allstudy.Add(sMainItemKey, hc.StudyKey);
                    }
                }

                // m_selectedStudy gets the same treatment without a null check, so it must exist
                // before this call.
                if (!m_selectedStudy.ContainsValue(hc.StudyKey))
                {
                    if (m_selectedStudy.ContainsKey(sMainItemKey))
                        m_selectedStudy[sMainItemKey] = hc.StudyKey;
                    else
                        m_selectedStudy.Add(sMainItemKey, hc.StudyKey);
                }
                else
                {
                    string sContent = (string)m_selectedStudy.FindKeyByValue(hc.StudyKey);
                    m_selectedStudy.Remove(sContent);
                    m_selectedStudy.Add(sMainItemKey, hc.StudyKey);
                }

                // getReportForDisplay runs on the updated map. The matching carousel item and
                // timeline entry then have their no-report flags cleared.
                getReportForDisplay(m_selectedStudy);
                CarouselData cSelected = m_CarouselData.ToList().Find(x => x.StudyKey.Equals(hc.StudyKey));
                if (cSelected != null)
                {
                    cSelected.NoReport = false;
                    m_TimelineStudy[hc.StudyKey].bNoReportStudy = false;
                }
                // skipPriorsDropDownSelectionChanges is true while ItemsSource is cleared and
                // rebound to the map's keys, and it is reset afterwards.
                skipPriorsDropDownSelectionChanges = true;
                PriorsDropDown.ItemsSource = null;
                lock (m_selectedStudy)
                {
                    PriorsDropDown.ItemsSource = m_selectedStudy.Keys;
                }
                skipPriorsDropDownSelectionChanges = false;

                // footer , update the priors drop down
                 
                string firstShowOne = firstDisplayPriorItem(sMainItemKey);
                // firstDisplayPriorItem may choose another study's label instead of the current
                // one.
                PriorsDropDown.SelectedItem = firstShowOne;
                
                // The left label reads current report or related report, depending on whether this
                // label maps to the current study.
                if (m_selectedStudy[sMainItemKey].Equals(hc.StudyKey))
                    lblLeft.Content = Functions.GetString("resCurrpt");
                else
                    lblLeft.Content = Functions.GetString("resRelrpt");

                // The prior report pane is refreshed only when the drop-down has a selection.
                if (PriorsDropDown.SelectedIndex >= 0)
                    RefreshPriorReport(PriorsDropDown.SelectedItem.ToString(), false);
            }
        }

        #region last priors reports select & Timeline select to scroll to 1st priors report
        /// <summary>
        /// When bMostRecentPrior is set, returns the label of the first m_Report entry that belongs
        /// to another study and is signed, co-signed or addended. Otherwise, or when no such entry
        /// exists, the given label is returned unchanged.
        /// </summary>
        string firstDisplayPriorItem(string PriorContent)
        {
            Logger.Instance.WriteToLogInformation("firstDisplayPriorItem");
            if (MelbeMex.AppClass.PCLayoutINI.Report.Instance.bMostRecentPrior)
            {
                ReportForDisplay rfd = m_Report.FirstOrDefault(x => (x.uStatus == (uint)MelbeMex.AppClass.Common.StatusTypes.Signed ||
                                                                     x.uStatus == (uint)MelbeMex.AppClass.Common.StatusTypes.CoSigned ||
                                                                     x.uStatus == (uint)MelbeMex.AppClass.Common.StatusTypes.Addended)
                                                                    && !x.StudyKey.Equals(hc.StudyKey));
                if (rfd != null)
                    PriorContent = m_selectedStudy.FindKeyByValue(rfd.StudyKey);
            }
            return PriorContent;
        }
        #endregion
        #endregion

        #region Sign Report

        /// <summary>
        /// Joins the study remarks with the selected remark text, separated by a space.
        /// </summary>
        private string getRemarks()
        {
            Logger.Instance.WriteToLogInformation("getRemarks");
            string sRemarks = hc.Remarks;
            if (comboRemarks.SelectedItem!=null && !string.IsNullOrEmpty(comboRemarks.SelectedItem.ToString()))
                sRemarks += " " + comboRemarks.SelectedItem.ToString();
            // The result is capped at 64 characters. Example: 60 characters of remarks plus "
            // Urgent" makes 67, which is cut to the first 64.
            sRemarks = (sRemarks.Length > 64) ? sRemarks.Substring(0, 64) : sRemarks;
            return sRemarks;
        }

        #endregion
    }
}
