/*
 * Checks the conversion between a semicolon-separated key=value string and a dictionary under both
 * rule sets: key lookup in any case, quoting of values that hold the separator, a round trip, and
 * empty input.
 */
using System.Collections.Generic;
using SharedLibrary.Tool;
using Xunit;

namespace SharedLibrary.Tests
{
    public class KeyValueStringConverterTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ServerReplyKeysAreFoundInAnyCase(bool useOdbcRules)
        {
            var reply = KeyValueStringConverter.ConvertStringToKeyValue("UpdateManagerVersion=5.2.1.0;UpdateManagerSetup=http://localhost/setup.exe;IShield=Lanverex PG5 Suite", useOdbcRules);

            // Values holding ':', '/' and spaces stay whole, and all three pairs are found under
            // keys cased differently from the text.
            Assert.Equal(3, reply.Count);
            Assert.Equal("5.2.1.0", reply["UpdateManagerVersion"]);
            Assert.Equal("http://localhost/setup.exe", reply["updatemanagersetup"]);
            Assert.Equal("Lanverex PG5 Suite", reply["ishield"]);
        }

        [Theory]
        [InlineData(false, "key=\"a;b\"")]
        [InlineData(true, "key={a;b}")]
        public void ValueWithSeparatorIsQuotedByTheRuleSet(bool useOdbcRules, string expected)
        {
            // The default rules wrap the value in double quotes; the ODBC rules use braces, as
            // ODBC connection strings do.
            Assert.Equal(expected, KeyValueStringConverter.ConvertKeyValuesToString("key", "a;b", useOdbcRules));
        }

        [Fact]
        public void WrittenDictionaryReadsBack()
        {
            var written = KeyValueStringConverter.ConvertKeyValuesToString(new Dictionary<string, string> { { "updatestatus", "2" }, { "clientid", "x=1;y='2'" } });
            // The value holds '=', ';' and single quotes, and it still reads back intact under a
            // key cased differently.
            var read = KeyValueStringConverter.ConvertStringToKeyValue(written);

            Assert.Equal("2", read["UpdateStatus"]);
            Assert.Equal("x=1;y='2'", read["ClientId"]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void NoTextGivesEmptyDictionary(string text)
        {
            Assert.Empty(KeyValueStringConverter.ConvertStringToKeyValue(text));
        }
    }
}
