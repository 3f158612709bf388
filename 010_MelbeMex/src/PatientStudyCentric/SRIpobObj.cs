namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// One structured-report file of a study ("3330nnnn" without ".ini") and who signed it; the
    /// signing fields stay empty for a report that is not signed.
    /// </summary>
    public class SRIpobObj
    {
        public string ini;
        public string szSignedAccountID;
        public string szSignedTimeStamp;
        public string szSignedBy;
    }
}
