namespace PdfTools
{
	/// <summary>
	/// The streams of a page's Contents array read as one: made with the extractor placed just
	/// after the array's '[', it opens the first stream at once (which starts the extractor's
	/// streaming), and each time one stream ends it goes back to the array for the next, until
	/// ']'. A line feed stands between two streams, so that a token cannot run from one stream
	/// into the next.
	/// </summary>
	public class PdfContentsStream : FilterStream
	{
		private PdfExtractor m_Extractor;
		private FilterStream m_Current;
		private long m_ArrayPosition;
		private bool m_Separator;

		public PdfContentsStream(PdfExtractor extractor)
		{
			m_Extractor = extractor;
			m_ArrayPosition = extractor.Position;
			m_Current = null;
			m_Separator = false;
			NextStream();
		}

		public override int PeekByte()
		{
			while (m_Current != null)
			{
				if (m_Separator)
				{
					return '\n';
				}
				int c = m_Current.PeekByte();
				if (c >= 0)
				{
					return c;
				}
				NextStream();
			}
			return -1;
		}

		public override int ReadByte()
		{
			while (m_Current != null)
			{
				if (m_Separator)
				{
					m_Separator = false;
					return '\n';
				}
				int c = m_Current.ReadByte();
				if (c >= 0)
				{
					return c;
				}
				NextStream();
			}
			return -1;
		}

		/// <summary>
		/// Opens the next stream of the array that has any data; m_Current is null after the
		/// last.
		/// </summary>
		private void NextStream()
		{
			bool first = m_Current == null;
			do
			{
				m_Extractor.Streaming = false;
				m_Extractor.Position = m_ArrayPosition;
				m_Current = m_Extractor.GetNextStream(out m_ArrayPosition);
			} while (m_Current != null && m_Current.PeekByte() < 0);
			m_Separator = m_Current != null && !first;
			// after the last stream the extractor still reads from this one, to find its end
			m_Extractor.Streaming = true;
		}
	}
}
