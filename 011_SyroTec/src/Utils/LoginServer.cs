/*
 * Holds one login's connection settings and compares two logins by username, server URL and port,
 * ignoring password and image stream host.
 */
using System;

namespace SyroTec.Utils
{
    public class LoginServer
    {
        public string username = string.Empty;
        public string password = string.Empty;
        public string serverURL = string.Empty;
        public string serverPort = string.Empty;
        public string imageStreamHost = string.Empty;

        public LoginServer()
        {
        }
        /// <summary>
        /// Returns a bool instead of an ordering. Anything not a LoginServer, null included, throws
        /// ArgumentException.
        /// </summary>
        public bool CompareTo(Object obj)
        {
            if (obj is LoginServer)
            {
                LoginServer s = obj as LoginServer;
                if (username.Equals(s.username) &&
                    serverURL.Equals(s.serverURL) && serverPort.Equals(s.serverPort))
                {
                    return true;
                }
                return false;
            }
            throw new ArgumentException("Not of type LoginServer");
        }
    }
}
