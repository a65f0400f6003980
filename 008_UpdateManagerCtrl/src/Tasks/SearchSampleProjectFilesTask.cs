/*
 * Keeps only files that a registered file-format reader recognizes and whose read result is a
 * Pg5ProjectFileInfo. Unrecognized files and other result types are skipped without logging in
 * this method.
 */
using System.IO;
using UpdateManager.FileFormats;
using UpdateManager.FileFormats.Pg5Project;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManagerCtrl.Tasks
{
    public class SearchSampleProjectFilesTask : AbstractSearchFilesTask<Pg5ProjectFileInfo>
    {
        public SearchSampleProjectFilesTask(UriInfo sampleProjectsDirectory, ILogger logger)
            : base(sampleProjectsDirectory.FullName, logger)
        {
        }

        protected override bool LoadFileInfo(FileInfo file, out Pg5ProjectFileInfo fileInfo)
        {
            // find a reader
            var reader = AbstractFileFormatReader<AbstractFileInfo>.GetReader(file);
            if (reader != null)
            {
                // read the file
                var rawFileInfo = reader.ReadFileInfo(file.FullName, Logger);
                // check if is procted
                fileInfo = rawFileInfo as Pg5ProjectFileInfo;
                // A null result or a different AbstractFileInfo subtype leaves fileInfo null after
                // the as-cast, so the file is rejected.
                if (fileInfo != null)
                    return true;
            }
            fileInfo = null;
            return false;
        }
    }
}
