using System.IO;

namespace SharedLibraries
{
    /// <summary>
    /// The types shared by the uploader and the data-transfer web service: the session settings,
    /// the sign-in data and the service replies.
    /// </summary>
    public class ShareTypes
    {
        /// <summary>
        /// Session state of the uploader: where it works, who is signed in, and the preferences
        /// read from DalsaTro.ini.
        /// </summary>
        public static class settings
        {
            public enum sendState { Done, Cancelled, PostError, MergeError }

            public static string PicomViewerPath = "";

            public static string TEMPPATH = "";

            public static string BaseAddressUrl = "";

            public static string ServerIP = "";

            public static string UserName = "";

            public static string PassWord = "";

            // '|'-separated; the first part is the admin folder
            public static string OWNER = "";

            // INI section, temp subfolder and autostart value name
            public static string DATA_TRANSFER = "DATA_TRANSFER";

            public static string UNPROCESS_DATA_FOLDER = "UNPROCESS_DATA";

            // where the DICOM listener's studies are picked up
            public static string DICOM_STORAGE_PATH = Path.Combine(Path.GetTempPath(), "DICOM_STORAGE");

            public static string DataTempFolder = "";

            public static string ProcessTempFolder = "";

            public static string UnProcessedFileTempFolder = "";

            public static string watchFolder = "";

            public static bool bRunOnStartup;

            public static bool bStartListener;

            public static bool bChkFolder;

            public static bool bChkDrives;

            public static bool bChkCDDVD;

            public static bool bUploadOpen;

            public static bool isDicomListener;

            public static bool isFromDicomDashboard;

            public static int DateFormatIndex;

            public static int TimeFormatIndex;
        }

        public class ServiceStatus
        {
            public bool Success { get; set; }

            public string Message { get; set; }

            public string Owner { get; set; }
        }

        public class AppUserCredential
        {
            public string UserName { get; set; }

            public string Password { get; set; }

            public string ServerIP { get; set; }
        }

        public class ServiceResult<T>
        {
            public ServiceStatus Status { get; set; }

            public T Result { get; set; }
        }

        /// <summary>
        /// Reply of Logoff.
        /// </summary>
        public class ActWebResult
        {
        }

        public class Patient
        {
            public string MRN { get; set; }

            public string LastName { get; set; }

            public string FirstName { get; set; }

            public string MI { get; set; }

            public string Birthdate { get; set; }

            public string Sex { get; set; }
        }

        /// <summary>
        /// The prefixes a source adds to MRN and accession number.
        /// </summary>
        public class SourceFields
        {
            public string source { get; set; }

            public string mrnprefix { get; set; }

            public string accprefix { get; set; }
        }
    }
}
