/*
 * Wraps one pointer, stored as 8 big-endian bytes at the start of a TABLE_ENTRY_SIZE buffer; the
 * entry is valid only when the pointer is positive.
 */
namespace Evbedex
{
	public class EfsTableEntry
	{
		private long pointer;

		public EfsTableEntry(long Pointer)
		{
			pointer = Pointer;
		}

		public EfsTableEntry(byte[] ETEBytes, int Offset)
		{
			pointer = EfsUtil.BATL(ETEBytes, Offset);
		}

		public byte[] GetBytes()
		{
			byte[] bytes = new byte[Efs.TABLE_ENTRY_SIZE];

			EfsUtil.LTBA(pointer, bytes, 0);

			return bytes;
		}

		/// <summary>
		/// RNL never returns a positive value, so an entry read back from these bytes is not Valid.
		/// </summary>
		public static byte[] GetRandBytes()
		{
			byte[] bytes = new byte[Efs.TABLE_ENTRY_SIZE];

			EfsUtil.LTBA(EfsUtil.RNL(), bytes, 0);

			return bytes;
		}

		public long Pointer
		{
			get
			{
				return pointer;
			}
		}

		public bool Valid
		{
			get
			{
				return pointer > 0;
			}
		}
	}
}
