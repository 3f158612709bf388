/*
 * Keeps the editor's resource state between calls. LoadResources caches the modality's rows from
 * OrdersData.GetResources, and LoadResource reads one of them: column 0 is the name, 2 the
 * description, 3 the precision, and 4 to 10 the comma-separated hour ranges of each day. AddHours
 * and RemoveHours change the seven day lists, and Save writes them back as one comma-joined string
 * per day.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// The resource editor of the new order form: the resources of a modality, and of the one
    /// picked its description, time slot (precision, minutes) and working hours per weekday
    /// (Sunday first, ranges "HH:MM-HH:MM").
    /// </summary>
    public class ResourceEditorViewModel
    {
        public ObservableCollection<string> ResourceNames = new ObservableCollection<string>();
        public ObservableCollection<string> Precisions = new ObservableCollection<string> { "5", "10", "15", "20", "30", "60" };
        public ObservableCollection<string> TimeList = new ObservableCollection<string>();
        /// <summary>
        /// The constructor creates all seven lists, so the day index given to AddHours and
        /// RemoveHours must be 0 to 6.
        /// </summary>
        public List<ObservableCollection<string>> Hours = new List<ObservableCollection<string>>();

        public string Modality { get; set; }

        public string Resource { get; set; }

        public string Description { get; set; }

        public string Precision { get; set; }

        /// <summary>
        /// Rows of the last LoadResources call; LoadResource searches only these, so LoadResources
        /// must run first.
        /// </summary>
        private List<List<string>> m_rows = new List<List<string>>();

        public ResourceEditorViewModel()
        {
            for (int i = 0; i < 7; i++)
                Hours.Add(new ObservableCollection<string>());
            Modality = string.Empty;
            Resource = string.Empty;
            Description = string.Empty;
            Precision = string.Empty;
        }

        public void LoadResources(string modality)
        {
            Modality = modality ?? string.Empty;
            m_rows = OrdersData.GetResources(Modality);
            ResourceNames.Clear();
            foreach (List<string> row in m_rows)
                ResourceNames.Add(row[0]);
        }

        /// <summary>
        /// Takes the description, precision and working hours of a resource of the list; an
        /// unknown name clears them.
        /// </summary>
        public void LoadResource(string name)
        {
            Resource = name ?? string.Empty;
            // Names are compared exactly; if two rows share a name, the first one is used.
            List<string> row = m_rows.FirstOrDefault(r => r[0] == Resource);
            Description = row != null ? row[2] : string.Empty;
            Precision = row != null ? row[3] : string.Empty;
            for (int i = 0; i < 7; i++)
            {
                Hours[i].Clear();
                if (row == null)
                    continue;
                // Day i is read from column 4+i, and empty parts are dropped, so "08:00-12:00,
                // 13:00-17:00" becomes two trimmed ranges.
                foreach (string range in row[4 + i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    Hours[i].Add(range.Trim());
            }
        }

        /// <summary>
        /// The times of a day in steps of the precision ("00:00", "00:15", ...).
        /// </summary>
        public void SetPrecision(string precision)
        {
            Precision = precision ?? string.Empty;
            TimeList.Clear();
            int step;
            // A non-numeric, zero or negative precision leaves TimeList empty.
            if (!int.TryParse(Precision, out step) || step <= 0)
                return;
            // The bound is inclusive, so a step of 15 gives 97 entries, from 00:00 to 24:00.
            for (int min = 0; min <= 24 * 60; min += step)
                TimeList.Add(string.Format("{0:00}:{1:00}", min / 60, min % 60));
        }

        public void AddHours(int day, string start, string end)
        {
            string range = start + "-" + end;
            // A range that is already listed for that day is not added a second time.
            if (!Hours[day].Contains(range))
                Hours[day].Add(range);
        }

        public void RemoveHours(int day, string range)
        {
            Hours[day].Remove(range);
        }

        public bool Save(bool isNew)
        {
            // Joining with commas mirrors the split in LoadResource, giving seven strings, Sunday
            // first.
            return OrdersData.SaveResource(isNew, Resource, Modality, Description, Precision, Hours.Select(h => string.Join(",", h.ToArray())).ToList());
        }

        public bool Delete()
        {
            return OrdersData.DeleteResource(Resource);
        }
    }
}
