/*
 * Builds a temporary store of .eml files laid out as mail folders, points the program at it
 * through MIDADOR_MAILSTORE, and checks folder choice, indexing, search and the actions on mail
 * results. StartProgram repeats FHMain's start-up by hand up to a made main window, so tests call
 * into the program without its message loop. Call and Type reach internal types by reflection.
 * Actions on mail are logged to shown.log under the store root, and Shown reads that log and
 * empties it. Dispose removes the store and the index, so every test calls MakeStore and
 * StartProgram first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Evbedex.GUI;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>Outlook mail, read through the stand-ins from an .eml store made here.</summary>
	public class MailTests : IDisposable
	{
		/// <summary>The store goes: later tests find none, so Outlook is not running for them. So does the
		/// index, with which a fresh install would start no new trial (Notes.getRegDateString).</summary>
		public void Dispose()
		{
			// One test points the variable at the store's path with -gone added, so the suffix is
			// stripped and the real store is deleted either way.
			Directory.Delete(Environment.GetEnvironmentVariable("MIDADOR_MAILSTORE").Replace("-gone", ""), true);
			Environment.SetEnvironmentVariable("MIDADOR_MAILSTORE", null);
			RemoveIndex();
		}

		static void RemoveIndex()
		{
			// Only the files in the data folder are removed; any subfolders stay.
			foreach (string f in Directory.GetFiles(Data))
				File.Delete(f);
		}

		// Personal Folders: Inbox (a plain message; one with one attachment), Inbox/Projects (two
		// attachments and one of a type that is not indexed), Inbox/Projects/Deep, Inbox/Zed, Archive.
		static string MakeStore()
		{
			// A new GUID per call gives each test its own store.
			string root = Path.Combine(Path.GetTempPath(), "mailtests-" + Guid.NewGuid().ToString("N"));
			Mail(root, "Inbox/1.eml", "Lunch on Friday", "Meet at the zebrafinch cafe.");
			Mail(root, "Inbox/2.eml", "The quarterlyplan draft", "Draft attached.", "notes.txt", "marmalade figures");
			Mail(root, "Inbox/Projects/3.eml", "Two files", "Both attached.", "first.txt", "pelican numbers", "second.txt", "walrus numbers", "data.bin", "ocelot");
			Mail(root, "Inbox/Projects/Deep/4.eml", "Deep", "A deepword here.");
			Mail(root, "Inbox/Zed/5.eml", "Zed", "A zedword here.");
			Mail(root, "Archive/6.eml", "Old thread", "An archivedword here.");
			Environment.SetEnvironmentVariable("MIDADOR_MAILSTORE", root);
			return root;
		}

		static void Mail(string root, string rel, string subject, string body, params string[] attachments)
		{
			// Every message has the same sender, two To addresses and one Cc. Its multipart body
			// uses boundary b, with the text as the first part.
			StringBuilder s = new StringBuilder("From: Alice Archer <alice@example.org>\r\nTo: Bob Baker <bob@example.org>, "
				+ "Carol Cole <carol@example.org>\r\nCc: Dan Dyer <dan@example.org>\r\nSubject: " + subject
				+ "\r\nDate: Mon, 07 Dec 2026 10:00:00 +0000\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\n\r\n" + body + "\r\n");
			// Attachments come as file name and content pairs, so i steps by 2, and each pair
			// becomes one part after the text.
			for (int i = 0; i < attachments.Length; i += 2)
				s.Append("--b\r\nContent-Disposition: attachment; filename=" + attachments[i] + "\r\n\r\n" + attachments[i + 1] + "\r\n");
			string path = Path.Combine(root, "Personal Folders", rel);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// The closing boundary ends the message after the last part.
			File.WriteAllText(path, s.Append("--b--\r\n").ToString());
		}

		static Type Type(string name)
		{
			// Internal types are looked up by their full name in the program's assembly.
			return typeof(FHMain).Assembly.GetType("Evbedex." + name);
		}

		static string Data
		{
			// The static sUserData field names the folder that holds the index and the preference
			// files.
			get { return (string)Type("Constants").GetField("sUserData").GetValue(null); }
		}

		/// <summary>A public method of an object of an internal type.</summary>
		static object Call(object o, string name, params object[] args)
		{
			try
			{
				return o.GetType().GetMethod(name).Invoke(o, args);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				// Unwrapping the exception lets a test see what the invoked method itself threw,
				// not the reflection wrapper.
				throw e.InnerException;
			}
		}

		static object Outlook()
		{
			return Activator.CreateInstance(Type("OutlookMail"));
		}

		/// <summary>The start of FHMain's constructor, up to the main window (made, not shown), after a
		/// fresh install with an empty folder to index.</summary>
		static void StartProgram(string root)
		{
			TestSupport.FreshInstall();
			Directory.CreateDirectory(Path.Combine(root, "docs"));
			TestSupport.SetValue("Folders", Path.Combine(root, "docs"));
			TestSupport.SetValue("Extensions", "txt htm html mht pdf wpd mp3");
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "RegistryGood"));
			// The index is cleared between the registry check and the data-folder check, so the
			// fresh install finds no old index.
			RemoveIndex();
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood"));
			Notes.Check();
			FHMain.commandLineArgs = new string[0];
			FHMain.argsString = FHMain.ReadArgs(FHMain.commandLineArgs);
			Activator.CreateInstance(Type("Constants"));
			FHMain.API = new Midador.API();
			FHMain.EBS = new SearchEngine();
			UserPrefs.Init(Data + @"\fhprefs.dat", Data + @"\emailprefs.dat", Data + @"\tabsettings.dat");
			// Every dialog raised while MainForm is made is collected, and any one of them fails
			// the test with its text shown.
			string said = string.Join("|", TestSupport.AnswerDialogs(delegate { FHMain.EBS.G = new MainForm(Notes.isBigEndian); }));
			Assert.True(said == "", said);
			// Reading Handle makes the window create its handle even though it is never shown.
			Assert.NotEqual(IntPtr.Zero, FHMain.EBS.G.Handle);
		}

		/// <summary>Options > Outlook Options: turns mail on and clicks the named folders' boxes, then OK.</summary>
		static void ChooseFolders(params string[] names)
		{
			using (emailOptionsForm form = new emailOptionsForm())
			{
				form.Show();
				// Single fails if the form ever holds anything other than exactly one check box,
				// the one that turns mail on.
				form.Controls.OfType<CheckBox>().Single().Checked = true;
				TreeViewFH tree = form.Controls.OfType<TreeViewFH>().Single();
				foreach (string name in names)
					tree.Toggle(Nodes(tree.Nodes).Single(n => n.Text == name));
				form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
			}
		}

		/// <summary>
		/// Yields the nodes depth first, each node before its children, at every level.
		/// </summary>
		static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode n in nodes)
			{
				yield return n;
				foreach (TreeNode c in Nodes(n.Nodes))
					yield return c;
			}
		}

		/// <summary>A query of the search box, as SearchEngine.service_request runs it.</summary>
		static List<Midador.SearchResult> Search(string query)
		{
			// The reader is opened on first use, and the version it reports is discarded.
			if (!FHMain.API.DBW.ReaderIsOpen)
				FHMain.API.DBW.OpenDatabaseReader(null, out string version);
			int found = FHMain.API.PerformSearch(new Midador.SearchArgs { SimpleQuery = query });
			List<Midador.SearchResult> results = new List<Midador.SearchResult>();
			// Results are numbered from 1 to found, so a count of 0 gives an empty list.
			for (int i = 1; i <= found; i++)
				results.Add(FHMain.API.GetResult(i));
			return results;
		}

		static string[] Shown(string root)
		{
			string log = Path.Combine(root, "shown.log");
			// Each line loses its first tab-separated field. The log is then deleted so the next
			// call sees only new actions.
			string[] lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
			File.Delete(log);
			return lines.Select(l => l.Substring(l.IndexOf('\t') + 1)).ToArray();
		}

		static string Page()
		{
			object panel = typeof(MainForm).GetField("fhMainPanel", System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.Instance).GetValue(FHMain.EBS.G);
			return ((Control)panel.GetType().GetField("rtfArea").GetValue(panel)).Text;
		}

		[Fact]
		public void TickedFoldersAreIndexedSearchedAndTheirResultsReachOutlook()
		{
			string root = MakeStore();
			StartProgram(root);
			ChooseFolders("Inbox");
			Assert.Contains("<folderName>Inbox</folderName>", File.ReadAllText(Data + "/emailprefs.dat"));

			RunningProgram.IndexPass();

			// The title carries the ":[Email]" prefix, and the attachment is indexed as its own
			// entry of type Attachment.
			Assert.Equal(":[Email]The quarterlyplan draft", Search("quarterlyplan").Single().Info.sTitle);
			Assert.Equal(InfoEntry.Type.Attachment, Search("marmalade").Single().Info.eType);
			Assert.Single(Search("pelican"));
			// Archive was not ticked, so its mail is not indexed.
			Assert.Empty(Search("archivedword"));
			// The search runs as the search page's request, which writes the results into the
			// panel read by Page.
			FHMain.EBS.service_request(new string[] { "", "search-1-10?" + new Midador.SearchArgs { SimpleQuery = "zebrafinch" }.AdvancedQuery }, "", 0, 200, false);
			Assert.Contains("[Email] Lunch on Friday", Page());
			Assert.Contains("Inbox; From:Alice Archer; To:Bob Baker; Carol Cole; Date:", Page());

			// the links of a mail result and its context menu (LinkNavigation)
			string id = Search("zebrafinch").First().Info.sMailID;
			// Each command runs on a fresh OutlookMail object, which is closed afterwards, and
			// logs one line in shown.log.
			foreach (string cmd in new[] { "Display", "Folder", "Reply", "ReplyAll", "Forward" })
			{
				object om = Outlook();
				Call(om, "Action", id, id, Enum.Parse(Type("OutlookMail+Cmd"), cmd));
				Call(om, "Close");
			}
			string[] shown = Shown(root);
			// The logged message id is the part of the result's id before the first colon.
			Assert.StartsWith("message\t" + id.Split(':')[0] + "\tPersonal Folders/Inbox\tSubject: Lunch on Friday\t", shown[0]);
			Assert.Equal("folder\t0000000046506572736F6E616C20466F6C646572732F496E626F78\tPersonal Folders/Inbox", shown[1]);
			// Reply goes to the sender only, Reply All adds the To list and keeps the Cc, and
			// Forward has no recipients.
			Assert.StartsWith("reply\tSubject: RE: Lunch on Friday\tTo: Alice Archer <alice@example.org>\tCc: \t", shown[2]);
			Assert.StartsWith("reply all\tSubject: RE: Lunch on Friday\tTo: Alice Archer <alice@example.org>; Bob Baker <bob@example.org>; "
				+ "Carol Cole <carol@example.org>\tCc: Dan Dyer <dan@example.org>\t", shown[3]);
			Assert.StartsWith("forward\tSubject: FW: Lunch on Friday\tTo: \tCc: \t", shown[4]);

			// an attachment result's link: saved from the message and handed to the text program, which
			// gets the path as the code builds it, with backslashes
			string opener = Path.Combine(root, "opener");
			// The script turns backslashes into slashes, then copies the file to .tmp and renames
			// it to .out, so the wait below never reads a half-written copy.
			File.WriteAllText(opener, "#!/bin/sh\ncat \"$(printf %s \"$1\" | tr '\\\\' /)\" > \"$0.tmp\"; mv \"$0.tmp\" \"$0.out\"\n");
			System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
			UserPrefs.user.TextApplication = opener;
			FHMain.EBS.service_request(new string[] { "", Search("marmalade").Single().Info.sMailID }, "", 0, 200, false);
			// The wait lasts up to 50 times 100 ms, which is 5 seconds.
			for (int i = 0; i < 50 && !File.Exists(opener + ".out"); i++)
				System.Threading.Thread.Sleep(100);
			Assert.Equal("marmalade figures", File.ReadAllText(opener + ".out").Trim());
		}

		/// <summary>The folders that NextMailFolder gives in turn, after the boxes named are clicked.</summary>
		static string Walk(params string[] clicks)
		{
			UserPrefs.email.includeFolders.Clear();
			UserPrefs.email.excludeFolders.Clear();
			ChooseFolders(clicks);
			object om = Outlook();
			List<string> names = new List<string>();
			object[] args = { null };
			while ((bool)Call(om, "NextMailFolder", args))
				names.Add((string)args[0].GetType().GetProperty("Name").GetValue(args[0]));
			Call(om, "Close");
			return string.Join(" ", names);
		}

		[Fact]
		public void ATickedFolderTakesItsSubfoldersButNotTheUntickedOnes()
		{
			StartProgram(MakeStore());
			// Ticking Inbox brings in all of its subfolders, in order.
			Assert.Equal("Inbox Projects Deep Zed", Walk("Inbox"));
			// The second click unticks Projects, and Deep goes with it.
			Assert.Equal("Inbox Zed", Walk("Inbox", "Projects"));
			Assert.Equal("Inbox Projects Deep", Walk("Inbox", "Zed"));
			// the store's top folder holds no mail and is passed over
			Assert.Equal("Archive Inbox Zed", Walk("Personal Folders", "Projects"));
			Assert.Equal("Deep Archive", Walk("Deep", "Archive"));
		}

		[Fact]
		public void AttachmentsAreKeptApartByTheirPlaceInTheMessage()
		{
			StartProgram(MakeStore());
			ChooseFolders("Projects");
			RunningProgram.IndexPass();
			// A second pass must not add the attachments again, which the Single calls below
			// check.
			RunningProgram.IndexPass();

			string first = Search("pelican").Single().Info.sMailID;
			string second = Search("walrus").Single().Info.sMailID;
			// Attachments are told apart by an id suffix giving their place in the message, here
			// :1 and :2.
			Assert.EndsWith(":1", first);
			Assert.Equal(first.Substring(0, first.Length - 1) + "2", second);
			// The bin extension is not in the indexed list, so the third attachment is skipped.
			Assert.Empty(Search("ocelot"));
			// args[1] receives the message's header line as the second, out, argument.
			object[] args = { second, null };
			string saved = (string)Call(Outlook(), "writeAttachment", args);
			Assert.Equal("walrus numbers", File.ReadAllText(saved).Trim());
			Assert.StartsWith("From:Alice Archer; To:Bob Baker; Carol Cole; Date:", (string)args[1]);
			string again = (string)Call(Outlook(), "writeAttachment", args);
			// Each save gets a new path, so an earlier saved copy is not overwritten.
			Assert.NotEqual(saved, again);
			Assert.Equal("walrus numbers", File.ReadAllText(again).Trim());
		}

		/// <summary>An item that is gone from the running store, or of a kind that is not filtered, is
		/// passed over, and the indexer's text file is left closed.</summary>
		[Fact]
		public void AnItemThatCannotBeFilteredIsPassedOverAndItsFileClosed()
		{
			string root = MakeStore();
			StartProgram(root);
			string file = Path.Combine(root, "t1.il");
			foreach (string hint in new[] { "IPM.Note", "REPORT.IPM.Note.NDR" })
			{
				// "00:00" names no item in the store. Opening the file with FileShare.None after
				// each call succeeds only if Filter left no handle open.
				object[] args = { "00:00", hint, file, null, null };
				Assert.False((bool)Call(Outlook(), "Filter", args));
				new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
			}
		}

		[Fact]
		public void WithoutOutlookMailStaysInTheIndexAndItsLinksSaySo()
		{
			string root = MakeStore();
			StartProgram(root);
			ChooseFolders("Inbox");
			RunningProgram.IndexPass();
			string id = Search("zebrafinch").First().Info.sMailID;
			object cmd = Enum.Parse(Type("OutlookMail+Cmd"), "Display");

			// Deleting the message file removes the item while the store itself still exists.
			File.Delete(Path.Combine(root, "Personal Folders/Inbox/1.eml"));
			List<string> said = TestSupport.AnswerDialogs(delegate { Call(Outlook(), "Action", id, id, cmd); });
			Assert.Equal("MessageBoxForm: Outlook Item OK", said.Single());
			// For an attachment of a missing message, writeAttachment returns an empty path.
			Assert.Equal("", Call(Outlook(), "writeAttachment", new object[] { id + ":1", null }));

			// A path with no folder behind it makes the store count as not running, and indexing
			// must keep the mail already in the index.
			Environment.SetEnvironmentVariable("MIDADOR_MAILSTORE", root + "-gone");
			RunningProgram.IndexPass();
			Assert.Single(Search("quarterlyplan"));
			said = TestSupport.AnswerDialogs(delegate { Call(Outlook(), "Action", id, id, cmd); });
			Assert.Equal("MessageBoxForm: Outlook Not Running OK", said.Single());
			// Neither failed action wrote a line to the log.
			Assert.Empty(Shown(root));
		}
	}
}
