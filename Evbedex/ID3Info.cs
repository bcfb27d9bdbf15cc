using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Evbedex
{
	/// <summary>
	/// Reads the ID3 tags of an mp3 file (ID3v2.2, v2.3 and v2.4 at the start of the file, ID3v1
	/// and v1.1 in its last 128 bytes) and writes them to a text file for the indexer, one
	/// tag pair per line as Filter.makeTag builds them, so "artist: name" finds the artist. The
	/// file is UTF-16 with a byte order mark, which the text conversion detects. Where both
	/// versions hold a field, the v2 value is used. A file that cannot be read is logged and no
	/// text file is written.
	/// </summary>
	public class ID3Info
	{
		private ArrayList fields = new ArrayList();		// string[2] { field, value } in tag order

		/// <summary>
		/// Writes the tags of info.sPath to outFile. title is the Title tag, or info.sTitle when
		/// the file has none.
		/// </summary>
		public ID3Info(InfoEntry info, string outFile, out string title)
		{
			title = info.sTitle;

			try
			{
				using (FileStream fs = new FileStream(info.sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					ReadV2(fs);
					ReadV1(fs);
				}
			}
			catch (Exception e)
			{
				Log.Exception(info.sPath + ": " + e.Message);
				return;
			}

			string t = Lookup("Title");
			if (t != null)
				title = t;

			using (StreamWriter sw = new StreamWriter(outFile, false, Encoding.Unicode))
			{
				foreach (string[] f in fields)
					sw.WriteLine(Filter.makeTag(f[0], f[1]));
			}
		}

		string Lookup(string field)
		{
			foreach (string[] f in fields)
			{
				if (f[0] == field)
					return f[1];
			}
			return null;
		}

		/// <summary>
		/// Adds a field. Control characters and runs of white space become one space, and "{%"
		/// is broken up so a value cannot open a tag of its own. Empty values are dropped.
		/// </summary>
		void Add(string field, string value)
		{
			if (value == null)
				return;
			value = Regex.Replace(value, @"[\s\x00-\x1f\x7f]+", " ").Trim();
			value = value.Replace("{%", "{ %");
			if (value.Length == 0)
				return;
			foreach (string[] f in fields)
			{
				if (f[0] == field && f[1] == value)
					return;
			}
			fields.Add(new string[] { field, value });
		}

		// ID3v2 frame ids (v2.3/v2.4 and v2.2) and the field each is indexed under.
		static readonly string[,] frameFields = {
			{ "TIT2", "TT2", "Title" },
			{ "TPE1", "TP1", "Artist" },
			{ "TALB", "TAL", "Album" },
			{ "TYER", "TYE", "Year" },
			{ "TDRC", null, "Year" },
			{ "TCON", "TCO", "Genre" },
			{ "TRCK", "TRK", "Track" },
			{ "TCOM", "TCM", "Composer" },
			{ "TPE2", "TP2", "Band" },
			{ "TPE3", "TP3", "Conductor" },
			{ "TEXT", "TXT", "Lyricist" },
			{ "TIT1", "TT1", "Grouping" },
			{ "TIT3", "TT3", "Subtitle" },
			{ "TPUB", "TPB", "Publisher" },
			{ "COMM", "COM", "Comment" },
			{ "USLT", "ULT", "Lyrics" }
		};

		void ReadV2(FileStream fs)
		{
			byte[] head = new byte[10];
			fs.Seek(0, SeekOrigin.Begin);
			if (ReadFully(fs, head, 10) < 10)
				return;
			if (head[0] != 'I' || head[1] != 'D' || head[2] != '3')
				return;

			int major = head[3];
			int flags = head[5];
			if (major < 2 || major > 4 || head[4] == 0xFF
				|| (head[6] | head[7] | head[8] | head[9]) >= 0x80)
				return;
			// A v2.2 tag with the compression flag has no defined compression: nothing to read.
			if (major == 2 && (flags & 0x40) != 0)
				return;

			long size = SyncSafe(head, 6);
			if (size > fs.Length - 10)
				size = fs.Length - 10;
			byte[] tag = new byte[size];
			int len = ReadFully(fs, tag, (int)size);

			// Before v2.4 the unsynchronisation flag covers the whole tag.
			if (major < 4 && (flags & 0x80) != 0)
			{
				tag = Resync(tag, 0, len);
				len = tag.Length;
			}

			int pos = 0;
			if ((flags & 0x40) != 0 && len >= 4)
			{
				if (major == 3)
					pos = 4 + (int)BigEndian(tag, 0, 4);	// the size leaves out its own 4 bytes
				else
					pos = (int)SyncSafe(tag, 0);
			}

			int idLen = (major == 2) ? 3 : 4;
			int headLen = (major == 2) ? 6 : 10;

			while (pos >= 0 && pos + headLen <= len)
			{
				string id = Encoding.ASCII.GetString(tag, pos, idLen);
				if (!Regex.IsMatch(id, "^[A-Z0-9]+$"))
					break;		// padding

				long fsize;
				int fflags = 0;
				if (major == 2)
					fsize = BigEndian(tag, pos + 3, 3);
				else if (major == 3)
					fsize = BigEndian(tag, pos + 4, 4);
				else
				{
					// Some writers put plain sizes in v2.4 frames: take the plain size when the
					// sync-safe one cannot be right and the plain one leads to the next frame.
					fsize = SyncSafe(tag, pos + 4);
					long plain = BigEndian(tag, pos + 4, 4);
					if (plain != fsize
						&& (((tag[pos + 4] | tag[pos + 5] | tag[pos + 6] | tag[pos + 7]) & 0x80) != 0
							|| (!FrameStartsAt(tag, len, pos + 10 + fsize)
								&& FrameStartsAt(tag, len, pos + 10 + plain))))
						fsize = plain;
				}
				if (major > 2)
					fflags = (tag[pos + 8] << 8) | tag[pos + 9];

				pos += headLen;
				if (fsize <= 0 || pos + fsize > len)
					break;

				int start = pos;
				int count = (int)fsize;
				pos += count;

				bool unsync = false;
				if (major == 3)
				{
					if ((fflags & 0x00C0) != 0)		// compressed or encrypted
						continue;
					if ((fflags & 0x0020) != 0)		// group id
					{
						start++;
						count--;
					}
				}
				else if (major == 4)
				{
					if ((fflags & 0x000C) != 0)		// compressed or encrypted
						continue;
					if ((fflags & 0x0040) != 0)		// group id
					{
						start++;
						count--;
					}
					if ((fflags & 0x0001) != 0)		// data length indicator
					{
						start += 4;
						count -= 4;
					}
					unsync = (fflags & 0x0002) != 0 || (flags & 0x80) != 0;
				}
				if (count <= 0)
					continue;

				byte[] data;
				if (unsync)
					data = Resync(tag, start, count);
				else
				{
					data = new byte[count];
					Array.Copy(tag, start, data, 0, count);
				}

				AddFrame(id, data);
			}
		}

		static bool FrameStartsAt(byte[] tag, int len, long pos)
		{
			if (pos == len)
				return true;
			if (pos < 0 || pos + 4 > len)
				return false;
			// Padding after the last frame counts as a good place to end.
			if (tag[pos] == 0)
				return true;
			return Regex.IsMatch(Encoding.ASCII.GetString(tag, (int)pos, 4), "^[A-Z0-9]{4}$");
		}

		void AddFrame(string id, byte[] data)
		{
			string field = null;
			for (int i = 0; i < frameFields.GetLength(0); i++)
			{
				if (id == frameFields[i, 0] || id == frameFields[i, 1])
				{
					field = frameFields[i, 2];
					break;
				}
			}
			if (field == null)
				return;

			int enc = data[0];
			string[] parts;

			if (field == "Comment" || field == "Lyrics")
			{
				// encoding, language (3 bytes), short description, text
				if (data.Length < 5)
					return;
				parts = Strings(data, 4, enc);
				if (parts.Length < 2)
					return;
				// iTunes keeps player data (volume, gapless, ...) in comments named iTun...:
				// numbers, not words.
				if (parts[0].StartsWith("iTun"))
					return;
				Add(field, String.Join(" ", parts, 1, parts.Length - 1));
				return;
			}

			parts = Strings(data, 1, enc);
			ArrayList values = new ArrayList();
			foreach (string p in parts)
			{
				string v = (field == "Genre") ? GenreText(p) : p;
				if (v.Trim().Length > 0)
					values.Add(v);
			}
			if (values.Count > 0)
				Add(field, String.Join(" / ", (string[])values.ToArray(typeof(string))));
		}

		/// <summary>
		/// Splits the text of a frame from offset on into its null-separated strings, decoded as
		/// the encoding byte says: 0 ISO-8859-1, 1 UTF-16 with byte order mark, 2 UTF-16BE,
		/// 3 UTF-8. A last string without terminator is kept.
		/// </summary>
		static string[] Strings(byte[] data, int offset, int enc)
		{
			ArrayList list = new ArrayList();
			bool wide = (enc == 1 || enc == 2);
			int step = wide ? 2 : 1;
			int start = offset;
			int i = offset;

			while (i < data.Length)
			{
				bool end = wide ? (i + 1 < data.Length && data[i] == 0 && data[i + 1] == 0) : data[i] == 0;
				if (end || i + step >= data.Length)
				{
					int stop = end ? i : data.Length;
					list.Add(Decode(data, start, stop - start, enc));
					start = i + step;
				}
				i += step;
			}
			// A terminator at the very end leaves an empty string that is not a value.
			if (list.Count > 1 && ((string)list[list.Count - 1]).Length == 0)
				list.RemoveAt(list.Count - 1);
			return (string[])list.ToArray(typeof(string));
		}

		static string Decode(byte[] data, int start, int count, int enc)
		{
			if (count <= 0)
				return "";
			switch (enc)
			{
				case 1:
					if (count >= 2 && data[start] == 0xFE && data[start + 1] == 0xFF)
						return Encoding.BigEndianUnicode.GetString(data, start + 2, (count - 2) & ~1);
					if (count >= 2 && data[start] == 0xFF && data[start + 1] == 0xFE)
						return Encoding.Unicode.GetString(data, start + 2, (count - 2) & ~1);
					return Encoding.Unicode.GetString(data, start, count & ~1);
				case 2:
					return Encoding.BigEndianUnicode.GetString(data, start, count & ~1);
				case 3:
					return Encoding.UTF8.GetString(data, start, count);
				default:
					return Latin1(data, start, count);
			}
		}

		static string Latin1(byte[] data, int start, int count)
		{
			StringBuilder sb = new StringBuilder(count);
			for (int i = start; i < start + count; i++)
				sb.Append((char)data[i]);
			return sb.ToString();
		}

		/// <summary>
		/// A genre in v2 is free text, a v1 genre number ("17" in v2.4) or references in
		/// brackets, "(17)", "(RX)", "(CR)", which may be followed by a refinement in words:
		/// "(17)Rock" gives "Rock", "(17)" alone gives the name of genre 17.
		/// </summary>
		static string GenreText(string s)
		{
			s = s.Trim();
			if (Regex.IsMatch(s, @"^\d+$"))
				return GenreName(int.Parse(s));

			Match m = Regex.Match(s, @"^((?:\((?:\d+|RX|CR)\))*)(.*)$");
			string refinement = m.Groups[2].Value.Replace("((", "(").Trim();
			if (refinement.Length > 0 || m.Groups[1].Length == 0)
				return refinement;

			ArrayList names = new ArrayList();
			foreach (Match r in Regex.Matches(m.Groups[1].Value, @"\((\d+|RX|CR)\)"))
			{
				string v = r.Groups[1].Value;
				if (v == "RX")
					names.Add("Remix");
				else if (v == "CR")
					names.Add("Cover");
				else
					names.Add(GenreName(int.Parse(v)));
			}
			return String.Join(" / ", (string[])names.ToArray(typeof(string)));
		}

		static string GenreName(int n)
		{
			if (n >= 0 && n < genres.Length)
				return genres[n];
			return "";
		}

		void ReadV1(FileStream fs)
		{
			if (fs.Length < 128)
				return;
			byte[] tag = new byte[128];
			fs.Seek(-128, SeekOrigin.End);
			if (ReadFully(fs, tag, 128) < 128)
				return;
			if (tag[0] != 'T' || tag[1] != 'A' || tag[2] != 'G')
				return;

			AddV1("Title", V1String(tag, 3, 30));
			AddV1("Artist", V1String(tag, 33, 30));
			AddV1("Album", V1String(tag, 63, 30));
			AddV1("Year", V1String(tag, 93, 4));
			// v1.1: a zero in the 29th comment byte and a track number in the 30th
			if (tag[125] == 0 && tag[126] != 0)
			{
				AddV1("Comment", V1String(tag, 97, 28));
				AddV1("Track", tag[126].ToString());
			}
			else
				AddV1("Comment", V1String(tag, 97, 30));
			AddV1("Genre", GenreName(tag[127]));
		}

		void AddV1(string field, string value)
		{
			if (Lookup(field) == null)
				Add(field, value);
		}

		static string V1String(byte[] tag, int start, int count)
		{
			int len = 0;
			while (len < count && tag[start + len] != 0)
				len++;
			return Latin1(tag, start, len).Trim();
		}

		/// <summary>
		/// Undoes unsynchronisation: every 0xFF 0x00 pair loses its 0x00.
		/// </summary>
		static byte[] Resync(byte[] data, int start, int count)
		{
			MemoryStream ms = new MemoryStream(count);
			for (int i = start; i < start + count; i++)
			{
				ms.WriteByte(data[i]);
				if (data[i] == 0xFF && i + 1 < start + count && data[i + 1] == 0)
					i++;
			}
			return ms.ToArray();
		}

		static long SyncSafe(byte[] b, int pos)
		{
			return ((long)(b[pos] & 0x7F) << 21) | ((long)(b[pos + 1] & 0x7F) << 14)
				| ((long)(b[pos + 2] & 0x7F) << 7) | (long)(b[pos + 3] & 0x7F);
		}

		static long BigEndian(byte[] b, int pos, int count)
		{
			long v = 0;
			for (int i = 0; i < count; i++)
				v = (v << 8) | b[pos + i];
			return v;
		}

		static int ReadFully(Stream s, byte[] buffer, int count)
		{
			int total = 0;
			int n;
			while (total < count && (n = s.Read(buffer, total, count - total)) > 0)
				total += n;
			return total;
		}

		// The ID3v1 genre numbers, with the Winamp additions from 80 on.
		static readonly string[] genres = {
			"Blues", "Classic Rock", "Country", "Dance", "Disco", "Funk", "Grunge", "Hip-Hop",
			"Jazz", "Metal", "New Age", "Oldies", "Other", "Pop", "R&B", "Rap",
			"Reggae", "Rock", "Techno", "Industrial", "Alternative", "Ska", "Death Metal", "Pranks",
			"Soundtrack", "Euro-Techno", "Ambient", "Trip-Hop", "Vocal", "Jazz+Funk", "Fusion", "Trance",
			"Classical", "Instrumental", "Acid", "House", "Game", "Sound Clip", "Gospel", "Noise",
			"Alternative Rock", "Bass", "Soul", "Punk", "Space", "Meditative", "Instrumental Pop", "Instrumental Rock",
			"Ethnic", "Gothic", "Darkwave", "Techno-Industrial", "Electronic", "Pop-Folk", "Eurodance", "Dream",
			"Southern Rock", "Comedy", "Cult", "Gangsta", "Top 40", "Christian Rap", "Pop/Funk", "Jungle",
			"Native American", "Cabaret", "New Wave", "Psychedelic", "Rave", "Showtunes", "Trailer", "Lo-Fi",
			"Tribal", "Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock",
			"Folk", "Folk-Rock", "National Folk", "Swing", "Fast Fusion", "Bebop", "Latin", "Revival",
			"Celtic", "Bluegrass", "Avantgarde", "Gothic Rock", "Progressive Rock", "Psychedelic Rock", "Symphonic Rock", "Slow Rock",
			"Big Band", "Chorus", "Easy Listening", "Acoustic", "Humour", "Speech", "Chanson", "Opera",
			"Chamber Music", "Sonata", "Symphony", "Booty Bass", "Primus", "Porn Groove", "Satire", "Slow Jam",
			"Club", "Tango", "Samba", "Folklore", "Ballad", "Power Ballad", "Rhythmic Soul", "Freestyle",
			"Duet", "Punk Rock", "Drum Solo", "A Cappella", "Euro-House", "Dance Hall", "Goa", "Drum & Bass",
			"Club-House", "Hardcore", "Terror", "Indie", "BritPop", "Afro-Punk", "Polsk Punk", "Beat",
			"Christian Gangsta Rap", "Heavy Metal", "Black Metal", "Crossover", "Contemporary Christian", "Christian Rock", "Merengue", "Salsa",
			"Thrash Metal", "Anime", "JPop", "Synthpop"
		};
	}
}
