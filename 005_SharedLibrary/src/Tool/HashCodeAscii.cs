/*
 * Packs a string of up to 9 characters below 127 into a UInt64, 7 bits per character with the
 * first character in the lowest bits, and GetValue unpacks it back. Each character is stored as
 * its code plus 1, so a zero group never stands for a character and a code of 0 decodes to the
 * empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// ASCIIEncodingツールクラス(Hash)
    /// </summary>
    public static class HashCodeAscii
    {
        /// <summary>
        /// Length
        /// </summary>
        public const Int32 Size = 7;

        /// <summary>
        /// 文字列最大長
        /// </summary>
        public const Int32 MaxStringLength = 9;

        /// <summary>
        /// HashCodeの取得
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>Hash</returns>
        public static UInt64 GetHashCode(String value)
        {
            if (value == null) { throw new ArgumentNullException(); }
            // 9 × 7 = 63 bits, so every shifted value stays inside the 64-bit code.
            if (value.Length > MaxStringLength) { throw new ArgumentOutOfRangeException(); }

            Int32 loopLength = 0;
            UInt64 code = 0;
            foreach (Char c in value)
            {
                // Example: "AB" gives (65+1) + ((66+1) << 7) = 66 + 8576 = 8642, and
                // GetValue(8642) reads 66 and 67 back as 'A' and 'B'.
                if (c < 127)
                    code += checked((UInt64)c + 1UL << loopLength);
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
                Char c = (Char)((code & 127UL) - 1);
                // A zero group makes the unsigned subtraction wrap, so the cast gives a character
                // at or above 127 and the method throws.
                if (127 <= c) { throw new ArgumentException(); }

                s.Append(c);

                code >>= Size;
            }

            return s.ToString();
        }

    }
}
