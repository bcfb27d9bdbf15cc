/*
 * Runs keyword, phrase, date and name searches against an index and keeps each search's results
 * for later reading by position. The constructor creates the per-query store PD, a stemmer and a
 * fresh global SearchConfig, then sets a status value from the registry and the Notes checks.
 * OpenDatabase must run before any search, because it sets the global index paths and opens the
 * DatabaseWrapper and Efs that searches read. PerformSearch decodes a query of field=value pairs
 * into groups and scores every matching file number in PD.hIndexRecords. Each field block narrows
 * one shared candidate set, and the final list is stored in PD.arIndexRecords. GetResult reads
 * that array by 1-based position and builds a SearchResult from it.
 */
using System;
using System.Data;
using System.Collections;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Threading;
using Evbedex;

namespace Midador
{
    /// <summary>
    /// Searches an index: opens its database and efs, runs queries and hands out their results.
    /// </summary>
    public class API
    {
        #region constructor part 1 - simple constructor
        /// <summary>is always called to initialize the object.</summary>
        public API()
        {
            // Defaults for the case where Notations returns early; status keeps its default of 0,
            // which is the same value as STATUS_REGISTERED, unless Notations assigns it.
            registeredTo = "";
            daysRemaining = 0;

            // PD holds all query state: perform_search fills it and GetResult, SearchResult and
            // get_terms read or write it, so each API instance keeps its own last search.
            this.PD = new PersistentData();
            this.Stemmer = new WordStemmer();

            // Globals.SearchConfig is static, so each new API replaces the instance that
            // perform_search later uses for ExpandPhrase and ExpandSynonyms, for every caller of
            // Globals.
            Globals.SearchConfig = new SearchConfig();

            // Runs last so that any status it sets overrides the defaults assigned above.
            this.Notations();
        }
        #endregion

        #region names and things
        /// <summary>
        /// Set by OpenDatabase and only read back through DatabaseFolder.
        /// </summary>
        private string databaseFolder;

        /// <summary>
        /// Null until OpenDatabase runs; perform_search, GetResult and CloseDatabase all call into
        /// it.
        /// </summary>
        public DatabaseWrapper DBW;
        /// <summary>
        /// Null until OpenDatabase creates it, and OpenEfs reads Efs.Opened, so OpenEfs needs
        /// OpenDatabase to have run first.
        /// </summary>
        public Efs Efs;

        public PersistentData PD;

        /// <summary>
        /// Expands plain terms into variants and records their weights in PD.hBoost during
        /// perform_search.
        /// </summary>
        private WordStemmer Stemmer;

        /// <summary>
        /// Its one capturing group matches either a double-quoted run or a run of non-blanks
        /// followed by blanks; Regex.Split keeps captured groups, so get_terms receives both the
        /// matches and the text between them.
        /// </summary>
        private static Regex regWordPhraseSplitter =
            new Regex("(\"[^\"]*\"|[^ \\t\\f\\r\\n]+[ \\t\\f\\r\\n]+)");
        #endregion

        #region Exposed Properties (Expiration)
        /// <summary>
        /// True only after Notes.QuickCheck returned UserNote.None in Notations.
        /// </summary>
        public bool EvaluationExpired
        {
            get { return (status == STATUS_EVALUATION_EXPIRED); }
        }

        /// <summary>
        /// who notation is registered to (if appropriate)
        /// </summary>
        public string RegisteredTo { get { return registeredTo; } }

        /// <summary>
        /// number of days remaining in evaluation (if appropriate)
        /// </summary>
        public int DaysRemaining { get { return daysRemaining; } }

        /// <summary>
        /// see constants
        /// </summary>
        public int Status { get { return status; } }
        #endregion

        #region Constants
        //All the status constants
        public const int STATUS_REGISTERED = 0;
        /// <summary>
        /// Values for Status; Notations sets one of them, or leaves the default 0.
        /// </summary>
        public const int STATUS_EVALUATION = 1;
        public const int STATUS_EVALUATION_EXPIRED = 2;
        public const int STATUS_WRONG_PRODUCT = 3;
        public const int STATUS_BAD_INSTALLATION = 4;
        //All the search result error constants
        public const int SEARCH_ERROR_DATE_HELP = -1;
        /// <summary>
        /// Search errors are negative so a caller can tell them from the result counts
        /// PerformSearch returns, which are zero or more.
        /// </summary>
        public const int SEARCH_ERROR_DATE_FORMAT = -2;
        public const int SEARCH_ERROR_LARGE_PHRASE = -3;
        public const int SEARCH_ERROR_NO_ARGS = -4;
        public const int SEARCH_ERROR_BAD_ARGS = -5;
        #endregion

        #region Notations
        /// <summary>
        /// Written only by Notations, and only on the branches that assign it.
        /// </summary>
        private int status;
        private string registeredTo;
        private int daysRemaining;

        /// <summary>
        /// Reads an acceptance flag from the local machine registry, and only when it is present
        /// and equal to "true" asks Notes for the note that picks the status.
        /// </summary>
        private void Notations()
        {
            //Let's go get the entry from where notation should be.
            RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Midador\MidadorSearch", false);
            // The null checks come first so the cast and comparison only run on an opened key
            // holding a value; a missing key, missing value or any other text ends in
            // STATUS_BAD_INSTALLATION.
            if(rk == null || rk.GetValue("Accepted") == null || (string)rk.GetValue("Accepted") != "true")
            {
                //No key exists; we are not accepted because the user has removed that.
                //Hopefully there is no way for us to still be running.
                if(rk != null)
                    rk.Close();
                this.status = STATUS_BAD_INSTALLATION;
                return;
            }
            rk.Close();

            // Called before QuickCheck so that, per its own comment, any update it makes is in
            // place when QuickCheck reads the note.
            Notes.Check();//This will update notations as well if need to.

            //What are we doing then?
            string regname,val1,val2;
            // Of the three out values only regname (for Registered) and val2 (for Eval) are used.
            switch(Notes.QuickCheck(out regname, out val1, out val2))
            {
                case Notes.UserNote.Registered:
                    this.registeredTo = regname;
                    this.status = API.STATUS_REGISTERED;
                    return;
                case Notes.UserNote.Eval:
                    // Convert.ToInt32 gives 0 for a null string and throws on non-numeric text;
                    // such an exception leaves the constructor.
                    this.daysRemaining = Convert.ToInt32(val2);
                    this.status = STATUS_EVALUATION;
                    return;
                case Notes.UserNote.Product:
                    this.status = STATUS_WRONG_PRODUCT;
                    return;
                case Notes.UserNote.None:
                    this.status = STATUS_EVALUATION_EXPIRED;
                    return;
                // Pending and any other value leave status, registeredTo and daysRemaining as they
                // were.
                case Notes.UserNote.Pending:
                default:
                    return;
            }
        }
        #endregion

        #region opening and closing databases
        /// <summary>
        /// Opens the reader and the efs for one index folder and returns whether the primary
        /// database is available; any exception on the way is swallowed and gives false.
        /// </summary>
        public bool OpenDatabase(string folder)
        {
            try
            {
                databaseFolder = folder;
                // Constants.sIndexData is static, so the folder is shared by every API instance;
                // EFS_PATH below is built from it, which is why it is set first.
                Constants.sIndexData = folder;
                DBW = new DatabaseWrapper();
                string s;
                DBW.OpenDatabaseReader(null, out s);
                // For example, folder C:\idx gives C:\idx\ followed by EFS_FILENAME.
                Constants.EFS_PATH = Constants.sIndexData + "\\" + Constants.EFS_FILENAME;
                Efs = new Efs();
                // The value OpenEfs returns is not checked, so the result depends only on
                // PrimaryDbAvailable.
                this.OpenEfs();
                return DBW.PrimaryDbAvailable;
            }
            catch
            {
            }

            // Reached only when something above threw.
            return false;
        }

