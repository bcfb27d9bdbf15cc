/*
 * Reads back the length-prefixed line records that ClearStreamWriter produces, turning each one
 * through MsbSet with a seed taken from the current line number. LineCount must match the writer's
 * count for the record at the current position, so setting Position alone does not bring the two
 * back in step.
 */
namespace Evbedex
{
	using System.Data;
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;

	


	public class ClearStreamReader
	  {
	  string Pathname;
	  FileStream SR;
	  bool Opened;
	  int LineCount;

	  public ClearStreamReader( string pathname, FileMode mode )
		{
		Pathname = pathname;
		SR = new FileStream( Pathname, mode );
		Opened = true;
		LineCount = 0;
		}

	  public long Position {
		get {
			return SR.Position;
			}

		set {
			SR.Position = value;
			}
	    }

	  public string ReadLine()
		{
		byte[] InputBuffer = new byte[2];
		byte[] BufferDest  = new byte[2];
		ulong seed = ClearStream.LineSeed( LineCount );
		ulong new_seed;

		// The two-byte length prefix comes first; end of file returns null.
		int i = SR.Read( InputBuffer, 0, 2 );	// read the length field
		if ( i == 0 ) return null;
		
		MsbClearUtil.MsbSet( InputBuffer, 0, seed, BufferDest, 0, out new_seed, 2 );	
		int Length = ( BufferDest[1] << 8 ) + BufferDest[0];

		byte[] bSource = new byte[ Length ];
		SR.Read( bSource, 0, Length );
		byte[] bDest = new byte[ Length ];
		// The seed left after the prefix carries on into the body, as in the writer.
		seed = new_seed;

		MsbClearUtil.MsbSet( bSource, 0, seed, bDest, 0,  out new_seed, Length );	

		string S = PdfTools.StandardFonts.GetString( bDest, 0, Length );
	    LineCount += 1;
		return S;

		}

	  public void Close()
		{
		SR.Close();
		Pathname = null;
		Opened = false;
		}
	  }



	
	}
