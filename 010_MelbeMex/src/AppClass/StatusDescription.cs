/*
 * Builds the display text for each study and order status from PCLayout.ini, falling back to the
 * status key itself when the file has no entry for it. The private constructor fills three maps
 * once: study statuses, all study statuses plus clearing entries, and order statuses.
 * SetObjects_Study can later replace study texts and updates both study maps; the order map can be
 * replaced as a whole. Callers reach the one shared object through Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyroTec;
using Settings = SyroTec.Settings;

namespace MelbeMex.AppClass
{
    public sealed class StatusDescription
    {
        private static volatile StatusDescription instance = null;
        private static readonly object m_padlock = new object();

        public Dictionary<string, string> statusText_Study { get; private set; }
        public Dictionary<string, string> allStatusText_Study { get; private set; }
        public Dictionary<string, string> statusText_Order { get; set; }


        private StatusDescription()
        {
            // Maps status keys to replacement texts. Every key below is looked up here, and
            // missing keys map to themselves: with Read=Done in the file, statusText_Study["Read"]
            // becomes "Done", while a missing "STAT" stays "STAT".
            Dictionary<string, string> dicIni = PCLayoutINI.SettingsFromPCLayOutiniFile.SettingsFromini_DefaultStatusText(Settings.settings.INIPath + "PCLayout.ini");

            // Each of the thirteen study keys is added exactly once; Dictionary.Add throws
            // ArgumentException on a key that is already present.
            if (statusText_Study == null)
            {
                statusText_Study = new Dictionary<string, string>();
            }
            else
            {
                statusText_Study.Clear();
            }

            if (!dicIni.ContainsKey("STAT")) statusText_Study.Add("STAT", "STAT");
            else statusText_Study.Add("STAT", dicIni["STAT"]);

            if (!dicIni.ContainsKey("Pending")) statusText_Study.Add("Pending", "Pending");
            else statusText_Study.Add("Pending", dicIni["Pending"]);

            if (!dicIni.ContainsKey("Reading")) statusText_Study.Add("Reading", "Reading");
            else statusText_Study.Add("Reading", dicIni["Reading"]);

            if (!dicIni.ContainsKey("Read")) statusText_Study.Add("Read", "Read");
            else statusText_Study.Add("Read", dicIni["Read"]);

            if (!dicIni.ContainsKey("Rpt Created")) statusText_Study.Add("Rpt Created", "Rpt Created");
            else statusText_Study.Add("Rpt Created", dicIni["Rpt Created"]);

            if (!dicIni.ContainsKey("Rpt Signed")) statusText_Study.Add("Rpt Signed", "Rpt Signed");
            else statusText_Study.Add("Rpt Signed", dicIni["Rpt Signed"]);

            if (!dicIni.ContainsKey("Rpt Delivered")) statusText_Study.Add("Rpt Delivered", "Rpt Delivered");
            else statusText_Study.Add("Rpt Delivered", dicIni["Rpt Delivered"]);

            if (!dicIni.ContainsKey("To be Confirmed")) statusText_Study.Add("To be Confirmed", "To be Confirmed");
            else statusText_Study.Add("To be Confirmed", dicIni["To be Confirmed"]);

            if (!dicIni.ContainsKey("Edited")) statusText_Study.Add("Edited", "Edited");
            else statusText_Study.Add("Edited", dicIni["Edited"]);

            if (!dicIni.ContainsKey("Confirmed")) statusText_Study.Add("Confirmed", "Confirmed");
            else statusText_Study.Add("Confirmed", dicIni["Confirmed"]);

            if (!dicIni.ContainsKey("Retrieving")) statusText_Study.Add("Retrieving", "Retrieving");
            else statusText_Study.Add("Retrieving", dicIni["Retrieving"]);

            if (!dicIni.ContainsKey("Untouched")) statusText_Study.Add("Untouched", "Untouched");
            else statusText_Study.Add("Untouched", dicIni["Untouched"]);

            if (!dicIni.ContainsKey("In Progress")) statusText_Study.Add("In Progress", "In Progress");
            else statusText_Study.Add("In Progress", dicIni["In Progress"]);

            // A separate copy, so the three extra entries added below stay out of
            // statusText_Study. Each extra key, including the empty string, maps to itself.
            if (allStatusText_Study == null)
            {
                allStatusText_Study = new Dictionary<string, string>(statusText_Study);
            }
            else
            {
                allStatusText_Study = statusText_Study.ToDictionary(entry => entry.Key, entry => entry.Value);
            }
            allStatusText_Study.Add("Clear Status", "Clear Status");
            allStatusText_Study.Add("Cleared", "Cleared");
            allStatusText_Study.Add("", "");

            if (statusText_Order == null)
            {
                statusText_Order = new Dictionary<string, string>();
            }
            else
            {
                statusText_Order.Clear();
            }

            // The eight order statuses form their own map. Keys shared with the study map, such as
            // "In Progress" and "Confirmed", read the same ini text.
            if (!dicIni.ContainsKey("In Progress")) statusText_Order.Add("In Progress", "In Progress");
            else statusText_Order.Add("In Progress", dicIni["In Progress"]);

            if (!dicIni.ContainsKey("Confirmed")) statusText_Order.Add("Confirmed", "Confirmed");
            else statusText_Order.Add("Confirmed", dicIni["Confirmed"]);

            if (!dicIni.ContainsKey("Rpt Delivered")) statusText_Order.Add("Rpt Delivered", "Rpt Delivered");
            else statusText_Order.Add("Rpt Delivered", dicIni["Rpt Delivered"]);

            if (!dicIni.ContainsKey("Cancelled")) statusText_Order.Add("Cancelled", "Cancelled");
            else statusText_Order.Add("Cancelled", dicIni["Cancelled"]);

            if (!dicIni.ContainsKey("Images Ready")) statusText_Order.Add("Images Ready", "Images Ready");
            else statusText_Order.Add("Images Ready", dicIni["Images Ready"]);

            if (!dicIni.ContainsKey("Open/Scheduled")) statusText_Order.Add("Open/Scheduled", "Open/Scheduled");
            else statusText_Order.Add("Open/Scheduled", dicIni["Open/Scheduled"]);

            if (!dicIni.ContainsKey("Ordered")) statusText_Order.Add("Ordered", "Ordered");
            else statusText_Order.Add("Ordered", dicIni["Ordered"]);

            if (!dicIni.ContainsKey("Arrived")) statusText_Order.Add("Arrived", "Arrived");
            else statusText_Order.Add("Arrived", dicIni["Arrived"]);
        }

        /// <summary>
        /// Returns a new list on each call, holding the study status keys, not their display texts,
        /// followed by "Cleared". Changing the list does not touch the maps.
        /// </summary>
        public List<string> AllStatusList
        {
            get
            {
                List<string> list = new List<string>(statusText_Study.Keys);
                list.Add("Cleared");
                return list;
            }
        }

        /// <summary>
        /// Write-only, and a null map is ignored. Each given key overwrites or adds its text in
        /// both study maps, and keys that are not given stay as they are. Example:
        /// {"Read":"Closed"} changes only the Read text in statusText_Study and
        /// allStatusText_Study.
        /// </summary>
        public Dictionary<string, string> SetObjects_Study
        {
            set
            {
                if (value != null)
                {
                    foreach (string ele in value.Keys)
                    {
                        this.statusText_Study[ele] = value[ele];
                        this.allStatusText_Study[ele] = value[ele];
                    }
                }
            }
        }

        /// <summary>
        /// Built on first read with a double-checked lock. Assigning null through the setter makes
        /// the next read rebuild all maps from PCLayout.ini.
        /// </summary>
        public static StatusDescription Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (m_padlock)
                    {
                        if (instance == null)
                        {
                            instance = new StatusDescription();
                        }
                    }
                }
                return instance;
            }
            set => instance = value;
        }
    }
}
