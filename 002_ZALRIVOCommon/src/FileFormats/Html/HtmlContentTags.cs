/*
 * Defines two leaf node types with an empty name: HtmlLiteral, which carries a string fixed at
 * construction, and HtmlPlaceholder, which carries nothing itself. Every mutating override throws
 * NotSupportedException, so neither node can take attributes, text or indentation.
 */
using System;

namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlLiteral
		: AbstractHtmlTag
	{
		public string LiteralString {
			get;
			private set;
		}

		public HtmlLiteral( string literalString )
			: base( string.Empty )
		{
			this.LiteralString = literalString;
		}

		public override void AddAttribute( string name, string value )
		{
			// HtmlBuilder never makes a literal current, so builder calls cannot reach these
			// throws. Only a caller holding the returned object can.
			throw new NotSupportedException();
		}

		public override void AppendContent( string textContent )
		{
			throw new NotSupportedException();
		}

		public override void AppendContentLine( string textContent )
		{
			throw new NotSupportedException();
		}

		public override void BeginIndentation()
		{
			throw new NotSupportedException();
		}

		public override void EndIndentation()
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Defines a place to store serialized versions of other tags.
	/// </summary>
	public class HtmlPlaceholder
		: AbstractHtmlTag
	{
		public HtmlPlaceholder()
			: base(string.Empty)
		{
		}

		public override void AddAttribute( string name, string value )
		{
			// As with HtmlLiteral, the builder adds placeholders without descending into them.
			throw new NotSupportedException();
		}

		public override void AppendContent( string textContent )
		{
			throw new NotSupportedException();
		}

		public override void AppendContentLine( string textContent )
		{
			throw new NotSupportedException();
		}

		public override void BeginIndentation()
		{
			throw new NotSupportedException();
		}

		public override void EndIndentation()
		{
			throw new NotSupportedException();
		}
	}
}
