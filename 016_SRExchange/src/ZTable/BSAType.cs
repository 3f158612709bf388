namespace ZTable
{
    /// <summary>
    /// Body surface area formula, chosen by [General] BSAEq.
    /// </summary>
    public enum BSAType
    {
        Mosteller,
        Haycock,
        DuBois
    }
}
