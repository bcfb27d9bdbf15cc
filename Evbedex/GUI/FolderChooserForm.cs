using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Chooser for the folders to index, on a tri-state folder tree. Folders are read when a
	/// branch is first opened. Without a folder list the user's documents folder is ticked (first
	/// run); otherwise the given folders are. A stored folder that cannot be found is kept as a
	/// ticked entry at the top of the tree. GetSelectedDirectories gives the topmost ticked
	/// folders; a folder with unticked parts below it is given as its ticked sub-folders instead,
	/// because the folder list can only name folders to index with everything below them.
	/// </summary>
	public class FolderChooserForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label promptLabel;
		private System.Windows.Forms.Panel treePanel;
		private System.Windows.Forms.TreeViewFH folderTree;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// Images come in threes (OFF, ON, HALF); folders use the first three.
		private const int FOLDER_IMAGE = 0;

		// The first ticked folder, scrolled to when the form is shown.
		private TreeNode firstIncluded = null;

		public FolderChooserForm(string msg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			promptLabel.Text = msg;
			FillTree(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.Personal) });
		}

		public FolderChooserForm(string msg, string[] dirs)
		{
			InitializeComponent();

			promptLabel.Text = msg;
			FillTree((dirs == null) ? new string[0] : dirs);
		}

		/// <summary>
		/// The folders to index, as full paths.
		/// </summary>
		public ArrayList GetSelectedDirectories()
		{
			ArrayList dirs = new ArrayList();

			foreach (TreeNode n in folderTree.nodesIncluded)
			{
				AddSelected(n, dirs);
			}
			return dirs;
		}

		private void AddSelected(TreeNode n, ArrayList dirs)
		{
			string path = n.Tag as string;

			if (path == null || GetState(n) != TreeImage.ON)
			{
				return;
			}
			if (!HasUntickedBelow(n))
			{
				if (!dirs.Contains(path))
				{
					dirs.Add(path);
				}
				return;
			}
			// Unticked parts below: only the ticked sub-folders are given. Partly ticked ones hold
			// their own topmost ticked folders, which are in the included list themselves.
			foreach (TreeNode child in n.Nodes)
			{
				AddSelected(child, dirs);
			}
		}

		private bool HasUntickedBelow(TreeNode n)
		{
			foreach (TreeNode child in n.Nodes)
			{
				if (child.Tag == null)
				{
					continue;
				}
				if (GetState(child) != TreeImage.ON || HasUntickedBelow(child))
				{
					return true;
				}
			}
			return false;
		}

		private static TreeImage GetState(TreeNode n)
		{
			return (TreeImage)(n.SelectedImageIndex % 3);
		}

		private static void SetState(TreeNode n, TreeImage state)
		{
			n.ImageIndex = FOLDER_IMAGE + (int)state;
			n.SelectedImageIndex = FOLDER_IMAGE + (int)state;
		}

		/// <summary>
		/// Builds the top of the tree, opens it down to each given folder and ticks them.
		/// </summary>
		private void FillTree(string[] dirs)
		{
			ArrayList included = new ArrayList();
			ArrayList paths = new ArrayList();

			folderTree.BeginUpdate();
			foreach (string root in GetRoots())
			{
				folderTree.Nodes.Add(MakeNode(root, root));
			}

			foreach (string dir in dirs)
			{
				string path = NormalPath(dir);
				if (path != "" && !paths.Contains(path))
				{
					paths.Add(path);
				}
			}
			// Shorter paths first, so a folder that lies inside another given one is left out: it
			// is already ticked with its parent.
			paths.Sort();
			foreach (string path in paths)
			{
				TreeNode n = FindNode(path);
				bool inside = false;

				if (n == null)
				{
					// Kept as it was stored, so that it is given back unchanged.
					n = MakeNode(path, path);
					folderTree.Nodes.Insert(0, n);
				}
				for (TreeNode p = n; p != null; p = p.Parent)
				{
					if (included.Contains(p))
					{
						inside = true;
					}
				}
				if (!inside)
				{
					included.Add(n);
				}
			}

			folderTree.Init(included, new ArrayList());
			folderTree.EndUpdate();
			// Each ticked folder is shown with its branch open, the first one scrolled to.
			foreach (TreeNode n in included)
			{
				n.EnsureVisible();
			}
			if (included.Count > 0)
			{
				firstIncluded = (TreeNode)included[0];
			}
		}

		private void FolderChooserForm_Shown(object sender, EventArgs e)
		{
			if (firstIncluded != null)
			{
				firstIncluded.EnsureVisible();
			}
		}

		private static string[] GetRoots()
		{
			if (Path.DirectorySeparatorChar == '/')
			{
				return new string[] { "/" };
			}
			try
			{
				return Directory.GetLogicalDrives();
			}
			catch
			{
				return new string[0];
			}
		}

		/// <summary>
		/// A full path with this system's separators and no trailing separator (roots keep
		/// theirs).
		/// </summary>
		private static string NormalPath(string dir)
		{
			if (dir == null)
			{
				return "";
			}
			string path = dir.Trim();
			if (path == "")
			{
				return "";
			}
			string native = path;
			if (Path.DirectorySeparatorChar == '/')
			{
				native = native.Replace('\\', '/');
			}
			// A path that is not rooted here (such as a drive letter on a system without drives)
			// is left as it is.
			try
			{
				if (!Path.IsPathRooted(native))
				{
					return path;
				}
				native = Path.GetFullPath(native);
				string root = Path.GetPathRoot(native);
				while (native.Length > root.Length && (native.EndsWith("/") || native.EndsWith("\\")))
				{
					native = native.Substring(0, native.Length - 1);
				}
			}
			catch
			{
				return path;
			}
			return native;
		}

		/// <summary>
		/// Finds the node of a folder, reading the branches on the way. Null if the folder is not
		/// under one of the roots or does not exist.
		/// </summary>
		private TreeNode FindNode(string path)
		{
			string root;
			try
			{
				root = Path.GetPathRoot(path);
			}
			catch
			{
				return null;
			}
			if (root == null || root == "")
			{
				return null;
			}

			TreeNode n = null;
			foreach (TreeNode r in folderTree.Nodes)
			{
				if (r.Tag is string && string.Compare((string)r.Tag, root, Path.DirectorySeparatorChar != '/') == 0)
				{
					n = r;
					break;
				}
			}
			if (n == null)
			{
				return null;
			}

			string rest = path.Substring(root.Length);
			foreach (string name in rest.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
			{
				if (name == "")
				{
					continue;
				}
				LoadChildren(n);
				TreeNode child = FindChild(n, name);
				if (child == null)
				{
					// Folders left out of the listing (hidden ones) are added when a stored
					// folder lies in them.
					string childPath = Path.Combine((string)n.Tag, name);
					if (!Directory.Exists(childPath))
					{
						return null;
					}
					child = MakeNode(name, childPath);
					SetState(child, InheritedState(n));
					n.Nodes.Add(child);
				}
				n = child;
			}
			return n;
		}

		private static TreeNode FindChild(TreeNode n, string name)
		{
			foreach (TreeNode child in n.Nodes)
			{
				if (child.Tag != null && child.Text == name)
				{
					return child;
				}
			}
			foreach (TreeNode child in n.Nodes)
			{
				if (child.Tag != null && string.Compare(child.Text, name, true) == 0)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// A node for a folder. It gets a blank child when the folder may have sub-folders, so it
		/// can be opened; the real ones are read then.
		/// </summary>
		private static TreeNode MakeNode(string text, string path)
		{
			TreeNode n = new TreeNode(text);
			n.Tag = path;
			SetState(n, TreeImage.OFF);
			if (HasSubFolders(path))
			{
				TreeNode blank = new TreeNode("");
				SetState(blank, TreeImage.OFF);
				n.Nodes.Add(blank);
			}
			return n;
		}

		private static bool HasSubFolders(string path)
		{
			try
			{
				IEnumerator e = Directory.EnumerateDirectories(path).GetEnumerator();
				return e.MoveNext();
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Sub-folders read later take the tick of a fully ticked parent.
		/// </summary>
		private static TreeImage InheritedState(TreeNode parent)
		{
			return (GetState(parent) == TreeImage.ON) ? TreeImage.ON : TreeImage.OFF;
		}

		/// <summary>
		/// Replaces the blank child of a node with its sub-folders.
		/// </summary>
		private void LoadChildren(TreeNode n)
		{
			if (n.Nodes.Count != 1 || n.Nodes[0].Tag != null)
			{
				return;
			}
			n.Nodes.Clear();

			string path = (string)n.Tag;
			string[] subs;
			try
			{
				subs = Directory.GetDirectories(path);
			}
			catch
			{
				return;
			}
			Array.Sort(subs, new CaseInsensitiveComparer());

			TreeImage state = InheritedState(n);
			foreach (string sub in subs)
			{
				try
				{
					DirectoryInfo di = new DirectoryInfo(sub);
					if ((di.Attributes & FileAttributes.Hidden) != 0)
					{
						continue;
					}
					TreeNode child = MakeNode(di.Name, di.FullName);
					SetState(child, state);
					foreach (TreeNode blank in child.Nodes)
					{
						SetState(blank, state);
					}
					n.Nodes.Add(child);
				}
				catch
				{
				}
			}
		}

		private void folderTree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node.Tag == null)
			{
				return;
			}
			Cursor = Cursors.WaitCursor;
			folderTree.BeginUpdate();
			LoadChildren(e.Node);
			folderTree.EndUpdate();
			Cursor = Cursors.Default;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// An empty list reads as "not chosen yet" at the next start and stops indexing.
			if (GetSelectedDirectories().Count == 0)
			{
				MessageBox.Show(this, "Select at least one folder to search.", Text);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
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
			this.promptLabel = new System.Windows.Forms.Label();
			this.treePanel = new System.Windows.Forms.Panel();
			this.folderTree = new System.Windows.Forms.TreeViewFH();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.treePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// promptLabel
			// 
			this.promptLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			this.promptLabel.Location = new System.Drawing.Point(16, 12);
			this.promptLabel.Name = "promptLabel";
			this.promptLabel.Size = new System.Drawing.Size(432, 48);
			this.promptLabel.TabIndex = 0;
			this.promptLabel.Text = "";
			// 
			// treePanel
			// 
			this.treePanel.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			this.treePanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.treePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.folderTree});
			this.treePanel.Location = new System.Drawing.Point(16, 64);
			this.treePanel.Name = "treePanel";
			this.treePanel.Size = new System.Drawing.Size(432, 300);
			this.treePanel.TabIndex = 1;
			// 
			// folderTree
			// 
			this.folderTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.folderTree.Name = "folderTree";
			this.folderTree.TabIndex = 0;
			this.folderTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderTree_BeforeExpand);
			// 
			// okButton
			// 
			this.okButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(262, 376);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(358, 376);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// FolderChooserForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(464, 416);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.okButton,
				this.treePanel,
				this.promptLabel});
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(360, 300);
			this.Name = "FolderChooserForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select Folders";
			this.Shown += new System.EventHandler(this.FolderChooserForm_Shown);
			this.treePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
