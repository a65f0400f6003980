/*
 * Handles new template file infos by doing nothing: ProcessNewFile ignores its argument and
 * returns 0.
 */
using SharedLibrary.IO;
using UpdateManager.FileFormats;
using UpdateManager.FileFormats.FuplaTemplate;

namespace UpdateManager.FileInfoHandlers
{
    public class FuplaTemplateFileInfoHandler : AbstractFileInfoHandler
    {
        public override int ProcessNewFile(AbstractFileInfo fileInfo)
        {
            return 0;
        }
    }
}
