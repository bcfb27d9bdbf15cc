/*
 * Keeps an index in memory, where a hash table maps each string to an IndexRecordP holding the
 * first and last slots of that string's records in a fixed pool of IndexRecordB entries. Those
 * entries are chained through their next field in the order they were added. A second table counts
 * words per file number. Add does no bounds check of its own; Full reports when the table or the
 * pool nears its limit, and Clear resets both for reuse.
 */
using System;
using System.Collections;

namespace Evbedex
{
	/// <summary>
	/// Index Record
	/// Simple struct to hold an index record in RAM
	/// </summary>
	public class IndexRecord : IDisposable, IComparable
	{
		public int		filenum;
		public float		score;
		public int		offset;
		public bool		server;

		/// <summary>
		/// The int score is widened to float on storage.
		/// </summary>
		public IndexRecord(int f, int s, int o)
		{
			filenum = f;
			score = s;
			offset= o;
			server = false;
		}
		public IndexRecord(int f, int s, int o, bool r)
		{
			filenum = f;
			score = s;
			offset= o;
			server = r;
		}
		public IndexRecord(IndexRecord r)
		{
			filenum = r.filenum;
			score = r.score;
			offset= r.offset;
			server = r.server;
		}

		/// <summary>
		/// Orders records by score alone; the cast throws if o is not an IndexRecord.
		/// </summary>
		public int CompareTo(object o)
		{
			return this.score.CompareTo(((IndexRecord) o).score);
		}

		protected virtual void Dispose(bool d) 
		{
			if(d)
			{
				
			}
		}

		public void Dispose()
		{
			Dispose(true); 
		}

	}

	/// <summary>
	/// Index Record B
	/// Can chain to the next record in search
	/// </summary>
	public class IndexRecordB : IDisposable, IComparable
	{
		/// <summary>
		/// A value of -1 ends the chain, which Next reports as null.
		/// </summary>
		public int		next;	// by record number, not pointer
		public int		file;
		public float		score;
		public int		offset;
		public int		force;

		public IndexRecordB(int f, int s, int o, int b)
		{
			next = -1;
			file = f;
			score = s;
			offset= o;
			force = b;
		}
		public IndexRecordB(int f, int s, int o, bool b)
		{
			next = -1;
			file = f;
			score = s;
			offset= o;
			// The bool flag is stored as 1 or 0.
			force = (b) ? 1: 0;
		}
		protected virtual void Dispose(bool d) 
		{
			if(d)
			{
				
			}
		}

		public void Dispose()
		{
			Dispose(true); 
		}

		/// <summary>
		/// Orders records by file number only.
		/// </summary>
		public int CompareTo(object o)
		{
			return this.file.CompareTo(((IndexRecordB) o).file);
		}
	}

	/// <summary>
	/// IndexRecordP
	/// Adds first, last, and count pointers for an in-memory B index
	/// </summary>
	public class IndexRecordP : IDisposable
	{
		/// <summary>
		/// Pool slots of the chain's first and last records, plus the number of records added to
		/// it.
		/// </summary>
		public int	first;
		public int	last;
		public int	rcount;

		public IndexRecordP(int i)
		{
			first = i;
			last = i;
			rcount = 0;
		}
		protected virtual void Dispose(bool d) 
		{
			if(d)
			{
				
			}
		}

		public void Dispose()
		{
			Dispose(true); 
		}

	}

	/// <summary>
	/// Index Builder
	/// Implements an in-memory index
	/// </summary>
	public class IndexBuilder
	{
		private Hashtable	ht;		// hash table
		private Hashtable	wc;		// word count hash
		private IndexRecordB[] ib;		// record pool
		private int				icPtr;	// record pool pointer


