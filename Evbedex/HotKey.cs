using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Evbedex
{
	/// <summary>
	/// A system-wide hot key registered with user32 for a control's window. The window hands
	/// its messages to handleMsg, which recognises the WM_HOTKEY of this key and raises
	/// Pressed. The key is registered again when the window handle is recreated.
	/// </summary>
	public class HotKey
	{
		/// <summary>
		/// The modifier flags of RegisterHotKey.
		/// </summary>
		[Flags]
		public enum HotKeyModifiers
		{
			MOD_ALT = 0x0001,
			MOD_CONTROL = 0x0002,
			MOD_SHIFT = 0x0004,
			MOD_WIN = 0x0008
		}

		public event HotKeyPressedEventHandler Pressed;

		private const int WM_HOTKEY = 0x0312;

		// Application hot key ids must lie in 0x0000 - 0xBFFF.
		private static int lastId = 0;

		private string name;
		private Keys key;
		private HotKeyModifiers modifiers;
		private Control control;
		private int id;
		private IntPtr registeredHandle = IntPtr.Zero;

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		public HotKey(string name, Keys key, HotKeyModifiers modifiers, Control control)
		{
			this.name = name;
			this.key = key;
			this.modifiers = modifiers;
			this.control = control;
			id = Interlocked.Increment(ref lastId);
			control.HandleCreated += new EventHandler(OnControl_HandleCreated);
			control.HandleDestroyed += new EventHandler(OnControl_HandleDestroyed);
			if (control.IsHandleCreated)
			{
				Register();
			}
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// True when m is the WM_HOTKEY of this key; Pressed has then been raised.
		/// </summary>
		public bool handleMsg(ref Message m)
		{
			if (m.Msg != WM_HOTKEY || m.WParam.ToInt32() != id)
			{
				return false;
			}
			if (Pressed != null)
			{
				Pressed(this, new HotKeyPressedEventArgs(this));
			}
			return true;
		}

		/// <summary>
		/// Only the key code goes to RegisterHotKey: the modifier bits of Keys are dropped.
		/// A key that another program holds stays unregistered.
		/// </summary>
		private void Register()
		{
			IntPtr handle = control.Handle;

			if (RegisterHotKey(handle, id, (uint)modifiers, (uint)(key & Keys.KeyCode)))
			{
				registeredHandle = handle;
			}
		}

		/// <summary>
		/// Frees the key and registers the new key and modifiers in its place (Preferences).
		/// </summary>
		public void Change(Keys key, HotKeyModifiers modifiers)
		{
			OnControl_HandleDestroyed(this, EventArgs.Empty);
			this.key = key;
			this.modifiers = modifiers;
			if (control.IsHandleCreated)
			{
				Register();
			}
		}

		private void OnControl_HandleCreated(object sender, EventArgs e)
		{
			Register();
		}

		private void OnControl_HandleDestroyed(object sender, EventArgs e)
		{
			if (registeredHandle != IntPtr.Zero)
			{
				UnregisterHotKey(registeredHandle, id);
				registeredHandle = IntPtr.Zero;
			}
		}
	}

	public class HotKeyPressedEventArgs : EventArgs
	{
		private HotKey hotKey;

		public HotKeyPressedEventArgs(HotKey hotKey)
		{
			this.hotKey = hotKey;
		}

		public HotKey HotKey
		{
			get { return hotKey; }
		}
	}
}
