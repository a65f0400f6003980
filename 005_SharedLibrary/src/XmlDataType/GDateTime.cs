/*
 * Holds a date-time whose year can be any size or sign and whose time can carry fractions of a
 * 100-nanosecond tick, stored as local clock ticks in a BigDecimal plus a UTC offset in ticks.
 * Constructors and TryParse turn calendar fields into ticks by folding years past ±9600 into whole
 * 9600-year blocks and handing the rest to System.DateTime; years before 1 are laid out below tick
 * 0 so that their days still run forward. The calendar properties undo that layout. Arithmetic
 * moves the local ticks and keeps the offset, while comparison, equality and hashing use UTC ticks
 * (local minus offset), so values with different offsets can be equal. The ToString family builds
 * XML Schema-style lexical forms from those properties, with XsTypeWithOffset choosing whether the
 * zone is written.
 */
using System;
using System.Numerics;
using System.Text;
using System.Xml.Linq;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// A value type, so copies are independent; default(GDateTime) has zero ticks and zero offset,
    /// which decodes as year 1, 1 January, midnight, with XsTypeWithOffset false.
    /// </summary>
    [Serializable]
    public struct GDateTime : IComparable, IComparable<GDateTime>, IEquatable<GDateTime>
    {
        // Constructors

        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";

        /// <summary>
        /// Local clock time in ticks from 0001-01-01T00:00 at the stored offset. BigDecimal lets it
        /// go past DateTime's range, below zero for years before 1, and into fractions of a tick.
        /// It is not readonly because AddMonths and AddYears add the sub-millisecond part to it
        /// after construction.
        /// </summary>
        private BigDecimal _localTicks;
        /// <summary>
        /// UTC offset in ticks; local ticks minus this value give UTC ticks. The constructors that
        /// take a TimeSpan offset keep it within ±15 hours, which is ±540,000,000,000 ticks.
        /// </summary>
        private readonly long
            _offset;

        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Datetime;

        /// <summary>
        /// Decides whether ToString writes the offset. Parsing text without an offset sets it
        /// false, while the constructors set it true. It counts in EqualsExact but not in ==,
        /// CompareTo or GetHashCode.
        /// </summary>
        public bool XsTypeWithOffset;

        /// <summary>
        /// Takes the DateTime's ticks as local ticks. Only the Utc kind gets offset zero; Local and
        /// Unspecified both get the machine's zone offset at that date through
        /// TimeZone.CurrentTimeZone, so daylight saving at that date is reflected. No ±15 hour
        /// check is made here.
        /// </summary>
        public GDateTime(DateTime dateTime)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            DateTimeKind dateTimeKind;
            dateTimeKind = dateTime.Kind;
            if (dateTimeKind == DateTimeKind.Utc)
            {
                _offset = 0;
            }
            else
            {
                _offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            }

            _localTicks = dateTime.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Uses the DateTime's ticks as local clock time at the given offset and ignores its Kind.
        /// Offsets of exactly ±15 hours pass the check; anything beyond throws.
        /// </summary>
        public GDateTime(DateTime dateTime, TimeSpan offset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            _localTicks = dateTime.Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Copies the local clock ticks and the offset, so both the wall time and the instant are
        /// kept.
        /// </summary>
        public GDateTime(DateTimeOffset dateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            _localTicks = dateTimeOffset.Ticks;
            _offset = dateTimeOffset.Offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Copies all three fields, XsTypeWithOffset included, so the result is EqualsExact to the
        /// source.
        /// </summary>
        public GDateTime(GDateTime bigDateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            _localTicks = bigDateTimeOffset._localTicks;
            _offset = bigDateTimeOffset._offset;
            XsTypeWithOffset = bigDateTimeOffset.XsTypeWithOffset;

            #endregion
        }

        /// <summary>
        /// Takes raw local ticks, which may be negative, fractional or beyond DateTime's range,
        /// with no calendar check; only the offset is checked. Most derived values and the
        /// arithmetic methods build through here, which is why they end with XsTypeWithOffset true
        /// unless an initializer resets it.
        /// </summary>
        public GDateTime(BigDecimal ticks, TimeSpan offset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            _localTicks = ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Builds local ticks for midnight of a calendar date. Year 0 reaches DateTime as year 0,
        /// which DateTime rejects with ArgumentOutOfRangeException, as it does for a bad month or
        /// day.
        /// </summary>
        public GDateTime(TimeSpan offset, BigInteger year, int month, int day)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            int yearSign = year.Sign;
            BigInteger wrapTicks = 0;
            // 9600 years is 24 Gregorian 400-year cycles (3,506,328 days) and fits within
            // DateTime's years 1 to 9999, so the calendar repeats and each block adds a fixed
            // 3,029,467,392,000,000,000 ticks. The sign is removed before DivRem, which truncates
            // toward zero, and put back after, leaving a year in 1..9600 or -9600..-1. Example:
            // 9601 gives quotient 1, remainder 0, so year 1 plus one block; 19200 gives year 9600
            // plus one block; -9601 gives year -1 minus one block.
            if (year <= -9600 - 1 || 9600 + 1 <= year)
            {
                wrapTicks = BigInteger.DivRem((year - yearSign), 9600, out year) * 3029467392000000000L;
                year += yearSign;
            }

            // Year -n mirrors year n: it uses year n's calendar, leap day included, and sits just
            // below zero where year n sits above it, while its days still run forward. With e the
            // ticks of 1 January of year n+1 and s those of year n, the result is (ticks into year
            // n) minus e. Example: -1-12-31 is 364 days minus 365 days, -864,000,000,000 ticks,
            // and -1-01-01 is -365 days; year -2 then fills -730 up to -365 days.
            if (yearSign < 0)
            {
                DateTime tempDateTime = new DateTime(-((int)year), month, day);
                long yearTicks = tempDateTime.Ticks;
                int yearBase = tempDateTime.Year;
                _localTicks = yearTicks - (new DateTime(1 + yearBase, 1, 1).Ticks) - (new DateTime(yearBase, 1, 1).Ticks);
            }
            else
            {
                _localTicks = new DateTime((int)year, month, day).Ticks;
            }

            // The block ticks are added after the position inside the block is found; for negative
            // years the block count is negative, so the value moves further below zero.
            _localTicks += wrapTicks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Same folding and negative-year layout as the date-only constructor; DateTime checks
        /// hour, minute and second against its own ranges.
        /// </summary>
        public GDateTime(TimeSpan offset, BigInteger year, int month, int day, int hour, int minute, int second)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            int yearSign = year.Sign;
            BigInteger wrapTicks = 0;
            if (year <= -9600 - 1 || 9600 + 1 <= year)
            {
                wrapTicks = BigInteger.DivRem((year - yearSign), 9600, out year) * 3029467392000000000L;
                year += yearSign;
            }

            if (yearSign < 0)
            {
                DateTime tempDateTime = new DateTime(-((int)year), month, day, hour, minute, second);
                long yearTicks = tempDateTime.Ticks;
                int yearBase = tempDateTime.Year;
                _localTicks = yearTicks - (new DateTime(1 + yearBase, 1, 1).Ticks) - (new DateTime(yearBase, 1, 1).Ticks);
            }
            else
            {
                _localTicks = new DateTime((int)year, month, day, hour, minute, second).Ticks;
            }

            _localTicks += wrapTicks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Same as above with milliseconds passed on to DateTime.
        /// </summary>
        public GDateTime(TimeSpan offset, BigInteger year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }

            int yearSign = year.Sign;
            BigInteger wrapTicks = 0;
            if (year <= -9600 - 1 || 9600 + 1 <= year)
            {
                wrapTicks = BigInteger.DivRem((year - yearSign), 9600, out year) * 3029467392000000000L;
                year += yearSign;
            }

            if (yearSign < 0)
            {
                DateTime tempDateTime = new DateTime(-((int)year), month, day, hour, minute, second, millisecond);
                long yearTicks = tempDateTime.Ticks;
                int yearBase = tempDateTime.Year;
                _localTicks = yearTicks - (new DateTime(1 + yearBase, 1, 1).Ticks) - (new DateTime(yearBase, 1, 1).Ticks);
            }
            else
            {
                _localTicks = new DateTime((int)year, month, day, hour, minute, second, millisecond).Ticks;
            }

            _localTicks += wrapTicks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        /// <summary>
        /// Like the millisecond constructor, plus a final part below one millisecond given in
        /// ticks, from 0 up to but not including 10000, which may be fractional. TryParse uses it
        /// to keep every digit of the seconds field.
        /// </summary>
        public GDateTime(TimeSpan offset, BigInteger year, int month, int day, int hour, int minute, int second, int millisecond, BigDecimal decananosecond)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (offset.Ticks < (-15 * 60 * 60 * 10000000L) || (15 * 60 * 60 * 10000000L) < offset.Ticks)
            {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            // Example: 4567.8 is accepted, while 10000 would be a whole millisecond and is
            // rejected.
            if (decananosecond < 0 || 10000 <= decananosecond)
            {
                throw new ArgumentOutOfRangeException(nameof(decananosecond), ArgumentExceptionOffsetOutOffRange);
            }

            int yearSign = year.Sign;
            // The sub-millisecond ticks start the sum that the block ticks join, so both are added
            // to the computed position in one step at the end.
            BigDecimal wrapTicks = decananosecond;
            if (year <= -9600 - 1 || 9600 + 1 <= year)
            {
                wrapTicks += BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
                year += yearSign;
            }

            if (yearSign < 0)
            {
                DateTime tempDateTime = new DateTime(-((int)year), month, day, hour, minute, second, millisecond);
                long yearTicks = tempDateTime.Ticks;
                int yearBase = tempDateTime.Year;
                _localTicks = yearTicks - (new DateTime(1 + yearBase, 1, 1).Ticks) - (new DateTime(yearBase, 1, 1).Ticks);
            }
            else
            {
                _localTicks = new DateTime((int)year, month, day, hour, minute, second, millisecond).Ticks;
            }

            _localTicks += wrapTicks + (millisecond - BigDecimal.Truncate(millisecond)) * 10000;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;

            #endregion
        }

        // Properties

        public TimeSpan Offset
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return new TimeSpan(_offset);

                #endregion
            }
        }

        public BigDecimal Ticks
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return _localTicks;

                #endregion
            }
        }

        /// <summary>
        /// Local minus offset, so 12:00 at +09:00 and 03:00 at +00:00 give the same UTC ticks;
        /// comparison, equality and hashing use this same difference.
        /// </summary>
        public BigDecimal UtcTicks
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return _localTicks - _offset;

                #endregion
            }
        }

        /// <summary>
        /// Returns the ticks below one whole millisecond, fraction included, in 0 up to 10000.
        /// Dividing by 10000 and keeping the fraction gives the position inside the millisecond;
        /// for negative ticks that fraction is negative, so 10000 is added to count forward from
        /// the millisecond's start. Example: 12345.5 gives 2345.5, and -12345.5 gives -2345.5 and
        /// then 7654.5.
        /// </summary>
        public BigDecimal Decananosecond
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal result = _localTicks / 10000;
                result = (result - BigDecimal.Truncate(result)) * 10000;
                if (result.Sign < 0)
                {
                    result += 10000;
                }
                return result;

                #endregion
            }
        }

        /// <summary>
        /// Takes the ticks within the current second, adding one second when the truncated
        /// remainder is negative so that negative ticks count forward, then keeps whole
        /// milliseconds. Example: 12,345,678 ticks leave 2,345,678, which is 234.5678 milliseconds,
        /// so 234.
        /// </summary>
        public int Millisecond
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal result = _localTicks - BigDecimal.Truncate(_localTicks / 10000000) * 10000000;
                if (result.Sign < 0)
                {
                    result += 10000000;
                }
                result /= 10000;

                return (int)BigDecimal.Truncate(result);

                #endregion
            }
        }

        /// <summary>
        /// Same floored remainder, by the minute. Example: 755,000,000 ticks leave 155,000,000
        /// within the minute, which is 15.5 seconds, so 15.
        /// </summary>
        public int Second
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal result = _localTicks - BigDecimal.Truncate(_localTicks / ((long)10000000 * 60)) * ((long)10000000 * 60);
                if (result.Sign < 0)
                {
                    result += (long)10000000 * 60;
                }
                result /= 10000000;

                return (int)BigDecimal.Truncate(result);

                #endregion
            }
        }

        /// <summary>
        /// Same floored remainder by the hour, divided into minutes.
        /// </summary>
        public int Minute
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal result = _localTicks - BigDecimal.Truncate(_localTicks / ((long)10000000 * 60 * 60)) * ((long)10000000 * 60 * 60);
                if (result.Sign < 0)
                {
                    result += (long)10000000 * 60 * 60;
                }
                result /= (long)10000000 * 60;

                return (int)BigDecimal.Truncate(result);

                #endregion
            }
        }

        /// <summary>
        /// Same floored remainder by the day, divided into hours. Example: -36,000,000,000 ticks,
        /// one hour before year 1, plus one day reads as hour 23.
        /// </summary>
        public int Hour
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal result = _localTicks - BigDecimal.Truncate(_localTicks / ((long)10000000 * 60 * 60 * 24)) * ((long)10000000 * 60 * 60 * 24);
                if (result.Sign < 0)
                {
                    result += (long)10000000 * 60 * 60 * 24;
                }
                result /= (long)10000000 * 60 * 60;

                return (int)BigDecimal.Truncate(result);

                #endregion
            }
        }

        /// <summary>
        /// Folds by whole 9600-year blocks, which keeps the calendar position, then reads the day
        /// from DateTime. For negative ticks it undoes the constructors' mirror layout: the year of
        /// the magnitude gives n, and adding the ticks of 1 January of years n and n+1 moves the
        /// value into year n at the same month and day. Example: -1 day has its magnitude in year
        /// 1, and 365 days + 0 - 1 day = 364 days, 31 December. At an exact year start such as -365
        /// days the magnitude falls on 1 January of the next year, and the result still lands on 1
        /// January.
        /// </summary>
        public int Day
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal tempTicks = _localTicks;
                // Truncating the quotient keeps the sign, so folded negative ticks stay between
                // minus one block and zero.
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    tempTicks -= BigDecimal.Truncate(tempTicks / 3029467392000000000L) * 3029467392000000000L;
                }

                int yearBase;
                DateTime tempDateTime;
                if (_localTicks.Sign < 0)
                {
                    tempDateTime = new DateTime((long)(-tempTicks));
                    yearBase = tempDateTime.Year;
                    tempDateTime = new DateTime(1 + yearBase, 1, 1, 0, 0, 0);
                    long yearTicks = tempDateTime.Ticks;
                    tempDateTime = new DateTime(yearBase, 1, 1, 0, 0, 0);
                    tempDateTime = new DateTime((long)(yearTicks + tempDateTime.Ticks + tempTicks));
                    return tempDateTime.Day;
                }
                tempDateTime = new DateTime((long)tempTicks);
                return tempDateTime.Day;

                #endregion
            }
        }

        /// <summary>
        /// Same reduction as Day, returning the month.
        /// </summary>
        public int Month
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal tempTicks = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    tempTicks -= BigDecimal.Truncate(tempTicks / 3029467392000000000L) * 3029467392000000000L;
                }

                int yearBase;
                DateTime tempDateTime;
                if (_localTicks.Sign < 0)
                {
                    tempDateTime = new DateTime((long)(-tempTicks));
                    yearBase = tempDateTime.Year;
                    tempDateTime = new DateTime(1 + yearBase, 1, 1, 0, 0, 0);
                    long yearTicks = tempDateTime.Ticks;
                    tempDateTime = new DateTime(yearBase, 1, 1, 0, 0, 0);
                    tempDateTime = new DateTime((long)(yearTicks + tempDateTime.Ticks + tempTicks));
                    return tempDateTime.Month;
                }
                tempDateTime = new DateTime((long)tempTicks);
                return tempDateTime.Month;

                #endregion
            }
        }

        /// <summary>
        /// Zero ticks give 1. Otherwise it works on the magnitude: whole 9600-year blocks are
        /// stripped, DateTime gives the year of the rest, and the sign is put back. A value in year
        /// -n has its magnitude in year n, except at the exact start of year -n, where the
        /// magnitude is 1 January of year n+1; the equality test catches that and steps back toward
        /// zero. Example: -365 days has magnitude 1 January of year 2, so -2 becomes -1; -1 day
        /// gives year 1 and stays -1.
        /// </summary>
        public BigInteger Year
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                if (_localTicks.Sign == 0)
                {
                    return 1;
                }

                int resultSign = _localTicks.Sign;
                BigDecimal tempTicks = BigDecimal.Abs(_localTicks);
                BigInteger wrapYears = 0;
                // The magnitude is never negative, so only the upper bound can hold; each pass
                // drops any fractional tick along with one block.
                while (tempTicks <= -3029467392000000000L || 3029467392000000000L <= tempTicks)
                {
                    tempTicks = BigDecimal.Truncate(tempTicks) - 3029467392000000000L;
                    wrapYears += 9600;
                }

                int resultYears = (new DateTime((long)tempTicks)).Year;
                BigInteger result = (wrapYears + resultYears) * resultSign;
                if (resultSign < 0)
                {
                    if ((new DateTime(resultYears, 1, 1)).Ticks == tempTicks)
                    {
                        ++result;
                    }
                }
                return result;

                #endregion
            }
        }

        /// <summary>
        /// Returns the ticks since local midnight as a GTime with the same offset. Truncating
        /// division leaves a negative remainder for negative ticks, so one day is added unless the
        /// remainder is zero. Example: -36,000,000,000 ticks plus 864,000,000,000 gives 23:00.
        /// </summary>
        public GTime TimeOfDay
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                if (_localTicks.Sign < 0)
                {
                    if ((_localTicks - (BigDecimal.Truncate(_localTicks / 864000000000L) * 864000000000L)).Sign == 0)
                    {
                        return new GTime(_localTicks - (BigDecimal.Truncate(_localTicks / 864000000000L) * 864000000000L), new TimeSpan(_offset));
                    }
                    else
                    {
                        return new GTime(_localTicks - (BigDecimal.Truncate(_localTicks / 864000000000L) * 864000000000L) + 864000000000L, new TimeSpan(_offset));
                    }
                }
                return new GTime(_localTicks - (BigDecimal.Truncate(_localTicks / 864000000000L) * 864000000000L), new TimeSpan(_offset));

                #endregion
            }
        }

        /// <summary>
        /// Reads the weekday from the start of the local day. A 9600-year block is 500,904 whole
        /// weeks, and BigInteger's % keeps the dividend's sign, so negative dates stay negative
        /// until the branch below.
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigInteger dateTicks = Date.Ticks;
                int tempSign;
                long tempTicks;
                DateTime tempDateTime;

                tempSign = dateTicks.Sign;
                if (dateTicks <= -3029467392000000000L || 3029467392000000000L <= dateTicks)
                {
                    tempTicks = (long)(dateTicks % 3029467392000000000L);
                }
                else
                {
                    tempTicks = (long)dateTicks;
                }
                if (tempSign < 0)
                {
                    // Negative ticks run forward like positive ones, and the cycle is whole weeks,
                    // so shifting by one cycle gives a positive tick count with the same weekday.
                    return new DateTime(tempTicks + 3029467392000000000L).DayOfWeek;
                }
                else
                {
                    tempDateTime = new DateTime(tempTicks);
                    return tempDateTime.DayOfWeek;
                }

                #endregion
            }
        }

        /// <summary>
        /// Same reduction as Day, returning the day of the year.
        /// </summary>
        public int DayOfYear
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal tempTicks = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks)
                {
                    tempTicks -= BigDecimal.Truncate(tempTicks / 3029467392000000000L) * 3029467392000000000L;
                }

                int yearBase;
                DateTime tempDateTime;
                if (_localTicks.Sign < 0)
                {
                    tempDateTime = new DateTime((long)(-tempTicks));
                    yearBase = tempDateTime.Year;
                    tempDateTime = new DateTime(1 + yearBase, 1, 1, 0, 0, 0);
                    long yearTicks = tempDateTime.Ticks;
                    tempDateTime = new DateTime(yearBase, 1, 1, 0, 0, 0);
                    tempDateTime = new DateTime((long)(yearTicks + tempDateTime.Ticks + tempTicks));
                    return tempDateTime.DayOfYear;
                }
                tempDateTime = new DateTime((long)tempTicks);
                return tempDateTime.DayOfYear;

                #endregion
            }
        }

        /// <summary>
        /// Returns the start of the local day as a GDate with the same offset. The remainder of the
        /// whole ticks by one day rounds toward zero, which for positive ticks gives the midnight
        /// before the value.
        /// </summary>
        public GDate Date
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                BigDecimal tempTicks = _localTicks - ((BigInteger)_localTicks % 864000000000L);
                // For negative ticks that first step moves toward zero, so the code goes one more
                // day back, except when the magnitude, folded by 9600-year blocks, is exactly 1
                // January of its year. Example: -0.5 day first gives 0, and since 0.5 day is not a
                // year start, the result is -1 day.
                if (_localTicks.Sign < 0)
                {
                    BigDecimal positiveTempTicks = -_localTicks;
                    if (3029467392000000000L <= positiveTempTicks)
                    {
                        positiveTempTicks -= BigDecimal.Truncate(positiveTempTicks / 3029467392000000000L) * 3029467392000000000L;
                    }
                    int yearBase = (new DateTime((long)positiveTempTicks)).Year;
                    bool fromNewYears = (positiveTempTicks == (new DateTime(yearBase, 1, 1, 0, 0, 0)).Ticks);
                    if (!fromNewYears)
                    {
                        tempTicks -= 864000000000L;
                    }
                }
                // The second remainder and the truncation drop any fraction of a tick that the
                // first step left, so the GDate holds whole-day ticks.
                return new GDate(BigDecimal.Truncate(tempTicks - ((BigInteger)tempTicks % 864000000000L)), new TimeSpan(_offset));

                #endregion
            }
        }

        /// <summary>
        /// Converts to the machine's offset as of the current moment, DateTimeOffset.Now.Offset,
        /// not the offset in force at the stored date; ToLocalTime looks that one up instead. The
        /// instant is kept: UTC ticks plus the new offset.
        /// </summary>
        public GDateTime LocalDateTime
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                TimeSpan localOffset = DateTimeOffset.Now.Offset;
                return new GDateTime(_localTicks - _offset + localOffset.Ticks, localOffset)
                {
                    XsTypeWithOffset = true,
                };

                #endregion
            }
        }

        /// <summary>
        /// Keeps the wall-clock ticks with a zero offset and XsTypeWithOffset false, so ToString
        /// prints no zone. Because comparison uses local minus offset, the result is == to the
        /// source only when the source offset was zero.
        /// </summary>
        public GDateTime DateTime
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return new GDateTime(_localTicks, new TimeSpan())
                {
                    XsTypeWithOffset = false,
                };

                #endregion
            }
        }

        /// <summary>
        /// Moves to offset zero with the same instant; XsTypeWithOffset true makes the text end in
        /// Z.
        /// </summary>
        public GDateTime UtcDateTime
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return new GDateTime(_localTicks - _offset, new TimeSpan())
                {
                    XsTypeWithOffset = true,
                };

                #endregion
            }
        }

        // Static Methods

        public static GDateTime Now
        {
            // Time and offset come from DateTimeOffset.Now, and XsTypeWithOffset is true.
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return new GDateTime(DateTimeOffset.Now);

                #endregion
            }
        }

        public static GDateTime UtcNow
        {
            get
            {
                #region コードには影響を及ぼさないドキュメントコメントを表示します

                return new GDateTime(DateTimeOffset.UtcNow);

                #endregion
            }
        }

        // Methods

        public static GDateTime operator +(GDateTime dateTimeOffset, BigTimeSpan timeSpan)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            // Adds the span to the local ticks and keeps the offset and XsTypeWithOffset, so the
            // wall clock and the instant move by the same amount with no calendar rules involved.
            return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset)
            {
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset,
            };

            #endregion
        }

        public GDateTime Add(BigTimeSpan timeSpan)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + timeSpan.Ticks, Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// Subtracts the span the same way, keeping offset and XsTypeWithOffset.
        /// </summary>
        public static GDateTime operator -(GDateTime dateTimeOffset, BigTimeSpan timeSpan)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset)
            {
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset,
            };

            #endregion
        }

        public GDateTime Subtract(BigTimeSpan value)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks - value.Ticks, Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// Returns the difference of UTC ticks, so offsets cancel out: 10:00+09:00 minus 01:00Z is
        /// zero.
        /// </summary>
        public static BigTimeSpan operator -(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);

            #endregion
        }

        public BigTimeSpan Subtract(GDateTime value)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);

            #endregion
        }

        /// <summary>
        /// Fractional ticks are kept, as the local ticks are a BigDecimal.
        /// </summary>
        public GDateTime AddTicks(BigDecimal ticks)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + ticks, Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// One millisecond is 10,000 ticks; fractional and negative counts are allowed, so 1.5 adds
        /// 15,000 ticks.
        /// </summary>
        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + milliseconds * 10000, Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// One second is 10,000,000 ticks.
        /// </summary>
        public GDateTime AddSeconds(BigDecimal seconds)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + seconds * 10000000, Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        public GDateTime AddMinutes(BigDecimal minutes)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + minutes * ((long)10000000 * 60), Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        public GDateTime AddHours(BigDecimal hours)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + hours * ((long)10000000 * 60 * 60), Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// One day is 864,000,000,000 ticks; like the other Add methods this keeps the offset and
        /// makes no calendar check.
        /// </summary>
        public GDateTime AddDays(BigDecimal days)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks + days * ((long)10000000 * 60 * 60 * 24), Offset)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// Example: year 2024 gives 2023 % 400 + 1 = 24, a leap year, so February has 29 days; year
        /// -4 gives 3 + 1 = 4, also leap; years -1 and 0 both give year 1.
        /// </summary>
        internal static int DaysInMonth(BigInteger year, int month)
        {
            // Leap years repeat every 400 years, and a negative year uses the calendar of the
            // positive year of the same number.
            return global::System.DateTime.DaysInMonth((int)(BigInteger.Abs(year - year.Sign) % 400) + 1, month);
        }

        /// <summary>
        /// Works out the target year and month, then rebuilds through the field constructor with
        /// the day clamped to the target month's length, keeping hour through millisecond and the
        /// offset.
        /// </summary>
        public GDateTime AddMonths(BigInteger months)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            BigInteger baseYear = Year;
            BigInteger newMonth = Month + months;
            BigInteger resultYear = baseYear;
            // At month 0 or below, -newMonth / 12 + 1 years are taken off and the month is wrapped
            // into 1..12. Example: January plus -1 is month 0, one year back, month 12; March
            // minus 14 is -11, one year back, month 1; January minus 13 is -12, two years back,
            // month 12.
            if (newMonth <= 0)
            {
                resultYear -= -newMonth / 12 + 1;
                newMonth = newMonth % 12 + 12;
                // There is no year 0, so going from positive years to zero or below drops one more
                // year: January of year 1 minus one month is December of year -1.
                if (baseYear > 0 && resultYear <= 0)
                {
                    --resultYear;
                }
            }
            else if (newMonth > 12)
            {
                // Example: November plus 3 is 14, so (14 - 1) / 12 = 1 year on and 13 % 12 + 1 =
                // month 2.
                resultYear += (int)((newMonth - 1) / 12);
                newMonth = (newMonth - 1) % 12 + 1;
                // Going up from negative years skips year 0 in the same way.
                if (baseYear < 0 && resultYear >= 0)
                {
                    ++resultYear;
                }
            }
            // The clamp turns 31 January plus one month into 28 or 29 February.
            GDateTime resultDateTime = new GDateTime(Offset, resultYear, (int)newMonth, Math.Min(Day, DaysInMonth(resultYear, (int)newMonth)), Hour, Minute, Second, Millisecond)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };
            // The constructor takes only whole milliseconds, so the ticks below one millisecond
            // are rebuilt from the whole-tick remainder by 10000 plus the fractional part, made
            // non-negative as in Decananosecond, and added back. Example: local ticks ending in
            // 12345.25 give 2345.25.
            BigDecimal commonDecananosecond = ((BigInteger)_localTicks % 10000) + _localTicks - BigDecimal.Truncate(_localTicks);
            if (commonDecananosecond < 0)
            {
                commonDecananosecond += 10000;
            }
            // This adds to the new value's field directly; the initializer above has already set
            // XsTypeWithOffset.
            resultDateTime._localTicks += commonDecananosecond;
            return resultDateTime;

            #endregion
        }

        /// <summary>
        /// Adds years, skipping year 0 in both directions, and clamps the day: 29 February 2024
        /// plus one year gives 28 February 2025, and year 1 plus -1 gives year -1. The
        /// sub-millisecond ticks are restored as in AddMonths.
        /// </summary>
        public GDateTime AddYears(BigInteger years)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            BigInteger baseYear = Year;
            BigInteger newYear = baseYear + years;
            if (baseYear > 0 && newYear <= 0)
            {
                --newYear;
            }
            else if (baseYear < 0 && newYear >= 0)
            {
                ++newYear;
            }
            GDateTime resultDateTime = new GDateTime(Offset, newYear, Month, Math.Min(Day, DaysInMonth(newYear, Month)), Hour, Minute, Second, Millisecond)
            {
                XsTypeWithOffset = XsTypeWithOffset,
            };
            BigDecimal commonDecananosecond = ((BigInteger)_localTicks % 10000) + _localTicks - BigDecimal.Truncate(_localTicks);
            if (commonDecananosecond < 0)
            {
                commonDecananosecond += 10000;
            }
            resultDateTime._localTicks += commonDecananosecond;
            return resultDateTime;

            #endregion
        }

        /// <summary>
        /// Throws FormatException whenever TryParse returns false, null input included.
        /// </summary>
        public static GDateTime Parse(string input)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            GDateTime result;
            if (TryParse(input, out result))
            {
                return result;
            }
            throw new FormatException();

            #endregion
        }

        /// <summary>
        /// Used by the XAttribute conversions, with the same failure rule.
        /// </summary>
        public static GDateTime Parse(string input, bool fromXAttribute)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            GDateTime result;
            if (TryParse(input, out result, fromXAttribute))
            {
                return result;
            }
            throw new FormatException();

            #endregion
        }

        public static bool TryParse(string input, out GDateTime bigDateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return TryParse(input, out bigDateTimeOffset, false);

            #endregion
        }

        /// <summary>
        /// Matches the pattern shared with BigDateTimeOffset and reads fields by group number, so
        /// the numbers below depend on that pattern's group layout. Returns false for null, for no
        /// match, when group 2 did not match, and when the constructor throws
        /// ArgumentOutOfRangeException; other exceptions pass through. The out value is default on
        /// every false return.
        /// </summary>
        public static bool TryParse(string input, out GDateTime bigDateTimeOffset, bool fromXAttribute)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            bigDateTimeOffset = default(GDateTime);

            if (input == null)
            {
                return false;
            }

            System.Text.RegularExpressions.Match match;
            match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!match.Success)
            {
                bigDateTimeOffset = default(GDateTime);
                return false;
            }

            TimeSpan offset;
            offset = default(TimeSpan);
            bool hasOffset;
            // Group 34 marks that a zone was written. Only when group 36 also matched are hours
            // (group 37) and minutes (group 39) read; otherwise the offset stays zero. Minutes
            // take the sign of the hours: -05 and 30 give -5:30.
            if (match.Groups[34].Success)
            {
                if (match.Groups[36].Success)
                {
                    offset = new TimeSpan(long.Parse(match.Groups[37].Value) * 10000000 * 60 * 60);
                    if (offset.Ticks < 0)
                    {
                        offset -= new TimeSpan(long.Parse(match.Groups[39].Value) * 10000000 * 60);
                    }
                    else
                    {
                        offset += new TimeSpan(long.Parse(match.Groups[39].Value) * 10000000 * 60);
                    }
                }
                hasOffset = true;
            }
            else
            {
                hasOffset = false;
            }

            if (match.Groups[2].Success)
            {
                // With no zone in the text, DateTimeOffset.Parse of a date-only string assumes the
                // machine's local time zone, so the offset is that zone's offset on that date.
                // XsTypeWithOffset false keeps it out of ToString, but it still counts in
                // comparisons.
                if (!hasOffset)
                {
                    // デフォルトのオフセット値を取得します。
                    offset = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                // 小数秒の解析を行います。
                BigDecimal decSeconds = BigDecimal.Parse(match.Groups[9].Value);
                // Splits the seconds field into whole seconds, whole milliseconds and the rest in
                // ticks. Example: 05.12345678 gives 5 seconds, then 123.45678 so 123 milliseconds,
                // then 0.45678 × 10000 = 4567.8 ticks.
                int seconds = (int)BigDecimal.Truncate(decSeconds);
                decSeconds = (decSeconds - seconds) * 1000;
                int milliseconds = (int)BigDecimal.Truncate(decSeconds);
                decSeconds = (decSeconds - milliseconds) * 10000;

                try
                {
                    // Groups 3, 5, 6, 7 and 8 give year, month, day, hour and minute; the year is
                    // parsed as BigInteger, so it may have any number of digits.
                    bigDateTimeOffset = new GDateTime(offset, BigInteger.Parse(match.Groups[3].Value), int.Parse(match.Groups[5].Value), int.Parse(match.Groups[6].Value), int.Parse(match.Groups[7].Value), int.Parse(match.Groups[8].Value), seconds, milliseconds, decSeconds)
                    {
                        XsTypeWithOffset = hasOffset,
                    };
                }
                catch (ArgumentOutOfRangeException)
                {
                    bigDateTimeOffset = default(GDateTime);
                    return false;
                }
                return true;
            }

            return false;

            #endregion
        }

        /// <summary>
        /// The form depends on XsTypeWithOffset alone; with it the zone is appended, Z for a zero
        /// offset.
        /// </summary>
        public override string ToString()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (XsTypeWithOffset)
            {
                return ToStringDateTimeOffset();
            }
            return ToStringDateTime();

            #endregion
        }

        /// <summary>
        /// Writes Z for a zero offset, otherwise a sign and two-digit hours and minutes. Example:
        /// -198,000,000,000 ticks write '-', then 198,000,000,000 / 36,000,000,000 = 5 hours and
        /// the remaining 18,000,000,000 / 600,000,000 = 30 minutes, giving -05:30.
        /// </summary>
        public string ToStringOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            StringBuilder offsetString = new StringBuilder(6);
            if (_offset == 0)
            {
                offsetString.Append('Z');
            }
            else
            {
                long tempOffset = _offset;
                if (tempOffset < 0)
                {
                    offsetString.Append('-');
                    tempOffset = -tempOffset;
                }
                else
                {
                    offsetString.Append('+');
                }
                int tempInt = (int)(tempOffset % 864000000000 / 36000000000);
                if (tempInt < 10)
                {
                    offsetString.Append('0');
                }
                offsetString.Append(tempInt);
                offsetString.Append(':');
                tempInt = (int)(tempOffset % 36000000000 / 600000000);
                if (tempInt < 10)
                {
                    offsetString.Append('0');
                }
                offsetString.Append(tempInt);
            }
            return offsetString.ToString();

            #endregion
        }

        /// <summary>
        /// Writes hh:mm:ss with hour and minute padded to two digits. The seconds are the ticks
        /// within the minute, floored as in Second, divided by 10,000,000 and padded with one 0
        /// below 10; their fraction is kept and written in BigDecimal's own text form.
        /// </summary>
        public string ToStringTime()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            StringBuilder timeString = new StringBuilder(22);

            int hour = Hour;
            if (hour < 10)
            {
                timeString.Append('0');
            }
            timeString.Append(hour);
            timeString.Append(':');
            int minute = Minute;
            if (minute < 10)
            {
                timeString.Append('0');
            }
            timeString.Append(minute);
            timeString.Append(':');

            BigDecimal second = _localTicks - BigDecimal.Truncate(_localTicks / (10000000 * 60)) * (10000000 * 60);
            if (second.Sign < 0)
            {
                second += 10000000 * 60;
            }
            second /= 10000000;

            if (second < 10)
            {
                timeString.Append('0');
            }
            timeString.Append(second);

            return timeString.ToString();

            #endregion
        }

        /// <summary>
        /// The time followed by its zone.
        /// </summary>
        public string ToStringTimeOffset()
        {
            return ToStringTime() + ToStringOffset();
        }

        /// <summary>
        /// Pads the year's magnitude to at least four digits and puts any minus sign first.
        /// Example: 5 gives 0005, -12 gives -0012, and 12345 is written in full.
        /// </summary>
        public string ToStringGYear()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            StringBuilder yearString = new StringBuilder(5);
            BigInteger year;

            year = Year;
            if (year < 0)
            {
                yearString.Append('-');
                year = -year;
            }
            if (year < 1000)
            {
                yearString.Append('0');
            }
            if (year < 100)
            {
                yearString.Append('0');
            }
            if (year < 10)
            {
                yearString.Append('0');
            }
            yearString.Append(year);

            return yearString.ToString();

            #endregion
        }

        public string ToStringGYearOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringGYear() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Writes --MM, for example --03.
        /// </summary>
        public string ToStringGMonth()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            int month = Month;
            if (month < 10)
            {
                return string.Format("--0{0}", month);
            }
            return string.Format("--{0}", month);

            #endregion
        }

        public string ToStringGMonthOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringGMonth() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Writes ---DD, for example ---07.
        /// </summary>
        public string ToStringGDay()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            int day = Day;
            if (day < 10)
            {
                return string.Format("---0{0}", day);
            }
            return string.Format("---{0}", day);

            #endregion
        }

        public string ToStringGDayOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringGDay() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Writes the padded year, a hyphen and the two-digit month.
        /// </summary>
        public string ToStringGYearMonth()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            int month = Month;
            if (month < 10)
            {
                return string.Format("{0}-0{1}", ToStringGYear(), month);
            }
            return string.Format("{0}-{1}", ToStringGYear(), month);

            #endregion
        }

        public string ToStringGYearMonthOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringGYearMonth() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Writes --MM-DD.
        /// </summary>
        public string ToStringGMonthDay()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            int day = Day;
            if (day < 10)
            {
                return string.Format("{0}-0{1}", ToStringGMonth(), day);
            }
            return string.Format("{0}-{1}", ToStringGMonth(), day);

            #endregion
        }

        public string ToStringGMonthDayOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringGMonthDay() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Writes the padded year, month and day joined by hyphens.
        /// </summary>
        public string ToStringDate()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            int day = Day;
            if (day < 10)
            {
                return string.Format("{0}-0{1}", ToStringGYearMonth(), day);
            }
            return string.Format("{0}-{1}", ToStringGYearMonth(), day);

            #endregion
        }

        public string ToStringDateOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringDate() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// The date and the time joined by T, with no zone.
        /// </summary>
        public string ToStringDateTime()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return string.Format("{0}T{1}", ToStringDate(), ToStringTime());

            #endregion
        }

        /// <summary>
        /// This is the form ToString uses when XsTypeWithOffset is true.
        /// </summary>
        public string ToStringDateTimeOffset()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return ToStringDateTime() + ToStringOffset();

            #endregion
        }

        /// <summary>
        /// Orders by instant, UTC ticks; neither the offset alone nor XsTypeWithOffset decides the
        /// order.
        /// </summary>
        public int CompareTo(GDateTime other)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);

            #endregion
        }

        /// <summary>
        /// Null sorts before any value, a boxed GDateTime compares by instant, and any other type
        /// throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (obj == null)
            {
                return 1;
            }
            if (obj is GDateTime)
            {
                return CompareTo((GDateTime)obj);
            }
            throw new ArgumentException("Object must be of type GDateTime");

            #endregion
        }

        public static int Compare(GDateTime first, GDateTime second)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return first.CompareTo(second);

            #endregion
        }

        /// <summary>
        /// Stricter than ==: local ticks, offset and XsTypeWithOffset must all match, so
        /// 12:00+09:00 and 03:00Z are == but not EqualsExact.
        /// </summary>
        public bool EqualsExact(GDateTime other)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (other._localTicks.Equals(_localTicks))
            {
                if (other._offset.Equals(_offset))
                {
                    return other.XsTypeWithOffset.Equals(XsTypeWithOffset);
                }
            }
            return false;
            #endregion
        }

        /// <summary>
        /// Uses the instant-based ==, which matches GetHashCode.
        /// </summary>
        public bool Equals(GDateTime other)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return this == other;

            #endregion
        }

        /// <summary>
        /// False for null and for any type other than GDateTime.
        /// </summary>
        public override bool Equals(object obj)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return obj != null && obj is GDateTime && Equals((GDateTime)obj);

            #endregion
        }

        public static bool Equals(GDateTime first, GDateTime second)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return first.Equals(second);

            #endregion
        }

        /// <summary>
        /// Equal when local minus offset agree on both sides.
        /// </summary>
        public static bool operator ==(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset == right._localTicks - right._offset);

            #endregion
        }

        public static bool operator !=(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset != right._localTicks - right._offset);

            #endregion
        }

        /// <summary>
        /// The ordering operators compare the same UTC tick value as CompareTo.
        /// </summary>
        public static bool operator >(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset > right._localTicks - right._offset);

            #endregion
        }

        public static bool operator >=(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset >= right._localTicks - right._offset);

            #endregion
        }

        public static bool operator <(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset < right._localTicks - right._offset);

            #endregion
        }

        public static bool operator <=(GDateTime left, GDateTime right)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (left._localTicks - left._offset <= right._localTicks - right._offset);

            #endregion
        }

        /// <summary>
        /// Goes through the DateTime constructor, so the Kind decides the offset.
        /// </summary>
        public static implicit operator GDateTime(DateTime dateTime)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(dateTime);

            #endregion
        }

        public static implicit operator GDateTime(DateTimeOffset dateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(dateTimeOffset);

            #endregion
        }

        /// <summary>
        /// Drops the offset and keeps the local clock ticks. Values beyond the long range throw
        /// here; DateTime's own constructor then rejects negative ticks and those after its last
        /// day, so years before 1 cannot convert.
        /// </summary>
        public static explicit operator DateTime(GDateTime bigDateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new DateTime((long)bigDateTimeOffset._localTicks);

            #endregion
        }

        /// <summary>
        /// Same range rule; DateTimeOffset also applies its own limits on ticks and offset.
        /// </summary>
        public static explicit operator DateTimeOffset(GDateTime bigDateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
            {
                throw new ArgumentOutOfRangeException();
            }

            return new DateTimeOffset((long)bigDateTimeOffset._localTicks, bigDateTimeOffset.Offset);

            #endregion
        }

        /// <summary>
        /// A null attribute gives null text, so TryParse fails and FormatException follows.
        /// </summary>
        public static explicit operator GDateTime(XAttribute dateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return Parse((string)dateTimeOffset, true);

            #endregion
        }

        /// <summary>
        /// Returns null for a missing attribute instead of throwing; malformed text still throws
        /// FormatException.
        /// </summary>
        public static explicit operator GDateTime?(XAttribute dateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            if (dateTimeOffset == null)
            {
                return null;
            }
            return Parse((string)dateTimeOffset, true);

            #endregion
        }

        /// <summary>
        /// Converts to UTC ticks, not local ticks.
        /// </summary>
        public static explicit operator BigDecimal(GDateTime bigDateTimeOffset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return bigDateTimeOffset.UtcTicks;

            #endregion
        }

        /// <summary>
        /// Each conversion from the partial types copies ticks, offset and XsTypeWithOffset as they
        /// are, so the result decodes the same ticks; the offset passes the ±15 hour check again.
        /// </summary>
        public static implicit operator GDateTime(GTime g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GDate g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GYear g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GYearMonth g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GMonth g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GMonthDay g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        public static implicit operator GDateTime(GDay g)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(g.Ticks, g.Offset)
            {
                XsTypeWithOffset = g.XsTypeWithOffset,
            };

            #endregion
        }

        /// <summary>
        /// Hashes UTC ticks so that values equal under == share a hash even with different offsets.
        /// </summary>
        public override int GetHashCode()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return (_localTicks - _offset).GetHashCode();

            #endregion
        }

        /// <summary>
        /// Folds the local ticks into the first 9600-year block, where DateTime can hold them; the
        /// double remainder makes negative ticks positive, so -1 day becomes one block minus one
        /// day. DateTimeOffset.ToLocalTime then gives the machine's offset at that folded date, and
        /// the result keeps the instant: UTC ticks plus that offset.
        /// </summary>
        public GDateTime ToLocalTime()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            DateTimeOffset tempDateTimeOffset = new DateTimeOffset((long)(((BigInteger)_localTicks % 3029467392000000000L + 3029467392000000000L) % 3029467392000000000L), Offset);
            tempDateTimeOffset = tempDateTimeOffset.ToLocalTime();
            return new GDateTime(_localTicks - _offset + tempDateTimeOffset.Offset.Ticks, tempDateTimeOffset.Offset);

            #endregion
        }

        /// <summary>
        /// Keeps the instant and changes the wall clock: 12:00+09:00 moved to +00:00 gives 03:00.
        /// The new offset is checked by the constructor.
        /// </summary>
        public GDateTime ToOffset(TimeSpan offset)
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks - _offset + offset.Ticks, offset);

            #endregion
        }

        /// <summary>
        /// Same as ToOffset with zero; XsTypeWithOffset becomes true, so the text ends in Z.
        /// </summary>
        public GDateTime ToUniversalTime()
        {
            #region コードには影響を及ぼさないドキュメントコメントを表示します

            return new GDateTime(_localTicks - _offset, new TimeSpan());

            #endregion
        }
    }
}