		public IndexBuilder()
		{
			ht = new Hashtable();
			wc = new Hashtable();
			ib = new IndexRecordB[Constants.MAX_IDX_RECORDS];
			// A value of -1 means the pool is empty; Add increments before writing, so the first
			// record lands at slot 0.
			icPtr = -1;
		}
		public void Clear()
		{
			// Pool slots are not nulled, because resetting icPtr lets Add overwrite them from slot
			// 0.
			ht.Clear();
			wc.Clear();
			icPtr = -1;
		}
		public int EntryCount
		{
			get { return this.ht.Count; }
		}
		public ICollection Keys
		{
			get { return this.ht.Keys; }
		}
		/// <summary>
		/// True once the table holds MAX_IDX_HASH_SIZE strings, or once icPtr is within five of the
		/// pool size; for example, with a pool of 1000, icPtr 995 counts as full.
		/// </summary>
		public bool Full
		{
			get 
			{
				bool pass1 = false;
				bool pass2 = false;

				if(ht.Count >= Constants.MAX_IDX_HASH_SIZE)
					pass1 = true;
				if(icPtr  >= (Constants.MAX_IDX_RECORDS - 5))
					pass2 = true;

				if(pass1 == true)
					return true;
				return pass2;	
			}
		}
		public bool Contains(string s, int filenum)
		{
			if(this.ht.Contains(s) == true)
			{
				IndexRecordP i = (IndexRecordP)ht[s];
				// Only the most recent record for the string is checked, not the whole chain.
				IndexRecordB ib1 = ib[i.last];
				return (ib1.file == filenum);
			}
			else
				return false;
		}
		public void Add(string s, IndexRecordB r, bool incwc)
		{
			IndexRecordP i;
			// For a known string, the record takes the next pool slot and is linked from the old
			// last record, so the chain keeps insertion order; for a new string, it starts a chain
			// at that slot.
			if(this.ht.Contains(s) == true)
			{
				i = (IndexRecordP)ht[s];
				IndexRecordB ib1 = ib[i.last];
				icPtr++;
				ib[icPtr] = r;
				i.last = icPtr;
				ib1.next = icPtr;
			}
			else
			{
				icPtr++;
				ib[icPtr] = r;
				i = new IndexRecordP(icPtr);
				this.ht.Add(s, i);
			}
			i.rcount++;
			// With incwc set, the word count for the record's file goes up by one.
			if(incwc == true)
			{
				if(wc.Contains(r.file))
				{
					wc[r.file] = ((int) wc[r.file]) + 1;
				}
				else
				{
					wc[r.file] = 1;
				}
			}

		}

		/// <summary>
		/// LookupFirst
		/// Returns the first IndexRecordB for the indexed string
		/// </summary>
		/// <param name="s">The desired string, such as "dog" or "cat"</param>
		/// <returns>IndexRecordB if hit, null for miss</returns>
		public IndexRecordB LookupFirst(string s)
		{
			if(this.ht.Contains(s) == true)
			{
				IndexRecordP i = (IndexRecordP)ht[s];
				return ib[i.first];
			}
			else
				return null;
		}

		/// <summary>
		/// LookupLast
		/// returns the most recent IndexRecordB for the indexed string
		/// </summary>
		/// <param name="s">The desired string, such as "dog" or "cat"</param>
		public IndexRecordB LookupLast(string s, int filenum, bool incwc)
		{
			if(this.ht.Contains(s) == true)
			{
				IndexRecordP i = (IndexRecordP) ht[s];
				IndexRecordB ib1 = ib[i.last];
				// Unlike Add, this bumps the count for the filenum argument, and only when the
				// string is already indexed.
				if(incwc == true)
				{
					if(wc.Contains(filenum))
					{
						wc[filenum] = ((int) wc[filenum]) + 1;
					}
					else
					{
						wc[filenum] = 1;
					}
				}

				return ib1;
			}
			else
				return null;
		}

		public int RecordCount(string s)
		{
			if(this.ht.Contains(s) == true)
			{
				IndexRecordP i = (IndexRecordP)ht[s];
				return i.rcount;
			}
			else
				return 0;
		}

		public int WordCount(int filenum)
		{
			if(wc.Contains(filenum) == true)
			{
				return (int)wc[filenum];
			}
			else
				return 0;
		}
		
		public IndexRecordB Last(string s)
		{
			if(this.ht.Contains(s) == true)
			{
				IndexRecordP i = (IndexRecordP)ht[s];
				return ib[i.last];
			}
			else
				return null;
		}

		public IndexRecordB Next(IndexRecordB r)
		{
			// given, returns the next IndexRecord
			if(r.next >= 0)
			{
				return ib[r.next];
			}
			else
				return null;
			
		}

	}
}
