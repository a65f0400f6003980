namespace ZALRIVO.Common.FileFormats.Html
{
  /// <summary>
  /// Selects how an element's tags and content are written.
  /// </summary>
  public enum HtmlElementType
  {
    /// <summary>
    /// Only attributes are present. No text content or tags can be added.
    /// </summary>
    Void,

    /// <summary>
    /// Text content. No tags or content escaping is applied to the text content.
    /// </summary>
    RawText,

    /// <summary>
    /// Text content. No tags or content are allowed, but content escaping is applied to the text content.
    /// </summary>
    EscapeableRawText,

    /// <summary>
    /// No specific formatting rules are applied. Used for foreign elements like MathML or SVG.
    /// </summary>
    Foreign,

    /// <summary>
    /// The element is used with simple note-specific rules:
    /// The start tag is always written; whether it is written as self-closing or not depends on the
    /// presence of child tags or text context.
    /// The end tag is only written if there is no 'scoping' parent above the element.
    /// If the element has text content or child elements, the ending tag is also written.
    /// </summary>
    Normal
  }
}
