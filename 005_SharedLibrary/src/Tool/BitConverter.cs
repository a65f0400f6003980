/*
 * Turns byte arrays into hex text, reverses them and compares them byte by byte. The HexToString
 * overloads chain down to the three-argument form, which defaults to lowercase and little-endian.
 * StringToHex forwards to the ToHex string extensions.
 */
using SharedLibrary.IO;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SharedLibrary.Tool
{
    public static class BitConverter
    {
        public static string HexToString(byte[] value)
        {
            return HexToString(value, false);
        }

        public static string HexToString(this byte[] value, bool upperCase)
        {
            return HexToString(value, upperCase, ByteEndianess.LittleEndian);
        }

        public static string HexToString(this byte[] value, bool upperCase, ByteEndianess byteEndianess)
        {
            StringBuilder sb = new StringBuilder();
            Int64 index, count, step;

            // Little-endian reads indexes upward to Length. Big-endian starts at the last index
            // and stops at the -1 sentinel, so {0x12, 0xAB} gives "12ab" in the first case and
            // "AB12" when uppercase and big-endian. An empty array gives an empty string either
            // way, because in the big-endian case index and count are both -1.
            if (byteEndianess == ByteEndianess.LittleEndian)
            {
                index = 0;
                count = value.Length;
                step = 1;
            }
            else
            {
                index = value.Length - 1;
                count = -1;
                step = -1;
            }
            
            if (upperCase)
            {
                for (Int64 i = index; i != count; i += step)
                    sb.Append(value[i].ToString("X2"));
            }
            else
            {
                for (Int64 i = index; i != count; i += step)
                    sb.Append(value[i].ToString("x2"));
            }

            return sb.ToString();
        }

        public static byte[] StringToHex(string value)
        {
            return value.ToHex();
        }

        public static byte[] StringToHex(string value, ByteEndianess byteEndianess)
        {
            return value.ToHex(byteEndianess);
        }

        public static byte[] Reverse(this byte[] value)
        {
            // Builds a new array filled from the last byte backward, so the input array is left
            // unchanged.
            byte[] reversedArray = new byte[value.LongLength];
            Int64 j = 0;

            for (Int64 i = value.LongLength - 1; i >= 0; i--)
                reversedArray[j++] = value[i];

            return reversedArray;
        }

        public static Boolean Equals(byte[] value, byte[] other)
        {
            // Two null arrays count as equal, while a single null counts as unequal.
            if (value == null && other == null)
                return true;

            if (value == null || other == null)
                return false;

            if (value.LongLength != other.LongLength)
                return false;

            // Returns false as soon as one byte differs.
            for (Int64 i = 0; i < other.LongLength; i++)
            {
                if (value[i] != other[i])
                    return false;
            }

            return true;
        }
    }
}
