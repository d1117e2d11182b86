/*
 * Event argument types: one passes a cRestore list, one carries search and filter settings, and
 * one pairs a file ID with a checked state.
 */
using System;

namespace Delete.UIControls
{
    public class FileEventArgs : EventArgs
    {
        public cRestore RestoreList;

        public FileEventArgs(cRestore cRest)
        {
            RestoreList = cRest;
        }
    }

    /// <summary>
    /// Has no constructor, so any field the sender leaves unset stays null, false or
    /// DateTime.MinValue.
    /// </summary>
    public class SelectInfoEventArgs : EventArgs
    {
        public string BackupSet;
        public bool Latest;
        public string SearchString;
        public DateTime DateFrom;
        public DateTime DateTo;
        public bool AllDate;
        public string SearchDate;
        public string BackupLocation;
    }

    public class FileIDEventArgs : EventArgs
    {
        public long FileID;
        public bool Checked;

        public FileIDEventArgs(long lngFileID, bool bChecked)
        {
            FileID = lngFileID;
            Checked = bChecked;
        }
    }
}
