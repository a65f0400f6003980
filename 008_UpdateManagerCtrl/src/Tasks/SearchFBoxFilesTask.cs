/*
 * Keeps files whose extension, compared case-insensitively, is in the LanverexLin supported list
 * and that load as LanverexLin firmware entries.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManagerCtrl.Tasks
{
    public class SearchFBoxFilesTask : AbstractSearchFilesTask<FileInformation.LanverexLin>
    {
        public SearchFBoxFilesTask(UriInfo directroryPath, ILogger logger)
            : base(directroryPath.FullName, logger)
        {
        }

        protected override bool LoadFileInfo(FileInfo file, out FileInformation.LanverexLin fileInfo)
        {
            if (FileInformation.LanverexLin.FileExtensionSupported.Contains(file.Extension, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    fileInfo = new FileInformation.LanverexLin(new UriInfo(file.FullName));
                    return true;
                }
                catch (ZipException)
                {
                }
                catch (Exception e)
                {
                    // A ZipException skips the file silently, since the catch above it does
                    // nothing. Every other failure is logged. In both cases the file is rejected.
                    Logger.Exception(e, "Exception while loading firmware file '{0}'", file.FullName);
                }
            }
            fileInfo = null;
            return false;
        }
    }
}
