using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Evbedex
{
	/// <summary>
	/// The drives of this computer as found when the object is made: Windows drive letters or,
	/// on other systems, mount points, plus network shares named by UNC paths. Whether a drive
	/// is on line is looked up once per drive and kept, so a new LogicalDrives rescans.
	/// </summary>
	public class LogicalDrives
	{
		private string[] drives;
		private Hashtable online = new Hashtable();
		private Hashtable network = new Hashtable();
		private bool unix = Path.DirectorySeparatorChar == '/';

		public LogicalDrives()
		{
			drives = Environment.GetLogicalDrives();
		}

		/// <summary>
		/// True when the drive or share holding path is present and readable; the file itself
		/// need not exist. False for a missing path, an unknown drive letter, an empty removable
		/// drive or a share that cannot be reached.
		/// </summary>
		public bool OnLine(string path)
		{
			string root = DriveRoot(path);
			if (root == null)
				return false;

			lock (online)
			{
				if (online.Contains(root))
					return (bool)online[root];
			}

			bool present;
			try
			{
				present = (IsUNC(root) || Listed(root)) && Directory.Exists(root);
			}
			catch
			{
				present = false;
			}

			lock (online)
			{
				online[root] = present;
			}
			return present;
		}

		/// <summary>
		/// Before a file or folder on a network drive is read, waits the delay set in the
		/// preferences (IndexNetworkAccessDelayMsec), so indexing does not flood the network.
		/// Local paths and a delay of 0 return at once.
		/// </summary>
		public void NetworkAccessPause(string path)
		{
			int delay = UserPrefs.user.IndexNetworkAccessDelayMsec;
			if (delay <= 0)
				return;

			string root = DriveRoot(path);
			if (root == null)
				return;

			bool remote;
			lock (network)
			{
				if (network.Contains(root))
					remote = (bool)network[root];
				else
				{
					remote = IsUNC(root);
					if (!remote)
					{
						try
						{
							remote = new DriveInfo(root).DriveType == DriveType.Network;
						}
						catch
						{
							remote = false;
						}
					}
					network[root] = remote;
				}
			}

			if (remote)
				Thread.Sleep(delay);
		}

		static bool IsUNC(string root)
		{
			return Regex.IsMatch(root, @"^[\\/]{2}[^\\/]");
		}

		bool Listed(string root)
		{
			foreach (string drive in drives)
			{
				if (String.Compare(drive, root, !unix) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The root of the drive holding path: "C:\" for a drive letter, "\\server\share\" for a
		/// UNC path, else the longest mount point the path lies under. Null when there is none.
		/// </summary>
		string DriveRoot(string path)
		{
			if (path == null || path.Trim().Length == 0)
				return null;

			Match m = Regex.Match(path, @"^([\\/]{2}[^\\/]+[\\/]+[^\\/]+)");
			if (m.Success)
				return m.Groups[1].Value + "\\";

			m = Regex.Match(path, @"^([A-Za-z]):");
			if (m.Success)
				return m.Groups[1].Value.ToUpper() + ":\\";

			try
			{
				path = Path.GetFullPath(path);
			}
			catch
			{
				return null;
			}

			string best = null;
			if (unix)
			{
				path = path.Replace('\\', '/');
				foreach (string drive in drives)
				{
					string d = drive.EndsWith("/") ? drive : drive + "/";
					if ((path + "/").StartsWith(d, StringComparison.Ordinal)
						&& (best == null || drive.Length > best.Length))
						best = drive;
				}
			}
			if (best == null)
				best = Path.GetPathRoot(path);
			if (best == null || best.Length == 0)
				return null;
			return best;
		}
	}
}
