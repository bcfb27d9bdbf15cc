namespace PdfTools
{
	/// <summary>
	/// LZWDecode as PDF writes it: codes of 9 to 12 bits, high bit first, 256 clears the table,
	/// 257 ends the data, and the code width grows one code early (EarlyChange 1, the default).
	/// </summary>
	public class LZWFilterStream : DecodeFilterStream
	{
		private const int ClearTable = 256;
		private const int EndOfData = 257;

		private byte[][] m_Table;
		private int m_NextCode;
		private int m_CodeLength;
		private byte[] m_Previous;
		private int m_Bits;
		private int m_BitCount;

		public LZWFilterStream(FilterStream source) : base(source, 0)
		{
			m_Table = new byte[4096][];
			for (int i = 0; i < 256; i++)
			{
				m_Table[i] = new byte[] { (byte)i };
			}
			m_Bits = 0;
			m_BitCount = 0;
			Reset();
		}

		private void Reset()
		{
			m_NextCode = 258;
			m_CodeLength = 9;
			m_Previous = null;
		}

		private int ReadCode()
		{
			while (m_BitCount < m_CodeLength)
			{
				int c = m_Source.ReadByte();
				if (c < 0)
				{
					return -1;
				}
				m_Bits = ((m_Bits << 8) | c) & 0xFFFFFF;
				m_BitCount += 8;
			}
			m_BitCount -= m_CodeLength;
			return (m_Bits >> m_BitCount) & ((1 << m_CodeLength) - 1);
		}

		/// <summary>
		/// Decodes the next code into m_Out; false at the end of the data or at a code that
		/// cannot be, which ends it.
		/// </summary>
		protected override bool Fill()
		{
			while (!m_Ended)
			{
				int code = ReadCode();
				if (code < 0 || code == EndOfData)
				{
					m_Ended = true;
					break;
				}
				if (code == ClearTable)
				{
					Reset();
					continue;
				}
				byte[] entry;
				if (code < 256 || (code < m_NextCode && code > EndOfData))
				{
					entry = m_Table[code];
				}
				else if (code == m_NextCode && m_Previous != null)
				{
					entry = Append(m_Previous, m_Previous[0]);
				}
				else
				{
					m_Ended = true;
					break;
				}
				if (m_Previous != null && m_NextCode < 4096)
				{
					m_Table[m_NextCode++] = Append(m_Previous, entry[0]);
					if (m_NextCode + 1 >= (1 << m_CodeLength) && m_CodeLength < 12)
					{
						m_CodeLength++;
					}
				}
				m_Previous = entry;
				m_Out = entry;
				m_Count = entry.Length;
				return true;
			}
			return false;
		}

		private static byte[] Append(byte[] a, byte b)
		{
			byte[] r = new byte[a.Length + 1];
			a.CopyTo(r, 0);
			r[a.Length] = b;
			return r;
		}
	}
}
