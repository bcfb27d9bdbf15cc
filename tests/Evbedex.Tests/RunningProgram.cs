using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Evbedex.GUI;
using Microsoft.Win32;

namespace Evbedex.Tests
{
	/// <summary>
	/// The program as FHMain.Main joins it, after a fresh install whose folders and types are chosen,
	/// but without its own message loop and worker threads: a test drives the main window's menus and
	/// plays the builder thread by running a pass (SearchEngine.do_builder) on a thread where the program
	/// would wait for one, while the window's messages run.
	/// </summary>
	static class RunningProgram
	{
		public static string Home
		{
			get { return Environment.GetEnvironmentVariable("HOME"); }
		}

		/// <summary>A folder under HOME, made anew with the given files (name, text).</summary>
		public static string Folder(string name, params string[] files)
		{
			string dir = Path.Combine(Home, name);
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}
			Directory.CreateDirectory(dir);
			for (int i = 0; i + 1 < files.Length; i += 2)
			{
				File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
			}
			return dir;
		}

		/// <summary>Puts first on PATH an xdg-open in folder that logs what it is handed; returns the log's path.</summary>
		public static string LoggingXdgOpen(string folder)
		{
			string opener = Path.Combine(folder, "bin");
			Directory.CreateDirectory(opener);
			File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\necho \"$1\" >> " + folder + "/shown\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(opener, "xdg-open")).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", opener + ":" + Environment.GetEnvironmentVariable("PATH"));
			return Path.Combine(folder, "shown");
		}

		/// <summary>Starts the program anew; before shows what a user had set before this start.</summary>
		public static MainForm Start(string folders, string extensions, Action before = null)
		{
			Stop();
			TestSupport.FreshInstall();
			TestSupport.SetValue("ApplicationData", Folder("appdata-" + DateTime.Now.Ticks));
			TestSupport.SetValue("Folders", folders);
			TestSupport.SetValue("Extensions", extensions);
			TestSupport.Invoke(typeof(FHMain), "RegistryGood");
			Notes.Check();
			Directory.SetCurrentDirectory((string)Constant("sInstallFolder"));
			FHMain.commandLineArgs = new string[0];
			FHMain.argsString = "";
			FHMain.API = new Midador.API();
			FHMain.EBS = new SearchEngine();
			string data = Constant("sUserData") + "/";
			UserPrefs.Init(data + "fhprefs.dat", data + "emailprefs.dat", data + "tabsettings.dat");
			if (before != null)
			{
				before();
			}
			FHMain.EBS.G = new MainForm(Notes.isBigEndian);
			return FHMain.EBS.G;
		}

		/// <summary>Closes the main window, so its tray icon goes before the display does.</summary>
		public static void Stop()
		{
			if (FHMain.EBS != null && FHMain.EBS.G != null)
			{
				FHMain.EBS.G.Dispose();
				FHMain.EBS.G = null;
			}
		}

		static readonly Type Constants = typeof(FHMain).Assembly.GetType("Evbedex.Constants");

		public static object Constant(string name)
		{
			return Constants.GetField(name).GetValue(null);
		}

		/// <summary>One indexing pass on a builder thread, as FHMain.DoBuild runs it, while the window's messages run.</summary>
		public static void IndexPass()
		{
			Constants.GetField("CancelBuild").SetValue(null, false);
			Log.Open();
			OnOwnThread(delegate { FHMain.EBS.do_builder(null, 0, false); }, true);
			Log.Close();
		}

		/// <summary>Searches from the main window's search box and gives the text of the results.</summary>
		public static string Search(string query)
		{
			FHMain.EBS.G.PerformSearch(query);
			return Results();
		}

		public static string Results()
		{
			return Panel().rtfArea.Text;
		}

		public static Evbedex.GUI.Panels.FHMainPanel Panel()
		{
			return Get<Evbedex.GUI.Panels.FHMainPanel>(FHMain.EBS.G, "fhMainPanel");
		}

		public static void Menu(string item)
		{
			Get<MenuItem>(FHMain.EBS.G, item).PerformClick();
		}

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			try
			{
				return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static string HkcuValue(string key, string name)
		{
			using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
			{
				return (k == null) ? null : (string)k.GetValue(name);
			}
		}

		/// <summary>
		/// Runs action while each form that it shows, other than the main window, is handed once to
		/// answer on the form's own thread (a form the answer leaves open is closed 3 s later).
		/// Returns what each form said: its type, title and text, or a message box's message.
		/// </summary>
		public static List<string> Answer(Action action, Action<Form> answer)
		{
			List<string> seen = new List<string>();
			Dictionary<Form, int> ticks = new Dictionary<Form, int>();
			using (System.Threading.Timer timer = new System.Threading.Timer(delegate
			{
				lock (seen)
				{
					foreach (Form f in new List<Form>(OpenForms()))
					{
						if (!ticks.ContainsKey(f))
						{
							ticks[f] = 0;
							seen.Add(f.GetType().Name + ": " + Said(f));
							f.BeginInvoke(new MethodInvoker(delegate { answer(f); }));
						}
						else if (++ticks[f] == 10)
						{
							f.BeginInvoke(new MethodInvoker(f.Close));
						}
					}
				}
			}, null, 300, 300))
			{
				action();
			}
			return seen;
		}

		static IEnumerable<Form> OpenForms()
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f.Visible && f.IsHandleCreated && !(f is MainForm))
				{
					yield return f;
				}
			}
		}

		static string Said(Form f)
		{
			FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
			return f.Text + " " + ((message != null) ? (string)message.GetValue(f) : Text(f));
		}

		static string Text(Control c)
		{
			string s = "";
			foreach (Control child in c.Controls)
			{
				s += " " + child.Text + Text(child);
			}
			return s;
		}

		/// <summary>Runs action on a thread of its own, whose window messages end with it; with pump, the calling thread's run meanwhile.</summary>
		public static void OnOwnThread(Action action, bool pump = false)
		{
			Exception error = null;
			System.Threading.Thread t = new System.Threading.Thread(delegate()
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			t.Start();
			if (pump)
			{
				Until(() => !t.IsAlive, 600000);
			}
			else
			{
				t.Join();
			}
			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>Waits for a condition while the calling thread's window messages run.</summary>
		public static bool Until(Func<bool> done, int msec)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(msec); !done() && DateTime.Now < end; )
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return done();
		}
	}
}
