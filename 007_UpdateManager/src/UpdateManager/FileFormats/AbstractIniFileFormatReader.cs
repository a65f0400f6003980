/*
 * Decodes the whole stream with the inherited Encoding, parses it as an INI file with '#' comments
 * unless a subclass overrides CommentSeparatorChar, and hands the parsed file to the abstract
 * overload. Empty content or a null parse result yields default(TResult).
 */
using System.IO;
using SharedLibrary.IO;
using UpdateManager.Logging;

namespace UpdateManager.FileFormats
{
    public abstract class AbstractIniFileFormatReader<TResult> : AbstractTextFileFormatReader<TResult>
    {
        public override TResult ReadFileInfo(
            UriInfo fileUriInfo,
            Stream stream,
            ILogger logger)
        {
            // Disposing the StreamReader also closes the given stream, so it cannot be read again
            // afterwards.
            using (var streamReader = new StreamReader(stream, Encoding))
            {
                var fileContent = streamReader.ReadToEnd();
                if (fileContent.Length > 0)
                {
                    using (var iniFile = IniFileEx.Parse(
                        fileContent,
                        IniFileEx.OptionDuplicateName.IgnoreSecond,
                        false,
                        false,
                        false,
                        false,
                        CommentSeparatorChar))
                    {
                        if (iniFile != null)
                        {
                            return ReadFileInfo(fileUriInfo, iniFile, logger);
                        }
                    }
                }
            }
            return default(TResult);
        }

        protected abstract TResult ReadFileInfo(UriInfo fileUriInfo, IniFileEx iniFile, ILogger logger);

        protected virtual char CommentSeparatorChar
        {
            get { return '#'; }
        }
    }
}
