// Stand-in for the Remote Desktop client's RemoteApp object (the RemoteProgram property). The session host is
// this machine: ServerStartProgram starts the program here, in the working folder with the arguments given,
// and the client reports its result, its window and the end of the session as a RemoteApp host would.
using System;
using System.ComponentModel;
using System.Diagnostics;
using AxMSTSCLib;

namespace MSTSCLib
{
    public class TSRemoteProgram
    {
        private AxMsRdpClient6NotSafeForScripting client;

        public TSRemoteProgram(AxMsRdpClient6NotSafeForScripting client)
        {
            this.client = client;
        }

        public bool RemoteProgramMode { get; set; }

        public void ServerStartProgram(string bstrExecutablePath, string bstrFilePath, string bstrWorkingDirectory, bool vbExpandEnvVarInWorkingDirectoryOnServer, string bstrArguments, bool vbExpandEnvVarInArgumentsOnServer)
        {
            if (!RemoteProgramMode || client.Connected != 1)
            {
                throw new InvalidOperationException("No RemoteApp session is connected.");
            }
            ProcessStartInfo info = new ProcessStartInfo(bstrExecutablePath, bstrArguments ?? string.Empty);
            info.UseShellExecute = false;
            info.WorkingDirectory = bstrWorkingDirectory ?? string.Empty;
            if (vbExpandEnvVarInWorkingDirectoryOnServer)
            {
                info.WorkingDirectory = Environment.ExpandEnvironmentVariables(info.WorkingDirectory);
            }
            if (vbExpandEnvVarInArgumentsOnServer)
            {
                info.Arguments = Environment.ExpandEnvironmentVariables(info.Arguments);
            }
            Process process = new Process();
            process.StartInfo = info;
            process.EnableRaisingEvents = true;
            // The program's last window is gone and the host logs the session off.
            process.Exited += delegate { client.EndProgram(); };
            try
            {
                process.Start();
            }
            catch (Win32Exception)
            {
                client.RaiseRemoteProgramResult(RemoteProgramResult.remoteAppResultFileNotFound);
                return;
            }
            client.RaiseRemoteProgramResult(RemoteProgramResult.remoteAppResultOk);
            client.RaiseRemoteProgramDisplayed(1u);
        }
    }
}
