/*
 * An HTML element with a name, attributes, child tags from its base class and a text buffer
 * created on first use. Its element type is either given explicitly or looked up
 * case-insensitively in the static name sets, and it controls how HtmlTextWriter writes the
 * element: Void elements get no content and no closing tag, RawText content is written unescaped,
 * and all other content is HTML-encoded.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Text;

namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlTag : AbstractHtmlTag
	{
		/// <summary>
		/// The sets are checked in order, and a name found in none of them is Normal; for example
		/// "BR" is Void because the comparison ignores case.
		/// </summary>
		public static HtmlElementType GetElementType(string elementTagName)
		{
			if (VoidElementTagNames.Contains(elementTagName)) { return HtmlElementType.Void; }
			if (RawTextElementTagNames.Contains(elementTagName)) { return HtmlElementType.RawText; }
			if (EscapeableRawTextElementTagNames.Contains(elementTagName)) { return HtmlElementType.EscapeableRawText; }
			return HtmlElementType.Normal;
		}

		public HtmlOutputFlags Flags { get; private set; }
		public HtmlElementType ElementType { get; private set; }
		/// <summary>
		/// Kept as whatever ListHelper.Add returns and read back through ListHelper.Enumerate.
		/// </summary>
		protected List<HtmlAttribute> Attributes { get; private set; }

		public IIndentedStringBuilder Content { get; private set; }

		public HtmlTag(string name, HtmlOutputFlags flags) : this(name, GetElementType(name), flags)
		{
		}

		public HtmlTag(string name, HtmlElementType elementType, HtmlOutputFlags flags) : base(name)
		{
			Flags = flags;
			ElementType = elementType;
		}

		public override void AddAttribute(string name, string value)
		{
			// Duplicate names are not merged; each call adds one more entry to the list.
			Attributes = ListHelper.Add(Attributes, new HtmlAttribute(name, value));
		}

		public virtual IEnumerable<HtmlAttribute> EnumerateAttributes()
		{
			return ListHelper.Enumerate(Attributes);
		}

		public override void AppendContent(string text)
		{
			// Indented or unindented builder depending on the WriteIndentation flag, chosen once
			// on first use.
			if (Content == null) Content = Flags.HasFlag(HtmlOutputFlags.WriteIndentation) ? new IndentedStringBuilder() : (IIndentedStringBuilder)new UnindentedStringBuilder();
			Content.Append(text);
		}

		public override void AppendContentLine(string text)
		{
			if (Content == null) Content = Flags.HasFlag(HtmlOutputFlags.WriteIndentation) ? new IndentedStringBuilder() : (IIndentedStringBuilder)new UnindentedStringBuilder();
			Content.AppendLine(text);
		}

		public override void BeginIndentation()
		{
			if (Content == null) Content = Flags.HasFlag(HtmlOutputFlags.WriteIndentation) ? new IndentedStringBuilder() : (IIndentedStringBuilder)new UnindentedStringBuilder();
			Content.EnterIndentationLevel();
		}

		public override void EndIndentation()
		{
			// Requires an earlier append or BeginIndentation call, because only those create
			// Content.
			Content.LeaveIndentationLevel();
		}

		// ReSharper disable SuggestVarOrType_Elsewhere

		public static HashSet<string> VoidElementTagNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
		{
			"area", "base", "br", "col", "embed", "hr", "img", "input", "keygen", "link", "menuitem", "meta", "param", "source", "track", "wbr"
		};

		/// <summary>
		/// Content of script and style elements is written without escaping, with "\n" between its
		/// lines.
		/// </summary>
		public static HashSet<string> RawTextElementTagNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
		{
			"script", "style"
		};

		/// <summary>
		/// HtmlTextWriter has no special case for these, so title and textarea text is encoded like
		/// that of Normal elements.
		/// </summary>
		public static HashSet<string> EscapeableRawTextElementTagNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
		{
			"title", "textarea"
		};

		// ReSharper restore SuggestVarOrType_Elsewhere
	}
}
