using System;
using System.Collections;

namespace Evbedex
{
	/// <summary>
	/// Searcher's email prefs.
	/// </summary>
	public class FHemailPrefs:UserPrefs
	{
		FHemailPrefsData prefs;					// my data

		/// <summary>
		/// Serializable with XmlElement typing, so the ArrayList items round-trip as this type.
		/// </summary>
		[Serializable] public struct FHMailFolder
		{
			public bool include;
			public int level;
			public string folderName;
			public string uid;
			public string otheruid;
		}

		/// <summary>
		/// Has no Serializable attribute, unlike FHMailFolder; it is still named as an XmlElement
		/// type for the cache list.
		/// </summary>
		public struct FHMailFolderCache
		{
			public string uid;
			public string otheruid;
			public string topid;
			public int count;
		}

		[Serializable] public struct FHemailPrefsData
		{
			/// <summary>
			/// An ArrayList is untyped, so the item type has to be declared for XML serialisation.
			/// </summary>
			[System.Xml.Serialization.XmlElement("incFolders",typeof(FHemailPrefs.FHMailFolder))]
				public System.Collections.ArrayList incFolders;
			[System.Xml.Serialization.XmlElement("excFolders",typeof(FHemailPrefs.FHMailFolder))]
				public System.Collections.ArrayList excFolders;
			[System.Xml.Serialization.XmlElement("folderCache",typeof(FHemailPrefs.FHMailFolderCache))]
				public System.Collections.ArrayList folderCache;
			public bool OutlookEnabled;
			/// <summary>
			/// Stored as a negation so a missing element means smart indexing is on.
			/// </summary>
			public bool SmartIndexingNot;
		}
		/// <summary>
		/// initialize with defaults
		/// </summary>
		public FHemailPrefs(string File):base(File, new FHemailPrefsData())
		{		
			prefs = (FHemailPrefsData)data;					// get my data
		}

		/// <summary>
		/// set sensible defaults for this search
		/// </summary>
		protected override void SetDefaults()
		{
			// folderCache is left null here; its getter creates it on first use.
			prefs.incFolders = new ArrayList();
			prefs.excFolders = new ArrayList();
			prefs.OutlookEnabled = false;
			data = prefs;
		}		
		
		/// <summary>
		/// gets/sets include folder list
		/// </summary>
		public ArrayList includeFolders{ get{ 
				// A file without this element deserialises to null; an empty list is created and
				// stored back into data so callers can add to it.
				if(((FHemailPrefsData)data).incFolders==null){ 
					prefs.incFolders = new ArrayList(); 
					data = prefs;
				}
				// The list is returned by reference, so callers edit the stored prefs directly;
				// changes reach the file only when it is written.
				return ((FHemailPrefsData)data).incFolders; 
			}
		}
		
		/// <summary>
		/// gets/sets exclude folder list
		/// </summary>
		public ArrayList excludeFolders{ get{  
				if(((FHemailPrefsData)data).excFolders==null){ 
					prefs.excFolders = new ArrayList(); 
					data = prefs;
				}
				return ((FHemailPrefsData)data).excFolders; 
			}
		}

		/// <summary>
		/// gets/sets folder cache
		/// </summary>
		public ArrayList folderCache{ get{  
				if(((FHemailPrefsData)data).folderCache==null){
					prefs.folderCache = new ArrayList();
					data = prefs;
				}
				return ((FHemailPrefsData)data).folderCache; 
			}
		}
		
		/// <summary>
		/// gets/sets if outlook integration is enabled
		/// </summary>
		public bool OutlookEnabled{	get{ return ((FHemailPrefsData)data).OutlookEnabled; }
			set{ prefs.OutlookEnabled=value; 
				// Unlike FHUserPrefs, none of these setters call WritePrefs, so changes are only
				// in memory until something else writes the file.
				data = prefs; }
		}

		/// <summary>
		/// gets/sets if smart indexing is enabled
		/// </summary>
		public bool SmartIndexing{	get{ return !((FHemailPrefsData)data).SmartIndexingNot; }
			set{ prefs.SmartIndexingNot=!value; 
				data = prefs; }
		}
	}
}
