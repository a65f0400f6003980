using System;

namespace ZALRIVO.Common.Math2D
{
	/// <summary>
	/// A two-dimensional vector; a mutable struct, so Scale and Normalize change only the copy
	/// they are called on.
	/// </summary>
	public struct Vector2
	{
		public double X;
		public double Y;

		public Vector2( double x, double y )
		{
			this.X = x;
			this.Y = y;
		}

		public void Scale( double scaleFactor )
		{
			this.X *= scaleFactor;
			this.Y *= scaleFactor;
		}

		public Vector2 GetScaled( double scaleFactor )
		{
			return new Vector2( this.X * scaleFactor, this.Y * scaleFactor );
		}

		/// <summary>
		/// A zero vector stays zero.
		/// </summary>
		public void Normalize()
		{
			var length = Math.Sqrt( this.X * this.X + this.Y * this.Y );
			if ( length != 0.0 )
			{
				this.X /= length;
				this.Y /= length;
			}
		}

		public Vector2 GetNormalized()
		{
			var result = this;
			result.Normalize();
			return result;
		}
	}
}
