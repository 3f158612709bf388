using MelbeMex.PatientStudyCentric;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    // The disc info file (PicomInfo.DAT) and the publish job file (.JRQ) are built in private
    // methods of frmMakeMedia, a WPF window Mono can't load; these tests go through the non-WPF
    // classes the window calls.
    public class MakeMediaTests
    {
        [Theory]
        [InlineData("vna.dcm", true)]
        [InlineData("c75fe33a.IMG", false)]
        [InlineData(null, false)]
        public void OnlyDcmFilesGoIntoDicomExports(string fileName, bool isDcm)
        {
            Assert.Equal(isDcm, MakeMediaModel.bIsDCMFile(fileName));
        }
    }
}
