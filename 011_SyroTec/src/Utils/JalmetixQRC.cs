/*
 * Wraps a native client library, reached through P/Invoke, behind a managed connection object and
 * a set of static helpers. A login helper turns credentials into a Handle around a positive native
 * pointer. ValidatePqrHandle checks that Handle through a per-Handle timer kept in a shared list;
 * on failure it terminates and reconnects the connection, and it escalates first to a
 * lost-connection dialog and then to a simulated Logout click. ExecuteStatement opens a named data
 * source, runs one SQL statement under that source's lock, and closes the source again, leaving
 * the result for FreeExecuteStatement. GetStudyFiles copies the native study-file list into
 * managed headers and entries, which HasJSF, HasEKG and GetAnnotationFile then filter by object
 * type; the static _lockObject, the timer list and the flags in Settings.settings are shared by
 * all of these paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SyroTec.Utils {
    /// <summary>
    /// Static container for the helpers and nested types. The nested Handle class reads the private
    /// static qRCHandleTimers and _lockObject directly, which C# allows because nested types can
    /// see the enclosing class's private members.
    /// </summary>
    public static class JalmetixQRC {
        
        /// <summary>
        /// Owns one native connection pointer plus up to five data-source pointers, each paired
        /// with its own lock object. Logout sets the connection pointer to zero, and from then on
        /// Logout returns at once and GetHandle reports IntPtr.Zero.
        /// </summary>
        public class Handle {

            /// <summary>
            /// Static, so it is shared by every Handle instance. ExecuteStatement passes it the raw
            /// SQL text only for the prdatabase data source, before the statement runs, and skips
            /// the call when no callback is assigned.
            /// </summary>
            public static Action<string> loggerCallback;
            /// <summary>
            /// Native connection pointer passed as the first argument of every library call made
            /// through this Handle. Logout sets it to IntPtr.Zero, and GetQRCHandle also zeroes it
            /// when the account-type check throws.
            /// </summary>
            internal IntPtr handle;
            /// <summary>
            /// Counter read by ValidatePqrHandle after its reconnect loop: at 10 or more the user
            /// is asked whether to continue. ValidatePqrHandle resets it to 0 after a yes answer,
            /// and also when the dashboard becomes blocked in the middle of a retry.
            /// </summary>
            internal int ReConnectTimes;

            /// <summary>
            /// Data-source pointer for the vpdemo DSN, where zero means not open. ExecuteStatement
            /// reads and writes it while holding the paired lock below, and Logout closes and
            /// clears it.
            /// </summary>
            private IntPtr dbHandle_vpDemo = IntPtr.Zero;
            /// <summary>
            /// Lock that guards dbHandle_vpDemo. The four DSN pointers below follow the same
            /// pointer-plus-lock pattern, so statements on different data sources never wait for
            /// each other's locks.
            /// </summary>
            private object dbHandle_vpDemo_LockObj = new object();

            /// <summary>
            /// Pointer for the prdatabase DSN; the library opens this source under the name
            /// PrDatabase.
            /// </summary>
            private IntPtr dbHandle_PatientData = IntPtr.Zero;
            private object dbHandle_PatientData_LockObj = new object();

            /// <summary>
            /// Pointer for the acctmgr DSN. The name passed to the library on open is AcctData, not
            /// the switch key.
            /// </summary>
            private IntPtr dbHandle_AcctMgr = IntPtr.Zero;
            private object dbHandle_AcctMgr_LockObj = new object();

            /// <summary>
            /// Pointer for the audit DSN, which the library opens as AuditTrail.
            /// </summary>
            private IntPtr dbHandle_Audit = IntPtr.Zero;
            private object dbHandle_Audit_LockObj = new object();

            /// <summary>
            /// Pointer for the outcomes DSN, which the library opens as OutComes.
            /// </summary>
            private IntPtr dbHandle_Outcomes = IntPtr.Zero;
            private object dbHandle_Outcomes_LockObj = new object();

            /// <summary>
            /// Wraps a pointer that is already connected. In this file a Handle is built only after
            /// the pointer has been checked to be non-zero and positive. ReConnectTimes starts at
            /// 0, and no data source is opened until the first ExecuteStatement.
            /// </summary>
            public Handle(IntPtr hdl) {
                this.handle = hdl;
                this.ReConnectTimes = 0;
            }


            /// <summary>
            /// Runs one SQL statement against the named data source and returns the library's
            /// result pointer, which the caller releases with FreeExecuteStatement. The DSN key is
            /// compared after ToLower, so VPDEMO and vpDemo both select the vpdemo case. The
            /// per-DSN lock is taken with Monitor.Enter and held until the outer finally, so
            /// concurrent statements on the same source run one at a time. The native call fills
            /// error, nrecs and size; after an exception the result is zero and error is -1.
            /// </summary>
            public IntPtr ExecuteStatement(String sql, ref int error, ref int nrecs, ref int size, String openDataSource_dsn) {
                IntPtr ret = IntPtr.Zero;
                IntPtr link = IntPtr.Zero;
                // Holds the lock object of the chosen DSN so the outer finally can release it. It
                // is still null if the switch throws before any Enter.
                object lockObj = null;
                // Monitor.Enter sets this to true only once the lock is actually held, which lets
                // the outer finally release exactly what was acquired.
                bool lockTaken = false;
                try {
                // A null DSN throws NullReferenceException here, and an unknown DSN throws at the
                // default case. Both happen before any lock is taken, so lockTaken is still false
                // and the finally leaves every monitor alone.
                switch (openDataSource_dsn.ToLower()) {
                    case "vpdemo":
                        lockObj = dbHandle_vpDemo_LockObj;
                        System.Threading.Monitor.Enter(lockObj, ref lockTaken);
                        {
                            // The data source is opened only when the cached pointer is zero. The
                            // finally further down closes the link and resets this field after
                            // every statement, so each call reaches this branch again and opens
                            // the source anew.
                            if (dbHandle_vpDemo == IntPtr.Zero) {
                                dbHandle_vpDemo = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "vpDemo");
                            }
                        }
                        // Read while the DSN lock is held, so link is the pointer that was just
                        // opened or kept for this DSN.
                        link = dbHandle_vpDemo;
                        lockObj = dbHandle_vpDemo_LockObj;
                        break;
                    case "prdatabase":
                        lockObj = dbHandle_PatientData_LockObj;
                        System.Threading.Monitor.Enter(lockObj, ref lockTaken);
                        {
                            if (dbHandle_PatientData == IntPtr.Zero)
                                dbHandle_PatientData = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "PrDatabase");
                        }
                        link = dbHandle_PatientData;
                        lockObj = dbHandle_PatientData_LockObj;
                        // The logger receives the raw SQL before execution, and only for this DSN.
                        // The callback runs while the PatientData lock is held, so a slow logger
                        // delays every other statement on this source.
                        if (loggerCallback != null)
                            loggerCallback(sql);
                        break;
                    case "acctmgr":
                        lockObj = dbHandle_AcctMgr_LockObj;
                        System.Threading.Monitor.Enter(lockObj, ref lockTaken);
                        {
                            if (dbHandle_AcctMgr == IntPtr.Zero)
                                dbHandle_AcctMgr = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AcctData");
                        }
                        link = dbHandle_AcctMgr;
                        lockObj = dbHandle_AcctMgr_LockObj;
                        break;
                    case "audit":
                        lockObj = dbHandle_Audit_LockObj;
                        System.Threading.Monitor.Enter(lockObj, ref lockTaken);
                        {
                            if (dbHandle_Audit == IntPtr.Zero)
                                dbHandle_Audit = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AuditTrail");
                        }
                        link = dbHandle_Audit;
                        lockObj = dbHandle_Audit_LockObj;
                        break;
                    case "outcomes":
                        lockObj = dbHandle_Outcomes_LockObj;
                        System.Threading.Monitor.Enter(lockObj, ref lockTaken);
                        {
                            if (dbHandle_Outcomes == IntPtr.Zero)
                                dbHandle_Outcomes = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "OutComes");
                        }
                        link = dbHandle_Outcomes;
                        lockObj = dbHandle_Outcomes_LockObj;
                        break;
                    default:
                        // Thrown inside the try, so the outer finally runs with lockTaken still
                        // false and releases no monitor.
                        throw new Exception("Unknown DSN: " + openDataSource_dsn);
                }                

                // Monitor locks are reentrant, so the same thread takes this second hold on the
                // lock acquired by Monitor.Enter without blocking. The lock statement releases
                // this nested hold at its end, and the outer finally releases the first.
                lock (lockObj) {
                    try {
                        // handle is the connection and link is the data source. The native call
                        // writes the error code, the record count and the data size back through
                        // the ref parameters.
                        ret = ExternFunctions.pqr_smgdb_ExecuteStatement(handle, link, sql, ref error, ref nrecs, ref size);
                    } catch {
                        // Any managed exception from the call, including a marshaling exception,
                        // becomes a zero result and error -1. The caller therefore sees a plain
                        // failure code instead of an exception.
                        ret = IntPtr.Zero;
                        error = -1;
                        // The dialog is posted to the UI thread and closes itself after three
                        // seconds, so neither this thread nor the UI thread waits for it.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () => {
                            Common.frmDialog f = new Common.frmDialog("DB Re-Initializing...", true);
                            f.ShowEx();
                            await System.Threading.Tasks.Task.Delay(3000);
                            f.Close();
                        }));

                    } finally {
                        // Runs on both success and failure. It closes the data source and clears
                        // the cached pointer, so no open link outlives the statement, while the
                        // result pointer in ret is left for the caller to free.
                        ExternFunctions.pqr_smgdb_CloseDataSource(handle, link);

                        // Finds the cached field that held this link by comparing pointer values.
                        // Because this is an else-if chain, at most one field is reset to zero,
                        // and that makes the next call for the DSN reopen the source.
                        if (link == dbHandle_vpDemo) {
                            dbHandle_vpDemo = IntPtr.Zero;
                        } else if (link == dbHandle_PatientData) {
                            dbHandle_PatientData = IntPtr.Zero;
                        } else if (link == dbHandle_AcctMgr) {
                            dbHandle_AcctMgr = IntPtr.Zero;
                        } else if (link == dbHandle_Audit) {
                            dbHandle_Audit = IntPtr.Zero;
                        } else if (link == dbHandle_Outcomes) {
                            dbHandle_Outcomes = IntPtr.Zero;
                        }
                        link = IntPtr.Zero;
                    }

                    if (error < 0) {
                        if (link != IntPtr.Zero) {
                            ExternFunctions.pqr_smgdb_CloseDataSource(handle, link);
                            if (link == dbHandle_vpDemo) {
                                dbHandle_vpDemo = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "vpDemo");
                            } else if (link == dbHandle_PatientData) {
                                dbHandle_PatientData = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "PrDatabase");
                            } else if (link == dbHandle_AcctMgr) {
                                dbHandle_AcctMgr = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AcctData");
                            } else if (link == dbHandle_Audit) {
                                dbHandle_Audit = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "AuditTrail");
                            } else if (link == dbHandle_Outcomes) {
                                dbHandle_Outcomes = ExternFunctions.pqr_smgdb_OpenDataSource(handle, "OutComes");
                            }
                        }
                    }
                }
                } finally {
                    // Monitor.Exit throws SynchronizationLockException when the calling thread
                    // does not hold the lock, so the exit runs only when lockTaken shows that
                    // Enter succeeded.
                    if (lockTaken) System.Threading.Monitor.Exit(lockObj);
                }
                // ret is zero after an exception; otherwise it is whatever pointer the library
                // returned for the statement.
                return ret;
            }

            /// <summary>
            /// Releases a result returned by ExecuteStatement. Zero and -1 are skipped, so passing
            /// the zero returned after a failed statement does nothing. It locks the class-wide
            /// _lockObject, not the per-DSN lock that was held while the statement ran.
            /// </summary>
            public void FreeExecuteStatement(IntPtr result) {
                lock (_lockObject) {
                    if (result != INVALID_HANDLE_VALUE && result != IntPtr.Zero) {
                        ExternFunctions.pqr_smgdb_FreeExecuteStatement(result);
                    }
                }
            }

            /// <summary>
            /// Ends this connection and removes its validation timer from the shared list. With
            /// isClean true, each open data source is closed before pqr_Disconnect. With false,
            /// pqr_TerminateConnection cuts the connection and the data-source pointers are simply
            /// cleared. Either way handle ends up zero, so a second call returns at the first
            /// check.
            /// </summary>
            public void Logout(bool isClean = true) {
                if (this.handle == IntPtr.Zero || this.handle == INVALID_HANDLE_VALUE) {
                    return;
                }
                lock (_lockObject) {
                    // Matches by reference, so only the timer built for this exact Handle instance
                    // is removed. ValidatePqrHandle creates a new timer the next time it sees this
                    // Handle.
                    var existingTimer = qRCHandleTimers.FirstOrDefault(t => t.handle == this);

                    if (existingTimer != null) {
                        qRCHandleTimers.Remove(existingTimer);
                    }

                    if (isClean) {
                        // The data sources are closed one after another, each field is cleared,
                        // and the finally below still attempts the disconnect if one of these
                        // close calls throws.
                        try {
                            if (dbHandle_vpDemo != IntPtr.Zero) {
                                ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_vpDemo);
                            }
                            dbHandle_vpDemo = IntPtr.Zero;

                            if (dbHandle_PatientData != IntPtr.Zero) {
                                ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_PatientData);
                            }
                            dbHandle_PatientData = IntPtr.Zero;

                            if (dbHandle_Audit != IntPtr.Zero) {
                                ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_Audit);
                            }
                            dbHandle_Audit = IntPtr.Zero;

                            if (dbHandle_AcctMgr != IntPtr.Zero) {
                                ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_AcctMgr);
                            }
                            dbHandle_AcctMgr = IntPtr.Zero;

                            if (dbHandle_Outcomes != IntPtr.Zero) {
                                ExternFunctions.pqr_smgdb_CloseDataSource(handle, dbHandle_Outcomes);
                            }
                            dbHandle_Outcomes = IntPtr.Zero;
                        } finally {
                            try {
                                // The check skips negative values such as -1.
                                if (handle != IntPtr.Zero && handle.ToInt64() > 0) {
                                    ExternFunctions.pqr_Disconnect(handle);
                                }
                            } finally {
                                // handle is cleared even when pqr_Disconnect throws, which keeps
                                // the early return at the top of Logout effective for later calls.
                                handle = IntPtr.Zero;
                            }
                        }

                    } else {
                        try {
                            // ValidatePqrHandle takes this path after a failed check, and
                            // GetQRCHandle takes it after a failed account check. On this path the
                            // data sources are not closed one by one; their pointers are only
                            // forgotten in the finally.
                            ExternFunctions.pqr_TerminateConnection(handle);
                        } finally {
                            handle = IntPtr.Zero;
                            dbHandle_vpDemo = IntPtr.Zero;
                            dbHandle_PatientData = IntPtr.Zero;
                            dbHandle_Audit = IntPtr.Zero;
                            dbHandle_AcctMgr = IntPtr.Zero;
                            dbHandle_Outcomes = IntPtr.Zero;
                        }
                    }
                }
            }


            /// <summary>
            /// Raw pointer for library calls; it is IntPtr.Zero after Logout.
            /// </summary>
            public IntPtr GetHandle {
                get {
                    return handle;
                }
            }

            /// <summary>
            /// Sentinel value -1 compared against returned pointers. Because it is static, every
            /// Handle shares it and it can be used before any login.
            /// </summary>
            public static IntPtr INVALID_HANDLE_VALUE { get; } = new IntPtr(-1);

        }
        /// <summary>
        /// Win32 message value for WM_CLOSE, for use with the SendMessage and PostMessage
        /// declarations below.
        /// </summary>
        public const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Win32 message value for WM_DESTROY.
        /// </summary>
        public const uint WM_DESTROY = 0x0002;
        /// <summary>
        /// ShowWindow command value that restores a minimized or maximized window to its normal
        /// size and position.
        /// </summary>
        public const uint SW_RESTORE = 9;



        #region "MethodsInDLL"

        /// <summary>
        /// Connects using the password placed in a 400-byte token buffer, and returns a Handle, or
        /// null after retries failed attempts or any exception. After each attempt the buffer is
        /// decoded and cut at the first NUL to form feedback, so any text the library writes into
        /// the buffer reaches the caller. Each failed attempt sleeps one second, the last one
        /// included, so retries = 3 with no success waits at least 3 seconds.
        /// </summary>
        public static Handle LoginWithFeedback(string username, string password, string JalmetixServerURL, int JalmetixServerPort, ref string feedback, uint dwFlags, int retries = 1) {
            feedback = string.Empty;
            try {
                IntPtr handle = IntPtr.Zero;
                // The buffer starts zero-filled, so the password stays NUL-terminated as long as
                // it encodes to fewer than 400 bytes. A longer password makes CopyTo throw
                // ArgumentException; the catch then appends that message to feedback and the
                // method returns null.
                byte[] pcodeBuffer = new byte[400];
                // Encoding.Default depends on the runtime and the system settings, so the bytes
                // sent for non-ASCII characters can differ from one machine to another.
                Encoding.Default.GetBytes(password).CopyTo(pcodeBuffer, 0);
                for (int i = 0; i < retries; i++) {
                    // The port is cast to ushort without a range check, so a value above 65535
                    // wraps; for example, 70000 becomes 4464.
                    handle = ExternFunctions.pqr_PowerListConnectEx(JalmetixServerURL, (ushort)JalmetixServerPort, username, pcodeBuffer, 1);
                    // ConvertBytesToString decodes all 400 bytes, so the string carries trailing
                    // NUL characters that the cut below removes. A buffer holding OK decodes to OK
                    // followed by 398 NULs, and the cut leaves OK.
                    feedback = ConvertBytesToString(pcodeBuffer);
                    var endPos = feedback.IndexOf('\0');
                    if (endPos >= 0) {
                        feedback = feedback.Substring(0, endPos);
                    }
                    // A valid handle must be non-zero, not -1, and positive.
                    if (handle != IntPtr.Zero && handle != Handle.INVALID_HANDLE_VALUE && handle.ToInt64() > 0) {
                        return new Handle(handle);
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            } catch (Exception ex) {
                if (string.IsNullOrEmpty(feedback)) {
                    feedback = "";
                }
                feedback = feedback + Environment.NewLine + ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Decodes a byte array with StreamReader, which honours a byte-order mark and otherwise
        /// reads UTF-8, and returns the whole content including any NUL bytes. The array is locked
        /// during the read. A failure is retried once in the catch without the lock, and a second
        /// failure propagates; a null array therefore ends in ArgumentNullException for the caller.
        /// </summary>
        public static string ConvertBytesToString(byte[] bytes) {
            string ret = string.Empty;
            try {
                lock (bytes) {
                    using (System.IO.MemoryStream fileStream = new System.IO.MemoryStream(bytes)) {
                        fileStream.Position = 0;
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(fileStream)) {
                            ret = sr.ReadToEnd();
                            sr.Close();
                        }
                        fileStream.Close();
                    }
                }
            } catch (Exception) {
                using (System.IO.MemoryStream fileStream = new System.IO.MemoryStream(bytes)) {
                    fileStream.Position = 0;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fileStream)) {
                        ret = sr.ReadToEnd();
                        sr.Close();
                    }
                    fileStream.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Logs in with a plain password. Any failure, including an exception, returns null. A
        /// negative pointer value is treated as failure.
        /// </summary>
        public static Handle LoginWithUP(string username, string password, string JalmetixServerURL, int JalmetixServerPort) {
            try {
                // Makes a single attempt with no retry, and casts the port to ushort just as
                // LoginWithFeedback does.
                IntPtr ret = ExternFunctions.pqr_SystemConnectAltLogin(JalmetixServerURL, (ushort)JalmetixServerPort, username, password);
                if (ret != IntPtr.Zero && ret.ToInt64() > 0) {
                    return new Handle(ret);
                }
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// One timer per Handle, looked up by reference. The list is used under _lockObject in
        /// ValidatePqrHandle and in Logout.
        /// </summary>
        static List<QRCHandleTimer> qRCHandleTimers = new List<QRCHandleTimer>();

        /// <summary>
        /// Shared monitor for the timer list and for native login, logout, free and account-type
        /// calls. Handle methods and the static helpers all lock this same object. Because monitors
        /// are reentrant, GetQRCHandle can call Logout while it already holds this lock.
        /// </summary>
        public static object _lockObject = new object();

        /// <summary>
        /// Extension method that returns true when the Handle is usable, reconnecting it if needed.
        /// The per-Handle timer decides validity. On failure the connection is terminated and
        /// Connect is tried up to retries times, 3 seconds apart. If ReConnectTimes has then
        /// reached 10, a modal dialog asks whether to continue, and a no answer raises the Logout
        /// button's click. IsHandleOut and IsBlockDashboard in Settings.settings are written along
        /// the way, and other callers read them.
        /// </summary>
        public static bool ValidatePqrHandle(this Handle handle, BackgroundWorker worker = null, uint retries = 10) {
            // While IsBlockDashboard is true, every call returns false at once. The flag is set
            // while the lost-connection dialog is pending, so other threads stop validating until
            // the user answers.
            if (handle == null || SyroTec.Settings.settings.IsBlockDashboard) return false;
            if (worker != null && worker.CancellationPending) return false;
            // No reconnect is tried during logout: with retries at 0, the method returns right
            // after a failed check.
            if (SyroTec.Settings.settings.InLogout)
                retries = 0;
            QRCHandleTimer qRCHandleTimer;
            // The lookup and the insert run under _lockObject, so two threads validating the same
            // Handle share one timer instead of adding two.
            lock (_lockObject) {
                qRCHandleTimer = qRCHandleTimers.FirstOrDefault(t => t.handle != null && t.handle == handle);
                if (qRCHandleTimer == null) {
                    qRCHandleTimer = new QRCHandleTimer(handle);
                    qRCHandleTimers.Add(qRCHandleTimer);
                }
            }
            // A passing check clears both flags, which also lifts any block left by an earlier
            // failed run.
            if (qRCHandleTimer.Validate()) {
                Settings.settings.IsBlockDashboard = false;
                Settings.settings.IsHandleOut = false;
                return true;
            }
            // A failed check terminates the native connection and zeroes its pointers before any
            // reconnect. Logout also removes the matching list entry, but the local timer
            // reference stays in use for the rest of this method.
            qRCHandleTimer.handle.Logout(false);

            // With retries at 0 the caller gets false right after the termination above.
            // IsHandleOut is raised only when a logout is in progress.
            if (retries == 0) {
                if (SyroTec.Settings.settings.InLogout) {
                    Settings.settings.IsHandleOut = true;
                }

                return false;
            }



            // Only a multi-attempt reconnect of one of the two Handles held in Settings.settings
            // marks the session as out before retrying. GetQRCHandle returns null for as long as
            // this flag stays set.
            if (retries > 1) {
                if (handle == Settings.settings.Hhandle || handle == Settings.settings.Hhandle_Query) {
                    Settings.settings.IsHandleOut = true;
                }
            }

            // Empty on the first pass. It is set to LockOK after the user agrees to keep
            // reconnecting, and from then on each pass starts the flashing message immediately
            // instead of on the fourth attempt.
            string pwd = "";
            while (true) {
                if (!string.IsNullOrEmpty(pwd)) {
                    qRCHandleTimer.StartFlashMsg();
                }
                // With the default of 10 retries and no success, the status text runs from
                // Connecting 1/10 to Connecting 10/10 and the flashing message starts on attempt
                // 4. Each failure is followed by a 3-second sleep, so the loop takes 30 seconds
                // plus the time spent in Connect.
                for (int i = 0; i < retries; i++) {
                    if (string.IsNullOrEmpty(pwd) && i == 3) {
                        qRCHandleTimer.StartFlashMsg();
                    }
                    if (retries > 1) {
                        qRCHandleTimer.text = string.Format("Connecting {0}/{1}", i + 1, retries);
                    }
                    // Checked on every attempt, so a dialog raised by another thread also stops
                    // this loop. The counter is reset and the method returns false without
                    // touching IsHandleOut.
                    if (SyroTec.Settings.settings.IsBlockDashboard) {
                        qRCHandleTimer.handle.ReConnectTimes = 0;
                        qRCHandleTimer.StopFlashMsg();
                        return false;
                    }

                    // A successful Connect leaves the loop without the 3-second wait. The
                    // ReConnectTimes check below runs whether or not Connect succeeded.
                    if (qRCHandleTimer.Connect()) break;
                    if (worker != null && worker.CancellationPending) {
                        qRCHandleTimer.StopFlashMsg();
                        return false;
                    }
                    // Yield lets other ready threads run before the fixed 3-second pause. If this
                    // method runs on the UI thread, these sleeps block it.
                    System.Threading.Thread.Yield();
                    System.Threading.Thread.Sleep(3000);
                }

                qRCHandleTimer.StopFlashMsg();

                // This method only resets ReConnectTimes. Once the counter stands at 10 or more,
                // the user decides whether reconnecting continues.
                if (qRCHandleTimer.handle.ReConnectTimes >= 10) {
                    // The dashboard is blocked before the question is shown, so while it is on
                    // screen concurrent ValidatePqrHandle calls return false and GetQRCHandle
                    // returns null.
                    Settings.settings.IsBlockDashboard = true;
                    bool clearLock = false;
                    // Dispatcher.Invoke runs the dialog on the UI thread and blocks the calling
                    // thread until ShowDialog returns, so clearLock is set before it is read.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                        Common.frmDialog f = new Common.frmDialog(Common.Functions.GetString("resLostConnection"), "", false, false, true, "Yes", "No", "");
                        f.Topmost = true;
                        f.ShowInTaskbar = true;
                        f.Title = Common.Functions.GetString("resLostConnectionDialogTitle");
                        f.ShowDialog();
                        clearLock = f.IsOK;
                    }));
                    // A no answer leaves IsBlockDashboard true and falls through to the Logout
                    // click after the loop.
                    if (!clearLock) {
                        break;
                    }
                } else {
                    // When fewer than 10 reconnects have been counted, the session flag mirrors
                    // the timer's bValidate and that value is returned, even if the loop ran out
                    // of attempts.
                    Settings.settings.IsHandleOut = !qRCHandleTimer.bValidate;
                    return qRCHandleTimer.bValidate;
                }
                // A yes answer restarts the whole retry loop with the counter at zero and the
                // dashboard block lifted.
                pwd = "LockOK";
                qRCHandleTimer.handle.ReConnectTimes = 0;
                Settings.settings.IsBlockDashboard = false;
                Settings.settings.LockingStudy.Clear(); //recreate will lose the locking, so unlock now
            }


            // Reached only after the user declines. It prefers an open frmReadingPanel window and
            // falls back to the main window, then presses that window's Logout toggle button
            // through a routed Click event.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                System.Windows.Window window = null;
                try {
                    if (System.Windows.Application.Current.MainWindow != null) {
                        foreach (var v in System.Windows.Application.Current.Windows) {
                            // Matched by the runtime type's simple name only, so any window class
                            // with exactly this name qualifies.
                            if (v.GetType().Name == "frmReadingPanel") {
                                window = (System.Windows.Window)v;
                                break;
                            }
                        }

                        if (window == null) {
                            window = System.Windows.Application.Current.MainWindow;
                        }
                    }

                    // A minimized window, or no window at all, skips the click.
                    if (window != null && window.WindowState != System.Windows.WindowState.Minimized) {
                        var dashBoardBarControl = Common.Functions.GetControl(window, null, "dashBoardBarControl");
                        if (dashBoardBarControl != null) {
                            var btnLogout = (System.Windows.Controls.Primitives.ToggleButton)Common.Functions.GetControl(dashBoardBarControl, "btnLogout", "ToggleButton");
                            if (btnLogout != null) {
                                // RaiseEvent fires the Click routed event and runs its handlers.
                                // Unlike a real press, it does not flip the toggle button's
                                // IsChecked state.
                                btnLogout.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                            }
                        }
                    }
                } catch {
                }
            }));

            // bValidate is whatever the timer last recorded, and IsHandleOut is set to its inverse
            // before returning.
            Settings.settings.IsHandleOut = !qRCHandleTimer.bValidate;
            return qRCHandleTimer.bValidate;
        }


        /// <summary>
        /// Logs in with the credentials stored in Settings.settings and returns a Handle whose
        /// account type is positive, or null. Each attempt calls LoginWithFeedback once under
        /// _lockObject and then checks pqr_GetAccountType, and a failed attempt waits 3 seconds
        /// before the next one. With the default 2 retries and every login failing, the waits total
        /// 8 seconds: 1 second inside LoginWithFeedback plus 3 seconds here, per attempt. feedback
        /// holds the text from the last login.
        /// </summary>
        public static Handle GetQRCHandle(ref string feedback, uint retries = 2, BackgroundWorker worker = null) {

            // Returns before feedback is cleared, so the caller's string keeps its previous value
            // when the session is already marked out or blocked.
            if (Settings.settings.IsHandleOut || Settings.settings.IsBlockDashboard) return null;
            feedback = string.Empty;
            int interval = 3000;
            for (int i = 0; i < retries; i++) {
                if (worker != null && worker.CancellationPending) {
                    return null;
                }
                Handle pqrHandle = null;

                lock (_lockObject) {
                    // The flag value 5 and a single inner retry are fixed here; the surrounding
                    // loop in this method supplies the retries.
                    pqrHandle = LoginWithFeedback(Settings.settings.UserName, Settings.settings.PassWord, Settings.settings.PicomServerURL, Settings.settings.PicomServerPort, ref feedback, 5, 1);
                }
                if (pqrHandle != null && pqrHandle.GetHandle != Settings.settings.INVALID_HANDLE_VALUE) {
                    // A cancellation that arrives during login still ends with a clean logout, so
                    // the new connection is not left open.
                    if (worker != null && worker.CancellationPending) {
                        pqrHandle.Logout();
                        pqrHandle = null;
                        return null;
                    }
                    lock (_lockObject) {
                        bool isSuccess = false;
                        try {
                            // A positive account type counts as a working session. Zero, a
                            // negative value or an exception counts as failure.
                            isSuccess = ExternFunctions.pqr_GetAccountType(pqrHandle.GetHandle) > 0;
                        } catch {
                            // Zeroing the pointer first makes the Logout(false) below return at
                            // its first check, so no further native call is made on the connection
                            // that just threw.
                            pqrHandle.handle = IntPtr.Zero;
                            isSuccess = false;
                        }
                        if (isSuccess) {
                            return pqrHandle;
                        } else {
                            pqrHandle.Logout(false);
                            pqrHandle = null;
                        }
                    }

                }
                // Reached after every failed attempt, the last one included, before the method
                // returns null.
                System.Threading.Thread.Sleep(interval);
            }
            return null;
        }


        /// <summary>
        /// Lists the files of one study and returns them as managed headers with their entries. It
        /// returns null when owner or studyUID is empty, or when the Handle fails
        /// ValidatePqrHandle. The library returns an array of numObjects pointers, and each pointer
        /// leads to a header followed directly by dwNumEntries entries. A study with zero objects
        /// still yields a non-null, empty StudyFiles, and the native list is handed back through
        /// pqr_FreeStudyList before a normal return.
        /// </summary>
        public static StudyFiles GetStudyFiles(Handle handle, string owner, string studyUID, DateTime studyDate) {
            StudyFiles studyFiles = null;
            int studyDt = 0;
            if (string.IsNullOrEmpty(owner)
                    || string.IsNullOrEmpty(studyUID)
                    || Int32.TryParse(studyDate.ToString("yyyyMMdd"), out studyDt) == false) {
                return studyFiles;
            }
            // Uses the default 10 retries, so a dead connection can hold this call for about 30
            // seconds, or until the user answers the lost-connection dialog.
            if (!ValidatePqrHandle(handle)) {
                return studyFiles;
            }
            int numObjects = 0;
            IntPtr studyIntPtr = ExternFunctions.pqr_ListStudyFiles(handle.GetHandle, owner, studyUID, studyDt, ref numObjects);
            // A count of exactly 4444 raises OfflineDataException instead of being read as an
            // object count.
            if (numObjects == 4444) {
                throw new OfflineDataException();
            }
            studyFiles = new StudyFiles();
            if (numObjects > 0) {
                IntPtr[] intPtrArray = new IntPtr[numObjects];

                // Copies numObjects pointer values, one per study object, out of native memory
                // into a managed array.
                Marshal.Copy(studyIntPtr, intPtrArray, 0, numObjects);

                // Entries use default sequential layout with ANSI strings, which gives 264 bytes
                // each. The header uses Pack = 1 and comes to 1300 bytes, with its bool counted as
                // a 4-byte BOOL.
                int sizeObjectEntry = Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTENTRY));

                // Two scratch buffers are allocated once and reused for every header and entry.
                // Each is copied into and then converted with PtrToStructure, which builds a new
                // managed value, so the buffer can be overwritten on the next pass.
                IntPtr dataHeader = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)));
                IntPtr dataEntry = Marshal.AllocHGlobal(sizeObjectEntry);
                for (int index = 0; index < numObjects; index++) {
                    var current = intPtrArray[index];
                    // Only the header is copied here; its dwNumEntries then drives the inner loop.
                    ExternFunctions.CopyMemory(dataHeader, current, Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)));
                    Structs.calvavexPIF_OBJECTHEADER header = (Structs.calvavexPIF_OBJECTHEADER)Marshal.PtrToStructure(dataHeader, typeof(Structs.calvavexPIF_OBJECTHEADER));
                    PifObject pifObject = new PifObject();
                    pifObject.Header = header;
                    studyFiles.pifObj.Add(pifObject);
                    for (int index2 = 0; index2 < header.dwNumEntries; index2++) {
                        // Entry k starts at current + header size + k * entry size. With 1300 and
                        // 264, entry 2 begins 1300 + 528 = 1828 bytes after the start of its
                        // object.
                        ExternFunctions.CopyMemory(dataEntry, current + Marshal.SizeOf(typeof(Structs.calvavexPIF_OBJECTHEADER)) + sizeObjectEntry * index2, sizeObjectEntry);
                        Structs.calvavexPIF_OBJECTENTRY entry = (Structs.calvavexPIF_OBJECTENTRY)Marshal.PtrToStructure(dataEntry, typeof(Structs.calvavexPIF_OBJECTENTRY));
                        pifObject.Entries.Add(entry);
                    }
                }

                // The scratch buffers are freed once all objects are read; the PifObject values
                // already hold managed copies.
                Marshal.FreeHGlobal(dataEntry);
                Marshal.FreeHGlobal(dataHeader);
            }

            // Called even when numObjects is zero, so the pointer the library returned is handed
            // back in that case as well.
            ExternFunctions.pqr_FreeStudyList(studyIntPtr);
            return studyFiles;
        }

        /// <summary>
        /// True when any study object has type 6. A null list or an empty list gives false.
        /// </summary>
        public static bool HasJSF(StudyFiles studyFiles) {
            if (studyFiles == null || studyFiles.pifObj.Count == 0) {
                return false;
            }
            return studyFiles.pifObj.Any(p => p.Header.dwObjectType == 6);
        }

        /// <summary>
        /// True when any study object has type 17. A null list or an empty list gives false.
        /// </summary>
        public static bool HasEKG(StudyFiles studyFiles) {
            if (studyFiles == null || studyFiles.pifObj.Count == 0) {
                return false;
            }
            return studyFiles.pifObj.Any(p => p.Header.dwObjectType == 17);
        }

        /// <summary>
        /// Collects every file name ending in .ant from objects of type 10 and joins the names with
        /// +. The suffix check ignores case under the current culture, so a.ant and b.ANT give
        /// a.ant+b.ANT, and entries with an empty name are skipped. If nothing matches, the result
        /// is NoFileName.ANT, but a null or empty list returns null instead.
        /// </summary>
        public static string GetAnnotationFile(StudyFiles studyFiles) {
            string result = null;
            if (studyFiles == null || studyFiles.pifObj.Count == 0) {
                return result;
            }

            foreach (var p in studyFiles.pifObj.Where(p => p.Header.dwObjectType == 10)) {
                foreach (Structs.calvavexPIF_OBJECTENTRY entry in p.Entries) {
                    if (string.IsNullOrEmpty(entry.szFileName)) {
                        continue;
                    }
                    if (entry.szFileName.EndsWith(".ant", StringComparison.CurrentCultureIgnoreCase)) {
                        if (string.IsNullOrEmpty(result)) {
                            result = entry.szFileName;
                        } else {
                            result = result + "+" + entry.szFileName;
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(result)) {
                result = "NoFileName.ANT";
            }
            return result;
        }
        #region PQR Functions ExternFunctions

        /// <summary>
        /// P/Invoke declarations for the native libraries and a few Win32 functions. Without a
        /// CharSet setting, string parameters are marshaled as ANSI char pointers. Most calls take
        /// the connection pointer from Handle.GetHandle as their first argument; a few take only a
        /// host and port or plain strings.
        /// </summary>
        public static class ExternFunctions {

            /// <summary>
            /// Byte arrays are blittable, so they are pinned and passed as pointers, and any bytes
            /// the library writes into them are visible to the caller after the call.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PowerListCreds")]
            public static extern bool pqr_PowerListCreds(byte[] username, byte[] password, bool bSet);

            /// <summary>
            /// No EntryPoint is given, so the method name itself is the export looked up in the
            /// DLL.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_SystemConnectAltLogin(string server, ushort port, string loginName, string password);

            /// <summary>
            /// lptoken is the buffer that LoginWithFeedback fills with the password and reads back
            /// afterwards. As a pinned byte array, any bytes the library writes there are visible
            /// on return.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PowerListConnectEx")]
            public static extern IntPtr pqr_PowerListConnectEx(string lpserver, ushort port, string lploginname, byte[] lptoken, uint dwflags);

            /// <summary>
            /// Used by Logout for a clean disconnect after the data sources have been closed.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_Disconnect")]
            public static extern void pqr_Disconnect(IntPtr handle);

            /// <summary>
            /// Used by Logout(false) to cut the connection without closing the data sources first.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_TerminateConnection")]
            public static extern void pqr_TerminateConnection(IntPtr handle);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SamlIdpTriggerLogin")]
            public static extern int pqr_SamlIdpTriggerLogin(string pcJalmetixHost, int iJalmetixPort, string pcEmail, string pcLoginToken);

            /// <summary>
            /// Returns a native array of per-object pointers and reports its length through
            /// numobjects. GetStudyFiles reads the array and hands it back through
            /// pqr_FreeStudyList.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ListStudyFiles")]
            public static extern IntPtr pqr_ListStudyFiles(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects);

            /// <summary>
            /// The three IntPtr arguments are passed as raw addresses, so the caller must supply
            /// native memory for anything the library writes there.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ListStudyFilesWithTimes")]
            public static extern IntPtr pqr_ListStudyFilesWithTimes(IntPtr handle, string owner, string instanceuid, int studydate, ref int numobjects, IntPtr createdTime, IntPtr modifiedTime, IntPtr accessedTime);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_FreeStudyList")]
            public static extern int pqr_FreeStudyList(IntPtr pobject);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_DeleteStudy")]
            public static extern int pqr_smgdb_DeleteStudy(IntPtr handle, string szOwner, string szStudyIUID);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DeleteStudyObject")]
            public static extern int pqr_DeleteStudyObject(IntPtr handle, string lpowner, string lpinstanceuid, int istudydate, string lpobjectid);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DeleteStudySubObject")]
            public static extern int pqr_DeleteStudySubObject(IntPtr handle, string lpowner, string lpinstanceuid, int istudydate, string lpobjectid, string lpsubobjectname);



            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_DeletePatient")]
            public static extern int pqr_smgdb_DeletePatient(IntPtr handle, string Owner, string MRN);

            /// <summary>
            /// StudyStruct is a class, so it is passed as a pointer to a marshaled copy. Because it
            /// has string fields and no Out attribute, changes the library makes are not copied
            /// back into the managed object.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UpdateStudy")]
            public static extern int pqr_UpdateStudy(IntPtr handle, Structs.StudyStruct lpstudy, int dwflags);

            /// <summary>
            /// ref copies the struct into native memory for the call and back into the caller's
            /// variable afterwards.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UpdateAuditTrail")]
            public static extern int pqr_UpdateAuditTrail(IntPtr handle, ref Structs.AUDITTRAIL_DATA lpAuditData);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UpdateAuditTrailEx")]
            public static extern int pqr_UpdateAuditTrailEx(IntPtr handle, ref Structs.AUDITTRAIL_DATAEX lpAuditData);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetAccountInfo")]
            public static extern int pqr_GetAccountInfo(IntPtr handle, string lpszAccountID, ref Structs.AccountInfo account);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetAccountType")]
            public static extern int pqr_GetAccountType(IntPtr handle);

            /// <summary>
            /// Returns a result pointer that must be released with pqr_smgdb_FreeExecuteStatement.
            /// handle2 is a data-source pointer from pqr_smgdb_OpenDataSource.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_ExecuteStatement")]
            public static extern IntPtr pqr_smgdb_ExecuteStatement(IntPtr handle, IntPtr handle2, string statement, ref int errCode, ref int nRecs, ref int dataSize);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_FreeExecuteStatement")]
            public static extern void pqr_smgdb_FreeExecuteStatement(IntPtr OutPut);

            /// <summary>
            /// Returns the data-source pointer for a DSN name; ExecuteStatement passes names such
            /// as PrDatabase and AcctData. Each pointer is closed with pqr_smgdb_CloseDataSource.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_OpenDataSource")]
            public static extern IntPtr pqr_smgdb_OpenDataSource(IntPtr handle, string dsn);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_smgdb_CloseDataSource")]
            public static extern void pqr_smgdb_CloseDataSource(IntPtr handle, IntPtr dbHandle);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DisplayImages")]
            public static extern int pqr_DisplayImages(IntPtr handle, string lpcszAccessionNo, string lpcszOwner, string lpcszStudyIUID, string lpcszPatientID, int iStudyDate, string lpcszModality, int iPriors, string lpszToken);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_LaunchApp")]
            public static extern bool pqr_LaunchApp(IntPtr handle, string lpcszOwner, int iStudyDate, string lpcszStudyIUID, string lpcszMrn, string lpszFilename);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ViewSnippets")]
            public static extern bool pqr_ViewSnippets(IntPtr handle, string lpszOwner, int iStudyDate, string lpszStudyInstanceUID);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ViewSnippetsEx")]
            public static extern bool pqr_ViewSnippetsEx(IntPtr handle, string lpszOwner, int iStudyDate, string lpszStudyInstanceUID, string pcServerFilename);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadFileFromVirtualFolder")]
            public static extern int pqr_DownloadFileFromVirtualFolder(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, string szLocalFolder);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadFileFromVirtualFolderV2")]
            public static extern int pqr_DownloadFileFromVirtualFolderV2(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, string szLocalFolder, string source);

            /// <summary>
            /// lpnewfilename is a caller-sized byte buffer the library can write into, and
            /// lpcallback is a raw function pointer or IntPtr.Zero.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadProfileFile")]
            public static extern int pqr_DownloadProfileFile(IntPtr handle, string lpfilename, string lppath, byte[] lpnewfilename, IntPtr lpcallback, string lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadFileToVirtualFolder")]
            public static extern int pqr_UploadFileToVirtualFolder(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, bool bOverWrite);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadFileToVirtualFolderV2")]
            public static extern int pqr_UploadFileToVirtualFolderV2(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder, bool bOverWrite, bool bDoNotCreateFolder);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadProfileFile")]
            public static extern int pqr_UploadProfileFile(IntPtr handle, string lpfilename, string lpnewfilename, IntPtr lpcallback, string lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DeleteVirtualFolderFile")]
            public static extern int pqr_DeleteVirtualFolderFile(IntPtr handle, string filename, string szSubFolder, string szVirtualFolder);

            /// <summary>
            /// The header is passed by ref, so it is copied to native memory and back after the
            /// call.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadStudyFile")]
            public static extern int pqr_UploadStudyFile(IntPtr handle, string lpfilename, string lpowner, string lpinstanceuid, int istudydate, string lppath, ref Structs.calvavexPIF_OBJECTHEADER lppobheader, IntPtr lpcallback, IntPtr lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadStudyFile")]
            public static extern int pqr_DownloadStudyFile(IntPtr handle, string lpfilename, string lpowner, string lpinstanceuid, int istudydate, string lpdownloadpath, string lpnewfilename, IntPtr lpcallback, IntPtr lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadStudyFileWithNewName")]
            public static extern int pqr_DownloadStudyFileWithNewName(IntPtr handle, string lpfilename, string lpowner, string lpinstanceuid, int istudydate, string lppath, string lpnewname, uint dwflags, string lpnewfilename, IntPtr lpcallback, IntPtr lpuserdata);

            /// <summary>
            /// Bit flags for the dwflags argument of pqr_DownloadStudyFileWithNewName. They combine
            /// with OR; for example, PQR_DSFF_OVERWRITE | PQR_DSFF_DOWNLOAD_AS_PDF gives 0x0005,
            /// which is cast to uint when passed.
            /// </summary>
            public enum pqr_DLSTUDYFILEWITHNEWNAME {
                PQR_DSFF_OVERWRITE = 0x0001,
                PQR_DSFF_DONT_PRESERVE_FILETIME = 0x0002,
                PQR_DSFF_DOWNLOAD_AS_PDF = 0x0004,
                PQR_SRI_UNLOCK = 0x0008,
                PQR_DSFF_PACRESDCM = 0x0010,
            }

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadStudyFileWithNewName")]
            public static extern int pqr_UploadStudyFileWithNewName(IntPtr handle, string lpfilename, string lpnewname, bool boverwriteifexists, string lpowner, string lpinstanceuid, int istudydate, string lpnewfilename, ref Structs.calvavexPIF_OBJECTHEADER lppobheader, IntPtr lpcallback, IntPtr lpuserdata);

            /// <summary>
            /// The string array is marshaled as an array of ANSI string pointers whose length
            /// equals the managed array's length. iNumJpegs is passed separately alongside it.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_UploadJpegsAsImageObject")]
            public static extern int pqr_UploadJpegsAsImageObject(IntPtr handle, string sOwner, int iStudyDate, string sStudyInstanceUID, int iMode, string sSeriesDesc, int iXdim, int iYdim, int iNumJpegs, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] lpnewFileNames);

            /// <summary>
            /// lpBuffer is a caller-sized byte array and iBufSize is passed alongside it. The
            /// number of items comes back through lpiNumReturned.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ListFilesFromProfileOrVirtualFolder")]
            public static extern int pqr_ListFilesFromProfileOrVirtualFolder(IntPtr handle, string lpszVirtualFolder, string lpszSubFolder, string lpszFileExtension, int iMaxNumRequired, ref int lpiNumReturned, byte[] lpBuffer, int iBufSize);

            /// <summary>
            /// The delegate argument becomes a native function pointer. The marshaler keeps the
            /// delegate alive only for the duration of this call, so the callback must not be used
            /// by the library after the call returns.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_EnumerateStudiesWithPatient")]
            public static extern int pqr_EnumerateStudiesWithPatient(IntPtr hqr, Structs.PatientStruct lppatient, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpqueryparams, uint dwmaxrecords, uint dwskiprecords, Structs.calvavexSMGPR_SORT_COLUMNS lpsortcolumns, Structs.SMGPR_ENUM_STUDIES_WP lpcallback, byte[] lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_EnumerateStudies")]
            public static extern int pqr_EnumerateStudies(IntPtr hqr, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpqueryparams, uint dwmaxrecords, uint dwskiprecords, Structs.calvavexSMGPR_SORT_COLUMNS lpsortcolumns, Structs.SMGPR_ENUM_STUDIES_CB lpcallback, byte[] lpuserdata);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AdvancedCreateAddStudy")]
            public static extern bool pqr_AdvancedCreateAddStudy(IntPtr hqr, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AdvancedCreateMultiStudyToken")]
            public static extern int pqr_AdvancedCreateMultiStudyToken(IntPtr hqr, string lpfiletoken, int inumparams, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AdvancedCreateMultiStudyToken_Series")]
            public static extern uint pqr_AdvancedCreateMultiStudyToken_Series(IntPtr hqr, string lpfiletoken, int inumparams, Structs.StudyStruct lpstudy, Structs.calvavexSPREP_QUERY_PARAMS lpparams, string szSeriesUID, string szSeriesFileName);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AddStudy")]
            public static extern int pqr_AddStudy(IntPtr hqr, Structs.StudyStruct lpstudy, Structs.PatientStruct lppatient);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SendRetrieveRequest")]
            public static extern int pqr_SendRetrieveRequest(IntPtr hqr, string szOwner, string szPatientID, string szInstanceUID);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ModifyImgJsf")]
            public static extern int pqr_ModifyImgJsf(IntPtr hqr, Structs.IMG_JSF_CHANGE_HEADER_INFO lpHeader);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SyncOutcomesPatientInfo")]
            public static extern int pqr_SyncOutcomesPatientInfo(IntPtr hqr, string owner, string lpszStudyInstanceUID, string MRN, string table);

            /// <summary>
            /// Profile options come as a native list. It is loaded here, counted with
            /// pqr_GetNumProfileOptions, read by index with pqr_AccessProfileOption, and released
            /// with pqr_FreeProfileOptions; an item pointer can be passed to
            /// pqr_RunProfileOptionEx.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_LoadProfileOptions")]
            public static extern IntPtr pqr_LoadProfileOptions();

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AccessProfileOption")]
            public static extern IntPtr pqr_AccessProfileOption(IntPtr lplist, int ioption);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetNumProfileOptions")]
            public static extern int pqr_GetNumProfileOptions(IntPtr lplist);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_RunProfileOptionEx")]
            public static extern int pqr_RunProfileOptionEx(IntPtr hqr, Structs.PatientStruct lppatient, Structs.StudyStruct lpstudy, string lpobjectid, IntPtr lpoption, string lptoken);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_FreeProfileOptions")]
            public static extern void pqr_FreeProfileOptions(IntPtr lplist);

            /// <summary>
            /// Comes from a separate DLL. P/Invoke loads a DLL on the first call, so if that DLL
            /// cannot be found, the DllNotFoundException appears only at that first call.
            /// </summary>
            [DllImport("JalmetixBurnMedia.dll", EntryPoint = "BurnMedia")]
            public static extern int BurnMedia(string strRootFolderToBurn);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_paCheckoutLicense(IntPtr handle, string lpcszClientIP, string lpcszAppName, int iRenewSeconds, string lpcszUser);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_paCheckinLicense(IntPtr handle, string lpcszClientIP, string lpcszAppName);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SendEmailOrFax")]
            public static extern int pqr_SendEmailOrFax(IntPtr handle, int iMode, string lpszFaxOrEmailAddress, string lpszSenderName, string lpszRecipientName, string lpszSubject, string lpszMessgeFilename, string lpszAttachment, string lpszOwner, string lpszSUID, int iStudyDate);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetServerTime")]
            public static extern bool pqr_GetServerTime(IntPtr handle, ref Structs.SystemTime lgmt, ref Structs.SystemTime lpst);

            /// <summary>
            /// Each StringBuilder is marshaled as a writable ANSI buffer of its capacity, and the
            /// text is copied back into the builder on return.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetNotes")]
            public static extern int pqr_GetNotes(IntPtr handle, string pszOwner, string pszAccount, string pszSUID, int iStudyDate, int iMode, System.Text.StringBuilder pszPrivate, int iPrivateSize, System.Text.StringBuilder pszPublic, int iPublicSize, System.Text.StringBuilder pszFuture1, int iFuture1Size, System.Text.StringBuilder pszFuture2, int iFuture2Size);





            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DicomJalmetixSendSeries")]
            public static extern int pqr_DicomJalmetixSendSeries(IntPtr handle, Structs.DICOM_JALMETIX_SEND_SERIES_INFO lpSeries);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_TcpIpSendDataFromClient")]
            public static extern int pqr_TcpIpSendDataFromClient(string lpszHost, int iPort, string lpData, int iLength);
            
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadFromReportBank")]
            public static extern int pqr_DownloadFromReportBank(IntPtr handle, string filename, string owner, string mrn, string accession, int iStudyDate);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SubmitCMoveRequest")]
            public static extern int pqr_SubmitCMoveRequest(IntPtr handle, string mrn, string accession, string SUID, int iStudyDate);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SubmitCMoveRequestV2")]
            public static extern int pqr_SubmitCMoveRequestV2(IntPtr handle, string mrn, string accession, string SUID, int iStudyDate, string hostAE, string localAE);
            
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CreateCachePathOnServer")]
            public static extern int pqr_CreateCachePathOnServer(IntPtr handle, string Owner, string UID, string StudyDate, byte[] CachePath);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_MoveStudyObject")]
            public static extern int pqr_MoveStudyObject(IntPtr handle, Structs.MOVE_STUDY_OBJECT_INFO lpMoveInfo);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_TriggerBackup")]
            public static extern int pqr_TriggerBackup(IntPtr handle, string pszOwner, string pszSUID, int iStudyDate);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SyncDownFolder")]
            public static extern int pqr_SyncDownFolder(IntPtr handle, string lpszLocalFolder, string lpszSubFolder, string lpszVirtualFolder, string lpszVirtualBase);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SyncupFolder")]
            public static extern int pqr_SyncupFolder(IntPtr handle, string lpszLocalFolder, string lpszVirtualFolder, string lpszSubFolder);
             




            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PrefetchInitEx")]
            public static extern int pqr_PrefetchInitEx(IntPtr handle, int iMaxStudies, int iMaxThreads, int iMaxUnpacks, int iUnpackCtMr, int iUnpackRadUs);


            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PrefetchGetStatus")]
            public static extern int pqr_PrefetchGetStatus(IntPtr handle, string pcOwner, int iStudyDate, string pcSuid, byte[] pcCachePath, int iModifidDate, int iModifidTime);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PrefetchStudy")]
            public static extern int pqr_PrefetchStudy(IntPtr handle, string pcOwner, 
                string pcMrn, int iStudyDate, 
                int iStudyTime, string pcSuid, 
                string pcModality, 
                string pcProcDesc, 
                string pcBodyPart, int iPropel, 
                int iNumPriors, 
                string pcPriorModalities, 
                string pcExamcode,
                int iMode, int iModifidDate, int iModifidTime);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_PrefetchClearRequest")]
            public static extern int pqr_PrefetchClearRequest(IntPtr handle, string pcOwner, int iStudyDate, string pcSuid);


            /// <summary>
            /// lpMisSpelled is an array of raw pointers sized by the caller, and iMaxMisSpelled is
            /// passed alongside it.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CheckSpelling")]
            public static extern int pqr_CheckSpelling(IntPtr handle, string lpszText, int iMaxMisSpelled, IntPtr[] lpMisSpelled);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_AddToDictionary")]
            public static extern int pqr_AddToDictionary(IntPtr handle, string lpszWord);


            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_TriggerResultWorkflow")]
            public static extern int pqr_TriggerResultWorkflow(IntPtr hQR, string pcOwner,
            string pcSuid, string pcRecipientId, int iMethods, int iMinutes,
            string pcCallback, string pcMsg, string pcMeetingUrl);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetServerSetting")]
            public static extern int pqr_GetServerSetting(IntPtr hQR, string pcSetting);

            /// <summary>
            /// The three ref uint parameters are copied in and the library's values copied back
            /// after the call.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetBrickStoreInfo")]
            public static extern int pqr_GetBrickStoreInfo(IntPtr hQR, ref uint pdwStore1GB,
                ref uint pdwStore2GB, ref uint pdwStore3GB);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CimDb_DownloadScript")]
            public static extern int pqr_CimDb_DownloadScript(IntPtr hQR, string lpszOwner,
                string lpszAccountID,
                string lpszStudyInstanceUID,
                string lpszReportType,
                string lpszTemplateName,
                string lpszOutputFilename);

            /// <summary>
            /// Inputs are passed by value, and the four ref float parameters carry the results back
            /// to the caller.
            /// </summary>
            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetBostonZscore")]
            public static extern int pqr_GetBostonZscore(IntPtr hQR, int iRegNum,
                float fMeasurement,
                float fBsa,
                float fAgeYears,
                int iSex,
                ref float fZscore,
                ref float fMinCI,
                ref float fMaxCI,
                ref float fYmean);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DownloadVnaDcms")]
            public static extern int pqr_DownloadVnaDcms(IntPtr hQR, string pcOwner, string pcSuid, int iStudyDate, string pcOutPath);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CreateStudyFileAsPDF")]
            public static extern int pqr_CreateStudyFileAsPDF(IntPtr hQR, string lpszSourceName, string lpszDestinationName, ref Structs.calvavexPIF_OBJECTHEADER lppobheader);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetTempPath")]
            public static extern void pqr_GetTempPath(int iSize, byte[] pcPath);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_EncryptString")]
            public static extern void pqr_EncryptString(string pcInput, byte[] encrypted);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_DecryptString")]
            public static extern void pqr_DecryptString(string pcEncrypted, byte[] pcOutput);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GetProtectedSourcePrefix")]
            public static extern int pqr_GetProtectedSourcePrefix(IntPtr hQR, string pcOwner);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ChangePassword")]
            public static extern int pqr_ChangePassword(IntPtr hQR, string lpszAccountID, string lpszCurrentPassword, string lpszNewPassword);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SendExamWebLink")]
            public static extern int pqr_SendExamWebLink(IntPtr hQR, string pcOwner, string pcSource,
                        string pcEmail, string pcName, string pcEmailCC, string pcNameCC,
                        int iExpireDays, uint dwMode);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_SendExamWebLinkEx")]
            public static extern int pqr_SendExamWebLinkEx(IntPtr hQR, string pcOwner, string pcSource,
                        string pcEmail, string pcName, string pcEmailCC, string pcNameCC,
                        int iExpireDays, uint dwMode, string accessionNumbers);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CheckExtendedLicense")]
            public static extern int pqr_CheckExtendedLicense(IntPtr hQr, int iFeature);




            /// <summary>
            /// Comes from a separate DICOM library and takes no connection pointer. data is a
            /// caller-sized byte array passed as a pointer.
            /// </summary>
            [DllImport("JalmetixDicom.dll", EntryPoint = "pDicom_FindStudies")]
            public static extern int pDicom_FindStudies(
                string MRN,
                string lastName,
                string modality,
                string ACC,
                string SUID,
                int startDate, int startTime,
                int endDate, int endTime,
                int numStudies,
                byte[] data,
                string host,
                int port,
                string localAE,
                string remoteAE);

            [DllImport("JalmetixDicom.dll", EntryPoint = "pDicom_SubmitCmove")]
            public static extern int pDicom_SubmitCmove(
                string SUID,
                string host,
                int port,
                string localAE,
                string remoteAE,
                string retrieveAE,
                string cMoveInbox
                );

            [DllImport("JalmetixDicom.dll", EntryPoint = "pDicom_SendCEcho")]
            public static extern int pDicom_SendCEcho(
                string host,
                string port,
                string localAE,
                string remoteAE);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CEchoFromServer")]
            public static extern int pqr_CEchoFromServer(IntPtr hQr,
                string host,
                string port,
                string localAE,
                string remoteAE);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CFindOnDicomServers")]
            public static extern int pqr_CFindOnDicomServers(IntPtr hQr,
                string pcHosts,
                string pcPorts,
                string pcLocalAEs,
                string pcRemoteAEs,
                string pcMrn,
                string pcLast,
                string pcModality,
                string pcAcc,
                string pcSuid,
                int iStartDate,
                int iStartTime,
                int iEndDate,
                int iEndTime,
                int iMaxStudies,
                byte[] pStudies);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_WebCacheStudy")]
            public static extern int pqr_WebCacheStudy(IntPtr hQR, string lpszOwner, int iStudyDate, string lpszSUID, string lpszRootFolder, bool bBlocking, int iWindow, int iLevel);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_GenerateWebStudyKey")]
            public static extern int pqr_GenerateWebStudyKey(IntPtr hQr, string lpszRootFolder, string lpszOwner, int iStudyDate, string lpszStudyInstanceUID, byte[] lpszWebStudyKey);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_CreateStudyWebCacheObjects")]
            public static extern int pqr_CreateStudyWebCacheObjects(IntPtr hQr, string pcOwner, int iStudyDate, string pcSuid,
                string pcRootFolder, byte[] pcWebStudyKey);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ChangeDocFormat")]
            public static extern int pqr_ChangeDocFormat(IntPtr hQr, string inFile, string outFile);

            [DllImport("JalmetixQRC.dll", EntryPoint = "pqr_ControlXYZ")]
            public static extern int pqr_ControlXYZ(string StudyUID, string command, byte[] lpOutBuffer);


            /// <summary>
            /// CharSet.Auto affects only string arguments, and this declaration has none: it passes
            /// only a window handle, an int and a byte array.
            /// </summary>
            [DllImport("JalmetixQRC.dll", CharSet = CharSet.Auto)]
            public static extern int pqr_UpdateJalmetixClient(IntPtr hWndChild, int mode, byte[] lpstrVersionAvailable);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_MfaCheckRegister(string jalmetixServerURL, int JalmetixServerPort, string username, string MFAcode);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_InitDashboardServersIni(string jalmetixServerURL, int JalmetixServerPort, string username, string password);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_MatchProcDesc(IntPtr hQr, string pcOwner,
                string pcPrimary, string pcCandidate, int iNumChars);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_SendExamUploadLink(IntPtr hQr, string pcOwner,
                string pcSource, string pcPrefix,
            string pcEmail, string pcName, string pcTele,
                int iExpireDays, uint dwMode);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetDm1Tokens(IntPtr hQr, byte[] pcTokens);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetEcgAsJpegPdf(IntPtr hQR, string pcOwner,
                string pcSuid, int iStudyDate, string pcFilename, int iWebObjectID,
                string pcFolder, int iMode);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DownloadSingleFramesAsJpeg(IntPtr hQR, string pcOwner,
                string pcSuid, int iStudyDate, string pcSeriesToken,
                int iMaxImages, string pcOutFolder);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetRtfPageCount(IntPtr hQR, string rtfFilePath);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetJsfThumbnailsAsJpegFiles(IntPtr hQR, string pcOwner, string pcSuid, int iStudyDate);

            /// <summary>
            /// Returns a native image-sequence pointer, which is released with
            /// pqr_FreePimageSequence, declared below.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_GetJsfThumbnails(IntPtr hQR, string pcOwner, string pcSuid, int iStudyDate);

            [DllImport("JalmetixQRC.dll")]
            public static extern IntPtr pqr_GetJsfAsPimageSequence(IntPtr hQR, string pcOwner, string pcSuid, int iStudyDate, string jsfName);

            [DllImport("JalmetixQRC.dll")]
            public static extern void pqr_FreePimageSequence(IntPtr imageSequence);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_TestJalmetixServer(string pcHost, int iPort, ref int piUpSpeed, ref int piDownSpeed);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_QueryRegistryValue(int iLocalMachine, string pcSubKey, string pcValue, ref long plType, ref long plLen, byte[] lpData);

            /// <summary>
            /// Type and length are marshaled explicitly as 32-bit integers, and lpData is a raw
            /// pointer to memory the caller allocates.
            /// </summary>
            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_SetRegistryValue(int iLocalMachine, string pcSubKey, string pcValue, [MarshalAs(UnmanagedType.I4)]int lType, [MarshalAs(UnmanagedType.I4)]int Len, [In]IntPtr lpData);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_DeleteRegistryValue(int iLocalMachine, string pcSubKey, string pcValue);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetSetAppStatus(string sAppName, string pcStatus);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_RtfEmbedSrImages(IntPtr hQR, string pcRtfname, string pcSrTemplate, string pcOwner, int iStudyDate, string pcSuid);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetRelevantPriors(IntPtr hQR, string pcOwner, string pcSuid, string pcSources, uint dwPriorModalities, int iMostRelevantDays, string pcSpecialty, int iMaxPriors, byte[] pResults, int iResultBufsize);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ShowManPage(string pcHost, int iPort, string pcActId, string pcOwner, string pcDocument);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_GetJalmetixAssistUrl(IntPtr hQr, string pcOwner, string pcSource, byte[] pcUrl);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_ReportInsights(IntPtr hQr, string pcOwner, string pcSuid, int iStudyDate, string pcOptions, byte[] pcResults, int iResultsSize);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_KillProgram(string pcProgram);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_PutGetConfidentialNotes(IntPtr hQr, string pcOwner, string pcSuid, int iStudyDate, string pcOptions, byte[] pMessage, int iMsgLen);

            [DllImport("JalmetixQRC.dll")]
            public static extern int pqr_UpdateEmail(string pcHost, int iPort, string pcAccountId, string pcCurrentEmail, string pcNewEmail);
            #endregion

            /// <summary>
            /// RtlMoveMemory copies Length bytes and handles overlapping ranges. GetStudyFiles uses
            /// it to copy native headers and entries into its scratch buffers.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

            /// <summary>
            /// Binds the ANSI export by its exact name. The reply is written into
            /// lpstrReturnString, whose size is passed in uReturnLength.
            /// </summary>
            [DllImport("winmm.dll", EntryPoint = "mciSendStringA", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Ansi)]
            public static extern int mciSendString(string lpstrCommand, byte[] lpstrReturnString,
               int uReturnLength, IntPtr hwndCallback);
            /// <summary>
            /// wVersionRequested carries the major version in the low byte and the minor version in
            /// the high byte, so version 2.2 is 0x0202.
            /// </summary>
            [DllImport("ws2_32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern int WSAStartup(Int16 wVersionRequested, ref Structs.WSADATA wsaData);

            /// <summary>
            /// The struct's cbSize must hold its size, 8 bytes, before the call. dwTime then holds
            /// the tick count of the last input event.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool GetLastInputInfo(ref Structs.LASTINPUTINFO plii);

            [DllImport("kernel32")]
            public static extern int LoadLibrary(string lpFileName);

            [DllImport("kernel32", CharSet = CharSet.Ansi)]
            public static extern int GetProcAddress(int hwnd, string procedureName);

            /// <summary>
            /// SendMessage waits until the target window has processed the message, while
            /// PostMessage below only queues it and returns.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern Int32 SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

            /// <summary>
            /// SetLastError = true keeps the Win32 error code so Marshal.GetLastWin32Error can read
            /// it after a failed call.
            /// </summary>
            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

            /// <summary>
            /// Takes a show command such as the SW_RESTORE constant declared above.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern int ShowWindow(IntPtr hWnd, uint Msg);

            [DllImport("user32.dll")]
            public static extern bool GetWindowPlacement(IntPtr hWnd, out Structs.WINDOWPLACEMENT lpwndpl);

            /// <summary>
            /// ref copies the caller's placement into native memory for the call.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool SetWindowPlacement(IntPtr hWnd, ref Structs.WINDOWPLACEMENT lpwndpl);
        }
        #endregion

        #region Structs
        /// <summary>
        /// Layouts that mirror the native library's structures, plus helpers for sizing buffers.
        /// ByValTStr fields are fixed-size inline character arrays. With the default ANSI character
        /// set, SizeConst counts bytes, and a longer string is cut to SizeConst - 1 characters plus
        /// a terminating NUL.
        /// </summary>
        public static class Structs {

            /// <summary>
            /// Win32 path length limit of 260 characters, used below to size fixed path fields.
            /// </summary>
            public const int MAX_PATH = 260;
            //------------------------------------------------------
            // Public
            //------------------------------------------------------

            public static byte[] TypeBytes(Type t) {
                // Zero-filled byte buffer as large as the marshaled size of t, for calls that
                // write a structure into a byte array.
                return new byte[Marshal.SizeOf(t)];
            }

            public static int[] TypeInt(Type t) {
                // The array length equals the marshaled size of t in bytes, so a 264-byte type
                // yields 264 ints, which is 1056 bytes.
                return new int[Marshal.SizeOf(t)];
            }

            /// <summary>
            /// Pins the array so its address stays fixed while PtrToStructure builds a new managed
            /// object from it. The pin is released in the finally whether or not the read throws.
            /// </summary>
            public static object PinnedObject(int[] data, Type t) {
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                try {
                    return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), t);
                } finally {
                    handle.Free();
                }
            }

            //------------------------------------------------------
            // Structures
            //------------------------------------------------------

            public class pqrPQR_CC_MULTILINE_ENTRY {
                public uint dwCommand;
                public pqrPQR_CC_MULTILINE_COMMAND Command;
                /// <summary>
                /// lpPrev and lpNext are managed references that link entries into a doubly linked
                /// list.
                /// </summary>
                public pqrPQR_CC_MULTILINE_ENTRY lpPrev;
                public pqrPQR_CC_MULTILINE_ENTRY lpNext;
            }

            /// <summary>
            /// Sequential layout with default packing: eleven 4-byte fields followed by a 1024-byte
            /// Future block, 1068 bytes in all.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSPREP_QUERY_PARAMS {
                public uint dwSize;
                public int iToBirthDate;
                public int iToRegDate;
                public int iToStudyDate;
                public int iToCreatedDate;
                public int iToModifiedDate;
                public int iToAutoDeleteDate;
                public int iToRegTime;
                public int iToStudyTime;
                public int iToCreatedTime;
                public int iToModifiedTime;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
                public byte[] Future;

            }
            /// <summary>
            /// bAscending is marshaled as a 4-byte BOOL, so each column takes 12 bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSMGPR_SORT_COLUMN {
                public int iColumn;
                public int iTable;
                public bool bAscending;

            }

            /// <summary>
            /// Declares a single inline Column, so only one sort column can be described with this
            /// layout.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class calvavexSMGPR_SORT_COLUMNS {
                public int iNumSortColumns;
                public calvavexSMGPR_SORT_COLUMN Column;
            }

            /// <summary>
            /// Pack = 1 with no padding gives 52 bytes per region: two ushorts, five 4-byte values,
            /// two ints, two ushorts and four floats.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct US_REGION {
                public ushort wRegionSpatialFormat;
                public ushort wRegionDataType;
                public uint dwRegionFlags;
                public uint dwRegionLocationMinX0;
                public uint dwRegionLocationMinY0;
                public uint dwRegionLocationMaxX1;
                public uint dwRegionLocationMaxY1;
                public int iReferencePixelX0;
                public int iReferencePixelY0;
                public ushort wPhysicalUnitsXDirection;
                public ushort wPhysicalUnitsYDirection;
                public float fReferencePixelPhysicalValueX;
                public float fReferencePixelPhysicalValueY;
                public float fPhysicalDeltaX;
                public float fPhysicalDeltaY;
            }

            /// <summary>
            /// Sequential layout with default packing, passed as a pointer to pqr_ModifyImgJsf.
            /// Every string field defaults to empty, and each keeps at most SizeConst - 1
            /// characters; szOwner, for example, keeps 63.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class IMG_JSF_CHANGE_HEADER_INFO {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szOwner = "";
                public int iStudyDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szStudyInstanceUID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szFileName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szMRN = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szPatientName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szDOB = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szSex = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szAccession = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szReferringPhysician = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szExamCode = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szStudyDescription = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szSeriesDescription = "";
                public int iFirst;
                public int iLast;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szNewStudyInstanceUID = "";
                public int iNewLevel;
                public int iNewWidth;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szAltPatientID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szBodyPart = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szReadingPhys = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szReasonForExam = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szPriority = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSchedProcStepLocation = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szSchedPerformPhysicianName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szAdmittingDiagnosis = "";
                public float fWeightKg;
                public float fHeightCm;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
                public string szOtherPatientName = "";
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szFuture = "";
            }

            /// <summary>
            /// Pack = 1 class passed by pointer, with dwSize as its first field. Future is the only
            /// field without a default, so it is null unless assigned.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public class StudyStruct {
                public uint dwSize;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccountID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPatientID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szInstanceUID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szOwner = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReadPhys_DEPRECATED = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szRefPhys_DEPRECATED = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szTech = "";
                public int iStudyDate;
                public uint dwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szProcedureDesc_DEPRECATED = "";
                public uint dwActionStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSSN = "";
                public uint dwReserved2;
                public float fHeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szSeries = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyType = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccessionNumber = "";
                public uint dwOnlineStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szFilesPath = "";
                public float fWeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szArchiveInfo = "";
                public int iCreatedDate;
                public int iCreatedTime;
                public int iModifiedDate;
                public int iModifiedTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSource = "";
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szRemarks = "";
                public ulong qwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Reason = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string Priority = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Diagnosis = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string Location = "";
                public int inImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public string szNotes1_DEPRECATED = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
                public string szReserved = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szOrderPhysician = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szReferIdEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOwners = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOrders = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReaderID = "";
                public int iUpdateAuditFlag;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szRefPhysEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReferId = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szReadPhysEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szProcedureDescEx = "";
                public int iFollowupDate;
                public int iFollowupTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1028)]
                public string szNotes1Ex = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1028)]
                public string szNotes2Ex = "";
                public uint dwFolderSizeKb;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szModalities = "";
                public float fDose;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 328)]
                public byte[] Future;
            }


            /// <summary>
            /// Pack = 1 class passed by pointer. szOwner is the one string field without an empty
            /// default.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public class PatientStruct {

                public uint dwSize;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
                public string szTitleOfRespect = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szLastName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szFirstName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
                public string szMiddleInitial = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPatientID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szAddress = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szCity = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szState = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szZip = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szHomePhone = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szWorkPhone = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szEmail = "";
                public int iBirthDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
                public string szGender = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
                public string szOtherPatientNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOccupation = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szHighestEducation = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szEthnicGroup = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szLivingArrangements = "";
                public float fHeight;
                public float fWeight;
                public ulong qwModalities;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szInsuranceCompany = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szInsurancePlanCode = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szFamilyDoctor = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public string szPatientComments = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
                public string szFullName = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 68)]
                public string szR2 = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szSSN = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szR3 = "";
                public uint dwModalities;
                public int iRegistrationDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOwner;
                public int iRegistrationTime;
                public uint dwStatus;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szLastNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szFirstNameEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szMiddleInitialEx = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 144)]
                public string szFullNameEx = "";
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800)]
                public byte[] Future;
            }

            /// <summary>
            /// Value-type twin of StudyStruct with the same field order and sizes. szFuture and
            /// szOrderPhys stand where StudyStruct has szReserved and szOrderPhysician, so both
            /// types describe the same native bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct StudyStructure {
                public uint dwSize;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccountID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPatientID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szOwner;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReadPhys_DEPRECATED;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szRefPhys_DEPRECATED;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szTech;
                public int iStudyDate;
                public uint dwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szProcedureDesc_DEPRECATED;
                public uint dwActionStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSSN;
                public uint dwReserved2;
                public float fHeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szSeries;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyType;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccessionNumber;
                public uint dwOnlineStatus;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szFilesPath;
                public float fWeight;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szArchiveInfo;
                public int iCreatedDate;
                public int iCreatedTime;
                public int iModifiedDate;
                public int iModifiedTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSource;
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szRemarks;
                public ulong qwModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Reason;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string Priority;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string Diagnosis;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string Location;
                public int inImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
                public string szNotes1_DEPRECATED;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 104)]
                public string szFuture;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szOrderPhys;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szReferIdEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOwners;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szLinkedOrders;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReaderID;
                public int iUpdateAuditFlag;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szRefPhysEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReferId;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string szReadPhysEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szProcedureDescEx;
                public int iFollowupDate;
                public int iFollowupTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1028)]
                public string szNotes1Ex;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1028)]
                public string szNotes2Ex;
                public uint dwFolderSizeKb;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szModalities;
                public float fDose;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 328)]
                public byte[] Future;
            }

            /// <summary>
            /// Has no StructLayout attribute, so it uses default sequential layout with ANSI
            /// strings. Its size is 128 + 8 + 4 + 20 + 4 + 92 + 4 + 4 = 264 bytes, the stride
            /// GetStudyFiles uses between entries.
            /// </summary>
            public struct calvavexPIF_OBJECTENTRY {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szFileName;
                /// <summary>
                /// FILETIME holds two 32-bit halves of a 100-nanosecond count. Combine them as
                /// ((long)high &lt;&lt; 32) | (uint)low before passing the result to
                /// DateTime.FromFileTime.
                /// </summary>
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
                public int iEntryIndex;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
                public string szObjectSig;
                public int iNumImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 92)]
                public string szReserved;
                public int iArchiveVolumeID;
                public uint dwObjectSize;
            }
            /// <summary>
            /// Pack = 1 layout of 1300 bytes, with bOverwrite counted as a 4-byte BOOL.
            /// dwNumEntries tells GetStudyFiles how many entries follow the header in memory.
            /// dwObjectType is the value that HasJSF, HasEKG and GetAnnotationFile filter on.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct calvavexPIF_OBJECTHEADER {
                public uint dwVersion;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szObjectID;
                public int iStudyDate;
                public uint dwObjectType;
                public bool bOverwrite;
                public uint dwNumEntries;
                public uint dwFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDescription;
                public int iAutoDeleteDate;
                public int iReserved;
                public int iArchiveVolumeID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szSeriesInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyID;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szPatientName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPatientID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
                public string szGender;
                public int iBirthDate;
                public int iBlockSizeFlag;
                public int iIMGAorJSFA;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOwner;
                public int iSuggestedNameBase;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szSignedBy;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSignedAccountID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szControlFilename;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
                public string szSignedTimeStamp;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szSopClassUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
                public string szObjectSig;
                public int iNumImages;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPobname;
                public int iCreatedDate;
                public int iCreatedTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szCreatedBy;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 192)]
                public string Future;
            }
            /// <summary>
            /// imageData is a raw native pointer, so copying the struct copies only the address.
            /// With Pack = 1 the struct is 156 bytes in a 32-bit process and 160 bytes in a 64-bit
            /// one.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct pqrImageObject {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string nameOnServer;
                public int xDim;
                public int yDim;
                public int iDurationMsec;
                public int iStage;
                public int iView;
                public int jpegSize;
                public IntPtr imageData;
            }
            /// <summary>
            /// Has no StructLayout attribute, so it uses default sequential layout. szMasks holds
            /// MAX_PATH * 3 = 780 characters, and szFileName holds MAX_PATH = 260.
            /// </summary>
            public struct pqrPQR_CC_MULTILINE_COMMAND {
                public uint dwFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public string szCommand;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
                public string sszCmdLine;
                public int iPobIndex;
                public uint dwPobType;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH * 3)]
                public string szMasks;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
                public string szFileName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
                public string szData;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3556)]
                public string szFuture;
            }
            public struct pqrPQR_CLIENT_CONFIG_ENTRY {
                public uint dwType;
                public uint dwTokenClientFlags;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szEntryName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szDescription;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szShellExec;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public string szCmdLine;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szStudyModality;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szObjectType;
                public uint dwSendDataSets;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szRequiredPobObjects;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szRunPath;
                public bool bUseDosNames;
                /// <summary>
                /// Managed reference to the first pqrPQR_CC_MULTILINE_ENTRY; further entries are
                /// reached through its lpNext chain.
                /// </summary>
                public pqrPQR_CC_MULTILINE_ENTRY lpMultiLineData;
            }
            /// <summary>
            /// Pack = 1 with four US_REGION slots inline, 4 × 52 = 208 bytes. iNumRegions is a
            /// separate count stored next to the fixed array.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct ImageSequenceHeader {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOwner;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
                public string szStudyInstanceUID;
                public int iStudyDate;
                public int iStudyTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szAccNo;
                public int iNumImages;
                public int iHeartRate;
                public int iNumRegions;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public US_REGION[] USRegions;
                public int iStage;
                public int iView;
                public int iImageDate;
                public int iImageTime;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDescription;
            }
            /// <summary>
            /// Passed by ref to pqr_UpdateAuditTrail. The Ex version below orders its fields
            /// differently: it puts szClientIP before a 256-character szRemark and shortens
            /// szStudyIUID to 84.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct AUDITTRAIL_DATA {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szlogin;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOwner;
                public int iOpCode;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szStudyIUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szRemark;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szClientIP;
            }
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct AUDITTRAIL_DATAEX {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szlogin;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szOwner;
                public int iOpCode;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)]
                public string szStudyIUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szStudyDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szClientIP;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szRemark;
            }
            /// <summary>
            /// Filled by pqr_GetAccountInfo through ref. szFullname holds 256 - 16 = 240
            /// characters, and iFuture is three inline ints.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct AccountInfo {
                public int iAccountType;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (256 - 16))]
                public string szFullname;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string szNPI;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szEmail;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szMeetingId;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szTelephone;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szFax;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szPager;
                public uint dwAccountAccess;
                public int iVirtualLink;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szVirtualAccountID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string cLinkedOwners;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string cSsO;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string cSpecialty;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string cPrefHost;
                public int iAssignedClient;
                public int iLastUsedClient;

                public int iPasswordChangeDays;
                public int iLastPasswordChangeDate;
                public int iLastPasswordChangetime;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
                public int[] iFuture;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szReadingGroup;
                public int iLicenseExpireDays;

                public int iLastLogoutDate;
                public int iLastLogoutTime;

                public int iDistribution;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string cNpiEx;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string cSource;
            }


            /// <summary>
            /// Callback signatures for pqr_EnumerateStudiesWithPatient and pqr_EnumerateStudies.
            /// The marshaler turns each managed delegate into a native function pointer.
            /// </summary>
            public delegate bool SMGPR_ENUM_STUDIES_WP(PatientStruct p, StudyStruct s, byte[] appVal, uint recnum);
            public delegate bool SMGPR_ENUM_STUDIES_CB(StudyStruct s, byte[] appVal, uint recnum);
            //------------------------------------------------------
            // Public
            //------------------------------------------------------
            public struct PIF_OBJECT {
                /// <summary>
                /// Managed-only pairing of a header with its entries; the Object array is a managed
                /// reference with no marshaling layout.
                /// </summary>
                public calvavexPIF_OBJECTHEADER Header;
                public calvavexPIF_OBJECTENTRY[] Object;
            }


            /// <summary>
            /// Class with sequential layout, passed as a pointer to pqr_DicomJalmetixSendSeries.
            /// Its string fields default to empty.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class DICOM_JALMETIX_SEND_SERIES_INFO {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szOwner = "";
                public int iStudyDate;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szStudyInstanceUID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szFileName = "";

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szHost = "";
                public int iPort;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szRemoteAE = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szLocalAE = "";
                public int iTransmitMode;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDestOwner = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDestAccountID = "";
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szDestSource = "";
                public uint iDestStatus;
            }
            /// <summary>
            /// Passed as a pointer to pqr_MoveStudyObject; bDonotDeleteOriginalObject is marshaled
            /// as a 4-byte BOOL.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class MOVE_STUDY_OBJECT_INFO {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szOwner;
                public int iFromStudyDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szFromStudyInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szFromStudyObjectID;
                public int iToStudyDate;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szToStudyInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szToStudyObjectID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string cToSeriesInstanceUID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string cSubObjectName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string szToStudyObjectDescription;
                public bool bDonotDeleteOriginalObject;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szSubObjectName2;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string szToAcc;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string szToMRN;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 384)]
                public string szFuture;
            }

            /// <summary>
            /// Eight fixed 64-character suggestion slots, with m_nSuggestionCnt stored alongside
            /// them and m_nPosition after them.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class TAG_BAD_SPL {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szBadWord;
                public uint m_nSuggestionCnt;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions1;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions2;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions3;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions4;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions5;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions6;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions7;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                public string m_szSuggestions8;
                public uint m_nPosition;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public string m_szFuture;
            }


            /// <summary>
            /// Default sequential layout of fixed byte blocks and ints, 688 bytes per record. The
            /// arrays are private and filled only by marshaling, for example by
            /// Marshal.PtrToStructure. On a default value they are null, so every string property
            /// and IsEmpty throw NullReferenceException.
            /// </summary>
            public struct CFindStudyInfo_REMOTE {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                byte[] patientID;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
                byte[] patientName;

                int iStudyDate;

                int iStudyTime;

                /// <summary>
                /// 256 - 232 = 24 bytes.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = (256 - 232))]
                byte[] accession;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                byte[] modalities;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                byte[] bodyPart;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
                byte[] studyInstanceUID;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                byte[] studyDes;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                byte[] procedureDes;

                // Helper method to convert byte arrays to strings
                private string GetString(byte[] data) {
                    // Decodes up to the first NUL byte as ASCII: the bytes A, B, 0, C give AB. A
                    // block with no NUL is decoded whole, and bytes above 127 come out as question
                    // marks.
                    for (int i = 0; i < data.Length; i++) {
                        if (data[i] == 0) {
                            return System.Text.Encoding.ASCII.GetString(data, 0, i);
                        }
                    }
                    return System.Text.Encoding.ASCII.GetString(data);
                }

                // Expose converted strings as properties for easier access
                public string PatientID { get { return GetString(patientID); } }

                public string PatientName { get { return GetString(patientName); } }

                public int StudyDate { get { return iStudyDate; } }

                public int StudyTime { get { return iStudyTime; } }

                public string Accession { get { return GetString(accession); } }

                public string Modality { get { return GetString(modalities); } }

                public string BodyPart { get { return GetString(bodyPart); } }

                public string StudyInstanceUID { get { return GetString(studyInstanceUID); } }


                public string StudyDescription { get { return GetString(studyDes); } }

                public string ProcedureDescription { get { return GetString(procedureDes); } }

                /// <summary>
                /// Tests only the first byte of the patient ID and the patient name, so a record
                /// with both fields empty counts as empty even if other fields are set.
                /// </summary>
                public bool IsEmpty {
                    get {
                        return patientID[0] == 0 && patientName[0] == 0;
                    }
                }
            }

            /// <summary>
            /// Same pattern as CFindStudyInfo_REMOTE, with gender, birth date, host, port and AE
            /// titles added. Default sequential layout gives 632 bytes per record.
            /// </summary>
            public struct CFindStudyInfo_LOCAL {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                byte[] patientID;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                byte[] patientName;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                byte[] gender;

                int iDOB;

                int iStudyDate;

                int iStudyTime;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
                byte[] accession;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                byte[] modalities;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                byte[] bodyPart;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
                byte[] studyInstanceUID;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                byte[] studyDes;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
                byte[] host;

                int iPort;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
                byte[] localAE;

                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
                byte[] remoteAE;

                int iNumSeries;

                int iNumImages;

                // Helper method to convert byte arrays to strings
                private string GetString(byte[] data) {
                    // Same NUL-terminated ASCII decoding as in CFindStudyInfo_REMOTE.
                    for (int i = 0; i < data.Length; i++) {
                        if (data[i] == 0) {
                            return System.Text.Encoding.ASCII.GetString(data, 0, i);
                        }
                    }
                    return System.Text.Encoding.ASCII.GetString(data);
                }

                // Expose converted strings as properties for easier access
                public string PatientID { get { return GetString(patientID); } }

                public string PatientName { get { return GetString(patientName); } }

                public string Gender { get { return GetString(gender); } }

                public int Dob { get { return iDOB; } }

                public int StudyDate { get { return iStudyDate; } }

                public int StudyTime { get { return iStudyTime; } }

                public string Accession { get { return GetString(accession); } }

                public string Modality { get { return GetString(modalities); } }

                public string BodyPart { get { return GetString(bodyPart); } }

                public string StudyInstanceUID { get { return GetString(studyInstanceUID); } }


                public string StudyDescription { get { return GetString(studyDes); } }

                public string Host { get { return GetString(host); } }

                public int Port { get { return iPort; } }

                public string LocalAE { get { return GetString(localAE); } }

                public string RemoteAE { get { return GetString(remoteAE); } }

                public bool IsEmpty {
                    get {
                        return patientID[0] == 0 && patientName[0] == 0;
                    }
                }

                /// <summary>
                /// Splits the digits of StudyDate into a 4-digit year, a 2-digit month and a
                /// 2-digit day. If the value has fewer than eight digits, Substring throws; an
                /// impossible month or day makes the DateTime constructor throw. Both cases return
                /// DateTime.Now, so a StudyDate of 0, whose text is 0, yields the current local
                /// time.
                /// </summary>
                public DateTime StudyDateAsDateTime {
                    get {
                        string tempTime = Convert.ToString(StudyDate);
                        try {
                            string xyear = tempTime.Substring(0, 4); //Year
                            string xmonth = tempTime.Substring(4, 2); //Month
                            string xday = tempTime.Substring(6, 2); //Day
                            return new DateTime(Convert.ToInt32(xyear), Convert.ToInt32(xmonth), Convert.ToInt32(xday));
                        } catch {
                            return DateTime.Now;
                        }
                    }
                }
            }

            /// <summary>
            /// Eight 16-bit fields in the Win32 SYSTEMTIME order, 16 bytes in all; DayOfWeek counts
            /// from 0 for Sunday.
            /// </summary>
            public struct SystemTime {
                public ushort Year;
                public ushort Month;
                public ushort DayOfWeek;
                public ushort Day;
                public ushort Hour;
                public ushort Minute;
                public ushort Second;
                public ushort Millisecond;
            };

            /// <summary>
            /// Filled by WSAStartup through ref. szDescription and szSystemStatus have room for 257
            /// and 129 characters.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct WSADATA {
                public Int16 wVersion;
                public Int16 wHighVersion;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (256 + 1))]
                public string szDescription;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (128 + 1))]
                public string szSystemStatus;
                [Obsolete]
                public int wMaxSockets;
                [Obsolete]
                public int wMAXUDPDG;
                public IntPtr dwVendorInfo;
            }
            public struct POINT {
                public int x;
                public int y;
            }
            public struct RECT {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
            /// <summary>
            /// Win32 expects length to hold the structure size before the call. For this layout
            /// that is 44 bytes: three 4-byte fields, two 8-byte POINTs and a 16-byte RECT.
            /// </summary>
            public struct WINDOWPLACEMENT {
                public uint length;
                public Flags flags;
                public uint showCmd;
                public POINT ptMinPosition;
                public POINT ptMaxPosition;
                public RECT rcNormalPosition;

                /// <summary>
                /// The values combine with OR; for example, WPF_SETMINPOSITION |
                /// WPF_RESTORETOMAXIMIZED is 3.
                /// </summary>
                [Flags]
                public enum Flags : uint {
                    WPF_ASYNCWINDOWPLACEMENT = 4u,
                    WPF_RESTORETOMAXIMIZED = 2u,
                    WPF_SETMINPOSITION = 1u
                }
            }

            public struct LASTINPUTINFO {
                /// <summary>
                /// Must hold 8, the size of this struct, before GetLastInputInfo is called.
                /// </summary>
                public uint cbSize;
                public uint dwTime;
            }
        }

        

        #endregion
    }
}
