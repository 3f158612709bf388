/*
 * Fetches a prior study's report for the reading panel. LoadPriorReport downloads the prior's ini
 * file and optional RTF, checks the server handle, fills an SrExchange with patient and study
 * details and loads it from the local ini path, then sends an UNLOCK script request for that
 * study. DownloadMarkImage fetches the optional mark image into the same folder.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;
using SRExchange;
using System.Windows;
using System.IO;
using MelbeMex.AppClass;


namespace MelbeMex.PatientStudyCentric.ReadingPanelView.SRI
{
    public class PriorsUtilities
    {
        public StudyClass sc;
        public SRIprior pi;

        public PriorsUtilities(StudyClass priorStudyRec, SRIprior priorInfo)
        {
            this.sc = priorStudyRec;
            this.pi = priorInfo;
        }

        public SrExchange LoadPriorReport()
        {
            SrExchange SRExch = null;
            int retVal = 0;
            // A negative result from either download returns null; the RTF is fetched only when a
            // name is given.
            if ((retVal = MelbeMex.AppClass.Common.DownLoadFile(pi.ininame, sc.Owner, pi.UID, pi.iStudyDate, pi.inipath, false)) < 0)
                return SRExch;

            if (!string.IsNullOrEmpty(pi.rtfname))
                if ((retVal = MelbeMex.AppClass.Common.DownLoadFile(pi.rtfname, sc.Owner, pi.UID, pi.iStudyDate, pi.inipath, false)) < 0)
                    return SRExch;

            // An invalid handle returns null before any UNLOCK request is sent.
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return SRExch;
            string path = pi.inipath + "\\" + pi.ininame;
            // When the ini file is still not on disk, the report is unlocked and null is returned.
            if (!File.Exists(path))
            {
                JalmetixQRC.ExternFunctions.pqr_CimDb_DownloadScript(settings.Hhandle.GetHandle, sc.Owner, settings.UserName, pi.UID, string.Empty, "UNLOCK", string.Empty);
                return SRExch;
            }

            SRExch = new SrExchange();
            // "F" and "M" map to female and male; any other value, including null, maps to
            // unknown.
            SRExch.gender = sc.Sex == "F" ? SrExchange.GenderType.female : (sc.Sex == "M" ? SrExchange.GenderType.male : SrExchange.GenderType.unknown);
            SRExch.dob = sc.BirthDate;
            SRExch.handlerQRC = settings.Hhandle.GetHandle;
            SRExch.MRN = sc.MRN;
            SRExch.studyDate = Convert.ToDateTime(pi.studydate);
            SRExch.username = settings.UserNameForRemarks;
            SRExch.owner = sc.Owner;
            SRExch.studyUID = pi.UID;
            SRExch.dateFormat = Functions.GetDateFormatMask(settings.DateFormatIndex);
            SRExch.tmFormat = Functions.GetTimeFormatMask(settings.TimeFormatIndex, settings.IsMilitary);
            SRExch.Init(path);

            // unlock report
            JalmetixQRC.ExternFunctions.pqr_CimDb_DownloadScript(settings.Hhandle.GetHandle, sc.Owner, settings.UserName, pi.UID, string.Empty, "UNLOCK", string.Empty);

            return SRExch;
        }

        /// <summary>
        /// Returns -1 only when a named mark image fails to download; no image name or a successful
        /// download gives 0.
        /// </summary>
        public int DownloadMarkImage()
        {
            // DownLoad from server if not local
            if (!string.IsNullOrEmpty(pi.MarkImage))
                if (MelbeMex.AppClass.Common.DownLoadFile(pi.MarkImage, sc.Owner, pi.UID, pi.iStudyDate, pi.inipath, false) < 0)
                    return -1;
            return 0;
        }
    }
}
