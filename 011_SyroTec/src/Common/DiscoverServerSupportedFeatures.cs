using System;
using System.Net;
using System.Threading.Tasks;
using SyroTec;

namespace SyroTec.Common
{
    /// <summary>
    /// What the server offers beside the imaging service, found at login: the web help. Help is on
    /// when the checking address answers; the help address then goes to onHelpSuccess. An address
    /// lies on the host of the login being made ("help/check.htm" on host "pacs1" is
    /// "http://pacs1/help/check.htm"; a full address keeps its scheme and path, so one found at an
    /// earlier login moves to the new host). With no checking address help stays off.
    /// </summary>
    public static class DiscoverServerSupportedFeatures
    {
        private static string m_host = string.Empty;
        private static string m_helpURL = string.Empty;
        private static string m_helpURLChecking = string.Empty;
        private static Action<string> m_onHelpSuccess;
        private static Task<bool> m_helpCheck;

        /// <summary>
        /// Forgets the last check (help off until the next check succeeds).
        /// </summary>
        public static void Reset(string host, string helpURL, string helpURLChecking, Action<string> onHelpSuccess)
        {
            m_host = host;
            m_helpURL = helpURL;
            m_helpURLChecking = helpURLChecking;
            m_onHelpSuccess = onHelpSuccess;
            m_helpCheck = null;
        }

        /// <summary>
        /// Starts the check in the background; onHelpSuccess runs on that thread.
        /// </summary>
        public static void EnableHelpCheckServer(string host, string helpURL, string helpURLChecking, Action<string> onHelpSuccess)
        {
            Reset(host, helpURL, helpURLChecking, onHelpSuccess);
            m_helpCheck = Task.Run(() => CheckHelp());
        }

        /// <summary>
        /// Whether help is on for this session; waits for the check started at login.
        /// </summary>
        public static bool EnableGlobalHelpCheckServer()
        {
            return m_helpCheck != null && m_helpCheck.Result;
        }

        private static bool CheckHelp()
        {
            string checking = OnHost(m_helpURLChecking);
            if (string.IsNullOrEmpty(checking))
                return false;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(checking);
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteException("help check " + checking, ex);
                return false;
            }
            m_onHelpSuccess?.Invoke(OnHost(m_helpURL));
            return true;
        }

        private static string OnHost(string url)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(m_host))
                return url;
            if (url.Contains("://") && Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return uri.Scheme + "://" + m_host + uri.PathAndQuery;
            return "http://" + m_host + "/" + url.TrimStart('/');
        }
    }
}
