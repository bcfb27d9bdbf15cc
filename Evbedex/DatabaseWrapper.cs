using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Security;

namespace Evbedex
{
    /// <summary>
    /// DatabaseWrapper provides a one-stop interface to all databases.
    /// An instance of DatabaseWrapper can open each of them, read the 
    /// information about available databases, and look up text in them.
    /// </summary>
    public class DatabaseWrapper
    {
        public Database PrimaryDb;
        public Database SecondaryDb;
        public Database InfoDb;
        DatabaseReader Primary;
        DatabaseReader Secondary;
        DatabaseReader Info;
        public bool ReaderIsOpen;
        public bool PrimaryDbAvailable;
        public bool SecondaryDbAvailable;
        public bool InfoDbAvailable;
        // The total Info count is not used anywhere.
        private int infoCount;
        Hashtable Int2InfoEntry;
        ModifiedFilenumAssoc[] FileDates;
        int FileDatesIndex;
        public Virtual.VirtualBitArray FileAbandonedFlags;
        public Virtual.VirtualBitArray FileIndexedFlags;

        /// <summary>The only initialization is to determine
        /// what Database objects are available on this
        /// computer.  Further initialization is performed by
        /// OpenDatabaseReader</summary>
        public DatabaseWrapper()
        {
            PrimaryDbAvailable = Database.Validate("primary");
            SecondaryDbAvailable = Database.Validate("secondary");
            InfoDbAvailable = Database.Validate("infd");
            // The availability result for "infd" is overwritten, so InfoDbAvailable is always
            // false after construction until OpenDatabaseReader runs.
            InfoDbAvailable = false;
            ReaderIsOpen = false;
            Int2InfoEntry = new Hashtable();
            FileAbandonedFlags = new Virtual.VirtualBitArray();
            FileIndexedFlags = new Virtual.VirtualBitArray();
        }
        public event MoveInfoEventHandler MoveInfo;

        public void DeleteDatabase()
        {
            lock (this)
            {
                // The readers are closed first so that their file handles are released before the
                // database files are deleted.
                if (ReaderIsOpen)
                {
                    CloseDatabaseReader();
                }
                PrimaryDbAvailable = false;
                SecondaryDbAvailable = false;
                InfoDbAvailable = false;
                Database.CleanupAppDir();
                Database.Delete("primary");
                Database.Delete("secondary");
                Database.Delete("info");
                Database.Delete("infd");
                Index.Delete("infd");
                // Must delete log manually.  It is not created by the index code, and
                // because it is managed from a different directory, the index code
                // can't delete it safely.
                File.Delete(Constants.sIndexData + @"\fhs.log");
				// Cause the list of Folders to be reset:
				if (FHMain.EBS != null) FHMain.EBS.Builder.Folders = null;
            }
        }
        public void MoveDatabase(String newLocation)
        {
            bool app;
            bool acp;
            bool aip;
            lock (this)
            {
                if (ReaderIsOpen)
                {
                    CloseDatabaseReader();
                }
                // The availability flags are saved, then cleared while files move so that no other
                // caller uses the databases mid-move. They are put back afterwards.
                app = PrimaryDbAvailable;
                acp = SecondaryDbAvailable;
                aip = InfoDbAvailable;
                PrimaryDbAvailable = false;
                SecondaryDbAvailable = false;
                InfoDbAvailable = false;
                Database.CleanupAppDir();
                // Progress text goes to MoveInfo through FHMain.EBS.G.Invoke. Unlike the Folders
                // reset below, this does not check EBS for null first.
                FHMain.EBS.G.Invoke(MoveInfo, "Moving primary database...", false);
                Database.Move("primary", newLocation);
                FHMain.EBS.G.Invoke(MoveInfo, "Moving secondary database...", false);
                Database.Move("secondary", newLocation);
                FHMain.EBS.G.Invoke(MoveInfo, "Moving info database...", false);
                Database.Move("info", newLocation);
                Index.Move("info", newLocation);
                Index.Move("infd", newLocation);
				// Cause the list of Folders to be reset:
				if (FHMain.EBS != null) FHMain.EBS.Builder.Folders = null;
                PrimaryDbAvailable = app;
                SecondaryDbAvailable = acp;
                InfoDbAvailable = aip;
            }
        }

        /// <summary>(Useless) Things read from the Info.db section</summary>
        public int InfoCount
        {
            get
            {
                return infoCount;
            }
        }

