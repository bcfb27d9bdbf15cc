using System;
using System.Text.RegularExpressions;
using System.IO;

using System.Windows.Forms;
using Evbedex.GUI;


namespace Evbedex
{
	/// <summary>
	/// Reads and writes the settings of the search tabs.
	/// </summary>
	public class FHTabSettings
	{
		private string file;											// where the settings are saved/read to/from
		/// <summary>
		/// Null until ReadTabSettings; setters return early without it, while getters and
		/// WriteTabSettings throw.
		/// </summary>
		private DraggableTabControl tabc;

		/// <summary>
		/// initialize with defaults
		/// </summary>
		public FHTabSettings(string File)
		{		
			file = File;
		}
		
		/// <summary>
		/// returns the current tabs view type
		/// </summary>
		public ViewType GetTabView(){
			// SelectedIndex is -1 when there are no tabs, so this indexer throws then.
			SearchTabPage tab = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return tab.ViewType;
		}

		/// <summary>
		/// sets the current tab view type
		/// </summary>
		public void SetTabView(ViewType view){
			if(tabc == null)
				return;
			SearchTabPage tab = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			tab.ViewType = view;
			WriteTabSettings();
		}

		/// <summary>
		/// returns advanced value for tab
		/// </summary>
		public bool GetTabAdvanced(){
			SearchTabPage tab = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return tab.AdvancedMode;
		}

		/// <summary>
		/// sets advanced value for tab
		/// </summary>
		public void SetTabAdvanced(bool advanced){
			if(tabc == null)
				return;
			SearchTabPage tab = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			tab.AdvancedMode = advanced;
			WriteTabSettings();
		}

		/// <summary>
		/// returns extract height for tab
		/// </summary>
		public int GetTabExtractHeight(int tab){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			return t.ExtractHeight;
		}

		/// <summary>
		/// sets extract height for tab
		/// </summary>
		public void SetTabExtractHeight(int tab, int height){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			t.ExtractHeight = height;
			WriteTabSettings();
		}

		/// <summary>
		/// returns column order array for tab
		/// </summary>
		public int[] GetTabColumnOrder(int tab){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			return t.ColumnOrder;
		}

		/// <summary>
		/// sets column order array for tab
		/// </summary>
		public void SetTabColumnOrder(int tab, int[] order){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			t.ColumnOrder = order;
			WriteTabSettings();
		}

		/// <summary>
		/// sets column order array for this tab
		/// </summary>
		public void SetTabColumnOrder(int[] order){
			SetTabColumnOrder(tabc.SelectedIndex,order);
		}

		/// <summary>
		/// returns sort column for tab
		/// </summary>
		public int GetTabSortColumn(int tab){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			return t.SortColumn;
		}

		/// <summary>
		/// sets sort column for tab
		/// </summary>
		public void SetTabSortColumn(int tab, int col){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			t.SortColumn = col;
			WriteTabSettings();
		}

		/// <summary>
		/// returns sort direction for tab
		/// </summary>
		public SortOrder GetTabSort(int tab){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			return t.Sort;
		}

		/// <summary>
		/// sets sort direction for tab
		/// </summary>
		public void SetTabSort(SortOrder sort){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			t.Sort = sort;
			WriteTabSettings();
		}

		/// <summary>
		/// returns column widths array for tab
		/// </summary>
		public int[] GetTabColumnWidths(int tab){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			return t.ColumnWidths;
		}

		/// <summary>
		/// sets column widths array for tab
		/// </summary>
		public void SetTabColumnWidths(int tab, int[] widths){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tab];
			t.ColumnWidths = widths;
			WriteTabSettings();
		}

		/// <summary>
		/// sets column widths array for this tab
		/// </summary>
		public void SetTabColumnWidths(int[] widths){
			SetTabColumnWidths(tabc.SelectedIndex, widths);
		}

		/// <summary>
		/// returns history for tab
		/// </summary>
		public History GetTabHistory(){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return t.History;
		}

		/// <summary>
		/// sets history for tab
		/// </summary>
		public void SetTabHistory(History h){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			// History is not in the file, so it is not written out.
			t.History = h;
		}

		/// <summary>
		/// gets last query executed in a tab
		/// </summary>
		public string GetLastQuery(){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return t.LastQuery;
		}

