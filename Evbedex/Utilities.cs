/*
 * Static helpers for an indexing program: byte counts formatted with K/M/G suffixes, free disk
 * space from the Win32 GetDiskFreeSpaceEx call, a size total for the application-data folder,
 * title clean-up, and settings kept under the program's HKCU registry key. Each registry helper
 * locks on the shared Registry.CurrentUser object, so concurrent calls from different threads
 * touch that key one at a time. AtomicCounter is a separate integer counter whose updates are
 * serialized by locking on the instance.
 */
using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;

namespace Evbedex
{
    public class Utilities
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Bands use strict greater-than, so exactly 1073741824 gives "1024.0M". Kilobytes show no
        /// decimals, larger units show one. For example, 1572864 falls in the M band and gives
        /// "1.5M", and 2048 gives "2K".
        /// </summary>
        public static string GetKMGString(long i)
        {
            double n;
            char suffix;

            if (i > 1073741824)
            {
                n = i / 1073741824.0;
                suffix = 'G';
            }
            else if (i > 1048576)
            {
                n = i / 1048576.0;
                suffix = 'M';
            }
            else
            {
                n = i / 1024.0;
                suffix = 'K';
            }

            string s;

            if (suffix == 'K')
               s = String.Format("{0:f0}" + suffix, n);
            else
               s = String.Format("{0:f1}" + suffix, n);

            return s;
        }

        /// <summary>
        /// Builds a root path such as "C:\" from the letter and returns only the bytes available to
        /// the caller. The total-size and total-free outputs both land in one discarded variable.
        /// </summary>
        public static ulong GetFreeDiskSpace(char drive)
        {
           ulong  lpFreeBytesAvailable;
           ulong  lpTotalNumberOfBytes;

           GetDiskFreeSpaceEx(drive + @":\", out lpFreeBytesAvailable, out lpTotalNumberOfBytes, out lpTotalNumberOfBytes);

           return lpFreeBytesAvailable;
        }

        public static bool SufficientDiskSpace(char drive, ulong totalSize)
        {
            ulong freeSpace;

            // Space counts as short only when free space is under 1.5 times the needed size and
            // also under 50e6 bytes. For example, 55e6 free for a 40e6 job returns true, because
            // 55e6 is not under 50e6.
            freeSpace = GetFreeDiskSpace(drive);

            // if the disk has more than 50M free, return true

            if (freeSpace < totalSize * 1.5 && freeSpace < 50e6)
                return false;

            return true;
        }

        /// <summary>
        /// The folder path comes from the "ApplicationData" value, and the key is opened read-only.
        /// </summary>
        public static ulong GetApplicationDataUsage()
        {
            DirectoryInfo di;
            lock (Microsoft.Win32.Registry.CurrentUser)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY);
                di = new DirectoryInfo((string) rk.GetValue("ApplicationData"));
                rk.Close();
            }
            ulong usage = 0;

            // Only files directly in the folder are counted; subfolders are not walked. A file
            // whose Length throws is skipped.
            FileInfo[] fis = di.GetFiles();

            foreach (FileInfo fi in fis)
            {
                try 
                {
                    usage += (ulong) fi.Length;
                }
                catch
                {
                }
            }

            return usage;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on the family name.
        /// </summary>
        public static bool WebdingsInstalled()
        {
            InstalledFontCollection ifc = new InstalledFontCollection();

            foreach (FontFamily ff in ifc.Families)
                if (ff.Name == "Webdings")
                    return true;

            return false;
        }

        /// <summary>
        /// Changes the given entry in place. A title made only of blanks, an empty or null title,
        /// or one starting with "untitled" in any case becomes the path in brackets. For example, "
        /// \t " collapses to " " and becomes "[" + sPath + "]".
        /// </summary>
        public static void FixTitle(InfoEntry s_InfoE)
        {
            // convert any string of white space into a single space

            s_InfoE.sTitle = Regex.Replace(s_InfoE.sTitle == null ? "" : s_InfoE.sTitle, @"[ \t]+", " ");

            // title has been seen as null, so guard against that

            if (s_InfoE.sTitle == " " || s_InfoE.sTitle == "" || Regex.IsMatch(s_InfoE.sTitle,"^untitled", RegexOptions.IgnoreCase))
               s_InfoE.sTitle = "[" + s_InfoE.sPath + "]";
        }

        /// <summary>
        /// CreateSubKey makes the key if it is absent, and a missing "Folders" value defaults to
        /// "".
        /// </summary>
        public static string[] GetFolderList()
        {
            lock (Microsoft.Win32.Registry.CurrentUser)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
                string folders = (string) rk.GetValue("Folders", "");
                string[] folder_array;

                // An empty value returns null, not an empty array. With a limit of 1024, any
                // separators past the 1023rd stay inside the last element.
                if (folders.Length > 0)
                    folder_array = folders.Split(new char[] { '|' }, 1024);
                else
                    folder_array = null;

                rk.Close();
                return folder_array;
            }
        }

        /// <summary>
        /// Stores the folders joined by '|', the format GetFolderList splits, and returns that
        /// string. An empty list stores "".
        /// </summary>
        public static string SetFolderList(ArrayList folders)
        {
            lock (Microsoft.Win32.Registry.CurrentUser)
            {
                // merge folder names

                string sFolders = "";

                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);

                foreach (string temp_folder in folders)
                    sFolders += temp_folder + '|';

                // remove last folder separatator character, if present
                if (sFolders.Length > 0 && sFolders[sFolders.Length - 1] == '|')
                    sFolders = sFolders.Substring(0, sFolders.Length - 1);

                rk.SetValue("Folders", sFolders);
                rk.Close();

                return sFolders;
            }
        }


        public static bool GetAllowBuild()
        {
            lock (Microsoft.Win32.Registry.CurrentUser)
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Constants.REGISTRY_KEY);
                // A missing value means true; Boolean.Parse throws on any stored text other than
                // true or false.
                bool allow_build = Boolean.Parse((string) rk.GetValue("AllowBuild", "true"));
                rk.Close();

                return allow_build;
            }
        }

        public static void ShowErrorMessage(string msg, string details)
        {
            string extended_msg;

            extended_msg = msg + "\n\nFor assistance, please send email to support@helpdesk.example.\nIn the email, please include the text in these messages." +
                           "\n\nBuild number: " + BuildNumber.Build + "\n\nAdditional information:\n" + details;

            // make crlf-safe for RichTextBox

            extended_msg = Regex.Replace(extended_msg, "\n", "\r\n");

            Evbedex.GUI.InformationForm InfoForm = new Evbedex.GUI.InformationForm(extended_msg, Constants.ERROR_TITLE);
            // Modal: the caller blocks until the form closes.
            InfoForm.ShowDialog();
        }
    }

    public class AtomicCounter
    {
       private int count;	

       public AtomicCounter()
       {
            count = 0;
       }

       public int Count
       {
          get
          {
             return count;
          }
       }

       public int Inc()
       {
          return Inc(1);
       }

       /// <summary>
       /// Returns the amount added, not the new total. Dec does the same for subtraction.
       /// </summary>
       public int Inc(int i)
       {
          lock(this)
          {
             this.count += i;
             return i;
          }
       }

       public int Dec()
       {
          return Dec(1);
       }

       public int Dec(int i)
       {
          lock(this)
          {
             this.count -= i;
             return i;
          }
       }
    }
}
