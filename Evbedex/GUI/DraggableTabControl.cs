using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evbedex.GUI
{
	/// <summary>
	/// The search tabs. A tab is dragged to a new place with the left mouse button; the first
	/// tab stays first, and nothing takes its place. While a tab is moved the selection changes
	/// that the move makes are not the user's: Dragging tells them apart.
	/// </summary>
	public class DraggableTabControl : System.Windows.Forms.TabControl
	{
		private TabPage dragPage;
		private Point dragStart;
		private bool dragging;
		private bool moved;

		public DraggableTabControl()
		{
		}

		/// <summary>
		/// True while a tab is being moved.
		/// </summary>
		public bool Dragging
		{
			get { return dragging; }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			int i;

			base.OnMouseDown(e);
			dragPage = null;
			if (e.Button != MouseButtons.Left)
				return;
			i = TabAt(e.X, e.Y);
			if (i > 0)
			{
				dragPage = TabPages[i];
				dragStart = new Point(e.X, e.Y);
				moved = false;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			int from;
			int to;
			Rectangle toRect;
			Rectangle fromRect;

			base.OnMouseMove(e);
			if (dragPage == null || (e.Button & MouseButtons.Left) == 0)
				return;
			if (!dragging)
			{
				Size d;

				// A drag starts once the pointer has left the system's drag box around the press.
				d = SystemInformation.DragSize;
				if (Math.Abs(e.X - dragStart.X) <= d.Width / 2 && Math.Abs(e.Y - dragStart.Y) <= d.Height / 2)
					return;
				dragging = true;
			}

			from = TabPages.IndexOf(dragPage);
			to = TabAt(e.X, e.Y);
			if (from < 0 || to <= 0 || to == from)
				return;
			// The tab moves only once the pointer is over the place it will take, so tabs of
			// different widths do not swap back and forth.
			toRect = GetTabRect(to);
			fromRect = GetTabRect(from);
			if (to < from && e.X >= toRect.Left + fromRect.Width)
				return;
			if (to > from && e.X <= toRect.Right - fromRect.Width)
				return;

			SuspendLayout();
			TabPages.Remove(dragPage);
			TabPages.Insert(to, dragPage);
			SelectedTab = dragPage;
			ResumeLayout();
			moved = true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			EndDrag();
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			base.OnMouseCaptureChanged(e);
			if (!Capture)
				EndDrag();
		}

		/// <summary>
		/// A moved tab keeps being the selected one at its new index, and the new order is saved
		/// with the tab settings.
		/// </summary>
		private void EndDrag()
		{
			bool wasMoved;

			wasMoved = dragging && moved;
			dragging = false;
			moved = false;
			dragPage = null;
			if (wasMoved)
			{
				UserPrefs.user.SelectedTab = SelectedIndex;
				UserPrefs.tabs.WriteTabSettings();
			}
		}

		private int TabAt(int x, int y)
		{
			for (int i = 0; i < TabCount; i++)
			{
				if (GetTabRect(i).Contains(x, y))
					return i;
			}
			return -1;
		}
	}
}
