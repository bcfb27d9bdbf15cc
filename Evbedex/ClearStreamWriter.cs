/*
 * Writes each string as a record of a two-byte little-endian length followed by the string's
 * bytes, both run through MsbClear. The seed comes from the line number and carries on from the
 * prefix into the body.
 */
namespace Evbedex
{
	using System.Data;
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;

	public class ClearStreamWriter
	  {
	  string Pathname;
	  FileStream SW;
	  bool Opened;
	  int LineCount;


	  public ClearStreamWriter( string pathname, FileMode mode )
		{
		Pathname = pathname;
		SW = new FileStream( Pathname, mode );
		Opened = true;
		LineCount = 0;
		}

	  /// <summary>
	  /// Lets writing continue an existing file; linecount must equal the number of lines already
	  /// in it, so that later lines get the seeds the reader expects.
	  /// </summary>
	  public ClearStreamWriter( string pathname, FileMode mode, int linecount )
		{
		Pathname = pathname;
		SW = new FileStream( Pathname, mode );
		Opened = true;
		LineCount = linecount;
		}

	  public long Position {
		get {
			return SW.Position;
			}

		set {
			SW.Position = value;
			}
	    }

	  public void WriteLine( string s )
		{
	    byte[] bSource = PdfTools.StandardFonts.GetBytes( s );
	    byte[] bDest;
		int Length = bSource.Length;

	    byte[] BufferSource = new byte[2];
		// Only the low 16 bits of the length are stored, so a line must be under 65536 bytes to
		// read back correctly.
		BufferSource[ 0 ] = (byte)( Length        & 0x00ff);
		BufferSource[ 1 ] = (byte)( Length >> 8   & 0x00ff );

		bDest = new byte[ Length + 2 ];
		ulong seed = ClearStream.LineSeed( LineCount );
		ulong new_seed;

		MsbClearUtil.MsbClear( BufferSource, 0, seed,    bDest, 0,  out new_seed, 2 );	
		seed = new_seed;
		MsbClearUtil.MsbClear( bSource, 0, seed,   bDest, 2, out new_seed, Length );	

	    SW.Write( bDest, 0, Length + 2 );
	    // Each line advances the count that selects the next seed.
	    LineCount += 1;
		}

	  public void Close()
		{
		SW.Close();
		Pathname = null;
		Opened = false;
		}

	  public void Flush()
		{
		SW.Flush();
		}
	  }
	}
