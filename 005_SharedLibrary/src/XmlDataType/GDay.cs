/*
 * Stores an xs:gDay-style value as a BigInteger count of ticks from 0001-01-01 that may be
 * negative, plus an offset in ticks limited to plus or minus 15 hours. Values come from the
 * constructors, from implicit casts of DateTime and DateTimeOffset, or from TryParse, which reads
 * them with the regex shared with BigDateTimeOffset. Calendar properties first strip whole
 * 9600-year cycles so the ticks fit DateTime, then let DateTime do the calendar work. Arithmetic
 * returns GDateTime because the result can leave midnight. The ToString family writes the XML
 * Schema lexical forms.
 */
#region
using System;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
#endregion

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// Day-of-month value with an optional zone offset. Every constructor leaves _localTicks on a
    /// local midnight boundary. Ordering and == work on UTC ticks (local minus offset), while
    /// ToString and EqualsExact also read XsTypeWithOffset. default(GDay) is midnight
    /// of 0001-01-01 with offset zero and the flag false.
    /// </summary>
    [Serializable]
    public struct GDay : IComparable, IComparable<GDay>, IEquatable<GDay>
    {
        #region variables

        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";

        /// <summary>
        /// Ticks of the local date. Every constructor rounds it to a whole number of days, and it
        /// may be negative or lie beyond DateTime's range.
        /// </summary>
        private BigInteger _localTicks;
        /// <summary>
        /// Offset in ticks. Subtracting it from _localTicks gives the UTC instant that comparison,
        /// equality and hashing use.
        /// </summary>
        private readonly long _offset;
        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;
        /// <summary>
        /// Decides whether ToString appends the offset and is checked by EqualsExact. It is ignored
        /// by ==, CompareTo and GetHashCode.
        /// </summary>
        public bool XsTypeWithOffset;

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps only the date part. The offset is zero for Utc kind; Local and Unspecified kinds
        /// take the current zone's offset at that date. No range check applies here.
        /// </summary>
        public GDay(DateTime dateTime)
        {
            DateTimeKind kind = dateTime.Kind;
            _offset = kind == DateTimeKind.Utc ? TimeSpan.Zero.Ticks : TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            _localTicks = dateTime.Date.Ticks;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// 540000000000 ticks is 15 hours, the bound named in the exception message. The other
        /// checked constructors use the same test.
        /// </summary>
        public GDay(DateTime dateTime, TimeSpan offset)
        {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                                                      ArgumentExceptionOffsetOutOffRange);
            _localTicks = dateTime.Date.Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Keeps the date part of the DateTimeOffset together with its own offset.
        /// </summary>
        public GDay(DateTimeOffset dateTimeOffset)
        {
            _localTicks = dateTimeOffset.Date.Ticks;
            _offset = dateTimeOffset.Offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GDay(GDay date)
        {
            _localTicks = date._localTicks;
            _offset = date._offset;
            XsTypeWithOffset = date.XsTypeWithOffset;
        }

        public GDay(BigInteger ticks, TimeSpan offset)
        {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                                                      ArgumentExceptionOffsetOutOffRange);
            // BigInteger.Remainder takes the sign of the dividend, so negative ticks round toward
            // zero. For example, -1 tick becomes 0 and -1.5 days becomes -1 day.
            _localTicks = ticks - BigInteger.Remainder(ticks, TimeSpan.TicksPerDay);
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GDay(TimeSpan offset, int day)
        {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                                                      ArgumentExceptionOffsetOutOffRange);
            // Anchors the day in January of year 1, so day 5 gives 4 * TicksPerDay. A day outside
            // 1 to 31 makes the DateTime constructor throw.
            _localTicks = new DateTime(1, 1, day).Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        #endregion

        #region non static property

        public TimeSpan Offset
        {
            get { return new TimeSpan(_offset); }
        }

        public BigInteger Ticks
        {
            get { return _localTicks; }
        }

        /// <summary>
        /// The instant used for ordering. Day 1 at +01:00 is 0 - 36000000000 = -1 hour.
        /// </summary>
        public BigInteger UtcTicks
        {
            get { return _localTicks - _offset; }
        }


        /// <summary>
        /// This property and the four after it always return zero, because _localTicks always falls
        /// on a midnight.
        /// </summary>
        public int Decananosecond
        {
            get { return 0; }
        }

        public int Millisecond
        {
            get { return 0; }
        }


        public int Second
        {
            get { return 0; }
        }


        public int Minute
        {
            get { return 0; }
        }

        public int Hour
        {
            get { return 0; }
        }


        public int Day
        {
            get
            {
                BigDecimal LocalTicks = _localTicks;
                // Strips whole cycles of 3029467392000000000 ticks. Truncate rounds toward zero,
                // so a negative value stays negative with a magnitude below one cycle, and the
                // long casts below fit.
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    BigInteger Adding = BigDecimal.Truncate(LocalTicks/3029467392000000000L)*3029467392000000000L;
                    LocalTicks -= Adding;
                }
                // ReSharper disable once TooWideLocalVariableScope
                // ReSharper disable once InconsistentNaming
                int AbsoluteYear;
                DateTime dt;
                // Negative ticks are counted forward from the start of a mirrored year. For -1
                // day, the absolute value is 0001-01-02, which is year 1. Jan 1 of year 2 (365
                // days) plus Jan 1 of year 1 (0) minus 1 day gives 364 days, which is December 31.
                if (_localTicks < BigInteger.Zero) // ReSharper disable once RedundantCast
                {
                    dt = new DateTime((long) -LocalTicks);
                    AbsoluteYear = dt.Year;
                    dt = new DateTime(1 + AbsoluteYear, 1, 1, 0, 0, 0);
                    long MulTicks = dt.Ticks;
                    dt = new DateTime(AbsoluteYear, 1, 1, 0, 0, 0);
                    dt = new DateTime((long) (MulTicks + dt.Ticks + LocalTicks));
                    return dt.Day;
                }
                dt = new DateTime((long) LocalTicks);
                return dt.Day;
            }
        }

        /// <summary>
        /// Same reduction and negative-tick handling as Day, returning the month instead.
        /// </summary>
        public int Month
        {
            get
            {
                BigDecimal LocalTicks = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    BigInteger Adding = BigDecimal.Truncate(LocalTicks/3029467392000000000L)*3029467392000000000L;
                    LocalTicks -= Adding;
                }
                // ReSharper disable once TooWideLocalVariableScope
                // ReSharper disable once InconsistentNaming
                int AbsoluteYear;
                DateTime dt;
                if (_localTicks < BigInteger.Zero) // ReSharper disable once RedundantCast
                {
                    dt = new DateTime((long) -LocalTicks);
                    AbsoluteYear = dt.Year;
                    dt = new DateTime(1 + AbsoluteYear, 1, 1, 0, 0, 0);
                    long MulTicks = dt.Ticks;
                    dt = new DateTime(AbsoluteYear, 1, 1, 0, 0, 0);
                    dt = new DateTime((long) (MulTicks + dt.Ticks + LocalTicks));
                    return dt.Month;
                }
                dt = new DateTime((long) LocalTicks);
                return dt.Month;
            }
        }

        public BigInteger Year
        {
            get
            {
                // Zero ticks is 0001-01-01, which is year 1.
                if (_localTicks.Sign == 0)
                {
                    return new BigInteger(1);
                }

                // Works on the absolute value. Each whole cycle removed adds 9600 years, and the
                // sign is applied once at the end.
                BigDecimal tickToConvert = _localTicks;
                int sign = _localTicks.Sign;
                if (tickToConvert < 0)
                {
                    tickToConvert *= -1;
                }
                BigInteger bigtemp = 0;
                while (tickToConvert <= -3029467392000000000L || 3029467392000000000L <= tickToConvert)
                {
                    tickToConvert = BigDecimal.Truncate(tickToConvert) - 3029467392000000000L;
                    bigtemp += 9600;
                }
                int tempYear = new DateTime((long) tickToConvert).Year;
                bigtemp = (bigtemp + tempYear)*sign;
                // A negative value that lands exactly on a January 1 moves one year toward zero.
                // For -365 days, the absolute value is 0002-01-01, which gives -2 and then -1. For
                // -1 day there is no match, so the year stays -1.
                if (sign < 0)
                {
                    if (new DateTime(tempYear, 1, 1).Ticks == tickToConvert)
                    {
                        bigtemp++;
                    }
                }
                return bigtemp;
            }
        }

        /// <summary>
        /// Always midnight, carrying this value's offset.
        /// </summary>
        public GTime TimeOfDay
        {
            get { return new GTime(BigDecimal.Zero, new TimeSpan(_offset)); }
        }

        public DayOfWeek DayOfWeek
        {
            get
            {
                // Date is a copy, so this is the weekday of the local day, not of the UTC instant.
                BigInteger full = Date.Ticks;
                int fullSign = full.Sign;
                // Same 9600-year block; 3506328 days is divisible by 7, so the weekday is kept.
                // BigInteger.Remainder keeps the sign, which fullSign also records.
                if (full <= -3029467392000000000L || 3029467392000000000L <= full)
                {
                    full = BigInteger.Remainder(full, 3029467392000000000L);
                }
                // After the remainder, the magnitude is below one cycle, so the cast to long
                // cannot overflow.
                long small = (long) full;

                DateTime dt;
                if (fullSign < 0)
                {
                    // Negative ticks run forward like positive ones, and the cycle is whole weeks,
                    // so shifting by one cycle gives a positive tick count with the same weekday.
                    return new DateTime(small + 3029467392000000000L).DayOfWeek;
                }
                dt = new DateTime(small);
                return dt.DayOfWeek;
            }
        }

        /// <summary>
        /// Same reduction and negative-tick handling as Day, returning the day of the year.
        /// </summary>
        public int DayOfYear
        {
            get
            {
                BigDecimal LocalTicks = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    BigInteger Adding = BigDecimal.Truncate(LocalTicks/3029467392000000000L)*3029467392000000000L;
                    LocalTicks -= Adding;
                }
                // ReSharper disable once TooWideLocalVariableScope
                // ReSharper disable once InconsistentNaming
                int AbsoluteYear;
                DateTime dt;
                if (_localTicks < BigInteger.Zero) // ReSharper disable once RedundantCast
                {
                    dt = new DateTime((long) -LocalTicks);
                    AbsoluteYear = dt.Year;
                    dt = new DateTime(1 + AbsoluteYear, 1, 1, 0, 0, 0);
                    long MulTicks = dt.Ticks;
                    dt = new DateTime(AbsoluteYear, 1, 1, 0, 0, 0);
                    dt = new DateTime((long) (MulTicks + dt.Ticks + LocalTicks));
                    return dt.DayOfYear;
                }
                dt = new DateTime((long) LocalTicks);
                return dt.DayOfYear;
            }
        }

        /// <summary>
        /// Copies all three fields, including the flag.
        /// </summary>
        public GDay Date
        {
            get { return new GDay(this); }
        }

        public GDateTime LocalDateTime
        {
            get
            {
                // Uses the machine's offset at the present moment, not the offset that applied at
                // this date. With a stored offset of +02:00 and a current local offset of +01:00,
                // the ticks move back one hour.
                TimeSpan localOffset = DateTimeOffset.Now.Offset;
                return new GDateTime(_localTicks - _offset + localOffset.Ticks, localOffset) {XsTypeWithOffset = true};
            }
        }

        public GDateTime DateTime
        {
            // Local wall-clock ticks with the offset dropped. The result is marked as having no
            // offset.
            get { return new GDateTime(_localTicks, new TimeSpan()) {XsTypeWithOffset = false}; }
        }

        public GDateTime UtcDateTime
        {
            // The UTC instant at offset zero, marked as having an offset.
            get { return new GDateTime(_localTicks - _offset, new TimeSpan()) {XsTypeWithOffset = true}; }
        }

        #endregion

        #region static property

        public static GDay Now
        {
            // The DateTimeOffset constructor drops the time of day, so this is today's date at the
            // current local offset.
            get { return new GDay(DateTimeOffset.Now); }
        }

        public static GDay UtcNow
        {
            get { return new GDay(DateTimeOffset.UtcNow); }
        }

        #endregion

        #region operator

        public static GDateTime operator +(GDay dateTimeOffset, BigTimeSpan timeSpan)
        {
            // Adds to the local ticks, so the offset and the flag carry over unchanged. The result
            // is a GDateTime because the sum need not be a midnight.
            return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset)
                {XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset};
        }

        public GDateTime Add(BigTimeSpan timeSpan)
        {
            return new GDateTime(_localTicks + timeSpan.Ticks, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public static GDateTime operator -(GDay dateTimeOffset, BigTimeSpan timeSpan)
        {
            return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset)
                {XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset};
        }

        public GDateTime Subtract(BigTimeSpan value)
        {
            return new GDateTime(_localTicks - value.Ticks, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public static BigTimeSpan operator -(GDay left, GDay right)
        {
            // Difference of UTC instants. Day 2 at Z minus day 1 at +01:00 is 1 day - (-1 hour) =
            // 25 hours.
            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
        }

        public BigTimeSpan Subtract(GDay value)
        {
            return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);
        }

        public GDateTime AddTicks(BigDecimal ticks)
        {
            // Fractional amounts are allowed because these take BigDecimal. Each AddX scales by
            // the matching TimeSpan tick constant and keeps Offset and the flag.
            return new GDateTime(_localTicks + ticks, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            return new GDateTime(_localTicks + milliseconds*TimeSpan.TicksPerMillisecond, Offset)
                {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddSeconds(BigDecimal seconds)
        {
            return new GDateTime(_localTicks + seconds*TimeSpan.TicksPerSecond, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddMinutes(BigDecimal minutes)
        {
            return new GDateTime(_localTicks + minutes*TimeSpan.TicksPerMinute, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddHours(BigDecimal hours)
        {
            return new GDateTime(_localTicks + hours*TimeSpan.TicksPerHour, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddDays(BigDecimal days)
        {
            return new GDateTime(_localTicks + days*TimeSpan.TicksPerDay, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        public GDateTime AddMonths(BigInteger months)
        {
            BigInteger calendarYear = Year;
            BigInteger calendarMonth = Month + months;

            BigInteger newYear = calendarYear;

            // Borrows years for a month at or below zero. January plus -1 gives 0, so the year
            // drops by 12/12 = 1 and the month becomes 0 % 12 + 12 = 12. A result of -12 drops
            // 24/12 = 2 years and lands on December.
            if (calendarMonth <= BigInteger.Zero)
            {
                newYear -= (12 - calendarMonth)/12;
                calendarMonth = calendarMonth%12 + 12;

                // Year 0 does not exist, so crossing it from positive years costs one more year.
                // January of year 1 minus one month lands in December of year -1.
                if (calendarYear > 0 && newYear <= 0)
                {
                    newYear--;
                }
            }
            else if (calendarMonth > 12)
            {
                // Carries overflow into years. 13 gives +1 year and month 1, and 24 gives +1 year
                // and month 12.
                newYear += (int) ((calendarMonth - 1)/12);
                calendarMonth = (calendarMonth - 1)%12 + 1;

                // Likewise skips year 0 when moving up from negative years.
                if (calendarYear < 0 && newYear >= 0)
                {
                    newYear++;
                }
            }
            // Clamps the day to the target month's length, so January 31 plus one month becomes
            // the last day of February.
            var dt = new GDateTime(Offset, newYear, (int) calendarMonth, Math.Min(Day, GDateTime.DaysInMonth(newYear, (int) calendarMonth)), Hour, Minute, Second, Millisecond)
                {XsTypeWithOffset = XsTypeWithOffset};
            // Keeps the ticks below one millisecond, which the GDateTime built from whole fields
            // would lose. A negative remainder is wrapped into the range 0 to TicksPerMillisecond.
            BigDecimal tickCount = (_localTicks%TimeSpan.TicksPerMillisecond + _localTicks -
                                    BigDecimal.Truncate(_localTicks));
            if (tickCount < 0)
            {
                tickCount += TimeSpan.TicksPerMillisecond;
            }
            return new GDateTime(dt.Ticks + tickCount, dt.Offset);
        }


        public GDateTime AddYears(BigInteger years)
        {
            BigInteger calendarYear = Year;
            BigInteger newYear = calendarYear + years;

            // Skips year 0 in both directions. Year 1 plus -1 gives -1, and year -1 plus 1 gives
            // 1. Month and day are passed through unclamped.
            if (calendarYear > 0 && newYear <= 0)
            {
                newYear--;
            }
            else if (calendarYear < 0 && newYear >= 0)
            {
                newYear++;
            }
            var dt = new GDateTime(Offset, newYear, Month, Day, Hour, Minute, Second, Millisecond)
                {XsTypeWithOffset = XsTypeWithOffset};
            BigDecimal tickCount = (_localTicks%TimeSpan.TicksPerMillisecond + _localTicks -
                                    BigDecimal.Truncate(_localTicks));
            if (tickCount < 0)
            {
                tickCount += TimeSpan.TicksPerMillisecond;
            }
            return new GDateTime(dt.Ticks + tickCount, dt.Offset);
        }

        #endregion

        #region static

        /// <summary>
        /// Throws FormatException whenever TryParse returns false, including for null input.
        /// </summary>
        public static GDay Parse(string input)
        {
            GDay ret;
            if (TryParse(input, out ret))
            {
                return ret;
            }
            throw new FormatException();
        }

        

        public static GDay Parse(string input, bool fromXAttribute)
        {
            GDay ret;
            if (TryParse(input, out ret, fromXAttribute))
            {
                return ret;
            }
            throw new FormatException();
        }

        public static bool TryParse(string input, out GDay bigDateTimeOffset)
        {
            return TryParse(input, out bigDateTimeOffset, false);
        }

        public static bool TryParse(string input, out GDay bigDateTimeOffset, bool fromXAttribute)
        {
            // The out value is default(GDay) on every false return.
            bigDateTimeOffset = new GDay();
            if (input == null)
            {
                return false;
            }
            // The regex is shared with the other BigDateTimeOffset types. Only the groups used
            // below matter here.
            Match groups = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!groups.Success)
            {
                bigDateTimeOffset = new GDay();
                return false;
            }
            var tempOffset = new TimeSpan();
            bool xsTypeWithOffset;
            // Group 34 marks an offset in the text. If group 36 is absent, the offset stays zero
            // but is still treated as present.
            if (groups.Groups[34].Success)
            {
                if (groups.Groups[36].Success)
                {
                    // The sign comes from the hours. The minutes are subtracted for a negative
                    // hour value and added otherwise, so -05:30 gives -5.5 hours.
                    tempOffset = new TimeSpan(long.Parse(groups.Groups[37].Value)*TimeSpan.TicksPerHour);
                    if (tempOffset.Ticks < 0)
                        tempOffset -= new TimeSpan(long.Parse(groups.Groups[39].Value)*TimeSpan.TicksPerMinute);
                    else tempOffset += new TimeSpan(long.Parse(groups.Groups[39].Value)*TimeSpan.TicksPerMinute);
                }
                xsTypeWithOffset = true;
            }
            else
            {
                xsTypeWithOffset = false;
            }
            // Group 25 must match for a gDay. Input that matches the regex without it returns
            // false.
            if (groups.Groups[25].Success)
            {
                // With no offset in the text, this uses the local zone's offset, which
                // DateTimeOffset.Parse applies to a date-only string, taken at that early date.
                if (!xsTypeWithOffset)
                    tempOffset = DateTimeOffset.Parse("0001-01-03").Offset;
                // Goes through the checked constructor, so an offset beyond 15 hours or a day
                // outside 1 to 31 throws instead of returning false.
                bigDateTimeOffset = new GDay(tempOffset, int.Parse(groups.Groups[26].Value))
                    {XsTypeWithOffset = xsTypeWithOffset};
                return true;
            }
            return false;
        }

        #endregion

        #region ToStrings

        public override string ToString()
        {
            // Day 5 at +05:30 prints as "---05+05:30". Without the flag it prints as "---05".
            if (XsTypeWithOffset)
                return ToStringGDayOffset();
            return ToStringGDay();
        }

        public string ToStringOffset()
        {
            var builder = new StringBuilder(6);
            // Zero prints as "Z". Seconds within the offset are not written.
            if (_offset == 0)
                builder.Append('Z');
            else
            {
                long remainingOffsetTicks = _offset;
                if (remainingOffsetTicks < 0)
                {
                    builder.Append('-');
                    remainingOffsetTicks = -remainingOffsetTicks;
                }
                else builder.Append('+');
                // The hours come from the absolute offset, so -90 minutes prints as "-01:30".
                var temp = (int) (remainingOffsetTicks%TimeSpan.TicksPerDay/TimeSpan.TicksPerHour);
                if (temp < 10) builder.Append('0');
                builder.Append(temp).Append(':');
                temp = (int) (remainingOffsetTicks%TimeSpan.TicksPerHour/TimeSpan.TicksPerMinute);
                if (temp < 10) builder.Append('0');
                builder.Append(temp);
            }
            return builder.ToString();
        }

        public string ToStringTime()
        {
            var builder = new StringBuilder(22);
            int temp = Hour;
            if (temp < 10) builder.Append('0');
            builder.Append(temp).Append(':');
            temp = Minute;
            if (temp < 10) builder.Append('0');
            builder.Append(temp).Append(':');
            // Seconds are the ticks left over within the current minute, shifted up into the range
            // 0 to one minute when negative. They are printed in BigDecimal's text form.
            BigDecimal seconds = _localTicks - BigDecimal.Truncate(_localTicks/TimeSpan.TicksPerMinute)*TimeSpan.TicksPerMinute;
            if (seconds.Sign < 0) seconds += TimeSpan.TicksPerMinute;
            seconds /= TimeSpan.TicksPerSecond;
            if (seconds < 10) builder.Append('0');
            builder.Append(seconds);
            return builder.ToString();
        }

        public string ToStringTimeOffset()
        {
            return ToStringTime() + ToStringOffset();
        }

        public string ToStringGYear()
        {
            var builder = new StringBuilder(5);
            BigInteger temp = Year;
            if (temp < 0)
            {
                builder.Append('-');
                temp = -temp;
            }
            // Pads to four digits after the sign, so -5 prints as "-0005". Years above 9999 print
            // in full.
            if (temp < 1000)
                builder.Append('0');
            if (temp < 100)
                builder.Append('0');
            if (temp < 10)
                builder.Append('0');
            builder.Append(temp);
            return builder.ToString();
        }

        public string ToStringGYearOffset()
        {
            return ToStringGYear() + ToStringOffset();
        }

        /// <summary>
        /// Prints the "--MM" form. ToStringGDay prints "---DD", and the combined forms build on
        /// these pieces.
        /// </summary>
        public string ToStringGMonth()
        {
            int monthTemp = Month;
            if (monthTemp < 10)
            {
                return "--0" + monthTemp;
            }
            return "--" + monthTemp;
        }

        public string ToStringGMonthOffset()
        {
            return ToStringGMonth() + ToStringOffset();
        }

        public string ToStringGDay()
        {
            int dayTemp = Day;
            if (dayTemp < 10)
            {
                return "---0" + dayTemp;
            }
            return "---" + dayTemp;
        }

        public string ToStringGDayOffset()
        {
            return ToStringGDay() + ToStringOffset();
        }

        public string ToStringGYearMonth()
        {
            int monthTemp = Month;
            if (monthTemp < 10)
            {
                return ToStringGYear() + "-0" + monthTemp;
            }
            return ToStringGYear() + "-" + monthTemp;
        }

        public string ToStringGYearMonthOffset()
        {
            return ToStringGYearMonth() + ToStringOffset();
        }

        public string ToStringGMonthDay()
        {
            int dayTemp = Day;
            if (dayTemp < 10)
            {
                return ToStringGMonth() + "-0" + dayTemp;
            }
            return ToStringGMonth() + "-" + dayTemp;
        }

        public string ToStringGMonthDayOffset()
        {
            return ToStringGMonthDay() + ToStringOffset();
        }

        public string ToStringDate()
        {
            int dayTemp = Day;
            if (dayTemp < 10)
            {
                return ToStringGYearMonth() + "-0" + dayTemp;
            }
            return ToStringGYearMonth() + "-" + dayTemp;
        }

        public string ToStringDateOffset()
        {
            return ToStringDate() + ToStringOffset();
        }

        public string ToStringDateTime()
        {
            return ToStringDate() + "T" + ToStringTime();
        }

        public string ToStringDateTimeOffset()
        {
            return ToStringDateTime() + ToStringOffset();
        }

        #endregion

        #region compare

        public int CompareTo(GDay other)
        {
            // Compares UTC instants. Day 1 at +01:00 (-1 hour) sorts before day 1 at Z (0).
            return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);
        }

        public int CompareTo(object obj)
        {
            // Null sorts first, and any other non-GDay type throws.
            if (obj == null) return 1;
            if (obj is GDay) return CompareTo((GDay) obj);
            throw new ArgumentException("Object must be of type GDay");
        }

        public static int Compare(GDay first, GDay second)
        {
            return first.CompareTo(second);

        }

        /// <summary>
        /// Requires the same local ticks, the same offset and the same flag. Equal instants with
        /// different offsets are not EqualsExact.
        /// </summary>
        public bool EqualsExact(GDay other)
        {
            return other._localTicks.Equals(_localTicks) && other._offset.Equals(_offset) &&
                   other.XsTypeWithOffset.Equals(XsTypeWithOffset);
        }

        public bool Equals(GDay other)
        {
            // Uses == on UTC instants. Day 2 at +10:00 and day 1 at -14:00 are both 14 hours after
            // the start, so they are equal.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is GDay && Equals((GDay) obj);
        }

        public static bool Equals(GDay first, GDay second)
        {
            return first.Equals(second);
        }

        #endregion

        #region casting

        public static bool operator ==(GDay left, GDay right)
        {
            // Each comparison operator uses local ticks minus offset, consistent with CompareTo
            // and GetHashCode.
            return left._localTicks - left._offset == right._localTicks - right._offset;
        }

        public static bool operator !=(GDay left, GDay right)
        {
            return left._localTicks - left._offset != right._localTicks - right._offset;
        }

        public static bool operator >(GDay left, GDay right)
        {
            return left._localTicks - left._offset > right._localTicks - right._offset;
        }

        public static bool operator >=(GDay left, GDay right)
        {
            return left._localTicks - left._offset >= right._localTicks - right._offset;
        }

        public static bool operator <(GDay left, GDay right)
        {
            return left._localTicks - left._offset < right._localTicks - right._offset;
        }

        public static bool operator <=(GDay left, GDay right)
        {
            return left._localTicks - left._offset <= right._localTicks - right._offset;
        }

        public static implicit operator GDay(DateTime dateTime)
        {
            return new GDay(dateTime);
        }

        public static implicit operator GDay(DateTimeOffset dateTimeOffset)
        {
            return new GDay(dateTimeOffset);
        }

        public static explicit operator DateTime(GDay bigDateTimeOffset)
        {
            // Only checks that the value fits in a long. DateTime's own constructor rejects
            // negative ticks or values past its maximum. The offset is dropped.
            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }
            return new DateTime((long) bigDateTimeOffset._localTicks);
        }

        public static explicit operator DateTimeOffset(GDay bigDateTimeOffset)
        {
            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }
            // DateTimeOffset throws unless the offset is whole minutes and within 14 hours,
            // narrower than the 15 hours allowed here.
            // January 1 of year 1 at a positive offset lies before year 1 in UTC. Moving it 9600
            // years on keeps the day.
            long ticks = (long) bigDateTimeOffset._localTicks;
            if (0 <= ticks && ticks < bigDateTimeOffset._offset)
                ticks += 3029467392000000000L;
            return new DateTimeOffset(ticks, bigDateTimeOffset.Offset);
        }

        public static explicit operator GDay(XAttribute dateTimeOffset)
        {
            // A missing attribute casts to a null string, so this throws FormatException, while
            // the nullable cast returns null.
            return Parse((string) dateTimeOffset, true);
        }

        public static explicit operator GDay?(XAttribute dateTimeOffset)
        {
            if (dateTimeOffset == null)
                return null;
            return new GDay?(Parse((string) dateTimeOffset, true));
        }

        public static explicit operator BigDecimal(GDay bigDateTimeOffset)
        {
            // Converts the UTC instant, not the local ticks.
            return bigDateTimeOffset.UtcTicks;
        }

        public static explicit operator GDay(GDateTime g)
        {
            // Keeps only the day, the offset and the flag. Month and year are dropped, and the
            // offset is rechecked against 15 hours.
            return new GDay(g.Offset, g.Day) {XsTypeWithOffset = g.XsTypeWithOffset};
        }

        public static explicit operator GDay(GDate g)
        {
            return new GDay(g.Offset, g.Day) {XsTypeWithOffset = g.XsTypeWithOffset};
        }

        public static explicit operator GDay(GMonthDay g)
        {
            return new GDay(g.Offset, g.Day) {XsTypeWithOffset = g.XsTypeWithOffset};
        }

        public override int GetHashCode()
        {
            // Hashes the UTC instant, so values that are equal under == get the same hash.
            return (_localTicks - _offset).GetHashCode();
        }

        #endregion

        #region offset

        public GDateTime ToLocalTime()
        {
            // BigInteger % keeps the sign, so the result can still be negative.
            BigInteger reducedUtcTicks = (_localTicks - _offset)%3029467392000000000L;
            // Anything below one day, negatives included, moves up one cycle. This gives
            // DateTimeOffset a positive tick count with room for a zone shift of less than a day.
            if (reducedUtcTicks < TimeSpan.TicksPerDay)
                reducedUtcTicks += 3029467392000000000L;
            var localTime = new DateTimeOffset((long) reducedUtcTicks, TimeSpan.Zero).ToLocalTime();
            // Only the offset found on the reduced instant is used, and it is applied to the
            // unreduced UTC ticks.
            return new GDateTime(_localTicks - _offset + localTime.Offset.Ticks, localTime.Offset);
        }

        public GDateTime ToOffset(TimeSpan offset)
        {
            // Same instant shown at the given offset. This path does not check the 15-hour bound.
            return new GDateTime(_localTicks - _offset + offset.Ticks, offset);
        }

        public GDateTime ToUniversalTime()
        {
            return new GDateTime(_localTicks - _offset, new TimeSpan());
        }

        #endregion
    }
}
