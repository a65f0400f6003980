using System.Collections.Generic;

namespace ZALRIVO.Common.Helpers {
	/// <summary>
	/// Helpers for lists that are made on first add and kept null while empty, so that many small
	/// owners (tree nodes, tags) hold no empty lists. Every read accepts a null list.
	/// </summary>
	public static class ListHelper {

		public static List<T> Add<T>(List<T> list, T value) {
			if (list != null) {
				list.Add(value);
				return list;
			}
			return new List<T> { value };
		}

		public static void Add<T>(ref List<T> list, T value) {
			list = Add(list, value);
		}

		public static void Add<T>(ref List<T> list, IEnumerable<T> values) {
			if (list != null) {
				list.AddRange(values);
			} else {
				list = new List<T>(values);
			}
			if (list.Count == 0) {
				list = null;
			}
		}

		/// <summary>
		/// An index past the end appends, so (uint)-1 stands for "at the end".
		/// </summary>
		public static void Insert<T>(ref List<T> list, uint index, T value) {
			if (list == null) {
				list = new List<T>();
			}
			list.Insert((int)System.Math.Min(index, (uint)list.Count), value);
		}

		public static void InsertRange<T>(ref List<T> list, uint index, IEnumerable<T> values) {
			if (list == null) {
				list = new List<T>();
			}
			list.InsertRange((int)System.Math.Min(index, (uint)list.Count), values);
			if (list.Count == 0) {
				list = null;
			}
		}

		public static bool Remove<T>(ref List<T> list, T value) {
			return Remove(ref list, value, null);
		}

		/// <summary>
		/// Sets the list to null once its last item is removed. A null comparer means the default
		/// equality.
		/// </summary>
		public static bool Remove<T>(ref List<T> list, T value, IEqualityComparer<T> equalityComparer) {
			var index = IndexOf(list, value, equalityComparer);
			if (index < 0) {
				return false;
			}
			list.RemoveAt(index);
			if (list.Count == 0) {
				list = null;
			}
			return true;
		}

		public static void Clear<T>(ref List<T> list) {
			list = null;
		}

		public static int IndexOf<T>(List<T> list, T value) {
			return IndexOf(list, value, null);
		}

		/// <summary>
		/// A null list gives -1.
		/// </summary>
		public static int IndexOf<T>(List<T> list, T value, IEqualityComparer<T> equalityComparer) {
			if (list != null) {
				equalityComparer = equalityComparer ?? EqualityComparer<T>.Default;
				for (var index = 0; index < list.Count; ++index) {
					if (equalityComparer.Equals(list[index], value)) {
						return index;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// An index past the end changes nothing.
		/// </summary>
		public static void Set<T>(List<T> list, uint index, T value) {
			if (index < GetCount(list)) {
				list[(int)index] = value;
			}
		}

		public static IEnumerable<T> Enumerate<T>(this List<T> list) {
			return list ?? (IEnumerable<T>)new T[0];
		}

		/// <summary>
		/// An index past the end gives the default value.
		/// </summary>
		public static T Get<T>(this List<T> list, uint index) {
			return index < GetCount(list) ? list[(int)index] : default(T);
		}

		public static uint GetCount<T>(this List<T> list) {
			return list != null ? (uint)list.Count : 0u;
		}
	}
}
