/*
 * A strip of flat buttons, a find box and two check boxes that is laid over the navigation row
 * under an extract. Each button carries a LinkType in its Tag, and every click goes through
 * OnButton_Click to Fire. Fire raises ButtonClick with that type and the current find-box text, so
 * listeners handle one event for all commands. The check boxes first store their state in
 * UserPrefs.tabs and then fire NavRedraw. EnableLarge and DisableLarge rescale the whole strip
 * from the font, bounds and height captured at the end of the constructor, so switching back and
 * forth never builds up rounding.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evbedex.GUI.GUI_Elements
{
	/// <summary>
	/// The toolbar that moves through a result's extract. It is laid over the row of navigation
	/// links under an extract; each button reports the link type of the command it stands for,
	/// with the text of the find box.
	/// </summary>
	public class NavButtonBar : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Factor for the font, every control's bounds and the bar height in large mode. For
		/// example, the 28x16 next button at X 30 becomes 35x20 at X 37, because 37.5 is truncated.
		/// </summary>
		private const float LARGE_SCALE = 1.25f;

		/// <summary>
		/// Raised for every command with its link type and the find-box text.
		/// </summary>
		public event NavButtonClickEventHandler ButtonClick;

		private System.Windows.Forms.Button prevButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Button leftButton;
		private System.Windows.Forms.Button rightButton;
		private System.Windows.Forms.Button beginButton;
		private System.Windows.Forms.Button endButton;
		private System.Windows.Forms.Button lessButton;
		private System.Windows.Forms.Button moreButton;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.Button findPrevButton;
		private System.Windows.Forms.Button findNextButton;
		public System.Windows.Forms.CheckBox fixedFontCheckBox;
		public System.Windows.Forms.CheckBox preserveNewlinesCheckBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The font after InitializeComponent; DisableLarge puts it back.
		/// </summary>
		private Font normalFont;
		/// <summary>
		/// Created on the first EnableLarge and reused after that; disposed with the control.
		/// </summary>
		private Font largeFont;
		/// <summary>
		/// Designer bounds of each child, indexed like Controls, so SetSize relies on the children
		/// keeping the same order and count.
		/// </summary>
		private Rectangle[] normalBounds;
		private int normalHeight;
		/// <summary>
		/// True while scaled; makes repeated EnableLarge or DisableLarge calls do nothing.
		/// </summary>
		private bool large;

		public NavButtonBar(ToolTip toolTip)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// OnButton_Click casts the Tag back to LinkType, so every button wired to that handler
			// needs a Tag set here or the cast throws.
			prevButton.Tag = LinkType.NavPrev;
			nextButton.Tag = LinkType.NavNext;
			leftButton.Tag = LinkType.NavLeft;
			rightButton.Tag = LinkType.NavRight;
			beginButton.Tag = LinkType.NavBegin;
			endButton.Tag = LinkType.NavEnd;
			lessButton.Tag = LinkType.NavLess;
			moreButton.Tag = LinkType.NavMore;
			findPrevButton.Tag = LinkType.NavPrevSearch;
			findNextButton.Tag = LinkType.NavNextSearch;

			toolTip.SetToolTip(prevButton, "Previous match of the search terms");
			toolTip.SetToolTip(nextButton, "Next match of the search terms");
			toolTip.SetToolTip(leftButton, "Move the extract back");
			toolTip.SetToolTip(rightButton, "Move the extract forward");
			toolTip.SetToolTip(beginButton, "Go to the beginning of the file");
			toolTip.SetToolTip(endButton, "Go to the end of the file");
			toolTip.SetToolTip(lessButton, "Show a shorter extract");
			toolTip.SetToolTip(moreButton, "Show a longer extract");
			toolTip.SetToolTip(searchTextBox, "Words to find in this file");
			toolTip.SetToolTip(findPrevButton, "Find the words before this extract");
			toolTip.SetToolTip(findNextButton, "Find the words after this extract");
			toolTip.SetToolTip(fixedFontCheckBox, "Show the extract in a fixed width font");
			toolTip.SetToolTip(preserveNewlinesCheckBox, "Keep the line breaks of the file in the extract");

			// Large mode scales these, so switching back restores them exactly.
			normalFont = Font;
			normalHeight = Height;
			// One slot per child control, in the same order as Controls.
			normalBounds = new Rectangle[Controls.Count];
			for (int i = 0; i < Controls.Count; i++)
				normalBounds[i] = Controls[i].Bounds;
		}

		/// <summary>
		/// Empties the find box.
		/// </summary>
		public void ClearSearchText()
		{
			// Nothing is fired here; the next command sends the empty text.
			searchTextBox.Text = "";
		}

		/// <summary>
		/// Larger buttons and text, for the larger result font.
		/// </summary>
		public void EnableLarge()
		{
			if (large)
				return;
			large = true;
			if (largeFont == null)
				largeFont = new Font(normalFont.FontFamily, normalFont.Size * LARGE_SCALE, normalFont.Style);
			SetSize(largeFont, LARGE_SCALE);
		}

		/// <summary>
		/// Back to the normal size.
		/// </summary>
		public void DisableLarge()
		{
			if (!large)
				return;
			large = false;
			// A scale of 1 gives back exactly the captured bounds and height, because multiplying
			// by 1 and truncating loses nothing.
			SetSize(normalFont, 1f);
		}

		/// <summary>
		/// Sets the font and then each child's bounds from normalBounds multiplied and truncated to
		/// int. Layout is suspended during the changes and not redone on resume, so the bounds stay
		/// as they are set.
		/// </summary>
		private void SetSize(Font font, float scale)
		{
			SuspendLayout();
			Font = font;
			for (int i = 0; i < normalBounds.Length; i++)
			{
				Rectangle r;

				r = normalBounds[i];
				Controls[i].Bounds = new Rectangle((int)(r.X * scale), (int)(r.Y * scale), (int)(r.Width * scale), (int)(r.Height * scale));
			}
			// The bar height grows with the children, so the larger buttons are not cut off.
			Height = (int)(normalHeight * scale);
			ResumeLayout(false);
		}

		private void OnButton_Click(object sender, EventArgs e)
		{
			// The sender is the clicked button, and the Tag set in the constructor picks the
			// command.
			Fire((LinkType)((Control)sender).Tag);
		}

		/// <summary>
		/// Enter in the find box finds the next match.
		/// </summary>
		private void OnSearchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Handled stops the text box from processing the Enter key any further.
				e.Handled = true;
				Fire(LinkType.NavNextSearch);
			}
		}

		/// <summary>
		/// A changed check box is kept with the search tab and the extract is drawn again with it.
		/// Click, not CheckedChanged, so setting Checked from the tab settings does not redraw.
		/// </summary>
		private void OnFixedFontCheckBox_Click(object sender, EventArgs e)
		{
			UserPrefs.tabs.SetFixedFontExtract(fixedFontCheckBox.Checked);
			Fire(LinkType.NavRedraw);
		}

		private void OnPreserveNewlinesCheckBox_Click(object sender, EventArgs e)
		{
			// Works in the same way as the fixed font box, for the line-break setting.
			UserPrefs.tabs.SetPreserveNewlinesExtract(preserveNewlinesCheckBox.Checked);
			Fire(LinkType.NavRedraw);
		}

		private void Fire(LinkType link)
		{
			// Nothing is sent when no listener is attached.
			if (ButtonClick != null)
				ButtonClick(link, searchTextBox.Text);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The large font is the only font this control creates, so it is disposed here;
				// normalFont is not disposed.
				if (largeFont != null)
				{
					largeFont.Dispose();
					largeFont = null;
				}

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
			this.prevButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.leftButton = new System.Windows.Forms.Button();
			this.rightButton = new System.Windows.Forms.Button();
			this.beginButton = new System.Windows.Forms.Button();
			this.endButton = new System.Windows.Forms.Button();
			this.lessButton = new System.Windows.Forms.Button();
			this.moreButton = new System.Windows.Forms.Button();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.findPrevButton = new System.Windows.Forms.Button();
			this.findNextButton = new System.Windows.Forms.Button();
			this.fixedFontCheckBox = new System.Windows.Forms.CheckBox();
			this.preserveNewlinesCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// prevButton
			// 
			this.prevButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.prevButton.Location = new System.Drawing.Point(0, 0);
			this.prevButton.Name = "prevButton";
			this.prevButton.Size = new System.Drawing.Size(28, 16);
			this.prevButton.TabIndex = 0;
			this.prevButton.TabStop = false;
			this.prevButton.Text = "<<";
			this.prevButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.nextButton.Location = new System.Drawing.Point(30, 0);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(28, 16);
			this.nextButton.TabIndex = 1;
			this.nextButton.TabStop = false;
			this.nextButton.Text = ">>";
			this.nextButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// leftButton
			// 
			this.leftButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.leftButton.Location = new System.Drawing.Point(64, 0);
			this.leftButton.Name = "leftButton";
			this.leftButton.Size = new System.Drawing.Size(24, 16);
			this.leftButton.TabIndex = 2;
			this.leftButton.TabStop = false;
			this.leftButton.Text = "<";
			this.leftButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// rightButton
			// 
			this.rightButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.rightButton.Location = new System.Drawing.Point(90, 0);
			this.rightButton.Name = "rightButton";
			this.rightButton.Size = new System.Drawing.Size(24, 16);
			this.rightButton.TabIndex = 3;
			this.rightButton.TabStop = false;
			this.rightButton.Text = ">";
			this.rightButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// beginButton
			// 
			this.beginButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.beginButton.Location = new System.Drawing.Point(120, 0);
			this.beginButton.Name = "beginButton";
			this.beginButton.Size = new System.Drawing.Size(28, 16);
			this.beginButton.TabIndex = 4;
			this.beginButton.TabStop = false;
			this.beginButton.Text = "|<";
			this.beginButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// endButton
			// 
			this.endButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.endButton.Location = new System.Drawing.Point(150, 0);
			this.endButton.Name = "endButton";
			this.endButton.Size = new System.Drawing.Size(28, 16);
			this.endButton.TabIndex = 5;
			this.endButton.TabStop = false;
			this.endButton.Text = ">|";
			this.endButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// lessButton
			// 
			this.lessButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lessButton.Location = new System.Drawing.Point(184, 0);
			this.lessButton.Name = "lessButton";
			this.lessButton.Size = new System.Drawing.Size(24, 16);
			this.lessButton.TabIndex = 6;
			this.lessButton.TabStop = false;
			this.lessButton.Text = "-";
			this.lessButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// moreButton
			// 
			this.moreButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.moreButton.Location = new System.Drawing.Point(210, 0);
			this.moreButton.Name = "moreButton";
			this.moreButton.Size = new System.Drawing.Size(24, 16);
			this.moreButton.TabIndex = 7;
			this.moreButton.TabStop = false;
			this.moreButton.Text = "+";
			this.moreButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// searchTextBox
			// 
			this.searchTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.searchTextBox.Location = new System.Drawing.Point(246, 0);
			this.searchTextBox.Name = "searchTextBox";
			this.searchTextBox.Size = new System.Drawing.Size(120, 16);
			this.searchTextBox.TabIndex = 8;
			this.searchTextBox.Text = "";
			this.searchTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnSearchTextBox_KeyDown);
			// 
			// findPrevButton
			// 
			this.findPrevButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.findPrevButton.Location = new System.Drawing.Point(370, 0);
			this.findPrevButton.Name = "findPrevButton";
			this.findPrevButton.Size = new System.Drawing.Size(48, 16);
			this.findPrevButton.TabIndex = 9;
			this.findPrevButton.TabStop = false;
			this.findPrevButton.Text = "< Find";
			this.findPrevButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// findNextButton
			// 
			this.findNextButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.findNextButton.Location = new System.Drawing.Point(420, 0);
			this.findNextButton.Name = "findNextButton";
			this.findNextButton.Size = new System.Drawing.Size(48, 16);
			this.findNextButton.TabIndex = 10;
			this.findNextButton.TabStop = false;
			this.findNextButton.Text = "Find >";
			this.findNextButton.Click += new System.EventHandler(this.OnButton_Click);
			// 
			// fixedFontCheckBox
			// 
			this.fixedFontCheckBox.Location = new System.Drawing.Point(480, 0);
			this.fixedFontCheckBox.Name = "fixedFontCheckBox";
			this.fixedFontCheckBox.Size = new System.Drawing.Size(84, 16);
			this.fixedFontCheckBox.TabIndex = 11;
			this.fixedFontCheckBox.TabStop = false;
			this.fixedFontCheckBox.Text = "Fixed font";
			this.fixedFontCheckBox.Click += new System.EventHandler(this.OnFixedFontCheckBox_Click);
			// 
			// preserveNewlinesCheckBox
			// 
			this.preserveNewlinesCheckBox.Location = new System.Drawing.Point(566, 0);
			this.preserveNewlinesCheckBox.Name = "preserveNewlinesCheckBox";
			this.preserveNewlinesCheckBox.Size = new System.Drawing.Size(116, 16);
			this.preserveNewlinesCheckBox.TabIndex = 12;
			this.preserveNewlinesCheckBox.TabStop = false;
			this.preserveNewlinesCheckBox.Text = "Keep line breaks";
			this.preserveNewlinesCheckBox.Click += new System.EventHandler(this.OnPreserveNewlinesCheckBox_Click);
			// 
			// NavButtonBar
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.prevButton,
				this.nextButton,
				this.leftButton,
				this.rightButton,
				this.beginButton,
				this.endButton,
				this.lessButton,
				this.moreButton,
				this.searchTextBox,
				this.findPrevButton,
				this.findNextButton,
				this.fixedFontCheckBox,
				this.preserveNewlinesCheckBox});
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6F);
			this.Name = "NavButtonBar";
			this.Size = new System.Drawing.Size(690, 16);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
