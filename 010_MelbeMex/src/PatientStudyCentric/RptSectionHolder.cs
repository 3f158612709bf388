/*
 * Stores a report section's ID, menu text and column count, and returns only the menu text when
 * turned into a string.
 */
namespace MelbeMex.PatientStudyCentric
{
    public class RptSectionHolder
    {
        public int columnCount { get; set; }
        public int ID { get; set; }
        public string sectionMenuString { get; set; }

        /// <summary>
        /// Parameter order is ID, menu text, column count; each is stored as given.
        /// </summary>
        public RptSectionHolder(int i, string s, int colcount)
        {
            ID = i;
            sectionMenuString = s;
            columnCount = colcount;
        }

        public override string ToString()
        {
            return sectionMenuString;
        }
    }
}
