namespace MelbeMex.PatientStudyCentric
{
    /// <summary>
    /// Numbers of the numbered string resources (Functions.GetString(int)).
    /// </summary>
    public static class EnumMessages
    {
        /// <summary>{0}: the name of the field left empty.</summary>
        public const int REQUIRED = 17;
    }
}
