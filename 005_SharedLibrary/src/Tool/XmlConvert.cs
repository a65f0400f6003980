/*
 * Gives the library one static entry point for converting XML text values to and from .NET types.
 * Most members forward unchanged to System.Xml.XmlConvert. Hexadecimal binary is encoded and
 * decoded here by hand, and base64 goes through System.Convert. BigFloat and BigDecimal are parsed
 * and formatted with XmlTool.CultureInfoXsNumber.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Numerics;
using System.Globalization;
using System.Xml;
using SharedLibrary.XmlDataType;

namespace SharedLibrary.Tool
{
    public static class XmlConvert
    {
        /// <summary>
        /// Each of these members passes its argument straight through, so parsing rules and
        /// exceptions are those of System.Xml.XmlConvert.
        /// </summary>
        public static Boolean ToBoolean(String s)
        {
            return System.Xml.XmlConvert.ToBoolean(s);
        }

        public static TimeSpan ToTimeSpan(String s)
        {
            return System.Xml.XmlConvert.ToTimeSpan(s);
        }
        public static DateTimeOffset ToDateTimeOffset(String s)
        {
            return System.Xml.XmlConvert.ToDateTimeOffset(s);
        }
        public static DateTimeOffset ToDateTimeOffset(String s, String format)
        {
            return System.Xml.XmlConvert.ToDateTimeOffset(s, format);
        }
        public static DateTimeOffset ToDateTimeOffset(String s, String[] formats)
        {
            return System.Xml.XmlConvert.ToDateTimeOffset(s, formats);
        }
        public static DateTime ToDateTime(String s, String format)
        {
            return System.Xml.XmlConvert.ToDateTime(s, format);
        }
        public static DateTime ToDateTime(String s, String[] formats)
        {
            return System.Xml.XmlConvert.ToDateTime(s, formats);
        }
        public static DateTime ToDateTime(String s, XmlDateTimeSerializationMode dateTimeOption)
        {
            return System.Xml.XmlConvert.ToDateTime(s, dateTimeOption);
        }

        public static Guid ToGuid(String s)
        {
            return System.Xml.XmlConvert.ToGuid(s);
        }


        /// <summary>
        /// Decodes two hex digits per byte, high nibble first, accepting upper and lower case.
        /// Example: "4f" gives the single byte 0x4F (79). An empty string gives an empty array, and
        /// a null string throws NullReferenceException when its Length is read.
        /// </summary>
        public static byte[] ToBinHex(String s)
        {
            // An odd length cannot form whole bytes, so it falls through to the FormatException at
            // the end.
            if (s.Length % 2 == 0)
            {
                byte[] b = new byte[s.Length / 2];
                for (int i = 0; i < s.Length; i += 2)
                {
                    byte cur;
                    char c = s[i];
                    // The first character of each pair is shifted into the upper four bits.
                    if ('0' <= c && c <= '9')
                        cur = (byte)((c - '0') << 4);
                    else if ('A' <= c && c <= 'F')
                        cur = (byte)((c - 'A' + 10) << 4);
                    else if ('a' <= c && c <= 'f')
                        cur = (byte)((c - 'a' + 10) << 4);
                    else
                        throw new FormatException();

                    // The second character is added as the low four bits; any character outside
                    // 0-9, A-F or a-f throws FormatException.
                    c = s[i + 1];
                    if ('0' <= c && c <= '9')
                        cur += (byte)(c - '0');
                    else if ('A' <= c && c <= 'F')
                        cur += (byte)(c - 'A' + 10);
                    else if ('a' <= c && c <= 'f')
                        cur += (byte)(c - 'a' + 10);
                    else
                        throw new FormatException();

                    b[i / 2] = cur;
                }

                return b;
            }
            throw new FormatException();
        }
        public static byte[] ToBinHex64(String s)
        {
            // Decodes standard base64 text; malformed input throws FormatException from Convert.
            return Convert.FromBase64String(s);
        }

        public static Char ToChar(String s)
        {
            return System.Xml.XmlConvert.ToChar(s);
        }

        public static BigFloat ToBigFloat(String s)
        {
            if (s == null)
                throw new ArgumentNullException();
            // The style flags allow surrounding whitespace, a leading sign and a decimal point,
            // but not thousands separators or an exponent.
            return BigFloat.Parse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                                                    | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, XmlTool.CultureInfoXsNumber);
        }
        public static Double ToDouble(String s)
        {
            return System.Xml.XmlConvert.ToDouble(s);
        }
        public static Single ToSingle(String s)
        {
            return System.Xml.XmlConvert.ToSingle(s);
        }

        public static BigDecimal ToBigDecimal(String s)
        {
            if (s == null)
                throw new ArgumentNullException();
            // Uses the same style flags and culture as ToBigFloat, so both big types accept the
            // same text shape.
            return BigDecimal.Parse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                                                      | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, XmlTool.CultureInfoXsNumber);
        }
        public static Decimal ToDecimal(String s)
        {
            return System.Xml.XmlConvert.ToDecimal(s);
        }
        public static Int64 ToInt64(String s)
        {
            return System.Xml.XmlConvert.ToInt64(s);
        }
        public static Int32 ToInt32(String s)
        {
            return System.Xml.XmlConvert.ToInt32(s);
        }
        public static Int16 ToInt16(String s)
        {
            return System.Xml.XmlConvert.ToInt16(s);
        }
        public static SByte ToSByte(String s)
        {
            return System.Xml.XmlConvert.ToSByte(s);
        }
        public static UInt64 ToUInt64(String s)
        {
            return System.Xml.XmlConvert.ToUInt64(s);
        }
        public static UInt32 ToUInt32(String s)
        {
            return System.Xml.XmlConvert.ToUInt32(s);
        }
        public static UInt16 ToUInt16(String s)
        {
            return System.Xml.XmlConvert.ToUInt16(s);
        }
        public static Byte ToByte(String s)
        {
            return System.Xml.XmlConvert.ToByte(s);
        }



        public static String ToString(Boolean value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }

        public static String ToString(TimeSpan value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(DateTimeOffset value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(DateTimeOffset value, String format)
        {
            return System.Xml.XmlConvert.ToString(value, format);
        }
        public static String ToString(DateTime value, String format)
        {
            return System.Xml.XmlConvert.ToString(value, format);
        }
        public static String ToString(DateTime value, XmlDateTimeSerializationMode dateTimeOption)
        {
            return System.Xml.XmlConvert.ToString(value, dateTimeOption);
        }

        public static String ToString(Guid value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }


        /// <summary>
        /// Writes two uppercase hex digits per byte, high nibble first, so { 0x0A, 0xFF } gives
        /// "0AFF". ToBinHex reads this output back into the same bytes.
        /// </summary>
        public static String ToStringBinHex(byte[] value)
        {
            StringBuilder b = new StringBuilder(value.Length * 2);
            foreach (byte c in value)
            {
                // Shifting right by four isolates the high nibble; values 10 to 15 map to 'A' to
                // 'F'.
                byte val = (byte)(c >> 4);
                if (val < 10)
                    b.Append((char)(val + '0'));
                else
                    b.Append((char)(val + 'A' - 10));
                // Masking with 0x0F keeps only the low nibble.
                val = (byte)(c & 0x0F);
                if (val < 10)
                    b.Append((char)(val + '0'));
                else
                    b.Append((char)(val + 'A' - 10));
            }
            return b.ToString();
        }
        public static String ToStringBinHex64(byte[] value)
        {
            // Base64FormattingOptions.None keeps the output on one line, with no line breaks
            // inserted.
            return Convert.ToBase64String(value, Base64FormattingOptions.None);
        }

        public static String ToString(Char value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }

        public static String ToString(BigFloat value)
        {
            // Formats with a null format string under XmlTool.CultureInfoXsNumber, the same
            // culture ToBigFloat parses with.
            return value.ToString(null, XmlTool.CultureInfoXsNumber);
        }
        public static String ToString(Double value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(Single value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }

        public static String ToString(BigDecimal value)
        {
            // Mirrors ToBigDecimal: a null format string under XmlTool.CultureInfoXsNumber.
            return value.ToString(null, XmlTool.CultureInfoXsNumber);
        }

        public static String ToString(Decimal value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(Int64 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(Int32 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(Int16 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(SByte value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(UInt64 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(UInt32 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(UInt16 value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
        public static String ToString(Byte value)
        {
            return System.Xml.XmlConvert.ToString(value);
        }
    }
}
