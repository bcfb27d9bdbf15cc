/*
 * Lets the user pick one indexed folder and edit which named collections it belongs to. Each add
 * or remove is written straight into the Collections object given to the constructor. The
 * constructor fills the folder list from MemberSet once, attaches the handlers, and then selects
 * the first folder, which fills the right-hand list through ShowCollections. ShowCollections
 * rebuilds that list from CollectionsOf for the selected folder, and every edit ends by calling
 * it. UpdateButtons enables Add and Remove only when a click on them would do something.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Editor of the collections the indexed folders belong to. The changes are made on the
	/// Collections object given to it, as they are made.
	/// </summary>
	public class CollectionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label membersLabel;
		private System.Windows.Forms.ListBox membersList;
		private System.Windows.Forms.Label collectionsLabel;
		private System.Windows.Forms.ListBox collectionsList;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button closeButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Every add and remove is made on this object at once; the form has no cancel step that
		/// undoes them.
		/// </summary>
		private Collections collections;

		public CollectionsForm(Collections cols)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			collections = cols;
			foreach (string member in collections.MemberSet)
			{
				membersList.Items.Add(member);
			}
			// The handlers are attached before the first selection below, so selecting index 0
			// already fills the collections list through ShowCollections.
			membersList.SelectedIndexChanged += new EventHandler(membersList_SelectedIndexChanged);
			collectionsList.SelectedIndexChanged += new EventHandler(collectionsList_SelectedIndexChanged);
			nameText.TextChanged += new EventHandler(nameText_TextChanged);
			addButton.Click += new EventHandler(addButton_Click);
			removeButton.Click += new EventHandler(removeButton_Click);
			if (membersList.Items.Count > 0)
			{
				membersList.SelectedIndex = 0;
			}
			// With no folders no selection event fires, so the buttons are set here and both stay
			// disabled.
			UpdateButtons();
		}

		/// <summary>
		/// Null while no folder is selected.
		/// </summary>
		private string SelectedMember
		{
			get
			{
				return membersList.SelectedItem as string;
			}
		}

		private void ShowCollections()
		{
			// The list is cleared even when no folder is selected, so it never shows the
			// collections of a folder that is no longer selected.
			collectionsList.Items.Clear();
			if (SelectedMember != null)
			{
				foreach (string collection in collections.CollectionsOf(SelectedMember))
				{
					collectionsList.Items.Add(collection);
				}
			}
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			// A name of only spaces counts as empty, in the same way as the trim in
			// addButton_Click.
			addButton.Enabled = SelectedMember != null && nameText.Text.Trim() != "";
			removeButton.Enabled = SelectedMember != null && collectionsList.SelectedItem != null;
		}

		private void membersList_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowCollections();
		}

		private void collectionsList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void nameText_TextChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			string name = nameText.Text.Trim();

			// Repeats the UpdateButtons conditions, so a click never adds a blank name or adds
			// without a folder.
			if (SelectedMember == null || name == "")
			{
				return;
			}
			collections.Add(name, SelectedMember);
			// Clearing the name raises TextChanged, which disables Add until a new name is typed.
			nameText.Text = "";
			// The list is rebuilt, so the new collection shows in its sorted place.
			ShowCollections();
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			string collection = collectionsList.SelectedItem as string;

			if (SelectedMember == null || collection == null)
			{
				return;
			}
			collections.Remove(collection, SelectedMember);
			// The rebuilt list has no selection, so Remove is disabled again.
			ShowCollections();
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
			this.membersLabel = new System.Windows.Forms.Label();
			this.membersList = new System.Windows.Forms.ListBox();
			this.collectionsLabel = new System.Windows.Forms.Label();
			this.collectionsList = new System.Windows.Forms.ListBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.addButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// membersLabel
			// 
			this.membersLabel.Location = new System.Drawing.Point(16, 12);
			this.membersLabel.Name = "membersLabel";
			this.membersLabel.Size = new System.Drawing.Size(260, 18);
			this.membersLabel.TabIndex = 0;
			this.membersLabel.Text = "&Folders:";
			// 
			// membersList
			// 
			this.membersList.HorizontalScrollbar = true;
			this.membersList.IntegralHeight = false;
			this.membersList.Location = new System.Drawing.Point(16, 32);
			this.membersList.Name = "membersList";
			this.membersList.Size = new System.Drawing.Size(260, 220);
			this.membersList.TabIndex = 1;
			// 
			// collectionsLabel
			// 
			this.collectionsLabel.Location = new System.Drawing.Point(292, 12);
			this.collectionsLabel.Name = "collectionsLabel";
			this.collectionsLabel.Size = new System.Drawing.Size(200, 18);
			this.collectionsLabel.TabIndex = 2;
			this.collectionsLabel.Text = "&Collections of this folder:";
			// 
			// collectionsList
			// 
			this.collectionsList.IntegralHeight = false;
			this.collectionsList.Location = new System.Drawing.Point(292, 32);
			this.collectionsList.Name = "collectionsList";
			this.collectionsList.Size = new System.Drawing.Size(200, 120);
			this.collectionsList.Sorted = true;
			this.collectionsList.TabIndex = 3;
			// 
			// removeButton
			// 
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.removeButton.Location = new System.Drawing.Point(292, 158);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(200, 26);
			this.removeButton.TabIndex = 4;
			this.removeButton.Text = "&Remove from this collection";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(292, 196);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(200, 18);
			this.nameLabel.TabIndex = 5;
			this.nameLabel.Text = "Collection &name:";
			// 
			// nameText
			// 
			this.nameText.Location = new System.Drawing.Point(292, 216);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(200, 22);
			this.nameText.TabIndex = 6;
			this.nameText.Text = "";
			// 
			// addButton
			// 
			this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.addButton.Location = new System.Drawing.Point(292, 242);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(200, 26);
			this.addButton.TabIndex = 7;
			this.addButton.Text = "&Add to this collection";
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.closeButton.Location = new System.Drawing.Point(402, 284);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(90, 28);
			this.closeButton.TabIndex = 8;
			this.closeButton.Text = "Close";
			// 
			// CollectionsForm
			// 
			this.AcceptButton = this.addButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(508, 326);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.closeButton,
				this.addButton,
				this.nameText,
				this.nameLabel,
				this.removeButton,
				this.collectionsList,
				this.collectionsLabel,
				this.membersList,
				this.membersLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CollectionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Collections";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
