/*
 * Compares collections either as sets through helper classes or element by element in order, and
 * offers a null-tolerant emptiness check and bulk adding.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Helpers
{
	public static class CollectionHelpers
	{
		public static bool AreEquivalent<T>(IEnumerable<T> collection1, IEnumerable<T> collection2)
		{
			return SetHelper.AreEquivalent(TypeHelpers.ToSet(collection1), TypeHelpers.ToSet(collection2));
		}

		public static bool AllElementsAreEqual<T>(ICollection<T> collection1, ICollection<T> collection2)
		{
			return CollectionHelpers.AllElementsAreEqual(collection1, collection2, EqualityComparer<T>.Default);
		}

		/// <summary>
		/// Checks if both collections contain the same elements in an ordered form.  
		/// </summary>
		public static bool AllElementsAreEqual<T>(ICollection<T> collection1, ICollection<T> collection2, IEqualityComparer<T> equalityComparer)
		{
			if (collection1 != null)
			{
				// Differing counts fail at once, so the paired walk below only runs over
				// collections of equal size.
				if (collection2 != null && (collection1.Count == collection2.Count))
				{
					foreach (var tuple in EnumeratorHelper.EnumerateTuples(collection1 as IEnumerable<T>, collection2))
					{
						if (!equalityComparer.Equals(tuple.Item1, tuple.Item2))
						{
							return false;
						}
					}

					return true;
				}

				return false;
			}
			else
			{
				// Two null collections count as equal; null against non-null does not.
				return (collection2 == null);
			}
		}
		
		public static bool IsNullOrEmpty<T>(ICollection<T> collection)
		{
			return (collection == null || collection.Count == 0);
		}

		public static void AddRange<T>(ICollection<T> collection, IEnumerable<T> items)
		{
			// Each element goes through Add in enumeration order; a null items sequence makes the
			// foreach throw.
			foreach (var item in items)
			{
				collection.Add(item);
			}
		}
	}
}
