/*=================================
 *
 * Settings files, read and written with XmlSerializer
 *
 *=================================*/

using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace Evbedex {
    /// <summary>
    /// Base for one settings file: a subclass passes an empty settings object, which is replaced by
    /// the file's contents or filled by SetDefaults.
    /// </summary>
    public abstract class UserPrefs {
        // Settings related to the logging stuf
        public const int NormalLogging = 0;
        public const int NoLogging = 1;
        public const int ExtendedLogging = 2;

        protected object data;
        private string file;
        public static FHUserPrefs user;
        public static FHemailPrefs email;
        public static FHTabSettings tabs;

        // For filtering out duplicate items during a search.
        public static Hashtable iFilterTheseHash;

        /*=========================================
		 *
		 * Reads in the preferences for a file
		 *
		 *=========================================*/
        public static void Init(string userfile, string emailfile, string tabfile) {
            // Each constructor reads its file at once, so the three files are loaded in this order
            // before any setting is used.
            user = new FHUserPrefs(userfile);
            email = new FHemailPrefs(emailfile);
            tabs = new FHTabSettings(tabfile);
        }

        protected abstract void SetDefaults();

        public UserPrefs(string File, object Data) {
            file = File;
            data = Data;
            // Any failure to open or parse the file, including a missing file, falls back to
            // defaults.
            if (!ReadPrefs()) {
                SetDefaults();
            }
        }

        public void SetFile(string newFile) {
            string oldFile = file;

            file = newFile;
            // The new file is written before the old one is removed, so the settings stay on disk;
            // the old file stays where the write failed or names the same file.
            if (!WritePrefs() || string.Compare(oldFile, file, true) == 0) {
                return;
            }

            try {
                File.Delete(oldFile);
            }
            catch {
            }
            ;
        }

        protected bool ReadPrefs() {
            TextReader reader;

            try {
                reader = new StreamReader(file);

                // The serializer is built from the runtime type of data, so the stored XML must
                // match that subclass's type.
                XmlSerializer serializer = new XmlSerializer(data.GetType());
                data = serializer.Deserialize(reader);

                reader.Close();
            }
            catch (System.Exception) {
                return false;
            }
            return true;
        }

        public bool WritePrefs() {
            TextWriter writer;

            try {
                // false overwrites the whole file rather than appending.
                writer = new StreamWriter(file, false);

                XmlSerializer serializer = new XmlSerializer(data.GetType());
                serializer.Serialize(writer, data);

                writer.Close();
            }
            catch (System.Exception) {
                return false;
            }
            return true;
        }
    }
    ;
}
;
