using System;
using System.Collections.Generic;
using SyroTec.Utils;

namespace SyroTec.Settings
{
    /// <summary>
    /// The program's settings and the state of its server session, shared by every window.
    /// </summary>
    public static class settings
    {
        public enum SndStatus
        {
            Uninitialized,
            Stop,
            Play,
            PlayPause,
            Rewind,
            Fastforward,
            sndUninit,
            sndNormal,
            sndRecording,
            sndPlaying,
            sndPausedPlaying,
            sndPausedRecording
        }

        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        // Server handles: the main session and the one the study list queries through.
        public static JalmetixQRC.Handle Hhandle = null;

        public static JalmetixQRC.Handle Hhandle_Query = null;

        public static bool IsBlockDashboard = false;

        public static bool IsHandleOut = false;

        public static bool InLogout = false;

        // Study keys this client holds locked; a new session loses the locks.
        public static List<string> LockingStudy = new List<string>();

        public static string UserName = string.Empty;

        public static string PassWord = string.Empty;

        public static string PicomServerURL = string.Empty;

        public static int PicomServerPort = 0;

        public static string Email = string.Empty;

        public static int Account_Type = 0;

        public static int serverVersion = 0;

        // Folder of the program's data files, ending with a directory separator.
        public static string FilePath = string.Empty;

        public static double Font_Size = 12;

        public static bool IsShowNumOrders = false;

        public enum ReportEnum
        {
            Viewing,
            Prelim,
            Sig,
            Add,
            SigAdd,
            Addendum,
            FirstSignedRpt,
            SecondSignedRpt,
            ThirdSignedRpt,
            OBJSRpt,
            AmendDispTable,
            BLOB,
            PDFSTD,
            syngo
        }

        // Status IDs of the order and exam states a study may still be edited in.
        public enum EnumStudyStatus : uint
        {
            CEREATED = 0x00010000,
            EXAMSCH = 0x00020000,
            EXAMARCHIV = 0x00040000,
            EXAMCANCEL = 0x00080000,
            EXAMDEL = 0x00100000,
            ORDDEL = 0x00200000
        }

        public enum DashboardBarStatus
        {
            All
        }

        // Session: the handle of the reading-panel queries, and what the signed-in account may do.
        public static JalmetixQRC.Handle Hhandle_RAS = null;

        public static string OWNER = string.Empty;

        public static string Full_Name = string.Empty;

        public static string UserNameForRemarks = string.Empty;

        public static uint Account_Access = 0;

        public static bool Permission_Rights = false;

        public static bool Profile_Readonly_Rights = false;

        public static bool bEncryptedPasswords = false;

        public static bool EnforceStrongPassword = false;

        // The server list of the login window: descriptions, credentials by description, the
        // signed-in entries and the entry in use ("section=desc;host;port;user;view[;imgStreamHost]").
        public static System.Collections.ObjectModel.ObservableCollection<string> ServerItems = new System.Collections.ObjectModel.ObservableCollection<string>();

        public static Dictionary<string, LoginServer> LoginServers = new Dictionary<string, LoginServer>();

        public static Dictionary<string, string> ServerInfo = new Dictionary<string, string>();

        public static string m_LoginServerEtc = string.Empty;

        public static string PicomServerDesc_Bar = string.Empty;

        // The same description under the product's newer name.
        public static string JalmetixServerDesc_Bar
        {
            get { return PicomServerDesc_Bar; }
            set { PicomServerDesc_Bar = value; }
        }

        public static string ImageStreamHost = string.Empty;

        public static int SelectedViewIndex = 0;

        public static List<string> MODULE_SELECCTION = new List<string> { "Study List", "Order List" };

        // Folders (ending with a directory separator): temp, language files, viewer, permanent
        // study cache.
        public static string TEMPPATH = string.Empty;

        private static string m_INIPath = null;

        // PCLayout.ini and the other layout files lie in the settings folder unless set otherwise.
        public static string INIPath
        {
            get { return m_INIPath ?? FilePath; }
            set { m_INIPath = value; }
        }

        public static string PicomLangFolder = string.Empty;

        public static string CurrentLang = string.Empty;

        public static string PicomViewerPath = string.Empty;

