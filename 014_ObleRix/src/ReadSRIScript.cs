using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SyroTec.Settings;
using SyroTec.Utils;
using ObleRix.Data;

namespace ObleRix
{
    /// <summary>
    /// The owner's template list (JalmetixSRScripts.ini), downloaded into TEMPPATH and read into
    /// facilities, report types and templates in list order. The file holds a [Facilities]
    /// section (one facility per line), a [ReportType] section ("001=type") and one section per
    /// report type ("type" for General, "facility^type" otherwise) whose lines are
    /// "001=inifile|description".
    /// </summary>
    public class ReadSRIScript
    {
        public static readonly string JalmetixSRIScripts = "JalmetixSRScripts.ini";

        /// <summary>
        /// The server's virtual folder of the templates, the one GetSetSettingfile uses.
        /// </summary>
        public static string JalmetixSRIvirtualFolder
        {
            get { return GetSetSettingfile.PicomSRIvirtualFolder; }
        }

        /// <summary>
        /// Local folder of the unpublished templates (the files named "srwip_..."), kept in
        /// GetSetSettingfile.
        /// </summary>
        public static string SrwipPath
        {
            get { return GetSetSettingfile.SrwipPath; }
        }

        private const string General = "General";

        private const string Unpublished = "Unpublished Local Templates";

        public ObservableCollection<SRIFacilityScript> ListScripts { get; private set; }

        /// <summary>
        /// err is set when the list can't be downloaded; the list is then empty.
        /// </summary>
        public ReadSRIScript(string owner, ref string err, string source)
        {
            ListScripts = new ObservableCollection<SRIFacilityScript>();
            if (!GetSetSettingfile.DownloadFile(owner, JalmetixSRIScripts, settings.TEMPPATH, ref err, source))
            {
                if (string.IsNullOrEmpty(err))
                    err = SyroTec.Common.Functions.GetString("resDownloadEr") + JalmetixSRIScripts;
                return;
            }
            Read(settings.TEMPPATH + JalmetixSRIScripts);
        }

        internal ReadSRIScript(string iniFile)
        {
            ListScripts = new ObservableCollection<SRIFacilityScript>();
            Read(iniFile);
        }

        private void Read(string iniFile)
        {
            ReadWriteINIfile.Clear();
            Dictionary<string, List<KeyValuePair<string, string>>> lines = ReadLines(iniFile);
            List<string> facilities = new List<string> { General };
            facilities.AddRange(ReadSectionLines("Facilities", lines).Select(l => l.Key).Where(f => !string.IsNullOrEmpty(f) && f != General));

            List<string> types = ReadSectionLines("ReportType", lines).Select(l => l.Value).Where(t => !string.IsNullOrEmpty(t)).ToList();

            foreach (string facility in facilities)
            {
                SRIFacilityScript facScript = new SRIFacilityScript { facility = facility };
                foreach (string type in types)
                {
                    string section = facility == General ? type : facility + "^" + type;
                    SRIScript script = new SRIScript { section = type };
                    foreach (KeyValuePair<string, string> line in ReadSectionLines(section, lines))
                    {
                        if (string.IsNullOrEmpty(line.Value))
                            continue;
                        // "file.ini|description"; a line without '|' is a file with no description.
                        string[] parts = line.Value.Split(new[] { '|' }, 2);
                        script._inicontents.Add(new scriptIni
                        {
                            inifile = parts[0],
                            description = parts.Length > 1 ? parts[1] : parts[0],
                            facility = facility,
                            section = type,
                            key = line.Key,
                            _parent = script
                        });
                    }
                    if (script._inicontents.Count > 0)
                        facScript.srTypes.Add(script);
                }
                if (facility == General)
                    AddUnpublished(facScript);
                ListScripts.Add(facScript);
            }
        }

