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
	/// Indexing, searching, extracts and history: a folder of each indexed type, indexed by the builder as SearchEngine runs a pass, searched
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
			FHMain.EBS = new SearchEngine();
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
			int found = (int)typeof(SearchEngine).GetField("iFoundCount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FHMain.EBS);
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
		public void APassIndexesEveryTypeOfTheChosenFolder()
		{
			Start();
			// A .zip that cannot be read passes over itself only, not its folder's other files and
			// folders.
			Write("broken.zip", "This is not a zip archive.");
			Directory.CreateDirectory(Path.Combine(folder, "lagoon"));
			Write(Path.Combine("lagoon", "inner.txt"), "An okapi below.");
			RunningProgram.IndexPass();

			Assert.Equal("notes.txt", Find("zebrafinch"));
			Assert.Equal("journal.log", Find("walrus"));
			Assert.Equal("page.html", Find("café"));
			Assert.Equal("archive.mht", Find("hedgehog"));
			Assert.Equal("report.wpd", Find("saxophone"));
			Assert.Equal("song.mp3", Find("artist: ozymandias"));
			Assert.Equal("pelican.txt", Find("pelican"));
			Assert.Equal("giraffe.txt", Find("carousel"));
			Assert.Equal("inner.txt", Find("okapi"));
		}

		[Fact]
		public void TheSearchFormsGiveTheRightFiles()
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
		public void ARefinedSearchSendsEachQueryOnce()
		{
			MainForm g = Start();
			RunningProgram.IndexPass();
			// The edition that offers Refine: a search, then one within its results.
			FieldInfo refine = typeof(FHMain).Assembly.GetType("Evbedex.Constants").GetField("Loafers");
			refine.SetValue(null, true);
			try
			{
				Call(g, "OnFHMainPanel_Search", null, new Midador.SearchArgs { SimpleQuery = "zebrafinch" });
				((CheckBox)typeof(Evbedex.GUI.Panels.FHMainPanel).GetField("refineCheckBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Panel(g))).Checked = true;
				Call(g, "OnFHMainPanel_Search", null, new Midador.SearchArgs { SimpleQuery = "walk" });
				Assert.Equal("notes.txt", Shown());
				Assert.Equal("FHSQ:all=zebrafinch&phrase=&any=&none=&items=&date=&name=&fm=;all=walk&phrase=&any=&none=&items=&date=&name=&fm=", UserPrefs.tabs.GetLastQuery());
			}
			finally
			{
				refine.SetValue(null, false);
			}
		}

		[Fact]
		public void AResultShowsItsExtractThatMovesToTheNextTerm()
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
			// The two openers run side by side, so either may append first.
			string opened = Path.Combine(folder, "opened");
			string walrus = "The walrus expedition logbook, day one.\n", pelican = "The pelican waits at the harbour.";
			Assert.True(RunningProgram.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length == walrus.Length + pelican.Length, 10000));
			Assert.Contains(File.ReadAllText(opened), new string[] { walrus + pelican, pelican + walrus });

			// A folder, and a file of no text type, go to the desktop's opener.
			string shown = RunningProgram.LoggingXdgOpen(folder);
			FHMain.EBS.service_request(new string[] { "GET", folder + "/" }, "", 0, 200, false);
			FHMain.EBS.service_request(new string[] { "GET", Path.Combine(folder, "page.html") }, "", 0, 200, false);
			Assert.True(RunningProgram.Until(() => File.Exists(shown) && File.ReadAllLines(shown).Length == 2, 10000));
			string[] openedPaths = File.ReadAllLines(shown);
			Array.Sort(openedPaths);
			Assert.Equal(new string[] { folder + "/", Path.Combine(folder, "page.html") }, openedPaths);
		}

		/// <summary>The text that link i of the results area covers, where the list places it.</summary>
		static string LinkText(MainForm g, HyperlinkList links, int i)
		{
			return Body(g).Text.Substring(links.GetLinkLocation(i), links.GetLinkNumber(i).Length);
		}

		static int FirstLink(HyperlinkList links, LinkType type)
		{
			for (int i = 0; i < links.Count; i++)
				if (links.GetLinkNumber(i).Type == type)
					return i;
			return -1;
		}

		[Fact]
		public void DeletingLinksLeavesTheLaterLinksOnTheirText()
		{
			MainForm g = Start();
			RunningProgram.IndexPass();
			Find("the");
			LinkNavigation nav = (LinkNavigation)typeof(MainForm).GetField("bodyLinkNav", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);
			HyperlinkList links = (HyperlinkList)typeof(LinkNavigation).GetField("links", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(nav);
			Dictionary<Hyperlink, string> text = new Dictionary<Hyperlink, string>();
			for (int i = 0; i < links.Count; i++)
				text[links.GetLinkNumber(i)] = LinkText(g, links, i);

			// A result's title link, with text between it and its extract link; then a zip
			// member's title, extract and path links, with text between them and the next link.
			Call(nav, "DeleteLink", FirstLink(links, LinkType.Open), false);
			int member = FirstLink(links, LinkType.OArchiveItem);
			Call(nav, "DeleteLinkRange", member, member + 2, false);
			Assert.Equal(text.Count - 4, links.Count);
			for (int i = 0; i < links.Count; i++)
				Assert.Equal(text[links.GetLinkNumber(i)], LinkText(g, links, i));
		}

		[Fact]
		public void BackAndForwardReturnToEarlierPages()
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

		/// <summary>Multipart parts within a multipart: their boundary on the Content-Type line followed
		/// by the blank line, or on a folded line as "Boundary="; each nested level closes before the
		/// outer parts go on.</summary>
		[Fact]
		public void AnMhtWithNestedMultipartsGivesOnlyItsTextParts()
		{
			Start();
			Write("nested.mht", "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"outer\"\r\n\r\n"
				+ "--outer\r\nContent-Type: multipart/alternative; boundary=\"inner1\"\r\n\r\n"
				+ "--inner1\r\nContent-Type: text/plain\r\n\r\nThe aardvark naps.\r\n"
				+ "--inner1\r\nContent-Type: image/png; name=\"walrusphoto.png\"\r\n\r\niVBORw0KGgo=\r\n--inner1--\r\n"
				+ "--outer\r\nContent-Type: text/html\r\n\r\n<p>The narwhal juggles.</p>\r\n"
				+ "--outer\r\nContent-Type: multipart/alternative;\r\n\tBoundary=\"inner2\"\r\n\r\n"
				+ "--inner2\r\nContent-Type: text/plain\r\n\r\nThe quokka smiles.\r\n--inner2--\r\n"
				+ "--outer\r\nContent-Type: application/octet-stream; name=\"ocelotfigures.bin\"\r\n\r\nocelotfigures\r\n--outer--\r\n");
			RunningProgram.IndexPass();

			Assert.Equal("nested.mht", Find("aardvark"));
			Assert.Equal("nested.mht", Find("narwhal"));
			Assert.Equal("nested.mht", Find("quokka"));
			Assert.Equal("", Find("walrusphoto"));
			Assert.Equal("", Find("ocelotfigures"));
			Assert.Equal("", Find("inner1"));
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
		public void TheReadersOfTheIndexAnswerBeforeThePassesAndMergeTwoPassesOnce()
		{
			Start();
			// The readers the window opened before the first pass have no table of dates: a date
			// range finds nothing.
			Assert.Null(FHMain.API.DBW.GetInfoFirst(DateTime.Today, DateTime.Today, FHMain.API.Efs));

			// A second pass adds its index beside the first: each file is one hit.
			RunningProgram.IndexPass();
			Write("fresh.txt", "Another zebrafinch came by.\n");
			RunningProgram.IndexPass();
			Assert.Equal("fresh.txt notes.txt", Find("zebrafinch"));
			Assert.Equal(2, FHMain.API.DBW.Lookup("zebrafinch").Count);
			// The records come from the date table and the store: the wrapper opens no info reader.
			Assert.True(FHMain.API.DBW.InfoDbAvailable);
			Assert.Null(FHMain.API.DBW.GetInfoInfo2(1));

			// A new wrapper, as the version check makes one, counts no files before its readers open.
			Assert.Equal(0, new DatabaseWrapper().IndexedFileCount);
			// An index file that is not there fails each time it is opened.
			Database missing = new Database("missing", null);
			string version;
			Assert.ThrowsAny<IOException>(() => missing.OpenDb(out version, true));
			Assert.ThrowsAny<IOException>(() => missing.OpenDb(out version, true));
		}

		/// <summary>A new stored file of lines; with tail, bytes written past its end that its length leaves out.</summary>
		static void Store(Efs efs, int num, string line, int tail)
		{
			EfsStreamWriter w = new EfsStreamWriter(efs);
			w.Open(num);
			w.WriteLine(line);
			long at, size = 0;
			EfsFileDescriptor fd = efs.Lookup(num, out at);
			efs.Write(num, fd.Position, fd.Length, ref size, new byte[tail], 0, tail, at, fd, false, false);
			w.Close();
		}

		static string Stored(Efs efs, int num)
		{
			EfsStreamReader r = new EfsStreamReader(efs);
			r.Open(num);
			string line = r.ReadLine();
			r.Close();
			return line;
		}

		[Fact]
		public void TheStoreKeepsTheTextOfEachFileThroughOffsetsAndCompress()
		{
			string path = Path.Combine(Path.GetTempPath(), "evbedex-store-test.efs");
			File.Delete(path);
			Efs efs = new Efs();
			efs.Open(path, false);
			// The info part is taken from where it starts in the buffer, and text is read to where
			// the buffer is asked to take it.
			EfsStreamWriter w = new EfsStreamWriter(efs);
			w.Open(1);
			w.WriteResource(Encoding.ASCII.GetBytes("--info"), 2, 4, 0);
			w.Write("aardvark");
			w.Close();
			EfsStreamReader r = new EfsStreamReader(efs);
			r.Open(1);
			byte[] b = new byte[256];
			r.ReadResource(b);
			Assert.Equal("info", Encoding.ASCII.GetString(b, 0, 4));
			b = new byte[11];
			Assert.Equal(8, r.Read(b, 3, 8));
			Assert.Equal("\0\0\0aardvark", Encoding.ASCII.GetString(b));
			r.Close();

			// Space left after the last file only is cut off.
			Store(efs, 2, "badger", 100);
			long length = new FileInfo(path).Length;
			efs.Compress();
			Assert.Equal(length - 100, new FileInfo(path).Length);
			// A deleted file followed by a gap: both go, and the next file stays whole.
			Store(efs, 3, "cormorant", 100);
			Store(efs, 4, "dingo", 0);
			efs.DeleteFile(3);
			efs.Compress();
			Assert.Equal("badger", Stored(efs, 2));
			Assert.Equal("dingo", Stored(efs, 4));
			Assert.Equal(length - 100 + "dingo\n".Length, new FileInfo(path).Length);
			efs.Close();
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

		/// <summary>The index file's 2,048-byte pages, and the pages of a table bound for it, keep what is written.</summary>
		[Fact]
		public void TheIndexPagesKeepWhatIsWritten()
		{
			string path = Path.Combine(Path.GetTempPath(), "evbedex-pages.il");
			// Bytes written one by one reach the file at Close.
			ClearFileBlock file = new ClearFileBlock(path, FileMode.Create, false);
			file.WriteByte(7);
			file.WriteByte(9);
			file.Close();
			file = new ClearFileBlock(path, FileMode.Open, false);
			Assert.Equal(7, file.ReadByte());
			Assert.Equal(9, file.ReadByte());
			file.Close();
			// A long across a page end, then two integers one after the other.
			file = new ClearFileBlock(path, FileMode.Create, false);
			file.Write(new byte[2044], 0, 2044);
			file.WriteLong(0x1122334455667788);
			file.WriteInteger(5);
			file.WriteInteger(6);
			file.Close();
			file = new ClearFileBlock(path, FileMode.Open, false);
			Assert.Equal(2060, file.Length);
			file.Position = 2044;
			long l;
			file.ReadLong(out l);
			Assert.Equal(0x1122334455667788, l);
			byte[] b = new byte[8];
			file.Read(b, 0, 8);
			Assert.Equal(new byte[] { 5, 0, 0, 0, 6, 0, 0, 0 }, b);
			// Twelve pages, more than the eight held in memory: each reads back its own bytes.
			byte[] full = new byte[2048];
			for (int page = 0; page < 12; page++)
			{
				for (int i = 0; i < full.Length; i++)
					full[i] = (byte)(page + 1);
				file.Write(full, 0, full.Length);
			}
			for (int page = 11; page >= 0; page--)
			{
				file.Position = 2060 + page * 2048;
				Assert.Equal(page + 1, file.ReadByte());
			}
			file.Close();
			File.Delete(path);

			// A table held in two pages, written out page by page, takes new pages after.
			Evbedex.Virtual.VirtualByteArray table = new Evbedex.Virtual.VirtualByteArray(2);
			table[0] = 1;
			table[2048] = 2;
			for (Evbedex.Virtual.BytePage p = table.StripFirstPage(); p != null; p = table.StripNextPage())
				Assert.Equal(p.Addr / 2048 + 1, p.Page[0]);
			for (int i = 2; i < 5; i++)
				table[i * 2048] = (byte)(i + 1);
			Assert.Equal(2, table.AllocatedPages);
			Assert.Equal(5, table[4 * 2048]);
		}
	}
}
