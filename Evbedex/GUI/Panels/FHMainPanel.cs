using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

using Evbedex;
using Evbedex.GUI;

namespace Evbedex.GUI.Panels
{
	/// <summary>
	/// The body of the main window: the search form at the top, and under it the results. In the
	/// web view the panel is as tall as its contents and the main window scrolls it by moving it
	/// up; ContentsResized tells the window when that height changes. In the list views the panel
	/// fills the window: the results header, the list, and the extract of the selected result
	/// below a splitter.
	/// </summary>
	public class FHMainPanel : System.Windows.Forms.Panel
	{
		private const int SIMPLE_HEIGHT = 56;
		private const int ADVANCED_HEIGHT = 168;
		private const float LARGE_FONT_SIZE = 10f;
		private const int NAVIGATION_MIN_HEIGHT = 28;

		// The list columns, in the order of the sub-items that the main window writes for a
		// result: file name, rank, score, title, folder, type, size, date.
		private const int COLUMN_NAME = 0;
		private const int COLUMN_RANK = 1;
		private const int COLUMN_SCORE = 2;
		private const int COLUMN_TITLE = 3;
		private const int COLUMN_FOLDER = 4;
		private const int COLUMN_TYPE = 5;
		private const int COLUMN_SIZE = 6;
		private const int COLUMN_DATE = 7;

		// The file name modes of the advanced form, in the order of its list; an empty name sends
		// no mode.
		private static readonly string[] FILENAME_MODES = new string[] {"file", "folder", "path"};

		public event SearchEventHandler SearchClicked;
		public event BackEventHandler BackClicked;
		public event FwdEventHandler FwdClicked;
		public event System.Windows.Forms.ContentsResizedEventHandler ContentsResized;

		/// <summary>
		/// The area that the main window writes to. It is one of the areas below, chosen by the
		/// Initialize and Activate methods.
		/// </summary>
		public FHRichTextBox rtfArea;

		public FHRichTextBox headerArea;
		public FHRichTextBox bodyArea;
		public FHRichTextBox sideBodyArea;
		public FHRichTextBox infoArea;
		public FHRichTextBox itemDetailArea;
		public FHRichTextBox navigationArea;
		public FHRichTextBox extractArea;
		public FHListView listView1;
		public System.Windows.Forms.Splitter splitter1;
		public System.Windows.Forms.Panel panel4;
		public System.Windows.Forms.Panel panel5;

		private System.Windows.Forms.Panel searchPanel;
		private FHHeadPanel headPanel;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Button fwdButton;
		private System.Windows.Forms.LinkLabel modeLinkLabel;
		private System.Windows.Forms.CheckBox refineCheckBox;
		private System.Windows.Forms.Panel simplePanel;
		private System.Windows.Forms.TextBox simpleTextBox;
		private System.Windows.Forms.Panel advancedPanel;
		private System.Windows.Forms.Label allLabel;
		private System.Windows.Forms.TextBox allTextBox;
		private System.Windows.Forms.Label phraseLabel;
		private System.Windows.Forms.TextBox phraseTextBox;
		private System.Windows.Forms.Label anyLabel;
		private System.Windows.Forms.TextBox anyTextBox;
		private System.Windows.Forms.Label noneLabel;
		private System.Windows.Forms.TextBox noneTextBox;
		private System.Windows.Forms.Label dateLabel;
		private System.Windows.Forms.TextBox dateTextBox;
		private System.Windows.Forms.Label dateHintLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.ComboBox nameModeComboBox;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader rankColumnHeader;
		private System.Windows.Forms.ColumnHeader scoreColumnHeader;
		private System.Windows.Forms.ColumnHeader titleColumnHeader;
		private System.Windows.Forms.ColumnHeader folderColumnHeader;
		private System.Windows.Forms.ColumnHeader typeColumnHeader;
		private System.Windows.Forms.ColumnHeader sizeColumnHeader;
		private System.Windows.Forms.ColumnHeader dateColumnHeader;
		private System.Windows.Forms.ImageList smallImageList;
		private System.Windows.Forms.ImageList largeImageList;
		private System.Windows.Forms.ContextMenu rtfContextMenu;
		private System.Windows.Forms.MenuItem copyMenuItem;
		private System.Windows.Forms.MenuItem selectAllMenuItem;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private bool advancedSearch;
		private bool listMode;
		private bool infoMode;
		private bool suspended;
		private bool fitQueued;
		private int fittedWidth;
		private int extractHeight;
		private bool splitterDragging;
		private bool showingExtract;
		private Hashtable imageIndexes;
		private int sortColumn;
		private SortOrder sortOrder;
		private Font normalFont;
		private Font largeFont;

		public FHMainPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			imageIndexes = new Hashtable();
			sortColumn = COLUMN_NAME;
			sortOrder = SortOrder.Ascending;
			extractHeight = UserPrefs.user.ExtractHeight;
			normalFont = searchPanel.Font;
			largeFont = new Font(normalFont.FontFamily, LARGE_FONT_SIZE);
			nameModeComboBox.SelectedIndex = 0;

			// Refine is offered only by the editions that search within earlier results.
			refineCheckBox.Visible = Constants.Loafers;

			// The panel starts in the web view with the simple form; the main window then shows
			// the form and view of the user's settings.
			rtfArea = bodyArea;
			advancedSearch = false;
			listMode = false;
			infoMode = false;
			suspended = false;
			fitQueued = false;
			fittedWidth = -1;
		}

		#region Search form
		/// <summary>
		/// The one-line query of the simple form.
		/// </summary>
		public string SimpleQuery
		{
			get
			{
				return simpleTextBox.Text;
			}
			set
			{
				simpleTextBox.Text = value;
				if (value != null)
				{
					simpleTextBox.SelectionStart = value.Length;
				}
			}
		}

		/// <summary>
		/// True while the advanced form is shown.
		/// </summary>
		public bool AdvancedSearch
		{
			get
			{
				return advancedSearch;
			}
		}

		public bool RefineEnabled
		{
			get
			{
				return refineCheckBox.Enabled;
			}
			set
			{
				refineCheckBox.Enabled = value;
			}
		}

		/// <summary>
		/// True when the next search is to look only within the results of the last one.
		/// </summary>
		public bool Refined
		{
			get
			{
				return Constants.Loafers && refineCheckBox.Enabled && refineCheckBox.Checked;
			}
		}

		public bool BackEnabled
		{
			get
			{
				return backButton.Enabled;
			}
			set
			{
				backButton.Enabled = value;
			}
		}

		public bool FwdEnabled
		{
			get
			{
				return fwdButton.Enabled;
			}
			set
			{
				fwdButton.Enabled = value;
			}
		}

		/// <summary>
		/// The choice is kept in the user's settings, and so in the current search tab.
		/// </summary>
		public void ShowSearchSimple()
		{
			advancedSearch = false;
			advancedPanel.Visible = false;
			simplePanel.Visible = true;
			searchPanel.Height = SIMPLE_HEIGHT;
			modeLinkLabel.Text = "Advanced search";
			if (UserPrefs.user.Advanced)
			{
				UserPrefs.user.Advanced = false;
			}
			FitContents();
		}

