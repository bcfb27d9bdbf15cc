/*
 * Drive kinds as combinable bit flags, plus three folder browser view modes.
 */
using System;
using System.Windows.Forms;
using EventArgs = System.EventArgs;

namespace TreeViewExplorer.Source {
    /// <summary>
    /// Each value is one distinct bit, so kinds combine with OR.
    /// </summary>
    [Flags]
    public enum DriveTypes {
        NoRootDirectory = 1,
        RemovableDisk = 2,
        LocalDisk = 4,
        NetworkDrive = 16,
        CompactDisc = 32,
        RAMDisk = 64
    }

    public enum FolderBrowserViews {
        Explorer = 0,
        SingleChecked = 1,
        RecursiveChecked = 2
    }

}
