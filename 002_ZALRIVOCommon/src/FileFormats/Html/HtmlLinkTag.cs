/*
 * A void "link" element whose Rel and HRef properties, when non-null, replace any stored rel or
 * href attributes while the attributes are enumerated.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.FileFormats.Html
{
	public class HtmlLinkTag
		: HtmlTag
	{
		public string Rel { get; set; }
		public string HRef { get; set; }

		public HtmlLinkTag( HtmlOutputFlags flags )
			: base( "link", HtmlElementType.Void, flags )
		{
		}

		public override IEnumerable<HtmlAttribute> EnumerateAttributes()
		{
			bool hasRel = false;
			bool hasHref = false;

			foreach( var attr in base.EnumerateAttributes() )
			{
				if( string.Equals( attr.Name, "rel", StringComparison.InvariantCultureIgnoreCase ) )
				{
					// A stored rel is yielded only while Rel is null. Otherwise it is dropped, and
					// the property value is emitted after the loop.
					if( this.Rel == null )
					{
						hasRel = true;
						yield return attr;
					} 
				}
				else if( string.Equals( attr.Name, "href", StringComparison.InvariantCultureIgnoreCase ) )
				{
					if( this.HRef == null )
					{
						hasHref = true;
						yield return attr;
					}
				}
				else
				{
					yield return attr;
				}
			}

			// With Rel = "stylesheet", stored rel attributes are skipped, hasRel stays false, and
			// exactly one rel="stylesheet" is appended.
			if( !hasRel && this.Rel != null ) 
			{
				yield return new HtmlAttribute( "rel", this.Rel );
			}
			if( !hasHref && this.HRef != null ) 
			{
				yield return new HtmlAttribute( "href", this.HRef );
			}
		}
	}
}
