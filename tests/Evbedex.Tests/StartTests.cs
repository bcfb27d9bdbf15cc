/*
 * Runs FHMain's private start-up checks and the Notes trial by reflection over a fresh install: a
 * 30-day trial, kept when the installer runs again, read correctly while other threads use the
 * same key, and refused once expired or dated ahead. Other tests remove an InstallFolder value,
 * the user's key or the machine's Accepted value and check what follows. TrialMark makes the CLSID
 * value for a trial started a given number of days back. Each test begins with
 * TestSupport.FreshInstall so no state carries over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>The start-up checks of FHMain.Main and the trial of the licence module (Notes).</summary>
	public class StartTests
	{
		static string TrialMark(int daysAgo)
		{
			// dateToClass is private; for daysAgo 10 the mark is for today minus 10 days, and a
			// negative count gives a future date.
			return (string)TestSupport.Invoke(typeof(Notes), "dateToClass", DateTime.Today.AddDays(-daysAgo));
		}

		[Fact]
		public void FreshInstallStartsA30DayTrialThatAnotherInstallDoesNotReset()
		{
			TestSupport.FreshInstall();

			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "RegistryGood"));
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood"));
			int days;
			Assert.Equal(Notes.UserNote.Eval, Notes.Check(out days));
			Assert.Equal(30, days);
			Assert.False(Notes.isBigEndian);
			Assert.Equal(Midador.API.STATUS_EVALUATION, new Midador.API().Status);

			// A trial backdated by 10 days leaves 20; running the installer's Main again must keep
			// that mark rather than restart at 30.
			TestSupport.SetValue("CLSID", TrialMark(10));
			TestSupport.Invoke(typeof(Installer), "Main", new object[] { new string[] { TestSupport.ProgramFolder } });
			Assert.Equal(Notes.UserNote.Eval, Notes.Check(out days));
			Assert.Equal(20, days);
		}

		/// <summary>
		/// The builder's trial check reads the key while the window's thread changes the folders and
		/// the disk-usage timer reads the data folder: each reads the values that are there.
		/// </summary>
		[Fact]
		public void TheTrialCheckReadsTheKeyWhileOtherThreadsChangeIt()
		{
			TestSupport.FreshInstall();
			TestSupport.Invoke(typeof(FHMain), "RegistryGood");
			TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood");
			TestSupport.SetValue("Folders", TestSupport.ProgramFolder);
			Exception error = null;
			bool done = false;
			List<Thread> others = new List<Thread>();
			// One loop rewrites the folder list with its own values and the other reads the data
			// folder's usage, both until done is set.
			foreach (ThreadStart work in new ThreadStart[] {
				delegate { Utilities.SetFolderList(new ArrayList(Utilities.GetFolderList())); },
				delegate { Utilities.GetApplicationDataUsage(); } })
			{
				others.Add(new Thread(delegate()
				{
					try
					{
						while (!done)
							work();
					}
					catch (Exception e)
					{
						// An exception in either loop is kept and fails the test once both threads
						// are joined.
						error = e;
					}
				}));
				others[others.Count - 1].Start();
			}
			int days = 30;
			// Up to 300 checks, stopping at the first that reads anything other than 30 days.
			for (int i = 0; i < 300 && days == 30; i++)
			{
				Notes.Check(out days);
			}
			done = true;
			others.ForEach(t => t.Join());

			Assert.Null(error);
			Assert.Equal(30, days);
			Assert.False(Notes.isBigEndian);
		}

		[Fact]
		public void AMissingRegistryValueSaysTheInstallationIsDamaged()
		{
			TestSupport.FreshInstall();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TestSupport.KEY, true))
			{
				// Without InstallFolder, RegistryGood has to report the installation as damaged.
				key.DeleteValue("InstallFolder");
			}

			bool good = true;
			// The texts of the dialogs shown during the call are collected for the check below.
			List<string> said = TestSupport.AnswerDialogs(delegate { good = (bool)TestSupport.Invoke(typeof(FHMain), "RegistryGood"); });

			Assert.False(good);
			Assert.Contains(said, s => s.Contains("registry entries cannot be accessed"));
		}

		[Fact]
		public void TheSearchEngineIsMadeWhenTheUsersKeyIsMissing()
		{
			TestSupport.FreshInstall();
			TestSupport.Invoke(typeof(FHMain), "RegistryGood");
			FHMain.API = new Midador.API();
			// The user's key is removed after the start checks; false keeps DeleteSubKeyTree from
			// throwing if it is already gone, and the finally reinstalls for later tests.
			Registry.CurrentUser.DeleteSubKeyTree(TestSupport.KEY, false);
			try
			{
				Assert.False(new SearchEngine().CaughtException);
			}
			finally
			{
				TestSupport.FreshInstall();
			}
		}

		[Fact]
		public void WithoutTheAcceptedLicenceTheInstallationIsBad()
		{
			TestSupport.FreshInstall();
			// CreateSubKey opens the machine key, making it if missing; Accepted is set back to
			// "true" in the finally so later tests see an accepted licence.
			RegistryKey machine = Registry.LocalMachine.CreateSubKey(TestSupport.KEY);
			try
			{
				machine.DeleteValue("Accepted");
				Assert.Equal(Midador.API.STATUS_BAD_INSTALLATION, new Midador.API().Status);
			}
			finally
			{
				machine.SetValue("Accepted", "true");
				machine.Close();
			}
		}

		[Fact]
		public void ATrialOverOrTamperedWithIsRefused()
		{
			TestSupport.FreshInstall();
			// 31 days is one past the trial's 30.
			TestSupport.SetValue("CLSID", TrialMark(31));
			Assert.Equal(Notes.UserNote.None, Notes.Check());
			Assert.True(Notes.isBigEndian);
			Assert.Equal(Midador.API.STATUS_EVALUATION_EXPIRED, new Midador.API().Status);

			// A trial dated one day ahead counts as tampered with, and LinesLeft gives -1.
			TestSupport.SetValue("CLSID", TrialMark(-1));
			Assert.Equal(-1, Notes.LinesLeft());
		}
	}
}
