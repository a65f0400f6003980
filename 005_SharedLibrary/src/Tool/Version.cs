/*
 * Represents a four-part version number of UInt32 parts that can be compared, formatted and
 * parsed. Ordering is numeric and part by part from Major to Revision. The comparison operators,
 * Min and Max all go through a private static CompareTo that orders null below every version.
 * Formatting and parsing either put a separator between parts, by default the first character of
 * the culture's decimal separator, or use fixed-width digit blocks. SearchParse picks the
 * version-like run in free text with the most separators and hands it to one of those parsers, and
 * conversions come in from XAttribute and System.Version.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

using System.Xml.Linq;


namespace SharedLibrary.Tool
{
    /// <summary>
    /// バージョン情報管理クラス
    /// </summary>
    public class Version : ICloneable, IComparable, IComparable<Version>, IEquatable<Version>
    {

        /// <summary>
        /// ゼロバージョン
        /// </summary>
        public readonly static Version Zero = new Version();

        /// <summary>
        /// 最大バージョン
        /// </summary>
        public readonly static Version MaxVersion = new Version(UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue, UInt32.MaxValue);


        /// <summary>
        /// 主バージョンを取得/設定します。
        /// </summary>
        public UInt32 Major { get; set; }

        /// <summary>
        /// マイナーバージョンを取得/設定します。
        /// </summary>
        public UInt32 Minor { get; set; }

        /// <summary>
        /// ビルドバージョンを取得/設定します。
        /// </summary>
        public UInt32 Build { get; set; }

        /// <summary>
        /// リビジョンバージョンを取得/設定します 
        /// </summary>
        public UInt32 Revision { get; set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Version()
        {
            // Every part starts at 0, and Zero is built with this constructor.
            this.Major    = 0;
            this.Minor    = 0;
            this.Build    = 0;
            this.Revision = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary> 
        /// <param name="major">主バージョン</param>
        /// <param name="minor">マイナーバージョン</param>
        public Version(UInt32 major, UInt32 minor)
        {
            this.Major    = major;
            this.Minor    = minor;
            // Parts not given stay 0, so new Version(1, 2) equals 1.2.0.0.
            this.Build    = 0;
            this.Revision = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="major">主バージョン</param>
        /// <param name="minor">マイナーバージョン</param>
        /// <param name="build">ビルドナンバー</param>
        public Version(UInt32 major, UInt32 minor, UInt32 build)
        {
            this.Major    = major;
            this.Minor    = minor;
            this.Build    = build;
            this.Revision = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="major">主バージョン</param>
        /// <param name="minor">マイナーバージョン</param>
        /// <param name="build">ビルドナンバー</param>
        /// <param name="revision">リビジョン</param>
        public Version(UInt32 major, UInt32 minor, UInt32 build, UInt32 revision)
        {
            this.Major    = major;
            this.Minor    = minor;
            this.Build    = build;
            this.Revision = revision;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="other">他バージョン</param>
        public Version(Version other)
        {
            // other must not be null. Its four values are copied, so the two instances change
            // independently afterwards.
            this.Major    = other.Major;
            this.Minor    = other.Minor;
            this.Build    = other.Build;
            this.Revision = other.Revision;
        }

        /// <summary>
        /// クローンの作成
        /// </summary>
        /// <returns>クローンしたバージョン</returns>
        public Object Clone()
        {
            // Returns a separate instance with the same four parts.
            return new Version(this);
        }

        /// <summary>
        /// 等値比較
        /// </summary>
        /// <param name="obj">オブジェクト</param>
        /// <returns>比較結果</returns>
        public override Boolean Equals(Object obj)
        {
            // null and objects of other types are never equal to a version.
            if (!(obj is Version))    { return false; }
            return this.Equals((Version)obj);
        }

        /// <summary>
        /// バージョン情報の比較
        /// </summary>
        /// <param name="obj">比較をかけるバージョン情報</param>
        /// <returns>比較結果</returns> 
        public Boolean Equals(Version obj)
        {
            // All four parts must match. obj must not be null, because it is dereferenced
            // directly.
            return this.Major    == obj.Major    && this.Minor    == obj.Minor    && 
                   this.Build    == obj.Build    && this.Revision == obj.Revision;
        }

        /// <summary>
        /// GetHashCodeのオーバーライド
        /// </summary>
        /// <returns>HashCode</returns>
        public override int GetHashCode()
        {
            // Built from the same four parts as Equals, so equal versions give equal hash codes.
            return (((((int)this.Major * 397) ^ (int)this.Minor) * 397) ^ (int)this.Build) * 397 ^ (int)this.Revision;
        }

        /// <summary>
        /// ソート用的な比較
        /// </summary>
        /// <param name="obj1">比較対象1</param>
        /// <param name="obj2">比較対象2</param>
        /// <returns>比較結果</returns>
        private static Int32 CompareTo(Object obj1, Object obj2)
        {
            // null sorts below any version and two nulls are equal, which lets the operators, Min
            // and Max accept null on either side.
            if (obj1 == null) { return (obj2 == null) ? 0 : -1; }
            if (obj2 == null) { return 1; }

            // Callers pass only Version values, so the cast of obj1 holds.
            return ((Version)obj1).CompareTo(obj2 as Version);
        }

        /// <summary>
        /// バージョンの比較
        /// </summary>
        /// <param name="version">比較をかける対象</param>
        /// <returns>比較結果</returns>
        public Int32 CompareTo(Object version)
        {
            // A null or non-Version argument returns 1, placing this instance after it.
            if (!(version is Version)) { return 1; }
            return this.CompareTo(version as Version);
        }

        /// <summary>
        /// バージョンの比較
        /// </summary>
        /// <param name="version">比較をかける対象</param>
        /// <returns>比較結果</returns>
        public Int32 CompareTo(Version version)
        {
            // The Object cast makes this a reference test instead of a call to the overloaded ==
            // operator.
            if ((Object)version == null) { return 1; }

            Int32 c;
            if ((c = this.Major.CompareTo(version.Major)) == 0)
            {
                if ((c = this.Minor.CompareTo(version.Minor)) == 0)
                {
                    if ((c = this.Build.CompareTo(version.Build)) == 0)
                    {
                        c = this.Revision.CompareTo(version.Revision);
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// Equalsに近い
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator ==(Version v1, Version v2)
        {
            // Equality is by value rather than by reference: two separate instances with equal
            // parts are ==, and null == null is true.
            return CompareTo(v1, v2) == 0;
        }

        /// <summary>
        /// Equalsに近い
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator !=(Version v1, Version v2)
        {
            // The inverse of ==, so a null and a non-null version are unequal.
            return CompareTo(v1, v2) != 0;
        }

        /// <summary>
        /// 大なり
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator >(Version v1, Version v2)
        {
            // Any version is greater than null.
            return CompareTo(v1, v2) > 0;
        }

        /// <summary>
        /// 以上
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator >=(Version v1, Version v2)
        {
            return CompareTo(v1, v2) >= 0;
        }

        /// <summary>
        /// 小なり
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator <(Version v1, Version v2)
        {
            return CompareTo(v1, v2) < 0;
        }

        /// <summary>
        /// 以下
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Boolean operator <=(Version v1, Version v2)
        {
            return CompareTo(v1, v2) <= 0;
        }

        /// <summary>
        /// 小さいバージョン
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Version Min(Version v1, Version v2)
        {
            // On a tie, v1 is returned.
            return (CompareTo(v1, v2) <= 0) ? v1 : v2;
        }

        /// <summary>
        /// 大きいバージョン
        /// </summary>
        /// <param name="v1">比較対象1</param>
        /// <param name="v2">比較対象2</param>
        /// <returns>比較結果</returns>
        public static Version Max(Version v1, Version v2)
        {
            // On a tie, v2 is returned, so Min and Max of two equal instances give different
            // objects.
            return (CompareTo(v1, v2) > 0) ? v1 : v2;
        }


        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns>文字列</returns>
        public override String ToString()
        {
            // The first character of the current culture's decimal separator is used, so the
            // output changes with the culture.
            return ToString(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="c">フォーマット</param>
        /// <returns>文字列</returns>
        public String ToString(CultureInfo c)
        {
            return ToString(c.NumberFormat.NumberDecimalSeparator[0], c);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="separator">セパレータ</param>
        /// <returns>文字列</returns>
        public String ToString(Char separator)
        {
            return ToString(separator, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="separator">セパレータ</param>
        /// <param name="c">フォーマット</param>
        /// <returns>文字列</returns>
        public String ToString(Char separator, CultureInfo c)
        {
            // A digit separator is refused, since the parts could not be told apart from it.
            if (Char.IsDigit(separator)) { throw new ArgumentException(); }

            StringBuilder s = new StringBuilder();

            s.Append(this.Major   .ToString(c));
            s.Append(separator);
            s.Append(this.Minor   .ToString(c));
            s.Append(separator);
            s.Append(this.Build   .ToString(c));
            s.Append(separator);
            s.Append(this.Revision.ToString(c));

            return s.ToString();
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="lengthPerValue">一値あたりの長さ</param>
        /// <returns>文字列</returns>
        public String ToString(Int32 lengthPerValue)
        {
            // Uses the current culture's separator and formatting, padding each part as in the
            // full overload.
            return ToString((Char?)CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], lengthPerValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="lengthPerValue">一値あたりの長さ</param>
        /// <param name="c">フォーマット</param>
        /// <returns>文字列</returns>
        public String ToString(Int32 lengthPerValue, CultureInfo c)
        {
            return ToString((Char?)c.NumberFormat.NumberDecimalSeparator[0], lengthPerValue, c);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="separator">セパレータ</param>
        /// <param name="lengthPerValue">一値あたりの長さ</param>
        /// <returns>文字列</returns>
        public String ToString(Char? separator, Int32 lengthPerValue)
        {
            // A null separator joins the padded parts with nothing between them.
            return ToString(separator, lengthPerValue, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <param name="separator">セパレータ</param>
        /// <param name="lengthPerValue">一値あたりの長さ</param>
        /// <param name="c">フォーマット</param>
        /// <returns>文字列</returns>
        public String ToString(Char? separator, Int32 lengthPerValue, CultureInfo c)
        {
            if (separator.HasValue && Char.IsDigit(separator.Value)) { throw new ArgumentException(); }
            // lengthPerValue must be at least 1. A part with more digits than this throws
            // ArgumentOutOfRangeException rather than being cut.
            if (lengthPerValue <= 0) { throw new ArgumentOutOfRangeException(); }

            // The culture's zero string is what gets inserted as padding.
            String zero = 0.ToString(c);
            Int32 index = 0;
            //Major
            StringBuilder s = new StringBuilder();
            s.Append(Major.ToString(c));
            // Example: a Major of 1234 with a width of 3 throws here.
            if (s.Length - index > lengthPerValue) { throw new ArgumentOutOfRangeException(); }
            // index is 0 for Major, so the whole builder length is the part's length, and zeros go
            // in front of its digits.
            while (s.Length < lengthPerValue) { s.Insert(index, zero); }
            //セパレータ
            if (separator.HasValue) { s.Append(separator); }
            //Minor
            index = s.Length;
            s.Append(Minor.ToString(c));
            if (s.Length - index > lengthPerValue) { throw new ArgumentOutOfRangeException(); }
            while (s.Length - index < lengthPerValue) { s.Insert(index, zero); }
            //セパレータ
            if (separator.HasValue) { s.Append(separator); }
            //Build
            index = s.Length;
            s.Append(Build.ToString(c));
            if (s.Length - index > lengthPerValue) { throw new ArgumentOutOfRangeException(); }
            while (s.Length - index < lengthPerValue) { s.Insert(index, zero); }
            //セパレータ
            if (separator.HasValue) { s.Append(separator); }
            //Revision
            index = s.Length;
            s.Append(Revision.ToString(c));
            if (s.Length - index > lengthPerValue) { throw new ArgumentOutOfRangeException(); }
            while (s.Length - index < lengthPerValue) { s.Insert(index, zero); }

            return s.ToString();
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        public static Version Parse(String text)
        {
            // Uses the first character of the current culture's decimal separator as separator.
            return Parse(text, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="provider">フォーマット</param>
        public static Version Parse(String text, IFormatProvider provider)
        {
            // The separator comes from the provider's NumberFormatInfo, and provider is also used
            // to parse each part.
            return Parse(text, ((NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo))).NumberDecimalSeparator[0], provider);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="separator">セパレータ</param>
        public static Version Parse(String text, Char separator)
        {
            return Parse(text, separator, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="separator">セパレータ</param>
        /// <param name="provider">フォーマット</param>
        public static Version Parse(String text, Char separator, IFormatProvider provider)
        {
            // Checks run before any parsing. Null text or provider throws ArgumentNullException,
            // empty text throws FormatException, and a digit separator throws ArgumentException.
            if (text == null) { throw new ArgumentNullException(); }
            if (text.Length == 0) { throw new FormatException(); }
            if (Char.IsDigit(separator)) { throw new ArgumentException(); }
            if (provider == null) { throw new ArgumentNullException(); }

            Version v = new Version();
            Int32 startIndex = 0;
            Int32 index = text.IndexOf(separator, startIndex);
            if (index < 0) { v.Major = UInt32.Parse(text.Substring(startIndex, text.Length - startIndex), provider); return v; }
            // An empty part before a separator, as in ".2" or "1..2", throws FormatException.
            if (index == startIndex) { throw new FormatException(); }
            // startIndex is 0 here, so index also serves as the length of the first part.
            v.Major = UInt32.Parse(text.Substring(startIndex, index), provider);
            startIndex = index + 1;

            index = text.IndexOf(separator, startIndex);
            // A trailing separator leaves an empty last part, which UInt32.Parse rejects with
            // FormatException, so SearchParse trims such separators first.
            if (index < 0) { v.Minor = UInt32.Parse(text.Substring(startIndex, text.Length - startIndex), provider); return v; }
            if (index == startIndex) { throw new FormatException(); }
            v.Minor = UInt32.Parse(text.Substring(startIndex, index - startIndex), provider);
            startIndex = index + 1;

            index = text.IndexOf(separator, startIndex);
            if (index < 0) { v.Build = UInt32.Parse(text.Substring(startIndex, text.Length - startIndex), provider); return v; }
            if (index == startIndex) { throw new FormatException(); }
            v.Build = UInt32.Parse(text.Substring(startIndex, index - startIndex), provider);
            startIndex = index + 1;
            // Everything after the third separator, including any further separator, is handed to
            // UInt32.Parse as one number.
            v.Revision = UInt32.Parse(text.Substring(startIndex), provider);

            return v;
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="valuesize">値サイズ</param>
        public static Version Parse(String text, Int32 valuesize)
        {
            return Parse(text, valuesize, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="valuesize">値サイズ</param>
        /// <param name="provider">フォーマット</param>
        public static Version Parse(String text, Int32 valuesize, IFormatProvider provider)
        {
            if (text == null) { throw new ArgumentNullException(); }
            if (valuesize <= 0) { throw new ArgumentException(); }
            if (text.Length < valuesize || valuesize * 4 < text.Length || (text.Length % valuesize) != 0) { throw new FormatException(); }
            // provider is checked only after the format checks, so a bad length reports
            // FormatException first.
            if (provider == null) { throw new ArgumentNullException(); }

            //バージョン
            Version v = new Version { Major = UInt32.Parse(text.Substring(0, valuesize), provider) };
            //この時点で終了
            if (text.Length <= valuesize) { return v; }
            //バージョンを追加
            v.Minor = UInt32.Parse(text.Substring(valuesize, valuesize), provider);
            //この時点で終了
            if (text.Length <= valuesize * 2) { return v; }
            //バージョンを追加
            v.Build = UInt32.Parse(text.Substring(valuesize * 2, valuesize), provider);
            //この時点で終了
            if (text.Length <= valuesize * 3) { return v; }
            //バージョンを追加
            v.Revision = UInt32.Parse(text.Substring(valuesize * 3, valuesize), provider);

            return v;
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, out Version version)
        {
            return TryParse(text, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0], CultureInfo.CurrentCulture, out version);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="provider">フォーマット</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, IFormatProvider provider, out Version version)
        {
            return TryParse(text, ((NumberFormatInfo)provider.GetFormat(typeof(NumberFormatInfo))).NumberDecimalSeparator[0], provider, out version);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="separator">セパレータ</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, Char separator, out Version version)
        {
            return TryParse(text, separator, CultureInfo.CurrentCulture, out version);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="separator">セパレータ</param>
        /// <param name="provider">フォーマット</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, Char separator, IFormatProvider provider, out Version version)
        {
            try
            {
                // Any exception from Parse, of any type, turns into a false result.
                version = Parse(text, separator, provider);
            }
            catch
            {
                // On failure the output is a new zero version, not null.
                version = new Version();
                return false;
            }

            return true;
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="valuesize">値サイズ</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, Int32 valuesize, out Version version)
        {
            return TryParse(text, valuesize, CultureInfo.CurrentCulture, out version);
        }

        /// <summary>
        /// 文字列からの解析
        /// </summary>
        /// <param name="text">解析対象文字列</param>
        /// <param name="valuesize">値サイズ</param>
        /// <param name="provider">フォーマット</param>
        /// <param name="version">リターンバージョン値出力</param>
        public static Boolean TryParse(String text, Int32 valuesize, IFormatProvider provider, out Version version)
        {
            try
            {
                // Wraps the fixed-width parser the same way.
                version = Parse(text, valuesize, provider);
            }
            catch
            {
                version = new Version();
                return false;
            }

            return true;
        }


        /// <summary>
        /// バージョンの確認.
        /// </summary>
        public static Regex RegexVersion = new Regex("\\d+(([^\\w\\s])\\d*((\\2)\\d*((\\2)\\d*)?)?)?", RegexOptions.Multiline  |
                                                                                                                                             RegexOptions.Singleline);
        /// <summary>
        /// バージョンの文字列からの解析
        /// </summary>
        /// <param name="text">文字列</param>
        public static Version SearchParse(String text)
        {
            if (text == null) { throw new ArgumentNullException(); }

            // RegexVersion matches a digit run optionally followed by up to three parts joined by
            // one repeated non-word, non-space separator, which is captured in group 2. Groups 1,
            // 3 and 5 start at the first, second and third separator, so the highest successful
            // group gives the separator count used as the score in dependability.
            Match numberMatch = null;
            Int32 dependability = -1;
            Int32 startIndex = 0;
            Match match;
            // Each search restarts just after the last separator found, or after the match when it
            // has none, so the digits after that separator are tried again as a new candidate.
            while ((match = RegexVersion.Match(text, startIndex)).Success)
            {
                Int32 _dependability;
                if (match.Groups[5].Success)
                {
                    startIndex = match.Groups[5].Index + 1;
                    _dependability = 3;
                }
                else if (match.Groups[3].Success)
                {
                    startIndex = match.Groups[3].Index + 1;
                    _dependability = 2;
                }
                else if (match.Groups[1].Success)
                {
                    startIndex = match.Groups[1].Index + 1;
                    _dependability = 1;
                }
                else
                {
                    startIndex = match.Index + match.Length;
                    _dependability = 0;
                }

                // Only a strictly higher score replaces the best match, so among equal scores the
                // earliest wins. Example: in "ver 1.2 build 3.4.5", "1.2" scores 1, "2" scores 0,
                // and then "3.4.5" scores 2 and is parsed as 3.4.5.0.
                if (_dependability <= dependability) { continue; }
                dependability = _dependability;
                numberMatch = match;
            }
            // Text with no digit at all throws ArgumentException.
            if (numberMatch == null) { throw new ArgumentException(); }


            //セパレータつきの場合はそのまま
            if (0 < dependability)
            {
                // Parses with the captured separator and the current culture. Trailing
                // separators, such as in "1.", are dropped first.
                return Parse(numberMatch.Value.TrimEnd(numberMatch.Groups[2].Value[0]), numberMatch.Groups[2].Value[0]);
            }

            //長さに意味が有る場合
            else if (6 <= numberMatch.Value.Length)
            {
                for (Int32 i = 2; i <= numberMatch.Value.Length / 2; i++)
                {
                    for (Int32 j = 2; j <= 4 && j * i <= numberMatch.Value.Length; j++)
                    {
                        if (i * j != numberMatch.Value.Length) { continue; }

                        return Parse(numberMatch.Value, i);
                    }
                }
            }

            // Shorter runs, and runs with no split, become Major alone, and a run too large for
            // UInt32 throws OverflowException.
            return new Version(UInt32.Parse(numberMatch.Value), 0, 0, 0);
        }


        /// <summary>
        /// XMLからの変換
        /// </summary>
        /// <param name="value">XML属性</param>
        /// <returns>変換結果</returns>
        public static explicit operator Version(XAttribute value)
        {
            // A null attribute gives null. Otherwise its value is parsed with '.' as separator and
            // the current culture, whatever the culture's decimal separator is.
            if (value == null) { return null; }
            return Parse((String)value, '.');
        }

        /// <summary>
        /// バージョンへの変換
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>変換後</returns>
        public static implicit operator Version(System.Version value)
        {
            if (value == null) { return null; }

            // System.Version reports an undefined Build or Revision as -1, which is raised to 0,
            // so System.Version 1.2 becomes 1.2.0.0. Major and Minor are never negative there, so
            // their casts keep the value.
            return new Version((UInt32)value.Major, (UInt32)value.Minor, (UInt32)Math.Max(value.Build, 0), (UInt32)Math.Max(value.Revision, 0));
        }
    }
}
