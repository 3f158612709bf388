using System.Collections.Generic;

namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// The structured-report files of a study: the newest report and the newest signed one, with
    /// every signed report newest first.
    /// </summary>
    public class SRIrptFileName
    {
        public string currentIni;
        public string lastSignedIni;
        public IEnumerable<SRIpobObj> collectionOfSignedSRI;
    }
}
