using System;

namespace ZALRIVO.Common.Ui
{
	public static class RectangleHelper
	{
		/// <summary>
		/// Returns null when the rectangles do not overlap; rectangles that only touch at an edge do
		/// not overlap. A null rectangle stands for no bound, as a null clip rectangle does, so the
		/// other one is returned.
		/// </summary>
		public static Rectangle GetIntersection ( IRectangle rectangle1, IRectangle rectangle2 )
		{
			if ( rectangle1 == null || rectangle2 == null )
				return ToImmutable ( rectangle1 ?? rectangle2 );
			long left = Math.Max ( rectangle1.X, rectangle2.X );
			long top = Math.Max ( rectangle1.Y, rectangle2.Y );
			long right = Math.Min ( ( long )rectangle1.X + rectangle1.Width, ( long )rectangle2.X + rectangle2.Width );
			long bottom = Math.Min ( ( long )rectangle1.Y + rectangle1.Height, ( long )rectangle2.Y + rectangle2.Height );
			if ( right <= left || bottom <= top )
				return null;
			return new Rectangle ( ( int )left, ( int )top, ( uint )( right - left ), ( uint )( bottom - top ) );
		}

		public static bool IntersectsWith ( this IRectangle rectangle1, IRectangle rectangle2 )
		{
			return GetIntersection ( rectangle1, rectangle2 ) != null;
		}

		public static MutableRectangle ToMutable ( Rectangle rectangle )
		{
			return rectangle != null ? new MutableRectangle ( rectangle ) : null;
		}

		public static Rectangle ToImmutable ( this IRectangle rectangle )
		{
			return rectangle != null ? new Rectangle ( rectangle ) : null;
		}
	}
}
