/*
 * Serialises a tree of IHtmlTag objects to a TextWriter, choosing the output by runtime type:
 * elements with attributes, children and text; placeholders that contribute only their children;
 * literals written verbatim; and comments around their children. Flags set the format.
 * WriteNewLines makes NewLine CRLF instead of empty, WriteIndentation adds one tab per depth
 * level, and attributes get double quotes when either the writer's flags or the tag's flags ask
 * for them. Dispose flushes but leaves the TextWriter open for its owner.
 */
using System;
using System.IO;
using System.Net;
using System.Text;


namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlTextWriter : AbstractDisposable
	{
		private TextWriter writer;

		public HtmlOutputFlags Flags { get; private set; }
		public string NewLine { get; set; }

		public HtmlTextWriter(TextWriter writer) : this(writer, HtmlOutputFlags.Default)
		{
		}

		public HtmlTextWriter(TextWriter writer, HtmlOutputFlags flags)
		{
			Flags = flags;
			// With an empty NewLine, output runs together on one line, except for literals and
			// multi-line raw text.
			NewLine = Flags.HasFlag(HtmlOutputFlags.WriteNewLines) ? "\r\n" : string.Empty;
			this.writer = writer;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && writer != null)
			{
				// Only flushes; the TextWriter is not closed.
				writer.Flush();
				writer = null;
			}
		}

		public void WriteDocType()
		{
			writer.Write("<!DOCTYPE html>"+NewLine);
		}

		public void Write(IHtmlTag tag)
		{
			Write(tag, 0);
		}

		public string GetIndentationString(uint depth)
		{
			if (Flags.HasFlag(HtmlOutputFlags.WriteIndentation)) return string.Empty.PadLeft((int)depth, '\t');
			return string.Empty;
		}

		/// <summary>
		/// Tags of any other type produce no output.
		/// </summary>
		public void Write(IHtmlTag tag, uint depth)
		{
			// The HtmlTag variable makes the compiler choose the HtmlTag overload, so this call
			// does not recurse into this method.
			var htmlTag = tag as HtmlTag;
			if (htmlTag != null)
				Write(htmlTag, depth);
			else
			{
				var placeholder = tag as HtmlPlaceholder;
				if (placeholder != null)
				{
					// A placeholder's children stay at the placeholder's own depth; indentation
					// follows only if at least one child was written.
					if (WriteTagContents(placeholder, depth))
					{
						writer.Write(GetIndentationString(depth));
					}
				}
				else
				{
					// Literals end with the TextWriter's own line ending, not with this writer's
					// NewLine.
					var literal = tag as HtmlLiteral;
					if (literal != null)
						writer.WriteLine(literal.LiteralString);
					else
					{
						var comment = tag as HtmlComment;
						if (comment != null)
						{
							writer.Write("<!--");
							// The comment's children are written at the comment's own depth.
							WriteTagContents(comment, depth);
							writer.WriteLine("-->");
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops \r, turns \n into the two characters backslash and n, and replaces only the single
		/// quote with a character reference; for example "it's\r\n" becomes "it&amp;#39;s" followed
		/// by backslash-n. Null and empty input are returned unchanged.
		/// </summary>
		public static string EscapeSingleQuotedAttributeValue(string attributeValueString)
		{
			if (!string.IsNullOrEmpty(attributeValueString))
			{
				var str = new StringBuilder();
				foreach (var c in attributeValueString)
				{
					switch (c)
					{
						case '\r':
							continue;
						case '\n':
							str.Append("\\n");
							continue;
						case '\'':
							str.Append("&#" + ((int)c) + ";");
							continue;
					}
					str.Append(c);
				}
				return str.ToString();
			}
			return attributeValueString;
		}

		/// <summary>
		/// Same rules as the single-quoted version, with the double quote becoming "&amp;#34;"
		/// instead.
		/// </summary>
		public static string EscapeDoubleQuotedAttributeValue(string attributeValueString)
		{
			if (!string.IsNullOrEmpty(attributeValueString))
			{
				var str = new StringBuilder();
				foreach (var c in attributeValueString)
				{
					switch (c)
					{
						case '\r':
							continue;
						case '\n':
							str.Append("\\n");
							continue;
						case '\"':
							str.Append("&#"+((int)c)+";");
							continue;
					}
					str.Append(c);
				}
				return str.ToString();
			}
			return attributeValueString;
		}

		public static string EscapeTextContent(string textContent)
		{
			if (string.IsNullOrEmpty(textContent)) return textContent;
			// WebUtility.HtmlEncode turns characters such as <, > and & into entities.
			return WebUtility.HtmlEncode(textContent);			
		}

		/// <summary>
		/// NewLine is written only if there is at least one child, and the return value tells the
		/// caller whether to indent before whatever follows.
		/// </summary>
		public bool WriteTagContents(IHtmlTag tag, uint depth)
		{
			using (var enumerator = tag.EnumerateTags().GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					writer.Write(NewLine);
					do
					{
						var current = enumerator.Current;
						Write(current, depth);
					} while (enumerator.MoveNext());
					return true;
				}
			}
			return false;
		}

		public void Write(HtmlTag tag, uint depth)
		{
			// The indentation is kept so the closing tag can line up with the opening one.
			string line = GetIndentationString(depth);
			writer.Write(line + "<" + tag.Name);
			if (Flags.HasFlag(HtmlOutputFlags.UseDoubleQuotesForAttributes) || tag.Flags.HasFlag(HtmlOutputFlags.UseDoubleQuotesForAttributes))
			{
				foreach (var attribute in tag.EnumerateAttributes())
				{
					// A null value gives a bare attribute, such as " disabled".
					if (attribute.Value != null)
					{
						var escapedAttributeValue = EscapeDoubleQuotedAttributeValue(attribute.Value);
						writer.Write(" " + attribute.Name + "=\"" + escapedAttributeValue + '\"');
					}
					else
					{
						writer.Write(" " + attribute.Name);
					}
				}
			}
			else
			{
				foreach (var attribute in tag.EnumerateAttributes())
				{
					if (attribute.Value != null)
					{
						var escapedAttributeValue = EscapeSingleQuotedAttributeValue(attribute.Value);
						writer.Write(" " + attribute.Name + "='" + escapedAttributeValue + '\'');
					}
					else
					{
						writer.Write(" " + attribute.Name);
					}
				}
			}
			// Void elements end right after ">", with no children, content or closing tag.
			if (tag.ElementType == HtmlElementType.Void)
			{
				writer.Write(">" + NewLine);
			}
			else
			{
				writer.Write(">");
				bool noInstructions = true;
				uint childDepth = depth + 1;
				// Children go one level deeper; after them, this tag's indentation places the
				// following text or closing tag.
				if (WriteTagContents(tag, childDepth))
				{
					writer.Write(line);
				}
				if (tag.Content != null)
				{
					var linePrefix = string.Empty;
					var textLinePrefix = string.Empty;
					// With IgnoreLineBreaksInTextContent both prefixes stay empty, so the lines of
					// multi-line text are joined with nothing between them.
					if (!Flags.HasFlag(HtmlOutputFlags.IgnoreLineBreaksInTextContent))
					{
						linePrefix = GetIndentationString(childDepth);
						if (tag.ElementType == HtmlElementType.RawText)
						{
							// Raw text uses "\n" even when NewLine is empty, so script and style
							// lines stay separate.
							textLinePrefix = "\n" + linePrefix;
						}
						else
						{
							textLinePrefix = NewLine + linePrefix;
						}
					}
					var textContent = tag.Content.ToString();
					// Multi-line example with newlines and indentation on: a p tag at depth 1
					// holding "a\nb" writes "\t<p>", then "\r\n\t\ta" and "\r\n\t\tb", then
					// "\r\n\t</p>\r\n".
					if (textContent.IndexOf('\n') >= 0)
					{
						using (var reader = new StringReader(textContent))
						{
							string nextLine;
							while ((nextLine = reader.ReadLine()) != null)
							{
								if (tag.ElementType == HtmlElementType.RawText)
								{
									writer.Write(textLinePrefix+nextLine);
								}
								else
								{
									writer.Write(textLinePrefix + EscapeTextContent(nextLine));
								}
							}
							// Only multi-line text sets this, which puts the closing tag on a new,
							// indented line.
							noInstructions = false;
						}
					}
					else
					{
						// Single-line text stays on the line of the opening tag.
						if (tag.ElementType == HtmlElementType.RawText)
						{
							writer.Write(textContent);
						}
						else
						{
							writer.Write(EscapeTextContent(textContent));
						}
					}
				}
				if (!noInstructions)
				{
					writer.Write(NewLine + line);
				}
				writer.Write("</" + tag.Name + ">" + NewLine);
			}
		}
	}
}
