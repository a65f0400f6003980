/*
 * Keeps only files that a registered file-format reader recognizes and whose read result is a
 * Fupla template. Files with no reader, or with another result type, are skipped without logging
 * in this method.
 */
using System.IO;
using UpdateManager.FileFormats;
using UpdateManager.FileFormats.FuplaTemplate;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManagerCtrl.Tasks
{
    public class SearchFuplaTemplateFilesTask : AbstractSearchFilesTask<FuplaTemplateFileInfo>
    {
        public SearchFuplaTemplateFilesTask(UriInfo fuplaTemplatesDirectory, ILogger logger)
            : base(fuplaTemplatesDirectory.FullName, logger)
        {
        }

        protected override bool LoadFileInfo(FileInfo file, out FuplaTemplateFileInfo fileInfo)
        {
            // find a reader
            var reader = AbstractFileFormatReader<AbstractFileInfo>.GetReader(file);
            if (reader != null)
            {
                // read the file
                var rawFileInfo = reader.ReadFileInfo(file.FullName, Logger);
                // check if is procted
                fileInfo = rawFileInfo as FuplaTemplateFileInfo;
                // A reader may return another AbstractFileInfo subtype or null, and the as-cast
                // turns both into a rejection.
                if (fileInfo != null)
                    return true;
            }
            fileInfo = null;
            return false;
        }
    }
}
