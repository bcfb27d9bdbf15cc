// Stand-in for the installer, which is not part of this code. It writes what an install leaves:
// the values that start-up reads from HKCU Software\Midador\MidadorSearch (the trial start marker
// of a fresh install among them) and HKLM Accepted, written when the licence agreement is accepted.
// It writes only where a key is absent, so a later start never resets the trial, and it makes no
// registration code.
using System;
using System.IO;
using Microsoft.Win32;

class Installer
{
	const string KEY = @"Software\Midador\MidadorSearch";

	static void Main(string[] args)
	{
		RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY);
		if (key == null)
		{
			string appData = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Midador"), "MidadorSearch");
			Directory.CreateDirectory(appData);
			key = Registry.CurrentUser.CreateSubKey(KEY);
			key.SetValue("ApplicationData", appData);
			key.SetValue("InstallFolder", Path.GetFullPath(args[0]));
			key.SetValue("Extensions", "");
			key.SetValue("Folders", "");
			key.SetValue("AllowBuild", "true");
			key.SetValue("NavigatorNag", "true");
			key.SetValue("CLSID", "{3A8F6D62-2878-0043-0F39-8341-824D57F61DF2}");
		}
		key.Close();

		key = Registry.LocalMachine.OpenSubKey(KEY);
		if (key == null)
		{
			key = Registry.LocalMachine.CreateSubKey(KEY);
			key.SetValue("Accepted", "true");
		}
		key.Close();
	}
}
