/*
 * Compares objects by identity, and RuntimeHelpers.GetHashCode gives an identity hash that ignores
 * any overridden GetHashCode, so two distinct instances that Equals would call equal stay separate
 * keys.
 */
namespace ZALRIVO.Common.Comparers
{
	using System.Collections.Generic;

	public class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
	{
		#region Static Fields

		public static readonly ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

		#endregion

		#region IEqualityComparer<T> Members

		public bool Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(T obj)
		{
			if (obj != null)
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			else
				return 0;
		}

		#endregion
	}
}
