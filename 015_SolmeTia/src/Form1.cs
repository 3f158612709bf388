/*
 * Launches one remote program over RDP in RemoteApp mode, using launch parameters from the command
 * line, and ends the process when the session ends. The constructor builds the ActiveX client,
 * wires its events, checks that server, user, password and program path are present, and then
 * connects while a small status label is shown. After that, the client's events drive everything:
 * connecting starts the remote program, and the first display of the program arms a one-time
 * timeout. Disconnection, a fatal error, a failing program result or the timeout closes the form,
 * and OnClosed disconnects if still connected and exits. The client and the launch values are
 * static fields that all handlers share.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AxMSTSCLib;
using MSTSCLib;
using System.Threading;

namespace SolmeTia
{
    public class Form1 : Form
    {
        static AxMsRdpClient6NotSafeForScripting rdpClient;
        static string remoteAppPath, remoteAppArgs, remoteWorkingDir, lifeSeconds;
        private System.Threading.Timer _timeoutTimer;
        private System.ComponentModel.IContainer components;
        private Label PVSmsg;

        public Form1()
        {
            // The control is added to the form between BeginInit and EndInit so that its ActiveX
            // object exists before RemoteProgram and the settings below are touched.
            rdpClient = new AxMsRdpClient6NotSafeForScripting();
            ((System.ComponentModel.ISupportInitialize)(rdpClient)).BeginInit();
            this.Controls.Add(rdpClient);
            ((System.ComponentModel.ISupportInitialize)(rdpClient)).EndInit();
            this.InitializeComponent();
            rdpClient.Name = "SciRdpClient";
            // RemoteApp mode is set here, ahead of Connect, so the session opens a single program
            // rather than a desktop.
            rdpClient.RemoteProgram.RemoteProgramMode = true;
            rdpClient.Size = new System.Drawing.Size(SystemInformation.PrimaryMonitorSize.Width, SystemInformation.PrimaryMonitorSize.Height);
            rdpClient.OnLogonError += new AxMSTSCLib.IMsTscAxEvents_OnLogonErrorEventHandler(rdpClient_OnLogonError);
            rdpClient.OnFatalError += new AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEventHandler(rdpClient_OnFatalError);
            rdpClient.OnConnected += new EventHandler(rdpClient_OnConnected);
            rdpClient.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(rdpClient_OnDisconnected);
            rdpClient.OnRemoteProgramDisplayed += new AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramDisplayedEventHandler(rdpClient_OnRemoteProgramDisplayed);
            rdpClient.OnRemoteProgramResult += new AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramResultEventHandler(rdpClient_OnRemoteProgramResult);
            rdpClient.ResumeLayout(false);
            SciArguments cmdLine = new SciArguments();
            rdpClient.Server = cmdLine["server"];
            rdpClient.AdvancedSettings2.RDPPort = (int)Convert.ToInt64(cmdLine["port"]);
            if (rdpClient.AdvancedSettings2.RDPPort <= 0) rdpClient.AdvancedSettings2.RDPPort = 3389;
            rdpClient.UserName = cmdLine["user"];
            remoteAppPath = cmdLine["remoteapppath"];
            remoteAppArgs = cmdLine["remoteappcmdline"];
            remoteWorkingDir = cmdLine["remoteworkingfolder"];
            if (string.IsNullOrEmpty(remoteWorkingDir))
            {
                // For example, a program path of C:\Apps\tool.exe gives C:\Apps as the working
                // folder.
                remoteWorkingDir = Path.GetDirectoryName(remoteAppPath);
            }
            lifeSeconds = cmdLine["lifesecs"];
            // When a required value is missing, the process exits with code 0 before any
            // connection is tried. The password itself is checked but only stored once it has
            // passed.
            if (string.IsNullOrEmpty(rdpClient.Server) 
            || string.IsNullOrEmpty(rdpClient.UserName) 
            || string.IsNullOrEmpty(cmdLine["password"]) 
            || string.IsNullOrEmpty(remoteAppPath))
            {
            MessageBox.Show("Missing critical launch parameters...", Application.ProductName);
            Environment.Exit(0);
            return;
            }
            rdpClient.AdvancedSettings2.ClearTextPassword = cmdLine["password"];
            this.Hide();
            this.Size = System.Drawing.Size.Empty;
            PVSmsg.BringToFront(); //cover the main form
            PVSmsg.Text = "Connecting...";
            rdpClient.Connect();
        }

        /// <summary>
        /// The label text is set before closing. Disconnect is called only while the client reports
        /// a connection, and then the whole process ends.
        /// </summary>
        protected override void OnClosed( EventArgs e )
		{
		    this.PVSmsg.Text = "Closing connection...";
		    base.OnClosed( e );
		    if (rdpClient.Connected > 0) rdpClient.Disconnect();
            Environment.Exit(0);
		}

        void rdpClient_OnRemoteProgramResult(object sender, AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramResultEvent e)
        {
            this.Hide();
            // Any result other than remoteAppResultOk closes the form. An OK result leaves the
            // session running.
            if (e.lError != RemoteProgramResult.remoteAppResultOk)
            {
                this.Close();
                this.DestroyHandle();
            }
         }

        void rdpClient_OnRemoteProgramDisplayed(object sender, AxMSTSCLib.IMsTscAxEvents_OnRemoteProgramDisplayedEvent e)
        {
            // A zero display value closes the form. The timer is still created only on the first
            // call, because of the null check.
            if (0 == e.uDisplayInformation)
            {
            this.Close();
            this.DestroyHandle();
            }
            // This is a one-shot timer, since its period is Timeout.Infinite. It fires 20 × 60 ×
            // 1000 = 1,200,000 ms after the program is first displayed.
            if (_timeoutTimer == null)
            _timeoutTimer = new System.Threading.Timer(OnTimerElapsed, null,20 * 60 * 1000,Timeout.Infinite); //timeout after 20 minutes
        }

        private void OnTimerElapsed(object state)
        {
            // The timer runs on a pool thread: the client and the form are used on the form's thread.
            this.BeginInvoke((MethodInvoker)delegate
            {
            rdpClient.Disconnect();
            _timeoutTimer.Dispose();
            Close();
        this.DestroyHandle();
            });
        }

        void rdpClient_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // The description is looked up for every reason, but it is shown only when the reason
            // is not 2. The form closes in every case.
            string status = rdpClient.GetErrorDescription((uint)e.discReason, 0u);
            if (e.discReason != 2)
            {
            MessageBox.Show(status, Application.ProductName);
            }
            this.Close();
            this.DestroyHandle();
        }

        void rdpClient_OnConnected(object sender, EventArgs e)
        {
            PVSmsg.Text = "Launching remote application...";
            // The empty second argument passes no file. The true and false flags control
            // environment expansion on the server for the working folder and the arguments.
            rdpClient.RemoteProgram.ServerStartProgram(remoteAppPath,"",remoteWorkingDir,true,remoteAppArgs,false);

        }
      
        void rdpClient_OnFatalError(object sender, AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEvent e)
        {
            MessageBox.Show(String.Format("Fatal error: {0}", e.errorCode), Application.ProductName);
            this.Close();
            this.DestroyHandle();
        }

        void rdpClient_OnLogonError(object sender, AxMSTSCLib.IMsTscAxEvents_OnLogonErrorEvent e)
        {
            // Logon error -2 is ignored. Any other error disconnects, but only if the client is
            // still connected.
            if (e.lError != - 2 && rdpClient.Connected > 0)
            {
            rdpClient.Disconnect();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The label docks to fill the whole 282 by 52 client area, so it is the only thing visible
        /// on the always-on-top form.
        /// </summary>
        private void InitializeComponent()
        {
            this.PVSmsg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // PVSmsg
            // 
            this.PVSmsg.BackColor = System.Drawing.Color.WhiteSmoke;
            this.PVSmsg.Cursor = System.Windows.Forms.Cursors.Default;
            this.PVSmsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PVSmsg.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.PVSmsg.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PVSmsg.ForeColor = System.Drawing.Color.Black;
            this.PVSmsg.Location = new System.Drawing.Point(0, 0);
            this.PVSmsg.Margin = new System.Windows.Forms.Padding(0);
            this.PVSmsg.Name = "PVSmsg";
            this.PVSmsg.Size = new System.Drawing.Size(282, 52);
            this.PVSmsg.TabIndex = 0;
            this.PVSmsg.Text = "Please wait...";
            this.PVSmsg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(282, 52);
            this.Controls.Add(this.PVSmsg);
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PVS";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

    }
}
