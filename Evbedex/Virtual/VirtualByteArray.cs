using System;
using System.Collections;


namespace Evbedex.Virtual
{


	//************************************
	/// <summary>
	/// VirtualByteArray -- better than array because
	///   it can automatically grow in size to the required size. This
	///   is a dependant type: it implements its own storage scheme
	///   which is virtual to the way data is stored in physical
	///   memory. This class implements its own virtual storage scheme for bytes.
	/// 
	/// This is not a physical database -- it does NOT save its results or stays open. 
	/// It is a lower level feeder for physical databases.
	/// 
	///    <p>
	///    For more info on the underlying storage scheme, see
	///    the <code>Constants</code> Class
	///    </p> 
	/// </summary>
	public class VirtualByteArray 
	{
		/// <summary>
		/// Each table level adds 10 address bits above the 11 page bits. One level covers 2048 *
		/// 1024 = 2,097,152 bytes, and two levels cover 2^31.
		/// </summary>
		private int Levels;  // how many table levels we have
		private long TotalSize;// how much virtual storage we can access right now
		private long Size;
		private int allocatedPages;// how many pages we have.
		private int maxPages;
		private System.Random rand;
		private System.Collections.ArrayList  pageList;// allocated pages, candidates for random discarding
		private int currentGetPage; // when stripping pages 1 by 1
		private  BytePageTable TopPageTable;
		
		//********************************
		public VirtualByteArray()
		{
			Levels = 1;
			TotalSize = Constants.PageSize * Constants.PageTableSize;
			TopPageTable =   new BytePageTable();
			allocatedPages = 0;
			pageList = new ArrayList();
			// A limit of -1 (or any value of 0 or less) means no limit. Pages are then never added
			// to pageList, so the strip methods return null.
			maxPages = -1;
			rand = new Random();
			currentGetPage = 0;
		}
		//**************************
		/// <summary>
		/// Limit the number of pages held in memory.
		/// Forget old pages at random
		/// </summary>
		/// <param name="maxpages">The maximum number of pages we can hold at physical memory level</param>
		public VirtualByteArray(int maxpages)
		{
			Levels = 1;
			TotalSize = Constants.PageSize * Constants.PageTableSize;
			TopPageTable = new BytePageTable();
			allocatedPages = 0;
			pageList = new ArrayList();
			maxPages = maxpages;
			rand = new Random();
			currentGetPage = 0;

		}
		
		//*************************
		 
		//************************************************
		public byte this[int i]
		{
			// Reading an index that has no page yet creates a zero-filled page, and with a page
			// limit this can evict another page. Reads never change Length.
			get
			{
				BytePage newbuff;
				BytePage oldbuff;

				BytePage curpage = get_page(i, out newbuff, out oldbuff);

				// The low 11 bits pick the byte within the page. For example, i = 5000 is in page
				// 5000 >> 11 = 2 at offset 5000 & 2047 = 904.
				return curpage[i & Constants.PageMask];
				
			}
			set
			{
				BytePage newbuff;
				BytePage oldbuff;

				BytePage curpage = get_page(i, out newbuff,out oldbuff);

				curpage[i&Constants.PageMask] = value;

				// Size is the highest index written plus one.
				if(i>=Size)
				{
					Size = i+1;
				}
			}
		}
		/// <summary>
		/// newbuff is the page just created for this index and oldbuff is the page evicted to make
		/// room; each is null when that did not happen.
		/// </summary>
		public byte GetByte(long i, out BytePage newbuff, out BytePage oldbuff)
		{			
			BytePage curpage = get_page(i,out newbuff,out oldbuff);
			return curpage[i & Constants.PageMask];			
		}
		public void SetByte(long i, byte b, out BytePage newbuff, out BytePage oldbuff)
		{
			BytePage curpage = get_page(i, out newbuff,out oldbuff);

			curpage[i&Constants.PageMask] = b;

			if(i >= Size)
			{
				Size = i + 1;
			}
		}

		//*************************************		
		public long PageSize
		{
			get
			{
				return Constants.PageSize;
			}
        }
		public long Length
		{
			get
			{
				return this.Size;
			}
		}