        /// <summary>
        /// Closes the efs first if it is open, so it can also reopen it. Returns true when the open
        /// threw, or when Efs.CaughtException is set while Constants.Sandals is false; otherwise
        /// returns false.
        /// </summary>
        public bool OpenEfs()
        {
            if(Efs.Opened)
            {
                Efs.Close();
            }

            try
            {
                // Constants.Sandals is passed to Open and also decides the return value below.
                Efs.Open(Constants.EFS_PATH, Constants.Sandals);
                if(Efs.CaughtException)
                {
                    if(!Constants.Sandals)
                        return true;
                    else
                        return false;
                }
            }
            catch(Exception e)
            {
                // The exception message is shown to the user, and no exception leaves this method.
                Utilities.ShowErrorMessage("could not open efs.", e.Message);
                return true;
            }
            // Reached when the open raised nothing and set no CaughtException.
            return false;
        }

        /// <summary>
        /// Closes only the database reader; the efs is left as it is.
        /// </summary>
        public void CloseDatabase()
        {
            try
            {
                // Any exception is swallowed, including the one raised when OpenDatabase never ran
                // and DBW is null.
                DBW.CloseDatabaseReader();
            }
            catch
            {
            }
        }

        public string DatabaseFolder { get { return databaseFolder; } }
        #endregion

        #region performing searches
        /// <summary>
        /// Returns the result count, or a negative SEARCH_ERROR value; any exception from
        /// perform_search becomes SEARCH_ERROR_BAD_ARGS.
        /// </summary>
        public int PerformSearch(string searchString)
        {
            try
            {
                return this.perform_search(searchString);
            }
            catch
            {
                // This also covers a missing field in the query, since perform_search calls Equals
                // on Hashtable lookups that return null for absent keys.
                return SEARCH_ERROR_BAD_ARGS;//means things were bad
            }
        }

        /// <summary>
        /// A null AdvancedQuery fails at ToLower inside perform_search and so comes back as
        /// SEARCH_ERROR_BAD_ARGS.
        /// </summary>
        public int PerformSearch(SearchArgs searchArgs)
        {
            return PerformSearch(searchArgs.AdvancedQuery);
        }

        /// <summary>Gets a search result for a given position</summary>
        public SearchResult GetResult(int result_number)
        {
            // Positions are 1-based over the array from the last successful search. With 3
            // records, position 3 reads index 2 and position 4 returns null; position 0 or below,
            // or no prior search, throws and the catch returns null.
            try
            {
                if(result_number > this.PD.arIndexRecords.Length)
                {
                    return null;
                }

                // The score comes from the sorted result array, so position 1 is the top score
                // after a content search.
                float score = this.PD.arIndexRecords[result_number - 1].score;

                int offset;
                InfoEntry fi;
                int file_number = this.PD.arIndexRecords[result_number - 1].filenum;
                // The server flag picks a lookup through DBW; otherwise the entry is read locally
                // from Efs by file number.
                if(this.PD.arIndexRecords[result_number - 1].server)
                {
                    fi = this.DBW.GetRemoteInfo(file_number);
                }
                else
                {
                    fi = new InfoEntry(this.Efs, file_number);
                }

                // A null entry gives a null result rather than a SearchResult without data.
                if(fi == null)
                {
                    return null;
                }

                IndexRecord ir;
                // hIndexRecords is keyed by file number as a string, so the entry's iNum is
                // converted the same way; a file with no record gets offset 0.
                if(this.PD.hIndexRecords.Contains(fi.iNum.ToString()))
                {
                    ir = (IndexRecord)this.PD.hIndexRecords[fi.iNum.ToString()];
                    offset = ir.offset;
                }
                else
                {
                    offset = 0;
                }

                // SearchResult receives Efs and PD as well, so it can read this search's stored
                // state.
                return new SearchResult(score,
                    offset,
                    fi,
                    result_number,
                    this.Efs,
                    this.PD);
            }
            catch
            {
                return null;
            }
        }
        #endregion performing searches

