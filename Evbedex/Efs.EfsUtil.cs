/*
 * Converts integers to and from big-endian bytes at an offset, which needs 8 or 4 bytes of room.
 * It also draws random 64-bit values from Efs.RandomNumbers.
 */
using System;

namespace Evbedex
{
	public class EfsUtil
	{
		public static void LTBA(long Value, byte[] Array, int Offset)
		{
			int i;

			for(i = 0 ; i < 8 ; i++)
			{
				// The byte that is i places from the low end goes to slot 7 - i, so
				// 0x0102030405060708 is stored as 01 through 08.
				Array[7 - i + Offset] = (byte)((Value & (0xFFL << (i << 3))) >> (i << 3));
			}
		}

		public static long BATL(byte[] Value, int Offset)
		{
			int i;
			long retval = 0;

			for(i = 0 ; i < 8 ; i++)
			{
				retval |= ((long)Value[7 - i + Offset]) << (i << 3);
			}

			return retval;
		}

		public static void ITBA(int Value, byte[] Array, int Offset)
		{
			int i;

			for(i = 0 ; i < 4 ; i++)
			{
				Array[3 - i + Offset] = (byte)((Value & (0xFF << (i << 3))) >> (i << 3));
			}
		}

		public static int BATI(byte[] Value, int Offset)
		{
			int i;
			int retval = 0;

			for(i = 0 ; i < 4 ; i++)
			{
				retval |= ((int)Value[3 - i + Offset]) << (i << 3);
			}

			return retval;
		}

		public static long RNL()
		{
			// Both Next halves are non-negative, so their combination is non-negative and its
			// negation is zero or less. RL returns the same combination without negating it.
			long i = Efs.RandomNumbers.Next();
			i |=  ((long)Efs.RandomNumbers.Next()) << 32;
			return -i;
		}

		public static long RL()
		{
			long i = Efs.RandomNumbers.Next();
			i |=  ((long)Efs.RandomNumbers.Next()) << 32;
			return i;
		}
	}
}
