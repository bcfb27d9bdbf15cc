using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evbedex.Tests
{
	/// <summary>
	/// What the tests share: a fresh install through the installer stand-in (the tests run with their
	/// own HOME, see test.runsettings), private members reached by name, and modal dialogs answered.
	/// </summary>
	static class TestSupport
	{
		public const string KEY = @"Software\Midador\MidadorSearch";

		public static string ProgramFolder
		{
			get { return Path.GetDirectoryName(typeof(FHMain).Assembly.Location); }
		}

		/// <summary>A new user after a fresh install: the user's key and data (the index) are removed, then the installer runs.</summary>
		public static void FreshInstall()
		{
			Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Midador", "MidadorSearch");
			if (Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
			Invoke(typeof(Installer), "Main", new object[] { new string[] { ProgramFolder } });
		}

		public static object Invoke(Type type, string name, params object[] args)
		{
			MethodInfo m = type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			try
			{
				return m.Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static void SetValue(string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
			{
				key.SetValue(name, value);
			}
		}

		/// <summary>Runs action while every form it shows is read and closed; returns what the forms said.</summary>
		public static List<string> AnswerDialogs(Action action)
		{
			List<string> seen = new List<string>();
			using (System.Threading.Timer timer = new System.Threading.Timer(delegate
			{
				foreach (Form f in new List<Form>(EachOpenForm()))
				{
					lock (seen)
					{
						seen.Add(f.GetType().Name + ": " + AllText(f));
					}
					f.BeginInvoke(new MethodInvoker(f.Close));
				}
			}, null, 500, 500))
			{
				action();
			}
			return seen;
		}

		static IEnumerable<Form> EachOpenForm()
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f.Visible && f.IsHandleCreated)
				{
					yield return f;
				}
			}
		}

		static string AllText(Control c)
		{
			string s = c.Text;
			foreach (Control child in c.Controls)
			{
				s += " " + AllText(child);
			}
			return s;
		}
	}
}
