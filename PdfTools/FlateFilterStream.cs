using System;
using System.IO;
using System.IO.Compression;

namespace PdfTools
{
	/// <summary>
	/// FlateDecode: zlib data, inflated by DeflateStream once the two byte zlib header is passed
	/// (data that lacks the header is taken as raw deflate). Damaged data ends the stream where
	/// inflating fails, so the text before it is kept.
	/// </summary>
	public class FlateFilterStream : DecodeFilterStream
	{
		private DeflateStream m_Inflater;

		public FlateFilterStream(FilterStream source) : base(source, 4096)
		{
		}

		protected override bool Fill()
		{
			try
			{
				if (m_Inflater == null)
				{
					m_Inflater = new DeflateStream(new SourceReader(m_Source, ReadHeader()), CompressionMode.Decompress);
				}
				m_Count = m_Inflater.Read(m_Out, 0, m_Out.Length);
			}
			catch (Exception)
			{
				m_Count = 0;
			}
			if (m_Count <= 0)
			{
				m_Count = 0;
				m_Ended = true;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads past the zlib header (and a preset dictionary id, if flagged); gives back the
		/// bytes read when they are no zlib header, as the start of raw deflate data.
		/// </summary>
		private byte[] ReadHeader()
		{
			int cmf = m_Source.ReadByte();
			if (cmf < 0)
			{
				return new byte[0];
			}
			int flg = m_Source.ReadByte();
			if (flg < 0)
			{
				return new byte[] { (byte)cmf };
			}
			if ((cmf & 0x0F) == 8 && ((cmf << 8) | flg) % 31 == 0)
			{
				if ((flg & 0x20) != 0)
				{
					for (int i = 0; i < 4; i++)
					{
						m_Source.ReadByte();
					}
				}
				return new byte[0];
			}
			return new byte[] { (byte)cmf, (byte)flg };
		}

		/// <summary>
		/// The source filter as a read-only Stream for DeflateStream, after some bytes given
		/// back.
		/// </summary>
		private class SourceReader : Stream
		{
			private FilterStream m_Source;
			private byte[] m_Prefix;
			private int m_PrefixIndex;

			public SourceReader(FilterStream source, byte[] prefix)
			{
				m_Source = source;
				m_Prefix = prefix;
				m_PrefixIndex = 0;
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int n = 0;
				while (n < count && m_PrefixIndex < m_Prefix.Length)
				{
					buffer[offset + n++] = m_Prefix[m_PrefixIndex++];
				}
				while (n < count)
				{
					int c = m_Source.ReadByte();
					if (c < 0)
					{
						break;
					}
					buffer[offset + n++] = (byte)c;
				}
				return n;
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}
}
