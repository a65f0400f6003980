/*
 * Wraps one FileSystemWatcher per filter pattern behind a single watcher-like object. The shared
 * settings (path, notify filter, subdirectory and raising flags) live in fields; each change is
 * pushed to every inner watcher, and watchers created later by the Filters setter copy them. All
 * inner watchers report into one set of events, and a subscriber's exception is logged instead of
 * propagating. With no filters there are no inner watchers, so nothing is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.IO
{
public class ExtendedFileSystemWatcher : AbstractDisposable
{
    #region Variables
    /// <summary>
    /// Keyed by pattern with the default ordinal comparer, so "*.txt" and "*.TXT" get separate
    /// watchers.
    /// </summary>
    private readonly Dictionary<string, FileSystemWatcher> fileSystemWatchers =
        new Dictionary<string, FileSystemWatcher>();

    private bool includeSubdirectories, enableRaisingEvents;
    private string path;
    private NotifyFilters notifyFilter;
    #endregion


    #region Events
    public event FileSystemEventHandler Changed;
    public event FileSystemEventHandler Created;
    public event FileSystemEventHandler Deleted;
    public event RenamedEventHandler Renamed;
    #endregion


    #region Properties
    public bool IncludeSubdirectories
    {
        get { return includeSubdirectories; }
        set
        {
            if (includeSubdirectories == value) return;
            includeSubdirectories = value;

            foreach (FileSystemWatcher fileSystemWatcher in fileSystemWatchers.Values)
            {
                fileSystemWatcher.IncludeSubdirectories = includeSubdirectories;
            }
        }
    }

    public static string[] GetFilterStrings(params string[] fileExtensions)
    {
        // ("txt", "png") gives {"*.txt", "*.png"}; a leading dot is kept, so ".txt" gives
        // "*..txt".
        int count = fileExtensions.Length;
        string[] fileFilterStrings = new string[count];
        for (int i = 0; i < count; i++) fileFilterStrings[i] = "*." + fileExtensions[i];
        return fileFilterStrings;
    }

    public string Path
    {
        get { return path; }
        set
        {
            if (value == path) return;
            path = value;

            if (string.IsNullOrEmpty(path)) return;
            // C:\data becomes C:\data\ and is stored that way; null or empty is stored but not
            // pushed to the inner watchers.
            if (!path.EndsWith("\\") && !path.EndsWith("/")) path += "\\";

            foreach (FileSystemWatcher fileSystemWatcher in fileSystemWatchers.Values) fileSystemWatcher.Path = path;
        }
    }

    public bool EnableRaisingEvents
    {
        get { return enableRaisingEvents; }
        set
        {
            // Like the other setters here, it returns early on an unchanged value, then updates
            // every existing inner watcher.
            if (value == enableRaisingEvents) return;

            enableRaisingEvents = value;
            foreach (FileSystemWatcher fileSystemWatcher in fileSystemWatchers.Values)
            {
                fileSystemWatcher.EnableRaisingEvents = enableRaisingEvents;
            }
        }
    }

    public NotifyFilters NotifyFilter
    {
        get { return notifyFilter; }
        set
        {
            if (value == notifyFilter) return;

            notifyFilter = value;
            foreach (FileSystemWatcher fileSystemWatcher in fileSystemWatchers.Values)
            {
                fileSystemWatcher.NotifyFilter = notifyFilter;
            }
        }
    }

    public string[] Filters
    {
        get
        {
            // Never return null
            List<string> filters = new List<string>();
            // A fresh array built from the keys; changing it leaves the filters as they are.
            foreach (string filter in fileSystemWatchers.Keys) filters.Add(filter);
            return filters.ToArray();
        }
        set
        {
            // Diffs current keys against the new list: with current {*.txt, *.log} and new {*.txt,
            // *.png}, *.txt is untouched, *.log is stopped and disposed, and a watcher for *.png
            // is created.
            HashSet<string> oldFilters = new HashSet<string>(fileSystemWatchers.Keys);
            HashSet<string> newFilters = new HashSet<string>();

            // Accept 'null'
            if (value != null)
            {
                foreach (string filter in value)
                {
                    if (oldFilters.Contains(filter))
                    {
                        // Filter already exists, leave it alone
                        oldFilters.Remove(filter);
                    }
                    else
                    {
                        // Filter does not already exist, create it
                        newFilters.Add(filter);
                    }
                }
            }


            // The old filters that are left over must be removed
            foreach (string filter in oldFilters)
            {
                FileSystemWatcher fileSystemWatcher;
                if (!fileSystemWatchers.TryGetValue(filter, out fileSystemWatcher)) continue;

                if (fileSystemWatchers.Remove(filter))
                {
                    // Stopped and unhooked before Dispose so it routes no further events here.
                    fileSystemWatcher.EnableRaisingEvents = false;
                    fileSystemWatcher.Changed -= OnFileChanged;
                    fileSystemWatcher.Created -= OnFileCreated;
                    fileSystemWatcher.Deleted -= OnFileDeleted;
                    fileSystemWatcher.Renamed -= OnFileRenamed;

                    fileSystemWatcher.Dispose();
                }
            }


            // The new filters must be added
            foreach (string filter in newFilters)
            {
                // A filter listed twice in the value lands in newFilters on its second copy,
                // because it was already removed from oldFilters; this skips it.
                if (fileSystemWatchers.ContainsKey(filter)) continue;

                // Copies the current shared settings; enabling comes only after the handlers are
                // attached.
                FileSystemWatcher fileSystemWatcher = new FileSystemWatcher
                {
                    Path = Path,
                    Filter = filter,
                    NotifyFilter = NotifyFilter,
                    IncludeSubdirectories = IncludeSubdirectories
                };
                fileSystemWatcher.Changed += OnFileChanged;
                fileSystemWatcher.Created += OnFileCreated;
                fileSystemWatcher.Deleted += OnFileDeleted;
                fileSystemWatcher.Renamed += OnFileRenamed;

                fileSystemWatcher.EnableRaisingEvents = EnableRaisingEvents;
                fileSystemWatchers.Add(filter, fileSystemWatcher);
            }
        }
    }
    #endregion


    #region Filesystem Event Callbacks
    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        FileSystemEventHandler fileChangedEventHandler = Changed;
        if (fileChangedEventHandler == null) return;
        
        try
        {
            // sender is the inner FileSystemWatcher, passed on unchanged; if one subscriber
            // throws, the ones after it are not called for this event.
            fileChangedEventHandler(sender, e);
        }
        catch (Exception err)
        {
            Logger.Error(err, "Handler for 'OnFileChanged' event threw an unhandled exception");
        }
    }

    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        if (Created == null) return;

        try
        {
            Created(sender, e);
        }
        catch (Exception err)
        {
            Logger.Error(err, "Handler for 'OnFileCreated' event threw an unhandled exception");
        }
    }

    private void OnFileDeleted(object sender, FileSystemEventArgs e)
    {
        if (Deleted == null) return;

        try
        {
            Deleted(sender, e);
        }
        catch (Exception err)
        {
            Logger.Error(err, "Handler for 'OnFileDeleted' event threw an unhandled exception");
        }
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        if (Renamed == null) return;

        try
        {
            Renamed(sender, e);
        }
        catch (Exception err)
        {
            Logger.Error(err, "Handler for 'OnFileRenamed' event threw an unhandled exception");
        }
    }
    #endregion


    #region Disposable
    protected override void Dispose(bool disposing)
    {
        // Stops every inner watcher before the handlers are cleared.
        EnableRaisingEvents = false;

        // Unregistering all event handlers is required, otherwise calls to the
        // events may still be completed after disposing of the watcher
        Changed = null;
        Created = null;
        Deleted = null;
        Renamed = null;

        // Filters = null will dispose each of the filters (if 'disposing' is true)
        if (disposing) Filters = null;
    }
    #endregion
}
}
