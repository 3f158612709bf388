/*
 * Loads up to twenty diagnosis code entries from PCLayoutINI.Report.Instance.ReportDiagCode into
 * fixed arrays at construction, and exposes them to the window as twenty numbered property trios.
 * Each trio n reads and writes index n−1: the editable key text, the editable code text, and a
 * read-only save key from IniKey. The loaded key is kept apart from the edited one, so a row whose
 * key text is cleared still reports the key it was loaded with. Nothing in the class reloads the
 * arrays; a new instance is needed to see changed settings.
 */
using System.Collections.Generic;

using MelbeMex.AppClass;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The 20 rows of the diagnosis code window: the key (the entry's name in
    /// "Dashboard_ReportDiagnosticCodeTitle") and the code ("code$description") of each entry of
    /// PCLayoutINI.Report.ReportDiagCode, in file order; unused rows are empty.
    /// </summary>
    public class DiagCodeModel
    {
        /// <summary>
        /// Key text as shown and edited; the window writes it through the diagCodeKeyN setters.
        /// </summary>
        string[] m_key = new string[20];
        /// <summary>
        /// Code text per row, edited through the diagkeyvalueN setters.
        /// </summary>
        string[] m_value = new string[20];
        /// <summary>
        /// The key each row had at load; only the constructor writes it, so it survives edits to
        /// m_key.
        /// </summary>
        string[] m_iniKey = new string[20];

        public DiagCodeModel()
        {
            int row = 0;
            // Rows are filled in the order the collection enumerates its entries.
            foreach (KeyValuePair<string, string> code in PCLayoutINI.Report.Instance.ReportDiagCode)
            {
                // Stops at twenty rows because the arrays have twenty slots; any later entries are
                // not loaded.
                if (row == 20)
                    break;
                m_key[row] = m_iniKey[row] = code.Key;
                m_value[row] = code.Value;
                row++;
            }
            // Pads the remaining rows from wherever the loop stopped, so with seven entries rows 7
            // to 19 become empty strings and no getter returns null for an untouched row.
            for (; row < 20; row++)
                m_key[row] = m_value[row] = m_iniKey[row] = string.Empty;
        }

        /// <summary>
        /// The key a row is saved under: its key text, or the key it was loaded with when the text
        /// was cleared (so clearing a row clears its entry).
        /// </summary>
        string IniKey(int row)
        {
            // Example: a row loaded as "A" and edited to "B" saves under "B"; cleared to empty, it
            // saves under "A"; a padded row gives empty either way.
            return string.IsNullOrEmpty(m_key[row]) ? m_iniKey[row] : m_key[row];
        }

        /// <summary>
        /// Row 1 maps to index 0; every later trio follows the same pattern with its number minus
        /// one.
        /// </summary>
        public string diagCodeKey1 { get { return m_key[0]; } set { m_key[0] = value; } }
        public string diagkeyvalue1 { get { return m_value[0]; } set { m_value[0] = value; } }
        /// <summary>
        /// Read-only, because the save key depends on both the edited text and the loaded key, so
        /// it has no setter.
        /// </summary>
        public string diagCodeIni1 { get { return IniKey(0); } }

        public string diagCodeKey2 { get { return m_key[1]; } set { m_key[1] = value; } }
        public string diagkeyvalue2 { get { return m_value[1]; } set { m_value[1] = value; } }
        public string diagCodeIni2 { get { return IniKey(1); } }

        public string diagCodeKey3 { get { return m_key[2]; } set { m_key[2] = value; } }
        public string diagkeyvalue3 { get { return m_value[2]; } set { m_value[2] = value; } }
        public string diagCodeIni3 { get { return IniKey(2); } }

        public string diagCodeKey4 { get { return m_key[3]; } set { m_key[3] = value; } }
        public string diagkeyvalue4 { get { return m_value[3]; } set { m_value[3] = value; } }
        public string diagCodeIni4 { get { return IniKey(3); } }

        public string diagCodeKey5 { get { return m_key[4]; } set { m_key[4] = value; } }
        public string diagkeyvalue5 { get { return m_value[4]; } set { m_value[4] = value; } }
        public string diagCodeIni5 { get { return IniKey(4); } }

        public string diagCodeKey6 { get { return m_key[5]; } set { m_key[5] = value; } }
        public string diagkeyvalue6 { get { return m_value[5]; } set { m_value[5] = value; } }
        public string diagCodeIni6 { get { return IniKey(5); } }

        public string diagCodeKey7 { get { return m_key[6]; } set { m_key[6] = value; } }
        public string diagkeyvalue7 { get { return m_value[6]; } set { m_value[6] = value; } }
        public string diagCodeIni7 { get { return IniKey(6); } }

        public string diagCodeKey8 { get { return m_key[7]; } set { m_key[7] = value; } }
        public string diagkeyvalue8 { get { return m_value[7]; } set { m_value[7] = value; } }
        public string diagCodeIni8 { get { return IniKey(7); } }

        public string diagCodeKey9 { get { return m_key[8]; } set { m_key[8] = value; } }
        public string diagkeyvalue9 { get { return m_value[8]; } set { m_value[8] = value; } }
        public string diagCodeIni9 { get { return IniKey(8); } }

        public string diagCodeKey10 { get { return m_key[9]; } set { m_key[9] = value; } }
        public string diagkeyvalue10 { get { return m_value[9]; } set { m_value[9] = value; } }
        public string diagCodeIni10 { get { return IniKey(9); } }

        public string diagCodeKey11 { get { return m_key[10]; } set { m_key[10] = value; } }
        public string diagkeyvalue11 { get { return m_value[10]; } set { m_value[10] = value; } }
        public string diagCodeIni11 { get { return IniKey(10); } }

        public string diagCodeKey12 { get { return m_key[11]; } set { m_key[11] = value; } }
        public string diagkeyvalue12 { get { return m_value[11]; } set { m_value[11] = value; } }
        public string diagCodeIni12 { get { return IniKey(11); } }

        public string diagCodeKey13 { get { return m_key[12]; } set { m_key[12] = value; } }
        public string diagkeyvalue13 { get { return m_value[12]; } set { m_value[12] = value; } }
        public string diagCodeIni13 { get { return IniKey(12); } }

        public string diagCodeKey14 { get { return m_key[13]; } set { m_key[13] = value; } }
        public string diagkeyvalue14 { get { return m_value[13]; } set { m_value[13] = value; } }
        public string diagCodeIni14 { get { return IniKey(13); } }

        public string diagCodeKey15 { get { return m_key[14]; } set { m_key[14] = value; } }
        public string diagkeyvalue15 { get { return m_value[14]; } set { m_value[14] = value; } }
        public string diagCodeIni15 { get { return IniKey(14); } }

        public string diagCodeKey16 { get { return m_key[15]; } set { m_key[15] = value; } }
        public string diagkeyvalue16 { get { return m_value[15]; } set { m_value[15] = value; } }
        public string diagCodeIni16 { get { return IniKey(15); } }

        public string diagCodeKey17 { get { return m_key[16]; } set { m_key[16] = value; } }
        public string diagkeyvalue17 { get { return m_value[16]; } set { m_value[16] = value; } }
        public string diagCodeIni17 { get { return IniKey(16); } }

        public string diagCodeKey18 { get { return m_key[17]; } set { m_key[17] = value; } }
        public string diagkeyvalue18 { get { return m_value[17]; } set { m_value[17] = value; } }
        public string diagCodeIni18 { get { return IniKey(17); } }

        public string diagCodeKey19 { get { return m_key[18]; } set { m_key[18] = value; } }
        public string diagkeyvalue19 { get { return m_value[18]; } set { m_value[18] = value; } }
        public string diagCodeIni19 { get { return IniKey(18); } }

        public string diagCodeKey20 { get { return m_key[19]; } set { m_key[19] = value; } }
        public string diagkeyvalue20 { get { return m_value[19]; } set { m_value[19] = value; } }
        /// <summary>
        /// The last row, index 19, matches the array length of twenty set in the field
        /// initializers.
        /// </summary>
        public string diagCodeIni20 { get { return IniKey(19); } }
    }
}
