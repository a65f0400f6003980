/*
 * Builds an IEqualityComparer<TValue> from delegates for equality and, optionally, for hashing.
 */
namespace ZALRIVO.Common.Comparers
{
	using System;
	using System.Collections.Generic;

	public class GenericEqualityComparer<TValue> : IEqualityComparer<TValue>
	{
		private readonly Func<TValue, TValue, bool> comparisonFunc;
		private readonly Func<TValue, int> getHashCodeFunc;

		public GenericEqualityComparer(Func<TValue, TValue, bool> comparisonFunc)
		{
			this.comparisonFunc = comparisonFunc;
		}

		public GenericEqualityComparer(Func<TValue, TValue, bool> comparisonFunc, Func<TValue, int> getHashCodeFunc)
		{
			this.comparisonFunc = comparisonFunc;
			this.getHashCodeFunc = getHashCodeFunc;
		}

		public bool Equals(TValue x, TValue y)
		{
			return comparisonFunc(x, y);
		}

		public int GetHashCode(TValue obj)
		{
			// Without a hash delegate the value's own GetHashCode is used, so values the equality
			// delegate treats as equal must still hash alike or hash-based collections will miss
			// them.
			if (getHashCodeFunc == null)
				return obj.GetHashCode();
			else
				return getHashCodeFunc(obj);
		}
	}
}
