/*
 * Collects window handles through the user32 EnumWindows and EnumChildWindows calls into a
 * read-only collection. Each GetWindows call replaces Items with a new collection and starts the
 * native enumeration. The enumeration calls WindowEnum back once per window, and WindowEnum passes
 * the handle to the overridable OnWindowEnum. Items stays null until GetWindows has been called.
 */
using System;
using System.Collections;

namespace Evbedex {
	public class EnumWindows {

		public EnumWindowsCollection Items {
			get { return items; }
		}

		public void GetWindows() {

			// A new collection on each call means handles from an earlier enumeration are dropped.
			items = new EnumWindowsCollection ();
			UnManagedMethods.EnumWindows ( new EnumWindowsProc (WindowEnum), 0 );

		}

		public void GetWindows (IntPtr hWndParent) {

			items = new EnumWindowsCollection ();
			UnManagedMethods.EnumChildWindows ( hWndParent, new EnumWindowsProc (WindowEnum), 0 );

		}

		/// <summary>
		/// Native callback that turns the bool into the Win32 rule: nonzero continues the
		/// enumeration and zero stops it.
		/// </summary>
		private int WindowEnum(IntPtr hWnd, int lParam) {

			if (OnWindowEnum (hWnd)) 
				return 1;
			return 0;
		}

		/// <summary>
		/// The default adds every handle and never stops; an override can skip handles, or return
		/// false to end the enumeration early.
		/// </summary>
		protected virtual bool OnWindowEnum (IntPtr hWnd) {

			items.Add (hWnd);
			return true;
		}

		private delegate int EnumWindowsProc(IntPtr hwnd, int lParam);

		private EnumWindowsCollection items;

		class UnManagedMethods {
			[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "EnumWindows")]
			public static extern int EnumWindows (EnumWindowsProc lpEnumFunc, int lParam);

			[System.Runtime.InteropServices.DllImport("user32", EntryPoint = "EnumChildWindows")]
			public static extern int EnumChildWindows ( IntPtr hWndParent, EnumWindowsProc lpEnumFunc, int lParam);
		}
	}

	public class EnumWindowsCollection : System.Collections.ReadOnlyCollectionBase {

		public void Add(IntPtr hWnd) {

			InnerList.Add ( new EnumWindowsItem(hWnd) );
		}

		public EnumWindowsItem this[int index] {
			get  {
				return ((EnumWindowsItem)(InnerList[index]));
			}
		}
	}
}
