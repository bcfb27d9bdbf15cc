/*
 * Holds the description of one indexed item (a file, folder, zip member, email or attachment) and
 * converts it to and from one pipe-separated line of text. ToString writes sixteen fields in a
 * fixed order and FillFromString reads them back by position, so the two must change together. An
 * entry can also be loaded from a numbered stream in an Efs store, whose resource holds a two-byte
 * length followed by that text. ValidateEfsEntry rereads that stream to check that it still names
 * the same path or mail ID. Derived properties give keys, parts of the filename and the indexing
 * state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Evbedex
{
    public class InfoEntry
    {
        /// <summary>
        /// The numeric values are stored as field 11 of the text form (File is 0 through ZipItem is
        /// 4), so reordering or inserting members changes how saved entries are read back.
        /// </summary>
        public enum Type : int
        {
            File,
            Email,
            Attachment,
            Folder,
            ZipItem
        }

        public Type eType;

        /// <summary>
        /// Zero marks an entry that is not valid (see Valid); the store constructor sets it to the
        /// stream number it was read from.
        /// </summary>
        public int iNum;
        public string sPath;
        /// <summary>
        /// When not null, ToString writes this in place of sPath, so reading the text back puts it
        /// into sPath.
        /// </summary>
        public string sAltPath;        
        public string sTitle;
        public DateTime dtWhen;
        public long lLength;
        public bool bSrcExists;
        public bool bSupportedContent;
        public bool bIndexed;
        /// <summary>
        /// Counted against Constants.MAX_INDEX_ATTEMPTS by Abandoned and Waiting.
        /// </summary>
        public int iIndexAttempts;
        public long lWordCount;
        public int iFolderNum;
        public bool bOnLine;
        public string sMailID;
        public string sMailFolder;
        public string sMailHint;
        public string sSubTitle;

        /// <summary>
        /// Clear sets this to -1; nothing else in this class reads or changes it.
        /// </summary>
        public long lInfoFilePos;
        /// <summary>
        /// Set only by the store constructor, from the stream's file descriptor.
        /// </summary>
        public bool bTruncated;
        
        public InfoEntry()
        {
            Clear();
        }

        /// <summary>
        /// Each constructor calls Clear first, so fields it doesn't set keep the defaults from
        /// Clear rather than the language defaults.
        /// </summary>
        public InfoEntry(int i_Num, string s_Path, string s_Title)
        {            
            Clear();

            this.iNum = i_Num;            
            this.sPath = s_Path;            
            this.sTitle = s_Title;
            this.eType = Type.File;                        
        }

        public InfoEntry(int i_Num, string s_Path, string s_MailID, string s_MailHint, string s_MailFolder, string s_Title)
        {
            Clear();

            this.iNum = i_Num;
            this.sPath = s_Path;
            this.sTitle = s_Title;
            this.sMailID = s_MailID;
            this.sMailHint = s_MailHint;
            this.sMailFolder = s_MailFolder;
            this.eType = Type.File;
        }

		public Boolean IsMailItem
		{
			get
			{
				// Both this and IsFileSystemItem are false for a type value outside the enum,
				// which FillFromString can produce from any integer in field 11.
				return (eType == InfoEntry.Type.Attachment || eType == InfoEntry.Type.Email);
			}
		}

		public Boolean IsFileSystemItem
		{
			get
			{
				return (eType == InfoEntry.Type.File || eType == InfoEntry.Type.ZipItem || eType == InfoEntry.Type.Folder);
			}
		}

        public String sMailKey
        {
            get
            {
                // sMailFolder must not be null here, which is why Clear and FillFromString set it
                // to "" rather than null; for example, folder "Inbox" and ID "42" give "Inbox:42",
                // and an empty folder gives just "42".
                if (sMailFolder.Length == 0)
                {
                    return sMailID;
                }
                else
                {
                    return sMailFolder + ":" + sMailID;
                }
            }
        }

        public String sKey
        {
            get
            {
                if (IsMailItem)
                {
                    return sMailKey;
                }
                else if (IsFileSystemItem)
                {
                    return sPath;
                }
                // Reached only when eType holds a value outside the five enum members.
                return null;
            }
        }

        void Clear()
        {
            // sMailFolder is set to "" and not null because sMailKey reads its Length.
            iNum = 0;
            sPath = "";
            sAltPath = null;            
            sTitle = "";
            dtWhen = DateTime.MinValue;
            lLength = 0;
            bSrcExists = false;
            bSupportedContent = false;
            bIndexed = false;
            iIndexAttempts = 0;            
            lWordCount = 0;
            iFolderNum = 0;
            bOnLine = false;
            sMailID = null;
            sMailFolder = "";
            sMailHint = null;   // Default mail item hint for attachments           
            sSubTitle = null;   // Extra display text                        
            eType = Type.File;
            
            lInfoFilePos = -1;
            bTruncated = false;
        }

        public Boolean Abandoned
        {
            // Abandoned and Waiting never both hold: Waiting needs Abandoned to be false, so an
            // entry that keeps failing drops out of Waiting once attempts reach the limit.
            get { return iIndexAttempts >= Constants.MAX_INDEX_ATTEMPTS; }
        }

        public Boolean Waiting
        {
            get {return bIndexed == false && Abandoned == false; }
        }

        public Boolean Valid
        {
            // The store constructor sets iNum to 0 when the stream is missing or its length is
            // zero, which makes such entries invalid.
            get { return (iNum != 0); }
        }
        

        public String ZipArchiveName
        {
            get
            {
                // This strips everything from the first double backslash after the start onward,
                // so "C:\a.zip\\b\c.txt" gives "C:\a.zip" and a share path keeps its leading one.
                return Regex.Replace(sPath, @"(?<=.)\\\\.*$", "");
            }
        }


        public String Filename
        {
            get
            {
                String sFilename = "";
                // An entry with iNum 0 gives "" no matter what its path is.
                if (iNum != 0)
                {

                    int lastseparator = sPath.LastIndexOf('\\');
                    int last_forwardseparator = sPath.LastIndexOf('/');
                    
                    // Whichever separator comes last wins, so "C:\docs\a.txt" gives "a.txt"; a
                    // path with no separator, or whose only forward slash is at index 0, gives "".
                    if (lastseparator > last_forwardseparator)
                    {
                        sFilename = sPath.Substring(lastseparator + 1, sPath.Length - lastseparator-1);
                    }
                    else if (last_forwardseparator > 0)
                    {
                        sFilename = sPath.Substring(last_forwardseparator + 1, sPath.Length - last_forwardseparator - 1);
                    }
                }
                return sFilename;

            }
        }


        public String Extension
        {
            get
            {                
                // The greedy match takes everything up to the last dot, so "C:\x\Report.PDF" gives
                // "pdf"; a path with no dot is returned whole, lowercased.
                String sExtension = Regex.Replace(sPath, @"^.*\.", "");		//Everything after the last dot
                sExtension = sExtension.ToLower();
                return sExtension;
            }
        }

        public int FilenameLength
        {
            get
            {
                return Filename.Length;
            }
        }


        public String Directory
        {
            get
            {                
                // Forward slashes are used only when the path ends in a slash-separated name with
                // no backslash. The trailing separator is kept, so "a/b/c.txt" gives "a/b/".
                if (Regex.IsMatch(sPath,@"/[^/\\]+$"))
                {
                    return Regex.Replace(sPath, @"[^/]+$", "");
                }
                else
                {
                    // Backslash branch: "C:\a\b.txt" gives "C:\a\", keeping the trailing
                    // backslash.
                    return Regex.Replace(sPath, @"[^\\]+$", "");
                }
            }
        }


        public String ToString()
        {
            // From V301:           
            String sExists = bSrcExists ? "1" : "0";
            String sCanSeek = bSupportedContent ? "1" : "0";
            String sIndexed = bIndexed ? "1" : "0";            
            // From V302:                                            
            String s_Path = sAltPath == null ? sPath : sAltPath;
            // From V301 cont.:                                    
            String sWhen = dtWhen.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
            // Pipes in the title become spaces so that the title can't split into extra fields,
            // and then each run of whitespace, including line breaks, becomes one space: "a|b\n c"
            // gives "a b c".
            String sTit = Regex.Replace(sTitle,@"\|"," ");
            sTit = Regex.Replace(sTit, @"[\s]+", " ");

            String sNum;
            // Both formats give nine characters, the minus sign taking one place: 5 gives
            // "000000005" and -5 gives "-00000005".
            if (iNum < 0)
            {
                sNum = iNum.ToString("d8");
            }
            else
            {
                sNum = iNum.ToString("d9");
            }
           
            // A null sMailID, sMailHint or sSubTitle is written as an empty field, which
            // FillFromString turns back into null.
            return sNum + "|" +
                        sIndexed + "|" +                    //V301 from here...
                        iIndexAttempts.ToString() + "|" +
                        s_Path + "|" +
                        sTit + "|" +
                        sWhen + "|" +
                        lLength.ToString() + "|" +
                        lWordCount.ToString() + "|" +
                        iFolderNum.ToString() + "|" +
                        sExists + "|" +
                        sCanSeek + "|" +
                        ((int)eType) + "|" +
                        sMailID + "|" + //...V303 from here...
                        sMailHint + "|" +
                        sSubTitle + "|" +
                        sMailFolder; 
        }


        public InfoEntry(String s)
        {           
            FillFromString(s);
        }


        public InfoEntry(Efs efs, int filenum)
        {
            // Sized to the largest resource fork so that ReadResource always has room for it.
            byte[] centarray = new byte[Efs.MAX_RESOURCE_FORK_SIZE];
            EfsFileInfo f = new EfsFileInfo(efs, filenum);
            if (f.Exists)
            {
                // There is an info stream here   
                EfsStreamReader e = new EfsStreamReader(efs);
                e.Open(filenum);
                
                e.ReadResource(centarray);
                e.Close();
                
                // The length is little-endian in the first two bytes: bytes 0x10 and 0x01 give 16
                // + 256 = 272 bytes of text starting at offset 2.
                int leng = (centarray[1] << 8) + centarray[0];
                if (leng == 0)
                {
                    // The fields other than iNum keep their language defaults here, because this
                    // constructor never calls Clear.
                    iNum = 0;
                    return;
                }
                                            
                String s1 = PdfTools.StandardFonts.GetString(centarray, 2, leng);

                FillFromString(s1);

                // Overwrite whatever we had on the stream, including bIndexed                
                this.iNum = filenum;
                // Finding an info stream is taken as proof of indexing, whatever flag was saved in
                // the text.
                this.bIndexed = true;
                this.bTruncated = f.FileDescriptor.Truncated;
            }
            else
            {
                iNum = 0;
			}
        }

        public void FillFromString(String s)
        {
            String[] Items;
            // At least fifteen fields are needed, or the reads below throw; the sixteenth,
            // sMailFolder, is optional.
            Items = Regex.Split(s, @"\|");
            
            // Decoding below is in same order as encoding above so should be easy to maintain.
            iNum = Convert.ToInt32(Items[0]);            
            bIndexed = Items[1] == "1";
            iIndexAttempts = Convert.ToInt32(Items[2]);
            sPath = Items[3];
            sTitle = Items[4];
            // The invariant format matches the one ToString uses, so dates round-trip the same way
            // under any current culture.
            dtWhen = Convert.ToDateTime(Items[5], System.Globalization.DateTimeFormatInfo.InvariantInfo);
            lLength = Convert.ToInt64(Items[6]);
            lWordCount = Convert.ToInt64(Items[7]);
            iFolderNum = Convert.ToInt32(Items[8]);
            bSrcExists = Items[9] == "1";
            bSupportedContent = Items[10] == "1";
            // bOnLine is not part of the text form, so every parsed entry starts offline.
            bOnLine = false;
            eType = (Type)Convert.ToInt32(Items[11]);
            sMailID = Items[12];
            if (0 == sMailID.Length)
            {
                sMailID = null;
            }
            sMailHint = Items[13];
            if (0 == sMailHint.Length)
            {
                sMailHint = null;
            }
            sSubTitle = Items[14];
            if (0 == sSubTitle.Length)
            {
                sSubTitle = null;
            }

            if (Items.Length > 15)
			{
				sMailFolder = Items[15];
			}
            else
            {
                sMailFolder = "";
            }
        }


        public Boolean ValidateEfsEntry(Efs efs)
        {
            // Stays true when the stream is missing, so only a stream that exists and disagrees
            // makes the entry invalid.
            Boolean bValid = true;
            byte[] centarray = new byte[Efs.MAX_RESOURCE_FORK_SIZE];
            EfsFileInfo f = new EfsFileInfo(efs, iNum);
            if (f.Exists)
            {
                // There is an info stream here   
                EfsStreamReader e = new EfsStreamReader(efs);
                // The entry's own iNum selects the stream, so this must run after iNum has been
                // set.
                e.Open(iNum);

                e.ReadResource(centarray);
                e.Close();

                int leng = (centarray[1] << 8) + centarray[0];
                // A zero length marks an empty stream, which holds no entry to compare, so it is
                // taken as no stream, as the constructor from the store does.
                if (leng == 0)
                {
                    return bValid;
                }
                                                            
                String s1 = PdfTools.StandardFonts.GetString(centarray, 2, leng);

                InfoEntry test = new InfoEntry(s1);

                // A null sMailID marks file data, compared by path; otherwise only the mail ID is
                // compared and the path is ignored.
                if (sMailID == null)
                {
                    // This is file data
                    if (test.sPath != sPath)
                    {
                        bValid = false;
                    }
                }
                else
                {
                    // This is mail data
                    if (test.sMailID != sMailID)
                    {
                        bValid = false;
                    }
                }

            }

            return bValid;
        }


	}
}
