/*
 * Runs the main search window and also serves as the surface that search output is rendered onto.
 * The constructor builds panels, menus, the tray icon, hot keys and engine event handlers in a
 * fixed order, and it stops at the first step that fails. A search can start from the panel, a hot
 * key, the tray mini query, another process or a saved query file, and each path ends in
 * PerformSearch, which builds a request and passes it to FHMain.EBS.service_request. The public
 * Write, Begin and End methods either type formatted text into fhMainPanel.rtfArea at the caret
 * or, in list views, collect column values into list items. Scrolling moves fhMainPanel against a
 * separate scroll bar, with fhMainPanelTop and keyboardScrollMax as the shared limits. Registry
 * values under Constants.REGISTRY_KEY are read and written while holding a lock on
 * Registry.CurrentUser.
 */
#region Using directives
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
#endregion

namespace Evbedex.GUI {
	public class MainForm : Form {
		private const int link_span_kludge = 0;
		/// <summary>
		/// Windows sends this message when the session is ending. WndProc answers it by calling
		/// Shutdown, so OnMainForm_Closing exits instead of hiding to the tray.
		/// </summary>
		private const int WM_QUERYENDSESSION = 0x0011;

		/// <summary>
		/// Created in the constructor after InitializeComponent has returned. It holds every text
		/// area and the list view, and scrolling works by changing its Top.
		/// </summary>
		private Evbedex.GUI.Panels.FHMainPanel fhMainPanel;
		private VScrollBar scrollBar;
		/// <summary>
		/// While this is false, ScrollBar_SetValues, ScrollBar_Display, the scroll bar handler and
		/// the mouse wheel handler do nothing. Clear turns it off before a response is written and
		/// WriteTrailer turns it back on, so the limits are computed once for the finished page.
		/// </summary>
		private bool allowScrollBarUpdates;

		/// <summary>
		/// Replaced whenever the selected tab changes, because each tab keeps its own History in
		/// UserPrefs.tabs. Back, Forward and repeated searches all read whichever History is
		/// current.
		/// </summary>
		private History history;

		private CloseNoticeForm closeNoticeForm;

		/// <summary>
		/// When true, searches started from the panel's Search button are not added to history.
		/// Other search paths pass their own history flag.
		/// </summary>
		public bool NoHistory;

		private NotifyIcon notifyIcon;
		private MenuItem notifyIcon_OpenForm;
		private MenuItem notifyIcon_OpenMiniForm;
		private MenuItem notifyIcon_Exit;
		/// <summary>
		/// Tick count of the last tray icon click that was taken as a single click.
		/// OnNotifyIcon_MouseUp measures the next click against it to detect a double click.
		/// </summary>
		private long notifyIcon_ClickTime;

		private MainMenu mainMenu;
		private MenuItem mainMenu_File;
		public MenuItem mainMenu_File_SaveQuery;
		private MenuItem mainMenu_File_Separator1;
		private MenuItem mainMenu_File_PageSetup;
		private MenuItem mainMenu_File_Print;
		private MenuItem mainMenu_File_Separator2;
		private MenuItem mainMenu_File_Exit;
		private MenuItem mainMenu_Edit;
		private MenuItem mainMenu_Edit_Copy;
		private MenuItem mainMenu_Edit_SelectAll;
		private MenuItem mainMenu_View;
		private MenuItem mainMenu_View_WebStyle;
		private MenuItem mainMenu_View_SmallIcons;
		private MenuItem mainMenu_View_LargeIcons;
		private MenuItem mainMenu_View_List;
		private MenuItem mainMenu_View_Details;
		private MenuItem mainMenu_View_Separator1;
		private MenuItem mainMenu_View_Tabs;
		private MenuItem mainMenu_Options;
		private MenuItem mainMenu_Options_FileTypes;
		private MenuItem mainMenu_Options_Folders;
		private MenuItem mainMenu_Options_Email;
		private MenuItem mainMenu_Options_Collections;
		private MenuItem mainMenu_Options_Preferences;
		private MenuItem mainMenu_Indexing;
		private MenuItem mainMenu_Indexing_Start;
		private MenuItem mainMenu_Indexing_Pause;
		private MenuItem mainMenu_Indexing_Stop;
		private MenuItem mainMenu_Indexing_Separator1;
		private MenuItem mainMenu_Indexing_Status;
		private MenuItem mainMenu_Indexing_Move;
		private MenuItem mainMenu_Indexing_Delete;
		private MenuItem mainMenu_Help;
		private MenuItem mainMenu_Help_Contents;
		private MenuItem mainMenu_Help_License;
		private MenuItem mainMenu_Help_Register;
		private MenuItem mainMenu_Help_About;

		/// <summary>
		/// The panel's Top when it is not scrolled: 0 with tabs hidden, or the tab strip height
		/// with tabs shown. Every scroll path sets Top to this value minus the scroll amount, so it
		/// must be refreshed whenever the tab strip is shown or hidden.
		/// </summary>
		private int fhMainPanelTop;
		/// <summary>
		/// The largest amount the panel may be scrolled. ScrollBar_SetValues sets it to Maximum -
		/// LargeChange + 1, which is the largest Value a WinForms scroll bar reaches by dragging
		/// the thumb.
		/// </summary>
		private int keyboardScrollMax;
		/// <summary>
		/// Set by Shutdown. It makes OnMainForm_Closing exit the application instead of hiding the
		/// window, and it makes the constructor and InitCheckFirstTime stop early.
		/// </summary>
		private bool systemShuttingDown;

		private DebugForm debugWindow;

		private MiniQueryForm miniQuery;

		private LinkNavigation bodyLinkNav;
		private LinkNavigation sideBodyLinkNav;
		private LinkNavigation infoLinkNav;
		private LinkNavigation headerLinkNav;
		/// <summary>
		/// The LinkNavigation that receives links for whichever text area is active.
		/// InitializeBody, InitializeHeader and the Activate methods switch it among the six
		/// instances above, and BeginLink, EndLink and the tool tip methods always use it.
		/// </summary>
		private LinkNavigation linkNav;
		private LinkNavigation extractLinkNav;
		private LinkNavigation navigationLinkNav;
		private RtfAreaName activeRtf;
		private bool headerActive;

		/// <summary>
		/// Lets MainForm_VisibleChanged apply the saved view type only the first time the window
		/// becomes visible.
		/// </summary>
		private bool formShown;
		
		private FHStatusBar statusBar;
		public System.Threading.Timer diskUpdateTimer;
		/// <summary>
		/// True while the disk usage timer fires every 15 seconds, false while it fires every five
		/// minutes. The StatusBar_Refresh overloads check it so that Change is called only when the
		/// rate actually switches.
		/// </summary>
		private bool diskUpdatesFast;

		/// <summary>
		/// These sizes are in half-points, the unit RTF's \fs control word uses. Every Font built
		/// from them divides by 2 with integer division, so 15 gives a 7-point font.
		/// </summary>
		private int fontSize;
		private int fontSizeSmall;
		private int fontSizeSmaller;
		private int fontSizeTrim;
		private int fontSizeHeader;
		private int fontSizeTrimHeader;

		/// <summary>
		/// Also in half-points: 22, 18 or 14 become list view fonts of 11, 9 or 7 points.
		/// </summary>
		private int lvFontSize;

		/// <summary>
		/// Set by Linebreak when formatting is on, so the next Write first inserts two spaces as a
		/// line indent. While it is set, BeginLink adds 2 to the link start so that the link offset
		/// skips those spaces.
		/// </summary>
		private bool needLeadingSpace;
		/// <summary>
		/// Records that a link began while the indent was still pending. Write then starts the
		/// underline after the two spaces instead of before them.
		/// </summary>
		private bool needBeginUnderline;

		/// <summary>
		/// Caret position saved by BeginRightJust. EndRightJust right-aligns everything written
		/// from there up to the caret.
		/// </summary>
		private int rightJustStart;

		/// <summary>
		/// When this is false and Constants.Sandals is set, PerformSearch shows a setup or license
		/// message instead of searching.
		/// </summary>
		public bool HaveIndex;

		private HelpProvider helpProvider;
		private System.ComponentModel.IContainer components;

		private AtomicCounter diskCallbackCounter;
		/// <summary>
		/// The add and remove accessors are synchronized on the instance. WndProc raises the
		/// backing hotKeyPressed delegate directly, and InitMainForm subscribes hotKey_Pressed to
		/// it.
		/// </summary>
		public event HotKeyPressedEventHandler HotKeyPressed {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				hotKeyPressed += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				hotKeyPressed -= value;
			}
		}

		private CopyData copyData;

		private bool refineMode;

		private MoveIndexInfoForm moveInfoForm;

		/// <summary>
		/// While true, Write, Linebreak and most Begin/End methods return at once. BeginResults
		/// turns it on in list views so that result text reaches only the list items. The
		/// navigation, extract and info sections turn it off for their own areas and back on when
		/// they end.
		/// </summary>
		private bool suppressRtf;
		/// <summary>
		/// Taken from WriteResponseHeader's info_mode argument. In list views it shows the body
		/// area at full size in place of the list, and it makes InitializeBody route links to
		/// bodyLinkNav.
		/// </summary>
		private bool infoMode;
		/// <summary>
		/// The splitter position and tab index captured when entering info mode. They are restored
		/// on leaving only if the same tab is still selected; -1 means nothing is saved.
		/// </summary>
		private int infoModeSaveSplitter1 = -1;
		private int infoModeSaveTab = -1;

		public string LicenseInUse = "";

		/// <summary>
		/// The request passed to FHMain.EBS.service_request. Element 0 is the verb "GET" and
		/// element 1 is "search-&lt;start&gt;-&lt;end&gt;?" followed by the query. ShowSaveQuery
		/// and the tab's stored last query both read element 1.
		/// </summary>
		private string[] SearchArgs = new string[2];
		/// <summary>
		/// Semicolon-terminated queries collected while refining, used only when Constants.Loafers
		/// is set. They are prefixed to the query of a refined search that goes into history.
		/// </summary>
		private string RefinePredicates = "";
		/// <summary>
		/// Makes the first SetViewType call take effect even when the requested view equals the
		/// saved one, so that the menus and panels get set up.
		/// </summary>
		private bool firstView = true;
		private HotKeyPressedEventHandler hotKeyPressed;

		/// <summary>
		/// HK1 and HK2 use the keys the user configured. HK1a and HK2a are fixed extra bindings on
		/// the bracket keys with Alt, Ctrl, Shift and Win all held. The names given to these hot
		/// keys in InitMainForm are what hotKey_Pressed tests.
		/// </summary>
		private HotKey HK1;
		private HotKey HK2;
		private HotKey HK1a;
		private HotKey HK2a;

		private PageSetupDialog pageSetupDialog;
		private PrintDocument printDocument;
		private PrintDialog printDialog;
		/// <summary>
		/// Index of the first character of printRTB that has not been printed yet. BeginPrint
		/// resets it and each PrintPage call advances it.
		/// </summary>
		private int printFirstCharOnPage;
		private FHRichTextBox printRTB;
		/// <summary>
		/// Simple-query form of the last advanced search, written into the printout by
		/// Print_AddSearchTerms.
		/// </summary>
		private string printSearchQuery;

		/// <summary>
		/// Screen resolution read once in InitMainForm. Indents, tab stops and link widths are
		/// given in inches and multiplied by it.
		/// </summary>
		private float dpiX;
		private float dpiY;

		/// <summary>
		/// Stack of FontDetails whose top entry is the font in force. PopFont never removes the
		/// bottom entry, so extra End calls fall back to the base font.
		/// </summary>
		private Stack fontStack;

		private string responseText;
		private int textLength;
		private char sneakers = ' ';

		public DraggableTabControl tabControl1;
		private ToolTip toolTip1;

		private System.Windows.Forms.ContextMenu contextMenu1;
		private string errorMessage;

		private System.Windows.Forms.MenuItem TabMenu_Add;
		private System.Windows.Forms.MenuItem TabMenu_Remove;
		private System.Windows.Forms.MenuItem TabMenu_Rename;
		private System.Windows.Forms.ListViewItem lvItem = null;

		/// <summary>
		/// Number of items added since the last list view redraw; Clear resets it.
		/// </summary>
		private int listViewRefreshCounter;

		/// <summary>
		/// Column values for the list item being built. BeginItem clears them, the Write methods
		/// fill them in list views, and EndItem turns them into a ListViewItem.
		/// </summary>
		private string lvRank;
		private string lvScore;
		private string lvTitle;
		private string lvFileName;
		private string lvFolderName;
		private string lvType;
		private string lvSize;
		private string lvDate;
		private string lvMailID;

