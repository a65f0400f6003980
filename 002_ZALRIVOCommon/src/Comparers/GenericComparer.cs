/*
 * Wraps a replaceable Comparison<T> as an IComparer<T>; while no function is set, Compare returns
 * 0 and every pair counts as equal.
 */
namespace ZALRIVO.Common.Comparers
{
	using System;
	using System.Collections.Generic;

	public class GenericComparer<T> : IComparer<T>
	{
		#region Public Constructors

		public GenericComparer()
		{
		}

		public GenericComparer(Comparison<T> compareFunction)
		{
			CompareFunction = compareFunction;
		}

		#endregion

		#region IComparer<T> Members

		public int Compare(T x, T y)
		{
			var compareFunction = CompareFunction;
			if (compareFunction != null)
				return compareFunction(x, y);
			else
				return 0;
		}

		#endregion

		#region Public Properties

		public Comparison<T> CompareFunction { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns true only when a different delegate reference is stored; passing null clears the
		/// function and makes Compare return 0.
		/// </summary>
		public bool SetCompareFunction(Comparison<T> compareFunction)
		{
			if (!ReferenceEquals(compareFunction, CompareFunction))
			{
				CompareFunction = compareFunction;
				return true;
			}

			return false;
		}

		#endregion

		#region Public Properties

		public bool HasCompareFunction => CompareFunction != null;

		#endregion
	}
}
