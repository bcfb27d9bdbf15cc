/*
 * Walks the user's Outlook folders and turns single items into text files. OutlookMail attaches to
 * a running Outlook in its constructor, and mailOpened and FHMain.EBS.OutlookEnabled report
 * whether that worked. NextMailFolder then steps depth-first through each folder in
 * UserPrefs.email.includeFolders, skipping excluded or empty ones and leaving the chosen folder's
 * Items in oItems. Filter and writeAttachment fetch one item by its id string through Redemption
 * and write its text or an attachment to disk. treefolders builds a TreeView of the hierarchy from
 * OutlookFolders, which reads folder rows through Redemption, and picks out the saved include and
 * exclude folders.
 */
#region namespace Imports

using System;
using System.Collections;
using System.Text;
using System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using FHMailFolder = Evbedex.FHemailPrefs.FHMailFolder;
using Redemption;

#endregion

namespace Evbedex
{
	partial class OutlookMail
	{
		#region Data Members

		/// <summary>
		/// MAPI namespace opened by the constructor. It stays null when no Outlook window was
		/// found, and Close resets it.
		/// </summary>
		Outlook.NameSpace oNS = null;
		Outlook.NameSpace session;
		bool firstMailItem = true;
		private Outlook.Items oItems = null;
		private int oItemIndex;
		public bool mailOpened = false;
		/// <summary>
		/// Ids of the folder NextMailFolder last looked up; on success storeID holds the returned
		/// folder's store.
		/// </summary>
		string entryID;
		string storeID;
		Outlook.Folders folders;
		/// <summary>
		/// Cursor of the walk: null before the first NextMailFolder call, afterwards the folder
		/// last returned or last skipped.
		/// </summary>
		Outlook.MAPIFolder currentFolder = null;
        /// <summary>
        /// TreeNodes collected by treefolders for the saved include and exclude lists. They are
        /// never cleared, so each treefolders call appends to them.
        /// </summary>
        System.Collections.ArrayList incFolders = new ArrayList();
        System.Collections.ArrayList excFolders = new ArrayList();
        System.Collections.ArrayList nodedFolders = new ArrayList();
        System.Collections.ArrayList notnodedFolders = new ArrayList();
		/// <summary>
		/// Sibling positions saved by NextMailFolder: each descent pushes the current position, and
		/// each climb pops one and resumes one past it.
		/// </summary>
		Stack folderIndex = new Stack();
		/// <summary>
		/// Siblings of currentFolder, or null while the cursor sits on an included root folder.
		/// </summary>
		Outlook.Folders currentFolderList =  null;
		/// <summary>
		/// Zero-based position within currentFolderList. Outlook Folders collections are 1-based,
		/// hence the +1 on every index.
		/// </summary>
		int currentFolderIndex;
		/// <summary>
		/// Depth below the included root being walked; 0 at the root itself.
		/// </summary>
		int level;
		/// <summary>
		/// Position in UserPrefs.email.includeFolders of the root being walked; the FolderIndex
		/// property exposes it.
		/// </summary>
		int includedFolderIndex;
		System.Collections.Hashtable hTypes = new Hashtable();
        System.Collections.ArrayList allFolders = new ArrayList();
        System.Collections.ArrayList skippedFolders = new System.Collections.ArrayList();
        FHemailPrefs.FHMailFolderCache folderCache;
        Redemption.MAPIUtils Utils;
        /// <summary>
        /// Working copies made by treefolders. incExc removes each entry once a tree node matches
        /// it, so the entries left afterwards are saved folders that were not found in the tree.
        /// </summary>
        System.Collections.ArrayList includeFolders;
        System.Collections.ArrayList excludeFolders;

		#endregion

		#region Constructors and Destructors

