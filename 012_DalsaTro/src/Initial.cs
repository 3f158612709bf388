namespace DalsaTro
{
    /// <summary>
    /// The server's upload root named in each .INBOX request; null means the default drop box.
    /// </summary>
    public static class Initial
    {
        public static string uploadpath;
    }
}
