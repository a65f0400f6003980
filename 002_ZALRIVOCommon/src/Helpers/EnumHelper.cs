using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Helpers {
    public static class EnumHelper {
        #region Methods

        public static IEnumerable<T> EnumerateValues<T>() {
            if(!typeof(T).IsEnum)
                throw new ArgumentException("Type is not an enum");

            foreach(T item in Enum.GetValues(typeof(T)))
                yield return item;
        }

        public static IEnumerable<T> EnumerateValuesExcluding<T>(IEnumerable<T> valuesToExclude) {
            HashSet<T> valuesToExcludeHashSet = new HashSet<T>(valuesToExclude);
            if(!typeof(T).IsEnum)
                throw new ArgumentException("Type is not an enum");

            foreach(T item in Enum.GetValues(typeof(T)))
                if(!valuesToExcludeHashSet.Contains(item))
                    yield return item;
        }

        #endregion
    }
}
