/*
 * Packs up to 10 characters from 0-9, A-Z and a-z into a UInt64 at 6 bits each, with the first
 * character in the lowest bits; GetValue unpacks it with case preserved. Digits take values 1 to
 * 10, capitals 11 to 36 and small letters 37 to 62. Value 0 therefore never stands for a
 * character, and a code of 0 decodes to the empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// A-Z a-z 0-9のみASCIIツールクラス(Hash)
    /// </summary>
    public static class HashCodeAsciiLetterDigit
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
        /// アルファベット数値のHashCodeの取得
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Hash</returns>
        public static UInt64 GetHashCode(String value)
        {
            if (value == null) { throw new ArgumentNullException(); }
            // 10 × 6 = 60 bits, so the packed code always fits in 64 bits.
            if (value.Length > MaxStringLength) { throw new ArgumentOutOfRangeException(); }

            Int32 loopLength = 0;
            UInt64 code = 0;
            foreach (Char c in value)
            {
                if ('0' <= c && c <= '9')
                {
                    // Example: "a1" gives 37 + (2 << 6) = 165, and GetValue(165) reads 37 as 'a'
                    // and 2 as '1'.
                    code += checked((UInt64)(c - '0') + 1UL << loopLength);
                }
                else if ('A' <= c && c <= 'Z')
                {
                    code += checked((UInt64)(c - 'A') + 11UL << loopLength);
                }
                else if ('a' <= c && c <= 'z')
                {
                    code += checked((UInt64)(c - 'a') + 37UL << loopLength);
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
                Char c = (Char)(code & 63UL);
                if (c < 11) { c = (Char)(c + '0' - 1); }
                else if (c < 37) { c = (Char)(c - 11 + 'A'); }
                else { c = (Char)(c - 37 + 'a'); }

                // Only group 0, which becomes '/', and group 63, which becomes '{', fail this
                // check.
                if ((c < 'a' || 'z' < c) && (c < 'A' || 'Z' < c) && (c < '0' || '9' < c)) { throw new ArgumentException(); }

                s.Append(c);

                code >>= Size;
            }

            return s.ToString();
        }

    }
}
