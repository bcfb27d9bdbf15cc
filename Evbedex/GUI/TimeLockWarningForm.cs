/*
 * Modal dialog that warns of an expiry date. The constructor words the message as today, tomorrow
 * or a given date, appends the website address and then shows itself with ShowDialog, so
 * constructing it blocks until it closes. The Visit Website button and a clicked link both open
 * the site through the shell and close the form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	public class TimeLockWarningForm : Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button siteButton;
		private System.Windows.Forms.RichTextBox expiredNotice;

		string expDate;
		string todayDate;
		string tomorrowDate;

		public TimeLockWarningForm(DateTime eDate)
		{
			// Dates are compared as short date strings, so only the calendar day counts, in the
			// current culture's format.
			expDate = eDate.ToShortDateString();
			todayDate = DateTime.Now.ToShortDateString();
			tomorrowDate = DateTime.Now.AddDays(1.00).ToShortDateString();

			InitializeComponent();
			if (expDate.Equals(todayDate))
			{
				expiredNotice.Text = "This software will expire today. Please obtain the latest version from our website at: ";
			}
			else if (expDate.Equals(tomorrowDate))
			{
				expiredNotice.Text = "This software will expire tomorrow. Please obtain the latest version from our website at: ";
			}
			else
			{
				expiredNotice.Text = "This software will expire on " + expDate + ". Please obtain the latest version from our website at: ";
			}
			expiredNotice.Text += ("\n\nhttp://www.desktopsearch.example/");
			siteButton.Click += new EventHandler(buttonLink_Click);
			SizeGripStyle = SizeGripStyle.Hide;
			// ShowDialog blocks here, so BringToFront runs only after the dialog has closed.
			ShowDialog();
			this.BringToFront();
		}

		private void InitializeComponent()
		{
			okButton = new Button();
			siteButton = new Button();
			expiredNotice = new RichTextBox();
			SuspendLayout();
			// 
			// okButton
			// 
			okButton.DialogResult = DialogResult.Cancel;
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new System.Drawing.Point(200, 128);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(102, 32);
			okButton.TabIndex = 1;
			okButton.Text = "&Continue";
			okButton.Click += new EventHandler(okButton_Click);
			// 
			// siteButton
			// 
			siteButton.FlatStyle = FlatStyle.System;
			siteButton.Location = new System.Drawing.Point(46, 128);
			siteButton.Name = "siteButton";
			siteButton.Size = new System.Drawing.Size(113, 32);
			siteButton.TabIndex = 0;
			siteButton.Text = "&Visit Website";
			// 
			// expiredNotice
			// 
			expiredNotice.BackColor = SystemColors.Control;
			expiredNotice.Cursor = System.Windows.Forms.Cursors.Default;
			expiredNotice.Location = new System.Drawing.Point(20, 10);
			expiredNotice.Name = "expiredNotice";
			expiredNotice.ReadOnly = true;
			expiredNotice.Size = new System.Drawing.Size(308, 99);
			expiredNotice.TabIndex = 3;
			expiredNotice.TabStop = false;
			expiredNotice.Text = "";
			expiredNotice.LinkClicked += new LinkClickedEventHandler(link_Click);
			// 
			// TimeLockWarningForm
			// 
			AutoScaleBaseSize = new Size(6, 15);
			ClientSize = new Size(348, 178);
			ControlBox = false;
			Controls.AddRange(new Control[] { expiredNotice, siteButton, okButton });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "TimeLockWarningForm";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Midador Search";
			ResumeLayout(false);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Opens the fixed address whatever link text was clicked.
		/// </summary>
		private void link_Click(object sender, LinkClickedEventArgs e)
		{
			Process wtf = new Process();
			wtf.StartInfo.RedirectStandardOutput = false;
			wtf.StartInfo.FileName = "http://www.desktopsearch.example/";
			// UseShellExecute lets the shell open the address with its registered handler.
			wtf.StartInfo.UseShellExecute = true;
			wtf.Start();
			Close();
		}

		private void buttonLink_Click(object sender, EventArgs e)
		{
			Process wtf = new Process();
			wtf.StartInfo.RedirectStandardOutput = false;
			wtf.StartInfo.FileName = "http://www.desktopsearch.example/";
			wtf.StartInfo.UseShellExecute = true;
			wtf.Start();
			Close();
		}
	}
}
