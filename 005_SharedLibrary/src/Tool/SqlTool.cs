/*
 * Escapes and unescapes text with two regular expressions built from the same character class,
 * Backslashs plus Quotes. EscapeString puts a backslash before every character in that class, and
 * UnescapeString removes one backslash before any such character. Each regex is created on first
 * use and then reused.
 */
using System;
using System.Text.RegularExpressions;

using SharedLibrary.IO;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// SQLツール
    /// </summary>
    public static class SqlTool
    {

        /// <summary>
        /// バックスラッシュ一覧
        /// </summary>
        public const String Backslashs = "\\u005C\\u00A5\\u0160\\u20A9\\u2216\\uFE68\\uFF3C";

        /// <summary>
        /// 引用一覧
        /// </summary>
        public const String Quotes = "\\u0022\\u0027\\u0060\\u00B4\\u02B9-\\u02BC\\u02C8\\u02CA\\u02CB\\u02D9\\u0300\\u0301\\u2018-\\u201A\\u2032\\u2035\\u275B\\u275C\\uFF07";


        /// <summary>
        /// エスケープ用正規表現
        /// </summary>
        private static Regex _escapeStringRegex;

        /// <summary>
        /// エスケープ用正規表現
        /// </summary>
        private static Regex EscapeStringRegex
        {
            get
            {
                if (_escapeStringRegex == null)
                {
                    // The constants hold regex escapes and ranges, with the backslashes kept by
                    // the C# literals, so they only take meaning inside this character class;
                    // group 1 captures the matched character.
                    _escapeStringRegex = new Regex("([" + Backslashs + Quotes + "])", RegexOptions.Compiled | RegexOptions.Singleline);
                }

                return _escapeStringRegex;
            }
        }

        /// <summary>
        /// 文字列へのエスケープ
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>結果</returns>
        public static String EscapeString(String value)
        {
            // In the replacement only $1 is special, so each match becomes a literal backslash
            // followed by the captured character. A null value throws ArgumentNullException from
            // Regex.Replace.
            return EscapeStringRegex.Replace(value, "\\$1");
        }

        /// <summary>
        /// アンエスケープ用正規表現
        /// </summary>
        private static Regex _unescapeStringRegex;

        /// <summary>
        /// アンエスケープ用正規表現
        /// </summary>
        private static Regex UnescapeStringRegex
        {
            get
            {
                if (_unescapeStringRegex == null)
                {
                    // The verbatim prefix makes the pattern start with an escaped backslash, so it
                    // matches a literal backslash before a class character.
                    _unescapeStringRegex = new Regex(@"\\([" + Backslashs + Quotes + "])", RegexOptions.Compiled | RegexOptions.Singleline);
                }

                return _unescapeStringRegex;
            }
        }

        /// <summary>
        /// 文字列へのアンエスケープ
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>結果</returns>
        public static String UnescapeString(String value)
        {
            // Matches are found left to right without overlap, so an escaped pair is consumed
            // before the character after it is examined.
            return UnescapeStringRegex.Replace(value, "$1");
        }




        /// <summary>
        /// SQL種別
        /// </summary>
        public enum SqlType
        {

            /// <summary>
            /// MySql
            /// </summary>
            MySql,

            /// <summary>
            /// PostgreSql
            /// </summary>
            PostgreSql
        }

    }
}
