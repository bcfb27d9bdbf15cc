using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Evbedex
{
	partial class OutlookMail
	{
		/// <summary>
		/// Has Outlook show a mail result: the message (Display), the folder that holds it (Folder), or
		/// a new reply, reply to all or forward of it. ID names the message and folderID the message
		/// whose folder is shown; both are result links, "entryID:storeID", with ":n" after them for
		/// an attachment, of which only the two IDs count.
		/// </summary>
		public void Action(string ID, string folderID, Cmd cmd)
		{
			if (!mailOpened)
			{
				MessageBox.Show(
					"You must have Outlook running before you can " +
					"open an Outlook item.", "Outlook Not Running",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			try
			{
				switch (cmd)
				{
					case Cmd.Display:
						GetMailItem(ID).Display();
						break;
					case Cmd.Folder:
						((Outlook.MAPIFolder)GetMailItem(folderID).Parent).Display();
						break;
					case Cmd.Reply:
						GetMailItem(ID).Reply().Display();
						break;
					case Cmd.ReplyAll:
						GetMailItem(ID).ReplyAll().Display();
						break;
					case Cmd.Forward:
						GetMailItem(ID).Forward().Display();
						break;
					default:
						Log.Msg("Outlook action " + cmd + " is not handled");
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex.Message + ";  ID = " + ID);
				MessageBox.Show(
					"Outlook could not open this item.  It may have been moved or " +
					"deleted since it was indexed.\r\n\r\n" + ex.Message, "Outlook Item",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private Outlook.MailItem GetMailItem(string ID)
		{
			string[] tempID = ID.Split(':');
			return (Outlook.MailItem)oNS.GetItemFromID(tempID[0], tempID[1]);
		}
	}
}
