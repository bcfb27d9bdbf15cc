using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Small search box opened from the tray icon. SearchClicked is raised with the query text as
	/// the sender; the box then hides. One instance lives as long as the main form: Escape and the
	/// close box only hide it. DelayedShow opens it after a delay that CancelDelayShow can stop,
	/// so a double click on the tray icon opens only the main window.
	/// </summary>
	public class MiniQueryForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label queryLabel;
		private System.Windows.Forms.TextBox queryText;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.Timer showTimer;
		private System.ComponentModel.IContainer components;

		public event EventHandler SearchClicked;

		public MiniQueryForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			searchButton.Click += new EventHandler(searchButton_Click);
			queryText.KeyDown += new KeyEventHandler(queryText_KeyDown);
			showTimer.Tick += new EventHandler(showTimer_Tick);
			FormClosing += new FormClosingEventHandler(MiniQueryForm_FormClosing);
			Activated += new EventHandler(MiniQueryForm_Activated);
		}

		/// <summary>
		/// Shows the box after the given number of milliseconds, unless CancelDelayShow is called
		/// first. A new call starts the delay again.
		/// </summary>
		public void DelayedShow(int msec)
		{
			showTimer.Stop();
			showTimer.Interval = (msec > 0) ? msec : 1;
			showTimer.Start();
		}

		/// <summary>
		/// Stops a pending DelayedShow. The box is not hidden if it is already showing.
		/// </summary>
		public void CancelDelayShow()
		{
			showTimer.Stop();
		}

		/// <summary>
		/// Places the box in the corner of the screen beside the taskbar, where the tray icon is.
		/// </summary>
		public void HugTaskbar()
		{
			Screen screen = Screen.PrimaryScreen;
			Rectangle bounds = screen.Bounds;
			Rectangle work = screen.WorkingArea;
			int x;
			int y;

			// The taskbar is the edge where the working area stops short of the screen; without
			// one the box goes to the bottom right corner.
			if (work.Left > bounds.Left)
			{
				x = work.Left;
				y = work.Bottom - Height;
			}
			else if (work.Top > bounds.Top)
			{
				x = work.Right - Width;
				y = work.Top;
			}
			else
			{
				x = work.Right - Width;
				y = work.Bottom - Height;
			}
			Location = new Point(x, y);
		}

		private void showTimer_Tick(object sender, EventArgs e)
		{
			showTimer.Stop();
			HugTaskbar();
			Show();
			Activate();
		}

		private void MiniQueryForm_Activated(object sender, EventArgs e)
		{
			queryText.Focus();
			queryText.SelectAll();
		}

		private void searchButton_Click(object sender, EventArgs e)
		{
			string query = queryText.Text.Trim();

			if (query == "")
			{
				queryText.Focus();
				return;
			}
			Hide();
			if (SearchClicked != null)
			{
				SearchClicked(query, EventArgs.Empty);
			}
		}

		private void queryText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				Hide();
			}
		}

		private void MiniQueryForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The close box only hides the box; a close while the application exits is let
			// through.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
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
			this.components = new System.ComponentModel.Container();
			this.queryLabel = new System.Windows.Forms.Label();
			this.queryText = new System.Windows.Forms.TextBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.showTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// queryLabel
			// 
			this.queryLabel.Location = new System.Drawing.Point(8, 8);
			this.queryLabel.Name = "queryLabel";
			this.queryLabel.Size = new System.Drawing.Size(300, 18);
			this.queryLabel.TabIndex = 0;
			this.queryLabel.Text = "Search &for:";
			// 
			// queryText
			// 
			this.queryText.Location = new System.Drawing.Point(8, 28);
			this.queryText.Name = "queryText";
			this.queryText.Size = new System.Drawing.Size(220, 22);
			this.queryText.TabIndex = 1;
			this.queryText.Text = "";
			// 
			// searchButton
			// 
			this.searchButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.searchButton.Location = new System.Drawing.Point(234, 26);
			this.searchButton.Name = "searchButton";
			this.searchButton.Size = new System.Drawing.Size(74, 26);
			this.searchButton.TabIndex = 2;
			this.searchButton.Text = "&Search";
			// 
			// showTimer
			// 
			this.showTimer.Interval = 500;
			// 
			// MiniQueryForm
			// 
			this.AcceptButton = this.searchButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(316, 60);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.searchButton,
				this.queryText,
				this.queryLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MiniQueryForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Midador Search";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
