using System;

using Exception = System.Exception;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using Evbedex.GUI;

namespace Evbedex
{
	/// <summary>
	/// Keeps scan and build state between calls, so Init must come first, then a scan through the
	/// public GetDirs, then DoBuild on a worker thread.
	/// </summary>
	public class Builder
	{
		/// <summary>
		/// Directory in which IndexWriter opens the temp and merged index files; build_index_batch
		/// also copies it into Constants.sIndexData, which WriteIdxFile uses when it opens its
		/// writer.
		/// </summary>
		public string IndexDirPath;
		/// <summary>
		/// Passed to the FileInfoDB constructor when OpenInfoWriter creates NextInfoDB.
		/// </summary>
		string FileTypes;

		/// <summary>
		/// Laid out by Init as the file directories first, then one slot per Outlook include
		/// folder, then a last slot for mail attachments; the folder numbers stored in entries
		/// index this list.
		/// </summary>
		public FolderList Folders;

		/// <summary>
		/// Created empty by Init; the directory walk skips a subdirectory when its full path string
		/// is in this list, compared exactly.
		/// </summary>
		ArrayList ExcludeFolders;

		/// <summary>
		/// Per-step count of newly indexed items per folder number; it is added into Folders only
		/// after a database swap succeeds, so a cancelled step leaves the folder totals unchanged.
		/// </summary>
		public int[] IncFoldersIndexed;
		/// <summary>
		/// Per-step count of newly indexed items per extension, keyed by the lowercased extension
		/// string and holding boxed Int32 values.
		/// </summary>
		public Hashtable IncExtensionsIndexed;

		/// <summary>
		/// Created fresh at the start of every scan; it supplies the online checks and the
		/// NetworkAccessPause calls made before network paths are touched.
		/// </summary>
		public LogicalDrives Drives;

		int lowestAvailableFilenum;
		int lastFileFiltered = 0;

		/// <summary>
		/// Set from outside while a build runs; PauseCheck blocks the build thread while this is
		/// true.
		/// </summary>
		public bool PauseBuild;
		/// <summary>
		/// Checked before PauseBuild, so a busy-system pause takes precedence over a user pause.
		/// </summary>
		public bool PauseBuildBusy;
		/// <summary>
		/// Set by get_next_file_num together with IndexedFileCount once the indexed count reaches
		/// Constants.DEFAULT_WIDTH; after that no more entries are handed out for indexing.
		/// </summary>
		public bool ReachedMaxFiles;

		public int IndexedFileCount;


		/// <summary>
		/// Raised only when something has subscribed; the same delegate is also passed into
		/// IndexWriter.Merge and GenerateIndexTable so they can report progress.
		/// </summary>
		public event FHStatusBarUpdateEventHandler UpdateStatusBar;
		public event MainForm.IndexingMenuUpdateEventHandler UpdateIndexingMenu;


		/// <summary>
		/// Handed to the Database constructors and to OpenDatabaseReader as their trace target.
		/// </summary>
		TextBox tw;

		/// <summary>
		/// The filter thread for the file being indexed; it is public so other code can reach it
		/// while it runs, and is set back to null once the join returns.
		/// </summary>
		public System.Threading.Thread tFilter;
		int IdxNumber;

		/// <summary>
		/// Status text that show_indexing_status reports as the current file name; PauseCheck saves
		/// it before a pause and restores it afterwards.
		/// </summary>
		public string CurrentTask;

		/// <summary>
		/// The in-memory term table for the current batch; build_index_batch creates it, and it
		/// collects terms from several files until it is Full or the batch ends, when WriteIdxFile
		/// writes it to disk.
		/// </summary>
		IndexBuilder MemIb;

		/// <summary>
		/// The store of extracted text, addressed by file number; EfsFileInfo(Efs, n) tells whether
		/// text exists for file n.
		/// </summary>
		Efs Efs;

		/// <summary>
		/// True when "txt" is not among the selected extensions; in that case textFS is not used to
		/// admit files that would otherwise be rejected.
		/// </summary>
		bool noText;
		/// <summary>
		/// Set up by the public GetDirs; SupportedType, SelectedType, AddMailAttachment and
		/// create_idx_file all call it, so a scan must run on this Builder before any of them.
		/// </summary>
		FileSel textFS;

		/// <summary>
		/// The info database that the current scan writes into; every entry seen is written to it,
		/// and morph_info_to_db later turns it into "izz".
		/// </summary>
		FileInfoDB NextInfoDB;

		bool recycleEmailFromOldInfo = true;




		/// <summary>
		/// One bit per file number, set for items seen in this scan or indexed in this build;
		/// DeleteObsoleteRecords treats a clear bit as a number whose stored text can be dropped.
		/// </summary>
		Virtual.VirtualBitArray SrcExists;
		/// <summary>
		/// Word count per file number, copied from entries during the scan and from create_idx_file
		/// while indexing.
		/// </summary>
		Virtual.VirtualIntArray WordCounts;

		/// <summary>
		/// A word in this table gets no single-word index entry, although it still takes part in
		/// phrases.
		/// </summary>
		Hashtable hsSkipWords;

		Regex regMailFile = new Regex(@"(\.mbx|\.dbx)$", RegexOptions.IgnoreCase);
		Regex regColon = new Regex(@":");
		Regex regW = new Regex(@"[\t\r ]+");

		// Builder constructor.. handles initialization of vars, etc.
		public Builder()
		{
		}

		/// <summary>
		/// Lays out the folder list and resets the build state. For example, 2 directories and 3
		/// Outlook include folders give 6 slots: 0 and 1 for files, 2 to 4 for mail and 5 for
		/// attachments, which GetMail reaches as Folders.Count - 1.
		/// </summary>
		public void Init(string index_dir, string[] directories, string file_types, TextBox trace, Efs EFS)
		{
			this.IndexDirPath = index_dir;
			FileTypes = file_types;

			ExcludeFolders = new ArrayList();

			// The extra slot is the attachment folder, which has no path of its own.
			Folders = new FolderList( directories.Length
				+ UserPrefs.email.includeFolders.Count + 1 );
			int k = 0;
			for (; k < directories.Length; k++)
			{
				Folders[k] = new FolderData(FolderType.File);
				Folders[k].Pathname = directories[k];
			}
			int j = k;

			ArrayList fm = UserPrefs.email.includeFolders;
			for (k = 0; k < fm.Count; k++)
			{
				Folders[j] = new FolderData(FolderType.Mail);
				Folders[j].Pathname =
					((FHemailPrefs.FHMailFolder) fm[k]).folderName;
				j++;
			}

			Folders[j] = new FolderData(FolderType.Attach);
			Folders[j].Pathname = "";

			// CancelBuild is a shared static value, so clearing it here lets a new build start
			// after an earlier one was cancelled.
			Constants.CancelBuild = false;
			PauseBuild = false;
			PauseBuildBusy = false;

			build_skip_words();

			Efs = EFS;

			CurrentTask = "Idle.";
			lastFileFiltered = 0;

			// Fresh arrays, so flags and counts from an earlier run do not carry into this one.
			SrcExists = new Virtual.VirtualBitArray();
			WordCounts = new Virtual.VirtualIntArray();
		}

		/// <summary>
		/// Must run before any discover or mail method writes entries, and CloseInfoWriter must run
		/// before morph_info_to_db reads NextInfoDB.
		/// </summary>
		public void
				OpenInfoWriter()
		{
			NextInfoDB = new FileInfoDB(FileTypes);
			NextInfoDB.OpenInfoWriter();
		}

		public void
				CloseInfoWriter()
		{
			NextInfoDB.CloseInfoWriter();
		}


		public int
				LowestAvailableFilenum
		// public properties
		{
			get
			{
				return lowestAvailableFilenum;
			}
			set
			{
				lowestAvailableFilenum = value;
			}
		}


		/// <summary>
		/// NewFiles holds the boxed long info-file positions that build_index_batch collected from
		/// get_next_file_num. The build steps call this only after the new index has been built and
		/// no cancel was seen, so a cancelled batch stays unindexed and is picked up on the next
		/// run.
		/// </summary>
		public void
				SetIndexedFlags(FileInfoDB Info, ArrayList NewFiles)
		{
			foreach (long o in NewFiles)
			{
				Info.MarkIndexed(o);
			}
		}


		// Functions for the incremental increments to indexed totals
		//
		void InitIncIndexed()
		{
			// Called at the start of every build step, so the per-step counters begin at zero for
			// that step.
			IncFoldersIndexed = new int[Folders.Count];
			for (int k = 0; k < IncFoldersIndexed.Length; k++)
			{
				IncFoldersIndexed[k] = 0;
			}

			IncExtensionsIndexed = new Hashtable();
		}

		/// <summary>
		/// For example, two ".doc" files indexed from folder 0 leave IncFoldersIndexed[0] at 2 and
		/// IncExtensionsIndexed["doc"] at 2.
		/// </summary>
		void IncIndexed(int foldernum, string ext)
		{
			IncFoldersIndexed[foldernum]++;

			if (IncExtensionsIndexed.Contains(ext))
				IncExtensionsIndexed[ext] =
					(Int32) IncExtensionsIndexed[ext] + 1;
			else
				IncExtensionsIndexed.Add(ext, 1);
		}

		/// <summary>
		/// The folder counters are zeroed here, but the extension table is only emptied by
		/// InitIncIndexed; that is why every step calls InitIncIndexed before it begins.
		/// </summary>
		void AddFoldersIndexed()
		{
			int k;

			for (k = 0; k < IncFoldersIndexed.Length; k++)
			{
				Folders[k].IndexedFiles += IncFoldersIndexed[k];
				IncFoldersIndexed[k] = 0;
			}

			ICollection ext_keys = IncExtensionsIndexed.Keys;
			foreach (string ext in ext_keys)
			{
				if (Folders.extensionsIndexed.Contains(ext))
				{
					Folders.extensionsIndexed[ext] =
						(Int32) Folders.extensionsIndexed[ext]
						+ (Int32) IncExtensionsIndexed[ext];
				}
				else
				{
					Folders.extensionsIndexed.Add(ext,
						(Int32) IncExtensionsIndexed[ext]);
				}
			}
		}


		/// <summary>
		/// Nothing is shown while the batch progress is past the batch count. The indexed figure
		/// combines the stored total with the batch's progress: 1200 already indexed plus
		/// RegionValue 30 shows 1230.
		/// </summary>
		public void
				show_indexing_status(FileInfoDB Info, int RegionValue)
		{
			if (UpdateStatusBar != null)
			{
				FHStatusBarInfo info;

				info = new FHStatusBarInfo();
				if (Info.BatchProgress > Info.BatchCount)
					return;
				if (Info.Merging)
				{
					info.Mode = FHStatusBarMode.Progress;
					info.ProgressMessage = "Merging indices for the current batch";
				}
				else
					info.Mode = FHStatusBarMode.Indexing;
				info.BatchProgress = RegionValue;

				info.BatchTotal = Info.BatchCount;
				info.IndexedFileCount = Info.IndexedTotalCount + RegionValue;
				info.TotalFileCount = Info.TotalCount;
				info.CurrentFileName = CurrentTask;

				UpdateStatusBar(this, info);
			}
		}

		public void
				show_scanning_status(string s)
		{
			if (UpdateStatusBar != null)
			{
				FHStatusBarInfo info;

				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.Scanning;
				info.ScanFileName = s;

				UpdateStatusBar(this, info);
			}
		}


		public void
				show_rewrite_status()
		{
			if (UpdateStatusBar != null)
			{
				FHStatusBarInfo info;
				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.Rewrite;
				UpdateStatusBar(this, info);
			}
		}

		public void
				show_compression_status()
		{
			if (UpdateStatusBar != null)
			{
				FHStatusBarInfo info;
				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.Compressing;
				UpdateStatusBar(this, info);
			}
		}

