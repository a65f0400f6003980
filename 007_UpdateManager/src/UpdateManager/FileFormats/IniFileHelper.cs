/*
 * Reading helpers for INI files parsed into IniFileEx sections, plus a checksum over a file's
 * contents. Arrays are stored as keys or sections named from a format template with a numeric
 * index, usually bounded by a Count property. The section helpers hand each found section to a
 * caller's delegate and AND the delegates' results together. Scalar getters come in two styles:
 * out-parameter versions that return false on missing, empty or unparsable values, and logger
 * versions that log or throw according to a severity. CreateChecksumCrc32 hashes section and
 * property text in enumeration order after replacing every byte above 127 with '?'.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SharedLibrary.IO;
using UpdateManager.FileFormats.Common;
using UpdateManager.Logging;
using SharedLibrary.Tool;


namespace UpdateManager.FileFormats
{
    public static class IniFileHelper
    {
        /// <summary>
        /// Iterator: nothing runs, including the Count check and its exception, until the caller
        /// starts enumerating. Indices run 0..Count-1 and missing keys are skipped, so with
        /// template 'Item{0}', Count=3 and only Item0 and Item2 present, two values are yielded.
        /// </summary>
        public static IEnumerable<string> EnumerateArrayItems(IniFileEx.Section section, string itemNameTemplate, string errorContextDisplayString)
        {
            uint count;
            if (GetUInt32Value(section, "Count", out count))
            {
                for (uint i = 0; i < count; i++)
                {
                    var key = string.Format(itemNameTemplate, i);
                    var value = section.GetPropertyValue(key);
                    if (value != null)
                    {
                        yield return value.Text;
                    }
                }
            }
            else
            {
                throw new Exception(string.Format("Missing or invalid value '{0}.Count' in {1}", section.Name, errorContextDisplayString));
            }
        }

        /// <summary>
        /// Calls readItemFunction for each item found and returns the next index. When Count is
        /// present this is Count, even if some keys were missing. The delegate's bool result is not
        /// used.
        /// </summary>
        public static uint ReadItemArray(IniFileEx.Section section, string itemNameTemplate, string errorContextDisplayString, ILogger logger, Func<uint, string, bool> readItemFunction)
        {
            uint i = 0;
            uint count;
            string previousPropertyKey;
            if (GetUInt32Value(section, "Count", out count))
            {
                for (; i < count; i++)
                {
                    var key = string.Format(itemNameTemplate, i);
                    var iniValue = section.GetPropertyValue(key);
                    if (iniValue != null)
                    {
                        readItemFunction(i, iniValue.Text);
                    }
                }
                return i;
            }

            logger.Warning("Count missing in section '{0}' for item array '{1}'", section.Name, itemNameTemplate);
              
            // Warn about the missing item count and try to read all items with an ascending index
            // until the next item is missing
            var propertyKey = string.Format(itemNameTemplate, i);
            // Without Count, keys are read from index 0 up to the first missing one: with Item0
            // and Item1 present and Item2 absent it returns 2, and with Item0 absent it returns 0.
            do
            {
                var iniValue = section.GetPropertyValue(propertyKey);
                if (iniValue == null)
                    break;

                readItemFunction(i, iniValue.Text);
                i++;

                previousPropertyKey = propertyKey;
                propertyKey = string.Format(itemNameTemplate, i);

            } while (!string.Equals(previousPropertyKey, propertyKey));
            return i;
        }


        /// <summary>
        /// Returns the delegate's result for a present section, false for an absent optional one,
        /// and throws for an absent required one.
        /// </summary>
        public static bool ReadSection(IniFileEx iniFile, string sectionName, bool sectionIsRequired, Func<IniFileEx.Section, bool> readSectionFunction)
        {
            IniFileEx.Section section;
            if (iniFile.TryGetValue(sectionName, out section))
            {
                return readSectionFunction(section);
            }
            else if (sectionIsRequired)
            {
                throw new Exception(string.Format("Mandatory section '{0}' is missing", sectionName));
            }
            return false;
        }

        public static bool ReadSections(IniFileEx iniFile, IEnumerable<string> sectionNames, bool sectionsAreRequired, Func<IniFileEx.Section, bool> readSectionFunction)
        {
            bool result = true;
            foreach (string sectionName in sectionNames)
            {
                IniFileEx.Section section;
                if (iniFile.TryGetValue(sectionName, out section))
                {
                    // Uses &= rather than &&, so every present section is still read after a
                    // delegate returns false. The result is true only if all delegates returned
                    // true, and it is true for an empty name list.
                    result &= readSectionFunction(section);
                }
                else if (sectionsAreRequired)
                {
                    throw new Exception(string.Format("Mandatory section '{0}' is missing", sectionName));
                }
            }
            return result;
        }

        /// <summary>
        /// Reads sections named from the template with indices 0..Count-1, where Count comes from
        /// another section. A missing or unparsable Count throws, as does any absent section. The
        /// delegate receives the same index that was used in the name.
        /// </summary>
        public static bool ReadSections(IniFileEx iniFile, IniFileEx.Section countContainingSection, string sectionNameTemplate, bool sectionsAreRequired, Func<IniFileEx.Section, uint, bool> readSectionFunction)
        {
            bool result = true;
            uint count;
            if (GetUInt32Value(countContainingSection, "Count", out count))
            {
                for (uint i = 0; i < count; i++)
                {
                    var sectionName = string.Format(sectionNameTemplate, i);
                    IniFileEx.Section section;
                    if (iniFile.TryGetValue(sectionName, out section))
                    {
                        result &= readSectionFunction(section, i);
                    }
                    else 
                    {
                        throw new Exception(string.Format("Mandatory section {0} missing", sectionName));
                    }
                }
                return result;
            }
            throw new Exception(string.Format("Mandatory property 'Count' missing in section '{0}'", countContainingSection.Name));
        }

        /// <summary>
        /// Section names use firstSectionIndex + i while the delegate receives the zero-based i:
        /// first index 1 and count 3 read CPU1..CPU3 with i = 0, 1, 2. A count of 0 reads nothing
        /// and returns true, and any absent section throws.
        /// </summary>
        public static bool ReadSections(IniFileEx iniFile, uint firstSectionIndex, uint sectionCount, string sectionNameTemplate, bool sectionsAreRequired, Func<IniFileEx.Section, uint, bool> readSectionFunction)
        {
            bool result = true;
            for (uint i = 0; i < sectionCount; i++)
            {
                var sectionName = string.Format(sectionNameTemplate, (firstSectionIndex + i));
                IniFileEx.Section section;
                if (iniFile.TryGetValue(sectionName, out section))
                {
                    result &= readSectionFunction(section, i);
                }
                else
                {
                    throw new Exception(string.Format("Mandatory section {0} missing", sectionName));
                }
            }
            return result;
        }



        /// <summary>
        /// Returns false with value 0 for a missing key or empty text; unparsable text also returns
        /// false, with int.TryParse setting value to 0.
        /// </summary>
        public static bool GetInt32Value(IniFileEx.Section section, string key, out int value)
        {
            var iniValue = section.GetPropertyValue(key);
            if (iniValue != null)
            {
                string text = iniValue.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    return int.TryParse(text, out value);
                }
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Same contract as the Int32 version, but negative text such as '-1' fails to parse and
        /// returns false.
        /// </summary>
        public static bool GetUInt32Value(IniFileEx.Section section, string key, out uint value)
        {
            var iniValue = section.GetPropertyValue(key);
            if (iniValue != null)
            {
                string text = iniValue.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    return uint.TryParse(text, out value);
                }
            }
            value = 0;
            return false;
        }

         

        /// <summary>
        /// A missing key is always fatal here; only the empty-value handling is chosen by the
        /// caller.
        /// </summary>
        public static string GetStringValue(IniFileEx.Section section, string key, EmptyValueSeverity emptyValueSeverity, ILogger logger)
        {
            // Inner workings are in the second overload as it first checks for missing values...
            return GetStringValue(section, key, MissingValueSeverity.Fatal, emptyValueSeverity, logger);
        }

        /// <summary>
        /// Keeps the two cases apart in its result: an empty value comes back as string.Empty and a
        /// missing key as null. When the matching severity is Fatal, it throws FileFormatException
        /// instead. Warning and Error differ only in the log method used.
        /// </summary>
        public static string GetStringValue(IniFileEx.Section section, string key, MissingValueSeverity missingValueSeverity, EmptyValueSeverity emptyValueSeverity, ILogger logger)
        {
            // Check if key is present in section...
            var iniValue = section.GetPropertyValue(key);
            if (iniValue != null)
            {
                // Check if value is empty...
                string text = iniValue.Text;
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
                
                if (emptyValueSeverity == EmptyValueSeverity.None)
                { 
                    return string.Empty; 
                }

                var message = string.Format("Value '{0}' in section {1} is empty", key, section.Name);
                switch (emptyValueSeverity)
                {
                    case EmptyValueSeverity.Warning : logger.Warning(message);
                                                      return string.Empty;

                    case EmptyValueSeverity.Error   : logger.Error(message); 
                                                      return string.Empty;

                    case EmptyValueSeverity.Fatal   : throw new FileFormatException(message);

                    // Any enum value not handled above, such as an integer cast to the enum, ends
                    // here.
                    default                         : throw new InvalidEnumArgumentException("emptyValueSeverity", (int)emptyValueSeverity, typeof(EmptyValueSeverity)); 
                }
            }


            if (missingValueSeverity == MissingValueSeverity.None)
            {
                return null; 
            }

            {
                var message = string.Format("Missing key '{0}' in section {1}", key, section.Name);
                switch (missingValueSeverity)
                {
                    case MissingValueSeverity.Warning : logger.Warning(message);
                                                        return null;

                    case MissingValueSeverity.Error : logger.Error(message);
                                                      return null;

                    case MissingValueSeverity.Fatal   : throw new FileFormatException(message);

                    default                           : throw new InvalidEnumArgumentException("missingValueSeverity", (int)missingValueSeverity, typeof(MissingValueSeverity)); 
                }
            }
        }
    
        /// <summary>
        /// A missing or empty key throws through GetStringValue before parsing, and text such as
        /// '12a' throws here, so the caller always gets a parsed number or an exception.
        /// </summary>
        public static int GetInt32Value(IniFileEx.Section section, string key, ILogger logger)
        {
            int value;
            if (int.TryParse(GetStringValue(section, key, EmptyValueSeverity.Fatal, logger), out value))
            {
                return value;
            }
            throw new FileFormatException("Value of key '{0}' in section '{1}' has an invalid format. It should be an integer", key, section.Name);
        }

        /// <summary>
        /// Like the Int32 version, but text such as '-5' fails unsigned parsing and throws.
        /// </summary>
        public static uint GetUInt32Value(IniFileEx.Section section, string key, ILogger logger)
        {
            uint value;
            if (uint.TryParse(GetStringValue(section, key, EmptyValueSeverity.Fatal, logger), out value))
            {
                return value;
            }
            throw new FileFormatException("Value of key '{0}' in section '{1}' has an invalid format. It should be an unsigned integer", key, section.Name);
        }


        /// <summary>
        /// The converted value must be exactly 4 bytes long; any other length throws
        /// FileFormatException naming the original text.
        /// </summary>
        public static byte[] GetChecksumCrc32(IniFileEx.Section section, string key, EmptyValueSeverity emptyValueSeverity, ILogger logger)
        {
            // Values are hex strings!!
            var checksumCrc32String = GetStringValue(section, key, emptyValueSeverity, logger);
            var result = checksumCrc32String.ToHex(ByteEndianess.BigEndian);
            if (result.Length != 4)
            {
                throw new FileFormatException("Invalid CRC32 checksum value '{0}'", checksumCrc32String);
            }
            return result;
        }

        
        //--------  Verification  --------

        private static void ReplaceNonAnsiCharacters(byte[] buffer, byte replacementValue = (byte)'?')
        {
            // Modifies the buffer in place, replacing every byte above 127 with the replacement
            // value; in UTF-8 a single 'é' is two such bytes and becomes '??'.
            var count = buffer.Length;
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] > 127)  
                { 
                    buffer[i] = replacementValue;
                }
            }
        }

        public static byte[] CreateChecksumCrc32(IniFileEx iniFile, System.Text.Encoding textEncoding, params string[] ignoredSections)
        {
            try
            {
                // Ignored sections still contribute their names below; only their properties are
                // skipped.
                var ignoredSectionsSet = new HashSet<string>(ignoredSections);
                var crc32 = new CRC32();
                var byteBuffer = new byte[0];
                // Sections, and the properties within each, are hashed in enumeration order, so
                // reordering entries changes the checksum.
                foreach (var section in iniFile.Values)
                {
                    byteBuffer = textEncoding.GetBytes(section.Name);
                    ReplaceNonAnsiCharacters(byteBuffer);
                    crc32.TransformBlock(byteBuffer, 0, byteBuffer.Length, byteBuffer, 0);

                    foreach (var property in section.Values)
                    {
                        if (!ignoredSectionsSet.Contains(section.Name))
                        {
                            byteBuffer = textEncoding.GetBytes(property.Name);
                            ReplaceNonAnsiCharacters(byteBuffer);
                            crc32.TransformBlock(byteBuffer, 0, byteBuffer.Length, byteBuffer, 0);

                            byteBuffer = textEncoding.GetBytes(property.GetValue().Text);
                            ReplaceNonAnsiCharacters(byteBuffer);
                            crc32.TransformBlock(byteBuffer, 0, byteBuffer.Length, byteBuffer, 0);
                        }
                    }
                }
                // Zero bytes are added here; byteBuffer only supplies an array argument.
                crc32.TransformFinalBlock(byteBuffer, 0, 0);  // To finalize the calculation
                return crc32.Hash;
            }
            catch (Exception ex)
            {
                // Any failure during hashing surfaces as this single exception, with the cause as
                // inner exception.
                throw new Exception("INI format exception", ex);
            }
        }

        /// <summary>
        /// Lazily yields each property's name and text in section order, skipping properties whose
        /// GetValue() returns null.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> EnumerateAllKeyValuePairs(IniFileEx.Section section)
        {
            foreach (var valuePair in section)
            {
                var propertyName = valuePair.Key;
                var value = valuePair.Value.GetValue();
                if (value != null)
                {
                    yield return new KeyValuePair<string, string>(propertyName, value.Text);
                }
            }
        }
    }
}
