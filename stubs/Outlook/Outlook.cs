// Stand-in for the Outlook host library (Microsoft.Office.Interop.Outlook), over an .eml store:
// Outlook is a host program that this machine does not have. Only the types and members that the
// program calls are here, reading the mail store of stubs/Outlook/EmlStore.cs (root: environment
// variable MIDADOR_MAILSTORE, default ~/MailStore). Outlook is "running" while that root exists.
// Showing a message or folder, which opens an Outlook window, is recorded instead: a line appended
// to shown.log in the store root. Reply, Reply All and Forward make the new message as Outlook
// does (subject prefix RE: / FW:, recipients, the original quoted below) and show it the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
	/// <summary>
	/// In the order the program tests the kinds; olMailItem is not the default value, so an item
	/// whose type was not read yet is not taken for mail.
	/// </summary>
	public enum OlItemType
	{
		olPostItem,
		olMailItem,
		olContactItem,
		olAppointmentItem,
		olTaskItem,
		olJournalItem,
		olDistributionListItem,
		olNoteItem
	}

	// Item kinds that an .eml store never holds; the program only tests items against them.
	public interface PostItem { }
	public interface ContactItem { }
	public interface AppointmentItem { }
	public interface TaskItem { }
	public interface JournalItem { }
	public interface DistListItem { }
	public interface NoteItem { }

	/// <summary>
	/// An item's attachments; the program only names the type.
	/// </summary>
	public class Attachments
	{
		internal Attachments()
		{
		}
	}

	public class Application
	{
		/// <summary>
		/// The window Outlook shows (here: the store root), or null when Outlook is not running.
		/// </summary>
		public object ActiveWindow()
		{
			return EmlStore.Running ? new DirectoryInfo(EmlStore.Root) : null;
		}

		public void Quit()
		{
		}

		public NameSpace GetNamespace(string Type)
		{
			if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Unknown namespace type: " + Type);
			return new NameSpace();
		}
	}

	public class NameSpace
	{
		internal NameSpace()
		{
		}

		/// <summary>
		/// The top folders: one for each store.
		/// </summary>
		public Folders Folders
		{
			get { return new Folders(EmlStore.SubFolders("")); }
		}

		public MAPIFolder GetFolderFromID(string EntryIDFolder, string EntryIDStore)
		{
			return new MAPIFolder(EmlStore.FolderFromIDs(EntryIDFolder, EntryIDStore));
		}

		public object GetItemFromID(string EntryIDItem, string EntryIDStore)
		{
			return new MailItem(new EmlMessage(EmlStore.MessageFromIDs(EntryIDItem, EntryIDStore)));
		}

		public void Logoff()
		{
		}
	}

	public class MAPIFolder
	{
		internal readonly string Rel;

		internal MAPIFolder(string rel)
		{
			Rel = rel;
		}

		public string Name
		{
			get { return EmlStore.Name(Rel); }
		}

		public string EntryID
		{
			get { return EmlStore.Hex(EmlStore.FolderId(Rel)); }
		}

		public string StoreID
		{
			get { return EmlStore.Hex(EmlStore.StoreId(Rel)); }
		}

		public Folders Folders
		{
			get { return new Folders(EmlStore.SubFolders(Rel)); }
		}

		public Items Items
		{
			get { return new Items(EmlStore.Messages(Rel)); }
		}

		/// <summary>
		/// The folder above; for a store's top folder, the namespace.
		/// </summary>
		public object Parent
		{
			get
			{
				string parent = EmlStore.ParentOf(Rel);
				if (parent.Length == 0)
					return new NameSpace();
				return new MAPIFolder(parent);
			}
		}

		public void Display()
		{
			EmlStore.Shown("folder", EntryID, Rel);
		}
	}

	/// <summary>
	/// Folders of one level, 1-based as in Outlook.
	/// </summary>
	public class Folders : IEnumerable
	{
		internal readonly string[] Rels;

		internal Folders(string[] rels)
		{
			Rels = rels;
		}

		public int Count
		{
			get { return Rels.Length; }
		}

		public MAPIFolder this[int Index]
		{
			get
			{
				if (Index < 1 || Index > Rels.Length)
					throw new IndexOutOfRangeException("Folder index " + Index + " is not between 1 and " + Rels.Length + ".");
				return new MAPIFolder(Rels[Index - 1]);
			}
		}

		public IEnumerator GetEnumerator()
		{
			foreach (string rel in Rels)
				yield return new MAPIFolder(rel);
		}
	}

	/// <summary>
	/// The messages of one folder.
	/// </summary>
	public class Items
	{
		internal readonly string[] Rels;

		internal Items(string[] rels)
		{
			Rels = rels;
		}

		public object GetLast()
		{
			if (Rels.Length == 0)
				return null;
			return new MailItem(new EmlMessage(Rels[Rels.Length - 1]));
		}
	}

	/// <summary>
	/// A message of the store, or a new one made by Reply, ReplyAll or Forward.
	/// </summary>
	public class MailItem
	{
		readonly EmlMessage stored;		// null for a new message
		readonly string action;			// what made a new message: "reply", "reply all", "forward"
		readonly string subject;
		readonly InternetAddressList from;
		readonly InternetAddressList replyTo;
		readonly InternetAddressList to;
		readonly InternetAddressList cc;
		readonly DateTime sent;
		readonly string body;
		readonly List<string> attachments;

		internal MailItem(EmlMessage message)
		{
			stored = message;
			subject = message.Subject;
			from = message.Mime.From;
			if (from.Count == 0 && message.Mime.Sender != null)
				from = new InternetAddressList(new InternetAddress[] { message.Mime.Sender });
			replyTo = message.Mime.ReplyTo;
			to = message.Mime.To;
			cc = message.Mime.Cc;
			sent = message.Sent;
			body = message.Body;
			attachments = new List<string>();
			for (int i = 0; i < message.Parts.Count; i++)
				attachments.Add(message.AttachmentName(i));
		}

		MailItem(string action, string subject, InternetAddressList to, InternetAddressList cc, string body, List<string> attachments)
		{
			this.action = action;
			this.subject = subject;
			this.from = new InternetAddressList();
			this.replyTo = new InternetAddressList();
			this.to = to;
			this.cc = cc;
			this.sent = DateTime.Now;
			this.body = body;
			this.attachments = attachments;
		}

		/// <summary>
		/// The folder that holds a stored message; a new message is in no folder yet.
		/// </summary>
		public object Parent
		{
			get { return stored == null ? null : new MAPIFolder(EmlStore.ParentOf(stored.Rel)); }
		}

		public void Display()
		{
			if (stored != null)
			{
				EmlStore.Shown("message", EmlStore.Hex(EmlStore.MessageId(stored.Rel)), EmlStore.ParentOf(stored.Rel),
					"Subject: " + subject, "From: " + EmlStore.Addresses(from), "To: " + EmlStore.Addresses(to));
			}
			else
			{
				EmlStore.Shown(action, "Subject: " + subject, "To: " + EmlStore.Addresses(to),
					"Cc: " + EmlStore.Addresses(cc), "Attachments: " + string.Join("; ", attachments.ToArray()));
			}
		}

		/// <summary>
		/// To the sender (or the Reply-To addresses), without the attachments.
		/// </summary>
		public MailItem Reply()
		{
			InternetAddressList rto = new InternetAddressList();
			AddNew(rto, replyTo.Count > 0 ? replyTo : from, null);
			return new MailItem("reply", Prefixed("RE: "), rto, new InternetAddressList(), Quoted(), new List<string>());
		}

		/// <summary>
		/// To the sender and the other To recipients, with the Cc recipients kept as Cc.
		/// </summary>
		public MailItem ReplyAll()
		{
			InternetAddressList rto = new InternetAddressList();
			AddNew(rto, replyTo.Count > 0 ? replyTo : from, null);
			AddNew(rto, to, null);
			InternetAddressList rcc = new InternetAddressList();
			AddNew(rcc, cc, rto);
			return new MailItem("reply all", Prefixed("RE: "), rto, rcc, Quoted(), new List<string>());
		}

		/// <summary>
		/// To no one yet, with the attachments.
		/// </summary>
		public MailItem Forward()
		{
			return new MailItem("forward", Prefixed("FW: "), new InternetAddressList(), new InternetAddressList(), Quoted(), new List<string>(attachments));
		}

		/// <summary>
		/// A reply to a reply keeps its one RE:; FW: is always added.
		/// </summary>
		string Prefixed(string prefix)
		{
			if (prefix == "RE: " && subject.StartsWith("RE:", StringComparison.OrdinalIgnoreCase))
				return subject;
			return prefix + subject;
		}

		/// <summary>
		/// Adds each mailbox of list whose address is not yet in target (nor in other).
		/// </summary>
		static void AddNew(InternetAddressList target, InternetAddressList list, InternetAddressList other)
		{
			foreach (MailboxAddress box in list.Mailboxes)
			{
				if (!Has(target, box) && (other == null || !Has(other, box)))
					target.Add(box);
			}
		}

		static bool Has(InternetAddressList list, MailboxAddress box)
		{
			foreach (MailboxAddress b in list.Mailboxes)
			{
				if (string.Equals(b.Address, box.Address, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The body of a reply or forward: an empty start, then the original below its header.
		/// </summary>
		string Quoted()
		{
			string text = "\r\n\r\n-----Original Message-----\r\n"
				+ "From: " + EmlStore.Addresses(from) + "\r\n"
				+ "Sent: " + sent.ToLongDateString() + " " + sent.ToShortTimeString() + "\r\n"
				+ "To: " + EmlStore.Addresses(to) + "\r\n";
			if (cc.Count > 0)
				text += "Cc: " + EmlStore.Addresses(cc) + "\r\n";
			return text + "Subject: " + subject + "\r\n\r\n" + body;
		}
	}
}
