using System;

namespace Evbedex {
	/// <summary>
	/// One window found by EnumWindows: the handle the enumeration callback gave.
	/// </summary>
	public class EnumWindowsItem {

		public EnumWindowsItem(IntPtr hWnd) {

			this.hWnd = hWnd;
		}

		public IntPtr Handle {
			get { return hWnd; }
		}

		private IntPtr hWnd;
	}
}
