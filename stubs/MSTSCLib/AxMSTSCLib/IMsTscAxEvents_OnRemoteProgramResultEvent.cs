// Stand-in for the Remote Desktop ActiveX client's OnRemoteProgramResult event data (see AxMsRdpClient6NotSafeForScripting).
namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnRemoteProgramResultEventHandler(object sender, IMsTscAxEvents_OnRemoteProgramResultEvent e);

    public class IMsTscAxEvents_OnRemoteProgramResultEvent
    {
        public MSTSCLib.RemoteProgramResult lError;

        public IMsTscAxEvents_OnRemoteProgramResultEvent(MSTSCLib.RemoteProgramResult lError)
        {
            this.lError = lError;
        }
    }
}