        #region from search results page
        /// <summary>perform the search described in the "Search" argument</summary>
        private int perform_search(string Search)
        {
            //must be at least least with everything pulled
            Notes.QuickerCheck();

            string s;
            int th;
            // Lower-casing happens before decoding, so codes such as %2F become %2f, the form
            // convert_encoded_chars replaces, and field names and terms are compared in lower
            // case.
            Search = Search.ToLower();

            // Keeps the lower-cased query text as it was before decoding.
            this.PD.sLastQuery = Search;

            //Parse the search into the items we are going to search for
            //Done slightly differently for advanced search
            parse_search_args(Search);

            // SearchTermCount counts only the first group, so a query whose first group has only
            // empty values returns SEARCH_ERROR_NO_ARGS even when later groups have values.
            if(PD.SearchTermCount == 0)
            {
                return SEARCH_ERROR_NO_ARGS;
            }

            // Reset for every search, so date matches from an earlier search never carry over.
            PD.lsDateFilenums = new ArrayList();

            this.PD.bContentSearched = false;
            this.PD.bFilenameSearched = false;

            // False until the first block that builds a candidate set; after that, blocks only
            // remove candidates or add score to records already kept. It is not reset between
            // groups, so a later group narrows the set left by earlier ones.
            bool applyingConstraint = false;

            // Maps a file number string to its IndexRecord, whose score grows with every hit; any
            // removal from the candidate set also removes the file here.
            this.PD.hIndexRecords = new Hashtable();

            // htLastSearch counts hits for the block being run; htThisSearch holds the candidates
            // that have passed every block so far.
            Hashtable htLastSearch = new Hashtable();
            Hashtable htThisSearch = new Hashtable();
            Hashtable htTermHits;

            this.PD.lsSearch = new ArrayList();
            this.PD.lsHilite = new ArrayList();
            this.PD.lsFnHilite = new ArrayList();
            this.PD.lsPnHilite = new ArrayList();

            ArrayList terms = new ArrayList();

            //Terms will have to apply to each entry in a search group,
            //but it doesn't matter what group the query applies to.
            //So we'll just precompute that
            this.PD.hBoost = new Hashtable();
            this.PD.hLastExtractOffsets = new Hashtable();
            this.PD.hLastExtractLengths = new Hashtable();

            ArrayList records;
            ArrayList lsExec;
            ICollection coll;
            ArrayList resp;
            InfoEntry fi;
            IndexRecord ir;

            // Each group is a Hashtable from parse_search_args; phrase, all, any, date, name,
            // items and none must all be present, or the Equals calls fail on null and the search
            // returns SEARCH_ERROR_BAD_ARGS.
            foreach(Hashtable dict in this.PD.alSearchGroups)
            {
                // Reset for each group, so the check after the loop sees only the longest phrase
                // of the last group.
                this.PD.LargestPhrase = 0;

                float cwt;
                string ts;
                ArrayList phraseTerms = new ArrayList();
                // The phrase value is added to the all block below, so every phrase term must be
                // matched just like every all word.
                if(!dict["phrase"].Equals(""))
                {
                    this.PD.bContentSearched = true;

                    ts = ((string)dict["phrase"]).Trim();

                    // Wrapping only happens when no quote is present. For example, red socks
                    // becomes "red socks" and yields one quoted term, while a value that already
                    // holds a quote is split by get_terms as written.
                    if(!Regex.IsMatch(ts, "\""))
                    {
                        ts = "\"" + ts + "\"";
                    }

                    phraseTerms = get_terms(ts, this.PD);
                }

                //Add all the terms together...
                //...by getting the 'all' words
                if(!dict["all"].Equals("") || phraseTerms.Count > 0)
                {
                    // The all words and the phrase terms are merged into one list, and a file must
                    // be hit by every term in it.
                    this.PD.bContentSearched = true;
                    int word_count = 0;
                    // A fresh table, so counts from an earlier block or group are not mixed in.
                    htLastSearch = new Hashtable();
                    terms = new ArrayList();

                    if(!dict["all"].Equals(""))
                    {
                        s = (string)dict["all"];
                        terms = get_terms(s, this.PD);
                        word_count += terms.Count;
                    }

                    //...by adding the phrase...
                    foreach(string t in phraseTerms)
                    {
                        terms.Add(t);
                        word_count++;
                    }

                    //For each of the entries in search_terms,
                    foreach(string term in terms)
                    {
                        // Quoted terms go to ExpandPhrase without their quotes; other terms go
                        // through synonyms and then the stemmer, which also writes weights into
                        // PD.hBoost.
                        records = new ArrayList();
                        if(term.IndexOf('"') >= 0)
                        {
                            lsExec = (Globals.SearchConfig.ExpandPhrase(Regex.Replace(term, "\"", "")));
                        }
                        else
                        {
                            lsExec = (Globals.SearchConfig.ExpandSynonyms(term));
                            lsExec = (this.Stemmer.Expand(lsExec, this.PD.hBoost));
                        }

                        // A file is recorded once per term however many variants hit it, so its
                        // count below is the number of distinct terms it matched.
                        htTermHits = new Hashtable();
                        foreach(string text_string in lsExec)
                        {
                            this.add_hilite(text_string);

                            // A variant without a weight counts 1.0; for example, a weight of 2
                            // and a record score of 0.5 add 1.0 to the file.
                            cwt = this.PD.hBoost.Contains(text_string) ? (float)this.PD.hBoost[text_string] : 1.0f;

                            // A null lookup means the variant is not in the index and adds
                            // nothing.
                            if((records = this.DBW.Lookup(text_string)) != null)
                            {
                                foreach(IndexRecord w in records)
                                {
                                    s = w.filenum.ToString();
                                    if(!htTermHits.ContainsKey(s))
                                    {
                                        htTermHits[s] = 1;
                                    }
                                    // The first hit copies the record and scales its score; later
                                    // hits add their weighted score to the same copy.
                                    if(this.PD.hIndexRecords.ContainsKey(s))
                                    {
                                        ir = (IndexRecord)this.PD.hIndexRecords[s];
                                        ir.score += w.score * cwt;
                                    }
                                    else
                                    {
                                        ir = new IndexRecord(w);
                                        ir.score *= cwt;
                                        this.PD.hIndexRecords[s] = ir;
                                    }

                                }
                            }

                            //And then don't forget the name fields...
                            if((dict["name"].Equals("")) &&
                                UserPrefs.user.SearchFileNameEnabled)
                            {
                                // File-name keys carry the {%_f} prefix and are only looked up
                                // when the group has no name field and the user enabled file-name
                                // search; their scores use FILENAME_SEARCH_BOOST instead of the
                                // term weight.
                                if((records = this.DBW.Lookup("{%_f}" + text_string)) != null)
                                {
                                    this.PD.lsFnHilite.Add(text_string);
                                    foreach(IndexRecord ws in records)
                                    {
                                        ws.score *= Constants.FILENAME_SEARCH_BOOST;
                                        s = ws.filenum.ToString();
                                        if(!htTermHits.ContainsKey(s))
                                        {
                                            htTermHits[s] = 1;
                                        }
                                        if(this.PD.hIndexRecords.ContainsKey(s))
                                        {
                                            ir = (IndexRecord)this.PD.hIndexRecords[s];
                                            ir.score += ws.score;
                                        }
                                        else
                                        {
                                            this.PD.hIndexRecords[s] = new IndexRecord(ws);
                                        }
                                    }
                                }
                            }


                            //And then don't forget the name fields...
                            if((dict["name"].Equals("")) &&
                                UserPrefs.user.SearchFolderNameEnabled)
                            {
                                // Folder-name keys carry the {%_p} prefix and are scored with
                                // PATHNAME_SEARCH_BOOST, under the same name-field and
                                // user-preference conditions.
                                if((records = this.DBW.Lookup("{%_p}" + text_string)) != null)
                                {
                                    this.PD.lsPnHilite.Add(text_string);
                                    foreach(IndexRecord ws in records)
                                    {
                                        ws.score *= Constants.PATHNAME_SEARCH_BOOST;
                                        s = ws.filenum.ToString();
                                        if(!htTermHits.ContainsKey(s))
                                        {
                                            htTermHits[s] = 1;
                                        }
                                        if(this.PD.hIndexRecords.ContainsKey(s))
                                        {
                                            ir = (IndexRecord)this.PD.hIndexRecords[s];
                                            ir.score += ws.score;
                                        }
                                        else
                                        {
                                            this.PD.hIndexRecords[s] = new IndexRecord(ws);
                                        }
                                    }
                                }
                            }
                        }

                        //count how often each path shows up (usually only once)
                        //if it shows up a number equal to how many words were in the search,
                        //add it to the hash that was returned from the last round.
                        coll = htTermHits.Keys;
                        // Each file this term hit adds one to its running count for the block.
                        foreach(string fn_string in coll)
                        {
                            if(htLastSearch.ContainsKey(fn_string))
                            {
                                htLastSearch[fn_string] = (int)htLastSearch[fn_string] + 1;
                            }
                            else
                            {
                                htLastSearch[fn_string] = 1;
                            }
                        }
                    }

                    //Now, go through each "filename" item and count a
                    //a "hit" for having the same filename

                    //So if a filename appeared once when searching for "socks",
                    //and twice when searching for "red", then "Red socks"
                    //will be a hit twice, while "socks" and "red" will
                    //each only get one hit.
                    //So now anything that doesn't have a score equal to the number of
                    //words here will get removed from the haystack.

                    //But we're not quite done.  If the user DIDN'T search for "red socks",
                    //but instead chose "This Search" - "Last Search", that's something else.
                    //So there's extra code when this second group is checked.
                    coll = htLastSearch.Keys;
                    // The keys are copied first because a Hashtable cannot have entries removed
                    // while its Keys are being enumerated.
                    resp = new ArrayList();
                    foreach(string w_string in coll)
                    {
                        resp.Add(w_string);
                    }

                    foreach(string fn_string in resp)
                    {
                        // For all "red socks" word_count is 2: a file hit by both terms has count
                        // 2 and stays, while one hit only by red has count 1 and is dropped from
                        // both tables.
                        if((int)htLastSearch[fn_string] != word_count)
                        {
                            htLastSearch.Remove(fn_string);
                            this.PD.hIndexRecords.Remove(fn_string);
                        }
                    }

                    // A later block keeps only the candidates that also passed this block.
                    if(applyingConstraint)
                    {
                        coll = htThisSearch.Keys;
                        resp = new ArrayList();
                        foreach(string fn_string in coll)
                        {
                            resp.Add(fn_string);
                        }
                        foreach(string fn_string in resp)
                        {
                            if(!htLastSearch.Contains(fn_string))
                            {
                                htThisSearch.Remove(fn_string);
                                this.PD.hIndexRecords.Remove(fn_string);
                            }

                        }
                    }
                    else
                    {
                        // The first block makes its table the candidate set itself; no copy is
                        // taken, and the link is broken when htLastSearch is given a new table
                        // below.
                        htThisSearch = htLastSearch;
                    }
                    applyingConstraint = true;

                }

                // The any block always starts from an empty count, whether or not the all block
                // ran.
                htLastSearch = new Hashtable();

                //Now it's time for any part of it in the "group".
                //It's a lot easier, since really we just need to count up (+1) the filenames
                if(!dict["any"].Equals(""))
                {
                    // Any single hit is enough here: there is no word_count filter, and with a
                    // constraint already set, hits only add score to files that are still
                    // candidates.
                    this.PD.bContentSearched = true;

                    s = (string)dict["any"];
                    terms = get_terms(s, this.PD);
                    // The whole term list is expanded before lookups, so each variant is searched
                    // as its own term.
                    terms = Globals.SearchConfig.ExpandSynonyms(terms);
                    terms = this.Stemmer.Expand(terms, this.PD.hBoost);

                    // Highlights are recorded for every expanded term, whether or not it hits.
                    for(th = 0; th < terms.Count; th++)
                    {
                        this.add_hilite((string)terms[th]);
                    }

                    foreach(string text_string in terms)
                    {
                        cwt = this.PD.hBoost.Contains(text_string) ? (float)this.PD.hBoost[text_string] : 1.0f;
                        records = new ArrayList();
                        if((records = this.DBW.Lookup(text_string)) != null)
                        {
                            foreach(IndexRecord w in records)
                            {
                                s = w.filenum.ToString();
                                if(htLastSearch.ContainsKey(s))
                                {
                                    htLastSearch[s] = (int)htLastSearch[s] + 1;
                                }
                                else
                                {
                                    htLastSearch[s] = 1;
                                }

                                if(this.PD.hIndexRecords.ContainsKey(s))
                                {
                                    ir = (IndexRecord)this.PD.hIndexRecords[s];
                                    ir.score += w.score * cwt;
                                }
                                else if(!applyingConstraint)
                                {
                                    // New records are made only when no earlier block has set a
                                    // constraint, so a constrained any block never brings in new
                                    // files.
                                    ir = new IndexRecord(w);
                                    ir.score *= cwt;
                                    this.PD.hIndexRecords[s] = ir;
                                }

                            }
                        }

                        //And then don't forget the name fields...
                        if((dict["name"].Equals("")) &&
                            UserPrefs.user.SearchFileNameEnabled)
                        {
                            // Same file-name lookup as in the all block, but hits add to the any
                            // counts and create no record under a constraint.
                            if((records = this.DBW.Lookup("{%_f}" + text_string)) != null)
                            {
                                //Later on, if we have larger queries we will set options
                                //about whether to pass the whole query down, or each word of it
                                this.PD.lsFnHilite.Add(text_string);
                                foreach(IndexRecord ws in records)
                                {
                                    ws.score *= Constants.FILENAME_SEARCH_BOOST;
                                    s = ws.filenum.ToString();
                                    if(htLastSearch.ContainsKey(s))
                                    {
                                        htLastSearch[s] = (int)htLastSearch[s] + 1;
                                    }
                                    else
                                    {
                                        htLastSearch[s] = 1;
                                    }

                                    if(this.PD.hIndexRecords.ContainsKey(s))
                                    {
                                        ir = (IndexRecord)this.PD.hIndexRecords[s];
                                        ir.score += ws.score;
                                    }
                                    else if(!applyingConstraint)
                                    {
                                        this.PD.hIndexRecords[s] = new IndexRecord(ws);
                                    }

                                }
                            }
                        }


                        //And then don't forget the folder names...
                        if((dict["name"].Equals("")) &&
                            UserPrefs.user.SearchFolderNameEnabled)
                        {
                            // Folder-name hits follow the same rules as the file-name hits above.
                            if((records = this.DBW.Lookup("{%_p}" + text_string)) != null)
                            {
                                this.PD.lsPnHilite.Add(text_string);
                                foreach(IndexRecord ws in records)
                                {
                                    ws.score *= Constants.PATHNAME_SEARCH_BOOST;
                                    s = ws.filenum.ToString();
                                    if(htLastSearch.ContainsKey(s))
                                    {
                                        htLastSearch[s] = (int)htLastSearch[s] + 1;
                                    }
                                    else
                                    {
                                        htLastSearch[s] = 1;
                                    }

                                    if(this.PD.hIndexRecords.ContainsKey(s))
                                    {
                                        ir = (IndexRecord)this.PD.hIndexRecords[s];
                                        ir.score += ws.score;
                                    }
                                    else if(!applyingConstraint)
                                    {
                                        this.PD.hIndexRecords[s] = new IndexRecord(ws);
                                    }

                                }
                            }
                        }
                    }

                    // Intersects the candidates with the files this any block hit at least once.
                    if(applyingConstraint)
                    {
                        coll = htThisSearch.Keys;
                        resp = new ArrayList();
                        foreach(string fn_string in coll)
                        {
                            resp.Add(fn_string);
                        }
                        foreach(string fn_string in resp)
                        {
                            if(!htLastSearch.Contains(fn_string))
                            {
                                htThisSearch.Remove(fn_string);
                                this.PD.hIndexRecords.Remove(fn_string);
                            }
                        }
                    }
                    else
                    {
                        htThisSearch = htLastSearch;
                    }

                    applyingConstraint = true;
                }

                // Reset for each group, so it ends true only if the last group has a date value.
                this.PD.haveDates = false;

                //Now it's on to the date, 
                //any results found previously have to
                //exist in the list of results
                if(!dict["date"].Equals(""))
                {
                    bool bError;
                    htLastSearch = new Hashtable();
                    s = (string)dict["date"];
                    // Runs of blanks become one space so the " +" patterns in get_date_range
                    // match.
                    s = Regex.Replace(s, "[\\t\\n\\r ]+", " ");
                    // The range is stored in PD before the error check, so it is set even for a
                    // failed date.
                    this.PD.Dates = this.get_date_range(s, out bError);
                    this.PD.haveDates = true;
                    if(bError)
                    {
                        // A value of just help, in any case, gives SEARCH_ERROR_DATE_HELP; the
                        // search stops there with PD only partly filled.
                        if(Regex.IsMatch(s, "^\\s*help\\s*$", RegexOptions.IgnoreCase))
                        {
                            return SEARCH_ERROR_DATE_HELP; //means help request
                        }

                        return SEARCH_ERROR_DATE_FORMAT;  //means date format error
                    }

                    // File numbers in the range are collected again for this group.
                    this.PD.lsDateFilenums = new ArrayList();

                    //Now that we have dates, iterate over all fields to match applicable fields.
                    fi = DBW.GetInfoFirst(PD.Dates[0], PD.Dates[1], Efs);

                    // Walks the entries that GetInfoFirst and GetInfoNext return for the range
                    // until a null marks the end; only entries marked Valid are counted.
                    while(fi != null)
                    {
                        if(fi.Valid)
                        {
                            this.PD.lsDateFilenums.Add(fi.iNum);

                            s = fi.iNum.ToString();
                            if(htLastSearch.ContainsKey(s))
                            {
                                htLastSearch[s] = (int)htLastSearch[s] + 1;
                            }
                            else
                            {
                                htLastSearch[s] = 1;
                            }

                            // A date-only hit gets a record with score 0, and only when no earlier
                            // block set a constraint.
                            if(!this.PD.hIndexRecords.ContainsKey(s) && !applyingConstraint)
                            {
                                this.PD.hIndexRecords[s] = new IndexRecord(fi.iNum, 0, 0);
                            }

                        }

                        fi = DBW.GetInfoNext(PD.Dates[1], Efs);

                    }


                    if(applyingConstraint)
                    {
                        coll = htThisSearch.Keys;
                        resp = new ArrayList();
                        foreach(string fn_string in coll)
                        {
                            resp.Add(fn_string);
                        }
                        foreach(string fn_string in resp)
                        {
                            if(!htLastSearch.Contains(fn_string))
                            {
                                htThisSearch.Remove(fn_string);
                                this.PD.hIndexRecords.Remove(fn_string);
                            }
                        }
                    }
                    else
                    {
                        htThisSearch = htLastSearch;
                    }

                    // From here on, later blocks and groups only narrow the set.
                    applyingConstraint = true;
                }


                //...Or in the name
                if(!dict["name"].Equals(""))
                {
                    // Name hits count and narrow the candidates but never add score.
                    htLastSearch = new Hashtable();

                    //Where should we search?
                    if(dict["fm"].Equals(""))
                    {
                        // The default is written back into the group, so an empty fm field means
                        // file.
                        dict["fm"] = "file";
                    }

                    s = (string)dict["name"];
                    terms = get_terms(s, this.PD);

                    string sKey;

                    // file and path look up file-name keys, folder and path look up folder-name
                    // keys; any other fm value looks up nothing, and its empty table then clears
                    // the candidates or seeds an empty set.
                    if(dict["fm"].Equals("file") || dict["fm"].Equals("path"))
                    {
                        foreach(string text_string in terms)
                        {
                            sKey = "{%_f}" + text_string;
                            if((lsExec = this.DBW.Lookup(sKey)) != null)
                            {
                                this.PD.lsFnHilite.Add(text_string);
                                foreach(IndexRecord w in lsExec)
                                {
                                    s = w.filenum.ToString();
                                    if(htLastSearch.ContainsKey(s))
                                    {
                                        htLastSearch[s] = (int)htLastSearch[s] + 1;
                                    }
                                    else
                                    {
                                        htLastSearch[s] = 1;
                                    }

                                    // An existing record is fetched but left unchanged.
                                    if(this.PD.hIndexRecords.ContainsKey(s))
                                    {
                                        ir = (IndexRecord)this.PD.hIndexRecords[s];
                                    }
                                    else if(!applyingConstraint)
                                    {
                                        // The file number is parsed back from its key string to
                                        // build a record with score 0.
                                        this.PD.hIndexRecords[s] = new IndexRecord(Convert.ToInt32(s), 0, 0);
                                    }
                                }
                            }
                        }
                    }


                    // A path value reaches both this lookup and the file-name one above, so a file
                    // can be counted twice for one term.
                    if(dict["fm"].Equals("folder") || dict["fm"].Equals("path"))
                    {
                        foreach(string text_string in terms)
                        {
                            sKey = "{%_p}" + text_string;
                            if((lsExec = this.DBW.Lookup(sKey)) != null)
                            {
                                this.PD.lsPnHilite.Add(text_string);
                                foreach(IndexRecord w in lsExec)
                                {
                                    s = w.filenum.ToString();
                                    if(htLastSearch.ContainsKey(s))
                                    {
                                        htLastSearch[s] = (int)htLastSearch[s] + 1;
                                    }
                                    else
                                    {
                                        htLastSearch[s] = 1;
                                    }

                                    if(this.PD.hIndexRecords.ContainsKey(s))
                                    {
                                        ir = (IndexRecord)this.PD.hIndexRecords[s];
                                    }
                                    else if(!applyingConstraint)
                                    {
                                        this.PD.hIndexRecords[s] = new IndexRecord(Convert.ToInt32(s), 0, 0);
                                    }
                                }
                            }
                        }
                    }


                    // Same intersection as the earlier blocks, against the files hit by any name
                    // term.
                    if(applyingConstraint)
                    {
                        coll = htThisSearch.Keys;
                        resp = new ArrayList();
                        foreach(string fn_string in coll)
                        {
                            resp.Add(fn_string);
                        }
                        foreach(string fn_string in resp)
                        {
                            if(!htLastSearch.Contains(fn_string))
                            {
                                htThisSearch.Remove(fn_string);
                                this.PD.hIndexRecords.Remove(fn_string);
                            }
                        }
                    }
                    else
                    {
                        htThisSearch = htLastSearch;
                    }

                    // A name block always sets the constraint, even when it found nothing.
                    applyingConstraint = true;
                }

                //Make sure file-name and path hilite variables are initialized
                //(We may not have done this, and the search regardless would be failing if 
                //we didn't get past all the queries to the end and then try to set it up)
                sort_by_length(this.PD.lsFnHilite, out this.PD.regFnHilite);
                // Rebuilt after each group from highlight lists that only grow during the search,
                // so the last group's call covers every group.
                sort_by_length(this.PD.lsPnHilite, out this.PD.regPnHilite);

                //And the items, in entriprise version.
                if(!dict["items"].Equals(""))
                {
                    // Item values are looked up under the {%_item} prefix and, like name hits, add
                    // no score.
                    htLastSearch = new Hashtable();
                    s = (string)dict["items"];
                    terms = get_terms(s, this.PD);

                    foreach(string text_string in terms)
                    {
                        // The key is built after get_terms, which may already have rewritten the
                        // term.
                        s = "{%_item}" + text_string;
                        if((lsExec = this.DBW.Lookup(s)) != null)
                        {
                            foreach(IndexRecord w in lsExec)
                            {
                                s = w.filenum.ToString();
                                if(htLastSearch.ContainsKey(s))
                                {
                                    htLastSearch[s] = (int)htLastSearch[s] + 1;
                                }
                                else
                                {
                                    htLastSearch[s] = 1;
                                }

                                // The fetched record is not changed; only the count matters here.
                                if(this.PD.hIndexRecords.ContainsKey(s))
                                {
                                    ir = (IndexRecord)this.PD.hIndexRecords[s];
                                }
                                else if(!applyingConstraint)
                                {
                                    this.PD.hIndexRecords[s] = new IndexRecord(Convert.ToInt32(s), 0, 0);
                                }
                            }
                        }
                    }

                    if(applyingConstraint)
                    {
                        coll = htThisSearch.Keys;
                        resp = new ArrayList();
                        foreach(string fn_string in coll)
                        {
                            resp.Add(fn_string);
                        }
                        foreach(string fn_string in resp)
                        {
                            if(!htLastSearch.Contains(fn_string))
                            {
                                htThisSearch.Remove(fn_string);
                                this.PD.hIndexRecords.Remove(fn_string);
                            }
                        }
                    }
                    else
                    {
                        htThisSearch = htLastSearch;
                    }

                    // Item hits narrow every later block just like name hits.
                    applyingConstraint = true;
                }


                //And eventually this is what I called the "none" field.
                if(!dict["none"].Equals(""))
                {
                    // Only removes files. When no earlier block set a constraint, every indexed
                    // file becomes a candidate first, so a query with only a none field returns
                    // everything except the excluded files.
                    this.PD.bContentSearched = true;

                    //Start off the search with every document.
                    if(!applyingConstraint)
                    {
                        
						
						Int32 tn;
						string sFileNum;
                        // File numbers start at 1, so entry 0 of FileIndexedFlags is never used,
                        // and a file must be flagged and report bIndexed to be seeded.
                        for(tn = 1; tn < this.DBW.FileIndexedFlags.Count; tn++)
                        {
                            if(this.DBW.FileIndexedFlags[tn])
                            {
                                fi = new InfoEntry(Efs, tn);
                                if(fi != null && fi.bIndexed)
                                {
									
                                    sFileNum = fi.iNum.ToString();
                                    // Seeded files get a score-0 record unless an earlier group
                                    // already made one.
                                    htThisSearch[fi.iNum.ToString()] = 1;
                                    if(!this.PD.hIndexRecords.ContainsKey(sFileNum))
                                    {
                                        this.PD.hIndexRecords[sFileNum] = new IndexRecord(fi.iNum, 0, 0);
                                    }
                                }
                            }
                        }
                    }

                    s = (string)dict["none"];
                    terms = get_terms(s, this.PD);
					
					string sExcludedNum;
                    // Excluded terms are looked up as written, without synonyms or stemming, and
                    // each hit drops the file from both tables.
                    foreach(string tl in terms)
                    {
                        if((lsExec = this.DBW.Lookup(tl)) != null)
                        {
                            foreach(IndexRecord ti in lsExec)
                            {
                                sExcludedNum = ti.filenum.ToString();
                                if(htThisSearch.ContainsKey(sExcludedNum))
                                {
                                    htThisSearch.Remove(sExcludedNum);
                                    this.PD.hIndexRecords.Remove(sExcludedNum);
                                }
                            }
                        }
                    }
                }
            }

            // These are references to this search's lists, not copies; early returns above leave
            // them pointing at the previous search's lists.
            this.PD.lsLastHilite = this.PD.lsHilite;
            this.PD.lsLastSearch = this.PD.lsSearch;

            // The count is taken from the candidate set, not from hIndexRecords.
            int iResultCount = htThisSearch.Count;

            //Now, do we want to return an error message?
            if(PD.LargestPhrase > Constants.MAX_PHRASE)
            {
                return SEARCH_ERROR_LARGE_PHRASE; //means it was just a character count error
            }
            else if(iResultCount > 0)
            {
                //Success - make up the actual results array.
                if(this.PD.bContentSearched)
                {
                    // A content search builds the array from the candidates and looks up each
                    // one's scored record.
                    coll = htThisSearch.Keys;
                    this.PD.arIndexRecords = new IndexRecord[coll.Count];

                    th = 0;
                    foreach(string s_string in coll)
                    {
                        if(this.PD.hIndexRecords.Contains(s_string))
                        {
                            this.PD.arIndexRecords[th] = (IndexRecord)this.PD.hIndexRecords[s_string];
                        }
                        else
                        {
                            // A candidate without a record gets a placeholder record with zeros.
                            this.PD.arIndexRecords[th] = new IndexRecord(0, 0, 0);
                        }
                        th++;
                    }
                    if(this.PD.bContentSearched)
                    {
                        // Sorting uses IndexRecord's own ordering, and reversing turns the
                        // ascending result into a descending one for GetResult.
                        Array.Sort(this.PD.arIndexRecords);
                        Array.Reverse(this.PD.arIndexRecords);
                    }
                }
                else
                {
                    //Might need to sort the list first
                    th = 0;
                    // Without content terms the array is filled from hIndexRecords in Hashtable
                    // order, with no sort, since every record here has score 0 from a date, name
                    // or item block.
                    this.PD.arIndexRecords = new IndexRecord[this.PD.hIndexRecords.Count];
                    foreach(string key in this.PD.hIndexRecords.Keys)
                    {
                        this.PD.arIndexRecords[th] = (IndexRecord)this.PD.hIndexRecords[key];
                        th++;
                    }
                }

                return iResultCount;
            }
            else
            {
                // A zero count leaves PD.arIndexRecords untouched, so GetResult still reads the
                // previous search's array.
                return iResultCount;
            }
        }

