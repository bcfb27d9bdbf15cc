/*
 * Holds one record of an inverted index, either a term key or a reference giving a file number,
 * score and offset, and converts it between a text form and a packed hex form. Fill walks a
 * DatabaseReader as a small state machine: after a key it reads references until an end byte, then
 * goes back to reading the next key. Encode packs decimal digits two to a byte, with 0x0f nibbles
 * as separators, and Terminate writes the end marker that Decode recognises. The residue field
 * carries a half-filled byte between calls, so a record written with res true continues the byte
 * left open by the previous call.
 */
using System;

namespace Evbedex
{
    /// <summary>
    /// this class abstracts term/occurance information inside  the index.
    /// </summary>
    public class IndexEntry : System.IComparable
    {
        public  enum Format {String,Hex};   // Used to specify database format. Can read/write in either format to give compatibility
                                            // Currently use string for the YellowPad and hex for the Database
        private enum Kind {Null,Key,Ref};    // Distinguishes term entries from record number entries
        private Format      format;         // Same as the database. I.E. a single index has all the keys in the same format 
                                            //  but many records are one format.
        private Kind        kind;           // Type of this particular record
        /// <summary>
        /// Holds the key text as read; in String format this includes the two-character prefix that
        /// Key strips.
        /// </summary>
        private string      sRec;           // Holder for parsing term fields.
        private byte[]      bRec;           // Holders for parsing ref fields
        /// <summary>
        /// Number of bytes ReadHex placed in bRec; Decode sets it to zero at the end of a reference
        /// list, which makes a Hex reference report not Valid.
        /// </summary>
        private int         blen;           
        private int         filenum;        // Database File ID - not the index record id
        private float       score;          // Used to selecte best matches
        private long        offset;         // Used to give positions          
        /// <summary>
        /// -1 means no pending nibble; 0 to 15 is a high nibble waiting for its low partner in the
        /// next byte.
        /// </summary>
        private int         residue;        // Used in encoding refs.
        private Kind        expect;         // States the recod types that expected next.
        /// <summary>
        /// Last decoded file number under the current key; reset to zero whenever a key is read,
        /// because stored file numbers are differences from it.
        /// </summary>
        private int         prevFilenum;

        /// <summary>
        /// Starts out expecting a key; only the Hex format gets the 128-byte buffer that Decode
        /// reads from.
        /// </summary>
        public IndexEntry(Format f)
        {
            format = f;
            residue = -1;
            kind = Kind.Null;
            expect = Kind.Key;
            if (f == Format.Hex)
            {
                bRec = new byte[128];
            }
        }

        /// <summary>
        /// Builds a reference directly for writing; the format field keeps its default,
        /// Format.String, until Form is set.
        /// </summary>
        public IndexEntry(int f, float s, long o)
        {
            kind = Kind.Ref;
            filenum = f;
            score = s;
            offset = o;
        }
        
        public int Filenum
        {
            get {return filenum;}
            set {filenum = value;}
        }
        public float Score
        {
            get {return score;}
            set {score = value;}
        }    
        public long Offset
        {
            get {return offset;}
            set {offset = value;}
        }

        // Used in encoding
        public int Residue
        {
            get {return residue;}
            set {residue = value;}
        }
        public Format Form
        {
            get {return format;}
            set {format = value;}
        }

        // A record is valid until Fill produces another
        public bool Valid
        {
            get {return ((kind == Kind.Key) ? (sRec != null)
                            : (format == Format.String) ? (sRec != null)
                            : (format == Format.Hex) ? (blen > 0)
                            : false);}
        }

        // Key refers to the terms, not items in the database.
        public string Key
        {
            // In String format the stored line starts with the two characters that GetBytes writes
            // before a key, so "K apple" yields "apple"; a reference has no key and returns null.
            get {return ((kind == Kind.Key) ? ((format == Format.String) ? sRec.Substring(2, (sRec.Length-2)) : sRec)
                            : (format == Format.String) ? null
                            : (format == Format.Hex) ? null
                            : null);}
        }
        
