using System.Windows.Forms;

namespace PdfTools
{
	/// <summary>
	/// Window to show a page's text layout. The extractor only holds one (null when indexing)
	/// and hands it to its text records; nothing here draws.
	/// </summary>
	public class ViewerForm : Form
	{
	}
}
