using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Evbedex.GUI;
using Evbedex.GUI.Panels;
using Microsoft.Win32;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>
	/// Hot keys, the command line, and the Windows calls of the tray and printing (tray Open, disk-space
	/// check, Print) through the native stand-in. Messages reach the main window through Mono's
	/// own queue (XplatUI.PostMessage), as Windows would deliver them; one hot key is pressed on
	/// the X display (xdotool).
	/// </summary>
	public class HotKeyTests
	{
		const int WM_HOTKEY = 0x0312;
		const int WM_COPYDATA = 0x004A;
		const HotKey.HotKeyModifiers CtrlShift = HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_SHIFT;

		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		static void Call(object o, string name, params object[] args)
		{
			try
			{
				o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		static FHMainPanel Panel(MainForm form)
		{
			return (FHMainPanel)Field(form, "fhMainPanel");
		}

		static string UserData
		{
			get { return (string)typeof(FHMain).Assembly.GetType("Evbedex.Constants").GetField("sUserData").GetValue(null); }
		}

		/// <summary>
		/// FHMain.Main reads the arguments, then the start of FHMain's constructor up to the main window
		/// (made, not shown) after a fresh install whose folder of three text files is then indexed.
		/// The main window of an earlier test is disposed, which frees its hot keys.
		/// </summary>
		static MainForm Start(params string[] args)
		{
			FHMain.commandLineArgs = args;
			FHMain.argsString = FHMain.ReadArgs(args);
			string docs = Path.Combine(Path.GetTempPath(), "hotkeytests-docs");
			Directory.CreateDirectory(docs);
			File.WriteAllText(Path.Combine(docs, "budget.txt"), "The quarterly budget mentions walrus migration.");
			File.WriteAllText(Path.Combine(docs, "recipe.txt"), "A lemon cake recipe.");
			File.WriteAllText(Path.Combine(docs, "notes.txt"), "Notes on the walrus and the lemon supply.");
			if (FHMain.EBS != null && FHMain.EBS.G != null)
			{
				FHMain.EBS.G.Dispose();
			}
			TestSupport.FreshInstall();
			TestSupport.SetValue("Folders", docs);
			TestSupport.SetValue("Extensions", "txt");
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "RegistryGood"));
			Assert.True((bool)TestSupport.Invoke(typeof(FHMain), "AppDataFolderGood"));
			Notes.Check();
			Activator.CreateInstance(typeof(FHMain).Assembly.GetType("Evbedex.Constants"));
			FHMain.API = new Midador.API();
			FHMain.EBS = new SearchEngine();
			UserPrefs.Init(UserData + @"\fhprefs.dat", UserData + @"\emailprefs.dat", UserData + @"\tabsettings.dat");
			MainForm form = FHMain.EBS.G = new MainForm(Notes.isBigEndian);
			RunningProgram.IndexPass();
			return form;
		}

		/// <summary>Posts a message to the window's queue and lets the message loop deliver it.</summary>
		static void Post(Control c, int msg, IntPtr wParam, IntPtr lParam)
		{
			MethodInfo post = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Single(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
			post.Invoke(null, new object[] { c.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, msg), wParam, lParam });
			Application.DoEvents();
		}

		static IntPtr Id(object hotKey)
		{
			return (IntPtr)(int)Field(hotKey, "id");
		}

		/// <summary>True when a new hot key of this key and modifiers gets registered, i.e. none holds it yet.</summary>
		static bool Free(Keys key, HotKey.HotKeyModifiers mod)
		{
			using (Control c = new Control())
			{
				c.CreateControl();
				return (IntPtr)Field(new HotKey("probe", key, mod, c), "registeredHandle") != IntPtr.Zero;
			}
		}

		[Fact]
		public void AHotKeyMessageShowsTheSearchOrSearchesTheClipboardOrTheSelection()
		{
			MainForm form = Start();
			FHMainPanel panel = Panel(form);
			Assert.False(Free(Keys.F, CtrlShift));
			Assert.False(Free(Keys.S, CtrlShift));

			// With nothing on the clipboard, the paste key finds no text and searches the empty query.
			Clipboard.Clear();
			Post(form, WM_HOTKEY, Id(Field(form, "HK2")), IntPtr.Zero);
			Assert.Equal("", panel.SimpleQuery);
			Assert.Contains("Please enter some search terms.", panel.rtfArea.Text);

			Clipboard.SetText("lemon cake");
			Post(form, WM_HOTKEY, Id(Field(form, "HK2")), IntPtr.Zero);
			Assert.True(form.Visible);
			Assert.Equal("\"lemon cake\"", panel.SimpleQuery);
			Assert.Contains("recipe.txt", panel.rtfArea.Text);
			Assert.DoesNotContain("notes.txt", panel.rtfArea.Text);

			form.Hide();
			panel.SimpleQuery = "walrus";
			Post(form, WM_HOTKEY, Id(Field(form, "HK1")), IntPtr.Zero);
			Assert.True(form.Visible);
			Assert.Equal("walrus", panel.SimpleQuery);
			Assert.Contains("recipe.txt", panel.rtfArea.Text);

			// The results focused with nothing selected: the paste key searches the query in the box.
			panel.SimpleQuery = "lemon";
			panel.rtfArea.Focus();
			Post(form, WM_HOTKEY, Id(Field(form, "HK2")), IntPtr.Zero);
			Assert.Contains("notes.txt", panel.rtfArea.Text);

			panel.rtfArea.Focus();
			panel.rtfArea.Select(panel.rtfArea.Text.IndexOf("recipe"), "recipe".Length);
			Post(form, WM_HOTKEY, Id(Field(form, "HK2a")), IntPtr.Zero);
			Assert.Equal(" \"recipe\"", panel.SimpleQuery);

			// Another program's hot key id is not this window's: nothing happens.
			Post(form, WM_HOTKEY, (IntPtr)0x7000, IntPtr.Zero);
			Assert.Equal(" \"recipe\"", panel.SimpleQuery);
		}

		/// <summary>
		/// A key press from the X server (xdotool), with Caps Lock off and then on, reaches the main
		/// window as its hot key while the messages run.
		/// </summary>
		[Fact]
		public void AHotKeyPressedOnTheDisplaySearchesTheClipboard()
		{
			MainForm form = Start();
			foreach (string word in new string[] { "walrus", "lemon" })
			{
				Clipboard.SetText(word);
				System.Diagnostics.Process.Start("xdotool", "key ctrl+shift+s").WaitForExit();
				Assert.True(RunningProgram.Until(() => Panel(form).SimpleQuery == "\"" + word + "\"", 5000));
				Assert.Contains(word == "walrus" ? "budget.txt" : "recipe.txt", Panel(form).rtfArea.Text);
				System.Diagnostics.Process.Start("xdotool", "key Caps_Lock").WaitForExit();
			}
		}

		[Fact]
		public void HotKeysChangedInPreferencesAreRegisteredAgain()
		{
			MainForm form = Start();
			using (Timer t = new Timer())
			{
				t.Tick += delegate
				{
					foreach (Form f in Application.OpenForms)
					{
						if (f is PreferencesForm && f.Visible)
						{
							t.Stop();
							((ComboBox)Field(f, "hk1KeyComboBox")).SelectedItem = "K";
							((CheckBox)Field(f, "hk1ShiftCheckBox")).Checked = false;
							((CheckBox)Field(f, "hk1AltCheckBox")).Checked = true;
							((Button)Field(f, "okButton")).PerformClick();
							return;
						}
					}
				};
				t.Interval = 200;
				t.Start();
				form.ShowPreferences();
			}
			Assert.False(Free(Keys.K, HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_ALT));
			Assert.Equal(Keys.K, UserPrefs.user.HotKey1SearchKey);
		}

		[Fact]
		public void AQueryOnTheCommandLineOpensWithItsResultsAndASecondStartHandsItsArgumentsOn()
		{
			Assert.Equal("open:saved.fhs", FHMain.ReadArgs(FHMain.commandLineArgs = new string[] { "saved.fhs" }));
			Assert.Equal("a saved.fhs ", FHMain.ReadArgs(FHMain.commandLineArgs = new string[] { "a", "saved.fhs" }));

			MainForm form = Start("lemon", "cake");
			Assert.Equal("lemon cake ", FHMain.argsString);
			form.Show();
			Assert.Contains("recipe.txt", Panel(form).rtfArea.Text);
			Assert.DoesNotContain("notes.txt", Panel(form).rtfArea.Text);

			// What a second start sends through CopyData: the channel's name, a NUL and the arguments.
			foreach (string channel in new string[] { "OtherChannel", "MidadorSearchArgs" })
			{
				string text = channel + "\0walrus ";
				IntPtr data = Marshal.StringToHGlobalUni(text);
				IntPtr cds = Marshal.AllocHGlobal(3 * IntPtr.Size);
				Marshal.WriteIntPtr(cds, IntPtr.Zero);
				Marshal.WriteInt32(cds, IntPtr.Size, text.Length * 2);
				Marshal.WriteIntPtr(cds, 2 * IntPtr.Size, data);
				Post(form, WM_COPYDATA, IntPtr.Zero, cds);
				Marshal.FreeHGlobal(cds);
				Marshal.FreeHGlobal(data);
				Assert.Equal(channel == "OtherChannel", Panel(form).rtfArea.Text.Contains("recipe.txt"));
			}
			Assert.Contains("budget.txt", Panel(form).rtfArea.Text);
		}

		[Fact]
		public void TheTrayOpenTheDiskSpaceCheckAndPrintGoOnThroughTheStandIn()
		{
			MainForm form = Start();
			var said = TestSupport.AnswerDialogs(delegate
			{
				((MenuItem)Field(form, "notifyIcon_OpenForm")).PerformClick();
				Assert.True(form.Visible);

				FHMain.EBS.bBuildRunning = true;
				form.StatusBar_UpdateDiskUsage(null);
				FHMain.EBS.bBuildRunning = false;
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TestSupport.KEY))
				{
					Assert.Equal("true", key.GetValue("AllowBuild"));
				}

				// Print as the print document runs it on a printer, here onto a bitmap (no printer here).
				form.PerformSearch("walrus");
				object doc = Field(form, "printDocument");
				typeof(MainForm).GetField("printRTB", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new FHRichTextBox());
				Call(form, "OnPrintDocument_BeginPrint", doc, new PrintEventArgs());
				using (Bitmap bitmap = new Bitmap(850, 1100))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					PrintPageEventArgs page = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
					Call(form, "OnPrintDocument_PrintPage", doc, page);
					Assert.False(page.HasMorePages);
				}
				Call(form, "OnPrintDocument_EndPrint", doc, new PrintEventArgs());
			});
			Assert.Empty(said);
		}
	}
}
