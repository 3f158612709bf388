using System.Data;
using System.Windows;
using System.Windows.Threading;
using MelbeMex.OrderCentric;
using MelbeMex.PatientStudyCentric;
using SyroTec.Common;

namespace MelbeMex.IndividualModules
{
    /// <summary>
    /// The windows a command line opens on its own, without the study list. Each call returns when
    /// its window has closed and then ends the application (Shutdown runs once the caller's
    /// handler has returned).
    /// </summary>
    public static class launchModules
    {
        public static void MakeMedia(StudyClass studyClass)
        {
            frmMakeMedia makeMedia = new frmMakeMedia(studyClass);
            makeMedia.ShowDialog();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Adds files to the stored study, as manage study does for its study.
        /// </summary>
        public static void AddFile(StudyClass studyClass)
        {
            AddFile addFile = new AddFile(new Order
            {
                Owner = studyClass.Owner,
                StudyInstanceUID = studyClass.UID,
                MRN = studyClass.MRN,
                DtSchedProcStepStartDate = studyClass.StudyDateTime,
                AccessionNumber = studyClass.Accession,
                Sex = studyClass.Sex,
                Birthdate = studyClass.DOB,
                SchedProcStepDescription = studyClass.DESC,
                Modality = studyClass.Modality,
                ReferringPhysician = studyClass.ReferMD,
                FirstName = studyClass.Firstname,
                LastName = studyClass.Lastname,
                MiddleInitial = studyClass.MI,
                StudyStatus = studyClass.Status,
            }, true, false, string.Empty);
            addFile.ShowDialog();
            Application.Current.Shutdown();
        }

        public static void ManageStudy(DataRow study)
        {
            frmViewUpdate viewUpdate = new frmViewUpdate(study);
            viewUpdate.ShowDialog();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens the reading panel on the study with its selected priors; report false opens it
        /// read-only. While it is open, the panel answers the requests another command line sends
        /// to \\.\mailslot\PicomMSTransfer (go back to the study list, log off, minimize).
        /// </summary>
        public static void ReadingPanel(StudyClass studyClass, string mode, DataView dv, DataRow[] drs, string cachePath, bool report)
        {
            string mailslotName = @"\\.\mailslot\PicomMSTransfer";
            csMailSlot mailSlotSRI = new csMailSlot(mailslotName, mailslotName);
            frmReadingPanel panel = new frmReadingPanel(dv, drs, studyClass, !report);
            panel.CurStudy_PCachePath = cachePath;
            panel.m_FromMailSlot = mode == "MAILSLOT_RESTORE";
            panel.InitCommandLineSRIHandlers(mailSlotSRI);
            mailSlotSRI.Connect();
            DispatcherFrame frame = new DispatcherFrame();
            panel.Closed += (sender, e) =>
            {
                panel.DeAllocCommandLineSRIHandlers(mailSlotSRI);
                mailSlotSRI.Close();
                frame.Continue = false;
            };
            panel.Display();
            Dispatcher.PushFrame(frame);
            Application.Current.Shutdown();
        }
    }
}
