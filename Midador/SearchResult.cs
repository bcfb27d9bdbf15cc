/*
 * Wraps one search hit and cuts readable text extracts out of that file's stored text in the Efs
 * store. GetFirstExtract builds a first window centred on the earliest search or highlight term it
 * finds, then encodes the window as six dash-separated numbers in ExtractParameters.
 * NavigateExtract depends on that string: it parses it, moves or resizes the window per a "nav?"
 * command (using FindTermsInFile for term jumps), rereads the bytes, and rewrites
 * ExtractParameters and the per-file offset tables in PersistentData, which later first extracts
 * reuse. Both public entry points turn any exception into a null result.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using Evbedex;
using PdfTools;

namespace Midador
{

	public class SearchResult {

        private float score;
		private int initialOffset;
		private InfoEntry info;
		private int number;
		private Efs Efs;

		/// <summary>
		/// Shared with other results; the extract code reads its term lists and writes each file's
		/// last extract offset and length into it.
		/// </summary>
		private PersistentData PD = null;
		/// <summary>
		/// Set by the "nav?p&lt;" and "nav?n&gt;" commands to the lowercased terms they searched
		/// for.
		/// </summary>
		public ArrayList SearchTerms = null;
		/// <summary>
		/// Six dash-separated fields: result number, file number, file offset, buffer size, string
		/// offset, string length, for example "3-17-4096-19384-120-198". NavigateExtract cannot run
		/// until this is set; Regex.Split on null throws and the caller gets null.
		/// </summary>
		public string ExtractParameters = null; 

		public SearchResult (float s, int o, InfoEntry e, int n, Efs f, PersistentData pd)
		{
			score = s;
			initialOffset = o;
			info = e;
			number = n;
			Efs = f;
			PD = pd;
		}

		public int Number {
			get { 
				return number; 
			}
		}

		public float Score {
			get { 
				return score; 
			}
		}

		/// <summary>
		/// When the shared tables hold no earlier extract for this file, get_initial_extract starts
		/// reading the file here.
		/// </summary>
		public int InitialOffset {
			get { 
				return initialOffset; 
			}

			set { 
				initialOffset = value; 
			}
		}

		/// <summary>
		/// Each text property passes the InfoEntry value through Search, which returns it
		/// unchanged; only Title passes true as the second argument.
		/// </summary>
		public string Path {
			get{
				return Search(info.sPath, false) ; 
			}
		}

		public string Folder {
			get {
				return Search(info.Directory, false) ; 
			}
		}

		public string Filename {
			get {
				return Search(info.Filename, false); 
			}
		}

		public string Title {
			get {
				return Search(info.sTitle, true); 
			}
		}

		public DateTime Modified {
			get {
				return info.dtWhen; 
			}
		}

		public long Length {
			get {
				return info.lLength; 
			}
		}

		public long WordCount {
			get {
				return info.lWordCount; 
			}
		}

		public InfoEntry Info {
			get {
				return info; 
			}
		}

        /// <summary>
        /// Line breaks are collapsed by default here, while the one-argument NavigateExtract keeps
        /// them.
        /// </summary>
        public string GetFirstExtract(int length)
        {
            try
            {
                return get_initial_extract(this, length, true);
            }
            catch
            {
                return null;
            }
        }
		public string GetFirstExtract(int length, bool cleanup)
		{ 
			try{
				return get_initial_extract(this, length, cleanup); 
			}
			catch{
				return null;
			}
		}

        public string NavigateExtract(string cmd)
        {
            try
            {
                return navigate_extract(this, cmd, false);
            }
            catch
            {
                return null;
            }
        }

		public string NavigateExtract(string cmd, bool cleanup)
		{	
			try{
				return navigate_extract(this, cmd, cleanup);
			} 
			catch{
				return null;
			}
		}

		/// <summary>
		/// The requested size is raised to at least 50 characters. Reading starts at InitialOffset,
		/// or at the last offset NavigateExtract recorded for this file, in which case that stored
		/// length is read and no term centring is done.
		/// </summary>
		private string get_initial_extract(SearchResult result, int ExtractSizeRequested, bool cleanup)
		{

 			int BufferSize = 19384;
			TextExtract Extract = new TextExtract();
			byte[] eBytes = new byte[BufferSize];
			string sTrimmed;
			int Beginning, Ending, start;
			bool bLoad, bCalculate;
			int IE = ExtractSizeRequested;
			if(IE < 50) IE = 50;

			long FileOffset;
			int bytesRead;
			int StartOffset = result.InitialOffset;

			if (PD.hLastExtractOffsets.Contains(result.Info.iNum.ToString()))
			{
				// The stored values are boxed ints written by navigate_extract, so these casts
				// must stay (int) to unbox.
				BufferSize = (int)PD.hLastExtractLengths[result.Info.iNum.ToString()];
				FileOffset = (int)PD.hLastExtractOffsets[result.Info.iNum.ToString()];
				Extract.FileOffset = FileOffset;
				bCalculate = false;
			}
			else
			{
				Extract.BufferSize = BufferSize;
				FileOffset = StartOffset;
				Extract.FileOffset = FileOffset;
				bCalculate = true;
			}

            // Only indexed, existing, non-abandoned files are read. Otherwise Text stays "" and an
            // empty extract is returned, with ExtractParameters still written.
            EfsFileInfo fileInfo = new EfsFileInfo(this.Efs, result.Info.iNum);
			// load raw textual data from Efs object
			if(result.Info.bIndexed && fileInfo.Exists && !result.Info.Abandoned)
			{
				long FileLen = fileInfo.Length;
				EfsStreamReader r = new EfsStreamReader(this.Efs);
				r.Open(fileInfo);
				r.Position = FileOffset;

				bytesRead = r.Read(eBytes, 0, BufferSize);
				r.Close();
				bLoad = true;
			}
			else
			{
				bytesRead = 0;
				bLoad = false;
			}
			if(bLoad){
				int ib = 0; int ie = bytesRead - 1;
				// Unless reading from the file start, leading bytes up to the first whitespace are
				// dropped so the extract does not begin mid-word.
				if(StartOffset != 0)
				{
					while(ib<ie) 
					{
						if(Char.IsWhiteSpace((char)eBytes[ib]))
							break;
						ib++;
						StartOffset++;
					}
				}
				// The tail is trimmed back to whitespace only on a full buffer; a short read
				// already stopped at the end of the file.
				if(bytesRead == BufferSize)
				{
					while(ib<ie) 
					{
						if(Char.IsWhiteSpace((char)eBytes[ie]))
							break;
						ie--;
					}
				}
				// Inclusive byte count of the kept span: for 100 bytes read with ib 3 and ie 95,
				// 93 bytes remain.
				bytesRead = ie-ib+1;
                sTrimmed = StandardFonts.GetString(eBytes, ib, bytesRead);
                // Strips markers written as "{%" plus lowercase letters, digits or underscores and
                // "}".
                sTrimmed = Regex.Replace(sTrimmed, @"\{\%[a-z0-9_]*\}", "");
				// With cleanup, each run of CR, LF, form feed, NUL or 0x03 becomes one space.
				// Without it, only NUL and 0x03 are replaced, one space each, so line breaks
				// survive.
				if(cleanup) 
					sTrimmed = Regex.Replace(sTrimmed, @"[\r\n\f\x00\x03]+", " ");
				else
					sTrimmed = Regex.Replace(sTrimmed, @"[\x00\x03]", " ");
				// ...find any search term and center the extract on it
				start = -1;
				// Centring happens only for a freshly computed offset with at least one search
				// term. Otherwise the else branch takes text from the start of the buffer.
				if(bCalculate && PD.lsSearch.Count > 0)
				{
					if(sTrimmed.Length > 0)
					{
						string s;
						foreach(string sh in PD.lsSearch)
						{
							// Removes a hyphen together with the whitespace around it, so "foo -
							// bar" becomes "foobar". The next line collapses runs of spaces, tabs
							// and CRs to one space.
							s = Regex.Replace(sh, @"[\t\r ]*-[\t\r ]", "");
							s = Regex.Replace(s, @"[\t\r ]+", " ");
							string lsTrimmed = sTrimmed.ToLower();
							if(s!="")
							{
								// The text is lowercased, so only lowercase terms can match. The
								// term must sit between non-word characters, so a term at the very
								// start or end of the text is not found. The match begins at the
								// preceding character, so IndexOf finds the term's own start.
								string f = @"\W" + Regex.Escape(s) + @"\W" ;
								Match m = Regex.Match(lsTrimmed, f);
								if(m.Success)
								{
									start = m.Index;
									start = lsTrimmed.IndexOf(s, start);
									break;
								}
							}
						}
						if(start < 0)
						{
							// Falls back to the highlight list only when no search term occurred.
							foreach(string sh in PD.lsHilite)
							{
								s = Regex.Replace(sh, @"[\t\r ]*-[\t\r ]", "");
								s = Regex.Replace(s, @"[\t\r ]+", " ");
								string lsTrimmed = sTrimmed.ToLower();
								if(s!="")
								{
									string f = @"\W" + Regex.Escape(s) + @"\W" ;
									Match m = Regex.Match(lsTrimmed, f);
									if(m.Success)
									{
										start = m.Index;
										start = lsTrimmed.IndexOf(s, start);
										break;
										}
								}
							}
						}
						// With no term found, start becomes IE/2, which makes the window open at
						// position 0.
						if(start < 0)
						{
							start = IE/2;
						}
						// Beginning is the left edge and Ending the right edge of a window IE wide
						// around start. For example, start 300 and IE 200 give 200..400, which is
						// then narrowed to whitespace.
						Beginning = start - IE/2;
						if(Beginning<0) Beginning = 0;
						Ending = start+IE/2;
						if(Ending >= sTrimmed.Length) Ending = sTrimmed.Length - 1;
						// The left edge moves right to whitespace unless it is the text start. The
						// right edge moves left the same way. Both stop if they meet.
						if(Beginning != 0)
						{
							while(!Char.IsWhiteSpace(sTrimmed[Beginning]) && Beginning < Ending)
							{
								Beginning++;
							}
						}
						if(Ending != sTrimmed.Length-1)
						{
							while(!Char.IsWhiteSpace(sTrimmed[Ending]) && Beginning < Ending)
							{
								Ending--;
							}
						}
						// StringOffset is a character index into the decoded text, which
						// navigate_extract later adds to the file offset. Substring leaves out the
						// whitespace character at Ending.
						Extract.StringOffset = Beginning;
						Extract.Text = sTrimmed.Substring(Beginning, Ending - Beginning);
						Extract.StringLength = Extract.Text.Length;
					}
				}
				else
				{
					Extract.StringOffset = 0;
					// Takes at most IE characters, cut back to whitespace but never below 100.
					// With IE 300, Ending starts at 299. With IE 60, the loop does not run and the
					// cut is at 59.
					if(sTrimmed.Length > IE)
					{
						Ending = IE-1;
						while(!Char.IsWhiteSpace(sTrimmed[Ending]) && Ending > 100)
						{
							Ending--;
						}
						Extract.Text = sTrimmed.Substring(0, Ending);
					}
					else
					{
						Extract.Text = sTrimmed;
					}
					Extract.StringLength = Extract.Text.Length;
				}
			}
			// Records the window for NavigateExtract. BufferSize stays 0 when a stored offset was
			// reused.
			result.ExtractParameters = result.Number+"-"+result.Info.iNum+"-"+Extract.FileOffset+"-"+Extract.BufferSize+"-"+Extract.StringOffset+"-"+Extract.StringLength;
			return Search(Extract.Text, true);
		}

        private string navigate_extract(SearchResult result, string cmd, bool cleanup)
        {
            int tpos;
            bool found;
            ArrayList lsTerms = null;
            string ncmd;
            TextExtract Extract = new TextExtract();

            // The start and end commands contain dashes. They are swapped for box-drawing
            // characters so they survive the split on '-' as "nav?├" and "nav?┤".
            ncmd = cmd.Replace("|-", "├");
            ncmd = ncmd.Replace("-|", "┤");

            string[] sar = Regex.Split(ncmd, "-");
            string cmdMain = sar[0];
            string[] sar1 = Regex.Split(result.ExtractParameters, "-");
            Convert.ToInt32(sar1[0]);
            int FileNum = Convert.ToInt32(sar1[1]);
            long FileOffset = Convert.ToInt32(sar1[2]);
            int BufferSize = Convert.ToInt32(sar1[3]);
            int StringOffset = Convert.ToInt32(sar1[4]);
            Extract.StringLength = Convert.ToInt32(sar1[5]);
            
            // Folds the visible text's start into the file offset, for example 4096 plus 120 gives
            // 4216. Every command below then works from where the shown text began.
            FileOffset += StringOffset;
            StringOffset = 0;

            found = false;
            // Redraw rereads the same window unchanged.
            if (cmdMain == "nav?redraw") ;
            else if (cmdMain == "nav?<")
            {
                // Pages back by one extract length, never before byte 0. Paging forward can pass
                // the file end and is brought back by the clamp further down.
                FileOffset -= Extract.StringLength;
                if (FileOffset < 0) FileOffset = 0;
            }
            else if (cmdMain == "nav?>")
            {
                FileOffset += Extract.StringLength;
            }
            else if (cmdMain == "nav?...")
            {
                // Halves the length with a floor of 50: 198 becomes 99, and 80 becomes 50.
                // Doubling is capped at 5000.
                Extract.StringLength = Extract.StringLength >> 1;
                if (Extract.StringLength < 50) Extract.StringLength = 50;
            }
            else if (cmdMain == "nav?:::")
            {
                Extract.StringLength = Extract.StringLength << 1;
                if (Extract.StringLength > 5000) Extract.StringLength = 5000;
            }
            else if (cmdMain == "nav?<<")
            {
                // Wherever found is set, navigation stops and the method returns null. That covers
                // both the case with no earlier terms and the case with no further hit.
                if (PD.lsLastHilite.Count == 0) // No search terms
                {
                    tpos = 0;
                    found = true;
                }
                else
                {
                    // On a hit the window is centred on it. A hit at 5000 with length 400 gives
                    // offset 4800.
                    tpos = FindTermsInFile(FileNum, FileOffset, true, PD.lsLastSearch);
                    if (tpos != -1)
                    {
                        FileOffset = tpos;
                        FileOffset -= Extract.StringLength / 2;
                        if (FileOffset < 0) FileOffset = 0;
                    }
                    else
                    {
                        found = true;
                    }
                }
            }
            else if (cmdMain == "nav?>>")
            {
                if (PD.lsLastHilite.Count == 0) // No search terms
                {
                    tpos = 0;
                    found = true;
                }
                else
                {
                    // The forward search starts past the current window, so the term already shown
                    // is not found again.
                    tpos = FindTermsInFile(FileNum, FileOffset + Extract.StringLength, false, PD.lsLastSearch);
                    if (tpos != -1)
                    {
                        FileOffset = tpos;
                        FileOffset -= Extract.StringLength / 2;
                        if (FileOffset < 0) FileOffset = 0;
                    }
                    else
                    {
                        found = true;
                    }
                }
            }
            else if (cmdMain == "nav?├")
            {
                FileOffset = 0;
            }
            else if (cmdMain == "nav?┤")
            {
                // The large value is brought back by the clamp below to the last StringLength
                // bytes of the file.
                FileOffset = 999999999;
            }
            else if (cmdMain == "nav?p<" || cmdMain == "nav?n>")
            {
                lsTerms = new ArrayList();
                string search = sar[1].Trim();
                SearchArgs a = new SearchArgs();
                a.ParseSimpleQuery(search);
                string[] termsAll = Regex.Split(a.AdvancedAll.Trim(), " ");
                foreach (string term in termsAll)
                {
                    string s = term.ToLower().Trim();
                    if (s.Length > 0)
                        lsTerms.Add(s.ToLower());
                }
                a.AdvancedPhrase = a.AdvancedPhrase.Trim();
                // The phrase is quoted if it has no quote, so a length above 2 means there is
                // something between the quotes.
                if (!Regex.IsMatch(a.AdvancedPhrase, "\""))
                    a.AdvancedPhrase = "\"" + a.AdvancedPhrase + "\"";
                ArrayList lstTerms;
                if (a.AdvancedPhrase.Length > 2)
                {
                    lstTerms = API.get_terms(a.AdvancedPhrase, PD);
                    foreach (string term in lstTerms)
                    {
                        string s = term.ToLower().Trim();
                        s = s.Replace("\"", "");
                        if (s.Length > 0)
                            lsTerms.Add(s.ToLower());
                    }
                }
                // Index 5 is the character after "nav?p" or "nav?n", which picks the direction.
                if (cmdMain[5] == '<')
                {
                    tpos = FindTermsInFile(FileNum, FileOffset, true, lsTerms);
                }
                else
                {
                    tpos = FindTermsInFile(FileNum, FileOffset + Extract.StringLength, false, lsTerms);
                }
                if (tpos != -1)
                {
                    FileOffset = tpos;
                    FileOffset -= Extract.StringLength / 2;
                    if (FileOffset < 0) FileOffset = 0;
                }
                else
                {
                    found = true;
                }
                result.SearchTerms = lsTerms;
            }
            if (found)
            {
                return null;
            }
            Extract.FileOffset = FileOffset;
            // Twice the extract length is read. Only the first StringLength bytes are kept before
            // trimming to whitespace.
            Extract.BufferSize = Extract.StringLength * 2;
            Extract.StringOffset = 0;
            int start;
            byte[] eBytes = new byte[Extract.BufferSize];
            string sTrimmed;
            bool bLoaded;
            
            int bytesRead;
            EfsFileInfo fileInfo = new EfsFileInfo(this.Efs, FileNum);
            long FileLen = fileInfo.Length;
            if (fileInfo.Exists)
            {

                if (!found)
                {
                    // Keeps the window inside the file. With FileLen 10000 and length 400, the
                    // offset is at most 9600. A file shorter than the length starts at 0.
                    if (FileOffset > FileLen - Extract.StringLength)
                        FileOffset = FileLen - Extract.StringLength;
                    if (FileOffset < 0)
                        FileOffset = 0;
                }

                EfsStreamReader r = new EfsStreamReader(this.Efs);
                r.Open(fileInfo);
                r.Position = FileOffset;
                bytesRead = r.Read(eBytes, 0, Extract.BufferSize);
                r.Close();
                bLoaded = true;
            }
            else
            {
                bytesRead = 0;
                bLoaded = false;
            }
            if (!bLoaded)
            {
                return null;
            }
            int ib = 0; int ie = bytesRead - 1;
            if (ie + 1 > Extract.StringLength)
                ie = Extract.StringLength - 1;

            // Drops a partial leading word and advances FileOffset with ib, so FileOffset stays
            // the position of the first kept byte.
            if (FileOffset != 0)
            {
                while (ib < ie)
                {
                    if (Char.IsWhiteSpace((char)eBytes[ib]))
                        break;
                    ib++;
                    FileOffset++;
                }
            }
            // Unlike get_initial_extract, the tail is always trimmed back to whitespace here.
            while (ib < ie)
            {
                if (Char.IsWhiteSpace((char)eBytes[ie]))
                    break;
                ie--;
            }
            sTrimmed = StandardFonts.GetString(eBytes, ib, ie - ib + 1);
            // Counts characters before the marker and control-character removal below.
            int BytesRead = sTrimmed.Length;
            sTrimmed = Regex.Replace(sTrimmed, @"\{\%[a-z0-9_]*\}", "");
            if (cleanup)
                sTrimmed = Regex.Replace(sTrimmed, @"[\r\n\f\x00\x03]+", " ");
            else
                sTrimmed = Regex.Replace(sTrimmed, @"[\x00\x03]", " ");
            start = (int)(FileOffset + Extract.StringOffset);
            // Hashtable.Add throws on an existing key, hence the split. The stored offset makes
            // the next get_initial_extract for this file reread this window instead of recentring.
            if (PD.hLastExtractOffsets.Contains(FileNum.ToString()))
            {
                PD.hLastExtractOffsets[FileNum.ToString()] = start;
                PD.hLastExtractLengths[FileNum.ToString()] = BytesRead;
            }
            else
            {
                PD.hLastExtractOffsets.Add(FileNum.ToString(), start);
                PD.hLastExtractLengths.Add(FileNum.ToString(), BytesRead);
            }

            // The new offset is written with string offset 0. The buffer size field carries over
            // the value parsed from the old parameters.
            result.ExtractParameters = result.Number + "-" + result.Info.iNum + "-" + start + "-" + BufferSize + "-" + 0 + "-" + Extract.StringLength;
            return Search(sTrimmed, true);
        }

        /// <summary>
        /// Scans the file in 2000-byte steps with 2048-byte reads. The 48-byte overlap lets a term
        /// that crosses a step boundary still be found. Returns the absolute byte position of the
        /// first matching term, or -1. A backward scan's first read ends at fileoffset.
        /// </summary>
        int FindTermsInFile(int iFileNum, long fileoffset, bool backwards, ArrayList terms)
		{
			byte[] eBytes = new byte[2048];
			bool found;
			long FileOffset;
			EfsFileInfo fileInfo;
			EfsStreamReader r;
			string sTrimmed;
			int p, bytesRead;
			bool restrict = false;
			int chunk_size;

			// Backwards, the first chunk ends at fileoffset. If it would start before byte 0, it
			// starts at 0 and restrict limits the scan to that single chunk. For example,
			// fileoffset 1500 reads bytes 0 to 1499 only.
			if(backwards)
			{
				chunk_size = -2000;
				FileOffset = (fileoffset + chunk_size);
				if(FileOffset<0) 
				{
					FileOffset = 0;
					restrict = true;
				}
			}
			else
			{
				chunk_size = 2000;
				FileOffset = fileoffset;
			}

			// load raw textual data from Efs object
			fileInfo = new EfsFileInfo(this.Efs, iFileNum);
			if(!fileInfo.Exists)
			{
				return -1;
			}
			p = -1;
			found = false;

			r = new EfsStreamReader(this.Efs);
			r.Open(fileInfo);
			// A start beyond the file length means there is nothing to scan.
			if(FileOffset > r.Length)
			{
				r.Close();
				return -1;
			}

			r.Position = FileOffset;
			bytesRead = r.Read(eBytes, 0, backwards ? (int)(fileoffset - FileOffset) : 2048);

			while(!found && bytesRead > 0)
			{
				sTrimmed = StandardFonts.GetString(eBytes, 0, bytesRead);
                if (sTrimmed.Length > 0)
                {
                    // Only the first character is checked. If the chunk begins with NUL, the text
                    // is cut to that one character and no term can match in it.
                    int x = sTrimmed.IndexOf("\x00", 0, 1);
                    if (x >= 0)
                    {
                        sTrimmed = sTrimmed.Substring(0, x+1);
                    }
                }
                if (sTrimmed.Length > 0)
                {
    				sTrimmed = sTrimmed.ToLower();
    				// Terms are tried in list order, and the first term with any hit in the chunk
    				// wins, not the nearest hit across all terms.
    				foreach (string term in terms)
    				{
    					if(backwards)
    					{
                            string f = @"\W" + Regex.Escape(term) + @"\W";
    						// RightToLeft takes the last match in the chunk, the one nearest the
    						// starting point of a backward scan.
    						Match m = Regex.Match(sTrimmed, f, RegexOptions.RightToLeft);
    						if(m.Length>0)
    						{
    							p = m.Index;
    							p = sTrimmed.IndexOf(term, p);
    						}
    						else
    						{
    							p = -1;
    						}
    					}
    					else
    					{
    						string f = @"\W" + Regex.Escape(term) + @"\W";
    						Match m = Regex.Match(sTrimmed, f);
    						if(m.Length>0)
    						{
    							p = m.Index;
    							p = sTrimmed.IndexOf(term, p);
    						}
    						else
    						{
    							p = -1;
    						}
    					}
 
    					if(p>=0)
    					{
    						found = true;
    						break;
    					}
    				}
                }
				// Once the chunk at byte 0 has been scanned, a backward search ends.
				if(restrict) break;
				if(!found)
				{
					FileOffset += chunk_size;
					// Stepping back past byte 0 scans from 0 once more as the final pass.
					if(FileOffset<0) 
					{
						FileOffset = 0;
						restrict = true;
					}
					else if(FileOffset > r.Length)
						break;
					r.Position = FileOffset;
					bytesRead = r.Read(eBytes, 0, 2048);
				}
			}
			r.Close();
			if(found)
			{
				// The absolute position is chunk start plus index within it: chunk 6000 and index
				// 37 give 6037.
				return (int)FileOffset + p;
			}
			return -1;
		}

	    /// <summary>
	    /// Returns s unchanged, so the text properties and extract methods yield their text as
	    /// built.
	    /// </summary>
	    private string Search(string s, bool e)
	    {
	        return s;
	    }

	}

	/// <summary>
	/// Holds one window: FileOffset and BufferSize count bytes in the stored file, while
	/// StringOffset and StringLength count characters in the decoded text.
	/// </summary>
	class TextExtract
	{
		public string Text;
		public long FileOffset;
		public int StringOffset;
		public int BufferSize;
		public int StringLength;
		public TextExtract()
		{
			Text = "";
			FileOffset = 0;
			StringOffset = 0;
			BufferSize = 0;
			StringLength = 0;
		}
	}	
}
