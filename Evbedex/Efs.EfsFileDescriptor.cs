/*
 * Holds one file's record, with its number, data position, byte length, flag word and next-record
 * link, and converts it to and from a 28-byte big-endian form through EfsUtil. In the flag word,
 * bit 0 marks existence, bit 1 marks that the link points to a table, bits 2 to 5 count
 * resource-fork blocks and bit 6 marks truncation. A record is valid only while its position is
 * positive.
 */
namespace Evbedex
{
	public class EfsFileDescriptor
	{
		private int number;
		private long position;
		private long length;
		private int flags;
		private int nextFile;

		public EfsFileDescriptor(int Number,
			long Position,
			long Length,
			int Flags,
			int NextFile)
		{
			number = Number;
			position = Position;
			length = Length;
			flags = Flags;
			nextFile = NextFile;
		}

		/// <summary>
		/// Reads the layout GetBytes writes: the number at Offset, the position at +4, the length
		/// at +12, the flags at +20 and the link at +24.
		/// </summary>
		public EfsFileDescriptor(byte[] EFDBytes, int Offset)
		{
			number = EfsUtil.BATI(EFDBytes, Offset);
			position = EfsUtil.BATL(EFDBytes, (4 + Offset));
			length = EfsUtil.BATL(EFDBytes, (8 + 4 + Offset));
			flags = EfsUtil.BATI(EFDBytes, (16 + 4 + Offset));
			nextFile = EfsUtil.BATI(EFDBytes, (4 + 4 + 16 + Offset));
		}

		public EfsFileDescriptor(EfsFileDescriptor efd)
		{
			number = efd.number;
			position = efd.position;
			length = efd.length;
			flags = efd.flags;
			nextFile = efd.nextFile;
		}

		public EfsFileDescriptor()
		{
			number = 0;
			position = 0;
			length = 0;
			flags = 0;
			nextFile = 0;
		}

		public byte[] GetBytes()
		{
			byte[] bytes = new byte[4 + 8 + 8 + 4 + 4];

			EfsUtil.ITBA(number, bytes, 0);
			EfsUtil.LTBA(position, bytes, 4);
			EfsUtil.LTBA(length, bytes, (8 + 4));
			EfsUtil.ITBA(flags, bytes, (16 + 4));
			EfsUtil.ITBA(nextFile, bytes, (4 + 4 + 16));

			return bytes;
		}

		/// <summary>
		/// Fills the buffer with random bytes, then overwrites the position field with RNL's
		/// non-positive value, so a descriptor parsed from these bytes is never Valid.
		/// </summary>
		public static byte[] GetRandBytes()
		{
			byte[] bytes = new byte[4 + 8 + 8 + 4 + 4];

			Efs.RandomNumbers.NextBytes(bytes);
			EfsUtil.LTBA(EfsUtil.RNL(), bytes, 4);

			return bytes;
		}

		public int NextFile
		{
			get
			{
				// A record without a positive position reports -1 instead of its stored link.
				if(Valid)
					return nextFile;
				else
					return -1;
			}
			set
			{
				nextFile = value;
			}
		}
		public int Number
		{
			get
			{
				return number;
			}
		}
		public long Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		public int Flags
		{
			get
			{
				return flags;
			}
		}

		public bool Exists
		{
			get
			{
				return ((Flags & 0x01) == 0x01);
			}
			set
			{
				if(value)
					flags = Flags | 0x01;
				else
					flags = Flags & ~0x01;
			}
		}

		public bool Truncated
		{
			get
			{
				return ((Flags & 0x40) == 0x40);
			}
			set
			{
				if(value)
					flags = Flags | 0x40;
				else
					flags = Flags & ~0x40;
			}
		}

		public int ResourceForkLength
		{
			get
			{
				return ((Flags & 0x3C) >> 2) * Efs.RESOURCE_BLOCK_SIZE;
			}
			set
			{
				// Rounds up to whole blocks, so 1 byte stores 1 block and one block plus 1 byte
				// stores 2. The shifted count is not masked, so it must stay within 15.
				flags = (Flags & ~0x3C) | (((value + Efs.RESOURCE_BLOCK_SIZE - 1) / Efs.RESOURCE_BLOCK_SIZE) << 2);
			}
		}

		public bool Deleted
		{
			get
			{
				return !Exists;
			}
			set
			{
				if(value)
					flags &= ~0x01;
				else
					flags |= 0x01;
			}
		}

		public bool NextIsTable
		{
			get
			{
				return ((0x02 & flags) == 0x02);
			}
			set
			{
				if(value)
					flags |= 0x02;
				else
					flags &= ~0x02;
			}
		}

		public bool Valid
		{
			get
			{
				return position > 0;
			}
		}		

		public long Blocks
		{
			get
			{
				// Ceiling division: one STORAGE_BLOCK plus one byte gives 2 blocks, and a length
				// of 0 gives 0.
				long retval = length/Efs.STORAGE_BLOCK;

				if((length % Efs.STORAGE_BLOCK) != 0)
					return retval + 1;
				else
					return retval;
			}
		}

		public long AllocatedSize
		{
			get
			{
				return length;
			}
		}
	}
}
