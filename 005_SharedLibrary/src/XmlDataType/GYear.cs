/*
 * Holds an XML Schema gYear value as a BigInteger count of local 100-nanosecond ticks plus a UTC
 * offset in ticks, so years outside DateTime's 1 to 9999 range can be stored. Constructors turn a
 * DateTime, a DateTimeOffset, raw ticks or a signed year number into whole-day tick counts. Years
 * beyond ±9600 are split into 9600-year blocks of 3029467392000000000 ticks each, and years before
 * 1 are stored as negative tick counts. The calendar getters fold the ticks back into DateTime's
 * range, read the field through DateTime, and then restore the block count and sign. Equality,
 * ordering and hashing all use the UTC instant, which is local ticks minus offset;
 * XsTypeWithOffset only decides whether ToString appends the offset.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Numerics;
using System.Text;

namespace SharedLibrary.XmlDataType
{
    /// <summary>
    /// 表示一个グレゴリオ暦（Gregorian Calendar）的曆年。
    /// 
    /// 是对 XML の g_Year型のC#实现。
    /// 对应 XML Schema 1.0的数据类型 <code>xs:gYear</code>。
    /// 
    /// 该结构体的年份可以表示任意整数。当使用C#内置类型实现时，该数据类型即为BigInteger。
    /// </summary>
    [Serializable]
    public struct GYear : IComparable, IComparable<GYear>, IEquatable<GYear>
    {
        /// <summary>
        /// Parameter name and message shared by every offset range check below. The allowed range
        /// is ±540000000000 ticks, which is ±15 hours at 36000000000 ticks per hour.
        /// </summary>
        private const string ArgumentOutOfRangeExceptionOffsetPar = "offset";
        private const string ArgumentExceptionOffsetOutOffRange = "Offset must be within plus or minus 15 hours.";


        /// <summary>
        /// Wall-clock ticks in this value's own offset, counted like DateTime.Ticks but unbounded.
        /// Every constructor stores a whole multiple of 864000000000 ticks (one day). A year before
        /// 1 is stored as a negative value: year -5 becomes minus the ticks of 0006-01-01.
        /// </summary>
        private BigInteger _localTicks;
        /// <summary>
        /// Offset from UTC in ticks. The UTC instant is _localTicks minus this value, so at +09:00
        /// the instant is nine hours earlier than the local ticks.
        /// </summary>
        private readonly long _offset;

        /// <summary>
        /// 表示該數據類型在XML標準中的類型。
        /// </summary>
        public const BigDateTimeOffset.XsTypeOption XsType = BigDateTimeOffset.XsTypeOption.Date;

        /// <summary>
        /// 在XML標準中的類型是否包含XML Schema Dateの'Z'标记与'+00:00'形式Offset。
        /// </summary>
        public bool XsTypeWithOffset;
        /// <summary>
        /// 根据C#的DateTime初始化该结构体。
        /// 类型为 Unspecified 或 Local 时使用本地值初始化，类型为 UTC 时使用Zulu初始化。
        /// </summary>
        /// <param name="dateTime">DateTime的实例</param>
        public GYear(DateTime dateTime)
        {
            // Only Utc kind gives offset zero. Local and Unspecified both take the machine zone's
            // offset as it applies on this date, so daylight saving can change the stored offset
            // from one date to another.
            var kind = dateTime.Kind;

            if (kind == DateTimeKind.Utc)
                _offset = 0;
            else
                _offset = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime).Ticks;

            // Date drops the time of day but keeps the month and day. A DateTime of 2020-05-17
            // therefore stores the ticks of that day, not of 1 January, and Month and Day later
            // read 5 and 17.
            _localTicks = dateTime.Date.Ticks;
            // Every constructor flags the value as carrying an offset, even when it comes from a
            // Local or Unspecified DateTime.
            XsTypeWithOffset = true;
        }
        /// <summary>
        /// 根据C#的DateTime与指定的UTC偏移值初始化该结构体。
        /// </summary>
        /// <param name="dateTime">DateTime的实例</param>
        /// <param name="offset">Offset of solar time to UCT. Value belongs to -15 ~ +15 hours.</param>
        public GYear(DateTime dateTime, TimeSpan offset)
        {
            // 540000000000 ticks is 15 hours. A larger offset throws before any field is set. The
            // Kind of dateTime is not consulted in this overload.
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);

            _localTicks = dateTime.Date.Ticks;
            this._offset = offset.Ticks;
            XsTypeWithOffset = true;
        }
        /// <summary>
        /// 根据C#的DateTimeOffset初始化该结构体。
        /// </summary>
        /// <param name="dateTimeOffset">DateTimeOffsetの實例</param>
        public GYear(DateTimeOffset dateTimeOffset)
        {
            // DateTimeOffset.Date is the calendar date in the value's own offset, so the stored
            // ticks and _offset describe the same local view.
            _localTicks = dateTimeOffset.Date.Ticks;
            _offset = dateTimeOffset.Offset.Ticks;
            XsTypeWithOffset = true;
        }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        public GYear(GYear date)
        {
            // Copies all three fields, so the copy is EqualsExact to its source and not just ==.
            _localTicks = date._localTicks;
            _offset = date._offset;
            XsTypeWithOffset = date.XsTypeWithOffset;
        }
        /// <summary>
        /// 根据全新的1天精度格式初始化该结构体。
        /// </summary>
        /// <param name="ticks">1天精度格式的Tick值</param>
        /// <param name="offset">Offset of solar time to UCT. Value belongs to -15 ~ +15 hours.</param>
        public GYear(BigInteger ticks, TimeSpan offset)
        {
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);

            // Rounds toward zero to a whole day of 864000000000 ticks. Three days plus 5 ticks
            // gives three days. Minus (one day plus 5 ticks) gives minus one day, because % keeps
            // the sign of the dividend.
            _localTicks = ticks - (ticks % 864000000000);
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }
        /// <summary>
        /// 根据公元年份初始化该结构体。
        /// 年份可以超过 DateTime 的范围。
        /// </summary>
        /// <param name="year">公元年份</param>
        /// <param name="offset">Offset of solar time to UCT. Value belongs to -15 ~ +15 hours.</param>
        public GYear(TimeSpan offset, BigInteger year)
        {
            if (offset.Ticks < -540000000000 || 540000000000 < offset.Ticks)
                throw new ArgumentOutOfRangeException(ArgumentOutOfRangeExceptionOffsetPar, ArgumentExceptionOffsetOutOffRange);

            //DateTime doesn't support that. End is year 10000 that is 9999-12-31 24:00
            var sign = year.Sign;
            // Stays zero for years within ±9600. Otherwise it holds the ticks of the whole
            // 9600-year blocks that were split off.
            var multOffset = BigInteger.Zero;
            // Years within ±9600 fit DateTime directly. 3029467392000000000 is the tick length of
            // 9600 years as used here and in the getters. That span is 24 whole 400-year Gregorian
            // cycles, so month, day and weekday patterns repeat exactly after each block.
            if (year <= -9601 || 9601 <= year)
            {
                // Subtracting the sign before dividing, then adding it back, keeps the remaining
                // year in 1 to 9600. 19601 gives quotient 2 and remainder 400, so year 401. 9601
                // gives quotient 1 and year 1. -9601 gives quotient -1 and year -1.
                multOffset = (BigInteger.DivRem(year - sign, 9600, out year)) * 3029467392000000000L;
                year += sign;
            }

            // A negative year y is stored as minus the ticks of 1 January of year |y|+1. The
            // expression evaluates to T(|y|) - T(|y|+1) - T(|y|). Year -1 becomes minus the ticks
            // of 0002-01-01, which is minus 365 days. The Year getter reverses this mapping.
            if (sign < 0)
            {
                // After the folding above, (int)-year lies in 1 to 9600, which DateTime accepts.
                var dt = new DateTime((int)-year, 1, 1);
                var yearTicks = dt.Ticks;
                var year2 = dt.Year;
                _localTicks = (yearTicks - (new DateTime((1 + year2), 1, 1)).Ticks - (new DateTime(year2, 1, 1)).Ticks);
            }
            else
            {
                // Year 0 reaches this branch with sign 0. DateTime throws
                // ArgumentOutOfRangeException for year 0, so this constructor cannot build year 0.
                _localTicks = (new DateTime((int)year, 1, 1)).Ticks;
            }
            // Adds back the split-off blocks. For negative years multOffset is negative, so the
            // stored ticks stay negative.
            _localTicks += multOffset;
            _offset = offset.Ticks;
            XsTypeWithOffset = true;
        }

        /// <summary>
        /// 获取目标日期时间的时区
        /// </summary>
        public TimeSpan Offset
        {
            get { return new TimeSpan(_offset); }
        }
        /// <summary>
        /// 获取目标日期时间的本地Tick值
        /// </summary>
        public BigInteger Ticks
        {
            get { return _localTicks; }
        }
        /// <summary>
        /// 获取目标日期时间的协调世界时（UTC）格式时间Tick值
        /// </summary>
        public BigInteger UtcTicks
        {
            // This UTC instant is what comparisons use. The year 2000 at +09:00 and the year 2000
            // at Z have equal local ticks, but the first instant is nine hours earlier.
            get { return _localTicks - _offset; }
        }

        #region Retrieve fragment from Date

        /// <summary>
        /// Every time-of-day field is a constant 0, because every constructor stores whole days.
        /// </summary>
        public int Decananosecond
        { get { return 0; } }
        public int Millisecond
        { get { return 0; } }
        public int Second
        { get { return 0; } }
        public int Minute
        { get { return 0; } }
        public int Hour
        { get { return 0; } }
        public int Day
        {
            get
            {
                // Folds the ticks into one 9600-year block. Truncate rounds toward zero, so the
                // remainder keeps the sign of _localTicks.
                BigDecimal ticks = _localTicks;
                if (_localTicks <= -3029467392000000000 || 3029467392000000000 <= _localTicks)
                    ticks -= BigDecimal.Truncate(ticks / 3029467392000000000) * 3029467392000000000;

                // Negative ticks are reflected inside the year that contains their magnitude: the
                // start of the next year, plus the start of that year, minus the magnitude. For
                // year -5 the magnitude is 0006-01-01, the result is 0007-01-01, and Day reads 1.
                if (_localTicks.Sign < 0)
                {
                    DateTime dt = new DateTime((long)-ticks);
                    int year = dt.Year;
                    dt = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    long yearTick = dt.Ticks;
                    dt = new DateTime(year, 1, 1, 0, 0, 0);
                    dt = new DateTime((long)(yearTick + dt.Ticks + ticks));
                    return dt.Day;
                }
                else
                {
                    DateTime dt = new DateTime((long)ticks);
                    return dt.Day;
                }
            }
        }
        public int Month
        {
            get
            {
                // Uses the same block folding and the same negative-year reflection as Day, then
                // reads Month from the result.
                BigDecimal ticks = _localTicks;
                if (_localTicks <= -3029467392000000000 || 3029467392000000000 <= _localTicks)
                    ticks -= BigDecimal.Truncate(ticks / 3029467392000000000) * 3029467392000000000;

                if (_localTicks.Sign < 0)
                {
                    DateTime dt = new DateTime((long)-ticks);
                    int year = dt.Year;
                    dt = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    long yearTick = dt.Ticks;
                    dt = new DateTime(year, 1, 1, 0, 0, 0);
                    dt = new DateTime((long)(yearTick + dt.Ticks + ticks));
                    return dt.Month;
                }
                else
                {
                    DateTime dt = new DateTime((long)ticks);
                    return dt.Month;
                }
            }
        }
        public BigInteger Year
        {
            get
            {
                // Without this early return, sign 0 would multiply the year read from DateTime by
                // zero and return 0 instead of 1.
                if (_localTicks.Sign == 0)
                    return BigInteger.One;

                var sign = _localTicks.Sign;
                // Works on the magnitude, removing one 9600-year block per loop pass and counting
                // 9600 for each. The sign is restored afterwards.
                var ticks = BigDecimal.Abs(_localTicks);
                var multOffset = BigInteger.Zero;

                while (ticks <= -3029467392000000000 || 3029467392000000000 <= ticks)
                {
                    ticks = BigDecimal.Truncate(ticks) - 3029467392000000000;
                    multOffset += 9600;
                }
                var year = (new DateTime((long)ticks)).Year;
                multOffset = (multOffset + year) * sign;

                // Undoes the constructor's mapping of negative years. Year -5 is stored as minus
                // 0006-01-01, so DateTime reads 6 and the sign gives -6. Because the magnitude
                // falls exactly on 1 January, 1 is added to reach -5. A negative value not on 1
                // January keeps the negated year unchanged.
                if (sign < 0)
                {
                    if ((new DateTime(year, 1, 1)).Ticks == ticks)
                        multOffset += 1;
                }
                return multOffset;
            }
        }
        public GTime TimeOfDay
        {
            get
            {
                // Always midnight, paired with this value's offset.
                return new GTime(BigDecimal.Zero, new TimeSpan(_offset));
            }
        }
        public DayOfWeek DayOfWeek
        {
            get
            {
                // Date returns a copy, so these are simply the stored local ticks.
                BigInteger ticks = Date.Ticks;
                var sign = ticks.Sign;

                long t;
                // % keeps the sign of the dividend, so t lies strictly between minus one block and
                // plus one block. Either way it fits in a long.
                if (ticks <= -3029467392000000000 || 3029467392000000000 <= ticks)
                    t = (long)(ticks % 3029467392000000000);
                else
                    t = (long)ticks;

                if (sign < 0)
                {
                    // Negative ticks run forward like positive ones, and the cycle is whole weeks,
                    // so shifting by one cycle gives a positive tick count with the same weekday.
                    return new DateTime(t + 3029467392000000000).DayOfWeek;
                }
                else
                {
                    DateTime dt = new DateTime(t);
                    return dt.DayOfWeek;
                }
            }
        }
        public int DayOfYear
        {
            get
            {
                // Uses the same folding and negative-year reflection as Day and Month, then reads
                // the day of the year.
                BigDecimal ticks = _localTicks;
                if (_localTicks <= -3029467392000000000 || 3029467392000000000 <= _localTicks)
                    ticks -= BigDecimal.Truncate(ticks / 3029467392000000000) * 3029467392000000000;

                if (_localTicks.Sign < 0)
                {

                    DateTime dt = new DateTime((long)-ticks);
                    int year = dt.Year;
                    dt = new DateTime(1 + year, 1, 1, 0, 0, 0);
                    long yearTick = dt.Ticks;
                    dt = new DateTime(year, 1, 1, 0, 0, 0);
                    dt = new DateTime((long)(yearTick + dt.Ticks + ticks));
                    return dt.DayOfYear;
                }
                else
                {
                    DateTime dt = new DateTime((long)ticks);
                    return dt.DayOfYear;
                }
            }
        }
        /// <summary>
        /// 获取目标日期数据。
        /// </summary>
        public GYear Date
        {
            // A full copy, XsTypeWithOffset included. No fields need clearing because the ticks
            // are already whole days.
            get { return new GYear(this); }
        }
        /// <summary>
        /// 获取 GDateTime 结构体形式的本地时间值。
        /// </summary>
        public GDateTime LocalDateTime
        {
            get
            {
                // The offset is the machine's offset at the current moment, not the one in force
                // on the stored date.
                var offset = DateTimeOffset.Now.Offset; ;
                // Moves the UTC instant into that offset by subtracting the stored offset and
                // adding the machine offset.
                return new GDateTime(_localTicks - _offset + offset.Ticks, offset) { XsTypeWithOffset = true };
            }
        }
        /// <summary>
        /// 获取 GDateTime 结构体形式的不带时区的时间值
        /// </summary>
        public GDateTime DateTime
        {
            // Keeps the local ticks and drops the offset. Setting XsTypeWithOffset to false marks
            // the result as having no zone.
            get { return new GDateTime(_localTicks, default(TimeSpan)) { XsTypeWithOffset = false }; }
        }
        /// <summary>
        /// 获取 GDateTime 结构体形式的Zulu时间值
        /// </summary>
        public GDateTime UtcDateTime
        {
            // The UTC instant with zero offset, flagged as carrying an offset.
            get { return new GDateTime(_localTicks - _offset, default(TimeSpan)) { XsTypeWithOffset = true }; }
        }

        #endregion

        #region Retrieve fragment from DateTimeOffset

        /// <summary>
        /// 获取本地时区的当前 GYear 结构体
        /// </summary>
        public static GYear Now
        {
            // Built from the current DateTimeOffset, so the ticks are today's local date, not 1
            // January.
            get { return new GYear(DateTimeOffset.Now); }
        }
        /// <summary>
        /// 获取协调世界时（UTC）时区的当前 GYear 结构体
        /// </summary>
        public static GYear UtcNow
        {
            get { return new GYear(DateTimeOffset.UtcNow); }
        }

        #endregion

        #region Operator

        /// <summary>
        /// 执行一个年的BigTimeSpan加法运算。该运算结果的时区不会发生改变。
        /// </summary>
        /// <param name="dateTimeOffset">GYearの實例</param>
        /// <param name="timeSpan">BigTimeSpanの實例</param>
        /// <returns></returns>
        public static GDateTime operator +(GYear dateTimeOffset, BigTimeSpan timeSpan)
        {
            // The result is a GDateTime built from the summed local ticks. The offset and
            // XsTypeWithOffset are copied from the left operand.
            return new GDateTime(dateTimeOffset._localTicks + timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年的BigTimeSpan加法运算。该运算结果的时区不会发生改变。
        /// </summary>
        /// <param name="timeSpan">BigTimeSpanの實例</param>
        /// <returns></returns>
        public GDateTime Add(BigTimeSpan timeSpan)
        {
            return new GDateTime(_localTicks + timeSpan.Ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年的BigTimeSpan减法运算。该运算结果的时区不会发生改变。
        /// </summary>
        /// <param name="dateTimeOffset">GYearの實例</param>
        /// <param name="timeSpan">BigTimeSpanの實例</param>
        /// <returns></returns>
        public static GDateTime operator -(GYear dateTimeOffset, BigTimeSpan timeSpan)
        {
            return new GDateTime(dateTimeOffset._localTicks - timeSpan.Ticks, dateTimeOffset.Offset) { XsTypeWithOffset = dateTimeOffset.XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年的BigTimeSpan减法运算。该运算结果的时区不会发生改变。
        /// </summary>
        /// <param name="value">BigTimeSpanの實例</param>
        /// <returns></returns>
        public GDateTime Subtract(BigTimeSpan value)
        {
            return new GDateTime(_localTicks - value.Ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }

        /// <summary>
        /// 计算二个年的BigTimeSpan的差值。
        /// </summary>
        /// <param name="left">GYear，作为被减数。</param>
        /// <param name="right">GYear，作为减数。</param>
        /// <returns></returns>
        public static BigTimeSpan operator -(GYear left, GYear right)
        {
            // Subtracts UTC instants. With equal local ticks, a left operand at +09:00 and a right
            // operand at Z give minus nine hours.
            return new BigTimeSpan(left._localTicks - left._offset - right._localTicks + right._offset);
        }
        /// <summary>
        /// 计算二个年的BigTimeSpan的差值。
        /// </summary>
        /// <param name="value">GYear，作为减数。</param>
        /// <returns></returns>
        public BigTimeSpan Subtract(GYear value)
        {
            return new BigTimeSpan(_localTicks - _offset - value._localTicks + value._offset);
        }
        /// <summary>
        /// 执行一个年1天精度可支持的最小值的累加结果。该运算结果的时区不会发生改变。
        /// </summary>
        /// <param name="ticks">累加时使用用的年1天精度可支持的最小值</param>
        /// <returns></returns>
        public GDateTime AddTicks(BigDecimal ticks)
        {
            // The ticks are BigDecimal, so a fractional tick count goes straight to GDateTime.
            return new GDateTime(_localTicks + ticks, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1毫秒的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="milliseconds">累加时使用用的年1毫秒精度可支持的最小值。可支持浮点数。</param>
        /// <returns></returns>
        public GDateTime AddMilliseconds(BigDecimal milliseconds)
        {
            // 10000 ticks per millisecond, so 1.5 ms adds 15000 ticks.
            return new GDateTime(_localTicks + milliseconds * 10000, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1秒的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="seconds">累加时使用用的年1秒精度可支持的最小值。可支持浮点数。</param>
        /// <returns></returns>
        public GDateTime AddSeconds(BigDecimal seconds)
        {
            // 10000000 ticks per second.
            return new GDateTime(_localTicks + seconds * 10000000, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1分钟的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="minutes">累加时使用用的年1分钟精度可支持的最小值。可支持浮点数。</param>
        /// <returns></returns>
        public GDateTime AddMinutes(BigDecimal minutes)
        {
            // 600000000 ticks per minute.
            return new GDateTime(_localTicks + minutes * 600000000, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1小时的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="hours">累加时使用用的年1小时精度可支持的最小值。可支持浮点数。</param>
        /// <returns></returns>
        public GDateTime AddHours(BigDecimal hours)
        {
            // 36000000000 ticks per hour.
            return new GDateTime(_localTicks + hours * 36000000000, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1天的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="days">累加时使用用的年1天精度可支持的最小值。可支持浮点数。</param>
        /// <returns></returns>
        public GDateTime AddDays(BigDecimal days)
        {
            // 864000000000 ticks per day, so 0.5 days adds 432000000000 ticks.
            return new GDateTime(_localTicks + days * 864000000000, Offset) { XsTypeWithOffset = XsTypeWithOffset };
        }
        /// <summary>
        /// 执行一个年1个月的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="months">累加时使用用的年1个月精度可支持的最小值。</param>
        /// <returns></returns>
        public GDateTime AddMonths(BigInteger months)
        {
            // Works on calendar fields rather than ticks. The year and month are recomputed first,
            // then the day and time fields are rebuilt through GDateTime.
            var y = Year;
            var m = Month + months;
            var yy = y;
            // Reaching month 0 or below borrows whole years. Month 1 minus 13 gives m = -12. yy
            // then drops by 12/12 + 1 = 2, and m becomes -12 % 12 + 12 = 12, so January 2000
            // becomes December 1998.
            if (m <= 0)
            {
                yy -= (-m / 12 + 1);
                m = m % 12 + 12;
                // There is no year 0. Moving from a positive year to zero or below takes one extra
                // step back, so January of year 1 minus one month lands in year -1.
                if (y > 0 && yy <= 0) yy--;
            }
            else if (m > 12)
            {
                // Month 13 adds (13-1)/12 = 1 year and becomes (13-1)%12+1 = 1. Month 24 adds 1
                // year and becomes 12.
                yy += (int)((m - 1) / 12);
                m = (m - 1) % 12 + 1;
                // Applies the same year-0 skip when moving forward out of a negative year.
                if (y < 0 && yy >= 0) yy++;
            }
            // Day, Hour, Minute, Second and Millisecond are taken from this value. Hour through
            // Millisecond are always 0 here.
            var r = new GDateTime(Offset, yy, (int)m, Day, Hour, Minute, Second, Millisecond) { XsTypeWithOffset = XsTypeWithOffset };
            // Recovers the ticks below one millisecond that the field-based rebuild leaves out.
            // For the whole-day ticks of a GYear this is 0. A negative remainder is moved into the
            // range 0 to 9999.
            BigDecimal sl = _localTicks % 10000 + _localTicks - BigDecimal.Truncate(_localTicks);
            if (sl < 0) sl += 10000;
            // The final GDateTime is built from ticks and offset only.
            return new GDateTime(r.Ticks + sl, r.Offset);
        }
        /// <summary>
        /// 执行一个年1年的累加运算。该运算结果的时区者不会发生改变。
        /// </summary>
        /// <param name="years">累加时使用用的年1年精度可支持的最小值。</param>
        /// <returns></returns>
        public GYear AddYears(BigInteger years)
        {
            // Applies the same year-0 skip as AddMonths. Year 1 plus -1 gives 0, which becomes -1.
            // Year -1 plus 1 gives 0, which becomes 1.
            var y = Year;
            var yy = y + years;
            if (y > 0 && yy <= 0) yy--;
            else if (y < 0 && yy >= 0) yy++;

            // Rebuilding from the year number resets the date to 1 January. A GYear made from
            // 2020-05-17 plus one year therefore holds 2021-01-01.
            return new GYear(Offset, yy) { XsTypeWithOffset = XsTypeWithOffset };
        }

        #endregion

        #region Parse & String

        public static GYear Parse(string input)
        {
            GYear result;
            // Null input and non-matching input both make TryParse return false, so both end in
            // FormatException.
            if (TryParse(input, out result))
                return result;
            else
                throw new FormatException();
        }
        public static GYear Parse(string input, bool fromXAttribute)
        {
            GYear result;
            if (TryParse(input, out result, fromXAttribute))
                return result;
            else
                throw new FormatException();
        }
        public static bool TryParse(string input, out GYear bigDateTimeOffset)
        {
            return TryParse(input, out bigDateTimeOffset, false);
        }
        /// <summary>
        /// Only the offset groups (34, 36, 37 and 39) and the year group (21) of the shared
        /// BigDateTimeOffset pattern are read; no other group affects the result.
        /// </summary>
        public static bool TryParse(string input, out GYear bigDateTimeOffset, bool fromXAttribute)
        {
            bigDateTimeOffset = default(GYear);
            if (input == null)
                return false;

            var match = BigDateTimeOffset.RegDateTimeOffset.Match(input);
            if (!match.Success)
            {
                bigDateTimeOffset = default(GYear);
                return false;
            }
            // Group 34 is the whole offset. When it matched but group 36 did not, timeSpan keeps
            // its zero default.
            var offsetGroup = match.Groups[34];

            TimeSpan timeSpan = default(TimeSpan);
            bool xstypeWithOffset;
            //1800-01-01 00:00:00'Z'
            if (offsetGroup.Success)
            {
                var zuluHour = match.Groups[36];
                if (zuluHour.Success)
                {
                    // The hour is parsed with its sign, and the minutes follow that sign. -05:30
                    // gives -5 hours, then -30 minutes, for -198000000000 ticks.
                    timeSpan = new TimeSpan(long.Parse(match.Groups[37].Value) * 36000000000); //Hour
                    if (timeSpan.Ticks < 0)
                        timeSpan -= new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000); //Minute
                    else
                        timeSpan += new TimeSpan(long.Parse(match.Groups[39].Value) * 600000000); //Minute
                }
                xstypeWithOffset = true;
            }
            else
            {
                xstypeWithOffset = false;
            }

            // Without a year group the parse fails, even when the pattern matched.
            var yearGroup = match.Groups[21];
            if (yearGroup.Success)
            {
                // A value written without an offset takes the machine's offset, as
                // DateTimeOffset.Parse reports it for a string without one. XsTypeWithOffset false
                // keeps that offset out of ToString.
                if (!xstypeWithOffset)
                    timeSpan = DateTimeOffset.Parse("0001-01-03").Offset;
                // If the year group holds 0, the year constructor throws
                // ArgumentOutOfRangeException here instead of returning false.
                bigDateTimeOffset = new GYear(timeSpan, BigInteger.Parse(yearGroup.Value)) { XsTypeWithOffset = xstypeWithOffset };
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 构造成 XML 标准中的 xs:gYear 数据类型的字符串
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public override string ToString()
        {
            // XsTypeWithOffset alone picks the form. The year 2000 at +09:00 prints 2000+09:00
            // when the flag is set and 2000 when it is clear.
            if (XsTypeWithOffset)
                return ToStringGYearOffset();
            else
                return ToStringGYear();
        }
        /// <summary>
        /// 构造成 XML 标准中的 UTC 偏移值（+hh:mm 或 –hh:mm）的字符串
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringOffset()
        {
            StringBuilder sb = new StringBuilder(6);
            // A zero offset always prints Z, so input written as +00:00 comes back as Z.
            if (_offset == 0)
                sb.Append('Z');
            else
            {
                // Works on the magnitude after writing the sign. -198000000000 ticks gives hour
                // 198000000000 / 36000000000 = 5 and minute 18000000000 / 600000000 = 30, printed
                // as -05:30. The day modulus keeps the hour below 24.
                var offset = _offset;
                //Sign
                if (offset < 0)
                {
                    sb.Append('-');
                    offset = -offset;
                }
                else sb.Append('+');

                //Hour
                var i = (int)((offset % 864000000000) / 36000000000);
                if (i < 10) sb.Append('0');
                sb.Append(i);

                sb.Append(':');

                //Minute
                i = (int)((offset % 36000000000) / 600000000);
                if (i < 10) sb.Append('0');
                sb.Append(i);
            }
            return sb.ToString();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:time 数据类型的字符串
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringTime()
        {
            // Hour and Minute are always 0 for this type, so only the seconds part depends on the
            // ticks.
            StringBuilder sb = new StringBuilder(22);

            //XsTime
            var i = Hour;
            if (i < 10) sb.Append('0');
            sb.Append(i);

            sb.Append(':');

            i = Minute;
            if (i < 10) sb.Append('0');
            sb.Append(i);

            sb.Append(':');

            // Seconds are the ticks past the last whole minute, divided by 10000000. The sign fix
            // moves a negative remainder back into the minute. With the whole-day ticks every
            // constructor stores, d is 0.
            BigDecimal d = _localTicks - (BigDecimal.Truncate(_localTicks / 600000000)) * 600000000;
            if (d.Sign < 0)
                d += 600000000;
            d /= 10000000;
            if (d < 10) sb.Append('0');
            sb.Append(d);

            return sb.ToString();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:time 数据类型の带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringTimeOffset()
        {
            // The time string followed by the same suffix ToStringOffset produces.
            return ToStringTime() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gYear 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGYear()
        {
            StringBuilder sb = new StringBuilder(5);
            // Reads the Year getter, so negative years come from the reflected ticks. Year -5
            // prints -0005, 7 prints 0007, and 12345 prints 12345.
            BigInteger bi = Year;
            //Year
            if (bi < 0)
            {
                sb.Append('-');
                bi = -bi;
            }
            // Pads the magnitude to at least four digits, placed after any minus sign.
            if (bi < 1000) sb.Append('0');
            if (bi < 100) sb.Append('0');
            if (bi < 10) sb.Append('0');
            sb.Append(bi);
            return sb.ToString();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gYear 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGYearOffset()
        {
            return ToStringGYear() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gMonth 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGMonth()
        {
            // Month of the stored ticks. It is 1 unless the value was built from a DateTime or
            // DateTimeOffset. Month 3 prints --03.
            int i = Month;
            if (i < 10) return string.Format("--0{0}", i);
            else return string.Format("--{0}", i);
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gMonth 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGMonthOffset()
        {
            return ToStringGMonth() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gDay 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGDay()
        {
            // Three hyphens then at least two digits, so day 7 prints ---07.
            int i = Day;
            if (i < 10) return string.Format("---0{0}", i);
            else return string.Format("---{0}", i);
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gDay 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGDayOffset()
        {
            return ToStringGDay() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gYearMonth 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGYearMonth()
        {
            // Year then month, so year 12 in month 3 prints 0012-03.
            int i = Month;
            if (i < 10) return string.Format("{0}-0{1}", ToStringGYear(), i);
            else return string.Format("{0}-{1}", ToStringGYear(), i);
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gYearMonth 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGYearMonthOffset()
        {
            return ToStringGYearMonth() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gMonthDay 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGMonthDay()
        {
            // Month then day, so 17 May prints --05-17.
            int i = Day;
            if (i < 10) return string.Format("{0}-0{1}", ToStringGMonth(), i);
            else return string.Format("{0}-{1}", ToStringGMonth(), i);
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:gMonthDay 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringGMonthDayOffset()
        {
            return ToStringGMonthDay() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:date 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringDate()
        {
            // Full date from the year, month and day getters, so 2020-05-17 prints as it reads.
            int i = Day;
            if (i < 10) return string.Format("{0}-0{1}", ToStringGYearMonth(), i);
            else return string.Format("{0}-{1}", ToStringGYearMonth(), i);
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:date 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringDateOffset()
        {
            return ToStringDate() + ToStringOffset();
        }
        /// <summary>
        /// 构造成 XML 标准中的 xs:dateTime 数据类型的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringDateTime()
        {
            // Joins ToStringDate and ToStringTime with T.
            return string.Format("{0}T{1}", ToStringDate(), ToStringTime());
        }

        /// <summary>
        /// 构造成 XML 标准中的 xs:dateTime 数据类型と带时区的字符串。
        /// </summary>
        /// <returns>XML标准表现的字符串</returns>
        public string ToStringDateTimeOffset()
        {
            return ToStringDateTime() + ToStringOffset();
        }

        #endregion

        #region Comparer

        /// <summary>
        /// 与另一个目标日期时间进行年的大小比较。他们将转成统一时区之后进行比较。
        /// 如结果为正则左边年大于右边；结果为负则右边年大于左边；否则左右相等。
        /// </summary>
        /// <param name="first">第一个GYear</param>
        /// <param name="second">第二个GYear</param>
        /// <returns>比较结果</returns>
        public static int Compare(GYear first, GYear second)
        {
            return first.CompareTo(second);
        }
        /// <summary>
        /// 与日期时间进行年的大小比较。他们将转成统一时区之后进行比较。
        /// 如结果为正则左边年大于右边；结果为负则右边年大于左边；否则左右相等。
        /// </summary>
        /// <param name="other">GYear年时间</param>
        /// <returns>比较结果</returns>
        public int CompareTo(GYear other)
        {
            // Orders by UTC instant, not by Year. The year 2000 at +09:00 sorts before the year
            // 2000 at Z, and two values built from different dates of the same year compare
            // unequal.
            return (_localTicks - _offset).CompareTo(other._localTicks - other._offset);
        }

        /// <summary>
        /// 与另一个对象进行比较。
        /// 如结果为正则左边年大于右边；结果为负则右边年大于左边；否则左右相等。
        /// </summary>
        /// <param name="obj">作为比较目标的对象，右边。</param>
        /// <returns>比较结果</returns>
        public int CompareTo(object obj)
        {
            // null sorts first. Any other object that is not a GYear throws ArgumentException.
            if (obj == null)
                return 1;

            if (obj is GYear)
                return CompareTo((GYear)obj);

            throw new ArgumentException("Object must be of type GYear");
        }
        /// <summary>
        /// 带 XML Schema Date的'Z'标记与'+00:00'形式Offset的完全比较。
        /// </summary>
        /// <param name="other">要比较的对象。</param>
        /// <returns></returns>
        public bool EqualsExact(GYear other)
        {
            // Needs equal local ticks, equal offset and equal XsTypeWithOffset. Two values that
            // differ only in the flag are == but not EqualsExact.
            if (other._localTicks.Equals(_localTicks))
                if (other._offset.Equals(_offset))
                    return other.XsTypeWithOffset.Equals(XsTypeWithOffset);
            return false;
        }
        /// <summary>
        /// IEquatable<T> 继承的对象比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="other">要比较的对象。</param>
        /// <returns>相等时返回true，否则返回false。</returns>
        public bool Equals(GYear other)
        {
            // Delegates to ==, so XsTypeWithOffset is ignored.
            return this == other;
        }

        /// <summary>
        /// object基类继承的对象比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="obj">要比较的对象。</param>
        /// <returns>相等时返回true，否则返回false。</returns>
        public override bool Equals(object obj)
        {
            // null and objects of other types give false.
            return obj != null && obj is GYear && Equals((GYear)obj);
        }

        /// <summary>
        /// 比较二个年是否相等。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="first">第一个GYear</param>
        /// <param name="second">第二个GYear</param>
        /// <returns>相等时返回true，否则返回false。</returns>
        public static bool Equals(GYear first, GYear second)
        {
            return first.Equals(second);
        }

        /// <summary>
        /// 进行年比较判断。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如相等时返回true，否则返回false。</returns>
        public static bool operator ==(GYear left, GYear right)
        {
            // Compares UTC instants, so equal local ticks with different offsets are unequal.
            return (left._localTicks - left._offset) == (right._localTicks - right._offset);
        }
        /// <summary>
        /// 进行年比较判断。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如不相等时返回true，否则返回false。</returns>
        public static bool operator !=(GYear left, GYear right)
        {
            return (left._localTicks - left._offset) != (right._localTicks - right._offset);
        }
        /// <summary>
        /// 进行年大小比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如左边大于右边返回true，否则返回false。</returns>
        public static bool operator >(GYear left, GYear right)
        {
            // Every ordering operator uses the same UTC instant as CompareTo, so the operators and
            // CompareTo always agree.
            return (left._localTicks - left._offset) > (right._localTicks - right._offset);
        }
        /// <summary>
        /// 进行年大小比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如左边大于或等于右边时返回true，否则返回false。</returns>
        public static bool operator >=(GYear left, GYear right)
        {
            return (left._localTicks - left._offset) >= (right._localTicks - right._offset);
        }
        /// <summary>
        /// 进行年大小比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如左边小于右边时返回true，否则返回false。</returns>
        public static bool operator <(GYear left, GYear right)
        {
            return (left._localTicks - left._offset) < (right._localTicks - right._offset);
        }
        /// <summary>
        /// 进行年大小比较。他们将转成统一时区之后进行比较。
        /// </summary>
        /// <param name="left">左边</param>
        /// <param name="right">右边</param>
        /// <returns>如左边小于或等于右边时返回true，否则返回false。</returns>
        public static bool operator <=(GYear left, GYear right)
        {
            return (left._localTicks - left._offset) <= (right._localTicks - right._offset);
        }

        #endregion

        #region Convert

        /// <summary>
        /// 将 C#の DateTime 结构体范围时间转换成 GYear 结构体。
        /// </summary>
        /// <param name="dateTime">DateTime</param>
        /// <returns>GYear</returns>
        public static implicit operator GYear(DateTime dateTime)
        {
            return new GYear(dateTime);
        }
        /// <summary>
        /// 将 C#の DateTimeOffset 结构体范围年转换成 GYear 结构体。
        /// </summary>
        /// <param name="dateTimeOffset">DateTimeOffset</param>
        /// <returns>GYear</returns>
        public static implicit operator GYear(DateTimeOffset dateTimeOffset)
        {
            return new GYear(dateTimeOffset);
        }
        /// <summary>
        /// 将 GYear 结构体范围年转换成 C#の DateTime 结构体。
        /// 使用该转换后，该结构体的时区信息会丢失。
        /// </summary>
        /// <param name="bigDateTimeOffset">GYear</param>
        /// <returns>DateTime</returns>
        public static explicit operator DateTime(GYear bigDateTimeOffset)
        {
            // The long check only guards the cast. DateTime's own constructor throws
            // ArgumentOutOfRangeException for negative ticks or ticks beyond DateTime.MaxValue, so
            // negative years and years past 9999 fail either way. The offset is dropped and the
            // result has Unspecified kind.
            if (bigDateTimeOffset._localTicks < long.MinValue ||
                long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();

            return new DateTime((long)bigDateTimeOffset._localTicks);
        }
        /// <summary>
        /// 将 GYear 结构体范围年转换成 C#の DateTimeOffset 结构体。
        /// </summary>
        /// <param name="bigDateTimeOffset">GYear</param>
        /// <returns>DateTimeOffset</returns>
        public static explicit operator DateTimeOffset(GYear bigDateTimeOffset)
        {
            if (bigDateTimeOffset._localTicks < long.MinValue ||
                long.MaxValue < bigDateTimeOffset._localTicks)
                throw new ArgumentOutOfRangeException();

            // DateTimeOffset also throws if the UTC instant, ticks minus offset, falls outside
            // DateTime's range.
            return new DateTimeOffset((long)bigDateTimeOffset._localTicks, bigDateTimeOffset.Offset);
        }
        /// <summary>
        /// 将 C#の System.Xml.Linq.XAttribute 类型的值转换为 GYear 类型。
        /// </summary>
        /// <param name="dateTimeOffset">System.Xml.Linq.XAttribute</param>
        /// <returns>GYear</returns>
        public static explicit operator GYear(XAttribute dateTimeOffset)
        {
            // A missing attribute casts to a null string, which makes Parse throw FormatException.
            // The nullable conversion below returns null instead.
            var str = (string)dateTimeOffset;
            return Parse(str, true);
        }
        /// <summary>
        /// 将 C#の System.Xml.Linq.XAttribute 类型的值转换为可为空的 GYear 类型。
        /// </summary>
        /// <param name="dateTimeOffset">System.Xml.Linq.XAttribute</param>
        /// <returns>GYear</returns>
        public static explicit operator GYear?(XAttribute dateTimeOffset)
        {
            // Returns null only for a missing attribute. A present but malformed value still
            // throws FormatException.
            if (dateTimeOffset == null)
                return null;
            var str = (string)dateTimeOffset;

            return Parse(str, true);
        }
        /// <summary>
        /// 获取协调世界时（UTC）格式时间Tick值
        /// </summary>
        /// <param name="bigDateTimeOffset">GYear</param>
        /// <returns>時間ticks</returns>
        public static explicit operator BigDecimal(GYear bigDateTimeOffset)
        {
            // Returns the UTC instant ticks, not the local ticks.
            return bigDateTimeOffset.UtcTicks;
        }
        /// <summary>
        /// 将 GDateTime 的年转换成 GYear 类型的值。
        /// </summary>
        /// <param name="g">GDateTime</param>
        /// <returns>GYear</returns>
        public static explicit operator GYear(GDateTime g)
        {
            // Keeps only the year, the offset and the flag. The source's month and day are
            // dropped, because the year constructor builds 1 January.
            return new GYear(g.Offset, g.Year) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        /// <summary>
        /// 将 GDate 的年转换成 GYear 类型的值。
        /// </summary>
        /// <param name="g">GDate</param>
        /// <returns>GYear</returns>
        public static explicit operator GYear(GDate g)
        {
            // Same as the GDateTime conversion: only the year, offset and flag survive.
            return new GYear(g.Offset, g.Year) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        /// <summary>
        /// 将 GYearMonth 的年转换成 GYear 类型的值。
        /// </summary>
        /// <param name="g">GYearMonth</param>
        /// <returns>GYear</returns>
        public static explicit operator GYear(GYearMonth g)
        {
            // Same as the GDateTime conversion: only the year, offset and flag survive.
            return new GYear(g.Offset, g.Year) { XsTypeWithOffset = g.XsTypeWithOffset };
        }
        /// <summary>
        /// 获取该结构体的哈希值
        /// </summary>
        /// <returns>哈希值</returns>
        public override int GetHashCode()
        {
            // The hash is taken from the UTC instant, matching Equals.
            return (_localTicks - _offset).GetHashCode();
        }

        #endregion

        #region Convert Time Zone

        /// <summary>
        /// 将目标日期时间转换成当前计算机系统的本地时区的GDateTime格式值
        /// </summary>
        /// <returns>本地时间</returns>
        public GDateTime ToLocalTime()
        {
            // Folds the ticks into one non-negative 9600-year block so a DateTimeOffset can hold
            // them. The folded date falls on the same month and day, and the local zone's offset
            // is read there.
            var r = _localTicks % 3029467392000000000;
            if (r.Sign < 0) r += 3029467392000000000;
            var d = (new DateTimeOffset((long)r, Offset)).ToLocalTime();
            // Only the offset is taken from d. The result is the UTC instant shifted by that local
            // offset: the year 2000 at Z in a +09:00 local zone gives 09:00 local time on 1
            // January 2000.
            return new GDateTime(_localTicks - _offset + d.Offset.Ticks, d.Offset);
        }
        /// <summary>
        /// 将目标日期时间转换成指定的时区的GDateTime格式值
        /// </summary>
        /// <param name="offset">目标时区</param>
        /// <returns>指定时区的时间</returns>
        public GDateTime ToOffset(TimeSpan offset)
        {
            // The same UTC instant shown in the given offset. The offset is not range-checked
            // here.
            return new GDateTime(_localTicks - _offset + offset.Ticks, offset);
        }
        /// <summary>
        /// 将目标日期时间转换成Zulu时区的GDateTime格式值
        /// </summary>
        /// <returns>Zulu时间</returns>
        public GDateTime ToUniversalTime()
        {
            // The UTC instant paired with offset zero.
            return new GDateTime(_localTicks - _offset, default(TimeSpan));
        }

        #endregion
    }
}
