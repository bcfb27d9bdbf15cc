namespace PdfTools
{
	/// <summary>
	/// The raw bytes of a stream: Length bytes of the file from where the buffer stood when the
	/// stream was made. The buffer is moved back to this stream's place on each read, since the
	/// parser moves it between reads when it goes from one stream of a Contents array to the next.
	/// </summary>
	public class UnfilteredStream : FilterStream
	{
		private SmartBuffer m_Buffer;
		private long m_Start;
		private long m_Length;
		private long m_Offset;

		public UnfilteredStream(SmartBuffer buffer, int length)
		{
			m_Buffer = buffer;
			m_Start = buffer.Position;
			m_Length = length;
			m_Offset = 0;
		}

		public override int PeekByte()
		{
			if (m_Offset >= m_Length)
			{
				return -1;
			}
			m_Buffer.Position = m_Start + m_Offset;
			return m_Buffer.PeekByte();
		}

		public override int ReadByte()
		{
			if (m_Offset >= m_Length)
			{
				return -1;
			}
			m_Buffer.Position = m_Start + m_Offset;
			int c = m_Buffer.ReadByte();
			if (c >= 0)
			{
				m_Offset++;
			}
			return c;
		}
	}
}
