using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;
using SyroTec.Settings;
using calvavexPIF_OBJECTHEADER = SyroTec.Utils.JalmetixQRC.Structs.calvavexPIF_OBJECTHEADER;

namespace MelbeMex.User_Control
{
    /// <summary>
    /// The reading panel's dictation strip for the Philips SpeechMike: it starts the device,
    /// records, plays back and saves dictation audio through the sound input (Dictate), names the
    /// next dictation audio file of the study and uploads a recorded file to the study.
    /// </summary>
    public class speechMikeControl : UserControl
    {
        public bool bSetInitial;

        public StudyClass hc;

        /// <summary>
        /// 0 until the dictation of this study is saved, then 1.
        /// </summary>
        public int DictSaved_Stage;

        /// <summary>
        /// Called after an upload with (local file, name on server, file type, description,
        /// signed account, signed time stamp, signed by), like the panel's report updates.
        /// </summary>
        public Action<string, string, string, string, string, string, string> SetOthersAfterSaveWMA;

        public string FileName = string.Empty;

        public string ReportName = string.Empty;

        private Label lblStatus;

        private Dictate m_dictate;

        private string m_description = "Dictation";

        public speechMikeControl()
        {
            lblStatus = new Label();
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(NewButton("Record", btnRecord_Click));
            panel.Children.Add(NewButton("Stop", btnStop_Click));
            panel.Children.Add(NewButton("Play", btnPlay_Click));
            panel.Children.Add(NewButton("Save", btnSave_Click));
            panel.Children.Add(lblStatus);
            Content = panel;
        }

        private static Button NewButton(string text, RoutedEventHandler click)
        {
            Button btn = new Button() { Content = text, Margin = new Thickness(2) };
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// Records from the sound input (the SpeechMike) into a new recording, or on after the
        /// end of the one made so far.
        /// </summary>
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            if (m_dictate == null)
            {
                m_dictate = new Dictate();
                if (!m_dictate.Initialize() || !m_dictate.Setup())
                {
                    m_dictate = null;
                    return;
                }
            }
            if (m_dictate.IsWorking)
                m_dictate.Stop();
            if (m_dictate.Start(m_dictate.Length))
                lblStatus.Content = "Recording";
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (m_dictate == null || !m_dictate.IsWorking)
                return;
            m_dictate.Stop();
            lblStatus.Content = "Stopped";
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (m_dictate == null)
                return;
            if (m_dictate.IsWorking)
                m_dictate.Stop();
            m_dictate.Play(settings.SndStatus.sndPlaying);
            lblStatus.Content = "Playing";
        }

        /// <summary>
        /// Saves the recording to FileName and uploads it to the study.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (m_dictate == null || hc == null)
                return;
            if (m_dictate.IsWorking || m_dictate.IsPaused)
                m_dictate.Stop();
            if (File.Exists(FileName))
                File.Delete(FileName);
            m_dictate.Save(FileName);
            if (File.Exists(FileName) && UploadDictation(FileName, ReportName))
            {
                m_dictate.Close();
                m_dictate = null;
                lblStatus.Content = "Saved";
            }
        }

        /// <summary>
        /// Starts the SpeechMike once per program run; without the device it stays off.
        /// </summary>
        public void ActiveSpeechMike()
        {
            if (!settings.SpeechMikeInitial && SpeechMikeClass.Instance.SpeechMike != null)
            {
                try
                {
                    SpeechMikeClass.Instance.Initialized();
                    settings.SpeechMikeInitial = true;
                }
                catch (Exception ex)
                {
                    SyroTec.Logger.Instance.WriteException("ActiveSpeechMike", ex);
                }
            }
            bSetInitial = true;
            lblStatus.Content = Functions.GetString(settings.SpeechMikeInitial ? "resSpeechMikeReady" : "resSpeechMikeNotReady");
        }

        /// <summary>
        /// Names the next dictation audio file after the study's existing ones, e.g. with two
        /// stored the next is "DICTATION03.WAV"; speech recognition audio is described "VR".
        /// </summary>
        public void LoadWMA(WMAClass wmaClass, bool bVoiceRecognition)
        {
            int next = (wmaClass != null ? wmaClass.wmanumber : 0) + 1;
            ReportName = "DICTATION" + next.ToString("00") + ".WAV";
            FileName = Path.Combine(settings.TEMPPATH, ReportName);
            m_description = bVoiceRecognition ? "VR" : "Dictation";
            DictSaved_Stage = 0;
        }

        /// <summary>
        /// Asks whether to keep the recorded audio and uploads it to the study when the answer is
        /// yes. Nothing is asked when no audio was recorded.
        /// </summary>
        public void AskSaveDictFile(string sFileName, string sReportName)
        {
            if (hc == null || string.IsNullOrEmpty(sFileName) || !File.Exists(sFileName))
                return;
            frmDialog dlg = new frmDialog(Functions.GetString("resSaveDictAudio"), "", false, false, true, "Yes", "No", "");
            dlg.ShowDialog();
            if (!dlg.IsOK)
                return;
            UploadDictation(sFileName, sReportName);
        }

        private bool UploadDictation(string sFileName, string sReportName)
        {
            calvavexPIF_OBJECTHEADER header = new calvavexPIF_OBJECTHEADER();
            header.szDescription = m_description;
            header.iStudyDate = hc.iStudyDate;
            header.szInstanceUID = hc.UID;
            header.szOwner = hc.Owner;
            header.szPatientID = hc.MRN;
            header.szPatientName = hc.Fullname;
            header.bOverwrite = true;
            header.dwNumEntries = 1;
            header.dwObjectType = 2;
            header.dwVersion = 8;
            header.iCreatedDate = Convert.ToInt32(DateTime.UtcNow.ToString("yyyyMMdd"));
            header.iCreatedTime = Convert.ToInt32(DateTime.UtcNow.ToString("HHmmss"));
            header.szCreatedBy = settings.Full_Name;
            string result = JalmetixQRCMsg.UploadStudyFileWithNewName(sFileName, sReportName, true, hc.Owner, hc.UID, hc.iStudyDate,
                new string(' ', 256), ref header, IntPtr.Zero, IntPtr.Zero);
            if (result.Equals("Success"))
            {
                DictSaved_Stage = 1;
                SetOthersAfterSaveWMA?.Invoke(sFileName, sReportName, "WMA", m_description, "", "", "");
                return true;
            }
            new frmDialog(Functions.GetString("resDictationErr") + result).ShowDialog();
            return false;
        }
    }
}
