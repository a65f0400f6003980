/*
 * Rectangle with settable integer position and unsigned size; the copy constructor takes all four
 * values from any IRectangle and leaves a zero-sized rectangle at the origin when given null.
 */
namespace ZALRIVO.Common.Ui
{
	public class MutableRectangle : IRectangle
	{
		public int X { get; set; }
		public int Y { get; set; }
		public uint Width { get; set; }
		public uint Height { get; set; }

		public MutableRectangle ()
		{
		}

		public MutableRectangle(uint width, uint height)
		{
			this.Width = width;
			this.Height = height;
		}

		public MutableRectangle(int x, int y, uint width, uint height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}

		public MutableRectangle(IRectangle rectangle)
		{
			if (rectangle != null)
			{
				this.X = rectangle.X;
				this.Y = rectangle.Y;
				this.Width = rectangle.Width;
				this.Height = rectangle.Height;
			}
		}
	}
}
