/*
 * Keeps at most one help window per key in a static dictionary. Asking again for an open key
 * restores it from minimized and brings it to the front; a new key opens a frmHelpViewer whose URL
 * has an encrypted key appended. Each window's Closed handler removes its entry, so the key can be
 * opened afresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SyroTec.HelpViewer
{
    public class HelpMediator
    {
        private HelpMediator()
        {
        }
        private static Dictionary<string, Window> helpWindows = new Dictionary<string, Window>();

        public static void CloseAllHelp()
        {
            foreach (var helpWindow in helpWindows)
            {
                // The handler is detached before closing so it cannot remove entries while the
                // dictionary is being enumerated.
                helpWindow.Value.Closed -= FrmHelp_Closed;
                helpWindow.Value.Close();
            }

            helpWindows.Clear();
        }
        public static void ShowHelp(string Key, string HelpURL)
        {
            Window window = null;

            if (helpWindows.ContainsKey(Key))
            {
                window = helpWindows[Key];

                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;

                window.Topmost = true;
                window.Focus();
            }
            else
            {
                // The appended text is the key and the current time, encrypted and written as
                // three decimal digits per byte.
                HelpURL += SimpleAES._Instance.GenerateHelpKey(Key);
                frmHelpViewer showHelp = new frmHelpViewer(Key, HelpURL);
                helpWindows.Add(Key, showHelp);
                showHelp.Closed += new EventHandler(FrmHelp_Closed);
                showHelp.Show();
            }
        }

        private static void FrmHelp_Closed(object sender, EventArgs e)
        {
            if (sender is frmHelpViewer)
            {
                frmHelpViewer help = sender as frmHelpViewer;

                if (helpWindows.ContainsKey(help.Key))
                {
                    helpWindows.Remove(help.Key);
                    help.Closed -= FrmHelp_Closed;
                }
            }
        }
    }
}
