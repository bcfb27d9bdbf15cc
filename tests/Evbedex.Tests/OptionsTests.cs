/*
 * Drives the Options dialogs of a running program and checks what they leave behind: per-user
 * registry values, preference files and what the next index pass finds. The program tests start it
 * over temporary folders, open a dialog from the menu, set its controls in the handler passed to
 * Answer and press OK, then read the values back or run IndexPass and Search. The last three tests
 * build ExtChooserForm, FileSel and FolderChooserForm directly to check the list rules under those
 * dialogs. Dispose stops the program after every test.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Evbedex.GUI;
using Microsoft.Win32;
using Xunit;
using static Evbedex.Tests.RunningProgram;

namespace Evbedex.Tests
{
	/// <summary>Options > File Types, Folders and Preferences, and the rules they rest on.</summary>
	public class OptionsTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test and disposes it afterwards, so Stop runs after
		/// every test, a failing one included.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// The per-user Run key, where the autorun preference is expected to write the program's
		/// start command.
		/// </summary>
		const string RUN = @"Software\Microsoft\Windows\CurrentVersion\Run";

		[Fact]
		public void FileTypesShowTheTypesSaveTheChangeAndATextTypeIsIndexed()
		{
			// Extensions starts as "txt mp3"; notes.log is neither type, so it can only be found
			// through the text types set below.
			Start(Folder("docs", "notes.log", "walrus in a log", "tune.mp3", ""), "txt mp3");
			Answer(() => Menu("mainMenu_Options_FileTypes"), f =>
			{
				CheckedListBox types = Get<CheckedListBox>(f, "typesList");
				// Item 5 has to be the ticked mp3 entry: unticking it leaves only "txt" in
				// Extensions.
				Assert.True(types.GetItemChecked(5));
				types.SetItemChecked(5, false);
				// Adding log to the text types is what lets the next pass index notes.log and find
				// "walrus".
				Get<TextBox>(f, "textTypesTextBox").Text = "txt log";
				Get<Button>(f, "okButton").PerformClick();
			});
			Assert.Equal("txt", HkcuValue(TestSupport.KEY, "Extensions"));

			IndexPass();
			Assert.Contains("walrus", Search("walrus"));
		}

		[Fact]
		public void AFolderTickedInFoldersIsIndexedOnTheNextPass()
		{
			// Only docs is passed to Start, so the first pass indexes zebrafish and not penguin.
			string docs = Folder("docs", "a.txt", "zebrafish");
			string more = Folder("more", "b.txt", "penguin");
			Start(docs, "txt");
			IndexPass();
			Assert.DoesNotContain("penguin", Search("penguin"));

			// FindNode is private and is reached through Call; Toggle ticks the node for more.
			Answer(() => Menu("mainMenu_Options_Folders"), f =>
			{
				((TreeViewFH)Get<TreeViewFH>(f, "folderTree")).Toggle((TreeNode)Call(f, "FindNode", more));
				Get<Button>(f, "okButton").PerformClick();
			});
			// The ticked folders are saved as one value joined by '|', in tree order.
			Assert.Equal(docs + "|" + more, HkcuValue(TestSupport.KEY, "Folders"));
			IndexPass();
			Assert.Contains("penguin", Search("penguin"));
		}

		[Fact]
		public void PreferencesAreSavedSurviveARestartAndStartWithTheSystemWritesTheRunValue()
		{
			Start(Folder("docs"), "txt");
			Answer(() => Menu("mainMenu_Options_Preferences"), f =>
			{
				// A first start shows the about box by default.
				Assert.True(Get<CheckBox>(f, "showAboutBoxCheckBox").Checked);
				Get<CheckBox>(f, "autoRunCheckBox").Checked = true;
				Get<CheckBox>(f, "showAboutBoxCheckBox").Checked = false;
				Get<NumericUpDown>(f, "sleepUpDown").Value = 2;
				Get<CheckBox>(f, "checkForUpdatesCheckBox").Checked = true;
				// Index 0 is expected to be WebUpdateInterval.Day, as the last assertion checks.
				Get<ComboBox>(f, "intervalComboBox").SelectedIndex = 0;
				Get<Button>(f, "okButton").PerformClick();
			});
			Assert.Equal(Application.ExecutablePath + " -auto", HkcuValue(RUN, "Midador Search"));
			Assert.Equal("True", HkcuValue(TestSupport.KEY, "CheckForUpdates"));

			// Init re-reads the preference files from the user data folder, so these checks prove
			// the values reached disk, as after a restart.
			string data = Constant("sUserData") + "/";
			UserPrefs.Init(data + "fhprefs.dat", data + "emailprefs.dat", data + "tabsettings.dat");
			Assert.False(UserPrefs.user.ShowAboutBox);
			Assert.Equal(2, UserPrefs.user.IndexSleepTime);
			Assert.Equal(WebUpdateInterval.Day, UserPrefs.user.UpdateInterval);
		}

		[Fact]
		public void AFirstStartTakesTheDefaultPreferencesAndAMoveThatCannotWriteKeepsTheFile()
		{
			// The folder is empty, so Init finds no fhprefs.dat and takes the defaults checked
			// below.
			string dir = Folder("prefs-first");
			UserPrefs.Init(Path.Combine(dir, "fhprefs.dat"), Path.Combine(dir, "emailprefs.dat"), Path.Combine(dir, "tabsettings.dat"));
			Assert.True(UserPrefs.user.ShowTabs);
			Assert.Equal(new System.Drawing.Size(672, 568), UserPrefs.user.ApplicationSize);
			Assert.Equal(500, UserPrefs.user.LvDefaultExtractSize);

			UserPrefs.user.ShowAboutBox = false;
			// The target folder does not exist, so the move cannot write there; the original file
			// must not be deleted.
			UserPrefs.user.SetFile(Path.Combine(dir, "missing", "fhprefs.dat"));
			Assert.True(File.Exists(Path.Combine(dir, "fhprefs.dat")), "the settings file stays");
		}

		[Fact]
		public void ExtensionListsKeepUnknownTypesAndTextTypesMatchByTheLastPartOfAName()
		{
			Start(Folder("docs"), "txt");
			ExtChooserForm types = new ExtChooserForm("PDF, .txt  md", false);
			// Case, dots, commas and extra spaces are dropped; txt comes first and pdf and md
			// follow.
			Assert.Equal("txt pdf md", types.GetExtensions());
			Assert.False(types.zipChecked);

			// A wildcard, upper case, a semicolon separator and a leading dot all have to be
			// accepted.
			UserPrefs.user.TextIncSpec = "*.LOG; .md";
			FileSel text = new FileSel();
			Assert.True(text.IsMatch("/a/b/notes.log"));
			Assert.True(text.IsMatch(@"c:\a\readme.MD"));
			// Only the extension of the last part of the path counts: "b.log" is a folder and
			// readme has none.
			Assert.False(text.IsMatch("/a/b.log/readme"));
			UserPrefs.user.TextNoExt = true;
			// Once TextNoExt is set, a new FileSel also matches names without an extension.
			Assert.True(new FileSel().IsMatch("/a/b.log/readme"));
		}

		[Fact]
		public void FoldersGiveTheTopmostTickedFolderOrItsTickedPartsAndKeepAMissingOne()
		{
			string top = Folder("top");
			Directory.CreateDirectory(Path.Combine(top, "x"));
			Directory.CreateDirectory(Path.Combine(top, "y"));
			string gone = Path.Combine(Home, "gone");
			// gone is never created, and x lies under top.
			FolderChooserForm form = new FolderChooserForm("", new string[] { top, Path.Combine(top, "x"), gone });
			// The ticked top covers its ticked child x, so x is left out; the missing folder is
			// kept and comes first.
			Assert.Equal(new ArrayList { gone, top }, form.GetSelectedDirectories());

			((TreeViewFH)Get<TreeViewFH>(form, "folderTree")).Toggle((TreeNode)Call(form, "FindNode", Path.Combine(top, "x")));
			// Unticking x under a ticked top returns top's remaining ticked child y in top's
			// place.
			Assert.Equal(new ArrayList { gone, Path.Combine(top, "y") }, form.GetSelectedDirectories());
		}
	}
}
