/*
 * Extracts plain text from a WordPerfect file, and the constructor does all the work. It reads a
 * 512-byte header, checks a fixed signature, the offsets and two header fields, seeks to docOffset
 * and runs Filter. Any failed check jumps to Close, which leaves the output file empty. Filter
 * loads the document region into buff and walks it one code at a time. It copies printable ASCII,
 * maps some codes to spaces, hyphens, newlines or tabs, and skips multi-byte codes by their sizes.
 * GetWPLong and GetWPInt read little-endian values from that same buffer.
 */
using System;
using System.IO;
using System.Text;

namespace Evbedex {
	/// <summary>
	/// Writes the text of a WordPerfect document to a UTF-8 text file for the indexer.
	/// </summary>
	public class WordPerfectFilter {
		private int buffPos;
		private int buffSize;
		private byte [] buff;
		private int fileSize;
		private int docOffset;
		private FileStream inStream;
		private StreamWriter outStream;

		/// <summary>
		/// The output file is created or overwritten even when the input is rejected; truncated
		/// becomes true only when Filter hits the index limit.
		/// </summary>
		public WordPerfectFilter (string inFile, string outFile, out bool truncated) {
			inStream = new FileStream (inFile, FileMode.Open, FileAccess.Read);
			outStream = new StreamWriter (outFile, false, Encoding.UTF8);

			buff = new byte [512];
			buffSize = 512;

			truncated = false;

			if (inStream.Length < 512)
				goto exit;

			inStream.Read (buff, 0, 512);
			// A value with its top bit set comes back negative and is rejected by the check below.
			docOffset = GetWPLong (4);

			if (GetWPLong (0) != 0x435057FF || docOffset < 0)
				goto exit;

			if (GetWPInt (12) != 0)
				goto exit;

			fileSize = GetWPLong (20);
			// Keeping docOffset within both the header's size and the real length keeps the read
			// length in Filter from going negative.
			if (docOffset > fileSize || docOffset > inStream.Length)
				goto exit;

			if (buff [10] != 2)
				goto exit;

			inStream.Seek (docOffset, SeekOrigin.Begin);

			Filter (out truncated);

		exit:
			Close ();

			return;
		}
		/*******************************************************************
				name: Filter
				synop: Writes data out from input buffer, skipping/
					converting codes, until end of document.
				return: -
		*******************************************************************/
		private void Filter (out bool truncated) {
			byte WPc;
			int WPsize;
			bool suppress=false;
			long byteCount = 0;
		
			buffPos = 0;
			// Example: a header fileSize of 10000, a stream of 8000 and a docOffset of 600 give
			// 7400 bytes. buffSize takes the count actually read.
			int docSize = (int)Math.Min ((long)fileSize - docOffset, inStream.Length - docOffset);
			buff = new byte[docSize];
			buffSize = inStream.Read (buff, 0, docSize);

			truncated = false;

			while (buffPos < buffSize) {
				WPc = buff [buffPos];

				if (WPc <= ' ')
					buffPos++;
				else if (WPc >= '!' && WPc <= '}') {
					if (!suppress)
						outStream.Write ((char)WPc);
					buffPos++;
					byteCount++;

					// Suppressed characters still count toward the limit.
					if (UserPrefs.user.IndexFilterLimitOn && byteCount > UserPrefs.user.IndexFilterLimit) {
						truncated = true;
						break;
					}
				}
				else if (WPc >= 128 && WPc <= 207) {
					if (!suppress) {
						switch (WPc) {
							case 128:
								outStream.Write (' ');
								break;
							case 129:
								outStream.Write (' ');
								break;
							case 132:
								outStream.Write ('-');
								break;
							case 137:
								outStream.Write ('\n');
								break;
							case 130:		//hard sp (open/close)
							case 131:
								break;
						}
						// Codes 180 to 207 each write a newline.
						if (WPc >= 180)	//tabs
							outStream.Write ('\n');
					}

					buffPos++;
				}
				else if (WPc >= 208 && WPc <= 239) {
					// Variable-length codes store their total length two bytes in. A zero or
					// negative length, including -1 from a read past the buffer, could never move
					// buffPos forward, so it ends filtering.
					if ((WPsize = GetWPInt (buffPos + 2)) <= 0)
						break;

					if (WPc == 208 && buff [buffPos + 1] <= 28) {		//styles
						if (!suppress)
							outStream.Write ('\n');
					}
					else if (WPc == 224 && !suppress)		//physical tab
						outStream.Write ('\t');

					buffPos += WPsize;
				}
				else if (WPc >= 240){
					// This guarantees that buff[buffPos + 1] exists for the 241 test below.
					if (buffPos + 2 > buffSize)
						break;

					// Subcode 0 starts suppression and subcode 1 ends it. The text between them is
					// stepped over and counted, but not written.
					if (WPc == 241) {
						if (buff [buffPos + 1] == 0 && !suppress)			//header/footer/watermark
							suppress = true;
						else if (buff [buffPos + 1] == 1) {
							if (suppress)
								suppress = false;
						}
					}

					// The only byte value here with no listed size is 255, and because its length
					// is unknown filtering ends.
					switch (WPc) {
						//fixed sized:
						case 240:
							buffPos += 4;
							break;
						case 241:
							buffPos += 5;
							break;
						case 242:
							buffPos += 3;
							break;
						case 243:
							buffPos += 3;
							break;
						case 244:
							buffPos += 3;
							break;
						case 245:
							buffPos += 3;
							break;
						case 246:
							buffPos += 4;
							break;
						case 247:
							buffPos += 4;
							break;
						case 248:
							buffPos += 4;
							break;
						case 249:
							buffPos += 5;
							break;
						case 250:
							buffPos += 5;
							break;
						case 251:
							buffPos += 6;
							break;
						case 252:
							buffPos += 6;
							break;
						case 253:
							buffPos += 8;
							break;
						case 254:
							buffPos += 8;
							break;

						//unknown size:
						default:
							goto exit;
					}
				}
				else
					buffPos++;
			}
		exit:;
		}
		/*******************************************************************
				name: Close
				synop: Close the streams.
				return: -
		*******************************************************************/
		private void Close () {
			inStream.Close ();
			outStream.Close();
		}
		/*******************************************************************
				name: GetWPLong
				synop: Read a 32 bit value from the inputbuffer.
				return: 32 bit value.
		*******************************************************************/
		private int GetWPLong (int loc) {
			int lo;

			// For example, loc 509 with a buffSize of 512 gives 512 >= 512, so it returns -1.
			// Bytes 01 02 03 04 read as 0x04030201.
			if (loc < 0 || loc + 3 >= buffSize)
				return -1;

			lo  = buff [loc];
			lo |= buff [loc + 1] << 8;
			lo |= buff [loc + 2] << 16;
			lo |= buff [loc + 3] << 24;

			return lo;
		}
		/*******************************************************************
				name: GetWPInt
				synop: Read a 16 bit value from the inputbuffer.
				return: 16 bit value.
		*******************************************************************/
		private short GetWPInt (int loc) {
			int lo;

			// The cast to short makes values of 0x8000 and above negative, which the caller treats
			// like an out-of-range -1.
			if (loc < 0 || loc + 1 >= buffSize)
				return -1;

			lo  = buff [loc];
			lo |= buff [loc + 1] << 8;

			return (short)lo;
		}
	}
}
