/*
 * Adds an alpha component to Color3; the alpha-only constructor leaves R, G and B at their type's
 * default value.
 */
namespace ZALRIVO.Common.Ui
{
	public class Color4<TComponent> : Color3<TComponent>
	{
		public TComponent A { get; private set; }

		public Color4 ( TComponent a )
		{
			this.A = a;
		}

		public Color4 ( Color4<TComponent> color ) : base ( color )
		{
			this.A = color.A;
		}

		public Color4 ( Color3<TComponent> color, TComponent a ) : base ( color )
		{
			this.A = a;
		}

		public Color4 ( TComponent r, TComponent g, TComponent b, TComponent a ) : base ( r, g, b )
		{
			this.A = a;
		}
	}
}
