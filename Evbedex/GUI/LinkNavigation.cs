/*
 * Tracks hyperlink ranges inside a rich text box and turns mouse activity over them into cursor,
 * tooltip, status-bar, drag-and-drop, click and context-menu behaviour. Code that produces text
 * registers ranges through AddLink and EndLink as text is appended. The mouse handlers map a
 * pointer position to a character index and look it up in links. Ranges of type NavTools are also
 * kept in a second list, tools, and hovering inside one shows a floating NavButtonBar through two
 * timers. A toolbar button then finds the next link of the chosen type and, outside the navigation
 * panel, rewrites an Extract link's text in place while keeping the stored distances and lengths
 * in step with the edited text.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;

using Evbedex.GUI.Panels;
using Evbedex.GUI.GUI_Elements;

namespace Evbedex.GUI
{
	public class LinkNavigation
	{
		/// <summary>
		/// Pixels added below the character's top edge when placing the toolbar.
		/// </summary>
		private const short TOOLBAR_YOFFSET = 4;

		private bool debugLinkStatus = false;

		private MainForm mainForm;
		private FHMainPanel mainPanel;
		private FHRichTextBox rtfArea;

		private HyperlinkList links;
		private HyperlinkList tools;
		private System.Windows.Forms.ToolTip linkToolTip;
		/// <summary>
		/// Last link type the tooltip text was set for; it is compared before SetToolTip so the
		/// text is not set again on every move over the same kind of link.
		/// </summary>
		private LinkType toolTipState;

		private bool toolbarEnabled;

		/// <summary>
		/// Drag state set by MouseDown on an Open link. lockSelection is the character index the
		/// caret is held at while the button is down, with -1 meaning no lock. dragText holds the
		/// one file path, as the array a FileDrop needs.
		/// </summary>
		private bool beginDragState;
		private int dragX, dragY;
		private int lockSelection;
		private string[] dragText = new string[1];

		private MenuItem Menu_Folders;
		private MenuItem Menu_Reply;
		private MenuItem Menu_ReplyAll;
		private MenuItem Menu_Forward;
		private ContextMenu EmailContextMenu;
		private string CurrentEmailItem;

		/// <summary>
		/// toolbarNum is the index of the last NavTools link added, and -1 before any.
		/// activeToolbarNum is the tools entry whose toolbar is currently requested, and -1 for
		/// none.
		/// </summary>
		private int toolbarNum;
		private int activeToolbarNum;
		private System.Windows.Forms.Timer toolbarShowTimer;
		private System.Windows.Forms.Timer toolbarHideTimer;
		private NavButtonBar toolbar;
		/// <summary>
		/// X stays at the constructor's xoff and Y is recomputed for each request. toolbarChar is
		/// the character index of the requested tools range, later used to find the link a toolbar
		/// button refers to.
		/// </summary>
		private System.Drawing.Point toolbarPoint;
		private int toolbarChar;

		private string Name;
		/// <summary>
		/// True only for an instance named navigation, which takes its extract target from
		/// extractLinks instead of its own list.
		/// </summary>
		private bool IsNavPanel;
		public LinkNavigation extractLinks;


		/// <summary>
		/// Builds the link lists and a tooltip with 250 ms delays and a 5 s display. If
		/// ToolbarEnabled is set, it also builds the hidden toolbar and its 300 ms show and 100 ms
		/// hide timers, which exist only in that case, along with tools. The toolbar is as wide as
		/// the primary screen and is a child of the text box, so its Location is in the text box's
		/// coordinates.
		/// </summary>
		public LinkNavigation(MainForm CurrentInterface, FHMainPanel CurrentMainPanel, FHRichTextBox CurrentRtfArea, bool ToolTipsEnabled, bool ToolbarEnabled, int xoff, string name, LinkNavigation extracts)
		{
			mainForm = CurrentInterface;
			mainPanel = CurrentMainPanel;
			rtfArea = CurrentRtfArea;
			toolbarEnabled = ToolbarEnabled;
			Name = name;
			IsNavPanel = (name == "navigation");
			extractLinks = extracts;

			links = new HyperlinkList();
			if (toolbarEnabled)
				tools = new HyperlinkList();

			linkToolTip = new System.Windows.Forms.ToolTip();
			linkToolTip.InitialDelay = 250;
			linkToolTip.ReshowDelay = 250;
			linkToolTip.AutoPopDelay = 5000;
			linkToolTip.Active = ToolTipsEnabled;

			if (toolbarEnabled)
			{
				toolbarShowTimer = new System.Windows.Forms.Timer();
				toolbarShowTimer.Interval = 300;
				toolbarShowTimer.Tick += new EventHandler(ShowTools);

				toolbarHideTimer = new System.Windows.Forms.Timer();
				toolbarHideTimer.Interval = 100;
				toolbarHideTimer.Tick += new EventHandler(HideTools);

				toolbar = new NavButtonBar(linkToolTip);
				if (IsNavPanel)
					toolbar.BackColor = System.Drawing.Color.AliceBlue;
				toolbar.Visible = false;

				toolbarPoint = new System.Drawing.Point(xoff, 0);
				toolbar.Width = Screen.PrimaryScreen.Bounds.Width;
				toolbarChar = 0;
				toolbar.ButtonClick += new NavButtonClickEventHandler(OnToolButton_Click);
				rtfArea.Controls.Add(toolbar);
			}

			rtfArea.MouseMove += new MouseEventHandler(OnRTFArea_MouseMove);
			rtfArea.MouseDown += new MouseEventHandler(OnRTFArea_MouseDown);
			rtfArea.MouseUp += new MouseEventHandler(OnRTFArea_MouseUp);

			EmailContextMenu = CreateRTFAreaEmailContextMenu();

			// No selection lock and no tools entries yet.
			lockSelection = -1;

			toolbarNum = -1;
			activeToolbarNum = -1;
		}


		public void ClearNavSearchText()
		{
			toolbar.ClearSearchText();
		}


		/// <summary>
		/// Switching the tooltip off also silences the hover texts set in OnRTFArea_MouseMove.
		/// </summary>
		public bool ToolTipsEnabled
		{
			get { return linkToolTip.Active; }
			set { linkToolTip.Active = value; }
		}


		/// <summary>
		/// Appends a link starting at b; a NavTools link also opens a new entry in tools. The
		/// previous tools entry is closed off by setting its Length to the new entry's Distance.
		/// Links added while toolbarNum is above 0 record it in Tools, which ShowExtract uses to
		/// find the range to resize. Example: the third NavTools link makes toolbarNum 2 and sets
		/// entry 1's Length, and it and later links get Tools = 2.
		/// </summary>
		public Hyperlink AddLink(int b, string l, LinkType t)
		{
			Hyperlink h;
			h = links.Add(b,l,t);
			if (t == LinkType.NavTools)
			{
				toolbarNum++;
				Hyperlink h2;
				h2 = tools.Add(b,l,t);
				if (toolbarNum > 0)
					tools.GetLinkNumber(toolbarNum-1).Length = h2.Distance;
			}
			if (toolbarNum > 0)
				h.Tools = toolbarNum;

			return h;
		}


		/// <summary>
		/// Closes the most recently added link at e; a NavTools link's tools entry is closed at the
		/// same position.
		/// </summary>
		public void EndLink(int e)
		{
			links.End(e);
			if (links.Last.Type == LinkType.NavTools)
				tools.End(e);
		}


		/// <summary>
		/// Resets toolbarNum so the next NavTools link starts again at 0; activeToolbarNum keeps
		/// its value.
		/// </summary>
		public void ClearLinks()
		{
			links.Clear();
			if (toolbarEnabled)
			{
				tools.Clear();
				toolbarNum = -1;
			}
		}


		public void EnableLarge()
		{
			if (toolbarEnabled)
				toolbar.EnableLarge();
		}


		public void DisableLarge()
		{
			if (toolbarEnabled)
				toolbar.DisableLarge();
		}


		/// <summary>
		/// Both extract options read as false and ignore writes when there is no toolbar.
		/// </summary>
		public bool FixedFontExtract
		{
			get { return toolbar != null && toolbar.fixedFontCheckBox.Checked; }
			set { if (toolbar != null) toolbar.fixedFontCheckBox.Checked = value; }
		}


		public bool PreserveNewlinesExtract
		{
			get { return toolbar != null && toolbar.preserveNewlinesCheckBox.Checked; }
			set { if (toolbar != null) toolbar.preserveNewlinesCheckBox.Checked = value; }
		}


		/// <summary>
		/// These two use the toolbar directly, so they need an instance built with ToolbarEnabled.
		/// </summary>
		public void HideFixedFontExtract()
		{
			toolbar.fixedFontCheckBox.Hide();
		}


		public void HidePreserveNewlinesExtract()
		{
			toolbar.preserveNewlinesCheckBox.Hide();
		}


		/// <summary>
		/// Runs on every pointer move, in this order: restore the default context menu, hold a
		/// locked caret, start a file drag once the pointer has moved far enough, update which
		/// toolbar is requested, then set cursor, tooltip, status text and double-click handling
		/// from the link under the pointer.
		/// </summary>
		public void OnRTFArea_MouseMove(object sender, MouseEventArgs e)
		{
			// Reset first so a mail context menu from an earlier move does not remain after
			// leaving the mail link.
			rtfArea.ContextMenu = mainPanel.RTFContextMenu;

			if (lockSelection >= 0)
				rtfArea.Select(lockSelection,0);

			int offset;
			Point p;

			// Movement is measured in pixels as |dx| + |dy|. A press at (10,10) and a move to
			// (11,11) give 2, which starts the drag. A path that does not exist just ends the drag
			// state.
			if (beginDragState)
			{
	            offset = System.Math.Abs(dragX - e.X) + System.Math.Abs(dragY - e.Y);
	            if (offset > 1)
	            {
		            FileInfo ff = new FileInfo(dragText[0]);
			        if (ff.Exists)
			        {
						DataObject dragData = new DataObject(DataFormats.FileDrop, dragText);
						rtfArea.DoDragDrop(dragData, DragDropEffects.Copy);
					}
					beginDragState = false;
					lockSelection = -1;
					return;
				}
			}

			offset = rtfArea.GetCharIndexFromPosition(new Point(e.X,e.Y));

			Hyperlink h;
			// In the navigation panel the toolbar is tied to its only tools entry; elsewhere it
			// follows the tools range under the pointer. The last tools entry never gets a
			// toolbar, because its index equals Count-1.
			if (toolbarEnabled && FHMain.EBS.G.WebView)
			{
				if (IsNavPanel)
				{
					if (tools.Count == 1)
					{
						h = (Hyperlink)tools.links[0];
						activeToolbarNum = h.Index;
						EnableTools(activeToolbarNum);
					}
				}
				else
				{
					h = tools.Lookup(offset);
					if (h != null)
					{
						if (h.Index != activeToolbarNum)
						{
							// The previous toolbar is scheduled to hide before another one is
							// requested.
							if (activeToolbarNum >= 0)
							{
								DisableTools(activeToolbarNum);
								activeToolbarNum = -1;
							}

							if (h.Index < tools.Count - 1)
							{
								activeToolbarNum = h.Index;
								EnableTools(activeToolbarNum);
							}
						}
					}
					else
					{
						// Leaving every tools range schedules the toolbar to hide.
						if (activeToolbarNum >= 0)
						{
							DisableTools(activeToolbarNum);
							activeToolbarNum = -1;
						}
					}
				}
			}

			h = links.Lookup(offset);
			if (h != null)
			{
				// Each case sets the hand or I-beam cursor, updates the tooltip only when the type
				// changed, and chooses whether the text box may handle double clicks. When
				// Constants.DEFAULT_DEPTH is not above 11, the open-type tooltips show the
				// disabled text instead.
				switch (h.Type)
				{
				case LinkType.Extract:
					rtfArea.Cursor = Cursors.IBeam;
					if (toolTipState != LinkType.Null)
						linkToolTip.SetToolTip(rtfArea, "");
					toolTipState = LinkType.Null;
					SetLinkStatus("");
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.ShowDir:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.ShowDir)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Open folder containing file.");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening folder is disabled.");
					}
					toolTipState = LinkType.ShowDir;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.OFolder:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.OFolder)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Open folder.");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening folder is disabled.");
					}
					toolTipState = LinkType.OFolder;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.Open:
				// Attachments share the Open tooltip state, so moving between file and attachment
				// links keeps the same tooltip.
				case LinkType.OMailAttachment:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.Open)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Open file.");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening file is disabled");
					}
					toolTipState = LinkType.Open;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.OArchive:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.OArchive)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Open archive file.");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening archive file is disabled");
					}
					toolTipState = LinkType.OArchive;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.OArchiveItem:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.OArchiveItem)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Extract and open file from archive.");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening archive file is disabled");
					}
					toolTipState = LinkType.OArchiveItem;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.Cmd:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.Null)
						linkToolTip.SetToolTip(rtfArea,"");
					toolTipState = LinkType.Cmd;
					SetLinkStatus(h.Link);
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.Callback:
					rtfArea.Cursor = Cursors.Hand;
					if (toolTipState != LinkType.Null)
						linkToolTip.SetToolTip(rtfArea,"");
					toolTipState = LinkType.Callback;
					SetLinkStatus("");
					rtfArea.AllowDoubleClicks();
					break;
				case LinkType.OMail:
					if (toolTipState != LinkType.OMail)
					{
						if (Constants.DEFAULT_DEPTH > 11)
							linkToolTip.SetToolTip(rtfArea,"Click to open item in Outlook, right-click for more options");
						else
							linkToolTip.SetToolTip(rtfArea,"Evaluation period is expired. Opening email item is disabled");
					}
					toolTipState = LinkType.OMail;
	            	rtfArea.Cursor = Cursors.Hand;
					// debugLinkStatus turns on the detailed status-bar diagnostics below. Mail links
					// only show their target in the status bar when it is set.
					if (debugLinkStatus)
						SetLinkStatus(h.Link);
					// Stored for OnRTFArea_EmailContextMenuClick, which acts on whichever mail
					// link was hovered last.
					CurrentEmailItem = h.Link;
					rtfArea.ContextMenu = EmailContextMenu;
					rtfArea.SuppressDoubleClicks();
					break;
				case LinkType.OMailDir:
					if (toolTipState != LinkType.OMailDir)
						linkToolTip.SetToolTip(rtfArea,"Click to view Outlook folders, right-click for more options");
					toolTipState = LinkType.OMailDir;
	            	rtfArea.Cursor = Cursors.Hand;
					if (debugLinkStatus)
						SetLinkStatus(h.Link);
					CurrentEmailItem = h.Link;
					rtfArea.ContextMenu = EmailContextMenu;
					rtfArea.SuppressDoubleClicks();
					break;
				default:
					break;
				}
			}
			else
			{
				// Outside any link: I-beam cursor, no tooltip and an empty status text.
				rtfArea.Cursor = Cursors.IBeam;
				if (toolTipState != LinkType.Null)
					linkToolTip.SetToolTip(rtfArea, "");
				toolTipState = LinkType.Null;
				SetLinkStatus("");
			}

			if (debugLinkStatus)
			{
				if (h != null && h.Link != null)
					mainForm.StatusBar_SetLinkStatusText("{" + e.X + ", " + e.Y + "}   {Loc=" + offset + "}     {Index=" + h.Index + "}      {Type=" + h.Type + "}     {Dist=" + h.Distance + "}     {Len=" + h.Length + "}    {Link=" + h.Link + "}");
				else if (h != null)
					mainForm.StatusBar_SetLinkStatusText("{" + e.X + ", " + e.Y + "}   {Loc=" + offset + "}     {Index=" + h.Index + "}      {Type=" + h.Type + "}     {Dist=" + h.Distance + "}     {Len=" + h.Length + "}");
				else
					mainForm.StatusBar_SetLinkStatusText("{" + e.X + ", " + e.Y + "}   {Loc=" + offset + "}");
			}
		}


		/// <summary>
		/// Only Open links start a drag. The caret is placed at the pressed character, and the
		/// press point is stored for the movement check in OnRTFArea_MouseMove.
		/// </summary>
		public void OnRTFArea_MouseDown(object sender, MouseEventArgs e)
		{
			Point ePoint = new Point(e.X,e.Y);
			int i = rtfArea.GetCharIndexFromPosition(ePoint);
			Hyperlink h = links.Lookup(i);
			if (h != null)
			{
				if (h.Type == LinkType.Open)
				{
					lockSelection = i;
					dragText[0] = h.Link;
					beginDragState = true;
					dragX = e.X;
					dragY = e.Y;
					rtfArea.Select(lockSelection,0);
				}
			}
		}


		/// <summary>
		/// Ends any drag or lock, then acts on a single left click over a link, using args {"GET",
		/// link}. Cmd links run a search, Callback links a callback, mail links go through
		/// OutlookMail, and file, folder and archive links go to FHMain.EBS. All but Cmd and
		/// Callback do nothing unless Constants.DEFAULT_DEPTH is above 11. The cursor is a wait
		/// cursor during the action and a hand afterwards.
		/// </summary>
		public void OnRTFArea_MouseUp(object sender, MouseEventArgs e)
		{
			string[] args = {"",""};

			args[0] = "GET";
			beginDragState = false;
			// Put the caret back at the locked index before clearing the lock, so the press leaves
			// no selection.
			if (lockSelection >= 0)
				rtfArea.Select(lockSelection,0);
			lockSelection = -1;
			Point ePoint = new Point(e.X,e.Y);
			int i = rtfArea.GetCharIndexFromPosition(ePoint);
			Hyperlink h = links.Lookup(i);
			if (h != null && e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks == 1)
			{
				args[1] = h.Link;
				rtfArea.Cursor = Cursors.WaitCursor;
				switch (h.Type)
				{
				case LinkType.Cmd:
					mainForm.PerformSearch(mainForm.PerformSearch_ConvertSearchArgs(args),false,false,false,false);
					mainForm.ScrollToSearchResults();
					break;
				case LinkType.Callback:
					mainForm.PerformCallback(args);
					mainForm.ScrollToSearchResults();
					break;
				case LinkType.Open:
				{
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.service_request(args,"",0,mainForm.DefaultExtractSize,false);
					break;
				}
				case LinkType.ShowDir:
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.service_request(args,"",0,mainForm.DefaultExtractSize,false);
					break;
				case LinkType.OFolder:
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.service_request(args,"",0,mainForm.DefaultExtractSize,false);
					break;
				case LinkType.OMail:
				{
					if (Constants.DEFAULT_DEPTH > 11)
					{
						OutlookMail om = new OutlookMail();
						om.Action(h.Link,h.Link,OutlookMail.Cmd.Display);
						om.Close();
					}
					break;
				}
				case LinkType.OMailAttachment:
				{
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.service_request(args,"",0,mainForm.DefaultExtractSize,false);
					break;
				}
				case LinkType.OMailDir:
				{
					if (Constants.DEFAULT_DEPTH > 11)
					{
						OutlookMail om = new OutlookMail();
						om.Action(h.Link,h.Link,OutlookMail.Cmd.Folder);
						om.Close();
					}
					break;
				}
				case LinkType.OArchive:
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.service_request(args,"",0,mainForm.DefaultExtractSize,false);
					break;
				case LinkType.OArchiveItem:
					if (Constants.DEFAULT_DEPTH > 11)
						FHMain.EBS.OpenArchiveItem(args);
					break;
				}
				rtfArea.Cursor = Cursors.Hand;
			}
		}


		private void SetLinkStatus(string s)
		{
			mainForm.StatusBar_SetLinkStatusText(s);
		}


		/// <summary>
		/// Puts a new link in front of the entry at index and writes BeforeText + DispText +
		/// AfterText in bold at that entry's location plus relpos. The two Distance updates split
		/// the old gap: the new link sits BeforeText further on, and the old entry now follows
		/// DispText and AfterText. Example: old Distance 20, BeforeText 2, DispText 5 and AfterText
		/// 1 give the new link 22 and the old entry 6.
		/// </summary>
		private Hyperlink InsertLink(int index, int relpos, string LinkText, string DispText, LinkType Type, string BeforeText, string AfterText)
		{
			int start;

			Hyperlink hPrev = (Hyperlink)links.links[index];

			Hyperlink hThis = new Hyperlink(0,DispText.Length,LinkText,Type);
			links.links.Insert(index,hThis);
			hThis.Distance = hPrev.Distance + BeforeText.Length;
			hPrev.Distance = DispText.Length + AfterText.Length;

			start = links.GetLinkLocation(index);
			start += relpos;

			rtfArea.Select(start,0);
			mainForm.BeginBold();
			rtfArea.SelectedText = BeforeText + DispText + AfterText;
			mainForm.EndBold();

			return hThis;
		}


		/// <summary>
		/// Replaces the text of link linknum with disp in place and retargets the link to type and
		/// link; an entry must exist after linknum. The next entry's Distance shifts by the change
		/// in length, so replacing 5 characters with 8 moves a Distance of 12 to 15. The new text
		/// goes in at the selection left by the deletion, and the box is writable only around each
		/// edit.
		/// </summary>
		private void ReplaceLink(int linknum, LinkType type, string link, string disp)
		{
			int start;

			Hyperlink commandLink = (Hyperlink)links.links[linknum];
			int commandLen = commandLink.Length;

			Hyperlink extractLink;
			start = links.GetLinkLocation(linknum);
			extractLink = (Hyperlink)links.links[linknum+1];

			rtfArea.Select(start,commandLen);
			rtfArea.ReadOnly = false;
			rtfArea.SelectedText = "";
			rtfArea.ReadOnly = true;
			extractLink.Distance = extractLink.Distance - commandLen + disp.Length;

			commandLink.Type = type;
			commandLink.Link = link;
			commandLink.Length = disp.Length;

			rtfArea.ReadOnly = false;
			mainForm.BeginBold();
			rtfArea.SelectedText = disp;
			mainForm.EndBold();
			rtfArea.ReadOnly = true;
		}


		/// <summary>
		/// Removes link linknum and its text; with tonext, the text up to the next entry goes too,
		/// and an entry must exist after linknum. Example without tonext: Distance 10, length 4 and
		/// next Distance 6 give the next entry 10 + 6 - 4 = 12.
		/// </summary>
		private void DeleteLink(int linknum, bool tonext)
		{
			int start, len;

			Hyperlink commandLink = (Hyperlink)links.links[linknum];
			len = commandLink.Length;

			Hyperlink extractLink;
			start = links.GetLinkLocation(linknum);
			extractLink = (Hyperlink)links.links[linknum+1];

			if (tonext)
				rtfArea.Select(start,extractLink.Distance);
			else
				rtfArea.Select(start,len);
			rtfArea.ReadOnly = false;
			rtfArea.SelectedText = "";
			rtfArea.ReadOnly = true;
			// The following link takes over the deleted link's Distance, plus the text left between
			// them, so later locations do not move. With tonext, that text is deleted as well.
			extractLink.Distance = commandLink.Distance + (tonext ? 0 : extractLink.Distance - len);

			links.links.RemoveAt(linknum);
		}


		/// <summary>
		/// Works like DeleteLink for links linknum1 through linknum2. Text from the first link's
		/// location to the end of the last link, or to the following entry with tonext, is removed,
		/// and that entry's Distance is rebuilt from the first link's Distance.
		/// </summary>
		private void DeleteLinkRange(int linknum1, int linknum2, bool tonext)
		{
			int start, need;

			Hyperlink startLink = (Hyperlink)links.links[linknum1];
			start = links.GetLinkLocation(linknum1);

			Hyperlink endLink = (Hyperlink)links.links[linknum2];
			need = links.GetLinkLocation(linknum2);

			Hyperlink extractLink = (Hyperlink)links.links[linknum2+1];
			if (tonext)
				need += extractLink.Distance;
			else
				need += endLink.Length;

			rtfArea.Select(start,need-start);
			rtfArea.ReadOnly = false;
			rtfArea.SelectedText = "";
			rtfArea.ReadOnly = true;
			extractLink.Distance = startLink.Distance + (tonext ? 0 : extractLink.Distance - endLink.Length);

			// RemoveAt stays at linknum1 because each removal moves the next link down into that
			// slot.
			for (int i=linknum1; i<=linknum2; i++)
				links.links.RemoveAt(linknum1);
		}


		/// <summary>
		/// Scans from l's Index onward and returns the first entry of type t; l itself counts if it
		/// has that type. Each scanned entry's Index is rewritten to its current list position. If
		/// none matches, it returns the last entry scanned, and null only when the scan does not
		/// run.
		/// </summary>
		private Hyperlink GetNextLink(Hyperlink l, LinkType t)
		{
			int i;
			Hyperlink h = null;

			for (i=l.Index; i<links.links.Count; i++)
			{
				h = (Hyperlink)links.links[i];
				h.Index = i;
				if (h.Type == t)
					return h;
			}
			return h;
		}


		private Hyperlink GetNextExtractLink(Hyperlink l)
		{
			return GetNextLink(l,LinkType.Extract);
		}


		/// <summary>
		/// Builds the request string as l.Link followed by the extract link without its first seven
		/// characters. For the nav?p&lt; and nav?n&gt; links, "-" and the search text are appended.
		/// Returns an empty string when no extract link is found, or when the navigation panel's
		/// extractLinks does not hold exactly one link.
		/// </summary>
		private string GetNavigationArgs(Hyperlink l, string search)
		{
			Hyperlink h;
			if (IsNavPanel)
			{
				if (extractLinks.links.Count == 1)
					h = (Hyperlink)extractLinks.links.links[0];
				else
					h = null;
			}
			else
				h = GetNextExtractLink(l);

			if (h == null)
				return "";

			string s = l.Link + h.Link.Substring(7,h.Link.Length-7);
			if (l.Link == "nav?p<" || l.Link == "nav?n>")
				s = s + "-" + search;
			return s;
		}


		/// <summary>
		/// Navigation panel path: passes the arguments to insert_extract_alt without touching this
		/// instance's lists. Nothing happens unless extractLinks holds exactly one link, nor for
		/// nav?p&lt; and nav?n&gt; when search is empty.
		/// </summary>
		private void ShowStandaloneExtract(Hyperlink l, string search)
		{
			if (extractLinks == null || extractLinks.links.Count != 1)
				return;

			if (search == "")
			{
				if (l.Link == "nav?p<" || l.Link == "nav?n>")
					return;
			}

			string args = GetNavigationArgs(l,search);
			FHMain.EBS.insert_extract_alt(args);
		}


		/// <summary>
		/// Replaces the text of the next Extract link at or after l with what insert_extract_alt
		/// produces. The caret goes after the old text. The old length is first taken off the next
		/// link, the enclosing tools range and the following tools entry, so the stored positions
		/// match during the insertion. If the insertion fails, these changes are undone.
		/// </summary>
		private void ShowExtract(Hyperlink l, string search)
		{
			if (search == "")
			{
				if (l.Link == "nav?p<" || l.Link == "nav?n>")
					return;
			}

			string args = GetNavigationArgs(l,search);
			Hyperlink extract;
			extract = GetNextLink(l,LinkType.Extract);
			if (extract == null)
				return;

			Hyperlink nexthyperlink;
			nexthyperlink = links.GetNextLink(extract);

			Hyperlink linkset1 = tools.GetLinkNumber(l.Tools);
			Hyperlink linkset2 = tools.GetLinkNumber(l.Tools+1);

			int pos = links.GetLinkLocation(extract.Index);
			int len = extract.Length;
			// Screen and scroll bar updates are held back until the text has been rewritten.
			rtfArea.SuspendUpdate();
			mainForm.ScrollBar_SetAllowUpdates(false);

			rtfArea.Select(pos+len,0);
			nexthyperlink.Distance = nexthyperlink.Distance - len;
			linkset1.Length = linkset1.Length - len;
			linkset2.Distance = linkset2.Distance - len;

			int savelen = extract.Length;
			extract.Length = 0;

			if (!FHMain.EBS.insert_extract_alt(args))
			{
				nexthyperlink.Distance = nexthyperlink.Distance + len;
				linkset1.Length = linkset1.Length + len;
				linkset2.Distance = linkset2.Distance + len;
				extract.Length = savelen;
				rtfArea.ResumeUpdate();
				mainForm.ScrollBar_SetAllowUpdates(true);
				return;
			}

			// delete the text of the original extract link
			rtfArea.Select(pos,len);
			rtfArea.ReadOnly = false;
			rtfArea.SelectedText = "";
			rtfArea.ReadOnly = true;
			rtfArea.ResumeUpdate();
			mainForm.ScrollBar_SetAllowUpdates(true);

			// The last entry in links is folded into extract: its length is added back to the
			// three adjusted values, its type and target are copied, and it is removed.
			Hyperlink lastlink = (Hyperlink)links.links[links.links.Count-1];
			nexthyperlink.Distance = nexthyperlink.Distance + lastlink.Length;
			linkset1.Length = linkset1.Length + lastlink.Length;
			linkset2.Distance = linkset2.Distance + lastlink.Length;
			extract.Length = lastlink.Length;
			extract.Type = lastlink.Type;
			extract.Link = lastlink.Link;
			links.links.RemoveAt(links.links.Count-1);
		}


		/// <summary>
		/// Requests the toolbar for tools entry num after the show timer's delay. The position is
		/// captured only when no show is pending, so moves during the 300 ms wait keep the first
		/// position. Returns early when Constants.DEFAULT_DEPTH is not above 11 or the entry's
		/// location is negative.
		/// </summary>
		public void EnableTools(int num)
		{
			if (Constants.DEFAULT_DEPTH <= 11)
				return;
			int a = tools.GetLinkLocation(num);
			if (a < 0)
				return;
			// Moving from one tools range to another cancels the hide that DisableTools has just
			// started.
			if (FHMain.EBS.G.WebView)
				toolbarHideTimer.Stop();
			if (!toolbarShowTimer.Enabled)
			{
				toolbarChar = a;
				toolbarPoint.Y = rtfArea.GetPositionFromCharIndex(a).Y;
				toolbarPoint.Y += TOOLBAR_YOFFSET;
				toolbarShowTimer.Start();
			}
		}


		/// <summary>
		/// Cancels a pending show and starts the 100 ms hide timer.
		/// </summary>
		private void DisableTools(int num)
		{
			if (toolbarEnabled)
			{
				toolbarShowTimer.Stop();
				toolbarHideTimer.Start();
			}
		}


		/// <summary>
		/// Show timer tick, made one-shot by stopping the timer before the toolbar is moved to
		/// toolbarPoint and shown.
		/// </summary>
		private void ShowTools(object o, System.EventArgs e)
		{
			if (toolbarEnabled)
			{
				toolbarShowTimer.Stop();
				toolbar.Location = toolbarPoint;
				toolbar.Show();
			}
		}


		/// <summary>
		/// Hides at once and cancels both timers, for callers outside the mouse handling.
		/// </summary>
		public void HideTools()
		{
			if (toolbarEnabled)
			{
				toolbarShowTimer.Stop();
				toolbarHideTimer.Stop();
				toolbar.Hide();
			}
		}


		/// <summary>
		/// Hide timer tick, also one-shot.
		/// </summary>
		private void HideTools(object o, System.EventArgs e)
		{
			if (toolbarEnabled)
			{
				toolbarHideTimer.Stop();
				toolbar.Hide();
			}
		}


		/// <summary>
		/// The link at toolbarChar, saved when the toolbar was requested, is the starting point.
		/// The next link of the button's type is passed on with the search text.
		/// </summary>
		private void OnToolButton_Click(LinkType button, string search)
		{
			Hyperlink navCmdLink = links.Lookup(toolbarChar);
			if (navCmdLink == null)
				return;
			Hyperlink nextLink = GetNextLink(navCmdLink,button);
			if (nextLink == null)
				return;
			if (IsNavPanel)
				ShowStandaloneExtract(nextLink,search);
			else
				ShowExtract(nextLink,search);
		}


		/// <summary>
		/// The four items share one handler, which tells them apart by comparing the sender with
		/// the stored MenuItem fields.
		/// </summary>
		public ContextMenu CreateRTFAreaEmailContextMenu()
		{
			ContextMenu contextMenu = new ContextMenu();

			EventHandler handler = new EventHandler(OnRTFArea_EmailContextMenuClick);

			Menu_Folders = new MenuItem("Show &Folders", handler);
			Menu_Reply = new MenuItem("&Reply", handler);
			Menu_ReplyAll = new MenuItem("Reply to A&ll", handler);
			Menu_Forward = new MenuItem("For&ward", handler);

			contextMenu.MenuItems.Add(Menu_Folders);
			contextMenu.MenuItems.Add(Menu_Reply);
			contextMenu.MenuItems.Add(Menu_ReplyAll);
			contextMenu.MenuItems.Add(Menu_Forward);

			return contextMenu;
		}


		/// <summary>
		/// Acts on CurrentEmailItem through a new OutlookMail that is closed after the action;
		/// nothing happens unless Constants.DEFAULT_DEPTH is above 11.
		/// </summary>
		private void OnRTFArea_EmailContextMenuClick(object sender, System.EventArgs e)
		{
			if (Constants.DEFAULT_DEPTH > 11)
			{
				OutlookMail om = new OutlookMail();
				if (sender == Menu_Folders)
					om.Action(CurrentEmailItem,CurrentEmailItem,OutlookMail.Cmd.Folder);
				else if (sender == Menu_Reply)
					om.Action(CurrentEmailItem,CurrentEmailItem,OutlookMail.Cmd.Reply);
				if (sender == Menu_ReplyAll)
					om.Action(CurrentEmailItem,CurrentEmailItem,OutlookMail.Cmd.ReplyAll);
				if (sender == Menu_Forward)
					om.Action(CurrentEmailItem,CurrentEmailItem,OutlookMail.Cmd.Forward);
				om.Close();
			}
		}
	}
}
