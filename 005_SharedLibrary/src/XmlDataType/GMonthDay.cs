/*
 * Holds an XML Schema gMonthDay value: a BigInteger count of local ticks cut to a whole day, plus
 * a UTC offset in ticks limited to plus or minus 15 hours. XsTypeWithOffset decides whether text
 * output carries that offset. Values come in from DateTime, DateTimeOffset, the other G-types, or
 * text matched by the shared BigDateTimeOffset regex in TryParse, and go out through ToString and
 * the ToString* formatters built on Year, Month, Day and ToStringOffset. Calendar fields are read
 * by folding the tick count into one 9600-year cycle that fits System.DateTime and letting
 * DateTime do the calendar work. Equality, ordering and hashing use the UTC instant, while
 * EqualsExact compares the raw fields; adding spans and moving between zones return GDateTime,
 * because the result may have a time of day.
 */
using System;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
namespace SharedLibrary.XmlDataType
{

    [Serializable]
    public struct GMonthDay : IComparable, IComparable<GMonthDay>, IEquatable<GMonthDay>
    {
        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";
        /// <summary>
        /// 9600 years is 24 Gregorian 400-year cycles: 3,506,328 days times 864,000,000,000 ticks
        /// per day. The calendar repeats after each such cycle, and the span still fits inside
        /// DateTime's years 1 to 9999, so any tick count reduced by whole cycles can be handed to
        /// DateTime.
        /// </summary>
        private const long TicksPer9600Years = 3029467392000000000L;
        /// <summary>
        /// Wall-clock ticks counted from 0001-01-01 at this value's offset. The constructors cut
        /// them to a day boundary, and they may be negative or lie beyond DateTime's range.
        /// </summary>
        private BigInteger _localTicks;
        /// <summary>
        /// Ticks that local time is ahead of UTC; UtcTicks and every comparison subtract this from
        /// _localTicks.
        /// </summary>
        private readonly long _offset;
        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;

        /// <summary>
        /// Chooses between "--MM-DD" and "--MM-DD" plus offset in ToString. The non-copy
        /// constructors set it to true, and callers override it with object initializers, as
        /// TryParse does when the text has no zone part.
        /// </summary>
        public bool XsTypeWithOffset;

        public GMonthDay(DateTime dateTime)
        {
            DateTimeKind kind = dateTime.Kind;

            // A Utc kind gets offset zero; Local and Unspecified both take the machine zone's
            // offset for that date. Date then drops the time of day.
            if (kind == DateTimeKind.Utc)
            {
                _offset = 0L;
            }
            else
            {
                _offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            }

            _localTicks = dateTime.Date.Ticks;
            XsTypeWithOffset = true;
        }

