using System;
using System.IO;

namespace FrontEnd.Tests.SRExchange
{
    /// <summary>
    /// Writes a small INI file of the test into its own temp folder.
    /// </summary>
    internal static class TestIni
    {
        internal static string Write(string text, string name = "report.ini")
        {
            string dir = Path.Combine(Path.GetTempPath(), "srx_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
            return path;
        }

        internal static global::SRExchange.SrExchange Load(string text)
        {
            return new global::SRExchange.SrExchange(Write(text), false);
        }
    }
}
