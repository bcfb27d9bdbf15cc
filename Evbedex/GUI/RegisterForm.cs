/*
 * Takes a name and a registration code, passes both trimmed to Notes.cursoryNameCodeTest, and
 * turns the NameCodeTest it gets back into a message box plus focus on the field to correct. Only
 * a Good result goes on to Notes.writeRegistryInfo. Any other result, or a store that fails,
 * returns with the form still open, so the user can edit and press Register again. Enter and
 * Escape reach the same handlers as the two buttons through AcceptButton and CancelButton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// Entry of a registration name and code. The licence module judges them; the form only shows
	/// its answer, and a code it accepts is stored through it. The form works both modal and
	/// modeless, and closes itself once a code is accepted.
	/// </summary>
	public class RegisterForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label promptLabel;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.Label codeLabel;
		private System.Windows.Forms.TextBox codeText;
		private System.Windows.Forms.LinkLabel buyLink;
		private System.Windows.Forms.Button registerButton;
		private System.Windows.Forms.Button cancelButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Handlers are attached after InitializeComponent because the controls are created there,
		/// and attaching earlier would dereference null fields.
		/// </summary>
		public RegisterForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			registerButton.Click += new EventHandler(registerButton_Click);
			cancelButton.Click += new EventHandler(cancelButton_Click);
			buyLink.LinkClicked += new LinkLabelLinkClickedEventHandler(buyLink_LinkClicked);
		}

		private void registerButton_Click(object sender, EventArgs e)
		{
			// Surrounding blanks are dropped, so an entry of only spaces reaches the check as an
			// empty string.
			string name = nameText.Text.Trim();
			string code = codeText.Text.Trim();
			Notes.NameCodeTest test;

			try
			{
				test = Notes.cursoryNameCodeTest(name, code);
			}
			catch (Exception)
			{
				// Characters that are no digits of a code make the check fail on reading it.
				test = Notes.NameCodeTest.CodeBadFormat;
			}

			// Every branch ends in return, and only Good changes DialogResult, so all other
			// results keep the form on screen.
			switch (test)
			{
				case Notes.NameCodeTest.Good:
					try
					{
						// If the store throws, the handler shows the error and returns before
						// DialogResult is set, so the caller never sees OK for a code that was not
						// saved.
						Notes.writeRegistryInfo(name, code);
					}
					catch (Exception err)
					{
						MessageBox.Show(this, "The registration could not be stored: " + err.Message, Text);
						return;
					}
					MessageBox.Show(this, "Thank you for registering Midador Search.  The registration takes full effect the next time Midador Search starts.", Text);
					// Setting DialogResult ends a modal ShowDialog on its own; the Close call is
					// what dismisses the form when it was shown modeless.
					DialogResult = DialogResult.OK;
					Close();
					return;
				case Notes.NameCodeTest.MissingName:
					MessageBox.Show(this, "Please enter the name that the registration code was issued to.", Text);
					nameText.Focus();
					return;
				case Notes.NameCodeTest.MissingCode:
					MessageBox.Show(this, "Please enter your registration code.", Text);
					codeText.Focus();
					return;
				case Notes.NameCodeTest.CodeBadFormat:
					MessageBox.Show(this, "The registration code is not in the right form.  It has six groups of five letters or digits, separated by dashes: XXXXX-XXXXX-XXXXX-XXXXX-XXXXX-XXXXX.", Text);
					codeText.Focus();
					return;
				case Notes.NameCodeTest.CodeCheckSum:
					MessageBox.Show(this, "The registration code is not valid.  Please check it for typing errors.", Text);
					codeText.Focus();
					return;
				case Notes.NameCodeTest.CodeNameMismatch:
					MessageBox.Show(this, "The registration code does not match the name.  Please enter the name exactly as it was given with the code.", Text);
					nameText.Focus();
					return;
				case Notes.NameCodeTest.CodeProductMismatch:
					MessageBox.Show(this, "The registration code is for a different Midador product.", Text);
					codeText.Focus();
					return;
				// Any NameCodeTest value not listed above lands here, and no field is focused.
				default:
					MessageBox.Show(this, "The registration code is not valid.", Text);
					return;
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void buyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// A failure to start the browser is reported in a message box instead of escaping the
			// click handler as an exception.
			try
			{
				MainForm.Open("http://www.product-site.example/");
			}
			catch (Exception err)
			{
				MessageBox.Show(this, "The web browser could not be started: " + err.Message, Text);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose. On the finalizer path
			// (disposing false) only the base class runs.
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
			this.nameLabel = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.codeLabel = new System.Windows.Forms.Label();
			this.codeText = new System.Windows.Forms.TextBox();
			this.buyLink = new System.Windows.Forms.LinkLabel();
			this.registerButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// promptLabel
			// 
			this.promptLabel.Location = new System.Drawing.Point(16, 12);
			this.promptLabel.Name = "promptLabel";
			this.promptLabel.Size = new System.Drawing.Size(392, 36);
			this.promptLabel.TabIndex = 0;
			this.promptLabel.Text = "Enter your name and registration code exactly as you received them.";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(16, 56);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(392, 18);
			this.nameLabel.TabIndex = 1;
			this.nameLabel.Text = "&Name:";
			// 
			// nameText
			// 
			this.nameText.Location = new System.Drawing.Point(16, 76);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(392, 22);
			this.nameText.TabIndex = 2;
			this.nameText.Text = "";
			// 
			// codeLabel
			// 
			this.codeLabel.Location = new System.Drawing.Point(16, 110);
			this.codeLabel.Name = "codeLabel";
			this.codeLabel.Size = new System.Drawing.Size(392, 18);
			this.codeLabel.TabIndex = 3;
			this.codeLabel.Text = "Registration &code:";
			// 
			// codeText
			// 
			this.codeText.Location = new System.Drawing.Point(16, 130);
			this.codeText.Name = "codeText";
			this.codeText.Size = new System.Drawing.Size(392, 22);
			this.codeText.TabIndex = 4;
			this.codeText.Text = "";
			// 
			// buyLink
			// 
			this.buyLink.Location = new System.Drawing.Point(16, 166);
			this.buyLink.Name = "buyLink";
			this.buyLink.Size = new System.Drawing.Size(392, 20);
			this.buyLink.TabIndex = 5;
			this.buyLink.TabStop = true;
			this.buyLink.Text = "No code yet?  Buy one on our website.";
			// 
			// registerButton
			// 
			this.registerButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.registerButton.Location = new System.Drawing.Point(222, 198);
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(90, 28);
			this.registerButton.TabIndex = 6;
			this.registerButton.Text = "&Register";
			// 
			// cancelButton
			// 
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(318, 198);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(90, 28);
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			// 
			// RegisterForm
			// 
			this.AcceptButton = this.registerButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(424, 240);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton,
				this.registerButton,
				this.buyLink,
				this.codeText,
				this.codeLabel,
				this.nameText,
				this.nameLabel,
				this.promptLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register Midador Search";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
