/*
 * Exercises the Indexing menu's status page and its links, Delete Index, Move Index, and copying
 * from the pages shown, all against the running program. Indexing runs in step through IndexPass
 * between menu actions. Results are read back from the panel's rich text area or through Search.
 * Follow clicks inside that text through LinkNavigation, as a mouse release would, so links are
 * found by their visible words. Dispose stops the program after each test.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Evbedex.GUI;
using Xunit;
using static Evbedex.Tests.RunningProgram;

namespace Evbedex.Tests
{
	/// <summary>Indexing > Show Status with its log and abandoned-files pages, Delete Index, Move Index.</summary>
	public class IndexUpkeepTests : IDisposable
	{
		public void Dispose()
		{
			Stop();
		}

		/// <summary>Clicks the link whose text starts the given words, as the mouse does.</summary>
		static void Follow(string words)
		{
			RichTextBox page = Panel().rtfArea;
			// The window is shown and its messages are pumped so the text is laid out and
			// character positions are real.
			FHMain.EBS.G.Show();
			Application.DoEvents();
			// The point is taken one character into the words and then moved 1 and 2 pixels
			// further in, so the release lands on the link and not on its edge.
			System.Drawing.Point at = page.GetPositionFromCharIndex(page.Text.IndexOf(words) + 1);
			Get<LinkNavigation>(FHMain.EBS.G, "linkNav").OnRTFArea_MouseUp(page, new MouseEventArgs(MouseButtons.Left, 1, at.X + 1, at.Y + 2, 0));
		}

		[Fact]
		public void StatusShowsTheFoldersAndLinksToTheLogAndTheFilesThatCouldNotBeIndexed()
		{
			string docs = Folder("docs", "a.txt", "zebrafish");
			Start(docs, "txt");
			Menu("mainMenu_Indexing_Status");
			// Before any pass has run, the status page holds only this notice.
			Assert.Contains("Indexing status is not available until the indexer has started.  To start the indexer, select Indexing | Start from the menu", Results());
			// An empty log file is started again.
			Directory.CreateDirectory((string)Constant("sIndexData"));
			File.WriteAllText(Constant("sIndexData") + @"\fhs.log", "");
			IndexPass();
			Menu("mainMenu_Indexing_Status");
			Assert.Contains(docs, Results());
			Assert.Contains("1 files are selected, 1 files are indexed now.", Results());

			Follow("here to see the files that could not be indexed");
			Assert.Contains("Files that could not be indexed as of the most recent folder scan.", Results());
			Menu("mainMenu_Indexing_Status");
			Follow("here to see recent log entries");
			Assert.Contains("starting indexing run", Results());
		}

		/// <summary>
		/// The builder thread starts a pass as FHMain.DoBuild does while the window's message loop
		/// runs: the status bar and the Indexing menu change on the window's thread only.
		/// </summary>
		[Fact]
		public void APassOnTheBuilderThreadShowsItsProgressThroughTheWindowsThread()
		{
			Start(Folder("docs", "a.txt", "zebrafish", "b.txt", "walrus"), "txt");
			FHMain.EBS.G.Show();
			// While this is set, any control touched off its own thread throws, so the pass has to
			// make its status-bar and menu changes on the window's thread.
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				OnOwnThread(delegate
				{
					FHMain.EBS.G.Menu_SetIndexingMode(IndexingMode.Indexing);
					FHMain.EBS.G.StatusBar_Refresh(FHStatusBarMode.Blank);
				}, true);
				IndexPass();
			}
			finally
			{
				Control.CheckForIllegalCrossThreadCalls = false;
			}

			// Both files are counted, Start stays disabled while in indexing mode, and the pass's
			// result can be searched.
			Assert.Equal(2, Get<FHStatusBar>(FHMain.EBS.G, "statusBar").IndexedFileCount);
			Assert.False(Get<MenuItem>(FHMain.EBS.G, "mainMenu_Indexing_Start").Enabled);
			Assert.Contains("walrus", Search("walrus"));
		}

		[Fact]
		public void DeleteIndexAsksDeletesAndANewPassRebuilds()
		{
			Start(Folder("docs", "a.txt", "zebrafish"), "txt");
			IndexPass();
			Assert.Contains("zebrafish", Search("zebrafish"));

			// Answered without OK, the confirmation must leave DeleteIndex unset.
			var said = Answer(() => Menu("mainMenu_Indexing_Delete"), f => { });
			Assert.Contains(said, s => s.StartsWith("OkCancelForm") && s.Contains("If you delete the index now"));
			Assert.False(FHMain.DeleteIndex);
			Answer(() => Menu("mainMenu_Indexing_Delete"), f => Get<Button>(f, "okButton").PerformClick());
			Assert.True(FHMain.DeleteIndex);
			// The flag only asks for the delete; the test carries it out with DoDeleteIndex and
			// clears the flag itself.
			FHMain.DoDeleteIndex();
			FHMain.DeleteIndex = false;
			Assert.Contains("There are no files ready for searching.", Search("zebrafish"));

			Menu("mainMenu_Indexing_Start");
			IndexPass();
			Assert.Contains("zebrafish", Search("zebrafish"));
		}

		[Fact]
		public void MoveIndexMovesItToTheChosenFolderShowsProgressAndSearchesFromThere()
		{
			Start(Folder("docs", "a.txt", "zebrafish"), "txt");
			IndexPass();
			string old = (string)Constant("sIndexData");
			string target = Folder("moved");
			// DoMoveIndex runs on its own thread, started only when the info form appears, so the
			// move happens while that window is up; Join waits for it to end.
			Thread builder = new Thread(FHMain.DoMoveIndex);
			var said = Answer(() => Menu("mainMenu_Indexing_Move"), f =>
			{
				if (f is MoveIndexForm)
				{
					Get<TextBox>(f, "newText").Text = target;
					Get<Button>(f, "okButton").PerformClick();
				}
				else if (f is MoveIndexInfoForm)
				{
					builder.Start();
				}
			});
			builder.Join();
			// The request flag is cleared so that the next test does not start another move.
			FHMain.MoveIndex = false;

			Assert.Contains(said, s => s.StartsWith("MoveIndexInfoForm"));
			Assert.True(File.Exists(Path.Combine(target, "midador.efs")));
			// The old folder is gone, the registry's ApplicationData names the target, and
			// searching still finds the file from the new place.
			Assert.False(Directory.Exists(old));
			Assert.Equal(target, HkcuValue(TestSupport.KEY, "ApplicationData"));
			Assert.Contains("zebrafish", Search("zebrafish"));
		}

		/// <summary>Edit > Select All and Copy in the page shown, after a click in it has put the caret there.</summary>
		static void SelectAllAndCopy()
		{
			// An empty selection at the start of the area gives it the caret, so the Edit menu
			// acts on this text, and the clipboard must then hold exactly the area's text.
			Panel().rtfArea.Select(0, 0);
			Menu("mainMenu_Edit_SelectAll");
			Menu("mainMenu_Edit_Copy");
			Assert.Equal(Panel().rtfArea.Text, Clipboard.GetText());
		}

		[Fact]
		public void ASearchTheStatusAndTheLogShowTheirPagesAfterSelectAllAndCopy()
		{
			string docs = Folder("docs");
			// Forty files give forty results to copy, and a count that the status page must
			// report.
			for (int i = 0; i < 40; i++)
			{
				File.WriteAllText(Path.Combine(docs, "f" + i + ".txt"), "zebrafish number " + i);
			}
			Start(docs, "txt");
			IndexPass();
			FHMain.EBS.G.Show();
			Search("zebrafish");
			SelectAllAndCopy();
			Assert.Contains("zebrafish number", Search("number"));
			SelectAllAndCopy();
			Menu("mainMenu_Indexing_Status");
			Assert.Contains("40 files are selected, 40 files are indexed now.", Results());
			SelectAllAndCopy();
			Follow("here to see recent log entries");
			Assert.Contains("starting indexing run", Results());
		}
	}
}
