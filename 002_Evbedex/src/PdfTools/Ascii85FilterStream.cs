namespace PdfTools
{
	/// <summary>
	/// ASCII85Decode: each five characters '!'..'u' give four bytes, 'z' four zero bytes, white
	/// space is passed over and "~>" ends the data. A last group of two to four characters gives
	/// one to three bytes.
	/// </summary>
	public class Ascii85FilterStream : FilterStream
	{
		private FilterStream m_Source;
		private byte[] m_Group;
		private int m_Count;
		private int m_Index;
		private bool m_Ended;

		public Ascii85FilterStream(FilterStream source)
		{
			m_Source = source;
			m_Group = new byte[4];
			m_Count = 0;
			m_Index = 0;
			m_Ended = false;
		}

		public override int PeekByte()
		{
			if (m_Index >= m_Count && !Fill())
			{
				return -1;
			}
			return m_Group[m_Index];
		}

		public override int ReadByte()
		{
			if (m_Index >= m_Count && !Fill())
			{
				return -1;
			}
			return m_Group[m_Index++];
		}

		private bool Fill()
		{
			m_Index = 0;
			m_Count = 0;
			if (m_Ended)
			{
				return false;
			}
			long value = 0;
			int n = 0;
			while (n < 5)
			{
				int c = m_Source.ReadByte();
				if (c < 0 || c == '~')
				{
					m_Ended = true;
					break;
				}
				if (c == 'z' && n == 0)
				{
					m_Group[0] = m_Group[1] = m_Group[2] = m_Group[3] = 0;
					m_Count = 4;
					return true;
				}
				if (c < '!' || c > 'u')
				{
					continue;
				}
				value = value * 85 + (c - '!');
				n++;
			}
			if (n < 2)
			{
				m_Ended = true;
				return false;
			}
			m_Count = n - 1;
			for (; n < 5; n++)
			{
				value = value * 85 + 84;
			}
			m_Group[0] = (byte)(value >> 24);
			m_Group[1] = (byte)(value >> 16);
			m_Group[2] = (byte)(value >> 8);
			m_Group[3] = (byte)value;
			return true;
		}
	}
}
