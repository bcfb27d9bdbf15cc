/*
 * Reads and writes a single-file index database stored as a .il file in the index data folder. The
 * file starts with a fixed descriptor, and sections follow whose offsets and counts that
 * descriptor records. A writer opens with OpenDatabaseWriter; GenerateHash or GenerateIndexTable
 * then walk a DatabaseReader over the terms to build either a chained hash table or a sorted
 * pointer table with sampled four-character prefixes; CloseDatabaseWriter rewrites the descriptor
 * with the final numbers. Readers open through the reference-counted OpenDb, which loads the
 * descriptor and prefix tables; lookups then search by prefix and binary search or by hash chain,
 * and eval_hash decodes the nibble-packed postings. Static helpers manage .il files by name, and
 * CreateFastFile with the Copy methods writes a separate summary file.
 */
namespace Evbedex
{
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Evbedex.GUI;
using StandardFonts = PdfTools.StandardFonts;

public partial class Database
{
  /// <summary>
  /// Bit positions within dbFlags. The accessors below mix these constants with the equivalent
  /// literal masks 1, 6 and 8, so any change to the layout has to touch both.
  /// </summary>
  private const int EncodedIndexPos = 0; // one bit
  private const int HashFormatPos = 1; // two bits
  private const int MailInfoPos = 3; // one bit

  private Regex regNewline = new Regex(@"\n");


  /// <summary>
  /// Only records the name and resets state, and no file is touched until OpenDb or
  /// OpenDatabaseWriter runs. OpenCount starts at zero, so the first OpenDb call is the one that
  /// actually opens the stream.
  /// </summary>
  public Database(string name, TextBox w_tw)
  {
    this.Valid = false;
    this.OpenCount = 0;
    this.fileName = name;

    this.deletedFilesList = new ArrayList();
  }

  /// <summary>
  /// Bit 0 of dbFlags. When set, SearchHash returns a term's postings as raw bytes through
  /// GetIndexHex; when clear, it returns line text through GetIndexString. The setter clears only
  /// this bit before ORing in the new value, so the other flags are kept.
  /// </summary>
  public bool EncodedIndex
  {
    get { return (this.dbFlags & 1) == 1; }
    set
    {
      this.dbFlags = (this.dbFlags & ~(ulong)1) | (ulong)(value ? 1 : 0);
    }
  }
  /// <summary>
  /// Two-bit field at bits 1 and 2 that selects the hash bucket layout. BytesPerEntry and every MHT
  /// method branch on it, so it must be set before any bucket is read or written. Example: setting
  /// 1 on flags 0b1001 clears mask 6 and ORs in 1 &lt;&lt; 1, giving 0b1011.
  /// </summary>
  public int HashFormat
  {
    get { return (int)((this.dbFlags >> HashFormatPos) & 3); }
    set
    {
      this.dbFlags = (this.dbFlags & ~(ulong)6) | (ulong)value << HashFormatPos;
    }
  }
  /// <summary>
  /// Bit 3 of dbFlags, tested by shifting right three places; the setter clears mask 8 and ORs 8
  /// back in when true.
  /// </summary>
  public bool MailInfo
  {
    get { return (this.dbFlags >> MailInfoPos & 1) == 1; }
    set
    {
      this.dbFlags = (this.dbFlags & ~(ulong)8) | (ulong)(value ? 8 : 0);
    }
  }

  /// <summary>
  /// Derived only from EncodedIndex: set gives Hex, clear gives String.
  /// </summary>
  public IndexEntry.Format IndexEntryFormat
  {
    get
    {
      if (!this.EncodedIndex)
      {
        return Evbedex.IndexEntry.Format.String;
      }
      else
      {
        return Evbedex.IndexEntry.Format.Hex;
      }
    }
  }

  /// <summary>
  /// Written as the first four bytes of each new file by WriteDatabaseDescriptor.
  /// </summary>
  private const int magic = 1229703327;

  /// <summary>
  /// The fields from here through numUsedLength mirror the on-disk descriptor.
  /// ReadDatabaseDescriptor and WriteDatabaseDescriptor must keep the same sequence.
  /// </summary>
  private int MagicNumber;
  private int DbVersionNumber;
  private string CreatorVersion;
  // DB descriptor
  private ulong dbFlags;
  private long infoEntryCount;
  private int indexableFileCount;
  private int indexedFileCount;
  private long indexTermCount;
  /// <summary>
  /// Offsets stored in hash and index-table entries are relative to this position; GetText,
  /// GetIndexHex and GetIndexString add it back.
  /// </summary>
  private long indexTextOffset;
  private long indexTextLength;
  /// <summary>
  /// HashTableCount is the number of primary buckets. SearchHash hashes modulo this value, so it
  /// must equal the size that GenerateHash used when filling the table.
  /// </summary>
  private long HashTableOffset;
  private long HashTableCount;
  private long IndexTableOffset;
  private long IndexTableCount;
  /// <summary>
  /// The Trunc tables hold one four-character prefix and one index-table byte offset for each
  /// sample taken by WriteIndexTableEntry. SearchBinary uses them to narrow a search before it
  /// reads the full index table.
  /// </summary>
  private long TruncIndexTextOffset;
  private long TruncIndexTextCount;
  private long TruncIndexTableOffset;
  private long TruncIndexTableCount;
  /// <summary>
  /// Overflow slots follow the primary buckets in the same hash region, and OvflTableCount counts
  /// how many were handed out.
  /// </summary>
  private long OvflTableOffset;
  private long OvflTableCount;
  private long fileInfoOffset;
  private long fileInfoLength;
  private long fileGrepOffset;
  private int fileGrepLength;
  private long fileDatesOffset;
  private long fileDatesLength;
  private long fileValidOffset;
  private long fileValidLength;
  private long numUsedOffset;
  private long numUsedLength;


  private bool Valid;
  private string DirPath;
  private string fileName;


  /// <summary>
  /// Incremented by WriteIndexTableEntry and WriteHashEntry, and reset to zero when a writer opens.
  /// </summary>
  private int ActiveEntries;

  /// <summary>
  /// Reference count shared by OpenDb and Close: the stream opens at the first OpenDb and closes
  /// when Close brings the count back to zero.
  /// </summary>
  private int OpenCount;

  private long totalFilenameBytes;

  /// <summary>
  /// Every helper reads or writes at this stream's current position, so methods that seek leave it
  /// wherever they stopped and callers must not assume a position.
  /// </summary>
  private ClearFileBlock fsDB;
  private ClearFileVBA vabDictHash;
  private ClearFileVBA vabIndexTable;
  /// <summary>
  /// iSize is the primary bucket count and iOvfl the next free overflow slot. iOvfl starts at
  /// iSize, which lets an overflow link of 0 mean the end of a chain.
  /// </summary>
  private long iCount, iSize, iOvfl;
  private bool bOpened;
  private int infoCount;
  private long InfoTableOffset;
  /// <summary>
  /// lXoff is the running offset of the current term within the index text; lXToff is the byte
  /// position of the next 8-byte slot in the index table.
  /// </summary>
  private long lXoff;
  private long lXToff;
  /// <summary>
  /// Sampling state for the prefix tables. The interval is added to dXTruncIndex once per entry,
  /// and a new prefix is stored only while that sum has caught up with the sample count in
  /// iXTruncIndex. sXTrunc holds the last prefix seen.
  /// </summary>
  private double dXTruncInterval;
  private double dXTruncIndex;
  private int iXTruncIndex;
  private string sXTrunc;
  private char[] acXTrunc;
  private long[] alXTrunc;
  private ArrayList deletedFilesList;
  /// <summary>
  /// Matches working names in the index data folder, such as "12.il", "d-3.il" or "t5.il", plus a
  /// fixed list that includes izd.il, the file CreateFastFile writes. The pattern is anchored at
  /// both ends, so other .il names are left alone.
  /// </summary>
  private static Regex regCleanupFiles = new Regex(@"^(([dt]?-?\d+\.il)|(izz\.il)|(izd\.il)|(dzz\.il)|(dzd\.il)|(newsecondary\.il)|(new\.log))$");


  /// <summary>
  /// Deletes the matching files in the index data folder, then every file in its temp subfolder.
  /// DirectoryInfo.GetFiles throws if the main folder is absent; only the temp folder is checked
  /// for existence first.
  /// </summary>
  public static void CleanupAppDir()
  {
    DirectoryInfo D = new DirectoryInfo(Constants.sIndexData);
    FileSystemInfo[] F = D.GetFiles();
    foreach (FileSystemInfo fs in F)
    {
      if (regCleanupFiles.IsMatch(fs.Name))
      {
        fs.Delete();
      }
    }

    D = new DirectoryInfo(Constants.sIndexData + @"\temp");
    if (D.Exists)
    {
      // delete all the files
      F = D.GetFiles();

      foreach (FileSystemInfo fs in F)
      {
        // Clearing the attributes first lets read-only files be deleted. If the delete still
        // fails, the file is marked ReadOnly and the loop carries on.
        try
        {
          fs.Attributes = FileAttributes.Normal;
          fs.Delete();
        }
        catch
        {
          fs.Attributes = FileAttributes.ReadOnly;
        }
      }
    }
  }

