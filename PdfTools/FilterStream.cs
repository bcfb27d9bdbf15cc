namespace PdfTools
{
	/// <summary>
	/// The data of a PDF stream, read one byte at a time. Both reads give -1 once the data
	/// has ended.
	/// </summary>
	public abstract class FilterStream
	{
		/// <summary>
		/// The next byte, left in place; -1 at the end.
		/// </summary>
		public abstract int PeekByte();

		/// <summary>
		/// The next byte, moving past it; -1 at the end.
		/// </summary>
		public abstract int ReadByte();
	}

	/// <summary>
	/// A filter's decoded bytes, handed out from m_Out: Fill decodes the next of them from
	/// m_Source into it and sets m_Count, or gives false (setting m_Ended) once the data has ended.
	/// </summary>
	public abstract class DecodeFilterStream : FilterStream
	{
		protected FilterStream m_Source;
		protected byte[] m_Out;
		protected int m_Count;
		protected int m_Index;
		protected bool m_Ended;

		protected DecodeFilterStream(FilterStream source, int size)
		{
			m_Source = source;
			m_Out = new byte[size];
		}

		public override int PeekByte()
		{
			if (m_Index >= m_Count && !Next())
			{
				return -1;
			}
			return m_Out[m_Index];
		}

		public override int ReadByte()
		{
			if (m_Index >= m_Count && !Next())
			{
				return -1;
			}
			return m_Out[m_Index++];
		}

		private bool Next()
		{
			m_Index = 0;
			m_Count = 0;
			return !m_Ended && Fill();
		}

		protected abstract bool Fill();
	}
}
