/*
 * Extracts the text of a PDF file by parsing its raw structure, and writes it page by page to an
 * output writer. Open searches back from the end of the file for the trailer, fills m_Xref from
 * every xref section reachable through /Prev, and finds the catalog, page tree and info
 * dictionary; the writing calls need a successful Open first. The page walk loads each page's
 * fonts, decodes its content streams through a filter chain and feeds the tokens to TextRecs,
 * which places text runs and grows LayoutBoxes. All reads share one cursor: the file buffer, or
 * the current stream while m_Streaming is set.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using System.Text.RegularExpressions;
using System.Collections;
using System.Globalization;

using Evbedex;
using System.Text;

                       
namespace PdfTools {
    public class PdfExtractor {
        /// <summary>
        /// Set false at the start of Open and true only when Open reaches its end.
        /// </summary>
        private bool m_Valid;
        private FileInfo m_SourceFileInfo;
        private FileInfo m_TextFileInfo;
        /// <summary>
        /// File stream under m_Buff; WriteToTextFile closes it after writing, and ExtractPdf closes
        /// it when an error escapes.
        /// </summary>
        private FileStream m_SourceStream;
        /// <summary>
        /// Output writer handed to Dump for every page.
        /// </summary>
        private EfsStreamWriter m_TextStream;
        /// <summary>
        /// Running total of bytes written to the output across pages; WritePages compares it with
        /// the user's size limit to cut the extraction short.
        /// </summary>
        private long m_TextLength;
        /// <summary>
        /// Optional trace output; every trace write checks it for null, and ExtractPdf passes null.
        /// </summary>
        private RichTextBox m_TraceWindow;
        /// <summary>
        /// Random-access buffer over the source file; Position, Find and the raw reads all act on
        /// it, so any seek here moves the shared cursor.
        /// </summary>
        private SmartBuffer m_Buff;
        /// <summary>
        /// Current content or CMap stream; the byte readers use it only while m_Streaming and
        /// m_FilteredStream are both set.
        /// </summary>
        private FilterStream m_Stream;
        /// <summary>
        /// Maps an object number (long) to its XrefEntry; AddXref never replaces an entry, so the
        /// first section read for a number wins.
        /// </summary>
        private Hashtable m_Xref;
        /// <summary>
        /// Catalog, info dictionary and page tree root found by Open; the page walk starts from
        /// m_PagesObjRef.
        /// </summary>
        private ObjRef m_RootObjRef;
        private ObjRef m_InfoObjRef;
        private ObjRef m_PagesObjRef;
        /// <summary>
        /// Font whose encoding maps byte codes to characters in the string parsers; chosen by the
        /// Tf operator and left unchanged when Tf names a font the page does not have.
        /// </summary>
        FontInfo m_Font;
        /// <summary>
        /// Dictionary keys that ReadDict keeps when it is not asked to load all entries.
        /// </summary>
        Hashtable m_WantedKeys;
        /// <summary>
        /// Operand tokens gathered since the last operator; cleared after every operator, so each
        /// operator sees only its own operands.
        /// </summary>
        ArrayList m_Args;
        /// <summary>
        /// Font cache shared by all pages, keyed by the normalized reference text such as "12 0 R",
        /// so a font object used on many pages is parsed once.
        /// </summary>
        Hashtable m_Fonts;
        StandardFonts m_StandardFonts;
        /// <summary>
        /// Resource name such as "/F1" mapped to its FontInfo for the page being written;
        /// LoadPageFonts rebuilds it for every page.
        /// </summary>
        Hashtable m_PageFonts;
        ViewerForm m_View;

        /// <summary>
        /// Matches one character that ends a name or operator: white space, a PDF delimiter, or
        /// NUL.
        /// </summary>
        Regex regPdfDelim = new Regex(@"[\s\(\)<>\[\]{}/%\000]");
        /// <summary>
        /// Delimiters without white space; ParseName tests these as well as regPdfDelim.
        /// </summary>
        string Delimit = "[]{}<>()/%";
        /// <summary>
        /// Pages counted in page-tree order over the whole walk, so it equals the 1-based number of
        /// the page last reached.
        /// </summary>
        int m_CurrentPageNumber;
        /// <summary>
        /// Length from the current stream's /Length entry, after any indirect reference is
        /// resolved.
        /// </summary>
        int m_StreamLength;
        /// <summary>
        /// Byte budget for the current stream. For an unfiltered stream ReadByte counts it down one
        /// byte at a time; for a filtered one it only drops to zero when the decoder reports end of
        /// data. The loops in the content parsers stop when it reaches zero.
        /// </summary>
        int m_StreamRemaining;
        /// <summary>
        /// Number of page errors absorbed by WritePages; ExtractPdf resets it, and the 101st is
        /// thrown.
        /// </summary>
        int m_Caught;
        /// <summary>
        /// While true the byte readers take data from the current stream instead of the file
        /// buffer; ReadChar and ReadEncChar clear it at end of data.
        /// </summary>
        bool m_Streaming;
        /// <summary>
        /// Chooses, while streaming, between reading through m_Stream and reading raw bytes from
        /// the file buffer limited by m_StreamRemaining.
        /// </summary>
        bool m_FilteredStream;

        #region Utilities
        public PdfExtractor() {
            Init();
        }

        /// <summary>
        /// Fills the key filter used by ReadDict and resets the caches and counters; it runs only
        /// from the constructor, so the font cache and page counter last for the life of the
        /// instance.
        /// </summary>
        void Init() {
            m_WantedKeys = new Hashtable();
            m_WantedKeys.Add("/Length", true);
            m_WantedKeys.Add("/Filter", true);
            m_WantedKeys.Add("/Encoding", true);
            m_WantedKeys.Add("/FirstChar", true);
            m_WantedKeys.Add("/LastChar", true);
            m_WantedKeys.Add("/Widths", true);
            m_WantedKeys.Add("/BaseFont", true);
            m_WantedKeys.Add("/Type", true);
            m_WantedKeys.Add("/Page", true);
            m_WantedKeys.Add("/Pages", true);
            m_WantedKeys.Add("/Kids", true);
            m_WantedKeys.Add("/ToUnicode", true);
            m_Fonts = new Hashtable();
            m_StandardFonts = new StandardFonts();
            m_CurrentPageNumber = 0;
            m_Args = new ArrayList();
            m_TextLength = 0;
        }
        /// <summary>
        /// Returns the buffer's position as read back after the assignment.
        /// </summary>
        long Seek(long p) {
            m_Buff.Position = p;
            return m_Buff.Position;
        }
        /// <summary>
        /// Moves the shared file cursor; it has no effect on the read position inside a decoded
        /// stream.
        /// </summary>
        public long Position {
            get { return m_Buff.Position; }
            set { m_Buff.Position = value; }
        }

        public bool Streaming {
            get { return m_Streaming; }
            set { m_Streaming = value; }
        }

        long Length {
            get { return m_Buff.Length; }
        }
        /// <summary>
        /// Searches the raw file bytes for the ASCII form of s from start, forward or backward;
        /// Open treats a result of -1 as not found.
        /// </summary>
        long Find(long start, string s, bool backwards) {
            return m_Buff.Find(start,System.Text.Encoding.ASCII.GetBytes(s), backwards);
        }
        long Find(string s, bool backwards) {
            return m_Buff.Find(System.Text.Encoding.ASCII.GetBytes(s), backwards);
        }
        /// <summary>
        /// Reads a line from the current stream one byte at a time and stops at CR or LF; the
        /// terminator sits at buf[i], so decoding the first i bytes leaves it out.
        /// </summary>
        string StreamReadLine() {
            int i;
            byte[] buf = new byte[4096 ];
            for (i = 0;m_Streaming;i++) {
                if (i >= 4096) {
                    // A line that fills all 4096 bytes without a terminator throws, which bounds
                    // the loop.
                    throw( new Exception("line from stream is too long " + Position)  );
                }
                buf[i] = (byte)ReadByte();
                if (buf[i] == '\r' || buf[i] == '\n') break;
            }
            // omit [r]\n
            if (!m_Streaming) i--;
            string l = System.Text.Encoding.UTF8.GetString(buf,0,i);
            // CR followed by LF is consumed as one line ending, so the next read starts on the
            // following line.
            if (buf[i]=='\r' && PeekByte()=='\n') ReadByte();
            return l;
        }
        /// <summary>
        /// Outside a stream the buffer's ReadLine reports in r how many bytes it consumed, and
        /// these are taken off m_StreamRemaining so the budget stays in step with ReadByte.
        /// </summary>
        string ReadLine() {
            if (m_Streaming) {
                return StreamReadLine();
            }
            int r;
            string s = m_Buff.ReadLine(out r);
            m_StreamRemaining -= r;
            return s;
        }
        /// <summary>
        /// Reads the line at absolute file offset p; inside a stream such offsets have no meaning,
        /// so it returns an empty string there.
        /// </summary>
        string ReadLine(long p) {
            if (m_Streaming) return "";
            return m_Buff.ReadLine(p);
        }
        /// <summary>
        /// Peeks without consuming from one of three sources: the decoding stream, the raw buffer
        /// within the stream budget (returning -1 once the budget is spent), or the raw buffer with
        /// no limit outside a stream.
        /// </summary>
        int PeekByte() {
            if (m_Streaming) {
                if (m_FilteredStream) {
                    return m_Stream.PeekByte();
                }
                else {
                    // At a zero budget the file buffer is not touched, so bytes after the stream
                    // are never returned as its content.
                    if (m_StreamRemaining <= 0) return -1;
                    return m_Buff.PeekByte();
                }
            }
            else {
                return m_Buff.PeekByte();
            }
        }
        /// <summary>
        /// Consumes one byte from the same three sources as PeekByte and returns -1 at end of data.
        /// While streaming, any end result zeroes m_StreamRemaining so every loop keyed on it
        /// stops; outside a stream the counter is still decremented.
        /// </summary>
        int ReadByte() {
            int c;
            if (m_Streaming) {
                if (m_FilteredStream) {
                    c = m_Stream.ReadByte();
                }
                else {
                    if (m_StreamRemaining <= 0) {
                        c = -1;
                    }
                    else {
                        c = m_Buff.ReadByte();
                        m_StreamRemaining--;
                    }
                }
                if (c < 0) {
                    m_StreamRemaining = 0;
                }
            }
            else {
                m_StreamRemaining--;
                c = m_Buff.ReadByte();
            }
            return c;
        }
        /// <summary>
        /// Reads at absolute offset p; returns 0 while streaming.
        /// </summary>
        int ReadByte(long p) {
            if (m_Streaming) return 0;
            return m_Buff.ReadByte(p);
        }
        /// <summary>
        /// Peeks the next byte and maps it through the current font's encoding, or takes it as a
        /// character code when no font is set. While streaming it always peeks m_Stream, and end of
        /// data gives NUL and a zero budget.
        /// </summary>
        char PeekEncChar() {
            int i;
            if (m_Streaming) {
                i = m_Stream.PeekByte();
                if (i < 0) {
                    m_StreamRemaining = 0;
                    return (char)0;
                }
            }
            else {
                i = m_Buff.PeekByte();
            }
            if (m_Font != null) {
                return m_Font.GetChar(i);
            }
            return System.Convert.ToChar(i);
        }
        /// <summary>
        /// Consuming form of PeekEncChar; at end of data it also clears m_Streaming, so the reads
        /// that follow come from the file buffer.
        /// </summary>
        char ReadEncChar() {
            int i = ReadByte();
            if (i < 0) {
                m_Streaming = false;
                m_StreamRemaining = 0;
                return (char)0;
            }
            if (m_Font != null) {
                return m_Font.GetChar(i);
            }
            return (char)i;
        }
        /// <summary>
        /// Like PeekByte but returns a char, with NUL at end of stream, so loops waiting for a
        /// closing character see NUL rather than -1.
        /// </summary>
        char PeekChar() {
            if (m_Streaming) {
                int i;
                if (m_FilteredStream) {
                    i = m_Stream.PeekByte();
                }
                else {
                    if (m_StreamRemaining <= 0) {
                        i = -1;
                    }
                    else {
                        i = m_Buff.PeekChar();
                    }
                }
                if (i < 0) {
                    m_StreamRemaining = 0;
                    return (char)0;
                }
                else {
                    return (char)i;
                }
            }
            else {
                return m_Buff.PeekChar();
            }
        }
        /// <summary>
        /// Returns NUL at end of data and then clears m_Streaming and the budget, so callers can
        /// test for '\0' and later reads fall back to the file buffer.
        /// </summary>
        char ReadChar() {
            int i = ReadByte();
            if (i < 0) {
                m_Streaming = false;
                m_StreamRemaining = 0;
                return (char)0;
            }
            return (char)i;
        }
        /// <summary>
        /// Reads at absolute offset p; a negative result clears m_Streaming.
        /// </summary>
        char ReadChar(long p) {
            int i = ReadByte(p);
            if (i < 0) {
                m_Streaming = false;
                return (char)0;
            }
            return (char)i;
        }
        /// <summary>
        /// Skips white space and collects characters up to white space or '&gt;', which is consumed
        /// but not kept: "&lt;0041&gt;" yields "&lt;0041", the form HexStringToUInt32 expects. More
        /// than 100000 characters throws.
        /// </summary>
        string ReadToken() {
            ParseWhiteSpace();
            string w = "";
            char c;
            int i = 0;
            c = ReadChar();
            // Because '>' also ends a token, adjacent hex tokens such as "<0020><0022>" come out
            // as two tokens.
            while (!Char.IsWhiteSpace(c) && c != '>') {
                w += c;
                c = ReadChar();
                if (i++ > 100000) throw(new Exception("stream failure while reading token"));
            }
            return w;
        }
        /// <summary>
        /// Skips NUL, bytes 9 to 13 and space; -1 at end of stream lies outside that set, so the
        /// loop stops there.
        /// </summary>
        void ParseWhiteSpace() {
            int c;
            int j = 0;
            for (c = PeekByte(); c == 0 || ((c > 8) && (c < 14)) || c == 32; c = PeekByte()) {
                if (j++ > 100000) throw(new Exception("stream failure while parsing whitespace"));
                ReadByte();
            }
        }
        /// <summary>
        /// Consumes the next byte only when it equals exp, after optionally skipping white space;
        /// otherwise nothing is consumed.
        /// </summary>
        bool ParseChar(char exp, bool whitespace) {
            char c;
            if (whitespace) 
                ParseWhiteSpace();

            c = System.Convert.ToChar(PeekByte());
            if (exp == c) {
                ReadByte();
                return true;
            }
            return false;
        }
        bool ParseChar(char exp) {
            return ParseChar(exp, false);
        }
        bool ExpectWhiteSpace() {
            return Char.IsWhiteSpace(System.Convert.ToChar(PeekByte()));
        }
        /// <summary>
        /// True when the next byte ends a token, which lets Expect(string) reject a keyword that is
        /// only the start of a longer word.
        /// </summary>
        bool ExpectDelimiter() {
            char c = System.Convert.ToChar(PeekByte());
            return regPdfDelim.IsMatch(c.ToString());
        }
        /// <summary>
        /// Each character goes through Expect(char), which throws on a mismatch, so a false result
        /// comes only from the final delimiter test. At "obj\n" it consumes "obj" and returns true;
        /// at "objx" it consumes "obj" and returns false.
        /// </summary>
        bool Expect(string exp, bool whitespace) {
            if (whitespace) ParseWhiteSpace();
            for (int i = 0; i < exp.Length; i++) {
                if (!Expect(exp[i])) return false;
            }
            return ExpectDelimiter();
        }
        bool Expect(string exp) {
            return Expect(exp, false);
        }
        /// <summary>
        /// Reads an unsigned run of digits after white space; with no digit it returns false,
        /// leaves i at 0 and consumes only the white space. More than about 100 digits throws.
        /// </summary>
        bool ParseLong(out long i) {
            char c;
            string n = "";
            int j = 0;
            i = 0;
            ParseWhiteSpace();
            c = PeekChar();
            while (Char.IsDigit(c)) {
                ReadChar();
                n += c;
                c = PeekChar();
                if (j++ > 100) throw(new Exception("stream failure while parsing long"));
            }
            if (n.Length > 0) {
                i = Convert.ToInt64(n);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Int32 form of ParseLong with the same rules.
        /// </summary>
        bool ParseInt(out int i) {
            char c;
            string n = "";
            i = 0;
            ParseWhiteSpace();
            c = PeekChar();
            while (Char.IsDigit(c)) {
                ReadChar();
                n += c;
                c = PeekChar();
                if (i++ > 100) throw(new Exception("stream failure while parsing int"));
            }
            if (n.Length > 0) {
                i = Convert.ToInt32(n);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads a literal string at '(' and rebuilds it as "(...)" with each byte mapped through
        /// m_Font.GetText, so m_Font must be set. It runs only while m_StreamRemaining is positive,
        /// which holds inside content streams. Unescaped parentheses nest through d, so "(a(b)c)"
        /// ends at the last ')'. CR or CRLF becomes LF, and \n, \r, \t and \f become spaces; other
        /// escaped characters pass through as themselves.
        /// </summary>
        string ParsePdfString() {
            string s;
            char c;
            bool BackSlash = false;
            c = ReadChar();
            int d = 0, i;
            int a = 0;
            s = "(";
            int k = 0;
            while (m_StreamRemaining > 0) {
                i = ReadByte();
                c = System.Convert.ToChar(i);
                // Octal escapes build up in a, three digits at most: "\101" gives 1, then 8, then
                // 65, and the value 65 is emitted through the common path below.
                if (BackSlash && c >= '0' && c <= '7') {
                    a = (a << 3) + Convert.ToInt32(c) - Convert.ToInt32('0');
                    k++;
                    if (k == 3) {
                        k = 0;
                        BackSlash = false;
                        i = a;
                    }
                    else {
                        continue;
                    }
                }
                else if (k > 0) {
                    k = 0;
                    BackSlash = false;
                    if (a != 0) {
                        s += m_Font.GetText(a);
                    }
                }
                else if (BackSlash) {
                    if (c == 'n') {
                        c = ' ';
                    }
                    else if (c == 'r') {
                        c = ' ';
                    }
                    else if (c == 't') {
                        c = ' ';
                    }
                    else if (c == 'b') {
                        BackSlash = false;
                    }
                    else if (c == 'f') {
                        c = ' ';
                    }
                    else if (c == '(') {
                        c = '(';
                    }
                    else if (c == ')') {
                        c = ')';
                    }
                    else if (c == '\\') {
                        c = '\\';
                    }
                    i = c;
                    BackSlash = false;
                }
                else if (c == '\r') {
                    if (PeekChar() == '\n') {
                        ReadChar();
                    }
                    c = '\n';
                    i = c;
                    BackSlash = false;
                }
                else if (c == '\\') {
                    // A backslash clears the octal state and waits for the next character.
                    BackSlash = true;
                    a = 0;
                    k = 0;
                    continue;
                }
                else if (c == '(') {
                    d++;
                }
                else if (c == ')') {
                    if (d == 0) {
                        // The unnested ')' ends the string without being added; the closing
                        // parenthesis is appended after the loop.
                        break;
                    }
                    d--;
                }
                // NUL codes are dropped. Backslashes and parentheses get a backslash put back, so
                // the result is still a valid literal for the later Tj and TJ decoding.
                if (i != 0) {
                    c = m_Font.GetChar(i);
                    if (c == '\\' || c == '(' || c == ')') s += '\\';
                    s += m_Font.GetText(i);
                 }
            }
            s += ')';
            return s;
        }
        /// <summary>
        /// Returns "&lt;" plus the characters up to the closing '&gt;', which is consumed but not
        /// included; ParsePdfShowArray adds it back. More than 10000 characters throws.
        /// </summary>
        string ParsePdfHexString() {
            char c;
            string s;
            int i = 0;
            c = ReadChar();
            s = "<";
            c = PeekChar();
            while (c != '>') {
                s += c;
                ReadChar();
                c = PeekChar();
                if (i++ > 10000) throw( new Exception("stream failure while hex string"));
            }
            ReadChar();
            return s;
        }
        /// <summary>
        /// Returns the name with its leading '/', ending at any delimiter; a lone "/" yields just
        /// "/".
        /// </summary>
        string ParsePdfSymbol() {
            char c;
            string n;
            int i = 0;
            c = ReadChar();
            n = "/";
            // solo "/" is allowed, in arrays and dictionary entries, esp invalid pdfs, eg: "/\Length=1322"
            c = PeekChar();
            while (!regPdfDelim.IsMatch(c.ToString())) {
                n += c;
                ReadChar();
                c = PeekChar();
                if (i++ > 1000) throw(new Exception("stream failure while parsing symbol"));
            }
            return n;
        }
        /// <summary>
        /// Collects characters up to a delimiter; '*' and quotes are not delimiters, so "T*" stays
        /// one token while "Tj(" stops at '('.
        /// </summary>
        string ParsePdfOperator() {
            char c;
            string n;
            int i = 0;
            n = "";
            c = PeekChar();
            while (!regPdfDelim.IsMatch(c.ToString())) {
                n += c;
                ReadChar();
                c = PeekChar();
                if (i++ > 1000) throw(new Exception("stream failure while parsing operator"));
            }
            return n;
        }
        /// <summary>
        /// Reads a TJ array into one string: literal strings rebuilt by ParsePdfString, hex strings
        /// with their '&gt;' restored, numbers as written, and every other character copied, so
        /// "[(Hel) -120 (lo)]" keeps its layout. NUL at end of stream stops without a closing ']';
        /// more than 15000 steps throws.
        /// </summary>
        string ParsePdfShowArray() {
            string s = "";
            char c;
            bool b;
            int i = 0;
            c = ReadChar();
            s = "[";
            b = true;
            while (b) {
                if (i++ > 15000) throw(new Exception("show array is too long"));
                c = PeekChar();
                if (c == '(') {
                    s += ParsePdfString();
                }
                else if (c == '<') {
                    s += ParsePdfHexString() + ">";
                }
                else if (Char.IsDigit(c) || c == '-' || c == '.') {
                    s += ParsePdfNumber();
                }
                else if (c == ']') {
                    ReadChar();
                    s += "]";
                    b = false;
                }
                else {
                    ReadChar();
                    if (c==(char)0) {
                        b = false;
                    }
                    else {
                        s += c;
                    }
                }
            }
            return s;
        }
        /// <summary>
        /// Reads an optional '-', white space after it, integer digits and an optional fraction,
        /// and returns the text unchanged; ".5" and "-3." are accepted, while "-" or "." alone
        /// throws.
        /// </summary>
        string ParsePdfNumber() {
            string s;
            bool HadDigit = false;
            char c;
            int i;
            c = PeekChar();
            if (c == '-') {
                c = ReadChar();
                ParseWhiteSpace();
                s = "-";
            }
            else {
                s = "";
            }
            i = 0;
            c = PeekChar();
            while (Char.IsDigit(c)) {
                c = ReadChar();
                s += c;
                HadDigit = true;
                if (i++ > 100) throw( new Exception("stream failure while parsing number"));
                c = PeekChar();
            }
            i = 0;
            c = PeekChar();
            // After the integer part a single '.' may start the fraction, whose digits are counted
            // from zero again.
            if (c == '.') {
                s += '.';
                ReadChar();
                c = PeekChar();
                while (Char.IsDigit(c)) {
                    c = ReadChar();
                    s += c;
                    HadDigit = true;
                    if (i++ > 100) throw(new Exception("stream failure while parsing number"));
                    c = PeekChar();
                }
            }
            if (!HadDigit) {
                throw(new Exception("Bad number " + s + " " + Position));
            }
            return s;
        }
        /// <summary>
        /// Copies "&lt;...&gt;" or "&lt;&lt;...&gt;&gt;" verbatim, counting each inner '&lt;' in i
        /// so that only the '&gt;' closing the first one ends it. For "&lt;&lt;/A 1&gt;&gt;" the
        /// first '&lt;' is read before the loop, the second raises i to 1, the first '&gt;' lowers
        /// it to 0 and the second '&gt;' ends the loop. A backslash copies the next character
        /// without counting it, and CR or CRLF becomes LF.
        /// </summary>
        string ParsePdfAngleThing() {
            string s;
            char c;
            bool BackSlash;
            int i;
            int j = 0;
            BackSlash = false;
            c = ReadChar();
            i = 0;
            s = "<";
            while (m_StreamRemaining > 0) {    // don't forget about streams
                c = ReadChar();
                if (c == '\r') {
                    s += '\n';
                    c = PeekChar();
                    if (c == '\n') ReadChar();
                    BackSlash = false;
                }
                else if (BackSlash) {
                    s += c;
                    BackSlash = false;
                }
                else if (c == '\\') {
                    BackSlash = true;
                    s += c;
                }
                else if (c == '>') {
                    s += c;
                    if (i == 0) break;
                    i--;
                }
                else {
                    if (c == '<') i++;
                    s += c;
                }
                if (j++ > 1000000) throw( new Exception("stream failure while parsing dictionary or hex string"));
            }
            return s;
        }
        /// <summary>
        /// Parses "n g R" after optional white space; the offset field of the result is 0 until
        /// LookupObject fills it. Anything else throws with the position.
        /// </summary>
        ObjRef ParsePdfObjRef() {
            long i;
            int j;
            ParseWhiteSpace();
            if (ParseLong(out i)) {
                ParseWhiteSpace();
                if (ParseInt(out j)) {
                    ParseWhiteSpace();
                    if (Expect('R')) {
                        return new ObjRef(i, 0, j);
                    }
                }
            }
            throw(new Exception("bad object reference " + Position));
        }
        /// <summary>
        /// Throwing form of ParseChar: it never returns false.
        /// </summary>
        public bool Expect(char c, bool white) {
            if (!ParseChar(c, white)) {
                throw(new Exception(@"Expected character not found: " + c.ToString() + @" " + Position));
            }
            return true;
        }
        public bool Expect(char c) {
            return this.Expect(c,false);
        }
        #endregion

        #region File and Object Processing
        /// <summary>
        /// Returns false when the file cannot be opened or has no catalog or page tree; an
        /// encrypted document throws, as do parse errors in the trailer or cross-reference data.
        /// Title falls back to "Untitled" when the info dictionary has neither /Title nor /Subject.
        /// </summary>
        public bool Open(string Path, RichTextBox Trace, out string Title) {
            m_Valid = false;
            m_SourceFileInfo = new FileInfo(Path);
            m_TraceWindow = Trace;
            long p_startxref, p_dict, p_trailer, p_root, p_prev;
            string s;
            Hashtable xrefPos = new Hashtable();
            Title = "Untitled";
            try {
                m_SourceStream = null;
                // Any failure to open the file is reported as false rather than thrown.
                m_SourceStream = m_SourceFileInfo.Open(FileMode.Open,FileAccess.Read);
            }
            catch {
                m_Valid = false;
                return false;
            }
            m_Buff = new SmartBuffer(m_SourceStream);
            m_RootObjRef = null;
            m_InfoObjRef = null;
            m_PagesObjRef = null;
            // Each landmark is searched backwards from just before the previous one: the last
            // %%EOF, the startxref before it, the trailer before that and the xref keyword before
            // the trailer.
            p_trailer = Find(Length - 1, "%%EOF", true);
            p_startxref = Find(p_trailer - 1, "startxref", true);
            p_dict = Find(p_startxref - 1, "trailer", true);
            p_root = Find(p_dict - 1, "xref", true);
            s = ReadLine(p_root);
            if (m_TraceWindow != null) m_TraceWindow.AppendText(s + "\n");
            s = ReadLine(p_startxref);  // skip startxref
            if (m_TraceWindow != null) m_TraceWindow.AppendText(s + " ");
            // The line after "startxref" holds the byte offset of the newest cross-reference
            // section; a non-numeric line throws from Convert.
            s = ReadLine();
            long xrefp = Convert.ToInt64(s);
            if (m_TraceWindow != null) m_TraceWindow.AppendText(xrefp.ToString() + "\n");
            s = ReadLine(p_trailer);
            if (m_TraceWindow != null) m_TraceWindow.AppendText(s + "\n");
            InitXref();
            // Recorded so that a /Prev chain leading back to this section ends instead of looping.
            xrefPos.Add(p_root, true);
            // Sections are added newest first, and AddXref keeps the first entry it sees for each
            // object number, so later updates hide older ones.
            AddXref(p_root);
            while (p_dict != -1) {
                s = ReadLine(p_dict);
                if (m_TraceWindow != null) m_TraceWindow.AppendText(s + "\n");
                // The first trailer in the chain that names a catalog or info dictionary is the
                // one used, since the chain is read newest first.
                if (m_RootObjRef == null) {
                    // ReadLine(p_dict) is repeated before each lookup because GetDictEntry
                    // consumes the dictionary it scans; it returns to the trailer line and steps
                    // past the keyword onto the dictionary.
                    s = ReadLine(p_dict);
                    if (GetDictEntry("/Root", out s)) {
                        m_RootObjRef = ObjRef.FromString(s);
                    }
                }
                if (m_InfoObjRef == null) {
                    s = ReadLine(p_dict);
                    if (GetDictEntry("/Info", out s)) {
                        m_InfoObjRef = ObjRef.FromString(s);
                    }
                }
                s = ReadLine(p_dict);
                // Encryption named in any trailer of the chain stops the extraction with an
                // exception.
                if (GetDictEntry("/Encrypt", out s)) {
                    throw(new Exception("document is encrypted"));
                }
                s = ReadLine(p_dict);
                if (GetDictEntry("/Prev", out s)) {
                    p_prev = Convert.ToInt64(s);
                    if (!xrefPos.Contains(p_prev)) {
                        if (m_TraceWindow != null) m_TraceWindow.AppendText("Prev " + p_prev.ToString() + "\n");
                        xrefPos.Add(p_prev, true);
                        AddXref(p_prev);
                        // AddXref leaves the cursor after the older section, so the forward search
                        // finds the trailer that belongs to it.
                        p_dict = Find(Position, "trailer", false);
                    }
                    else {
                        // circular reference error
                        p_dict = -1;
                    }
                }
                else {
                    p_dict = -1;
                }
            }
            // The startxref section is added last; when it is a section already read, all its
            // entries are present and skipped.
            AddXref(xrefp);
            // Saved so the /Info fallback below can search from the same point after the page tree
            // lookup has moved the cursor.
            long p = Position;
            // When no trailer in the chain gave a catalog, a forward search for a trailer keyword
            // is tried once, with the same encryption check.
            if (m_RootObjRef == null) {
                // bad trailer, broken parser
                p_dict = Find("trailer", false);
                s = ReadLine(p_dict);
                if (GetDictEntry("/Root", out s)) {
                    m_RootObjRef = ObjRef.FromString(s);
                }
                s = ReadLine(p_dict);
                if (GetDictEntry("/Encrypt", out s)) {
                    throw(new Exception("document is encrypted"));
                }
            }
            if (m_RootObjRef == null) return false;
            if (m_TraceWindow != null) m_TraceWindow.AppendText("Root " + m_RootObjRef.Number + " " + m_RootObjRef.Generation + "\n");
            // WriteToTextFile starts its walk from this page tree root.
            m_PagesObjRef = GetDictObjectRef(m_RootObjRef, "/Pages");
            if (m_PagesObjRef == null) return false;
            if (m_TraceWindow != null) m_TraceWindow.AppendText("Pages " + m_PagesObjRef.Number + " " + m_PagesObjRef.Generation + "\n");
            if (m_InfoObjRef == null) {
                // bad trailer, broken parser
                Position = p;
                p_dict = Find("trailer", false);
                s = ReadLine(p_dict);
                if (GetDictEntry("/Info", out s)) {
                    m_InfoObjRef = ObjRef.FromString(s);
                }
            }
            // GetDictEntry consumes the dictionary, so the object is sought again before trying
            // /Subject. A found value is decoded from its literal or hex form by DecodeWinString.
            if (m_InfoObjRef != null) {
                SeekToObject(m_InfoObjRef);
                if (GetDictEntry("/Title", out Title)) {
                    Title = DecodeWinString(Title);
                }
                else {
                    SeekToObject(m_InfoObjRef);
                    if (GetDictEntry("/Subject", out Title)) {
                        Title = DecodeWinString(Title);
                    }
                }
            }
            m_Valid = true;
            return m_Valid;
        }
        /// <summary>
        /// Scans the dictionary at the cursor, which must start with "&lt;&lt;" or Expect throws,
        /// and returns in v the raw text of key n's value, stopping right after it. Other values
        /// are skipped by their first character: names, arrays up to the first ']', literal
        /// strings, nested dictionaries, hex strings, and anything else, such as "12 0 R", up to
        /// the next '/' or '&gt;'. For "&lt;&lt;/Root 1 0 R/Info 2 0 R&gt;&gt;" and "/Info", the
        /// text "1 0 R" is skipped and v becomes "2 0 R".
        /// </summary>
        bool GetDictEntry(string n, out string v) {
            string nm;
            int i;
            bool found;
            string junk;
            int j = 0;
            Expect('<', true);
            Expect('<');
            v = "";
            while (PeekChar() != '>') {
                ParseName(out nm);
                found = (nm == n);
                ParseWhiteSpace();
                if (PeekChar() == '/') {
                    if (found) {
                        ParseName(out v);
                    }
                    else {
                        ParseName(out junk);
                    }
                }
                else if (PeekChar() == '[') {
                    if (found) {
                        v += ReadChar();
                    }
                    else {
                        ReadChar();
                    }
                    while (PeekChar() != ']') {
                        if (found) {
                            v += ReadChar();
                        }
                        else {
                            ReadChar();
                        }
                    }
                    if (found) {
                        v += ReadChar();
                    }
                    else {
                        ReadChar();
                    }
                }
                else if (PeekChar() == '(') {
                    if (found) {
                        v += ReadChar();
                    }
                    else {
                        ReadChar();
                    }
                    i = 0;
                    // The opening '(' is already read, so i starts at 0 and the matching ')' takes
                    // it to -1, ending the loop after that ')' is read. A backslash is read here
                    // and the escaped character by the read below, so escaped parentheses are
                    // never counted.
                    while (i >= 0) {
                        if (PeekChar() == '\\') {
                            if (found) {
                                v += ReadChar();
                            }
                            else {
                                ReadChar();
                            }
                        }
                        else if (PeekChar() == '(') {
                            i++;
                        }
                        else if (PeekChar() == ')') {
                            i--;
                        }
                        if (found) {
                            v += ReadChar();
                        }
                        else {
                            ReadChar();
                        }
                    }
                }
                else if (PeekChar() == '<') {
                    Expect('<');
                    if (PeekChar() == '<') {
                        Expect('<');
                        if (found) v += "<<";
                        i = 0;
                        // i counts inner "<<" pairs, and the loop ends at a '>' only when i is 0,
                        // leaving the outer ">>" for the two Expect calls after it.
                        while (i != 0 || PeekChar() != '>') {
                            if (PeekChar() == '<') {
                                Expect('<');
                                Expect('<');
                                if (found) v += "<<";
                                i++;
                            }
                            else if (PeekChar() == '>') {
                                Expect('>');
                                Expect('>');
                                if (found) v += ">>";
                                i--;
                            }
                            else {
                                if (found) {
                                    v += ReadChar();
                                }
                                else {
                                    ReadChar();
                                }
                            }
                        }
                        Expect('>');
                        Expect('>');
                        if (found) v += ">>";
                    }
                    else {
                        // A single '<' starts a hex string; stepping back one byte puts the cursor
                        // on it, because ParsePdfHexString discards its first character. The value
                        // keeps no closing '>'.
                        Position = Position - 1;
                        junk = ParsePdfHexString(); if (found) v = junk;
                    }
                }
                else {
                    if (found) {
                        while (PeekChar() != '/' && PeekChar() != '>') {
                            v += ReadChar();
                        }
                        // Plain values are trimmed, so "/Length 42 /Filter" gives "42".
                        v = v.Trim();
                    }
                    else {
                        while (PeekChar() != '/' && PeekChar() != '>') {
                            ReadChar();
                        }
                    }
                }
                ParseWhiteSpace();
                // The first match returns at once, with the cursor just after its value.
                if (found) return true;
                if (j++ > 1000000) throw( new Exception("stream failure while parsing dictionary"));
            }
            return false;
        }
        /// <summary>
        /// Walks a dictionary like GetDictEntry but returns in p the position just after key n and
        /// the white space after it, so the caller can parse the value itself; the cursor is left
        /// there too. p stays -1 and the result is false when the key is absent.
        /// </summary>
        bool GetDictEntryPosition(string n, out long p) {
            string nm;
            int i;
            string junk;
            int j = 0;
            p = -1;
            Expect('<', true);
            Expect('<');
            while (PeekChar() != '>') {
                ParseName(out nm);
                ParseWhiteSpace();
                // Returns with the cursor on the value, which is not read.
                if (nm == n) {
                    p = Position;
                    return true;
                }
                else if (PeekChar() == '/') {
                    ParseName(out junk);
                }
                else if (PeekChar() == '[') {
                    // Arrays are skipped up to the first ']', so a nested array ends the skip
                    // early.
                    ReadChar();
                    do {
                    } while (ReadChar() != ']'); 
                }
                else if (PeekChar() == '<') {
                    Expect('<');
                    Expect('<');
                    i = 0;
                    while (i != 0 || PeekChar() != '>') {
                        if (PeekChar() == '<') {
                            Expect('<'); Expect('<');
                            i++;
                        }
                        else if (PeekChar() == '>') {
                            Expect('>');  Expect('>');
                            i--;
                        }
                        else {
                            ReadChar();
                        }
                    }
                    Expect('>');
                    Expect('>');
                }
                else {
                    // Other values, such as numbers and references, are skipped up to the next '/'
                    // or '>'.
                    while (PeekChar() != '/' && PeekChar() != '>') {
                        ReadChar();
                    }
                }
                ParseWhiteSpace();
                if (j++ > 1000000) throw(new Exception("stream failure while getting dictionary position"));
            }
            return false;
        }
        void InitXref() {
            m_Xref = new Hashtable();
        }
        /// <summary>
        /// Reads a classic cross-reference table at pos: the "xref" line, then subsections headed
        /// "start count", each followed by count lines "offset generation n|f". For the header "0
        /// 3" the next three lines describe objects 0, 1 and 2. When the line at pos is not "xref",
        /// the cursor is put back and nothing is added.
        /// </summary>
        void AddXref(long pos) {
            Position = pos;
            bool stop;
            long npos;
            string l;
            stop = false;
            npos = Position;
            l = ReadLine();
            if (l != "xref") {
                Position = npos;
                return;
            }
            while (!stop) {
                npos = Position;
                l = ReadLine();
                // The header pattern is not anchored, so any line containing two numbers is taken
                // as a subsection header; the trailer line has none, which ends the table.
                if (Regex.IsMatch(l, "[0-9]+ +[0-9]+")) {
                    string[] a; long b;
                    a = Regex.Split(l, " +");
                    b = Convert.ToInt64(a[0]);
                    // The count field decides how many entry lines follow, and b is the object
                    // number of each in turn.
                    for (int c = Convert.ToInt32(a[1]);c > 0; c--) {
                        l = ReadLine();
                        // An object number already present is skipped, but its line is still read,
                        // so the numbering stays in step.
                        if (!m_Xref.Contains(b)) {
                            if (Regex.IsMatch(l, "[0-9]+ [0-9]+ [fn]?")) {
                                a = Regex.Split(l, " ");
                                long p = Convert.ToInt64(a[0]);
                                int e = Convert.ToInt32(a[1]);
                                // The flag is the first character of the third field: 'n' for an
                                // object in use, 'f' for a free entry.
                                char f = a[2][0];
                                XrefEntry g = new XrefEntry(b, p, e, f);
                                m_Xref.Add(b, g);
                            }
                            else {
                                // A line that does not look like an entry stops reading the whole
                                // table at that point.
                                return;
                            }
                        }
                        b++;
                    }
                }
                else {
                    // The cursor goes back to the start of the non-header line, usually the
                    // trailer, so the caller can read it.
                    Position = npos;
                    stop = true;
                }
            }
        }
        /// <summary>
        /// Checks that the reference is in the table with the same generation and the 'n' flag, and
        /// throws otherwise, so callers get either a usable offset or an exception. The returned
        /// reference carries the object's file offset.
        /// </summary>
        ObjRef LookupObject(ObjRef oref) {
            XrefEntry xr;
            if (!m_Xref.Contains(oref.Number)) {
                throw(new Exception("Object not found in cross reference: " + oref.Number + " " + oref.Generation));
            }
            xr = (XrefEntry)m_Xref[oref.Number];
            if (xr.Generation != oref.Generation) {
                throw(new Exception("Object in cross reference has wrong generation " + oref.Number + " " + oref.Generation + " " + xr.Generation));
            }
            if (xr.Flag != 'n') {
                throw(new Exception("Object in cross reference has wrong flag " + oref.Number + " " + oref.Generation + " " + xr.Flag));
            }
            return new ObjRef(xr.Number,xr.Offset,xr.Generation);
        }
        /// <summary>
        /// Moves to the object's offset and checks that the header there reads "number generation
        /// obj" for the same reference, throwing on any mismatch. On return the cursor is just
        /// after "obj", where the object's value begins.
        /// </summary>
        ObjRef SeekToObject(ObjRef oref) {
            bool ok;
            ObjRef @ref = LookupObject(oref);
            if (@ref == null) return null;
            Position = @ref.Offset;
            long on;
            int og;
            ok = ParseLong(out on);
            ok &= ParseInt(out og);
            ok &= Expect("obj", true);
            if (!ok) {
                throw(new Exception("Object validation did not find object definition: " + oref.Number + " " + oref.Generation + " " + @ref.Offset));
            }
            if (on != oref.Number) {
                throw(new Exception("Object validation found wrong object number: " + oref.Number + " " + oref.Generation + " " + @ref.Offset + " " + on + " " + og));
            }
            if (og != oref.Generation) {
                throw(new Exception("Object validation found wrong object generation: " + oref.Number + " " + oref.Generation + " " + @ref.Offset + " " + on + " " + og));
            }
            return @ref;
        }
        /// <summary>
        /// Looks up ename in the dictionary object dref and turns its value into a reference; null
        /// means the key is absent. The value text must be in "n g R" form for ObjRef.FromString.
        /// </summary>
        ObjRef GetDictObjectRef(ObjRef dref, string ename) {
            SeekToObject(dref);
            string qvalue;
            if (GetDictEntry(ename, out qvalue)) {
                return ObjRef.FromString(qvalue);
            }
            return null;
        }
        /// <summary>
        /// Consumes '/' after optional white space, throwing when it is missing, then reads up to a
        /// delimiter; the name always keeps its leading '/' and the result is always true.
        /// </summary>
        bool ParseName(out string name) {
            name = "/";
            char c;
            int i = 0;
            Expect('/', true);
            c = PeekChar();
            while ((!regPdfDelim.IsMatch(c.ToString())) && (Delimit.IndexOf(c) < 0)) {
                name += ReadChar();
                c = PeekChar();
                if (i++ > 1000000) throw(new Exception("stream failure while parsing name"));
            }
            return true;
        }
        /// <summary>
        /// Returns the dictionary at pos as a table of key to raw value text, for the keys in
        /// m_WantedKeys or for all keys when loadall is set. A position starting with a digit is
        /// taken as an "n g R" reference and followed first, so both "/Font &lt;&lt; ... &gt;&gt;"
        /// and "/Font 8 0 R" work. Values keep their source form: "/Length 5 0 R" gives "5 0 R" and
        /// "/Filter [/FlateDecode]" gives "[/FlateDecode]".
        /// </summary>
        Hashtable ReadDict(long pos, bool loadall) {
            Hashtable h;
            string a, b;
            int c;
            ObjRef r;
            int i = 0;
            h = new Hashtable();
            Position = pos;
            if (Char.IsDigit(PeekChar())) {
                r = ParsePdfObjRef();
                SeekToObject(r);
            }
            Expect('<', true);
            Expect('<');
            while (PeekChar() != '>') {
                a = "";
                b = "";
                ParseName(out a);
                ParseWhiteSpace();
                if (PeekChar() == '/') {
                    ParseName(out b);
                }
                else if (PeekChar() == '[') {
                    b += ReadChar();
                    while (PeekChar() != ']') {
                        b += ReadChar();
                    }
                    b += ReadChar();
                }
                else if (PeekChar() == '<') {
                    Expect('<');
                    Expect('<');
                    b += "<<";
                    c = 0;
                    while (c != 0 || PeekChar() != '>') {
                        if (PeekChar() == '<') {
                            Expect('<');
                            Expect('<');
                            b += "<<";
                            c++;
                        }
                        else if (PeekChar() == '>') {
                            Expect('>');
                            Expect('>');
                            b += ">>";
                            c--;
                        }
                        else {
                            b += ReadChar();
                        }
                    }
                    Expect('>');
                    Expect('>');
                    b += ">>";
                }
                else {
                    while (PeekChar() != '/' && PeekChar() != '>') {
                        b += ReadChar();
                    }
                    b = b.Trim();
                }
                ParseWhiteSpace();
                // Entries outside the wanted set are still parsed, only not stored, so the cursor
                // always reaches the end of the dictionary.
                if (m_WantedKeys.Contains(a) || loadall) {
                    h.Add(a,b);
                }
                if (i++ > 1000000) throw(new Exception("stream failure while reading dictionary"));
            }
            // The closing ">>" is consumed, leaving the cursor after the dictionary, where
            // GetStream expects the "stream" keyword.
            Expect('>');
            Expect('>');
            return h;
        }
        /// <summary>
        /// Reads the value of an indirect object as text and puts the buffer back where it was, so
        /// the caller's cursor is unchanged. A number gives its first token, and the result is true
        /// only when that token is all digits; an array is copied up to the first ']'. Any other
        /// value throws.
        /// </summary>
        bool GetObjectString(ObjRef or, out string s) {
            long p = m_Buff.Position;
            s = "";
            SeekToObject(or);
            ParseWhiteSpace();
            bool b;
            if (Char.IsDigit(PeekChar())) {
                s = ReadToken();
                // ReadToken stops at white space, so only the first number of the value is taken.
                b = Regex.IsMatch(s, "^[0-9]+$");   // better be an integer
            }
            else if (PeekChar() == '[') {
                while (PeekChar() != ']') {
                    s += ReadChar();
                }
                s += ReadChar();
                b = true;
            }
            else {
                throw(new Exception("Unrecognized type for object " + or.Number + " " + or.Generation));
            }
            m_Buff.Position = p;
            return b;
        }
        /// <summary>
        /// Returns a direct array trimmed, or follows an "n g R" reference through GetObjectString
        /// until an array is found, so "/Widths 7 0 R" yields the array stored in object 7. Any
        /// other text throws.
        /// </summary>
        bool ResolveToArrayString(string sin, out string sout) {
            sout = "";
            if (Regex.IsMatch(sin, @"^ *\[")) {
                sout = sin.Trim();
                return true;
            }
            else if (Regex.IsMatch(sin, "^[0-9]+ +[0-9]+ +R$")) {
                string nextstring;
                ObjRef or = ObjRef.FromString(sin);
                // The recursion goes on for as long as each object holds another reference.
                return GetObjectString(or, out nextstring) && ResolveToArrayString(nextstring, out sout);
            }
            throw(new Exception("bad array string: sin" + sin));
        }
        /// <summary>
        /// Same as ResolveToArrayString for text that starts with '&lt;'.
        /// </summary>
        bool ResolveToDictString(string sin, out string sout) {
            sout = "";
            if (Regex.IsMatch(sin, @"^ *\<")) {
                sout = sin.Trim();
                return true;
            }
            else if (Regex.IsMatch(sin, "^[0-9]+ +[0-9]+ +R$")) {
                string nextstring;
                ObjRef or = ObjRef.FromString(sin);
                return GetObjectString(or, out nextstring) && ResolveToDictString(nextstring, out sout);
            }
            throw(new Exception("bad array string: sin" + sin));
        }
        /// <summary>
        /// Returns a literal integer, or follows a reference to the object that holds it, as with a
        /// stream /Length of "9 0 R" pointing at an object whose value is 1532. Other text throws.
        /// </summary>
        bool ResolveToInt(string s, out int i) {
            i = 0;
            if (Regex.IsMatch(s, "^[0-9]+$")) {
                i = Convert.ToInt32(s);
                return true;
            }
            else if (Regex.IsMatch(s, "^[0-9]+ +[0-9]+ +R$")) {
                string nextstring;
                ObjRef or = ObjRef.FromString(s);
                return GetObjectString(or, out nextstring) && ResolveToInt(nextstring, out i);
            }
            throw(new Exception("bad integer string: " + s));
        }
        /// <summary>
        /// Splits "[/FlateDecode /ASCII85Decode]" into its two tokens and wraps a non-array value
        /// such as "/FlateDecode" in a one-element array; an empty "[]" gives one empty string.
        /// </summary>
        public string[] SplitArray(string s) {
            string nv;
            string[] tokens;
            if (Regex.IsMatch(s,@"^[ \t\n\r]*\[")) {
                nv = Regex.Replace(s,@"^[ \t\n\r]*\[","");
                nv = Regex.Replace(nv,@"\][ \t\n\r]*$","");
                tokens = Regex.Split(nv.Trim(),@"[ \t\n\r]+");
            }
            else {
                tokens = new string[1];
                tokens[0] = s.Trim();
            }
            return tokens;
        }
        /// <summary>
        /// Turns a PDF string value from a dictionary into display text. A literal "(...)" has its
        /// outer parentheses skipped, escapes resolved and octal codes mapped through
        /// StandardFonts.GetWinChar, so "(A\101)" gives "A" followed by the Windows character for
        /// 65. A value starting with anything but '(' or '&lt;' gives an empty string.
        /// </summary>
        string DecodeWinString(string s) {
            string a = "";
            if (s[0] == '(') {
                bool BackSlash = false;
                int ii;
                char c, d;
                int o = 0, q = 0;
                for (ii = 1; ii < s.Length - 1; ii++) {
                    c = s[ii];
                    d = '\0';
                    if (BackSlash) {
                        if (c == 'n') {
                            d = ' ';
                            BackSlash = false;
                        }
                        else if (c == 'r') {
                            d = ' ';
                            BackSlash = false;
                        }
                        else if (c == 't') {
                            d = ' ';
                            BackSlash = false;
                        }
                        else if (c == 'b') {
                            BackSlash = false;
                        }
                        else if (c == 'f') {
                            d = ' ';
                            BackSlash = false;
                        }
                        else if (c == '(') {
                            d = '(';
                            BackSlash = false;
                        }
                        else if (c == ')') {
                            d = ')';
                            BackSlash = false;
                        }
                        else if (c == '\\') {
                            d = '\\';
                            BackSlash = false;
                        }
                        else {
                            if (Char.IsDigit(c) && c != '8' && c != '9') {
                                o++;
                                // The value is masked to one byte, so three octal digits above 377
                                // wrap rather than overflow Convert.ToByte.
                                q = 255 & ((q << 3) + c - '0');
                                if (o == 3) {
                                    d = StandardFonts.GetWinChar(Convert.ToByte(q));
                                    BackSlash = false;
                                }
                            }
                            else if (o > 0) {
                                d = StandardFonts.GetWinChar(Convert.ToByte(q));
                                BackSlash = false;
                            }
                            else {
                                BackSlash = false;
                            }
                        }
                    }
                    else if (c == '\\') {
                        BackSlash = true;
                        o = 0;
                        q = 0;
                    }
                    else {
                        d = c;
                    }
                    // NUL marks that nothing is emitted for this character.
                    if (d != '\0') {
                        if (d == '\u008F') {
                            d = '\"';
                        }
                        else if (d == '\u0090') {
                            d = '\"';
                        }
                        a += d;
                    }
                }
            }
            else if (s[0] == '<') {
                // a hex string, as most writers give titles: UTF-16 after the mark FE FF
                string h = Regex.Replace(s, "[^0-9A-Fa-f]", "") + "0";
                // Non-hex characters are dropped and a "0" is appended, so an odd digit count pads
                // the last byte while an even count loses the extra digit in the halving:
                // "<FEFF0041>" becomes the bytes FE FF 00 41 and decodes to "A".
                byte[] b = new byte[h.Length / 2];
                for (int k = 0; k < b.Length; k++) b[k] = Convert.ToByte(h.Substring(2 * k, 2), 16);
                // Bytes after the FE FF mark are decoded as big-endian UTF-16 with any odd
                // trailing byte left out; without the mark each byte goes through GetWinChar.
                if (b.Length > 1 && b[0] == 0xFE && b[1] == 0xFF) a = Encoding.BigEndianUnicode.GetString(b, 2, (b.Length - 2) & ~1);
                else foreach (byte x in b) a += StandardFonts.GetWinChar(x);
            }
            return a;
        }
        /// <summary>
        /// Also used by the nested LayoutBoxes class.
        /// </summary>
        static float Abs(float d) {
            return (d < 0)?-d:d;
        }
        void DrawBoxes(LayoutBoxes boxes, float width,bool shownum) {
        }
        /// <summary>
        /// Read a token from the current stream
        /// </summary>
        /// <returns></returns>
        string GetToken() {
            // The first character picks the token kind: number (digit, '-' or '.'), literal
            // string, hex string or dictionary, TJ array, operator starting with a letter, or
            // name; a backslash or either quote operator becomes a one-character token.
            ParseWhiteSpace();
            char c = PeekChar();
            string t;
            if (c == '-' || c == '.' || Char.IsDigit(c)) {
                t = ParsePdfNumber();
            }
            else if (c == '(') {
                t = ParsePdfString();
            }
            else if (c == '<') {
                t = ParsePdfAngleThing();
            }
            else if (c == '[') {
                t = ParsePdfShowArray();
            }
            else if (Char.IsLetter(c)) {
                t = ParsePdfOperator();
            }
            else if (c == '/') {
                t = ParsePdfSymbol();
            }
            else if (c == '\\') {
                char d = ReadChar();
                t = d.ToString();
            }
            else if (c == '\'') {
                char d = ReadChar();
                t = d.ToString();
            }
            else if (c == '"') {
                char d = ReadChar();
                t = d.ToString();
            }
                // deal with damaged contents strings
            else if (m_StreamRemaining <= 0) t = " ";
            else {
                // Any other character in a stream that still has bytes left throws with the
                // position.
                t = "";
                throw(new Exception("unrecognized character " + c + " " + Position));
            }
            return t;
        }
        /// <summary>
        /// Skips the data of an inline image after BI: it reads runs up to white space and returns
        /// once a run starts with "EI" followed by white space, having consumed that white space.
        /// The loop also ends when the stream runs out, since ReadChar then clears Streaming.
        /// </summary>
        void SkipInlineImageData() {
            while (Streaming) {
                do { } while (!char.IsWhiteSpace(ReadChar()));   // read up to the next white space
                if (PeekChar() == 'E') {
                    ReadChar();
                    if (PeekChar() == 'I') {
                        ReadChar();
                        if (char.IsWhiteSpace(PeekChar())) {
                            ReadChar();
                            return;
                        }
                        // Some producers write EI directly followed by the next operator,
                        // e.g. "EI<?>Q", so EI only counts when white space follows.
                    }
                }
            }
        }
        /// <summary>
        /// Interprets content-stream tokens until the budget is spent. A token whose first
        /// character is not a letter or a quote is an operand and is stacked in m_Args; an operator
        /// consumes those operands and clears the stack, even when it is not handled here. So "/F1
        /// 12 Tf" leaves "/F1" and "12" in m_Args when Tf runs. Numbers are parsed with the
        /// invariant culture, so "0.5" reads the same under any system locale.
        /// </summary>
        void WriteUnencodedStream(TextRecs trecs, LayoutBoxes boxes) {
            float n1, n2;
            while (m_StreamRemaining > 0) {
                string t = GetToken();
                if (!Char.IsLetter(t[0]) && t[0] != '\'' && t[0] != '"') {
                    m_Args.Add(t);
                }
                else {
                    if (t == "BT") {
                        trecs.BT();
                    }
                    else if (t == "ET") {
                        trecs.ET();
                    }
                    else if (t == "Td") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        n2 = System.Convert.ToSingle((string)m_Args[1],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.Td(n1,n2);
                    }
                    else if (t == "TD") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        n2 = System.Convert.ToSingle((string)m_Args[1],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.TD(n1,n2);
                    }
                    else if (t == "Tm") {
                        float tfs;
                        float n4, n5;
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        tfs = System.Convert.ToSingle((string)m_Args[3],System.Globalization.NumberFormatInfo.InvariantInfo);
                        n4 = System.Convert.ToSingle((string)m_Args[4],System.Globalization.NumberFormatInfo.InvariantInfo);
                        n5 = System.Convert.ToSingle((string)m_Args[5],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.Tm(n4,n5,tfs,n1);
                    }
                    else if (t == "TL") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.TL(n1);
                    }
                    else if (t == "T*") {
                        trecs.T();
                    }
                    else if (t == "TJ") {
                        // The text-showing operators need an operand; without one they are
                        // ignored.
                        if (m_Args.Count > 0) {
                            trecs.TJ((string)m_Args[0],boxes);
                        }
                    }
                    else if (t == "Tj") {
                        if (m_Args.Count > 0) {
                            trecs.Tj((string)m_Args[0],0,true,boxes);
                        }
                    }
                    else if (t == "'") {
                        if (m_Args.Count > 0) {
                            trecs.T();
                            trecs.Tj((string)m_Args[0],0,true,boxes);
                        }
                    }
                    else if (t == "\"") {
                        // The " operator needs three operands, the string being the third.
                        if (m_Args.Count > 2) {
                            n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                            trecs.Tc(n1);
                            n1 = System.Convert.ToSingle((string)m_Args[1],System.Globalization.NumberFormatInfo.InvariantInfo);
                            trecs.Tc(n1);
                            trecs.T();
                            trecs.Tj((string)m_Args[2],0,true,boxes);
                        }
                    }
                    else if (t == "Tf") {
                        // A font name absent from the page's table leaves the previous font and
                        // size in effect.
                        if (m_PageFonts.Contains((string)m_Args[0])) {
                            m_Font = (FontInfo)m_PageFonts[(string)m_Args[0]];
                            n1 = System.Convert.ToSingle((string)m_Args[1],System.Globalization.NumberFormatInfo.InvariantInfo);
                            trecs.Tf(m_Font,n1);
                        }
                    }
                    else if (t == "Tc") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.Tc(n1);
                    }
                    else if (t == "Tw") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.Tw(n1);
                    }
                    else if (t == "Tz") {
                        n1 = System.Convert.ToSingle((string)m_Args[0],System.Globalization.NumberFormatInfo.InvariantInfo);
                        trecs.Tz(n1);
                    }
                    else if (t == "BI") {
                        // Inline image data is binary and cannot be tokenized, so it is skipped up
                        // to its EI marker.
                        SkipInlineImageData();
                    }
                    m_Args.Clear();
                }
            }
        }
        /// <summary>
        /// Opens the stream object whose dictionary starts at pos: reads the dictionary, resolves
        /// /Length, which may be indirect, and expects the "stream" keyword. It returns a reader
        /// chain based on the raw bytes and sets m_StreamRemaining to the length and m_Streaming to
        /// true; the caller must store the result in m_Stream before reading. A missing /Length or
        /// an unknown filter throws.
        /// </summary>
        FilterStream GetStream(long pos) {
            ReadLine(pos);
            Hashtable ht = ReadDict(pos,false);
            if (!ht.Contains("/Length")) {
                throw(new Exception("Stream dictionary does not contain /Length entry"));
            }
            ResolveToInt((string)ht["/Length"],out m_StreamLength);
            ParseWhiteSpace();
            // Expect throws when the keyword does not follow the dictionary.
            Expect("stream");
            ParseWhiteSpace();
            // The budget starts at the declared length, so unfiltered reads stop exactly at the
            // end of the data.
            m_StreamRemaining = m_StreamLength;
            string[] s1;
            FilterStream z = new UnfilteredStream(m_Buff,m_StreamLength);
            m_Streaming = true;
            if (ht.Contains("/Filter")) {
                s1 = SplitArray((string)ht["/Filter"]);
                // Each filter wraps the chain built so far, so the first filter listed decodes the
                // raw bytes first: [/ASCII85Decode /FlateDecode] becomes Flate over ASCII85 over
                // the raw data.
                foreach (string f in s1) {
                    if (f == "/FlateDecode") {
                        z = new FlateFilterStream(z);
                    }
                    else if (f == "/ASCII85Decode") {
                        z = new Ascii85FilterStream(z);
                    }
                    else if (f == "/LZWDecode") {
                        z = new LZWFilterStream(z);
                    }
                    else {
                        throw(new Exception("Unsupported filter type " + f));
                    }
                }
                m_FilteredStream = true;
            }
            else {
                // Without filters the readers take bytes straight from the file buffer, bounded by
                // m_StreamRemaining.
                m_FilteredStream = false;
            }
            return z;
        }
        void WriteStream(TextRecs trecs,LayoutBoxes boxes) {
            WriteUnencodedStream(trecs,boxes);
            // Returns the readers to the file buffer once the content has been interpreted.
            m_Streaming = false;
        }
        /// <summary>
        /// Reads the next "n g R" entry of a Contents array at the cursor and opens that stream, or
        /// returns null at the closing ']'. savepos receives the position just after the reference,
        /// or the start position at ']', so the caller can resume the array after the stream. A
        /// reference to another array, or to anything but a stream dictionary, throws.
        /// </summary>
        public FilterStream GetNextStream(out long savepos) {
            long on;
            int og;
            ObjRef or;
            FilterStream s = null;
            savepos = Position;
            ParseWhiteSpace();
            if (PeekChar() != ']') {
                if (!ParseLong(out on)) {
                    throw(new Exception("Bad Contents array " + Position));
                }
                if (!ParseInt(out og)) {
                    throw(new Exception("Bad Contents array " + Position));
                }
                ParseWhiteSpace();
                if (!ParseChar('R')) {
                    throw(new Exception("Bad Contents array " + Position));
                }
                or = new ObjRef(on,0,og);
                savepos = Position;
                SeekToObject(or);
                ParseWhiteSpace();
                char c = PeekChar();
                if (c == '[') {
                    throw(new Exception("array of streams at " + Position));
                }
                else if (c == '<') {
                    if (m_TraceWindow != null) m_TraceWindow.AppendText("Contents stream " + or.Number + " " + or.Generation + "\n");
                    s = GetStream(Position);
                    m_FilteredStream = true;    // all read through the PdfContentsStream
                }
                else {
                    throw(new Exception("unsupported Contents format at " + Position));
                }
            }
            return s;
        }
        /// <summary>
        /// Parses the next "n g R" entry of an array as GetNextStream does, without opening
        /// anything; null at ']'.
        /// </summary>
        ObjRef GetNextStreamRef() {
            long on;
            int og;
            ObjRef or;
            ParseWhiteSpace();
            if (PeekChar() != ']') {
                if (!ParseLong(out on)) {
                    throw(new Exception("Bad Stream array " + Position));
                }
                if (!ParseInt(out og)) {
                    throw(new Exception("Bad Stream array " + Position));
                }
                ParseWhiteSpace();
                if (!ParseChar('R')) {
                    throw(new Exception("Bad Stream array " + Position));
                }
                or = new ObjRef(on,0,og);
            }
            else {
                or = null;
            }
            return or;
        }
        /// <summary>
        /// Follows a page's Contents reference: an array of stream references is read, after its
        /// '[' is consumed, through a PdfContentsStream built on this extractor, and a single
        /// stream is opened with GetStream. Either way WriteStream interprets the content and
        /// leaves streaming off.
        /// </summary>
        void WriteContents(ObjRef contref, TextRecs trecs, LayoutBoxes boxes) {
            SeekToObject(contref);
            ParseWhiteSpace();
            char c = PeekChar();
            if (c == '[') {
                if (m_TraceWindow != null) m_TraceWindow.AppendText("Stream array " + contref.Number + " " + contref.Generation + "\n");
                ReadChar();
                ParseWhiteSpace();
                m_Stream = new PdfContentsStream(this);
                WriteStream(trecs,boxes);
            }
            else if (c == '<') {
                if (m_TraceWindow != null) m_TraceWindow.AppendText("Contents stream " + contref.Number + " " + contref.Generation + "\n");
                m_Stream = GetStream(Position);
                WriteStream(trecs,boxes);
            }
            else {
                throw(new Exception("Unsupported Contents format at " + Position));
            }
        }
        /// <summary>
        /// Takes a token from ReadToken without its '&gt;': "&lt;0041" has its '&lt;' removed and
        /// the rest parsed as hex, giving 65. A token longer than six characters, such as
        /// "&lt;00410042", throws.
        /// </summary>
        uint HexStringToUInt32(string s) {
            if (s.Length > 6) {
                throw(new Exception("bad cmap character code in file"));
            }
            return Convert.ToUInt32(s.Substring(1,s.Length - 1),16);
        }
        /// <summary>
        /// Reads n bfrange entries up to "endbfrange". "&lt;0020&gt; &lt;0022&gt; &lt;0041&gt;"
        /// maps codes 0x20, 0x21 and 0x22 to 0x41, 0x42 and 0x43; "&lt;0020&gt; &lt;0021&gt;
        /// [&lt;0041&gt; &lt;0042&gt;]" maps each code to its listed value in turn. More or fewer
        /// entries than n throws. Array destinations longer than one code unit are skipped, though
        /// the code still advances.
        /// </summary>
        void ProcessBfrange(uint n, FontInfo fi) {
            string t;
            uint a, b, c;
            uint d;
            t = ReadToken();
            while (t != "endbfrange") {
                // Both ends of a range must be hex tokens; anything else throws.
                if (t[0] != '<') {
                    throw(new Exception("bad cmap entry in file"));
                }
                string t2 = ReadToken();
                if (t2[0] != '<') {
                    throw(new Exception("bad cmap entry in file"));
                }
                a = HexStringToUInt32(t);
                b = HexStringToUInt32(t2);
                t = ReadToken();
                if (t[0] == '[') {
                    d = a;
                    t = (t.Length > 1) ? t.Substring(1) : ReadToken();    // "[<0041>" when no space follows the bracket
                    while (t != "]") {
                        if (d > b) {
                            throw(new Exception("bad cmap entry in file"));
                        }
                        if (t.Length <= 6) {
                            c = HexStringToUInt32(t);
                            fi.SetEncoding((ushort)c, d);
                        }
                        d++;
                        t = ReadToken();
                    }
                    if (d < (a + 1)) {
                        throw(new Exception("not enough cmap entries in file"));
                    }
                }
                else {
                    c = HexStringToUInt32(t);
                    if (t[0] != '<') {
                        throw(new Exception("bad cmap entry in file"));
                    }
                    for (d = a; d <= b; d++) {
                        fi.SetEncoding((ushort)c, d);
                        c = c + 1;
                    }
                }
                t = ReadToken();
                n = n - 1;
                if (n < 0) {
                    throw(new Exception("too many cmap entries in file"));
                }
            }
            if (n != 0) {
                throw(new Exception("not enough cmap entries in file"));
            }
        }
        /// <summary>
        /// Reads n bfchar pairs up to "endbfchar". The destination gets a "&lt;FEFF" prefix so
        /// DecodeWinString reads it as UTF-16: "&lt;0003&gt; &lt;00660069&gt;" maps code 3 to "fi".
        /// A count mismatch throws.
        /// </summary>
        void ProcessBfchar(uint n, FontInfo fi) {
            string t, t2;
            uint a, c;
            t = ReadToken();
            while (t != "endbfchar") {
                if (t[0] != '<') {
                    throw(new Exception("bad cmap entry in file"));
                }
                t2 = ReadToken();
                if (t2[0] != '<') {
                    throw(new Exception("bad cmap entry in file"));
                }
                a = HexStringToUInt32(t);
                fi.SetEncoding(DecodeWinString("<FEFF" + t2.Substring(1)), a);    // a ligature gives several
                t = ReadToken();
                n = n - 1;
                if (n < 0) {
                    throw(new Exception("too many cmap entries in file"));
                }
            }
            if (n != 0) {
                throw(new Exception("not enough cmap entries in file"));
            }
        }
        /// <summary>
        /// Resets the font's encoding, then scans the CMap stream until its budget runs out. A
        /// number token is kept as the entry count for the next beginbfrange or beginbfchar block;
        /// other tokens are skipped.
        /// </summary>
        void ProcessCMap(FontInfo fi) {
            string t;
            uint n = 0;
            fi.InitEncoding();
            while (m_StreamRemaining > 0) {
                t = ReadToken();
                if (t == "beginbfrange") {
                    ProcessBfrange(n, fi);
                }
                else if (t == "beginbfchar") {
                    ProcessBfchar(n, fi);
                }
                else if (Regex.IsMatch(t, "^[0-9]+$")) {
                    n = Convert.ToUInt32(t);
                }
            }
        }
        /// <summary>
        /// Returns the FontInfo for a resource name and its reference text, using m_Fonts so each
        /// font object is parsed once; the key is the reference trimmed with runs of spaces
        /// collapsed. Only the first load applies /Encoding and /ToUnicode, and those steps change
        /// the cached object itself. Null means no font could be built.
        /// </summary>
        FontInfo LoadFont(string symname, string refstring) {
            string qvalue;
            string encstring;
            string fontname;
            short qf, ql;
            Hashtable ht;
            bool done;
            ObjRef fr, er;
            string name;
            FontInfo curfont = null;
            name = refstring.Trim();
            name = Regex.Replace(name, @" +", " ");
            if (m_Fonts.Contains(name)) {
                curfont = (FontInfo)m_Fonts[name];
            }
            else {
                fr = ObjRef.FromString(name);
                SeekToObject(fr);
                // Only the wanted keys are kept, and they include every key this method reads.
                ht = ReadDict(Position,false);
                if (ht.Contains("/Widths")) {
                    // A widths array without its code range cannot be indexed, so the font is
                    // given up.
                    if (!ht.Contains("/FirstChar")) {
                        System.Diagnostics.Debug.WriteLine("no first char entry");
                        return null;
                    }
                    if (!ht.Contains("/LastChar")) {
                        System.Diagnostics.Debug.WriteLine("no last char entry");
                        return null;
                    }
                    // Convert.ToInt16 throws on a value that is not a whole number.
                    qf = Convert.ToInt16((string)ht["/FirstChar"]);
                    ql = Convert.ToInt16((string)ht["/LastChar"]);
                    done = ResolveToArrayString((string)ht["/Widths"],out qvalue);
                    if (!done) throw(new Exception("no widths array for " + (string)ht["/Widths"]));
                    // Brackets and line breaks become spaces and runs of spaces collapse, so the
                    // space count plus one is the number of widths: "[ 250 333.4\n500 ]" becomes
                    // "250 333.4 500", three widths of 250, 333 and 500 after rounding.
                    qvalue = Regex.Replace(qvalue,@"[\n\r\[\]]"," ");
                    qvalue = Regex.Replace(qvalue,@" +"," ");
                    qvalue = qvalue.Trim();
                    // extract widths
                    int f, g;
                    ushort[] w;
                    int l, p;
                    f = 1;
                    for (g = 0; g < qvalue.Length; g++) {
                        if (qvalue[g] == ' ') {
                            f++;
                        }
                    }
                    w = new ushort[f];
                    g = 0;
                    l = 0;
                    for (p = 0; p < qvalue.Length; p++) {
                        if (qvalue[p] == ' ') {
                            w[g] = Convert.ToUInt16(Convert.ToSingle(qvalue.Substring(l,p - l),System.Globalization.NumberFormatInfo.InvariantInfo));
                            g++;
                            l = p + 1;
                        }
                    }
                    w[g] = Convert.ToUInt16(Convert.ToSingle(qvalue.Substring(l,qvalue.Length - l),System.Globalization.NumberFormatInfo.InvariantInfo));
                    if (ht.Contains("/BaseFont")) {
                        fontname = (string)ht["/BaseFont"];
                        // The leading '/' of the base font name is removed.
                        fontname = fontname.Substring(1, fontname.Length - 1);
                    }
                    else {
                        fontname = null;
                    }
                    curfont = m_StandardFonts.FontInfo(symname, fontname, qf, ql, false, 0, w);
                    m_Fonts.Add(name,curfont);
                }
                else if (ht.Contains("/BaseFont")) {
                    fontname = (string)ht["/BaseFont"];
                    fontname = fontname.Substring(1, fontname.Length - 1);
                    curfont = m_StandardFonts.FontInfo(symname, fontname);
                    // A standard font that cannot be found is not cached, so it is looked up again
                    // the next time it is referenced.
                    if (curfont != null) {
                        m_Fonts.Add(name, curfont);
                    }
                }
                if (curfont != null) {
                    if (ht.Contains("/Encoding")) {
                        encstring = (string)ht["/Encoding"];
                        // An /Encoding given by reference is a dictionary, whose /BaseEncoding is
                        // applied first and /Differences laid over it; a name selects a predefined
                        // encoding.
                        if (Regex.IsMatch(encstring,"^ *[0-9]")) {
                            er = ObjRef.FromString((string)ht["/Encoding"]);
                            SeekToObject(er);
                            if (GetDictEntry("/BaseEncoding", out qvalue)) {
                                curfont.UsePredefinedEncoding(qvalue);
                            }
                            SeekToObject(er);
                            if (GetDictEntry("/Differences", out qvalue)) {
                                m_StandardFonts.SetEncoding(curfont, qvalue);
                            }
                        }
                        else if (Regex.IsMatch(encstring,"^/")) {
                            curfont.UsePredefinedEncoding(encstring);
                        }
                    }
                }
                // The ToUnicode CMap is read last, so its mappings apply after the encoding; it
                // replaces m_Stream, and streaming is switched off afterwards so the caller's
                // reads go back to the file.
                if (curfont != null && ht.Contains("/ToUnicode")) {
                    ObjRef r = ObjRef.FromString((string)ht["/ToUnicode"]);
                    SeekToObject(r);
                    m_Stream = GetStream(Position);
                    ProcessCMap(curfont);
                    m_Streaming = false;
                }
            }
            return curfont;
        }
        /// <summary>
        /// Builds m_PageFonts for a page from its /Resources, which may be inline or a reference; a
        /// page without its own /Resources gets an empty table. The /Font dictionary is read with
        /// all keys, so every resource name maps to its reference text before LoadFont runs; fonts
        /// that fail to load are left out.
        /// </summary>
        void LoadPageFonts(ObjRef pageref) {
            long p;
            SeekToObject(pageref);
            m_PageFonts = new Hashtable();
            ObjRef resref;
            long loc;
            if (GetDictEntryPosition("/Resources", out loc)) {
                Position = loc;
                // An inline dictionary starts at '<'; otherwise the value is a reference, and the
                // cursor moves to the object it names.
                if (PeekChar() != '<') {
                    resref = GetDictObjectRef(pageref,"/Resources");
                    SeekToObject(resref);
                }
            }
            else {
                return;
            }
            if (GetDictEntryPosition("/Font",out p)) {
                Hashtable fonts = ReadDict(p,true);
                ICollection c = fonts.Keys;
                FontInfo fi;
                foreach (string key in c) {
                    fi = LoadFont(key,(string)fonts[key]);
                    if (fi != null) {
                        m_PageFonts.Add(key,fi);
                    }
                }
            }
        }
        /// <summary>
        /// Writes one page: loads its fonts, seeks to the page again because loading moved the
        /// cursor, interprets /Contents as a direct array or a reference, then merges the layout
        /// boxes and writes the text with Dump. Each page gets new TextRecs and LayoutBoxes, so no
        /// text or box crosses a page. A page without /Contents still calls Dump, which writes only
        /// its spacing.
        /// </summary>
        void WritePage(ObjRef pageref) {
            long p;
            long s1;
            TextRecs trecs = new TextRecs(m_View);
            LayoutBoxes boxes = new LayoutBoxes();
            if (m_TraceWindow != null) m_TraceWindow.AppendText("Page " + pageref.Number + " " + pageref.Generation + "\n");
            LoadPageFonts(pageref);
            SeekToObject(pageref);
            if (GetDictEntryPosition("/Contents", out p)) {
                Position = p;
                ParseWhiteSpace();
                if (PeekChar() == '[') {
                    // stream array without indirect object reference
                    ReadChar();
                    m_Stream = new PdfContentsStream(this);
                    WriteStream(trecs,boxes);
                }
                else {
                    // indirect object ref either to a stream or to an array of streams
                    ObjRef r = ParsePdfObjRef(); 
                    if (r != null) {
                        s1 = Position;
                        WriteContents(r,trecs,boxes);
                        // The cursor is restored after the contents have been read.
                        Position = s1;
                    }
                }
            }
            DrawBoxes(boxes,1,false);
            // now consolidate the boxes
            boxes.MergeOverlaps();
            DrawBoxes(boxes,4,true);
            // Now use boxes to sequence the text
            trecs.EndTextChunk();
            // Dump adds the bytes it writes to m_TextLength.
            trecs.Dump(m_TextStream,boxes,m_TextLength,out m_TextLength);
        }
        /// <summary>
        /// Writes the pages listed in a Kids array at kidpos, each taken as a leaf page. Every
        /// reference raises m_CurrentPageNumber, and a page is written when pn equals the new count
        /// or pn is zero or negative; with pn 3 the first two kids are counted and skipped. The
        /// cursor is saved and restored around WritePage, which moves it. A malformed array throws.
        /// </summary>
        void WriteKids(long kidpos, int pn) {
            Seek(kidpos);
            if (!ParseChar('[',true)) {
                throw(new Exception("Kids array is not properly formed: " + kidpos));
            }
            long on;
            int og;
            while (ParseLong(out on)) {
                if (!ParseInt(out og)) {
                    throw(new Exception("Kids array is not properly formed: " + kidpos));
                }
                if (!ParseChar('R',true)) {
                    throw(new Exception("Kids array is not properly formed: " + kidpos));
                }
                m_CurrentPageNumber++;
                if ((pn == m_CurrentPageNumber) || (pn <= 0)) {
                    ObjRef ref_ = new ObjRef(on,0,og);
                    long p = Position;
                    WritePage(ref_);
                    // With pn -2 each written page is followed by a one-second pause.
                    if (pn == -2) System.Threading.Thread.Sleep(1000);
                    Position = p;
                }
            }
            if (!ParseChar(']',true)) {
                throw(new Exception("Kids Array is not properly formed: " + kidpos));
            }
        }
        /// <summary>
        /// Walks one node of the page tree. A node with a /Pages array, or of /Type /Pages,
        /// recurses into each entry; otherwise its /Kids are written by WriteKids, or a /Type /Page
        /// node is written as a leaf. The result is true once the page counter has passed PageNum,
        /// which always holds for a negative PageNum. A node with both /Pages and /Kids throws.
        /// </summary>
        bool WritePages(ObjRef pages, int PageNum, out bool truncated) {
            truncated = false;
            SeekToObject(pages);
            long p, k;
            long ip = Position;
            long on;
            int og;
            Hashtable ht = ReadDict(ip,false);
            if (ht.Contains("/Pages") && ht.Contains("/Kids")) {
                throw(new Exception("Found Pages and Kids in the same page tree node: " + pages.Number + " " + pages.Generation + " " + ip));
            }
            p = -1;
            if (ht.Contains("/Pages")) {
                // The cursor is reset to the dictionary before each position lookup, because
                // ReadDict and GetDictEntryPosition both consume it.
                GetDictEntryPosition("/Pages", out p);
                Position = ip;
            }
            else if (ht.Contains("/Type") && ((string)ht["/Type"] == "/Pages")) {
                Position = ip;
                GetDictEntryPosition("/Kids", out p);
            }
            // GetDictEntryPosition leaves p at -1 when the key is missing.
            if (p > 0) {
                Seek(p);
                if (!ParseChar('[',true)) {
                    throw(new Exception("Pages array is not properly formed: " + p));
                }
                while (ParseLong(out on)) {
                    if (!ParseInt(out og)) {
                        throw(new Exception("Pages array is not properly formed: " + p));
                    }
                    if (!ParseChar('R',true)) {
                        throw(new Exception("Pages array is not properly formed: " + p));
                    }
                    ObjRef ref_ = new ObjRef(on,0,og);
                    k = Position;
                    // Each child is walked with the cursor saved and restored, since the recursion
                    // moves it.
                    WritePages(ref_,PageNum,out truncated);
                    Position = k;
                    // Once the output passes the user's size limit the walk stops after the
                    // current child and reports truncation.
                    if (UserPrefs.user.IndexFilterLimitOn && m_TextLength > UserPrefs.user.IndexFilterLimit) {
                        truncated = true;
                        return false;
                    }
                }
                if (!ParseChar(']',true)) {
                    throw(new Exception("Pages array is not properly formed: " + p));
                }
            }
            else {
                Position = ip;
                if (GetDictEntryPosition("/Kids", out k)) {
                    WriteKids(k,PageNum);
                }
                else if ((string)ht["/Type"] == "/Page") {
                    m_CurrentPageNumber++;
                    if ((PageNum == m_CurrentPageNumber) || (PageNum <= 0)) {
                        // Errors on a leaf page are absorbed so one bad page does not end the
                        // document, and streaming is turned off so the next page reads from the
                        // file; after 100 absorbed errors the next one is thrown.
                        try {
                            WritePage(pages);
                            if (PageNum == -2) System.Threading.Thread.Sleep(1000);
                        }
                        catch(Exception ex) {
                            m_Streaming = false;
                            m_Caught ++;
                            if (m_Caught > 100) throw(new Exception("too many exceptions: " + ex.Message));
                        }
                    }
                }
            }
            return m_CurrentPageNumber > PageNum;
        }
        /// <summary>
        /// Writes the pages under the tree root found by Open; PageNum zero or negative writes all
        /// of them. With a null writer errors are absorbed and the result is false; otherwise they
        /// are rethrown before the source file is closed, which is left to ExtractPdf's handler.
        /// After a normal return the source file is closed, so Open must run again before another
        /// write.
        /// </summary>
        public bool WriteToTextFile(EfsStreamWriter outstream, int PageNum,out bool truncated) {
            bool r = false;
            truncated = false;
            try {
                m_TextStream = outstream;
                r = WritePages(m_PagesObjRef,PageNum,out truncated);
            }
            catch (Exception z) {
                if (m_TextStream != null) {
                    throw(z);
                }
            }
            m_SourceStream.Close();
            m_SourceStream = null;
            return r;
        }

        /// <summary>
        /// Opens the file at info.sPath, stores its title in info, writes info's text as a resource
        /// record and then writes every page. Any exception closes the source file and is thrown
        /// on; a file that fails to open gives false.
        /// </summary>
        public bool ExtractPdf(InfoEntry info, EfsStreamWriter outstream, out string title, out bool truncated) {
            bool r;
            string fn = "";
            int l;

            byte[] bytes = new byte[3840];

            truncated = false;
            title = "";
            // The count of absorbed page errors starts again at zero for each document.
            m_Caught = 0;
            m_View = null;
            try {
                if (!Open(info.sPath,null,out title)) {
                    r = false;
                }
                else {
                    info.sTitle = title;
                    fn = info.ToString();
                    // The text is encoded from offset 2 and its length is stored little-endian in
                    // the first two bytes: a length of 300 gives 0x2C and 0x01.
                    l = StandardFonts.GetBytes(fn,0,fn.Length,bytes,2);
                    bytes[0] = (byte)(l & 0xFF);
                    bytes[1] = (byte)((l>>8) & 0xFF);
                    outstream.WriteResource(bytes,0,l + 2,0);
                    r = WriteToTextFile(outstream,-1,out truncated);
                }
            }
            catch (Exception z) {
                if (m_SourceStream != null) {
                    try {
                        m_SourceStream.Close();
                    }
                    catch {
                    }
                }
                r = false;
                throw(z);
            }
            return r;
        }
        #endregion

        enum FlowType {Column,Table};

        /// <summary>
        /// Rectangle in page space, where y grows upward so Top is at least Bottom once filled. The
        /// constructor sets inverted extremes, so the Check methods take the first real value, and
        /// a box that is never filled overlaps nothing.
        /// </summary>
        class LayoutBox : IComparable {
            private float m_Top, m_Left, m_Bottom, m_Right;
            private int m_NumCols;
            private ArrayList m_ColBounds;
            private FlowType m_FlowType;

            public LayoutBox() {
                m_Top = -9e9f;
                m_Left = 9e9f;
                m_Bottom = 9e9f;
                m_Right = -9e9f;
                m_NumCols = 1;
                m_ColBounds = new ArrayList();
                m_FlowType = FlowType.Column;
            }

            public float Top {
                get {return m_Top;}
                set {m_Top = value;}
            }
            public float Left {
                get {return m_Left;}
                set {m_Left = value;}
            }
            public float Bottom {
                get {return m_Bottom;}
                set {m_Bottom = value;}
            }
            public float Right {
                get {return m_Right;}
                set {m_Right = value;}
            }
            public int NumCols {
                get {return m_NumCols;}
                set {m_NumCols = value;}
            }
            public FlowType FlowType {
                get {return m_FlowType;}
                set {m_FlowType = value;}
            }
            public void CheckTop(float t) {
                if (t > m_Top) {
                    m_Top = t;
                }
            }
            public void CheckLeft(float l) {
                if (l < m_Left) {
                    m_Left = l;
                }
            }
            public void CheckBottom(float b) {
                if (b < m_Bottom) {
                    m_Bottom = b;
                }
            }
            public void CheckRight(float r) {
                if (r > m_Right) {
                    m_Right = r;
                }
            }
            /// <summary>
            /// Edges that only touch do not count: a box with bottom 100 does not overlap one whose
            /// top is 100.
            /// </summary>
            public bool Overlaps(LayoutBox box2) {
                bool r = ((Bottom >= box2.Top)
                            || (Top <= box2.Bottom)
                            || (Right <= box2.Left)
                            || (Left >= box2.Right));
                return !r;
            }
            /// <summary>
            /// Inclusive on all edges; Dump tests a text record's starting point against it.
            /// </summary>
            public bool Contains(float x, float y) {
                return ((Left <= x) && (x <= Right) && (Top >= y) && (y >= Bottom));
            }
            /// <summary>
            /// Grows this box to the union of both rectangles.
            /// </summary>
            public void Merge(LayoutBox box2) {
                if (Top < box2.Top) Top = box2.Top;
                if (Left > box2.Left) Left = box2.Left;
                if (Bottom > box2.Bottom) Bottom = box2.Bottom;
                if (Right < box2.Right) Right = box2.Right;
            }
            /// <summary>
            /// Orders boxes from top to bottom, then from left to right.
            /// </summary>
            public int CompareTo(Object o) {
                if (o == null) return 1;
                if (o.GetType() != GetType()) throw new ArgumentException();
                LayoutBox t1 = this;
                LayoutBox t2 = (LayoutBox)o;
                if (t1.Top > t2.Top) return -1;
                if (t1.Top < t2.Top) return 1;
                if (t1.Left < t2.Left) return -1;
                if (t1.Left > t2.Left) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Grows boxes from text runs in drawing order; box 0 is created by the constructor, and
        /// Dump starts from index 1.
        /// </summary>
        class LayoutBoxes {
            private ArrayList m_Boxes;
            private LayoutBox m_CurrentBox;
            private float last_X1;
            private float last_X2;
            private float last_Y;

            public LayoutBoxes() {
                m_Boxes = new ArrayList();
                m_CurrentBox = new LayoutBox();
                m_Boxes.Add(m_CurrentBox);
            }

            public int Count {get {return m_Boxes.Count;}}
            public LayoutBox this[int i] {get {return (LayoutBox)m_Boxes[i];}}

            /// <summary>
            /// Starts a box spanning from the baseline y to y plus the font size, and from x to the
            /// end of the run.
            /// </summary>
            private void NewBox(float x, float y, float w, float fs) {
                m_CurrentBox = new LayoutBox();
                m_Boxes.Add(m_CurrentBox);
                m_CurrentBox.CheckTop(y + fs);
                m_CurrentBox.CheckLeft(x);
                m_CurrentBox.CheckBottom(y);
                m_CurrentBox.CheckRight(x + w);
            }
            /// <summary>
            /// Adds a run at baseline y with width w. On the same baseline the current box widens
            /// when the run starts within 200 units of the previous run's end, otherwise a new box
            /// begins, as for a second column. A baseline less than 20 units away extends the box,
            /// with 2 units of descent below it; anything farther starts a new box. After a run
            /// ending at x 300 on y 700, a run at x 320 extends the box, one at x 550 starts
            /// another, and one at y 686 pulls the bottom down to 684.
            /// </summary>
            public void LineOType(float x, float y, float w, float fs) {
                float top, bottom, right;
                right = x + w;
                top = y + fs;
                bottom = y- 2; // descent
                if (last_Y == y) {
                    if (Abs(last_X2 - x) < 200) {
                        m_CurrentBox.CheckLeft(x);
                        m_CurrentBox.CheckRight(right);
                    }
                    else {
                        NewBox(x,y,w,fs);
                    }
                }
                else if (Abs(last_Y - y) < 20) {
                    m_CurrentBox.CheckTop(top);
                    m_CurrentBox.CheckBottom(bottom);
                    m_CurrentBox.CheckLeft(x);
                    m_CurrentBox.CheckRight(right);
                }
                else {
                    NewBox(x,y,w,fs);
                }
                last_X1 = x;
                last_X2 = right;
                last_Y = y;
            }
            /// <summary>
            /// Merges every overlapping pair, repeating passes until one merges nothing, because a
            /// grown box may now overlap boxes it was already tested against. After a removal j
            /// stays put, since the next box has moved into that index.
            /// </summary>
            public void MergeOverlaps() {
                if (Count < 2) return;
                int i, j;
                bool again = true;
                while (again) {
                    i = 0;
                    again = false;
                    while (i < Count - 1) {
                        LayoutBox box1 = this[i];
                        j = i + 1;
                        while (j < Count) {
                            LayoutBox box2 = this[j];
                            if (box1.Overlaps(box2)) {
                                box1.Merge(box2);
                                m_Boxes.RemoveAt(j);
                                again = true;
                            }
                            else {
                                j++;
                            }
                        }
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// A text chunk with the position where it starts; Valid is cleared once Dump writes it, so
        /// a chunk is written under one box only. Sorting puts higher Y first, then smaller X.
        /// </summary>
        class TextRec : IComparable {
            private float m_X;
            private float m_Y;
            private string m_S;
            private bool m_Valid;
            private ScriptDirection m_Direction;
            public TextRec(float x, float y, string s) {
                m_X = x;
                m_Y = y;
                m_S = s;
                m_Valid = true;
            }
            public float X {get {return m_X;}}
            public float Y {get {return m_Y;}}
            public string S {
                get {return m_S;}
                set {m_S = value;}
            }
            public bool Valid {
                get {return m_Valid;}
                set {m_Valid = value;}
            }
            public ScriptDirection Direction {
                get {return m_Direction;}
                set {m_Direction = value;}
            }
            public int CompareTo(Object o) {
                if (o == null) return 1;
                if (o.GetType() != GetType()) throw new ArgumentException();
                TextRec t1 = this;
                TextRec t2 = (TextRec)o;
                if (t1.Y > t2.Y) return -1;
                if (t1.Y < t2.Y) return 1;
                if (t1.X < t2.X) return -1;
                if (t1.X > t2.X) return 1;
                return 0;
            }
        }

        /// <summary>
        /// Follows the PDF text state: tmx and tmy are the current text position, lx the start of
        /// the line, tmfs the font scale from Tm and tmfsh its horizontal form, tfs the size from
        /// Tf. Text collects in the open record m_Tr, which is closed and stored whenever a gap, a
        /// line change or a change of script direction is seen; Dump then writes the stored records
        /// by layout box.
        /// </summary>
        class TextRecs {
            /// <summary>
            /// dx_cutoff is the font scale divided by this, so a scale of 12 allows a gap of 8
            /// before a space is inserted.
            /// </summary>
            private const float DX_CUTOFF_DIVISOR = 1.5f;
            private ArrayList m_Recs;
            private TextRec m_Tr;
            private float xmin, xmax, ymin, ymax;
            public float tmx, tmy, tmfs, tmfsh, th, tc, tw, tfs, dx_cutoff, rxnw;
            public float lx;
            private float m_leading, m_leadingl;
            private float tmx_last, tmy_last;
            private ViewerForm m_View;
            private FontInfo m_Font;
            private ScriptDirection m_Direction;

            public TextRecs(ViewerForm view) {
                m_Recs = new ArrayList();
                m_Tr = null;
                xmin = 9e19f;
                xmax = -9e19f;
                ymin = 9e19f;
                ymax = -9e19f;
                tfs = 1;
                tmfs = 1;
                tmfsh = 1;
                dx_cutoff = tmfs / DX_CUTOFF_DIVISOR;
                th = 1;
                tc = 0;
                m_View = view;
                m_Direction = ScriptDirection.Unknown;
            }

            /// <summary>
            /// Measures s: each character advances fs times its font width per 1000 units plus tc
            /// times tmfsh, spaces add tw times tmfsh, and everything is scaled by hs. width is the
            /// full advance and widthnw the advance up to the last non-space; with fs 12, every
            /// width 500, tc 0, tw 2, tmfsh 1 and hs 1, "ab " gives 20 and 12. s2 returns the
            /// characters of s.
            /// </summary>
            public void DrawString(string s, float x, float y,FontInfo fi,float fs,float tmfsh,float tc,float tw, float hs, out float width,out float widthnw, out string s2) {
                width = 0;
                widthnw = 0;
                string rr;
                float dx = 0;
                s2 = "";
                int p, w;
                for (p = 0; p < s.Length; p++) {
                    rr = "";
                    rr += s[p];
                    s2 += rr[0];
                    if (fi.UseUnencodedWidths) {
                        w = fi.Width(rr[0]);
                    }
                    else {
                        w = fi.Width(s[p]);
                    }
                    dx = fs * w / 1000  + tc * tmfsh;
                    if (s[p] == ' ') {
                        dx = dx + tw * tmfsh;
                        width += dx * hs;
                    }
                    else {
                        width += dx * hs;
                        widthnw = width;
                    }
                }
            }
            private static float Abs(float x) {
                return (x < 0)?-x:x;
            }
            public float leading {
                get {return m_leading;}
                set {m_leading = value;}
            }
            public float leadingl {
                get {return m_leadingl;}
                set {m_leadingl = value;}
            }
            /// <summary>
            /// Starts a text object at the origin; no matrix is kept, so positions come only from
            /// Tm, Td, TD and T*.
            /// </summary>
            public void BT() {
                tmx = 0;
                tmy = 0;
                lx = 0;
                rxnw = 0;
            }
            public void ET() {
            }
            /// <summary>
            /// Opens a record at the current text position when none is open, so a record's
            /// position is where its first text was placed. Characters 18, 19 and 20 are replaced
            /// by quote marks.
            /// </summary>
            public void WriteText(string s) {
                if (m_Tr == null) {
                    m_Tr = new TextRec(tmx,tmy,"");
                }
                string r = s.Replace(Convert.ToChar(18),'\'');
                r = r.Replace(Convert.ToChar(19),'"');
                r = r.Replace(Convert.ToChar(20),'"');
                m_Tr.S += r;
            }
            public void Tf(FontInfo fi, float fsize) {
                m_Font = fi;
                tfs = fsize;
            }
            public void Tc(float cs) {
                tc = cs;
            }
            public void Tw(float ws) {
                tw = ws;
            }
            /// <summary>
            /// Tz 50 with tmfs 12 gives th 0.5 and tmfsh 6.
            /// </summary>
            public void Tz(float hs) {
                th = hs / 100;
                tmfsh = tmfs * th;
            }
            /// <summary>
            /// Sets both the line start and the current position. A non-positive fs keeps the
            /// previous scale, which also avoids dividing by it for th.
            /// </summary>
            public void Tm(float x, float y, float fs, float fsh) {
                lx = x;
                rxnw = x;
                tmx = x;
                tmy = y;
                if (fs > 0) {
                    tmfs = fs;
                    dx_cutoff = tmfs / DX_CUTOFF_DIVISOR;
                    tmfsh = fsh;
                    th = tmfsh / fs;
                }
            }
            /// <summary>
            /// Moves relative to the line start, scaling tx by tmfsh and ty by tmfs: with lx 72 and
            /// both scales 12, Td 2 -1.2 gives tmx 96 and lowers tmy by 14.4.
            /// </summary>
            public void Td(float x, float y) {
                tmx = lx + tmfsh * x;
                lx = tmx;
                rxnw = tmx;
                tmy = tmy + y * tmfs;
            }
            /// <summary>
            /// Like Td, but also sets the leading to -ty times tmfs, so with tmfs 12 a TD with ty
            /// -1.2 makes each later T* move down 14.4.
            /// </summary>
            public void TD(float x, float y) {
                tmx = lx + tmfsh * x;
                lx = tmx;
                rxnw = tmx;
                tmy = tmy + y * tmfs;
                leadingl = -y;
                leading = -y * tmfs;
            }
            /// <summary>
            /// Takes the leading as given, without scaling it by tmfs.
            /// </summary>
            public void TL(float l) {
                leading = l;
            }
            /// <summary>
            /// Moves down by the leading and back to the line start.
            /// </summary>
            public void T() {
                tmy = tmy - leading;
                tmx = lx;
            }
            /// <summary>
            /// Walks a TJ array string: strings go to Tj, which returns the index after their
            /// closing character, and each number n moves tmx by -n/1000 times tmfsh, so -250 with
            /// tmfsh 12 moves right 3 units. A string not starting with '[' is ignored.
            /// </summary>
            public void TJ(string s, LayoutBoxes boxes) {
                int ip;
                float dx;
                if (s[0] != '[') return;
                int i = 1;
                while (i < s.Length) {
                    while (i < s.Length && Char.IsWhiteSpace(s[i])) {i++;}
                    if (s[i] == '(') {
                        i = Tj(s,i,false,boxes);
                    }
                    else if (s[i] == '<') {
                        i = Tj(s,i,false,boxes);
                    }
                    else if (s[i] == ']') {
                        return;
                    }
                    else {
                        ip = i;
                        int n = 0;
                        if (s[i] == '-') {
                            i++;
                            n++;
                        }
                        while (i < s.Length && Char.IsWhiteSpace(s[i])) {i++;}
                        while (i < s.Length && (Char.IsDigit(s,i) || s[i] == '.')) {i++;n++;}
                        float adjustment = System.Convert.ToSingle(s.Substring(ip,n),NumberFormatInfo.InvariantInfo);
                        dx = -adjustment / 1000 * tmfsh;
                        tmx = tmx + dx;
                    }
                }
            }
            /// <summary>
            /// Decodes the string at s[first], places it at the current position and returns the
            /// index after its closing ')' or '&gt;'. The gap from the end of the previous run
            /// decides how the text joins the open record; then the layout box grows and tmx moves
            /// on by the full advance.
            /// </summary>
            public int Tj(string s, int first, bool noscan, LayoutBoxes boxes) {
                int ix;
                string rs;
                string s2;
                bool BackSlash;
                int i;
                int o,
                    q;
                char c, d;
                float width, widthnw;
                float dx;
                int skb = 0;
                // The effective size is the horizontal scale times the Tf size: 12 for an identity
                // matrix with Tf 12.
                float fontSize = tmfsh * tfs;
                o = 0;
                q = 0;
                // Each pair of hex digits forms one code mapped through GetText, so "<4142>" gives
                // the text for 0x41 and 0x42; code 0 and an odd trailing digit are dropped.
                if (s[first] == '<') {
                    s2 = "";
                    bool DoubleChar = true;
                    int code = 0;
                    ix = s.Length;
                    for (i = first + 1; i < s.Length; i++) {
                        c = s[i];
                        if (c == '>') {
                            ix = i;
                            break;
                        }
                        if (DoubleChar) {
                            if (Char.IsDigit(c)) {
                                code = (c - '0') << 4;
                            }
                            else if ('a' <= c && c <= 'f') {
                                code = (c - 'a' + 10) << 4;
                            }
                            else if ('A' <= c && c <= 'F') {
                                code = (c - 'A' + 10) << 4;
                            }
                            DoubleChar = false;
                        }
                        else {
                            if (Char.IsDigit(c)) {
                                code = code + c - '0';
                            }
                            else if ('a' <= c && c <= 'f') {
                                code = code + c - 'a' + 10;
                            }
                            else if ('A' <= c && c <= 'F') {
                                code = code + c - 'A' + 10;
                            }
                            if (code != 0) {
                                s2 += m_Font.GetText(code);
                            }
                            DoubleChar = true;
                        }
                    }
                }
                else {
                    s2 = "";
                    BackSlash = false;
                    ix = first;
                    for (i = first + 1; i < s.Length; i++) {
                        c = s[i];
                        d = '\0';
                        if (BackSlash) {
                            if (c == 'n') {
                                d = ' ';
                                BackSlash = false;
                            }
                            else if (c == 'r') {
                                d = ' ';
                                BackSlash = false;
                            }
                            else if (c == 't') {
                                d = ' ';
                                BackSlash = false;
                            }
                            else if (c == 'b') {
                                BackSlash = false;
                            }
                            else if (c == 'f') {
                                d = ' ';
                                BackSlash = false;
                            }
                            else if (c == '(') {
                                d = '(';
                                BackSlash = false;
                            }
                            else if (c == ')') {
                                d = ')';
                                BackSlash = false;
                            }
                            else if (c == '\\') {
                                d = '\\';
                                BackSlash = false;
                            }
                            else {
                                // Octal escapes of up to three digits map through GetChar: "\101"
                                // gives the character for code 65.
                                if (Char.IsDigit(c) && c != '8' && c != '9') {
                                    o++;
                                    q = (q << 3) + c - '0';
                                    if (o == 3) {
                                        d = m_Font.GetChar(q);
                                        BackSlash = false;
                                    }
                                }
                                else if (o > 0) {
                                    d = m_Font.GetChar(q);
                                    BackSlash = false;
                                }
                                else {
                                    BackSlash = false;
                                }
                            }
                        }
                        else if (c == '\\') {
                            BackSlash = true;
                            o = 0;
                            q = 0;
                        }
                        else if (c == ')') {
                            if (skb == 0) {
                                ix = i;
                                break;
                            }
                            skb--;
                        }
                        else {
                            // With noscan set, an unescaped '(' more than four characters from the
                            // end raises the depth so its matching ')' does not end the string.
                            if (c == '(') {
                                if (noscan)
                                 {
                                    if (i < s.Length - 4) {
                                        skb++;
                                    }
                                }
                            }
                            d = c;
                        }
                        if (d != '\0') {
                            s2 += d;
                        }
                    }
                }
                    // dx receives the full advance, used to move tmx, and width the advance
                    // without trailing spaces, used for the layout box.
                    DrawString(s2, tmx, tmy,m_Font,fontSize,tmfsh,tc,tw,th,out dx,out width,out rs);
                    float tm_dx = Abs(tmx - tmx_last);
                    float tm_dy = Abs(tmy - tmy_last);
                    ScriptDirection d2;
                    // White-space-only text keeps the current direction, so spaces never split a
                    // record.
                    if (Regex.IsMatch(rs,@"^\s+$")) {
                        d2 = m_Direction;
                    }
                    else {
                        d2 = FontInfo.GetScriptDirection(rs);
                    }
                    if (m_Direction == ScriptDirection.Unknown) {
                        m_Direction = d2;
                    }
                    // With fontSize 12 and dx_cutoff 8, after a run ending at x 100 on y 700: a
                    // run at x 105 is appended directly, one at x 112 gets a space first, and one
                    // at x 150 adds a space and starts a new record. A drop of more than 12 ends
                    // the record as a new line; a drop between about 8 and 12 joins with a space
                    // when within 20 units horizontally and ends the record otherwise.
                    if (m_Direction != d2) {
                        EndTextChunk(m_Direction);
                        m_Direction = d2;
                    }
                    else if (tm_dy > fontSize) {
                        WriteText(" ");
                        EndTextChunk(m_Direction);
                    }
                    else if (tm_dy > fontSize * 0.66f) {
                        if (tm_dx < 20) {
                            WriteText(" ");
                        }
                        else {
                            EndTextChunk(m_Direction);
                        }
                    }
                    else if (!(tm_dx < dx_cutoff)) {
                        if (tm_dx < 20) {
                            WriteText(" ");
                        }
                        else {
                            WriteText(" ");
                            EndTextChunk(m_Direction);
                        }
                    }
                    WriteText(rs);
                    boxes.LineOType(tmx,tmy,width,fontSize);
                    tmx = tmx + dx;
                    tmx_last = tmx;
                    tmy_last = tmy;
                return ix + 1;
            }
            public void EndTextChunk() {
                EndTextChunk(ScriptDirection.Unknown);  // Unknown just ends previous block
            }
            /// <summary>
            /// Stores the open record, with direction d unless d is Unknown, and widens the page's
            /// extents; nothing happens when no record is open.
            /// </summary>
            public void EndTextChunk(ScriptDirection d) {
                if (m_Tr != null) {
                    if (d != ScriptDirection.Unknown) {
                        m_Tr.Direction = d;
                    }
                    m_Recs.Add(m_Tr);
                    if (m_Tr.X < xmin) xmin = m_Tr.X;
                    if (m_Tr.X > xmax) xmax = m_Tr.X;
                    if (m_Tr.Y < ymin) ymin = m_Tr.Y;
                    if (m_Tr.Y > ymax) ymax = m_Tr.Y;
                    m_Tr = null;
                }
            }
            /// <summary>
            /// Reverses the character order; Dump applies it to right-to-left records.
            /// </summary>
            private string ReverseString(string s) {
            int n = s.Length;
            char[] arr = s.ToCharArray();
            char[] rev = new char[n];
            for (int i = 0; i < n; i++) {
               rev[i] = arr[n - i - 1];
            }
            return new string(rev);
            }
            /// <summary>
            /// Sorts the records top to bottom and left to right, then for each box after the first
            /// writes the records whose start lies inside it, followed by a newline. Runs of white
            /// space collapse to one space, and a leading space is dropped when the previous piece
            /// ended with one. Records inside no box are not written. The byte count written is
            /// added to curr_text_length and returned in next_text_length.
            /// </summary>
            public void Dump(EfsStreamWriter sw, LayoutBoxes boxes, long curr_text_length, out long next_text_length) {
                int j;
                int i, l1, l2;
                int h = 2048;
                byte[] bytes = new byte[h];
                next_text_length = curr_text_length;
                m_Recs.Sort();
                // A space before and after the page's text keeps it apart from neighbouring pages
                // in the output.
                sw.Write(" ");
                bool bad_back_ref = false;
                string s;
                bool lastendspace = false;
                for (i = 1; i < boxes.Count; i++) {
                    for (j = 0; j < m_Recs.Count; j++) {
                        TextRec rec = (TextRec)m_Recs[j];
                        if (!rec.Valid) continue;
                        if (boxes[i].Contains(rec.X,rec.Y)) {
                            // Each record's text goes through the character filter before its
                            // white space is collapsed.
                            s = Evbedex.Filter.FilterFunnyChars(rec.S);
                            s = Regex.Replace(s,@"\s+"," ");
                            if (rec.Direction == ScriptDirection.RightToLeft) {
                                s = ReverseString(s);
                            }
                            if (lastendspace && s.Length > 0 && s[0] == ' ') {
                                l2 = s.Length - 1;
                                l1 = 1;
                            }
                            else {
                                l2 = s.Length;
                                l1 = 0;
                            }
                            if (s.Length > 0) {
                                lastendspace = s[s.Length - 1] == ' ';
                            }
                            // The text is encoded into the 2048-byte buffer piece by piece until
                            // it is used up; two pieces in a row that encode nothing throw, so the
                            // loop cannot spin.
                            while (l2 > 0) {
                                int k = StandardFonts.GetBytes(s, l1, l2, bytes, 0);
                                if (bad_back_ref && k == 0) {
                                    throw (new Exception("character encoding failed"));
                                }
                                bad_back_ref = (k == 0);
                                next_text_length += k;
                                sw.Write(bytes,0,k);
                                l1 += k;
                                l2 -= k;
                            }
                            rec.Valid = false;
                        }
                    }
                    sw.Write("\n");
                }
                sw.Write(" ");
            }
        }
    }
}
