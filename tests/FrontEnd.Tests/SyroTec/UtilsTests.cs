/*
 * Tests SyroTec's INI helper, which caches file contents and writes some changes through to disk,
 * and its registry helper. ReadWriteINIfile.Clear empties the cache so the next read comes from
 * disk; the INI test calls it between steps to tell what only the cache holds from what was saved.
 * The finally block clears the cache and deletes both files so the shared cache and disk start
 * fresh for other tests.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.SyroTec
{
    public class UtilsTests
    {
        [Fact]
        public void IniReadWriteRenameRemove()
        {
            string file = Path.Combine(Path.GetTempPath(), "syrotec_" + Guid.NewGuid().ToString("N") + ".ini");
            // Inline comments after a tab and ';' or after ' #' are cut off, leaving "alpha" and
            // "104".
            File.WriteAllText(file, "[Server1]\r\nHost=alpha\t; main\r\nPort=104 # dicom\r\n[Old]\r\nA=1\r\n");
            try
            {
                ReadWriteINIfile.Clear();
                Assert.Equal("alpha", ReadWriteINIfile.ReadString("Server1", "Host", file));
                Assert.Equal("104", ReadWriteINIfile.ReadString("Server1", "Port", file));
                // The 4-argument form the settings screens use writes through to the file.
                ReadWriteINIfile.SaveSectionValue("Server1", "Host", "beta", file);
                ReadWriteINIfile.RenameSection("Old", "New", file);
                ReadWriteINIfile.DeleteSectionValue("Server1", "Port", file);
                // Reading after Clear proves the write, the rename and the delete reached the
                // file.
                ReadWriteINIfile.Clear();
                Assert.Equal("beta", ReadWriteINIfile.ReadString("Server1", "Host", file));
                Assert.Equal("", ReadWriteINIfile.ReadString("Server1", "Port", file));
                Assert.Equal("1", ReadWriteINIfile.ReadString("New", "A", file));
                Assert.False(ReadWriteINIfile.SectionExist("Old", file));
                ReadWriteINIfile.RemoveSection("New", file);
                ReadWriteINIfile.Clear();
                // After RemoveSection only Server1 is left.
                Assert.Equal(new[] { "Server1" }, ReadWriteINIfile.GetSections(file));
                // Without includeWriteToDisk the value stays in the cache only.
                ReadWriteINIfile.SaveSectionValue("Server1", "Host", "gamma", file, false);
                Assert.Equal("gamma", ReadWriteINIfile.ReadString("Server1", "Host", file));
                ReadWriteINIfile.Clear();
                Assert.Equal("beta", ReadWriteINIfile.ReadString("Server1", "Host", file));
                // Saving another file to disk keeps this file's cache-only edit.
                ReadWriteINIfile.SaveSectionValue("Server1", "Host", "delta", file, false);
                // The second file gets a disk write while the first keeps its cache-only "delta".
                ReadWriteINIfile.SaveSectionValue("Server1", "Port", "11112", file + ".other");
                Assert.Equal("delta", ReadWriteINIfile.ReadString("Server1", "Host", file));
            }
            finally
            {
                ReadWriteINIfile.Clear();
                File.Delete(file);
                File.Delete(file + ".other");
            }
        }

        [Fact]
        public void RegistryRoundTrip()
        {
            string subKey = @"Software\FrontEndTests\SyroTec";
            Assert.True(ReadWriteRegKey.Write(subKey, "LastUser", "doe", Registry.CurrentUser, RegistryValueKind.String));
            Assert.Equal("doe", ReadWriteRegKey.Read(subKey, "LastUser", Registry.CurrentUser));
            Assert.True(ReadWriteRegKey.DeleteKey(subKey, "LastUser", Registry.CurrentUser));
            // DeleteKey removes the value; reading it under the still-existing key gives "", while
            // a key that does not exist gives null.
            Assert.Equal("", ReadWriteRegKey.Read(subKey, "LastUser", Registry.CurrentUser));
            Assert.Null(ReadWriteRegKey.Read(@"Software\FrontEndTests\None", "LastUser", Registry.CurrentUser));
            // Deleting under a missing key succeeds without creating the key.
            Assert.True(ReadWriteRegKey.DeleteKey(@"Software\FrontEndTests\None", "LastUser", Registry.CurrentUser));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\FrontEndTests\None"));
        }
    }
}
