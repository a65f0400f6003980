using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Helpers
{
	public static class ArrayHelper
	{
		public static T[] CreateCombinedArray<T>(params IEnumerable<T>[] enumerables)
		{
			return EnumeratorHelper.Enumerate(enumerables).ToArray();
		}

		/// <summary>
		/// A null comparer falls back to the default equality. A null array gives -1.
		/// </summary>
		public static int IndexOf<T>(T[] array, T value, IEqualityComparer<T> equalityComparer)
		{
			equalityComparer = (equalityComparer ?? EqualityComparer<T>.Default);

			if (array != null)
			{
				uint index = 0;

				foreach (T v in array)
				{
					if (equalityComparer.Equals(v, value))
					{
						return (int)index;
					}

					index++;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns true if the element at the specified index exists, is of type T and was assigned to the out parameter.
		/// </summary>
		public static bool TryGet<T>(object[] array, uint index, out T value)
		{
			if (array != null)
			{
				// Because index is unsigned, no negative check is needed. A null element fails the
				// type test, so it returns false.
				if (array.Length > index)
				{
					var temp = array[index];

					if (temp is T)
					{
						value = (T)temp;

						return true;
					}
				}
			}

			value = default(T);

			return false;
		}

		/// <summary>
		/// Try to convert a value at a specific array index.  If the
		/// value can not be converted, a default value is returned.
		/// </summary>
		public static T Get<T>(object[] array, uint index, T defaultValue)
		{
			// Unlike TryGet, this throws on a null array.
			if (array.Length > index)
			{
				var temp = array[index];

				// A null element, or one of another type, yields defaultValue and is not
				// converted.
				if (temp is T)
				{
					return (T)temp;
				}
			}

			return defaultValue;
		}

		public static T Get<T>(T[] array, uint index, T defaultValue)
		{
			if (array.Length > index)
			{
				return array[index];
			}

			return defaultValue;
		}

		/// <summary>
		/// Try to convert a string array element according to the <see cref="TryGet"/> method and trim it. In contrast to the general
		/// <see cref="TryGet"/> method, this method returns null if array element at the specified index is null.
		/// </summary>
		public static string GetTrimmed(string[] array, uint index, string defaultValue = null)
		{
			// A null element returns null, not defaultValue. Only an index out of range yields the
			// default.
			if (array.Length > index)
			{
				var str = array[index];

				if (str != null)
				{
					return str.Trim();
				}
				else
				{
					return null;
				}
			}

			return defaultValue;
		}

		public static uint GetLength<T>(this T[] array)
		{
			if (array != null)
			{
				return (uint)array.Length;
			}

			return 0;
		}

		public static bool IsNullOrEmpty<T>(T[] array)
		{
			if (array != null)
			{
				return (array.Length == 0);
			}

			return true;
		}

		public static T[] Copy<T>(T[] original)
		{
			if (original != null)
			{
				var copy = new T[original.Length];
				// This is a shallow copy, so reference elements are shared with the original.
				Array.Copy(original, copy, copy.Length);

				return copy;
			}

			return null;
		}
	}
}
