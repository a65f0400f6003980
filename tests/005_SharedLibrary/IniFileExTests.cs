/*
 * Parses one [Main] section that holds Name twice, with a comment line between the two, and checks
 * each option for duplicate names.
 */
using System;
using System.Linq;
using SharedLibrary.IO;
using Xunit;

namespace SharedLibrary.Tests
{
    public class IniFileExTests
    {
        private const string Text = "[Main]\r\nName=first\r\n;second one\r\nName=second\r\nOther=1\r\n";

        [Theory]
        [InlineData(IniFileEx.OptionDuplicateName.IgnoreSecond, "first")]
        [InlineData(IniFileEx.OptionDuplicateName.OverrideFirst, "second")]
        [InlineData(IniFileEx.OptionDuplicateName.MultiValue, "first|second")]
        public void DuplicateNamesFollowTheOption(IniFileEx.OptionDuplicateName option, string expected)
        {
            var ini = IniFileEx.Parse(Text, option, false, false, false, false, ';');

            // Section and key are looked up in lower case although the file writes them
            // capitalised. MultiValue keeps both values in file order, and the comment line
            // between them adds none.
            Assert.Equal(expected, string.Join("|", ini["main"]["name"].Select(v => v.Text)));
            Assert.Equal("1", ini.GetProperty("Main", "Other"));
        }

        [Fact]
        public void DuplicateNameAborts()
        {
            Assert.Throws<FormatException>(() => IniFileEx.Parse(Text, IniFileEx.OptionDuplicateName.Abort, false, false, false, false, ';'));
        }
    }
}
