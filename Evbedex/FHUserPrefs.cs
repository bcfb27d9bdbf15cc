using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;

using System.Windows.Forms;
using System.Drawing;
using Evbedex.GUI;


namespace Evbedex
{
	/// <summary>
	/// Searcher's user prefs.
	/// </summary>
	public class FHUserPrefs:UserPrefs
	{
		private FHUserPrefsData prefs;						// my data

		// user prefs data
		public struct FHUserPrefsData {
			// general prefs
			public Point applicationLocation;				// location of application
			public Point quickQueryLocation;				// location of quick query dialog
			public bool applicationMaximized;				// if app is maximized
			public Size applicationSize;					// size of application
			// Web view result prefs
			public int wvDefaultExtractSize;				// default size of extract
			public FHFontSize wvFontSize;					// font size of text
			public int wvResultsPerPage;					// results per page
			// list view result prefs
			public int lvDefaultExtractSize;				// default size of extract
			public FHFontSize lvFontSize;					// font size of text
			public int lvResultsPerPage;					// results per page
			//misc prefs
			public bool showCloseNoticeNot;					// if the close notice dialog is not to be shown						
			public bool showNotifyIconNot;					// if the notify icon is not to be shown
			public bool tooltipsEnabledNot;					// if tooltips are not to be shown
			public bool fileNameEnabled;					// if box to show hide file name is checked
			public bool searchFileNameEnabled;				// if box to search by file name is checked
			public bool searchFolderNameEnabled;			// if box to search by folder name is checked
			public bool showAboutBoxNot;					// if the about box is not to be shown
			// Indexing settings
			public bool indexTimeLimit;						// if indexing is topically limited for known time windows
			public int indexSleepTime;						// how long the indexer sleeps between file checks (msec)
			public string indexTimeStart;					// start time in HH:MM 24hour format
			public string indexTimeEnd;						// end time in HH:MM 24hour format
			public bool indexCpuLimitOn;					// is cpu limiting on?
			public int indexCpuLimit;						// Max % cpu, rounded to multiple of 10.
			public bool indexBusyPauseOnNot;				// is reducing when busy OFF?
			public bool indexSleepTimeOnNot;				// is additional sleep on?
			public bool indexFilterLimitOn;					// is limit max filter timeout on?
			public int indexFilterLimit;					// how many seconds to allow for a filter?
			public bool indexMergeOn;						// if incremental is on
			public int indexNetworkAccessDelay;				// msec to delay after accessing a remote file
			//Web Results prefs
			public WebUpdateInterval updateInterval;		// how often to update
			// hotkey stuff
			public HotKey.HotKeyModifiers hk1Mod;			// first global hotkey modifier
			public HotKey.HotKeyModifiers hk2Mod;			// second global hotkey modifier
			public int hk1Key;								// first global (raw not keys) hotkey key
			public int hk2Key;								// second global (raw not keys) hotkey key			
			// text extract prefs
			public string textIncSpec;						// comma seperated list of extensions
			public string textApplication;					// application to open with
			public bool textNoExt;							// if files with no extension should be considered text
			//log prefs			
			public int logging;								// logging levels (0 - 3)
			// index filter prefs
			public bool iFilterFirstOn;						// if the file has to pass the iFilter test (if one exists) before being searched with the text filter.
			public bool iFilterTheseOn;						// if files with these extensions are to be filtered
			public string iFilterThese;						// comma, seperated list of extensions to perform iFilter search on.
			// view prefs
			public ViewType view;							// the view type
			public bool advanced;							// advanced view?
			// tabs
			public bool showTabs;							// if toolbars are shown at the top
			public int iExtractHeight;						// how tall the little extract window is at the bottom
			public int selectedTab;							//  tab that was clicked on last (for use between runs)
			// toolbar
			public bool searchWhileTypingEnabled;			// if search while typing in the text box is enabled
		}

