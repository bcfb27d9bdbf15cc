using System;
using System.Windows.Forms;

namespace Evbedex.GUI.Panels
{
	/// <summary>
	/// The results list of the list views. Each search tab keeps its own column order and widths,
	/// which are read from and given back to the list as arrays with one entry per column.
	/// </summary>
	public class FHListView : System.Windows.Forms.ListView
	{
		public FHListView()
		{
		}

		/// <summary>
		/// Entry i is the index of the column shown in place i, so the order as first built is
		/// 0, 1, 2, ...
		/// </summary>
		public int[] GetColumnOrder()
		{
			int[] order = new int[Columns.Count];

			for (int i = 0; i < Columns.Count; i++)
			{
				order[i] = i;
			}
			foreach (ColumnHeader column in Columns)
			{
				if (column.DisplayIndex >= 0 && column.DisplayIndex < order.Length)
				{
					order[column.DisplayIndex] = column.Index;
				}
			}
			return order;
		}

		/// <summary>
		/// An array that is not an arrangement of all the columns, such as the zeros of a tab
		/// that never stored an order, leaves the order as it is.
		/// </summary>
		public void SetColumnOrder(int[] order)
		{
			bool[] seen;

			if (order == null || order.Length != Columns.Count)
			{
				return;
			}
			seen = new bool[Columns.Count];
			foreach (int column in order)
			{
				if (column < 0 || column >= Columns.Count || seen[column])
				{
					return;
				}
				seen[column] = true;
			}
			for (int i = 0; i < order.Length; i++)
			{
				Columns[order[i]].DisplayIndex = i;
			}
		}

		public int[] GetColumnWidths()
		{
			int[] widths = new int[Columns.Count];

			for (int i = 0; i < Columns.Count; i++)
			{
				widths[i] = Columns[i].Width;
			}
			return widths;
		}

		/// <summary>
		/// Widths are given in column index order. A negative width, or a missing one, leaves that
		/// column as it is; 0 hides it. All zeros, from a tab that never stored its widths, leave
		/// the widths as they are.
		/// </summary>
		public void SetColumnWidths(int[] widths)
		{
			bool any;

			if (widths == null)
			{
				return;
			}
			any = false;
			foreach (int width in widths)
			{
				if (width > 0)
				{
					any = true;
				}
			}
			if (!any)
			{
				return;
			}
			for (int i = 0; i < widths.Length && i < Columns.Count; i++)
			{
				if (widths[i] >= 0)
				{
					Columns[i].Width = widths[i];
				}
			}
		}
	}
}
