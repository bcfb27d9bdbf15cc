/*
 * Shows the FHPrefsData settings across five tabs and builds the edited values on demand. The
 * constructor stores the given data, fills every control through ShowValues, and then attaches the
 * check boxes that enable other controls, calling UpdateEnabled once at the end. The Options
 * getter starts from the stored data and overwrites each field the dialog shows. It turns combo
 * box indexes back into values through parallel arrays and lists that ShowValues filled.
 * okButton_Click reads Options and refuses a hot key with no modifier, or two identical hot keys,
 * before it closes with OK. ShowRemoteIndexChooser is a separate static entry point that uses no
 * form instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Evbedex.GUI
{
	/// <summary>
	/// Preferences dialog. It edits a copy of the settings it is given and stores nothing itself:
	/// after OK the caller reads Options and applies them. Settings the dialog does not show are
	/// handed back unchanged. New hot keys are read when the program starts.
	/// </summary>
	public class PreferencesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTab;
		private System.Windows.Forms.TabPage displayTab;
		private System.Windows.Forms.TabPage indexingTab;
		private System.Windows.Forms.TabPage hotKeysTab;
		private System.Windows.Forms.TabPage updatesTab;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		// General
		private System.Windows.Forms.CheckBox autoRunCheckBox;
		private System.Windows.Forms.CheckBox showNotifyIconCheckBox;
		private System.Windows.Forms.CheckBox showCloseNoticeCheckBox;
		private System.Windows.Forms.CheckBox showAboutBoxCheckBox;
		private System.Windows.Forms.CheckBox toolTipsCheckBox;
		private System.Windows.Forms.CheckBox searchWhileTypingCheckBox;
		private System.Windows.Forms.CheckBox fileNameCheckBox;
		private System.Windows.Forms.CheckBox searchFileNameCheckBox;
		private System.Windows.Forms.CheckBox searchFolderNameCheckBox;
		private System.Windows.Forms.Label loggingLabel;
		private System.Windows.Forms.ComboBox loggingComboBox;

		// Display
		private System.Windows.Forms.GroupBox webViewGroup;
		private System.Windows.Forms.Label wvFontLabel;
		private System.Windows.Forms.ComboBox wvFontComboBox;
		private System.Windows.Forms.Label wvExtractLabel;
		private System.Windows.Forms.NumericUpDown wvExtractUpDown;
		private System.Windows.Forms.Label wvResultsLabel;
		private System.Windows.Forms.NumericUpDown wvResultsUpDown;
		private System.Windows.Forms.GroupBox listViewGroup;
		private System.Windows.Forms.Label lvFontLabel;
		private System.Windows.Forms.ComboBox lvFontComboBox;
		private System.Windows.Forms.Label lvExtractLabel;
		private System.Windows.Forms.NumericUpDown lvExtractUpDown;
		private System.Windows.Forms.Label lvResultsLabel;
		private System.Windows.Forms.NumericUpDown lvResultsUpDown;

		// Indexing
		private System.Windows.Forms.CheckBox timeLimitCheckBox;
		private System.Windows.Forms.DateTimePicker timeStartPicker;
		private System.Windows.Forms.Label timeAndLabel;
		private System.Windows.Forms.DateTimePicker timeEndPicker;
		private System.Windows.Forms.Label sleepLabel;
		private System.Windows.Forms.NumericUpDown sleepUpDown;
		private System.Windows.Forms.Label sleepUnitLabel;
		private System.Windows.Forms.CheckBox cpuLimitCheckBox;
		private System.Windows.Forms.NumericUpDown cpuLimitUpDown;
		private System.Windows.Forms.Label cpuUnitLabel;
		private System.Windows.Forms.CheckBox filterLimitCheckBox;
		private System.Windows.Forms.NumericUpDown filterLimitUpDown;
		private System.Windows.Forms.Label filterUnitLabel;
		private System.Windows.Forms.CheckBox mergeCheckBox;

		// Hot keys
		private System.Windows.Forms.Label hk1Label;
		private System.Windows.Forms.CheckBox hk1CtrlCheckBox;
		private System.Windows.Forms.CheckBox hk1ShiftCheckBox;
		private System.Windows.Forms.CheckBox hk1AltCheckBox;
		private System.Windows.Forms.CheckBox hk1WinCheckBox;
		private System.Windows.Forms.ComboBox hk1KeyComboBox;
		private System.Windows.Forms.Label hk2Label;
		private System.Windows.Forms.CheckBox hk2CtrlCheckBox;
		private System.Windows.Forms.CheckBox hk2ShiftCheckBox;
		private System.Windows.Forms.CheckBox hk2AltCheckBox;
		private System.Windows.Forms.CheckBox hk2WinCheckBox;
		private System.Windows.Forms.ComboBox hk2KeyComboBox;
		private System.Windows.Forms.Label hkNoteLabel;

		// Updates
		private System.Windows.Forms.CheckBox checkForUpdatesCheckBox;
		private System.Windows.Forms.Label intervalLabel;
		private System.Windows.Forms.ComboBox intervalComboBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// The settings as given; Options starts from this copy.
		private FHPrefsData data;

		// Choices of the combo boxes, in list order.
		private static readonly FHFontSize[] fontSizes = new FHFontSize[] { FHFontSize.Smaller, FHFontSize.Normal, FHFontSize.Larger };
		/// <summary>
		/// Display names for fontSizes at the same indexes; FillFontSizes and Options rely on the
		/// two arrays matching.
		/// </summary>
		private static readonly string[] fontSizeNames = new string[] { "Smaller", "Normal", "Larger" };
		/// <summary>
		/// Paired by index with intervalNames, in the order of the interval combo box.
		/// </summary>
		private static readonly WebUpdateInterval[] intervals = new WebUpdateInterval[] { WebUpdateInterval.Day, WebUpdateInterval.Week, WebUpdateInterval.Month };
		private static readonly string[] intervalNames = new string[] { "Every day", "Every week", "Every month" };
		/// <summary>
		/// Level values in the same order as the logging combo box items, so a combo index maps to
		/// a level.
		/// </summary>
		private ArrayList loggingLevels = new ArrayList();
		/// <summary>
		/// Keys in the same order as the hk1KeyComboBox items, filled by ShowHotKey; hk2Keys does
		/// the same for the second hot key.
		/// </summary>
		private ArrayList hk1Keys = new ArrayList();
		private ArrayList hk2Keys = new ArrayList();

		public PreferencesForm(FHPrefsData prefs)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			data = prefs;
			// Filled before the handlers are attached, so changes made while filling do not reach
			// OnDependencyChanged; UpdateEnabled runs once afterwards instead.
			ShowValues();

			showNotifyIconCheckBox.CheckedChanged += new EventHandler(OnDependencyChanged);
			timeLimitCheckBox.CheckedChanged += new EventHandler(OnDependencyChanged);
			cpuLimitCheckBox.CheckedChanged += new EventHandler(OnDependencyChanged);
			filterLimitCheckBox.CheckedChanged += new EventHandler(OnDependencyChanged);
			checkForUpdatesCheckBox.CheckedChanged += new EventHandler(OnDependencyChanged);
			okButton.Click += new EventHandler(okButton_Click);
			UpdateEnabled();
		}

		/// <summary>
		/// The settings as edited in the dialog.
		/// </summary>
		public FHPrefsData Options
		{
			get
			{
				// Fields that the dialog does not show keep the values of data.
				FHPrefsData d = data;

				d.AutoRun = autoRunCheckBox.Checked;
				d.ShowNotifyIcon = showNotifyIconCheckBox.Checked;
				d.ShowCloseNotice = showCloseNoticeCheckBox.Checked;
				d.ShowAboutBox = showAboutBoxCheckBox.Checked;
				d.ToolTipsEnabled = toolTipsCheckBox.Checked;
				d.SearchWhileTypingEnabled = searchWhileTypingCheckBox.Checked;
				d.FileNameEnabled = fileNameCheckBox.Checked;
				d.SearchFileNameEnabled = searchFileNameCheckBox.Checked;
				d.SearchFolderNameEnabled = searchFolderNameCheckBox.Checked;
				if (loggingComboBox.SelectedIndex >= 0)
				{
					// With no selection, the stored level is left as it is.
					d.Logging = (int)loggingLevels[loggingComboBox.SelectedIndex];
				}

				// Math.Max(0, …) maps no selection (-1) to the first entry instead of indexing
				// with -1; the same guard is used on the other combo boxes below.
				d.WvFontSize = fontSizes[Math.Max(0, wvFontComboBox.SelectedIndex)];
				d.WvExtractSize = (int)wvExtractUpDown.Value;
				d.WvResultsPerPage = (int)wvResultsUpDown.Value;
				d.LvFontSize = fontSizes[Math.Max(0, lvFontComboBox.SelectedIndex)];
				d.LvExtractSize = (int)lvExtractUpDown.Value;
				d.LvResultsPerPage = (int)lvResultsUpDown.Value;

				d.IndexTimeLimit = timeLimitCheckBox.Checked;
				// The indexer reads these back with DateTime.Parse.
				d.IndexTimeStart = timeStartPicker.Value.ToString("HH:mm", CultureInfo.InvariantCulture);
				d.IndexTimeEnd = timeEndPicker.Value.ToString("HH:mm", CultureInfo.InvariantCulture);
				d.IndexSleepTime = (int)sleepUpDown.Value;
				d.IndexCpuLimitOn = cpuLimitCheckBox.Checked;
				// The limit is a multiple of 10 percent.
				d.IndexCpuLimit = ((int)cpuLimitUpDown.Value + 5) / 10 * 10;
				d.IndexFilterLimitOn = filterLimitCheckBox.Checked;
				d.IndexFilterLimit = (int)filterLimitUpDown.Value;
				d.IndexMergeOn = mergeCheckBox.Checked;

				d.HK1Mod = GetModifiers(hk1CtrlCheckBox, hk1ShiftCheckBox, hk1AltCheckBox, hk1WinCheckBox);
				// Index 0 here is Keys.A, the first entry ShowHotKey adds.
				d.HK1Key = (Keys)hk1Keys[Math.Max(0, hk1KeyComboBox.SelectedIndex)];
				d.HK2Mod = GetModifiers(hk2CtrlCheckBox, hk2ShiftCheckBox, hk2AltCheckBox, hk2WinCheckBox);
				d.HK2Key = (Keys)hk2Keys[Math.Max(0, hk2KeyComboBox.SelectedIndex)];

				d.CheckForUpdates = checkForUpdatesCheckBox.Checked;
				// With no selection this falls back to intervals[0], Day.
				d.UpdateInterval = intervals[Math.Max(0, intervalComboBox.SelectedIndex)];
				return d;
			}
		}

		/// <summary>
		/// Asks for the folder of the shared index on the server and switches to it. At first
		/// start the choice is only stored, and start-up opens it; later the index is changed at
		/// once.
		/// </summary>
		public static void ShowRemoteIndexChooser(bool firstTime)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = "Select the folder of the Midador Search index on your server.";
			dlg.ShowNewFolderButton = false;
			// The browser starts at the stored index folder only when that folder exists.
			if (Constants.sIndexData != null && Constants.sIndexData != "" && Directory.Exists(Constants.sIndexData))
			{
				dlg.SelectedPath = Constants.sIndexData;
			}
			// OK with an empty path changes nothing.
			if (dlg.ShowDialog() == DialogResult.OK && dlg.SelectedPath != "")
			{
				if (firstTime)
				{
					Constants.sIndexData = dlg.SelectedPath;
					// Stored as IndexData under the current user's key, which CreateSubKey opens
					// or creates; sIndexData is set as well, so the running program sees the
					// choice.
					RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
					key.SetValue("IndexData", dlg.SelectedPath);
					key.Close();
				}
				else
				{
					// After the first start, the switch is left to FHMain.ChangeRemoteIndex with
					// the chosen path.
					FHMain.ChangeRemoteIndex(dlg.SelectedPath);
				}
			}
			dlg.Dispose();
		}

		private void ShowValues()
		{
			autoRunCheckBox.Checked = data.AutoRun;
			showNotifyIconCheckBox.Checked = data.ShowNotifyIcon;
			showCloseNoticeCheckBox.Checked = data.ShowCloseNotice;
			showAboutBoxCheckBox.Checked = data.ShowAboutBox;
			toolTipsCheckBox.Checked = data.ToolTipsEnabled;
			searchWhileTypingCheckBox.Checked = data.SearchWhileTypingEnabled;
			fileNameCheckBox.Checked = data.FileNameEnabled;
			searchFileNameCheckBox.Checked = data.SearchFileNameEnabled;
			searchFolderNameCheckBox.Checked = data.SearchFolderNameEnabled;

			// Items are added without clearing first, so ShowValues must run only once, as the
			// constructor does.
			AddLoggingLevel(UserPrefs.NormalLogging, "Normal");
			AddLoggingLevel(UserPrefs.ExtendedLogging, "Detailed");
			AddLoggingLevel(UserPrefs.NoLogging, "Off");
			// A stored level that matches none of the three known levels is offered as "Level n",
			// so it is shown and handed back unchanged.
			if (!loggingLevels.Contains(data.Logging))
			{
				AddLoggingLevel(data.Logging, "Level " + data.Logging);
			}
			// After the possible addition, IndexOf always finds the stored level, so the index is
			// never -1.
			loggingComboBox.SelectedIndex = loggingLevels.IndexOf(data.Logging);

			FillFontSizes(wvFontComboBox, data.WvFontSize);
			SetNumber(wvExtractUpDown, data.WvExtractSize);
			SetNumber(wvResultsUpDown, data.WvResultsPerPage);
			FillFontSizes(lvFontComboBox, data.LvFontSize);
			SetNumber(lvExtractUpDown, data.LvExtractSize);
			SetNumber(lvResultsUpDown, data.LvResultsPerPage);

			timeLimitCheckBox.Checked = data.IndexTimeLimit;
			// When nothing readable is stored, the start defaults to 00:00 and the end to 05:00.
			timeStartPicker.Value = ParseTime(data.IndexTimeStart, 0);
			timeEndPicker.Value = ParseTime(data.IndexTimeEnd, 5);
			SetNumber(sleepUpDown, data.IndexSleepTime);
			cpuLimitCheckBox.Checked = data.IndexCpuLimitOn;
			SetNumber(cpuLimitUpDown, data.IndexCpuLimit);
			filterLimitCheckBox.Checked = data.IndexFilterLimitOn;
			SetNumber(filterLimitUpDown, data.IndexFilterLimit);
			mergeCheckBox.Checked = data.IndexMergeOn;

			ShowHotKey(data.HK1Mod, data.HK1Key, hk1CtrlCheckBox, hk1ShiftCheckBox, hk1AltCheckBox, hk1WinCheckBox, hk1KeyComboBox, hk1Keys);
			ShowHotKey(data.HK2Mod, data.HK2Key, hk2CtrlCheckBox, hk2ShiftCheckBox, hk2AltCheckBox, hk2WinCheckBox, hk2KeyComboBox, hk2Keys);

			checkForUpdatesCheckBox.Checked = data.CheckForUpdates;
			intervalComboBox.Items.AddRange(intervalNames);
			// An interval that is not in the list shows as the first entry, Every day.
			intervalComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(intervals, data.UpdateInterval));
		}

		private void AddLoggingLevel(int level, string name)
		{
			loggingLevels.Add(level);
			loggingComboBox.Items.Add(name);
		}

		private static void FillFontSizes(ComboBox box, FHFontSize size)
		{
			box.Items.AddRange(fontSizeNames);
			int i = Array.IndexOf(fontSizes, size);
			// A size that is not in the list shows as Normal, at index 1.
			box.SelectedIndex = (i < 0) ? 1 : i;
		}

		/// <summary>
		/// Shows a number, brought into the range of its box.
		/// </summary>
		private static void SetNumber(NumericUpDown box, int value)
		{
			// Clamps the value to the box's range, because NumericUpDown throws when Value is set
			// outside it; 5 in a box of 10 to 100 shows 10.
			decimal v = value;
			if (v < box.Minimum)
			{
				v = box.Minimum;
			}
			if (v > box.Maximum)
			{
				v = box.Maximum;
			}
			box.Value = v;
		}

		/// <summary>
		/// Today at the stored time, or at the given hour when none is stored.
		/// </summary>
		private static DateTime ParseTime(string s, int defaultHour)
		{
			try
			{
				if (s != null && s.Trim() != "")
				{
					// Parsed with the current culture, and only the time of day is kept, so
					// "22:30" gives today at 22:30. Unreadable text reaches the catch and gets the
					// default hour.
					DateTime t = DateTime.Parse(s);
					return DateTime.Today.Add(t.TimeOfDay);
				}
			}
			catch
			{
			}
			// For example, a default hour of 5 gives today at 05:00.
			return DateTime.Today.AddHours(defaultHour);
		}

		private static void ShowHotKey(HotKey.HotKeyModifiers mod, Keys key, CheckBox ctrl, CheckBox shift, CheckBox alt, CheckBox win, ComboBox box, ArrayList keys)
		{
			// Each modifier flag sets its own check box.
			ctrl.Checked = (mod & HotKey.HotKeyModifiers.MOD_CONTROL) != 0;
			shift.Checked = (mod & HotKey.HotKeyModifiers.MOD_SHIFT) != 0;
			alt.Checked = (mod & HotKey.HotKeyModifiers.MOD_ALT) != 0;
			win.Checked = (mod & HotKey.HotKeyModifiers.MOD_WIN) != 0;

			// Offers A to Z, the digits 0 to 9 and F1 to F12 (48 entries), added in the same order
			// to keys and to the combo items.
			for (Keys k = Keys.A; k <= Keys.Z; k++)
			{
				keys.Add(k);
				box.Items.Add(k.ToString());
			}
			for (Keys k = Keys.D0; k <= Keys.D9; k++)
			{
				keys.Add(k);
				// D0 to D9 minus D0 gives 0 to 9, so the list shows the digit instead of the enum
				// name.
				box.Items.Add((k - Keys.D0).ToString());
			}
			for (Keys k = Keys.F1; k <= Keys.F12; k++)
			{
				keys.Add(k);
				box.Items.Add(k.ToString());
			}
			// A key set some other way is offered as it is, so it is not lost.
			if (!keys.Contains(key))
			{
				keys.Add(key);
				box.Items.Add(key.ToString());
			}
			// After the possible addition, the key is always in the list.
			box.SelectedIndex = keys.IndexOf(key);
		}

		private static HotKey.HotKeyModifiers GetModifiers(CheckBox ctrl, CheckBox shift, CheckBox alt, CheckBox win)
		{
			// Starts with no flags, so the result is 0 when no box is ticked, which okButton_Click
			// refuses.
			HotKey.HotKeyModifiers mod = 0;

			if (ctrl.Checked)
			{
				mod |= HotKey.HotKeyModifiers.MOD_CONTROL;
			}
			if (shift.Checked)
			{
				mod |= HotKey.HotKeyModifiers.MOD_SHIFT;
			}
			if (alt.Checked)
			{
				mod |= HotKey.HotKeyModifiers.MOD_ALT;
			}
			if (win.Checked)
			{
				mod |= HotKey.HotKeyModifiers.MOD_WIN;
			}
			return mod;
		}

		private void OnDependencyChanged(object sender, EventArgs e)
		{
			UpdateEnabled();
		}

		/// <summary>
		/// Values that only count when their box is ticked can be edited only then.
		/// </summary>
		private void UpdateEnabled()
		{
			// Without the icon, closing the window ends the program, so the notice never shows.
			showCloseNoticeCheckBox.Enabled = showNotifyIconCheckBox.Checked;
			// This only controls whether the pickers can be edited; Options still reads their
			// values when they are disabled.
			timeStartPicker.Enabled = timeLimitCheckBox.Checked;
			timeEndPicker.Enabled = timeLimitCheckBox.Checked;
			cpuLimitUpDown.Enabled = cpuLimitCheckBox.Checked;
			filterLimitUpDown.Enabled = filterLimitCheckBox.Checked;
			intervalComboBox.Enabled = checkForUpdatesCheckBox.Checked;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Checked on Options, so the checks see exactly the values the caller will read.
			FHPrefsData d = Options;

			if (d.HK1Mod == 0 || d.HK2Mod == 0)
			{
				tabControl.SelectedTab = hotKeysTab;
				MessageBox.Show(this, "Each hot key needs at least one of Ctrl, Shift, Alt or Windows.", Text);
				return;
			}
			// The same key with different modifiers is allowed, for example Ctrl+F and Alt+F.
			if (d.HK1Mod == d.HK2Mod && d.HK1Key == d.HK2Key)
			{
				tabControl.SelectedTab = hotKeysTab;
				MessageBox.Show(this, "The two hot keys must be different.", Text);
				return;
			}
			// okButton has no DialogResult of its own, so a failed check keeps the form open; the
			// form closes with OK only here.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTab = new System.Windows.Forms.TabPage();
			this.displayTab = new System.Windows.Forms.TabPage();
			this.indexingTab = new System.Windows.Forms.TabPage();
			this.hotKeysTab = new System.Windows.Forms.TabPage();
			this.updatesTab = new System.Windows.Forms.TabPage();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.autoRunCheckBox = new System.Windows.Forms.CheckBox();
			this.showNotifyIconCheckBox = new System.Windows.Forms.CheckBox();
			this.showCloseNoticeCheckBox = new System.Windows.Forms.CheckBox();
			this.showAboutBoxCheckBox = new System.Windows.Forms.CheckBox();
			this.toolTipsCheckBox = new System.Windows.Forms.CheckBox();
			this.searchWhileTypingCheckBox = new System.Windows.Forms.CheckBox();
			this.fileNameCheckBox = new System.Windows.Forms.CheckBox();
			this.searchFileNameCheckBox = new System.Windows.Forms.CheckBox();
			this.searchFolderNameCheckBox = new System.Windows.Forms.CheckBox();
			this.loggingLabel = new System.Windows.Forms.Label();
			this.loggingComboBox = new System.Windows.Forms.ComboBox();
			this.webViewGroup = new System.Windows.Forms.GroupBox();
			this.wvFontLabel = new System.Windows.Forms.Label();
			this.wvFontComboBox = new System.Windows.Forms.ComboBox();
			this.wvExtractLabel = new System.Windows.Forms.Label();
			this.wvExtractUpDown = new System.Windows.Forms.NumericUpDown();
			this.wvResultsLabel = new System.Windows.Forms.Label();
			this.wvResultsUpDown = new System.Windows.Forms.NumericUpDown();
			this.listViewGroup = new System.Windows.Forms.GroupBox();
			this.lvFontLabel = new System.Windows.Forms.Label();
			this.lvFontComboBox = new System.Windows.Forms.ComboBox();
			this.lvExtractLabel = new System.Windows.Forms.Label();
			this.lvExtractUpDown = new System.Windows.Forms.NumericUpDown();
			this.lvResultsLabel = new System.Windows.Forms.Label();
			this.lvResultsUpDown = new System.Windows.Forms.NumericUpDown();
			this.timeLimitCheckBox = new System.Windows.Forms.CheckBox();
			this.timeStartPicker = new System.Windows.Forms.DateTimePicker();
			this.timeAndLabel = new System.Windows.Forms.Label();
			this.timeEndPicker = new System.Windows.Forms.DateTimePicker();
			this.sleepLabel = new System.Windows.Forms.Label();
			this.sleepUpDown = new System.Windows.Forms.NumericUpDown();
			this.sleepUnitLabel = new System.Windows.Forms.Label();
			this.cpuLimitCheckBox = new System.Windows.Forms.CheckBox();
			this.cpuLimitUpDown = new System.Windows.Forms.NumericUpDown();
			this.cpuUnitLabel = new System.Windows.Forms.Label();
			this.filterLimitCheckBox = new System.Windows.Forms.CheckBox();
			this.filterLimitUpDown = new System.Windows.Forms.NumericUpDown();
			this.filterUnitLabel = new System.Windows.Forms.Label();
			this.mergeCheckBox = new System.Windows.Forms.CheckBox();
			this.hk1Label = new System.Windows.Forms.Label();
			this.hk1CtrlCheckBox = new System.Windows.Forms.CheckBox();
			this.hk1ShiftCheckBox = new System.Windows.Forms.CheckBox();
			this.hk1AltCheckBox = new System.Windows.Forms.CheckBox();
			this.hk1WinCheckBox = new System.Windows.Forms.CheckBox();
			this.hk1KeyComboBox = new System.Windows.Forms.ComboBox();
			this.hk2Label = new System.Windows.Forms.Label();
			this.hk2CtrlCheckBox = new System.Windows.Forms.CheckBox();
			this.hk2ShiftCheckBox = new System.Windows.Forms.CheckBox();
			this.hk2AltCheckBox = new System.Windows.Forms.CheckBox();
			this.hk2WinCheckBox = new System.Windows.Forms.CheckBox();
			this.hk2KeyComboBox = new System.Windows.Forms.ComboBox();
			this.hkNoteLabel = new System.Windows.Forms.Label();
			this.checkForUpdatesCheckBox = new System.Windows.Forms.CheckBox();
			this.intervalLabel = new System.Windows.Forms.Label();
			this.intervalComboBox = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.wvExtractUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.wvResultsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lvExtractUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.lvResultsUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sleepUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cpuLimitUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.filterLimitUpDown)).BeginInit();
			this.tabControl.SuspendLayout();
			this.generalTab.SuspendLayout();
			this.displayTab.SuspendLayout();
			this.indexingTab.SuspendLayout();
			this.hotKeysTab.SuspendLayout();
			this.updatesTab.SuspendLayout();
			this.webViewGroup.SuspendLayout();
			this.listViewGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.generalTab,
				this.displayTab,
				this.indexingTab,
				this.hotKeysTab,
				this.updatesTab});
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(464, 338);
			this.tabControl.TabIndex = 0;
			// 
			// generalTab
			// 
			this.generalTab.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.loggingComboBox,
				this.loggingLabel,
				this.searchFolderNameCheckBox,
				this.searchFileNameCheckBox,
				this.fileNameCheckBox,
				this.searchWhileTypingCheckBox,
				this.toolTipsCheckBox,
				this.showAboutBoxCheckBox,
				this.showCloseNoticeCheckBox,
				this.showNotifyIconCheckBox,
				this.autoRunCheckBox});
			this.generalTab.Name = "generalTab";
			this.generalTab.Text = "General";
			// 
			// autoRunCheckBox
			// 
			this.autoRunCheckBox.Location = new System.Drawing.Point(12, 12);
			this.autoRunCheckBox.Name = "autoRunCheckBox";
			this.autoRunCheckBox.Size = new System.Drawing.Size(430, 22);
			this.autoRunCheckBox.TabIndex = 0;
			this.autoRunCheckBox.Text = "&Start Midador Search in the notification area when Windows starts";
			// 
			// showNotifyIconCheckBox
			// 
			this.showNotifyIconCheckBox.Location = new System.Drawing.Point(12, 38);
			this.showNotifyIconCheckBox.Name = "showNotifyIconCheckBox";
			this.showNotifyIconCheckBox.Size = new System.Drawing.Size(430, 22);
			this.showNotifyIconCheckBox.TabIndex = 1;
			this.showNotifyIconCheckBox.Text = "Show the &icon in the notification area";
			// 
			// showCloseNoticeCheckBox
			// 
			this.showCloseNoticeCheckBox.Location = new System.Drawing.Point(30, 64);
			this.showCloseNoticeCheckBox.Name = "showCloseNoticeCheckBox";
			this.showCloseNoticeCheckBox.Size = new System.Drawing.Size(412, 22);
			this.showCloseNoticeCheckBox.TabIndex = 2;
			this.showCloseNoticeCheckBox.Text = "Show a &notice when the window is closed";
			// 
			// showAboutBoxCheckBox
			// 
			this.showAboutBoxCheckBox.Location = new System.Drawing.Point(12, 90);
			this.showAboutBoxCheckBox.Name = "showAboutBoxCheckBox";
			this.showAboutBoxCheckBox.Size = new System.Drawing.Size(430, 22);
			this.showAboutBoxCheckBox.TabIndex = 3;
			this.showAboutBoxCheckBox.Text = "Show the &About box at start-up";
			// 
			// toolTipsCheckBox
			// 
			this.toolTipsCheckBox.Location = new System.Drawing.Point(12, 116);
			this.toolTipsCheckBox.Name = "toolTipsCheckBox";
			this.toolTipsCheckBox.Size = new System.Drawing.Size(430, 22);
			this.toolTipsCheckBox.TabIndex = 4;
			this.toolTipsCheckBox.Text = "Show &tool tips";
			// 
			// searchWhileTypingCheckBox
			// 
			this.searchWhileTypingCheckBox.Location = new System.Drawing.Point(12, 142);
			this.searchWhileTypingCheckBox.Name = "searchWhileTypingCheckBox";
			this.searchWhileTypingCheckBox.Size = new System.Drawing.Size(430, 22);
			this.searchWhileTypingCheckBox.TabIndex = 5;
			this.searchWhileTypingCheckBox.Text = "Search &while typing in the search box";
			// 
			// fileNameCheckBox
			// 
			this.fileNameCheckBox.Location = new System.Drawing.Point(12, 168);
			this.fileNameCheckBox.Name = "fileNameCheckBox";
			this.fileNameCheckBox.Size = new System.Drawing.Size(430, 22);
			this.fileNameCheckBox.TabIndex = 6;
			this.fileNameCheckBox.Text = "Show &file names instead of titles in the results";
			// 
			// searchFileNameCheckBox
			// 
			this.searchFileNameCheckBox.Location = new System.Drawing.Point(12, 194);
			this.searchFileNameCheckBox.Name = "searchFileNameCheckBox";
			this.searchFileNameCheckBox.Size = new System.Drawing.Size(430, 22);
			this.searchFileNameCheckBox.TabIndex = 7;
			this.searchFileNameCheckBox.Text = "Also find the search words in file &names";
			// 
			// searchFolderNameCheckBox
			// 
			this.searchFolderNameCheckBox.Location = new System.Drawing.Point(12, 220);
			this.searchFolderNameCheckBox.Name = "searchFolderNameCheckBox";
			this.searchFolderNameCheckBox.Size = new System.Drawing.Size(430, 22);
			this.searchFolderNameCheckBox.TabIndex = 8;
			this.searchFolderNameCheckBox.Text = "Also find the search words in f&older names";
			// 
			// loggingLabel
			// 
			this.loggingLabel.Location = new System.Drawing.Point(12, 256);
			this.loggingLabel.Name = "loggingLabel";
			this.loggingLabel.Size = new System.Drawing.Size(120, 20);
			this.loggingLabel.TabIndex = 9;
			this.loggingLabel.Text = "Indexing &log:";
			// 
			// loggingComboBox
			// 
			this.loggingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.loggingComboBox.Location = new System.Drawing.Point(136, 252);
			this.loggingComboBox.Name = "loggingComboBox";
			this.loggingComboBox.Size = new System.Drawing.Size(140, 24);
			this.loggingComboBox.TabIndex = 10;
			// 
			// displayTab
			// 
			this.displayTab.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.listViewGroup,
				this.webViewGroup});
			this.displayTab.Name = "displayTab";
			this.displayTab.Text = "Display";
			// 
			// webViewGroup
			// 
			this.webViewGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.wvResultsUpDown,
				this.wvResultsLabel,
				this.wvExtractUpDown,
				this.wvExtractLabel,
				this.wvFontComboBox,
				this.wvFontLabel});
			this.webViewGroup.Location = new System.Drawing.Point(12, 10);
			this.webViewGroup.Name = "webViewGroup";
			this.webViewGroup.Size = new System.Drawing.Size(430, 130);
			this.webViewGroup.TabIndex = 0;
			this.webViewGroup.TabStop = false;
			this.webViewGroup.Text = "Web view";
			// 
			// wvFontLabel
			// 
			this.wvFontLabel.Location = new System.Drawing.Point(12, 28);
			this.wvFontLabel.Name = "wvFontLabel";
			this.wvFontLabel.Size = new System.Drawing.Size(240, 20);
			this.wvFontLabel.TabIndex = 0;
			this.wvFontLabel.Text = "&Text size:";
			// 
			// wvFontComboBox
			// 
			this.wvFontComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.wvFontComboBox.Location = new System.Drawing.Point(260, 24);
			this.wvFontComboBox.Name = "wvFontComboBox";
			this.wvFontComboBox.Size = new System.Drawing.Size(150, 24);
			this.wvFontComboBox.TabIndex = 1;
			// 
			// wvExtractLabel
			// 
			this.wvExtractLabel.Location = new System.Drawing.Point(12, 60);
			this.wvExtractLabel.Name = "wvExtractLabel";
			this.wvExtractLabel.Size = new System.Drawing.Size(240, 20);
			this.wvExtractLabel.TabIndex = 2;
			this.wvExtractLabel.Text = "&Extract length (characters):";
			// 
			// wvExtractUpDown
			// 
			this.wvExtractUpDown.Increment = new decimal(50);
			this.wvExtractUpDown.Location = new System.Drawing.Point(260, 56);
			this.wvExtractUpDown.Maximum = new decimal(GUIConstants.MAX_WV_EXTRACT_SIZE);
			this.wvExtractUpDown.Minimum = new decimal(GUIConstants.MIN_WV_EXTRACT_SIZE);
			this.wvExtractUpDown.Name = "wvExtractUpDown";
			this.wvExtractUpDown.Size = new System.Drawing.Size(150, 22);
			this.wvExtractUpDown.TabIndex = 3;
			// 
			// wvResultsLabel
			// 
			this.wvResultsLabel.Location = new System.Drawing.Point(12, 92);
			this.wvResultsLabel.Name = "wvResultsLabel";
			this.wvResultsLabel.Size = new System.Drawing.Size(240, 20);
			this.wvResultsLabel.TabIndex = 4;
			this.wvResultsLabel.Text = "&Results per page:";
			// 
			// wvResultsUpDown
			// 
			this.wvResultsUpDown.Location = new System.Drawing.Point(260, 88);
			this.wvResultsUpDown.Maximum = new decimal(1000);
			this.wvResultsUpDown.Minimum = new decimal(1);
			this.wvResultsUpDown.Name = "wvResultsUpDown";
			this.wvResultsUpDown.Size = new System.Drawing.Size(150, 22);
			this.wvResultsUpDown.TabIndex = 5;
			this.wvResultsUpDown.Value = new decimal(10);
			// 
			// listViewGroup
			// 
			this.listViewGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lvResultsUpDown,
				this.lvResultsLabel,
				this.lvExtractUpDown,
				this.lvExtractLabel,
				this.lvFontComboBox,
				this.lvFontLabel});
			this.listViewGroup.Location = new System.Drawing.Point(12, 150);
			this.listViewGroup.Name = "listViewGroup";
			this.listViewGroup.Size = new System.Drawing.Size(430, 130);
			this.listViewGroup.TabIndex = 1;
			this.listViewGroup.TabStop = false;
			this.listViewGroup.Text = "Icons, list and details views";
			// 
			// lvFontLabel
			// 
			this.lvFontLabel.Location = new System.Drawing.Point(12, 28);
			this.lvFontLabel.Name = "lvFontLabel";
			this.lvFontLabel.Size = new System.Drawing.Size(240, 20);
			this.lvFontLabel.TabIndex = 0;
			this.lvFontLabel.Text = "Te&xt size:";
			// 
			// lvFontComboBox
			// 
			this.lvFontComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lvFontComboBox.Location = new System.Drawing.Point(260, 24);
			this.lvFontComboBox.Name = "lvFontComboBox";
			this.lvFontComboBox.Size = new System.Drawing.Size(150, 24);
			this.lvFontComboBox.TabIndex = 1;
			// 
			// lvExtractLabel
			// 
			this.lvExtractLabel.Location = new System.Drawing.Point(12, 60);
			this.lvExtractLabel.Name = "lvExtractLabel";
			this.lvExtractLabel.Size = new System.Drawing.Size(240, 20);
			this.lvExtractLabel.TabIndex = 2;
			this.lvExtractLabel.Text = "Extract len&gth (characters):";
			// 
			// lvExtractUpDown
			// 
			this.lvExtractUpDown.Increment = new decimal(100);
			this.lvExtractUpDown.Location = new System.Drawing.Point(260, 56);
			this.lvExtractUpDown.Maximum = new decimal(GUIConstants.MAX_LV_EXTRACT_SIZE);
			this.lvExtractUpDown.Minimum = new decimal(GUIConstants.MIN_LV_EXTRACT_SIZE);
			this.lvExtractUpDown.Name = "lvExtractUpDown";
			this.lvExtractUpDown.Size = new System.Drawing.Size(150, 22);
			this.lvExtractUpDown.TabIndex = 3;
			this.lvExtractUpDown.Value = new decimal(GUIConstants.DEFAULT_LV_EXTRACT_SIZE);
			// 
			// lvResultsLabel
			// 
			this.lvResultsLabel.Location = new System.Drawing.Point(12, 92);
			this.lvResultsLabel.Name = "lvResultsLabel";
			this.lvResultsLabel.Size = new System.Drawing.Size(240, 20);
			this.lvResultsLabel.TabIndex = 4;
			this.lvResultsLabel.Text = "Results &per page:";
			// 
			// lvResultsUpDown
			// 
			this.lvResultsUpDown.Increment = new decimal(10);
			this.lvResultsUpDown.Location = new System.Drawing.Point(260, 88);
			this.lvResultsUpDown.Maximum = new decimal(1000);
			this.lvResultsUpDown.Minimum = new decimal(1);
			this.lvResultsUpDown.Name = "lvResultsUpDown";
			this.lvResultsUpDown.Size = new System.Drawing.Size(150, 22);
			this.lvResultsUpDown.TabIndex = 5;
			this.lvResultsUpDown.Value = new decimal(100);
			// 
			// indexingTab
			// 
			this.indexingTab.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.mergeCheckBox,
				this.filterUnitLabel,
				this.filterLimitUpDown,
				this.filterLimitCheckBox,
				this.cpuUnitLabel,
				this.cpuLimitUpDown,
				this.cpuLimitCheckBox,
				this.sleepUnitLabel,
				this.sleepUpDown,
				this.sleepLabel,
				this.timeEndPicker,
				this.timeAndLabel,
				this.timeStartPicker,
				this.timeLimitCheckBox});
			this.indexingTab.Name = "indexingTab";
			this.indexingTab.Text = "Indexing";
			// 
			// timeLimitCheckBox
			// 
			this.timeLimitCheckBox.Location = new System.Drawing.Point(12, 16);
			this.timeLimitCheckBox.Name = "timeLimitCheckBox";
			this.timeLimitCheckBox.Size = new System.Drawing.Size(180, 22);
			this.timeLimitCheckBox.TabIndex = 0;
			this.timeLimitCheckBox.Text = "Index &only between";
			// 
			// timeStartPicker
			// 
			this.timeStartPicker.CustomFormat = "HH:mm";
			this.timeStartPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.timeStartPicker.Location = new System.Drawing.Point(196, 14);
			this.timeStartPicker.Name = "timeStartPicker";
			this.timeStartPicker.ShowUpDown = true;
			this.timeStartPicker.Size = new System.Drawing.Size(90, 22);
			this.timeStartPicker.TabIndex = 1;
			// 
			// timeAndLabel
			// 
			this.timeAndLabel.Location = new System.Drawing.Point(292, 18);
			this.timeAndLabel.Name = "timeAndLabel";
			this.timeAndLabel.Size = new System.Drawing.Size(40, 20);
			this.timeAndLabel.TabIndex = 2;
			this.timeAndLabel.Text = "and";
			this.timeAndLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// timeEndPicker
			// 
			this.timeEndPicker.CustomFormat = "HH:mm";
			this.timeEndPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.timeEndPicker.Location = new System.Drawing.Point(338, 14);
			this.timeEndPicker.Name = "timeEndPicker";
			this.timeEndPicker.ShowUpDown = true;
			this.timeEndPicker.Size = new System.Drawing.Size(90, 22);
			this.timeEndPicker.TabIndex = 3;
			// 
			// sleepLabel
			// 
			this.sleepLabel.Location = new System.Drawing.Point(12, 58);
			this.sleepLabel.Name = "sleepLabel";
			this.sleepLabel.Size = new System.Drawing.Size(180, 20);
			this.sleepLabel.TabIndex = 4;
			this.sleepLabel.Text = "&Wait between indexing passes:";
			// 
			// sleepUpDown
			// 
			this.sleepUpDown.Increment = new decimal(10);
			this.sleepUpDown.Location = new System.Drawing.Point(196, 54);
			this.sleepUpDown.Maximum = new decimal(10080);
			this.sleepUpDown.Minimum = new decimal(1);
			this.sleepUpDown.Name = "sleepUpDown";
			this.sleepUpDown.Size = new System.Drawing.Size(90, 22);
			this.sleepUpDown.TabIndex = 5;
			this.sleepUpDown.Value = new decimal(120);
			// 
			// sleepUnitLabel
			// 
			this.sleepUnitLabel.Location = new System.Drawing.Point(292, 58);
			this.sleepUnitLabel.Name = "sleepUnitLabel";
			this.sleepUnitLabel.Size = new System.Drawing.Size(140, 20);
			this.sleepUnitLabel.TabIndex = 6;
			this.sleepUnitLabel.Text = "minutes";
			// 
			// cpuLimitCheckBox
			// 
			this.cpuLimitCheckBox.Location = new System.Drawing.Point(12, 96);
			this.cpuLimitCheckBox.Name = "cpuLimitCheckBox";
			this.cpuLimitCheckBox.Size = new System.Drawing.Size(180, 22);
			this.cpuLimitCheckBox.TabIndex = 7;
			this.cpuLimitCheckBox.Text = "&Limit the indexer to";
			// 
			// cpuLimitUpDown
			// 
			this.cpuLimitUpDown.Increment = new decimal(10);
			this.cpuLimitUpDown.Location = new System.Drawing.Point(196, 94);
			this.cpuLimitUpDown.Maximum = new decimal(100);
			this.cpuLimitUpDown.Minimum = new decimal(10);
			this.cpuLimitUpDown.Name = "cpuLimitUpDown";
			this.cpuLimitUpDown.Size = new System.Drawing.Size(90, 22);
			this.cpuLimitUpDown.TabIndex = 8;
			this.cpuLimitUpDown.Value = new decimal(100);
			// 
			// cpuUnitLabel
			// 
			this.cpuUnitLabel.Location = new System.Drawing.Point(292, 98);
			this.cpuUnitLabel.Name = "cpuUnitLabel";
			this.cpuUnitLabel.Size = new System.Drawing.Size(140, 20);
			this.cpuUnitLabel.TabIndex = 9;
			this.cpuUnitLabel.Text = "% of the processor";
			// 
			// filterLimitCheckBox
			// 
			this.filterLimitCheckBox.Location = new System.Drawing.Point(12, 136);
			this.filterLimitCheckBox.Name = "filterLimitCheckBox";
			this.filterLimitCheckBox.Size = new System.Drawing.Size(180, 22);
			this.filterLimitCheckBox.TabIndex = 10;
			this.filterLimitCheckBox.Text = "Index at &most";
			// 
			// filterLimitUpDown
			// 
			this.filterLimitUpDown.Increment = new decimal(1000);
			this.filterLimitUpDown.Location = new System.Drawing.Point(196, 134);
			this.filterLimitUpDown.Maximum = new decimal(int.MaxValue);
			this.filterLimitUpDown.Minimum = new decimal(1);
			this.filterLimitUpDown.Name = "filterLimitUpDown";
			this.filterLimitUpDown.Size = new System.Drawing.Size(90, 22);
			this.filterLimitUpDown.TabIndex = 11;
			this.filterLimitUpDown.Value = new decimal(25);
			// 
			// filterUnitLabel
			// 
			this.filterUnitLabel.Location = new System.Drawing.Point(292, 138);
			this.filterUnitLabel.Name = "filterUnitLabel";
			this.filterUnitLabel.Size = new System.Drawing.Size(150, 34);
			this.filterUnitLabel.TabIndex = 12;
			this.filterUnitLabel.Text = "characters of text from each file";
			// 
			// mergeCheckBox
			// 
			this.mergeCheckBox.Location = new System.Drawing.Point(12, 182);
			this.mergeCheckBox.Name = "mergeCheckBox";
			this.mergeCheckBox.Size = new System.Drawing.Size(430, 22);
			this.mergeCheckBox.TabIndex = 13;
			this.mergeCheckBox.Text = "Mer&ge the index after every indexing pass";
			// 
			// hotKeysTab
			// 
			this.hotKeysTab.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.hkNoteLabel,
				this.hk2KeyComboBox,
				this.hk2WinCheckBox,
				this.hk2AltCheckBox,
				this.hk2ShiftCheckBox,
				this.hk2CtrlCheckBox,
				this.hk2Label,
				this.hk1KeyComboBox,
				this.hk1WinCheckBox,
				this.hk1AltCheckBox,
				this.hk1ShiftCheckBox,
				this.hk1CtrlCheckBox,
				this.hk1Label});
			this.hotKeysTab.Name = "hotKeysTab";
			this.hotKeysTab.Text = "Hot Keys";
			// 
			// hk1Label
			// 
			this.hk1Label.Location = new System.Drawing.Point(12, 14);
			this.hk1Label.Name = "hk1Label";
			this.hk1Label.Size = new System.Drawing.Size(430, 20);
			this.hk1Label.TabIndex = 0;
			this.hk1Label.Text = "Bring up the search window:";
			// 
			// hk1CtrlCheckBox
			// 
			this.hk1CtrlCheckBox.Location = new System.Drawing.Point(24, 38);
			this.hk1CtrlCheckBox.Name = "hk1CtrlCheckBox";
			this.hk1CtrlCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk1CtrlCheckBox.TabIndex = 1;
			this.hk1CtrlCheckBox.Text = "Ctrl";
			// 
			// hk1ShiftCheckBox
			// 
			this.hk1ShiftCheckBox.Location = new System.Drawing.Point(88, 38);
			this.hk1ShiftCheckBox.Name = "hk1ShiftCheckBox";
			this.hk1ShiftCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk1ShiftCheckBox.TabIndex = 2;
			this.hk1ShiftCheckBox.Text = "Shift";
			// 
			// hk1AltCheckBox
			// 
			this.hk1AltCheckBox.Location = new System.Drawing.Point(152, 38);
			this.hk1AltCheckBox.Name = "hk1AltCheckBox";
			this.hk1AltCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk1AltCheckBox.TabIndex = 3;
			this.hk1AltCheckBox.Text = "Alt";
			// 
			// hk1WinCheckBox
			// 
			this.hk1WinCheckBox.Location = new System.Drawing.Point(216, 38);
			this.hk1WinCheckBox.Name = "hk1WinCheckBox";
			this.hk1WinCheckBox.Size = new System.Drawing.Size(80, 22);
			this.hk1WinCheckBox.TabIndex = 4;
			this.hk1WinCheckBox.Text = "Windows";
			// 
			// hk1KeyComboBox
			// 
			this.hk1KeyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.hk1KeyComboBox.Location = new System.Drawing.Point(310, 36);
			this.hk1KeyComboBox.Name = "hk1KeyComboBox";
			this.hk1KeyComboBox.Size = new System.Drawing.Size(120, 24);
			this.hk1KeyComboBox.TabIndex = 5;
			// 
			// hk2Label
			// 
			this.hk2Label.Location = new System.Drawing.Point(12, 80);
			this.hk2Label.Name = "hk2Label";
			this.hk2Label.Size = new System.Drawing.Size(430, 20);
			this.hk2Label.TabIndex = 6;
			this.hk2Label.Text = "Search for the selected or copied text:";
			// 
			// hk2CtrlCheckBox
			// 
			this.hk2CtrlCheckBox.Location = new System.Drawing.Point(24, 104);
			this.hk2CtrlCheckBox.Name = "hk2CtrlCheckBox";
			this.hk2CtrlCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk2CtrlCheckBox.TabIndex = 7;
			this.hk2CtrlCheckBox.Text = "Ctrl";
			// 
			// hk2ShiftCheckBox
			// 
			this.hk2ShiftCheckBox.Location = new System.Drawing.Point(88, 104);
			this.hk2ShiftCheckBox.Name = "hk2ShiftCheckBox";
			this.hk2ShiftCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk2ShiftCheckBox.TabIndex = 8;
			this.hk2ShiftCheckBox.Text = "Shift";
			// 
			// hk2AltCheckBox
			// 
			this.hk2AltCheckBox.Location = new System.Drawing.Point(152, 104);
			this.hk2AltCheckBox.Name = "hk2AltCheckBox";
			this.hk2AltCheckBox.Size = new System.Drawing.Size(60, 22);
			this.hk2AltCheckBox.TabIndex = 9;
			this.hk2AltCheckBox.Text = "Alt";
			// 
			// hk2WinCheckBox
			// 
			this.hk2WinCheckBox.Location = new System.Drawing.Point(216, 104);
			this.hk2WinCheckBox.Name = "hk2WinCheckBox";
			this.hk2WinCheckBox.Size = new System.Drawing.Size(80, 22);
			this.hk2WinCheckBox.TabIndex = 10;
			this.hk2WinCheckBox.Text = "Windows";
			// 
			// hk2KeyComboBox
			// 
			this.hk2KeyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.hk2KeyComboBox.Location = new System.Drawing.Point(310, 102);
			this.hk2KeyComboBox.Name = "hk2KeyComboBox";
			this.hk2KeyComboBox.Size = new System.Drawing.Size(120, 24);
			this.hk2KeyComboBox.TabIndex = 11;
			// 
			// hkNoteLabel
			// 
			this.hkNoteLabel.Location = new System.Drawing.Point(12, 148);
			this.hkNoteLabel.Name = "hkNoteLabel";
			this.hkNoteLabel.Size = new System.Drawing.Size(430, 40);
			this.hkNoteLabel.TabIndex = 12;
			this.hkNoteLabel.Text = "New hot keys take effect when you click OK.";
			// 
			// updatesTab
			// 
			this.updatesTab.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.intervalComboBox,
				this.intervalLabel,
				this.checkForUpdatesCheckBox});
			this.updatesTab.Name = "updatesTab";
			this.updatesTab.Text = "Updates";
			// 
			// checkForUpdatesCheckBox
			// 
			this.checkForUpdatesCheckBox.Location = new System.Drawing.Point(12, 16);
			this.checkForUpdatesCheckBox.Name = "checkForUpdatesCheckBox";
			this.checkForUpdatesCheckBox.Size = new System.Drawing.Size(430, 22);
			this.checkForUpdatesCheckBox.TabIndex = 0;
			this.checkForUpdatesCheckBox.Text = "&Check for a new version on the Internet at start-up";
			// 
			// intervalLabel
			// 
			this.intervalLabel.Location = new System.Drawing.Point(30, 50);
			this.intervalLabel.Name = "intervalLabel";
			this.intervalLabel.Size = new System.Drawing.Size(160, 20);
			this.intervalLabel.TabIndex = 1;
			this.intervalLabel.Text = "&How often:";
			// 
			// intervalComboBox
			// 
			this.intervalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.intervalComboBox.Location = new System.Drawing.Point(196, 46);
			this.intervalComboBox.Name = "intervalComboBox";
			this.intervalComboBox.Size = new System.Drawing.Size(150, 24);
			this.intervalComboBox.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(286, 356);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(382, 356);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// PreferencesForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(480, 396);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.okButton,
				this.tabControl});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreferencesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Preferences";
			((System.ComponentModel.ISupportInitialize)(this.wvExtractUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.wvResultsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lvExtractUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.lvResultsUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sleepUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cpuLimitUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.filterLimitUpDown)).EndInit();
			this.tabControl.ResumeLayout(false);
			this.generalTab.ResumeLayout(false);
			this.displayTab.ResumeLayout(false);
			this.indexingTab.ResumeLayout(false);
			this.hotKeysTab.ResumeLayout(false);
			this.updatesTab.ResumeLayout(false);
			this.webViewGroup.ResumeLayout(false);
			this.listViewGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
