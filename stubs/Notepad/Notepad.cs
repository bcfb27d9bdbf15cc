// Stand-in for Windows Notepad, the program that opens the user's text files when the settings
// name no other (UserPrefs.TextApplication). Started from the install folder as notepad.exe, it
// hands the file it is given to the desktop's opener, xdg-open.
using System.Diagnostics;

class Notepad
{
	static void Main(string[] args)
	{
		if (args.Length > 0)
		{
			Process.Start("xdg-open", "\"" + args[0] + "\"");
		}
	}
}
