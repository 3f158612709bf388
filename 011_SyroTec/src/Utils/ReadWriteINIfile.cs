/*
 * Caches one parsed Ini object per file name in a static dictionary, and every method reaches the
 * file through that cache. Reads come from the cached copy. Most edits save the file at once, but
 * the object stays cached. Only SaveSectionValue with its write flag set evicts the entry, so the
 * next access parses the file again. Clear drops every cached file.
 */
using static SyroTec.Utils.JalmetixQRC;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace SyroTec.Utils
{
    public class ReadWriteINIfile
    {
        /// <summary>
        /// Keyed by the file name string exactly as passed, so two spellings of one path get
        /// separate cached copies.
        /// </summary>
        static Dictionary<String, Ini> iniFileList = new Dictionary<string, Ini>();
        /// <summary>
        /// Parses a file on first use and returns the same object afterwards. Only ReadString calls
        /// it under lockObj.
        /// </summary>
        static private Ini loadIniFile(String filename)
        {
            if (iniFileList.ContainsKey(filename))
            {
                return iniFileList[filename];
            }
            Ini ini = new Ini(filename);
            iniFileList.Add(filename, ini);

            return ini;
        }

        public static void Clear()
        {
            iniFileList.Clear();
        }
        public static String[] ReadSection(String section, String filename)
        {
            Ini iniFile = loadIniFile(filename);
            if (iniFileList.ContainsKey(filename))
            {
                iniFile = iniFileList[filename];
            }
            String[] values = iniFile.GetRawSection(section);
            // A section whose only raw line is "=" comes back as a single empty string.
            if (values != null && values.Length == 1 && values[0] == "=")
            {
                values[0] = "";
            }
            return values;
        }
        public static String[] GetSections(String filename)
        {
            Ini ini = loadIniFile(filename);
            return ini.GetSections();
        }
        public static bool SectionExist(String section, String filename)
        {
            Ini ini = loadIniFile(filename);
            return ini.HasKey(section);
        }
        internal static object lockObj = new object();
        public static String ReadString(String section, String key, String filename)
        {
            String val = "";
            lock (lockObj)
            {
                Ini ini = loadIniFile(filename);
                val = ini.GetValue(key, section);
                // Strips an inline comment: a tab is checked first, then '#', and each cuts only
                // when it is not at position 0. For example, "abc#note" becomes "abc", while "#x"
                // is kept and then trimmed.
                int i = val.IndexOf("\t");
                if (i > 0)
                {
                    val = val.Substring(0, i);
                }
                else
                {
                    i = val.IndexOf("#");
                    if (i > 0)
                    {
                        val = val.Substring(0, i);
                    }
                }

                val = val.Trim();
            }
            return val;
        }
        /// <summary>
        /// With includeWriteToDisk false the change lives only in the cache. Otherwise (also in the
        /// 4-argument form) the file is saved and dropped from the cache; other files keep theirs.
        /// </summary>
        public static int SaveSectionValue(String section, String key, String value, String filename, bool includeWriteToDisk = true)
        {
            Ini ini = loadIniFile(filename);
            ini.WriteValue(key, section, value);
            if (includeWriteToDisk)
            {
                ini.Save("");
                iniFileList.Remove(filename);
            }
            // Always returns 1.
            return 1;
        }
        /// <summary>
        /// Writes the cached state to disk and keeps it cached. This pairs with SaveSectionValue
        /// called with includeWriteToDisk false.
        /// </summary>
        public static void Save(String filename)
        {
            Ini ini = loadIniFile(filename);
            ini.Save("");
        }
        public static int DeleteSectionValue(String section, String key, String filename)
        {
            Ini ini = loadIniFile(filename);
            // An empty key clears the whole section; otherwise that one key is written as null.
            // Either way the file is saved and 1 is returned.
            if (String.IsNullOrEmpty(key))
            {
                ini.CleanSection(section, false);
            }
            else
            {
                ini.WriteValue(key, section, null);
            }
            ini.Save("");
            return 1;
        }
        public static void RemoveSection(String section, String filename)
        {
            // A null or empty section name is ignored and nothing is saved.
            if (String.IsNullOrEmpty(section))
            {
                return;
            }
            Ini ini = loadIniFile(filename);
            ini.RemoveSection(section);
            ini.Save("");
        }
        public static void RenameSection(String oldSection, String newSection, String filename)
        {
            // A null or empty old name is ignored.
            if (String.IsNullOrEmpty(oldSection))
            {
                return;
            }
            Ini ini = loadIniFile(filename);
            ini.RenameSection(oldSection, newSection);
            ini.Save("");
        }
    }
}