        /// <summary>Gets primary and secondary
        /// databases ready for reading in this sequence.</summary>
        public bool OpenDatabaseReader(TextBox w_tw, out string sCreatorVersion)
        {
            PrimaryDbAvailable = Database.Validate("primary");
            SecondaryDbAvailable = Database.Validate("secondary");
            InfoDbAvailable = Database.Validate("infd");
            sCreatorVersion = "none";
            if (PrimaryDbAvailable)
            {
                PrimaryDb = new Database("primary", w_tw);
                Primary = new DatabaseReader();
                // If the primary fails to open, it returns false before the secondary is tried,
                // and ReaderIsOpen stays false.
                if (!Primary.Open(PrimaryDb, out sCreatorVersion, true))
                    return false;
            }
            if (SecondaryDbAvailable)
            {
                SecondaryDb = new Database("secondary", w_tw);
                Secondary = new DatabaseReader();
                if (!Secondary.Open(SecondaryDb, out sCreatorVersion, true))
                    return false;
            }
            if (InfoDbAvailable)
            {
                // This loads the date table and the flag arrays from infd.il, read shared with
                // other readers.
                ReadFastInfo(true);
            }
            ReaderIsOpen = true;
            return true;
        }

        private void ReadFastInfo(bool shared)
        {
            BinaryReader il;
            if (shared)
            {
                il = new BinaryReader(new FileStream(Constants.sIndexData + @"\infd.il",
                    FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            else
            {
                il = new BinaryReader(new FileStream(Constants.sIndexData + @"\infd.il",
                    FileMode.Open));
            }
            // The header is four Int64 values: a skipped one, then the counts of date entries,
            // abandoned flags and indexed flags. The data sections follow in that order.
            il.ReadInt64();
            long nfd = il.ReadInt64();
            long nfa = il.ReadInt64();
            long nfif = il.ReadInt64();
            FileDates = new ModifiedFilenumAssoc[nfd];
            for (int i=0; i<nfd; i++)
            {
                // Each date entry is DateTime ticks (Int64) followed by a file number (Int32), 12
                // bytes per entry.
                long tin = il.ReadInt64();
                int fin = il.ReadInt32();
                FileDates[i] = new ModifiedFilenumAssoc(new DateTime(tin), fin);
            }
            FileAbandonedFlags = new Virtual.VirtualBitArray();
            for (int i=0; i<nfa; i++)
            {
                FileAbandonedFlags[i] = il.ReadBoolean();
            }
            FileIndexedFlags = new Virtual.VirtualBitArray();
            for (int i=0; i<nfif; i++)
            {
                FileIndexedFlags[i] = il.ReadBoolean();
            }
            il.Close();
        }

        /// <summary>Reads the file info records in the Database.
        /// The first time through, will read the first record, and subsequently
        /// the next record.  Returns null at the end of the Info Database.</summary>
        public InfoEntry GetInfoFirst2()
        {
            InfoEntry e = null;
            if (InfoDbAvailable && Info != null)
            {
                e = Info.GetInfoFirst();
            }
            return e;
        }
        public InfoEntry GetInfoNext2()
        {
            InfoEntry e = null;
            if (InfoDbAvailable && Info != null)
            {
                e = Info.GetInfoNext();
            }
            return e;
        }
        public InfoEntry GetInfoInfo2(int filenum)
        {
            InfoEntry e = null;
            if (InfoDbAvailable && Info != null)
            {
                e = Info.GetInfo(filenum);
            }
            return e;
        }

        public InfoEntry GetInfoFirst(DateTime mod1, DateTime mod2, Efs efs)
        {
            // Binary search in FileDates
            if (FileDates == null || FileDates.Length == 0) 
                return null;
            ModifiedFilenumAssoc finder = new ModifiedFilenumAssoc(mod1, 0);
            // FileDates is ordered by Modified, as ModifiedFilenumAssoc.CompareTo requires for
            // BinarySearch. A miss gives the complement of the insertion point.
            int mid = Array.BinarySearch(FileDates, finder);
            if (mid < 0)
                mid = ~mid;
            if (mid >= FileDates.Length)
                return null;
            // This walks back over earlier entries on the same calendar day as mod1 or later.
            // Equal dates may sit before the entry found.
            while (mod1.Date <= FileDates[mid].Modified.Date)
            {
                if (mid == 0)
                {
                    // At index 0, mid becomes -1 so that the mid++ below lands on 0.
                    mid--;
                    break;
                }
                mid--;
            }
            mid++;
            if (mod1.Date <= FileDates[mid].Modified.Date &&
                FileDates[mid].Modified.Date <= mod2.Date)
            {
                InfoEntry e = new InfoEntry(efs, FileDates[mid].Filenum);
                // FileDatesIndex holds the cursor that GetInfoNext moves forward from.
                FileDatesIndex = mid;
                // A constructor result is never null, so GetInfoNext is not reached from here.
                if (e == null)
                    e = GetInfoNext(mod2, efs);
                return e;
            }
            return null;
        }
        public InfoEntry GetInfoNext(DateTime mod, Efs efs)
        {
            // Binary search finds the first of the items in the range
            // and then GetInfoFirst gets things started.
            if (FileDates == null) return null;
            InfoEntry e = null;
            while (e == null)
            {
                FileDatesIndex++;
                if (FileDatesIndex >= FileDates.Length) return null;
                // Dates are compared by calendar day only, so every entry on mod's day is
                // included. The first later entry ends the scan, because FileDates is sorted.
                if (FileDates[FileDatesIndex].Modified.Date <= mod.Date)
                {
                    e = new InfoEntry(efs, FileDates[FileDatesIndex].Filenum);
                    if (e != null)
                        return e;
                }
                else
                {
                    return null;  // Time to go home.
                }
            }
            return null;
        }
        public InfoEntry GetRemoteInfo(int fnum)
        {
            return null;
        }

        /// <summary>Remote reading is not supported: reports a file length
        /// of 0 and returns 0 bytes read.</summary>
        public int ReadRemoteEfs(int fnum, byte[] buff, int start, int blen,
            long pos, out long flen)
        {
            flen = 0;
            return 0;
        }
        public long GetRemoteLength(int fnum)
        {
            return 0;
        }

        public bool GetFileAbandonedFlag(int fnum)
        {
            if (FileAbandonedFlags == null)
                return false;
            // File numbers beyond the loaded flags read as false.
            return fnum < FileAbandonedFlags.Count ? 
            FileAbandonedFlags [fnum] : false;
        }

        public bool GetFileIndexedFlag(int fnum)
        {
            if (FileIndexedFlags == null)
                return false;
            return fnum < FileIndexedFlags.Count ?
                FileIndexedFlags [fnum] : false;
        }

        /// <summary>Returns the number of files in the info database.
        /// If that database is not available this will
        /// return 0.</summary>
        public int IndexableFileCount
        {
            get
            {
                if (InfoDbAvailable)
                    return InfoDb.IndexableFileCount;
                else
                    return 0;
            }
        }

        /// <summary>Gets the number of files so far indexed.
        /// Returns 0 if no databases are available at all (no indexes have been started).
        /// The secondary database is preferred over the primary one.</summary>
        public int IndexedFileCount
        {
            get
            {
                if (SecondaryDbAvailable && Secondary != null)
                {
                    return Secondary.IndexedFileCount;
                }
                else if (PrimaryDbAvailable && Primary != null)
                {
                    return Primary.IndexedFileCount;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>This is the main entry to the Query function for EBS, and returns
        /// an array list of results that highlight what is where, without isolating the
        /// text matched.</summary>
        public ArrayList Lookup(String Text)
        {
            ArrayList p = null, s = null, r = null;
            if (Primary != null) p = Primary.Lookup(Text);
            if (Secondary != null) s = Secondary.Lookup(Text);
            // r is always null here, so the server records are never merged in. With one side
            // missing, the other list is returned as is.
            if (s == null && r == null) return p;
            if (p == null && r == null) return s;
            if (p == null && s == null) return r;
            // Merge
            ArrayList la = new ArrayList();
            // la starts as a copy of the primary hits. The merge below assumes both lists are
            // sorted by filenum.
            foreach (IndexRecord en in p)
            {
                la.Add(en);
            }
            int i = 0;
            int j = 0;
            ArrayList res = new ArrayList();
            while (i < s.Count && j < la.Count)
            {
                IndexRecord a = (IndexRecord)s[i];
                IndexRecord b = (IndexRecord)la[j];
                if (a.filenum < b.filenum)
                {
                    res.Add(a);
                    i++;
                }
                else if (a.filenum > b.filenum)
                {
                    res.Add(b);
                    j++;
                }
                else
                {
                    // We are usually merging the new and the old, and want the most
                    // recent version of the info available.
                    res.Add(b);
                    i++;
                    j++;
                }
            }
            while (i < s.Count)
            {
                IndexRecord a = (IndexRecord)s[i];
                res.Add(a);
                i++;
            }
            while (j < la.Count)
            {
                IndexRecord b = (IndexRecord)la[j];
                res.Add(b);
                j++;
            }
            // The merged result replaces the primary copy in la.
            la.Clear();
            foreach (IndexRecord rp in res)
            {
                la.Add(rp);
            }
            if (r != null)
            {
                foreach (IndexRecord sr in r)
                {
                    sr.server = true;
                    la.Add(sr);
                }
            }
            return la;
        }

        public void CloseDatabaseReader()
        {
            if (Primary != null)
            {
                Primary.Close();
                Primary = null;
            }
            if (Secondary != null)
            {
                Secondary.Close();
                Secondary = null;
            }
            // This checks InfoDb but closes Info, and neither is set in the code shown.
            if (InfoDb != null)
            {
                Info.Close();
                Info = null;
            }
            ReaderIsOpen = false;
        }
    }
    public class ModifiedFilenumAssoc : IComparable
    {
        public DateTime Modified;
        public int Filenum;
        public ModifiedFilenumAssoc(DateTime mod, int fnum)
        {
            Modified = mod;
            Filenum = fnum;
        }
        /// <summary>
        /// Only Modified is compared, so entries with the same time compare equal whatever their
        /// Filenum.
        /// </summary>
        public int CompareTo(Object o)
        {
            return Modified.CompareTo(((ModifiedFilenumAssoc)o).Modified);
        }
    }
}
