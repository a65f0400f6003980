/*
 * Set helpers that treat a null HashSet as empty: a set is created on the first add, and the
 * Remove overloads turn a set emptied by a removal back into null. The ref overloads update the
 * caller's variable, while the others return the set, which the caller must store back.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Helpers {
	public static class HashSetHelper {

		public static bool Add<T>(ref HashSet<T> hashSet, T value) {
			if (hashSet != null) {
				return hashSet.Add(value);
			} else {
				hashSet = new HashSet<T> { value };
				return true;
			}
		}

		public static HashSet<T> Add<T>(HashSet<T> hashSet, T value) {
			if (hashSet != null) {
				hashSet.Add(value);
				return hashSet;
			} else {
				return new HashSet<T> { value };
			}
		}

		/// <summary>
		/// The comparer is used only when a new set is created; an existing set keeps its own
		/// comparer.
		/// </summary>
		public static HashSet<T> Add<T>(HashSet<T> hashSet, IEqualityComparer<T> valueEqualityComparer, T value) {
			if (hashSet != null) {
				hashSet.Add(value);
				return hashSet;
			} else {
				return new HashSet<T>(valueEqualityComparer) { value };
			}

		}


		/// <summary>
		/// A null values leaves hashSet as it is, even when it is null; a null hashSet becomes a
		/// new set of values with the default comparer.
		/// </summary>
		public static HashSet<T> AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> values) {
			if (values != null) {
				if (hashSet != null) {
					foreach (var value in values) {
						hashSet.Add(value);
					}
					return hashSet;
				} else {
					return new HashSet<T>(values);
				}
			}
			return hashSet;
		}

		public static bool Remove<T>(ref HashSet<T> hashSet, T value) {
			if (hashSet != null && hashSet.Remove(value)) {
				if (hashSet.Count == 0) {
					hashSet = null;
				}
				return true;
			}
			return false;
		}

		public static HashSet<T> Remove<T>(HashSet<T> hashSet, T value) {
			if (hashSet != null) {
				if (hashSet.Remove(value)) {
					return hashSet.Count == 0 ? null : hashSet;
				}
			}
			return hashSet;
		}

		/// <summary>
		/// If hashSet is null returns 0
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="hashSet"></param>
		/// <param name="valuesToRemove"></param>
		/// <returns>number of removed values</returns>
		[System.Obsolete("Replace with ISet.ExceptWith()")]
		public static uint RemoveRange<T>(HashSet<T> hashSet, IEnumerable<T> valuesToRemove) {
			// A null set returns 0 without enumerating valuesToRemove; a value repeated in it
			// counts once, because the second Remove returns false.
			if (hashSet != null) {
				uint removedItems = 0;
				foreach (var valueToRemove in valuesToRemove) {
					if (hashSet.Remove(valueToRemove)) {
						removedItems++;
					}
				}
				return removedItems;
			} else {
				return 0;
			}
		}


	}
}
