/*
 * Status bar with an icon area holding a mascot picture, a text panel for link status, an optional
 * disk-usage panel, and an owner-drawn panel on the right. Callers set counts, file names and
 * messages through properties, then call Refresh with a mode. The DrawItem handler picks a routine
 * by mode to paint the right panel, and only that panel is owner-drawn. Quips reads texts from
 * pf.txt beside the executable and supplies a random one for the mascot's tooltip on each hover.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	public class FHStatusBar : StatusBar
	{
		private SolidBrush FHGreenBrush = new SolidBrush( System.Drawing.Color.FromArgb( 160, 214, 160 ) );
		private SolidBrush FHBlueBrush = new SolidBrush( System.Drawing.Color.FromArgb( 185, 200, 220 ) );
		private SolidBrush BlackBrush = new SolidBrush( System.Drawing.Color.FromArgb( 0, 0, 0 ) );
		/// <summary>
		/// Trim is used for file names and progress text; Plain is handed out by GenStringFormat.
		/// </summary>
		private StringFormat Trim = new StringFormat();
		private StringFormat Plain = new StringFormat();
		private StatusBarPanel iconPanel;
		private StatusBarPanel leftPanel;
		private StatusBarPanel rightPanel;
		private StatusBarPanel diskPanel;
		/// <summary>
		/// batchProgress of batchTotal drives the upper bar, and indexedFileCount of totalFileCount
		/// drives the lower bar.
		/// </summary>
		private int batchProgress;
		private int batchTotal;
		private int indexedFileCount;
		private int totalFileCount;
		private int indexingRegionCount;
		private int indexingRegion;
		private string currentFileName;
		private string progressMessage;
		private string scanFileName;
		private ulong diskUsageBytes;
		/// <summary>
		/// A negative value makes the sleeping message show indexStartTime instead of a minute
		/// count.
		/// </summary>
		private int pauseTime;
		private string indexStartTime;
		/// <summary>
		/// Changing mode alone does not repaint; the Refresh overloads set it and redraw.
		/// </summary>
		private FHStatusBarMode mode;
		private bool toolTipsEnabled;
		private ToolTip mascotTT = new ToolTip();
		private PictureBox mascotPictureBox;
		private Quips q;
		/// <summary>
		/// Shown only in Client mode; Refresh(mode) resets it to empty.
		/// </summary>
		private string message;

		public FHStatusBar()
		{
			Constants.ERROR_PHASE = "FHStatusBar";
			// Must run first because it creates mascotPictureBox, which is positioned and hooked
			// below.
			InitializeComponent();
			q = new Quips();

			Trim.Alignment = StringAlignment.Near;
			// EllipsisPath shortens the middle of a path, so the file name at the end stays
			// visible.
			Trim.Trimming = StringTrimming.EllipsisPath;
			Trim.FormatFlags = Trim.FormatFlags | StringFormatFlags.LineLimit;

			iconPanel = new StatusBarPanel();
			leftPanel = new StatusBarPanel();
			rightPanel = new StatusBarPanel();
			diskPanel = new StatusBarPanel();

			batchProgress = 0;
			batchTotal = 0;
			indexedFileCount = 0;
			totalFileCount = 0;
			indexingRegionCount = 1;
			indexingRegion = 0;
			currentFileName = "";
			scanFileName = "";
			message = "";
			pauseTime = 0;
			indexStartTime = "";
			mode = FHStatusBarMode.Stopped;
			// Goes through the property so the panel tooltips are set, which requires the panels
			// created above.
			ToolTipsEnabled = true;

			iconPanel.AutoSize  = StatusBarPanelAutoSize.None;
			leftPanel.AutoSize  = StatusBarPanelAutoSize.Spring;
			rightPanel.AutoSize = StatusBarPanelAutoSize.None;
			diskPanel.AutoSize = StatusBarPanelAutoSize.Contents;

			iconPanel.MinWidth  = 32;
			iconPanel.Width     = 32;
			rightPanel.MinWidth = 305;

			iconPanel.Style  = StatusBarPanelStyle.Text;
			leftPanel.Style  = StatusBarPanelStyle.Text;
			rightPanel.Style = StatusBarPanelStyle.OwnerDraw;
			diskPanel.Style = StatusBarPanelStyle.Text;

			iconPanel.BorderStyle  = StatusBarPanelBorderStyle.Sunken;
			leftPanel.BorderStyle  = StatusBarPanelBorderStyle.Sunken;
			rightPanel.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			diskPanel.BorderStyle = StatusBarPanelBorderStyle.Sunken;
			
			// Centres the picture vertically against the bar's height at construction time.
			mascotPictureBox.Location = new Point(0, (this.Height - mascotPictureBox.Height) / 2);
			this.Controls.Add(mascotPictureBox);
			mascotTT.AutoPopDelay = 6000;
			
			diskPanel.Alignment = HorizontalAlignment.Center;
			ShowPanels = true;

			Panels.Add( iconPanel );
			Panels.Add( leftPanel );
			// When Constants.Sandals is set the disk panel is never added, though DiskUsage still
			// updates its text.
			if (!Constants.Sandals) Panels.Add( diskPanel );
			Panels.Add( rightPanel );

			DrawItem += new StatusBarDrawItemEventHandler( DrawStatusBar_Event );
			mascotPictureBox.MouseEnter += new EventHandler(mascot_MouseEnter);
		}

		private void mascot_MouseEnter(object sender, EventArgs e)
		{
			// A new quip is chosen on every mouse enter.
			if (toolTipsEnabled)
			{
				mascotTT.Active = true;
				mascotTT.SetToolTip(mascotPictureBox, q.randomQuip());
			}
			else
			{
				mascotTT.Active = false;
			}
		}


		public ulong DiskUsage
		{
			set
			{
				diskUsageBytes = value;
				UpdateDiskUsage();
			}
		}

		public string LinkStatusText
		{
			get { return leftPanel.Text; }
			set { leftPanel.Text = value;}
		}

		public int BatchProgress
		{
			get { return batchProgress; }
			set { batchProgress = value; }
		}
		public string IndexStartTime
		{
			get { return indexStartTime; }
			set { indexStartTime = value; }
		}
		public int BatchTotal
		{
			get { return batchTotal; }
			set { batchTotal = value;}
		}
		public int IndexedFileCount
		{
			get { return indexedFileCount; }
			set { indexedFileCount = value; }
		}
		public int TotalFileCount
		{
			get { return totalFileCount; }
			set { totalFileCount = value; }
		}
		public string CurrentFileName
		{
			get { return currentFileName; }
			set
			{
				// Null becomes empty, and forward slashes become backslashes so paths display
				// uniformly.
				if( value == null )
					currentFileName = "";
				else
					currentFileName = value.Replace( '/', '\\' );
			}
		}
		public string ProgressMessage
		{
			get { return progressMessage; }
			set
			{
				if( value == null )
					progressMessage = "";
				else
					progressMessage = value;
			}
		}
		public string ScanFileName
		{
			get { return scanFileName; }
			set
			{
				if( value == null )
					scanFileName = "";
				else
					scanFileName = value.Replace( '/', '\\' );
			}
		}

		public int PauseTime
		{
			get { return pauseTime; }
			set { pauseTime = value; }
		}
		public FHStatusBarMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public bool ToolTipsEnabled
		{
			get { return toolTipsEnabled; }
			set 
			{
				toolTipsEnabled = value;
				if (toolTipsEnabled)
				{
					rightPanel.ToolTipText = "Indexing Status";
					diskPanel.ToolTipText = "Disk Usage";
				}
				else
				{
					rightPanel.ToolTipText ="";
					diskPanel.ToolTipText = "";
				}
			}
		}
		/// <summary>
		/// Refresh() invalidates and repaints, which raises DrawItem for the right panel with the
		/// new mode.
		/// </summary>
		public void Refresh( FHStatusBarMode Mode )
		{
			mode = Mode;
			message = "";
			Refresh();
		}
		public void Refresh( FHStatusBarMode Mode, String msg )
		{
			mode = Mode;
			message = msg;
			Refresh();
		}
		private void UpdateDiskUsage()
		{
			string units = "";
			double value = 0;
			// The thresholds are strict, so exactly 1048576 bytes falls to KB and shows "1024 KB".
			if (diskUsageBytes > 1073741824)
			{
				value = diskUsageBytes / 1073741824.00;
				units = "GB";
			}
			else if (diskUsageBytes > 1048576)
			{
				value = diskUsageBytes / 1048576.00;
				units = "MB";
			}
			else
			{
				value = diskUsageBytes / 1024.00;			
				units = "KB";
			}

			// Any formatting or panel error is swallowed, leaving the previous text.
			try {
				if (units == "GB")	diskPanel.Text = String.Format("{0:f2} " + units, value);
				else
				{
					// Rounding up shows 1500000 bytes as "2 MB"; zero bytes shows "0 KB".
					value = Math.Ceiling(value);
					diskPanel.Text = String.Format("{0:f0} " + units, value);
				}
			}
			catch
			{
			}
		}
		private void DrawStatusBar_Event( object sender, StatusBarDrawItemEventArgs sbdevent )
		{
			switch( mode )
			{
				// Progress and OutlookScanning share the indexing bars but show progressMessage
				// instead of the file name.
				case FHStatusBarMode.Progress:
				case FHStatusBarMode.OutlookScanning:
					DrawIndexing( sbdevent );
					break;

				case FHStatusBarMode.Indexing:
					DrawIndexing( sbdevent );
					break;

				case FHStatusBarMode.Sleeping:
					DrawSleeping( sbdevent );
					break;

				case FHStatusBarMode.Paused:
					DrawPaused( sbdevent );
					break;

				case FHStatusBarMode.PausedBusy:
					DrawPausedBusy( sbdevent );
					break;

				case FHStatusBarMode.Scanning:
					DrawScanning( sbdevent );
					break;

				case FHStatusBarMode.Stopped:
					DrawStopped( sbdevent );
					break;

				case FHStatusBarMode.Thinking:
					DrawEvalOver( sbdevent );
					break;

				case FHStatusBarMode.Compressing:
					DrawCompressing( sbdevent );
					break;

				case FHStatusBarMode.Rewrite:
					DrawRewrite( sbdevent );
					break;

				case FHStatusBarMode.Client:
					DrawClient( sbdevent );
					break;

				// Unknown modes just clear the panel to the control colour.
				default:
					sbdevent.Graphics.Clear( SystemColors.Control );
					break;
			}
		}

		/// <summary>
		/// Scales the width by current/max; for example, 30 of 120 in a 300-pixel rectangle gives
		/// 25 percent, then 3 pixels per percent, so 75. A zero or negative max or current gives
		/// zero width.
		/// </summary>
		private Rectangle GenBarBounds( int max, int current, Rectangle bounds )
		{
			Rectangle result = bounds;
			double pct = 0, scale = 0;

			if( max <= 0 || current <= 0 )
			{
				result.Width = 0;
				return result;
			}

			pct = ((double)current / max) * 100.0;
			scale = result.Width / 100.0;

			result.Width = (int)( Math.Round( ( pct * scale ) ) );
			return result;
		}


		private void DrawIndexing( StatusBarDrawItemEventArgs sbdevent )
		{
			Rectangle barbounds = sbdevent.Bounds;
			int barHeight;

			// Border for progress bars
			barHeight = sbdevent.Bounds.Height / 2 - 2;
			barbounds.X = sbdevent.Bounds.X + 1;
			barbounds.Width = sbdevent.Bounds.Width - 2;

			barbounds.Height = barHeight;
			barbounds.Y += 1;

			// Overall progress bar (Total)
			sbdevent.Graphics.FillRectangle( FHBlueBrush, GenBarBounds( batchTotal, 
																		batchProgress, 
																		barbounds ) );
			// File progress bar (File)
			barbounds.Y += barbounds.Height + 3;
			barbounds.Height -= 1; /* adjust for stupid status bar border color */

			sbdevent.Graphics.FillRectangle( FHBlueBrush, GenBarBounds( totalFileCount,
																		indexedFileCount,
																		barbounds ) );
			// Outside OutlookScanning, the text rectangle is widened around the lower bar; in
			// OutlookScanning it uses the whole panel.
			if( mode != FHStatusBarMode.OutlookScanning )
			{
				barbounds.Y -= 2;	
				barbounds.Height += 4;
			}
			else
				barbounds = sbdevent.Bounds;

			if( mode == FHStatusBarMode.Indexing ) // Indexing File
				sbdevent.Graphics.DrawString( currentFileName, this.Font, BlackBrush, barbounds, Trim );
			else // Scanning for changes/Scanning Outlook
				sbdevent.Graphics.DrawString( progressMessage, this.Font, BlackBrush, barbounds, Trim );
		}
		private void DrawSleeping( StatusBarDrawItemEventArgs sbdevent )
		{
			String s;
			
			// pauseTime 1 gives "minute"; 0 and larger values give "minutes".
			if (pauseTime >= 0)
			{
				s = "Indexing will start in " + pauseTime + " minute" + (pauseTime == 1 ? "" : "s");
			}
			else
			{
				s = "Indexing will start at " + indexStartTime;
			}
			sbdevent.Graphics.DrawString( s, this.Font, SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawScanning( StatusBarDrawItemEventArgs sbdevent )
		{
			sbdevent.Graphics.DrawString( "Scanning " + scanFileName, this.Font, SystemBrushes.ControlText, sbdevent.Bounds, Trim );
		}

		private void DrawStopped( StatusBarDrawItemEventArgs sbdevent )
		{
			String s;
			
			// With Constants.Sandals set, the fixed version text replaces the stopped message.
			if (Constants.Sandals) s = "Midador Search version.  No indexing status.";
			else s = "Indexing stopped.";

			sbdevent.Graphics.DrawString( s, this.Font, SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawEvalOver( StatusBarDrawItemEventArgs sbdevent )
		{
			String s;
			
			if (Constants.Sandals) s = "Midador Search version.  No indexing status.";
			else s = "Indexing stopped.  Evaluation period has expired.";

			sbdevent.Graphics.DrawString( s, this.Font, SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawPaused( StatusBarDrawItemEventArgs sbdevent )
		{
			sbdevent.Graphics.DrawString( "Indexing paused.  Click Indexing -> Start to resume.", this.Font,
										  SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawPausedBusy( StatusBarDrawItemEventArgs sbdevent )
		{
			sbdevent.Graphics.DrawString( "Indexing paused because system is busy.", this.Font,
										  SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawRewrite( StatusBarDrawItemEventArgs sbdevent )
		{
			sbdevent.Graphics.DrawString( "Re-writing index.", this.Font, 
										  SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawCompressing( StatusBarDrawItemEventArgs sbdevent )
		{
			sbdevent.Graphics.DrawString( "Compressing index.", this.Font, 
										  SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		private void DrawClient( StatusBarDrawItemEventArgs sbdevent )
		{
			// message comes from Refresh(mode, msg).
			sbdevent.Graphics.DrawString( "Midador Search version.  Server index: "+message, this.Font, 
										  SystemBrushes.ControlText, sbdevent.Bounds, GenStringFormat() );
		}
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FHStatusBar));
			this.mascotPictureBox = new System.Windows.Forms.PictureBox();
			// 
			// mascotPictureBox
			// 
			this.mascotPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mascotPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("mascotPictureBox.Image")));
			this.mascotPictureBox.Location = new System.Drawing.Point(17, 17);
			this.mascotPictureBox.Name = "mascotPictureBox";
			this.mascotPictureBox.Size = new System.Drawing.Size(30, 28);
			this.mascotPictureBox.TabIndex = 0;
			this.mascotPictureBox.TabStop = false;
		}

		/// <summary>
		/// The same StringFormat is returned on each call, as Trim is kept. It is left-aligned and
		/// vertically centred, unlike Trim, which uses path ellipsis.
		/// </summary>
		private StringFormat GenStringFormat()
		{
			StringFormat format = Plain;

			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;

			return format;
		}
	}

	/// <summary>
	/// Holds the tooltip texts; quips stays null if the file cannot be opened.
	/// </summary>
	public class Quips
	{
		private string[] quips;

		public Quips()
		{
			string exePath = System.Windows.Forms.Application.ExecutablePath;
			// The pattern strips the last path segment, the executable's name, leaving its folder.
			string pfPath = Regex.Replace(exePath, @"[\\/][^\\/]+$", "") + "\\pf.txt";

			ReadQuipsFromFile(pfPath);
		}
		private void ReadQuipsFromFile(string filename)
		{
			System.IO.StreamReader reader;
			// If the file cannot be opened, the method returns without setting quips, so
			// randomQuip yields "".
			try {reader = new System.IO.StreamReader(filename);}
			catch {return;}

			string text = reader.ReadToEnd();
			reader.Close();
			// Each match of any character, newline, any character, newline separates entries, and
			// the matched characters are dropped from the pieces.
			quips = Regex.Split(text, @".\n.\n", RegexOptions.Multiline);
		}
		public string randomQuip()
		{
			Random r = new Random();

			if (quips == null) return "";

			// Next(Length) returns an index from 0 to Length-1.
			return quips[r.Next(quips.Length)];
		}
	}
}
