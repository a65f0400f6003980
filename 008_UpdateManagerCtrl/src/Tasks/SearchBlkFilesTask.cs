/*
 * Accepts a file as a Blk firmware entry only when its extension is in the Blk type's supported
 * list, compared case-insensitively, and constructing the entry succeeds.
 */
using System;
using System.Linq;
using System.IO;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManagerCtrl.Tasks
{
    public class SearchBlkFilesTask : AbstractSearchFilesTask<FileInformation.Blk>
    {
        public SearchBlkFilesTask(UriInfo blkDirectory, ILogger logger)
            : base(blkDirectory.FullName, logger)
        {
        }

        protected override bool LoadFileInfo(FileInfo file, out FileInformation.Blk fileInfo)
        {
            if (FileInformation.Blk.FileExtensionSupported.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    fileInfo = new FileInformation.Blk(new UriInfo(file.FullName));
                    return true;
                }
                catch (Exception e)
                {
                    // Any construction error is logged and the file is skipped rather than ending
                    // the search.
                    Logger.Exception(e, "Exception while loading firmware file '{0}'", file.FullName);
                }
            }
            fileInfo = null;
            return false;
        }
    }
}
