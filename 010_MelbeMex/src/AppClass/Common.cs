using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using MelbeMex.PatientStudyCentric;
using MelbeMex.User_Control;
using SyroTec;
using SyroTec.Common;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// The dashboard's session: server login, what the signed-in account may do, its licences,
    /// language and profiles, audit records and the helper programs it starts and ends.
    /// </summary>
    public static class Common
    {
        public enum LoginType
        {
            UI,
            commandline,
            cpword
        }

        // Study status IDs (JalmetixDataTrans) of a study nobody has read yet.
        public enum StatusCode : uint
        {
            UNREAD = 0x00000000,
            ASSIGNED = 0x00000020,
            CALLED = 0x00000040,
            UNASSIGNED = 0x00000080
        }

        // Status IDs of a study whose report is signed.
        public enum StatusTypes : uint
        {
            Signed = 0x00000008,
            CoSigned = 0x00000800,
            Addended = 0x00001000
        }

        // Account types the server gives (settings.Account_Type).
        private const int FullAccount = 1;

        private const int ReadingPhysician = 2;

        private const int ReferringPhysician = 3;

        private const int ModalityManager = 5;

        // Bits of the account access mask (settings.Account_Access) beside those of AllAccessRights.
        private const uint WeblinkAccess = 0x00001000;

        private const uint UploadlinkAccess = 0x00002000;

        private const uint ProfileReadonlyAccess = 0x00004000;

        private const uint PermissionAccess = 0x00008000;

        // Seconds a checked-out licence stays held without renewal.
        private const int LicenseRenewSeconds = 300;

        private const int DWMWA_TRANSITIONS_FORCEDISABLED = 3;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// The report editor kept for the one reading panel when only one is allowed.
        /// </summary>
        public static ReportingEdit ucDragonForReport;

        /// <summary>
        /// The sources the account is locked to ("src1|src2"), empty when it is not locked.
        /// </summary>
        private static string m_SourceLock = string.Empty;

        public static string AccountSourceLock_Source
        {
            get { return m_SourceLock.Split('|')[0]; }
        }

        /// <summary>
        /// Logs in; when the server says the password has expired, the user sets a new one in
        /// ChangePassword (not from the command line), which logs in again.
        /// </summary>
        public static bool PowerConsoleLoginWithChangePassword(Window owner, string username, string password, string host, int port, string desc, ref string feedback, LoginType loginType)
        {
            if (PowerConsoleLoginWithFeedback(username, password, host, port, desc, ref feedback, loginType))
                return true;
            if (loginType != LoginType.UI || string.IsNullOrEmpty(feedback) || !feedback.ToLower().Contains("password expired"))
                return false;
            bool success = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ChangePassword change = new ChangePassword(owner, username, settings.EnforceStrongPassword, host, port.ToString(), desc);
                change.ShowDialog();
                success = change.LoginSuccess;
            }));
            return success;
        }

        /// <summary>
        /// Signs in and keeps the session and the account in settings: the main handle, the
        /// handle of the study list queries, owner, account type, access rights, source lock.
        /// </summary>
        public static bool PowerConsoleLoginWithFeedback(string username, string password, string host, int port, string desc, ref string feedback, LoginType loginType)
        {
            JalmetixQRC.Handle handle = JalmetixQRC.LoginWithFeedback(username, password, host, port, ref feedback, 5, 1);
            if (handle == null)
            {
                Logger.Instance.WriteToLogInformation("Login failed (" + loginType + "): " + feedback);
                return false;
            }
            JalmetixQRC_Account account = new JalmetixQRC_Account(handle, username);
            if (account.errorcode <= 0)
            {
                handle.Logout(false);
                return false;
            }
            settings.UserName = username;
            settings.PassWord = password;
            settings.PicomServerURL = host;
            settings.PicomServerPort = port;
            settings.Hhandle = handle;
            settings.OWNER = account.owner;
            settings.Account_Type = account.accountType;
            settings.Account_Access = account.AccountAccess;
            settings.Full_Name = account.szFullname;
            settings.Email = account.Email;
            settings.UserNameForRemarks = string.IsNullOrEmpty(account.szFullname) ? username : account.szFullname;
            settings.Permission_Rights = (account.AccountAccess & PermissionAccess) != 0;
            settings.Profile_Readonly_Rights = (account.AccountAccess & ProfileReadonlyAccess) != 0;
            if (!string.IsNullOrEmpty(desc))
                settings.PicomServerDesc_Bar = desc;
            string queryFeedback = string.Empty;
            settings.Hhandle_Query = JalmetixQRC.GetQRCHandle(ref queryFeedback);
            m_SourceLock = ReadSourceLock(username);
            return true;
        }

        // Acct_Mgr keeps the sources an account is locked to.
        private static string ReadSourceLock(string username)
        {
            List<List<string>> rows = SQL.Select_Stmt_Ext(new string[] { "Acct_Mgr" }, "AcctMgr", new string[] { "SourceLock" },
                new string[] { "AccountID" }, new string[] { SQL.SqlValue(username) }, "", "", "");
            if (rows == null || rows.Count == 0 || rows[0].Count == 0)
                return string.Empty;
            return rows[0][0].Trim();
        }

        public static bool isFullRights()
        {
            return settings.Account_Type == FullAccount;
        }

        public static bool isReadingRights()
        {
            return settings.Account_Type == ReadingPhysician;
        }

        public static bool isReferringRights()
        {
            return settings.Account_Type == ReferringPhysician;
        }

        public static bool isTechRights()
        {
            return settings.Account_Type == ModalityManager;
        }

        public static bool isWeblinkRights()
        {
            return (settings.Account_Access & WeblinkAccess) != 0;
        }

        public static bool isUploadlinkRights()
        {
            return (settings.Account_Access & UploadlinkAccess) != 0;
        }

        public static bool isProfileReadonlyRights()
        {
            return settings.Profile_Readonly_Rights;
        }

        public static bool isSourceLockedRights()
        {
            return m_SourceLock != string.Empty;
        }

        public static string GetOrderSourceLock()
        {
            return m_SourceLock;
        }

        /// <summary>
        /// The owner condition of the signed-in account on the study table (its owners limited to
        /// ownersList unless that is null or empty), plus its source lock.
        /// </summary>
        public static string AccountWhere(List<string> ownersList = null)
        {
            string tableName = "study";
            string where = SQL.OwnerString(tableName, settings.OWNER, "Owner", ownersList);
            if (m_SourceLock == string.Empty)
                return where;
            string source = SQL.Clause((string.IsNullOrEmpty(tableName) ? "" : tableName + ".") + "Source in ({0})", (object)m_SourceLock.Split('|'));
            return string.IsNullOrEmpty(where) ? source : where + " AND " + source;
        }

        public static bool IsBitSet(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// The status key ("Read", "Rpt Signed", ...) of a status as the lists show it (the label
        /// PCLayout.ini may give it); text that is no label is a key already.
        /// </summary>
        public static string ConvertStatusToRealStatus(string statusText)
        {
            foreach (KeyValuePair<string, string> status in StatusDescription.Instance.allStatusText_Study)
            {
                if (status.Value == statusText)
                    return status.Key;
            }
            return statusText;
        }

        public static string RemoveQAholdInSource(string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;
            return Regex.Replace(source, "~?QAHOLD~?", "", RegexOptions.IgnoreCase);
        }

        public static string GetString(string key)
        {
            return Functions.GetString(key);
        }

        public static Window GetOwnerWindow()
        {
            return Functions.GetOwnerWindow();
        }

        /// <summary>
        /// Empty when the passwords may be used, else what is wrong with them. oldPassword is null
        /// where the old one is not asked for.
        /// </summary>
        public static string ValidatePasswords(bool enforceStrong, string oldPassword, string newPassword, string newPasswordRepeated)
        {
            if (string.IsNullOrEmpty(newPassword))
                return GetString("resPasswordBlank");
            if (newPassword != newPasswordRepeated)
                return GetString("resPasswordMismatch");
            if (oldPassword != null && oldPassword == newPassword)
                return GetString("resPasswordSameAsOld");
            if (enforceStrong && (newPassword.Length < 8 || !newPassword.Any(char.IsUpper) || !newPassword.Any(char.IsLower) || !newPassword.Any(char.IsDigit) || newPassword.All(char.IsLetterOrDigit)))
                return GetString("resPasswordNotStrong");
            return string.Empty;
        }

        /// <summary>
        /// The language of the user's profile (PCLayout.ini [Power List] Language), when it has one.
        /// </summary>
        public static void SetLanguage()
        {
            string language = ReadWriteINIfile.ReadString("Power List", "Language", settings.INIPath + "PCLayout.ini");
            if (!string.IsNullOrEmpty(language) && language != settings.CurrentLang && App.Instance != null)
                App.Instance.SwitchLanguage(language);
        }

        /// <summary>
        /// Fetches the user's PCLayout.ini from the server profile and loads the viewer profiles.
        /// </summary>
        public static void LoadProfiles()
        {
            GetSetSettingfile.DownloadFile("PCLayout.ini", settings.INIPath, "");
            ReadWriteINIfile.Clear();
            ProfileINI.Instance.Load();
        }

        /// <summary>
        /// True when more than one dashboard runs on this machine.
        /// </summary>
        public static bool hasOneDashboard()
        {
            return OtherDashboards().Any();
        }

        /// <summary>
        /// The first dashboard started on this machine is the main one.
        /// </summary>
        public static bool isMainAppInstance()
        {
            DateTime started = Process.GetCurrentProcess().StartTime;
            return !OtherDashboards().Any(p => StartTime(p) < started);
        }

        /// <summary>
        /// A dashboard that is not the main one works in a temp folder of its own.
        /// </summary>
        public static void SetMultiInstancesTempPath()
        {
            if (isMainAppInstance())
                return;
            settings.TEMPPATH = Functions.GetWinTempPath() + "MelbeMex" + Process.GetCurrentProcess().Id + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(settings.TEMPPATH);
        }

        private static IEnumerable<Process> OtherDashboards()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id);
        }

        private static DateTime StartTime(Process process)
        {
            try
            {
                return process.StartTime;
            }
            catch (Exception)
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Ends the running programs of that name.
        /// </summary>
        public static void CloseApp(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException("CloseApp " + processName, ex);
                }
            }
        }

        /// <summary>
        /// Ends the XYZ, XYT and ECG viewers started from the viewer folder.
        /// </summary>
        public static void Close_XYZ_XYT_ECG_Viewers()
        {
            if (string.IsNullOrEmpty(settings.PicomViewerPath) || !Directory.Exists(settings.PicomViewerPath))
                return;
            foreach (string exe in Directory.GetFiles(settings.PicomViewerPath, "*.exe"))
            {
                string name = Path.GetFileNameWithoutExtension(exe);
                string upper = name.ToUpper();
                if (upper.Contains("XYZ") || upper.Contains("XYT") || upper.Contains("ECG"))
                    CloseApp(name);
            }
        }

        /// <summary>
        /// Turns the window's open/close/minimize animation off or on again.
        /// </summary>
        public static void DisableWindowAnimation(Window window, bool disable)
        {
            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            int value = disable ? 1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWA_TRANSITIONS_FORCEDISABLED, ref value, sizeof(int));
        }

        /// <summary>
        /// Writes an audit trail record for a study: the user, owner, study UID and date, this
        /// machine's address and the remark.
        /// </summary>
        public static bool AuditEvent(int opCode, string studyUID, string studyDate, string remark, string owner)
        {
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return false;
            JalmetixQRC.Structs.AUDITTRAIL_DATAEX data = new JalmetixQRC.Structs.AUDITTRAIL_DATAEX();
            data.szlogin = settings.UserName;
            data.szOwner = owner;
            data.iOpCode = opCode;
            data.szStudyIUID = studyUID;
            data.szStudyDate = studyDate;
            data.szClientIP = GetLocalIP();
            data.szRemark = remark;
            return JalmetixQRC.ExternFunctions.pqr_UpdateAuditTrailEx(settings.Hhandle.GetHandle, ref data) >= 0;
        }

        /// <summary>
        /// Downloads a study file into path under its own name; with no path, into the permanent
        /// folder as owner~studydate~uid~filename. Without overwrite a file already there is kept.
        /// A negative result is the server's error; a failed download is tried up to tries times.
        /// </summary>
        public static int DownLoadFile(string filename, string owner, string uid, int studyDate, string path, bool overwrite = true, int tries = 1)
        {
            string folder = string.IsNullOrEmpty(path) ? settings.PICOMONLINE_Permanent_Path : path;
            string newName = string.IsNullOrEmpty(path) ? owner + "~" + studyDate + "~" + uid + "~" + filename : filename;
            if (!overwrite && File.Exists(Path.Combine(folder, newName)))
                return 0;
            int result = -1;
            for (int i = 0; i < tries && result < 0; i++)
            {
                if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                    return -1;
                result = JalmetixQRC.ExternFunctions.pqr_DownloadStudyFile(settings.Hhandle.GetHandle, filename, owner, uid, studyDate, folder, newName, IntPtr.Zero, IntPtr.Zero);
            }
            return result;
        }

        /// <summary>
        /// Opens a stored object of a study in the viewer the server assigns to it.
        /// </summary>
        public static void DisplayImageFile(string owner, string uid, string mrn, string studydate, string modality, string accession, short objectType, string filename, string filename_db, string desc, string modifieddate)
        {
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return;
            Logger.Instance.WriteToLogInformation("DisplayImageFile " + modality + " " + accession + " type " + objectType + " " + filename_db + " " + desc + " " + modifieddate);
            if (!JalmetixQRC.ExternFunctions.pqr_LaunchApp(settings.Hhandle.GetHandle, owner, Convert.ToInt32(studydate), uid, mrn, filename))
                Logger.Instance.WriteToLogInformation("DisplayImageFile could not open " + filename);
        }

        /// <summary>
        /// Converts a report document of a study to PDF beside it and opens the PDF.
        /// </summary>
        public static void ConvertAsPDF(string file, string type, string owner, string uid, int studyDate)
        {
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return;
            string pdf = Path.ChangeExtension(file, ".pdf");
            if (JalmetixQRC.ExternFunctions.pqr_ChangeDocFormat(settings.Hhandle.GetHandle, file, pdf) < 0 || !File.Exists(pdf))
            {
                Logger.Instance.WriteToLogInformation("ConvertAsPDF failed: " + type + " " + owner + "~" + studyDate + "~" + uid);
                return;
            }
            Process.Start(pdf);
        }

        /// <summary>
        /// Takes a Dragon (speech recognition) licence seat for this user.
        /// </summary>
        public static bool CheckOutDNSLicense()
        {
            return CheckOutLicense("DNS");
        }

        /// <summary>
        /// Takes a Manage Study licence seat; CheckinMSLicense gives it back.
        /// </summary>
        public static bool CheckOutMSLicense()
        {
            return CheckOutLicense("ManageStudy");
        }

        public static void CheckinMSLicense()
        {
            if (settings.Hhandle != null)
                JalmetixQRC.ExternFunctions.pqr_paCheckinLicense(settings.Hhandle.GetHandle, GetLocalIP(), "ManageStudy");
        }

        private static bool CheckOutLicense(string appName)
        {
            if (!JalmetixQRC.ValidatePqrHandle(settings.Hhandle))
                return false;
            return JalmetixQRC.ExternFunctions.pqr_paCheckoutLicense(settings.Hhandle.GetHandle, GetLocalIP(), appName, LicenseRenewSeconds, settings.UserName) > 0;
        }

        /// <summary>
        /// Gives the session's licence back when the work is done: uploads the profile first when
        /// it is kept on the server, then logs both handles out, unless a window is still open
        /// and forceclear is not set.
        /// </summary>
        public static void ClearLicenseHandle(bool autoUploadProfile, bool forceclear)
        {
            if (autoUploadProfile)
                GetSetSettingfile.UploadLayoutFile("PCLayout.ini", "");
            if (!forceclear && Application.Current != null && Application.Current.Windows.Count > 0)
                return;
            if (settings.Hhandle_Query != null)
            {
                settings.Hhandle_Query.Logout(true);
                settings.Hhandle_Query = null;
            }
            if (settings.Hhandle != null)
            {
                settings.Hhandle.Logout(true);
                settings.Hhandle = null;
            }
        }

        private static string GetLocalIP()
        {
            try
            {
                IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address == null ? string.Empty : address.ToString();
            }
            catch (SocketException)
            {
                return string.Empty;
            }
        }
    }
}
