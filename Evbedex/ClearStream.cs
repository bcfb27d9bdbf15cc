/*
 * Derives the per-line seed shared by ClearStreamReader and ClearStreamWriter.
 */
namespace Evbedex
{
	using System.Security.Cryptography;

	public class ClearStream
	  {
	public static ulong LineSeed( int i ) {
		return 0x7de50ca3693de05a ^ (ulong)i ^ (ulong)( i << 23 ) ^ (ulong)( i << 1 );
		}

	
	}
	}
