/*
 * Wraps a native connection handle and remembers when it was last confirmed working. IsValid is
 * cheap and makes no native call; it trusts a success from Validate, SetHandle or Connect for ten
 * seconds. Validate asks the server for the account type, and Connect opens a new connection with
 * the credentials in Settings, installing it through SetHandle. Both native calls run under one
 * static lock shared by all instances. A static splash screen, also shared, shows connection
 * progress.
 */
using SyroTec.Common;
using static SyroTec.Utils.JalmetixQRC;
using System;
using System.Windows;

namespace SyroTec.Utils
{
    public class QRCHandleTimer
    {
        /// <summary>
        /// Seconds a successful check stays trusted by IsValid.
        /// </summary>
        private const double skipValidate = 10.0;

        public Handle handle;
        public DateTime dtlastValidate;
        public bool bValidate;

        /// <summary>
        /// Serializes the native validate and connect calls across all instances.
        /// </summary>
        private static object objlock = new object();
        private static JalmetixSplashScreen splashMsg;

        public QRCHandleTimer(Handle handle_in = null)
        {
            handle = handle_in;
            dtlastValidate = DateTime.MinValue;
            bValidate = false;
        }

        public bool IsValid()
        {
            // A handle confirmed at time t reports valid until t plus 10 seconds, after which
            // callers must call Validate again.
            return handle != null && bValidate && dtlastValidate.AddSeconds(skipValidate) > DateTime.Now;
        }

        public bool Validate()
        {
            // Cleared first, so a skipped or failed check leaves the handle marked invalid.
            bValidate = false;

            lock (objlock)
            {
                if (handle != null && handle.GetHandle != IntPtr.Zero && handle.GetHandle != Settings.settings.INVALID_HANDLE_VALUE)
                {
                    // Check if handle is valid, will be slow when network is not connected
                    try { bValidate = ExternFunctions.pqr_GetAccountType(this.handle.GetHandle) > 0; }
                    catch { this.handle.handle = IntPtr.Zero; bValidate = false; }
                }
            }

            if (bValidate)
            {
                // A confirmed handle resets the reconnect counter that Connect increments.
                handle.ReConnectTimes = 0;
                dtlastValidate = System.DateTime.Now;
            }
            return bValidate;
        }

        public void SetHandle(IntPtr handle_in)
        {
            if (this.handle == null) { this.handle = new Handle(handle_in); }
            else { this.handle.handle = handle_in; }

            // Any nonzero handle is taken as valid without a native check.
            bValidate = handle_in != IntPtr.Zero;
            dtlastValidate = bValidate ? DateTime.Now : DateTime.MinValue;
        }

        public bool Connect()
        {
            IntPtr h = IntPtr.Zero;
            lock (objlock)
            {
                // To put pwd value into byte array (length 400) needed by dll call
                byte[] pwd = new byte[400];
                // The password is encoded in the default code page into a zero-filled 400-byte
                // buffer. One that encodes to more than 400 bytes makes CopyTo throw here, outside
                // the try.
                System.Text.Encoding.Default.GetBytes(Settings.settings.PassWord).CopyTo(pwd, 0);

                try
                {
                    h = ExternFunctions.pqr_PowerListConnectEx(Settings.settings.PicomServerURL, (ushort)Settings.settings.PicomServerPort, Settings.settings.UserName, pwd, 1u);
                }
                catch
                {
                    h = IntPtr.Zero;
                }
            }

            if (handle != null)
            {
                // Counts every attempt, whether or not it succeeds; only a successful Validate
                // resets it.
                handle.ReConnectTimes += 1;
            }

            bool connected = (h != IntPtr.Zero) && (h != Settings.settings.INVALID_HANDLE_VALUE);
            if (connected)
            {
                SetHandle(h);
            }

            return connected;
        }

        public string text
        {
            // Reads null, and writes are dropped, while no splash screen exists.
            get { return (splashMsg != null) ? splashMsg.customText : null; }
            set { if (splashMsg != null) splashMsg.customText = value; }
        }

        public void StartFlashMsg()
        {
            this.StopFlashMsg();
            splashMsg = new JalmetixSplashScreen("Connecting...");
        }

        public void StopFlashMsg()
        {
            // Marshals to the UI thread and blocks the caller until the close has run.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (splashMsg != null)
                {
                    splashMsg.Close();
                }
            });
        }
    }
}
