using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Evbedex
{
	/// <summary>
	/// Hands strings between the windows of this program through WM_COPYDATA. Adding a channel
	/// marks the assigned window with a window property of the channel's name. Sending enumerates
	/// the top-level windows and sends to every other window that carries the mark. A message for
	/// a channel this window has added raises DataReceived.
	/// </summary>
	public class CopyData : NativeWindow
	{
		public event DataReceivedEventHandler DataReceived;

		internal const int WM_COPYDATA = 0x004A;

		private CopyDataChannels channels;

		/// <summary>
		/// lpData holds the channel name, a NUL and the data, in UTF-16; cbData counts its bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			public IntPtr lpData;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr GetProp(IntPtr hWnd, string lpString);

		public CopyData()
		{
			channels = new CopyDataChannels(this);
		}

		public CopyDataChannels Channels
		{
			get { return channels; }
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_COPYDATA && m.LParam != IntPtr.Zero)
			{
				COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
				string text = Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2);
				int nul = text.IndexOf('\0');

				if (nul > 0 && channels.Contains(text.Substring(0, nul)))
				{
					if (DataReceived != null)
					{
						DataReceived(this, new DataReceivedEventArgs(text.Substring(0, nul), text.Substring(nul + 1)));
					}
					m.Result = (IntPtr)1;
					return;
				}
			}
			base.WndProc(ref m);
		}
	}

	/// <summary>
	/// The channels of a CopyData window, by name.
	/// </summary>
	public class CopyDataChannels
	{
		private CopyData owner;
		private Hashtable channels = new Hashtable();

		internal CopyDataChannels(CopyData owner)
		{
			this.owner = owner;
		}

		public CopyDataChannel this[string channelName]
		{
			get { return (CopyDataChannel)channels[channelName]; }
		}

		public void Add(string channelName)
		{
			if (!channels.Contains(channelName))
			{
				channels.Add(channelName, new CopyDataChannel(owner, channelName));
			}
		}

		internal bool Contains(string channelName)
		{
			return channels.Contains(channelName);
		}
	}

	public class CopyDataChannel
	{
		private CopyData owner;
		private string name;

		internal CopyDataChannel(CopyData owner, string name)
		{
			this.owner = owner;
			this.name = name;
			CopyData.SetProp(owner.Handle, name, (IntPtr)1);
		}

		/// <summary>
		/// Sends data to every other top-level window that has added this channel.
		/// </summary>
		public void Send(string data)
		{
			string text = name + "\0" + data;
			CopyData.COPYDATASTRUCT cds = new CopyData.COPYDATASTRUCT();
			EnumWindows windows = new EnumWindows();

			cds.dwData = IntPtr.Zero;
			cds.cbData = text.Length * 2;
			cds.lpData = Marshal.StringToHGlobalUni(text);
			try
			{
				windows.GetWindows();
				foreach (EnumWindowsItem item in windows.Items)
				{
					if (item.Handle != owner.Handle && CopyData.GetProp(item.Handle, name) != IntPtr.Zero)
					{
						CopyData.SendMessage(item.Handle, CopyData.WM_COPYDATA, owner.Handle, ref cds);
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(cds.lpData);
			}
		}
	}

	public class DataReceivedEventArgs : EventArgs
	{
		private string channelName;
		private object data;

		public DataReceivedEventArgs(string channelName, object data)
		{
			this.channelName = channelName;
			this.data = data;
		}

		public string ChannelName
		{
			get { return channelName; }
		}

		public object Data
		{
			get { return data; }
		}
	}
}
