namespace ZALRIVO.Common.Ui
{
	/// <summary>
	/// An immutable rectangle; MutableRectangle is its changeable twin. Two rectangles are equal
	/// when position and size are equal.
	/// </summary>
	public class Rectangle : IRectangle
	{
		public static readonly Rectangle Empty = new Rectangle ();

		public int X { get; private set; }
		public int Y { get; private set; }
		public uint Width { get; private set; }
		public uint Height { get; private set; }

		public Rectangle ()
		{
		}

		public Rectangle ( uint width, uint height )
		{
			this.Width = width;
			this.Height = height;
		}

		public Rectangle ( int destx, int desty, uint width, uint height )
		{
			this.X = destx;
			this.Y = desty;
			this.Width = width;
			this.Height = height;
		}

		public Rectangle ( IRectangle rectangle )
			: this ( rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height )
		{
		}

		/// <summary>
		/// The right and bottom edges are outside the rectangle.
		/// </summary>
		public bool Contains ( int x, int y )
		{
			return x >= this.X && y >= this.Y && x < ( long )this.X + this.Width && y < ( long )this.Y + this.Height;
		}

		/// <summary>
		/// Returns null when the two rectangles do not overlap.
		/// </summary>
		public Rectangle GetIntersection ( IRectangle other )
		{
			return RectangleHelper.GetIntersection ( this, other );
		}

		public override bool Equals ( object obj )
		{
			var other = obj as Rectangle;
			return other != null && other.X == this.X && other.Y == this.Y && other.Width == this.Width && other.Height == this.Height;
		}

		public override int GetHashCode ()
		{
			return this.X ^ ( this.Y << 8 ) ^ ( int )( this.Width << 16 ) ^ ( int )( this.Height << 24 );
		}

		public override string ToString ()
		{
			return string.Format ( "{0},{1} {2}x{3}", this.X, this.Y, this.Width, this.Height );
		}
	}
}
