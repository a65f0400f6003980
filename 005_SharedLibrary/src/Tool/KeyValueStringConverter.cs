using System;
using System.Collections.Generic;
using System.Data.Common;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// Key-value strings ("key1=value1;key2=value2") read and written with the connection string
    /// rules of DbConnectionStringBuilder; useOdbcRules picks the ODBC rules ({} quoting).
    /// </summary>
    public static class KeyValueStringConverter
    {
        public static Dictionary<string, string> ConvertStringToKeyValue(string keyValueString)
        {
            return ConvertStringToKeyValue(keyValueString, false);
        }

        /// <summary>
        /// Keys are compared ignoring case; a key with an empty value is left out. Null or empty
        /// input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ConvertStringToKeyValue(string keyValueString, bool useOdbcRules)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(keyValueString))
                return result;

            var builder = new DbConnectionStringBuilder(useOdbcRules) { ConnectionString = keyValueString };
            foreach (string key in builder.Keys)
                result[key] = (string)builder[key];
            return result;
        }

        public static string ConvertKeyValuesToString(Dictionary<string, string> keyValues)
        {
            return ConvertKeyValuesToString(keyValues, false);
        }

        public static string ConvertKeyValuesToString(Dictionary<string, string> keyValues, bool useOdbcRules)
        {
            var builder = new DbConnectionStringBuilder(useOdbcRules);
            foreach (KeyValuePair<string, string> keyValue in keyValues)
                builder[keyValue.Key] = keyValue.Value;
            return builder.ConnectionString;
        }

        public static string ConvertKeyValuesToString(string key, string value)
        {
            return ConvertKeyValuesToString(key, value, false);
        }

        public static string ConvertKeyValuesToString(string key, string value, bool useOdbcRules)
        {
            return ConvertKeyValuesToString(new Dictionary<string, string> { { key, value } }, useOdbcRules);
        }
    }
}
