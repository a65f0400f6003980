/*
 * Bit flags controlling HTML output; Default combines indentation and new lines and leaves the
 * other two flags off.
 */
using System;

namespace ZALRIVO.Common.FileFormats.Html
{
  [Flags]
  public enum HtmlOutputFlags
  {
    None = 0,
    IgnoreLineBreaksInTextContent = 1 << 0,
    WriteIndentation = 1 << 1,
    WriteNewLines = 1 << 2,
    UseDoubleQuotesForAttributes = 1 << 3,

    Default = WriteIndentation | WriteNewLines
  }
}
