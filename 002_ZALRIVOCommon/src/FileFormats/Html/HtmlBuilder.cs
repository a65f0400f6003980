/*
 * Builds an in-memory tree of IHtmlTag nodes through a cursor, currentTag, that receives every new
 * child, attribute and text. Each Begin call pushes the current node, adds the new node as its
 * child and makes it current; each End call pops the stack to restore the parent. Begin and End
 * calls must therefore be balanced. Ending with an empty stack makes Stack.Pop throw
 * InvalidOperationException. The special-tag helpers follow the same pattern: begin, set
 * attributes or text, end.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.FileFormats.Html
{
	/// <summary>
	/// Helper class to create HTML output.
	/// </summary>
	public class HtmlBuilder
	{
		private readonly HtmlOutputFlags flags;
		/// <summary>
		/// Insertion point for children, attributes, text and indentation; it starts as the root.
		/// </summary>
		private IHtmlTag currentTag;
		/// <summary>
		/// Holds the ancestors of currentTag, one entry per Begin call that has not yet been ended.
		/// </summary>
		private readonly Stack<IHtmlTag> tagStack = new Stack<IHtmlTag>();

		public IHtmlTag RootElement {
			get;
			private set;
		}

		public HtmlBuilder( IHtmlTag rootHtmlTag, HtmlOutputFlags flags = HtmlOutputFlags.Default )
		{
			this.flags = flags;
			// The root is current and the stack is empty, so an End call made now throws instead
			// of leaving the root.
			this.RootElement = this.currentTag = rootHtmlTag;
		}

		public HtmlBuilder( string rootElementName = null, HtmlOutputFlags flags = HtmlOutputFlags.Default )
		{
			this.flags = flags;
			// A null name gives an "html" root.
			this.RootElement = this.currentTag = new HtmlTag( rootElementName ?? "html", HtmlElementType.Normal, this.flags );
		}

		public HtmlLiteral AddLiteral( string literalString )
		{
			var hl = new HtmlLiteral( literalString );
			// The literal is added as a child but never made current, so it needs no End call.
			this.currentTag.AddTag( hl );
			return hl;
		}

		public HtmlPlaceholder AddPlaceholder()
		{
			var hp = new HtmlPlaceholder();
			this.currentTag.AddTag( hp );
			return hp;
		}

		public HtmlComment BeginComment()
		{
			this.tagStack.Push( this.currentTag );
			var comment = new HtmlComment( this.flags );
			this.currentTag.AddTag(comment);
			this.currentTag = comment;
			return comment;
		}

		public void EndComment()
		{
			// The pop does not check that the current node is a comment, so EndComment and
			// EndTag() can close each other's nodes.
			this.currentTag = this.tagStack.Pop();
		}

		public HtmlTag BeginTag( string tagName )
		{
			// Store the outer HTML element in the stack so we can pop it when we're done.
			this.tagStack.Push( this.currentTag );

			// Create the new tag.
			var htmlTag = new HtmlTag( tagName, this.flags );
			this.currentTag.AddTag( htmlTag );
			this.currentTag = htmlTag;
			return htmlTag;
		}

		public HtmlTag BeginTag( string tagName, HtmlElementType elementType )
		{
			// Store the outer HTML element in the stack so we can pop it when we're done.
			this.tagStack.Push( this.currentTag );

			// Create the new tag.
			var htmlTag = new HtmlTag( tagName, elementType, this.flags );
			this.currentTag.AddTag( htmlTag );
			this.currentTag = htmlTag;
			return htmlTag;
		}

		/// <summary>
		/// Used by AddLink to insert an already built HtmlTag subclass with the same
		/// push-and-descend steps as the public overloads.
		/// </summary>
		private void BeginTag( HtmlTag htmlTag )
		{
			// Store the outer HTML element in the stack so we can pop it when we're done.
			this.tagStack.Push( this.currentTag );

			// Add the new tag.
			this.currentTag.AddTag( htmlTag );
			this.currentTag = htmlTag;
		}

		public void EndTag( string tagName )
		{
			// The match ignores case, so BeginTag("DIV") followed by EndTag("div") succeeds. A
			// mismatch throws before the pop and leaves the cursor where it was.
			if( string.Equals( this.currentTag.Name, tagName, StringComparison.InvariantCultureIgnoreCase ) )
			{
				this.currentTag = this.tagStack.Pop();
			}
			else
			{
				throw new ArgumentException( string.Format( "Tag name '{0}' doesn't match the current tag ('{1}')", tagName, this.currentTag.Name ), "tagName" );
			}
		}

		public void AddAttribute( string name, string value )
		{
			this.currentTag.AddAttribute( name, value );
		}

		public void AppendText( string textContent )
		{
			this.currentTag.AppendContent( textContent );
		}

		public void AppendTextLine( string textContent )
		{
			this.currentTag.AppendContentLine( textContent );
		}

		public void EndTag()
		{
			this.currentTag = this.tagStack.Pop();
		}

		#region Special/common tags

		public void AddMeta( string name, string content )
		{
			// The first argument becomes the attribute name itself: AddMeta("charset", "utf-8")
			// yields a meta element carrying charset="utf-8". AddMetaCustom writes name= and
			// content= instead.
			this.BeginTag( "meta", HtmlElementType.Void );
			this.AddAttribute( name, content );
			this.EndTag( "meta" );
		}

		public void AddMetaCustom( string name, string content )
		{
			this.BeginTag( "meta", HtmlElementType.Void );
			this.AddAttribute( "name", name );
			this.AddAttribute( "content", content );
			this.EndTag( "meta" );
		}

		public HtmlLinkTag AddLink( string rel, string href )
		{
			var tag = new HtmlLinkTag( this.flags  );
			// Rel and HRef are assigned after insertion. This still works because HtmlLinkTag
			// reads them only when its attributes are enumerated.
			this.BeginTag( tag );
			tag.Rel = rel;
			tag.HRef = href;
			this.EndTag();

			return tag;
		}

		public void AddScriptSource( string sourcePath )
		{
			// Closed with the unnamed EndTag(), so no name check takes place.
			this.BeginTag( "script", HtmlElementType.RawText );	// since HTML5; all ScriptsBlocks are interpreted as JS
			this.AddAttribute( "src", sourcePath );
			this.EndTag();
		}

		public void AddStringContentTag( string tagName, string content )
		{
			this.BeginTag( tagName );
			this.AppendText( content );
			this.EndTag();
		}
		#endregion Special/common tags

		#region Whitespace (formatting)

		public void BeginIndentation()
		{
			// Indentation goes to whichever tag is current. A Begin or End call made between this
			// and EndIndentation sends the two calls to different tags.
			this.currentTag.BeginIndentation();
		}

		public void EndIndentation()
		{
			this.currentTag.EndIndentation();
		}

		#endregion Whitespace (formatting)
	}
}
