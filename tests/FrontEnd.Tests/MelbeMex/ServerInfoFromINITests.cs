/*
 * Points settings.FilePath at a new temporary folder and writes DashboardServers.ini by hand or
 * through ReadWriteINIfile. It checks how ServerInfoFromINI and Login read the server entries, the
 * selected server and the sign-in records. Each ServerN value is a ';'-separated record of
 * description, host, port, user name and default view index, optionally followed by an
 * image-stream host. The collection attribute keeps these tests from running alongside other tests
 * that change the same static settings and INI cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MelbeMex;
using MelbeMex.AppClass;
using SyroTec.Settings;
using SyroTec.Utils;
using Xunit;

namespace FrontEnd.Tests.MelbeMex
{
    [Collection("DashboardServers.ini")]
    public class ServerInfoFromINITests
    {
        private static string NewSettingsFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "servers" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            settings.FilePath = dir;
            // Clearing ReadWriteINIfile drops contents cached by an earlier test, so the new file
            // is read fresh.
            ReadWriteINIfile.Clear();
            return dir + "DashboardServers.ini";
        }

        [Fact]
        public void ServersAreListedSelectedAddedAndRemoved()
        {
            string ini = NewSettingsFolder();
            File.WriteAllText(ini, "[Power List]\r\nServer0=Main;main.host;8080;jdoe;0\r\nServer1=Backup;backup.host;8081;jdoe;1;ishost\r\nServer2=Main;other.host;1;x;0\r\nSelectedServer=Backup\r\n");

            Dictionary<string, string> serverdesc = new Dictionary<string, string>();
            // GetServersFromINI keys the returned map by description, with the whole record as the
            // value. It also fills serverdesc with each description's INI key name.
            Dictionary<string, string> servers = ServerInfoFromINI.GetServersFromINI(ini, ref serverdesc);
            // A description seen twice keeps its first entry; the selection is no server.
            Assert.Equal(new[] { "Main", "Backup" }, servers.Keys);
            Assert.Equal("Main;main.host;8080;jdoe;0", servers["Main"]);
            Assert.Equal("Server1", serverdesc["Backup"]);
            Assert.Equal("Backup", ServerInfoFromINI.GetSelectedServers(servers));

            // SetSelectedServer and ResetSelectedServer write to the file found through
            // settings.FilePath, so reading ini directly shows the change; after the reset the key
            // reads back as empty.
            Assert.True(ServerInfoFromINI.SetSelectedServer("Main"));
            Assert.Equal("Main", ServerInfoFromINI.GetSelectedServers(servers));
            Assert.True(ServerInfoFromINI.ResetSelectedServer());
            Assert.Equal("", ReadWriteINIfile.ReadString("Power List", "SelectedServer", ini));

            // Added and deleted the way the login window's server setup does it.
            ReadWriteINIfile.SaveSectionValue("Power List", "Server3", "Lab;lab.host;9000;amy;0", ini, true);
            // RefreshServersInfo rebuilds settings.ServerItems from the file in INI order. It has
            // to be called after each change for the list to follow the file.
            ServerInfoFromINI.RefreshServersInfo();
            Assert.Equal(new[] { "Main", "Backup", "Lab" }, settings.ServerItems);
            ReadWriteINIfile.DeleteSectionValue("Power List", "Server1", ini);
            ServerInfoFromINI.RefreshServersInfo();
            Assert.Equal(new[] { "Main", "Lab" }, settings.ServerItems);
        }

        [Fact]
        public void ChoosingASavedServerFillsTheLoginFields()
        {
            string ini = NewSettingsFolder();
            File.WriteAllText(ini, "[Power List]\r\nServer0=Main;pacs1.example;8080;jdoe;1\r\nServer1=Lab;lab.host;9000;amy;0;ishost;9001\r\n");

            // Login reads the servers from the given file. Assigning selectedserver looks up that
            // description and splits its record into the login fields. A record with only five
            // fields leaves the image-stream host empty.
            Login login = new Login(ini);
            login.selectedserver = "Main";
            Assert.Equal(new object[] { "Main", "pacs1.example", "8080", "jdoe", 1, "" },
                new object[] { login.serverdesc, login.host, login.port, login.username, login.DefaultViewIndex, login.imageStreamHost });
            // The image-stream host keeps its own ';'.
            login.selectedserver = "Lab";
            Assert.Equal(new object[] { "Lab", "lab.host", "9000", "amy", 0, "ishost;9001" },
                new object[] { login.serverdesc, login.host, login.port, login.username, login.DefaultViewIndex, login.imageStreamHost });
        }

        [Fact]
        public void SignInIsSeenUntilSignOutAndDeadDashboardsDoNotCount()
        {
            string ini = NewSettingsFolder();
            settings.UserName = "jdoe";
            settings.PicomServerURL = "main.host";
            // A dashboard that signed in and has since ended.
            ReadWriteINIfile.SaveSectionValue("Signed Servers", "amy@lab.host", "999999", ini, true);

            ServerInfoFromINI.SignIn();
            // With true, only entries whose process is still running are returned, so the entry
            // written above is left out. With false, every entry is listed.
            Dictionary<string, string> running = ServerInfoFromINI.GetSignedServersFromINI(true);
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), running["jdoe@main.host"]);
            Assert.False(running.ContainsKey("amy@lab.host"));
            Assert.True(ServerInfoFromINI.GetSignedServersFromINI(false).ContainsKey("amy@lab.host"));
            // This very dashboard is no other running instance.
            Assert.False(ServerInfoFromINI.runningInstance("jdoe", "main.host"));

            // SignOut removes this process's user@host entry from the file.
            ServerInfoFromINI.SignOut();
            Assert.False(ServerInfoFromINI.GetSignedServersFromINI(false).ContainsKey("jdoe@main.host"));
        }
    }
}
