using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Progress notice shown modally while the index is being moved. It has no buttons and no
	/// close box: the main form updates it through SetText and closes it when the move is over.
	/// One instance is kept and shown again for each move.
	/// </summary>
	public class MoveIndexInfoForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label infoLabel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MoveIndexInfoForm(string text)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SetText(text);
		}

		/// <summary>
		/// Shows a new progress message.
		/// </summary>
		public void SetText(string text)
		{
			infoLabel.Text = (text == null) ? "" : text;
			// The label is repainted at once, since the message loop may be busy while files move.
			infoLabel.Refresh();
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
			this.infoLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.infoLabel.Location = new System.Drawing.Point(16, 16);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(368, 56);
			this.infoLabel.TabIndex = 0;
			this.infoLabel.Text = "";
			this.infoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// MoveIndexInfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(400, 88);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.infoLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MoveIndexInfoForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Moving the Index";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
