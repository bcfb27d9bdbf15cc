using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;

namespace Evbedex
{
	// Maintains a base of information about each file indexed
	public class FileInfoDB
	{
		private Hashtable	hS2E;					// Hashtable of File info. Indexed by name
		private Hashtable	hI2E;         	        // Hashtable of File info. Indexed by number
		public Hashtable	hsExtensions;         	// Hashtable used by the parser to determine if a file
                                                    // extension is desired
		private bool        Valid;			        // For FileInfo database
		private bool		bMerging;
		public int          iCount;					// Number of files indexed
		public int			iLast;					// Last number assigned
		public int			iLastN;				    // Negative numbers are assigned from -1. This is from that.
		public int			iFilesDeleted;			// on update
		public int			iRecordsRead;			// on update
		public int			iRecordsWritten;		// on update
		public int			TotalCount;             // How may names were examined
        public int          BatchCount;             // How many names were examined since last new file file was written
        private int         indexedTotalCount;      // Count of names indexed in this run
        public int			BatchProgress;			// Finished processing this file. May not have indexed it.(Used when an indexing is aborted)
        private int         trueIndexedTotalCount;
		private IndexWriter iw;
		private Database id;
        private DatabaseReader idr;
        public bool ReaderOpen;

		public FileInfoDB(string sFiletypes)  // Filetypes is the comma separated list of extensions to be indexed
		{
		    hS2E = new Hashtable();
            hI2E = new Hashtable();
                            
            // A fresh base starts numbering from zero in both directions.
            iLast = 0;// New entries have odd numbers. Odd- processed, even-not yet processed
            iLastN = 0;
			iFilesDeleted = 0;// Files deleted since last update
			iRecordsRead = 0;
			iRecordsWritten = 0;
			iCount = 0;
			TotalCount = 0;
		    BatchCount = 0;
		    IndexedTotalCount = 0;
		    BatchProgress = 0;
		    SetFileTypes(sFiletypes);
		    ReaderOpen = false;
		}

		// Constructor used by the collections module
		public FileInfoDB()
		{
		    hS2E = new Hashtable();
		    hI2E = new Hashtable();
		    // Number 0 is reserved so that no real entry can take it. The other constructor does
		    // not reserve it.
		    hI2E.Add(0, null);                  // Reserved as an invalid index id.
            iLast = 0;// New entries have odd numbers. Odd- processed, even-not yet processed
            iLastN = 0;
			iFilesDeleted = 0;// Files deleted since last update
			iRecordsRead = 0;
			iRecordsWritten = 0;
			iCount = 0;
			TotalCount = 0;
		    BatchCount = 0;
		    IndexedTotalCount = 0;
		    BatchProgress = 0;
		    ReaderOpen = false;
		}

		// Indexing engine needs this when counting the number of items in the index
	    public int TrueIndexedTotalCount
	    {
	        get { 
                return trueIndexedTotalCount;
            }
	        set { 
                trueIndexedTotalCount = value;
            }
	    }

        // Indexing engine uses this to set the size of the progress bar
        public int IndexedTotalCount
        {
            get
            {
                return indexedTotalCount;
            }
            set
            {
                indexedTotalCount = value;
            }
        }

        // MDIFileSearchForm uses this to set the Items Found count
		public int Count
		{
			get
			{
				return iCount;
			}
		}

		// Used on update
		public int FilesDeleted
		{
			get
			{
				return iFilesDeleted;
			}
		}

        // Used during update to indicate merge has been done
        public bool Merging
        {
            get
            {
                return bMerging;
            }
            set
            {
                bMerging = value;
            }
        }

        public bool OpenInfoReader()
        {
            if (Database.Exists("info"))
            {
                id = new Database("info", null);
                idr = new DatabaseReader();
                String message;
                // On failure ReaderOpen stays false, so every reader-dependent call below becomes
                // a no-op or returns null.
                if (!idr.Open(id, out message, false))
                {
                    return false;
                }
                ReaderOpen = true;
                return true;
            }
            return false;
        }

        //  Close the data base and the database reader
        public void CloseInfoReader()
        {
            if (ReaderOpen)
            {
                ReaderOpen = false;
                idr.Close();
            }
        }

        // Reset reader to the beginning
        public void StartSequentialReader()
        {
            if (ReaderOpen)
            {
                // Rewinds to the start of the entry text, not to the start of the file.
                id.Position = id.IndexTextOffset;
            }
        }

        // Look up a name in the database
        public InfoEntry Lookup(string s)
        {
            if (ReaderOpen)
            {
                return id.LookupInfoDb(s);
            }
            return null;
        }

        // Get the next database entry. Used for sequential access
        public InfoEntry GetNext()
        {
            if (ReaderOpen)
            {
                return id.ReadInfoEntry();
            }
            return null;
        }

		// Open the file for writing
		public  void OpenInfoWriter()
        {
			iw = new IndexWriter();
			iw.Open(Constants.sIndexData,"izz");  // Initial index terms with same length
		}

		// Write an entry to the file
		public void Write(InfoEntry e)
		{
			// Names are assumed to fit in 4096 bytes. The byte length goes out as a short prefix,
			// ahead of the bytes and then the entry text.
			byte[] bName = new byte[4096];
            // There are no windows filename creation APIs for mail items. So no need to convert
            // file name to UTF8
		    int bCount = e.eType == InfoEntry.Type.Email || e.eType == InfoEntry.Type.Attachment
		        ? PdfTools.StandardFonts.GetBytes(e.sMailKey, 0, e.sMailKey.Length, bName, 0)
		        : PdfTools.StandardFonts.GetBytes(e.sPath, 0, e.sPath.Length, bName, 0);

            iw.Write((short)bCount);
            iw.Write(bName, 0, bCount);
			iw.WriteLine(e.ToString());
			iCount++;

		}

