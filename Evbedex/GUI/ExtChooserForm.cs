using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Chooser for the file types to index, whether to look inside .zip files, and the IFilter
	/// options. Without arguments every type is ticked (first run); otherwise the stored
	/// extension list ticks its types, and extensions this form does not know are listed ticked
	/// so they are kept. GetExtensions gives the ticked extensions separated by spaces. The user's
	/// own text types (read as plain text) are edited here and stored at OK.
	/// </summary>
	public class ExtChooserForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label promptLabel;
		private System.Windows.Forms.CheckedListBox typesList;
		private System.Windows.Forms.Label textTypesLabel;
		private System.Windows.Forms.TextBox textTypesTextBox;
		private System.Windows.Forms.CheckBox zipCheckBox;
		private System.Windows.Forms.GroupBox iFilterGroup;
		private System.Windows.Forms.CheckBox iFilterFirstCheckBox;
		private System.Windows.Forms.CheckBox iFilterTheseCheckBox;
		private System.Windows.Forms.TextBox iFilterTheseTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// The types the indexer has its own filters for: extensions (space separated) and the
		// text shown for them. Text types also take in the user's own text extensions.
		private static readonly string[,] knownTypes = new string[,] {
			{ "txt", "Text files (.txt and your other text types)" },
			{ "htm html", "Web pages (.htm, .html)" },
			{ "mht", "Web archives (.mht)" },
			{ "pdf", "PDF documents (.pdf)" },
			{ "wpd", "Word processor documents (.wpd)" },
			{ "mp3", "MP3 audio tags (.mp3)" }
		};

		// The extensions of each entry of typesList, in list order.
		private ArrayList itemExtensions = new ArrayList();

		public ExtChooserForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			FillTypes(null);
			zipCheckBox.Checked = true;
			InitEvents();
		}

		public ExtChooserForm(string exts, bool zip)
		{
			InitializeComponent();

			FillTypes(SplitExtensions(exts));
			zipCheckBox.Checked = zip;
			InitEvents();
		}

		/// <summary>
		/// If an installed IFilter is tried before the built-in filters.
		/// </summary>
		public bool IFilterFirstChecked
		{
			get
			{
				return iFilterFirstCheckBox.Checked;
			}
			set
			{
				iFilterFirstCheckBox.Checked = value;
			}
		}

		/// <summary>
		/// If the extensions in IFilterTheseText are indexed through their IFilters.
		/// </summary>
		public bool IFilterTheseChecked
		{
			get
			{
				return iFilterTheseCheckBox.Checked;
			}
			set
			{
				iFilterTheseCheckBox.Checked = value;
				iFilterTheseTextBox.Enabled = value;
			}
		}

		/// <summary>
		/// Extensions to index through their IFilters, separated by commas or spaces. Never null.
		/// </summary>
		public string IFilterTheseText
		{
			get
			{
				return iFilterTheseTextBox.Text.Trim();
			}
			set
			{
				iFilterTheseTextBox.Text = (value == null) ? "" : value;
			}
		}

		/// <summary>
		/// If the members of .zip files are indexed.
		/// </summary>
		public bool zipChecked
		{
			get
			{
				return zipCheckBox.Checked;
			}
		}

		/// <summary>
		/// The ticked extensions, separated by single spaces.
		/// </summary>
		public string GetExtensions()
		{
			string s = "";

			for (int i = 0; i < typesList.Items.Count; i++)
			{
				if (typesList.GetItemChecked(i))
				{
					if (s.Length > 0)
					{
						s += " ";
					}
					s += (string)itemExtensions[i];
				}
			}
			return s;
		}

		/// <summary>
		/// Splits a stored list the way the indexer reads it: commas, dots and white space
		/// separate, case is ignored.
		/// </summary>
		private static ArrayList SplitExtensions(string exts)
		{
			ArrayList list = new ArrayList();

			if (exts == null)
			{
				return list;
			}
			foreach (string ext in Regex.Split(exts.ToLower(), "[,\\.\\s]+"))
			{
				if (ext != "" && !list.Contains(ext))
				{
					list.Add(ext);
				}
			}
			return list;
		}

		/// <summary>
		/// Lists the known types and, after them, any other stored extension. A null list ticks
		/// every known type.
		/// </summary>
		private void FillTypes(ArrayList selected)
		{
			ArrayList others = (selected == null) ? new ArrayList() : (ArrayList)selected.Clone();

			for (int i = 0; i < knownTypes.GetLength(0); i++)
			{
				string exts = knownTypes[i, 0];
				bool check = (selected == null);

				foreach (string ext in exts.Split(' '))
				{
					if (selected != null && selected.Contains(ext))
					{
						check = true;
					}
					others.Remove(ext);
				}
				itemExtensions.Add(exts);
				typesList.Items.Add(knownTypes[i, 1], check);
			}
			foreach (string ext in others)
			{
				itemExtensions.Add(ext);
				typesList.Items.Add("Other files (." + ext + ")", true);
			}
		}

		private void InitEvents()
		{
			textTypesTextBox.Text = UserPrefs.user.TextIncSpec;
			iFilterTheseTextBox.Enabled = iFilterTheseCheckBox.Checked;
			iFilterTheseCheckBox.CheckedChanged += new EventHandler(iFilterTheseCheckBox_CheckedChanged);
			okButton.Click += new EventHandler(okButton_Click);
		}

		private void iFilterTheseCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			iFilterTheseTextBox.Enabled = iFilterTheseCheckBox.Checked;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// An empty list reads as "not chosen yet" at the next start and stops indexing.
			if (GetExtensions() == "")
			{
				MessageBox.Show(this, "Select at least one type of file to search.", Text);
				return;
			}
			UserPrefs.user.TextIncSpec = textTypesTextBox.Text.Trim();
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
			this.typesList = new System.Windows.Forms.CheckedListBox();
			this.textTypesLabel = new System.Windows.Forms.Label();
			this.textTypesTextBox = new System.Windows.Forms.TextBox();
			this.zipCheckBox = new System.Windows.Forms.CheckBox();
			this.iFilterGroup = new System.Windows.Forms.GroupBox();
			this.iFilterFirstCheckBox = new System.Windows.Forms.CheckBox();
			this.iFilterTheseCheckBox = new System.Windows.Forms.CheckBox();
			this.iFilterTheseTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.iFilterGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// promptLabel
			// 
			this.promptLabel.Location = new System.Drawing.Point(16, 12);
			this.promptLabel.Name = "promptLabel";
			this.promptLabel.Size = new System.Drawing.Size(392, 36);
			this.promptLabel.TabIndex = 0;
			this.promptLabel.Text = "Select the types of files you wish to search by checking boxes in the list below.";
			// 
			// typesList
			// 
			this.typesList.CheckOnClick = true;
			this.typesList.IntegralHeight = false;
			this.typesList.Location = new System.Drawing.Point(16, 52);
			this.typesList.Name = "typesList";
			this.typesList.Size = new System.Drawing.Size(392, 118);
			this.typesList.TabIndex = 1;
			// 
			// textTypesLabel
			// 
			this.textTypesLabel.Location = new System.Drawing.Point(16, 180);
			this.textTypesLabel.Name = "textTypesLabel";
			this.textTypesLabel.Size = new System.Drawing.Size(130, 20);
			this.textTypesLabel.Text = "Te&xt types:";
			// 
			// textTypesTextBox
			// 
			this.textTypesTextBox.Location = new System.Drawing.Point(150, 177);
			this.textTypesTextBox.Name = "textTypesTextBox";
			this.textTypesTextBox.Size = new System.Drawing.Size(258, 22);
			this.textTypesTextBox.TabIndex = 1;
			// 
			// zipCheckBox
			// 
			this.zipCheckBox.Location = new System.Drawing.Point(16, 210);
			this.zipCheckBox.Name = "zipCheckBox";
			this.zipCheckBox.Size = new System.Drawing.Size(392, 22);
			this.zipCheckBox.TabIndex = 2;
			this.zipCheckBox.Text = "Also search these types inside &zip files (.zip)";
			// 
			// iFilterGroup
			// 
			this.iFilterGroup.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.iFilterTheseTextBox,
				this.iFilterTheseCheckBox,
				this.iFilterFirstCheckBox});
			this.iFilterGroup.Location = new System.Drawing.Point(16, 240);
			this.iFilterGroup.Name = "iFilterGroup";
			this.iFilterGroup.Size = new System.Drawing.Size(392, 110);
			this.iFilterGroup.TabIndex = 3;
			this.iFilterGroup.TabStop = false;
			this.iFilterGroup.Text = "Filters installed on this computer (IFilters)";
			// 
			// iFilterFirstCheckBox
			// 
			this.iFilterFirstCheckBox.Location = new System.Drawing.Point(12, 22);
			this.iFilterFirstCheckBox.Name = "iFilterFirstCheckBox";
			this.iFilterFirstCheckBox.Size = new System.Drawing.Size(370, 22);
			this.iFilterFirstCheckBox.TabIndex = 0;
			this.iFilterFirstCheckBox.Text = "&Try an installed filter first for the types above";
			// 
			// iFilterTheseCheckBox
			// 
			this.iFilterTheseCheckBox.Location = new System.Drawing.Point(12, 48);
			this.iFilterTheseCheckBox.Name = "iFilterTheseCheckBox";
			this.iFilterTheseCheckBox.Size = new System.Drawing.Size(370, 22);
			this.iFilterTheseCheckBox.TabIndex = 1;
			this.iFilterTheseCheckBox.Text = "&Search these extensions with their installed filters:";
			// 
			// iFilterTheseTextBox
			// 
			this.iFilterTheseTextBox.Location = new System.Drawing.Point(30, 74);
			this.iFilterTheseTextBox.Name = "iFilterTheseTextBox";
			this.iFilterTheseTextBox.Size = new System.Drawing.Size(350, 22);
			this.iFilterTheseTextBox.TabIndex = 2;
			this.iFilterTheseTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(222, 362);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(90, 28);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(318, 362);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// ExtChooserForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(424, 402);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.okButton,
				this.iFilterGroup,
				this.zipCheckBox,
				this.textTypesTextBox,
				this.textTypesLabel,
				this.typesList,
				this.promptLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExtChooserForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select File Types";
			this.iFilterGroup.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
