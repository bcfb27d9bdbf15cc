/*
 * Merges two sorted index databases into a new output database, filtering and re-encoding each
 * entry on the way. Open creates the output and must run before Merge or any Write, because every
 * write goes through the database it assigns, and Close ends the output. Merge walks both readers
 * key by key, in the manner of a merge sort, and hands each reference entry to WriteRecord. After
 * each key's entries it calls TerminateRecords. Between these calls the fields residue,
 * prevFilenum and recCount carry the encoding state for the key currently being written.
 */
namespace Evbedex
{
    using System;
    using Virtual;
    using System.Text.RegularExpressions;
    using PdfTools;

    public class IndexWriter
    {
        private const bool SHOW_DEBUG = true; 

        /// <summary>
        /// Output database, assigned only in Open.
        /// </summary>
        private Database dbIndex;
        
        /// <summary>
        /// Residue handed from one encoded entry to the next within a key. It is reset to -1 when a
        /// key is written, and TerminateRecords uses it to build the closing bytes.
        /// </summary>
        private int residue;
        /// <summary>
        /// Source filenum of the previous encoded entry in the current key. Each entry stores only
        /// the difference from it, so filenums 5, 9 and 12 are stored as 5, 4 and 3.
        /// </summary>
        private int prevFilenum;
        /// <summary>
        /// Number of encoded entries written since the current key. TerminateRecords writes a
        /// terminator only when this is above zero.
        /// </summary>
        private int recCount;
        private bool opened;

        public IndexWriter()
        {
            opened = false;
        }
        
        /// <summary>
        /// WriteRecord increments this once for each key it actually writes.
        /// </summary>
        public long IndexTermCount
        {
            get
            {
                return dbIndex.IndexTermCount;
            }
            set
            {
                dbIndex.IndexTermCount = value;
            }
        }

        public bool EncodedIndex
        {
            get
            {
                return dbIndex.EncodedIndex;
            }
        }

        /// <summary>
        /// Creates the output database under sName1, then opens its data writer and its index text
        /// writer.
        /// </summary>
        public void Open(string sApplicationData, string sName1) 
        {
            dbIndex = new Database(sName1, null);

            dbIndex.OpenDatabaseWriter(null, Constants.sIndexData, sName1);
            dbIndex.OpenIndexTextWriter();

            opened = true;
        }

        public void Close()
        {
            // The writers close in the reverse order of Open: the index text writer first, then
            // the database writer.
            dbIndex.CloseIndexTextWriter();
            dbIndex.CloseDatabaseWriter(null);

            opened = false;
        }

        /// <summary>
        /// Splits on runs of spaces, skips field 0 and converts fields 1 to 3 into r[0..2], so "k
        /// 12 7 300" gives {12, 7, 300}. Fewer than four fields or an r shorter than three throws,
        /// and so does a non-numeric field.
        /// </summary>
        public static void RStringToIdxRec(string s, long[] r)
        {
            String[] sA;

            sA = Regex.Split(s, " +");
            for (int i = 1; i <= 3; i++)
            {
                r[i-1] = Convert.ToInt64(sA[i]);
            }
        }

