/*
 * Static helpers for cursor-based scanning of strings. Each helper starts at an index and reads a
 * section forward or backward: a run of digits, text up to a marker, or text matching a predicate.
 * It hands back the section or its number, plus the index where scanning stopped, through out or
 * ref parameters. The bool or ParseResult return tells whether anything was read, so callers can
 * feed the returned index into the next helper and walk a string step by step. Many helpers leave
 * the output index at the start index, or the ref cursor unchanged, when they fail.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Text
{
    public static class ParseHelper
    {
        /// <summary>
        /// Returns the index of the first character found in the set and outputs that character; an
        /// empty string or no match gives -1 and '\0'.
        /// </summary>
        public static int IndexOfAny(string inputString, ISet<char> characters, out char character)
        {
            uint index = 0;
            foreach (char currentCharacter in inputString)
            {
                if (characters.Contains(currentCharacter))
                {
                    character = currentCharacter;
                    return (int) index;
                }

                index++;
            }

            character = default(char);
            return -1;
        }

        /// <summary>
        /// Same search beginning at startIndex; a start at or past the end gives -1 without
        /// reading.
        /// </summary>
        public static int IndexOfAny(string inputString, int startIndex, ISet<char> characters, out char character)
        {
            var length = inputString.Length;
            for (int index = startIndex; index < length; index++)
            {
                character = inputString[index];
                if (characters.Contains(character))
                    return index;
            }

            character = default(char);
            return -1;
        }

        /// <summary>
        /// Reads the character just before cursor; for example, cursor 3 in "abcd" gives 'c'. Fails
        /// with '\0' when cursor is 0 or greater than the length.
        /// </summary>
        public static bool ReadPreviousCharacter(String inputString, Int32 cursor, out char previousCharacter)
        {
            if (cursor > 0)
            {
                var cursorPosition = cursor - 1;
                if (cursorPosition < inputString.Length)
                {
                    previousCharacter = inputString[cursorPosition];
                    return true;
                }
            }

            previousCharacter = default(char);
            return false;
        }

        /// <summary>
        /// Like the overload above, but also fails, outputting '\0', when that character is not in
        /// validCharacters.
        /// </summary>
        public static bool ReadPreviousCharacter(String inputString, Int32 cursor, ISet<char> validCharacters, out char previousCharacter)
        {
            if (cursor > 0)
            {
                var cursorPosition = cursor - 1;
                if (cursorPosition < inputString.Length)
                {
                    previousCharacter = inputString[cursorPosition];
                    if(validCharacters.Contains(previousCharacter))
                        return true;
                }
            }

            previousCharacter = default(char);
            return false;
        }

        /// <summary>
        /// Walks left from cursor - 1 over digits, adding each with the next power of ten. For
        /// "ab123" with cursor 5 it reads 3, 20 and 100, giving 123 and length 3. It stops at the
        /// first non-digit or the start of the string.
        /// </summary>
        public static bool ReadPreviousDigitSection(String inputString, Int32 cursor, out uint number, out uint numberLength)
        {
            number = 0;
            var power = 1;
            numberLength = 0;

            if(cursor > 0)
            {
                cursor--;
                do
                {
                    var c = inputString[cursor];

                    if(!Char.IsDigit(c))
                    {
                        break;
                    }

                    number += (uint) ((c - ('0')) * power);
                    power *= 10;
                    numberLength++;
                    cursor--;
                } while(cursor >= 0);
            }

            return numberLength != 0;
        }

        /// <summary>
        /// On success nextSectionIndex points at the end character itself, not past it, so the
        /// caller must step over it before reading the next section.
        /// </summary>
        public static bool ReadToNext(String inputString, uint startIndex, char sectionEndCharacter, out String sectionString, out uint nextSectionIndex)
        {
            var foundIndex = inputString.IndexOf(sectionEndCharacter, (int) startIndex);
            if(foundIndex >= 0)
            {
                sectionString = inputString.Substring((int) startIndex, (int) (foundIndex - startIndex));
                nextSectionIndex = (uint) foundIndex;
                return true;
            }

            sectionString = null;
            nextSectionIndex = startIndex;
            return false;
        }
        /// <summary>
        /// Searches every marker and keeps the earliest hit; on equal positions the marker listed
        /// first wins, because only a strictly smaller index replaces it. For "a;b,c" with markers
        /// "," and ";" the result is "a", marker ";" and index 1.
        /// </summary>
        public static bool ReadToNextOfAny(String inputString, uint startIndex, out String sectionString, out uint nextSectionIndex, out String sectionEndMarker, params String[] sectionEndMarkers)
        {
            int nextSectionTokenIndex = int.MaxValue;
            sectionEndMarker = null;
           
            foreach (string token in sectionEndMarkers)
            {
                int foundIndex = inputString.IndexOf(token, (int)startIndex, StringComparison.InvariantCulture);
                if ((foundIndex >= 0) && (foundIndex < nextSectionTokenIndex))
                {
                    nextSectionTokenIndex = foundIndex;
                    sectionEndMarker = token;
                }
            }

            if(sectionEndMarker != null)
            {
                nextSectionIndex = (uint) nextSectionTokenIndex;
                sectionString = inputString.Substring((int) startIndex, (int) (nextSectionIndex - startIndex));
                return true;
            }
            else
            {
                nextSectionIndex = startIndex;
                sectionString = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike ReadToNext, a missing end character is not a failure: the rest of the string is
        /// returned and the index is set to its length. It returns false only when the end
        /// character sits right at startIndex, giving an empty section, though the index is still
        /// set.
        /// </summary>
        public static bool ReadToNextOrEnd(String inputString, uint startIndex, char sectionEndCharacter, out String sectionString, out uint nextSectionIndex)
        {
            var foundIndex = inputString.IndexOf(sectionEndCharacter, (int) startIndex);
            if(foundIndex >= 0)
            {
                sectionString = inputString.Substring((int) startIndex, (int) (foundIndex - startIndex));
                nextSectionIndex = (uint) foundIndex;
                return sectionString.Length > 0;
            }
            else
            {
                sectionString = inputString.Substring((int) startIndex);
                nextSectionIndex = (uint) inputString.Length;
                return true;
            }
        }

        /// <summary>
        /// Grows the section one character at a time and asks sectionDoneFunc, passing the
        /// candidate with the new character, whether to stop. The character that triggers the stop
        /// is left out and nextSectionIndex points at it. An empty result gives null and false.
        /// </summary>
        public static bool ReadSection(String inputString, uint startIndex, Func<String, Char, Boolean> sectionDoneFunc, out String sectionString, out uint nextSectionIndex)
        {
            var length = inputString.Length;

            sectionString = String.Empty;
            uint sectionLength = 0;

            uint index;
            for(index = startIndex; index < length; index++)
            {
                Char character = inputString[(int) index];

                var temporaryResult = sectionString + character.ToString();
                if(sectionDoneFunc(temporaryResult, character))
                {
                    break;
                }

                sectionString = temporaryResult;
                sectionLength++;
            }

            nextSectionIndex = index;

            if(sectionLength > 0)
            {
                return true;
            }
            else
            {
                sectionString = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the run of characters accepted by isValidCharacterFunc. The run goes to
        /// nonDigitSection, and the index of the first rejected character, or the string length,
        /// goes to firstDigitIndex.
        /// </summary>
        public static bool ReadSection(String inputString, uint startIndex, Func<char, bool> isValidCharacterFunc, out String nonDigitSection, out uint firstDigitIndex)
        {
            var length = inputString.Length;

            uint sectionLength = 0;

            uint index;
            for (index = startIndex; index < length; index++)
            {
                Char character = inputString[(int)index];
                if (!isValidCharacterFunc(character))
                {
                    break;
                }

                sectionLength++;
            }

            firstDigitIndex = index;

            if(sectionLength > 0)
            {
                nonDigitSection = inputString.Substring((int) startIndex, (int) sectionLength);
                return true;
            }

            nonDigitSection = null;
            return false;
        }

        /// <summary>
        /// Reads up to the first digit as judged by Char.IsDigit; a digit at startIndex gives null
        /// and false, with firstDigitIndex equal to startIndex.
        /// </summary>
        public static bool ReadNonDigitSection(String inputString, uint startIndex, out String nonDigitSection, out uint firstDigitIndex)
        {
            var length = inputString.Length;

            uint sectionLength = 0;

            uint index;
            for(index = startIndex; index < length; index++)
            {
                if(Char.IsDigit(inputString[(int) index]))
                {
                    break;
                }

                sectionLength++;
            }

            firstDigitIndex = index;

            if(sectionLength > 0)
            {
                nonDigitSection = inputString.Substring((int) startIndex, (int) sectionLength);
                return true;
            }

            nonDigitSection = null;
            return false;
        }

        /// <summary>
        /// Mirror of ReadNonDigitSection: reads the leading run of digits and reports the first
        /// non-digit index.
        /// </summary>
        public static bool ReadDigitSection(String inputString, uint startIndex, out string digitSection, out uint firstNonDigitIndex)
        {
            var length = inputString.Length;

            uint sectionLength = 0;

            uint index;
            for(index = startIndex; index < length; index++)
            {
                if(!Char.IsDigit(inputString[(int) index]))
                {
                    break;
                }

                sectionLength++;
            }

            firstNonDigitIndex = index;

            if(sectionLength > 0)
            {
                digitSection = inputString.Substring((int) startIndex, (int) sectionLength);
                return true;
            }

            digitSection = null;
            return false;
        }

        public static bool ReadDigitSection(String inputString, uint startIndex, out uint number, out uint firstNonDigitIndex)
        {
            String digits;
            uint nonNumberIndex;
            if (ReadDigitSection(inputString, startIndex, out digits, out nonNumberIndex))
            {
                // uint.TryParse rejects runs above uint.MaxValue, such as "4294967296"; the method
                // then fails and resets the index to startIndex as if no digits were there.
                if (uint.TryParse(digits, out number))
                {
                    firstNonDigitIndex = nonNumberIndex;
                    return true;
                }
            }

            firstNonDigitIndex = startIndex;
            number = 0;
            return false;
        }

        /// <summary>
        /// Forward mode builds the number left to right: "x42y" from index 1 gives 42, length 2 and
        /// firstNonDigitIndex 3. Reverse mode reads leftward from startIndex with rising powers of
        /// ten: from index 2 it reads 2, then 4, and stops at 'x', giving 42 and firstNonDigitIndex
        /// 0. A startIndex at or past the end fails at once.
        /// </summary>
        public static bool ReadDigitSection(String inputString, uint startIndex, out uint number, out uint firstNonDigitIndex, out uint length, bool reverse)
        {
            length = 0;
            number = 0;

            firstNonDigitIndex = 0;
            if (startIndex >= inputString.Length)
                return false;

            var effectiveLength = (int) startIndex;
            if(reverse)
            {
                uint power = 1;
                while(effectiveLength >= 0)
                {
                    char digit = inputString[effectiveLength];
                    if(Char.IsDigit(digit))
                    {
                        number += (power * (uint) (digit - '0'));
                        power *= 10;
                        length++;
                        effectiveLength--;
                    }
                    else
                    {
                        firstNonDigitIndex = (uint) effectiveLength;
                        return length != 0;
                    }
                }

                return false;
            }
            else
            {
                var c = inputString[(int) startIndex];

                while(Char.IsDigit(c))
                {
                    number *= 10;
                    number += (uint) (c - '0');
                    length++;
                    startIndex++;
                    // The default character ends the loop at the end of the string, since it is
                    // not a digit.
                    c = startIndex < inputString.Length ? inputString[(int) startIndex] : default(char);
                }

                firstNonDigitIndex = startIndex;

                return length != 0;
            }
        }

        /// <summary>
        /// Uses the culture-aware InvariantCulture comparison. On success the cursor moves to the
        /// start of searchText, not past it, and result holds the skipped text.
        /// </summary>
        public static bool ReadUntilNext(ref int cursor, string text, string searchText, out string result)
        {
            var indexNext = text.IndexOf(searchText, cursor, StringComparison.InvariantCulture);
            if(indexNext >= 0)
            {
                result = text.Substring(cursor, indexNext - cursor);
                cursor = indexNext;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Matching ignores case; the cursor lands just past the match, and stays put when there is
        /// none.
        /// </summary>
        public static bool GotoEndOfNext(ref int cursor, string text, string searchText)
        {
            var indexNext = text.IndexOf(searchText, cursor, StringComparison.InvariantCultureIgnoreCase);
            if(indexNext < 0)
            {
                return false;
            }

            cursor = indexNext + searchText.Length;
            return true;
        }

        /// <summary>
        /// Finds prefix, then suffix after it, both ignoring case, and returns the text between.
        /// For "&lt;a&gt;x&lt;/a&gt;" with prefix "&lt;a&gt;" and suffix "&lt;/a&gt;" from cursor
        /// 0, it returns "x" and sets cursor to 8. If either is missing it returns null and the
        /// cursor is unchanged.
        /// </summary>
        public static string ParseNextString(ref int cursor, string text, string prefix, string suffix)
        {
            var indexNext = text.IndexOf(prefix, cursor, StringComparison.InvariantCultureIgnoreCase);
            if(indexNext < 0)
            {
                return null;
            }

            indexNext += prefix.Length;

            var indexSuffix = text.IndexOf(suffix, indexNext, StringComparison.InvariantCultureIgnoreCase);
            if(indexSuffix < 0)
            {
                return null;
            }

            var sectionInfo = text.Substring(indexNext, indexSuffix - indexNext);
            cursor = indexSuffix + suffix.Length;

            return sectionInfo;
        }

        ///<summary>
        ///Parses chars which are digits until a delimiter is notified.
        ///</summary>
        ///<param name="cursor">Cursor position at which parsing starts.</param>
        ///<param name="text">Text to parse.</param>
        ///<param name="delimiter">Char we found until we destinguish the parsing by success.</param>
        ///<param name="number">Number we found.</param>
        ///<param name="step">Step of cursor position. When positive, we move cursor right, back side if negative.</param>
        ///<exception cref="ArgumentException">Thrown when argument step is 0.</exception>
        public static ParseResult ParseNumberToDelimiter(ref int cursor, String text, Char delimiter, out uint number, int step = 1)
        {
            if(step == 0)
            {
                throw new ArgumentException("step mustn't be 0", "step");
            }

            // Digits are stored in scan order; with a negative step that order is right to left,
            // so it is reversed before joining.
            var reversedDigits = new List<int>();

            int index = cursor;

            // Missing, Invalid or Success
            var parseResult = ParseResult.Missing;

            var textLength = text.Length;
            while(index >= 0 && index < textLength)
            {
                char c = text[index];

                if(Char.IsDigit(c))
                {
                    reversedDigits.Add(c - '0');

                    index += step;
                    // Once any digit is read the result can no longer be Missing: running into the
                    // edge of the text or a character other than the delimiter gives Invalid.
                    parseResult = ParseResult.Invalid;
                    continue;
                }

                // A delimiter with no digits before it ends the scan as Missing. For example,
                // "x:34" scanned from cursor 3 with step -1 collects 4 and 3, meets ':', reverses
                // them and returns 34.
                if((c == delimiter) && (reversedDigits.Count > 0))
                {
                    if(step < 0)
                    {
                        reversedDigits.Reverse();
                    }

                    number = uint.Parse(String.Join(String.Empty, reversedDigits));
                    return ParseResult.Success;
                }

                break;
            }

            number = 0;
            return parseResult;
        }

        /// <summary>
        /// Boolean.TryParse accepts "true" and "false" in any case with surrounding whitespace;
        /// null or anything else gives defaultValue.
        /// </summary>
        public static Boolean GetBool(String boolString, Boolean defaultValue)
        {
            Boolean result;
            if(Boolean.TryParse(boolString, out result))
                return result;

            return defaultValue;
        }
    }
}
