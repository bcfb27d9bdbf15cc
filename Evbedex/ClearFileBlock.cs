/*
 * Gives byte-stream access to a file held as fixed-size pages, each written to disk through
 * MsbClearUtil.MsbClear and read back through MsbSet, with a seed taken from the page's start
 * offset. Every read and write goes through GetBuffer, which keeps up to eight page buffers in a
 * hash plus a most-recent-first list. On a miss it loads a page with FillBuffer and evicts the
 * least recently used one, writing it out first if dirty. Pos and the logical length live in this
 * class, and the disk file is touched only when pages are filled, written back or flushed. Open
 * must run before any other call, and dirty pages reach disk only through eviction, Flush,
 * SetLength or Close.
 */
namespace Evbedex
{
	using System;
	using System.Data;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;
	using static Evbedex.MsbClearUtil;

	// class for page file access.

	public class ClearFileBlock {

	/// <summary>
	/// One cached page: PageNumber is the byte offset where the page starts (a multiple of the page
	/// size, not an index), and Dirty marks changes that WriteBuffer has not yet written.
	/// </summary>
	private class Buffer {
	  public byte[] Buff;
	  public long PageNumber;
	  public bool Dirty;

	  public Buffer() {
		Buff = new byte[ PAGE_SIZE ];
		PageNumber = 0;
		Dirty = false;;
		}

	  public ulong ClearStart {
	    get {
			// The seed depends only on the page's start offset, so the same page gets the same
			// seed when it is written and when it is reloaded.
			return (ulong)( PageNumber ^ 0x7c7f35d8adf403e6 );
			}
	    }

	  }

	/// <summary>
	/// Lookup maps a page start offset to its Buffer, and LRU holds the same buffers with the most
	/// recently used at index 0, so the last entry is the one evicted; both must always hold the
	/// same set.
	/// </summary>
	private class Buffers {
	  public const int MAX_BUFFERS = 8;
	  public Hashtable Lookup;
	  public ArrayList LRU;

	  public Buffers() {
	    Lookup = new Hashtable();
	    LRU = new ArrayList();
	   }

	  public int Count {
			get {
				return LRU.Count;
		    }
		}

	  public int MaxBuffers {
			get {
      			return MAX_BUFFERS;
		    }
		}

	}

	  string Pathname;
	  /// <summary>
	  /// length is the logical file length, which grows as writes pass the end; the disk file only
	  /// catches up when pages are written back.
	  /// </summary>
	  long length;
	  FileStream FS;
	  public bool opened;
	  bool Reading;
	  bool Writing;
	  Buffers Buffs;
	  FileMode Mode;
	  /// <summary>
	  /// Pos is the stream position; moving it never touches the disk.
	  /// </summary>
	  long Pos;
	  int FlushCounter;
	  bool allowSparse;
	  bool SharedRead;

	  public ClearFileBlock() {
		opened = false;
		}


	  public ClearFileBlock( string pathname, FileMode filemode, bool sharedread ) {
		Open( pathname, filemode, sharedread );
		}

	  public void Open( string pathname, FileMode filemode, bool sharedread ) {

		Pathname = pathname;
		Mode = filemode;
		SharedRead = sharedread;
		// Shared-read mode opens the file read-only; both modes let other handles read and write
		// it.
		if ( SharedRead ) {
			FS = new FileStream( Pathname, Mode, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite );
		    }

		else {
			FS = new FileStream( Pathname, Mode, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite );
		    }

		length = FS.Length;
		opened = true;
		Reading = false;
		Writing = false;
		Pos = 0;
		FlushCounter = 0;
		// A fresh, empty page cache, so pages cached under an earlier Open are never reused.
		Buffs = new Buffers();
		allowSparse = false;
		}

	  public bool Opened {
		get {
			return opened;
			}
          }

	  public long Position {
		set {
			Seek( value, SeekOrigin.Begin );
			}
		get {
			return Pos;
			}
	    }

	  public long Length {
		get {
			return length;
			}
		}

	  public bool AllowSparse {
		get {
			return allowSparse;
			}
		set {
			allowSparse = value;
			}
		}

	  public void Close() {
		if ( Opened ) {
			// Only a stream that has been written to needs its dirty pages saved before the handle
			// closes.
			if ( Writing ) {
				Flush();
				}

			Pathname = "";
			FS.Close();
			length = 0;
			Pos = 0;
			opened = false;
			Reading = false;
			Writing = false;
		    }
		}