        /// <summary>
        /// sort ls (list) by length.  Then set out paramater for a regular
        /// expression match on the ls entries.  Why? Because I want to match
        /// the longest entries first.
        /// </summary>
        private void sort_by_length(ArrayList ls, out Regex regHilite)
        {
            // An empty list gives a null regex, so callers must handle having no highlight
            // pattern.
            regHilite = null;

            //sortme the entries - this is the Order(n^2) version of bubble sort!
            if(ls.Count == 0)
            {
                return;
            }
            int th;
            int uh;
            bool didSwap;
            string tmpStr;
            // A bubble sort by descending length that stops once a pass makes no swap; for
            // example, ab, abcd, a becomes abcd, ab, a.
            for(th = 0; th < ls.Count - 1; th++)
            {
                didSwap = false;
                for(uh = 0; uh < ls.Count - th - 1; uh++)
                {
                    if(((string)ls[uh]).Length < ((string)ls[uh + 1]).Length)
                    {
                        tmpStr = (string)ls[uh];
                        ls[uh] = ls[uh + 1];
                        ls[uh + 1] = tmpStr;
                        didSwap = true;
                    }
                }
                if(!didSwap)
                {
                    break;
                }
            }

            // Joins the entries as (abcd)|(ab)|(a); alternation tries them from left to right, so
            // at any position the longest entry wins.
            tmpStr = "";
            for(th = 0; th < ls.Count; th++)
            {
                if(tmpStr.Length > 0)
                {
                    tmpStr += "|";
                }
                tmpStr += "(" + (string)ls[th] + ")";
            }
            try
            {
                // Entries go into the pattern without escaping, so regex characters in them act as
                // syntax; a pattern that fails to compile yields null.
                regHilite = new Regex(tmpStr, RegexOptions.IgnoreCase);
            }
            catch
            {
                regHilite = null;
            }
        }

