using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using MelbeMex.AppClass;
using Settings = SyroTec.Settings;
using Structs = SyroTec.Utils.JalmetixQRC.Structs;
using ExternFunctions = SyroTec.Utils.JalmetixQRC.ExternFunctions;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Series operations of the Manage Study dialog: checks on the target study and the move or copy
    /// of stored objects from one study to another on the archive.
    /// </summary>
    public static class StudySeriesManagementOp
    {
        public delegate bool ImageTypeMatch(uint objectType);

        public enum AssociateStudyOrigin
        {
            study,
            order
        }

        /// <summary>
        /// Object type 1: image objects stored as a JPG sequence.
        /// </summary>
        public static bool IsJPGSequence(uint objectType)
        {
            return objectType == (uint)Constant.enmPIC_OBJECT_TYPE.SIMPLE_OBJECT;
        }

        /// <summary>
        /// Object type 6: image (JSF) objects.
        /// </summary>
        public static bool IsImage(uint objectType)
        {
            return objectType == 6;
        }

        /// <summary>
        /// The action status of the study stored under that UID and MRN (one row, one column), or
        /// null when there is none.
        /// </summary>
        public static List<List<string>> OrderHasLinkedStudy(string uid, string mrn)
        {
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Study" }, "prdatabase", new string[] { "StatusID" },
                new string[] { "InstanceUID", "MRN" }, new string[] { SQL.SqlValue(uid), SQL.SqlValue(mrn) }, "", "", "");
            if (rows == null || rows.Count == 0)
                return null;
            return rows;
        }

        /// <summary>
        /// True when the study holds an object whose type the match accepts.
        /// </summary>
        public static bool HasImgJsfObject(string owner, string uid, int studyDate, ImageTypeMatch match)
        {
            StudyFiles files = GetFiles(owner, uid, studyDate);
            if (files == null)
                return false;
            return files.pifObj.Any(p => match(p.Header.dwObjectType));
        }

        /// <summary>
        /// True when the study holds a voice recording (.WAV) entry.
        /// </summary>
        public static bool HasWAVObject(string owner, string uid, int studyDate)
        {
            StudyFiles files = GetFiles(owner, uid, studyDate);
            if (files == null)
                return false;
            return files.pifObj.Any(p => p.Entries.Any(en => (en.szFileName ?? "").EndsWith(".WAV", StringComparison.OrdinalIgnoreCase)));
        }

        private static StudyFiles GetFiles(string owner, string uid, int studyDate)
        {
            DateTime date;
            if (!DateTime.TryParseExact(studyDate.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date))
                return null;
            return JalmetixQRC.GetStudyFiles(Settings.settings.Hhandle, owner, uid, date);
        }

        /// <summary>
        /// Fills the target with what the server has for it: when the target is an order whose
        /// study already exists, its study date and owner are taken from that study; otherwise the
        /// target keeps the order's values and the source owner. With copyFiles the target must be
        /// a stored study.
        /// </summary>
        public static void SetSUIDFromOrders(string owner, string accountID, string studyDate, StudyRecord target, Window parent, bool copyFiles)
        {
            if (string.IsNullOrEmpty(target.Owner))
                target.Owner = owner;
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Study" }, "prdatabase", new string[] { "StudyDate", "Owner", "AccessionNumber" },
                new string[] { "InstanceUID" }, new string[] { SQL.SqlValue(target.UID) }, "", "", "");
            if (rows != null && rows.Count > 0)
            {
                DateTime date;
                if (DateTime.TryParse(rows[0][0], out date))
                    target.SetStudyDateTime(date);
                if (!string.IsNullOrEmpty(rows[0][1]))
                    target.Owner = rows[0][1];
                if (string.IsNullOrEmpty(target.Accession))
                    target.Accession = rows[0][2];
            }
            Logger.Instance.WriteToLogInformation("SetSUIDFromOrders account " + accountID + " from " + studyDate + " to " + target.UID + " " + target.iStudyDate.ToString() + (copyFiles ? " (copy)" : ""));
        }

        /// <summary>
        /// Copies the selected objects to the target study; the source keeps them.
        /// </summary>
        public static void CopyStudyFiles(AssociateStudyOrigin origin, StudyRecord source, List<Record> records, StudyRecord target, Dictionary<string, string> jpegObj, Label progress, string cacheFolder, Window parent)
        {
            MoveObjects(origin, source, records, target, jpegObj, progress, parent, true);
            if (Settings.settings.bCacheMode && Directory.Exists(cacheFolder))
            {
                string targetFolder = Functions.GetCachePath(Settings.settings.Hhandle_Query, target.Owner, target.UID, target.iStudyDate);
                if (!string.IsNullOrEmpty(targetFolder) && targetFolder != cacheFolder)
                    Functions.CopyFilesFolders(cacheFolder, targetFolder);
            }
        }

        /// <summary>
        /// Moves the selected objects to the target study (or to the order's study) and updates
        /// the modified date of both studies.
        /// </summary>
        public static void ChangeAndMoveStudyFiles(AssociateStudyOrigin origin, StudyRecord source, List<Record> records, StudyRecord target, Dictionary<string, string> jpegObj, Label progress, Window parent)
        {
            MoveObjects(origin, source, records, target, jpegObj, progress, parent, false);
        }

        private static void MoveObjects(AssociateStudyOrigin origin, StudyRecord source, List<Record> records, StudyRecord target, Dictionary<string, string> jpegObj, Label progress, Window parent, bool keepOriginal)
        {
            int done = 0;
            foreach (Record rec in records)
            {
                DataRecord record = rec as DataRecord;
                if (record == null)
                    continue;
                string[] parts = record.Cells["filename"].Value.ToString().Split('|');
                if (parts.Length < 4)
                    continue;
                string objectId = parts[0];
                short objType = Convert.ToInt16(parts[1]);
                string fileName = parts[2];
                string desc = record.Cells["filedesc"].Value.ToString();

                List<string> subObjects = new List<string>();
                if (objType == 1 || objType == 6)
                {
                    subObjects.AddRange(fileName.Split('+'));
                }
                else if (objType == (short)Constant.enmPIC_OBJECT_TYPE.ADDITION_OBJECT)
                {
                    // An addition object can carry companions of the same root (a.XML with a.JPG).
                    int dot = fileName.IndexOf(".");
                    string root = dot >= 0 ? fileName.Substring(0, dot) : fileName;
                    if (jpegObj != null && jpegObj.ContainsKey(root))
                    {
                        foreach (string ext in jpegObj[root].Split('|'))
                            subObjects.Add(string.IsNullOrEmpty(ext) ? root : root + "." + ext);
                    }
                    else
                        subObjects.Add(fileName);
                }
                else
                {
                    subObjects.Add("");
                }

                foreach (string sub in subObjects)
                {
                    Structs.MOVE_STUDY_OBJECT_INFO info = new Structs.MOVE_STUDY_OBJECT_INFO();
                    info.szOwner = source.Owner;
                    info.iFromStudyDate = source.iStudyDate;
                    info.szFromStudyInstanceUID = source.UID;
                    info.szFromStudyObjectID = objectId;
                    info.iToStudyDate = target.iStudyDate;
                    info.szToStudyInstanceUID = target.UID;
                    info.szToStudyObjectID = objectId;
                    info.cToSeriesInstanceUID = parts[3];
                    info.cSubObjectName = sub;
                    info.szToStudyObjectDescription = desc;
                    info.bDonotDeleteOriginalObject = keepOriginal;
                    info.szSubObjectName2 = "";
                    info.szToAcc = target.Accession ?? "";
                    info.szToMRN = target.MRN ?? "";
                    info.szFuture = origin == AssociateStudyOrigin.order ? target.order ?? "" : "";
                    int ret = ExternFunctions.pqr_MoveStudyObject(Settings.settings.Hhandle.GetHandle, info);
                    Logger.Instance.WriteToLogInformation((keepOriginal ? "Copy" : "Move") + " object " + objectId + " " + sub + " to " + target.UID + " ret:" + ret.ToString());
                }
                done++;
                if (progress != null)
                {
                    string text = (keepOriginal ? "Copying " : "Associating ") + done.ToString() + "/" + records.Count.ToString();
                    progress.Dispatcher.Invoke(new Action(() => progress.Content = text));
                }
            }
            if (!keepOriginal)
                Common.AuditEvent(7, source.UID, source.iStudyDate.ToString(), "Series Associated to " + target.UID, source.Owner);
            Common.AuditEvent(7, target.UID, target.iStudyDate.ToString(), "Series Associated from " + source.UID, target.Owner);
        }

        /// <summary>
        /// After every series was moved away the emptied study is deleted, together with its patient
        /// when no other study of that owner and MRN is left.
        /// </summary>
        public static void DeleteStudyAfterMerge(StudyRecord source, StudyRecord edited)
        {
            if (!JalmetixQRC.ValidatePqrHandle(Settings.settings.Hhandle, null, 10))
                return;
            int nRes = ExternFunctions.pqr_smgdb_DeleteStudy(Settings.settings.Hhandle.GetHandle, source.Owner, source.UID);
            if (nRes != 0)
            {
                Logger.Instance.WriteToLogInformation("DeleteStudyAfterMerge failed: " + nRes.ToString());
                return;
            }
            Common.AuditEvent(10, source.UID, source.iStudyDate.ToString(), "Study Delete after merge", source.Owner);
            if (SQL.Select_Stmt_Count(new string[] { "Study" }, "prdatabase", new string[] { "Owner", "MRN" }, new string[] { SQL.SqlValue(source.Owner), SQL.SqlValue(source.MRN) }, "") == 0)
                ExternFunctions.pqr_smgdb_DeletePatient(Settings.settings.Hhandle.GetHandle, source.Owner, source.MRN);
            edited.MRN = "";
            edited.Fullname = "";
        }
    }
}