        public static string PICOMONLINE_Permanent_Path = string.Empty;

        public static string DNSSpeakerDirectory = string.Empty;

        public static bool bDNSSpeakerisRoaming = false;

        public static string PDCFileName = string.Empty;

        public static bool bCacheMode = false;

        // OEM files found beside the program.
        public static bool IsOEMExisted = false;

        public static bool IsGalraNo = false;

        // What the server supports, found at login.
        public static bool IsHelpSupported = false;

        // Paths on the login host (DiscoverServerSupportedFeatures puts them there): the help
        // address that HelpMediator.ShowHelp appends the key to, and the page under it that the
        // check at login asks for.
        public static string HelpURL = "help/";

        public static string HelpURLChecking = "help/check.htm";

        // Kept as its number, so that this class also loads where WPF is not (the tests under Mono).
        private static int showManPage = (int)System.Windows.Visibility.Visible;

        public static System.Windows.Visibility ShowManPage
        {
            get { return (System.Windows.Visibility)showManPage; }
            set { showManPage = (int)value; }
        }

        public static bool IsSupportResultWorkFlow = false;

        public static bool IsSupportReview = false;

        public static bool IsSupportModalities = false;

        public static bool IsSupportDose = false;

        public static bool IsSupportWord = false;

        // Options from PCLayout.ini and the settings window.
        public static int DateFormatIndex = 0;

        public static int TimeFormatIndex = 0;

        public static bool IsMilitary = false;

        public static int UnitFormatIndex = 0;

        public static int EmbeddedImagesColumns = 2;

        public static int Priors = 0;

        public static int MakeMedia_Priors = 0;

        public static int PREFETCH_NUMBER = 0;

        public static bool bPrefetchStudy = false;

        public static int Polling_Interval = 60;

        public static int MaxSTATFixed = 0;

        public static bool bOneReadingPanel = false;

        public static bool bSplitScreen = false;

        public static bool bDNS_Setting = false;

        public static bool notifyUpdate = false;

        public static int lastCheckVersion = 0;

        public static bool SpeechMikeInitial = false;

        public static int SpeechMikeInstanceID = 0;

        /// <summary>
        /// Dragon was started for the signed-in user (the reading panel's report editor).
        /// </summary>
        public static bool bInitialDragon = false;

        /// <summary>
        /// Set after a new sign-in: the next Dragon start switches to the new user's profile.
        /// </summary>
        public static bool bReLogin = false;

        /// <summary>
        /// Server file names of self reports made here start with this prefix ("22200000.RTF").
        /// </summary>
        public static string REPORT_CLIENT_PREFIX = "222000";

        /// <summary>
        /// The Nuance speech kit of the open speech session, when one is open.
        /// </summary>
        public static SyroTec.Common.SciDMO sciDMO = null;

        /// <summary>
        /// The NPI of the signed-in account, added to the signature line when set.
        /// </summary>
        public static string Private_Account_NPI = string.Empty;

        public static bool DeviceActived = false;

        public static bool bSavedSRI = false;

        // Study list state.
        public static List<string> StudyKeyforReadingPanel = new List<string>();

        public static List<string> FilterDateButton = new List<string>();

        public static bool bStudyListFullQuery = false;

        public static DateTime LastQueryGMTtime = DateTime.MinValue;

        public static DateTime LastQueryGMTtimeForAlert = DateTime.MinValue;

        public static int STAT_Number = 0;

        public static int ASAP_Number = 0;

        public static int CloseToDeadline_Number = 0;

        // Colours as "#AARRGGBB" text.
        public static string Study_Status_ReadingColor = string.Empty;

        public static string Study_Status_ReadColor = string.Empty;

        public static string Study_Status_RptCreatedColor = string.Empty;

        public static string Study_Status_RptSignedColor = string.Empty;

        public static string Study_Status_RptDeliverColor = string.Empty;

        public static string Study_Status_PendingColor = string.Empty;

        public static string Study_Status_InprogressColor = string.Empty;

        public static string Study_Status_STATColor = string.Empty;

        public static string Study_Status_RetrievingColor = string.Empty;

        public static string Study_Status_UntouchedColor = string.Empty;

        public static string Study_Status_EditedColor = string.Empty;

