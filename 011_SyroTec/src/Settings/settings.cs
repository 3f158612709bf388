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
        /// "M", "F" or "O" from a stored sex such as "M", "male" or "Female"; empty stays empty.
        /// </summary>
        public static string GetSexLetter(string sex)
        {
            if (string.IsNullOrWhiteSpace(sex))
                return string.Empty;
            switch (char.ToUpper(sex.Trim()[0]))
            {
                case 'M':
                    return "M";
                case 'F':
                    return "F";
                default:
                    return "O";
            }
        }
    }
}