  public string FileName
  {
    get { return this.fileName; }
  }

  /// <summary>
  /// Reads as 0, and ignores writes, while no stream is open.
  /// </summary>
  public long Position
  {
    get { return this.fsDB != null ? fsDB.Position : 0; }
    set { if (fsDB != null)fsDB.Position = value; }
  }

  public long InfoEntryCount
  {
    get { return this.infoEntryCount; }
  }

  public ulong DbFlags
  {
    get { return this.dbFlags; }
  }

  public int IndexableFileCount
  {
    get { return this.indexableFileCount; }
  }

  public int IndexedFileCount
  {
    get { return this.indexedFileCount; }
    set { this.indexedFileCount = value; }
  }

  public long IndexTermCount
  {
    get { return this.indexTermCount; }
    set { this.indexTermCount = value; }
  }

  public long IndexTextOffset
  {
    get { return this.indexTextOffset; }
    set { this.indexTextOffset = value; }
  }

  public long IndexTextLength
  {
    get { return this.indexTextLength; }
    set { this.indexTextLength = value; }
  }

  public int InfoCount
  {
    get { return infoCount; }
  }

  public long FileInfoOffset
  {
    get { return this.fileInfoOffset; }
  }

  public long FileInfoLength
  {
    get { return this.fileInfoLength; }
  }

  public long FileGrepOffset
  {
    get { return this.fileGrepOffset; }
  }

  public int FileGrepLength
  {
    get { return this.fileGrepLength; }
  }

  public long FileDatesOffset
  {
    get { return this.fileDatesOffset; }
  }

  public long FileDatesLength
  {
    get { return this.fileDatesLength; }
  }

  public long FileValidOffset
  {
    get { return this.fileValidOffset; }
  }

  public long FileValidLength
  {
    get { return this.fileValidLength; }
  }

  public long NumUsedOffset
  {
    get { return this.numUsedOffset; }
  }

  public long NumUsedLength
  {
    get { return this.numUsedLength; }
  }

