/*
 * Event data for a rename, pairing the file's FileInfo before and after; both values are stored
 * exactly as passed, null included.
 */
namespace ZALRIVO.Common.IO {
using System;
using System.IO;

public class FileSourceFileRenamedEventArgs : EventArgs
{
    public FileSourceFileRenamedEventArgs(FileInfo oldFileInfo, FileInfo newFileInfo)
    {
        OldFileInfo = oldFileInfo;
        NewFileInfo = newFileInfo;
    }

    public FileInfo OldFileInfo { get; private set; }
    public FileInfo NewFileInfo { get; private set; }
}
}
