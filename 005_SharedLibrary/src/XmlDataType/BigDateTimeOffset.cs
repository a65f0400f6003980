/*
 * Holds a date and time as a BigDecimal count of 100-nanosecond ticks of local time plus a fixed
 * UTC offset in ticks, so it can represent years far outside DateTime's range and fractions of a
 * tick. Calendar fields are found by folding the tick count back into DateTime's range. Whole
 * 9600-year spans are removed first; 9600 years is 24 Gregorian 400-year cycles and also a whole
 * number of weeks. Negative tick counts are then mirrored, so year -n uses the calendar of year n
 * and sits just before tick zero, with no year 0. Two public fields record which XML Schema
 * date/time form a value came from and whether it carried an offset; TryParse sets them from one
 * regular expression and ToString reads them to choose the output form. Arithmetic keeps the
 * offset and form, while comparison, equality and hashing use the UTC instant, which is local
 * ticks minus offset.
 */
using System;
using System.Numerics;
using Microsoft.VisualBasic;
using SharedLibrary.XmlDataType;
using SharedLibrary;
using System.Text;
using System.Xml.Linq;
using BigInteger = System.Numerics.BigInteger;
using System.Text.RegularExpressions;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// A mutable struct. XsType and XsTypeWithOffset are public fields, and AddMonths and AddYears
    /// write _localTicks directly on a fresh copy. A default instance has zero ticks, zero offset,
    /// form Datetime and no offset flag.
    /// </summary>
    [Serializable]
    public struct BigDateTimeOffset : IComparable, IComparable<BigDateTimeOffset>, IEquatable<BigDateTimeOffset> {
        /// <summary>
        /// The XML Schema lexical forms that TryParse recognises and ToString can produce. Datetime
        /// is the first member, so it is the form of a default instance.
        /// </summary>
        public enum XsTypeOption {
            Datetime,
            Time,
            Date,
            GYearMonth,
            GMonthDay,
            GYear,
            GMonth,
            GDay,
        }
        /// <summary>
        /// Chooses the output form in ToString. Calendar math ignores it, but Add, Subtract, the
        /// operators, AddMonths and AddYears copy it onto their result.
        /// </summary>
        public BigDateTimeOffset.XsTypeOption XsType;
        /// <summary>
        /// When true, ToString appends the offset as "Z" or "±hh:mm". TryParse sets it only when
        /// the input had a zone suffix. EqualsExact compares it, but == does not.
        /// </summary>
        public bool XsTypeWithOffset;

        /// <summary>
        /// Passed as the parameter name to ArgumentOutOfRangeException by each constructor that
        /// checks the offset range.
        /// </summary>
        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";
        
        /// <summary>
        /// Local wall-clock ticks. Tick 0 is midnight at the start of 0001-01-01, and negative
        /// values fall in negative years. It can hold fractional ticks and values beyond long,
        /// which is why it is a BigDecimal.
        /// </summary>
        private BigDecimal _localTicks;
        /// <summary>
        /// UTC offset in ticks. The checking constructors keep it within ±540000000000 ticks, which
        /// is ±15 hours.
        /// </summary>
        private readonly long _offset;

        /// <summary>
        /// Uses the DateTime's ticks unchanged as local ticks. Only the offset depends on Kind: Utc
        /// gives zero, and Local or Unspecified gives the machine time zone's offset for that date.
        /// </summary>
        public BigDateTimeOffset(DateTime dateTime) {
            DateTimeKind kind = dateTime.Kind;
            if (kind == DateTimeKind.Utc) {
                this._offset = 0;
            } else {
               this._offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            }
            this._localTicks = dateTime.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// The DateTime's Kind is not consulted here; its ticks become the local ticks and the
        /// offset is taken exactly as given.
        /// </summary>
        public BigDateTimeOffset(DateTime dateTime, TimeSpan offset) {
            // 540000000000 ticks is 15 × 36000000000, so offsets from -15:00 to +15:00 inclusive
            // are accepted. The same check is repeated in each constructor that takes an offset.
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            this._localTicks = dateTime.Ticks;
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Copies DateTimeOffset's local ticks and offset, so the same wall-clock time and instant
        /// are kept.
        /// </summary>
        public BigDateTimeOffset(DateTimeOffset dateTimeOffset) {
            this._localTicks = dateTimeOffset.Ticks;
            this._offset = dateTimeOffset.Offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Copies the value together with its XML form and offset flag. The other constructors
        /// reset the form to Datetime with an offset.
        /// </summary>
        public BigDateTimeOffset(BigDateTimeOffset bigDateTimeOffset) {
            this._localTicks = bigDateTimeOffset._localTicks;
            this._offset = bigDateTimeOffset._offset;

            XsType = bigDateTimeOffset.XsType;
            XsTypeWithOffset = bigDateTimeOffset.XsTypeWithOffset;
        }

        /// <summary>
        /// Takes ticks as they are, including negative, fractional or huge values. This is the
        /// constructor used by the arithmetic members and the conversions.
        /// </summary>
        public BigDateTimeOffset(BigDecimal ticks, TimeSpan offset) {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            this._localTicks = ticks;
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Builds midnight of the given date. Month and day are checked by DateTime against the
        /// calendar of the year after folding, and an invalid day throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public BigDateTimeOffset(BigInteger year, int month, int day, TimeSpan offset) {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            int yearSign = year.Sign;
            BigInteger extraTicks = 0;
            // Years whose magnitude exceeds 9600 are folded into 1..9600, and the removed spans go
            // into extraTicks. For example, 20000 gives DivRem(19999, 9600) = 2 remainder 799, so
            // DateTime builds year 800 and 2 × 3029467392000000000 ticks are added. For -20000 the
            // quotient is -2, the remainder is -799, and the year becomes -800.
            if (year <= -9601 || 9601 <= year) {
                extraTicks = BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
                year = year + yearSign;
            }
            // A negative year -n is laid out over [-T(n+1), -T(n)), where T(y) is DateTime's tick
            // count for 1 January of year y. The date's offset into year n is kept. Example:
            // -1-12-31 gives 364 days − 365 days − 0 = -864000000000, one day before tick 0.
            // -1-01-01 gives -365 days.
            if (yearSign < 0) {
                // 負の年は年末から数えるように設定するため、生成するタイムスタンプも末から数え始める
                DateTime dateTime = new DateTime(-(int)year, month, day);
                long translatedTicks = dateTime.Ticks;
                int y = dateTime.Year;
                this._localTicks = (translatedTicks - new DateTime(1 + y, 1, 1).Ticks) - new DateTime(y, 1, 1).Ticks;
            } else {
                this._localTicks = new DateTime((int)year, month, day).Ticks;
            }
            // Adding the removed 9600-year spans after the layout step works because each span is
            // a whole number of days and has the same calendar.
            this._localTicks = this._localTicks + extraTicks;
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Same folding and negative-year layout as the date-only constructor, with the time of day
        /// included in the DateTime that is mirrored.
        /// </summary>
        public BigDateTimeOffset(BigInteger year, int month, int day, int hour, int minute, int second, TimeSpan offset) {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            int yearSign = year.Sign;
            BigInteger extraTicks = 0;
            if (year <= -9601 || 9601 <= year) {
                extraTicks = BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
                year = year + yearSign;
            }
            if (yearSign < 0) {
                // 負の年は年末から数えるように設定するため、生成するタイムスタンプも末から数え始める
                DateTime dateTime = new DateTime(-(int)year, month, day, hour, minute, second);
                long translatedTicks = dateTime.Ticks;
                int y = dateTime.Year;
                this._localTicks = (translatedTicks - new DateTime(1 + y, 1, 1).Ticks) - new DateTime(y, 1, 1).Ticks;
            } else {
                this._localTicks = new DateTime((int)year, month, day, hour, minute, second).Ticks;
            }
            this._localTicks = this._localTicks + extraTicks;
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Same as the previous constructor, down to the millisecond.
        /// </summary>
        public BigDateTimeOffset(BigInteger year, int month, int day, int hour, int minute, int second, int millisecond, TimeSpan offset) {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            int yearSign = year.Sign;
            BigInteger extraTicks = 0;
            if (year <= -9601 || 9601 <= year) {
                extraTicks = BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
                year = year + yearSign;
            }
            if (yearSign < 0) {
                // 負の年は年末から数えるように設定するため、生成するタイムスタンプも末から数え始める
                DateTime dateTime = new DateTime(-(int)year, month, day, hour, minute, second, millisecond);
                long translatedTicks = dateTime.Ticks;
                int y = dateTime.Year;
                this._localTicks = (translatedTicks - new DateTime(1 + y, 1, 1).Ticks) - new DateTime(y, 1, 1).Ticks;
            } else {
                this._localTicks = new DateTime((int)year, month, day, hour, minute, second, millisecond).Ticks;
            }
            this._localTicks = this._localTicks + extraTicks;
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Adds sub-millisecond ticks, which may be fractional, to the millisecond constructor.
        /// TryParse uses this overload for values with a time part.
        /// </summary>
        public BigDateTimeOffset(BigInteger year, int month, int day, int hour, int minute, int second, int millisecond, BigDecimal decananosecond, TimeSpan offset) {
            if (offset.Ticks < -540000000000L || 540000000000L < offset.Ticks) {
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);
            }
            // The extra ticks must lie in [0, 10000), that is, less than one millisecond.
            if (decananosecond < 0 || 10000 <= decananosecond) {
                throw new ArgumentOutOfRangeException("decananosecond", ArgumentExceptionOffsetOutOffRange);
            }
            int yearSign = year.Sign;
            BigDecimal extraTicks = decananosecond;
            if (year <= -9601 || 9601 <= year) {
                // The sub-millisecond ticks and any removed 9600-year spans are combined into one
                // addend before the year is folded.
                extraTicks = extraTicks + BigInteger.DivRem(year - yearSign, 9600, out year) * 3029467392000000000L;
                year = year + yearSign;
            }
            if (yearSign < 0) {
                // 負の年は年末から数えるように設定するため、生成するタイムスタンプも末から数え始める
                DateTime dateTime = new DateTime(-(int)year, month, day, hour, minute, second, millisecond);
                long translatedTicks = dateTime.Ticks;
                int y = dateTime.Year;
                this._localTicks = (translatedTicks - new DateTime(1 + y, 1, 1).Ticks) - new DateTime(y, 1, 1).Ticks;
            } else {
                this._localTicks = new DateTime((int)year, month, day, hour, minute, second, millisecond).Ticks;
            }
            this._localTicks = this._localTicks + extraTicks + (((BigInteger)millisecond - BigDecimal.Truncate(millisecond)) * 10000L);
            this._offset = offset.Ticks;

            XsType = XsTypeOption.Datetime;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Rebuilt from the stored offset ticks.
        /// </summary>
        public TimeSpan Offset {
            get {
                return new TimeSpan(this._offset);
            }
        }

        public BigDecimal Ticks {
            get {
                return this._localTicks;
            }
        }

        /// <summary>
        /// The instant on the UTC time line. Example: 09:00 at +09:00 and 00:00 at +00:00 give the
        /// same value. Comparison, equality, hashing and the BigDecimal conversion all use this.
        /// </summary>
        public BigDecimal UtcTicks {
            get {
                return this._localTicks - this._offset;
            }
        }

        /// <summary>
        /// Ticks within the current millisecond, including any fraction, in [0, 10000). A negative
        /// remainder is moved up by one millisecond. Example: -1 tick gives -1, then 9999.
        /// </summary>
        public BigDecimal Decananosecond {
            get {
                BigDecimal local = this._localTicks / 10000;
                local = (local - BigDecimal.Truncate(local)) * 10000;
                if (local.Sign < 0)
                {
                    local = local + 10000;
                }
                return local;
            }
        }

        /// <summary>
        /// Takes the remainder of the ticks within a second, moves it into [0, 10000000) when
        /// negative, and divides by 10000. Example: 123456789 ticks leave 3456789, and 345.6789
        /// truncates to 345.
        /// </summary>
        public int Millisecond {
            get {
                BigDecimal local = this._localTicks - (BigDecimal.Truncate(this._localTicks / 10000000) * 10000000L);
                if (local.Sign < 0)
                {
                    local = local + 10000000;
                }
                local = local / 10000;
                return (int)BigDecimal.Truncate(local);
            }
        }

        /// <summary>
        /// Same pattern as Millisecond, using a minute (600000000 ticks) as the period and a second
        /// (10000000 ticks) as the unit.
        /// </summary>
        public int Second {
            get {
                BigDecimal local = this._localTicks - (BigDecimal.Truncate(this._localTicks / 600000000L) * 600000000L);
                if (local.Sign < 0)
                {
                    local = local + 600000000;
                }
                local = local / 10000000;
                return (int)BigDecimal.Truncate(local);
            }
        }

        /// <summary>
        /// Remainder within an hour (36000000000 ticks), then divided by one minute (600000000
        /// ticks).
        /// </summary>
        public int Minute {
            get {
                BigDecimal local = this._localTicks - (BigDecimal.Truncate(this._localTicks / 36000000000L) * 36000000000L);
                if (local.Sign < 0)
                {
                    local = local + 36000000000L;
                }
                local = local / 600000000;
                return (int)BigDecimal.Truncate(local);
            }
        }

        /// <summary>
        /// Remainder within a day (864000000000 ticks), then divided by one hour. Example: -1 hour
        /// leaves a remainder of -1 hour, which becomes 23 hours and gives hour 23.
        /// </summary>
        public int Hour {
            get {
                BigDecimal local = this._localTicks - (BigDecimal.Truncate(this._localTicks / 864000000000L) * 864000000000L);
                if (local.Sign < 0)
                {
                    local = local + 864000000000L;
                }
                local = local / 36000000000L;
                return (int)BigDecimal.Truncate(local);
            }
        }

        /// <returns>The day of the month represented by this instance.</returns>
        public int Day {
            get {
                BigDecimal absTick = _localTicks;
                // Removing whole 9600-year spans keeps the day and month unchanged and brings the
                // value inside DateTime's range. The remainder keeps the sign of the ticks.
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks) {
                    absTick = absTick - (BigDecimal.Truncate(absTick / 3029467392000000000L) * 3029467392000000000L);
                }
                if (_localTicks.Sign < 0) {
                    // These three statements undo the negative-year layout used by the
                    // constructors. The year n is read from the mirrored positive ticks, and then
                    // T(n+1) + T(n) is added back. Example: -1 day mirrors to year 1, and 365 days
                    // + 0 − 1 day is 364 days, which is 31 December of year 1.
                    DateTime tmpDateTime = new DateTime((long)(-absTick)); int tmpYear = tmpDateTime.Year; tmpDateTime = new DateTime(1 + tmpYear, 1, 1, 0, 0, 0);
                    long tmpTick = tmpDateTime.Ticks; tmpDateTime = new DateTime(tmpYear, 1, 1, 0, 0, 0);
                    tmpDateTime = new DateTime((long)(tmpTick + tmpDateTime.Ticks + absTick));
                    return tmpDateTime.Day;
                }
                DateTime dateTime = new DateTime((long)absTick);
                return dateTime.Day;
            }
        }

        /// <returns>The month part of the date represented by this instance.</returns>
        public int Month {
            // Folds and mirrors the same way as Day and returns the month instead.
            get {
                BigDecimal absTick = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks) {
                    absTick = absTick - (BigDecimal.Truncate(absTick / 3029467392000000000L) * 3029467392000000000L);
                }
                if (_localTicks.Sign < 0) {
                    DateTime tmpDateTime = new DateTime((long)(-absTick)); int tmpYear = tmpDateTime.Year; tmpDateTime = new DateTime(1 + tmpYear, 1, 1, 0, 0, 0);
                    long tmpTick = tmpDateTime.Ticks; tmpDateTime = new DateTime(tmpYear, 1, 1, 0, 0, 0);
                    tmpDateTime = new DateTime((long)(tmpTick + tmpDateTime.Ticks + absTick));
                    return tmpDateTime.Month;
                }
                DateTime dateTime = new DateTime((long)absTick);
                return dateTime.Month;
            }
        }

        /// <returns>The year part of the date represented by this instance.</returns>
        public BigInteger Year {
            // Zero ticks is 0001-01-01, so this returns 1. The result is never 0.
            get {
                if (_localTicks.Sign == 0) {
                    return 1;
                }
                int thisSign = _localTicks.Sign;
                BigDecimal absTick = BigDecimal.Abs(_localTicks);
                BigInteger yearCuttingNumber = 0;
                // Each pass removes one 9600-year span and counts 9600 years until the remainder
                // fits in DateTime. It works on the absolute value and truncates away fractional
                // ticks.
                while (absTick <= -3029467392000000000L || 3029467392000000000L <= absTick) {
                    absTick = BigDecimal.Truncate(absTick) - 3029467392000000000L;
                    yearCuttingNumber = yearCuttingNumber + 9600;
                }
                int lastDigitsYear = new DateTime((long)absTick).Year;
                // The sign is applied after counting. Under the negative layout, a mirrored value
                // inside year n means year -n.
                yearCuttingNumber = (yearCuttingNumber + lastDigitsYear) * (long)thisSign;
                if (thisSign < 0) {
                    // A mirrored value that lands exactly on 1 January of year m is the start of
                    // year -(m-1). Example: -365 days mirrors to T(2), which is read as year 2 and
                    // gives -2, then this step moves it to -1.
                    if (absTick == new DateTime(lastDigitsYear, 1, 1).Ticks) {
                        yearCuttingNumber++;
                    }
                }
                return yearCuttingNumber;
            }
        }

        /// <returns>A BigDateTimeOffset object that is the period of time between 12:00:00 midnight and this date and time.</returns>
        public BigDateTimeOffset TimeOfDay {
            // Returns the elapsed time since midnight as ticks in [0, 864000000000) with the same
            // offset, wrapped in this struct. A negative non-zero remainder is moved up by one
            // day. Example: -1 hour becomes 23 hours.
            get {
                if (_localTicks.Sign < 0) {
                    if ((_localTicks - (BigDecimal.Truncate(this._localTicks / 864000000000L) * 864000000000L)).Sign == 0) {
                        return new BigDateTimeOffset(_localTicks - (BigDecimal.Truncate(this._localTicks / 864000000000L) * 864000000000L), new TimeSpan(_offset));
                    } else {
                        return new BigDateTimeOffset(_localTicks - (BigDecimal.Truncate(this._localTicks / 864000000000L) * 864000000000L) + 864000000000L, new TimeSpan(this._offset));
                    }
                }
                return new BigDateTimeOffset(_localTicks - (BigDecimal.Truncate(this._localTicks / 864000000000L) * 864000000000L), new TimeSpan(this._offset));
            }
        }

        /// <summary>
        /// Starts from the midnight given by Date. Removing whole 9600-year spans does not change
        /// the weekday, because each span is 500904 weeks.
        /// </summary>
        public DayOfWeek DayOfWeek {
            get {
                BigInteger absTicks = (BigInteger)Date.Ticks;
                int sign = absTicks.Sign;
                long remain;
                if (absTicks <= -3029467392000000000L || 3029467392000000000L <= absTicks) {
                    remain = (long)(absTicks % 3029467392000000000L);
                } else {
                    remain = (long)absTicks;
                }

                // Example: a remainder of -1 day gives (-1 + 8) % 7 = 0, Sunday, and -7 days gives
                // 1, Monday.
                if (sign < 0) {
                    // For negative ticks, whole days are counted back from tick 0, which is a
                    // Monday, so the weekday moves forward with time.
                    return (DayOfWeek)(int)((remain / 864000000000L % 7 + 8) % 7);
                } else {
                    DateTime dateTime = new DateTime(remain);
                    return dateTime.DayOfWeek;
                }
            }
        }

        /// <summary>
        /// Folds and mirrors the same way as Day and returns the 1-based day number within the
        /// year.
        /// </summary>
        public int DayOfYear {
            get {
                BigDecimal absTick = _localTicks;
                if (_localTicks <= -3029467392000000000L || 3029467392000000000L <= _localTicks) {
                    absTick = absTick - (BigDecimal.Truncate(absTick / 3029467392000000000L) * 3029467392000000000L);
                }
                if (_localTicks.Sign < 0) {
                    DateTime tmpDateTime = new DateTime((long)(-absTick)); int tmpYear = tmpDateTime.Year; tmpDateTime = new DateTime(1 + tmpYear, 1, 1, 0, 0, 0);
                    long tmpTick = tmpDateTime.Ticks; tmpDateTime = new DateTime(tmpYear, 1, 1, 0, 0, 0);
                    tmpDateTime = new DateTime((long)(tmpTick + tmpDateTime.Ticks + absTick));
                    return tmpDateTime.DayOfYear;
                } else {
                    DateTime dateTime = new DateTime((long)absTick);
                    return dateTime.DayOfYear;
                }
            }
        }

        public BigDateTimeOffset Date
        {
            get
            {
                // BigInteger's % keeps the sign of the dividend. For non-negative ticks this
                // subtraction drops the time of day. For negative ticks it rounds toward zero, to
                // the following midnight.
                BigDecimal local = this._localTicks - (BigDecimal)((BigInteger)this._localTicks % 864000000000L);
                if (this._localTicks.Sign < 0)
                {
                    BigDecimal up = -this._localTicks;
                    if (3029467392000000000L <= up)
                    {
                        up = up - (BigDecimal.Truncate(up / 3029467392000000000L) * 3029467392000000000L);
                    }
                    int year = new DateTime((long)up).Year;
                    // For negative values, a day is taken back when the original had a time of day
                    // or a fractional tick, unless the mirrored value is exactly a 1 January. The
                    // result is then the midnight at or before the value. Example: -1 hour first
                    // rounds to 0 and then becomes -1 day.
                    if (up != new DateTime(year, 1, 1, 0, 0, 0).Ticks && (local != this._localTicks || BigDecimal.Truncate(this._localTicks) != this._localTicks))
                    {
                        local = local - 864000000000L;
                    }
                }
                // Truncates any remaining fraction and keeps the offset. The result gets form
                // Datetime with an offset flag, whatever this value's form is.
                return new BigDateTimeOffset(BigDecimal.Truncate(local - (BigDecimal)((BigInteger)local % 864000000000L)), new TimeSpan(this._offset));
            }
        }

        public BigDateTimeOffset LocalDateTime
        {
            get
            {
                // Uses the machine's offset at the current moment, not the offset that applied on
                // this value's date. ToLocalTime asks the time zone for the offset at the value's
                // own date.
                TimeSpan localOffset = DateTimeOffset.Now.Offset;
                return new BigDateTimeOffset(this._localTicks - this._offset + localOffset.Ticks, localOffset)
                {
                    XsType = XsTypeOption.Datetime,
                    XsTypeWithOffset = true
                };
            }
        }

        public BigDateTimeOffset DateTime {
            get {
                // Keeps the wall-clock ticks but sets a zero offset and clears the offset flag, so
                // ToString prints no zone. The UTC instant moves by the old offset.
                return new BigDateTimeOffset(this._localTicks, new TimeSpan()) {
                    XsType = XsTypeOption.Datetime,
                    XsTypeWithOffset = false
                };
            }
        }

        public BigDateTimeOffset UtcDateTime {
            get {
                // The same instant expressed at offset zero. The flag stays set, so ToString ends
                // with "Z".
                return new BigDateTimeOffset(this._localTicks - this._offset, new TimeSpan()) {
                    XsType = XsTypeOption.Datetime,
                    XsTypeWithOffset = true
                };
            }
        }

        /// <summary>
        /// Current local time from DateTimeOffset.Now, with the machine's current offset and form
        /// Datetime.
        /// </summary>
        public static BigDateTimeOffset Now {
            get {
                return new BigDateTimeOffset(DateTimeOffset.Now);
            }
        }

        public static BigDateTimeOffset UtcNow {
            get {
                return new BigDateTimeOffset(DateTimeOffset.UtcNow);
            }
        }

        /// <summary>
        /// Accepts, with optional XML whitespace around it, one of eight XML Schema forms, each
        /// with an optional "Z" or "±hh:mm" suffix (hour 00–14). The forms are dateTime, time,
        /// date, gYear, gMonth (--MM), gDay (---DD), gYearMonth and gMonthDay (--MM-DD). Years are
        /// at least four digits with an optional minus sign and no year 0. TryParse reads fixed
        /// group numbers from it: 34 is the zone suffix, 37 the signed hour and 39 the minutes.
        /// </summary>
        public static readonly Regex RegDateTimeOffset = new Regex("^[\\u0009\\u000A\\u000D\\u0020]*(((-?(0{3,}[1-9]\\d*|0{2,}[1-9]\\d+|0+[1-9]\\d{2,}|0*[1-9]\\d{3,}))-(0[1-9]|1[0-2])-(0[1-9]|[1-2]\\d|3[0-1])T([0-5]\\d):([0-5]\\d):([0-5]\\d(\\.\\d+)?))|(([0-5]\\d):([0-5]\\d):([0-5]\\d(\\.\\d+)?))|((-?(0{3,}[1-9]\\d*|0{2,}[1-9]\\d+|0+[1-9]\\d{2,}|0*[1-9]\\d{3,}))-(0[1-9]|1[0-2])-(0[1-9]|[1-2]\\d|3[0-1]))|(-?(0{3,}[1-9]\\d*|0{2,}[1-9]\\d+|0+[1-9]\\d{2,}|0*[1-9]\\d{3,}))|(--(0[1-9]|1[0-2]))|(---(0[1-9]|[1-2]\\d|3[0-1]))|((-?(0{3,}[1-9]\\d*|0{2,}[1-9]\\d+|0+[1-9]\\d{2,}|0*[1-9]\\d{3,}))-(0[1-9]|1[0-2]))|(--(0[1-9]|1[0-2])-(0[1-9]|[1-2]\\d|3[0-1])))((Z)|(([+-](0\\d|1[0-4])):([0-5]\\d)))?[\\u0009\\u000A\\u000D\\u0020]*$");

        public static BigDateTimeOffset operator +(BigDateTimeOffset dateTimeOffset, BigTimeSpan timeSpan) {
            // Shifts the wall-clock ticks and keeps the offset, XML form and flag. The constructor
            // checks the offset range again.
            return new BigDateTimeOffset(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset) {
                XsType = dateTimeOffset.XsType,
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset
            };
        }

        /// <returns>A BigDateTimeOffset object that is the sum of the value of this object and the BigTimeSpan object specified by the timeSpan parameter.</returns>
        public BigDateTimeOffset Add(BigTimeSpan timeSpan) {
            return new BigDateTimeOffset(_localTicks + timeSpan.Ticks, Offset) {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public static BigDateTimeOffset operator -(BigDateTimeOffset dateTimeOffset, BigTimeSpan timeSpan) {
            return new BigDateTimeOffset(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset) {
                XsType = dateTimeOffset.XsType,
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset
            };
        }

        /// <returns>A BigDateTimeOffset object whose value is the value of this BigDateTimeOffset object minus the value of the specified BigTimeSpan object.</returns>
        public BigDateTimeOffset Subtract(BigTimeSpan value) {
            return new BigDateTimeOffset(_localTicks - value.Ticks, Offset) {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        /// <summary>
        /// Returns the elapsed time between the two UTC instants, so differing offsets cancel.
        /// Example: 10:00+09:00 minus 00:00Z is 1 hour.
        /// </summary>
        public static BigTimeSpan operator -(BigDateTimeOffset left, BigDateTimeOffset right) {
            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
        }

        public BigTimeSpan Subtract(BigDateTimeOffset value) {
            return new BigTimeSpan(this._localTicks - this._offset - value._localTicks + value._offset);
        }

        /// <summary>
        /// The ticks may be fractional or negative. The form and flag are carried over unchanged.
        /// </summary>
        public BigDateTimeOffset AddTicks(BigDecimal ticks) {
            return new BigDateTimeOffset(_localTicks + ticks, Offset) {
                XsType = XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddMilliseconds(BigDecimal milliseconds)
        {
            return new BigDateTimeOffset(this._localTicks + (milliseconds * 10000L), this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddSeconds(BigDecimal seconds)
        {
            return new BigDateTimeOffset(this._localTicks + (seconds * 10000000L), this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddMinutes(BigDecimal minutes)
        {
            return new BigDateTimeOffset(this._localTicks + (minutes * 600000000L), this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddHours(BigDecimal hours)
        {
            return new BigDateTimeOffset(this._localTicks + (hours * 36000000000L), this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddDays(BigDecimal days)
        {
            return new BigDateTimeOffset(this._localTicks + (days * 864000000000L), this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
        }

        public BigDateTimeOffset AddMonths(BigInteger months)
        {
            BigInteger year = this.Year;
            // Adds the months to a 1-based month. The result can be at most 0 or greater than 12,
            // and the branches below carry the excess into the year.
            BigInteger month = this.Month + months;
            BigInteger newYear = year;
            // Example: March with -3 months gives month 0, so the year drops by 0/12 + 1 = 1 and
            // the month becomes 0 % 12 + 12 = 12. Example: January with -13 months gives -12, so
            // the year drops by 2 and the month is 12.
            if (month <= 0)
            {
                newYear = newYear - ((-month / 12) + 1);
                month = (month % 12) + 12;
                // There is no year 0, so moving from a positive year to zero or below skips one
                // more year. Example: year 1 March with -3 months gives year 0, which becomes -1
                // December.
                if ((year > 0) && (newYear <= 0))
                {
                    newYear = newYear - 1;
                }
            }
            else if (month > 12)
            {
                // Example: month 14 adds (14-1)/12 = 1 year and gives month (13 % 12) + 1 = 2.
                // Crossing from a negative year to 0 or above skips year 0 the same way.
                newYear = newYear + ((int)((month - 1) / 12));
                month = ((month - 1) % 12) + 1;
                if ((year < 0) && (newYear >= 0))
                {
                    newYear = newYear + 1;
                }
            }
            // Rebuilds the value from its fields, with the day limited to the target month's
            // length. Example: 31 January plus 1 month in year 2001 gives 28 February. The offset,
            // form and flag are kept. This constructor stops at milliseconds.
            BigDateTimeOffset newDateTimeOffset = new BigDateTimeOffset(newYear, (int)month, Math.Min(this.Day, DaysInMonthOfYear(newYear, (int)month)), this.Hour, this.Minute, this.Second, this.Millisecond, this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
            // The ticks below one millisecond, including any fraction, are restored here. They are
            // moved into [0, 10000) when negative and added straight to the new tick count.
            BigDecimal newDecananosecond = (BigDecimal)((BigInteger)this._localTicks % 10000) + this._localTicks - BigDecimal.Truncate(this._localTicks);
            if (newDecananosecond < 0)
            {
                newDecananosecond = newDecananosecond + 10000L;
            }
            newDateTimeOffset._localTicks = newDateTimeOffset._localTicks + newDecananosecond;
            return newDateTimeOffset;
        }

        private static int DaysInMonthOfYear(BigInteger year, int month)
        {
            // Negative years and years beyond 9600 use the same calendar year as the constructors.
            BigInteger y = (BigInteger.Abs(year) - 1) % 9600 + 1;
            // Maps any non-zero year onto the 1..9600 year that the constructors hand to DateTime.
            // Examples: 20000 and -20000 both use 800, and 9600 stays 9600. That keeps the day
            // limit in AddMonths and AddYears the same as the one the constructor checks.
            return global::System.DateTime.DaysInMonth((int)y, month);
        }

        public BigDateTimeOffset AddYears(BigInteger years)
        {
            BigInteger year = this.Year;
            // Skips year 0 when the sum crosses it. Example: year 2 with -2 gives 0, which becomes
            // -1, and year -1 with +1 gives 1. The day is then limited as in AddMonths, so 29
            // February becomes 28 February in a non-leap year.
            BigInteger newYear = year + years;
            if ((year > 0) && (newYear <= 0))
            {
                newYear = newYear - 1;
            }
            else if ((year < 0) && (newYear >= 0))
            {
                newYear = newYear + 1;
            }
            BigDateTimeOffset newBigDateTimeOffset = new BigDateTimeOffset(newYear, this.Month, Math.Min(this.Day, DaysInMonthOfYear(newYear, this.Month)), this.Hour, this.Minute, this.Second, this.Millisecond, this.Offset)
            {
                XsType = this.XsType,
                XsTypeWithOffset = this.XsTypeWithOffset
            };
            BigDecimal newDecananosecond = (BigDecimal)((BigInteger)this._localTicks % 10000) + this._localTicks - BigDecimal.Truncate(this._localTicks);
            if (newDecananosecond < 0)
            {
                newDecananosecond = newDecananosecond + 10000L;
            }
            newBigDateTimeOffset._localTicks = newBigDateTimeOffset._localTicks + newDecananosecond;
            return newBigDateTimeOffset;
        }

        /// <summary>
        /// Throws FormatException for null input, text the pattern rejects, or a date the calendar
        /// rejects. For a time-only value, the date comes from the current day in the parsed
        /// offset.
        /// </summary>
        public static BigDateTimeOffset Parse(string input) {
            BigDateTimeOffset bigDateTimeOffset;
            if (!TryParse(input, out bigDateTimeOffset, false)) { throw new FormatException(); }
            return bigDateTimeOffset;
        }

        public static BigDateTimeOffset Parse(string input, bool fromXAttribute) {
            BigDateTimeOffset bigDateTimeOffset;
            if (!TryParse(input, out bigDateTimeOffset, fromXAttribute)) { throw new FormatException(); }
            return bigDateTimeOffset;
        }

        public static bool TryParse(string input, out BigDateTimeOffset bigDateTimeOffset) {
            return TryParse(input, out bigDateTimeOffset, false);
        }

        /// <summary>
        /// Returns false for null input, a failed match or a date that a constructor rejects with
        /// ArgumentOutOfRangeException. Exceptions of other types propagate. fromXAttribute only
        /// affects the time-only form.
        /// </summary>
        public static bool TryParse(string input, out BigDateTimeOffset bigDateTimeOffset, bool fromXAttribute) {
            bigDateTimeOffset = default(BigDateTimeOffset);
            if (input == null) { return false; }
            Match match = RegDateTimeOffset.Match(input);
            if (!match.Success) {
                bigDateTimeOffset = default(BigDateTimeOffset);
                return false;
            }

            /* //Sample//
             * match.Groups[2].Success //Datetime
             * match.Groups[11].Success //Time
             * match.Groups[16].Success //Date
             * match.Groups[21].Success //GYear
             * match.Groups[23].Success //GMonth
             * match.Groups[25].Success //GDay
             * match.Groups[27].Success //GYearMonth
             * match.Groups[31].Success //GMonthDay */

            TimeSpan timeSpan = default(TimeSpan);
            bool datePresent;
            // datePresent is true exactly when a zone suffix matched. It becomes XsTypeWithOffset
            // on the result.
            if (match.Groups[34].Success) {
                if (match.Groups[36].Success) {
                    // Group 37 holds the signed hour, such as "-05", and gives whole hours. The
                    // minutes in group 39 are added when that hour value is zero or positive and
                    // subtracted when it is negative. Example: "-05:30" gives -5 h − 30 min. A "Z"
                    // suffix leaves the zero default.
                    timeSpan = new TimeSpan(long.Parse(match.Groups[37].Value) * 36000000000L);
                    if (timeSpan.Ticks >= 0L) {
                        timeSpan += new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000L);
                    } else {
                        timeSpan -= new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000L);
                    }
                }
                datePresent = true;
            } else {
                datePresent = false;
            }

            // Parse as XsType
            try {
            if (match.Groups[2].Success) {
                if (!datePresent) {
                    // With no zone given, the offset is the local offset that DateTimeOffset.Parse
                    // assigns to a date string that has none.
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                // Group 9 holds seconds with an optional fraction and is split into whole seconds,
                // milliseconds and sub-millisecond ticks. Example: "12.3456789" gives second 12,
                // 345.6789 ms and so millisecond 345, then 0.6789 × 10000 = 6789 ticks.
                BigDecimal decananosecond = BigDecimal.Parse(match.Groups[9].Value);
                int second = (int)BigDecimal.Truncate(decananosecond);
                decananosecond = (decananosecond - second) * 1000;
                int millisecond = (int)BigDecimal.Truncate(decananosecond);
                decananosecond = (decananosecond - millisecond) * 10000;
                bigDateTimeOffset = new BigDateTimeOffset(
                    BigInteger.Parse(match.Groups[3].Value),
                    int.Parse(match.Groups[5].Value),
                    int.Parse(match.Groups[6].Value),
                    int.Parse(match.Groups[7].Value),
                    int.Parse(match.Groups[8].Value),
                    second,
                    millisecond,
                    decananosecond,
                    timeSpan) {
                        XsType = XsTypeOption.Datetime,
                        XsTypeWithOffset = datePresent
                    };
            } else if (match.Groups[11].Success) {
                if (!datePresent) {
                    // A time-only string has no date. Without a zone it takes the local offset
                    // that parsing a bare time of day yields.
                    timeSpan = DateTimeOffset.Parse("16:00:00").Offset;
                }
                DateTimeOffset nowDateTime = DateTimeOffset.Now;
                // The date part is today's date. It is taken in the parsed offset unless the text
                // came from an XML attribute, in which case the machine's local current date is
                // used.
                if (!fromXAttribute) {
                    nowDateTime = nowDateTime.ToOffset(timeSpan);
                }
                BigDecimal decananosecond = BigDecimal.Parse(match.Groups[14].Value);
                int second = (int)BigDecimal.Truncate(decananosecond);
                decananosecond = (decananosecond - second) * 1000;
                int millisecond = (int)BigDecimal.Truncate(decananosecond);
                decananosecond = (decananosecond - millisecond) * 10000;
                bigDateTimeOffset = new BigDateTimeOffset(
                    nowDateTime.Year, nowDateTime.Month,
                    nowDateTime.Day, int.Parse(match.Groups[12].Value),
                    int.Parse(match.Groups[13].Value),
                    second,
                    millisecond,
                    decananosecond,
                    timeSpan) {
                        XsType = XsTypeOption.Time,
                        XsTypeWithOffset = datePresent
                    };

            } else if (match.Groups[16].Success) {
                if (!datePresent) {
                    // Date form: midnight of the given date, with the local offset when no zone is
                    // written.
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                bigDateTimeOffset = new BigDateTimeOffset(
                    BigInteger.Parse(match.Groups[17].Value),
                    int.Parse(match.Groups[19].Value),
                    int.Parse(match.Groups[20].Value),
                    0, 0, 0, 0,
                    timeSpan) {
                        XsType = XsTypeOption.Date,
                        XsTypeWithOffset = datePresent
                    };

            } else if (match.Groups[21].Success) {
                if (!datePresent) {
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                // gYear is stored as 1 January of that year. ToString with form GYear prints only
                // the year.
                bigDateTimeOffset = new BigDateTimeOffset(
                    BigInteger.Parse(match.Groups[21].Value),
                    1, 1, 0, 0, 0, 0,
                    timeSpan) {
                        XsType = XsTypeOption.GYear,
                        XsTypeWithOffset = datePresent
                    };

            } else if (match.Groups[23].Success) {
                if (!datePresent) {
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                // gMonth and gDay are stored in year 1, and gMonthDay also uses year 1. A day that
                // year 1 lacks, such as --02-29, fails with a false result.
                bigDateTimeOffset = new BigDateTimeOffset(1, int.Parse(match.Groups[24].Value), 1, 0, 0, 0, 0, timeSpan) {
                    XsType = XsTypeOption.GMonth,
                    XsTypeWithOffset = datePresent
                };

            } else if (match.Groups[25].Success) {
                if (!datePresent) {
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                bigDateTimeOffset = new BigDateTimeOffset(1, 1, int.Parse(match.Groups[26].Value), 0, 0, 0, 0, timeSpan) {
                    XsType = XsTypeOption.GDay,
                    XsTypeWithOffset = datePresent
                };

            } else if (match.Groups[27].Success) {
                if (!datePresent) {
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                bigDateTimeOffset = new BigDateTimeOffset(
                    BigInteger.Parse(match.Groups[28].Value),
                    int.Parse(match.Groups[30].Value),
                    1, 0, 0, 0, 0,
                    timeSpan) {
                        XsType = XsTypeOption.GYearMonth,
                        XsTypeWithOffset = datePresent
                    };

            } else {
                if (!datePresent) {
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                }
                bigDateTimeOffset = new BigDateTimeOffset(
                    1,
                    int.Parse(match.Groups[32].Value),
                    int.Parse(match.Groups[33].Value),
                    0, 0, 0, 0,
                    timeSpan) {
                        XsType = XsTypeOption.GMonthDay,
                        XsTypeWithOffset = datePresent
                    };

            }
            } catch (ArgumentOutOfRangeException) {
                // Reached when DateTime rejects the parts, for example "2001-02-30" or an hour of
                // 24 or more, which the pattern still allows.
                bigDateTimeOffset = default(BigDateTimeOffset);
                return false;
            }
            return true;
        }

        public override string ToString() {
            // Dispatches on XsType and the offset flag. A default instance prints
            // "0001-01-01T00:00:00".
            if (XsType == XsTypeOption.Datetime) {
                if (!XsTypeWithOffset) {
                    return this.ToStringDateTime();
                } else {
                    return ToStringDateTimeOffset();
                }
            } else if (XsType == XsTypeOption.Time) {
                if (XsTypeWithOffset) {
                    return ToStringTimeOffset();
                } else {
                    return ToStringTime();
                }

            } else if (XsType == XsTypeOption.Date) {
                if (XsTypeWithOffset) {
                    return ToStringDateOffset();
                } else {
                    return ToStringDate();
                }

            } else if (XsType == XsTypeOption.GYearMonth) {
                if (XsTypeWithOffset) {
                    return ToStringGYearMonthOffset();
                } else {
                    return ToStringGYearMonth();
                }

            } else if (XsType == XsTypeOption.GMonthDay) {
                if (XsTypeWithOffset) {
                    return ToStringGMonthDayOffset();
                } else {
                    return ToStringGMonthDay();
                }

            } else if (XsType == XsTypeOption.GYear) {
                if (XsTypeWithOffset) {
                    return ToStringGYearOffset();
                } else {
                    return ToStringGYear();
                }

            } else if (XsType == XsTypeOption.GMonth) {
                if (XsTypeWithOffset) {
                    return ToStringGMonthOffset();
                } else {
                    return ToStringGMonth();
                }

            } else if (XsType == XsTypeOption.GDay) {
                if (XsTypeWithOffset) {
                    return ToStringGDayOffset();
                } else {
                    return ToStringGDay();
                }
            }
            // Reached only if XsType holds a number outside the enum.
            throw new ApplicationException();
        }

        public string ToStringOffset() {
            StringBuilder stringBuilder = new StringBuilder(6);
            // Any zero offset prints "Z" when the flag is set. Otherwise the sign is followed by
            // zero-padded hours and minutes. Example: -5:30 prints "-05:30".
            if (_offset == 0) {
                stringBuilder.Append('Z');
            } else {
                long offset = _offset;
                if (offset < 0) {
                    stringBuilder.Append('-');
                    offset = -offset;
                } else {
                    stringBuilder.Append('+');
                }

                // The offset is positive at this point. Taking the remainder within a day gives
                // hours, and the remainder within an hour gives minutes.
                int temp = (int)(offset % 864000000000L / 36000000000L);
                if (temp < 10) { stringBuilder.Append('0'); }
                stringBuilder.Append(temp);
                stringBuilder.Append(':');

                temp = (int)(offset % 36000000000L / 600000000L);
                if (temp < 10) { stringBuilder.Append('0'); }
                stringBuilder.Append(temp);
            }
            return stringBuilder.ToString();
        }

        public string ToStringTime() {
            StringBuilder stringBuilder = new StringBuilder(22);

            int temp = Hour;
            if (temp < 10) { stringBuilder.Append('0'); }
            stringBuilder.Append(temp);
            stringBuilder.Append(':');
            temp = Minute;
            if (temp < 10) { stringBuilder.Append('0'); }
            stringBuilder.Append(temp);
            stringBuilder.Append(':');
            // Seconds within the minute, including any fraction, are appended as the BigDecimal
            // prints them. A negative remainder is moved up by one minute first.
            BigDecimal after = _localTicks - BigDecimal.Truncate(_localTicks / 600000000L) * 600000000L;
            if (after.Sign < 0) {
                after += 600000000L;
            }
            after /= 10000000L;
            if (after < 10) {
                stringBuilder.Append('0');
            }
            stringBuilder.Append(after);

            return stringBuilder.ToString();
        }

        public string ToStringTimeOffset() {
            return ToStringTime() + ToStringOffset();
        }

        public string ToStringGYear () {
            StringBuilder stringBuilder = new StringBuilder(5);
            // The year is zero-padded to at least four digits with a leading minus when negative.
            // Example: -5 prints "-0005" and 12345 prints "12345".
            BigInteger yyyy = Year;
            if (yyyy < 0) {
                stringBuilder.Append('-');
                yyyy = -yyyy;
            }
            if (yyyy < 1000) { stringBuilder.Append('0'); }
            if (yyyy < 100) { stringBuilder.Append('0'); }
            if (yyyy < 10) { stringBuilder.Append('0'); }
            stringBuilder.Append(yyyy);
            return stringBuilder.ToString();
        }

        public string ToStringGYearOffset() {
            return ToStringGYear() + ToStringOffset();
        }

        /// <summary>
        /// Example: month 5 prints "--05". The gMonthDay and gDay forms start from the same dashes.
        /// </summary>
        public string ToStringGMonth() {
            int MM = Month;
            if (MM < 10) {
                return String.Format("--0{0}", MM);
            } else {
                return String.Format("--{0}", MM);
            }

        }

        public string ToStringGMonthOffset() {
            return ToStringGMonth() + ToStringOffset();
        }

        public string ToStringGDay() {
            int DD = Day;
            if (DD < 10) {
                return String.Format("---0{0}", DD);
            } else {
                return String.Format("---{0}", DD);
            }
        }

        public string ToStringGDayOffset() {
            return ToStringGDay() + ToStringOffset();
        }

        public string ToStringGYearMonth() {
            int MM = Month;
            if (MM < 10) {
                return String.Format("{0}-0{1}", ToStringGYear(), MM);
            } else {
                return String.Format("{0}-{1}", ToStringGYear(), MM);
            }
        }

        public string ToStringGYearMonthOffset() {
            return ToStringGYearMonth() + ToStringOffset();
        }

        public string ToStringGMonthDay() {
            int DD = Day;
            if (DD < 10) {
                return String.Format("{0}-0{1}", ToStringGMonth(), DD);
            } else {
                return String.Format("{0}-{1}", ToStringGMonth(), DD);
            }
        }

        public string ToStringGMonthDayOffset() {
            return ToStringGMonthDay() + ToStringOffset();
        }

        public string ToStringDate() {
            int DD = Day;
            if (DD < 10) {
                return String.Format("{0}-0{1}", ToStringGYearMonth(), DD);
            } else {
                return String.Format("{0}-{1}", ToStringGYearMonth(), DD);
            }
        }

        public string ToStringDateOffset() {
            return ToStringDate() + ToStringOffset();
        }

        public string ToStringDateTime() {
            return String.Format("{0}T{1}", ToStringDate(), ToStringTime());
        }

        public string ToStringDateTimeOffset() {
            return ToStringDateTime() + ToStringOffset();
        }

        /// <summary>
        /// Compares the value of this instance with the value of the specified <see cref="BigDateTimeOffset"/>instance.
        /// </summary>
        /// <param name="other">A BigDateTimeOffset instance to compare with this instance.</param>
        public int CompareTo(BigDateTimeOffset other) {
            // Orders values by UTC instant. Two values with different offsets that name the same
            // moment compare as 0.
            return (this._localTicks - this._offset).CompareTo(other._localTicks - other._offset);
        }

        /// <summary>
        /// null sorts before every value. Any other non-BigDateTimeOffset object throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(Object obj) {
            if (obj == null) { return 1; }
            if (obj is BigDateTimeOffset) {
                return CompareTo((BigDateTimeOffset)obj);
            } else {
                throw new ArgumentException("Object must be of type BigDateTimeOffset");
            }
        }

        public static int Compare(BigDateTimeOffset first, BigDateTimeOffset second) {
            return first.CompareTo(second);
        }

        /// <summary>
        /// Stricter than ==. It requires the same local ticks, the same offset and the same offset
        /// flag. XsType is not compared.
        /// </summary>
        public bool EqualsExact(BigDateTimeOffset other) {
            if (other._localTicks.Equals(this._localTicks)) {
                if (other._offset.Equals(this._offset)) {
                    return other.XsTypeWithOffset.Equals(this.XsTypeWithOffset);
                }
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the value of this instance is equal to the value of the specified <see cref="BigDateTimeOffset"/>instance.
        /// </summary>
        /// <param name="other">A BigDateTimeOffset instance used to determine whether this date is equal to another date.</param>
        public bool Equals(BigDateTimeOffset other) {
            // Instant equality. Example: 09:00+09:00 equals 00:00Z, even though EqualsExact is
            // false for them.
            return this == other;
        }

        public override bool Equals(object obj) {
            return obj != null && obj is BigDateTimeOffset && Equals((BigDateTimeOffset)obj);
        }

        public static bool Equals(BigDateTimeOffset first, BigDateTimeOffset second) {
            return first.Equals(second);
        }

        /// <summary>
        /// Every comparison operator compares local ticks minus offset, which is the same value
        /// UtcTicks returns.
        /// </summary>
        public static bool operator ==(BigDateTimeOffset left, BigDateTimeOffset right)      => (left._localTicks - left._offset) == (right._localTicks - right._offset);
        public static bool operator !=(BigDateTimeOffset left, BigDateTimeOffset right)      => (left._localTicks - left._offset) != (right._localTicks - right._offset);
        public static bool operator >(BigDateTimeOffset left, BigDateTimeOffset right)       => (left._localTicks - left._offset) >  (right._localTicks - right._offset);
        public static bool operator >=(BigDateTimeOffset left, BigDateTimeOffset right)      => (left._localTicks - left._offset) >= (right._localTicks - right._offset);
        public static bool operator <(BigDateTimeOffset left, BigDateTimeOffset right)       => (left._localTicks - left._offset) <  (right._localTicks - right._offset);
        public static bool operator <=(BigDateTimeOffset left, BigDateTimeOffset right)      => (left._localTicks - left._offset) <= (right._localTicks - right._offset);

        /// <summary>
        /// Both implicit conversions give form Datetime with the offset flag set. For DateTime, the
        /// offset follows the Kind rule of the DateTime constructor.
        /// </summary>
        public static implicit operator BigDateTimeOffset(DateTime dateTime)                {return new BigDateTimeOffset(dateTime);}
        public static implicit operator BigDateTimeOffset(DateTimeOffset dateTimeOffset)    {return new BigDateTimeOffset(dateTimeOffset);}
        public static explicit operator DateTime(BigDateTimeOffset bigDateTimeOffset) {
            // Uses the local ticks and drops the offset. DateTime itself throws
            // ArgumentOutOfRangeException for negative counts or counts past year 9999.
            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks) { throw new ArgumentOutOfRangeException(); }
            return new DateTime(((long)bigDateTimeOffset._localTicks));
        }
        /// <summary>
        /// Keeps both the local ticks and the offset. DateTimeOffset itself rejects ticks outside
        /// its range.
        /// </summary>
        public static explicit operator DateTimeOffset(BigDateTimeOffset bigDateTimeOffset) {
            if (bigDateTimeOffset.Ticks < long.MinValue || long.MaxValue < bigDateTimeOffset.Ticks) { throw new ArgumentOutOfRangeException(); }
            return new DateTimeOffset((long)bigDateTimeOffset.Ticks, bigDateTimeOffset.Offset);
        }

        /// <summary>
        /// Parses the attribute's text in attribute mode. A null attribute gives null text, and
        /// Parse then throws FormatException.
        /// </summary>
        public static explicit operator BigDateTimeOffset(XAttribute dateTimeOffset) {return BigDateTimeOffset.Parse((string)dateTimeOffset, true);}
        /// <summary>
        /// The nullable variant returns null for a missing attribute instead of throwing.
        /// </summary>
        public static explicit operator BigDateTimeOffset?(XAttribute dateTimeOffset) {return (BigDateTimeOffset?)(dateTimeOffset == null ? null : (BigDateTimeOffset?)BigDateTimeOffset.Parse((string)dateTimeOffset, true));}
        
        /// <summary>
        /// The conversion yields UTC ticks, not local ticks.
        /// </summary>
        public static explicit operator BigDecimal(BigDateTimeOffset bigDateTimeOffset) {return bigDateTimeOffset.UtcTicks;}
        
        /// <summary>
        /// Based on UtcTicks, so values that == treats as equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            return this.UtcTicks.GetHashCode();
        }
        public BigDateTimeOffset ToLocalTime()
        {
            // The ticks are reduced by whole 9600-year cycles so the platform can find the local
            // offset for an equivalent date inside DateTime's range. Negative ticks and the first
            // day, whose UTC time may fall before year 1, are moved up by one cycle. The shift
            // itself is applied to the full value.
            long cycleTicks = (long)((BigInteger)this._localTicks % 3029467392000000000L);
            // BigInteger % keeps the sign, so negative remainders and those within the first day
            // are moved into the range [one day, cycle + one day).
            if (cycleTicks < 864000000000L) { cycleTicks += 3029467392000000000L; }
            DateTimeOffset dateTimeOffset = new DateTimeOffset(cycleTicks, this.Offset).ToLocalTime();
            // The offset found for the equivalent date is applied to the full UTC value. Example:
            // with a +09:00 zone, 00:00Z becomes 09:00+09:00.
            return new BigDateTimeOffset(this._localTicks - this._offset + dateTimeOffset.Offset.Ticks, dateTimeOffset.Offset);
        }
        public BigDateTimeOffset ToOffset(TimeSpan offset)
        {
            // The same instant at a new offset. Example: 09:00+09:00 with ToOffset(0) becomes
            // 00:00+00:00. Unlike the arithmetic members, the result resets the form to Datetime
            // with an offset.
            return new BigDateTimeOffset(this._localTicks - this._offset + offset.Ticks, offset);
        }
        public BigDateTimeOffset ToUniversalTime()
        {
            // The same instant at offset zero, so ToString ends with "Z".
            return new BigDateTimeOffset(this._localTicks - this._offset, new TimeSpan());
        }
    }
}
