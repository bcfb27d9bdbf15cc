using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using System.Security.Permissions;

namespace ICSharpCode.SharpZipLib.BZip2 {
	/// <summary>
	/// Compression and decompression of BZip2 streams
	/// </summary>
	sealed public class BZip2
	{
		/// <summary>
		/// Decompress the <paramref name="instream">input</paramref> writing
		/// uncompressed data to the <paramref name="outstream">output stream</paramref>
		/// </summary>
		/// <param name="instream">The readable stream containing data to decompress.</param>
		/// <param name="outstream">The output stream to receive the decompressed data.</param>
		public static void Decompress(Stream instream, Stream outstream)
		{
			// Neither stream is closed here. The caller keeps ownership, and only outstream is
			// flushed.
			BZip2InputStream bzipInput = new BZip2InputStream(instream);

			 int byteRead = bzipInput.ReadByte();
			 while (byteRead != -1) {
				 outstream.WriteByte((byte)byteRead);
				 byteRead = bzipInput.ReadByte();
			 }
			 outstream.Flush();
			  
		}

		/// <summary>
		/// Compress the <paramref name="instream">input stream</paramref> sending
		/// result data to <paramref name="outstream">output stream</paramref>
		/// </summary>
		/// <param name="instream">The readable stream to compress.</param>
		/// <param name="outstream">The output stream to receive the compressed data.</param>
		/// <param name="blockSize">The block size to use for compression.</param>
		public static void Compress(Stream instream, Stream outstream, int blockSize)
		{
			int byteRead = instream.ReadByte();
			// The compressor is always created and closed, so empty input still gives a complete
			// BZip2 stream.
			BZip2OutputStream bzipOutput = new BZip2OutputStream(outstream, blockSize);
			while (byteRead != -1) {
				bzipOutput.WriteByte((byte) byteRead);
				byteRead = instream.ReadByte();
			}

			// Unlike Decompress, this closes both streams. Closing bzipOutput writes the final
			// block and end-of-stream marker, so outstream is incomplete until then.
			instream.Close();
			bzipOutput.Close();
		}
	}
}
