using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Evbedex.GUI.Panels
{
	/// <summary>
	/// The logo at the head of the main window, left of the search form. The printed results
	/// carry the same logo at the top of each page.
	/// </summary>
	public class FHHeadPanel : System.Windows.Forms.Panel
	{
		private const int LOGO_WIDTH = 160;
		private const int LOGO_HEIGHT = 40;

		private System.Windows.Forms.PictureBox logoPictureBox;

		public FHHeadPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Every panel draws a logo of its own, so a print job on its own thread never shares
			// an image with the window.
			logoPictureBox.Image = DrawLogo();
		}

		/// <summary>
		/// The logo image, transparent around the lettering.
		/// </summary>
		public Image GetLogo()
		{
			return logoPictureBox.Image;
		}

		/// <summary>
		/// The product name in two tones on one line, fitted to the logo size.
		/// </summary>
		private static Image DrawLogo()
		{
			Bitmap logo;
			Graphics g;
			Font nameFont;
			Font searchFont;
			Brush nameBrush;
			Brush searchBrush;
			SizeF nameSize;
			SizeF searchSize;
			float x;
			float y;

			logo = new Bitmap(LOGO_WIDTH, LOGO_HEIGHT, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(logo);
			g.Clear(System.Drawing.Color.Transparent);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;

			nameFont = new Font(System.Drawing.FontFamily.GenericSansSerif, 17f, FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);
			searchFont = new Font(System.Drawing.FontFamily.GenericSansSerif, 17f, FontStyle.Regular, GraphicsUnit.Pixel);
			nameSize = g.MeasureString("Midador", nameFont);
			searchSize = g.MeasureString("Search", searchFont);

			// Centred as a whole; if the fonts come out wider than the logo the text starts at
			// its left edge.
			x = Math.Max(0f, (LOGO_WIDTH - nameSize.Width - searchSize.Width) / 2f);
			y = (LOGO_HEIGHT - nameSize.Height) / 2f;
			nameBrush = new SolidBrush(System.Drawing.Color.FromArgb(0, 51, 153));
			searchBrush = new SolidBrush(System.Drawing.Color.FromArgb(96, 96, 96));
			g.DrawString("Midador", nameFont, nameBrush, x, y);
			g.DrawString("Search", searchFont, searchBrush, x + nameSize.Width, y);

			nameBrush.Dispose();
			searchBrush.Dispose();
			nameFont.Dispose();
			searchFont.Dispose();
			g.Dispose();
			return logo;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// logoPictureBox
			// 
			this.logoPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.logoPictureBox.Location = new System.Drawing.Point(0, 0);
			this.logoPictureBox.Name = "logoPictureBox";
			this.logoPictureBox.Size = new System.Drawing.Size(170, 56);
			this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.logoPictureBox.TabIndex = 0;
			this.logoPictureBox.TabStop = false;
			// 
			// FHHeadPanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.logoPictureBox});
			this.Name = "FHHeadPanel";
			this.Size = new System.Drawing.Size(170, 56);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
