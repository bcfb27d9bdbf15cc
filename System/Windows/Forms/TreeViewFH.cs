using System;
using System.Collections;
using System.Windows.Forms;

namespace System.Windows.Forms {

	/// <summary>
	/// This class extends the Component TreeView.<br>
	/// The TreeView displays images and
	/// when clicking a image, the image changes and displays the next image within
	/// its current image set.
	/// </summary>
	public class TreeViewFH : TreeView
    {
        private ImageList imageList1;
		private System.ComponentModel.IContainer components;

		public System.Collections.ArrayList nodesIncluded = new System.Collections.ArrayList();
        public System.Collections.ArrayList nodesExcluded = new System.Collections.ArrayList();


		public TreeViewFH()
        {
			InitializeComponent();
		}

		/// <summary>
		/// must be called after Nodes are loaded
		/// includes all
		/// </summary>
		public void Init()
        {
			Init(new ArrayList(), new ArrayList());
                  
		}

		/// <summary>
		/// must be called after Nodes are loaded
		/// </summary>
		public void Init(ArrayList included, ArrayList excluded) {
			// deselect all
            foreach (TreeNode treeNode in this.Nodes)
            {
				selectBelow(treeNode, TreeImage.OFF, new ArrayList()); 
			}
			foreach (TreeNode treeNode in included)
            {
				selectBelow(treeNode, TreeImage.OFF, new ArrayList());
			}
			foreach (TreeNode treeNode in excluded)
            {
				selectBelow(treeNode, TreeImage.OFF, new ArrayList());
			}

			// now select
			foreach (TreeNode treeNode in included)
			{
				// Each included node is toggled from OFF to ON, ticking its sub-tree while leaving
				// the nodes in excluded unticked.
				Toggle(treeNode, excluded);
			}
		}

		/// 
		/// Clean up any resources being used.
		/// 
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Designer generated Code
        /// 
		/// This method is required for the VS.NET designer.
		/// Do not modify it using the code editor.
		/// 
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager (typeof (TreeViewFH));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(32, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// TreeView1
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ImageIndex = 0;
			this.ImageList = imageList1;
			this.PathSeparator = ":";
			this.SelectedImageIndex = 0;
			this.Click += new System.EventHandler(TreeViewFH_Click);
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewFH_AfterSelect);
		}
		#endregion

		/// <summary>
		/// the checkboxes for all child-nodes of the clicked node are changed too 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TreeViewFH_Click(object sender, EventArgs e) {
			System.Drawing.Point pMouse = Control.MousePosition;
			System.Drawing.Point pClient = this.PointToClient(pMouse);
			TreeNode tn = this.GetNodeAt(pClient);
			if (tn == null) return;
   			System.Drawing.Rectangle b = tn.Bounds;
			int l = b.Left;

            // let image not change on click
			// icon-change
			tn.SelectedImageIndex = tn.ImageIndex;

			// The tick image sits left of the text bounds, between 34 and 18 pixels before the
			// label, which follows from the 32-pixel-wide images; clicks elsewhere on the node
			// only select it.
			if (pClient.X >= l-34 && pClient.X <= l-18) {
				// click Checkbox
				Toggle(tn);
			}
		}

		public void Toggle(TreeNode n) {
			Toggle(n, new ArrayList());
		}
		private void Toggle(TreeNode n, ArrayList exclude) {
			TreeImage image;
			TreeNode parent = n.Parent;
			if (getImage(n) == TreeImage.OFF) {
				image = TreeImage.ON;
				nodesExcluded.Remove(n);
				// A node is recorded as included only when its parent is not already fully ticked,
				// so only the topmost ticked node of a branch is listed.
				if (parent == null || getImage(parent) != TreeImage.ON) nodesIncluded.Add(n);
			} else {
				image = TreeImage.OFF;
				nodesIncluded.Remove(n);
                if (parent == null || getImage(parent) == TreeImage.ON)
                {
                    // An unticked node is recorded as excluded only when its parent is ON, meaning
                    // it is a gap inside a ticked branch; root nodes are never recorded.
                    if (n.Parent != null) nodesExcluded.Add(n);
                }
			}
            selectBelow(n, image, exclude);
            // set parents
			while (parent != null) {
				
				if (getImage(parent) == TreeImage.OFF) {
					setImage(parent, TreeImage.HALF);
				} else if (getImage(parent) == TreeImage.HALF) {
					// A partly ticked parent turns OFF only when no node at or below it is still
					// ON.
					if (!anyTickedBelow(parent)) {
						setImage(parent, TreeImage.OFF);
					}
				} else {
					// parent is ON
				}
				parent = parent.Parent;
			}		
		}

		private void setImage(TreeNode n, TreeImage image) {
			// Images come in groups of three (OFF, ON, HALF); rounding down to a multiple of 3
			// keeps the node's icon set and swaps only the state, e.g. index 7 with HALF gives 6 +
			// 2 = 8.
			int index = n.SelectedImageIndex / 3 * 3;
			index += (int)image;
			{
				n.SelectedImageIndex = index;
				n.ImageIndex = index;
			}
		}
		private TreeImage getImage(TreeNode n) {
			// The remainder within the three-image group is the tick state, so the enum values
			// must stay 0, 1, 2 and in the same order as the images.
			return (TreeImage)(n.SelectedImageIndex % 3);
		}

		/// <param name="exclude">TreeNodes, which are not affected</param>
		private void selectBelow(TreeNode n, TreeImage state, ArrayList exclude) {
			setImage(n, state);
			if (n.Nodes == null)
				return;
			foreach (TreeNode nChild in n.Nodes) {
				bool skip = false;
				foreach (TreeNode nExclude in exclude) {
					if (nExclude.Equals(nChild)) {
						// Skipped children are recorded as excluded and their own sub-trees are
						// not visited.
						nodesExcluded.Add(nChild);
						skip = true;
						break;
					}
				}
				if (skip) {
					continue;
				}
				// this child was not excluded
				setImage(nChild, state);
				nodesExcluded.Remove(nChild);
				nodesIncluded.Remove(nChild);
				selectBelow(nChild, state, exclude);
			}
		}

		private bool anyTickedBelow(TreeNode n) {
			if (getImage(n) == TreeImage.ON) return true;
			if (n.Nodes == null) return false;
			foreach (TreeNode child in n.Nodes) {
				if (anyTickedBelow(child)) return true;
			}
			return false;
		}

		private void TreeViewFH_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
		}
	}

	
	public enum TreeImage { 
		OFF = 0,
		ON = 1,
		HALF = 2
	};
	
	    
}
