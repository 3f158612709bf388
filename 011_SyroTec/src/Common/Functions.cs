using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace SyroTec.Common
{
    /// <summary>
    /// Helpers shared by the windows: localized strings, owner window, controls, text conversion.
    /// </summary>
    public static class Functions
    {
        public enum USERTYPE
        {
            USERTYPE_ONLINETYBIST = 4
        }

        private static readonly string[] dateFormats = { "MM/dd/yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "dd.MM.yyyy" };

        private static readonly string[] timeFormats = { "hh:mm tt", "hh:mm:ss tt" };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// The user's temp folder, ending with a directory separator.
        /// </summary>
        public static string GetWinTempPath()
        {
            string path = Path.GetTempPath();
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith("\\"))
                path += Path.DirectorySeparatorChar;
            return path;
        }

        /// <summary>
        /// Unicode text in the ANSI code page the server and the native library use (characters
        /// it lacks become '?').
        /// </summary>
        public static string ConvertUnicodeToANSI(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return Encoding.Default.GetString(Encoding.Default.GetBytes(value));
        }

        /// <summary>
        /// Text the native library wrote into a buffer, up to its first NUL.
        /// </summary>
        public static string ConvertBytesToString(byte[] bytes)
        {
            string text = Utils.JalmetixQRC.ConvertBytesToString(bytes);
            int end = text.IndexOf('\0');
            return end >= 0 ? text.Substring(0, end) : text;
        }

        /// <summary>
        /// A password as the server stores it when passwords are kept encrypted.
        /// </summary>
        public static string getEncryptedpw(string password)
        {
            byte[] encrypted = new byte[260];
            Utils.JalmetixQRC.ExternFunctions.pqr_EncryptString(password, encrypted);
            return ConvertBytesToString(encrypted);
        }

        /// <summary>
        /// The study's local cache folder, made on the server's cache layout; empty when the
        /// session is not valid or the server gives none.
        /// </summary>
        public static string GetCachePath(Utils.JalmetixQRC.Handle handle, string owner, string uid, int studyDate)
        {
            if (handle == null || !Utils.JalmetixQRC.ValidatePqrHandle(handle))
                return string.Empty;
            byte[] cachePath = new byte[260];
            if (Utils.JalmetixQRC.ExternFunctions.pqr_CreateCachePathOnServer(handle.GetHandle, owner, uid, studyDate.ToString(), cachePath) < 0)
                return string.Empty;
            string path = ConvertBytesToString(cachePath).Trim();
            if (path != string.Empty && !path.EndsWith("\\"))
                path += "\\";
            return path;
        }

        /// <summary>
        /// The server's time in GMT, through the given session or the main one; the machine's
        /// own UTC time when the server can't be asked.
        /// </summary>
        public static DateTime GetServerTime(Utils.JalmetixQRC.Handle handle)
        {
            if (handle == null)
                handle = Settings.settings.Hhandle;
            Utils.JalmetixQRC.Structs.SystemTime gmt = new Utils.JalmetixQRC.Structs.SystemTime();
            Utils.JalmetixQRC.Structs.SystemTime local = new Utils.JalmetixQRC.Structs.SystemTime();
            try
            {
                if (handle != null && Utils.JalmetixQRC.ExternFunctions.pqr_GetServerTime(handle.GetHandle, ref gmt, ref local))
                    return new DateTime(gmt.Year, gmt.Month, gmt.Day, gmt.Hour, gmt.Minute, gmt.Second, gmt.Millisecond);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("GetServerTime", ex);
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// True when the server has the named setting switched on.
        /// </summary>
        public static bool ServerSetting(string name)
        {
            Utils.JalmetixQRC.Handle handle = Settings.settings.Hhandle;
            if (handle == null)
                return false;
            try
            {
                return Utils.JalmetixQRC.ExternFunctions.pqr_GetServerSetting(handle.GetHandle, name) > 0;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("ServerSetting " + name, ex);
                return false;
            }
        }

        /// <summary>
        /// True when the installed JalmetixQRC.dll exports the named function (older versions
        /// lack the newer calls).
        /// </summary>
        public static bool QRC_DLL_Has_Method(string methodName)
        {
            try
            {
                IntPtr module = LoadLibrary("JalmetixQRC.dll");
                return module != IntPtr.Zero && GetProcAddress(module, methodName) != IntPtr.Zero;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsSupportDownloadV2()
        {
            return QRC_DLL_Has_Method("pqr_DownloadFileFromVirtualFolderV2");
        }

        public static bool IsSupportCMoveV2()
        {
            return QRC_DLL_Has_Method("pqr_SubmitCMoveRequestV2");
        }

        public static bool IsSupportPrivateNotes()
        {
            return QRC_DLL_Has_Method("pqr_GetNotes") && ServerSetting("PrivateNotes");
        }

        /// <summary>
        /// When update notices are on and the server assigns this client a newer version than the
        /// one running, and that version has not been announced yet: says so, remembers it in
        /// HKLM\SOFTWARE\NorreDor\TokClient LastVersionCheck, and returns true when the user
        /// chooses to close the program to update.
        /// </summary>
        public static bool NotifyUpdate()
        {
            if (!Settings.settings.notifyUpdate)
                return false;
            Assembly entry = Assembly.GetEntryAssembly();
            int running = entry != null ? entry.GetName().Version.Major : 0;
            int assigned = Settings.settings.serverVersion;
            if (assigned <= running)
                return false;
            if (Settings.settings.lastCheckVersion == 0)
            {
                int stored;
                if (int.TryParse(Utils.ReadWriteRegKey.Read("SOFTWARE\\NorreDor\\TokClient", "LastVersionCheck", Registry.LocalMachine), out stored))
                    Settings.settings.lastCheckVersion = stored;
            }
            if (Settings.settings.lastCheckVersion == assigned)
                return false;
            Settings.settings.lastCheckVersion = assigned;
            Utils.ReadWriteRegKey.Write("SOFTWARE\\NorreDor\\TokClient", "LastVersionCheck", assigned.ToString(), Registry.LocalMachine, RegistryValueKind.String);
            return MessageBox.Show(GetOwnerWindow(), String.Format(GetString("resNewVersion"), assigned), GetString("resUpdate"), MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// True when an installed program's name (in the Uninstall lists of the registry, 64-bit
        /// and 32-bit) contains the given text.
        /// </summary>
        public static bool CheckInstalledApp(string appName)
        {
            string[] keys = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall" };
            foreach (string keyName in keys)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null)
                        continue;
                    foreach (string subName in key.GetSubKeyNames())
                    {
                        using (RegistryKey sub = key.OpenSubKey(subName))
                        {
                            string displayName = sub == null ? null : sub.GetValue("DisplayName") as string;
                            if (displayName != null && displayName.IndexOf(appName, StringComparison.OrdinalIgnoreCase) >= 0)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A colour from "#AARRGGBB", "#RRGGBB" or a colour name; black when the text is no colour.
        /// </summary>
        public static Color HexStringToColor(string hex)
        {
            try
            {
                return (Color)ColorConverter.ConvertFromString(hex);
            }
            catch (Exception)
            {
                return Colors.Black;
            }
        }

        /// <summary>
        /// A colour text ("#AARRGGBB", "#RRGGBB") as the number PCLayout.ini keeps: the Windows
        /// COLORREF (red + green * 256 + blue * 65536, no alpha).
        /// </summary>
        public static string ConvertHexToIntString(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return string.Empty;
            Color color = HexStringToColor(hex);
            return (color.R | (color.G << 8) | (color.B << 16)).ToString();
        }

        public static string ConvertToLbFromKg(object kg)
        {
            double value;
            if (kg == null || !double.TryParse(kg.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return string.Empty;
            return Math.Round(value / 0.45359237, 2).ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertToKgFromLb(object lb)
        {
            double value;
            if (lb == null || !double.TryParse(lb.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return string.Empty;
            return Math.Round(value * 0.45359237, 2).ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertFromCMtoInch(object cm)
        {
            double value;
            if (cm == null || !double.TryParse(cm.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return string.Empty;
            return Math.Round(value / 2.54, 2).ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertFromInchToCM(object inch)
        {
            double value;
            if (inch == null || !double.TryParse(inch.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return string.Empty;
            return Math.Round(value * 2.54, 2).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The date pattern of the user's date format choice (0 MM/dd/yyyy, 1 dd/MM/yyyy,
        /// 2 yyyy-MM-dd, 3 dd.MM.yyyy).
        /// </summary>
        public static string GetDateFormatMask(int index)
        {
            return dateFormats[index >= 0 && index < dateFormats.Length ? index : 0];
        }

        /// <summary>
        /// The time pattern of the user's time format choice (0 without, 1 with seconds), on a
        /// 24-hour clock when military.
        /// </summary>
        public static string GetTimeFormatMask(int index, bool military)
        {
            string format = timeFormats[index >= 0 && index < timeFormats.Length ? index : 0];
            return military ? format.Replace("hh", "HH").Replace(" tt", "") : format;
        }

        public static string GetDateTimeFormat(int dateIndex, int timeIndex, DateTime value, bool military)
        {
            return value.ToString(GetDateFormatMask(dateIndex) + " " + GetTimeFormatMask(timeIndex, military), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date/time text in the user's formats; text that is no date comes back as it is.
        /// </summary>
        public static string GetDateTimeFormat(int dateIndex, int timeIndex, string value, bool military)
        {
            DateTime dt;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return value;
            return GetDateTimeFormat(dateIndex, timeIndex, dt, military);
        }

        /// <summary>
        /// The date of a time line entry: the user's date format with the month as a short name.
        /// </summary>
        public static string GetDateFormat_TimeLine(int dateIndex, DateTime value)
        {
            return value.ToString(GetDateFormatMask(dateIndex).Replace("MM", "MMM"), CultureInfo.InvariantCulture);
        }

        public static string GetDateFormat_TimeLine(int dateIndex, string value)
        {
            DateTime dt;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return value;
            return GetDateFormat_TimeLine(dateIndex, dt);
        }

        public static string GetDateUserFormatted(DateTime value)
        {
            return value.ToString(GetDateFormatMask(Settings.settings.DateFormatIndex), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A time stamp in the user's date and time formats.
        /// </summary>
        public static string GetTimeStampDefaultFormat(DateTime value)
        {
            return GetDateTimeFormat(Settings.settings.DateFormatIndex, Settings.settings.TimeFormatIndex, value, Settings.settings.IsMilitary);
        }

        public static string GetTimeStampBracketFormat(DateTime value)
        {
            return "[" + GetTimeStampDefaultFormat(value) + "]";
        }

        /// <summary>
        /// The signing time as an object header keeps it (GMT, "yyyy-MM-dd HH:mm:ss").
        /// </summary>
        public static string GetTimeStampForPOBheader(DateTime gmt)
        {
            return gmt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The abbreviation of the local time zone at that date, from the initials of its name
        /// ("Eastern Daylight Time" gives "EDT").
        /// </summary>
        public static string MakeTZAbbrev(DateTime value)
        {
            TimeZoneInfo zone = TimeZoneInfo.Local;
            string name = zone.IsDaylightSavingTime(value) ? zone.DaylightName : zone.StandardName;
            StringBuilder abbrev = new StringBuilder();
            foreach (string word in name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (char.IsLetter(word[0]))
                    abbrev.Append(char.ToUpper(word[0]));
            }
            return abbrev.ToString();
        }

        /// <summary>
        /// The extension of a stored file name in capitals; a signed object's gets an "S"
        /// (PDF gives PDFS) so the list tells it apart.
        /// </summary>
        public static string GetFileExtensionFromName(string fileName, bool isSigned)
        {
            string ext = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToUpper();
            return isSigned && ext != string.Empty ? ext + "S" : ext;
        }

        public static bool ValidateEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// A deep copy through binary serialization (the type must be [Serializable]).
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it; true when it is gone.
        /// </summary>
        public static bool DeleteFilesFolders(string folder)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                        File.SetAttributes(file, FileAttributes.Normal);
                    Directory.Delete(folder, true);
                }
                return !Directory.Exists(folder);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("DeleteFilesFolders " + folder, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the folder's files and sub-folders into the target folder, overwriting.
        /// </summary>
        public static void CopyFilesFolders(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string folder in Directory.GetDirectories(source))
                CopyFilesFolders(folder, Path.Combine(target, Path.GetFileName(folder)));
        }

        /// <summary>
        /// The string resource of that key from the resources the program has loaded (its
        /// localization dictionary); the key itself when none holds it.
        /// </summary>
        public static string GetString(string key)
        {
            Application app = Application.Current;
            if (app == null || string.IsNullOrEmpty(key))
                return key ?? string.Empty;
            object value = app.Dispatcher.CheckAccess() ? app.TryFindResource(key) : app.Dispatcher.Invoke(() => app.TryFindResource(key));
            return value as string ?? key;
        }

        /// <summary>
        /// Numbered strings are stored under their number as the key.
        /// </summary>
        public static string GetString(int id)
        {
            return GetString(id.ToString());
        }

        /// <summary>
        /// The active window of the program, else its shown main window; null off the UI thread.
        /// </summary>
        public static Window GetOwnerWindow()
        {
            Application app = Application.Current;
            if (app == null || !app.Dispatcher.CheckAccess())
                return null;
            foreach (Window window in app.Windows)
            {
                if (window.IsActive)
                    return window;
            }
            Window main = app.MainWindow;
            return main != null && main.IsVisible ? main : null;
        }

        /// <summary>
        /// First element below parent whose type is named typeName and, when name is given, whose
        /// Name is name.
        /// </summary>
        public static DependencyObject GetControl(DependencyObject parent, string name, string typeName)
        {
            if (parent == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement element = child as FrameworkElement;
                if (child.GetType().Name == typeName && (name == null || (element != null && element.Name == name)))
                    return child;
                DependencyObject found = GetControl(child, name, typeName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Text the server sends as UTF-8 arrives read as ANSI; this gives it back as Unicode.
        /// Text that is not UTF-8 is returned as it is.
        /// </summary>
        public static string ConvertToUnicode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            try
            {
                return new UTF8Encoding(false, true).GetString(Encoding.Default.GetBytes(value));
            }
            catch (DecoderFallbackException)
            {
                return value;
            }
        }

        /// <summary>
        /// A value as an SQL string literal.
        /// </summary>
        public static string AddQuote(string value)
        {
            return "'" + value + "'";
        }
    }
}
