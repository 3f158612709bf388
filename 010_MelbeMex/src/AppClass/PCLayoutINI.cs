/*
 * Reads the dashboard's per-user layout options from PCLayout.ini through ReadWriteINIfile and
 * offers them in two ways. InitialGlobalVariables copies one set of values into
 * SyroTec.Settings.settings. Each nested holder class reads its own keys in a private constructor
 * the first time its Instance property is read. The ReadBool, ReadInt, ReadString and ReadColor
 * helpers turn raw text into typed values and fall back to a caller-given default.
 * ResetGlobalSettings nulls the holders and reloads the globals, so each holder is rebuilt from
 * the file on next use. GeneralSetting builds SettingButtonOptions, and Appearance converts
 * wet-notes colours already in the global settings, so InitialGlobalVariables has to run before
 * Appearance is first built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

using Microsoft.Win32;

using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// The user's layout settings kept in PCLayout.ini (in settings.INIPath). Each holder reads its
    /// keys when it is first used; the settings window writes the same sections and keys, and
    /// ResetGlobalSettings makes every holder read the file again.
    /// </summary>
    public static class PCLayoutINI
    {
        /// <summary>
        /// INIPath is joined to the file name without adding a separator, so it must already end
        /// with one. The getter is evaluated on every use, so a changed INIPath takes effect on the
        /// next read.
        /// </summary>
        internal static string INIFile
        {
            get { return SyroTec.Settings.settings.INIPath + "PCLayout.ini"; }
        }

        /// <summary>
        /// "1" is true and "0" is false; a missing or other value gives defaultValue.
        /// </summary>
        internal static bool ReadBool(string section, string key, string ini, bool defaultValue)
        {
            string val = ReadWriteINIfile.ReadString(section, key, ini);
            if (val == "1")
                return true;
            if (val == "0")
                return false;
            // This fallback is why callers can pass true as the default. For example, every
            // Dashboard Active Status flag stays on until the file holds exactly "0"; "true", " 1"
            // or "yes" also fall through to here.
            return defaultValue;
        }

        internal static int ReadInt(string section, string key, string ini, int defaultValue)
        {
            int val;
            // int.TryParse accepts surrounding spaces and a sign, so " 5" gives 5 and "-1" gives
            // -1. Empty text, "5.0" or a number beyond the int range returns defaultValue.
            return int.TryParse(ReadWriteINIfile.ReadString(section, key, ini), out val) ? val : defaultValue;
        }

        internal static string ReadString(string section, string key, string ini, string defaultValue)
        {
            string val = ReadWriteINIfile.ReadString(section, key, ini);
            // Only the empty string is replaced; whitespace-only text is returned as it stands.
            // For example, a missing "Selected View" returns the "0" its caller passes.
            return val == "" ? defaultValue : val;
        }

        /// <summary>
        /// The lines of a section as key/value pairs, split at the first '='. Lines without '='
        /// are skipped.
        /// </summary>
        internal static Dictionary<string, string> ReadSectionPairs(string section, string ini)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string[] lines = ReadWriteINIfile.ReadSection(section, ini);
            // A null section gives an empty dictionary, so callers can enumerate the result
            // without checking.
            if (lines == null)
                return dic;
            foreach (string line in lines)
            {
                int i = line.IndexOf('=');
                // An index of 0 means the line starts with '=', which would give an empty key, so
                // such lines are skipped along with lines that have no '='.
                if (i <= 0)
                    continue;
                // Only the first '=' splits the line, so "a = b=c" gives key "a" and value "b=c"
                // after trimming. A key that appears again overwrites the earlier value.
                dic[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return dic;
        }

        /// <summary>
        /// Copies the layout values that live in the global settings from PCLayout.ini.
        /// </summary>
        public static void InitialGlobalVariables()
        {
            // Values that pass the current global as their default keep it when the key is
            // missing. Priors, the three format indexes and the flags passed false are reset to 0
            // or false instead, so calling this again after a reset does not keep stale values for
            // them.
            string ini = INIFile;
            SyroTec.Settings.settings.Priors = ReadInt("Power List", "NumPrior", ini, 0);
            SyroTec.Settings.settings.MaxSTATFixed = ReadInt("Power List", "STAT Topmost Max", ini, SyroTec.Settings.settings.MaxSTATFixed);
            SyroTec.Settings.settings.Polling_Interval = ReadInt("Power List", "PollingDuration", ini, SyroTec.Settings.settings.Polling_Interval);
            // The dashboard font size name scales the standard 12 like the report preview does:
            // Small 0.9, Large 1.1, Very Large 1.3, anything else 1.
            switch (ReadWriteINIfile.ReadString("Power List", "Font Size in Dashboard", ini))
            {
                case "Small":
                    // 12 × 0.9 gives 10.8, Large gives 13.2 and Very Large about 15.6 as a double.
                    // "Normal", a missing key or any other text leaves 12.
                    SyroTec.Settings.settings.Font_Size = 12 * 0.9;
                    break;
                case "Large":
                    SyroTec.Settings.settings.Font_Size = 12 * 1.1;
                    break;
                case "Very Large":
                    SyroTec.Settings.settings.Font_Size = 12 * 1.3;
                    break;
                default:
                    SyroTec.Settings.settings.Font_Size = 12;
                    break;
            }
            SyroTec.Settings.settings.TimeFormatIndex = ReadInt("Power List", "StudyTimeFormat", ini, 0);
            SyroTec.Settings.settings.DateFormatIndex = ReadInt("Power List", "StudyDateFormat", ini, 0);
            SyroTec.Settings.settings.IsMilitary = ReadBool("Power List", "Use Military Time", ini, false);
            SyroTec.Settings.settings.UnitFormatIndex = ReadInt("Power List", "UnitFormat", ini, 0);
            SyroTec.Settings.settings.bPrefetchStudy = ReadBool("Power List", "Prefetch Study", ini, false);
            SyroTec.Settings.settings.PREFETCH_NUMBER = ReadInt("Power List", "Prefetch Study Number", ini, SyroTec.Settings.settings.PREFETCH_NUMBER);
            SyroTec.Settings.settings.notifyUpdate = ReadBool("Power List", "NotifyUpdate", ini, SyroTec.Settings.settings.notifyUpdate);
            SyroTec.Settings.settings.EmbeddedImagesColumns = ReadInt("Dashboard_ReportConfiguration", "EmbeddedImgsRow", ini, SyroTec.Settings.settings.EmbeddedImagesColumns);
            SyroTec.Settings.settings.bDNS_Setting = ReadBool("Dashboard_ReportConfiguration", "Use DNS Transcription", ini, false);

            // Every colour comes from this one section. Each ReadColor call passes the colour
            // already in the global settings as its default, so a missing or non-numeric key keeps
            // the built-in colour instead of clearing it.
            const string sc = "Dashboard Status Colors";
            SyroTec.Settings.settings.Study_Status_ConfirmedColor = ReadColor(sc, "Confirmed", ini, SyroTec.Settings.settings.Study_Status_ConfirmedColor);
            SyroTec.Settings.settings.Study_Status_RptDeliverColor = ReadColor(sc, "Rpt Delivered", ini, SyroTec.Settings.settings.Study_Status_RptDeliverColor);
            SyroTec.Settings.settings.Study_Status_InprogressColor = ReadColor(sc, "In Progress", ini, SyroTec.Settings.settings.Study_Status_InprogressColor);
            SyroTec.Settings.settings.Study_Status_STATColor = ReadColor(sc, "STAT", ini, SyroTec.Settings.settings.Study_Status_STATColor);
            SyroTec.Settings.settings.Study_Status_PendingColor = ReadColor(sc, "Pending", ini, SyroTec.Settings.settings.Study_Status_PendingColor);
            SyroTec.Settings.settings.Study_Status_ReadingColor = ReadColor(sc, "Reading", ini, SyroTec.Settings.settings.Study_Status_ReadingColor);
            SyroTec.Settings.settings.Study_Status_ReadColor = ReadColor(sc, "Read", ini, SyroTec.Settings.settings.Study_Status_ReadColor);
            SyroTec.Settings.settings.Study_Status_RptCreatedColor = ReadColor(sc, "Rpt Created", ini, SyroTec.Settings.settings.Study_Status_RptCreatedColor);
            SyroTec.Settings.settings.Study_Status_RptSignedColor = ReadColor(sc, "Rpt Signed", ini, SyroTec.Settings.settings.Study_Status_RptSignedColor);
            SyroTec.Settings.settings.Study_Status_ToBeConfirmedColor = ReadColor(sc, "To be Confirmed", ini, SyroTec.Settings.settings.Study_Status_ToBeConfirmedColor);
            SyroTec.Settings.settings.Study_Status_EditedColor = ReadColor(sc, "Edited", ini, SyroTec.Settings.settings.Study_Status_EditedColor);
            SyroTec.Settings.settings.Study_Status_RetrievingColor = ReadColor(sc, "Retrieving", ini, SyroTec.Settings.settings.Study_Status_RetrievingColor);
            SyroTec.Settings.settings.Study_Status_UntouchedColor = ReadColor(sc, "Untouched", ini, SyroTec.Settings.settings.Study_Status_UntouchedColor);
            SyroTec.Settings.settings.WetNotes_Background = ReadColor(sc, "WNBack", ini, SyroTec.Settings.settings.WetNotes_Background);
            SyroTec.Settings.settings.WetNotes_Foreground = ReadColor(sc, "WNFore", ini, SyroTec.Settings.settings.WetNotes_Foreground);
            SyroTec.Settings.settings.Order_Status_OrderColor = ReadColor(sc, "Ordered", ini, SyroTec.Settings.settings.Order_Status_OrderColor);
            SyroTec.Settings.settings.Order_Status_CancelColor = ReadColor(sc, "Cancelled", ini, SyroTec.Settings.settings.Order_Status_CancelColor);
            SyroTec.Settings.settings.Order_Status_ImageReadyColor = ReadColor(sc, "Images Ready", ini, SyroTec.Settings.settings.Order_Status_ImageReadyColor);
            SyroTec.Settings.settings.Order_Status_OpenScheduleColor = ReadColor(sc, "Open/Scheduled", ini, SyroTec.Settings.settings.Order_Status_OpenScheduleColor);
            SyroTec.Settings.settings.Order_Status_ArriveColor = ReadColor(sc, "Arrived", ini, SyroTec.Settings.settings.Order_Status_ArriveColor);
        }

        /// <summary>
        /// A colour stored as a Windows COLORREF number (red + green * 256 + blue * 65536), as
        /// "#RRGGBB"; defaultValue when the key is missing or not a number.
        /// </summary>
        internal static string ReadColor(string section, string key, string ini, string defaultValue)
        {
            int colorref;
            if (!int.TryParse(ReadWriteINIfile.ReadString(section, key, ini), out colorref))
                return defaultValue;
            // The masks pull out the low three bytes and the fourth byte is ignored. For example,
            // 255 (0x0000FF) gives "#FF0000", 65280 gives "#00FF00" and 16711680 gives "#0000FF",
            // because the low byte is red while the text puts red first.
            return string.Format("#{0:X2}{1:X2}{2:X2}", colorref & 0xFF, (colorref >> 8) & 0xFF, (colorref >> 16) & 0xFF);
        }

        /// <summary>
        /// After a login: drops the cached file and every holder, so each reads PCLayout.ini of
        /// the new session again, then reloads the global values.
        /// </summary>
        public static void ResetGlobalSettings()
        {
            // Runs before the holders are nulled and rebuilt, so later reads see the new session's
            // file instead of text kept from the previous one.
            ReadWriteINIfile.Clear();
            // Each assignment goes through the holder's unlocked setter. The next Instance read
            // builds a fresh object, so nothing is read here except by InitialGlobalVariables
            // below.
            GeneralSetting.Instance = null;
            PriorsSetting.Instance = null;
            Report.Instance = null;
            Dictation.Instance = null;
            Appearance.Instance = null;
            XYTSettings.Instance = null;
            SettingButtonOptions.Instance = null;
            StatusDescription.Instance = null;
            StudyGridFollowUp.Instance = null;
            // Runs last, so when Appearance is next built it converts the wet-notes colours just
            // reloaded into the global settings.
            InitialGlobalVariables();
        }

        /// <summary>
        /// Dashboard feature switches, time limits and order options, read once per session from
        /// "Power List" and "OrderConfiguration", plus one registry value.
        /// </summary>
        public class GeneralSetting
        {
            /// <summary>
            /// The field is volatile, so a thread that sees a non-null instance outside the lock
            /// also sees a fully built object. Together with padlock, this lets Instance create the
            /// holder once without locking on every read.
            /// </summary>
            private static volatile GeneralSetting instance = null;
            private static readonly object padlock = new object();

            public bool PlaceUserNameRemark;
            public bool EnableFax;
            public bool EnableEmail;
            public bool bReadingPanel;
            public bool bECGReadingPanel;
            public int reportyears;
            public bool bBatchProcess;
            public bool bBatchECG;
            public bool bPicomArchive;
            public bool bPicomRetrieve;
            public bool bMakeMedia;
            public bool bDiscPublish;
            public bool bPicomMedia;
            public bool bManageStudy;
            public bool bAutoCloseViewer;
            public bool bClassicManageStudy;
            public bool bClassicFiler;
            public bool bClassicDOC;
            public bool bClassicSRI;
            public string DefaultStatus_Order;
            public string DefaultSource_Order;
            public bool bAddFile_Study;
            public bool bClassicApp;
            public bool bShareStudy;
            public bool bAppendNotes;
            public bool bInsertTimeInNotes;
            public bool bShowNumOfOrders;
            public bool showConfNotes;
            public string directLaunchApp;
            public bool PersonalStats;
            public bool bShowSTAT;
            public bool bShowAlert;
            public bool bShowASAP;
            public bool bShowExpire;
            public int STATtm;
            public int ASAP_Tm;
            public int RoutineTm;
            public bool useHours;
            public string SelectViewIndex;
            public bool bCollaborateShare;
            public string alertRemoteIP;
            public string alertRemotePort;
            public bool bPeerReview;
            public bool bDicomRetrieve;
            public bool bStudyConfidential;
            public bool bAddFile_Order;
            public bool bClassicFiler_Order;
            public bool bClassicDOC_Order;
            public bool bClassicSRI_Order;
            public string ButtonStartup_Order;
            public int OrderMaxStudyNumber;
            public int schedulerStart;
            public int schedulerEnd;
            public int schedulerStartM;
            public int schedulerEndM;
            public bool bAutoUploadProfile;
            public string LDAPdomain;
            public bool useLocalPush;
            public int StudyNumber;
            public int NumHoursLink;
            public bool bDictationFiles;
            public List<string> ShortCutStartup;

            /// <summary>
            /// Private, so the only way to build one is the Instance getter, which always passes
            /// INIFile.
            /// </summary>
            private GeneralSetting(string ini)
            {
                PlaceUserNameRemark = ReadBool("Power List", "LoginRemarks", ini, false);
                EnableFax = ReadBool("Power List", "FaxFromClient", ini, false);
                EnableEmail = ReadBool("Power List", "EmailFromClient", ini, false);
                // Stored inverted: the keys name the disabled state.
                bReadingPanel = !ReadBool("Power List", "Disable Reading Panel", ini, false);
                bECGReadingPanel = !ReadBool("Power List", "Disable ECG Reading Panel", ini, false);
                reportyears = ReadInt("Power List", "Report years", ini, 0);
                bBatchProcess = ReadBool("Power List", "Enable Batch Process", ini, false);
                bBatchECG = ReadBool("Power List", "Enable Batch ECG", ini, false);
                bPicomArchive = ReadBool("Power List", "Enable Picom Archive", ini, false);
                bPicomRetrieve = ReadBool("Power List", "Enable Picom Retrieve", ini, false);
                bMakeMedia = ReadBool("Power List", "Enable Make Media", ini, false);
                bDiscPublish = ReadBool("Power List", "Enable Disc Publish", ini, false);
                bPicomMedia = ReadBool("Power List", "Enable Picom Media", ini, false);
                bManageStudy = ReadBool("Power List", "Enable Manage Study", ini, false);
                bAutoCloseViewer = ReadBool("Power List", "KillAppOnLockOut", ini, false);
                bClassicManageStudy = ReadBool("Power List", "Classic Manage Study", ini, false);
                bClassicFiler = ReadBool("Power List", "Classic Picom Filer", ini, false);
                bClassicDOC = ReadBool("Power List", "Classic Picom DOC", ini, false);
                bClassicSRI = ReadBool("Power List", "Classic Picom SRI", ini, false);
                // These strings are taken through ReadWriteINIfile.ReadString without a default,
                // so they hold whatever that call returns for a missing key.
                DefaultStatus_Order = ReadWriteINIfile.ReadString("OrderConfiguration", "DefaultStudyStatus", ini);
                DefaultSource_Order = ReadWriteINIfile.ReadString("OrderConfiguration", "DefaultNewStudySource", ini);
                bAddFile_Study = ReadBool("Power List", "Add File", ini, false);
                bClassicApp = ReadBool("Power List", "Classic Apps", ini, false);
                bShareStudy = ReadBool("Power List", "ShareStudy", ini, false);
                bAppendNotes = ReadBool("Power List", "NotesReadOnly", ini, false);
                bInsertTimeInNotes = ReadBool("Power List", "InsertTimeInNotes", ini, false);
                bShowNumOfOrders = ReadBool("Power List", "ShowNumOfOrders", ini, false);
                showConfNotes = ReadBool("Power List", "ConfNotes", ini, false);
                directLaunchApp = ReadWriteINIfile.ReadString("Power List", "DirectLaunchApp", ini);
                PersonalStats = ReadBool("Power List", "PersonalStats", ini, false);
                bShowSTAT = ReadBool("Power List", "Show STAT", ini, false);
                bShowAlert = ReadBool("Power List", "Show Alert", ini, false);
                bShowASAP = ReadBool("Power List", "Show ASAP", ini, false);
                bShowExpire = ReadBool("Power List", "Show Expired", ini, false);
                STATtm = ReadInt("Power List", "STAT Time", ini, 0);
                ASAP_Tm = ReadInt("Power List", "ASAP Time", ini, 0);
                RoutineTm = ReadInt("Power List", "Routine Time", ini, 0);
                useHours = ReadBool("Power List", "Use Hours", ini, false);
                // Kept as text, with "0" when the key is empty.
                SelectViewIndex = ReadString("Dashboard View", "Selected View", ini, "0");
                bCollaborateShare = ReadBool("Power List", "Collaborate and Share", ini, false);
                alertRemoteIP = ReadWriteINIfile.ReadString("Power List", "Remote Alert Server Host", ini);
                alertRemotePort = ReadWriteINIfile.ReadString("Power List", "Remote Alert Server Port", ini);
                bPeerReview = ReadBool("Power List", "Peer Review", ini, false);
                bDicomRetrieve = ReadBool("Power List", "Enable Dicom Retrieve", ini, false);
                bStudyConfidential = ReadBool("Power List", "Study Confidential", ini, false);
                bAddFile_Order = ReadBool("OrderConfiguration", "Add File", ini, false);
                bClassicFiler_Order = ReadBool("OrderConfiguration", "Classic Picom Filer", ini, false);
                bClassicDOC_Order = ReadBool("OrderConfiguration", "Classic Picom DOC", ini, false);
                bClassicSRI_Order = ReadBool("OrderConfiguration", "Classic Picom SRI", ini, false);
                ButtonStartup_Order = ReadWriteINIfile.ReadString("OrderConfiguration", "SearchButtonAtStartUp", ini);
                OrderMaxStudyNumber = ReadInt("OrderConfiguration", "NumStudy", ini, 0);
                schedulerStart = ReadInt("OrderConfiguration", "Scheduler Start", ini, 0);
                // With the defaults, Start 0 and Start Minute 0 through End 23 and End Minute 59
                // make the scheduler day run from 0:00 to 23:59 when all four keys are missing.
                schedulerEnd = ReadInt("OrderConfiguration", "Scheduler End", ini, 23);
                schedulerStartM = ReadInt("OrderConfiguration", "Scheduler Start Minute", ini, 0);
                schedulerEndM = ReadInt("OrderConfiguration", "Scheduler End Minute", ini, 59);
                bAutoUploadProfile = ReadBool("Power List", "AutoProfileUploadLogoff", ini, false);
                // Read from the local-machine registry, not from PCLayout.ini, so it does not
                // depend on the session's file. It is still read again whenever
                // ResetGlobalSettings drops this holder.
                LDAPdomain = ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "LdapDomain", Registry.LocalMachine, RegistryValueKind.String);
                useLocalPush = ReadBool("Power List", "LocalPush", ini, false);
                StudyNumber = ReadInt("Power List", "NumStudy", ini, 0);
                // The settings window of a study writes this key; 24 hours when it is missing.
                NumHoursLink = ReadInt("Power List", "NumHours4LinkStudy", ini, 24);
                bDictationFiles = ReadBool("Power List", "DictationFiles", ini, false);
                // Building GeneralSetting also builds SettingButtonOptions if needed. The list is
                // a copy, so options added to ButtonOptions later do not appear here until this
                // holder is rebuilt. ButtonOptions [A, B] gives [A, B, "Last Selected"].
                ShortCutStartup = new List<string>(SettingButtonOptions.Instance.ButtonOptions);
                ShortCutStartup.Add("Last Selected");
            }

            /// <summary>
            /// The first get builds the holder under padlock. The setter stores without locking;
            /// ResetGlobalSettings uses it with null to force the next get to rebuild.
            /// </summary>
            public static GeneralSetting Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new GeneralSetting(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// Options for choosing, matching and prefetching prior studies, mostly from "Power List".
        /// Several counts (PriorNumber, PrefetchStudyNum, PrefetchThreadNum, DicomPriorNumber) are
        /// kept as the text in the file.
        /// </summary>
        public class PriorsSetting
        {
            private static volatile PriorsSetting instance = null;
            private static readonly object padlock = new object();

            public string PriorNumber;
            public string MatchBodyPartStart;
            public bool isMatchMod;
            public bool isBodyPart;
            public string MatchDescStart;
            public bool isMatchDesc;
            public bool isDisplayPriorList;
            public bool isExamCode;
            public bool excludeWebLinkPriors;
            public bool timelineStudyImagesOnly;
            public bool dualXYT;
            public bool AiBasedPrior;
            public int AiBasedPriorRelevance;
            /// <summary>
            /// Primary modality bit to the bits of the modalities relevant to it ("MatchModV2").
            /// </summary>
            public Dictionary<ulong, ulong> PrimaryAndRelevant;
            public bool NotNewerStudy;
            public bool IsLocalCache;
            public bool isPrefetch;
            public string PrefetchStudyNum;
            public string PrefetchThreadNum;
            public string PrefetchUnpackNum;
            public bool isPropel;
            public string prefetchStudyStatus;
            public bool prefetchStudyQAHOLD;
            public bool DisableStreaming;
            public bool unpackCTMR;
            public bool unpackUS;
            public string DicomPriorNumber;

            private PriorsSetting(string ini)
            {
                // The same "NumPrior" key is also parsed to an int into settings.Priors by
                // InitialGlobalVariables. Here it stays text, with "0" when empty.
                PriorNumber = ReadString("Power List", "NumPrior", ini, "0");
                MatchBodyPartStart = ReadString("Power List", "MatchStudyChar", ini, "0");
                isMatchMod = ReadBool("Power List", "MatchMod", ini, false);
                isBodyPart = ReadBool("Power List", "MatchStudy", ini, false);
                MatchDescStart = ReadString("Power List", "iMatchStudyDesc", ini, "0");
                isMatchDesc = ReadBool("Power List", "StudyDescMatch", ini, false);
                isDisplayPriorList = ReadBool("Power List", "DisplayPriorList", ini, false);
                isExamCode = ReadBool("Power List", "Match Exam Code", ini, false);
                excludeWebLinkPriors = ReadBool("Power List", "WebLink Exclude Priors", ini, false);
                timelineStudyImagesOnly = ReadBool("Power List", "Time Line Studies with Images only", ini, false);
                dualXYT = ReadBool("Power List", "Dual XYT", ini, false);
                AiBasedPrior = ReadBool("Power List", "AIBasedPrior", ini, false);
                AiBasedPriorRelevance = ReadInt("Power List", "AIBasedPriorRelevance", ini, 0);
                // Parsed once when the holder is built; GetPrimaryAndRelevant replaces the map for
                // the rest of the session.
                PrimaryAndRelevant = ParsePrimaryAndRelevant(ReadWriteINIfile.ReadString("Power List", "MatchModV2", ini));
                NotNewerStudy = ReadBool("Power List", "Do not include newer studies", ini, false);
                // Unlike most switches here, the local cache is on unless the file holds "0".
                IsLocalCache = ReadBool("Power List", "Enable Local Cache", ini, true);
                isPrefetch = ReadBool("Power List", "Prefetch Study", ini, false);
                PrefetchStudyNum = ReadWriteINIfile.ReadString("Power List", "Prefetch Study Number", ini);
                PrefetchThreadNum = ReadWriteINIfile.ReadString("Power List", "Prefetch Threads Number", ini);
                PrefetchUnpackNum = ReadWriteINIfile.ReadString("Power List", "Prefetch Unpacks Number", ini);
                isPropel = ReadBool("Power List", "Prefetch Pre-compress Images", ini, false);
                prefetchStudyStatus = ReadWriteINIfile.ReadString("Power List", "Prefetch Study Status", ini);
                prefetchStudyQAHOLD = ReadBool("Power List", "Include QAHOLD Studies", ini, false);
                DisableStreaming = ReadBool("Power List", "DisableImgStreaming", ini, false);
                unpackCTMR = ReadBool("Power List", "PrefetchUnpackCTMR", ini, false);
                unpackUS = ReadBool("Power List", "PrefetchUnpack24bit", ini, false);
                DicomPriorNumber = ReadString("Power List", "NumDicomPrior", ini, "0");
            }

            /// <summary>
            /// "primary:relevant" pairs of modality bit values joined by ';', e.g. "2:6;4:4" (CT
            /// with CT and MR, MR with MR). "-1", empty or unreadable pairs give no entry.
            /// </summary>
            public static Dictionary<ulong, ulong> ParsePrimaryAndRelevant(string value)
            {
                Dictionary<ulong, ulong> map = new Dictionary<ulong, ulong>();
                if (string.IsNullOrEmpty(value))
                    return map;
                // Tracing "2:6;4:4" gives entries 2→6 and 4→4. "-1" splits into a single part and
                // is skipped, as is an empty pair left by a trailing ';' or a pair whose numbers
                // do not parse as ulong. A repeated primary keeps the last value.
                foreach (string pair in value.Split(';'))
                {
                    string[] parts = pair.Split(':');
                    ulong primary, relevant;
                    if (parts.Length == 2 && ulong.TryParse(parts[0], out primary) && ulong.TryParse(parts[1], out relevant))
                        map[primary] = relevant;
                }
                return map;
            }

            /// <summary>
            /// Keeps the map for this session and gives the text stored under "MatchModV2".
            /// </summary>
            public string GetPrimaryAndRelevant(Dictionary<ulong, ulong> map)
            {
                // The passed dictionary itself is kept, so later changes the caller makes to it
                // show here too. The text follows the dictionary's enumeration order: {2→6, 4→4}
                // gives "2:6;4:4" and an empty map gives "". Nothing is written to the file here.
                PrimaryAndRelevant = map;
                return string.Join(";", map.Select(kv => kv.Key.ToString() + ":" + kv.Value.ToString()));
            }

            public static PriorsSetting Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new PriorsSetting(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// Reading panel and report options from "Dashboard_ReportConfiguration",
        /// "ReportPatientData" and "Dashboard_ReportButtons".
        /// </summary>
        public class Report
        {
            private static volatile Report instance = null;
            private static readonly object padlock = new object();

            public bool bTXT;
            public bool bPhilipSpeechMic;
            public bool bPhyName;
            public bool bPushRecord;
            public bool bPrefix;
            public string Prefix;
            public bool bDictateName;
            public bool bTranscribName;
            public string PhysicianName;
            public bool bTimeStamp;
            public bool bSimpleTimeStamp;
            public bool NPI;
            public bool bRefPhy;
            public bool bNotes;
            public string sNotes;
            public bool bStudyDesc;
            public string sStudyDesc;
            public bool bDiagCode;
            public Dictionary<string, string> ReportDiagCode;
            public bool bDiagCodeUserProfile;
            public bool bDiagCodeOrder;
            public string modality_mandatory;
            public bool isSign_mandatory;
            public bool bInstitute;
            public string sInstitute;
            public bool bFollowup;
            public bool bReason;
            public bool bCopyDx;
            public bool btemplate;
            public bool bStudyListOpen;
            public bool bSplitScreen;
            public bool bSelfreport;
            public bool bSRI;
            public bool bDictation;
            public bool bReportBank;
            public bool bReportNoOrder;
            public bool bCloseReportPanel;
            public string SaveVRstatus;
            public bool bDeleteVR;
            public Color rptBKColor;
            public bool bDNS;
            public bool bDM1;
            public bool bCloseViewer;
            public bool bAddAddendumn;
            public bool bReadingPanelMax;
            public bool bShowImageViewer;
            public bool bMostRecentPrior;
            public bool bWarnXYZUnread;
            public bool bReportInsightsReview;
            public string reportInsighstKeyword;
            public bool bExplicitSRIAddendumn;
            public float fontsize;

            private Report(string ini)
            {
                const string rc = "Dashboard_ReportConfiguration";
                const string pd = "ReportPatientData";
                bTXT = ReadBool(rc, "ReportExtension", ini, false);
                bPhilipSpeechMic = ReadBool(rc, "SpeechMike", ini, false);
                bPhyName = ReadBool(rc, "PhyName", ini, false);
                bPushRecord = ReadBool(rc, "Push to record", ini, false);
                bPrefix = ReadBool(rc, "Include Prefix", ini, false);
                Prefix = ReadWriteINIfile.ReadString(rc, "Prefix", ini);
                bDictateName = ReadBool(rc, "DictateName", ini, false);
                bTranscribName = ReadBool(rc, "TranscribName", ini, false);
                PhysicianName = ReadWriteINIfile.ReadString(pd, "ReadingPhyTitle", ini);
                bTimeStamp = ReadBool(rc, "TimeStamp", ini, false);
                bSimpleTimeStamp = ReadBool(rc, "SimpleTimeStamp", ini, false);
                NPI = ReadBool(rc, "NPI", ini, false);
                bRefPhy = ReadBool(pd, "RefPhy", ini, false);
                bNotes = ReadBool(pd, "Notes", ini, false);
                sNotes = ReadWriteINIfile.ReadString(pd, "NotesTitle", ini);
                bStudyDesc = ReadBool(pd, "StudyDesc", ini, false);
                sStudyDesc = ReadWriteINIfile.ReadString(pd, "StudyDescTitle", ini);
                bDiagCode = ReadBool(pd, "ReportDiagnosticCode", ini, false);
                // The whole section, read as title pairs through ReadSectionPairs; an empty
                // dictionary when the section is missing.
                ReportDiagCode = ReadSectionPairs("Dashboard_ReportDiagnosticCodeTitle", ini);
                bDiagCodeUserProfile = ReadBool(pd, "UserProfileDiagnosticCode", ini, false);
                bDiagCodeOrder = ReadBool(pd, "OrderDiagnosticCode", ini, false);
                // Kept as text with "0" when empty, as is SaveVRstatus below.
                modality_mandatory = ReadString(rc, "Mandatory modalities", ini, "0");
                isSign_mandatory = ReadBool(rc, "Diagnosis code mandatory mode", ini, false);
                bInstitute = ReadBool(pd, "Institution", ini, false);
                sInstitute = ReadWriteINIfile.ReadString(pd, "InstitutionName", ini);
                bFollowup = ReadBool("Dashboard_ReportButtons", "FollowUp", ini, false);
                bReason = ReadBool("Dashboard_ReportButtons", "Reason", ini, false);
                bCopyDx = ReadBool(rc, "CopyDxCodeToRemarks", ini, false);
                btemplate = ReadBool(rc, "TemplateDownload", ini, false);
                bStudyListOpen = ReadBool(rc, "KeepStudyListOpen", ini, false);
                bSplitScreen = ReadBool(rc, "Split Screen in Reading Panel", ini, false);
                // Stored inverted: "Not use Self-reporting" = "0" means self-reporting is on.
                bSelfreport = !ReadBool(rc, "Not use Self-reporting", ini, false);
                bSRI = ReadBool(rc, "Use SRI", ini, false);
                bDictation = ReadBool(rc, "Use Dictation", ini, false);
                bReportBank = ReadBool(rc, "Use Report Bank", ini, false);
                bReportNoOrder = ReadBool(rc, "Show No. Orders", ini, false);
                bCloseReportPanel = ReadBool(rc, "Close Report Panel upon Dictation/Signoff", ini, false);
                SaveVRstatus = ReadString(rc, "Change study status when Save VR", ini, "0");
                bDeleteVR = ReadBool(rc, "Delete all audio clips upon signing report", ini, false);
                // Stays white unless the key holds text that ColorConverter accepts, such as a
                // colour name or "#RRGGBB". Text that raises FormatException is ignored and leaves
                // white.
                rptBKColor = Colors.White;
                string color = ReadWriteINIfile.ReadString(rc, "Self-report background color", ini);
                if (color != "")
                {
                    try
                    {
                        rptBKColor = (Color)ColorConverter.ConvertFromString(color);
                    }
                    catch (FormatException)
                    {
                    }
                }
                bDNS = ReadBool(rc, "Use DNS Transcription", ini, false);
                bDM1 = ReadBool(rc, "Use Dragon Medical One Transcription", ini, false);
                bCloseViewer = ReadBool(rc, "Close Viewers upon closing reading panel", ini, false);
                // Inverted like bSelfreport: a missing key or "0" gives true, and only "1" under
                // "NotCreateAddendumn" turns addenda off.
                bAddAddendumn = !ReadBool(rc, "NotCreateAddendumn", ini, false);
                bReadingPanelMax = ReadBool(rc, "Maximize Reading Panel", ini, false);
                bShowImageViewer = ReadBool(rc, "Show Image Viewer", ini, false);
                bMostRecentPrior = ReadBool(rc, "Show Most Recent Relavant Study Signed Report First", ini, false);
                bWarnXYZUnread = ReadBool(rc, "Warn XYZ Unread Images", ini, false);
                bReportInsightsReview = ReadBool(rc, "Report Insights Review", ini, false);
                reportInsighstKeyword = ReadWriteINIfile.ReadString(rc, "Report Insights Keyword", ini);
                bExplicitSRIAddendumn = ReadBool(rc, "Explicit Addendum in SRI", ini, false);
                // Read as an int with a default of 10 and stored in a float, so fractional sizes
                // in the file fall back to 10.
                fontsize = ReadInt(rc, "Font Size", ini, 10);
            }

            public static Report Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new Report(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// Dictation status names and switches from "Power List". The two address strings are kept
        /// as raw text without a default.
        /// </summary>
        public class Dictation
        {
            private static volatile Dictation instance = null;
            private static readonly object padlock = new object();

            public string sDictStatus;
            public string sFinalDicStatus;
            public bool bForceDictationFollowUp;
            public bool bDisablePrelimDictOption;
            public bool bUpdateDictStatusInFollowUp;
            public bool bDicWinApp;
            public string IPAddToSendAccessionNum;
            public string PortToSendAccessionNum;

            private Dictation(string ini)
            {
                sDictStatus = ReadWriteINIfile.ReadString("Power List", "DictStudyStatus", ini);
                sFinalDicStatus = ReadWriteINIfile.ReadString("Power List", "FinalDictStudyStatus", ini);
                bForceDictationFollowUp = ReadBool("Power List", "ForceDictationFollowUp", ini, false);
                bDisablePrelimDictOption = ReadBool("Power List", "DisablePrelimDictOption", ini, false);
                bUpdateDictStatusInFollowUp = ReadBool("Power List", "UpdateDictStatusInFollowUp", ini, false);
                bDicWinApp = ReadBool("Power List", "Play dictation in Windows default app", ini, false);
                IPAddToSendAccessionNum = ReadWriteINIfile.ReadString("Power List", "IPAddToSendAccessionNum", ini);
                PortToSendAccessionNum = ReadWriteINIfile.ReadString("Power List", "PortToSendAccessionNum", ini);
            }

            public static Dictation Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new Dictation(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// Display options, study-status activity flags and the search-field switches for the study
        /// and order lists.
        /// </summary>
        public class Appearance
        {
            private static volatile Appearance instance = null;
            private static readonly object padlock = new object();

            public int MaxSTATFixed;
            public string FontSize;
            public bool m_isMilitaryTime;
            public string Language;
            public Color WetNotes_Back;
            public Color WetNotes_Fore;

            public bool bActiveSTAT;
            public bool bActivePending;
            public bool bActiveReading;
            public bool bActiveRead;
            public bool bActiveRptCreate;
            public bool bActiveRptSign;
            public bool bActiveRptDel;
            public bool bActiveToConfirm;
            public bool bActiveEdit;
            public bool bActiveConfirm;
            public bool bActiveUntouch;
            /// <summary>
            /// Study status name to its active flag; "Cleared", "Retrieving" and "In Progress"
            /// are always active.
            /// </summary>
            public Dictionary<string, bool> ActiveStatus_Study;

            public bool MRN_study, LN_study, FN_study, ON_study, DOB_study, Sex_study, SSN_study, Priority_study, Source_study, Owner_study,
                Status_study, Acc_study, Order_study, Desc_study, ReadPhy_study, ReferPhy_study, Location_study, Remarks_study, Reason_study,
                Diagnosis_study, Followup_study, Examcode_study, Prefix_Wildcard, Tech_study, Notes_study, Age_Range;
            public bool MRN_order, LN_order, FN_order, DOB_order, Sex_order, SSN_order, Priority_order, Owner_order, Status_order, Acc_order,
                Order_order, Desc_order, ReferPhy_order, Location_order, Billstatus_order, Department_order, VisitID_order, ProcID_Order,
                StationAE_order, Source_order;

            private Appearance(string ini)
            {
                // Read separately from settings.MaxSTATFixed, which InitialGlobalVariables fills
                // from the same key. Here a missing key gives 0.
                MaxSTATFixed = ReadInt("Power List", "STAT Topmost Max", ini, 0);
                FontSize = ReadString("Power List", "Font Size in Dashboard", ini, "Normal");
                m_isMilitaryTime = ReadBool("Power List", "Use Military Time", ini, false);
                Language = ReadWriteINIfile.ReadString("Power List", "Language", ini);
                // Converted from the global settings, not from the file, so these colours are only
                // as current as the last InitialGlobalVariables call before this holder was built.
                WetNotes_Back = Functions.HexStringToColor(SyroTec.Settings.settings.WetNotes_Background);
                WetNotes_Fore = Functions.HexStringToColor(SyroTec.Settings.settings.WetNotes_Foreground);

                const string st = "Dashboard Active Status";
                // Every status defaults to active, so only a "0" in the file turns one off.
                bActiveSTAT = ReadBool(st, "STAT", ini, true);
                bActivePending = ReadBool(st, "Pending", ini, true);
                bActiveReading = ReadBool(st, "Reading", ini, true);
                bActiveRead = ReadBool(st, "Read", ini, true);
                bActiveRptCreate = ReadBool(st, "Rpt Created", ini, true);
                bActiveRptSign = ReadBool(st, "Rpt Signed", ini, true);
                bActiveRptDel = ReadBool(st, "Rpt Delivered", ini, true);
                bActiveToConfirm = ReadBool(st, "To be Confirmed", ini, true);
                bActiveEdit = ReadBool(st, "Edited", ini, true);
                bActiveConfirm = ReadBool(st, "Confirmed", ini, true);
                bActiveUntouch = ReadBool(st, "Untouched", ini, true);
                // The dictionary holds copies of the bool values, so later changes to the bActive
                // fields do not reach it. The three statuses at the end have no key in the file
                // and are fixed to true.
                ActiveStatus_Study = new Dictionary<string, bool>
                {
                    { "STAT", bActiveSTAT },
                    { "Pending", bActivePending },
                    { "Reading", bActiveReading },
                    { "Read", bActiveRead },
                    { "Rpt Created", bActiveRptCreate },
                    { "Rpt Signed", bActiveRptSign },
                    { "Rpt Delivered", bActiveRptDel },
                    { "To be Confirmed", bActiveToConfirm },
                    { "Edited", bActiveEdit },
                    { "Confirmed", bActiveConfirm },
                    { "Untouched", bActiveUntouch },
                    { "Retrieving", true },
                    { "In Progress", true },
                    { "Cleared", true }
                };

                // The search-field keys are the localized field names, as the settings window
                // writes them.
                const string fs = "Enable Search Fields For Study";
                MRN_study = ReadBool(fs, Functions.GetString("resPatientID"), ini, true);
                LN_study = ReadBool(fs, Functions.GetString("resLastName"), ini, true);
                FN_study = ReadBool(fs, Functions.GetString("resFirstName"), ini, true);
                ON_study = ReadBool(fs, Functions.GetString("resOtherName"), ini, true);
                DOB_study = ReadBool(fs, Functions.GetString("resDOB"), ini, true);
                Sex_study = ReadBool(fs, Functions.GetString("resSex"), ini, true);
                SSN_study = ReadBool(fs, Functions.GetString("resAltID"), ini, true);
                Priority_study = ReadBool(fs, Functions.GetString("resPriority"), ini, true);
                Source_study = ReadBool(fs, Functions.GetString("resSource"), ini, true);
                Owner_study = ReadBool(fs, Functions.GetString("resOwner"), ini, true);
                Status_study = ReadBool(fs, Functions.GetString("resStatus"), ini, true);
                Acc_study = ReadBool(fs, Functions.GetString("resACC#"), ini, true);
                Order_study = ReadBool(fs, Functions.GetString("resOrder#"), ini, true);
                Desc_study = ReadBool(fs, Functions.GetString("resDescription"), ini, true);
                ReadPhy_study = ReadBool(fs, Functions.GetString("resReading"), ini, true);
                ReferPhy_study = ReadBool(fs, Functions.GetString("resReferring"), ini, true);
                Location_study = ReadBool(fs, Functions.GetString("resLocation"), ini, true);
                Remarks_study = ReadBool(fs, Functions.GetString("resRemarks"), ini, true);
                Reason_study = ReadBool(fs, Functions.GetString("resReason"), ini, true);
                Diagnosis_study = ReadBool(fs, Functions.GetString("resDiagnosis"), ini, true);
                Followup_study = ReadBool(fs, Functions.GetString("resFollowUp"), ini, true);
                Examcode_study = ReadBool(fs, Functions.GetString("resExamCode"), ini, true);
                // The only search switch here whose default is off.
                Prefix_Wildcard = ReadBool(fs, Functions.GetString("resPrefixWildCast"), ini, false);
                Tech_study = ReadBool(fs, Functions.GetString("resTech"), ini, true);
                Notes_study = ReadBool(fs, Functions.GetString(285), ini, true);
                Age_Range = ReadBool(fs, Functions.GetString("resAgeRange"), ini, true);

                const string fo = "Enable Search Fields For Order";
                MRN_order = ReadBool(fo, Functions.GetString("resPatientID"), ini, true);
                LN_order = ReadBool(fo, Functions.GetString("resLastName"), ini, true);
                FN_order = ReadBool(fo, Functions.GetString("resFirstName"), ini, true);
                DOB_order = ReadBool(fo, Functions.GetString("resDOB"), ini, true);
                Sex_order = ReadBool(fo, Functions.GetString("resSex"), ini, true);
                SSN_order = ReadBool(fo, Functions.GetString("resAltID"), ini, true);
                Priority_order = ReadBool(fo, Functions.GetString("resPriority"), ini, true);
                Owner_order = ReadBool(fo, Functions.GetString("resOwner"), ini, true);
                Status_order = ReadBool(fo, Functions.GetString("resStatus"), ini, true);
                Acc_order = ReadBool(fo, Functions.GetString("resACC#"), ini, true);
                Order_order = ReadBool(fo, Functions.GetString("resOrder"), ini, true);
                Desc_order = ReadBool(fo, Functions.GetString("resDescription"), ini, true);
                ReferPhy_order = ReadBool(fo, Functions.GetString("resReferring"), ini, true);
                Location_order = ReadBool(fo, Functions.GetString("resLocation"), ini, true);
                Billstatus_order = ReadBool(fo, Functions.GetString(182), ini, true);
                Department_order = ReadBool(fo, Functions.GetString(176), ini, true);
                VisitID_order = ReadBool(fo, Functions.GetString(178), ini, true);
                ProcID_Order = ReadBool(fo, Functions.GetString(180), ini, true);
                StationAE_order = ReadBool(fo, Functions.GetString(181), ini, true);
                Source_order = ReadBool(fo, Functions.GetString("resOrderSource"), ini, true);
            }

            public static Appearance Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new Appearance(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// The stress-echo options of the XYT player, section "XYT Player".
        /// </summary>
        public class XYTSettings
        {
            private static volatile XYTSettings instance = null;
            private static readonly object padlock = new object();

            public bool bAllowDupViews;
            public bool bAutoStress;
            public bool bEnableStress;
            public int iStressSpeed;

            private XYTSettings(string ini)
            {
                bAllowDupViews = ReadBool("XYT Player", "Allow Duplicate Views", ini, false);
                bAutoStress = ReadBool("XYT Player", "Auto Start Stress", ini, false);
                bEnableStress = ReadBool("XYT Player", "Enable Stress", ini, false);
                iStressSpeed = ReadInt("XYT Player", "Stress Speed", ini, 0);
            }

            /// <summary>
            /// Booleans are written as "1" or "0" and the speed as an int, the forms ReadBool and
            /// ReadInt in the constructor read back. ReadWriteINIfile.Save is called once, after
            /// all four values are set.
            /// </summary>
            public void SaveSettings()
            {
                string ini = INIFile;
                ReadWriteINIfile.SaveSectionValue("XYT Player", "Allow Duplicate Views", bAllowDupViews ? "1" : "0", ini, false);
                ReadWriteINIfile.SaveSectionValue("XYT Player", "Auto Start Stress", bAutoStress ? "1" : "0", ini, false);
                ReadWriteINIfile.SaveSectionValue("XYT Player", "Enable Stress", bEnableStress ? "1" : "0", ini, false);
                ReadWriteINIfile.SaveSectionValue("XYT Player", "Stress Speed", iStressSpeed.ToString(), ini, false);
                ReadWriteINIfile.Save(ini);
            }

            public static XYTSettings Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new XYTSettings(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// The search options of the study list: the date buttons, then the saved custom searches
        /// listed under "CustomSearchOptions" ("CT|MR|").
        /// </summary>
        public class SettingButtonOptions
        {
            private static volatile SettingButtonOptions instance = null;
            private static readonly object padlock = new object();

            /// <summary>
            /// An ObservableCollection, so lists bound to it are notified when options are added or
            /// removed.
            /// </summary>
            public ObservableCollection<string> ButtonOptions;

            private SettingButtonOptions(string ini)
            {
                // The date buttons come first, in the order the global settings hold them.
                ButtonOptions = new ObservableCollection<string>(SyroTec.Settings.settings.FilterDateButton);
                foreach (string name in ReadWriteINIfile.ReadString("Dashboard_Custom Search Settings", "CustomSearchOptions", ini).Split('|'))
                {
                    // Empty names from doubled or trailing bars are skipped, and so are names
                    // already present, including one equal to a date button. For example, date
                    // buttons [X, Y] with "CT|MR|CT|" give [X, Y, CT, MR].
                    if (name != "" && !ButtonOptions.Contains(name))
                        ButtonOptions.Add(name);
                }
            }

            public static SettingButtonOptions Instance
            {
                get
                {
                    if (instance == null)
                    {
                        lock (padlock)
                        {
                            if (instance == null)
                            {
                                instance = new SettingButtonOptions(INIFile);
                            }
                        }
                    }
                    return instance;
                }
                set => instance = value;
            }
        }

        /// <summary>
        /// The shortcut buttons on the study list toolbar ("ShortcutButton", "Button" = "CT|MR|").
        /// </summary>
        public class ShortCut
        {
            public List<string> ShortCutList;

            public ShortCut()
            {
                // Not cached: each new ShortCut reads the key again. Empty segments are dropped,
                // so "CT|MR|" gives [CT, MR] and a missing key gives an empty list.
                ShortCutList = ReadWriteINIfile.ReadString("ShortcutButton", "Button", INIFile).Split('|').Where(s => s != "").ToList();
            }
        }

        public class ReadingPanelToggleButton
        {
        }

        /// <summary>
        /// One DICOM retrieve peer, stored as twelve ';'-separated fields in "DICOM Retrieve
        /// Settings" and keyed by its description.
        /// </summary>
        public class DicomRetrieve
        {
            public string DicomIP = string.Empty;
            public string DicomPort = string.Empty;
            public string DicomAE = string.Empty;
            public string LocalAE = string.Empty;
            public string Desc = string.Empty;
            public string PicomIP = string.Empty;
            public string PicomPort = string.Empty;
            public string PicomAE = string.Empty;
            public string Remote = string.Empty;
            public string Import = string.Empty;
            public string YearsBack = string.Empty;
            public string RetrieveAE = string.Empty;
        }

        /// <summary>
        /// One export destination, stored as eleven ';'-separated fields in "Destination Servers"
        /// and keyed by its name.
        /// </summary>
        public class StudyExport
        {
            /// <summary>
            /// Type and TransmitMode are parsed from text by GetStudyExportCollection; the other
            /// fields keep the stored text.
            /// </summary>
            public int Type;
            public string DescName = string.Empty;
            public string IPaddress = string.Empty;
            public string Port = string.Empty;
            public string AETitle = string.Empty;
            public string LocalAETitle = string.Empty;
            public int TransmitMode;
            public string DescAcctID = string.Empty;
            public string DescSource = string.Empty;
            public string DescStatus = string.Empty;
            public string MenuGroup = string.Empty;
        }

        /// <summary>
        /// Values read once from PCLayout.ini when created, and readers of whole sections.
        /// </summary>
        public class SettingsFromPCLayOutiniFile
        {
            public string buttonstartup;
            public string lastSelectedSearch;
            public string FilterName;
            public string FilterStatus;

            /// <summary>
            /// Not cached: every new object reads these keys again, so it sees the file as
            /// ReadWriteINIfile holds it at that moment.
            /// </summary>
            public SettingsFromPCLayOutiniFile()
            {
                string ini = INIFile;
                buttonstartup = ReadWriteINIfile.ReadString("Power List", "SearchButtonAtStartUp", ini);
                lastSelectedSearch = ReadWriteINIfile.ReadString("Power List", "LastSelectedSearchOption", ini);
                // "Today|Hide": the search the filter row was saved with, and whether it was hidden.
                string[] filter = ReadWriteINIfile.ReadString("Power List", "FilterButtonStatus", ini).Split('|');
                // Split always returns at least one part, so a missing key gives FilterName "" and
                // FilterStatus "". "Today" alone gives FilterStatus "".
                FilterName = filter[0];
                FilterStatus = filter.Length > 1 ? filter[1] : string.Empty;
            }

            /// <summary>
            /// The study and order status labels of "Dashboard Status Desc" by status name.
            /// </summary>
            public static Dictionary<string, string> SettingsFromini_DefaultStatusText(string ini)
            {
                // Returns an empty dictionary when the section is missing. Keys are trimmed, and a
                // repeated status name keeps its last label.
                return ReadSectionPairs("Dashboard Status Desc", ini);
            }

            /// <summary>
            /// "FollowUpText N" entries of "Dashboard_FollowUpTitle", numbered from 0 in key
            /// order; blanks are kept.
            /// </summary>
            public static Dictionary<int, string> SettingsFromini_FollowupTitle(string ini)
            {
                SortedDictionary<int, string> sorted = new SortedDictionary<int, string>();
                foreach (KeyValuePair<string, string> kv in ReadSectionPairs("Dashboard_FollowUpTitle", ini))
                {
                    int n;
                    // Keys other than "FollowUpText " followed by a whole number are ignored. For
                    // example, keys 3 "A", 1 "B" and 7 "" sort to 1, 3, 7.
                    if (kv.Key.StartsWith("FollowUpText ") && int.TryParse(kv.Key.Substring("FollowUpText ".Length), out n))
                        sorted[n] = kv.Value;
                }
                Dictionary<int, string> followup = new Dictionary<int, string>();
                // Renumbered from 0 in sorted order, closing gaps: that example gives {0:"B",
                // 1:"A", 2:""}.
                foreach (string title in sorted.Values)
                    followup.Add(followup.Count, title);
                return followup;
            }

            /// <summary>
            /// "Destination Servers" entries ServerN =
            /// "type;name;host;port;AE;localAE;mode;acctID;source;status;menuGroup"; entries with
            /// fewer fields are skipped.
            /// </summary>
            public static Dictionary<string, StudyExport> GetStudyExportCollection(string ini)
            {
                Dictionary<string, StudyExport> collection = new Dictionary<string, StudyExport>();
                // Only the values are parsed; the entry names in the section are ignored.
                foreach (string value in ReadSectionPairs("Destination Servers", ini).Values)
                {
                    string[] f = value.Split(';');
                    // An entry needs at least eleven fields; any fields after the eleventh are
                    // ignored.
                    if (f.Length < 11)
                        continue;
                    StudyExport export = new StudyExport();
                    // TryParse leaves 0 in Type when the field is not a whole number, and the same
                    // holds for TransmitMode below.
                    int.TryParse(f[0], out export.Type);
                    export.DescName = f[1];
                    export.IPaddress = f[2];
                    export.Port = f[3];
                    export.AETitle = f[4];
                    export.LocalAETitle = f[5];
                    int.TryParse(f[6], out export.TransmitMode);
                    export.DescAcctID = f[7];
                    export.DescSource = f[8];
                    export.DescStatus = f[9];
                    export.MenuGroup = f[10];
                    // Keyed by the name field, so two entries with the same name keep the one
                    // enumerated last.
                    collection[export.DescName] = export;
                }
                return collection;
            }

            /// <summary>
            /// "DICOM Retrieve Settings" entries ServerN = "dicomIP;dicomPort;dicomAE;localAE;
            /// desc;picomIP;picomPort;picomAE;remote;import;yearsBack;retrieveAE"; entries with
            /// fewer fields are skipped.
            /// </summary>
            public static Dictionary<string, DicomRetrieve> GetDICOMSettingCollection(string ini)
            {
                Dictionary<string, DicomRetrieve> collection = new Dictionary<string, DicomRetrieve>();
                foreach (string value in ReadSectionPairs("DICOM Retrieve Settings", ini).Values)
                {
                    string[] f = value.Split(';');
                    // An entry needs at least twelve fields; extra ones are ignored. The entry is
                    // keyed by the description in field index 4, so a repeated description
                    // replaces the earlier entry.
                    if (f.Length < 12)
                        continue;
                    DicomRetrieve dicom = new DicomRetrieve();
                    dicom.DicomIP = f[0];
                    dicom.DicomPort = f[1];
                    dicom.DicomAE = f[2];
                    dicom.LocalAE = f[3];
                    dicom.Desc = f[4];
                    dicom.PicomIP = f[5];
                    dicom.PicomPort = f[6];
                    dicom.PicomAE = f[7];
                    dicom.Remote = f[8];
                    dicom.Import = f[9];
                    dicom.YearsBack = f[10];
                    dicom.RetrieveAE = f[11];
                    collection[dicom.Desc] = dicom;
                }
                return collection;
            }

            public static bool HideDICOMYearBack(string ini)
            {
                // True only for exactly "1"; a missing key or any other text gives false.
                return ReadWriteINIfile.ReadString("Power List", "Make DICOM List Date Year back invisible", ini) == "1";
            }
        }
    }
}
