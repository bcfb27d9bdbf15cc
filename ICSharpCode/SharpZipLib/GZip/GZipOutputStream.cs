using System;
using System.IO;

using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ICSharpCode.SharpZipLib.GZip {

	/// <summary>
	/// This filter stream is used to compress a stream into a "GZIP" stream.
	/// The "GZIP" format is described in RFC 1952.
	/// </summary>
	/// <example>This sample shows how to gzip a file
	/// <code>
	/// using System;
	/// using System.IO;
	/// 
	/// using ICSharpCode.SharpZipLib.GZip;
	/// 
	/// class MainClass
	/// {
	/// 	public static void Main(string[] args)
	/// 	{
	/// 		Stream s = new GZipOutputStream(File.Create(args[0] + ".gz")); 
	/// 		FileStream fs = File.OpenRead(args[0]);
	/// 		int size = (int)fs.Length; 
	/// 		byte[] writeData = new byte[size]; 
	/// 		fs.Read(writeData, 0, size);
	/// 
	/// 		s.Write(writeData, 0, size);
	/// 		s.Close();
	/// 	}
	/// }
	/// </code>
	/// </example>
	public class GZipOutputStream : DeflaterOutputStream {
		/// <summary>
		/// CRC-32 value for uncompressed data
		/// </summary>
		protected Crc32 crc = new Crc32();
		/// <summary>
		/// Creates a GzipOutputStream with the default buffer size
		/// </summary>
		/// <param name="baseOutputStream">
		/// The stream to write the compressed data to
		/// </param>
		public GZipOutputStream(Stream baseOutputStream) : this(baseOutputStream, 4096)
		{
		}
		
		/// <summary>
		/// Creates a GZipOutputStream with the specified buffer size
		/// </summary>
		/// <param name="baseOutputStream">
		/// The stream to write the compressed data to
		/// </param>
		/// <param name="size">
		/// Size of the buffer to use
		/// </param>
		public GZipOutputStream(Stream baseOutputStream, int size) : base(baseOutputStream, new Deflater(Deflater.DEFAULT_COMPRESSION, true), size)
		{
			WriteHeader();
		}
		
		/// <summary>
		/// Write given header to the current gzip output stream.
		/// </summary>
		private void WriteHeader()
		{
			// The gzip header stores modification time as 32-bit seconds since 1970 (UTC).
			int mod_time = (int)((DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000); // ticks to s
	
			// This is the fixed 10-byte gzip header: magic, method, flags, mtime, XFL and OS. OS
			// 255 means "unknown".
			byte[] gz_header = {
                    // magic number

					GZipConstants.ID1, GZipConstants.ID2,
		
                    // compression method

					(byte)Deflater.DEFLATED,

                    // byte containing flags

					0,

                    // modification time

					(byte)mod_time, (byte)(mod_time >> 8),
					(byte)(mod_time >> 16), (byte)(mod_time >> 24),
		
                    // byte containing XFL

					0,

                    // operating system

					(byte)255
			};

            // write header

			baseOutputStream_.Write(gz_header, 0, gz_header.Length);
		}
		
		/// <summary>
		/// Writes the given buffer to the GZip output stream.
		/// </summary>
		/// <param name="buf">
		/// The buffer to write to the stream.
		/// </param>
		/// <param name="off">
		/// Offset in buffer to begin writing from.
		/// </param>
		/// <param name="len">
		/// Number of bytes to write.
		/// </param>
		public override void Write(byte[] buf, int off, int len) {
			// The CRC is computed over the uncompressed input, before deflation, as the footer
			// requires.
			crc.Update(new ArraySegment<byte>(buf, off, len));
			base.Write(buf, off, len);
		}
		
		/// <summary>
		/// Flushes the GZip stream, forcing a call to finish and then closing
        /// the underlying base stream
		/// </summary>
		public override void Close() 
        {
			// Finish must run before the base stream closes so that the footer gets written.
			Finish();
			baseOutputStream_.Close();
		}
		
        /// <summary>
        /// Sets the compression level: (0-9) with (0) being no compression,
        /// (9) being full compression.
        /// </summary>
        /// <param name="level">The compression level.</param>
		public void SetLevel(int level) 
        {
			// Only the lower bound is checked here; levels above the maximum are left to the
			// deflater.
			if (level < Deflater.NO_COMPRESSION)
				throw new ArgumentOutOfRangeException("level");

			deflater_.SetLevel(level);
		}

        /// <summary>
        /// Gets the current compression level.
        /// </summary>
        /// <returns>The compression level.</returns>
        public int GetLevel()
        {
            return deflater_.GetLevel();
        }

		/// <summary>
		/// Finish writing the compressed data and the GZip footer to the base stream
		/// </summary>
		public override void Finish()
		{
			base.Finish();
			// ISIZE is the input length modulo 2^32, written little-endian like the CRC.
			int totalin = (int)deflater_.TotalIn;
			int crcval = (int)(crc.Value & 0xffffffff);
	
            // write footer for last gzip output

			byte[] gz_footer;
			gz_footer = new byte[] {
					(byte)crcval, (byte)(crcval >> 8),
					(byte)(crcval >> 16), (byte)(crcval >> 24),
					(byte)totalin, (byte)(totalin >> 8),
					(byte)(totalin >> 16), (byte)(totalin >> 24)};
			baseOutputStream_.Write(gz_footer, 0, gz_footer.Length);
		}
	}
}
