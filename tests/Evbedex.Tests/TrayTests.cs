using System;
using System.Windows.Forms;
using Evbedex.GUI;
using Xunit;
using static Evbedex.Tests.RunningProgram;

namespace Evbedex.Tests
{
	/// <summary>The tray icon, its quick-query box, closing to the tray with the notice, and Exit.</summary>
	public class TrayTests : IDisposable
	{
		public void Dispose()
		{
			Stop();
		}

		[Fact]
		public void TheIconOpensTheQuickQueryClosingHidesWithTheNoticeAndExitEndsTheProgram()
		{
			// As in the program, the main window is the one of the thread's message loop, which Exit
			// ends: so the loop runs on a thread of its own, and the user's steps run inside it.
			OnOwnThread(delegate
			{
				MainForm main = Start(Folder("docs", "a.txt", "walrus"), "txt");
				IndexPass();
				Exception error = null;
				main.BeginInvoke(new MethodInvoker(delegate
				{
					try
					{
						Steps(main);
						Get<MenuItem>(main, "notifyIcon_Exit").PerformClick();
						Assert.True(main.IsDisposed, "Exit ends the program");
					}
					catch (Exception e)
					{
						error = e;
						main.Dispose();
					}
				}));
				Application.Run(new ApplicationContext(main));
				if (error != null)
				{
					throw error;
				}
			});
		}

		[Fact]
		public void TheTrayIconChoiceIsReadBackAtTheNextStart()
		{
			Start(Folder("docs"), "txt");
			UserPrefs.user.ShowNotifyIcon = false;
			string data = Constant("sUserData") + "/";
			UserPrefs.Init(data + "fhprefs.dat", data + "emailprefs.dat", data + "tabsettings.dat");
			Assert.False(UserPrefs.user.ShowNotifyIcon);
		}

		static void Steps(MainForm main)
		{
			main.Hide();
			MiniQueryForm quick = Get<MiniQueryForm>(main, "miniQuery");
			Call(main, "OnNotifyIcon_MouseUp", Get<NotifyIcon>(main, "notifyIcon"), new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.True(Until(() => quick.Visible, 3000), "the quick query opens");
			Get<TextBox>(quick, "queryText").Text = "walrus";
			Get<Button>(quick, "searchButton").PerformClick();
			Assert.False(quick.Visible);
			Assert.True(main.Visible, "its search shows the main window");
			Assert.Contains("walrus", Results());

			CloseNoticeForm notice = Get<CloseNoticeForm>(main, "closeNoticeForm");
			main.Close();
			Assert.False(main.Visible);
			Assert.True(notice.Visible, "closing shows the notice");
			Get<CheckBox>(notice, "showAgainCheckBox").Checked = false;
			Get<Button>(notice, "okButton").PerformClick();
			Assert.False(UserPrefs.user.ShowCloseNotice);
			main.Show();
			main.Close();
			Assert.False(notice.Visible);
		}
	}
}
