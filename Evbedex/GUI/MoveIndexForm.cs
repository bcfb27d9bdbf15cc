/*
 * Collects a target folder for the index and accepts it only after a series of checks.
 * okButton_Click checks, in this order, that the text is not empty, that it makes a valid full
 * path, that it is not the current folder, that it exists or may be created, and that it does not
 * already hold index files. It stops with a message at the first check that fails and leaves the
 * dialog open. Only when every check passes does it store the normalized path in directoryPath and
 * close with OK. Browse only fills the text box, and Cancel leaves DirectoryPath at "".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Asks for the folder the index is to be moved to. OK is accepted only for a usable folder
	/// other than the current one; DirectoryPath then holds it. The move itself is left to the
	/// caller.
	/// </summary>
	public class MoveIndexForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label currentLabel;
		private System.Windows.Forms.TextBox currentText;
		private System.Windows.Forms.Label newLabel;
		private System.Windows.Forms.TextBox newText;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Label noteLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Never null, because a null folder from the caller becomes "".
		/// </summary>
		private string currentPath;
		/// <summary>
		/// Set only when OK has passed every check.
		/// </summary>
		private string directoryPath = "";

		public MoveIndexForm(string currentFolder)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			currentPath = (currentFolder == null) ? "" : currentFolder;
			currentText.Text = currentPath;
			okButton.Click += new EventHandler(okButton_Click);
			browseButton.Click += new EventHandler(browseButton_Click);
		}

		/// <summary>
		/// The folder chosen for the index, or "" when none was chosen.
		/// </summary>
		public string DirectoryPath
		{
			get
			{
				return directoryPath;
			}
		}

		private void browseButton_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = "Select the folder to move the index to.";
			dlg.ShowNewFolderButton = true;
			// The browser starts at the typed folder only when that folder exists.
			if (newText.Text.Trim() != "" && Directory.Exists(newText.Text.Trim()))
			{
				dlg.SelectedPath = newText.Text.Trim();
			}
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				newText.Text = dlg.SelectedPath;
			}
			// The dialog is disposed whether or not a folder was picked.
			dlg.Dispose();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			string path = newText.Text.Trim();

			if (path == "")
			{
				MessageBox.Show(this, "Enter or browse to the folder that the index is to be moved to.", Text);
				return;
			}

			try
			{
				// GetFullPath resolves a relative name against the process's current directory and
				// throws for a malformed one; the catch shows the reason and keeps the dialog
				// open.
				path = Path.GetFullPath(path);
			}
			catch (Exception err)
			{
				MessageBox.Show(this, "The folder name is not valid: " + err.Message, Text);
				return;
			}
			// Trailing separators are dropped, because the mover appends its own before each
			// file name.
			while (path.Length > 1 && (path.EndsWith("\\") || path.EndsWith("/")) && !path.EndsWith(":\\"))
			{
				// For example, C:\Index\\ becomes C:\Index, while C:\ stays as it is because it
				// ends in ":\".
				path = path.Substring(0, path.Length - 1);
			}

			// Compared as full paths and without regard to case, so a different spelling of the
			// current folder is still refused.
			if (SameFolder(path, currentPath))
			{
				MessageBox.Show(this, "The index is already in this folder.  Choose a different folder.", Text);
				return;
			}

			if (!Directory.Exists(path))
			{
				// Answering No returns to the dialog without creating anything.
				if (MessageBox.Show(this, "The folder " + path + " does not exist.  Do you want to create it?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					return;
				}
				try
				{
					Directory.CreateDirectory(path);
				}
				catch (Exception err)
				{
					MessageBox.Show(this, "The folder could not be created: " + err.Message, Text);
					return;
				}
			}

			// Files of an index already in the target would collide with the ones being moved.
			if (File.Exists(Path.Combine(path, Constants.EFS_FILENAME)) || File.Exists(Path.Combine(path, "primary.il")))
			{
				MessageBox.Show(this, "The folder " + path + " already holds an index.  Choose a different folder.", Text);
				return;
			}

			directoryPath = path;
			// okButton has no DialogResult of its own, so every failed check above keeps the form
			// open; the form closes with OK only here.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Compares full paths with the trailing separators trimmed and without regard to case, so
		/// C:\Index\ and c:\index match. A path that GetFullPath rejects, including an empty
		/// current folder, counts as different.
		/// </summary>
		private static bool SameFolder(string a, string b)
		{
			try
			{
				a = Path.GetFullPath(a).TrimEnd('\\', '/');
				b = Path.GetFullPath(b).TrimEnd('\\', '/');
			}
			catch
			{
				return false;
			}
			return string.Compare(a, b, true) == 0;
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
			this.currentLabel = new System.Windows.Forms.Label();
			this.currentText = new System.Windows.Forms.TextBox();
			this.newLabel = new System.Windows.Forms.Label();
			this.newText = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.noteLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// currentLabel
			// 
			this.currentLabel.Location = new System.Drawing.Point(16, 16);
			this.currentLabel.Name = "currentLabel";
			this.currentLabel.Size = new System.Drawing.Size(420, 18);
			this.currentLabel.TabIndex = 0;
			this.currentLabel.Text = "The index is now in this folder:";
			// 
			// currentText
			// 
			this.currentText.BackColor = System.Drawing.SystemColors.Control;
			this.currentText.Location = new System.Drawing.Point(16, 36);
			this.currentText.Name = "currentText";
			this.currentText.ReadOnly = true;
			this.currentText.Size = new System.Drawing.Size(420, 22);
			this.currentText.TabIndex = 1;
			this.currentText.TabStop = false;
			this.currentText.Text = "";
			// 
			// newLabel
			// 
			this.newLabel.Location = new System.Drawing.Point(16, 72);
			this.newLabel.Name = "newLabel";
			this.newLabel.Size = new System.Drawing.Size(420, 18);
			this.newLabel.TabIndex = 2;
			this.newLabel.Text = "&Move the index to this folder:";
			// 
			// newText
			// 
			this.newText.Location = new System.Drawing.Point(16, 92);
			this.newText.Name = "newText";
			this.newText.Size = new System.Drawing.Size(324, 22);
			this.newText.TabIndex = 3;
			this.newText.Text = "";
			// 
			// browseButton
			// 
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.browseButton.Location = new System.Drawing.Point(346, 90);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(90, 26);
			this.browseButton.TabIndex = 4;
			this.browseButton.Text = "&Browse...";
			// 
			// noteLabel
			// 
			this.noteLabel.Location = new System.Drawing.Point(16, 126);
			this.noteLabel.Name = "noteLabel";
			this.noteLabel.Size = new System.Drawing.Size(420, 48);
			this.noteLabel.TabIndex = 5;
			this.noteLabel.Text = "Indexing stops while the index and its settings are moved.  Searching is not possible until the move is over.";
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(250, 184);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 6;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(346, 184);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			// 
			// MoveIndexForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(452, 226);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.okButton,
				this.noteLabel,
				this.browseButton,
				this.newText,
				this.newLabel,
				this.currentText,
				this.currentLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MoveIndexForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Move Index";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
