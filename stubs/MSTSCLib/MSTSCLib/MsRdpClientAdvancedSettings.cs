// Stand-in for the Remote Desktop client's advanced settings (the AdvancedSettings2 object): the port and
// the password the session signs in with. See AxMsRdpClient6NotSafeForScripting.
namespace MSTSCLib
{
    public class MsRdpClientAdvancedSettings
    {
        public int RDPPort { get; set; }

        public string ClearTextPassword { get; set; }
    }
}
