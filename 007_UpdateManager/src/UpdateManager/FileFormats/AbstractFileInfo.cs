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
    }
}