		/// <summary>
		/// sets, and writes out settings, the last query executed in this tab
		/// </summary>
		/// <param name="q"></param>
		public void SetLastQuery(string q){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			// The leading "search-N-N?" prefix is stripped and an "FHSQ:" marker added, e.g.
			// "search-3-7?a=b" becomes "FHSQ:a=b".
			t.LastQuery = "FHSQ:"+Regex.Replace(q,"^search-[0-9]+-[0-9]+\\?","");
			WriteTabSettings();
		}

		/// <summary>
		/// gets if extract uses fixed font
		/// </summary>
		public bool GetFixedFontExtract(){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return t.FixedFontExtract;
		}

		/// <summary>
		/// sets if extract uses fixed font
		/// </summary>
		public void SetFixedFontExtract(bool ffe){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			t.FixedFontExtract = ffe;
			WriteTabSettings();
		}

		/// <summary>
		/// gets if extract preserves newlines/linefeeds
		/// </summary>
		public bool GetPreserveNewlinesExtract(){
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			return t.PreserveNewlinesExtract;
		}

		/// <summary>
		/// sets if extract preserves newlines/linefeeds
		/// </summary>
		public void SetPreserveNewlinesExtract(bool pne){
			if(tabc == null)
				return;
			SearchTabPage t = (SearchTabPage)tabc.TabPages[tabc.SelectedIndex];
			t.PreserveNewlinesExtract = pne;
			WriteTabSettings();
		}

		/// <summary>
		/// loads tab control with tab settings
		/// </summary>
		/// <param name="tc"></param>
		public void ReadTabSettings(DraggableTabControl tc) {
			ClearStreamReader reader=null;
			// Stored before the read, so later setters work even if reading fails.
			tabc = tc;
			string structure;
			string s;
			string[] ss;
			int[] nums;
			int i;
			SearchTabPage stp;

			try{
				reader = new ClearStreamReader(file,FileMode.Open);										// open a clear stream reader				
				
				//read structure designetor
				structure = reader.ReadLine();
				// Versions "-2-" and "-3-" are read; "-3-" adds two extract flags to each tab
				// record.
				if(structure!="-2-"&&structure!="-3-")
					throw new Exception("bad settings file");

				// This is the tab number line; it is only tested for EOF, and a non-null value
				// starts the next record.
				s = reader.ReadLine();																	// read first line
				while (s != null) {																		// while not EOF
					stp = new SearchTabPage();

					s = reader.ReadLine();																// tab text
					stp.Text = s;

					s = reader.ReadLine();																// advanced mode
					stp.AdvancedMode = System.Convert.ToBoolean(s);

					s = reader.ReadLine();																// last query
					stp.LastQuery = s;

					s = reader.ReadLine();																// view type
					stp.ViewType = (ViewType)System.Convert.ToInt32(s);

					s = reader.ReadLine();																// extract height
					stp.ExtractHeight = System.Convert.ToInt32(s);

					s = reader.ReadLine();																// column widths array
					// Written lines start with a space, so trimming keeps Split from producing an
					// empty first item that Convert would reject.
					s = s.Trim();
					ss = Regex.Split(s, " ");			
					nums = new int[ss.Length];
					for(i=0; i<ss.Length; i++){
						nums[i] = System.Convert.ToInt32(ss[i]);
					}
					stp.ColumnWidths = nums;

					s = reader.ReadLine();																// column order array
					s = s.Trim();
					// A malformed number throws, which ends the whole read; tabs already added
					// stay.
					ss = Regex.Split(s, " ");			
					nums = new int[ss.Length];
					for(i=0; i<ss.Length; i++){
							nums[i] = System.Convert.ToInt32(ss[i]);
					}
					stp.ColumnOrder = nums;

					s = reader.ReadLine();																// sort column
					stp.SortColumn = System.Convert.ToInt32(s);

					s = reader.ReadLine();																// sort direction
					stp.Sort = (SortOrder)System.Convert.ToInt32(s);

					// for new structure
					if(structure=="-3-"){
						s = reader.ReadLine();																// FixedFontExtract
						stp.FixedFontExtract = System.Convert.ToBoolean(s);

						s = reader.ReadLine();																// PreserveNewlinesExtract
						stp.PreserveNewlinesExtract = System.Convert.ToBoolean(s);

					}

					// A tab is added only after all its fields parsed, so a truncated record adds
					// no half-read tab.
					tabc.TabPages.Add(stp);																// add the tabs
					
					s = reader.ReadLine();																// next tab number
				}
				reader.Close();																			// close the reader
	
			}catch{
				if(reader!=null)																		// if the reader got opened..
					reader.Close();																		// close the reader
			}

			// Any run that ends with no tabs, from a missing, empty or corrupt file, gets one
			// default "Main" tab.
			if(tabc.TabCount==0){																		// if tabc empty...
				stp = new SearchTabPage();																// create a default tabpage
					stp.Text = "Main";
					stp.AdvancedMode = UserPrefs.user.Advanced;
					stp.LastQuery = "";
					stp.ViewType = UserPrefs.user.View;
					// Eight columns; widths and order must have the same length, and the order is
					// the identity.
					nums = new int[8]{150,80,80,150,150,80,80,100};										// create default column widths
					stp.ColumnWidths = nums;
					nums = new int[8]{0,1,2,3,4,5,6,7};													// create default column order
					stp.ColumnOrder = nums;
					stp.SortColumn = 0;																	// create default sort column
					stp.Sort = SortOrder.Ascending;														// create default sort direction
					stp.FixedFontExtract = false;													// create default FixedFontExtract
					stp.PreserveNewlinesExtract = false;											// create default PreserveNewlinesExtract
					// Resets the global selected tab, which also rewrites the prefs file.
					UserPrefs.user.SelectedTab = 0;
				tabc.TabPages.Add(stp);																	//  add to the tab control
				// Saves the default tab so the next run reads a valid file.
				WriteTabSettings();																		//  write it out
			}
		}