		//*************************************
		public int AllocatedPages
		{
			get
			{
				return this.allocatedPages;
			}
		}
		//****************************************
		private void DeletePage(BytePage target)
		{
			int i;
			BytePageTable curtable;

			long addr = target.Addr;
			curtable = this.TopPageTable;

			long curpage;
		
			for(i=Levels;i>1;i--)
			{
				// At level 2 this is (addr >> 21) & 1023, the next 10 bits above those consumed by
				// lower levels.
				curpage = (addr >> ((Constants.PageTableBits * (i - 1)) + Constants.PageBits))
					&(Constants.PageTableMask);
				curtable = (BytePageTable)curtable[curpage];
			}
			curpage = ((addr >> Constants.PageBits & Constants.PageTableMask));

			curtable[curpage] = null;
		}
		//*********************************************		
		private BytePage get_page(long index, out BytePage newpage, out BytePage oldpage) 
		{
			BytePageTable curtable;
	
			// Grow levels before the walk so the index fits. Index 3,000,000 exceeds 2,097,152, so
			// one level is added.
			while(index >= TotalSize) 
			{
				AddTableLevel();
			}
			int i;
			long curpageindex;
			
			curtable = this.TopPageTable;

			for (i = this.Levels; i > 1; i--) 
			{ 
				curpageindex = (index >> ((Constants.PageTableBits * (i - 1)) + Constants.PageBits)) 
					& (Constants.PageTableMask);

				if (curtable[curpageindex] == null) 
				{			
					curtable[curpageindex] = new BytePageTable();
				}
				curtable = (BytePageTable)curtable[curpageindex];
			}

			oldpage = null;
			newpage = null;

			curpageindex = (index >> Constants.PageBits) & (Constants.PageTableMask);
			if (curtable[curpageindex] == null) 
			{
				// The page base is the index rounded down to a multiple of 2048, e.g. 5000 becomes
				// 4096.
				newpage = new BytePage(index & ~Constants.PageMask); // round/truncate
				curtable[curpageindex] = newpage;
                if (maxPages>0)
				{
					// Once the limit is reached, one tracked page is removed before the new one is
					// counted, so allocatedPages stays at maxPages. Data in the removed page is
					// lost, and later reads of it give zeros.
					if (allocatedPages >= maxPages) 
					{
						int killpage = rand.Next(allocatedPages-1);
						oldpage = (BytePage)this.pageList[killpage];
						pageList.RemoveAt(killpage);
						DeletePage(oldpage);
						allocatedPages--;
					}
						
					pageList.Add(newpage);
					allocatedPages++;
				}
			}

			return (BytePage)curtable[curpageindex];
		}
		//***********************************************************
		private void AddTableLevel() 
		{
			BytePageTable curtable = TopPageTable;

			// The old top becomes slot 0 of the new top. Every existing address is below the old
			// TotalSize, so its upper bits are 0 and its path is unchanged.
			TopPageTable = new BytePageTable();
			TopPageTable[0] = curtable;
			
			TotalSize *= Constants.PageTableSize; // 2^(10)

			Levels++;
		}

//*********************************************************
		
		/// IS USED FOR BATCH OF NEXT PAGES
		/// (NOTE THIS CANNOT BE USED IF CALLS TO BY INDEX
		/// ARE BEING MADE AT THE SAME TIME
		public BytePage StripFirstPage()
		{
			// Starts at -1 so the increment in StripNextPage reads list entry 0 first.
			this.currentGetPage = -1;
			return StripNextPage();
		}
		public BytePage StripNextPage()
		{
			this.currentGetPage++;
			if(pageList.Count > this.currentGetPage)
			{
				BytePage ret = (BytePage)pageList[this.currentGetPage];
				// The page is unlinked from its table and taken out of the list and the count, so the
				// next access to that range creates a fresh zero page and a later eviction finds only
				// pages still held.
				DeletePage(ret);
				this.pageList.RemoveAt(currentGetPage--);
				allocatedPages--;
				return ret;
			}
			else
				return null;
		}

	}//end class
	//************************************************
	/// <summary>
	/// Internal
	/// </summary>
	class BytePageTable
	{
		private object[] PageTable;
		//**********************************
		public BytePageTable() 
		{
			PageTable = new object[Constants.PageTableSize];
		}
		public object this[long i]
		{
			get
			{
				return this.PageTable[i];
			}
			set
			{
				this.PageTable[i] = value;
			}
		}

	
	}// end class
	
	//****************************************
	/// <summary>
	/// Internal
	/// </summary>
	public class BytePage 
	{
		
		public byte [] Page;
		public long Addr;
		
		public BytePage(long addr) 
		{
			// Masked again, so any index inside the page yields the same base.
			Addr = addr & ~Constants.PageMask;
			Page=new byte [Constants.PageSize];
		}
		public byte this[long i]
		{
			get
			{
				return Page[i];
			}
			set
			{
				Page[i]= value;
			}
		}
	} // end class
	}
