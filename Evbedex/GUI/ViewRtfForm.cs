using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Read-only viewer for a document such as the licence. The file may hold rich text or plain
	/// text. A name without a folder is looked for in the current folder, then beside the
	/// program, then in the install folder.
	/// </summary>
	public class ViewRtfForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox viewText;
		private System.Windows.Forms.Button closeButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ViewRtfForm(string title, string file)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Text = title;
			LoadDocument(file);
		}

		private void LoadDocument(string file)
		{
			string path = FindFile(file);

			if (path == null)
			{
				viewText.Text = "The file " + file + " could not be found.";
				return;
			}
			try
			{
				string content;
				using (StreamReader sr = new StreamReader(path, System.Text.Encoding.Default, true))
				{
					content = sr.ReadToEnd();
				}
				if (content.TrimStart().StartsWith(@"{\rtf"))
				{
					viewText.Rtf = content;
				}
				else
				{
					viewText.Text = content;
				}
			}
			catch (Exception e)
			{
				viewText.Text = "The file " + path + " could not be read: " + e.Message;
			}
			viewText.SelectionStart = 0;
			viewText.SelectionLength = 0;
		}

		private static string FindFile(string file)
		{
			if (file == null || file == "")
			{
				return null;
			}
			if (File.Exists(file))
			{
				return file;
			}
			if (Path.IsPathRooted(file))
			{
				return null;
			}

			string[] folders = new string[] { Application.StartupPath, Constants.sInstallFolder };
			foreach (string folder in folders)
			{
				if (folder == null || folder == "")
				{
					continue;
				}
				try
				{
					string path = Path.Combine(folder, file);
					if (File.Exists(path))
					{
						return path;
					}
				}
				catch
				{
				}
			}
			return null;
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
			this.viewText = new System.Windows.Forms.RichTextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// viewText
			// 
			this.viewText.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.viewText.BackColor = System.Drawing.SystemColors.Window;
			this.viewText.Location = new System.Drawing.Point(8, 8);
			this.viewText.Name = "viewText";
			this.viewText.ReadOnly = true;
			this.viewText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Both;
			this.viewText.Size = new System.Drawing.Size(584, 408);
			this.viewText.TabIndex = 1;
			this.viewText.Text = "";
			this.viewText.WordWrap = true;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.closeButton.Location = new System.Drawing.Point(502, 424);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(90, 28);
			this.closeButton.TabIndex = 0;
			this.closeButton.Text = "Close";
			// 
			// ViewRtfForm
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(600, 460);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.closeButton,
				this.viewText});
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "ViewRtfForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Midador Search";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
