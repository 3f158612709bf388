/*
 * A WinForms report editor: a fixed-height header box, a filling body and one tool strip. Format
 * buttons act on the body's selection, while the report buttons get no handlers here. Typing marks
 * the text changed and, while tracking is on, enables signing once the owning panel accepts the
 * text. Dragon is reached late-bound through COM ProgIDs and reflection: InitialDragon creates the
 * engine and, for dictation, a custom dictation object, and ChangeDragonUser and TurnOffMic do
 * nothing until the engine exists.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using MelbeMex.PatientStudyCentric;
using SyroTec.Settings;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The report editor the reading panel hosts: a header box (patient header and the signed part
    /// of a report) above the editable body, with a format and report tool strip. The report
    /// buttons (add, analyze, batch, save, sign, sign and next, save VR, suspend) are wired by the
    /// owning panel. Dragon NaturallySpeaking is reached by COM activation, when it is installed.
    /// </summary>
    public class ReportingEdit : UserControl
    {
        private const string DragonEngineProgID = "DNSTools.DgnEngineControl";
        private const string DragonDictCustomProgID = "DNSTools.DgnDictCustom";
        /// <summary>
        /// Value written to the engine's MicState property by TurnOffMic.
        /// </summary>
        private const int dgnmicOff = 1;

        public RichTextBox RichTextHeader;
        public RichTextBox RichTextControl;
        public ToolStrip toolStrip1;
        public ToolStripButton ToolStripButtonAdd;
        public ToolStripButton ToolStripButtonAnalyze;
        public ToolStripButton ToolStripButtonBatch;
        public ToolStripButton ToolStripButtonSave;
        public ToolStripButton ToolStripButtonSign;
        public ToolStripButton ToolStripButtonSignAndNext;
        public ToolStripButton btnSaveVR;
        public ToolStripButton btnSuspendReport;
        public ToolStripButton tbrFont;
        public ToolStripButton tbrLeft;
        public ToolStripButton tbrCenter;
        public ToolStripButton tbrRight;
        public ToolStripButton tbrBold;
        public ToolStripButton tbrItalic;
        public ToolStripButton tbrUnderline;
        public ToolStripButton tbrIndent;
        public ToolStripButton tbrRemoveIndent;
        public ToolStripButton tbrBullet;
        public ToolStripButton tbrDictate;
        public ToolStripButton tbrPrint;
        public ToolStripSeparator ToolStripSeparator1;
        public ToolStripSeparator ToolStripSeparator2;
        public ToolStripSeparator ToolStripSeparator4;

        /// <summary>
        /// Owner passed to the constructor; when null, the signing check in the text handler is
        /// skipped.
        /// </summary>
        public frmReadingPanel ownerReadingPanel;

        /// <summary>
        /// Set by typing in the body. The panel clears it after it loads or saves text.
        /// </summary>
        public bool HasChanged;

        /// <summary>
        /// While set, each change of the body asks the panel whether the text now allows signing,
        /// and enables sign, batch and sign-and-next once it does.
        /// </summary>
        public bool SetKeyBoardtracking;

        /// <summary>
        /// True after InitialDragon succeeds, false when Dragon is absent or fails to start.
        /// </summary>
        public bool DragonInitial;

        /// <summary>
        /// Late-bound Dragon engine: null until InitialDragon succeeds, and set back to null when
        /// it throws.
        /// </summary>
        private object m_dgnEngine;
        private object m_dgnDictCustom;
        /// <summary>
        /// Text being printed and the index of its first character not yet printed, shared between
        /// tbrPrint_Click and Doc_PrintPage.
        /// </summary>
        private string m_printText;
        private int m_printPos;

        public ReportingEdit(frmReadingPanel owner)
        {
            InitializeComponent();
            ownerReadingPanel = owner;
        }

        /// <summary>
        /// Controls are added body first, then header, then strip: docking lays out the last-added
        /// control first, so the strip takes the top, the header sits under it and the body fills
        /// what remains.
        /// </summary>
        private void InitializeComponent()
        {
            RichTextHeader = new RichTextBox();
            RichTextControl = new RichTextBox();
            toolStrip1 = new ToolStrip();
            tbrFont = new ToolStripButton("Font");
            ToolStripSeparator1 = new ToolStripSeparator();
            tbrBold = new ToolStripButton("B");
            tbrItalic = new ToolStripButton("I");
            tbrUnderline = new ToolStripButton("U");
            ToolStripSeparator2 = new ToolStripSeparator();
            tbrLeft = new ToolStripButton("Left");
            tbrCenter = new ToolStripButton("Center");
            tbrRight = new ToolStripButton("Right");
            ToolStripSeparator4 = new ToolStripSeparator();
            tbrIndent = new ToolStripButton("Indent");
            tbrRemoveIndent = new ToolStripButton("Outdent");
            tbrBullet = new ToolStripButton("Bullet");
            tbrDictate = new ToolStripButton("Mic");
            tbrPrint = new ToolStripButton("Print");
            ToolStripButtonAdd = new ToolStripButton("Add");
            ToolStripButtonAnalyze = new ToolStripButton("Analyze");
            ToolStripButtonBatch = new ToolStripButton("Batch");
            ToolStripButtonSave = new ToolStripButton("Save");
            btnSuspendReport = new ToolStripButton("Suspend");
            btnSaveVR = new ToolStripButton("Save VR");
            ToolStripButtonSign = new ToolStripButton("Sign");
            ToolStripButtonSignAndNext = new ToolStripButton("Sign && Next");

            toolStrip1.Items.AddRange(new ToolStripItem[] {
                tbrFont, ToolStripSeparator1, tbrBold, tbrItalic, tbrUnderline, ToolStripSeparator2,
                tbrLeft, tbrCenter, tbrRight, ToolStripSeparator4, tbrIndent, tbrRemoveIndent, tbrBullet,
                tbrDictate, tbrPrint, ToolStripButtonAdd, ToolStripButtonAnalyze, ToolStripButtonBatch,
                ToolStripButtonSave, btnSuspendReport, btnSaveVR, ToolStripButtonSign, ToolStripButtonSignAndNext });
            toolStrip1.Dock = DockStyle.Top;

            RichTextHeader.Dock = DockStyle.Top;
            RichTextHeader.Height = 120;
            RichTextHeader.BorderStyle = BorderStyle.None;
            RichTextControl.Dock = DockStyle.Fill;
            RichTextControl.BorderStyle = BorderStyle.None;
            RichTextControl.TextChanged += RichTextControl_TextChanged;

            tbrFont.Click += tbrFont_Click;
            tbrBold.Click += (s, e) => ToggleStyle(FontStyle.Bold);
            tbrItalic.Click += (s, e) => ToggleStyle(FontStyle.Italic);
            tbrUnderline.Click += (s, e) => ToggleStyle(FontStyle.Underline);
            tbrLeft.Click += (s, e) => RichTextControl.SelectionAlignment = HorizontalAlignment.Left;
            tbrCenter.Click += (s, e) => RichTextControl.SelectionAlignment = HorizontalAlignment.Center;
            tbrRight.Click += (s, e) => RichTextControl.SelectionAlignment = HorizontalAlignment.Right;
            tbrIndent.Click += (s, e) => RichTextControl.SelectionIndent += 20;
            tbrRemoveIndent.Click += (s, e) => RichTextControl.SelectionIndent = Math.Max(0, RichTextControl.SelectionIndent - 20);
            tbrBullet.Click += (s, e) => RichTextControl.SelectionBullet = !RichTextControl.SelectionBullet;
            tbrDictate.Click += (s, e) => TurnOffMic(true);
            tbrPrint.Click += tbrPrint_Click;

            Controls.Add(RichTextControl);
            Controls.Add(RichTextHeader);
            Controls.Add(toolStrip1);
        }

        private void RichTextControl_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            // Tracking turns itself off after the first acceptance, so later edits no longer ask
            // the panel, and the buttons stay enabled.
            if (SetKeyBoardtracking && ownerReadingPanel != null && ownerReadingPanel.isAllowReportToBeSignedBasedOnText())
            {
                SetKeyBoardtracking = false;
                ToolStripButtonSign.Enabled = true;
                ToolStripButtonBatch.Enabled = true;
                ToolStripButtonSignAndNext.Enabled = true;
            }
        }

        private void ToggleStyle(FontStyle style)
        {
            // SelectionFont is null when the selection mixes fonts, so the control's font is used
            // as the base. XOR flips only the given style: Bold and Italic toggled with Bold
            // leaves Italic.
            Font current = RichTextControl.SelectionFont ?? RichTextControl.Font;
            RichTextControl.SelectionFont = new Font(current, current.Style ^ style);
        }

        private void tbrFont_Click(object sender, EventArgs e)
        {
            using (FontDialog dlg = new FontDialog())
            {
                // Same fallback as ToggleStyle when the selection mixes fonts.
                dlg.Font = RichTextControl.SelectionFont ?? RichTextControl.Font;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    RichTextControl.SelectionFont = dlg.Font;
                }
            }
        }

        /// <summary>
        /// Prints the header followed by the body as plain text, page by page.
        /// </summary>
        private void tbrPrint_Click(object sender, EventArgs e)
        {
            using (PrintDialog dlg = new PrintDialog())
            using (PrintDocument doc = new PrintDocument())
            {
                dlg.Document = doc;
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                // Header and body are joined with a newline, and printing always restarts from the
                // first character.
                m_printText = RichTextHeader.Text + "\n" + RichTextControl.Text;
                m_printPos = 0;
                doc.PrintPage += Doc_PrintPage;
                doc.Print();
            }
        }

        private void Doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            int chars, lines;
            string rest = m_printText.Substring(m_printPos);
            // chars is how many characters fit in the margin rectangle; that many are drawn and
            // the position moves past them. A page where nothing fits ends the job, so it cannot
            // repeat forever.
            e.Graphics.MeasureString(rest, RichTextControl.Font, e.MarginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
            e.Graphics.DrawString(rest.Substring(0, chars), RichTextControl.Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
            m_printPos += chars;
            e.HasMorePages = chars > 0 && m_printPos < m_printText.Length;
        }

        /// <summary>
        /// Starts Dragon for the signed-in user. With bSpeakerOnly only the engine (the user's
        /// profile) is opened; otherwise dictation is also registered on the body. Returns false
        /// when Dragon is not installed or fails to start.
        /// </summary>
        public bool InitialDragon(bool bSpeakerOnly)
        {
            try
            {
                // The engine is created and registered once and then reused; a later call can
                // still add the dictation object.
                if (m_dgnEngine == null)
                {
                    Type engineType = Type.GetTypeFromProgID(DragonEngineProgID);
                    // No registered ProgID means Dragon is not installed.
                    if (engineType == null)
                    {
                        DragonInitial = false;
                        return false;
                    }
                    m_dgnEngine = Activator.CreateInstance(engineType);
                    m_dgnEngine.GetType().InvokeMember("Register", BindingFlags.InvokeMethod, null, m_dgnEngine, new object[] { 0 });
                }
                if (!bSpeakerOnly && m_dgnDictCustom == null)
                {
                    Type dictType = Type.GetTypeFromProgID(DragonDictCustomProgID);
                    // A missing dictation ProgID still counts as success; only the engine is
                    // required.
                    if (dictType != null)
                    {
                        m_dgnDictCustom = Activator.CreateInstance(dictType);
                        // Reading Handle creates the body's window if it does not exist yet, so
                        // dictation is tied to that window.
                        m_dgnDictCustom.GetType().InvokeMember("Register", BindingFlags.InvokeMethod, null, m_dgnDictCustom, new object[] { RichTextControl.Handle.ToInt32() });
                    }
                }
                // Success also sets the shared bInitialDragon setting.
                settings.bInitialDragon = true;
                DragonInitial = true;
                return true;
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("InitialDragon", ex);
                // Only the engine is dropped; a dictation object created before the failure is
                // kept.
                m_dgnEngine = null;
                DragonInitial = false;
                return false;
            }
        }

        /// <summary>
        /// Opens the signed-in user's Dragon profile in the running engine.
        /// </summary>
        public void ChangeDragonUser()
        {
            if (m_dgnEngine == null)
                return;
            try
            {
                // Sets the engine's Speaker property to the current settings.UserName; any error
                // is only logged.
                m_dgnEngine.GetType().InvokeMember("Speaker", BindingFlags.SetProperty, null, m_dgnEngine, new object[] { settings.UserName });
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("ChangeDragonUser", ex);
            }
        }

        /// <summary>
        /// Turns the Dragon microphone off when bTurnOff is set and Dragon is running.
        /// </summary>
        public void TurnOffMic(bool bTurnOff)
        {
            // Nothing happens when bTurnOff is false or before InitialDragon has created the
            // engine; the Mic button always passes true.
            if (!bTurnOff || m_dgnEngine == null)
                return;
            try
            {
                m_dgnEngine.GetType().InvokeMember("MicState", BindingFlags.SetProperty, null, m_dgnEngine, new object[] { dgnmicOff });
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("TurnOffMic", ex);
            }
        }
    }
}