	  /// <summary>
	  /// Only Pos moves, with no bounds check; a position past Length is allowed, and later writes
	  /// grow the file from there.
	  /// </summary>
	  public void Seek( long position, SeekOrigin origin ) {
		switch ( origin ) {
			case SeekOrigin.Begin:
				Pos = position;
				break;
			case SeekOrigin.Current:
				Pos += position;
				break;
			case SeekOrigin.End:
				Pos = length + position;
				break;
		    }
		}

	  public void SetLength( long newLength ) {
		// Dirty pages are written first, trimmed against the old length, before the disk file is
		// resized.
		Flush();
		FS.SetLength( newLength );
		length = newLength;
		}

	  // ------------------------------------------------------------- BYTE STREAM -----------------------

	  public int ReadByte() {
		// Returns -1 at or past the logical end; a single byte never crosses a page, so one
		// ReadFromPage call is enough.
		if ( Position >= Length )  return -1;

		byte[] x = new byte[1];
		int i = ReadFromPage( x, 0, 1, Position );
		Pos += i;
		return x[0];
		}

	  public int ReadLong( out long i ) {
		i = 0;

		// Eight bytes must remain: with Length 8, Position 0 passes (0 < 1), but Position 1 gives
		// -1 and i stays 0.
		if ( Position >= Length - 7 )  return -1;
		
		
		byte[] x = new byte[8];
		Read( x, 0, 8 );
		// The bytes are assembled little-endian, the order WriteLong stores them in.
		i = (long)x[ 0 ] | ((long)x[ 1 ] << 8) | ((long)x[ 2 ] << 16) | ((long)x[ 3 ] << 24) |
			 ((long)x[ 4 ] <<  32) | ((long)x[ 5 ] << 40) | ((long)x[ 6 ] << 48) | ((long)x[ 7 ] << 56);

		return 0;

        }

	  public string ReadLine() {
		int ib;
 		int b;
 		byte[] bu = new byte[ 4096 ];

		ib = 0;

		// Collects bytes up to a byte 10, which is consumed but not returned; if the end comes
		// first, the partial line is dropped and null is returned.
		while ( ( b = ReadByte() ) != 10 ) {
			if ( b < 0 )  return null;
			bu[ ib++ ] = (byte)b;
			if ( ib >= 4096 ) {
				throw new Exception( "ReadLine too long" );
				}
		    }

		return PdfTools.StandardFonts.GetString( bu, 0, ib );
     	}

	  // Read at the current stream position and advance it.
	  public int Read( byte[] buff, int buff_offset, int count ) 
		{
	    Reading = true;
	    int o = buff_offset;
		int n;
		int Remain = count;

	    // The request is split at page boundaries: with Pos three bytes before a boundary and
	    // count 10, the first pass copies 3 bytes and the second 7. Nothing here checks against
	    // Length.
	    while ( Remain > 0 ) {
		n = (int)( Pos & PAGE_OFFSET_MASK );
		int TransferCount = PAGE_SIZE - n;
		if ( TransferCount > Remain ) TransferCount = Remain;
		
		ReadFromPage( buff, o, TransferCount, Pos );
		Pos += TransferCount;
		o += TransferCount;
		Remain -= TransferCount;
	        }


		return count;
		}

	  /// <summary>
	  /// Copies from the cached page holding pos; count must not run past that page's end, which
	  /// Read and ReadByte ensure.
	  /// </summary>
	  private int ReadFromPage( byte[] buff, int buff_offset, int count, long pos ) 
		{
		int off1;
	    Buffer buf = GetBuffer( pos, false );
	    off1 = (int)( pos & PAGE_OFFSET_MASK );
	    System.Buffer.BlockCopy( buf.Buff, off1, buff, buff_offset, count ); 
		return count;
		}


	  /// <summary>
	  /// The string's bytes are followed by a single byte 10, the terminator ReadLine stops at.
	  /// </summary>
	  public void WriteLine( string s ) {
	    byte[] buff1 = PdfTools.StandardFonts.GetBytes( s );
	    byte[] buff2 = new byte[ 1 ];
		buff2[ 0 ] = 10;

	    Write( buff1, 0, buff1.Length );
	    Write( buff2, 0, 1 );
	    }

