using System;
using System.Windows.Forms;

namespace Evbedex
{
	/// <summary>
	/// Provides data for the end of a list view sub-item edit: the text the editor leaves and
	/// whether the edit was cancelled.
	/// </summary>
	public class SubItemEndEditingEventArgs : SubItemEventArgs
	{
		private string _text;
		private bool _cancel;

		public SubItemEndEditingEventArgs(ListViewItem item, int subItem, string display, bool cancel) : base(item, subItem)
		{
			_text = display;
			_cancel = cancel;
		}

		/// <summary>
		/// Gets the text the sub-item shows once editing ends
		/// </summary>
		public string DisplayText
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// Gets if the edit was cancelled, leaving the sub-item as it was
		/// </summary>
		public bool Cancel
		{
			get
			{
				return _cancel;
			}
		}
	}
}
