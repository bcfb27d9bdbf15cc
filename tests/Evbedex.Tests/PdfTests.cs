/*
 * Builds small PDFs as strings, writes them to a temporary file and runs PdfExtractor.ExtractPdf
 * into a new Efs store, then reads back the text and the title. Pdf lays out numbered objects with
 * exact offsets for the cross reference table, Stream and Zlib make content streams, and TwoPages
 * is the shared two-page document. Extract also covers the error path, where the indexer's writer
 * is handed to the test. The filter tests feed bytes to the decoders directly through Raw, and Lzw
 * encodes a long text to test the LZW decoder on wider codes. Every string is Latin-1, so each
 * character is one byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using PdfTools;
using Xunit;

namespace Evbedex.Tests
{
	/// <summary>
	/// Indexing of .pdf files: PdfExtractor.ExtractPdf as the indexer calls it (Filter.CreateTxt2File), and
	/// the stream filters, cross reference and font rules it rests on. The PDFs are written here.
	/// </summary>
	public class PdfTests
	{
		/// <summary>
		/// Code page 28591 is ISO-8859-1: every character below 256 becomes the byte of the same
		/// value, so binary data survives the strings and character counts are byte offsets.
		/// </summary>
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		/// <summary>
		/// Every test reuses this folder and the same test.pdf and test.efs names.
		/// </summary>
		static readonly string Dir = Path.Combine(Path.GetTempPath(), "evbedex-pdftests");

		/// <summary>A PDF of the given objects (numbered from 1), its cross reference table and trailer.</summary>
		static string Pdf(string trailer, params string[] objects)
		{
			StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
			// A single subsection from object 0, whose first entry is the free-list head with
			// generation 65535; each entry is 20 bytes.
			StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
			for (int i = 0; i < objects.Length; i++)
			{
				// The offset is taken before the object is appended, so it points at "N 0 obj";
				// object 1 sits at 9, just after "%PDF-1.4\n".
				xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
				pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
			}
			// The cross reference table follows the body directly, so startxref is pdf.Length, the
			// offset of "xref"; Size counts object 0 as well.
			return pdf + xref.ToString() + "trailer\n<</Size " + (objects.Length + 1) + " " + trailer + ">>\nstartxref\n" + pdf.Length + "\n%%EOF\n";
		}

		static string Stream(string filter, string data)
		{
			// Length is a character count, equal to the byte count under Latin-1; filter is an
			// empty string for an unfiltered stream.
			return "<</Length " + data.Length + filter + ">>\nstream\n" + data + "\nendstream";
		}

		static string Zlib(string text)
		{
			MemoryStream m = new MemoryStream();
			// DeflateStream writes raw deflate data, so the two-byte zlib header is written ahead
			// of it by hand.
			m.WriteByte(0x78);
			m.WriteByte(0x9C);
			// leaveOpen keeps m usable after d is disposed, and disposing d flushes the last
			// deflate block.
			using (DeflateStream d = new DeflateStream(m, CompressionMode.Compress, true))
			{
				byte[] b = Latin1.GetBytes(text);
				d.Write(b, 0, b.Length);
			}
			return Latin1.GetString(m.ToArray()) + "\0\0\0\0";
		}

		/// <summary>
		/// Without afterError any exception from ExtractPdf fails the test; with it, the handler
		/// gets the still-open writer and Extract returns null. title is set to null first so it is
		/// assigned even on that path.
		/// </summary>
		static string Extract(string pdf, out string title, Action<EfsStreamWriter> afterError = null)
		{
			Directory.CreateDirectory(Dir);
			// A UserPrefs.user already set by another test is kept; one over a file in Dir is made
			// only when none exists.
			if (UserPrefs.user == null)
			{
				UserPrefs.user = new FHUserPrefs(Path.Combine(Dir, "fhprefs.dat"));
			}
			string file = Path.Combine(Dir, "test.pdf");
			File.WriteAllBytes(file, Latin1.GetBytes(pdf));
			Efs efs = new Efs();
			efs.Create(Path.Combine(Dir, "test.efs"));
			try
			{
				EfsFileInfo fi = new EfsFileInfo(efs);
				EfsStreamWriter writer = new EfsStreamWriter(efs);
				writer.Open(fi);
				bool truncated;
				title = null;
				try
				{
					new PdfExtractor().ExtractPdf(new InfoEntry(-1, file, ""), writer, out title, out truncated);
				}
				catch (Exception) when (afterError != null)
				{
					afterError(writer);
					return null;
				}
				writer.Close();
				EfsStreamReader reader = new EfsStreamReader(efs);
				reader.Open(fi.Num);
				// Only the n bytes actually read are decoded.
				byte[] text = new byte[reader.Length];
				int n = reader.Read(text, 0, text.Length);
				reader.Close();
				return StandardFonts.GetString(text, 0, n);
			}
			finally
			{
				efs.Close();
			}
		}

		static string Read(FilterStream s)
		{
			StringBuilder sb = new StringBuilder();
			// ReadByte gives a negative value at the end; each byte becomes the character of the
			// same value.
			for (int c = s.ReadByte(); c >= 0; c = s.ReadByte())
			{
				sb.Append((char)c);
			}
			return sb.ToString();
		}

		static FilterStream Raw(string data)
		{
			// An unfiltered stream over the whole string, used as the input of the filters under
			// test.
			return new UnfilteredStream(new SmartBuffer(new MemoryStream(Latin1.GetBytes(data))), data.Length);
		}

		const string Helvetica = "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>";

		/// <summary>
		/// Object 6 draws "under the pier" at y 686 before "Herons wait" at y 700, so reading order
		/// has to follow the page and not the stream. Page two splits one text object across
		/// streams 7 and 8, and 9 is the Info title as a hex string starting with the FEFF byte
		/// order mark, read as UTF-16. Object 10 is a 70000-byte comment that puts the trailer far
		/// from the objects.
		/// </summary>
		static string TwoPages(string trailer)
		{
			return Pdf(trailer,
				"<</Type/Catalog/Pages 2 0 R>>",
				"<</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>>",
				"<</Type/Page/Parent 2 0 R/Resources<</Font<</F1 5 0 R>>>>/Contents 6 0 R>>",
				"<</Type/Page/Parent 2 0 R/Resources<</Font<</F1 5 0 R>>>>/Contents[7 0 R 8 0 R]>>",
				Helvetica,
				Stream("/Filter/FlateDecode", Zlib("BT /F1 12 Tf 72 686 Td (under the pier) Tj ET\nBT /F1 12 Tf 72 700 Td (Herons wait) Tj ET")),
				Stream("", "BT /F1 12 Tf 72 700 Td (Otters dive) Tj"),
				Stream("/Filter/FlateDecode", Zlib("0 -20 Td (at dusk) Tj ET")),
				"<</Title<FEFF0048006100720062006F0075007200200042006900720064007300>>>",
				"%" + new string('x', 70000));
		}

		[Fact]
		public void APdfGivesItsTitleAndTheTextOfBothPagesInReadingOrder()
		{
			string title;
			string text = Extract(TwoPages("/Root 1 0 R/Info 9 0 R"), out title);

			Assert.Equal("Harbour Birds", title);
			int[] at = { text.IndexOf("Herons wait"), text.IndexOf("under the pier"), text.IndexOf("Otters dive"), text.IndexOf("at dusk") };
			// Page one top to bottom, then page two, where "0 -20 Td" moves "at dusk" below
			// "Otters dive"; the text is shown if the check fails.
			Assert.True(at[0] >= 0 && at[0] < at[1] && at[1] < at[2] && at[2] < at[3], text);
		}

		[Fact]
		public void ADamagedPdfFailsAndLeavesTheIndexersWriterToIt()
		{
			string title;
			string good = TwoPages("/Root 1 0 R");
			// Half the file loses the cross reference table and trailer, so extraction must throw;
			// the empty handler makes Extract return null.
			Assert.Null(Extract(good.Substring(0, good.Length / 2), out title, w => { }));

			bool wrote = false;
			// Breaking the header of object 4, the second page, must make extraction fail, and the
			// writer must still take a line and close as the indexer uses it.
			Extract(good.Replace("4 0 obj", "4 0 xbj"), out title, w =>
			{
				w.Write(" \n");
				w.Close();
				wrote = true;
			});
			Assert.True(wrote);
		}

		[Fact]
		public void AnUpdatedPdfIsReadThroughItsNewestCrossReferenceSection()
		{
			string first = TwoPages("/Root 1 0 R/Info 9 0 R");
			// Reads the old startxref value; the 10 skips "startxref" and its newline.
			int prev = int.Parse(first.Substring(first.LastIndexOf("startxref") + 10).Split('\n')[0]);
			string info = "9 0 obj\n<</Title(Harbour Birds at \\(night\\))>>\nendobj\n";
			// An incremental update: a new object 9 with a literal-string title, a section for
			// object 9 alone with CRLF lines, and a trailer whose Prev points at the old table
			// while startxref points at the new one, which starts right after info.
			string update = first + info + "xref\r\n9 1\r\n" + first.Length.ToString("D10") + " 00000 n\r\ntrailer\n<</Size 11/Root 1 0 R/Info 9 0 R/Prev " + prev + ">>\nstartxref\n" + (first.Length + info.Length) + "\n%%EOF\n";

			string title;
			string text = Extract(update, out title);

			// The newer object 9 wins over the old one, and the escaped parentheses become plain
			// ones.
			Assert.Equal("Harbour Birds at (night)", title);
			Assert.Contains("Otters dive", text);
		}

		[Fact]
		public void FontsGiveTheCharactersOfTheirEncodingDifferencesAndToUnicodeMaps()
		{
			// bfchar maps code 01 to two UTF-16 units, "fl"; bfrange maps 02 to 04 onto
			// consecutive values from 0061, "abc", so <0102> and <0304> give "flabc" and the -20
			// in the TJ array adds nothing.
			string cmap = "/CIDInit/ProcSet findresource begin 12 dict begin begincmap\n1 beginbfchar\n<01> <0066006C>\nendbfchar\n1 beginbfrange\n<02> <04> <0061>\nendbfrange\nendcmap end end";
			string pdf = Pdf("/Root 1 0 R",
				"<</Type/Catalog/Pages 2 0 R>>",
				"<</Type/Pages/Kids[3 0 R]/Count 1>>",
				"<</Type/Page/Parent 2 0 R/Resources<</Font<</F1 5 0 R/F2 6 0 R/F3 9 0 R>>>>/Contents 4 0 R>>",
				Stream("", "BT /F1 12 Tf 72 700 Td (caf\\351 of\\214ce) Tj ET\nBT /F2 12 Tf 72 680 Td [<0102>-20<0304>] TJ ET\nBT /F3 12 Tf 72 660 Td (It's \\222) Tj ET"),
				"<</Type/Font/Subtype/Type1/BaseFont/Times-Roman/Encoding 7 0 R>>",
				"<</Type/Font/Subtype/TrueType/BaseFont/ABCDEF+Serif/FirstChar 1/LastChar 4/Widths[600 500 500 500]/ToUnicode 8 0 R>>",
				"<</Type/Encoding/BaseEncoding/WinAnsiEncoding/Differences[140/fi]>>",
				Stream("", cmap),
				"<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>");

			string title;
			string text = Extract(pdf, out title);

			Assert.Contains("café office", text);
			Assert.Contains("flabc", text);
			Assert.Contains("Its \u2019", text);
		}

		[Fact]
		public void AToUnicodeRangeWrittenAsAnArrayRightAfterItsBracketMapsItsCodes()
		{
			// In the array form each code from 01 to 05 takes the next array entry in turn: o, t,
			// t, e, r.
			string cmap = "begincmap\n1 beginbfrange\n<01> <05> [<006F><0074><0074><0065><0072>]\nendbfrange\nendcmap";
			string pdf = Pdf("/Root 1 0 R",
				"<</Type/Catalog/Pages 2 0 R>>",
				"<</Type/Pages/Kids[3 0 R]/Count 1>>",
				"<</Type/Page/Parent 2 0 R/Resources<</Font<</F1 5 0 R>>>>/Contents 4 0 R>>",
				Stream("", "BT /F1 12 Tf 72 700 Td <0102030405> Tj ET"),
				"<</Type/Font/Subtype/TrueType/BaseFont/ABCDEF+Serif/FirstChar 1/LastChar 5/Widths[500 500 500 500 500]/ToUnicode 6 0 R>>",
				Stream("", cmap));

			string title;
			Assert.Contains("otter", Extract(pdf, out title));
		}

		[Fact]
		public void TheStreamFiltersDecodeFlateAscii85AndLzwData()
		{
			Assert.Equal("Herons wait", Read(new FlateFilterStream(Raw(Zlib("Herons wait")))));
			// In ASCII85 a "z" stands for four zero bytes, the newline is skipped and "~>" ends
			// the data.
			Assert.Equal("Man \0\0\0\0is", Read(new Ascii85FilterStream(Raw("9jqo^ z\nBla~>"))));
			Assert.Equal("-----A---B", Read(new LZWFilterStream(Raw("\x80\x0B\x60\x50\x22\x0C\x0C\x85\x01"))));

			StringBuilder sb = new StringBuilder();
			// 120 lines with varying numbers fill the table past 512 and 1024 entries, so the
			// decoder must read wider codes.
			for (int i = 0; i < 120; i++)
			{
				sb.Append(i + " the quick brown fox " + i * i + " jumps over " + i * 7 + " lazy dogs; ");
			}
			Assert.Equal(sb.ToString(), Read(new LZWFilterStream(Raw(Lzw(sb.ToString())))));
		}

		/// <summary>
		/// LZW as the PostScript LZWEncode filter writes it (checked byte for byte): codes of 9
		/// bits, a bit more each time the next free code no longer fits; the long text above takes
		/// them to 11 bits.
		/// </summary>
		static string Lzw(string data)
		{
			// Single characters take codes 0 to 255; 256 and 257 are the clear and end codes, so
			// new entries start at 258.
			Dictionary<string, int> table = new Dictionary<string, int>();
			for (int i = 0; i < 256; i++)
			{
				table[((char)i).ToString()] = i;
			}
			List<int> bits = new List<int>();
			int width = 9, next = 258;
			// Each code is written most significant bit first at the current width.
			Action<int> emit = code => { for (int b = width - 1; b >= 0; b--) bits.Add((code >> b) & 1); };
			emit(256);
			string w = "";
			foreach (char c in data)
			{
				if (table.ContainsKey(w + c))
				{
					w += c;
					continue;
				}
				// The longest known prefix w is written and w plus c becomes the next code; once
				// next reaches 1 << width, later codes are one bit wider, so adding entry 511
				// moves output to 10 bits.
				emit(table[w]);
				table[w + c] = next++;
				if (next >= (1 << width))
				{
					width++;
				}
				w = c.ToString();
			}
			emit(table[w]);
			emit(257);
			StringBuilder s = new StringBuilder();
			// The bits are packed eight to a byte from the top, and the last byte is padded with
			// zero bits.
			for (int i = 0; i < bits.Count; i += 8)
			{
				int v = 0;
				for (int b = 0; b < 8; b++)
				{
					v = (v << 1) | (i + b < bits.Count ? bits[i + b] : 0);
				}
				s.Append((char)v);
			}
			return s.ToString();
		}
	}
}