        // Fills an entry with the next record from the database.
        public void Fill(DatabaseReader dbr)
        {
            int len;
            // Each call advances by one record; with a key expected it reads a length-prefixed
            // string, and a null string means the reader is exhausted.
            if (expect == Kind.Key)
            {
                prevFilenum = 0;
                sRec = dbr.ReadLenString(out len);
                if (sRec == null)
                {
                    kind = Kind.Null;
                    return;
                }
                expect = Kind.Ref;
                kind = Kind.Key;
                return;
            }
            if (expect == Kind.Ref)
            {
                // If the bytes read are the end marker, Decode sets kind to Null and expect to
                // Key, and this same call goes on to read the next key, so the caller never sees
                // the marker as a record.
                blen = dbr.ReadHex(bRec,0);
                Decode();
                if (kind == Kind.Null)
                {
                    prevFilenum = 0;
                    sRec = dbr.ReadLenString(out len);
                    if (sRec == null)
                    {
                        kind = Kind.Null;
                        return;
                    }
                    expect = Kind.Ref;
                    kind = Kind.Key;
                }
                return;
            }
        }

        // Used when merging index files. Converts from one format to another
        public int GetBytes(byte[] buff)
        {
            int res;
            // The text form writes a key as a "K " line and a reference as an "R filenum score
            // offset" line; the Hex form writes a key as its raw characters.
            if (kind == Kind.Key)
            {
                if (format == Format.String)
                {
                    string stemp = "K " + Key + "\n";
                    res = PdfTools.StandardFonts.GetBytes(stemp, 0, stemp.Length, buff, 0);
                }
                else
                {
                    res = PdfTools.StandardFonts.GetBytes(Key, 0, Key.Length, buff, 0);
                }
                return res;
            }
            
            if (kind == Kind.Ref)
            {
                if (format == Format.String)
                {
                    string s2 = "R " + Filenum + " " + Score + " " + Offset + "\n";
                    res = PdfTools.StandardFonts.GetBytes(s2, 0, s2.Length, buff, 0);
                    return res;
                }
                // Hex references are packed with no terminator and with the residue kept, so a
                // half-filled final byte carries into the next record or into Terminate.
                res = Encode(buff, 0, false, true);
                return res;
            }
            return 0;
        }
        
        // Primative comparison required for sorting.
        public int CompareTo(object o)
        {
            IndexEntry other = (IndexEntry) o;
            // The comparison is chosen by the other entry's kind: keys sort by ordinal string
            // order, references by file number, and anything else counts as equal.
            if (other.kind == Kind.Key)
            {
                return String.CompareOrdinal(Key,other.Key);
            }
            if (other.kind == Kind.Ref)
            {
                return filenum.CompareTo(other.filenum);
            }
            return 0;
        }

        public bool IsKey {
            get {return (kind == Kind.Key);}
        }
        public bool IsRef {
            get {return (kind == Kind.Ref);}
        }

        // Compress the string representation by packing decimal digits into 4-bit nibbles.
        private void Encode(long i, byte[] buff, int posin, out int posout, int resin, out int resout)
        {
            // Digits are written high nibble first: with residue -1, the number 407 leaves byte
            // 0x40 and residue 7, and the 7 waits for the next nibble to fill the low half.
            int pos = posin;
            int res = resin;
            string stemp = i.ToString();
            for (int j=0; j<stemp.Length; j++)
            {
                int k = stemp[j] - 48;
                if (res >= 0)
                {
                    buff[pos] = ((byte) (0xff & ((res << 4) + k)));
                    res = -1;
                    pos++;
                }
                else
                {
                    res = k;
                }
            }
            posout = pos;
            resout = res;
        }

        // Most of the fingerprint takes advantage of a 4-bit structure.
        private void EncodeSpecial(byte b, byte[] buff, int posin, out int posout, int resin, out int resout)
        {
            // Writes one nibble under the same pairing rule as the digit encoder; values 10 to 15
            // can serve as markers because digits never exceed 9.
            int pos = posin;
            int res = resin;
            if (res >= 0)
            {
                buff[pos] = ((byte) (0xff & ((res << 4) + b)));
                res = -1;
                pos++;
            }
            else
            {
                res = b;
            }
            posout = pos;
            resout = res;
        }
        public int Encode(byte[] buff, int pos)
        {
            return Encode(buff, pos, true, false);
        }

