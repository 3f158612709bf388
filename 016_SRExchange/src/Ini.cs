/*
 * Keeps an INI-style text file in memory as nested case-insensitive dictionaries and writes it
 * back, preserving comment lines, raw '#' lines, inline value remarks and text after section
 * headers. Load reads the file line by line into ini, iniRemarks and iniSectionRemarks. GetValue,
 * WriteValue, CleanSection, MoveSection and RenameSection read and edit those dictionaries. Save
 * writes them to the loaded path or a new one, in dictionary enumeration order. The three
 * dictionaries share the same section names as keys, so removing or renaming a section must touch
 * all of them, as RemoveSection and RenameSection do; nothing reaches disk until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

public class Ini
{
    /// <summary>
    /// Path used by Load() and by Save when no new name is given; the string constructor sets it
    /// even when the file does not exist, so a later Save creates that file.
    /// </summary>
    string file;
    /// <summary>
    /// Maps section name to key/value pairs. The "" entry holds lines before the first header.
    /// Comment and blank lines are stored under keys ";N" and raw '#' lines under "#N", where N is
    /// the line's index among the split pieces; this keeps the keys unique and the lines in file
    /// order.
    /// </summary>
    Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string,string>>(StringComparer.InvariantCultureIgnoreCase);
    /// <summary>
    /// Per-section map from key to the inline remark cut off its value, kept with its leading
    /// whitespace and '#' or '//' marker so Save can append it unchanged.
    /// </summary>
    Dictionary<string, Dictionary<string, string>> iniRemarks = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
    /// <summary>
    /// Text following ']' on a section header line, written back verbatim right after the ']' by
    /// Save.
    /// </summary>
    Dictionary<string, string> iniSectionRemarks = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

    public Ini() { }

    public Ini(string file_in) : this()
    {
        file = file_in;
        if (!File.Exists(file))
            return;

        Load();
    }

    /// <summary>
    /// Clears the three dictionaries only when the new file exists; for a missing file the path
    /// changes but the current content stays.
    /// </summary>
    public void Load(string file_in)
    {
        file = file_in;

        // noop if the file doesn't exist
        if (!File.Exists(file))
            return;

        ini.Clear();
        iniRemarks.Clear();
        iniSectionRemarks.Clear();

        Load();
    }

    /// <summary>
    /// Reads the file at file into the dictionaries without clearing them first, so sections from
    /// an earlier load stay unless this file redefines them by name; File.ReadAllText throws if the
    /// path does not exist.
    /// </summary>
    public void Load()
    {
        var lines = File.ReadAllText(file, Encoding.UTF8);
        var section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        var remarks = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        ini[""] = section;    // root (nameless)
        iniRemarks[""] = remarks;

        // RemoveEmptyEntries drops empty pieces between consecutive '\n', while a piece holding
        // only '\r' trims to "" and is kept as a blank-line entry; idx counts only the surviving
        // pieces.
        foreach (var line in lines.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).Select((t, i) => new { text = t.Trim(), idx = i }))
        {
            var text = line.text;
            text.Trim();

            if (text.StartsWith(@";") || String.IsNullOrEmpty(text))
            {
              section.Add(@";" + line.idx.ToString(), text);    // has to be unique key, so use line number
              continue;
            }

            if (text.StartsWith(@"#"))        // this is for raw lines like branchOf=TSGRAD
            {
              section.Add(@"#" + line.idx.ToString(), text);
              continue;
            }


            // deal with section
            if (text.StartsWith("[") && text.Contains(']'))
            {
                // new section
                section = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                remarks = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

                // For "[Main] ; note" n is 5, the name is "Main" and the remark is " ; note" with
                // its leading space.
                var n = text.IndexOf(']');
                var sectionName = text.Substring(1, n - 1);

                // deal with section remarks
                if (!String.IsNullOrEmpty(sectionName))
                {
                    if (n + 1 < text.Count())
                    {
                        var sectionRemark = text.Substring(n + 1);
                        if (sectionRemark.Trim().Length > 0)
                        {
                            // For a repeated header name only the first remark is kept, while its
                            // section dictionary is replaced by the later one.
                            if (!iniSectionRemarks.ContainsKey(sectionName))
                                iniSectionRemarks.Add(sectionName, sectionRemark);
                        }
                    }

                    ini[sectionName] = section;
                    iniRemarks[sectionName] = remarks;
                }
                // For a header "[]" the fresh dictionaries are not registered, so lines up to the
                // next header are not kept in ini.
                continue;
            }


            // deal with key & value
            int idx = text.IndexOf(@"=");
            // A line without '=' becomes a key with an empty value, which Save writes back as
            // "text=".
            if (idx == -1)
            {
                section[text] = "";
                continue;
            }

            try
            {
              // The split is at the first '=' and neither side is trimmed, so "a = b" gives key "a
              // " and value " b".
              var key = text.Substring(0, idx);
              var value = text.Substring(idx+1);
              // '#' takes priority; "//" is only searched for when the value has no '#'.
              idx = value.IndexOf("#");
              if (idx == -1)
                idx = value.IndexOf("//");
              // A marker at index 0 is not split off, so the value stays whole. Example: value "5
              // # x" has '#' at 3; the loop steps back over both spaces to idx 0, giving value "5"
              // and remark "  # x".
              if (idx > 0)
              {
                  idx--;
                  while ((idx > 0) && ((value[idx] == ' ') || (value[idx] == '\t')))
                      idx--;
                  var v = value.Substring(idx+1);
                  value = value.Substring(0, idx+1);
                  section[key] = value;
                  remarks[key] = v;
              }
              else
                section[key] = value;
            }
            catch { }
        }
    }

    public string GetValue(string key)
    {
        return GetValue(key, "", "");
    }

    public string GetValue(string key, string section)
    {
        return GetValue(key, section, "");
    }

    /// <summary>
    /// Returns the header trailer text for section, or "" when none was read or added.
    /// </summary>
    public string GetRemarks(string section)
    {
        if (!iniSectionRemarks.ContainsKey(section))
            return "";
        else
            return iniSectionRemarks[section];
    }

    public void DeleteRemarks(string section)
    {
        if (!iniSectionRemarks.ContainsKey(section))
            return;

        iniSectionRemarks.Remove(section);
    }

    /// <summary>
    /// Save appends newRemarks right after ']' with no separator, so any spacing or comment marker
    /// must be part of the string.
    /// </summary>
    public void AddRemarks(string section, string newRemarks)
    {
        iniSectionRemarks[section] = newRemarks;
    }

    public string GetValue(string key, string section, string @default)
    {    
        if (!ini.ContainsKey(section)) 
            return @default;

        if (!ini[section].ContainsKey(key)) 
            return @default;

        return ini[section][key];
    }

    /// <summary>
    /// True for any stored key, including empty values and the ";N" and "#N" line entries.
    /// </summary>
    public bool HasValue(string key, string section)
    {
        if (!ini.ContainsKey(section))
            return false;

        if (!ini[section].ContainsKey(key))
            return false;

        return true;
    }

    /// <summary>
    /// Skips the root entry, so anything stored under "", including values from WriteValue(key,
    /// value), is not written.
    /// </summary>
    public void Save(string newfilename="")
    {
        var lines = new StringBuilder();

        foreach (var section in ini)
        {
            if (string.IsNullOrEmpty(section.Key)) // root
                continue;

            lines.AppendFormat("[{0}]", section.Key);
            if (iniSectionRemarks.ContainsKey(section.Key))
              lines.Append(iniSectionRemarks[section.Key]);
            lines.AppendLine();

            // cntKey counts consecutive ';' entries. Within a run, empty ones after the second are
            // dropped, so five blank lines shrink to two, while non-empty comment lines are always
            // written.
            int cntKey=0;
            foreach (var key in section.Value)
            {
              if (key.Key.StartsWith(";"))
              {
                cntKey++;
                // do not print if more than 2 and empty means don't have to print content
                if ((cntKey <= 2) || (!String.IsNullOrEmpty(key.Value)))
                {
                    lines.Append(key.Value); // #comment or ;empty
                    lines.AppendLine();
                }
              }
              else if (key.Key.StartsWith(@"#"))
              {
                lines.Append(key.Value); // raw string like branchOf
                lines.AppendLine();
                cntKey = 0;
              }
              else
              {
                // A stored inline remark is appended straight after the value, so "5" plus "  # x"
                // is written as "key=5  # x".
                if (iniRemarks.ContainsKey(section.Key) && iniRemarks[section.Key].ContainsKey(key.Key) && !String.IsNullOrEmpty( iniRemarks[section.Key][key.Key]) )
                    lines.AppendFormat(@"{0}={1}{2}", key.Key, key.Value, iniRemarks[section.Key][key.Key]);
                else
                    lines.AppendFormat(@"{0}={1}", key.Key, key.Value);
                lines.AppendLine();
                cntKey = 0;
              }
            }

            // Adds one more newline unless the output already ends in two CR LF pairs, so sections
            // are separated by a blank line.
            if (!endWithCRLF(lines))
                lines.AppendLine();
        }

	      var fn =  file;
        // A non-empty newfilename is used for this write only; the file field keeps its value.
        if (!String.IsNullOrEmpty(newfilename))
            fn = newfilename;

	      File.WriteAllText(fn, lines.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Compares the trailing characters with literal CR LF pairs, which is what AppendLine emits
    /// when Environment.NewLine is "\r\n".
    /// </summary>
    bool endWithCRLF(StringBuilder sb)
    {
        if (sb.Length < 4)
            return ((sb[sb.Length-2] == '\r') && (sb[sb.Length - 1] == '\n'));
      
        return ((sb[sb.Length - 4] == '\r') && (sb[sb.Length - 3] == '\n') && (sb[sb.Length - 2] == '\r') && (sb[sb.Length - 1] == '\n'));
    }

    /// <summary>
    /// Writes into the root section "".
    /// </summary>
    public void WriteValue(string key, string value)
    {
        WriteValue(key, "", value);
    }

    /// <summary>
    /// With indexOnly, removes only ';' entries and keys made solely of digits, such as "001",
    /// keeping named keys and '#' raw lines; otherwise empties the section. Inline remarks are
    /// cleared either way; the header remark stays.
    /// </summary>
    public void CleanSection(string section, bool indexOnly=false)
    {
        if (ini.ContainsKey(section))
        {
            if (indexOnly)
            {
                // ToList collects the keys before removal so the dictionary is not changed while
                // it is being enumerated.
                var keys = ini[section].Keys.Where(s => s.StartsWith(";") || s.All(char.IsDigit)).Reverse().ToList();
                foreach (var key in keys)
                    ini[section].Remove(key);
            }
            else
                ini[section].Clear();
        }

        if (iniRemarks.ContainsKey(section))
            iniRemarks[section].Clear();                
    }

    /// <summary>
    /// Reorders ini by rebuilding it. The section is taken out; with an empty sectionAfter it is
    /// simply added back. Otherwise a new dictionary is filled from the remaining keys in order,
    /// with the section inserted right after sectionAfter. Only ini is reordered, since the remark
    /// maps are looked up by name.
    /// </summary>
    public void MoveSection(string section, string sectionAfter)
    {
        if (!ini.ContainsKey(section))
            return;

        var sectionDictionary = ini[section];
        ini.Remove(section);

        if (string.IsNullOrEmpty(sectionAfter))
        {
            ini.Add(section, sectionDictionary);
            return;
        }

        var newIni = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var sectionName in ini.Keys)
        {
            newIni.Add(sectionName, ini[sectionName]);

            if (sectionName.Equals(sectionAfter, StringComparison.CurrentCultureIgnoreCase))
                newIni.Add(section, sectionDictionary);
        }

        ini = newIni;
    }

    /// <summary>
    /// Does nothing for an empty key or section. A key not listed by GetKeys is added only when
    /// value is non-empty and not "0"; an existing key is always passed on, so a null value removes
    /// it.
    /// </summary>
    public void WriteValueIfKeyExist(string key, string section, string value)
    {
      if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(section))
        return;

      if (!GetKeys(section).Contains(key))
      {
        if (String.IsNullOrEmpty(value) || value.Equals("0"))
          return;
      }

      WriteValue(key, section, value);
    }

    /// <summary>
    /// Returns false when the section already exists. The new dictionary uses the default comparer,
    /// so its keys are case-sensitive, unlike sections built by Load.
    /// </summary>
    internal bool AddSection(string section)
    {
        if (!ini.ContainsKey(section))
        {
            var sec = new Dictionary<string, string>();
            ini.Add(section, sec);
            return true;
        }
        else
          return false;
    }


    /// <summary>
    /// An empty key with an empty value removes the whole section, which CleanIniSections relies
    /// on. A missing section is created even when value is null. For an existing key null deletes
    /// it and anything else replaces it; a null value for a new key adds nothing.
    /// </summary>
    public void WriteValue(string key, string section, string value)
    {
        if (string.IsNullOrEmpty(key) && string.IsNullOrEmpty(value))
        {
          RemoveSection(section);
          return;
        }

        Dictionary<string, string> sec;
        if (!ini.ContainsKey(section))
        {
            sec = new Dictionary<string, string>();
            ini.Add(section, sec);
        }
        else
          sec = ini[section];

        if (sec.ContainsKey(key)) 
        {
            if (value != null)
                sec[key] = value;
            else
                sec.Remove(key);
        }
        else
        {
            if (value != null)
            {
                // Trailing ';' entries are taken off the end, the key is added, then they are put
                // back, so the new key is written before trailing comment and blank lines.
                var comments = new List<KeyValuePair<string, string>>();
                while (sec.Count() > 0)
                {
                    var k = sec.Last();
                    if (!k.Key.StartsWith(";")) break;
                    comments.Add(k);
                    sec.Remove(k.Key);
                }
                sec[key] = value;
                foreach (var c in comments)
                    sec[c.Key] = c.Value;
           }
        }
    }

    /// <summary>
    /// Returns real key names only, without the ";N" and "#N" line entries; an unknown section
    /// gives an empty array.
    /// </summary>
    public string[] GetKeys(string section)
    {
        if (!ini.ContainsKey(section))
            return new string[0];

        return ini[section].Keys.Where(k=>!k.StartsWith(";") && !k.StartsWith(@"#")).ToArray();
    }

    /// <summary>
    /// All section names except the root "".
    /// </summary>
    public string[] GetSections()
    {
        return ini.Keys.Where(t => !String.IsNullOrEmpty(t)).ToArray();
    }

    /// <summary>
    /// Returns "key=value" strings, skipping ';' and '#' entries; an empty key contributes a bare
    /// "=". A missing section or an exception gives an empty array, while a section with no usable
    /// entries gives {"="}, so callers can tell the two apart.
    /// </summary>
    public string[] GetRawSection(string section)
    {
        List<string> lline = new List<string>();
        try
        {
            if (!ini.ContainsKey(section))
                return new string[0];
            foreach (var entry in ini[section])
            {
              if (entry.Key == null || entry.Key.Count() == 0)
              {
                  lline.Add("=");
                  continue;
              }
              if (entry.Key[0] == ';' || entry.Key[0] == '#')
                continue;

              lline.Add(entry.Key+"="+entry.Value);
            }

            if (lline.Count == 0)
                return new string[] { "=" };

            return lline.ToArray();
        }
        catch { }

        return new string[0];
    }

    /// <summary>
    /// Tests whether a section with this name exists.
    /// </summary>
    public bool HasKey(string section)
    {
       return ini.ContainsKey(section);
    }

    /// <summary>
    /// Uses String.StartsWith's default comparison, which is case-sensitive, unlike the
    /// dictionary's own lookups.
    /// </summary>
    internal string[] FetchSectionsByStartKey(string startkey)
    {
        return ini.Keys.Where(t => t.StartsWith(startkey)).ToArray();
    }

    /// <summary>
    /// Returns key "001" of TECH_TODO: "" if the section exists without that key, and null if the
    /// section is absent.
    /// </summary>
    public string GetTechTODO()
    {
        return HasKey("TECH_TODO") ? GetValue("001", "TECH_TODO") : null;
    }

    /// <summary>
    /// Removes every section named sectionFormat followed by an integer of at least startingIdx.
    /// Example with "Img" and 3: "Img2" and "ImgA" stay, while "Img3" and "Img10" are removed.
    /// </summary>
    internal void CleanIniSections(string sectionFormat, int startingIdx)
    {
        var removeSec = GetSections().Where(s => s.StartsWith(sectionFormat)).ToArray();
        foreach (var rm in removeSec)
        {
            var remainKey = rm.Substring(sectionFormat.Length);
            int k = 0;
            if (int.TryParse(remainKey, out k))
            {
                if (k >= startingIdx)
                    WriteValue(null, rm, null);
            }
        }
    }


    /// <summary>
    /// Removes, through WriteValue with a null value, keys whose text after keyFormat.Length
    /// characters parses as an integer of at least startingIdx. Example with "Item" and 3: "Item5"
    /// goes and "Item2" stays.
    /// </summary>
    internal void CleanIniKeys(string section, string keyFormat, int startingIdx)
    {
        var keys = GetKeys(section);

        int fromIndex = (string.IsNullOrEmpty(keyFormat)) ? 0 : keyFormat.Length;

        foreach (var remKey in keys)
        {
            // Keys shorter than keyFormat are skipped; the prefix is not checked, only
            // cut off by length.
            if (remKey.Length < fromIndex)
                continue;
            var remainKey = remKey.Substring(fromIndex);
            int k = 0;
            if (int.TryParse(remainKey, out k))
            {
                if (k >= startingIdx)
                    WriteValue(remKey, section, null);
            }
        }
    }

    /// <summary>
    /// Fails if newName is taken or oldName is missing; since names ignore case, renaming "a" to
    /// "A" returns false. The same dictionary and remarks are registered under newName, MoveSection
    /// puts newName right after oldName, and removing oldName leaves newName where the old section
    /// stood.
    /// </summary>
    public bool RenameSection(string oldName, string newName)
    {
        if (ini.ContainsKey(newName))
            return false;

        if (!ini.ContainsKey(oldName))
            return false;

        ini.Add(newName, ini[oldName]);
        if (iniRemarks.ContainsKey(oldName))
            iniRemarks.Add(newName, iniRemarks[oldName]);
        if (iniSectionRemarks.ContainsKey(oldName))
            iniSectionRemarks.Add(newName, iniSectionRemarks[oldName]);

        MoveSection(newName, oldName);
        ini.Remove(oldName);
        iniRemarks.Remove(oldName);
        iniSectionRemarks.Remove(oldName);
        
        return true;
    }

    /// <summary>
    /// Removes the section from all three maps; a missing name is ignored.
    /// </summary>
    public void RemoveSection(string section)
    {
        if (ini.ContainsKey(section))
            ini.Remove(section);
        if (iniRemarks.ContainsKey(section))
            iniRemarks.Remove(section);
        if (iniSectionRemarks.ContainsKey(section))
            iniSectionRemarks.Remove(section);
    }
}
