using SRExchange;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One entry (or radio option) offered in the easy-indications list: its text, whether it is
    /// chosen now and whether it was chosen when the list was filled.
    /// </summary>
    public class SRIselectedFnds
    {
        public bool selected { get; set; }
        public bool OriSelected { get; set; }
        public string rptText { get; set; }
        public RptEntry rptentry { get; set; }
        public RptSubEntry rptSubentry { get; set; }

        public override string ToString()
        {
            return rptText;
        }
    }
}
