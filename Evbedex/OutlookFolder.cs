/*
 * Wraps an Outlook MAPI folder and walks its messages through a Redemption MAPI table. One
 * constructor takes a live folder and supports item iteration. The other holds only stored folder
 * details and derives PSTPath from the store ID bytes. GetItems must run before NextItem, and
 * NextItem must return true before any Item property is read, since every Item property indexes
 * the loaded rows at RowIndex. Entry and store IDs come back as byte arrays, and the MAPIUtils
 * helper turns them into strings.
 */
using System;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;

namespace Evbedex
{
	public class OutlookFolder
	{
		private string name_;
		private string EntryID_;
		private string StoreID_;
		/// <summary>
		/// Raw store ID bytes. getPST unboxes each element as a byte, so every element from offset
		/// 57 on must be a boxed byte.
		/// </summary>
		private Object[] StoreIDBytes_;
		private string PSTPath_;
		private bool subfolders_;
		private string type_;
		private int count_;

		Outlook.MAPIFolder folder;
		/// <summary>
		/// Rows loaded by GetItems, held as an array of rows; each row holds its values in the
		/// column order set there.
		/// </summary>
		Object MAPITableRows;
		Int32 RowCount;
		/// <summary>
		/// Current row. NextItem advances it, and every Item property reads this row.
		/// </summary>
		Int32 RowIndex;
		String ItemID_;

		MAPIUtils Utils;

		public OutlookFolder(Outlook.MAPIFolder folder)
		{
			this.folder = folder;
			RowIndex = 0;
			RowCount = 0;
			firstTime = true;
			Utils = new MAPIUtilsClass();
			name_ = folder.Name;
		}

		/// <summary>
		/// Leaves folder unset, so GetItems can only run on instances made by the other
		/// constructor.
		/// </summary>
		public OutlookFolder(string name, string entryID, string storeID, Object[] storeIDBytes, bool subfolders, string type, int count)
		{
			name_  = name;
			EntryID_ = entryID;
			StoreID_ = storeID;
			StoreIDBytes_ = storeIDBytes;
			subfolders_ = subfolders;
			type_ = type;
			count_ = count;
			RowIndex = 0;
			RowCount = 0;
			firstTime = true;
			Utils = new MAPIUtilsClass();
			PSTPath_ = getPST();
		}

        /// <summary>
        /// Copies the store ID bytes from offset 57 onward to the start of a 500-byte buffer and
        /// decodes the buffer as ASCII. Unused buffer bytes stay zero and decode as NUL characters
        /// at the end of the string.
        /// </summary>
        private string getPST()
        {
            byte[] store = new byte[500];
            for (int i = 57; i < StoreIDBytes_.Length; i++)
            {
                store.SetValue((byte)StoreIDBytes_.GetValue(i), i - 57);
            }
            return System.Text.Encoding.ASCII.GetString(store);
        }

		/// <summary>
		/// Reopens the folder from its stored IDs through the given namespace; any failure yields
		/// false with f set to null.
		/// </summary>
		public bool Folder(Outlook.NameSpace oNS, out Outlook.MAPIFolder f)
		{
			try
			{
				f = oNS.GetFolderFromID(EntryID_, StoreID_);
				return true;
			}
			catch
			{
				f = null;
				return false;
			}
		}


		public string Name
		{
			get { return name_;  }
		}

		public string EntryID
		{
			get { return EntryID_; }
		}

		public string StoreID
		{
			get { return StoreID_; }
		}

		public string PSTPath
		{
			get { return PSTPath_; }
		}

		public bool Subfolders
		{
			get { return subfolders_; }
		}

		public string Type
		{
			get { return type_; }
		}

		public int Count
		{
			get { return count_; }
		}

		public void GetItems()
		{
			MAPITable mapiTable = new MAPITableClass();

			mapiTable.Item = folder.Items;

			// This column order fixes the row index each Item property reads: 0 entry ID, 1 store
			// ID, 2 subject, 3 size, 4 has-attachment flag, 5 creation time, 6 message class.
			Object columns = new int[] { MAPIProperties.PR_ENTRYID, MAPIProperties.PR_STORE_ENTRYID, MAPIProperties.PR_SUBJECT, MAPIProperties.PR_MESSAGE_SIZE,
			                             MAPIProperties.PR_HASATTACH, MAPIProperties.PR_CREATION_TIME, MAPIProperties.PR_MESSAGE_CLASS};

			mapiTable.Columns = columns;

			mapiTable.GoToFirst();

			// Fetches every row in one call, starting from the first row because of GoToFirst.
			MAPITableRows = mapiTable.GetRows(mapiTable.RowCount);
			RowIndex = 0;
			RowCount = ((Array)MAPITableRows).Length;
            // Resetting firstTime restarts iteration, so the next NextItem call reports row 0
            // again.
            firstTime = true;
		}

        Object MAPITableFRows;
        Int32 FRowCount;
        Int32 FRowIndex;
        Boolean firstTime, FfirstTime;

        public Int32 ItemCount
        {
            get { return RowCount; }
        }

        /// <summary>
        /// The first call stays on row 0, and each later call advances one row. With 3 rows the
        /// calls return true (row 0), true (row 1), true (row 2), then false as RowIndex reaches 3.
        /// With no rows the first call returns false. ItemID_ is cached for each row reached.
        /// </summary>
        public Boolean NextItem()
        {
            if (firstTime)
            {
                firstTime = false;

                if (RowCount == 0)
                {
                    return false;
                }
                ItemID_ = ItemEntryID + ":" + ItemStoreID;
                return true;
            }

            RowIndex++;

            if (RowIndex < RowCount)
            {
                ItemID_ = ItemEntryID + ":" + ItemStoreID;
                return true;
            }

            return false;
        }


		public Int32 ItemIndex
		{
			get { return RowIndex; }
		}

		public string ItemSubjectTrim
		{
			get { return OutlookMail.trim(ItemSubject, 35, 40); }
		}

		public string ItemSubject
		{
			get
			{
				Array row;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				// Any failure reading or casting the subject yields an empty string.
				try
				{
					return (String)row.GetValue(2);
				}
				catch
				{
					return "";
				}
			}
		}

		public string ItemMessageClass
		{
			get
			{
				Array row;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				return (String)row.GetValue(6);
			}
		}

		public Int32 ItemSize
		{
			get
			{
				Array row;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				return (Int32)row.GetValue(3);
			}
		}

        /// <summary>
        /// Set by NextItem as the entry ID and store ID joined by a colon, not re-read from the
        /// current row.
        /// </summary>
        public String ItemID
        {
            get
            {
                return ItemID_;
            }
        }

		public string ItemEntryID
		{
			get
			{
				Array row, item;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				item =(Array) row.GetValue(0);
				return Utils.HrArrayToString(item);
			}
		}

		public string ItemStoreID
		{
			get
			{
				Array row, store;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				store = (Array)row.GetValue(1);
				return Utils.HrArrayToString(store);
			}
		}

		/// <summary>
		/// Opens the full message from the current row's IDs; GetAttachments goes through it.
		/// </summary>
		private MessageItem GetItem()
		{
			return Utils.GetItemFromID(ItemEntryID, ItemStoreID);
		}

		public Attachments GetAttachments()
		{
			return GetItem().Attachments;
		}

		public DateTime ItemCreationTime
		{
			get
			{
				Array row;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				return (DateTime)row.GetValue(5);
			}
		}

		public Boolean ItemHasAttachments
		{
			get
			{
				Array row;
				row = (Array)((Array)MAPITableRows).GetValue(RowIndex);
				return (Boolean)row.GetValue(4);
			}
		}



	}
}
