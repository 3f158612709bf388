namespace ObleRix.Data
{
    /// <summary>
    /// What the login window binds: the last login read from the INI and the fields typed in.
    /// </summary>
    public class login
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string ServerIP { get; set; }

        public string Port { get; set; }

        public string Source { get; set; }
    }
}
