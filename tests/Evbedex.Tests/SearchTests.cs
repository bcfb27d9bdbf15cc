using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Evbedex.GUI;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>
	/// J2-J5: a folder of each indexed type, indexed by the builder as Class1 runs a pass, searched
	/// through the main window as its search box does; then the rules they rest on.
	/// </summary>
	public class SearchTests : IDisposable
	{
		/// <summary>The index is left for no other test: with it, a fresh install would not start a trial.</summary>
		public void Dispose()
		{
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Midador");
			if (Directory.Exists(data))
				Directory.Delete(data, true);
		}

		static string folder;

		/// <summary>A new user whose Folders hold a fresh test folder; the program's parts joined as FHMain does.</summary>
		static MainForm Start()
		{
			string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Midador");
			if (Directory.Exists(data))
				Directory.Delete(data, true);
			folder = Path.Combine(Path.GetTempPath(), "evbedex-search-test");
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			MakeFiles();
			TestSupport.FreshInstall();
			TestSupport.SetValue("Folders", folder);
			TestSupport.SetValue("Extensions", "txt htm html mht wpd mp3");
			TestSupport.SetValue("Zip", "true");
			TestSupport.Invoke(typeof(FHMain), "RegistryGood");
			TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood");
			Notes.Check();
			FHMain.argsString = "";
			Activator.CreateInstance(typeof(FHMain).Assembly.GetType("Evbedex.Constants"), true);
			FHMain.API = new Midador.API();
			FHMain.EBS = new Class1();
			string app = Path.Combine(data, "MidadorSearch") + @"\";
			UserPrefs.Init(app + "fhprefs.dat", app + "emailprefs.dat", app + "tabsettings.dat");
			UserPrefs.user.TextIncSpec = "txt log";
			FHMain.EBS.G = new MainForm(false);
			return FHMain.EBS.G;
		}

		static void MakeFiles()
		{
			Write("notes.txt", "The zebrafinch sings near the riverbank.\n" + new StringBuilder().Insert(0, "Quantum marmalade is tasty today.\n", 20) + "A last line about the zebrafinch and walking.\n");
			Write("journal.log", "The walrus expedition logbook, day one.\n");
			Write("page.html", "<html><body><p>Tulip &amp; daffodil caf&eacute; meadow</p></body></html>\n");
			Write("archive.mht", "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/html\r\n\r\n<p>The hedgehog carries a lantern through the orchard.</p>\r\n--b--\r\n");
			// WordPerfect 6: "WPC" header of 512 bytes, then words parted by soft spaces (0x80).
			byte[] wpd = new byte[512];
			byte[] text = Encoding.GetEncoding("iso-8859-1").GetBytes("Porcupine\x80saxophone\x80in\x80the\x80library");
			Buffer.BlockCopy(new byte[] { 0xFF, (byte)'W', (byte)'P', (byte)'C', 0, 2, 0, 0, 1, 10, 2 }, 0, wpd, 0, 11);
			BitConverter.GetBytes(512 + text.Length).CopyTo(wpd, 20);
			File.WriteAllBytes(Path.Combine(folder, "report.wpd"), Concat(wpd, text));
			// ID3v2.3 with one frame, and an ID3v1 tag at the end.
			byte[] frame = Concat(Encoding.ASCII.GetBytes("TPE1\0\0\0\x13\0\0\0Ozymandias Quartet"));
			byte[] v1 = new byte[128];
			Encoding.ASCII.GetBytes("TAGNocturne Tangerine").CopyTo(v1, 0);
			File.WriteAllBytes(Path.Combine(folder, "song.mp3"), Concat(Encoding.ASCII.GetBytes("ID3\x03\0\0\0\0\0\x1d"), frame, new byte[300], v1));
			using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, "bundle.zip"), ZipArchiveMode.Create))
			{
				foreach (string member in new string[] { "pelican.txt:The pelican waits at the harbour.", "giraffe.txt:A giraffe rides the carousel." })
				{
					using (StreamWriter w = new StreamWriter(zip.CreateEntry(member.Split(':')[0]).Open()))
						w.Write(member.Split(':')[1]);
				}
			}
		}

		static void Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(folder, name), text);
			File.SetLastWriteTime(Path.Combine(folder, name), DateTime.Now.AddMinutes(-1));
		}

		static byte[] Concat(params byte[][] parts)
		{
			MemoryStream m = new MemoryStream();
			foreach (byte[] p in parts)
				m.Write(p, 0, p.Length);
			return m.ToArray();
		}

		/// <summary>The names of the results the search shows, as the results page counts them.</summary>
		static string Find(string query)
		{
			FHMain.EBS.G.PerformSearch(query);
			return Shown();
		}

		/// <summary>The names of the results of a search request, as a results page link hands it over.</summary>
		static string Request(string query)
		{
			FHMain.EBS.service_request(new string[] { "GET", "search-1-10?" + query }, "", 0, 200, false);
			return Shown();
		}

		static string Shown()
		{
			List<string> names = new List<string>();
			int found = (int)typeof(Class1).GetField("iFoundCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FHMain.EBS);
			for (int i = 1; i <= found; i++)
			{
				Midador.SearchResult r = FHMain.API.GetResult(i);
				if (r.Info.bSrcExists)
					names.Add(r.Info.Filename);
			}
			names.Sort();
			return string.Join(" ", names);
		}

		static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		static Evbedex.GUI.Panels.FHMainPanel Panel(MainForm g)
		{
			return (Evbedex.GUI.Panels.FHMainPanel)typeof(MainForm).GetField("fhMainPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
		}

		static RichTextBox Body(MainForm g)
		{
			return Panel(g).bodyArea;
		}

		[Fact]
		public void J2_APassIndexesEveryTypeOfTheChosenFolder()
		{
			Start();
			RunningProgram.IndexPass();

			Assert.Equal("notes.txt", Find("zebrafinch"));
			Assert.Equal("journal.log", Find("walrus"));
			Assert.Equal("page.html", Find("café"));
			Assert.Equal("archive.mht", Find("hedgehog"));
			Assert.Equal("report.wpd", Find("saxophone"));
			Assert.Equal("song.mp3", Find("artist: ozymandias"));
			Assert.Equal("pelican.txt", Find("pelican"));
			Assert.Equal("giraffe.txt", Find("carousel"));
		}

		[Fact]
		public void J3_TheSearchFormsGiveTheRightFiles()
		{
			MainForm g = Start();
			File.SetLastWriteTime(Path.Combine(folder, "page.html"), new DateTime(2020, 1, 15));
			RunningProgram.IndexPass();

			Assert.Equal("archive.mht", Find("\"lantern through\""));
			Assert.Equal("", Find("\"orchard lantern\""));
			Assert.Equal("journal.log notes.txt", Find("zebrafinch OR walrus"));
			Assert.Equal("archive.mht giraffe.txt journal.log notes.txt pelican.txt report.wpd", Find("the"));
			Assert.Equal("archive.mht giraffe.txt notes.txt pelican.txt report.wpd", Find("the -walrus"));
			Assert.Equal("notes.txt", Find("walk"));
			Assert.Equal("song.mp3", Find("title: nocturne"));
			Midador.SearchArgs advanced = new Midador.SearchArgs();
			advanced.AdvancedFilename = "report";
			g.PerformSearch(advanced, true, true, true, true);
			Assert.Equal("report.wpd", Shown());
			advanced = new Midador.SearchArgs();
			advanced.AdvancedModified = new DateTime(2020, 1, 1).ToShortDateString() + " to " + new DateTime(2020, 12, 31).ToShortDateString();
			g.PerformSearch(advanced, true, true, true, true);
			Assert.Equal("page.html", Shown());
			// A file changed before a later pass keeps its place in the table of dates.
			File.AppendAllText(Path.Combine(folder, "journal.log"), "Day two.\n");
			RunningProgram.IndexPass();
			advanced = new Midador.SearchArgs();
			advanced.AdvancedAll = "walrus";
			advanced.AdvancedModified = "today";
			g.PerformSearch(advanced, true, true, true, true);
			Assert.Equal("journal.log", Shown());
			// A request with encoded characters, and one of two groups, each group narrowing the other.
			Assert.Equal("journal.log notes.txt", Request("all=&phrase=&any=zebrafinch+walrus&none=&items=&date=&name=&fm="));
			Assert.Equal("page.html", Request("all=&phrase=&any=&none=&items=&date=" + Uri.EscapeDataString(new DateTime(2020, 1, 1).ToShortDateString() + " to " + new DateTime(2020, 12, 31).ToShortDateString()).Replace("%20", "+") + "&name=&fm="));
			Assert.Equal("journal.log", Request(new Midador.SearchArgs { AdvancedFilename = "journal" }.AdvancedQuery + ";" + new Midador.SearchArgs { AdvancedAll = "the" }.AdvancedQuery));
			Assert.Equal("journal.log", Request(new Midador.SearchArgs { AdvancedAll = "walrus" }.AdvancedQuery + ";" + new Midador.SearchArgs { AdvancedPhrase = "expedition logbook" }.AdvancedQuery));
			g.PerformSearch("");
			Assert.Contains("Please enter some search terms.", Body(g).Text);
		}

		[Fact]
		public void J4_AResultShowsItsExtractThatMovesToTheNextTerm()
		{
			MainForm g = Start();
			// A term within the first 2,000 bytes, and terms more than a 2,000-byte step apart.
			string tide = "";
			for (int i = 1; i <= 200; i++)
				tide += "Line " + i + (i == 5 || i == 35 || i == 110 || i == 200 ? " narwhal" : "") + (i == 150 ? " c++" : "") + " ripples cross a quiet lagoon.\n";
			Write("tide.txt", tide);
			Write("backup.txt", "Backup notes.\n" + new StringBuilder().Insert(0, "Quantum marmalade is tasty today.\n", 20) + "Copies go to the folder: backups\\music\\pop, every night.\n");
			RunningProgram.IndexPass();
			Find("zebrafinch");
			Assert.Contains("The zebrafinch sings", Body(g).Text);
			Assert.DoesNotContain("walking", Body(g).Text);

			LinkNavigation nav = (LinkNavigation)typeof(MainForm).GetField("bodyLinkNav", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
			nav.EnableTools(0);
			Call(nav, "OnToolButton_Click", LinkType.NavNext, "");
			Assert.Contains("zebrafinch and walking", Body(g).Text);
			Call(nav, "OnToolButton_Click", LinkType.NavPrev, "");
			Assert.DoesNotContain("walking", Body(g).Text);

			// ">>" walks through each term of a larger file and "<<" back through each to the first.
			string[] terms = { "Line 5 narwhal", "Line 35 narwhal", "Line 110 narwhal", "Line 200 narwhal" };
			Find("narwhal");
			for (int i = 1; i < terms.Length; i++)
			{
				Call(nav, "OnToolButton_Click", LinkType.NavNext, "");
				Assert.Contains(terms[i], Body(g).Text);
			}
			for (int i = terms.Length - 2; i >= 0; i--)
			{
				Call(nav, "OnToolButton_Click", LinkType.NavPrev, "");
				Assert.Contains(terms[i], Body(g).Text);
			}

			// A word typed in the extract's search box, and a searched term, may hold regex characters.
			Call(nav, "OnToolButton_Click", LinkType.NavNextSearch, "c++");
			Assert.Contains("Line 150 c++", Body(g).Text);
			Assert.Equal("backup.txt", Find("backups\\music\\pop"));
			Assert.Contains("folder: backups\\music\\pop, every", Body(g).Text);

			// A new search clears the moved extract.
			Assert.Equal("journal.log", Find("walrus"));

			// A file and a zip member open with the user's program for text files, the member from
			// a copy.
			string program = Path.Combine(folder, "open.sh");
			File.WriteAllText(program, "#!/bin/sh\ncat \"$1\" >> " + folder + "/opened\n");
			System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
			UserPrefs.user.TextApplication = program;
			FHMain.EBS.service_request(new string[] { "GET", Path.Combine(folder, "journal.log") }, "", 0, 200, false);
			FHMain.EBS.OpenArchiveItem(new string[] { "GET", Path.Combine(folder, "bundle.zip") + @"\\pelican.txt" });
			System.Threading.Thread.Sleep(1000);
			Assert.Equal("The walrus expedition logbook, day one.\nThe pelican waits at the harbour.", File.ReadAllText(Path.Combine(folder, "opened")));

			// A folder, and a file of no text type, go to the desktop's opener.
			string shown = RunningProgram.LoggingXdgOpen(folder);
			FHMain.EBS.service_request(new string[] { "GET", folder + "/" }, "", 0, 200, false);
			FHMain.EBS.service_request(new string[] { "GET", Path.Combine(folder, "page.html") }, "", 0, 200, false);
			System.Threading.Thread.Sleep(1000);
			string[] opened = File.ReadAllLines(shown);
			Array.Sort(opened);
			Assert.Equal(new string[] { folder + "/", Path.Combine(folder, "page.html") }, opened);
		}

		[Fact]
		public void J5_BackAndForwardReturnToEarlierPages()
		{
			MainForm g = Start();
			RunningProgram.IndexPass();
			Find("zebrafinch");
			Find("walrus");

			Call(g, "OnFHMainPanel_Back", null, EventArgs.Empty);
			Assert.Equal("notes.txt", Shown());
			Call(g, "OnFHMainPanel_Fwd", null, EventArgs.Empty);
			Assert.Equal("journal.log", Shown());
		}

		[Fact]
		public void LaterPassesFollowChangedAddedAndDeletedFiles()
		{
			Start();
			RunningProgram.IndexPass();
			File.AppendAllText(Path.Combine(folder, "notes.txt"), "A kingfisher joined later.\n");
			File.WriteAllText(Path.Combine(folder, "fresh.txt"), "A xylophone plays in the new file.\n");
			File.Delete(Path.Combine(folder, "journal.log"));
			RunningProgram.IndexPass();
			Assert.Equal("notes.txt", Find("kingfisher"));
			Assert.Equal("fresh.txt", Find("xylophone"));
			Assert.Equal("", Find("walrus"));

			// A file changed again is indexed again, however often it changes.
			for (int i = 0; i < 3; i++)
			{
				File.AppendAllText(Path.Combine(folder, "notes.txt"), "Word" + i + "marker here.\n");
				File.SetLastWriteTime(Path.Combine(folder, "notes.txt"), DateTime.Now.AddMinutes(i + 1));
				RunningProgram.IndexPass();
				Assert.Equal("notes.txt", Find("word" + i + "marker"));
			}
		}

		[Fact]
		public void LettersOfCodePage1252ReadBackFromTheIndexAndTheExtract()
		{
			MainForm g = Start();
			File.WriteAllText(Path.Combine(folder, "oeuvre.txt"), "Une œuvre naïve coûte 5 € – fin.\n");
			RunningProgram.IndexPass();
			Assert.Equal("oeuvre.txt", Find("œuvre"));
			Assert.Equal("oeuvre.txt", Find("naïve"));
			Assert.Contains("Une œuvre naïve coûte 5 € – fin.", Body(g).Text);
		}

		[Fact]
		public void QueryTextIsParsedIntoTheFieldsOfTheAdvancedForm()
		{
			string[,] cases = {
				{ "zebrafinch \"lantern through\" -walrus", "all=zebrafinch &phrase=\"lantern through\" &any=&none=walrus &items=&date=&name=&fm=" },
				{ "a OR b c", "all=c &phrase=&any=a b &none=&items=&date=&name=&fm=" },
				{ "walrus #mp3", "all=walrus &phrase=&any=&none=&items=mp3 &date=&name=&fm=" },
				{ "ice-cream \"well-known fact\" -walrus", "all=ice-cream &phrase=\"well-known fact\" &any=&none=walrus &items=&date=&name=&fm=" },
				{ "walrus title: nocturne", "all=walrus &phrase=&any=title:nocturne &none=&items=&date=&name=&fm=" },
			};
			for (int i = 0; i < cases.GetLength(0); i++)
			{
				Midador.SearchArgs args = new Midador.SearchArgs();
				args.SimpleQuery = cases[i, 0];
				Assert.Equal(cases[i, 1], args.AdvancedQuery);
			}
		}

		[Fact]
		public void ResultPagesViewsAndTheSortedList()
		{
			MainForm g = Start();
			RunningProgram.IndexPass();
			UserPrefs.user.WvResultsPerPage = 2;
			Find("the");
			Assert.Contains("Results 1 through 2 of 6", Panel(g).headerArea.Text);
			FHMain.EBS.service_request(new string[] { "GET", "search-5-6?" + new Midador.SearchArgs { SimpleQuery = "the" }.AdvancedQuery }, "", 0, 200, false);
			Assert.Contains("Results 5 through 6 of 6", Panel(g).headerArea.Text);

			g.SetViewType(ViewType.Details);
			UserPrefs.user.LvResultsPerPage = 10;
			Find("the");
			Evbedex.GUI.Panels.FHMainPanel panel = Panel(g);
			Assert.Equal(6, panel.listView1.Items.Count);
			// The list is sorted by name, as the new search tab keeps it; a click on the column
			// header turns the order round, and another turns it back (the list sorts once it is
			// on screen).
			Assert.NotEqual(IntPtr.Zero, panel.listView1.Handle);
			Call(panel, "OnListView1_ColumnClick", panel.listView1, new ColumnClickEventArgs(0));
			Assert.Equal("report.wpd", panel.listView1.Items[0].Text);
			Call(panel, "OnListView1_ColumnClick", panel.listView1, new ColumnClickEventArgs(0));
			Assert.Equal("archive.mht", panel.listView1.Items[0].Text);
			Call(panel, "OnListView1_ColumnClick", panel.listView1, new ColumnClickEventArgs(1));
			Assert.Equal("1", panel.listView1.Items[0].SubItems[1].Text);
			Assert.Equal(folder + @"\", panel.listView1.Items[0].SubItems[4].Text);

			// The extract below the list keeps the file's line breaks only when asked to.
			UserPrefs.tabs.SetPreserveNewlinesExtract(false);
			FHMain.EBS.display_listview_extract(1, 1000);
			Assert.Contains("riverbank. Quantum", panel.extractArea.Text);
			UserPrefs.tabs.SetPreserveNewlinesExtract(true);
			FHMain.EBS.display_listview_extract(1, 1000);
			Assert.Contains("riverbank.\nQuantum", panel.extractArea.Text);
		}

		[Fact]
		public void AMissingIndexOrOneOfAnotherVersionIsReported()
		{
			MainForm g = Start();
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "CheckDbVersion"));
			Assert.Equal("", Find("zebrafinch"));
			Assert.Contains("There are no files that match the search terms.", Body(g).Text);

			RunningProgram.IndexPass();
			string index = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Midador", "MidadorSearch", "primary.il");
			ClearFileBlock file = new ClearFileBlock(index, FileMode.Open, false);
			file.Seek(4, SeekOrigin.Begin);
			file.Write(BitConverter.GetBytes(20), 0, 4);
			file.Close();
			bool usable = true;
			List<string> said = TestSupport.AnswerDialogs(delegate { usable = (bool)TestSupport.Invoke(typeof(FHMain), "CheckDbVersion"); });
			Assert.False(usable);
			Assert.Contains(said, s => s.Contains("found an index that is not compatible"));
		}
	}
}