		// Close the file
		public void CloseInfoWriter()
		{
			iw.Close();
		}

        // Set the types of files indexed
        public void SetFileTypes(String sExtensions)
        {
            string x = Regex.Replace(sExtensions.ToLower(), ",", " ");
            x = Regex.Replace(x, "\\.", " ");
            x = Regex.Replace(x, "[ \\t\\r\\n]+", " ");
            x = Regex.Replace(x, "^ ", "");
            x = Regex.Replace(x, " $", "");

            String[] exts = Regex.Split(x, " ");
            hsExtensions = new Hashtable();
            foreach (String ext in exts)
            {
                hsExtensions[ext] = true;
            }
        }

		// Used to make a new entry. Path and attributes are verified elsewhere
		public InfoEntry Make(DatabaseWrapper DBW, string s_Path, string s_Title, int iNum)
		{
			InfoEntry t_InfoE;
            t_InfoE = new InfoEntry(iNum, s_Path, s_Title);
			// iLast only ever grows, keeping the highest number assigned.
			if (iNum > iLast)
				iLast = iNum;
			return t_InfoE;
		}


		public InfoEntry Add(DatabaseWrapper DBW, string s_Path, string s_MailID, string s_MailHint, string s_MailFolder, string s_Title, int iNum)
		{   
			InfoEntry t_InfoE;
            String s_Key = s_MailFolder + ":" + s_MailID;
			if (hS2E.Contains(s_Key))
			{
				t_InfoE = (InfoEntry) hS2E[s_Key];
              
			}
			else if (iCount  < Constants.DEFAULT_WIDTH * 2)
			{
				iCount++;
				t_InfoE = new InfoEntry(iNum, s_Path, s_MailID, s_MailHint, s_MailFolder, s_Title);
				hS2E[s_Key] = t_InfoE;
				hI2E.Add(iNum,t_InfoE);
				if (iNum > iLast)
					iLast = iNum;
			}
			else
			{
				t_InfoE = null;
			}
			return t_InfoE;
		}

		/// <summary>
		/// Registers an existing entry. File entries are keyed by lower-cased path; mail entries by
		/// sMailKey, where the first entry with a key keeps the slot. iCount grows even when a
		/// duplicate mail key is skipped. hI2E.Add throws if the number is already present.
		/// </summary>
		public InfoEntry Add(InfoEntry e)
		{
			iCount++;
			// mail entries have a key that is assigned by the outlook message store. Prefix with folder path to 
			// create a unique key.
			if (e.sMailID == null)
                hS2E[e.sPath.ToLower()] = e;
            else
            {
                String mailKey = e.sMailKey;
                if (!hS2E.Contains(mailKey))
                {
                    hS2E[mailKey] = e;
                }
            }
			hI2E.Add(e.iNum,e);
			if (e.iNum > iLast)
				iLast = e.iNum;
			// iLastN tracks the lowest number seen, so the next Demote goes one below it.
			if (e.iNum <= iLastN)
				iLastN = e.iNum;
			return e;
		}
	
		/// <summary>
		/// Only file entries are removed from the name table. Mail entries stay reachable by key
		/// after removal.
		/// </summary>
		public void Remove(InfoEntry e)
		{
			iCount--;
			if (e.sMailID == null)
                hS2E.Remove(e.sPath.ToLower());
			hI2E.Remove(e.iNum);
		}

		// During Delta update any entries that are no longer valid are left in the info file
		// this will cause the file indexer to parse then reparse changed files. After updating the index
		// the number of an entry may only be odd. This insures that the indexer never visits an update more than once 
		// per pass.
		public void Demote(InfoEntry e)
		{
			iCount--;
            hI2E.Remove(e.iNum);
			iLastN--;
			e.iNum = iLastN;
			e.bIndexed = false;
			hI2E.Add(e.iNum,e);
		}

        // Used to renumber a file to an odd number. 
        public void Promote(InfoEntry e, int num, DatabaseWrapper DBW, bool flushPromote)
        {
            if ( flushPromote && ReaderOpen)
            {
                idr.Promote(e,num);
            }
            e.iNum = num;
		    iCount++;
            if (e.iNum > iLast)
                iLast = e.iNum;
        }

        // Used to mark that an entry has been indexed
        public void MarkIndexed(long pos)
        {
            if (ReaderOpen)
            {
                idr.MarkIndexed(pos);
            }
        }

        // Used to flag the fact that an indexing cycle has attemptted to index this file/attachment
        public void UpdateAttempts(InfoEntry e)
        {
            if (ReaderOpen)
            {
                idr.UpdateAttempts(e);
            }
        }

		// Store the entry under its path and its number
		public void Set(string s_Path, InfoEntry t_InfoE)
		{
            // The path key is lower-cased here but not checked against the entry's own path.
            hS2E[s_Path.ToLower()] = t_InfoE;
			hI2E[t_InfoE.iNum] = t_InfoE;
		}

		// Lookup by name is not supported; always reports false
		public bool Contains(string s_Name)
		{
			return false;
		}

		// Lookup by number is not supported; always reports false
		public bool Contains(int i_Num)
		{
			return false;
		}

		// Retrieve the entry , indexed by name
		public InfoEntry Get(string s_Path)
		{
            // Lookups lower-case the path, matching how file entries are stored.
            return (InfoEntry)hS2E[s_Path.ToLower()];
		}

		// Retrieve the entry , indexed by number
		public InfoEntry Get(int i_Num)
		{
			return (InfoEntry) hI2E[i_Num];
		}
	}
}
