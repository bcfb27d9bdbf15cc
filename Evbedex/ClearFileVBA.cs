/*
 * Backs a VirtualByteArray with page storage appended to a ClearFileBlock, starting at the first
 * page boundary past the file's existing content. Byte reads and writes go to the
 * VirtualByteArray. When it reports a page to evict or one to load, the indexer writes or reads
 * that page through the ClearFileBlock at VbaBase plus the page's address. Close writes every page
 * still in memory to the file and detaches from it, so the instance cannot be used afterwards.
 */
namespace Evbedex
{
	using System;
	using System.Data;
	using System.Security.Cryptography;
	using Evbedex.Virtual;
	using Evbedex.GUI;
	using static Evbedex.MsbClearUtil;

	// class for virtual byte array

	public class ClearFileVBA {

	private ClearFileBlock Cfb;
	private Virtual.VirtualByteArray vba;
	private long vbaBase;	
	private int maxPages;

	public ClearFileVBA( ClearFileBlock cfb, int megabytes ) {
	Cfb = cfb;
	// Sparse access stays on while the byte array is in use and is turned off again in Close.
	Cfb.AllowSparse = true;
	vbaBase = cfb.Length;
	// The base is rounded up to a page boundary: if pages held 4096 bytes, a 5000-byte file would
	// give a base of 8192.
	if ( ( vbaBase & PAGE_OFFSET_MASK ) != 0 ) {
		vbaBase += PAGE_SIZE - ( vbaBase & PAGE_OFFSET_MASK );
	    }


	// megabytes * 1048576 is computed in int, so megabytes must stay below 2048.
	maxPages = megabytes * 1024 * 1024 / PAGE_SIZE;

	vba = new Virtual.VirtualByteArray( maxPages );

		
	}

// The initial file section is regular. We add the VBA section to the end of the file. It's base address is just after the
// End of the real file section.
// This byte array does not by itself find the nodes within the vba, it has to be resolved using something like a BTree using the
// BytePage.addr() method to determine the real location.

	public long VbaBase { 
		get {
			return vbaBase;
			}
		}

	public long Length {
		get {
			return ( vba.Length );
		    }
	    }

	public void Close( FHStatusBarUpdateEventHandler usb ) {
		long page_number;
		long tot_count, batch_count;
		int batch_num;

		FHStatusBarInfo Sb = new FHStatusBarInfo();

		page_number = vba.AllocatedPages;

		// Progress moves one step each time more than tot_count pages have been written since the
		// last step, giving at most about 100 steps before the final report.
		tot_count = page_number / 100;
		batch_count = 0;
		batch_num = 0;

		if ( usb != null ) {
			Sb.Mode = FHStatusBarMode.Progress;
			Sb.ProgressMessage = "Writing lookup table to disk";
			Sb.BatchTotal = 100;
			Sb.BatchProgress = batch_num;
			usb( this, Sb );
			}

		// Each page is removed from the array as it is written to VbaBase plus its address.
		BytePage page = vba.StripFirstPage();
		while ( page != null ) {
			Cfb.Position = VbaBase + page.Addr;
			Cfb.Write( page.Page, 0, page.Page.Length );
			page = vba.StripNextPage();
			batch_count += 1;
			if ( batch_count > tot_count ) {
				batch_count = 0;
				batch_num += 1;
				if ( usb != null ) {
					Sb.BatchProgress = batch_num;
					usb( this, Sb );
					}
			    }
		    }		

		batch_num = 100;
		if ( usb != null ) {
			Sb.BatchProgress = batch_num;
			usb( this, Sb );
			}


		// The ClearFileBlock itself stays open; only the reference is dropped.
		Cfb.AllowSparse = false;
		Cfb = null;
		}

	public byte this[ long i ] {
		get {
			int ret;
			long pag;
			BytePage page1;
			BytePage page2;

//			get and flush if required
			ret = vba.GetByte( i, out page1, out page2 );

			// An evicted page is written back before any page is loaded, and Flush pushes it to
			// disk.
			if ( page2 != null ) {
//				flush
				Cfb.Position = VbaBase + page2.Addr;
				Cfb.Write( page2.Page, 0, page2.Page.Length );
				Cfb.Flush();
			    }
			
			// A page to load is read from the start of i's page, then GetByte runs again to read
			// from it.
			if ( page1 != null ) {
//				fill
				pag = i & PAGE_MASK;
				Cfb.Position = VbaBase + pag;
				Cfb.Read( page1.Page, 0, page1.Page.Length );
				ret = vba.GetByte( i, out page1, out page2 );		// get from refilled page
			    }
	        
			return (byte)ret;
			}

		set {
			long pag;
			BytePage page1;
			BytePage page2;
			
//			set wanted byte, getting a page to fill and a page to flush if required

			vba.SetByte( i, value, out page1, out page2 );

			if ( page2 != null ) {
//				flush if need
				Cfb.Position = VbaBase + page2.Addr;
				Cfb.Write( page2.Page, 0, page2.Page.Length );
				Cfb.Flush();
			    }
	        
			if ( page1 != null ) {
//				fill if we bothered to get one
				pag = i & PAGE_MASK;
				Cfb.Position = VbaBase + pag;
				Cfb.Read( page1.Page, 0, page1.Page.Length );
				// The set is repeated after the load, because reading the page from disk would
				// overwrite a value placed in it earlier.
				vba.SetByte( i, value, out page1, out page2 );		// set in the refilled page
			    }


			}
		}
 	}
	}
