namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Acct_Mgr AccountType values; 4 is the administrator type that Authenticate checks.
    /// </summary>
    public enum EnumAccountTypes : uint
    {
        RESEARCH = 4
    }
}