		// Call this to build an index invisibly
		public
			bool DoBuild(
				DatabaseWrapper DBW
				, FileInfoDB Info
				, bool Compress
				)
		// Checks the info file for unindexed files and
		// indices them and incorporates them into the master indices.
		//
		// This is a lengthy running method, and the caller should create a
		// thread to run this
		//
		{
			// A return value of true means the build stopped on a cancel; a run that completes
			// returns false.
			CurrentTask = "Initializing.";

			if (!Directory.Exists(Constants.sIndexData + @"\temp\"))
			{
				Directory.CreateDirectory(Constants.sIndexData + @"\temp\");
			}

			// Execute a 3-step process for the index.
			//
			// First build the primary database from the initial list of files.
			// Then for each batch, build a whole new index and immediately merge
			// it with the primary database.  If there are many batches, the number
			// of files per batch gradually increases to reduce the merging overhead.
			// 
			// The last step is to delete obsolete records from the database, at which
			// time the primary and secondary databases are also merged.
			//

			int start, nstart;
			int batch_size;

			// With more than 2000 files indexed, batches start at a tenth of Info.Count but at
			// least 25, so a Count of 5000 gives 500 and a Count of 100 gives 25. Otherwise they
			// start at 8.
			if (Info.IndexedTotalCount > 2000)
				batch_size = Math.Max(25, Info.Count / 10);
			else
				batch_size = 8;
			// Info.StartSequentialReader runs once below, so each batch continues reading where
			// the previous one stopped; start mainly acts as the "more to do" marker for the loop.
			start = 1;

			bool compress_all;
			bool Build_2ndary = false;
			int ib_count = 0;

			Info.StartSequentialReader();

			// Without a valid primary the primary is rebuilt from scratch, and Build_2ndary,
			// passed on as do_all, lets later batches also pick entries that are already flagged
			// as indexed.
			if (!Database.Validate("primary"))
			{
				Build_2ndary = true;
				IdxNumber = 1;
				start = BuildFreshPrimary(DBW, Info, start,
					batch_size);
				ib_count++;
			}

			// Without a valid secondary, the first loop batch builds a fresh secondary instead of
			// merging into one.
			compress_all = !Database.Validate("secondary");

			// Together with the doubling at the top of the loop, the first loop batch is four
			// times the starting size (8 becomes 16, then 32), and later batches keep doubling
			// until they reach Constants.MAX_BATCH_SIZE.
			batch_size *= 2;

			IdxNumber = 1;
			// The batch methods return 0 on a cancel or when the reader runs dry. Otherwise they
			// return one past the last item: if a batch stops at its size limit on item 40, the
			// next start is 41.
			while (start > 0)
			{
				PauseCheck();

				if (Constants.CancelBuild)
				{
					CurrentTask = "Stopped.";
					return true;
				}

				if (batch_size < Constants.MAX_BATCH_SIZE)
					batch_size *= 2;
				else
					batch_size = Constants.MAX_BATCH_SIZE;

				if (compress_all)
				{
					nstart = BuildFreshSecondary(DBW, Info, start,
						batch_size, Build_2ndary);
					compress_all = false;
				}
				else
				{
					nstart = BuildAndMergeSecondary(DBW, Info, start,
						batch_size, Build_2ndary);
				}
				start = nstart;

				if (Constants.CancelBuild)
				{
					CurrentTask = "Stopped.";
					return true;
				}

				// Once the secondary grows larger than the primary, it is folded into the primary,
				// and compress_all makes the next batch start a new secondary.
				if (Database.Exists("secondary") &&
					Database.Exists("primary") &&
					Database.GetLength("secondary")
					> Database.GetLength("primary"))
				{
					show_rewrite_status();
					MergePrimaryAndSecondary(DBW, Info);
					compress_all = true;
				}

				if (Constants.CancelBuild)
				{
					CurrentTask = "Stopped.";
					return true;
				}

				IdxNumber = 1;
				ib_count++;
			}

			if (!Constants.CancelBuild)
			{
				if (Database.Exists("secondary") && Database.Exists("primary"))
				{
					long pfsize = Database.GetLength("primary");
					long sfsize = Database.GetLength("secondary");
					// After the last batch the two databases are also merged when the secondary is
					// over SECONDARY_MERGE_LIMIT or when the user preference asks for it.
					if (sfsize > pfsize || sfsize > Constants.SECONDARY_MERGE_LIMIT
						|| UserPrefs.user.IndexMergeOn)
					{
						show_rewrite_status();
						MergePrimaryAndSecondary(DBW, Info);
						compress_all = true;
					}
				}

				if (Constants.CancelBuild)
				{
					CurrentTask = "Stopped.";
					return true;
				}
			}

			if (!Constants.CancelBuild)
			{
				DeleteObsoleteRecords(DBW, Info, Compress);

				// The files of this pass got their numbers and indexed flags in "info" as they
				// were indexed, after the scan wrote "infd" from "izz", so "infd" is written again.
				int lastfile;
				// The reader is opened on the info database before the fast file and the date,
				// abandoned and indexed flags are copied from Info.
				Database InfoDb = new Database("info", tw);
				DatabaseReader source = new DatabaseReader();
				source.OpenIndexText(InfoDb);
				InfoDb.CreateFastFile(Info, out lastfile);
				InfoDb.CopyFileDates(Info, lastfile);
				InfoDb.CopyFileAbandoned(Info);
				InfoDb.CopyFileIndexed(Info);
				source.Close();
				// Closing the search reader under the lock keeps the search side from holding
				// "infd" open while it is deleted and replaced.
				lock (DBW)
				{
					if (DBW.ReaderIsOpen)
						DBW.CloseDatabaseReader();
					Database.Delete("infd");
					Database.Rename("izd", "infd");
				}
			}


			if (Constants.CancelBuild)
			{
				CurrentTask = "Stopped.";
				return true;
			}

			if (Constants.CancelBuild)
			{
				CurrentTask = "Stopped.";
			}
			else
			{
				CurrentTask = "Idle.";
			}


			// Reached only when no cancel was seen by the earlier checks; the early "Stopped."
			// returns skip this cleanup.
			Database.CleanupAppDir();

			return Constants.CancelBuild;
		}




		/// <summary>
		/// Puts the files written by morph_info_to_db in place. The search reader is closed under
		/// the same lock that the search side takes, so it cannot read the old files while they are
		/// deleted and renamed.
		/// </summary>
		public void ReplaceInfoDB(DatabaseWrapper DBW)
		{
			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("info");
				Database.Rename("izz", "info");

				Database.Delete("infd");
				Database.Rename("izd", "infd");

			}
		}


		// This function creates a starting database from an index that contains
		// all of the files.
		int BuildFreshPrimary(DatabaseWrapper DBW,
			FileInfoDB Info,
			int FileNum,
			int BatchSize)
		{
			// Builds the first batch straight into a new primary, after clearing the stored text,
			// and returns the start for the next batch, or 0 when cancelled.
			ArrayList new_files;
			int next;
			int count;


			Info.Merging = false;

			InitIncIndexed();

			// The database flags are cleared so the search side stops using them. The text store
			// at EFS_PATH is deleted, ignoring failure, and reopened empty.
			lock (DBW)
			{
				DBW.PrimaryDbAvailable = false;
				DBW.SecondaryDbAvailable = false;
				DBW.InfoDbAvailable = false;
				Efs.Close();
				try
				{
					System.IO.File.Delete(Constants.EFS_PATH);
				}
				catch { }
				Efs.Open(Constants.EFS_PATH, false);
			}

			// The batch's merged index lands in "dzz", which becomes "primary" only if the whole
			// step succeeds.
			count = build_index_batch(DBW, Info, FileNum, BatchSize, true,
				"dzz", out next, out new_files);

			Info.Merging = true;

			PauseCheck();

			// don't bother to keep the database if the user cancels the operation

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return 0;
			}

			// A zero count (nothing pending, or the file limit reached) leaves the existing
			// databases untouched and only passes next on.
			if (count == 0)
			{
				System.GC.Collect();
				return next;
			}

			Info.IndexedTotalCount += new_files.Count;

			morph_index_to_db(Info, "dzz");

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return 0;
			}

			CurrentTask = "Final processing for current batch.";

			SetIndexedFlags(Info, new_files);

			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("primary");
				// A fresh primary replaces any secondary, so the secondary is flagged as
				// unavailable.
				Database.Rename("dzz", "primary");

				DBW.PrimaryDbAvailable = true;
				DBW.SecondaryDbAvailable = false;

				AddFoldersIndexed();
			}

			System.GC.Collect();
			return next;
		}


		// This function creates a brand new database, which is used to replace
		// an existing database by the caller.  This method may take some seconds
		// to run, thus it is desirable to create a thread that calls it.
		int BuildFreshSecondary(DatabaseWrapper DBW,
			FileInfoDB Info,
			int FileNum,
			int BatchSize,
			bool BuildAll)
		{
			// Same flow as BuildFreshPrimary, except that the text store is kept and the result
			// replaces "secondary" instead of "primary".
			ArrayList new_files;
			int next;
			int count;


			Info.Merging = false;

			InitIncIndexed();

			count = build_index_batch(DBW, Info, FileNum, BatchSize, BuildAll,
				"dzz", out next, out new_files);

			PauseCheck();

			// don't bother to keep the database if the user cancels the operation

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return 0;
			}

			if (count == 0)
			{
				System.GC.Collect();
				return next;
			}

			Info.IndexedTotalCount += new_files.Count;