        //CountChars hopefully used only by get_terms
        private static int CountChars(string s, char c)
        {
            // Counts every occurrence of c; get_terms uses it to count the spaces in a phrase.
            int th;
            int iCount = 0;
            for(th = 0; th < s.Length; th++)
            {
                if(s[th] == c)
                {
                    iCount++;
                }
            }

            return iCount;
        }

        /// <summary>
        /// sets up PD.SearchTermCount to be this.PD.SearchTermCount + Search.Split(';').Length.
        /// Sets up PD.alSearchGroups to the proper set of hashtables
        /// </summary>
        private void parse_search_args(string Search)
        {
            // Groups are split on ';', fields on '&' and each field on '='; a field without '='
            // has no valsplit[1], throws, and the search returns SEARCH_ERROR_BAD_ARGS.
            string[] top_split;
            string[] split;
            string[] valsplit;
            string[] valsplit2;
            Hashtable dict;
            // Counts groups, so only the first group adds to SearchTermCount.
            int c = 0;
            this.PD.SearchTermCount = 0;

            // Decoding happens before splitting, so an encoded %3b, %26 or %3d in a value also
            // acts as a separator.
            Search = convert_encoded_chars(Search);
            // A trailing ';' gives an empty last group, whose single empty field then fails on the
            // missing '='.
            top_split = Regex.Split(Search, ";");
            this.PD.alSearchGroups = new ArrayList();

            foreach(string pt in top_split)
            {
                split = Regex.Split(pt, "&");
                dict = new Hashtable();
                this.PD.alSearchGroups.Add(dict);

                foreach(string val in split)
                {
                    valsplit = Regex.Split(val, @"=");
                    // The term count comes from splitting on '+' (a decoded "%2b") before spaces
                    // are collapsed. For example "socks+2" counts 2, "red socks" counts 1, and an
                    // empty value counts 0.
                    valsplit2 = Regex.Split(valsplit[1], @"\+");
                    valsplit[1] = Regex.Replace(valsplit[1], " +", " ");
                    // Regex.Split of an empty string returns one empty element, which is swapped
                    // for an empty array here.
                    if(valsplit2[0].Equals(""))
                    {
                        valsplit2 = new string[0];
                    }

                    if(valsplit[0] == "date")
                    {
                        valsplit[1] = valsplit[1].Replace("%2f", "/");
                    }

                    // A repeated field name keeps the last value given.
                    dict[valsplit[0]] = valsplit[1];

                    // Later groups fill their dictionaries but add nothing to the count.
                    if(c == 0)
                    {
                        this.PD.SearchTermCount = this.PD.SearchTermCount + valsplit2.Length;
                    }
                }
                c++;
            }

        }

