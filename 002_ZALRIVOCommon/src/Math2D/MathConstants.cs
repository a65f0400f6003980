/*
 * Angle conversion factors: multiply degrees by DegreeToRadian, radians by RadianToDegree.
 */
using System;

namespace ZALRIVO.Common.Math2D
{
	public static class MathConstants
	{
		public const double DegreeToRadian = Math.PI / 180.0;
		public const double RadianToDegree = 180.0 / Math.PI;
	}
}
