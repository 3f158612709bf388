/*
 * Drives a speech recognition library that is loaded by reflection at run time, so nothing here
 * needs it at build time, and when its DLL is absent the constructor returns early. The assembly,
 * the shared session, the speech bar and their reflected methods are static and shared by every
 * instance. Each instance owns one voice controller bound to one UI control, plus voice commands
 * keyed by id. The constructor loads the assembly once and opens the session. Callers then add
 * commands and set the callback fields before VuiControllerOpen, the only place commands and
 * callbacks reach the controller. Close ends the controller, then the session.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace SyroTec.Common
{
    public class SciDMO
    {
        /// <summary>
        /// Loaded once from the installed path; later instances reuse it to find the controller and
        /// command types.
        /// </summary>
        static private Assembly assembly;

        /// <summary>
        /// Set once when first resolved and cleared only in a constructor's failure handler.
        /// </summary>
        static private object _sharedSession;
        static private object _speechBar;
        /// <summary>
        /// Per-instance controller, non-null from a successful VuiControllerOpen until
        /// VuiControllerDispose.
        /// </summary>
        private object _vuiController;

        /// <summary>
        /// The control last passed to VuiControllerOpen; isWpfCtrl reads it to choose the
        /// controller type.
        /// </summary>
        private object ctrl;

        /// <summary>
        /// Maps command id to a command set object; it is read only by VuiControllerOpen, so
        /// commands added after opening reach the controller at the next open.
        /// </summary>
        private Dictionary<string, object> commands = new Dictionary<string, object>();

        /// <summary>
        /// True only for a WPF Control; any other object, including a Windows Forms control, takes
        /// the Windows Forms path.
        /// </summary>
        public bool isWpfCtrl
        {
            get
            {
                return ctrl != null && ctrl is System.Windows.Controls.Control;
            }
        }

        /// <summary>
        /// Set by a successful SharedSessionOpen and cleared by SharedSessionClose, a failed open
        /// or a failed controller creation. It is static, so one failure turns isDMSSessionOpen
        /// false for every instance.
        /// </summary>
        static private bool verified;

        /// <summary>
        /// Information about which command was recognized from DMS
        /// </summary>
        /// <param name="comType"></param>
        /// <param name="id">CommandId</param>
        /// <param name="hypo"></param>
        public Action<string, string, string, Dictionary<string, string>> CommandRecognized;

        /// <summary>
        /// information about which control from VuiController is processing speech
        /// </summary>
        public Action<object> ProcessingStartedForControl;

        /// <summary>
        /// information about which control from VuiController is finished processing speech
        /// </summary>
        public Action<object> ProcessingFinishedForControl;

        /// <summary>
        /// Resolved with the session and speech bar in the constructor that first creates them;
        /// while they are null, the static helpers below return without work.
        /// </summary>
        static private MethodInfo shOpen;
        static private MethodInfo shClose;
        static private MethodInfo shStopRecording;
        static private MethodInfo sbSetInitialPosition;

        /// <summary>
        /// Resolved again on every VuiControllerOpen against the WPF or Windows Forms controller
        /// type.
        /// </summary>
        private MethodInfo vcOpen;
        private MethodInfo vcClose;
        private MethodInfo vcDispose;
        private MethodInfo vcTopic;

        private MethodInfo vcAssignCommandSets;
        private EventInfo vcCommandRecognized;
        private EventInfo vcProcessingStartedForControl;
        private EventInfo vcProcessingFinishedForControl;

        /// <summary>
        /// Resolved in each constructor; if the CommandSet type or its members are missing,
        /// CommandSet and CreateCommand do nothing.
        /// </summary>
        private Type commandSetType;
        private ConstructorInfo csCommandSet;
        private MethodInfo csCreateCommand;

        /// <summary>
        /// Determines whether the shared speech session is open and verified
        /// </summary>
        public static bool isDMSSessionOpen
        {
            // Both checks are needed: the session object still exists after a failed license check
            // or a close.
            get { return _sharedSession != null && verified; }
        }

        /// <summary>
        /// Ensures that Nuance.SpeechAnywhere.dll exists.
        /// </summary>
        /// <returns></returns>
        public static bool IsInstalled(ref string assemblyPath)
        {
            // An empty path falls back to Settings.settings.FilePath, and the caller's variable
            // receives the full DLL path, such as "<dir>\Nuance.bin\Nuance.SpeechAnywhere.dll".
            if (string.IsNullOrEmpty(assemblyPath))
            {
                assemblyPath = Settings.settings.FilePath;
            }
            assemblyPath = Path.Combine(assemblyPath, @"Nuance.bin\Nuance.SpeechAnywhere.dll");
            return File.Exists(assemblyPath);
        }

        /// <summary>
        /// Loads Nuance.SpeechAnywhere.dll and creates and opens Nuance.SpeechAnywhere.SharedSession
        /// and Nuance.SpeechAnywhere.WindowsForms.SpeechBar
        /// </summary>
        /// <param name="organizationToken"></param>
        /// <param name="partnerGuid"></param>
        /// <param name="path">Path to Nuance.SpeechAnywhere.dll</param>
        public SciDMO(string organizationToken = null, string partnerGuid = null, string path = null)
        {
            string assemblyPath = path;
            // Without the DLL nothing is loaded, and the other members find their reflected
            // members or session missing and skip their speech calls.
            if (!IsInstalled(ref assemblyPath))
            {
                return;
            }

            try
            {
                Type tstr = typeof(string);

                // Only a construction that finds no session loads the assembly and resolves the
                // session methods; later instances reuse the static results.
                if (_sharedSession == null)
                {
                    string envPath = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);
                    string folder = Path.GetDirectoryName(assemblyPath);
                    // Appends the DLL's folder to this process's PATH, which the Windows DLL
                    // search uses; the substring check avoids adding the folder twice.
                    if (!envPath.Contains(folder))
                    {
                        string setPath = envPath + ";" + folder;
                        Environment.SetEnvironmentVariable("PATH", setPath, EnvironmentVariableTarget.Process);
                    }

                    assembly = Assembly.LoadFrom(assemblyPath);

                    Type tsession = assembly.GetType("Nuance.SpeechAnywhere.Session");
                    if (tsession != null)
                    {
                        // SharedSession is a static property, and its declared type supplies Open
                        // (four strings), StopRecording and Close.
                        PropertyInfo pSession = tsession.GetProperty("SharedSession", BindingFlags.Public | BindingFlags.Static);
                        Type tsh = pSession.PropertyType;

                        shOpen = tsh.GetMethod("Open", new Type[] { tstr, tstr, tstr, tstr });
                        shStopRecording = tsh.GetMethod("StopRecording");
                        shClose = tsh.GetMethod("Close");
                        _sharedSession = pSession.GetValue(null);
                    }
                }

                // Runs on every construction, so a session that was closed or failed its license
                // check is reopened by the next instance.
                if (!isDMSSessionOpen)
                {
                    SharedSessionOpen(organizationToken, partnerGuid, "DashBoard");
                }

                if (_speechBar == null)
                {
                    Type tsb = assembly.GetType("Nuance.SpeechAnywhere.WindowsForms.SpeechBar");
                    if (tsb != null)
                    {
                        PropertyInfo pSpeechBar = tsb.GetProperty("SharedSpeechBar", BindingFlags.Public | BindingFlags.Static);
                        Type tSpeechBar = pSpeechBar.PropertyType;
                        // Looked up by its exact (int, int, bool, bool) signature; any other
                        // signature leaves it null and SpeechBarSetInitialPosition does nothing.
                        sbSetInitialPosition = tSpeechBar.GetMethod("SetInitialPosition", new Type[] { typeof(int), typeof(int), typeof(bool), typeof(bool) });
                        _speechBar = pSpeechBar.GetValue(null);
                    }
                }

                commands = new Dictionary<string, object>();

                commandSetType = assembly.GetType("Nuance.SpeechAnywhere.CommandSet");
                if (commandSetType != null)
                {
                    // Both are matched by exact string signatures; a null result disables
                    // CommandSet or CreateCommand.
                    csCommandSet = commandSetType.GetConstructor(new Type[] { tstr, tstr });
                    csCreateCommand = commandSetType.GetMethod("CreateCommand", new Type[] { tstr, tstr, tstr, tstr });
                }

            }
            catch (Exception ex)
            {
                // Any failure above resets the shared state, so isDMSSessionOpen is false and the
                // next constructor loads from scratch.
                SharedSessionClose();
                _sharedSession = null;
                _speechBar = null;
                _vuiController = null;

                // Reports the failure through frmDialog, with the exception message as fine print.
                frmDialog rv1 = new frmDialog("Error Opening Nuance Speech Kit.\nMake sure Jalmetix Nuance Speech Kit is installed.");
                rv1.finePrint = ex.Message;
                rv1.ShowDialog();
            
            }

        }

        public void Close()
        {
            // Does nothing unless the shared session is open and verified.
            if (!isDMSSessionOpen)
                return;

            // Releases this instance's controller first, then stops recording and closes the
            // shared session, which ends speech for every instance because the session and the
            // verified flag are static.
            VuiControllerClose();
            VuiControllerDispose();
            SharedSessionStopRecording();
            SharedSessionClose();
        }

        public static void SharedSessionOpen(string organizationToken, string partnerGuid, string applicationName)
        {
            if (_sharedSession == null || shOpen == null)
            {
                return;
            }

            string email = Settings.settings.Email;  
            try
            {
                string company = "DashBoard";
                // Open receives the email from settings, the organization token, the partner GUID
                // and a fixed application name; verified becomes true only if no exception is
                // thrown.
                shOpen.Invoke(_sharedSession, new object[] { email, organizationToken, partnerGuid, company });
                verified = true;
            }
            catch (Exception ex)
            {
                verified = false;
                frmDialog rv1 = new frmDialog("Failed to verify Jalmetix Nuance Speech Kit license.");
                rv1.finePrint = ex.Message;
                rv1.ShowDialog();
            }

        }

        public static void SharedSessionClose()
        {
            // Cleared first, so isDMSSessionOpen is false after this call even when there is no
            // session to close.
            verified = false;
            if (_sharedSession == null || shClose == null)
                return;

            shClose.Invoke(_sharedSession, null);

        }

        public static void SharedSessionStopRecording()
        {
            if (_sharedSession == null || shStopRecording == null)
                return;

            shStopRecording.Invoke(_sharedSession, null);
        }

        public static void SpeechBarSetInitialPosition(int x, int y)
        {
            if (_speechBar == null || sbSetInitialPosition == null)
                return;

            // Passes the position with both flags set to true.
            sbSetInitialPosition.Invoke(_speechBar, new object[] { x, y, true, true });

        }

        /// <summary>
        /// Creates VuiController with UI parameter control.
        /// Opens it with the same control. Then additional controls may be controled programatically by setting Control.Tag
        /// and then calling Control.Focus()
        /// 
        /// </summary>
        /// <param name="uiCtrl"></param>
        /// <param name="topic"></param>
        public void VuiControllerOpen(Object uiCtrl, string topic = null)
        {
            if (!isDMSSessionOpen)
                return;

            // Stored before the controller is built, because isWpfCtrl reads it to pick the
            // controller type and the parameter type of Open.
            ctrl = uiCtrl;

            if (_vuiController != null) // for some reason the controller from a parent hasn't been closed
            {
                VuiControllerClose();
                VuiControllerDispose();
            }

            Type tvc;

            if (isWpfCtrl)
            {
                tvc = assembly.GetType("Nuance.SpeechAnywhere.WPF.VuiController");
            }
            else
            {
                tvc = assembly.GetType("Nuance.SpeechAnywhere.WindowsForms.VuiController");
            }

            try
            {
                // A missing controller type makes CreateInstance throw, which the handler below
                // treats like any other creation failure.
                _vuiController = Activator.CreateInstance(tvc);
            }
            catch (Exception ex)
            {
                _vuiController = null;
                verified = false; // type instance creatin failed - we fail as well

                frmDialog rv1 = new frmDialog("Failed to create Jalmetix Nuance Speech Kit Controller.");
                rv1.finePrint = ex.Message;
                rv1.ShowDialog();
            }

            if (_vuiController == null)
                return;

            if (isWpfCtrl)
            {
                vcOpen = tvc.GetMethod("Open", new Type[] { typeof(System.Windows.Controls.Control) });
            }
            else
            {
                vcOpen = tvc.GetMethod("Open", new Type[] { typeof(System.Windows.Forms.Control) });
            }
            vcClose = tvc.GetMethod("Close", new Type[] { });
            vcDispose = tvc.GetMethod("Dispose", new Type[] { });
            vcTopic = tvc.GetMethod("set_Topic", new Type[] { typeof(string) });
            // Commands are handed over only when a CommandRecognized callback is set, and every
            // command set goes into one array in the dictionary's enumeration order.
            if (commands.Count > 0 && CommandRecognized != null)
            {
                Array commandSets = Array.CreateInstance(commandSetType, commands.Count);
                int i = 0;
                foreach (KeyValuePair<string, object> pair in commands)
                    commandSets.SetValue(pair.Value, i++);
                vcAssignCommandSets = tvc.GetMethod("AssignCommandSets");
                if (vcAssignCommandSets != null)
                    vcAssignCommandSets.Invoke(_vuiController, new object[] { commandSets });
                vcCommandRecognized = tvc.GetEvent("CommandRecognized");
                if (vcCommandRecognized != null)
                {
                    // Rebuilds the stored Action as a delegate of the event's handler type from
                    // its target and method, so its signature must fit that handler or
                    // CreateDelegate throws.
                    Delegate del = System.Delegate.CreateDelegate(vcCommandRecognized.EventHandlerType, CommandRecognized.Target, CommandRecognized.Method);
                    vcCommandRecognized.AddEventHandler(_vuiController, del);
                }
            }

            // Each processing callback is attached only if it was set before this call; setting it
            // later does not reach this controller.
            if (ProcessingStartedForControl != null)
            {
                vcProcessingStartedForControl = tvc.GetEvent("ProcessingStartedForControl");
                if (vcProcessingStartedForControl != null)
                {
                    Delegate del = System.Delegate.CreateDelegate(vcProcessingStartedForControl.EventHandlerType, ProcessingStartedForControl.Target, ProcessingStartedForControl.Method);
                    vcProcessingStartedForControl.AddEventHandler(_vuiController, del);
                }
            }

            if (ProcessingFinishedForControl != null)
            {
                vcProcessingFinishedForControl = tvc.GetEvent("ProcessingFinishedForControl");
                if (vcProcessingFinishedForControl != null)
                {
                    Delegate del = System.Delegate.CreateDelegate(vcProcessingFinishedForControl.EventHandlerType, ProcessingFinishedForControl.Target, ProcessingFinishedForControl.Method);
                    vcProcessingFinishedForControl.AddEventHandler(_vuiController, del);
                }
            }

            // An empty topic defaults to "Radiology"; the Topic setter needs the controller
            // created above.
            if (string.IsNullOrEmpty(topic))
            {
                Topic = "Radiology";
            }
            else
            {
                Topic = topic;
            }

            // Opened last, after commands, handlers and topic are in place.
            if (vcOpen != null)
                vcOpen.Invoke(_vuiController, new object[] { ctrl });

        }

        /// <summary>
        /// Leaves the controller object in place; VuiControllerDispose is what releases it.
        /// </summary>
        public void VuiControllerClose()
        {
            if (_vuiController == null || vcClose == null)
                return;

            vcClose.Invoke(_vuiController, null);
        }

        public void VuiControllerDispose()
        {
            if (_vuiController == null || vcDispose == null)
                return;

            vcDispose.Invoke(_vuiController, null);
            // Cleared so the next VuiControllerOpen creates a new controller instead of closing
            // this one again.
            _vuiController = null;
        }

        /// <summary>
        /// Write-only; ignored until VuiControllerOpen has created the controller.
        /// </summary>
        public string Topic
        {
            set
            {
                if (_vuiController != null && vcTopic != null)
                    vcTopic.Invoke(_vuiController, new object[] { value });
            }
        }

        /// <summary>
        /// Builds a CommandSet through its (name, description) constructor, or returns null when
        /// that constructor was not found.
        /// </summary>
        public object CommandSet(string name, string description)
        {
            if (csCommandSet == null)
                return null;

            return csCommandSet.Invoke(new string[] { name, description });
        }

        public void CreateCommand(object commandSet, string id, string phrase)
        {
            if (csCreateCommand == null)
                return;
            // Calls CreateCommand with the id, the phrase, an empty string and the phrase again.
            csCreateCommand.Invoke(commandSet, new object[] { id, phrase, string.Empty, phrase });
        }

        /// <summary>
        /// Gives each command its own command set, named and described by desc, and stores it under
        /// id even when it is null. A later call with the same id replaces the earlier entry:
        /// AddCommand("save", "save study", "Save") followed by AddCommand("save", "store", "Save")
        /// keeps only the second set.
        /// </summary>
        public object AddCommand(string id, string phrase, string desc)
        {
            object cs = CommandSet(desc, desc);
            if (cs != null)
            {
                CreateCommand(cs, id, phrase);
            }
            if (commands.ContainsKey(id))
            {
                commands.Remove(id);
            }
            commands.Add(id, cs);
            return cs;
        }
    }
}
