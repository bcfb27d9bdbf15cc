/// File contains the design for the expired warning form
/// don't change unless you know what you're doing =)

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Form that reports the expiry date; every button or link in it ends the whole application,
	/// not only the form.
	/// </summary>
	public class TimeLockExpiredForm : System.Windows.Forms.Form
	{
		public TimeLockExpiredForm(DateTime eDate)
		{
			// The date is formatted before InitializeComponent runs, but the notice text is filled
			// in after it, because the RichTextBox only exists once that method has created it.
			expDate = eDate.ToShortDateString();

			InitializeComponent();

			expiredNotice.Text = "This software expired on " + expDate + ". Please obtain the latest version from our website at: ";
			expiredNotice.Text += "\n\nhttp://www.midador.com/";
			siteButton.Click += new System.EventHandler(buttonLink_Click);
			this.SizeGripStyle = SizeGripStyle.Hide;

			// Show is modeless, so the caller's code keeps running after construction.
			this.Show(); 
		}
		void InitializeComponent()
		{
			this.exitButton = new System.Windows.Forms.Button();
			this.siteButton = new System.Windows.Forms.Button();
			this.expiredNotice = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// exitButton
			// 
			this.exitButton.BackColor = System.Drawing.SystemColors.Control;
			this.exitButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.exitButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.exitButton.Location = new System.Drawing.Point(195, 128);
			this.exitButton.Name = "exitButton";
			this.exitButton.Size = new System.Drawing.Size(102, 32);
			this.exitButton.TabIndex = 1;
			this.exitButton.Text = "E&xit";
			this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
			// 
			// siteButton
			// 
			this.siteButton.BackColor = System.Drawing.SystemColors.Control;
			this.siteButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.siteButton.Location = new System.Drawing.Point(51, 128);
			this.siteButton.Name = "siteButton";
			this.siteButton.Size = new System.Drawing.Size(113, 32);
			this.siteButton.TabIndex = 0;
			this.siteButton.Text = "&Visit Website";
			// 
			// expiredNotice
			// 
			this.expiredNotice.BackColor = System.Drawing.SystemColors.Control;
			this.expiredNotice.Cursor = System.Windows.Forms.Cursors.Default;
			this.expiredNotice.Location = new System.Drawing.Point(20, 10);
			this.expiredNotice.Name = "expiredNotice";
			this.expiredNotice.ReadOnly = true;
			this.expiredNotice.Size = new System.Drawing.Size(308, 99);
			this.expiredNotice.TabIndex = 2;
			this.expiredNotice.TabStop = false;
			this.expiredNotice.Text = "";
			this.expiredNotice.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.link_Click);
			// 
			// TimeLockExpiredForm
			// 
			this.AcceptButton = this.siteButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.exitButton;
			this.ClientSize = new System.Drawing.Size(348, 178);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.expiredNotice,
																		  this.siteButton,
																		  this.exitButton});
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "TimeLockExpiredForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Midador Search";
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.Button exitButton;
		private System.Windows.Forms.Button siteButton;
		private System.Windows.Forms.RichTextBox expiredNotice;
		string expDate;

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			// Also reached by Escape, since this button is the CancelButton.
			Application.Exit();
		}

		/// <summary>
		/// Runs when a URL in the read-only notice is clicked; UseShellExecute lets the shell open
		/// the address in the default browser.
		/// </summary>
		private void link_Click(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.RedirectStandardOutput = false;
			process.StartInfo.FileName = "http://www.midador.com/";
			process.StartInfo.UseShellExecute = true;
			process.Start();	
			Application.Exit();
		}

		/// <summary>
		/// Also reached by Enter, since this button is the AcceptButton.
		/// </summary>
		private void buttonLink_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.RedirectStandardOutput = false;
			process.StartInfo.FileName = "http://www.midador.com/";
			process.StartInfo.UseShellExecute = true;
			process.Start();	
			Application.Exit();
		}

	}
}
