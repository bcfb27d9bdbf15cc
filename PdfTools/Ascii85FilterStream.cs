namespace PdfTools
{
	/// <summary>
	/// ASCII85Decode: each five characters '!'..'u' give four bytes, 'z' four zero bytes, white
	/// space is passed over and "~>" ends the data. A last group of two to four characters gives
	/// one to three bytes.
	/// </summary>
	public class Ascii85FilterStream : DecodeFilterStream
	{
		public Ascii85FilterStream(FilterStream source) : base(source, 4)
		{
		}

		protected override bool Fill()
		{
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
					m_Out[0] = m_Out[1] = m_Out[2] = m_Out[3] = 0;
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
			m_Out[0] = (byte)(value >> 24);
			m_Out[1] = (byte)(value >> 16);
			m_Out[2] = (byte)(value >> 8);
			m_Out[3] = (byte)value;
			return true;
		}
	}
}
