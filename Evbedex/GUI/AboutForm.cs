using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// About box with the version and the licence state. As the start-up splash it has no
	/// buttons or frame and is closed by the caller's timer, from another thread, through Close;
	/// a click closes it sooner. Otherwise it has OK and Register buttons, and RegisterClicked
	/// tells the caller which one closed it.
	/// Mono's X11 driver lets the message loop of one thread take the events that another thread
	/// waits for, so the splash that the About thread shows modally stays hidden: the main
	/// window's thread shows a copy, and the About thread waits in Load, pumping no events,
	/// until Close (in autorun, where the main window is never shown, it shows itself).
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label licenceLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button registerButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private bool splash;
		private bool registerClicked = false;
		// A Close that comes before the window exists is carried out as soon as it is shown.
		private volatile bool closeWanted = false;
		// Set by Close for the hidden splash, and the copy the main window's thread shows for it.
		private ManualResetEvent closeEvent;
		private AboutForm shownSplash;
		private bool mainWindowShown;

		public AboutForm(bool splash) : this(splash, splash && !FHMain.AutoRun)
		{
		}

		private AboutForm(bool splash, bool hidden)
		{
			if (hidden)
			{
				mainWindowShown = WaitForMainWindow();
			}
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.splash = splash;
			versionLabel.Text = "Version " + Constants.VersionBuild;
			licenceLabel.Text = LicenceText();

			if (splash)
			{
				FormBorderStyle = FormBorderStyle.None;
				ShowInTaskbar = false;
				TopMost = true;
				okButton.Visible = false;
				registerButton.Visible = false;
				ClientSize = new Size(ClientSize.Width, okButton.Top);
				BackColor = System.Drawing.SystemColors.Window;
				Click += new EventHandler(OnSplash_Click);
				titleLabel.Click += new EventHandler(OnSplash_Click);
				versionLabel.Click += new EventHandler(OnSplash_Click);
				licenceLabel.Click += new EventHandler(OnSplash_Click);
				Paint += new PaintEventHandler(OnSplash_Paint);
				if (hidden)
				{
					closeEvent = new ManualResetEvent(false);
					Load += new EventHandler(OnHiddenSplash_Load);
				}
			}
			else
			{
				registerButton.Click += new EventHandler(registerButton_Click);
			}
			Shown += new EventHandler(AboutForm_Shown);
		}

		/// <summary>
		/// If the box was closed with its Register button.
		/// </summary>
		public bool RegisterClicked
		{
			get
			{
				return registerClicked;
			}
		}

		/// <summary>
		/// Closes the box. It may be called from any thread.
		/// </summary>
		public new void Close()
		{
			if (closeEvent != null)
			{
				closeEvent.Set();
				return;
			}
			if (IsDisposed)
			{
				return;
			}
			if (!IsHandleCreated)
			{
				closeWanted = true;
				return;
			}
			if (InvokeRequired)
			{
				try
				{
					BeginInvoke(new MethodInvoker(CloseNow));
				}
				catch (Exception)
				{
					// The window went away meanwhile.
				}
				return;
			}
			CloseNow();
		}

		/// <summary>
		/// The caller's timer starts once the main window has been shown, so the splash is seen
		/// for all of its time.
		/// </summary>
		private static bool WaitForMainWindow()
		{
			ManualResetEvent shown = new ManualResetEvent(false);
			FHMain.EBS.G.Shown += delegate { shown.Set(); };
			return FHMain.EBS.G.Visible || shown.WaitOne(10000, false);
		}

		/// <summary>
		/// The main window's thread runs the show and the close of the copy in the order they are
		/// asked for.
		/// </summary>
		private void OnHiddenSplash_Load(object sender, EventArgs e)
		{
			if (mainWindowShown)
			{
				FHMain.EBS.G.BeginInvoke(new MethodInvoker(ShowSplash));
			}
			closeEvent.WaitOne();
			if (mainWindowShown)
			{
				FHMain.EBS.G.BeginInvoke(new MethodInvoker(CloseShownSplash));
			}
			// A dialog that the user opened meanwhile disables both boxes, and Mono then ignores
			// their Close: the modal box ends through its result, the copy goes with its window.
			DialogResult = DialogResult.Cancel;
		}

		private void ShowSplash()
		{
			shownSplash = new AboutForm(true, false);
			shownSplash.Show();
		}

		private void CloseShownSplash()
		{
			shownSplash.Dispose();
		}

		private void CloseNow()
		{
			if (!IsDisposed)
			{
				base.Close();
			}
		}

		private void AboutForm_Shown(object sender, EventArgs e)
		{
			if (closeWanted)
			{
				CloseNow();
			}
		}

		/// <summary>
		/// The licence state in the words of the main window's title.
		/// </summary>
		private static string LicenceText()
		{
			string name;
			string serial;
			string days;

			Notes.UserNote note;

			try
			{
				note = Notes.QuickCheck(out name, out serial, out days);
			}
			catch (Exception)
			{
				// The licence values cannot be read; the box shows no licence line.
				return "";
			}
			switch (note)
			{
				case Notes.UserNote.Registered:
					return "Registered to " + name + "\r\nSerial number " + serial;
				case Notes.UserNote.Eval:
					return "Evaluation copy: " + days + " day" + (days.Equals("1") ? "" : "s") + " remaining";
				case Notes.UserNote.Pending:
					return "Registration entered: it takes effect when Midador Search starts again";
				case Notes.UserNote.Product:
					return "The registration code does not match this product";
				default:
					return "Evaluation period expired";
			}
		}

		private void registerButton_Click(object sender, EventArgs e)
		{
			registerClicked = true;
			DialogResult = DialogResult.OK;
			CloseNow();
		}

		private void OnSplash_Click(object sender, EventArgs e)
		{
			CloseNow();
		}

		private void OnSplash_Paint(object sender, PaintEventArgs e)
		{
			// Without a frame, a plain line marks the edge of the splash.
			Rectangle r = ClientRectangle;
			r.Width -= 1;
			r.Height -= 1;
			e.Graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, r);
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
			this.titleLabel = new System.Windows.Forms.Label();
			this.versionLabel = new System.Windows.Forms.Label();
			this.licenceLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.registerButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 16F, System.Drawing.FontStyle.Bold);
			this.titleLabel.Location = new System.Drawing.Point(20, 20);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(340, 32);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "Midador Search";
			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(20, 56);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(340, 20);
			this.versionLabel.TabIndex = 1;
			this.versionLabel.Text = "";
			// 
			// licenceLabel
			// 
			this.licenceLabel.Location = new System.Drawing.Point(20, 84);
			this.licenceLabel.Name = "licenceLabel";
			this.licenceLabel.Size = new System.Drawing.Size(340, 40);
			this.licenceLabel.TabIndex = 2;
			this.licenceLabel.Text = "";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(270, 136);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			// 
			// registerButton
			// 
			this.registerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.registerButton.Location = new System.Drawing.Point(174, 136);
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(90, 28);
			this.registerButton.TabIndex = 4;
			this.registerButton.Text = "&Register...";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(380, 178);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.registerButton,
				this.okButton,
				this.licenceLabel,
				this.versionLabel,
				this.titleLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About Midador Search";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
