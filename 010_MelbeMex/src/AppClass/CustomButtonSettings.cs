/*
 * Loads one saved study-list search from a section of an INI file into public string fields. The
 * parameterless constructor leaves every field empty for the caller to fill. The other constructor
 * reads each key through ReadWriteINIfile. Most text fields go through fieldValue, which strips
 * the leading flag. Keys stored without that flag (Status, Modality, DateButtonClick, n_sort,
 * n_direction) are kept raw, and Days, FromDate and ToDate are split into their parts by hand.
 */
using System;

using SyroTec.Utils;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// One custom search of the study list (a shortcut): the search fields as frmStudyCentric
    /// writes them to PCLayout.ini, section "_Study_" + buttonname ("_Study_ManualSearch" for the
    /// manual search). Fields written as "1|value" are set, "0|" are empty.
    /// </summary>
    public class CustomButtonSettings
    {
        public const string ManualSearch = "_Study_ManualSearch";

        public string buttonname = string.Empty;

        public string acct = string.Empty;

        public string AltID = string.Empty;

        public string description = string.Empty;

        public string diagnosis = string.Empty;

        public string tech = string.Empty;

        public string notes = string.Empty;

        public string DOB = string.Empty;

        public string first = string.Empty;

        public string followup = string.Empty;

        public string last = string.Empty;

        public string location = string.Empty;

        public string MRN = string.Empty;

        public string order = string.Empty;

        public string owner = string.Empty;

        public string priority = string.Empty;

        public string readingphysician = string.Empty;

        public string reason = string.Empty;

        public string referring = string.Empty;

        public string remarks = string.Empty;

        public string sex = string.Empty;

        public string source = string.Empty;

        /// <summary>
        /// One flag per entry of the status list, "1" checked and "0" not, e.g. "0110".
        /// </summary>
        public string status = string.Empty;

        public string othername = string.Empty;

        public string examcode = string.Empty;

        public string toAge = string.Empty;

        public string fromAge = string.Empty;

        /// <summary>
        /// Studies of the last days and hours, empty for no limit.
        /// </summary>
        public string days = string.Empty;

        public string hours = string.Empty;

        public bool isfromdatechecked;

        /// <summary>
        /// "yyyy-MM-dd".
        /// </summary>
        public string fromdate = string.Empty;

        public bool istodatechecked;

        public string todate = string.Empty;

        /// <summary>
        /// Modalities separated by '|', e.g. "CT|MR|".
        /// </summary>
        public string modality = string.Empty;

        public string DateButton = string.Empty;

        public string sort = string.Empty;

        public string direction = string.Empty;

        /// <summary>
        /// Index read from the "n_datedex" key; 0 when that key is missing or not a whole number.
        /// </summary>
        public int dateComboIndex;

        public CustomButtonSettings()
        {
        }

        /// <summary>
        /// Reads the custom search named buttonName back from the PCLayout.ini at iniPath.
        /// </summary>
        public CustomButtonSettings(string buttonName, string iniPath)
        {
            buttonname = buttonName;
            // A buttonName equal to ManualSearch already carries the prefix and is used as the
            // section name unchanged. Any other name is prefixed, so "CT" reads section
            // "_Study_CT".
            string section = buttonName == ManualSearch ? ManualSearch : "_Study_" + buttonName;

            acct = fieldValue(section, "n_Acc", iniPath);
            AltID = fieldValue(section, "n_AltID", iniPath);
            description = fieldValue(section, "n_Desc", iniPath);
            diagnosis = fieldValue(section, "n_Diagnosis", iniPath);
            tech = fieldValue(section, "n_Tech", iniPath);
            notes = fieldValue(section, "n_Notes", iniPath);
            DOB = fieldValue(section, "DOB", iniPath);
            first = fieldValue(section, "n_First", iniPath);
            followup = fieldValue(section, "n_FollowUp", iniPath);
            last = fieldValue(section, "n_Last", iniPath);
            location = fieldValue(section, "n_Location", iniPath);
            MRN = fieldValue(section, "n_MRN", iniPath);
            order = fieldValue(section, "n_Order", iniPath);
            owner = fieldValue(section, "n_Owner", iniPath);
            priority = fieldValue(section, "n_Priority", iniPath);
            readingphysician = fieldValue(section, "n_Reading", iniPath);
            reason = fieldValue(section, "n_Reason", iniPath);
            referring = fieldValue(section, "n_Refer", iniPath);
            remarks = fieldValue(section, "n_Remarks2", iniPath);
            sex = fieldValue(section, "Sex", iniPath);
            source = fieldValue(section, "n_Source", iniPath);
            // Taken raw because the flag string has no "1|" prefix. Passed through fieldValue,
            // "0110" would give an empty value.
            status = ReadWriteINIfile.ReadString(section, "Status", iniPath);
            othername = fieldValue(section, "n_OtherName", iniPath);
            examcode = fieldValue(section, "n_ExamCode", iniPath);
            toAge = fieldValue(section, "n_toage", iniPath);
            fromAge = fieldValue(section, "n_fromage", iniPath);

            // "1|days|hours|"
            string[] daysHours = ReadWriteINIfile.ReadString(section, "Days", iniPath).Split('|');
            // Split always yields at least one part, so a missing key gives one empty part and
            // both days and hours stay empty. For "1|7|12|", parts [1] and [2] give days "7" and
            // hours "12".
            days = daysHours.Length > 1 ? daysHours[1] : string.Empty;
            // An hours part of "0" counts as no hour limit, so "1|7|0|" gives hours "".
            hours = daysHours.Length > 2 && daysHours[2] != "0" ? daysHours[2] : string.Empty;

            // "1|date|" with 1 when the date box is checked
            string[] from = ReadWriteINIfile.ReadString(section, "FromDate", iniPath).Split('|');
            // from[0] always exists after Split. An empty value gives an unchecked box and an
            // empty date; "1|yyyy-MM-dd|" gives a checked box and the date text in part [1].
            isfromdatechecked = from[0] == "1";
            fromdate = from.Length > 1 ? from[1] : string.Empty;
            string[] to = ReadWriteINIfile.ReadString(section, "ToDate", iniPath).Split('|');
            istodatechecked = to[0] == "1";
            todate = to.Length > 1 ? to[1] : string.Empty;

            // Kept raw because a list such as "CT|MR|" does not start with "1", and fieldValue
            // would turn it into "".
            modality = ReadWriteINIfile.ReadString(section, "Modality", iniPath);
            DateButton = ReadWriteINIfile.ReadString(section, "DateButtonClick", iniPath);
            sort = ReadWriteINIfile.ReadString(section, "n_sort", iniPath);
            direction = ReadWriteINIfile.ReadString(section, "n_direction", iniPath);
            // TryParse sets dateComboIndex to 0 when the text is missing or not a whole number.
            int.TryParse(ReadWriteINIfile.ReadString(section, "n_datedex", iniPath), out dateComboIndex);
        }

        /// <summary>
        /// "1|value" gives value; "0|", an empty or a missing key give "".
        /// </summary>
        private static string fieldValue(string section, string key, string iniPath)
        {
            string val = ReadWriteINIfile.ReadString(section, key, iniPath);
            int bar = val.IndexOf('|');
            // Only the text after the first bar is kept, so "1|Smith" gives "Smith" and "1|a|b"
            // gives "a|b". A value with no bar, such as "Smith", gives "".
            if (bar < 0 || !val.StartsWith("1"))
                return string.Empty;
            return val.Substring(bar + 1);
        }
    }
}
