/*
 * Returns a clone of values implementing ICloneable, throwing if the clone is not a T; other
 * values are returned unchanged.
 */
using System;


namespace ZALRIVO.Common.Helpers
{
	public static class CloneHelper
	{
		public static T CloneIfCloneable<T>(T cloneSource)
		{
			ICloneable cloneable = cloneSource as ICloneable;

			if (cloneable != null)
			{
				object clone = cloneable.Clone();

				if (clone is T)
				{
					return (T)clone;
				}
				else
				{
					throw new Exception("Type of clone doesn't match the cloned object's type");
				}
			}

			return cloneSource;
		}
	}
}
