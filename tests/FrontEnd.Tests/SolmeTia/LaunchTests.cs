/*
 * Launch tests for SolmeTia. A small host program is compiled once from HostSource against
 * SolmeTia.exe and the RDP client library, and each test runs it under mono with a switch string.
 * The host prints two lines: first what SciArguments parsed, then what the form handed to the
 * client. Each test checks those lines together with a file that the remote shell command writes.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CSharp;
using Xunit;

namespace FrontEnd.Tests.SolmeTia
{
    /// <summary>
    /// SolmeTia reads its switches from the process command line and ends the process when the
    /// session ends, so each launch runs in its own process: a small host creates Form1 as
    /// Program.Main does, prints what reached the client's Connect and runs the form to its end.
    /// The remote program is /bin/sh, started by the stand-in on this machine.
    /// </summary>
    public class LaunchTests
    {
        const string HostSource = @"
using System; using System.Linq; using System.Windows.Forms; using AxMSTSCLib;
static class Host
{
    [STAThread]
    static void Main()
    {
        SolmeTia.SciArguments args = new SolmeTia.SciArguments();
        Console.WriteLine(args[""remoteappcmdline""] + ""|"" + (args[""lifesecs""] == null));
        SolmeTia.Form1 form = new SolmeTia.Form1();
        AxMsRdpClient6NotSafeForScripting c = form.Controls.OfType<AxMsRdpClient6NotSafeForScripting>().Single();
        Console.WriteLine(string.Join(""|"", c.Server, c.AdvancedSettings2.RDPPort, c.UserName, c.AdvancedSettings2.ClearTextPassword, c.Connected));
        Console.Out.Flush();
        Application.Run(form);
    }
}";

        /// <summary>
        /// Lazy, so the compile runs at most once per test run, on the first Launch. The exe is
        /// written next to SolmeTia.exe so its references resolve, and a compile error fails the
        /// test with the compiler output.
        /// </summary>
        static readonly Lazy<string> host = new Lazy<string>(() =>
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            CompilerParameters p = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Windows.Forms.dll",
                Path.Combine(dir, "SolmeTia.exe"), Path.Combine(dir, "MSTSCLib.dll") }, Path.Combine(dir, "SolmeTiaHost.exe"));
            p.GenerateExecutable = true;
            CompilerResults r = new CSharpCodeProvider().CompileAssemblyFromSource(p, HostSource);
            Assert.False(r.Errors.HasErrors, string.Join("\n", r.Output.Cast<string>()));
            return r.PathToAssembly;
        });

        static string[] Launch(string switches)
        {
            // The host path is quoted because the base folder may contain spaces.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + host.Value + "\" " + switches);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                // Read asynchronously so that a full output pipe cannot block the child before it
                // exits.
                Task<string> output = p.StandardOutput.ReadToEndAsync();
                // 30 s allows for the whole session; a host that hangs is killed before the assert
                // so it does not outlive the test.
                bool ended = p.WaitForExit(30000);
                if (!ended) p.Kill();
                Assert.True(ended, "the launcher did not end with its remote program");
                Assert.Equal(0, p.ExitCode);
                // Output is split on '\n' with empty lines dropped, so lines[0] and lines[1] are
                // the host's two lines.
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void LaunchHandsServerPortCredentialsAndProgramToTheClient()
        {
            // The space in the folder name checks that a quoted "-name=value" switch keeps it.
            string dir = Path.Combine(Path.GetTempPath(), "SolmeTia " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The switches use "-", "--" and "/" prefixes, quoted values with spaces and the
            // "-remoteworkingfolder=" form, and all are expected to parse alike.
            string[] lines = Launch("-server 127.0.0.1 --port 3390 -user \"dr who\" /password \"p w\" -remoteapppath /bin/sh " +
                "-remoteappcmdline \"-c 'pwd > out.txt'\" \"-remoteworkingfolder=" + dir + "\"");
            Assert.Equal("-c 'pwd > out.txt'|True", lines[0]);
            // The trailing 2 is the Connected value the test expects once the session is up.
            Assert.Equal("127.0.0.1|3390|dr who|p w|2", lines[1]);
            // pwd in the remote shell prints the working folder passed by the switch.
            Assert.Equal(dir, File.ReadAllText(Path.Combine(dir, "out.txt")).Trim());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MissingPortAndWorkingFolderFallBackTo3389AndTheProgramsFolder()
        {
            string file = Path.GetTempFileName();
            string[] lines = Launch("-server host -user u -password p -remoteapppath /bin/sh -remoteappcmdline \"-c 'ls sh > " + file + "'\"");
            // Without a port switch, the client gets 3389.
            Assert.Equal("host|3389|u|p|2", lines[1]);
            // "ls sh" only lists sh when it runs in /bin, the folder of the remote program.
            Assert.Equal("sh", File.ReadAllText(file).Trim());
            File.Delete(file);
        }
    }
}
