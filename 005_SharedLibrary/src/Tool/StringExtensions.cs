/*
 * Extends strings with hex parsing into bytes in either order and with first-letter upper-casing,
 * and nests a comparer that orders text with embedded numbers by their value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SharedLibrary.IO;

namespace SharedLibrary.Tool
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads hex text two digits a byte; the reverse of BitConverter.HexToString, so LittleEndian
        /// keeps the text order and BigEndian fills the array from the last byte back.
        /// </summary>
        public static byte[] ToHex(this string value)
        {
            return ToHex(value, ByteEndianess.LittleEndian);
        }

        public static byte[] ToHex(this string value, ByteEndianess byteEndianess)
        {
            // An odd length cannot pair into bytes, and a digit pair that is not hex makes
            // Convert.ToByte throw FormatException as well. For example, "0A1B" gives {0x0A, 0x1B}
            // little-endian and {0x1B, 0x0A} big-endian.
            if (value.Length % 2 != 0)
                throw new FormatException();

            byte[] result = new byte[value.Length / 2];
            for (Int32 i = 0; i < result.Length; i++)
            {
                byte b = Convert.ToByte(value.Substring(i * 2, 2), 16);
                if (byteEndianess == ByteEndianess.LittleEndian)
                    result[i] = b;
                else
                    result[result.Length - 1 - i] = b;
            }
            return result;
        }

        public static string FirstLetterToUpperCase(this string value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Only the first character is changed; the rest of the string keeps its case.
            return char.ToUpper(value[0], cultureInfo) + value.Substring(1);
        }

        /// <summary>
        /// Compares strings with the digit runs in them taken as numbers, so "File2" comes before "File10".
        /// </summary>
        public class StringComparerWithNumber : IComparer<string>
        {
            public static readonly StringComparerWithNumber InvariantCultureIgnoreCase = new StringComparerWithNumber(CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);

            private readonly CompareInfo _compareInfo;
            private readonly CompareOptions _compareOptions;

            public StringComparerWithNumber(CultureInfo cultureInfo, CompareOptions compareOptions)
            {
                _compareInfo = cultureInfo.CompareInfo;
                _compareOptions = compareOptions;
            }

            public int Compare(string x, string y)
            {
                // A null sorts before any string, and two nulls are equal.
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;

                Int32 ix = 0, iy = 0;
                while (ix < x.Length && iy < y.Length)
                {
                    Boolean digitX = char.IsDigit(x[ix]);
                    Boolean digitY = char.IsDigit(y[iy]);
                    Int32 endX = ix, endY = iy;
                    // Each run goes on as long as its characters share the digit-ness of its first
                    // character, so "File10" splits into "File" and "10".
                    while (endX < x.Length && char.IsDigit(x[endX]) == digitX)
                        endX++;
                    while (endY < y.Length && char.IsDigit(y[endY]) == digitY)
                        endY++;

                    Int32 result;
                    if (digitX && digitY)
                    {
                        // Numbers: fewer significant digits is smaller, then digit by digit
                        string numberX = x.Substring(ix, endX - ix).TrimStart('0');
                        string numberY = y.Substring(iy, endY - iy).TrimStart('0');
                        // Leading zeros are trimmed first, so "007" and "7" count as equal and
                        // "a007" equals "a7" overall. "10" beats "2" on length alone, which puts
                        // "File2" first.
                        result = numberX.Length != numberY.Length ? numberX.Length.CompareTo(numberY.Length) : string.CompareOrdinal(numberX, numberY);
                    }
                    else
                    {
                        // Mixed or non-digit runs are compared by culture over just the two runs,
                        // with the comparer's options.
                        result = _compareInfo.Compare(x, ix, endX - ix, y, iy, endY - iy, _compareOptions);
                    }
                    if (result != 0)
                        return result;

                    ix = endX;
                    iy = endY;
                }
                // When one string runs out, the one with characters left is larger; when both are
                // used up the result is 0.
                return (x.Length - ix).CompareTo(y.Length - iy);
            }
        }
    }
}
