/*
 * Packs up to 10 characters into a UInt64 at 6 bits each, with the first character lowest, and
 * GetValue unpacks them. Small letters are folded to capitals, and the characters from space up to
 * ']' take values 1 to 62 counting up from space. '_' takes value 63 by trading places with '^',
 * and GetValue applies the same swap back. '^' itself is turned into '_', which falls outside the
 * accepted range and throws.
 */
using System;
using System.Linq;
using System.Text;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// 英字大文字小文字区別なしアルファベット記号のみASCIIツールクラス(Hash)
    /// </summary>
    public static class HashCodeAsciiLimitedCaseInsensitive
    {

        /// <summary>
        /// Length
        /// </summary>
        public const Int32 Size = 6;

        /// <summary>
        /// 文字列最大長
        /// </summary>
        public const Int32 MaxStringLength = 10;

        /// <summary>
        /// アルファベット記号英字のHashCodeの取得
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Hash</returns>
        public static UInt64 GetHashCode(String value)
        {
            if (value == null) { throw new ArgumentNullException(); }
            if (value.Length > MaxStringLength) { throw new ArgumentOutOfRangeException(); }

            Int32 loopLength = 0;
            UInt64 code = 0;
            foreach (Char cc in value)
            {
                Char c = cc;
                if ('a' <= c && c <= 'z')
                {
                    c = (Char)('A' + c - 'a');
                }
                else if (c == '^')
                {
                    c = '_';
                }
                else if (c == '_')
                {
                    c = '^';
                }

                if (' ' <= c && c < '_')
                {
                    // Example: "a_" becomes 'A' (value 34) and '^' (value 63), giving 34 + (63 <<
                    // 6) = 4066, and GetValue(4066) returns "A_".
                    code += checked((UInt64)(c - ' ') + 1UL << loopLength);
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
                // Group 0 becomes a character below space and throws, while group 63 becomes '^'
                // and is swapped back to '_'.
                Char c = (Char)((code & 63UL) + ' ' - 1);

                if (c == '^')
                {
                    c = '_';
                }
                else if (c == '_')
                {
                    c = '^';
                }

                if (c < ' ' || '_' < c) { throw new ArgumentException(); }

                s.Append(c);

                code >>= Size;
            }

            return s.ToString();
        }

    }
}