        // Last octetm is always xff it marks a termination;
        public int Encode(byte[] buff, int pos, bool terminate, bool res)
        {
            // With res false any leftover nibble is dropped and the record starts on a fresh byte.
            int pos2 = pos;
            if (!res)
            {
                residue = -1;
            }
            Encode(filenum, buff, pos2, out pos2, residue, out residue);
            // A score from 1 to below 6 with no offset fits in one marker nibble of score plus 9,
            // that is 10 to 14; fractions are truncated, so 2.7 is stored as 11 and decodes as 2.
            if (score >= 1 && score < 6 && offset == 0)
            {
                EncodeSpecial((byte)(0xff & ((int)score + 9)), buff, pos2, out pos2, residue, out residue);
                if (terminate)
                {
                    EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                }
            }
            else
            {
                // Otherwise 0x0f separates file number, whole-number score and offset, and a
                // further 0x0f closes the offset digits.
                EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                Encode((long)score, buff, pos2, out pos2, residue, out residue);
                EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                Encode(offset, buff, pos2, out pos2, residue, out residue);
                EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
            }
            // Worked example: filenum 42, score 3, offset 0 with terminate gives the bytes 0x42,
            // 0xCF, 0xFF, where the last 0x0f pads the pending nibble out to a whole byte.
            if (terminate)
            {
                EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                if (residue >= 0)
                {
                    EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                }
               // Need to flush the last octet when in output string mode
            }
            // Returns the count of whole bytes written; a nibble still held in residue is not
            // counted.
            return pos2 - pos;
        }

        /// <summary>
        /// Closes a reference list in Hex format so that the last record ends in 0xFF, which Decode
        /// checks for: with residue -1 this writes the single byte 0xFF, and with a pending digit 7
        /// it writes 0x7F then 0xFF. The first 0x0f is skipped when the pending nibble is already
        /// 0x0f. String format writes nothing.
        /// </summary>
        public int Terminate(byte[] buff, int pos)
        {
            if (format == Format.Hex)
            {
                int pos2 = pos;
                if (residue != 0x0f)
                {
                    EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                }
                EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                if (residue >= 0)
                {
                    EncodeSpecial((0x0f), buff, pos2, out pos2, residue, out residue);
                }
                return pos2 - pos; // Need to flush the last octet when in output string mode
            }
            return 0;
        }

        // Parsing to go with the encoding above.
        private void Decode()
        {
            // A record of one 0xFF byte, or of two bytes ending in 0xFF as Terminate writes after
            // a pending digit, ends the current key's references.
            if (blen == 1 && bRec[0] == 0xff)  // Seems to work
            {
                kind = Kind.Null;
                expect = Kind.Key;
                blen = 0;
                return;
            }
            if (blen == 2 && bRec[1] == 0xff)  // Isolated records are probably not used
            {
                kind = Kind.Null;
                expect = Kind.Key;
                blen = 0;
                return;
            }
            int i = 0;
            int dT = bRec[i];
            i++;
            // A high nibble above 9 cannot begin a file number, so decoding starts at the low
            // nibble instead; dT of -1 means the next nibble must come from a new byte.
            int j = (0xf0 & dT) >> 4;
            if (j > 9)
            {
                j = (0x0f & dT);
                dT = -1;
            }
            filenum = 0;
            // Digits accumulate until a nibble of 10 or more; for the bytes 0x42 0xCF this gives
            // 42 and stops at the marker 12.
            while (j < 10)
            {
                filenum = filenum * 10 + j;
                if (dT < 0)
                {
                    dT = bRec[i];
                    i++;
                    j = (0xf0 & dT) >> 4;
                }
                else
                {
                    j = (0x0f & dT);
                    dT = -1;
                }
            }
            // Markers 10 to 14 are the compact score form, 12 giving score 3 and offset 0; 15
            // means a full score and offset follow, each ended by its own 0x0f.
            if (j < 15)
            {
                score = j - 9;
                offset = 0;
            }
            else
            {
                if (dT < 0)
                {
                    dT = bRec[i];
                    i++;
                    j = (0xf0 & dT) >> 4;
                }
                else
                {
                    j = (0x0f & dT);
                    dT = -1;
                }
                score = 0;
                while (j < 10)
                {
                    score = score * 10 + j;
                    if (dT < 0)
                    {
                        dT = bRec[i];
                        i++;
                        j = (0xf0 & dT) >> 4;
                    }
                    else
                    {
                        j = (0x0f & dT);
                        dT = -1;
                    }
                }
                if (dT < 0)
                {
                    dT = bRec[i];
                    i++;
                    j = (0xf0 & dT) >> 4;
                }
                else
                {
                    j = (0x0f & dT);
                    dT = -1;
                }
                offset = 0;
                while (j < 10)
                {
                    offset = offset * 10 + j;
                    if (dT < 0)
                    {
                        dT = bRec[i];
                        i++;
                        j = (0xf0 & dT) >> 4;
                    }
                    else
                    {
                        j = (0x0f & dT);
                        dT = -1;
                    }
                }
            }
            kind = Kind.Ref;
            // Stored file numbers are differences from the previous reference under the same key,
            // so stored values 5 then 3 decode as files 5 and 8.
            filenum += prevFilenum;
            prevFilenum = filenum;
        }
    }
}
