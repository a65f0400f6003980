using System.Linq;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats
{
    public abstract class AbstractFileInfo
    {
        public abstract string ProductId { get; }

        public UriInfo FileUriInfo { get; private set; }

        /// <summary>
        /// Lets a file info follow its file after a move or rename without reading it again.
        /// </summary>
        public void UpdateFileUriInfo(UriInfo newUriInfo)
        {
            FileUriInfo = newUriInfo;
        }

        protected AbstractFileInfo(UriInfo fileUriInfo)
        {
            FileUriInfo = fileUriInfo;
        }

        public abstract bool Validate(ILogger logger);

        /// <summary>
        /// Every file of the tree, subdirectories included, that the reader registered for its
        /// extension reads as a T; a file that does not read is skipped.
        /// </summary>
        protected static T[] ParseDirectory<T>(UriInfo directory) where T : AbstractFileInfo
        {
            return (from file in directory.EnumerateFileUriInfos(true, false)
                    let reader = AbstractFileFormatReader<AbstractFileInfo>.GetReader(file)
                    where reader != null
                    select reader.ReadFileInfo(file.FullName, new FileFormatLogger())).OfType<T>().ToArray();
        }
    }
}