        /// <summary>
        /// Writes one entry under key if it passes the filter, writing the key first when need_key
        /// is set. nk and ec return the updated flag and the count of keys written, so the caller's
        /// loop carries them into the next call.
        /// </summary>
        private void WriteRecord(VirtualBitArray src_exists, VirtualIntArray word_counts,
            bool filter, bool need_key, out bool nk, int entry_count, out int ec, 
            string key, IndexEntry ie)
        {

            // Writes a record from one or both merging streams.

            // Return global variables.
            //
            nk = need_key;
            ec = entry_count;

            // Local variables.
            // 
            float ratio;
            bool accept;
            byte[] bRecord = new byte[4096];
            int iBytesWritten;
            int length;
            int sourceFilenum = 0;
            IndexEntry.Format fmt;

            // Note that nk and ec are the CURRENT need-key and entry-count
            // values but they will get CHANGED and are therefore non-local.
            // Remember they are the names of the VARIABLES not what they store.

            // Apply constraint filter and changes to database records.

            bool srcExists = src_exists[ie.Filenum];
            // Both per-file tables are indexed by the entry's source file number.
            int word_count = word_counts[ie.Filenum];

            // Entries from a file marked as missing are dropped even when no filter is applied.
            if (!srcExists)
            {
                accept = false;
            }
            else if (!filter)
            {
                accept = true; 
            }
            else
            {
                // Score per word of the source file. A score of 3 in a 20000-word file gives
                // 0.00015: that is kept for a key with two spaces (over 0.0001) but dropped for
                // three or more spaces (not over 0.001).
                ratio = (float) ie.Score / word_count;

                // Favor longer multi-word entries.
                //
                int spaceCount = 0;
                for (int j = 0; j < key.Length; j++)
                {
                    if (key[j] == ' ')
                    {
                        spaceCount++;
                    }
                }

                // Fewer than two spaces covers keys such as "alpha" and "alpha beta", which are
                // kept whatever their ratio.
                if (spaceCount < 2)
                {
                    // Keep single word entries.
                    //
                    accept = true;
                }
                else if (spaceCount < 3)
                {
                    // Delete those multi-word entries with lower frequencies.
                    //
                    accept = (ratio > 0.0001);
                }
                else
                {
                    // Delete those multi-word entries with lower frequencies.
                    //
                    accept = (ratio > 0.001);
                }
            }

            if (accept)
            {
                // The key is written only just before its first accepted entry. A key whose
                // entries are all rejected therefore leaves nothing in the output and is not
                // counted in ec. The key is stored as a short byte length followed by the bytes.
                if (need_key)
                {
                    recCount = 0;
                    ec++;
                    length = StandardFonts.GetBytes(key, 0, key.Length, bRecord, 0);

                    dbIndex.Write((short) length);
                    dbIndex.Write(bRecord, 0, length); 
                    dbIndex.IndexTermCount++;

                    // Restarting residue and prevFilenum begins a fresh difference chain for this
                    // key, so its first entry stores its full filenum.
                    residue = -1;
                    prevFilenum = 0;
                    nk = false;
                }

                // The carried residue is passed to the entry before it is encoded.
                ie.Residue = residue; // for encoded

                // Determine whether new record, or continuation of
                // an old record, and generate encoded entry.
                //
                if (dbIndex.EncodedIndex)
                {
                    // Filenum is briefly replaced by its difference from the previous entry and
                    // Form forced to Hex for GetBytes, then both are restored. The caller's entry
                    // is left unchanged apart from Residue, which is read back to chain into the
                    // next entry.
                    recCount++;
                    sourceFilenum = ie.Filenum;
                    ie.Filenum = sourceFilenum - prevFilenum;
                    prevFilenum = sourceFilenum;
                    fmt = ie.Form;
                    ie.Form = IndexEntry.Format.Hex;
                    length = ie.GetBytes(bRecord);
                    ie.Form = fmt;
                    residue = ie.Residue; 
                    ie.Filenum = sourceFilenum;
                }
                else 
                {
                    // Without encoding no entry bytes are produced, so the write below outputs
                    // nothing and only a key written above reaches the file.
                    length = 0;
                }

                dbIndex.Write(bRecord, 0, length);
            }
        }

        /// <summary>
        /// Writes the terminator bytes that IndexEntry.Terminate builds from the last residue. In
        /// non-encoded mode, or when no entry was written since the last key, nothing is written.
        /// </summary>
        private void TerminateRecords()
        {
            // Terminates the entries of the current record.

            byte[] bRecord = new byte[2];
            int length;
            IndexEntry ie;

            if (dbIndex.EncodedIndex)
            {
                if (recCount > 0)
                {
                    // Only if some entries - if new and out of database, 
                    // nothing to terminate.
                    //
                    recCount = 0;
                    ie = new IndexEntry(IndexEntry.Format.Hex);
                    ie.Residue = residue;
                    length = ie.Terminate(bRecord, 0);
                    dbIndex.Write(bRecord, 0, length); 
                }
            }
        }

        public void WriteLine(string s)
        {
            dbIndex.WriteLine(s);
        }

        /// <summary>
        /// Uses the same layout as a key in WriteRecord: a short length followed by the bytes.
        /// </summary>
        public void WriteLenString(string s)
        {
            byte[] b = StandardFonts.GetBytes(s);
            dbIndex.Write((short)b.Length);
            dbIndex.Write(b, 0, b.Length);
        }

