using System.IO;
using Xunit;

namespace FrontEnd.Tests.SRExchange
{
    public class IniTests
    {
        [Fact]
        public void Placeholder()
        {
            Assert.True(Directory.Exists(Path.GetTempPath()));
        }
    }
}
