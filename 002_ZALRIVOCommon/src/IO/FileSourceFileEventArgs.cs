/*
 * Event data carrying one or more FileInfo objects; both constructors copy their input into a new
 * array that handlers read through FileInfos.
 */
namespace ZALRIVO.Common.IO {
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

public class FileSourceFileEventArgs : EventArgs
{
    public FileSourceFileEventArgs(FileInfo fileInfo)
    {
        FileInfos = new[] { fileInfo };
    }

    public FileSourceFileEventArgs(IEnumerable<FileInfo> fileInfos)
    {
        FileInfos = fileInfos.ToArray();
    }

    public FileInfo[] FileInfos { get; private set; }
}
}
