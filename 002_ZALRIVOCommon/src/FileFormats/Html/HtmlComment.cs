/*
 * Represents an HTML comment node with an empty name. It collects text in a builder that is
 * created on the first append or indentation call, indented or not according to the
 * WriteIndentation flag given at construction. Comments take no attributes, so adding one throws.
 */
using System;
using System.Linq;

using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Text;

namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlComment : AbstractHtmlTag
	{
		public HtmlOutputFlags Flags { get; private set; }

		public IIndentedStringBuilder Content { get; private set; }

		public HtmlComment(HtmlOutputFlags flags) : base(string.Empty)
		{
			Flags = flags;
		}

		public override void AddAttribute(string name, string value)
		{
			throw new NotSupportedException("HTML comments have no attributes");
		}

		public override void AppendContent(string text)
		{
			// The builder type is fixed by the flags at first use; later calls reuse the same
			// builder.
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
	}
}
