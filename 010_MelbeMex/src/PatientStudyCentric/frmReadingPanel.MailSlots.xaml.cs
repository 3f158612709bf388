/*
 * Handles periodic status checks and mail-slot messages for the reading panel window.
 * `StatusNotify_Task` runs on a pool thread and first checks dashboard and handle state. For self
 * reports it reacts to the study becoming status 8 and autosaves edits; for SRI reports it saves
 * the exchange object and copies its ini file. Mail-slot handlers are attached and removed as a
 * pair by the Init and DeAlloc methods. Each handler marshals to the UI thread with
 * `Dispatcher.Invoke`, asks the user, and routes to the home or logout click handler, passing
 * "NOSAVE" as sender when the user declines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.PatientStudyCentric
{
    public partial class frmReadingPanel : Window, ILockableInterface
    {
        /// <summary>
        /// Runs off the UI thread, so every control access goes through `Dispatcher.Invoke`, which
        /// blocks this task until the UI thread has run the delegate. The checks return early when
        /// the dashboard is blocked, the handle is out, or either handle fails validation.
        /// </summary>
        private void StatusNotify_Task(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                if (settings.IsBlockDashboard)
                {
                    return;
                }

                if (settings.IsHandleOut)
                {
                    return;
                }

                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle, null))
                {
                    return;
                }

                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle_Query, null))
                {
                    return;
                }

                if (rptType == rptSelectType.Self)
                {
                    PatientStudyModel hcQuery = new PatientStudyModel();
                    // A null or empty status leaves nothing to compare, so this run ends without
                    // autosaving.
                    string status = hcQuery.QueryForStatusChange(hc.StudyKey);
                    if (string.IsNullOrEmpty(status))
                    {
                        return;
                    }
                    // The change to status 8 is recorded in `hc.StatusID` only inside the `uc`
                    // branch below. Until that happens, every run that still sees status 8 shows
                    // the dialog again.
                    if (JalmetixDataTrans.GetStatusIdFromString(status) == 8 && hc.StatusID != 8)
                    {
                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            frmDialog dlg = new frmDialog(SyroTec.Common.Functions.GetString("resSignedReport")
                            , "", false, false, false, "OK", "", "");

                            dlg.ShowDialog();

                        }));


                        if (uc != null)
                        {
                            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                uc.ToolStripButtonSave.Enabled = false;
                                uc.btnSuspendReport.Enabled = false;
                                uc.ToolStripButtonAnalyze.Enabled = false;
                                uc.ToolStripButtonBatch.Enabled = false;
                                uc.ToolStripButtonSign.Enabled = false;
                                // Sign-and-next follows the Sign button, which was just set to
                                // false.
                                uc.ToolStripButtonSignAndNext.Enabled = uc.ToolStripButtonSign.Enabled;
                                uc.btnSaveVR.Enabled = false;

                                uc.ToolStripButtonAdd.Enabled = false;
                                uc.tbrDictate.Enabled = false;

                                uc.tbrPrint.Enabled = false;

                                // Clearing `HasChanged` together with setting
                                // `m_CurrentReportSaved` to true makes the autosave condition
                                // below false, so a report already signed is not written to the
                                // autosave files.
                                uc.HasChanged = false;
                            }));

                            m_CurrentReportSaved = true;

                            hc.StatusID = 8;
                        }
                    }

                    // Writes the header and body rich text to the two autosave paths when the
                    // report is unsaved or edited; write failures are only logged.
                    if (!m_CurrentReportSaved || uc.HasChanged)
                    {
                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            try
                            {
                                // This code already runs on the UI thread, so the inner `Invoke`
                                // at its default Send priority runs the delegate inline.
                                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                                {
                                    uc.RichTextHeader.SaveFile(AutoSavedRpt1);
                                    uc.RichTextControl.SaveFile(AutoSavedRpt2);
                                }));
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.WriteException("StatusNotify_Task save file error.", ex);
                            }
                        }));


                    }

                }
                else if (rptType == rptSelectType.SRI && srExch != null)
                {
                    try
                    {

                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            try
                            {
                                // Locking `srExch` serializes this handle update and save with any
                                // other code that locks the same object.
                                lock (srExch)
                                {
                                    IntPtr qrchd = settings.Hhandle.GetHandle;
                                    srExch.handlerQRC = qrchd;

                                    // Measure definitions are requested only when they are still
                                    // missing and the SRI entry exists.
                                    if (srExch.measureDefs == null && m_utSRI != null && m_utSRI.m_utSRIEntry != null)
                                    {
                                        m_utSRI.m_utSRIEntry.RequestMeasureDefsXYT();
                                    }
                                    // Only dirty data is written: `Save` first, then the ini at
                                    // `SRIiniPath` overwrites any earlier copy at `Auto_sri`; a
                                    // missing ini skips the copy.
                                    if (srExch.isDirty)
                                    {
                                        //save to SRX
                                        srExch.Save();
                                        //save to SRI
                                        if (File.Exists(SRIiniPath))
                                        {
                                            File.Copy(SRIiniPath, Auto_sri, true);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex0)
                            {
                                // Errors inside the UI delegate are shown and logged here, so the
                                // outer catch only sees exceptions that `Invoke` itself throws.
                                System.Windows.MessageBox.Show(Functions.GetString("resSRI_SRX_Error") + ex0.Message, "Status Notify SRI 8695", MessageBoxButton.OK, MessageBoxImage.Error);

                                Logger.Instance.WriteException("Status Notify save 8696", ex0);
                            }
                        }));

                    }
                    catch (Exception ex)
                    {
                        this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                        {
                            System.Windows.MessageBox.Show(Functions.GetString("resSRI_SRX_Error") + ex.Message, "Status Notify SRI 8695", MessageBoxButton.OK, MessageBoxImage.Error);

                            Logger.Instance.WriteException("Status Notify save 8696", ex);
                        }));
                    }
                }
            },System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
        public static readonly RoutedCommand SignCommand = new RoutedCommand("SignRpt", typeof(frmReadingPanel));

        /// <summary>
        /// Subscribes four mail-slot events. Calling this twice on the same slot attaches every
        /// handler twice, so each message would be handled twice; a null slot is ignored.
        /// </summary>
        public void InitCommandLineSRIHandlers(csMailSlot mslotSRI)
        {
            Logger.Instance.WriteToLogInformation("InitCommandLineSRIHandlers");
            if (mslotSRI != null)
            {
                mslotSRI.LogoffMsg += Mailslot_SRI_LogoffMsg;
                mslotSRI.GoBackNotShowStudyListMsg += GoBackNotShowStudyList;

                mslotSRI.ReturnToStudyListMsg += MailSlot_SRI_ReturnToStudyListMsg;
                mslotSRI.SetMinimizedStudyListMsg += MailSlot_SRI_SetMinimizedStudyListMsg;
            }
        }
        /// <summary>
        /// Removes the same four handlers and must receive the same slot instance that was passed
        /// to `InitCommandLineSRIHandlers`.
        /// </summary>
        public void DeAllocCommandLineSRIHandlers(csMailSlot mslotSRI)
        {
            Logger.Instance.WriteToLogInformation("DeAllocCommandLineSRIHandlers");

            if (mslotSRI != null)
            {
                mslotSRI.LogoffMsg -= Mailslot_SRI_LogoffMsg;
                mslotSRI.GoBackNotShowStudyListMsg -= GoBackNotShowStudyList;

                mslotSRI.ReturnToStudyListMsg -= MailSlot_SRI_ReturnToStudyListMsg;
                mslotSRI.SetMinimizedStudyListMsg -= MailSlot_SRI_SetMinimizedStudyListMsg;
            }
        }
        private void MailSlot_SRI_SetMinimizedStudyListMsg(string obj)
        {
            Logger.Instance.WriteToLogInformation("MailSlot_SRI_SetMinimizedStudyListMsg");
            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                // Minimizes only when the window is not already minimized; the message text is not
                // used.
                if (WindowState != WindowState.Minimized)
                {
                    WindowState = WindowState.Minimized;
                }
            }));
        }
        private void MailSlot_SRI_ReturnToStudyListMsg(string msg)
        {
            Logger.Instance.WriteToLogInformation("MailSlot_SRI_ReturnToStudyListMsg");

            // The message is split on '|', and its second field becomes the study key: lowercased,
            // trimmed, and stripped of NUL characters, so "x|ABC12\0" gives "abc12".
            var msgStras = msg.Split('|');
            var msgkey = "";
            if (msgStras.Count() > 1)
            {
                msgkey = msgStras[1].ToLower().Trim().Replace("\0", "");
            }
            // A close request applies when it carries no key or no study is loaded; a key naming a
            // different study is ignored.
            if (!String.IsNullOrEmpty(msgkey) && hc != null)
            {
                if (!msgkey.Equals(hc.StudyKey.ToLower()))
                {
                    return;
                }
            }
            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                frmDialog dlgd = new frmDialog(Functions.GetString("resCloseRequested")
                    , "", false
                    , false
                    , true
                    , "Yes", "No", "");

                dlgd.ShowDialog();
                {
                    // Both answers set `m_FromMailSlot`. Yes closes through `homeBtn_Click`
                    // normally; No also sets `bNoAddendumDoNotSave` and passes "NOSAVE" as the
                    // sender.
                    if (dlgd.IsOK)
                    {
                        m_FromMailSlot = true;

                        homeBtn_Click(this, new RoutedEventArgs());
                    }
                    else
                    {
                        m_FromMailSlot = true;
                        bNoAddendumDoNotSave = true;
                        homeBtn_Click("NOSAVE", new RoutedEventArgs());
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Send, null);
        }
        /// <summary>
        /// `Invoke` blocks until the dialog and the chosen logout path return. After that the
        /// process always ends, whatever the answer.
        /// </summary>
        private void Mailslot_SRI_LogoffMsg(string obj)
        {
            Logger.Instance.WriteToLogInformation("Mailslot_SRI_LogoffMsg");

            Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
            {
                frmDialog dlgd = new frmDialog(Functions.GetString("resCloseRequested")
                    , "", false
                    , false
                    , true
                    , "Yes", "No", "");

                dlgd.ShowDialog();
                {
                    m_FromMailSlot = true;

                    if (dlgd.IsOK)
                    {
                        logoutBtn_Click(this, new RoutedEventArgs());
                    }
                    else
                    {
                        logoutBtn_Click("NOSAVE", new RoutedEventArgs());
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Send, null);

            // `Application.Current` may be null, in which case `Shutdown` is skipped, but
            // `Environment.Exit(0)` still terminates the process.
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
            Environment.Exit(0);
        }

        private delegate void StartPreviewDelegate(bool createNew);

        /// <summary>
        /// StatusNotify_Task acts only on Self and SRI; None, Dictation and NotLoad (no report opened
        /// yet) do nothing there.
        /// </summary>
        private enum rptSelectType
        {
            None,
            Self,
            SRI,
            Dictation,
            NotLoad
        };

        /// <summary>
        /// Static, so all instances of the window share these values; both start empty.
        /// </summary>
        public static string _partnerGuid = "";
        public static string _organizationToken = "";

        /// <summary>
        /// Each tuple groups three measurement names in EDV, ESV, EF order, one tuple each for Mod
        /// 2C, Mod 4C and Mod BP.
        /// </summary>
        public static List<Tuple<string, string, string>> EjectionFractionMeasurementTriplet =
            new List<Tuple<string, string, string>>()
            { new Tuple<string,string,string>("EDV Mod 2C", "ESV Mod 2C", "EF Mod 2C"), new Tuple<string,string,string>("EDV Mod 4C", "ESV Mod 4C", "EF Mod 4C"), new Tuple<string,string,string>("EDV Mod BP", "ESV Mod BP", "EF Mod BP") };
    }

    /// <summary>
    /// Holds a BSA, a measurement name, a description and a measured value; the two numbers start
    /// at 0 until assigned.
    /// </summary>
    internal class ZScoreCache
    {
        public double BSA = 0.0d;

        public string measurement;

        public string description;

        public double msrValue = 0.0d;
    }
}
