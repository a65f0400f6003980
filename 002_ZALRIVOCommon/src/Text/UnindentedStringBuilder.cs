/*
 * Implements IIndentedStringBuilder without indentation, so it can stand in where an indented
 * builder is expected but flat output is wanted. EnterIndentationLevel and LeaveIndentationLevel
 * do nothing. Append and AppendLine split text at "\r\n" like the indented builder and write each
 * piece through StringBuilder.AppendLine, so the effect is the text with each "\r\n" replaced by
 * Environment.NewLine.
 */
using System;
using System.Text;

namespace ZALRIVO.Common.Text
{
    public class UnindentedStringBuilder : IIndentedStringBuilder
    {
        private readonly StringBuilder builder;

        public UnindentedStringBuilder()
        {
            builder = new StringBuilder();
        }

        /// <summary>
        /// A passed builder is written into directly, keeping what it already holds; null gets a
        /// new builder.
        /// </summary>
        public UnindentedStringBuilder(StringBuilder builder)
        {
            this.builder = builder ?? new StringBuilder();
        }

        public void EnterIndentationLevel()
        {
        }

        public void LeaveIndentationLevel()
        {
        }

        public void Append(String text)
        {
            int startIndex = 0;

            Int32 foundIndex;
            if((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
            {
                var section = text.Substring(startIndex, foundIndex - startIndex);
                builder.AppendLine(section);

                startIndex = foundIndex + 2;

                while((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
                {
                    section = text.Substring(startIndex, foundIndex - startIndex);
                    // Both branches end the line; an empty piece just becomes a bare line end.
                    if(!String.IsNullOrEmpty(section))
                    {
                        builder.AppendLine(section);
                    }
                    else
                    {
                        builder.AppendLine();
                    }

                    startIndex = foundIndex + 2;
                }
            }

            // Text after the last "\r\n" is written without a line end, so the next Append
            // continues that line.
            if(text.Length > startIndex)
            {
                builder.Append(text.Substring(startIndex));
            }
        }

        /// <summary>
        /// Always finishes with a line end: AppendLine("") writes one newline, and
        /// AppendLine("x\r\n") writes "x" followed by an extra empty line.
        /// </summary>
        public void AppendLine(String text)
        {
            int startIndex = 0;

            Int32 foundIndex;
            if((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
            {
                var section = text.Substring(startIndex, foundIndex - startIndex);
                builder.AppendLine(section);

                startIndex = foundIndex + 2;

                while((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
                {
                    section = text.Substring(startIndex, foundIndex - startIndex);
                    if(!String.IsNullOrEmpty(section))
                    {
                        builder.AppendLine(section);
                    }
                    else
                    {
                        builder.AppendLine();
                    }

                    startIndex = foundIndex + 2;
                }
            }

            if(text.Length > startIndex)
            {
                builder.AppendLine(text.Substring(startIndex));
            }
            else
            {
                builder.AppendLine();
            }
        }

        /// <summary>
        /// The format is applied before splitting, so "\r\n" inside the arguments is converted too.
        /// </summary>
        public void AppendFormat(String format, params Object[] parameters)
        {
            Append(String.Format(format, parameters));
        }

        public override String ToString()
        {
            return builder.ToString();
        }
    }
}
