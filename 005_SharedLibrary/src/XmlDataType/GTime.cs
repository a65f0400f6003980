using System;
using System.Numerics;
using System.Text;
using System.Xml.Linq;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// Class for manipulating time data.
    /// Comparison operations use the value expressed in UTC.
    /// </summary>
    [Serializable]
    public struct GTime : IComparable, IComparable<GTime>, IEquatable<GTime>
    {
        /// <summary>
        /// Error message used when the argument is out of the range of time data in the day.
        /// </summary>
        private const string ArgumentOutOfRangeExceptionTicksPar = "ticks";

        /// <summary>
        /// Error message used when the arguments are out of the range of time in the day.
        /// </summary>
        private const string ArgumentExceptionTicksOutOffRange =
            "Ticks must be within 0 and 24h00.";

        /// <summary>
        /// Error message used when the argument is out of the time offset range.
        /// </summary>
        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";

        /// <summary>
        /// Error message used when the argument is out of the time offset range.
        /// </summary>
        private const string ArgumentExceptionOffsetOutOffRange =
            "Offset must be within plus or minus 15 hours.";

        /// <summary>
        /// Value of the time data in units of ticks.
        /// </summary>
        private readonly BigDecimal _localTicks;

        /// <summary>
        /// Time difference value in ticks units.
        /// </summary>
        private readonly long _offset;

        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Time;

        /// <summary>
        /// Indicates whether time zone information is present in the character representation in XML.
        /// </summary>
        public bool XsTypeWithOffset;

        public GTime(DateTime dateTime)
        {
            var init = dateTime.Kind == DateTimeKind.Utc;
            // Any Kind other than Utc, including Unspecified, takes the machine's offset for that
            // date, and that offset is not range-checked.
            _offset = init ? 0L : TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;
            _localTicks = dateTime.TimeOfDay.Ticks;
            XsTypeWithOffset = true;
        }

        public GTime(DateTime dateTime, TimeSpan offset)
        {
            // One hour is 36,000,000,000 ticks, so the inclusive bounds are ±540,000,000,000
            // ticks.
            if (offset.Ticks < -15L * 36000000000L || 15L * 36000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                    ArgumentExceptionOffsetOutOffRange);
            _localTicks = dateTime.TimeOfDay.Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// The offset comes straight from DateTimeOffset, which keeps offsets within ±14 hours, so
        /// no range check is made.
        /// </summary>
        public GTime(DateTimeOffset dateTimeOffset)
        {
            _localTicks = dateTimeOffset.TimeOfDay.Ticks;
            _offset = dateTimeOffset.Offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GTime(GTime gTime)
        {
            _localTicks = gTime._localTicks;
            _offset = gTime._offset;
            XsTypeWithOffset = gTime.XsTypeWithOffset;
        }

        /// <summary>
        /// Creates a structure.
        /// Corresponds to relative time calculation.
        /// </summary>
        /// <param name="ticks">Time normalized from time zero.</param>
        /// <param name="offset">The offset must be between -15 hours and 15 hours.</param>
        public GTime(BigDecimal ticks, TimeSpan offset)
        {
            // Valid ticks lie in [0, 864,000,000,000), so 24:00 itself is rejected.
            if (ticks < BigDecimal.Zero || 24L * 36000000000L <= ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionTicksPar,
                    ArgumentExceptionTicksOutOffRange);
            if (offset.Ticks < -15L * 36000000000L || 15L * 36000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                    ArgumentExceptionOffsetOutOffRange);
            _localTicks = ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GTime(TimeSpan offset, int hour, int minute, int second)
        {
            if (offset.Ticks < -15L * 36000000000L || 15L * 36000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                    ArgumentExceptionOffsetOutOffRange);
            // Year 1, day 1 starts at tick 0, so the Ticks value is just the time of day. The
            // DateTime constructor also rejects an hour, minute or second out of range with
            // ArgumentOutOfRangeException.
            _localTicks = new DateTime(1, 1, 1, hour, minute, second).Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GTime(TimeSpan offset, int hour, int minute, int second, int millisecond)
        {
            if (offset.Ticks < -15L * 36000000000L || 15L * 36000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                    ArgumentExceptionOffsetOutOffRange);
            _localTicks = new DateTime(1, 1, 1, hour, minute, second, millisecond).Ticks;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        public GTime(TimeSpan offset, int hour, int minute, int second,
            int millisecond, BigDecimal decananosecond)
        {
            if (offset.Ticks < -15L * 36000000000L || 15L * 36000000000L < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar,
                    ArgumentExceptionOffsetOutOffRange);
            // This allows only values below one millisecond, which is 10000 ticks.
            if(decananosecond < 0 || 10000 <= decananosecond)
                throw new ArgumentOutOfRangeException("decananosecond",
                    ArgumentExceptionOffsetOutOffRange);
            // decananosecond may be fractional, so the stored ticks can hold precision below one
            // tick.
            _localTicks = new DateTime(1, 1, 1, hour, minute, second, millisecond).Ticks + decananosecond;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// Gets a value that represents the difference from UTC time. min:-15h max:15h
        /// </summary>
        public TimeSpan Offset
        {
            get { return new TimeSpan(_offset); }
        }

        /// <summary>
        /// Gets the normalized value of the time from the time zero.
        /// </summary>
        public BigDecimal Ticks
        {
            get { return _localTicks; }
        }

        /// <summary>
        /// Get the normalized value from the time zero expressed in UTC time.
        /// </summary>
        public BigDecimal UtcTicks
        {
            // The result is not brought back into one day. For example, 01:00 at +09:00 gives -8
            // h, which is -288,000,000,000 ticks.
            get { return _localTicks - _offset; }
        }

        /// <summary>
        /// Gets the ticks below the millisecond component expressed in local time.
        /// </summary>
        public BigDecimal Decananosecond
        {
            get
            {
                // This takes the fraction of a millisecond and scales it back to ticks. For
                // example, 12,345,678.9 ticks / 10000 = 1234.56789, whose fraction × 10000 =
                // 5678.9.
                var decananoSecond = _localTicks/10000L;
                decananoSecond = decananoSecond - BigDecimal.Truncate(decananoSecond);
                decananoSecond *= 10000L;
                // A negative tick value would leave a negative remainder; adding 10000 brings it
                // back into [0, 10000).
                if (decananoSecond.Sign < 0)
                    decananoSecond += 10000L;
                return decananoSecond;
            }
        }

        /// <summary>
        /// Gets the millisecond component of the date expressed in local time.
        /// </summary>
        public int Millisecond
        {
            get
            {
                // The value is reduced modulo one second (10,000,000 ticks), then converted to
                // milliseconds. For example, 12,345,678 ticks gives 2,345,678, and / 10000 =
                // 234.5678, which truncates to 234.
                var millisecond = _localTicks
                                  - BigDecimal.Truncate(_localTicks/10000000L)*10000000L;
                if (millisecond.Sign < 0) millisecond += 10000000L;
                millisecond /= 10000L;
                return (int) BigDecimal.Truncate(millisecond);
            }
        }

        /// <summary>
        /// Gets the second component of the local time.
        /// </summary>
        public int Second
        {
            get
            {
                // The value is reduced modulo one minute (600,000,000 ticks), then divided by
                // 10,000,000 ticks per second. For example, 12,345,678 ticks gives 1 second.
                var second = _localTicks
                             - BigDecimal.Truncate(_localTicks/600000000L)*600000000L;
                if (second.Sign < 0) second += 600000000L;
                second /= 10000000L;
                return (int) BigDecimal.Truncate(second);
            }
        }

        /// <summary>
        /// Gets the minute component of the local time.
        /// </summary>
        public int Minute
        {
            get
            {
                // The value is reduced modulo one hour (36,000,000,000 ticks), then divided by
                // 600,000,000 ticks per minute.
                var minute = _localTicks
                             - BigDecimal.Truncate(_localTicks/36000000000L)*36000000000L;
                if (minute.Sign < 0) minute += 36000000000L;
                minute /= 600000000L;
                return (int) BigDecimal.Truncate(minute);
            }
        }

        /// <summary>
        /// Gets the hour component of the date expressed in local time.
        /// </summary>
        public int Hour
        {
            get
            {
                // The value is reduced modulo one day (864,000,000,000 ticks), then divided by one
                // hour. For example, 972,000,000,000 ticks (one day plus 3 h) gives 3.
                var hour = _localTicks
                           - BigDecimal.Truncate(_localTicks/864000000000L)*864000000000L;
                if (hour.Sign < 0) hour += 864000000000L;
                hour /= 36000000000L;
                return (int) BigDecimal.Truncate(hour);
            }
        }

        /// <summary>
        /// Returns day 0.
        /// </summary>
        public int Day
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns month 0.
        /// </summary>
        public int Month
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns year 0.
        /// </summary>
        public BigInteger Year
        {
            // Because Year, Month and Day are fixed at 0, ToStringGYear gives "0000",
            // ToStringGMonth gives "--00", ToStringGDay gives "---00" and ToStringDate gives
            // "0000-00-00".
            get { return 0L; }
        }

        /// <summary>
        /// Gets the TimeOfDay component of the local time.
        /// </summary>
        public GTime TimeOfDay
        {
            // Since this is a struct, the result is a copy and changing its flag does not affect
            // this value.
            get { return this; }
        }

        /// <summary>
        /// Returns the day of the week as 1:Monday.
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get { return DayOfWeek.Monday; }
        }

        /// <summary>
        /// Returns the day of the year as 1.
        /// </summary>
        public int DayOfYear
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets a date of year 0 with the same offset.
        /// </summary>
        public GDate Date
        {
            get { return new GDate(0, new TimeSpan(_offset)); }
        }

        /// <summary>
        /// Gets the date and time expressed in local time.
        /// </summary>
        public GDateTime LocalDateTime
        {
            get
            {
                // The offset used is the machine's offset at the current moment, not one tied to
                // any date of this value.
                var offset = DateTimeOffset.Now.Offset;
                var localTicks = _localTicks - _offset + offset.Ticks;
                // The value is wrapped by one day in either direction. For example, 23:00Z on a
                // machine at +09:00 gives 32 h, which becomes 08:00.
                if (localTicks < 0)
                    return new GDateTime(localTicks + (24L * 36000000000L), offset) {XsTypeWithOffset = true};
                if (24L * 36000000000L <= localTicks)
                    return new GDateTime(localTicks - (24L * 36000000000L), offset) {XsTypeWithOffset = true};
                return new GDateTime(localTicks, offset) {XsTypeWithOffset = true};
            }
        }

        /// <summary>
        /// Gets the time as expressed, without a time zone.
        /// </summary>
        public GDateTime DateTime
        {
            get { return new GDateTime(_localTicks, new TimeSpan()) {XsTypeWithOffset = false}; }
        }

        /// <summary>
        /// Gets the UTC time.
        /// </summary>
        public GDateTime UtcDateTime
        {
            // The UTC difference is passed on as is, without wrapping into a day, so it may be
            // negative or reach 24 h or more.
            get { return new GDateTime(_localTicks - _offset, new TimeSpan()) { XsTypeWithOffset = true }; }
        }

        /// <summary>
        /// Gets the current date and time.
        /// </summary>
        public static GTime Now
        {
            // Only the time of day and the current local offset are kept; the date is discarded.
            get { return new GTime(DateTimeOffset.Now); }
        }

        /// <summary>
        /// Gets the current date and time from the UTC time.
        /// </summary>
        public static GTime UtcNow
        {
            // The offset is always zero here, so ToStringOffset writes "Z".
            get { return new GTime(DateTimeOffset.UtcNow); }
        }

        /// <summary>
        /// Adds the given time span to the time.
        /// The offset value of the return value is the same as that of the left operand.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static GDateTime operator +(GTime dateTimeOffset, BigTimeSpan timeSpan)
        {
            // The result is a GDateTime, not a GTime. It keeps the left operand's offset and flag,
            // and sums past 24 h are not wrapped here.
            return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset)
            {
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset
            };
        }

        /// <summary>
        /// Adds the given time span to the time.
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public GDateTime Add(BigTimeSpan timeSpan)
        {
            return new GDateTime(_localTicks + timeSpan.Ticks, Offset) {XsTypeWithOffset = this.XsTypeWithOffset};
        }

        /// <summary>
        /// Subtracts the given time span from the time.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static GDateTime operator -(GTime dateTimeOffset, BigTimeSpan timeSpan)
        {
            return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset)
            {
                XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset
            };
        }

        /// <summary>
        /// Subtracts the given time span from the time.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public GDateTime Subtract(BigTimeSpan value)
        {
            return new GDateTime(_localTicks - value.Ticks, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Subtracts the time in ticks expressed in UTC time.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static BigTimeSpan operator -(GTime left, GTime right)
        {
            // The difference is between UTC values. For example, 10:00+09:00 minus 01:00Z is zero.
            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
        }

        /// <summary>
        /// Subtracts the given time, both expressed in UTC time.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public BigTimeSpan Subtract(GTime value)
        {
            return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);
        }

        /// <summary>
        /// Add ticks to the time in the local time.
        /// </summary>
        /// <param name="ticks"></param>
        /// <returns></returns>
        public GDateTime AddTicks(BigDecimal ticks)
        {
            return new GDateTime(_localTicks + ticks, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Add millisecond ticks to the time in the local time.
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            return new GDateTime(_localTicks + milliseconds*10000L, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Add the number of secondses in ticks to the time in the local time.
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public GDateTime AddSeconds(BigDecimal seconds)
        {
            return new GDateTime(_localTicks + seconds*10000000L, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Add the number of minutes in ticks to the time in the local time.
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public GDateTime AddMinutes(BigDecimal minutes)
        {
            return new GDateTime(_localTicks + minutes*600000000L, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Add the number of hours in ticks to the time in the local time.
        /// </summary>
        /// <param name="hours"></param>
        /// <returns></returns>
        public GDateTime AddHours(BigDecimal hours)
        {
            return new GDateTime(_localTicks + hours*36000000000L, Offset) {XsTypeWithOffset = XsTypeWithOffset};
        }

        /// <summary>
        /// Add the number of days in ticks to the time in the local time.
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public GDateTime AddDays(BigDecimal days)
        {
            return new GDateTime(_localTicks + days*864000000000L, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }

        /// <summary>
        /// Add the number of months in ticks to the time in the local time.
        /// </summary>
        /// <param name="months"></param>
        /// <returns></returns>
        public GDateTime AddMonths(BigInteger months)
        {
            // Year is always 0, so neither of the year-zero adjustments below can run. For
            // example, months = 14 gives year 1, month 2.
            var years = Year;
            var month = Month + months;
            var dstYear = years;
            if (month <= 0)
            {
                dstYear -= -month/12 + 1;
                month = month%12 + 12;
                // -1 -> 0, -2 -> -1, ...
                if (years > 0 && dstYear <= 0) --dstYear;
            }
            // 13 -> 1, 14 -> 2, ...
            else if (12 < month)
            {
                // The explicit BigInteger-to-int conversion throws OverflowException when the
                // month count exceeds the int range.
                dstYear += (int) ((month - 1)/12);
                month = (month - 1)%12 + 1;
                // -1 -> 0, -2 -> -1, ...
                if (years < 0 && dstYear >= 0) ++dstYear;
            }
            // Day, Hour, Minute, Second and Millisecond are passed as whole numbers, so the ticks
            // below a millisecond are lost here and restored below.
            var converted = new GDateTime(Offset, dstYear, (int) month, Day, Hour, Minute, Second, Millisecond)
            {
                XsTypeWithOffset = XsTypeWithOffset
            };
            // This is the part below a millisecond: the whole-tick remainder modulo 10000 plus the
            // fraction below one tick. For example, 12,345,678.25 ticks gives 5678 + 0.25 =
            // 5678.25. It is added back because the GDateTime constructor above takes only whole
            // milliseconds.
            var subTicks = ((BigDecimal) ((BigInteger) _localTicks%10000L) + _localTicks - BigDecimal.Truncate(_localTicks));
            if (subTicks < 0) subTicks += 10000L;
            return new GDateTime(converted.Ticks + subTicks, converted.Offset);
        }

        /// <summary>
        /// Add the number of years in ticks to the time in the local time.
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        public GDateTime AddYears(BigInteger years)
        {
            // Year is always 0, so neither branch below applies and dstYear equals years.
            var localYear = Year;
            var dstYear = localYear + years;
            // -1 -> 0, -2 -> -1, ...
            if (localYear > 0 && dstYear <= 0) --dstYear;
            // 0 -> 1, -1 -> -2, ...
            else if (localYear < 0 && dstYear >= 0) ++dstYear;
            var converted = new GDateTime(Offset, dstYear, Month, Day, Hour, Minute, Second, Millisecond)
            {
                XsTypeWithOffset = XsTypeWithOffset
            };
            var subTicks = ((BigDecimal) ((BigInteger) _localTicks%10000L) + _localTicks - BigDecimal.Truncate(_localTicks));
            if (subTicks < 0) subTicks += 10000L;
            return new GDateTime(converted.Ticks + subTicks, converted.Offset);
        }

        /// <summary>
        /// Parse given time string to the time.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static GTime Parse(string input)
        {
            if (TryParse(input, out var result)) return result;
            throw new FormatException();
        }
        /// <summary>
        /// Parse given time string to the time.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static GTime Parse(string input, bool fromXAttribute)
        {
            if (TryParse(input, out var result, fromXAttribute)) return result;
            throw new FormatException();
        }

        /// <summary>
        /// Attempts to convert the given time string to time. Returns true if the conversion is successful and false if it fails.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="bigDateTimeOffset"></param>
        /// <returns></returns>
        public static bool TryParse(string input, out GTime bigDateTimeOffset)
        {
            return TryParse(input, out bigDateTimeOffset, false);
        }
        /// <summary>
        /// Attempts to convert the given time string to time. Returns true if the conversion is successful and false if it fails.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="bigDateTimeOffset"></param>
        /// <returns></returns>
        public static bool TryParse(string input, out GTime bigDateTimeOffset, bool fromXAttribute)
        {
            // The out value must be set before any return, so failures yield default(GTime), whose
            // flag is false.
            bigDateTimeOffset = default(GTime);
            if (input == null) return false;
            var match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!match.Success)
            {
                bigDateTimeOffset = default(GTime);
                return false;
            }
            var newOffset = default(TimeSpan);
            // Determine how to handle the time difference
            bool hasOffset;
            // When group 34 matches but group 36 does not, the offset stays zero yet is still
            // marked as present.
            if (match.Groups[34].Success)
            {
                if (match.Groups[36].Success)
                {
                    newOffset = new TimeSpan(long.Parse(match.Groups[37].Value) * 36000000000L);
                    // With a negative hour value the minutes are subtracted rather than added, so
                    // hours -5 and minutes 30 give -5:30 instead of -4:30.
                    if (newOffset.Ticks < 0)
                        newOffset -= new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000L);
                    else
                        newOffset += new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000L);
                }
                hasOffset = true;
            }
            else
                hasOffset = false;
            // A match without group 11 is rejected here, so text that the shared pattern accepts
            // can still make this method return false.
            if (match.Groups[11].Success)
            {
                if (!hasOffset) // If the time zone does not exist, use the local offset.
                {
                    // With no zone in the text, the machine's local offset is used. A zone-less
                    // string parses as local time on the current date, so the offset depends on
                    // the machine and on today's daylight-saving state, not on any date in the
                    // input.
                    newOffset = DateTimeOffset.Parse("16:00:00").Offset;
                }
                // This splits the seconds text into whole seconds, milliseconds and
                // sub-millisecond ticks. For example, "05.1234567" gives second 5, then 0.1234567
                // × 1000 = 123.4567 gives millisecond 123, then 0.4567 × 10000 = 4567 ticks.
                // Digits beyond the seventh stay as a fraction of a tick.
                var secondsAndFractionalSeconds = BigDecimal.Parse(match.Groups[14].Value);
                var second = (int) BigDecimal.Truncate(secondsAndFractionalSeconds);
                secondsAndFractionalSeconds -= second;
                secondsAndFractionalSeconds *= 1000;
                var millisecond = (int) BigDecimal.Truncate(secondsAndFractionalSeconds);
                secondsAndFractionalSeconds -= millisecond;
                secondsAndFractionalSeconds *= 10000;
                bigDateTimeOffset = new GTime(newOffset, int.Parse(match.Groups[12].Value),
                    int.Parse(match.Groups[13].Value), second, millisecond, secondsAndFractionalSeconds)
                {
                    XsTypeWithOffset = hasOffset
                };
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a string of the date and time. The time zone offset, if any, is also output. JST is "+09:00"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return XsTypeWithOffset ? ToStringTimeOffset() : ToStringTime();
        }

        /// <summary>
        /// Returns the time difference from the UTC time in the form '+09:00' string. UTC time is output as 'Z'.
        /// </summary>
        /// <returns></returns>
        public string ToStringOffset()
        {
            // A capacity of 6 fits the longest form, "+hh:mm".
            var builder = new StringBuilder(6);
            if (_offset == 0L) // UTC time
                builder.Append('Z');
            else
            {
                var localOffset = _offset;
                if (localOffset < 0L)
                {
                    builder.Append('-'); // 時差が0時間台でもマイナスです。
                    localOffset = -localOffset;
                }
                else
                    builder.Append('+');

                // Hour of day difference
                var subOffset = (int) (localOffset%(24L*36000000000L)/36000000000L);
                if (subOffset < 10) builder.Append('0');
                builder.Append(subOffset);

                builder.Append(':');

                // Minutes time difference
                subOffset = (int) (localOffset%36000000000L/600000000L);
                if (subOffset < 10) builder.Append('0');
                builder.Append(subOffset);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns a character string in "00:00:00" format. Time zone offsets are not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringTime()
        {
            var builder = new StringBuilder(22);
            var localTime = Hour;
            if (localTime < 10) builder.Append('0');
            builder.Append(localTime);
            builder.Append(':');
            localTime = Minute;
            if (localTime < 10) builder.Append('0');
            builder.Append(localTime);
            builder.Append(':');
            // Unlike Second, this value is not truncated, so any fraction of a second carries into
            // the text. The leading zero depends on the whole value, so 5.25 seconds is still
            // padded because it is below 10.
            var parseValue = _localTicks - (BigDecimal.Truncate(_localTicks/600000000L)*600000000L);
            if (parseValue.Sign < 0) parseValue += 600000000L;
            parseValue /= 10000000L;
            if (parseValue < 10) builder.Append('0');
            builder.Append(parseValue);
            return builder.ToString();
        }

        /// <summary>
        /// Returns a character string with a time offset in the multiple of time, e.g. "00:00:00 + 00:00".
        /// </summary>
        /// <returns></returns>
        public string ToStringTimeOffset()
        {
            return ToStringTime() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string in "YYYY" format, year only. Time zone offsets are not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringGYear()
        {
            var builder = new StringBuilder(5);
            var dsParse = Year;
            if (dsParse < 0)
            {
                builder.Append('-');
                dsParse *= -1;
            }
            if (dsParse < 1000) builder.Append('0');
            if (dsParse < 100) builder.Append('0');
            if (dsParse < 10) builder.Append('0');
            builder.Append(dsParse);
            return builder.ToString();
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "YYYY + xx: xx" format year.
        /// </summary>
        /// <returns></returns>
        public string ToStringGYearOffset()
        {
            return ToStringGYear() + ToStringOffset();
        }

        /// <summary>
        /// Returns a string in the format "--MM" format month. Don't output time zone differences.
        /// </summary>
        /// <returns></returns>
        public string ToStringGMonth()
        {
            var month = Month;
            return month < 10 ? "--0" + month : "--" + month;
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "-MM" + "xx: xx" format.
        /// </summary>
        /// <returns></returns>
        public string ToStringGMonthOffset()
        {
            return ToStringGMonth() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string in the format "--DD" format date. Time zone offsets are not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringGDay()
        {
            var day = Day;
            return day < 10 ? "---0" + day : "---" + day;
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "-DD" + "xx: xx" format.
        /// </summary>
        /// <returns></returns>
        public string ToStringGDayOffset()
        {
            return ToStringGDay() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string in "YYYY-MM" format. Time zone offsets are not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringGYearMonth()
        {
            var month = Month;
            return month < 10 ? ToStringGYear() + "-0" + month : ToStringGYear() + "-" + month;
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "YYYY-MM" + "xx: xx".
        /// </summary>
        /// <returns></returns>
        public string ToStringGYearMonthOffset()
        {
            return ToStringGYearMonth() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string in "MM-DD" format month and day. Time zone offset is not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringGMonthDay()
        {
            var day = Day;
            return day < 10 ? ToStringGMonth() + "-0" + day : ToStringGMonth() + "-" + day;
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "MM-DD" + "xx: xx".
        /// </summary>
        /// <returns></returns>
        public string ToStringGMonthDayOffset()
        {
            return ToStringGMonthDay() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string in "YYYY-MM-DD" format date. Time zone offsets are not output.
        /// </summary>
        /// <returns></returns>
        public string ToStringDate()
        {
            var day = Day;
            return day < 10 ? ToStringGYearMonth() + "-0" + day : ToStringGYearMonth() + "-" + day;
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "YYYY-MM-DD" + "xx: xx".
        /// </summary>
        /// <returns></returns>
        public string ToStringDateOffset()
        {
            return ToStringDate() + ToStringOffset();
        }

        /// <summary>
        /// Returns a character string such as "YYYY-MM-DDT00:00:00" in the time format. Don't output time zone differences.
        /// </summary>
        /// <returns></returns>
        public string ToStringDateTime()
        {
            return ToStringDate() + "T" + ToStringTime();
        }

        /// <summary>
        /// Returns a character string with a time difference format multiple of "YYYY-MM-DDT00:00:00" + "xx:xx".
        /// </summary>
        /// <returns></returns>
        public string ToStringDateTimeOffset()
        {
            return ToStringDateTime() + ToStringOffset();
        }

        /// <summary>
        /// Compares the reference value expressed in UTC with the target.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(GTime other)
        {
            // Ordering uses UTC ticks, so 10:00+09:00 and 01:00Z compare as equal.
            return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public int CompareTo(object obj)
        {
            // A null object sorts before any GTime, in line with the IComparable convention.
            if (ReferenceEquals(obj, null)) return 1;
            if (obj is GTime) return CompareTo((GTime) obj);
            throw new ArgumentException("Object must be of type GTime");
        }

        /// <summary>
        /// Compares two times, comparing the time expressed in UTC time.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static int Compare(GTime first, GTime second)
        {
            return first.CompareTo(second);
        }

        /// <summary>
        /// Check that the date and time indicated by the reference is the exact same date, time, data (CS), time difference (Offset).
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsExact(GTime other)
        {
            // This differs from == and Equals, which compare UTC values only. 10:00+09:00 ==
            // 01:00Z is true, but EqualsExact is false for them.
            return other._localTicks.Equals(_localTicks) &&
                   other._offset.Equals(_offset) &&
                   other.XsTypeWithOffset.Equals(XsTypeWithOffset);
        }

        /// <summary>
        /// Compares the reference value expressed in UTC with the target.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(GTime other)
        {
            return this == other;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC. object is nullable.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return !ReferenceEquals(obj, null) && obj is GTime && Equals((GTime) obj);
        }

        /// <summary>
        /// Compares two times, comparing the time expressed in UTC time.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static bool Equals(GTime first, GTime second)
        {
            return first.Equals(second);
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator ==(GTime left, GTime right)
        {
            return left._localTicks - left._offset == right._localTicks - right._offset;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator !=(GTime left, GTime right)
        {
            return left._localTicks - left._offset != right._localTicks - right._offset;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >(GTime left, GTime right)
        {
            return left._localTicks - left._offset > right._localTicks - right._offset;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >=(GTime left, GTime right)
        {
            return left._localTicks - left._offset >= right._localTicks - right._offset;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <(GTime left, GTime right)
        {
            return left._localTicks - left._offset < right._localTicks - right._offset;
        }

        /// <summary>
        /// Compares the reference time with the time expressed in UTC.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <=(GTime left, GTime right)
        {
            return left._localTicks - left._offset <= right._localTicks - right._offset;
        }

        /// <summary>
        /// Create time from time.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static explicit operator GTime(DateTime dateTime)
        {
            return new GTime(dateTime);
        }

        /// <summary>
        /// Create time from time.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator GTime(DateTimeOffset dateTimeOffset)
        {
            return new GTime(dateTimeOffset);
        }

        /// <summary>
        /// Back to the original time.
        /// </summary>
        /// <param name="bigDateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator DateTime(GTime bigDateTimeOffset)
        {
            // The result falls on 1 January of year 1, with the offset dropped and Kind left
            // unspecified.
            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();
            return new DateTime((long) bigDateTimeOffset._localTicks);
        }

        /// <summary>
        /// Back to the original time.
        /// </summary>
        /// <param name="bigDateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator DateTimeOffset(GTime bigDateTimeOffset)
        {
            if (bigDateTimeOffset._localTicks < long.MinValue || long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();
            // DateTimeOffset requires its UTC value to be no earlier than year 1. A time earlier
            // than its positive offset, such as 01:00 at +09:00, therefore throws. It also rejects
            // offsets beyond 14 hours or offsets with seconds, although this type accepts up to 15
            // hours.
            return new DateTimeOffset((long) bigDateTimeOffset._localTicks,
                bigDateTimeOffset.Offset);
        }

        /// <summary>
        /// Create time from XAttribute.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator GTime(XAttribute dateTimeOffset)
        {
            // A null attribute converts to a null string, so this throws FormatException. Use the
            // nullable conversion when the attribute may be missing.
            return Parse((string) dateTimeOffset, true);
        }

        /// <summary>
        /// Create time from XAttribute. If XAttribute is null, return null.
        /// </summary>
        /// <param name="dateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator GTime?(XAttribute dateTimeOffset)
        {
            return dateTimeOffset == null ? (GTime?) null : Parse((string) dateTimeOffset, true);
        }

        /// <summary>
        /// Converts time to Decimal Seconds.
        /// Use UtcTicks.
        /// </summary>
        /// <param name="bigDateTimeOffset"></param>
        /// <returns></returns>
        public static explicit operator BigDecimal(GTime bigDateTimeOffset)
        {
            // The value is UTC ticks, not seconds. For example, 00:00:01Z gives 10,000,000.
            return bigDateTimeOffset.UtcTicks;
        }

        /// <summary>
        /// Time is performed on the data of the DateTime structure.
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        public static explicit operator GTime(GDateTime g)
        {
            return g.TimeOfDay;
        }

        /// <summary>
        /// The hash value is computed from the value expressed in UTC, consistent with Equals.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return (_localTicks - _offset).GetHashCode();
        }

        /// <summary>
        /// Returns the time converted to local time.
        /// </summary>
        /// <returns></returns>
        public GDateTime ToLocalTime()
        {
            var localTimeOffsetFormat
                = new DateTimeOffset((long) ((BigInteger) _localTicks%3029467392000000000L + 864000000000L), Offset)
                    .ToLocalTime();
            // Only the offset of the converted value is used. The time is shifted from its UTC
            // value by that offset and is not wrapped into a day.
            return new GDateTime(_localTicks - (BigDecimal) _offset + localTimeOffsetFormat.Offset.Ticks,
                localTimeOffsetFormat.Offset);
        }

        /// <summary>
        /// Returns the time corresponding to the specified time difference.
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public GDateTime ToOffset(TimeSpan offset)
        {
            // The offset is not range-checked and the result is not wrapped. For example, 20:00Z
            // moved to +09:00 gives 29 h, which is 1,044,000,000,000 ticks.
            return new GDateTime(_localTicks - _offset + offset.Ticks, offset);
        }

        /// <summary>
        /// Returns the time converted to UTC time.
        /// </summary>
        /// <returns></returns>
        public GDateTime ToUniversalTime()
        {
            return new GDateTime(_localTicks - _offset, new TimeSpan());
        }
    }
}
