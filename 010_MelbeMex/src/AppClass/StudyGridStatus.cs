/*
 * Builds the study status choices for the grid from the shared status texts: every study text
 * except those of Retrieving and In Progress, trimmed, plus "Cleared". Only statuses marked active
 * in the appearance settings enter the two lists, and the second list starts with an empty entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using SyroTec;

namespace MelbeMex.AppClass
{
    public class StudyGridStatus
    {
        public ObservableCollection<string> StatusList_Study;
        public ObservableCollection<string> StatusListIncludeBlank_Study;

        public ObservableCollection<string> StatusData;
        public StudyGridStatus()
        {
            StatusData = new ObservableCollection<string>();
            foreach (string ele in StatusDescription.Instance.statusText_Study.Values.Where(str => !str.Equals(StatusDescription.Instance.statusText_Study["Retrieving"]) && !str.Equals(StatusDescription.Instance.statusText_Study["In Progress"])).Select(str => str.Trim()))
            {
                StatusData.Add(ele);
            }
            StatusData.Add("Cleared");

            StatusList_Study = new ObservableCollection<string>();
            StatusListIncludeBlank_Study = new ObservableCollection<string>();

            StatusListIncludeBlank_Study.Add("");

            foreach (String statusText in StatusData)
            {
                // The display text is mapped back to its status key before the active check.
                if (PCLayoutINI.Appearance.Instance.ActiveStatus_Study[Common.ConvertStatusToRealStatus(statusText)])
                {
                    StatusList_Study.Add(statusText);
                    StatusListIncludeBlank_Study.Add(statusText);
                }
            }
        }
    }
}
