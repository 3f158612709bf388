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
                    err = "Unable to download " + JalmetixSRIScripts;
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
            List<string> facilities = new List<string> { General };
            facilities.AddRange(ReadKeys("Facilities", iniFile).Where(f => !string.IsNullOrEmpty(f) && f != General));

            List<string> types = ReadSectionLines("ReportType", iniFile).Select(l => l.Value).Where(t => !string.IsNullOrEmpty(t)).ToList();

            foreach (string facility in facilities)
            {
                SRIFacilityScript facScript = new SRIFacilityScript { facility = facility };
                foreach (string type in types)
                {
                    string section = facility == General ? type : facility + "^" + type;
                    SRIScript script = new SRIScript { section = type };
                    foreach (KeyValuePair<string, string> line in ReadSectionLines(section, iniFile))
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

        private static IEnumerable<string> ReadKeys(string section, string iniFile)
        {
            return ReadSectionLines(section, iniFile).Select(l => l.Key);
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadSectionLines(string section, string iniFile)
        {
            foreach (string line in ReadWriteINIfile.ReadSection(section, iniFile))
            {
                int idx = line.IndexOf('=');
                if (idx < 0)
                    yield return new KeyValuePair<string, string>(line.Trim(), string.Empty);
                else
                    yield return new KeyValuePair<string, string>(line.Substring(0, idx).Trim(), line.Substring(idx + 1).Trim());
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