        /// <summary>
        /// The unpublished templates are the srwip_*.ini files of SrwipPath; they are listed under
        /// General and are never written to the server's list.
        /// </summary>
        private void AddUnpublished(SRIFacilityScript facScript)
        {
            if (!Directory.Exists(SrwipPath))
                return;
            SRIScript script = new SRIScript { section = Unpublished };
            int idx = 1;
            foreach (string file in Directory.GetFiles(SrwipPath, "srwip_*.ini").OrderBy(f => f))
            {
                string name = Path.GetFileName(file);
                script._inicontents.Add(new scriptIni { inifile = name, description = name, facility = General, section = Unpublished, key = string.Format("{0:D3}", idx++), _parent = script });
            }
            if (script._inicontents.Count > 0)
                facScript.srTypes.Add(script);
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadSectionLines(string section, Dictionary<string, List<KeyValuePair<string, string>>> lines)
        {
            List<KeyValuePair<string, string>> sectionLines;
            return lines.TryGetValue(section, out sectionLines) ? sectionLines : new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// The list's lines by section, each split at its first '=' only: a description keeps a
        /// '#' or "//", which the INI reader would cut off as a remark. Blank lines and comment
        /// lines (';' or '#' first) are skipped.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<string, string>>> ReadLines(string iniFile)
        {
            Dictionary<string, List<KeyValuePair<string, string>>> lines = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.InvariantCultureIgnoreCase);
            List<KeyValuePair<string, string>> sectionLines = new List<KeyValuePair<string, string>>();
            foreach (string text in File.Exists(iniFile) ? File.ReadAllLines(iniFile) : new string[0])
            {
                string line = text.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.Contains("]"))
                {
                    string section = line.Substring(1, line.IndexOf(']') - 1);
                    if (!lines.TryGetValue(section, out sectionLines))
                        lines[section] = sectionLines = new List<KeyValuePair<string, string>>();
                    continue;
                }
                int idx = line.IndexOf('=');
                if (idx < 0)
                    sectionLines.Add(new KeyValuePair<string, string>(line, string.Empty));
                else
                    sectionLines.Add(new KeyValuePair<string, string>(line.Substring(0, idx).Trim(), line.Substring(idx + 1).Trim()));
            }
            return lines;
        }

        /// <summary>
        /// Writes one line of the list whole, as ReadLines reads it: the key's line in the section
        /// is replaced, so a '#' in the new description stays in it, where the INI writer would
        /// keep the old line's '#...' as a remark after the new value. A key the section lacks is
        /// added by the INI writer.
        /// </summary>
        public static void SaveLine(string section, string key, string value, string iniFile)
        {
            List<string> lines = File.Exists(iniFile) ? File.ReadAllLines(iniFile).ToList() : new List<string>();
            string current = null;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                int idx = line.IndexOf('=');
                if (line.StartsWith("[") && line.Contains("]"))
                    current = line.Substring(1, line.IndexOf(']') - 1);
                else if (idx > 0 && line.Substring(0, idx).Trim() == key && string.Equals(current, section, StringComparison.InvariantCultureIgnoreCase))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(iniFile, lines);
                    ReadWriteINIfile.Clear();
                    return;
                }
            }
            ReadWriteINIfile.SaveSectionValue(section, key, value, iniFile, true);
        }

        /// <summary>
        /// After a reorder the list file is written anew, each report type's templates numbered
        /// from 001 in list order (SRIselectionPage.SaveToString): the listed templates take those
        /// keys, and the report type they were dropped into, so a later save of one of them
        /// writes its own line.
        /// </summary>
        public void SetKeysInListOrder()
        {
            foreach (SRIScript script in ListScripts.SelectMany(f => f.srTypes))
            {
                for (int i = 0; i < script._inicontents.Count; i++)
                {
                    script._inicontents[i].key = string.Format("{0:D3}", i + 1);
                    script._inicontents[i].section = script.section;
                }
            }
        }

        /// <summary>
        /// A copy of the whole list, so later moves in the tree leave it as it is.
        /// </summary>
        public List<SRIFacilityScript> SaveCopy()
        {
            return ListScripts.Select(f => f.SaveCopy()).ToList();
        }
    }
}