        public static string Study_Status_ToBeConfirmedColor = string.Empty;

        public static string Study_Status_ConfirmedColor = string.Empty;

        public static string Order_Status_OrderColor = string.Empty;

        public static string Order_Status_CancelColor = string.Empty;

        public static string Order_Status_ImageReadyColor = string.Empty;

        public static string Order_Status_OpenScheduleColor = string.Empty;

        public static string Order_Status_ArriveColor = string.Empty;

        public static string WetNotes_Background = string.Empty;

        public static string WetNotes_Foreground = string.Empty;

        public static string Followup_CriticalDiag_Color = string.Empty;

        // Choices of the combo boxes; the modalities are those the server stores (JalmetixQRC.SetModality).
        public static List<string> MODALITYLIST = new List<string> { "XA", "CT", "MR", "SC", "CR", "US", "NM", "ECG", "PT", "ES", "OT", "RF", "DX", "MG" };

        public static List<string> ORDERMODALITY = new List<string> { "XA", "CT", "MR", "SC", "CR", "US", "NM", "ECG", "PT", "ES", "OT", "RF", "DX", "MG" };

        public static List<string> SEXLIST_NOALL = new List<string> { "M", "F", "O" };

        public static List<string> SEXLIST_ALLU = new List<string> { "M", "F", "O", "U" };

        public static List<string> ORDERPRIORITY_NOBLANK = new List<string> { "STAT", "HIGH", "ROUTINE", "MEDIUM", "LOW" };

        public static List<string> ORDERPREGSTATUS = new List<string> { "", "Not Pregnant", "Possibly Pregnant", "Definitely Pregnant", "Unknown" };

        public static List<string> ORDERDURATION_HOURS = new List<string> { "0", "1", "2", "3", "4", "5", "6", "7", "8" };

        public static List<string> ORDERDURATION_MINS = new List<string> { "0", "5", "10", "15", "20", "25", "30", "35", "40", "45", "50", "55" };

        public static List<string> ORDER_SCHED_VIEWMODE = new List<string> { "Day", "Week" };

        // Index 0 matches orders by patient ID, 1 by accession number, 2 by last name.
        public static List<string> ORDER_REC_FILTER = new List<string> { "Patient ID", "Accession", "Last Name" };

        public static List<string> UNIT_FORMAT = new List<string> { "Metric", "Imperial" };

        public static List<string> REFERMD_DISTRIBUTION = new List<string> { "", "Email", "Fax", "Print", "Web" };

        public static List<string> REFERMD_LANG = new List<string> { "", "English", "French", "German", "Spanish" };

        public static string AccountTypeString(int accountType)
        {
            switch (accountType)
            {
                case 2:
                    return "Reading Physician";
                case 3:
                    return "Referring Physician";
                case 5:
                    return "Modality Manager";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// "M", "F" or "O" from a stored sex such as "M", "male", "Female" or the number the
        /// patient table keeps (see GetSexInt); empty stays empty.
        /// </summary>
        public static string GetSexLetter(string sex)
        {
            if (string.IsNullOrWhiteSpace(sex))
                return string.Empty;
            switch (char.ToUpper(sex.Trim()[0]))
            {
                case 'M':
                case '0':
                    return "M";
                case 'F':
                case '1':
                    return "F";
                default:
                    return "O";
            }
        }

        /// <summary>
        /// The number the patient table keeps for a sex letter: its place in SEXLIST_NOALL
        /// (M 0, F 1, O 2); -99 for anything else.
        /// </summary>
        public static int GetSexInt(string sex)
        {
            if (string.IsNullOrWhiteSpace(sex))
                return -99;
            return SEXLIST_NOALL.Contains(sex.Trim().ToUpper()) ? SEXLIST_NOALL.IndexOf(sex.Trim().ToUpper()) : -99;
        }

        /// <summary>
        /// The sex as a letter, or as "Male", "Female" or "Other" when fullWord; empty stays empty.
        /// </summary>
        public static string GetSex(string sex, bool fullWord)
        {
            string letter = GetSexLetter(sex);
            if (!fullWord || letter == string.Empty)
                return letter;
            return letter == "M" ? "Male" : letter == "F" ? "Female" : "Other";
        }
    }
}
