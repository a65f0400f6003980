/*
 * Generic three-component color whose R, G and B are set only through its constructors; the copy
 * constructor takes all three from another color.
 */
namespace ZALRIVO.Common.Ui
{
	public class Color3<TComponent>
	{
		public TComponent R { get; private set; }
		public TComponent G { get; private set; }
		public TComponent B { get; private set; }

		public Color3 ()
		{
		}

		public Color3 ( Color3<TComponent> color )
		{
			this.R = color.R;
			this.G = color.G;
			this.B = color.B;
		}

		public Color3 ( TComponent r, TComponent g, TComponent b )
		{
			this.R = r;
			this.G = g;
			this.B = b;
		}
	}
}