		/// <summary>
		/// writes tab settings to a file
		/// </summary>
		public bool WriteTabSettings() {
			string s;
			ClearStreamWriter writer=null;
			try{
				// FileMode.Create truncates first, so a failure partway leaves a partial file,
				// which the reader then drops back to defaults.
				writer = new ClearStreamWriter(file,FileMode.Create);							// open a clear stream writer

				// Always writes the newest "-3-" layout, so older "-2-" files are upgraded on the
				// first save.
				writer.WriteLine("-3-");														// write the structure designator

				for(int i=0; i<tabc.TabCount; i++){												// for each tab...
					SearchTabPage tab = (SearchTabPage)tabc.TabPages[i];
					// The field order below must match ReadTabSettings line for line; a line added
					// or removed shifts every later field.
					writer.WriteLine(""+i);														// write out tab number
					writer.WriteLine(tab.Text);													// write out tab text
					writer.WriteLine(tab.AdvancedMode.ToString());								// write out advanced mode
					// A line break in any text field would shift the records.
					writer.WriteLine(tab.LastQuery);											// write out last query
					writer.WriteLine(((int)tab.ViewType).ToString());							// write out view type
					writer.WriteLine(tab.ExtractHeight.ToString());								// write out extract height
					s="";																		// write out column widths array
					for(int j=0; j<tab.ColumnWidths.Length; j++){
						// Each number gets a leading space, e.g. {150,80} gives " 150 80", which
						// the reader trims.
						s += " "+tab.ColumnWidths[j];
					}						
					writer.WriteLine(s);
					s="";																		// write out column order array
					for(int j=0; j<tab.ColumnOrder.Length; j++){
						s += " "+tab.ColumnOrder[j];
					}
					writer.WriteLine(s);
					writer.WriteLine(tab.SortColumn.ToString());								// write out sort column
					writer.WriteLine(((int)tab.Sort).ToString());								// write out sort direction
					writer.WriteLine(tab.FixedFontExtract.ToString());							// write out FixedFontExtract
					writer.WriteLine(tab.PreserveNewlinesExtract.ToString());					// write out PreserveNewlinesExtract
				}
				writer.Close();																	// close
			}catch{
					if(writer!=null)															// if the writer got opened..
						writer.Close();															// close the writer
					return false;
			}
			return true;
		}

		/// <summary>
		/// this will write out settings to a new file
		/// </summary>
		/// <param name="newFile">new tab settings file to save the settings to</param>
		public void SetFile(string newFile) {
			string oldFile = file;
			file = newFile;																			// change the file to the new value
			// The new file is written before the old one is deleted, so the settings exist in at
			// least one file throughout; the old file stays where the write failed or names the same file.
			if(!WriteTabSettings() || string.Compare(oldFile, file, true) == 0)						// write out all the settings to the new file
				return;

			try{
				// Delete failures are ignored; the old file may remain.
				File.Delete(oldFile);																// try to remove the old file
			}catch{}																				// don't worry about it
		}
	}
}