		public OutlookMail()
		{
			level = 0;
            try
            {
                // Logging failures are swallowed so they cannot stop the attempt to open Outlook.
                Log.ExtendedMsg("A", "Attempting to open Outlook");
            }
            catch
            {
            }

            try
            {
                // Creating Outlook.Application attaches to the running instance or starts one. A
                // null ActiveWindow means no window is open, so that instance is quit and oNS
                // stays null.
                Outlook.Application outlookApp = new Outlook.Application();

                if (outlookApp.ActiveWindow() == null)
                {
                    mailOpened = false;
                    FHMain.EBS.OutlookEnabled = false;
                    outlookApp.Quit();
                    return;
                }
                oNS = outlookApp.GetNamespace("mapi");

                includedFolderIndex = 0;
                currentFolder = null;
                oItems = null;
                currentFolderList = null;
                level = 0;
                mailOpened = true;
                FHMain.EBS.OutlookEnabled = true;
                // The first descent pushes on top of this -1.
                folderIndex.Push(-1);

                Utils = new MAPIUtilsClass();

                hTypes.Add("Note", OutlookTypes.O_MAIL);
                hTypes.Add("Stickynote", OutlookTypes.O_NOTE);
                hTypes.Add("Contact", OutlookTypes.O_CONTACT);
                hTypes.Add("Task", OutlookTypes.O_TASK);

			}

            catch(Exception ex)
            {
                // Any failure leaves the object in place but reports Outlook as unavailable
                // through mailOpened and FHMain.EBS.OutlookEnabled.
                Log.Msg("While attempting to open Outlook, encountered exception: \"" + ex.Message + "\"");
                mailOpened = false;
                FHMain.EBS.OutlookEnabled = false;
            }

		}

        /// <summary>
        /// Same probe as the constructor: true when Outlook has an active window, otherwise the
        /// instance is quit and false returned. Filter calls this after a failed item lookup.
        /// </summary>
        public bool OutlookRunning()
        {
            Outlook.Application outlookApp = new Outlook.Application();

            if (outlookApp.ActiveWindow() == null)
            {
                outlookApp.Quit();
                return false;
            }
            // Attached to the user's running mail client, which stays open.
            return true;
        }

        #endregion


		public enum Cmd { Display, Folder, Reply, ReplyAll, Forward, Attachment };

