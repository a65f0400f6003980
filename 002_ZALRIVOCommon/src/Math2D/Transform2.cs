using System;
using System.Linq;

namespace ZALRIVO.Common.Math2D
{
	/// <summary>
	/// Represents a matrix that can be used to transform a two-dimensional point or vector.
	/// </summary>
	public struct Transform2
	{
		/// <summary>
		/// Represents an identity (no-op) transform.
		/// </summary>
		public static readonly Transform2 Identity =
			new Transform2(
				 1, 0,
				 0, 1,
				 0, 0
				);

		/// <summary>
		/// The affine transformation component of the x-axis.
		/// </summary>
		public Vector2 X;

		/// <summary>
		/// The perspective distortion weight.
		/// </summary>
		public double XW;

		/// <summary>
		/// The affine transformation component of the y-axis.
		/// </summary>
		public Vector2 Y;

		/// <summary>
		/// The perspective distortion weight.
		/// </summary>
		public double YW;

		/// <summary>
		/// The translation vector component of the transform.
		/// </summary>
		public Vector2 P;

		/// <summary>
		/// The perspective distortion weight.
		/// </summary>
		/// <remarks>
		/// A value of 1 leaves homogeneous points in the plane w = 1.
		/// </remarks>
		public double PW;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Transform2"/> struct.
		/// </summary>
		/// <param name="transform">The transform from which new transform is initialized.</param>
		public Transform2( Transform2 transform )
		{
			// Copies all nine components, including the weights, so a perspective transform
			// survives the copy unchanged.
			this.X  = transform.X;
			this.XW = transform.XW;
			this.Y  = transform.Y;
			this.YW = transform.YW;
			this.P  = transform.P;
			this.PW = transform.PW;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Transform2"/> struct.
		/// </summary>
		/// <param name="xx">The xx matrix parameter.</param>
		/// <param name="xy">The xy matrix parameter.</param>
		/// <param name="yx">The yx matrix parameter.</param>
		/// <param name="yy">The yy matrix parameter.</param>
		/// <param name="px">The px matrix parameter.</param>
		/// <param name="py">The py matrix parameter.</param>
		public Transform2( double xx, double xy, double yx, double yy, double px, double py )
		{
			// The six-value form always builds an affine matrix: the weight column is fixed at 0,
			// 0, 1.
			this.X  = new Vector2( xx, xy );
			this.XW = 0.0;
			this.Y  = new Vector2( yx, yy );
			this.YW = 0.0;
			this.P  = new Vector2( px, py );
			this.PW = 1.0;
		}

		#endregion Constructors

		#region Instance methods

		/// <summary>
		/// Reinitializes the transform to the identity transform (no operation).
		/// </summary>
		public void LoadIdentity()
		{
			X.X = 1.0;
			X.Y = 0.0;
			XW = 0.0;
			Y.X = 0.0;
			Y.Y = 1.0;
			YW = 0.0;
			P.X = 0.0;
			P.Y = 0.0;
			PW = 1.0;
		}

		/// <summary>
		/// Adds a translation vector (offset) to this transform.
		/// </summary>
		/// <param name="x">
		/// The horizontal offset to add to this transform.
		/// </param>
		/// <param name="y">
		/// The vertical offset to add to this transform.
		/// </param>
		public void Translate( double x, double y )
		{
			// The offset is mapped through the current axes before being added, so it is in the
			// transform's local space. Example: with X = (0, 2) and Y = (-2, 0), Translate(1, 0)
			// adds (0, 2) to P.
			P.X += X.X * x + Y.X * y;
			P.Y += X.Y * x + Y.Y * y;
		}

		/// <summary>
		/// Rotates the transform by the specified angle in the clockwise direction (in radians).
		/// </summary>
		/// <param name="radianAngle">
		/// The angle (in radians) by which to rotate this transform.
		/// </param>
		public void Rotate( double radianAngle )
		{
			// Zero skips the work and leaves the matrix bit-for-bit unchanged; NaN also fails both
			// tests and is ignored.
			if( radianAngle > 0.0 || radianAngle < 0.0 )
			{
				double cos = Math.Cos( radianAngle );
				double sin = Math.Sin( radianAngle );

				// All six results are computed from the old values before any field is written,
				// because each new axis needs both old axes.
				double matXx = X.X * cos + Y.X * sin;
				double matXy = X.Y * cos + Y.Y * sin;
				double matXw = XW * cos + YW * sin;
				// With X = (1, 0), Y = (0, 1) and angle π/2 this gives X = (0, 1) and Y = (-1, 0).
				// P is left untouched, so the rotation happens about the local origin.
				double matYx = Y.X * cos - X.X * sin;
				double matYy = Y.Y * cos - X.Y * sin;
				double matYw = YW * cos - XW * sin;

				X.X = matXx;
				X.Y = matXy;
				XW = matXw;
				Y.X = matYx;
				Y.Y = matYy;
				YW = matYw;
			}
		}

		/// <summary>
		/// Gets a new transform that is rotated by the specified angle in the clockwise direction (in radians).
		/// </summary>
		/// <param name="radianAngle">
		/// The angle (in radians) by which to rotate this transform.
		/// </param>
		public Transform2 GetRotated( double radianAngle )
		{
			if(radianAngle > 0.0 || radianAngle < 0.0)
			{ 
				double cos = Math.Cos( radianAngle );
				double sin = Math.Sin( radianAngle );

				double matXx = this.X.X * cos + this.Y.X * sin;
				double matXy = this.X.Y * cos + this.Y.Y * sin;
				double matXw = this.XW * cos + this.YW * sin;
				double matYx = this.Y.X * cos - this.X.X * sin;
				double matYy = this.Y.Y * cos - this.X.Y * sin;
				double matYw = this.YW * cos - this.XW * sin;
				
				// The six-value constructor resets the weights to 0 and PW to 1, so the rotated
				// weights are set again afterwards. PW is always 1 in the result, whatever this.PW
				// was.
				return new Transform2( matXx, matXy, matYx, matYy, this.P.X, this.P.Y ) { XW = matXw, YW = matYw };
			}

			return new Transform2( this );
		}

		/// <summary>
		/// Uses only the 2x2 part: no translation and no perspective weight.
		/// </summary>
		private Vector2 ApplyRotation( Vector2 vector )
		{
			return new Vector2(
				this.X.X * vector.X + this.Y.X * vector.Y,
				this.X.Y * vector.X + this.Y.Y * vector.Y
			);
		}

		/// <summary>
		/// Multiplies this transform by (concatenates) another transform.
		/// </summary>
		/// <param name="transform">
		/// The transform to concatenate with this transform.
		/// </param>
		public void Multiply( Transform2 transform )
		{
			// The old values are saved first because every new component reads several old ones,
			// and this updates the fields in place.
			double oldXx = X.X;
			double oldXy = X.Y;
			double oldXw = XW;
			double oldYx = Y.X;
			double oldYy = Y.Y;
			double oldYw = YW;
			double oldPx = P.X;
			double oldPy = P.Y;
			double oldPw = PW;

			// Row-vector order: the result is the argument applied first, then this transform.
			X.X = oldXx * transform.X.X + oldYx * transform.X.Y + oldPx * transform.XW;
			X.Y = oldXy * transform.X.X + oldYy * transform.X.Y + oldPy * transform.XW;
			XW =  oldXw * transform.X.X + oldYw * transform.X.Y + oldPw * transform.XW;
			Y.X = oldXx * transform.Y.X + oldYx * transform.Y.Y + oldPx * transform.YW;
			Y.Y = oldXy * transform.Y.X + oldYy * transform.Y.Y + oldPy * transform.YW;
			YW =  oldXw * transform.Y.X + oldYw * transform.Y.Y + oldPw * transform.YW;
			P.X = oldXx * transform.P.X + oldYx * transform.P.Y + oldPx * transform.PW;
			P.Y = oldXy * transform.P.X + oldYy * transform.P.Y + oldPy * transform.PW;
			PW =  oldXw * transform.P.X + oldYw * transform.P.Y + oldPw * transform.PW;
		}

		/// <summary>
		/// Gets a new transform that is this transform multiplied by (concatenated with) another transform.
		/// </summary>
		/// <param name="transform">
		/// The transform to concatenate with this transform.
		/// </param>
		public Transform2 GetMultiplied( Transform2 transform )
		{
			double oldXx = X.X;
			double oldXy = X.Y;
			double oldXw = XW;
			double oldYx = Y.X;
			double oldYy = Y.Y;
			double oldYw = YW;
			double oldPx = P.X;
			double oldPy = P.Y;
			double oldPw = PW;

			// Every component is assigned below, so the all-zero default from the parameterless
			// constructor never shows through.
			Transform2 result = new Transform2();
			result.X.X = oldXx * transform.X.X + oldYx * transform.X.Y + oldPx * transform.XW;
			result.X.Y = oldXy * transform.X.X + oldYy * transform.X.Y + oldPy * transform.XW;
			result.XW  = oldXw * transform.X.X + oldYw * transform.X.Y + oldPw * transform.XW;
			result.Y.X = oldXx * transform.Y.X + oldYx * transform.Y.Y + oldPx * transform.YW;
			result.Y.Y = oldXy * transform.Y.X + oldYy * transform.Y.Y + oldPy * transform.YW;
			result.YW  = oldXw * transform.Y.X + oldYw * transform.Y.Y + oldPw * transform.YW;
			result.P.X = oldXx * transform.P.X + oldYx * transform.P.Y + oldPx * transform.PW;
			result.P.Y = oldXy * transform.P.X + oldYy * transform.P.Y + oldPy * transform.PW;
			result.PW  = oldXw * transform.P.X + oldYw * transform.P.Y + oldPw * transform.PW;

			return result;
		}

		/// <summary>
		/// Scales this transform by the specified uniform scaling factor.
		/// </summary>
		/// <param name="scaleFactor">
		/// The uniform scaling factor.
		/// </param>
		public void Scale( double scaleFactor )
		{
			// Only the axes are scaled. P and the weights are unchanged, so the translation is not
			// scaled.
			X.Scale( scaleFactor );
			Y.Scale( scaleFactor );
		}

		/// <summary>
		/// Scales this transform by the specified uniform scaling factor.
		/// </summary>
		/// <param name="scaleFactor">
		/// The uniform scaling factor.
		/// </param>
		public Transform2 GetScaled( double scaleFactor )
		{
			return
				new Transform2 {
					X = this.X.GetScaled( scaleFactor ),
					XW = this.XW,
					Y = this.Y.GetScaled( scaleFactor ),
					YW = this.YW,
					P = this.P,
					PW = this.PW,
				};
		}

		/// <summary>
		/// Scales this transform using the specified non-uniform scaling factors.
		/// </summary>
		/// <param name="scaleFactorX">
		/// The scaling factor for the transform's X axis.
		/// </param>
		/// <param name="scaleFactorY">
		/// The scaling factor for the transform's Y axis.
		/// </param>
		public void Scale( double scaleFactorX, double scaleFactorY )
		{
			X.Scale( scaleFactorX );
			Y.Scale( scaleFactorY );
		}

		/// <summary>
		/// Normalizes the affine component of the transform to a unit vector. The translation does not get changed.
		/// </summary>
		public void Normalize()
		{
			// Each axis is normalized on its own, so a skew between the axes is kept.
			X.Normalize();
			Y.Normalize();
		}

		/// <summary>
		/// Gets the transform with the affine component normalized.
		/// </summary>
		/// <returns>Normalized transform.</returns>
		public Transform2 GetNormalized()
		{
			return new Transform2 {
				X = this.X.GetNormalized(),
				XW = this.XW,
				Y = this.Y.GetNormalized(),
				YW = this.YW,
				P = this.P,
				PW = this.PW,
			};
		}
		#endregion Methods

		#region Utility methods

		/// <summary>
		/// Transforms the specified point.
		/// </summary>
		/// <param name="point">
		/// The point to transform.
		/// </param>
		/// <returns>
		/// The transformed point.
		/// </returns>
		public Common.Ui.Point2D Transform( Common.Ui.Point2D point )
		{
			// Assumes an affine matrix: the weights XW, YW and PW are ignored and there is no
			// perspective divide.
			return new Common.Ui.Point2D(
				this.X.X * point.X + this.Y.X * point.Y + this.P.X,
				this.X.Y * point.X + this.Y.Y * point.Y + this.P.Y
				);
		}

		/// <summary>
		/// Transforms the specified point.
		/// </summary>
		/// <param name="vector">
		/// Vector to transform.
		/// </param>
		/// <returns>
		/// The transformed point.
		/// </returns>
		/// <remarks>
		/// <para>
		/// The translation vector component of the transform is ignored. This is different from treating the passed
		/// value as a point.
		/// </para>
		/// </remarks>
		public Vector2 Transform( Vector2 vector )
		{
			return this.ApplyRotation( vector );
		}

		/// <summary>
		/// Transforms the specified <paramref name="x"/> and <paramref name="y"/> in place.
		/// </summary>
		/// <param name="x">
		/// The x-coordinate of the point to transform.
		/// </param>
		/// <param name="y">
		/// The y-coordinate of the point to transform.
		/// </param>
		public void Transform( ref double x, ref double y )
		{
			// Both results are computed before either ref is written, because newY needs the
			// original x.
			double newX = this.X.X * x + this.Y.X * y + this.P.X;
			double newY = this.X.Y * x + this.Y.Y * y + this.P.Y;
			x = newX;
			y = newY;
		}

		/// <summary>
		/// Gets a matrix that represents a translation.
		/// </summary>
		/// <param name="x">The translation amount along the x axis.</param>
		/// <param name="y">The translation amount along the y axis.</param>
		/// <returns>A <see cref="Transform2"/> structure that translates by <paramref name="x"/> and <paramref name="y"/>.</returns>
		public static Transform2 GetTranslation(double x, double y)
		{
			return new Transform2( 1, 0, 0, 1, x, y );
		}

		/// <summary>
		/// Returns a <see cref="Transform2"/> structure that rotates by the specified angle.
		/// </summary>
		/// <param name="radianAngle">
		/// The amount (in radians) to rotate the matrix. Rotation is clockwise.
		/// </param>
		/// <returns>
		/// A <see cref="Transform2"/> structure that rotates by <paramref name="radianAngle"/>.
		/// </returns>
		public static Transform2 GetRotation( double radianAngle )
		{
			// Rotating the identity gives a pure rotation with P = (0, 0).
			return Identity.GetRotated( radianAngle );
		}
		#endregion Utility methods
	}
}
