/*
 * Packs up to 12 letters into a UInt64 at 5 bits each, with the first letter lowest, storing A or
 * a as 1 through Z or z as 26; GetValue unpacks the code. Case is not kept, so GetValue always
 * returns capital letters, and anything other than a letter throws ArgumentException.
 */
using System;
using System.Linq;
using System.Text;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// 英字大文字小文字区別なしのみASCIIツールクラス(Hash)
    /// </summary>
    public static class HashCodeAsciiLetterCaseInsensitive
    {

        /// <summary>
        /// Length
        /// </summary>
        public const Int32 Size = 5;

        /// <summary>
        /// 文字列最大長
        /// </summary>
        public const Int32 MaxStringLength = 12;

        /// <summary>
        /// アルファベットのみHashCodeの取得
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Hash</returns>
        public static UInt64 GetHashCode(String value)
        {
            if (value == null) { throw new ArgumentNullException(); }
            // 12 × 5 = 60 bits, so the packed code always fits in 64 bits.
            if (value.Length > MaxStringLength) { throw new ArgumentOutOfRangeException(); }

            Int32 loopLength = 0;
            UInt64 code = 0;
            foreach (Char c in value)
            {
                if ('a' <= c && c <= 'z')
                {
                    // Example: "ab" gives 1 + (2 << 5) = 65, and GetValue(65) returns "AB".
                    code += checked((UInt64)(c - 'a') + 1UL << loopLength);
                }
                else if ('A' <= c && c <= 'Z')
                {
                    code += checked((UInt64)(c - 'A') + 1UL << loopLength);
                }
                else { throw new ArgumentException(); }

                loopLength += Size;
            }

            return code;
        }

        /// <summary>
        /// ハッシュから文字列の取得
        /// </summary>
        /// <param name="code">ハッシュ</param>
        /// <returns>値</returns>
        public static String GetValue(UInt64 code)
        {
            StringBuilder s = new StringBuilder();

            while (0 < code)
            {
                Char c = (Char)((code & 31UL) + 'A' - 1);
                // Group 0 maps to '@' and groups 27 to 31 land past 'Z', so both throw.
                if (c < 'A' || 'Z' < c) { throw new ArgumentException(); }

                s.Append(c);

                code >>= Size;
            }

            return s.ToString();
        }

    }
}
