/*
 * Starts and runs the Midador Search desktop process. Main checks the registry values and the
 * application data folder, then uses a named mutex so that only the first instance constructs
 * FHMain. A later instance forwards its arguments through a CopyData channel and brings the first
 * window forward. The FHMain constructor checks the OS and the index version, creates the shared
 * API and SearchEngine, and then either starts a low-priority builder thread with a scheduler that
 * throttles it, or attaches to a remote index. The builder and the UI talk through static flags
 * such as DeleteIndex, MoveIndex, EBS.bStartBuild and Constants.CancelBuild, which the builder
 * polls between builds and during its timed sleeps.
 */
namespace Evbedex
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Threading;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using Evbedex.GUI;
	using Midador;
	using Diagnostics = System.Diagnostics;
	/// <summary>
	/// Midador Search Main Control
	/// </summary>
	public class FHMain : System.Windows.Forms.Control
	{
		#region Constants
		/// <summary>
		/// Show commands for ShowWindowAsync: 1 restores a window to its normal size and position,
		/// and 3 maximizes it.
		/// </summary>
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMAXIMIZED = 3;
		/// <summary>
		/// Windows sends this message (0x11) to ask whether the session may end; WndProc answers
		/// it.
		/// </summary>
		private const int WM_QUERYENDSESSION = 0x11;
		#endregion

		#region Declarations

		/// <summary>
		/// Shared by every thread: the builder, scheduler and UI all reach the index database (DBW)
		/// and the EFS store through this one instance.
		/// </summary>
		public static Midador.API API;
		/// <summary>
		/// Holds the main form (G), the builder and the start and pause flags that DoBuild polls.
		/// </summary>
		public static SearchEngine EBS;

		/// <summary>
		/// Request flags that the builder thread consumes: it runs DoDeleteIndex or DoMoveIndex and
		/// then clears the flag.
		/// </summary>
		public static bool DeleteIndex;
		public static bool MoveIndex;

		/// <summary>
		/// Set once shutdown starts, so exceptions raised by aborting the builder are not shown as
		/// indexer errors.
		/// </summary>
		public static bool ExitInProgress;

		private static bool autoRun = false;

		public static event MaxFilesEventHandler MaxFiles;

		public static event MoveInfoEventHandler MoveInfo;

		private static bool bBuilderRunning = false;
		/// <summary>
		/// Holds the Folders registry value read by RegistryGood.
		/// </summary>
		private static string sFolders;

		private Thread tAbout;
		private Thread tBuilder;
		private Thread tScheduler;

		public static TextBox TraceWindow;

		private IntPtr handle;

		/// <summary>
		/// True only when this process acquired fhMutex in Main, so Dispose releases only a mutex
		/// it holds.
		/// </summary>
		private static bool mutexOwned;
		private static Mutex fhMutex;

		/// <summary>
		/// ReadArgs joins words from this field, so Main must assign it before calling ReadArgs.
		/// </summary>
		public static string[] commandLineArgs;
		public static string argsString;

		/// <summary>
		/// Kept open after ValidClient succeeds for a registered license, so later checks return
		/// early on Opened.
		/// </summary>
		private static ClearFileBlock LicenseFile;

		[DllImport("user32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		/// <summary>
		/// Fires four seconds after doAbout starts and closes the about box.
		/// </summary>
		System.Threading.Timer aboutCloseTimer;
		#endregion

		#region Main
		/// <summary>
		/// Creates main control
		/// </summary>
		public FHMain()
		{
			string OS;

			autoRun = false;
			LicenseFile = new ClearFileBlock();
			MoveIndex = false;
			ExitInProgress = false;

			Thread.CurrentThread.Name = Constants.MAIN_THREAD_NAME;

			// Every early return in this constructor skips the message loop, so Main returns and
			// the process ends.
			if (!this.Running2kOrXP())
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Win32NT:
						OS = "Windows NT";
						break;
                    case PlatformID.Win32Windows:
                            // Win32Windows with minor version 90 is reported as Windows Me; any
                            // other minor version is reported as Windows 9x.
                            if(Environment.OSVersion.Version.Minor == 90)
                            {
                                OS = "Windows Me";
                            }
                            else
                            {
                                OS = "Windows 9x";
                            }
                            break;
					default:
						OS = "Your operating system";
						break;
				}

				MessageBox.Show("Midador Search is designed to run on Windows 2000 and Windows XP." +
					"\n" + OS + " is not supported.", "Operating System Not Compatible", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				// Autorun is recognized only when -auto, in any case, is the sole argument.
				// argsString is then cleared, so the about box rule below treats the start as
				// having no arguments.
				if(commandLineArgs.Length == 1)
				{
					if(commandLineArgs[0].ToLower() == "-auto")
					{
						autoRun = true;
						WriteDebugLine("Autorun mode.");
						argsString = "";
					}
				}
			}
			catch(Exception err)
			{
				Utilities.ShowErrorMessage("found a problem with autorun mode.", err.Message);
				return;
			}

			bBuilderRunning = false;

			try
			{
				API = new Midador.API();
				EBS = new SearchEngine();
			}
			catch (Exception err)
			{
				// This will fail if this process is already running, and a copy of this data 
				//  was already sent to the first process.
				Utilities.ShowErrorMessage("could not create the search engine.", err.Message);
				return;
			}
			// Covers failures that the SearchEngine records in CaughtException instead of
			// throwing.
			if(EBS.CaughtException) return;

			Constants.DEFAULT_WIDTH = Constants.DEFAULT_WIDTH * 1000;
			RegistryKey key;
			try 
			{
				// RegistryGood has already proved that this key and its ApplicationData value
				// exist, so key is expected to be non-null here.
				key = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY);
			} 
			catch (Exception err)
			{
				Utilities.ShowErrorMessage("could not access configuration values.", err.Message);
				return;
			}
			// All three preference files live in the ApplicationData folder; DoMoveIndex later
			// points them at a new folder.
			UserPrefs.Init((string) key.GetValue("ApplicationData") + @"\fhprefs.dat", (string) key.GetValue("ApplicationData") + @"\emailprefs.dat",
				(string) key.GetValue("ApplicationData") + @"\tabsettings.dat");
			try
			{
				key.Close();
			}
			catch (Exception err)
			{
				Utilities.ShowErrorMessage("could not release configuration values.", err.Message);
			}

			try
			{
				EBS.G = new Evbedex.GUI.MainForm(Notes.isBigEndian);
			}
			catch (Exception err)
			{
				Utilities.ShowErrorMessage("failed startup notation checks.", err.Message);
				return;
			}

			// A local build runs only when both Notes.isBigEndian and Constants.Sandals are false:
			// the index version is checked and then the builder and scheduler start. Otherwise the
			// client attaches to the index folder and checks the version only if an index was
			// opened.
			if (!Notes.isBigEndian && !Constants.Sandals)
			{
				if (!CheckDbVersion())
				{
					return;
				}
				else
				{
					try
					{
						WriteDebugLine("FHMain constructor: Started builder thread");
						// The builder must exist before the scheduler starts, because DoSchedule
						// suspends and resumes tBuilder.
						tBuilder = new Thread(new ThreadStart(DoBuild));
						tBuilder.Name = "Builder";
						tBuilder.Priority = ThreadPriority.Lowest;
						tBuilder.Start();

						tScheduler = new Thread(new ThreadStart(DoSchedule));
						tScheduler.Name = "Scheduler";
						tScheduler.Priority = ThreadPriority.Normal;
						tScheduler.Start();
					}
					catch (Exception err)
					{
						Utilities.ShowErrorMessage("could not create indexing task.", err.Message);
						return;
					}
				}
			}
			else
			{
				//update index data remote path now
				try
				{
					if (!Notes.isBigEndian)
					{
						// Reopens the index folder named in Constants.sIndexData and sets
						// EBS.G.HaveIndex from the license and EFS checks.
						ChangeRemoteIndex(Constants.sIndexData);
					}
					EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Busy);
					EBS.G.ToolTips_Enable();
					if (EBS.G.HaveIndex)
					{
						if (!CheckDbVersion())
						{
							return;
						}
					}
				}
				catch (Exception err)
				{
					Utilities.ShowErrorMessage("could not initialize status bar in idle mode.", err.Message);
					return;
				}
			}

			try
			{
				// ThreadExit fires for each exiting UI thread; OnApplicationExit ignores every
				// thread except the main one.
				Application.ThreadExit += new EventHandler(this.OnApplicationExit);
			}
			catch (Exception err)
			{
				Utilities.ShowErrorMessage("could not create exit event handler.", err.Message);
				return;
			}
			try
			{
				// Keeps this control hidden; it exists only to receive window messages.
				this.VisibleChanged += new EventHandler(this.OnVisibleChanged);
			}
			catch (Exception err)
			{
				Utilities.ShowErrorMessage("could not create visible changed event handler.", err.Message);
				return;
			}

			// The about box appears only on a start without arguments and only when the preference
			// allows it. It runs on its own thread so startup continues.
			if(UserPrefs.user.ShowAboutBox && argsString.Length == 0)
			{
				try
				{
					tAbout = new Thread(new ThreadStart(doAbout));
					tAbout.Name = "About";
					tAbout.Priority = ThreadPriority.Lowest;
					tAbout.Start();
				}
				catch (Exception err)
				{
					Utilities.ShowErrorMessage("could not display about dialog.", err.Message);
					return;
				}
			}

			// In autorun mode the message loop runs with no form shown; otherwise it runs until
			// the main form closes.
			if (FHMain.AutoRun)
			{
				Application.Run();
			}
			else
			{
				try
				{
					Application.Run(EBS.G);
				}
				catch (ObjectDisposedException)
				{
					// A disposed main form ends the loop, and the builder and about threads are
					// aborted so that these foreground threads do not keep the process alive.
					Application.Exit();
					Application.ExitThread();
					if (tBuilder != null)
					{
						tBuilder.Abort();
					}
					if (tAbout != null)
					{
						tAbout.Abort();
					}
				}
			}
		}
		/// <summary>
		/// Returns false only when the user cancels after an incompatible index is found, and the
		/// caller then ends startup. When no database is available, or the reader opens, it returns
		/// true.
		/// </summary>
		private static bool CheckDbVersion()
		{
			string sErrMsg;

			//Open reader to see if we're clear to start up (server is up with matching version,
			//or local build)
			DatabaseWrapper dbr = new DatabaseWrapper();
			if (dbr.PrimaryDbAvailable || dbr.SecondaryDbAvailable)
			{
                if (!dbr.OpenDatabaseReader(TraceWindow, out sErrMsg))
				{
					string s;
					if (Constants.Loafers)
					{
						s = "Midador Search found an index that is not compatible with " +
							"this version of the program, " + Constants.VersionBuild + "." +
							"\r\n" +
							"\r\nIf you want to use this version of Midador Search, you must " +
							"locate an index of the correct version.  " +
							"Click OK to continue, select Options | Preferences from the menu, and then select the Server tab." +
							"\r\n" +
							"\r\nIf you are not sure what to do, click Cancel to exit Midador Search and contact your network administrator for more information";
					}
					else
					{
						s = "Midador Search found an index that is not compatible with " +
							"this version of the program, " + Constants.VersionBuild + "." +
							"\r\n" +
							"\r\nIf you want to use this version of Midador Search, " +
							"the index must be rebuilt.  " +
							"Click OK to rebuild the index." +
							"\r\n" +
							"\r\nIf you want to use the existing index, click Cancel to exit this version of Midador Search and then start Midador Search version " +
							sErrMsg + ".";
					}
					OkCancelForm nif = new OkCancelForm(s, DialogResult.Cancel);
					// Both readers and the EFS store are closed before the dialog, so the index
					// files are no longer held if OK deletes them.
					dbr.CloseDatabaseReader();

					API.DBW.CloseDatabaseReader();
					API.Efs.Close();

					if (nif.ShowDialog() == DialogResult.OK)
					{
						// In this edition OK only continues to the server choice; the index stays.
						if (Constants.Loafers)
						{
							return true;
						}
						// Deleting the database and the EFS file forces the next build to start
						// from scratch.
						dbr.DeleteDatabase();
						File.Delete(Constants.sIndexData + "\\" + Constants.EFS_FILENAME);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					dbr.CloseDatabaseReader();
				}
			}
			return true;
		}
		#endregion

		#region Main entry point
		[STAThread]
		static void Main(string[] args)
		{
			// RegistryGood must run first: it fills Constants.sUserData, which AppDataFolderGood
			// checks, and sInstallFolder, which becomes the working directory.
			if (!RegistryGood())
			{
				return;
			}

			if (!AppDataFolderGood())
			{
				return;
			}

			Notes.Check();

			Directory.SetCurrentDirectory(Constants.sInstallFolder);

			commandLineArgs = args;
			argsString = Evbedex.FHMain.ReadArgs(commandLineArgs);

			new Constants();

			// Requests initial ownership of the named mutex. WaitOne(0) then succeeds at once in
			// the creating process, and returns false at once when another process holds the
			// mutex.
			fhMutex = new Mutex(true, Constants.sMutexName);
			if (fhMutex.WaitOne(0, false))
			{
				mutexOwned = true;
				new FHMain();
			}
			else
			{
				try
				{ // Try to send the data (args) to the first process.
					// A second instance builds a MainForm only to get a window handle for the
					// CopyData channel, then sends the joined arguments to the running instance.
					Evbedex.GUI.MainForm form = new GUI.MainForm();
					CopyData cd = new CopyData();
					cd.AssignHandle (form.Handle);
					cd.Channels.Add("MidadorSearchArgs");
					cd.Channels["MidadorSearchArgs"].Send(argsString);
				}
				catch
				{    
				}
				// If the first process is not running, start program.
				try 
				{
					// When no other instance is found, the null result makes the next call throw,
					// and the empty catch lets this process exit quietly.
					Diagnostics.Process instance = Single_RunningInstance();
					Single_HandleRunningInstance(instance);
				}
				catch 
				{
				}
			}
		}
		#endregion

		/// <summary>
		/// Finds another process with the same name and the same executable path. A process whose
		/// main module cannot be read is skipped by the empty catch.
		/// </summary>
		static Diagnostics.Process Single_RunningInstance()
		{
			Diagnostics.Process current = Diagnostics.Process.GetCurrentProcess(); 
			Diagnostics.Process[] processes = Diagnostics.Process.GetProcessesByName(current.ProcessName);
			//Loop through the running processes in with the same name (There can be more tha one!)
			foreach (Diagnostics.Process process in processes) 
			{ 
				//Ignore the current process
				try
				{
					if (process.Id != current.Id) 
					{ 
						if (current.MainModule.FileName == process.MainModule.FileName) 
						{
							// Return the other process instance. 
							return process; 
						}
					} 
				} 
				catch
				{
				}
			} 
			//No other instance was found 
			return null; 
		}

		/// <summary>
		/// Stores the handle as an int under MainWindowHandle, where BringMainFormToFront and
		/// MainWindowHandleExists read it.
		/// </summary>
		private void Single_WriteHandleKey(IntPtr handle, string registryKey)
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(registryKey);
			rk.SetValue("MainWindowHandle", (int)handle);
		}

		static void Single_HandleRunningInstance(Diagnostics.Process instance)
		{
			// When the other process reports a zero main window handle, the handle saved in the
			// registry is used instead.
			if (instance.MainWindowHandle.ToInt32() == 0)
			{
				BringMainFormToFront(false);
			}
			else
			{
				ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
				SetForegroundWindow(instance.MainWindowHandle);
			}
		}

		public static void BringMainFormToFront(bool Maximize)
		{
			// Locking Registry.CurrentUser serializes this with the other registry writes in this
			// process that lock the same object. Maximize chooses SW_SHOWMAXIMIZED over
			// SW_SHOWNORMAL.
			lock (Registry.CurrentUser)
			{
				RegistryKey key;
				key = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY);
				IntPtr hWnd = new IntPtr((int) key.GetValue("MainWindowHandle"));

				if (!Maximize)
				{
					ShowWindowAsync(hWnd, SW_SHOWNORMAL);
				}
				else
				{
					ShowWindowAsync(hWnd, SW_SHOWMAXIMIZED);
				}
				SetForegroundWindow(hWnd);
				key.Close();
			}
		}

		public static bool MainWindowHandleExists()
		{
			RegistryKey key;
			key = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY);
			int handle = (int) key.GetValue("MainWindowHandle");
			key.Close();

			// A stored value of 0 means no main window handle was recorded.
			if (handle == 0)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public static void BringFormToFront(IntPtr handle)
		{
			SetForegroundWindow(handle);
		}

		/// <summary>
		/// Reads each required value to prove the installation is intact, then sets the user data,
		/// index, install and help paths in Constants.
		/// </summary>
		private static bool RegistryGood()
		{
			string sValue;
			string sAppData;
			string sInstallFolder;
			try 
			{
				RegistryKey key;
				key = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY, true);
				// Each value is read only to prove it exists; a missing value throws and triggers
				// the reinstall message. sValue ends up holding Folders.
				sAppData = key.GetValue("ApplicationData").ToString();
				sValue = key.GetValue("Extensions").ToString();
				sValue = key.GetValue("AllowBuild").ToString();
				sValue = key.GetValue("NavigatorNag").ToString();
				sValue = key.GetValue("Folders").ToString();
				sInstallFolder = key.GetValue("InstallFolder").ToString();

				Constants.sUserData = sAppData;
				// In the Sandals edition the index folder comes from IndexData, which is created
				// empty if it is absent; otherwise the index lives in the user data folder.
				if (Constants.Sandals)
				{
					try
					{
						Constants.sIndexData = "";
						if (key.GetValue("IndexData") == null)
						{
							key.SetValue("IndexData",  "");
						}
						Constants.sIndexData = key.GetValue("IndexData").ToString();
					} 
					catch (Exception err) 
					{
						// This failure only shows a message; the method still returns true with
						// sIndexData left empty.
						new InformationForm("Remote index folder cannot be accessed.  " +
							"Installation of Midador Search was not successful or " +
							"has been corrupted.  Please try re-installing Midador Search." +
							"  Additional Information:  " + err.Message);
			
					}
				}
				else
				{
					Constants.sIndexData = Constants.sUserData;
				}
				key.Close();
			} 
			catch 
			{
				new InformationForm("One or more registry entries cannot be accessed.  " +
					"Installation of Midador Search was not successful or " +
					"has been corrupted.  Please try re-installing Midador Search.");
				return false;
			}

			sFolders = sValue;
			Constants.sInstallFolder = sInstallFolder;
			Constants.sHelpPath = sInstallFolder + "\\" + Constants.HELPFILE;

			return true;
		}

		private bool Running2kOrXP()
		{
			// Win32NT or Unix with major version 5 or above returns true; any other platform, or
			// an earlier version, returns false.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Unix)
			{ 
				if (Environment.OSVersion.Version.Major >= 5)
				{
					return true;
				}
			}
			return false;
		}

		private static bool AppDataFolderGood()
		{
			try 
			{
				FileAttributes fa;

				FileInfo fi = new FileInfo(Constants.sUserData);
				fa = fi.Attributes;

				// E1 means the path exists but is not a folder. E2 means its attributes could not
				// be read, as happens when the path does not exist.
				if ((fa & FileAttributes.Directory) != FileAttributes.Directory)
				{
					new InformationForm("E1 Cannot access the application data folder: " + Constants.sUserData + ".    " +
						"Installation of Midador Search was not successful or " +
						"has been corrupted.  Please try re-installing Midador Search.");
					return false;
				}
			} 
			catch 
			{
				new InformationForm("E2 Cannot access the application data folder: " + Constants.sUserData + ".    " +
					"Installation of Midador Search was not successful or " +
					"has been corrupted.  Please try re-installing Midador Search.");
				return false;
			}
			return true;
		}

		public static bool IndexExists()
		{
			// The index counts as present when primary.il exists in the index folder.
			FileInfo fi = new FileInfo(Constants.sIndexData + @"\primary.il");

			return fi.Exists;
		}
		public static bool AutoRun
		{
			get 
			{
				return autoRun;
			}
		}

		public static void WriteDebugLine(string text)
		{
		}

		private void doAbout()
		{
			AboutForm about = new AboutForm(true);
			TimerCallback timerDelegate = new TimerCallback(HideAboutWindow);
			// The timer first fires after 4000 ms on a thread-pool thread and closes the dialog.
			// That ends ShowDialog and lets the about thread finish.
			aboutCloseTimer = new System.Threading.Timer(timerDelegate, about, 4000, 4000);
			about.ShowDialog();
		}

		private void HideAboutWindow(object about)
		{
			((AboutForm) about).Close();
			if (aboutCloseTimer != null)
			{
				aboutCloseTimer.Dispose();
			}
		}

		
		public static void DoDeleteIndex()
		{

			try
			{
				RegistryKey key;

				//set build allowed to false
				lock (Registry.CurrentUser)
				{
					key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					// AllowBuild is set to false in the registry before the index files are
					// removed.
					key.SetValue("AllowBuild", "false");
					key.Close();
				}

				//Close and delete these so they can be recreated correctly at next startup.
				API.DBW.DeleteDatabase();
				API.Efs.Recreate();

				// These two calls reschedule the disk update timer so it fires immediately and
				// then every five minutes.
				EBS.G.diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0));
				EBS.G.diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0, 0, 5, 0, 0));

			}
			catch (Exception er)
			{
				string s = "Delete Index function encountered an exception: " + er.Message;
				Log.Msg(s);

				Utilities.ShowErrorMessage(s, er.StackTrace);
			}
		}
		/// <summary>
		/// Moves the preferences, database, EFS file and log to MoveLocation, then repoints the
		/// registry and Constants paths. An empty MoveLocation does nothing.
		/// </summary>
		public static void DoMoveIndex()
		{
			if (MoveLocation == "")
			{
				return;
			}

			// Locking API.DBW keeps CloseRemoteIndex, which locks the same object, from running
			// during the move.
			lock (API.DBW)
			{
				try
				{
					string oldFolder;
					UserPrefs.user.SetFile(MoveLocation + @"\fhprefs.dat");
					UserPrefs.email.SetFile(MoveLocation + @"\emailprefs.dat");
					UserPrefs.tabs.SetFile(MoveLocation + @"\tabsettings.dat");

					// The old folder is saved before sUserData changes, so it can be removed
					// afterwards.
					oldFolder = Constants.sUserData;
					lock (Registry.CurrentUser)
					{
						RegistryKey key;
						key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);

						Database.CleanupAppDir();
					
						//If this isn't a Midador 1 Client set allow build to false and move build files
						if (!Constants.Sandals)
						{
							key.SetValue("AllowBuild", "false");

							// The EFS store is closed before its file is moved and is reopened
							// from the new path afterwards.
							API.Efs.Close();
						
							API.DBW.MoveDatabase(MoveLocation);

							// MoveInfo is invoked through the main form, so its handlers run on
							// the UI thread. The final call, with an empty message and true, marks
							// the end of the move.
							EBS.G.Invoke(MoveInfo, new object[] { @"Moving other database files...", false });
							File.Move(Constants.EFS_PATH, MoveLocation + @"\" + Constants.EFS_FILENAME);
							Constants.EFS_PATH = MoveLocation + @"\" + Constants.EFS_FILENAME;
						
							EBS.Builder.IndexDirPath = MoveLocation;

							API.Efs.Open(Constants.EFS_PATH, false);

							//Move the log file - fhs.log
							if(File.Exists(Constants.sUserData + "\\fhs.log"))
							{
								File.Move(Constants.sUserData + "\\fhs.log", MoveLocation + "\\fhs.log");
							}
						}
					
						//Point the user log data at new directory
						if (Constants.Sandals)
						{
							Constants.sUserData = MoveLocation;
							key.SetValue("ApplicationData", MoveLocation);
						}
						else
						{
							Constants.sIndexData = MoveLocation;
							Constants.sUserData = MoveLocation;
							key.SetValue("IndexData", MoveLocation);
							key.SetValue("ApplicationData", MoveLocation);
						}
						key.Close();
					}

					//delete old folder if exists and is empty - delete is non-recursive and will fail if non empty
					try
					{
						Directory.Delete(oldFolder + @"\temp", false);
					}
					catch
					{
					}

					try
					{
						Directory.Delete(oldFolder, false);	
					}
					catch
					{
					}

					if (!Constants.Sandals)
					{
						EBS.G.diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0));
						EBS.G.diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0, 0, 5, 0, 0));
					}
					EBS.G.Invoke(MoveInfo, new object[] { @"", true });
				}
				catch (Exception er)
				{
					string s = "Move Index function encountered an exception: " + er.Message;
					Log.Msg(s);

					Utilities.ShowErrorMessage(s, er.StackTrace);
				}
			}
		}
		/// <summary>
		/// Builder thread body: it waits for a first request, then loops forever. Each pass builds,
		/// handles delete, move and scan requests, and sleeps between builds.
		/// </summary>
		private void DoBuild()
		{
			int time, times;
			bool maxFilesReported = false;
			// autoBuild stays true only when a request was already set as this thread started,
			// since one second of waiting clears it. An auto start skips the first build and
			// instead waits five sleep units before asking for one.
			bool autoBuild = true;

			bBuilderRunning = true;

			// Wait for the main process to come up and to notify builder.
			while (!EBS.bStartBuild && !DeleteIndex && !MoveIndex && !Constants.ScanFolders)
			{
				Thread.Sleep(1000);
				autoBuild = false;
			}

			if (DeleteIndex == true)
			{
				DoDeleteIndex();
				DeleteIndex = false;
			}

			if (MoveIndex == true)
			{
				DoMoveIndex();
				MoveIndex = false;
			}

			if (Constants.ScanFolders)
			{
				EBS.scan_folders();
			}

			for (;;)
			{
				while (!EBS.ReadyToBuild)
				{
					Thread.Sleep(1000);
				}

				// Be sure the user didn't just change the build mode
				if (!autoBuild)
				{
					// TimeCheck blocks here while the clock is outside the allowed indexing hours.
					TimeCheck();
					if (!Constants.CancelBuild && EBS.bStartBuild)
					{
						Log.Open();
						// bStartBuild is cleared before the build, so a request raised during this
						// build triggers the next one.
						EBS.bStartBuild = false;
						EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Indexing);
						EBS.G.StatusBar_Refresh(FHStatusBarMode.Blank);
						try
						{
							EBS.do_builder(TraceWindow, 0, false);
						}
						catch (Exception er)
						{
							if (!ExitInProgress)
							{
								string s = "The indexer encountered an exception: " + er.Message;
								Log.Msg(s);
								Utilities.ShowErrorMessage(s, er.StackTrace);
							}
						}
						Log.Close();
					}
				}
				else
				{
					// On an auto start the build is skipped and any pending cancel is cleared.
					Constants.CancelBuild = false;
				}
				// The max-files notice is raised at most once per builder thread, and only on a
				// pass that was not an auto start.
				if ((EBS.Builder.ReachedMaxFiles) && (!maxFilesReported) && (!autoBuild))
				{
					if (MaxFiles != null)
					{
						EBS.G.Invoke(MaxFiles, new object[] { true });
					}
					maxFilesReported = true;
				}
				GC.Collect();

				if (DeleteIndex == true)
				{
					DoDeleteIndex();
					DeleteIndex = false;
				}

				if (MoveIndex == true)
				{
					DoMoveIndex();
					MoveIndex = false;
				}

				// After a cancel or scan request the builder shows Stopped. It then waits for a
				// start, a delete, move or scan request, or a still-pending auto start.
				if (Constants.CancelBuild || Constants.ScanFolders)
				{
					EBS.G.StatusBar_Refresh(FHStatusBarMode.Stopped);
					EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Stopped);
					Constants.CancelBuild = false;
					Constants.ScanFolders = false;
					EBS.bBuildStopped = true;
					// ... and Wait for the main process to come up and to notify builder.
					while (!EBS.bStartBuild && !(!EBS.bStartBuild && autoBuild || DeleteIndex || MoveIndex || Constants.ScanFolders)) 
					{
						Thread.Sleep(1000);
					}
					EBS.bBuildStopped = false;
				}
				else
				{
					EBS.bBuildStopped = false;
					EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Timeout);
					// times holds a snapshot of the sleep interval so that a change in preferences
					// can be noticed during the wait.
					times = UserPrefs.user.IndexSleepTime;
					if (autoBuild)
					{
						time = 5;
						EBS.bStartBuild = false;
					}
					else
					{
						time = UserPrefs.user.IndexSleepTime;
					}
					// Each unit is up to 30 sleeps of 2 s, about one minute. IndexSleepTime 10
					// therefore waits about ten minutes, and an auto start waits 5 units.
					for ( ; time > 0; time--)
					{
						TimeCheck();
						if (EBS.bStartBuild)
						{
							break;  // for (; time > 0;...
						}
						// Provide a little activity in the status bar.
						EBS.G.StatusBar_SetPauseTime(time);
						EBS.G.StatusBar_Refresh(FHStatusBarMode.Sleeping);
						// Wait a little bit at a time so we can recognize a build request quickly.
						for (int k = 0 ; k < 30; k++)
						{
							Thread.Sleep(2000);
							TimeCheck();
							if (EBS.bStartBuild)
							{
								break;
							}
							else
							{
								if (times != UserPrefs.user.IndexSleepTime)
								{
									break;
								}
							}
							// While paused, the countdown stops here until the pause clears or a
							// start or cancel request arrives.
							while (EBS.bPauseBuild)
							{
								EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Paused);
								EBS.G.StatusBar_Refresh(FHStatusBarMode.Sleeping);
								Thread.Sleep(2000);
								if (EBS.bStartBuild || Constants.CancelBuild)
								{
									break;
								}
							}
							if (EBS.bStartBuild || Constants.CancelBuild)
							{
								break;
							}
						}
						// Restart time enumeration if the interval in UserPrefs changed
						if (times != UserPrefs.user.IndexSleepTime)
						{
							// Setting time to the new interval plus one offsets the loop's
							// decrement: a change from 10 to 20 makes time 21, which becomes 20
							// before the next pass.
							times = UserPrefs.user.IndexSleepTime;
							time = UserPrefs.user.IndexSleepTime + 1;
						}
						if (EBS.bStartBuild || Constants.CancelBuild )
						{
							break;
						}
					}
					if (autoBuild)
					{
						autoBuild = false;
						// After the auto start's short wait, a build is requested unless a cancel
						// arrived.
						EBS.bStartBuild = !Constants.CancelBuild;
					}
				}
				if (DeleteIndex)
				{
					DoDeleteIndex();
					DeleteIndex = false;
				}
				if (MoveIndex)
				{
					DoMoveIndex();
					MoveIndex = false;
				}

				if(Constants.ScanFolders)
				{
					EBS.scan_folders();
					Constants.ScanFolders = false;
				}
			}
		}

		/// <summary>
		/// Throttles the builder by duty cycle. IndexCpuLimit is clamped to 10–100, and while the
		/// limit is on the builder runs that many ms and is suspended for the rest of each 100 ms.
		/// A limit of 30 gives 30 ms running and 70 ms suspended. When the limit is off, the thread
		/// only sleeps one second per pass.
		/// </summary>
		private void DoSchedule()
		{
			int cpu_pause;
			int i = 0;
			System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
			DateTime before_time = DateTime.Now;
			TimeSpan before_tms = process.TotalProcessorTime;

			for (;;)
			{
				cpu_pause = UserPrefs.user.IndexCpuLimit;
				if (cpu_pause < 10)
				{
					cpu_pause = 10;
				}
				else if (cpu_pause > 100)
				{
					cpu_pause = 100;
				}

				// Don't interfere with the main thread
				// Ignore this request if we are unthrottled.
				if (UserPrefs.user.IndexCpuLimitOn)
				{
					Thread.Sleep(cpu_pause);
					tBuilder.Suspend();

					Thread.Sleep (100 - cpu_pause);

					tBuilder.Resume();
				}
				else
				{
					Thread.Sleep(1000);
				}

				// Update our internal counters
				i++;
				EBS.Builder.PauseBuildBusy = false;
			}
		}

		/// <summary>
		/// While IndexTimeLimit is on and the clock is outside the IndexTimeStart–IndexTimeEnd
		/// window, this blocks the builder, polling every 2.5 s. It also returns on a cancel or
		/// start request and handles delete and move requests while it waits.
		/// </summary>
		private void TimeCheck()
		{
			if (UserPrefs.user.IndexTimeLimit)
			{
				EBS.G.Menu_SetIndexingMode(Evbedex.GUI.IndexingMode.Timeout);
				while (UserPrefs.user.IndexTimeLimit)
				{
					DateTime s = DateTime.Parse(UserPrefs.user.IndexTimeStart);
					DateTime e = DateTime.Parse(UserPrefs.user.IndexTimeEnd);
					// A start at or after the end means the window crosses midnight. With 22:00 to
					// 06:00, 03:00 is before the end and 23:00 is after the start, so both leave
					// the wait, while 12:00 keeps waiting.
					if (s >= e)
					{
						if (e >= DateTime.Now)
						{
							break; // while (...
						}
						if (s <= DateTime.Now)
						{
							return;
						}
					}
					else
					{
						// A same-day window excludes both ends: with 09:00 to 17:00, exactly 09:00
						// keeps waiting.
						if ((DateTime.Now > s) && (DateTime.Now < e))
						{
							return;
						}
					}
					if (Constants.CancelBuild)
					{
						return;
					}
					if (EBS.bStartBuild)
					{
						return;
					}
					EBS.G.StatusBar_SetPauseTime(-1);
					EBS.G.StatusBar_SetIndexStartTime(UserPrefs.user.IndexTimeStart);
					EBS.G.StatusBar_Refresh(FHStatusBarMode.Sleeping);
					Thread.Sleep(2500);
					if (DeleteIndex)
					{
						DoDeleteIndex();
						DeleteIndex = false;
					}
					if (MoveIndex)
					{
						DoMoveIndex();
						MoveIndex = false;
					}
				}
			}
		}
		
		private void OnApplicationExit(object sender, EventArgs e)
		{
			// Only the main thread's exit shuts down the helper threads.
			if (Thread.CurrentThread.Name != Constants.MAIN_THREAD_NAME)
			{
				return;
			}

			// Set before the aborts so the builder's catch does not report an abort as an indexer
			// error.
			ExitInProgress = true;

			if (tScheduler != null)
			{
				tScheduler.Abort();
			}
			if (tBuilder != null)
			{
				// A suspended thread cannot be aborted, so the builder is resumed first if the
				// scheduler left it suspended.
				if ((tBuilder.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
				{
					tBuilder.Resume();
				}
				tBuilder.Abort();
			}
			if (EBS.Builder.tFilter != null)
			{
				try
				{
					EBS.Builder.tFilter.Abort();
				}
				catch
				{
				}
			}
			if (tAbout != null)
			{
				tAbout.Abort();
			}

			EBS.G.Dispose();

			Application.Exit();
		}

		private void OnTraceWindow_TextChanged(object sender, System.EventArgs e)
		{
			TextBox tb = (TextBox)sender;

			// When the text nears MaxLength, the older half is dropped. With 32000 characters, cut
			// is 16000 and the last 16000 are kept, and the caret moves near the end.
			if (tb.Text.Length > tb.MaxLength - 100)
			{
				int cut = tb.Text.Length >> 1;
				int len = tb.Text.Length - cut;
				tb.Text = tb.Text.Substring(cut, len).Replace ("\n", Environment.NewLine);
				tb.SelectionStart = tb.Text.Length - 1;
			}
		}

		private void OnVisibleChanged(object sender, System.EventArgs e)
		{
			this.Visible = false;
		}

		protected override void WndProc(ref Message m)
		{
			// WM_QUERYENDSESSION is handled by shutting down the app itself and answering that the
			// session may end; the message does not reach the default handler.
			if (m.Msg == WM_QUERYENDSESSION)
			{			
				EBS.G.Shutdown();
				m.Result = (IntPtr)1;
				return;
			}

			base.WndProc(ref m);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Only the process that acquired the mutex in Main releases it.
				if (mutexOwned)
				{
					fhMutex.ReleaseMutex();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public static string ReadArgs(string[] args)
		{
			string s;
			s = "";
			if (args.Length > 0)
			{

				// A single argument ending in .fhs, matched case-sensitively, becomes open:<path>.
				// Otherwise the words are joined, each followed by a space, so -a -b gives "-a -b
				// ".
				if (args.Length == 1 && Regex.IsMatch(args[0], @"\.fhs$"))
				{
					return "open:" + args[0];
				}
				else
				{
					foreach (string word in commandLineArgs)
					{
						s = s + word + " ";
					}
				}
			}
			return s;
		}

		public static bool OpenRemoteIndex(string dir)
		{
			// The EFS store and a new DatabaseWrapper are opened only when ValidClient passes.
			// Either failure marks the folder INVALID in the status bar and returns false.
			if (ValidClient())
			{
				API.OpenEfs();

				if (API.Efs.CaughtException)
				{
					EBS.G.StatusBar_Refresh(FHStatusBarMode.Client, dir + " (INVALID)");
					return false;
				}

				API.DBW = new DatabaseWrapper();
				EBS.G.StatusBar_Refresh(FHStatusBarMode.Client, dir);
				return true;
			}
			else
			{
				EBS.G.StatusBar_Refresh(FHStatusBarMode.Client, dir + " (INVALID)");
				return false;
			}
		}

		public static void CloseRemoteIndex()
		{
			// The reader is closed under the API.DBW lock that DoMoveIndex also takes.
			lock (API.DBW)
			{
				API.DBW.CloseDatabaseReader();
			}

			if (API.Efs.Opened)
			{
				API.Efs.Close();
			}
		}

		public static void ChangeRemoteIndex(string dir)
		{
			// The current index is closed before the paths change, so nothing stays open at the
			// old location. A failed registry write is ignored, and the new folder is still
			// opened.
			CloseRemoteIndex();

			Constants.sIndexData = dir;
			Constants.EFS_PATH = Constants.sIndexData + @"\" + Constants.EFS_FILENAME;

			RegistryKey key;
			key = Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY, true);
			try
			{
				key.SetValue("IndexData", dir);
			}
			catch
			{
			}
			key.Close();
			EBS.G.HaveIndex = OpenRemoteIndex(dir);
		}
		private static bool ValidClient()
		{
			//Determine if the package /index/license subdirectory exists

			string sIndexLicenseSubFolder = Constants.sIndexData + @"\license";
			// A client is valid only when the index folder has a license subfolder; the license
			// type then decides the result.
			if (Directory.Exists(sIndexLicenseSubFolder))
			{
				//if index folder: license sub folder exists then open it
				string sUserLicenseFilePath;
				string cType;
				string cNum;
				string cLim;

				switch (Notes.QuickCheck(out cType, out cNum, out cLim))
				{
					case Notes.UserNote.Registered:
						sUserLicenseFilePath = sIndexLicenseSubFolder + @"\" + Notes.RegCode;
						// An already opened license file means this process holds the license.
						if (LicenseFile.Opened) return true;

						try
						{
							LicenseFile.Open(sUserLicenseFilePath, FileMode.OpenOrCreate, false);
							ClearFileBlock keyFile = new ClearFileBlock(sUserLicenseFilePath + "-key",
								FileMode.OpenOrCreate, false);
							// The -key file records the user and machine that took the license, so
							// another client that fails to open it can name the holder.
							keyFile.WriteLine(Environment.UserName + " on " + Environment.MachineName);
							keyFile.Close();
							EBS.G.LicenseInUse = "";
							return true;
						}
						catch (Exception err)
						{
							if (System.IO.File.Exists(sUserLicenseFilePath + "-key"))
							{
								ClearFileBlock keyFile = new ClearFileBlock(sUserLicenseFilePath + "-key",
									FileMode.Open, true);
								EBS.G.LicenseInUse = keyFile.ReadLine();
								keyFile.Close();

								MessageBox.Show("The license " + Notes.RegCode + " is in use by " +
									EBS.G.LicenseInUse, "Midador Search: License in use",
									MessageBoxButtons.OK);
							}
							else
							{
								MessageBox.Show("Unable to access the license file on the server.  The system returned the following error: \n\n" +
									err.Message, "Midador Search: License file access problem", MessageBoxButtons.OK);
							}
							return false;
						}
					// Evaluation copies pass without a license file; None and any other value
					// fail.
					case Notes.UserNote.Eval:
						return true;
					case Notes.UserNote.None:
						return false;
					default:
						return false;
				}
			}
			else
			{
				if (Constants.sIndexData.Length == 0)
				{
					MessageBox.Show("You need to specify where the index folder resides on your server.  " +
						"Please select Options | Preferences from the menu, and click on the Server tab.",
						"Midador Search: No index selected", MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				else
				{
					MessageBox.Show("Although it may contain a database, the selected index folder \"" +
						Constants.sIndexData + "\" does not contain a license sub-folder." +
						"  Please contact your network administrator to determine if this is the" +
						" correct index folder.  If it is correct, the license subfolder can be" +
						" created manually within the index folder.",
						"Midador Search: No license directory", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				return false;
			}
		}

		//Holder for the new client index file path

		public static string MoveLocation = "";
	}
}
