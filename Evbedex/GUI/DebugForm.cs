using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	public class DebugForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox configInfo;
		private System.Windows.Forms.Panel textBoxPanel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DebugForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The form starts hidden and is shown only on demand.
			Visible = false;

			// add the textbox with the trace log on it to the panel in the Debug window
			if (FHMain.TraceWindow != null)
			{
				// The shared trace textbox is restyled here because its settings come from FHMain,
				// not this form's designer code.
				FHMain.TraceWindow.Multiline = true;
				FHMain.TraceWindow.Dock = DockStyle.Fill;
				FHMain.TraceWindow.BorderStyle = BorderStyle.FixedSingle;
				FHMain.TraceWindow.ScrollBars = ScrollBars.Vertical;
				FHMain.TraceWindow.ReadOnly = true;

				// add this textbox to the Debug form
				textBoxPanel.Controls.Add( FHMain.TraceWindow );
			}
		}

		/// <summary>
		/// Set the Configuration Information on the debug form
		/// </summary>
		public String ConfigurationInfo
		{
			set
			{
				// Replaces the whole text, not appending; configInfo has no word wrap, so long
				// lines scroll sideways.
				configInfo.Text = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (textBoxPanel != null)
				{
					// The shared trace textbox is detached before disposal so it survives this
					// form and can be added to a later one.
					textBoxPanel.Controls.Remove( FHMain.TraceWindow );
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DebugForm));
			this.configInfo = new System.Windows.Forms.TextBox();
			this.textBoxPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// configInfo
			// 
			this.configInfo.Anchor = ((AnchorStyles.Left | AnchorStyles.Top) | AnchorStyles.Right);
			this.configInfo.BackColor = System.Drawing.SystemColors.Control;
			this.configInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.configInfo.Location = new System.Drawing.Point(0, 10);
			this.configInfo.Multiline = true;
			this.configInfo.Name = "configInfo";
			this.configInfo.ReadOnly = true;
			this.configInfo.Size = new System.Drawing.Size(819, 128);
			this.configInfo.TabIndex = 0;
			this.configInfo.TabStop = false;
			this.configInfo.Text = "Configuration Information";
			this.configInfo.WordWrap = false;
			// 
			// textBoxPanel
			// 
			this.textBoxPanel.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right) | AnchorStyles.Top);
			this.textBoxPanel.Location = new System.Drawing.Point(0, 158);
			this.textBoxPanel.Name = "textBoxPanel";
			this.textBoxPanel.Size = new System.Drawing.Size(819, 375);
			this.textBoxPanel.TabIndex = 1;
			// 
			// DebugForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(819, 539);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.textBoxPanel,
				this.configInfo});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DebugForm";
			this.Text = "Midador Client Debug Console";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
