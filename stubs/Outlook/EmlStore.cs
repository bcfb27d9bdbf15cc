// Stand-in for the Outlook / Redemption host library, over an .eml store: the mail store on disk
// that both stand-ins (stubs/Outlook/Outlook.cs, stubs/Redemption/Redemption.cs) read. Outlook and
// Redemption are host programs that this machine does not have; this file is not part of them.
//
// The store root is the environment variable MIDADOR_MAILSTORE, or the folder MailStore in the
// user's home when it is unset or empty. The root existing is Outlook running. Its layout:
//   <root>/<store>/                each folder directly under the root is a store (a top folder
//                                  of the namespace, as Outlook lists "Personal Folders")
//   <root>/<store>/<folder>/...    mail folders, nested to any depth
//   <root>/<store>/.../<name>.eml  one message per file (RFC 822 / MIME), parsed with MimeKit
//   <root>/shown.log               one line appended each time Outlook is asked to show a message,
//                                  a folder or a new reply / reply-all / forward
// Names starting with '.' are left out. Entry and store IDs are bytes 00 00 00 00, a kind byte
// ('S' store, 'F' folder, 'M' message) and the path below the root in UTF-8 with '/' between
// names; as strings they are upper-case hex, so they stay the same from run to run while the
// files stay where they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using MimeKit;
using MimeKit.Text;
using MimeKit.Utils;

namespace Microsoft.Office.Interop.Outlook
{
	internal static class EmlStore
	{
		internal const string RootVariable = "MIDADOR_MAILSTORE";
		internal const string ShownLog = "shown.log";

		const byte KIND_STORE = (byte)'S';
		const byte KIND_FOLDER = (byte)'F';
		const byte KIND_MESSAGE = (byte)'M';
		const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
		const int MAPI_E_INVALID_ENTRYID = unchecked((int)0x80040107);

		static readonly object shownLock = new object();

