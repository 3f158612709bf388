/*
 * Shows a help video inside an embedded browser window. The window's owner comes from
 * Functions.GetOwnerWindow, and the two-argument constructor runs the parameterless one first,
 * then stores the key and URL. On load it builds an HTML page whose video tag plays the URL, with
 * script that cancels F5 (key code 116) and the context menu. On close it navigates to an empty
 * page and drops the browser reference.
 */
using SyroTec.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SyroTec.HelpViewer
{
    /// <summary>
    /// Interaction logic for frmHelpViewer.xaml
    /// </summary>
    internal partial class frmHelpViewer : Window
    {
        internal frmHelpViewer()
        {
            InitializeComponent();
            this.Owner = Functions.GetOwnerWindow();
            this.Closed += FrmHelpViewer_Closed;
        }
        internal frmHelpViewer(string key_in, string sURL) : this()
        {
            this.Key = key_in;
            this.URL = sURL;
        }
        private void FrmHelpViewer_Closed(object sender, EventArgs e)
        {
            try
            {
                // Loading an empty page replaces the video page, so playback stops as the window
                // closes.
                if(this.webbrowser !=null)
                    this.webbrowser.NavigateToString("<HTML></HTML>");
            }
            catch (Exception) { webbrowser = null; }
            finally { webbrowser = null; }
        }

        internal string Key { get; private set; }

        internal string URL { get; private set; }

        private void frmHelpViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Backslashes in the URL become forward slashes so a Windows path works as a video
            // source.
            string htmlcontent = @"<!DOCTYPE html><html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml""><meta http-equiv=""X-UA-Compatible"" content=""IE=edge""><head>   <meta charset=""utf-8"" /><script type=""text/javascript""> document.addEventListener(""onkeydown"", onkeydown_handler);  function onkeydown_handler() { if (event.keyCode == 116) { event.keyCode = 0; event.returnValue = false; }  }        document.oncontextmenu = RightMouseDown;   function RightMouseDown() { return false; } </script>    <title></title></head><body>    <video width=""100%"" height=""100%"" controls autoplay>        <source src='" + URL.Replace(@"\", @"/") + @"' type=""video/mp4"">        Your Browser Does Not Support The Video Tag    </video></body></html>";
            webbrowser.NavigateToString(htmlcontent);
        }

        private void webbrowser_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled blocks the right-click menu at the window level as well.
            e.Handled = true;
        }
    }
}
