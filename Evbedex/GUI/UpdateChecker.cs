/*
 * Asks a web endpoint for a one-line version string, compares it with the running build's version,
 * and records whether a newer release exists and whether the check failed. Both constructors run
 * the check at once, so creating an instance makes the network call. The two-argument form then
 * offers to open the website when an update exists, or says the program is current unless silenced
 * or an error occurred. A version counts only as exactly three dot-separated integers, compared
 * major, then minor, then build.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Evbedex.GUI
{
    public class UpdateChecker
    {
        /// <summary>
        /// Raw first line of the response, untrimmed; it is read only inside CheckForUpdates.
        /// </summary>
        private string newVersion;
        private bool updateAvailable;
        /// <summary>
        /// Must be set before CheckForUpdates runs, which is why each constructor assigns it before
        /// calling the check.
        /// </summary>
        private bool showErrors;
        private bool error;

        /// <summary>
        /// Checks silently and shows no dialog at all; callers read UpdateAvailable and Error.
        /// </summary>
        public UpdateChecker()
        {
            showErrors = false;
            CheckForUpdates();
        }

        public UpdateChecker(bool SilentWhenNoUpdate, bool ShowErrors)
        {
            showErrors = ShowErrors;

            // On failure the check has already shown its own warning when ShowErrors is true, and
            // the error flag then suppresses the "latest version" message in the else branch.
            if (CheckForUpdates())
            {
                if (DialogResult.Yes == MessageBox.Show("An updated version of Midador Search is available.\nWould you like to visit our website now?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    MainForm.Open("http://www.product-site.example/");
                }
            }
            else if ((!SilentWhenNoUpdate) && (!error))
            {
                MessageBox.Show("You are running the latest version of Midador Search.", "No Updates Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private bool CheckForUpdates()
        {
            // Resets both flags so a repeated check never reports a stale result.
            updateAvailable = false;
            error = false;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create("http://www.product-site.example/CurrentVersion.txt");
                // The user agent carries the running build's version string.
                webRequest.UserAgent = "Midador Search " + Constants.VersionBuild;
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    // Only the first line is used; anything after it in the response is ignored.
                    newVersion = reader.ReadLine();

                    // An empty response makes ReadLine return null, so Trim throws and the catch
                    // treats it as a connection failure; the reader and response are closed first.
                    if (CompareVersionStrings(Constants.VersionBuild, newVersion.Trim()))
                        updateAvailable = true;

                    reader.Close();
                    webResponse.Close();
                }
            }
            catch (Exception)
            {
                // Reached when the request, the response or the read throws, including when
                // GetResponse throws on an HTTP error status.
                error = true;
                updateAvailable = false;
                if (showErrors)
                    MessageBox.Show("Unable to contact Midador's website.\n\nPlease verify that you are connected to the internet\nand that no firewalls are restricting this program's access to the internet.", "Failed To Connect", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return updateAvailable;
        }
        public bool UpdateAvailable
            { get { return updateAvailable; } }

        public bool Error
            { get { return error; } }

        /// <summary>
        /// Returns true only when webVersion is strictly newer, e.g. 1.4.9 against 1.5.0 gives true
        /// and 2.0.0 against 1.9.9 gives false. An unparsable string on either side gives false,
        /// with no error set.
        /// </summary>
        bool CompareVersionStrings(string currentVersion, string webVersion)
        {
            int[] thisVersion = new int[3];
            int[] netVersion = new int[3];

            if (!SplitVersionString(currentVersion, thisVersion))
                return false;

            if (!SplitVersionString(webVersion, netVersion))
                return false;

            if (netVersion[0] > thisVersion[0])
                return true;

            if (netVersion[0] == thisVersion[0])
            {
                if (netVersion[1] > thisVersion[1])
                    return true;

                // Build numbers decide only when major and minor are equal: current 1.5.2 against
                // web 1.5.3 gives true, while 1.4.9 against 1.5.0 was already decided by minor.
                if (netVersion[1] == thisVersion[1] && netVersion[2] > thisVersion[2])
                    return true;
            }

            return false;
        }


        bool SplitVersionString(string version, int[] versionData)
        {
            String[] splitString = Regex.Split(version, @"\.");
            if (splitString.Length != 3)
                return false;

            try
            {
                // The length check guarantees exactly three iterations, so versionData needs three
                // slots; a non-numeric or overflowing part makes Int32.Parse throw and the catch
                // returns false.
                for (int i = 0; i < splitString.Length; i++)
                    versionData[i] = Int32.Parse(splitString[i]);
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
