using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Message box with a scrolling text area and an OK button. The constructors that take a
	/// message show it modally at once and return only after the user has closed it; the empty
	/// constructor leaves Text, ShowText and the showing to the caller.
	/// </summary>
	public class InformationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox messageText;
		private System.Windows.Forms.Button okButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// Set once a constructor has shown the message, so a later ShowDialog does not show it a
		// second time.
		private bool shownAtOnce = false;

		public InformationForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public InformationForm(string msg) : this(msg, "Midador Search")
		{
		}

		public InformationForm(string msg, string title)
		{
			InitializeComponent();

			Text = title;
			ShowText = msg;

			shownAtOnce = true;
			base.ShowDialog();
		}

		/// <summary>
		/// Sets the message shown in the text area.
		/// </summary>
		public string ShowText
		{
			set
			{
				// The message may use bare newlines or CRLF pairs; either shows as a line break.
				messageText.Text = (value == null) ? "" : value;
				messageText.SelectionStart = 0;
				messageText.SelectionLength = 0;
			}
		}

		/// <summary>
		/// Shows the form modally. A form whose constructor has already shown the message returns
		/// the result of that showing instead of appearing again.
		/// </summary>
		public new DialogResult ShowDialog()
		{
			if (shownAtOnce)
			{
				return DialogResult;
			}
			return base.ShowDialog();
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
			this.messageText = new System.Windows.Forms.RichTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageText
			// 
			this.messageText.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.messageText.BackColor = System.Drawing.SystemColors.Control;
			this.messageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.messageText.Location = new System.Drawing.Point(16, 16);
			this.messageText.Name = "messageText";
			this.messageText.ReadOnly = true;
			this.messageText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.messageText.Size = new System.Drawing.Size(392, 150);
			this.messageText.TabIndex = 1;
			this.messageText.TabStop = false;
			this.messageText.Text = "";
			// 
			// okButton
			// 
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(318, 178);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			// 
			// InformationForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(424, 218);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.okButton,
				this.messageText});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 160);
			this.Name = "InformationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Midador Search";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
