using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using SyroTec.Settings;
using SyroTec.Utils;

namespace ObleRix
{
    /// <summary>
    /// Lists the template's backups in its server folder ("name.yyyyMMddHHmmss.bak", newest first)
    /// and returns the one picked, without its ".bak", in SelectedFile.
    /// </summary>
    public partial class RestoreBackup : Window
    {
        public string SelectedFile { get; private set; }

        public RestoreBackup(string pattern, string folder)
        {
            InitializeComponent();
            lbBackups.ItemsSource = GetFilesFromServer(pattern, folder).OrderByDescending(f => f).ToList();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            string file = lbBackups.SelectedItem as string;
            if (string.IsNullOrEmpty(file))
                return;
            SelectedFile = file.EndsWith(".bak") ? file.Substring(0, file.Length - 4) : file;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Names of the files in a template folder on the server (the owner's when none is given)
        /// that match a pattern such as "report.*.bak" or "*.jpg"; an empty list when there are
        /// none or the server can't be asked.
        /// </summary>
        public static List<string> GetFilesFromServer(string pattern, string folder = null)
        {
            List<string> files = new List<string>();
            string extension = Path.GetExtension(pattern).TrimStart('.');
            Regex match = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            try
            {
                byte[] buffer = new byte[64 * 1024];
                int count = 0;
                if (JalmetixQRC.ExternFunctions.pqr_ListFilesFromProfileOrVirtualFolder(settings.Hhandle.GetHandle, GetSetSettingfile.PicomSRIvirtualFolder, folder ?? settings.OWNER, extension, 1000, ref count, buffer, buffer.Length) < 0)
                    return files;
                // The names come back one after another, each ended by a NUL (or split by '|').
                string names = JalmetixQRC.ConvertBytesToString(buffer);
                foreach (string name in names.Split(new[] { '\0', '|', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string file = Path.GetFileName(name.Trim());
                    if (match.IsMatch(file) && !files.Contains(file))
                        files.Add(file);
                }
            }
            catch (Exception)
            {
            }
            return files;
        }
    }
}
