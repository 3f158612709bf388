using System;
using System.Collections.Generic;
using System.Diagnostics;
using SyroTec.Settings;
using SyroTec.Utils;

namespace MelbeMex.AppClass
{
    /// <summary>
    /// The server list of DashboardServers.ini in the settings folder. [Power List] holds one entry
    /// per server, "ServerN=desc;host;port;user;view[;imgStreamHost]", and "SelectedServer=desc";
    /// [Signed Servers] holds "user@host=process id" for each dashboard signed in.
    /// </summary>
    public static class ServerInfoFromINI
    {
        private const string ServerSection = "Power List";

        private const string SelectedKey = "SelectedServer";

        private const string SignedSection = "Signed Servers";

        private static string INIFile
        {
            get { return settings.FilePath + "DashboardServers.ini"; }
        }

        /// <summary>
        /// The server entries, description -> whole entry; serverdesc gets description -> key.
        /// A description seen twice keeps its first entry.
        /// </summary>
        public static Dictionary<string, string> GetServersFromINI(string filepath, ref Dictionary<string, string> serverdesc)
        {
            Dictionary<string, string> servers = new Dictionary<string, string>();
            foreach (string line in ReadWriteINIfile.ReadSection(ServerSection, filepath))
            {
                int pos = line.IndexOf('=');
                if (pos <= 0)
                    continue;
                string key = line.Substring(0, pos).Trim();
                string value = line.Substring(pos + 1).Trim();
                if (key.Equals(SelectedKey, StringComparison.OrdinalIgnoreCase) || !key.StartsWith("Server", StringComparison.OrdinalIgnoreCase))
                    continue;
                string desc = value.Split(';')[0].Trim();
                if (desc == string.Empty || servers.ContainsKey(desc))
                    continue;
                servers.Add(desc, value);
                if (!serverdesc.ContainsKey(desc))
                    serverdesc.Add(desc, key);
            }
            return servers;
        }

        /// <summary>
        /// The selected server's description when it is one of the servers, else the first server,
        /// else empty.
        /// </summary>
        public static string GetSelectedServers(Dictionary<string, string> serverinfo)
        {
            string selected = ReadWriteINIfile.ReadString(ServerSection, SelectedKey, INIFile);
            if (serverinfo.ContainsKey(selected))
                return selected;
            foreach (string desc in serverinfo.Keys)
                return desc;
            return string.Empty;
        }

        public static bool SetSelectedServer(string desc)
        {
            try
            {
                ReadWriteINIfile.SaveSectionValue(ServerSection, SelectedKey, desc, INIFile, true);
                return ReadWriteINIfile.ReadString(ServerSection, SelectedKey, INIFile) == desc;
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("SetSelectedServer", ex);
                return false;
            }
        }

        public static bool ResetSelectedServer()
        {
            try
            {
                ReadWriteINIfile.DeleteSectionValue(ServerSection, SelectedKey, INIFile);
                return true;
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("ResetSelectedServer", ex);
                return false;
            }
        }

        /// <summary>
        /// The dashboards signed in, "user@host" -> process id; with onlyRunning, only those whose
        /// process still runs. Other dashboards write the file too, so it is read afresh.
        /// </summary>
        public static Dictionary<string, string> GetSignedServersFromINI(bool onlyRunning)
        {
            Dictionary<string, string> signed = new Dictionary<string, string>();
            ReadWriteINIfile.Clear();
            foreach (string line in ReadWriteINIfile.ReadSection(SignedSection, INIFile))
            {
                int pos = line.IndexOf('=');
                if (pos <= 0)
                    continue;
                string key = line.Substring(0, pos).Trim();
                string pid = line.Substring(pos + 1).Trim();
                if (signed.ContainsKey(key) || (onlyRunning && !IsProcessRunning(pid)))
                    continue;
                signed.Add(key, pid);
            }
            return signed;
        }

        /// <summary>
        /// True when another running dashboard is signed in as this user on this server.
        /// </summary>
        public static bool runningInstance(string username, string server)
        {
            string pid;
            if (!GetSignedServersFromINI(true).TryGetValue(SignedKey(username, server), out pid))
                return false;
            return pid != Process.GetCurrentProcess().Id.ToString();
        }

        /// <summary>
        /// Records this dashboard as signed in with the session's user and server.
        /// </summary>
        public static void SignIn()
        {
            ReadWriteINIfile.Clear();
            ReadWriteINIfile.SaveSectionValue(SignedSection, SignedKey(settings.UserName, settings.PicomServerURL), Process.GetCurrentProcess().Id.ToString(), INIFile, true);
        }

        /// <summary>
        /// Removes this dashboard's sign-in record, if it has one.
        /// </summary>
        public static void SignOut()
        {
            try
            {
                string key = SignedKey(settings.UserName, settings.PicomServerURL);
                string pid;
                if (GetSignedServersFromINI(false).TryGetValue(key, out pid) && pid == Process.GetCurrentProcess().Id.ToString())
                {
                    ReadWriteINIfile.DeleteSectionValue(SignedSection, key, INIFile);
                }
            }
            catch (Exception ex)
            {
                SyroTec.Logger.Instance.WriteException("SignOut", ex);
            }
        }

        /// <summary>
        /// Reloads the file: the server descriptions into settings.ServerItems and the running
        /// sign-ins into settings.ServerInfo.
        /// </summary>
        public static void RefreshServersInfo()
        {
            ReadWriteINIfile.Clear();
            Dictionary<string, string> serverdesc = new Dictionary<string, string>();
            settings.ServerItems.Clear();
            foreach (string desc in GetServersFromINI(INIFile, ref serverdesc).Keys)
                settings.ServerItems.Add(desc);
            settings.ServerInfo = GetSignedServersFromINI(true);
        }

        private static string SignedKey(string username, string server)
        {
            return username + "@" + server;
        }

        private static bool IsProcessRunning(string pid)
        {
            int id;
            if (!int.TryParse(pid, out id))
                return false;
            try
            {
                Process process = Process.GetProcessById(id);
                return !process.HasExited && process.ProcessName == Process.GetCurrentProcess().ProcessName;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
