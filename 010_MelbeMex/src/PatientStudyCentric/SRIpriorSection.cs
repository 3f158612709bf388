using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// A section offered for copying from a prior report; selected when it is to be copied.
    /// </summary>
    public class SRIpriorSection
    {
        public RptSection.SectType secType { get; set; }
        public string section { get; set; }
        public bool selected { get; set; }
    }
}
