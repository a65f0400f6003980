/*
 * Gives text readers an Encoding that defaults to the English culture's ANSI code page,
 * independent of machine locale; subclasses may replace it.
 */
using System.Text;

namespace UpdateManager.FileFormats
{
    public abstract class AbstractTextFileFormatReader<TResult> : AbstractFileFormatReader<TResult>
    {
        public Encoding Encoding { get; protected set; }

        protected AbstractTextFileFormatReader()
        {
            Encoding = Encoding.GetEncoding(System.Globalization.CultureInfo.GetCultureInfo("en").TextInfo.ANSICodePage);
        }
    }
}
