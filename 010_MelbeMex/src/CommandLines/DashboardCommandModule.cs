namespace MelbeMex.CommandLines
{
    /// <summary>
    /// logoff, minimize, restore, closestudy: a request to the dashboard, no study values.
    /// </summary>
    public class DashboardCommandModule : CommandModuleBase
    {
        public DashboardCommandModule() : base(true) { }
    }
}
