// Stand-in for the Remote Desktop ActiveX client's OnFatalError event data (see AxMsRdpClient6NotSafeForScripting).
namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);

    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public int errorCode;
    }
}
