/*
 * Checks that the month-day, day and month XML types cast to DateTimeOffset keep their fields and
 * offset. Each uses a positive one-hour offset on the first day or month of the year. The year of
 * the result is not asserted.
 */
using System;
using SharedLibrary.XmlDataType;
using Xunit;

namespace SharedLibrary.Tests
{
    public class GMonthDayTests
    {
        [Fact]
        public void MonthDayOnJanuaryFirstAtPositiveOffsetConvertsToDateTimeOffset()
        {
            var converted = (DateTimeOffset)new GMonthDay(TimeSpan.FromHours(1), 1, 1);

            Assert.Equal(1, converted.Month);
            Assert.Equal(1, converted.Day);
            Assert.Equal(TimeSpan.FromHours(1), converted.Offset);
        }

        [Fact]
        public void DayOnFirstAtPositiveOffsetConvertsToDateTimeOffset()
        {
            var converted = (DateTimeOffset)new GDay(TimeSpan.FromHours(1), 1);

            Assert.Equal(1, converted.Day);
            Assert.Equal(TimeSpan.FromHours(1), converted.Offset);
        }

        [Fact]
        public void JanuaryAtPositiveOffsetConvertsToDateTimeOffset()
        {
            var converted = (DateTimeOffset)new GMonth(TimeSpan.FromHours(1), 1);

            Assert.Equal(1, converted.Month);
            Assert.Equal(TimeSpan.FromHours(1), converted.Offset);
        }
    }
}
