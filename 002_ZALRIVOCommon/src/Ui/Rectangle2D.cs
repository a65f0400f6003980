namespace ZALRIVO.Common.Ui
{
	/// <summary>
	/// A rectangle with double coordinates and size.
	/// </summary>
	public class Rectangle2D
	{
		public Rectangle2D ( double x, double y, double width, double height )
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Width { get; private set; }
		public double Height { get; private set; }
	}
}