		/// <summary>
		/// Advances a depth-first, parent-before-children walk over every included folder and its
		/// subfolders, and returns the next folder that is not excluded and has an item. State
		/// between calls lives in currentFolder, currentFolderList, currentFolderIndex, level,
		/// folderIndex and includedFolderIndex. Returns false when the include list is empty or
		/// every included folder has been walked. On success oItems holds the folder's Items and of
		/// wraps the folder.
		/// </summary>
		public bool NextMailFolder(out OutlookFolder of)
		{
			of = null;
			Outlook.MAPIFolder foundFolder;
			Outlook.Folders nextFolderList;
			int friendLevel;
			bool checkItems = false;
			bool doingIncluded = false;
			bool first = false;

			//No folders selected, return
			if(null == currentFolder)
			{
				if(UserPrefs.email.includeFolders.Count != 0)
				{
					storeID = ((FHMailFolder)UserPrefs.email.includeFolders[0]).uid;
					entryID = ((FHMailFolder)UserPrefs.email.includeFolders[0]).otheruid;
					// GetFolderFromID takes the entry id first and then the store id; FHMailFolder
					// keeps the entry id in otheruid and the store id in uid.
					currentFolder = oNS.GetFolderFromID(entryID,storeID);
					first = true;
				}
				else
					return false;
			}

			// Repeats while checkItems marks the candidate for skipping because it is excluded or
			// empty. Preferences are written on every pass.
			do
			{
				//Save after every search of a folder
				UserPrefs.email.WritePrefs();
				nextFolderList = currentFolder.Folders; 
				// Sibling count, compared only when currentFolderList is not null.
				friendLevel = (currentFolderList == null) ? 99999:currentFolderList.Count;

				//Only special case out the return the first current non-null folder
				if(first)
				{
					// On the first call the included folder itself is offered before any of its
					// subfolders.
					foundFolder = currentFolder;
					first = false;
				}
				//  If there are subfolders, go down into them
				else if((nextFolderList.Count > 0) && !doingIncluded)
				{
				    // get the contents of the current folderList folder
				    folderIndex.Push(currentFolderIndex);
					// Descending: the walk starts at the first child. For a folder with children A
					// and B, currentFolderIndex becomes 0 and foundFolder is A, which is
					// nextFolderList[1].
					currentFolderIndex = 0;
				    currentFolderList = nextFolderList;
				    foundFolder = nextFolderList[1];
					level++;
				}
				else 
				{
					//We've either gone deep enough into the Outlook folder hierarchy.  We need to 
					//either go to the next friend or go up a level to the parent. If currentFolderList
					//is NULL and there are no child folders, we'll call this a leaf folder
					if((currentFolderList != null) && ((++currentFolderIndex) < friendLevel))
					{
						//Move on to the next friend
						foundFolder = currentFolderList[currentFolderIndex+1];
					}
					//Climb up a level. If we don't do this the algorithm will never complete
					else if((--level) > 0)
					{
						//Go up a level at a time until a parent has a next friend.  Back at the
						//included folder, stay there without going down again, and move on
						do
						{
							// Each pass pops the position the folder had among its siblings and
							// moves one past it. The loop keeps climbing while that position is
							// past the last sibling and level stays above 0.
							currentFolderIndex = ((int)folderIndex.Pop())+1;
							currentFolder = (Outlook.MAPIFolder)currentFolder.Parent;
							currentFolderList = ((Outlook.MAPIFolder)currentFolder.Parent).Folders;
						}while((currentFolderIndex >= currentFolderList.Count) && ((--level) > 0));
						// The climb reached the top with no next sibling. The folder reached is
						// offered with checkItems set. The continue jumps to the loop test, which
						// runs again, and doingIncluded keeps that pass from descending, so it
						// moves on to the next included folder.
						if (currentFolderIndex >= currentFolderList.Count)
						{
							foundFolder = currentFolder;
							currentFolderList = null;
							doingIncluded = true;
							checkItems = true;
							continue;
						}
						foundFolder = currentFolderList[currentFolderIndex+1];
					}
					else
					{
						//If level <= 0, then we've come back to the root and need to go to the next
						//included folder
						do
						{
							//No more included folders, stop
							if(UserPrefs.email.includeFolders.Count <= (++includedFolderIndex))
							{
								UserPrefs.email.WritePrefs();
								return false;
							}

							//Get the next one
							storeID = ((FHMailFolder)UserPrefs.email.includeFolders[includedFolderIndex]).uid;
							entryID = ((FHMailFolder)UserPrefs.email.includeFolders[includedFolderIndex]).otheruid;
							try
							{
								foundFolder = oNS.GetFolderFromID(entryID, storeID);
								// Reading Items makes a folder that cannot be opened throw here.
								// The error is logged and the next included folder is tried.
								foundFolder.Items.GetLast();
							}
							catch (Exception ex)
							{
								foundFolder = null;
								Log.Exception(ex.Message);
							}
							currentFolderList = null;
							// level 0 marks the new root, so the next pass may descend into its
							// subfolders.
							level = 0;
						}while (null == foundFolder);
					}
				}

				//If we're trying to return an excluded folder or one with no contents, return
				//a new item
				checkItems = false;
				doingIncluded = false;
				// Excluded folders are matched on both entry and store id. A match also sets
				// doingIncluded, so the walk moves past the folder without entering its
				// subfolders.
				foreach(FHMailFolder s in UserPrefs.email.excludeFolders)
				{
					if((foundFolder.EntryID == s.otheruid) && (foundFolder.StoreID == s.uid))
					{
						checkItems = true;
						doingIncluded = true;
						break;
					}
				}

				object o;
				try
				{
					// A folder whose last item is null or cannot be read counts as empty and is
					// skipped. Unlike an excluded folder, its subfolders are still visited,
					// because doingIncluded stays false.
					o = foundFolder.Items.GetLast();
				}

				catch
				{
					o = null;
				}

				if(null == o)
				{
					checkItems = true;
				}

				// The skipped candidate becomes the cursor, so the next pass continues from it.
				currentFolder = foundFolder;
			}while (checkItems);

			currentFolder = foundFolder;
			storeID = foundFolder.StoreID;
			oItems = null;
			// Dropping oItems and forcing a collection lets the runtime release the wrapper of the
			// previous folder's Items before the new collection is taken.
			GC.Collect();
			oItems = foundFolder.Items;
			firstMailItem = true;
            of = new OutlookFolder(foundFolder);
			return true;
		}

		public bool skippedFolder(string id)
		{
			if (skippedFolders.Contains(id))
			{
				return true;
			}
			return false;
		}

		private enum OutlookTypes	{	O_MAIL,O_CONTACT,O_NOTE,O_APPOINTMENT,O_JOURNAL,O_TASK};

		public int Index
		{
			get{return oItemIndex;}
		}

        private static string trim(string s)
        {
            return trim(s, 25, 30);
        }
		/// <summary>
		/// Beyond from characters, keeps the first to characters and adds "...". With (25, 30), a
		/// 40-character string becomes 28 characters and a 30-character one stays whole. Null gives
		/// an empty string, and to must not exceed the length of any string longer than from.
		/// </summary>
		public static string trim(string s, int to,int from)
		{
			if (s == null)
			{
				return "";
			}
			if (s.Length > from)
			{
				return s.Substring(0, to) + "...";
			}
			return s;
		}

