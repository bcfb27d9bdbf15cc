using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Evbedex.GUI.GUI_Elements;
using Midador;
using ICSharpCode.SharpZipLib.Zip;
using SearchMode = Midador.SearchMode;

namespace Evbedex.GUI {
    /// <summary>
    /// Enumeration of font faces
    /// </summary>
    public enum FontFace {
        /// <summary>
        /// Bold and Italic combine into BoldItalic as a separate value, not as flags.
        /// </summary>
        Normal,
        Bold,
        Italic,
        BoldItalic
    }

    /// <summary>
    /// Enumeration of font families
    /// </summary>
    public enum FontFamily { 
        Swiss,
        Courier
    }

    /// <summary>
    /// Enumeration of text colours
    /// </summary>
    public enum Color {
        Red,
        Black,
        Blue,
        MediumBlue,
        Green,
        White
    }

    /// <summary>
    /// Enumeration of control sizes
    /// </summary>
    public enum ControlSize {
        /// <summary>
        /// Values start at 1 so a zero-initialised field holds no valid size.
        /// </summary>
        Normal = 1,
        Large = 2
    }

    /// <summary>
    /// Enumeration of rtf display areas
    /// </summary>
    internal enum RtfAreaName {
        Header,
        Body,
        Extract,
        Navigation,
        Info
    }

    /// <summary>
    /// Enumeration of link types
    /// </summary>
    public enum LinkType {
        /// <summary>
        /// Null stays first so a default-initialised link type means no link.
        /// </summary>
        Null,
        Open,
        Cmd,
        Html,
        Extract,
        Button,
        Image,
        ShowDir,
        Callback,
        NavShow,
        NavHide,
        NavLeft,
        NavRight,
        NavPrev,
        NavNext,
        NavBegin,
        NavEnd,
        NavLess,
        NavMore,
        NavPrevSearch,
        NavNextSearch,
        NavRedraw,
        NavTools,
        /// <summary>
        /// Members from here down deal with mail, mail folder, attachment, folder and archive
        /// targets.
        /// </summary>
        OMail,
        OMailDir,
        OMailAttachment,
        OFolder,
        OArchive,
        OArchiveItem
    }

    /// <summary>
    /// Enumeration of list view display/container types
    /// </summary>
    public enum ViewType {
        WebStyle,
        LargeIcon,
        List,
        Details
    }

    /// <summary>
    /// Enumeration of tool bar button icon/caption modes
    /// </summary>
    public enum ToolBarDisplayMode {
        /// <summary>
        /// Icons and Text take the values 1 and 2 implicitly.
        /// </summary>
        IconsAndText = 0,
        Icons,
        Text
    }

    /// <summary>
    /// Enumeration of history list entry types
    /// </summary>
    public enum HistoryEntryType {
        /// <summary>
        /// Args entries restore a whole window state; SearchEvent entries replay only the last
        /// search in a view.
        /// </summary>
        Args,               // Main window arguments for navigating back/forward
        SearchEvent         // Last search in given views
    }

    /// <summary>
    /// Enumeration of web update interval types
    /// </summary>
    public enum WebUpdateInterval {
        /// <summary>
        /// Week comes first, so it is the value of a zero-initialised interval.
        /// </summary>
        Week,
        Day,
        Month
    }

    /// <summary>
    /// Enumeration of indexing modes
    /// </summary>
    public enum IndexingMode {
        /// <summary>
        /// PausedBusy is a pause caused by outside activity, kept apart from a pause the user asked
        /// for.
        /// </summary>
        Stopped,
        Indexing,
        Paused,
        PausedBusy,
        Timeout,
        Busy
    }

    /// <summary>
    /// Enumeration of status bar display modes
    /// </summary>
    public enum FHStatusBarMode {
        /// <summary>
        /// Several modes mirror IndexingMode, but the status bar also has modes that are not
        /// indexing states.
        /// </summary>
        Progress,
        Indexing,
        Sleeping,
        Paused,
        PausedBusy,
        OutlookScanning,
        Scanning,
        Stopped,
        Thinking,
        Client,
        Rewrite,
        Compressing,
        Blank
    }

    /// <summary>
    /// Prototype for status bar update events
    /// </summary>
    public delegate void FHStatusBarUpdateEventHandler(object sender, FHStatusBarInfo info);

    /// <summary>
    /// A struct used only as a holder for constants; it is never meant to be created.
    /// </summary>
    public struct GUIConstants {

        #region Constants
        //
        // SCALE_LARGE - list view item size scaling for large icons
        //
        public const float SCALE_LARGE = 1.15f;

        //
        // MIN_WV_EXTRACT_SIZE - minimum WV extract size
        // MAX_WV_EXTRACT_SIZE - maximum WV extract size
        // DEFAULT_WV_EXTRACT_SIZE - default WV extract size
        //
        public const int MIN_WV_EXTRACT_SIZE = 0;
        /// <summary>
        /// The web view allows extracts from 0 up to 2000, so an extract can be switched off.
        /// </summary>
        public const int MAX_WV_EXTRACT_SIZE = 2000;
        public const int DEFAULT_WV_EXTRACT_SIZE = 200;

        //
        // MIN_LV_EXTRACT_SIZE - minimum LV extract size
        // MAX_LV_EXTRACT_SIZE - maximum LV extract size
        // DEFAULT_LV_EXTRACT_SIZE - default LV extract size
        //
        public const int MIN_LV_EXTRACT_SIZE = 200;
        /// <summary>
        /// The list view ranges from 200 to 5000, so its extracts are never empty.
        /// </summary>
        public const int MAX_LV_EXTRACT_SIZE = 5000;
        public const int DEFAULT_LV_EXTRACT_SIZE = 500;

