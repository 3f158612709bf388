/*
 * Checks that GenerateInstanceUID yields a numeric UID under the 2.25 root, no longer than 64
 * characters and different on each call. Its last component is 6 for US and 0 for ZZ.
 */
using MelbeMex.OrderCentric;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    public class OrderTests
    {
        [Fact]
        public void InstanceUIDNamesTheModality()
        {
            string uid = ReschdNewOrderViewModel.GenerateInstanceUID("US");
            Assert.Matches(@"^2\.25\.(0|[1-9][0-9]*)\.6$", uid);
            Assert.True(uid.Length <= 64);
            Assert.NotEqual(uid, ReschdNewOrderViewModel.GenerateInstanceUID("US"));
            Assert.EndsWith(".0", ReschdNewOrderViewModel.GenerateInstanceUID("ZZ"));
        }
    }
}
