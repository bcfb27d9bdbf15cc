#region Namespace Inclusions

using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;

#endregion

namespace Evbedex
{
	/// <summary>The main class for EFS storage.</summary>
	public class Efs
	{

		#region Constants

		private const bool SHOW_DEBUGGING_TEXT = true;
		private const bool SHOW_MORE_DEBUGGING_TEXT = false;
        
		/// <summary>Overall data is accessed in Blocks of this size.</summary>
		public const int STORAGE_BLOCK = 4096;
        
		/// <summary>Unit of file growth.</summary>
		public const int RESOURCE_BLOCK_SIZE = 256;
        
		/// <summary>1 more than max file size in 1 fork.</summary>
		public const int MAX_RESOURCE_FORK_SIZE = STORAGE_BLOCK - RESOURCE_BLOCK_SIZE;
        
		/// <summary>Number of of file descriptors in a table.</summary>
		public const int TABLE_SIZE = STORAGE_BLOCK * 2;
        
		/// <summary>Number of bytes for a file descriptor.</summary>
		public const int FILE_DESCRIPTOR_SIZE = 28;

		/// <summary>number of bytes for a table entry</summary>
		public const int TABLE_ENTRY_SIZE = 8;

		private const int TABLE_HEADER_SIZE = 4;
        
		private const int FREE_NUMBERS_TO_TRACK = 1024;

		// Efs constants
		private const int EFS_MAGIC = 1162236698;
		private const byte EFS_VERSION = 2;
		private const int EFS_HEADER_SIZE = 42;
        
		#endregion
        
		#region Instance Variables

        // Member Variables
        private string		pathName;
        private ClearFileBlock fs;
        private long		tableLocation;
        private int			tableLength;

		private ArrayList	freeNumbers;
		private int			freeNumberHint;

        // EFS Header Info (see WriteHeader())
        private bool		writing;
		private bool		compressing;
		private bool		movingFile;
		private bool		movingTable;

		private long		movingCopyOffset;
        private int			movingSourceFile;
        private long		movingNewLocation;
        private int			movingTableNumber;
        private int			writingFile;
		private EfsFileDescriptor writingFileDescriptor;
		private long		writingFDLocation;		
		private int			firstFile;
		private int			lastFile;
		private ArrayList	openFiles;

		private bool		opened;
		private bool		caughtException;
        
		// Shared Read-Access Setting:
		private bool		sharedRead;

		// RandomNumbers
		public static Random RandomNumbers;
		#endregion

		#region Public Members


		// Constructor
		public Efs()
		{
			RandomNumbers = new Random();

			this.writing = false;
			this.compressing = false;
			this.movingFile = false;
			this.movingTable = false;
			this.sharedRead = false;

			this.writingFile = -1;
			this.writingFileDescriptor = null;
			this.writingFDLocation = -1;
			this.lastFile = - 1;
			this.firstFile = -1;

			this.movingSourceFile = -1;
			this.movingCopyOffset = -1;
			this.movingTableNumber = -1;
			this.movingNewLocation = -1;
			this.openFiles = new ArrayList();

			this.freeNumbers = new ArrayList(FREE_NUMBERS_TO_TRACK);
			this.freeNumberHint = 0;

			this.opened = false;
			this.caughtException = false;
			this.tableLocation = EFS_HEADER_SIZE;


		}//end Constructor

		public bool CaughtException
		{
			get {return caughtException;}
		}//end CaughtException

		public int LastFile
		{
			get {return lastFile;}
		}//end LastFile

		/// <summary>
		/// Returns -2, not -1, when nothing is being written, because -1 is the stored "no file"
		/// value.
		/// </summary>
		public int WritingFile
		{
			get
			{
				if (writing == true)
					return writingFile;
				else
					return -2; // -2 means there is no writing file
			}
		}//end WritingFile

		public void Create(string PathName)
		{
			pathName = PathName;
            
			try
			{
				this.fs = new ClearFileBlock(pathName,FileMode.Create, false);
			}
			catch(Exception e)
			{
				Utilities.ShowErrorMessage("could not create efs backing store.",e.Message);
				caughtException = true;
				return;
			}//end catch

			try
			{
				this.WriteHeader();
			}
			catch(Exception e)
			{
				Utilities.ShowErrorMessage("could not write efs header.",e.Message);
				caughtException = true;
				return;
			}//end catch

			this.tableLength = 0;
			try
			{
				// write storage table header
				this.WriteTableHeader();
			}
			catch(Exception e)
			{
				Utilities.ShowErrorMessage("could not open efs table header.",e.Message);
				caughtException = true;
				return;
			}//end catch

			freeNumbers.Clear();
			freeNumberHint = 0;

			this.opened = true;
		}//end Create

		public void Recreate()
		{
			if (opened)
				Close();

			try
			{
				System.IO.File.Delete(pathName);
			}
			catch {}

			Open(pathName,false);
		}//end Recreate