			morph_index_to_db(Info, "dzz");

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return 0;
			}

			CurrentTask = "Final processing for current batch.";

			SetIndexedFlags(Info, new_files);

			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("secondary");
				Database.Rename("dzz", "secondary");

				DBW.SecondaryDbAvailable = true;

				AddFoldersIndexed();
			}

			System.GC.Collect();
			return next;
		}



		// This function indexes a batch into a new database and merges it
		// with the secondary database, which is then deleted and replaced
		// with the merged database.
		// 
		// Deletion of files is not supported here, and must be done 
		// on extraordinary occasions via another function

		int BuildAndMergeSecondary(DatabaseWrapper DBW,
			FileInfoDB Info,
			int FileNum,
			int BatchSize,
			bool BuildAll)
		{
			// The batch is indexed into "newsecondary" and merged with the current secondary into
			// "dzz", which then replaces the secondary.
			ArrayList new_files;
			int next;
			int count;
			IndexWriter bld;
			string status;


			Info.Merging = false;

			InitIncIndexed();

			// Merge reads DBW.SecondaryDb, so the reader must be open before the batch is merged.
			lock (DBW)
			{
				if (!DBW.ReaderIsOpen)
					DBW.OpenDatabaseReader(tw, out status);
			}


			count = build_index_batch(DBW, Info, FileNum, BatchSize, BuildAll,
				"newsecondary", out next, out new_files);

			PauseCheck();

			if (Constants.CancelBuild)
			{
				return 0;
			}

			if (count == 0)
			{
				System.GC.Collect();
				return next;
			}

			bld = new IndexWriter();
			bld.Open(IndexDirPath, "dzz");

			Info.Merging = true;
			CurrentTask = "Merging master indices.";


			// A zero result from the merge means there is nothing to swap, and the old secondary
			// stays as it is.
			count = bld.Merge(SrcExists,
				WordCounts,
				IndexDirPath,
				DBW.SecondaryDb, "newsecondary", false, true,
				this.UpdateStatusBar);

			bld.Close();
			bld = null;

			if (count == 0)
			{
				System.GC.Collect();
				return next;
			}

			Info.IndexedTotalCount += new_files.Count;

			morph_index_to_db(Info, "dzz");

			CurrentTask = "Final processing for current batch.";

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return 0;
			}


			SetIndexedFlags(Info, new_files);

			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("secondary");
				Database.Rename("dzz", "secondary");

				// The batch-only index is no longer needed once its terms are inside the new
				// secondary.
				Database.Delete("newsecondary");

				DBW.SecondaryDbAvailable = true;

				AddFoldersIndexed();
			}

			System.GC.Collect();
			return next;
		}

		/// <summary>
		/// Merges the primary and the secondary into "dzz", which becomes the new primary, and
		/// deletes the secondary; DoBuild then sets compress_all so the next batch builds a fresh
		/// secondary.
		/// </summary>
		void MergePrimaryAndSecondary(DatabaseWrapper DBW,
			FileInfoDB Info
			)
		{
			int count;
			IndexWriter bld;
			string status;



			Info.Merging = false;

			InitIncIndexed();

			bld = new IndexWriter();
			bld.Open(IndexDirPath, "dzz");

			lock (DBW)
			{
				// Merge reads DBW.PrimaryDb and DBW.SecondaryDb through the open reader.
				if (!DBW.ReaderIsOpen)
					DBW.OpenDatabaseReader(tw, out status);
			}

			CurrentTask = "Merging master indices.";
			count = bld.Merge(SrcExists,
				WordCounts,
				IndexDirPath,
				DBW.PrimaryDb,
				DBW.SecondaryDb, false, true,
				this.UpdateStatusBar);

			bld.Close();
			bld = null;


			if (count == 0)
			{
				System.GC.Collect();
				return;
			}

			morph_index_to_db(Info, "dzz");

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return;
			}

			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("primary");
				Database.Rename("dzz", "primary");
				Database.Delete("secondary");

				DBW.PrimaryDbAvailable = true;
				DBW.SecondaryDbAvailable = false;

				AddFoldersIndexed();
			}

			System.GC.Collect();

		}

		/// <summary>
		/// Rewrites the primary on its own by merging it with a null second database into "dzz",
		/// then swaps the result in as the primary.
		/// </summary>
		void CompressPrimary(DatabaseWrapper DBW, FileInfoDB Info)
		{
			int count;
			IndexWriter bld;
			string status;



			Info.Merging = false;

			InitIncIndexed();

			bld = new IndexWriter();
			bld.Open(IndexDirPath, "dzz");

			lock (DBW)
			{
				if (!DBW.ReaderIsOpen)
					DBW.OpenDatabaseReader(tw, out status);
			}

			CurrentTask = "Compressing master indices.";
			count = bld.Merge(SrcExists,
				WordCounts,
				IndexDirPath,
				DBW.PrimaryDb,
				(Database) null, false, false,
				this.UpdateStatusBar);

			bld.Close();
			bld = null;


			if (count == 0)
			{
				System.GC.Collect();
				return;
			}

			morph_index_to_db(Info, "dzz");

			if (Constants.CancelBuild)
			{
				System.GC.Collect();
				return;
			}

			lock (DBW)
			{
				if (DBW.ReaderIsOpen)
					DBW.CloseDatabaseReader();

				Database.Delete("primary");
				Database.Rename("dzz", "primary");

				DBW.PrimaryDbAvailable = true;
				DBW.SecondaryDbAvailable = false;

				AddFoldersIndexed();
			}

			System.GC.Collect();

		}

		/// <summary>
		/// Collects the file numbers whose text is still stored but were not seen in this build,
		/// and deletes their text and compacts the store only when there are more than a fifth of
		/// Info.Count of them. For example, with Info.Count 1000, 150 stale numbers change nothing,
		/// while 250 are deleted and then compressed.
		/// </summary>
		void DeleteObsoleteRecords(DatabaseWrapper DBW,
			FileInfoDB Info,
			bool ForceCompression
			)
		{
			int entryCount;

			ArrayList deleteList = new ArrayList();

			Info.Merging = false;

			InitIncIndexed();

			// Nothing is done while no primary exists.
			if (!DBW.PrimaryDbAvailable)
			{
				return;
			}

			show_compression_status();

			EfsFileInfo f;
			entryCount = 0;
			// Number 0 is not checked; the loop starts at file number 1.
			for (int i = 1; i < SrcExists.Count; i++)
			{
				if (SrcExists[i] == false)
				{
					f = new EfsFileInfo(this.Efs, i);
					if (f.Exists)
					{
						entryCount++;
						deleteList.Add(i);
					}
				}
			}

			// This additional code is to clean up error cases that are 
			// produced during the activity of this build method;
			// such errors are produced when files are located after the last deleted
			// file, usually from outside sources that produce files while this
			// build method is operating.

			for (int i = this.SrcExists.Count; i <= this.Efs.LastFile; i++)
			{
				f = new EfsFileInfo(this.Efs, i);
				if (f.Exists)
				{
					entryCount++;
					deleteList.Add(i);
				}
			}


			if (entryCount > (Info.Count / 5) )
			{
				foreach (int removeOne in deleteList)
				{
					// Existence is checked again just before each deletion.
					f = new EfsFileInfo(this.Efs, removeOne);
					if (f.Exists)
						this.Efs.DeleteFile(removeOne);
				}

				this.Efs.Compress();
			}
		}

		/// <summary>
		/// Records one Outlook item in NextInfoDB under the key "folder name:item id" and returns 1
		/// when the item still needs indexing, else 0.
		/// </summary>
		int AddMail(DatabaseWrapper DBW,
			FileInfoDB Info, OutlookFolder of, int foldernum)
		{
			InfoEntry found;
			int newsf = 0;

			string
				item_id_data;
			item_id_data = of.ItemID;
			// An item with no id is neither counted nor recorded.
			if (item_id_data == null)
				return 0;
			if (item_id_data.Length == 0)
				return 0;


			Folders[foldernum].TotalFiles++;

			string tag = of.Name + ":" + item_id_data;
			found = Info.Lookup(tag);

			if (found != null)
			{
				// Subtracting Ticks % 10000000 truncates to whole seconds (10,000,000 ticks per
				// second), so 12:00:05.730 becomes 12:00:05.
				found.dtWhen = of.ItemCreationTime;
				found.dtWhen = found.dtWhen.AddTicks(-found.dtWhen.Ticks % 10000000);
				// iFilesDeleted starts at the number of records read and drops by one per entry
				// seen in this scan, new entries included: 100 records read, 95 of them seen again
				// plus 10 new, leaves -5.
				Info.iFilesDeleted--;
				found.bSrcExists = true;
				found.lLength = of.ItemSize;

				// A known item counts as pending only when it is neither indexed nor abandoned.
				if (!found.Abandoned
					&& !found.bIndexed)
				{
					newsf++;
				}
			}
			else
			{
				// A new entry takes the next value of Info.iLastN, which is counted downward.
				Info.iLastN--;

				found = NextInfoDB.Add(DBW, @"Email\mail", item_id_data,
					item_id_data,
					of.Name, "Untitled", Info.iLastN);
				if (found != null)
				{
					found.bSrcExists = true;
					Info.iFilesDeleted--;

					found.dtWhen = found.dtWhen.AddTicks(-found.dtWhen.Ticks % 10000000);


					found.lLength = of.ItemSize;

					newsf++;
				}
			}

			if (found != null && found.bSrcExists)
			{
				// Entries with a negative number have no slot in SrcExists or WordCounts.
				if (found.iNum >= 0)
				{
					SrcExists[found.iNum] = true;
					WordCounts[found.iNum] = (int)found.lWordCount;
				}


				Info.TotalCount++;
				found.iFolderNum = foldernum;
				Folders[foldernum].ListedFiles++;



				string subject;
				subject = of.ItemSubject;


				found.bSupportedContent = true;
				if (subject != null && subject.Length > 0)
				{
					// A subject longer than 50 characters is stored as its first 40 plus "...", so
					// a 60-character subject gives a 43-character title; a subject of exactly 50
					// is kept whole.
					if (subject.Length > 50)
					{
						found.sTitle = subject.Substring(0, 40) + "...";
					}
					else
					{
						found.sTitle = subject;
					}
				}
				else
				{
					found.sTitle = "Untitled";
				}
				found.eType = InfoEntry.Type.Email;
				found.dtWhen = of.ItemCreationTime;
				found.sMailHint = of.ItemMessageClass;
				Folders[foldernum].SupportedFiles++;

				if (found.bIndexed)
				{
					Info.IndexedTotalCount += 1;
					Folders[foldernum].IndexedFiles++;
				}

				// check for abandoned documents
				if (found.Abandoned)
				{
					Folders[foldernum].AbandonedFiles++;
				}

				NextInfoDB.Write(found);
			}

			return newsf;
		}


		/// <summary>
		/// Returns the number of mail items and attachments that still need indexing, or 0 when
		/// Outlook is not enabled.
		/// </summary>
		int GetMail(DatabaseWrapper DBW, FileInfoDB Info)
		{
			FHStatusBarInfo info;
			info = new FHStatusBarInfo();


			show_scanning_status("(Opening Outlook...)");
			Log.Msg("scanning Outlook email");
			OutlookFolder of;


			OutlookMail oe = new OutlookMail();

			if (!FHMain.EBS.OutlookEnabled)
			{
				Log.Msg("Outlook is not running, or is not installed");
				return 0;
			}

			// When the old info reader is not open, the cached folder list is cleared and the
			// preferences are written back.
			if (!Info.ReaderOpen)
			{
				UserPrefs.email.folderCache.Clear();
				UserPrefs.email.WritePrefs();
			}

			int total_newly_set_for_idx = 0;

			// Identify folders for scanning

			int emailFolderOffset = Folders.FirstEmailFolder;

			// Items are numbered by folder as FirstEmailFolder plus the reader's folder index, and
			// attachments go to the last slot of Folders, which Init reserved for them.
			while (oe.NextMailFolder(out of))
			{
				Log.ScanningFolder(of.Name);
				show_scanning_status("(Fetching) Outlook folder: " + of.Name);
				of.GetItems();


				while (of.NextItem())
				{
					// A failure on one item is logged and the loop moves on, so one bad item does
					// not stop the folder.
					try
					{
						Log.ScanningFolder("Email item " + of.ItemIndex
							+ ", Subject: \"" + of.ItemSubject + "\"");

						info.Mode = FHStatusBarMode.OutlookScanning;
						info.ProgressMessage = "Scanning Outlook Folder: " + of.Name
							+ " " + of.ItemIndex + "/" + of.ItemCount
							+ "\nSubject: " + of.ItemSubjectTrim;
						info.BatchTotal = of.ItemCount;
						info.BatchProgress = of.ItemIndex;
						if (UpdateStatusBar != null)
							UpdateStatusBar(this, info);

						total_newly_set_for_idx +=
							AddMail(DBW, Info, of, emailFolderOffset + oe.FolderIndex);

					}
					catch (Exception ec)
					{
						Log.Msg("Caught unhandled exception \"" + ec.Message
							+ "\" while processing mail item "
							+ of.ItemIndex
							+ ", Subject: \"" + of.ItemSubject
							+ "\"");
					}

					if (of.ItemHasAttachments)
					{
						Redemption.Attachments atts = oe.Attachments(
							of.ItemEntryID + @":" + of.ItemStoreID);
						try
						{
							total_newly_set_for_idx +=
								ProcessAttachments(of, DBW, Info, atts,
								Folders.Count - 1);

						}
						catch (Exception ec)
						{
							Log.Msg("Caught unhandled exception \"" + ec.Message
								+ "\" while processing atrtachments in item "
								+ of.ItemIndex
								+ ", Subject: \"" + of.ItemSubject
								+ "\"");
						}
					}

					// A cancel breaks out of both loops, but the pass that keeps skipped folders
					// and the logoff below still run.
					FHMain.EBS.Builder.PauseCheck();
					if (Constants.CancelBuild)
						break;
				}

				if (Constants.CancelBuild)
					break;

			}

			// Keep the entries of email folders that were skipped in this scan
			//
			recycleEmailFromOldInfo = false;
			// Email and attachment entries from the old info whose sMailHint oe.skippedFolder
			// accepts are copied unchanged into the new info and counted; the ones not yet indexed
			// count as pending.
			Info.StartSequentialReader();
			InfoEntry found;

			while ((found = Info.GetNext()) != null)
			{
				if (found.eType == InfoEntry.Type.Email
						|| found.eType == InfoEntry.Type.Attachment)
				{
					if (oe.skippedFolder(found.sMailHint))
					{
						if (found.iNum >= 0)
						{
							SrcExists[found.iNum] = true;
							WordCounts[found.iNum] = (int)found.lWordCount;
						}

						NextInfoDB.Write(found);
						Info.TotalCount++;
						if (!found.bIndexed)
							total_newly_set_for_idx++;
					}
				}
			}


			oe.Logoff();

			return total_newly_set_for_idx;
		}

		/// <summary>
		/// Records one attachment in NextInfoDB under the key "folder:entry id:store id:index" and
		/// returns 1 when it counts as pending.
		/// </summary>
		int AddMailAttachment(DatabaseWrapper DBW, FileInfoDB Info,
			OutlookFolder of, int index, Redemption.Attachment att,
			int foldernum)
		{
			InfoEntry found;
			int newsf = 0;

			//
			// make sure file extension is supported first
			//
			string ext;
			// The regex strips everything up to the last dot, so "report.final.PDF" gives "pdf"; a
			// name with no dot is kept whole and lowercased.
			ext = Regex.Replace(att.FileName, "^.*\\.", "").ToLower();

			if (!Info.hsExtensions.Contains(ext))
			{
				if (noText || !textFS.IsMatch(att.FileName))
				{
					return 0;
				}
			}

			// The size checked is that of the parent mail item, not of the attachment.
			if (of.ItemSize == 0)
				return 0;

			Folders[foldernum].TotalFiles++;

			string item_entry_data;
			string tag;
			item_entry_data = of.ItemEntryID + ":" + of.ItemStoreID + ":" + index;
			tag = of.Name + ":" + item_entry_data;
			found = Info.Lookup(tag);

			if (found != null)
			{

				found.dtWhen = of.ItemCreationTime;
				found.dtWhen = found.dtWhen.AddTicks(-found.dtWhen.Ticks % 10000000);
				Info.iFilesDeleted--;
				found.bSrcExists = true;
				found.lLength = of.ItemSize;

				// A known attachment counts as pending whenever it is not abandoned, even if it is
				// already indexed.
				if (!found.Abandoned)
				{
					newsf++;
				}
			}
			else
			{
				Info.iLastN--;

				found = Info.Add(DBW, @"Email\mail", item_entry_data,
					item_entry_data,
					of.Name, "Untitled", Info.iLastN);
				if (found != null)
				{
					found.bSrcExists = true;
					Info.iFilesDeleted--;

					found.dtWhen = found.dtWhen.AddTicks(-found.dtWhen.Ticks % 10000000);


					found.lLength = 0;

					newsf++;
				}
			}

			if (found != null && found.bSrcExists)
			{
				Info.TotalCount++;
				if (found.iNum >= 0)
				{
					SrcExists[found.iNum] = true;
					WordCounts[found.iNum] = (int)found.lWordCount;
				}
				found.iFolderNum = foldernum;
				Folders[foldernum].ListedFiles++;


				found.bSupportedContent = true;
				found.sTitle = "Untitled";
				found.eType = InfoEntry.Type.Attachment;
				found.dtWhen = of.ItemCreationTime;
				Folders[foldernum].SupportedFiles++;

				if (found.bIndexed)
				{
					Info.IndexedTotalCount += 1;
					Folders[foldernum].IndexedFiles++;
				}

				// check for abandoned documents
				if (found.Abandoned)
				{
					Folders[foldernum].AbandonedFiles++;
				}

				NextInfoDB.Write(found);
			}

			return newsf;
		}

		/// <summary>
		/// The Redemption collection is 1-based. Every attachment is released as a COM object after
		/// it has been scanned, whether or not scanning threw.
		/// </summary>
		int ProcessAttachments(OutlookFolder of, DatabaseWrapper DBW, FileInfoDB Info,
			Redemption.Attachments atts, int foldernum)
		{
			int new_files = 0;

			if (atts != null)
			{
				for (int i = 1; i <= atts.Count; i++)
				{
					Redemption.Attachment att = atts[i];
					try
					{
						Log.ScanningFolder("attachment " + i);
						new_files += AddMailAttachment(DBW, Info, of, i, att, foldernum);
					}
					catch (Exception ec)
					{
						Log.Msg("could not scan attachment: \"" 
							+ ec.Message + "\"");
					}
					if (System.Runtime.InteropServices.Marshal.IsComObject(att))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(att);
				}
			}

			return new_files;
		}

		/// <summary>
		/// Walks one directory and its subdirectories depth first, returning how many entries found
		/// there still need indexing.
		/// </summary>
		int GetDirs(DatabaseWrapper DBW, FileInfoDB Info, string s_CurrentDir, int level
			, int foldernum)
		{
			System.IO.DirectoryInfo currentDir;
			System.IO.FileSystemInfo[] files;
			System.IO.FileSystemInfo[] dirs;
			string outDir;

			int newsf = 0;

			// The slash form is used only for the status display.
			outDir = s_CurrentDir.Replace("\\", "/");
			show_scanning_status(outDir);

			currentDir = new System.IO.DirectoryInfo(s_CurrentDir);

			System.IO.FileInfo info1;

			try
			{
				Drives.NetworkAccessPause(s_CurrentDir);

				// Reading the attributes through FileInfo on the directory path means that a
				// directory flagged Temporary is skipped together with its whole subtree.
				info1 = new System.IO.FileInfo(s_CurrentDir);

				if ((info1.Attributes & System.IO.FileAttributes.Temporary)
					== System.IO.FileAttributes.Temporary)
				{
					return 0;
				}

				// The directory itself is recorded before its files and subdirectories.
				newsf += discoverFolder(currentDir, DBW, Info,
					s_CurrentDir, foldernum);


				files = currentDir.GetFiles();
				dirs = currentDir.GetDirectories();

				foreach (System.IO.FileSystemInfo File in files)
				{
					if (Constants.CancelBuild)
						return 0;


					// A file that is gone or cannot be read is passed over, not the rest of the
					// directory.
					try
					{
						// Code here to support zip
						if (System.Text.RegularExpressions.Regex.IsMatch(File.Name, @"\.zip$"))
						{
							if (FHMain.EBS.bZip)
							{
								newsf += discoverArchive(DBW, Info, File.FullName,
									level + 1, foldernum);
							}
						}
						else
						{
							newsf += discoverFile(File, DBW, Info,
								s_CurrentDir, foldernum);
						}
					}
					catch { }
				}


				string outdir;
				foreach (System.IO.FileSystemInfo subdir in dirs)
				{
					if (Constants.CancelBuild)
						return 0;

					// A root such as "C:\" already ends in a backslash: "C:\" plus "Docs" gives
					// "C:\Docs", while "C:\Data" gives "C:\Data\Docs".
					if (System.Text.RegularExpressions.Regex.IsMatch(
						s_CurrentDir, @":\\$"))
					{
						outdir = s_CurrentDir + subdir.Name;
					}
					else
					{
						outdir = s_CurrentDir + @"\" + subdir.Name;
					}

					if (ExcludeFolders.Contains(outdir))
					{
					}
					else
					{
						newsf += GetDirs(DBW, Info, outdir, level + 1, foldernum);
					}
				}
			}
			catch { }


			PauseCheck();
			if (Constants.CancelBuild)
				return 0;


			return newsf;
		}

		/// <summary>
		/// A name counts as supported content when it matches regSupportedContent, matches textFS,
		/// or has an extension on the IFilter list while that option is on.
		/// </summary>
		public bool SupportedType(string name)
		{
			string ext;
			bool is_folder;

			ext = Regex.Replace(name, "^.*\\.", "").ToLower();

			is_folder = Constants.regSupportedContent.IsMatch(name);

			bool is_txt_file = textFS.IsMatch(name);

			bool is_ifilter_file = UserPrefs.user.IFilterTheseOn
				&& UserPrefs.iFilterTheseHash.Contains(ext);

			if (!is_folder && !is_txt_file && !is_ifilter_file)
				return false;

			return true;
		}


		/// <summary>
		/// Accepts an entry whose extension is selected in Info, or a text file when "txt" is
		/// selected, or an IFilter extension. Names ending in ".il", the temp index extension, or
		/// ".efs" are refused even when their extension is selected, with case-sensitive matching.
		/// </summary>
		bool SelectedType(string name, FileInfoDB info)
		{
			string ext;
			bool is_ifilter_file;

			ext = Regex.Replace(name, "^.*\\.", "").ToLower();

			is_ifilter_file = UserPrefs.user.IFilterTheseOn
				&& UserPrefs.iFilterTheseHash.Contains(ext);

			if (!info.hsExtensions.Contains(ext))
			{
				if (noText || !textFS.IsMatch(name))
				{
					if (!is_ifilter_file)
						return false;
				}
			}


			if (Regex.IsMatch(name, @"\.il$"))
			{
				return false;
			}
			if (Regex.IsMatch(name, @"\.efs$"))
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Updates or creates the info entry for one file or zip item and returns 1 when it needs
		/// indexing. TotalFiles counts every item offered, and SupportedFiles counts only those
		/// that SelectedType accepts.
		/// </summary>
		int discoverInfoEntry(
			DatabaseWrapper DBW,
			FileInfoDB Info,
			string sPath,
			InfoEntry.Type type,
			System.DateTime mod,
			long length,
			int foldernum)
		{
			System.DateTime lastModified;
			bool newsfs = false;
			string ext;
			bool SupportedContent;
			InfoEntry found;

			Folders[foldernum].TotalFiles++;

			PauseCheck();
			if (Constants.CancelBuild)
				return 0;

			// Don't index the wrong type of files as set up in the options

			if (!SelectedType(sPath, Info))
				return 0;


			Folders[foldernum].SupportedFiles++;

			found = Info.Lookup(sPath);
			ext = Regex.Replace(sPath, "^.*\\.", "").ToLower();

			// Truncating to whole seconds matches the stored dates, so 10:15:42.9 on disk equals a
			// stored 10:15:42 and does not trigger a reindex.
			lastModified = mod.AddTicks(-mod.Ticks % 10000000);
			if (found != null)
			{
				// An abandoned entry is only marked as present; its date and length are left as
				// they were.
				if (found.Abandoned)
				{
					found.bSrcExists = true;
				}
				else if (lastModified != found.dtWhen && found.bIndexed)
				{
					// demote
					Info.Demote(found);

					if (found != null)
					{
						found.bSrcExists = true;
						found.dtWhen = lastModified;
						found.lLength = length;
						found.sTitle = "Untitled";
						// A changed file is indexed afresh, so its earlier attempts do not count
						// towards abandoning it.
						found.iIndexAttempts = 0;
						newsfs = true;
					}
				}
				else
				{
					Info.iFilesDeleted--;
					found.bSrcExists = true;
					found.dtWhen = lastModified;
					found.lLength = length;

					if (!found.Abandoned
						&& !found.bIndexed)
					{
						newsfs = true;
					}
				}
			}
			else
			{
				Info.iLastN--;
				found = NextInfoDB.Make(DBW, sPath, "Untitled", Info.iLastN);
				if (found != null)
				{
					found.bSrcExists = true;
					Info.iFilesDeleted--;
					found.dtWhen = lastModified;

					found.lLength = length;

					newsfs = true;
				}
			}

			// Abandoned entries are counted apart from indexed ones, so an abandoned entry adds to
			// AbandonedFiles and never to IndexedFiles.
			if (found != null && found.bSrcExists)
			{
				if (found.iNum >= 0)
				{
					SrcExists[found.iNum] = true;
					WordCounts[found.iNum] = (int)found.lWordCount;
				}
				Info.TotalCount++;
				found.iFolderNum = foldernum;
				Folders[foldernum].ListedFiles++;

				// This code tracks the extensions and whether 
				// their files are indexed, so that files that have changed extensions
				// can be allowed to rebuild the index
				Folders.AddExtension(ext, found.bIndexed && !found.Abandoned);

				SupportedContent = SupportedType(found.Filename);
				found.bSupportedContent = SupportedContent;
				found.eType = type;


				if (found.Abandoned)
				{
					Folders[foldernum].AbandonedFiles++;
				}
				else if (found.bIndexed)
				{
					Info.IndexedTotalCount += 1;
					Folders[foldernum].IndexedFiles++;
				}

				NextInfoDB.Write(found);
			}

			if (!newsfs)
				return 0;

			return 1;
		}

		/// <summary>
		/// Builds the full path from the directory and the name and reads the length through a new
		/// FileInfo.
		/// </summary>
		int discoverFile(
			System.IO.FileSystemInfo File,
			DatabaseWrapper DBW,
			FileInfoDB Info, string s_CurrentDir, int foldernum)
		{
			string sPath;
			System.IO.FileInfo elementStatus;

			sPath = s_CurrentDir + @"\" + File.Name;

			elementStatus = new System.IO.FileInfo(sPath);

			return discoverInfoEntry(DBW,
				Info,
				sPath,
				InfoEntry.Type.File,
				File.LastWriteTime,
				elementStatus.Length, foldernum);
		}

		/// <summary>
		/// Records a directory as an info entry titled with its name and returns 1 when it needs
		/// indexing. Unlike files, folder entries add nothing to the per-folder counters.
		/// </summary>
		int discoverFolder(
			System.IO.DirectoryInfo Folder,
			DatabaseWrapper DBW,
			FileInfoDB Info,
			string s_CurrentDir, int foldernum)
		{
			string sPath;
			InfoEntry found;
			bool newsfs = false;
			DateTime lastModified;

			PauseCheck();
			if (Constants.CancelBuild)
				return 0;

			sPath = s_CurrentDir;

			// The key is the directory path itself.
			found = Info.Lookup(sPath);

			if (found != null)
			{
				if (!found.Abandoned)
				{
					lastModified = Folder.LastWriteTime;
					lastModified = lastModified.AddTicks(-lastModified.Ticks % 10000000);
					// Folders are compared to their stored time only when not abandoned. An
					// abandoned folder is looked up and nothing else is done.
					if (lastModified != found.dtWhen && found.bIndexed)
					{
						// demote
						Info.Demote(found);

						if (found != null)
						{
							found.bSrcExists = true;
							found.dtWhen = lastModified;
							found.lLength = 0;
							found.sTitle = Folder.Name;
							found.iIndexAttempts = 0;
							newsfs = true;
						}
					}
					else
					{
						Info.iFilesDeleted--;
						found.bSrcExists = true;
						found.dtWhen = lastModified;
						found.lLength = 0;
						if (!found.Abandoned
							&& !found.bIndexed)
						{
							newsfs = true;
						}
					}
				}
			}
			else
			{
				Info.iLastN--;
				found = NextInfoDB.Make(DBW, sPath, Folder.Name, Info.iLastN);
				if (found != null)
				{
					found.eType = InfoEntry.Type.Folder;
					found.bSrcExists = true;
					Info.iFilesDeleted--;
					found.dtWhen = Folder.LastWriteTime;
					found.lLength = 0;
					newsfs = true;
				}
			}

			if (found != null && found.bSrcExists)
			{
				if (found.iNum >= 0)
				{
					SrcExists[found.iNum] = true;
					WordCounts[found.iNum] = (int)found.lWordCount;
				}

				Info.TotalCount++;
				found.iFolderNum = foldernum;
				found.bSupportedContent = true;

				NextInfoDB.Write(found);
			}

			if (!newsfs)
			{
				return 0;
			}

			return 1;
		}

		/// <summary>
		/// Streams the archive's entries and hands each named entry to discoverArchiveFile; entries
		/// whose file name part is empty, such as directory entries, are passed over. The result
		/// does not count towards the pending total.
		/// </summary>
		int discoverArchive(
			DatabaseWrapper DBW,
			FileInfoDB Info, string archive, int level, int foldernum)
		{
			ICSharpCode.SharpZipLib.Zip.ZipInputStream zipfile;
			ICSharpCode.SharpZipLib.Zip.ZipEntry element;
			string directory, filename;

			zipfile = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(archive));
			while ((element = zipfile.GetNextEntry()) != null)
			{
				directory = Path.GetDirectoryName(element.Name);
				filename = Path.GetFileName(element.Name);

				if (filename != string.Empty)
				{
					discoverArchiveFile(element, DBW, Info, archive, foldernum);
				}
			}
			zipfile.Close();

			return 0;
		}

		int discoverArchiveFile(ICSharpCode.SharpZipLib.Zip.ZipEntry File,
			DatabaseWrapper DBW,
			FileInfoDB Info, string archive, int foldernum)
		{
			if (!File.IsDirectory)
			{
				// The verbatim string adds two backslashes between the archive and the entry name,
				// giving "C:\x\a.zip\\doc.txt"; add_index strips from that double backslash onward
				// to get back to the archive file.
				string sPath = archive + @"\\" + File.Name;

				return discoverInfoEntry(DBW,
					Info,
					sPath,
					InfoEntry.Type.ZipItem,
					File.DateTime, File.Size, foldernum);
			}

			return 0;
		}

		/// <summary>
		/// Goes back over the old info entries with a positive number that this scan did not see.
		/// If the entry's drive, or Outlook for mail, is offline and the entry belongs to a
		/// configured folder, it is kept in the new info and counted.
		/// </summary>
		void ScanForOffLineDrives(DatabaseWrapper DBW, FileInfoDB Info)
		{
			Info.StartSequentialReader();
			InfoEntry found;
			while ((found = Info.GetNext()) != null)
			{
				if (found.iNum > 0 && !SrcExists[found.iNum])
				{
					FolderData fd;
					bool online;

					if (found.IsFileSystemItem)
						online = Drives.OnLine(found.sPath);
					else if (found.IsMailItem)
						online = FHMain.EBS.OutlookEnabled;
					else
						return;

					if (!online && Folders.Contain(found))
					{
						SrcExists[found.iNum] = true;
						NextInfoDB.Write(found);
						Info.TotalCount++;
						if (found.IsFileSystemItem)
							fd = Folders.GetFolderData(found.sPath);
						else
							fd = Folders.GetFolderData(found.sMailFolder);
						if (fd != null)
						{
							fd.TotalFiles++;
							Info.iFilesDeleted--;
							if (found.bSupportedContent)
								fd.SupportedFiles++;
							if (found.bIndexed && !found.Abandoned)
								fd.IndexedFiles++;
						}
					}
				}
			}
		}

		// Call this function once after the Builder class is initialized
		// The GetDirs overload calls itself recursively, with the argument s_CurrentDir
		// containing the directory to read.  Once a directory is read then
		// the function calls itself recursively on any directories that are
		// located in the directory.

		public int
				GetDirs(DatabaseWrapper DBW, FileInfoDB Info)
		{
			// Runs the scan in this order: folders, Outlook, offline entries, then writing and
			// swapping the info files; it returns the pending count plus the absolute value of
			// Info.FilesDeleted.
			int total_newly_set_for_idx;

			total_newly_set_for_idx = 0;

			OpenInfoWriter();

			// Must be set before the first SelectedType call, which reads noText and textFS.
			noText = !Info.hsExtensions.Contains("txt");
			textFS = new FileSel();


			// As we go along, remove files that previously had SrcExists set
			Info.iFilesDeleted = Info.iRecordsRead;

			Folders.Scanning = true;

			Drives = new LogicalDrives();

			// Only the File slots are walked here; the mail slots are filled by GetMail.
			for (int op = 0; op < Folders.Count; op++)
			{
				if (Folders[op].Type == FolderType.File)
				{
					if (Drives.OnLine(Folders[op].Pathname))
					{
						Folders[op].OnLine = true;
						total_newly_set_for_idx +=
							GetDirs(DBW, Info, Folders[op].Pathname, 0, op);
					}
					else
					{
						Folders[op].OnLine = false;
					}
				}
			}

			// On a cancel the old info files stay in place, because no swap happens.
			if (Constants.CancelBuild)
			{
				CloseInfoWriter();
				return 0;
			}

			Folders.Scanning = false;

			if (UserPrefs.email.OutlookEnabled)
				total_newly_set_for_idx += GetMail(DBW, Info);

			ScanForOffLineDrives(DBW, Info);

			CloseInfoWriter();

			morph_info_to_db(NextInfoDB);

			// ensure merger has cleared
			Info.CloseInfoReader();

			ReplaceInfoDB(DBW);

			Info.OpenInfoReader();

			return total_newly_set_for_idx + Math.Abs(Info.FilesDeleted);
		}

		/// <summary>
		/// Indexes up to number entries into temp files d1..dN, merges them pairwise into "d1" and
		/// renames that to target. It returns 0 when nothing was indexed, and sets next to one past
		/// the last item, or to 0 when the reader ran dry.
		/// </summary>
		int build_index_batch(
			DatabaseWrapper DBW,
			FileInfoDB Info,
			int start,
			int number,
			bool do_all,
			string target,
			out int next,
			out ArrayList new_files)
		{
			int merges_possible = 0;

			int newnum;
			IndexWriter bld;
			int added_terms;
			int i, j, k;
			int files_added = 0;

			next = 0;
			new_files = new ArrayList();


			Constants.sIndexData = this.IndexDirPath;

			// Once the index holds DEFAULT_WIDTH files, no batch runs.
			if (Info.IndexedTotalCount >= Constants.DEFAULT_WIDTH)
			{
				return 0;
			}
			else if (Info.TrueIndexedTotalCount >= Constants.DEFAULT_WIDTH)
			{
				return 0;
			}

			Info.BatchCount = number;
			Info.BatchProgress = 0;
			show_indexing_status(Info, Info.BatchProgress);

			int last;
			last = start - 1;

			// Stage 1: put terms into temporary index files
			//
			MemIb = new IndexBuilder();
			while (true)
			{
				bool new_idx_file;
				long offset;
				// The temp index number offered to a file is one past the temp files written so
				// far; newidx tells whether create_idx_file wrote a file under that number.
				newnum = get_next_file_num(DBW, Info,
					last,
					merges_possible + 1,
					do_all,
					out added_terms,
					out new_idx_file,
					out offset);
				if (newnum == 0)
				{
					// Setting last to -1 makes next equal 0, which ends DoBuild's loop.
					last = -1;
					break;
				}
				if (new_idx_file == true)
					merges_possible++;

				Info.BatchProgress++;
				show_indexing_status(Info, Info.BatchProgress);
				new_files.Add(offset);
				files_added++;

				last = newnum;
				if (files_added >= number)
				{
					break;
				}
				PauseCheck();
				if (Constants.CancelBuild)
					return 0;
			}

			// Ensure items in the final memory block get written out
			if (MemIb.EntryCount > 0)
			{
				merges_possible++;
				added_terms = WriteIdxFile("d", merges_possible, MemIb, false, 1);
				MemIb.Clear();
			}

			if (new_files.Count == 0)
			{
				return 0;
			}

			next = last + 1;


			if (merges_possible == 0)
			{
				return 0;
			}
			else if (merges_possible == 1)
			{
				Database.Delete(target);
				Database.Rename("d1", target);
				System.GC.Collect();
				next = last + 1;
				return 1;
			}


			// Stage 2: merge first/second, third/fourth etc temp files
			Info.Merging = true;
			Info.BatchProgress = 0;
			Info.BatchCount = merges_possible;
			CurrentTask = "Merging indices for the current batch.";
			int count = 1;
			// Pairs are merged in passes, and an odd last file moves down a slot. Five files:
			// d1+d2 become d1, d3+d4 become d2 and d5 becomes d3; then d1+d2 become d1 and d3
			// becomes d2; then d1+d2 become d1.
			while (merges_possible > 1)
			{
				k = 0;
				j = merges_possible;
				for (i = 1; i < j; i += 2)
				{
					k++;
					newnum = i + 1;
					merges_possible--;


					bld = new IndexWriter();
					bld.Open(IndexDirPath, "dzz");
					added_terms = bld.Merge(SrcExists,
						WordCounts,
						IndexDirPath,
						"d" + i, "d" + newnum, false, false, null);
					bld.Close();
					bld = null;
					System.GC.Collect();


					Database.Delete("d" + i);
					Database.Delete("d" + newnum);
					Database.Rename("dzz", "d" + k);
					PauseCheck();
					if (Constants.CancelBuild)
						return 0;

					show_indexing_status(Info, count);
					count++;
				}
				if ((j & 1) == 1)
				{
					k++;
					Database.Rename("d" + j, "d" + k);
				}
			}

			Info.IndexedTotalCount += Info.BatchProgress;



			// Rename "d1" to the requested temp name
			show_indexing_status(Info, Info.BatchProgress);

			Database.Delete(target);
			Database.Rename("d1", target);

			int mem_block_size;
			Notes.Check(out mem_block_size);


			// When Notes.isBigEndian is set after Notes.Check, the status bar and the menu are
			// switched to busy and the build thread is aborted with ThreadAbortException, with
			// next set to 0.
			if (Notes.isBigEndian)
			{
				FHStatusBarInfo info;
				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.Thinking;

				if (UpdateStatusBar != null)
				{
					UpdateStatusBar(this, info);
				}


				if (UpdateIndexingMenu != null)
				{
					UpdateIndexingMenu(this, IndexingMode.Busy);
				}


				next = 0;
				System.Threading.Thread.CurrentThread.Abort();
				FHMain.EBS.G.ToolTips_Enable();
			}
			else
			{
				next = last + 1;
			}

			// Callers treat a zero result as nothing to swap in.
			return added_terms;
		}


		/// <summary>
		/// Turns the named index file into a database with a lookup table, stamped with the current
		/// indexed count; on a cancel the table is not generated, but the reader is still closed.
		/// </summary>
		void
				morph_index_to_db(
			  FileInfoDB Info, string name)
		{
			CurrentTask = "Generating lookup table.";

			Database IndexDb;
			DatabaseReader source;

			IndexDb = new Database(name, tw);
			source = new DatabaseReader();
			source.OpenIndexText(IndexDb);

			if (!Constants.CancelBuild)
			{
				IndexDb.IndexedFileCount = Info.IndexedTotalCount;

				IndexDb.CreateNullInfo();
				IndexDb.GenerateIndexTable(source, UpdateStatusBar);

				IndexDb.CloseDatabaseWriter(Info);
			}
			IndexDb = null;
			source.Close();
			System.GC.Collect();


		}

		/// <summary>
		/// Writes NextInfoDB out as the "izz" info database, with its hash, fast file and the date,
		/// abandoned and indexed flags, for ReplaceInfoDB to put in place.
		/// </summary>
		void morph_info_to_db(FileInfoDB Info)
		{
			CurrentTask = "Writing file information database.";

			int lastfile;
			Database InfoDb;
			DatabaseReader source;

			InfoDb = new Database("izz", tw);
			source = new DatabaseReader();
			source.OpenIndexText(InfoDb);

			InfoDb.CreateNullInfo();

			InfoDb.GenerateInfoHash(Info, source);
			InfoDb.CloseHashWriter(UpdateStatusBar);

			InfoDb.CreateFastFile(Info, out lastfile);
			InfoDb.CopyFileDates(Info, lastfile);
			InfoDb.CopyFileAbandoned(Info);
			InfoDb.CopyFileIndexed(Info);
			InfoDb.CloseDatabaseWriter(Info);

			InfoDb = null;
			source.Close();

			System.GC.Collect();


		}




		/// <summary>
		/// Reads onward from Info's sequential reader (cur is not used) until one entry is indexed,
		/// and returns its number plus one, so number 41 gives 42, with its info-file position in
		/// infoffset; 0 means none is left, a cancel, or the file limit.
		/// </summary>
		public int
				get_next_file_num(DatabaseWrapper DBW, FileInfoDB Info,
				int cur,
				int idxnum,
				bool do_all,
				out int termcount,
				out bool newidx,
				out long infoffset)
		{
			InfoEntry s_InfoE;

			termcount = 0;
			infoffset = 0;
			newidx = false;


			if ((Info.TrueIndexedTotalCount >= Constants.DEFAULT_WIDTH)
				|| (Info.IndexedTotalCount >= Constants.DEFAULT_WIDTH))
			{
				this.IndexedFileCount = Info.TrueIndexedTotalCount;
				this.ReachedMaxFiles = true;

				return 0;
			}

			while ((s_InfoE = Info.GetNext()) != null)
			{
				PauseCheck();
				if (Constants.CancelBuild)
					return 0;

				// Mail entries are passed over while Outlook is not enabled.
				if (!s_InfoE.IsMailItem || FHMain.EBS.OutlookEnabled)
				{
					if (s_InfoE.bSrcExists == true
							&& s_InfoE.bSupportedContent
							&& !s_InfoE.Abandoned)
					{
						if (s_InfoE.bIndexed == false || do_all == true)
						{
							// reset the index file for this file num
							FileInfo testfile;
							// A stale temp index file left under this number is removed before the
							// new one is written.
							testfile = new FileInfo(Constants.sIndexData + @"\d"
								+ idxnum + ".il");
							if (testfile.Exists)
							{
								testfile.Delete();
							}

							// The attempt is counted and stored before the file is indexed, so the
							// count remains even when indexing does not finish.
							s_InfoE.iIndexAttempts++;
							Info.UpdateAttempts(s_InfoE);

							add_index(DBW, Info, s_InfoE,
								idxnum,
								out CurrentTask,
								out termcount,
								out newidx);

							// Folders, and entries still without a positive number after
							// add_index, do not end the search; reading goes on to the next entry.
							if (s_InfoE.iNum > 0 &&
								!s_InfoE.Abandoned &&
								s_InfoE.eType != InfoEntry.Type.Folder)
							{
								// incremental increment of folder index stats
								IncIndexed(s_InfoE.iFolderNum, s_InfoE.Extension);
								infoffset = s_InfoE.lInfoFilePos;
								return s_InfoE.iNum + 1;
							}

							show_indexing_status(Info, Info.BatchProgress);
						}
					}
				}
			}
			return 0;
		}





		/// <summary>
		/// Adds a plain term and, inside a {%tag} field, a tagged copy of it to MemIb, and returns
		/// 1 only when the plain term is new for this file. For example, "smith" inside {%author}
		/// adds "smith" and "{%author}smith"; repeats only raise the score.
		/// </summary>
		int add_index_entry(string word, int num, int txtpos,
			bool check_templates, bool force_index,
			bool meta_active, string meta_tag, int meta_count,
			string[] sw, int sw_first, int sw_count)
		{
			IndexRecordB nr;
			bool force;
			int term_count;
			bool do_sw_check = (sw_count == 1);

			// Text inside a {%not} field is not indexed at all.
			if (meta_active && meta_tag == @"{%not}")
				return 0;

			// Tags whose third character is '_' ({%_f}, {%_p} and {%_item} here) add only the
			// tagged term and never the plain word; meta_tag[2] is read only while a tag is
			// active.
			if (!meta_active
				|| meta_tag[2] != '_')  // avoid meta fields when encountered outside tags
			{
				if (MemIb.Contains(word, num))
				{
					nr = MemIb.LookupLast(word, num, do_sw_check);
					nr.score = nr.score + 1;
					term_count = 0;
				}
				else
				{
					if (check_templates)
						force = force_index || Globals.SearchConfig.IsPhraseMatch(
							word, sw, sw_first, sw_count);
					else
						force = force_index;

					nr = new IndexRecordB(num, 1, txtpos, force);
					MemIb.Add(word, nr, do_sw_check);

					term_count = 1;
				}
			}
			else
				term_count = 0;

			// With the file-name and path tags, meta_count 1 against sw_count 0 adds only
			// "{%_f}word" or "{%_p}word".
			if (meta_active
				&& meta_count >= sw_count)
			{
				if (MemIb.Contains(meta_tag + word, num))
				{
					nr = MemIb.LookupLast(meta_tag + word, num, do_sw_check);
					nr.score = nr.score + 1;
				}
				else
				{
					nr = new IndexRecordB(num, 1, txtpos, true);
					MemIb.Add(meta_tag + word, nr, do_sw_check);
				}
			}

			return term_count;
		}

		// This adds indexing entries 
		bool add_index(DatabaseWrapper DBW,
				FileInfoDB Info,
				InfoEntry s_InfoE
				, int idxnum,
				out string status, out int termcount, out bool newidx)
		{
			// Confirms that the item exists and, for entries still without a number, runs the
			// filter on a low-priority thread to extract their text; create_idx_file runs when
			// there is new text. Email and attachments are taken as existing without a disk check.
			termcount = 0;
			newidx = false;

			status = "Preparing to index file: " + s_InfoE.sPath + ".";

			bool addeddoc = false;

			Filter filter;
			bool completed;
			int millis_wait;
			bool itemexists, newstuff;
			if (s_InfoE.eType == InfoEntry.Type.Folder)
			{
				System.IO.DirectoryInfo di;
				di = new DirectoryInfo(s_InfoE.sPath);
				itemexists = di.Exists;
			}
			else
			{
				System.IO.FileInfo fi;
				if (s_InfoE.eType == InfoEntry.Type.ZipItem)
				{
					// A zip item's existence is checked on the archive path: "C:\x\a.zip\\doc.txt"
					// becomes "C:\x\a.zip".
					fi =
						new System.IO.FileInfo(Regex.Replace(s_InfoE.sPath,
						@"(?<=.)\\\\.*$", ""));
				}
				else
				{
					fi = new System.IO.FileInfo(s_InfoE.sPath);
				}
				itemexists = fi.Exists;
			}

			if (itemexists
				|| s_InfoE.eType == InfoEntry.Type.Email
				|| s_InfoE.eType == InfoEntry.Type.Attachment)
			{
				s_InfoE.bSrcExists = true;

				if (s_InfoE.bSupportedContent && s_InfoE.bIndexed == false)
				{
					// An entry with a number of 0 or more already has text in the store, so it
					// skips the filter and goes straight to indexing.
					if (s_InfoE.iNum < 0)
					{
						if (s_InfoE.eType == InfoEntry.Type.File)
						{
							Drives.NetworkAccessPause(s_InfoE.sPath);
						}


						filter = new Filter(Efs, DBW, Info, this, s_InfoE,
							IndexDirPath, true);
						tFilter = new System.Threading.Thread(filter.CreateTxt2File);
						tFilter.Name = "Filter";
						tFilter.Priority = System.Threading.ThreadPriority.Lowest;
						tFilter.Start();

						// The allowance grows by one minute per million bytes, starting at two
						// minutes, so a 5.5 MB file gets (2 + 5) * 60000 = 420000 ms; the join
						// limit derived from it is clamped to int.MaxValue.
						millis_wait = (2 + (int)(s_InfoE.lLength / 1000000)) * 60 * 1000;

						// wait until the filter thread finishes or the time runs out
						long wait_limit = (long) millis_wait * 100;
						completed = tFilter.Join((int) Math.Min(wait_limit, int.MaxValue));

						// Stop a filter that got stuck
						if (!completed)
						{
							try
							{
								this.tFilter.Abort();
							}
							catch { }
							Log.Msg("A", "filter timeout: " + s_InfoE.sPath);
							filter.Result = false;
						}

						tFilter = null; // for garbage collection

						// empty all the temporary files out
						//
						Efs.Cleanup();

						newstuff = filter.Result;
					}
					else
					{
						newstuff = true;
					}


					if (newstuff || s_InfoE.Abandoned)
					{
						status = "Indexing " + s_InfoE.sPath;
						Log.ExtendedMsg("A","Indexing " + s_InfoE.sPath);

						show_indexing_status(Info, Info.BatchProgress);
						termcount = create_idx_file(Info, s_InfoE, idxnum, out newidx);
						addeddoc = true;
					}
				}

				// The title is fixed for every item found to exist, indexed in this pass or not.
				Utilities.FixTitle(s_InfoE);
			}
			return addeddoc;
		}



		// This function breaks up filenames on capital letters, 
		// returns a list of phrases
		//
		// "GreatBigFile" becomes "great big file" and "great big" while 
		// "GreatBIGFile" becomes "great big file" and "big file"
		ArrayList
				BreakFileName(string fn)
		{
			// Classifies each character as lower, upper, digit or other and adds a lowercased
			// piece at each change of class. A second pass adds the runs between non-alphanumeric
			// characters, and finally the whole name without extension is added; "MyFile.txt"
			// gives "my", "file" and "myfile".
			int i;
			int j;
			Hashtable hsPhrases = new Hashtable();
			char chNewState;
			string sTmp;

			int e; // length of filename without extension
			// Everything from the last dot on is ignored; a name with no dot is used whole.
			e = fn.LastIndexOf('.');
			if (e < 0)
				e = fn.Length;


			bool lastServedCrunched = false;

			char chState;
			chState = 'X';
			j = 0;
			i = 0;
			for (; i < e; i++)
			{

				if (char.IsLower(fn, i))
				{
					chNewState = 'L';
				}
				else if (char.IsUpper(fn, i))
				{
					chNewState = 'U';
				}
				else if (char.IsDigit(fn, i))
				{
					chNewState = 'D';
				}
				else
				{
					chNewState = 'O';
				}

				if (chState != chNewState)
				{

					// When a lowercase letter follows a run of two or more capitals, the last
					// capital is taken to begin the next word; the run is added both without and
					// with that capital, and j moves back one place.
					if (chState == 'U' && chNewState == 'L' && (i - j) > 1)
					{
						sTmp = fn.Substring(j, (i - j) - 1).ToLower();
						if (!hsPhrases.Contains(sTmp))
						{
							hsPhrases.Add(sTmp, 1);
						}
						sTmp = fn.Substring(j, (i - j)).ToLower();
						if (!hsPhrases.Contains(sTmp))
						{
							hsPhrases.Add(sTmp, 1);
						}
						j = (i) - 1;
						lastServedCrunched = true;

					}
					else if (!(chState == 'U' && chNewState == 'L'))
					{
						switch (chState)
						{
							case 'O':
								break;
							case 'X':
								break;
							default:
								sTmp = fn.Substring(j, (i - j)).ToLower();
								if (!hsPhrases.Contains(sTmp))
								{
									hsPhrases.Add(sTmp, 1);
								}

								if (lastServedCrunched)
								{
									sTmp = fn.Substring(j + 1, (i - j) - 1).ToLower();
									if (!hsPhrases.Contains(sTmp))
									{
										hsPhrases.Add(sTmp, 1);
									}

									lastServedCrunched = false;
								}

								break;


						}
						j = i;
					}

					chState = chNewState;

				}
			}
			sTmp = fn.Substring(j, (i - j)).ToLower();
			if (!hsPhrases.Contains(sTmp))
			{
				hsPhrases.Add(sTmp, 1);
			}

			if (lastServedCrunched)
			{
				sTmp = fn.Substring(j + 1, (i - j) - 1).ToLower();
				if (!hsPhrases.Contains(sTmp))
				{
					hsPhrases.Add(sTmp, 1);
				}
				lastServedCrunched = false;
			}


			// Now do the whole word
			chState = 'X';
			j = 0;
			i = 0;
			for (; i < e; i++)
			{

				if (char.IsLower(fn, i))
				{
					chNewState = 'W';
				}
				else if (char.IsUpper(fn, i))
				{
					chNewState = 'W';
				}
				else if (char.IsDigit(fn, i))
				{
					chNewState = 'W';
				}
				else
				{
					chNewState = 'O';
				}

				if (chState != chNewState)
				{
					switch (chState)
					{
						case 'O':
							break;
						case 'X':
							break;
						default:
							sTmp = fn.Substring(j, (i - j)).ToLower();
							if (!hsPhrases.Contains(sTmp))
							{
								hsPhrases.Add(sTmp, 1);
							}
							break;


					}
					j = i;

					chState = chNewState;

				}
			}
			sTmp = fn.Substring(j, (i - j)).ToLower();
			if (!hsPhrases.Contains(sTmp))
			{
				hsPhrases.Add(sTmp, 1);
			}



			sTmp = fn.Substring(0, e).ToLower();
			if (!hsPhrases.Contains(sTmp))
			{
				hsPhrases.Add(sTmp, 1);
			}


			// The list follows the Hashtable's key order, not the order of the pieces in the name,
			// and holds each piece once.
			ArrayList al = new ArrayList();
			foreach (string phrase in hsPhrases.Keys)
			{
				al.Add(phrase);
			}
			return al;
		}




		/// <summary>
		/// Splits the path on backslashes and breaks every part except the first, so
		/// "C:\Work\MyFile" yields the pieces of "Work" and "MyFile".
		/// </summary>
		ArrayList BreakPathName(string pn)
		{
			int i;

			ArrayList names = new ArrayList();
			ArrayList onenames;

			string[] dpath;
			dpath = Regex.Split(pn, @"\\");
			for (i = 1; i < dpath.Length; i++)
			{
				onenames = BreakFileName(dpath[i]);
				for (int j = 0; j < onenames.Count; j++)
				{
					names.Add(onenames[j]);
				}
			}
			return names;
		}



		// This function scans the extracted text of a file for terms and adds
		// each term, and the phrases of up to four words that end with it,
		// to the memory index.  Full memory blocks are written to numbered
		// temp files, which are merged into the index file for idxnum
		int create_idx_file(FileInfoDB Info, InfoEntry s_InfoE,
			int idxnum,
			out bool newidx
			)
		{
			// Reads the file's stored text in 4096-byte blocks and adds single words plus the 2-,
			// 3- and 4-word phrases ending in them to MemIb, followed by file-name, path and type
			// terms. When MemIb fills mid-file, blocks are spilled to temp files "1", "2" and so
			// on, which are merged into "d" + idxnum.
			EfsFileInfo elementStatus;
			byte[] buffer = new byte[4096];

			string content;
			string word;
			string term;
			int count;
			int j;
			string[] sif = new string[4];
			bool[] need_sif = new bool[4];
			bool[] stop_sif = new bool[4];
			int sif_count = 0;
			bool shifted = false;
			bool check_templates = false;
			int txt_pos = 0;
			IndexRecordB nr;
			int word_count = 0;
			int new_terms = 0;
			int terms = 0;
			int ff = 1;
			string phrase = "";
			// A separator is one or two backslashes, one or two slashes, one or two dots, or "@".
			Regex regSeparator = new Regex(@"^(\\{1,2}|\/{1,2}|\.{1,2}|\@)$");

			newidx = false;
			elementStatus = new EfsFileInfo(Efs, s_InfoE.iNum);

			// Handle the case where there are no words in the document.
			if (elementStatus.Exists && elementStatus.Length > 0)
			{
				sif_count = 0;
				sif[0] = "";
				sif[1] = "";
				sif[2] = "";
				sif[3] = "";

				need_sif[0] = false;
				need_sif[1] = false;
				need_sif[2] = false;
				need_sif[3] = false;
				stop_sif[0] = false;
				stop_sif[1] = false;
				stop_sif[2] = false;
				stop_sif[3] = false;
				shifted = false;
				check_templates = false;

				EfsStreamReader elementFile = new EfsStreamReader(Efs);
				elementFile.Open(elementStatus);

				txt_pos = 0; // position in the file (assume 4G or less)
				if (s_InfoE.bIndexed == true)
					return 0;

				bool keep_indexing = true;
				bool index_phrases = true;

				// words joined by separators, as in paths and addresses
				string joined = "";
				bool joined_word_last = false;
				int joined_count = 0;
				int joined_sep_length = 0;

				// {%tag} meta fields in the text
				int meta_state = 0;
				string meta_tag = "";
				bool meta_active = false;
				int meta_count = 0;


				while ((count = elementFile.Read(buffer, 0, 4096)) > 0
					&& keep_indexing)
				{
					PauseCheck();
					if (Constants.CancelBuild)
					{
						elementFile.Close();
						return 0;
					}

					// Leave partial words for the next read
					j = 0;
					// Trailing bytes of a partial word are held back by moving the position back:
					// a block ending in "the quic" rewinds 4 bytes. A 4096-byte block with no
					// whitespace at all is skipped without rewinding.
					while (!Char.IsWhiteSpace(Convert.ToChar(buffer[count - 1])))
					{
						j++;
						count--;
						if (count == 0)
							break;
					}
					if (count <= 0)
					{
						txt_pos = (int) elementFile.Position;
						continue;
					}

					elementFile.Position = elementFile.Position - j;

					content = PdfTools.StandardFonts.GetString(buffer, 0, count);
					// The first block that yields a phrase supplies the title candidate: tags are
					// removed, the first 80 characters kept and cut back to the last space.
					if (phrase.Length == 0)
					{
						phrase =
							System.Text.RegularExpressions.Regex.Replace(content,
							@"\{\%[a-z0-9_]*\}", "");
						phrase = phrase.Substring(0, Math.Min(80, phrase.Length));
						int last_space = phrase.LastIndexOf(" ");
						if (last_space > 0)
							phrase = phrase.Substring(0, last_space);
					}

					content = content.ToLower();
					content =
						System.Text.RegularExpressions.Regex.Replace(content, "-+",
						"-");
					content =
						System.Text.RegularExpressions.Regex.Replace(content,
						"\"'", " ");
					content =
						System.Text.RegularExpressions.Regex.Replace(content,
						@"\s+", " ");

					string[] Words;
					// Splitting also happens before "{%", so a tag start becomes a separate token.
					Words = Regex.Split(content, @"(\b|(?={%))");
					foreach (string token in Words)
					{
						if (token != "" && token != " ")
						{
							if (keep_indexing == false)
							{
								break;
							}


							string[] more_wordsplit;
							more_wordsplit = Regex.Split(token, @"-");
							foreach (string word_term in more_wordsplit)
							{
								// skip terms that hold the marker character
								if (word_term.IndexOf('þ') >= 0)
									continue;

								if (keep_indexing == false)
								{
									break;
								}

								// A full table is written out under the number ff, and that number
								// is moved on so the next spill gets a new file.
								if (MemIb.Full)
								{
									terms = WriteIdxFile("", ff, MemIb,
										false, 4);
									ff++;
									MemIb.Clear();
									newidx = true;
								}

								// Runs of word, separator, word are joined so that paths and
								// addresses become a single term. A token that is neither a
								// separator nor a word closes the run and, if it holds at least
								// three parts, stores it; "john.smith@mail," stores
								// "john.smith@mail". Two words or two separators in a row discard
								// the run.
								if (regSeparator.IsMatch(word_term))
								{
									if (joined.Length == 0)
									{
										joined_word_last = false;
										joined_count = 0;
										joined_sep_length = 0;
									}
									else if (joined_word_last)
									{
										joined = joined + word_term;
										joined_word_last = false;
										joined_count++;
										joined_sep_length = word_term.Length;
									}
									else
									{
										joined = "";
										joined_word_last = false;
										joined_count = 0;
										joined_sep_length = 0;
									}
								}
								else if (Regex.IsMatch(word_term, @"^\w+$"))
								{
									if (joined.Length == 0)
									{
										joined = word_term;
										joined_word_last = true;
										joined_count++;
										joined_sep_length = 0;
									}
									else if (joined_word_last)
									{
										joined = "";
										joined_word_last = false;
										joined_count = 0;
										joined_sep_length = 0;
									}
									else
									{
										joined = joined + word_term;
										joined_word_last = true;
										joined_count++;
										joined_sep_length = 0;
									}
								}
								else if (joined.Length > 0)
								{
									// A trailing separator is dropped before the run is stored, so
									// "a." becomes "a" and is not stored.
									joined = joined.Substring(0,
										joined.Length - joined_sep_length);

									if (joined.Length > 0 && joined_count > 2)
									{
										if (MemIb.Contains(joined,
											s_InfoE.iNum))
										{
											nr = MemIb.LookupLast(joined,
												s_InfoE.iNum, true);
											nr.score = nr.score + 1;
										}
										else
										{
											nr = new IndexRecordB(
												s_InfoE.iNum, 1,
												txt_pos, true);
											MemIb.Add(joined, nr, true);
										}
									}

									joined = "";
									joined_word_last = false;
									joined_count = 0;
									joined_sep_length = 0;
								}


								word =
									Regex.Replace(word_term, @"__+", "_");
								word = Regex.Replace(word, @"~~+", "~");
								word = Regex.Replace(word, @"\*\*+", "*");
								word =
									Regex.Replace(word, @"----+", "--");
								word = word.Trim();
								if (word.Length == 0)
								{
									continue;
								}

								// single punctuation marks are ignored
								if (word.Length == 1 && "/:,()[]".IndexOf(word[0]) >= 0)
								{
									continue;
								}

								bool is_space = Regex.IsMatch(word, @"^\s+$");
								// Tokens made only of non-word characters, and words longer than
								// 32 characters, end the current phrase.
								bool breaks_phrase = (Regex.IsMatch(word, @"^\W*$") && !is_space)
									|| word.Length > 32;

								// Right after a phrase word, a shift, or a phrase-end word, a
								// breaking token is passed over instead of clearing the window.
								if (need_sif[3] && breaks_phrase)
									continue;
								if ((shifted || stop_sif[3]) && breaks_phrase)
									continue;

								// Builds a field tag across three tokens: "{%", then the name,
								// then "}", so "{%", "title", "}" make meta_tag "{%title}" and
								// mark later words as inside that field until "{%}".
								if (meta_state == 0 && Regex.IsMatch(word, @"\{\%$"))
								{
									meta_state = 1;
									meta_tag = "{%";
									breaks_phrase = true;
								}
								else
								{
									if (meta_state == 1 && Regex.IsMatch(word, @"^[a-z0-9_]+$"))
									{
										meta_state = 2;
										meta_tag = meta_tag + word;
										continue;
									}
									if (meta_state == 2 && word[0] == '}')
									{
										meta_active = true;
										meta_tag = meta_tag + word[0];
										meta_state = 0;
										meta_count = 0;
										continue;
									}
									meta_state = 0;
								}

								if (Regex.IsMatch(word, @"\{\%\}"))
								{
									meta_active = false;
									meta_state = 0;
									meta_count = 0;
									breaks_phrase = true;
								}

								// A field running past 500 words stops being tagged.
								if (meta_count > 500)
								{
									meta_active = false;
									meta_count = 0;
								}

								if (breaks_phrase)
								{
									sif_count = 0;
									sif[0] = "";
									sif[1] = "";
									sif[2] = "";
									sif[3] = "";
									need_sif[0] = false;
									need_sif[1] = false;
									need_sif[2] = false;
									need_sif[3] = false;
									stop_sif[0] = false;
									stop_sif[1] = false;
									stop_sif[2] = false;
									stop_sif[3] = false;
									shifted = false;
									check_templates = false;
								}
								else if (!is_space)
								{
									// The window holds the last four words with the newest in
									// sif[3]; sif_count is how many of them are valid.
									if (sif_count < 4)
										sif_count++;

									sif[0] = sif[1];
									sif[1] = sif[2];
									sif[2] = sif[3];
									sif[3] = word;
									need_sif[0] = need_sif[1];
									need_sif[1] = need_sif[2];
									need_sif[2] = need_sif[3];
									need_sif[3] = Globals.SearchConfig.IsPhraseWord(word);
									stop_sif[0] = stop_sif[1];
									stop_sif[1] = stop_sif[2];
									stop_sif[2] = stop_sif[3];
									stop_sif[3] = Globals.SearchConfig.IsPhraseEndWord(word);
									shifted = false;

									word_count++;

									// files made mostly of unique terms get no phrases,
									// and indexing stops early for the worst of them
									if (word_count == Constants.INDEX_TRASH_1_SAMPLE && (double) new_terms / word_count > Constants.INDEX_TRASH_1_RATIO)
									{
										index_phrases = false;
									}
									if (word_count == Constants.INDEX_TRASH_2_SAMPLE && (double) new_terms / word_count > Constants.INDEX_TRASH_2_RATIO)
									{
										keep_indexing = false;
										index_phrases = false;
										// Setting the attempts to the maximum is stored at once
										// through UpdateAttempts.
										s_InfoE.iIndexAttempts = Constants.MAX_INDEX_ATTEMPTS;
										Info.UpdateAttempts(s_InfoE);
									}

									if (meta_active)
										meta_count++;

									if (!hsSkipWords.Contains(word))
										new_terms += add_index_entry(word,
											s_InfoE.iNum,
											txt_pos,
											check_templates, true,
											meta_active, meta_tag,
											meta_count, sif, 3, 1);

									// After "the quick brown fox", the word "fox" adds "fox",
									// "brown fox", "quick brown fox" and "the quick brown fox";
									// the 4-word phrase is added with force_index false.
									if (sif_count > 1 && index_phrases)
									{
										term = string.Join(" ", sif, 2, 2);
										add_index_entry(term,
											s_InfoE.iNum,
											txt_pos,
											check_templates, true,
											meta_active, meta_tag,
											meta_count, sif, 2, 2);
									}
									if (sif_count > 2 && index_phrases)
									{
										term = string.Join(" ", sif, 1, 3);
										add_index_entry(term,
											s_InfoE.iNum,
											txt_pos,
											check_templates, true,
											meta_active, meta_tag,
											meta_count, sif, 1, 3);
									}
									if (sif_count > 3 && index_phrases)
									{
										term = string.Join(" ", sif, 0, 4);
										add_index_entry(term,
											s_InfoE.iNum,
											txt_pos,
											check_templates, false,
											meta_active, meta_tag,
											meta_count, sif, 0, 4);
									}

									// drop phrase end words from the middle of the phrase
									//
									if (sif_count > 1 && stop_sif[2])
									{
										sif[2] = sif[1];
										sif[1] = sif[0];
										need_sif[2] = need_sif[1];
										need_sif[1] = need_sif[0];
										stop_sif[2] = false;
										sif_count--;
										if (stop_sif[3])
										{
											sif[3] = sif[2];
											sif[2] = sif[1];
											sif[1] = sif[0];
											need_sif[3] = need_sif[2];
											need_sif[2] = need_sif[1];
											need_sif[1] = need_sif[0];
											stop_sif[3] = false;
											sif_count--;
										}
										shifted = true;
									}
								}
							}
						}
					}

					txt_pos = (int) elementFile.Position;
				}
				elementFile.Close();
			}

			// add file name and path terms for items that are not mail
			if (s_InfoE.sMailID == null)
			{
				// Folders break their own name for both the {%_f} and the {%_p} terms, while files
				// use their directory for {%_p}.
				ArrayList hsPhrases = BreakFileName(s_InfoE.Filename);
				foreach (string phrase_ in hsPhrases)
				{
					if (MemIb.Full)
					{
						terms = WriteIdxFile("", ff, MemIb,
							false, 4);
						ff++;
						MemIb.Clear();
						newidx = true;
					}
					add_index_entry(phrase_.ToLower(),
						s_InfoE.iNum,
						0, false, true, true, "{%_f}", 1, null, 0, 0);
				}

				ArrayList hsdPaths;
				if (s_InfoE.eType == InfoEntry.Type.Folder)
				{
					hsdPaths = BreakFileName(s_InfoE.Filename);
				}
				else
				{
					hsdPaths = BreakPathName(s_InfoE.Directory);
				}
				foreach (string phrase_ in hsdPaths)
				{
					if (MemIb.Full)
					{
						terms = WriteIdxFile("", ff, MemIb,
							false, 4);
						ff++;
						MemIb.Clear();
						newidx = true;
					}
					add_index_entry(phrase_.ToLower(),
						s_InfoE.iNum,
						0, false, true, true, "{%_p}", 1, null, 0, 0);
				}
			}

			// eext names the file type, added as a {%_item} term next to the raw extension:
			// "report.doc" adds "doc" and "word", and "page.htm" adds "htm" and "html"; "ignore"
			// adds no type word for email.
			string eext;
			eext = "";

			if (s_InfoE.eType == InfoEntry.Type.Email)
			{
				eext = "ignore";
			}

			if (s_InfoE.eType == InfoEntry.Type.Folder)
			{
				eext = "folder";
			}

			// A text-file match takes precedence over the folder or email type.
			if (textFS.IsMatch(s_InfoE.Filename)
					|| Constants.regTxtFile.IsMatch(s_InfoE.Filename))
			{
				eext = "text";
			}

			string extension;
			// The extension is the part after the last dot, so "a.tar.gz" gives "gz".
			Match mext = Regex.Match(s_InfoE.Filename, @"\.[^\.]+$");
			if (mext.Length > 0)
				extension = mext.Value.Substring(1, mext.Value.Length - 1).ToLower();
			else
				extension = "";

			if (eext == "")
			{
				if (extension == "doc")
				{
					eext = "word";
				}
				else if (extension == "dot")
				{
					eext = "word";
				}
				else if (extension == "ppt")
				{
					eext = "powerpoint";
				}
				else if (extension == "pot")
				{
					eext = "powerpoint";
				}
				else if (extension == "xls")
				{
					eext = "excel";
				}
				else if (extension == "xlt")
				{
					eext = "excel";
				}
				else if (extension == "wpd")
				{
					eext = "wordperfect";
				}
				else if (extension == "htm")
				{
					eext = "html";
				}
			}

			eext = eext.ToLower();

			if (extension != "")
			{
				add_index_entry(extension,
					s_InfoE.iNum,
					0, false, true, true, "{%_item}", 1, null, 0, 0);
			}

			if (eext != "" && eext != "ignore" && eext != extension)
			{
				add_index_entry(eext,
					s_InfoE.iNum,
					0, false, true, true, "{%_item}", 1, null, 0, 0);
			}


			s_InfoE.lWordCount = word_count;
			SrcExists[s_InfoE.iNum] = true;
			WordCounts[s_InfoE.iNum] = (int)s_InfoE.lWordCount;


			// ff above 1 means the table was spilled at least once. The rest is written as file ff
			// and the files are merged pairwise; the last pair is merged straight into "d" +
			// idxnum. With ff = 3, "1" and "2" become "1" and "3" becomes "2", and then "1" and
			// "2" go into the index file.
			if (ff > 1)
			{
				terms = WriteIdxFile("", ff, MemIb, false, 1);
				MemIb.Clear();
				newidx = true;
				int u, v, w, k;
				IndexWriter bld;
				while (ff > 1)
				{
					k = 0;
					w = ff;
					for (u = 1; u < w; u += 2)
					{
						k++;
						v = u + 1;
						ff--;
						bld = new IndexWriter();
						bool final_merge = w == 2;
						if (final_merge)
						{
							bld.Open(IndexDirPath, "d" +
								(idxnum));
						}
						else
						{
							bld.Open(IndexDirPath, "dzz");
						}
						terms = bld.Merge(SrcExists,
							WordCounts,
							IndexDirPath,
							u.ToString(), v.ToString(), final_merge, false, null);
						bld.Close();
						bld = null;
						System.GC.Collect();

						Database.Delete(u.ToString());
						Database.Delete(v.ToString());
						if (!final_merge)
							Database.Rename("dzz", k.ToString());
						PauseCheck();
						if (Constants.CancelBuild)
							return 0;

					}
					if ((w & 1) == 1)
					{
						k++;
						Database.Rename(w.ToString(), k.ToString());
					}
				}
			}

			// An item still titled "Untitled" takes the phrase from the start of its text, with
			// quotes removed and whitespace collapsed.
			if (s_InfoE.sTitle == "Untitled")
			{
				if (phrase.Length > 0)
				{
					// (otherwise can generate headlines with title cell spacing)
					if (!Regex.IsMatch(phrase, @"^\s*$"))
					{
						s_InfoE.sTitle = Regex.Replace(phrase, "\"", "");
						s_InfoE.sTitle =
							Regex.Replace(s_InfoE.sTitle, @"[\s]+", " ");
					}
				}
			}
			return terms;
		}



		/// <summary>
		/// Writes every term in the table, with its records, to prefix + idxnum and returns how
		/// many terms were written, or 0 on a cancel, in which case the partial file is deleted.
		/// The delete uses IndexDirPath while the writer opens under Constants.sIndexData, so the
		/// two must name the same directory.
		/// </summary>
		int
				WriteIdxFile(string prefix
				, int idxnum, IndexBuilder ib, bool filter, int weight
				)
		{
			IndexRecordB rec;
			IndexRecordB[] recs;
			int i;

			float score;
			float score_divisor;


			IndexEntry outputrec;
			byte[] bout = new byte[1024];
			int length;

			bool isfirst = true;
			int prev_file = 0;
			int written = 0;
			int count;


			FileInfo objDelIndx;
			objDelIndx = new FileInfo(IndexDirPath + @"\" + prefix
				+ idxnum + ".il");
			if (objDelIndx.Exists)
				objDelIndx.Delete();


			IndexWriter bld;
			bld = new IndexWriter();

			bld.Open(Constants.sIndexData, prefix + idxnum);


			ICollection keys = ib.Keys;
			ArrayList al = new ArrayList();
			foreach (string key in keys)
			{
				PauseCheck();
				if (Constants.CancelBuild)
				{
					bld.Close();

					try
					{
						objDelIndx.Delete();
					}
					catch { }
					return 0;
				}

				al.Add(new OrdinalString(key));
			}

			// Keys are written in the order that OrdinalString defines.
			al.Sort();

			foreach (OrdinalString oskey in al)
			{
				PauseCheck();
				if (Constants.CancelBuild)
				{
					bld.Close();

					try
					{
						objDelIndx.Delete();
					}
					catch { }
					return 0;
				}


				count = ib.RecordCount(oskey.S);
				if (count == 1)
				{
					recs = new IndexRecordB[1];
					recs[0] = ib.LookupFirst(oskey.S);
				}
				else
				{
					recs = new IndexRecordB[count];
					rec = ib.LookupFirst(oskey.S);
					for (i = 0; i < count; i++)
					{
						recs[i] = rec;
						rec = ib.Next(rec);
					}
					Array.Sort(recs);

				}

				prev_file = 0;
				isfirst = true;

				outputrec = new IndexEntry(IndexEntry.Format.Hex);
				for (i = 0; i < recs.Length; i++)
				{
					rec = recs[i];


					if (rec.force == 1)
					{
						if (isfirst)
						{
							written++;
							bld.WriteLenString(oskey.S);
							isfirst = false;
						}
						// File numbers are stored as the gap from the previous record written for
						// this term: files 5, 9 and 12 are stored as 5, 4 and 3.
						outputrec.Filenum = rec.file - prev_file;
						outputrec.Score = rec.score;
						outputrec.Offset = rec.offset;
						length = outputrec.Encode(bout, 0, false, true);
						bld.Write(bout, 0, length);
						prev_file = rec.file;

					}
					else if (filter)
					{
						// With filtering, the score is divided by the file's word count over
						// weight and compared with a word cutoff or, for keys that contain a
						// space, a phrase cutoff; forced records skip this test.
						score_divisor = ((float) ib.WordCount(rec.file)) / ((float) weight);
						score = rec.score / score_divisor;
						if (oskey.S.IndexOf(' ') < 0
							? score > Constants.INDEX_CUTOFF_WORD
							: score > Constants.INDEX_CUTOFF_PHRASE)
						{
							if (isfirst)
							{
								written++;
								bld.WriteLenString(oskey.S);
								isfirst = false;
							}
							outputrec.Filenum = rec.file - prev_file;
							outputrec.Score = rec.score;
							outputrec.Offset = rec.offset;
							length = outputrec.Encode(bout, 0, false, true);
							bld.Write(bout, 0, length);
							prev_file = rec.file;
						}
					}
					else
					{
						if (isfirst)
						{
							written++;
							bld.WriteLenString(oskey.S);
							isfirst = false;
						}
						outputrec.Filenum = rec.file - prev_file;
						outputrec.Score = rec.score;
						outputrec.Offset = rec.offset;
						length = outputrec.Encode(bout, 0, false, true);
						bld.Write(bout, 0, length);
						prev_file = rec.file;
					}
				}

				// A terminator is written only after terms that got at least one record.
				if (!isfirst)
				{
					length = outputrec.Terminate(bout, 0);
					bld.Write(bout, 0, length);
				}
			}

			bld.IndexTermCount = written;
			bld.Close();

			return written;
		}

		// The skip word table starts out empty
		void build_skip_words()
		{
			hsSkipWords = new Hashtable();
		}


		/// <summary>
		/// Blocks the build thread while a pause flag is set, checking every 1.5 seconds. After a
		/// busy pause it returns without looking at PauseBuild, so a user pause is then taken at
		/// the next call. A cancel ends the wait at once without restoring the task text or the
		/// menu.
		/// </summary>
		void
				PauseCheck()
		{
			string sSaveCurrentTask;

			if (PauseBuildBusy)
			{
				sSaveCurrentTask = CurrentTask;
				CurrentTask = "Paused because of busy system.";
				FHStatusBarInfo info;
				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.PausedBusy;
				if (UpdateStatusBar != null)
				{
					UpdateStatusBar(this, info);
				}
				if (UpdateIndexingMenu != null)
				{
					UpdateIndexingMenu(this, IndexingMode.PausedBusy);
				}
				while (PauseBuildBusy)
				{
					FHMain.EBS.bBuildPaused = true;
					if (Constants.CancelBuild)
					{
						FHMain.EBS.bBuildPaused = false;
						return;
					}
					System.Threading.Thread.Sleep(1500);
				}
				FHMain.EBS.bBuildPaused = false;
				if (UpdateIndexingMenu != null)
				{
					UpdateIndexingMenu(this, IndexingMode.Indexing);
				}
				CurrentTask = sSaveCurrentTask;
				return;
			}

			if (PauseBuild)
			{
				sSaveCurrentTask = CurrentTask;
				CurrentTask = "Paused by user.";
				FHStatusBarInfo info;
				info = new FHStatusBarInfo();
				info.Mode = FHStatusBarMode.Paused;
				if (UpdateStatusBar != null)
				{
					UpdateStatusBar(this, info);
				}
				if (UpdateIndexingMenu != null)
				{
					UpdateIndexingMenu(this, IndexingMode.Paused);
				}
				while (PauseBuild)
				{
					FHMain.EBS.bBuildPaused = true;
					if (Constants.CancelBuild)
					{
						FHMain.EBS.bBuildPaused = false;
						return;
					}
					System.Threading.Thread.Sleep(1500);
				}
				FHMain.EBS.bBuildPaused = false;
				if (UpdateIndexingMenu != null)
				{
					UpdateIndexingMenu(this, IndexingMode.Indexing);
				}
				CurrentTask = sSaveCurrentTask;
			}
		}

	}
}
