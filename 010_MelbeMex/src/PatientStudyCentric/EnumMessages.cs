namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Numbers of the numbered string resources (Functions.GetString(int)).
    /// </summary>
    public static class EnumMessages
    {
        /// <summary>"{0} is required."</summary>
        public const int REQUIRED = 17;
    }
}
