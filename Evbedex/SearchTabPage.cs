/*
 * Keeps one search tab's view state as plain properties: mode flag, last query, view type,
 * extract-pane height and text options, history, column layout and sort settings. EditText renames
 * the tab through a modal TinyEdit dialog. Only the column arrays are copied in and out; every
 * other property hands back the stored value itself.
 */
using System;
using System.Drawing.Imaging;
using System.Xml.Serialization;


using System.Windows.Forms;
using Evbedex;
using Evbedex.GUI;


using Outlook =   Microsoft.Office.Interop.Outlook;
using MSOutCal =  Microsoft.Office.Interop.Outlook;
using MSOutA =    Microsoft.Office.Interop.Outlook;
using MSOutN =    Microsoft.Office.Interop.Outlook;


using Redemption;
namespace Evbedex
{
	//**********************************************
	public class SearchTabPage: TabPage{

		private bool advancedMode = false;
		private string lastQuery = "";
		private ViewType viewType=0;
		private int extractHeight = 0;
		private History history = null;
		/// <summary>
		/// Both column arrays are fixed at eight entries, and their setters copy into them rather
		/// than replacing them.
		/// </summary>
		private int[] columnOrder = new int[8];
		private int[] columnWidths = new int[8];
		private int sortColumn = 0;
		private SortOrder sort = 0;
		private bool fixedFontExtract = false;
		private bool preserveNewlinesExtract = false;

		//****************************
		public SearchTabPage(){
		}

		public bool AdvancedMode
		{
		   get { return advancedMode; }
		   set { advancedMode = value; }
		}

		public string LastQuery
		   {
			 get { return lastQuery; }
			 set { lastQuery = value; }
		   }

		public ViewType ViewType
		   {
			 get { return viewType; }
			 set { viewType = value; }
		   }
		public int ExtractHeight
		   {
			 get { return extractHeight; }
			 set { extractHeight = value; }
		   }

		public History History
		   {
			 get { return history; }
			 set { history = value; }
		   }

		public int[] ColumnOrder
      {
         get
         {
            // Returns a copy, so editing the returned array leaves the stored layout unchanged.
            int[] ret = new int[columnOrder.Length];
            columnOrder.CopyTo(ret,0);
            return ret;

         } 
         // Copies into the existing eight slots: a longer array throws, and a shorter one
         // overwrites only the leading slots and leaves the rest as they were.
         set { value.CopyTo(columnOrder,0); }
      }  
		public int[] ColumnWidths
      {
         get
         {
            int[] ret = new int[columnWidths.Length];
            columnWidths.CopyTo(ret,0);
            return ret;
         } 
         set { value.CopyTo(columnWidths,0); }
      }  
		public int SortColumn
		{
			get { return sortColumn; }
			set { sortColumn  = value; }
		}

		public SortOrder Sort
		{
			get { return sort; }
			set { sort = value; }
		}
		public bool FixedFontExtract
		{
			get { return fixedFontExtract; }
			set { fixedFontExtract = value; }
		}

		public bool PreserveNewlinesExtract
	   {
			 get { return preserveNewlinesExtract; }
			 set { preserveNewlinesExtract = value; }
		   }


		//**************************************************
		public void EditText() {

			TinyEdit teForm = new TinyEdit();

	        teForm.label1.Text = "type a name and press enter:" ;

		    // Prefills the box with the current tab title and selects it, so typing replaces it.
		    teForm.textBox1.Text = this.Text ;
	        teForm.textBox1.SelectAll();
			teForm.ShowDialog();

		    // The text is read back however the dialog was closed. A blank or whitespace-only
		    // entry keeps the old title, and "  Inbox " becomes "Inbox".
		    if (teForm.textBox1.Text.Trim().Length > 0 ){
 
				this.Text = teForm.textBox1.Text.Trim();
			}
		}// end edit text
	}//end class

	

}
