using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Notice that closing the main window leaves the program running in the notification area.
	/// One instance lives as long as the main form: OK and the close box only hide it. The
	/// "show again" box is reported through ShowAgainChangedEvent when the user changes it, so the
	/// setting can be stored; setting ShowAgain from code raises no event.
	/// </summary>
	public class CloseNoticeForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label noticeLabel;
		private System.Windows.Forms.CheckBox showAgainCheckBox;
		private System.Windows.Forms.Button okButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private bool settingFromCode = false;

		public event EventHandler ShowAgainChangedEvent;

		public CloseNoticeForm(bool showAgain)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ShowAgain = showAgain;
			showAgainCheckBox.CheckedChanged += new EventHandler(showAgainCheckBox_CheckedChanged);
			okButton.Click += new EventHandler(okButton_Click);
			FormClosing += new FormClosingEventHandler(CloseNoticeForm_FormClosing);
		}

		/// <summary>
		/// If the notice is to be shown the next time the main window is closed.
		/// </summary>
		public bool ShowAgain
		{
			get
			{
				return showAgainCheckBox.Checked;
			}
			set
			{
				settingFromCode = true;
				showAgainCheckBox.Checked = value;
				settingFromCode = false;
			}
		}

		/// <summary>
		/// Shows the notice unless the user has asked not to see it again.
		/// </summary>
		public void ConditionalShow()
		{
			if (!ShowAgain)
			{
				return;
			}
			if (!Visible)
			{
				Show();
			}
			Activate();
			okButton.Focus();
		}

		private void showAgainCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (settingFromCode)
			{
				return;
			}
			if (ShowAgainChangedEvent != null)
			{
				ShowAgainChangedEvent(this, EventArgs.Empty);
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			Hide();
		}

		private void CloseNoticeForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The close box only hides the notice, so the same instance can be shown again. A
			// close while the application exits or Windows shuts down is let through.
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
			this.noticeLabel = new System.Windows.Forms.Label();
			this.showAgainCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// noticeLabel
			// 
			this.noticeLabel.Location = new System.Drawing.Point(16, 16);
			this.noticeLabel.Name = "noticeLabel";
			this.noticeLabel.Size = new System.Drawing.Size(392, 84);
			this.noticeLabel.TabIndex = 0;
			this.noticeLabel.Text = "Midador Search is still running, so that it can keep your index up to date.  " +
				"Its icon stays in the notification area of the taskbar: click the icon to search, " +
				"double-click it to open the main window again.\r\n\r\n" +
				"To close Midador Search, right-click the icon and choose Exit.";
			// 
			// showAgainCheckBox
			// 
			this.showAgainCheckBox.Location = new System.Drawing.Point(16, 110);
			this.showAgainCheckBox.Name = "showAgainCheckBox";
			this.showAgainCheckBox.Size = new System.Drawing.Size(280, 22);
			this.showAgainCheckBox.TabIndex = 2;
			this.showAgainCheckBox.Text = "&Show this message again";
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(318, 106);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			// 
			// CloseNoticeForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(424, 148);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.okButton,
				this.showAgainCheckBox,
				this.noticeLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CloseNoticeForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Midador Search";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
