using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace Evbedex
{
	/// <summary>
	/// The user's text file types: which names are read as plain text (Preferences, text
	/// extensions and files without extension) and the application that opens them. The
	/// settings are read once, when the selector is made.
	/// </summary>
	public class FileSel
	{
		/// <summary>
		/// Program that opens files of the text types.
		/// </summary>
		public string applicationPath;

		private Hashtable extensions;
		private bool noExt;

		public FileSel()
		{
			applicationPath = UserPrefs.user.TextApplication;
			noExt = UserPrefs.user.TextNoExt;

			// The list is comma or space separated; "txt", ".txt" and "*.txt" all name the same
			// extension, compared without regard to case.
			extensions = new Hashtable();
			string spec = UserPrefs.user.TextIncSpec;
			if (spec == null)
				spec = "";
			foreach (string item in Regex.Split(spec, @"[,;\s]+"))
			{
				string ext = Regex.Replace(item, @"^\*?\.", "").ToLower();
				if (ext.Length > 0 && !extensions.Contains(ext))
					extensions.Add(ext, true);
			}
		}

		/// <summary>
		/// True when the file name, or the last part of a path, has one of the text extensions,
		/// or has no extension and files without one count as text.
		/// </summary>
		public bool IsMatch(string name)
		{
			if (name == null)
				return false;

			// Only the last part of a path counts, so a dot in a folder name is no extension.
			int sep = Math.Max(name.LastIndexOf('\\'), name.LastIndexOf('/'));
			name = name.Substring(sep + 1);
			if (name.Length == 0)
				return false;

			int dot = name.LastIndexOf('.');
			if (dot < 0 || dot == name.Length - 1)
				return noExt;

			return extensions.Contains(name.Substring(dot + 1).ToLower());
		}
	}
}