        /// <summary>
        /// ID is "entry:store". A null ID, a missing part or a failed lookup is logged and gives
        /// null, so callers must test the result.
        /// </summary>
        public Redemption.Attachments Attachments(string ID)
        {
            Redemption.MessageItem msgItem;
            string[] tempID;
            string entryID; 
            string storeID;
            Redemption.Attachments atts;
            
            try
            {
                tempID = ID.Split(':');
                entryID = tempID[0];
                storeID = tempID[1];
                msgItem = Utils.GetItemFromID(entryID, storeID);
                atts = msgItem.Attachments;
            }
			
			catch(Exception ex)
			{
                if (ID == null)
                {
				    Log.Exception(ex.Message + ";  ID = null");
                }
                else
                {
                    Log.Exception(ex.Message + ";  ID = " + ID);
                }
                atts = null;
			}
            return atts;
        }

        /// <summary>
        /// ID has three colon-separated parts. The first two go to GetItemFromID in the order they
        /// appear, and the third indexes Attachments. These parts are parsed outside the try, so a
        /// short or non-numeric ID throws to the caller.
        /// </summary>
        public string writeAttachment(string ID, out string subtitle)
        {
            Redemption.Attachment msgAttach;
            Redemption.MessageItem msgItem;

            string [] tempID = ID.Split(':');
            string storeID = tempID[0];
            string entryID = tempID[1];
            int attach = Convert.ToInt32(tempID[2]);
            subtitle = "";

            try
            {
                msgItem = Utils.GetItemFromID(storeID, entryID);
            }
			
			catch(Exception ex)
			{
                Log.Exception(ex.Message);				
                return "";
			}

            msgAttach = msgItem.Attachments[attach];
            
            // Attachments are saved under the temp folder of Constants.sIndexData, and the full
            // path is returned.
            string fileName = Constants.sIndexData + "\\temp\\";
            string baseFileName = Path.GetFileName(msgAttach.FileName);
            string attachFileName = baseFileName;
            // index marks where the extension starts, or the end when there is none. A three-digit
            // number from 000 to 998 goes there, so report.pdf may become report042.pdf.
            int index = baseFileName.LastIndexOf(".");
            if (index < 0)
            {
                index = baseFileName.Length;
            }
            Random num = new Random();
            // Each retry starts from baseFileName, so suffixes never pile up; the loop ends once
            // the name is free.
            while (File.Exists(fileName + attachFileName))
            {
                string str = num.Next(999).ToString().PadLeft(3, '0');
                attachFileName = baseFileName.Substring( 0, index) + str + baseFileName.Substring(index);
            }
            // Path.GetFullPath resolves any ".." or rooted part of the attachment's name. The save
            // goes ahead only when the result lies strictly inside the temp folder.
            string fullBase = Path.GetFullPath(fileName);
            string fullTarget = Path.GetFullPath(fileName + attachFileName);
            if (!fullTarget.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) || fullTarget.Length <= fullBase.Length)
            {
                Log.Exception("Attachment file name does not resolve inside the temp folder: " + attachFileName);
                return "";
            }
            msgAttach.SaveAsFile(fileName + attachFileName);
            System.IO.FileInfo fileInfo = new FileInfo(fileName + attachFileName);
            fileInfo.Attributes = fileInfo.Attributes | System.IO.FileAttributes.ReadOnly;
            
            // MessageClass such as IPM.Note is split on dots. Part [1] decides whether mail
            // sender, recipients and date go into the subtitle.
            string msgClass = msgItem.MessageClass;
            string[] MCTypes = msgClass.Split('.');
            if(MCTypes[1]=="Note")
            {
                subtitle = "From:" + trim(msgItem.SenderName) + "; To:" + trim(msgItem.To) + "; Date:" + msgItem.CreationTime;
            }
            else
            {
                subtitle = " ";
            }

            return fileName + attachFileName;
            
        }
        
