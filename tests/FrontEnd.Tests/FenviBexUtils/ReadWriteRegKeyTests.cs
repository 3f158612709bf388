using FenviBex.Utils;
using Microsoft.Win32;
using Xunit;

namespace FrontEnd.Tests.FenviBexUtils
{
    public class ReadWriteRegKeyTests
    {
        [Fact]
        public void RegistryRoundTrip()
        {
            string subKey = @"Software\FrontEndTests\FenviBex";
            Assert.True(ReadWriteRegKey.Write(subKey, "WatchFolder", "/tmp/in", Registry.CurrentUser, RegistryValueKind.String));
            Assert.Equal("/tmp/in", ReadWriteRegKey.Read(subKey, "WatchFolder", Registry.CurrentUser));
            Assert.True(ReadWriteRegKey.DeleteKey(subKey, "WatchFolder", Registry.CurrentUser));
            Assert.Null(ReadWriteRegKey.Read(subKey, "WatchFolder", Registry.CurrentUser));
            // A value that is not a string reads as null.
            ReadWriteRegKey.Write(subKey, "Count", 3, Registry.CurrentUser, RegistryValueKind.DWord);
            Assert.Null(ReadWriteRegKey.Read(subKey, "Count", Registry.CurrentUser));
        }
    }
}
