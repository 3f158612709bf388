namespace MelbeMex.OrderCentric
{
    /// <summary>
    /// One working-hours range of a resource, e.g. "08:00-12:30" gives 8, 0, 12, 30.
    /// </summary>
    public struct StartEnd
    {
        public int starthrs;
        public int startmins;
        public int endhrs;
        public int endmins;
    }
}
