/*
 * Returns default(T) boxed as object: null for reference types.
 */
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Helpers {
	public class DefaultValueGenerator<T> {
		public static object Get() {
			return default(T);
		}
	}
}