        public void Write(byte[] buff , int pos , int len)
        {
            dbIndex.Write(buff, pos, len); 
        }

        public void Write(short i)
        {
            dbIndex.Write(i); 
        }

        /// <summary>
        /// Creates Database objects for both names and delegates to the overload that takes two
        /// databases.
        /// </summary>
        public int Merge(VirtualBitArray src_exists, VirtualIntArray word_counts, 
            String sApplicationData, String sName1, String sName2, bool bFilter, 
            bool repl2, Evbedex.GUI.FHStatusBarUpdateEventHandler usb)
        {
            Database db1;
            Database db2;

            db1 = new Database(sName1, null);
            db2 = new Database(sName2, null);

            return Merge(src_exists, word_counts, sApplicationData, db1, db2, bFilter, repl2, usb);
        }

        public int Merge(VirtualBitArray src_exists, VirtualIntArray word_counts, 
            String sApplicationData, Database db1, String sName2, bool bFilter, 
            bool repl2, Evbedex.GUI.FHStatusBarUpdateEventHandler usb)
        {
            Database db2;

            db2 =  new Database(sName2, null);
            return Merge(src_exists, word_counts, sApplicationData, db1, db2, 
                            bFilter, repl2, usb);
        }
        
        /// <summary>
        /// Each reader yields a key entry followed by reference entries (IsRef) until the next key,
        /// and Valid goes false at the end of the stream. Keys are merged by CompareTo order. The
        /// result is the number of keys written, or 0 if the build is cancelled.
        /// </summary>
        public int Merge(VirtualBitArray src_exists, VirtualIntArray word_counts,
            String sApplicationData, Database db1, Database db2, bool bFilter, 
            bool repl2, Evbedex.GUI.FHStatusBarUpdateEventHandler usb)
        {
            // usb is ProgressBar Update

            // Merges 2 database onto third.

            int cmpres;
            bool needKey;
            string key;
            IndexEntry ie1, ie2, ieNew;
            long l_max1, l_cont;
            int sum;
            int pcount;
            DatabaseReader r1 = new DatabaseReader();
            DatabaseReader r2 = new DatabaseReader();
            Evbedex.GUI.FHStatusBarInfo usbs = new Evbedex.GUI.FHStatusBarInfo();

            r1.OpenIndexText(db1);
            ie1 = new IndexEntry(r1.IndexEntryFormat);
            // The first Fill reads the first key entry of the stream.
            ie1.Fill(r1);

            if (db2 != null)
            {
                r2.OpenIndexText(db2);
                ie2 = new IndexEntry(r2.IndexEntryFormat);
                ie2.Fill(r2);
            }
            else
            {
                // With no second database, r2 is never opened and ie2 is only constructed, not
                // filled from a reader.
                ie2 = new IndexEntry(IndexEntry.Format.Hex);
            }

            l_max1 = r1.Db.IndexTermCount;

            // l_cont is one hundredth of db1's term count, so pcount steps about once per percent.
            // For 25000 terms it steps every 251 keys; below 100 terms it steps on every key.
            l_cont = l_max1 / 100;
            l_max1 = 0;
            pcount = 0;

            if (usb != null)
            {
                usbs.Mode = Evbedex.GUI.FHStatusBarMode.Progress;
                usbs.ProgressMessage = "Merging database files";
                usbs.BatchTotal = 100;
                usbs.BatchProgress = pcount;
                usb(this, usbs);
            }

            sum = 0;
            while (ie1.Valid && ie2.Valid)
            {
                // Cancellation is checked once per key here, and once per entry in the tail loops
                // below.
                if (Constants.CancelBuild)
                {
                    r1.Close();
                    r2.Close();
                    return 0;
                }

                cmpres  = ie1.CompareTo(ie2);
                if (cmpres < 0)
                {
                    // index of ie1 before ie2, write; case of no
                    // associated entries follows.

                    key = ie1.Key; 
                    needKey = true;
                    ie1.Fill(r1); 
                    while (ie1.IsRef)
                    {
                        WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                            out sum, key, ie1);
                        ie1.Fill(r1); 
                    }
                    TerminateRecords();
                    l_max1++;
                }
                else if (cmpres > 0)
                {
                    // index of ie2 before ie1, write; note that ie2 may be empty.

                    key = ie2.Key; 
                    needKey = true;
                    ie2.Fill(r2);
                    while (ie2.IsRef)
                    {
                        WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                            out sum, key, ie2);
                        ie2.Fill(r2);
                    }
                    TerminateRecords();
                }
                else
                {
                    // index of ie1 and ie2 equal, merge associated entries.

                    key = ie1.Key;
                    needKey = true;
                    ie1.Fill(r1);
                    ie2.Fill(r2);
                    // Entries of the shared key are merged in the order given by
                    // IndexEntry.CompareTo.
                    while (ie1.IsRef && ie2.IsRef)
                    {
                        cmpres  = ie1.CompareTo(ie2);
                        if (cmpres < 0)
                        {
                            WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                                out sum, key, ie1);
                            ie1.Fill(r1);
                        }
                        else if (cmpres > 0)
                        {
                            WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                                out sum, key, ie2);
                            ie2.Fill(r2);
                        }
                        else
                        {
                            // With repl2 the second database's entry replaces the first. Otherwise
                            // they combine into an entry with ie1's Filenum, the summed Score and
                            // the smaller Offset, so scores 4 and 6 with offsets 120 and 80 give
                            // score 10 at offset 80.
                            if (repl2)
                            {
                                WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, 
                                    sum, out sum, key, ie2);
                            }
                            else
                            {
                                ieNew = new IndexEntry(ie1.Filenum, ie1.Score + ie2.Score,
                                    (ie1.Offset < ie2.Offset) ? ie1.Offset : ie2.Offset);
                                WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, 
                                    sum, out sum, key, ieNew);
                            }

