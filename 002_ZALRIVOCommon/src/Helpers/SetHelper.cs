/*
 * Set queries that accept null sets: Contains, GetCount, Enumerate and HaveIntersectingItems treat
 * null as empty, while AreEquivalent counts null equal only to null.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Helpers {
	public static class SetHelper {
		public static bool AreEquivalent<T>(ISet<T> hashSet1, ISet<T> hashSet2) {
			if (hashSet1 != null) {
				if (hashSet2 != null) {
					// Different counts rule out a match before any per-item lookups.
					if (hashSet1.Count != hashSet2.Count) {
						return false;
					}
					foreach (var item in hashSet1) {
						if (!hashSet2.Contains(item)) {
							return false;
						}

					}
					return true;
				} else {
					return false;
				}
			} else {
				return hashSet2 == null;
			}
		}

		public static bool Contains<T>(ISet<T> hashSet, T value) {
			return hashSet != null && hashSet.Contains(value);
		}

		/// <summary>
		/// Loops over the first set and looks items up in the second, so passing the smaller set
		/// first means fewer iterations.
		/// </summary>
		public static bool HaveIntersectingItems<T>(ISet<T> smallerHashSet, ISet<T> biggerHashSet) {
			if (smallerHashSet != null && biggerHashSet != null) {
				foreach (var item in smallerHashSet) {
					if (biggerHashSet.Contains(item)) {
						return true;
					}
				}
			}
			return false;

		}

		public static uint GetCount<T>(ISet<T> hashSet) {
			return hashSet != null ? (uint)hashSet.Count : 0;
		}

		/// <summary>
		/// Since this is an iterator, the null check runs only when enumeration starts.
		/// </summary>
		public static IEnumerable<T> Enumerate<T>(ISet<T> hashSet) {
			if (hashSet != null) {
				foreach (var item in hashSet) {
					yield return item;
				}
			}
		}

	}
}
