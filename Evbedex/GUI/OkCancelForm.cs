using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Question with OK and Cancel buttons. The caller shows it with ShowDialog and reads the
	/// result. The button whose result is given to the constructor is the default one, so Enter
	/// never confirms a destructive choice unless the caller asks for that; Escape and the close
	/// box always give Cancel.
	/// </summary>
	public class OkCancelForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox messageText;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public OkCancelForm(string msg, DialogResult defaultResult)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			messageText.Text = (msg == null) ? "" : msg;

			if (defaultResult == DialogResult.OK)
			{
				AcceptButton = okButton;
				okButton.TabIndex = 0;
				cancelButton.TabIndex = 1;
			}
			else
			{
				AcceptButton = cancelButton;
				cancelButton.TabIndex = 0;
				okButton.TabIndex = 1;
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
			this.messageText = new System.Windows.Forms.RichTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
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
			this.messageText.Size = new System.Drawing.Size(432, 190);
			this.messageText.TabIndex = 2;
			this.messageText.TabStop = false;
			this.messageText.Text = "";
			// 
			// okButton
			// 
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(262, 218);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(358, 218);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.Text = "Cancel";
			// 
			// OkCancelForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(464, 258);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.okButton,
				this.messageText});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(320, 180);
			this.Name = "OkCancelForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Midador Search";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