	  /// <summary>
	  /// Stores the value little-endian, low byte first, to match ReadLong.
	  /// </summary>
	  public void WriteLong( long i ) {
	    byte[] buff = new byte[ 8 ];
		buff[0] = (byte)( i        & 0xff );
		buff[1] = (byte)( i >>  8  & 0xff );
		buff[2] = (byte)( i >> 16  & 0xff );
		buff[3] = (byte)( i >> 24  & 0xff );
		buff[4] = (byte)( i >> 32  & 0xff );
		buff[5] = (byte)( i >> 40  & 0xff );
		buff[6] = (byte)( i >> 48  & 0xff );
		buff[7] = (byte)( i >> 56  & 0xff );
		Write( buff, 0, 8 );

	    }

	  public void WriteInteger( int i ) {
	    byte[] buff = new byte[ 4 ];
		buff[0] = (byte)( i        & 0xff );
		buff[1] = (byte)( i >>  8  & 0xff );
		buff[2] = (byte)( i >> 16  & 0xff );
		buff[3] = (byte)( i >> 24  & 0xff );
		Write( buff, 0, 4 );
	    }

	  public void WriteByte( byte b ) {
	    Writing = true;
	    byte[] buff = new byte[ 1 ];
		buff[0] = b;
		WriteToPage( buff, 0, 1, Position );
	    Pos += 1;
	    // Extends the logical length when the write passes the end.
	    if ( Length < Position ) length = Position;
	    }


		

	  // Write at the current file position.
	  // Grows the file as needed if write past end
	  public void Write( byte[] buff, int buff_offset, int count ) {
	    Writing = true;
	    int o = buff_offset;
	    int n;
		int Remain = count;

		// Same page split as Read; length is raised after every chunk, so WriteBuffer and
		// FillBuffer see the new end.
		while ( Remain > 0 ) {
			n = (int)( Pos & PAGE_OFFSET_MASK );
			int TransferCount = PAGE_SIZE - n;
			if ( TransferCount > Remain ) TransferCount = Remain;
		
			WriteToPage( buff, o, TransferCount, Pos );
			Pos += TransferCount;
			o += TransferCount;
			Remain -= TransferCount;
		    if ( Length < Position ) length = Position;
		    }

		}


	  private void WriteToPage( byte[] buff, int buff_offset, int count, long pos ) {
		int off1;

	    // Setting Dirty after the copy ensures a later eviction or Flush writes the page back.
	    Buffer buf = GetBuffer( pos, true );
	    off1 = (int)( pos & PAGE_OFFSET_MASK );
	    System.Buffer.BlockCopy( buff, buff_offset, buf.Buff, off1, count );
        buf.Dirty = true;
	    }


	  private Buffer GetBuffer( long pos, bool extend ) {
		// PageNumber here is the page's start offset: pos with the in-page bits cleared.
		long PageNumber = pos & PAGE_MASK;

		// test for shortcut  using first buffer. if so we don't  need to update lru chain.
		Buffer x;
		// A hit on the most recent buffer needs no reordering of the list.
		if ( Buffs.Count >= 1 ) {
			x = (Buffer)Buffs.LRU[0];
			if ( x.PageNumber == PageNumber ) {
				return x;
				}
			x = null;
			}
		// On a hit elsewhere, the buffer is found in the list and moved to the front.
		if ( Buffs.Lookup.Contains( PageNumber ) ) {
			x = (Buffer)Buffs.Lookup[ PageNumber ];		// look up hash
			int i = 0;
			while ( x != (Buffer)Buffs.LRU[ i ] && i < Buffs.Count ) {
				i++;
				}
			Buffs.LRU.RemoveAt( i );		// stick at front of lru chain.
			Buffs.LRU.Insert( 0, x );
			return x;
			}

		// not in cache
		// if room allocate new one at top of stack

		if ( Buffs.Count < Buffs.MaxBuffers ) {
			x = new Buffer();
			Buffs.Lookup.Add( PageNumber, x );		// add to hash
			Buffs.LRU.Insert( 0, x );		// put as top of lru chain
			}

		else {
		  // reuse the bottom lru entry
			x = (Buffer)Buffs.LRU[ Buffs.MaxBuffers - 1] ;
			// The victim must be written before FillBuffer retags it, because WriteBuffer uses its
			// old PageNumber for both the seed and the disk offset.
			if ( x.Dirty ) WriteBuffer( x );
			Buffs.Lookup.Remove( x.PageNumber );		// remove from hash
			Buffs.Lookup.Add( PageNumber, x );		// add to hash under the new page
			Buffs.LRU.RemoveAt( Buffs.MaxBuffers - 1 );		// remove from end of chain
			Buffs.LRU.Insert( 0, x );		// put as top of lru chain
			}			

  		// Both miss paths load the page contents, or zeros, before the buffer is handed back.
  		FillBuffer( x, PageNumber, extend ); 
		return x;
		}

