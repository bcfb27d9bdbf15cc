using System;
using System.Collections;

// Folderlist maintains a list with demarcation between the first mail folder, 
// and summary data about each folder being indexed. These summary stats are used mostly
// for setting the progress bar during indexing, but the files indexed count is also used 
// in the status bar.


namespace Evbedex
{
    public class FolderData
    {
        public string Pathname;
        public int TotalFiles;      // These will work for both mail and filesystem
        public int SupportedFiles;
        public int ListedFiles;
        public int IndexedFiles;    // This should be everything except the abandoned files count
        public int AbandonedFiles;
        public bool OnLine;
        public FolderType Type;

        public FolderData(FolderType  t)
        {
            Type = t;
        }
        /// <summary>
        /// Matching is a case-insensitive prefix test, so "c:\\data" also matches "c:\\database".
        /// </summary>
        public bool Contains(string s)
        {
            s = s.ToLower();
            string s2 = Pathname.ToLower();
            if (s.StartsWith(s2)) // Filesystem lookups
            {
                return true;
            }
            return false;
        }
    }

    public class FolderList
    {
        public FolderData[] folderData;
        private bool scanning;
        public int firstEmailFolder;
        public Hashtable extensionsCount;
        public Hashtable extensionsIndexed;

        public FolderList(int i)
        {
            folderData = new FolderData[i];
            scanning = true;
            firstEmailFolder = -1;
            extensionsCount = new Hashtable();
            extensionsIndexed = new Hashtable();
        }

        public int FirstEmailFolder
        {
            get { 
                return firstEmailFolder;
            }
        }

        public int Count
        {
            get {
                return folderData.Length;
            }
        }

        public FolderData this[int i]
        {
            get { 
                return folderData[i];
            }
            set {
                folderData[i] = value;
                // Records the first slot set to a mail folder. Slots assigned later do not move
                // it.
                if (value.Type == FolderType.Mail && firstEmailFolder < 0)
                {
                    firstEmailFolder = i;
                }
            }
        }
        public bool Scanning
        {
            get { 
                return scanning;
            }
            set { 
                scanning = value;
            }
        }

        // Used for doing index time counts per extension
        public void AddExtension(string ext, bool indexed)
        {
            string key = ext.ToLower();
            if (extensionsCount.Contains(key))
            {
                extensionsCount[key] = ((int) extensionsCount[key])+1;
                if (indexed)
                {
                    extensionsIndexed[key] = ((int) extensionsIndexed[key])+1;
                }
            }
            else
            {
                extensionsCount.Add(key, 1);
                if (indexed)
                {
                    extensionsIndexed.Add(key, 1);
                }
                else
                {
                    extensionsIndexed.Add(key, 0);
                }
            }
        }

        // Used at index time.
        public int ExtensionCount(string ext)
        {
            string key = ext.ToLower();
            if (extensionsCount.Contains(key))
            {
                return ((int) extensionsCount[key]);
            }
            return 0;
        }

        // Used at index time.
        public int ExtensionIndexed(string ext)
        {
            string key = ext.ToLower();
            if (extensionsIndexed.Contains(key))
            {
                return ((int) extensionsIndexed[key]);
            }
            return 0;
        }

        // Returns an ordered arraylist of the extensions encountered. (Duplicates removed)
        public ArrayList Extensions
        {
            get
            {
                if (extensionsCount.Count == 0)
                {
                    // Returns null rather than an empty list when no extension has been counted.
                    return null;
                }
                ICollection keys = extensionsCount.Keys;
                ArrayList al = new ArrayList();
                foreach (string key in keys)
                {
                    al.Add(key);
                }
                al.Sort();
                return (al);
            }
        }

        // This is used to set the volume from which the supplemental data file is written
        public bool Contain(InfoEntry e)
        {
            string s;
            FolderType t;
            for (int i=0; i<Count; i++)
            {
                // Selet either the filesystem or mail folder
                if (e.IsFileSystemItem)
                {
                    s = e.sPath;
                    t = FolderType.File;
                }
                else if (e.eType == InfoEntry.Type.Attachment || e.eType == InfoEntry.Type.Email)
                {
                    s = e.sMailFolder;
                    t = FolderType.Mail;           
                }
                else
                {
                    return false;
                }

                if (s.ToLower().StartsWith(folderData[i].Pathname.ToLower()) && folderData[i].Type == t)
                {
                    return true;
                }
            }
            return false;
        }

        public FolderData GetFolderData(string path)
        {
            // Returns the first folder whose path is a case-insensitive prefix, so folder order
            // decides overlaps.
            for (int i=0; i<Count; i++)
            {
                if (path.ToLower().StartsWith(folderData[i].Pathname.ToLower()))
                {
                    return (folderData[i]);
                }
            }
            return null;
        }
    }
}
