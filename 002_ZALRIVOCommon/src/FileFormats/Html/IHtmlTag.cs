/*
 * Builds an HTML element with a name, child tags, attributes and text content, with
 * BeginIndentation and EndIndentation marking indented content.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.FileFormats.Html
{
  public interface IHtmlTag
  {
    string Name { get; }

    void AddTag(IHtmlTag tag);

    IEnumerable<IHtmlTag> EnumerateTags();

    void AddAttribute(string name, string value);

    void AppendContent(string textContent);

    void AppendContentLine(string textContent);

    void BeginIndentation();

    void EndIndentation();
  }
}
