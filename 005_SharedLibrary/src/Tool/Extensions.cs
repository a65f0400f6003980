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

        /// <summary>
        /// Reads until the buffer is full or the stream ends, since one Read may return fewer
        /// bytes than asked. Returns the number of bytes read.
        /// </summary>
        internal static int ReadFull(this System.IO.Stream stream, byte[] buffer)
        {
            int total = 0;
            int read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