		internal static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable(RootVariable);
				if (string.IsNullOrEmpty(root))
				{
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MailStore");
				}
				return Path.GetFullPath(root);
			}
		}

		internal static bool Running
		{
			get { return Directory.Exists(Root); }
		}

		internal static string FullPath(string rel)
		{
			return rel.Length == 0 ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Folders inside a folder ("" for the root, whose folders are the stores), sorted by name.
		/// </summary>
		internal static string[] SubFolders(string rel)
		{
			List<string> list = new List<string>();
			DirectoryInfo dir = new DirectoryInfo(FullPath(rel));
			if (dir.Exists)
			{
				foreach (DirectoryInfo sub in dir.GetDirectories())
				{
					if (!sub.Name.StartsWith("."))
						list.Add(Join(rel, sub.Name));
				}
			}
			list.Sort(StringComparer.OrdinalIgnoreCase);
			return list.ToArray();
		}

		/// <summary>
		/// The .eml files of a folder, sorted by name.
		/// </summary>
		internal static string[] Messages(string rel)
		{
			List<string> list = new List<string>();
			DirectoryInfo dir = new DirectoryInfo(FullPath(rel));
			if (rel.Length > 0 && dir.Exists)
			{
				foreach (FileInfo file in dir.GetFiles())
				{
					if (!file.Name.StartsWith(".") && file.Name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
						list.Add(Join(rel, file.Name));
				}
			}
			list.Sort(StringComparer.Ordinal);
			return list.ToArray();
		}

		static string Join(string rel, string name)
		{
			return rel.Length == 0 ? name : rel + "/" + name;
		}

		internal static string Name(string rel)
		{
			return rel.Substring(rel.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// The folder that holds a folder or message; "" when rel is a store.
		/// </summary>
		internal static string ParentOf(string rel)
		{
			int slash = rel.LastIndexOf('/');
			return slash < 0 ? "" : rel.Substring(0, slash);
		}

		static string StoreName(string rel)
		{
			int slash = rel.IndexOf('/');
			return slash < 0 ? rel : rel.Substring(0, slash);
		}

		#region IDs

		static byte[] Id(byte kind, string rel)
		{
			byte[] path = Encoding.UTF8.GetBytes(rel);
			byte[] id = new byte[5 + path.Length];
			id[4] = kind;
			Array.Copy(path, 0, id, 5, path.Length);
			return id;
		}

		internal static byte[] FolderId(string rel)
		{
			return Id(KIND_FOLDER, rel);
		}

		internal static byte[] MessageId(string rel)
		{
			return Id(KIND_MESSAGE, rel);
		}

		internal static byte[] StoreId(string rel)
		{
			return Id(KIND_STORE, StoreName(rel));
		}

		/// <summary>
		/// Binary MAPI values come as arrays of boxed bytes.
		/// </summary>
		internal static object[] Variant(byte[] bytes)
		{
			object[] v = new object[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
				v[i] = bytes[i];
			return v;
		}

		/// <summary>
		/// Upper-case hex of a byte array or an array of boxed bytes.
		/// </summary>
		internal static string Hex(Array bytes)
		{
			if (bytes == null)
				return "";
			StringBuilder hex = new StringBuilder(bytes.Length * 2);
			foreach (object b in bytes)
				hex.Append(Convert.ToByte(b).ToString("X2"));
			return hex.ToString();
		}

		/// <summary>
		/// The path an ID names, or null when the ID is not one of this store's of that kind or names
		/// a place outside the root.
		/// </summary>
		static string Decode(string hex, byte kind)
		{
			if (hex == null || hex.Length < 12 || hex.Length % 2 != 0)
				return null;
			byte[] id = new byte[hex.Length / 2];
			for (int i = 0; i < id.Length; i++)
			{
				if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id[i]))
					return null;
			}
			if (id[0] != 0 || id[1] != 0 || id[2] != 0 || id[3] != 0 || id[4] != kind)
				return null;
			string rel;
			try
			{
				rel = new UTF8Encoding(false, true).GetString(id, 5, id.Length - 5);
			}
			catch (ArgumentException)
			{
				return null;
			}
			foreach (string name in rel.Split('/'))
			{
				if (name.Length == 0 || name.StartsWith(".") || name.IndexOfAny(new char[] { '\\', '\0' }) >= 0)
					return null;
			}
			return rel;
		}

		static string FromIDs(string entryID, string storeID, byte kind)
		{
			string rel = Decode(entryID, kind);
			string store = Decode(storeID, KIND_STORE);
			if (rel == null || store == null)
				throw new COMException("The entry ID is not valid.", MAPI_E_INVALID_ENTRYID);
			if (store != StoreName(rel) || store.IndexOf('/') >= 0)
				throw new COMException("The item is not in that store.", MAPI_E_NOT_FOUND);
			return rel;
		}

		internal static string FolderFromIDs(string entryID, string storeID)
		{
			string rel = FromIDs(entryID, storeID, KIND_FOLDER);
			if (!Directory.Exists(FullPath(rel)))
				throw new COMException("The folder could not be found.", MAPI_E_NOT_FOUND);
			return rel;
		}

		internal static string MessageFromIDs(string entryID, string storeID)
		{
			string rel = FromIDs(entryID, storeID, KIND_MESSAGE);
			if (!rel.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) || !File.Exists(FullPath(rel)))
				throw new COMException("The message could not be found.", MAPI_E_NOT_FOUND);
			return rel;
		}

		#endregion

		/// <summary>
		/// A folder's MAPI property by tag (the id is the high word); null for one it does not have.
		/// </summary>
		internal static object FolderField(string rel, int tag)
		{
			switch ((tag >> 16) & 0xFFFF)
			{
				case 0x0FFF:	// PR_ENTRYID
				case 0x6670:	// PR_LONGTERM_ENTRYID_FROM_TABLE
					return Variant(FolderId(rel));
				case 0x0FFB:	// PR_STORE_ENTRYID
					return Variant(StoreId(rel));
				case 0x3001:	// PR_DISPLAY_NAME
					return Name(rel);
				case 0x3613:	// PR_CONTAINER_CLASS: every folder here holds mail
					return "IPF.Note";
				case 0x3602:	// PR_CONTENT_COUNT
					return Messages(rel).Length;
				case 0x360A:	// PR_SUBFOLDERS
					return SubFolders(rel).Length > 0;
			}
			return null;
		}

		/// <summary>
		/// Records that the host was asked to show something: a line of tab-separated fields, the
		/// local time first, appended to shown.log in the store root.
		/// </summary>
		internal static void Shown(string what, params string[] fields)
		{
			StringBuilder line = new StringBuilder(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
			line.Append('\t').Append(what);
			foreach (string field in fields)
			{
				line.Append('\t');
				foreach (char c in field ?? "")
					line.Append(char.IsControl(c) ? ' ' : c);
			}
			line.Append('\n');
			lock (shownLock)
			{
				File.AppendAllText(Path.Combine(Root, ShownLog), line.ToString(), new UTF8Encoding(false));
			}
		}

		/// <summary>
		/// "Name <address>" of each mailbox, joined by "; ".
		/// </summary>
		internal static string Addresses(InternetAddressList list)
		{
			StringBuilder s = new StringBuilder();
			foreach (MailboxAddress box in list.Mailboxes)
			{
				if (s.Length > 0)
					s.Append("; ");
				s.Append(string.IsNullOrEmpty(box.Name) ? box.Address : box.Name + " <" + box.Address + ">");
			}
			return s.ToString();
		}

		/// <summary>
		/// Display names (the address where a mailbox has none) joined by "; ", as Outlook's To.
		/// </summary>
		internal static string Names(InternetAddressList list)
		{
			StringBuilder s = new StringBuilder();
			foreach (MailboxAddress box in list.Mailboxes)
			{
				if (s.Length > 0)
					s.Append("; ");
				s.Append(string.IsNullOrEmpty(box.Name) ? box.Address : box.Name);
			}
			return s.ToString();
		}
	}

	/// <summary>
	/// One .eml file of the store, parsed.
	/// </summary>
	internal class EmlMessage
	{
		internal readonly string Rel;
		internal readonly MimeMessage Mime;
		internal readonly int Size;
		internal readonly DateTime Received;
		internal readonly DateTime Sent;
		internal readonly List<MimeEntity> Parts;

		internal EmlMessage(string rel)
		{
			Rel = rel;
			FileInfo file = new FileInfo(EmlStore.FullPath(rel));
			Size = file.Exists ? (int)Math.Min(file.Length, int.MaxValue) : 0;
			try
			{
				Mime = MimeMessage.Load(file.FullName);
			}
			catch (Exception ex)
			{
				if (!(ex is FormatException || ex is IOException || ex is UnauthorizedAccessException))
					throw;
				// not a message at all, or gone or unreadable since it was listed: an empty one
				Mime = new MimeMessage();
			}
			Parts = new List<MimeEntity>(Mime.Attachments);

			// Received: the date of the topmost Received header, else the Date header, else the
			// time the file was written.
			Sent = Mime.Date != DateTimeOffset.MinValue ? Mime.Date.LocalDateTime : file.LastWriteTime;
			Received = Sent;
			string received = Mime.Headers[HeaderId.Received];
			DateTimeOffset date;
			if (received != null && received.IndexOf(';') >= 0
				&& DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out date))
			{
				Received = date.LocalDateTime;
			}
		}

		internal string MessageClass
		{
			get { return "IPM.Note"; }
		}

		internal string Subject
		{
			get { return Mime.Subject ?? ""; }
		}

		internal string SenderName
		{
			get
			{
				InternetAddressList from = Mime.From;
				if (from.Count == 0 && Mime.Sender != null)
					from = new InternetAddressList(new InternetAddress[] { Mime.Sender });
				return EmlStore.Names(from);
			}
		}

		internal string To
		{
			get { return EmlStore.Names(Mime.To); }
		}

		/// <summary>
		/// The plain text body; a message with only HTML gives the text of its HTML.
		/// </summary>
		internal string Body
		{
			get
			{
				if (Mime.TextBody != null)
					return Mime.TextBody;
				if (Mime.HtmlBody != null)
					return HtmlText(Mime.HtmlBody);
				return "";
			}
		}

		static string HtmlText(string html)
		{
			StringBuilder text = new StringBuilder();
			HtmlTokenizer tokenizer = new HtmlTokenizer(new StringReader(html));
			HtmlToken token;
			int hidden = 0;
			while (tokenizer.ReadNextToken(out token))
			{
				if (token.Kind == HtmlTokenKind.Tag)
				{
					HtmlTagToken tag = (HtmlTagToken)token;
					switch (tag.Id)
					{
						case HtmlTagId.Head:
						case HtmlTagId.Script:
						case HtmlTagId.Style:
						case HtmlTagId.Title:
							if (tag.IsEndTag)
								hidden = Math.Max(0, hidden - 1);
							else if (!tag.IsEmptyElement)
								hidden++;
							break;
						case HtmlTagId.Br:
						case HtmlTagId.P:
						case HtmlTagId.Div:
						case HtmlTagId.TR:
						case HtmlTagId.LI:
						case HtmlTagId.H1:
						case HtmlTagId.H2:
						case HtmlTagId.H3:
						case HtmlTagId.H4:
						case HtmlTagId.H5:
						case HtmlTagId.H6:
						case HtmlTagId.Table:
						case HtmlTagId.BlockQuote:
							if (hidden == 0 && (tag.Id == HtmlTagId.Br || text.Length > 0 && text[text.Length - 1] != '\n'))
								text.Append("\r\n");
							break;
					}
				}
				else if (token.Kind == HtmlTokenKind.Data && hidden == 0)
				{
					foreach (char c in ((HtmlDataToken)token).Data)
					{
						if (!char.IsWhiteSpace(c) || c == '\u00A0')
							text.Append(c);
						else if (text.Length > 0 && text[text.Length - 1] != ' ' && text[text.Length - 1] != '\n')
							text.Append(' ');
					}
				}
			}
			return text.ToString().Trim();
		}

		/// <summary>
		/// File name of attachment index (0-based): its own, else the subject of an attached message,
		/// else ATTnnnnn with the extension of its type.
		/// </summary>
		internal string AttachmentName(int index)
		{
			MimeEntity part = Parts[index];
			string name = part.ContentDisposition != null ? part.ContentDisposition.FileName : null;
			if (string.IsNullOrEmpty(name))
				name = part.ContentType.Name;
			if (string.IsNullOrEmpty(name) && part is MessagePart && ((MessagePart)part).Message != null)
			{
				string subject = ((MessagePart)part).Message.Subject;
				if (!string.IsNullOrEmpty(subject))
				{
					foreach (char c in Path.GetInvalidFileNameChars())
						subject = subject.Replace(c, '_');
					name = subject.Replace('\\', '_').Replace(':', '_') + ".eml";
				}
			}
			if (string.IsNullOrEmpty(name))
			{
				string extension;
				if (!MimeTypes.TryGetExtension(part.ContentType.MimeType, out extension))
					extension = part is MessagePart ? ".eml" : ".dat";
				name = "ATT" + (index + 1).ToString("00000") + extension;
			}
			return name;
		}

		internal void SaveAttachment(int index, string path)
		{
			MimeEntity part = Parts[index];
			using (FileStream stream = File.Create(path))
			{
				if (part is MessagePart)
				{
					if (((MessagePart)part).Message != null)
						((MessagePart)part).Message.WriteTo(stream);
				}
				else if (((MimePart)part).Content != null)
				{
					((MimePart)part).Content.DecodeTo(stream);
				}
			}
		}

		/// <summary>
		/// A message's MAPI property by tag (the id is the high word); null for one it does not have.
		/// </summary>
		internal object Field(int tag)
		{
			switch ((tag >> 16) & 0xFFFF)
			{
				case 0x0FFF:	// PR_ENTRYID
					return EmlStore.Variant(EmlStore.MessageId(Rel));
				case 0x0FFB:	// PR_STORE_ENTRYID
					return EmlStore.Variant(EmlStore.StoreId(Rel));
				case 0x001A:	// PR_MESSAGE_CLASS
					return MessageClass;
				case 0x0037:	// PR_SUBJECT
					return Subject;
				case 0x0C1A:	// PR_SENDER_NAME
					return SenderName;
				case 0x0E04:	// PR_DISPLAY_TO
					return To;
				case 0x1000:	// PR_BODY
					return Body;
				case 0x0E08:	// PR_MESSAGE_SIZE
					return Size;
				case 0x0E1B:	// PR_HASATTACH
					return Parts.Count > 0;
				case 0x3007:	// PR_CREATION_TIME
				case 0x0E06:	// PR_MESSAGE_DELIVERY_TIME
					return Received;
			}
			return null;
		}
	}
}
