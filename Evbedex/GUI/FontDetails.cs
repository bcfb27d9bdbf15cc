using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// One entry of the main window's font stack: the font that the text written next takes.
	/// </summary>
	public class FontDetails
	{
		public Font font;

		/// <summary>
		/// Size is in half points, as the RTF \fs codes count it; 20 gives a 10 pt font in the
		/// default family.
		/// </summary>
		public FontDetails(int size)
		{
			font = new Font(Control.DefaultFont.FontFamily, size / 2);
		}

		public FontDetails(Font f)
		{
			font = f;
		}
	}
}
