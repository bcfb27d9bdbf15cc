/*
 * Wraps an Outlook item held as a plain object and reads its properties by late binding, so one
 * class serves mail, contacts, tasks and other item kinds. Most properties go through
 * GetPropValue, which logs any failure and returns an empty string instead of throwing. ItemType
 * works out the item kind lazily. IsMail, Type and GetItem read the stored kind directly, so they
 * see the unknown kind until ItemType has been read once. Dispose releases the COM object, after
 * which no property may be read.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Evbedex
{
	public class OutlookItem : IDisposable
	{
		#region Properties to Invoke

		private const string OlMessageClass = "MessageClass"; //OK
		private const string OlClass = "Class"; //OK
		private const string OlCreationTime = "CreationTime"; //OK
		private const string OlSubject = "Subject"; //OK
		private const string OlParent = "Parent"; //OK
		private const string OlFormDescription = "FormDescription";
		private const string OlEntryID = "EntryID"; //OK
		private const string OlSize = "Size"; //OK
		private const string OlDisplay = "Display"; //OK
        private const string OlIsMail = "IsMail"; //OK
        private const string OlTo = "To"; //OK
        private const string OlSenderName = "SenderName"; //OK
        private const string OlAttachments = "Attachments"; //OK
		#endregion

		#region Private members
		
		private object m_item;
		private Type m_type;
		/// <summary>
		/// Empty argument list shared by every reflective call, since the properties read take no
		/// arguments.
		/// </summary>
		private object[] m_args;
		private Outlook.OlItemType m_itemType;
		/// <summary>
		/// Guards the cached kind so ItemType runs its type tests only once per instance.
		/// </summary>
		private bool m_isItemTypeInitialized;
		private Type m_typeOlObjectClass;
		// The type of an item that is none of the kinds ItemType tests: not mail, whose value is the default.
		private const Outlook.OlItemType NoItemType = (Outlook.OlItemType)(-1);
		#endregion
        
        // With filter
        public OutlookItem(Object item, string storeID, string folderName, string folderID)
		{
			// The store ID and folder details are kept for ID, Folder and FolderID.
			m_item = item;
			m_type = m_item.GetType();

			// Pass this array to every GetPropValue() calls so it won't have to redefine the array every time
			m_args = new object[0];

			m_isItemTypeInitialized = false;
			m_itemType = NoItemType;
            this.storeID = storeID;
            this.folderName = folderName;
            this.folderID = folderID;
		}

        // Without filtering
        public OutlookItem(Object item)
        {
            // folderID is left at its default null and storeID is null, so ID ends in a bare
            // colon.
            m_item = item;
            m_type = m_item.GetType();

            // Pass this array to every GetPropValue() calls so it won't have to redefine the array every time
            m_args = new object[0];

            m_isItemTypeInitialized = false;
            m_itemType = NoItemType;
            storeID = null;
            folderName = null;
        }
		#region IDisposable Members

		/// <summary>
		/// Releases the runtime callable wrapper's reference to the COM item; the wrapper must not
		/// be used afterwards.
		/// </summary>
		public void Dispose()
		{
			Marshal.ReleaseComObject(m_item);
		}

		#endregion

		//ReadOnly public properties
        private String storeID;
        private String folderName;
        private String folderID;

		/// <summary>
		/// Public properties
		/// </summary>
        public Outlook.OlItemType ItemType
		{
			// The tests run in order and the first match wins. An item matching none keeps
			// NoItemType, and that result is cached as well.
			get
			{
				if (m_isItemTypeInitialized)
					return m_itemType;

                if (m_item is Outlook.PostItem)
                    m_itemType = Outlook.OlItemType.olPostItem;
                else if (m_item is Outlook.MailItem)
                    m_itemType = Outlook.OlItemType.olMailItem;
                else if (m_item is Outlook.ContactItem)
                    m_itemType = Outlook.OlItemType.olContactItem;
                else if (m_item is Outlook.AppointmentItem)
                    m_itemType = Outlook.OlItemType.olAppointmentItem;
                else if (m_item is Outlook.TaskItem)
                    m_itemType = Outlook.OlItemType.olTaskItem;
                else if (m_item is Outlook.JournalItem)
                    m_itemType = Outlook.OlItemType.olJournalItem;
                else if (m_item is Outlook.DistListItem)
                    m_itemType = Outlook.OlItemType.olDistributionListItem;
                else if (m_item is Outlook.NoteItem)
                    m_itemType = Outlook.OlItemType.olNoteItem;

				m_isItemTypeInitialized = true;
				return m_itemType;
			}
		}
        // true if it is a mail
        public bool IsMail
        {
            // Reads the cached kind without computing it, so it is false until ItemType has run,
            // even for a mail item.
            get
            {
                if (m_itemType == Outlook.OlItemType.olMailItem)
                    return true;
                else 
                    return false;
            }
        }


        public Outlook.OlItemType Type
        {
            get
            {
                return m_itemType;
            }
        }


        /// <summary>
        /// Returns the item cast to MailItem only when the cached kind is mail. Otherwise it
        /// returns null, including before ItemType has been read.
        /// </summary>
        public Outlook.MailItem GetItem
        {
            get 
            {
                if (m_itemType == Outlook.OlItemType.olMailItem)
                    return (Outlook.MailItem)m_item;
                else
                    return null;
            }
        }

        public Outlook.Attachments Attachments
        {
            get
            {
                return (Outlook.Attachments)GetPropValue(OlAttachments);
            }
        }

        public String SenderName
        {
            get
            {
                return  GetPropValue(OlSenderName).ToString();
            }
        }

        public String To
        {
            get
            {
                return GetPropValue(OlTo).ToString();
            }
        }

        public String Folder
        {
            get
            {
                return folderName;
            }
        }

        public String FolderID
        {
            get
            {
                return folderID;
            }
        }

        /// <summary>
        /// Joins the item's entry ID and the store ID from the constructor with a colon. If the
        /// EntryID read fails, the part before the colon is empty.
        /// </summary>
        public String ID
        {
            get
            {
                return EntryID + ":" + storeID;
            }
        }

        public string EntryID
        {
            get
            {
                return GetPropValue(OlEntryID).ToString();
            }
        }

         public string Subject
        {
            get
            {
                return GetPropValue(OlSubject).ToString();
            }
        }

         /// <summary>
         /// If the read fails, GetPropValue returns an empty string and this unboxing cast throws
         /// InvalidCastException. CreationTime behaves the same way.
         /// </summary>
         public int Size
         {
             get
             {
                 return (int)GetPropValue(OlSize);
             }
         }

         public DateTime CreationTime
         {
             get
             {
                 return (DateTime)GetPropValue(OlCreationTime);
             }
         }

        /// <summary>
        /// Goes through InvokeMember with the InvokeMethod flag, which calls the item's Display
        /// method; its return value is dropped.
        /// </summary>
        public void Display()
        {
            GetPropValue(OlDisplay);
        }

		public object Parent
        {
            get
            {
                return GetPropValue(OlParent);
            }
        }

        /// <summary>
        /// The binding flags let one call read a property or field, or invoke a method, by name on
        /// the COM object. Any exception, such as a name the item kind lacks, is logged with the
        /// property name and turned into an empty string. Callers that cast the result, rather than
        /// calling ToString, will therefore still fail.
        /// </summary>
        object GetPropValue(string propertyName)
		{
			try
			{
				return m_type.InvokeMember(propertyName,
					BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.InvokeMethod | BindingFlags.GetField,
					null, m_item, m_args);
			}
			catch (Exception ex)
			{
				Log.Msg("Encountered exception: \"" + ex.Message + "\" inside GetPropValue, fetching property \"" + propertyName + "\"");
				return "";
			}
		}
	}
}
