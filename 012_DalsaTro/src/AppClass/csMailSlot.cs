using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DalsaTro.AppClass
{
    /// <summary>
    /// Reader of the uploader's mail slot. Other programs ask it to sign in and open the listener
    /// with "cloud|user|password hash|server" (CloudMsg), or to open the listener or upload panel
    /// with "login" (LoginMsg). Same plumbing as SyroTec's csMailSlot, reader side only.
    /// </summary>
    public class csMailSlot
    {
        private const int MAILSLOT_NO_MESSAGE = -1;

        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private IntPtr hMailslot = IntPtr.Zero;
        private string m_SlotName = string.Empty;
        private int m_sleepMillis = 500;
        private Thread readThread;
        private ManualResetEvent shutDownThread = new ManualResetEvent(false);

        public event Action<string, string, string> CloudMsg;

        public event Action LoginMsg;

        public csMailSlot(string slotname)
        {
            this.m_SlotName = slotname;
        }

        // Creates the slot and starts reading it; false when another reader holds it.
        public bool Connect()
        {
            if (this.hMailslot == IntPtr.Zero)
            {
                IntPtr handle = CreateMailslot(this.m_SlotName, 0, 0, IntPtr.Zero);
                if (handle == IntPtr.Zero || handle == INVALID_HANDLE_VALUE)
                    return false;
                this.hMailslot = handle;
                this.readThread = new Thread(new ThreadStart(this.ThreadReadSlot));
                this.readThread.IsBackground = true;
                this.readThread.Start();
            }
            return true;
        }

        private void ThreadReadSlot()
        {
            while (!this.shutDownThread.WaitOne(this.m_sleepMillis))
            {
                try
                {
                    this.ReadMailslot();
                }
                catch
                {
                    break;
                }
            }
            CloseHandle(this.hMailslot);
            this.hMailslot = IntPtr.Zero;
        }

        private void ReadMailslot()
        {
            int cbMessage;
            int cMessage;
            int cbRead;
            while (GetMailslotInfo(this.hMailslot, IntPtr.Zero, out cbMessage, out cMessage, IntPtr.Zero)
                && cbMessage != MAILSLOT_NO_MESSAGE && cMessage > 0)
            {
                byte[] buffer = new byte[cbMessage];
                if (!ReadFile(this.hMailslot, buffer, cbMessage, out cbRead, IntPtr.Zero))
                    return;
                this.Dispatch(Encoding.ASCII.GetString(buffer, 0, cbRead));
            }
        }

        private void Dispatch(string message)
        {
            string[] parts = message.Replace("\0", "").Split('|');
            string command = parts[0].ToLower().Trim();
            if (command.Equals("cloud") && parts.Length == 4)
            {
                CloudMsg?.Invoke(parts[1].Trim(), parts[2].Trim(), parts[3].Trim());
            }
            else if (command.Equals("login"))
            {
                LoginMsg?.Invoke();
            }
        }

        // Stops the reader thread, which then closes the slot.
        public void Close()
        {
            this.shutDownThread.Set();
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateMailslot(string lpName, int nMaxMessageSize, int lReadTimeout, IntPtr lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetMailslotInfo(IntPtr hMailslot, IntPtr lpMaxMessageSize, out int lpNextSize, out int lpMessageCount, IntPtr lpReadTimeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
    }
}