        //
        // SCROLLBAR_SMALLCHANGE - stmall change for rtf window scrollbar
        //
        public const int SCROLLBAR_SMALLCHANGE = 10;

        //
        // RTFAREA_RIGHTMARGIN - check slightly greater to avoid scroll wars
        //
        public const int RTFAREA_RIGHTMARGIN = 15;

        //
        // Font Sizes
        //
        public const int FONT_SIZE_NORMAL = 20;
        /// <summary>
        /// Smaller and larger sizes are 2 below and 4 above the normal size of 20.
        /// </summary>
        public const int FONT_SIZE_SMALLER = 18;
        public const int FONT_SIZE_LARGER = 24;

        //
        // Status bar disk/cpu update rates
        //
        public const int DISK_UPDATE_INTERVAL = 5;
        /// <summary>
        /// The fast rate is the larger number, 15 against 5.
        /// </summary>
        public const int DISK_UPDATE_INTERVAL_FAST = 15;

        //
        // User preferences filename
        //
        public const string USERPREFS_FILENAME = "fhprefs.dat";

        //
        // Email client preferences filename
        //
        public const string EMAILPREFS_FILENAME = "emailprefs.dat";

        //
        // Tab choices peristence filename
        //
        public const string TABSETTINGS_FILENAME = "tabsettings.dat";

        #endregion
    };

    /// <summary>
    /// Indexing mode display hints
    /// </summary>
    public struct FHStatusBarInfo {
        /// <summary>
        /// Batch progress is read against BatchTotal, for example 30 of 120 is a quarter done.
        /// </summary>
        public int BatchProgress;
        public int BatchTotal;

        public int IndexedFileCount;
        public int TotalFileCount;
        public string CurrentFileName;
        public string ScanFileName;
        public string ProgressMessage;
        public int PauseTime;
        public string IndexStartTime;
        public FHStatusBarMode Mode;
        /// <summary>
        /// IndexingRegion is the current position out of IndexingRegionCount.
        /// </summary>
        public int IndexingRegionCount;
        public int IndexingRegion;
    }

    /// <summary>
    /// Enumeration of font sizes
    /// </summary>
    public enum FHFontSize {
        Normal,
        Larger,
        Smaller
    }

    /// <summary>
    /// General user program preferences
    /// </summary>
    public struct FHPrefsData {
        public bool AutoRun;             // Autorun the program during inactivity (not in use)
        public FHFontSize WvFontSize;       // Font size for webview
        public FHFontSize LvFontSize;       // Font Size for listview
        public bool ToolTipsEnabled;        // Enable tooltips
        public bool FileNameEnabled;        // =true: smart typing extras enabled
        public bool SearchFileNameEnabled;  // Include filenames in search options
        public bool SearchFolderNameEnabled;// Include folder names in search options
        public bool SearchWhileTypingEnabled; // Search from searchbox while typing

        //
        // Preferences from preferences dialog
        //
        public int Logging;              // Bit mask for logging options
        public bool ShowCloseNotice;        // Show/dont show shut down notice and warning changes on close dialog
        public bool ShowNotifyIcon;         // Show/dont show the notify icon in the sys tray

        // Required for backward compatibility: dont move or change
        public bool IndexTimeLimit;         // Limit indexing during certain periods
        /// <summary>
        /// Times are held as strings and must be parsed before use.
        /// </summary>
        public string IndexTimeStart;        // Time to start indexing
        public string IndexTimeEnd;          // Time to stop indexing
        public int IndexSleepTime;          // Indexing engine sleep time (between files)

        // Following fields can go anywhere
        public bool IndexCpuLimitOn;        // Limit the CPU load during indexing
        /// <summary>
        /// Applies only when IndexCpuLimitOn is set.
        /// </summary>
        public int IndexCpuLimit;           // The percentage for the cpu limiter

        public bool IndexBusyPauseOn;       // Pause index operations when external activity detected
        public bool IndexSleepTimeOn;       // Should we actually sleep

        public bool IndexFilterLimitOn;     // Only index files smaller that this size
        /// <summary>
        /// Measured in megabytes and applies only when IndexFilterLimitOn is set, so 10 limits
        /// indexing to files smaller than 10 MB.
        /// </summary>
        public int IndexFilterLimit;        // The file size limit in MBytes

        public bool IndexMergeOn;           // Whether to merge indexes after each cycle

        /// <summary>
        /// The value should stay within MIN_WV_EXTRACT_SIZE and MAX_WV_EXTRACT_SIZE.
        /// </summary>
        public int WvExtractSize;        // Size of extracts in bytes for wv 
        public int WvResultsPerPage;        // Number of results per page for the web view

        /// <summary>
        /// The value should stay within MIN_LV_EXTRACT_SIZE and MAX_LV_EXTRACT_SIZE.
        /// </summary>
        public int LvExtractSize;        // Size of extracts in bytes for lv 
        public int LvResultsPerPage;        // Number of results per page for the list view

        public bool CheckForUpdates;            // Check on startup for program and filter updates
        public WebUpdateInterval UpdateInterval;// How often to check for an update

        //
        // Preferences from help dialog
        //
        public Keys HK1Key;              // Key for main hot key
        public Keys HK2Key;              // Key for secondary hot key
        public HotKey.HotKeyModifiers HK1Mod;    // Modifiers for main hot key
        public HotKey.HotKeyModifiers HK2Mod;    // Modifiers for secondary hot key

        /// <summary>
        /// The HotKey objects sit alongside the key and modifier settings that describe them.
        /// </summary>
        public HotKey HK1;

        public HotKey HK2;

        public bool ShowAboutBox;           // Show about dialog on startup
    }

}
