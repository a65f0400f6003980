/*
 * Escapes a chosen set of characters as a prefix, the character's UTF-16 code in uppercase hex,
 * and a suffix, and reverses that encoding. Escape and Unescape share the prefix, suffix and
 * invalid-character set fixed in the constructor, so both sides need the same values to
 * round-trip. Subclasses can mark more characters for escaping by overriding IsEscapingRequired.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ZALRIVO.Common.Text
{
    public class Escaper
    {
        #region Private Fields
        private readonly HashSet<Char> invalidCharacters;
        private readonly Char escapePrefix;
        private readonly Char escapeSuffix;
        #endregion

        public Escaper(Char escapePrefix, Char escapeSuffix, params Char[] invalidCharacters)
        {
            this.escapePrefix = escapePrefix;
            this.escapeSuffix = escapeSuffix;
            // The prefix and suffix are always added to the invalid set. A literal prefix or
            // suffix in the input is therefore escaped too, and Unescape never mistakes it for the
            // start or end of an escape.
            this.invalidCharacters = new HashSet<Char>(invalidCharacters)
                                     {
                                         escapePrefix,
                                         escapeSuffix
                                     };
        }

        public bool IsValidOutputCharacter(Char character)
        {
            if(invalidCharacters.Contains(character))
            {
                return false;
            }

            return !IsEscapingRequired(character);
        }

        /// <summary>
        /// Extension point beyond the fixed invalid set; the base accepts every character not
        /// already in that set.
        /// </summary>
        protected virtual bool IsEscapingRequired(Char character)
        {
            return false;
        }

        public String Escape(String unescapedString)
        {
            if(unescapedString == null)
            {
                return null;
            }

            var stringBuilder = new StringBuilder();

            foreach(var character in unescapedString)
            {
                if(IsValidOutputCharacter(character))
                {
                    stringBuilder.Append(character);
                }
                else
                {
                    // The hex is unpadded, so lengths vary: with prefix '%', suffix ';' and '/'
                    // invalid, "a/b" becomes "a%2F;b". Characters are UTF-16 code units and are
                    // handled one at a time.
                    stringBuilder.Append(escapePrefix + ((int) character).ToString("X", CultureInfo.InvariantCulture) + escapeSuffix);
                }
            }

            return stringBuilder.ToString();
        }

        public Boolean Unescape(String escapedString, out String unescapedString)
        {
            return Unescape(escapedString, out unescapedString, strict: true);
        }

        public Boolean Unescape(String escapedString, out String unescapedString, Boolean strict)
        {
            if(escapedString == null)
            {
                unescapedString = null;
                return true;
            }

            var stringBuilder = new StringBuilder();

            var cursor = 0;
            Int32 nextEscapePrefixIndex;
            // Each pass copies the plain text before the next prefix, then decodes the body
            // between that prefix and the next suffix; the cursor ends just past the suffix.
            while((nextEscapePrefixIndex = escapedString.IndexOf(escapePrefix, cursor)) >= 0)
            {
                var unchangedSectionLength = nextEscapePrefixIndex - cursor;
                if(unchangedSectionLength > 0)
                {
                    stringBuilder.Append(escapedString.Substring(cursor, unchangedSectionLength));
                }

                cursor = nextEscapePrefixIndex + 1;

                Int32 indexNextEscapeSuffix;
                if((indexNextEscapeSuffix = escapedString.IndexOf(escapeSuffix, cursor)) < 0)
                {
                    // Strict mode fails the whole call; lenient mode keeps everything from the
                    // unmatched prefix onward as literal text.
                    if(strict)
                    {
                        unescapedString = null;
                        return false;
                    }

                    unescapedString = stringBuilder + escapedString.Substring(nextEscapePrefixIndex);
                    return true;
                }

                Int32 code;
                // Parsing uses NumberStyles.HexNumber, so an empty body such as "%;" or a non-hex
                // body fails here.
                if(!Int32.TryParse(escapedString.Substring(cursor, indexNextEscapeSuffix - cursor), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                {
                    if(strict)
                    {
                        unescapedString = null;
                        return false;
                    }

                    var invalidSectionLength = indexNextEscapeSuffix - nextEscapePrefixIndex;
                    stringBuilder.Append(escapedString.Substring(nextEscapePrefixIndex, invalidSectionLength));
                    cursor = indexNextEscapeSuffix + 1;
                    continue;
                }

                // Decoding "%2F;" yields code 0x2F, which is '/'.
                stringBuilder.Append((Char) code);
                cursor = indexNextEscapeSuffix + 1;
            }

            if(cursor < escapedString.Length)
            {
                stringBuilder.Append(escapedString.Substring(cursor));
            }

            unescapedString = stringBuilder.ToString();
            return true;
        }

        public String Unescape(String escapedString)
        {
            return Unescape(escapedString, strict: true);
        }

        /// <summary>
        /// Throws FormatException only when the boolean overload returns false, which happens only
        /// in strict mode. With strict set to false this never throws, and null input gives null.
        /// </summary>
        public String Unescape(String escapedString, Boolean strict)
        {
            String unescapedString;
            if(!Unescape(escapedString, out unescapedString, strict))
            {
                throw new FormatException("Escaped string has invalid format");
            }

            return unescapedString;
        }
    }
}
