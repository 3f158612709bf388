// Stand-in for the Remote Desktop ActiveX client's OnRemoteProgramDisplayed event data (see AxMsRdpClient6NotSafeForScripting).
namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler(object sender, IMsTscAxEvents_OnRemoteProgramDisplayedEvent e);

    public class IMsTscAxEvents_OnRemoteProgramDisplayedEvent
    {
        public uint uDisplayInformation;

        public IMsTscAxEvents_OnRemoteProgramDisplayedEvent(uint uDisplayInformation)
        {
            this.uDisplayInformation = uDisplayInformation;
        }
    }
}