        /// <summary>
        /// Writes one item's text as UTF-8 to txt2Name and returns a display title and subtitle,
        /// choosing the layout by the second dot-separated part of the item's MessageClass. Returns
        /// false, with title and subtitle empty, for a hint not starting with "IP" or an item that
        /// cannot be fetched. An unknown class still returns true, with "Unsupported Outlook item"
        /// as title.
        /// </summary>
        public bool Filter(string ID, string hint, string txt2Name, out string title, out string subtitle)
        {
            using StreamWriter outf = new StreamWriter(txt2Name, false,System.Text.Encoding.UTF8);
            // The output file is already open and truncated at this point, so it exists empty even
            // when this returns false early.
            Redemption.MessageItem msgItem = null;
            // Splitting at the last colon lets the entry part itself contain colons. An ID without
            // a colon makes Substring throw.
            string entryID = ID.Substring(0, ID.LastIndexOf(':'));
            string storeID = ID.Substring(ID.LastIndexOf(':') + 1);
            title = "";
            subtitle = "";

            if (!hint.StartsWith("IP"))
            {
                Log.Msg("Unsupported Outlook type: " + hint);
                subtitle = "";
                title = "";
                return false;
            }

            try
            {
                msgItem = Utils.GetItemFromID(entryID, storeID);
            }
            catch 
            {
                // After a failed lookup, Outlook support is switched off only if no Outlook window
                // is found.
                if  (!OutlookRunning())
                {
                    mailOpened = false;
                    FHMain.EBS.OutlookEnabled = false;                   
                }
                return false;
            }

            string msgClass = msgItem.MessageClass;
            string[] MCTypes = msgClass.Split('.');
            if (MCTypes[1] == "Note")
            {
                // For mail, sender, recipients and body are read through a SafeMailItem wrapping
                // the same item; subject and times come from the item directly.
                SafeMailItem msgSafe = new SafeMailItemClass();
                msgSafe.Item = msgItem;

                outf.WriteLine(Evbedex.Filter.makeTag("From", msgSafe.SenderName));
                outf.WriteLine(Evbedex.Filter.makeTag("To", msgSafe.To));
                outf.WriteLine(Evbedex.Filter.makeTag("Date", msgItem.ReceivedTime.ToString()));
                outf.WriteLine(Evbedex.Filter.makeTag("Subject", msgItem.Subject));
                outf.WriteLine();
                outf.WriteLine(msgSafe.Body);
                // Each branch ends its text with a bracketed marker naming the item kind.
                outf.WriteLine("[{%_item}email{%}] ");
                title = ":[Email]" + trim(msgItem.Subject,40,50);
                subtitle = "From:" + trim(msgSafe.SenderName) + "; To:" + trim(msgSafe.To) + "; Date:" + msgItem.ReceivedTime;
            }
            else if (MCTypes[1] == "Contact")
            {
                // Contact fields are read by MAPI property tag through get_Fields.
                outf.WriteLine(Evbedex.Filter.makeTag("Name", msgItem.get_Fields(MAPIProperties.PR_GIVEN_NAME) + " " + msgItem.get_Fields(MAPIProperties.PR_SURNAME)));
                outf.WriteLine(Evbedex.Filter.makeTag("Email", msgItem.get_Fields(MAPIProperties.PR_EMAIL_ADDRESS).ToString()));
                outf.WriteLine(Evbedex.Filter.makeTag("Company", msgItem.get_Fields(MAPIProperties.PR_COMPANY_NAME).ToString()));
                outf.WriteLine(Evbedex.Filter.makeTag("HomeAddress", msgItem.get_Fields(unchecked((int)0x802B001E)).ToString()));
                outf.WriteLine(Evbedex.Filter.makeTag("BusinessAddress", msgItem.get_Fields(unchecked((int)0x802C001E)).ToString()));
                outf.WriteLine("[{%_item}contact{%}] ");
                title = ":[Outlook Contact]" + msgItem.get_Fields(MAPIProperties.PR_GIVEN_NAME).ToString() + " " + msgItem.get_Fields(MAPIProperties.PR_SURNAME).ToString() + ", " + msgItem.get_Fields(MAPIProperties.PR_COMPANY_NAME).ToString() + " " + msgItem.get_Fields(MAPIProperties.PR_EMAIL_ADDRESS).ToString() + " Primary phone:" + msgItem.get_Fields(MAPIProperties.PR_PRIMARY_TELEPHONE_NUMBER).ToString();
                subtitle = "Primary phone:" + msgItem.get_Fields(MAPIProperties.PR_PRIMARY_TELEPHONE_NUMBER).ToString();
            }
            else if (MCTypes[1] == "StickyNote")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Date: " + msgItem.CreationTime);
                outf.WriteLine("Note: " + msgItem.Body);
                outf.WriteLine("[{%_item}note{%}] ");
                title = ":[Outlook Note]" + trim(msgItem.Subject,40,50);
                subtitle = "Created:" + msgItem.CreationTime;
            }
            else if (MCTypes[1] == "Journal")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Body: " + msgItem.Body);
                outf.WriteLine("Creation Time: " + msgItem.CreationTime);
                outf.WriteLine("[{%_item}journal{%}] ");
                title = ":[Outlook Journal]" + trim(msgItem.Subject,40,50);
                subtitle = "Creation Time:" + msgItem.CreationTime;
            }
            else if (MCTypes[1] == "Task")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Body: " + msgItem.Body);
                outf.WriteLine("Creation Time: " + msgItem.CreationTime);
                outf.WriteLine("[{%_item}task{%}] ");
                title = ":[Outlook Task]" + trim(msgItem.Subject,40,50);
                subtitle = "Creation Time:" + msgItem.CreationTime;
            }
            else if (MCTypes[1] == "Appointment")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Creation Time: " + msgItem.CreationTime);
                outf.WriteLine("Body:" + msgItem.Body);
                outf.WriteLine("Start Time" + msgItem.get_Fields(unchecked((int)0x8001000B)).ToString());
                outf.WriteLine("[{%_item}appointment{%}] ");
                title = ":[Outlook Appt]" + trim(msgItem.Subject,40,50);
                subtitle = "Creation Time:" + msgItem.CreationTime;
            }
            else if (MCTypes[1] == "Schedule")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Body: " + msgItem.Body);
                outf.WriteLine("[{%_item}meeting{%}] ");
                title = ":[Outlook Meeting]" + trim(msgItem.Subject,40,50);
                subtitle = "Creation Time:" + msgItem.CreationTime;
            }

            else if (MCTypes[1] == "Document")
            {
                outf.WriteLine("Subject: " + msgItem.Subject);
                outf.WriteLine("Date: " + msgItem.Body);
                outf.WriteLine("[{%_item}outlookdoc{%}] ");
                title = ":[Outlook Doc]" + trim(msgItem.Subject,40,50);
                subtitle = trim(msgItem.Subject);
            }
            else
            {
                // Unknown classes write nothing but still return true, and the class is logged.
                title = "Unsupported Outlook item";
                subtitle = "Unsupported Outlook item";
                Log.Msg("No filter for type \"" + msgItem.MessageClass + "\"");
            }
            // The early returns rely on the using declaration to close the file.
            outf.Close();
            return true;
        }

        /// <summary>
        /// Releases Redemption's state and logs off only when a namespace was opened. Because oNS
        /// is then null, a second Close only resets the fields.
        /// </summary>
        public void Close()
        {
            if(oNS != null)
            {
                Utils.Cleanup();
                oNS.Logoff();
            }

			oItems = null;
			oNS = null;
        }

        /// <summary>
        /// Requires a successful constructor: unlike Close, it calls Utils and oNS without a null
        /// test, and it leaves oNS set.
        /// </summary>
        public void Logoff()
        {
            Utils.Cleanup();
            oNS.Logoff();
        }

        /// <summary>
        /// Fills ftree with the full hierarchy and returns TreeNodes for the saved include and
        /// exclude folders. Nodes found in the tree carry an OutlookFolder in Tag. Saved entries
        /// left unmatched are looked up by id and added as detached nodes whose Tag is the
        /// MAPIFolder, or null when the lookup fails. Callers therefore see both Tag types.
        /// </summary>
        public void treefolders(TreeNodeCollection ftree, out ArrayList include, out ArrayList exclude)
        {
            includeFolders = new ArrayList(UserPrefs.email.includeFolders);
            excludeFolders = new ArrayList(UserPrefs.email.excludeFolders);
            treefolders(new OutlookFolders(oNS.Folders), 0, ftree);
            Microsoft.Office.Interop.Outlook.MAPIFolder m;
            foreach (FHMailFolder f in includeFolders)
            {
                TreeNode n = new TreeNode(f.folderName);
                try
                {
                    m = oNS.GetFolderFromID(f.otheruid, f.uid);
                }
                catch
                {
                    m = null;
                }
                n.Tag = m;
                incFolders.Add(n);
            }
            foreach (FHMailFolder f in excludeFolders)
            {
                TreeNode n = new TreeNode(f.folderName);
                try
                {
                    m = oNS.GetFolderFromID(f.otheruid, f.uid);
                }
                catch
                {
                    m = null;
                }
                n.Tag = m;
                excFolders.Add(n);
            }
            include = incFolders;
            exclude = excFolders;
        }

        /// <summary>
        /// Recursive step. Level 0 reads top-level folders through GetFoldersTop, deeper levels
        /// through a MAPI table via GetFolders. A folder whose setup throws is left out along with
        /// its subtree. A subtree that fails to open is dropped silently while its parent node
        /// stays.
        /// </summary>
        private void treefolders(OutlookFolders folders, int level, TreeNodeCollection ftree)
        {
            if (folders.Count == 0)
            {
                return;
            }

            if (level == 0)
            {
                folders.GetFoldersTop();
            }
            else
            {
                folders.GetFolders();
            }

            OutlookFolder subFolder;
            while (folders.NextFolder(out subFolder))
            {
                TreeNode n;
                string name;
                try
                {
                    name = subFolder.Name;
                    n = new TreeNode(name);

                    if (level < 1)
                    {
                        n.SelectedImageIndex = n.ImageIndex = 3;
                    }
    
                    n.Tag = subFolder;

                    setImage(n, level);

                    incExc(n);
                }

                catch
                {
                    continue;
                }

                ftree.Add(n);
                Microsoft.Office.Interop.Outlook.MAPIFolder sf;
                // Only folders flagged as having subfolders are opened through Folder(oNS, out sf)
                // and recursed into.
                if (subFolder.Subfolders && subFolder.Folder(oNS, out sf))
                {
                    try
                    {
                        treefolders(new OutlookFolders(sf.Folders), level + 1, n.Nodes);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Matches on entry id only. A hit adds the node to incFolders or excFolders and removes
        /// that saved entry, so treefolders does not add it again as a detached node.
        /// </summary>
        private void incExc(TreeNode n)
        {
            int index = -1;
            foreach (FHMailFolder f in includeFolders)
            {
                if (((OutlookFolder)n.Tag).EntryID == f.otheruid)
                {
                    incFolders.Add(n);
                    index = includeFolders.IndexOf(f);
                    break;
                }
            }
            if (index >= 0)
            {
                includeFolders.RemoveAt(index);
            }
            index = -1;
            foreach (FHMailFolder f in excludeFolders)
            {
                if (((OutlookFolder)n.Tag).EntryID == f.otheruid)
                {
                    excFolders.Add(n);
                    index = excludeFolders.IndexOf(f);
                    break;
                }
            }
            if (index >= 0)
            {
                excludeFolders.RemoveAt(index);
            }
        }

        /// <summary>
        /// Level 0 folders use 12; below that Inbox, Sent Items and Outbox get their own values,
        /// and all others 3. The value is multiplied by 3, so Inbox gives ImageIndex 39.
        /// </summary>
        private void setImage(TreeNode n, int level)
        {
            int image;
            OutlookFolder o = (OutlookFolder)n.Tag;
            switch (level)
            {
                case 0:
                    image = 12;
                    break;
                default:
                    if (o.Name == "Inbox")
                    {
                        image = 13;
                    }
                    else if (o.Name == "Sent Items")
                    {
                        image = 14;
                    }
                    else if (o.Name == "Outbox")
                    {
                        image = 9;
                    }
                    else
                    {
                        image = 3;
                    }
                    break;
            }

            n.SelectedImageIndex = n.ImageIndex = image * 3;
        }

        public int FolderIndex
        {
            get
            {
                return includedFolderIndex;
            }
        }
    }

    /// <summary>
    /// Enumerates one Folders collection as rows of the seven Columns properties and hands them out
    /// one at a time as OutlookFolder values. GetFoldersTop or GetFolders must run first to fill
    /// MAPITableFRows; NextFolder is then called until it returns false.
    /// </summary>
    public class OutlookFolders
    {
        private string name_;
        private string EntryID_;
        private string StoreID_;
        private object[] StoreIDBytes_;
        private bool subfolders_;
        private string type_;
        private int count_;
        private Outlook.MAPIFolder folder;
        private Outlook.Folders folders;
        
        /// <summary>
        /// Row layout shared by both loaders. NextFolder reads positions 0–5 by index, so the order
        /// must match the casts there.
        /// </summary>
        private int[] Columns = new int[7]
		{
			MAPIProperties.PR_ENTRYID
		   ,MAPIProperties.PR_STORE_ENTRYID
		   ,MAPIProperties.PR_DISPLAY_NAME
		   ,MAPIProperties.PR_CONTAINER_CLASS
		   ,MAPIProperties.PR_CONTENT_COUNT
		   ,MAPIProperties.PR_SUBFOLDERS
		   ,MAPIProperties.PR_LONGTERM_ENTRYID_FROM_TABLE
		};
       
        private object MAPITableRows;
        private int RowCount;
        private int RowIndex;
        
        /// <summary>
        /// Array of row arrays filled by either loader; FRowIndex is the row NextFolder last
        /// returned.
        /// </summary>
        private object MAPITableFRows;
        private int FRowCount;
        private int FRowIndex;
        private bool firstTime;
        private bool FfirstTime;
        private string ItemID_;
        Redemption.MAPIUtils Utils;
        
        public OutlookFolders(Outlook.Folders folders)
        {
            this.folders = folders;
            // count_ holds the collection size, which treefolders tests before loading, until
            // NextFolder overwrites it with a row's item count.
            this.count_ = folders.Count;
            this.Utils = new MAPIUtilsClass();            
        }

        /// <summary>
        /// Builds rows by hand through one Redemption MAPIFolder wrapper instead of a MAPI table,
        /// using Outlook's folder Name for position 2.
        /// </summary>
        public void GetFoldersTop()
        {        
            object[] rows = new object[folders.Count];
            this.MAPITableFRows = rows;
            int i = 0;
			Redemption.MAPIFolder rFolder = new MAPIFolderClass();
            foreach(Outlook.MAPIFolder folder in folders)
            {
                        // The wrapper is re-pointed at each folder, so its Fields reads belong to
                        // the current folder.
                        rFolder.Item = folder;
                        object[] row = new object[7];
                        rows[i] = row;
                        row[0] = rFolder.Fields[Columns[0]];
                        row[1] = rFolder.Fields[Columns[1]];
                        row[2] = folder.Name;
                        row[3] = rFolder.Fields[Columns[3]];
                        row[4] = rFolder.Fields[Columns[4]];
                        row[5] = rFolder.Fields[Columns[5]];
                        row[6] = rFolder.Fields[Columns[6]];
                i++;
            }
            this.FRowIndex = 0;
            this.FRowCount = folders.Count;
            this.FfirstTime = true;
        }

        public void GetFolders()
        {
            Redemption.MAPITable rTable = new MAPITableClass();
            rTable.Item = folders;
			Redemption.MAPIFolder rFolder = new MAPIFolderClass();
            rTable.Columns = Columns;
            rTable.GoToFirst();
            // Reads every row of the collection's table in one GetRows call, starting from the
            // first row.
            this.MAPITableFRows = rTable.GetRows(rTable.RowCount);
            this.FRowIndex = 0;
            this.FRowCount = ((Array)this.MAPITableFRows).Length;
            this.FfirstTime = true;
        }

        /// <summary>
        /// The first call returns row 0 and later calls advance first, so each row is returned
        /// once. With two rows, the calls give row 0, row 1, then false.
        /// </summary>
        public bool NextFolder(out OutlookFolder f)
        {
            f = null;
            if (this.FfirstTime)
            {
                this.FfirstTime = false;
                if (this.FRowCount == 0)
                {
                    return false;
                }
            }
            else
            {
                this.FRowIndex++;
                if (this.FRowIndex >= this.FRowCount)
                {
                    return false;
                }
            }

            Array theRow = (Array)((Array)MAPITableFRows).GetValue(FRowIndex);
            
            try
            {
                // A row with no entry id gets empty ids, a zero count and subfolders_ false.
                if (theRow.GetValue(0) != null)
                {
                    // Binary ids are turned into strings with HrArrayToString, and the raw store
                    // id array is kept as well.
                    EntryID_ = Utils.HrArrayToString(theRow.GetValue(0));
                    StoreID_ = Utils.HrArrayToString(theRow.GetValue(1));
                    StoreIDBytes_ = (object[])theRow.GetValue(1);
                    try
                    {
                        name_ = (string)theRow.GetValue(2);
                    }
                    catch
                    {
                        name_ = "";
                    }
                    try
                    {
                        type_ = (string)theRow.GetValue(3);
                    }
                    catch
                    {
                        // A missing container class is taken as IPF.Note.
                        type_ = "IPF.Note";
                    }
                    count_ = (int)theRow.GetValue(4);
                    subfolders_ = (bool)theRow.GetValue(5);
                }
                else
                {
                    EntryID_ = "";
                    StoreID_ = "";
                    
                    try
                    {
                        name_ = (string)theRow.GetValue(2);
                    }
                    catch
                    {
                        name_ = "";
                    }
          
                    type_ = "";
                    count_ = 0;
                    subfolders_ = false;
                }
                
            }
            catch (Exception) 
            {
                // Only the name is cleared here; the other fields keep the values of the previous
                // row.
                name_ = "";
            }
            
            f = new OutlookFolder(name_, EntryID_, StoreID_, StoreIDBytes_, subfolders_, type_, count_);
            return true;
        }

        public string Name
        {
            get
            {
                return this.name_;
            }
        }

        public string EntryID
        {
            get
            {
                return this.EntryID_;
            }
        }

        public string StoreID
        {
            get
            {
                return this.StoreID_;
            }
        }
        public bool Subfolders
        {
            get
            {
                return this.subfolders_;
            }
        }

        public string Type
        {
            get
            {
                return this.type_;
            }
        }

        public int Count
        {
            get
            {
                return this.count_;
            }
        }
    }
}
