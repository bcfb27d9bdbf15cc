// Stand-in for the Redemption host library (a COM library over MAPI), over an .eml store:
// Redemption is a host program that this machine does not have. Only the types and members that
// the program calls are here, reading the mail store of stubs/Outlook/EmlStore.cs (root:
// environment variable MIDADOR_MAILSTORE, default ~/MailStore). Redemption/_SafeItemClass.cs (a COM
// class whose extern members only a registered COM server can run) implements _ISafeItem and
// _SafeItem declared here; the program never creates one.
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
	public interface _ISafeItem
	{
		int GetIDsFromNames(string GUID, object ID);
		void Send();
		void Import(string Path, int Type);
		void SaveAs(string Path, object Type);
		void CopyTo(object Item);
	}

	public interface _SafeItem : _ISafeItem
	{
	}

	public interface MAPIUtils
	{
		MessageItem GetItemFromID(string EntryID, string StoreID);
		string HrArrayToString(object InputArray);
		void Cleanup();
	}

	public class MAPIUtilsClass : MAPIUtils
	{
		public MessageItem GetItemFromID(string EntryID, string StoreID)
		{
			return new MessageItem(new EmlMessage(EmlStore.MessageFromIDs(EntryID, StoreID)));
		}

		/// <summary>
		/// A binary value (array of bytes) as upper-case hex.
		/// </summary>
		public string HrArrayToString(object InputArray)
		{
			return EmlStore.Hex((Array)InputArray);
		}

		public void Cleanup()
		{
		}
	}

	public class MessageItem
	{
		internal readonly EmlMessage Message;

		internal MessageItem(EmlMessage message)
		{
			Message = message;
		}

		public string MessageClass
		{
			get { return Message.MessageClass; }
		}

		public string Subject
		{
			get { return Message.Subject; }
		}

		public string SenderName
		{
			get { return Message.SenderName; }
		}

		public string To
		{
			get { return Message.To; }
		}

		public string Body
		{
			get { return Message.Body; }
		}

		public DateTime CreationTime
		{
			get { return Message.Received; }
		}

		public DateTime ReceivedTime
		{
			get { return Message.Received; }
		}

		public Attachments Attachments
		{
			get { return new Attachments(Message); }
		}

		/// <summary>
		/// A MAPI property by tag; null for one the message does not have.
		/// </summary>
		public object get_Fields(int PropTag)
		{
			return Message.Field(PropTag);
		}
	}

	/// <summary>
	/// A message's attachments, 1-based.
	/// </summary>
	public class Attachments
	{
		readonly EmlMessage message;

		internal Attachments(EmlMessage message)
		{
			this.message = message;
		}

		public int Count
		{
			get { return message.Parts.Count; }
		}

		public Attachment this[int Index]
		{
			get
			{
				if (Index < 1 || Index > message.Parts.Count)
					throw new IndexOutOfRangeException("Attachment index " + Index + " is not between 1 and " + message.Parts.Count + ".");
				return new Attachment(message, Index - 1);
			}
		}
	}

	public class Attachment
	{
		readonly EmlMessage message;
		readonly int index;

		internal Attachment(EmlMessage message, int index)
		{
			this.message = message;
			this.index = index;
		}

		public string FileName
		{
			get { return message.AttachmentName(index); }
		}

		public void SaveAsFile(string Path)
		{
			message.SaveAttachment(index, Path);
		}
	}

	public interface SafeMailItem
	{
		object Item { get; set; }
		string SenderName { get; }
		string To { get; }
		string Body { get; }
	}

	/// <summary>
	/// Reads a message given as Item.
	/// </summary>
	public class SafeMailItemClass : SafeMailItem
	{
		MessageItem item;

		public object Item
		{
			get { return item; }
			set
			{
				if (!(value is MessageItem))
					throw new ArgumentException("Item must be a message of this store.");
				item = (MessageItem)value;
			}
		}

		public string SenderName
		{
			get { return item.SenderName; }
		}

		public string To
		{
			get { return item.To; }
		}

		public string Body
		{
			get { return item.Body; }
		}
	}

	public interface MAPIFolder
	{
		object Item { get; set; }
		FolderFields Fields { get; }
	}

	/// <summary>
	/// The properties of the folder given as Item, read as Fields[tag].
	/// </summary>
	public class MAPIFolderClass : MAPIFolder
	{
		Microsoft.Office.Interop.Outlook.MAPIFolder folder;

		public object Item
		{
			get { return folder; }
			set
			{
				if (!(value is Microsoft.Office.Interop.Outlook.MAPIFolder))
					throw new ArgumentException("Item must be a folder of this store.");
				folder = (Microsoft.Office.Interop.Outlook.MAPIFolder)value;
			}
		}

		public FolderFields Fields
		{
			get { return new FolderFields(folder.Rel); }
		}
	}

	public class FolderFields
	{
		readonly string rel;

		internal FolderFields(string rel)
		{
			this.rel = rel;
		}

		/// <summary>
		/// A MAPI property by tag; null for one the folder does not have.
		/// </summary>
		public object this[int PropTag]
		{
			get { return EmlStore.FolderField(rel, PropTag); }
		}
	}

	public interface MAPITable
	{
		object Item { get; set; }
		object Columns { get; set; }
		void GoToFirst();
		int RowCount { get; }
		object GetRows(int Count);
	}

	/// <summary>
	/// The contents table of Item: the folders of a Folders, or the messages of an Items. Each row
	/// holds the values of Columns (property tags) in their order.
	/// </summary>
	public class MAPITableClass : MAPITable
	{
		object item;
		string[] rels = new string[0];
		bool messages;
		int[] columns = new int[0];
		int position;

		public object Item
		{
			get { return item; }
			set
			{
				if (value is Folders)
				{
					rels = ((Folders)value).Rels;
					messages = false;
				}
				else if (value is Items)
				{
					rels = ((Items)value).Rels;
					messages = true;
				}
				else
				{
					throw new ArgumentException("Item must be the Folders or Items of a folder of this store.");
				}
				item = value;
				position = 0;
			}
		}

		public object Columns
		{
			get { return columns; }
			set
			{
				Array tags = (Array)value;
				columns = new int[tags.Length];
				for (int i = 0; i < tags.Length; i++)
					columns[i] = Convert.ToInt32(tags.GetValue(i));
			}
		}

		public void GoToFirst()
		{
			position = 0;
		}

		public int RowCount
		{
			get { return rels.Length; }
		}

		/// <summary>
		/// Up to Count rows from the current one on, each an array of column values.
		/// </summary>
		public object GetRows(int Count)
		{
			List<object> rows = new List<object>();
			for (; Count > 0 && position < rels.Length; Count--, position++)
			{
				object[] row = new object[columns.Length];
				EmlMessage message = messages ? new EmlMessage(rels[position]) : null;
				for (int c = 0; c < columns.Length; c++)
				{
					row[c] = messages ? message.Field(columns[c]) : EmlStore.FolderField(rels[position], columns[c]);
				}
				rows.Add(row);
			}
			return rows.ToArray();
		}
	}
}