		#region DLL Import
			/// <summary>
			/// GDI query for one capability of a device context. Print_GetHardMargins uses it to
			/// read a printer's offsets, sizes and resolution.
			/// </summary>
			[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
			private static extern short GetDeviceCaps([In, MarshalAs(UnmanagedType.U4)] int hDc, [In, MarshalAs(UnmanagedType.U2)] short funct);
		#endregion

		/// <summary>
		/// Signature of the builder's UpdateIndexingMenu event, which OnIndexingMenu_BuilderUpdate
		/// handles.
		/// </summary>
		public delegate void IndexingMenuUpdateEventHandler(object sender, IndexingMode mode);

		/// <summary>
		/// Creates a hidden form with no panels, menus or handlers set up. Only the bool
		/// constructor builds a working window.
		/// </summary>
		public MainForm() {
			Visible = false;
		}

		/// <summary>
		/// Builds the window step by step. Each step sits in its own try block that shows the error
		/// and returns, which leaves the form only partly set up. The order matters: fhMainPanel
		/// must exist before InitMainForm creates the LinkNavigation objects, linkNav must be set
		/// before anything enables tool tips, and the first-run choosers must write the registry
		/// before InitEBSValues reads it. isBig selects whether the registration check and the
		/// introduction text are shown.
		/// </summary>
		public MainForm(bool isBig) {
			HaveIndex = true;
			formShown = false;
			try {
				// Records which step is running, for use in the error message. Only this first
				// step sets it.
				Constants.ERROR_PHASE = "InitializeComponent";
				InitializeComponent();
				fhMainPanel = new Evbedex.GUI.Panels.FHMainPanel();
				fhMainPanel.BackColor = SystemColors.Window;
				// Pads the panel's docked children by 7 pixels at the bottom.
				fhMainPanel.DockPadding.Bottom = 7;
				fhMainPanel.Name = "fhMainPanel";
				fhMainPanel.RefineEnabled = true;
				helpProvider.SetShowHelp(fhMainPanel, false);
				Controls.Add(fhMainPanel);
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize main window at " + Constants.ERROR_PHASE, e.Message);
				return;
			}
			try {
				buildPanelString();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not create initialization string.", e.Message);
				return;
			}
			// Captured before InitMainForm so that the scroll setup there has a baseline. ShowTabs
			// and HideTabs replace it later.
			fhMainPanelTop = fhMainPanel.Top;

			try {
				InitMainForm();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize main form.", e.Message);
				return;
			}
			try {
				// May show modal chooser dialogs. If one is cancelled on first run, Shutdown is
				// called, and the check that follows sees it so that no further setup runs.
				InitCheckFirstTime();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("failed first run check.", e.Message);
				return;
			}
			try {
				if (systemShuttingDown) {
					return;
				}
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not check shutdown status.", e.Message);
				return;
			}
			try {
				// Reads the folder, extension and build settings that the choosers just stored,
				// then opens the index database.
				InitEBSValues();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not establish initial values.", e.Message);
				return;
			}
			try {
				InitNotifyIcon();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize the notify icon.", e.Message);
				return;
			}
			try {
				// Runs after InitMainForm because it calls Menu_SetIndexingMode and may enable
				// tool tips through linkNav.
				InitMainMenu();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize the main menu.", e.Message);
				return;
			}

			MouseEventHandler mouseWheelEvent;
			try {
				// Wheel events go to the focused control, so the same handler is also attached to
				// every rich text box inside the form, found recursively.
				mouseWheelEvent = new MouseEventHandler(OnMainForm_MouseWheel);
				MouseWheel += mouseWheelEvent;
				InitMouseWheel(this, mouseWheelEvent);
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize mouse wheel even handler.", e.Message);
				return;
			}
			try {
				InitHelpProvider();
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize the help provider.", e.Message);
				return;
			}
			try {
				if (UserPrefs.user.ToolTipsEnabled) {
					ToolTips_Enable();
				} else {
					ToolTips_Disable();
				}
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize tool tips.", e.Message);
				return;
			}
			try {
				// In autorun mode the window stays hidden and only the tray icon is shown.
				if (FHMain.AutoRun) {
					InitAutoRun();
				}
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize autorun mode.", e.Message);
				return;
			}
			try {
				// Engine events that report the file limit and the progress of an index move.
				// moveInfoForm must exist before the first move update arrives.
				FHMain.MaxFiles += new MaxFilesEventHandler(OnFHMain_MaxFiles);
				FHMain.MoveInfo += new MoveInfoEventHandler(OnFHMain_MoveFileUpdate);
				FHMain.API.DBW.MoveInfo += new MoveInfoEventHandler(OnFHMain_MoveFileUpdate);
				moveInfoForm = new MoveIndexInfoForm("");
				fhMainPanel.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(OnFHMainPanel_Resize);
				fhMainPanel.SearchClicked += new SearchEventHandler(OnFHMainPanel_Search);
				// Sets Back and Forward to match the empty history before their click handlers are
				// attached.
				History_UpdateButtons();
				fhMainPanel.FwdClicked += new FwdEventHandler(OnFHMainPanel_Fwd);
				fhMainPanel.BackClicked += new BackEventHandler(OnFHMainPanel_Back);
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize main form event handlers.", e.Message);
				return;
			}
			try {
				fhMainPanel.rtfArea.Text = "\n" +
					"  Enter your search terms in the box above and click the Search button.\n" +
					"\n";
					
				// With isBig, a registration code for another product replaces the text with a
				// notice that names the code's product from Notes.Flags: 0, 1 or 2, and any other
				// value is reported as unknown. Otherwise the introduction is appended after the
				// prompt.
				if (isBig) {
					if (Notes.QuickCheck() == Notes.UserNote.Product) {
						string s;
						s = "\nYour registration code does not match the Midador product that you are using.\n\n";
						s += "This is the free version of Midador Search.\n\n";
						s += "Your registration code ";
						if (Notes.Flags == 0) {
							s += "is for the free version of Midador Search.";
						} else if (Notes.Flags == 1) {
							s += "is for Midador Professional.";
						} else if (Notes.Flags == 2) {
							s += "is for Midador Client.";
						} else {
							s += "is for an unknown Midador product.";
						}
						s += "\n\n"
							+ "You will have to enter a correct registration code (see the Help menu), or start the correct Midador product.\n";
						fhMainPanel.rtfArea.Text = s;
					} else {
						fhMainPanel.rtfArea.Text = fhMainPanel.rtfArea.Text +
							"Midador Search provides instant search results by pre-indexing all of the files you have selected with it's Folder Chooser and Extension Chooser.  Building a complete index for the first time may take a while - about one hour per 500 files indexed.  This process is well worth the wait.  After all, how long have you lived without Midador Search?\n" +
							"\n" +
							"You can search while the index is being built, but your search results may be incomplete.  Once the index is built, Midador Search will periodically update the index to reflect changes to your files.   Updating the index takes much less time than the time required to build the complete index.\n" +
							"\n" +
							"The two bars at the bottom right of the window show the progress of indexing.  The top bar shows the progress of the current indexing batch, and the bottom bar shows the total progress.  You can see more details about the indexing status by selecting Indexing | Show Status from the menu.\n";
				}
				}
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initialize main form text.", e.Message);
				return;
			}
			try {
				fhMainPanel.rtfArea.SelectionChanged += new EventHandler(OnFHMainPanel_RTFArea_SelectionChanged);
				fhMainPanel.extractArea.SelectionChanged += new EventHandler(OnFHMainPanel_extractArea_SelectionChanged);
				// Builder events may arrive on other threads. StatusBar_Refresh and
				// Menu_SetIndexingMode marshal onto the UI thread themselves.
				FHMain.EBS.Builder.UpdateStatusBar += new FHStatusBarUpdateEventHandler(OnStatusBar_BuilderUpdate);
				FHMain.EBS.Builder.UpdateIndexingMenu += new IndexingMenuUpdateEventHandler(OnIndexingMenu_BuilderUpdate);
			} catch (Exception e) {
				Utilities.ShowErrorMessage("could not initalize additional main form selection event handlers.", e.Message);
				return;
			}
			// The update check runs only when the program was started without command-line
			// arguments.
			if (FHMain.argsString.Length == 0) {
				try {
					CheckForUpdates();
				} catch (Exception e) {
					Utilities.ShowErrorMessage("could not perform update check.", e.Message);
					return;
				}
			}
			toolTip1.ReshowDelay = 5000;
			toolTip1.AutoPopDelay = 5000;
			// One handler serves all three tab menu items and tells them apart by sender. Remove
			// and Rename start disabled because tab 0 is selected and cannot be removed or
			// renamed; tabControl1_SelectedIndexChanged enables them for other tabs.
			EventHandler tabMenuEvent=new EventHandler(this.OnTab_ContextMenuClick);
			this.TabMenu_Add = new MenuItem("&Add tab", tabMenuEvent);
			this.TabMenu_Remove = new MenuItem("&Remove tab", tabMenuEvent);
			this.TabMenu_Rename = new MenuItem("Re&name tab", tabMenuEvent);
			TabMenu_Remove.Enabled=false;
			TabMenu_Rename.Enabled=false;
			this.contextMenu1.MenuItems.Add(this.TabMenu_Add);
			this.contextMenu1.MenuItems.Add(this.TabMenu_Remove);
			this.contextMenu1.MenuItems.Add(this.TabMenu_Rename);
			tabControl1.ContextMenu=this.contextMenu1;

			// Tab pages and their settings are restored before ShowTabs selects the saved tab.
			UserPrefs.tabs.ReadTabSettings(tabControl1);
			
			if (UserPrefs.user.ShowTabs) {
				ShowTabs();
			} else {
				HideTabs();
			}
			navigationLinkNav.FixedFontExtract=UserPrefs.tabs.GetFixedFontExtract();
			navigationLinkNav.PreserveNewlinesExtract=UserPrefs.tabs.GetPreserveNewlinesExtract();
			// Listens for data sent to this window's handle. Only data on the channel added here
			// starts a search.
			copyData = new CopyData();
			copyData.AssignHandle(this.Handle);
			copyData.Channels.Add("MidadorSearchArgs");
			copyData.DataReceived += new DataReceivedEventHandler(copyData_DataReceived);
		}
		/// <summary>
		/// Starts hidden with the tray icon visible. ShowNotifyIcon is stored as true, so closing
		/// the window later hides it to the tray instead of exiting.
		/// </summary>
		private void InitAutoRun() {
			Visible = false;
			notifyIcon.Visible = true;
			UserPrefs.user.ShowNotifyIcon = true;
		}

		/// <summary>
		/// Puts the registration state into the title bar. For evaluation mode the day count d is a
		/// string, so "1" gives "1 day remaining" and "14" gives "14 days remaining". The status
		/// bar refresh calls this again in Thinking and Sleeping modes.
		/// </summary>
		void buildPanelString() {
			string s="Midador Search";

			string n;
			string r;
			string d;
			switch (Notes.QuickCheck(out n, out r, out d)) {
				case Notes.UserNote.Registered:
					this.Text = s + ": Registered to " + n;
					break;
				case Notes.UserNote.Eval:
					this.Text = s + ": Evaluation Mode, " + d + " day" + ((d.Equals("1")) ? "" : "s") + " remaining";
					break;
				case Notes.UserNote.Product:
					this.Text = s + ": Registration Code Does Not Match Product";
					break;
				case Notes.UserNote.None:
					this.Text = s + ": Evaluation Expired";
					break;
			}
		}
		/// <summary>
		/// Skipped in autorun mode. An empty Folders value means first run: an information box is
		/// shown, then the folder chooser in first-time mode, or the remote index chooser when
		/// Constants.Sandals is set. An empty Extensions value likewise leads to the extension
		/// chooser. A cancelled first-time chooser calls Shutdown, and the systemShuttingDown check
		/// stops before the second chooser.
		/// </summary>
		private void InitCheckFirstTime() {
			if (FHMain.AutoRun) {
				return;
			}
			lock (Registry.CurrentUser) {
				if (Constants.Sandals) {
					RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					string indices = (string)key.GetValue("Folders", "");
					if (indices == "") {
						new InformationForm("You are running the Windows client version of Midador Search.  You will be shown a form to select the location of the Midador Search index on your server.  If you do not know where to find the index, contact your network administrator.");
						key.Close();
						PreferencesForm.ShowRemoteIndexChooser(true);
					}
				} else {
					RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					string indices = (string)key.GetValue("Folders", "");
					if (indices == "") {
						new InformationForm("You will be shown a form to select the folders that you would like Midador to search.  \"My Documents\" will be  selected by default.  If you are not sure what to do, leave it selected and click OK.  You can change the folders later through Options in the main menu.");
						key.Close();
						ShowFolderChooser(true);
					}
				}

				if (systemShuttingDown) {
					return;
				}

				RegistryKey key2 = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				string exts = (string)key2.GetValue("Extensions", "");
				if (exts == "") {
					new InformationForm("You will be shown a form to select the file types that you would like Midador to search.  If you are not sure what to do, leave all items selected and click OK.  You can change the file types later through Options in the main menu.");
					key2.Close();
					ShowExtChooser(true);
				}
			}
		}
		/// <summary>
		/// Copies registry settings into the engine state. With Constants.Sandals set the index
		/// path is IndexData; otherwise it is the same as ApplicationData. bool.Parse on AllowBuild
		/// has no default, so a missing value throws and the constructor reports it. bBuildStopped
		/// is the inverse of bStartBuild. The database is opened after the lock is released.
		/// </summary>
		private void InitEBSValues() {
			lock (Registry.CurrentUser) {
				RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);

				Constants.sUserData = (string)key.GetValue("ApplicationData");
				if (Constants.Sandals) {
					Constants.sIndexData = (string)key.GetValue("IndexData");
				} else {
					Constants.sIndexData = Constants.sUserData;
				}

				FHMain.EBS.sExtensions = (string)key.GetValue("Extensions");
				FHMain.EBS.bZip = bool.Parse((string)key.GetValue("Zip", "false"));
				FHMain.EBS.sFolders = (string)key.GetValue("Folders");
				FHMain.EBS.bStartBuild = bool.Parse((string)key.GetValue("AllowBuild"));
				FHMain.EBS.bBuildStopped = !FHMain.EBS.bStartBuild;
			}
			FHMain.API.OpenDatabase(Constants.sIndexData);
		}
		private void InitHelpProvider() {
			helpProvider.HelpNamespace = Constants.sHelpPath;
		}
		/// <summary>
		/// Sets up window geometry, scrolling, keyboard handling and hot keys, the six link
		/// navigators, the close notice, the mini query and debug windows, the disk usage timer and
		/// the base font. linkNav must be assigned before MainForm_UpdateFontSize runs, because
		/// that method calls it.
		/// </summary>
		private void InitMainForm() {
			HotKey.HotKeyModifiers hk1m;
			HotKey.HotKeyModifiers hk2m;
			Keys hk1k;
			Keys hk2k;

			hk1m = UserPrefs.user.HotKey1SearchModifier;
			hk2m = UserPrefs.user.HotKey2SearchModifier;
			hk1k = UserPrefs.user.HotKey1SearchKey;
			hk2k = UserPrefs.user.HotKey2SearchKey;

			RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
			// Stores the window handle as MainWindowHandle so it can be read back from the
			// registry.
			key.SetValue("MainWindowHandle", Handle.ToInt32());
			key.Close();

			history = new History(100);
			UserPrefs.tabs.SetTabHistory(history);

			Location = UserPrefs.user.ApplicationLocation;

			Rectangle screenSize = Screen.PrimaryScreen.Bounds;
			// Resets a saved position that is off the primary screen or within 150 pixels of its
			// right or bottom edge. On a 1920 by 1080 screen, a saved X of 1800 exceeds 1770, so
			// the window moves to (100, 100) and that position is saved back.
			if (Location.X<screenSize.Left || Location.Y<screenSize.Top || Location.X>screenSize.Right-150 || Location.Y>screenSize.Bottom-150) {
				Location = new Point(screenSize.Left+100, screenSize.Top+100);
				UserPrefs.user.ApplicationLocation=Location;
			}

			if (UserPrefs.user.ApplicationMaximized) {
				// Size is set before maximizing, so the saved normal size is what the window
				// restores to.
				Size = UserPrefs.user.ApplicationSize;
				WindowState = FormWindowState.Maximized;
				if (!FHMain.AutoRun) {
					FHMain.BringMainFormToFront(true);
				}
			} else {
				WindowState = FormWindowState.Normal;
				Size = UserPrefs.user.ApplicationSize;
			}

			allowScrollBarUpdates = true;

			keyboardScrollMax = 0;
			scrollBar.Scroll += new ScrollEventHandler(OnScrollBar_Scroll);
			scrollBar.Value = 0;
			ScrollBar_SetValues();
			ScrollBar_Display();

			scrollBar.Width = SystemInformation.VerticalScrollBarWidth;
			scrollBar.Location = new Point(ClientRectangle.Width - scrollBar.Width, scrollBar.Location.Y);

			Resize += new EventHandler(OnMainForm_Resize);

			KeyDown += new KeyEventHandler(OnKeyboard_KeyDown);
			// KeyPreview lets OnKeyboard_KeyDown see keys before the focused child control does.
			KeyPreview = true;

			systemShuttingDown = false;

			hotKeyPressed+=new HotKeyPressedEventHandler(this.hotKey_Pressed);

			HK1 = new HotKey("FHS_SameSearch", hk1k, hk1m, this);
			HK2 = new HotKey("FHS_PasteNSearch", hk2k, hk2m, this);

			// These fixed bindings cannot be changed in preferences; ShowPreferences only
			// re-registers HK1 and HK2.
			HK1a = new HotKey("FHS_SameSearch_a", Keys.OemOpenBrackets, HotKey.HotKeyModifiers.MOD_ALT | HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_SHIFT | HotKey.HotKeyModifiers.MOD_WIN, this);
			HK2a = new HotKey("FHS_PasteNSearch_a", Keys.OemCloseBrackets, HotKey.HotKeyModifiers.MOD_ALT | HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_SHIFT | HotKey.HotKeyModifiers.MOD_WIN, this);

			// The resolution is read once from a temporary Graphics, which is disposed at once.
			Graphics graph=this.CreateGraphics();
			dpiX=graph.DpiX;
			dpiY=graph.DpiY;
			graph.Dispose();

			// The numeric argument is a multiple of dpiX. At 96 DPI, 0.6 inch rounds to 58 pixels,
			// 3.5 inches to 336 and 0.1 inch to 10. The navigation navigator is also given
			// extractLinkNav.
			bodyLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.bodyArea, UserPrefs.user.ToolTipsEnabled, true, Convert.ToInt32(dpiX*0.6), "body", null);
			sideBodyLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.sideBodyArea, UserPrefs.user.ToolTipsEnabled, false, Convert.ToInt32(dpiX*0.6), "sidebody", null);
			infoLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.infoArea, UserPrefs.user.ToolTipsEnabled, false, Convert.ToInt32(dpiX*0.6), "info", null);
			headerLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.headerArea, UserPrefs.user.ToolTipsEnabled, false, Convert.ToInt32(dpiX*3.5), "header", null);
			extractLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.extractArea, UserPrefs.user.ToolTipsEnabled, false, Convert.ToInt32(dpiX*0.6), "extract", null);
			navigationLinkNav = new LinkNavigation(this, fhMainPanel, fhMainPanel.navigationArea, UserPrefs.user.ToolTipsEnabled, true, Convert.ToInt32(dpiX*0.1), "navigation", extractLinkNav);
			linkNav = bodyLinkNav;

			bodyLinkNav.HideFixedFontExtract();
			bodyLinkNav.HidePreserveNewlinesExtract();

			Closing += new CancelEventHandler(OnMainForm_Closing);

			// The close notice starts from the saved ShowCloseNotice value and writes changes back
			// through OnCloseNoticeForm_ShowAgainChanged.
			closeNoticeForm = new CloseNoticeForm(UserPrefs.user.ShowCloseNotice);
			closeNoticeForm.ShowAgainChangedEvent += new EventHandler(OnCloseNoticeForm_ShowAgainChanged);

			if (UserPrefs.user.Advanced) {
				fhMainPanel.ShowSearchAdvanced();
			} else {
				fhMainPanel.ShowSearchSimple();
			}

			miniQuery = new MiniQueryForm();
			miniQuery.SearchClicked += new EventHandler(OnMiniQuery_SearchClicked);

			debugWindow = new DebugForm();

			// The disk usage timer is not created when Constants.Sandals is set. It fires once at
			// once on a thread-pool thread and then every five minutes; StatusBar_Refresh later
			// switches it between that rate and 15 seconds.
			if (!Constants.Sandals) {
				diskCallbackCounter = new AtomicCounter();
				diskUpdateTimer = new System.Threading.Timer(new TimerCallback(StatusBar_UpdateDiskUsage), null, new TimeSpan(0), new TimeSpan(0, 0, 5, 0, 0));
				diskUpdatesFast = false;
			}
			// A placeholder base entry is pushed so that MainForm_UpdateFontSize has one to
			// replace.
			fontStack = new Stack();
			fontStack.Push(new FontDetails(GUIConstants.FONT_SIZE_NORMAL));
			MainForm_UpdateFontSize();

			// Double buffering with user painting reduces flicker when the panel is moved for
			// scrolling.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			responseText = "";
			textLength = 0;

			errorMessage = "";

			printSearchQuery = "";
		}

		/// <summary>
		/// Builds the menu bar. The file type, folder and mail option items are created only
		/// without Constants.Sandals, and Collections only with Constants.Loafers; their fields
		/// stay null otherwise, which OnMainMenu_Click tolerates because it compares by reference.
		/// The Indexing menu is always built but attached only without Constants.Sandals, and
		/// Buy/Register is left out once registered.
		/// </summary>
		private void InitMainMenu() {
			mainMenu = new MainMenu();

			if (Notes.QuickCheck() == Notes.UserNote.Registered) {
				ToolTips_Enable();
			}

			EventHandler mainMenuEvent = new EventHandler(OnMainMenu_Click);

			mainMenu_File = new MenuItem("&File");

				mainMenu_File_SaveQuery = new MenuItem("Save &Query...", mainMenuEvent);
					mainMenu_File_SaveQuery.Enabled = false;
				mainMenu_File_Separator1 = new MenuItem("-");
					mainMenu_File_Separator1.Enabled = false;
				mainMenu_File_PageSetup = new MenuItem("Page Set&up...", mainMenuEvent);
				mainMenu_File_Print = new MenuItem("&Print...\tCtrl+P", mainMenuEvent);
				mainMenu_File_Separator2 = new MenuItem("-");
					mainMenu_File_Separator2.Enabled = false;
				mainMenu_File_Exit = new MenuItem("E&xit\tCtrl+Q", mainMenuEvent);

				mainMenu_File.MenuItems.Add(mainMenu_File_SaveQuery);
				mainMenu_File.MenuItems.Add(mainMenu_File_Separator1);
				mainMenu_File.MenuItems.Add(mainMenu_File_PageSetup);
				mainMenu_File.MenuItems.Add(mainMenu_File_Print);
				mainMenu_File.MenuItems.Add(mainMenu_File_Separator2);
				mainMenu_File.MenuItems.Add(mainMenu_File_Exit);
			mainMenu.MenuItems.Add(mainMenu_File);

			mainMenu_Edit = new MenuItem("&Edit");

				mainMenu_Edit_Copy = new MenuItem("&Copy\tCtrl+C", mainMenuEvent);
					mainMenu_Edit_Copy.Enabled = false;
				mainMenu_Edit_SelectAll = new MenuItem("Select &All\tCtrl+A", mainMenuEvent);

				mainMenu_Edit.MenuItems.Add(mainMenu_Edit_Copy);
				mainMenu_Edit.MenuItems.Add(mainMenu_Edit_SelectAll);
			mainMenu.MenuItems.Add(mainMenu_Edit);

			mainMenu_View = new MenuItem("&View");

				mainMenu_View_WebStyle = new MenuItem("&Web Style", mainMenuEvent);
					mainMenu_View_WebStyle.Checked = true;
				mainMenu_View_SmallIcons = new MenuItem("&Small Icons", mainMenuEvent);
					mainMenu_View_SmallIcons.Visible = false;
				mainMenu_View_LargeIcons = new MenuItem("&Icons", mainMenuEvent);
				mainMenu_View_List = new MenuItem("&List", mainMenuEvent);
				mainMenu_View_Details = new MenuItem("&Details", mainMenuEvent);
				mainMenu_View_Separator1 = new MenuItem("-");
					mainMenu_View_Separator1.Enabled = false;
				mainMenu_View_Tabs = new MenuItem("&Tabs", mainMenuEvent);

				mainMenu_View.MenuItems.Add(mainMenu_View_WebStyle);
				mainMenu_View.MenuItems.Add(mainMenu_View_SmallIcons);
				mainMenu_View.MenuItems.Add(mainMenu_View_LargeIcons);
				mainMenu_View.MenuItems.Add(mainMenu_View_List);
				mainMenu_View.MenuItems.Add(mainMenu_View_Details);
				mainMenu_View.MenuItems.Add(mainMenu_View_Separator1);
				mainMenu_View.MenuItems.Add(mainMenu_View_Tabs);
			mainMenu.MenuItems.Add(mainMenu_View);

			mainMenu_Options = new MenuItem("&Options");
			if (!Constants.Sandals) {
				mainMenu_Options_FileTypes = new MenuItem("Select File &Types...", mainMenuEvent);
				mainMenu_Options_Folders = new MenuItem("Select &Folders...", mainMenuEvent);
				mainMenu_Options_Email = new MenuItem("&Outlook Options...", mainMenuEvent);
			}
			if (Constants.Loafers) {
				mainMenu_Options_Collections = new MenuItem("&Collections...", mainMenuEvent);
			}
			mainMenu_Options_Preferences = new MenuItem("&Preferences...", mainMenuEvent);
			if (!Constants.Sandals) {
				mainMenu_Options.MenuItems.Add(mainMenu_Options_FileTypes);
				mainMenu_Options.MenuItems.Add(mainMenu_Options_Folders);
				mainMenu_Options.MenuItems.Add(mainMenu_Options_Email);
			}
			if (Constants.Loafers) {
				mainMenu_Options.MenuItems.Add(mainMenu_Options_Collections);
			}
			mainMenu_Options.MenuItems.Add(mainMenu_Options_Preferences);
			mainMenu.MenuItems.Add(mainMenu_Options);

			mainMenu_Indexing = new MenuItem("&Indexing");

				mainMenu_Indexing_Start = new MenuItem("&Start", mainMenuEvent);
				mainMenu_Indexing_Pause = new MenuItem("&Pause", mainMenuEvent);
				mainMenu_Indexing_Stop = new MenuItem("S&top", mainMenuEvent);
				mainMenu_Indexing_Separator1 = new MenuItem("-");
					mainMenu_Indexing_Separator1.Enabled = false;
				mainMenu_Indexing_Status = new MenuItem("Show St&atus", mainMenuEvent);
				mainMenu_Indexing_Move = new MenuItem("&Move Index...", mainMenuEvent);
				mainMenu_Indexing_Delete = new MenuItem("&Delete Index...", mainMenuEvent);

				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Start);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Pause);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Stop);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Separator1);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Status);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Move);
				mainMenu_Indexing.MenuItems.Add(mainMenu_Indexing_Delete);
			if (!Constants.Sandals) {
				mainMenu.MenuItems.Add(mainMenu_Indexing);
			}
			// The stored AllowBuild value sets the starting Indexing state: Timeout enables Start
			// and Stop, while Stopped enables only Start. bool.Parse has no default here, so the
			// value must exist.
			lock (Registry.CurrentUser) {
				RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				bool startBuild = bool.Parse((string)key.GetValue("AllowBuild"));
				if (startBuild) {
					Menu_SetIndexingMode(IndexingMode.Timeout);
				} else {
					Menu_SetIndexingMode(IndexingMode.Stopped);
				}
				key.Close();
			}

			mainMenu_Help = new MenuItem("&Help");

				mainMenu_Help_Contents = new MenuItem("&Help Contents", mainMenuEvent);
				mainMenu_Help_License = new MenuItem("View &License...", mainMenuEvent);
				mainMenu_Help_Register = new MenuItem("&Buy/Register...", mainMenuEvent);
				mainMenu_Help_About = new MenuItem("&About Midador Search", mainMenuEvent);

				mainMenu_Help.MenuItems.Add(mainMenu_Help_Contents);
				mainMenu_Help.MenuItems.Add(mainMenu_Help_License);
				if (Notes.QuickCheck() != Notes.UserNote.Registered) {
					mainMenu_Help.MenuItems.Add(mainMenu_Help_Register);
				}
				mainMenu_Help.MenuItems.Add(mainMenu_Help_About);
			mainMenu.MenuItems.Add(mainMenu_Help);

			Menu = mainMenu;
		}
		/// <summary>
		/// Walks the control tree depth-first and attaches the handler to each RichTextBox at any
		/// depth, derived types included. Other controls only pass the walk on to their children.
		/// </summary>
		private void InitMouseWheel(Control c, MouseEventHandler e) {
			Type richtextboxType = typeof(RichTextBox);

			if (richtextboxType.IsInstanceOfType(c)) {
				c.MouseWheel += e;
			}

			foreach (Control c2 in c.Controls) {
				InitMouseWheel(c2, e);
			}
		}
		/// <summary>
		/// The icon comes from an embedded resource, and its visibility follows the saved
		/// preference. Clicks are handled in MouseUp, which tells single clicks from double clicks
		/// by timing.
		/// </summary>
		private void InitNotifyIcon() {
			notifyIcon = new NotifyIcon();
			Assembly assembly = Assembly.GetExecutingAssembly();
			
			System.IO.Stream iconStream=assembly.GetManifestResourceStream("Evbedex.taskbar.ico");
			
			notifyIcon.Icon=new Icon(iconStream);
			notifyIcon.Visible = UserPrefs.user.ShowNotifyIcon;
			notifyIcon.Text = "Midador Search";
			notifyIcon.ContextMenu = InitNotifyIcon_CreateContextMenu();
			notifyIcon.MouseUp += new MouseEventHandler(OnNotifyIcon_MouseUp);
			notifyIcon_ClickTime = 0;
		}
		private ContextMenu InitNotifyIcon_CreateContextMenu() {
			EventHandler notifyIconEvent=new EventHandler(OnNotifyIcon_ContextMenuClick);
			ContextMenu contextMenu;

			contextMenu = new ContextMenu();

			notifyIcon_OpenMiniForm = new MenuItem("&Quick Query", notifyIconEvent);
			notifyIcon_OpenForm = new MenuItem("&Open Midador Search", notifyIconEvent);
			notifyIcon_Exit = new MenuItem("E&xit", notifyIconEvent);

			contextMenu.MenuItems.Add(notifyIcon_OpenMiniForm);
			contextMenu.MenuItems.Add(notifyIcon_OpenForm);
			contextMenu.MenuItems.Add(notifyIcon_Exit);

			return contextMenu;
		}

		/// <summary>
		/// Keeps the preference in step with the notice's own check box.
		/// </summary>
		private void OnCloseNoticeForm_ShowAgainChanged(object sender, EventArgs e) {
			UserPrefs.user.ShowCloseNotice = ((CloseNoticeForm)sender).ShowAgain;
		}
		/// <summary>
		/// Shows a modal notice with the indexed file count. When the main window is hidden, the
		/// notice title is prefixed with the application name.
		/// </summary>
		private void OnFHMain_MaxFiles(bool registered) {
			InformationForm info = new InformationForm();
			info.Text = "Indexed File Limit Reached";
			if (!Visible) {
				info.Text = "Midador Search: " + info.Text;
			}
			info.ShowText = "The total number of indexed files (" + FHMain.EBS.Builder.IndexedFileCount + ") has reached the maximum allowed.  Use the Indexing >> Show Status menu selection to determine which folders were successfully indexed.";
			info.ShowDialog();
			info.Dispose();
		}
		/// <summary>
		/// Progress text for an index move. closeForm closes the modal window that the Move Index
		/// menu item opened.
		/// </summary>
		private void OnFHMain_MoveFileUpdate(string info, bool closeForm) {
			if (closeForm) {
				moveInfoForm.Close();
				return;
			}
			moveInfoForm.SetText(info);
		}
		private void OnFHMainPanel_Resize(object sender, ContentsResizedEventArgs e) {
			ScrollBar_SetValues();
			ScrollBar_Display();
		}
		/// <summary>
		/// Starts a new search from the panel at the first page; with ResultsPerPage 20 it asks for
		/// results 1 to 20. History is skipped when NoHistory is set.
		/// </summary>
		private void OnFHMainPanel_Search(object sender, Midador.SearchArgs e) {
			e.SearchStart = 1;
			e.SearchEnd = UserPrefs.user.ResultsPerPage;
			PerformSearch(e, !NoHistory, true, true, false);
		}
		/// <summary>
		/// Re-runs the current history entry, which after a view change draws the results in the
		/// new layout. With no current entry the search form is cleared.
		/// </summary>
		private void RepeatCurrentSearch() {
			if (!history.HasCurrent()) {
				fhMainPanel.ClearSearchValues();
				return;
			}
			HistoryEntry entry = history.Current();
			Search(entry);
		}
		/// <summary>
		/// Moves back in history, updates the buttons and replays the entry without adding it
		/// again. OnFHMainPanel_Fwd does the same going forward.
		/// </summary>
		private void OnFHMainPanel_Back(object sender, EventArgs e) {
			if (!history.HasBack()) {
				return;
			}
			HistoryEntry entry = history.Back();
			History_UpdateButtons();
			Search(entry);
		}
		private void OnFHMainPanel_Fwd(object sender, EventArgs e) {
			if (!history.HasForward()) {
				return;
			}
			HistoryEntry entry = history.Forward();
			History_UpdateButtons();
			Search(entry);
		}
		/// <summary>
		/// Replays a history entry without adding it to history. A SearchEvent entry is run without
		/// clearing extracts and with refine predicates cleared, and its values are put back into
		/// the search form. Any other entry holds raw request strings that go straight to the
		/// engine. In web view, a panel scrolled past the new keyboardScrollMax is pulled back so
		/// its bottom sits just above the status bar.
		/// </summary>
		private void Search(HistoryEntry e) {
			if (e.Type == HistoryEntryType.SearchEvent) {
				PerformSearch((Midador.SearchArgs)e.Value, false, false, true, true);
				fhMainPanel.SetSearchValues((Midador.SearchArgs)e.Value, true);
			} else {
				PerformSearch((string[])e.Value, false);
			}
			if (WebView) {
				if (fhMainPanelTop - fhMainPanel.Top > keyboardScrollMax) {
					fhMainPanel.Top = this.DisplayRectangle.Height - statusBar.Height - fhMainPanel.Height;
					scrollBar.Value = keyboardScrollMax;
				}
			}
		}
		/// <summary>
		/// Copy is enabled only while text is selected. The extract area's handler shares the same
		/// menu item, so whichever selection changed last decides.
		/// </summary>
		private void OnFHMainPanel_RTFArea_SelectionChanged(object sender, EventArgs e) {
			if (fhMainPanel.rtfArea.SelectionLength > 0) {
				mainMenu_Edit_Copy.Enabled = true;
			} else {
				mainMenu_Edit_Copy.Enabled = false;
			}
		}
		private void OnFHMainPanel_extractArea_SelectionChanged(object sender, EventArgs e) {
			if (fhMainPanel.extractArea.SelectionLength > 0) {
				mainMenu_Edit_Copy.Enabled = true;
			} else {
				mainMenu_Edit_Copy.Enabled = false;
			}
		}
		/// <summary>
		/// Arrow and page keys scroll the outer panel and are marked handled. Home and End jump
		/// only while the results have focus and are left unhandled, so the focused control also
		/// sees them. Backspace goes back in history only while the results have focus and a
		/// previous entry exists.
		/// </summary>
		private void OnKeyboard_KeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Up:
					OnKeyboard_UpPress();
					e.Handled = true;
					break;
				case Keys.Down:
					OnKeyboard_DownPress();
					e.Handled = true;
					break;
				case Keys.PageUp:
					OnKeyboard_PageUpPress();
					e.Handled = true;
					break;
				case Keys.PageDown:
					OnKeyboard_PageDownPress();
					e.Handled = true;
					break;
				case Keys.Home:
					OnKeyboard_HomePress();
					break;
				case Keys.End:
					OnKeyboard_EndPress();
					break;
				case Keys.Back:
					if (fhMainPanel.ResultsFocused) {
						if (history.HasBack()) {
							OnFHMainPanel_Back(null, null);
							e.Handled = true;
						}
					}
					break;
				case Keys.Left:
					break;
				case Keys.Right:
					break;
			}
			// Ctrl+C copies from the results area in web view and from the extract area in list
			// view. Ctrl+W closes through OnMainForm_Closing and so may only hide the window to
			// the tray, while Ctrl+Q always exits after saving the window state.
			if (e.Control && e.KeyCode == Keys.A) {
				fhMainPanel.rtfArea.Focus();
				fhMainPanel.rtfArea.SelectAll();
				e.Handled = true;
			} else if (e.Control && e.KeyCode == Keys.C) {
				if (UserPrefs.user.WebView) {
					fhMainPanel.rtfArea.Focus();
					fhMainPanel.rtfArea.Copy();
				} else if (UserPrefs.user.ListView) {
					fhMainPanel.extractArea.Focus();
					fhMainPanel.extractArea.Copy();
				}
				e.Handled = true;
			} else if (e.Control && e.KeyCode == Keys.W) {
				Close();
				e.Handled = true;
			} else if (e.Control && e.KeyCode == Keys.Q) {
				notifyIcon.Dispose();
				MainForm_SaveWindowState();
				ApplicationExit();
			} else if (e.Control && e.KeyCode == Keys.P) {
				Print();
			} else if (e.Alt && e.KeyCode == Keys.Left) {
				OnFHMainPanel_Back(this, null);
				e.Handled = true;
			} else if (e.Alt && e.KeyCode == Keys.Right) {
				OnFHMainPanel_Fwd(this, null);
				e.Handled = true;
			} else if (e.Control && e.KeyCode == Keys.F) {
				fhMainPanel.ShowSearchSimple();
				fhMainPanel.FocusSearchForm();
				fhMainPanel.SimpleQuery = "";
			}
			// Ctrl+E, Ctrl+L and Ctrl+R are swallowed so that the rich text boxes do not apply
			// their paragraph alignment shortcuts to the results.
			if (e.Control && (e.KeyCode == Keys.E || e.KeyCode == Keys.L || e.KeyCode == Keys.R)) {
				e.Handled = true;
			}
		}
		/// <summary>
		/// Handles all four hot keys. If the results area has focus, the search form is focused
		/// and, for the paste variants, the selected text becomes a quoted query. Otherwise the
		/// window is restored and brought to the front, and the paste variants quote the clipboard
		/// text. Only the paste variants then run a search. Example: clipboard text "the quick
		/// brown fox jumps" becomes "\"the quick brown fox\"", because cleanupSelectedText keeps
		/// four words.
		/// </summary>
		private void hotKey_Pressed(object sender, HotKeyPressedEventArgs e) {
			string query;

			if (fhMainPanel.rtfArea.Focused) {
				fhMainPanel.ShowSearchSimple();
				fhMainPanel.FocusSearchForm();
				query = (fhMainPanel.rtfArea.SelectionLength > 0) ? cleanupSelectedText(fhMainPanel.rtfArea.SelectedText) : null;
				if ((e.HotKey.Name == "FHS_PasteNSearch" || e.HotKey.Name == "FHS_PasteNSearch_a")  &&  query != null) {
					fhMainPanel.SimpleQuery = " \"" + query + "\"";
				}
			} else {
				base.Show();
				fhMainPanel.ShowSearchSimple();
				fhMainPanel.FocusSearchForm();
				if (WindowState == FormWindowState.Minimized) {
					if (UserPrefs.user.ApplicationMaximized == true) {
						WindowState = FormWindowState.Maximized;
					} else {
						WindowState = FormWindowState.Normal;
					}
				}
				FHMain.BringFormToFront(Handle);
				if (e.HotKey.Name == "FHS_PasteNSearch" || e.HotKey.Name == "FHS_PasteNSearch_a") {
					if (Clipboard.ContainsData(DataFormats.Text)) {
						fhMainPanel.SimpleQuery = "\"" + cleanupSelectedText(Clipboard.GetDataObject().GetData(DataFormats.Text).ToString()) + "\"";
					}
				}
			}
			if (e.HotKey.Name == "FHS_PasteNSearch" || e.HotKey.Name == "FHS_PasteNSearch_a") {
				Midador.SearchArgs args = new Midador.SearchArgs();
				args.SimpleQuery = fhMainPanel.SimpleQuery;
				PerformSearch(args, true, true, true, true);
				ScrollToSearchResults();
			}
		}
		/// <summary>
		/// Moves the scroll value by SmallChange, clamped at keyboardScrollMax, and positions the
		/// panel from it; with fhMainPanelTop 24 and Value 100, Top becomes -76. The Up, PageUp and
		/// PageDown handlers follow the same pattern with SmallChange or LargeChange and the
		/// Minimum.
		/// </summary>
		private void OnKeyboard_DownPress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (scrollBar.Value + scrollBar.SmallChange <= keyboardScrollMax) {
				scrollBar.Value += scrollBar.SmallChange;
			} else {
				scrollBar.Value = keyboardScrollMax;
			}
			fhMainPanel.Top = -scrollBar.Value + fhMainPanelTop;
		}
		/// <summary>
		/// Scrolls to the bottom limit, then derives the bar value from the panel position so the
		/// two agree.
		/// </summary>
		private void OnKeyboard_EndPress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (fhMainPanel.ResultsFocused) {
				fhMainPanel.Top = -keyboardScrollMax + fhMainPanelTop;
				scrollBar.Value = fhMainPanelTop - fhMainPanel.Top;
			}
		}
		private void OnKeyboard_HomePress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (fhMainPanel.ResultsFocused) {
				fhMainPanel.Top = fhMainPanelTop;
				scrollBar.Value = scrollBar.Minimum;
			}
		}
		private void OnKeyboard_PageDownPress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (scrollBar.Value + scrollBar.LargeChange <= keyboardScrollMax) {
				scrollBar.Value += scrollBar.LargeChange;
			} else {
				scrollBar.Value = keyboardScrollMax;
			}
			fhMainPanel.Top = -scrollBar.Value + fhMainPanelTop;
		}
		private void OnKeyboard_PageUpPress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (scrollBar.Value - scrollBar.LargeChange >= scrollBar.Minimum) {
				scrollBar.Value -= scrollBar.LargeChange;
			} else {
				scrollBar.Value = scrollBar.Minimum;
			}
			fhMainPanel.Top = -scrollBar.Value + fhMainPanelTop;
		}
		private void OnKeyboard_UpPress() {
			if (!scrollBar.Visible) {
				return;
			}
			if (scrollBar.Value - scrollBar.SmallChange >= scrollBar.Minimum) {
				scrollBar.Value -= scrollBar.SmallChange;
			} else {
				scrollBar.Value = scrollBar.Minimum;
			}
			fhMainPanel.Top = -scrollBar.Value + fhMainPanelTop;
		}
		/// <summary>
		/// Saves the window state first. During shutdown it disposes the tray icon, tells the index
		/// build to cancel and exits. Otherwise, if the tray icon is enabled, the close is
		/// cancelled and the window hidden; if it is disabled, the form closes normally.
		/// </summary>
		private void OnMainForm_Closing(object sender, CancelEventArgs e) {
			MainForm_SaveWindowState();

			if (systemShuttingDown) {
				if (notifyIcon != null) {
					notifyIcon.Dispose();
				}

				Constants.CancelBuild = true;
				ApplicationExit();	
			} else {
				if (UserPrefs.user.ShowNotifyIcon) {
					e.Cancel = true;
					this.Hide();
					closeNoticeForm.ConditionalShow();
				}
			}
		}
		/// <summary>
		/// Only deltas of at least one notch (120) scroll, and each such event moves one step
		/// however many notches it carries. The step is MouseWheelScrollLines times the results
		/// line height, e.g. 3 × 16 = 48 pixels. Scrolling up stops at fhMainPanelTop and scrolling
		/// down at keyboardScrollMax, and the scroll bar is then set from the new position.
		/// </summary>
		private void OnMainForm_MouseWheel(object sender, MouseEventArgs e) {
			int ScrollInc;
			int newTop;

			if (!allowScrollBarUpdates) {
				return;
			}

			ScrollInc = 0;

			if (!scrollBar.Visible) {
				return;
			}
			if (Math.Abs(e.Delta) >= 120) {
				ScrollInc = SystemInformation.MouseWheelScrollLines * fhMainPanel.rtfArea.LineHeight;

				if (e.Delta > 0) {
					if (fhMainPanel.Top + ScrollInc < fhMainPanelTop) {
						fhMainPanel.Top += ScrollInc;
					} else {
						fhMainPanel.Top = fhMainPanelTop;
					}
				} else {
					if (-fhMainPanel.Top + ScrollInc < keyboardScrollMax - fhMainPanelTop) {
						fhMainPanel.Top -= ScrollInc;
					} else {
						fhMainPanel.Top = -keyboardScrollMax + fhMainPanelTop;
					}
				}
				newTop = (fhMainPanelTop - fhMainPanel.Top);
				if (newTop < scrollBar.Minimum) {
					scrollBar.Value = scrollBar.Minimum;
				} else if (newTop < keyboardScrollMax) {
					scrollBar.Value = newTop;
				} else {
					scrollBar.Value = keyboardScrollMax;
					fhMainPanel.Top = -keyboardScrollMax + fhMainPanelTop;
				}
			}
		}
		/// <summary>
		/// Recomputes the scroll limits and hides the link tool windows. Maximizing records
		/// ApplicationMaximized and hides the sizing grip. Restoring does not clear that flag here;
		/// MainForm_SaveWindowState does.
		/// </summary>
		private void OnMainForm_Resize(object sender, System.EventArgs e) {
			ScrollBar_SetValues();
			ScrollBar_Display();
			if (linkNav != null) {
				linkNav.HideTools();
			}
			if (WindowState == FormWindowState.Maximized) {
				UserPrefs.user.ApplicationMaximized = true;
				statusBar.SizingGrip = false;
			} else {
				statusBar.SizingGrip = true;
			}
		}
		/// <summary>
		/// Stores AllowBuild as true, clears any pause and sets the menu to Busy. The menu stays
		/// Busy until Menu_SetIndexingMode is called with another mode, which the builder's
		/// UpdateIndexingMenu event does.
		/// </summary>
		public void StartIndexing() {
			lock (Registry.CurrentUser) {
				RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				key.SetValue("AllowBuild", "true");
				key.Close();		
			}
			FHMain.EBS.bStartBuild = true;
			FHMain.EBS.bPauseBuild = false;
			FHMain.EBS.Builder.PauseBuild = false;
			Menu_SetIndexingMode(IndexingMode.Busy);
		}
		/// <summary>
		/// Dispatches by comparing sender with each menu item field. The items that change indexing
		/// (Pause, Stop, Delete, Move) set flags on FHMain and its engine and leave the Indexing
		/// menu Busy instead of acting directly.
		/// </summary>
		private void OnMainMenu_Click(object sender, EventArgs e) {
			if (sender == mainMenu_File_SaveQuery) {
				ShowSaveQuery(SearchArgs[1]);
				return;
			}
			if (sender == mainMenu_File_PageSetup) {
				pageSetupDialog.ShowDialog();
				return;
			} else if (sender == mainMenu_File_Print) {
				Print();
				return;
			} else if (sender == mainMenu_File_Exit) {
				// The current tab's column order and widths are saved before exiting; otherwise
				// they are saved only when another tab is selected.
				UserPrefs.tabs.SetTabColumnOrder(UserPrefs.user.SelectedTab, fhMainPanel.listView1.GetColumnOrder());
				UserPrefs.tabs.SetTabColumnWidths(UserPrefs.user.SelectedTab, fhMainPanel.listView1.GetColumnWidths());
				notifyIcon.Dispose();
				MainForm_SaveWindowState();
				ApplicationExit();
				return;
			} else if (sender == mainMenu_Edit_Copy) {
				if (UserPrefs.user.WebView) {
					fhMainPanel.rtfArea.Copy();
				} else if (UserPrefs.user.ListView) {
					fhMainPanel.extractArea.Copy();
				}
				return;
			} else if (sender == mainMenu_Edit_SelectAll) {
				fhMainPanel.rtfArea.Focus();
				fhMainPanel.rtfArea.SelectAll();
				return;
			} else if (sender == mainMenu_View_WebStyle) {
				// The view is switched first and the current search is then re-run, so the results
				// are drawn in the new layout.
				SetViewType(ViewType.WebStyle);
				RepeatCurrentSearch();
				return;
			} else if (sender == mainMenu_View_LargeIcons) {
				SetViewType(ViewType.LargeIcon);
				RepeatCurrentSearch();
				return;
			} else if (sender == mainMenu_View_List) {
				SetViewType(ViewType.List);
				RepeatCurrentSearch();
				return;
			} else if (sender == mainMenu_View_Details) {
				SetViewType(ViewType.Details);
				RepeatCurrentSearch();
				return;
			} else if (sender == mainMenu_View_Tabs) {
				if (mainMenu_View_Tabs.Checked) {
					HideTabs();
				} else {
					ShowTabs();
				}
				return;
			} else if (sender == mainMenu_Options_Folders) {
				ShowFolderChooser(false);
				return;
			} else if (sender == mainMenu_Options_FileTypes) {
				ShowExtChooser(false);
				return;
			} else if (sender == mainMenu_Options_Preferences) {
				ShowPreferences();
				return;
			} else if (!Constants.Sandals && sender == mainMenu_Options_Email) {
				ShowEmailOptions();
				return;
			} else if (Constants.Loafers && sender == mainMenu_Options_Collections) {
				ShowCollections();
				return;
			} else if (sender == mainMenu_Indexing_Start) {
				StartIndexing(); //includes setting menu stuff
			} else if (sender == mainMenu_Indexing_Pause) {
				// Pausing also stores AllowBuild as false, so InitEBSValues reads bStartBuild as
				// false at the next start.
				lock (Registry.CurrentUser) {
					RegistryKey key2 = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					key2.SetValue("AllowBuild", "false");
					key2.Close();		
				}
				FHMain.EBS.bPauseBuild = true;
				FHMain.EBS.Builder.PauseBuild = true;
				Menu_SetIndexingMode(IndexingMode.Busy);
			} else if (sender == mainMenu_Indexing_Stop) {
				lock (Registry.CurrentUser) {
					RegistryKey key2 = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					key2.SetValue("AllowBuild", "false");
					key2.Close();		
				}
				// The menu shows Busy while a build is still running and Stopped when none is
				// running.
				Constants.CancelBuild = true;
				FHMain.EBS.bStartBuild = false;
				FHMain.EBS.bPauseBuild = false;
				FHMain.EBS.Builder.PauseBuild = false;
				if (FHMain.EBS.bBuildRunning) {
					Menu_SetIndexingMode(IndexingMode.Busy);
				} else {
					Menu_SetIndexingMode(IndexingMode.Stopped);
				}
			} else if (sender == mainMenu_Indexing_Separator1) {
				return;
			} else if (sender == mainMenu_Indexing_Status) {
				FHMain.EBS.show_indexing_status();
			} else if (sender == mainMenu_Indexing_Delete) {
				// The warning text depends on Notes.isBigEndian. When the user confirms, the mail
				// folder cache is cleared and saved. With isBigEndian the index is deleted at once
				// through FHMain.DoDeleteIndex; otherwise the build is cancelled,
				// FHMain.DeleteIndex is set and the menu is left Busy.
				string msg = "WARNING!  If you delete the index, Midador Search will not be able to search your files.  ";

				if (Notes.isBigEndian) {
					msg += "\r\n\r\nYOUR EVALUATION PERIOD HAS EXPIRED, THEREFORE YOU WILL NOT BE ABLE REBUILD THE INDEX.\r\n\r\n";
				} else {
					msg += "If you delete the index now, you can rebuild it later by selecting Start from the Indexing menu.  Rebuilding the index may take a while.\r\n\r\n";
				}
				msg += "Click OK if you wish to delete the index.  Click Cancel if you want to keep the index as it is.";
				OkCancelForm f = new OkCancelForm(msg, DialogResult.Cancel);
				if (f.ShowDialog() == DialogResult.OK) {
					UserPrefs.email.folderCache.Clear();
					UserPrefs.email.WritePrefs();
					if (Notes.isBigEndian) {
						FHMain.DoDeleteIndex();
					} else {
						Constants.CancelBuild = true;
						FHMain.EBS.bStartBuild = false;
						FHMain.EBS.bPauseBuild = false;
						FHMain.EBS.Builder.PauseBuild = false;
						FHMain.DeleteIndex = true;
						Menu_SetIndexingMode(IndexingMode.Busy);
					}
				}
				return;
			} else if (sender == mainMenu_Indexing_Move) {
				// An empty path cancels the move. Otherwise the build is cancelled, the move is
				// requested through FHMain.MoveLocation and FHMain.MoveIndex, and a modal progress
				// window opens if the move is still pending; OnFHMain_MoveFileUpdate updates and
				// closes it.
				MoveIndexForm f = new MoveIndexForm(Constants.sUserData);
				if (f.ShowDialog() == DialogResult.OK) {
					if (f.DirectoryPath == "") {
						return;
					}
					Constants.CancelBuild = true;
					FHMain.EBS.bStartBuild = false;
					FHMain.EBS.bPauseBuild = false;
					FHMain.EBS.Builder.PauseBuild = false;
					FHMain.MoveLocation = f.DirectoryPath;
					FHMain.MoveIndex = true;
					Menu_SetIndexingMode(IndexingMode.Busy);
					if (FHMain.MoveIndex) {
						moveInfoForm.SetText("Please wait while we stop the indexer...");
						moveInfoForm.ShowDialog();
					}
				}
				return;
			} else if (sender == mainMenu_Help_Contents) {
				System.Windows.Forms.Help.ShowHelp(this, Constants.sHelpPath);
				return;
			} else if (sender == mainMenu_Help_Register) {
				// Asks for confirmation before registering again when the program is already
				// registered.
				if (Notes.QuickCheck() == Notes.UserNote.Registered) {
					if (MessageBox.Show("You already have registered. Are you sure you want to register again?", "ReRegister", MessageBoxButtons.YesNo) == DialogResult.Yes) {
						new RegisterForm().Show();
					}
				} else {
					new RegisterForm().Show();
				}
				return;
			} else if (sender == mainMenu_Help_About) {
				AboutForm aboutForm = new AboutForm(false);
				aboutForm.ShowDialog();
				if (aboutForm.RegisterClicked) {
					if (Notes.QuickCheck() == Notes.UserNote.Registered) {
						if (MessageBox.Show("You already have registered. Are you sure you want to register again?", "ReRegister", MessageBoxButtons.YesNo) == DialogResult.Yes) {
							new RegisterForm().Show();
						}
					} else {
						new RegisterForm().Show();
					}
				}
				return;
			} else if (sender == mainMenu_Help_License) {
				new ViewRtfForm("Midador Search License", "LICENSE.TXT").ShowDialog();
			}
		}
		/// <summary>
		/// Shrinking the width by one pixel and growing it back raises Resize, which recomputes the
		/// scroll bar for the new layout. Layout is suspended around the change.
		/// </summary>
		private void ShowWebView() {
			Suspend();
			fhMainPanel.ShowHeaderView();
			tabControl1.SendToBack();
			mainMenu_View_WebStyle.Checked = true;
			mainMenu_View_SmallIcons.Checked = false;
			mainMenu_View_LargeIcons.Checked = false;
			mainMenu_View_List.Checked = false;
			mainMenu_View_Details.Checked = false;
			Width-=1;
			Width+=1;
			Resume();
			Invalidate();
			Update();
		}
		/// <summary>
		/// Hides the outer scroll bar and unchecks every view item, leaving SetViewType to check
		/// the right one. A maximized window is restored for the one-pixel width change and then
		/// maximized again.
		/// </summary>
		private void ShowListView(View v) {
			Suspend();
			scrollBar.Visible = false;
			fhMainPanel.ShowListView(v);
			tabControl1.SendToBack();
			mainMenu_View_WebStyle.Checked = false;
			mainMenu_View_SmallIcons.Checked = false;
			mainMenu_View_LargeIcons.Checked = false;
			mainMenu_View_List.Checked = false;
			mainMenu_View_Details.Checked = false;
			if (WindowState==FormWindowState.Maximized) {
				WindowState=FormWindowState.Normal;
				Width-=1;
				Width+=1;
				WindowState=FormWindowState.Maximized;
			} else {
				Width-=1;
				Width+=1;
			}
			Resume();
		}
		/// <summary>
		/// Selects the saved tab, or tab 0 if the saved index is past the end, and moves the panel
		/// below the tab strip. fhMainPanelTop is updated before the scroll limits are recomputed,
		/// because they are measured from it.
		/// </summary>
		private void ShowTabs() {
			if (UserPrefs.user.SelectedTab<tabControl1.TabCount) {
				tabControl1.SelectedIndex=UserPrefs.user.SelectedTab;
			} else {
				tabControl1.SelectedIndex=0;
			}		
			UserPrefs.user.ShowTabs=true;
			mainMenu_View_Tabs.Checked=true;
			tabControl1.Visible=true;
			fhMainPanel.Location=new Point(fhMainPanel.Location.X, tabControl1.Height);
			fhMainPanelTop=fhMainPanel.Top;
			ScrollBar_SetValues();
			ScrollBar_Display();
		}
		private void HideTabs() {
			UserPrefs.user.SelectedTab=0; //so tab doesn't revert back to this tab when tabs are re-added
			UserPrefs.user.ShowTabs=false;
			mainMenu_View_Tabs.Checked=false;
			tabControl1.Visible=false;
			fhMainPanel.Location=new Point(fhMainPanel.Location.X, 0);
			fhMainPanelTop=fhMainPanel.Top;
			ScrollBar_SetValues();
			ScrollBar_Display();
		}
		/// <summary>
		/// The mini query passes its query text as the sender object. The window is shown and
		/// restored to its saved state before the new search runs and is scrolled to.
		/// </summary>
		private void OnMiniQuery_SearchClicked(object query, EventArgs e) {
			Midador.SearchArgs args = new Midador.SearchArgs();
			args.SimpleQuery = (string)query;
			base.Show();
			if (WindowState == FormWindowState.Minimized) {
				if (UserPrefs.user.ApplicationMaximized == true) {
					WindowState = FormWindowState.Maximized;
				} else {
					WindowState = FormWindowState.Normal;
				}
			}
			FHMain.BringFormToFront(Handle);
			PerformSearch(args, true, true, true, true);
			ScrollToSearchResults();
		}
		/// <summary>
		/// Cancels the mini query that the first click scheduled, then opens the main window. The
		/// window is maximized only if that was saved and it is not currently Normal.
		/// </summary>
		private void OnNotifyIcon_DoubleClick(object sender, EventArgs e) {
			miniQuery.CancelDelayShow();
			base.Show();
			if (UserPrefs.user.ApplicationMaximized == true && WindowState != FormWindowState.Normal) {
				WindowState = FormWindowState.Maximized;
				FHMain.BringMainFormToFront(true);
			} else {
				WindowState = FormWindowState.Normal;
				FHMain.BringMainFormToFront(false);
			}
			fhMainPanel.FocusSearchForm();
		}
		/// <summary>
		/// Schedules the mini query to appear after one double-click interval, which leaves time
		/// for a second click to cancel it.
		/// </summary>
		private void OnNotifyIcon_Click(object sender, EventArgs e) {
			miniQuery.DelayedShow(SystemInformation.DoubleClickTime);
			FHMain.BringFormToFront(miniQuery.Handle);
		}
		private void OnNotifyIcon_ContextMenuClick(object sender, EventArgs e) {
			if (sender == notifyIcon_OpenMiniForm) {
				miniQuery.HugTaskbar();
				miniQuery.Show();
			} else if (sender == notifyIcon_OpenForm) {
				miniQuery.Hide();
				miniQuery.CancelDelayShow();
				base.Show();
				if (UserPrefs.user.ApplicationMaximized == true) {
					WindowState = FormWindowState.Maximized;
					FHMain.BringMainFormToFront(true);
				} else {
					WindowState = FormWindowState.Normal;
					FHMain.BringMainFormToFront(false);
				}
				fhMainPanel.FocusSearchForm();
			} else if (sender == notifyIcon_Exit) {
				miniQuery.Hide();
				miniQuery.CancelDelayShow();
				notifyIcon.Dispose();
				MainForm_SaveWindowState();
				ApplicationExit();
			}
		}
		/// <summary>
		/// Ticks count 100 nanoseconds, so dividing by 10000 gives milliseconds. With a 500 ms
		/// double-click time, a click 300 ms after the recorded one is a double click; otherwise
		/// the time is recorded and the click handled as a single click. A double click does not
		/// reset the recorded time.
		/// </summary>
		private void OnNotifyIcon_MouseUp(object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Left) {
				return;
			}
			DateTime now = DateTime.Now;
			if ((now.Ticks - notifyIcon_ClickTime) / 10000 < SystemInformation.DoubleClickTime) {
				OnNotifyIcon_DoubleClick(null, null);
			} else {
				notifyIcon_ClickTime = DateTime.Now.Ticks;
				OnNotifyIcon_Click(null, null);
			}
		}

		/// <summary>
		/// Add creates a tab named after the current count (three tabs give "tab3"), copies column
		/// layout and sort from the selected tab, selects the new tab and starts editing its name.
		/// Remove works only on tabs after the first. Each change writes the tab settings.
		/// </summary>
		private void OnTab_ContextMenuClick(object sender, EventArgs e) {
			int index;
			if (sender == this.TabMenu_Add) {
				SearchTabPage tabpage=new SearchTabPage();
				tabpage.Text="tab"+tabControl1.TabCount;
				tabControl1.TabPages.Add(tabpage);
				tabpage.ColumnOrder=UserPrefs.tabs.GetTabColumnOrder(UserPrefs.user.SelectedTab);
				tabpage.ColumnWidths=UserPrefs.tabs.GetTabColumnWidths(UserPrefs.user.SelectedTab);
				tabpage.Sort=UserPrefs.tabs.GetTabSort(UserPrefs.user.SelectedTab);
				tabpage.SortColumn=UserPrefs.tabs.GetTabSortColumn(UserPrefs.user.SelectedTab);
				tabpage.AdvancedMode=fhMainPanel.AdvancedSearch;
				tabpage.LastQuery="";
				tabpage.ViewType=UserPrefs.user.View;
				tabControl1.SelectedIndex=tabControl1.TabCount-1;//select new tab
				tabpage.EditText();
				UserPrefs.tabs.WriteTabSettings();
			} else if (sender == this.TabMenu_Remove) {
				if (tabControl1.SelectedIndex>0) {
					index=tabControl1.SelectedIndex;
					// Selecting the left neighbour first makes tabControl1_SelectedIndexChanged
					// save the removed tab's columns and load the neighbour's before the page goes
					// away.
					tabControl1.SelectedIndex = tabControl1.SelectedIndex - 1;
					tabControl1.TabPages.RemoveAt(index);
					UserPrefs.tabs.WriteTabSettings();
				}
			} else if (sender == this.TabMenu_Rename) {
				((SearchTabPage)tabControl1.SelectedTab).EditText();
				UserPrefs.tabs.WriteTabSettings();
			}
		}
		/// <summary>
		/// Ignored while updates are off, so a response that is being written does not move.
		/// </summary>
		private void OnScrollBar_Scroll(object sender, ScrollEventArgs e) {
			if (allowScrollBarUpdates) {
				fhMainPanel.Top = -e.NewValue + fhMainPanelTop;
			}
		}
		private void OnStatusBar_BuilderUpdate(object sender, FHStatusBarInfo info) {
			StatusBar_Refresh(info);
		}
		private void OnIndexingMenu_BuilderUpdate(object sender, IndexingMode mode) {
			Menu_SetIndexingMode(mode);
		}
		private void ApplicationExit() {
			// Application.Exit raises Closing, whose handler would hide to the tray or exit again.
			Closing -= new CancelEventHandler(OnMainForm_Closing);
			// On the main thread, Application.Exit runs while holding the DatabaseWrapper lock, so
			// it waits for any other holder of that lock. On other threads, on unnamed threads, or
			// after an exception, it exits directly.
			try {
				if (Thread.CurrentThread.Name != null) {
					if (Thread.CurrentThread.Name == Constants.MAIN_THREAD_NAME) {
						if (FHMain.API.DBW != null) {
							DatabaseWrapper dbw = FHMain.API.DBW;
							lock (dbw) {
								Application.Exit();
							}
						} else {
							Application.Exit();
						}
					} else {
						Application.Exit();
					}
				} else {
					Application.Exit();
				}
			} catch {
				Application.Exit();
			}
		}

		/// <summary>
		/// Switches the search form between advanced and simple; tab selection uses it.
		/// </summary>
		public void SetAdvanced(bool a) {
			if (a) {
				fhMainPanel.ShowSearchAdvanced();
			} else {
				fhMainPanel.ShowSearchSimple();
			}
		}

		/// <summary>
		/// Applies and stores a view type. A repeat of the current view is ignored except on the
		/// first call. Web style goes to ShowWebView, which sets its own check marks; the list
		/// types clear all marks and then check their own item.
		/// </summary>
		public void SetViewType(ViewType v) {
			if (UserPrefs.user.View == v && firstView==false) {
				return;
			} else {
				firstView=false;
			}
			UserPrefs.user.View = v;
			switch (v) {
				case ViewType.WebStyle:
					ShowWebView();
					mainMenu_View_WebStyle.Checked = true;
					break;
				case ViewType.LargeIcon:
					ShowListView(View.LargeIcon);
					mainMenu_View_LargeIcons.Checked = true;
					break;
				case ViewType.List:
					ShowListView(View.List);
					mainMenu_View_List.Checked = true;
					break;
				case ViewType.Details:
					ShowListView(View.Details);
					mainMenu_View_Details.Checked = true;
					break;
			}
		}
		/// <summary>
		/// Data on the channel is a query string. It runs on the first tab through
		/// PerformSearch(string), so it may be a plain query, an FHSQ: query or an open: path.
		/// </summary>
		private void copyData_DataReceived(object sender, DataReceivedEventArgs e) {
			string data;
			if (e.ChannelName.Equals("MidadorSearchArgs")) {
				data = (string)e.Data;
				tabControl1.SelectedIndex = 0;
				PerformSearch(data);
			}
		}
		/// <summary>
		/// Starts the update check on a background thread when checks are enabled and one is due.
		/// The due time is the stored LastUpdate plus the chosen interval. A value that cannot be
		/// parsed counts as DateTime.MinValue, so a check is due; an interval other than Day, Week
		/// or Month turns checking off. Example: with Day and a last check at 10:00, a start at
		/// 09:00 the next day does nothing, and one at 10:00 or later checks. The time is stored
		/// when the thread starts, not when it finishes.
		/// </summary>
		private void CheckForUpdates() {
			DateTime lastUpdate;
			DateTime dt;
			Thread t;

			RegistryKey key;

			lock (Registry.CurrentUser) {
				key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);

				if (!bool.Parse((string)key.GetValue("CheckForUpdates", "False"))) {
					key.Close();
					return;
				}
				WebUpdateInterval interval = UserPrefs.user.UpdateInterval;
				try {
					lastUpdate = DateTime.Parse((string)key.GetValue("LastUpdate", "1/1/1970 12:00:00 AM"));
				}
				catch	{
					lastUpdate = DateTime.MinValue;
				}

				switch (interval) {
					case WebUpdateInterval.Day:		lastUpdate = lastUpdate.AddDays(1);		break;
					case WebUpdateInterval.Week:	lastUpdate = lastUpdate.AddDays(7);		break;
					case WebUpdateInterval.Month:	lastUpdate = lastUpdate.AddMonths(1);	break;
					default:
						key.Close();
						return;
				}
				dt = DateTime.Now;
				if (dt >= lastUpdate) {
					t = new Thread(new ThreadStart(CheckForUpdates_ThreadStart));
					t.Name = "UpdateCheck";
					// As a background thread it does not keep the process alive at exit.
					t.IsBackground = true;
					t.Start();
					key.SetValue("LastUpdate", dt.ToString());
				}
				key.Close();
			}
		}
		private void CheckForUpdates_ThreadStart() {
			new UpdateChecker(true, false);
		}
		/// <summary>
		/// Size and location are saved only when the window is not maximized, so the normal-state
		/// bounds survive a maximized session.
		/// </summary>
		private void MainForm_SaveWindowState() {
			if (WindowState == FormWindowState.Maximized) {
				UserPrefs.user.ApplicationMaximized = true;
			} else {
				UserPrefs.user.ApplicationMaximized = false;
				UserPrefs.user.ApplicationSize = this.Size;
				UserPrefs.user.ApplicationLocation = this.Location;
			}
		}
		/// <summary>
		/// Sets the results font sizes from the WvFontSize preference, fixed header and trim sizes,
		/// and the list view font from LvFontSize. The stack's bottom entry is replaced with the
		/// new base size, so fonts pushed later start from it. Example: Smaller gives 8-point small
		/// text and 7-point smaller text, since 16 and 15 are halved with integer division.
		/// </summary>
		private void MainForm_UpdateFontSize() {
			FontDetails newfont;

			switch (UserPrefs.user.WvFontSize) {
				case FHFontSize.Larger:
					fontSize = GUIConstants.FONT_SIZE_LARGER;
					fontSizeSmall = 22;
					fontSizeSmaller = 20;
					fhMainPanel.EnableLargeFont();
					linkNav.EnableLarge();
					break;
				case FHFontSize.Normal:
					fontSize = GUIConstants.FONT_SIZE_NORMAL;
					fontSizeSmall = 18;
					fontSizeSmaller = 16;
					fhMainPanel.DisableLargeFont();
					linkNav.DisableLarge();
					break;
				case FHFontSize.Smaller:
					fontSize = GUIConstants.FONT_SIZE_SMALLER;
					fontSizeSmall = 16;
					fontSizeSmaller = 15;
					fhMainPanel.DisableLargeFont();
					linkNav.DisableLarge();
					break;
			}

			fontSizeHeader = 18;

			fontSizeTrimHeader = 2;
			fontSizeTrim = 6;
			
			switch (UserPrefs.user.LvFontSize) {
				case FHFontSize.Larger:	lvFontSize = 22;		break;
				case FHFontSize.Normal:	lvFontSize = 18;		break;
				case FHFontSize.Smaller:	lvFontSize = 14;	break;
			}
			fhMainPanel.listView1.Font = new Font(fhMainPanel.listView1.Font.Name, lvFontSize / 2);

			newfont = new FontDetails(fontSize);
			if (fontStack.Count > 0) {
				fontStack.Pop();
			}
			fontStack.Push(newfont);
		}
		/// <summary>
		/// Changes the font sizes of results already on screen without running the search again.
		/// OldSize selects the \fs values the text was written with; these are replaced by the
		/// current fontSize and fontSizeSmall. Afterwards the panel is pulled back if it is
		/// scrolled past the new limit, and the list view font is rebuilt.
		/// </summary>
		private void MainForm_UpdateResultsFontSize(FHFontSize OldSize) {
			int OldNormal = 0;
			int OldSmall = 0;

			switch (OldSize) {
				case FHFontSize.Larger:
					OldNormal = GUIConstants.FONT_SIZE_LARGER;
					OldSmall = 22;
					break;
				case FHFontSize.Normal:
					OldNormal = GUIConstants.FONT_SIZE_NORMAL;
					OldSmall = 18;
					break;
				case FHFontSize.Smaller:
					OldNormal = GUIConstants.FONT_SIZE_SMALLER;
					OldSmall = 16;
					break;
			}

			// Both sizes are rewritten in one pass, so a size written by one rewrite is not rewritten
			// again by the other (Normal to Smaller turns \fs20 into \fs18 and \fs18 into \fs16).
			fhMainPanel.rtfArea.Rtf = Regex.Replace(fhMainPanel.rtfArea.Rtf, @"\\fs(" + OldNormal + "|" + OldSmall + ")", m => @"\fs" + (m.Groups[1].Value == OldNormal.ToString() ? fontSize : fontSizeSmall));

			if (fhMainPanelTop - fhMainPanel.Top > keyboardScrollMax) {
				fhMainPanel.Top = this.DisplayRectangle.Height - statusBar.Height - fhMainPanel.Height;
				scrollBar.Value = keyboardScrollMax;
			}
			fhMainPanel.listView1.Font = new Font(fhMainPanel.listView1.Font.Name, lvFontSize / 2);
		}
		/// <summary>
		/// Cleans the text, then keeps at most the first four words. Each loop step finds the next
		/// space after the previous one, starting from index 1. For "a b c d e", the spaces at 1,
		/// 3, 5 and 7 are found and the text is cut at 7, giving "a b c d". With fewer than four
		/// spaces the search returns -1, the loop breaks and the whole text is kept.
		/// </summary>
		public static string cleanupSelectedText(string text) {
			string mystring = PerformSearch_CleanupText(text);
			int i = 0;
			for (int count = 0; count < 4; count++) {
				i = mystring.IndexOf(" ", i + 1);
				if (i <= 0) {
					break;
				}
			}
			if (i > 0) {
				mystring = mystring.Substring(0, i);
			}
			return mystring;
		}
		/// <summary>
		/// Trims spaces and tabs at both ends and collapses each inner run to one space. It then
		/// deletes every character except word characters, hyphen, dot, double quote, space,
		/// backslash, slash, colon, #, @, = and +. Example: "  foo\t\tbar!  " becomes "foo bar".
		/// Line breaks are deleted rather than turned into spaces, so "a\nb" becomes "ab".
		/// </summary>
		public static string PerformSearch_CleanupText(string CleanThis) {
			CleanThis = Regex.Replace(CleanThis, @"^[ \t]+", "");
			CleanThis = Regex.Replace(CleanThis, @"[ \t]+$", "");
			CleanThis = Regex.Replace(CleanThis, @"[ \t]+", " ");
			CleanThis = Regex.Replace(CleanThis, @"[^\w\-\."" \\\/:#\@=+]", "");
			return CleanThis;
		}
		/// <summary>
		/// Parses a request such as "search-1-20?all=foo&amp;any=bar" back into SearchArgs.
		/// Splitting on '-' and '?' gives "search", "1", "20" and the query; the query is split on
		/// '&amp;' and each part on '='. Values after a known key are joined with spaces, so
		/// "name=a=b" gives "a b". Unknown keys are ignored and every field is trimmed. With fewer
		/// than two request elements, all fields stay empty and the page numbers are not set.
		/// </summary>
		public Midador.SearchArgs PerformSearch_ConvertSearchArgs(string[] SearchArgs) {
			Midador.SearchArgs newSearchArgs = new Midador.SearchArgs();
			
			newSearchArgs.AdvancedAll = "";
			newSearchArgs.AdvancedAny = "";
			newSearchArgs.AdvancedFilename = "";
			newSearchArgs.AdvancedFilenameMode = "";
			newSearchArgs.AdvancedModified = "";
			newSearchArgs.AdvancedPhrase = "";
			newSearchArgs.AdvancedWithout = "";
			newSearchArgs.AdvancedItems = "";
			newSearchArgs.SimpleQuery = "";

			if (SearchArgs.Length < 2) {
				return newSearchArgs;
			}
			Regex ands = new Regex("&");
			Regex dashOrQuest = new Regex("[-?]");
			Regex equal = new Regex("=");
			string[] nums;
			string[] tmp;
			string[] tmp2;
			int i, j;
			nums = dashOrQuest.Split(SearchArgs[1]);
			newSearchArgs.SearchStart = int.Parse(nums[1]);
			newSearchArgs.SearchEnd = int.Parse(nums[2]);
			tmp = ands.Split(nums[3]);
			for (i = 0; i < tmp.Length; i++) {
				tmp2 = equal.Split(tmp[i]);
				if (tmp2[0] == "all") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedAll = newSearchArgs.AdvancedAll + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "any") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedAny = newSearchArgs.AdvancedAny + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "name") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedFilename = newSearchArgs.AdvancedFilename + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "fm") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedFilenameMode = newSearchArgs.AdvancedFilenameMode + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "date") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedModified = newSearchArgs.AdvancedModified + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "phrase") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedPhrase = newSearchArgs.AdvancedPhrase + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "none") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedWithout = newSearchArgs.AdvancedWithout + tmp2[j] + " ";
					}
				} else if (tmp2[0] == "items") {
					for (j = 1; j < tmp2.Length; j++) {
						newSearchArgs.AdvancedItems = newSearchArgs.AdvancedItems + tmp2[j] + " ";
					}
				}
			}
			newSearchArgs.AdvancedAll = newSearchArgs.AdvancedAll.Trim();
			newSearchArgs.AdvancedAny = newSearchArgs.AdvancedAny.Trim();
			newSearchArgs.AdvancedFilename = newSearchArgs.AdvancedFilename.Trim();
			newSearchArgs.AdvancedFilenameMode = newSearchArgs.AdvancedFilenameMode.Trim();
			newSearchArgs.AdvancedModified = newSearchArgs.AdvancedModified.Trim();
			newSearchArgs.AdvancedPhrase = newSearchArgs.AdvancedPhrase.Trim();
			newSearchArgs.AdvancedWithout = newSearchArgs.AdvancedWithout.Trim();
			newSearchArgs.AdvancedItems = newSearchArgs.AdvancedItems.Trim();
			return newSearchArgs;
		}
		private int PerformSearch_GetExtractSize() {
			return UserPrefs.user.DefaultExtractSize;
		}
		/// <summary>
		/// Stores the preference and turns tips on for the status bar and the active linkNav. The
		/// other navigators keep the setting they were created with.
		/// </summary>
		public void ToolTips_Enable() {
			UserPrefs.user.ToolTipsEnabled = true;
			statusBar.ToolTipsEnabled = true;
			linkNav.ToolTipsEnabled = true;
		}
		private void ToolTips_Disable() {
			if (Constants.DEFAULT_DEPTH > 11) {
				UserPrefs.user.ToolTipsEnabled = false;
				statusBar.ToolTipsEnabled = false;
				linkNav.ToolTipsEnabled = false;
			} else {
				UserPrefs.user.ToolTipsEnabled = true;
				statusBar.ToolTipsEnabled = true;
				linkNav.ToolTipsEnabled = true;
			}
		}
		/// <summary>
		/// Web view only. When the panel is taller than the form minus the status bar and tab
		/// strip, the bar is shown and the panel narrowed by its width. Otherwise the bar is
		/// hidden, the panel returns to fhMainPanelTop and gets its full width back.
		/// </summary>
		private void ScrollBar_Display() {
			int xTop;

			if (!allowScrollBarUpdates) {
				return;
			}

			if (!UserPrefs.user.WebView) {
				return;
			}
			if (tabControl1.Visible) {
				xTop = tabControl1.Height;
			} else {
				xTop = 0;
			}
			if (fhMainPanel.Height > this.Height - statusBar.Height  - xTop ) {
				scrollBar.Visible = true;
				fhMainPanel.Width = this.Width - scrollBar.Width;
			} else {
				scrollBar.Visible = false;
				fhMainPanel.Top = fhMainPanelTop;
				scrollBar.Value = scrollBar.Minimum;
				fhMainPanel.Width = this.Width;
			}
		}
		/// <summary>
		/// Computes the scroll range. Example: a 2000-pixel panel, a 600-pixel display area, a
		/// 36-pixel status bar and a 24-pixel tab strip give a visible height of 540 and an
		/// overflow of 1460. Maximum starts as the overflow and LargeChange as the visible height.
		/// Maximum then grows by LargeChange to 2000, so a full thumb drag reaches Value 1461,
		/// which becomes keyboardScrollMax. When nothing overflows, Maximum starts at 100.
		/// </summary>
		private void ScrollBar_SetValues() {
			Rectangle r;
			int xTop;

			if (!allowScrollBarUpdates) {
				return;
			}
			// The bar is kept in front of the panel; the tab strip is brought to the front only in
			// web view.
			scrollBar.BringToFront();
			scrollBar.Minimum = 0;
			
			if (WebView) {
					tabControl1.BringToFront();
			} else {
					tabControl1.SendToBack();
			}

			if (tabControl1.Visible) {
				xTop = tabControl1.Height;
			} else {
				xTop = 0;
			}
			if (fhMainPanel.Height - ( this.DisplayRectangle.Height - statusBar.Height  - xTop ) > scrollBar.Minimum) {
				scrollBar.Maximum = fhMainPanel.Height - (this.DisplayRectangle.Height - statusBar.Height  - xTop );
			} else {
				scrollBar.Maximum = 100;
			}

			scrollBar.SmallChange = GUIConstants.SCROLLBAR_SMALLCHANGE;
			r = this.DisplayRectangle;
			// If the display area is 10 pixels or less taller than the status bar, the method
			// stops and the old LargeChange and limit stay.
			if (r.Height - statusBar.Height > 10) {
				scrollBar.LargeChange = this.DisplayRectangle.Height - statusBar.Height  - xTop ;
			} else {
				return;
			}

			// A page larger than three quarters of the range is cut to the whole range, e.g.
			// LargeChange 540 against a Maximum of 600.
			if (((double)scrollBar.LargeChange / (double)scrollBar.Maximum) > .75) {
				scrollBar.LargeChange = scrollBar.Maximum;
			}

			scrollBar.Maximum = scrollBar.Maximum + scrollBar.LargeChange;
			keyboardScrollMax = scrollBar.Maximum - scrollBar.LargeChange + 1;
		}
		/// <summary>
		/// Called after every history move or addition so that the panel's Back and Forward buttons
		/// match the history.
		/// </summary>
		private void History_UpdateButtons() {
			History_ToggleBackButton(history.HasBack());
			History_ToggleForwardButton(history.HasForward());
		}
		private void History_ToggleBackButton(bool Enable) {
			fhMainPanel.BackEnabled = Enable;
		}
		private void History_ToggleForwardButton(bool Enable) {
			fhMainPanel.FwdEnabled = Enable;
		}
		/// <summary>
		/// Shows the print dialog on the UI thread and prints on a background thread, so a long job
		/// does not hold up the window. A Win32Exception from the dialog is ignored.
		/// </summary>
		private void Print() {
			Thread t;
			try {
				if (printDialog.ShowDialog() == DialogResult.OK) {
					t = new Thread(new ThreadStart(Print_Start));
					t.Name = "Print";
					t.IsBackground = true;
					t.Start();
				}
			} catch (NullReferenceException) {
				MessageBox.Show("There was an error contacting the selected printer. (E1)", "Printer Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} catch (Win32Exception) {
			}
		}
		/// <summary>
		/// Creates the off-screen rich text box that the print handlers fill and measure.
		/// PrintDocument.Print raises BeginPrint, PrintPage for each page, and EndPrint before the
		/// box is disposed.
		/// </summary>
		private void Print_Start() {
			try {
				printRTB = new FHRichTextBox();
				printDocument.Print();
				printRTB.Dispose();
			} catch (NullReferenceException) {
				MessageBox.Show("There was an error contacting the selected printer. (E2)", "Printer Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} catch (Win32Exception) {
			} catch (Exception e) {
				MessageBox.Show("A problem occurred while printing.\n" + e.Message, "Printer Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Inserts a bold "Search Terms" line before the results heading in the RTF copy. The
		/// pattern matches a line that starts with italic, a two-digit \fs size and either "Results
		/// " or "Result 1 of 1 "; the size is dropped in the replacement. Nothing is added when
		/// history has no current entry.
		/// </summary>
		private void Print_AddSearchTerms() {
			string search;
			if (!history.HasCurrent()) {
				return;
			}
			search = "\\b Search Terms: \\b0 " + printSearchQuery + "\\par ";
			printRTB.Rtf = Regex.Replace(printRTB.Rtf, @"^\\i\\fs.. Results ", search + @"\i Results ", RegexOptions.Multiline);
			printRTB.Rtf = Regex.Replace(printRTB.Rtf, @"^\\i\\fs.. Result 1 of 1 ", search + @"\i Result 1 of 1 ", RegexOptions.Multiline);
		}
		/// <summary>
		/// Starts at the first character and prints a copy of the results RTF with the search terms
		/// added, leaving the text on screen untouched.
		/// </summary>
		private void OnPrintDocument_BeginPrint(object sender, PrintEventArgs e) {
			printFirstCharOnPage = 0;
			printRTB.Rtf = string.Copy(fhMainPanel.rtfArea.Rtf);
			Print_AddSearchTerms();
		}
		/// <summary>
		/// Tells printRTB that the FormatRange sequence for this job is finished.
		/// </summary>
		private void OnPrintDocument_EndPrint(object sender, PrintEventArgs e) {
			printRTB.FormatRangeDone();
		}
		/// <summary>
		/// Reads the hard margins in hundredths of an inch, draws the logo 10 units below the top
		/// margin, centred on the printable width, and then lets printRTB lay out text from
		/// printFirstCharOnPage. FormatRange returns the first character that did not fit, and more
		/// pages are requested until that reaches TextLength. Example: with margins of 25 and 825,
		/// the logo's centre is at 400.
		/// </summary>
		private void OnPrintDocument_PrintPage(object sender, PrintPageEventArgs e) {
			Evbedex.GUI.Panels.FHHeadPanel headPanel;
			Image hdrImage;
			float fLeftMargin;
			float fTopMargin;
			float fRightMargin;
			float fBottomMargin;
			IntPtr hDC;

			fLeftMargin=0;
			fTopMargin=0;
			fRightMargin=0;
			fBottomMargin=0;
			// The device context is released before drawing through e.Graphics, which cannot be
			// used while its handle is out.
			hDC = e.Graphics.GetHdc();
			Print_GetHardMargins(hDC.ToInt32(), ref fLeftMargin, ref fTopMargin, ref fRightMargin, ref fBottomMargin);
			e.Graphics.ReleaseHdc(hDC);

			headPanel = new Evbedex.GUI.Panels.FHHeadPanel();
			hdrImage = headPanel.GetLogo();

			e.Graphics.DrawImage(hdrImage, (fRightMargin - fLeftMargin) / 2 - (hdrImage.Width / 2f), fTopMargin + 10);

			printFirstCharOnPage = printRTB.FormatRange(false, e, (int)Math.Round(fLeftMargin), (int)Math.Round(fTopMargin), printFirstCharOnPage, printRTB.TextLength);

			if (printFirstCharOnPage < printRTB.TextLength) {
				e.HasMorePages = true;
			} else {
				e.HasMorePages = false;
			}
		}
		/// <summary>
		/// Converts the printer's fixed offsets to hundredths of an inch. The printable size is
		/// read in millimetres and divided by 25.4 to get inches, and pixels per inch is the
		/// printable pixel width divided by that. Example: 4800 pixels across 203.2 mm is 600 per
		/// inch, so an offset of 150 pixels gives left 25, and an 8-inch width gives right 825.
		/// </summary>
		public void Print_GetHardMargins(int hDc, ref float left, ref float top, ref float right, ref float bottom) {
			float physicalOffsetX;
			float physicalOffsetY;
			float printableWidthPixels;
			float printableHeightPixels;
			float printableWidthInches;
			float printableHeightInches;
			float pixelsPerInchX;

			physicalOffsetX = Convert.ToSingle(GetDeviceCaps(hDc, 112));
			physicalOffsetY = Convert.ToSingle(GetDeviceCaps(hDc, 113));
			printableWidthPixels = Convert.ToSingle(GetDeviceCaps(hDc, 8));
			printableHeightPixels = Convert.ToSingle(GetDeviceCaps(hDc, 10));
			printableWidthInches = Convert.ToSingle(GetDeviceCaps(hDc, 4)) / 25.4f;
			printableHeightInches = Convert.ToSingle(GetDeviceCaps(hDc, 6)) / 25.4f;

			pixelsPerInchX = printableWidthPixels / printableWidthInches;

			left = (float)((physicalOffsetX / pixelsPerInchX) * 100.0);
			top = (float)((physicalOffsetY / pixelsPerInchX) * 100.0);

			bottom = top + (printableHeightInches * 100);
			right = left + (printableWidthInches * 100);
		}
		/// <summary>
		/// Counts occurrences of s2 in s1, including overlapping ones, because each search resumes
		/// one character after the last match: "aa" occurs twice in "aaa".
		/// </summary>
		private int CountOf(string s1, string s2) {
			int count;
			int pos;

			count = 0;
			pos = 0;
			while ((pos = s1.IndexOf(s2, pos)) >= 0) {
				count++;
				pos++;
			}

			return count;
		}
		/// <summary>
		/// Pushes a font and applies it at once. Every Begin method that pushes must be matched by
		/// an End method that pops.
		/// </summary>
		private void PushFont(FontDetails newfont) {
			fontStack.Push(newfont);
			SetFont(newfont);
		}
		/// <summary>
		/// Does nothing when only the base entry is left, so extra End calls leave the base font in
		/// place.
		/// </summary>
		private void PopFont() {
			FontDetails currfont;

			if (fontStack.Count > 1) {
				fontStack.Pop();
				currfont = (FontDetails)fontStack.Peek();
				SetFont(currfont);
			}
		}
		/// <summary>
		/// With formatting on, this sets the font for text typed next at the caret; without
		/// formatting, it sets the whole control's font. When the base font is applied while
		/// results go to the side body, the item detail and info areas take it too.
		/// </summary>
		private void SetFont(FontDetails newfont) {
			if (fontStack.Count == 1 && fhMainPanel.rtfArea == fhMainPanel.sideBodyArea) {
				fhMainPanel.itemDetailArea.Font = newfont.font;
				fhMainPanel.infoArea.Font = newfont.font;
			}
			if (newfont.font != null) {
				if (this.Formatting) {
					fhMainPanel.rtfArea.SelectionFont = newfont.font;
				} else {
					fhMainPanel.rtfArea.Font = newfont.font;
				}
			}
		}
		private void Run(string sFilename) {
			// The program the path is handed to sees it as it is, so it takes this host's separator.
			sFilename = sFilename.Replace('\\', Path.DirectorySeparatorChar);
			FileInfo fi = new FileInfo(sFilename);
			FileAttributes fa = fi.Attributes;
			bool bIsDir;
			bool bDrive;
			FileSel fs = new FileSel();

			// An attribute value of -1 is treated as a path that is not a directory.
			if (fa != (FileAttributes)(-1)) {
				bIsDir = (fa & FileAttributes.Directory) == FileAttributes.Directory;
			} else {
				bIsDir = false;
			}

			// If the drive looks offline, the drive list is rebuilt once before the final check.
			if (!FHMain.EBS.Drives.OnLine(sFilename)) {
				FHMain.EBS.Drives = new LogicalDrives();
			}
			bDrive = FHMain.EBS.Drives.OnLine(sFilename);

			if (bDrive) {
				if (fi.Exists || bIsDir) {
					try {
						if (bIsDir) {
							Open(sFilename);
						} else if (fs.IsMatch(fi.Name)) {
							Process.Start(fs.applicationPath, "\"" + sFilename + "\"");
						} else {
							Open(sFilename);
						}
					} catch (Win32Exception e) {
						FHMain.EBS.Drives = new LogicalDrives();
						bDrive = FHMain.EBS.Drives.OnLine(sFilename);
						if (bDrive) {
							new InformationForm("The file " + sFilename + " could not be opened. It is possible that there is no application on this computer associated with its file type, or the file may be corrupted.\r\n\r\nThe error message from the system was \"" + e.Message + "\"", "Unable to Open File");
						}
					}
				} else {
					FHMain.EBS.Drives = new LogicalDrives();
					bDrive = FHMain.EBS.Drives.OnLine(sFilename);
				}
			}

			if (!bDrive) {
				new InformationForm("The drive containing " + sFilename + " is not available.  The folder cannot be opened.", "Unable to Open File");
			}
		}

		/// <summary>
		/// Hands a folder, document or web address to the program the system opens it with. Mono's shell
		/// execute on Linux gives up on a path that is not a program, so there it goes to xdg-open.
		/// </summary>
		public static void Open(string sFilename) {
			if (Environment.OSVersion.Platform == PlatformID.Unix) {
				Process.Start("xdg-open", "\"" + sFilename + "\"");
			} else {
				Process.Start(sFilename);
			}
		}

		public bool Advanced {
			get {
				return fhMainPanel.AdvancedSearch;
			}
		}
		public bool WebView {
			get {
				return UserPrefs.user.WebView;
			}
		}
		public bool ListView {
			get {
				return UserPrefs.user.ListView;
			}
		}
		public int DefaultExtractSize {
			get {
				return UserPrefs.user.DefaultExtractSize;
			}
		}
		public int SelectionStart {
			get {
				return fhMainPanel.rtfArea.SelectionStart;
			}
			set {
				fhMainPanel.rtfArea.SelectionStart = value;
			}
		}
		public int SelectionLength {
			get {
				return fhMainPanel.rtfArea.SelectionLength;
			}
			set {
				fhMainPanel.rtfArea.SelectionLength = value;
			}
		}
		public void ScrollToCaret() {
			fhMainPanel.rtfArea.ScrollToCaret();
		}
		/// <summary>
		/// Web view only. Hides the results area and suspends layout while it is reshaped; Resume
		/// undoes both in reverse order.
		/// </summary>
		public void Suspend() {
			if (!UserPrefs.user.WebView) {
				return;
			}
			fhMainPanel.SuspendLayout();
			scrollBar.SuspendLayout();
			fhMainPanel.rtfArea.Visible = false;
		}
		public void Resume() {
			if (!UserPrefs.user.WebView) {
				return;
			}
			fhMainPanel.rtfArea.Visible = true;
			scrollBar.ResumeLayout();
			fhMainPanel.ResumeLayout();
		}
		public string[] GetRequest() {
			string[] args = {"",""};
			return args;
		}
		public void CloseRequest() {
		}
		/// <summary>
		/// Resets for a new response. It selects the body area and link navigator, stops scroll bar
		/// updates until WriteTrailer, clears the areas, sets tab stops and rebuilds the font stack
		/// with one base font. The tab stops are at 0.6 and 1.2 inches, which is 57 and 115 pixels
		/// at 96 DPI after truncation. With formatting on, a 1-point spacer line is written first.
		/// </summary>
		private void Clear() {
			InitializeBody();

			ScrollBar_SetAllowUpdates(false);
			fhMainPanel.rtfArea.Clear();
			fhMainPanel.headerArea.Clear();
			fhMainPanel.navigationArea.Clear();
			fhMainPanel.extractArea.Clear();

			fhMainPanel.bodyArea.SelectionTabs = new int[] {(int)(0.6 * dpiX), (int)(1.2 * dpiX)};

			fontStack.Clear();
			if (Formatting) {
				// The base font uses the normal size when formatting is on and the smaller size
				// when it is off, each halved from half-points.
				PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSize / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
			} else {
				PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeSmaller / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
			}

			needLeadingSpace = false;
			needBeginUnderline = false;

			if (!NoFormatting) {
				BeginTrimHeader();
				Linebreak(1);
				EndTrimHeader();
			}

			listViewRefreshCounter = 0;

			suppressRtf = false;
		}
		/// <summary>
		/// Routes links to bodyLinkNav in web view and in list-view info mode, and to
		/// sideBodyLinkNav otherwise. textLength restarts at 0 because link offsets count from the
		/// start of the active area.
		/// </summary>
		public void InitializeBody() {
			headerActive = false;
			fhMainPanel.InitializeBody(infoMode);
			activeRtf = RtfAreaName.Body;
			if (WebView) {
				linkNav = bodyLinkNav;
			} else {
				if (infoMode) {
					linkNav = bodyLinkNav;
				} else {
					linkNav = sideBodyLinkNav;
				}
			}
			textLength = 0;
		}
		/// <summary>
		/// Does for the header area what InitializeBody does for the body, and also writes the
		/// 1-point spacer line.
		/// </summary>
		public void InitializeHeader() {
			headerActive = true;
			fhMainPanel.InitializeHeader();
			activeRtf = RtfAreaName.Header;
			linkNav = headerLinkNav;
			textLength = 0;

			BeginTrimHeader();
			Linebreak(1);
			EndTrimHeader();
		}
		/// <summary>
		/// Switches output back to the body without resetting textLength, so later links continue
		/// the body's count.
		/// </summary>
		public void ActivateBody() {
			fhMainPanel.ActivateBody();
			activeRtf = RtfAreaName.Body;
			if (WebView) {
				linkNav = bodyLinkNav;
			} else {
				linkNav = sideBodyLinkNav;
			}
		}
		public void ActivateHeader() {
			headerActive = true;
			fhMainPanel.ActivateHeader();
			activeRtf = RtfAreaName.Header;
			linkNav = headerLinkNav;
		}
		/// <summary>
		/// List view only. Output moves to the navigation area and its character count restarts.
		/// </summary>
		public void ActivateNavigation() {
			if (WebView) {
				return;
			}
			fhMainPanel.ActivateNavigation();
			activeRtf = RtfAreaName.Navigation;
			linkNav = navigationLinkNav;
			textLength = 0;
		}
		/// <summary>
		/// List view only. The extract area and its links are cleared before anything is written.
		/// </summary>
		public void ActivateExtract() {
			if (WebView) {
				return;
			}
			fhMainPanel.ActivateExtract();
			activeRtf = RtfAreaName.Extract;
			fhMainPanel.extractArea.Clear();
			linkNav = extractLinkNav;
			linkNav.ClearLinks();
			textLength = 0;
		}
		public void ActivateInfo() {
			if (WebView) {
				return;
			}
			fhMainPanel.ActivateInfo();
			activeRtf = RtfAreaName.Info;
			fhMainPanel.infoArea.Clear();
			linkNav = infoLinkNav;
			linkNav.ClearLinks();
			textLength = 0;
		}
		/// <summary>
		/// Prepares the panels for a response. In list view, info mode saves the splitter position
		/// and tab, hides the header, list, splitter, navigation and extract areas, and lets the
		/// body fill the panel. Leaving info mode reverses this, restoring the splitter only on the
		/// same tab and only if the saved position is above 0. Clear then runs, and a text/html
		/// response clears the links of all six navigators.
		/// </summary>
		public void WriteResponseHeader(string app, bool info_mode) {
			infoMode = info_mode;

			if (ListView) {
				if (infoMode) {
					fhMainPanel.headerArea.Hide();
					fhMainPanel.listView1.Hide();
					infoModeSaveSplitter1 = fhMainPanel.splitter1.SplitPosition;
					infoModeSaveTab = tabControl1.SelectedIndex;
					
					fhMainPanel.splitter1.Hide();
					fhMainPanel.navigationArea.Hide();
					fhMainPanel.extractArea.Hide();
					fhMainPanel.panel5.Height = fhMainPanel.panel4.Height;
					fhMainPanel.bodyArea.Dock = DockStyle.Fill;
					fhMainPanel.bodyArea.Show();
					fhMainPanel.bodyArea.ScrollBars = RichTextBoxScrollBars.None;
				} else {
					scrollBar.Hide();
					fhMainPanel.bodyArea.ScrollBars = RichTextBoxScrollBars.None;
					fhMainPanel.bodyArea.Text = "";
					fhMainPanel.bodyArea.Height = 0;
					fhMainPanel.bodyArea.Hide();
					fhMainPanel.bodyArea.Dock = DockStyle.Top;
					fhMainPanel.extractArea.Show();
					fhMainPanel.navigationArea.Show();
					fhMainPanel.splitter1.Show();
					fhMainPanel.listView1.Show();
					fhMainPanel.headerArea.Show();
					
					if (infoModeSaveTab == tabControl1.SelectedIndex) {
						if (infoModeSaveSplitter1 > 0) {
							fhMainPanel.splitter1.SplitPosition = infoModeSaveSplitter1;
						}
					}
					infoModeSaveTab = -1;
					infoModeSaveSplitter1 = -1;
				}
			} else {
				fhMainPanel.bodyArea.ScrollBars = RichTextBoxScrollBars.None;
			}
			Clear();

			if (app.StartsWith("text/html")) {
				headerLinkNav.ClearLinks();
				bodyLinkNav.ClearLinks();
				sideBodyLinkNav.ClearLinks();
				infoLinkNav.ClearLinks();
				navigationLinkNav.ClearLinks();
				extractLinkNav.ClearLinks();
			}
		}
		/// <summary>
		/// Ends a response: a final line break is written, then scroll updates are allowed again,
		/// which recomputes the limits for the full text.
		/// </summary>
		public void WriteTrailer() {
			Linebreak();
			ScrollBar_SetAllowUpdates(true);
			needLeadingSpace = false;
		}
		/// <summary>
		/// In list view this enables the navigation tools. In info mode the body is scrolled to its
		/// start and given a vertical scroll bar; otherwise the side body is tidied if the results
		/// went there.
		/// </summary>
		public void WriteResponseTrailer() {
			WriteTrailer();
			if (ListView) {
				navigationLinkNav.EnableTools(0);

				if (infoMode) {
					SelectionLength = 0;
					SelectionStart = 0;
					fhMainPanel.bodyArea.ScrollBars = RichTextBoxScrollBars.Vertical;
					ScrollToCaret();
				} else {
					if (fhMainPanel.rtfArea == fhMainPanel.sideBodyArea) {
						fhMainPanel.CleanupSideBody();
					}
				}
			}
		}
		public void Indent(double inches) {
		}
		/// <summary>
		/// Writes spaces until the caret has moved the number of pixels PixelsToLogo asks for, or
		/// has wrapped to another line. Example: for 40 pixels with 4-pixel spaces, ten spaces are
		/// written. Nothing is written when 0 pixels are needed.
		/// </summary>
		public void SetLogoPosition() {
			Point startPos;
			Point nowPos;
			int charCount;
			int pixelsNeeded;

			startPos = fhMainPanel.rtfArea.GetPositionFromCharIndex(fhMainPanel.rtfArea.SelectionStart);
			pixelsNeeded = fhMainPanel.rtfArea.PixelsToLogo();

			if (pixelsNeeded == 0) {
				return;
			}

			nowPos = new Point(startPos.X, startPos.Y);
			charCount = 0;
			while (nowPos.X - startPos.X < pixelsNeeded && startPos.Y == nowPos.Y) {
				Write(" ");
				nowPos = fhMainPanel.rtfArea.GetPositionFromCharIndex(fhMainPanel.rtfArea.SelectionStart);
				charCount++;
			}
		}
		/// <summary>
		/// Setting it to true writes "Refining ..." into the header, resizes the header and returns
		/// output to the body; setting it to false only stores the flag.
		/// </summary>
		public bool RefineMode {
			get {
				return refineMode;
			}
			set {
				refineMode = value;
				if (refineMode) {
					ActivateHeader();
					Linebreak();
					WriteLine("Refining ...");
					AdjustHeaderHeight();
					ActivateBody();
				}
			}
		}
		public bool Formatting {
			get {
				return (!fhMainPanel.rtfArea.NoFormatting);
			}
		}
		public bool NoFormatting {
			get {
				return fhMainPanel.rtfArea.NoFormatting;
			}
		}
		private void AdjustHeaderHeight() {
			fhMainPanel.AdjustHeaderHeight();
		}
		public void Write(string s) {
			if (suppressRtf) {
				return;
			}
			Write(s, false, 0);
		}
		public void WriteLine(string s) {
			if (suppressRtf) {
				return;
			}
			Write(s, false, 0);
			Linebreak();
		}
		/// <summary>
		/// Inserts text at the caret by replacing the empty selection, turning ReadOnly off only
		/// for the insert. A pending indent writes two spaces first, and a deferred link underline
		/// starts after them. textLength grows by the text's length minus adjust, so writing "abc"
		/// with adjust 1 adds 2. The shorter Write and WriteLine overloads call this with adjust 0.
		/// </summary>
		public void Write(string s, bool allow_rtf, int adjust) {
			if (suppressRtf) {
				return;
			}
			fhMainPanel.rtfArea.ReadOnly = false;
			if (needLeadingSpace) {
				fhMainPanel.rtfArea.SelectedText = "  ";
				textLength += 2;
				if (needBeginUnderline) {
					BeginUnderline();
					needBeginUnderline = false;
				}
				needLeadingSpace = false;
			}
			fhMainPanel.rtfArea.SelectedText = s;
			fhMainPanel.rtfArea.ReadOnly = true;
			textLength += s.Length - adjust;
		}
		public void VerticalSpace() {
			if (suppressRtf) {
				return;
			}
			Linebreak();
		}
		/// <summary>
		/// Writes a newline, resets the paragraph indent and counts one character. With formatting
		/// on, the next Write starts with the two-space indent.
		/// </summary>
		public void Linebreak() {
			if (suppressRtf) {
				return;
			}
			fhMainPanel.rtfArea.ReadOnly = false;
			fhMainPanel.rtfArea.SelectedText = "\n";
			fhMainPanel.rtfArea.SelectionIndent = 0;
			fhMainPanel.rtfArea.ReadOnly = true;
			textLength++;
			if (Formatting) {
				needLeadingSpace = true;
			}
		}
		/// <summary>
		/// Writes num line breaks; a value of 0 or less writes none.
		/// </summary>
		public void Linebreak(int num) {
			if (suppressRtf) {
				return;
			}
			for (int i = 0; i < num; i++) {
				if (i == 0) {
					Linebreak();
				} else {
					VerticalSpace();
				}
			}
		}
		/// <summary>
		/// Maps the application's color names to RGB values. White and any unlisted value give
		/// white.
		/// </summary>
		private System.Drawing.Color GetColor(Evbedex.GUI.Color c) {
			switch (c) {
				case Evbedex.GUI.Color.Green:
					return System.Drawing.Color.FromArgb(0, 150, 0);
				case Evbedex.GUI.Color.Blue:
					return System.Drawing.Color.FromArgb(0, 0, 255);
				case Evbedex.GUI.Color.MediumBlue:
					return System.Drawing.Color.MediumBlue;
				case Evbedex.GUI.Color.Red:
					return System.Drawing.Color.FromArgb(255, 0, 0);
				case Evbedex.GUI.Color.Black:
					return System.Drawing.Color.FromArgb(0, 0, 0);
				case Evbedex.GUI.Color.White:
				default:
					return System.Drawing.Color.FromArgb(255, 255, 255);
			}
		}
		public void BeginRightJust() {
			if (NoFormatting) {
				return;
			}
			rightJustStart = fhMainPanel.rtfArea.SelectionStart;
		}
		/// <summary>
		/// Selects from the saved start up to the caret, right-aligns those paragraphs and puts the
		/// caret back. Example: with the start at 100 and the caret at 130, characters 100 to 129
		/// are selected.
		/// </summary>
		public void EndRightJust() {
			int caret;

			if (NoFormatting) {
				return;
			}
			caret = fhMainPanel.rtfArea.SelectionStart;
			fhMainPanel.rtfArea.SelectionLength = fhMainPanel.rtfArea.SelectionStart - rightJustStart;
			fhMainPanel.rtfArea.SelectionStart = rightJustStart;
			fhMainPanel.rtfArea.SelectionAlignment = HorizontalAlignment.Right;
			fhMainPanel.rtfArea.SelectionLength = 0;
			fhMainPanel.rtfArea.SelectionStart = caret;
		}
		/// <summary>
		/// A quarter inch, which is 24 pixels at 96 DPI.
		/// </summary>
		public void BeginHanging() {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.SelectionHangingIndent = (int)(dpiX * .25);
		}
		public void EndHanging() {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.SelectionHangingIndent = 0;
		}
		/// <summary>
		/// Changes the background of the whole results area, not only the text that follows.
		/// </summary>
		public void BeginHighlight() {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.BackColor = GetColor(Evbedex.GUI.Color.MediumBlue);
		}
		public void EndHighlight() {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.BackColor = GetColor(Evbedex.GUI.Color.White);
		}
		/// <summary>
		/// Clears the stack so that the monospace font becomes the new base, which PopFont cannot
		/// go below. The bold push and pop that follow apply it again through SetFont. Other font
		/// families are ignored.
		/// </summary>
		public void BeginFont(Evbedex.GUI.FontFamily f) {
			if (NoFormatting) {
				return;
			}
			if (f == Evbedex.GUI.FontFamily.Courier) {
				fontStack.Clear();
				PushFont(new FontDetails(new Font(System.Drawing.FontFamily.GenericMonospace, fontSize / 2, FontStyle.Regular)));
				BeginBold();
				EndBold();
			}
		}
		/// <summary>
		/// Changes only the color. EndFont resets to black rather than to a saved color.
		/// </summary>
		public void BeginFont(Evbedex.GUI.Color c) {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.SelectionColor = GetColor(c);
		}
		public void EndFont() {
			if (NoFormatting) {
				return;
			}
			fhMainPanel.rtfArea.SelectionColor = GetColor(Evbedex.GUI.Color.Black);
		}
		/// <summary>
		/// Italic replaces the current style instead of adding to it, unlike BeginBold and
		/// BeginUnderline.
		/// </summary>
		public void BeginEm() {
			if (NoFormatting) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fhMainPanel.rtfArea.SelectionFont.Size, FontStyle.Italic)));
		}
		public void EndEm() {
			if (NoFormatting) {
				return;
			}
			PopFont();
		}
		/// <summary>
		/// Bolds and colors a range that has already been written, then moves the caret to its end
		/// and resets the typing font to regular black so later text is not highlighted. Example:
		/// sel_start 10 with sel_len 5 marks characters 10 to 14 and leaves the caret at 15.
		/// </summary>
		public void Hilite(int sel_start, int sel_len) {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			fhMainPanel.rtfArea.SelectionStart = sel_start;
			fhMainPanel.rtfArea.SelectionLength = sel_len;
			fhMainPanel.rtfArea.SelectionFont = new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fhMainPanel.rtfArea.SelectionFont.Size, FontStyle.Bold);
			fhMainPanel.rtfArea.SelectionColor = System.Drawing.Color.MediumBlue;
			fhMainPanel.rtfArea.SelectionStart = sel_start + sel_len;
			fhMainPanel.rtfArea.SelectionLength = 0;
			fhMainPanel.rtfArea.SelectionFont = new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fhMainPanel.rtfArea.SelectionFont.Size, FontStyle.Regular);
			fhMainPanel.rtfArea.SelectionColor = System.Drawing.Color.Black;
		}
		/// <summary>
		/// Applies bold through the font stack and a medium blue color; EndHilite pops the bold and
		/// sets the color back to black.
		/// </summary>
		public void BeginHilite() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			BeginBold();
			fhMainPanel.rtfArea.SelectionColor = System.Drawing.Color.MediumBlue;
		}
		public void EndHilite() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			EndBold();
			fhMainPanel.rtfArea.SelectionColor = System.Drawing.Color.Black;
		}
		/// <summary>
		/// Adds bold to the current style at the current size, so bold nested inside italic or
		/// underline keeps them.
		/// </summary>
		public void BeginBold() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fhMainPanel.rtfArea.SelectionFont.Size, fhMainPanel.rtfArea.SelectionFont.Style | FontStyle.Bold)));
		}
		public void EndBold() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginUnderline() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fhMainPanel.rtfArea.SelectionFont.Size, fhMainPanel.rtfArea.SelectionFont.Style | FontStyle.Underline)));
		}
		public void EndUnderline() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		/// <summary>
		/// Size changes keep the current family and style. BeginSmall, BeginMedium, BeginSmaller,
		/// BeginTrim, BeginHeaderFont and BeginTrimHeader differ only in which half-point size they
		/// use, and each is undone by its End method.
		/// </summary>
		public void BeginSmall() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeSmall / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndSmall() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginMedium() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSize / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndMedium() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginSmaller() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeSmaller / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndSmaller() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginTrim() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			// fontSizeTrim of 6 gives a 3-point font.
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeTrim / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndTrim() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginHeaderFont() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeHeader / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndHeaderFont() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginTrimHeader() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			// fontSizeTrimHeader of 2 gives a 1-point font, which is used for the spacer line at
			// the top of the body and header.
			PushFont(new FontDetails(new Font(fhMainPanel.rtfArea.SelectionFont.FontFamily, fontSizeTrimHeader / 2, fhMainPanel.rtfArea.SelectionFont.Style)));
		}
		public void EndTrimHeader() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			PopFont();
		}
		public void BeginTable() {
			if (NoFormatting) {
				return;
			}
		}
		/// <summary>
		/// Clears the hanging indent that BeginTableRow set.
		/// </summary>
		public void EndTable() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}

			fhMainPanel.rtfArea.SelectionHangingIndent = 0;
		}
		public void BeginTableRow() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}
			// Wrapped lines of the row hang by 0.65 inch, which is 62 pixels at 96 DPI after
			// truncation.
			fhMainPanel.rtfArea.SelectionHangingIndent = (int)(.65 * dpiX);
		}
		public void EndTableRow() {
			if (NoFormatting) {
				return;
			}
		}
		public void BeginTableCell() {
			if (NoFormatting) {
				return;
			}
		}
		/// <summary>
		/// Each cell ends with a tab, which moves to the next tab stop set by Clear, and the tab
		/// counts as one character.
		/// </summary>
		public void EndTableCell() {
			if (NoFormatting) {
				return;
			}
			if (suppressRtf) {
				return;
			}

			fhMainPanel.rtfArea.ReadOnly = false;
			fhMainPanel.rtfArea.SelectedText = "\t";
			fhMainPanel.rtfArea.ReadOnly = true;
			textLength++;
		}
		/// <summary>
		/// Registers a link at the current text offset, or two characters later if the two-space
		/// indent is still pending. Link types that open something are underlined; when an indent
		/// is pending, the underline waits until after it.
		/// </summary>
		public void BeginLink(string l, Evbedex.GUI.LinkType t) {
			Hyperlink tmpLink;
			if (suppressRtf) {
				return;
			}
			if (needLeadingSpace) {
				tmpLink = linkNav.AddLink(textLength + 2, l, t);
			} else {
				tmpLink = linkNav.AddLink(textLength, l, t);
			}
			if (tmpLink.Type == LinkType.Cmd || tmpLink.Type == LinkType.Html || tmpLink.Type == LinkType.Open || tmpLink.Type == LinkType.Callback || tmpLink.Type == LinkType.OMail || tmpLink.Type == LinkType.OMailAttachment || tmpLink.Type == LinkType.OArchiveItem) {
				if (needLeadingSpace) {
					needBeginUnderline = true;
				} else {
					BeginUnderline();
				}
			}
		}
		/// <summary>
		/// Closes the link at the current offset and pops one font through EndUnderline.
		/// </summary>
		public void EndLink() {
			if (suppressRtf) {
				return;
			}
			linkNav.EndLink(textLength);
			EndUnderline();
		}
		public void DisplayFile(string path) {
			Run(path);
		}
		/// <summary>
		/// In list view, the text of result items is not written; each item's fields go into the lv
		/// values instead.
		/// </summary>
		public void BeginResults() {
			if (ListView) {
				suppressRtf = true;
			}
		}
		/// <summary>
		/// Selects the first list item if there is one, in either view.
		/// </summary>
		public void EndResults() {
			if (ListView) {
				fhMainPanel.listView1.Refresh();
			}
			if (fhMainPanel.listView1.Items.Count > 0) {
				fhMainPanel.listView1.Items[0].Selected = true;
			}
		}
		/// <summary>
		/// In list view, output and links go to the navigation area until EndNavigation, which
		/// suppresses text again and returns to the body. The extract and info pairs work the same
		/// way.
		/// </summary>
		public void BeginNavigation() {
			if (WebView) {
				return;
			}
			suppressRtf = false;
			ActivateNavigation();
		}
		public void EndNavigation() {
			if (WebView) {
				return;
			}
			suppressRtf = true;
			ActivateBody();
		}
		public void BeginExtract() {
			if (WebView) {
				return;
			}
			suppressRtf = false;
			ActivateExtract();
		}
		public void EndExtract() {
			if (WebView) {
				return;
			}
			suppressRtf = true;
			ActivateBody();
		}
		public void BeginInfo() {
			if (WebView) {
				return;
			}
			suppressRtf = false;
			ActivateInfo();
		}
		public void EndInfo() {
			if (WebView) {
				return;
			}
			// The info area's caret is also moved back to its start.
			fhMainPanel.infoArea.SelectionStart = 0;
			suppressRtf = true;
			ActivateBody();
		}
		public void BeginItem() {
			if (ListView) {
				lvRank = "";
				lvScore = "";
				lvTitle = "";
				lvFileName = "";
				lvFolderName = "";
				lvType = "";
				lvSize = "";
				lvDate = "";
				lvMailID = "";
			}
		}
		/// <summary>
		/// Builds the list row with the file name first, followed by rank, score, title, folder,
		/// type, size and date. Folders, mail and attachments get fixed icons; other items get an
		/// icon chosen from the file name. The mail id is kept in Tag.
		/// </summary>
		public void EndItem() {
			if (ListView) {
				lvItem = new ListViewItem(lvFileName);
				lvItem.SubItems.Add(lvRank);
				lvItem.SubItems.Add(lvScore);
				lvItem.SubItems.Add(lvTitle);
				lvItem.SubItems.Add(lvFolderName);
				lvItem.SubItems.Add(lvType);
				lvItem.SubItems.Add(lvSize);
				lvItem.SubItems.Add(lvDate);

				if (lvType == "folder") {
					lvItem.ImageIndex = fhMainPanel.GetImageIndex("folder");
				} else if (lvType == "mail") {
					lvItem.ImageIndex = fhMainPanel.GetImageIndex("eml");
				} else if (lvType == "attachment") {
					lvItem.ImageIndex = fhMainPanel.GetImageIndex("attachment");
				} else {
					lvItem.ImageIndex = fhMainPanel.GetImageIndex(lvFileName);
				}
				lvItem.Tag = lvMailID;
				
				fhMainPanel.listView1.Items.Add(lvItem);
				
				// The counter is compared before it is incremented, so the first redraw happens on
				// the 52nd item and then every 52 items after that.
				if (listViewRefreshCounter++ > 50) {  //redraw every 50 or so items so a long result list shows up progressively
					listViewRefreshCounter = 0;
					fhMainPanel.listView1.Refresh();
				}
			}
		}
		public void WriteTitle(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvTitle = s;
			}
		}
		public void WriteRank(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvRank = s;
			}
		}
		public void WriteScore(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvScore = s;
			}
		}
		/// <summary>
		/// A null name is shown as placeholder text instead.
		/// </summary>
		public void WriteFileName(string s) {
			string fileName;
			if (s == null) {
				fileName = "[error occurred]";
			} else {
				fileName = s;
			}
			if (WebView) {
				Write(fileName);
			} else {
				lvFileName = fileName;
			}
		}
		public void WriteFolderName(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvFolderName = s;
			}
		}
		/// <summary>
		/// The type only feeds the list view's type column and icon choice; web view writes nothing
		/// for it.
		/// </summary>
		public void WriteType(string s) {
			if (WebView) {
				//nuthin'
			} else {
				lvType = s;
			}
		}
		public void WriteSize(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvSize = s;
			}
		}
		public void WriteDate(string s) {
			if (WebView) {
				Write(s);
			} else {
				lvDate = s;
			}
		}
		/// <summary>
		/// Stored in both views; only EndItem reads it, and only in list view.
		/// </summary>
		public void SetMailID(string s) {
			lvMailID = s;
		}

		/// <summary>
		/// Saves the current query to a .fhs file. The name is normalized: "q.fhs" is kept, "q."
		/// becomes "q.fhs" and "q" becomes "q.fhs". An existing file is replaced only after
		/// confirmation. The file holds one line, "FHSQ:" followed by the query with everything up
		/// to the first '?' removed, which PerformSearch(string) reads back through an "open:"
		/// path. Write errors are ignored.
		/// </summary>
		public void ShowSaveQuery(string query) {
			bool bSave;
			string path = "";
			OpenFileDialog saveFileDialog = new OpenFileDialog();
			ClearStreamWriter sw;
			
			saveFileDialog.Filter = "Midador Search files (*.fhs)|*.fhs";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.CheckFileExists = false;
			
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				if (Regex.IsMatch(saveFileDialog.FileName, @"\.fhs$")) {
					path = saveFileDialog.FileName;
				} else if (Regex.IsMatch(saveFileDialog.FileName, @"\.$")) {
					path = saveFileDialog.FileName + "fhs";
				} else {
					path = saveFileDialog.FileName + ".fhs";
				}
				
				if (File.Exists(path)) {
					if (MessageBox.Show("The file " + path + " already exists.\nDo you wish to replace it?", "Midador Search: File Exists", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK) {
						bSave = true;
					} else {
						bSave = false;
					}
				} else {
					bSave = true;
				}
			} else {
				bSave = false;
			}
			
			if (bSave) {
				try {
					sw = new ClearStreamWriter(path, FileMode.Create);
					sw.WriteLine("FHSQ:" + Regex.Replace(SearchArgs[1], @"^[^\?]+\?", ""));
					sw.Close();
				} catch {
				}
			}
		}
		/// <summary>
		/// Shows the file type chooser. On first run it starts blank, and a cancel shuts the
		/// program down. Later it is prefilled from the registry and preferences, and a cancel
		/// changes nothing. The chosen extensions and zip flag are stored and handed to the engine;
		/// a running build is cancelled, and a new one is requested if AllowBuild (default true)
		/// allows it.
		/// </summary>
		public void ShowExtChooser(bool FirstTime) {
			ExtChooserForm extForm = null;
			string exts = "";
			bool zip;
			bool startBuild = true;

			RegistryKey key;

			lock (Registry.CurrentUser) {
				key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);

				if (FirstTime) {
					extForm = new ExtChooserForm();
					if (extForm.ShowDialog() != DialogResult.OK) {
						Shutdown();
						return;
					}
				} else {
					exts = (string)key.GetValue("Extensions");
					zip = bool.Parse((string)key.GetValue("Zip", "false"));
					extForm = new ExtChooserForm(exts, zip);
					extForm.IFilterFirstChecked = UserPrefs.user.IFilterFirstOn;
					extForm.IFilterTheseChecked = UserPrefs.user.IFilterTheseOn;
					extForm.IFilterTheseText = UserPrefs.user.IFilterThese;
					extForm.StartPosition = FormStartPosition.CenterParent;
					if (extForm.ShowDialog() != DialogResult.OK) {
						return;
					}
				}
				exts = extForm.GetExtensions();
				zip = extForm.zipChecked;
				UserPrefs.user.IFilterFirstOn = extForm.IFilterFirstChecked;
				UserPrefs.user.IFilterTheseOn = extForm.IFilterTheseChecked;
				UserPrefs.user.IFilterThese = extForm.IFilterTheseText;
				key.SetValue("Extensions", exts);
				// SetValue stores the bool as the text "True" or "False", which bool.Parse reads
				// back.
				key.SetValue("Zip", zip);
				startBuild = bool.Parse((string)key.GetValue("AllowBuild", "true"));
				key.Close();
			}

			extForm.Dispose();
			if (FHMain.EBS.bBuildRunning) {
				Constants.CancelBuild = true;
			}
			FHMain.EBS.sExtensions = exts;
			FHMain.EBS.bZip = zip;
			if (startBuild) {
				FHMain.EBS.bStartBuild = true;
			}
		}
		/// <summary>
		/// Follows the same flow as ShowExtChooser, for folders; Utilities reads and stores the
		/// folder list and reads the AllowBuild flag.
		/// </summary>
		public void ShowFolderChooser(bool FirstTime) {
			FolderChooserForm folderForm = null;
			string[] dirs;
			string s;
			bool startBuild = true;

			string msg = "Select the folders you wish to search by checking boxes in the list below.  The subfolders for any checked folder will also be searched.";

			if (FirstTime) {
				folderForm = new FolderChooserForm(msg);
				if (folderForm.ShowDialog() != DialogResult.OK) {
					Shutdown();
					return;
				}
			} else {
				dirs = Utilities.GetFolderList();
				folderForm = new FolderChooserForm(msg, dirs);
				folderForm.StartPosition = FormStartPosition.CenterParent;
				if (folderForm.ShowDialog() != DialogResult.OK) {
					return;
				}
			}
			s = Utilities.SetFolderList(folderForm.GetSelectedDirectories());
			startBuild = Utilities.GetAllowBuild();
			folderForm.Dispose();
			if (FHMain.EBS.bBuildRunning) {
				Constants.CancelBuild = true;
			}
			FHMain.EBS.sFolders = s;
			if (startBuild) {
				FHMain.EBS.bStartBuild = true;
			}
		}
		/// <summary>
		/// Copies the current settings into FHPrefsData, shows the dialog and, on OK, writes them
		/// back. Autorun is kept as a value in the current user's Run key: if the value is present
		/// autorun is on, and turning it on stores the executable path followed by -auto. A font
		/// size change redraws the results on screen, and tool tips and the tray icon switch at
		/// once. The update interval is stored only when update checks are on.
		/// </summary>
		public void ShowPreferences() {
			RegistryKey key;
			FHFontSize oldWvFontSize;
			FHFontSize oldLvFontSize;
			FHPrefsData data;

			oldWvFontSize = UserPrefs.user.WvFontSize;
			oldLvFontSize = UserPrefs.user.LvFontSize;
			data = new FHPrefsData();
			data.WvFontSize = UserPrefs.user.WvFontSize;
			data.WvExtractSize = UserPrefs.user.WvDefaultExtractSize;
			data.WvResultsPerPage = UserPrefs.user.WvResultsPerPage;
			data.LvFontSize = UserPrefs.user.LvFontSize;
			data.LvExtractSize = UserPrefs.user.LvDefaultExtractSize;
			data.LvResultsPerPage = UserPrefs.user.LvResultsPerPage;
			data.ShowCloseNotice = UserPrefs.user.ShowCloseNotice;
			data.ShowNotifyIcon = UserPrefs.user.ShowNotifyIcon;
			data.ToolTipsEnabled = UserPrefs.user.ToolTipsEnabled;
			data.FileNameEnabled = UserPrefs.user.FileNameEnabled;
			data.SearchFileNameEnabled = UserPrefs.user.SearchFileNameEnabled;
			data.SearchFolderNameEnabled = UserPrefs.user.SearchFolderNameEnabled;
			data.SearchWhileTypingEnabled = UserPrefs.user.SearchWhileTypingEnabled;
			data.Logging = UserPrefs.user.Logging;
			data.IndexTimeLimit = UserPrefs.user.IndexTimeLimit;
			data.IndexTimeStart = UserPrefs.user.IndexTimeStart;
			data.IndexTimeEnd = UserPrefs.user.IndexTimeEnd;
			data.IndexSleepTime = UserPrefs.user.IndexSleepTime;
			data.ShowAboutBox = UserPrefs.user.ShowAboutBox;
			data.IndexCpuLimitOn = UserPrefs.user.IndexCpuLimitOn;
			data.IndexCpuLimit = UserPrefs.user.IndexCpuLimit;
			data.IndexBusyPauseOn = UserPrefs.user.IndexBusyPauseOn;
			data.IndexSleepTimeOn = UserPrefs.user.IndexSleepTimeOn;
			data.IndexFilterLimitOn = UserPrefs.user.IndexFilterLimitOn;
			data.IndexFilterLimit = UserPrefs.user.IndexFilterLimit;
			data.IndexMergeOn = UserPrefs.user.IndexMergeOn;
			lock (Registry.CurrentUser) {
				key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				data.CheckForUpdates = bool.Parse((string)key.GetValue("CheckForUpdates", "false"));
				key.Close();
			}
			data.UpdateInterval = UserPrefs.user.UpdateInterval;
			data.HK1Key = UserPrefs.user.HotKey1SearchKey;
			data.HK1Mod = UserPrefs.user.HotKey1SearchModifier;
			data.HK2Key = UserPrefs.user.HotKey2SearchKey;
			data.HK2Mod = UserPrefs.user.HotKey2SearchModifier;
			data.HK1 = HK1;
			data.HK2 = HK2;
			// The Run key is opened here and stays open until the changes are written.
			key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
			string value = (string)key.GetValue("Midador Search", null);
			if (value == null) {
				data.AutoRun = false;
			} else {
				data.AutoRun = true;
			}

			PreferencesForm prefForm = new PreferencesForm(data);
			if (prefForm.ShowDialog() != DialogResult.OK) {
				return;
			}
			this.Cursor = Cursors.WaitCursor;

			data = prefForm.Options;
			if (data.AutoRun) {
				key.SetValue("Midador Search", Application.ExecutablePath + " -auto");
			} else {
				key.DeleteValue("Midador Search", false);
			}
			key.Close();

			UserPrefs.user.IndexTimeLimit = data.IndexTimeLimit;
			UserPrefs.user.IndexTimeStart = data.IndexTimeStart;
			UserPrefs.user.IndexTimeEnd = data.IndexTimeEnd;
			UserPrefs.user.IndexSleepTime = data.IndexSleepTime;
			UserPrefs.user.IndexCpuLimitOn = data.IndexCpuLimitOn;
			UserPrefs.user.IndexCpuLimit = data.IndexCpuLimit;
			UserPrefs.user.IndexBusyPauseOn = data.IndexBusyPauseOn;
			UserPrefs.user.IndexSleepTimeOn = data.IndexSleepTimeOn;
			UserPrefs.user.IndexFilterLimitOn = data.IndexFilterLimitOn;
			UserPrefs.user.IndexFilterLimit = data.IndexFilterLimit;
			UserPrefs.user.IndexMergeOn = data.IndexMergeOn;
			lock (Registry.CurrentUser) {
				key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				key.SetValue("CheckForUpdates", data.CheckForUpdates);
				key.Close();
			}
			if (data.CheckForUpdates) {
				UserPrefs.user.UpdateInterval = data.UpdateInterval;
			}
			UserPrefs.user.ShowAboutBox = data.ShowAboutBox;
			UserPrefs.user.HotKey1SearchKey = data.HK1Key;
			UserPrefs.user.HotKey1SearchModifier = data.HK1Mod;
			UserPrefs.user.HotKey2SearchKey = data.HK2Key;
			UserPrefs.user.HotKey2SearchModifier = data.HK2Mod;
			// Re-registers the two configurable hot keys with the new keys and modifiers.
			data.HK1.Change(data.HK1Key, data.HK1Mod);
			data.HK2.Change(data.HK2Key, data.HK2Mod);
			UserPrefs.user.WvDefaultExtractSize = data.WvExtractSize;
			UserPrefs.user.WvResultsPerPage = data.WvResultsPerPage;
			UserPrefs.user.WvFontSize = data.WvFontSize;
			UserPrefs.user.LvDefaultExtractSize = data.LvExtractSize;
			UserPrefs.user.LvResultsPerPage = data.LvResultsPerPage;
			UserPrefs.user.LvFontSize = data.LvFontSize;
			// The list font counts only in list view. Either change reapplies the font sizes and
			// rewrites the results on screen from the old web-view size.
			if ((data.WvFontSize != oldWvFontSize) || (ListView && (data.LvFontSize != oldLvFontSize))) {
				MainForm_UpdateFontSize();
				MainForm_UpdateResultsFontSize(oldWvFontSize);
			}
			UserPrefs.user.ShowCloseNotice = data.ShowCloseNotice;
			closeNoticeForm.ShowAgain = data.ShowCloseNotice;
			UserPrefs.user.ShowNotifyIcon = data.ShowNotifyIcon;
			if (data.ShowNotifyIcon) {
				notifyIcon.Visible = true;
			} else {
				notifyIcon.Visible = false;
			}
			UserPrefs.user.ToolTipsEnabled = data.ToolTipsEnabled;
			if (data.ToolTipsEnabled) {
				ToolTips_Enable();
			} else {
				ToolTips_Disable();
			}
			UserPrefs.user.FileNameEnabled = data.FileNameEnabled;
			UserPrefs.user.SearchFileNameEnabled = data.SearchFileNameEnabled;
			UserPrefs.user.SearchFolderNameEnabled = data.SearchFolderNameEnabled;
			UserPrefs.user.SearchWhileTypingEnabled = data.SearchWhileTypingEnabled;
			UserPrefs.user.Logging = data.Logging;
			prefForm.Dispose();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// On OK, a running build is cancelled and a new one is requested if AllowBuild (default
		/// true) allows it.
		/// </summary>
		public void ShowEmailOptions() {
			bool startBuild = true;
			RegistryKey key;

			emailOptionsForm eOptionsForm = new emailOptionsForm();
			if (eOptionsForm.ShowDialog() != DialogResult.OK) {
				return;
			}
			lock (Registry.CurrentUser) {
				key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				startBuild = bool.Parse((string)key.GetValue("AllowBuild", "true"));
				key.Close();		
			}
			eOptionsForm.Dispose();
			if (FHMain.EBS.bBuildRunning) {
				Constants.CancelBuild = true;
			}
			if (startBuild) {
				FHMain.EBS.bStartBuild = true;
			}
		}

		/// <summary>
		/// Builds Collections from the indexed folder list and shows it in a modal dialog.
		/// </summary>
		public void ShowCollections() {
			CollectionsForm colForm = null;
			ArrayList dirs = new ArrayList();
			Collections cols;

			foreach (string s in Utilities.GetFolderList()) {
				dirs.Add(s);
			}
			cols = new Collections(dirs);
			colForm = new CollectionsForm(cols);

			colForm.ShowDialog();
			colForm.Dispose();

			return;
		}

		public void ShowRegister() {
			RegisterForm registerForm = new RegisterForm();

			if (registerForm.ShowDialog() != DialogResult.OK) {
			}
		}
		/// <summary>
		/// In web view, scrolls so the results start at the top of the visible area, unless they
		/// are already at or below it. The target is clamped at keyboardScrollMax; past that limit,
		/// the panel's bottom is aligned just above the status bar instead.
		/// </summary>
		public void ScrollToSearchResults() {
			if (fhMainPanel.Top + fhMainPanel.ResultsOffset >= 0) {
				return;
			}

			if (!UserPrefs.user.WebView) {
				return;
			}
			if (scrollBar.Visible && fhMainPanel.Height < 5000) { //For some reason this scroll causes a total collapse with extremely lengthy searches, and leaves a completely blank window.
				fhMainPanel.Top = fhMainPanelTop - fhMainPanel.ResultsOffset;
				if (fhMainPanelTop - fhMainPanel.Top > keyboardScrollMax) {
					fhMainPanel.Top = this.DisplayRectangle.Height - statusBar.Height - fhMainPanel.Height;
					scrollBar.Value = keyboardScrollMax;
				} else {
					fhMainPanel.Top = fhMainPanelTop - fhMainPanel.ResultsOffset;
					scrollBar.Value = -fhMainPanel.Top + fhMainPanelTop;
				}
			} else {
				fhMainPanel.Top = fhMainPanelTop;
				scrollBar.Value = 0;
			}
		}
		/// <summary>
		/// Turning updates back on recomputes the limits and the bar's visibility at once.
		/// </summary>
		public void ScrollBar_SetAllowUpdates(bool Allow) {
			allowScrollBarUpdates = Allow;
			if (allowScrollBarUpdates) {
				ScrollBar_SetValues();
				ScrollBar_Display();
			}
		}
		/// <summary>
		/// Marks the shutdown before closing, so OnMainForm_Closing exits instead of hiding to the
		/// tray.
		/// </summary>
		public void Shutdown() {
			systemShuttingDown = true;
			Close();
		}
		/// <summary>
		/// Runs on the UI thread, invoking itself there when called from another thread. The
		/// Paused, Sleeping, Stopped, Thinking and Client modes set the disk timer to five minutes
		/// with an immediate tick; other modes set it to 15 seconds. Thinking and Sleeping also
		/// refresh the title.
		/// </summary>
		public void StatusBar_Refresh(FHStatusBarMode mode, string msg) {
			if (InvokeRequired) {
				Invoke(new MethodInvoker(delegate { StatusBar_Refresh(mode, msg); }));
				return;
			}
			if (mode == FHStatusBarMode.Paused || mode == FHStatusBarMode.Sleeping || mode == FHStatusBarMode.Stopped || mode == FHStatusBarMode.Thinking || mode == FHStatusBarMode.Client) {
				if (diskUpdatesFast) {
					diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0, 0, 5, 0, 0));
					diskUpdatesFast = false;
				}
			} else {
				if (!diskUpdatesFast) {
					diskUpdateTimer.Change(15000, 15000);
					diskUpdatesFast = true;
				}
			}
			if (mode == FHStatusBarMode.Thinking || mode == FHStatusBarMode.Sleeping) {
				buildPanelString();
			}
			statusBar.Refresh(mode, msg);
		}
		public void StatusBar_Refresh(FHStatusBarMode mode) {
			this.StatusBar_Refresh(mode, null);
		}
		/// <summary>
		/// Uses the same thread handling and timer rule, with Paused, Sleeping, Stopped and
		/// Thinking as the slow modes. File counts are copied only in Indexing and OutlookScanning
		/// modes, so other modes keep the last counts.
		/// </summary>
		public void StatusBar_Refresh(FHStatusBarInfo info) {
			if (InvokeRequired) {
				Invoke(new MethodInvoker(delegate { StatusBar_Refresh(info); }));
				return;
			}
			if (info.Mode == FHStatusBarMode.Paused || info.Mode == FHStatusBarMode.Sleeping
				|| info.Mode == FHStatusBarMode.Stopped || info.Mode == FHStatusBarMode.Thinking) {
				if (diskUpdatesFast) {
					diskUpdateTimer.Change(new TimeSpan(0), new TimeSpan(0, 0, 5, 0, 0));
					diskUpdatesFast = false;
				}
			} else {
				if (!diskUpdatesFast) {
					diskUpdateTimer.Change(15000, 15000);
					diskUpdatesFast = true;
				}
			}
			statusBar.BatchProgress = info.BatchProgress;
			statusBar.BatchTotal = info.BatchTotal;
			if (info.Mode == FHStatusBarMode.Indexing || info.Mode == FHStatusBarMode.OutlookScanning) {
				statusBar.IndexedFileCount = info.IndexedFileCount;
				statusBar.TotalFileCount = info.TotalFileCount;
			}
			statusBar.Mode = info.Mode;
			statusBar.PauseTime = info.PauseTime;
			statusBar.CurrentFileName = info.CurrentFileName;
			statusBar.ScanFileName = info.ScanFileName;
			statusBar.IndexStartTime = info.IndexStartTime;
			statusBar.ProgressMessage = info.ProgressMessage;
			if (info.Mode == FHStatusBarMode.Thinking || info.Mode == FHStatusBarMode.Sleeping) {
				buildPanelString();
			}
			statusBar.Refresh(info.Mode);
		}
		public void StatusBar_SetLinkStatusText(string text) {
			statusBar.LinkStatusText = text;
		}
		public void StatusBar_SetPauseTime(int PauseTime) {
			statusBar.PauseTime = PauseTime;
		}
		public void StatusBar_SetIndexStartTime(string StartTime) {
			statusBar.IndexStartTime = StartTime;
		}
		public void StatusBar_SetScanFileName(string ScanFileName) {
			statusBar.ScanFileName = ScanFileName;
		}
		/// <summary>
		/// Timer callback that runs on a thread-pool thread. The usage figure reaches the status
		/// bar through Invoke. While a build is running and not cancelled, the drive is taken from
		/// the index path; if Utilities.SufficientDiskSpace reports too little space, indexing is
		/// stopped the way the Stop menu item stops it, and a message is shown. Any exception in
		/// that check is swallowed.
		/// </summary>
		public void StatusBar_UpdateDiskUsage(object nothing) {
			ulong du;
			char drive;

			if (Thread.CurrentThread.Name != null) {
				Thread.CurrentThread.Name = "disk_usage";
			}
			du = Utilities.GetApplicationDataUsage();
			Invoke(new MethodInvoker(delegate { statusBar.DiskUsage = du; }));
if (FHMain.EBS.bBuildRunning && !Constants.CancelBuild) {
	try {
		// The first character of the trimmed path is taken as the drive: "c:\data" gives 'c',
		// which the message shows in upper case.
		drive = Constants.sIndexData.Trim()[0];
		if (!Utilities.SufficientDiskSpace(drive, du)) {
			lock (Registry.CurrentUser) {
				RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
				key.SetValue("AllowBuild", "false");
				key.Close();		
			}
			Constants.CancelBuild = true;
			FHMain.EBS.bStartBuild = false;
			FHMain.EBS.bPauseBuild = false;
			FHMain.EBS.Builder.PauseBuild = false;
			MessageBox.Show("Midador Search has stopped indexing since drive " + Char.ToUpper(drive) + ": is running low on free disk space.", "Midador Search: Low Disk Space", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	} catch {
	}
}
			diskCallbackCounter.Dec();
		}
		/// <summary>
		/// Marshals to the UI thread, then enables items by mode: Stopped allows Start; Indexing
		/// allows Stop and Pause; Paused and Timeout allow Start and Stop; Busy allows none while a
		/// change is under way.
		/// </summary>
		public void Menu_SetIndexingMode(IndexingMode Mode) {
			if (InvokeRequired) {
				Invoke(new MethodInvoker(delegate { Menu_SetIndexingMode(Mode); }));
				return;
			}
			switch (Mode) {
				case IndexingMode.Stopped:
					mainMenu_Indexing_Stop.Enabled = false;
					mainMenu_Indexing_Start.Enabled = true;
					mainMenu_Indexing_Pause.Enabled = false;
					break;
				case IndexingMode.Indexing:
					mainMenu_Indexing_Stop.Enabled = true;
					mainMenu_Indexing_Start.Enabled = false;
					mainMenu_Indexing_Pause.Enabled = true;
					break;
				case IndexingMode.Paused:
					mainMenu_Indexing_Stop.Enabled = true;
					mainMenu_Indexing_Start.Enabled = true;
					mainMenu_Indexing_Pause.Enabled = false;
					break;
				case IndexingMode.Timeout:
					mainMenu_Indexing_Stop.Enabled = true;
					mainMenu_Indexing_Start.Enabled = true;
					mainMenu_Indexing_Pause.Enabled = false;
					break;
				case IndexingMode.Busy:
					mainMenu_Indexing_Stop.Enabled = false;
					mainMenu_Indexing_Start.Enabled = false;
					mainMenu_Indexing_Pause.Enabled = false;
					break;
			}
		}
		/// <summary>
		/// Runs a search. It refuses while the index is being moved, or when Constants.Sandals is
		/// set and no index is available. An advanced search is cleaned, turned into the request
		/// "search-&lt;start&gt;-&lt;end&gt;?" plus optional refine predicates and the query, sent
		/// to the engine and recorded in history. A simple search is cleaned, parsed and passed
		/// through PerformSearch again starting at page 1. Layout stays suspended for the whole
		/// run.
		/// </summary>
		public void PerformSearch(Midador.SearchArgs search, bool AddToHistory, bool ClearExtracts, bool ProcessPredicates, bool ClearPredicates) {
			int FHStatus = 0;
			string tempStr = "";

			if (ClearExtracts) {
				bodyLinkNav.ClearNavSearchText();
			}
			if (FHMain.MoveIndex) {
				fhMainPanel.rtfArea.Text = "\nYour search can not be completed while the index is being moved. Please try again in a few moments.";
				return;
			}

			if (!HaveIndex && Constants.Sandals) {
				if (LicenseInUse.Length > 0) {
					tempStr = "\nMidador Search cannot access the index (" + Constants.sIndexData + ") because your license code (" + Notes.RegCode + ") is already in use by " + LicenseInUse + ".  Please make sure that you have entered the correct license code by selecting Help | About Midador Search from the menu and clicking the Register button.\n\n";
				} else {
					tempStr = "\nMidador Search must be set up to access an index folder on your server.  To set this up, select Options | Preferences from the menu, and select the Server tab.  Fill in the path name of the index folder, or click the Browse button to browse available drives. The index folder will typically reside on a shared network drive.\n\n";
				}
				tempStr += "Please contact your network administrator if you need assistance.";
				fhMainPanel.rtfArea.Text = tempStr;
				return;
			}
			fhMainPanel.Suspend();
			scrollBar.SuspendLayout();

			if (search.Mode == Midador.SearchMode.Advanced) {
				Midador.SearchArgs newSearch = new Midador.SearchArgs();

				newSearch.AdvancedPhrase = PerformSearch_CleanupText(search.AdvancedPhrase);
				newSearch.AdvancedAll = PerformSearch_CleanupText(search.AdvancedAll);
				newSearch.AdvancedPhrase = PerformSearch_CleanupText(newSearch.AdvancedPhrase);
				newSearch.AdvancedAny = PerformSearch_CleanupText(search.AdvancedAny);
				newSearch.AdvancedWithout = PerformSearch_CleanupText(search.AdvancedWithout);
				newSearch.AdvancedItems = PerformSearch_CleanupText(search.AdvancedItems);
				newSearch.AdvancedModified = search.AdvancedModified;
				newSearch.AdvancedFilename = search.AdvancedFilename;
				newSearch.AdvancedFilenameMode = search.AdvancedFilenameMode;
				if (search.Mode == Midador.SearchMode.Simple) {
					newSearch.SimpleQuery = PerformSearch_CleanupText(search.SimpleQuery);
				}
				// A request for the first page always uses the current ResultsPerPage as its end.
				if (search.SearchStart == 1) {
					search.SearchEnd = UserPrefs.user.ResultsPerPage;
				}
				newSearch.SearchStart = search.SearchStart;
				newSearch.SearchEnd = search.SearchEnd;
				tempStr = newSearch.AdvancedQuery;

				SearchArgs[0] = "GET";
				SearchArgs[1] = "search-" + newSearch.SearchStart + "-" + newSearch.SearchEnd + "?";
                // Refine predicates are prefixed only to a refined search that goes into history,
                // so a replay from history sends the query alone.
                if (Constants.Loafers && fhMainPanel.Refined)
                {
                    if (AddToHistory)
                    {
                        SearchArgs[1] += RefinePredicates;
                    }
                }
                SearchArgs[1] += tempStr;
                // Predicates are cleared for a fresh search, extended for a refined search and
                // restarted otherwise, and each query ends with a semicolon. After searching "a"
                // and refining by "b", the request ends in "a;b" and the predicates become "a;b;".
                if (Constants.Loafers) {
					if (ProcessPredicates) {
						if (ClearPredicates) {
							RefinePredicates = "";
						} else if (fhMainPanel.Refined) {
							RefinePredicates = RefinePredicates + tempStr + ";";
						} else {
							RefinePredicates = tempStr + ";";
						}
					}
				}
				this.Cursor = Cursors.WaitCursor;
				// A pending correction message from the simple-query path is sent with a nonzero
				// status and then cleared, so it is shown only once.
				if (errorMessage != "") {
					FHStatus = 12;
				}
						
				FHMain.EBS.service_request(SearchArgs, errorMessage, FHStatus, PerformSearch_GetExtractSize(), ClearExtracts);

			// The request is kept as the tab's last query, which tabControl1_SelectedIndexChanged
			// re-runs when the tab has no history.
			UserPrefs.tabs.SetLastQuery(SearchArgs[1]);
			if (UserPrefs.user.View==ViewType.Details) {
				fhMainPanel.SortListView(fhMainPanel.ListViewSortedColumn, fhMainPanel.ListViewSortOrder);
			}
				this.Cursor = Cursors.Default;
				errorMessage = "";

				if (UserPrefs.user.Advanced) {
					fhMainPanel.SetSearchValues(newSearch, false);
				}
				
				mainMenu_File_SaveQuery.Enabled = true;
				if (Constants.Loafers) {
					fhMainPanel.RefineEnabled = true;
				}
				if (AddToHistory) {
					history.Add(new HistoryEntry(newSearch, HistoryEntryType.SearchEvent));
					History_UpdateButtons();
				}
				// A simple-query form of the search is kept for the Search Terms line of the
				// printout.
				Midador.SearchArgs s = new Midador.SearchArgs(newSearch);
				s.ConstructSimpleQuery();
				printSearchQuery = s.SimpleQuery;
				fhMainPanel.FocusSearchForm();
			} else {
				string searchQuery;
				searchQuery = PerformSearch_CleanupText(search.SimpleQuery);
				// True means the query was corrected; the RTF \par breaks lay the message out over
				// three lines.
				if (search.ParseSimpleQuery(searchQuery) == true) {
					string s = search.SimpleQueryNoParse;
					errorMessage = "Errors in your search request have been corrected.\\par Original request: " + searchQuery + "\\par Corrected request: " + s + "\\par ";
				} else {
					errorMessage = "";
				}

				fhMainPanel.SetSearchValues(search, false);
				search.SearchStart = 1;
				search.SearchEnd = UserPrefs.user.ResultsPerPage;
				PerformSearch(search, AddToHistory, true, ProcessPredicates, ClearPredicates);
			}
			fhMainPanel.Resume(true);
			scrollBar.ResumeLayout(true);
		}
		public void PerformSearch(string query) {
			PerformSearch(query, false);
		}
		/// <summary>
		/// Accepts a plain query, an "FHSQ:" saved query, or "open:" followed by a file path whose
		/// first line must be an FHSQ query; an unreadable or different file gives an empty query.
		/// An FHSQ query that needs the advanced form switches the form to advanced unless the
		/// user's Advanced preference is already on. One that fits the simple form fills the simple
		/// box and keeps the current form. The search goes into history and is scrolled to.
		/// </summary>
		public void PerformSearch(string query, bool retainFormat) {
			string q;
			bool _retainFormat = retainFormat;
			Midador.SearchArgs search = new Midador.SearchArgs();

			if (query.StartsWith("open:")) {
				ClearStreamReader sr;
				try {
					sr = new ClearStreamReader(Regex.Replace(query, @"^open:", ""), FileMode.Open);
					q = sr.ReadLine();
					if (!q.StartsWith("FHSQ:")) {
						q = "";
					}
				} catch {
					q = "";
				}
			} else {
				q = query;
			}
			if (q.StartsWith("FHSQ:")) {
				search.ParseAdvancedQuery(Regex.Replace(q, @"^FHSQ:", ""));
				if (search.RequiresAdvanced) {
					_retainFormat = UserPrefs.user.Advanced;
				} else {
					fhMainPanel.SimpleQuery = search.SimpleQuery;
					_retainFormat = true;
				}
			} else {
				search.SimpleQuery = q;
			}
			if (!_retainFormat) {
				if (!fhMainPanel.AdvancedSearch  &&  search.Mode == Midador.SearchMode.Advanced) {
					fhMainPanel.ShowSearchAdvanced();
				}
			}
			PerformSearch(search, true, true, true, true);
			ScrollToSearchResults();
		}
		/// <summary>
		/// Sends a prepared request unchanged, optionally recording it in history as an Args entry.
		/// </summary>
		private void PerformSearch(string[] SearchArgs, bool AddToHistory) {
			if (AddToHistory) {
				history.Add(new HistoryEntry(SearchArgs, HistoryEntryType.Args));
				History_UpdateButtons();
			}
			this.Cursor = Cursors.WaitCursor;
			FHMain.EBS.service_request(SearchArgs, "", 0, PerformSearch_GetExtractSize(), false);
			this.Cursor = Cursors.Default;

			fhMainPanel.FocusSearchForm();
		}
		public void PerformCallback(string[] Args) {
			FHMain.EBS.perform_callback(Args);
		}
		/// <summary>
		/// The end-session message starts Shutdown and is not passed on to the base handler.
		/// Otherwise each hot key checks the message in turn, and the first match raises
		/// HotKeyPressed with itself; the message then goes on to the base handler.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m) {
			if (m.Msg == WM_QUERYENDSESSION) {
				Shutdown();
				return;
			} else if (HK1 != null && HK1.handleMsg(ref m)) {
				if (hotKeyPressed != null) {
					HotKeyPressedEventArgs args = new HotKeyPressedEventArgs(HK1);
					hotKeyPressed(this, args);
				}
			} else if (HK2 != null && HK2.handleMsg(ref m)) {
				if (hotKeyPressed != null) {
					HotKeyPressedEventArgs args = new HotKeyPressedEventArgs(HK2);
					hotKeyPressed(this, args);
				}
			} else if (HK1a != null && HK1a.handleMsg(ref m)) {
				if (hotKeyPressed != null) {
					HotKeyPressedEventArgs args = new HotKeyPressedEventArgs(HK1a);
					hotKeyPressed(this, args);
				}
			} else if (HK2a != null && HK2a.handleMsg(ref m)) {
				if (hotKeyPressed != null) {
					HotKeyPressedEventArgs args = new HotKeyPressedEventArgs(HK2a);
					hotKeyPressed(this, args);
				}
			}
			base.WndProc(ref m);
		}
		/// <summary>
		/// Also disposes the disk usage timer so its callback stops firing.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (notifyIcon != null) {
					notifyIcon.Dispose();
				}
				if (diskUpdateTimer != null) {
					diskUpdateTimer.Dispose();
				}
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Designer setup of the scroll bar, status bar, print objects, tab strip and tool tip;
		/// fhMainPanel is not created here. The print document's events drive printing, and the
		/// Load and VisibleChanged handlers finish setup once the window appears.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.scrollBar = new System.Windows.Forms.VScrollBar();
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.statusBar = new Evbedex.GUI.FHStatusBar();
			this.pageSetupDialog = new System.Windows.Forms.PageSetupDialog();
			this.printDocument = new System.Drawing.Printing.PrintDocument();
			this.printDialog = new System.Windows.Forms.PrintDialog();
			this.tabControl1 = new Evbedex.GUI.DraggableTabControl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			// 
			// Create the TabControl's ContextMenu
			// 
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();

			this.SuspendLayout();
			// 
			// scrollBar
			// 
			this.scrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.scrollBar.Location = new System.Drawing.Point(869, 24);
			this.scrollBar.Name = "scrollBar";
			this.scrollBar.Size = new System.Drawing.Size(21, 461);
			this.scrollBar.TabIndex = 3;
			this.scrollBar.Visible = false;
			// 
			// statusBar
			// 
			this.statusBar.BatchProgress = 0;
			this.statusBar.BatchTotal = 0;
			this.statusBar.CurrentFileName = "";
			this.statusBar.IndexedFileCount = 0;
			this.statusBar.IndexStartTime = "";
			this.statusBar.LinkStatusText = "";
			this.statusBar.Location = new System.Drawing.Point(0, 485);
			this.statusBar.Mode = Evbedex.GUI.FHStatusBarMode.Stopped;
			this.statusBar.Name = "statusBar";
			this.statusBar.PauseTime = 0;
			this.statusBar.ProgressMessage = "";
			this.statusBar.ScanFileName = "";
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(890, 36);
			this.statusBar.TabIndex = 5;
			this.statusBar.Text = "Midador Status Bar";
			this.statusBar.ToolTipsEnabled = true;
			this.statusBar.TotalFileCount = 0;
			// 
			// pageSetupDialog
			// 
			this.pageSetupDialog.Document = this.printDocument;
			// 
			// printDocument
			// 
			this.printDocument.DocumentName = "Midador Results";
			this.printDocument.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.OnPrintDocument_BeginPrint);
			this.printDocument.EndPrint += new System.Drawing.Printing.PrintEventHandler(this.OnPrintDocument_EndPrint);
			this.printDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.OnPrintDocument_PrintPage);
			// 
			// printDialog
			// 
			this.printDialog.Document = this.printDocument;
			// 
			// tabControl1
			// 
			this.tabControl1.AllowDrop = true;
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(890, 24);
			this.tabControl1.TabIndex = 6;
			this.tabControl1.Visible = false;
			this.tabControl1.MouseEnter += new System.EventHandler(this.tabControl1_MouseEnter);
			this.tabControl1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tabControl1_MouseMove);
			this.tabControl1.MouseLeave += new System.EventHandler(this.tabControl1_MouseLeave);
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// MainForm
			// 
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(890, 521);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.scrollBar,
            this.statusBar,
				this.tabControl1});
			this.helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TableOfContents);
			this.helpProvider.SetHelpString(this, "");
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(588, 350);
			this.Name = "MainForm";
			this.helpProvider.SetShowHelp(this, true);
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Midador Search";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Runs a search given on the command line once the form has loaded.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e) {
			if (FHMain.argsString.Length > 0) {
				PerformSearch(FHMain.argsString);
			}
		}
		/// <summary>
		/// Applies the saved view the first time the window becomes visible; formShown prevents it
		/// from happening again.
		/// </summary>
		private void MainForm_VisibleChanged(object sender, EventArgs e) {
			if (Visible && !formShown) {
				SetViewType(UserPrefs.user.View);
				formShown = true;
			}
		}
		#endregion

		private void tabControl1_MouseMove(object sender, MouseEventArgs e) {
		}

		/// <summary>
		/// The tab strip's tool tip shows only while tool tips are enabled, and leaving the strip
		/// turns it off.
		/// </summary>
		private void tabControl1_MouseEnter(object sender, EventArgs e) {
			if (UserPrefs.user.ToolTipsEnabled) {
				toolTip1.SetToolTip(this.tabControl1, "Click to select tab; Drag to move tags; right-click to add, remove or rename tabs.");
				toolTip1.Active = true;
			}
		}

		private void tabControl1_MouseLeave(object sender, EventArgs e) {
			toolTip1.Active = false;
		}

		/// <summary>
		/// Switches the window to another tab's saved state, ignoring changes raised during a drag.
		/// The old tab's column order and widths are saved under the old SelectedTab before it is
		/// replaced. Then the new tab's search mode, view, extract settings, splitter, columns,
		/// sort and history are loaded, with a History created on first use. The tab then shows its
		/// current history entry, or re-runs its last query.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e) {
			if (this.tabControl1.Dragging) return;
			if (tabControl1.SelectedIndex==0) {
				TabMenu_Rename.Enabled=false;
				TabMenu_Remove.Enabled=false;
			} else {
				TabMenu_Rename.Enabled=true;
				TabMenu_Remove.Enabled=true;		
			}
			fhMainPanel.sideBodyArea.Clear();
			fhMainPanel.itemDetailArea.Clear();
			fhMainPanel.listView1.Items.Clear();
			// List updates are held between BeginUpdate and EndUpdate while the columns change.
			fhMainPanel.listView1.BeginUpdate();
			//Set order and width for the column of the old tab
			UserPrefs.tabs.SetTabColumnOrder(UserPrefs.user.SelectedTab,fhMainPanel.listView1.GetColumnOrder());
			UserPrefs.tabs.SetTabColumnWidths(UserPrefs.user.SelectedTab,fhMainPanel.listView1.GetColumnWidths());
			UserPrefs.user.SelectedTab=tabControl1.SelectedIndex;
			int extractHeight=UserPrefs.tabs.GetTabExtractHeight(UserPrefs.user.SelectedTab);
			SetAdvanced(UserPrefs.tabs.GetTabAdvanced());
			SetViewType(UserPrefs.tabs.GetTabView());
			//set extraction area height
			navigationLinkNav.FixedFontExtract=UserPrefs.tabs.GetFixedFontExtract();
			navigationLinkNav.PreserveNewlinesExtract=UserPrefs.tabs.GetPreserveNewlinesExtract();
			fhMainPanel.splitter1.SplitPosition=extractHeight;
			//set column order
			fhMainPanel.listView1.SetColumnOrder(UserPrefs.tabs.GetTabColumnOrder(tabControl1.SelectedIndex));
			//set column widths
			fhMainPanel.listView1.SetColumnWidths(UserPrefs.tabs.GetTabColumnWidths(tabControl1.SelectedIndex));
			fhMainPanel.SortListView(UserPrefs.tabs.GetTabSortColumn(tabControl1.SelectedIndex), UserPrefs.tabs.GetTabSort(tabControl1.SelectedIndex));
			//load the history stack
			history=UserPrefs.tabs.GetTabHistory();
			if (history==null) { //this happens when changing panels on a new tab
				history=new History(100);
				UserPrefs.tabs.SetTabHistory(history);
			}
			fhMainPanel.listView1.EndUpdate();
			Clear();
			if (!history.HasCurrent()) {
				string q2 = UserPrefs.tabs.GetLastQuery();

				if (q2.Length > 0) {
					// A last query whose advanced fields are all empty counts as no query, so the
					// form is cleared instead of searching.
					if (Regex.IsMatch(q2, @"FHSQ:all=&phrase=&any=&none=&items=&date=&name=&fm=$")) {
						fhMainPanel.ClearSearchValues();
					} else {
						PerformSearch(UserPrefs.tabs.GetLastQuery(), true);
					}
				} else {
					fhMainPanel.ClearSearchValues();
				}
			} else {
				RepeatCurrentSearch();
			}
		}

	}
}
