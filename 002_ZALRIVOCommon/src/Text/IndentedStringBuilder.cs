/*
 * Builds text in which every line starts with one tab per current indentation level. Text is split
 * at "\r\n" and each piece is written through StringBuilder.AppendLine, so line ends come out as
 * Environment.NewLine. A flag remembers whether the next write begins a line, so several Append
 * calls on one line are indented only once. EnterIndentationLevel and LeaveIndentationLevel are
 * meant to be called in pairs around nested content.
 */
using System;
using System.Text;

namespace ZALRIVO.Common.Text
{
    public class IndentedStringBuilder : IIndentedStringBuilder
    {
        private uint indentationLevel;
        private readonly StringBuilder builder;
        private String indentationString = String.Empty;
        private const char indentationCharacter = '\t';
        /// <summary>
        /// True when nothing has been written yet or the last write ended a line, meaning the next
        /// non-empty write must be preceded by the indentation string.
        /// </summary>
        private bool insertPositionIsBeginOfLine = true;

        public IndentedStringBuilder()
        {
            builder = new StringBuilder();
        }

        /// <summary>
        /// A passed builder is written into directly, so text it already holds stays in front of
        /// the output; null gets a new builder.
        /// </summary>
        public IndentedStringBuilder(StringBuilder builder)
        {
            this.builder = builder ?? new StringBuilder();
        }

        public void EnterIndentationLevel()
        {
            indentationLevel++;
            // The tab string is rebuilt on each level change rather than on each line; for
            // example, level 2 gives two tabs.
            indentationString = String.Empty.PadLeft((int) indentationLevel, indentationCharacter);
        }

        public void LeaveIndentationLevel()
        {
            indentationLevel--;
            indentationString = String.Empty.PadLeft((int) indentationLevel, indentationCharacter);
        }

        /// <summary>
        /// text must not be null. At level 2 from the start of a line, Append("a\r\nb") writes two
        /// tabs, "a", a newline, two tabs and "b", leaving the position mid-line.
        /// </summary>
        public void Append(String text)
        {
            int startIndex = 0;

            Int32 foundIndex;
            if((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
            {
                // The first piece continues the current line, so it gets indentation only if that
                // line is still empty.
                if(insertPositionIsBeginOfLine)
                {
                    builder.Append(indentationString);
                }

                var section = text.Substring(startIndex, foundIndex - startIndex);
                builder.AppendLine(section);
                insertPositionIsBeginOfLine = true;

                startIndex = foundIndex + 2;

                while((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
                {
                    section = text.Substring(startIndex, foundIndex - startIndex);
                    // Later pieces always start a new line; empty ones are written without
                    // indentation so blank lines carry no trailing tabs.
                    if(!String.IsNullOrEmpty(section))
                    {
                        builder.Append(indentationString);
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
                if(insertPositionIsBeginOfLine)
                {
                    builder.Append(indentationString);
                }

                builder.Append(text.Substring(startIndex));
                insertPositionIsBeginOfLine = false;
            }
            else if(text.Length > 0)
            {
                // Text that ends with "\r\n" leaves the next insert at the start of a line; empty
                // text leaves the insert position as it was.
                insertPositionIsBeginOfLine = true;
            }
        }

        /// <summary>
        /// Same splitting as Append, but the output always ends with a newline. An empty or
        /// "\r\n"-terminated text still adds one more line end; for example, AppendLine("x\r\n")
        /// produces "x" and then an empty line.
        /// </summary>
        public void AppendLine(String text)
        {
            int startIndex = 0;

            Int32 foundIndex;
            if((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
            {
                if(insertPositionIsBeginOfLine)
                {
                    builder.Append(indentationString);
                }

                var section = text.Substring(startIndex, foundIndex - startIndex);
                builder.AppendLine(section);
                insertPositionIsBeginOfLine = true;

                startIndex = foundIndex + 2;

                while((foundIndex = text.IndexOf("\r\n", startIndex, StringComparison.InvariantCulture)) >= 0)
                {
                    section = text.Substring(startIndex, foundIndex - startIndex);
                    if(!String.IsNullOrEmpty(section))
                    {
                        builder.Append(indentationString);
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
                if(insertPositionIsBeginOfLine)
                {
                    builder.Append(indentationString);
                }

                builder.AppendLine(text.Substring(startIndex));
            }
            else
            {
                builder.AppendLine();
            }

            insertPositionIsBeginOfLine = true;
        }

        /// <summary>
        /// Formatting happens before splitting, so "\r\n" inside formatted arguments is indented
        /// like literal text.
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