                            ie1.Fill(r1);
                            ie2.Fill(r2);
                        }
                    }

                    // The loop above ends once either list is out of references, so at most one of
                    // these two tail loops writes anything.
                    while (ie1.IsRef)
                    {
                        WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                            out sum, key, ie1);
                        ie1.Fill(r1);
                    }

                    l_max1++;

                    while (ie2.IsRef)
                    {
                        WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, sum, 
                                    out sum, key, ie2);

                        ie2.Fill(r2);
                    }
                    // Called after every remaining entry of the key has been written, so the
                    // terminator closes the whole merged group.
                    TerminateRecords();
                }

                if (l_max1 > l_cont)
                {
                    l_max1 = 0;
                    pcount++;
                    if (usb != null)
                    {
                        usbs.BatchProgress = pcount;
                        usb(this, usbs);
                    }
                }
            }

            // Once one stream has no keys left, the rest of the other is copied through the same
            // filter. The db2 tail does not advance l_max1, because progress is measured only
            // against db1's term count.
            while (ie1.Valid)
            {
                key = ie1.Key;
                needKey = true;
                ie1.Fill(r1); 
                while (ie1.IsRef)
                {
                    if (Constants.CancelBuild)
                    {
                        r1.Close();
                        r2.Close();
                        return 0;
                    }

                    WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, 
                        sum, out sum, key, ie1);
                    ie1.Fill(r1); 
                }
                TerminateRecords();
                l_max1++;

                if (l_max1 > l_cont)
                {
                    l_max1 = 0;
                    pcount++;
                    if (usb != null)
                    {
                        usbs.BatchProgress = pcount;
                        usb(this, usbs);
                    }
                }
            }

            while (ie2.Valid)
            {
                key = ie2.Key; 
                needKey = true;
                ie2.Fill(r2); 
                while(ie2.IsRef)
                {
                    if (Constants.CancelBuild)
                    {
                        r1.Close(); 
                        r2.Close(); 
                        return 0;
                    }

                    WriteRecord(src_exists, word_counts, bFilter, needKey, out needKey, 
                        sum, out sum, key, ie2);
                    ie2.Fill(r2); 
                }
                TerminateRecords();
            }

            // Forces the bar to completion, since the stepped count may stop short of 100.
            pcount = 100;
            if (usb != null)
            {
                usbs.BatchProgress = pcount;
                usb(this, usbs);
            }

            r1.Close(); 

            if (db2 != null)
            {
                r2.Close();
            }

            // sum counts keys written to the output, not entries.
            return sum;
        }
    }
}
