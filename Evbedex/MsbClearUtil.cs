/*
 * Reversible byte transforms. Each output byte is an input byte XORed with the low byte of a
 * 44-bit register, which shifts right by 8 per byte and takes a fed-back byte into bits 36–43.
 */
namespace Evbedex
{
	using System.Security.Cryptography;

	// Trivial routines to make human readable text files unreadable.

	public class MsbClearUtil
	  {

	public const int PAGE_BITS = 11; // physical number of bits in a page
	/// <summary>
	/// 2048 bytes per page. For example, 5000 &amp; PAGE_MASK gives 4096 and 5000 &amp;
	/// PAGE_OFFSET_MASK gives 904.
	/// </summary>
	public const int PAGE_SIZE = (1 << PAGE_BITS);
	public const long PAGE_OFFSET_MASK = (PAGE_SIZE - 1);
	public const long PAGE_MASK   = ((PAGE_SIZE - 1) ^ -1); 

	  public static bool MsbClear( byte[] bSource,int boffset, ulong old_seed, byte[] bDest, int voffset, out ulong new_seed, int n ) 
		{


		new_seed = old_seed;
		// With only 44 bits kept, the shift by 8 empties bits 36–43 before the OR, so the register
		// never grows past 44 bits.
		old_seed &= 0x00000fffffffffff;
        ulong NewByte;

		for ( int i = 0; i < bSource.Length; i++ ) {
			NewByte = ( old_seed & 0xff ) ^ bSource[ boffset + i ];
			old_seed >>= 8;
			old_seed |= NewByte << 36;
			bDest[ voffset + i ] = (byte)NewByte;
			}

		new_seed = old_seed;
		return true;
		}


	  /// <summary>
	  /// Feeds back the byte it reads, where MsbClear feeds back the byte it writes, so from the
	  /// same seed it retraces MsbClear's register.
	  /// </summary>
	  public static bool MsbSet( byte[] bSource, int boffset, ulong old_seed, byte[] bDest, int voffset, out ulong new_seed, int n ) {
		new_seed = old_seed;
		old_seed &= 0x00000fffffffffff;

		for ( int i=0; i < bSource.Length; i++ ) {
			bDest[ voffset + i ] = (byte)((old_seed & 0xff) ^ bSource[ boffset+i ]);
			old_seed >>= 8;
			old_seed |= (ulong)bSource[ voffset + i ] << 36;
			}

		new_seed = old_seed;
		return true;
		}
	  }
	}
