using System;
using System.Collections;
using System.Text;
using System.IO;

namespace Evbedex
{
    /// <summary>
    /// DatabaseReader is a layer between the Database object and the client.  
    /// It must be instantiated before the locks and other effects associated with 
    /// the creation of a Database object take effect.  The resulting DatabaseReader
    /// object can then retain all the locks and services until it is destroyed.
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>Pointer to the Database object wrapped.</summary>
        public Database Db;
        /// <summary>Stream position of this reader.  The Database object may be
        /// shared between readers, and each requires its own stream position.</summary>
        long Position;

        bool IndexTextReaderOpen;

        public DatabaseReader()
        {
            IndexTextReaderOpen = false;
        }

        /// <summary>Propagates the index entry format of the Database object.</summary>
        public IndexEntry.Format IndexEntryFormat
        {
            get
            {
                return Db.IndexEntryFormat;
            }
        }

        /// <summary>Number of files indexed. Requires the instance.</summary>
        public int IndexedFileCount
        {
            get
            {
                return Db.IndexedFileCount;
            }
        }

        /// <summary>Opens the Database and records the stream position of this reader.
        /// All other requests for service need a DatabaseReader
        /// object instance.</summary>
        public bool Open(Database db, out string sCreatorVersion, bool sharedread)
        {
            bool got;
            lock (db)
            {
                // The shared Database's position is set from this reader's own position before
                // opening, and read back afterwards, so each reader keeps its own place in the
                // stream.
                db.Position = Position;
                got = db.OpenDb(out sCreatorVersion, sharedread);
                Position = db.Position;
            }
            // Db is assigned even when OpenDb fails, so Close still runs on a reader whose open
            // failed.
            Db = db;
            return got;
        }
        public bool OpenIndexText(Database db)
        {
            bool got;
            string sDbFormat;
            lock (db)
            {
                got = db.OpenDb(out sDbFormat, false);
                if (got)
                {
                    // The reader starts at the IndexText section, which SkipPast needs; it only
                    // works once IndexTextReaderOpen is set.
                    db.Position = db.IndexTextOffset;
                    Position = db.Position;
                    IndexTextReaderOpen = true;
                    Db = db;
                }
            }
            return got;
        }
        /// <summary>Closes the Database and frees up disk access.
        /// All locks are freed.  Also note that in this version, there
        /// is no facility for cloning a DatabaseReader object, that is,
        /// for duplicating its position in the IndexText section without
        /// the overhead of opening a copy of the file.</summary>
        public void Close()
        {
            if (Db != null)
            {
                lock (Db)
                {
                    Db.Close(this);
                    IndexTextReaderOpen = false;
                }
                Db = null;
            }
        }
        public void Promote(InfoEntry e, int num)
        {
            // The history field is 9 ASCII digits at the start of the info record, written back
            // zero-padded, so 42 becomes "000000042".
            byte[] buff = new byte[9];
            lock (Db)
            {
                // The shared stream position is saved and restored so that in-place edits do not
                // move other readers sharing this Database.
                long sp = Db.Position;
                Db.Position = e.lInfoFilePos;
                Db.Read(buff, 0, 9);
                string slHist = PdfTools.StandardFonts.GetString(buff, 0, 9);
                // The old value is parsed and discarded; a field that is not numeric throws here
                // before anything is written.
                System.Convert.ToInt32(slHist);
                slHist = num.ToString("d9");
                PdfTools.StandardFonts.GetBytes(slHist, 0, 9, buff, 0);
                Db.Position = e.lInfoFilePos;
                Db.Write(buff, 0, 9);
                Db.Flush();
                Db.Position = sp;
            }
        }
        public void MarkIndexed(long pos)
        {
            byte[] buff = new byte[1];
            lock (Db)
            {
                long sp = Db.Position;
                // The indexed marker is the single byte at offset 10 of the record at pos, and it
                // is set to "1".
                Db.Position = pos + 10;
                Db.Read(buff, 0, 1);
                string slHist = PdfTools.StandardFonts.GetString(buff, 0, 1);
                PdfTools.StandardFonts.GetBytes("1", 0, 1, buff, 0);
                Db.Position = pos + 10;
                Db.Write(buff, 0, 1);
                Db.Flush();
                Db.Position = sp;
            }
        }
        public void UpdateAttempts(InfoEntry e)
        {
            byte[] buff = new byte[1];
            // Only attempt counts 0 to 3 are stored, so the byte stays one of the digits "0" to
            // "3"; other counts leave the record unchanged.
            if (e.iIndexAttempts < 0) return;
            if (e.iIndexAttempts > Constants.MAX_INDEX_ATTEMPTS) return;
            lock (Db)
            {
                long sp = Db.Position;
                Db.Position = e.lInfoFilePos + 12;
                Db.Read(buff, 0, 1);
                string slHist = PdfTools.StandardFonts.GetString(buff, 0, 1);
                PdfTools.StandardFonts.GetBytes("0", 0, 1, buff, 0);
                // Adding the count to the character "0" gives the digit character, so 2 becomes
                // "2".
                buff[0] += (byte)e.iIndexAttempts;
                Db.Position = e.lInfoFilePos + 12;
                Db.Write(buff, 0, 1);
                Db.Flush();
                Db.Position = sp;
            }
        }
        public InfoEntry GetInfo(int filenum)
        {
            InfoEntry e;
            lock (Db)
            {
                Db.Position = Position;
                e = Db.GetInfo(filenum);
                Position = Db.Position;
            }
            return e;
        }
        public InfoEntry GetInfoFirst()
        {
            string s;
            InfoEntry e;
            lock (Db)
            {
                // An empty FileInfo section gives null without moving the stream.
                if (Db.FileInfoLength <= 0) return null;
                Db.Position = Db.FileInfoOffset;
                do
                {
                    if (Db.Position >= Db.FileInfoOffset + Db.FileInfoLength)
                    {
                        Position = Db.Position;
                        return null;
                    }
                    s = Db.ReadLineDb();
                }
                while (s.Length <= 5);
                Position = Db.Position;
            }
            if (s.Length == 0) return null;
            e = new InfoEntry(s);
            // A parsed entry numbered 0 counts as end of data, so null is returned.
            if (e.iNum == 0) return null;
            return e;
        }
        public InfoEntry GetInfoNext()
        {
            string s;
            InfoEntry e;
            lock (Db)
            {
                // Once this reader's position has passed the FileInfo section, it always returns
                // null.
                if (Position >= Db.FileInfoOffset + Db.FileInfoLength) return null;
                Db.Position = Position;
                do {
                    if (Db.Position >= Db.FileInfoOffset + Db.FileInfoLength)
                    {
                        Position = Db.Position;
                        return null;
                    }
                    s = Db.ReadLineDb();
                }
                while (s.Length <= 5);
                Position = Db.Position;
            }
            if (s.Length == 0) return null;
            e = new InfoEntry(s);
            if (e.iNum == 0) return null;
            return e;
        }
        public ArrayList Lookup(String Text)
        {
            ArrayList lookup;
            lock (Db)
            {
                Db.Position = Position;
                lookup = Db.LookupDb(Text);
                Position = Db.Position;
            }
            return lookup;
        }
        public short ReadShort()
        {
            int result = 0;
            lock (Db)
            {
                Db.Position = Position;
                result += Db.ReadByte();
                // The value is 16 bits, low byte first, so bytes 0x34 0x12 read as 0x1234.
                result += Db.ReadByte() * 256;
                Position = Db.Position;
            }
            // This only has the right effect if the value gets into a 2's complement
            // based system with an integer type greater than a byte.  In this case, we make
            // up to the rigors of DOS style index lists - lengths are restricted to be less than
            // SHRT_MAX.
            return (short)result;
        }
        public int Read(byte[] buff, int pos, int len)
        {
            int result;
            lock (Db)
            {
                Db.Position = Position;
                result = Db.Read(buff, pos, len);
                Position = Db.Position;
            }
            return result;
        }
        public string ReadLenString(out int len)
        {
            byte[] buff;
            string s = "";
            lock (Db)
            {
                // At or past the end of IndexText, len is 0 and null comes back.
                if (Position >= Db.IndexTextOffset + Db.IndexTextLength)
				{
					len = 0;
					return null;
				}
                // This re-enters the lock already held on Db, which is allowed because C# locks
                // are reentrant.
                len = ReadShort();
                buff = new byte[len];
                Read(buff, 0, len);
            }
            s = PdfTools.StandardFonts.GetString(buff, 0, len);
            // The returned len counts the 2-byte length prefix as well, so callers can advance by
            // it.
            len += 2;
            return s;
        }
        /// <summary>
        /// This copies one packed-nibble number into buff, one digit per nibble. It stops at the
        /// first nibble of 10 or more that is not 0xf, or at the third 0xf nibble. It returns the
        /// number of bytes copied.
        /// </summary>
        public int ReadHex(byte[] buff, int pos)
        {
            int pp = pos;
            int cc = 0;
            int c = 0;
            int val = 0;
            lock (Db)
            {
                Db.Position = Position;
                c = Db.ReadByte();
                buff[pp++] = (byte)(0xff & c);
                if (c != 0xff && c >= 0)
                {
                    val = c & 0xf;
                    c = -1;
                    while ((val < 10 || val == 0xf) && cc < 3)
                    {
                        if (val == 0xf) cc++;
                        if (cc < 3)
                        {
                            if (c < 0)
                            {
                                c = Db.ReadByte();
                                buff[pp++] = (byte)(0xff & c);
                                val = (c & 0xf0) >> 4;
                            }
                            else
                            {
                                val = c & 0xf;
                                c = -1;
                            }
                        }
                    }
                }
                // When a byte after the first is 0xff or a digit run ends in the middle of a byte,
                // the position is moved back one. That byte is then read again by the next call.
                if (c == 0xff && pp - pos > 1)
                {
                    Position = Db.Position;
                    Position--;
                }
                else if (c < 0 || c == 0xff)
                {
                    Position = Db.Position;
                }
                else
                {
                    Position = Db.Position;
                    Position--;
                }
            }
            return pp - pos;
        }
        public int SkipPast(byte v)
        {
            int n = 0;
            lock (Db)
            {
                if (IndexTextReaderOpen)
                {
                    if (Position >= Db.IndexTextOffset + Db.IndexTextLength) return n;
                    Db.Position = Position;
                    int c = Db.ReadByte();
                    // A ReadByte result below 0 is end of stream, so the loop also ends there when
                    // v is never found.
                    while (c >= 0 && c != v)
                    {
                        n++;
                        c = Db.ReadByte();
                    }
                    // The count includes the byte v itself, or the end-of-stream read.
                    n++;
                    Position = Db.Position;
                }
            }
            return n;
        }
    }
}
