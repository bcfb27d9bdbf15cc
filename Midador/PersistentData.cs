/*
 * Holds search state between calls as public fields with no logic of its own. SearchResult reads
 * the search and highlight term lists here. It also stores, keyed by file number as a string, the
 * offset and length of each file's last extract.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Evbedex;

namespace Midador{
	public class PersistentData
	{
		public IndexRecord[] arIndexRecords;
		public bool bContentSearched;
		public bool bFilenameSearched;
		public bool haveDates;
		public Hashtable hBoost;
		public Hashtable hIndexRecords;
		public int LargestPhrase;
		public ArrayList lsLastHilite;
		public Hashtable hLastExtractOffsets;
		public Hashtable hLastExtractLengths;
		public ArrayList lsDateFilenums;
		public ArrayList lsSearch;
		public ArrayList lsHilite;
		public ArrayList lsFnHilite;
		public ArrayList lsPnHilite;
		public ArrayList alSearchGroups;
		public DateTime[] Dates;
		public ArrayList lsLastSearch;
		public string sLastQuery;
		public Regex regFnHilite;
		public Regex regPnHilite;
		public int SearchTermCount;

		/// <summary>
		/// Leaves every field null or zero, so the tables and lists must be assigned before
		/// SearchResult uses them.
		/// </summary>
		public PersistentData()
		{
		}
	}
}
