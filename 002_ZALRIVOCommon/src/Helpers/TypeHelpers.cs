using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Helpers {
	public static class TypeHelpers {

		/// <summary>
		/// True for a null reference and for an empty Nullable; a plain value type is never null.
		/// </summary>
		public static bool IsNull<T>(T value) {
			return value == null;
		}

		/// <summary>
		/// True for types that can hold null: reference types and Nullable&lt;T&gt;.
		/// </summary>
		public static bool IsNullableType(Type type) {
			return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
		}

		public static bool IsNullableType<T>() {
			return IsNullableType(typeof(T));
		}

		/// <summary>
		/// Gives "null" for a null object, so it can be written into log messages.
		/// </summary>
		public static string GetTypeName(object theObject) {
			return theObject != null ? theObject.GetType().Name : "null";
		}

		/// <summary>
		/// Always makes a new set; a null sequence gives null.
		/// </summary>
		public static ISet<T> ToSet<T>(IEnumerable<T> enumerable) {
			return enumerable != null ? new HashSet<T>(enumerable) : null;
		}

		/// <summary>
		/// Returns the sequence itself when it already is a collection, so it is not copied.
		/// </summary>
		public static ICollection<T> ToCollection<T>(this IEnumerable<T> enumerable) {
			return enumerable as ICollection<T> ?? new List<T>(enumerable);
		}

		/// <summary>
		/// The type itself first, then each base type up to object; interfaces are not included.
		/// </summary>
		public static IEnumerable<Type> EnumerateTypePathTopToBottom(this Type type) {
			for (var currentType = type; currentType != null; currentType = currentType.BaseType) {
				yield return currentType;
			}
		}
	}
}