  /// <summary>
  /// Looks up a 1-based info entry through the table that OpenDb located. Entry i's 4-byte slot
  /// sits at InfoTableOffset + (i-1)*4 and holds a position relative to FileInfoOffset, where the
  /// entry's line is read. Numbers above InfoCount give null.
  /// </summary>
  public InfoEntry GetInfo(int i)
  {
    if (i > InfoCount)
    {
      return null;
    }
    else
    {
      InfoEntry I;
      long pos;
      string s;
      long tablepos = InfoTableOffset + (i - 1) * 4;
      fsDB.Position = tablepos;


      pos = this.ReadInteger();
      fsDB.Position = FileInfoOffset + pos;
      s =  fsDB.ReadLine();
      // Lines shorter than five characters are not parsed; they become a placeholder entry whose
      // source is marked as missing.
      if (s.Length < 5)
      {
        I = new InfoEntry(i, @"obsolete file\" + i, "obsolete file");
        I.bSrcExists = false;
      }
      else
      {
        I = new InfoEntry(s);
      }
      return I;
    }
  }

  /// <summary>
  /// Each static helper builds the path from the index data folder, the name and ".il", so callers
  /// pass the bare name.
  /// </summary>
  public static void Rename(string s1, string s2)
  {

    FileInfo fi = new FileInfo(Constants.sIndexData + @"\" + s1 + ".il");
    fi.MoveTo(Constants.sIndexData + @"\" + s2 + ".il");

  }

  public static void Delete(string s)
  {
    System.IO.File.Delete(Constants.sIndexData + @"\" + s + ".il");
  }

  /// <summary>
  /// Does nothing when the file is absent; the destination keeps the same file name inside
  /// newLocation.
  /// </summary>
  public static void Move(string s, string newLocation)
  {
    if (System.IO.File.Exists(Constants.sIndexData + @"\" + s + ".il"))
      System.IO.File.Move(Constants.sIndexData + @"\" + s + ".il",
        newLocation + @"\" + s + ".il");
  }

  public static bool Validate(string s)
  {
    FileInfo fi = new FileInfo(Constants.sIndexData + @"\" + s + ".il");
    return fi.Exists;
  }

  public static bool Exists(string s)
  {
    FileInfo fi = new FileInfo(Constants.sIndexData + @"\" + s + ".il");
    return fi.Exists;
  }

  /// <summary>
  /// Returns 0 for a missing file as well as for an empty one.
  /// </summary>
  public static long GetLength(string s)
  {
    FileInfo fi = new FileInfo(Constants.sIndexData + @"\" + s + ".il");
    if (fi.Exists)
      return fi.Length;
    else
      return 0;
  }


  public void WriteDictText()
  {
  }

  public void WriteIndexText()
  {
  }

  public void OpenInfoWriter()
  {
  }

  public void CloseInfoWriter()
  {
  }

  public void WriteInfoEntry()
  {
  }

  /// <summary>
  /// Creates or truncates the file, zeroes every descriptor field, and writes the descriptor once
  /// so the file begins with it.
  /// </summary>
  public void OpenDatabaseWriter(FileInfoDB Info, string s_IndexDirPath, string s_Name)
  {
    this.DirPath = s_IndexDirPath;
    this.fileName = s_Name;
    fsDB = new ClearFileBlock(DirPath + @"\" + FileName + ".il", System.IO.FileMode.Create, false);

    MagicNumber = Database.magic;
    DbVersionNumber = Constants.DB_VERSION;
    CreatorVersion = Constants.VersionBuild;
    dbFlags = 0;
    infoEntryCount = 0;
    indexableFileCount = 0;
    indexedFileCount = 0;
    indexTermCount = 0;
    this.IndexTextOffset = 0;
    this.IndexTextLength = 0;
    this.HashTableOffset = 0;
    this.HashTableCount = 0;
    this.IndexTableOffset = 0;
    this.IndexTableCount = 0;
    this.TruncIndexTextOffset = 0;
    this.TruncIndexTextCount = 0;
    this.TruncIndexTableOffset = 0;
    this.TruncIndexTableCount = 0;
    this.OvflTableOffset = 0;
    this.OvflTableCount = 0;
    this.fileInfoOffset = 0;
    this.fileInfoLength = 0;
    this.fileGrepOffset = 0;
    this.fileGrepLength = 0;
    this.fileDatesOffset = 0;
    this.fileDatesLength = 0;
    this.fileValidOffset = 0;
    this.fileValidLength = 0;
    this.numUsedOffset = 0;
    this.numUsedLength = 0;

    // The descriptor is 4 + 4 + 16 + 8 bytes plus 26 eight-byte fields (208 bytes), 240 in all, so
    // the index text starts directly after it.
    this.IndexTextOffset = 240;

    WriteDatabaseDescriptor(Info);
    this.ActiveEntries = 0;

    // These flags are set after the first descriptor write, so they reach the file only when
    // CloseDatabaseWriter writes the descriptor again.
    this.EncodedIndex = true;
    this.MailInfo = true;
  }


  /// <summary>
  /// Rewrites the descriptor at offset 0 with the final offsets and counts, then closes the stream;
  /// without this call the file keeps the zeroed descriptor written at open.
  /// </summary>
  public void CloseDatabaseWriter(FileInfoDB Info)
  {
    WriteDatabaseDescriptor(Info);
    fsDB.Close();
  }

  /// <summary>
  /// Little-endian, lowest byte first: 0x0102 becomes 02 01 00 00 00 00 00 00. ReadLong reverses
  /// this.
  /// </summary>
  private void WriteLong(long i)
  {
    byte[] b = new byte[8];

    b[0] = (byte)(0xff & i);
    b[1] = (byte)(0xff & (i >> 8));
    b[2] = (byte)(0xff & (i >> 16));
    b[3] = (byte)(0xff & (i >> 24));
    b[4] = (byte)(0xff & (i >> 32));
    b[5] = (byte)(0xff & (i >> 40));
    b[6] = (byte)(0xff & (i >> 48));
    b[7] = (byte)(0xff & (i >> 56));
    fsDB.Write(b, 0, 8);
  }

  private void WriteULong(ulong i)
  {
    byte[] b = new byte[8];

    b[0] = (byte)(0xff & i);
    b[1] = (byte)(0xff & (i >> 8));
    b[2] = (byte)(0xff & (i >> 16));
    b[3] = (byte)(0xff & (i >> 24));
    b[4] = (byte)(0xff & (i >> 32));
    b[5] = (byte)(0xff & (i >> 40));
    b[6] = (byte)(0xff & (i >> 48));
    b[7] = (byte)(0xff & (i >> 56));
    fsDB.Write(b, 0, 8);
  }

  private void WriteInteger(int i)
  {
    byte[] b = new byte[4];

    b[0] = (byte)(0xff & i);
    b[1] = (byte)(0xff & (i >> 8));
    b[2] = (byte)(0xff & (i >> 16));
    b[3] = (byte)(0xff & (i >> 24));
    fsDB.Write(b, 0, 4);
  }

  /// <summary>
  /// Always writes exactly 16 bytes, zero-padded after the encoded text. A 16-character value fills
  /// all 16 bytes with no zero, which ReadString16 handles by stopping at 16.
  /// </summary>
  private void WriteString16(string s)
  {
    byte[] b = new byte[16];
    StandardFonts.GetBytes(s, 0, s.Length, b, 0);
    for (int j = s.Length; j < 16; j++)
      b[j] = 0;
    fsDB.Write(b, 0, 16);
  }

  private void WriteByte(byte b)
  {
    fsDB.WriteByte(b);
  }

  /// <summary>
  /// Low byte first, matching ReadShort and the 2-byte length prefixes that GetText reads.
  /// </summary>
  public void Write(short i)
  {
    fsDB.WriteByte((byte)(i & 0xff));
    fsDB.WriteByte((byte)((i >> 8) & 0xff));
  }

  public void Write(byte[] buff, int off, int len)
  {
    fsDB.Write(buff, off, len);
  }

  private void Write(byte[] buff)
  {
    Write(buff, 0, buff.Length);
  }

  /// <summary>
  /// The appended '\n' is what lets ReadLineDb and the stream's ReadLine find the end of the line.
  /// </summary>
  public void WriteLine(string s)
  {
    byte[] buffer = StandardFonts.GetBytes(s + '\n');
    Write(buffer, 0, buffer.Length);
  }

  public void Flush()
  {
    fsDB.Flush();
  }

  public int ReadByte()
  {
    return fsDB.ReadByte();
  }
  public int Read(byte[] buff, int off, int len)
  {
    return fsDB.Read(buff, off, len);
  }

  public long ReadLong()
  {
    byte[] b = new byte[8];

    fsDB.Read(b, 0, 8);
    return
       (((long)b[7]) << 56)
     + (((long)b[6]) << 48)
     + (((long)b[5]) << 40)
     + (((long)b[4]) << 32)
     + (((long)b[3]) << 24)
     + (((long)b[2]) << 16)
     + (((long)b[1]) << 8)
     + b[0];
  }

  public ulong ReadULong()
  {
    byte[] b = new byte[8];

    fsDB.Read(b, 0, 8);
    return
       (((ulong)b[7]) << 56)
     + (((ulong)b[6]) << 48)
     + (((ulong)b[5]) << 40)
     + (((ulong)b[4]) << 32)
     + (((ulong)b[3]) << 24)
     + (((ulong)b[2]) << 16)
     + (((ulong)b[1]) << 8)
     + b[0];
  }

  /// <summary>
  /// The top byte lands in the sign position of an int, so a byte 3 of 0x80 or more gives a
  /// negative result.
  /// </summary>
  public int ReadInteger()
  {
    byte[] b = new byte[4];


    fsDB.Read(b, 0, 4);
    return
       (b[3] << 24)
     + (b[2] << 16)
     + (b[1] << 8)
     + b[0];
  }

  /// <summary>
  /// Reads two bytes, low first: 0x34 then 0x12 gives 0x34 + 0x12*256 = 0x1234.
  /// </summary>
  public short ReadShort()
  {
    int l = ReadByte();

    l += ReadByte() * 256;
    return (short)l;
  }

  /// <summary>
  /// Stops at the first zero byte, or after 16 bytes if none is found.
  /// </summary>
  private string ReadString16()
  {
    byte[] buff = new byte[16];
    int len = 0;
    fsDB.Read(buff, 0, 16);

    while (len < 16)
    {
      if (buff[len] == 0) break;
      len++;
    }

    return StandardFonts.GetString(buff, 0, len);
  }
  /// <summary>
  /// Reads a 2-byte length, then that many bytes. len comes back as the total bytes consumed,
  /// prefix included, so "abc" gives len 5.
  /// </summary>
  private string ReadLenString(out int len)
  {
    byte[] buff;
    string s = "";

    len = ReadShort();
    buff = new byte[len];
    Read(buff, 0, len);
    s = StandardFonts.GetString(buff, 0, len);
    len = len + 2;
    return s;
  }

  /// <summary>
  /// Always starts at offset 0 and leaves the stream just past the descriptor. The indexed count
  /// comes from Info, preferring TrueIndexedTotalCount when it is nonzero and 0 when Info is null;
  /// the indexedFileCount field is not used here.
  /// </summary>
  private void WriteDatabaseDescriptor(FileInfoDB Info)
  {
    fsDB.Seek(0, SeekOrigin.Begin);
    WriteInteger(MagicNumber);
    WriteInteger(DbVersionNumber);
    // Version 0 files carry no creator string, so their descriptor is 16 bytes shorter.
    if (DbVersionNumber > 0)
    {
      WriteString16(CreatorVersion);
    }
    WriteULong(this.DbFlags);
    WriteLong(this.infoEntryCount);
    WriteLong(this.indexableFileCount);
    if (Info != null)
    {
      if (Info.TrueIndexedTotalCount != 0)
        WriteLong(Info.TrueIndexedTotalCount);
      else
        WriteLong(Info.IndexedTotalCount);
    }
    else
    {
      WriteLong(0);
    }
    WriteLong(this.IndexTermCount);
    WriteLong(this.IndexTextOffset);
    WriteLong(this.IndexTextLength);
    WriteLong(this.HashTableOffset);
    WriteLong(this.HashTableCount);
    WriteLong(this.IndexTableOffset);
    WriteLong(this.IndexTableCount);
    WriteLong(this.TruncIndexTextOffset);
    WriteLong(this.TruncIndexTextCount);
    WriteLong(this.TruncIndexTableOffset);
    WriteLong(this.TruncIndexTableCount);
    WriteLong(this.OvflTableOffset);
    WriteLong(this.OvflTableCount);
    WriteLong(this.FileInfoOffset);
    WriteLong(this.FileInfoLength);
    WriteLong(this.FileGrepOffset);
    WriteLong(this.FileGrepLength);
    WriteLong(this.FileDatesOffset);
    WriteLong(this.FileDatesLength);
    WriteLong(this.FileValidOffset);
    WriteLong(this.FileValidLength);
    WriteLong(this.NumUsedOffset);
    WriteLong(this.NumUsedLength);
  }

  /// <summary>
  /// Field-for-field mirror of WriteDatabaseDescriptor, so any change to one must be made to the
  /// other. Three counts stored as eight bytes are cast to int.
  /// </summary>
  private void ReadDatabaseDescriptor()
  {
    fsDB.Seek(0, SeekOrigin.Begin);
    this.MagicNumber = ReadInteger();
    this.DbVersionNumber = ReadInteger();
    if (DbVersionNumber > 0)
    {
      this.CreatorVersion = ReadString16();
    }
    else
    {
      // Version 0 files carry no creator string, so a fixed label is reported for them.
      this.CreatorVersion = "0.6 alpha";
    }
    this.dbFlags = ReadULong();
    this.infoEntryCount = ReadLong();
    this.indexableFileCount = (int)ReadLong();
    this.indexedFileCount = (int)ReadLong();
    this.indexTermCount = ReadLong();
    this.IndexTextOffset = ReadLong();
    this.IndexTextLength = ReadLong();
    this.HashTableOffset = ReadLong();
    this.HashTableCount = ReadLong();
    this.IndexTableOffset = ReadLong();
    this.IndexTableCount = ReadLong();
    this.TruncIndexTextOffset = ReadLong();
    this.TruncIndexTextCount = ReadLong();
    this.TruncIndexTableOffset = ReadLong();
    this.TruncIndexTableCount = ReadLong();
    this.OvflTableOffset = ReadLong();
    this.OvflTableCount = ReadLong();
    this.fileInfoOffset = ReadLong();
    this.fileInfoLength = ReadLong();
    this.fileGrepOffset = ReadLong();
    this.fileGrepLength = (int)ReadLong();
    this.fileDatesOffset = ReadLong();
    this.fileDatesLength = ReadLong();
    this.fileValidOffset = ReadLong();
    this.fileValidLength = ReadLong();
    this.numUsedOffset = ReadLong();
    this.numUsedLength = ReadLong();
  }

  /// <summary>
  /// Reads bytes up to '\n' or a zero byte, neither of which is returned. End of stream before a
  /// terminator gives null even if bytes were already read, and a line reaching 4096 bytes throws.
  /// </summary>
  public string ReadLineDb()
  {
    int len, b;
    byte[] buff = new byte[4096];

    len = 0;
    b = fsDB.ReadByte();
    while (b != '\n' && b != '\0')
    {
      if (b < 0)
      {
        return null;
      }
      buff[len] = (byte)b;
      len++;
      if (len >= 4096)
        throw new Exception("database ReadLine too long");
      b = fsDB.ReadByte();
    }

    return StandardFonts.GetString(buff, 0, len);
  }



  /// <summary>
  /// 10 bytes only for format 1; format 0 and any other value give 8.
  /// </summary>
  private int BytesPerEntry
  {
    get
    {
      if (HashFormat == 0) return 8;
      if (HashFormat == 1) return 10;
      return 8;
    }
  }

  /// <summary>
  /// Returns a bucket's overflow link. Format 0 packs it as bit 7 of byte 4 plus bytes 5 to 7 (25
  /// bits); format 1 uses bit 7 of byte 5 plus bytes 6 to 9. Zero means the chain ends here.
  /// </summary>
  public long MHTGetOverflow(long bucket)
  {
    long offset = bucket * this.BytesPerEntry;
    long o;


    if (this.HashFormat == 0)
    {
      o = (vabDictHash[offset + 7] << 17)
           + (vabDictHash[offset + 6] << 9)
           + (vabDictHash[offset + 5] << 1)
           + ((vabDictHash[offset + 4] >> 7) & 1);
    }
    else if (this.HashFormat == 1)
    {
      o = (vabDictHash[offset + 9] << 25)
           + (vabDictHash[offset + 8] << 17)
           + (vabDictHash[offset + 7] << 9)
           + (vabDictHash[offset + 6] << 1)
           + ((vabDictHash[offset + 5] >> 7) & 1);
    }
    else
      o = 0;
    return o;
  }

  /// <summary>
  /// The valid flag is bit 6 of the byte that also holds the top offset bits and the lowest
  /// overflow bit.
  /// </summary>
  public int MHTGetValid(long bucket)
  {
    long offset = bucket * this.BytesPerEntry;
    int v;

    if (this.HashFormat == 0)
      v = ((vabDictHash[offset + 4] >> 6) & 1);
    else if (this.HashFormat == 1)
      v = ((vabDictHash[offset + 5] >> 6) & 1);
    else
      v = 0;

    return v;
  }

  /// <summary>
  /// Stores a term's index-text offset in the low bytes: 38 bits for format 0, 46 for format 1,
  /// with the top six bits in the shared byte. The same write sets the valid bit (64) and keeps the
  /// overflow bit (128), so storing an offset is what marks a bucket as used.
  /// </summary>
  public void MHTSetIndexOffset(long bucket, long v)
  {
    long offset = bucket * this.BytesPerEntry;

    if (this.HashFormat == 0)
    {
      vabDictHash[offset + 4] = (byte)((v >> 32) & 63 | (vabDictHash[offset + 4] & 128) | 64);
      vabDictHash[offset + 3] = (byte)((v >> 24) & 255);
      vabDictHash[offset + 2] = (byte)((v >> 16) & 255);
      vabDictHash[offset + 1] = (byte)((v >> 8) & 255);
      vabDictHash[offset + 0] = (byte)((v & 255));
    }
    else if (this.HashFormat == 1)
    {
      vabDictHash[offset + 5] = (byte)((v >> 40) & 63 | (vabDictHash[offset + 5] & 128) | 64);
      vabDictHash[offset + 4] = (byte)((v >> 32) & 255);
      vabDictHash[offset + 3] = (byte)((v >> 24) & 255);
      vabDictHash[offset + 2] = (byte)((v >> 16) & 255);
      vabDictHash[offset + 1] = (byte)((v >> 8) & 255);
      vabDictHash[offset + 0] = (byte)((v & 255));
    }
  }

  /// <summary>
  /// Writes the link so that MHTGetOverflow reads it back, keeping the low seven bits (offset and
  /// valid flag) of the shared byte. In format 0, v = 5 gives bytes 7, 6, 5 = 0, 0, 2 and sets bit
  /// 7 of byte 4; reading back gives 2 &lt;&lt; 1 plus 1 = 5.
  /// </summary>
  public void MHTSetOverflow(long bucket, long v)
  {
    long offset = bucket * this.BytesPerEntry;

    if (this.HashFormat == 0)
    {
      vabDictHash[offset + 7] = (byte)(((v) >> 17) & 255);
      vabDictHash[offset + 6] = (byte)(((v) >> 9) & 255);
      vabDictHash[offset + 5] = (byte)(((v) >> 1) & 255);
      vabDictHash[offset + 4] = (byte)(((v << 7) & 128) | (vabDictHash[offset + 4] & 127));
    }
    else if (this.HashFormat == 1)
    {
      vabDictHash[offset + 9] = (byte)(((v) >> 25) & 255);
      vabDictHash[offset + 8] = (byte)(((v) >> 17) & 255);
      vabDictHash[offset + 7] = (byte)(((v) >> 9) & 255);
      vabDictHash[offset + 6] = (byte)(((v) >> 1) & 255);
      vabDictHash[offset + 5] = (byte)(((v << 7) & 128) | (vabDictHash[offset + 5] & 127));
    }
  }

  /// <summary>
  /// Sizes the table with HashPrimes.PrimeLookup for the expected count and picks the layout by
  /// comparing that size with HASH_FORMAT_0_LIMIT. It then opens a ClearFileVBA over the stream,
  /// whose base becomes HashTableOffset; overflow slots are handed out from iSize upward.
  /// </summary>
  public void OpenHashWriter(long i_Count)
  {
    this.bOpened = false;
    this.lXoff = 0;
    this.iOvfl = 0;
    this.iCount = i_Count;

    this.iSize = HashPrimes.PrimeLookup(iCount);
    this.iOvfl = this.iSize;

    this.bOpened = true;
    if (this.iSize >= Constants.HASH_FORMAT_0_LIMIT)
      this.HashFormat = 1;
    else
      this.HashFormat = 0;
    vabDictHash = new ClearFileVBA(fsDB, Constants.HASH_RESIDENT_MB);
    this.HashTableOffset = vabDictHash.VbaBase;

  }

  /// <summary>
  /// IndexTermCount must already be set. With more terms than MAX_TRUNC_ENTRIES, the interval is
  /// the ratio of the two, so samples spread across the whole list; otherwise every new prefix may
  /// be sampled. Starting from four spaces means the first term with a different prefix is sampled.
  /// </summary>
  public void OpenIndexTableWriter()
  {
    if (this.IndexTermCount > Constants.MAX_TRUNC_ENTRIES)
    {
      this.dXTruncInterval = (double)Constants.MAX_TRUNC_ENTRIES / this.IndexTermCount;
      this.acXTrunc = new char[Constants.MAX_TRUNC_ENTRIES * 4];
      this.alXTrunc = new long[Constants.MAX_TRUNC_ENTRIES];
    }
    else
    {
      this.dXTruncInterval = 1.0;
      this.acXTrunc = new char[4 * this.IndexTermCount];
      this.alXTrunc = new long[this.IndexTermCount];
    }

    this.lXoff = 0;
    this.lXToff = 0;
    this.dXTruncIndex = 0;
    this.iXTruncIndex = 0;
    this.sXTrunc = @"    ";
    vabIndexTable = new ClearFileVBA(fsDB, 1);
    this.IndexTableOffset = vabIndexTable.VbaBase;
  }

  /// <summary>
  /// Closes the pointer table, then writes two more regions in order. The first holds each sampled
  /// prefix as four UTF-16 code units, low byte first (8 bytes each); the second holds each
  /// sample's table byte offset as an 8-byte little-endian value. OpenDb reads both back with
  /// ReadShort and ReadLong, so these encodings must match.
  /// </summary>
  public void CloseIndexTableWriter()
  {
    vabIndexTable.Close(null);
    vabIndexTable = null;
    vabIndexTable = new ClearFileVBA(fsDB, 1);
    this.TruncIndexTextOffset = vabIndexTable.VbaBase;
    this.TruncIndexTextCount = this.iXTruncIndex;

    long i;
    for (i = 0; i < this.TruncIndexTextCount; i++)
    {
      vabIndexTable[8 * i] = (byte)(acXTrunc[4 * i] & 0xff);
      vabIndexTable[8 * i + 1] = (byte)((acXTrunc[4 * i] >> 8) & 0xff);
      vabIndexTable[8 * i + 2] = (byte)(acXTrunc[4 * i + 1] & 0xff);
      vabIndexTable[8 * i + 3] = (byte)((acXTrunc[4 * i + 1] >> 8) & 0xff);
      vabIndexTable[8 * i + 4] = (byte)(acXTrunc[4 * i + 2] & 0xff);
      vabIndexTable[8 * i + 5] = (byte)((acXTrunc[4 * i + 2] >> 8) & 0xff);
      vabIndexTable[8 * i + 6] = (byte)(acXTrunc[4 * i + 3] & 0xff);
      vabIndexTable[8 * i + 7] = (byte)((acXTrunc[4 * i + 3] >> 8) & 0xff);
    }
    vabIndexTable.Close(null);
    vabIndexTable = null;
    vabIndexTable = new ClearFileVBA(fsDB, 1);
    this.TruncIndexTableOffset = vabIndexTable.VbaBase;
    this.TruncIndexTableCount = this.iXTruncIndex;
    for (i = 0; i < this.TruncIndexTableCount; i++)
    {
      vabIndexTable[8 * i] = (byte)(alXTrunc[i] & 0xff);
      vabIndexTable[8 * i + 1] = (byte)((alXTrunc[i] >> 8) & 0xff);
      vabIndexTable[8 * i + 2] = (byte)((alXTrunc[i] >> 16) & 0xff);
      vabIndexTable[8 * i + 3] = (byte)((alXTrunc[i] >> 24) & 0xff);
      vabIndexTable[8 * i + 4] = (byte)((alXTrunc[i] >> 32) & 0xff);
      vabIndexTable[8 * i + 5] = (byte)((alXTrunc[i] >> 40) & 0xff);
      vabIndexTable[8 * i + 6] = (byte)((alXTrunc[i] >> 48) & 0xff);
      vabIndexTable[8 * i + 7] = (byte)((alXTrunc[i] >> 56) & 0xff);
    }

    vabIndexTable.Close(null);
    vabIndexTable = null;
  }

  public void OpenIndexTextWriter()
  {
  }

  /// <summary>
  /// Relies on the stream position, so it must run right after the last byte of index text is
  /// written.
  /// </summary>
  public void CloseIndexTextWriter()
  {
    this.IndexTextLength = (int)fsDB.Position - this.IndexTextOffset;
  }

  private void DeleteTxt2File(int i)
  {
    deletedFilesList.Add(i);
  }
  /// <summary>
  /// The overflow slots used are iOvfl minus the primary bucket count; the status callback is
  /// passed through to the close.
  /// </summary>
  public void CloseHashWriter(FHStatusBarUpdateEventHandler usb)
  {
    this.OvflTableOffset = this.HashTableOffset + this.HashTableCount;
    this.OvflTableCount = iOvfl - this.HashTableCount;
    vabDictHash.Close(usb);
    vabDictHash = null;
  }

  /// <summary>
  /// Writes the current term's text offset into the next 8-byte slot. It then samples the term's
  /// first four characters when they differ from the last prefix and the budget allows. Sample
  /// positions are table byte offsets, which SearchBinary divides by 8. Terms must arrive in
  /// index-text order so that the running lXoff matches each term's real offset.
  /// </summary>
  public void WriteIndexTableEntry(string Text, int IndexLength)
  {
    vabIndexTable[lXToff] = (byte)(lXoff & 0xff);
    vabIndexTable[lXToff + 1] = (byte)((lXoff >> 8) & 0xff);
    vabIndexTable[lXToff + 2] = (byte)((lXoff >> 16) & 0xff);
    vabIndexTable[lXToff + 3] = (byte)((lXoff >> 24) & 0xff);
    vabIndexTable[lXToff + 4] = (byte)((lXoff >> 32) & 0xff);
    vabIndexTable[lXToff + 5] = (byte)((lXoff >> 40) & 0xff);
    vabIndexTable[lXToff + 6] = (byte)((lXoff >> 48) & 0xff);
    vabIndexTable[lXToff + 7] = (byte)((lXoff >> 56) & 0xff);
    string prefix = Text.Substring(0, Math.Min(Text.Length, 4));

    if (string.CompareOrdinal(prefix, this.sXTrunc) != 0)
    {
      this.sXTrunc = prefix;
      // Example with interval 0.25: the first new prefix is sampled at 0 >= 0, and the next sample
      // needs dXTruncIndex to reach 1, which takes four entries.
      if (dXTruncIndex >= iXTruncIndex)
      {
        this.acXTrunc[iXTruncIndex * 4] = this.sXTrunc[0];
        // Prefixes shorter than four characters are padded with spaces, matching the padding
        // SearchBinary applies to the query.
        if (this.sXTrunc.Length > 1)
          this.acXTrunc[iXTruncIndex * 4 + 1] = this.sXTrunc[1];
        else
          this.acXTrunc[iXTruncIndex * 4 + 1] = ' ';

        if (this.sXTrunc.Length > 2)
          this.acXTrunc[iXTruncIndex * 4 + 2] = this.sXTrunc[2];
        else this.acXTrunc[iXTruncIndex * 4 + 2] = ' ';

        if (this.sXTrunc.Length > 3)
          this.acXTrunc[iXTruncIndex * 4 + 3] = this.sXTrunc[3];
        else
          this.acXTrunc[iXTruncIndex * 4 + 3] = ' ';
        this.alXTrunc[iXTruncIndex] = this.lXToff;
        iXTruncIndex++;
      }
    }
    this.dXTruncIndex += this.dXTruncInterval;
    this.lXoff += IndexLength;
    this.lXToff += 8;
    ActiveEntries++;
  }

  /// <summary>
  /// Hashes the term into iSize buckets. An empty home bucket takes the entry; otherwise a new
  /// overflow slot from iOvfl is linked from the end of the chain, found by following links until
  /// one is 0. The entry stores lXoff, which then advances by IndexLength, so terms must arrive in
  /// index-text order.
  /// </summary>
  public void WriteHashEntry(string sText, int IndexLength)
  {
    long hash = HashEntry.GetHash(sText, 0, iSize);
    long h = hash;
    long ofl;

    if (MHTGetValid(h) == 0)
    {
      ofl = h;
    }
    else if (MHTGetOverflow(h) == 0)
    {
      ofl = this.iOvfl;
      this.iOvfl++;
      MHTSetOverflow(h, ofl);
    }
    else
    {
      h = MHTGetOverflow(h);
      while (MHTGetOverflow(h) != 0)
        h = MHTGetOverflow(h);

      ofl = this.iOvfl;
      this.iOvfl++;
      MHTSetOverflow(h, ofl);
    }
    MHTSetIndexOffset(ofl, lXoff);
    lXoff += IndexLength;
    // Clears the new entry's link so that it ends its chain.
    MHTSetOverflow(ofl, 0);

    ActiveEntries++;
  }

  /// <summary>
  /// Builds the sorted pointer table and the prefix samples in one pass over the terms that rd
  /// supplies. Each term's length is the value returned with its text plus the count from
  /// rd.SkipPast(255). A cancel returns before CloseIndexTableWriter, leaving the prefix tables
  /// unwritten.
  /// </summary>
  public void GenerateIndexTable(DatabaseReader rd, FHStatusBarUpdateEventHandler usb)
  {
    byte[] buff = new byte[8 * 1024];

    this.OpenIndexTableWriter();

    this.IndexTableCount = this.IndexTermCount;

    long n = this.IndexTermCount;
    // Progress advances once every n1 + 1 terms: 1000 terms gives n1 = 10, so n3 rises once per 11
    // terms and reaches 90 before the final report sets it to 100.
    long n1 = n / 100;
    long n2 = 0;
    int n3 = 0;
    FHStatusBarInfo statusBarControl = new FHStatusBarInfo();
    if (usb != null)
    {
      statusBarControl.Mode = FHStatusBarMode.Progress;
      statusBarControl.ProgressMessage = "Building lookup table";
      statusBarControl.BatchTotal = 100;
      statusBarControl.BatchProgress = n3;
      usb(this, statusBarControl);
    }
    int length;
    int indexLength;
    string s = rd.ReadLenString(out indexLength);
    while (s != null)
    {
      if (Constants.CancelBuild) return;
      StandardFonts.GetBytes(s, 0, s.Length, buff, 0);
      length = indexLength;
      length += rd.SkipPast( 255);
      this.WriteIndexTableEntry(s, length);

      s = rd.ReadLenString(out indexLength);

      n2++;
      if (n2 > n1)
      {
        n2 = 0;
        n3++;
        if (usb != null)
        {
          statusBarControl.BatchProgress = n3;
          usb(this, statusBarControl);
        }

      }
    }
    this.CloseIndexTableWriter();
    n3 = 100;
    if (usb != null)
    {
      statusBarControl.BatchProgress = n3;
      usb(this, statusBarControl);
    }
  }

  /// <summary>
  /// Same walk as GenerateIndexTable, but each term goes to WriteHashEntry. HashTableCount is set
  /// to the bucket count here, and SearchHash later hashes against it. The hash writer stays open;
  /// CloseHashWriter closes it.
  /// </summary>
  public void GenerateHash(DatabaseReader rd, FHStatusBarUpdateEventHandler usb)
  {
    byte[] buff = new byte[8 * 1024];
    int length;
    this.OpenHashWriter(this.IndexTermCount);
    this.HashTableCount = iSize;

    long n = this.IndexTermCount;
    long n1 = n / 100;
    long n2 = 0;
    int n3 = 0;
    FHStatusBarInfo statusBarControl = new FHStatusBarInfo();

    if (usb != null)
    {
      statusBarControl.Mode = FHStatusBarMode.Progress;
      statusBarControl.ProgressMessage = "Building lookup table";
      statusBarControl.BatchTotal = 100;
      statusBarControl.BatchProgress = n3;
      usb(this, statusBarControl);
    }
    int indexLength;
    string s = rd.ReadLenString(out indexLength);
    while (s != null)
    {
      if (Constants.CancelBuild) return;
      StandardFonts.GetBytes(s, 0, s.Length, buff, 0);
      length = indexLength;
      length += rd.SkipPast( 255);
      this.WriteHashEntry(s, length);

      s = rd.ReadLenString(out indexLength);

      n2++;
      if (n2 > n1)
      {
        n2 = 0;
        n3++;
        if (usb != null)
        {
          statusBarControl.BatchProgress = n3;
          usb(this, statusBarControl);
        }

      }
    }
    n3 = 100;
    if (usb != null)
    {
      statusBarControl.BatchProgress = n3;
      usb(this, statusBarControl);
    }
  }

  /// <summary>
  /// Builds a hash over the info records, sized from Info.Count, adding SkipPast(10)'s count to
  /// each record's length. It has no progress reporting and no cancel check.
  /// </summary>
  public void GenerateInfoHash(FileInfoDB Info, DatabaseReader rd)
  {
    byte[] buff = new byte[8 * 1024];

    this.OpenHashWriter(Info.Count);
    this.HashTableCount = iSize;
    String s;
    int length;
    s = rd.ReadLenString(out length);
    while (s != null)
    {
      StandardFonts.GetBytes(s, 0, s.Length, buff, 0);
      length = length + rd.SkipPast(10);
      this.WriteHashEntry(s, length);
      s = rd.ReadLenString(out length);
    }
  }

  /// <summary>
  /// Moves to the end of the file and records every info-related section there with a length of
  /// zero.
  /// </summary>
  public void CreateNullInfo()
  {
    fsDB.Position = this.fsDB.Length;

    this.fileInfoOffset = this.fsDB.Length;
    this.fileInfoLength = 0;
    this.fileGrepOffset = this.fsDB.Length;
    this.fileGrepLength = 0;
    this.fileDatesOffset = this.fsDB.Length;
    this.fileDatesLength = 0;
    this.fileValidOffset = this.fsDB.Length;
    this.fileValidLength = 0;
    this.numUsedOffset = this.fsDB.Length;
    this.numUsedLength = 0;
  }

  /// <summary>
  /// Shared by CreateFastFile and the three Copy methods, which must run in that order.
  /// CreateFastFile opens the writer, CopyFileDates and CopyFileAbandoned append to it, and
  /// CopyFileIndexed writes the counts and closes it.
  /// </summary>
  BinaryWriter fast;
  long fastGrepLength = 0;
  long fastDateCount = 0;
  long fastAbandonedCount = 0;
  long fastIndexedCount = 0;

  /// <summary>
  /// Opens izd.il with 32 zero bytes reserved for the four counts that CopyFileIndexed writes at
  /// the end. It then walks the index text, where each record is a length-prefixed term followed by
  /// a line parsed as an InfoEntry. lastfile returns the highest entry number seen, which sizes
  /// CopyFileDates' array.
  /// </summary>
  public void CreateFastFile(FileInfoDB inf, out int lastfile)
  {
    InfoEntry iEntry;
    string tempFileName = Constants.sIndexData + @"\izd.il";
    byte[] b = new byte[4096];

    lastfile = 0;
    fastGrepLength = 0;
    fastDateCount = 0;
    fastAbandonedCount = 0;
    fastIndexedCount = 0;

    fast = new BinaryWriter(new FileStream(tempFileName, FileMode.Create, FileAccess.Write));
    fast.Write(b, 0, 32);
    this.Position = indexTextOffset;
    while (Position < indexTextOffset + indexTextLength)
    {
      int indexLength;
      // The term is read only to move past it; the line after it holds the entry.
      string s = this.ReadLenString(out indexLength);
      s = this.ReadLineDb();
      iEntry = new InfoEntry(s);
      if (iEntry != null)
      {
        if (iEntry.iNum > lastfile)
          lastfile = iEntry.iNum;
      }
    }
  }

  /// <summary>
  /// Collects one modified time per entry number, with later records overwriting earlier ones and
  /// numbers of 0 or less skipped. It sorts by ModifiedFilenumAssoc's ordering and writes each
  /// non-null pair as ticks, then number. ilast must be at least the largest number present, as
  /// CreateFastFile's lastfile is.
  /// </summary>
  public void CopyFileDates(FileInfoDB inf, int ilast)
  {
    int i;
    InfoEntry iEntry;
    ModifiedFilenumAssoc mf;
    ModifiedFilenumAssoc[] ma = new ModifiedFilenumAssoc[ilast + 1];
    this.Position = indexTextOffset;
    while (Position < indexTextOffset + indexTextLength)
    {
      int indexLength;
      string s = this.ReadLenString(out indexLength);
      s = this.ReadLineDb();
      iEntry = new InfoEntry(s);
      if (iEntry != null)
      {
        if (iEntry.iNum <= 0) continue;
        mf = new ModifiedFilenumAssoc(iEntry.dtWhen, iEntry.iNum);
        ma[iEntry.iNum] = mf;
      }
    }
    Array.Sort(ma);
    for (i = 0; i < ma.Length; i++)
    {
      mf = ma[i];
      if (mf != null)
      {
        fast.Write(mf.Modified.Ticks);
        fast.Write(mf.Filenum);
        fastDateCount++;
      }
    }
  }

  /// <summary>
  /// Records each entry's Abandoned flag at its entry number, then writes positions 0 through Count
  /// minus one of the bit array.
  /// </summary>
  public void CopyFileAbandoned(FileInfoDB inf)
  {
    int i;
    InfoEntry iEntry;
    Virtual.VirtualBitArray vb = new Virtual.VirtualBitArray();

    this.Position = indexTextOffset;
    while (Position < indexTextOffset + indexTextLength)
    {
      int indexLength;
      string s = this.ReadLenString(out indexLength);
      s = this.ReadLineDb();
      iEntry = new InfoEntry(s);
      if (iEntry != null)
        vb[iEntry.iNum] = iEntry.Abandoned;
    }
    for (i = 0; i < vb.Count; i++)
    {
      fast.Write(vb[i]);
      fastAbandonedCount++;
    }
  }

  /// <summary>
  /// Same walk for the indexed flag. Afterwards it seeks back to 0, overwrites the 32 reserved
  /// bytes with the four counts as 8-byte values, and closes the writer.
  /// </summary>
  public void CopyFileIndexed(FileInfoDB inf)
  {
    int i;
    InfoEntry iEntry;
    Virtual.VirtualBitArray vb = new Virtual.VirtualBitArray();

    this.Position = indexTextOffset;
    while (Position < indexTextOffset + indexTextLength)
    {
      int indexLength;
      string s = this.ReadLenString(out indexLength);
      s = this.ReadLineDb();
      iEntry = new InfoEntry(s);
      if (iEntry != null)
        vb[iEntry.iNum] = iEntry.bIndexed;
    }
    for (i = 0; i < vb.Count; i++)
    {
      fast.Write(vb[i]);
      fastIndexedCount++;
    }
    fast.Seek(0, SeekOrigin.Begin);
    fast.Write(fastGrepLength);
    fast.Write(fastDateCount);
    fast.Write(fastAbandonedCount);
    fast.Write(fastIndexedCount);
    fast.Close();
  }

  /// <summary>
  /// Only the first call opens the stream; later calls just count the open and return the cached
  /// creator version. A version other than DB_VERSION returns false after the file has been opened
  /// and counted. On success it loads the info table location and both prefix tables, and creates
  /// the lookup cache.
  /// </summary>
  public bool OpenDb(out string sCreatorVersion, bool sharedread)
  {
    this.OpenCount++;
    if (this.OpenCount > 1)
    {
      sCreatorVersion = this.CreatorVersion;
      return true;
    }
    try
    {
      fsDB = new ClearFileBlock(Constants.sIndexData + @"\" + FileName + ".il", System.IO.FileMode.Open, sharedread);
    }
    catch
    {
      // A file that cannot be opened leaves no open to count.
      this.OpenCount--;
      throw;
    }

    ReadDatabaseDescriptor();
    sCreatorVersion = this.CreatorVersion;
    if (this.DbVersionNumber != Constants.DB_VERSION) return false;
    hhIndex = new Hashtable();

    // The info block ends with a 4-byte count, and the table of count 4-byte positions ends 8
    // bytes before the block's end. Example: offset 1000, length 500 and count 10 put the count at
    // 1496 and the table at 1452 through 1491.
    if (FileInfoOffset > 0)
    {
      fsDB.Seek(this.FileInfoOffset + this.FileInfoLength - 4, SeekOrigin.Begin);
      infoCount = this.ReadInteger();
      InfoTableOffset = this.FileInfoOffset + this.FileInfoLength - this.InfoCount * 4 - 8;
    }


    // Each prefix is read as four 2-byte code units, matching CloseIndexTableWriter.
    if (TruncIndexTextOffset > 0)
    {
      acXTrunc = new char[(this.TruncIndexTextCount * 4)];
      fsDB.Seek(this.TruncIndexTextOffset, SeekOrigin.Begin);
      long i;
      for (i = 0; i < this.TruncIndexTextCount; i++)
      {
        acXTrunc[(i * 4)] = (char)this.ReadShort();
        acXTrunc[((i * 4) + 1)] = (char)this.ReadShort();
        acXTrunc[((i * 4) + 2)] = (char)this.ReadShort();
        acXTrunc[((i * 4) + 3)] = (char)this.ReadShort();
      }
    }

    if (TruncIndexTableOffset > 0)
    {
      alXTrunc = new long[this.TruncIndexTableCount];
      fsDB.Seek(this.TruncIndexTableOffset, SeekOrigin.Begin);
      for (int i = 0; i < this.TruncIndexTableCount; i++)
      {
        alXTrunc[i] = this.ReadLong();
      }
    }
    return true;

  }

  /// <summary>
  /// Reads one raw bucket and splits it using the layout of MHTSetIndexOffset and MHTSetOverflow.
  /// The valid flag is bit 38 (format 0) or bit 46 (format 1) of the assembled low bytes, and the
  /// mask then keeps only the offset bits below it.
  /// </summary>
  public HashEntryPtrs GetHashEntryPtrs(long i)
  {
    HashEntryPtrs HEP = new HashEntryPtrs();

    byte[] b = new byte[this.BytesPerEntry];
    long pos = this.BytesPerEntry * i + this.HashTableOffset;
    fsDB.Seek(pos, SeekOrigin.Begin);
    fsDB.Read(b, 0, BytesPerEntry);

    if (this.HashFormat == 0)
    {
      HEP.lIndexOffset = ((long)b[4] << 32) + (b[3] << 24) + (b[2] << 16) + (b[1] << 8) + b[0];
      HEP.iOvflOffset = (b[7] << 17) + (b[6] << 9) + (b[5] << 1) + ((b[4] >> 7) & 1);
      HEP.iValid = (int)((HEP.lIndexOffset >> 38) & 1);
      HEP.lIndexOffset = HEP.lIndexOffset & 0x3fffffffff;
    }
    else if (this.HashFormat == 1)
    {
      HEP.lIndexOffset = ((long)b[5] << 40) + ((long)b[4] << 32) + (b[3] << 24) + (b[2] << 16) + (b[1] << 8) + b[0];
      HEP.iOvflOffset = (b[9] << 25) + (b[8] << 17) + (b[7] << 9) + (b[6] << 1) + ((b[5] >> 7) & 1);
      HEP.iValid = (int)((HEP.lIndexOffset >> 46) & 1);
      HEP.lIndexOffset = HEP.lIndexOffset & 0x3fffffffffff;
    }

    return HEP;
  }


  /// <summary>
  /// Skips the record's 2-byte length and term text, then returns the bytes up to and including the
  /// first 255. Example: after a 3-byte term, the bytes 12 34 FF give a 3-byte result, and
  /// eval_hash stops when a record starts on the nibble F.
  /// </summary>
  public byte[] GetIndexHex(long p)
  {
    fsDB.Seek(this.IndexTextOffset + p, System.IO.SeekOrigin.Begin);
    int i;

    int nCount = fsDB.ReadByte() + fsDB.ReadByte() * 256;
    fsDB.Seek(this.IndexTextOffset + p + 2 + nCount, System.IO.SeekOrigin.Begin);
    i = fsDB.ReadByte();
    int l = 1;

    // End of stream also stops the scan, and the failed read is still counted in l.
    while (i >= 0 && i != 255)
    {
      i = fsDB.ReadByte();
      l++;
    }

    byte[] buff = new byte[l];
    fsDB.Seek(this.IndexTextOffset + p + 2 + nCount, System.IO.SeekOrigin.Begin);

    fsDB.Read(buff, 0, l);
    return buff;
  }

  public byte[] GetIndexHex(HashEntryPtrs p)
  {
    return this.GetIndexHex(p.lIndexOffset);
  }

  /// <summary>
  /// Line-based layout: skips the first line, then returns the following lines that begin with 'r'
  /// or 'R', newlines included. Example: "r1\nR2\nx" after the first line leaves l = 7; the
  /// decrement drops the 'x' read ahead, returning the 6 bytes "r1\nR2\n".
  /// </summary>
  public string GetIndexString(HashEntryPtrs p)
  {
    fsDB.Seek(this.IndexTextOffset + p.lIndexOffset, System.IO.SeekOrigin.Begin);
    string sOut;

    int offset = 0;
    int l;
    int i = fsDB.ReadByte();
    offset++;
    while (i >= 0 && i != '\n')
    {
      i = fsDB.ReadByte();
      offset++;
    }
    i = fsDB.ReadByte();
    l = 1;
    while (i >= 0 && (i == 'r' || i == 'R'))
    {
      i = fsDB.ReadByte();
      l++;
      while (i >= 0 && i != '\n')
      {
        i = fsDB.ReadByte();
        l++;
      }
      i = fsDB.ReadByte();
      l++;
    }

    l--;
    byte[] buff = new byte[l];

    fsDB.Seek(this.IndexTextOffset + p.lIndexOffset + offset, System.IO.SeekOrigin.Begin);

    fsDB.Read(buff, 0, l);

    sOut = StandardFonts.GetString(buff, 0, buff.Length);

    return sOut;
  }

  /// <summary>
  /// Reads the 2-byte little-endian length and then that many bytes. The stream is left just after
  /// the text, which SearchInfoHash relies on.
  /// </summary>
  public string GetText(long p)
  {
    fsDB.Seek(this.IndexTextOffset + p, System.IO.SeekOrigin.Begin);

    int nCount = fsDB.ReadByte()
         + fsDB.ReadByte() * 256;

    byte[] buff = new byte[nCount];
    fsDB.Read(buff, 0, nCount);

    return StandardFonts.GetString(buff, 0, nCount);
  }

  public string GetText(HashEntryPtrs p)
  {
    return this.GetText(p.lIndexOffset);
  }

  /// <summary>
  /// Compares the term that index-table entry i points to with s ordinally, reading the 8-byte
  /// pointer from the file on every call.
  /// </summary>
  private int CompareIndex(long i, string s)
  {
    long index = IndexTableOffset + i * 8;
    fsDB.Seek(index, SeekOrigin.Begin);
    long p = this.ReadLong();

    string t = this.GetText(p);

    return string.CompareOrdinal(t, s);
  }

  /// <summary>
  /// Rebuilds sample i's four characters and compares them ordinally, so s must already be padded
  /// to four characters.
  /// </summary>
  private int CompareTrunc(int i, string s)
  {
    int index = i * 4;
    string ss = "" + this.acXTrunc[index] + this.acXTrunc[index + 1] + this.acXTrunc[index + 2] + this.acXTrunc[index + 3];

    return string.CompareOrdinal(ss, s);
  }

  /// <summary>
  /// Two-stage search. A binary search over the prefix samples finds one near the query's padded
  /// prefix; the range then runs from that sample's entry to the entry three samples later, or to
  /// the table's end. A second binary search compares full terms within that range. Returns null
  /// with no samples, when reading a sample fails, or when the term is absent.
  /// </summary>
  private HashEntry SearchBinary(string Text)
  {
    HashEntry H;
    bool bFound;
    if (this.TruncIndexTextCount <= 0) return null;
    string s = Text + "    ";
    s = s.Substring(0, 4);
    int last;
    int iMax = (int)(this.TruncIndexTextCount - 1);
    int comp;
    int iMin = 0;
    long lo;
    int iLengthThreshold = 5;

    while (iMin != iMax)
    {
      last = (iMin + iMax) / 2;
      comp = this.CompareTrunc(last, s);
      if (comp < 0)
      {
        iMin = last + 1;
        last = iMin;
      }
      else if (comp > 0)
      {
        iMax = last - 1;
        last = iMax;
      }
      else iMin = iMax = last;
      if (iMax < iMin) iMax = iMin;
    }

    // Steps back one sample when the one found is not below the query, so the range starts before
    // the first term that could match.
    if (iMin > 0 && this.CompareTrunc(iMin, s) >= 0)
      iMin--;
    if (iMin < 0) iMin = 0;
    if (iMin > this.TruncIndexTextCount - 1) iMin = (int)this.TruncIndexTextCount - 1;

    long lFirstRec;
    long lLastRec;

    try
    {
      // Samples store table byte offsets; shifting right by 3 divides by the 8-byte entry size to
      // give the entry number.
      lFirstRec = this.alXTrunc[iMin] >> 3;
    }
    catch (Exception exc)
    {
      Utilities.ShowErrorMessage("encountered an exception.", exc.Message
        + "\n" + "iL = " + iMin);
      return null;
    }
    // With iMin = 10 and the threshold of 5, the range ends at sample 13's entry when sample 13
    // exists.
    if (iMin + (iLengthThreshold - 2) < this.TruncIndexTextCount)
    {
      try
      {
        lLastRec = this.alXTrunc[iMin + iLengthThreshold - 2] >> 3;
      }
      catch (Exception exc)
      {
        Utilities.ShowErrorMessage("encountered an exception.", exc.Message
          + "\n" + "iL + " + (iLengthThreshold - 2) + " = " + (iMin + iLengthThreshold - 2));
        return null;
      }
    }
    else
    {
      lLastRec = this.IndexTableCount - 1;
    }

    lo = lFirstRec;
    while (lFirstRec != lLastRec)
    {
      lo = (lFirstRec + lLastRec) / 2;
      comp = this.CompareIndex(lo, Text);
      if (comp < 0)
      {
        lFirstRec = lo + 1;
        lo = lFirstRec;
      }
      else if (comp > 0)
      {
        lLastRec = lo - 1;
        lo = lLastRec;
      }
      else lFirstRec = lLastRec = lo;
      if (lLastRec < lFirstRec) lLastRec = lFirstRec;
    }

    // The loop can stop on a neighbouring entry, so this final compare decides whether the term
    // was found.
    bFound = this.CompareIndex(lo, Text) == 0;

    if (bFound)
    {
      long index;
      long p;

      index = this.IndexTableOffset + lo * 8;
      fsDB.Seek(index, SeekOrigin.Begin);
      p = ReadLong();

      H = new HashEntry();
      H.sText = Text;
      H.bIndex = this.GetIndexHex(p);
    }
    else
    {
      H = null;
    }
    return H;
  }

  /// <summary>
  /// Hashes with HashTableCount and follows the overflow links, comparing each entry's stored text
  /// with Text. It never returns null: a miss gives a HashEntry whose p.iValid is 0. A hit fills
  /// bytes or line text according to EncodedIndex.
  /// </summary>
  public HashEntry SearchHash(string Text)
  {
    HashEntryPtrs HEP;
    HashEntry H;
    string sText;
    long l;


    l = HashEntry.GetHash(Text, 0, this.HashTableCount);

    HEP = GetHashEntryPtrs(l);

    sText = "";
    bool found = false;
    bool stop = HEP.iValid == 0;
    while (!stop)
    {
      sText = this.GetText(HEP);
      if (sText == Text)
      {
        stop = true;
        found = true;
      }
      else
        if (HEP.iOvflOffset == 0)
        stop = true;
      else
      {
        HEP = GetHashEntryPtrs(HEP.iOvflOffset);
      }
    }

    H = new HashEntry();
    if (found)
    {
      H.p = HEP;
      H.sText = sText;

      if (this.EncodedIndex)
        H.bIndex = this.GetIndexHex(HEP);
      else
        H.sIndex = this.GetIndexString(HEP);
    }
    else
    {
      H.p = new HashEntryPtrs();
      H.p.iValid = 0;
    }

    return H;
  }

  /// <summary>
  /// Same chain walk as SearchHash, but on a hit the stream sits just after the matched text. pos
  /// records that position and the next line is read as the info record; pos is -1 on a miss.
  /// </summary>
  public HashEntry SearchInfoHash(string Text, out long pos)
  {
    HashEntryPtrs HEP;
    HashEntry H;
    string sText;
    long l;


    l = HashEntry.GetHash(Text, 0, this.HashTableCount);

    HEP = GetHashEntryPtrs(l);

    sText = "";
    bool found = false;
    bool stop = HEP.iValid == 0;
    while (!stop)
    {
      sText = this.GetText(HEP);
      if (sText == Text)
      {
        stop = true;
        found = true;
      }
      else
        if (HEP.iOvflOffset == 0)
        stop = true;
      else
      {
        HEP = GetHashEntryPtrs(HEP.iOvflOffset);
      }
    }

    H = new HashEntry();
    if (found)
    {
      H.p = HEP;
      H.sText = sText;
      pos = fsDB.Position;
      H.sIndex = fsDB.ReadLine();
    }
    else
    {
      pos = -1;
      H.p = new HashEntryPtrs();
      H.p.iValid = 0;
    }

    return H;
  }

  /// <summary>
  /// Reads the next record from the current position, skipping the 2-byte length and the term text.
  /// It notes where the line starts before parsing it, and returns null once the position reaches
  /// the end of the index text.
  /// </summary>
  public InfoEntry ReadInfoEntry()
  {
    if (fsDB.Position < indexTextOffset + indexTextLength)
    {
      InfoEntry I;
      string s;
      int n;

      n = fsDB.ReadByte();
      n += fsDB.ReadByte() * 256;
      fsDB.Seek(n, System.IO.SeekOrigin.Current);
      long pos = fsDB.Position;

      s = fsDB.ReadLine();
      I = new InfoEntry(s);
      I.lInfoFilePos = pos;
      return I;
    }
    return null;
  }

  public static ArrayList eval_hash(byte[] buff)
  {
    return eval_hash( buff, false);
  }
  
  /// <summary>
  /// Decodes packed postings. Each byte holds two 4-bit values, high half first, and c keeps a byte
  /// whose low half is still unread. Digits 0 to 9 build a decimal number, which is added to the
  /// previous one to give an entry number. A following value of 10 to 14 gives a first field of 1
  /// to 5 and a second of 0. A 15 instead introduces two decimal numbers, each ended by a
  /// non-digit.
  /// </summary>
  public static ArrayList eval_hash(byte[] buff, bool remote)
  {
  ArrayList arr = new ArrayList();
    int n, n1, n2;
    IndexRecord ir;
    int i = 0;
    int c, w;
    int t_filenum = 0;

    c = -1;
    if (c < 0)
    {
      c = buff[i++];
      w = (c & 0xf0) >> 4;
    }
    else
    {
      w = c & 0x0f;
      c = -1;
    }

    while (i < buff.Length)
    {
      // A 15 where a record starts ends the list.
      if (w == 0xf) break;

      n = 0;
      while (w <= 9)
      {
        n = n * 10 + w;
        if (c < 0)
        {
          c = buff[i++];
          w = (c & 0xf0) >> 4;
        }
        else
        {
          w = c & 0x0f;
          c = -1;
        }
      }

      if (w < 0xf)
      {
        n1 = w - 9;
        n2 = 0;
        if (c < 0)
        {
          c = buff[i++];
          w = (c & 0xf0) >> 4;
        }
        else
        {
          w = c & 0x0f;
          c = -1;
        }
      }
      else
      {
        if (c < 0)
        {
          c = buff[i++];
          w = (c & 0xf0) >> 4;
        }
        else
        {
          w = c & 0x0f;
          c = -1;
        }
        n1 = 0;
        while (w <= 9)
        {
          n1 = n1 * 10 + w;
          if (c < 0)
          {
            c = buff[i++];
            w = (c & 0xf0) >> 4;
          }
          else
          {
            w = c & 0x0f;
            c = -1;
          }
        }

        if (c < 0)
        {
          c = buff[i++];
          w = (c & 0xf0) >> 4;
        }
        else
        {
          w = c & 0x0f;
          c = -1;
        }
        n2 = 0;
        while (w <= 9)
        {
          n2 = n2 * 10 + w;
          if (c < 0)
          {
            c = buff[i++];
            w = (c & 0xf0) >> 4;
          }
          else
          {
            w = c & 0x0f;
            c = -1;
          }
        }
        if (c < 0)
        {
          c = buff[i++];
          w = (c & 0xf0) >> 4;
        }
        else
        {
          w = c & 0x0f;
          c = -1;
        }
      }
      // Example: bytes 3A 2B FF decode to (3, 1, 0), then (5, 2, 0) because 2 is added to the
      // previous 3, and then F stops. A record whose running number is 0 is not added.
      n += t_filenum;
      t_filenum = n;

      ir = new IndexRecord(n, n1, n2, remote);
      if (n != 0)
        arr.Add(ir);
    }

    return arr;
  }

  /// <summary>
  /// Cache of LookupDb results keyed by term, with null stored for terms not found; OpenDb creates
  /// it.
  /// </summary>
  Hashtable hhIndex;

  /// <summary>
  /// Answers from the cache when it can, cached misses included; otherwise it runs SearchBinary and
  /// decodes the postings with eval_hash. Once the cache holds more than MAX_LOOKUP_ACCEL_HASH
  /// entries it is replaced with an empty one rather than trimmed. OpenDb must have run first.
  /// </summary>
  public ArrayList LookupDb(string Text)
  {
    if (this.hhIndex.Count > Constants.MAX_LOOKUP_ACCEL_HASH)
    {
      this.hhIndex = new Hashtable();
    }
    if (this.hhIndex.ContainsKey(Text))
    {
      if (hhIndex[Text] == null)
      {
        return null;
      }
      else
        return (ArrayList)this.hhIndex[Text];
    }


    HashEntry H;

    H = SearchBinary(Text);
    if (H != null)
    {
      ArrayList arLine = Database.eval_hash(H.bIndex);
      this.hhIndex.Add(Text, arLine);
      return (ArrayList)this.hhIndex[Text];
    }
    else
    {
      this.hhIndex.Add(Text, null);
      return null;
    }
  }

  /// <summary>
  /// Returns null when the hash search misses; otherwise it parses the info line and records where
  /// that line starts.
  /// </summary>
  public InfoEntry LookupInfoDb(string Text)
  {
    InfoEntry I;
    HashEntry H;
    long pos;

    H = this.SearchInfoHash(Text, out pos);
    if (H.p.iValid == 1)
    {
      I = new InfoEntry(H.sIndex);
      I.lInfoFilePos = pos;
    }
    else
      I = null;
    return I;
  }

  /// <summary>
  /// Closes the stream only when the count reaches zero, so each OpenDb needs a matching Close.
  /// </summary>
  public void Close(DatabaseReader dbr)
  {
    this.OpenCount--;
    if (this.OpenCount == 0)
      fsDB.Close();
  }
}
}
