using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Evbedex.GUI
{
	/// <summary>
	/// Options > Outlook Options: turns the search of Outlook mail on or off and chooses the mail
	/// folders to index in a tree of Outlook's folders, where a ticked folder takes its subfolders
	/// with it unless they are unticked. OK writes the choice to UserPrefs.email.
	/// </summary>
	public class emailOptionsForm : Form
	{
		private CheckBox enabledCheckBox;
		private Label infoLabel;
		private TreeViewFH folderTree;
		private Button okButton;
		private Button cancelButton;
		private bool outlookOpened;

		public emailOptionsForm()
		{
			InitializeComponent();
			enabledCheckBox.Checked = UserPrefs.email.OutlookEnabled;
			LoadFolders();
			folderTree.Enabled = enabledCheckBox.Checked && outlookOpened;
		}

		private void InitializeComponent()
		{
			this.enabledCheckBox = new CheckBox();
			this.infoLabel = new Label();
			this.folderTree = new TreeViewFH();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			//
			// enabledCheckBox
			//
			this.enabledCheckBox.Location = new Point(12, 10);
			this.enabledCheckBox.Size = new Size(396, 22);
			this.enabledCheckBox.Text = "&Search Outlook e-mail and attachments";
			this.enabledCheckBox.CheckedChanged += new EventHandler(this.enabledCheckBox_CheckedChanged);
			//
			// infoLabel
			//
			this.infoLabel.Location = new Point(12, 36);
			this.infoLabel.Size = new Size(396, 34);
			this.infoLabel.Text = "Tick the Outlook folders to index.  A ticked folder includes its subfolders, except those you untick.";
			//
			// folderTree
			//
			this.folderTree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.folderTree.BorderStyle = BorderStyle.Fixed3D;
			this.folderTree.Location = new Point(12, 74);
			this.folderTree.Size = new Size(396, 300);
			//
			// okButton
			//
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.Location = new Point(252, 386);
			this.okButton.Size = new Size(75, 25);
			this.okButton.Text = "OK";
			this.okButton.Click += new EventHandler(this.okButton_Click);
			//
			// cancelButton
			//
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(333, 386);
			this.cancelButton.Size = new Size(75, 25);
			this.cancelButton.Text = "Cancel";
			//
			// emailOptionsForm
			//
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(420, 423);
			this.Controls.Add(this.enabledCheckBox);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.folderTree);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Outlook Options";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Fills the tree with Outlook's folders and ticks those chosen before. Without Outlook
		/// the tree stays empty and the chosen folders are kept as they are.
		/// </summary>
		private void LoadFolders()
		{
			OutlookMail om = new OutlookMail();
			try
			{
				outlookOpened = om.mailOpened;
				if (!outlookOpened)
				{
					infoLabel.Text = "Outlook is not running, so its folders cannot be shown.  Start Outlook and open these options again to choose folders.";
					return;
				}
				ArrayList include, exclude;
				folderTree.BeginUpdate();
				om.treefolders(folderTree.Nodes, out include, out exclude);
				folderTree.Init(include, exclude);
				foreach (TreeNode n in folderTree.Nodes)
				{
					n.Expand();
				}
				folderTree.EndUpdate();
			}
			finally
			{
				om.Close();
			}
		}

		private void enabledCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			folderTree.Enabled = enabledCheckBox.Checked && outlookOpened;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			UserPrefs.email.OutlookEnabled = enabledCheckBox.Checked;
			if (outlookOpened)
			{
				SaveFolders(folderTree.nodesIncluded, UserPrefs.email.includeFolders, true);
				SaveFolders(folderTree.nodesExcluded, UserPrefs.email.excludeFolders, false);
			}
			UserPrefs.email.WritePrefs();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Replaces a folder list of the prefs with the folders of the given tree nodes. A node holds
		/// the folder it shows (OutlookFolder), or for a folder chosen before and not in the tree the
		/// folder Outlook found for it (MAPIFolder) or nothing when Outlook has it no more, and then
		/// it is dropped.
		/// </summary>
		private static void SaveFolders(ArrayList nodes, ArrayList folders, bool include)
		{
			folders.Clear();
			foreach (TreeNode n in nodes)
			{
				FHemailPrefs.FHMailFolder f = new FHemailPrefs.FHMailFolder();
				if (n.Tag is OutlookFolder)
				{
					f.otheruid = ((OutlookFolder)n.Tag).EntryID;
					f.uid = ((OutlookFolder)n.Tag).StoreID;
				}
				else if (n.Tag is Outlook.MAPIFolder)
				{
					f.otheruid = ((Outlook.MAPIFolder)n.Tag).EntryID;
					f.uid = ((Outlook.MAPIFolder)n.Tag).StoreID;
				}
				else
				{
					continue;
				}
				bool listed = false;
				foreach (FHemailPrefs.FHMailFolder g in folders)
				{
					listed |= g.otheruid == f.otheruid && g.uid == f.uid;
				}
				if (listed || f.otheruid == null || f.otheruid.Length == 0)
				{
					continue;
				}
				f.include = include;
				f.level = n.Level;
				f.folderName = n.Text;
				folders.Add(f);
			}
		}
	}
}
