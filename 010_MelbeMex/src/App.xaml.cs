/*
 * Starts the WPF application in one of two ways: with no arguments it makes sure the settings
 * folder exists, may first collect server info in a dialog, and shows the main window. With
 * arguments it parses the first one into a CommandLineFactory and runs the rest on a
 * BackgroundWorker. The worker either forwards the command to an already running dashboard as
 * pipe-delimited mailslot messages, or logs in, loads settings and, for report commands, loads one
 * study and its priors into fields. worker_RunWorkerCompleted reads those fields to open a module
 * window or shut down, and language switching swaps a merged localization resource dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MelbeMex.AppClass;
using MelbeMex.CommandLines;
using MelbeMex.IndividualModules;
using MelbeMex.PatientStudyCentric;
using SyroTec;
using SyroTec.Common;
using SyroTec.Utils;
using GetSetSettingfile = SyroTec.Utils.GetSetSettingfile;

namespace MelbeMex
{
	public partial class App : Application
	{
		/// <summary>
		/// Set in the constructor and cleared in App_Exit; gives other code a static handle on the
		/// running application.
		/// </summary>
		public static App Instance;

		/// <summary>
		/// Created only in command line mode; runs worker_DoWork off the UI thread.
		/// </summary>
		private BackgroundWorker m_worker;

		/// <summary>
		/// Study row found by worker_DoWork; stays null when no study matched, which the completion
		/// handler checks.
		/// </summary>
		private DataRow OneStudy;

		/// <summary>
		/// Priors view loaded by the worker for report commands and handed to the reading panel
		/// together with drs.
		/// </summary>
		private DataView dv_tmp;

		/// <summary>
		/// Prior rows marked Selected, sorted by StudyDate ascending.
		/// </summary>
		private DataRow[] drs;

		/// <summary>
		/// Set once Application_Startup sees at least one argument.
		/// </summary>
		public bool commandLineMode;

		/// <summary>
		/// Set when the parsed switch is notitleoption.
		/// </summary>
		public bool noTitleBarMode;

		/// <summary>
		/// Set when launchstudy or reportandminimize finds no running dashboard, so this process
		/// loads the study and opens the reading panel itself; cleared when the command was
		/// forwarded instead.
		/// </summary>
		private bool bREPORTModule;

		/// <summary>
		/// Set when a command was forwarded to a running dashboard, so the completion handler only
		/// shuts down for the minimize, restore, list and logoff family.
		/// </summary>
		private bool bMinimizeModuleSent;

		private bool consoleAttached;

		/// <summary>
		/// Set by the dispatcher handler on an MFARequiredException; the domain handler then skips
		/// its logging and sign-out.
		/// </summary>
		private bool mfamode;

		private Dictionary<string, string> Args = new Dictionary<string, string>();

		/// <summary>
		/// Parsed command line; stays null in interactive mode.
		/// </summary>
		private CommandLineFactory clf;

		/// <summary>
		/// Static guard: the first non-cancellation dispatcher exception is logged and swallowed,
		/// the next one ends the app with exit code -1.
		/// </summary>
		private static bool AppExceptionOnce;

		/// <summary>
		/// Replaced through DataAdapter.ConvertAsStudyClass when a study is found; otherwise the
		/// launch modules receive this empty instance.
		/// </summary>
		private StudyClass studyClass = new StudyClass();

		/// <summary>
		/// Cache folder for the current study; stays empty unless a report command reaches the
		/// cache step.
		/// </summary>
		private string CurStudy_PCachePath = string.Empty;

		/// <summary>
		/// Starts true so the completion handler carries on when the worker returns before logging
		/// in, such as after forwarding a command to a dashboard.
		/// </summary>
		private bool LoginSuccess = true;

		/// <summary>
		/// Filled by the login call through ref and printed to the console when login fails.
		/// </summary>
		private string feedback = string.Empty;

		/// <summary>
		/// Returns none in interactive mode, because clf is only built when arguments exist.
		/// </summary>
		public CommandModule ActiveCommand
		{
			get
			{
				if (clf != null)
				{
					return clf.activeCommand;
				}
				return CommandModule.none;
			}
		}

		/// <summary>
		/// Raised by SwitchLanguage after the thread cultures change and before the new dictionary
		/// is loaded.
		/// </summary>
		public event EventHandler LanguageChangedEvent;

		public App()
		{
			Instance = this;
			// Work from the executable's folder, so relative paths resolve there even when the app
			// is launched from elsewhere.
			string path = Directory.GetCurrentDirectory();
			string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			global::SyroTec.Settings.settings.TEMPPATH = Functions.GetWinTempPath();
			Logger.Instance.WriteToLogInformation("Getting Temp Path ");
			System.Windows.Forms.Application.EnableVisualStyles();
			if (!path.Equals(directoryName))
			{
				Directory.SetCurrentDirectory(directoryName);
			}
			Logger.Instance.WriteToLogInformation(" EXE DIR");
			// An install under Program Files keeps settings in the machine-wide common application
			// data folder, any other location in the user's roaming folder; both paths end with a
			// separator so file names can be appended directly.
			if (directoryName.Contains("Program Files"))
			{
				global::SyroTec.Settings.settings.FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "Norredor" + Path.DirectorySeparatorChar;
			}
			else
			{
				global::SyroTec.Settings.settings.FilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "PicomClient" + Path.DirectorySeparatorChar;
			}
			Logger.Instance.WriteToLogInformation(" file path " + global::SyroTec.Settings.settings.FilePath);
			// Localization XAML files are read from the settings folder as well.
			global::SyroTec.Settings.settings.PicomLangFolder = global::SyroTec.Settings.settings.FilePath;
			Logger.Instance.WriteToLogInformation(" setting culture info");
			string name = CultureInfo.CurrentCulture.Name;
			global::SyroTec.Settings.settings.CurrentLang = name;
			Logger.Instance.WriteToLogInformation(" got culture " + name);
			// A failure here is only logged, so startup continues; a missing dictionary file is
			// silently skipped by SetLanguageResourceDictionary.
			try
			{
				SetLanguageResourceDictionary(GetLocXAMLFilePath(name));
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteException("getting culture ", ex);
			}
			Logger.Instance.WriteToLogInformation("");
		}

		/// <summary>
		/// Repeats the constructor's folder reset at startup; any error is swallowed so startup
		/// never stops here.
		/// </summary>
		private void CitrixIntentChangeCurrentFolder()
		{
			try
			{
				string path = Directory.GetCurrentDirectory();
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				if (!path.Equals(directoryName))
				{
					Directory.SetCurrentDirectory(directoryName);
				}
			}
			catch
			{
			}
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			CitrixIntentChangeCurrentFolder();
			Logger.Instance.WriteToLogInformation(DateTime.Now.ToString() + " App Starting");
			// Handler for exceptions on any thread: MFARequiredException shows a logout notice,
			// signs out and shuts down; other exceptions, except cancellations, are logged,
			// followed by sign-out and logger disposal, unless mfamode is set.
			AppDomain.CurrentDomain.UnhandledException += delegate(object sender2, UnhandledExceptionEventArgs args)
			{
				Exception ex = (Exception)args.ExceptionObject;
				if (ex is MFARequiredException)
				{
					MessageBox.Show(Functions.GetString("resMFA_Logout"), Functions.GetString("resMFAlabel"), MessageBoxButton.OK, MessageBoxImage.Hand);
					ServerInfoFromINI.SignOut();
					global::System.Windows.Application.Current.Shutdown();
				}
				if (!mfamode && !(ex is TaskCanceledException))
				{
					Console.WriteLine("MyHandler caught by UnhandledException handler: " + ex.Message);
					// Also filters on the message text, so an exception carrying the task
					// cancellation message is not logged.
					if (!(ex.Message == "A task was canceled."))
					{
						Logger.Instance.WriteUnhandledException("Domain exception", ex);
						ServerInfoFromINI.SignOut();
						Logger.Instance.Dispose();
					}
				}
			};
			// Exceptions raised on the UI thread go to App_DispatcherUnhandledException instead.
			DispatcherUnhandledException += App_DispatcherUnhandledException;
			Logger.Instance.WriteToLogInformation("Win Temp Path: " + global::SyroTec.Settings.settings.TEMPPATH);
			string viewerPath = string.Empty;
			GetSetSettingfile.GetPicomViewerPath(ref viewerPath);
			Logger.Instance.WriteToLogInformation("Got Viewer Path: " + viewerPath);
			// No arguments: interactive start.
			if (e.Args == null || e.Args.Length == 0)
			{
				try
				{
					if (!Directory.Exists(global::SyroTec.Settings.settings.FilePath))
					{
						Directory.CreateDirectory(global::SyroTec.Settings.settings.FilePath);
					}
				}
				catch (Exception ex)
				{
					Logger.Instance.WriteUnhandledException("failure Creating PicomClient subfolder", ex);
				}
				// Without DashboardServers.ini the user is asked for server info first; explicit
				// shutdown mode keeps the app alive after the dialog closes. When the dialog
				// reports OK, startup returns here without opening a main window.
				if (!File.Exists(global::SyroTec.Settings.settings.FilePath + "DashboardServers.ini"))
				{
					ShutdownMode = ShutdownMode.OnExplicitShutdown;
					frmGatherUserInfo gatherUserInfo = new frmGatherUserInfo();
					gatherUserInfo.ShowDialog();
					if (gatherUserInfo.isOK)
					{
						return;
					}
				}
				// Explicit shutdown mode means closing windows alone does not end the process.
				ShutdownMode = ShutdownMode.OnExplicitShutdown;
				ServerInfoFromINI.RefreshServersInfo();
				MainWindow mainWindow = new MainWindow();
				base.MainWindow = mainWindow;
				mainWindow.Show();
			}
			else if (e.Args.Length != 0)
			{
				// Only the first argument is used, trimmed.
				Logger.Instance.WriteToLogInformation("Command line mode: " + e.Args[0].Trim());
				commandLineMode = true;
				string commandLine = e.Args[0].Trim();
				clf = new CommandLineFactory(commandLine);
				// A parse error, a missing module, or a parse or decrypt failure command writes to
				// stderr and shuts down instead of starting the worker.
				if (clf.commandErrors != default(CommandParseErrors) || clf.activeModule == null || clf.activeCommand == CommandModule.parseexception || clf.activeCommand == CommandModule.decrypterror)
				{
					Console.Error.WriteLine("Command line error " + clf.commandErrors.ToString() + " : " + clf.activeCommand.ToString());
					Current.Shutdown();
				}
				else
				{
					// Results of the background run come back through fields read in
					// worker_RunWorkerCompleted.
					m_worker = new BackgroundWorker
					{
						WorkerSupportsCancellation = true
					};
					m_worker.DoWork += worker_DoWork;
					m_worker.RunWorkerCompleted += worker_RunWorkerCompleted;
					Logger.Instance.WriteToLogInformation("BackgroundWorker starting");
					if (clf.activeSwitch == CommandSwitch.notitleoption)
					{
						noTitleBarMode = true;
					}
					m_worker.RunWorkerAsync(clf);
				}
			}
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Task cancellations are swallowed without signing out.
			if (e.Exception is TaskCanceledException)
			{
				e.Handled = true;
				return;
			}
			// Every other exception signs out first.
			ServerInfoFromINI.SignOut();
			if (e.Exception is MFARequiredException)
			{
				mfamode = true;
				MessageBox.Show(Functions.GetString("resMFA_Logout"), Functions.GetString("resMFAlabel"), MessageBoxButton.OK, MessageBoxImage.Hand);
				Current.Shutdown();
			}
			// A second exception exits with code -1 without being logged.
			if (AppExceptionOnce)
			{
				Current.Shutdown(-1);
				return;
			}
			// The first exception is marked handled so the app keeps running, then logged.
			AppExceptionOnce = true;
			e.Handled = true;
			Logger.Instance.WriteUnhandledException("Dispatcher exception", e.Exception);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Cancellation is checked once, at the start only.
			if ((sender as BackgroundWorker).CancellationPending)
			{
				e.Cancel = true;
				return;
			}
			Logger.Instance.WriteToLogInformation("showing waiting");
			if (clf.activeModule == null)
			{
				return;
			}
			// When the module checks for a running instance and a dashboard exists, the listed
			// commands are forwarded over mailslots and the worker returns before login;
			// LoginSuccess stays true, so the completion handler carries on.
			if (clf.activeModule.checksForRunning())
			{
				if (CheckLaunchForExistingDashboard(clf.activeModule.getUser(), clf.activeModule.getHost()))
				{
					Logger.Instance.WriteToLogInformation("Existing dashboard found " + clf.activeCommand.ToString());
					// Commands not listed here leave the switch and continue to the login path
					// below even when a dashboard exists.
					switch (clf.activeCommand)
					{
					case CommandModule.closestudy:
						SendCloseStudyToExistingDashboard();
						return;
					case CommandModule.logoff:
						SendLogoffToDashboard(clf.activeModule.getUser(), clf.activeModule.getHost());
						bMinimizeModuleSent = true;
						return;
					case CommandModule.minimize:
						SendMinimizeToDashboard();
						bMinimizeModuleSent = true;
						return;
					case CommandModule.restore:
						SendRestoreToDashboard();
						bMinimizeModuleSent = true;
						return;
					// Sends the dashboard back to its study list, waits a second, minimizes it,
					// then sends the MRN, if any, through the one-value overload, which yields
					// gotoListMRN|mrn.
					case CommandModule.listandminimize:
						SendCloseStudyToExistingDashboard();
						Thread.Sleep(1000);
						SendMinimizeToDashboard();
						bMinimizeModuleSent = true;
						{
							string mRN = clf.activeModule.getMRN();
							if (!string.IsNullOrEmpty(mRN))
							{
								SendStudyToExistingDashboard(mRN, clf.activeCommand);
							}
							return;
						}
					// Same reset, but restores the dashboard instead of minimizing, then sends
					// owner|mrn|gotoLIST_M_O.
					case CommandModule.list:
						SendCloseStudyToExistingDashboard();
						Thread.Sleep(1000);
						SendRestoreToDashboard();
						bMinimizeModuleSent = true;
						{
							string owner = clf.activeModule.getOwner();
							string mRN = clf.activeModule.getMRN();
							SendStudyToExistingDashboard(owner, mRN, clf.activeCommand);
							return;
						}
					// Owner plus accession is preferred and a study key is the fallback; with
					// neither, nothing is sent.
					case CommandModule.launchstudy:
					case CommandModule.reportandminimize:
					{
						string owner = clf.activeModule.getOwner();
						string accession = clf.activeModule.getAccession();
						string studyKey = clf.activeModule.getStudyKey();
						if (!string.IsNullOrEmpty(owner) && !string.IsNullOrEmpty(accession))
						{
							SendStudyToExistingDashboard(owner, accession, clf.activeCommand);
						}
						else if (!string.IsNullOrEmpty(studyKey))
						{
							SendStudyToExistingDashboard(studyKey, clf.activeCommand);
						}
						bREPORTModule = false;
						return;
					}
					}
				}
				else
				{
					Logger.Instance.WriteToLogInformation("NO Existing dashboard found");
					// Without a dashboard, launchstudy and reportandminimize are handled as a
					// report in this process.
					if (clf.activeCommand == CommandModule.launchstudy || clf.activeCommand == CommandModule.reportandminimize)
					{
						bREPORTModule = true;
					}
				}
			}
			// Closed once login finishes, whatever the result.
			JalmetixSplashScreen splashScreen = new JalmetixSplashScreen(null);
			string password = "";
			try
			{
				Logger.Instance.WriteToLogInformation("login with change password ");
				password = clf.activeModule.getPass();
				// The password value saml, in any case, prints a notice here; the value is still
				// passed to the login call.
				if (!string.IsNullOrEmpty(password) && password.Equals("saml", StringComparison.OrdinalIgnoreCase))
				{
					Console.WriteLine(Functions.GetString("resSAML"));
				}
				// A thrown exception counts as a failed login, the same as a false return.
				LoginSuccess = Common.PowerConsoleLoginWithChangePassword(null, clf.activeModule.getUser(), password, clf.activeModule.getHost(), clf.activeModule.getPort(), "", ref feedback, Common.LoginType.commandline);
			}
			catch (Exception ex)
			{
				Logger.Instance.WriteToLogInformation("Login Failed: " + ex.Message);
				LoginSuccess = false;
			}
			splashScreen.Close();
			// With saml the notice is printed again and the run continues, because the
			// LoginSuccess check is skipped.
			if (!string.IsNullOrEmpty(password) && password.Equals("saml", StringComparison.OrdinalIgnoreCase))
			{
				Console.WriteLine(Functions.GetString("resSAML"));
			}
			else if (!LoginSuccess)
			{
				// Failed login: print the feedback, dispose the logger and shut down with -1 on
				// the UI thread; the completion handler also sees LoginSuccess false.
				Console.WriteLine(feedback);
				Logger.Instance.Dispose();
				Current.Dispatcher.Invoke((Action)delegate
				{
					Current.Shutdown(-1);
				});
				return;
			}
			// Session setup after a successful login, ending with ServerInfoFromINI.SignIn.
			Common.SetMultiInstancesTempPath();
			Common.SetLanguage();
			global::SyroTec.Utils.JalmetixQRC.ValidatePqrHandle(global::SyroTec.Settings.settings.Hhandle_Query, null);
			Common.LoadProfiles();
			GetSetSettingfile.GetPicomPermanentPath();
			GetSetSettingfile.GetLocalCachePath();
			PCLayoutINI.InitialGlobalVariables();
			ServerInfoFromINI.SignIn();
			// These commands need no study; without a dashboard the completion handler opens the
			// study list window for them.
			switch (clf.activeCommand)
			{
			case CommandModule.logoff:
			case CommandModule.restore:
			case CommandModule.minimize:
			case CommandModule.list:
				return;
			}
			PatientStudyModel patientStudyModel = new PatientStudyModel();
			// Report path, taken for bREPORTModule or for report with an accession: owner plus
			// accession runs a query, otherwise the study key is set on the model.
			if (bREPORTModule || (clf.activeCommand == CommandModule.report && !string.IsNullOrEmpty(clf.activeModule.getAccession())))
			{
				string owner2 = clf.activeModule.getOwner();
				string accession2 = clf.activeModule.getAccession();
				string studyKey2 = clf.activeModule.getStudyKey();
				if (!string.IsNullOrEmpty(owner2) && !string.IsNullOrEmpty(accession2))
				{
					patientStudyModel.QueryOneStudyByOwnerAcc(owner2, accession2);
				}
				else if (!string.IsNullOrEmpty(studyKey2))
				{
					patientStudyModel.StudyKeyForQuery = studyKey2;
				}
			}
			else
			{
				// All other commands, including report without an accession, look the study up by
				// key.
				string studyKey3 = clf.activeModule.getStudyKey();
				patientStudyModel.StudyKeyForQuery = studyKey3;
			}
			// No study found: OneStudy stays null and the worker stops here.
			if (patientStudyModel.OneStudy == null)
			{
				return;
			}
			OneStudy = patientStudyModel.OneStudy;
			studyClass = DataAdapter.ConvertAsStudyClass(OneStudy);
			// Only report commands go on to load the cache path and priors.
			if (clf.activeCommand != CommandModule.report && !bREPORTModule)
			{
				return;
			}
			// Defaults to the permanent path; in cache mode a per-study folder is derived from
			// owner, UID and study date, and created if missing.
			CurStudy_PCachePath = global::SyroTec.Settings.settings.PICOMONLINE_Permanent_Path;
			if (global::SyroTec.Settings.settings.bCacheMode)
			{
				CurStudy_PCachePath = Functions.GetCachePath(global::SyroTec.Settings.settings.Hhandle_Query, studyClass.Owner, studyClass.UID, studyClass.iStudyDate);
				if (!string.IsNullOrEmpty(CurStudy_PCachePath) && !Directory.Exists(CurStudy_PCachePath))
				{
					Directory.CreateDirectory(CurStudy_PCachePath);
				}
			}
			// With Priors above zero the where clause comes from the study's date, body part, exam
			// code, description and modality under the priors settings; otherwise it is empty.
			string whereClause = ((global::SyroTec.Settings.settings.Priors > 0) ? StudyCentricEvents.GetPriorsWhereClause(studyClass.StudyDateTime, studyClass.Bodypart, studyClass.Examcode, studyClass.DESC, studyClass.Modality, PCLayoutINI.PriorsSetting.Instance.isBodyPart, PCLayoutINI.PriorsSetting.Instance.isExamCode, PCLayoutINI.PriorsSetting.Instance.isMatchMod, "") : "");
			dv_tmp = PriorsData.LoadData(studyClass.MRN, studyClass.Owner, studyClass.StudyKey, studyClass.StudyDateTime);
			string modalityFilter = PriorsData.FilterDataFromReleventModList(studyClass.Modality);
			if (!string.IsNullOrEmpty(modalityFilter))
			{
				// The modality filter is appended with AND, or used alone: clause A with filter B
				// gives "A AND B", an empty clause with filter B gives "B".
				whereClause += (string.IsNullOrEmpty(whereClause) ? modalityFilter : (" AND " + modalityFilter));
			}
			// SetSelectedData marks rows; Select keeps the ones with Selected=true, oldest first.
			drs = PriorsData.SetSelectedData(dv_tmp, whereClause, studyClass.StudyKey, studyClass.StudyDateTime, PCLayoutINI.PriorsSetting.Instance.isMatchDesc, studyClass.DESC).Table.Select("Selected=true", "StudyDate ASC");
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// Exit code -1 reaches Environment.Exit in App_Exit.
				if (!LoginSuccess)
				{
					Current.Dispatcher.Invoke((Action)delegate
					{
						Current.Shutdown(-1);
					});
					return;
				}
				// A study key that matches no study opens no window.
				if (OneStudy == null && clf.activeModule is StudyKeyCommandModule)
				{
					Console.Error.WriteLine("Command line error " + clf.commandErrors.ToString() + " : " + clf.activeCommand.ToString());
					Current.Shutdown();
					return;
				}
				// makemedia, addfile and managestudy open their module with the converted study or
				// the raw row and do not return here.
				if (clf.activeCommand == CommandModule.makemedia)
				{
					launchModules.MakeMedia(studyClass);
				}
				else if (clf.activeCommand == CommandModule.addfile)
				{
					launchModules.AddFile(studyClass);
				}
				else if (clf.activeCommand == CommandModule.managestudy)
				{
					launchModules.ManageStudy(OneStudy);
				}
				else if (clf.activeCommand == CommandModule.report || bREPORTModule || clf.activeCommand == CommandModule.reportandminimize)
				{
					// Opens the study list window with the true flag and sends the study from its
					// Loaded handler; returns before license clearing.
					if (clf.activeCommand == CommandModule.reportandminimize)
					{
						frmStudyCentric frmStudyCentric = new frmStudyCentric(true);
						frmStudyCentric.Loaded += frmStudyCentric_Loaded;
						frmStudyCentric.Show();
						return;
					}
					// Reading panel with the priors loaded by the worker; the source label is
					// DoubleClick for a launch turned report and RightClick_Report for an explicit
					// report.
					launchModules.ReadingPanel(studyClass, bREPORTModule ? "DoubleClick" : "RightClick_Report", dv_tmp, drs, CurStudy_PCachePath, clf.activeCommand == CommandModule.report || bREPORTModule);
				}
				else if (clf.activeCommand == CommandModule.minimize || clf.activeCommand == CommandModule.listandminimize || clf.activeCommand == CommandModule.list || clf.activeCommand == CommandModule.reportandminimize || clf.activeCommand == CommandModule.restore || clf.activeCommand == CommandModule.logoff)
				{
					// Forwarded commands just shut down this process.
					if (bMinimizeModuleSent)
					{
						Current.Dispatcher.Invoke((Action)Current.Shutdown);
						return;
					}
					frmStudyCentric frmStudyCentric2 = null;
					// The true flag is used except for restore and list.
					frmStudyCentric2 = ((clf.activeCommand != CommandModule.restore && clf.activeCommand != CommandModule.list) ? new frmStudyCentric(true) : new frmStudyCentric());
					// For list commands with an MRN, the study is sent once the window has loaded.
					if (clf.activeCommand == CommandModule.listandminimize || clf.activeCommand == CommandModule.list)
					{
						if (!string.IsNullOrEmpty(clf.activeModule.getMRN()))
						{
							frmStudyCentric2.Loaded += frmStudyCentric_Loaded;
						}
					}
					frmStudyCentric2.Show();
					return;
				}
				else if (clf.activeCommand == CommandModule.launchstudy || clf.activeCommand == CommandModule.closestudy)
				{
					Current.Dispatcher.Invoke((Action)Current.Shutdown);
					return;
				}
				// Reached after makemedia, addfile, managestudy and the reading panel branch, and
				// for commands no branch matches; exceptions anywhere above are swallowed.
				Common.ClearLicenseHandle(PCLayoutINI.GeneralSetting.Instance.bAutoUploadProfile, forceclear: false);
			}
			catch
			{
			}
			// report and makemedia end the process after their module call: dispatcher shutdown,
			// application shutdown, then killing the current process.
			if (clf.activeCommand == CommandModule.report || clf.activeCommand == CommandModule.makemedia)
			{
				Dispatcher.InvokeShutdown();
				Current.Dispatcher.Invoke((Action)Current.Shutdown);
				Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// Waits half a second on the UI thread, then sends the command line's study to the
		/// dashboard. Precedence is owner plus MRN, MRN alone, owner plus accession, then study
		/// key; each value is read only when the module supports it.
		/// </summary>
		private void frmStudyCentric_Loaded(object sender, RoutedEventArgs e)
		{
			Thread.Sleep(500);
			string owner = "";
			string accession = "";
			string studyKey = "";
			if (clf.activeModule.supportsOwner())
			{
				owner = clf.activeModule.getOwner();
			}
			if (clf.activeModule.supportsAccession())
			{
				accession = clf.activeModule.getAccession();
			}
			if (clf.activeModule.supportsStudyKey())
			{
				studyKey = clf.activeModule.getStudyKey();
			}
			if (clf.activeModule.supportsMRN() && !string.IsNullOrEmpty(clf.activeModule.getMRN()) && clf.activeModule.supportsOwner() && !string.IsNullOrEmpty(clf.activeModule.getOwner()))
			{
				SendStudyToExistingDashboard(owner, clf.activeModule.getMRN(), clf.activeCommand);
			}
			else if (clf.activeModule.supportsMRN() && !string.IsNullOrEmpty(clf.activeModule.getMRN()))
			{
				SendStudyToExistingDashboard(clf.activeModule.getMRN(), clf.activeCommand);
			}
			else if (!string.IsNullOrEmpty(owner) && !string.IsNullOrEmpty(accession))
			{
				SendStudyToExistingDashboard(owner, accession, clf.activeCommand);
			}
			else if (!string.IsNullOrEmpty(studyKey))
			{
				SendStudyToExistingDashboard(studyKey, clf.activeCommand);
			}
		}

		/// <summary>
		/// Returns false only when no dashboard is running; otherwise true, calling runningInstance
		/// for a non-empty username without using its result.
		/// </summary>
		private bool CheckLaunchForExistingDashboard(string username, string server)
		{
			bool hasDashboard = Common.hasOneDashboard();
			Logger.Instance.WriteToLogInformation(" hasDashboard is : " + hasDashboard);
			if (!hasDashboard)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(username))
			{
				ServerInfoFromINI.runningInstance(username, server);
				return true;
			}
			return true;
		}

		/// <summary>
		/// The same message goes to both mailslots.
		/// </summary>
		private void SendCloseStudyToExistingDashboard()
		{
			SendToDashboardMailSlot("gobackstudylist|");
			SendToSRIMailSlot("gobackstudylist|");
		}

		/// <summary>
		/// Logoff goes to the second mailslot first, then after 100 ms to the dashboard only if
		/// runningInstance confirms that user and server.
		/// </summary>
		private void SendLogoffToDashboard(string username, string server)
		{
			SendToSRIMailSlot("gologoff|");
			Thread.Sleep(100);
			if (ServerInfoFromINI.runningInstance(username, server))
			{
				SendToDashboardMailSlot("gologoff|");
			}
		}

		private void SendMinimizeToDashboard()
		{
			SendToDashboardMailSlot("setminstudylist|");
		}

		private void SendRestoreToDashboard()
		{
			SendToDashboardMailSlot("setrestorestudylist|");
		}

		/// <summary>
		/// Each send opens a new connection to a local Windows mailslot (\\.\mailslot\ prefix) and
		/// writes one pipe-delimited message.
		/// </summary>
		private void SendToDashboardMailSlot(string msg)
		{
			csMailSlot csMailSlot = new csMailSlot("\\\\.\\mailslot\\MelbeMexMailSlot");
			csMailSlot.Connect();
			Logger.Instance.WriteToLogInformation(" mailslot " + msg);
			csMailSlot.WriteMailslot(msg);
		}

		private void SendToSRIMailSlot(string msg)
		{
			csMailSlot csMailSlot = new csMailSlot("\\\\.\\mailslot\\PicomMSTransfer");
			csMailSlot.Connect();
			Logger.Instance.WriteToLogInformation(" SRI mailslot " + msg);
			csMailSlot.WriteMailslot(msg);
		}

		private void SendListMinimizeToExistingDashboard()
		{
			SendToDashboardMailSlot("listminimize|");
		}

		/// <summary>
		/// Three-part message owner|value|action, where value is an accession or MRN; owner O,
		/// accession 123 and reportandminimize give "O|123|gotoreportingMIN".
		/// </summary>
		private void SendStudyToExistingDashboard(string owner, string accnoORmrn, CommandModule activeCommand)
		{
			Logger.Instance.WriteToLogInformation(" mailslot SendStudyToExistingDashboard");
			if (activeCommand == CommandModule.reportandminimize)
			{
				SendToDashboardMailSlot(owner + "|" + accnoORmrn + "|gotoreportingMIN");
				return;
			}
			if (activeCommand == CommandModule.list || activeCommand == CommandModule.listandminimize)
			{
				SendToDashboardMailSlot(owner + "|" + accnoORmrn + "|gotoLIST_M_O");
				return;
			}
			string msg = owner + "|" + accnoORmrn + "|gotoreporting";
			SendToDashboardMailSlot(msg);
		}

		/// <summary>
		/// Two-part message with the action first, the reverse of the three-part form; key 42 with
		/// report gives "gotoreportingSK|42", and listandminimize sends an MRN here under
		/// gotoListMRN.
		/// </summary>
		private void SendStudyToExistingDashboard(string studyKey, CommandModule activeCommand)
		{
			string msg = "";
			Logger.Instance.WriteToLogInformation(" mailslot gotoreportingSK");
			if (activeCommand == CommandModule.reportandminimize)
			{
				msg = "gotoreportingMIN|" + studyKey;
			}
			else if (activeCommand == CommandModule.listandminimize)
			{
				msg = "gotoListMRN|" + studyKey;
			}
			else
			{
				msg = "gotoreportingSK|" + studyKey;
			}
			SendToDashboardMailSlot(msg);
		}

		/// <summary>
		/// Singletons are cleared, and then Environment.Exit ends the process at once with the
		/// application's exit code, so a failed command line login still exits with -1.
		/// </summary>
		private void App_Exit(object sender, ExitEventArgs e)
		{
			if (global::SyroTec.Settings.settings.SpeechMikeInitial)
			{
				SpeechMikeClass.Instance.DeInitialized();
			}
			SpeechMikeClass.Instance = null;
			Logger.Instance = null;
			LanguageChangedEvent = null;
			Instance = null;
			Dispatcher.InvokeShutdown();
			Environment.Exit(e.ApplicationExitCode);
		}

		/// <summary>
		/// Sets both thread cultures and CurrentLang, raises LanguageChangedEvent, then swaps the
		/// dictionary. en-GB falls back to the US file when its own is missing, while en-US and
		/// en-AU always use the US file. An invalid culture name or a load error shows a dialog
		/// instead of throwing.
		/// </summary>
		public void SwitchLanguage(string inFiveCharLang)
		{
			try
			{
				CultureInfo cultureInfo = new CultureInfo(inFiveCharLang);
				Thread.CurrentThread.CurrentCulture = cultureInfo;
				Thread.CurrentThread.CurrentUICulture = cultureInfo;
				global::SyroTec.Settings.settings.CurrentLang = cultureInfo.Name;
				if (this.LanguageChangedEvent != null)
				{
					this.LanguageChangedEvent(this, new EventArgs());
				}
				string locXAMLFilePath = GetLocXAMLFilePath(inFiveCharLang);
				if (inFiveCharLang.Equals("en-GB") && !File.Exists(locXAMLFilePath))
				{
					LoadDefaultUS();
				}
				else if (!inFiveCharLang.Equals("en-US") && !inFiveCharLang.Equals("en-AU"))
				{
					SetLanguageResourceDictionary(locXAMLFilePath);
				}
				else
				{
					LoadDefaultUS();
				}
			}
			catch (Exception ex)
			{
				frmDialog dialog = new frmDialog("Error in SwitchLanguage to " + inFiveCharLang + ":" + ex.Message, "", false, false, false, "OK", "", "");
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// The US English dictionary, the one the constructor loads for an en-US culture.
		/// </summary>
		private void LoadDefaultUS()
		{
			SetLanguageResourceDictionary(GetLocXAMLFilePath("en-US"));
		}

		private string GetLocXAMLFilePath(string inFiveCharLang)
		{
			// For example, de-DE gives LocalizationDictionary.de-DE.xaml inside PicomLangFolder.
			string path = "LocalizationDictionary." + inFiveCharLang + ".xaml";
			return Path.Combine(global::SyroTec.Settings.settings.PicomLangFolder, path);
		}

		private void SetLanguageResourceDictionary(string inFile)
		{
			// A missing file leaves the resources unchanged.
			if (File.Exists(inFile))
			{
				ResourceDictionary dictionary = new ResourceDictionary();
				dictionary.Source = new Uri(inFile);
				int index = -1;
				// A file Uri uses forward slashes, so a dictionary loaded here matches
				// /LocalizationDictionary. on the next switch and is replaced in place rather than
				// stacked; the first match wins.
				for (int i = 0; i < Resources.MergedDictionaries.Count; i++)
				{
					if (Resources.MergedDictionaries[i].Source.ToString().Contains("/LocalizationDictionary."))
					{
						index = i;
						break;
					}
				}
				if (index == -1)
				{
					Resources.MergedDictionaries.Add(dictionary);
				}
				else
				{
					Resources.MergedDictionaries[index] = dictionary;
				}
			}
		}
	}
}
