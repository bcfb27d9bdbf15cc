/*
 * Turns one indexed item, held in s_InfoE, into a text stream in the Efs store and records it
 * through FileInfoDB. CreateTxt2File first finds or extracts the source, which may be an email, an
 * Outlook attachment, a folder, a zip member or a plain file, and then picks an extractor by the
 * file name. Most extractors write plain text to an intermediate "t<iNum>.il" file under
 * IndexDirPath. convert_txt_to_txt2 reads that file back, writes the entry's serialized info as a
 * length-prefixed resource fork, and then writes cleaned, de-hyphenated lines to the
 * EfsStreamWriter. RunIFilter drives a Windows IFilter through COM interop, htmlFilter strips tags
 * and entities, and ExtractZip copies one archive member out. Afterwards a non-empty Efs file is
 * promoted, an empty one is deleted, the Result field reports success, and temporary zip and
 * attachment copies are removed.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Evbedex
{
    /// <summary>
    /// Holds the context for filtering one entry. Construct it with the store, database wrapper,
    /// info table, builder and entry, call CreateTxt2File, then read Result, which that method
    /// sets.
    /// </summary>
    public class Filter
    {
        const int iSIZE_CUTOFF          = 10000000;       // size in bytes
        /// <summary>
        /// Minimum length of a run of acceptable characters. Lines at least this long keep only
        /// such runs, while shorter lines are kept only when they consist entirely of acceptable
        /// characters.
        /// </summary>
        const int minRunMatch            = 32;
        private Efs Efs;
        private DatabaseWrapper DBW;
        private FileInfoDB Info;
        private Builder B;
        /// <summary>
        /// The entry being filtered. CreateTxt2File and convert_txt_to_txt2 rewrite its path,
        /// title, subtitle and attempt count in place, so the caller sees those changes on the same
        /// object.
        /// </summary>
        private InfoEntry s_InfoE;
        /// <summary>
        /// Directory that holds the intermediate "t&lt;iNum&gt;.il" text file, which the extractors
        /// write and convert_txt_to_txt2 reads.
        /// </summary>
        private string IndexDirPath;
        /// <summary>
        /// Passed unchanged to Info.Promote when the written Efs file is non-empty.
        /// </summary>
        bool Promote;
        /// <summary>
        /// Set false by the constructor and at the start of CreateTxt2File. It turns true only when
        /// a conversion succeeds or an existing Efs entry validates.
        /// </summary>
        public bool Result;

        public Filter(Efs efs, DatabaseWrapper dbw, FileInfoDB info, Builder b, InfoEntry s_infoE, string indexDirPath, bool promote)
        {
            Efs             = efs;
            DBW             = dbw;
            Info            = info;
            B               = b;
            s_InfoE         = s_infoE;
            IndexDirPath    = indexDirPath;
            Promote         = promote;
            Result          = false;
        }

        static Regex goodCharRun    = new Regex("[\u0003\t-\r -~\u00A0-\u00FF\u0100-\uFFFD]{" + (minRunMatch).ToString() + @",}");
        /// <summary>
        /// Anchored at both ends, so a string matches only when it is non-empty and every character
        /// is in the acceptable set. An empty line therefore fails.
        /// </summary>
        static Regex goodChars      = new Regex("^[\u0003\t-\r -~\u00A0-\u00FF\u0100-\uFFFD]+$");
        /// <summary>
        /// Matches a word at the very end of a line that ends in a hyphen, such as "inter-" in "the
        /// inter-". The word is carried over and joined to the next line.
        /// </summary>
        Regex regLastWordHyphenated = new Regex(@"[A-Za-z0-9_]+-$");

        /// <summary>
        /// Collapses long runs of -, _, *, + and . to three characters, removes apostrophes and
        /// folds any whitespace run into one space. For example, "a----b   library's" becomes
        /// "a---b librarys".
        /// </summary>
        public static string FilterFunnyChars(string s)
        {
            string ds = s;
            
            ds = Regex.Replace(ds, @"----+",    @"---");
            ds = Regex.Replace(ds, @"____+",    @"___");
            ds = Regex.Replace(ds, @"\*\*\*+",  @"***");
            ds = Regex.Replace(ds, @"\+\+\+\++", @"+++");
            ds = Regex.Replace(ds, @"\.\.\.\.+", "...");
            ds = Regex.Replace(ds, @"\'",         "");    // do this to make "library's" come out as "library"
            
            ds = Regex.Replace(ds, @"\v",     " ");
            ds = Regex.Replace(ds, @"\s+",     " ");
            ds = Regex.Replace(ds, @"  +",   " ");

            return ds;
        }

        /// <summary>
        /// Capacity of each GetText call in UTF-16 characters. RunIFilter allocates twice this many
        /// bytes per chunk.
        /// </summary>
        private class BuffSizeForChunk
        {
            public const Int32 BuffSize = 1024;
        }

        /// <summary>
        /// HRESULT codes returned by the IFilter methods. RunIFilter tests only FILTER_OK and
        /// FILTER_S_LAST_TEXT, and any other value ends its loops.
        /// </summary>
        protected class IFILTER_RETURNED_VALUES
        {
            public static int FILTER_OK						= 0;                    // indicates no error occurred
            public static uint FILTER_E_NO_MORE_TEXT		    = 0x80041701;		// no more chunks of text available in object
            public static uint FILTER_E_NO_TEXT				= 0x80041705;		// no text available in object
            public static uint FILTER_S_LAST_TEXT			    = 0x00041709;        // Last chunk fo this value
            public static uint FILTER_E_NO_MORE_VALUES		    = 0x80041702;		// no more values available in chunk
            public static uint FILTER_E_NO_VALUES			    = 0x80041706;		// no values available in chunk
            public static uint FILTER_S_LAST_VALUES			    = 0x0004170A;		// Last chunk of these values
            public static uint FILTER_E_PASSWORD				= 0x8004170B;		// password required to access doc
            public static uint FILTER_E_ACCESS				    = 0x80041703;		// unable to access object
            public static uint FILTER_E_END_OF_CHUNKS		    = 0x80041700;		// no (more) chunks available in document 
            public static uint FILTER_E_EMBEDDING_UNAVAILABLE	= 0x80041707;      // no embedded objects available
            public static uint FILTER_E_LINK_UNAVAILABLE		= 0x80041708;      // no links available
            public static uint FILTER_E_UNKNOWNFORMAT           = 0x8004170C;      // unable to load correct ifilter
            public static uint FILTER_W_MONIKER_CLIPPED		    = 0x00041704;
        }
        
        /// <summary>
        /// Field layout of the native PROPSPEC, kept so that STAT_CHUNK marshals at the native
        /// size. Its private fields are not read by any code here.
        /// </summary>
        protected struct PROPSPEC
        {
            private UInt32 ulKind;
            private UInt32 propid;
            private IntPtr lpwstr;
        }

        /// <summary>
        /// Flags for IFilter.Init. RunIFilter passes only IFILTER_INIT_APPLY_INDEX_ATTRIBUTES.
        /// </summary>
        [System.Flags]
        protected enum IFILTER_INIT : int
        {
            IFILTER_INIT_CANON_PARAGRAPHS   = 1,
            IFILTER_INIT_HARD_LINE_BREAKS   = 2,
            IFILTER_INIT_CANON_HYPHENS      = 4,
            IFILTER_INIT_CANON_SPACES       = 8,
            IFILTER_INIT_APPLY_INDEX_ATTRIBUTES = 16,
            IFILTER_INIT_APPLY_CRAWL_ATTRIBUTES = 256,
            IFILTER_INIT_APPLY_OTHER_ATTRIBUTES = 32,
            IFILTER_INIT_INDEXING_ONLY      = 64,
            IFILTER_INIT_SEARCH_LINKS       = 128,
            IFILTER_INIT_FILTER_OWNED_VALUE_OK = 512
        }

        /// <summary>
        /// Output flags that Init fills in through its ref parameter. RunIFilter ignores the value
        /// it gets back.
        /// </summary>
        [System.Flags]
		protected enum IFILTER_FLAGS : int
		{
			IFILTER_FLAGS_OLE_PROPERTIES	= 1
		}

		[ComImport]
		[System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[System.Runtime.InteropServices.Guid("00000000-0000-0000-C000-000000000046")]

		private interface IUnknown
		{
			[PreserveSig]
			IntPtr QueryInterface([System.Runtime.InteropServices.In] ref System.Guid riid, [System.Runtime.InteropServices.Out] out IntPtr pVoid);
			[PreserveSig]
			IntPtr AddRef();
			[PreserveSig]
			IntPtr Release();
		}
		
        /// <summary>
        /// A property-set GUID plus a PROPSPEC. It is embedded in STAT_CHUNK as the chunk's
        /// attribute.
        /// </summary>
        protected struct FULLPROPSPEC
        {
            private Guid guidPropSet;
            private PROPSPEC psProperty;
        }

        /// <summary>
        /// Kind of break that precedes a chunk. RunIFilter does not look at it, so chunk text is
        /// written back to back with no separator added.
        /// </summary>
        protected enum CHUNK_BREAKTYPE : int
        {
            CHUNK_NO_BREAK      = 0,
            CHUNK_EOW           = 1,
            CHUNK_EOS           = 2,
            CHUNK_EOP           = 3,
            CHUNK_EOC           = 4
        }


		/// <summary>
		/// Whether a chunk carries text or a property value. RunIFilter does not check it and asks
		/// every chunk for text.
		/// </summary>
		[System.Flags]
        protected enum CHUNKSTATE : int
        {
            CHUNK_TEXT                  = 1,
            CHUNK_VALUE                 = 2,
            CHUNK_FILTER_OWNED_VALUE    = 4
        }

        /// <summary>
        /// Filled by GetChunk. RunIFilter only needs the call to advance to the next chunk and
        /// discards the contents.
        /// </summary>
        protected struct STAT_CHUNK
        {
            private UInt32					    idChunk;
            private CHUNK_BREAKTYPE				breakType;
            private CHUNKSTATE					flags;
            private UInt32						locale;
            private FULLPROPSPEC				attribute;
            private UInt32						idChunkSource;
            private UInt32						cwcStartSource;
            private UInt32						cwcLenSource;
        }

        /// <summary>
        /// COM view of IFilter declaring only Init, GetChunk and GetText, in that order.
        /// PreserveSig makes each method return its raw HRESULT as a uint instead of throwing on
        /// failure.
        /// </summary>
        [ComVisible(true), 
		    CLSCompliant(false),
		    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		    Guid("89BCB740-6119-101A-BCB7-00DD010655AF")]
	    protected interface IFilter 
	    {
		    [MethodImpl(MethodImplOptions.PreserveSig)]
		    UInt32 Init(	
			    [MarshalAs(UnmanagedType.U4)] IFILTER_INIT grfFlags,
			    uint cAttributes,
			    IntPtr aAttributes,
			    [MarshalAs(UnmanagedType.U4)]ref IFILTER_FLAGS pdwFlags
			    );

		    [MethodImpl(MethodImplOptions.PreserveSig)]
		    UInt32 GetChunk([MarshalAs(UnmanagedType.Struct)] out STAT_CHUNK pStat);

		    /// <summary>
		    /// pcwcBuffer goes in as the buffer capacity in characters and comes back as the number
		    /// of characters written to awcBuffer.
		    /// </summary>
		    [MethodImpl(MethodImplOptions.PreserveSig)]
		    UInt32 GetText(
			    ref int pcwcBuffer,
			    IntPtr awcBuffer);
	    }

        /// <summary>
        /// Asks the system for the IFilter registered for the file's type. The interface comes back
        /// through ppIUnk and the return value is an HRESULT.
        /// </summary>
        [DllImport("query.dll", EntryPoint = "LoadIFilter", CharSet = CharSet.Unicode)]
		private static extern int LoadIFilter(
			string pwcsPath,
            IntPtr pUnkOuter,
			ref IFilter ppIUnk);

        public Hashtable GetPdfInfoHash(string pathname)
        {
            string info = "";
            string[] infoLines = Regex.Split(info, @"[\n\r]+");
            string[] pair;
            Hashtable infoHash = new Hashtable();

            foreach(string line in infoLines)
            {
                if (line.IndexOf(":") >= 0)
                {
                    pair = Regex.Split(line, @":[ \t]*");
                    pair[0] = pair[0].ToLower();
                    if (!infoHash.Contains(pair[0]))
                    {
                        pair[1]         = Regex.Replace(pair[1], @"""", "");
                        pair[1]         = Regex.Replace(pair[1], @"[ \t\f]+", @" ");
                        infoHash[pair[0]] = pair[1];
                    }
                }
            }
            return infoHash;
        }

        /// <summary>
        /// Converts with no size limit. truncate is false, so the truncated flag is produced and
        /// then discarded.
        /// </summary>
        private bool convert_txt_to_txt2(InfoEntry info, FileInfo txt, EfsStreamWriter swTxt2, bool utf8)
        {
            return convert_txt_to_txt2(info, txt, swTxt2, utf8, false, out bool truncated);
        }

        /// <summary>
        /// Converts with the user's IndexFilterLimit in force and reports whether the output
        /// stopped early.
        /// </summary>
        private bool convert_txt_to_txt2(InfoEntry info, FileInfo txt, EfsStreamWriter swTxt2, bool utf8, out bool truncated)
        {
            return convert_txt_to_txt2(info, txt, swTxt2, utf8, true, out truncated);
        }

        /// <summary>
        /// Picks an encoding, may derive a title for the entry, writes the entry info as a resource
        /// fork and then writes every usable line to swTxt2. It returns false only when the file is
        /// missing, cannot be opened or is empty. Exceptions raised after that point are logged and
        /// the method still returns true.
        /// </summary>
        private bool convert_txt_to_txt2(InfoEntry info, FileInfo txt, EfsStreamWriter swTxt2, bool utf8, bool truncate, out bool truncated)
        {
            string ln;
            // ln_prefix holds the start of a word that was hyphenated at the end of an earlier
            // line, and it is prepended to the next line written. ln_postfix collects that word
            // while the current line is processed.
            string ln_prefix    = "";
            string ln_postfix   = "";
            string ln2;
            FileStream fs;
            Encoding encoding;
            byte[] fileLead = new byte[3];
            truncated       = false;
            Int32 nLeadLen;
            Int64 fileLength;
            StreamReader sr = null;
            fileLength = 0;
            
            // FileInfo caches its state, and the extractor may have written the file after this
            // object was created. Without the refresh, Exists could report a stale answer.
            txt.Refresh();
            if (!txt.Exists)
                return false;

            ln_prefix   = "";
            ln_postfix  = "";
            
            try 
            {
                // read the first 160 characters (presumably these will contain a title)
                const int nTITLESIZE = 160;

                //BOM
                //Unicode;                big endian         = { 0xfe, 0xff }
                //Unicode (UTF-8);                           = { 0xef, 0xbb, 0xbf }
                //Unicode;                little endian      = { 0xff, 0xfe } or  { 0xff, 0xfe, 0x00, 0x00 } (from spec) 
                //Unicode (UTF-32);                          = { 0xff, 0xfe, 0x00, 0x00 } or { 0x00, 0x00, 0xfe, 0xff }  (from spec) 
                //Unicode (UTF-7);        utf7 too           = { 0x2b, 0x2f, 0x76, x}
                // 0x38 0x39 or 0x2b 0x39 or 0x2b 0x2f or 0x2b 0x38
                

                // go through first 3 bytes to find the byte order mark
                
                try{
                    fs = new FileStream(txt.FullName, FileMode.Open, FileAccess.Read);
                } catch {
                    return false;
                }
                // Only three bytes are read, which is enough for the two- and three-byte byte
                // order marks checked below. The stream is closed before the text is reopened
                // through a StreamReader.
                nLeadLen = fs.Read(fileLead, 0, 3);
                fs.Close();
                // An empty file writes nothing, not even the resource fork. CreateTxt2File then
                // writes the fork itself because WroteResourceFork stays false.
                if (nLeadLen < 1)
                    return false;

                // utf8 is passed as true for text produced by the extractors here. Otherwise a
                // one-byte file is read as ASCII, FE FF selects big-endian UTF-16, FF FE selects
                // little-endian UTF-16, and anything else falls to Encoding.Default.
                // StreamReader(Stream, Encoding) still detects a byte order mark on its own, so
                // this choice matters most for files without one.
                if (utf8)
                    encoding    = Encoding.UTF8;
                else if (nLeadLen < 2)
                    encoding    = Encoding.ASCII;
                else if (nLeadLen < 3)
                {
                    if (fileLead[0] == 0xFE && fileLead[1] == 0xFF)
                        encoding    = Encoding.BigEndianUnicode;
                    else if (fileLead[0] == 0xFF && fileLead[1] == 0xFE)
                        encoding    = Encoding.Unicode;
                    else
                        encoding    = Encoding.Default;
                }
                else
                {
                    if (fileLead[0] == 0xFE && fileLead[1] == 0xFF)
                        encoding    = Encoding.BigEndianUnicode;
                    else if (fileLead[0] == 0xFF && fileLead[1] == 0xFE)
                        encoding    = Encoding.Unicode;
                    else if (fileLead[0] == 0xEF && fileLead[1] == 0xBB && fileLead[2] == 0xBF)
                        encoding    = Encoding.Unicode;
                    else
                        encoding    = Encoding.Default;
                }

                char[] buffer;
                Int32 bufferSize;

              
                // A title is taken from the text only when the entry has none. Up to 160
                // characters are read, {%...} markers are removed, and the first run of at least
                // 32 acceptable characters is kept. Whitespace is then collapsed and the result is
                // cut to 80 characters. If no such run exists, the match is empty and the title is
                // left unchanged.
                if (info.sTitle == "Untitled" || info.sTitle == "") 
                {
                    buffer = new Char[nTITLESIZE];
                    sr      = new StreamReader(txt.OpenRead(), encoding);
                    bufferSize  = sr.Read(buffer, 0, nTITLESIZE);

                    string buffString = new string(buffer, 0, Math.Min(nTITLESIZE + 40, bufferSize));
                    // Strips markers of the form makeTag produces, such as "{%not}", "{%author}"
                    // and the bare "{%}", so that tag names do not end up in the title.
                    buffString = Regex.Replace(buffString, @"\{\%[a-z0-9_]*\}", "");
                    buffString = goodCharRun.Match(buffString).ToString();
                    buffString = Regex.Replace(buffString, @"\s+", " ");
                    buffString = buffString.Substring(0, Math.Min(80, buffString.Length));
                    sr.Close();
                    
                    // Cuts back to the last space so the title does not end mid-word; for example,
                    // "Annual report of the soc" becomes "Annual report of the". A string with no
                    // space after its first character is kept whole.
                    int lastwpos = buffString.LastIndexOf(" ");
                    if (lastwpos > 0)
                        buffString = buffString.Substring(0, lastwpos);
                    
                    buffString = buffString.Trim();
                    buffString = Regex.Replace(buffString, @"[\s]+", @" ");

                    if (buffString.Length > 0)
                        info.sTitle = buffString;
                }

                // write out the info tag pair
                byte[] pcBody1  = new byte[Efs.MAX_RESOURCE_FORK_SIZE];
                // The info record is encoded into pcBody1 starting at offset 2, and the count
                // GetBytes returns is stored in front as a little-endian 16-bit value. A 300-byte
                // record, for example, starts with 0x2C, 0x01, and length + 2 bytes are written.
                string sInfo    =  s_InfoE.ToString();
                int length      = PdfTools.StandardFonts.GetBytes (sInfo, 0, sInfo.Length, pcBody1, 2);
                pcBody1[0]      = (byte) (length & 0xff);
                pcBody1[1]      = (byte)((length >> 8) & 0xff);
                swTxt2.WriteResource(pcBody1, 0, length + 2, 0);

                // A fresh reader starts again at the beginning of the file, because the title read
                // above consumed the first characters of the earlier reader.
                sr          = new StreamReader(txt.OpenRead(), encoding);

                swTxt2.Write(" ");

                // now convert each line into an index segment
                Match m;
                while((ln = sr.ReadLine()) != null)
                {
                    // Lines shorter than minRunMatch are kept whole only when every character is
                    // acceptable. A rejected line leaves ln_prefix alone, so a word split before
                    // it still joins the next line that is kept.
                    if (ln.Length < minRunMatch)
                    {
                        m = goodChars.Match(ln);
                        if (m.Length > 0) 
                        {
                            ln2 = ln;
                        } else {
                            ln_postfix = "";
                            continue;
                        }
                    } else {
                        // Longer lines keep only their runs of 32 or more acceptable characters,
                        // joined with no separator. Shorter stretches between runs, such as a
                        // 10-character word between binary bytes, are dropped.
                        m   = goodCharRun.Match(ln);
                        if (m.Length > 0) 
                        {
                            ln2 = "";
                            while (m.Length > 0) 
                            {
                                ln2 += m.Value;
                                m = m.NextMatch();
                            }
                        } else {
                            ln_postfix = "";
                            continue;
                        }
                    }

                    ln2 = FilterFunnyChars(ln2);

                    // When the cleaned line ends in letters followed by a hyphen, that last word
                    // without its hyphen moves into ln_postfix. The word and any trailing spaces
                    // are then removed from the line. For example, "the inter-" is written as
                    // "the", and the next line "national law" is written as "international law".
                    if (Regex.IsMatch(ln2, @"[a-zA-Z]+-$")) 
                    {
                        Match m2 = regLastWordHyphenated.Match(ln2);
                        ln_postfix = Regex.Replace(m2.Value, @"-$", "");
                        ln2 = regLastWordHyphenated.Replace(ln2, "");
                        ln2 = Regex.Replace(ln2, @" +$", "");
                    }

                    swTxt2.WriteLine(ln_prefix + ln2);
                    // Counts characters rather than bytes, and does not count line breaks.
                    fileLength += ln_prefix.Length + ln2.Length;

                    // The check runs after a line has been written, so the output can exceed
                    // IndexFilterLimit by up to one line. It applies only when truncate is true.
                    if (UserPrefs.user.IndexFilterLimitOn && fileLength > UserPrefs.user.IndexFilterLimit &&  truncate) 
                    {
                        truncated = true;
                        break;
                    }
                    // Hands the carried word to the next line and clears the slot, so it is
                    // prepended exactly once.
                    ln_prefix = ln_postfix;
                    ln_postfix = "";
                }
                swTxt2.Write(" ");
            } 
            catch (Exception e)
            {
                // Errors while reading or writing are logged with the entry's path. Whatever was
                // already written stays in swTxt2, and the method still returns true.
                Log.Exception(s_InfoE.sPath + ": " + e.Message);
            }
            finally
            {
                // The reader is closed on every path, including when an exception occurred partway
                // through the loop.
                if (sr != null)
                    sr.Close();
            }
            return true;
        }

        /// <summary>
        /// Finds the source for s_InfoE according to its type. For an entry with a negative iNum it
        /// extracts the text and writes a new Efs file; for any other entry it only validates the
        /// existing Efs entry. Result holds the outcome either way, and any temporary copy is
        /// deleted at the end.
        /// </summary>
        public void CreateTxt2File()
        {
            FileInfo sfile;
            FileInfo dfile;
            DirectoryInfo sdir;
            bool sourceExists;
            EfsFileInfo EfsFile;
            EfsStreamWriter swTxt2  = null;
            string title;
            bool fromiFilter, truncated;

            // FileSel supplies extra file-name patterns that are treated as plain text, alongside
            // Constants.regTxtFile.
            FileSel fileSel = new FileSel();
            
            sfile = null;

            // Email entries are not checked here. The mail itself is read later by
            // OutlookMail.Filter.
            if (s_InfoE.eType == InfoEntry.Type.Email)
            {
                B.CurrentTask   = "Looking up email item " + s_InfoE.sTitle;
                sourceExists    = true;     //assumes email index entries are good
            }
            else if (s_InfoE.eType == InfoEntry.Type.Attachment)
            {    
                B.CurrentTask   = "Extracting Attchment " + s_InfoE.sPath + ".";

                // use an interop com object to extract attachment file to known location
                OutlookMail om  = new OutlookMail();
                // The returned path replaces sPath, and sSubTitle is filled through the out
                // parameter. An empty path is treated as a missing source.
                s_InfoE.sPath   = om.writeAttachment(s_InfoE.sMailID, out s_InfoE.sSubTitle);
                om.Close();

                if (s_InfoE.sPath.Length > 0)
                {
                    sfile           = new FileInfo(s_InfoE.sPath);
                    sourceExists    = true;
                } 
                else 
                {
                    sourceExists    = false;
                }
            }
            else if (s_InfoE.eType == InfoEntry.Type.Folder)
            {
                B.CurrentTask   = "Looking up folder " + s_InfoE.sPath + ".";
                sdir = new DirectoryInfo(s_InfoE.sPath);
                sourceExists    = sdir.Exists;
            }
            else if (s_InfoE.eType == InfoEntry.Type.ZipItem)
            {
                B.CurrentTask   = "Exracting Zip item " + s_InfoE.sPath;
                // The zip member is copied to a fixed temp path named after the entry's Filename.
                // sAltPath keeps the "archive\\member" path so it can be restored after filtering.
                sourceExists    = ExtractZip(s_InfoE.sPath, Constants.sIndexData + @"\temp\" + s_InfoE.Filename);
                if (sourceExists)
                {
                    s_InfoE.sAltPath   = s_InfoE.sPath;       // replace path with new path
                    s_InfoE.sPath      = Constants.sIndexData + @"\temp\" + s_InfoE.Filename;
                    sfile              = new FileInfo(s_InfoE.sPath);
                    sourceExists       = sfile.Exists;
                }
            } else {
                B.CurrentTask   = "Looking up source file " + s_InfoE.sPath + ".";
                sfile           = new FileInfo(s_InfoE.sPath);
                sourceExists    = sfile.Exists;
            }
            
            Result = false;
            truncated = false;

            if (sourceExists)
            {
                if (s_InfoE.iNum < 0)
                {
                    if (s_InfoE.eType == InfoEntry.Type.File  || s_InfoE.eType == InfoEntry.Type.ZipItem)
                    {
                        B.CurrentTask = "Filtering " + s_InfoE.sPath;
                        Log.ExtendedMsg("A", "Filtering " + s_InfoE.sPath);

                    } else if (s_InfoE.eType == InfoEntry.Type.Folder) {
                        B.CurrentTask = "Filtering " + s_InfoE.sPath;
                        Log.ExtendedMsg("A", "Filtering folder " + s_InfoE.sPath);
                    } else {
                        B.CurrentTask = "Filtering email subject: " + s_InfoE.sTitle;
                    }
                    
                    // Shows the task text set above along with the batch progress.
                    B.show_indexing_status(Info, Info.BatchProgress);
                    
                    // efsNum records the new Efs file's number so that, after the writer closes,
                    // the same file can be reopened to check its length and then be promoted or
                    // deleted.
                    EfsFile     = new EfsFileInfo(this.Efs);

                    // Removes any earlier intermediate file. If an extractor then writes nothing,
                    // convert_txt_to_txt2 finds no file and returns false instead of reading old
                    // text.
                    dfile       = new FileInfo(IndexDirPath + @"\t" + s_InfoE.iNum.ToString() + ".il");
                    if (dfile.Exists) 
                        dfile.Delete();
                    
                    // Only entries with supported content get an Efs file. For others, Result
                    // stays false and only the title is normalised below.
                    if (s_InfoE.bSupportedContent) 
                    {
                        swTxt2      = new EfsStreamWriter(this.Efs);
                        int efsNum  = EfsFile.Num;

                        swTxt2.Open(EfsFile);
                        try 
                        {
                            if (s_InfoE.eType == InfoEntry.Type.Email)
                            {
                                OutlookMail om = new OutlookMail();
                                // OutlookMail.Filter writes the message text to dfile and returns
                                // the title and subtitle through out parameters. The text is
                                // converted only when it reports success.
                                if (om.Filter(s_InfoE.sMailID, s_InfoE.sMailHint, dfile.FullName, out s_InfoE.sTitle, out s_InfoE.sSubTitle))
                                {
                                    Result = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true); 
                                    dfile.Delete();
                                }
                                om.Close();
                            } 
                            else if (s_InfoE.eType == InfoEntry.Type.Folder) 
                            {
                                // folders have no content to filter
                            } 
                            else if (Constants.regPdfFile.IsMatch(sfile.Name))
                            {
                                // If the user enables IFilter-first and it works, its .il output
                                // is converted. Otherwise PdfExtractor writes straight to swTxt2;
                                // its title replaces the entry's title unless it is blank, with
                                // double quotes removed, and Result is set true.
                                if (TryIFilter(s_InfoE, out truncated))
                                {
                                    Result      = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true);
                                    dfile.Delete();
                                }
                                else
                                {
                                    PdfTools.PdfExtractor pdfExtractor = new PdfTools.PdfExtractor();
                                    pdfExtractor.ExtractPdf(s_InfoE, swTxt2, out title, out truncated);
                                    if (!Regex.IsMatch(title, @"^\s*$"))
                                        s_InfoE.sTitle = Regex.Replace(title, @"""", "");
                                    Result      = true;
                                }
                            }
                            else if (Constants.regMp3File.IsMatch(sfile.Name))
                            {
                                // ID3Info is the fallback and is given dfile's path along with the
                                // entry's title slot. The result is converted with utf8 false, so
                                // its encoding is chosen from the leading bytes.
                                if (!TryIFilter(s_InfoE, out truncated))
                                    new ID3Info(s_InfoE, dfile.FullName, out s_InfoE.sTitle);

                                Result      = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, false);
                                dfile.Delete();
                            }
                            else if (fileSel.IsMatch(sfile.Name) || Constants.regTxtFile.IsMatch(sfile.Name)) 
                            {
                                // Plain text is converted straight from the source file with the
                                // size limit applied. Because the source is not an intermediate
                                // file, it is not deleted.
                                Result      = convert_txt_to_txt2(s_InfoE, sfile, swTxt2, false, out truncated);
                            }
                            else if (Constants.regHTMLFile.IsMatch(sfile.Name))
                            {
                                // If the IFilter is disabled or fails, htmlFilter writes the .il
                                // file instead. Either way the file is read back as UTF-8.
                                fromiFilter = TryIFilter(s_InfoE, out truncated);
                                if (!fromiFilter)
                                    htmlFilter(s_InfoE.sPath, dfile.FullName, out truncated); 

                                Result      = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true);
                                dfile.Delete();
                            }
                            else if (Constants.regMHTFile.IsMatch(sfile.Name))
                            {
                                fromiFilter = TryIFilter(s_InfoE, out truncated);
                                if (!fromiFilter)
                                {
                                    // MimeFilter decodes the archive into a sibling file with a
                                    // "_" prefix. htmlFilter turns that file into the .il text,
                                    // and the sibling file is then deleted.
                                    MimeFilter mHF = new MimeFilter(s_InfoE.sPath, dfile.DirectoryName + @"\_" + dfile.Name);
                                    mHF.Close();
                                    htmlFilter(dfile.DirectoryName + @"\_" + dfile.Name, dfile.FullName, out truncated);
                                    File.Delete(dfile.DirectoryName + @"\_" + dfile.Name);
                                }

                                Result      = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true);
                                dfile.Delete();
                            }
                            else if (Constants.regWpdFile.IsMatch(sfile.Name))
                            {
                                // If the IFilter is disabled or fails, WordPerfectFilter writes
                                // the .il file instead.
                                fromiFilter = TryIFilter(s_InfoE, out truncated);
                                if (!fromiFilter) 
                                    new WordPerfectFilter(s_InfoE.sPath, dfile.FullName, out truncated);
                           
                                Result      = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true);
                                dfile.Delete();
                            }
                            else
                            {
                                bool runiFilter;
                                
                                try 
                                {
                                    // For any other type the IFilter runs whatever the
                                    // IFilterFirstOn setting is. An exception reaches the outer
                                    // catch and is logged, leaving Result false.
                                    runiFilter  = RunIFilter(s_InfoE.sPath, IndexDirPath + @"\t" + s_InfoE.iNum.ToString() + ".il", out truncated);
                                }
                                catch (Exception e)
                                {
                                    runiFilter   = false;
                                    throw e;
                                }
                                
                                if (runiFilter) 
                                {
                                    dfile        = new FileInfo(IndexDirPath + @"\t" + s_InfoE.iNum.ToString() + ".il");
                                    Result       = convert_txt_to_txt2(s_InfoE, dfile, swTxt2, true);
                                    dfile.Delete();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(s_InfoE.sPath + ": " + e.Message);
                        }
                        
                        // Ensures that the entry info is stored even when no conversion wrote it,
                        // for example for folders, empty files or failed extractions. It uses the
                        // same length-prefixed format as convert_txt_to_txt2, with iIndexAttempts
                        // set to 3 first so that value is part of the record.
                        if (!swTxt2.WroteResourceFork) 
                        {
                            s_InfoE.iIndexAttempts  = 3;
                            
                            byte[] pcBody1          = new byte[Efs.MAX_RESOURCE_FORK_SIZE];
                            string sInfo            = s_InfoE.ToString();
                            int length              = PdfTools.StandardFonts.GetBytes (sInfo, 0, sInfo.Length, pcBody1, 2);
                            pcBody1[0]              = (byte) (length & 0xff);
                            pcBody1[1]              = (byte)((length >> 8) & 0xff);
                            swTxt2.WriteResource(pcBody1, 0, length + 2, 0);
                        }
                        
                        // Records on the writer whether any extractor stopped at the size limit.
                        // Close follows so the Efs file is complete before it is reopened.
                        swTxt2.Truncated = truncated;
                        swTxt2.Write(" \n");
                        swTxt2.Close();

                        EfsFile         = new EfsFileInfo(this.Efs, efsNum);
                        
                        // A non-empty file is promoted into the database under efsNum. An empty
                        // one is removed from the store, unless the entry was marked abandoned.
                        if (EfsFile.Length > 0) 
                        {
                            Info.Promote(s_InfoE, efsNum, DBW, Promote);
                        } 
                        else if (!s_InfoE.Abandoned) 
                        {
                            this.Efs.DeleteFile(efsNum);
                        }
                        
                        // A failed conversion stores the maximum attempt count through
                        // Info.UpdateAttempts.
                        if (!Result) //unsucessful at indexing this file
                        {
                            s_InfoE.iIndexAttempts = Constants.MAX_INDEX_ATTEMPTS;
                            Info.UpdateAttempts(s_InfoE);
                        }
                    }
                    // Collapses whitespace in the title. A null title becomes "Untitled", which
                    // convert_txt_to_txt2 treats the same as having no title.
                    if (s_InfoE.sTitle != null)
                        s_InfoE.sTitle  = Regex.Replace(s_InfoE.sTitle, @"[\s]+", " ");
                    else
                        s_InfoE.sTitle  = "Untitled";
                }
                else if (s_InfoE.ValidateEfsEntry(this.Efs)) 
                {
                    
                    Result              = true;
                }
                else 
                {
                    Result              = false;
                }
            }

            // Runs for every zip item whose sAltPath was set on extraction, filtered or not; the
            // temp file is removed and the archive path restored.
            if (s_InfoE != null && s_InfoE.sAltPath != null)
            {
                try 
                {
                    // The attribute is reset first because File.Delete throws on a read-only file.
                    // Any failure is ignored, so path restoration still happens.
                    File.SetAttributes(Constants.sIndexData + @"\temp\" + s_InfoE.Filename, FileAttributes.Normal);
                    File.Delete(Constants.sIndexData + @"\temp\" + s_InfoE.Filename);
                } 
                catch
                {
                }
                s_InfoE.sPath       = s_InfoE.sAltPath;
                s_InfoE.sAltPath    = null;
            }

            // Removes the attachment copy that was written during lookup. Failures are ignored
            // just as for zip items.
            if (s_InfoE.eType == InfoEntry.Type.Attachment) 
            {
                try
                {   File.SetAttributes(s_InfoE.sPath, FileAttributes.Normal);
                    File.Delete(s_InfoE.sPath); 
                } 
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Runs the IFilter only when the user preference IFilterFirstOn is set, writing to the
        /// same .il path that CreateTxt2File converts. A load failure or any other exception
        /// returns false, so the caller falls back to its own extractor.
        /// </summary>
        public bool TryIFilter(InfoEntry ie, out bool truncated) 
        {
            truncated = false;
            if (!UserPrefs.user.IFilterFirstOn)
                return false;

            try
            {
                return RunIFilter(ie.sPath, IndexDirPath + @"\t" + ie.iNum.ToString() + ".il", out truncated);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ExtractZip(string path, string outpath) 
        {
            // The path holds the archive path and the entry name separated by a double backslash
            // (not the leading one of a share path); s[1] must match the entry name exactly.
            string[] s  = Regex.Split(path, @"(?<=.)\\\\");
            
            ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInStream;
            
            bool success = false;

            try 
            {
                // s[0] is the archive path. For example, "\\srv\share\a.zip\\docs/b.txt" gives
                // "\\srv\share\a.zip", and the member name s[1] is "docs/b.txt". An archive that
                // cannot be opened returns false at once.
                zipInStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(s[0]));
            } 
            catch 
            {
                return false;
            }                

            try 
            {
                 FileStream fileStreamOut;
                 const int streamSize = 4069;
                 int size = streamSize;
                 byte[] streamData = new byte[streamSize];;

                // Entries are read in order until the first name that matches exactly. Only that
                // entry is copied, and the scan stops there.
                while((theEntry = zipInStream.GetNextEntry()) != null) 
                {
                    try 
                    {
                        if (theEntry.Name == s[1])
                        {
                            fileStreamOut = File.Create(outpath);

                            size = streamSize;
                            streamData = new byte [streamSize];
                            while (true) 
                            {
                                // ZipInputStream reads only the current entry's data, so a return
                                // of zero or less marks the end of the member.
                                size   = zipInStream.Read(streamData, 0, streamData.Length); 
                                if (size <= 0) 
                                    break;
                                fileStreamOut.Write(streamData, 0, size);
                            }

                            fileStreamOut.Close();
                            success = true;
                            break;
                        }
                    } 
                    catch 
                    {
                        // An error while copying an entry ends the scan. success keeps whatever
                        // value it had before.
                        break;
                    }
                }
            } 
            catch 
            {
            }
            // The input stream is closed whether or not a matching entry was found.
            zipInStream.Close();
            return success;
        }

        /// <summary>
        /// Writes an HTML file out as UTF-8 text. Tags are removed unless GUI.HTMLOptions.IndexTags
        /// is set, and character entities are replaced by their characters. If infile cannot be
        /// opened, the method returns without creating outfile, so the following conversion returns
        /// false.
        /// </summary>
        private static void htmlFilter(string infile, string outfile, out bool truncated)
        {
            StreamReader srHtml;
            StreamWriter swText;
            string text;
            truncated           = false;

            try
            {
                srHtml          = new StreamReader(infile);
            }
            catch
            {
                return;
            }

            string html         = srHtml.ReadToEnd();
            srHtml.Close();
            swText              = new StreamWriter(outfile, false, Encoding.UTF8);

            try
            {
                if (GUI.HTMLOptions.IndexTags)
                    text        = html;
                else
                    text        = Regex.Replace(html, @"<[^>]*>", "", RegexOptions.Multiline);

                int pos         = 0;
                long written    = 0;
                char entity;
                // Entities are matched as an ampersand, one to six non-semicolon characters and a
                // semicolon, e.g. "&amp;"; an unrecognised entity is dropped entirely.
                Match m         = Regex.Match(text, @"&[^;]{1,6};");
                // Copies the text between entities and then the entity's character. For "a &amp;
                // b", the match is at index 2 with length 5, so "a " is written (written becomes
                // 2), pos moves to 7, and " b" is written after the loop.
                while (m.Length > 0)
                {
                    swText.Write(text.Substring(pos, m.Index - pos));
                    written    += m.Index - pos;

                    // The limit is checked after each stretch of plain text, before its entity.
                    // Once it is exceeded, the rest of the text, including the tail, is left out.
                    if (UserPrefs.user.IndexFilterLimitOn && written > UserPrefs.user.IndexFilterLimit)
                    {
                        truncated = true;
                        break;
                    }

                    entity      = PdfTools.StandardFonts.GetCharacterEntity(m.Value);
                    // A zero from GetCharacterEntity means the entity is not recognised, and
                    // nothing is written for it.
                    if (entity != 0)
                        swText.Write(entity);

                    pos         = m.Index + m.Length;
                    m           = m.NextMatch();
                }

                // Writes whatever follows the last entity, or the whole text when it contains no
                // entities, unless the output was truncated.
                if (pos >= 0 && pos < text.Length && !truncated)
                    swText.Write(text.Substring(pos, text.Length - pos));

                swText.Flush();
            }
            catch
            {
            }
            // The writer is closed on every path, because errors inside the try are swallowed.
            // outfile then holds whatever was written before the error.
            swText.Close();
        }

        private void run_to_completion(string sProgramPath, string sArguments)
        {   
            ProcessStartInfo psiProcess         = new ProcessStartInfo(sProgramPath, sArguments);
            psiProcess.RedirectStandardOutput   = false;
            psiProcess.CreateNoWindow           = true;
            psiProcess.UseShellExecute          = false;
            Process process                     = Process.Start(psiProcess);
            process.WaitForExit();
        }

        private string run_and_return_stdout(string sProgramPath, string sArguments)
        {   
            ProcessStartInfo psiProcess         = new ProcessStartInfo(sProgramPath, Regex.Replace(sArguments, "/", "\\"));
            psiProcess.CreateNoWindow           = true;
            psiProcess.UseShellExecute          = false;
            psiProcess.RedirectStandardOutput   = true;
            Process process                     = Process.Start(psiProcess);
            System.IO.StreamReader srRedirectedOutput = process.StandardOutput;
            string s = srRedirectedOutput.ReadToEnd();
            process.WaitForExit();
            return s;
        }

        /// <summary>
        /// Loads the IFilter for infile, initialises it, and writes every chunk's text to outfile
        /// as UTF-8, reading at most BuffSize characters per GetText call. It throws when no filter
        /// can be loaded. Otherwise it returns true once GetChunk reports anything other than
        /// FILTER_OK.
        /// </summary>
        public static bool RunIFilter(string infile, string outfile, out bool truncated)
        {
            // call the low level routine to obtain the text of an arbitrary file
            IFilter pIFilter    = null;
            uint sc;
            const int charSize  = 2;
            uint lastsc         = 0;
            int bufferSizeInputBuff;                                // size of input buffer, iBuffSizeIO
            char[] cOutputBuffTxt = null;       // buffer for output text
            STAT_CHUNK Stat;   //Stat
            IFILTER_FLAGS pdwFlags  = 0;
            IntPtr unmanagedBuf;
            StreamWriter swOutFile;
            long writeCount         = 0;

            truncated               = false;
            // The null check comes first so that a missing filter reports its HRESULT. A filter
            // that loaded but returned a non-zero code is rejected by the next check.
            int loadTest = LoadIFilter(infile, IntPtr.Zero, ref pIFilter);
            if (pIFilter == null)
            {
                throw new Exception("Attempt to load IFilter returned null object with error code " + loadTest);
            }
            if (loadTest != 0)
            {
                throw new Exception("Attempt to load IFilter returned error code " + loadTest);
            }
            
            try
            {   
                pIFilter.Init(IFILTER_INIT.IFILTER_INIT_APPLY_INDEX_ATTRIBUTES, 0, IntPtr.Zero, ref pdwFlags);
            }
            catch (Exception e)
            {
                throw e;
            }

            // The output file is created only after a filter has loaded, so a failure to load
            // leaves no .il file behind.
            swOutFile = new StreamWriter(outfile, false, Encoding.UTF8);
            while (lastsc == IFILTER_RETURNED_VALUES.FILTER_OK)
            {
                // The chunk result is kept in lastsc, so the loop ends after the first result that
                // is not FILTER_OK, such as FILTER_E_END_OF_CHUNKS.
                lastsc  = pIFilter.GetChunk(out Stat);
                // Allocates 2048 bytes, which holds 1024 UTF-16 characters of 2 bytes each. It is
                // allocated for each chunk and freed at the end of that iteration.
                unmanagedBuf     = Marshal.AllocHGlobal((BuffSizeForChunk.BuffSize * charSize));

                try
                {
                    bufferSizeInputBuff = BuffSizeForChunk.BuffSize;              // Character count from IFilter is uint, (in chars)
                    sc = pIFilter.GetText(ref bufferSizeInputBuff, unmanagedBuf);   
                    // A chunk arrives in pieces of up to 1024 characters. A 2500-character chunk,
                    // for instance, comes as 1024, 1024 and 452 characters, and the next call
                    // returns a code such as FILTER_E_NO_MORE_TEXT that ends the loop.
                    while (sc == IFILTER_RETURNED_VALUES.FILTER_OK || sc == IFILTER_RETURNED_VALUES.FILTER_S_LAST_TEXT)
                    {
                        // Only the character count that GetText reported is copied and written,
                        // never the full buffer.
                        cOutputBuffTxt       = new char[bufferSizeInputBuff];
                        Marshal.Copy(unmanagedBuf, cOutputBuffTxt, 0, bufferSizeInputBuff);
                        
                        swOutFile.Write(cOutputBuffTxt, 0, bufferSizeInputBuff);
                        
                        writeCount += bufferSizeInputBuff;

                        // The count is in characters. Exceeding IndexFilterLimit sets truncated
                        // and stops reading text for this chunk.
                        if (UserPrefs.user.IndexFilterLimitOn && writeCount > UserPrefs.user.IndexFilterLimit) 
                        {
                            truncated = true;
                            break;
                        }

                        // The capacity must be reset before each call, because GetText overwrote
                        // it with the number of characters it returned.
                        bufferSizeInputBuff = BuffSizeForChunk.BuffSize;
                        sc = pIFilter.GetText(ref bufferSizeInputBuff, unmanagedBuf);   // Character count from IFilter is uint
                    }  
                }
                catch (Exception e)
                {
                    throw e;
                }

                Marshal.FreeHGlobal(unmanagedBuf);
            }

            swOutFile.Close();
            return true;
        }

        /// <summary>
        /// Builds marked-up text for a field; for example, makeTag("Author", "Smith") gives
        /// "{%not}Author{%}: {%author}Smith{%}". convert_txt_to_txt2 strips these {%...} markers
        /// when it derives a title.
        /// </summary>
        public static string makeTag(string field, string body)
        {
            return "{%not}" + field + @"{%}: {%" + field.ToLower() + @"}" + body + @"{%}";
        }
    }
}