        public GMonthDay(DateTime dateTime, TimeSpan offset)
        {
            // 540,000,000,000 ticks is 15 hours at 36,000,000,000 ticks per hour. The same bound
            // guards the other constructors that take an offset.
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            // Only the date part is kept. dateTime's Kind is not consulted, because the offset is
            // given explicitly.
            _localTicks = dateTime.Date.Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GMonthDay(DateTimeOffset dateTimeOffset)
        {
            // DateTimeOffset.Date is the local calendar date, so the stored day is the wall-clock
            // day paired with its own offset.
            _localTicks = dateTimeOffset.Date.Ticks;
            _offset = dateTimeOffset.Offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GMonthDay(GMonthDay date)
        {
            _localTicks = date._localTicks;
            _offset = date._offset;
            XsTypeWithOffset = date.XsTypeWithOffset;
        }

        public GMonthDay(BigInteger ticks, TimeSpan offset)
        {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            // Cuts the ticks to a whole day. BigInteger's remainder takes the dividend's sign, so
            // negative inputs move toward zero: -1 gives -1 % 864,000,000,000 = -1, and the result
            // is 0.
            _localTicks = ticks - ticks % 864000000000L;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GMonthDay(TimeSpan offset, int month, int day)
        {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            // Month and day must form a valid date in year 1, which is not a leap year. Otherwise
            // DateTime throws ArgumentOutOfRangeException; February 29 is rejected this way.
            _localTicks = (new DateTime(1, month, day)).Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public TimeSpan Offset
        {
            get { return new TimeSpan(_offset); }
        }

        public BigInteger Ticks
        {
            get { return _localTicks; }
        }
        public BigInteger UtcTicks
        {
            // Example: local ticks at January 2 with an offset of +2 hours give UTC ticks at 22:00
            // on January 1.
            get { return _localTicks - _offset; }
        }

        /// <summary>
        /// The value carries no time of day, so all time components are zero. ToStringTime and
        /// AddMonths/AddYears read them when they build GDateTime values.
        /// </summary>
        public int Decananosecond
        {
            get
            {
                return 0;
            }
        }
        public int Millisecond
        {
            get
            {
                return 0;
            }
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
                BigDecimal timeLeft = _localTicks;
                // Subtracting the truncated quotient times the cycle leaves a remainder with the
                // same sign as _localTicks and a magnitude below one cycle. That remainder fits
                // DateTime once its sign is handled.
                if (_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks)
                {
                    timeLeft -= BigDecimal.Truncate(timeLeft / TicksPer9600Years) * TicksPer9600Years;
                }
                // Negative ticks are mirrored inside their year. If T = -timeLeft falls o ticks
                // after January 1 of year y, the result is January 1 of y+1 minus o. Example:
                // -864,000,000,000 (one day back) gives T = January 2 of year 1, so 365 days + 0 -
                // 1 day = 364 days, which is December 31 and yields Day 31.
                if (_localTicks.Sign < 0)
                {
                    DateTime checkMaxDateTime;
                    int year;

                    checkMaxDateTime = new DateTime((long)-timeLeft);
                    year = checkMaxDateTime.Year;
                    checkMaxDateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    var checkMaxDateTimeTicks = checkMaxDateTime.Ticks;
                    checkMaxDateTime = new DateTime(year, 1, 1, 0, 0, 0);
                    checkMaxDateTime = new DateTime((long)(checkMaxDateTimeTicks + checkMaxDateTime.Ticks + timeLeft));
                    return checkMaxDateTime.Day;
                }
                else
                {
                    DateTime checkMaxDateTime;

                    checkMaxDateTime = new DateTime((long)timeLeft);
                    return checkMaxDateTime.Day;
                }
            }
        }
        public int Month
        {
            get
            {
                // Same cycle folding and negative mirroring as Day, read as the month; one day
                // before zero gives 12.
                BigDecimal timeLeft = _localTicks;
                if (_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks)
                {
                    timeLeft -= BigDecimal.Truncate(timeLeft / TicksPer9600Years) * TicksPer9600Years;
                }
                if (_localTicks.Sign < 0)
                {
                    DateTime checkMaxDateTime;
                    int year;

                    checkMaxDateTime = new DateTime((long)-timeLeft);
                    year = checkMaxDateTime.Year;
                    checkMaxDateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    var checkMaxDateTimeTicks = checkMaxDateTime.Ticks;
                    checkMaxDateTime = new DateTime(year, 1, 1, 0, 0, 0);
                    checkMaxDateTime = new DateTime((long)(checkMaxDateTimeTicks + checkMaxDateTime.Ticks + timeLeft));
                    return checkMaxDateTime.Month;
                }
                else
                {
                    DateTime checkMaxDateTime;

                    checkMaxDateTime = new DateTime((long)timeLeft);
                    return checkMaxDateTime.Month;
                }
            }
        }
        public BigInteger Year
        {
            get
            {
                // Tick zero is 0001-01-01, so it is year 1. There is no year 0: positive ticks
                // give years from 1 up, and negative ticks give negative years.
                if (_localTicks.Sign == 0)
                {
                    return BigInteger.One;
                }
                else
                {
                    var localTicksSign = _localTicks.Sign;
                    var timeLeft = BigDecimal.Abs(_localTicks);
                    var year = BigInteger.Zero;
                    // Each whole cycle removed from the absolute tick count adds 9600 years.
                    // Because timeLeft is non-negative here, only the upper test can hold.
                    while (timeLeft <= -TicksPer9600Years || TicksPer9600Years <= timeLeft)
                    {
                        timeLeft = BigDecimal.Truncate(timeLeft) - TicksPer9600Years;
                        year += 9600;
                    }
                    var dateTime = new DateTime((long)(timeLeft));
                    var dateYear = dateTime.Year;
                    year += dateYear;
                    // The sign is applied after the calendar year is found. Example: -1 day gives
                    // absolute 1 day, year 1, so the result is -1.
                    year *= localTicksSign;
                    if (localTicksSign < 0)
                    {
                        // For negative ticks, an absolute value landing exactly on January 1 is
                        // still counted in the year closer to zero. Example: -365 days has an
                        // absolute value equal to January 1 of year 2, which gives -2, and the
                        // increment makes it -1.
                        if (new DateTime(dateYear, 1, 1).Ticks == timeLeft)
                        {
                            year++;
                        }
                    }
                    return year;
                }
            }
        }
        public GTime TimeOfDay
        {
            // Midnight at this value's offset, since a month-day has no time part.
            get { return new GTime(BigDecimal.Zero, new TimeSpan(_offset)); }
        }
        public DayOfWeek DayOfWeek
        {
            get
            {
                var date = Date;
                var bigDecimalSign = date.Ticks.Sign;
                long timeLeft;
                // BigInteger % keeps the dividend's sign, so a negative date stays negative here;
                // the next branch lifts it by one cycle.
                if (date.Ticks <= -TicksPer9600Years || TicksPer9600Years <= date.Ticks)
                {
                    timeLeft = (long)(date.Ticks % TicksPer9600Years);
                }
                else
                {
                    timeLeft = (long)date.Ticks;
                }
                if (bigDecimalSign < 0)
                {
                    // Negative ticks run forward like positive ones, and the cycle is whole weeks,
                    // so shifting by one cycle gives a positive tick count with the same weekday.
                    return new DateTime(timeLeft + TicksPer9600Years).DayOfWeek;
                }
                else
                {
                    var checkMaxDateTime = new DateTime(timeLeft);
                    return checkMaxDateTime.DayOfWeek;
                }
            }
        }
        public int DayOfYear
        {
            get
            {
                BigDecimal timeLeft = _localTicks;
                if (_localTicks <= -TicksPer9600Years || TicksPer9600Years <= _localTicks)
                {
                    timeLeft -= BigDecimal.Truncate(timeLeft / TicksPer9600Years) * TicksPer9600Years;
                }
                if (_localTicks.Sign < 0)
                {
                    DateTime checkMaxDateTime;
                    int year;

                    checkMaxDateTime = new DateTime((long)-timeLeft);
                    year = checkMaxDateTime.Year;
                    checkMaxDateTime = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    var checkMaxDateTimeTicks = checkMaxDateTime.Ticks;
                    checkMaxDateTime = new DateTime(year, 1, 1, 0, 0, 0);
                    checkMaxDateTime = new DateTime((long)(checkMaxDateTimeTicks + checkMaxDateTime.Ticks + timeLeft));
                    return checkMaxDateTime.DayOfYear;
                }
                else
                {
                    DateTime checkMaxDateTime;

                    checkMaxDateTime = new DateTime((long)timeLeft);
                    return checkMaxDateTime.DayOfYear;
                }
            }
        }
        public GMonthDay Date
        {
            // A full copy, the flag included; the value is already a whole day.
            get { return new GMonthDay(this); }
        }

        public GDateTime LocalDateTime
        {
            // Uses the machine's offset at the current moment, not the offset that applies on this
            // date. The UTC instant is kept, and only the wall-clock ticks shift.
            get { TimeSpan localOffset = DateTimeOffset.Now.Offset; return new GDateTime(_localTicks - _offset + localOffset.Ticks, localOffset){ XsTypeWithOffset = true }; }
        }

        public GDateTime DateTime
        {
            // Local wall-clock ticks with offset zero and the flag off, so the offset is dropped
            // rather than applied.
            get { return new GDateTime(_localTicks, default(TimeSpan)){ XsTypeWithOffset = false }; }
        }
        public GDateTime UtcDateTime
        {
            // The UTC instant with offset zero, flagged to print its zone.
            get { return new GDateTime(_localTicks - _offset, default(TimeSpan)){ XsTypeWithOffset = true }; }
        }

        public static GMonthDay Now
        {
            // The constructor keeps only the date, so both Now and UtcNow lose the time of day;
            // they differ in which calendar day and offset are kept.
            get { return new GMonthDay(DateTimeOffset.Now); }
        }

        public static GMonthDay UtcNow
        {
            get { return new GMonthDay(DateTimeOffset.UtcNow); }
        }

        public static GDateTime operator +(GMonthDay dateTimeOffset, BigTimeSpan timeSpan)
        {
            // The result is a GDateTime, because the span can add a time of day. The span moves
            // the local ticks, and the offset and flag carry over.
            return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset){
              XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset
          };
        }

        public GDateTime Add(BigTimeSpan timeSpan)
        {
            return new GDateTime(_localTicks + timeSpan.Ticks, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }

        public static GDateTime operator -(GMonthDay dateTimeOffset, BigTimeSpan timeSpan)
        {
            return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset){ XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
        }

        public GDateTime Subtract(BigTimeSpan value)
        {
            return new GDateTime(_localTicks - value.Ticks, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }

        public static BigTimeSpan operator -(GMonthDay left, GMonthDay right)
        {
            // Difference of UTC instants, so values at different offsets compare as moments.
            // Example: the same local day at +1 hour minus at 0 gives -1 hour.
            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
        }

        public BigTimeSpan Subtract(GMonthDay value)
        {
            return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);
        }
        /// <summary>
        /// BigDecimal ticks allow fractions below one tick; the sum goes to GDateTime, which takes
        /// BigDecimal ticks.
        /// </summary>
        public GDateTime AddTicks(BigDecimal ticks)
        {
            return new GDateTime(_localTicks + ticks, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            // Each Add* variant scales its unit to ticks with the TimeSpan constants, for example
            // 1.5 seconds gives 15,000,000 ticks.
            return new GDateTime(_localTicks + milliseconds*TimeSpan.TicksPerMillisecond, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddSeconds(BigDecimal seconds)
        {
            return new GDateTime(_localTicks + seconds*TimeSpan.TicksPerSecond, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddMinutes(BigDecimal minutes)
        {
            return new GDateTime(_localTicks + minutes*TimeSpan.TicksPerMinute, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddHours(BigDecimal hours)
        {
            return new GDateTime(_localTicks + hours*TimeSpan.TicksPerHour, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddDays(BigDecimal days)
        {
            return new GDateTime(_localTicks + days*TimeSpan.TicksPerDay, Offset){ XsTypeWithOffset = XsTypeWithOffset };
        }
        public GDateTime AddMonths(BigInteger months)
        {
            var year = Year;
            // Despite its name, day holds the target month number before it is normalised to 1 to
            // 12.
            var day = Month + months;
            var localYear = year;
            if (day <= 0)
            {
                // Months at or below zero borrow whole years. Example: January plus -1 gives 0, so
                // the year drops by 0/12 + 1 = 1 and the month becomes 0 % 12 + 12 = 12. March
                // plus -15 gives -12, so the year drops by 2 and the month becomes 12.
                localYear -= -day / 12 + 1;
                day = day % 12 + 12;
                // Skips year 0: going from year 1 back one year lands on -1.
                if (year > 0 && localYear <= 0)
                {
                    localYear--;
                }
            }
            else if (day > 12)
            {
                // Example: November plus 3 gives 14, so the year rises by 13/12 = 1 and the month
                // becomes 13 % 12 + 1 = 2.
                localYear += (int)((day - 1) / 12);
                day = (day - 1) % 12 + 1;
                // Skips year 0 going forward: from -1, one year on is 1.
                if (year < 0 && localYear >= 0)
                {
                    localYear++;
                }
            }
            // The day is capped to the target month's length, so day 31 moved into a 30-day month
            // becomes 30.
            var dtHelp = new GDateTime(Offset, localYear, (int)day, Math.Min(Day, GDateTime.DaysInMonth(localYear, (int)day)), Hour, Minute, Second, Millisecond){ XsTypeWithOffset = XsTypeWithOffset };
            // The component-built GDateTime stops at whole milliseconds, so the ticks below one
            // millisecond (10,000 per millisecond) are added back, lifted into 0 to 9,999 when the
            // remainder is negative.
            var ticks = _localTicks % 10000 + _localTicks - BigDecimal.Truncate(_localTicks);
            if (ticks < 0)
            {
                ticks += 10000;
            }
            return new GDateTime(dtHelp.Ticks + ticks, dtHelp.Offset);
        }
        public GDateTime AddYears(BigInteger years)
        {
            var year = Year;
            var localYear = year + years;
            // Year 0 does not exist, so crossing it in either direction moves one year further.
            // Example: year 1 plus -1 gives 0, which becomes -1.
            if (year > 0 && localYear <= 0)
            {
                localYear--;
            }
            else if (year < 0 && localYear >= 0)
            {
                localYear++;
            }
            var dtHelp = new GDateTime(Offset, localYear, Month, Day, Hour, Minute, Second, Millisecond){ XsTypeWithOffset = XsTypeWithOffset };
            // Restores the sub-millisecond ticks as in AddMonths.
            var ticks = _localTicks % 10000 + _localTicks - BigDecimal.Truncate(_localTicks);
            if (ticks < 0)
            {
                ticks += 10000;
            }
            return new GDateTime(dtHelp.Ticks + ticks, dtHelp.Offset);
        }
        public static GMonthDay Parse(string input)
        {
            GMonthDay parsedXmlDate;
            if (TryParse(input, out parsedXmlDate))
            {
                return parsedXmlDate;
            }
            // Any text TryParse rejects, null included, ends up as FormatException.
            throw new FormatException();
        }
        public static GMonthDay Parse(string input, bool fromXAttribute)
        {
            GMonthDay parsedXmlDate;
            if (TryParse(input, out parsedXmlDate, fromXAttribute))
            {
                return parsedXmlDate;
            }
            throw new FormatException();
        }

        public static bool TryParse(string input, out GMonthDay bigDateTimeOffset)
        {
            return TryParse(input, out bigDateTimeOffset, false);
        }
        public static bool TryParse(string input, out GMonthDay bigDateTimeOffset, bool fromXAttribute)
        {
            bigDateTimeOffset = default(GMonthDay);
            // Null input is a plain false, not an exception.
            if (input == null)
            {
                return false;
            }
            bool hasTime;
            // The regex is shared with BigDateTimeOffset and covers many lexical forms. The group
            // numbers below select its zone part (34 to 39) and month-day part (31 to 33).
            var match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!match.Success)
            {
                bigDateTimeOffset = default(GMonthDay);
                return false;
            }

            TimeSpan offset;
            offset = default(TimeSpan);
            // Group 34 marks a zone part. If group 36 does not match, the offset stays zero; when
            // group 34 is absent, hasTime records that the text had no zone.
            if (match.Groups[34].Success)
            {
                if (match.Groups[36].Success)
                {
                    offset = new TimeSpan(long.Parse(match.Groups[37].Value) * TimeSpan.TicksPerHour);
                    // The minutes take the hours' sign, so hours -5 with minutes 30 give -5:30,
                    // not -4:30.
                    if (offset.Ticks < 0)
                    {
                        offset -= new TimeSpan(long.Parse(match.Groups[39].Value) * TimeSpan.TicksPerMinute);
                    }
                    else
                    {
                        offset += new TimeSpan(long.Parse(match.Groups[39].Value) * TimeSpan.TicksPerMinute);
                    }
                }
                hasTime = true;
            }
            else
            {
                hasTime = false;
            }
            // A match of another lexical form, without the month-day groups, ends in false.
            if (match.Groups[31].Success)
            {
                if (!hasTime)
                {
                    // With no zone in the text, the offset becomes the machine zone's offset for a
                    // fixed early date, as DateTimeOffset.Parse applies local time to a string
                    // without an offset. The flag stays false, so ToString does not print it.
                    offset = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                // The constructor's own checks still apply: an offset beyond 15 hours, or a month
                // and day not valid in year 1, throw ArgumentOutOfRangeException.
                bigDateTimeOffset = new GMonthDay(offset, int.Parse(match.Groups[32].Value), int.Parse(match.Groups[33].Value)){ XsTypeWithOffset = hasTime };
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Example: July 3 at +01:00 prints "--07-03+01:00" with the flag set, and "--07-03"
            // without it.
            if (XsTypeWithOffset)
            {
                return ToStringGMonthDayOffset();
            }
            return ToStringGMonthDay();
        }

        public string ToStringOffset()
        {
            var sb = new StringBuilder(6);
            // A zero offset is written as Z; otherwise the format is sign, hh, colon, mm. Example:
            // -198,000,000,000 ticks gives "-05:30".
            if (_offset == 0L)
            {
                sb.Append('Z');
            }
            else
            {
                var timeLeft = _offset;
                if (timeLeft < 0)
                {
                    sb.Append('-');
                    timeLeft = -timeLeft;
                }
                else
                {
                    sb.Append('+');
                }
                // The hours come from the absolute value, because the sign has already been
                // written.
                var hour = (int)(timeLeft % TimeSpan.TicksPerDay / TimeSpan.TicksPerHour);
                if (hour < 10)
                {
                    sb.Append('0');
                }
                sb.Append(hour);
                sb.Append(':');
                var minute = (int)(timeLeft % TimeSpan.TicksPerHour / TimeSpan.TicksPerMinute);
                if (minute < 10)
                {
                    sb.Append('0');
                }
                sb.Append(minute);
            }
            return sb.ToString();
        }
        public string ToStringTime()
        {
            var sb = new StringBuilder(22);
            // Hour and Minute are always zero here, so the text starts with "00:00:".
            var hour = Hour;
            if (hour < 10)
            {
                sb.Append('0');
            }
            sb.Append(hour);
            sb.Append(':');
            var minute = Minute;
            if (minute < 10)
            {
                sb.Append('0');
            }
            sb.Append(minute);
            sb.Append(':');
            // The ticks within the current minute, lifted to be non-negative for negative values
            // and then turned into BigDecimal seconds. They are appended as BigDecimal formats
            // them, after a leading zero below 10.
            BigDecimal seconds = _localTicks - BigDecimal.Truncate(_localTicks / TimeSpan.TicksPerMinute) * TimeSpan.TicksPerMinute;
            if (seconds.Sign < 0)
            {
                seconds += TimeSpan.TicksPerMinute;
            }
            seconds /= TimeSpan.TicksPerSecond;
            if (seconds < 10)
            {
                sb.Append('0');
            }
            sb.Append(seconds);

            return sb.ToString();
        }
        public string ToStringTimeOffset()
        {
            return ToStringTime() + ToStringOffset();
        }
        public string ToStringGYear()
        {
            var sb = new StringBuilder(5);
            var year = Year;
            // The sign is written first, then the magnitude is padded to four digits: year 5 gives
            // "0005", and -12 gives "-0012".
            if (year < 0)
            {
                sb.Append('-');
                year = -year;
            }
            if (year < 1000)
            {
                sb.Append('0');
            }
            if (year < 100)
            {
                sb.Append('0');
            }
            if (year < 10)
            {
                sb.Append('0');
            }
            sb.Append(year);
            return sb.ToString();
        }
        public string ToStringGYearOffset()
        {
            return ToStringGYear() + ToStringOffset();
        }
        public string ToStringGMonth()
        {
            var month = Month;
            // gMonth form "--MM"; ToStringGMonthDay adds "-DD" to it.
            if (month < 10)
            {
                return string.Format("--0{0}", month);
            }
            return string.Format("--{0}", month);
        }
        public string ToStringGMonthOffset()
        {
            return ToStringGMonth() + ToStringOffset();
        }
        public string ToStringGDay()
        {
            var day = Day;
            // gDay form "---DD", three dashes before a two-digit day.
            if (day < 10)
            {
                return string.Format("---0{0}", day);
            }
            return string.Format("---{0}", day);
        }
        public string ToStringGDayOffset()
        {
            return ToStringGDay() + ToStringOffset();
        }
        public string ToStringGYearMonth()
        {
            var month = Month;
            // Year as padded by ToStringGYear, then "-MM"; ToStringDate adds "-DD" to that.
            if (month < 10)
            {
                return string.Format("{0}-0{1}", ToStringGYear(), month);
            }
            return string.Format("{0}-{1}", ToStringGYear(), month);
        }
        public string ToStringGYearMonthOffset()
        {
            return ToStringGYearMonth() + ToStringOffset();
        }
        public string ToStringGMonthDay()
        {
            var day = Day;
            // Example: month 7 and day 3 give "--07-03".
            if (day < 10)
            {
                return string.Format("{0}-0{1}", ToStringGMonth(), day);
            }
            return string.Format("{0}-{1}", ToStringGMonth(), day);
        }
        public string ToStringGMonthDayOffset()
        {
            return ToStringGMonthDay() + ToStringOffset();
        }
        public string ToStringDate()
        {
            var day = Day;
            if (day < 10)
            {
                return string.Format("{0}-0{1}", ToStringGYearMonth(), day);
            }
            return string.Format("{0}-{1}", ToStringGYearMonth(), day);
        }
        public string ToStringDateOffset()
        {
            return ToStringDate() + ToStringOffset();
        }
        public string ToStringDateTime()
        {
            // The date and time are joined by T, and the time part comes from ToStringTime.
            return string.Format("{0}T{1}", ToStringDate(), ToStringTime());
        }
        public string ToStringDateTimeOffset()
        {
            return ToStringDateTime() + ToStringOffset();
        }

        public int CompareTo(GMonthDay other)
        {
            // Ordering uses the UTC instant, so the same local day at a larger positive offset
            // sorts earlier.
            return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // Null sorts before every value; any other non-GMonthDay object throws
                // ArgumentException.
                return 1;
            }
            if (obj is GMonthDay)
            {
                return CompareTo((GMonthDay)obj);
            }
            throw new ArgumentException("Object must be of type GMonthDay");
        }

        public static int Compare(GMonthDay first, GMonthDay second)
        {
            return first.CompareTo(second);
        }

        public bool EqualsExact(GMonthDay other)
        {
            // Stricter than ==: local ticks, offset and flag must all match, so the same instant
            // at two offsets is not exactly equal.
            return other._localTicks.Equals(_localTicks) && other._offset.Equals(_offset) && other.XsTypeWithOffset.Equals(XsTypeWithOffset);
        }

        public bool Equals(GMonthDay other)
        {
            // Equality is by instant only, and the flag is ignored. Example: January 2 at +12:00
            // and January 1 at -12:00 are both January 1 12:00 UTC, so they are equal.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is GMonthDay && Equals((GMonthDay) obj);
        }

        public static bool Equals(GMonthDay first, GMonthDay second)
        {
            return first.Equals(second);
        }

        public static bool operator ==(GMonthDay left, GMonthDay right)
        {
            // Each comparison operator reduces both sides to UTC ticks, which matches CompareTo
            // and GetHashCode.
            return left._localTicks - left._offset == right._localTicks - right._offset;
        }

        public static bool operator !=(GMonthDay left, GMonthDay right)
        {
            return left._localTicks - left._offset != right._localTicks - right._offset;
        }

        public static bool operator >(GMonthDay left, GMonthDay right)
        {
            return left._localTicks - left._offset > right._localTicks - right._offset;
        }

        public static bool operator >=(GMonthDay left, GMonthDay right)
        {
            return left._localTicks - left._offset >= right._localTicks - right._offset;
        }

        public static bool operator <(GMonthDay left, GMonthDay right)
        {
            return left._localTicks - left._offset < right._localTicks - right._offset;
        }

        public static bool operator <=(GMonthDay left, GMonthDay right)
        {
            return left._localTicks - left._offset <= right._localTicks - right._offset;
        }

        /// <summary>
        /// Goes through the DateTime constructor, so a non-UTC DateTime picks up the machine zone's
        /// offset.
        /// </summary>
        public static implicit operator GMonthDay(DateTime dateTime)
        {
            return new GMonthDay(dateTime);
        }

        public static implicit operator GMonthDay(DateTimeOffset dateTimeOffset)
        {
            return new GMonthDay(dateTimeOffset);
        }

        public static explicit operator DateTime(GMonthDay bigDateTimeOffset)
        {
            // The range test guards the narrowing cast. The result has the local date with
            // Unspecified kind, and the offset is dropped.
            if (bigDateTimeOffset._localTicks < long.MinValue ||
                long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new DateTime((long)(bigDateTimeOffset._localTicks));
        }

        public static explicit operator DateTimeOffset(GMonthDay bigDateTimeOffset)
        {
            if (bigDateTimeOffset._localTicks < long.MinValue ||
                long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }

            // January 1 of year 1 at a positive offset lies before year 1 in UTC. Moving it 9600
            // years on keeps month and day.
            long ticks = (long)(bigDateTimeOffset._localTicks);
            if (0 <= ticks && ticks < bigDateTimeOffset._offset)
            {
                ticks += TicksPer9600Years;
            }
            return new DateTimeOffset(ticks, bigDateTimeOffset.Offset);
        }
        public static explicit operator GMonthDay(XAttribute dateTimeOffset)
        {
            // A null attribute casts to a null string, which Parse rejects with FormatException.
            // Use the nullable overload to get null instead.
            return Parse((string)dateTimeOffset, true);
        }

        public static explicit operator GMonthDay?(XAttribute dateTimeOffset)
        {
            if (dateTimeOffset == null)
            {
                return null;
            }
            return Parse((string)dateTimeOffset, true);
        }
        public static explicit operator BigDecimal(GMonthDay bigDateTimeOffset)
        {
            // Converts to the UTC instant in ticks, not the local ticks.
            return bigDateTimeOffset.UtcTicks;
        }


        #region Converter
        public static explicit operator GMonthDay(GDateTime g)
        {
            // Keeps month, day, offset and flag. The year and any time of day are dropped, and the
            // date is rebuilt in year 1.
            return new GMonthDay(g.Offset, g.Month, g.Day){ XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static explicit operator GMonthDay(GDate g)
        {
            return new GMonthDay(g.Offset, g.Month, g.Day){ XsTypeWithOffset = g.XsTypeWithOffset };
        }
        public static implicit operator GMonthDay(GMonth g)
        {
            // Passes the source ticks through the tick constructor, which cuts them to a day
            // boundary; the source's year is kept, unlike the GDateTime and GDate converters.
            return new GMonthDay(g.Ticks,g.Offset){ XsTypeWithOffset = g.XsTypeWithOffset};
        }
        public static implicit operator GMonthDay(GDay g)
        {
            return new GMonthDay(g.Ticks, g.Offset) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        #endregion
        #region Time Zone bullshit
        public override int GetHashCode()
        {
            // Hashes the UTC instant, so values equal under == hash alike even when their offsets
            // differ.
            return (_localTicks - _offset).GetHashCode();
        }
        public GDateTime ToLocalTime()
        {
            // The UTC ticks are folded into one non-negative cycle only to ask the machine zone
            // which offset applies. That offset is then applied to the full, unfolded UTC ticks.
            var utcTicks = (_localTicks - _offset) % TicksPer9600Years;
            if (utcTicks.Sign < 0)
            {
                utcTicks += TicksPer9600Years;
            }
            var dtOffset = new DateTimeOffset((long)utcTicks, TimeSpan.Zero);
            dtOffset = dtOffset.ToLocalTime();
            return new GDateTime(_localTicks - _offset + dtOffset.Offset.Ticks, dtOffset.Offset);
        }
        public GDateTime ToOffset(TimeSpan offset)
        {
            // Same instant, re-expressed at the given offset. This method does not check the
            // offset against 15 hours.
            return new GDateTime(_localTicks - _offset + offset.Ticks, offset);
        }
        public GDateTime ToUniversalTime()
        {
            // Same instant at offset zero. The flag is left for GDateTime to default.
            return new GDateTime(_localTicks - _offset, default(TimeSpan));
        }
        #endregion
    }
}
