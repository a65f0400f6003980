/*
 * Mutable value-type point with public double X and Y fields.
 */
namespace ZALRIVO.Common.Ui
{
	public struct Point2D
	{
		public Point2D ( double x, double y )
		{
			this.X = x;
			this.Y = y;
		}

		public double X;
		public double Y;
	}
}
