/*
 * Exercises three parsers from the common library: natural string ordering, reading an integer
 * from an INI section, and evaluating arithmetic expressions by operator priority.
 */
using ZALRIVO.Common.Comparers;
using ZALRIVO.Common.FileFormats.Ini;
using ZALRIVO.Common.Text.Expressions;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void NaturalOrderSortsLongNumbersByValue()
        {
            // Both numbers are beyond Int32's range, yet the comparer must order the digit runs by
            // value, so 1000000000 sorts before 4000000000 in either culture mode.
            Assert.True(NaturalStringComparer.CurrentCulture.Compare("build 1000000000", "build 4000000000") < 0);
            Assert.True(NaturalStringComparer.InvariantCultureIgnoreCase.Compare("build 4000000000", "build 1000000000") > 0);
        }

        [Fact]
        public void IniIntegerReadsANegativeValue()
        {
            var section = new IniFileSection();
            section.Set("offset", "-5");

            Assert.Equal(-5, section.GetInt32("offset", 0));
        }

        [Theory]
        [InlineData("1<<1+1*1<<1", 8)]    // "<<" after "*" inside "+" closes both groups
        [InlineData("1-(2-3)", 2)]        // operator in front of a bracket
        public void ExpressionIsEvaluatedByOperatorPriority(string expression, int expected)
        {
            // Shift binds loosest, so the first case is 1 << (1 + 1*1) << 1, which is 1 << 2 << 1;
            // read left to right that is 4 << 1 = 8. The second case is 1 - (-1) = 2.
            var node = new MathExpressionParser().Parse(expression);
            int value;

            Assert.NotNull(node);
            Assert.True(node.GetValue(out value));
            Assert.Equal(expected, value);
        }
    }
}
