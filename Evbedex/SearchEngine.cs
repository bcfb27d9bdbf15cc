/*
 * Answers search-window requests and runs index build passes. service_request parses a request
 * such as search-1-10?all=foo into LO, HI and SEARCH and, under a lock on FHMain.API.DBW, calls
 * search_and_display_results. That method searches on the first page and writes a paged result
 * list through G, using show_result_links for paging and insert_extract for highlighted extracts.
 * Extract moves, file opening and callback pages (status, log, abandoned files, cached text) make
 * the same G calls, so G must be assigned first. Extract positions persist per file in
 * FHMain.API.PD tables, and do_builder polls bPauseBuild and Constants.CancelBuild between build
 * stages.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
using System.CodeDom.Compiler;

using Midador;

using Evbedex.GUI;


namespace Evbedex
{
    /// <summary> The search engine: answers the search box's requests and runs the index builder's passes </summary>
    public class SearchEngine
    {
        /// <summary>
        /// Extension selection text that do_builder passes unchanged to Builder.Init and to
        /// FileInfoDB. An empty string makes GetReason ask for file types. It also makes
        /// ReadyToBuild false unless email indexing is on.
        /// </summary>
        public string sExtensions;
        public bool bZip;
        /// <summary>
        /// Set to true when a constructor step throws. The constructor returns at that point, so
        /// later steps are skipped and, for example, Drives stays null.
        /// </summary>
        public bool CaughtException;
        public bool OutlookEnabled;

        /// <summary>
        /// Created once in the constructor and reused by every do_builder pass.
        /// show_indexing_status reads its Folders and CurrentTask to report progress.
        /// </summary>
        public Builder Builder = null;
        /// <summary>
        /// Folder list separated by '|' characters, which do_builder splits into the folder array
        /// given to Builder.Init; for example "C:\a|D:\b" gives two folders. An empty string drives
        /// the folder hint in GetReason.
        /// </summary>
        public string sFolders;
        public TextBox tw;
        /// <summary>
        /// True only between the point where do_builder sets it and any return from that method.
        /// Result pages and GetReason read it to describe the indexing state.
        /// </summary>
        public bool bBuildRunning;
        /// <summary>
        /// bBuildStopped and bBuildPaused are only read here, by the result page header. The header
        /// checks paused before running, and running before stopped.
        /// </summary>
        public bool bBuildStopped;
        public bool bBuildPaused;
        /// <summary>
        /// Polled by do_builder every 1.5 seconds at three points. While it stays true the pass
        /// waits, but it still leaves early if Constants.CancelBuild becomes true.
        /// </summary>
        public bool bPauseBuild;
        public bool bStartBuild;
        public bool bDeleteIndex;
        /// <summary>
        /// search_and_display_results replaces this once per result page when a result's source is
        /// missing, so the drive check reflects the drives attached at that moment.
        /// </summary>
        public LogicalDrives Drives;

        // private data
        private Regex regLine = new Regex("\\n");
        private Regex regSpaces = new Regex(" +");
        private Regex regQuotedString = new Regex("\"[^\"]*\"");
        private Regex regDecInt = new Regex("[0-9]+");
        /// <summary>
        /// Both page bounds are required, so "search-1-10?q" matches. "search-1?q" falls through to
        /// the later command tests and finally to the page case.
        /// </summary>
        private Regex regSearchCmd = new Regex("^search-[0-9]+-[0-9]+");
        private Regex regExtractCmd = new Regex("^extract-[0-9]+");
        private Regex regNavigateCmd = new Regex("^nav\\?");
        private Regex regShowDirCmd = new Regex("^showdir\\?");
        private Regex regImageCmd = new Regex("^image\\?");
        private Regex regSearch = new Regex("^search-");
        /// <summary>
        /// Used with a count of 3, so only the first two '-' or '?' characters split the text and
        /// the query keeps any later dashes: "1-10?a-b" gives "1", "10" and "a-b".
        /// </summary>
        private Regex regDashOrHook = new Regex("[-?]");
        /// <summary>
        /// Removes everything up to and including the first '?', leaving only the query part of a
        /// search command.
        /// </summary>
        private Regex regNotHook = new Regex("^[^?]+\\?");
        private Regex regAmpersand = new Regex("&");
        private Regex regEquals = new Regex("=");
        private Regex regPlus = new Regex("\\+");
        private Regex regRootHtml = new Regex("^/[^/]+\\.html");
        private Regex regSpEqSp = new Regex(" = ");
        private Regex regOwCommaOw = new Regex("[ \\t\\n]*,[ \\t\\n]*");
        private Regex regEqGt = new Regex("=>");
        private Regex regOwLcbOw = new Regex("[ \\t\\n]*\\{[ \\t\\n]*");
        private Regex regOwRcbScOw = new Regex("[ \\t\\n]*\\};[ \\t\\n]*");
        private Regex regBQuote = new Regex("^\"");
        private Regex regQuoteE = new Regex("\"$");
        private Regex regUs = new Regex("_");
        private Regex regW = new Regex("[\\t\\r ]+");
        private Regex regOwDashOw = new Regex("[\\t\\r ]*-[\\t\\r ]");
        private Regex regOwAtOw = new Regex(" *@ *");
        private Regex regBackslash = new Regex("\\\\");
        private Regex regWordPhraseSplitter = new Regex("(\"[^\"]*\"|[^ \\t\\f\\r\\n]+[ \\t\\f\\r\\n]+)");

        /// <summary>
        /// Result count from the last PerformSearch. It is refreshed only when a page starting at 1
        /// is requested, so later pages reuse the count of the most recent first page. Values from
        /// -1 to -4 are separate error codes handled in search_and_display_results.
        /// </summary>
        private int iFoundCount;

        /// <summary>
        /// Starts null and is dereferenced by every rendering method, so it must be assigned before
        /// any request or extract call.
        /// </summary>
        public MainForm G = null;
        /// <summary>
        /// SEARCH, LO, HI, PAGE, IMAGE and CMD are overwritten by each service_request call. SEARCH
        /// also supplies the query text appended to every page link that show_result_links emits.
        /// </summary>
        private string SEARCH = null;
        private int LO;
        private int HI;
        private string PAGE = null;
        private string IMAGE = null;
        private EnumCmd CMD;

        /// <summary>
        /// Each setup step runs in its own try block. A failure shows an error, sets
        /// CaughtException and returns, so the order matters: the index file path, then the extract
        /// tables, then the drive list.
        /// </summary>
        public SearchEngine() 
        {
            Microsoft.Win32.RegistryKey Key = null;
            Builder = new Builder();

            CaughtException = false;
            try 
            {
                Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constants.REGISTRY_KEY);
            }
            catch (Exception ex) 
            {
                Utilities.ShowErrorMessage(
                    "could not open registry key to create search engine.", 
                    ex.Message);
                CaughtException = true;
                return;
            }

            try 
            {
                // Builds the path of the index data file from the configured index folder and file
                // name; it does not depend on the registry key opened above.
                Constants.EFS_PATH = Constants.sIndexData + "\\" + Constants.EFS_FILENAME;
            }
            catch (Exception ex) 
            {
                Utilities.ShowErrorMessage(
                    "could not read registry key to create search engine.", ex.Message);
                CaughtException = true;
                return;
            }

            // OpenSubKey gives null where the key is absent.
            if (Key != null) Key.Close();
            try 
            {
                if (Key != null) Key.Close();
            }
            catch (Exception ex) 
            {
                Utilities.ShowErrorMessage(
                    "could not close registry key after creating search engine.", 
                    ex.Message);
                CaughtException = true;
                return;
            }

            try 
            {
                // Both tables are keyed by a file number as a string and hold the offset and
                // length of the extract last shown for that file. search_and_display_results and
                // display_listview_extract read them to reopen an extract where it was left.
                FHMain.API.PD.hLastExtractOffsets = new Hashtable();
                FHMain.API.PD.hLastExtractLengths = new Hashtable();
            }
            catch (Exception ex) 
            {
                Utilities.ShowErrorMessage("could not create result tables.", ex.Message);
                CaughtException = true;
                return;
            }

            // detect logical drives
            try 
            {
                // The drive list lets later code tell a moved or deleted file apart from one whose
                // drive is simply not attached.
                Drives = new LogicalDrives();
            }
            catch (Exception ex) 
            {
                Utilities.ShowErrorMessage(
                    "could not not scan for logical drives.", ex.Message);
                CaughtException = true;
                return;
            }

            start_server(null);
        }

        private void Error(string s_Msg) { }
        
        private void Warning(string s_Msg) { }


        private string[] GetHiliteTerms(string query) 
        {
            string hiliteterms = query.ToLower();
            hiliteterms = Regex.Replace(hiliteterms, "^[^=]+=", "");
            hiliteterms = Regex.Replace(hiliteterms, "&none.*$", "");
            hiliteterms = Regex.Replace(hiliteterms, "&phrase=", " ");
            hiliteterms = Regex.Replace(hiliteterms, "&any=", " ");
            hiliteterms = Regex.Replace(hiliteterms, "^ +", "");
            hiliteterms = Regex.Replace(hiliteterms, " +$", "");
            hiliteterms = Regex.Replace(hiliteterms, " *- *", "");
            return Regex.Split(hiliteterms, " +");
        }

        /// <summary>
        /// Moves an extract in response to a navigation link and redraws it. cmd is split on '-':
        /// part 0 is the navigation action and part 1 the result number. Parts 1 to 6 are written
        /// back as the result's extract parameters, and an eighth part, when present, is appended
        /// to the action. Returns true when NavigateExtract produced text, even if the file check
        /// below skips drawing. The wait cursor is shown throughout and restored at the end.
        /// </summary>
        public bool insert_extract_alt(string cmd) 
        {
            string extract = null;
            string[] parts;
            int lo;
            int hi;
            long fl;
            int iInitialOffset;
            EfsFileInfo fi;
            Cursor old_cursor = G.Cursor;
            G.Cursor = Cursors.WaitCursor;
            // extra word arg is given when HTML hiliting is required
            parts = Regex.Split(cmd, "-");
            // When a result is found, cmd must have at least seven '-' separated parts, or the
            // parts[6] access below throws. Each numeric part must parse, or Convert.ToInt32
            // throws.
            int result_number = Convert.ToInt32(parts[1]);
            Midador.SearchResult res = FHMain.API.GetResult(result_number);
            if (res != null) 
            {
                // reset extract params
                res.ExtractParameters = parts[1] + "-" + parts[2] +
                        "-" + parts[3] + "-" + parts[4] + "-" + parts[5] +
                        "-" + parts[6];

                string urlnav;
                if (parts.Length == 8) 
                {
                    urlnav = parts[0] + "-" + parts[7];
                } 
                else 
                {
                    urlnav = parts[0];
                }

                // The second argument asks for flattened text in web view or when preserving
                // newlines is off. This matches the newline collapsing done before the highlight
                // pass.
                extract = res.NavigateExtract(urlnav, G.WebView || !UserPrefs.tabs.GetPreserveNewlinesExtract());

                if (extract != null) 
                {
                    // NavigateExtract can change ExtractParameters, so the new position is read
                    // back from it. Field 2 is the initial offset, and fields 4 and 5 are the lo
                    // and hi values that place the extract.
                    parts = Regex.Split(res.ExtractParameters, "-");
                    result_number = Convert.ToInt32(parts[1]);
                    iInitialOffset = Convert.ToInt32(parts[2]);
                    Convert.ToInt32(parts[3]);
                    lo = Convert.ToInt32(parts[4]);
                    hi = Convert.ToInt32(parts[5]);
                    fi = new EfsFileInfo(FHMain.API.Efs, res.Info.iNum);
                    // Nothing is drawn unless the file is indexed, its stored text exists and it
                    // was not abandoned; the method still returns true in that case.
                    if (res.Info.bIndexed && fi.Exists && !(res.Info.Abandoned)) 
                    {
                        fl = fi.Length;
                        // For example, offset 0 and lo 0 set begin. With a stored length of 1000,
                        // offset 900, lo 0 and hi 99 give 900+0+99+1 = 1000, which sets end. When
                        // both are true the note reads "Entire text."
                        bool begin = (iInitialOffset + lo == 0);
                        bool end = (iInitialOffset + lo + hi + 1 >= fl);

                        // Drawing happens between Suspend and Resume. In list view the extract is
                        // wrapped in BeginExtract and EndExtract, while web view indents it
                        // instead.
                        G.Suspend();
                        if (!G.WebView) 
                        {
                            G.BeginExtract();
                        } 
                        else 
                        {
                            G.Indent(Constants.COL2_INDENT);
                        }
                        // The whole extract, including its position note, is one link whose target
                        // repeats the current extract parameters. Clicking it reissues an extract
                        // command for the same position.
                        G.BeginLink("extract-" + res.ExtractParameters, LinkType.Extract);
                        G.BeginSmall();
                        G.Write(" ");
                        G.BeginEm();

                        if (extract.Length == 0) 
                        {
                            G.Write("No extract available. ");
                        }
                        else if ((begin) && (end)) 
                        {
                            G.Write("Entire text.");
                        } 
                        else 
                        {
                            if (fi.FileDescriptor.Truncated) 
                            {
                                G.Write("Text was truncated during filtering.  ");
                            }
                            if (end) 
                            {
                                G.Write("End of text.");
                            } 
                            else if (begin) 
                            {
                                G.Write("Beginning of text.");
                            } 
                            else 
                            {
                                // Position is given as a percent of the stored length, truncated
                                // by integer division. Offset 250 of 1000 writes "25% from
                                // beginning of text.", and offset 5 of 1000 gives 0, which writes
                                // "Near beginning of text."
                                long start_perc = (100 * iInitialOffset) / fl;
                                if (start_perc == 0L) 
                                {
                                    G.Write("Near");
                                } 
                                else 
                                {
                                    G.Write("" + start_perc + "% from");
                                }
                                G.Write(" beginning of text.");
                            }
                        }
                        if (G.WebView) 
                        {
                            G.Write(" ");
                        } 
                        else 
                        {
                            G.Write("\n");
                        }
                        G.EndEm();

                        if ((G.ListView) && (UserPrefs.tabs.GetFixedFontExtract())) 
                        {
                            G.BeginFont(FontFamily.Courier);
                        }

                        // A tilde marks text cut off before the extract; the matching tilde after
                        // the text is written only when end is false.
                        if (!begin) 
                        {
                            G.Write(" ~ ");
                        }

                        {
                            string sAssemblePattern = "";
                            string sSeparator = "";

                            ArrayList sFullTermSet;
                            // Highlighting uses the terms of the last query, plus the result's own
                            // SearchTerms when it has them. The second case builds a new list, so
                            // the shared last-query list is not extended.
                            if (res.SearchTerms == null) 
                            {
                                sFullTermSet = FHMain.API.PD.lsLastHilite;
                            } 
                            else 
                            {
                                sFullTermSet = new ArrayList();

                                foreach (string s in FHMain.API.PD.lsLastHilite) 
                                {
                                    sFullTermSet.Add(s);
                                }
                                foreach (string s in res.SearchTerms) 
                                {
                                    sFullTermSet.Add(s);
                                }
                            }

                            foreach (string sTerm in sFullTermSet) 
                            {
                                // Terms are joined into one alternation with word boundaries, and
                                // spaces inside a phrase may match any whitespace run. For
                                // example, "foo" and "big cat" give \bfoo\b|\bbig\s+cat\b. Terms
                                // are escaped, so characters such as "(" or "+" in a term match
                                // themselves.
                                sAssemblePattern += sSeparator +
                                @"\b" + Regex.Replace(Regex.Escape(sTerm), @"\\ ", @"\s+") + @"\b";
                                sSeparator = "|";
                            }

                            // With no terms the pattern is empty and matches a zero-length string
                            // at position 0. That ends both highlight loops at once, so the
                            // extract is written with no highlights.
                            Regex regHilite = new Regex(@sAssemblePattern, RegexOptions.IgnoreCase);

                            // Newlines and carriage returns become spaces and runs of spaces
                            // shrink to one, so "a\r\n  b" becomes "a b". This is done in web
                            // view, and in list view when preserving newlines is off.
                            if ((G.WebView) || (!UserPrefs.tabs.GetPreserveNewlinesExtract())) 
                            {
                                extract = extract.Replace("\n", " ");
                                extract = extract.Replace("\r", " ");
                                extract = Regex.Replace(extract, " +", " ");
                            }

                            if (G.WebView) 
                            {
                                // The full text is written first, then each match is marked by
                                // position: the offset of the text start, read from SelectionStart
                                // before writing, plus the match index. SelectionStart is then set
                                // to the position read after writing.
                                int selectstart = G.SelectionStart;
                                G.Write(extract);
                                int selectend = G.SelectionStart;
                                int from = 0;
                                Match m;
                                // Each search starts at the end of the previous match, so matches
                                // never overlap. A failed or zero-length match stops the loop.
                                for (m = regHilite.Match(extract, 0);
                                    (m.Success) && (m.Length > 0);
                                    m = regHilite.Match(extract, from)) 
                                {
                                    G.Hilite(selectstart + m.Index, m.Length);
                                    from = m.Index + m.Length;
                                }
                                G.SelectionStart = selectend;
                            } 
                            else 
                            {
                                // List view writes the text in pieces. For "the big cat sat" with
                                // pattern \bcat\b, it writes "the big ", then the highlighted
                                // "cat", then " sat" after the loop.
                                int from = 0;
                                Match m;
                                for (m = regHilite.Match(extract, 0);
                                    (m.Success) && (m.Length > 0);
                                    m = regHilite.Match(extract, from)) 
                                {
                                    G.Write(extract.Substring(from, m.Index - from));
                                    G.BeginHilite();
                                    G.Write(m.ToString());
                                    G.EndHilite();
                                    from = m.Index + m.Length;
                                }
                                G.Write(extract.Substring(from, extract.Length - from));
                            }
                        }
                        if (!end) 
                        {
                            G.Write(" ~ ");
                        }

                        G.EndSmall();
                        G.EndLink();
                        // Indent is reset to 0 in both views, undoing the web-view indent set
                        // above.
                        G.Indent(0);
                        // In list view the caret returns to position 0 with no selection before
                        // scrolling to it.
                        if (G.ListView) 
                        {
                            G.SelectionStart = 0;
                            G.SelectionLength = 0;
                            G.ScrollToCaret();
                        }
                        G.EndExtract();
                        G.Resume();
                    }
                }			
            }			
            G.Cursor = old_cursor;
            return (extract != null);
        }

        /// <summary>
        /// Writes the first extract of a result with its position note and highlighted terms.
        /// Returns the list-view SelectionStart of the first highlight, or -1 when there is none,
        /// in web view, or when the file is not usable. When GetFirstExtract gives null, a status
        /// line explains why the content cannot be shown.
        /// </summary>
        private int insert_extract(Midador.SearchResult result, int ExtractSizeRequested)
        {
            int iFirstHilite = -1;
            {
                bool begin, end;
                long fl;
                string extract_r;
                EfsFileInfo fi;
                int ExtractIndex, ExtractLength;
                string[] parts;
                int ExtractOffset;

                // The flattening flag uses the same view and preference test as the
                // newline-collapsing step below.
                extract_r = result.GetFirstExtract(ExtractSizeRequested, G.WebView
                    || !UserPrefs.tabs.GetPreserveNewlinesExtract());

                // The caller may have set InitialOffset from the remembered extract offset before
                // this method runs.
                ExtractOffset = result.InitialOffset;

                if (extract_r != null) 
                {
                    fi = new EfsFileInfo(FHMain.API.Efs, result.Info.iNum);
                    if (result.Info.bIndexed &&
                        fi.Exists &&
                            !(result.Info.Abandoned)) 
                    {
                        fl = fi.Length;
                    } 
                    else 
                    {
                        // An extract exists but the stored text is unusable, so nothing is written
                        // and -1 is returned. The null-extract case, by contrast, writes a status
                        // line.
                        return iFirstHilite;
                    }

                    // Fields 4 and 5 of the '-' separated parameters are the extract's index and
                    // its length within the text starting at InitialOffset.
                    parts = Regex.Split(result.ExtractParameters, "-");

                    ExtractIndex = Convert.ToInt32(parts[4]);
                    ExtractLength = Convert.ToInt32(parts[5]);
                    begin = (ExtractOffset + ExtractIndex == 0);
                    // For example, with a stored length of 5000, offset 4000, index 500 and length
                    // 499 give 4000+500+499+1 = 5000, which sets end. Offset 0 and index 0 set
                    // begin.
                    end = (ExtractOffset +
                        ExtractIndex + ExtractLength + 1 >= fl);
                    G.BeginSmall();
                    G.Write(" ");
                    G.BeginLink("extract-" + result.ExtractParameters, LinkType.Extract);
                    G.BeginEm();
                    // A zero length reports that no extract is available and skips the truncation
                    // and position notes.
                    if (ExtractLength == 0) 
                    {
                        G.Write("No extract available.");
                    } 
                    else 
                    {
                        if (fi.FileDescriptor.Truncated) 
                        {
                            G.Write("Text was truncated during filtering.  ");
                        }

                        if ((begin) && (end)) 
                        {
                            G.Write("Entire text.");
                        } 
                        else if (end) 
                        {
                            G.Write("End of text.");
                        } 
                        else if (begin) 
                        {
                            G.Write("Beginning of text.");
                        } 
                        else 
                        {
                            // Unlike insert_extract_alt, the percent here includes the index.
                            // Offset 1000 and index 200 with a stored length of 6000 give
                            // 120000/6000 = 20, written as "20% from beginning of text."
                            long start_perc = (100 * (ExtractOffset + ExtractIndex)) / fl;
                            if (start_perc == 0L) 
                            {
                                G.Write("Near");
                            } 
                            else 
                            {
                                G.Write("" + start_perc + "% from");
                            }
                            G.Write(" beginning of text.");
                        }
                    }
                    if (G.WebView) 
                    {
                        G.Write(" ");
                    } 
                    else 
                    {
                        G.Write("\n");
                    }
                    G.EndEm();

                    if ((G.ListView) && (UserPrefs.tabs.GetFixedFontExtract())) 
                    {
                        G.BeginFont(FontFamily.Courier);
                    }

                    if (!begin) 
                    {
                        G.Write(" ~ ");
                    }

                    if ((G.WebView) || (!UserPrefs.tabs.GetPreserveNewlinesExtract())) 
                    {
                        extract_r = extract_r.Replace("\n", " ");
                        extract_r = extract_r.Replace("\r", " ");
                        extract_r = Regex.Replace(extract_r, " +", " ");
                    }

                    string sAssemblePattern = "";
                    string sSeparator = "";

                    // Terms come from FHMain.API.PD.lsHilite. Each is escaped and bounded by \b,
                    // and escaped spaces become \s+, so a phrase matches across any whitespace
                    // run.
                    foreach (string sTerm in FHMain.API.PD.lsHilite) 
                    {
                        sAssemblePattern += sSeparator +
                            @"\b" + Regex.Replace(Regex.Escape(sTerm), @"\\ ", @"\s+") + @"\b";
                        sSeparator = "|";
                    }

                    if (G.WebView) 
                    {
                        int selectstart = G.SelectionStart;
                        G.Write(extract_r);
                        int selectend = G.SelectionStart;
                        // Web view skips matching when there are no terms, leaving SelectionStart
                        // where it was after writing.
                        if (sAssemblePattern.Length > 0) 
                        {
                            foreach (Match m in Regex.Matches(extract_r, sAssemblePattern,
                                    RegexOptions.IgnoreCase)) 
                            {
                                G.Hilite(selectstart + m.Index, m.Length);
                            }
                            G.SelectionStart = selectend;
                        }
                    } 
                    else 
                    {
                        int from = 0;
                        foreach (Match m in Regex.Matches(extract_r, sAssemblePattern,
                                RegexOptions.IgnoreCase)) 
                        {
                            G.Write(extract_r.Substring(from, m.Index - from));
                            // Only the first match records a position, taken before its highlight
                            // is written, so the caller can scroll to it.
                            if (iFirstHilite < 0) 
                            {
                                iFirstHilite = G.SelectionStart;
                            }
                            G.BeginHilite();
                            G.Write(m.ToString());
                            G.EndHilite();
                            from = m.Index + m.Length;
                        }
                        G.Write(extract_r.Substring(from, extract_r.Length - from));
                    }
                    if (!end) 
                    {
                        G.Write(" ~ ");
                    }

                    G.EndLink();
                    G.Write(" ");
                    G.Linebreak();
                    G.EndSmall();
                    return iFirstHilite;
                }
            }
            // Reached when GetFirstExtract returned null. The message depends on whether the entry
            // was abandoned or is still waiting to be indexed; any other case gets the same text
            // as abandoned.
            G.BeginSmall();
            G.BeginEm();
            if (result.Info.Abandoned) 
            {
                G.Write(
                    "This file could not be indexed. Its content cannot be searched or displayed.");
            } 
            else if (!result.Info.bIndexed) 
            {
                G.Write(
                    "This file is waiting to be indexed.  Its content cannot be searched or displayed at this time.");
            } 
            else 
            {
                G.Write(
                    "This file could not be indexed. Its content cannot be searched or displayed.");
            }
            G.EndEm();
            G.EndSmall();
            G.Linebreak();
            return iFirstHilite;
        }

        /// <summary>
        /// Writes s with every match of regHilite in bold, or writes s plain when the pattern is
        /// null. The loop follows NextMatch and stops at the first failed or zero-length match,
        /// since a failed Match also has length 0. For s "C:\docs\plan" and pattern "plan", it
        /// writes "C:\docs\", then "plan" in bold; from then equals the length, so no tail is
        /// written.
        /// </summary>
        private void insert_hilite(string s, Regex regHilite) 
        {
            int from = 0;
            Match m;
            if (regHilite == null) 
            {
                G.Write(s);
                return;
            }
            for (m = regHilite.Match(s, from); m.Length > 0; m = m.NextMatch()) 
            {
                if (from < m.Index) 
                {
                    G.Write(s.Substring(from, m.Index - from));
                }
                G.BeginBold();
                G.Write(m.Value);
                G.EndBold();
                from = m.Index + m.Length;
            }
            if (from <= s.Length - 1) 
            {
                G.Write(s.Substring(from, s.Length - from));
            }
        }

        private string hilite_match(Match m) 
        {
            return "<b>" + m.ToString() + "</b>";
        }

        /// <summary>
        /// Writes the paging bar: first, prev, a block of up to ten page numbers, next and last.
        /// Pages hold UserPrefs.user.ResultsPerPage results, and page numbers are grouped ten to a
        /// block. With 10 per page, iLo 131 and iMax 250, the block is pages 11 to 20 and the
        /// current page is 14. Every link target is "search-lo-hi?" plus SEARCH, so service_request
        /// parses it back into bounds.
        /// </summary>
        private void show_result_links(int iLo, int iHi, int iMax) 
        {
            int iResultsPerPage;
            int RESULT_PAGE_LINKS = 10;
            int screenfulSize;
            int lean;
            int leap;
            int presentpage;
            int loLeap;
            int hiLeap;
            int loLean;
            int hiLean;
            int hi_lean;
            int i;
            int this_page_lo;
            int this_page_hi;
            bool isPossibleToLean;
            bool isPossibleToLeap;
            bool didSomeShow = false;
            iResultsPerPage = UserPrefs.user.ResultsPerPage;
            screenfulSize = iResultsPerPage * RESULT_PAGE_LINKS;
            // lean is the first page number of the block holding iLo, and leap is the current page
            // number. iLo 31 with 10 per page gives lean (30/100)*10+1 = 1 and leap 30/10+1 = 4.
            lean = ((iLo - 1) / screenfulSize) * RESULT_PAGE_LINKS + 1;
            leap = ((iLo - 1) / iResultsPerPage) + 1;
            loLean = lean;
            hiLean = lean + RESULT_PAGE_LINKS - 1;
            // The block is cut at the last page. iMax 45 with 10 per page makes 10*10 = 100 exceed
            // 45, so hiLean becomes 44/10+1 = 5.
            if ((hiLean * iResultsPerPage) > iMax) 
            {
                hiLean = (iMax - 1) / iResultsPerPage + 1;
            }

            // Page numbers, prev and next appear only when results exceed one page; first and last
            // appear only when they exceed ten pages. hi_lean is the last page number, so 250
            // results at 10 per page give 25.
            isPossibleToLean = iMax > iResultsPerPage;
            isPossibleToLeap = iMax > 10 * iResultsPerPage;
            hi_lean = (iMax - 1) / iResultsPerPage + 1;

            if (isPossibleToLeap) 
            {
                didSomeShow = true;
                if (leap == 1) 
                {
                    G.Write("first");
                } 
                else 
                {
                    loLeap = 1;
                    hiLeap = iResultsPerPage;
                    // first and prev are always linked when not on page 1. The number, next and
                    // last links below are emitted only when Constants.DEFAULT_DEPTH is greater
                    // than 11; otherwise their text is plain.
                    G.BeginLink("search-" + loLeap + "-" + hiLeap + "?" + SEARCH, LinkType.Cmd);
                    G.Write("first");
                    G.EndLink();
                }
                G.Write(" ");
            }
            if (isPossibleToLean) 
            {
                didSomeShow = true;
                if (leap == 1) 
                {
                    G.Write("prev");
                } 
                else 
                {
                    // Previous page bounds: current page 4 at 10 per page gives results 21 to 30.
                    loLeap = (leap - 2) * iResultsPerPage + 1;
                    hiLeap = (leap - 1) * iResultsPerPage;
                    G.BeginLink("search-" + loLeap + "-" + hiLeap + "?" + SEARCH, LinkType.Cmd);
                    G.Write("prev");
                    G.EndLink();
                }
                G.Write(" ");
            }
            if (isPossibleToLean) 
            {
                didSomeShow = true;
                for (i = loLean; i <= hiLean; i++) 
                {
                    // The current page is written in blue without a link. Other pages link to
                    // their own range, with the upper bound capped at iMax, so page 25 of 245
                    // results covers 241 to 245.
                    if (i == leap) 
                    {
                        G.BeginFont(Color.Blue);
                        G.Write(i.ToString());
                        G.EndFont();
                    } 
                    else 
                    {
                        this_page_lo = (i - 1) * iResultsPerPage + 1;
                        this_page_hi = i * iResultsPerPage;
                        if (this_page_hi > iMax) 
                        {
                            this_page_hi = iMax;
                        }
                        if (Constants.DEFAULT_DEPTH > 11) 
                        {
                            G.BeginLink("search-" + this_page_lo + "-" +
                                this_page_hi + "?" + SEARCH, LinkType.Cmd);
                        }
                        G.Write(i.ToString());
                        if (Constants.DEFAULT_DEPTH > 11) 
                        {
                            G.EndLink();
                        }
                    }
                    G.Write(" ");
                }
            }
            if (isPossibleToLean) 
            {
                didSomeShow = true;
                // next is plain text on the last page, tested as leap*perPage >= iMax. Page 25 at
                // 10 per page reaches 250, so with 250 results next is not linked.
                if (leap * iResultsPerPage >= iMax) 
                {
                    G.Write("next");
                } 
                else 
                {
                    this_page_lo = leap * iResultsPerPage + 1;
                    this_page_hi = (leap + 1) * iResultsPerPage;
                    if (this_page_hi > iMax) 
                    {
                        this_page_hi = iMax;
                    }
                    if (Constants.DEFAULT_DEPTH > 11) 
                    {
                        G.BeginLink(
                            "search-" + this_page_lo + "-" +
                            this_page_hi + "?" + SEARCH, 
                            LinkType.Cmd);
                    }
                    G.Write("next");
                    if (Constants.DEFAULT_DEPTH > 11) 
                    {
                        G.EndLink();
                    }
                }
                G.Write(" ");
            }
            if (isPossibleToLeap) 
            {
                didSomeShow = true;
                if (leap == hi_lean) 
                {
                    G.Write("last");
                } 
                else 
                {
                    // last links to the range of page hi_lean, capped at iMax as for the other
                    // pages.
                    this_page_lo = (hi_lean - 1) * iResultsPerPage + 1;
                    this_page_hi = hi_lean * iResultsPerPage;
                    if (this_page_hi > iMax) 
                    {
                        this_page_hi = iMax;
                    }
                    if (Constants.DEFAULT_DEPTH > 11) 
                    {
                        G.BeginLink("search-" + this_page_lo + "-" +
                            this_page_hi + "?" + SEARCH, LinkType.Cmd);
                    }
                    G.Write("last");
                    if (Constants.DEFAULT_DEPTH > 11) 
                    {
                        G.EndLink();
                    }
                }
                G.Write(" ");
            }
            if (didSomeShow) 
            {
                // The spacing separates the bar from the result count written after it in the
                // header.
                G.Write("        ");
            }
        }

        /// <summary>
        /// Renders one page of results, iLo to iHi inclusive, counting from 1. The search itself
        /// runs only when iLo is 1; other pages read results already held by FHMain.API. Each
        /// result gets a rank, a title link, a score, an optional extract and a location line.
        /// Results with missing sources are counted and reported in one note after the table.
        /// </summary>
        private void search_and_display_results(
            int iLo, int iHi, string Search, string Message, 
            int Adjust, int ExtractSize, bool ClearExtracts) 
        {
            int loop;
            float f_highscore;
            string score;
            int error_count;
            Midador.SearchResult result;
            InfoEntry Info;
            bool init = false;
            if (iLo==1) 
            {
                //Perform the search!!!
                iFoundCount = FHMain.API.PerformSearch(Search);
            }
            //Dump the appropriate error messages.
            if (-1 == iFoundCount) 
            {
                // -1 and -2 both show the date format examples; write_date_help adds a "Bad date
                // format." line only for -2.
                write_date_help(iFoundCount);
                return;
            }
            if (-2 == iFoundCount) 
            {
                write_date_help(iFoundCount);
                return;
            }
            if (-3 == iFoundCount) 
            {
                // -3 and 0 both give the no-match page, which names the phrase limit instead when
                // the query's largest phrase is too long; -4 asks for search terms.
                write_no_result_message();
                return;
            }
            if (-4 == iFoundCount) 
            {
                write_empty_arg_help();
                return;
            }
            if ((0 == iFoundCount)) 
            {
                write_no_result_message();
                return;
            }
            // Any other negative count ends the response without content.
            if (iFoundCount < 0) 
            {
                //search failed
                G.WriteResponseTrailer();
                return;
            }

            // Clearing the remembered extract positions makes every extract on this page start
            // again from its first extract.
            if (ClearExtracts) 
            {
                FHMain.API.PD.hLastExtractOffsets.Clear();
                FHMain.API.PD.hLastExtractLengths.Clear();
            }


            // The upper bound is cut to the count, so a request for 41 to 50 with 45 results shows
            // 41 to 45.
            if (iHi > iFoundCount) 
            {
                iHi = iFoundCount;
            }

            G.Suspend();
            G.WriteResponseHeader("text/html; charset=ISO-8859-1", false);
            G.BeginFont(FontFamily.Swiss);
            G.InitializeHeader();

            G.BeginHeaderFont();
            G.Write("  ");
            G.BeginBold();
            // The paging bar is written in the header before the range text; in web view it is
            // repeated below the table.
            show_result_links(iLo, iHi, iFoundCount);
            if (iLo == iHi) 
            {
                G.Write("Result " + iLo + " of " + iFoundCount + "  ");
            } 
            else 
            {
                G.Write(
                    "Results " + iLo + " through " + iHi + " of " + 
                    iFoundCount + "  ");
            }
            G.EndBold();
            G.EndHeaderFont();

            G.InitializeBody();


            G.WriteLine("");
            if (G.Formatting) 
            {
                G.BeginUnderline();
                G.EndUnderline();
            }

            // Equal start and end dates are shown as a single date.
            if (FHMain.API.PD.haveDates) 
            {
                if (FHMain.API.PD.Dates[0] == FHMain.API.PD.Dates[1]) 
                {
                    G.Write("Date: " + FHMain.API.PD.Dates[0].ToShortDateString());
                    G.Linebreak(2);
                } 
                else 
                {
                    G.Write(
                        "Date range: " + 
                        FHMain.API.PD.Dates[0].ToShortDateString() +
                        " to " +
                        FHMain.API.PD.Dates[1].ToShortDateString());
                    G.Linebreak(2);
                }
            }

            if (FHMain.API.DBW.IndexedFileCount == 0) 
            {
                G.Write("No items were searched.");
            } 
            else if (FHMain.API.DBW.IndexedFileCount == 1) 
            {
                G.Write("1 item was searched.");
            } 
            else 
            {
                G.Write("" + FHMain.API.DBW.IndexedFileCount + " items were searched.");
            }
            // The indexing note is skipped when Constants.Sandals is set. Otherwise paused is
            // reported before running, and running before stopped, each linking to a callback
            // handled by perform_callback.
            if (!Constants.Sandals) 
            {
                if (bBuildPaused) 
                {
                    if (G.NoFormatting) 
                    {
                        G.Linebreak();
                    } 
                    else 
                    {
                        G.Write("  ");
                    }
                    G.Write(
                        "Indexing is paused.  Results may be incomplete.  Click ");
                    G.BeginLink("start_indexing?1", LinkType.Callback);
                    G.Write("here");
                    G.EndLink();
                    G.WriteLine(" to start indexing.");
                } 
                else if (bBuildRunning) 
                {
                    if (G.NoFormatting) 
                    {
                        G.Linebreak();
                    } 
                    else 
                    {
                        G.Write("  ");
                    }
                    G.Write("Indexing is in progress.  Click ");
                    G.BeginLink("show_indexing?1", LinkType.Callback);
                    G.Write("here");
                    G.EndLink();
                    G.WriteLine(" for more information about indexing."); 
                } 
                else if (bBuildStopped) 
                {
                    if (G.NoFormatting) 
                    {
                        G.Linebreak();
                    } 
                    else 
                    {
                        G.Write("  ");
                    }
                    G.Write(
                        "Indexing is stopped.  Results may be incomplete.  Click ");
                    G.BeginLink("start_indexing?1", LinkType.Callback);
                    G.Write("here");
                    G.EndLink();
                    G.WriteLine(" to start indexing.");
                } 
                else 
                {
                    G.WriteLine("");
                }
            }

            // This note is added when Constants.DEFAULT_DEPTH is 11 or less. The count is
            // iFoundCount - iHi + 1, so 45 results with iHi 10 give 36.
            if (Constants.DEFAULT_DEPTH <= 11) 
            {
                G.BeginEm();
                G.Linebreak();
                int sr_hidden = iFoundCount - iHi + 1;
                G.Linebreak();
                G.Write("The remaining " + sr_hidden +
                    " results cannot be shown " +
                    "because your evaluation period has expired.");
                G.EndEm();
            }

            G.BeginTrimHeader();
            G.Linebreak();
            G.EndTrimHeader();
            G.BeginTable();

            // The first index record's score is the 100% reference for every score on the page;
            // with no records, 1.0 is used.
            if (FHMain.API.PD.arIndexRecords.Length > 0) 
            {
                f_highscore = FHMain.API.PD.arIndexRecords[0].score;
            } 
            else 
            {
                f_highscore = 1.0f;
            }

            error_count = 0;
            G.BeginResults();
            for (loop = iLo; loop <= iHi; loop++) 
            {
                result = FHMain.API.GetResult(loop);

                if (result == null) 
                {
                    error_count++;
                    continue;
                }
                Info = result.Info;


                if (f_highscore > 0) 
                {
                    // Scores are percentages of that reference, rounded by Convert.ToInt32, which
                    // rounds halves to even. 0.6 against 0.8 gives 75%, and a reference of 0 or
                    // below gives "NA".
                    score = (Convert.ToInt32(100 * result.Score / f_highscore)).ToString() + "%";
                } 
                else 
                {
                    score = "NA";
                }

                // For a result whose source is gone, the drive list is rebuilt once per page. A
                // null path, or a path whose drive is attached, means the file was moved or
                // deleted, so the result is skipped and counted. A path on a detached drive is
                // still listed from the index.
                if (!result.Info.bSrcExists) 
                {
                    if (!init) 
                    {
                        Drives = new LogicalDrives();
                        init = true;
                    }

                    if (Info.sPath == null) 
                    {
                        error_count++;
                        continue;
                    }

                    if (Drives.OnLine(Info.sPath)) 
                    {
                        error_count++;
                        continue;
                    }
                }
                // Web view puts the extract navigation links in a row of their own above each
                // result.
                if (G.WebView) 
                {
                    G.BeginTableRow();
                    G.BeginTableCell();
                    display_extract_links(ExtractSize, Info);
                    G.Linebreak();
                    G.EndTableRow();
                }

                G.BeginItem();
                G.BeginTableRow();

                G.BeginTableCell();
                G.BeginBold();
                G.BeginFont(Color.Blue);
                G.WriteRank(loop.ToString());
                G.EndFont();
                G.EndBold();
                G.EndTableCell();

                Utilities.FixTitle(Info);

                G.BeginTableCell();
                G.Write(" ");
                G.BeginFont(Color.Blue);

                // Web view links the title according to the entry type. Email and attachment links
                // use the mail id, folder links use the path with a trailing backslash, and the
                // rest use the path. List view instead records the type name and, for mail, the
                // mail id.
                if (G.WebView) 
                {
                    if (Info.eType == InfoEntry.Type.Email) 
                    {
                        G.BeginLink(Info.sMailID, LinkType.OMail);
                    } 
                    else if (Info.eType == InfoEntry.Type.Attachment) 
                    {
                        G.BeginLink(Info.sMailID, LinkType.OMailAttachment);
                    } 
                    else if (Info.eType == InfoEntry.Type.Folder) 
                    {
                        G.BeginLink(Info.sPath + @"\", LinkType.OFolder);
                    } 
                    else if (Info.eType == InfoEntry.Type.ZipItem) 
                    {
                        G.BeginLink(Info.sPath, LinkType.OArchiveItem);
                    } 
                    else 
                    {
                        G.BeginLink(Info.sPath, LinkType.Open);
                    }
                } 
                else 
                {
                    if (Info.eType == InfoEntry.Type.Email) 
                    {
                        G.WriteType("mail");
                        G.SetMailID(Info.sMailID);
                    } 
                    else if (Info.eType == InfoEntry.Type.Attachment) 
                    {
                        G.WriteType("attachment");
                        G.SetMailID(Info.sMailID);
                    } 
                    else if (Info.eType == InfoEntry.Type.Folder) 
                    {
                        G.WriteType("folder");
                    } 
                    else if (Info.eType == InfoEntry.Type.ZipItem) 
                    {
                        G.WriteType("zip item");
                    } 
                    else 
                    {
                        G.WriteType("file");
                    }
                }


                // Titles of the form ":[tag]rest" are split: the bracketed part, from index 1
                // through the ']', is written small, then the rest as the title. For
                // ":[tag]Report" the ']' is at 5, giving "[tag]" and "Report". A title that ends
                // at the ']' writes no title text.
                if (Info.sTitle.Equals("(no description available)")) 
                {
                    G.WriteTitle("Untitled");
                } 
                else
                {
                    if (Info.sTitle.StartsWith(":[") && 
                        Info.sTitle.IndexOf("]") > 0) 
                    {
                        G.BeginSmall();
                        G.Write(
                            Info.sTitle.Substring(
                                1, 
                                Info.sTitle.IndexOf(
                                    "]")));
                        G.Write(" ");
                        G.EndSmall();
                        if (Info.sTitle.Length > 
                            (Info.sTitle.IndexOf(
                                "]") + 1)) 
                        {
                            G.WriteTitle(
                                Info.sTitle.Substring(
                                    Info.sTitle.IndexOf(
                                        "]") + 1));
                        }
                    } 
                    else if (Info.eType == InfoEntry.Type.Attachment) 
                    {
                        G.BeginSmall();
                        G.Write("[Email attachment] ");
                        G.EndSmall();
                        G.WriteTitle(Info.sTitle);
                    } 
                    else if (Info.eType == InfoEntry.Type.Folder) 
                    {
                        G.BeginSmall();
                        G.Write("[Folder] ");
                        G.EndSmall();
                        G.WriteTitle(Info.sTitle);
                    } 
                    else if (UserPrefs.user.FileNameEnabled) 
                    {
                        // When the user prefers file names, plain entries show their file name
                        // instead of the indexed title.
                        G.WriteTitle(Info.Filename);
                    } 
                    else 
                    {
                        G.WriteTitle(Info.sTitle);
                    }
                }


                G.EndLink();
                G.EndFont();
                G.Write(" ");
                G.Linebreak();
                G.EndTableRow();

                G.BeginTableRow();
                G.BeginTableCell();
                G.WriteScore(score);
                G.EndTableCell();
                if (G.WebView) 
                {
                    // Web view shows extracts only when ExtractSize exceeds 1 and the entry is not
                    // a folder. A remembered offset and length for this file number take priority
                    // over ExtractSize, so an extract moved earlier reappears at the same place.
                    if (ExtractSize > 1 && Info.eType != InfoEntry.Type.Folder) 
                    {
                        G.BeginTableCell();
                        bool server = ((IndexRecord)FHMain.API.PD.hIndexRecords[Info.iNum.ToString()]).server;
                        int InitialOffset;

                        if (Info.bSupportedContent) 
                        {
                            if (FHMain.API.PD.hLastExtractOffsets.Contains(Info.iNum.ToString())) 
                            {
                                InitialOffset = (int)FHMain.API.PD.hLastExtractOffsets[Info.iNum.ToString()];
                                int ExtractLength = (int)FHMain.API.PD.hLastExtractLengths[Info.iNum.ToString()];
                                result.InitialOffset = InitialOffset;
                                insert_extract(result, ExtractLength);
                            } 
                            else 
                            {
                                insert_extract(result, ExtractSize);
                            }
                        } 
                        else 
                        {
                            G.BeginSmall();
                            G.BeginEm();
                            G.Write("Searching or displaying the content for this file type is not supported.");
                            G.EndEm();
                            G.EndSmall();
                            G.Linebreak();
                        }
                        G.EndTableRow();
                    }
                    if (ExtractSize > 1) 
                    {
                        G.BeginTableRow();
                        G.BeginTableCell();
                        G.EndTableCell();
                    }
                }
                G.BeginSmall();
                G.BeginFont(Color.Green);

                // The location line links to the file's directory. Web view bolds query matches in
                // the directory with regPnHilite and in the file name with regFnHilite.
                if (Info.eType == InfoEntry.Type.File) 
                {
                    G.BeginLink(Info.Directory, LinkType.ShowDir);
                    if (G.WebView) 
                    {
                        insert_hilite(Info.Directory, FHMain.API.PD.regPnHilite);
                        insert_hilite(Info.Filename, FHMain.API.PD.regFnHilite);
                    } 
                    else 
                    {
                        G.WriteFolderName(Info.Directory);
                        G.WriteFileName(Info.Filename);
                    }
                    G.EndLink();
                    G.Write(" - ");
                    G.WriteSize(Utilities.GetKMGString(Info.lLength).ToLower());
                    G.Write("b - ");
                    G.WriteDate(Info.dtWhen.ToShortDateString());
                } 
                else if (Info.eType == InfoEntry.Type.Folder) 
                {
                    // Folders link to themselves with a trailing backslash, which perform_page
                    // treats as a folder to display.
                    G.BeginLink(Info.sPath + @"\", LinkType.OFolder);
                    G.Write(Info.Directory);
                    if (G.WebView) 
                    {
                        insert_hilite(Info.Filename, FHMain.API.PD.regPnHilite);
                    } 
                    else 
                    {
                        G.WriteFolderName(Info.Directory);
                        G.WriteFileName(Info.Filename);
                    }
                    G.EndLink();
                    G.Write(" - ");

                    G.WriteDate(Info.dtWhen.ToShortDateString());
                } 
                else if (Info.eType == InfoEntry.Type.Attachment) 
                {
                    // Attachments show the mail folder and link the file name to the parent
                    // message; the size is shown only in web view.
                    G.WriteFolderName(Info.sMailFolder);
                    if (G.WebView) 
                    {
                        G.Write(" - ");
                    }
                    G.BeginLink(Info.sMailID, LinkType.OMail);
                    G.WriteFileName(Info.Filename);
                    G.EndLink();
                    if (G.WebView) 
                    {
                        G.Write(" - ");
                    }
                    if (G.WebView) 
                    {
                        G.WriteSize(Utilities.GetKMGString(Info.lLength).ToLower() + "b");
                        G.Write(" - ");
                    }
                    G.WriteDate(Info.dtWhen.ToShortDateString());
                    G.Write(" ");
                } 
                else if (Info.eType == InfoEntry.Type.Email) 
                {
                    // Email entries link to the message's folder, and an empty folder name gets a
                    // placeholder. List view shows only the part of the subtitle before its date
                    // marker, or "[error encountered]" when split_email_subtitle returns null.
                    G.BeginLink(Info.sMailID, LinkType.OMailDir);
                    if (G.WebView) 
                    {
                        if (Info.sMailFolder == "") 
                        {
                            G.WriteFolderName("[folder name not available]; ");
                        } 
                        else 
                        {
                            G.WriteFolderName(Info.sMailFolder + "; ");
                        }
                        G.WriteFileName(Info.sSubTitle);
                    } 
                    else 
                    {
                        string[] sEmailSubTitle = split_email_subtitle(Info);
                        if (Info.sMailFolder == "") 
                        {
                            G.WriteFolderName("[not available]");
                        } 
                        else 
                        {
                            G.WriteFolderName(Info.sMailFolder);
                        }
                        if (sEmailSubTitle == null) 
                        {
                            G.WriteFileName("[error encountered]");
                        } 
                        else 
                        {
                            G.WriteFileName(sEmailSubTitle[0]);
                        }
                        G.WriteSize(Utilities.GetKMGString(Info.lLength).ToLower());
                        G.WriteDate(Info.dtWhen.ToShortDateString());
                    }
                    G.EndLink();
                    G.Write(" ");
                } 
                else if (Info.eType == InfoEntry.Type.ZipItem) 
                {
                    // Archive items link to their archive, written with the item's folder and file
                    // name.
                    G.BeginLink(Info.ZipArchiveName, LinkType.OArchive);

                        G.WriteFolderName(Info.Directory);
                        G.WriteFileName(Info.Filename);

                    G.EndLink();
                    G.Write(" - ");
                    G.WriteSize(Utilities.GetKMGString(Info.lLength).ToLower());
                    G.Write("b - ");
                    G.WriteDate(Info.dtWhen.ToShortDateString());
                    G.Write(" ");
                }
                G.EndFont();
                G.EndSmall();
                G.Linebreak();
                G.EndTableCell();
                G.EndItem();
            }
            if (G.WebView) 
            {
                // A final navigation tools link closes the web-view result list.
                G.BeginLink("nav?bar", LinkType.NavTools);
                G.Write(" ");
                G.EndLink();
            }
            G.EndTable();
            G.EndResults();
            G.Resume();

            // The note is pluralized from the count: 1 gives "1 result was", and 3 gives "3
            // results were".
            if (error_count > 0) 
            {
                G.Linebreak();
                G.BeginEm();
                string sWere;
                if (error_count == 1) 
                {
                    sWere = " was ";
                } 
                else 
                {
                    sWere = "s were ";
                }
                G.Write(
                    error_count.ToString() +
                    " result" + sWere +
                    "not displayed because the file was " +
                    "deleted, moved or renamed since it was indexed." +
                    "  To avoid this condition in the future, select " +
                    "Options | Preferences from the menu, select " +
                    "the indexing tab, and check the \"Merge index after " +
                    "each indexing run\" box.");
                G.EndEm();
                G.Linebreak();
                G.Linebreak();
            }
            if (G.WebView) 
            {
                G.Linebreak();
                G.BeginHeaderFont();
                G.BeginBold();
                show_result_links(iLo, iHi, iFoundCount);
                G.EndBold();
                G.EndHeaderFont();
                G.EndFont();
            }
            G.WriteResponseTrailer();
            System.GC.Collect();
        }
        /// <summary>
        /// Splits an email subtitle at the first known date marker, checked in the order "Date:",
        /// "Created:", "Creation Time:", and returns two strings. For "From: someone; Date: x" the
        /// first part is "From: someone". With no marker the first part is the whole subtitle and
        /// the second is empty. Any exception, such as from a null subtitle, returns null.
        /// </summary>
        public string[] split_email_subtitle(InfoEntry e) {
            string[] parts = new string[2];
            try 
            {
                if (e.sSubTitle.IndexOf("Date:") >= 0) 
                {
                    parts[0] = Regex.Replace(e.sSubTitle, "; Date:.+$", "");
                    parts[1] = Regex.Replace(e.sSubTitle, "^.+; Date:", "");
                } 
                else if (e.sSubTitle.IndexOf("Created:") >= 0) 
                {
                    parts[0] = Regex.Replace(e.sSubTitle, "; Created:.+$", "");
                    parts[1] = Regex.Replace(e.sSubTitle, "^.+; Created:", "");
                } 
                else if (e.sSubTitle.IndexOf("Creation Time:") >= 0) 
                {
                    parts[0] = Regex.Replace(e.sSubTitle, "; Creation Time:.+$", "");
                    parts[1] = Regex.Replace(e.sSubTitle, "^.+; Creation Time:", "");
                } 
                else 
                {
                    parts[0] = e.sSubTitle;
                    parts[1] = "";
                }
                // The second part has " AM" and " PM" removed, then everything from its first
                // remaining space onward.
                parts[1] = Regex.Replace(parts[1], " AM", "");
                parts[1] = Regex.Replace(parts[1], " PM", "");
                parts[1] = Regex.Replace(parts[1], " .+$", "");

                return parts;
            } 
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Draws the extract pane for one result in list view: navigation links first, then the
        /// extract. A remembered offset and length for the file take priority over extract_size.
        /// When insert_extract reports a first highlight, the caret moves there so the view scrolls
        /// to it.
        /// </summary>
        public void display_listview_extract(int result_number, int extract_size) 
        {
            Midador.SearchResult result = FHMain.API.GetResult(result_number);
            InfoEntry info = result.Info;
            G.BeginNavigation();
            display_extract_links(extract_size, info);
            G.EndNavigation();
            G.BeginExtract();
            int p;
            if (info != null && info.bSupportedContent) 
            {
                if (FHMain.API.PD.hLastExtractOffsets.Contains(info.iNum.ToString())) 
                {
                    int InitialOffset = (int)FHMain.API.PD.hLastExtractOffsets[info.iNum.ToString()];
                    result.InitialOffset = InitialOffset;
                    int ExtractLength = (int)FHMain.API.PD.hLastExtractLengths[info.iNum.ToString()];
                    p = insert_extract(result, ExtractLength);
                } 
                else 
                {
                    p = insert_extract(result, extract_size);
                }
            } 
            else 
            {
                p = -1;
                G.BeginSmall();
                G.BeginEm();
                G.Write("Searching or displaying the content for this file type is not supported.");
                G.EndEm();
                G.EndSmall();
                G.Linebreak();
            }
            if (p >= 0) 
            {
                G.SelectionStart = p;
                G.SelectionLength = 0;
                G.ScrollToCaret();
            }
            G.EndExtract();
        }

        public void display_extract_links(int ExtractSize, InfoEntry InfoE) 
        {
            // Nothing is written unless ExtractSize is positive and the entry has supported
            // content, was not abandoned and is not a folder. Each link's text is one space, its
            // target starts "nav?" and its LinkType names the action. It ends the current table
            // cell and opens another, so the caller must have a cell open.
            if ((ExtractSize > 0) && InfoE.bSupportedContent && !(InfoE.Abandoned) && InfoE.eType != InfoEntry.Type.Folder) 
            {
                G.BeginLink("nav?bar", LinkType.NavTools);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.EndTableCell();
                G.BeginTableCell();
                G.BeginFont(Color.Blue);
                G.BeginBold();
                G.BeginLink("nav?<<", LinkType.NavPrev);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?>>", LinkType.NavNext);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?<", LinkType.NavLeft);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?>", LinkType.NavRight);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?├", LinkType.NavBegin);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?┤", LinkType.NavEnd);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?...", LinkType.NavLess);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?:::", LinkType.NavMore);
                G.Write(" ");
                G.EndLink();
                G.Write("                               ");
                G.BeginLink("nav?p<", LinkType.NavPrevSearch);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                G.BeginLink("nav?n>", LinkType.NavNextSearch);
                G.Write(" ");
                G.EndLink();
                G.Write("  ");
                if (G.ListView) 
                {
                    // List view adds two redraw links with the same target.
                    G.BeginLink("nav?redraw", LinkType.NavRedraw);
                    G.Write(" ");
                    G.EndLink();
                    G.Write("  ");
                    G.BeginLink("nav?redraw", LinkType.NavRedraw);
                    G.Write(" ");
                    G.EndLink();
                    G.Write("  ");
                }
                G.EndBold();
                G.EndFont();
            }
        }

        private void write_empty_arg_help() 
        {
            G.WriteResponseHeader("text/html; charset=ISO-8859-1", false);
            G.BeginFont(FontFamily.Swiss);
            G.Linebreak();
            G.BeginEm();
            G.Write("Please enter some search terms.");
            G.EndEm();
            G.Linebreak();
            G.WriteResponseTrailer();
        }

        private void write_no_result_message() 
        {
            G.WriteResponseHeader("text/html; charset=ISO-8859-1", false);
            G.BeginFont(FontFamily.Swiss);
            G.Linebreak();
            G.BeginEm();
            // The phrase-length message replaces the no-match message when the query's largest
            // phrase has more words than Constants.MAX_PHRASE.
            if (FHMain.API.PD.LargestPhrase > Constants.MAX_PHRASE)
            {
                G.Write(
                    "Phrases may not contain more than " + 
                    Constants.MAX_PHRASE + " words.");
            }
            else
            {
                G.Write("  There are no files that match the search terms.");
            }
            G.EndEm();
            G.Linebreak();
            G.Linebreak();
            G.EndFont();
            G.WriteResponseTrailer();
            System.GC.Collect();
        }

        /// <summary>
        /// Writes date query examples in the user's short date format. Two fixed sample dates go
        /// through ToShortDateString, and the four-digit year is cut to two digits. TRIM then drops
        /// the last three characters, so a month/day/year format yields both a full date and a
        /// month-and-day form. A mode of -2 first adds a bad-format line.
        /// </summary>
        private void write_date_help(int mode) 
        {
            G.WriteResponseHeader("text/html; charset=ISO-8859-1", false);
            if (-2 == mode) 
            {
                G.BeginEm();
                G.Write("Bad date format.");
                G.EndEm();
                G.Linebreak();
                G.Linebreak();
            }
            DateTime TEST1 = new DateTime(2003, 10, 01);
            DateTime TEST2 = new DateTime(2003, 10, 23);
            string FORMAT1 = TEST1.ToShortDateString();
            string FORMAT2 = TEST2.ToShortDateString();
            FORMAT1 = FORMAT1.Replace("2003", "03");
            FORMAT2 = FORMAT2.Replace("2003", "03");
            string TRIM1 = FORMAT1.Substring(0, FORMAT1.Length - 3);
            string TRIM2 = FORMAT2.Substring(0, FORMAT2.Length - 3);
            G.Write(
                "Here are some example date formats.  You " +
                "can specify exact dates or use descriptive words.");
            G.Linebreak();
            G.Linebreak();
            G.Write("     " + FORMAT2);
            G.Linebreak();
            G.Write("     " + TRIM2);
            G.Linebreak();
            G.Write("     " + FORMAT1 + " to " + FORMAT2);
            G.Linebreak();
            G.Write("     " + TRIM1 + " to " + TRIM2);
            G.Linebreak();
            G.Write("     before " + TRIM1);
            G.Linebreak();
            G.Write("     after " + TRIM1);
            G.Linebreak();
            G.Write("     today");
            G.Linebreak();
            G.Write("     yesterday");
            G.Linebreak();
            G.Write("     this week");
            G.Linebreak();
            G.Write("     last week");
            G.Linebreak();
            G.Write("     2 weeks ago");
            G.Linebreak();
            G.Write("     last 2 months");
            G.Linebreak();
            G.Linebreak();
        }

        /// <summary>
        /// Builds the message shown when no index can be searched. After the first test, which
        /// returns a fixed message, hints are added for an empty extension or folder selection,
        /// each pointing to the Options menu. When both selections exist but no build is running,
        /// the text asks the user to start indexing.
        /// </summary>
        private string GetReason() 
        {
            if (Notes.isBigEndian && !FHMain.API.DBW.PrimaryDbAvailable) 
            {
                return @"You cannot search because there is no index available and your evaluation period has expired.  Please visit www.midador.example to obtain a license.";
            } 
            string sReason = "There are no files ready for searching.";
            if (sExtensions == "") 
            {
                sReason += "  You need to select the file types you wish to search.";
            }
            if (sFolders == "") {
                sReason += "  You need to select the folders you wish to search.";
            }
            if (sExtensions == "" || sFolders == "") 
            {
                sReason += "  Please make these selections through the Options menu.";
            } 
            else if (!(bBuildRunning)) 
            {
                sReason += "  Please select Indexing >> Start from the menu.";
            } 
            else if ((!bBuildRunning) && (0 == FHMain.API.DBW.InfoCount)) 
            {
                sReason = "Midador Search did not find any searchable files in your selected folders.";
            } 
            else 
            {
                sReason = "Midador Search is building the search index.  "
                + "Some entries should be available for searching soon.  Please try entering your request again.";
            }
            return sReason;
        }

        /// <summary>
        /// Opens an email attachment from its identifier. The mail session must be open; otherwise
        /// a message box is shown and nothing else happens. writeAttachment saves the attachment
        /// and returns the saved file's path, the session is closed, and the file is displayed. Any
        /// exception from displaying it is ignored.
        /// </summary>
        public void OpenAttachment(string Path) 
        {
            OutlookMail om = new OutlookMail();

            if (!om.mailOpened) 
            {
                MessageBox.Show(
                    "You must have Outlook running before you can " + 
                    "access an Outlook attachment.", "Outlook Not Running", 
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string sOutput;
            string sFile = om.writeAttachment(Path, out sOutput);

            om.Close();

            try 
            {
                G.DisplayFile(sFile);
            }
            catch 
            {}
        }

        /// <summary>
        /// Opens whatever a page request names. Forward slashes first become backslashes, so
        /// "C:/a/b.txt" becomes "C:\a\b.txt". The tests then run in order: attachment identifier,
        /// folder, then file, with a message instead of opening when the file cannot be found.
        /// </summary>
        private void perform_page(string Page) 
        {
            string pg = Page;

            pg = Regex.Replace(pg, "/", @"\");

            // outlook attachment identifiers
            if (Regex.IsMatch(pg, @"^[^:][^:]+:[^:]+:[^:]+$")) 
            {
                // An identifier has exactly two colons and a first segment of at least two
                // characters. A drive path such as "C:\x", with one colon and a one-letter first
                // segment, does not match.
                OpenAttachment(pg);
                return;
            }

            // A trailing backslash marks a folder, which is displayed directly; errors from
            // displaying it are ignored.
            if (Regex.IsMatch(pg, @"\\$")) 
            {
                try 
                {
                    G.DisplayFile(pg);
                }
                catch 
                { }
                return;
            }

            // A path that does not exist is retried with "%20" turned into spaces, so
            // "C:\my%20file.txt" can open "C:\my file.txt".
            if (!File.Exists(pg)) 
            {
                pg = Regex.Replace(pg, @"%20", " ");
            }

            if (!File.Exists(pg)) 
            {
                // If the drive is attached, the file was moved or deleted; otherwise the drive
                // itself is reported as unavailable.
                if (Drives.OnLine(pg)) 
                {
                    new InformationForm(
                        "Cannot find file at the specified location (" + pg + 
                        ").  You may have renamed or moved the file since the last time the indexer ran.  This entry will be removed from the database the next time the indexer runs.", 
                        "File Not Found");
                } 
                else 
                {
                    new InformationForm(
                        "The drive containing " + pg + 
                        " is not available.  The file cannot be opened.", 
                        "Drive Not Available"); 
                }
                return;
            }

            G.DisplayFile(pg);
        }

        [STAThread]
        public void start_server(TextBox w_tw) 
        {
        }

        public void finish_server() 
        {
            // Closes the database reader that service_request and show_abandoned open on demand.
            FHMain.API.DBW.CloseDatabaseReader();
        }
 
        /// <summary>
        /// Parses ARGS[1] into a command and runs it. The tests run in the order search, image,
        /// extract, showdir, nav, and anything else is treated as a page path. For
        /// "search-1-10?all=foo" the prefix is removed and the rest is split into "1", "10" and
        /// "all=foo", so LO becomes 1, HI 10 and SEARCH "all=foo". G.CloseRequest runs after every
        /// command.
        /// </summary>
        public void service_request(string[] ARGS, string Message, int Adjust, 
            int ExtractSize, bool ClearExtracts) 
        {
            // ex: "GET /search-1-10?advanced=unindexed+HTTP/1.1"
            //   Method = GET
            //   URL = /search-1-10?advanced=unindexed
            //   HTTP version = HTTP/1.1

            if (regSearchCmd.IsMatch(ARGS[1])) 
            {
                SEARCH = ARGS[1];
                SEARCH = regSearch.Replace(SEARCH, "");
                ARGS = regDashOrHook.Split(SEARCH, 3);
                LO = Convert.ToInt32(ARGS[0]);
                HI = Convert.ToInt32(ARGS[1]);
                SEARCH = regNotHook.Replace(SEARCH, "");
                CMD = EnumCmd.Search;
            } 
            else if (regImageCmd.IsMatch(ARGS[1])) 
            {
                IMAGE = regImageCmd.Replace(ARGS[1], "");
                CMD = EnumCmd.Image;

            } 
            else if (regExtractCmd.IsMatch(ARGS[1])) 
            {
                CMD = EnumCmd.Extract;

            } 
            else if (regShowDirCmd.IsMatch(ARGS[1])) 
            {
                CMD = EnumCmd.ShowDir;

            } 
            else if (regNavigateCmd.IsMatch(ARGS[1])) 
            {
                CMD = EnumCmd.Navigate;

            } 
            else 
            {
                PAGE = ARGS[1];
                CMD = EnumCmd.Page;
            }

            switch (CMD) 
            {
                case EnumCmd.Search:

                    // The lock keeps this search from running alongside show_abandoned, which
                    // takes the same lock to open the reader. An open reader is used as it is, and
                    // a closed one is opened when the primary database exists. Otherwise the
                    // reason text is shown instead of results.
                    lock (FHMain.API.DBW) 
                    {
                        string s;

                        if (FHMain.API.DBW.ReaderIsOpen) 
                        {
                            search_and_display_results(LO, HI, SEARCH, Message, Adjust, ExtractSize, ClearExtracts);
                        }
                        else if (FHMain.API.DBW.PrimaryDbAvailable)
                        {
                            FHMain.API.DBW.OpenDatabaseReader(tw, out s);
                            search_and_display_results(LO, HI, SEARCH, Message, Adjust, ExtractSize, ClearExtracts);
                        }
                        else 
                        {
                            s = GetReason();
                            show_empty_response(s);
                        }
                    }
                    break;

                case EnumCmd.Page:
                    perform_page(PAGE);
                    break;

                case EnumCmd.Image:
                    break;
            }
            G.CloseRequest();
        }

        //Open the recently extracted file...
        public void OpenArchiveItem(string[] args) 
        {
            // args[1] is the archive item path. Its file name, everything after the last slash or
            // backslash, is joined to the temporary folder's base path, so "C:\a\b.txt" is
            // extracted to that folder as b.txt and then displayed. If the folder cannot be
            // created, the method returns without extracting.
            TempFileCollection tf = new TempFileCollection();

            try 
            {
                if (!Directory.Exists(tf.BasePath + @"\"))
                {
                    Directory.CreateDirectory(tf.BasePath + @"\");
                }
            }
            catch 
            {
                return;
            }

            string path = tf.BasePath + @"\" + Regex.Replace(args[1], @"^.*[\\/]", "");

            Filter.ExtractZip(args[1], path);
            G.DisplayFile(path);
        }

        /// <summary>
        /// Writes s as an emphasized line between line breaks; show_message below writes it as a
        /// plain line instead.
        /// </summary>
        public void show_empty_response(string s) 
        {
            G.WriteResponseHeader("text/html", false);
            G.BeginFont(FontFamily.Swiss);
            G.Linebreak();
            G.BeginEm();
            G.Write(s);
            G.EndEm();
            G.Linebreak();
            G.WriteResponseTrailer();
        }

        public void show_message(string s) 
        {
            G.WriteResponseHeader("text/html", false);
            G.BeginFont(FontFamily.Swiss);
            G.WriteLine(s);
            G.WriteResponseTrailer();
        }

        /// <summary>
        /// Writes the indexing status page from the Builder's most recent folder scan. No status is
        /// shown when no folders are known, or while a scan runs. Otherwise it lists each folder
        /// with its selected and indexed counts, then counts per extension, then totals. The totals
        /// cover only listed folders, and mail and attachment folders are skipped when
        /// FHMain.EBS.OutlookEnabled is false.
        /// </summary>
        public void show_indexing_status() 
        {
            bool status_unavailable;
            int all_supported_files = 0;
            int all_indexed_files = 0;
            int all_null_info_files = 0;
            if (this.Builder.Folders == null) 
            {
                status_unavailable = true;
            } 
            else if (this.Builder.Folders.Count == 0) 
            {
                status_unavailable = true;
            } 
            else 
            {
                status_unavailable = false;
            }
            if (status_unavailable) 
            {
                G.WriteResponseHeader("text/html", false);
                G.BeginFont(FontFamily.Swiss);
                G.Linebreak();
                G.BeginEm();
                G.Write("Indexing status is not available until the indexer has started.  "); 
                G.Write("To start the indexer, select Indexing | Start from the menu"); 
                G.Linebreak();
                G.EndEm();
                G.WriteResponseTrailer();
                return;
            }
            if (this.Builder.Folders.Scanning) 
            {
                G.WriteResponseHeader("text/html", false);
                G.BeginFont(FontFamily.Swiss);
                G.Linebreak();
                G.BeginEm();
                G.WriteLine("Indexing status is not available because a folder scan is in progress.  Please try again.");
                G.EndEm();
                G.WriteResponseTrailer();
                return;
            }
            G.WriteResponseHeader("text/html", true);
            G.BeginFont(FontFamily.Swiss);
            G.Linebreak();
            G.BeginEm();
            G.WriteLine("Indexing status as of the most recent folder scan.");
            G.EndEm();
            G.Linebreak();
            if (this.Builder.CurrentTask != null && this.Builder.CurrentTask != "") 
            {
                G.BeginBold();
                G.WriteLine("Current indexing task");
                G.EndBold();
                G.WriteLine("  " + this.Builder.CurrentTask);
                G.Linebreak();
            }
            foreach (FolderData data in this.Builder.Folders.folderData) 
            {
                G.BeginBold();
                if (data.Type == FolderType.Mail && !FHMain.EBS.OutlookEnabled) 
                {
                } 
                else if (data.Type == FolderType.Attach && !FHMain.EBS.OutlookEnabled) 
                {
                } 
                else 
                {
                    switch (data.Type) 
                    {
                        case FolderType.File:
                            G.Write("[File Folder] ");
                            break;
                        case FolderType.Mail:
                            G.Write("[Outlook Email Folder] ");
                            break;
                        case FolderType.Attach:
                            G.Write("[Outlook Email Attachments] ");
                            break;
                    }
                    G.WriteLine(data.Pathname);
                    G.EndBold();
                    G.WriteLine("  " + data.SupportedFiles + " files are selected, "
                    + data.IndexedFiles + " files are indexed now.");
                    // File folders whose drive was offline keep their existing index entries, and
                    // the note says so.
                    if (data.Type == FolderType.File && !data.OnLine) 
                    {
                        G.BeginEm();
                    G.WriteLine("  The drive for this folder was off line when folders were scanned.  Files that are already indexed can be searched.  Index entries will not be modified until the drive is on line or until you remove the folder from your selected folder list.");
                        G.EndEm();
                    }
                    G.Linebreak();
                    all_supported_files += data.SupportedFiles;
                    all_indexed_files += data.IndexedFiles;
                    all_null_info_files += data.AbandonedFiles;
                }
            }
            ArrayList Exts = this.Builder.Folders.Extensions;
            if (Exts != null) 
            {
                G.BeginBold();
                G.Write("Summary of found and indexed files by file type");
                G.EndBold();
                G.WriteLine(" ");
                foreach (string thisExt in Exts) 
                {
                    int countfound = this.Builder.Folders.ExtensionCount(thisExt);
                    int countindex = this.Builder.Folders.ExtensionIndexed(thisExt);
                    G.WriteLine("  " + thisExt + ", " + countfound + " found, " + countindex + " indexed");
                }
                G.Linebreak();
            }
            // Singular wording is used only for exactly one file: 1 gives "1 file is", while 0 or
            // 2 give "files are".
            string s = all_supported_files == 1 ? "" : "s";
            string Verb = all_supported_files == 1 ? "is" : "are";
            G.WriteLine("A total of " + all_supported_files + " file" + s + " "
                + Verb + " selected for indexing, " + all_indexed_files + " "
                + Verb + " indexed now.");
            G.Linebreak(1);
            G.BeginBold();
            G.EndBold();
            G.Write("Click ");
            G.BeginLink("show_abandoned?1", LinkType.Callback);
            G.Write("here");
            G.EndLink();
            G.WriteLine(" to see the files that could not be indexed.");
            G.Write("Click ");
            G.BeginLink("show_log?1", LinkType.Callback);
            G.Write("here");
            G.EndLink();
            G.Write(" to see recent log entries from the Midador Search indexer.");
            // The limit note appears only when indexed files fall short of selected files minus
            // abandoned ones and the indexed count exceeds Constants.DIALOG_WIDTH, the number the
            // note names as the maximum.
            if (all_indexed_files < all_supported_files - all_null_info_files &&
                    all_indexed_files > Constants.DIALOG_WIDTH) 
            {
                G.BeginEm();
                G.Linebreak(2);
                G.Write("Some files were not indexed because the total number of selected files exceeds the supported maximum of ");
                G.Write(Constants.DIALOG_WIDTH.ToString() + ".  You can use the Options menu to change your file type or folder selections to ");
                G.WriteLine("reduce the number of files selected for indexing.");
                G.EndEm();
            }
            G.WriteResponseTrailer();
        }

        public bool ReadyToBuild 
        {
            get 
            {
                // True when both extensions and folders are selected, or when email indexing is
                // enabled regardless of them. Only empty strings count as missing, so null values
                // pass the check.
                return (sExtensions != "" &&
                    sFolders != "") || UserPrefs.email.OutlookEnabled;
            }
        }

        /// <summary>
        /// Walks file numbers 1 through tInfo.iLast inclusive. Each existing entry that is not
        /// indexed and whose number holds no allocated storage in FHMain.API.Efs is demoted; null
        /// entries are skipped.
        /// </summary>
        private void ReleaseUnallocatedFileNumbers(FileInfoDB tInfo) 
        {
            {
                InfoEntry tEntry;
                EfsFileInfo tStats;
                for (int i = 1; i <= tInfo.iLast; i++) 
                {
                    tEntry = tInfo.Get(i);
                    if (tEntry != null && !(tEntry.bIndexed)) 
                    {
                        tStats = new EfsFileInfo(FHMain.API.Efs, i);
                        if (!tStats.Allocated) 
                        {
                            tInfo.Demote(tEntry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one index build pass. It prepares the Builder, opens the file database, scans
        /// folders with GetDirs, releases unallocated file numbers, then calls DoBuild when folders
        /// were found or compression is due. Before each stage it checks Constants.CancelBuild and
        /// waits while bPauseBuild is set. Every exit after bBuildRunning is set clears it and
        /// calls Database.CleanupAppDir. It returns the indexed total, or 0 when cancelled before
        /// starting or when the file limit is reached.
        /// </summary>
        public int do_builder(TextBox w_tw, int trueindexed, bool forcecompress) 
        {
            if (Constants.CancelBuild) 
            {
                return 0;
            }
            // These are reset before Init, so each pass starts numbering from 1 with the limit
            // flag clear.
            this.Builder.LowestAvailableFilenum = 1;
            this.Builder.ReachedMaxFiles = false;
            string[] folders = Regex.Split(sFolders, "\\|");
            this.Builder.Init(Constants.sIndexData, folders, sExtensions, w_tw,
                FHMain.API.Efs);

            bBuildRunning = true;
            FileInfoDB tInfo = new FileInfoDB(sExtensions);
            tInfo.OpenInfoReader();
            tInfo.TrueIndexedTotalCount = trueindexed;

            if (Constants.CancelBuild) 
            {
                bBuildRunning = false;
                Database.CleanupAppDir();
                return tInfo.IndexedTotalCount;
            }

            while (bPauseBuild) 
            {
                // The pause wait polls every 1500 ms, so a cancel during a pause is noticed within
                // about a second and a half.
                Thread.Sleep(1500);
                if (Constants.CancelBuild) 
                {
                    bBuildRunning = false;
                    Database.CleanupAppDir();
                    return tInfo.IndexedTotalCount;
                }
            }

            // The total is cleared just before GetDirs. GetDirs returns a count that, together
            // with the compression test, decides whether DoBuild runs.
            tInfo.IndexedTotalCount = 0;
            int numfolders = this.Builder.GetDirs(FHMain.API.DBW, tInfo);

            if (Constants.CancelBuild) 
            {
                bBuildRunning = false;
                Database.CleanupAppDir();
                return tInfo.IndexedTotalCount;
            }

            ReleaseUnallocatedFileNumbers(tInfo);

            // At the file limit with nothing deleted, the build stops here. The count is recorded,
            // ReachedMaxFiles is set, the build is ended as on a cancel, and 0 is returned.
            if (tInfo.IndexedTotalCount >= Constants.DEFAULT_WIDTH && tInfo.FilesDeleted <= 0) 
            {
                this.Builder.IndexedFileCount = tInfo.IndexedTotalCount;
                this.Builder.ReachedMaxFiles = true;
                bBuildRunning = false;
                Database.CleanupAppDir();
                return 0;
            }

            // Compression is due when more than a fifth of entries were deleted, using integer
            // division, or when forced. With 1000 entries, 201 deletions compress and 200 do not.
            bool compress = tInfo.FilesDeleted > (tInfo.Count / 5)
                || forcecompress;

            if (numfolders > 0 || compress) 
            {
                if (Constants.CancelBuild) 
                {
                    bBuildRunning = false;
                    Database.CleanupAppDir();
                    return tInfo.IndexedTotalCount;
                }

                while (bPauseBuild) 
                {
                    Thread.Sleep(1500);
                    if (Constants.CancelBuild) 
                    {
                        bBuildRunning = false;
                        Database.CleanupAppDir();
                        return tInfo.IndexedTotalCount;
                    }
                }

                // DoBuild's result becomes the cancel flag, so a true return ends this pass as a
                // cancel. While the flag stays true, a later do_builder call returns 0 at its
                // first check.
                Constants.CancelBuild = this.Builder.DoBuild(FHMain.API.DBW, tInfo, compress);
                if (Constants.CancelBuild) 
                {
                    bBuildRunning = false;
                    Database.CleanupAppDir();
                    return tInfo.IndexedTotalCount;
                }

                while (bPauseBuild) 
                {
                    Thread.Sleep(1500);
                    if (Constants.CancelBuild) 
                    {
                        bBuildRunning = false;
                        Database.CleanupAppDir();
                        return tInfo.IndexedTotalCount;
                    }
                }
            }
            bBuildRunning = false;
            Database.CleanupAppDir();
            return tInfo.IndexedTotalCount;
        }

        public void scan_folders() 
        {
        }

        /// <summary>
        /// Dispatches a callback link such as "show_abandoned?1", split at '?' into the name and
        /// its argument. Names must match exactly, except "cached", which only needs to start the
        /// name. An unknown name does nothing.
        /// </summary>
        public void perform_callback(string[] args) 
        {
            string[] more_args;
            if (args[1].IndexOf('?') >= 0) 
            {
                more_args = Regex.Split(args[1], "\\?");
            } 
            else 
            {
                more_args = new string[1];
                more_args[0] = args[1];
            }
            if (more_args[0] == "show_abandoned") 
            {
                show_abandoned(more_args);
                return;
            }
            if (more_args[0] == "show_indexing") 
            {
                show_indexing(more_args);
                return;
            }
            if (more_args[0] == "start_indexing") 
            {
                start_indexing(more_args);
                return;
            }
            if (more_args[0] == "show_log") 
            {
                show_log(more_args);
                return;
            }
            if (more_args[0].StartsWith("cached")) 
            {
                cached(more_args);
                return;
            }
        }

        public void start_indexing(string[] args) 
        {
            G.StartIndexing();
        }

        public void show_indexing(string[] args) 
        {
            G.WriteResponseHeader("text/html", true);
            G.BeginFont(FontFamily.Swiss);
            G.WriteLine("");
            G.WriteLine("Midador Search provides instant search results by pre-indexing all of the files that you have selected with its Folder Chooser and Extension Chooser.  Unlike many other desktop search tools that do not index all of the words in a file, Fenvodex Search will index every word, even within large files.  So, building a complete index for the first time may take a while - about one hour per 500 files indexed.  This process is well worth the wait.  After all, how long have you lived without Midador Search?");
            G.Linebreak();
            G.WriteLine("You can search while the index is being built, but your search results may be incomplete.  Once the index is built, Midador Search will periodically update the index to reflect changes to your files.   Updating the index takes much less time than the time required to build the complete index.");
            G.Linebreak();
            G.WriteLine("The two bars at the bottom right of the window show the progress of indexing.  The top bar shows the progress of the current indexing batch, and the bottom bar shows the total progress.  You can see more details about the indexing status by selecting Indexing | Show Status from the menu.");
        }

        /// <summary>
        /// Shows the indexer log under the Log.Resource lock. An open log is closed first so the
        /// file can be read, and reopened by Append afterwards. The first line is skipped and the
        /// first four characters of each later line are dropped, so "abcdError" is written as
        /// "Error". Lines of four characters or fewer are left out.
        /// </summary>
        public void show_log(string[] args) 
        {
            TextReader log;
            string l;
            lock (Log.Resource) 
            {
                bool reopen;
                if (Log.Opened) 
                {
                    Log.Close();
                    reopen = true;
                } 
                else 
                {
                    reopen = false;
                }
                G.WriteResponseHeader("text/html", true);
                G.BeginFont(FontFamily.Swiss);
                G.Linebreak();
                G.BeginEm();
                G.WriteLine("Recent log entries describing problems found by the Midador Search indexer appear below.  Some filter errors may be listed for your files.  This does NOT mean the files are bad.  It simply means that their format is not supported by Midador Search or text filter software included with your system.");
                G.EndEm();
                G.Linebreak();
                if (File.Exists(Constants.sIndexData + "\\fhs.log")) 
                {
                    log = File.OpenText(Constants.sIndexData + "\\fhs.log");
                    l = log.ReadLine();
                    l = log.ReadLine();
                    while (l != null) 
                    {
                        if (l.Length > 4) 
                        {
                            l = l.Substring(4, l.Length - 4);
                            G.WriteLine(l);
                        }
                        l = log.ReadLine();
                    }
                    log.Close();
                }
                G.WriteResponseTrailer();
                if (reopen) 
                {
                    Log.Append();
                }
            }
        }

        /// <summary>
        /// Shows the stored text for the file number in args[1]. Each stored line is passed to
        /// G.Write with no break added between lines.
        /// </summary>
        private void cached(string[] args) 
        {
            InfoEntry ie = new InfoEntry(FHMain.API.Efs, Convert.ToInt32(args[1]));
            G.WriteResponseHeader("text/html", true);
            G.BeginFont(FontFamily.Swiss);
            if (ie != null) 
            {
                G.Write("Cached text from " + ie.sPath);
                EfsStreamReader r = new EfsStreamReader(FHMain.API.Efs);
                if (r != null) 
                {
                    r.Open(ie.iNum);
                    string l;
                    while ((l = r.ReadLine()) != null) 
                    {
                        G.Write(l);
                    }
                }
            }
            G.WriteResponseTrailer();
        }

        /// <summary>
        /// Lists abandoned files from the file number in args[1], opening the database reader when
        /// needed under the same lock as searches. It stops once more than 1000 are listed, so at
        /// most 1001 paths appear, and then links to the next unchecked number. For example,
        /// starting at 1, if the 1001st abandoned file is number 5000, the link is
        /// "show_abandoned?5001".
        /// </summary>
        public void show_abandoned(string[] args) 
        {
            InfoEntry info;
            string sMessageid;
            int j;
            int s = Convert.ToInt32(args[1]);
            G.WriteResponseHeader("text/html", true);
            G.BeginFont(FontFamily.Swiss);
            G.BeginEm();
            G.WriteLine("Files that could not be indexed as of the most recent folder scan.");
            G.EndEm();
            G.Linebreak();
            lock (FHMain.API.DBW) 
            {
                if (!(FHMain.API.DBW.ReaderIsOpen) && FHMain.API.DBW.InfoDbAvailable) 
                {
                    FHMain.API.DBW.OpenDatabaseReader(tw, out sMessageid);
                }
                if (FHMain.API.DBW.ReaderIsOpen) 
                {
                    j = 0;
                    while (s < FHMain.API.DBW.FileAbandonedFlags.Count) 
                    {
                        info = new InfoEntry(FHMain.API.Efs, s);
                        if (info != null) 
                        {
                            if (info.Abandoned) 
                            {
                                j++;
                                G.WriteLine(info.sPath);
                            }
                        }
                        s++;
                        if ((j > 1000)) 
                        {
                            break;
                        }
                    }
                    // The all-indexed message appears whenever this page found none, including a
                    // continuation page past the last abandoned file.
                    if (j == 0) 
                    {
                        G.WriteLine("All files that were processed were succesfully indexed.");
                    } 
                    else if (s < FHMain.API.DBW.FileAbandonedFlags.Count) 
                    {
                        G.Linebreak();
                        G.Write("Click ");
                        G.BeginLink("show_abandoned?" + s, LinkType.Callback);
                        G.Write("here");
                        G.EndLink();
                        G.Write(" to see more files that could not be indexed.");
                    }
                    G.Linebreak();
                } 
                else 
                {
                    G.WriteLine(GetReason());
                }
            }
            G.WriteResponseTrailer();
        }
    }
}
