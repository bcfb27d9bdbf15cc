namespace Evbedex
{
	using System.Security.Cryptography;

	public class ClearStream
	  {
	public static ulong Mace( int i ) {
		ulong Mace;
		Mace = 0x7de50ca3693de05a ^ (ulong)i ^ (ulong)( i << 23 ) ^ (ulong)( i << 1 );
				
		return Mace;
		}

	
	}
	}
