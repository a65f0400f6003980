/*
 * Mutable value-type point with public long X and Y fields.
 */
namespace ZALRIVO.Common.Ui
{
	public struct Point2L
	{
		public Point2L ( long x, long y )
		{
			this.X = x;
			this.Y = y;
		}

		public long X;
		public long Y;
	}
}