		/// <summary>
		/// initialize with defaults
		/// </summary>
		public FHUserPrefs(string File):base(File, new FHUserPrefsData())
		{		
			iFilterTheseHash = new Hashtable();
			// The base constructor has already loaded the file or applied SetDefaults into data,
			// so this copy must come after it; setters write it back through data before
			// WritePrefs.
			prefs = (FHUserPrefsData)data;					// get my data

			// The set is rebuilt from the stored text here, so the lookup matches what was saved;
			// a null list leaves the set empty.
			if(prefs.iFilterThese!=null){
				// The setter stores extensions separated by single spaces, so splitting on one
				// space undoes it, e.g. "pdf doc" gives "pdf" and "doc".
				string[] iFs = Regex.Split(prefs.iFilterThese, " ");	// list all these exts
				foreach(string iF in iFs){
					// Hashtable.Add throws on a duplicate key, so repeated extensions are skipped
					// instead.
					if(!iFilterTheseHash.Contains(iF))
						iFilterTheseHash.Add(iF,true);
				}
			}
		}

		/// <summary>
		/// set sensible defaults for this search interface
		/// </summary>
		protected override void SetDefaults()
		{
			
			// general defaults
			prefs.applicationLocation = new Point(100,100);											// location of application
			prefs.quickQueryLocation = new Point(0,0);												// quick query dialog is not shown
			prefs.applicationMaximized = false;														// application isn't maximized when it starts
			prefs.applicationSize = new Size(672,568);												// size of the thing

			// result list defaults : web view
			prefs.wvDefaultExtractSize = 200;														// default size of extract
			prefs.wvFontSize = FHFontSize.Normal;													// default font size
			prefs.wvResultsPerPage = 10;															// 10 results per page

			// result list defaults : list view
			prefs.lvDefaultExtractSize = 500;														// default size of extract
			prefs.lvFontSize = FHFontSize.Normal;													// default font size
			prefs.lvResultsPerPage = 100;															// 100 results per page

			// misc defaults
			prefs.showCloseNoticeNot = false;														// close notice dialog is shown
			prefs.showNotifyIconNot = false;														// the notify icon is shown
			prefs.tooltipsEnabledNot = false;														// tooltips are shown
			prefs.showAboutBoxNot = false;															// the about box is shown		

			//defaults for indexing
			prefs.indexTimeLimit= false;															// no defined times
			prefs.indexSleepTime = 0;																// default sleeptime between files	
			prefs.indexTimeStart = "";																// no start time set
			prefs.indexTimeEnd = "";																// no end time set
			prefs.indexCpuLimitOn = false;															// cpu limiting off
			prefs.indexCpuLimit = 100;																// Max % cpu, rounded to multiple of 10.
			prefs.indexBusyPauseOnNot = false;														// pause on when system busy o shalt be default
			prefs.indexSleepTimeOnNot = false;														// slow down the index when system is not busy
			prefs.indexFilterLimitOn = false;														// limit the maximum time allowed for a file filter conversion
			prefs.indexFilterLimit = 25;															// how many seconds to allow for a filter?
			prefs.indexMergeOn = false;																// don't run in incremental mode
			prefs.indexNetworkAccessDelay = 0;														// no msec delay after reading a remote file

			// defaults for general
			prefs.searchFileNameEnabled = false;													// don't start with this option on
			prefs.searchFolderNameEnabled = false;													// don't start with this option on
			prefs.logging = NormalLogging;															// normal logging by default

			// defaults for index filter prefs
			prefs.iFilterFirstOn = false;															// if the file has to pass the iFilter test (if one exists) before being searched with the text filter.
			prefs.iFilterTheseOn = false;															// if files with these extensions are to be filtered
			prefs.iFilterThese = "";																// files (extensions) to run the ufilter on

			// default view prefs
			prefs.advanced = false;																	// start out simple

			// tabs
			prefs.showTabs = true;																	// show the tabs
			prefs.selectedTab = 0;																	// first tab selected

			// default toolbar prefs
			prefs.searchWhileTypingEnabled = false;													//search while typing is off
			data = prefs;
		}

