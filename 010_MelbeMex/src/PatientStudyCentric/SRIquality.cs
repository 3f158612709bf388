using System.Collections.Generic;
using System.Linq;
using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The study-quality choices of the SQUL section: the options of its first entry, each shown
    /// as "menu [text]" (the patient window reads the text between the brackets back), and the text
    /// of the option now selected.
    /// </summary>
    public class SRIquality
    {
        public List<string> qualList { get; private set; }

        public string selectedItem { get; private set; }

        public string selectedQual { get; private set; }

        public SRIquality(RptSection squl)
        {
            qualList = new List<string>();
            if (squl == null || squl.rptGroups == null || squl.rptGroups.Count == 0)
                return;
            RptGroup group = squl.rptGroups[0];
            if (group.rptEntries == null || group.rptEntries.Count == 0)
                return;
            RptEntry entry = group.rptEntries[0] as RptEntry;
            if (entry == null || entry.rptSubEntries == null)
                return;
            foreach (RptSubEntry sub in entry.rptSubEntries)
            {
                string item = sub.menuString + " [" + sub.rptText + "]";
                qualList.Add(item);
                if (sub.selected)
                {
                    selectedItem = item;
                    selectedQual = sub.rptText;
                }
            }
        }
    }
}
