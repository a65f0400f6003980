/*
 * Exposes a directory tree as the set of files a subclass accepts through CanHandleFile, both as a
 * lazy recursive listing and, when monitoring is on, as change events. An
 * ExtendedFileSystemWatcher feeds raw notifications into the private callbacks, which filter by
 * CanHandleFile and forward to the virtual OnFile* methods; those raise the public events through
 * AbstractInvoker.Instance.Invoke. Renames that change the extension turn into a removal or an
 * addition. Dispose stops and releases the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRIVO.Common.Threading;

namespace ZALRIVO.Common.IO
{
public abstract class AbstractFileSource<TFileSource> : AbstractExtendedDisposable
    where TFileSource : AbstractFileSource<TFileSource>
{
    #region Variables
    /// <summary>
    /// Null when monitoring is off or after Dispose; each member that touches it checks for null
    /// first.
    /// </summary>
    private ExtendedFileSystemWatcher directoryWatcher;
    private string[] fileFilterStrings;
    #endregion


    #region Events
    public event EventHandler<FileSourceFileEventArgs> FileAdded;
    public event EventHandler<FileSourceFileEventArgs> FileRemoved;
    public event EventHandler<FileSourceFileEventArgs> FileModified;
    public event EventHandler<FileSourceFileRenamedEventArgs> FileRenamed;
    #endregion


    #region Properties
    public DirectoryInfo Directory { get; private set; }

    public bool IncludeSubdirectories
    {
        // Without a watcher this reports true, matching EnumerateFiles, which always searches all
        // subdirectories; the setter then does nothing.
        get { return directoryWatcher == null || directoryWatcher.IncludeSubdirectories; }
        set
        {
            if (directoryWatcher == null || directoryWatcher.IncludeSubdirectories == value) return;
            directoryWatcher.IncludeSubdirectories = value;
        }
    }

    protected string[] FileFilterStrings
    {
        get { return fileFilterStrings; }
        set
        {
            fileFilterStrings = value;
            if (directoryWatcher == null) return;

            // Events are paused while the watcher swaps its per-filter inner watchers, and the
            // previous state is restored in finally even if the swap throws.
            bool oldValue = directoryWatcher.EnableRaisingEvents;
            try
            {
                directoryWatcher.EnableRaisingEvents = false;
                directoryWatcher.Filters = fileFilterStrings;
            }
            finally
            {
                directoryWatcher.EnableRaisingEvents = oldValue;
            }
        }
    }
    #endregion


    /// <summary>
    /// No filters reach the watcher here, so it has no inner watchers and raises nothing until a
    /// subclass assigns FileFilterStrings.
    /// </summary>
    protected AbstractFileSource(DirectoryInfo directory, bool monitorChanges)
    {
        Directory = directory;

        if (monitorChanges)
        {
            directoryWatcher = new ExtendedFileSystemWatcher
            {
                Path = Directory.FullName,
                NotifyFilter =
                    NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite |
                    NotifyFilters.LastAccess,
                IncludeSubdirectories = true
            };

            directoryWatcher.Created += OnFileCreated;
            directoryWatcher.Deleted += OnFileDeleted;
            directoryWatcher.Changed += OnFileChanged;
            directoryWatcher.Renamed += OnFileRenamed;

            directoryWatcher.EnableRaisingEvents = true;
        }
    }


    protected AbstractFileSource(DirectoryInfo directory, string[] fileFilterStrings, bool monitorChanges)
    {
        Directory = directory;

        if (monitorChanges)
        {
            directoryWatcher = new ExtendedFileSystemWatcher
            {
                Path = Directory.FullName,
                NotifyFilter =
                    NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite |
                    NotifyFilters.LastAccess,
                IncludeSubdirectories = true
            };
            // Assigned while the watcher is still disabled, so the inner watchers are created idle
            // and all start at the EnableRaisingEvents line below; with monitorChanges false this
            // is skipped and FileFilterStrings stays null.
            FileFilterStrings = fileFilterStrings;

            directoryWatcher.Created += OnFileCreated;
            directoryWatcher.Deleted += OnFileDeleted;
            directoryWatcher.Changed += OnFileChanged;
            directoryWatcher.Renamed += OnFileRenamed;

            directoryWatcher.EnableRaisingEvents = true;
        }
    }

    /// <summary>
    /// Gates both the enumeration and every watcher notification.
    /// </summary>
    protected abstract bool CanHandleFile(string fileName);
    
    /// <summary>
    /// Filtered only by CanHandleFile, not by FileFilterStrings; yields nothing if the directory is
    /// missing when enumeration starts.
    /// </summary>
    public virtual IEnumerable<FileInfo> EnumerateFiles()
    {
        if (Directory.Exists)
        {
            foreach (FileInfo file in Directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                if (!CanHandleFile(file.Name)) continue;
                yield return file;
            }
        }
    }

    #region Filesystem Event Callbacks
    private void OnFileCreated(object sender, FileSystemEventArgs fileSystemEventArgs)
    {
        // For events below the root, Name is the path relative to the watched directory, while
        // EnumerateFiles passes a bare file name.
        if (CanHandleFile(fileSystemEventArgs.Name)) OnFileAdded(new FileInfo(fileSystemEventArgs.FullPath));
    }

    private void OnFileDeleted(object sender, FileSystemEventArgs fileSystemEventArgs)
    {
        if (CanHandleFile(fileSystemEventArgs.Name)) OnFileRemoved(new FileInfo(fileSystemEventArgs.FullPath));
    }

    private void OnFileChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
    {
        if (CanHandleFile(fileSystemEventArgs.Name)) OnFileModified(new FileInfo(fileSystemEventArgs.FullPath));
    }

    protected virtual void OnFileRenamed(object sender, RenamedEventArgs renamedEventArgs)
    {
        // With only .txt handled, a.txt to a.bak raises FileRemoved and a.bak to a.txt raises
        // FileAdded; if both names are handled, only the removal is raised.
        if (!IsSameFileType(renamedEventArgs.OldName, renamedEventArgs.Name))
        {
            if (CanHandleFile(renamedEventArgs.OldName))
            {
                OnFileRemoved(new FileInfo(renamedEventArgs.OldFullPath));
            }
            else if (CanHandleFile(renamedEventArgs.Name))
            {
                OnFileAdded(new FileInfo(renamedEventArgs.FullPath));
            }
        }
        else
        {
            // Same extension: one FileRenamed with both paths, provided the new name is handled.
            if (CanHandleFile(renamedEventArgs.Name))
            {
                OnFileRenamed(new FileInfo(renamedEventArgs.OldFullPath), new FileInfo(renamedEventArgs.FullPath));
            }
        }
    }

    /// <summary>
    /// Only extensions are compared, ignoring case, so "Report.TXT" and "notes.txt" match, as do
    /// two names without an extension.
    /// </summary>
    protected virtual bool IsSameFileType(string fileName1, string fileName2)
    {
        FileInfo file1 = new FileInfo(fileName1);
        FileInfo file2 = new FileInfo(fileName2);
        return string.Equals(file1.Extension, file2.Extension, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The handler is read inside the delegate given to AbstractInvoker.Instance.Invoke, so that
    /// invoker decides when subscribers run; the other three raisers work the same way.
    /// </summary>
    protected virtual void OnFileAdded(FileInfo fileInfo)
    {
        AbstractInvoker.Instance.Invoke(() =>
        {
            EventHandler<FileSourceFileEventArgs> handler = FileAdded;
            if (handler != null) handler(this, new FileSourceFileEventArgs(fileInfo));
        });
    }

    protected virtual void OnFileRemoved(FileInfo fileInfo)
    {
        AbstractInvoker.Instance.Invoke(() =>
        {
            EventHandler<FileSourceFileEventArgs> handler = FileRemoved;
            if (handler != null) handler(this, new FileSourceFileEventArgs(fileInfo));
        });
    }

    protected virtual void OnFileModified(FileInfo fileInfo)
    {
        AbstractInvoker.Instance.Invoke(() =>
        {
            EventHandler<FileSourceFileEventArgs> handler = FileModified;
            if (handler != null) handler(this, new FileSourceFileEventArgs(fileInfo));
        });
    }

    protected virtual void OnFileRenamed(FileInfo oldFileInfo, FileInfo newFileInfo)
    {
        AbstractInvoker.Instance.Invoke(() =>
        {
            EventHandler<FileSourceFileRenamedEventArgs> handler = FileRenamed;
            if (handler != null) handler(this, new FileSourceFileRenamedEventArgs(oldFileInfo, newFileInfo));
        });
    }
    #endregion


    #region IDisposable
    /// <summary>
    /// Events are stopped before disposal and the field is cleared, so later property sets find no
    /// watcher and do nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (directoryWatcher != null)
        {
            directoryWatcher.EnableRaisingEvents = false;
            directoryWatcher.Dispose();
            directoryWatcher = null;
        }
    }
    #endregion
}
}