		public void ShowSearchAdvanced()
		{
			advancedSearch = true;
			simplePanel.Visible = false;
			advancedPanel.Visible = true;
			searchPanel.Height = ADVANCED_HEIGHT;
			modeLinkLabel.Text = "Simple search";
			if (!UserPrefs.user.Advanced)
			{
				UserPrefs.user.Advanced = true;
			}
			FitContents();
		}

		public void FocusSearchForm()
		{
			TextBox box;

			if (advancedSearch)
			{
				box = allTextBox;
			}
			else
			{
				box = simpleTextBox;
			}
			box.Focus();
			box.SelectAll();
		}

		public void ClearSearchValues()
		{
			simpleTextBox.Text = "";
			allTextBox.Text = "";
			phraseTextBox.Text = "";
			anyTextBox.Text = "";
			noneTextBox.Text = "";
			dateTextBox.Text = "";
			nameTextBox.Text = "";
			nameModeComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Fills the advanced form from the search. With simpleToo the simple form is filled too,
		/// with the same search written as a one-line query; otherwise it keeps what was typed.
		/// </summary>
		public void SetSearchValues(Midador.SearchArgs search, bool simpleToo)
		{
			Midador.SearchArgs fields;

			// A search that only holds a one-line query is taken apart into the fields first.
			fields = new Midador.SearchArgs(search);
			if (fields.Mode == Midador.SearchMode.Simple)
			{
				fields.ParseSimpleQuery(fields.SimpleQueryNoParse);
			}
			allTextBox.Text = fields.AdvancedAll;
			phraseTextBox.Text = fields.AdvancedPhrase;
			anyTextBox.Text = fields.AdvancedAny;
			noneTextBox.Text = fields.AdvancedWithout;
			dateTextBox.Text = fields.AdvancedModified;
			nameTextBox.Text = fields.AdvancedFilename;
			nameModeComboBox.SelectedIndex = FilenameModeIndex(fields.AdvancedFilenameMode);

			if (simpleToo)
			{
				// The query is built from a copy of the search.
				simpleTextBox.Text = new Midador.SearchArgs(search).SimpleQuery;
			}
		}

		private int FilenameModeIndex(string mode)
		{
			for (int i = 0; i < FILENAME_MODES.Length; i++)
			{
				if (FILENAME_MODES[i] == mode)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// The search of the form that is shown.
		/// </summary>
		private Midador.SearchArgs GetSearchValues(bool advanced)
		{
			Midador.SearchArgs search = new Midador.SearchArgs();

			if (advanced)
			{
				search.AdvancedAll = allTextBox.Text;
				search.AdvancedPhrase = phraseTextBox.Text;
				search.AdvancedAny = anyTextBox.Text;
				search.AdvancedWithout = noneTextBox.Text;
				search.AdvancedModified = dateTextBox.Text.Trim();
				search.AdvancedFilename = nameTextBox.Text.Trim();
				if (search.AdvancedFilename.Length > 0)
				{
					search.AdvancedFilenameMode = FILENAME_MODES[Math.Max(0, nameModeComboBox.SelectedIndex)];
				}
			}
			else
			{
				search.SimpleQuery = simpleTextBox.Text;
			}
			return search;
		}

		private void OnSearch()
		{
			if (SearchClicked != null)
			{
				SearchClicked(this, GetSearchValues(advancedSearch));
			}
		}

		private void OnSearchButton_Click(object sender, EventArgs e)
		{
			OnSearch();
		}

		/// <summary>
		/// Enter in any box of the form searches.
		/// </summary>
		private void OnSearchBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				OnSearch();
			}
		}

		private void OnSearchBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
			}
		}

		private void OnBackButton_Click(object sender, EventArgs e)
		{
			if (BackClicked != null)
			{
				BackClicked(this, EventArgs.Empty);
			}
		}

		private void OnFwdButton_Click(object sender, EventArgs e)
		{
			if (FwdClicked != null)
			{
				FwdClicked(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Switching forms takes the query along, so the other form shows what was typed.
		/// </summary>
		private void OnModeLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (advancedSearch)
			{
				simpleTextBox.Text = GetSearchValues(true).SimpleQuery;
				ShowSearchSimple();
			}
			else
			{
				SetSearchValues(GetSearchValues(false), false);
				ShowSearchAdvanced();
			}
			FocusSearchForm();
		}

		public void EnableLargeFont()
		{
			searchPanel.Font = largeFont;
		}

		public void DisableLargeFont()
		{
			searchPanel.Font = normalFont;
		}
		#endregion

		#region Views and areas
		/// <summary>
		/// The web view: the header and body areas under the search form, the panel as tall as
		/// they are.
		/// </summary>
		public void ShowHeaderView()
		{
			Point location;
			int width;

			listMode = false;

			// Undocking gives the panel back the bounds it had before it was docked, so the
			// place it fills now is kept.
			location = Location;
			width = Width;
			SuspendLayout();
			Dock = DockStyle.None;
			Location = location;
			Width = width;
			DockPadding.Right = GUIConstants.RTFAREA_RIGHTMARGIN;
			// The panel scrolls under the tab strip and the status bar.
			SendToBack();

			listView1.Hide();
			splitter1.Hide();
			sideBodyArea.Hide();
			infoArea.Hide();
			itemDetailArea.Hide();
			navigationArea.Hide();
			extractArea.Hide();
			panel5.Dock = DockStyle.Fill;
			bodyArea.Dock = DockStyle.Fill;
			bodyArea.ScrollBars = RichTextBoxScrollBars.None;
			bodyArea.Show();
			headerArea.Show();
			rtfArea = bodyArea;
			ResumeLayout(true);

			FitContents();
		}

		/// <summary>
		/// A list view: the panel fills the window between the tab strip and the status bar, with
		/// the list over the extract of the selected result.
		/// </summary>
		public void ShowListView(View view)
		{
			int navigationHeight;

			SuspendLayout();
			// Coming from the web view or from a page of information, the extract gets back its
			// place below the list.
			if (!listMode || infoMode)
			{
				panel5.Dock = DockStyle.Bottom;
				panel5.Height = extractHeight;
			}
			listMode = true;
			infoMode = false;
			DockPadding.Right = 0;

			bodyArea.Hide();
			bodyArea.Dock = DockStyle.Top;
			bodyArea.Height = 0;
			// The extract toolbar lies on the navigation area, which is made tall enough for it.
			navigationHeight = NAVIGATION_MIN_HEIGHT;
			foreach (Control c in navigationArea.Controls)
			{
				navigationHeight = Math.Max(navigationHeight, c.Height + 8);
			}
			navigationArea.Height = navigationHeight;
			navigationArea.Show();
			extractArea.Show();
			splitter1.Show();
			listView1.View = view;
			listView1.Show();
			headerArea.Show();
			ShowSideAreas();
			if (rtfArea == bodyArea)
			{
				rtfArea = sideBodyArea;
			}

			// Docked last of the window's controls, so the tab strip and the status bar keep
			// their places around it.
			Dock = DockStyle.Fill;
			BringToFront();
			ResumeLayout(true);
			FitExtract();
		}

		/// <summary>
		/// Makes the body the area written to, empty. The body is the list view's side body
		/// except for pages of information, which, as in the web view, take the whole body.
		/// </summary>
		public void InitializeBody(bool info)
		{
			infoMode = info;
			if (listMode && !info)
			{
				rtfArea = sideBodyArea;
			}
			else
			{
				rtfArea = bodyArea;
			}
			// Mono's Clear of a focused, scrolled box still measures a selection left over the removed
			// lines (Select All), and throws.
			rtfArea.DeselectAll();
			rtfArea.Clear();

			if (!info)
			{
				listView1.Items.Clear();
				itemDetailArea.Clear();
			}
			if (listMode)
			{
				// The side areas show again once the response is written (CleanupSideBody).
				sideBodyArea.Hide();
				infoArea.Hide();
				itemDetailArea.Hide();
			}
		}

		public void InitializeHeader()
		{
			rtfArea = headerArea;
			headerArea.Clear();
		}

		public void ActivateBody()
		{
			if (listMode)
			{
				rtfArea = sideBodyArea;
			}
			else
			{
				rtfArea = bodyArea;
			}
		}

		public void ActivateHeader()
		{
			rtfArea = headerArea;
		}

		/// <summary>
		/// The navigation links are written anew for each result shown.
		/// </summary>
		public void ActivateNavigation()
		{
			rtfArea = navigationArea;
			navigationArea.Clear();
		}

		public void ActivateExtract()
		{
			rtfArea = extractArea;
		}

		public void ActivateInfo()
		{
			rtfArea = infoArea;
			if (listMode && !infoMode)
			{
				infoArea.Show();
			}
		}

		/// <summary>
		/// Shows the list view's side body as tall as its text, without the line breaks that end
		/// it, and from its first line; it is hidden when nothing was written to it.
		/// </summary>
		public void CleanupSideBody()
		{
			ShowSideAreas();
		}

		/// <summary>
		/// In the list views the side areas sit over the list, each shown only when it holds
		/// text, and never taller than a quarter of the results.
		/// </summary>
		private void ShowSideAreas()
		{
			FHRichTextBox[] areas = new FHRichTextBox[] {sideBodyArea, itemDetailArea};
			int length;

			foreach (FHRichTextBox area in areas)
			{
				length = area.Text.TrimEnd().Length;
				if (listMode && !infoMode && length > 0)
				{
					area.Show();
					area.Height = Math.Min(ContentHeight(area, length), Math.Max(panel4.Height / 4, area.Font.Height * 2));
					area.Select(0, 0);
					area.ScrollToCaret();
				}
				else
				{
					area.Hide();
				}
			}
			FitExtract();
		}

		/// <summary>
		/// The extract below the splitter keeps the height it was given as far as the results
		/// leave room for it; the list above always keeps some.
		/// </summary>
		private void FitExtract()
		{
			FHRichTextBox[] areas = new FHRichTextBox[] {sideBodyArea, infoArea, itemDetailArea};
			int room;

			if (!listMode || infoMode)
			{
				return;
			}
			room = panel4.Height - splitter1.Height - splitter1.MinExtra;
			foreach (FHRichTextBox area in areas)
			{
				if (area.Visible)
				{
					room -= area.Height;
				}
			}
			panel5.Height = Math.Max(splitter1.MinSize, Math.Min(extractHeight, room));
		}

		/// <summary>
		/// Sizes the header to its text; in the web view the panel follows.
		/// </summary>
		public void AdjustHeaderHeight()
		{
			FitHeader();
			if (!listMode)
			{
				FitContents();
			}
		}

		/// <summary>
		/// Offset of the results, below the search form, from the top of the panel.
		/// </summary>
		public int ResultsOffset
		{
			get
			{
				return searchPanel.Height;
			}
		}

		/// <summary>
		/// True when the keyboard is on the results rather than in the search form.
		/// </summary>
		public bool ResultsFocused
		{
			get
			{
				return headerArea.Focused || bodyArea.Focused || sideBodyArea.Focused || infoArea.Focused
					|| itemDetailArea.Focused || navigationArea.Focused || extractArea.Focused || listView1.Focused;
			}
		}

		/// <summary>
		/// While suspended, a request writes its response without the panel being fitted to it
		/// after each piece; Resume fits it once.
		/// </summary>
		public void Suspend()
		{
			suspended = true;
		}

		public void Resume(bool performLayout)
		{
			suspended = false;
			if (performLayout)
			{
				PerformLayout();
			}
			FitContents();
		}

		/// <summary>
		/// Height in pixels that the text of an area takes, with room for its last line.
		/// </summary>
		private int ContentHeight(FHRichTextBox area)
		{
			return ContentHeight(area, area.TextLength);
		}

		/// <summary>
		/// Height of the first length characters of the area's text.
		/// </summary>
		private int ContentHeight(FHRichTextBox area, int length)
		{
			int top;
			int bottom;

			if (length <= 0)
			{
				return 0;
			}
			top = area.GetPositionFromCharIndex(0).Y;
			bottom = area.GetPositionFromCharIndex(length - 1).Y;
			return bottom - top + 2 * area.Font.Height;
		}

		private void FitHeader()
		{
			int height;

			height = ContentHeight(headerArea);
			if (headerArea.Height != height)
			{
				headerArea.Height = height;
			}
		}

		/// <summary>
		/// Fits the header, and in the web view the panel, to the text they hold. The main window
		/// is told when the panel's height changes.
		/// </summary>
		private void FitContents()
		{
			int height;

			if (suspended)
			{
				return;
			}
			FitHeader();
			fittedWidth = Width;
			if (listMode)
			{
				return;
			}
			height = searchPanel.Height + headerArea.Height + ContentHeight(bodyArea) + DockPadding.Bottom;
			if (height != Height)
			{
				Height = height;
				if (ContentsResized != null)
				{
					ContentsResized(this, new ContentsResizedEventArgs(new Rectangle(Left, Top, Width, height)));
				}
			}
		}

		/// <summary>
		/// Text is written piece by piece; the fitting waits until the writing is done.
		/// </summary>
		private void QueueFit()
		{
			if (suspended || fitQueued)
			{
				return;
			}
			if (!IsHandleCreated)
			{
				FitContents();
				return;
			}
			fitQueued = true;
			BeginInvoke(new MethodInvoker(OnQueuedFit));
		}

		private void OnQueuedFit()
		{
			fitQueued = false;
			FitContents();
		}

		private void OnArea_TextChanged(object sender, EventArgs e)
		{
			QueueFit();
		}

		/// <summary>
		/// The result areas are given their window handles as soon as the panel is on screen,
		/// while they are still empty, hidden ones too: a rich text box whose font was set before
		/// it had a handle formats all of its text again in its own font when it gets one, which
		/// would undo the formatting of an area written while hidden.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Later, once the panels that hold the areas have their handles too.
			BeginInvoke(new MethodInvoker(CreateAreaHandles));
		}

		private void CreateAreaHandles()
		{
			FHRichTextBox[] areas = new FHRichTextBox[] {headerArea, bodyArea, sideBodyArea, infoArea, itemDetailArea, navigationArea, extractArea};
			IntPtr handle;

			foreach (FHRichTextBox area in areas)
			{
				if (!area.IsHandleCreated)
				{
					handle = area.Handle;
				}
			}
		}

		/// <summary>
		/// A new width wraps the text anew, and so changes its height.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (Width != fittedWidth)
			{
				QueueFit();
			}
		}

		/// <summary>
		/// A page of information in a list view takes the whole of the results, whatever their
		/// size.
		/// </summary>
		private void OnPanel4_Resize(object sender, EventArgs e)
		{
			if (listMode && infoMode && !splitter1.Visible)
			{
				panel5.Height = panel4.Height;
			}
			else
			{
				FitExtract();
			}
		}

		private void OnSplitter1_MouseDown(object sender, MouseEventArgs e)
		{
			splitterDragging = true;
		}

		/// <summary>
		/// The position is the extract height from now on. A move by the user is also kept in
		/// the settings; the main window sets the position itself for each search tab.
		/// </summary>
		private void OnSplitter1_SplitterMoved(object sender, SplitterEventArgs e)
		{
			extractHeight = panel5.Height;
			if (!splitterDragging)
			{
				return;
			}
			splitterDragging = false;
			UserPrefs.user.ExtractHeight = extractHeight;
		}
		#endregion

		#region Context menu
		/// <summary>
		/// Copy and Select All for the result areas.
		/// </summary>
		public ContextMenu RTFContextMenu
		{
			get
			{
				return rtfContextMenu;
			}
		}

		private void OnRTFContextMenu_Popup(object sender, EventArgs e)
		{
			RichTextBox area = rtfContextMenu.SourceControl as RichTextBox;

			copyMenuItem.Enabled = (area != null && area.SelectionLength > 0);
		}

		private void OnRTFContextMenu_Click(object sender, EventArgs e)
		{
			RichTextBox area = rtfContextMenu.SourceControl as RichTextBox;

			if (area == null)
			{
				return;
			}
			if (sender == copyMenuItem)
			{
				area.Copy();
			}
			else if (sender == selectAllMenuItem)
			{
				area.Focus();
				area.SelectAll();
			}
		}
		#endregion

		#region Results list
		public int ListViewSortedColumn
		{
			get
			{
				return sortColumn;
			}
		}

		public SortOrder ListViewSortOrder
		{
			get
			{
				return sortOrder;
			}
		}

		/// <summary>
		/// Sorts the results once by the column; results found later keep the order they come
		/// in until the next sort.
		/// </summary>
		public void SortListView(int column, SortOrder order)
		{
			if (column < 0 || column >= listView1.Columns.Count)
			{
				column = COLUMN_NAME;
			}
			sortColumn = column;
			sortOrder = order;
			if (order == SortOrder.None)
			{
				// Unsorted is the order of the ranks.
				column = COLUMN_RANK;
				order = SortOrder.Ascending;
			}
			listView1.ListViewItemSorter = new ResultComparer(column, order);
			listView1.Sort();
			listView1.ListViewItemSorter = null;
			if (listView1.SelectedItems.Count > 0)
			{
				listView1.SelectedItems[0].EnsureVisible();
			}
		}

		/// <summary>
		/// A click on a column header sorts by it, the other way round when it is clicked again.
		/// The search tab keeps the sort.
		/// </summary>
		private void OnListView1_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			SortOrder order;

			if (e.Column == sortColumn && sortOrder == SortOrder.Ascending)
			{
				order = SortOrder.Descending;
			}
			else
			{
				order = SortOrder.Ascending;
			}
			SortListView(e.Column, order);
			UserPrefs.tabs.SetTabSortColumn(UserPrefs.user.SelectedTab, sortColumn);
			UserPrefs.tabs.SetTabSort(sortOrder);
		}

		/// <summary>
		/// The selected result's extract is shown below the list.
		/// </summary>
		private void OnListView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListViewItem item;
			int rank;

			if (!listMode || showingExtract || listView1.SelectedItems.Count == 0)
			{
				return;
			}
			item = listView1.SelectedItems[0];
			if (item.SubItems.Count <= COLUMN_RANK)
			{
				return;
			}
			try
			{
				rank = int.Parse(item.SubItems[COLUMN_RANK].Text);
			}
			catch (FormatException)
			{
				return;
			}
			showingExtract = true;
			try
			{
				FHMain.EBS.display_listview_extract(rank, UserPrefs.user.DefaultExtractSize);
			}
			finally
			{
				showingExtract = false;
			}
		}

		/// <summary>
		/// A double click, or Enter, opens the result as its link does in the web view: a file,
		/// folder, archive member, message or attachment. As there, an expired evaluation opens
		/// nothing.
		/// </summary>
		private void OnListView1_ItemActivate(object sender, EventArgs e)
		{
			ListViewItem item;
			string[] args = {"GET", ""};
			string path;
			string mailID;

			if (!listMode || listView1.SelectedItems.Count == 0 || Constants.DEFAULT_DEPTH <= 11)
			{
				return;
			}
			item = listView1.SelectedItems[0];
			if (item.SubItems.Count <= COLUMN_DATE)
			{
				return;
			}
			// The folder keeps its closing separator, so folder and name make the path.
			path = item.SubItems[COLUMN_FOLDER].Text + item.Text;
			mailID = item.Tag as string;

			Cursor = Cursors.WaitCursor;
			switch (item.SubItems[COLUMN_TYPE].Text)
			{
				case "mail":
				{
					OutlookMail om = new OutlookMail();
					om.Action(mailID, mailID, OutlookMail.Cmd.Display);
					om.Close();
					break;
				}
				case "attachment":
					args[1] = mailID;
					FHMain.EBS.service_request(args, "", 0, UserPrefs.user.DefaultExtractSize, false);
					break;
				case "zip item":
					args[1] = path;
					FHMain.EBS.OpenArchiveItem(args);
					break;
				case "folder":
					args[1] = path + @"\";
					FHMain.EBS.service_request(args, "", 0, UserPrefs.user.DefaultExtractSize, false);
					break;
				default:
					args[1] = path;
					FHMain.EBS.service_request(args, "", 0, UserPrefs.user.DefaultExtractSize, false);
					break;
			}
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Orders results by one column: rank, score, size and date by their values, the others
		/// by their text. Equal values keep the order of the ranks.
		/// </summary>
		private class ResultComparer : IComparer
		{
			private int column;
			private SortOrder order;

			public ResultComparer(int column, SortOrder order)
			{
				this.column = column;
				this.order = order;
			}

			public int Compare(object x, object y)
			{
				ListViewItem a = (ListViewItem)x;
				ListViewItem b = (ListViewItem)y;
				int result;

				switch (column)
				{
					case COLUMN_RANK:
					case COLUMN_SCORE:
						result = Number(Cell(a, column)).CompareTo(Number(Cell(b, column)));
						break;
					case COLUMN_SIZE:
						result = Bytes(Cell(a, column)).CompareTo(Bytes(Cell(b, column)));
						break;
					case COLUMN_DATE:
						result = When(Cell(a, column)).CompareTo(When(Cell(b, column)));
						break;
					default:
						result = String.Compare(Cell(a, column), Cell(b, column), true, CultureInfo.CurrentCulture);
						break;
				}
				if (result == 0 && column != COLUMN_RANK)
				{
					result = Number(Cell(a, COLUMN_RANK)).CompareTo(Number(Cell(b, COLUMN_RANK)));
				}
				if (order == SortOrder.Descending)
				{
					result = -result;
				}
				return result;
			}

			private static string Cell(ListViewItem item, int column)
			{
				if (column < item.SubItems.Count)
				{
					return item.SubItems[column].Text;
				}
				return "";
			}

			/// <summary>
			/// A rank, or a score such as "85%"; text that is no number ("NA") sorts first.
			/// </summary>
			private static double Number(string s)
			{
				double n;

				if (Double.TryParse(s.TrimEnd('%'), NumberStyles.Float, CultureInfo.CurrentCulture, out n))
				{
					return n;
				}
				return -1;
			}

			/// <summary>
			/// A size as the results give it, such as "12k" or "1.5m", in bytes.
			/// </summary>
			private static double Bytes(string s)
			{
				double n;
				double unit;

				s = s.Trim().ToLower();
				if (s.Length == 0)
				{
					return -1;
				}
				switch (s[s.Length - 1])
				{
					case 'k':	unit = 1024.0;				break;
					case 'm':	unit = 1048576.0;			break;
					case 'g':	unit = 1073741824.0;		break;
					default:	unit = 0;					break;
				}
				if (unit > 0)
				{
					s = s.Substring(0, s.Length - 1);
				}
				else
				{
					unit = 1;
				}
				if (Double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out n))
				{
					return n * unit;
				}
				return -1;
			}

			private static DateTime When(string s)
			{
				DateTime d;

				if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
				{
					return d;
				}
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Index of the list's image for a result: "folder", "eml" (a message) and "attachment"
		/// have their own; a file name gets the image of its extension. Each image is drawn the
		/// first time it is asked for, in both list sizes.
		/// </summary>
		public int GetImageIndex(string name)
		{
			string key;
			int dot;
			int index;

			key = (name == null) ? "" : name.ToLower();
			if (key != "folder" && key != "eml" && key != "attachment")
			{
				dot = key.LastIndexOf('.');
				if (dot >= 0)
				{
					key = key.Substring(dot + 1);
				}
				else
				{
					key = "";
				}
			}
			if (imageIndexes.Contains(key))
			{
				return (int)imageIndexes[key];
			}
			smallImageList.Images.Add(DrawImage(key, smallImageList.ImageSize.Width));
			largeImageList.Images.Add(DrawImage(key, largeImageList.ImageSize.Width));
			index = smallImageList.Images.Count - 1;
			imageIndexes[key] = index;
			return index;
		}

		/// <summary>
		/// A folder, an envelope for a message, a clipped page for an attachment, or a page with
		/// a band in a colour of its extension; large images write the extension on the band.
		/// </summary>
		private static Image DrawImage(string key, int size)
		{
			Bitmap image;
			Graphics g;
			Pen outline;
			float u;

			image = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(image);
			g.Clear(System.Drawing.Color.Transparent);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			outline = new Pen(System.Drawing.Color.FromArgb(96, 96, 96));
			u = size / 16f;

			if (key == "folder")
			{
				Brush folder = new SolidBrush(System.Drawing.Color.FromArgb(240, 200, 80));
				g.FillRectangle(folder, 1 * u, 3 * u, 6 * u, 3 * u);
				g.DrawRectangle(outline, 1 * u, 3 * u, 6 * u, 3 * u);
				g.FillRectangle(folder, 1 * u, 5 * u, 14 * u, 9 * u);
				g.DrawRectangle(outline, 1 * u, 5 * u, 14 * u, 9 * u);
				folder.Dispose();
			}
			else if (key == "eml")
			{
				g.FillRectangle(Brushes.White, 1 * u, 4 * u, 14 * u, 9 * u);
				g.DrawRectangle(outline, 1 * u, 4 * u, 14 * u, 9 * u);
				g.DrawLine(outline, 1 * u, 4 * u, 8 * u, 9 * u);
				g.DrawLine(outline, 15 * u, 4 * u, 8 * u, 9 * u);
			}
			else
			{
				PointF[] page = new PointF[] {
					new PointF(3 * u, 1 * u), new PointF(10 * u, 1 * u), new PointF(13 * u, 4 * u),
					new PointF(13 * u, 15 * u), new PointF(3 * u, 15 * u)};
				Brush band;
				int hash;

				g.FillPolygon(Brushes.White, page);
				g.DrawPolygon(outline, page);
				g.DrawLine(outline, 10 * u, 1 * u, 10 * u, 4 * u);
				g.DrawLine(outline, 10 * u, 4 * u, 13 * u, 4 * u);
				if (key == "attachment")
				{
					Pen clip = new Pen(System.Drawing.Color.FromArgb(64, 64, 160), Math.Max(1f, u));
					g.DrawLine(clip, 6 * u, 0 * u, 6 * u, 9 * u);
					g.DrawLine(clip, 8 * u, 2 * u, 8 * u, 11 * u);
					g.DrawArc(clip, 6 * u, 9 * u, 2 * u, 2 * u, 0, 180);
					clip.Dispose();
				}
				else if (key.Length > 0)
				{
					hash = 0;
					foreach (char c in key)
					{
						hash = (hash * 31 + c) & 0xFFFFFF;
					}
					band = new SolidBrush(System.Drawing.Color.FromArgb(64 + (hash & 0x7F), 64 + ((hash >> 8) & 0x7F), 64 + ((hash >> 16) & 0x7F)));
					g.FillRectangle(band, 1 * u, 9 * u, 14 * u, 5 * u);
					band.Dispose();
					if (size >= 32)
					{
						Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 4 * u, FontStyle.Bold, GraphicsUnit.Pixel);
						StringFormat format = new StringFormat();
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						g.DrawString(key.Length > 4 ? key.Substring(0, 4) : key, font, Brushes.White, new RectangleF(1 * u, 9 * u, 14 * u, 5 * u), format);
						format.Dispose();
						font.Dispose();
					}
				}
			}
			outline.Dispose();
			g.Dispose();
			return image;
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.searchPanel = new System.Windows.Forms.Panel();
			this.headPanel = new Evbedex.GUI.Panels.FHHeadPanel();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.searchButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.fwdButton = new System.Windows.Forms.Button();
			this.modeLinkLabel = new System.Windows.Forms.LinkLabel();
			this.refineCheckBox = new System.Windows.Forms.CheckBox();
			this.simplePanel = new System.Windows.Forms.Panel();
			this.simpleTextBox = new System.Windows.Forms.TextBox();
			this.advancedPanel = new System.Windows.Forms.Panel();
			this.allLabel = new System.Windows.Forms.Label();
			this.allTextBox = new System.Windows.Forms.TextBox();
			this.phraseLabel = new System.Windows.Forms.Label();
			this.phraseTextBox = new System.Windows.Forms.TextBox();
			this.anyLabel = new System.Windows.Forms.Label();
			this.anyTextBox = new System.Windows.Forms.TextBox();
			this.noneLabel = new System.Windows.Forms.Label();
			this.noneTextBox = new System.Windows.Forms.TextBox();
			this.dateLabel = new System.Windows.Forms.Label();
			this.dateTextBox = new System.Windows.Forms.TextBox();
			this.dateHintLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.nameModeComboBox = new System.Windows.Forms.ComboBox();
			this.headerArea = new Evbedex.GUI.FHRichTextBox();
			this.panel4 = new System.Windows.Forms.Panel();
			this.listView1 = new Evbedex.GUI.Panels.FHListView();
			this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.rankColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.scoreColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.titleColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.folderColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.typeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.sizeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.dateColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.smallImageList = new System.Windows.Forms.ImageList(this.components);
			this.largeImageList = new System.Windows.Forms.ImageList(this.components);
			this.itemDetailArea = new Evbedex.GUI.FHRichTextBox();
			this.infoArea = new Evbedex.GUI.FHRichTextBox();
			this.sideBodyArea = new Evbedex.GUI.FHRichTextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel5 = new System.Windows.Forms.Panel();
			this.extractArea = new Evbedex.GUI.FHRichTextBox();
			this.bodyArea = new Evbedex.GUI.FHRichTextBox();
			this.navigationArea = new Evbedex.GUI.FHRichTextBox();
			this.rtfContextMenu = new System.Windows.Forms.ContextMenu();
			this.copyMenuItem = new System.Windows.Forms.MenuItem();
			this.selectAllMenuItem = new System.Windows.Forms.MenuItem();
			this.searchPanel.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.simplePanel.SuspendLayout();
			this.advancedPanel.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// searchPanel
			// 
			this.searchPanel.BackColor = System.Drawing.SystemColors.Window;
			this.searchPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.simplePanel,
				this.advancedPanel,
				this.buttonPanel,
				this.headPanel});
			this.searchPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.searchPanel.Location = new System.Drawing.Point(0, 0);
			this.searchPanel.Name = "searchPanel";
			this.searchPanel.Size = new System.Drawing.Size(890, 56);
			this.searchPanel.TabIndex = 0;
			// 
			// headPanel
			// 
			this.headPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.headPanel.Location = new System.Drawing.Point(0, 0);
			this.headPanel.Name = "headPanel";
			this.headPanel.Size = new System.Drawing.Size(170, 56);
			this.headPanel.TabIndex = 3;
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.searchButton,
				this.backButton,
				this.fwdButton,
				this.modeLinkLabel,
				this.refineCheckBox});
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.buttonPanel.Location = new System.Drawing.Point(684, 0);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(206, 56);
			this.buttonPanel.TabIndex = 2;
			// 
			// searchButton
			// 
			this.searchButton.BackColor = System.Drawing.SystemColors.Control;
			this.searchButton.Location = new System.Drawing.Point(8, 14);
			this.searchButton.Name = "searchButton";
			this.searchButton.Size = new System.Drawing.Size(70, 24);
			this.searchButton.TabIndex = 0;
			this.searchButton.Text = "Search";
			this.searchButton.Click += new System.EventHandler(this.OnSearchButton_Click);
			// 
			// backButton
			// 
			this.backButton.BackColor = System.Drawing.SystemColors.Control;
			this.backButton.Enabled = false;
			this.backButton.Location = new System.Drawing.Point(82, 14);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(56, 24);
			this.backButton.TabIndex = 1;
			this.backButton.TabStop = false;
			this.backButton.Text = "< Back";
			this.backButton.Click += new System.EventHandler(this.OnBackButton_Click);
			// 
			// fwdButton
			// 
			this.fwdButton.BackColor = System.Drawing.SystemColors.Control;
			this.fwdButton.Enabled = false;
			this.fwdButton.Location = new System.Drawing.Point(142, 14);
			this.fwdButton.Name = "fwdButton";
			this.fwdButton.Size = new System.Drawing.Size(56, 24);
			this.fwdButton.TabIndex = 2;
			this.fwdButton.TabStop = false;
			this.fwdButton.Text = "Fwd >";
			this.fwdButton.Click += new System.EventHandler(this.OnFwdButton_Click);
			// 
			// modeLinkLabel
			// 
			this.modeLinkLabel.Location = new System.Drawing.Point(8, 40);
			this.modeLinkLabel.Name = "modeLinkLabel";
			this.modeLinkLabel.Size = new System.Drawing.Size(120, 16);
			this.modeLinkLabel.TabIndex = 3;
			this.modeLinkLabel.TabStop = true;
			this.modeLinkLabel.Text = "Advanced search";
			this.modeLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnModeLinkLabel_LinkClicked);
			// 
			// refineCheckBox
			// 
			this.refineCheckBox.Location = new System.Drawing.Point(132, 38);
			this.refineCheckBox.Name = "refineCheckBox";
			this.refineCheckBox.Size = new System.Drawing.Size(70, 18);
			this.refineCheckBox.TabIndex = 4;
			this.refineCheckBox.Text = "Refine";
			// 
			// simplePanel
			// 
			this.simplePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.simpleTextBox});
			this.simplePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.simplePanel.Location = new System.Drawing.Point(170, 0);
			this.simplePanel.Name = "simplePanel";
			this.simplePanel.Size = new System.Drawing.Size(514, 56);
			this.simplePanel.TabIndex = 0;
			// 
			// simpleTextBox
			// 
			this.simpleTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.simpleTextBox.Location = new System.Drawing.Point(4, 16);
			this.simpleTextBox.Name = "simpleTextBox";
			this.simpleTextBox.Size = new System.Drawing.Size(506, 20);
			this.simpleTextBox.TabIndex = 0;
			this.simpleTextBox.Text = "";
			this.simpleTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.simpleTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// advancedPanel
			// 
			this.advancedPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.allLabel,
				this.allTextBox,
				this.phraseLabel,
				this.phraseTextBox,
				this.anyLabel,
				this.anyTextBox,
				this.noneLabel,
				this.noneTextBox,
				this.dateLabel,
				this.dateTextBox,
				this.dateHintLabel,
				this.nameLabel,
				this.nameTextBox,
				this.nameModeComboBox});
			this.advancedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.advancedPanel.Location = new System.Drawing.Point(170, 0);
			this.advancedPanel.Name = "advancedPanel";
			this.advancedPanel.Size = new System.Drawing.Size(514, 168);
			this.advancedPanel.TabIndex = 1;
			this.advancedPanel.Visible = false;
			// 
			// allLabel
			// 
			this.allLabel.Location = new System.Drawing.Point(4, 9);
			this.allLabel.Name = "allLabel";
			this.allLabel.Size = new System.Drawing.Size(128, 16);
			this.allLabel.TabIndex = 0;
			this.allLabel.Text = "All of these words:";
			// 
			// allTextBox
			// 
			this.allTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.allTextBox.Location = new System.Drawing.Point(136, 6);
			this.allTextBox.Name = "allTextBox";
			this.allTextBox.Size = new System.Drawing.Size(374, 20);
			this.allTextBox.TabIndex = 1;
			this.allTextBox.Text = "";
			this.allTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.allTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// phraseLabel
			// 
			this.phraseLabel.Location = new System.Drawing.Point(4, 35);
			this.phraseLabel.Name = "phraseLabel";
			this.phraseLabel.Size = new System.Drawing.Size(128, 16);
			this.phraseLabel.TabIndex = 2;
			this.phraseLabel.Text = "The exact phrase:";
			// 
			// phraseTextBox
			// 
			this.phraseTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.phraseTextBox.Location = new System.Drawing.Point(136, 32);
			this.phraseTextBox.Name = "phraseTextBox";
			this.phraseTextBox.Size = new System.Drawing.Size(374, 20);
			this.phraseTextBox.TabIndex = 3;
			this.phraseTextBox.Text = "";
			this.phraseTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.phraseTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// anyLabel
			// 
			this.anyLabel.Location = new System.Drawing.Point(4, 61);
			this.anyLabel.Name = "anyLabel";
			this.anyLabel.Size = new System.Drawing.Size(128, 16);
			this.anyLabel.TabIndex = 4;
			this.anyLabel.Text = "Any of these words:";
			// 
			// anyTextBox
			// 
			this.anyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.anyTextBox.Location = new System.Drawing.Point(136, 58);
			this.anyTextBox.Name = "anyTextBox";
			this.anyTextBox.Size = new System.Drawing.Size(374, 20);
			this.anyTextBox.TabIndex = 5;
			this.anyTextBox.Text = "";
			this.anyTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.anyTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// noneLabel
			// 
			this.noneLabel.Location = new System.Drawing.Point(4, 87);
			this.noneLabel.Name = "noneLabel";
			this.noneLabel.Size = new System.Drawing.Size(128, 16);
			this.noneLabel.TabIndex = 6;
			this.noneLabel.Text = "None of these words:";
			// 
			// noneTextBox
			// 
			this.noneTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.noneTextBox.Location = new System.Drawing.Point(136, 84);
			this.noneTextBox.Name = "noneTextBox";
			this.noneTextBox.Size = new System.Drawing.Size(374, 20);
			this.noneTextBox.TabIndex = 7;
			this.noneTextBox.Text = "";
			this.noneTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.noneTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// dateLabel
			// 
			this.dateLabel.Location = new System.Drawing.Point(4, 113);
			this.dateLabel.Name = "dateLabel";
			this.dateLabel.Size = new System.Drawing.Size(128, 16);
			this.dateLabel.TabIndex = 8;
			this.dateLabel.Text = "Date modified:";
			// 
			// dateTextBox
			// 
			this.dateTextBox.Location = new System.Drawing.Point(136, 110);
			this.dateTextBox.Name = "dateTextBox";
			this.dateTextBox.Size = new System.Drawing.Size(150, 20);
			this.dateTextBox.TabIndex = 9;
			this.dateTextBox.Text = "";
			this.dateTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.dateTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// dateHintLabel
			// 
			this.dateHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.dateHintLabel.ForeColor = System.Drawing.SystemColors.GrayText;
			this.dateHintLabel.Location = new System.Drawing.Point(292, 113);
			this.dateHintLabel.Name = "dateHintLabel";
			this.dateHintLabel.Size = new System.Drawing.Size(218, 16);
			this.dateHintLabel.TabIndex = 10;
			this.dateHintLabel.Text = "e.g. today, last 7 days, help";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(4, 139);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(128, 16);
			this.nameLabel.TabIndex = 11;
			this.nameLabel.Text = "Name contains:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.nameTextBox.Location = new System.Drawing.Point(136, 136);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(220, 20);
			this.nameTextBox.TabIndex = 12;
			this.nameTextBox.Text = "";
			this.nameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchBox_KeyDown);
			this.nameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchBox_KeyPress);
			// 
			// nameModeComboBox
			// 
			this.nameModeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nameModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.nameModeComboBox.Items.AddRange(new object[] {
				"of files",
				"of folders",
				"of files or folders"});
			this.nameModeComboBox.Location = new System.Drawing.Point(360, 136);
			this.nameModeComboBox.Name = "nameModeComboBox";
			this.nameModeComboBox.Size = new System.Drawing.Size(150, 21);
			this.nameModeComboBox.TabIndex = 13;
			// 
			// headerArea
			// 
			this.headerArea.BackColor = System.Drawing.SystemColors.Window;
			this.headerArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.headerArea.DetectUrls = false;
			this.headerArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerArea.Location = new System.Drawing.Point(0, 56);
			this.headerArea.Name = "headerArea";
			this.headerArea.ReadOnly = true;
			this.headerArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.headerArea.Size = new System.Drawing.Size(890, 0);
			this.headerArea.TabIndex = 1;
			this.headerArea.Text = "";
			this.headerArea.TextChanged += new System.EventHandler(this.OnArea_TextChanged);
			// 
			// panel4
			// 
			this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.listView1,
				this.itemDetailArea,
				this.infoArea,
				this.sideBodyArea,
				this.splitter1,
				this.panel5});
			this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel4.Location = new System.Drawing.Point(0, 56);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(890, 405);
			this.panel4.TabIndex = 2;
			this.panel4.Resize += new System.EventHandler(this.OnPanel4_Resize);
			// 
			// listView1
			// 
			this.listView1.AllowColumnReorder = true;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.nameColumnHeader,
				this.rankColumnHeader,
				this.scoreColumnHeader,
				this.titleColumnHeader,
				this.folderColumnHeader,
				this.typeColumnHeader,
				this.sizeColumnHeader,
				this.dateColumnHeader});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.LargeImageList = this.largeImageList;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(890, 148);
			this.listView1.SmallImageList = this.smallImageList;
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.Visible = false;
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListView1_ColumnClick);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.OnListView1_SelectedIndexChanged);
			this.listView1.ItemActivate += new System.EventHandler(this.OnListView1_ItemActivate);
			// 
			// nameColumnHeader
			// 
			this.nameColumnHeader.Text = "Name";
			this.nameColumnHeader.Width = 150;
			// 
			// rankColumnHeader
			// 
			this.rankColumnHeader.Text = "Rank";
			this.rankColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.rankColumnHeader.Width = 80;
			// 
			// scoreColumnHeader
			// 
			this.scoreColumnHeader.Text = "Score";
			this.scoreColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.scoreColumnHeader.Width = 80;
			// 
			// titleColumnHeader
			// 
			this.titleColumnHeader.Text = "Title";
			this.titleColumnHeader.Width = 150;
			// 
			// folderColumnHeader
			// 
			this.folderColumnHeader.Text = "Folder";
			this.folderColumnHeader.Width = 150;
			// 
			// typeColumnHeader
			// 
			this.typeColumnHeader.Text = "Type";
			this.typeColumnHeader.Width = 80;
			// 
			// sizeColumnHeader
			// 
			this.sizeColumnHeader.Text = "Size";
			this.sizeColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.sizeColumnHeader.Width = 80;
			// 
			// dateColumnHeader
			// 
			this.dateColumnHeader.Text = "Date";
			this.dateColumnHeader.Width = 100;
			// 
			// smallImageList
			// 
			this.smallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.smallImageList.ImageSize = new System.Drawing.Size(16, 16);
			// 
			// largeImageList
			// 
			this.largeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.largeImageList.ImageSize = new System.Drawing.Size(32, 32);
			// 
			// itemDetailArea
			// 
			this.itemDetailArea.BackColor = System.Drawing.SystemColors.Window;
			this.itemDetailArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.itemDetailArea.DetectUrls = false;
			this.itemDetailArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.itemDetailArea.Location = new System.Drawing.Point(0, 0);
			this.itemDetailArea.Name = "itemDetailArea";
			this.itemDetailArea.ReadOnly = true;
			this.itemDetailArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.itemDetailArea.Size = new System.Drawing.Size(890, 60);
			this.itemDetailArea.TabIndex = 1;
			this.itemDetailArea.Text = "";
			this.itemDetailArea.Visible = false;
			// 
			// infoArea
			// 
			this.infoArea.BackColor = System.Drawing.SystemColors.Window;
			this.infoArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.infoArea.DetectUrls = false;
			this.infoArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.infoArea.Location = new System.Drawing.Point(0, 0);
			this.infoArea.Name = "infoArea";
			this.infoArea.ReadOnly = true;
			this.infoArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.infoArea.Size = new System.Drawing.Size(890, 80);
			this.infoArea.TabIndex = 2;
			this.infoArea.Text = "";
			this.infoArea.Visible = false;
			// 
			// sideBodyArea
			// 
			this.sideBodyArea.BackColor = System.Drawing.SystemColors.Window;
			this.sideBodyArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.sideBodyArea.DetectUrls = false;
			this.sideBodyArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.sideBodyArea.Location = new System.Drawing.Point(0, 0);
			this.sideBodyArea.Name = "sideBodyArea";
			this.sideBodyArea.ReadOnly = true;
			this.sideBodyArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.sideBodyArea.Size = new System.Drawing.Size(890, 60);
			this.sideBodyArea.TabIndex = 3;
			this.sideBodyArea.Text = "";
			this.sideBodyArea.Visible = false;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 148);
			this.splitter1.MinExtra = 50;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(890, 4);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			this.splitter1.Visible = false;
			this.splitter1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnSplitter1_MouseDown);
			this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitter1_SplitterMoved);
			// 
			// panel5
			// 
			this.panel5.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.extractArea,
				this.bodyArea,
				this.navigationArea});
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(890, 405);
			this.panel5.TabIndex = 5;
			// 
			// extractArea
			// 
			this.extractArea.BackColor = System.Drawing.SystemColors.Window;
			this.extractArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.extractArea.DetectUrls = false;
			this.extractArea.Dock = System.Windows.Forms.DockStyle.Fill;
			this.extractArea.Location = new System.Drawing.Point(0, 28);
			this.extractArea.Name = "extractArea";
			this.extractArea.ReadOnly = true;
			this.extractArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.extractArea.Size = new System.Drawing.Size(890, 377);
			this.extractArea.TabIndex = 2;
			this.extractArea.Text = "";
			this.extractArea.Visible = false;
			// 
			// bodyArea
			// 
			this.bodyArea.BackColor = System.Drawing.SystemColors.Window;
			this.bodyArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.bodyArea.DetectUrls = false;
			this.bodyArea.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bodyArea.Location = new System.Drawing.Point(0, 0);
			this.bodyArea.Name = "bodyArea";
			this.bodyArea.ReadOnly = true;
			this.bodyArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.bodyArea.Size = new System.Drawing.Size(890, 405);
			this.bodyArea.TabIndex = 1;
			this.bodyArea.Text = "";
			this.bodyArea.TextChanged += new System.EventHandler(this.OnArea_TextChanged);
			// 
			// navigationArea
			// 
			this.navigationArea.BackColor = System.Drawing.Color.AliceBlue;
			this.navigationArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.navigationArea.DetectUrls = false;
			this.navigationArea.Dock = System.Windows.Forms.DockStyle.Top;
			this.navigationArea.Location = new System.Drawing.Point(0, 0);
			this.navigationArea.Name = "navigationArea";
			this.navigationArea.ReadOnly = true;
			this.navigationArea.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.navigationArea.Size = new System.Drawing.Size(890, 28);
			this.navigationArea.TabIndex = 0;
			this.navigationArea.Text = "";
			this.navigationArea.Visible = false;
			// 
			// rtfContextMenu
			// 
			this.rtfContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.copyMenuItem,
				this.selectAllMenuItem});
			this.rtfContextMenu.Popup += new System.EventHandler(this.OnRTFContextMenu_Popup);
			// 
			// copyMenuItem
			// 
			this.copyMenuItem.Index = 0;
			this.copyMenuItem.Text = "&Copy";
			this.copyMenuItem.Click += new System.EventHandler(this.OnRTFContextMenu_Click);
			// 
			// selectAllMenuItem
			// 
			this.selectAllMenuItem.Index = 1;
			this.selectAllMenuItem.Text = "Select &All";
			this.selectAllMenuItem.Click += new System.EventHandler(this.OnRTFContextMenu_Click);
			// 
			// FHMainPanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.panel4,
				this.headerArea,
				this.searchPanel});
			this.Name = "FHMainPanel";
			this.Size = new System.Drawing.Size(890, 461);
			this.searchPanel.ResumeLayout(false);
			this.buttonPanel.ResumeLayout(false);
			this.simplePanel.ResumeLayout(false);
			this.advancedPanel.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
