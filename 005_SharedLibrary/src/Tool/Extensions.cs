using System;
using System.Collections.Generic;

namespace SharedLibrary.Tool
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the zero-based position of the first item that matches the condition, or -1 when
        /// no item matches or the sequence is empty.
        /// </summary>
        public static Int32 IndexOf<T>(this IEnumerable<T> list, Predicate<T> condition)
        {
            Int32 i = -1;

            foreach (var item in list)
            {
                i++;

                if (condition.Invoke(item))
                    return i;
            }

            return -1;
        }
    }
}