		/// <summary>
		/// gets/sets location of application
		/// </summary>
		public Point ApplicationLocation{ get{ return prefs.applicationLocation; }
		
			set{ prefs.applicationLocation=value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets position of quick query dialog
		/// </summary>
		public Point QuickQueryLocation{ get{ return prefs.quickQueryLocation; }
			
			set{ prefs.quickQueryLocation=value; 
				data = prefs; 
				WritePrefs(); }
		}
		
		/// <summary>
		/// gets/sets if app is maximized
		/// </summary>
		public bool ApplicationMaximized{ get{ return prefs.applicationMaximized; }
			
			set{ prefs.applicationMaximized=value; 
				data = prefs; 
				WritePrefs(); }		
		}

		/// <summary>
		/// gets/sets size of application
		/// </summary>
		public Size ApplicationSize{ get{ return prefs.applicationSize; }
			
			set{ prefs.applicationSize=value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets web view default size of extract
		/// </summary>
		public int WvDefaultExtractSize{ get{ 
				// A stored zero means never set and reads as 200; the setter turns 0 into 1 so
				// that an explicit choice is not taken for unset.
				if(prefs.wvDefaultExtractSize==0) return 200; else 
				return prefs.wvDefaultExtractSize; }
			set{ if(value == 0) prefs.wvDefaultExtractSize =1; else prefs.wvDefaultExtractSize=value;
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets the height of the little extract window at the bottom of the fh8 app
		/// </summary>
		public int ExtractHeight{
			// Zero reads as 250 pixels because older files have no stored height.
			get{
				if(prefs.iExtractHeight == 0)
					return 250;
				return prefs.iExtractHeight;
			}
			set{
				prefs.iExtractHeight = value;
				data = prefs;
				WritePrefs();
				// The height is also pushed into the selected tab's settings; this runs after the
				// prefs file has been written.
				tabs.SetTabExtractHeight(user.SelectedTab, prefs.iExtractHeight);
			}
		}

		/// <summary>
		/// gets/sets web view font size
		/// </summary>
		public FHFontSize WvFontSize{ get{ return prefs.wvFontSize; }
		
			set{ prefs.wvFontSize=value; 
				data = prefs; 
				WritePrefs(); }
		}
		
		/// <summary>
		/// gets/sets web view results per page
		/// </summary>
		public int WvResultsPerPage{ get{ 
				if(prefs.wvResultsPerPage==0) return 10; else 
				return prefs.wvResultsPerPage; }
			set{ prefs.wvResultsPerPage=value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets list view default size of extract
		/// </summary>
		public int LvDefaultExtractSize{ get{ 
				// The unset fallback here is 1000, while SetDefaults stores 500; the fallback only
				// applies when the stored value is 0.
				if(prefs.lvDefaultExtractSize==0) return 1000; else 
				return prefs.lvDefaultExtractSize; }
			set{ if(value == 0) prefs.lvDefaultExtractSize =1; else prefs.lvDefaultExtractSize=value;
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets list view font size
		/// </summary>
		public FHFontSize LvFontSize{ get{ return prefs.lvFontSize; }
		
			set{ prefs.lvFontSize=value; 
				data = prefs; 
				WritePrefs(); }
		}
		
		/// <summary>
		/// gets/sets list view results per page
		/// </summary>
		public int LvResultsPerPage{ get{ 
				if(prefs.lvResultsPerPage==0) return 100; else 
				return prefs.lvResultsPerPage; }
			set{ prefs.lvResultsPerPage=value; 
				data = prefs; 
				WritePrefs(); }
		}
		
		/// <summary>
		/// gets/sets view type
		/// </summary>
		public ViewType View{ get{ return prefs.view; }
		
			// The view is saved globally and also copied to the current tab, which writes the tab
			// file as well.
			set{ prefs.view=value; 
				data = prefs; 
				WritePrefs();				
				tabs.SetTabView(prefs.view);
			}
		}
		
		/// <summary>
		/// gets/sets if advanced view
		/// </summary>
		public bool Advanced{ get{ return prefs.advanced; }
		
			set{ prefs.advanced=value; 
				data = prefs; 
				WritePrefs(); 
				tabs.SetTabAdvanced(prefs.advanced);}
		}

		/// <summary>
		/// gets/sets show tabs
		/// </summary>
		public bool ShowTabs{ get{ return prefs.showTabs; }

			set{ prefs.showTabs=value; 
				data = prefs; 
				WritePrefs(); 
			}
		}

		/// <summary>
		/// gets/sets selected tab
		/// </summary>
		public int SelectedTab{ get{ return prefs.selectedTab; }

			set{ prefs.selectedTab=value; 
				data = prefs; 
				WritePrefs(); 
			}
		}

		/// <summary>
		/// gets if web view
		/// </summary>
		public bool WebView{ get{
				if(prefs.view==ViewType.WebStyle) return true;
				return false; }
		}

		/// <summary>
		/// gets if list view
		/// </summary>
		public bool ListView{ get
			{if(prefs.view==ViewType.LargeIcon ||
				prefs.view==ViewType.List ||
				prefs.view==ViewType.Details) return true;
				return false;
			}
		}

		/// <summary>
		/// gets default extract size for view style used
		/// </summary>
		public int DefaultExtractSize{ get{
				// Any view other than WebStyle, including one that ListView does not cover, uses
				// the list view values.
				if(!WebView) return LvDefaultExtractSize;
				return WvDefaultExtractSize; }
		}

		/// <summary>
		/// gets font size for view style used
		/// </summary>
		public FHFontSize FontSize{ get{
				if(!WebView) return LvFontSize;
				return WvFontSize; }
		}

		/// <summary>
		/// gets results per page for view style used
		/// </summary>
		public int ResultsPerPage{ get{
				if(!WebView) return LvResultsPerPage;
				return WvResultsPerPage; }
		}

		/// <summary>
		/// gets/sets if close notice dialog should be shown
		/// </summary>
		public bool ShowCloseNotice{ get{ return !prefs.showCloseNoticeNot; }
		
			// The field stores the negation, so a zeroed or missing value means the notice is
			// shown.
			set{ prefs.showCloseNoticeNot=!value; 
				data = prefs; 
				WritePrefs(); }			
		}

		/// <summary>
		/// gets/sets if notifyicon should be shown
		/// </summary>
		public bool ShowNotifyIcon{ get{ return !prefs.showNotifyIconNot; }
		
			set{ prefs.showNotifyIconNot=!value; 
				data = prefs; 
				WritePrefs(); }			
		}

		/// <summary>
		/// gets/sets if tooltips should be shown
		/// </summary>
		public bool ToolTipsEnabled{ get{ return !prefs.tooltipsEnabledNot; }
		
			set{ prefs.tooltipsEnabledNot=!value; 
				data = prefs; 
				WritePrefs(); }			
		}

		/// <summary>
		/// gets/sets if filename checkbox is checked
		/// </summary>
		public bool FileNameEnabled{ get{ return prefs.fileNameEnabled; } 
		
			set{ prefs.fileNameEnabled=value; 
				data = prefs; 
				WritePrefs(); }			
		}

		/// <summary>
		/// gets/sets if searching by filename
		/// </summary>
		public bool SearchFileNameEnabled{ get{ return prefs.searchFileNameEnabled; } 
		
			set{ prefs.searchFileNameEnabled=value; 
				data = prefs; 
				WritePrefs(); }
		}
		
		/// <summary>
		/// gets/sets if searching by foldername
		/// </summary>
		public bool SearchFolderNameEnabled{ get{ return prefs.searchFolderNameEnabled; } 
		
			set{ prefs.searchFolderNameEnabled=value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets logging level
		/// </summary>
		public int Logging{ get{ return prefs.logging; }
		
			set{ prefs.logging=value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets if the about box is to be shown
		/// </summary>
		public bool ShowAboutBox{ get{ return !prefs.showAboutBoxNot; }
			
			set{ prefs.showAboutBoxNot = !value; 
				data = prefs; 
				WritePrefs(); }			
		}

		/// <summary>
		/// gets/sets if indexer will be limited to time windows
		/// </summary>
		public bool IndexTimeLimit{ get{ return prefs.indexTimeLimit; }
			
			set{ prefs.indexTimeLimit = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets how long the indexer sleeps between file checks
		/// </summary>
		public int IndexSleepTime{ get{ 
				// Zero reads as 120 ms, so a sleep time of zero can never be stored and read back.
				if(prefs.indexSleepTime == 0) return 120;
				return prefs.indexSleepTime; }
			
			set{ prefs.indexSleepTime = value; 
				data = prefs; 
				WritePrefs(); }
			}

		/// <summary>
		/// gets/sets indexing start time in HH:MM 24hour format
		/// </summary>
		public string IndexTimeStart{ get{ 
				// Only null falls back; SetDefaults stores "", so an empty string comes back as
				// is. The fallback is midnight in the current culture's short time format, not
				// necessarily HH:MM.
				if(prefs.indexTimeStart == null) 
					return DateTime.MinValue.ToShortTimeString();
				return prefs.indexTimeStart; } 
			
			set{ prefs.indexTimeStart = value; 
				data = prefs; 
				WritePrefs(); }
			}

		/// <summary>
		/// gets/sets indexing stop time in HH:MM 24hour format
		/// </summary>
		public string IndexTimeEnd{ get{ 
				if(prefs.indexTimeEnd == null) 
					return DateTime.MinValue.AddHours(5).ToShortTimeString();
				return prefs.indexTimeEnd; } 
			
			set{ prefs.indexTimeEnd = value; 
				data = prefs; 
				WritePrefs(); }					
		}
		
		/// <summary>
		/// gets/sets if indexing cpu limiting is on
		/// </summary>
		public bool IndexCpuLimitOn{ get{ return prefs.indexCpuLimitOn; }
			
			set{ prefs.indexCpuLimitOn = value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets index cpu usage ceiling
		/// </summary>
		public int IndexCpuLimit{ get{ 
				// Zero reads as 100 percent, meaning no ceiling.
				if(prefs.indexCpuLimit == 0) return 100;
				return prefs.indexCpuLimit; }
			
			set{ prefs.indexCpuLimit = value; 
				data = prefs; 
				WritePrefs(); 			}					
		}
		
		/// <summary>
		/// gets/sets if pausing indexing while system busy is on
		/// </summary>
		public bool IndexBusyPauseOn{ get{ return !prefs.indexBusyPauseOnNot; }
			
			// The field stores the negation, so the pause is on by default.
			set{ prefs.indexBusyPauseOnNot = !value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets if sleeping indexing thread is on
		/// </summary>
		public bool IndexSleepTimeOn{ get{ return !prefs.indexSleepTimeOnNot; }
			
			set{ prefs.indexSleepTimeOnNot = !value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets if indexing ifilter limit is on
		/// </summary>
		public bool IndexFilterLimitOn{ get{ return prefs.indexFilterLimitOn; }
			
			set{ prefs.indexFilterLimitOn = value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets how long a filter is allowed to take before it is terminated
		/// </summary>
		public int IndexFilterLimit{ get{ 
				// Zero reads as 25 seconds, the same as SetDefaults.
				if(prefs.indexFilterLimit == 0) return 25;
				return prefs.indexFilterLimit; }
			
			set{ prefs.indexFilterLimit = value; 
				data = prefs; 
				WritePrefs(); 			}					
		}

		/// <summary>
		/// gets/sets if the indexer is to run in incremental mode
		/// </summary>
		public bool IndexMergeOn{ get{ return prefs.indexMergeOn; }
			
			set{ prefs.indexMergeOn = value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets if the indexer should run iFilter first, fallback on textfilter
		/// </summary>
		public bool IFilterFirstOn{ get{ return prefs.iFilterFirstOn; }
			
			set{ prefs.iFilterFirstOn = value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets if files with the listed extensions are to be filtered
		/// </summary>
		public bool IFilterTheseOn{ get{ return prefs.iFilterTheseOn; }
			
			set{ prefs.iFilterTheseOn = value; 
				data = prefs; 
				WritePrefs(); }					
		}

		/// <summary>
		/// gets/sets the exts of files the iFilter is to run on		
		/// </summary>
		public string IFilterThese{ get{ return prefs.iFilterThese; }
			
			// Normalises the list: commas become spaces, runs of spaces collapse, ends are
			// trimmed, e.g. "pdf,, doc" gives "pdf doc". A null value throws here before anything
			// changes.
			set{ string iFs = Regex.Replace(value,","," ");
				iFs = Regex.Replace(iFs,"  *"," ");
				iFs = iFs.Trim();
				string[] iFss = Regex.Split(iFs, " ");	// list all these exts

				// The set is replaced, not added to, so removed extensions stop matching. An empty
				// list leaves one "" key.
				iFilterTheseHash = new Hashtable();
				foreach(string iF in iFss){
					if(!iFilterTheseHash.Contains(iF))
						iFilterTheseHash.Add(iF,true);
				}

				// The normalised text is stored, so the constructor can split it again on single
				// spaces.
				prefs.iFilterThese = iFs; 
				data = prefs; 
				WritePrefs(); }					
		}
		
		/// <summary>
		/// gets/sets msec to delay after accessing a remote file
		/// </summary>
		public int IndexNetworkAccessDelayMsec{ get{ 
				// This zero check returns the stored value either way; the delay default is really
				// 0 ms.
				if(prefs.indexNetworkAccessDelay == 0) 
					return 0; 
			
				return prefs.indexNetworkAccessDelay; }
			
			set{ prefs.indexNetworkAccessDelay = value; 
				data = prefs; 
				WritePrefs(); }
			}

		/// <summary>
		/// gets/sets how often the search results page should update itself
		/// </summary>
		public WebUpdateInterval UpdateInterval{ get{ return prefs.updateInterval; }
			set{ prefs.updateInterval = value; 
				data = prefs; 
				WritePrefs(); 
			}
		}

		/// <summary>
		/// gets/sets hotkey1 search key
		/// </summary>
		public Keys HotKey1SearchKey{ get{ 
				// Both key and modifier at zero mean never set and give the default Ctrl+Shift+F.
				// Setting only one of them turns off the default for both parts.
				if(prefs.hk1Key == 0 && prefs.hk1Mod == 0) 
					return (Keys)new KeysConverter().ConvertFromString("F"); 
				
				return (Keys)prefs.hk1Key ; 
				}
			// Stored as a raw int so it serialises as a number; the getter casts it back to Keys.
			set{ prefs.hk1Key = (int)value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets hotkey2 search key
		/// </summary>
		public Keys HotKey2SearchKey{ get{ 
				// Both parts at zero mean unset and give Ctrl+Shift+S.
				if(prefs.hk2Key == 0 && prefs.hk2Mod == 0) 
					return (Keys)new KeysConverter().ConvertFromString("S"); 

				return (Keys)prefs.hk2Key ; 
				}
			set{ prefs.hk2Key = (int)value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets hotkey1 search modifier
		/// </summary>
		public HotKey.HotKeyModifiers HotKey1SearchModifier{ get{ 
				// Checks the same pair as HotKey1SearchKey so key and modifier fall back together.
				if(prefs.hk1Key == 0 && prefs.hk1Mod == 0) 
					return HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_SHIFT; 
				
				return prefs.hk1Mod ;
				}
			set{ prefs.hk1Mod = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets hotkey2 search modifier
		/// </summary>
		public HotKey.HotKeyModifiers HotKey2SearchModifier{ get{ 
				if(prefs.hk2Key == 0 && prefs.hk2Mod == 0) 
					return HotKey.HotKeyModifiers.MOD_CONTROL | HotKey.HotKeyModifiers.MOD_SHIFT; 
				
				return prefs.hk2Mod ;
				}
			set{ prefs.hk2Mod = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets text filter list
		/// </summary>
		public string TextIncSpec{ get{ 
				// Only null falls back to "txt"; an empty list stays empty.
				if(prefs.textIncSpec == null) 
					return "txt";
				
				return prefs.textIncSpec ; }
			set{ prefs.textIncSpec = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets text application
		/// </summary>
		public string TextApplication{ get{ 
				if(prefs.textApplication == null) 
					return "notepad.exe";
				
				return prefs.textApplication ; }
			set{ prefs.textApplication = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// gets/sets if text filter handles files without extensions
		/// </summary>
		public bool TextNoExt{ get{ 
				return prefs.textNoExt; }
			set{ prefs.textNoExt = value; 
				data = prefs; 
				WritePrefs(); }
		}

		/// <summary>
		/// if search while typing is enabled
		/// </summary>
		public bool SearchWhileTypingEnabled
		{
			get { return prefs.searchWhileTypingEnabled; }
			set {
					prefs.searchWhileTypingEnabled = value;
					data = prefs;
					WritePrefs();
				}
		}
	}
}
