/*
 * Drives the running program through the Help menu and the start-up update check, answering each
 * dialog it raises and checking the text those dialogs leave behind. Every test starts the program
 * with Start over a docs folder of txt files, and Dispose stops it, so tests share the one running
 * program only in turn. Outside programs are replaced by a logging opener from LoggingXdgOpen, and
 * the tests wait for its log file to appear. The update test serves its own HTTP replies on a
 * loopback port and sends every web request there through the default proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Evbedex.GUI;
using Xunit;
using static Evbedex.Tests.RunningProgram;

namespace Evbedex.Tests
{
	/// <summary>Help > Help Contents, View License, About, Buy/Register, and the update check at start.</summary>
	public class HelpTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test and disposes it afterwards, so every test's
		/// program is stopped before the next one starts.
		/// </summary>
		public void Dispose()
		{
			Stop();
		}

		[Fact]
		public void ViewLicenseShowsTheLicenceFile()
		{
			Start(Folder("docs"), "txt");
			List<string> said = Answer(() => Menu("mainMenu_Help_License"), f => { });
			string first = File.ReadAllLines(Path.Combine(TestSupport.ProgramFolder, "LICENSE.TXT"))[0];
			// The licence window's line must carry the first line of LICENSE.TXT, which shows that
			// it displays the file's own text.
			Assert.Contains(said, s => s.StartsWith("ViewRtfForm: Midador Search License") && s.Contains(first));
		}

		[Fact]
		public void HelpContentsHandsTheHelpFileToTheViewer()
		{
			Start(Folder("docs"), "txt");
			// The help viewer is pointed at the logging opener through the environment, so the
			// file the program asks to show is recorded in shown.
			string shown = LoggingXdgOpen(Folder("viewer"));
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(Home, "viewer", "bin", "xdg-open"));
			// The viewer runs as its own process, so the test waits up to 8000 ms for its log file
			// before reading it.
			List<string> said = Answer(() => { Menu("mainMenu_Help_Contents"); Until(() => File.Exists(shown), 8000); }, f => { });
			string file = File.ReadAllText(shown).Trim();
			Assert.Equal("FH Help.chm", Path.GetFileName(file));
			Assert.True(File.Exists(file));
			// No dialog may appear, so a failed start of the viewer would fail the test here.
			Assert.Empty(said);
		}

		[Fact]
		public void AboutShowsTheVersionAndTheTrialAndItsOkCloses()
		{
			Start(Folder("docs"), "txt");
			DateTime start = DateTime.Now;
			List<string> said = Answer(() => Menu("mainMenu_Help_About"), f => Get<Button>(f, "okButton").PerformClick());
			// The OK button has to close the box within two seconds, rather than leaving it up
			// until a timed close.
			Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(2));
			Assert.Contains(said, s => s.StartsWith("AboutForm") && s.Contains("Version " + Constant("VersionBuild")) && s.Contains("30 days remaining"));
		}

		[Fact]
		public void TheAboutBoxOfTheStartClosesAfterItsTimeWhileADialogIsOpen()
		{
			Start(Folder("docs"), "txt").Show();
			// FHMain is made without running its constructor, so doAbout can be called alone on a
			// background thread, as the about box shown at start is.
			object program = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FHMain));
			Thread about = new Thread(delegate() { Call(program, "doAbout"); });
			about.IsBackground = true;
			about.Start();
			Func<bool> shown = () => Application.OpenForms.OfType<AboutForm>().Any(f => f.Visible);
			Until(shown, 5000);
			bool gone = false;
			// The timer ticks inside the modal Preferences dialog's message loop, so the check
			// runs while that dialog is open. It stops itself so that it fires only once.
			System.Windows.Forms.Timer inPreferences = new System.Windows.Forms.Timer();
			inPreferences.Tick += delegate
			{
				inPreferences.Stop();
				PreferencesForm f = Application.OpenForms.OfType<PreferencesForm>().First();
				// gone is true only if, within 8000 ms, the about thread has ended and no
				// AboutForm is still visible.
				gone = Until(() => !about.IsAlive && !shown(), 8000);
				// Cancel ends the modal dialog, which lets the Menu call return.
				Get<Button>(f, "cancelButton").PerformClick();
			};
			inPreferences.Start();
			Menu("mainMenu_Options_Preferences");
			Assert.True(gone);
		}

		[Fact]
		public void RegisterRefusesAMadeUpCodeWithTheCodesOwnMessageAndStoresNothing()
		{
			Start(Folder("docs"), "txt");
			bool done = false;
			// done is set only after the filled form has been submitted and closed, which ends the
			// Until wait.
			List<string> said = Answer(() => { Menu("mainMenu_Help_Register"); Until(() => done, 8000); }, f =>
			{
				if (f is RegisterForm)
				{
					Get<TextBox>(f, "nameText").Text = "Test User";
					Get<TextBox>(f, "codeText").Text = "ABCDE-12345-FGHIJ-67890-KLMNO-PQRST";
					Get<Button>(f, "registerButton").PerformClick();
					f.Close();
					done = true;
				}
			});
			Assert.Contains(said, s => s.Contains("The registration code is not valid.  Please check it for typing errors."));
			// A refused code leaves no RegCode in the registry, and the program stays in its
			// evaluation state.
			Assert.Null(HkcuValue(TestSupport.KEY, "RegCode"));
			Assert.Equal(Notes.UserNote.Eval, Notes.Check());
		}

		[Fact]
		public void TheBuyLinkHandsTheSiteToTheBrowser()
		{
			Start(Folder("docs"), "txt");
			string shown = LoggingXdgOpen(Folder("browser"));
			List<string> said = Answer(() => { Menu("mainMenu_Help_Register"); Until(() => File.Exists(shown), 8000); }, f =>
			{
				if (f is RegisterForm)
				{
					LinkLabel buy = Get<LinkLabel>(f, "buyLink");
					// The protected OnLinkClicked is called with the label's first link, raising
					// the same event a mouse click on it would.
					Call(buy, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(buy.Links[0]));
					f.Close();
				}
			});
			// The opener records its argument followed by a newline.
			Assert.Equal("http://www.product-site.example/\n", File.ReadAllText(shown));
			Assert.DoesNotContain(said, s => s.Contains("could not be started"));
		}

		/// <summary>
		/// Each row gives a name, a code and the refusal that cursoryNameCodeTest must return: an
		/// empty name, an empty code, five groups instead of six, and two six-group codes that fail
		/// the checksum.
		/// </summary>
		[Theory]
		[InlineData("", "ABCDE-12345-FGHIJ-67890-KLMNO-PQRST", Notes.NameCodeTest.MissingName)]
		[InlineData("Test User", "", Notes.NameCodeTest.MissingCode)]
		[InlineData("Test User", "ABCDE-12345-FGHIJ-67890-KLMNO", Notes.NameCodeTest.CodeBadFormat)]
		[InlineData("Test User", "ABCDE-12345-FGHIJ-67890-KLMNO-PQRST", Notes.NameCodeTest.CodeCheckSum)]
		[InlineData("Test User", "ABCDE-12345-FGHIJ-67890-KLMNO-PQRSU", Notes.NameCodeTest.CodeCheckSum)]
		public void ARegistrationCodeIsRefusedForItsFormOrChecksum(string name, string code, Notes.NameCodeTest refusal)
		{
			Assert.Equal(refusal, Notes.cursoryNameCodeTest(name, code));
		}

		[Fact]
		public void AStartOffersAnUpdateOnlyWhenTheIntervalHasPassedAndTheSiteHasANewerVersion()
		{
			// The update site, here on this machine, reached through the proxy setting.
			TcpListener site = new TcpListener(IPAddress.Loopback, 0);
			site.Start();
			// Port 0 lets the system pick a free port, and the proxy then sends every web request
			// to this listener, whatever host it names.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)site.LocalEndpoint).Port + "/");
			string version = "";
			int asked = 0;
			// Each connection is answered with version as the body; one read of up to 4096 bytes
			// takes the request, whose content is ignored. asked counts the replies, and stopping
			// the listener makes AcceptTcpClient throw, which ends the loop.
			new Thread(delegate()
			{
				try
				{
					for (;;)
					{
						using (TcpClient c = site.AcceptTcpClient())
						{
							NetworkStream s = c.GetStream();
							s.Read(new byte[4096], 0, 4096);
							byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + version.Length + "\r\n\r\n" + version);
							s.Write(reply, 0, reply.Length);
							asked++;
						}
					}
				}
				catch (SocketException)
				{
				}
			}) { IsBackground = true }.Start();

			string shown = LoggingXdgOpen(Folder("browser"));
			// Starts the program with a daily interval and the last check daysSinceLastCheck days
			// back, serving the given version. It then lets the program run for the full 2000 ms
			// and answers each dialog with its default button.
			Func<string, int, List<string>> startWith = delegate(string served, int daysSinceLastCheck)
			{
				version = served;
				return Answer(() =>
				{
					Start(Folder("docs"), "txt", delegate
					{
						UserPrefs.user.UpdateInterval = WebUpdateInterval.Day;
						TestSupport.SetValue("CheckForUpdates", "True");
						TestSupport.SetValue("LastUpdate", DateTime.Now.AddDays(-daysSinceLastCheck).ToString());
					});
					Until(() => false, 2000);
				}, f => ((Button)f.AcceptButton).PerformClick());
			};
			try
			{
				// Yes hands the site to the desktop's browser, and the program goes on.
				Assert.Contains(startWith("99.0.0", 2), s => s.Contains("An updated version of Midador Search is available."));
				Assert.Equal("http://www.product-site.example/\n", File.ReadAllText(shown));
				// A check 0 days ago is inside the daily interval, so the site is not asked and
				// asked stays 1.
				Assert.Empty(startWith("99.0.0", 0));
				Assert.Equal(1, asked);
				// The same version and an older one are both fetched, which brings asked to 3, but
				// neither is offered.
				Assert.Empty(startWith((string)Constant("VersionBuild"), 2));
				Assert.Empty(startWith("2.0.0", 2));
				Assert.Equal(3, asked);
				site.Stop();
				// With the listener stopped the request fails, and the start must still show no
				// dialog.
				Assert.Empty(startWith("99.0.0", 2));
			}
			finally
			{
				// Stop is repeated here so that a failed assertion still closes the listener. The
				// proxy is cleared so that later tests' requests are not sent here.
				site.Stop();
				WebRequest.DefaultWebProxy = null;
			}
		}
	}
}
