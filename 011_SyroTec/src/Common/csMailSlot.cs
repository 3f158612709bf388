/*
 * Wraps a pair of Win32 mailslots: an optional reader slot that this process creates and polls on
 * a background thread, and a write handle opened on an existing slot for sending ASCII messages.
 * Connect opens both handles and starts the reader thread only when both are valid. The thread
 * wakes every m_sleepMillis, drains all waiting messages, splits each on '|' and raises the event
 * chosen by the field count and command word. Close releases the send handle and signals the
 * thread, which then closes the reader handle itself. Events are raised on the reader thread, not
 * on the caller's thread.
 */
using SyroTec.Utils;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SyroTec.Common
{
    public class csMailSlot
    {
        // Nested Types
        public struct sciMailSlotMsg
        {
            /// <summary>
            /// Fixed-size inline layout for marshalling: a 256-character slot name, a 32-character
            /// command, a size field and a 64-byte option array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
            public string mailslot;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string szCommand;
            public uint dwOptionBuffSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x40)]
            public volatile byte[] lpOptions;
        }
        /// <summary>
        /// Handle of the slot this process created and reads; zero means not open, and after
        /// startup only the reader thread closes and clears it.
        /// </summary>
        private nint hMailslot = IntPtr.Zero;
        /// <summary>
        /// Write handle on the slot named m_SlotName; Close closes it and resets it to zero.
        /// </summary>
        private nint hMailslot_Send = IntPtr.Zero;
        private string m_RemoteSlotName = string.Empty;
        private string m_SlotName = string.Empty;
        /// <summary>
        /// Poll interval for the reader thread; it doubles as the wait timeout on shutDownThread,
        /// so a shutdown signal ends the wait at once rather than after the full interval.
        /// </summary>
        private int m_sleepMillis = 2000;
        private Thread readThread;
        /// <summary>
        /// Signalled by Close to end the reader loop; it exists only when a reader slot name was
        /// given.
        /// </summary>
        private ManualResetEvent shutDownThread;

        public String readerSlotName { get; private set;}
        // Events
        public event Action<string> SuspendMsg;

        public event Action<string> GoBackStudyListMsg;

        public event Action<string> GoBackNotShowStudyListMsg;

        public event Action<string> ResumeMsg;

        public event Action<string, string> GoToReportingMsg;

        public event Action<string, string> ListStudiesByMRN_OWNER;

        public event Action<string> GoToReportingMsgSK;

        public event Action<string> ReturnToStudyListMsg;

        public event Action<string> LogoffMsg;

        public event Action<string> SetMinimizedStudyListMsg;

        public event Action<string> SetRestoreStudyListMsg;

        public event Action<string, string, string, string, string> MeasureMsg;

        public event Action<byte[],int> SRMailSlotProcess;

        public event Action<string> ECGWorkFlowMsg;
        public event Action<string> ListStudiesByMRN;

        public event Action<string, string, string> CloudMsg;

        public event Action LoginMsg;

        /// <summary>
        /// The reader thread is created only when a reader slot name is supplied, and it is not
        /// started until Connect succeeds.
        /// </summary>
        public csMailSlot(string slotname, string readerSlotName_in = null,int sleepMillis = 2000)
        {
            this.m_SlotName = slotname;
            this.readerSlotName = readerSlotName_in;
            this.m_sleepMillis = sleepMillis;
            if (!String.IsNullOrEmpty(readerSlotName))
            {
                this.readThread = new Thread(new ThreadStart(this.ThreadReadSlot));
                this.readThread.Name = readerSlotName;
                this.readThread.Priority = ThreadPriority.Normal;
                this.shutDownThread = new ManualResetEvent(false);
            }
        }

        ~csMailSlot()
        {
            this.Close();
        }

        public bool Connect()
        {
            if (this.m_SlotName.Length > 0)
            {
                // The reader slot is created once; a positive handle from an earlier Connect call
                // is kept.
                if (!String.IsNullOrEmpty(readerSlotName) && ((int)this.hMailslot) <= 0)
                {                   
                        // Under the Win32 CreateMailslot contract, a maximum message size of 0
                        // allows any size and -1 makes reads wait forever; ReadMailslot avoids
                        // blocking by reading only after GetMailslotInfo reports waiting messages.
                        this.hMailslot = MailslotNative.CreateMailslot(readerSlotName, 0, -1, IntPtr.Zero);
                }
                if (((int)this.hMailslot_Send) <= 0)
                {
                    // OPEN_EXISTING means the target slot must already exist; otherwise the
                    // returned handle is not positive and Connected stays false.
                    this.hMailslot_Send = MailslotNative.CreateFile(this.m_SlotName, FileDesiredAccess.GENERIC_WRITE, FileShareMode.FILE_SHARE_READ, IntPtr.Zero, FileCreationDisposition.OPEN_EXISTING, 0, IntPtr.Zero);
                }
            }
            // Both handles must be valid before polling starts, so the thread never reads from a
            // handle that is still zero.
            if ((((int)this.hMailslot) > 0) && (((int)this.hMailslot_Send) > 0))
            {
                this.readThread.Start();
            }
            return this.Connected();
        }

        public bool Connected()
        {
            // True when the send handle is open and either no reader name was given or the reader
            // handle is also open.
            return ((String.IsNullOrEmpty(readerSlotName) || (((int)this.hMailslot) > 0)) && (((int)this.hMailslot_Send) > 0));
        }

        private void ThreadReadSlot()
        {            

            while (!this.shutDownThread.WaitOne(this.m_sleepMillis))
            {
                try
                {
                    this.ReadMailslot(this.hMailslot);
                    Thread.Yield();
                }
                catch
                {                    
                    // Any exception ends polling; the code after the loop still closes the reader
                    // handle.
                    break;
                }
            }
            try
            {
                if (((int)this.hMailslot) > 0)
                {
                    MailslotNative.CloseHandle(this.hMailslot);
                }
            }
            finally
            {
                this.hMailslot = IntPtr.Zero;
            }
        }

        private bool ReadMailslot(IntPtr hMailslot)
        {
            bool bRead = false;
            int cbMessage = 0;
            int cbRead = 0;
            int nBytesCBRead = 0;
            int cMessages = 0;
            if (!Connected())
            {
                return bRead;
            }
            try
            {
                // cbMessage receives the size of the next message and cbRead the number of waiting
                // messages.
                bRead = MailslotNative.GetMailslotInfo(hMailslot, IntPtr.Zero, out cbMessage, out cbRead, IntPtr.Zero);
                if (!bRead)
                {
                    return bRead;
                }
                // -1 is the Win32 value meaning no message is waiting, so there is nothing to
                // read.
                if (cbMessage == -1)
                {
                  return bRead;
                }
                //指示重要操作已开始。 当前必须完成的线程操作会延迟，这样当执行此操作所在的线程不会被其他任务占用
                Thread.BeginCriticalRegion();
                // Reads one message per pass until the refreshed info reports none left.
                while (cbRead != 0)
                {
                    cMessages++;
                    // The buffer is sized to exactly the next message, so each ReadFile takes one
                    // whole message.
                    byte[] lpBuffer = new byte[cbMessage];
                    bRead = MailslotNative.ReadFile(hMailslot, lpBuffer, cbMessage, out nBytesCBRead, IntPtr.Zero);
                    if (!bRead)
                    {
                        break;
                    }
                    string mailmessage = Encoding.ASCII.GetString(lpBuffer);
                    string suid = string.Empty;
                    // For example, "SUID:42|a|b" gives suid "42" and leaves "a|b" for the field
                    // dispatch below.
                    if (mailmessage.StartsWith("SUID:"))
                    {
                        var separatorIndex = mailmessage.IndexOf("|");
                        suid = mailmessage.Substring(5, separatorIndex - 5);
                        mailmessage = mailmessage.Substring(separatorIndex + 1);
                    }
                    else if (mailmessage.StartsWith(@"\\.\mailslot\") && SRMailSlotProcess != null)
                    {
                        // The raw bytes and the read count go to the subscriber, and the text
                        // still falls through to the '|' dispatch below.
                        SRMailSlotProcess(lpBuffer, nBytesCBRead);
                    }
                 
                    // The number of '|' fields selects the message family: 2 for single commands,
                    // 3 for reporting or listing, 4 for cloud, 5 for measurement.
                    var msgflag = mailmessage.Split('|');
                    if (msgflag.Length == 2)
                    {
                        // Commands are matched case-insensitively after trimming and stripping NUL
                        // characters, so "Resume\0|x" matches "resume".
                        var cmdflag = msgflag[0].ToLower().Trim().Replace("\0", "");

                        if (ResumeMsg != null && cmdflag.Equals("resume"))
                        {
                            ResumeMsg(mailmessage);
                        }
                        if (SuspendMsg != null && cmdflag.Equals("suspend"))
                        {
                            SuspendMsg(mailmessage);
                        }
                        if (GoBackStudyListMsg != null && cmdflag.Equals("gotostudylist"))
                        {
                            GoBackStudyListMsg(mailmessage);
                        }
                        if (GoBackNotShowStudyListMsg != null && cmdflag.Equals("closereadingpanel"))
                        {
                            GoBackNotShowStudyListMsg(mailmessage);
                        }
                        if (ECGWorkFlowMsg != null && cmdflag.Equals("ecgworkflow"))
                        {
                            ECGWorkFlowMsg(mailmessage);
                        }
                        if (cmdflag.Equals("gobackstudylist"))
                        {
                            ReturnToStudyListMsg?.Invoke(mailmessage);
                        }
                        if (cmdflag.Equals("gologoff"))
                        {
                            LogoffMsg?.Invoke(mailmessage);
                        }
                        if (cmdflag.Equals("setminstudylist"))
                        {
                            SetMinimizedStudyListMsg?.Invoke(mailmessage);
                        }
                        if (cmdflag.Equals("setrestorestudylist"))
                        {
                            SetRestoreStudyListMsg?.Invoke(mailmessage);
                        }
                        // The second field is lowercased before it is passed on, so
                        // "GoToListMRN|AB12" delivers "ab12".
                        if (cmdflag.Equals("gotoreportingsk") || cmdflag.Equals("gotoreportingmin"))
                        {
                            var parameter = msgflag[1].ToLower().Trim().Replace("\0", "");
                            GoToReportingMsgSK?.Invoke(parameter);
                        }
                        if (cmdflag.Equals("gotolistmrn"))
                        {
                            var parameter = msgflag[1].ToLower().Trim().Replace("\0", "");
                            ListStudiesByMRN?.Invoke(parameter);
                        }
                        if (cmdflag.Equals("login"))
                        {
                            LoginMsg?.Invoke();
                        }
                    }
                    else if (msgflag.Length == 3)
                    {
                        var cmdflag = msgflag[0].ToLower().Trim().Replace("\0", "");
                        var proid = msgflag[1].ToLower().Trim().Replace("\0", "");
                        var operatorid = msgflag[2].ToLower().Trim().Replace("\0", "");

                        // The third field names the operation; for example "P01|X9|GoToReporting"
                        // raises GoToReportingMsg("p01", "x9").
                        if (operatorid.Equals("gotoreporting") || operatorid.Equals("gotoreportingmin"))
                        {
                            GoToReportingMsg?.Invoke(cmdflag, proid);
                        }
                        else if (operatorid.Equals("gotolist_m_o"))
                        {
                            ListStudiesByMRN_OWNER?.Invoke(cmdflag, proid);
                        }

                    }
                    else if (msgflag.Length == 4)
                    {
                        var cmdflag = msgflag[0].ToLower().Trim().Replace("\0", "");
                        // The user, hash and server fields keep their case, unlike the command
                        // fields.
                        if (cmdflag.Equals("cloud"))
                        {
                            var user = msgflag[1].Trim().Replace("\0", "");
                            var pwdhash = msgflag[2].Trim().Replace("\0", "");
                            var server = msgflag[3].Trim().Replace("\0", "");
                            CloudMsg?.Invoke(user, pwdhash, server);
                        }
                    }
                    else if (msgflag.Length == 5)
                    {
                        // The second field is not passed on, and Smoothing is passed before
                        // Filter_LowHz; "SUID:7|on|x|in|5|2" gives MeasureMsg("7", "on", "in",
                        // "2", "5").
                        var Switch = msgflag[0].Trim().Replace("\0", "");
                        var Enter_Exit = msgflag[2].Trim().Replace("\0", "");
                        var Filter_LowHz = msgflag[3].Trim().Replace("\0", "");
                        var Smoothing = msgflag[4].Trim().Replace("\0", "");
                        MeasureMsg?.Invoke(suid, Switch, Enter_Exit, Smoothing, Filter_LowHz);
                    }
                    // Refreshes the size and count so the loop sees any message that arrived while
                    // this one was handled.
                    bRead = MailslotNative.GetMailslotInfo(hMailslot, IntPtr.Zero, out cbMessage, out cbRead, IntPtr.Zero);
                    if (!bRead)
                    {
                       
                      break;
                    }
                }
                Thread.EndCriticalRegion();
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort so the reader thread keeps polling instead of ending.
                Thread.ResetAbort();
            }
            catch (Exception)
            {
            }
            return bRead;
        }

        /// <summary>
        /// Writes the Text Message to the Mailslot if it is connected
        /// </summary>
        public bool WriteMailslot(string strMessage)
        {
            byte[] bMessage;

            // Characters outside ASCII are encoded as '?'.
            bMessage = Encoding.ASCII.GetBytes(strMessage);

           return WriteMailslot(bMessage);
        }

        public bool WriteMailslot(byte[] bMessage)
        {
            bool bWrote = false;
            int iWritten;

            if (!Connected())
            {
                return bWrote;
            }

             bWrote = MailslotNative.WriteFile(this.hMailslot_Send, bMessage, bMessage.Length, out iWritten, IntPtr.Zero);
            if (bWrote)
            {
                // A write that reports success but sends fewer bytes than the message holds still
                // counts as failure.
                if (bMessage.Length != iWritten)
                    return false;
                else
                    return true;
            }
            else
                return false;

        }

        //close send mail slot and signal the read thread to stop
        public void Close()
        {
            try
            {
                if (((int)this.hMailslot_Send) > 0)
                {
                    MailslotNative.CloseHandle(this.hMailslot_Send);
                }
                this.hMailslot_Send = IntPtr.Zero;
                int num = 0;
                // Retries signalling up to five times, 20 ms apart; the reader thread then closes
                // its own handle.
                while ((num < 5) && !this.shutDownThread.Set())
                {
                    num++;
                    Thread.Sleep(20);
                }
            }
            catch
            {
            }
        }
    }
}
