using System;

namespace Evbedex
{
	/// <summary>
	/// Fixed names, limits and defaults of the program, and the folders found at startup.
	/// </summary>
	internal class Constants
	{
		//PLACE FEATURES HERE
		public static bool Sneakers = false;
		public static bool Loafers = false;
		public static bool Sandals = false;
		public static bool Clogs = false;
		
		public const string ProgramName = "Midador Search";

		//name of the mutex for cross-process singleton
		public static string sMutexName = "Midador 6294 Search";

		// Pause window parameters. WHEN TO PAUSE/RESUME CURSOR
		public const int PAUSE_WINDOW_STEPS = 50; //maximum size of window, number of samples
		public const float PAUSE_THRESSHOLD = 0.15f; //threshold at which to activate pause
		public const float PAUSE_RESUME = 0.25f; //threshold at which animation will resume

		//if the indexer doesn't ask us to load files bigger than this, prefilter them ourselves.
		public const long SECONDARY_MERGE_LIMIT = 20971520; //20MB

		//this is how much the search configuration panel is scaled to fit in the sidebar
		public const float SidebarScale = 0.75f;
		//font scale
		public const float SidebarFontScale = 0.85f;

		//the windows help file's name. used to be .html
		public const string HELPFILE = "FH Help.chm";

		// extension constants

		// index database extension
		public const string sDbExt = ".il";

		//Registry key for storing preferences
		public const string REGISTRY_KEY = "Software\\Midador\\MidadorSearch";

		//Registry key for storing private preferences
		public const string HIDDEN_REGISTRY_KEY = "Software\\Midador\\MidadorSearch";

		// Description of Version Constants

		public DateTime ExpDate = new DateTime(2004, 02, 15, 23, 59, 59, 999);

		public DateTime ExpirationDate
		{
			get { return this.ExpDate; }
		}

		public int MinDaysToWarn = 30;

		//directory in which midador search was installed
		public static string sInstallFolder;

		//path to the main help file. this will be opened on f1
		public static string sHelpPath;

		//where we store user data
		public static string sUserData;

		//where index files are stored
		public static string sIndexData;

		// Midador version, externally updated with each release
		public static string Version = "3.0";
		public static string VersionBuild = Version + "." + BuildNumber.Build;

		// Assorted defaults
		public static int DEFAULT_WIDTH = 1020;
		public static int DEFAULT_DEPTH = 8;
		public static int DIALOG_WIDTH
		{
			get { return 1000000; }
		}
		public static string EFS_PATH = "";
		public const string EFS_FILENAME = "midador.efs";

		public static string ERROR_PHASE = "";
		public const int MAKE_HASTE = 30;

		// given a file, will tell us if the filter can load this
		public static System.Text.RegularExpressions.Regex regSupportedContent = new System.Text.RegularExpressions.Regex(@"(\.txt|\.ppt|\.pot|\.pdf|\.doc|\.dot|\.xls|\.xlt|\.wpd|\.mp3|\.html|\.htm|\.mht)$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regTxtFile = new System.Text.RegularExpressions.Regex(@"\.txt$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regPdfFile = new System.Text.RegularExpressions.Regex(@"\.pdf$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regMp3File = new System.Text.RegularExpressions.Regex(@"\.mp3$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regHTMLFile = new System.Text.RegularExpressions.Regex(@"\.html?$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regMHTFile = new System.Text.RegularExpressions.Regex(@".mht$", 
																						 System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		public static System.Text.RegularExpressions.Regex regWpdFile = new System.Text.RegularExpressions.Regex(@".wpd$", 
			System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		// internal maximums
		public const string ERROR_TITLE = "Midador Search Problem";
		public const string ERROR_PREAMBLE = "ERROR: Midador Search ";
		public const string CONTACT_SUPPORT = "For assistance, please send email to support@searchtool.example.\nIn the email, please include the text in these messages.";
		public const string UPDATE_URL = "http://www.searchtool.example/CurrentVersion.txt";

		public const int MAX_INDEX_ATTEMPTS = 3;			// how many time an index can restart building before we crash
		public const int MAX_IDX_HASH_SIZE = 30000;		// can't gather more than 30000 entries w/o dumping an index
		public const int MAX_IDX_RECORDS = 300000;		// can't have more than 300000 items in the index
		public const int MAX_BATCH_SIZE = 5000;			// server returns only this many results at a time
		public const int HASH_RESIDENT_MB = 150;			// hash tables get dumped after building is complete, will crash if not
		public const int MAX_LOOKUP_ACCEL_HASH = 2000;	// bare minimum number of index hashes to reside in memory
		public const double INDEX_CUTOFF_WORD = 1e-9;		// words occuring less often than this will not be indexed
		public const double INDEX_CUTOFF_PHRASE = 1e-3;	// same, for phrases
		public const int INDEX_TRASH_1_SAMPLE = 1000;		// looks for data with a large number of highly uncommon commands
		public const double INDEX_TRASH_1_RATIO = 0.75;	// uncommon commands
		public const int INDEX_TRASH_2_SAMPLE = 2000;		// and then starts worrying about poorly-indexed files
		public const double INDEX_TRASH_2_RATIO = 0.6;	// still-uncommon commands
		public const int MAX_PHRASE = 4;					// regex parser levels deep we'll indexing words and phrases
		public const int DEFAULT_SLEEP = 120;				// defalt delay between priority drops
		public const int DB_VERSION = 21;					// indexing system version. rev'ed when we want to can all prior indices

		public const int FLUSH_LIMIT = 20;				// number of times TreeViewFH can call it's hungry_list before flushing

		// name of the main thread
		public const string MAIN_THREAD_NAME = "Main";

		// number of msec the indexer sleeps between waking up, after not working.
		// should be 0 if it's mostly local.
		// 150 usec is good for heavy net usage
		public const int DEFAULT_NETWORK_ACCESS_DELAY_MSEC = 0;

		// what we consider "large" for lazy-merge purposes. if possible, this should be made not to
		// correspond to any particular window size
		public const long HASH_FORMAT_0_LIMIT = 16000000;			// 16 MB

		// default hotkeys
		public const string HOTKEY_HK1Key = "F";
		public const int HOTKEY_HK1Mod = 6;
		public const string HOTKEY_HK2Key = "S";
		public const int HOTKEY_HK2Mod = 6;

		// delimiter we use when cutting up result runs
		public const char ITEM_TYPE_CHAR = '#';

		// constant used for column two indent in nice text view
		public const double COL2_INDENT = 0.60;

		// size of the TRUNC hash. entry zero will have count and filesize information.
		public const int MAX_TRUNC_ENTRIES = 65536;

		// value we boost a word if it matches the search parser
		public const int FILENAME_SEARCH_BOOST = 100;
		public const int PATHNAME_SEARCH_BOOST = 100;

		//the default server port and host
		public const string DEFAULT_SERVER_HOST = "localhost";
		public const int DEFAULT_SERVER_PORT = 8190;

		public static bool ScanFolders = false;
		// SAMPLING CONSTANTS
		//file size at which to start looking for hash words
		public const long SAMPLE_THRESHOLD = 20000;
		public const int SAMPLE_COUNT = 4;
		public const long SAMPLE_SIZE = 2000;
		public const int ALWAYS_INDEX_DEPTH = 4000;

		public static bool CancelBuild = false;
	}
}
