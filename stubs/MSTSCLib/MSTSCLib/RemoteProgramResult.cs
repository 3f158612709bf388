// Stand-in for the Remote Desktop client type library's RemoteProgramResult (see AxMsRdpClient6NotSafeForScripting).
namespace MSTSCLib
{
    public enum RemoteProgramResult
    {
        remoteAppResultOk = 0,
        remoteAppResultFileNotFound = 5
    }
}