        /// <summary>do this before anything else</summary>
        private string convert_encoded_chars(string Src)
        {
            //convert all the encoded-chars to real-chars, so they don't freak out later
            string newSearch = Src;

            // '+' is turned into a space before %2b is decoded, so a plain plus means a space
            // while an encoded one survives as '+'; swapping the two lines would turn every plus
            // into a space.
            newSearch = newSearch.Replace("+", " ");
            newSearch = newSearch.Replace("%21", "!");
            newSearch = newSearch.Replace("%22", "\"");
            newSearch = newSearch.Replace("%23", "#");
            newSearch = newSearch.Replace("%24", "$");
            newSearch = newSearch.Replace("%26", "&");
            newSearch = newSearch.Replace("%27", "'");
            // The surviving '+' is what get_terms reads as a weight marker, as in socks+2.
            newSearch = newSearch.Replace("%2b", "+");
            newSearch = newSearch.Replace("%2c", ",");
            newSearch = newSearch.Replace("%2f", "/");
            newSearch = newSearch.Replace("%3a", ":");
            newSearch = newSearch.Replace("%3b", ";");
            newSearch = newSearch.Replace("%3c", "<");
            newSearch = newSearch.Replace("%3d", "=");
            newSearch = newSearch.Replace("%3e", ">");
            newSearch = newSearch.Replace("%28", "(");
            newSearch = newSearch.Replace("%29", ")");
            newSearch = newSearch.Replace("%40", "@");
            newSearch = newSearch.Replace("%5b", "[");
            newSearch = newSearch.Replace("%5c", @"\");
            newSearch = newSearch.Replace("%5d", "]");
            newSearch = newSearch.Replace("%5e", "^");
            newSearch = newSearch.Replace("%60", "`");
            newSearch = newSearch.Replace("%7b", "{");
            newSearch = newSearch.Replace("%7c", "|");
            newSearch = newSearch.Replace("%7d", "}");
            newSearch = newSearch.Replace("%7e", "~");
            // %25 is decoded last so the '%' it produces is not decoded again; for example, %2523
            // ends as %23, not #. Only the codes listed here are handled, so %20 stays as text.
            newSearch = newSearch.Replace("%25", "%");

            // Runs of spaces left by decoding become one space.
            newSearch = Regex.Replace(newSearch, " +", " ");

            return (newSearch);
        }

        //split the search into its "terms"
        /// <summary>split the search into its "terms"</summary>
        public static ArrayList get_terms(string s, PersistentData pd)
        {
            // Turns one field value into terms, adding each term's weight to pd.hBoost and raising
            // pd.LargestPhrase for quoted phrases.
            string pid;
            ArrayList terms = new ArrayList();

            // Every hyphen, with any spaces around it, becomes one space, so e-mail becomes e mail
            // and a quoted red-socks becomes two words in the phrase.
            pid = Regex.Replace(s, " *- *", " ");
            //Why the single space? Because "my - phrase" needs to be replaced with
            // "my phrase", NOT "myphrase"
            pid = Regex.Replace(pid, "[\\t\\n\\r ]+", " ");

            // For red "blue sky" socks the split gives an empty piece, red, an empty piece, "blue
            // sky" and socks; the empty pieces are dropped by the length check below.
            string[] ls = regWordPhraseSplitter.Split(Regex.Replace(pid, "-", " - "));

            string sTm;
            float fw;
            string[] res;
            int th;

            foreach(string lss in ls)
            {
                // Blanks inside a piece become single spaces.
                sTm = Regex.Replace(lss, "[ \\t\\f\\r\\n]+", " ");

                fw = 1.0f;
                // A weight is read from text after '+': socks+2 gives the term socks with weight
                // 2.0, while socks+ keeps weight 1.0.
                if(sTm.IndexOf("+") >= 0)
                {
                    res = Regex.Split(sTm, @"\+");
                    // A piece with more than one plus, such as socks+2+3, is dropped entirely.
                    if(res.Length != 2)
                    {
                        continue;
                    }
                    sTm = res[0];

                    // Only the second part is tested for a number; without one the weight stays
                    // 1.0.
                    if(Regex.IsMatch(res[1], "[0-9]*\\.?[0-9]+"))
                    {
                        fw = Convert.ToSingle(res[1]);
                    }

                }

                // Trims the piece and removes spaces just inside quotes, so a spaced quoted phrase
                // keeps its words but loses the blanks next to its quotes.
                sTm = Regex.Replace(sTm, @"^ ", "");
                sTm = Regex.Replace(sTm, @" $", "");
                sTm = Regex.Replace(sTm, @"  +", " ");
                sTm = Regex.Replace(sTm, "\" +", "\"");
                sTm = Regex.Replace(sTm, " +\"", "\"");
                if(sTm.Length != 0)
                {
                    //Append phrase to the search string:
                    if(sTm[0] == '"')
                    {
                        // A quoted phrase with a colon after its first character becomes a field
                        // key: "title:red sox" becomes "{%title}red sox", and every colon in it is
                        // replaced.
                        if(sTm.IndexOf(":") > 0)
                        {
                            sTm = "\"{%" + sTm.Substring(1);
                            sTm = sTm.Replace(":", "}");
                        }

                        // Phrase length is spaces plus one, so "big red socks" counts 3, checked
                        // later against Constants.MAX_PHRASE.
                        th = CountChars(sTm, ' ') + 1;

                        if(th > pd.LargestPhrase)
                        {
                            pd.LargestPhrase = th;
                        }
                    }
                    else if(sTm.IndexOf(":") > 0)
                    {
                        // An unquoted field term is rewritten the same way: title:red becomes
                        // {%title}red; a colon at position 0 is left as it is.
                        sTm = "{%" + sTm;
                        sTm = sTm.Replace(":", "}");
                    }
                    else if(sTm[0] == '#')
                    {
                        // A leading '#' marks an item: #abc becomes {%_item}abc.
                        sTm = "{%_item}" + sTm.Substring(1);
                    }

                    if(sTm == "")
                    {
                        continue;
                    }
                    terms.Add(sTm);

                    // Hashtable.Add throws on a duplicate key, hence the check; the first weight
                    // given for a term is kept.
                    if(!pd.hBoost.Contains(sTm))
                    {
                        pd.hBoost.Add(sTm, fw);
                    }

                }
            }

            return terms;
        }

        private void add_hilite(string w)
        {
            // lsSearch gets the whole term, while lsHilite gets its single words so each can be
            // highlighted on its own.
            this.PD.lsSearch.Add(w);
            // Only a space after the first character splits the term; red socks adds red and
            // socks.
            if(w.IndexOf(' ') > 0)
            {
                foreach(string th in Regex.Split(w, " +"))
                {
                    this.PD.lsHilite.Add(th);
                }
            }
            else
            {
                this.PD.lsHilite.Add(w);
            }
        }
        #endregion

        #region DateTimeStuff
        private DateTime[] get_date_range(string spec, out bool bError)
        {
            // Returns start and end as dates at midnight, both inclusive; on error the pair stays
            // MaxValue then MinValue, an empty range.
            DateTime[] ret = new DateTime[2];
            string iss;
            int ic;
            DateTime t = DateTime.Now;
            t = t.Date;
            bError = false;
            // The separator comes from the current thread's culture and is put after a backslash
            // in the patterns, so a '.' or '/' separator matches literally.
            string DateSeparator = Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator;
            ret[0] = DateTime.MaxValue;
            ret[1] = DateTime.MinValue;

            try
            {
                // The caller has already lower-cased the text and collapsed its blanks, so exact
                // comparisons work here.
                if(spec == "today")
                {
                    ret[0] = t;
                    ret[1] = t;
                }
                else if(spec == "yesterday")
                {
                    ret[0] = t.AddDays(-1);
                    ret[1] = ret[0];
                }
                else if(Regex.IsMatch(
                    spec, "^[0-9]+ +days? +ago$"))
                {
                    // The number is the text before the first space: 3 days ago gives the single
                    // day three days back.
                    iss = Regex.Replace(spec, " .*", "");
                    ic = Convert.ToInt32(iss);
                    ret[0] = t.AddDays(-ic);
                    ret[1] = ret[0];
                }
                else if(Regex.IsMatch(
                    spec, "^last +[0-9]+ +days?$"))
                {
                    // last 7 days runs from seven days back through today, which is eight calendar
                    // days.
                    iss = Regex.Replace(spec, "^last +", "");
                    iss = Regex.Replace(iss, " .*", "");
                    ic = Convert.ToInt32(iss);
                    ret[0] = t.AddDays(-ic);
                    ret[1] = t;
                }
                else if(Regex.IsMatch(
                    spec, "^this +weeks?$"))
                {
                    //Sunday=0
                    ret[0] = t.AddDays(-(int)(t.DayOfWeek));
                    // Weeks run Sunday to Saturday: on a Wednesday (day 3) the range is three days
                    // back to three days ahead.
                    ret[1] = t.AddDays(6 - (int)(t.DayOfWeek));
                }
                else if(Regex.IsMatch(
                    spec, "last +weeks?$"))
                {
                    // The pattern is not anchored at the start, so any text ending in last week or
                    // last weeks takes this branch and gives the previous Sunday-to-Saturday week.
                    ret[0] = t.AddDays(-(int)(t.DayOfWeek) - 7);
                    ret[1] = t.AddDays(6 - (int)(t.DayOfWeek) - 7);
                }
                else if(Regex.IsMatch(
                    spec, "^[0-9]+ +weeks? +ago$"))
                {
                    iss = Regex.Replace(spec, " .*", "");
                    ic = Convert.ToInt32(iss);
                    // 2 weeks ago gives the whole Sunday-to-Saturday week two weeks before the
                    // current one.
                    ret[0] = t.AddDays(-(int)(t.DayOfWeek) - 7 * ic);
                    ret[1] = t.AddDays(6 - (int)(t.DayOfWeek) - 7 * ic);
                }
                else if(Regex.IsMatch(
                    spec, "^last +[0-9]+ +weeks?$"))
                {
                    iss = Regex.Replace(spec, "^last +", "");
                    iss = Regex.Replace(iss, " .*", "");
                    ic = Convert.ToInt32(iss);
                    // last 3 weeks starts on the Sunday two weeks before this week's Sunday and
                    // ends this Saturday, so the current week counts as one of the three.
                    ret[0] = t.AddDays(-(int)(t.DayOfWeek) - 7 * (ic - 1));
                    ret[1] = t.AddDays(6 - (int)(t.DayOfWeek));
                }
                else if(Regex.IsMatch(
                    spec, "^this +months?$"))
                {
                    // From day 1 of the current month to its last day, using DaysInMonth for the
                    // length.
                    ret[0] = t.AddDays(-t.Day + 1);
                    ret[1] = ret[0].AddDays(DateTime.DaysInMonth(ret[0].Year, ret[0].Month) - 1);
                }
                else if(Regex.IsMatch(
                    spec, "last +months?$"))
                {
                    // Steps back one month from the first of this month, then adds that month's
                    // own length.
                    ret[0] = t.AddDays(-t.Day + 1).AddMonths(-1);
                    ret[1] = ret[0].AddDays(DateTime.DaysInMonth(ret[0].Year, ret[0].Month) - 1);
                }
                else if(Regex.IsMatch(
                    spec, "^[0-9]+ +months? +ago$"))
                {
                    iss = Regex.Replace(spec, " .*", "");
                    ic = Convert.ToInt32(iss);
                    // N months ago is the whole calendar month N months before this one.
                    ret[0] = t.AddDays(-t.Day + 1).AddMonths(-ic);
                    ret[1] = ret[0].AddDays(DateTime.DaysInMonth(ret[0].Year, ret[0].Month) - 1);
                }
                else if(Regex.IsMatch(
                    spec, "^last +[0-9]+ +months?$"))
                {
                    iss = Regex.Replace(spec, "^last +", "");
                    iss = Regex.Replace(iss, " .*", "");
                    ic = Convert.ToInt32(iss);
                    // last 3 months runs from the first of the month two months back to the end of
                    // the current month.
                    ret[0] = t.AddDays(-t.Day + 1).AddMonths(-ic + 1);
                    ret[1] = t.AddDays(-t.Day + 1);
                    ret[1] = ret[1].AddDays(DateTime.DaysInMonth(ret[1].Year, ret[1].Month) - 1);
                }
                else if(Regex.IsMatch(
                    spec, "^before +[0-9]+\\" + DateSeparator + "[0-9]+(\\" + DateSeparator + "[0-9]+)?$"))
                {
                    // before gives everything up to the day before the parsed date; DateTime.Parse
                    // reads it with the current culture.
                    spec = Regex.Replace(spec, "^before +", "");
                    ret[0] = DateTime.MinValue;
                    ret[1] = DateTime.Parse(spec);
                    ret[1] = ret[1].AddDays(-1);
                }
                else if(Regex.IsMatch(
                    spec, "^after +[0-9]+\\" + DateSeparator + "[0-9]+(\\" + DateSeparator + "[0-9]+)?$"))
                {
                    // after gives the day after the parsed date through today.
                    spec = Regex.Replace(spec, "^after +", "");
                    ret[0] = DateTime.Parse(spec);
                    ret[0] = ret[0].AddDays(1);
                    ret[1] = DateTime.Today;
                }
                else if(Regex.IsMatch(
                    spec, "^[0-9]+\\" + DateSeparator + "[0-9]+(\\" + DateSeparator + "[0-9]+)?$"))
                {
                    // A bare date gives that single day; a two-part form is left to DateTime.Parse
                    // to complete.
                    ret[0] = DateTime.Parse(spec);
                    ret[1] = ret[0];
                }
                else if(Regex.IsMatch(
                    spec,
                    "^[0-9]+\\" + DateSeparator + "[0-9]+(\\" + DateSeparator + "[0-9]+)? *to *[0-9]+\\" + DateSeparator + "[0-9]+(\\" + DateSeparator + "[0-9]+)?$", RegexOptions.IgnoreCase))
                {
                    // Splits on to after the text was lower-cased, and strips the spaces from both
                    // dates; the order of the two dates is not checked.
                    string[] spl = new String[2];
                    spl = Regex.Split(spec, "to");
                    spl[0] = spl[0].Replace(" ", "");
                    spl[1] = spl[1].Replace(" ", "");
                    ret[0] = DateTime.Parse(spl[0]);
                    ret[1] = DateTime.Parse(spl[1]);
                }
                else
                {
                    // Text matching none of the forms is an error, which the caller turns into
                    // SEARCH_ERROR_DATE_FORMAT or the help code.
                    bError = true;
                }
            }

            catch
            {
                // Parse failures and overflows also end here; for example, 99999999999 days ago
                // overflows Convert.ToInt32 and is reported as an error.
                bError = true;
            }

            return ret;
        }
        #endregion
    }
}
