using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace FenviBex.Common
{
    /// <summary>
    /// Small helpers of the uploader: temp path, messages, date display, CD drive, emptying
    /// a folder.
    /// </summary>
    public static class Functions
    {
        private static readonly string[] dateFormats = { "MM/dd/yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "dd.MM.yyyy" };

        private static readonly string[] timeFormats = { "", "HH:mm", "hh:mm tt", "HH:mm:ss" };

        // The Windows temp folder, ending with a separator.
        public static string GetWinTempPath()
        {
            string path = Path.GetTempPath();
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith("\\"))
                path += Path.DirectorySeparatorChar;
            return path;
        }

        // The program's loaded message of that number (011's lookup: the number when none holds it).
        public static string GetString(int id)
        {
            return SyroTec.Common.Functions.GetString(id);
        }

        // Shows a date/time text in the chosen date and time formats; text that is no date
        // comes back as it is.
        public static string GetDateTimeFormat(int dateFormatIndex, int timeFormatIndex, string value)
        {
            DateTime dt;
            if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return value;
            string format = dateFormats[dateFormatIndex >= 0 && dateFormatIndex < dateFormats.Length ? dateFormatIndex : 0];
            if (timeFormatIndex > 0 && timeFormatIndex < timeFormats.Length)
                format += " " + timeFormats[timeFormatIndex];
            return dt.ToString(format, CultureInfo.InvariantCulture);
        }

        // Text as the ANSI code page holds it (characters it lacks become '?').
        public static string ConvertUnicodeToANSI(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return Encoding.Default.GetString(Encoding.Default.GetBytes(text));
        }

        // Deletes every file and sub-folder of the folder and keeps the folder itself.
        public static void Empty(DirectoryInfo directory)
        {
            if (!directory.Exists)
                return;
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                Empty(subDirectory);
                subDirectory.Delete();
            }
        }

        // The root of the first CD/DVD drive, e.g. "D:\", or "" when there is none.
        public static string ReturnCDDrive()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.CDRom)
                    return drive.Name;
            }
            return string.Empty;
        }
    }
}
