/*
 * Holds the follow-up titles and the Power List follow-up options read from PCLayout.ini for the
 * study grid. The constructor reads the titles, highlight flag, critical-diagnosis colour and
 * mandatory settings once, and mirrors the colour into Settings. SetObjects later replaces the
 * titles and rebuilds the list without runs of blanks. Instance gives the shared object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SGF = MelbeMex.AppClass.PCLayoutINI.SettingsFromPCLayOutiniFile;

using SyroTec;
using Settings = SyroTec.Settings;
using SyroTec.Common;
using SyroTec.Utils;

namespace MelbeMex.AppClass
{
    public sealed class StudyGridFollowUp
    {
        private static volatile StudyGridFollowUp instance = null;
        private static readonly object padlock = new object();
        private System.Windows.Media.Color m_CriticalDiagColor;

        public bool bHightlight = false;

        public Dictionary<int, string> followup { get; private set; }
        public List<string> followup_NoBlank { get; private set; }

        public int count { get; private set; }
        public System.Windows.Media.Color Color_CriticalDiag
        {
            get => this.m_CriticalDiagColor;
            set
            {
                m_CriticalDiagColor = value;
                Settings.settings.Followup_CriticalDiag_Color = value.ToString();
            }
        }


        public string modality_mandatory = "0";
        public bool isSign_mandatory = true;

        private StudyGridFollowUp()
        {
            string ini = Settings.settings.INIPath + "PCLayout.ini";
            followup = SGF.SettingsFromini_FollowupTitle(ini);
            count = followup.Count();
            // Here the no-blank list is a plain copy of every title, blanks included, and count is
            // the number of titles.
            followup_NoBlank = new List<string>(followup.Values);
            // Only the exact value "1" turns highlighting on.
            bHightlight = ReadWriteINIfile.ReadString("Power List", "Hightlight Critical Diagnosis follow-ups", ini) == "1" ? true : false;
            string strHilightColor = ReadWriteINIfile.ReadString("Power List", "Critical Diagnosis Color", ini);
            if (strHilightColor != "")
            {
                m_CriticalDiagColor = Functions.HexStringToColor(strHilightColor);
            }
            else
            {
                // An empty colour entry falls back to the fixed default. Either way, the chosen
                // colour string is written to Settings.
                m_CriticalDiagColor = Functions.HexStringToColor("#A72121");
            }
            Settings.settings.Followup_CriticalDiag_Color = m_CriticalDiagColor.ToString();
            string mandatoryMod = ReadWriteINIfile.ReadString("Power List", "Mandatory modalities", ini);
            modality_mandatory = mandatoryMod == "" ? "0" : mandatoryMod;
            // Only the exact value "0" turns mandatory mode off, so a missing key leaves it on.
            isSign_mandatory = ReadWriteINIfile.ReadString("Power List", "Followup mandatory mode", ini) == "0" ? false : true;
        }
        /// <summary>
        /// Requires at least one entry, with keys 0 to Count-1 and no gaps. A blank title is kept
        /// only when the next title is non-blank, and the last title only when it is non-blank.
        /// count becomes the kept length. Example: A, "", "", B, "" gives A, "", B and count 3.
        /// </summary>
        public Dictionary<int, string> SetObjects
        {
            set
            {
                //Create no blank List from dictionary
                this.followup = value;
                this.followup_NoBlank = new List<string>();
                for (int i = 0; i < this.followup.Keys.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(this.followup[i]) || (string.IsNullOrEmpty(this.followup[i]) && !string.IsNullOrEmpty(this.followup[i + 1])))
                    {
                        this.followup_NoBlank.Add(this.followup[i]);
                    }
                }
                if (!string.IsNullOrEmpty(this.followup[this.followup.Keys.Count - 1]))
                {
                    this.followup_NoBlank.Add(this.followup[this.followup.Keys.Count - 1]);
                }
                this.count = this.followup_NoBlank.Count();
            }
        }
        public static StudyGridFollowUp Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new StudyGridFollowUp();
                        }
                    }
                }
                return instance;
            }
            set => instance = value;
        }
    }
}
