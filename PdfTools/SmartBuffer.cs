using System;
using System.IO;
using System.Text;

namespace PdfTools
{
	/// <summary>
	/// Random access to the bytes of a PDF file through a window held in memory. Position stays
	/// within 0..Length; reads at Length give -1, except PeekChar, which the parser only calls
	/// where the file must go on, and which throws there instead.
	/// </summary>
	public class SmartBuffer
	{
		private const int WindowSize = 65536;
		private const int Margin = 1024;

		private Stream m_Stream;
		private long m_Length;
		private long m_Position;
		private byte[] m_Window;
		private long m_WindowStart;
		private int m_WindowCount;

		public SmartBuffer(Stream stream)
		{
			m_Stream = stream;
			m_Length = stream.Length;
			m_Position = 0;
			m_Window = new byte[WindowSize];
			m_WindowStart = 0;
			m_WindowCount = 0;
		}

		public long Position
		{
			get { return m_Position; }
			set
			{
				if (value < 0)
				{
					m_Position = 0;
				}
				else if (value > m_Length)
				{
					m_Position = m_Length;
				}
				else
				{
					m_Position = value;
				}
			}
		}

		public long Length
		{
			get { return m_Length; }
		}

		/// <summary>
		/// The byte at p, or -1 outside the file. A window loaded for a backward scan ends just
		/// past p, one for a forward read starts just before it.
		/// </summary>
		private int At(long p, bool backwards)
		{
			if (p < 0 || p >= m_Length)
			{
				return -1;
			}
			if (p < m_WindowStart || p >= m_WindowStart + m_WindowCount)
			{
				long start = backwards ? p - (WindowSize - Margin) : p - Margin;
				if (start < 0)
				{
					start = 0;
				}
				m_Stream.Position = start;
				int n = 0;
				int r;
				while (n < WindowSize && (r = m_Stream.Read(m_Window, n, WindowSize - n)) > 0)
				{
					n += r;
				}
				m_WindowStart = start;
				m_WindowCount = n;
				if (p >= m_WindowStart + m_WindowCount)
				{
					return -1;
				}
			}
			return m_Window[p - m_WindowStart];
		}

		public int PeekByte()
		{
			return At(m_Position, false);
		}

		public int ReadByte()
		{
			int c = At(m_Position, false);
			if (c >= 0)
			{
				m_Position++;
			}
			return c;
		}

		/// <summary>
		/// Reads the byte at p and leaves Position after it.
		/// </summary>
		public int ReadByte(long p)
		{
			Position = p;
			return ReadByte();
		}

		public char PeekChar()
		{
			int c = At(m_Position, false);
			if (c < 0)
			{
				throw new EndOfStreamException("unexpected end of file at " + m_Position);
			}
			return (char)c;
		}

		/// <summary>
		/// Reads up to the end of the line and past its CR, LF or CR LF, which the string leaves
		/// out; count is the number of bytes moved over, the end of line included. At the end of
		/// the file the string is empty.
		/// </summary>
		public string ReadLine(out int count)
		{
			StringBuilder sb = new StringBuilder();
			long start = m_Position;
			int c = At(m_Position, false);
			while (c >= 0 && c != '\r' && c != '\n')
			{
				sb.Append((char)c);
				m_Position++;
				c = At(m_Position, false);
			}
			if (c == '\r')
			{
				m_Position++;
				if (At(m_Position, false) == '\n')
				{
					m_Position++;
				}
			}
			else if (c == '\n')
			{
				m_Position++;
			}
			count = (int)(m_Position - start);
			return sb.ToString();
		}

		/// <summary>
		/// Moves to p and reads the line there.
		/// </summary>
		public string ReadLine(long p)
		{
			int count;
			Position = p;
			return ReadLine(out count);
		}

		/// <summary>
		/// The offset of the first match at or after start, or with backwards of the last match
		/// at or before start; -1 when there is none. Position is left as it was.
		/// </summary>
		public long Find(long start, byte[] pattern, bool backwards)
		{
			int n = pattern.Length;
			if (n == 0)
			{
				return -1;
			}
			long p;
			if (backwards)
			{
				for (p = Math.Min(start, m_Length - n); p >= 0; p--)
				{
					if (Matches(p, pattern, true))
					{
						return p;
					}
				}
			}
			else
			{
				for (p = Math.Max(start, 0); p <= m_Length - n; p++)
				{
					if (Matches(p, pattern, false))
					{
						return p;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Find from the current Position.
		/// </summary>
		public long Find(byte[] pattern, bool backwards)
		{
			return Find(m_Position, pattern, backwards);
		}

		private bool Matches(long p, byte[] pattern, bool backwards)
		{
			for (int i = 0; i < pattern.Length; i++)
			{
				if (At(p + i, backwards) != pattern[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
