using System;
using System.IO;
using System.Diagnostics;

using System.Windows.Forms;
using System.Timers;

using Evbedex.GUI;
using Evbedex.GUI.GUI_Elements;

using Outlook = Microsoft.Office.Interop.Outlook;


namespace Evbedex {

    /// <summary>
    /// Commands are handled by value, so new members go at the end to keep the existing values
    /// unchanged.
    /// </summary>
    internal enum EnumCmd {
        Null,
        Search,
        Page,
        Image,
        Extract,
        ShowDir,
        Navigate
    };

    /// <summary>
    /// Records what a result entry is and how its 'type' field is read for that kind.
    /// </summary>
    public enum FolderType {
        File,   // Normal file, 'type' field not valid
        Mail,   // Message, 'type' field attachments in children
        Attach  // Attachment, 'type' field EntryID of parent
    }

    /// <summary>
    /// Single-bit flags, meant to be combined with bitwise OR; each value must stay a distinct
    /// power of two.
    /// </summary>
    public enum EfsHeaderFlags {
        Writing = 0x01,
        Compressing = 0x02,
        MovingFile = 0x04,
        MovingTable = 0x08
    }

    /// <summary>
    /// ResourceBlocks is a multi-bit field (0x04 to 0x20), so test it with a mask rather than
    /// comparing for equality.
    /// </summary>
    public enum EfsFileFlags {
        Exists = 0x01,
        NextIsTable = 0x02,
        ResourceBlocks = 0x3C,
        Truncated = 0x40
    }

    /// <summary>
    /// Prototype for hot key events
    /// </summary>
    public delegate void HotKeyPressedEventHandler(object sender, HotKeyPressedEventArgs e);

    /// <summary>
    /// Prototypes for events for main form subcontrols
    /// </summary>
    public delegate void ViewEventHandler(object sender, EventArgs e);
    public delegate void BackEventHandler(object sender, EventArgs e);
    public delegate void FwdEventHandler(object sender, EventArgs e);
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
    public delegate void MoveInfoEventHandler(string Info, bool CloseForm);
    /// <summary>
    /// SearchArgs is declared in the Midador namespace, not in Evbedex.
    /// </summary>
    public delegate void SearchEventHandler(object sender, Midador.SearchArgs SearchInfo);

    /// <summary>
    /// Prototypes for TV/LV item edit events
    /// </summary>
    public delegate void SubItemEventHandler(object sender, SubItemEventArgs e);
    public delegate void SubItemEndEditingEventHandler(object sender, SubItemEndEditingEventArgs e);

    /// <summary>
    /// Prototypes for other events
    /// </summary>
    public delegate void MaxFilesEventHandler(bool Registered);

}
