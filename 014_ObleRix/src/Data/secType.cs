using SRExchange;

namespace ObleRix.Data
{
    /// <summary>
    /// A section type offered for a new section, with the text shown for it.
    /// </summary>
    public class secType
    {
        public RptSection.SectType val { get; set; }

        public string desc { get; set; }
    }
}
