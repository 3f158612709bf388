// Stand-in for the MSHTML interop assembly (Microsoft.mshtml, the Internet Explorer DOM COM
// interfaces), which can't be had here. Only the members the preview page calls; they are
// dispatch interfaces with the IE interface ids, so on Windows the WebBrowser document is reached
// through them by name. No IE runs here.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }

        IHTMLWindow2 parentWindow { get; }
    }
}
