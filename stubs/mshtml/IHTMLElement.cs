// Stand-in for the MSHTML interop assembly (Microsoft.mshtml, the Internet Explorer DOM COM
// interfaces), which can't be had here. Only the members the preview page calls; they are
// dispatch interfaces with the IE interface ids, so on Windows the WebBrowser document is reached
// through them by name. No IE runs here.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        string id { get; }

        string tagName { get; }

        void scrollIntoView(object varargStart);
    }
}
