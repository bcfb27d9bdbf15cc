using System;
using System.Windows.Forms;
namespace Evbedex
{
	/// <summary>
	/// Provides data for list view sub-item events.
	/// </summary>
	public class SubItemEventArgs : EventArgs
	{
		/// <summary>
		/// The default of -1 means no sub-item, until the constructor sets one.
		/// </summary>
		private ListViewItem _item = null;
		private int _subItemIndex = -1;
		/// <summary>
		/// Instantiates a new instance of this class.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="subItem"></param>
		public SubItemEventArgs(ListViewItem item, int subItem)
		{
			_subItemIndex = subItem;
			_item = item;
		}

		/// <summary>
		/// Gets the column clicked
		/// </summary>
		public int SubItem
		{
			get
			{
				return _subItemIndex;
			}
		}

		/// <summary>
		/// Gets the Item clicked
		/// </summary>
		public ListViewItem Item
		{
			get
			{
				return _item;
			}
		}
	}
}