	  /// <summary>
	  /// Writes every dirty cached page, then flushes the FileStream; the buffers stay cached.
	  /// </summary>
	  public void Flush() {

	    for ( int i = 0; i < Buffs.Count; i++ ) {
           Buffer x = (Buffer)Buffs.LRU[i];
           if ( x.Dirty ) WriteBuffer( x );
	      }
		FS.Flush();
	    }

	  private void WriteBuffer( Buffer b ) {
		// With an empty logical file nothing is written, and the buffer stays dirty.
		if ( Length <= 0 ) return;

		long lastaddress = Length - 1;
		long lastpage = lastaddress & PAGE_MASK;

		int tlength;
		// Only the last page is trimmed to the logical length: if pages held 4096 bytes and Length
		// were 5000, the page at 4096 would write (4999 & mask) + 1 = 904 bytes, and the others
		// 4096 each.
		if ( b.PageNumber == lastpage ) {
			tlength = (int)( lastaddress & PAGE_OFFSET_MASK ) + 1;
		    }

		else {
			tlength = PAGE_SIZE; 
		   	}

		byte[] temp1 = new byte[ PAGE_SIZE ];
		ulong seed = b.ClearStart;
		ulong new_seed;

		// The page passes through MsbClear into a scratch copy, so the cached bytes stay unchanged
		// for further use.
		MsbClearUtil.MsbClear( b.Buff, 0, seed,  temp1, 0, out new_seed, tlength );	

		FS.Seek( b.PageNumber, SeekOrigin.Begin );
		FS.Write( temp1, 0, tlength );
        FlushCounter += 1;
        b.Dirty = false;
	    // Every 20 page writes also force the FileStream's own buffer to disk.
	    if ( FlushCounter >= 20 ) {
			FS.Flush();
			FlushCounter = 0;
	        }
 		}

	  /// <summary>
	  /// Loads page pagenum into b, turning the disk bytes back through MsbSet, or zero-fills where
	  /// the file holds nothing yet.
	  /// </summary>
	  private void FillBuffer( Buffer b, long pagenum, bool extend ) {
		
		b.PageNumber = pagenum & PAGE_MASK;

		// An empty file has nothing to load, so only the page number is set.
		if ( Length <= 0 ) {
			return;
		   }

		long lastaddress = Length - 1;
		long lastpage = lastaddress & PAGE_MASK;
		int tlength;
		if ( b.PageNumber == lastpage ) {
			tlength = (int)( lastaddress & PAGE_OFFSET_MASK ) + 1;
		    }

		else {
			tlength = PAGE_SIZE; 
		  	}


		// This compares against the disk file's length, not the logical one, so a page that exists
		// only in the cache past the disk end is zero-filled instead of read.
		if ( b.PageNumber < FS.Length ) {
			byte[] temp1 = new byte[ PAGE_SIZE ];
			FS.Seek( b.PageNumber, SeekOrigin.Begin );
	
	    	FS.Read( temp1, 0, tlength );
			ulong seed = b.ClearStart;
			ulong new_seed;
			MsbClearUtil.MsbSet( temp1, 0, seed,    b.Buff, 0,  out new_seed, tlength );	

			// Bytes beyond the logical end of the last page are zeroed, so leftover data from the
			// buffer's previous page never shows.
			if ( tlength < PAGE_SIZE ) {
				for ( int i = tlength; i < PAGE_SIZE; i ++ ) b.Buff[ i ] = 0;
		   		}
			}

		else {
			for ( int i = 0; i < PAGE_SIZE; i ++ ) b.Buff[ i ] = 0;
		   	}

		
		
	  	}

		

		}
	}
