// Stand-in for the Remote Desktop ActiveX client's OnLogonError event data (see AxMsRdpClient6NotSafeForScripting).
namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnLogonErrorEventHandler(object sender, IMsTscAxEvents_OnLogonErrorEvent e);

    public class IMsTscAxEvents_OnLogonErrorEvent
    {
        public int lError;
    }
}