		public void Open(string PathName, bool sharedread)
		{

			byte[] Buff = new byte[STORAGE_BLOCK];
            
			pathName = PathName;
			sharedRead = sharedread;
			this.caughtException = false;
			
			// Open file
			try
			{
				if(Constants.Sandals)
				{
					this.fs = new ClearFileBlock(pathName, FileMode.Open, sharedRead);
				}
				else
				{
					this.fs = new ClearFileBlock(pathName, FileMode.OpenOrCreate, sharedRead);
				}
			}
			catch(Exception e)
			{ 
				if(Constants.Sandals)
				{
					MessageBox.Show("Could not open the database.  Are you sure " +
						Constants.sIndexData + " is the correct location?  Select Options | Preferences " +
						"from the menu and click on the Server tab to change.\n\nAdditional information:\n" +
						e.Message, "Midador Search Problem", 
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				else
				{
					Utilities.ShowErrorMessage("could not open efs backing store.",e.Message);
				}
				caughtException = true;
				return;
			}//end catch
            
			// Read header
			if ((this.fs.Length < EFS_HEADER_SIZE) || (this.ReadHeader() == false))
			{
				// File isn't correct, recreate
				try
				{
					this.fs.Close();
				}
				catch(Exception e)
				{
					Utilities.ShowErrorMessage("could not close efs backing store.",e.Message);
					caughtException = true;
					return;
				}//end catch
                
				if (sharedRead == false)
					this.Create(pathName);
                
				this.opened = true;
				return;
			}//end if

			// read table location and data
			try
			{
				this.fs.Seek(tableLocation,SeekOrigin.Begin);
				this.fs.Read(Buff,0,4);
				this.tableLength = EfsUtil.BATI(Buff,0);
				
			}
			catch(Exception e)
			{
				Utilities.ShowErrorMessage("could load efs backing store.",e.Message);
				caughtException = true;
				return;
			}//end catch
			
			this.opened = true;

			if(Constants.Sandals == false)
			{
				// Recovery runs only after opened is set, because Lookup needs it.
				if (this.writing == true)
					this.RecoverWrite();
	            
				if (this.compressing == true)
				{
					if (this.movingFile == true)
						this.RecoverMoveFile();
					if (this.movingTable == true)
						this.RecoverMoveTable();
					this.compressing = false;
					this.WriteHeader();
				}//end if
			}//end if
		}//end Open
        
		public void DeleteFile(int FileNumber)
		{

			long FileDescriptorLocation;
            

			if (!this.opened)
				throw new IOException("Can't delete a file since Efs is not open.");

			EfsFileDescriptor fd = this.Lookup(FileNumber, out FileDescriptorLocation);

			if (fd == null)
				return;

			if (fd.Valid == false)
				return;

			// Deletion only sets a flag; space and number are reclaimed later by Compress.
			fd.Deleted = true;

			// WRITE 
			lock(this.fs)
			{
				this.fs.Seek(FileDescriptorLocation,SeekOrigin.Begin);
				this.fs.Write(fd.GetBytes(),0,FILE_DESCRIPTOR_SIZE);
				this.fs.Flush();
			}//end lock
		}//end DeleteFile
        
		public void Compress()
		{
			if (!this.opened)
				throw new IOException("Can't compress since Efs is not open.");
            
			EfsFileDescriptor fd, nextfd;
			long fdLocation = 0, nextfdLocation = 0;
			long hole = 0;
			long unusedSpace = 0;
			long movepoint = -1;
			long lastfdloc = -1;
			int lastfd = -1;
			long[] truePointers = new long[TABLE_SIZE];
			truePointers.Initialize(); // initialize to 0

			// The compressing flag is persisted first so that Open knows to finish or clear an
			// interrupted move after a crash.
			this.compressing = true;
			this.WriteHeader();

			byte[] buff = new byte[TABLE_SIZE * TABLE_ENTRY_SIZE];
			EfsTableEntry et = null;

			// READ
			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(tableLocation + TABLE_HEADER_SIZE, SeekOrigin.Begin);
				this.fs.Read(buff, 0, TABLE_SIZE * TABLE_ENTRY_SIZE);
			}//end lock
            
			for (int i = 0; i < tableLength; i++)
			{
				et = new EfsTableEntry(buff, i * TABLE_ENTRY_SIZE);
				truePointers[i] = et.Pointer;
			}//end for

			buff = null;
			// end load of table pointers
            
			fd = this.Lookup(firstFile, out fdLocation);
            
			while (fd != null)
			{
				nextfd = this.Lookup(fd.NextFile, out nextfdLocation);
				if (nextfd != null)
				{
				 	// Gap between the end of this file's allocation and the start of the next file
				 	// in chain order; positive means reclaimable space.
				 	hole = nextfd.Position - (fd.Position + fd.AllocatedSize);

					// check to see if the last file we just passed by was the
					// last file in a table
					if (fd.NextIsTable == true)
					{
						// File numbers split into table number (high bits) and slot (low 13 bits),
						// since TABLE_SIZE is 8192. Example: file 8200 is table 1, slot 8.
						int fileTable = nextfd.Number >> 13; // 8192
						int curTable = fd.Number >> 13; // 8192
						// remove a chunk of space for each table between these two files.
						// this allows a correct final fd in a table to be moved and compressed
						for (int i = (curTable + 1); i <= fileTable; i++)
						{
							// Each table that sits between two consecutive files takes TABLE_SIZE
							// * FILE_DESCRIPTOR_SIZE = 8192 * 28 = 229376 bytes, which is occupied
							// space and not a gap.
							hole -= (long)TABLE_SIZE * (long)FILE_DESCRIPTOR_SIZE;
						}
						

					}//end if

					if (hole > 0)
					{
						unusedSpace += hole;
						// A deleted file's own space is reclaimed too, so the move point is its start.
						if (movepoint < 0)
							movepoint = fd.Deleted ? fd.Position : fd.Position + fd.AllocatedSize;
					}//end if
				}//end if

				// Space past the end of the last file's allocation up to the container end also
				// counts as unused and is cut off by SetLength below.
				if (fd.Number == lastFile &&
					fs.Length > (fd.Position + fd.AllocatedSize))
					unusedSpace += fs.Length - (fd.Position + fd.AllocatedSize);
                
				if (fd.Deleted)
				{
					unusedSpace += fd.AllocatedSize;
                    
					if (fd.Number == firstFile)
					{
						firstFile = fd.NextFile;
						WriteHeader();
					}//end if

					// The movepoint is the lowest free offset; later live files and tables are
					// slid down to it in chain order.
					if (movepoint < 0 && fd.AllocatedSize > 0)
						movepoint = fd.Position;

					if (lastfd >= 0)
					{	// make the prev-to-last fd point to the new
						// and still in-tact last file fd
						long lastfdfdloc = 0;
						EfsFileDescriptor lasttofd = Lookup(lastfd, out lastfdfdloc);
						lasttofd.NextFile = fd.NextFile;
						if (fd.NextIsTable)
							lasttofd.NextIsTable = true;
						// WRITE
						lock(this.fs)
						{
							this.fs.Seek(lastfdfdloc, SeekOrigin.Begin);
							this.fs.Write(lasttofd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
							// zero out the deleted fd
							this.fs.Seek(fdLocation,SeekOrigin.Begin);
							this.fs.Write(EfsFileDescriptor.GetRandBytes(),0,FILE_DESCRIPTOR_SIZE);
							this.fs.Flush();
						}//end lock
					}//end if
					else
					{	// if there's no previous fd, then there's no who to tell of the
						// use of this file's fd space. zero out the deleted fd
						// WRITE
						lock(this.fs)
						{
							this.fs.Seek(fdLocation,SeekOrigin.Begin);
							this.fs.Write(EfsFileDescriptor.GetRandBytes(),0,FILE_DESCRIPTOR_SIZE);
							this.fs.Flush();
						}//end lock
					}//end else
					// Numbers of purged descriptors are reused by GetNextFreeNumber; at most
					// FREE_NUMBERS_TO_TRACK are kept.
					if (freeNumbers.Count < FREE_NUMBERS_TO_TRACK)
						freeNumbers.Add(fd.Number);

				}//end if
				else
				{	//if not deleted
					lastfd = fd.Number;
					if (unusedSpace > 0 && movepoint >= 0 &&
						movepoint < fd.Position)
					{
						// Live files are only moved backwards (movepoint < Position), so a copy
						// never overwrites bytes it has not yet read, except when source and
						// destination regions overlap.
						MoveFile(fd, fdLocation, movepoint);
						// The next live file or table is packed right after this one's allocation.
						movepoint += fd.AllocatedSize;
					}//end if
				}//end else

				// if the file we just wrote the last file on top of was a table, 
				// write out the next table, and increment the movepoint
				if (fd.NextIsTable == true && unusedSpace > 0)
				{
					if(nextfd != null) // if there's another file after this table
					{
						int fileTable = nextfd.Number >> 13; // 8192
						int curTable = fd.Number >> 13; // 8192
						for (int i = (curTable + 1); i <= fileTable; i++)
						{
							// Tables that sat between this file and the next in chain order are
							// packed after it so the gap they leave is reclaimed too.
							MoveTable(i, movepoint);
							movepoint += TABLE_SIZE * FILE_DESCRIPTOR_SIZE;
						}
					}
					else // this was the last table in the file
					{
						MoveTable(fd.Number >> 13, movepoint);
						movepoint += TABLE_SIZE * FILE_DESCRIPTOR_SIZE;
					}//end else
					if (nextfd != null)
						this.Lookup(nextfd.Number, out nextfdLocation); // reset the nextfd pointer. This will screw up future fds if we don't.

				}//end if
                
				fd = nextfd;
				fdLocation = nextfdLocation;
			}//end while
            
			// COMPRESSION
			this.fs.SetLength(this.fs.Length - unusedSpace);
            
			this.fs.Flush();
            
			this.lastFile = lastfd;

			this.compressing = false;
            
			// update header
			this.WriteHeader();
		}//end Compress
        
		public void Close()
		{
			this.opened = false;
			this.fs.Close();
		}//end Close
        
		public bool Opened
		{
			get {return this.opened;}
		}//end Opened

		public void Cleanup()
		{
			if(writing)
				CloseFile(writingFile);
		}

		public void CloseFile(int FileNumber)
		{
			if (!this.opened)
				throw new IOException("Can't close file since Efs is not open.");

			if (this.writingFile == FileNumber)
			{
				if (this.writingFileDescriptor != null)
				{
					// WRITE
					lock(this.fs)
					{
						this.fs.Seek(writingFDLocation,SeekOrigin.Begin);
						this.fs.Write(writingFileDescriptor.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
                    
						this.fs.Flush();
					}//end lock
				}//end if
				writingFileDescriptor = null;
				writingFDLocation = -1;
				this.writing = false;
				this.writingFile = -1;
            
				this.WriteHeader();
			}//end if
            
			this.openFiles.Remove(FileNumber);

		}//end CloseFile
        
		public EfsFileDescriptor CreateFile(int fileNumber, out long fileDescriptorLocation)
		{
			if (!this.opened)
				throw new IOException("Can't create file since Efs is not open.");

			byte[] buff = new byte[STORAGE_BLOCK];
                        
			long pointer = 0;
			long filepos;			

			int tableNumber = fileNumber >> 13;  // 8192
			int subindex = fileNumber & 8191; //  8191 == 8192 - 1
           
			// Table 0 gets filler entries when the first file is created so a descriptor flagged
			// NextIsTable cannot read leftover bytes as a table pointer.
			if (this.tableLength == 0)
			{ 
				// WRITE
				lock(this.fs)
				{
					// to keep a next-to-last file that has a pointer
					// to a table from spoofing an fd in that table, go ahead and init table 0
					this.fs.Seek(this.tableLocation + TABLE_HEADER_SIZE, SeekOrigin.Begin);
					for (int i = 0; i < TABLE_SIZE; i++)
						this.fs.Write(EfsTableEntry.GetRandBytes(), 0, TABLE_ENTRY_SIZE);
					this.fs.Flush();
				}//end lock
			}//end if

			// Needs a new table: table count grows, a full table of filler descriptors is appended
			// at the end, and its pointer is stored in the next slot of the table directory.
			if (tableNumber > tableLength-1)
			{
				this.tableLength++;
				// write header
				this.WriteTableHeader();

				// create and write new table of file descriptors
				// Write
				lock(this.fs)
				{
					this.fs.Seek(0, SeekOrigin.End);
					filepos = this.fs.Position; //store filepos for later
					for (int i = 0; i < TABLE_SIZE; i++)
						this.fs.Write(EfsFileDescriptor.GetRandBytes(),0, FILE_DESCRIPTOR_SIZE);
					this.fs.Flush();
				}//end lock
               

				// write out new table entry
				pointer = tableLocation + TABLE_HEADER_SIZE + ((tableLength - 1)* TABLE_ENTRY_SIZE);
				EfsTableEntry et = new EfsTableEntry(filepos);
				lock(this.fs)
				{
					this.fs.Seek(pointer, SeekOrigin.Begin);
					this.fs.Write(et.GetBytes(),0, TABLE_ENTRY_SIZE);
					this.fs.Flush();
				}//end lock
				if (lastFile >= 0)
				{
					long fdpos;
					EfsFileDescriptor lfd = Lookup(lastFile, out fdpos);
					if (lfd != null)
					{
						// Marks that a table lies between the current last file and the file about
						// to be created; Compress and GetWastedSpace rely on this flag to skip
						// table space.
						lfd.NextIsTable = true;	
						// add pointer into table from last file
						// Write
						lock(this.fs)
						{
							this.fs.Seek(fdpos, SeekOrigin.Begin);
							this.fs.Write(lfd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
							this.fs.Flush();
						}//end lock

					}//end if
				}//end if
			
			}//end if

			// locate position of table
			pointer = tableLocation + TABLE_HEADER_SIZE;
			pointer += tableNumber * TABLE_ENTRY_SIZE;
            
			// READ
			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(pointer, SeekOrigin.Begin);
				this.fs.Read(buff, 0, TABLE_ENTRY_SIZE);
			}//end lock
			EfsTableEntry te = new EfsTableEntry(buff, 0);
			pointer = te.Pointer;
            
			if (te.Valid == false)
				throw new IOException("While creating a file, EFS failed getting the top table entry. " + fileNumber); // should never happen

			// New files start at the current container end with length 0; their data is appended
			// after this descriptor is written.
			EfsFileDescriptor newfd = new EfsFileDescriptor(fileNumber, fs.Length, 0, 1, -1);
            
			// find fd position
			pointer += FILE_DESCRIPTOR_SIZE * subindex;

			fileDescriptorLocation = pointer;
            
			// WRITE
			lock(this.fs)
			{
				this.fs.Seek(pointer,SeekOrigin.Begin);
				this.fs.Write(newfd.GetBytes(),0, FILE_DESCRIPTOR_SIZE);
				this.fs.Flush();
			}//end lock

			
			// update previous last file fd to point to new fd
			if (lastFile >= 0)
			{
				long lfdloc = 0;
				EfsFileDescriptor lfd = Lookup(lastFile, out lfdloc);
				if (lfd != null)
				{
					lfd.NextFile = fileNumber;
           
					// WRITE
					lock(this.fs)
					{
						this.fs.Seek(lfdloc,SeekOrigin.Begin);
						this.fs.Write(lfd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
						this.fs.Flush();
					}//end lock
				}//end if
			}//end if

			// The chain is a singly linked list in creation order from firstFile to lastFile; the
			// header keeps both ends.
			if (firstFile < 0)
				firstFile = fileNumber;

			lastFile = fileNumber;

			WriteHeader();

			return newfd;
		}//end CreateFile

		public int GetNextFreeNumber()
		{
			int nextfn = -1;

			byte[] buff = null;
			int largerBlock = 0;
			int subindex = 0;

			// Refills the free list by scanning descriptors FREE_NUMBERS_TO_TRACK at a time,
			// starting at freeNumberHint.
			while (freeNumbers.Count <= 0)
			{
				// need to get more numbers.
				if (buff == null)
					buff = new byte[FREE_NUMBERS_TO_TRACK * FILE_DESCRIPTOR_SIZE];

				// search that table until a free number is found
				largerBlock = this.freeNumberHint >> 13; // 8192
				subindex = this.freeNumberHint & 8191; //  8191 == 8192 - 1
				// READ
				if (largerBlock >= this.tableLength)
				{	// need to add a whole new table
					int endpoint;
					// Number 0 is never handed out, so a fresh container yields 1 through 1023 on
					// the first refill.
					if (freeNumberHint == 0)
					{
						endpoint = FREE_NUMBERS_TO_TRACK;
						this.freeNumberHint++;
						// because Num 0 is reserved null == -1; +1 the 0th fd again to make room
					}//end if
					else
					{
						endpoint = this.freeNumberHint + FREE_NUMBERS_TO_TRACK;
					}
                    
					for (int i = freeNumberHint; i < endpoint; i++)
						this.freeNumbers.Add(i);
					freeNumberHint = endpoint;
					break;
				}//end if
                
				lock(this.fs)
				{
					this.fs.Flush();
					this.fs.Seek(tableLocation + TABLE_HEADER_SIZE + largerBlock * TABLE_ENTRY_SIZE, SeekOrigin.Begin);
					this.fs.Read(buff, 0, TABLE_ENTRY_SIZE);
					EfsTableEntry te = new EfsTableEntry(buff, 0);
					// Reads 1024 descriptors from the hint's slot on; the hint always moves in
					// steps of 1024 within an 8192-slot table, apart from the 0-to-1 step.
					this.fs.Seek(te.Pointer + subindex * FILE_DESCRIPTOR_SIZE, SeekOrigin.Begin);
					this.fs.Read(buff,0,buff.Length);
				}//end lock

				for (int i = 0; i < FREE_NUMBERS_TO_TRACK; i++)
				{
					EfsFileDescriptor fd = new EfsFileDescriptor(buff, i * FILE_DESCRIPTOR_SIZE);
					// A slot whose descriptor does not parse as valid counts as free; number 0 is
					// skipped again here.
					if (!fd.Valid && (i + freeNumberHint) > 0)
					{
						freeNumbers.Add(i + freeNumberHint);
					}//end if
				}//end for
				freeNumberHint += FREE_NUMBERS_TO_TRACK;
			}//end while

            
			nextfn = (int)this.freeNumbers[0];
			this.freeNumbers.RemoveAt(0);
            
			return nextfn;
		}//end GetNextFreeNumber

		public long GetWastedSpace()
		{
			long space = 0;
			long hole = 0;
			this.fs.Flush();

			long tableFdLocation;
			byte[] buff = new byte[TABLE_SIZE * TABLE_ENTRY_SIZE];
			long[] truePointers = new long[TABLE_SIZE];
            
			EfsTableEntry et = null;

			// READ
			lock(this.fs)
			{
				this.fs.Seek(tableLocation + TABLE_HEADER_SIZE, SeekOrigin.Begin);
				this.fs.Read(buff, 0, TABLE_SIZE * TABLE_ENTRY_SIZE);
			}//end lock

			for (int i = 0; i < tableLength; i++)
			{
				et = new EfsTableEntry(buff, i * TABLE_ENTRY_SIZE);
				truePointers[i] = et.Pointer;
			}//end for

			buff = null;
            
			EfsFileDescriptor fd = null;
			EfsFileDescriptor nextfd = null;
			fd = this.Lookup(firstFile, out tableFdLocation);
            
			while (fd != null)
			{
				nextfd = this.Lookup(fd.NextFile, out tableFdLocation);

				if (fd.Deleted)
				{
					space += fd.AllocatedSize;
				}//end if

				// Uses the same gap and table-skip arithmetic as Compress, so this total matches
				// what Compress would trim.
				if (nextfd != null)
				{
					hole = nextfd.Position - (fd.AllocatedSize + fd.Position);
					// add an extra tableSize out of possible hidden tables
					if (fd.NextIsTable == true) // if the last file was second-to-last in a table
					{
						int fileTable = nextfd.Number >> 13; // 8192
						int curTable = fd.Number >> 13; // 8192
						for (int i = (curTable + 1); i <= fileTable; i++)
						{
							hole -= (long)TABLE_SIZE * (long)FILE_DESCRIPTOR_SIZE;
						}
					}

					if (hole > 0)
						space += hole;
				}//end if
				else // nextfd is null, then the file is the last file;
				{
					hole = this.fs.Length - (fd.Position + fd.AllocatedSize);
					if (hole > 0)
						space += hole;
				}//end if
                
				fd = nextfd;
			}//end while
			return space;
		}//end GetWastedSpace
        
		/// <summary>
		/// Returns null for negative numbers, numbers beyond the last table, an invalid table entry
		/// or an invalid descriptor; fileDescriptorLocation is -1 only when the table entry is
		/// never read.
		/// </summary>
		public EfsFileDescriptor Lookup(int fileNumber, out long fileDescriptorLocation)
		{
			if (!this.opened)
				throw new IOException("Can't perform lookup since Efs is not open.");

			fileDescriptorLocation = -1;
			if (fileNumber < 0)
				return null;

			byte[] buff = new byte[STORAGE_BLOCK];
			long pointer = 0;
			int tableNumber = fileNumber >> 13;  // 8192
			int subindex = fileNumber & 8191; //  8191 == 8192 - 1
            
			if (tableNumber > tableLength - 1)
				return null;

			// find pos of table
			pointer = tableLocation + TABLE_HEADER_SIZE;
			pointer += tableNumber * TABLE_ENTRY_SIZE;

			// READ
			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(pointer,SeekOrigin.Begin);
				this.fs.Read(buff,0,TABLE_ENTRY_SIZE);
			}//end lock
			EfsTableEntry te = new EfsTableEntry(buff,0);
			pointer = te.Pointer;
			if (te.Valid == false)
				return null;
            
			// find fd position
			pointer += FILE_DESCRIPTOR_SIZE * subindex;

			// READ
			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(pointer,SeekOrigin.Begin);
				this.fs.Read(buff,0,FILE_DESCRIPTOR_SIZE);
			}//end lock
			fileDescriptorLocation = pointer;
			// read fd

			
			EfsFileDescriptor fd = new EfsFileDescriptor(buff,0);
			if (fd.Valid == false)
				return null;
			else
				return fd;
		}//end Lookup
        
		#endregion
        
		#region Private Members
        
		private void MoveFile(EfsFileDescriptor sourceFile, long sourceFileFdLocation, long newLocation)
		{
			if (!this.opened)
				throw new IOException("Can't move file since Efs is not open.");

			if (sourceFile.Position == newLocation)
				return;
			byte[] buff = new byte[STORAGE_BLOCK];

			long i;
			long offset = 0;
			int count = 0;

			long sourceend = sourceFile.Position + sourceFile.Length;
			// store marker that points at this file were are modifying
			// store write offset, to be updated
			this.movingFile = true;

			this.movingSourceFile = sourceFile.Number;
			this.movingNewLocation = newLocation;
			this.movingCopyOffset = 0;
			this.WriteHeader();

			lock(this.fs)
			{
				// Copies one STORAGE_BLOCK at a time; the final block is shortened to end at
				// Position + Length, so bytes past Length are not carried.
				for (i = 0; i < sourceFile.Blocks; i++)
				{
					offset += count;
					if (sourceend - (sourceFile.Position + offset) < STORAGE_BLOCK)
					{
						count = (int)(sourceend - (sourceFile.Position + offset));
					}
					else
					{
						count = STORAGE_BLOCK;
					}
					this.fs.Seek(sourceFile.Position + offset, SeekOrigin.Begin);
					this.fs.Read(buff,0, count);
					this.fs.Seek(newLocation + offset, SeekOrigin.Begin);
					this.fs.Write(buff, 0, count);
					// write out which part of the source we just copied
					this.movingCopyOffset = offset + count;
					this.WriteHeaderCopyOffset();

				}//end for
				// write changes to fd
				sourceFile.Position = newLocation;
				this.fs.Seek(sourceFileFdLocation,SeekOrigin.Begin);
				this.fs.Write(sourceFile.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
				this.fs.Flush();

				this.movingFile = false;
				this.movingSourceFile = -1;
				this.movingNewLocation = -1;
				this.movingCopyOffset = -1;
				this.WriteHeader();
			}//end lock

		}//end MoveFile

		private void MoveTable(int tableNumber, long newTableLocation)
		{
			// get pointer to table
			EfsTableEntry te = null;
			byte[] buff = new byte[TABLE_SIZE]; 
            

			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(tableLocation + TABLE_HEADER_SIZE + (TABLE_ENTRY_SIZE * tableNumber), SeekOrigin.Begin);
				this.fs.Read(buff,0, TABLE_ENTRY_SIZE);
			}//end lock
			te = new EfsTableEntry(buff, 0);
			if (te == null) // this isn't a valid table
			{
				// shouldn't happen in file merging
				return;
			}//end if
			long oldTableLocation = te.Pointer;

			if (oldTableLocation == newTableLocation)
			{
				return;
			}//end if


			// set move flags, etc.
			this.movingTable = true;
			this.movingCopyOffset = 0;
			this.movingTableNumber = tableNumber;
			this.movingNewLocation = newTableLocation;
			this.WriteHeader();

			lock(this.fs)
			{
				// move header and table.
				for (int i = 0; i < FILE_DESCRIPTOR_SIZE; i++)
				{
					int location = i * TABLE_SIZE;
					this.fs.Seek(oldTableLocation + location, 
						SeekOrigin.Begin);
					this.fs.Read(buff, 0, TABLE_SIZE);

					this.fs.Seek(newTableLocation + location,
						SeekOrigin.Begin);
					this.fs.Write(buff, 0, TABLE_SIZE);

					this.movingCopyOffset = location + TABLE_SIZE;
					this.WriteHeaderCopyOffset();

				}//end for

				// write new location into table entry
				te = new EfsTableEntry(newTableLocation);
				this.fs.Seek(tableLocation + TABLE_HEADER_SIZE + (tableNumber * TABLE_ENTRY_SIZE),SeekOrigin.Begin);
				this.fs.Write(te.GetBytes(),0, TABLE_ENTRY_SIZE);
				this.fs.Flush();
			}//end lock
			
			this.movingTable = false;
			this.movingCopyOffset = -1;
			this.movingTableNumber = -1;
			this.movingNewLocation = -1;
			this.WriteHeader();
		}//end MoveTable

		public void OpenFile(int FileNumber, FileAccess Mode)
		{
			if (!this.opened)
				throw new IOException("Can't open file since Efs is not open.");

			if (Mode == FileAccess.Write)
			{
				// open current
				if (this.compressing == true)
					throw new IOException("Can't open file for writing because Compress() is working.");
				// Only one file can be open for writing; the writing flag is saved first so that
				// Open can roll back a write cut off by a crash.
				this.writing = true;
				this.writingFile = FileNumber;
                
				this.WriteHeader();
			}//end if
			else if (Mode == FileAccess.Read)
			{
				// A file that is open for writing cannot also be opened for reading.
				if (FileNumber == this.writingFile)
				{
					throw new IOException("Can not open file " + FileNumber 
						+ " for reading because this file is already opened for writing.");
				}//end if
			}//end if
			this.openFiles.Add(FileNumber);
		}//end OpenFile

		public int Read(byte[] Buff, int Offset, int Count, long Position, long MaxPosition)
		{
			if (!this.opened)
				throw new IOException("Can't read from file since Efs is not open.");

			// see if read length go out of range
			if ((MaxPosition - Position) < Count)
				Count = (int)(MaxPosition - Position);
            
			if (Count <= 0)
				return 0;

			// READ
			lock(this.fs)
			{
				this.fs.Flush();
				this.fs.Seek(Position,SeekOrigin.Begin);
				this.fs.Read(Buff,Offset,Count);
			}//end lock
			return Count;
		}//end Read

		public long ReadLine(out string s, long Position, long MaxPosition)
		{
			if (!this.opened)
				throw new IOException("Can't read line from file since Efs is not open.");

			s = "";

			// Returns a null string and 0 at the end of the data, so callers can tell an empty
			// line from the end.
			if (Position >= MaxPosition)
			{
				s = null;
				return 0;
			}//end if
            
			byte[] Buff = new byte[STORAGE_BLOCK];
			bool done = false;
			int limit = 0;
			int actualRead = 0;
			int j = 0;

			long startPos = Position;
            
			while (!done)
			{
				if ((MaxPosition - Position) < STORAGE_BLOCK)
				{
					limit = (int)(MaxPosition - Position);
				}
				else
				{
					limit = STORAGE_BLOCK;
				}//end else
                
				// READ
				lock(this.fs)
				{
					this.fs.Flush();
					this.fs.Seek(Position, SeekOrigin.Begin);
					actualRead = this.fs.Read(Buff, 0, limit);
				}//end lock
				if (actualRead <= 0)    // couldn't read from file
				{
					break; // end reading
				}

				for(j = 0; j < actualRead; j++)
				{
					if (Buff[j] != (byte)'\n')
					{
						// Each byte becomes one char, so only single-byte text comes back
						// unchanged.
						s += (char)Buff[j];
					}
					else
					{
						done = true;
						// The newline is consumed, so the return value counts it and the next call
						// starts on the following line.
						j++;
						break;
					}//end else
				}//end for
				Position += j;
				if (Position >= MaxPosition)
					break;
			}//end while

			// Number of bytes consumed, including the newline, not the string's length.
			return Position - startPos;
            
		}//end ReadLine

		public int Write(int FileNumber, long Location, long Offset, ref long FileSize, byte[] buff, int bstart, int blength, long FileDescriptorLocation, EfsFileDescriptor efd, bool UpdateDescriptor, bool FlushDescriptor)
		{
			if (!this.opened)
				throw new IOException("Can't write to file since EFS is not open.");

			if (this.compressing)
				throw new IOException("Can't write to file since EFS is compressing.");

			if (FileNumber != this.writingFile)
				throw new IOException("Can't write to file " + FileNumber + " because the file is not open for writing. " + this.writingFile);

			int written = 0;

			// WRITE
			lock(this.fs)
			{
				this.fs.Seek(Location  + Offset, SeekOrigin.Begin);

				this.fs.Write(buff, bstart, blength);
				written = blength;

                // FileSize grows by the bytes written, on the assumption that writes append at the
                // end of the file.
                if (UpdateDescriptor)
                {
                    FileSize += written;
                    efd.Exists = true;
					efd.Length = FileSize;
					// Kept so CloseFile can save the final descriptor even when FlushDescriptor
					// was false.
					this.writingFileDescriptor = efd;
					this.writingFDLocation = FileDescriptorLocation;	
					if (FlushDescriptor)
					{
						this.fs.Seek(FileDescriptorLocation, SeekOrigin.Begin);
						this.fs.Write(efd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
						this.fs.Flush();
					}//end if

                }//end if
			}//end lock
			return written;
		}//end Write

		public int WriteLine(int FileNumber, long Location, long Offset, ref long FileSize, string s, long FileDescriptorLocation, EfsFileDescriptor efd)
		{
			return this.Write(FileNumber, Location, Offset, ref FileSize, s+"\n", FileDescriptorLocation, efd);
		}//end WriteLine

		public int Write(int FileNumber, long Location, long Offset, ref long FileSize, string s, long FileDescriptorLocation, EfsFileDescriptor efd)
		{
			if (!this.opened)
				throw new IOException("Can't write to file since EFS is not open.");

			if (this.compressing)
				throw new IOException("Can't write to file since EFS is compressing.");

			byte[] buff = PdfTools.StandardFonts.GetBytes(s);
			return this.Write(FileNumber, Location, Offset, ref FileSize, buff, 0, buff.Length, FileDescriptorLocation, efd, true, true);
		}//end Write

		private int GetLastFile()
		{
			int fn = -1;

			long fdloc;
			EfsFileDescriptor fd = Lookup(firstFile, out fdloc);
			while (fd != null)
			{
				fn = fd.Number;
				fd = Lookup(fd.NextFile, out fdloc);
			}

			return fn;
		}


		private bool ReadHeader()
		{
			byte[] buff = new byte[EFS_HEADER_SIZE];

			// READ
			lock(this.fs)
			{
				this.fs.Seek(0,SeekOrigin.Begin);
				this.fs.Read(buff,0,EFS_HEADER_SIZE);
			}//end lock

			// check magic number and version
			if (EfsUtil.BATI(buff,0) != Efs.EFS_MAGIC)
				return false;

			byte version = buff[4];
			if (version != EFS_VERSION)
				return false;
			byte flags = buff[5];

			this.writingFile = EfsUtil.BATI(buff,6);
			this.lastFile	= EfsUtil.BATI(buff,10);
			this.firstFile = EfsUtil.BATI(buff, 14);
			// Header layout (42 bytes): magic at 0, version at 4, flag byte at 5, then writingFile
			// 6, lastFile 10, firstFile 14, movingCopyOffset 18 (8 bytes), movingSourceFile 26,
			// movingNewLocation 30 (8 bytes), movingTableNumber 38. WriteHeader and
			// WriteHeaderCopyOffset must use the same offsets.
			this.movingCopyOffset = EfsUtil.BATL(buff,18);
			this.movingSourceFile = EfsUtil.BATI(buff,26);
			this.movingNewLocation = EfsUtil.BATL(buff,30);
			this.movingTableNumber = EfsUtil.BATI(buff, 38);
			this.writing  = ((flags & 1) == 1);
			this.compressing = ((flags & 2) == 2);
			this.movingFile = ((flags & 4) == 4);
			this.movingTable = ((flags & 8) == 8);
		
			// A compress that was cut off is not resumed; only the flag is cleared and rewritten
			// here.
			if (this.compressing)
			{
				this.compressing = false;
				this.WriteHeader();
			}//end if
				
                
			if (firstFile >= 0 && lastFile < 0)
			{
				// Lookup refuses to run unless opened, so the flag is raised briefly to rebuild
				// lastFile by walking the chain.
				this.opened = true;
				this.lastFile = GetLastFile();
				this.opened = false;
			}//end if
			return true;
		}//end ReadHeader
        
		private bool RecoverMoveFile()
		{
			if (this.movingSourceFile < 0 || this.movingCopyOffset < 0 || this.movingNewLocation < 0)
				return false;

			long fdLoc = 0, 
				 i = 0;
			int count = 0;

			EfsFileDescriptor fd = Lookup(this.movingSourceFile, out fdLoc);
			if (fd == null)
				return false;
			long sourceend = fd.Position + fd.Length;
            
			byte[] buff = new byte[STORAGE_BLOCK];
            
			i = this.movingCopyOffset;
			// Resumes from the persisted offset; copies up to AllocatedSize but each chunk is
			// clipped to the data end at Position + Length.
			for (; i < fd.AllocatedSize; i += STORAGE_BLOCK)
			{
				if (sourceend - (fd.Position + i) < STORAGE_BLOCK)
				{
					count = (int)(sourceend - (fd.Position + i));
				}
				else
				{
					count = STORAGE_BLOCK;
				}

				this.fs.Seek(fd.Position + i, SeekOrigin.Begin);
				this.fs.Read(buff, 0, count);
				this.fs.Seek(this.movingNewLocation + i, SeekOrigin.Begin);
				this.fs.Write(buff, 0, count);
				this.movingCopyOffset = i + count;
				this.WriteHeaderCopyOffset();
			}//end for

			// happy header finishing
			fd.Position = this.movingNewLocation;
			this.fs.Seek(fdLoc, SeekOrigin.Begin);
			this.fs.Write(fd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
			this.fs.Flush();

			this.movingFile = false;
			this.compressing = false;
			this.movingSourceFile = -1;
			this.movingNewLocation = -1;
			this.movingCopyOffset = -1;
			this.WriteHeader();
			return true;

		}//end RecoverMoveFile

		private bool RecoverMoveTable()
		{
			if (this.movingTableNumber < 0 || this.movingCopyOffset < 0 || this.movingNewLocation < 0)
				return false;


			// get old location
			byte[] buff = new byte[TABLE_ENTRY_SIZE];

			this.fs.Seek(tableLocation + TABLE_HEADER_SIZE + (this.movingTableNumber * TABLE_ENTRY_SIZE), SeekOrigin.Begin);
			this.fs.Read(buff, 0, TABLE_ENTRY_SIZE);
			EfsTableEntry et = new EfsTableEntry(buff, 0);
			buff = new byte[TABLE_SIZE];

			long oldlocation = et.Pointer;
			long newlocation = this.movingNewLocation;
			long location = this.movingCopyOffset;

			// Resumes at the saved offset in TABLE_SIZE steps up to the full table size of 229376
			// bytes.
			for (; location < (TABLE_SIZE * FILE_DESCRIPTOR_SIZE); location += TABLE_SIZE)
			{
				this.fs.Seek(oldlocation + location, SeekOrigin.Begin);
				this.fs.Read(buff, 0, TABLE_SIZE);
				this.fs.Seek(newlocation + location,	SeekOrigin.Begin);
				this.fs.Write(buff, 0, TABLE_SIZE);
				this.movingCopyOffset = location + TABLE_SIZE;
				this.WriteHeaderCopyOffset();
			}
			
			// write out new location
			et = new EfsTableEntry(newlocation);
			this.fs.Seek(tableLocation + TABLE_HEADER_SIZE + this.movingTableNumber * TABLE_ENTRY_SIZE, SeekOrigin.Begin);
			this.fs.Write(et.GetBytes(),0, TABLE_ENTRY_SIZE);

			// set headers as done
			this.movingTable = false;
			this.compressing = false;
			this.movingCopyOffset = -1;
			this.movingTableNumber = -1;
			this.movingNewLocation = -1;
			this.WriteHeader();

			return true;

		}//end RecoverMoveTable
        
		private bool RecoverWrite()
		{
			if (!this.opened)
				this.opened = true;

			if (this.writingFile < 0)
			{
				return false;
			}//end if

			long fdLoc = 0;
            
			EfsFileDescriptor fd = Lookup(writingFile, out fdLoc);
			if (fd == null)
			{
				if (this.writingFile == this.lastFile)
					this.lastFile = this.GetLastFile();
                
				this.writingFile = -1;
				this.writing = false;
				this.WriteHeader();
				return true;
			}//end if

			if (!fd.Valid)
			{
				if (this.writingFile == this.lastFile)
					this.lastFile = this.GetLastFile();
				this.writingFile = -1;
				this.writing = false;
				this.WriteHeader();
				return true;
			}//end if
            
			if (fd.Position > this.fs.Length )
			{ 
				// this shouldn't happen since the lastFileNumber is discovered through every fd in the db
				return true;
			}//end if
            
			// An interrupted write is undone by cutting the container at the start of that file's
			// data and blanking its descriptor, so the file lies at the end of the container.
			this.fs.SetLength(fd.Position);
            
			this.fs.Seek(fdLoc, SeekOrigin.Begin);
			fd = new EfsFileDescriptor();
			this.fs.Write(fd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
            
			if (this.firstFile == this.writingFile)
			{
				this.firstFile = -1;
				this.lastFile = -1;
			}//end if
			else
			{
				// Walks the chain from firstFile for the descriptor whose NextFile is none or the
				// discarded file; that descriptor becomes the new lastFile.
				if (this.lastFile == this.writingFile || this.lastFile < 0)
				{ 
					int fn = this.firstFile;
					EfsFileDescriptor lastfd = null;
					while (fn >= 0)
					{
						lastfd = this.Lookup(fn, out fdLoc);
						if (lastfd != null)
						{
							if (lastfd.NextFile < 0 // there's no next file
								|| (lastfd.NextFile == this.writingFile)) // the next file was the second-to-last file to actually finish writing
							{
								this.lastFile = lastfd.Number;
								fd = lastfd;
								break;
							}//end if
						}//end if
						fn = lastfd.NextFile;
					}//end while
				}//end if
			}//end else

			if (this.lastFile >= 0) // there are still some valid files
			{
				// Clears the link that pointed at the discarded file so the chain ends here.
				fd.NextFile = -1;
				this.fs.Seek(fdLoc, SeekOrigin.Begin);
				this.fs.Write(fd.GetBytes(), 0, FILE_DESCRIPTOR_SIZE);
			}//end if

			this.writingFile = -1;
			this.writing = false;
			this.WriteHeader();
			return true;
						
		}//end RecoverWrite
        
		private void WriteHeader()
		{
			// When Constants.Sandals is set the header is never written; Open then also skips all
			// recovery.
			if (Constants.Sandals)
				return;

			byte[] buff = new byte[EFS_HEADER_SIZE];
			Array.Clear(buff, 0, EFS_HEADER_SIZE);
            
			EfsUtil.ITBA(Efs.EFS_MAGIC, buff,0);
            
			buff[4] = EFS_VERSION;
			buff[5] = 0;
			if (this.writing == true)
				buff[5] |= 1; // set and writing flag
			if (this.compressing == true)
				buff[5] |= 2;
			if (this.movingFile == true)
				buff[5] |= 4;
			if (this.movingTable == true)
				buff[5] |= 8;

			EfsUtil.ITBA(this.writingFile, buff, 6);
			EfsUtil.ITBA(this.lastFile, buff, 10);
			EfsUtil.ITBA(this.firstFile, buff, 14);
			EfsUtil.LTBA(this.movingCopyOffset, buff, 18);
			EfsUtil.ITBA(this.movingSourceFile, buff, 26);
			EfsUtil.LTBA(this.movingNewLocation, buff, 30);
			EfsUtil.ITBA(this.movingTableNumber, buff, 38);
		
			//WRITE
			lock(this.fs)
			{
				this.fs.Seek(0,SeekOrigin.Begin);
				this.fs.Write(buff,0,EFS_HEADER_SIZE);
				this.fs.Flush();
			}//end lock
		}//end WriteHeader
        
		private void WriteHeaderCopyOffset()
		{
			byte[] buff = new byte[8];
			EfsUtil.LTBA(this.movingCopyOffset, buff, 0);
			//WRITE
			lock(this.fs)
			{
				// Offset 18 is where ReadHeader and WriteHeader keep movingCopyOffset; only those
				// 8 bytes are rewritten per copied block so progress survives a crash without
				// rewriting the whole header.
				this.fs.Seek(18,SeekOrigin.Begin);
				this.fs.Write(buff,0,8);
				this.fs.Flush();
			}//end lock
		}//end WriteHeaderCopyOffset
        
		private void WriteTableHeader()
		{
			byte[] buff = new byte[TABLE_HEADER_SIZE];
			EfsUtil.ITBA(tableLength,buff,0);
            //WRITE
			lock(this.fs)
			{
				this.fs.Seek(this.tableLocation,SeekOrigin.Begin);
				this.fs.Write(buff,0,TABLE_HEADER_SIZE);
				this.fs.Flush();
			}//end lock
		}//end WriteTableHeader

		#endregion

	}//end class Efs


}//end namespace Evbedex
