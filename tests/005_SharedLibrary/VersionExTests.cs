/*
 * Checks parsing, ordering and conversion of versions separated by dots.
 */
using SharedLibrary.Tool;
using Xunit;

namespace SharedLibrary.Tests
{
    public class VersionExTests
    {
        [Theory]
        [InlineData("1.2", "1.10", -1)]
        [InlineData("1", "1.0.0", 0)]
        [InlineData("1.0.1", "1", 1)]
        [InlineData("2", "1.9.9.9", 1)]
        public void OrdersPartByPartWithAbsentAsZero(string left, string right, int expected)
        {
            var l = VersionEx.Parse(left, '.');
            var r = VersionEx.Parse(right, '.');

            // Parts compare as numbers: 2 < 10 puts 1.2 before 1.10, and a missing part counts as
            // 0, so 1 equals 1.0.0. Only the sign of CompareTo is checked.
            Assert.Equal(expected, System.Math.Sign(l.CompareTo(r)));
            Assert.Equal(expected > 0, l > r);
        }

        [Fact]
        public void SystemVersionConvertsWithItsParts()
        {
            VersionEx v = new System.Version(5, 2, 7);

            // System.Version(5, 2, 7) has no revision, and the converted value prints only the
            // three parts it was given.
            Assert.Equal("5.2.7", v.ToString('.'));
        }

        [Fact]
        public void SearchParseIgnoresASentenceEndingPeriod()
        {
            Assert.Equal("2.1.310", VersionEx.SearchParse("Requires firmware 2.1.310.").ToString('.'));
        }
    }
}
