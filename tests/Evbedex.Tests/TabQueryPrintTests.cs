/*
 * Exercises the main window's tabs, saved queries and printing by calling its private fields and
 * handlers through reflection, with no user at the screen. Start repeats FHMain's start sequence;
 * a first start writes 30 text files, reinstalls, empties the user data and indexes them, and a
 * later start reuses what the earlier one left, so the tests run Start(true) and then
 * Start(false). Click answers the modal dialog a menu item opens from a timer, and Print runs the
 * print handlers onto bitmap pages. Dispose closes the last window and empties the user data.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Evbedex.GUI;
using Evbedex.GUI.Panels;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>
	/// Search tabs, saved queries and printing, through the main window as FHMain makes it
	/// (made, not shown) over an indexed folder of text files.
	/// </summary>
	public class TabQueryPrintTests : IDisposable
	{
		/// <summary>
		/// Shared by every test and rewritten on each first start.
		/// </summary>
		static readonly string Docs = Path.Combine(Path.GetTempPath(), "tabquerytests-docs");

		/// <summary>
		/// The last main window goes, so no later test finds it open, and so does the index, which
		/// would keep a later fresh install from starting its trial.
		/// </summary>
		public void Dispose()
		{
			if (FHMain.EBS != null && FHMain.EBS.G != null)
			{
				FHMain.EBS.G.Dispose();
			}
			// Constants is reached by name, and sUserData is read from its static field.
			string userData = (string)typeof(FHMain).Assembly.GetType("Evbedex.Constants").GetField("sUserData").GetValue(null);
			if (Directory.Exists(userData))
			{
				foreach (string f in Directory.GetFiles(userData))
				{
					File.Delete(f);
				}
			}
		}

		static T Field<T>(object o, string name)
		{
			// Finds public and private instance fields; a wrong name makes GetField return null
			// and the call throw.
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
		}

		static void Call(object o, string name, params object[] args)
		{
			try
			{
				// Only non-public instance methods are looked up, which covers the handlers called
				// here.
				o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
			}
			catch (TargetInvocationException e)
			{
				// The handler's own exception is rethrown in place of TargetInvocationException,
				// so a failure shows its real cause.
				throw e.InnerException;
			}
		}

		/// <summary>
		/// FHMain's start: arguments, the registry and data checks, the engine, the preference files and
		/// the main window. A first start comes after a fresh install and indexes the folder; a later
		/// start finds the files the earlier one left.
		/// </summary>
		static MainForm Start(bool first, params string[] args)
		{
			FHMain.commandLineArgs = args;
			FHMain.argsString = FHMain.ReadArgs(args);
			// The window of an earlier start is disposed so only one main window exists.
			if (FHMain.EBS != null && FHMain.EBS.G != null)
			{
				FHMain.EBS.G.Dispose();
			}
			Type constants = typeof(FHMain).Assembly.GetType("Evbedex.Constants");
			if (first)
			{
				Directory.CreateDirectory(Docs);
				for (int i = 1; i <= 30; i++)
				{
					File.WriteAllText(Path.Combine(Docs, "doc" + i + ".txt"), "Report " + i + " about apples and oranges.\nThe garden grows pears; oranges come from the south.");
				}
				// The install comes after the documents exist; Folders and Extensions then point
				// indexing at them.
				TestSupport.FreshInstall();
				TestSupport.SetValue("Folders", Docs);
				TestSupport.SetValue("Extensions", "txt");
			}
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "RegistryGood"));
			string userData = (string)constants.GetField("sUserData").GetValue(null);
			if (first)
			{
				// On a first start old preference, tab and index files are deleted so nothing from
				// an earlier test is read.
				foreach (string f in Directory.GetFiles(userData))
				{
					File.Delete(f);
				}
			}
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood"));
			// Notes.Check runs before the window is made, so Notes.isBigEndian holds its value
			// when passed to MainForm.
			Notes.Check();
			Activator.CreateInstance(constants);
			FHMain.API = new Midador.API();
			FHMain.EBS = new SearchEngine();
			// Preferences are read before the window is made, so it starts from the saved tabs.
			UserPrefs.Init(userData + @"\fhprefs.dat", userData + @"\emailprefs.dat", userData + @"\tabsettings.dat");
			MainForm form = FHMain.EBS.G = new MainForm(Notes.isBigEndian);
			if (first)
			{
				// Only a first start indexes; later starts search the index the first one built.
				RunningProgram.IndexPass();
			}
			return form;
		}

		static string Query(MainForm form)
		{
			return Field<FHMainPanel>(form, "fhMainPanel").SimpleQuery;
		}

		/// <summary>Clicks a menu item of the window while answer handles each dialog it shows.</summary>
		static void Click(MainForm form, string item, Action<Form> answer)
		{
			// PerformClick blocks while the dialog runs its own message loop, and this timer ticks
			// there every 200 ms, handing the first visible form other than the main window to
			// answer until the dialog closes.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
			{
				timer.Interval = 200;
				timer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f != form && f.Visible)
						{
							answer(f);
							return;
						}
					}
				};
				timer.Start();
				Field<MenuItem>(form, item).PerformClick();
			}
		}

		/// <summary>Types a name into the tab name box and presses Enter.</summary>
		static Action<Form> TabName(string name)
		{
			return delegate(Form f)
			{
				TinyEdit edit = (TinyEdit)f;
				edit.textBox1.Text = name;
				edit.textBox1.Focus();
				// The Enter handler is called directly, as if the key had been pressed in the box.
				Call(edit, "OnTextBox1_KeyDown", edit.textBox1, new KeyEventArgs(Keys.Enter));
			};
		}

		static string[] Names(TabControl tabs)
		{
			string[] names = new string[tabs.TabCount];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = tabs.TabPages[i].Text;
			}
			return names;
		}

		/// <summary>Presses the left button on tab from, moves the pointer onto tab to and lets go.</summary>
		static void Drag(DraggableTabControl tabs, int from, int to)
		{
			Rectangle a = tabs.GetTabRect(from);
			Rectangle b = tabs.GetTabRect(to);
			// The middle of the source tab; the pointer then moves 2 pixels past the left edge of
			// the target tab at the same height.
			Point start = new Point(a.X + a.Width / 2, a.Y + a.Height / 2);
			Call(tabs, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start.X, start.Y, 0));
			Call(tabs, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, b.X + 2, start.Y, 0));
			Call(tabs, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, b.X + 2, start.Y, 0));
		}

		[Fact]
		public void TabsAddedRenamedDraggedAndSearchedComeBackAfterANewStart()
		{
			MainForm form = Start(true);
			form.Show();
			DraggableTabControl tabs = Field<DraggableTabControl>(form, "tabControl1");
			Assert.True(Field<MenuItem>(form, "mainMenu_View_Tabs").Checked, "a first start shows the tabs");
			Assert.Equal(new[] { "Main" }, Names(tabs));
			form.PerformSearch("apples");
			Click(form, "TabMenu_Add", TabName("Pears"));
			form.PerformSearch("pears");
			// A blank name gives the default name, "tab2" as the next assertion shows.
			Click(form, "TabMenu_Add", TabName(" "));
			form.PerformSearch("\"oranges come\"");
			Assert.Equal(new[] { "Main", "Pears", "tab2" }, Names(tabs));
			Click(form, "TabMenu_Rename", TabName("Oranges"));
			// Dragging the third tab onto the second swaps them and leaves the dragged tab
			// selected, saved as SelectedTab 1.
			Drag(tabs, 2, 1);
			Assert.Equal(new[] { "Main", "Oranges", "Pears" }, Names(tabs));
			Assert.Equal(1, UserPrefs.user.SelectedTab);

			// The new start reads the tab settings left in the same user data folder.
			form = Start(false);
			form.Show();
			tabs = Field<DraggableTabControl>(form, "tabControl1");
			Assert.Equal(new[] { "Main", "Oranges", "Pears" }, Names(tabs));
			Assert.Equal("Oranges", tabs.SelectedTab.Text);
			tabs.SelectedIndex = 2;
			// Each tab keeps the query it last ran.
			Assert.Equal("pears", Query(form));
			tabs.SelectedIndex = 1;
			Assert.Equal("\"oranges come\"", Query(form));
			tabs.SelectedIndex = 0;
			Assert.Equal("apples", Query(form));
		}

		[Fact]
		public void AnOlderTabsFileIsReadAndADamagedOneGivesTheMainTab()
		{
			string dir = Path.Combine(Path.GetTempPath(), "tabquerytests-prefs");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "tabsettings.dat");
			UserPrefs.Init(Path.Combine(dir, "fhprefs.dat"), Path.Combine(dir, "emailprefs.dat"), file);
			// The "-2-" layout has no extract flags; its second record is cut short.
			ClearStreamWriter writer = new ClearStreamWriter(file, FileMode.Create);
			// The values end up as the tab's fields in the order of the assertion below; the
			// trailing "2" before "1" is SortOrder.Descending.
			foreach (string line in new[] { "-2-", "0", "Work", "True", "FHSQ:all=pears", "2", "120", " 90 80 80 150 150 80 80 100", " 1 0 2 3 4 5 6 7", "3", "2", "1", "Cut", "False" })
			{
				writer.WriteLine(line);
			}
			writer.Close();
			DraggableTabControl tabs = new DraggableTabControl();
			UserPrefs.tabs.ReadTabSettings(tabs);
			Assert.Equal(new[] { "Work" }, Names(tabs));
			SearchTabPage tab = (SearchTabPage)tabs.TabPages[0];
			Assert.Equal(new object[] { true, "FHSQ:all=pears", ViewType.List, 120, 90, 1, 3, SortOrder.Descending },
				new object[] { tab.AdvancedMode, tab.LastQuery, tab.ViewType, tab.ExtractHeight, tab.ColumnWidths[0], tab.ColumnOrder[0], tab.SortColumn, tab.Sort });

			// A file that is not a tabs file gives one Main tab, and reading it again gives the
			// same.
			File.WriteAllText(file, "not a tabs file");
			UserPrefs.tabs.ReadTabSettings(tabs = new DraggableTabControl());
			Assert.Equal(new[] { "Main" }, Names(tabs));
			UserPrefs.tabs.ReadTabSettings(tabs = new DraggableTabControl());
			Assert.Equal(new[] { "Main" }, Names(tabs));
		}

		[Fact]
		public void TabSettingsMovedWhereTheyCannotBeWrittenStayInTheirFile()
		{
			string dir = Path.Combine(Path.GetTempPath(), "tabquerytests-move");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "tabsettings.dat");
			UserPrefs.Init(Path.Combine(dir, "fhprefs.dat"), Path.Combine(dir, "emailprefs.dat"), file);
			UserPrefs.tabs.ReadTabSettings(new DraggableTabControl());
			// Writing first makes sure the file exists before the move is tried.
			UserPrefs.tabs.WriteTabSettings();
			UserPrefs.tabs.SetFile(Path.Combine(dir, "missing", "tabsettings.dat"));
			Assert.True(File.Exists(file));
		}

		[Fact]
		public void ASavedQueryRunsWhenTheProgramStartsWithItsFile()
		{
			MainForm form = Start(true);
			form.PerformSearch("pears -bananas");
			string saved = Path.Combine(Path.GetTempPath(), "tabquerytests-saved");
			// Any file from an earlier run is removed, so the existence check sees this run's
			// save.
			File.Delete(saved + ".fhs");
			Click(form, "mainMenu_File_SaveQuery", delegate(Form f)
			{
				foreach (Control c in f.Controls)
				{
					// The file name box is the one editable DropDown combo; the other combos are
					// lists.
					if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
					{
						c.Text = saved;
					}
				}
				foreach (Control c in f.Controls)
				{
					if (c is Button && c.Text == "Open")
					{
						((Button)c).PerformClick();
					}
				}
			});
			// The dialog adds the .fhs extension to the typed name.
			Assert.True(File.Exists(saved + ".fhs"));

			form = Start(false, saved + ".fhs");
			// The form is not shown here, so MainForm_Load is called to run the start argument.
			Call(form, "MainForm_Load", form, EventArgs.Empty);
			Assert.Equal("pears -bananas", Query(form));
			// All 30 documents contain pears and none bananas, so there are 30 hits, 10 to a page.
			Assert.Contains("Results 1 through 10 of 30", Field<FHMainPanel>(form, "fhMainPanel").headerArea.Text);
		}

		[Fact]
		public void AFileThatIsNotASavedQueryAsksForSearchTerms()
		{
			Start(true);
			string other = Path.Combine(Docs, "doc1.fhs");
			File.WriteAllText(other, "FHSQ:all=apples");
			// Both a file of other content with the .fhs extension and a missing file must give
			// the prompt for search terms.
			foreach (string file in new[] { other, Path.Combine(Docs, "missing.fhs") })
			{
				MainForm form = Start(false, file);
				Call(form, "MainForm_Load", form, EventArgs.Empty);
				Assert.Contains("Please enter some search terms.", Field<FHMainPanel>(form, "fhMainPanel").rtfArea.Text);
			}
		}

		/// <summary>
		/// Prints the shown result page as the print document runs it, onto bitmap pages of the
		/// given size with one-inch margins (no printer here); returns the number of pages.
		/// </summary>
		static int Print(MainForm form, Size paper)
		{
			object doc = Field<object>(form, "printDocument");
			FHRichTextBox rtb = new FHRichTextBox();
			// A new FHRichTextBox is set in printRTB for the print handlers to lay out the results
			// in.
			typeof(MainForm).GetField("printRTB", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, rtb);
			Call(form, "OnPrintDocument_BeginPrint", doc, new PrintEventArgs());
			int pages = 0;
			int done = 0;
			PrintPageEventArgs e;
			do
			{
				using (Bitmap bitmap = new Bitmap(paper.Width, paper.Height))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// In Display units a bitmap pixel is one hundredth of an inch, so 850 by 1100
					// is letter paper and the 100 margins are one inch.
					g.PageUnit = GraphicsUnit.Display;
					e = new PrintPageEventArgs(g, new Rectangle(100, 100, paper.Width - 200, paper.Height - 200), new Rectangle(Point.Empty, paper), null);
					Call(form, "OnPrintDocument_PrintPage", doc, e);
				}
				int next = Field<int>(form, "printFirstCharOnPage");
				// Every page must move printFirstCharOnPage forward, so a page that prints nothing
				// fails instead of looping for ever.
				Assert.True(next > done);
				done = next;
				pages++;
			} while (e.HasMorePages);
			// The last page must end at the end of the text, so nothing is left out.
			Assert.Equal(rtb.TextLength, done);
			Call(form, "OnPrintDocument_EndPrint", doc, new PrintEventArgs());
			return pages;
		}

		[Fact]
		public void PrintingLaysOutEveryPageOfTheResultsOnThePaperOfPageSetup()
		{
			MainForm form = Start(true);
			// 30 results per page puts all 30 hits on one result page, long enough to need several
			// sheets.
			UserPrefs.user.WvResultsPerPage = 30;
			form.PerformSearch("apples");
			int portrait = Print(form, new Size(850, 1100));
			int landscape = Print(form, new Size(1100, 850));
			Assert.True(portrait > 1);
			// A landscape sheet holds fewer lines, so the same text needs more pages.
			Assert.True(landscape > portrait);
		}
	}
}
