// Stand-in for the Remote Desktop ActiveX client control (the aximp wrapper of the Windows RDP client), which
// can't be had here, nor the Remote Desktop session host it reaches. A plain WinForms control with the members
// the launcher uses: Connect opens a session to this machine (no network, no sign-in), RemoteProgram starts the
// remote program here (see TSRemoteProgram), and the events come back on the window's thread, after the call that
// causes them, as the real control's do: OnConnected, OnRemoteProgramResult, OnRemoteProgramDisplayed (1 when the
// program runs, 0 when it has ended) and OnDisconnected (1 when this side disconnects, 2 when the host logs the
// session off after the program ended). OnLogonError and OnFatalError are never raised: nothing signs in.
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class AxMsRdpClient6NotSafeForScripting : Control, ISupportInitialize
    {
        private MsRdpClientAdvancedSettings advancedSettings = new MsRdpClientAdvancedSettings();

        private TSRemoteProgram remoteProgram;

        private SynchronizationContext context;

        private short connected;

        public AxMsRdpClient6NotSafeForScripting()
        {
            remoteProgram = new TSRemoteProgram(this);
        }

        public event EventHandler OnConnected;

        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;

        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;

        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;

        public event IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler OnRemoteProgramDisplayed;

        public event IMsTscAxEvents_OnRemoteProgramResultEventHandler OnRemoteProgramResult;

        public string Server { get; set; }

        public string UserName { get; set; }

        public MsRdpClientAdvancedSettings AdvancedSettings2
        {
            get { return advancedSettings; }
        }

        public TSRemoteProgram RemoteProgram
        {
            get { return remoteProgram; }
        }

        /// <summary>0 not connected, 1 connected, 2 connecting.</summary>
        public short Connected
        {
            get { return connected; }
        }

        // The ActiveX site's initialisation bracket: this control has nothing to create.
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Connect()
        {
            if (connected != 0 || string.IsNullOrEmpty(Server))
            {
                throw new InvalidOperationException("Connect needs a server and no open session.");
            }
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            connected = 2;
            Post(delegate
            {
                connected = 1;
                if (OnConnected != null) OnConnected(this, EventArgs.Empty);
            });
        }

        public void Disconnect()
        {
            if (connected == 0)
            {
                return;
            }
            connected = 0;
            Post(delegate
            {
                if (OnDisconnected != null) OnDisconnected(this, new IMsTscAxEvents_OnDisconnectedEvent(1));
            });
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            switch (disconnectReason)
            {
                case 1:
                    return "This computer ended the remote session.";
                case 2:
                    return "The remote session was logged off.";
                default:
                    return string.Format("The remote session ended (reason {0}, extended reason {1}).", disconnectReason, extendedDisconnectReason);
            }
        }

        internal void RaiseRemoteProgramResult(RemoteProgramResult result)
        {
            Post(delegate
            {
                if (OnRemoteProgramResult != null) OnRemoteProgramResult(this, new IMsTscAxEvents_OnRemoteProgramResultEvent(result));
            });
        }

        internal void RaiseRemoteProgramDisplayed(uint displayInformation)
        {
            Post(delegate
            {
                if (connected == 1 && OnRemoteProgramDisplayed != null) OnRemoteProgramDisplayed(this, new IMsTscAxEvents_OnRemoteProgramDisplayedEvent(displayInformation));
            });
        }

        // The remote program has ended: its window goes, then the host logs the session off.
        internal void EndProgram()
        {
            RaiseRemoteProgramDisplayed(0u);
            Post(delegate
            {
                if (connected != 1) return;
                connected = 0;
                if (OnDisconnected != null) OnDisconnected(this, new IMsTscAxEvents_OnDisconnectedEvent(2));
            });
        }

        private void Post(SendOrPostCallback callback)
        {
            context.Post(callback, null);
        }
    }
}
